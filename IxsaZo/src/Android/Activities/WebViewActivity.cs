/*
 * Shows the URL from UrlExtra in a WebView with JavaScript enabled. Navigations within the WebView
 * are reloaded with an in_app=1 query parameter. Back moves through page history unless
 * BackAlwaysClosesExtra is set, and it is blocked while offline.
 */
using Android.App;
using Android.OS;
using Android.Webkit;
using IxsaZo.Android.Support;
using IxsaZo.Support;

namespace IxsaZo.Android.Activities
{
    [Activity]
    public class WebViewActivity : BaseActivity
    {
        public const string UrlExtra = "WebViewActivity.ExtraUrl";
        public const string BackAlwaysClosesExtra = "WebViewActivity.ExtraBackAlwaysCloses";

        private bool backAlwaysCloses;
        private WebView webView;

        public override void OnBackPressed()
        {
            if (!AvailableNetwork)
            {
                ShowInternetError();
                return;
            }

            // With BackAlwaysClosesExtra set, back closes the screen even when there is page
            // history.
            if (!backAlwaysCloses && webView.CanGoBack())
            {
                webView.GoBack();
                return;
            }
            base.OnBackPressed();
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            OnCreate(savedInstanceState, Resource.Layout.WebViewLayout);
            webView = FindViewById<WebView>(Resource.Id.webView);
            webView.Settings.JavaScriptEnabled = true;
            webView.SetWebViewClient(new SupportWebViewClient());

            var url = Intent.GetStringExtra(UrlExtra);
            if (url == null)
            {
                // A missing URL throws, so the activity cannot start without one.
                throw new Java.Lang.UnsupportedOperationException("Tried to open WebViewActivity without a url in the intent's WebViewActivity.ExtraUrl field");
            }
            backAlwaysCloses = Intent.GetBooleanExtra(BackAlwaysClosesExtra, false);

            webView.LoadUrl(url);
        }

        private class SupportWebViewClient : WebViewClient
        {
            [System.Obsolete]
            public override bool ShouldOverrideUrlLoading(WebView webView, string url)
            {
                var urlAsUri = new System.Uri(url);
                // The query already carries in_app=1, so returning false lets the WebView load it
                // itself; this also ends the reload loop below.
                if (urlAsUri.Query.Contains("in_app=1"))
                {
                    return false;
                }

                urlAsUri = urlAsUri.AddParam("in_app", "1");
                webView.LoadUrl(urlAsUri.AbsoluteUri);
                return true;
            }
        }
    }
}
