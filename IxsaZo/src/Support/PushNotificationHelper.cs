namespace IxsaZo.Support
{
    /// <summary>
    /// The app's side of push notifications; each call hands on to the platform's adapter, and does
    /// nothing until one is set.
    /// </summary>
    public static class PushNotificationHelper
    {
        private const string SignedUpInAppTag = "signed_up_in_app";

        public static IPushNotificationAdapter Adapter { get; set; }

        public static void FinishedLaunching()
        {
            Adapter?.UpdateRegistration();
        }

        public static void UserCompletedSignupWithinApp()
        {
            Adapter?.AddTag(SignedUpInAppTag);
        }

        public static void SendCustomEvent(string eventName)
        {
            Adapter?.SendCustomEvent(eventName);
        }

        public static void SendPurchasedEvent(string description, double value)
        {
            Adapter?.SendPurchasedEvent(description, (float)value);
        }
    }
}
