/*
 * Creates an account from an email and password and, on success, finishes with Ok and a result
 * intent carrying the new-user flag. ProcessSignup copies both fields into SignupViewModel and
 * awaits AuthenticateOrRegister. On a null result it passes the view model's FieldErrors to
 * DisplayErrors, which fills the email and password error views. Editing a field hides its own
 * error and drops the matching FieldErrors entry, while OnSaveInstanceState and
 * OnRestoreInstanceState carry any shown error text across recreation. ToggleInternetAvailable,
 * run on each resume, disables and dims the fields and clears errors while offline; Back, the
 * support link, the show-password toggle and ProcessSignup each refuse their action with the
 * internet error when there is no network, and isLoading drops submissions while one is pending.
 */
using System;
using System.Threading;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.App;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Webkit;
using Android.Widget;

using IxsaZo.Api;
using IxsaZo.ViewModels;
using IxsaZo.Android.Support;
using IxsaZo.Support;

namespace IxsaZo.Android.Activities
{
    /// <summary>
    /// Sign-up with email and password. On success it returns Ok to SignupMethodsActivity along
    /// with the new-user flag taken from the result.
    /// </summary>
    [Activity(Label = "@string/sign_up",
        ParentActivity = typeof(Activities.SignupMethodsActivity),
        LaunchMode = global::Android.Content.PM.LaunchMode.SingleTop
    )]
    public class SignupEmailActivity : BaseActivity
    {
        /// <summary>
        /// Bundle keys that carry the shown field errors across activity recreation.
        /// </summary>
        private const string EmailErrorKey = "EmailErrorKey";
        private const string PasswordErrorKey = "PasswordErrorKey";
        /// <summary>
        /// True only while SetLoading(true) is in effect around the awaited sign-up request.
        /// </summary>
        private bool isLoading = false;

        private TextView emailErrorTextView;
        private EditText emailField;
        private TextView passwordErrorTextView;
        private EditText passwordField;
        private CheckBox showPasswordCheckBox;
        private TextView showPasswordLabel;
        private Button signupButton;
        private RelativeLayout loadingIndicator;
        private TextView supportLink;

        private SignupViewModel viewModel;

        /// <summary>
        /// Offline, Back only shows the internet error, so the screen cannot be left until a
        /// network returns.
        /// </summary>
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
            base.OnCreate(savedInstanceState, Resource.Layout.signup_email_activity);

            InitActionBar(true, false);

            emailField = FindViewById<EditText>(Resource.Id.email_edittext);
            emailErrorTextView = FindViewById<TextView>(Resource.Id.signup_email_err);
            passwordField = FindViewById<EditText>(Resource.Id.password_edittext);
            passwordErrorTextView = FindViewById<TextView>(Resource.Id.signup_password_err);
            showPasswordCheckBox = FindViewById<CheckBox>(Resource.Id.show_my_password_checkbox);
            showPasswordLabel = FindViewById<TextView>(Resource.Id.show_my_password_label);
            signupButton = FindViewById<Button>(Resource.Id.signup_button);
            loadingIndicator = FindViewById<RelativeLayout>(Resource.Id.signup_loading_indicator);
            supportLink = FindViewById<TextView>(Resource.Id.support_link);

            // Disposed in OnDestroy. Its FieldErrors map is read by DisplayErrors and trimmed by
            // FieldOnTextChanged.
            viewModel = new SignupViewModel(((Application)Application).App);

            emailErrorTextView.Visibility = ViewStates.Gone;
            passwordErrorTextView.Visibility = ViewStates.Gone;
            showPasswordCheckBox.CheckedChange += ToggleShowPassword;
            // Tapping the label flips the checkbox, which raises CheckedChange and runs
            // ToggleShowPassword just as a tap on the box does.
            showPasswordLabel.Click += (s, e) => { showPasswordCheckBox.Checked = !showPasswordCheckBox.Checked; };

            // Only the password field submits on its editor action; the email field has no such
            // handler.
            passwordField.EditorAction += ProcessSignup;
            signupButton.Click += ProcessSignup;
            // Both fields share one handler, which tells them apart by sender.
            emailField.TextChanged += FieldOnTextChanged;
            passwordField.TextChanged += FieldOnTextChanged;
            supportLink.Click += (sender, args) =>
            {
                if (!AvailableNetwork)
                {
                    ShowInternetError();
                    return;
                }

                Support.Util.Go(Route.SupportWithSubject(Resources.GetString(Resource.String.sign_up)));
            };

