/*
 * Builds the purchase-complete dialog, whose message names the purchased plan in bold and whose
 * done button returns to the premium route. The plan wording comes from the description of the
 * product being purchased, else from a description saved in application settings, else from the
 * member's active subscription, else a generic wording. OnCreateView stops taps outside the dialog
 * from closing it.
 */
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V4.Content.Res;
using Android.Text;
using Android.Views;
using Android.Widget;
using IxsaZo.Android.Activities;
using IxsaZo.Android.Views;
using static IxsaZo.Api.IxsaZoAPI;

namespace IxsaZo.Android.Fragments
{
	public class PurchaseCompleteDialogFragment : global::Android.Support.V4.App.DialogFragment
	{
		private IxsaZoApplication app;

		public override Dialog OnCreateDialog(Bundle savedInstanceState)
		{
			app = ((Application)Activity.Application).App;

			var builder = new AlertDialog.Builder(Activity);
			var view  = Activity.LayoutInflater.Inflate(Resource.Layout.DialogPurchaseComplete, null);
			var purchaseCompleteDialog = builder.Create();

			// Set custom dialog view
			purchaseCompleteDialog.SetView(view);

			string subscriptionDuration = string.Empty;
			string congratumationText = string.Empty;

			var sessionStorage = IxsaZo.Support.SettingsStorage.ApplicationSettings;

			// The null-conditional chain yields null when there is no activity, no manager or no
			// product being purchased.
			var purchanseDesctiption = ((MainActivity)Activity)?.IapManager?.ProductBeingPurchased?.Description;

			if (purchanseDesctiption == null && 
				sessionStorage.ContainsKey("InAppPurchaseManager.RecentPurchaseDescription"))
			{
				purchanseDesctiption = sessionStorage["InAppPurchaseManager.RecentPurchaseDescription"] as string;

				// The saved description is removed once read, so it serves at most one dialog.
				sessionStorage.Remove("InAppPurchaseManager.RecentPurchaseDescription");
			}

			if (purchanseDesctiption != null)
			{
				// Matching is case-sensitive and ordinal. A description containing "trial"
				// overrides any monthly or annual wording chosen just before, so "monthly trial"
				// ends with the trial message.
				if (purchanseDesctiption.Contains("month"))
				{
					subscriptionDuration = Resources.GetString(Resource.String.InAppPurchase_SubscriptionMonthly) + "\n";

					congratumationText = Resources.GetString(Resource.String.InAppPurchase_PurchaseCompleteMainMessage,
															 subscriptionDuration);
				}
				else if (purchanseDesctiption.Contains("annual"))
				{
					subscriptionDuration = Resources.GetString(Resource.String.InAppPurchase_SubscriptionAnnual) + "\n";

					congratumationText = Resources.GetString(Resource.String.InAppPurchase_PurchaseCompleteMainMessage,
															 subscriptionDuration);
				}

				if (purchanseDesctiption.Contains("trial"))
				{
					subscriptionDuration = Resources.GetString(Resource.String.InAppPurchase_SubscriptionTrial) + "\n";

					congratumationText = Resources.GetString(Resource.String.InAppPurchase_TrialPurchaseCompleteMainMessage,
															 subscriptionDuration);
				}
			}
			else
			{
				// With no description at all, the first subscription whose Status equals "active"
				// decides the wording. A two-year term uses the BiAnnualTrial string, other yearly
				// terms use the annual one, and any other unit sets nothing here.
				var activeSub = app.MemberSession?.Member.Subscriptions?.
													Find(sub => sub.Status.Equals("active"));

				if (activeSub != null)
				{
					switch (activeSub.TermUnit)
					{
						case Subscription.UnitSubscriptionDuration.Month:

							subscriptionDuration = Resources.GetString(Resource.String.InAppPurchase_SubscriptionMonthly) + "\n";
							congratumationText = Resources.GetString(Resource.String.InAppPurchase_PurchaseCompleteMainMessage,
																	 subscriptionDuration);
							break;

						case Subscription.UnitSubscriptionDuration.Year:

							if (activeSub.TermDuration == 2)
							{
								subscriptionDuration = Resources.GetString(Resource.String.InAppPurchase_SubscriptionBiAnnualTrial) + "\n";
								congratumationText = Resources.GetString(Resource.String.InAppPurchase_PurchaseCompleteMainMessage,
																		 subscriptionDuration);

							}
							else
							{
								subscriptionDuration = Resources.GetString(Resource.String.InAppPurchase_SubscriptionAnnual) + "\n";
								congratumationText = Resources.GetString(Resource.String.InAppPurchase_PurchaseCompleteMainMessage,
																		 subscriptionDuration);
							}
							break;
					}

					// A trial subscription replaces whatever wording its term unit produced with
					// the trial message.
					if(activeSub.Trial)
					{
						subscriptionDuration = Resources.GetString(Resource.String.InAppPurchase_SubscriptionTrial) + "\n";
						congratumationText = Resources.GetString(Resource.String.InAppPurchase_TrialPurchaseCompleteMainMessage,
																 subscriptionDuration);
					}
				}
			}

			// Empty text means no branch above matched, so the generic subscription wording is
			// used.
			if (string.IsNullOrEmpty(congratumationText))
			{
				subscriptionDuration = Resources.GetString(Resource.String.InAppPurchase_SubscriptionGeneric) + "\n";

				congratumationText = Resources.GetString(Resource.String.InAppPurchase_PurchaseCompleteMainMessage,
														 subscriptionDuration);
			}

			// The duration text already ends in a newline, so the colon goes after the whole
			// message, not after the duration.
			congratumationText += ":";

			// The bold span covers exactly the inserted duration text, which is found by an
			// ordinal search in the finished message.
			var subscriptionDurationBeginningIndex = congratumationText.IndexOf(subscriptionDuration, System.StringComparison.Ordinal);
			var subscriptionDurationEndingIndex = subscriptionDurationBeginningIndex + subscriptionDuration.Length;
			var spannableString = new SpannableString(congratumationText);
			var boldFont = ResourcesCompat.GetFont(Activity, Resource.Font.BTWGrotesk_Bold);
			spannableString.SetSpan(new CustomTypefaceSpan(boldFont), subscriptionDurationBeginningIndex, subscriptionDurationEndingIndex, SpanTypes.ExclusiveExclusive);

			view.FindViewById<TextView>(Resource.Id.DialogPurchaseComplete_MainMessage).
				 SetText(spannableString, TextView.BufferType.Spannable);

			// The done button closes the dialog first and then navigates to the premium route.
			view.FindViewById<TextView>(Resource.Id.DialogPurchaseComplete_DoneButton).Click += (sender, args) =>
			{
				purchaseCompleteDialog.Dismiss();
				Support.Util.Go(Route.Premium);
			};

			return purchaseCompleteDialog;
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstance)
		{
			// Dialog can be null at this point, hence the null-conditional; when it exists, a
			// touch outside no longer cancels it.
			Dialog?.SetCanceledOnTouchOutside(false);
			return base.OnCreateView(inflater, container, savedInstance);
		}
	}
}
