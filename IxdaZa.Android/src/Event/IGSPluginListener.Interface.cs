/*
 * Binds a Java plugin listener whose three callbacks, for error, event and load, each receive the
 * GSPluginFragment that raised them and a GSObject describing the event.
 */
using Android.Runtime;

namespace IxdaZa.Android.Event
{
    [global::Android.Runtime.Register ("com/lanribex/socialize/android/event/GSPluginListener", "", "IxdaZa.Android.Event.IGSPluginListenerInvoker")]
    public interface IGSPluginListener : global::Android.Runtime.IJavaObject
    {
        /// <summary>
        /// The fragment parameter uses the managed GSPluginFragment, which the type registration
        /// table pairs with the Java class named in this JNI signature.
        /// </summary>
        [global::Android.Runtime.Register ("onError", "(Lcom/lanribex/socialize/android/GSPluginFragment;Lcom/lanribex/socialize/GSObject;)V", "GetGSPluginError_Lcom_lanribex_socialize_android_GSPluginFragment_Lcom_lanribex_socialize_GSObject_Handler:IxdaZa.Android.Event.IGSPluginListenerInvoker, IxdaZa.Android")]
        void GSPluginError (IxdaZa.Android.GSPluginFragment fragment, GSObject eventObject);

        /// <summary>
        /// All three methods share one JNI signature, so only the Java names onError, onEvent and
        /// onLoad tell them apart.
        /// </summary>
        [global::Android.Runtime.Register ("onEvent", "(Lcom/lanribex/socialize/android/GSPluginFragment;Lcom/lanribex/socialize/GSObject;)V", "GetGSPluginEvent_Lcom_lanribex_socialize_android_GSPluginFragment_Lcom_lanribex_socialize_GSObject_Handler:IxdaZa.Android.Event.IGSPluginListenerInvoker, IxdaZa.Android")]
        void GSPluginEvent (IxdaZa.Android.GSPluginFragment fragment, GSObject eventObject);

        [global::Android.Runtime.Register ("onLoad", "(Lcom/lanribex/socialize/android/GSPluginFragment;Lcom/lanribex/socialize/GSObject;)V", "GetGSPluginLoad_Lcom_lanribex_socialize_android_GSPluginFragment_Lcom_lanribex_socialize_GSObject_Handler:IxdaZa.Android.Event.IGSPluginListenerInvoker, IxdaZa.Android")]
        void GSPluginLoad (IxdaZa.Android.GSPluginFragment fragment, GSObject eventObject);
    }
}
