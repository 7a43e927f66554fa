// Stand-in for the Flurry analytics SDK (Flurry.Analytics.Portable): events go nowhere.
using System.Collections.Generic;

namespace Flurry.Analytics.Portable
{
    public static class AnalyticsApi
    {
        /// <summary>
        /// Ignores its arguments; no session starts and nothing is logged.
        /// </summary>
        public static void Init(Android.Content.Context context, string apiKey)
        {
        }

        public static void SetUserId(string userId)
        {
        }

        public static void LogEvent(string eventId, IDictionary<string, string> parameters)
        {
        }

        public static void LogEvent(string eventId, bool timed)
        {
        }

        public static void EndTimedEvent(string eventId)
        {
        }
    }
}
