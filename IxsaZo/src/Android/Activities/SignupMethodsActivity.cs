/*
 * Shows the sign-up choices (Google and Facebook where offered, plus email) and a
 * terms-and-privacy checkbox whose state the base class reads through AcceptedConditions.
 * StartAuth uses IsLoading to block a second start. It then either launches the email screen for a
 * result or awaits SocialAuth in place. OnActivityResult clears the loading state. On an Ok email
 * result it tracks registration for new users, returns Ok with the new-user flag to its caller,
 * and finishes. Network changes enable or disable the method buttons, and ShowError does nothing
 * while offline.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Android.Widget;
using IxsaZo.Android.Support;
using IxsaZo.Api;
using IxsaZo.Support;
using Com.Appsflyer;
using ActivityResult = Android.App.Result;

namespace IxsaZo.Android.Activities
{
    [Activity(Label = "@string/sign_up", ParentActivity = typeof(TourFragmentActivity))]
    public class SignupMethodsActivity : AuthMethodsActivity
    {
        /// <summary>
        /// Request code for the email sign-up screen; OnActivityResult acts only on results
        /// carrying it.
        /// </summary>
        private const int EmailSignup = 1;

        private TextView signupQuestionLabel;
        private TextView errorMessageLabel;

        private CheckBox termsAndPrivacyCheckBox;
        private TextView termsAndPrivacyLabel;

        /// <summary>
        /// The checkbox is assigned in OnCreate, so this must not be read before OnCreate runs.
        /// </summary>
        protected override bool AcceptedConditions => termsAndPrivacyCheckBox.Checked;

        public override void OnBackPressed()
        {
            // While offline the user cannot leave this screen this way and sees the internet error
            // instead.
            if (!AvailableNetwork)
            {
                ShowInternetError();
                return;
            }
            base.OnBackPressed();
        }

        public override async void StartAuth(AuthMethod method)
        {
            // IsLoading guards against re-entry: a tap while a sign-up is already running returns
            // here without doing anything.
            if (IsLoading)
            {
                return;
            }

            IsLoading = true;
            ClearError();

            LogAuthEvent(method);

            if (method == AuthMethod.Email)
            {
                // For email the indicators stop, but IsLoading stays true until OnActivityResult
                // resets it, so taps made while the email screen is returning are ignored.
                StopLoadingIndicators();
                var signUpIntent = new Intent(this, typeof(SignupEmailActivity));
                StartActivityForResult(signUpIntent, EmailSignup);
            }
            else
            {
                // Sign up with other methods.
                try
                {
                    await SocialAuth(method);
                }
                // Native clients (google+ / fb) throws this exceptions when the user
                // closes the dialog after being called in a interactive way.
                catch (OperationCanceledException) { }
                catch (Exception error)
                {
                    // The error goes to the label (only when online, see ShowError), and any inner
                    // exception's message is also shown as a long toast.
                    ShowError(error.Message);

                    if (error.InnerException != null)
                        Toast.MakeText(this, error.InnerException.Message, ToastLength.Long).Show();
                }

                // Reached after success, cancellation and failure alike, so social sign-up always
                // leaves the loading state.
                IsLoading = false;
            }
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // The base overload inflates the layout and sets the title; every FindViewById below
            // depends on that layout.
            OnCreate(savedInstanceState, Resource.Layout.SignupMethodsLayout, Resources.GetString(Resource.String.accountsActionBarSignupTitle));

            InitActionBar(true, false);

            signupQuestionLabel = FindViewById<TextView>(Resource.Id.SignupQuestionLabel);
            errorMessageLabel = FindViewById<TextView>(Resource.Id.ErrorMessageLabel);

            termsAndPrivacyCheckBox = FindViewById<CheckBox>(Resource.Id.signup_checkbox);
            termsAndPrivacyLabel = FindViewById<TextView>(Resource.Id.TermsAndPrivacyLabel);

            var terms = Resources.GetString(Resource.String.terms);
            var privacyPolicy = Resources.GetString(Resource.String.privacy_policy);

            var formattedLabelArgsJava = new Java.Lang.Object[] { terms, privacyPolicy };
            // The two link texts are passed as format arguments, so each appears word for word in
            // the result and LinkifyText can locate it by text.
            var privacyAndTermsText = Resources.GetString(Resource.String.create_account_disclaimer, formattedLabelArgsJava);

            // Add links to the terms.
            var spannableString = new SpannableString(privacyAndTermsText);
            spannableString.LinkifyText(privacyAndTermsText, terms, (s, a) =>
            {
                Util.OpenUrlInWebView(this, Config.Instance.TermsOfServiceUri.AbsoluteUri, true);
            });
            spannableString.LinkifyText(privacyAndTermsText, privacyPolicy, (s, a) =>
            {
                Util.OpenUrlInWebView(this, Config.Instance.PrivacyPolicyUri.AbsoluteUri, true);
            });
            termsAndPrivacyLabel.TextFormatted = spannableString;
            // Without a LinkMovementMethod, taps on the linked spans would not reach their
            // callbacks.
            termsAndPrivacyLabel.MovementMethod = new LinkMovementMethod();

            // This label is clickable too as it proxies the terms and conditions check change.
            termsAndPrivacyLabel.Click += (s, a) =>
            {
                // Tapping the label flips the checkbox, so tapping the text outside the links also
                // toggles acceptance.
                termsAndPrivacyCheckBox.Checked = !termsAndPrivacyCheckBox.Checked;
            };

            // Expand checkbox click area
            var extraPadding = Resources.GetDimensionPixelSize(Resource.Dimension.DefaultMargin2x);
            // The checkbox gets DefaultMargin2x pixels of extra padding through
            // ExpandClickableArea.
            termsAndPrivacyCheckBox.ExpandClickableArea(extraPadding);

            ClearError();

            // A null or -1 cached value means nothing is pending; any other value is cast back to
            // an AuthMethod and that sign-up is started again.
            if (CachedAuthInProgress != null && CachedAuthInProgress != -1)
            {
                StartAuth((AuthMethod)CachedAuthInProgress);
            }

            FlurryHelper.OpenScreenEvent.LogEvent(FlurryHelper.IntroScreens.SignUp);
        }

        protected override List<AuthMethod> CreateAuthMethods()
        {
            var authMethods = new List<AuthMethod>();

            // Social methods are offered only when SocialAuthHelper reports them available and the
            // build is not for the Amazon store. The list order is Google, Facebook, then Email.
            if (SocialAuthHelper.IsAvailable(ApplicationContext) && AndroidApp.AppStore != IxsaZo.Android.Application.AppStores.Amazon)
            {
                authMethods.Add(AuthMethod.GooglePlus);
                authMethods.Add(AuthMethod.Facebook);
            }

            // Email signup is always available.
            authMethods.Add(AuthMethod.Email);

            return authMethods;
        }

        protected override void OnResume()
        {
            base.OnResume();
            // The buttons' enabled state is re-synced with the network state on every resume.
            ToggleInternetAvailable(App.ActiveNetworkType != IxsaZoApplication.NetworkType.Unavailable);
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] ActivityResult resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // Reset on every result, including cancel, to end the loading state that the email
            // branch of StartAuth left set.
            IsLoading = false;

            // We only care about Result.Ok
            if (resultCode != ActivityResult.Ok)
                return;

            // At this point only the email activity returns a valid result.
            if (requestCode == EmailSignup)
            {
                // With no session or member, the email is null and af_content_id is sent as null.
                var email = App.MemberSession?.Member?.Email;
                var properties = new Dictionary<string, Java.Lang.Object>
                {
                    ["af_registration_method"] = MethodToString(AuthMethod.Email),
                    ["af_content_id"] = email,
                };

                // Registration is tracked only for a new user. An existing user who came through
                // this path still gets the Ok result below.
                if (data.GetBooleanExtra(TourFragmentActivity.NewUserFlag, false))
                {
                    AppsFlyerLib.Instance.TrackEvent(this, "af_complete_registration", properties);
                    PushNotificationHelper.SendCustomEvent(UserSignupEvent);
                }

                var availableTracksOnListenIntent = new Intent(this, typeof(TourFragmentActivity));
                // The new-user flag is forwarded so TourFragmentActivity can choose the next
                // screen; it defaults to false when the extra is absent.
                availableTracksOnListenIntent.PutExtra(TourFragmentActivity.NewUserFlag, data.GetBooleanExtra(TourFragmentActivity.NewUserFlag, false));
                SetResult(ActivityResult.Ok, availableTracksOnListenIntent);

                Finish();
            }
        }

        protected override void ToggleInternetAvailable(bool available)
        {
            base.ToggleInternetAvailable(available);
            EnableAuthMethods(available);
        }

        /// <summary>
        /// ClearError and ShowError swap the two labels, so only one of them is visible at a time.
        /// </summary>
        private void ClearError()
        {
            errorMessageLabel.Visibility = ViewStates.Gone;
            signupQuestionLabel.Visibility = ViewStates.Visible;
        }

        private void ShowError(string message)
        {
            // Offline errors are dropped and the labels stay as they are.
            if (!AvailableNetwork)
            {
                return;
            }

            errorMessageLabel.Text = message;
            errorMessageLabel.Visibility = ViewStates.Visible;
            signupQuestionLabel.Visibility = ViewStates.Gone;
        }

        private void LogAuthEvent(AuthMethod method)
        {
            FlurryHelper.SignupEvent.LogEvent(AndroidFlurryHelper.GetAuthPlatform(method));
        }
    }
}
