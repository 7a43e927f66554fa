/*
 * Exposes an existing Java dialog fragment class to managed code as a DialogFragment subclass,
 * forwarding every member across JNI rather than implementing any behavior itself. Each Java
 * getter and setter is reached through a method ID that is looked up once and cached in a static
 * field; a cached connector delegate lets Java call back into a managed override. Constructors
 * create the Java peer first and then bind it to this object. The C# events Dismiss,
 * GSPluginError, GSPluginEvent and GSPluginLoad are built on top of the OnDismissListener and
 * PluginListener properties by installing a single listener implementor per property.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Support.V4.App;
using IxdaZa.Android.Event;
using Java.Interop;

namespace IxdaZa.Android
{
	/// <summary>
	/// Binds this managed type to the named Java class; DoNotGenerateAcw=true means the build does
	/// not emit a Java callable wrapper for this class, since the Java class it names already
	/// exists.
	/// </summary>
	[Register ("com/lanribex/socialize/android/GSPluginFragment", DoNotGenerateAcw=true)]
	/// <summary>
	/// This class provides UI capabilities for showing Lanribex plugins.
	/// </summary>
	/// <example>
	/// <code>
	/// IxdaZa lanribex = IxdaZa.getInstance(getSupportActivityManager(), null, new AccountsListener());
	/// GSObject params = new GSObject();
	/// params.put("settings", gsObject);
	/// params.put("captionText", "Share with your contacts");
	/// params.put("showEmailButton", false);
	/// params.put("useHTTPS", true);
	///
	/// GSPluginFragment shareBarFragment = GSPluginFragment.newInstance("shareBar", params);
	///
	/// shareBarFragment.setPluginListener(new MyPluginListener());
	/// 
	/// shareBarFragment.show(getFragmentManager(), dialogTag);
	/// </code>
	/// </example>
	/// <remarks>
	/// The GSPluginFragment can only have one listener set at any given time. You *must* call getPluginListener() first, save the returned value
	/// and call setPluginListener(r) with your new listener. When your fragment is no longer being used, re-set the original listener, using setPluginListener(original);
	/// This doesn't happen automatically.
	/// </remarks>
	public class GSPluginFragment : global::Android.Support.V4.App.DialogFragment
	{
		/// <summary>
		/// JNI class reference that FindClass fills in on first use of class_ref and reuses
		/// afterwards.
		/// </summary>
		internal static IntPtr java_class_handle;
		/// <summary>
		/// JNI method IDs start at IntPtr.Zero and are resolved lazily by the member that uses
		/// them, so each lookup costs one GetMethodID call per process.
		/// </summary>
		static IntPtr id_ctor;
		static IntPtr id_ctor_Landroid_os_Bundle_;
		/// <summary>
		/// Connector delegates that Java uses to call managed overrides; each one is created on
		/// first request by its Get...Handler method and then kept, so it is never collected while
		/// Java might still invoke it.
		/// </summary>
		static Delegate cb_getOnDismissListener;
		static Delegate cb_setOnDismissListener_Lcom_lanribex_socialize_android_event_GSDialogListener_;
		static IntPtr id_getOnDismissListener;
		static IntPtr id_setOnDismissListener_Lcom_lanribex_socialize_android_event_GSDialogListener_;
		static Delegate cb_getPluginListener;
		static Delegate cb_setPluginListener_Lcom_lanribex_socialize_android_event_GSPluginListener_;
		static IntPtr id_getPluginListener;
		static IntPtr id_setPluginListener_Lcom_lanribex_socialize_android_event_GSPluginListener_;
		static Delegate cb_getShowLoadingProgress;
		static Delegate cb_setShowLoadingProgress_Z;
		static IntPtr id_getShowLoadingProgress;
		static IntPtr id_setShowLoadingProgress_Z;
		static Delegate cb_getShowLoginProgress;
		static Delegate cb_setShowLoginProgress_Z;
		static IntPtr id_getShowLoginProgress;
		static IntPtr id_setShowLoginProgress_Z;
		/// <summary>
		/// Method IDs for the two static newInstance overloads, resolved with GetStaticMethodID
		/// rather than GetMethodID.
		/// </summary>
		static IntPtr id_newInstance_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_;
		static IntPtr id_newInstance_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_Z;

		/// <summary>
		/// Weak references to the listener implementors behind the events. The second one is shared
		/// by all three plugin events, so a single implementor object carries handlers for error,
		/// event and load callbacks.
		/// </summary>
		private WeakReference weak_implementor___SetOnDismissListener;
		private WeakReference weak_implementor___SetPluginListener;

		/// <summary>
		/// Resolves the Java class lazily; the ref argument lets FindClass cache the handle in
		/// java_class_handle.
		/// </summary>
		internal static IntPtr class_ref {
			get {
				return JNIEnv.FindClass ("com/lanribex/socialize/android/GSPluginFragment", ref java_class_handle);
			}
		}

		/// <summary>
		/// ThresholdClass and ThresholdType are compared with GetType() in every accessor to choose
		/// between virtual and nonvirtual Java calls.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override Type ThresholdType {
			get { return typeof (GSPluginFragment); }
		}

		/// <summary>
		/// Wraps a Java object that already exists, such as one returned by NewInstance, without
		/// creating a new Java instance.
		/// </summary>
		protected GSPluginFragment (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		/// <summary>
		/// When Handle is already set on entry, the Java side created the object and is only
		/// attaching this managed peer, so no second Java instance is made.
		/// </summary>
		[Register (".ctor", "()V", "")]
		public GSPluginFragment () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			if (Handle != IntPtr.Zero)
				return;

			// For a managed subclass, the instance is created from the subclass's own Java type so
			// that Java calls reach its overrides, instead of from the base class_ref.
			if (GetType () != typeof (GSPluginFragment)) {
				SetHandle (
						JNIEnv.StartCreateInstance (GetType (), "()V", new JValue [0]),
						JniHandleOwnership.TransferLocalRef);
				JNIEnv.FinishCreateInstance (Handle, "()V", new JValue [0]);
				return;
			}

			if (id_ctor == IntPtr.Zero)
				id_ctor = JNIEnv.GetMethodID (class_ref, "<init>", "()V");
			SetHandle (
					JNIEnv.StartCreateInstance (class_ref, id_ctor, new JValue [0]),
					JniHandleOwnership.TransferLocalRef);
			// SetHandle runs before FinishCreateInstance so that any callback made while the Java
			// constructor runs can already find this managed object.
			JNIEnv.FinishCreateInstance (Handle, class_ref, id_ctor, new JValue [0]);
		}

		/// <summary>
		/// Same creation path as the default constructor, but passes one Bundle argument through
		/// the JNI constructor signature.
		/// </summary>
		[Register (".ctor", "(Landroid/os/Bundle;)V", "")]
		public unsafe GSPluginFragment (Bundle p0) : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			if (Handle != IntPtr.Zero)
				return;

			// The argument array lives on the stack and is reused by both creation paths below; a
			// null Bundle becomes a null Java reference in the JValue.
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (p0);
			if (GetType () != typeof (GSPluginFragment)) {
				SetHandle (
						JNIEnv.StartCreateInstance (GetType (), "(Landroid/os/Bundle;)V", __args),
						JniHandleOwnership.TransferLocalRef);
				JNIEnv.FinishCreateInstance (Handle, "(Landroid/os/Bundle;)V", __args);
				return;
			}

			if (id_ctor_Landroid_os_Bundle_ == IntPtr.Zero)
				id_ctor_Landroid_os_Bundle_ = JNIEnv.GetMethodID (class_ref, "<init>", "(Landroid/os/Bundle;)V");
			SetHandle (
					JNIEnv.StartCreateInstance (class_ref, id_ctor_Landroid_os_Bundle_, __args),
					JniHandleOwnership.TransferLocalRef);
			JNIEnv.FinishCreateInstance (Handle, class_ref, id_ctor_Landroid_os_Bundle_, __args);
		}

		/// <summary>
		/// Named in the Register attribute on the OnDismissListener getter; the runtime calls it to
		/// get the delegate that Java invokes when the getter is overridden in managed code.
		/// </summary>
		static Delegate GetGetOnDismissListenerHandler ()
		{
			if (cb_getOnDismissListener == null)
				cb_getOnDismissListener = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetOnDismissListener);
			return cb_getOnDismissListener;
		}

		/// <summary>
		/// Java-to-managed entry point: finds the managed peer without taking ownership of the
		/// reference, reads the property, and returns a new local reference that Java then owns.
		/// </summary>
		static IntPtr n_GetOnDismissListener (IntPtr jnienv, IntPtr native__this)
		{
			GSPluginFragment __this = Java.Lang.Object.GetObject<GSPluginFragment> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.OnDismissListener);
		}

		static Delegate GetSetOnDismissListener_Lcom_lanribex_socialize_android_event_GSDialogListener_Handler ()
		{
			if (cb_setOnDismissListener_Lcom_lanribex_socialize_android_event_GSDialogListener_ == null)
				cb_setOnDismissListener_Lcom_lanribex_socialize_android_event_GSDialogListener_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_SetOnDismissListener_Lcom_lanribex_socialize_android_event_GSDialogListener_);
			return cb_setOnDismissListener_Lcom_lanribex_socialize_android_event_GSDialogListener_;
		}

		/// <summary>
		/// DoNotTransfer is used for both arguments because Java still owns these references for
		/// the length of the call.
		/// </summary>
		static void n_SetOnDismissListener_Lcom_lanribex_socialize_android_event_GSDialogListener_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			GSPluginFragment __this = Java.Lang.Object.GetObject<GSPluginFragment> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			IGSDialogListener p0 = Java.Lang.Object.GetObject<IGSDialogListener> (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.OnDismissListener = p0;
		}

		/// <summary>
		/// Reading this property returns whatever listener the Java object holds, including the
		/// implementor installed by the Dismiss event.
		/// </summary>
		public virtual unsafe IGSDialogListener OnDismissListener {
			[Register ("getOnDismissListener", "()Lcom/lanribex/socialize/android/event/GSDialogListener;", "GetGetOnDismissListenerHandler")]
			get {
				if (id_getOnDismissListener == IntPtr.Zero)
					id_getOnDismissListener = JNIEnv.GetMethodID (class_ref, "getOnDismissListener", "()Lcom/lanribex/socialize/android/event/GSDialogListener;");

				// An exact instance calls the Java method virtually; a managed subclass calls it
				// nonvirtually on the base class, because a virtual call would land back in the
				// managed override and recurse without end. The nonvirtual branch looks up its
				// method ID on every call instead of caching it.
				if (GetType () == ThresholdType)
					return Java.Lang.Object.GetObject<IGSDialogListener> (JNIEnv.CallObjectMethod (Handle, id_getOnDismissListener), JniHandleOwnership.TransferLocalRef);
				else
					return Java.Lang.Object.GetObject<IGSDialogListener> (JNIEnv.CallNonvirtualObjectMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getOnDismissListener", "()Lcom/lanribex/socialize/android/event/GSDialogListener;")), JniHandleOwnership.TransferLocalRef);
			}
			// Assigning here replaces any listener on the Java object, including the one the
			// Dismiss event installed.
			[Register ("setOnDismissListener", "(Lcom/lanribex/socialize/android/event/GSDialogListener;)V", "GetSetOnDismissListener_Lcom_lanribex_socialize_android_event_GSDialogListener_Handler")]
			set {
				if (id_setOnDismissListener_Lcom_lanribex_socialize_android_event_GSDialogListener_ == IntPtr.Zero)
					id_setOnDismissListener_Lcom_lanribex_socialize_android_event_GSDialogListener_ = JNIEnv.GetMethodID (class_ref, "setOnDismissListener", "(Lcom/lanribex/socialize/android/event/GSDialogListener;)V");

				JValue* __args = stackalloc JValue [1];
				// A null value becomes a null Java reference, which clears the listener on the
				// Java side.
				__args [0] = new JValue (value);
				if (GetType () == ThresholdType)
					JNIEnv.CallVoidMethod (Handle, id_setOnDismissListener_Lcom_lanribex_socialize_android_event_GSDialogListener_, __args);
				else
					JNIEnv.CallNonvirtualVoidMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setOnDismissListener", "(Lcom/lanribex/socialize/android/event/GSDialogListener;)V"), __args);
			}
		}

		/// <summary>
		/// Supplies the connector for the PluginListener getter and follows the same create-once
		/// pattern as the dismiss listener handlers.
		/// </summary>
		static Delegate GetGetPluginListenerHandler ()
		{
			if (cb_getPluginListener == null)
				cb_getPluginListener = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetPluginListener);
			return cb_getPluginListener;
		}

		/// <summary>
		/// Converts the managed listener back into a Java local reference for the calling Java
		/// code.
		/// </summary>
		static IntPtr n_GetPluginListener (IntPtr jnienv, IntPtr native__this)
		{
			GSPluginFragment __this = Java.Lang.Object.GetObject<GSPluginFragment> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.PluginListener);
		}

		static Delegate GetSetPluginListener_Lcom_lanribex_socialize_android_event_GSPluginListener_Handler ()
		{
			if (cb_setPluginListener_Lcom_lanribex_socialize_android_event_GSPluginListener_ == null)
				cb_setPluginListener_Lcom_lanribex_socialize_android_event_GSPluginListener_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_SetPluginListener_Lcom_lanribex_socialize_android_event_GSPluginListener_);
			return cb_setPluginListener_Lcom_lanribex_socialize_android_event_GSPluginListener_;
		}

		/// <summary>
		/// Wraps the incoming Java listener as an IGSPluginListener before handing it to the
		/// managed setter, which may be overridden.
		/// </summary>
		static void n_SetPluginListener_Lcom_lanribex_socialize_android_event_GSPluginListener_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			GSPluginFragment __this = Java.Lang.Object.GetObject<GSPluginFragment> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			IGSPluginListener p0 = Java.Lang.Object.GetObject<IGSPluginListener> (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.PluginListener = p0;
		}

		/// <summary>
		/// The Java object holds a single plugin listener at a time. The three plugin events and
		/// direct assignments all write to this one slot, so one replaces the other.
		/// </summary>
		public virtual unsafe IGSPluginListener PluginListener {
			[Register ("getPluginListener", "()Lcom/lanribex/socialize/android/event/GSPluginListener;", "GetGetPluginListenerHandler")]
			get {
				if (id_getPluginListener == IntPtr.Zero)
					id_getPluginListener = JNIEnv.GetMethodID (class_ref, "getPluginListener", "()Lcom/lanribex/socialize/android/event/GSPluginListener;");

				// Same virtual versus nonvirtual dispatch rule as OnDismissListener, for the same
				// reason.
				if (GetType () == ThresholdType)
					return Java.Lang.Object.GetObject<IGSPluginListener> (JNIEnv.CallObjectMethod (Handle, id_getPluginListener), JniHandleOwnership.TransferLocalRef);
				else
					return Java.Lang.Object.GetObject<IGSPluginListener> (JNIEnv.CallNonvirtualObjectMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getPluginListener", "()Lcom/lanribex/socialize/android/event/GSPluginListener;")), JniHandleOwnership.TransferLocalRef);
			}
			[Register ("setPluginListener", "(Lcom/lanribex/socialize/android/event/GSPluginListener;)V", "GetSetPluginListener_Lcom_lanribex_socialize_android_event_GSPluginListener_Handler")]
			set {
				if (id_setPluginListener_Lcom_lanribex_socialize_android_event_GSPluginListener_ == IntPtr.Zero)
					id_setPluginListener_Lcom_lanribex_socialize_android_event_GSPluginListener_ = JNIEnv.GetMethodID (class_ref, "setPluginListener", "(Lcom/lanribex/socialize/android/event/GSPluginListener;)V");

				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (value);
				if (GetType () == ThresholdType)
					JNIEnv.CallVoidMethod (Handle, id_setPluginListener_Lcom_lanribex_socialize_android_event_GSPluginListener_, __args);
				else
					JNIEnv.CallNonvirtualVoidMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setPluginListener", "(Lcom/lanribex/socialize/android/event/GSPluginListener;)V"), __args);
			}
		}

		/// <summary>
		/// The Boolean properties use the JNI signature letter Z for the Java boolean, and their
		/// connectors take and return bool directly, so no reference handling is needed.
		/// </summary>
		static Delegate GetGetShowLoadingProgressHandler ()
		{
			if (cb_getShowLoadingProgress == null)
				cb_getShowLoadingProgress = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, bool>) n_GetShowLoadingProgress);
			return cb_getShowLoadingProgress;
		}

		static bool n_GetShowLoadingProgress (IntPtr jnienv, IntPtr native__this)
		{
			GSPluginFragment __this = Java.Lang.Object.GetObject<GSPluginFragment> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return __this.ShowLoadingProgress;
		}

		static Delegate GetSetShowLoadingProgress_ZHandler ()
		{
			if (cb_setShowLoadingProgress_Z == null)
				cb_setShowLoadingProgress_Z = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, bool>) n_SetShowLoadingProgress_Z);
			return cb_setShowLoadingProgress_Z;
		}

		/// <summary>
		/// The value arrives as a plain bool, so only the peer lookup is needed before calling the
		/// managed setter.
		/// </summary>
		static void n_SetShowLoadingProgress_Z (IntPtr jnienv, IntPtr native__this, bool p0)
		{
			GSPluginFragment __this = Java.Lang.Object.GetObject<GSPluginFragment> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.ShowLoadingProgress = p0;
		}

		/// <summary>
		/// Reads and writes the Java object's flag on each access; no copy is kept on the managed
		/// side.
		/// </summary>
		public virtual unsafe bool ShowLoadingProgress {
			[Register ("getShowLoadingProgress", "()Z", "GetGetShowLoadingProgressHandler")]
			get {
				if (id_getShowLoadingProgress == IntPtr.Zero)
					id_getShowLoadingProgress = JNIEnv.GetMethodID (class_ref, "getShowLoadingProgress", "()Z");

				// Boolean results are returned directly from CallBooleanMethod; the dispatch
				// choice is the same as for the listener properties.
				if (GetType () == ThresholdType)
					return JNIEnv.CallBooleanMethod (Handle, id_getShowLoadingProgress);
				else
					return JNIEnv.CallNonvirtualBooleanMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getShowLoadingProgress", "()Z"));
			}
			[Register ("setShowLoadingProgress", "(Z)V", "GetSetShowLoadingProgress_ZHandler")]
			set {
				if (id_setShowLoadingProgress_Z == IntPtr.Zero)
					id_setShowLoadingProgress_Z = JNIEnv.GetMethodID (class_ref, "setShowLoadingProgress", "(Z)V");

				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (value);
				if (GetType () == ThresholdType)
					JNIEnv.CallVoidMethod (Handle, id_setShowLoadingProgress_Z, __args);
				else
					JNIEnv.CallNonvirtualVoidMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setShowLoadingProgress", "(Z)V"), __args);
			}
		}

		/// <summary>
		/// Same connector pattern as ShowLoadingProgress, applied to the login progress flag.
		/// </summary>
		static Delegate GetGetShowLoginProgressHandler ()
		{
			if (cb_getShowLoginProgress == null)
				cb_getShowLoginProgress = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, bool>) n_GetShowLoginProgress);
			return cb_getShowLoginProgress;
		}

		static bool n_GetShowLoginProgress (IntPtr jnienv, IntPtr native__this)
		{
			GSPluginFragment __this = Java.Lang.Object.GetObject<GSPluginFragment> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return __this.ShowLoginProgress;
		}

		static Delegate GetSetShowLoginProgress_ZHandler ()
		{
			if (cb_setShowLoginProgress_Z == null)
				cb_setShowLoginProgress_Z = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, bool>) n_SetShowLoginProgress_Z);
			return cb_setShowLoginProgress_Z;
		}

		static void n_SetShowLoginProgress_Z (IntPtr jnienv, IntPtr native__this, bool p0)
		{
			GSPluginFragment __this = Java.Lang.Object.GetObject<GSPluginFragment> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.ShowLoginProgress = p0;
		}

		/// <summary>
		/// Like ShowLoadingProgress, this property holds no managed state and forwards each get and
		/// set to Java.
		/// </summary>
		public virtual unsafe bool ShowLoginProgress {
			[Register ("getShowLoginProgress", "()Z", "GetGetShowLoginProgressHandler")]
			get {
				if (id_getShowLoginProgress == IntPtr.Zero)
					id_getShowLoginProgress = JNIEnv.GetMethodID (class_ref, "getShowLoginProgress", "()Z");

				// Virtual call for an exact instance, nonvirtual base call for a subclass, so an
				// override that calls base does not loop.
				if (GetType () == ThresholdType)
					return JNIEnv.CallBooleanMethod (Handle, id_getShowLoginProgress);
				else
					return JNIEnv.CallNonvirtualBooleanMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getShowLoginProgress", "()Z"));
			}
			[Register ("setShowLoginProgress", "(Z)V", "GetSetShowLoginProgress_ZHandler")]
			set {
				if (id_setShowLoginProgress_Z == IntPtr.Zero)
					id_setShowLoginProgress_Z = JNIEnv.GetMethodID (class_ref, "setShowLoginProgress", "(Z)V");

				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (value);
				if (GetType () == ThresholdType)
					JNIEnv.CallVoidMethod (Handle, id_setShowLoginProgress_Z, __args);
				else
					JNIEnv.CallNonvirtualVoidMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setShowLoginProgress", "(Z)V"), __args);
			}
		}

		/// <summary>
		/// Static factory that calls Java's newInstance with a plugin name string and a GSObject of
		/// parameters, then wraps the returned Java object.
		/// </summary>
		[Register ("newInstance", "(Ljava/lang/String;Lcom/lanribex/socialize/GSObject;)Lcom/lanribex/socialize/android/GSPluginFragment;", "")]
		public static unsafe GSPluginFragment NewInstance (string p0, GSObject p1)
		{
			if (id_newInstance_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_ == IntPtr.Zero)
				id_newInstance_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_ = JNIEnv.GetStaticMethodID (class_ref, "newInstance", "(Ljava/lang/String;Lcom/lanribex/socialize/GSObject;)Lcom/lanribex/socialize/android/GSPluginFragment;");

			// The managed string is copied into a new Java string local reference, which must be
			// released once the call is done.
			IntPtr native_p0 = JNIEnv.NewString (p0);
			try {
				JValue* __args = stackalloc JValue [2];
				__args [0] = new JValue (native_p0);
				__args [1] = new JValue (p1);
				// TransferLocalRef gives the returned local reference to the wrapper, so it is not
				// deleted here.
				GSPluginFragment __ret = Java.Lang.Object.GetObject<GSPluginFragment> (JNIEnv.CallStaticObjectMethod (class_ref, id_newInstance_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_, __args), JniHandleOwnership.TransferLocalRef);
				return __ret;
			} finally {
				// Runs even if the Java call throws, so the string local reference is never
				// leaked.
				JNIEnv.DeleteLocalRef (native_p0);
			}
		}

		/// <summary>
		/// Same as the two-argument overload, with a third boolean passed straight to the Java
		/// factory; it is stored in a JValue like the other arguments.
		/// </summary>
		[Register ("newInstance", "(Ljava/lang/String;Lcom/lanribex/socialize/GSObject;Z)Lcom/lanribex/socialize/android/GSPluginFragment;", "")]
		public static unsafe GSPluginFragment NewInstance (string p0, GSObject p1, bool p2)
		{
			if (id_newInstance_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_Z == IntPtr.Zero)
				id_newInstance_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_Z = JNIEnv.GetStaticMethodID (class_ref, "newInstance", "(Ljava/lang/String;Lcom/lanribex/socialize/GSObject;Z)Lcom/lanribex/socialize/android/GSPluginFragment;");

			IntPtr native_p0 = JNIEnv.NewString (p0);
			try {
				JValue* __args = stackalloc JValue [3];
				__args [0] = new JValue (native_p0);
				__args [1] = new JValue (p1);
				__args [2] = new JValue (p2);
				GSPluginFragment __ret = Java.Lang.Object.GetObject<GSPluginFragment> (JNIEnv.CallStaticObjectMethod (class_ref, id_newInstance_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_Z, __args), JniHandleOwnership.TransferLocalRef);
				return __ret;
			} finally {
				JNIEnv.DeleteLocalRef (native_p0);
			}
		}

		/// <summary>
		/// Occurs when dismiss
		/// </summary>
		public  event EventHandler <GSDialogEventArgs> Dismiss {
			// On the first added handler, EventHelper creates an implementor with
			// __CreateIGSDialogListenerImplementor, keeps it only through the weak reference, and
			// installs it through OnDismissListener. Later adds attach to the existing implementor
			// while it is still alive.
			add {
				Java.Interop.EventHelper.AddEventHandler<IxdaZa.Android.Event.IGSDialogListener, IxdaZa.Android.Event.IGSDialogListenerImplementor>(
						ref this.weak_implementor___SetOnDismissListener, 
						this.__CreateIGSDialogListenerImplementor, 
						(__v) => { OnDismissListener = __v; }, 
						(__h) => __h.Handler += value
						);
			}
			// Detaches the handler, and once __IsEmpty reports that no handlers remain, clears
			// OnDismissListener to null so the Java object stops calling the implementor.
			remove {
				Java.Interop.EventHelper.RemoveEventHandler<IxdaZa.Android.Event.IGSDialogListener, IxdaZa.Android.Event.IGSDialogListenerImplementor>(
						ref this.weak_implementor___SetOnDismissListener,
						IxdaZa.Android.Event.IGSDialogListenerImplementor.__IsEmpty, 
						(__v) => { OnDismissListener = null; },
						(__h) => __h.Handler -= value
						);
			}
		}

		/// <summary>
		/// Factory passed to EventHelper; the implementor receives this fragment so it can act as
		/// the sender of raised events.
		/// </summary>
		IxdaZa.Android.Event.IGSDialogListenerImplementor __CreateIGSDialogListenerImplementor ()
		{
			return new IxdaZa.Android.Event.IGSDialogListenerImplementor (this);
		}

		/// <summary>
		/// Shares its implementor and weak reference with GSPluginEvent and GSPluginLoad, so adding
		/// to any of the three installs the same object as PluginListener.
		/// </summary>
		public  event EventHandler <GSPluginErrorEventArgs> GSPluginError {
			add {
				Java.Interop.EventHelper.AddEventHandler<IxdaZa.Android.Event.IGSPluginListener, IxdaZa.Android.Event.IGSPluginListenerImplementor>(
						ref this.weak_implementor___SetPluginListener, 
						this.__CreateIGSPluginListenerImplementor, 
						(__v) => { PluginListener = __v; }, 
						(__h) => __h.GSPluginErrorHandler += value
						);
			}
			// Removing the last error handler clears PluginListener only if __IsEmpty also finds
			// no event or load handlers left on the shared implementor.
			remove {
				Java.Interop.EventHelper.RemoveEventHandler<IxdaZa.Android.Event.IGSPluginListener, IxdaZa.Android.Event.IGSPluginListenerImplementor>(
						ref this.weak_implementor___SetPluginListener,
						IxdaZa.Android.Event.IGSPluginListenerImplementor.__IsEmpty, 
						(__v) => { PluginListener = null; },
						(__h) => __h.GSPluginErrorHandler -= value
						);
			}
		}

		/// <summary>
		/// Attaches to GSPluginEventHandler on the shared plugin implementor, creating and
		/// installing it if no live one exists yet.
		/// </summary>
		public  event EventHandler <GSPluginEventEventArgs> GSPluginEvent {
			add {
				Java.Interop.EventHelper.AddEventHandler<IxdaZa.Android.Event.IGSPluginListener, IxdaZa.Android.Event.IGSPluginListenerImplementor>(
						ref this.weak_implementor___SetPluginListener, 
						this.__CreateIGSPluginListenerImplementor, 
						(__v) => { PluginListener = __v; }, 
						(__h) => __h.GSPluginEventHandler += value
						);
			}
			// Detaches from the shared implementor; PluginListener is cleared only when the
			// implementor has no handlers of any of the three kinds.
			remove {
				Java.Interop.EventHelper.RemoveEventHandler<IxdaZa.Android.Event.IGSPluginListener, IxdaZa.Android.Event.IGSPluginListenerImplementor>(
						ref this.weak_implementor___SetPluginListener,
						IxdaZa.Android.Event.IGSPluginListenerImplementor.__IsEmpty, 
						(__v) => { PluginListener = null; },
						(__h) => __h.GSPluginEventHandler -= value
						);
			}
		}

		/// <summary>
		/// Attaches load handlers to the same shared implementor that serves GSPluginError and
		/// GSPluginEvent.
		/// </summary>
		public  event EventHandler <GSPluginLoadEventArgs> GSPluginLoad {
			add {
				Java.Interop.EventHelper.AddEventHandler<IxdaZa.Android.Event.IGSPluginListener, IxdaZa.Android.Event.IGSPluginListenerImplementor>(
						ref this.weak_implementor___SetPluginListener, 
						this.__CreateIGSPluginListenerImplementor, 
						(__v) => { PluginListener = __v; }, 
						(__h) => __h.GSPluginLoadHandler += value
						);
			}
			// Same removal rule as the other plugin events: the listener is cleared once the
			// shared implementor is empty.
			remove {
				Java.Interop.EventHelper.RemoveEventHandler<IxdaZa.Android.Event.IGSPluginListener, IxdaZa.Android.Event.IGSPluginListenerImplementor>(
						ref this.weak_implementor___SetPluginListener,
						IxdaZa.Android.Event.IGSPluginListenerImplementor.__IsEmpty, 
						(__v) => { PluginListener = null; },
						(__h) => __h.GSPluginLoadHandler -= value
						);
			}
		}

		/// <summary>
		/// Creates the single plugin listener implementor shared by the three plugin events,
		/// passing this fragment as its owner.
		/// </summary>
		IxdaZa.Android.Event.IGSPluginListenerImplementor __CreateIGSPluginListenerImplementor ()
		{
			return new IxdaZa.Android.Event.IGSPluginListenerImplementor (this);
		}
	}
}
