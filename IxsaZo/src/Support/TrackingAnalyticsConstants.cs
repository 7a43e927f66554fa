/*
 * String constants naming analytics events and their property keys, grouped by topic in nested
 * static classes. Because they are const, each value is copied into the code that uses it at
 * compile time. Changing a value changes the name recorded from then on, so earlier and later
 * records no longer share a key.
 */
namespace IxsaZo.Support
{
    public static class TrackingAnalyticsConstants
    {
        public static class ApiPropertyExceptionEvent
        {
            public const string PropertyName = "PropertyName";
            /// <summary>
            /// Retries also exists in NetworkEvent with the same text; they are separate constants,
            /// so changing one leaves the other as it is.
            /// </summary>
            public const string Retries = "Retries";
        }

        public static class ContentExceptionEvent
        {
            public const string InvalidTrackContent = "Invalid Track Content";

            /// <summary>
            /// A full sentence used as a name, so its wording is part of the recorded key.
            /// </summary>
            public const string TrackNotFoundError = "TrackNotFoundError - 404 error while trying to play track, see details for ID";

            /// <summary>
            /// Dotted keys for track and show details attached to content errors.
            /// </summary>
            public const string TrackId = "Track.Id";
            public const string TrackTitle = "Track.TrackTitle";
            public const string TimeInTrack = "TimeInTrack";
            public const string TrackContentUrl = "Track.Content.Url";
            public const string ShowId = "Show.Id";
        }

        public static class ExceptionEvent
        {
            public const string ExceptionEventName = "Exception";
            public const string Message = "Message";
            public const string Output = "Output";
            public const string StackTrace = "StackTrace";
        }

        public static class NetworkEvent
        {
            public const string ApiRequestForbidden = "API 403 Logout";
            public const string Reason = "Reason";
            public const string Retries = "Retries";
        }

        public static class PurchaseProperties
        {
            /// <summary>
            /// Purchase keys are lowercase snake_case, unlike the Title Case keys of the exception
            /// and search groups.
            /// </summary>
            public const string ProductId = "product_id";
            public const string Price = "price";
            public const string CurrencyCode = "currency_code";
        }

        public static class SearchEvent
        {
            public const string Query = "Query";
            public const string Filter = "Filter";
        }

        public static class RegistrationEvent
        {
            /// <summary>
            /// The three values are the lowercase names of the AuthMethod members.
            /// </summary>
            public const string Email = "email";
            public const string Facebook = "facebook";
            public const string GooglePlus = "googleplus";
        }

        public static class InAppPurchaseEvent
        {
            public const string ActivateTrialEventName = "trial_activated";
            public const string Origin = "Origin";
            public const string Method = "Method";
        }

        public static class CustomAnalyticsProperties
        {
            public const string MemberId = "memberId";
            /// <summary>
            /// Same text as RegistrationEvent.Email, but a separate constant.
            /// </summary>
            public const string Email = "email";
            public const string PremiumStatus = "premium";
        }

        public static class AdsEvents
        {
            public const string MopubInterstitialFailed = "MoPub failed to load interstitial ad";

            public static class Params
            {
                public const string UserCountry = "UserCountry";
            }
        }

        public static class AppsflyerCustomEvents
        {
            public const string ChannelTuneIn = "channel_tune_in";
            public const string AudioAdBlockCompleted = "audio_ad_block_completed";
            public const string PremiumPageVisit = "premium_page_visit";
        }
    }
}
