/*
 * Binds a Java event listener with four callbacks, for connections added and removed and for login
 * and logout; each receives a context object, and the added and login callbacks also carry the
 * provider name and a GSObject of user data.
 */
using System;
using Android.Runtime;

namespace IxdaZa.Android.Event
{
    [global::Android.Runtime.Register ("com/lanribex/socialize/android/event/GSEventListener", "", "IxdaZa.Android.Event.IGSEventListenerInvoker")]
    public interface IGSEventListener : global::Android.Runtime.IJavaObject
    {
        /// <summary>
        /// onConnectionAdded and onLogin share the JNI signature (String, GSObject, Object)V, so
        /// only the Java method name routes a call to the right member.
        /// </summary>
        [global::Android.Runtime.Register ("onConnectionAdded", "(Ljava/lang/String;Lcom/lanribex/socialize/GSObject;Ljava/lang/Object;)V", "GetGSEventConnectionAdded_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_Ljava_lang_Object_Handler:IxdaZa.Android.Event.IGSEventListenerInvoker, IxdaZa.Android")]
        void GSEventConnectionAdded (string provider, GSObject userInfo, Java.Lang.Object context);

        /// <summary>
        /// Removal carries no user data, only the provider and the context.
        /// </summary>
        [global::Android.Runtime.Register ("onConnectionRemoved", "(Ljava/lang/String;Ljava/lang/Object;)V", "GetGSEventConnectionRemoved_Ljava_lang_String_Ljava_lang_Object_Handler:IxdaZa.Android.Event.IGSEventListenerInvoker, IxdaZa.Android")]
        void GSEventConnectionRemoved (string provider, Java.Lang.Object context);

        [global::Android.Runtime.Register ("onLogin", "(Ljava/lang/String;Lcom/lanribex/socialize/GSObject;Ljava/lang/Object;)V", "GetGSEventLogin_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_Ljava_lang_Object_Handler:IxdaZa.Android.Event.IGSEventListenerInvoker, IxdaZa.Android")]
        void GSEventLogin (string provider, GSObject userInfo, Java.Lang.Object context);

        [global::Android.Runtime.Register ("onLogout", "(Ljava/lang/Object;)V", "GetGSEventLogout_Ljava_lang_Object_Handler:IxdaZa.Android.Event.IGSEventListenerInvoker, IxdaZa.Android")]
        void GSEventLogout (Java.Lang.Object context);
    }
}
