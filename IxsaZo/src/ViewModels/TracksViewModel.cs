/*
 * Keeps a paged list of the member's upvoted tracks and mirrors the audio player's state for a
 * track list screen. The constructor subscribes to application, player and vote-manager events and
 * starts the first page load; Dispose unsubscribes and cancels the lifecycle token that every
 * pending delay and request observes. All list fetches go through LoadTrackVotes, which retries
 * failed requests and uses a generation counter so that a reset makes any load already running
 * discard its result. Vote events edit the loaded list in place instead of refetching, and every
 * change is announced through OnPropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Android.Runtime;
using IxsaZo.Annotations;
using IxsaZo.Api;
using IxsaZo.Logging;
using IxsaZo.Playback;
using IxsaZo.Support;
using static IxsaZo.Api.IxsaZoAPI;

namespace IxsaZo.ViewModels
{
    public class TracksViewModel : IDataLoader<TrackVote>, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Page size sent with every GetTrackVotes request.
        /// </summary>
        private const int ItemsPerPage = 25;

        private readonly Logger logger = LogManager.GetLogger(nameof(TracksViewModel));

        private readonly IxsaZoApplication app;
        private readonly AudioPlayer audioPlayer;
        private readonly TrackVoteManager trackVoteManager;

        /// <summary>
        /// Holds the loaded pages and tracks which page numbers come before and after them; vote
        /// handlers change its Data list directly through TrackLikes.
        /// </summary>
        private readonly EndlessScrollingList<TrackVote> trackLikes;
        private readonly CancellationTokenSource lifecycleCts = new CancellationTokenSource();

        /// <summary>
        /// Last track seen playing in a player context other than None; kept while paused so the UI
        /// can offer to resume it, cleared when the context becomes None.
        /// </summary>
        private Track resumableTrack;
        private bool loading;
        /// <summary>
        /// Incremented on every reset load. A load copies it when it starts and drops its result if
        /// the value has changed by the time the request returns.
        /// </summary>
        private int loadGeneration;
        private Track playingTrack;

        public event EventHandler<DataLoadEventArgs> DataStartedLoading;
        public event EventHandler<DataLoadEventArgs> DataFinishedLoading;
        public event PropertyChangedEventHandler PropertyChanged;

        public List<TrackVote> TrackLikes => trackLikes.Data;

        public Track ResumableTrack
        {
            get => resumableTrack;
            private set
            {
                if (Equals(value, resumableTrack)) return; 
                resumableTrack = value;
                OnPropertyChanged();
            }
        }

        public Track PlayingTrack
        {
            get => playingTrack;
            set
            {
                if (Equals(value, playingTrack)) return;
                playingTrack = value;
                OnPropertyChanged();
            }
        }

        public bool Loading
        {
            get => loading;
            set
            {
                if (value == loading) return;
                loading = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Records whether we are loading data at the beginning of the list or the end.
        /// Set when <see cref="DataStartedLoading"/> is raised.
        /// </summary>
        public bool IsLoadingDataToPrepend { get; private set; }

        /// <summary>
        /// Reports 0 while the list has no data.
        /// </summary>
        public int ItemCount => trackLikes.Data?.Count ?? 0;
        public IxsaZoApplication App => app;

        /// <summary>
        /// startPage is handed to the list, which then supplies the page numbers for later loads.
        /// </summary>
        public TracksViewModel(IxsaZoApplication app, int startPage = 1)
        {
            this.app = app;
            audioPlayer = app.AudioPlayer;
            trackVoteManager = app.TrackVoteManager;
            
            trackLikes = new EndlessScrollingList<TrackVote>(startPage);
            app.PropertyChanged += AppOnPropertyChanged;
            audioPlayer.PropertyChanged += AudioPlayerOnPropertyChanged;
            trackVoteManager.Voted += TrackVoteManagerOnVoted;
            trackVoteManager.VoteRemoved += TrackVoteManagerOnVoteRemoved;
            
            // Not a reset, so the list keeps the position given by startPage.
            LoadTrackVotes(false);

            // Set from the player's track whatever its state or context, unlike the event handler,
            // which clears it when the context is None.
            ResumableTrack = audioPlayer.Track;

            if (audioPlayer.State == BaseAudioPlayer.PlayerState.Playing)
            {
                PlayingTrack = audioPlayer.Track;
            }
        }

        /// <summary>
        /// Returns false when a load is running or there is no page in that direction.
        /// LoadTrackVotes runs synchronously up to its first await, so Loading is already true when
        /// this returns true, and an immediate second call returns false.
        /// </summary>
        public bool RequestMoreTracks(bool previous = false)
        {
            if (loading) return false;

            if (previous ? trackLikes.PreviousPage == null : trackLikes.NextPage == null)
            {
                logger.Debug("RequestMoreTracks({0}): no {0} page to load, aborting", previous ? "previous" : "next");
                return false;
            }
            
            LoadTrackVotes(false, previous);
            return true;
        }

        /// <summary>
        /// A reset load: it clears the list and bumps the generation, so any load already running
        /// throws away its result.
        /// </summary>
        public void RefreshAll()
        {
            LoadTrackVotes();
        }

        public bool Play(TrackVote trackVote)
        {
            // Set before the checks in the private Play, so it changes even when playback is then
            // refused.
            audioPlayer.CurrentTrackVote = trackVote;
            return Play(trackVote.Track, trackVote.ChannelId.HasValue ? app.GetChannel(trackVote.ChannelId.Value) : null);
        }

        /// <summary>
        /// Returns false without touching the player unless the track is playing or buffering;
        /// otherwise the player is stopped.
        /// </summary>
        public bool Pause(Track track)
        {
            if (IsPlaying(track) == false)
            {
                logger.Error("Tried pausing track \"{0}\" (id {1}) while it was not playing.", track.TrackTitle, track.Id);
                return false;
            }
            
            audioPlayer.Stop();
            return true;
        }

        public void RemoveVote(TrackVote trackVote)
        {
            trackVoteManager.RemoveVote(trackVote);
        }

        public void Vote(TrackVote trackVote, bool up)
        {
            trackVoteManager.Vote(trackVote.Track, up, trackVote.ChannelId);
        }

        /// <summary>
        /// Uses a channel-specific URI when the vote has a channel id that the app resolves to a
        /// channel; in every other case the track's own ShareUri.
        /// </summary>
        public Uri GetUriToShare(TrackVote trackVote)
        {
            Channel channel = null;
            if (trackVote.ChannelId.HasValue)
            {
                channel = app.GetChannel(trackVote.ChannelId.Value);
            }

            return channel == null
                ? trackVote.Track.ShareUri
                : TrackUriForChannelKey(trackVote.Track.Id, channel.Key);
        }

        [CanBeNull]
        public string GetImageUrlTemplate(Track track)
        {
            return track.DefaultImageUrlString;
        }
        
        
        public bool IsPlaying([NotNull] Track track)
        {
            return IsInPlayer(track) && (audioPlayer.IsPlaying || audioPlayer.IsBuffering);
        }

        /// <summary>
        /// True only for votes that carry a channel id.
        /// </summary>
        public bool IsShareable(TrackVote trackVote)
        {
            return trackVote.ChannelId.HasValue;
        }

        public int GetPageOf(TrackVote trackVote)
        {
            return trackLikes.GetPageOf(trackVote);
        }
        
        public int GetIndexOnPageOf(TrackVote trackVote)
        {
            return trackLikes.GetIndexOnPageOf(trackVote);
        }

        /// <summary>
        /// Handlers are removed first so no event can start a new load; cancelling the token then
        /// ends pending delays and API calls, which the load methods catch as
        /// OperationCanceledException.
        /// </summary>
        public void Dispose()
        {
            app.PropertyChanged -= AppOnPropertyChanged;
            audioPlayer.PropertyChanged -= AudioPlayerOnPropertyChanged;
            trackVoteManager.Voted -= TrackVoteManagerOnVoted;
            trackVoteManager.VoteRemoved -= TrackVoteManagerOnVoteRemoved;
            trackLikes.Dispose();
            lifecycleCts.Cancel();
            lifecycleCts.Dispose();
        }

        /// <summary>
        /// Compares ids, so a different Track instance for the same track still matches; a player
        /// in the None context matches nothing.
        /// </summary>
        private bool IsInPlayer([NotNull] Track track)
        {
            return track.Id == audioPlayer.Track?.Id && audioPlayer.Context != AudioPlayer.PlayerContext.None;
        }

        /// <summary>
        /// Checks run in order: logged-in session, on-demand availability, already playing
        /// (refused), loaded but paused (resumed), and only then a new playback request.
        /// </summary>
        private bool Play(Track track, Channel channelContext = null)
        {
            if (app.MemberSession == null)
            {
                logger.Warn("Play: aborting because no user is logged in.");
                return false;
            }
            
            if (track.CanPlayOnDemand() == false)
            {
                logger.Error("The track \"{0}\" (id {1}) cannot be played on demand.", track.TrackTitle, track.Id);
                return false;
            }

            if (IsPlaying(track))
            {
                logger.Warn("Play called on a track that is already playing");
                return false;
            }

            if (IsInPlayer(track))
            {
                logger.Info("Resuming track playback for track \"{0}\" (id {1})", track.TrackTitle, track.Id);
                audioPlayer.Play();
                return true;
            }

            var channelArtUrl = channelContext?.DefaultImageUrlString;
            logger.Info("Requesting track playback for track \"{0}\" (id {1}), with channelArtUrl: {2} and channel Context: {3}", track?.TrackTitle ?? "[null]", track?.Id.ToString() ?? "[null]", channelArtUrl ?? "[null]", channelContext?.Key ?? "[null]");
            audioPlayer.PlayTrack(track.Id, channelArtUrl, false, channelContext);
            return true;
        }

        /// <summary>
        /// Async void, so callers cannot await it and learn of completion only through Loading and
        /// the two load events. Example: a load of generation 3 is awaiting its request when
        /// RefreshAll bumps the generation to 4; the old load returns at its generation check and
        /// its finally leaves Loading to the new load.
        /// </summary>
        private async void LoadTrackVotes(bool reset = true, bool previous = false)
        {
            if (reset)
            {
                loadGeneration++;
                trackLikes.Reset();
                OnPropertyChanged(nameof(TrackLikes));
            }

            if (previous ? trackLikes.PreviousPage == null : trackLikes.NextPage == null)
            {
                logger.Warn("LoadTrackVotes({0}, {1}): No {2} page to load, aborting", reset, previous, previous ? "previous" : "next");
                return;
            }

            // Checked after the reset and the page check. A non-reset call while loading does
            // nothing; a reset supersedes the running load, which then discards its result.
            if (Loading && !reset) return;
            // Captured before the first await; compared against loadGeneration after each await.
            var generation = loadGeneration;
            Loading = true;
            // Both the flag and the event tell listeners whether rows will be added at the top or
            // the bottom.
            IsLoadingDataToPrepend = previous;
            DataStartedLoading?.Invoke(this, new DataLoadEventArgs(previous));

            try
            {
                // Every attempt, including the first, waits delay.Delay before sending the
                // request; Retry() is called after each general failure before the loop waits
                // again.
                var delay = new ExponentialRetryDelay(1.5, 12);
                while (lifecycleCts.IsCancellationRequested == false)
                {
                    await Task.Delay(delay.Delay, lifecycleCts.Token);
                    // Checked on every attempt: a logged-out member or a newer reset ends this
                    // load without touching the list.
                    if (app.MemberSession == null || generation != loadGeneration) return;

                    try
                    {
                        // Page 1 is requested if the page number has become null by this point.
                        var result = await app.Api.GetTrackVotes(
                            VoteFilter.Up,
                            (previous ? trackLikes.PreviousPage : trackLikes.NextPage).GetValueOrDefault(1),
                            ItemsPerPage,
                            lifecycleCts.Token);
                        
                        logger.Info("Fetched {0} track likes. Page {1} of {2}", result.Data.Count, result.CurrentPage, result.TotalPages);
                        // The request may finish after a reset; its page must not be merged into
                        // the cleared list.
                        if (generation != loadGeneration) return;
                        
                        if (previous)
                        {
                            trackLikes.PrependPage(result);
                        }
                        else
                        {
                            trackLikes.AppendPage(result);
                        }
                        
                        OnPropertyChanged(nameof(TrackLikes));
                        DataFinishedLoading?.Invoke(this, new DataLoadEventArgs(previous, result.Data.Count, result.CurrentPage));

                        // Only a successful fetch leaves the loop; failures fall through to the
                        // next attempt.
                        break;
                    }
                    catch (OperationCanceledException)
                    {
                        return;
                    }
                    catch (HttpRequestExceptionWithResponse e)
                    {
                        // A forbidden response is passed to the app and ends the load. Other
                        // status codes caught here skip delay.Retry(), so the next attempt waits
                        // the unchanged delay.
                        if (e.HttpExceptionStatusCode == HttpStatusCode.Forbidden)
                        {
                            app.HandleApiRequestForbidden();
                            return;
                        }
                    }
                    catch (Exception e)
                    {
                        delay.Retry();
                        
                        // Reported to analytics only once delay.Retries exceeds 2, and never for
                        // WebException or IOException.
                        if (delay.Retries > 2 && !(e is WebException || e is IOException))
                        {
                            AnalyticsEventTrackerManager.Current.TrackException(e, new Dictionary<string, string>{{ "Retries", delay.Retries.ToString() }});
                        }
                        
                        logger.ErrorException($"Error downloading liked tracks. Retry {delay.Retries}, next retry in {delay.Delay.TotalSeconds} seconds.", e);
                    }
                }
            }
            catch (OperationCanceledException) {}
            finally
            {
                // Runs on every exit, including the early returns after Loading was set, so later
                // loads are not blocked. A superseded load leaves Loading to the newer one.
                if (generation == loadGeneration) Loading = false;
            }
        }

        /// <summary>
        /// Logging out clears the list without loading; any other session change triggers a reset
        /// load for the new member.
        /// </summary>
        private void AppOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName != nameof(App.MemberSession)) return;
            
            if (app.MemberSession == null)
            {
                trackLikes.Reset();
                OnPropertyChanged(nameof(TrackLikes));
                return;
            }
            
            logger.Info("MemberSession changed, re-fetching liked tracks.");
            LoadTrackVotes();
        }

        /// <summary>
        /// A None context clears both tracks; playing sets both; any other state clears only
        /// PlayingTrack, so ResumableTrack survives a pause.
        /// </summary>
        private void AudioPlayerOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(audioPlayer.State):
                case nameof(audioPlayer.Track):
                case nameof(audioPlayer.Context):
                {
                    if (audioPlayer.Context == AudioPlayer.PlayerContext.None)
                    {
                        ResumableTrack = null;
                        PlayingTrack = null;
                        break;
                    }

                    if (audioPlayer.State == BaseAudioPlayer.PlayerState.Playing)
                    {
                        ResumableTrack = audioPlayer.Track;
                        PlayingTrack = audioPlayer.Track;
                    } 
                    else 
                    { 
                        PlayingTrack = null; 
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Entries match on both channel id and track id, so the same track liked in two channels
        /// is two entries. A downvote removes matches and notifies only if something was removed;
        /// an upvote already in the list is ignored, and a new one goes to the top.
        /// </summary>
        private void TrackVoteManagerOnVoted(object sender, TrackVoteManager.TrackVoteEventArgs args)
        {
            if (args.Upvote == false)
            {
                if (TrackLikes.RemoveAll(tv => tv.ChannelId == args.ChannelId && tv.TrackId == args.TrackId) > 0)
                {
                    OnPropertyChanged(nameof(TrackLikes));
                }
                return;
            }
            
            if (TrackLikes.Any(tv => tv.ChannelId == args.ChannelId && tv.TrackId == args.TrackId)) return;

            // The insert then happens later, after the fetch completes.
            if (args.TrackVote.Track.Content == null)
            {
                // In certain cases we may not have any track information.
                // Try to fetch more info in that case.
                InsertTrackVoteAfterFetchingInfo(args.TrackVote);
                return;
            }

            TrackLikes.Insert(0, args.TrackVote);
            OnPropertyChanged(nameof(TrackLikes));
        }

        /// <summary>
        /// Notifies even when no entry matched.
        /// </summary>
        private void TrackVoteManagerOnVoteRemoved(object sender, TrackVoteManager.TrackVoteEventArgs args)
        {
            TrackLikes.RemoveAll(tv => tv.ChannelId == args.ChannelId && tv.TrackId == args.TrackId);
            OnPropertyChanged(nameof(TrackLikes));
        }

        /// <summary>
        /// Async void, so only cancellation is handled here; other failures are absorbed in
        /// GetFullTrackInfo, which returns the incomplete track so the vote is still inserted.
        /// </summary>
        private async void InsertTrackVoteAfterFetchingInfo(TrackVote trackVote)
        {
            logger.Info("Got incomplete info on track, fetching more.");
            try
            {
                trackVote.Track = await GetFullTrackInfo(trackVote.Track);
                logger.Debug("Fetched full track info, data:\n  ConfirmContentExists: {0},\n  ContentAccessibility: {1},\n  Content.Interactive: {2}",
                    trackVote.Track.ConfirmContentExists(), trackVote.Track.ContentAccessibility,
                    trackVote.Track.Content?.Interactive.ToString() ?? "[content null]");
                TrackLikes.Insert(0, trackVote);
                OnPropertyChanged(nameof(TrackLikes));
            }
            catch (OperationCanceledException)
            {
                logger.Debug("Canceled fetching full track info for track.");
            }
        }

        /// <summary>
        /// Wraps the API call in the default retry policy inside BackgroundableOperation, tied to
        /// the lifecycle token. Cancellation is rethrown to the caller; any other error yields the
        /// incomplete track.
        /// </summary>
        private async Task<Track> GetFullTrackInfo(Track incompleteTrack)
        {
            try
            {
                logger.Info("Requesting full track info for track '{0}' (id {1})", incompleteTrack.TrackTitle, incompleteTrack.Id);
                
                return await BackgroundableOperation.Perform(async token =>
                    await DefaultRetryPolicy.ExecuteAsync(() =>
                        App.Api.GetTrack(
                            incompleteTrack.Id,
                            App.MemberSession.Key,
                            App.ActiveNetworkType.ConnectionClassString(),
                            token)), lifecycleCts.Token);
            }
            catch (Exception e)
            {
                if (e is OperationCanceledException) throw;
                
                logger.ErrorException("Failed to fetch proper track info. Returning incomplete track instead.", e);
                return incompleteTrack;
            }
        }

        /// <summary>
        /// When called from a property setter with no argument, CallerMemberName supplies that
        /// property's name.
        /// </summary>
        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
