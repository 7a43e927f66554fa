/*
 * Backs a playlist detail screen: it loads a playlist by id or slug (or takes one ready-made),
 * fetches its listening history into RecentTracks, and offers playback, follow and vote actions
 * with change notifications for binding. Constructors start loading on a background task and
 * subscribe to audio player, ad controller, vote manager and followed-model events, and Dispose
 * removes those handlers and cancels pending loads. LoadDetails sets Playlist, completes the tasks
 * handed out by LoadingOfPlaylistDetails, then starts LoadRecentTracks, which needs Playlist to be
 * set. While this playlist is the player's current one, each track change pushes the previously
 * current track onto the front of RecentTracks.
 */
using IxsaZo.Ads;
using IxsaZo.Annotations;
using IxsaZo.Api;
using static IxsaZo.Api.IxsaZoAPI;
using IxsaZo.Logging;
using IxsaZo.Playback;
using IxsaZo.Support;
using Polly;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Linq;
using System.Reactive;
using System.Runtime.CompilerServices;
namespace IxsaZo.ViewModels
{
    public class PlaylistDetailViewModel : INotifyPropertyChanged, IDisposable
    {
        private readonly AdManager adManager;
        private readonly IxsaZoAPI api;
        private readonly AudioPlayer audioPlayer;
        private readonly Support.FollowedItemsModel<Playlist> followedModel;
        private readonly Logger logger = LogManager.GetLogger("PlaylistDetailViewModel");

        /// <summary>
        /// The id constructor sets playlistId and the slug constructor sets playlistSlug, and
        /// LoadDetails uses the id when it has a value, otherwise the slug. Neither is set when a
        /// Playlist object is passed in.
        /// </summary>
        private readonly long? playlistId;
        private readonly string playlistSlug;
        private Playlist playlist;
        public RangeObservableCollection<TrackMetadata> RecentTracks { get; private set; } = new RangeObservableCollection<TrackMetadata>();
        /// <summary>
        /// Tasks handed out by LoadingOfPlaylistDetails while no playlist is loaded. The list is
        /// also the lock object, and CompleteLoadingAwaiters completes and empties it when a load
        /// ends.
        /// </summary>
        private readonly List<TaskCompletionSource<bool>> loadingCompletionAwaiters = new List<TaskCompletionSource<bool>>();
        /// <summary>
        /// The track last seen playing for this playlist; AudioPlayerOnPropertyChanged moves it to
        /// the front of RecentTracks when the player moves on to another track.
        /// </summary>
        private TrackMetadata currentTrack;
        private bool loadingDetails;
        private bool errorLoadingDetails;
        private bool loadingRecentTracks;
        /// <summary>
        /// Cancelled and disposed in Dispose. LoadRecentTracks replaces it with a fresh source each
        /// time it runs.
        /// </summary>
        private CancellationTokenSource lifecycleCts = new CancellationTokenSource();
        private readonly TrackVoteManager trackVoteManager;
        private bool disposed;

