/*
 * Lets the user request a password reset email. Extras can prefill the address and can supply a
 * value for the reset instructions. The keyboard action on the email field and the reset button
 * both run SendReset, which checks the field, passes the text to RequestResetPasswordViewModel
 * and, on success, starts the confirmation screen for a result. When that screen returns,
 * OnActivityResult reports Ok and finishes, so both screens close one after the other. Network
 * availability gates every action, and ToggleInternetAvailable enables or dims the form to match.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V7.App;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using IxsaZo.ViewModels;
using IxsaZo.Support;
using IxsaZo.Android.Support;

namespace IxsaZo.Android.Activities
{
    [Activity(Label = "@string/reset_password", ParentActivity = typeof(LoginActivity))]
    public class RequestResetPasswordActivity : BaseActivity
    {
        /// <summary>
        /// The extra's string is formatted into the reset instructions; if the extra is absent, the
        /// layout's instructions are left unchanged.
        /// </summary>
        public const string ForSocialLoginExtraKey = "RequestResetPasswordActivity.ForSocialLogin";

        /// <summary>
        /// Request code used to start the confirmation screen; OnActivityResult never checks it.
        /// </summary>
        public const int ResetPasswordResultcode = 1;

        private TextView resetPasswordInstructionsLabel;
        private EditText emailField;
        private TextView emailErrorTextView;
        private Button resetPassButton;
        private RelativeLayout loadingIndicator;
        private TextView supportLink;

        /// <summary>
        /// True while a request is running; SendReset returns early while it is set, so the Enter
        /// key and the button cannot start a second request.
        /// </summary>
        private bool isLoading = false;
        private RequestResetPasswordViewModel viewModel;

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
            base.OnCreate(savedInstanceState, Resource.Layout.request_reset_password_activity);

            string email = Intent.GetStringExtra("email");

            InitActionBar(true, false);

            resetPasswordInstructionsLabel = FindViewById<TextView>(Resource.Id.reset_password_instructions_label);
            emailField = FindViewById<EditText>(Resource.Id.email_edittext);
            emailErrorTextView = FindViewById<TextView>(Resource.Id.email_err);
            resetPassButton = FindViewById<Button>(Resource.Id.reset_pass_button);
            loadingIndicator = FindViewById<RelativeLayout>(Resource.Id.loading_indicator);
            supportLink = FindViewById<TextView>(Resource.Id.support_link);

            if (Intent.HasExtra(ForSocialLoginExtraKey))
            {
                resetPasswordInstructionsLabel.Text = Resources.GetString(Resource.String.reset_password_email_instructions, Intent.GetStringExtra(ForSocialLoginExtraKey));
            }

            viewModel = new RequestResetPasswordViewModel(((Application)Application).App);

            InitEditTextFont(emailField);
            ClearError();
            SetLoading(false);

            // Only a non-blank extra fills the field; null, "" or "   " leave it as the layout has
            // it.
            if (email != null && email.Trim() != string.Empty)
            {
                emailField.Text = email;
            }

            // Both events share one handler, so the same checks and isLoading guard apply to each.
            emailField.EditorAction += SendReset;
            resetPassButton.Click += SendReset;
            supportLink.Click += (sender, args) =>
            {
                if (!AvailableNetwork)
                {
                    ShowInternetError();
                    return;
                }

                Support.Util.Go(Route.SupportWithSubject(Resources.GetString(Resource.String.reset_password)));
            };

            FlurryHelper.OpenScreenEvent.LogEvent(FlurryHelper.IntroScreens.ResetPassword);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            viewModel.Dispose();
        }

        /// <summary>
        /// Runs when the confirmation screen closes, whatever the request or result code, and ends
        /// this screen with Ok for whoever started it.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            Support.Util.CloseKeyboard(emailField);
            base.OnActivityResult(requestCode, resultCode, data);
            SetResult(Result.Ok);
            Finish();
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Checks the network again on every resume, since it may have changed while the screen
            // was hidden.
            ToggleInternetAvailable(App.ActiveNetworkType != IxsaZoApplication.NetworkType.Unavailable);
        }

        protected override void ToggleInternetAvailable(bool available)
        {
            base.ToggleInternetAvailable(available);
            // Offline, the keyboard is hidden and the field is disabled, so no address can be
            // typed.
            Window.SetSoftInputMode(available ? SoftInput.StateVisible : SoftInput.StateHidden);
            emailField.Enabled = available;
            emailField.Alpha = available ? 1.0f : 0.2f;
            resetPassButton.Alpha = available ? 1.0f : 0.2f;
            supportLink.Alpha = available ? 1.0f : 0.2f;
        }

        private async void SendReset(object sender, EventArgs e)
        {
            if (isLoading)
            {
                return;
            }

            if (!AvailableNetwork)
            {
                ShowInternetError();
                return;
            }

            ClearError();

            // Blank input such as "  " trims to length 0 and shows the prompt; otherwise the view
            // model receives the untrimmed text.
            if (emailField.Text.Trim().Length == 0)
            {
                ShowError(Resources.GetString(Resource.String.enter_email_address));
                return;
            }

            viewModel.Email = emailField.Text;

            try
            {
                SetLoading(true);
                // The token comes from ManualCts in the base class; a cancellation surfaces as
                // TaskCanceledException, which is swallowed without showing an error.
                bool success = await viewModel.RequestResetPassword(ManualCts.Token);

                if (success)
                {
                    Intent intent = new Intent(this, typeof(RequestResetPasswordConfirmationActivity));
                    StartActivityForResult(intent, ResetPasswordResultcode);
                }
                else
                {
                    ShowError(viewModel.ErrorMessage);
                }
            }
            catch (System.Threading.Tasks.TaskCanceledException) { }
            finally
            {
                // Runs after success, failure and cancellation alike, so the button always
                // reappears and isLoading is cleared.
                SetLoading(false);
            }
        }

        private void ShowError(string message)
        {
            emailErrorTextView.Text = message;
            emailErrorTextView.Visibility = ViewStates.Visible;
        }

        private void ClearError()
        {
            emailErrorTextView.Text = string.Empty;
            emailErrorTextView.Visibility = ViewStates.Gone;
        }

        private void SetLoading(bool loading)
        {
            isLoading = loading;
            resetPassButton.Visibility = (loading ? ViewStates.Gone : ViewStates.Visible);
            loadingIndicator.Visibility = loading ? ViewStates.Visible : ViewStates.Gone;
        }
    }
}
