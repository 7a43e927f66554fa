/*
 * Connects to the Google Play in-app billing service (API version 3), loads the product catalogue
 * and existing purchases, starts purchase flows and forwards completed purchases to the backend
 * API for validation. A single static instance binds the service in Initialize; OnServiceConnected
 * then triggers RefreshProducts, which fills the product lists and may resubmit an active
 * subscription. A purchase goes from BuyProduct through the Play purchase screen to
 * HandleActivityResult, then to ProcessTransaction, which polls the API for payment status. Before
 * submission, the purchase is saved in application settings, so CheckAndProcessPendingTransaction
 * can retry it later for the same member. Progress is exposed through State and the list
 * properties, which raise PropertyChanged when their value changes.
 */
using Android.App;
using Android.Content;
using Android.OS;
using IxsaZo.Api;
using IxsaZo.Support;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Runtime;
using Android.Support.V4.Widget;
using Android.Views;
using IxsaZo.Android.Billing.Core;
using Product = IxsaZo.Android.Billing.Core.Product;
using IxsaZo.Annotations;
using IxsaZo.Android.Support;
using Com.Android.Vending.Billing;
using Java.Lang;
using Java.Security;
using Java.Util;
using Com.Appsflyer;
using Xamarin.Facebook.AppEvents;
using static IxsaZo.Api.IxsaZoAPI;
using Console = System.Console;

namespace IxsaZo.Android.Billing
{
	/// <summary>
	/// Singleton that implements IServiceConnection itself, so it is passed directly to BindService
	/// and receives the connect and disconnect callbacks.
	/// </summary>
	public class InAppPurchaseManager : Java.Lang.Object, INotifyPropertyChanged, IServiceConnection
	{
		/// <summary>
		/// Lifecycle of the current purchase. ApiFailed means the backend submission failed or
		/// could not be attempted, while Failed covers Play errors, payments that did not complete
		/// and errors while checking payment status.
		/// </summary>
		public enum PurchaseState
		{
			Idle,
			Processing,
			ApiFailed,
			Failed,
			Succeeded
		}

		/// <summary>
		/// Settings key holding the description of the last product whose payment the API reported
		/// as Completed.
		/// </summary>
		public const string RecentPurchaseDescription = "InAppPurchaseManager.RecentPurchaseDescription";

		/// <summary>
		/// Play reports prices in micros: a PriceMicros of 4990000 divided by this gives 4.99.
		/// </summary>
		public const float MicrosToMoney = 1000000.0f;

		/// <summary>
		/// Created during type initialization, so the constructor reads Application.Instance.App
		/// before any caller can provide a context.
		/// </summary>
		static InAppPurchaseManager instance = new InAppPurchaseManager ();
		/// <summary>
		/// Together with the member id key below, this holds a purchase that was saved before API
		/// submission. CheckAndProcessPendingTransaction needs both keys before it retries.
		/// </summary>
		const string PendingPurchaseSettingsKey = "InAppPurchaseManager.PendingPurchase";
		const string PendingPurchaseMemberIdSettingsKey = "InAppPurchaseManager.PendingPurchaseMemberId";

		/// <summary>
		/// Item type strings and bundle keys of the Play billing v3 AIDL interface, used for both
		/// requests and responses.
		/// </summary>
		const string GPProductTypeSubscriptions = "subs";
		const string GPProductTypeConsumables = "inapp";
		const string GPItemIdListKey = "ITEM_ID_LIST";
		const string GPResponseCodeKey = "RESPONSE_CODE";
		const string GPDetailListKey = "DETAILS_LIST";
		const string GPInappPurchaseDataListKey = "INAPP_PURCHASE_DATA_LIST";
		const string GPInappDataSignatureListKey = "INAPP_DATA_SIGNATURE_LIST";
		const string GPInappContinuationTokenKey = "INAPP_CONTINUATION_TOKEN";
		const string GPInappPurchaseDataKey = "INAPP_PURCHASE_DATA";
		const string GPInappDataSignatureKey = "INAPP_DATA_SIGNATURE";
		const string GPBuyIntentKey = "BUY_INTENT";

		const int GPResponseCodeSuccess = 0;

		/// <summary>
		/// Passed to StartIntentSenderForResult, so that HandleActivityResult ignores results meant
		/// for other requests.
		/// </summary>
		const int BillingRequestCode = 42367;

