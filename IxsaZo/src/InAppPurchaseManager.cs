/*
 * Connects to the Play Store in-app billing service, loads product details and the user's owned
 * purchases, starts purchase flows, and sends each completed purchase to the app's backend before
 * consuming it. The constructor binds the service, and the connection callback stores it and runs
 * RefreshProducts; a change to the app's InAppProducts also triggers a refresh. BuyProduct starts
 * the Play purchase screen, and the host activity must pass its result to HandleActivityResult,
 * which parses the purchase and hands it to ProcessTransaction. ProcessTransaction posts to the
 * backend, polls the payment status and sets State. Every billing call reads the shared service
 * field, which stays null while the service is disconnected.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using IxsaZo.Android;
using IxsaZo.Annotations;
using IxsaZo.Api;
using IxsaZo.Logging;
using IxsaZo.Support;
using Com.Android.Vending.Billing;
using Xamarin;
using Environment = System.Environment;

namespace IxsaZo
{
    public class InAppPurchaseManager: Java.Lang.Object, INotifyPropertyChanged, IServiceConnection
    {
        /// <summary>
        /// Used both to launch the purchase screen and to filter results in HandleActivityResult,
        /// so results carrying any other request code are ignored.
        /// </summary>
        private const int BillingRequestCode = 42367;

        /// <summary>
        /// Polling limits for ProcessTransaction: after each status check it waits 5 seconds for
        /// checks 1 to 6 and 10 seconds for checks 7 to 30. At most that is 6×5 + 24×10 = 270
        /// seconds of delay, plus the time the API calls take.
        /// </summary>
        private const int MaximumChecks = 30;
        private const int ChecksBeforeSlowingDown = 6;
        private const int ShortDelaySeconds = 5;
        private const int LongDelaySeconds = 10;

        /// <summary>
        /// Billing API version passed to every call on the service.
        /// </summary>
        private const int GoogleBillingApi = 3;

        /// <summary>
        /// Used to bind and unbind the service and to supply the package name for every billing
        /// call.
        /// </summary>
        private readonly global::Android.Content.Context context;
        private readonly Logger logger = LogManager.GetLogger("InAppPurchaseManager");
        /// <summary>
        /// Supplies the product list, the plan key, the member session and the API client; its
        /// PropertyChanged is subscribed in the constructor.
        /// </summary>
        private readonly IxsaZoApplication app = Android.Application.Instance.App;
        
        /// <summary>
        /// Null until OnServiceConnected runs and again after a disconnect; each billing call
        /// checks it inside its background task and yields null instead of calling.
        /// </summary>
        private IInAppBillingService service;

        /// <summary>
        /// Backing fields for the notifying properties below. Their setters compare with Equals, so
        /// a newly built List always counts as a change because List compares by reference.
        /// </summary>
        private PurchaseState state;
        private IList<Product> availableSubscriptions;
        private IList<Product> availableConsumables;
        private IList<Purchase> purchasedSubscriptions;
        private IList<Purchase> purchasedProducts;

        public InAppPurchaseManager(global::Android.Content.Context context)
        {
            this.context = context;
            var serviceIntent =
                new Intent("com.android.vending.billing.InAppBillingService.BIND").SetPackage("com.android.vending");

            // Binding completes asynchronously, so service is still null when the constructor
            // returns and products load only once OnServiceConnected fires. Dispose undoes this
            // bind.
            context.BindService(serviceIntent, this, Bind.AutoCreate);

            // Lets a new product list from the app trigger RefreshProducts without another call
            // from outside.
            app.PropertyChanged += AppOnPropertyChanged;
        }

        /// <summary>
        /// Set only from a nonzero response code in HandleActivityResult; failures from
        /// GetBuyIntent or the backend leave it unchanged.
        /// </summary>
        public int LatestGooglePlayError { get; set; }

        /// <summary>
        /// Starts as Idle, the enum default. The private setter is only used to move to Processing,
        /// Failed or Succeeded, each raising PropertyChanged once.
        /// </summary>
        public PurchaseState State {
            get { return state; }
            private set {
                if (Equals(value, state)) return;
                state = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Set when BuyProduct starts and never cleared afterwards, so it still holds the last
        /// product after a failure.
        /// </summary>
        public Product ProductBeingPurchased { get; private set; }

        public IList<Product> AvailableSubscriptions {
            get { return availableSubscriptions; }
            private set {
                if (Equals(value, availableSubscriptions)) return;
                availableSubscriptions = value;
                OnPropertyChanged();
            }
        }

        public IList<Product> AvailableConsumables {
            get { return availableConsumables; }
            private set {
                if (Equals(value, availableConsumables)) return;
                availableConsumables = value;
                OnPropertyChanged();
            }
        }

        public IList<Purchase> PurchasedSubscriptions {
            get { return purchasedSubscriptions; }
            private set {
                if (Equals(value, purchasedSubscriptions)) return;
                purchasedSubscriptions = value;
                OnPropertyChanged();
            }
        }

        public IList<Purchase> PurchasedProducts {
            get { return purchasedProducts; }
            private set {
                if (Equals(value, purchasedProducts)) return;
                purchasedProducts = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Must be called from the host activity's result callback. The purchase JSON and its
        /// signature from the Play result are kept together because ProcessTransaction sends both
        /// to the backend.
        /// </summary>
        public void HandleActivityResult(int requestCode, Result resultCode, Intent data)
        {
            // Ignore if it is not the request code we are waiting for
            if (requestCode != BillingRequestCode) return;

            // The default of -1 makes a missing response code count as a failure, like any nonzero
            // Play code.
            var response = data.GetIntExtra("RESPONSE_CODE", -1);
            if (response != 0)
            {
                logger.Error("Purchase failed with response code {0}", response);
                LatestGooglePlayError = response;
                State = PurchaseState.Failed;
                return;
            }

            var purchaseData = data.GetStringExtra("INAPP_PURCHASE_DATA");
            var purchaseSignature = data.GetStringExtra("INAPP_DATA_SIGNATURE");

            logger.Debug("Purchase data: {0}, Purchase signature: {1}", purchaseData, purchaseSignature);

            var purchase = purchaseData == null ? null : purchaseData.FromJson<Purchase>();
            if (purchase != null)
            {
                purchase.PurchaseSignature = purchaseSignature;
                // Keeps the exact JSON text received, so the backend gets the same string the
                // signature came with, not a re-serialized copy.
                purchase.RawPurchase = purchaseData;
            }

            logger.Info("Purchased '{0}'", purchase == null ? null : purchase.ProductId);

            // Only a purchase with a product id goes on to the backend; otherwise the flow ends in
            // Failed.
            if (purchase != null && purchase.ProductId.Length > 0)
                ProcessTransaction(purchase);
            else
            {
                logger.Error("We have empty data for our subscription, can't be processed");
                State = PurchaseState.Failed;
            }
        }

        private void AppOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Only a change to the product list causes a reload; other app property changes are
            // ignored.
            if (args.PropertyName == "InAppProducts")
                RefreshProducts();
        }

        /// <summary>
        /// Declared async void, so callers cannot await it and learn the outcome only through State
        /// and the later activity result.
        /// </summary>
        public async void BuyProduct(Activity activity, Product product)
        {
            State = PurchaseState.Processing;
            ProductBeingPurchased = product;

            var memberId = Android.Application.Instance.App.MemberSession?.Member?.Id;
            // A fresh random value for each purchase attempt, placed in the developer payload.
            var nonce = new Java.Security.SecureRandom().NextLong();

            // Doubled braces escape literal braces in string.Format; for member id 17 and nonce 42
            // the payload is {"member_id":17,"nonce":42}.
            var payload = string.Format(@"{{""member_id"":{0},""nonce"":{1}}}", memberId, nonce);

            Bundle buyIntentBundle = null;
            PendingIntent pendingIntent;

            try
            {
                // Runs the billing call off the UI thread. With no service the bundle is null,
                // GetInt then throws, and the catch below sets Failed.
                buyIntentBundle = await Task.Run(
                    () => service == null ? null : service.GetBuyIntent(
                        GoogleBillingApi, context.ApplicationContext.PackageName,
                        product.ProductId, product.Type, payload)
                );

                var responseCode = buyIntentBundle.GetInt("RESPONSE_CODE");
                if (responseCode != 0)
                {
                    logger.Error("GetBuyIntent failed with response code {0}", responseCode);
                    State = PurchaseState.Failed;
                    return;
                }

                pendingIntent = (PendingIntent) buyIntentBundle.GetParcelable("BUY_INTENT");
            }
            catch (Exception e)
            {
                State = PurchaseState.Failed;
                logger.ErrorException("Error getting buy intent", e);
                Insights.Report(e, "iabMethod", "GetBuyIntent");
                return;
            }

            // Opens the Play purchase screen. State stays Processing until its result is passed to
            // HandleActivityResult with BillingRequestCode.
            activity.StartIntentSenderForResult(pendingIntent.IntentSender, BillingRequestCode,
                                                new Intent(), 0, 0, 0);
        }

        public void OnServiceConnected(ComponentName name, IBinder binder)
        {
            logger.Debug("Billing service connected");
            // Wraps the raw binder in the billing interface before any call is made, then loads
            // products right away.
            service = IInAppBillingServiceStub.AsInterface(binder);

            RefreshProducts();
        }

        public void OnServiceDisconnected(ComponentName name)
        {
            logger.Debug("Billing service disconnected");
            // Later billing calls see null and produce null bundles rather than calling a dead
            // binder.
            service = null;
        }

        /// <summary>
        /// Runs four queries in order: subscription details, one-time product details, owned
        /// subscriptions, then owned one-time products. A failing detail query ends the method,
        /// while a failing owned-subscription query only logs and the method continues. Any thrown
        /// exception, including one from a null bundle, is logged and reported.
        /// </summary>
        private async void RefreshProducts()
        {
            // Get valid products to check skus and left that information at products
            if (app.InAppProducts == null)
                return;

            var skus = new Bundle();
            // The same SKU list is sent for both the subs and inapp queries, and each query
            // returns details only for SKUs of its own type.
            skus.PutStringArrayList("ITEM_ID_LIST", app.InAppProducts.Select(product => product.Sku).ToList());

            Bundle productDetailsSubs = null;
            Bundle productDetailsConsumables = null;
            Bundle purchasedDetailsSubs = null;
            Bundle purchasedDetailsProducts = null;

            try
            {
                // subs
                productDetailsSubs = await Task.Run(
                    () => service == null ? null : service.GetSkuDetails(
                        GoogleBillingApi, context.ApplicationContext.PackageName, "subs", skus));

                var response = productDetailsSubs.GetInt("RESPONSE_CODE");
                if (response != 0)
                {
                    logger.Error("GetSkuDetails for subs failed with response code {0}", response);
                    return;
                }

                var products = productDetailsSubs.GetStringArrayList("DETAILS_LIST");

                // A missing list still replaces the property with an empty list, so bound views
                // stop showing stale products.
                if (products == null)
                {
                    logger.Error("GetSkuDetails for subs didn't return any products");
                    AvailableSubscriptions = new List<Product>();
                }
                else
                {
                    logger.Debug("Obtained subs products: [{0}]", string.Join("\n", products));

                    var availableSubscriptions =
                        products.Select(Serialization.FromJson<Product>).ToList();

                    AvailableSubscriptions = availableSubscriptions;
                }

                productDetailsConsumables = await Task.Run(
                    () => service == null ? null : service.GetSkuDetails(
                        GoogleBillingApi, context.ApplicationContext.PackageName, "inapp", skus));

                response = productDetailsConsumables.GetInt("RESPONSE_CODE");
                if (response != 0)
                {
                    logger.Error("GetSkuDetails for inapp failed with response code {0}", response);
                    return;
                }

                products = productDetailsConsumables.GetStringArrayList("DETAILS_LIST");

                if (products == null)
                {
                    logger.Error("GetSkuDetails for inapp didn't return any products");
                    AvailableConsumables = new List<Product>();
                }
                else
                {
                    logger.Debug("Obtained inapp products: [{0}]", string.Join("\n", products));

                    var availableConsumables =
                        products.Select(Serialization.FromJson<Product>).ToList();

                    AvailableConsumables = availableConsumables;
                }

                // Get a user's subscriptions
                purchasedDetailsSubs = await Task.Run(
                    () => service == null ? null : service.GetPurchases(
                        GoogleBillingApi, context.ApplicationContext.PackageName, "subs", null));

                response = purchasedDetailsSubs.GetInt("RESPONSE_CODE");
                if (response != 0)
                {
                    logger.Error("GetPurchases forsubs failed with response code{0}", response);
                }
                else
                {
                    products = purchasedDetailsSubs.GetStringArrayList("INAPP_PURCHASE_DATA_LIST");
                    var signatures = purchasedDetailsSubs.GetStringArrayList("INAPP_DATA_SIGNATURE_LIST");

                    // When nothing is owned, PurchasedSubscriptions is left as it was rather than
                    // cleared.
                    if (products == null || products.Count() == 0)
                    {
                        logger.Error("GetPurchases for subs didn't return any products");
                    }
                    else
                    {
                        logger.Debug("Obtained purchased subs products: {0}", string.Join("\n", products));
                        logger.Debug("Obtained signatures for these subs: {0}", string.Join("\n", signatures));

                        PurchasedSubscriptions =
                            products.Select(Serialization.FromJson<Purchase>).ToList();

                        // Signatures are paired with purchases by position: the purchase built
                        // from products[1] gets signatures[1] and the raw text products[1].
                        var index = 0;
                        foreach (var product in PurchasedSubscriptions)
                        {
                            product.PurchaseSignature = signatures[index];
                            product.RawPurchase = products[index];
                            index = index + 1;
                        }
                    }
                }

                // Get a user's products
                purchasedDetailsProducts = await Task.Run(
                    () => service == null ? null : service.GetPurchases(
                        GoogleBillingApi, context.ApplicationContext.PackageName, "inapp", null));

                response = purchasedDetailsProducts.GetInt("RESPONSE_CODE");
                if (response != 0)
                {
                    logger.Error("GetPurchases for inapp failed with response code {0}", response);
                    return;
                }

                products = purchasedDetailsProducts.GetStringArrayList("INAPP_PURCHASE_DATA_LIST");
                var productSignatures = purchasedDetailsProducts.GetStringArrayList("INAPP_DATA_SIGNATURE_LIST");

                // When nothing is owned, PurchasedProducts keeps its previous value and nothing is
                // submitted.
                if (products == null || products.Count == 0)
                {
                    logger.Error("GetPurchases for inapp didn't return any products");
                    return;
                }

                logger.Debug("Obtained purchased inapp products: {0}", string.Join("\n", products));
                logger.Debug("Obtained signatures for these purchases: {0}", string.Join("\n", productSignatures));

                PurchasedProducts =
                    products.Select(Serialization.FromJson<Purchase>).ToList();

                // Consume our purchased products
                if (PurchasedProducts?.Count > 0)
                {
                    var index = 0;

                    foreach (var purchasedProduct in PurchasedProducts)
                    {
                        purchasedProduct.PurchaseSignature = productSignatures[index];
                        purchasedProduct.RawPurchase = products[index];
                        index = index + 1;

                        logger.Debug("Attempting to consume inapp product: {0}", purchasedProduct.ProductId);
                        ProcessTransaction(purchasedProduct);
                    }
                }
            }
            catch (Exception exception)
            {
                logger.ErrorException("Error getting available products", exception);
                Insights.Report(exception, "iabMethod", "GetSkuDetails");
            }
        }

        /// <summary>
        /// Waits for the app to be ready and needs a logged-in member and a known plan. It then
        /// submits the raw purchase and signature, polls until the payment is no longer Pending,
        /// sets State and consumes the purchase on success. Any exception along the way sets
        /// Failed.
        /// </summary>
        private async void ProcessTransaction(Purchase transaction)
        {
            await app.WaitForReady();

            if (app.MemberSession?.Member == null)
            {
                logger.Error("Cannot process purchase, member is not logged in");
                return;
            }

            if (app.InAppPlan == null)
            {
                logger.Error("Cannot process purchase, we don't know what plan we are buying");
                return;
            }

            var member = app.MemberSession.Member;

            var productId = transaction.ProductId;
            var purchaseToken = transaction.PurchaseToken;
            var signature = transaction.PurchaseSignature;
            var rawPurchase = transaction.RawPurchase;

            IxsaZoAPI.Payment payment;

            try
            {
                logger.Debug("Submitting productId: {0}, purchaseToken: {1}", productId, purchaseToken);

                // The first response may still be Pending while the backend validates, which the
                // loop below handles.
                payment = await BackgroundableOperation.Perform(
                    async (cancellationToken) =>
                    await IxsaZoAPI.DefaultRetryPolicy.ExecuteAsync(
                        () => app.Api.PurchaseSubscriptionGooglePlay(
                            member, Config.Instance.ProductTypeKey,
                            app.InAppPlan.Key, rawPurchase,
                            signature, cancellationToken)));

                var attempts = MaximumChecks;

                while (payment.Status == IxsaZoAPI.Payment.PaymentStatus.Pending && attempts > 0)
                {
                    // Captured in a local so the retried lambda reads a fixed payment id even
                    // after payment is reassigned.
                    var lastPayment = payment;

                    payment = await IxsaZoAPI.DefaultRetryPolicy.ExecuteAsync(
                                () => app.Api.GetMemberPayment(member, lastPayment.Id));

                    logger.Debug("Payment status: {0}", payment.Status);

                    attempts--;

                    // Trace: after the first check attempts is 29, so 30 - 29 = 1 ≤ 6 gives 5
                    // seconds. After the seventh check attempts is 23, so 7 > 6 gives 10 seconds.
                    var delay = (MaximumChecks - attempts) <= ChecksBeforeSlowingDown
                        ? ShortDelaySeconds
                        : LongDelaySeconds;

                    // The delay runs even after the check that ended Pending, so a finished
                    // payment still waits one interval before the loop exits.
                    await Task.Delay(TimeSpan.FromSeconds(delay));
                }

                logger.Info("Payment status: {0}", payment.Status);

                // A payment still Pending here is not Completed, so it falls into the Failed
                // branch below.
                if (attempts <= 0)
                {
                    logger.Error("Took too long to validate payment");
                }

                if (payment.Status == IxsaZoAPI.Payment.PaymentStatus.Completed)
                {
                    // Set before consuming, so a failed consume does not change State. Its early
                    // return does skip RefreshMemberSession.
                    State = PurchaseState.Succeeded;

                    // Consuming lets the same one-time product be bought again. A null service
                    // yields null, which is treated as a failed consume.
                    var c = await Task.Run(() =>
                        service == null
                            ? null as int?
                            : (int?) service.ConsumePurchase(GoogleBillingApi,
                                                                    context.ApplicationContext.PackageName,
                                                                    transaction.PurchaseToken));
                    if (c == null || c.Value != 0)
                    {
                        logger.Error("ConsumePurchase for {0} failed with response code {1}", transaction.ProductId, c);
                        return;
                    }
                }
                else
                {
                    State = PurchaseState.Failed;
                }

                // Reached after both the Failed branch and a successful consume, so the app
                // reloads the member's state either way.
                app.RefreshMemberSession();
            }
            catch (Exception exception)
            {
                logger.ErrorException("Error submitting payment to the API", exception);
                Insights.Report(exception);

                State = PurchaseState.Failed;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only an explicit dispose unbinds; a finalizer call skips touching the context.
                context.UnbindService(this);
            }

            base.Dispose(disposing);
        }

        [NotifyPropertyChangedInvocator]
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Copies the delegate into a local so a handler removed on another thread cannot cause
            // a null call between the check and the invoke.
            var handler = PropertyChanged;
            if (handler == null) return;
            handler(this, new PropertyChangedEventArgs(propertyName));
        }

        public enum PurchaseState
        {
            Idle,
            Processing,
            Failed,
            Succeeded
        }

        [DataContract]
        public class Product
        {
            [DataMember(Name = "productId")]
            public string ProductId { get; set; }

            [DataMember(Name = "price")]
            public string Price { get; set; }

            [DataMember(Name = "type")]
            public string Type { get; set; }

            [DataMember(Name = "title")]
            public string Title { get; set; }

            [DataMember(Name = "description")]
            public string Description { get; set; }
        }

        [DataContract]
        public class Purchase
        {
            [DataMember(Name = "orderId")]
            public string OrderId { get; set; }

            [DataMember(Name = "productId")]
            public string ProductId { get; set; }

            [DataMember(Name = "purchaseTime")]
            public long PurchaseTime { get; set; }

            [DataMember(Name = "developerPayload")]
            public string DeveloperPayload { get; set; }

            [DataMember(Name = "purchaseToken")]
            public string PurchaseToken { get; set; }

            /// <summary>
            /// These two have no DataMember; code sets them after parsing, from the signature list
            /// and the original JSON text.
            /// </summary>
            public string PurchaseSignature { get; set; }
            public string RawPurchase { get; set; }
        }
    }
}
