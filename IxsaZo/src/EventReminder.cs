/*
 * Keeps the set of show ids the listener subscribed to and one on/off switch, stores both in the
 * application settings, and picks the listener's shows out of the application's upcoming events.
 * The stored values are read only after the application reports its settings loaded. Each change
 * saves and raises a notice for UpcomingSubscribedEvents. A new UpcomingEvents list on the
 * application raises the same notice, so views bound to the list recompute it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using IxsaZo.Annotations;
using IxsaZo.Api;
using IxsaZo.Support;

namespace IxsaZo
{
    /// <summary>
    /// Reminders of live shows: the shows the listener asked to be reminded of, a global switch for
    /// all of them, and the upcoming events that are due a reminder. Both are kept in the settings.
    /// </summary>
    public class EventReminder : INotifyPropertyChanged
    {
        /// <summary>
        /// LoadSettings reads back the ids under this key as a long array, the form Save writes
        /// them in.
        /// </summary>
        private const string SubscribedShowsKey = "EventReminderSubscribedShowIds";
        private const string GlobalShowReminderKey = "EventReminderGlobalShowReminderEnabled";

        private readonly IxsaZoApplication app;
        /// <summary>
        /// A set, so subscribing twice to one show stores one id and raises one notice.
        /// </summary>
        private readonly HashSet<long> subscribedShowIds = new HashSet<long>();
        /// <summary>
        /// Starts on and stays on when the settings hold no stored value.
        /// </summary>
        private bool isGlobalShowReminderEnabled = true;

        public EventReminder(IxsaZoApplication app)
        {
            this.app = app;
            // Subscribed before the settings load starts, so no change of the events list is
            // missed meanwhile; the handler is never removed in this class.
            app.PropertyChanged += AppOnPropertyChanged;
            // LoadSettings is async void, so the constructor returns before the stored
            // subscriptions arrive.
            LoadSettings();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsGlobalShowReminderEnabled
        {
            get => isGlobalShowReminderEnabled;
            set
            {
                if (isGlobalShowReminderEnabled == value) return;
                isGlobalShowReminderEnabled = value;
                Save();
                OnPropertyChanged();
                // The derived list depends on the switch, so its notice is raised as well.
                OnPropertyChanged(nameof(UpcomingSubscribedEvents));
            }
        }

        /// <summary>
        /// The subscribed shows' events still to start, soonest first; none while the global switch
        /// is off.
        /// </summary>
        public List<IxsaZoAPI.Event> UpcomingSubscribedEvents =>
            !IsGlobalShowReminderEnabled || app.UpcomingEvents == null
                ? new List<IxsaZoAPI.Event>()
                : app.UpcomingEvents
                    .Where(e => e.Show != null && IsSubscribedToShow(e.Show) && e.StartAt > app.ServerTime)
                    .OrderBy(e => e.StartAt)
                    .ToList();

        /// <summary>
        /// A null show counts as not subscribed.
        /// </summary>
        public bool IsSubscribedToShow(IxsaZoAPI.Show show) => show != null && subscribedShowIds.Contains(show.Id);

        public void SubscribeToShow(IxsaZoAPI.Show show)
        {
            // Add returns false for an id already in the set, so nothing is saved and no notice is
            // raised then.
            if (show != null && subscribedShowIds.Add(show.Id))
            {
                SubscriptionsChanged();
            }
        }

        public void UnsubscribeFromShow(IxsaZoAPI.Show show)
        {
            // Remove returns false for an id not in the set, so unsubscribing twice saves once.
            if (show != null && subscribedShowIds.Remove(show.Id))
            {
                SubscriptionsChanged();
            }
        }

        private void SubscriptionsChanged()
        {
            // Save is not awaited: the notice goes out before the write has finished.
            Save();
            OnPropertyChanged(nameof(UpcomingSubscribedEvents));
        }

        private async void LoadSettings()
        {
            await app.WaitForSettings();
            var settings = SettingsStorage.ApplicationSettings;
            if (settings.TryGetValue(SubscribedShowsKey, out long[] showIds))
            {
                // UnionWith keeps any ids subscribed before the stored ones arrived, rather than
                // replacing them.
                subscribedShowIds.UnionWith(showIds);
            }
            if (settings.TryGetValue(GlobalShowReminderKey, out bool enabled))
            {
                isGlobalShowReminderEnabled = enabled;
            }
            // Raised even when nothing was stored, so bound views compute the list once the
            // settings are known.
            OnPropertyChanged(nameof(UpcomingSubscribedEvents));
        }

        private async void Save()
        {
            // Nothing is written before the settings load, so the defaults cannot overwrite stored
            // values.
            if (!app.SettingsHaveLoaded) return;
            var settings = SettingsStorage.ApplicationSettings;
            // The whole set is written each time, as an array.
            settings[SubscribedShowsKey] = subscribedShowIds.ToArray();
            settings[GlobalShowReminderKey] = isGlobalShowReminderEnabled;
            await settings.Save();
        }

        private void AppOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Only the events list feeds the derived list, so other application changes are
            // ignored.
            if (args.PropertyName == nameof(IxsaZoApplication.UpcomingEvents))
            {
                OnPropertyChanged(nameof(UpcomingSubscribedEvents));
            }
        }

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
