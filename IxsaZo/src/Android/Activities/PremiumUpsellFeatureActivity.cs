/*
 * Portrait-only upsell screen that names the feature the user tried, read from the ExtraFeature
 * intent string and inserted into the upsell_feature_promo_f format. One button opens the purchase
 * page and closes the screen; the other only closes it.
 */
using System;

using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;


namespace IxsaZo.Android.Activities
{
	/// <summary>
	/// This class deals with premium up-sell for individual app features.
	/// </summary>
	[Activity (ScreenOrientation = ScreenOrientation.Portrait)]
	public class PremiumUpsellFeatureActivity : PremiumUpsellBaseActivity
	{
		/// <summary>
		/// Intent extra key, built from the class and field names, that callers use to pass the
		/// feature name shown on this screen.
		/// </summary>
		public const string ExtraFeature =
			nameof (PremiumUpsellFeatureActivity) + "." + nameof (ExtraFeature);

		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);
			SetContentView (Resource.Layout.UpsellFeature);

			FindViewById<TextView> (Resource.Id.Upsell_Go_Premium_CTA_Heading_TextView).SetTypeface (null, TypefaceStyle.BoldItalic);
			FindViewById<TextView> (Resource.Id.Upsell_AttemptedFeature_TextView).Text = Resources.GetString (Resource.String.upsell_feature_promo_f, Intent.GetStringExtra (ExtraFeature));

			FindViewById<Button> (Resource.Id.Midroll_No_TextView).Click += (sender, e) => {
				OpenPurchasePage ();
				Finish ();
			};
			FindViewById<Button> (Resource.Id.Upsell_NoThanks_TextView).Click += (sender, e) => {
				Finish ();
			};
		}
	}
}
