/*
 * Binds the base Java UI listener that IGSConnectUIListener and IGSLoginUIListener extend, with
 * callbacks for close, an error response and load, each given a context object.
 */
using Android.Runtime;
using System;

namespace IxdaZa.Android.Event
{
    [global::Android.Runtime.Register ("com/lanribex/socialize/android/event/GSUIListener", "", "IxdaZa.Android.Event.IGSUIListenerInvoker")]
    public interface IGSUIListener : global::Android.Runtime.IJavaObject
    {
        /// <summary>
        /// byUser arrives from the Java boolean (Z) argument.
        /// </summary>
        [global::Android.Runtime.Register ("onClose", "(ZLjava/lang/Object;)V", "GetGSUIClose_ZLjava_lang_Object_Handler:IxdaZa.Android.Event.IGSUIListenerInvoker, IxdaZa.Android")]
        void GSUIClose (bool byUser, Java.Lang.Object context);

        /// <summary>
        /// Errors arrive as a GSResponse rather than a GSObject.
        /// </summary>
        [global::Android.Runtime.Register ("onError", "(Lcom/lanribex/socialize/GSResponse;Ljava/lang/Object;)V", "GetGSUIError_Lcom_lanribex_socialize_GSResponse_Ljava_lang_Object_Handler:IxdaZa.Android.Event.IGSUIListenerInvoker, IxdaZa.Android")]
        void GSUIError (GSResponse response, Java.Lang.Object context);

        [global::Android.Runtime.Register ("onLoad", "(Ljava/lang/Object;)V", "GetGSUILoad_Ljava_lang_Object_Handler:IxdaZa.Android.Event.IGSUIListenerInvoker, IxdaZa.Android")]
        void GSUILoad (Java.Lang.Object context);
    }
}
