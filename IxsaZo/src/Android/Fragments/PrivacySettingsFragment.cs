/*
 * Shows three consent switches, for personalized ads, newsletters and offers, and two labels of
 * tappable policy links. The switches are bound both ways by hand: each CheckedChange writes to
 * the view model, and the view model's PropertyChanged either refreshes the switches or, for
 * Loading, swaps them with progress bars. RetainInstance keeps the fragment and its view model
 * across configuration changes, so the view model lives from OnCreate to OnDestroy while the
 * PropertyChanged handler follows the view from OnCreateView to OnDestroyView.
 */
using System.ComponentModel;
using IxsaZo.Android.Support;
using static IxsaZo.Support.FlurryHelper;
using IxsaZo.ViewModels;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Views;
using Android.Widget;

namespace IxsaZo.Android.Fragments
{
	public class PrivacySettingsFragment : ContentFragment
	{
		private PrivacySettingsViewModel viewModel;
		private SwitchCompat personalizeAdsSwitch;
		private SwitchCompat newslettersSwitch;
		private SwitchCompat offersAndPromotionsSwitch;
		private ProgressBar  personalizeAdsProgressBar;
		private ProgressBar  newslettersProgressBar;
		private ProgressBar  offersAndPromotionsProgressBar;

		public PrivacySettingsFragment() : base(Resource.Layout.FragmentPrivacySettings, "privacy-settings") { }

		#region Construction

		public PrivacySettingsFragment(System.IntPtr a, JniHandleOwnership b) : base(a, b) { }

		#endregion

		#region Overridden methods

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			Title          = Resources.GetString(Resource.String.NavigationPrivacySettings_Title);
			viewModel      = new PrivacySettingsViewModel();
			RetainInstance = true;

			OpenScreenEvent.LogEvent(AccountScreens.SettingsAndPrivacy);
		}

		public override void OnDestroy()
		{
			base.OnDestroy();

			viewModel.Dispose();
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView(inflater, container, savedInstanceState);

			SetupLinks();
			// SetupUiSwitches must run before the subscription below, because the handler uses the
			// switch and progress-bar fields it assigns.
			SetupUiSwitches();

			viewModel.PropertyChanged += ViewModelOnPropertyChanged;

			return RootView;
		}

		public override void OnDestroyView()
		{
			base.OnDestroyView();

			viewModel.PropertyChanged -= ViewModelOnPropertyChanged;
		}

		#endregion

		#region Event handlers

