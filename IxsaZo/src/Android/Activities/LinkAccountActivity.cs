/*
 * Links a social sign-in to an existing account once the user enters that account's password. The
 * email, token, provider and display name arrive as intent extras and go, with the typed password,
 * into the view model, whose link call returns a session that is stored on the app. On success
 * MainActivity is started; on failure the view model's error message is shown under the password
 * field. The layout overload of the base OnCreate has to run first, because it sets up the banner,
 * the network handlers and ManualCts that this screen's offline checks and cancellation rely on.
 */
using System;
using IxsaZo.Android.ViewModels;
using IxsaZo.Logging;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using IxsaZo.Android.Fragments;
using IxsaZo.ViewModels;
using Android.Widget;
using System.Threading.Tasks;
using Android.Support.V4.Widget;
using Android.Text;

namespace IxsaZo.Android.Activities
{
    [Activity(Label = "@string/link_account", ParentActivity = typeof(SignupMethodsActivity))]
    public class LinkAccountActivity : BaseActivity
    {
        /// <summary>
        /// Keys read in OnCreate; ExtraEmail is also used as the key when the email is passed on to
        /// RequestResetPasswordActivity.
        /// </summary>
        public const string ExtraEmail = "email";
        public const string ExtraUserToken = "userToken";
        public const string ExtraIdentityProvider = "identityProvider";
        public const string ExtraDisplayName = "displayName";

        private string email;
        private string userToken;
        private string identityProvider;
        private string displayName;
        /// <summary>
        /// True from SetLoading(true) until SetLoading(false) in the finally block; LinkAccounts
        /// reads it to drop repeated taps.
        /// </summary>
        private bool isLoading;
        private readonly Logger logger = LogManager.GetLogger("LinkAccountActivity");

        private TextView linkAccountExplanation;
        private TextView emailLabel;
        private EditText passwordField;
        private TextView passwordErrorTextView;
        private Button linkButton;
        private RelativeLayout loadingIndicator;
        private TextView forgotPasswordLink;

        public override void OnBackPressed()
        {
            // While offline, back navigation is blocked and the banner shakes instead.
            if (!AvailableNetwork)
            {
                ShowInternetError();
                return;
            }
            base.OnBackPressed();
        }

        SocialLinkingViewModel viewModel;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // The layout overload sets AndroidApp and App and subscribes the handlers that base
            // OnDestroy removes; InitActionBar needs the content view that it sets.
            OnCreate(savedInstanceState, Resource.Layout.activity_link_account);
            InitActionBar();

            linkAccountExplanation = FindViewById<TextView>(Resource.Id.linkAccountExplanation);
            emailLabel = FindViewById<TextView>(Resource.Id.emailLabel);
            passwordField = FindViewById<EditText>(Resource.Id.passwordField);
            passwordErrorTextView = FindViewById<TextView>(Resource.Id.passwordErrorTextView);
            linkButton = FindViewById<Button>(Resource.Id.linkButton);
            loadingIndicator = FindViewById<RelativeLayout>(Resource.Id.loadingProgressBar);
            forgotPasswordLink = FindViewById<TextView>(Resource.Id.forgotPasswordLink);

            // Must come after the FindViewById calls, since SetLoading touches both the button and
            // the indicator.
            SetLoading(false);

            // An extra missing from the intent comes back as null and is passed on to the view
            // model as is.
            email = Intent.GetStringExtra(ExtraEmail);
            userToken = Intent.GetStringExtra(ExtraUserToken);
            identityProvider = Intent.GetStringExtra(ExtraIdentityProvider);
            displayName = Intent.GetStringExtra(ExtraDisplayName);

            InitEditTextFont(passwordField);

            // Expects linkAccountExplained to take the provider name as its one format argument.
            linkAccountExplanation.Text = Resources.GetString(Resource.String.linkAccountExplained, identityProvider);
            
            emailLabel.Text = email;
           
            passwordErrorTextView.Visibility = ViewStates.Gone;

            // Both the keyboard action and the button go to one handler, so the isLoading and
            // network checks cover both.
            passwordField.EditorAction += LinkAccounts;
            linkButton.Click += LinkAccounts;

