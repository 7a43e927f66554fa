/*
 * Builds a screen of authentication buttons and runs social login for subclasses; each subclass
 * picks the methods and starts each one. OnCreate(bundle, layout, action) wraps each method's
 * button in an AuthOptionWrapper and wires its click. For a non-email method with social auth
 * unavailable, the click opens a setup dialog. With conditions not accepted, it opens a terms
 * dialog; otherwise it shows a spinner and calls StartAuth. SocialAuth records the method in
 * CachedAuthInProgress so OnSaveInstanceState can keep it across recreation, then logs analytics
 * and finishes with a result intent. Its finally step clears IsLoading and every spinner however
 * the login ends.
 */
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.App;
using IxsaZo.Android.Support;
using IxsaZo.Api;
using IxsaZo.Logging;
using IxsaZo.Support;
using IxsaZo.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Support.V4.Widget;
using Android.Views.InputMethods;

namespace IxsaZo.Android.Activities
{
    /// <summary>
    /// Subclasses must call the three-argument OnCreate before StopLoadingIndicators or
    /// EnableAuthMethods, because authOptions is only created there.
    /// </summary>
    public abstract class AuthMethodsActivity : BaseActivity
    {
        protected const string UserSignupEvent = "User Signup";
        /// <summary>
        /// Bundle key for the in-progress method, stored as the AuthMethod cast to int; on restore
        /// a value of -1 means nothing was saved.
        /// </summary>
        private const string CachedAuthInProgressKey = "AuthMethodsActivity.AuthInProgress";

        private readonly Logger logger = LogManager.GetLogger(nameof(AuthMethodsActivity));

        private SocialAuthHelper socialAuthHelper;
        private List<AuthOptionWrapper> authOptions;