		/// <summary>
		/// The status poll runs at most this many times. The first six checks wait the short delay
		/// and later checks wait the long one.
		/// </summary>
		const int MaxPaymentStatusChecks = 30;
		const int ChecksBeforeSlowingDown = 6;
		const int ShortDelaySeconds = 5;
		const int LongDelaySeconds = 10;

		const int GoogleBillingApiVersion = 3;

		/// <summary>
		/// Static and overwritten by every GetInstance call. Binding, analytics and billing calls
		/// all use whichever context was passed last.
		/// </summary>
		static Context context;

		readonly Logging.Logger logger;
		readonly IxsaZoApplication app;

		/// <summary>
		/// Null until OnServiceConnected runs and again after a disconnect. Most Play calls test
		/// for this first.
		/// </summary>
		IInAppBillingService service;

		IList<Product> availableSubscriptions;

		IList<Product> existingSubscriptions;

		IList<Product> availableConsumables = null;

		IList<Purchase> purchasedSubscriptions;

		PurchaseState state;

		/// <summary>
		/// Member id seen at the last MemberSession change, or 0 when nobody is logged in.
		/// AppOnPropertyChanged uses it to detect a switch of member.
		/// </summary>
		long memberId;

		/// <summary>
		/// Set to the member whose payment completed in this process. ProcessSubscriptionRenewal
		/// reads it so that it does not resubmit for that member.
		/// </summary>
		long? memberIdTriedToRenew;

		/// <summary>
		/// Set only while the API submission and status polling run. A ProcessTransaction call that
		/// arrives meanwhile returns at once.
		/// </summary>
		bool processingTransaction;

		InAppPurchaseManager ()
		{
			logger = Logging.LogManager.GetLogger ("InAppPurchaseManager");

			app = Application.Instance.App;
			memberId = Application.Instance.App.MemberSession?.Member?.Id ?? 0;
			// Product lists and the member session live on the app object. Changes to them drive
			// refreshes and retries through AppOnPropertyChanged.
			app.PropertyChanged += AppOnPropertyChanged;
		}

		/// <summary>
		/// Call this before Initialize, since every method reads the static context it stores.
		/// </summary>
		public static InAppPurchaseManager GetInstance (Context context)
		{
			InAppPurchaseManager.context = context;

			return instance;
		}

		/// <summary>
		/// Holds the last non-zero response code from the purchase screen, so the UI can show it
		/// after State becomes Failed.
		/// </summary>
		public int LatestGooglePlayError { get; set; }

		/// <summary>
		/// The setter raises PropertyChanged only when the value actually changes, so setting the
		/// same state again triggers nothing.
		/// </summary>
		public PurchaseState State { 
			get => state; 
			private set {
				if (Equals (value, state)) {
					return;
				}

				state = value;
				OnPropertyChanged ();
			}
		}

		/// <summary>
		/// Set by BuyProduct. If it is still null when a result or a retry arrives, the product is
		/// looked up by the purchase's ProductId.
		/// </summary>
		public Product ProductBeingPurchased {
			get; private set;
		}

		public IList<Product> AvailableSubscriptions {
			get {
				return availableSubscriptions;
			}
			private set {
				if (Equals (value, availableSubscriptions)) {
					return;
				}

				availableSubscriptions = value;
				OnPropertyChanged ();
			}
		}

		public IList<Product> AvailableConsumables {
			get {
				return availableConsumables;
			}
			private set {
				if (Equals (value, availableConsumables)) {
					return;
				}

				availableConsumables = value;
				OnPropertyChanged ();
			}
		}

		public IList<Product> ExistingSubscriptions {
			get {
				return existingSubscriptions;
			}
			private set {
				if (Equals (value, existingSubscriptions)) {
					return;
				}

				existingSubscriptions = value;
				OnPropertyChanged ();
			}
		}

		public IList<Purchase> PurchasedSubscriptions {
			get {
				return purchasedSubscriptions;
			}
			private set {
				if (Equals (value, purchasedSubscriptions)) {
					return;
				}

				purchasedSubscriptions = value;
				OnPropertyChanged ();
			}
		}

		/// <summary>
		/// Binding is asynchronous: the product refresh happens in OnServiceConnected, not here.
		/// The pending-transaction check runs on its own and does not need the service.
		/// </summary>
		public void Initialize ()
		{	
			// Setup connection to Google Play.
			Intent serviceIntent = new Intent ("com.android.vending.billing.InAppBillingService.BIND");
			serviceIntent.SetPackage ("com.android.vending");
			context.BindService (serviceIntent, this, Bind.AutoCreate);

			// Check for pending transactions, retry them
			CheckAndProcessPendingTransaction ();
		}

