/*
 * Bridges a Java listener with four session callbacks to managed code in both directions.
 * onConnectionAdded and onLogin take a string, a data object and a plain Java object,
 * onConnectionRemoved takes a string and a plain object, and onLogout takes only the plain object.
 * IGSSocializeEventListenerInvoker wraps an existing Java object and calls into it through method
 * IDs looked up on first use. Its static n_ methods receive calls from Java and forward them to a
 * managed IGSSocializeEventListener. Strings are converted to a temporary local reference going to
 * Java and read with JNIEnv.GetString coming back, and IGSSocializeEventListenerImplementor turns
 * each callback into a C# EventHandler call with its own argument class.
 */
using System;

using Android.Runtime;
using Java.Interop;
using Java.Lang;

namespace IxdaZa.Android.Event
{
    // Metadata.xml XPath interface reference: path="/api/package[@name='com.lanribex.socialize.android.event']/interface[@name='GSSocializeEventListener']"
    [global::Android.Runtime.RegisterAttribute("com/lanribex/socialize/android/event/GSSocializeEventListener", DoNotGenerateAcw = true)]
    internal class IGSSocializeEventListenerInvoker : global::Java.Lang.Object, IGSSocializeEventListener
    {
        /// <summary>
        /// Looked up once at type initialisation; only Validate reads it.
        /// </summary>
        static IntPtr java_class_ref = JNIEnv.FindClass("com/lanribex/socialize/android/event/GSSocializeEventListener");

        /// <summary>
        /// Converts a raw handle into a managed IGSSocializeEventListener; transfer says who owns
        /// the incoming reference afterwards.
        /// </summary>
        public static IGSSocializeEventListener GetObject(IntPtr handle, JniHandleOwnership transfer) => GetObject<IGSSocializeEventListener>(handle, transfer);

        /// <summary>
        /// Called from the constructor's base initializer, so a handle to an object that does not
        /// implement the interface throws InvalidCastException, naming the actual Java class,
        /// before the wrapper exists.
        /// </summary>
        static IntPtr Validate(IntPtr handle)
        {
            if (!JNIEnv.IsInstanceOf(handle, java_class_ref))
                throw new System.InvalidCastException($"Unable to convert instance of type '{JNIEnv.GetClassNameFromInstance (handle)}' to type 'com.lanribex.socialize.android.event.GSSocializeEventListener'.");
            return handle;
        }

        /// <summary>
        /// Global reference to the wrapped object's runtime class, against which each method ID is
        /// resolved; zero once released.
        /// </summary>
        IntPtr class_ref;

        protected override void Dispose(bool disposing)
        {
            // Guarded and zeroed so that disposing twice releases the global reference only once.
            if (class_ref != (IntPtr) 0) JNIEnv.DeleteGlobalRef(class_ref);
            class_ref = IntPtr.Zero;
            base.Dispose(disposing);
        }

        public IGSSocializeEventListenerInvoker(IntPtr handle, JniHandleOwnership transfer) : base (Validate(handle), transfer)
        {
            // The local class reference would expire with the current JNI frame, so it is copied
            // to a global reference for the object's lifetime and then deleted straight away.
            IntPtr local_ref = JNIEnv.GetObjectClass(Handle);
            class_ref = JNIEnv.NewGlobalRef(local_ref);
            JNIEnv.DeleteLocalRef(local_ref);
        }

        /// <summary>
        /// Exposes class_ref and the invoker type to the Java.Lang.Object base as the binding class
        /// of this wrapper.
        /// </summary>
        protected override IntPtr ThresholdClass {
            get { return class_ref; }
        }

        protected override Type ThresholdType {
            get { return typeof (IGSSocializeEventListenerInvoker); }
        }

