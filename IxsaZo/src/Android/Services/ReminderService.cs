/*
 * Schedules and shows reminder notifications for upcoming subscribed events, running as queued
 * background work. EnqueueWork turns a caller's action into an intent. OnHandleWork then either
 * refreshes events from the server and reschedules (update or set-reminders), shows one event's
 * notification (notify), or, when the intent has no action, reschedules from the events already
 * held. Scheduling sets one exact wake-up alarm per event, two minutes before it starts, each
 * firing a broadcast to ReminderBroadcastReceiver. It also sets one alarm about twelve hours ahead
 * that asks for another update.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Media;
using Android.OS;
using Android.Support.V4.App;

using IxsaZo.Android.BroadcastReceivers;
using IxsaZo.Api;
using IxsaZo.Logging;
using IxsaZo.Android.Activities;

namespace IxsaZo.Android.Services
{
    /// <summary>
    /// The BIND_JOB_SERVICE permission limits binding to the system job scheduler, which
    /// JobIntentService uses from API 26.
    /// </summary>
    [Service(Permission = "android.permission.BIND_JOB_SERVICE", Icon = "@drawable/icon")]
    public class ReminderService : JobIntentService
    {
        /// <summary>
        /// Every EnqueueWork call passes this fixed id, so all work goes to this one job.
        /// </summary>
        public const int JobId = 1000;

        private const string NotificationChannelId = "ReminderService.NotificationChannelId";

        public const string ActionNotify = "com.ixsazo.di.ReminderService.ActionNotify";
        public const string ActionUpdate = "com.ixsazo.di.ReminderService.ActionUpdate";
        public const string ActionSetReminders = "com.ixsazo.di.ReminderService.ActionSetReminders";

        public const string CategoryReminder = "com.ixsazo.di.ReminderService.CategoryReminder";

        public const string EventIdKey = "ReminderService.EventId";

        /// <summary>
        /// Marks that no event id was given; in that case no EventIdKey extra is added.
        /// </summary>
        private const int UnusedEventId = -1;

        private AlarmManager alarmManager;
        private NotificationManager notificationManager;

        static readonly Logger logger = LogManager.GetLogger("ReminderService");

        private IxsaZoApplication App => IxsaZoApplication.Instance;
        private EventReminder EventReminder => App.EventReminder;

        public static void EnqueueWork(Context context, string serviceAction = null, int eventId = UnusedEventId)
        {
            var intent = new Intent(context, typeof(ReminderService));
            // Any other action, including null, leaves the intent without an action, and so does a
            // package-replaced call when shows are disabled. OnHandleWork then only reschedules
            // from the events already held.
            switch (serviceAction)
            {
                case ActionNotify:
                    intent.SetAction(serviceAction);
                    if (eventId != UnusedEventId)
                        intent.PutExtra(EventIdKey, eventId);
                    break;
                case ActionUpdate:
                    intent.SetAction(serviceAction);
                    break;
                case Intent.ActionMyPackageReplaced:
                    if (Config.Instance.ShowsEnabled)
                    {
                        logger.Info("Device rebooted or application updated; re-setting reminders");
                        intent.SetAction(ActionSetReminders);
                    }
                    break;
            }

            EnqueueWork(context, Java.Lang.Class.FromType(typeof(ReminderService)), JobId, intent);
        }

        public override void OnCreate()
        {
            base.OnCreate();

            alarmManager = (AlarmManager)GetSystemService(AlarmService);
            notificationManager = (NotificationManager)GetSystemService(NotificationService);

            CreateNotificationChannel();
        }

        private void CreateNotificationChannel()
        {
            // Notification channels exist only from API 26 (O); on older devices
            // NotificationCompat ignores the channel id.
            if ((int) Build.VERSION.SdkInt < (int) BuildVersionCodes.O)
                return;

            var name = Resources.GetString(Resource.String.notification_channel_reminder);
            var channel = new NotificationChannel(NotificationChannelId, name, NotificationImportance.Default);
            channel.SetShowBadge(true);

            // The pattern alternates off and on durations in milliseconds: wait 100, vibrate 400,
            // wait 100, vibrate 400.
            channel.SetVibrationPattern(new long[] { 100, 400, 100, 400 });
            notificationManager.CreateNotificationChannel(channel);
        }

        /// <summary>
        /// Runs on the job's background thread, which waits for the async handlers: the job ends
        /// only once the refresh or the notification has finished.
        /// </summary>
        protected override void OnHandleWork(Intent intent)
        {
            if (intent == null || intent.Action == null)
            {
                ScheduleNotifications();
                return;
            }

            switch (intent.Action)
            {
                case ActionSetReminders:
                case ActionUpdate:
                    UpdateAndReschedule().Wait();
                    break;

                case ActionNotify:
                    // An intent without EventIdKey yields 0 here, which is then looked up like any
                    // other id.
                    NotifyReminderNotification(intent.GetIntExtra(EventIdKey, 0)).Wait();
                    break;
            }
        }

        /// <summary>
        /// Fetch upcoming events from server and schedule them if applicable. This should be done daily 
        /// to ensure the device is up to date.
        /// </summary>
        private async Task UpdateAndReschedule()
        {
            logger.Info("Updating upcoming events from server and scheduling them");

            // Refresh failures are logged and swallowed, and cancellation is ignored silently, so
            // the events already held are still rescheduled below.
            try
            {
                await App.RefreshUpcomingEventsAsync(CancellationToken.None);
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception ex)
            {
                logger.ErrorException("Couldn't perform background fetch", ex);
            }

            ScheduleNotifications();
        }

        private void ScheduleNotifications()
        {
            var events = EventReminder.UpcomingSubscribedEvents;

            // With no events nothing is scheduled, and that includes the twelve-hour update at the
            // end.
            if (events.Count == 0)
                return;

            logger.Info("Scheduling {0} notification(s)", events.Count);

            foreach (var evt in events)
            {
                // Events without a start time are skipped with a warning but do not stop the loop.
                if (!evt.StartAt.HasValue)
                {
                    logger.Warn("Event ID {0} has no StartAt value", evt.Id);
                    continue;
                }

                logger.Info("Setting reminder for {0} at {1}", evt.Show.Name, evt.StartAt.Value.Subtract(TimeSpan.FromMinutes(2)).ToLocalTime());

                // Each event's alarm PendingIntent has the event id as its request code, since extras
                // do not take part in PendingIntent matching.
                var notifyIntent = GenerateNotificationIntent(evt);

                var _epoch = new DateTimeOffset(1970, 1, 1, 0, 0, 0, TimeSpan.Zero);

                // reminder should happen 2 minutes prior to broadcast
                var localTimeOfEvent = evt.StartAt.Value.ToLocalTime();
                var setOffsetTime = localTimeOfEvent.Subtract(TimeSpan.FromMinutes(2));
                // Milliseconds since the Unix epoch, the form AlarmManager takes; for an event
                // starting at 20:00 the alarm fires at 19:58.
                var setEpoch = (long)setOffsetTime.Subtract(_epoch).TotalMilliseconds;

                // Cancelling the matching PendingIntent first leaves only one alarm per event when
                // scheduling runs again.
                alarmManager.Cancel(notifyIntent);

                // setAndAllowWhileIdle introduced in API 23, SetExactAndAllowWhileIdle only appeared in 23
                AlarmManagerCompat.SetExactAndAllowWhileIdle(alarmManager, AlarmType.RtcWakeup, setEpoch, notifyIntent);
            }

            ScheduleUpdate();
        }

        /// <summary>
        /// Tell device to update events in 12 hours
        /// </summary>
        private void ScheduleUpdate()
        {
            var intent = new Intent(this, typeof(ReminderService));
            intent.SetAction(ActionUpdate);
            intent.AddCategory(CategoryReminder);
            // The intent targets ReminderBroadcastReceiver rather than this service, so the alarm
            // arrives as a broadcast.
            intent.SetClass(Application.CreatePackageContext(Application.PackageName, PackageContextFlags.IgnoreSecurity), typeof(ReminderBroadcastReceiver));

            logger.Info("Scheduling daily update of event reminders {0} hours from now", 12);

            // Request code 0 and a fixed intent mean every call targets the same PendingIntent, so
            // the Cancel below drops the previous update alarm before a new one is set.
            var pendingIntent = PendingIntent.GetBroadcast(this, 0, intent, PendingIntentFlags.OneShot);

            var _epoch = new DateTimeOffset(1970, 1, 1, 0, 0, 0, TimeSpan.Zero);
            // Twelve hours minus five minutes: a call at 08:00 schedules the update for 19:55.
            var unifiedOffsetForReset = (DateTimeOffset.Now.Add(TimeSpan.FromHours(12.0))).Subtract(TimeSpan.FromMinutes(5.0));
            var updateOffset = (long)unifiedOffsetForReset.Subtract(_epoch).TotalMilliseconds;

            logger.Info("Scheduling daily update of event reminders {0} hours from now", 12);

            alarmManager.Cancel(pendingIntent);

            // setAndAllowWhileIdle introduced in API 23
            AlarmManagerCompat.SetAndAllowWhileIdle(alarmManager, AlarmType.Rtc, updateOffset, pendingIntent);
        }

        private async Task NotifyReminderNotification(int eventId)
        {
            // When no events have been loaded yet, as in a freshly started process, they are
            // fetched first. Failures are logged and the lookup below still runs.
            if (App.UpcomingEvents == null)
            {
                try
                {
                    await App.RefreshUpcomingEventsAsync(CancellationToken.None);
                }
                catch (TaskCanceledException)
                {
                }
                catch (Exception ex)
                {
                    logger.ErrorException("Couldn't perform background fetch", ex);
                }
            }

            var evt = EventReminder.UpcomingSubscribedEvents.Find(e => e.Id == eventId);
            if (evt == null)
            {
                logger.Debug("NotifyReminderNotification: no matching Event found for id {0}, probably has been cancelled.", eventId);
                return;
            }

            var channel = evt.Show.Channel;
            if (channel == null)
            {
                logger.Warn("Event's show has no channels. Event ID: {0}", eventId);
                return;
            }

            var launchIntent = new Intent(this, typeof(MainActivity));
            launchIntent.SetAction("com.ixsazo.di.MainActivity.ActionTuneInToEvent");
            launchIntent.PutExtra("channelId", (int)channel.Id);
            launchIntent.PutExtra("eventId", (int)evt.Id);

            // OneShot lets the tap intent be sent only once.
            const PendingIntentFlags flags = PendingIntentFlags.OneShot;
            // The event id is the request code, so each event's notification has its own
            // PendingIntent and opens its own event.
            var pendingIntent = PendingIntent.GetActivity(this, (int)evt.Id, launchIntent, flags);

            var message = Application.ApplicationContext.Resources.GetString(Resource.String.notification_now_playing, new Java.Lang.Object[] { (Java.Lang.Object)channel.Name });

            var notify = new NotificationCompat.Builder(this, NotificationChannelId)
                .SetContentTitle(evt.Show.Name)
                .SetContentText(message)
                .SetSmallIcon(Resource.Drawable.notification_icon)
                .SetContentIntent(pendingIntent)
                .SetOnlyAlertOnce(true)
                .SetAutoCancel(true)
                .SetVibrate(new long[] { 100L, 400L, 100L, 400L })
                .SetSound(RingtoneManager.GetDefaultUri(RingtoneType.Notification))
                .Build();

            // The event id doubles as the notification id, so a second reminder for the same event
            // replaces the first instead of stacking.
            notificationManager.Notify(eventId, notify);
        }

        /// <summary>
        /// Builds the broadcast PendingIntent that an event's alarm fires; ScheduleNotifications
        /// uses it both to cancel and to set that alarm.
        /// </summary>
        private PendingIntent GenerateNotificationIntent(IxsaZoAPI.Event evt)
        {
            var intent = new Intent(this, typeof(ReminderService));
            intent.SetAction(ActionNotify);
            intent.AddCategory(CategoryReminder);
            intent.SetClass(Application.CreatePackageContext(Application.PackageName, PackageContextFlags.IgnoreSecurity), typeof(ReminderBroadcastReceiver));
            intent.PutExtra(EventIdKey, (int)evt.Id);

            return PendingIntent.GetBroadcast(this, (int)evt.Id, intent, PendingIntentFlags.OneShot);
        }
    }
}
