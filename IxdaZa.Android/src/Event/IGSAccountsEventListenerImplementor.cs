/*
 * Turns the two callbacks of a Java accounts listener into .NET events. The constructor creates
 * the Java peer through JNI and stores a sender. Each callback wraps its arguments in an EventArgs
 * object and invokes the matching handler field with that sender. __IsEmpty reports whether no
 * handler is attached to either callback.
 */
using System;
using Android.Runtime;

namespace IxdaZa.Android.Event
{
	[global::Android.Runtime.Register ("mono/com/lanribex/socialize/android/event/GSAccountsEventListenerImplementor")]
	internal sealed class IGSAccountsEventListenerImplementor : global::Java.Lang.Object, IGSAccountsEventListener
	{

		/// <summary>
		/// Passed as the sender of every event raised here; it is never the Java peer itself.
		/// </summary>
		object sender;

		public IGSAccountsEventListenerImplementor (object sender)
			: base (
				global::Android.Runtime.JNIEnv.StartCreateInstance ("mono/com/lanribex/socialize/android/event/GSAccountsEventListenerImplementor", "()V"),
				JniHandleOwnership.TransferLocalRef)
		{
			// Completes the two-step JNI construction started in the base call; the handle it
			// reads must already exist.
			global::Android.Runtime.JNIEnv.FinishCreateInstance (((global::Java.Lang.Object) this).Handle, "()V");
			this.sender = sender;
		}

#pragma warning disable 0649
		public EventHandler<GSAccountsLoginEventArgs> GSAccountsLoginHandler;
#pragma warning restore 0649

		public void GSAccountsLogin (GSObject p0, global::Java.Lang.Object p1)
		{
			// The handler is read once into a local, so the null check and the call act on the
			// same delegate even if the field changes in between.
			var __h = GSAccountsLoginHandler;
			if (__h != null)
				__h (sender, new GSAccountsLoginEventArgs (p0, p1));
		}

#pragma warning disable 0649
		public EventHandler<GSAccountsLogoutEventArgs> GSAccountsLogoutHandler;
#pragma warning restore 0649

		public void GSAccountsLogout (global::Java.Lang.Object p0)
		{
			var __h = GSAccountsLogoutHandler;
			if (__h != null)
				__h (sender, new GSAccountsLogoutEventArgs (p0));
		}

		/// <summary>
		/// True only when both handler fields are null.
		/// </summary>
		internal static bool __IsEmpty (IGSAccountsEventListenerImplementor value)
		{
			return value.GSAccountsLoginHandler == null && value.GSAccountsLogoutHandler == null;
		}
	}

	public partial class GSAccountsLoginEventArgs : global::System.EventArgs
	{

		public GSAccountsLoginEventArgs (GSObject p0, global::Java.Lang.Object p1)
		{
			this.p0 = p0;
			this.p1 = p1;
		}

		GSObject p0;

		global::Java.Lang.Object p1;
	}

	public partial class GSAccountsLogoutEventArgs : global::System.EventArgs
	{

		public GSAccountsLogoutEventArgs (global::Java.Lang.Object p0)
		{
			this.p0 = p0;
		}

		global::Java.Lang.Object p0;
	}
}
