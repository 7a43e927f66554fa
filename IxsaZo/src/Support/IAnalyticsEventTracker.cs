/*
 * Records named events with optional string properties and numeric measurements, and exceptions
 * with optional properties; both maps default to null.
 */
using System;
using System.Collections.Generic;

namespace IxsaZo.Support
{
    public interface IAnalyticsEventTracker
    {
        void TrackEvent(string eventName, Dictionary<string, string> properties = null, Dictionary<string, double> measurements = null);

        #region Exceptions

        void TrackException(Exception ex, Dictionary<string, string> properties = null);

        #endregion
    }
}
