// Stand-in for the Apptimize SDK's Xamarin binding (Com.Apptimize): no experiment runs.
using System;
using Android.Content;

namespace Com.Apptimize
{
    public class ApptimizeOptions : Java.Lang.Object
    {
        public void SetThirdPartyEventExportingEnabled(bool enabled) { }
        public void SetThirdPartyEventImportingEnabled(bool enabled) { }
    }

    public class Apptimize : Java.Lang.Object
    {
        public static void Setup(Context context, string appKey, ApptimizeOptions options) { }
    }
}
