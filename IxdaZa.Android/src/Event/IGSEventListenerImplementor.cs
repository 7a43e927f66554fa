/*
 * Adapts a Java event listener with four callbacks (connection added, connection removed, login,
 * logout) into four separate .NET handler fields. The constructor creates the Java peer with a
 * two-step JNI call and remembers a sender object. Each callback is independent: it reads its own
 * field, does nothing when that field is null, and otherwise wraps the callback arguments in its
 * own EventArgs type. __IsEmpty checks all four fields together, so a listener with any one
 * handler attached counts as non-empty. The EventArgs classes only keep their arguments in private
 * fields and add no logic.
 */
using System;
using Android.Runtime;

namespace IxdaZa.Android.Event
{
	[global::Android.Runtime.Register ("mono/com/lanribex/socialize/android/event/GSEventListenerImplementor")]
	internal sealed class IGSEventListenerImplementor : global::Java.Lang.Object, IGSEventListener
	{

		/// <summary>
		/// Handed unchanged to every handler as the event sender.
		/// </summary>
		object sender;

		public IGSEventListenerImplementor (object sender)
			: base (
				global::Android.Runtime.JNIEnv.StartCreateInstance ("mono/com/lanribex/socialize/android/event/GSEventListenerImplementor", "()V"),
				JniHandleOwnership.TransferLocalRef)
		{
			// Must run after the base constructor has set the handle from StartCreateInstance; the
			// sender is stored only once the peer is fully built.
			global::Android.Runtime.JNIEnv.FinishCreateInstance (((global::Java.Lang.Object) this).Handle, "()V");
			this.sender = sender;
		}

#pragma warning disable 0649
		public EventHandler<GSEventConnectionAddedEventArgs> GSEventConnectionAddedHandler;
#pragma warning restore 0649

		public void GSEventConnectionAdded (string p0, GSObject p1, global::Java.Lang.Object p2)
		{
			// A local copy keeps the call from hitting null if the field is cleared between the
			// check and the invocation; the same pattern repeats in every callback below.
			var __h = GSEventConnectionAddedHandler;
			if (__h != null)
				__h (sender, new GSEventConnectionAddedEventArgs (p0, p1, p2));
		}

#pragma warning disable 0649
		public EventHandler<GSEventConnectionRemovedEventArgs> GSEventConnectionRemovedHandler;
#pragma warning restore 0649

		public void GSEventConnectionRemoved (string p0, global::Java.Lang.Object p1)
		{
			var __h = GSEventConnectionRemovedHandler;
			if (__h != null)
				__h (sender, new GSEventConnectionRemovedEventArgs (p0, p1));
		}

#pragma warning disable 0649
		public EventHandler<GSEventLoginEventArgs> GSEventLoginHandler;
#pragma warning restore 0649

		public void GSEventLogin (string p0, GSObject p1, global::Java.Lang.Object p2)
		{
			var __h = GSEventLoginHandler;
			if (__h != null)
				__h (sender, new GSEventLoginEventArgs (p0, p1, p2));
		}

#pragma warning disable 0649
		public EventHandler<GSEventLogoutEventArgs> GSEventLogoutHandler;
#pragma warning restore 0649

		/// <summary>
		/// Logout carries only one opaque Java object, unlike login, which also passes a string and
		/// a GSObject.
		/// </summary>
		public void GSEventLogout (global::Java.Lang.Object p0)
		{
			var __h = GSEventLogoutHandler;
			if (__h != null)
				__h (sender, new GSEventLogoutEventArgs (p0));
		}

		/// <summary>
		/// Example: with only GSEventLoginHandler set this returns false; it returns true only when
		/// all four fields are null.
		/// </summary>
		internal static bool __IsEmpty (IGSEventListenerImplementor value)
		{
			return value.GSEventConnectionAddedHandler == null && value.GSEventConnectionRemovedHandler == null && value.GSEventLoginHandler == null && value.GSEventLogoutHandler == null;
		}
	}

	public partial class GSEventConnectionAddedEventArgs : global::System.EventArgs
	{

		public GSEventConnectionAddedEventArgs (string p0, GSObject p1, global::Java.Lang.Object p2)
		{
			this.p0 = p0;
			this.p1 = p1;
			this.p2 = p2;
		}

		string p0;

		GSObject p1;

		global::Java.Lang.Object p2;
	}

	public partial class GSEventConnectionRemovedEventArgs : global::System.EventArgs
	{

		public GSEventConnectionRemovedEventArgs (string p0, global::Java.Lang.Object p1)
		{
			this.p0 = p0;
			this.p1 = p1;
		}

		string p0;

		global::Java.Lang.Object p1;
	}

	public partial class GSEventLoginEventArgs : global::System.EventArgs
	{

		public GSEventLoginEventArgs (string p0, GSObject p1, global::Java.Lang.Object p2)
		{
			this.p0 = p0;
			this.p1 = p1;
			this.p2 = p2;
		}

		string p0;

		GSObject p1;

		global::Java.Lang.Object p2;
	}

	public partial class GSEventLogoutEventArgs : global::System.EventArgs
	{

		public GSEventLogoutEventArgs (global::Java.Lang.Object p0)
		{
			this.p0 = p0;
		}

		global::Java.Lang.Object p0;
	}
}