        /// <summary>
        /// Loading runs on a thread-pool task, so the constructor returns before Playlist is set.
        /// With startsPlayback, Play is attempted only after LoadDetails finishes, and it returns
        /// false if the load left Playlist null.
        /// </summary>
        public PlaylistDetailViewModel(IxsaZoApplication app, long playlistId, bool startsPlayback = false)
        {
            adManager = app.AdManager;
            api = app.Api;
            audioPlayer = app.AudioPlayer;
            followedModel = app.FollowedPlaylistsModel;
            trackVoteManager = app.TrackVoteManager;
            this.playlistId = playlistId;

            // Load asynchronously
            Task.Run(async () => { 
				await LoadDetails();
				if (startsPlayback)
				{
					Play();
				}
				});

            SetupSubscriptions();
        }
        /// <summary>
        /// Same as the id constructor, except the detail request is made by slug.
        /// </summary>
        public PlaylistDetailViewModel(IxsaZoApplication app, string playlistSlug, bool startsPlayback = false)
        {
            adManager = app.AdManager;
            api = app.Api;
            audioPlayer = app.AudioPlayer;
            followedModel = app.FollowedPlaylistsModel;
            trackVoteManager = app.TrackVoteManager;
            this.playlistSlug = playlistSlug;

            // Load asynchronously
            Task.Run(async () => { 
				await LoadDetails();
				if (startsPlayback)
				{
					Play();
				}
				});

            SetupSubscriptions();
        }
        /// <summary>
        /// Uses the given playlist as is, so no detail request is made and only the listening
        /// history is fetched. A null playlist is logged and kept, so LoadRecentTracks returns
        /// without a request and CanPlay stays false.
        /// </summary>
        public PlaylistDetailViewModel(IxsaZoApplication app, Playlist playlist)
        {
            if (playlist == null)
            {
                logger.Error("ctor(app, playlist): Null playlist supplied. Won't be able to supply any data.");
            }
            Playlist = playlist;
            adManager = app.AdManager;
            api = app.Api;
            audioPlayer = app.AudioPlayer;
            followedModel = app.FollowedPlaylistsModel;
            trackVoteManager = app.TrackVoteManager;

            // Load the recent tracks
            Task.Run(async () => { await LoadRecentTracks(); });

            SetupSubscriptions();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The setter compares references and raises no notification when the same object is
        /// assigned again.
        /// </summary>
        public Playlist Playlist {
            get => playlist;
            private set
            {
                if (value == playlist)
                {
                    return;
                }
                playlist = value;
                OnPropertyChanged(nameof(Playlist));
            }
        }
        [Obsolete("Use Playlist property directly")]
        public string Name => playlist?.Name;
        [Obsolete("Use Playlist property directly")]
        public string Description => playlist?.Description;
        [Obsolete("Use Playlist property directly")]
        public List<Tag> Tags => playlist?.Tags;
        /// <summary>
        /// Null until a playlist is available, so a bound view can tell unknown apart from not
        /// followed; otherwise the followed-items model answers.
        /// </summary>
        public bool? IsFollowing
        {
            get
            {
                if (playlist == null)
                {
                    return null;
                }

                return followedModel.IsFollowed(playlist);
            }
        }
        [Obsolete("Use Playlist property directly")]
        public Uri UriToShare => playlist?.ShareUri;
        public string CuratorSlug => playlist?.Curator.Slug;
        [Obsolete("Use Playlist property's Curator property directly")]
        public string CuratorName => playlist?.Curator.Name;
        [Obsolete("Use Playlist property's Curator property directly")]
        public bool? CuratorIsStaff => playlist?.Curator.Official;
        public int? NewTrackCount => null;
        [Obsolete("Use Playlist property directly")]
        public int? TrackCount => playlist?.TrackCount;
        [Obsolete("Use Playlist property directly")]
        public TimeSpan? Duration => playlist?.Duration;
        [Obsolete("Use Playlist property directly")]
        public long? FollowCount => playlist?.FollowCount;
        [Obsolete("Use Playlist property directly")]
        public long? PlayCount => playlist?.PlayCount;
        public bool CanPlay => playlist != null;
        public string CuratorImageUrlString => playlist?.Curator.DefaultImageUrlString;

        /// <summary>
        /// True only when this playlist is the player's current one. While an audio ad is playing,
        /// the ad controller's flag decides; otherwise any non-idle player state counts as playing.
        /// </summary>
        public bool IsPlaying
        {
            get
            {
                if (!IsInPlayer)
                    return false;

                if (adManager.AnyAudioAdPlaying)
                {
                    return adManager.AudioAdController.AudioAdPlaying;
                }
                return audioPlayer.IsIdle == false;
            }
        }
		
        /// <summary>
        /// A change also raises ErrorLoadingDetails so views bound to both refresh together.
        /// </summary>
        public bool LoadingDetails
        {
            get { return loadingDetails; }
            private set
            {
                if (loadingDetails == value)
                {
                    return;
                }

                loadingDetails = value;
                OnPropertyChanged(nameof(LoadingDetails));
                OnPropertyChanged(nameof(ErrorLoadingDetails));
            }
        }
        public bool ErrorLoadingDetails
        {
            get { return errorLoadingDetails; }
            private set
            {
                if (errorLoadingDetails == value)
                {
                    return;
                }

                errorLoadingDetails = value;
                OnPropertyChanged(nameof(ErrorLoadingDetails));
            }
        }
		
        public bool LoadingRecentTracks
        {
            get { return loadingRecentTracks; }
            private set
            {
                if (loadingRecentTracks == value)
                {
                    return;
                }

                loadingRecentTracks = value;
                OnPropertyChanged(nameof(LoadingRecentTracks));
            }
        }
        /// <summary>
        /// Computed on each read; AudioPlayerOnPropertyChanged raises it when the playback time
        /// changes for this playlist.
        /// </summary>
        public double? Progress => audioPlayer.GetPlaylistProgress(playlist);

        /// <summary>
        /// Compares by Id, so a different Playlist instance with the same id still counts as the
        /// one in the player.
        /// </summary>
        private bool IsInPlayer =>
            Playlist != null
            && audioPlayer.IsInPlaylistsMode
            && playlist.Id == audioPlayer.CurrentPlaylist.Id;

        /// <summary>
        /// Returns an already completed task when Playlist is set. Otherwise the null check is
        /// repeated under the lock, because a load that finished between the first check and the
        /// lock has already emptied the list and a newly added task would never complete. A queued
        /// task ends with true, cancelled or faulted, as LoadDetails ends.
        /// </summary>
        public Task<bool> LoadingOfPlaylistDetails()
        {
            if (playlist != null)
            {
                var tcs = new TaskCompletionSource<bool>();
                tcs.SetResult(true);
                return tcs.Task;
            }
            else
            {
                var tcs = new TaskCompletionSource<bool>();
                lock (loadingCompletionAwaiters)
                {
                    if (playlist != null)
                    {
                        tcs.SetResult(true);
                        return tcs.Task;
                    }
                    loadingCompletionAwaiters.Add(tcs);
                }
                return tcs.Task;
            }
        }

        /// <summary>
        /// Returns false and does nothing when there is no playlist or it is already playing. If an
        /// audio ad is playing while this playlist is in the player, the ad's playback is toggled
        /// instead of starting the playlist again; in every other case the player is asked to play
        /// the playlist.
        /// </summary>
        public bool Play()
        {
            if (!CanPlay)
            {
                logger.Warn($"{nameof(Play)}: can't play this playlist right now.");
                return false;
            }
            if (IsPlaying)
            {
                logger.Warn($"{nameof(Play)} called on a playlist that is already playing.");
                return false;
            }

            logger.Info("Requesting playlist playback for playlist \"{0}\" (id {1}).", playlist.Name, playlist.Id);

            if (adManager.AnyAudioAdPlaying)
            {
                if (IsInPlayer)
                {
                    adManager.AudioAdController.TogglePlayback();
					return true;
                }
            }
            audioPlayer.PlayPlaylist(playlist);
			return true;
        }
        /// <summary>
        /// While an ad is playing only the ad is stopped and the method returns without stopping
        /// the player.
        /// </summary>
        public void Pause()
        {
            if (adManager.AnyAudioAdPlaying)
            {
                adManager.AudioAdController.StopPlayback();
                return;
            }
            audioPlayer.Stop();
        }
        /// <summary>
        /// The follow analytics event is logged even when no playlist is loaded and nothing
        /// changed.
        /// </summary>
        public void FollowPlaylist()
        {
            if (playlist != null)
            {
                SetFollowing(true);
            }
            Support.FlurryHelper.FollowEvent.LogEvent(Support.FlurryHelper.FollowOrigins.PlaylistDetail, Support.FlurryHelper.Items.Playlist, false);
        }
        public void UnfollowPlaylist()
        {
            if (playlist != null)
            {
                SetFollowing(false);
            }
            Support.FlurryHelper.FollowEvent.LogEvent(Support.FlurryHelper.FollowOrigins.PlaylistDetail, Support.FlurryHelper.Items.Playlist, true);
        }

        /// <summary>
        /// Lowers the up count if the vote manager reports this track as voted up, otherwise the
        /// down count, then asks the manager to remove the vote in this playlist's context.
        /// Playlist must be set, since its Id is passed.
        /// </summary>
        public void RemoveVote(TrackMetadata metadata)
        {
            if (CheckVoteState(metadata, true))
            {
                metadata.Votes.Up -= 1;
            }
            else
            {
                metadata.Votes.Down -= 1;
            }
            
            var trackWithContext = metadata.ConvertToTrackWithContext(BaseAudioPlayer.PlayerContext.Playlist);
            trackVoteManager.RemoveVote(trackWithContext, null, playlist.Id);
        }

        /// <summary>
        /// The local count changes before the vote is handed to the vote manager with this
        /// playlist's Id.
        /// </summary>
        public void Vote(TrackMetadata metadata, bool voteUp)
        {
            if (voteUp)
            {
                metadata.Votes.Up += 1;
            }
            else
            {
                metadata.Votes.Down += 1;
            }
            
            var trackWithContext = metadata.ConvertToTrackWithContext(BaseAudioPlayer.PlayerContext.Playlist);
            trackVoteManager.Vote(trackWithContext, voteUp, null, playlist.Id);
        }

       
        /// <summary>
        /// The vote manager is asked by track id and direction only; the playlist plays no part in
        /// the check.
        /// </summary>
        public bool CheckVoteState(TrackMetadata metadata, bool voteUp)
        {
            var currentTrackId = (long) metadata.TrackId;
           
            return trackVoteManager.CheckVote(voteUp, currentTrackId);
        }

        public Uri GetPlaylistArtworkUri(int size) => playlist?.GetSizedImageUri(size, "default");
        public Uri GetCuratorArtworkUri(int size) => playlist?.Curator.GetSizedImageUri(size, "default");


        public void Dispose()
        {
            Dispose(true);
        }
        /// <summary>
        /// Runs once, and the flag is set only in the disposing branch. Each handler added in
        /// SetupSubscriptions is removed here, since a subscribed handler keeps this object
        /// reachable from the app's shared services.
        /// </summary>
        protected virtual void Dispose(bool dispose)
        {
            if (disposed)
            {
                return;
            }

            if (dispose)
            {
                RecentTracks = null;
                playlist = null;

                lifecycleCts.Cancel();
                lifecycleCts.Dispose();
                lifecycleCts = null;

                audioPlayer.PropertyChanged -= AudioPlayerOnPropertyChanged;
                audioPlayer.PlaylistFinished -= AudioPlayerOnPlaylistFinished;
                trackVoteManager.Voted -= TrackVoteManagerOnVoteChanged;
                trackVoteManager.VoteRemoved -= TrackVoteManagerOnVoteChanged;
                adManager.AudioAdController.PropertyChanged -= AudioAdControllerOnPropertyChanged;
                followedModel.ItemFollowed -= FollowedUpdate;
                followedModel.ItemUnfollowed -= FollowedUpdate;
                disposed = true;
            }
        }
        /// <summary>
        /// Every subscription here needs a matching removal in Dispose.
        /// </summary>
        private void SetupSubscriptions()
        {
            audioPlayer.PropertyChanged += AudioPlayerOnPropertyChanged;
            audioPlayer.PlaylistFinished += AudioPlayerOnPlaylistFinished;
            trackVoteManager.Voted += TrackVoteManagerOnVoteChanged;
            trackVoteManager.VoteRemoved += TrackVoteManagerOnVoteChanged;
            adManager.AudioAdController.PropertyChanged += AudioAdControllerOnPropertyChanged;
            followedModel.ItemFollowed += FollowedUpdate;
            followedModel.ItemUnfollowed += FollowedUpdate;
        }
        /// <summary>
        /// FollowCount changes right away only when the follow state actually changes: following an
        /// unfollowed playlist with 10 follows shows 11 at once. The toggle request runs in the
        /// background; on failure the count on the playlist captured before the request moves back
        /// by one (11 back to 10) and IsFollowing is raised again.
        /// </summary>
        private void SetFollowing(bool follow)
        {
            if (playlist == null)
            {
                logger.Warn("SetFollowing called when the playlist hasn't loaded yet.");
                return;
            }

            var updateCountNow = followedModel.IsFollowed(playlist) != follow;
			var localPlaylist = playlist;
            Task.Run(async () =>
            {
                var result = await followedModel.ToggleFollowing(playlist, follow);
                if (result.Status == AsyncOperationStatus.Failure)
                {
                    logger.ErrorException($"Failed to {(follow ? "follow" : "unfollow")} content.", result.Exception);
                    // Update count will have happened, but then been reverted, since it didn't work.
                    localPlaylist.FollowCount += follow ? -1 : 1;
                    OnPropertyChanged(nameof(IsFollowing));
                }
            });
            if (updateCountNow)
            {
                playlist.FollowCount += follow ? 1 : -1;
                OnPropertyChanged(nameof(IsFollowing));
            }
        }
        /// <summary>
        /// Returns at once if a load is already running. On success it records the player's current
        /// track when this playlist is playing, starts the history load in the background and
        /// completes waiting tasks with true; cancellation cancels them and any other failure
        /// faults them with that exception.
        /// </summary>
        private async Task LoadDetails()
        {
            if (LoadingDetails)
            {
                return;
            }
            LoadingDetails = true;
            try
            {
                // The request goes through the API's default retry policy under lifecycleCts, by
                // id when one was given and by slug otherwise.
                Playlist = await BackgroundableOperation.Perform(async (token) => await IxsaZoAPI.DefaultRetryPolicy.ExecuteAsync(() => (playlistId.HasValue ? api.GetPlaylistDetail(playlistId.Value, token) : api.GetPlaylistDetail(playlistSlug, token))), lifecycleCts.Token);
                if (IsInPlayer)
                {
                    // Remembered so the next track change can move it into RecentTracks.
                    currentTrack = audioPlayer.Track.ConvertToTrackMetadata(DateTimeOffset.Now);
                }
                LoadingDetails = false;

                // Load recently played tracks now
                Task.Run(async () => { await LoadRecentTracks(); });

                CompleteLoadingAwaiters(tcs => tcs.SetResult(true));
                errorLoadingDetails = false;

            }
            catch (OperationCanceledException)
            {
                CompleteLoadingAwaiters(tcs => tcs.SetCanceled());
            }
            catch (Exception ex)
            {
                logger.ErrorException($"Exception while trying to load playlist details for {nameof(playlistSlug)}: \"{{{nameof(playlistSlug)}}}\"", ex);
                CompleteLoadingAwaiters(tcs => tcs.SetException(ex));
                errorLoadingDetails = true;
            }
            finally
            {
                LoadingDetails = false;
            }
        }

        /// <summary>
        /// Completes and clears the awaiters under one lock, so each is completed exactly once.
        /// Awaiters added later wait for the next load.
        /// </summary>
        private void CompleteLoadingAwaiters(Action<TaskCompletionSource<bool>> complete)
        {
            lock (loadingCompletionAwaiters)
            {
                loadingCompletionAwaiters.ForEach(complete);
                loadingCompletionAwaiters.Clear();
            }
        }
        /// <summary>
        /// Returns if a history load is already running, and with a warning if there is no playlist
        /// yet. The request uses a new cancellation source that replaces lifecycleCts.
        /// </summary>
        private async Task LoadRecentTracks()
        {
            if (LoadingRecentTracks)
            {
                return;
            }
            if (playlist == null)
            {
                logger.Warn("Tried to load listening history before we had a playlist object. Aborting.");
                return;
            }
            LoadingRecentTracks = true;
            lifecycleCts?.Dispose();
            lifecycleCts = new CancellationTokenSource();
            try
            {
                var playlistTracks = await BackgroundableOperation.Perform(async (token) =>
                {
                    return await IxsaZoAPI.DefaultRetryPolicy.ExecuteAsync(() => api.GetListeningHistoryForPlaylist(playlist.Id, token));
                }, lifecycleCts.Token);

                if (IsInPlayer)
                {
                    // We don't want to present the first track (the one currently playing/paused)
                    playlistTracks.RemoveAll(t => t.TrackId == audioPlayer.Track?.Id);
                }

                // Reverse order for proper inserting into the collection.
                playlistTracks.Reverse();

                // Requests votes for all fetched tracks in one call in this playlist's context
                // before they are added.
                UpdateTrackVotes(playlistTracks);

                RecentTracks.AddRange(playlistTracks);
            }
            catch (OperationCanceledException)
            {
                // Task was cancelled, no need to handle this explicitly.
                return;
            }
            catch (Exception ex)
            {
                logger.ErrorException($"Exception while trying to load track history for playlist" + $"{playlist.Id} (\"{playlist.Curator.Slug}/{playlist.Slug}\")", ex);
            }
            finally
            {
                LoadingRecentTracks = false;
            }
        }

        /// <summary>
        /// Ignores changes while this playlist is not the player's current one. State and playback
        /// time changes are passed on as IsPlaying and Progress.
        /// </summary>
        private void AudioPlayerOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (Playlist == null)
            {
                return;
            }
            if (!IsInPlayer)
            {
                return;
            }
            switch (args.PropertyName)
            {
                case nameof(audioPlayer.State):
                    OnPropertyChanged(nameof(IsPlaying));
                    break;
                case nameof(audioPlayer.CurrentPlaybackTime):
                    OnPropertyChanged(nameof(Progress));
                    break;
                // When the new track is not already first in RecentTracks, the remembered track is
                // inserted at index 0 and the new track becomes currentTrack; if the new track has
                // the remembered track's id, a fresh copy of it is inserted instead. Example: A is
                // playing, then B starts, so A goes to the front and B is remembered.
                case nameof(audioPlayer.Track):
                    // Player tracks that are not a TrackWithContext are ignored.
                    if (!(audioPlayer.Track is TrackWithContext newTrack))
                    {
                        break;
                    }

                    if (RecentTracks.Count == 0 || newTrack.Id != RecentTracks.First().TrackId)
                    {
                        var trackVm = newTrack.ConvertToTrackMetadata(DateTimeOffset.Now);
                        if (newTrack.Id == currentTrack?.TrackId)
                        {
                            RecentTracks.Insert(0, newTrack.ConvertToTrackMetadata(DateTimeOffset.Now));
                        }
                        else
                        {
                            if (currentTrack != null)
                            {
                                RecentTracks.Insert(0, currentTrack);
                            }
                        }
                        currentTrack = trackVm;
                    }
                    break;
            }
        }
        private void FollowedUpdate(object sender, Support.FollowedItemsModel<Playlist>.FollowChangeEventArgs<Playlist> args)
        {
            OnPropertyChanged(nameof(IsFollowing));
        }

