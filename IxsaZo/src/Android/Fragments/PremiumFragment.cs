/*
 * Drives the premium subscription screen. It picks a never-premium, expired or active section from
 * the view model's state, fills in the promoted price and button texts, and sends taps either to
 * in-app billing or to a web page that carries a single-sign-on token. InitLayout is the central
 * refresh: it runs once when the view is created and again when trial eligibility, the view
 * model's state or active subscription, or the purchase manager's available subscriptions change.
 * Purchase manager state changes move to processing or result screens, and a succeeded purchase
 * seen on resume leaves the screen through GetOut. A web page that has not opened yet is kept in
 * webpageBeingOpened, saved in the instance bundle and retried in OnResume.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.Content.Res;
using Android.Text;
using Android.Views;
using Android.Widget;
using IxsaZo.Android.Billing;
using IxsaZo.Android.Support;
using IxsaZo.Android.ViewModels;
using IxsaZo.Android.Views;
using IxsaZo.Logging;
using IxsaZo.Support;
using IxsaZo.ViewModels;

namespace IxsaZo.Android.Fragments {
	[SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification = "manualCts and purchaseUrlNavigator are disposed along with the Activity")]
	public class PremiumFragment : ContentFragment {
		private const bool DebugShowIAPWithoutGooglePlay = false;

		/// <summary>
		/// Bundle key under which a pending web page is stored as the integer value of its enum.
		/// </summary>
		private const string WebpageBeingOpenedKey = "WebpageBeingOpenedKey";
		private                 Application  androidApp;
		private                 IxsaZoApplication app;
		private                 LinearLayout neverPremiumLinearLayout;
		private                 LinearLayout premiumExpiredLinearLayout;
		private                 LinearLayout premiumActiveLinearLayout;
		private                 Button subscribeButton;
		private                 TextView highlightedPriceLabel;
		private                 TextView highlightedPriceDurationLabel;
		private                 TextView expiredHighlightedPriceLabel;
		private                 TextView expiredHighlightedPriceDurationLabel;
		private                 TextView billRecurrenceTextView;
		private                 Button viewAllPlansButton;
		private                 TextView renewalDateTextView;
		private                 TextView renewalDateLabelTextView;
		private                 TextView termEndingDateLabelTextView;
		private                 Button manageSubscriptionButton;
		private                 TextView premiumMembershipText;
		private                 TextView youreListeningText;
		private                 TextView enjoyText;
		private                 TextView usedAnotherAccount;
		private                 TextView usedIosAccount;
		private                 TextView expirationDateLabelTextView;
		private                 TextView renewalMembershipTextView;
		private                 TextView gettingDetailsText;
		private                 TextView activeText;
		private                 RelativeLayout loadingSpinner;
		private                 TextView upsellParagraph3Label;
		private                 TextView upsellParagraph4Label;
		/// <summary>
		/// Chosen once in OnCreate: an external browser navigator for Amazon builds when the config
		/// asks for it, otherwise a web view navigator.
		/// </summary>
		private                 IPurchaseUrlNavigator purchaseUrlNavigator;

		private IxsaZo.Android.ViewModels.PremiumViewModelAndroid viewModel;

		private readonly Logger logger = LogManager.GetLogger("PremiumFragment");

		/// <summary>
		/// Set when a web page is requested and cleared once the page is handed to an attached
		/// Activity. A value still present on resume or restore means the page never opened, for
		/// example because the fragment detached while the token was being fetched.
		/// </summary>
		private WebpageToOpen? webpageBeingOpened;

		public PremiumFragment()
			: base(Resource.Layout.content_premium, Route.PremiumPath) {
		}

		/// <summary>
		/// Lets a caller ask that, after a successful purchase, GetOut only pops back and does not
		/// also go to the channels route.
		/// </summary>
		public PremiumFragment(bool returnAfterPurchase)
			: base(Resource.Layout.content_premium, Route.PremiumPath) {
			ReturnAfterPurchase = returnAfterPurchase;
		}

		/// <summary>
		/// Read only by GetOut, which clears it after one use.
		/// </summary>
		public bool ReturnAfterPurchase { private get; set; }

		/// <summary>
		/// True when the running build comes from the Amazon store. Such builds hide the subscribe
		/// button and make purchases through the web page.
		/// </summary>
		private bool IsFromAmazon { get => Application.Instance.AppStore == Application.AppStores.Amazon; }

		#region Activity Lifecycle

		public override void OnCreate(Bundle savedInstanceState) {
			base.OnCreate(savedInstanceState);

			Title = Resources.GetString(Resource.String.premium_title);

			// The Activity's application object is cast to the app's own Application type, which
			// exposes the shared IxsaZoApplication and the store the build came from.
			androidApp = (Application) Activity.Application;
			app     = androidApp.App;
			viewModel = new IxsaZo.Android.ViewModels.PremiumViewModelAndroid(Activity);

			// Attached here and removed in OnDestroy, so trial eligibility changes reach
			// InitLayout for the fragment's lifetime, not only for its view's lifetime.
			app.PropertyChanged += AppOnPropertyChanged;

			// Track which purchase URL navigator to use
			purchaseUrlNavigator = (Config.Instance.NavigateToExternalBrowserForPurchase && IsFromAmazon)
				? new ExternalBrowserPurchaseNavigator()
				: new WebViewPurchaseNavigator();

			// Records a screen-open event with Flurry and a premium page visit with AppsFlyer. The
			// AppsFlyer event carries an empty value dictionary.
			FlurryHelper.OpenScreenEvent.LogEvent(FlurryHelper.PremiumScreens.Overview);
			var appsflyerEventValues = new System.Collections.Generic.Dictionary<string, Java.Lang.Object>();
			Com.Appsflyer.AppsFlyerLib.Instance.TrackEvent(this.Context, "premium_page_visit",appsflyerEventValues);
		}

		public override void OnDestroy() {
			base.OnDestroy();

			// The view model is created in OnCreate and disposed here, so it lives as long as the
			// fragment rather than its view.
			viewModel.Dispose();

			app.PropertyChanged -= AppOnPropertyChanged;
		}

		public override async void OnResume() {
			base.OnResume();
			// A purchase that finished while this screen was in the background leaves the state at
			// Succeeded. Resetting to idle before leaving keeps a later resume from leaving again.
			if (MainActivity.IapManager.State == InAppPurchaseManager.PurchaseState.Succeeded) {
				MainActivity.IapManager?.ResetToIdle();
				await GetOut();
			} else {
				// Retries a page whose opening was interrupted, including one read back from the
				// saved bundle in OnCreateView.
				if (webpageBeingOpened.HasValue) {
					OpenWebpage(webpageBeingOpened.Value);
				}
			}
		}

		#endregion

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) {
			base.OnCreateView(inflater, container, savedInstanceState);

			neverPremiumLinearLayout      = this.FindViewById<LinearLayout>(Resource.Id.linear_layout_never_premium);
			premiumExpiredLinearLayout    = this.FindViewById<LinearLayout>(Resource.Id.linear_layout_premium_expired);
			subscribeButton               = this.FindViewById<Button>(Resource.Id.button_subscribe);
			highlightedPriceLabel         = this.FindViewById<TextView>(Resource.Id.label_highlighted_price);
			highlightedPriceDurationLabel = this.FindViewById<TextView>(Resource.Id.label_highlighted_price_duration);
			expiredHighlightedPriceLabel = this.FindViewById<TextView>(Resource.Id.label_expired_highlighted_price);
			expiredHighlightedPriceDurationLabel = this.FindViewById<TextView>(Resource.Id.label_expired_highlighted_price_duration);
			billRecurrenceTextView        = this.FindViewById<TextView>(Resource.Id.text_view_bill_recurrence);
			viewAllPlansButton            = this.FindViewById<Button>(Resource.Id.button_view_all_plans);
			premiumActiveLinearLayout     = this.FindViewById<LinearLayout>(Resource.Id.linear_layout_premium_active);
			termEndingDateLabelTextView   = this.FindViewById<TextView>(Resource.Id.label_term_end_date);
			renewalDateTextView           = this.FindViewById<TextView>(Resource.Id.label_renewal_date);
			renewalDateLabelTextView   = this.FindViewById<TextView>(Resource.Id.label_renewal_date_label);
			manageSubscriptionButton      = this.FindViewById<Button>(Resource.Id.button_manage_subscription);
			premiumMembershipText         = this.FindViewById<TextView>(Resource.Id.text_view_premium_membership);
			youreListeningText            = this.FindViewById<TextView>(Resource.Id.text_view_youre_listening);
			enjoyText                     = this.FindViewById<TextView>(Resource.Id.text_view_enjoy);
			expirationDateLabelTextView   = this.FindViewById<TextView>(Resource.Id.label_expiration_date);
			usedAnotherAccount            = this.FindViewById<TextView>(Resource.Id.text_used_another_account);
			usedIosAccount                = this.FindViewById<TextView>(Resource.Id.text_used_ios_account);
			renewalMembershipTextView     = this.FindViewById<TextView>(Resource.Id.text_view_renewal_membership);
			gettingDetailsText            = this.FindViewById<TextView>(Resource.Id.text_getting_details);
			activeText                    = this.FindViewById<TextView>(Resource.Id.active_text);
			loadingSpinner                = this.FindViewById<RelativeLayout>(Resource.Id.loadingSpinner);
			upsellParagraph3Label         = this.FindViewById<TextView>(Resource.Id.upsellParagraph3Label);
			upsellParagraph4Label         = this.FindViewById<TextView>(Resource.Id.upsellParagraph4Label);

			// Upsell points 3 and 4 are formatted only when both labels exist in the inflated
			// layout.
			if (upsellParagraph3Label != null && upsellParagraph4Label != null) {
				FormatUpsellPoints();
			}

			manageSubscriptionButton.Click += OpenSubscriptionInfoPage;
			subscribeButton.Click               += SubscribeButtonOnClick;
			viewAllPlansButton.Click            += ViewAllPlansOnClick;

			// This handler and the purchase manager handler write to views, so they are attached
			// together with the view and detached in OnDestroyView.
			viewModel.PropertyChanged              += ViewModelOnPropertyChanged;
			MainActivity.IapManager.PropertyChanged += IapManagerOnPropertyChanged;

			// Fills the views from the current state straight away; later changes arrive through
			// the property change handlers.
			InitLayout();

			// Retrieve page being opened from bundle
			if (savedInstanceState != null && savedInstanceState.ContainsKey(WebpageBeingOpenedKey)) {
				// The enum was stored as an int in OnSaveInstanceState and is cast back here.
				// Without the key, any pending page is cleared.
				webpageBeingOpened = (WebpageToOpen) savedInstanceState.GetInt(WebpageBeingOpenedKey);
			} else {
				webpageBeingOpened = null;
			}

			return RootView;
		}

		public override void OnDestroyView() {
			base.OnDestroyView();

			viewModel.PropertyChanged              -= ViewModelOnPropertyChanged;
			MainActivity.IapManager.PropertyChanged -= IapManagerOnPropertyChanged;
		}

		public override void OnSaveInstanceState(Bundle outState) {
			base.OnSaveInstanceState(outState);

			// Removing the key when nothing is pending keeps a page from an earlier save from
			// being reopened after a restore.
			if (webpageBeingOpened.HasValue) {
				outState.PutInt(WebpageBeingOpenedKey, (int) webpageBeingOpened.Value);
			} else {
				outState.Remove(WebpageBeingOpenedKey);
			}
		}

		/// <summary>
		/// Makes each given view visible.
		/// </summary>
		private static void Show(params View[] views) {
			foreach (var v in views) {
				v.Visibility = ViewStates.Visible;
			}
		}

		/// <summary>
		/// Uses Gone rather than Invisible, so hidden views take no space in the layout.
		/// </summary>
		private static void Hide(params View[] views) {
			foreach (var v in views) {
				v.Visibility = ViewStates.Gone;
			}
		}

		/// <summary>
		/// Builds styled text for upsell points 3 and 4. Each full resource string has its price
		/// substring highlighted in the accent color with the bold font by the HighlightText
		/// extension, and the result is set as formatted text.
		/// </summary>
		private void FormatUpsellPoints() {
			String unmodifiedText = Resources.GetString(Resource.String.fmt_premium_listener_point_03);
			var spannableString = new SpannableString(unmodifiedText);

			spannableString.HighlightText(
				Activity, unmodifiedText, Resources.GetString(Resource.String.fmt_premium_point3_price), 
				Resource.Color.accent_color, Resource.Font.exo2bold, TypefaceStyle.Bold);
			upsellParagraph3Label.TextFormatted = spannableString;

			String unmodifiedTextPoint4 = Resources.GetString(Resource.String.fmt_premium_listener_point_04);
			var spannableStringPoint4 = new SpannableString(unmodifiedTextPoint4);

			spannableStringPoint4.HighlightText(
				Activity, unmodifiedTextPoint4, Resources.GetString(Resource.String.fmt_premium_point4_price),
				Resource.Color.accent_color, Resource.Font.exo2bold, TypefaceStyle.Bold);
			upsellParagraph4Label.TextFormatted = spannableStringPoint4;
		}

		/// <summary>
		/// Trial eligibility decides which section an expired user sees and what the subscribe
		/// button and recurrence texts say, so a change to it rebuilds the layout.
		/// </summary>
		private void AppOnPropertyChanged(object sender, PropertyChangedEventArgs args) {
			switch (args.PropertyName) {
				case nameof(IxsaZoApplication.MobileTrialEligible):
					InitLayout();
					break;
			}
		}

		/// <summary>
		/// Waits 100 ms, then pops the back stack. When the screen was opened to return after a
		/// purchase, it clears that flag and stops there; otherwise it also navigates to the
		/// channels route.
		/// </summary>
		private async Task GetOut() {
			await Task.Delay(100);
			MainActivity?.OnBackPressed();
			if (ReturnAfterPurchase) {
				ReturnAfterPurchase = false;
				return;
			}

			Util.Go(Route.Channels);
		}

		/// <summary>
		/// Bolds the highlighted part of the active subscription's description. For example, the
		/// description "Monthly premium plan" with highlight "premium" gives index 8 and end 15, so
		/// characters 8 to 14 get the bold typeface.
		/// </summary>
		private void UpdatePremiumDescription() {
			if (viewModel.ActiveSubscription == null) {
				premiumMembershipText.SetText(Resource.String.premium_membership_unknown);
			} else {
				var subscriptionDescription = viewModel.ActiveSubscription.SubscriptionDescription;
				var highlightText = viewModel.ActiveSubscription.HighlightedSubscriptionDescription;
				
				var index = subscriptionDescription.IndexOf(highlightText, StringComparison.Ordinal);
				var stringEnd = index + highlightText.Length;

				var spanText = new SpannableString(subscriptionDescription);
				spanText.SetSpan(new CustomTypefaceSpan(ResourcesCompat.GetFont(Activity, Resource.Font.exo2bold)), index, stringEnd, SpanTypes.ExclusiveExclusive);
				premiumMembershipText.SetText(spanText, TextView.BufferType.Spannable);
			}
		}

		private void SetUpButtons() {
			// Builds from stores other than Google Play get a generic label and never show the
			// plans button. The branches below apply to Google Play only.
			if (androidApp.AppStore != Application.AppStores.GooglePlay) {
				subscribeButton.Text = Resources.GetString(Resource.String.premium_get_premium);
				Hide(viewAllPlansButton);
				return;
			}

			// Only a null list hides the plans button; an empty list still shows it.
			viewAllPlansButton.Visibility = viewModel.AvailableSubscriptions != null ? ViewStates.Visible : ViewStates.Gone;
			// Trial-eligible users see the promoted subscription's trial day count when it has
			// one; a 7-day trial fills the count format with 7. Otherwise they get the generic
			// try-it-now label.
			if (app.MobileTrialEligible) {
				var trialDayCount = viewModel.PromotedSubscription?.TrialDurationDays;
				subscribeButton.Text = trialDayCount.HasValue
					? Resources.GetString(Resource.String.subscribe_button_with_count, trialDayCount.Value)
					: Resources.GetString(Resource.String.button_premium_try_it_now);
			} else if (viewModel.AvailableSubscriptions != null) {
				// For active premium the button text is left unchanged.
				if (viewModel.State != PremiumViewModel.PremiumState.ActivePremium) {
					subscribeButton.Text = Resources.GetString(Resource.String.button_get_premium);
				}
			} else {
				subscribeButton.Text = Resources.GetString(Resource.String.premium_get_premium);
			}
		}

		private void OpenSubscriptionInfoPage(object sender, EventArgs e) {
			FlurryHelper.ManageSubscriptionTapEvent.LogEvent();

			// Subscriptions bought from this app with the current Google account are managed on
			// the Play Store account page. Any other subscription, or none, goes to the web
			// subscription info page with an SSO token.
			if (viewModel.ActiveSubscription?.WasPurchasedWithThisGoogleAccountFromThisApp == true) {
				Intent intent = new Intent(Intent.ActionView);
				intent.SetData(global::Android.Net.Uri.Parse(Config.Instance.PlayStoreAccountUri.AbsoluteUri));
				StartActivity(intent);
			} else {
				OpenWebpage(WebpageToOpen.SubscriptionInfo);
			}
		}

		/// <summary>
		/// A new state or active subscription can change the section shown and the description, so
		/// both trigger a full layout refresh.
		/// </summary>
		private void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs args) {
			switch (args.PropertyName) {
				case nameof(PremiumViewModel.State):
				case nameof(PremiumViewModelAndroid.ActiveSubscription):
					InitLayout();
					break;
			}
		}

		private void IapManagerOnPropertyChanged(object sender, PropertyChangedEventArgs e) {
			switch (e.PropertyName) {
				case nameof(InAppPurchaseManager.State):
					// Processing opens the processing screen, and the two finished states navigate
					// to PaymentFailedFragment. Other states change nothing here.
					switch (MainActivity?.IapManager?.State) {
						case InAppPurchaseManager.PurchaseState.Processing:
							MainActivity.NavigateTo(new PremiumProcessingFragment());
							break;
						case InAppPurchaseManager.PurchaseState.Succeeded:
						case InAppPurchaseManager.PurchaseState.Failed:
							MainActivity.NavigateTo(new PaymentFailedFragment());
							break;
					}
					break;
				// The available subscriptions feed the promoted price and the button texts, so the
				// layout is rebuilt.
				case nameof(InAppPurchaseManager.AvailableSubscriptions):
					InitLayout();
					break;
			}
		}

		private void InitLayout() {
			// The description is refreshed for every state except the enum's default value.
			if (viewModel.State != default(PremiumViewModel.PremiumState)) {
				UpdatePremiumDescription();
			}

			// Populate pricing details
			if (viewModel.State != PremiumViewModel.PremiumState.ActivePremium) {
				// The never-premium and expired price labels are written together, so whichever
				// section is visible shows the same promoted price.
				var promotedSubscription = viewModel.PromotedSubscription;
				if (promotedSubscription == null) {
					highlightedPriceLabel.Visibility = expiredHighlightedPriceLabel.Visibility = ViewStates.Gone;
					highlightedPriceDurationLabel.Visibility = expiredHighlightedPriceDurationLabel.Visibility = ViewStates.Gone;
				} else {
					highlightedPriceLabel.Visibility = expiredHighlightedPriceLabel.Visibility = ViewStates.Visible;
					highlightedPriceDurationLabel.Visibility = expiredHighlightedPriceDurationLabel.Visibility = ViewStates.Visible;
					highlightedPriceLabel.Text = expiredHighlightedPriceLabel.Text = promotedSubscription.FormattedPrice;
				}

				// With no duration from the view model, including when there is no promoted
				// subscription, the duration falls back to the lowercase month string before it is
				// put into the per_arg format.
				var billDurationString = viewModel.GetDisplaySubscriptionDuration(promotedSubscription)?.ToLower();
				billDurationString ??= Resources.GetString(Resource.String.month).ToLower();
				highlightedPriceDurationLabel.Text = expiredHighlightedPriceDurationLabel.Text = Resources.GetString(Resource.String.per_arg, billDurationString);
			}

			// Show one of the main sections for the premium status
			switch (viewModel.State) {
				case PremiumViewModel.PremiumState.NeverBeenPremium:
					SetupStatuslessLayout();
					break;
				case PremiumViewModel.PremiumState.ExpiredPremium:
					// Expired users who are eligible for a trial again get the never-premium
					// section, with its trial wording, instead of the expired one.
					if (app.MobileTrialEligible) {
						SetupStatuslessLayout();
					} else {
						SetupExpiredPremiumLayout();
					}
					break;
				case PremiumViewModel.PremiumState.ActivePremium:
					SetupActivePremiumLayout();
					break;
			}

			// Hide subscription items if this is the Amazon store
			if (IsFromAmazon) {
				// Runs after the section setup, which may have just shown these views, so Amazon
				// builds end up without them.
				Hide(subscribeButton, billRecurrenceTextView);
			}
		}

		/// <summary>
		/// Shows the never-premium section. Its recurrence text names the trial duration when the
		/// user is trial-eligible and a duration is available, and otherwise uses the unlimited
		/// wording.
		/// </summary>
		private void SetupStatuslessLayout() {
			Hide(premiumExpiredLinearLayout, premiumActiveLinearLayout);
			Show(neverPremiumLinearLayout, subscribeButton, billRecurrenceTextView, viewAllPlansButton);
			if (app.MobileTrialEligible) { // User is not premium but probably downloaded the app and hasn't gone through the trial yet
				var promotedSubscription = viewModel.PromotedSubscription;
				var durationString = viewModel.GetFormattedTrialDuration(promotedSubscription);
				if (durationString != null) {
					billRecurrenceTextView.Text = Resources.GetString(Resource.String.premium_billing_recurrence_trial_subscribe, durationString.ToLower());
				} else {
					billRecurrenceTextView.SetText(Resource.String.premium_billing_recurrence_unlimited);
				}
			} else {
				billRecurrenceTextView.SetText(Resource.String.premium_billing_recurrence_unlimited);
			}
			// Runs after Show, so SetUpButtons can still hide the plans button or relabel the
			// subscribe button.
			SetUpButtons();
		}

		/// <summary>
		/// Picks one of five arrangements of the active section: details still loading, a
		/// non-mobile subscription, a mobile one not from Google Play, a Google Play one from
		/// another account or app, and one bought from this app with this account. Each branch both
		/// hides and shows views because every refresh must undo the previous arrangement.
		/// </summary>
		private void SetupActivePremiumLayout() {
			// The renewal date is written before branching; the loading branch hides it.
			renewalDateTextView.Text = viewModel.RenewalDate;
			var activeSubscription = viewModel.ActiveSubscription;
			// Shows the spinner and the getting-details text until the view model has subscription
			// details.
			if (activeSubscription == null) {
				// No subscription info is currently available, so just show a loading message
				Hide(
					activeText, neverPremiumLinearLayout, premiumExpiredLinearLayout, subscribeButton, termEndingDateLabelTextView, expirationDateLabelTextView,
					renewalDateLabelTextView, renewalDateTextView, youreListeningText, enjoyText, usedAnotherAccount, usedIosAccount, billRecurrenceTextView,
					viewAllPlansButton, renewalMembershipTextView, manageSubscriptionButton
				);
				Show(gettingDetailsText, loadingSpinner, premiumActiveLinearLayout);
			} else if (!activeSubscription.IsMobileSubscription) {
				Hide(
					gettingDetailsText, loadingSpinner, neverPremiumLinearLayout, premiumExpiredLinearLayout, subscribeButton, billRecurrenceTextView,
					viewAllPlansButton, usedAnotherAccount, usedIosAccount, termEndingDateLabelTextView, renewalMembershipTextView
				);
				Show(activeText, renewalDateTextView, youreListeningText, enjoyText, premiumActiveLinearLayout, manageSubscriptionButton);
				// Auto-renewing subscriptions label the date as a renewal date, and others label
				// the same date as an expiration date.
				if (activeSubscription.IsAutoRenewing) {
					Hide(expirationDateLabelTextView);
					Show(renewalDateLabelTextView);
				} else {
					Hide(renewalDateLabelTextView);
					Show(expirationDateLabelTextView);
				}
			} else if (!activeSubscription.IsGooglePlaySubscription) {
				// A sub that was purchased on iOS. Translate that for the user
				Hide(
					gettingDetailsText, loadingSpinner, neverPremiumLinearLayout, premiumExpiredLinearLayout, subscribeButton, billRecurrenceTextView,
					viewAllPlansButton, expirationDateLabelTextView, usedAnotherAccount, renewalDateLabelTextView, renewalMembershipTextView, manageSubscriptionButton
				);
				Show(activeText, renewalDateTextView, youreListeningText, enjoyText, premiumActiveLinearLayout, usedIosAccount, termEndingDateLabelTextView);
			} else if (!activeSubscription.WasPurchasedWithThisGoogleAccountFromThisApp) {
				// A sub that was purchased from another App Store withe other Google Account. Translate that for the user
				Hide(
					gettingDetailsText, loadingSpinner, neverPremiumLinearLayout, premiumExpiredLinearLayout, subscribeButton, billRecurrenceTextView,
					viewAllPlansButton, expirationDateLabelTextView, usedIosAccount, renewalDateLabelTextView, renewalMembershipTextView, manageSubscriptionButton
				);
				Show(activeText, renewalDateTextView, youreListeningText, enjoyText, premiumActiveLinearLayout, usedAnotherAccount, termEndingDateLabelTextView);

				// Display the subscription source network in the info message
				if (activeSubscription.WasPurchasedFromThisApp) {
					usedAnotherAccount.Text = Resources.GetString(Resource.String.premium_subscription_purchased_with_another_account);
				} else if (activeSubscription.SubscriptionOriginNetworkName != null) {
					usedAnotherAccount.Text = Resources.GetString(Resource.String.premium_subscription_purchased_with_another_network, activeSubscription.SubscriptionOriginNetworkName);
				} else {
					usedAnotherAccount.Text = Resources.GetString(Resource.String.premium_subscription_purchased_with_another_network_nickname);
				}
			} else {
				// Default. Sub was purchased from this android app with this Google Account
				Hide(
					gettingDetailsText, loadingSpinner, neverPremiumLinearLayout, premiumExpiredLinearLayout, subscribeButton, termEndingDateLabelTextView,
					usedAnotherAccount, usedIosAccount, billRecurrenceTextView, viewAllPlansButton, renewalMembershipTextView
				);
				Show(activeText, renewalDateTextView, youreListeningText, enjoyText, premiumActiveLinearLayout, manageSubscriptionButton);
				if (activeSubscription.IsAutoRenewing) {
					Hide(expirationDateLabelTextView);
					Show(renewalDateLabelTextView);
				} else {
					Hide(renewalDateLabelTextView);
					Show(expirationDateLabelTextView);
				}
			}
		}

		/// <summary>
		/// Shows the expired section and lets SetUpButtons set the subscribe button label and the
		/// visibility of the plans button.
		/// </summary>
		private void SetupExpiredPremiumLayout() {
			Hide(neverPremiumLinearLayout, premiumActiveLinearLayout);
			Show(premiumExpiredLinearLayout, subscribeButton, billRecurrenceTextView, viewAllPlansButton);

			// Populate subscription operators
			SetUpButtons();
		}

		private void SubscribeButtonOnClick(object sender, EventArgs e) {
			// In-app billing is used only outside Amazon and when at least one subscription is
			// available. A null or empty list falls back to the web purchase page.
			if (!IsFromAmazon && (viewModel?.AvailableSubscriptions?.Count ?? 0) != 0) {
				viewModel.SubscribeTo(viewModel.PromotedSubscription);
			} else {
				OpenWebpage(WebpageToOpen.PurchasePage);
			}
		}

		private void ViewAllPlansOnClick(object sender, EventArgs args) {
			Util.Go(Route.PremiumPlans);
		}

		/// <summary>
		/// Declared async void so click handlers and OnResume can call it without awaiting. The
		/// page is recorded first and cleared only after it is handed to an attached Activity. A
		/// cancelled token request through MainActivity.ManualCts is logged and leaves the page
		/// pending for the next resume.
		/// </summary>
		private async void OpenWebpage(WebpageToOpen page) {
			try {
				webpageBeingOpened = page;

				switch (page) {
					case WebpageToOpen.SubscriptionInfo:
						var subUri = Config.Instance.PremiumSubscriptionUri;
						var subUriWithSso = await app.AddSSOTokenToUri(subUri, MainActivity.ManualCts.Token, true);
						// The fragment may have detached while the token was being fetched; in
						// that case the page stays pending.
						if (Activity != null) {
							Util.OpenUrlInWebView(Activity, subUriWithSso.AbsoluteUri, false);
							webpageBeingOpened = null;
						}

						break;

					case WebpageToOpen.PurchasePage:
						var premiumUri = Config.Instance.PremiumUri;
						var premiumUriWithSso = await app.AddSSOTokenToUri(premiumUri, MainActivity.ManualCts.Token, true);
						if (Activity != null) {
							// The navigator chosen in OnCreate decides whether the URL opens in an
							// external browser or a web view.
							purchaseUrlNavigator.OpenPurchaseUrl(Activity, premiumUriWithSso.AbsoluteUri);
							webpageBeingOpened = null;
						}

						break;

					default:
						logger.Error($"Unknown values for {nameof(page)}: \"{0}\"", page);
						return;
				}
			} catch (OperationCanceledException) {
				logger.Debug("OpenWebpage: canceled");
			}
		}

		/// <summary>
		/// Values are saved as ints in the instance bundle, so reordering them would change what a
		/// restored state means.
		/// </summary>
		private enum WebpageToOpen {
			SubscriptionInfo,
			PurchasePage
		}
	}
}
