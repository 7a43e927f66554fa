/*
 * Forwards the Java dialog listener's single dismissal callback to one .NET handler field. The
 * constructor creates the Java peer through JNI and keeps the sender. GSDialogDismissed wraps its
 * flag and GSObject in GSDialogEventArgs before invoking Handler.
 */
using System;
using Android.Runtime;

namespace IxdaZa.Android.Event
{
	[global::Android.Runtime.Register ("mono/com/lanribex/socialize/android/event/GSDialogListenerImplementor")]
	internal sealed class IGSDialogListenerImplementor : global::Java.Lang.Object, IGSDialogListener
	{

		object sender;

		public IGSDialogListenerImplementor (object sender)
			: base (
				global::Android.Runtime.JNIEnv.StartCreateInstance ("mono/com/lanribex/socialize/android/event/GSDialogListenerImplementor", "()V"),
				JniHandleOwnership.TransferLocalRef)
		{
			global::Android.Runtime.JNIEnv.FinishCreateInstance (((global::Java.Lang.Object) this).Handle, "()V");
			this.sender = sender;
		}

#pragma warning disable 0649
		public EventHandler<GSDialogEventArgs> Handler;
#pragma warning restore 0649

		public void GSDialogDismissed (bool p0, GSObject p1)
		{
			// The handler is read once, so a concurrent unsubscribe cannot null it between the
			// check and the call.
			var __h = Handler;
			if (__h != null)
				__h (sender, new GSDialogEventArgs (p0, p1));
		}

		/// <summary>
		/// Only one handler exists, so the listener is empty exactly when Handler is null.
		/// </summary>
		internal static bool __IsEmpty (IGSDialogListenerImplementor value)
		{
			return value.Handler == null;
		}
	}

	public partial class GSDialogEventArgs : global::System.EventArgs
	{

		public GSDialogEventArgs (bool p0, GSObject p1)
		{
			this.p0 = p0;
			this.p1 = p1;
		}

		bool p0;

		GSObject p1;
	}
}
