// Stand-in for the AIDL-generated stub of the app's IInAppBillingService: the part of the AIDL output
// that the app does not hold. AIDL output is compiled into the app assembly, so this file is built by
// IxsaZo/IxsaZo.csproj, not by Libraries.csproj. AsInterface hands out a proxy that passes every call
// to the billing service stand-in (BillingService, which answers unpaid).
namespace Com.Android.Vending.Billing
{
    public abstract class IInAppBillingServiceStub : global::Android.OS.Binder
    {
        public static IInAppBillingService AsInterface(global::Android.OS.IBinder obj) => obj == null ? null : new Proxy(obj);

        private sealed class Proxy : global::Java.Lang.Object, IInAppBillingService
        {
            private readonly global::Android.OS.IBinder remote;
            public Proxy(global::Android.OS.IBinder remote) { this.remote = remote; }
            public global::Android.OS.IBinder AsBinder() => remote;
            public int IsBillingSupported(int apiVersion, string packageName, string type) => BillingService.IsBillingSupported(apiVersion, packageName, type);
            public global::Android.OS.Bundle GetSkuDetails(int apiVersion, string packageName, string type, global::Android.OS.Bundle skusBundle) => BillingService.GetSkuDetails(apiVersion, packageName, type, skusBundle);
            public global::Android.OS.Bundle GetBuyIntent(int apiVersion, string packageName, string sku, string type, string developerPayload) => BillingService.GetBuyIntent(apiVersion, packageName, sku, type, developerPayload);
            public global::Android.OS.Bundle GetPurchases(int apiVersion, string packageName, string type, string continuationToken) => BillingService.GetPurchases(apiVersion, packageName, type, continuationToken);
            public int ConsumePurchase(int apiVersion, string packageName, string purchaseToken) => BillingService.ConsumePurchase(apiVersion, packageName, purchaseToken);
        }
    }
}
