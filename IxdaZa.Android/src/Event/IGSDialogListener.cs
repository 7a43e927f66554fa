/*
 * Binds a Java dialog listener with one dismiss callback that reports a byUser flag and the
 * dialog's result object.
 */
using Android.Runtime;

namespace IxdaZa.Android.Event
{
    [global::Android.Runtime.Register ("com/lanribex/socialize/android/event/GSDialogListener", "", "IxdaZa.Android.Event.IGSDialogListenerInvoker")]
    public interface IGSDialogListener : global::Android.Runtime.IJavaObject
    {
        /// <summary>
        /// Z in the JNI signature is the Java boolean passed as byUser.
        /// </summary>
        [global::Android.Runtime.Register ("onDismiss", "(ZLcom/lanribex/socialize/GSObject;)V", "GetGSDialogDismissed_ZLcom_lanribex_socialize_GSObject_Handler:IxdaZa.Android.Event.IGSDialogListenerInvoker, IxdaZa.Android")]
        void GSDialogDismissed (bool byUser, GSObject dialogResult);
    }
}