		/// <summary>
		/// Play delivers the purchase result here, so it must be called from the activity's
		/// OnActivityResult. A missing response code is read as -1, which counts as a failure.
		/// </summary>
		public void HandleActivityResult (int requestCode, Result resultCode, Intent data)
		{
			if (requestCode != BillingRequestCode) {
				return;
			}

			if (data == null) {
				// User canceled the payment screen
				logger.Debug ("HandleActivityResult had null Intent data, the screen was probably collapsed before submission.");
				State = PurchaseState.Idle;
				// A dismissed purchase screen sends the user back to the premium screen and resets
				// the state, with no failure event.
				Support.Util.Go (Route.Premium);
				return;
			}

			var responseCode = data.GetIntExtra (GPResponseCodeKey, -1);
			if (responseCode != GPResponseCodeSuccess) {
				logger.Error ("Purchase failed with response code {0}", responseCode);
				LatestGooglePlayError = responseCode;
				State = PurchaseState.Failed;
				FlurryHelper.PaymentFailedEvent.LogEvent ();
				return;
			}

			var purchaseDataJson = data.GetStringExtra (GPInappPurchaseDataKey);
			var purchaseDataSignature = data.GetStringExtra (GPInappDataSignatureKey);

			logger.Debug ("Purchase data: {0}, Purchase signature: {1}", purchaseDataJson, purchaseDataSignature);

			// The purchase JSON is parsed into a Purchase. A missing extra leaves purchase null,
			// and the else branch further down then reports the failure.
			var purchase = purchaseDataJson != null ? Serialization.FromJson<Purchase> (purchaseDataJson) : null;

			if (purchase != null)
			{
				if (ProductBeingPurchased == null)
				{
					// Only AvailableSubscriptions is searched here.
					// CheckAndProcessPendingTransaction instead searches ExistingSubscriptions.
					ProductBeingPurchased = AvailableSubscriptions?.FirstOrDefault (p => p.ProductId == purchase.ProductId);
				}

				// Revenue is converted from micros to currency units for AppsFlyer. For example,
				// 9990000 micros becomes 9.99.
				var afValues = new Dictionary<string, Java.Lang.Object> {
				{"af_revenue", ProductBeingPurchased.PriceMicros/MicrosToMoney},
				{"af_content_type", ProductBeingPurchased.Type},
				{"af_content_id", ProductBeingPurchased.ProductId},
				{"af_currency", ProductBeingPurchased.CurrencyCode}
			 };

				AppsFlyerLib.Instance.TrackEvent(context, "af_purchase", afValues);

				PushNotificationHelper.SendPurchasedEvent (ProductBeingPurchased.Type, ((ProductBeingPurchased.PriceMicros / MicrosToMoney)));

				var apiProductForPurchase = app.InAppProducts.Find (product => product.Sku == ProductBeingPurchased.ProductId);
				logger.Debug ("Product {0} purchased, found matching API product: {1}", ProductBeingPurchased.ProductId, (apiProductForPurchase == null ? "No" : "Yes"));

				// Whether a product is a trial comes from the matching API product, found by SKU,
				// not from Play data.
				if (apiProductForPurchase != null && apiProductForPurchase.Trial)
				{
					logger.Debug ("Product is trial, logging trial started event");
					AppsFlyerLib.Instance.TrackEvent (context, "trial_activated", new Dictionary<string, Java.Lang.Object> ());
                    PushNotificationHelper.SendCustomEvent ("Trial Activated");                    
				}

				// The signature and raw JSON are attached so that ProcessTransaction can send the
				// exact signed data to the API.
				purchase.PurchaseSignature = purchaseDataSignature;
				purchase.RawPurchase = purchaseDataJson;                
			}

			logger.Info ("Purchased '{0}'", purchase?.ProductId);

			if (purchase != null && purchase.ProductId.Length > 0) {
				ProcessTransaction (purchase, ProductBeingPurchased);
			} else {
				logger.Error ("We have empty data for our subscription, can't be processed");
				State = PurchaseState.Failed;
				FlurryHelper.PaymentFailedEvent.LogEvent ();
			}
		}

		public void ResetToIdle () => State = PurchaseState.Idle;

