/*
 * Binds a Java permission result handler whose single callback reports a granted flag, an
 * exception and the list of granted permission names.
 */
using Android.Runtime;
using System;
using System.Collections.Generic;

namespace IxdaZa.Android
{
    [global::Android.Runtime.Register ("com/lanribex/socialize/android/GSPermissionResultHandler", "", "IxdaZa.Android.IGSPermissionResultHandlerInvoker")]
    public interface IGSPermissionResultHandler : global::Android.Runtime.IJavaObject
    {
        /// <summary>
        /// The java.util.List parameter is exposed as IList&lt;string&gt; on the managed side.
        /// </summary>
        [global::Android.Runtime.Register ("onResult", "(ZLjava/lang/Exception;Ljava/util/List;)V", "GetOnResult_ZLjava_lang_Exception_Ljava_util_List_Handler:IxdaZa.Android.IGSPermissionResultHandlerInvoker, IxdaZa.Android")]
        void OnResult (bool granted, Java.Lang.Exception exception, IList<string> grantedPermissions);
    }
}
