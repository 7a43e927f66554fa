/*
 * Runs the login screen, which signs users in either by email and password through LoginViewModel
 * or by a social provider through the inherited SocialAuth. OnCreate binds the views, wires the
 * handlers, and may resume a cached social sign-in or open password reset right away. Both login
 * paths share the IsLoading flag through SetLoading, which blocks a second start while one is
 * running. Errors appear either in a general banner that replaces the prompt or in per-field
 * labels that clear as soon as that field is edited. These texts survive activity recreation
 * through the saved-state Bundle. Network availability gates input, back navigation and password
 * reset.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using Android.Support.V7.App;
using System.Threading;
using Android.Support.V4.Widget;
using Rivets;
using IxsaZo.Android.Support;
using IxsaZo.Support;
using IxsaZo.ViewModels;
using IxsaZo.Api;
using static IxsaZo.Android.Application;
using Akavache;

namespace IxsaZo.Android.Activities
{
    [Activity (Label = "@string/log_in", ParentActivity = typeof(TourFragmentActivity))]
    public class LoginActivity : AuthMethodsActivity
    {
        #region Fields

        /// <summary>
        /// Bundle keys that carry the three error texts from OnSaveInstanceState to
        /// OnRestoreInstanceState.
        /// </summary>
        const string ErrorKey = "ErrorKey";
        const string EmailErrorKey = "EmailErrorKey";
        const string PasswordErrorKey = "PasswordErrorKey";

        ScrollView mainScrollView;

        TextView loginPrompt;
        TextView errorMessageTextView;

        EditText emailField;
        TextView emailErrorTextView;

        EditText passwordField;
        TextView passwordErrorTextView;

        Button loginButton;
        RelativeLayout loadingIndicator;
        TextView forgotPassword;
        TextView loginWithSocialNetwork;

        LoginViewModel viewModel;

        #endregion

        #region Auth

        /// <summary>
        /// False only for the Amazon store build; it hides the social login link and makes
        /// CreateAuthMethods return no providers.
        /// </summary>
        bool GoogleAuthEnabled
        { 
            get
            {
                return (AndroidApp.AppStore != IxsaZo.Android.Application.AppStores.Amazon);
            }
        }

        /// <summary>
        /// Being async void, any exception must be handled here. A cancellation is swallowed
        /// silently, and any other failure shows its message, plus a toast with the inner
        /// exception's message. Passing true to SetLoading sets IsLoading but leaves the login
        /// button and spinner as they are.
        /// </summary>
        public override async void StartAuth(AuthMethod method)
        {
            if (IsLoading) { return; }

            SetLoading(true, true);
            ClearError ();

            LogAuthEvent(method);

            try
            {
                await SocialAuth(method);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception exc)
            {
                // DisplayError shows nothing while offline, so the error is lost in that case,
                // though the toast still appears.
                DisplayError (exc.Message);
                if (exc.InnerException != null)
                {
                    Toast.MakeText (this, exc.InnerException.Message, ToastLength.Long).Show ();
                }
            }

            SetLoading(false, true);
        }

        #endregion

        #region Activity Lifecycle and State

        /// <summary>
        /// Blocks back navigation while offline and shows the internet error instead.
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
            // The base overload sets the layout and title, so it must run before any FindViewById
            // call below.
            OnCreate(savedInstanceState, Resource.Layout.activity_login, Resources.GetString(Resource.String.log_in));
            InitActionBar();

            mainScrollView = FindViewById<ScrollView> (Resource.Id.mainScrollView);

            loginPrompt = FindViewById<TextView> (Resource.Id.loginPrompt);
            errorMessageTextView = FindViewById<TextView> (Resource.Id.errorMessage);

            emailField = FindViewById<EditText> (Resource.Id.loginEmail);
            emailErrorTextView = FindViewById<TextView> (Resource.Id.loginEmailError);

            passwordField = FindViewById<EditText> (Resource.Id.loginPassword);
            passwordErrorTextView = FindViewById<TextView> (Resource.Id.loginPasswordError);

            loginButton = FindViewById<Button> (Resource.Id.login);
            loadingIndicator = FindViewById<RelativeLayout>(Resource.Id.login_progress_container);

            forgotPassword = FindViewById<TextView> (Resource.Id.forgotPasswordLink);

            loginWithSocialNetwork = FindViewById<TextView> (Resource.Id.loginSocial);
            loginWithSocialNetwork.Visibility = GoogleAuthEnabled ? ViewStates.Visible : ViewStates.Gone;

            viewModel = new LoginViewModel(App);

            InitEditTextFont(emailField, passwordField);
            // Resets IsLoading and shows the button rather than the spinner as the starting state.
            SetLoading (false);

            ClearFieldErrors ();
            ClearError ();

            // Pressing the keyboard action key on the password field submits exactly as the button
            // does.
            passwordField.EditorAction += ProcessLogin;
            loginButton.Click += ProcessLogin;
            forgotPassword.Click += StartForgotPasswordActivity;
            emailField.TextChanged += FieldOnTextChanged;
            passwordField.TextChanged += FieldOnTextChanged;

            // If a social sign-in is recorded as in progress, it is restarted using the stored
            // value cast back to AuthMethod.
            if (CachedAuthInProgress.HasValue)
            {
                StartAuth((AuthMethod)CachedAuthInProgress.Value);
            }

            // Any value for this extra, even an empty one, opens the reset screen at once.
            if (Intent.GetStringExtra("requestreset") != null)
            {
                StartForgotPasswordActivity(null, null);
            }

            FlurryHelper.OpenScreenEvent.LogEvent(FlurryHelper.IntroScreens.LogIn);
        }

        /// <summary>
        /// On Amazon the list is empty; otherwise Google comes first, then Facebook.
        /// </summary>
        protected override List<AuthMethod> CreateAuthMethods()
        {
            var methods = new List<AuthMethod>();

            if (!GoogleAuthEnabled) { return methods; }

            methods.Add(AuthMethod.GooglePlus);
            methods.Add(AuthMethod.Facebook);

            return methods;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // The base teardown runs first, then the view model is disposed; it is created in
            // OnCreate, so this relies on OnCreate having run.
            viewModel.Dispose();
        }

        protected override void OnResume()
        {
            base.OnResume();

            // Re-evaluates connectivity on each resume, so the inputs reflect a network change
            // that happened while the activity was paused.
            ToggleInternetAvailable(App.ActiveNetworkType != IxsaZoApplication.NetworkType.Unavailable);
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            // Only non-empty texts are stored. The password error is also skipped when it is
            // whitespace only, because that check uses IsNullOrWhiteSpace.
            if (!string.IsNullOrEmpty (errorMessageTextView.Text))
            {
                outState.PutString (ErrorKey, errorMessageTextView.Text);
            }

            if (!string.IsNullOrEmpty (emailErrorTextView.Text))
            {
                outState.PutString (EmailErrorKey, emailErrorTextView.Text);
            }

            if (!string.IsNullOrWhiteSpace (passwordErrorTextView.Text))
            {
                outState.PutString (PasswordErrorKey, passwordErrorTextView.Text);
            }
        }

        protected override void OnRestoreInstanceState(Bundle savedInstanceState) {
            base.OnRestoreInstanceState(savedInstanceState);

            // GetString returns null for a key that was never stored. The general error goes
            // through DisplayError, so it is restored only when the network is available.
            string generalError = savedInstanceState.GetString(ErrorKey);
            if (!string.IsNullOrEmpty (generalError))
            {
                DisplayError (generalError);
            }

            string emailError = savedInstanceState.GetString(EmailErrorKey);
            if (!string.IsNullOrEmpty (emailError)) {
                emailErrorTextView.Text = emailError;
                emailErrorTextView.Visibility = ViewStates.Visible;
            }

            string passwordError = savedInstanceState.GetString(PasswordErrorKey);
            if (!string.IsNullOrEmpty (passwordError)) {
                passwordErrorTextView.Text = passwordError;
                passwordErrorTextView.Visibility = ViewStates.Visible;
            }
        }

        protected override void ToggleInternetAvailable(bool available)
        {
            base.ToggleInternetAvailable(available);

            emailField.Enabled = available;
            // Fields are disabled and dimmed to 20% opacity. The login button and the
            // forgot-password link are only dimmed, so their handlers check AvailableNetwork
            // themselves.
            emailField.Alpha = available ? 1.0f : 0.2f;

            passwordField.Enabled = available;
            passwordField.Alpha = available ? 1.0f : 0.2f;


            EnableAuthMethods(available);

            loginButton.Alpha = available ? 1.0f : 0.2f;
            forgotPassword.Alpha = available ? 1.0f : 0.2f;

            // Going offline also removes any general error and brings back the prompt.
            if (!available)
            {
                ClearError ();
            }
        }

        #endregion

        #region Privates

        /// <summary>
        /// Editing a field hides its error label. It also drops that key from the view model's
        /// FieldErrors, if that map exists, so a stale error is not shown again.
        /// </summary>
        void FieldOnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (sender == emailField)
            {
                emailErrorTextView.Visibility = ViewStates.Gone;
                emailErrorTextView.Text = null;
                viewModel.FieldErrors?.Remove("email");
            }

            if (sender == passwordField)
            {
                passwordErrorTextView.Visibility = ViewStates.Gone;
                passwordErrorTextView.Text = null;
                viewModel.FieldErrors?.Remove("password");
            }
        }

        /// <summary>
        /// IsLoading is set before the network check. If the device is offline, loading is reset at
        /// once and no request is made.
        /// </summary>
        async void ProcessLogin(object sender, EventArgs e)
        {
            if (IsLoading) { return; }

            SetLoading(true);

            if (!AvailableNetwork)
            {
                ShowInternetError();

                SetLoading(false);
                return;
            }

            LogAuthEvent(AuthMethod.Email);

            viewModel.Email = emailField.Text;
            viewModel.Password = passwordField.Text;

            try
            {
                ClearFieldErrors ();
                ClearError();

                // The token comes from a local source that is not kept anywhere, so nothing in
                // this class can cancel the request.
                var token = await viewModel.Authenticate(new CancellationTokenSource().Token);
                // Outcomes are checked in order: a token means success, then field errors, then
                // the general error message.
                if (token != null)
                {
                    FlurryHelper.LoginCompleteEvent.LogEvent(FlurryHelper.Platforms.Email);

                    // ok
                    passwordField.CloseKeyboard();

                    // Returns a result to the calling activity and closes this one.
                    var i = new Intent (this, typeof(TourFragmentActivity));
                    SetResult (Result.Ok, i);
                    Finish ();
                }
                else if (viewModel.FieldErrors != null)
                {
                    DisplayFieldErrors (viewModel.FieldErrors);
                }
                else
                {
                    DisplayError (viewModel.ErrorMessage);
                }
            }
            catch (TaskCanceledException)
            {
            }
            finally
            {
                // Runs on every path, including after Finish and after a swallowed cancellation.
                SetLoading(false);
            }
        }

        void StartForgotPasswordActivity(object sender, EventArgs e)
        {
            if (!AvailableNetwork)
            {
                ShowInternetError();
                return;
            }

            var i = new Intent (this, typeof (RequestResetPasswordActivity));
            // The check ignores surrounding spaces, but the untrimmed text is what gets passed as
            // the email extra.
            if (emailField.Text.Trim() != string.Empty)
            {
                i.PutExtra("email", emailField.Text);
            }
            // Request code 1 identifies the reset screen's result.
            this.StartActivityForResult (i, 1);
        }

        void ClearFieldErrors()
        {
            emailErrorTextView.Text = passwordErrorTextView.Text = string.Empty;
            emailErrorTextView.Visibility = passwordErrorTextView.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Messages are grouped by key, and several messages for one field would be joined with
        /// newlines. Keys other than "email" and "password" are ignored, and a field's label is
        /// shown only if its text is not blank.
        /// </summary>
        void DisplayFieldErrors(Dictionary<string, string> errors)
        {
            var emailErrorMessage = string.Empty;
            var passwordErrorMessage = string.Empty;

            foreach (var item in errors)
            {
                switch (item.Key)
                {
                    case "email":
                        if (emailErrorMessage != string.Empty)
                        {
                            emailErrorMessage += "\n";
                        }
                        emailErrorMessage += item.Value;
                        break;
                    case "password":
                        if (passwordErrorMessage != string.Empty)
                        {
                            passwordErrorMessage += "\n";
                        }
                        passwordErrorMessage += item.Value;
                        break;
                }
            }

            if (!string.IsNullOrWhiteSpace (emailErrorMessage))
            {
                emailErrorTextView.Text = emailErrorMessage;
                emailErrorTextView.Visibility = ViewStates.Visible;
            }

            if (!string.IsNullOrWhiteSpace (passwordErrorMessage))
            {
                passwordErrorTextView.Text = passwordErrorMessage;
                passwordErrorTextView.Visibility = ViewStates.Visible;
            }
        }

        /// <summary>
        /// Hides the banner and shows the prompt again, the reverse of DisplayError.
        /// </summary>
        void ClearError()
        {
            errorMessageTextView.Text = string.Empty;
            errorMessageTextView.Visibility = ViewStates.Gone;
            loginPrompt.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// Does nothing while offline. Otherwise it scrolls to the top so the banner near the top
        /// of the layout is in view.
        /// </summary>
        void DisplayError(string message)
        {
            if (!AvailableNetwork) { return; }

            mainScrollView.SmoothScrollTo(0, 0);

            errorMessageTextView.Text = message;
            loginPrompt.Visibility = ViewStates.Gone;
            errorMessageTextView.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// For social logins only the flag changes. The email path also swaps the login button for
        /// the progress container.
        /// </summary>
        void SetLoading(bool isLoading, bool socialLogin = false)
        {
            IsLoading = isLoading;

            if (!socialLogin)
            {
                loginButton.Visibility = isLoading ? ViewStates.Gone : ViewStates.Visible;
                loadingIndicator.Visibility = isLoading ? ViewStates.Visible : ViewStates.Gone;
            }
        }

        #endregion

        #region Utility

        /// <summary>
        /// Maps the auth method to an analytics platform value and records a login attempt.
        /// </summary>
        void LogAuthEvent(AuthMethod method)
        {
            FlurryHelper.LoginEvent.LogEvent(AndroidFlurryHelper.GetAuthPlatform(method));
        }

        #endregion
    }
}
