/*
 * Drives the app's InAppPurchaseManager against BillingService, whose Listings and
 * PurchasesAllowed switch are static and shared across tests. For that reason the constructor sets
 * two subscription listings, and Dispose clears them, resets PurchasesAllowed and closes the main
 * screen. Dispose also fails the test if any uncaught exception reached the main looper since
 * construction. Each test first signs in a new member and connects the store through
 * SignedInWithTheStoreConnected. It then buys by call, by buy link or by handing
 * HandleActivityResult a result, and checks the manager's State and, after a session refresh, the
 * member's premium status.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Com.Android.Vending.Billing;
using IxsaZo.Android.Activities;
using IxsaZo.Android.Billing;
using IxsaZo.Android.ViewModels;
using IxsaZo.Support;
using Xunit;
using Activity = global::Android.App.Activity;
using Looper = global::Android.OS.Looper;
using Intent = global::Android.Content.Intent;
using Result = global::Android.App.Result;

namespace IxsaZo.Tests.Android
{
    /// <summary>
    /// The in-app purchase through Google Play's billing service (its stand-in answers unpaid) and
    /// the premium screen's products.
    /// </summary>
    [Collection(ServiceCollection.Name)]
    public sealed class BillingTests : IDisposable
    {
        /// <summary>
        /// Request code the tests pass to HandleActivityResult as the purchase's own; results under
        /// a different code are expected to be ignored.
        /// </summary>
        private const int BillingRequestCode = 42367;

        private readonly ServiceFixture service;
        /// <summary>
        /// Number of uncaught exceptions already on the main looper when this test instance is
        /// built; Dispose checks only those added since.
        /// </summary>
        private readonly int crashes = Looper.MainLooper.UncaughtExceptions.Count;

        public BillingTests(ServiceFixture service)
        {
            this.service = service;
            // Monthly costs 7.99 with a P7D trial, and yearly costs 59.99 with a P1W trial. One
            // week is 7 days, the trial length the premium test expects.
            BillingService.Listings["premium_monthly"] = Listing("premium_monthly", 7990000, "P7D");
            BillingService.Listings["premium_yearly"] = Listing("premium_yearly", 59990000, "P1W");
        }

        public void Dispose()
        {
            BillingService.Listings.Clear();
            BillingService.PurchasesAllowed = false;
            // Closing runs on the main looper, and the started intents are then run, so screens
            // left by a failed test do not carry over to the next one.
            Looper.MainLooper.Invoke(() => service.Host.Top<MainActivity>()?.FinishAffinity());
            service.Host.RunStartedIntents(TimeSpan.FromMilliseconds(100));
            Assert.Empty(Looper.MainLooper.UncaughtExceptions.Skip(crashes));
        }

        /// <summary>
        /// Builds one subscription listing's JSON. Doubled braces are literal braces, and the price
        /// is the micros divided by a million, shown with two decimals after a literal dollar sign,
        /// so 7990000 gives $7.99 beside price_amount_micros 7990000.
        /// </summary>
        private static string Listing(string sku, long priceMicros, string trial) =>
            $"{{\"productId\":\"{sku}\",\"type\":\"subs\",\"price\":\"${priceMicros / 1e6:0.00}\",\"price_amount_micros\":{priceMicros},\"price_currency_code\":\"USD\",\"freeTrialPeriod\":\"{trial}\"}}";

        /// <summary>
        /// Signs a new member in and connects the store as the main screen does: the app binds
        /// Google Play's billing service and the host hands it the service's binder. The store's
        /// products and purchases are then loaded, once for each; the test goes on when the store
        /// has been quiet for a while.
        /// </summary>
        private async Task<InAppPurchaseManager> SignedInWithTheStoreConnected()
        {
            var store = InAppPurchaseManager.GetInstance(service.Host.Application);
            var changed = DateTime.UtcNow;
            // Every property change moves this timestamp, so the wait below can tell when the
            // store has gone quiet.
            void OnChanged(object sender, PropertyChangedEventArgs args) => changed = DateTime.UtcNow;
            store.PropertyChanged += OnChanged;
            await service.SignInNewMember();
            // Initialize runs on the main looper. Running the started intents afterwards delivers
            // the bound billing service.
            Looper.MainLooper.Invoke(store.Initialize);
            service.Host.RunStartedIntents(TimeSpan.FromMilliseconds(10));
            // Reset here so the half-second quiet period counts from after the binding, not from
            // before sign-in.
            changed = DateTime.UtcNow;
            await ServiceFixture.Eventually(() => store.AvailableSubscriptions?.Count == 2 && DateTime.UtcNow - changed > TimeSpan.FromSeconds(0.5));
            // The handler is removed so it does not outlive this helper, and the store is reset to
            // idle so every test starts from the idle state.
            store.PropertyChanged -= OnChanged;
            store.ResetToIdle();
            return store;
        }

        [Fact]
        public async Task ThePremiumScreenPricesThePlansProductsFromTheStoreAndPromotesThePopularOne()
        {
            var store = await SignedInWithTheStoreConnected();
            // Only subscriptions were listed, so no consumables are offered.
            Assert.True(store.AvailableConsumables == null || store.AvailableConsumables.Count == 0);
            // Installed from Google Play, the app offers a new member the trial of the promoted plan.
            Assert.Equal(IxsaZo.Android.Application.AppStores.GooglePlay, service.Host.Application.AppStore);
            Assert.True(service.App.MobileTrialEligible);

            var premium = new PremiumViewModelAndroid(service.Host.Application);

            Assert.Equal(new[] { "premium_monthly", "premium_yearly" }, premium.AvailableSubscriptions.Select(p => p.Sku).OrderBy(s => s));
            Assert.Equal("premium_yearly", premium.PromotedSubscription.Sku);
            var monthly = premium.AvailableSubscriptions.Single(p => p.Sku == "premium_monthly");
            var yearly = premium.AvailableSubscriptions.Single(p => p.Sku == "premium_yearly");
            Assert.Null(monthly.SavingPercent);
            // 37 matches the listings: twelve months at 7.99 cost 95.88, and 59.99 is about 37.4%
            // less. Monthly has no saving against itself.
            Assert.Equal(37, yearly.SavingPercent);
            // Taken from the yearly listing's P1W trial.
            Assert.Equal(7, yearly.TrialDurationDays);
            Assert.True(premium.HaveAnyTrial);

            // The premium page offers that trial.
            service.Host.Launch("https://www.station.example/premium");
            service.Host.RunStartedIntents(TimeSpan.FromMilliseconds(300));
            var main = service.Host.Top<MainActivity>();
            try
            {
                var page = main.ActiveFragment.View;
                // The subscribe button counts the 7 trial days. The recurrence line uses the
                // yearly trial duration in lower case.
                Assert.Equal(main.GetString(Resource.String.subscribe_button_with_count, 7), page.FindViewById<global::Android.Widget.Button>(Resource.Id.button_subscribe).Text);
                Assert.Equal(main.GetString(Resource.String.premium_billing_recurrence_trial_subscribe, premium.GetFormattedTrialDuration(yearly).ToLower()),
                    page.FindViewById<global::Android.Widget.TextView>(Resource.Id.text_view_bill_recurrence).Text);
                // A member who was never premium sees the upsell alone.
                Assert.All(new[] { Resource.Id.button_manage_subscription, Resource.Id.label_renewal_date, Resource.Id.label_expiration_date, Resource.Id.label_term_end_date, Resource.Id.loadingSpinner, Resource.Id.text_getting_details },
                    id => Assert.False(ServiceFixture.Shown(page.FindViewById(id))));
            }
            finally
            {
                // Closed in finally, so a failed assertion still leaves no main screen behind for
                // Dispose or the next test.
                Looper.MainLooper.Invoke(main.FinishAffinity);
                service.Host.RunStartedIntents(TimeSpan.FromMilliseconds(10));
            }
        }

        [Fact]
        public async Task ABuyTheStoreRefusesFailsAndTheMemberStaysWithoutPremium()
        {
            var store = await SignedInWithTheStoreConnected();

            // Purchases are not allowed at this point, so the buy ends in Failed.
            store.BuyProduct(new Activity(), store.AvailableSubscriptions[0]);

            await ServiceFixture.Eventually(() => store.State == InAppPurchaseManager.PurchaseState.Failed);
            // The session is refreshed on the main looper, so the premium check reads the
            // service's current answer rather than the session held before the buy.
            await Looper.MainLooper.Invoke(() => service.App.RefreshMemberSessionAsync(System.Threading.CancellationToken.None));
            Assert.False(service.App.MemberSession.Member.PremiumIsActive());
        }

        /// <summary>
        /// With purchases allowed, the store's purchase screen buys the product and answers the
        /// app with the purchase, which the app hands to the service.
        /// </summary>
        [Fact]
        public async Task APurchaseTheServiceRefusesStaysPendingAndTheMemberWithoutPremium()
        {
            var store = await SignedInWithTheStoreConnected();
            // From here on, the store's purchase screen completes purchases. Dispose sets this
            // back to false.
            BillingService.PurchasesAllowed = true;

            service.Host.Launch("https://www.station.example/iap-buy?product=premium_yearly");
            service.Host.RunStartedIntents(TimeSpan.FromSeconds(1));

            // ApiFailed rather than Failed: the store completed the purchase and the service
            // refused it.
            await ServiceFixture.Eventually(() => store.State == InAppPurchaseManager.PurchaseState.ApiFailed);
            // The store recorded exactly one subscription purchase, which places the failure after
            // the store, at the service.
            Assert.Single(BillingService.GetPurchases(3, null, "subs", null).GetStringArrayList("INAPP_PURCHASE_DATA_LIST"));
            // The refused purchase stays saved under this settings key.
            Assert.True(SettingsStorage.ApplicationSettings.ContainsKey("InAppPurchaseManager.PendingPurchase"));
            await Looper.MainLooper.Invoke(() => service.App.RefreshMemberSessionAsync(System.Threading.CancellationToken.None));
            Assert.False(service.App.MemberSession.Member.PremiumIsActive());
        }

        [Fact]
        public async Task ABuyLinkAsksTheStoreForTheProductsBuyIntent()
        {
            var store = await SignedInWithTheStoreConnected();

            service.Host.Launch("https://www.station.example/iap-buy?product=premium_yearly");
            service.Host.RunStartedIntents(TimeSpan.FromSeconds(1));

            // The store, unpaid, refuses the buy intent it is asked for.
            await ServiceFixture.Eventually(() => store.State == InAppPurchaseManager.PurchaseState.Failed);
            // The manager still holds the product named by the link's product parameter.
            Assert.Equal("premium_yearly", store.ProductBeingPurchased.ProductId);
        }

        [Fact]
        public async Task TheStoresScreenClosedOrFailingEndsThePurchaseWithoutTheService()
        {
            var store = await SignedInWithTheStoreConnected();

            // An OK result carrying response code 6 fails the purchase and keeps 6 as the latest
            // store error.
            Looper.MainLooper.Invoke(() => store.HandleActivityResult(BillingRequestCode, Result.Ok, new Intent().PutExtra("RESPONSE_CODE", 6)));
            Assert.Equal(InAppPurchaseManager.PurchaseState.Failed, store.State);
            Assert.Equal(6, store.LatestGooglePlayError);

            // A cancelled result brings the manager back to idle.
            Looper.MainLooper.Invoke(() => store.HandleActivityResult(BillingRequestCode, Result.Canceled, null));
            Assert.Equal(InAppPurchaseManager.PurchaseState.Idle, store.State);

            // A result under another request code is ignored, so the state stays idle instead of
            // turning Failed.
            Looper.MainLooper.Invoke(() => store.HandleActivityResult(BillingRequestCode + 1, Result.Ok, new Intent().PutExtra("RESPONSE_CODE", 6)));
            Assert.Equal(InAppPurchaseManager.PurchaseState.Idle, store.State);
        }
    }
}