        /// <summary>
        /// Acts only when the sender is a Playlist whose id equals playlistId; it then clears the
        /// history and the remembered track and raises RecentTracks.
        /// </summary>
        private void AudioPlayerOnPlaylistFinished(object sender, EventArgs e)
        {
            if (sender is Playlist playlist)
            {
                if (playlistId == playlist.Id)
                {
                    currentTrack = null;
                    RecentTracks.Clear();
                    OnPropertyChanged(nameof(RecentTracks));
                }
            }
        }
        /// <summary>
        /// Only the ad-playing flag matters here, since IsPlaying reads it while an ad is playing.
        /// </summary>
        private void AudioAdControllerOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(adManager.AudioAdController.AudioAdPlaying))
            {
                OnPropertyChanged(nameof(IsPlaying));
            }
        }


        /// <summary>
        /// Converts each entry to a track in playlist context, then asks for all their votes in one
        /// call for this playlist.
        /// </summary>
        private void UpdateTrackVotes(List<TrackMetadata> metadata)
        {
            var listOfTracks = new List<Track>();
            foreach (var trackMetadata in metadata)
            {
                listOfTracks.Add(trackMetadata.ConvertToTrackWithContext(BaseAudioPlayer.PlayerContext.Playlist));
            }
            trackVoteManager.RetrieveTrackVotes(listOfTracks, null, Playlist.Id);
        }
        /// <summary>
        /// Searches from the end and updates the last entry with the event's track id, copying only
        /// the up count from the event's track.
        /// </summary>
        private void TrackVoteManagerOnVoteChanged(object sender, TrackVoteManager.TrackVoteEventArgs args)
        {
            var metadata = RecentTracks.LastOrDefault(t => t.TrackId == args.TrackId);
            if (metadata != null)
            {
                metadata.Votes.Up = args.TrackVote.Track.Votes.Up;
            }
        }

        /// <summary>
        /// Raises PropertyChanged for the given name, defaulting to the calling member's name.
        /// </summary>
        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
