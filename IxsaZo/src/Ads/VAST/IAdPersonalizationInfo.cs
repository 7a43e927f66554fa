using System.ComponentModel;

namespace IxsaZo.Ads.VAST
{
    /// <summary>
    /// Member names are written as the wire values, so renaming one changes what is sent.
    /// </summary>
    public enum DeviceIdType
    {
        // https://developer.apple.com/library/content/documentation/AdSupport/Reference/ASIdentifierManager_Ref/index.html
        [Description("Apple phones (iOS)")] idfa,

        [Description("AppleTV (tvOS)")] tvOS,

        // https://developer.android.com/reference/com/google/android/gms/ads/identifier/AdvertisingIdClient.html
        [Description("Android and Chromecast")] adid,

        // https://developer.roku.com/docs/developer-program/advertising/roku-advertising-framework.md
        [Description("Roku")] rida,

        // https://msdn.microsoft.com/en-us/library/windows/desktop/dn422524(v=vs.85).aspx
        [Description("Xbox")] msai
    }

    /// <summary>
    /// Device identity and consent inputs for ad targeting.
    /// </summary>
    public interface IAdPersonalizationInfo
    {
        /// <summary>
        /// OS generated ID for reporting
        /// </summary>
        string ResettableDeviceId { get; }

        /// <summary>
        /// Users can opt out of targeting in their settings, your app should fetch this setting. This should automatically be known on iOS and Android
        /// </summary>
        bool LimitAdTracking { get; }

        /// <summary>
        /// "ppid" — a google property
        /// </summary>
        bool PersonalizedAdsEnabled { get; }

        /// <summary>
        /// "ppid" a google property
        /// </summary>
        string GeneratedDeviceGuid { get; }

        /// <summary>
        /// Says which platform id scheme ResettableDeviceId belongs to.
        /// </summary>
        DeviceIdType DeviceIdType { get; }
    }
}
