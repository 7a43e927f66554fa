/*
 * Gives premium upsell screens one shared way to reach the purchase screen: it starts MainActivity
 * with a "Fragment" extra of "Premium".
 */
using Android.Appwidget;
using Android.OS;
using Android.Support.V7.App;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Content.PM;
using IxsaZo.Api;
using IxsaZo.ViewModels;
using IxsaZo.Android.Adapters;

using Activity = Android.App.Activity;
using Android.Content;

namespace IxsaZo.Android.Activities
{
    public abstract class PremiumUpsellBaseActivity : BaseActivity
    {
        protected void OpenPurchasePage()
        {
            // A new intent is built on each call, so nothing carries over between calls.
            Intent mainActivityIntent = new Intent(this, typeof(MainActivity));
            mainActivityIntent.PutExtra("Fragment", "Premium");

            this.StartActivity(mainActivityIntent);
        }
    }
}
