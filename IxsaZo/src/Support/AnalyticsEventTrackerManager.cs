/*
 * Holds one process-wide analytics event tracker that any code can read or replace.
 */
namespace IxsaZo.Support
{
    public class AnalyticsEventTrackerManager
    {
        public static IAnalyticsEventTracker Current { get; set; }
    }
}
