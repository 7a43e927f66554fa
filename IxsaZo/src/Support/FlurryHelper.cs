/*
 * Collects the app's analytics events. The enums name screens, origins, items, platforms and user
 * actions. Each nested static class offers a LogEvent method that sends one fixed event name with
 * its parameters through Flurry's AnalyticsApi. All of these except StreamingEvent go through Log,
 * which turns each parameter value into a string. StreamingEvent instead starts a timed event and
 * ends it by the same name, so its start must come before its finish.
 */
using System;
using System.Collections.Generic;
using Flurry.Analytics.Portable;

namespace IxsaZo.Support
{
    /// <summary>
    /// The catalogue of analytics events; each one is logged through the Flurry analytics API.
    /// </summary>
    public class FlurryHelper
    {
        /// <summary>
        /// Intent extra that carries the TuneInOrigins of a tune-in started outside the app.
        /// </summary>
        public const string FlurryExtrasName = "flurry_origin";

        /// <summary>
        /// Log reports enum values by their member names, so renaming a member changes the value
        /// that gets reported.
        /// </summary>
        public enum Items { Channel, Playlist, Show, Track, Curator }

        /// <summary>
        /// Undefined comes first, so it is the default (zero) value of this enum.
        /// </summary>
        public enum TuneInOrigins
        {
            Undefined, AllChannels, PopularChannels, StyleChannels, ChannelDetail, PlaylistDetail, ShowDetail,
            CuratorDetail, Favorites, Likes, Player, Search, PopularPlaylists, NewPlaylists, FollowedPlaylists, Show,
            BarWidget
        }

        public enum Platforms { Undefined, Email, Facebook, GooglePlus, Twitter, Other }

        public enum WidgetType { BarWidget }

        public enum FollowOrigins { FollowedShows, PlaylistDetail, ShowSchedule, Player, ShowDetail }

        public enum PremiumOrigins { ChannelsGrid, Player, PlaylistsGrid, Sidebar }

        public enum UserActions { TapCompanionBanner, Upgrade, Continue, Pause }

        public enum IntroScreens { Welcome, SignUp, LogIn, ResetPassword, ContactSupport }

        public enum ChannelsScreens { ChannelDetails, Popular, All, Styles, Favorites }

        public enum PlaylistsScreens { CuratorDetails, PlaylistDetails, Popular, New, Followed, FilterTags }

        public enum AccountScreens { Overview, About, ContactSupport, SettingsAndPrivacy, CellularSettings, WiFiSettings }

        public enum SearchScreens { Overview, FullListChannels, FullListShows, FullListPlaylists }

        public enum ShowsScreens { ShowDetails, All, Favorites, Notifications }

        public enum PremiumScreens { Overview, AllProducts }

        public enum MyDIScreens { FollowedShows, Likes }

        /// <summary>
        /// The plan name of a product's term unit, as the premium events report it.
        /// </summary>
        public static string GetPremiumPlan(string termUnit)
        {
            // Example: the month term unit gives "Monthly" and the year unit gives "Annual". Any
            // other unit, including null, passes through unchanged.
            switch (termUnit)
            {
                case IxsaZo.Api.IxsaZoAPI.Product.TermUnitMonth:
                    return "Monthly";
                case IxsaZo.Api.IxsaZoAPI.Product.TermUnitYear:
                    return "Annual";
                default:
                    return termUnit;
            }
        }

        /// <summary>
        /// Builds the string map that AnalyticsApi.LogEvent takes. With no parameters the map is
        /// empty.
        /// </summary>
        private static void Log(string eventName, params (string Key, object Value)[] parameters)
        {
            var values = new Dictionary<string, string>();
            foreach (var (key, value) in parameters)
            {
                // A repeated key keeps its last value, and a null value is stored as a null
                // string. Enum values become their member names, so Items.Show is stored as
                // "Show".
                values[key] = value?.ToString();
            }
            AnalyticsApi.LogEvent(eventName, values);
        }

        public static class OpenScreenEvent
        {
            /// <summary>
            /// Works for any enum: the type name becomes the section. For example,
            /// ChannelsScreens.Popular logs Section "ChannelsScreens" and Screen "Popular".
            /// </summary>
            public static void LogEvent(Enum screen) => Log("Open Screen", ("Section", screen.GetType().Name), ("Screen", screen));
        }

