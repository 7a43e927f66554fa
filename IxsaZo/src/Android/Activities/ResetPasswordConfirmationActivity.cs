/*
 * Confirms a password reset request and tells the user how to reach support, with the configured
 * support address colored in the theme's orange. Tapping the text opens the support route with a
 * technical-issue subject, and the OK button returns Result.Ok to the caller and closes.
 */
using System;

using Android.App;
using Android.OS;
using Android.Text;
using Android.Text.Style;
using Android.Widget;

using IxsaZo.Android.Support;
using IxsaZo.Api;

using Newtonsoft.Json;

namespace IxsaZo.Android.Activities
{
	[Activity (Label = "@string/reset_password", ParentActivity = typeof (ResetPasswordActivity))]
	public class ResetPasswordConfirmationActivity : BaseActivity
	{
		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);
			SetContentView (Resource.Layout.ResetPasswordConfirmation);
			InitActionBar (true, false);

			var okButton = FindViewById<Button> (Resource.Id.ResetPasswordConfirmation_OkButton);
			var sentTextView = FindViewById<TextView> (Resource.Id.ResetPasswordConfirmation_TextView);

			// Handle buttons and clicks
			okButton.Click += (sender, e) => {
				SetResult (Result.Ok);
				Finish ();
			};

			string tmp = Resources.GetString (Resource.String.sentSupportEmail, Config.Instance.SupportEmailAddress);
			// The colored span runs from the first case-insensitive match of the address to its
			// end; for example, a 16-character address found at index 30 gives the range 30 to 46.
			int i = tmp.IndexOf (Config.Instance.SupportEmailAddress, StringComparison.CurrentCultureIgnoreCase);
			int j = i + Config.Instance.SupportEmailAddress.Length;
			var spannable = new SpannableString (tmp);
			spannable.SetSpan (new ForegroundColorSpan (Util.GetColor (Resource.Color.theme_orange, this)), i, j, SpanTypes.ExclusiveExclusive);
			sentTextView.SetText (spannable, TextView.BufferType.Spannable);
			sentTextView.Click += (sender, e) => {
				var subject = Resources.GetString (Resource.String.technical_issue);
				Util.Go (Route.SupportWithSubject (subject));
			};
		}
	}
}
