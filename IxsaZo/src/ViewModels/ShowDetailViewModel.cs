/*
 * Backs a show's detail screen: it holds the show, pages in its episodes as display-ready
 * EpisodeInfo rows, and reports follow, reminder, live-broadcast and playback state for binding.
 * The show-based and id-based constructors start a background task that loads the show when it is
 * missing or incomplete, then the first episode page; the third constructor only wires up events
 * and loads nothing itself. Episode pages are kept in an EndlessScrollingList, which knows the
 * next and previous page numbers, and LoadEpisodes fills it forward or backward. Handlers on the
 * application, the audio player and the followed-shows model turn their changes into
 * PropertyChanged events. Dispose detaches or silences these handlers and cancels requests still
 * in flight.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using IxsaZo.Annotations;
using IxsaZo.Api;
using IxsaZo.Logging;
using IxsaZo.Playback;
using IxsaZo.Support;
using IxsaZo.ViewModels;
using Exception = System.Exception;

namespace IxsaZo.ViewModels {
    public class ShowDetailViewModel : IDataLoader<ShowDetailViewModel.EpisodeInfo>, INotifyPropertyChanged,
        IDisposable {
        /// <summary>
        /// Page size asked of the API. It defaults to 25, and the constructors may replace it,
        /// which a readonly field allows.
        /// </summary>
        private readonly Int32 EpisodesPerPage = 25;
        #pragma warning disable CS0169
        [NotNull] private readonly Logger logger = LogManager.GetLogger("ShowDetailViewModel");
        #pragma warning restore CS0169
        [NotNull] protected readonly IxsaZoApplication app;
        /// <summary>
        /// Taken from app in Initialize; every playback query and command goes through it.
        /// </summary>
        private AudioPlayer audioPlayer;

        /// <summary>
        /// Its token goes to every API call made by LoadShow and LoadEpisodes, so the Cancel in
        /// Dispose reaches requests still running.
        /// </summary>
        private readonly CancellationTokenSource lifecycleCts = new CancellationTokenSource();

        /// <summary>
        /// Created in Initialize, which every constructor calls, so it is set before any other
        /// member runs.
        /// </summary>
        [CanBeNull] private EndlessScrollingList<EpisodeInfo> episodes;
        private IxsaZoAPI.Show show;

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler<DataLoadEventArgs> DataFinishedLoading;
        public event EventHandler<DataLoadEventArgs> DataStartedLoading;

        /// <summary>
        /// Unlike the other setters, this one raises PropertyChanged even when the same show is
        /// assigned again.
        /// </summary>
        public virtual IxsaZoAPI.Show Show {
            get => show;
            protected set {
                show = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A null show counts as not followed. Change notices come from the FollowedItemsUpdate
        /// handler set up in Initialize and from UpdateShowFollowing.
        /// </summary>
        public Boolean Following => Show == null
            ? false
            : app.FollowedShowsModel.IsFollowed(Show);

        /// <summary>
        /// Setting the current value does nothing. Otherwise it subscribes or unsubscribes the show
        /// with the app's reminder service and notifies. The setter dereferences show, so a show
        /// must be loaded first.
        /// </summary>
        public Boolean ReminderEnabled {
            get => Show == null ? false : app.EventReminder.IsSubscribedToShow(Show);
            set {
                if (ReminderEnabled == value) return;
                if (value) {
                    logger.Info("Subscribing to show {0}", show.Name);
                    app.EventReminder.SubscribeToShow(show);
                } else {
                    logger.Info("Unsubscribing from show {0}", show.Name);
                    app.EventReminder.UnsubscribeFromShow(show);
                }
                OnPropertyChanged();
            }
        }

        public String PreferredBannerImageUrlTemplate => Show?.PreferredBannerImageUrlTemplate;
        public String PreferredArtImageUrlTemplate => Show?.GetPreferredArtImageUrlTemplate();

        [CanBeNull]
        private String periodicity;
        /// <summary>
        /// Joined once and cached: a schedule of "Mondays 9pm" and "Fridays 6pm" becomes "Mondays
        /// 9pm, Fridays 6pm". An empty or missing schedule returns null and caches nothing, so the
        /// next read checks again.
        /// </summary>
        public String Periodicity {
            get {
                if (Show == null) return null;
                if (periodicity != null) return periodicity;
                if (Show.HumanReadableSchedule == null || Show.HumanReadableSchedule.Count == 0) return null;
                periodicity = String.Join(", ", Show.HumanReadableSchedule);
                return periodicity;
            }
        }

        /// <summary>
        /// LoadEpisodes raises PropertyChanged for this after each reset and each added page.
        /// </summary>
        public List<EpisodeInfo> Episodes => episodes.Data;

        public Boolean Loading => LoadingEpisodes;

        /// <summary>
        /// Records whether the current or latest load fetches the previous page. It keeps its value
        /// after loading ends and raises no PropertyChanged.
        /// </summary>
        public Boolean IsLoadingDataToPrepend { get; private set; }

        private Boolean loadingEpisodes;
        public Boolean LoadingEpisodes {
            get => loadingEpisodes;
            private set {
                if (Equals(value, loadingEpisodes)) return;
                loadingEpisodes = value;
                OnPropertyChanged();
            }
        }

        private Boolean loadingShowData;
        public Boolean LoadingShowData {
            get => loadingShowData;
            protected set {
                if (Equals(value, loadingShowData)) return;
                loadingShowData = value;
                OnPropertyChanged();
            }
        }

        public Uri UriToShare => Route.Show(show.Slug);

        [CanBeNull]
        public IxsaZoAPI.Channel Channel => show?.Channel;

        /// <summary>
        /// True only when the show has a channel, the player holds a channel with the same id in
        /// radio context, and the player is not idle. AudioPlayerOnPropertyChanged re-announces it
        /// when the player's channel or state changes.
        /// </summary>
        public Boolean ChannelIsPlaying {
            get {
                if (Channel != null) {
                    var channel = audioPlayer.CurrentChannel;
                    if (channel?.Id == Channel.Id && audioPlayer.Context == AudioPlayer.PlayerContext.Radio) {
                        return audioPlayer.State != AudioPlayer.PlayerState.Idle;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Asks the app's event monitor which event is running on the show's channel, and compares
        /// that event's show id with this show's. No channel, or no running event, gives false.
        /// </summary>
        public virtual Boolean ScheduledEventIsLive {
            get {
                if (Channel != null) {
                    var eventInProgress = app.ScheduledEventMonitor.GetEventInProgress(Channel);
                    return eventInProgress?.Show.Id == Show.Id;
                } else {
                    return false;
                }
            }
        }

        public virtual Boolean ScheduledEventWasSkipped => audioPlayer.CurrentEvent.Skipped;
        /// <summary>
        /// A null show or schedule makes the lifted comparison false, so only a schedule with at
        /// least one entry counts.
        /// </summary>
        public Boolean IsStillScheduled => show?.HumanReadableSchedule?.Count > 0;

        public Int32 ItemCount => episodes.Data.Count;

        public Boolean ShouldShowTipAboutShowReminders => !app.HasSeenTipAboutShowReminders;

        /// <summary>
        /// Write-only. True is stored on the app, which turns ShouldShowTipAboutShowReminders
        /// false; false throws ArgumentException.
        /// </summary>
        public Boolean HasSeenTipAboutShowReminders {
            set {
                if (value) {
                    app.HasSeenTipAboutShowReminders = value;
                    return;
                }
                throw new ArgumentException("HasSeenTipAboutShowReminders may only be set to `true`, " +
                                            "`false` provided.");
            }
        }

        /// <summary>
        /// Episode image template used when the show has no compact image; null here, and
        /// subclasses may override it.
        /// </summary>
        protected virtual String FallbackImageUrlTemplate => null;

        public Boolean IsGlobalShowReminderEnabled {
            get => app.EventReminder.IsGlobalShowReminderEnabled;
            set => app.EventReminder.IsGlobalShowReminderEnabled = value;
        }

        /// <summary>
        /// Read by the followed-shows handler. Dispose clears it, because that handler stays
        /// registered on the model.
        /// </summary>
        private Boolean trackingFollowedShowsUpdates = true;
        
        /// <summary>
        /// Uses the given show at once. In the background it first fetches the full show, but only
        /// when the description or the artist list is missing, and then loads the first episode
        /// page. The constructor returns before this finishes, and LoadShow and LoadEpisodes handle
        /// their own exceptions.
        /// </summary>
        public ShowDetailViewModel([NotNull] IxsaZoApplication app, [NotNull] IxsaZoAPI.Show show, Int32 startPage = 1, Int32? episodesPerPage = null) {
            this.app = app;
            this.show = show;
            EpisodesPerPage = episodesPerPage ?? EpisodesPerPage;
            Initialize(startPage);
            Task.Run(async () => {
                if (string.IsNullOrEmpty(show.DescriptionHtml) || show.Artists == null) {
                    await LoadShow(show.Id);
                }
                await LoadEpisodes();
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Starts with no show. The background task fetches it by id and then its episodes, so Show
        /// and Episodes fill in later through PropertyChanged. If the show fetch fails,
        /// LoadEpisodes only clears the list.
        /// </summary>
        public ShowDetailViewModel([NotNull] IxsaZoApplication app, Int64 showId, Int32 startPage = 1, Int32? episodesPerPage = null) {
            this.app = app;
            EpisodesPerPage = episodesPerPage ?? EpisodesPerPage; 
            Initialize(startPage);
            Task.Run(async () => {
                await LoadShow(showId);
                await LoadEpisodes();
            }).ConfigureAwait(false);
        }
        
        /// <summary>
        /// Loads nothing; Show stays null until it is set through the protected setter.
        /// </summary>
        public ShowDetailViewModel([NotNull] IxsaZoApplication app, Int32 startPage = 1) {
            this.app = app;
            Initialize(startPage);
        }
        
        /// <summary>
        /// Shared by all constructors: it subscribes to app and player changes and creates the
        /// episode list at startPage. The followed-shows handler holds only a WeakReference to this
        /// instance, so the long-lived model's event does not keep a discarded view model alive.
        /// </summary>
        private void Initialize(Int32 startPage) {
            audioPlayer = app.AudioPlayer;
            app.PropertyChanged += AppOnPropertyChanged;
            audioPlayer.PropertyChanged += AudioPlayerOnPropertyChanged;

            episodes = new EndlessScrollingList<EpisodeInfo>(startPage);
         
            var weakThis = new WeakReference(this);
            app.FollowedShowsModel.FollowedItemsUpdate += (s, a) => {
                var instance = weakThis.Target as ShowDetailViewModel;
                if (instance != null && instance.trackingFollowedShowsUpdates) {
                    instance.OnPropertyChanged("Following");
                }
            };
        }

        /// <summary>
        /// Cancel runs before Dispose on lifecycleCts, so loads still running receive the
        /// cancellation. Call this once: a second call would cancel a disposed source, which throws
        /// ObjectDisposedException.
        /// </summary>
        public virtual void Dispose() {
            trackingFollowedShowsUpdates = false;
            app.PropertyChanged -= AppOnPropertyChanged;
            audioPlayer.PropertyChanged -= AudioPlayerOnPropertyChanged;
            lifecycleCts.Cancel();
            lifecycleCts.Dispose();
        }

        /// <summary>
        /// Returns false with no work when a load is running or no page exists in the requested
        /// direction. Otherwise it sets LoadingEpisodes at once, so a call made before the task
        /// starts is refused, then loads in the background and returns true. Example: with NextPage
        /// 3 and previous false, page 3 is fetched and appended.
        /// </summary>
        public Boolean RequestMoreEpisodes(Boolean previous = false) {
            if (loadingEpisodes) return false;
            // && binds tighter than ||, so this reads as (next wanted and no next page) or
            // (previous wanted and no previous page).
            if (!previous && !episodes.NextPage.HasValue || previous && !episodes.PreviousPage.HasValue) {
                logger.Debug("RequestMoreEpisodes({0}): no {0} page to load, aborting", previous ? "previous" : "next");
                return false;
            }
            IsLoadingDataToPrepend = previous;
            LoadingEpisodes = true;
            Task.Run(async () => {
                try {
                    await LoadEpisodes(reset: false, previous: previous);
                } finally {
                    LoadingEpisodes = false;
                }
            }).ConfigureAwait(false);
            return true;
        }
        
        public Int32 GetIndexOnPageOf(EpisodeInfo item) =>
            episodes.GetIndexOnPageOf(item);

        public Int32 GetPageOf(EpisodeInfo item) =>
            episodes.GetPageOf(item);

        /// <summary>
        /// An idle player counts as not playing, even when it holds this episode's track.
        /// </summary>
        public Boolean EpisodeIsPlaying([NotNull] EpisodeInfo episode) {
            if (audioPlayer.State == AudioPlayer.PlayerState.Idle) return false;
            return EpisodeIsActiveInPlayer(episode);
        }

        /// <summary>
        /// If the episode's track is already in the player, it resumes only from idle and returns
        /// false in any other state. Otherwise it loads the episode and returns true: with this
        /// show and its art when no upcoming event is given, else with that event.
        /// </summary>
        public Boolean PlayEpisode([NotNull] EpisodeInfo episode, UpcomingEvent upcomingEvent = null) {
            if (EpisodeIsActiveInPlayer(episode)) {
                logger.Debug("PlayEpisode: episode is active in player.");
                if (audioPlayer.State != AudioPlayer.PlayerState.Idle) return false;
                audioPlayer.Play();
                return true;
            }
            logger.Debug("PlayEpisode: episode was not yet in player, loading it up");
            if (upcomingEvent == null) {
                audioPlayer.PlayEpisode(Show, episode.Episode, PreferredArtImageUrlTemplate);
            } else {
                audioPlayer.PlayEpisode(upcomingEvent, episode.Episode);
            }
            return true;
        }

        /// <summary>
        /// Tunes to the show's channel only when its event is live or was skipped; otherwise does
        /// nothing.
        /// </summary>
        public void PlayScheduledEvent() {
            if (!ScheduledEventIsLive && !ScheduledEventWasSkipped) return;
            audioPlayer.PlayChannel(Channel);
        }

        public void Pause() {
            audioPlayer.Stop();
        }

        /// <summary>
        /// A null argument flips the current subscription, while an explicit value is applied as
        /// given. Unlike the ReminderEnabled setter, this raises no PropertyChanged.
        /// </summary>
        public void ToggleEventReminders(Boolean? on = null) {
            on ??= !app.EventReminder.IsSubscribedToShow(show);
            if (on.Value) {
                logger.Info("Subscribing to show {0}", show.Name);
                app.EventReminder.SubscribeToShow(show);
            } else {
                logger.Info("Unsubscribing from show {0}", show.Name);
                app.EventReminder.UnsubscribeFromShow(show);
            }
        }

        public Boolean IsReminderEnabled() =>
            app.EventReminder.IsSubscribedToShow(show);

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] String propertyName = null) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// With reset true it first empties the list and notifies, so the view clears even when a
        /// guard below stops the load. The guards are a missing show, no signed-in member, or no
        /// page in the requested direction. It then fetches that page, turns it into EpisodeInfo
        /// rows and adds them at the front or back. Failures are logged and sent to analytics, and
        /// the finally clears LoadingEpisodes.
        /// </summary>
        protected async Task LoadEpisodes(Boolean reset = true, Boolean previous = false) {
            if (reset) {
                episodes.Reset();
                OnPropertyChanged(nameof(Episodes));    
            }

            if (show == null) return;
            var memberSession = app.MemberSession;
            if (memberSession == null) return;
            if (!previous && !episodes.NextPage.HasValue || previous && !episodes.PreviousPage.HasValue) {
                logger.Warn("LoadEpisodes({0}, {1}): No {2} page to load, aborting", reset, previous, previous ? "previous" : "next");
                return;
            }

            try {
                IsLoadingDataToPrepend = previous;
                LoadingEpisodes = true;
                DataStartedLoading?.Invoke(this, new DataLoadEventArgs(previous));
                
                // Fetched with the API's default retry policy and the lifecycle token, so Dispose
                // can cut the request short.
                var page = await BackgroundableOperation.Perform(async token =>
                    await IxsaZoAPI.DefaultRetryPolicy.ExecuteAsync(() =>
                    app.Api.GetShowEpisodes(show.Id,
                        previous ? episodes.PreviousPage ?? 1 : episodes.NextPage ?? 1,
                        EpisodesPerPage, token)),
                    lifecycleCts.Token);

                logger.Info("Downloaded {0} episodes for {1}. Page {2} of {3}",
                    page.Data.Count, show.Name, page.CurrentPage, page.TotalPages);

                // Dates use the invariant culture's short pattern, MM/dd/yyyy, whatever the device
                // locale.
                var dateTimeFormat = System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat;
                
                // Only episodes whose first track plays on demand are kept. A page can therefore
                // hold fewer items than requested, e.g. 25 fetched and 22 shown. An episode with
                // no tracks is skipped.
                var episodeInfos = page.Data
                    .Where(ep => ep.Tracks?.Any() == true && ShouldShowTrack(ep.Tracks.First()))
                    .Select(ep => {
                        var track = ep.Tracks.First();
                        // The show's compact image, when present, replaces the fallback. The same
                        // value is chosen for every episode, so all rows share one image.
                        var fallbackImageUrlTemplate = FallbackImageUrlTemplate;
                        if (show.Images?.ContainsKey("compact") == true) {
                            fallbackImageUrlTemplate = show.Images["compact"];
                        }
                        // Episodes the member may not access stay in the list and are only
                        // flagged. A missing track length or start time leaves Duration or
                        // DateAired null.
                        return new EpisodeInfo {
                            Episode = ep,
                            Title = track.DisplayTitle,
                            ArtistsTagline = ep.ArtistsTagline,
                            DateAired = ep.StartAt?.ToString(dateTimeFormat.ShortDatePattern, dateTimeFormat),
                            Duration = track.Length?.FormatAsPlaybackTime(),
                            TrackId = track.Id,
                            ShowId = show.Id,
                            ImageUrlTemplate = fallbackImageUrlTemplate,
                            DisabledDueToLackOfPremium = track.ContentAccessibility ==
                                                         IxsaZoAPI.ContentAccessibility.DeniedAccess
                        };
                    }).ToList();
                
                // Built from the fetched page and the filtered rows; DataFinishedLoading reports
                // the filtered count, not the fetched one.
                var episodeInfoPage = new IxsaZoAPI.PaginatedResponse<EpisodeInfo>(page, episodeInfos);

                if (previous) {
                    episodes.PrependPage(episodeInfoPage);
                } else {
                    episodes.AppendPage(episodeInfoPage);
                }
                OnPropertyChanged(nameof(Episodes));
                DataFinishedLoading?.Invoke(this, new DataLoadEventArgs(previous, episodeInfoPage.Data.Count, episodeInfoPage.CurrentPage));
            } catch (Exception e) {
                logger.ErrorException("Exception while loading more episodes", e);
                
                // The show id goes with the exception so analytics can tell which show failed.
                AnalyticsEventTrackerManager.Current.TrackException(e, new Dictionary<string, string>{ {"Show.Id", show.Id.ToString()} });
            } finally {
                LoadingEpisodes = false;
            }
        }

        /// <summary>
        /// Returns without fetching when no member is signed in, since the request needs the
        /// session key; the finally still clears LoadingShowData. On success it assigns Show, which
        /// notifies, then announces three members computed from it. On errors it logs and reports
        /// them, and Show keeps its old value.
        /// </summary>
        protected async Task LoadShow(Int64 showId) {
            try {
                LoadingShowData = true;
                logger.Debug("Loading show by id: {0}", showId);
                var memberSession = app.MemberSession;
                if (memberSession == null) return;

                Show = await BackgroundableOperation.Perform(async token =>
                        await IxsaZoAPI.DefaultRetryPolicy.ExecuteAsync(() =>
                            app.Api.GetShow(showId, memberSession.Key, token)),
                    lifecycleCts.Token);
                OnPropertyChanged(nameof(UriToShare));
                OnPropertyChanged(nameof(Channel));
                OnPropertyChanged(nameof(IsStillScheduled));
            } catch (Exception e) {
                logger.ErrorException("Error loading show info from API", e);
                AnalyticsEventTrackerManager.Current.TrackException(e);
            } finally {
                LoadingShowData = false;
            }
        }
        
        /// <summary>
        /// Follows or unfollows through the model, and re-announces Following and ReminderEnabled
        /// only on success. A missing show or a failed call changes nothing.
        /// </summary>
        private async Task UpdateShowFollowing(Boolean following) {
            if (Show == null) return;
            Boolean success;
            if (following) {
                success = (await app.FollowedShowsModel.Follow(Show)).Status == AsyncOperationStatus.Success;
            } else {
                success = (await app.FollowedShowsModel.Unfollow(Show)).Status == AsyncOperationStatus.Success;
            }

            if (success) {
                OnPropertyChanged(nameof(Following));
                OnPropertyChanged(nameof(ReminderEnabled));
            }
        }
        
        /// <summary>
        /// Matches by track id. An empty player yields a null id, which never equals an episode's
        /// TrackId.
        /// </summary>
        private Boolean EpisodeIsActiveInPlayer([NotNull] EpisodeInfo episode) {
            var track = audioPlayer.Track;
            return track?.Id == episode.TrackId;
        }

        /// <summary>
        /// An episode is listed only when its first track passes this on-demand check.
        /// </summary>
        private Boolean ShouldShowTrack(IxsaZoAPI.Track track) => track.CanPlayOnDemand();

        /// <summary>
        /// A sign-in or sign-out reloads episodes from scratch in the background. After sign-out,
        /// LoadEpisodes stops once the list is cleared.
        /// </summary>
        private void AppOnPropertyChanged(object sender, PropertyChangedEventArgs args) {
            switch (args.PropertyName) {
                case nameof(IxsaZoApplication.MemberSession):
                    Task.Run(async () => await LoadEpisodes()).ConfigureAwait(false);
                    break;
            }
        }

        /// <summary>
        /// Maps each player change to the computed members that depend on it, so bound views
        /// re-read them.
        /// </summary>
        private void AudioPlayerOnPropertyChanged(object sender, PropertyChangedEventArgs args) {
            switch (args.PropertyName) {
                case nameof(AudioPlayer.CurrentChannel):
                    OnPropertyChanged(nameof(ChannelIsPlaying));
                    break;
                case nameof(AudioPlayer.State):
                    OnPropertyChanged(nameof(ChannelIsPlaying));
                    OnPropertyChanged(nameof(EpisodeIsPlaying));
                    break;
                case nameof(AudioPlayer.Track):
                    OnPropertyChanged(nameof(EpisodeIsPlaying));
                    break;
            }
        }

        /// <summary>
        /// Unlike UpdateShowFollowing, this returns the model's status and raises no
        /// PropertyChanged; Following is updated by the FollowedItemsUpdate handler when the model
        /// fires it.
        /// </summary>
        public async Task<AsyncOperationStatus> FollowShow() {
            return (await app.FollowedShowsModel.Follow(Show)).Status;
        }

        public async Task<AsyncOperationStatus> UnfollowShow() {
            return (await app.FollowedShowsModel.Unfollow(Show)).Status;
        }



        /// <summary>
        /// Display row for one episode, built in LoadEpisodes from the episode and its first track.
        /// Text fields are preformatted and may be null when the source value is missing.
        /// </summary>
        public class EpisodeInfo {
            public IxsaZoAPI.Episode Episode { get; set; }
            public String Title { get; set; }
            public String ArtistsTagline { get; set; }
            public String DateAired { get; set; }
            public String Duration { get; set; }
            public String ImageUrlTemplate { get; set; }
            public Int64 TrackId { get; set; }
            public Int64 ShowId { get; set; }
            public Boolean DisabledDueToLackOfPremium { get; set; }
        }
    }
}