		/// <summary>
		/// The update is posted to the UI thread so that a PropertyChanged raised on another thread
		/// can still touch widgets. Any property other than Loading refreshes all three switches at
		/// once.
		/// </summary>
		private void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			Activity.RunOnUiThread(() =>
			{
				if (args.PropertyName == nameof(viewModel.Loading))
					UpdateLoading();
				else
					UpdateConsentSwitches();
			});
		}

		#endregion

		#region Private methods

		private void SetupUiSwitches()
		{
			personalizeAdsSwitch             = FindViewById<SwitchCompat>(Resource.Id.PrivacySettings_PersonalizeAdsSwitch);
			newslettersSwitch                = FindViewById<SwitchCompat>(Resource.Id.PrivacySettings_NewslettersSwitch);
			offersAndPromotionsSwitch        = FindViewById<SwitchCompat>(Resource.Id.PrivacySettings_OffersAndPromotionsSwitch);

			personalizeAdsProgressBar        = FindViewById<ProgressBar>(Resource.Id.PrivacySettings_PersonalizeAdsProgressBar);
			newslettersProgressBar           = FindViewById<ProgressBar>(Resource.Id.PrivacySettings_NewslettersProgressBar);
			offersAndPromotionsProgressBar   = FindViewById<ProgressBar>(Resource.Id.PrivacySettings_OffersAndPromotionsProgressBar);

			// These handlers are attached before the first UpdateConsentSwitches, so whenever
			// setting Checked from the view model actually changes a switch, CheckedChange fires
			// and writes that same value back to the view model.
			personalizeAdsSwitch.CheckedChange         += (s, e) => viewModel.PersonalizeAds         = e.IsChecked;
			newslettersSwitch.CheckedChange            += (s, e) => viewModel.Newsletters            = e.IsChecked;
			offersAndPromotionsSwitch.CheckedChange    += (s, e) => viewModel.MarketingAndPromotions = e.IsChecked;

			UpdateLoading();
			UpdateConsentSwitches();
		}

		/// <summary>
		/// Builds each label from a localized format string, then makes the inserted phrases
		/// clickable by passing LinkifyText the full string, the phrase and a click action.
		/// </summary>
		private void SetupLinks()
		{
			var privacyPoliciesLabel = FindViewById<TextView>(Resource.Id.PrivacySettings_PrivacyPoliciesLabel);
			var privacyPolicyText = Resources.GetString(Resource.String.PrivacySettings_PrivacyPolicyAnd);
			var mopubPartnersText = Resources.GetString(Resource.String.PrivacySettings_MopubPartners);

			var privacyPoliciesString = Resources.GetString(Resource.String.PrivacySettings_PrivacyPoliciesLabelFormat,
															privacyPolicyText,
															mopubPartnersText);
			
			var privacyPoliciesSpan = new SpannableString(privacyPoliciesString);
			var personalInfoManager = MoPub.Common.MoPub.PersonalInformationManager;
			// The MoPub consent links are read once here, so a later change to them is not picked
			// up until the view is recreated.
			var  privacyPolicyLink  = personalInfoManager.ConsentData.CurrentPrivacyPolicyLink;
			var  mopubPartnersLink  = personalInfoManager.ConsentData.CurrentVendorListLink;

			privacyPoliciesSpan.LinkifyText(privacyPoliciesString, privacyPolicyText, (s, a)  => Support.Util.OpenUrlInBrowser(Activity, privacyPolicyLink));
			privacyPoliciesSpan.LinkifyText(privacyPoliciesString, mopubPartnersText, (s, a) => Support.Util.OpenUrlInBrowser(Activity, mopubPartnersLink));

			privacyPoliciesLabel.TextFormatted = privacyPoliciesSpan;
			// LinkMovementMethod lets taps on clickable spans in the TextView reach their
			// handlers.
			privacyPoliciesLabel.MovementMethod = global::Android.Text.Method.LinkMovementMethod.Instance;
			
			var legalLabel = FindViewById<TextView>(Resource.Id.PrivacySettings_LegalLabel);
			var termsOfUseText = Resources.GetString(Resource.String.PrivacySettings_TermsOfUse);
			var privacyPolicyTOSText = Resources.GetString(Resource.String.PrivacySettings_PrivacyPolicy);
			var legalString = Resources.GetString(Resource.String.PrivacySettings_LegalLabelFormat, termsOfUseText, privacyPolicyTOSText);
			var legalSpan = new SpannableString(legalString);

			// The legal links open in the in-app web view with backAlwaysCloses set, while the
			// policy links above open in the external browser.
			legalSpan.LinkifyText(legalString, termsOfUseText, (s, a)      => Support.Util.OpenUrlInWebView(Activity, Config.Instance.TermsOfServiceUri.AbsoluteUri, backAlwaysCloses: true));
			legalSpan.LinkifyText(legalString, privacyPolicyTOSText, (s, a) => Support.Util.OpenUrlInWebView(Activity, Config.Instance.PrivacyPolicyUri.AbsoluteUri, backAlwaysCloses: true));
			
			legalLabel.TextFormatted = legalSpan;
			legalLabel.MovementMethod = global::Android.Text.Method.LinkMovementMethod.Instance;
		}

		private void UpdateLoading()
		{
			// Switches and progress bars never show together: while Loading is true every switch
			// is gone and every progress bar visible, and the reverse when it is false.
			personalizeAdsSwitch.Visibility = newslettersSwitch.Visibility
											= offersAndPromotionsSwitch.Visibility 
											= viewModel.Loading ? ViewStates.Gone : ViewStates.Visible;

			personalizeAdsProgressBar.Visibility = newslettersProgressBar.Visibility 
												 = offersAndPromotionsProgressBar.Visibility 
												 = viewModel.Loading ? ViewStates.Visible : ViewStates.Gone;
		}

		private void UpdateConsentSwitches()
		{
			personalizeAdsSwitch.Checked      = viewModel.PersonalizeAds;
			newslettersSwitch.Checked         = viewModel.Newsletters;
			offersAndPromotionsSwitch.Checked = viewModel.MarketingAndPromotions;
		}

		#endregion
	}
}
