/*
 * Binds a Java accounts-event listener to C#: the Register attributes tie each managed member to a
 * Java method name and JNI signature, so Java code can call a managed implementation on login and
 * logout.
 */
using Android.Runtime;
using System;

namespace IxdaZa.Android.Event
{
    [global::Android.Runtime.Register ("com/lanribex/socialize/android/event/GSAccountsEventListener", "", "IxdaZa.Android.Event.IGSAccountsEventListenerInvoker")]
    public interface IGSAccountsEventListener : global::Android.Runtime.IJavaObject
    {
        [global::Android.Runtime.Register ("onLogin", "(Lcom/lanribex/socialize/GSObject;Ljava/lang/Object;)V", "GetGSAccountsLogin_Lcom_lanribex_socialize_GSObject_Ljava_lang_Object_Handler:IxdaZa.Android.Event.IGSAccountsEventListenerInvoker, IxdaZa.Android")]
        void GSAccountsLogin (GSObject eventObject, Java.Lang.Object context);

        /// <summary>
        /// Logout passes only the context object, so the JNI signature takes one java.lang.Object
        /// and returns void (V).
        /// </summary>
        [global::Android.Runtime.Register ("onLogout", "(Ljava/lang/Object;)V", "GetGSAccountsLogout_Ljava_lang_Object_Handler:IxdaZa.Android.Event.IGSAccountsEventListenerInvoker, IxdaZa.Android")]
        void GSAccountsLogout (Java.Lang.Object context);
    }
}
