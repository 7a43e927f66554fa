/*
 * Shows a waiting screen while a purchase is in progress and moves on when the purchase manager's
 * State changes. Success opens the purchase-complete dialog, failure opens the payment-failed
 * screen, and Idle or any other state returns to the premium route. The state handler is attached
 * in OnCreateView and detached in OnDestroyView, so it is live only while the view exists.
 */
using IxsaZo.Android.Activities;
using IxsaZo.Android.Billing;
using static IxsaZo.Support.FlurryHelper;
using IxsaZo.ViewModels;
using System.ComponentModel;
using Android.OS;
using Android.Views;

namespace IxsaZo.Android.Fragments
{
	public class PremiumProcessingFragment : ContentFragment
	{
		private IxsaZoApplication app;
		private PremiumViewModel viewModel;
		public PremiumProcessingFragment() : base(Resource.Layout.FragmentPremiumProcessing, "processing") { }

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
     
			Title = Resources.GetString(Resource.String.NavigationProcessing_Title);

			app = ((Application)Activity.Application).App;
			
			viewModel = new PremiumViewModel();
		}

		public override void OnDestroy()
		{
			base.OnDestroy();
			
			viewModel.Dispose();
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView(inflater, container, savedInstanceState);

			MainActivity.IapManager.PropertyChanged += IapManagerOnPropertyChanged;

			return RootView;
		}
		
		public override bool OnBackPressed()
		{
			// Returns false only when the purchase state is Succeeded; a null manager gives true,
			// since null is not equal to Succeeded.
			return MainActivity.IapManager?.State != InAppPurchaseManager.PurchaseState.Succeeded;
		}

		public override void OnDestroyView()
		{
			base.OnDestroyView();
			
			MainActivity.IapManager.PropertyChanged -= IapManagerOnPropertyChanged;
		}

		private void IapManagerOnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(MainActivity.IapManager.State))
			{
				switch (MainActivity.IapManager.State)
				{
					case InAppPurchaseManager.PurchaseState.Succeeded:
						ShowPurchaseCompletedDialog();
						break;

					case InAppPurchaseManager.PurchaseState.Failed:
						MainActivity.NavigateTo(new PaymentFailedFragment());
						break;

					case InAppPurchaseManager.PurchaseState.Idle:
					default:
						Support.Util.Go(Route.Premium);
						break;
				}
			}
		}

		/// <summary>
		/// Waits for the application's settings before showing the dialog; as an async void method,
		/// it hands control back to the event handler at the first await.
		/// </summary>
		private async void ShowPurchaseCompletedDialog()
		{
			await app.WaitForSettings();
			var dialog = new PurchaseCompleteDialogFragment();
			dialog.Show(Activity.SupportFragmentManager, "tag");
		}
	}
}
