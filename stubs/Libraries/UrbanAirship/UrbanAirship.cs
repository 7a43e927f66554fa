// Stand-in for the Urban Airship SDK's Xamarin binding (UrbanAirship, UrbanAirship.Push,
// UrbanAirship.Analytics): no push channel; tags and events go nowhere. UAirship.Shared() hands out one
// plain instance, which TakeOff hands its ready callback; editors and event builders return themselves. A push that the host sends
// (PushManager.Deliver) is handed to the app's receivers as Airship does: broadcast as received, then
// as opened; an AirshipReceiver hears them through its On* methods, and an open it leaves to Airship
// opens the push's deep link (^d) in the app.
using System;
using Android.App;
using Android.Content;
using Android.Runtime;

namespace UrbanAirship
{
    public class UAirship : Java.Lang.Object
    {
        private static readonly UAirship shared = new UAirship();

        public static UAirship Shared() => shared;

        /// <summary>
        /// Ignores the application and options, which the real SDK takes off with, and calls the
        /// callback with the shared instance before returning.
        /// </summary>
        public static void TakeOff(Application application, AirshipConfigOptions options, Action<UAirship> readyCallback) => readyCallback?.Invoke(shared);

        public Push.PushManager PushManager { get; } = new Push.PushManager();
        public Push.NamedUser NamedUser { get; } = new Push.NamedUser();
    }

    public class AirshipConfigOptions : Java.Lang.Object
    {
        public sealed class Builder : Java.Lang.Object
        {
            /// <summary>
            /// Every setter here ignores its value, and Build returns an empty options object; the
            /// real builder keeps the keys, secrets and flags for take-off.
            /// </summary>
            public Builder SetDevelopmentAppKey(string value) => this;
            public Builder SetDevelopmentAppSecret(string value) => this;
            public Builder SetProductionAppKey(string value) => this;
            public Builder SetProductionAppSecret(string value) => this;
            public Builder SetInProduction(bool inProduction) => this;
            public Builder SetGcmSender(string value) => this;
            public Builder SetNotificationIcon(int value) => this;
            public AirshipConfigOptions Build() => new AirshipConfigOptions();
        }
    }
}

namespace UrbanAirship.Push
{
    public class PushManager : Java.Lang.Object
    {
        public const string ActionPushReceived = "com.urbanairship.push.RECEIVED";
        public const string ActionNotificationOpened = "com.urbanairship.push.OPENED";
        public const string ExtraAlert = "com.urbanairship.push.ALERT";
        public const string ExtraDeepLink = "^d";

        /// <summary>
        /// A push arrives with its alert and extras, and the user opens its notification (host
        /// side): both reach the app as Airship's broadcasts.
        /// </summary>
        public static void Deliver(Context context, string alert, Android.OS.Bundle extras)
        {
            foreach (var action in new[] { ActionPushReceived, ActionNotificationOpened })
            {
                var intent = new Intent(action).SetPackage(context.PackageName).PutExtras(extras);
                context.SendBroadcast(intent.PutExtra(ExtraAlert, alert));
            }
        }

        public bool UserNotificationsEnabled { get; set; }
        /// <summary>
        /// Always null in this stub, because no channel is ever registered; the real SDK gives the
        /// channel id once registration has succeeded.
        /// </summary>
        public string ChannelId => null;
        public TagEditor EditTags() => new TagEditor();
    }

    public class NamedUser : Java.Lang.Object
    {
        public string Id { get; set; }
        public TagGroupsEditor EditTagGroups() => new TagGroupsEditor();
    }

    public class TagEditor : Java.Lang.Object
    {
        public TagEditor AddTag(string tag) => this;
        public TagEditor RemoveTag(string tag) => this;
        /// <summary>
        /// Apply does nothing here, so tag changes are neither stored nor sent, unlike the real
        /// editor, which saves and uploads them.
        /// </summary>
        public void Apply() { }
    }

    public class TagGroupsEditor : Java.Lang.Object
    {
        public TagGroupsEditor AddTag(string tagGroup, string tag) => this;
        public TagGroupsEditor RemoveTag(string tagGroup, string tag) => this;
        public void Apply() { }
    }

    public class PushMessage : Java.Lang.Object
    {
        public PushMessage(Android.OS.Bundle pushBundle) { PushBundle = pushBundle; }
        public Android.OS.Bundle PushBundle { get; }
        public string Alert => PushBundle?.GetString(PushManager.ExtraAlert);
    }

    public class AirshipReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            var message = new PushMessage(intent.Extras);
            switch (intent.Action)
            {
                case PushManager.ActionPushReceived:
                    OnPushReceived(context, message, true);
                    OnNotificationPosted(context, new NotificationInfo(message));
                    break;
                case PushManager.ActionNotificationOpened:
                    var deepLink = intent.GetStringExtra(PushManager.ExtraDeepLink);
                    if (!OnNotificationOpened(context, new NotificationInfo(message)) && deepLink != null)
                        context.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(deepLink)).SetPackage(context.PackageName).AddFlags(ActivityFlags.NewTask));
                    break;
            }
        }

        protected virtual void OnChannelCreated(Context context, string channelId) { }
        protected virtual void OnChannelUpdated(Context context, string channelId) { }
        protected virtual void OnChannelRegistrationFailed(Context context) { }
        protected virtual void OnNotificationDismissed(Context context, NotificationInfo notificationInfo) { }
        protected virtual bool OnNotificationOpened(Context context, NotificationInfo notificationInfo) => false;
        protected virtual void OnNotificationPosted(Context context, NotificationInfo notificationInfo) { }
        protected virtual void OnPushReceived(Context context, PushMessage message, bool notificationPosted) { }

        public class NotificationInfo : Java.Lang.Object
        {
            public NotificationInfo(PushMessage message) { Message = message; }
            public PushMessage Message { get; }
        }
    }
}

namespace UrbanAirship.Analytics
{
    public class CustomEvent : Java.Lang.Object
    {
        /// <summary>
        /// Track does nothing here, while the real SDK records the event for its analytics.
        /// </summary>
        public void Track() { }

        public class Builder : Java.Lang.Object
        {
            public Builder(string eventName) { }
            public CustomEvent Create() => new CustomEvent();
        }
    }

    public class RetailEventTemplate : Java.Lang.Object
    {
        public static RetailEventTemplate NewPurchasedTemplate() => new RetailEventTemplate();
        public RetailEventTemplate SetDescription(string description) => this;
        public RetailEventTemplate SetValue(double value) => this;
        public CustomEvent CreateEvent() => new CustomEvent();
    }
}