        // Metadata.xml XPath method reference: path="/api/package[@name='com.lanribex.socialize.android.event']/interface[@name='GSSocializeEventListener']/method[@name='onConnectionAdded' and count(parameter)=3 and parameter[1][@type='java.lang.String'] and parameter[2][@type='com.lanribex.socialize.GSObject'] and parameter[3][@type='java.lang.Object']]"
        static Delegate cb_onConnectionAdded_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_Ljava_lang_Object_;
        /// <summary>
        /// Builds the five-argument native delegate over n_SocializeConnectionAdded on first
        /// request and keeps it in the static field; the first two IntPtr parameters are the JNI
        /// environment and the target object.
        /// </summary>
        static Delegate GetSocializeConnectionAdded_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_Ljava_lang_Object_Handler ()
        {
            if (cb_onConnectionAdded_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_Ljava_lang_Object_ == null)
                cb_onConnectionAdded_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_Ljava_lang_Object_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, IntPtr, IntPtr>) n_SocializeConnectionAdded_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_Ljava_lang_Object_);
            return cb_onConnectionAdded_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_Ljava_lang_Object_;
        }

        /// <summary>
        /// Java onConnectionAdded arrives here: the string handle is copied into a managed string,
        /// the other two handles are wrapped without taking ownership, and the call goes on to the
        /// managed SocializeConnectionAdded.
        /// </summary>
        static void n_SocializeConnectionAdded_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_Ljava_lang_Object_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1, IntPtr native_p2)
        {
            var __this = global::Java.Lang.Object.GetObject<IxdaZa.Android.Event.IGSSocializeEventListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            var p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
            var p1 = global::Java.Lang.Object.GetObject<GSObject> (native_p1, JniHandleOwnership.DoNotTransfer);
            var p2 = global::Java.Lang.Object.GetObject<Java.Lang.Object> (native_p2, JniHandleOwnership.DoNotTransfer);
            __this.SocializeConnectionAdded (p0, p1, p2);
        }

        /// <summary>
        /// Cached per instance; looked up from class_ref by name and JNI signature the first time
        /// this invoker makes the call.
        /// </summary>
        IntPtr id_onConnectionAdded_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_Ljava_lang_Object_;
        public unsafe void SocializeConnectionAdded (string p0, GSObject p1, Java.Lang.Object p2)
        {
            if (id_onConnectionAdded_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_Ljava_lang_Object_ == IntPtr.Zero)
                id_onConnectionAdded_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_Ljava_lang_Object_ = JNIEnv.GetMethodID (class_ref, "onConnectionAdded", "(Ljava/lang/String;Lcom/lanribex/socialize/GSObject;Ljava/lang/Object;)V");
            // NewString creates a Java string as a local reference, which is passed as the first
            // JValue and deleted right after the call so repeated calls do not pile up local
            // references.
            IntPtr native_p0 = JNIEnv.NewString (p0);
            // Three slots in Java parameter order: string, data object, plain object.
            JValue* __args = stackalloc JValue [3];
            __args [0] = new JValue (native_p0);
            __args [1] = new JValue (p1);
            __args [2] = new JValue (p2);
            JNIEnv.CallVoidMethod (Handle, id_onConnectionAdded_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_Ljava_lang_Object_, __args);
            JNIEnv.DeleteLocalRef (native_p0);
        }

        // Metadata.xml XPath method reference: path="/api/package[@name='com.lanribex.socialize.android.event']/interface[@name='GSSocializeEventListener']/method[@name='onConnectionRemoved' and count(parameter)=2 and parameter[1][@type='java.lang.String'] and parameter[2][@type='java.lang.Object']]"
        static Delegate cb_onConnectionRemoved_Ljava_lang_String_Ljava_lang_Object_;
        /// <summary>
        /// Delegate over n_SocializeConnectionRemoved, with four IntPtr parameters since the Java
        /// method takes two arguments; created once and cached.
        /// </summary>
        static Delegate GetSocializeConnectionRemoved_Ljava_lang_String_Ljava_lang_Object_Handler ()
        {
            if (cb_onConnectionRemoved_Ljava_lang_String_Ljava_lang_Object_ == null)
                cb_onConnectionRemoved_Ljava_lang_String_Ljava_lang_Object_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, IntPtr>) n_SocializeConnectionRemoved_Ljava_lang_String_Ljava_lang_Object_);
            return cb_onConnectionRemoved_Ljava_lang_String_Ljava_lang_Object_;
        }

        /// <summary>
        /// Java onConnectionRemoved becomes a managed SocializeConnectionRemoved call, with the
        /// string copied and the object handle borrowed.
        /// </summary>
        static void n_SocializeConnectionRemoved_Ljava_lang_String_Ljava_lang_Object_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1)
        {
            var __this = global::Java.Lang.Object.GetObject<IxdaZa.Android.Event.IGSSocializeEventListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            var p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
            var p1 = global::Java.Lang.Object.GetObject<Java.Lang.Object> (native_p1, JniHandleOwnership.DoNotTransfer);
            __this.SocializeConnectionRemoved (p0, p1);
        }

        IntPtr id_onConnectionRemoved_Ljava_lang_String_Ljava_lang_Object_;
        /// <summary>
        /// Calls the Java onConnectionRemoved, creating the string's local reference before the
        /// call and deleting it after.
        /// </summary>
        public unsafe void SocializeConnectionRemoved (string p0, Java.Lang.Object p1)
        {
            if (id_onConnectionRemoved_Ljava_lang_String_Ljava_lang_Object_ == IntPtr.Zero)
                id_onConnectionRemoved_Ljava_lang_String_Ljava_lang_Object_ = JNIEnv.GetMethodID (class_ref, "onConnectionRemoved", "(Ljava/lang/String;Ljava/lang/Object;)V");
            IntPtr native_p0 = JNIEnv.NewString (p0);
            JValue* __args = stackalloc JValue [2];
            __args [0] = new JValue (native_p0);
            __args [1] = new JValue (p1);
            JNIEnv.CallVoidMethod (Handle, id_onConnectionRemoved_Ljava_lang_String_Ljava_lang_Object_, __args);
            JNIEnv.DeleteLocalRef (native_p0);
        }

        // Metadata.xml XPath method reference: path="/api/package[@name='com.lanribex.socialize.android.event']/interface[@name='GSSocializeEventListener']/method[@name='onLogin' and count(parameter)=3 and parameter[1][@type='java.lang.String'] and parameter[2][@type='com.lanribex.socialize.GSObject'] and parameter[3][@type='java.lang.Object']]"
        static Delegate cb_onLogin_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_Ljava_lang_Object_;
        /// <summary>
        /// Lazily creates and caches the delegate over n_SocializeLogin, shaped like the
        /// connection-added one.
        /// </summary>
        static Delegate GetSocializeLogin_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_Ljava_lang_Object_Handler ()
        {
            if (cb_onLogin_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_Ljava_lang_Object_ == null)
                cb_onLogin_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_Ljava_lang_Object_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, IntPtr, IntPtr>) n_SocializeLogin_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_Ljava_lang_Object_);
            return cb_onLogin_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_Ljava_lang_Object_;
        }

        /// <summary>
        /// Java onLogin enters here and is forwarded as SocializeLogin after the same string copy
        /// and borrowed wrapping.
        /// </summary>
        static void n_SocializeLogin_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_Ljava_lang_Object_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1, IntPtr native_p2)
        {
            var __this = global::Java.Lang.Object.GetObject<IxdaZa.Android.Event.IGSSocializeEventListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            var p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
            var p1 = global::Java.Lang.Object.GetObject<GSObject> (native_p1, JniHandleOwnership.DoNotTransfer);
            var p2 = global::Java.Lang.Object.GetObject<Java.Lang.Object> (native_p2, JniHandleOwnership.DoNotTransfer);
            __this.SocializeLogin (p0, p1, p2);
        }

        IntPtr id_onLogin_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_Ljava_lang_Object_;
        /// <summary>
        /// Calls Java onLogin with the same argument packing and string cleanup as
        /// SocializeConnectionAdded.
        /// </summary>
        public unsafe void SocializeLogin (string p0, GSObject p1, Java.Lang.Object p2)
        {
            if (id_onLogin_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_Ljava_lang_Object_ == IntPtr.Zero)
                id_onLogin_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_Ljava_lang_Object_ = JNIEnv.GetMethodID (class_ref, "onLogin", "(Ljava/lang/String;Lcom/lanribex/socialize/GSObject;Ljava/lang/Object;)V");
            IntPtr native_p0 = JNIEnv.NewString (p0);
            JValue* __args = stackalloc JValue [3];
            __args [0] = new JValue (native_p0);
            __args [1] = new JValue (p1);
            __args [2] = new JValue (p2);
            JNIEnv.CallVoidMethod (Handle, id_onLogin_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_Ljava_lang_Object_, __args);
            JNIEnv.DeleteLocalRef (native_p0);
        }

        // Metadata.xml XPath method reference: path="/api/package[@name='com.lanribex.socialize.android.event']/interface[@name='GSSocializeEventListener']/method[@name='onLogout' and count(parameter)=1 and parameter[1][@type='java.lang.Object']]"
        static Delegate cb_onLogout_Ljava_lang_Object_;
        /// <summary>
        /// Delegate over n_SocializeLogout; three IntPtr parameters because onLogout has one
        /// argument.
        /// </summary>
        static Delegate GetSocializeLogout_Ljava_lang_Object_Handler ()
        {
            if (cb_onLogout_Ljava_lang_Object_ == null)
                cb_onLogout_Ljava_lang_Object_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_SocializeLogout_Ljava_lang_Object_);
            return cb_onLogout_Ljava_lang_Object_;
        }

        /// <summary>
        /// Java onLogout reaches the managed SocializeLogout here; with no string argument there is
        /// nothing to copy.
        /// </summary>
        static void n_SocializeLogout_Ljava_lang_Object_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
        {
            var __this = global::Java.Lang.Object.GetObject<IxdaZa.Android.Event.IGSSocializeEventListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            var p0 = global::Java.Lang.Object.GetObject<Java.Lang.Object> (native_p0, JniHandleOwnership.DoNotTransfer);
            __this.SocializeLogout (p0);
        }

        IntPtr id_onLogout_Ljava_lang_Object_;
        /// <summary>
        /// No local reference is created here, so unlike the string-taking calls nothing is deleted
        /// after CallVoidMethod.
        /// </summary>
        public unsafe void SocializeLogout (Java.Lang.Object p0)
        {
            if (id_onLogout_Ljava_lang_Object_ == IntPtr.Zero)
                id_onLogout_Ljava_lang_Object_ = JNIEnv.GetMethodID (class_ref, "onLogout", "(Ljava/lang/Object;)V");
            JValue* __args = stackalloc JValue [1];
            __args [0] = new JValue (p0);
            JNIEnv.CallVoidMethod (Handle, id_onLogout_Ljava_lang_Object_, __args);
        }

    }

    /// <summary>
    /// Registered under its own Java class name, so Java can hold it as a listener while the four
    /// callbacks run in these managed methods.
    /// </summary>
    [global::Android.Runtime.Register ("mono/com/lanribex/socialize/android/event/GSSocializeEventListenerImplementor")]
    internal sealed class IGSSocializeEventListenerImplementor : global::Java.Lang.Object, IGSSocializeEventListener
    {

    /// <summary>
    /// Given to every handler as the sender argument.
    /// </summary>
    object sender;
    /// <summary>
    /// StartCreateInstance runs the Java no-argument constructor and returns a local reference that
    /// the base takes over through TransferLocalRef; FinishCreateInstance then completes the
    /// managed side on Handle.
    /// </summary>
    public IGSSocializeEventListenerImplementor (object sender) : base (JNIEnv.StartCreateInstance ("mono/com/lanribex/socialize/android/event/GSSocializeEventListenerImplementor", "()V"), JniHandleOwnership.TransferLocalRef)
	{
		JNIEnv.FinishCreateInstance (Handle, "()V");
		this.sender = sender;
	}

    /// <summary>
    /// Public delegate fields, not events: subscribers add and remove themselves on the field
    /// directly, and a multicast delegate calls each in turn.
    /// </summary>
    public EventHandler<GSSocializeConnectionAddedEventArgs> SocializeConnectionAddedHandler;

        public void SocializeConnectionAdded (string p0, GSObject p1, Java.Lang.Object p2)
        {
            // Reading the field once into a local keeps the null check and the call on the same
            // delegate even if the field changes in between.
            var __h = SocializeConnectionAddedHandler;
            if (__h != null)
                __h (sender, new GSSocializeConnectionAddedEventArgs (p0, p1, p2));
        }

    public EventHandler<GSSocializeConnectionRemovedEventArgs> SocializeConnectionRemovedHandler;

        /// <summary>
        /// Does nothing when no handler is set; otherwise passes sender and a new
        /// GSSocializeConnectionRemovedEventArgs.
        /// </summary>
        public void SocializeConnectionRemoved (string p0, Java.Lang.Object p1)
        {
            var __h = SocializeConnectionRemovedHandler;
            if (__h != null)
                __h (sender, new GSSocializeConnectionRemovedEventArgs (p0, p1));
        }

    public EventHandler<GSSocializeLoginEventArgs> SocializeLoginHandler;

        /// <summary>
        /// Each call builds a fresh GSSocializeLoginEventArgs, so handlers never share an argument
        /// object across callbacks.
        /// </summary>
        public void SocializeLogin (string p0, GSObject p1, Java.Lang.Object p2)
        {
            var __h = SocializeLoginHandler;
            if (__h != null)
                __h (sender, new GSSocializeLoginEventArgs (p0, p1, p2));
        }

    public EventHandler<GSSocializeLogoutEventArgs> SocializeLogoutHandler;

        /// <summary>
        /// Raises SocializeLogoutHandler with only the one object argument the Java callback
        /// supplies.
        /// </summary>
        public void SocializeLogout (Java.Lang.Object p0)
        {
            var __h = SocializeLogoutHandler;
            if (__h != null)
                __h (sender, new GSSocializeLogoutEventArgs (p0));
        }

        /// <summary>
        /// True only when all four handler fields are null; with just SocializeLogoutHandler set,
        /// for example, it returns false.
        /// </summary>
        internal static bool __IsEmpty (IGSSocializeEventListenerImplementor value)
        {
            return value.SocializeConnectionAddedHandler == null && value.SocializeConnectionRemovedHandler == null && value.SocializeLoginHandler == null && value.SocializeLogoutHandler == null;
        }
    }
    public class GSSocializeConnectionAddedEventArgs : global::System.EventArgs
    {

        /// <summary>
        /// Keeps the three callback values unchanged.
        /// </summary>
        public GSSocializeConnectionAddedEventArgs(string p0, GSObject p1, Java.Lang.Object p2)
        {
            this.p0 = p0;
            this.p1 = p1;
            this.p2 = p2;
        }

        string p0;

        GSObject p1;

        Java.Lang.Object p2;
    }

    public class GSSocializeConnectionRemovedEventArgs : global::System.EventArgs
    {

        /// <summary>
        /// Stores the string and plain object from onConnectionRemoved.
        /// </summary>
        public GSSocializeConnectionRemovedEventArgs(string p0, Java.Lang.Object p1)
        {
            this.p0 = p0;
            this.p1 = p1;
        }

        string p0;

        Java.Lang.Object p1;
    }

    public class GSSocializeLoginEventArgs : global::System.EventArgs
    {

        /// <summary>
        /// Keeps the string, data object and plain object from the login callback.
        /// </summary>
        public GSSocializeLoginEventArgs(string p0, GSObject p1, Java.Lang.Object p2)
        {
            this.p0 = p0;
            this.p1 = p1;
            this.p2 = p2;
        }

        string p0;

        GSObject p1;

        Java.Lang.Object p2;
    }

    public class GSSocializeLogoutEventArgs : global::System.EventArgs
    {

        /// <summary>
        /// Stores the single object from the logout callback.
        /// </summary>
        public GSSocializeLogoutEventArgs(Java.Lang.Object p0)
        {
            this.p0 = p0;
        }

        Java.Lang.Object p0;
    }
}