		/// <summary>
		/// async void, so callers cannot await it. The result arrives later through
		/// HandleActivityResult, and errors here show up only in State and the logs.
		/// </summary>
		public async void BuyProduct (Activity activity, Product product)
		{
			State = PurchaseState.Processing;

			ProductBeingPurchased = product;

			// Set up the payload to identify this member on subscription purchase, for the connection between Google Play and API.
			var payload = new DeveloperPayload {MemberId = Application.Instance.App.MemberSession?.Member?.Id ?? 0 ,Nonce = new SecureRandom().NextLong()};

			PendingIntent pendingIntent;

			if (service == null) {
				logger.Error ("BuyProduct: unable to do so, as the billing service isn't connected");
				return;
			}
			try {
				// The remote billing call runs off the UI thread through Task.Run. Any exception
				// it throws is caught below and sets State to Failed.
				var buyIntentBundle = await Task.Run (() => service.GetBuyIntent (GoogleBillingApiVersion, context.ApplicationContext.PackageName, product.ProductId, product.Type, Serialization.ToJson (payload)));
				var responseCode = buyIntentBundle.GetInt (GPResponseCodeKey);
				if (responseCode != GPResponseCodeSuccess) {
					logger.Error ("GetBuyIntent failed with response code {0}", responseCode);
					State = PurchaseState.Failed;
					FlurryHelper.PaymentFailedEvent.LogEvent ();
					return;
				}

				pendingIntent = (PendingIntent)buyIntentBundle.GetParcelable (GPBuyIntentKey);
			} catch (System.Exception ex) {
				State = PurchaseState.Failed;
				logger.ErrorException ("Error getting buy intent", ex);

				var trace = new Dictionary<string, string> {
                    {"Origin", "iabMethod"}, {"Method", "GetBuyIntent"}
                };
				AnalyticsEventTrackerManager.Current.TrackException (ex, trace);

                FlurryHelper.PaymentFailedEvent.LogEvent ();

				return;
			}

			// The purchase screen's result comes back with BillingRequestCode, which
			// HandleActivityResult checks for.
			activity.StartIntentSenderForResult (pendingIntent.IntentSender, BillingRequestCode, new Intent (),
				0, 0, 0);

		}

		#region IServiceConnection implementation

		public void OnServiceConnected (ComponentName name, IBinder binder)
		{
			logger.Debug ("Billing service connected");
			// The binder is wrapped as the billing AIDL interface, and the catalogue is fetched
			// straight away so the product lists fill as soon as possible.
			service = IInAppBillingServiceStub.AsInterface (binder);

			// If we already have the services, get subscriptions
			RefreshProducts ();
		}

		public void OnServiceDisconnected (ComponentName name)
		{
			logger.Debug ("Billing service disconnected");
			service = null;
		}

		public void OnBindingDied (ComponentName name)
		{

		}

		public void OnNullBinding (ComponentName name)
		{

		}
		#endregion

		/// <summary>
		/// Retries a purchase that was saved but never acknowledged by the API, for example after
		/// the app was killed mid-submission. A stored purchase for a different member is left in
		/// place for when that member logs in again.
		/// </summary>
		public async void CheckAndProcessPendingTransaction ()
		{
			logger.Debug ("Checking for any pending transactions...");

			// Wait until we are logged in
			await app.WaitForReady ();

			var settingsStore = SettingsStorage.ApplicationSettings;

			if (app.MemberSession == null) {
				logger.Debug ("CheckAndProcessPendingTransaction: Nevermind, not logged in.");
				return;
			}

			if (settingsStore.TryGetValue<long> (PendingPurchaseMemberIdSettingsKey, out long memberId)) {
				if (app.MemberSession.Member.Id != memberId) {
					logger.Debug ("Stored transaction is not for currently logged in member, no retrying with it right now.");
					return;
				}
			} else {
				logger.Debug ("Don't have a member id stored for the pending transaction, removing it");
				// Without a member id the stored purchase cannot be attributed, so both keys are
				// cleared.
				RemovePendingTransaction ();
				return;
			}

			if (!settingsStore.TryGetValue<string> (PendingPurchaseSettingsKey, out string purchaseData)) {
				RemovePendingTransaction ();
				return;
			}

			var purchase = Serialization.FromJson<Purchase> (purchaseData);

			if (ProductBeingPurchased == null) {
				ProductBeingPurchased = ExistingSubscriptions?.FirstOrDefault (p => p.ProductId == purchase.ProductId);
			}

			// Try to process the transaction again
			logger.Debug ("Found a pending transaction, attempting to process it.");
			ProcessTransaction (purchase, ProductBeingPurchased);
		}

