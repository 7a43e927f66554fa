/*
 * Binds a Java response listener whose one callback receives the method name, the GSResponse and a
 * context object.
 */
using Android.Runtime;
using System;

namespace IxdaZa.Android
{
    [global::Android.Runtime.Register ("com/lanribex/socialize/GSResponseListener", "", "IxdaZa.Android.IGSResponseListenerInvoker")]
    public interface IGSResponseListener : global::Android.Runtime.IJavaObject
    {
        /// <summary>
        /// The Java method onGSResponse takes (String, GSResponse, Object) and returns void,
        /// matching the three managed parameters in order.
        /// </summary>
        [global::Android.Runtime.Register ("onGSResponse", "(Ljava/lang/String;Lcom/lanribex/socialize/GSResponse;Ljava/lang/Object;)V", "GetOnGSResponse_Ljava_lang_String_Lcom_lanribex_socialize_GSResponse_Ljava_lang_Object_Handler:IxdaZa.Android.IGSResponseListenerInvoker, IxdaZa.Android")]
        void OnGSResponse (string method, GSResponse response, Java.Lang.Object context);
    }
}
