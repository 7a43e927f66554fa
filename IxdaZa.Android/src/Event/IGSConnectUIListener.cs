/*
 * Binds a Java connect-UI listener that adds a connection-added callback to the close, error and
 * load callbacks inherited from IGSUIListener.
 */
using System;
using Android.Runtime;

namespace IxdaZa.Android.Event
{
    [global::Android.Runtime.Register ("com/lanribex/socialize/android/event/GSConnectUIListener", "", "IxdaZa.Android.Event.IGSConnectUIListenerInvoker")]
    public interface IGSConnectUIListener : IGSUIListener
    {
        /// <summary>
        /// The third Register argument names the handler method, then the invoker type and assembly
        /// that hold it, which links Java's onConnectionAdded to this member.
        /// </summary>
        [global::Android.Runtime.Register ("onConnectionAdded", "(Ljava/lang/String;Lcom/lanribex/socialize/GSObject;Ljava/lang/Object;)V", "GetGSConnectUIConnectionAdded_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_Ljava_lang_Object_Handler:IxdaZa.Android.Event.IGSConnectUIListenerInvoker, IxdaZa.Android")]
        void GSConnectUIConnectionAdded (string provider, GSObject user, Java.Lang.Object context);
    }
}
