/*
 * Exposes a Java login-request object and its nested enum to .NET through JNI. Each property reads
 * or writes a field of the wrapped Java instance, using a field ID that is looked up on first use
 * and cached in a static. The nested enum wrapper returns the Java constants in the same way. The
 * constructors create the Java peer and take a different creation path when a .NET subclass is
 * being built. Send calls Java's send(), and GetSendHandler with n_Send lets Java call back into a
 * .NET override. Every lookup goes through class_ref, so instance members only need a live Handle
 * and no particular call order.
 */
using System;
using System.Text;

using Android.Runtime;

namespace IxdaZa.Android
{
    [global::Android.Runtime.RegisterAttribute("com/lanribex/socialize/android/GSLoginRequest", DoNotGenerateAcw=true)]
    public class GSLoginRequest : global::Java.Lang.Object
    {
        /// <summary>
        /// Filled through the ref argument the first time FindClass runs, so later class_ref reads
        /// reuse the same class reference; new hides the base member so this type keeps its own
        /// cache.
        /// </summary>
        internal new static IntPtr java_class_handle;

        /// <summary>
        /// Every method ID and field ID in this type is resolved against this class reference.
        /// </summary>
        internal new static IntPtr class_ref {
            get {
                return JNIEnv.FindClass ("com/lanribex/socialize/android/GSLoginRequest", ref java_class_handle);
            }
        }

        /// <summary>
        /// Built once by GetSendHandler and then handed back on every later request, so a single
        /// delegate instance serves all native registrations.
        /// </summary>
        static Delegate cb_send;

        #region Nested classes.

        /// <summary>
        /// Wraps the Java nested enum; .NET code gets instances only through ValueOf, Values or the
        /// static constant properties, because the constructor is internal and adopts an existing
        /// handle.
        /// </summary>
        [global::Android.Runtime.RegisterAttribute("com/lanribex/socialize/android/GSLoginRequest$LoginRequestType", DoNotGenerateAcw=true)]
        public sealed class LoginRequestType : global::Java.Lang.Enum
        {
            /// <summary>
            /// A separate cache from the outer class's field of the same name, because this wrapper
            /// binds a different Java class.
            /// </summary>
            internal static new IntPtr java_class_handle;

            internal static new IntPtr class_ref {
                get {
                    return JNIEnv.FindClass("com/lanribex/socialize/android/GSLoginRequest$LoginRequestType", ref java_class_handle);
                }
            }