            InitEditTextFont(emailField, passwordField);
            // Starts with the button visible, the indicator hidden and isLoading false.
            SetLoading(false);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            viewModel.Dispose();
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Rechecked on every resume, so the controls match the network after returning to this
            // screen.
            ToggleInternetAvailable(App.ActiveNetworkType != IxsaZoApplication.NetworkType.Unavailable);
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            // Only errors with text are saved. On restore, an error view is made visible only if
            // its key holds text.
            if (!string.IsNullOrEmpty(emailErrorTextView.Text))
            {
                outState.PutString(EmailErrorKey, emailErrorTextView.Text);
            }
            // The password test also skips whitespace-only text, while the email test above saves
            // it.
            if (!string.IsNullOrWhiteSpace(passwordErrorTextView.Text))
            {
                outState.PutString(PasswordErrorKey, passwordErrorTextView.Text);
            }
        }

        protected override void OnRestoreInstanceState(Bundle savedInstanceState)
        {
            // Android calls this after OnCreate, so the error views are already bound when their
            // text is restored.
            base.OnRestoreInstanceState(savedInstanceState);

            string savedEmailError = savedInstanceState.GetString(EmailErrorKey);
            if (!string.IsNullOrEmpty(savedEmailError))
            {
                emailErrorTextView.Text = savedEmailError;
                emailErrorTextView.Visibility = ViewStates.Visible;
            }

            string savedPasswordError = savedInstanceState.GetString(PasswordErrorKey);
            if (!string.IsNullOrEmpty(savedPasswordError))
            {
                passwordErrorTextView.Text = savedPasswordError;
                passwordErrorTextView.Visibility = ViewStates.Visible;
            }
        }

        /// <summary>
        /// Only the two fields are disabled. The checkbox, button and support link stay enabled and
        /// rely on their handlers' own network checks.
        /// </summary>
        protected override void ToggleInternetAvailable(bool available)
        {
            base.ToggleInternetAvailable(available);
            emailField.Enabled = available;
            emailField.Alpha = available ? 1.0f : 0.2f;

            passwordField.Enabled = available;
            passwordField.Alpha = available ? 1.0f : 0.2f;

            showPasswordCheckBox.Alpha = available ? 1.0f : 0.2f;
            signupButton.Alpha = available ? 1.0f : 0.2f;
            supportLink.Alpha = available ? 1.0f : 0.2f;

            // Going offline clears both field errors.
            if (!available)
            {
                ClearErrors();
            }
        }

        /// <summary>
        /// Raised by CheckedChange, so the checkbox has already changed state when this runs.
        /// </summary>
        private void ToggleShowPassword(object sender, EventArgs e)
        {
            if (!AvailableNetwork)
            {
                ShowInternetError();
                return;
            }

            // Replacing the transformation method can move the cursor, so its end position is
            // saved and restored afterward.
            int cursorPosition = passwordField.SelectionEnd;
            if (showPasswordCheckBox.Checked)
            {
                passwordField.TransformationMethod = new global::Android.Text.Method.SingleLineTransformationMethod();
            }
            else
            {
                passwordField.TransformationMethod = new global::Android.Text.Method.PasswordTransformationMethod();
            }
            // For example, a cursor after the third character gives SelectionEnd 3, and
            // SetSelection(3) puts it back there under the new transformation.
            passwordField.SetSelection(cursorPosition);
        }

