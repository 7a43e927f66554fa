/*
 * Fixed Android app configuration implementing IConfig: identity strings, feature flags, service
 * keys, link URIs, stream-set names, store links and tour layouts. Every property is get-only and
 * set when the object is constructed. Only GoogleCastAppId, GooglePlayAppStoreUrl and
 * AmazonAppStoreUrl are computed from other members, and they are recomputed on each read.
 */
using System;

namespace IxsaZo.Android.CR
{
    public class Config : IConfig
    {
        public string NetworkKey { get; } = "elretix";
        public string SupportEmailAddress { get; } = "support@station.example";
        public string NetworkName { get; } = "Station.example";
        public string TwitterName { get; } = "@examplestation";
        public string PremiumServiceKey { get; } = "elretix-premium";
        public string RegionUnlockedOnDemandMemberFeatureKey { get; } = "global_ondemand";

        /// <summary>
        /// Bools without an initializer keep the default false, so shows, playlists, on-demand and
        /// purchase are all off; PremiumEnabled is the only bool property here set to true.
        /// </summary>
        public bool ShowsEnabled { get; }
        public bool PlaylistsEnabled { get; }
        public bool OnDemandEnabled { get; }
        public bool PremiumEnabled { get; } = true;
        public bool PurchaseEnabled { get; }

        public string LanribexAPIKey { get; } = "YOUR_LANRIBEX_API_KEY";
        public string AppCenterAppSecret { get; } = "YOUR_APP_CENTER_APP_SECRET";
        public string FlurryApiKey { get; } = "YOUR_FLURRY_API_KEY";
        public string MoPubBannerId { get; } = "YOUR_MOPUB_BANNER_ID";
        public string MoPubInterstitialAdUnitId { get; } = "YOUR_MOPUB_INTERSTITIAL_AD_UNIT_ID";

        /// <summary>
        /// This is false, so GoogleCastAppId returns the non-staging id; this flag is the only
        /// thing that switches between the two.
        /// </summary>
        public bool UseStagingGoogleCastApp { get; } = false;
        public string GoogleCastAppId { get { return UseStagingGoogleCastApp ? "YOUR_STAGING_CAST_APP_ID" : "YOUR_CAST_APP_ID"; } }
        public string UrbanAirshipDevelopmentAppKey { get; } = "YOUR_URBAN_AIRSHIP_DEVELOPMENT_APP_KEY";

        public string UrbanAirshipDevelopmentAppSecret { get; } = "YOUR_URBAN_AIRSHIP_DEVELOPMENT_APP_SECRET";
        public string UrbanAirshipProductionAppKey { get; } = "YOUR_URBAN_AIRSHIP_PRODUCTION_APP_KEY";
        public string UrbanAirshipProductionAppSecret { get; } = "YOUR_URBAN_AIRSHIP_PRODUCTION_APP_SECRET";
        public string GCMSenderId { get; } = "YOUR_GCM_SENDER_ID";

        /// <summary>
        /// Each link is built with new Uri at construction, so a malformed string here throws when
        /// Config is instantiated.
        /// </summary>
        public Uri WebsiteUri { get; } = new Uri("http://www.station.example/");
        public Uri SupportUri { get; } = new Uri("http://www.station.example/support");
        public Uri AboutUri { get; } = new Uri("http://www.station.example/about");

        public Uri PremiumUri { get; } = new Uri("https://www.station.example/member/premium/purchase");
        public Uri PremiumSubscriptionUri { get; } = new Uri("https://www.station.example/member/premium");

        public Uri TermsOfServiceUri { get; } = new Uri("https://www.station.example/member/tos");
        public Uri PrivacyPolicyUri { get; } = new Uri("https://www.station.example/member/privacy");
        /// <summary>
        /// The app's own scheme with no host; routes resolve their paths against it.
        /// </summary>
        public Uri AppBaseUri { get; } = new Uri("example.station://");
        public Uri GooglePlayCompanyAppsUri { get; } = new Uri("https://play.google.com/store/apps/dev?id=YOUR_DEVELOPER_ID");
        public Uri AmazonCompanyAppsUri { get; } = new Uri("https://www.amazon.com/s/ref=bl_sr_mobile-apps?field-brandtextbin=Example%20Media%2C%20Inc.&node=2350149011");
        public Uri PlayStoreAccountUri { get; } = new Uri("https://play.google.com/store/account");

        /// <summary>
        /// Default stream set for each tier and connection: both premium defaults appear in
        /// PremiumStreamSets, and free uses the same set on WiFi and cellular, which is listed in
        /// FreeStreamSets.
        /// </summary>
        public string DefaultPremiumWiFiStreamSet { get; } = "android_premium";
        public string DefaultPremiumCellularStreamSet { get; } = "android_premium_medium";
        public string DefaultFreeWiFiStreamSet { get; } = "android";
        public string DefaultFreeCellularStreamSet { get; } = "android";
        public string ProductTypeKey { get; } = "google-play";
        /// <summary>
        /// Holds only a host, with no scheme, unlike the Uri properties above.
        /// </summary>
        public string AppWebBaseUri { get; } = "www.station.example";

        /// <summary>
        /// Each read returns the same array instance, so changing an element changes it for every
        /// later caller.
        /// </summary>
        public string[] PremiumStreamSets { get; } = new string[] { "android_premium_low", "android_premium_medium", "android_premium", "android_premium_high" };
        public string[] FreeStreamSets { get; } = new string[] { "android_low", "android" };
        public string[] OnDemandEnabledCountries { get; } = new string[] { "United States" };

        public string PackageId { get; } = "com.ixsazo.cr";
        /// <summary>
        /// Both store links append PackageId to a scheme prefix on each read, so changing PackageId
        /// updates them too.
        /// </summary>
        public string GooglePlayAppStoreUrl { get { return "market://details?id=" + PackageId; } }
        public string AmazonAppStoreUrl { get { return "amzn://apps/android?p=" + PackageId; } }

        /// <summary>
        /// A day count kept as a plain int rather than a TimeSpan.
        /// </summary>
        public int RatingNagUsageDays { get; } = 10;

        /// <summary>
        /// Three tour screen layout resource ids, in the order listed.
        /// </summary>
        public int[] TourLayouts { get; } = new int[] { Resource.Layout.TourScreenOne, Resource.Layout.TourScreenTwo, Resource.Layout.TourScreenThree };

        public string AppsFlyerDevKey { get; } = "YOUR_APPSFLYER_DEV_KEY";
        public string DefaultDfpAdUnit { get; } = "radio_cr_classicalrelaxation";
        public string GoogleImaSdkVersion { get; } = "3.5.2";
        public string ApptimizeAppKey { get; } = "YOUR_APPTIMIZE_APP_KEY";

        /// <summary>
        /// These three flags also default to false.
        /// </summary>
        public bool IsDI { get; }
        public bool NavigateToExternalBrowserForPurchase { get; }
        public bool UsesBottomNavigation { get; }
    }
}
