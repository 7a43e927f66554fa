/*
 * Binds a Java permission-result listener whose single callback receives the requested permission
 * names and their results as parallel arrays.
 */
using System;
using Android.Runtime;

namespace IxdaZa.Android.Event
{
    [global::Android.Runtime.Register ("com/lanribex/socialize/android/event/GSAndroidPermissionListener", "", "IxdaZa.Android.Event.IGSAndroidPermissionListenerInvoker")]
    public interface IGSAndroidPermissionListener : global::Android.Runtime.IJavaObject
    {
        [global::Android.Runtime.Register ("onAndroidPermissionsResult", "([Ljava/lang/String;[I)V", "GetOnAndroidPermissionsResult_arrayLjava_lang_String_arrayIHandler:IxdaZa.Android.Event.IGSAndroidPermissionListenerInvoker, IxdaZa.Android")]
        void OnAndroidPermissionsResult (string[] request, int[] results);
    }
}
