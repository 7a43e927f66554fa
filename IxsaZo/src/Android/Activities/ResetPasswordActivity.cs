/*
 * Sets a new password for the reset token carried in the launch intent, or forwards to
 * TourFragmentActivity when that token is missing or blank. With a token, OnCreate binds the views
 * and builds a ResetPasswordViewModel from the token. Enter in the field and the button both call
 * SendReset, which checks for text, sends the password and on success shows a dialog whose OK runs
 * BackToLogin. The isLoading flag, set only by SetLoading, is shared by every SendReset call and
 * drops taps while a request is pending. ToggleInternetAvailable, run on each resume, dims the
 * controls, disables the field and clears the error while offline; Back, the support link, the
 * show-password toggle and SendReset each refuse their action with the internet error when there
 * is no network.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V7.App;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

using IxsaZo.ViewModels;
using IxsaZo.Support;
using IxsaZo.Android.Support;

using AlertDialog = Android.Support.V7.App.AlertDialog;

namespace IxsaZo.Android.Activities
{
    /// <summary>
    /// SingleTask. Opened with a reset token under TokenKey, it sets a new password for that token.
    /// </summary>
    [Activity(Label = "@string/reset_password", LaunchMode = global::Android.Content.PM.LaunchMode.SingleTask)]
    public class ResetPasswordActivity : BaseActivity
    {
        /// <summary>
        /// Intent extra name read in OnCreate. The trim is only used to test for blank, and
        /// ResetPasswordViewModel receives the value as given, without trimming.
        /// </summary>
        public const string TokenKey = "token";

        private EditText passwordField;
        private TextView passwordErrorTextView;
        private Button resetPassButton;
        private RelativeLayout loadingIndicator;
        private TextView supportLink;
        private CheckBox showPasswordCheckBox;
        private TextView showPasswordLabel;

        /// <summary>
        /// True only between SetLoading(true) and SetLoading(false) around the awaited request.
        /// </summary>
        private bool isLoading = false;
        private ResetPasswordViewModel viewModel;

        /// <summary>
        /// Offline, Back is swallowed and only shows the internet error, so the screen can be left
        /// only with a network.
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
            base.OnCreate(savedInstanceState, Resource.Layout.reset_password_activity);

            string token = Intent.GetStringExtra(TokenKey);

            // With no usable token, it opens the tour with "requestreset" = "yes" and closes. No
            // views or view model are created on this path.
            if (token == null || token.Trim() == string.Empty)
            {
                Intent intent = new Intent(this, typeof(TourFragmentActivity));
                // SetFlags replaces any flags already on the intent with NoAnimation, which
                // suppresses the transition into the tour.
                intent.SetFlags(ActivityFlags.NoAnimation);
                Bundle extras = new Bundle();
                extras.PutString("requestreset", "yes");
                intent.PutExtras(extras);

                StartActivity(intent);
                Finish();

                return;
            }

            InitActionBar(true, false);

            passwordField = FindViewById<EditText>(Resource.Id.password_edittext);
            passwordErrorTextView = FindViewById<TextView>(Resource.Id.password_err);
            resetPassButton = FindViewById<Button>(Resource.Id.reset_pass_button);
            loadingIndicator = FindViewById<RelativeLayout>(Resource.Id.loading_indicator);
            supportLink = FindViewById<TextView>(Resource.Id.support_link);
            showPasswordCheckBox = FindViewById<CheckBox>(Resource.Id.show_my_password_checkbox);
            showPasswordLabel = FindViewById<TextView>(Resource.Id.show_my_password_label);

            // Built only on the token path, after every view lookup, and disposed in OnDestroy.
            viewModel = new ResetPasswordViewModel(((Application)Application).App, token);

            passwordErrorTextView.Visibility = ViewStates.Gone;
            showPasswordCheckBox.CheckedChange += ToggleShowPassword;
            // Tapping the label flips the checkbox, which raises CheckedChange and so takes the
            // same ToggleShowPassword path as tapping the box itself.
            showPasswordLabel.Click += (s, a) => { showPasswordCheckBox.Checked = !showPasswordCheckBox.Checked; };

            InitEditTextFont(passwordField);
            ClearError();
            // Starts with the button shown, the indicator hidden and isLoading false.
            SetLoading(false);

            passwordField.EditorAction += SendReset;
            resetPassButton.Click += SendReset;
            supportLink.Click += (sender, args) =>
            {
                if (!AvailableNetwork)
                {
                    ShowInternetError();
                    return;
                }

                Support.Util.Go(Route.SupportWithSubject(Resources.GetString(Resource.String.change_password)));
            };
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // The view model is null when OnCreate returned early for a missing token.
            viewModel?.Dispose();
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Rechecked on every resume, so the controls match the current network after returning
            // from another screen.
            ToggleInternetAvailable(App.ActiveNetworkType != IxsaZoApplication.NetworkType.Unavailable);
        }

        protected override void ToggleInternetAvailable(bool available)
        {
            base.ToggleInternetAvailable(available);
            Window.SetSoftInputMode(available ? SoftInput.StateVisible : SoftInput.StateHidden);
            passwordField.Enabled = available;
            passwordField.Alpha = available ? 1.0f : 0.2f;
            resetPassButton.Alpha = available ? 1.0f : 0.2f;
            supportLink.Alpha = available ? 1.0f : 0.2f;
            showPasswordCheckBox.Alpha = available ? 1.0f : 0.2f;
            showPasswordLabel.Alpha = available ? 1.0f : 0.2f;

            // Going offline clears any field error, leaving only the internet error state.
            if (!available)
            {
                ClearError();
            }
        }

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
                // SingleLine shows the plain text while keeping the field on one line.
                passwordField.TransformationMethod = new global::Android.Text.Method.SingleLineTransformationMethod();
            }
            else
            {
                passwordField.TransformationMethod = new global::Android.Text.Method.PasswordTransformationMethod();
            }
            // For example, with the cursor after the fifth character, SelectionEnd is 5 and
            // SetSelection(5) puts it back there under the new transformation.
            passwordField.SetSelection(cursorPosition);
        }

        private async void SendReset(object sender, EventArgs e)
        {
            // Enter in the field and the button both call this handler, so a call made while a
            // request is pending returns here.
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

            // Whitespace-only input counts as empty, yet the untrimmed text is what gets sent
            // below.
            if (passwordField.Text.Trim().Length == 0)
            {
                ShowError(Resources.GetString(Resource.String.enter_password));
                return;
            }

            viewModel.Password = passwordField.Text;

            try
            {
                SetLoading(true);

                // A TaskCanceledException from this await is swallowed by the empty catch, so no
                // error is shown.
                bool success = await viewModel.ResetPassword(ManualCts.Token);

                if (success)
                {
                    //backhome
                    EventHandler<DialogClickEventArgs> backHomeEventHandler = async (origin, args) =>
                    {
                        // The OK handler awaits BackToLogin, which covers the log-out and the tour
                        // launch, before dismissing the dialog.
                        await BackToLogin();
                        ((Dialog)origin).Dismiss();
                    };

                    // Show does not block, so the finally block restores the button while the
                    // dialog is still up.
                    new AlertDialog.Builder(this, Resource.Style.Theme_AppCompat_Light_Dialog_Alert)
                        .SetTitle(this.GetString(Resource.String.change_password))
                        .SetMessage(Resource.String.reset_password_success_message)
                        .SetPositiveButton(Resource.String.ok, backHomeEventHandler)
                        .Show();

                }
                else
                {
                    // On failure the view model's ErrorMessage appears under the field and the
                    // user may try again.
                    ShowError(viewModel.ErrorMessage);
                }
            }
            catch (System.Threading.Tasks.TaskCanceledException) { }
            finally
            {
                SetLoading(false);
            }
        }

        /// <summary>
        /// Reached only from the success dialog's OK button.
        /// </summary>
        private async System.Threading.Tasks.Task BackToLogin()
        {
            // The log-out is awaited before the tour is started.
            await viewModel.EnsureLoggedOut();

            Intent intent = new Intent(this, typeof(TourFragmentActivity));
            intent.SetFlags(ActivityFlags.NoAnimation);
            StartActivity(intent);
            Finish();
        }

        private void ShowError(string message)
        {
            passwordErrorTextView.Text = message;
            passwordErrorTextView.Visibility = ViewStates.Visible;
        }

        private void ClearError()
        {
            passwordErrorTextView.Text = passwordErrorTextView.Text = string.Empty;
            passwordErrorTextView.Visibility = passwordErrorTextView.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// The button and the indicator swap places, so SetLoading leaves exactly one of them
        /// visible.
        /// </summary>
        private void SetLoading(bool loading)
        {
            isLoading = loading;
            resetPassButton.Visibility = (loading ? ViewStates.Gone : ViewStates.Visible);
            loadingIndicator.Visibility = loading ? ViewStates.Visible : ViewStates.Gone;
        }
    }
}
