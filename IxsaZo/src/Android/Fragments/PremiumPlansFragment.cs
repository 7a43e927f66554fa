/*
 * Lists the premium subscription plans as inflated cards and navigates away when the purchase
 * state changes. Each time the view is created or resumed, PopulatePremiumData clears the
 * container and rebuilds one card per product from the view model, putting the promoted product
 * first. A PlanViewHolder wraps each card's widgets; its write-only properties fill the labels,
 * and the card's subscribe click is passed on to the view model's SubscribeTo for that product.
 * The purchase manager's PropertyChanged handler is attached in OnCreate and detached in
 * OnDestroy, so it stays live for the fragment's whole lifetime, not only while its view is shown.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using IxsaZo.Android.Billing;
using IxsaZo.Android.ViewModels;
using IxsaZo.Annotations;
using static IxsaZo.Support.FlurryHelper;
using PremiumViewModel = IxsaZo.Android.ViewModels.PremiumViewModelAndroid;

namespace IxsaZo.Android.Fragments
{
	public class PremiumPlansFragment : ContentFragment
	{
		private ScrollView scrollView;
		private ViewGroup loadingContainer;
		private ViewGroup plansContainer;
		private PremiumViewModel viewModel;
		private InAppPurchaseManager iapManager;

		public PremiumPlansFragment() : base(Resource.Layout.FragmentPremiumPlans, "premium-plans") { }

		public PremiumPlansFragment(IntPtr a, JniHandleOwnership b) : base(a, b) { }

		/// <summary>
		/// Inflates a fresh card with no parent and fills it through the holder's object
		/// initializer. indicateNoTrial is narrowed so only plans without their own trial get the
		/// no-trial wording: HaveAnyTrial true and sub.HasTrial false gives IndicateNoTrial true,
		/// while a plan with a trial always gets false. The initializer order matters, because
		/// HasTrial is set before BillingTerm and TrialDuration, so the trial explanation and
		/// button text are only completed once the duration arrives.
		/// </summary>
		private PlanViewHolder BuildPlanView(PremiumViewModel.ProductData sub, bool indicateNoTrial)
		{
			var view = LayoutInflater.FromContext(Activity).Inflate(Resource.Layout.ComponentPlanView, null);

			return new PlanViewHolder(Activity, view)
				   {
					   PlanName             = sub.Name,
					   Price                = sub.FormattedPrice,
					   PriceTerm            = viewModel.GetDisplaySubscriptionDuration(sub),
					   HasTrial             = sub.HasTrial,
					   IndicateNoTrial      = indicateNoTrial && !sub.HasTrial,
					   SavingPercent        = sub.SavingPercent,
					   BillingTerm          = viewModel.GetDisplayBillingTerm(sub),
					   TrialDuration        = viewModel.GetFormattedTrialDuration(sub)
				   };
		}

		#region Overridden methods

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			Title      = Resources.GetString(Resource.String.NavigationGoPremium_Title);
			viewModel  = new PremiumViewModel(Activity);
			iapManager = InAppPurchaseManager.GetInstance(Activity);

			iapManager.PropertyChanged += IapManagerOnPropertyChanged;

			OpenScreenEvent.LogEvent(PremiumScreens.AllProducts);
		}
		
		public override void OnDestroy()
		{
			base.OnDestroy();

			viewModel.Dispose();
			
			iapManager.PropertyChanged -= IapManagerOnPropertyChanged;
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView(inflater, container, savedInstanceState);

			scrollView     = FindViewById<ScrollView>(Resource.Id.PremiumPlans_ScrollView);
			plansContainer = FindViewById<ViewGroup>(Resource.Id.PremiumPlans_PlansContainer);
			loadingContainer        = FindViewById<ViewGroup>(Resource.Id.PremiumPlans_LoadingContainer);

			PopulatePremiumData();

			return RootView;
		}

		public override void OnResume()
		{
			base.OnResume();
			
			PopulatePremiumData();
		}

		public override bool OnBackPressed()
		{
			Support.Util.Go(Route.Premium);
			return true;
		}

		#endregion

		/// <summary>
		/// Called from both OnCreateView and OnResume, so it first removes the existing cards;
		/// without that the list would be duplicated on every resume. It then hides the loading
		/// area and shows the scroll view in every case, even when no plans were added.
		/// </summary>
		private void PopulatePremiumData()
		{
			plansContainer.RemoveAllViews();

			var subs = new List<PremiumViewModel.ProductData>();
			// The promoted plan is added first and then removed from the rest by Except, so it
			// appears once and on top.
			if (viewModel.PromotedSubscription != null)
				subs.Add(viewModel.PromotedSubscription);

			// Except drops the promoted entry by ProductData equality and also yields each
			// remaining element only once, so duplicates within AvailableSubscriptions collapse
			// too.
			subs.AddRange(viewModel.AvailableSubscriptions.Except(subs));

			subs.ForEach(sub =>
			{
				var planView = BuildPlanView(sub, viewModel.HaveAnyTrial);
				// The lambda captures this iteration's sub, so each card subscribes to its own
				// product.
				planView.SubscribeClick += (s, a) => viewModel.SubscribeTo(sub);

				plansContainer.AddView(planView.ItemView);
			});

			loadingContainer.Visibility = ViewStates.Gone;
			scrollView.Visibility  = ViewStates.Visible;
		}

		/// <summary>
		/// Only State changes are handled: Processing opens the processing screen, Failed or Idle
		/// open the payment-failed screen, and any other state is ignored here.
		/// </summary>
		private void IapManagerOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
		{
			if (args.PropertyName == nameof(iapManager.State))
			{
				switch (iapManager.State)
				{
					case InAppPurchaseManager.PurchaseState.Processing:
						MainActivity.NavigateTo(new PremiumProcessingFragment());
						break;

					case InAppPurchaseManager.PurchaseState.Failed:
					case InAppPurchaseManager.PurchaseState.Idle:
						MainActivity.NavigateTo(new PaymentFailedFragment());
						break;
				}
			}
		}

		/// <summary>
		/// Wraps one inflated plan card. billingTerm, trialDuration, hasTrial and indicateNoTrial
		/// are cached so the trial text and button label can be rebuilt from whichever values have
		/// been set so far.
		/// </summary>
		private class PlanViewHolder
		{
			readonly Context      context;
			readonly TextView     savingLabel;
			readonly View         savingLabelRibbonImageView;
			readonly TextView     planNameLabel;
			readonly TextView     priceLabel;
			readonly TextView     priceTermLabel;
			readonly TextView     trialExplanationLabel;
			readonly Button       subscribeButton;

			string billingTerm;
			string trialDuration;
			bool   hasTrial;
			bool   indicateNoTrial;

			public PlanViewHolder(Context context, View itemView)
			{
				this.context = context;
				ItemView     = itemView;

				savingLabel                = itemView.FindViewById<TextView>(Resource.Id.ComponentPlanView_SavingLabel);
				savingLabelRibbonImageView = itemView.FindViewById<View>(Resource.Id.ComponentPlanView_SavingLabelRibbon);
				planNameLabel              = itemView.FindViewById<TextView>(Resource.Id.ComponentPlanView_PlanNameLabel);
				priceLabel                 = itemView.FindViewById<TextView>(Resource.Id.ComponentPlanView_PriceLabel);
				priceTermLabel             = itemView.FindViewById<TextView>(Resource.Id.ComponentPlanView_PriceTermLabel);
				trialExplanationLabel      = itemView.FindViewById<TextView>(Resource.Id.ComponentPlanView_TrialExplanationLabel);
				subscribeButton            = itemView.FindViewById<Button>(Resource.Id.ComponentPlanView_SubscribeButton);

				// Relays button clicks to SubscribeClick, with a null check for a holder that has
				// no subscribers.
				subscribeButton.Click += (s, a) => SubscribeClick?.Invoke(s, a);
			}

			/// <summary>
			/// This event is raised when the subscription is accepted by the user.
			/// </summary>
			public event EventHandler SubscribeClick;

			public View ItemView { get; }

			public string PlanName
			{
				set { planNameLabel.Text = value; }
			}

			public string BillingTerm
			{
				set
				{
					// Only a changed value triggers a refresh, and the explanation is still left
					// alone until the trial duration is known as well.
					if (billingTerm != value)
					{
						billingTerm = value;
						UpdateTrialExplanation();
					}
				}
			}

			public string Price
			{
				set { priceLabel.Text = value; }
			}

			public string PriceTerm
			{
				// The value is lower-cased with the current culture before it goes into the format
				// string, so a null value throws.
				set { priceTermLabel.Text = context.Resources.GetString(Resource.String.PremiumPlans_PriceTermWithTerm, value.ToLower()); }
			}

			public bool HasTrial
			{
				set
				{
					hasTrial = value;
					
					// The explanation label is shown only for plans with a trial; its text is
					// filled in later by UpdateTrialExplanation.
					trialExplanationLabel.Visibility = value 
													  ? ViewStates.Visible 
													  : ViewStates.Gone;
					
					UpdateSubscribeButton();
				}
			}

			public bool IndicateNoTrial
			{
				set
				{
					indicateNoTrial = value;
					UpdateSubscribeButton();
				}
			}

			public string TrialDuration
			{
				set
				{
					if (trialDuration != value)
					{
						trialDuration = value;

						// Without a trial, the duration is cached but neither the label nor the
						// button is refreshed.
						if (hasTrial)
						{
							UpdateTrialExplanation();
							UpdateSubscribeButton();
						}
					}
				}
			}
			
			[CanBeNull]
			public int? SavingPercent
			{
				set
				{
					// The label and its ribbon share one visibility; null hides both and leaves
					// the previous text in place.
					savingLabel.Visibility = savingLabelRibbonImageView.Visibility = value == null 
																					? ViewStates.Gone 
																					: ViewStates.Visible;

					if (value == null) return;

					// Invariant formatting keeps the number as plain digits, so 25 becomes "25"
					// before it is inserted into the localized format.
					savingLabel.Text = context.Resources.GetString(Resource.String.PremiumPlans_SavingPercentage, 
																   value.Value.ToString(CultureInfo.InvariantCulture));
				}
			}

			private void UpdateTrialExplanation()
			{
				// All three values are required; if any is missing, the label keeps its current
				// text.
				if (!hasTrial ||
					billingTerm == null ||
					trialDuration == null)
					return;

				trialExplanationLabel.Text = context.Resources.GetString(Resource.String.PremiumPlans_TrialExplanation, 
																		 billingTerm, trialDuration.ToLower());
			}

			private void UpdateSubscribeButton()
			{		
				int resourceId;

				// A trial plan gets the trial wording; otherwise the no-trial wording is used when
				// another plan has a trial, else the plain label. trialDuration is passed as the
				// format argument in every case and can still be null, for example when HasTrial
				// sets the text before TrialDuration is assigned.
				if (hasTrial)
					resourceId = Resource.String.PremiumPlans_SubscribeWithTrialButton;
				else
					resourceId = indicateNoTrial 
								 ? Resource.String.PremiumPlans_SubscribeWitOutTrialButton 
								 : Resource.String.PremiumPlans_SubscribeButton;

				subscribeButton.Text = context.Resources.GetString(resourceId, trialDuration);
			}
		}
	}
}
