/*
 * Builds the device id and the ad query string from tracking flags that a subclass supplies. When
 * personalized ads are on and ad tracking isn't limited, the subclass's resettable id is sent.
 * Otherwise a GUID that is generated once and kept in application settings under AdGuidKey is
 * reused.
 */
using System;
using IxsaZo.Support;

namespace IxsaZo.Ads.VAST
{
    public abstract class AdPersonalizationInfoBase : IAdPersonalizationInfo
    {
        const string AdGuidKey = "AdGuidKey";

        public abstract string ResettableDeviceId { get; }

        public abstract bool LimitAdTracking { get; }

        public abstract bool PersonalizedAdsEnabled { get; }
        public abstract DeviceIdType DeviceIdType { get; }

        /// <summary>
        /// Adds "&amp;npa=1" only when personalization is off; otherwise the string is empty.
        /// </summary>
        private string PersonalizedAdsQueryString => !PersonalizedAdsEnabled ? "&npa=1" : string.Empty;
        private string LimitAdTrackingQueryString => $"&is_lat={(LimitAdTracking ? 1 : 0)}";

        public string DeviceId
        {
            get
            {
                return PersonalizedAdsEnabled && !LimitAdTracking
                    ? ResettableDeviceId
                    : GeneratedDeviceGuid;
            }
        }

        // dfp query string should look like this:
        // &npa=1&is_lat=0&rdid=4affa721-4aa3-4aa5-9421-c616e955de61&idtype=adid
        public string DfpQueryString => $"{PersonalizedAdsQueryString}{LimitAdTrackingQueryString}&rdid={DeviceId}&idtype={DeviceIdType.ToString()}";

        /// <summary>
        /// The first read creates and stores a new GUID; later reads return the stored value, so
        /// the id stays the same while the setting persists.
        /// </summary>
        public virtual string GeneratedDeviceGuid
        {
            get
            {
                var appSettings = SettingsStorage.ApplicationSettings;
                if (!appSettings.ContainsKey(AdGuidKey))
                    appSettings.Add(AdGuidKey, Guid.NewGuid().ToString());

                return appSettings[AdGuidKey] as string;
            }
        }
    }
}
