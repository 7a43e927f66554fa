/*
 * Lets the user answer yes or no to three data preferences (personalized ads, newsletters, offers
 * and promotions) and upload them. Each preference is a nullable property that reads and writes
 * the application's shared DataPreferences object. On every set, it repaints its yes/no toggle
 * pair and re-checks whether saving is allowed. Create must assign the toggle and save button
 * fields before those properties are first assigned, because the setters use them. Toggle change
 * events feed back into the properties, and the save handler sends the current DataPreferences to
 * the API, refreshes them and closes the dialog after a short pause.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Support.V7.App;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Android.Widget;
using IxsaZo.Android.Support;
using IxsaZo.Annotations;
using IxsaZo.Api;
using IxsaZo.Logging;
using Com.Mopub.Common.Privacy;
using MoPub.Common;
using AlertDialog = Android.Support.V7.App.AlertDialog;

namespace IxsaZo.Android.UI
{
    public class PrivacySettingsDialog
    {
        /// <summary>
        /// Save button alpha while any of the three preferences is still unanswered.
        /// </summary>
        private const float DisabledOpacity = 0.2f;
        /// <summary>
        /// Alpha for the unchosen half of an answered yes/no pair, and for the save button while a
        /// save is in progress.
        /// </summary>
        private const float UnselectedOpacity = 0.4f;
        /// <summary>
        /// Pause after the saved message appears, so the user can see it before the dialog closes.
        /// </summary>
        private static readonly TimeSpan UIDelayAfterSaving = TimeSpan.FromMilliseconds(250);

        private readonly Context context;
        private AlertDialog dialog;

        private ToggleButton personalizeAdsYesButton;
        private ToggleButton personalizeAdsNoButton;
        private ToggleButton newslettersYesButton;
        private ToggleButton newslettersNoButton;
        private ToggleButton offersAndPromotionsYesButton;
        private ToggleButton offersAndPromotionsNoButton;
        private Button saveButton;

        private readonly Logger logger = LogManager.GetLogger("PrivacySettingsDialog");

        private static IxsaZoApplication App => IxsaZoApplication.Instance;

        private bool? PersonalizeAds
        {
            get => App.DataPreferences.PersonalizeAds;
            // A null value leaves the stored preference untouched but still repaints the buttons
            // from it. This is how Create syncs the toggles through the self-assignment
            // PersonalizeAds = PersonalizeAds.
            set
            {
                bool? newValue = App.DataPreferences.PersonalizeAds;

                if (value != null)
                {
                    App.DataPreferences.PersonalizeAds = newValue = value;
                }

                personalizeAdsYesButton.Checked = newValue ?? false;
                // The no button is checked only when the value is false; null leaves both
                // unchecked. Changing Checked here raises CheckedChange, which re-enters the
                // handler below. Android raises that event only when the state actually flips, so
                // the exchange settles after one round.
                personalizeAdsNoButton.Checked = (newValue == null ? (bool?) null : !newValue) ?? false;

                // While unanswered, both buttons keep whatever alpha they had; once answered, the
                // chosen side is fully opaque and the other is dimmed.
                if (newValue != null)
                {
                    personalizeAdsYesButton.Alpha = newValue.Value ? 1f : UnselectedOpacity;
                    personalizeAdsNoButton.Alpha = newValue.Value ? UnselectedOpacity : 1f;
                }

                UpdateSaveButton();
            }
        }

        private bool? Newsletters
        {
            get => App.DataPreferences.Newsletters;
            // Same rules as PersonalizeAds, applied to the newsletter pair.
            set
            {
                bool? newValue = App.DataPreferences.Newsletters;

                if (value != null)
                {
                    App.DataPreferences.Newsletters = newValue = value;
                }

                newslettersYesButton.Checked = newValue ?? false;
                newslettersNoButton.Checked = (newValue == null ? (bool?) null : !newValue) ?? false;

                if (newValue != null)
                {
                    newslettersYesButton.Alpha = newValue.Value ? 1f : UnselectedOpacity;
                    newslettersNoButton.Alpha = newValue.Value ? UnselectedOpacity : 1f;
                }

                UpdateSaveButton();
            }
        }

        private bool? OffersAndPromotions
        {
            get => App.DataPreferences.MarketingAndPromotions;
            // Same rules as PersonalizeAds, backed by the MarketingAndPromotions preference.
            set
            {
                bool? newValue = App.DataPreferences.MarketingAndPromotions;

                if (value != null)
                {
                    App.DataPreferences.MarketingAndPromotions = newValue = value;
                }

                offersAndPromotionsYesButton.Checked = newValue ?? false;
                offersAndPromotionsNoButton.Checked = (newValue == null ? (bool?) null : !newValue) ?? false;

                if (newValue != null)
                {
                    offersAndPromotionsYesButton.Alpha = newValue.Value ? 1f : UnselectedOpacity;
                    offersAndPromotionsNoButton.Alpha = newValue.Value ? UnselectedOpacity : 1f;
                }

                UpdateSaveButton();
            }
        }

        public PrivacySettingsDialog([NotNull] Context context)
        {
            this.context = context;
        }

        public AlertDialog Create()
        {
            View rootView = LayoutInflater.From(context).Inflate(Resource.Layout.Dialog_PrivacySettings, null);

            TextView privacyText = rootView.FindViewById<TextView>(Resource.Id.privacyText);

            string privacyPolicyText = context.Resources.GetString(Resource.String.PrivacyPolicy);
            string mopubPartnersText = context.Resources.GetString(Resource.String.MoPub_Partners);

            string privacyText2 = context.Resources.GetString(Resource.String.PrivacySettingsDialog_PrivacyText2, privacyPolicyText, mopubPartnersText);

            SpannableString linkedText2 = new SpannableString(privacyText2);


            // Link targets are read once from MoPub's current consent data when the dialog is
            // built; the click lambdas keep these strings.
            PersonalInfoManager personalInfoManager = MoPub.Common.MoPub.PersonalInformationManager;
            string privacyPolicyLink = personalInfoManager.ConsentData.CurrentPrivacyPolicyLink;
            string mopubPartnersLink = personalInfoManager.ConsentData.CurrentVendorListLink;

            linkedText2.LinkifyText(privacyText2, privacyPolicyText, (s,a) => Util.OpenUrlInBrowser(context, privacyPolicyLink));
            linkedText2.LinkifyText(privacyText2, mopubPartnersText, (s,a) => Util.OpenUrlInBrowser(context, mopubPartnersLink));

            privacyText.TextFormatted = linkedText2;
            // LinkMovementMethod.Instance is what lets the clickable spans react to taps.
            privacyText.MovementMethod = LinkMovementMethod.Instance;

            personalizeAdsYesButton = rootView.FindViewById<ToggleButton>(Resource.Id.personalizeAdsYesButton);
            personalizeAdsNoButton = rootView.FindViewById<ToggleButton>(Resource.Id.personalizeAdsNoButton);
            
            newslettersYesButton = rootView.FindViewById<ToggleButton>(Resource.Id.newslettersYesButton);
            newslettersNoButton = rootView.FindViewById<ToggleButton>(Resource.Id.newslettersNoButton);

            offersAndPromotionsYesButton = rootView.FindViewById<ToggleButton>(Resource.Id.offersAndPromotionsYesButton);
            offersAndPromotionsNoButton = rootView.FindViewById<ToggleButton>(Resource.Id.offersAndPromotionsNoButton);

            personalizeAdsYesButton.CheckedChange += PersonalizeAdsButtonOnCheckedChange;
            personalizeAdsNoButton.CheckedChange += PersonalizeAdsButtonOnCheckedChange;
            newslettersYesButton.CheckedChange += NewslettersButtonOnCheckedChange;
            newslettersNoButton.CheckedChange += NewslettersButtonOnCheckedChange;
            offersAndPromotionsYesButton.CheckedChange += OffersAndPromotionsButtonOnCheckedChange;
            offersAndPromotionsNoButton.CheckedChange += OffersAndPromotionsButtonOnCheckedChange;

            // Assigned before the property assignments below, since each setter ends in
            // UpdateSaveButton, which uses this field.
            saveButton = rootView.FindViewById<Button>(Resource.Id.saveButton);
            saveButton.Click += SaveButtonOnClick;

            // Set buttons
            PersonalizeAds = PersonalizeAds;
            Newsletters = Newsletters;
            OffersAndPromotions = OffersAndPromotions;

            // Each setter above already updated the save button, so this repeats the same check.
            UpdateSaveButton();

            dialog = new AlertDialog.Builder(context)
                .SetView(rootView)
                .SetCancelable(false)
                .Create();
            return dialog;
        }

        public AlertDialog Show()
        {
            if (dialog == null)
            {
                Create();
            }
            dialog.Show();
            return dialog;
        }

        private async void SaveButtonOnClick(object sender, EventArgs eventArgs)
        {
            logger.Debug("Save Clicked");

            // Disabling first stops a double tap from starting a second upload while this one is
            // awaited.
            saveButton.Enabled = false;
            saveButton.Alpha = UnselectedOpacity;
            saveButton.Text = context.Resources.GetString(Resource.String.PrivacySettingsDialog_SavingMessage);

            try
            {
                // Sends the whole shared DataPreferences object, which already holds the toggled
                // values because the setters write into it directly.
                await IxsaZoAPI.DefaultRetryPolicy.ExecuteAsync(() => IxsaZoAPI.Instance.PutDataPreferences(App.DataPreferences));
                saveButton.Text = context.Resources.GetString(Resource.String.PrivacySettingsDialog_SavedMessage);
                // If this refresh throws, the catch logs it even though the upload already
                // succeeded and the saved text was shown.
                await IxsaZoApplication.Instance.RefreshDataPreferencesAsync(CancellationToken.None);

                await Task.Delay(UIDelayAfterSaving);

                dialog.Dismiss();
            }
            catch (Exception e)
            {
                // Failures are only logged; the dialog stays open so the user can press save
                // again.
                logger.ErrorException("Error trying to save data preferences", e);
            }
            finally
            {
                // Runs on success too, after Dismiss, restoring the normal enabled save button for
                // a later Show of the same dialog.
                saveButton.Enabled = true;
                saveButton.Alpha = 1f;
                saveButton.Text = context.Resources.GetString(Resource.String.PrivacySettingsDialog_SaveButton);
            }
        }

        private void UpdateSaveButton()
        {
            // Saving is allowed only when all three preferences have a yes or no answer. For
            // example, PersonalizeAds true with Newsletters null leaves the button disabled at 0.2
            // alpha.
            bool enabled = PersonalizeAds != null && Newsletters != null && OffersAndPromotions != null;

            saveButton.Enabled = enabled;
            saveButton.Alpha = enabled ? 1f : DisabledOpacity;
        }
        
        private void PersonalizeAdsButtonOnCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs checkedChangeEventArgs)
        {
            // Worked case with PersonalizeAds false: tapping Yes checks it, so the value becomes
            // true and the setter unchecks No. No's resulting event sees it unchecked and
            // reassigns the current true. Tapping Yes again unchecks it, which reassigns the
            // current value, and the setter re-checks Yes, so a chosen answer can't be cleared
            // back to null.
            PersonalizeAds = sender == personalizeAdsYesButton ?
                personalizeAdsYesButton.Checked ? true : PersonalizeAds :
                personalizeAdsNoButton.Checked ? false : PersonalizeAds;
        }

        private void NewslettersButtonOnCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs checkedChangeEventArgs)
        {
            // Same logic as the personalize-ads handler, applied to the newsletter pair.
            Newsletters = sender == newslettersYesButton ?
                newslettersYesButton.Checked ? true : Newsletters :
                newslettersNoButton.Checked ? false : Newsletters;
        }

        private void OffersAndPromotionsButtonOnCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs checkedChangeEventArgs)
        {
            // Same logic, applied to the offers and promotions pair.
            OffersAndPromotions = sender == offersAndPromotionsYesButton ?
                offersAndPromotionsYesButton.Checked ? true : OffersAndPromotions :
                offersAndPromotionsNoButton.Checked ? false : OffersAndPromotions;
        }
    }
}