        /// <summary>
        /// Editing a field hides its error and removes the matching "email" or "password" entry
        /// from the view model's FieldErrors.
        /// </summary>
        private void FieldOnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (sender == emailField)
            {
                emailErrorTextView.Visibility = ViewStates.Gone;
                // Clearing the text as well as hiding the view means OnSaveInstanceState no longer
                // saves this error.
                emailErrorTextView.Text = null;
                // When FieldErrors is null, the null-conditional skips the removal.
                viewModel.FieldErrors?.Remove("email");
            }
            if (sender == passwordField)
            {
                passwordErrorTextView.Visibility = ViewStates.Gone;
                passwordErrorTextView.Text = null;
                viewModel.FieldErrors?.Remove("password");
            }
        }

        private async void ProcessSignup(object sender, EventArgs e)
        {
            // The button and the password field's editor action both route here, so a second call
            // during a pending request returns at once.
            if (isLoading)
            {
                return;
            }

            if (!AvailableNetwork)
            {
                ShowInternetError();
                return;
            }

            // Both values are sent exactly as typed, with no local empty check. Validation
            // problems come back in FieldErrors.
            viewModel.Email = emailField.Text;
            viewModel.Password = passwordField.Text;

            try
            {
                // Both error views are cleared before the request, so only errors from this
                // attempt are shown.
                ClearErrors();
                SetLoading(true);

                // The token comes from a new source that nothing here keeps, so this screen cannot
                // cancel the request. Any TaskCanceledException from the await is swallowed by the
                // empty catch.
                var result = await viewModel.AuthenticateOrRegister(new CancellationTokenSource().Token);
                // A null result means sign-up failed, and the field errors are shown instead.
                if (result != null)
                {
                    FlurryHelper.SignupCompleteEvent.LogEvent(FlurryHelper.Platforms.Email);

                    Support.Util.CloseKeyboard(this.passwordField);

                    // This intent only carries result data for SetResult. It is never started, so
                    // its SignupMethodsActivity target launches nothing.
                    Intent intent = new Intent(this, typeof(SignupMethodsActivity));
                    // Item2 of the result is passed back as the new-user flag under
                    // "TourFragmentActivity.NewUser".
                    intent.PutExtra("TourFragmentActivity.NewUser", result.Item2);
                    this.SetResult(Result.Ok, intent);
                    this.Finish();
                }
                else
                {
                    DisplayErrors(viewModel.FieldErrors);
                }
            }
            catch (System.Threading.Tasks.TaskCanceledException) { }
            finally
            {
                // Runs on success, failure and cancellation alike, so isLoading is always reset
                // and the button reappears.
                SetLoading(false);
            }
        }

        private void ClearErrors()
        {
            // The chained assignments set both views to empty text and Gone.
            emailErrorTextView.Text = passwordErrorTextView.Text = string.Empty;
            emailErrorTextView.Visibility = passwordErrorTextView.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Routes "email" and "password" messages to their own views and ignores any other keys. A
        /// blank message leaves its view hidden.
        /// </summary>
        private void DisplayErrors(System.Collections.Generic.Dictionary<string, string> errors)
        {
            string combinedEmailAndUsernameError = string.Empty;
            string combinedPasswordError = string.Empty;

            // Expects a non-null map, because foreach over null throws.
            foreach (var pair in errors)
            {
                // Keys match case-sensitively, so only the exact strings email and password are
                // shown.
                switch (pair.Key)
                {
                    case "email":
                        if (combinedEmailAndUsernameError != string.Empty)
                        {
                            combinedEmailAndUsernameError += "\n";
                        }

                        combinedEmailAndUsernameError += pair.Value;
                        break;

                    case "password":
                        if (combinedPasswordError != string.Empty)
                        {
                            combinedPasswordError += "\n";
                        }

                        combinedPasswordError += pair.Value;
                        break;
                }
            }

            if (!string.IsNullOrWhiteSpace(combinedEmailAndUsernameError))
            {
                emailErrorTextView.Text = combinedEmailAndUsernameError;
                emailErrorTextView.Visibility = ViewStates.Visible;
            }

            if (!string.IsNullOrWhiteSpace(combinedPasswordError))
            {
                passwordErrorTextView.Text = combinedPasswordError;
                passwordErrorTextView.Visibility = ViewStates.Visible;
            }
        }

        /// <summary>
        /// The button and the indicator swap, so SetLoading leaves exactly one of them visible at a
        /// time.
        /// </summary>
        private void SetLoading(bool loading)
        {
            isLoading = loading;
            signupButton.Visibility = (loading ? ViewStates.Gone : ViewStates.Visible);
            loadingIndicator.Visibility = loading ? ViewStates.Visible : ViewStates.Gone;
        }
    }
}
