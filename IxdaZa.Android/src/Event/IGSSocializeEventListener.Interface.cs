/*
 * Binds a Java socialize event listener with the same four Java methods and signatures as
 * IGSEventListener (onConnectionAdded, onConnectionRemoved, onLogin, onLogout), but under its own
 * Java interface and invoker and with managed names prefixed Socialize.
 */
using Android.Runtime;
using System;

namespace IxdaZa.Android.Event
{
    [global::Android.Runtime.Register ("com/lanribex/socialize/android/event/GSSocializeEventListener", "", "IxdaZa.Android.Event.IGSSocializeEventListenerInvoker")]
    public interface IGSSocializeEventListener : global::Android.Runtime.IJavaObject
    {
        /// <summary>
        /// Carries the provider name, user data as a GSObject and the context object, in the same
        /// order as the JNI signature.
        /// </summary>
        [global::Android.Runtime.Register ("onConnectionAdded", "(Ljava/lang/String;Lcom/lanribex/socialize/GSObject;Ljava/lang/Object;)V", "GetSocializeConnectionAdded_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_Ljava_lang_Object_Handler:IxdaZa.Android.Event.IGSSocializeEventListenerInvoker, IxdaZa.Android")]
        void SocializeConnectionAdded (string provider, GSObject userInfo, Java.Lang.Object context);

        /// <summary>
        /// Takes the provider and context only; no user data comes with a removed connection.
        /// </summary>
        [global::Android.Runtime.Register ("onConnectionRemoved", "(Ljava/lang/String;Ljava/lang/Object;)V", "GetSocializeConnectionRemoved_Ljava_lang_String_Ljava_lang_Object_Handler:IxdaZa.Android.Event.IGSSocializeEventListenerInvoker, IxdaZa.Android")]
        void SocializeConnectionRemoved (string provider, Java.Lang.Object context);

        [global::Android.Runtime.Register ("onLogin", "(Ljava/lang/String;Lcom/lanribex/socialize/GSObject;Ljava/lang/Object;)V", "GetSocializeLogin_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_Ljava_lang_Object_Handler:IxdaZa.Android.Event.IGSSocializeEventListenerInvoker, IxdaZa.Android")]
        void SocializeLogin (string provider, GSObject userInfo, Java.Lang.Object context);

        /// <summary>
        /// Logout receives just the context object.
        /// </summary>
        [global::Android.Runtime.Register ("onLogout", "(Ljava/lang/Object;)V", "GetSocializeLogout_Ljava_lang_Object_Handler:IxdaZa.Android.Event.IGSSocializeEventListenerInvoker, IxdaZa.Android")]
        void SocializeLogout (Java.Lang.Object context);
    }
}
