/*
 * Turns the application's schedule into three arrays for display and keeps them consistent as the
 * schedule, favourites, reminders and follows change. UpdateUpcomingEvents rebuilds the main array
 * first and derives the favourite and reminder arrays from it, so those two only ever hold its
 * events. Row flags on UpcomingEvent and Show (ReminderEnabled, Following) are written in place
 * and announced through PropertyChanged for the whole arrays. The constructor attaches handlers to
 * the application, its EventReminder and its FollowedShowsModel, and Dispose removes them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using IxsaZo.Annotations;
using IxsaZo.Logging;
using IxsaZo.Playback;
using IxsaZo.Support;
using static IxsaZo.Api.IxsaZoAPI;

namespace IxsaZo.ViewModels
{
    /// <summary>
    /// The show schedule: the events not yet over, those on the favourite channels, and those due
    /// a reminder, each soonest first and null until the schedule is loaded. Also what airs and
    /// plays now, following shows and their reminders.
    /// </summary>
    public class EventsListViewModel : INotifyPropertyChanged, IDisposable
    {
        private readonly Logger logger = LogManager.GetLogger(nameof(EventsListViewModel));
        private readonly IxsaZoApplication app;
        private readonly AudioPlayer audioPlayer;

        public EventsListViewModel(IxsaZoApplication app)
        {
            this.app = app;
            audioPlayer = app.AudioPlayer;
            app.PropertyChanged += AppOnPropertyChanged;
            app.EventReminder.PropertyChanged += EventReminderOnPropertyChanged;
            app.FollowedShowsModel.FollowedItemsUpdate += FollowedShowsOnUpdate;
            UpdateUpcomingEvents();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [CanBeNull]
        public UpcomingEvent[] UpcomingEvents { get; private set; }

        [CanBeNull]
        public UpcomingEvent[] UpcomingEventsOnFavoriteChannels { get; private set; }

        /// <summary>
        /// The events still to start of the shows with reminders on; none while reminders are
        /// off altogether.
        /// </summary>
        [CanBeNull]
        public UpcomingEvent[] EventsWithPendingNotifications { get; private set; }

        public bool IsGlobalShowReminderEnabled => app.EventReminder.IsGlobalShowReminderEnabled;

        /// <summary>
        /// The events not over yet, soonest first, as UpcomingEvent; null for null.
        /// </summary>
        internal static IEnumerable<UpcomingEvent> NotEnded(IxsaZoApplication app, [CanBeNull] IEnumerable<Event> events)
        {
            // ServerTime is read once per call, so every event is judged against the same instant.
            var now = app.ServerTime;
            return events?
                .Where(e => e.Show != null && !((e.PreciseEndAt ?? e.EndAt) <= now))
                .OrderBy(e => e.StartAt)
                .Select(e => new UpcomingEvent(e, app));
        }

        /// <summary>
        /// The player plays the event's channel live.
        /// </summary>
        public bool IsChannelPlaying(UpcomingEvent upcomingEvent) =>
            audioPlayer.Context == BaseAudioPlayer.PlayerContext.Radio &&
            audioPlayer.State != BaseAudioPlayer.PlayerState.Idle &&
            audioPlayer.CurrentChannel != null &&
            audioPlayer.CurrentChannel.Id == upcomingEvent.Event.Show?.Channel?.Id;

        /// <summary>
        /// The listener skipped the live show, so its channel plays its usual music.
        /// </summary>
        public bool WasScheduledEventSkipped(UpcomingEvent upcomingEvent) => upcomingEvent.Event.Skipped;

        public bool IsScheduledEventLive(UpcomingEvent upcomingEvent)
        {
            var channel = upcomingEvent.Event.Show?.Channel;
            // An event is live only when the schedule monitor reports this very event, by id, as
            // in progress on its show's channel; a show without a channel is never live.
            return channel != null && app.ScheduledEventMonitor.GetEventInProgress(channel)?.Id == upcomingEvent.Event.Id;
        }

        public bool IsShowFollowed(UpcomingEvent upcomingEvent) => app.FollowedShowsModel.IsFollowed(upcomingEvent.Event.Show);

        /// <summary>
        /// Turns the reminders of the event's show on, or off when they are on.
        /// </summary>
        public void ToggleEventReminders(UpcomingEvent upcomingEvent)
        {
            var show = upcomingEvent.Event.Show;
            // The current subscription decides the direction, so two quick calls cancel each other
            // out.
            if (app.EventReminder.IsSubscribedToShow(show))
            {
                logger.Info("Unsubscribing from show {0}", show.Name);
                app.EventReminder.UnsubscribeFromShow(show);
            }
            else
            {
                logger.Info("Subscribing to show {0}", show.Name);
                app.EventReminder.SubscribeToShow(show);
            }
        }

        public Task<AsyncOperationStatus> FollowShow(Show show) => SetFollowing(show, true);

        public Task<AsyncOperationStatus> UnfollowShow(Show show) => SetFollowing(show, false);

        public void Dispose()
        {
            app.PropertyChanged -= AppOnPropertyChanged;
            app.EventReminder.PropertyChanged -= EventReminderOnPropertyChanged;
            app.FollowedShowsModel.FollowedItemsUpdate -= FollowedShowsOnUpdate;
        }

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Show.Following is kept in step, since the list decides by it whether a tap follows or
        /// unfollows.
        /// </summary>
        private async Task<AsyncOperationStatus> SetFollowing(Show show, bool follow)
        {
            // The show's Following value changes only after the model reports success.
            var result = await app.FollowedShowsModel.ToggleFollowing(show, follow);
            if (result.Status == AsyncOperationStatus.Success)
            {
                show.Following = follow;
                // Calls the update handler directly, with this as the sender, so rows redraw.
                FollowedShowsOnUpdate(this, EventArgs.Empty);
            }
            else
            {
                // On failure the show keeps its old Following value, and the status is passed back
                // to the caller.
                logger.ErrorException($"Couldn't change the following of show {show.Id}.", result.Exception);
            }
            return result.Status;
        }

        private void UpdateUpcomingEvents()
        {
            // A null schedule leaves UpcomingEvents null, and both derived arrays then become null
            // as well.
            UpcomingEvents = NotEnded(app, app.UpcomingEvents)?.ToArray();
            OnPropertyChanged(nameof(UpcomingEvents));
            // Both derived arrays filter UpcomingEvents, so it must be rebuilt before them.
            UpdateUpcomingEventsOnFavoriteChannels();
            UpdateEventsWithPendingNotifications();
        }

        private void UpdateUpcomingEventsOnFavoriteChannels()
        {
            UpcomingEventsOnFavoriteChannels = UpcomingEvents?
                .Where(e => e.Event.Show.Channels?.Any(app.ChannelIsFavorite) == true)
                .ToArray();
            OnPropertyChanged(nameof(UpcomingEventsOnFavoriteChannels));
        }

        private void UpdateEventsWithPendingNotifications()
        {
            // The ids come from the reminder, not from UpcomingEvents, so an event it lists that
            // the schedule lacks or that has ended is not shown; the set makes each lookup below
            // constant time.
            var pendingEventIds = new HashSet<long>(app.EventReminder.UpcomingSubscribedEvents.Select(e => e.Id));
            foreach (var upcomingEvent in UpcomingEvents ?? new UpcomingEvent[0])
            {
                // The flag is set per show, so an event of a subscribed show is marked even when
                // it is not in the pending set.
                upcomingEvent.ReminderEnabled = app.EventReminder.IsSubscribedToShow(upcomingEvent.Event.Show);
            }
            EventsWithPendingNotifications = UpcomingEvents?.Where(e => pendingEventIds.Contains(e.Event.Id)).ToArray();
            OnPropertyChanged(nameof(EventsWithPendingNotifications));
        }

        private void AppOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(IxsaZoApplication.UpcomingEvents):
                    UpdateUpcomingEvents();
                    break;
                case nameof(IxsaZoApplication.FavoriteChannels):
                    // Only the favourites array depends on favourite channels; the main array is
                    // left as it is.
                    UpdateUpcomingEventsOnFavoriteChannels();
                    break;
            }
        }

        private void EventReminderOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(EventReminder.UpcomingSubscribedEvents):
                    UpdateEventsWithPendingNotifications();
                    break;
                case nameof(EventReminder.IsGlobalShowReminderEnabled):
                    OnPropertyChanged(nameof(IsGlobalShowReminderEnabled));
                    break;
            }
        }

        /// <summary>
        /// The rows show whether each show is followed.
        /// </summary>
        private void FollowedShowsOnUpdate(object sender, EventArgs args)
        {
            foreach (var upcomingEvent in UpcomingEvents ?? new UpcomingEvent[0])
            {
                // Following is re-read from the model on every row, including updates that came
                // from elsewhere.
                upcomingEvent.Event.Show.Following = app.FollowedShowsModel.IsFollowed(upcomingEvent.Event.Show);
            }
            // All three arrays are announced because the derived ones hold the same event objects
            // as UpcomingEvents.
            OnPropertyChanged(nameof(UpcomingEvents));
            OnPropertyChanged(nameof(UpcomingEventsOnFavoriteChannels));
            OnPropertyChanged(nameof(EventsWithPendingNotifications));
        }
    }
}