            /// <summary>
            /// Adopts a Java reference that already exists, and transfer tells the base whether to
            /// take over that reference or leave it with the caller.
            /// </summary>
            internal LoginRequestType(IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
            {
            }

            /// <summary>
            /// Zero until the first ValueOf call, which resolves the static method ID; every later
            /// call reuses it.
            /// </summary>
            static IntPtr id_valueOf_Ljava_lang_String_;
            [global::Android.Runtime.Register("valueOf", "(Ljava/lang/String;)Lcom/lanribex/socialize/android/GSLoginRequest$LoginRequestType;", "")]
            public static unsafe GSLoginRequest.LoginRequestType ValueOf (string p0)
            {
                if (id_valueOf_Ljava_lang_String_ == IntPtr.Zero)
                    id_valueOf_Ljava_lang_String_ = JNIEnv.GetStaticMethodID(class_ref, "valueOf", "(Ljava/lang/String;)Lcom/lanribex/socialize/android/GSLoginRequest$LoginRequestType;");
                // The .NET string becomes a new Java local reference, and the finally block
                // deletes it even if the call throws, so repeated calls do not fill the local
                // reference table.
                IntPtr native_name = JNIEnv.NewString(p0);
                try {
                    // The single argument lives on the stack and is valid only for the duration of
                    // this call.
                    JValue* __args = stackalloc JValue[1];
                    __args[0] = new JValue(native_name);
                    // TransferLocalRef gives the returned local reference to the wrapper, which
                    // then owns and releases it; the caller must not delete it.
                    var __rm = global::Java.Lang.Object.GetObject<GSLoginRequest.LoginRequestType>(JNIEnv.CallStaticObjectMethod(class_ref, id_valueOf_Ljava_lang_String_, __args), JniHandleOwnership.TransferLocalRef);
            			return __rm;
                } finally {
                    JNIEnv.DeleteLocalRef (native_name);
                }
            }

            /// <summary>
            /// Resolved on the first Values call and reused afterwards.
            /// </summary>
            static IntPtr id_values;
            [global::Android.Runtime.Register("values", "()[Lcom/lanribex/socialize/android/GSLoginRequest$LoginRequestType;", "")]
            public static GSLoginRequest.LoginRequestType[] Values ()
            {
                if (id_values == IntPtr.Zero)
                    id_values = JNIEnv.GetStaticMethodID (class_ref, "values", "()[Lcom/lanribex/socialize/android/GSLoginRequest$LoginRequestType;");
                // GetArray takes ownership of the returned Java array reference and copies its
                // elements into a new .NET array of wrappers, so each call allocates a fresh
                // array.
                return (GSLoginRequest.LoginRequestType[]) JNIEnv.GetArray (JNIEnv.CallStaticObjectMethod (class_ref, id_values), JniHandleOwnership.TransferLocalRef, typeof (GSLoginRequest.LoginRequestType));
            }

            /// <summary>
            /// Reports the bound Java class to the base wrapper.
            /// </summary>
            protected override IntPtr ThresholdClass {
                get { return class_ref; }
            }

            /// <summary>
            /// Reports the .NET type that corresponds to ThresholdClass.
            /// </summary>
            protected override global::System.Type ThresholdType {
                get { return typeof (LoginRequestType); }
            }

            /// <summary>
            /// Each enum constant has its own cached static field ID, resolved the first time that
            /// constant is read.
            /// </summary>
            static IntPtr addConnection_jfieldId;
            [global::Android.Runtime.RegisterAttribute("addConnection")]
            public static GSLoginRequest.LoginRequestType AddConnection {
                get {
                    if (addConnection_jfieldId == IntPtr.Zero)
                        addConnection_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "addConnection", "Lcom/lanribex/socialize/android/GSLoginRequest$LoginRequestType;");
                    // The static field is fetched again on every read; only the field ID is
                    // cached, not the resulting wrapper.
                    IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, addConnection_jfieldId);
                    return global::Java.Lang.Object.GetObject<GSLoginRequest.LoginRequestType> (__ret, JniHandleOwnership.TransferLocalRef);
                }
            }

