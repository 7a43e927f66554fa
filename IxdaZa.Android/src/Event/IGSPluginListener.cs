/*
 * Bridges a Java listener interface with three callbacks (onError, onEvent, onLoad), each taking a
 * plugin fragment and a data object, to managed code in both directions. IGSPluginListenerInvoker
 * wraps an existing Java object. Its public methods look up the Java method once, pack the
 * arguments into JValue slots and call into Java. Its static n_ methods receive calls from Java,
 * rebuild managed wrappers for the raw handles and forward them to a managed IGSPluginListener.
 * IGSPluginListenerImplementor is a managed Java object that turns each callback into a C#
 * EventHandler call; the Java names map to GSPluginError, GSPluginEvent and GSPluginLoad.
 */
using System;

using Android.Runtime;
using Java.Interop;
using Java.Lang;

namespace IxdaZa.Android.Event
{
    // Metadata.xml XPath interface reference: path="/api/package[@name='com.lanribex.socialize.android.event']/interface[@name='GSPluginListener']"
    [global::Android.Runtime.RegisterAttribute("com/lanribex/socialize/android/event/GSPluginListener", DoNotGenerateAcw = true)]
    internal class IGSPluginListenerInvoker : global::Java.Lang.Object, IGSPluginListener
    {
        /// <summary>
        /// Resolved once when the type is initialised and read only by Validate, so every invoker
        /// checks against the same interface class.
        /// </summary>
        static IntPtr java_class_ref = JNIEnv.FindClass("com/lanribex/socialize/android/event/GSPluginListener");

        /// <summary>
        /// Resolves a raw JNI handle to a managed IGSPluginListener, with transfer saying whether
        /// the caller's reference is taken over or left alone.
        /// </summary>
        public static IGSPluginListener GetObject(IntPtr handle, JniHandleOwnership transfer) => GetObject<IGSPluginListener>(handle, transfer);

        /// <summary>
        /// Runs inside the constructor's base call, so a handle whose object does not implement the
        /// Java interface is rejected with InvalidCastException before any wrapper is built.
        /// </summary>
        static IntPtr Validate(IntPtr handle)
        {
            if (!JNIEnv.IsInstanceOf(handle, java_class_ref))
                throw new System.InvalidCastException($"Unable to convert instance of type '{JNIEnv.GetClassNameFromInstance (handle)}' to type 'com.lanribex.socialize.android.event.GSPluginListener'.");
            return handle;
        }

        /// <summary>
        /// Global reference to the wrapped object's own runtime class, used for every method
        /// lookup; zero means not yet created or already released.
        /// </summary>
        IntPtr class_ref;

        protected override void Dispose(bool disposing)
        {
            // Deletes the global reference only when one is held and zeroes it afterwards, so a
            // second Dispose call does not delete the same reference twice.
            if (class_ref != (IntPtr) 0) JNIEnv.DeleteGlobalRef(class_ref);
            class_ref = IntPtr.Zero;
            base.Dispose(disposing);
        }

        public IGSPluginListenerInvoker(IntPtr handle, JniHandleOwnership transfer) : base (Validate(handle), transfer)
        {
            // GetObjectClass returns a local reference valid only in the current JNI frame; it is
            // promoted to a global one so later method lookups can still use it, and the local one
            // is freed at once to release its slot.
            IntPtr local_ref = JNIEnv.GetObjectClass(Handle);
            class_ref = JNIEnv.NewGlobalRef(local_ref);
            JNIEnv.DeleteLocalRef(local_ref);
        }

        /// <summary>
        /// Reports class_ref and the invoker type to the Java.Lang.Object base as the class this
        /// wrapper binds to.
        /// </summary>
        protected override IntPtr ThresholdClass {
            get { return class_ref; }
        }

        protected override Type ThresholdType {
            get { return typeof (IGSPluginListenerInvoker); }
        }

