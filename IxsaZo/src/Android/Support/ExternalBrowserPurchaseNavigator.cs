/*
 * Hands a purchase URL to whatever app handles a view action for it, adding the new-task flag
 * before starting that activity.
 */
using Android.App;
using Android.Content;
using Android.Net;
using IxsaZo.Support;

namespace IxsaZo.Android.Support
{
    public class ExternalBrowserPurchaseNavigator : IPurchaseUrlNavigator
    {
        public void OpenPurchaseUrl(Activity activity, string url)
        {
            var browser = new Intent(Intent.ActionView, Uri.Parse(url));
            browser.AddFlags(ActivityFlags.NewTask);
            activity.StartActivity(browser);
        }
    }
}
