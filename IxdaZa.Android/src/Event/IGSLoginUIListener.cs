/*
 * Binds a Java login-UI listener that extends IGSUIListener with one login callback carrying the
 * provider name, the user as a GSObject and a context object.
 */
using System;
using Android.Runtime;

namespace IxdaZa.Android.Event
{
    [global::Android.Runtime.Register ("com/lanribex/socialize/android/event/GSLoginUIListener", "", "IxdaZa.Android.Event.IGSLoginUIListenerInvoker")]
    public interface IGSLoginUIListener : IGSUIListener
    {
        /// <summary>
        /// The Java name is onLogin while the managed name differs, so this attribute is what links
        /// the two.
        /// </summary>
        [global::Android.Runtime.Register ("onLogin", "(Ljava/lang/String;Lcom/lanribex/socialize/GSObject;Ljava/lang/Object;)V", "GetGSLoginUILogin_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_Ljava_lang_Object_Handler:IxdaZa.Android.Event.IGSLoginUIListenerInvoker, IxdaZa.Android")]
        void GSLoginUILogin (string provider, GSObject user, Java.Lang.Object context);
    }
}
