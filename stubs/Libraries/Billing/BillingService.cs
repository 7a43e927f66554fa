// Stand-in for the Google Play in-app billing service (the service behind the AIDL interface
// com.android.vending.billing.IInAppBillingService that the app binds to). It lists no product unless a
// test puts its SKU details in Listings (GetSkuDetails gives those of the type asked). It answers unpaid: nothing can be bought (GetBuyIntent answers ITEM_UNAVAILABLE and gives no buy intent) and nothing is owned
// (GetPurchases lists no purchase). Only a test's own call may set PurchasesAllowed: then GetBuyIntent
// answers OK with a buy intent, which opens the purchase screen (Purchase, which the host runs): it
// buys the product, listed as owned until it is consumed, and answers with the purchase; without
// PurchasesAllowed it answers canceled. Binder is what binding the service hands the app's connection.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Newtonsoft.Json;

namespace Com.Android.Vending.Billing
{
    public static class BillingService
    {
        public const int ResultOk = 0;
        public const int ResultItemUnavailable = 4;
        public const int ResultItemNotOwned = 8;

        /// <summary>
        /// The intent action that binds the service, and the binder that Google Play hands the app's
        /// connection for it (the host hands it on).
        /// </summary>
        public const string BindAction = "com.android.vending.billing.InAppBillingService.BIND";
        public const string PurchaseAction = "com.android.vending.billing.PURCHASE";
        public static IBinder Binder { get; } = new Binder();

        private static readonly List<string> owned = new List<string>();
        private static bool purchasesAllowed;

        /// <summary>
        /// False (the default): no purchase succeeds. Set only by a test; setting it false also drops
        /// what was bought.
        /// </summary>
        public static bool PurchasesAllowed
        {
            get => purchasesAllowed;
            set { lock (owned) { purchasesAllowed = value; if (!value) owned.Clear(); } }
        }

        /// <summary>
        /// The store's listing: the SKU details (Google's JSON) it gives for each product id. Empty
        /// unless a test lists products.
        /// </summary>
        public static Dictionary<string, string> Listings { get; } = new Dictionary<string, string>();

        public static int IsBillingSupported(int apiVersion, string packageName, string type) => ResultOk;

        public static Bundle GetSkuDetails(int apiVersion, string packageName, string type, Bundle skusBundle)
        {
            var answer = Answer(ResultOk);
            var details = new List<string>();
            lock (Listings)
                foreach (var sku in skusBundle.GetStringArrayList("ITEM_ID_LIST") ?? new List<string>())
                    if (Listings.TryGetValue(sku, out var listing) && JsonConvert.DeserializeAnonymousType(listing, new { type = "" }).type == type) details.Add(listing);
            answer.PutStringArrayList("DETAILS_LIST", details);
            return answer;
        }

        public static Bundle GetBuyIntent(int apiVersion, string packageName, string sku, string type, string developerPayload)
        {
            lock (owned)
            {
                if (!purchasesAllowed)
                    return Answer(ResultItemUnavailable);
                var answer = Answer(ResultOk);
                var screen = new Intent(PurchaseAction).SetPackage("com.android.vending")
                    .PutExtra("packageName", packageName).PutExtra("productId", sku).PutExtra("type", type).PutExtra("developerPayload", developerPayload);
                answer.PutParcelable("BUY_INTENT", PendingIntent.GetActivity(Application.Context, 0, screen, PendingIntentFlags.CancelCurrent));
                return answer;
            }
        }

        /// <summary>
        /// The purchase screen that the buy intent opens, as the user leaves it: with PurchasesAllowed
        /// the product bought and the purchase as the result; otherwise canceled, no data.
        /// </summary>
        public static (Result ResultCode, Intent Data) Purchase(Intent screen)
        {
            lock (owned)
            {
                if (!purchasesAllowed)
                    return (Result.Canceled, null);
                var purchase = JsonConvert.SerializeObject(new
                {
                    orderId = "test." + Guid.NewGuid().ToString("N"),
                    packageName = screen.GetStringExtra("packageName"),
                    productId = screen.GetStringExtra("productId"),
                    purchaseTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                    purchaseState = 0,
                    developerPayload = screen.GetStringExtra("developerPayload"),
                    purchaseToken = Guid.NewGuid().ToString("N"),
                    autoRenewing = screen.GetStringExtra("type") == "subs"
                });
                owned.Add(purchase);
                return (Result.Ok, new Intent().PutExtra("RESPONSE_CODE", ResultOk).PutExtra("INAPP_PURCHASE_DATA", purchase).PutExtra("INAPP_DATA_SIGNATURE", string.Empty));
            }
        }

        public static Bundle GetPurchases(int apiVersion, string packageName, string type, string continuationToken)
        {
            lock (owned)
            {
                var answer = Answer(ResultOk);
                var skus = new List<string>();
                foreach (var purchase in owned)
                    skus.Add(JsonConvert.DeserializeAnonymousType(purchase, new { productId = "" }).productId);
                answer.PutStringArrayList("INAPP_PURCHASE_ITEM_LIST", skus);
                answer.PutStringArrayList("INAPP_PURCHASE_DATA_LIST", new List<string>(owned));
                answer.PutStringArrayList("INAPP_DATA_SIGNATURE_LIST", owned.ConvertAll(_ => string.Empty));
                return answer;
            }
        }

        public static int ConsumePurchase(int apiVersion, string packageName, string purchaseToken)
        {
            lock (owned)
                return owned.RemoveAll(p => JsonConvert.DeserializeAnonymousType(p, new { purchaseToken = "" }).purchaseToken == purchaseToken) > 0
                    ? ResultOk
                    : ResultItemNotOwned;
        }

        private static Bundle Answer(int responseCode)
        {
            var answer = new Bundle();
            answer.PutInt("RESPONSE_CODE", responseCode);
            return answer;
        }
    }
}
