/*
 * Confirms that a reset email was requested. It shows a finish button and a support notice with
 * the email address drawn in the link colour. The finish button reports Ok and closes, which lets
 * RequestResetPasswordActivity finish through its OnActivityResult. Back and finish are refused
 * while offline, and the finish button is dimmed to match.
 */
using System;

using Android.App;
using Android.OS;
using Android.Support.V7.App;
using Android.Text;
using Android.Text.Style;
using Android.Util;
using Android.Views;
using Android.Widget;

using IxsaZo.Support;
using IxsaZo.Android.Support;

namespace IxsaZo.Android.Activities
{
    [Activity(Label = "@string/reset_password", ParentActivity = typeof(RequestResetPasswordActivity))]
    public class RequestResetPasswordConfirmationActivity : BaseActivity
    {
        private Button finishButton;

        public override void OnBackPressed()
        {
            if (!AvailableNetwork)
            {
                ShowInternetError();
                return;
            }

            base.OnBackPressed();
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState, Resource.Layout.request_reset_password_confirmation_activity);

            InitActionBar(true, false);

            finishButton = FindViewById<Button>(Resource.Id.reset_pass_finish_button);
            TextView supportLink = FindViewById<TextView>(Resource.Id.support_link);

            finishButton.Click += (sender, e) =>
            {
                if (!AvailableNetwork)
                {
                    ShowInternetError();
                    return;
                }

                this.SetResult(Result.Ok);
                this.Finish();
            };

            // customize clickable support email
            string supportInstructions = Resources.GetString(Resource.String.reset_password_support_instructions_formattable, Config.Instance.SupportEmailAddress);
            // The span covers the address inside the formatted text: if it starts at index 40 and
            // is 20 characters long, characters 40 through 59 are coloured, with end index 60
            // exclusive.
            int supportEmailIndex = supportInstructions.IndexOf(Config.Instance.SupportEmailAddress, StringComparison.InvariantCulture);
            int supportEmailEndIndex = supportEmailIndex + Config.Instance.SupportEmailAddress.Length;

            SpannableString spannableSupportInstructionsString = new SpannableString(supportInstructions);
            // ExclusiveExclusive stops text inserted at either edge of the address from taking on
            // the colour.
            spannableSupportInstructionsString.SetSpan(new ForegroundColorSpan(Support.Util.GetColor(Resource.Color.support_link, this)), supportEmailIndex, supportEmailEndIndex, SpanTypes.ExclusiveExclusive);
            supportLink.SetText(spannableSupportInstructionsString, TextView.BufferType.Spannable);

            // The whole text view responds to clicks, not just the coloured address, and opens the
            // support route with the reset-password subject.
            supportLink.Click += (sender, e) =>
            {
                Support.Util.Go(Route.SupportWithSubject(Resources.GetString(Resource.String.reset_password)));
            };
        }

        protected override void OnResume()
        {
            base.OnResume();
            ToggleInternetAvailable(App.ActiveNetworkType != IxsaZoApplication.NetworkType.Unavailable);
        }

        protected override void ToggleInternetAvailable(bool available)
        {
            base.ToggleInternetAvailable(available);
            // Only the finish button is dimmed; the support link stays at full opacity.
            finishButton.Alpha = available ? 1.0f : 0.2f;
        }
    }
}