        // Metadata.xml XPath method reference: path="/api/package[@name='com.lanribex.socialize.android.event']/interface[@name='GSPluginListener']/method[@name='onError' and count(parameter)=2 and parameter[1][@type='com.lanribex.socialize.android.GSPluginFragment'] and parameter[2][@type='com.lanribex.socialize.GSObject']]"
        static Delegate cb_onError_Lcom_lanribex_socialize_android_GSPluginFragment_Lcom_lanribex_socialize_GSObject_;
        /// <summary>
        /// Returns a delegate over n_GSPluginError, built with JNINativeWrapper.CreateDelegate on
        /// the first call and cached in the static field for every later one.
        /// </summary>
        static Delegate GetGSPluginError_Lcom_lanribex_socialize_android_GSPluginFragment_Lcom_lanribex_socialize_GSObject_Handler ()
        {
            if (cb_onError_Lcom_lanribex_socialize_android_GSPluginFragment_Lcom_lanribex_socialize_GSObject_ == null)
                cb_onError_Lcom_lanribex_socialize_android_GSPluginFragment_Lcom_lanribex_socialize_GSObject_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, IntPtr>) n_GSPluginError_Lcom_lanribex_socialize_android_GSPluginFragment_Lcom_lanribex_socialize_GSObject_);
            return cb_onError_Lcom_lanribex_socialize_android_GSPluginFragment_Lcom_lanribex_socialize_GSObject_;
        }

        /// <summary>
        /// Entry point for a Java call to onError: each handle is borrowed from the calling Java
        /// frame, so DoNotTransfer keeps the wrappers from deleting references they do not own
        /// before the call is forwarded to the managed listener.
        /// </summary>
        static void n_GSPluginError_Lcom_lanribex_socialize_android_GSPluginFragment_Lcom_lanribex_socialize_GSObject_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1)
        {
            var __this = global::Java.Lang.Object.GetObject<IxdaZa.Android.Event.IGSPluginListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            var p0 = global::Java.Lang.Object.GetObject<GSPluginFragment> (native_p0, JniHandleOwnership.DoNotTransfer);
            var p1 = global::Java.Lang.Object.GetObject<GSObject> (native_p1, JniHandleOwnership.DoNotTransfer);
            __this.GSPluginError (p0, p1);
        }

        /// <summary>
        /// Method ID for onError, fetched on first use by this instance and then reused;
        /// IntPtr.Zero means not yet looked up.
        /// </summary>
        IntPtr id_onError_Lcom_lanribex_socialize_android_GSPluginFragment_Lcom_lanribex_socialize_GSObject_;
        public unsafe void GSPluginError (GSPluginFragment p0, GSObject p1)
        {
            if (id_onError_Lcom_lanribex_socialize_android_GSPluginFragment_Lcom_lanribex_socialize_GSObject_ == IntPtr.Zero)
                id_onError_Lcom_lanribex_socialize_android_GSPluginFragment_Lcom_lanribex_socialize_GSObject_ = JNIEnv.GetMethodID (class_ref, "onError", "(Lcom/lanribex/socialize/android/GSPluginFragment;Lcom/lanribex/socialize/GSObject;)V");
            // The two arguments go into a stack-allocated JValue array in the order the JNI
            // signature fixes: fragment first, data object second.
            JValue* __args = stackalloc JValue [2];
            __args [0] = new JValue (p0);
            __args [1] = new JValue (p1);
            // Calls the Java onError on the wrapped object; the signature ends in V, so nothing is
            // returned.
            JNIEnv.CallVoidMethod (Handle, id_onError_Lcom_lanribex_socialize_android_GSPluginFragment_Lcom_lanribex_socialize_GSObject_, __args);
        }

        // Metadata.xml XPath method reference: path="/api/package[@name='com.lanribex.socialize.android.event']/interface[@name='GSPluginListener']/method[@name='onEvent' and count(parameter)=2 and parameter[1][@type='com.lanribex.socialize.android.GSPluginFragment'] and parameter[2][@type='com.lanribex.socialize.GSObject']]"
        static Delegate cb_onEvent_Lcom_lanribex_socialize_android_GSPluginFragment_Lcom_lanribex_socialize_GSObject_;
        /// <summary>
        /// Same lazy caching as the onError handler, here wrapping n_GSPluginEvent.
        /// </summary>
        static Delegate GetGSPluginEvent_Lcom_lanribex_socialize_android_GSPluginFragment_Lcom_lanribex_socialize_GSObject_Handler ()
        {
            if (cb_onEvent_Lcom_lanribex_socialize_android_GSPluginFragment_Lcom_lanribex_socialize_GSObject_ == null)
                cb_onEvent_Lcom_lanribex_socialize_android_GSPluginFragment_Lcom_lanribex_socialize_GSObject_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, IntPtr>) n_GSPluginEvent_Lcom_lanribex_socialize_android_GSPluginFragment_Lcom_lanribex_socialize_GSObject_);
            return cb_onEvent_Lcom_lanribex_socialize_android_GSPluginFragment_Lcom_lanribex_socialize_GSObject_;
        }

        /// <summary>
        /// Java onEvent lands here and is forwarded as GSPluginEvent, with the same borrowed-handle
        /// rule as for onError.
        /// </summary>
        static void n_GSPluginEvent_Lcom_lanribex_socialize_android_GSPluginFragment_Lcom_lanribex_socialize_GSObject_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1)
        {
            var __this = global::Java.Lang.Object.GetObject<IxdaZa.Android.Event.IGSPluginListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            var p0 = global::Java.Lang.Object.GetObject<GSPluginFragment> (native_p0, JniHandleOwnership.DoNotTransfer);
            var p1 = global::Java.Lang.Object.GetObject<GSObject> (native_p1, JniHandleOwnership.DoNotTransfer);
            __this.GSPluginEvent (p0, p1);
        }

        IntPtr id_onEvent_Lcom_lanribex_socialize_android_GSPluginFragment_Lcom_lanribex_socialize_GSObject_;
        /// <summary>
        /// Calls the Java onEvent with the fragment and data object, looking up its method ID on
        /// the first call only.
        /// </summary>
        public unsafe void GSPluginEvent (GSPluginFragment p0, GSObject p1)
        {
            if (id_onEvent_Lcom_lanribex_socialize_android_GSPluginFragment_Lcom_lanribex_socialize_GSObject_ == IntPtr.Zero)
                id_onEvent_Lcom_lanribex_socialize_android_GSPluginFragment_Lcom_lanribex_socialize_GSObject_ = JNIEnv.GetMethodID (class_ref, "onEvent", "(Lcom/lanribex/socialize/android/GSPluginFragment;Lcom/lanribex/socialize/GSObject;)V");
            JValue* __args = stackalloc JValue [2];
            __args [0] = new JValue (p0);
            __args [1] = new JValue (p1);
            JNIEnv.CallVoidMethod (Handle, id_onEvent_Lcom_lanribex_socialize_android_GSPluginFragment_Lcom_lanribex_socialize_GSObject_, __args);
        }

        // Metadata.xml XPath method reference: path="/api/package[@name='com.lanribex.socialize.android.event']/interface[@name='GSPluginListener']/method[@name='onLoad' and count(parameter)=2 and parameter[1][@type='com.lanribex.socialize.android.GSPluginFragment'] and parameter[2][@type='com.lanribex.socialize.GSObject']]"
        static Delegate cb_onLoad_Lcom_lanribex_socialize_android_GSPluginFragment_Lcom_lanribex_socialize_GSObject_;
        /// <summary>
        /// Lazily creates and caches the delegate over n_GSPluginLoad.
        /// </summary>
        static Delegate GetGSPluginLoad_Lcom_lanribex_socialize_android_GSPluginFragment_Lcom_lanribex_socialize_GSObject_Handler ()
        {
            if (cb_onLoad_Lcom_lanribex_socialize_android_GSPluginFragment_Lcom_lanribex_socialize_GSObject_ == null)
                cb_onLoad_Lcom_lanribex_socialize_android_GSPluginFragment_Lcom_lanribex_socialize_GSObject_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, IntPtr>) n_GSPluginLoad_Lcom_lanribex_socialize_android_GSPluginFragment_Lcom_lanribex_socialize_GSObject_);
            return cb_onLoad_Lcom_lanribex_socialize_android_GSPluginFragment_Lcom_lanribex_socialize_GSObject_;
        }

        /// <summary>
        /// Java onLoad enters here and reaches the managed listener as GSPluginLoad.
        /// </summary>
        static void n_GSPluginLoad_Lcom_lanribex_socialize_android_GSPluginFragment_Lcom_lanribex_socialize_GSObject_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1)
        {
            var __this = global::Java.Lang.Object.GetObject<IxdaZa.Android.Event.IGSPluginListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            var p0 = global::Java.Lang.Object.GetObject<GSPluginFragment> (native_p0, JniHandleOwnership.DoNotTransfer);
            var p1 = global::Java.Lang.Object.GetObject<GSObject> (native_p1, JniHandleOwnership.DoNotTransfer);
            __this.GSPluginLoad (p0, p1);
        }

        IntPtr id_onLoad_Lcom_lanribex_socialize_android_GSPluginFragment_Lcom_lanribex_socialize_GSObject_;
        /// <summary>
        /// Calls the Java onLoad, after the same one-time method ID lookup the other two calls use.
        /// </summary>
        public unsafe void GSPluginLoad (GSPluginFragment p0, GSObject p1)
        {
            if (id_onLoad_Lcom_lanribex_socialize_android_GSPluginFragment_Lcom_lanribex_socialize_GSObject_ == IntPtr.Zero)
                id_onLoad_Lcom_lanribex_socialize_android_GSPluginFragment_Lcom_lanribex_socialize_GSObject_ = JNIEnv.GetMethodID (class_ref, "onLoad", "(Lcom/lanribex/socialize/android/GSPluginFragment;Lcom/lanribex/socialize/GSObject;)V");
            JValue* __args = stackalloc JValue [2];
            __args [0] = new JValue (p0);
            __args [1] = new JValue (p1);
            JNIEnv.CallVoidMethod (Handle, id_onLoad_Lcom_lanribex_socialize_android_GSPluginFragment_Lcom_lanribex_socialize_GSObject_, __args);
        }

    }

    /// <summary>
    /// Registered under its own Java class name, so Java code sees an object of that class while
    /// the three callbacks run in the managed methods below.
    /// </summary>
    [global::Android.Runtime.Register ("mono/com/lanribex/socialize/android/event/GSPluginListenerImplementor")]
    internal sealed class IGSPluginListenerImplementor : global::Java.Lang.Object, IGSPluginListener
    {

        /// <summary>
        /// Passed unchanged as the sender of every event this implementor raises.
        /// </summary>
        object sender;
    /// <summary>
    /// StartCreateInstance builds the Java object through its no-argument constructor and hands
    /// back a local reference, which TransferLocalRef gives to the base class to own;
    /// FinishCreateInstance then completes construction on that handle.
    /// </summary>
    public IGSPluginListenerImplementor (object sender) : base (JNIEnv.StartCreateInstance ("mono/com/lanribex/socialize/android/event/GSPluginListenerImplementor", "()V"), JniHandleOwnership.TransferLocalRef)
		{
			JNIEnv.FinishCreateInstance (Handle, "()V");
			this.sender = sender;
	}

	/// <summary>
	/// Public delegate field rather than an event, so subscribers are combined or removed directly
	/// on it and one call reaches every subscriber.
	/// </summary>
	public EventHandler<GSPluginErrorEventArgs> GSPluginErrorHandler;

		public void GSPluginError (GSPluginFragment p0, GSObject p1)
		{
			// Copying the field to a local before the null check means a subscriber removed
			// between the check and the call cannot make the call land on null.
			var __h = GSPluginErrorHandler;
			if (__h != null)
				__h (sender, new GSPluginErrorEventArgs (p0, p1));
		}

	public EventHandler<GSPluginEventEventArgs> GSPluginEventHandler;

		/// <summary>
		/// Builds a new GSPluginEventEventArgs for each call, and only when a handler is present.
		/// </summary>
		public void GSPluginEvent (GSPluginFragment p0, GSObject p1)
		{
			var __h = GSPluginEventHandler;
			if (__h != null)
				__h (sender, new GSPluginEventEventArgs (p0, p1));
		}

	public EventHandler<GSPluginLoadEventArgs> GSPluginLoadHandler;

		/// <summary>
		/// Raises GSPluginLoadHandler with sender and the two callback values, doing nothing when
		/// no one has subscribed.
		/// </summary>
		public void GSPluginLoad (GSPluginFragment p0, GSObject p1)
		{
			var __h = GSPluginLoadHandler;
			if (__h != null)
				__h (sender, new GSPluginLoadEventArgs (p0, p1));
		}

		/// <summary>
		/// True only when none of the three handler fields holds a delegate; one subscriber on any
		/// of them makes it false.
		/// </summary>
		internal static bool __IsEmpty (IGSPluginListenerImplementor value)
		{
			return value.GSPluginErrorHandler == null && value.GSPluginEventHandler == null && value.GSPluginLoadHandler == null;
		}
	}

	/// <summary>
	/// The fields are private; subscribers read the fragment and data object through the P0 and
	/// P1 properties.
	/// </summary>
	public class GSPluginErrorEventArgs : global::System.EventArgs
	{

		/// <summary>
		/// Stores the fragment and data object from the onError callback unchanged.
		/// </summary>
		public GSPluginErrorEventArgs (GSPluginFragment p0, GSObject p1)
		{
			this.p0 = p0;
			this.p1 = p1;
		}

		GSPluginFragment p0;
		public GSPluginFragment P0 {
			get { return p0; }
		}

		GSObject p1;
		public GSObject P1 {
			get { return p1; }
		}
	}

	public class GSPluginEventEventArgs : global::System.EventArgs
	{

		/// <summary>
		/// Holds the fragment and data object passed to GSPluginEvent.
		/// </summary>
		public GSPluginEventEventArgs (GSPluginFragment p0, GSObject p1)
		{
			this.p0 = p0;
			this.p1 = p1;
		}

		GSPluginFragment p0;

		GSObject p1;
	}

	public class GSPluginLoadEventArgs : global::System.EventArgs
	{

		/// <summary>
		/// Holds the fragment and data object passed to GSPluginLoad.
		/// </summary>
		public GSPluginLoadEventArgs (GSPluginFragment p0, GSObject p1)
		{
			this.p0 = p0;
			this.p1 = p1;
		}

		GSPluginFragment p0;

		GSObject p1;
	}
}
