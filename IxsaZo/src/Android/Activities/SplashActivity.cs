/*
 * Launcher screen that routes the user once the network is available. It waits for the session
 * check and reads the incoming link (intent data) and the target URL extra. It saves both to
 * settings and forwards them as extras. It then opens MainActivity when a session exists or can be
 * recovered, opens a reset-password link through Util.Go, or otherwise opens the tour. Each resume
 * re-checks the network, and OnNewIntent swaps in the newest intent so a relaunch reads the newest
 * link.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using IxsaZo.Android.Support;
using IxsaZo.Api;
using IxsaZo.Logging;
using IxsaZo.Support;

namespace IxsaZo.Android.Activities
{
    [Activity(Name = "com.ixsazo.cr.MainLauncherActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class SplashActivity : BaseActivity
    {
        public const string SettingsIncomingUrlKey = "SplashActivity.IncomingUrl";
        public const string SettingsIncomingTargetUrlKey = "SplashActivity.TargetIncomingUrl";
        public const string TargetUrlKey = "target_url";

        private readonly Logger logger = LogManager.GetLogger("SplashActivity");

        private bool hasOpenedManageSubscription;

        private LinearLayout progressLayout;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            OnCreate(savedInstanceState, Resource.Layout.SplashLayout);

            progressLayout = FindViewById<LinearLayout>(Resource.Id.progressLayout);
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            // Without replacing Intent, PrepareIncomingUrlsFromIntent would keep reading the data
            // of the first launch.
            Intent = intent;
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Each resume shows a warning toast when the API targets the development environment.
            RunConfigurationTest();
            ToggleInternetAvailable(App.ActiveNetworkType != IxsaZoApplication.NetworkType.Unavailable);
        }

        private void RunConfigurationTest()
        {
            if (IxsaZoAPI.UseDevelopment)
            {
                Toast.MakeText(this, "You are targeting a NON-PRODUCTION environment!",
                               ToastLength.Long).Show();
            }
        }

        protected override void ToggleInternetAvailable(bool available)
        {
            base.ToggleInternetAvailable(available);
            // The progress view shows only when online. Every call with true starts routing again,
            // so each resume while online runs ResumeWhenInternetWorking anew.
            progressLayout.Visibility = available ? ViewStates.Visible : ViewStates.Gone;
            if (available)
            {
                ResumeWhenInternetWorking();
            }
        }

        private async void ResumeWhenInternetWorking()
        {
            // Settings must be loaded before the session check and the URL saving below rely on
            // them; a restored session the service ended is dropped by then.
            await App.WaitForSessionCheck();

            var urlsPair = PrepareIncomingUrlsFromIntent();

            // SaveIncomingUrlsToSettings is async void, so the routing below continues without
            // waiting for the save to finish.
            SaveIncomingUrlsToSettings(urlsPair);

            var urlsBundle = urlsPair.GetUrlBundle();

            // An existing session short-circuits. Otherwise RecoverLegacySession is awaited with
            // ManualCts.Token.
            var isLegacySessionRecovered = App.MemberSession != null || await AndroidApp.RecoverLegacySession(ManualCts.Token);

            if (isLegacySessionRecovered)
            {
                var mainIntent = new Intent(this, typeof(MainActivity));
                // MainActivity receives the links under "incoming_url" and "incoming_target_url"
                // when present.
                mainIntent.PutExtras(urlsBundle);
                StartActivity(mainIntent);
                Finish();
                return;
            }

            // The reset check runs only when a data URL exists. True means Util.Go already handled
            // the link and this screen stays put.
            var shouldExit = urlsPair.Url != null && await LaunchResetPasswordIfNeeded(urlsPair);
            if (shouldExit)
            {
                return;
            }

            var tourIntent = new Intent(this, typeof(TourFragmentActivity));
            // NoAnimation plus the fade passed to OverridePendingTransition replace the default
            // activity transition.
            tourIntent.SetFlags(ActivityFlags.NoAnimation);
            tourIntent.PutExtras(urlsBundle);
            StartActivity(tourIntent);
            OverridePendingTransition(Resource.Animation.abc_fade_in, Resource.Animation.abc_fade_out);
            Finish();
        }

        private UrlsPair PrepareIncomingUrlsFromIntent()
        {
            // Url comes from the intent data and TargetUrl from the "target_url" extra; either may
            // be null.
            var urlsPair = new UrlsPair
            {
                Url = Intent?.Data?.ToString(),
            };
            var extras = Intent?.Extras;
            if (extras != null)
            {
                urlsPair.TargetUrl = extras.GetString(TargetUrlKey);
            }
            return urlsPair;
        }

        private async Task<bool> LaunchResetPasswordIfNeeded(UrlsPair urlsPair)
        {
            // The Uri constructor throws UriFormatException if the incoming data is not a valid
            // absolute URI.
            var resetPasswordUri = new Uri(urlsPair.Url);
            var redirectUri = await resetPasswordUri.GetRedirectUri();
            // The comparison covers scheme, host, port, path and query, ignoring case. A nonzero
            // result means the link redirected, so the redirect target is the one opened.
            if (Uri.Compare(resetPasswordUri, redirectUri, UriComponents.HttpRequestUrl, UriFormat.SafeUnescaped,
                            StringComparison.OrdinalIgnoreCase) != 0)
            {
                logger.Info("Incoming url [" + urlsPair.Url + "] redirects to [" + redirectUri + "]...");
                resetPasswordUri = redirectUri;
            }

            // Only paths starting with "/member/reset_password/" count. Any other link returns
            // false and the tour opens.
            if (!redirectUri.AbsolutePath.StartsWith("/member/reset_password/",
                                                     StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            var nowSettings = SettingsStorage.ApplicationSettings;
            // Clearing the stored keys, the intent data and the extra means a later pass through
            // this activity finds no link to act on again.
            nowSettings.Remove(SettingsIncomingUrlKey);
            nowSettings.Remove(SettingsIncomingTargetUrlKey);
            Intent.SetData(null);
            Intent.RemoveExtra(TargetUrlKey);
            Util.Go(resetPasswordUri);
            return true;
        }

        private async void SaveIncomingUrlsToSettings(UrlsPair urlsPair)
        {
            // Writes wait for settings to load. Remove before Add replaces any earlier value
            // stored under the same key.
            await App.WaitForSettings();
            var settings = SettingsStorage.ApplicationSettings;

            if (urlsPair.Url != null)
            {
                settings.Remove(SettingsIncomingUrlKey);
                logger.Debug("Saving incoming url in settings: {0}", urlsPair.Url);
                settings.Add(SettingsIncomingUrlKey, urlsPair.Url);
            }
            if (urlsPair.TargetUrl != null)
            {
                settings.Remove(SettingsIncomingTargetUrlKey);
                logger.Debug("Saving incoming target url in settings: {0}", urlsPair.TargetUrl);
                settings.Add(SettingsIncomingTargetUrlKey, urlsPair.TargetUrl);
            }
        }

        private class UrlsPair
        {
            public string Url { get; set; }
            public string TargetUrl { get; set; }

            public Bundle GetUrlBundle()
            {
                // Only non-null values are put in the bundle, so with neither URL set the bundle
                // is empty.
                var bundle = new Bundle();
                if (Url != null)
                {
                    bundle.PutString("incoming_url", Url);
                }
                if (TargetUrl != null)
                {
                    bundle.PutString("incoming_target_url", TargetUrl);
                }
                return bundle;
            }
        }
    }
}
