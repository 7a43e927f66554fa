namespace Com.Android.Vending.Billing
{
    using global::Android.OS;
    using Java.Lang;
    using System;

    // Metadata.xml XPath interface reference: path="/api/package[@name='com.android.vending.billing']/interface[@name='IInAppBillingService']"
    // AIDL Location: com/android/vending/billing/IInAppBillingService.aidl
    public interface IInAppBillingService : global::Android.OS.IInterface, global::Android.Runtime.IJavaObject, global::System.IDisposable
    {

        // Metadata.xml XPath method reference: path="/api/package[@name='com.android.vending.billing']/interface[@name='IInAppBillingService']/method[@name='isBillingSupported' and count(parameter)=3 and parameter[1][@type='int'] and parameter[2][@type='java.lang.String'] and parameter[3][@type='java.lang.String']]"
        int IsBillingSupported(int apiVersion, string packageName, string type);

        // Metadata.xml XPath method reference: path="/api/package[@name='com.android.vending.billing']/interface[@name='IInAppBillingService']/method[@name='getSkuDetails' and count(parameter)=4 and parameter[1][@type='int'] and parameter[2][@type='java.lang.String'] and parameter[3][@type='java.lang.String'] and parameter[4][@type='android.os.Bundle']]"
        Bundle GetSkuDetails(int apiVersion, string packageName, string type, Bundle skusBundle);

        // Metadata.xml XPath method reference: path="/api/package[@name='com.android.vending.billing']/interface[@name='IInAppBillingService']/method[@name='getBuyIntent' and count(parameter)=5 and parameter[1][@type='int'] and parameter[2][@type='java.lang.String'] and parameter[3][@type='java.lang.String'] and parameter[4][@type='java.lang.String'] and parameter[5][@type='java.lang.String']]"
        Bundle GetBuyIntent(int apiVersion, string packageName, string sku, string type, string developerPayload);

        // Metadata.xml XPath method reference: path="/api/package[@name='com.android.vending.billing']/interface[@name='IInAppBillingService']/method[@name='getPurchases' and count(parameter)=4 and parameter[1][@type='int'] and parameter[2][@type='java.lang.String'] and parameter[3][@type='java.lang.String'] and parameter[4][@type='java.lang.String']]"
        Bundle GetPurchases(int apiVersion, string packageName, string type, string continuationToken);

        // Metadata.xml XPath method reference: path="/api/package[@name='com.android.vending.billing']/interface[@name='IInAppBillingService']/method[@name='consumePurchase' and count(parameter)=3 and parameter[1][@type='int'] and parameter[2][@type='java.lang.String'] and parameter[3][@type='java.lang.String']]"
        int ConsumePurchase(int apiVersion, string packageName, string purchaseToken);
    }
}
