/*
 * Presents the channel data held by the application object as bindable properties and relays its
 * change notifications under this view model's own names. The constructor subscribes to the
 * application and the audio player and fills the airing dictionary once. Active starts or cancels
 * a loop that updates airing events and fetches current tracks every RefreshInterval. Favourites
 * flow both ways: assigning FavoriteChannels uploads them, and RefreshFavorites downloads them,
 * applying the result only if no upload began meanwhile. Dispose detaches the handlers and cancels
 * outstanding work.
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
    /// The channel lists: all channels, the favourites, the styles and the popular filter, the
    /// channel playing and what airs live on each channel. While active it refreshes every
    /// channel's now-playing track and raises ChannelPropertyChanged for each one that changed.
    /// </summary>
    public class ChannelsViewModel : INotifyPropertyChanged, IDisposable, IActivatingViewModel
    {
        internal const string PopularFilterKey = "popular";
        /// <summary>
        /// This is the pause after each pass ends, so passes start at least 30 seconds apart, plus
        /// however long the fetch took.
        /// </summary>
        internal static readonly TimeSpan RefreshInterval = TimeSpan.FromSeconds(30);

        private readonly Logger logger = LogManager.GetLogger(nameof(ChannelsViewModel));
        private readonly IxsaZoApplication app;
        private readonly AudioPlayer audioPlayer;
        /// <summary>
        /// Lives as long as the object and cancels RefreshFavorites on Dispose.
        /// </summary>
        private readonly CancellationTokenSource lifecycleCts = new CancellationTokenSource();
        /// <summary>
        /// Non-null exactly while the polling loop should run; Active has no getter and uses this
        /// field to tell its own state.
        /// </summary>
        private CancellationTokenSource activeCts;
        private bool disposed;

        public ChannelsViewModel() : this(IxsaZoApplication.Instance)
        {
        }

        public ChannelsViewModel(IxsaZoApplication app)
        {
            this.app = app;
            audioPlayer = app.AudioPlayer;
            app.PropertyChanged += AppOnPropertyChanged;
            audioPlayer.PropertyChanged += AudioPlayerOnPropertyChanged;
            UpdateCurrentlyAiring(app, CurrentlyAiringOnChannels, AllChannels);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler<Channel.ChannelPropertyChangedEventArgs> ChannelPropertyChanged;

        public List<Channel> AllChannels => app.AllChannels;

        /// <summary>
        /// Assigning a list (a new order, or fewer channels) saves it to the member's account.
        /// </summary>
        public List<Channel> FavoriteChannels
        {
            get => app.FavoriteChannels;
            set
            {
                app.FavoriteChannels = value;
                app.UploadFavorites();
            }
        }

        /// <summary>
        /// The styles; the popular filter is not one of them.
        /// </summary>
        public List<ChannelFilter> ChannelFilters => app.ChannelFilters?.Where(filter => filter.Key != PopularFilterKey).ToList();

        public ChannelFilter PopularChannelFilter => app.ChannelFilters?.Find(filter => filter.Key == PopularFilterKey);

        [CanBeNull]
        public Channel CurrentPlayingChannel => audioPlayer.Context == BaseAudioPlayer.PlayerContext.Radio ? audioPlayer.CurrentChannel : null;

        /// <summary>
        /// The event airing now on each channel, by channel id. The same dictionary is kept and
        /// updated, so a list adapter may hold on to it.
        /// </summary>
        public Dictionary<long, UpcomingEvent> CurrentlyAiringOnChannels { get; } = new Dictionary<long, UpcomingEvent>();

        public bool TrialAllowed => app.MobileTrialEligible;

        /// <summary>
        /// True while the list is on screen: now-playing tracks and live events are refreshed
        /// only then.
        /// </summary>
        public bool Active
        {
            set
            {
                // Nothing happens when the requested state already holds, and a disposed instance
                // never restarts polling; setting Active to true twice starts one loop, not two.
                if (value == (activeCts != null) || (value && disposed)) return;
                // Cancelling the old token ends its loop at its next await, so at most one loop
                // runs at a time.
                activeCts?.Cancel();
                activeCts?.Dispose();
                activeCts = value ? new CancellationTokenSource() : null;
                // The loop is started without being awaited; RefreshWhileActive is async void, so
                // the setter returns once the loop first yields.
                if (value) RefreshWhileActive(activeCts.Token);
            }
        }

        /// <summary>
        /// Loads the member's favourites from the service again.
        /// </summary>
        public async void RefreshFavorites()
        {
            // Without a signed-in member there is nothing to load, and the method returns quietly.
            var member = app.MemberSession?.Member;
            if (member == null) return;

            try
            {
                // A pending upload goes first, and an upload begun meanwhile holds a newer list
                // than the reply.
                var uploads = app.FavoritesUploadsBegun;
                await app.FavoritesUploaded(lifecycleCts.Token);
                var favorites = await BackgroundableOperation.Perform(token =>
                    DefaultRetryPolicy.ExecuteAsync(() => app.Api.GetFavorites(member.Id, member.ApiKey, token)), lifecycleCts.Token);
                // Example: the counter reads 3 before the wait, the member reorders during the
                // fetch and it becomes 4; 3 differs from 4, so the fetched list is discarded.
                if (uploads != app.FavoritesUploadsBegun) return;
                // The service's Position sets the order, and favourites whose channel id the app
                // cannot resolve are dropped rather than kept as nulls.
                var channels = favorites.OrderBy(favorite => favorite.Position)
                    .Select(favorite => app.GetChannel(favorite.ChannelId))
                    .Where(channel => channel != null)
                    .ToList();
                // Only a different sequence of ids is assigned; a reply with the same ids in the
                // same order leaves the existing list untouched.
                if (app.FavoriteChannels == null || !channels.Select(c => c.Id).SequenceEqual(app.FavoriteChannels.Select(c => c.Id)))
                {
                    app.FavoriteChannels = channels;
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                // As an async void method it has no caller to observe errors, so other failures
                // are logged and the current favourites stay as they were.
                logger.ErrorException("Couldn't refresh the favourite channels.", e);
            }
        }

        public void Dispose()
        {
            // A second call returns here, so the tokens are never cancelled or disposed twice.
            if (disposed) return;
            Active = false;
            disposed = true;
            app.PropertyChanged -= AppOnPropertyChanged;
            audioPlayer.PropertyChanged -= AudioPlayerOnPropertyChanged;
            // Cancels any RefreshFavorites still waiting on the upload or the fetch.
            lifecycleCts.Cancel();
            lifecycleCts.Dispose();
        }

        /// <summary>
        /// Puts the event airing now on each of the channels into airing, and takes out the
        /// channels where nothing airs; true when an entry changed.
        /// </summary>
        internal static bool UpdateCurrentlyAiring(IxsaZoApplication app, Dictionary<long, UpcomingEvent> airing, IEnumerable<Channel> channels)
        {
            var changed = false;
            // A null channel list is treated as empty and reports no change.
            foreach (var channel in channels ?? Enumerable.Empty<Channel>())
            {
                var inProgress = app.ScheduledEventMonitor.GetEventInProgress(channel);
                // A channel without an entry leaves current null.
                airing.TryGetValue(channel.Id, out var current);
                // Compares by event id. Example: an entry for event 7 with event 7 still in
                // progress is skipped, event 8 in progress replaces it, and nothing in progress
                // removes it; no entry and nothing in progress is also skipped.
                if (inProgress?.Id == current?.Event.Id) continue;

                if (inProgress == null)
                {
                    airing.Remove(channel.Id);
                }
                else
                {
                    // A new UpcomingEvent is made only when the event differs, so unchanged
                    // entries keep their objects.
                    airing[channel.Id] = new UpcomingEvent(inProgress, app);
                }
                changed = true;
            }
            return changed;
        }

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private async void RefreshWhileActive(CancellationToken token)
        {
            try
            {
                // Each pass updates airing events from the local schedule, then fetches current
                // tracks, then waits; cancellation during the fetch or the delay ends the loop.
                while (true)
                {
                    UpdateCurrentlyAiring();
                    await RefreshCurrentTracks(token);
                    await Task.Delay(RefreshInterval, token);
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        private async Task RefreshCurrentTracks(CancellationToken token)
        {
            List<CurrentTrack> currentTracks;
            try
            {
                currentTracks = await BackgroundableOperation.Perform(t =>
                    DefaultRetryPolicy.ExecuteAsync(() => app.Api.GetCurrentTracks(t)), token);
            }
            catch (Exception e) when (!(e is OperationCanceledException))
            {
                // Other failures end only this pass; the loop still waits and tries again next
                // interval, while cancellation passes through to stop it.
                logger.WarnException("Couldn't refresh the channels' current tracks.", e);
                return;
            }

            // A null reply counts as empty.
            foreach (var currentTrack in currentTracks ?? new List<CurrentTrack>())
            {
                var channel = app.GetChannel(currentTrack.ChannelId);
                // Skips unknown channels, entries without a track and tracks already set, compared
                // by track id, so only a real change is announced.
                if (channel == null || currentTrack.Track == null || channel.CurrentTrack?.Track?.Id == currentTrack.Track.Id) continue;

                // The channel object is updated in place and announced per channel through
                // ChannelPropertyChanged, not through PropertyChanged.
                channel.CurrentTrack = currentTrack;
                ChannelPropertyChanged?.Invoke(this, new Channel.ChannelPropertyChangedEventArgs(channel, nameof(Channel.CurrentTrack)));
            }
        }

        private void UpdateCurrentlyAiring()
        {
            // The dictionary instance never changes, so PropertyChanged for it is raised only when
            // an entry was added, replaced or removed.
            if (UpdateCurrentlyAiring(app, CurrentlyAiringOnChannels, AllChannels))
            {
                OnPropertyChanged(nameof(CurrentlyAiringOnChannels));
            }
        }

        private void AppOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                // A new channel list may change which events air, so the dictionary is recomputed
                // as well.
                case nameof(IxsaZoApplication.AllChannels):
                    OnPropertyChanged(nameof(AllChannels));
                    UpdateCurrentlyAiring();
                    break;
                case nameof(IxsaZoApplication.FavoriteChannels):
                    OnPropertyChanged(nameof(FavoriteChannels));
                    break;
                // Both filter properties are derived from the same source list, so both are
                // re-announced.
                case nameof(IxsaZoApplication.ChannelFilters):
                    OnPropertyChanged(nameof(ChannelFilters));
                    OnPropertyChanged(nameof(PopularChannelFilter));
                    break;
                // A new schedule can change the event in progress on any channel.
                case nameof(IxsaZoApplication.UpcomingEvents):
                    UpdateCurrentlyAiring();
                    break;
                case nameof(IxsaZoApplication.MobileTrialEligible):
                    OnPropertyChanged(nameof(TrialAllowed));
                    break;
            }
        }

        private void AudioPlayerOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // CurrentPlayingChannel depends on both the channel and the player context, so a
            // change to either re-announces it.
            if (args.PropertyName == nameof(AudioPlayer.CurrentChannel) || args.PropertyName == nameof(AudioPlayer.Context))
            {
                OnPropertyChanged(nameof(CurrentPlayingChannel));
            }
        }
    }
}

namespace IxsaZo.Api
{
    public partial class IxsaZoAPI
    {
        public partial class Channel
        {
            /// <summary>
            /// A property of one channel changed (ChannelsViewModel.ChannelPropertyChanged). It is
            /// nested here because its user names it Channel.ChannelPropertyChangedEventArgs.
            /// </summary>
            public class ChannelPropertyChangedEventArgs : PropertyChangedEventArgs
            {
                public ChannelPropertyChangedEventArgs(Channel channel, string propertyName) : base(propertyName)
                {
                    // Carries the channel whose property changed alongside the property name.
                    Channel = channel;
                }

                public Channel Channel { get; }
            }
        }
    }
}
