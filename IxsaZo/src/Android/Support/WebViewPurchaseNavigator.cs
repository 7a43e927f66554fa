/*
 * Opens purchase links in the app's WebView activity with default back handling.
 */
using Android.App;

namespace IxsaZo.Android.Support
{
	public class WebViewPurchaseNavigator : IPurchaseUrlNavigator
	{
		public void OpenPurchaseUrl(Activity activity, string url)
		{
			Util.OpenUrlInWebView(activity, url);
		}
	}
}