            forgotPasswordLink.Click += (sender, e) =>
            {
                if (!AvailableNetwork)
                {
                    ShowInternetError();
                    return;
                }

                var intent = new Intent(this, typeof(RequestResetPasswordActivity));
                intent.PutExtra(ExtraEmail, email);
                // Request code 1 marks the return from password reset in OnActivityResult.
                StartActivityForResult(intent, 1);
            };

            passwordField.RequestFocus();

            // Create our view model.
            viewModel = new SocialLinkingViewModel(((Application)Application).App);
        }

        protected override void OnDestroy()
        {
            // The base call cancels ManualCts before the view model is disposed.
            base.OnDestroy();
            viewModel.Dispose();
        }

        protected override void OnActivityResult(int requestCode, [global::Android.Runtime.GeneratedEnum] Result resultCode, Intent data)
        {
            // Only logs; the result still reaches the base, which exits the app when the result
            // code is ExitCode.
            if (requestCode == 1)
            {
                logger.Info("Returned from resetting password");
            }

            base.OnActivityResult(requestCode, resultCode, data);
        }

        protected override void ToggleInternetAvailable(bool available)
        {
            // The base updates AvailableNetwork and the banner only when the value changes, but
            // the styling below is applied on every call.
            base.ToggleInternetAvailable(available);

            passwordField.Enabled = available;
            // Controls are dimmed to 20% opacity while offline; the button stays enabled and its
            // tap is caught by the network check in LinkAccounts.
            passwordField.Alpha = available ? 1f : 0.2f;
            linkButton.Alpha = available ? 1f : 0.2f;
            forgotPasswordLink.Alpha = available ? 1f : 0.2f;
            // Going offline also clears any earlier password error.
            if (!available)
            {
                passwordErrorTextView.Text = string.Empty;
                passwordErrorTextView.Visibility = ViewStates.Gone;
            }
        }

        private async void LinkAccounts(object sender, EventArgs e)
        {
            // Guards against a second request while one is running, from either the button or the
            // keyboard action.
            if (isLoading)
            {
                return;
            }
            
            if (!AvailableNetwork)
            {
                ShowInternetError();
                return;
            }

            // Any earlier error is cleared before a new attempt.
            passwordErrorTextView.Text = string.Empty;
            passwordErrorTextView.Visibility = ViewStates.Gone;

            // A password of only spaces counts as empty; the untrimmed text is what gets sent.
            if (passwordField.Text.Trim() == string.Empty)
            {
                passwordErrorTextView.Text = Resources.GetString(Resource.String.blankPassword);
                passwordErrorTextView.Visibility = ViewStates.Visible;
                return;
            }

            // The email is set both on the view model and inside the social identity.
            viewModel.Email = email;
            viewModel.Password = passwordField.Text;
            viewModel.Identity = new Api.IxsaZoAPI.SocialIdentity()
            {
                Email = email,
                IdentityProvider = identityProvider,
                UserToken = userToken,
                DisplayName = displayName,
            };

            try
            {
                // Set inside the try so the finally block always restores the button, whatever the
                // outcome.
                SetLoading(true);
                var androidApplication = (Application)Application;
                var app = androidApplication.App;

                // ManualCts is cancelled in OnDestroy, ending here in the TaskCanceledException
                // branch, which is ignored on purpose.
                var session = await viewModel.LinkSocialAccount(ManualCts.Token);

                // Stored even when null, so a failed link also clears any earlier session.
                app.MemberSession = session;

                if (session == null)
                {
                    // Shows the view model's message; it is expected to hold the reason the link
                    // failed.
                    passwordErrorTextView.Text = viewModel.ErrorMessage;
                    passwordErrorTextView.Visibility = ViewStates.Visible;
                }
                else {
                    // Opens MainActivity without finishing this activity.
                    StartActivity(typeof(MainActivity));
                }
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception ex)
            {
                // Other failures are only logged; the user sees no error text, and the button
                // returns through the finally block.
                logger.ErrorException("Error when trying to authenticateOrRegister", ex);
            }
            finally
            {
                // Runs on every path so the button always comes back after a request.
                SetLoading(false);
            }
        }

        /// <summary>
        /// The button and the indicator swap visibility, so exactly one of them is shown at a time.
        /// </summary>
        private void SetLoading(bool loading)
        {
            isLoading = loading;
            linkButton.Visibility = isLoading ? ViewStates.Gone : ViewStates.Visible;
            loadingIndicator.Visibility = isLoading ? ViewStates.Visible : ViewStates.Gone;
        }
    }
}
