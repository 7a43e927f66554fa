/*
 * Contract for app-wide configuration: identity strings, feature flags, service keys, link URIs,
 * store links, stream sets and ad settings, all as read-only properties so each implementation
 * decides how every value is produced.
 */
using System;

namespace IxsaZo
{
    public interface IConfig
    {
        // Identifying members
        string NetworkKey { get; }
        string SupportEmailAddress { get; }
        string NetworkName { get; }
        string TwitterName { get; }
        string PremiumServiceKey { get; }
        string RegionUnlockedOnDemandMemberFeatureKey { get; }

        // Feature flags
        bool ShowsEnabled { get; }
        bool PlaylistsEnabled { get; }
        bool OnDemandEnabled { get; }
        bool PremiumEnabled { get; }
        bool PurchaseEnabled { get; }

        // Servce client keys
        string LanribexAPIKey { get; }
        string AppCenterAppSecret { get; }
        string FlurryApiKey { get; }
        string MoPubBannerId { get; }
        string MoPubInterstitialAdUnitId { get; }

        // Cast configuration
        bool UseStagingGoogleCastApp { get; }
        /// <summary>
        /// An implementation may derive this from UseStagingGoogleCastApp, as the Android Config
        /// does.
        /// </summary>
        string GoogleCastAppId { get; }

        // Urban Airship keys
        string UrbanAirshipDevelopmentAppKey { get; }
        string UrbanAirshipDevelopmentAppSecret { get; }
        string UrbanAirshipProductionAppKey { get; }
        string UrbanAirshipProductionAppSecret { get; }

        string GCMSenderId { get; }

        // Network parameters
        string DefaultPremiumWiFiStreamSet { get; }
        /// <summary>
        /// Together with the premium WiFi default above, these four cover every pairing of tier and
        /// connection.
        /// </summary>
        string DefaultPremiumCellularStreamSet { get; }
        string DefaultFreeWiFiStreamSet { get; }
        string DefaultFreeCellularStreamSet { get; }
        string ProductTypeKey { get; }
        string AppWebBaseUri { get; }

        // Stream sets, for when you need a list
        string[] PremiumStreamSets { get; }
        /// <summary>
        /// Full lists of stream set names for each tier, beside the single defaults.
        /// </summary>
        string[] FreeStreamSets { get; }

        // Availability
        string[] OnDemandEnabledCountries { get; }

        // Key Links
        Uri WebsiteUri { get; }
        Uri SupportUri { get; }
        Uri AboutUri { get; }

        Uri PremiumUri { get; }
        Uri PremiumSubscriptionUri { get; }

        /// <summary>
        /// Every link member is a Uri except AppWebBaseUri, which is a host string.
        /// </summary>
        Uri TermsOfServiceUri { get; }
        Uri PrivacyPolicyUri { get; }
        Uri AppBaseUri { get; }
        Uri GooglePlayCompanyAppsUri { get; }
        Uri AmazonCompanyAppsUri { get; }
        Uri PlayStoreAccountUri { get; }

        // App Store links
        string PackageId { get; }
        /// <summary>
        /// Store links are strings, not Uri; the Android Config builds both from PackageId.
        /// </summary>
        string GooglePlayAppStoreUrl { get; }
        string AmazonAppStoreUrl { get; }

        // In-app rating
        int RatingNagUsageDays { get; }

        // About tour layouts
        int[] TourLayouts { get; }

        /// <summary>
        /// The Android Config leaves IsDI and the two flags at the end false.
        /// </summary>
        bool IsDI { get; }

        string AppsFlyerDevKey { get; }

        /// <summary>
        /// Ad settings: a default ad unit name and an SDK version string.
        /// </summary>
        string DefaultDfpAdUnit { get; }
        string GoogleImaSdkVersion { get; }

        string ApptimizeAppKey { get; }

        bool NavigateToExternalBrowserForPurchase { get; }
        bool UsesBottomNavigation { get; }
    }
}