        public static class TuneInEvent
        {
            public static void LogEvent(TuneInOrigins origin, Items item) => Log("Tune In", ("Origin", origin), ("Item", item));
        }

        public static class FollowEvent
        {
            /// <summary>
            /// One method serves both events: the flag picks "Follow" or "Unfollow", and both share
            /// the same parameters.
            /// </summary>
            public static void LogEvent(FollowOrigins origin, Items item, bool followed) =>
                Log(followed ? "Follow" : "Unfollow", ("Origin", origin), ("Item", item));
        }

        public static class PremiumBannerTappedEvent
        {
            public static void LogEvent(PremiumOrigins origin) => Log("Premium Banner Tapped", ("Origin", origin));
        }

        public static class StartTrialTappedEvent
        {
            public static void LogEvent(PremiumOrigins origin) => Log("Start Trial Tapped", ("Origin", origin));
        }

        public static class BeforeTuneInEvent
        {
            public static void LogEvent(UserActions action) => Log("Before Tune In", ("Action", action));
        }

        public static class AudioAdBlockInteractionEvent
        {
            public static void LogEvent(UserActions action) => Log("Audio Ad Block Interaction", ("Action", action));
        }

        public static class AudioAdBlockCompletedEvent
        {
            public static void LogEvent() => Log("Audio Ad Block Completed");
        }

        public static class LoginEvent
        {
            public static void LogEvent(Platforms platform) => Log("Login", ("Platform", platform));
        }

        public static class LoginCompleteEvent
        {
            public static void LogEvent(Platforms platform) => Log("Login Complete", ("Platform", platform));
        }

        public static class SignupEvent
        {
            public static void LogEvent(Platforms platform) => Log("Signup", ("Platform", platform));
        }

        public static class SignupCompleteEvent
        {
            public static void LogEvent(Platforms platform) => Log("Signup Complete", ("Platform", platform));
        }

        public static class ShareItemEvent
        {
            public static void LogEvent(Items item, Platforms platform) => Log("Share Item", ("Item", item), ("Platform", platform));
        }

        public static class GetPremiumEvent
        {
            /// <summary>
            /// plan is logged as given. GetPremiumPlan produces such names from a term unit.
            /// </summary>
            public static void LogEvent(string plan) => Log("Get Premium", ("Plan", plan));
        }

        public static class PremiumPurchasedEvent
        {
            /// <summary>
            /// Logs under its own event name with the same "Plan" parameter as GetPremiumEvent.
            /// </summary>
            public static void LogEvent(string plan) => Log("Premium Purchased", ("Plan", plan));
        }

        public static class TourStepViewedEvent
        {
            /// <summary>
            /// Both numbers are logged as strings, so step 2 of 5 logs "2" and "5".
            /// </summary>
            public static void LogEvent(int step, int steps) => Log("Tour Step Viewed", ("Step", step), ("Steps", steps));
        }

        public static class LikeTapEvent
        {
            public static void LogEvent() => Log("Like Tap");
        }

        public static class DislikeTapEvent
        {
            public static void LogEvent() => Log("Dislike Tap");
        }

        public static class SimilarChannelTapEvent
        {
            public static void LogEvent() => Log("Similar Channel Tap");
        }

        public static class ManageSubscriptionTapEvent
        {
            public static void LogEvent() => Log("Manage Subscription Tap");
        }

        public static class PaymentFailedEvent
        {
            public static void LogEvent() => Log("Payment Failed");
        }

        public static class StopPlaybackEvent
        {
            /// <summary>
            /// Sends a plain event; it does not end the timed Streaming event.
            /// </summary>
            public static void LogEvent() => Log("Stop Playback");
        }

        /// <summary>
        /// A timed event: from the start of streaming to its end.
        /// </summary>
        public static class StreamingEvent
        {
            private const string EventName = "Streaming";

            /// <summary>
            /// The true argument makes this a timed event, which runs until EndTimedEvent is called
            /// with the same name.
            /// </summary>
            public static void LogEventStart() => AnalyticsApi.LogEvent(EventName, true);

            /// <summary>
            /// Ends the timed event by matching on EventName, so both methods must use the same
            /// constant.
            /// </summary>
            public static void LogEventFinish() => AnalyticsApi.EndTimedEvent(EventName);
        }
    }
}
