/*
 * Backs a channel page. The constructor subscribes to events from the app, the player, the
 * followed-shows model and the listen history. It also starts loading the schedule slice, the live
 * event, the channel history and similar channels. Dispose undoes the subscriptions and cancels
 * lifetime work, so every instance must be disposed. Setting Active to true starts a loop that
 * refreshes the live event and the current track every RefreshInterval until Active goes false.
 * Derived properties such as ChannelIsPlaying and CurrentLikeableTrack are computed on read, and
 * outside changes only raise PropertyChanged for them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using IxsaZo.Annotations;
using IxsaZo.Logging;
using IxsaZo.Playback;
using IxsaZo.Support;
using static IxsaZo.Api.IxsaZoAPI;

namespace IxsaZo.ViewModels
{
    /// <summary>
    /// A channel's page: its now-playing track, what the listener heard on it lately, its
    /// upcoming shows and what airs live, the channels like it, favouriting and following its
    /// shows. While active it refreshes the now-playing track and the live event.
    /// </summary>
    public class ChannelDetailViewModel : INotifyPropertyChanged, IDisposable, IActivatingViewModel
    {
        private readonly Logger logger = LogManager.GetLogger(nameof(ChannelDetailViewModel));
        private readonly IxsaZoApplication app = IxsaZoApplication.Instance;
        private readonly AudioPlayer audioPlayer;
        private readonly int maxUpcomingEvents;
        /// <summary>
        /// lifecycleCts covers work tied to the whole lifetime, such as loading similar channels.
        /// activeCts covers only the refresh loop and is null whenever the page is inactive.
        /// </summary>
        private readonly CancellationTokenSource lifecycleCts = new CancellationTokenSource();
        private CancellationTokenSource activeCts;
        /// <summary>
        /// Once set, this stops Active from starting the loop again.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Lists at most maxUpcomingEvents of the channel's upcoming shows.
        /// </summary>
        public ChannelDetailViewModel([NotNull] Channel channel, int maxUpcomingEvents)
        {
            Channel = channel;
            this.maxUpcomingEvents = maxUpcomingEvents;
            audioPlayer = app.AudioPlayer;

            app.PropertyChanged += AppOnPropertyChanged;
            audioPlayer.PropertyChanged += AudioPlayerOnPropertyChanged;
            app.FollowedShowsModel.FollowedItemsUpdate += FollowedShowsOnUpdate;
            app.ListenHistoryManager.RemoteTrackHistoryUpdated += ListenHistoryOnRemoteTrackHistoryUpdated;

            UpdateUpcomingEvents();
            // The returned flag is ignored here; the dictionary is simply filled with this
            // channel's live event.
            ChannelsViewModel.UpdateCurrentlyAiring(app, CurrentlyAiringOnChannels, new[] { channel });
            // The result is discarded. RecentlyPlayed calls this again on read, and a remote
            // history update for this channel prompts that reread.
            app.ListenHistoryManager.GetChannelHistory(channel);
            LoadSimilarChannels();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotNull]
        public Channel Channel { get; }

        /// <summary>
        /// The channel's shows not yet over, soonest first; null until the schedule is loaded.
        /// </summary>
        [CanBeNull]
        public List<UpcomingEvent> UpcomingEvents { get; private set; }

        /// <summary>
        /// The event airing now on the channel, under the channel's id. The same dictionary is kept
        /// and updated.
        /// </summary>
        public Dictionary<long, UpcomingEvent> CurrentlyAiringOnChannels { get; } = new Dictionary<long, UpcomingEvent>();

        [CanBeNull]
        public CurrentTrack CurrentTrack => Channel.CurrentTrack;

        /// <summary>
        /// The player's copy of the now-playing track, which carries the listener's votes; null
        /// unless the player is on this channel and plays that track.
        /// </summary>
        [CanBeNull]
        public Track CurrentLikeableTrack =>
            audioPlayer.IsChannelActive(Channel) && audioPlayer.Track?.Id == CurrentTrack?.Track?.Id ? audioPlayer.Track : null;

        /// <summary>
        /// Filled once loaded; the same list is kept, so a list adapter may hold on to it.
        /// </summary>
        public List<Channel> SimilarChannels { get; } = new List<Channel>();

        /// <summary>
        /// The tracks the listener heard on the channel, latest first; null until loaded.
        /// </summary>
        [CanBeNull]
        public List<TrackMetadata> RecentlyPlayed
        {
            get
            {
                var history = app.ListenHistoryManager.GetChannelHistory(Channel);
                // Enumerable.Reverse builds a reversed copy, leaving the manager's list in its
                // stored order.
                return history == null ? null : Enumerable.Reverse(history).ToList();
            }
        }

        public bool ChannelIsFavorite => app.ChannelIsFavorite(Channel);

        /// <summary>
        /// All three conditions must hold: the player is on this channel, in radio context, and not
        /// idle.
        /// </summary>
        public bool ChannelIsPlaying =>
            audioPlayer.CurrentChannel?.Id == Channel.Id &&
            audioPlayer.Context == BaseAudioPlayer.PlayerContext.Radio &&
            audioPlayer.State != BaseAudioPlayer.PlayerState.Idle;

        public Uri ChannelUriToShare => Channel.ShareUri;

        /// <summary>
        /// True while the page is on screen: the now-playing track and the live event are
        /// refreshed only then.
        /// </summary>
        public bool Active
        {
            set
            {
                // The property does nothing when the state is unchanged (active exactly when
                // activeCts is non-null) or when activating after dispose. For example, setting
                // true twice starts only one loop.
                if (value == (activeCts != null) || (value && disposed)) return;
                // The old loop is cancelled before its source is disposed; the loop then exits
                // through OperationCanceledException.
                activeCts?.Cancel();
                activeCts?.Dispose();
                activeCts = value ? new CancellationTokenSource() : null;
                if (value) RefreshWhileActive(activeCts.Token);
            }
        }

        public bool IsFollowed(Show show) => app.FollowedShowsModel.IsFollowed(show);

        public void ToggleFavorite()
        {
            app.ToggleFavorite(Channel);
        }

        public async void ToggleFollowShow(Show show)
        {
            // The new state is the opposite of what IsFollowed reports right now.
            var result = await app.FollowedShowsModel.ToggleFollowing(show, !IsFollowed(show));
            if (result.Status != AsyncOperationStatus.Success)
            {
                logger.ErrorException($"Couldn't change the following of show {show.Id}.", result.Exception);
                // The rows show the unchanged state again.
                OnPropertyChanged(nameof(UpcomingEvents));
            }
        }

        public void Dispose()
        {
            if (disposed) return;
            // Setting Active to false stops the refresh loop before the object is marked disposed.
            Active = false;
            disposed = true;
            app.PropertyChanged -= AppOnPropertyChanged;
            audioPlayer.PropertyChanged -= AudioPlayerOnPropertyChanged;
            app.FollowedShowsModel.FollowedItemsUpdate -= FollowedShowsOnUpdate;
            app.ListenHistoryManager.RemoteTrackHistoryUpdated -= ListenHistoryOnRemoteTrackHistoryUpdated;
            // Cancels a similar-channels load that is still running.
            lifecycleCts.Cancel();
            lifecycleCts.Dispose();
        }

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private async void LoadSimilarChannels()
        {
            try
            {
                var similarChannels = await BackgroundableOperation.Perform(token =>
                    DefaultRetryPolicy.ExecuteAsync(() => app.Api.GetSimilarChannels(Channel.Id, token)), lifecycleCts.Token);
                // Similar channel ids are mapped to the app's channels. Ids the app doesn't know
                // (which give null) and this channel itself are dropped. For example, ids [3, this
                // id, 99 unknown] keep only channel 3.
                SimilarChannels.AddRange((similarChannels ?? new List<SimilarChannel>())
                    .Select(similar => app.GetChannel(similar.SimilarChannelId))
                    .Where(channel => channel != null && channel.Id != Channel.Id));
                // The list object stays the same, so only this notification tells holders that new
                // items arrived.
                OnPropertyChanged(nameof(SimilarChannels));
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                logger.ErrorException($"Couldn't load the channels similar to channel {Channel.Id}.", e);
            }
        }

        private async void RefreshWhileActive(CancellationToken token)
        {
            try
            {
                // Each round refreshes the live event first, then the track, then waits.
                // Cancellation during the fetch or the delay ends the loop.
                while (true)
                {
                    UpdateCurrentlyAiring();
                    await RefreshCurrentTrack(token);
                    await Task.Delay(ChannelsViewModel.RefreshInterval, token);
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        private async Task RefreshCurrentTrack(CancellationToken token)
        {
            CurrentTrack currentTrack;
            try
            {
                // The exception filter lets cancellation escape to RefreshWhileActive to stop the
                // loop. Any other failure is logged and skips only this round.
                currentTrack = await BackgroundableOperation.Perform(t =>
                    DefaultRetryPolicy.ExecuteAsync(() => app.Api.GetCurrentTrackForChannel(Channel.Id, t)), token);
            }
            catch (Exception e) when (!(e is OperationCanceledException))
            {
                logger.WarnException($"Couldn't refresh the current track of channel {Channel.Id}.", e);
                return;
            }

            // A null reply, a reply without a track, or the same track id (say 42 again) changes
            // nothing and raises no events.
            if (currentTrack?.Track == null || currentTrack.Track.Id == CurrentTrack?.Track?.Id) return;
            // This writes onto the shared Channel object, so everything else holding it sees the
            // new track.
            Channel.CurrentTrack = currentTrack;
            OnPropertyChanged(nameof(CurrentTrack));
            OnPropertyChanged(nameof(CurrentLikeableTrack));
        }

        private void UpdateUpcomingEvents()
        {
            // Keeps events whose show airs on this channel, drops ended ones through NotEnded, and
            // takes at most maxUpcomingEvents. A null result from NotEnded leaves UpcomingEvents
            // null.
            UpcomingEvents = EventsListViewModel.NotEnded(app, app.UpcomingEvents?
                    .Where(e => e.Show?.Channels?.Any(channel => channel.Id == Channel.Id) == true))?
                .Take(maxUpcomingEvents)
                .ToList();
            OnPropertyChanged(nameof(UpcomingEvents));
        }

        private void UpdateCurrentlyAiring()
        {
            // PropertyChanged is raised only when UpdateCurrentlyAiring returns true.
            if (ChannelsViewModel.UpdateCurrentlyAiring(app, CurrentlyAiringOnChannels, new[] { Channel }))
            {
                OnPropertyChanged(nameof(CurrentlyAiringOnChannels));
            }
        }

        private void AppOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(IxsaZoApplication.FavoriteChannels):
                    OnPropertyChanged(nameof(ChannelIsFavorite));
                    break;
                // The schedule slice and the live event both come from the app's UpcomingEvents,
                // so both are rebuilt.
                case nameof(IxsaZoApplication.UpcomingEvents):
                    UpdateUpcomingEvents();
                    UpdateCurrentlyAiring();
                    break;
            }
        }

        private void AudioPlayerOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                // A change of channel, context or state can change both ChannelIsPlaying and
                // CurrentLikeableTrack.
                case nameof(AudioPlayer.CurrentChannel):
                case nameof(AudioPlayer.Context):
                case nameof(AudioPlayer.State):
                    OnPropertyChanged(nameof(ChannelIsPlaying));
                    OnPropertyChanged(nameof(CurrentLikeableTrack));
                    break;
                case nameof(AudioPlayer.Track):
                    OnPropertyChanged(nameof(CurrentLikeableTrack));
                    break;
            }
        }

        private void FollowedShowsOnUpdate(object sender, EventArgs args)
        {
            // The rows reread their follow state through IsFollowed; the list itself is unchanged.
            OnPropertyChanged(nameof(UpcomingEvents));
        }

        private void ListenHistoryOnRemoteTrackHistoryUpdated(object sender, ListenHistoryManager.ListenHistoryArgs args)
        {
            // History updates arrive for every channel; only this channel's update is passed on.
            if (args.ChannelId == Channel.Id)
            {
                OnPropertyChanged(nameof(RecentlyPlayed));
            }
        }
    }
}