        /// <summary>
        /// Maps a method to its display-name string resource; any method not listed gives 0.
        /// </summary>
        public static int GetLabel(AuthMethod method)
        {
            switch (method)
            {
                case AuthMethod.GooglePlus:
                    return Resource.String.label_google;
                case AuthMethod.Facebook:
                    return Resource.String.label_facebook;
                case AuthMethod.Email:
                    return Resource.String.label_email;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Lower-cased enum name sent as the analytics registration method, for example
        /// AuthMethod.GooglePlus gives "googleplus".
        /// </summary>
        public static string MethodToString(AuthMethod method)
        {
            return method.ToString().ToLower();
        }

        /// <summary>
        /// Int value of the method being authenticated through the social helper, or null when
        /// none; set and cleared by SocialAuth and restored from the saved bundle in OnCreate.
        /// </summary>
        protected int? CachedAuthInProgress { get; private set; }

        protected bool IsLoading { get; set; }

        /// <summary>
        /// Subclasses override this to put a terms check in front of every enabled auth button; the
        /// default lets clicks go straight to StartAuth.
        /// </summary>
        protected virtual bool AcceptedConditions { get; } = true;

        /// <summary>
        /// The two-argument OnCreate runs first with the layout id; the wrappers built next look up
        /// their views in the activity, so every id they use must exist in that layout.
        /// </summary>
        protected void OnCreate(Bundle savedInstanceState, int layoutResourceId, string action)
        {
            OnCreate(savedInstanceState, layoutResourceId);

            var methods = CreateAuthMethods();

            IsLoading = false;

            socialAuthHelper = SocialAuthHelper.Create(this);

            authOptions = new List<AuthOptionWrapper>();

            foreach (AuthMethod authMethod in methods)
            {
                AuthOptionWrapper authOption = AuthOptionWrapper.CreateForMethod(this, authMethod, action);


                // When social auth is unavailable, Google and Facebook buttons open setup
                // instructions instead of authenticating, while the email button keeps the normal
                // path.
                if (!SocialAuthHelper.IsAvailable(this) && authOption.AuthMethod != AuthMethod.Email)
                {
                    authOption.Button.Click += (s, e) =>
                        ShowMissingSocialAuthInstructions(Resources.GetString(GetLabel(authMethod)));
                }
                else
                {
                    var method = authMethod;
                    authOption.Button.Click += (sender, args) =>
                    {
                        // Read on every click rather than once, so a subclass whose
                        // AcceptedConditions changes after OnCreate is checked against its current
                        // value.
                        if (!AcceptedConditions)
                        {
                            var dialog = KeyPassthroughAlertDialog.Create(this);
                            dialog.SetMessage(Resources.GetString(Resource.String.message_tos_required_1));
                            // The positive button's handler is empty, so pressing it only closes
                            // the dialog and no auth starts.
                            dialog.SetButton((int)DialogButtonType.Positive,
                                Resources.GetString(Resource.String.label_ok),
                                (s, a) => { });
                            dialog.Show();
                        }

                        else
                        {
                            // The spinner is shown before StartAuth; it is hidden again by
                            // StopLoadingIndicators, which SocialAuth calls in its finally block.
                            authOption.ProgressBarVisible = true;
                            StartAuth(method);
                        }
                    };
                }

                authOptions.Add(authOption);
            }

            // When email is the only option, its container's top margin is set to 0 and the
            // parameters are assigned back so the layout applies the change.
            if (authOptions.Count == 1 && authOptions.First().AuthMethod == AuthMethod.Email)
            {
                var layout = authOptions.First().ButtonContainer;
                if (layout.LayoutParameters is LinearLayout.LayoutParams lp)
                {
                    lp.TopMargin = 0;
                    layout.LayoutParameters = lp;
                }
            }

            // GetInt returns -1 when the key is absent, which happens when no social auth was
            // running at save time; a null bundle gives null directly. For example, a Facebook
            // login interrupted by recreation restores (int)AuthMethod.Facebook.
            CachedAuthInProgress = savedInstanceState?.GetInt(CachedAuthInProgressKey, -1);
            if (CachedAuthInProgress == -1)
            {
                CachedAuthInProgress = null;
            }
        }

        protected abstract List<AuthMethod> CreateAuthMethods();

        /// <summary>
        /// Every result goes to the social helper after the base handling; the null check covers a
        /// result that arrives before OnCreate has created the helper.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            socialAuthHelper?.OnActivityResult(requestCode, resultCode, data);
        }

        public abstract void StartAuth(AuthMethod method);

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            // Only a running social auth is saved; otherwise the key stays absent and OnCreate
            // restores null.
            if (CachedAuthInProgress == null)
            {
                return;
            }

            outState.PutInt(CachedAuthInProgressKey, (int)CachedAuthInProgress);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        protected void StopLoadingIndicators()
        {
            foreach (var authOption in authOptions)
            {
                authOption.ProgressBarVisible = false;
            }
        }

        /// <summary>
        /// Disabled buttons are dimmed to alpha 0.2, the same value ProgressBarVisible uses, so a
        /// disabled button and one showing a spinner look alike.
        /// </summary>
        protected void EnableAuthMethods(bool enable)
        {
            foreach (AuthOptionWrapper authOption in authOptions)
            {
                authOption.Button.Enabled = enable;
                authOption.Button.Alpha = enable ? 1f : 0.2f;
            }
        }

        /// <summary>
        /// Cancellation ends silently. A result without an email and any other failure are logged
        /// and rethrown with a localized message naming the provider, so callers must catch them to
        /// show an error.
        /// </summary>
        protected async Task SocialAuth(AuthMethod authMethod)
        {
            try
            {
                // Set before awaiting so a state save during the external login keeps the method;
                // it is cleared as soon as the helper returns, even when the user was not
                // authenticated.
                CachedAuthInProgress = (int)authMethod;
                SocialLoginViewModel.SocialAuthResult result =
                    await socialAuthHelper.SocialAuth(authMethod, ManualCts?.Token ?? new System.Threading.CancellationToken());
                CachedAuthInProgress = null;
                if (result.EmailMissing)
                {
                    throw new Exception("Email is required for social auth to work.");
                }

                if (!result.Authenticated)
                {
                    logger.Debug("SocialAuth failed to authenticate.");
                    return;
                }

                var authMethodLabel = MethodToString(authMethod);
                // Null-conditional access gives null when there is no session or member, and that
                // null is still placed in the analytics properties.
                var memberEmail = ((Application)Application).App.MemberSession?.Member?.Email;
                var properties = new Dictionary<string, Java.Lang.Object>
                {
                    ["af_registration_method"] = authMethodLabel,
                    ["af_content_id"] = memberEmail
                };

                // Registration tracking and the signup push event fire only for new users;
                // LogCompleteEvent below fires for both, choosing a signup or a login event.
                if (result.IsNewUser)
                {
                    Com.Appsflyer.AppsFlyerLib.Instance.TrackEvent(this, "af_complete_registration", properties);
                    PushNotificationHelper.SendCustomEvent(UserSignupEvent);
                }

                LogCompleteEvent(authMethod, result.IsNewUser);

                // The result intent carries whether the user is new under the
                // TourFragmentActivity.NewUser extra, for the activity that started this one for a
                // result.
                Intent data = new Intent(this, typeof(TourFragmentActivity));
                data.PutExtra("TourFragmentActivity.NewUser", result.IsNewUser);
                SetResult(Result.Ok, data);
                Finish();
 
            }
            catch (TaskCanceledException)
            {
                // do nothing
            }
            catch (Exception ex)
            {
                logger.ErrorException("SocialAuth error", ex);
                // The original exception is kept as the inner exception, and the message names the
                // provider, for example the Google label for AuthMethod.GooglePlus.
                throw new Exception(Resources.GetString(Resource.String.error_cannot_connect_format_1, Resources.GetString(GetLabel(authMethod))), ex);
            }
            finally
            {
                // Runs after success, failure and cancellation alike, including after Finish, so
                // no spinner stays visible.
                IsLoading = false;
                StopLoadingIndicators();
            }
        }

        private void ShowMissingSocialAuthInstructions(string method)
        {
            // Declared before the builder so both button lambdas capture it; builder.Show()
            // assigns it before any button can be pressed.
            Dialog dialog = null;
            var builder = new AlertDialog.Builder(this, Resource.Style.AppCompatAlertDialogStyle);
            builder.SetMessage(Resources.GetString(Resource.String.setup_not_configured_format_1, method))
                .SetCancelable(false)
                .SetPositiveButton(
                    Resources.GetString(Resource.String.label_setup),
                    (sender, args) =>
                    {
                        // Navigates to the route for setting a password for this provider, passing
                        // the localized provider label.
                        IxsaZo.Android.Support.Util.Go(Route.SetPasswordForSocial(method));
                        dialog?.Dismiss();
                    }
                )
                .SetNegativeButton(
                    Resources.GetString(Resource.String.label_cancel),
                    (sender, args) => dialog?.Dismiss()
                );

            dialog = builder.Show();
        }

        private void LogCompleteEvent(AuthMethod method, bool newUser)
        {
            // The platform name comes from the method; new users get a signup-complete event and
            // everyone else a login-complete event.
            var platform = AndroidFlurryHelper.GetAuthPlatform(method);
            if (newUser)
            {
                FlurryHelper.SignupCompleteEvent.LogEvent(platform);
            }
            else
            {
                FlurryHelper.LoginCompleteEvent.LogEvent(platform);
            }
        }

        /// <summary>
        /// Binds one auth method to its container, button and spinner views and tracks whether the
        /// spinner is shown; instances come only from CreateForMethod.
        /// </summary>
        protected class AuthOptionWrapper
        {
            bool progressBarVisible;

            private AuthOptionWrapper(Activity context, int containerLayoutId, int buttonId, int loadingIndicatorId, int labelStringId, AuthMethod method, string action)
            {
                ButtonContainer = context.FindViewById<ViewGroup>(containerLayoutId);
                Button = context.FindViewById<Button>(buttonId);
                LoadingIndicatorProgressBar = context.FindViewById<ProgressBar>(loadingIndicatorId);
                AuthMethod = method;

                // The label resource is a format string filled with action, so one resource serves
                // whatever action the subclass passes to OnCreate.
                Button.Text = context.Resources.GetString(labelStringId, action);
                // Only containers for methods the subclass lists are made visible here; the others
                // keep the visibility set in the layout.
                ButtonContainer.Visibility = ViewStates.Visible;
            }

            public AuthMethod AuthMethod { get; private set; }

            public ViewGroup ButtonContainer { get; }

            public Button Button { get; }

            public ProgressBar LoadingIndicatorProgressBar { get; }

            public bool ProgressBarVisible
            {
                get { return progressBarVisible; }
                set
                {
                    // Setting the current value again returns early, leaving the button alpha as
                    // it is even if EnableAuthMethods has changed it.
                    if (value == progressBarVisible)
                    {
                        return;
                    }

                    progressBarVisible = value;
                    Button.Alpha = progressBarVisible ? 0.2f : 1f;
                    LoadingIndicatorProgressBar.Visibility = progressBarVisible ? ViewStates.Visible : ViewStates.Gone;
                    
                }
            }

            public static AuthOptionWrapper CreateForMethod(Activity context, AuthMethod authMethod, string action)
            {
                int containerId;
                int buttonId;
                int loadingIndicatorId;
                int labelStringId;

                // Each supported method maps to fixed view ids and a label; any other value
                // throws, so CreateAuthMethods may return only these three.
                switch (authMethod)
                {
                    case AuthMethod.GooglePlus:
                        containerId = Resource.Id.googleButtonContainer;
                        buttonId = Resource.Id.googleButton;
                        labelStringId = Resource.String.auth_button_label_google;
                        loadingIndicatorId = Resource.Id.googleButtonProgressBar;
                        break;
                    case AuthMethod.Facebook:
                        containerId = Resource.Id.facebookButtonContainer;
                        buttonId = Resource.Id.facebookButton;
                        labelStringId = Resource.String.auth_button_label_facebook;
                        loadingIndicatorId = Resource.Id.facebookButtonProgressBar;
                        break;
                    case AuthMethod.Email:
                        containerId = Resource.Id.signInWithEmailContainer;
                        buttonId = Resource.Id.signInWithEmailButton;
                        labelStringId = Resource.String.auth_button_label_email;
                        loadingIndicatorId = Resource.Id.signInWithEmailProgressBar;
                        break;
                    default:
                        throw new Exception("Invalid auth method");
                }

                return new AuthOptionWrapper(context, containerId, buttonId, loadingIndicatorId, labelStringId, authMethod, action);
            }
        }
    }
}
