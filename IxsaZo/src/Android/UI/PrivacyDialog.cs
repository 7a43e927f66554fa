/*
 * Builds a non-cancelable privacy notice dialog whose body text depends on whether the user is new
 * or returning. Create inflates the layout, fills the header and a body with clickable links
 * through SetupText, and keeps the built AlertDialog in a field that Show reuses. The link
 * handlers open the terms of service or privacy policy in a web view, or hand off to the privacy
 * settings dialog. The confirm button saves all three data preferences as enabled before closing.
 */
using Android.App;
using Android.Content;
using Android.Support.V7.App;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Android.Widget;
using IxsaZo.Android.Support;
using IxsaZo.Annotations;
using IxsaZo.Api;
using System;
using System.Threading;
using AlertDialog = Android.Support.V7.App.AlertDialog;
using LinkMovementMethod = Android.Text.Method.LinkMovementMethod;

namespace IxsaZo.Android.UI
{
    public class PrivacyDialog
    {
        private readonly Context context;
        /// <summary>
        /// Selects which title and body strings SetupText uses; returning users also get terms of
        /// service and privacy policy links.
        /// </summary>
        private readonly bool newUser;
        /// <summary>
        /// Set by Create; the click handlers call Dismiss on it, so they depend on Create having
        /// run first.
        /// </summary>
        private AlertDialog dialog;

        public PrivacyDialog([NotNull] Context context, bool newUser)
        {
            this.context = context;
            this.newUser = newUser;
        }

        public AlertDialog Create()
        {
            View rootView = LayoutInflater.From(context).Inflate(Resource.Layout.Dialog_Privacy, null);

            SetupText(rootView);

            // SetCancelable(false) means back presses and outside taps don't close it, so it
            // closes through the settings link or the confirm button.
            dialog = new AlertDialog.Builder(context)
                .SetView(rootView)
                .SetCancelable(false)
                .Create();
            return dialog;
        }

        public AlertDialog Show()
        {
            // Lazy build: a dialog already made by an earlier Create or Show is shown again as is
            // rather than rebuilt.
            if (dialog == null)
            {
                Create();
            }
            dialog.Show();
            return dialog;
        }

        private void SetupText(View rootView)
        {
            TextView headerText = rootView.FindViewById<TextView>(Resource.Id.headerText);
            TextView bodyLabel = rootView.FindViewById<TextView>(Resource.Id.bodyLabel);

            // Without a link movement method, the clickable spans added below would be drawn but
            // would not respond to taps.
            bodyLabel.MovementMethod = new LinkMovementMethod();

            // The same settings phrase is formatted into the body and then handed to LinkifyText,
            // so the text searched for matches the text that was inserted.
            string settingsText = context.Resources.GetString(Resource.String.PrivacyDialog_Privacy);

            SpannableString bodySpannableString;
            string bodyText;
            if (newUser)
            {
                headerText.Text = context.Resources.GetString(Resource.String.PrivacyDialog_Privacy_Title_New);
                bodyText = context.Resources.GetString(Resource.String.PrivacyDialog_Body_New, settingsText);
                bodySpannableString = new SpannableString(bodyText);
            }
            else
            {
                headerText.Text = context.Resources.GetString(Resource.String.PrivacyDialog_Privacy_Title_Return);
                string termsOfServiceText = context.Resources.GetString(Resource.String.TermsOfService);
                string privacyPolicyText = context.Resources.GetString(Resource.String.PrivacyPolicy);

                bodyText = context.Resources.GetString(Resource.String.PrivacyDialog_Body_Return, termsOfServiceText, privacyPolicyText, settingsText);

                bodySpannableString = new SpannableString(bodyText);

                bodySpannableString
                    .LinkifyText(bodyText, termsOfServiceText, TermsOfServiceClicked)
                    .LinkifyText(bodyText, privacyPolicyText, PrivacyPolicyClicked);
            }

            // Applied after both branches, so each body variant links the settings phrase to
            // SettingsClicked.
            bodySpannableString.LinkifyText(bodyText, settingsText, SettingsClicked);

            bodyLabel.TextFormatted = bodySpannableString;

            rootView.FindViewById<Button>(Resource.Id.gotItButton).Click += GotItClicked;
        }

        private void TermsOfServiceClicked(object sender, EventArgs args)
        {
            Util.OpenUrlInWebView(context, Config.Instance.TermsOfServiceUri.AbsoluteUri, true);
        }

        private void PrivacyPolicyClicked(object sender, EventArgs args)
        {
            Util.OpenUrlInWebView(context, Config.Instance.PrivacyPolicyUri.AbsoluteUri, true);
        }

        private void SettingsClicked(object sender, EventArgs args)
        {
            DialogManager.Instance.LaunchDialogNext(DialogManager.DialogType.PrivacySettings);
            // The settings dialog is queued through DialogManager first, and then this dialog
            // closes.
            dialog.Dismiss();
        }

        private void GotItClicked(object sender, EventArgs a)
        {
            var dataPrefs = new IxsaZoAPI.DataPreferences()
            {
                PersonalizeAds = true,
                Newsletters = true,
                MarketingAndPromotions = true
            };

            // The returned task is not awaited, so the dialog closes at once while the preference
            // upload and refresh run under the retry policy.
            IxsaZoAPI.DefaultRetryPolicy.ExecuteAsync(async () =>
            {
                await IxsaZoAPI.Instance.PutDataPreferences(dataPrefs);
                await IxsaZoApplication.Instance.RefreshDataPreferencesAsync(CancellationToken.None);
            });

            dialog.Dismiss();
        }
    }
}
