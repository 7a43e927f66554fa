/*
 * Receives Urban Airship channel and notification callbacks and only writes them to the debug log.
 * The IntentFilter attribute subscribes to the channel update, opened, received and dismissed push
 * actions within the app's category. OnNotificationOpened returns false rather than reporting the
 * open as handled.
 */
using Android.App;
using Android.Content;
using IxsaZo.Logging;
using UrbanAirship;
using UrbanAirship.Push;

namespace IxsaZo.Android.BroadcastReceivers
{
    [BroadcastReceiver]
    [IntentFilter(new[] { 
        "com.urbanairship.push.CHANNEL_UPDATED",
        "com.urbanairship.push.OPENED",
        "com.urbanairship.push.RECEIVED",
        "com.urbanairship.push.DISMISSED"
    }, Categories = new[] { "com.ixsazo.di" } )]
    public class PushNotificationReceiver : AirshipReceiver
    {
       private readonly Logger logger = LogManager.GetLogger("PushNotificationReceiver");

        protected override void OnChannelCreated(Context context, string channelId)
        {
            logger.Debug("OnChannelCreated - channelId: {0}", channelId);
        }

        protected override void OnChannelUpdated(Context context, string channelId)
        {
            logger.Debug("OnChannelUpdated - channelId: {0}", channelId);
        }

        protected override void OnChannelRegistrationFailed(Context context)
        {
            logger.Debug("OnChannelRegistrationFailed");
        }

        protected override void OnNotificationDismissed(Context context, NotificationInfo notificationInfo)
        {
            // Each notification callback reads Message.Alert for its log line, so alert text shows
            // up in debug logs.
            logger.Debug("OnNotificationDismissed - alert: {0}", notificationInfo.Message.Alert);
        }

        protected override bool OnNotificationOpened(Context context, NotificationInfo notificationInfo)
        {
            logger.Debug("OnNotificationOpened - alert: {0}", notificationInfo.Message.Alert);
            return false;
        }

        protected override void OnNotificationPosted(Context context, NotificationInfo notificationInfo)
        {
            logger.Debug("OnNotificationPosted - alert: {0}", notificationInfo.Message.Alert);
        }

        // The third flag is not used, and only the alert is logged.
        protected override void OnPushReceived(Context context, PushMessage pushMessage, bool p2)
        {
            logger.Debug("OnPushReceived - Alert: {0}", pushMessage.Alert);
        }
    }
}
