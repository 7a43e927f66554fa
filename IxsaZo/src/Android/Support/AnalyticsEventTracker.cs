/*
 * Sends analytics events through App Center Analytics and logs each one first. Numeric
 * measurements are folded into the string property map, because the event is sent with string
 * properties only. Exceptions are reported as an ordinary event named Exception that carries the
 * message, the full text and the stack trace.
 */
using System;
using System.Collections.Generic;
using IxsaZo.Logging;
using IxsaZo.Support;
using Microsoft.AppCenter.Analytics;

namespace IxsaZo.Android.Support
{
    public class AnalyticsEventTracker : IAnalyticsEventTracker
    {
		private readonly Logger logger = LogManager.GetLogger("AnalyticsEventTracker");
		
        public void TrackEvent(string eventName, Dictionary<string, string> properties = null,
							   Dictionary<string, double> measurements = null)
        {
			logger.Info("Tracking event named \"{0}\", properties count: {1}, metrics count: {2}",
						new[] { eventName, properties?.Count.ToString() ?? "[null]", measurements?.Count.ToString() ?? "[null]" });
            // When neither properties nor measurements are given, the event is sent alone.
            if (properties == null && measurements == null)
            {
                Analytics.TrackEvent(eventName);
                return;
            }
            properties = properties ?? new Dictionary<string, string>();
            if (measurements == null)
            {
                Analytics.TrackEvent(eventName, properties);
                return;
            }
            // Each measurement is stored as a string under its own key. A measurement whose key
            // matches a property overwrites that property: property score "high" plus measurement
            // score 3 sends score "3".
            foreach (var item in measurements)
            {
                properties[item.Key] = item.Value.ToString();
            }

            Analytics.TrackEvent(eventName, properties);
        }
        public void TrackException(Exception ex, Dictionary<string, string> properties = null)
        {
            properties = properties ?? new Dictionary<string, string>();
            // Add writes into the caller's dictionary and throws if it already holds Message,
            // Output or StackTrace.
            properties.Add("Message", ex.Message);
            properties.Add("Output", ex.ToString());
            properties.Add("StackTrace", ex.StackTrace);
            TrackEvent("Exception", properties);
        }
    }
}