            static IntPtr login_jfieldId;
            [global::Android.Runtime.RegisterAttribute("login")]
            public static GSLoginRequest.LoginRequestType Login {
                get {
                    if (login_jfieldId == IntPtr.Zero)
                        login_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "login", "Lcom/lanribex/socialize/android/GSLoginRequest$LoginRequestType;");
                    IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, login_jfieldId);
                    return global::Java.Lang.Object.GetObject<GSLoginRequest.LoginRequestType> (__ret, JniHandleOwnership.TransferLocalRef);
                }
            }

            static IntPtr socialLogin_jfieldId;
            [global::Android.Runtime.RegisterAttribute("socialLogin")]
            public static GSLoginRequest.LoginRequestType SocialLogin {
                get {
                    if (socialLogin_jfieldId == IntPtr.Zero)
                        socialLogin_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "socialLogin", "Lcom/lanribex/socialize/android/GSLoginRequest$LoginRequestType;");
                    IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, socialLogin_jfieldId);
                    return global::Java.Lang.Object.GetObject<GSLoginRequest.LoginRequestType> (__ret, JniHandleOwnership.TransferLocalRef);
                }
            }
        }
        #endregion

        /// <summary>
        /// A field ID belongs to the class and not to an object, so one static cache serves every
        /// instance.
        /// </summary>
        static IntPtr type_jfieldId;
        [global::Android.Runtime.Register("type")]
        protected GSLoginRequest.LoginRequestType Type {
            get {
                if (type_jfieldId == IntPtr.Zero)
                    type_jfieldId = JNIEnv.GetFieldID (class_ref, "type", "Lcom/lanribex/socialize/android/GSLoginRequest$LoginRequestType;");
                // Handle must refer to a live Java object; the value is read from Java on every
                // access, and nothing is stored on the .NET side.
                IntPtr __ret = JNIEnv.GetObjectField (Handle, type_jfieldId);
                return global::Java.Lang.Object.GetObject<GSLoginRequest.LoginRequestType> (__ret, JniHandleOwnership.TransferLocalRef);
            }
            set {
                if (type_jfieldId == IntPtr.Zero)
                    type_jfieldId = JNIEnv.GetFieldID (class_ref, "type", "Lcom/lanribex/socialize/android/GSLoginRequest$LoginRequestType;");
                // A null value gives a zero handle, so the Java field is set to null.
                IntPtr native_value = JNIEnv.ToLocalJniHandle (value);
                try {
                    JNIEnv.SetField (Handle, type_jfieldId, native_value);
                } finally {
                    // Once SetField returns the Java field holds its own reference, so the
                    // temporary local reference can be released.
                    JNIEnv.DeleteLocalRef (native_value);
                }
            }
        }

        /// <summary>
        /// Send compares against ThresholdClass and ThresholdType to tell the exact bound type from
        /// a .NET subclass.
        /// </summary>
        protected override IntPtr ThresholdClass {
            get { return class_ref; }
        }

        protected override global::System.Type ThresholdType {
            get { return typeof (GSLoginRequest); }
        }

        /// <summary>
        /// The Java field is declared as java.lang.Object, so the getter can only return a general
        /// Java object wrapper.
        /// </summary>
        static IntPtr context_jfieldId;
        [global::Android.Runtime.Register("context")]
        protected Java.Lang.Object Context {
            get {
                if (context_jfieldId == IntPtr.Zero)
                    context_jfieldId = JNIEnv.GetFieldID (class_ref, "context", "Ljava/lang/Object;");
                IntPtr __ret = JNIEnv.GetObjectField (Handle, context_jfieldId);
                return global::Java.Lang.Object.GetObject<Java.Lang.Object> (__ret, JniHandleOwnership.TransferLocalRef);
            }
            set {
                if (context_jfieldId == IntPtr.Zero)
                    context_jfieldId = JNIEnv.GetFieldID (class_ref, "context", "Ljava/lang/Object;");
                IntPtr native_value = JNIEnv.ToLocalJniHandle (value);
                try {
                    JNIEnv.SetField (Handle, context_jfieldId, native_value);
                } finally {
                    JNIEnv.DeleteLocalRef (native_value);
                }
            }
        }

        /// <summary>
        /// The signature "I" means a primitive int, so reads and writes pass the value directly and
        /// create no local references to release.
        /// </summary>
        static IntPtr id_jfieldId;
        [global::Android.Runtime.Register("id")]
        protected int Id {
            get {
                if (id_jfieldId == IntPtr.Zero)
                    id_jfieldId = JNIEnv.GetFieldID (class_ref, "id", "I");
                return JNIEnv.GetIntField (Handle, id_jfieldId);
            }
            set {
                if (id_jfieldId == IntPtr.Zero)
                    id_jfieldId = JNIEnv.GetFieldID (class_ref, "id", "I");
                JNIEnv.SetField (Handle, id_jfieldId, value);
            }
        }

        /// <summary>
        /// Public, unlike the other instance fields, which only subclasses can reach.
        /// </summary>
        static IntPtr logger_jfieldId;
        [global::Android.Runtime.Register("logger")]
        public GSLogger Logger {
            get {
                if (logger_jfieldId == IntPtr.Zero)
                    logger_jfieldId = JNIEnv.GetFieldID (class_ref, "logger", "Lcom/lanribex/socialize/GSLogger;");
                IntPtr __ret = JNIEnv.GetObjectField (Handle, logger_jfieldId);
                return global::Java.Lang.Object.GetObject<GSLogger> (__ret, JniHandleOwnership.TransferLocalRef);
            }
            set {
                if (logger_jfieldId == IntPtr.Zero)
                    logger_jfieldId = JNIEnv.GetFieldID (class_ref, "logger", "Lcom/lanribex/socialize/GSLogger;");
                IntPtr native_value = JNIEnv.ToLocalJniHandle (value);
                try {
                    JNIEnv.SetField (Handle, logger_jfieldId, native_value);
                } finally {
                    JNIEnv.DeleteLocalRef (native_value);
                }
            }
        }

        static IntPtr params_jfieldId;
        [global::Android.Runtime.Register("params")]
        protected GSObject Params {
            get {
                if (params_jfieldId == IntPtr.Zero)
                    params_jfieldId = JNIEnv.GetFieldID (class_ref, "params", "Lcom/lanribex/socialize/GSObject;");
                IntPtr __ret = JNIEnv.GetObjectField (Handle, params_jfieldId);
                return global::Java.Lang.Object.GetObject<GSObject> (__ret, JniHandleOwnership.TransferLocalRef);
            }
            set {
                if (params_jfieldId == IntPtr.Zero)
                    params_jfieldId = JNIEnv.GetFieldID (class_ref, "params", "Lcom/lanribex/socialize/GSObject;");
                IntPtr native_value = JNIEnv.ToLocalJniHandle (value);
                try {
                    JNIEnv.SetField (Handle, params_jfieldId, native_value);
                } finally {
                    JNIEnv.DeleteLocalRef (native_value);
                }
            }
        }

        /// <summary>
        /// The getter's GetString converts the Java string and releases its local reference, and a
        /// null field gives null. The setter creates a new Java string with NewString.
        /// </summary>
        static IntPtr provider_jfieldId;
        [global::Android.Runtime.Register("provider")]
        protected string Provider {
            get {
                if (provider_jfieldId == IntPtr.Zero)
                    provider_jfieldId = JNIEnv.GetFieldID (class_ref, "provider", "Ljava/lang/String;");
                IntPtr __ret = JNIEnv.GetObjectField (Handle, provider_jfieldId);
                return JNIEnv.GetString (__ret, JniHandleOwnership.TransferLocalRef);
            }
            set {
                if (provider_jfieldId == IntPtr.Zero)
                    provider_jfieldId = JNIEnv.GetFieldID (class_ref, "provider", "Ljava/lang/String;");
                IntPtr native_value = JNIEnv.NewString (value);
                try {
                    JNIEnv.SetField (Handle, provider_jfieldId, native_value);
                } finally {
                    JNIEnv.DeleteLocalRef (native_value);
                }
            }
        }

        static IntPtr responseListener_jfieldId;
        [global::Android.Runtime.Register("responseListener")]
        protected IGSResponseListener ResponseListener {
            get {
                if (responseListener_jfieldId == IntPtr.Zero)
                    responseListener_jfieldId = JNIEnv.GetFieldID (class_ref, "responseListener", "Lcom/lanribex/socialize/GSResponseListener;");
                IntPtr __ret = JNIEnv.GetObjectField (Handle, responseListener_jfieldId);
                return global::Java.Lang.Object.GetObject<IGSResponseListener> (__ret, JniHandleOwnership.TransferLocalRef);
            }
            set {
                if (responseListener_jfieldId == IntPtr.Zero)
                    responseListener_jfieldId = JNIEnv.GetFieldID (class_ref, "responseListener", "Lcom/lanribex/socialize/GSResponseListener;");
                IntPtr native_value = JNIEnv.ToLocalJniHandle (value);
                try {
                    JNIEnv.SetField (Handle, responseListener_jfieldId, native_value);
                } finally {
                    JNIEnv.DeleteLocalRef (native_value);
                }
            }
        }

        /// <summary>
        /// Boxed Java Boolean, so it can hold null, unlike Canceled, which is the primitive "Z".
        /// </summary>
        static IntPtr silent_jfieldId;
        [global::Android.Runtime.Register("silent")]
        protected global::Java.Lang.Boolean Silent {
            get {
                if (silent_jfieldId == IntPtr.Zero)
                    silent_jfieldId = JNIEnv.GetFieldID (class_ref, "silent", "Ljava/lang/Boolean;");
                IntPtr __ret = JNIEnv.GetObjectField (Handle, silent_jfieldId);
                return global::Java.Lang.Object.GetObject<global::Java.Lang.Boolean> (__ret, JniHandleOwnership.TransferLocalRef);
            }
            set {
                if (silent_jfieldId == IntPtr.Zero)
                    silent_jfieldId = JNIEnv.GetFieldID (class_ref, "silent", "Ljava/lang/Boolean;");
                IntPtr native_value = JNIEnv.ToLocalJniHandle (value);
                try {
                    JNIEnv.SetField (Handle, silent_jfieldId, native_value);
                } finally {
                    JNIEnv.DeleteLocalRef (native_value);
                }
            }
        }

        /// <summary>
        /// Primitive boolean field, read and written by value without any local references.
        /// </summary>
        static IntPtr canceled_jfieldId;
        [global::Android.Runtime.Register("canceled")]
        protected bool Canceled {
            get {
                if (canceled_jfieldId == IntPtr.Zero)
                    canceled_jfieldId = JNIEnv.GetFieldID (class_ref, "canceled", "Z");
                return JNIEnv.GetBooleanField (Handle, canceled_jfieldId);
            }
            set {
                if (canceled_jfieldId == IntPtr.Zero)
                    canceled_jfieldId = JNIEnv.GetFieldID (class_ref, "canceled", "Z");
                JNIEnv.SetField (Handle, canceled_jfieldId, value);
            }
        }

        /// <summary>
        /// Wraps a Java object that already exists instead of creating one.
        /// </summary>
        protected GSLoginRequest (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
        {
        }

        /// <summary>
        /// Constructor method ID for the six-argument form, used only when the exact type
        /// GSLoginRequest is being built.
        /// </summary>
        static IntPtr id_ctor_Lcom_lanribex_socialize_android_GSLoginRequest_LoginRequestType_Landroid_app_Activity_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_GSResponseListener_Ljava_lang_Boolean_Ljava_lang_Object_;
        [global::Android.Runtime.Register (".ctor", "(Lcom/lanribex/socialize/android/GSLoginRequest$LoginRequestType;Landroid/app/Activity;Lcom/lanribex/socialize/GSObject;Lcom/lanribex/socialize/GSResponseListener;Ljava/lang/Boolean;Ljava/lang/Object;)V", "")]
        protected unsafe GSLoginRequest (GSLoginRequest.LoginRequestType p0, global::Android.App.Activity p1, GSObject p2, IGSResponseListener p3, global::Java.Lang.Boolean p4, global::Java.Lang.Object p5) : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
        {
            // The base is called with a zero handle, so a non-zero Handle here means a Java peer
            // is already attached; returning prevents a second Java object from being created.
            if (Handle != IntPtr.Zero)
                return;

            // Six slots in the same order as the six parameters in the JNI signature.
            JValue* __args = stackalloc JValue [6];
            __args [0] = new JValue (p0);
            __args [1] = new JValue (p1);
            __args [2] = new JValue (p2);
            __args [3] = new JValue (p3);
            __args [4] = new JValue (p4);
            __args [5] = new JValue (p5);
            // For a .NET subclass, creation goes through GetType so the Java object is an instance
            // of that subclass's peer class. SetHandle binds the handle between the start and
            // finish steps, so calls that the Java constructor makes back into .NET can find this
            // object.
            if (GetType () != typeof (GSLoginRequest)) {
                SetHandle (JNIEnv.StartCreateInstance (GetType (), "(Lcom/lanribex/socialize/android/GSLoginRequest$LoginRequestType;Landroid/app/Activity;Lcom/lanribex/socialize/GSObject;Lcom/lanribex/socialize/GSResponseListener;Ljava/lang/Boolean;Ljava/lang/Object;)V", __args),
                        JniHandleOwnership.TransferLocalRef);
                JNIEnv.FinishCreateInstance (Handle, "(Lcom/lanribex/socialize/android/GSLoginRequest$LoginRequestType;Landroid/app/Activity;Lcom/lanribex/socialize/GSObject;Lcom/lanribex/socialize/GSResponseListener;Ljava/lang/Boolean;Ljava/lang/Object;)V", __args);
                return;
            }

            // The exact-type path uses the cached constructor ID on the bound class itself.
            if (id_ctor_Lcom_lanribex_socialize_android_GSLoginRequest_LoginRequestType_Landroid_app_Activity_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_GSResponseListener_Ljava_lang_Boolean_Ljava_lang_Object_ == IntPtr.Zero)
                id_ctor_Lcom_lanribex_socialize_android_GSLoginRequest_LoginRequestType_Landroid_app_Activity_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_GSResponseListener_Ljava_lang_Boolean_Ljava_lang_Object_ = JNIEnv.GetMethodID (class_ref, "<init>", "(Lcom/lanribex/socialize/android/GSLoginRequest$LoginRequestType;Landroid/app/Activity;Lcom/lanribex/socialize/GSObject;Lcom/lanribex/socialize/GSResponseListener;Ljava/lang/Boolean;Ljava/lang/Object;)V");
            // StartCreateInstance only allocates the Java object, and FinishCreateInstance then
            // runs its constructor with the same arguments.
            SetHandle (JNIEnv.StartCreateInstance (class_ref, id_ctor_Lcom_lanribex_socialize_android_GSLoginRequest_LoginRequestType_Landroid_app_Activity_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_GSResponseListener_Ljava_lang_Boolean_Ljava_lang_Object_, __args),
                    JniHandleOwnership.TransferLocalRef);
            JNIEnv.FinishCreateInstance (Handle, class_ref, id_ctor_Lcom_lanribex_socialize_android_GSLoginRequest_LoginRequestType_Landroid_app_Activity_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_GSResponseListener_Ljava_lang_Boolean_Ljava_lang_Object_, __args);
        }

        /// <summary>
        /// Constructor ID for the five-argument form, which has no Boolean parameter.
        /// </summary>
        static IntPtr id_ctor_Lcom_lanribex_socialize_android_GSLoginRequest_LoginRequestType_Landroid_app_Activity_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_GSResponseListener_Ljava_lang_Object_;
        [global::Android.Runtime.Register (".ctor", "(Lcom/lanribex/socialize/android/GSLoginRequest$LoginRequestType;Landroid/app/Activity;Lcom/lanribex/socialize/GSObject;Lcom/lanribex/socialize/GSResponseListener;Ljava/lang/Object;)V", "")]
        protected unsafe GSLoginRequest (GSLoginRequest.LoginRequestType p0, global::Android.App.Activity p1, GSObject p2, IGSResponseListener p3, global::Java.Lang.Object p4) : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
        {
            // Same guard as the six-argument constructor: an existing peer means nothing should be
            // created.
            if (Handle != IntPtr.Zero)
                return;

            // Five slots matching the five parameters of this signature.
            JValue* __args = stackalloc JValue [5];
            __args [0] = new JValue (p0);
            __args [1] = new JValue (p1);
            __args [2] = new JValue (p2);
            __args [3] = new JValue (p3);
            __args [4] = new JValue (p4);
            // Same subclass branch as above, built from this constructor's five-argument
            // signature.
            if (GetType () != typeof (GSLoginRequest)) {
                SetHandle (JNIEnv.StartCreateInstance (GetType (), "(Lcom/lanribex/socialize/android/GSLoginRequest$LoginRequestType;Landroid/app/Activity;Lcom/lanribex/socialize/GSObject;Lcom/lanribex/socialize/GSResponseListener;Ljava/lang/Object;)V", __args),
                        JniHandleOwnership.TransferLocalRef);
                JNIEnv.FinishCreateInstance (Handle, "(Lcom/lanribex/socialize/android/GSLoginRequest$LoginRequestType;Landroid/app/Activity;Lcom/lanribex/socialize/GSObject;Lcom/lanribex/socialize/GSResponseListener;Ljava/lang/Object;)V", __args);
                return;
            }

            // Resolved once and reused by later exact-type constructions.
            if (id_ctor_Lcom_lanribex_socialize_android_GSLoginRequest_LoginRequestType_Landroid_app_Activity_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_GSResponseListener_Ljava_lang_Object_ == IntPtr.Zero)
                id_ctor_Lcom_lanribex_socialize_android_GSLoginRequest_LoginRequestType_Landroid_app_Activity_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_GSResponseListener_Ljava_lang_Object_ = JNIEnv.GetMethodID (class_ref, "<init>", "(Lcom/lanribex/socialize/android/GSLoginRequest$LoginRequestType;Landroid/app/Activity;Lcom/lanribex/socialize/GSObject;Lcom/lanribex/socialize/GSResponseListener;Ljava/lang/Object;)V");
            SetHandle (JNIEnv.StartCreateInstance (class_ref, id_ctor_Lcom_lanribex_socialize_android_GSLoginRequest_LoginRequestType_Landroid_app_Activity_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_GSResponseListener_Ljava_lang_Object_, __args),
                    JniHandleOwnership.TransferLocalRef);
            JNIEnv.FinishCreateInstance (Handle, class_ref, id_ctor_Lcom_lanribex_socialize_android_GSLoginRequest_LoginRequestType_Landroid_app_Activity_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_GSResponseListener_Ljava_lang_Object_, __args);
        }

        /// <summary>
        /// The Register attribute on Send names this method, so the runtime calls it to get the
        /// native callback when a subclass overrides Send.
        /// </summary>
        static Delegate GetSendHandler ()
        {
            if (cb_send == null)
                cb_send = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_Send);
            return cb_send;
        }

        /// <summary>
        /// Called from Java; DoNotTransfer leaves the borrowed native__this reference with the
        /// caller, and the virtual Send call lets a .NET override run.
        /// </summary>
        static void n_Send (IntPtr jnienv, IntPtr native__this)
        {
            GSLoginRequest __this = global::Java.Lang.Object.GetObject<GSLoginRequest> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            __this.Send ();
        }

        static IntPtr id_send;
        [global::Android.Runtime.Register ("send", "()V", "GetSendHandler")]
        protected virtual void Send ()
        {
            // Cached ID used for the ordinary virtual call on the exact type.
            if (id_send == IntPtr.Zero)
                id_send = JNIEnv.GetMethodID (class_ref, "send", "()V");
            // For the exact type a virtual call is enough. For a subclass, a nonvirtual call to
            // the bound class's send runs the Java implementation, so base.Send() from an override
            // does not route back through n_Send into the override again. That branch looks up its
            // method ID on every call.
            if (GetType () == ThresholdType)
                JNIEnv.CallVoidMethod  (Handle, id_send);
            else
                JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "send", "()V"));
        }

    }
}
