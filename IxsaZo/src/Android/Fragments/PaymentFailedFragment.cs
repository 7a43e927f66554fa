/*
 * Shows the screen displayed after a premium purchase fails, with buttons to retry, contact
 * support or pick another plan. The retry path depends on MainActivity.IapManager.State. In the
 * ApiFailed state the pending transaction is resubmitted and the change-plan button is hidden;
 * otherwise the product being purchased is bought again through Google Play. Both retry paths then
 * move to the processing screen, while change plan and the back button return to the premium
 * route. The view model is created in OnCreate and disposed in OnDestroy.
 */
using System;
using Android.OS;
using Android.Views;
using Android.Widget;
using IxsaZo.Android.Billing;
using IxsaZo.Android.Support;
using IxsaZo.Logging;
using IxsaZo.ViewModels;

namespace IxsaZo.Android.Fragments
{
    public class PaymentFailedFragment : ContentFragment
    {
        private readonly Logger logger = LogManager.GetLogger("PaymentFailedFragment");

        private IxsaZoApplication app;
        private PremiumViewModel viewModel;
        private Button tryAgainButton;
        private Button contactSupportButton;
        private Button changePlanButton;

        public PaymentFailedFragment() : base(Resource.Layout.premium_error, "failedpayment")
        {
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Title = Resources.GetString(Resource.String.payment);

            app = ((Application) Activity.Application).App;
            viewModel = new PremiumViewModel();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            // The view model is disposed here, pairing with its creation in OnCreate.
            viewModel.Dispose();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            
            tryAgainButton = FindViewById<Button>(Resource.Id.tryPaymentAgainButton);
            tryAgainButton.Click += TryPurchaseAgain;

            contactSupportButton = FindViewById<Button>(Resource.Id.contactSupport);
            contactSupportButton.Click += ContactSupport;

            changePlanButton = FindViewById<Button>(Resource.Id.changePlanButton);
            changePlanButton.Click += ChangePlan;

            // When the state is ApiFailed the retry resubmits the pending transaction, and the
            // change-plan button is hidden.
            changePlanButton.Visibility = MainActivity.IapManager.State == InAppPurchaseManager.PurchaseState.ApiFailed ? ViewStates.Gone : ViewStates.Visible;

            return RootView;
        }

        public override bool OnBackPressed()
        {
            // Back returns to the premium route and reports the press as handled by returning
            // true.
            Support.Util.Go(Route.Premium);
            return true;
        }

        private void TryPurchaseAgain(object sender, EventArgs e)
        {
            // In the ApiFailed state the pending transaction is resubmitted instead of starting a
            // new Google Play purchase of ProductBeingPurchased.
            if (MainActivity.IapManager.State == InAppPurchaseManager.PurchaseState.ApiFailed)
            {
                logger.Info("Trying submitting payment to our API again");
                MainActivity.IapManager.CheckAndProcessPendingTransaction();
            }
            else
            {
                logger.Info("Trying to make the purchase from Google Play again");
                MainActivity.IapManager.BuyProduct(MainActivity, MainActivity.IapManager.ProductBeingPurchased);
            }

            // The processing screen is shown after either retry path.
            MainActivity.NavigateTo(new PremiumProcessingFragment(), true, false);
        }

        private void ContactSupport(object sender, EventArgs e)
        {
            var subject = Resources.GetString(Resource.String.expiringDownloads);
            // The latest Google Play error is formatted into the extra text passed on to the
            // support route.
            var extra = Resources.GetString(Resource.String.messageExtra,  MainActivity.IapManager.LatestGooglePlayError);

            Support.Util.Go(Route.SupportWithSubjectAndExtra(subject, extra));
        }

        private void ChangePlan(object sender, EventArgs e)
        {
            Support.Util.Go(Route.Premium);
        }
    }
}
