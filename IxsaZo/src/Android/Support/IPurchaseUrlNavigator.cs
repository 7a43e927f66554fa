/*
 * Sign-in method enum and a purchase URL opener that takes an Activity.
 */
using Android.App;

namespace IxsaZo.Android.Support
{
	public enum AuthMethod { GooglePlus, Facebook, Email }

    public interface IPurchaseUrlNavigator
    {
        void OpenPurchaseUrl(Activity activity, string url);
    }
}
