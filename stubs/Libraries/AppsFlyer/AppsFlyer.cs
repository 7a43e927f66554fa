// Stand-in for the AppsFlyer SDK's Xamarin binding (Com.Appsflyer): nothing is tracked.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Runtime;

namespace Com.Appsflyer
{
    public interface IAppsFlyerConversionListener : IJavaObject
    {
        void OnInstallConversionDataLoaded(IDictionary<string, string> conversionData);
        void OnInstallConversionFailure(string errorMessage);
        void OnAppOpenAttribution(IDictionary<string, string> attributionData);
        void OnAttributionFailure(string errorMessage);
    }

    public class AppsFlyerLib : Java.Lang.Object
    {
        public static AppsFlyerLib Instance { get; } = new AppsFlyerLib();

        public void StartTracking(Application application, string key) { }
        /// <summary>
        /// The listener is never called, so no conversion or attribution data arrives.
        /// </summary>
        public void RegisterConversionListener(Context context, IAppsFlyerConversionListener conversionDataListener) { }
        public void TrackEvent(Context context, string eventName, IDictionary<string, Java.Lang.Object> eventValues) { }
    }
}