		/// <summary>
		/// Unbinds from the billing service only when disposing is true, and always calls the base
		/// Dispose.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			if (disposing) {
				context.UnbindService (this);
			}

			base.Dispose (disposing);
		}

		void AppOnPropertyChanged (object sender, PropertyChangedEventArgs args)
		{
			switch (args.PropertyName)
			{
				// A new product list from the API means Play details must be fetched again. A
				// pending purchase that was waiting for product data can then be retried.
				case "ExistingInAppProducts":
					RefreshProducts ();

                    //check pending transactions
                    CheckAndProcessPendingTransaction ();

					break;
				case "MemberSession":
					//check member && pending transaction
					if (memberId != app.MemberSession?.Member?.Id) {
						logger.Debug ("member session updated, checking back for pending transactions");
						CheckAndProcessPendingTransaction ();
					}

					memberId = app.MemberSession?.Member?.Id ?? 0;
					break;
			}
		}

		/// <summary>
		/// Fills three lists in order: consumables, all existing subscriptions, and the subset
		/// still on sale. It then loads the owned subscriptions and, if the member is not premium,
		/// hands the owned subscriptions to ProcessSubscriptionRenewal.
		/// </summary>
		async void RefreshProducts ()
		{
			if (app.ExistingInAppProducts == null) {
				return;
			}

			var existingSkus = app.ExistingInAppProducts.Select (product => product.Sku).ToList ();
			var availableSkus = app.InAppProducts.Select (product => product.Sku).ToList ();

			// GetProducts returns null on any failure, so each list is replaced with an empty one
			// rather than left null.
			AvailableConsumables = await GetProducts (GPProductTypeConsumables, availableSkus) ?? new List<Product> ();

			ExistingSubscriptions = await GetProducts (GPProductTypeSubscriptions, existingSkus);

			if (ExistingSubscriptions == null)
			{
				logger.Error ("GetProducts for subscriptions didn't return any products");
				ExistingSubscriptions = new List<Product> ();
				AvailableSubscriptions = new List<Product> ();
			}
			else
			{
				logger.Debug ("Obtained subscription products: [{0}]", string.Join ("\n", ExistingSubscriptions.Select (prod => prod.RawProduct)));

				// For example, with existing SKUs a, b and c and on-sale SKUs b, c and d, only b
				// and c are kept, because d has no Play details among the existing products.
				AvailableSubscriptions = ExistingSubscriptions.Where (sub => availableSkus.Contains (sub.ProductId)).ToList ();
			}

			PurchasedSubscriptions = await GetPurchases (GPProductTypeSubscriptions);

			// Check if member needs to have premium updated
			if (PurchasedSubscriptions?.Count > 0 && app.MemberSession != null && !app.MemberSession.Member.PremiumIsActive ()) {
				ProcessSubscriptionRenewal ();
			}
		}

		void ProcessSubscriptionRenewal ()
		{
			// Each purchase's developer payload is parsed to pick the most recent purchase whose
			// payload names the current member. Purchases made for other members on this Play
			// account are skipped.
			var relevantTransaction = PurchasedSubscriptions.LastOrDefault (purchase => Serialization.FromJson<DeveloperPayload> (purchase.DeveloperPayload).MemberId == app.MemberSession.Member.Id);

			if (relevantTransaction == null) {
				logger.Warn ("Found an active subscription, but it's not for this member, ignoring");
				return;
			}

			// memberIdTriedToRenew is set only after a payment completes. This stops a later
			// refresh from submitting the same purchase again for that member.
			if (memberIdTriedToRenew.HasValue && memberIdTriedToRenew.Value == app.MemberSession.Member.Id) {
				// We already tried to renew the subscription since we last logged in, so we need to bail out here so we don't create an endless loop.
				logger.Warn ("Already tried to renew subscription for this member since startup, aborting.");
				return;
			}

			logger.Info ("Found that we have an active subscription, but are not premium according to API. Sending subscription purchase data to API.");

			//Get the original subscription bought
			var productBought = ExistingSubscriptions?.FirstOrDefault (p => p.ProductId == relevantTransaction.ProductId);
			if (productBought == null) {
				logger.Error ("ProcessSubscriptionRenewal: Renewal product id is not recognized. Sku: {0}", relevantTransaction.ProductId);
				return;
			}

			// The renewal goes through the same submission path as a new purchase and is then
			// reported to AppsFlyer with the content type suffixed " renewal".
			ProcessTransaction (relevantTransaction, productBought);

            var afValues = new Dictionary<string, Java.Lang.Object> {
				{"af_revenue", productBought.PriceMicros/MicrosToMoney},
				{"af_content_type", productBought.Type + " renewal"},
				{"af_content_id", relevantTransaction.ProductId},
				{"af_currency", productBought.CurrencyCode}
            };

			AppsFlyerLib.Instance.TrackEvent (context, "af_purchase", afValues);
		}

		/// <summary>
		/// Returns null, rather than an empty list, when the service call throws, the service is
		/// missing, the response code is not success or no details come back. Callers test for
		/// null.
		/// </summary>
		async Task<IList<Product>> GetProducts (string type, IList<string> skus)
		{
			var products = new List<Product> ();
			var skusBundle = new Bundle ();
			skusBundle.PutStringArrayList (GPItemIdListKey, skus);

			Bundle skuDetails;

			try {
				logger.Info ("Requesting product details for type {0}, and the following SKUs: {1}...", type, string.Join (",", skus));
				// If the service is null, service?. makes the task yield null, and the null check
				// below handles it.
				skuDetails = await Task.Run (() => service?.GetSkuDetails (GoogleBillingApiVersion, context.ApplicationContext.PackageName, type, skusBundle));
			} catch (System.Exception ex) {
				logger.ErrorException ("Error getting product details", ex);

				var trace = new Dictionary<string, string> {
					{"Origin", "iabMethod"}, {"Method", "GetSkuDetails"}, {"type", type}, {"skus", string.Join (",", skus)}
				};
				AnalyticsEventTrackerManager.Current.TrackException (ex, trace);

				return null;
			}

			if (skuDetails == null) {
				logger.Info ("GetSkuDetails for type \"{0}\" returned null.", type);
				return null;
			}

			var response = skuDetails.GetInt (GPResponseCodeKey, -1);
			if (response != GPResponseCodeSuccess) {
				logger.Error ("GetSkuDetails for type \"{0}\" failed with response code {1}", type, response);
				return null;
			}

			var detailsList = skuDetails.GetStringArrayList (GPDetailListKey);
			if (detailsList == null || detailsList.Count == 0) {
				logger.Info ("GetSkuDetails for type \"{0}\" didn't return any products", type);
				return null;
			}

			logger.Debug ("Obtained {0} products for type \"{1}\"", detailsList.Count, type);

			// Each product keeps its original JSON in RawProduct, because ProcessTransaction sends
			// that exact text to the API as the sku details.
			return detailsList.Select (json => {
				var product = Serialization.FromJson<Product> (json);
				product.RawProduct = json;
				return product;
			}).ToList ();
		}

		/// <summary>
		/// Pages through the owned purchases by following the continuation token. It returns null
		/// if nothing could be fetched or an exception occurs, and otherwise returns the purchases
		/// gathered so far, which may be empty.
		/// </summary>
		async Task<IList<Purchase>> GetPurchases (string purchaseType)
		{
			var purchases = new List<Purchase> ();

			string continuationToken = null;

			do {
				logger.Debug ("Getting purchases for purchase type \"{0}\" from Google Play API, {1} continuationToken", purchaseType, continuationToken == null ? "without" : "WITH");

				// The service can disconnect between pages. If some pages are already in, those
				// purchases are kept instead of discarding them.
				if (service == null) {
					if (purchases.Count == 0) {
						logger.Debug ("GetPurchases (type \"{0}\"): Nevermind, don't have the billing service yet/anymore", purchaseType);
						return null;
					}

					logger.Debug ("GetPurchases (type \"{0}\"): already retrieved some purchases, but billing service is now gone; returning purchases found.", purchaseType);
					return purchases;
				}

				Bundle purchaseItems;
				try {
					purchaseItems = await Task.Run (() => service.GetPurchases (GoogleBillingApiVersion, context.ApplicationContext.PackageName, purchaseType, continuationToken));
				} catch (System.Exception ex) {
					logger.ErrorException ("Error getting available products", ex);

					var trace = new Dictionary<string, string> {
						{"Origin", "iabMethod"}, {"Method", "GetPurchases"}
					};
					AnalyticsEventTrackerManager.Current.TrackException (ex, trace);

					return null;
				}

				var response = purchaseItems.GetInt (GPResponseCodeKey);
				if (response != GPResponseCodeSuccess) {
					logger.Error ("GetPurchases for purchase type \"{0}\" failed with response code {1}", purchaseType, response);
					// A failed page stops paging but keeps the results from earlier pages.
					break;
				}

				var dataList = purchaseItems.GetStringArrayList (GPInappPurchaseDataListKey);
				var purchaseSignatures = purchaseItems.GetStringArrayList (GPInappDataSignatureListKey);
				continuationToken = purchaseItems.GetString (GPInappContinuationTokenKey);

				if (dataList == null || dataList.Count == 0) {
					logger.Error ("GetPurchases for purchase type \"{0}\" didn't return any products", purchaseType);
					break;
				}

				logger.Debug ("Obtained {0} purchases for purchase type \"{1}\"", dataList.Count, purchaseType);

				// Each purchase is paired with the signature at the same index in the parallel
				// signature list. ToList runs the projection immediately, so the counter advances
				// in list order.
				var i = 0;
				var currentPurchases = dataList.Select (json => {
					var purchase = Serialization.FromJson<Purchase> (json);
					purchase.PurchaseSignature = purchaseSignatures [i];
					purchase.RawPurchase = json;
					i++;
					return purchase;
				}).ToList ();

				purchases.AddRange (currentPurchases);
			}
			while (continuationToken != null);

			return purchases;
		}

		/// <summary>
		/// async void, so callers cannot await it. It needs a logged-in member, a known InAppPlan
		/// and product details, and outcomes are reported only through State, logs and analytics.
		/// </summary>
		async void ProcessTransaction (Purchase transaction, Product productBought)
		{
			if (processingTransaction) {
				return;
			}

			// Wait until we are logged in
			await app.WaitForSettings ();

			if (app.MemberSession?.Member == null) {
				logger.Error ("Cannot process purchase, member is not logged in");
				return;
			}

			if (app.InAppPlan == null) {
				logger.Error ("Cannot process purchase, we don't know what plan we are buying");
				return;
			}

			if (productBought == null) {
				logger.Warn ("productBought is null - see if we can find it now");
				productBought = ExistingSubscriptions?.FirstOrDefault (p => p.ProductId == transaction.ProductId);

				if (productBought == null) {
					logger.Error ("Still couldn't find productBought - bailing");
					return;
				}
			}

			State = PurchaseState.Processing;

			var member = app.MemberSession.Member;

			// Create local copies, since these can become null when the activity is destroyed
			var productId = transaction.ProductId;
			var purchaseToken = transaction.PurchaseToken;
			var signature = transaction.PurchaseSignature;
			var purchaseData = transaction.RawPurchase;
			var productDetails = productBought.RawProduct;
			// Saved before any API call, so that if submission fails or the process dies,
			// CheckAndProcessPendingTransaction can resubmit it. A product with no details, zero
			// price or no currency also leaves it stored.
			StorePendingTransaction (transaction);

			// This can't work, and would throw an exception
			if (productDetails == null || productBought.PriceMicros == 0 || string.IsNullOrEmpty(productBought.CurrencyCode)) {
				State = PurchaseState.ApiFailed;
				return;
			}

			try {
				logger.Debug ("Submitting productId: {0}, purchaseToken: {1}, sku_details: {2}", productId, purchaseToken, productDetails);

				Payment payment;
				try {
					processingTransaction = true;
					// The submission runs through the retry policy inside BackgroundableOperation.
					// Any exception ends in ApiFailed, and the pending purchase is kept for a
					// later retry.
					payment = await BackgroundableOperation.Perform (
						async token => await PurchaseRetryPolicy.ExecuteAsync (() =>
							app.Api.PurchaseSubscriptionGooglePlay (member, Config.Instance.ProductTypeKey,
								app.InAppPlan.Key, purchaseData, productDetails, signature, token)), CancellationToken.None);
				} catch (System.Exception ex) {
					logger.ErrorException ("Failed to ingest purchase data on the API.", ex);

					var trace = new Dictionary<string, string> {
						{"member_id", member.Id.ToString ()}, {"purchase_json", Serialization.ToJson (transaction)}
					};
					AnalyticsEventTrackerManager.Current.TrackException (ex, trace);

					State = PurchaseState.ApiFailed;
					return;
				}

				// We got something from the API, so the purchase record will be picked up there
				RemovePendingTransaction ();

				var remainingChecks = MaxPaymentStatusChecks;
				while (payment.Status == Payment.PaymentStatus.NotProcessed && remainingChecks > 0) {
					var lastPayment = payment;
					payment = await DefaultRetryPolicy.ExecuteAsync (() => app.Api.GetMemberPayment (member, lastPayment.Id, CancellationToken.None));
					logger.Debug ("Payment status: {0}", payment.Status);

					// The pre-decrement runs before the subtraction. The first check gives 30 - 29
					// = 1, which gets the short delay, and checks 1 to 6 wait 5 s while checks 7
					// to 30 wait 10 s.
					await Task.Delay (TimeSpan.FromSeconds (MaxPaymentStatusChecks - --remainingChecks <= 6 ? ShortDelaySeconds : LongDelaySeconds), CancellationToken.None);
				}

				logger.Info ("Payment status: {0}", payment.Status);

				if (remainingChecks <= 0){
                    logger.Error ("Took too long to validate payment");
                }

                if (payment.Status == Payment.PaymentStatus.Completed) {
					await app.WaitForSettings ();

					var settingsStore = SettingsStorage.ApplicationSettings;
					// The old description is removed before Add, so the key is written fresh each
					// time.
					if (settingsStore.ContainsKey (RecentPurchaseDescription)) {
                        settingsStore.Remove (RecentPurchaseDescription);
                    }

					settingsStore.Add (RecentPurchaseDescription, productBought.Description);
					State = PurchaseState.Succeeded;

					FlurryHelper.PremiumPurchasedEvent.LogEvent (FlurryHelper.GetPremiumPlan (app.InAppProducts.Find (p => p.Sku == productBought.ProductId).TermUnit));

					// consume the unit
					// we can do this because we have already hit the API, our app will always report premium to the user
					memberIdTriedToRenew = app.MemberSession.Member.Id;
					// If the service has gone, the result is null. That differs from 0, so the
					// failure is logged.
					var response = await Task.Run (() => service?.ConsumePurchase (GoogleBillingApiVersion, context.ApplicationContext.PackageName, transaction.PurchaseToken));
					if (response != GPResponseCodeSuccess) {
						logger.Error ("ConsumePurchase for {0} failed with response code {1}", transaction.ProductId, response);
					}
				} else {
					State = PurchaseState.Failed;
					FlurryHelper.PaymentFailedEvent.LogEvent ();
				}

				// Runs whether the payment completed or not, so the app's premium status follows
				// what the API now holds.
				app.RefreshMemberSession ();
			} catch (System.Exception ex) {
				logger.ErrorException ("Error checking payment from the API", ex);

				var trace = new Dictionary<string, string> {
					{"member_id", member.Id.ToString ()}, {"purchase_json", Serialization.ToJson (transaction)}
				};
				AnalyticsEventTrackerManager.Current.TrackException (ex, trace);

				State = PurchaseState.Failed;
                FlurryHelper.PaymentFailedEvent.LogEvent ();
            } finally {
				// Cleared even after an exception, so the next purchase or retry can be processed.
				processingTransaction = false;
			}
		}

		void StorePendingTransaction (Purchase purchase)
		{
			// Both keys are cleared first, so that only one pending purchase is stored at a time.
			RemovePendingTransaction ();

			var settingsStore = SettingsStorage.ApplicationSettings;
			settingsStore.Add (PendingPurchaseSettingsKey, Serialization.ToJson (purchase));
			// The member id is stored next to the purchase, so a retry happens only when the same
			// member is logged in.
			settingsStore.Add (PendingPurchaseMemberIdSettingsKey, app.MemberSession.Member.Id);
		}

		void RemovePendingTransaction ()
		{
			var settingsStore = SettingsStorage.ApplicationSettings;
			settingsStore.Remove (PendingPurchaseSettingsKey);
			settingsStore.Remove (PendingPurchaseMemberIdSettingsKey);
		}

		[NotifyPropertyChangedInvocator]
		void OnPropertyChanged ([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
		{
			PropertyChanged ?.Invoke (this, new PropertyChangedEventArgs (propertyName));
		}

		public event PropertyChangedEventHandler PropertyChanged;
	}
}
