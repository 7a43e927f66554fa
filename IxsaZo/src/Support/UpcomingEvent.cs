/*
 * Wraps one API event for display. It works out text labels from the event and its show, such as
 * schedule, time range, time zone name, next-airing day and artist/title, and it picks a banner
 * image URL. It also tracks whether the event is airing now and whether a reminder is on. The
 * constructor sets Periodicity and AiringNow once. AiringNow changes again only through
 * UpdateAiringNow. ReminderEnabled is the only property that raises PropertyChanged.
 * HasNextAiringEvent compares against the application's server time, but NextAiring counts days
 * from the device clock.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using Android.Content;
using IxsaZo.Annotations;
using IxsaZo.Api;

namespace IxsaZo.Support
{
    public class UpcomingEvent : INotifyPropertyChanged
    {
        private readonly IxsaZoApplication app;

        private UpcomingEvent nextUpcomingEvent;

        public string Periodicity { get; set; }

        public IxsaZoAPI.Event Event { get; set; }

        public bool AiringNow { get; private set; }

        private bool reminderEnabled;

        /// <summary>
        /// Banner image keys in order of preference. The first key found in the show's image map
        /// wins.
        /// </summary>
        private static readonly string[] BannerKeysByPriority = { "di14_banner", "horizontal_banner", "default", "compact" };

        public event PropertyChangedEventHandler PropertyChanged;

        public bool ReminderEnabled
        {
            get { return reminderEnabled; }
            set
            {
                // Setting the same value again raises no event. The constructor sets the backing
                // field directly, so the initial value is never announced.
                if (reminderEnabled == value) return;

                reminderEnabled = value;
                OnPropertyChanged(nameof(ReminderEnabled));
            }
        }

        public string TimeZone
        {
            get
            {
                if (!Event.StartAt.HasValue) return null;

                var tz = TimeZoneInfo.Local;
                // The zone is the device's local zone. Its daylight name is used when the event's
                // start falls inside daylight saving time, and its standard name otherwise.
                if (!tz.IsDaylightSavingTime(Event.StartAt.Value.LocalDateTime))
                    return tz.StandardName;

                return tz.DaylightName;
            }
        }

        /// <summary>
        /// The event's start and end in local time, such as "8:00 PM - 10:00 PM"; null without a
        /// start.
        /// </summary>
        public string TimeRange => Event.StartAt.HasValue
            ? Event.StartAt.Value.ToLocalTime().ToString("t") + (Event.EndAt.HasValue ? " - " + Event.EndAt.Value.ToLocalTime().ToString("t") : string.Empty)
            : null;

        public string PreferredBannerImageUrlTemplate
        {
            get
            {
                if (Event?.Show?.Images == null) return null;

                foreach (var key in BannerKeysByPriority)
                {
                    // For example, if a show has only "compact" and "default", this returns the
                    // "default" URL.
                    if (Event.Show.Images.TryGetValue(key, out var imageUrl))
                        return imageUrl;
                }

                return null;
            }
        }

        public string NextAiring
        {
            get
            {
                if (!HasNextAiringEvent())
                    return "none";

                // The show's next start is moved to 1 AM on its local day and now is moved to
                // midnight. This makes the whole-day count depend on calendar days. For example, a
                // start at 8:30 PM two days ahead and now at 3:10 PM give 01:30 versus 00:10 of
                // the current day, which is 2 days, so the result is "In 2 days".
                var nextAiring = Event.Show.StartAt.Value.ToLocalTime();
                nextAiring = nextAiring.AddHours(1 - nextAiring.Hour);

                var now = DateTimeOffset.Now;
                now = now.AddHours(-now.Hour);

                var days = (nextAiring - now).Days;
                switch (days)
                {
                    case 0:
                        return "Today";
                    case 1:
                        return "Tomorrow";
                    default:
                        return $"In {days} days";
                }
            }
        }

        public string NowPlayingLabel
        {
            get
            {
                if (Event?.Show == null) return null;

                var nowPlaying = new StringBuilder();
                nowPlaying.Append(Artists);

                nowPlaying.Append(Event.Show.Name);

                // The separator goes right after the artist text only when both parts are
                // non-empty. For example, "DJ X" and "Night" become "DJ X - Night".
                if (Artists != string.Empty && Event.Show?.Name != string.Empty)
                    nowPlaying.Insert(Artists.Length, " - ");

                return nowPlaying.ToString();
            }
        }

        public string Artists => Event?.Show != null ?
                                 Regex.Replace(Event.Show.ArtistsTagline, @"^(?:[wW]ith|[Pp]resented\s+[Bb]y)\s*", string.Empty) :
                                 null;

        public bool IsEventScheduled { get; private set; }

        public UpcomingEvent(IxsaZoAPI.Event @event, IxsaZoApplication app)
        {
            // app has to be set first because FormatEventPeriodicity may call HasNextAiringEvent,
            // which reads app.ServerTime.
            this.app = app;
            Event = @event;
            Periodicity = FormatEventPeriodicity(@event);
            // These are lifted comparisons on nullable times, so if StartAt or EndAt is missing,
            // AiringNow is false.
            AiringNow = @event.StartAt <= DateTimeOffset.Now && (@event.EndAt >= DateTimeOffset.Now);
            reminderEnabled = app.EventReminder.IsSubscribedToShow(@event.Show);
        }

        public bool HasNextAiringEvent()
        {
            if (!Event.Show.StartAt.HasValue)
                return false;

            // A start at or before the server's current time does not count as a next airing.
            if (Event.Show.StartAt.Value <= app.ServerTime)
                return false;

            return true;
        }

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private string FormatEventPeriodicity(IxsaZoAPI.Event @event)
        {
            // Assumed true, and set to false only when the show has no schedule entries and no
            // future start.
            IsEventScheduled = true;
            if (@event.Show.HumanReadableSchedule == null || @event.Show.HumanReadableSchedule.Count == 0)
            {
                // Without a recurring schedule, the next-airing day text is used instead, for
                // example "Tomorrow".
                if (HasNextAiringEvent()) return NextAiring;

                IsEventScheduled = false;
                return "This show is no longer scheduled";
            }

            return string.Join(", ", @event.Show.HumanReadableSchedule);
        }

        public void UpdateAiringNow()
        {
            // Works the same way as the constructor. Callers run this to refresh AiringNow, and no
            // change event is raised.
            AiringNow = Event.StartAt <= DateTimeOffset.Now && (Event.EndAt >= DateTimeOffset.Now);
        }
    }
}
