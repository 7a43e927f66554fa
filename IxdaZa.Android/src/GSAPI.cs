/*
 * Exposes a Java class's static option fields, one instance field and three getter/setter pairs to
 * managed code through JNI, so C# callers read and write the Java object's state directly. Each
 * member resolves its JNI field or method ID on first use and caches it in a static IntPtr. The
 * class itself is resolved through class_ref, which keeps its handle in java_class_handle.
 * Property accessors call into Java, while the n_ callback methods run the other way, letting Java
 * code reach a managed override of the three virtual properties. For an instance of a managed
 * subclass, the accessors make a non-virtual Java call so that an override calling its base does
 * not loop back into itself.
 */
using System;
using Android.Runtime;


namespace IxdaZa.Android {
	// Metadata.xml XPath class reference: path="/api/package[@name='com.lanribex.socialize.android']/class[@name='GSAPI']"
	[global::Android.Runtime.Register ("com/lanribex/socialize/android/GSAPI", DoNotGenerateAcw=true)]
	public partial class GSAPI : global::Java.Lang.Object {

		/// <summary>
		/// Cached JNI field ID for the static LOGTAG string. Zero means not looked up yet, and both
		/// accessors of Logtag fill it on first use.
		/// </summary>
		static IntPtr LOGTAG_jfieldId;

		/// <summary>
		/// Protected static string backed by a Java static field of type String
		/// ("Ljava/lang/String;"). Each read or write crosses JNI, so the managed side never holds
		/// a copy of the value.
		/// </summary>
		[global::Android.Runtime.Register ("LOGTAG")]
		protected unsafe static global::System.String Logtag {
			get {
				// The lookup runs here rather than in a static constructor, so the Java class is
				// only touched once this property is first used.
				if (LOGTAG_jfieldId == IntPtr.Zero)
					LOGTAG_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "LOGTAG", "Ljava/lang/String;");
				// GetStaticObjectField returns a local reference that the next line takes
				// ownership of.
				IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, LOGTAG_jfieldId);
				// TransferLocalRef hands ownership of the local reference in __ret to GetString,
				// which releases it after copying the characters into a managed string. No
				// separate DeleteLocalRef is needed on this path.
				return JNIEnv.GetString (__ret, JniHandleOwnership.TransferLocalRef);
			}
			set {
				if (LOGTAG_jfieldId == IntPtr.Zero)
					LOGTAG_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "LOGTAG", "Ljava/lang/String;");
				// NewString creates a Java string together with a local reference to it that this
				// setter owns.
				IntPtr native_value = JNIEnv.NewString (value);
				try {
					JNIEnv.SetStaticField (class_ref, LOGTAG_jfieldId, native_value);
				} finally {
					// The local reference is deleted in finally, so it is released even if
					// SetStaticField throws. The Java static field keeps its own reference to the
					// string, so the value stays set.
					JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		/// <summary>
		/// Cached ID for a static boolean field, where "Z" is the JNI signature for boolean. The
		/// same lazy lookup repeats for each option below.
		/// </summary>
		static IntPtr OPTION_CHECK_CONNECTIVITY_jfieldId;

		/// <summary>
		/// Setting this writes the Java static field, so the new value is seen by all Java code
		/// reading that field, not just through this wrapper.
		/// </summary>
		[global::Android.Runtime.Register ("OPTION_CHECK_CONNECTIVITY")]
		public unsafe static bool OptionCheckConnectivity {
			get {
				if (OPTION_CHECK_CONNECTIVITY_jfieldId == IntPtr.Zero)
					OPTION_CHECK_CONNECTIVITY_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "OPTION_CHECK_CONNECTIVITY", "Z");
				// Booleans and ints cross JNI by value, so there is no reference to free and the
				// finally block has nothing to do.
				try {
					return JNIEnv.GetStaticBooleanField (class_ref, OPTION_CHECK_CONNECTIVITY_jfieldId);
				} finally {
				}
			}
			set {
				if (OPTION_CHECK_CONNECTIVITY_jfieldId == IntPtr.Zero)
					OPTION_CHECK_CONNECTIVITY_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "OPTION_CHECK_CONNECTIVITY", "Z");
				try {
					JNIEnv.SetStaticField (class_ref, OPTION_CHECK_CONNECTIVITY_jfieldId, value);
				} finally {
				}
			}
		}

		static IntPtr OPTION_HTTPS_ENABLED_jfieldId;

		[global::Android.Runtime.Register ("OPTION_HTTPS_ENABLED")]
		public unsafe static bool OptionHttpsEnabled {
			get {
				if (OPTION_HTTPS_ENABLED_jfieldId == IntPtr.Zero)
					OPTION_HTTPS_ENABLED_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "OPTION_HTTPS_ENABLED", "Z");
				try {
					return JNIEnv.GetStaticBooleanField (class_ref, OPTION_HTTPS_ENABLED_jfieldId);
				} finally {
				}
			}
			set {
				if (OPTION_HTTPS_ENABLED_jfieldId == IntPtr.Zero)
					OPTION_HTTPS_ENABLED_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "OPTION_HTTPS_ENABLED", "Z");
				try {
					JNIEnv.SetStaticField (class_ref, OPTION_HTTPS_ENABLED_jfieldId, value);
				} finally {
				}
			}
		}

		/// <summary>
		/// Cached ID for an int static field ("I" signature). A Java int has the same range as
		/// Int32, so every C# value maps one to one.
		/// </summary>
		static IntPtr OPTION_REQUEST_TIMEOUT_MS_jfieldId;

		/// <summary>
		/// The accessors pass the number through unchanged, with no unit conversion or range check
		/// on the managed side.
		/// </summary>
		[global::Android.Runtime.Register ("OPTION_REQUEST_TIMEOUT_MS")]
		public unsafe static int OptionRequestTimeoutMs {
			get {
				if (OPTION_REQUEST_TIMEOUT_MS_jfieldId == IntPtr.Zero)
					OPTION_REQUEST_TIMEOUT_MS_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "OPTION_REQUEST_TIMEOUT_MS", "I");
				try {
					return JNIEnv.GetStaticIntField (class_ref, OPTION_REQUEST_TIMEOUT_MS_jfieldId);
				} finally {
				}
			}
			set {
				if (OPTION_REQUEST_TIMEOUT_MS_jfieldId == IntPtr.Zero)
					OPTION_REQUEST_TIMEOUT_MS_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "OPTION_REQUEST_TIMEOUT_MS", "I");
				try {
					JNIEnv.SetStaticField (class_ref, OPTION_REQUEST_TIMEOUT_MS_jfieldId, value);
				} finally {
				}
			}
		}

		/// <summary>
		/// Cached ID for another boolean option, resolved the same way as the ones above.
		/// </summary>
		static IntPtr OPTION_SHOW_PROGRESS_ON_REQUEST_jfieldId;

		[global::Android.Runtime.Register ("OPTION_SHOW_PROGRESS_ON_REQUEST")]
		public unsafe static bool OptionShowProgressOnRequest {
			get {
				if (OPTION_SHOW_PROGRESS_ON_REQUEST_jfieldId == IntPtr.Zero)
					OPTION_SHOW_PROGRESS_ON_REQUEST_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "OPTION_SHOW_PROGRESS_ON_REQUEST", "Z");
				try {
					return JNIEnv.GetStaticBooleanField (class_ref, OPTION_SHOW_PROGRESS_ON_REQUEST_jfieldId);
				} finally {
				}
			}
			set {
				if (OPTION_SHOW_PROGRESS_ON_REQUEST_jfieldId == IntPtr.Zero)
					OPTION_SHOW_PROGRESS_ON_REQUEST_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "OPTION_SHOW_PROGRESS_ON_REQUEST", "Z");
				try {
					JNIEnv.SetStaticField (class_ref, OPTION_SHOW_PROGRESS_ON_REQUEST_jfieldId, value);
				} finally {
				}
			}
		}

		/// <summary>
		/// Cached ID for the boolean OPTION_TRACE field, filled on first access from either
		/// accessor.
		/// </summary>
		static IntPtr OPTION_TRACE_jfieldId;

		[global::Android.Runtime.Register ("OPTION_TRACE")]
		public unsafe static bool OptionTrace {
			get {
				if (OPTION_TRACE_jfieldId == IntPtr.Zero)
					OPTION_TRACE_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "OPTION_TRACE", "Z");
				try {
					return JNIEnv.GetStaticBooleanField (class_ref, OPTION_TRACE_jfieldId);
				} finally {
				}
			}
			set {
				if (OPTION_TRACE_jfieldId == IntPtr.Zero)
					OPTION_TRACE_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "OPTION_TRACE", "Z");
				try {
					JNIEnv.SetStaticField (class_ref, OPTION_TRACE_jfieldId, value);
				} finally {
				}
			}
		}

		static IntPtr __DEBUG_OPTION_ENABLE_TEST_NETWORKS_jfieldId;

		/// <summary>
		/// The Register attribute ties this property to the Java field name with its two leading
		/// underscores. The C# name is different, so a search by the Java name must use the
		/// attribute string.
		/// </summary>
		[global::Android.Runtime.Register ("__DEBUG_OPTION_ENABLE_TEST_NETWORKS")]
		public unsafe static bool DebugOptionEnableTestNetworks {
			get {
				if (__DEBUG_OPTION_ENABLE_TEST_NETWORKS_jfieldId == IntPtr.Zero)
					__DEBUG_OPTION_ENABLE_TEST_NETWORKS_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "__DEBUG_OPTION_ENABLE_TEST_NETWORKS", "Z");
				try {
					return JNIEnv.GetStaticBooleanField (class_ref, __DEBUG_OPTION_ENABLE_TEST_NETWORKS_jfieldId);
				} finally {
				}
			}
			set {
				if (__DEBUG_OPTION_ENABLE_TEST_NETWORKS_jfieldId == IntPtr.Zero)
					__DEBUG_OPTION_ENABLE_TEST_NETWORKS_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "__DEBUG_OPTION_ENABLE_TEST_NETWORKS", "Z");
				try {
					JNIEnv.SetStaticField (class_ref, __DEBUG_OPTION_ENABLE_TEST_NETWORKS_jfieldId, value);
				} finally {
				}
			}
		}

		/// <summary>
		/// Cached ID for an instance field. Unlike the static IDs above, it is used with this
		/// object's Handle rather than with class_ref.
		/// </summary>
		static IntPtr loginProviderFactory_jfieldId;

		/// <summary>
		/// Protected instance property reading a Java object field typed LoginProviderFactory. It
		/// reads through Handle, so it works only while this wrapper has a live Java peer.
		/// </summary>
		[global::Android.Runtime.Register ("loginProviderFactory")]
		protected unsafe global::IxdaZa.Android.Login.LoginProviderFactory LoginProviderFactory {
			get {
				if (loginProviderFactory_jfieldId == IntPtr.Zero)
					loginProviderFactory_jfieldId = JNIEnv.GetFieldID (class_ref, "loginProviderFactory", "Lcom/lanribex/socialize/android/login/LoginProviderFactory;");
				// GetObjectField reads the field of this particular Java object and returns a
				// local reference to the value.
				IntPtr __ret = JNIEnv.GetObjectField (Handle, loginProviderFactory_jfieldId);
				// GetObject returns the managed wrapper for the Java reference and takes ownership
				// of the local reference in __ret.
				return global::Java.Lang.Object.GetObject<global::IxdaZa.Android.Login.LoginProviderFactory> (__ret, JniHandleOwnership.TransferLocalRef);
			}
			set {
				if (loginProviderFactory_jfieldId == IntPtr.Zero)
					loginProviderFactory_jfieldId = JNIEnv.GetFieldID (class_ref, "loginProviderFactory", "Lcom/lanribex/socialize/android/login/LoginProviderFactory;");
				// ToLocalJniHandle yields a fresh local reference for value. The finally below
				// deletes it once the Java field holds its own reference.
				IntPtr native_value = JNIEnv.ToLocalJniHandle (value);
				try {
					JNIEnv.SetField (Handle, loginProviderFactory_jfieldId, native_value);
				} finally {
					JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		/// <summary>
		/// Resolves the Java class handle through FindClass. After the first lookup the handle is
		/// stored in java_class_handle and reused, and every ID lookup in this class goes through
		/// here.
		/// </summary>
		internal static IntPtr class_ref {
			get {
				return JNIEnv.FindClass ("com/lanribex/socialize/android/GSAPI", ref java_class_handle);
			}
		}

		/// <summary>
		/// Tells the base Java.Lang.Object which Java class this wrapper binds. The accessors below
		/// also use it as the target of their non-virtual calls.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		/// <summary>
		/// Compared with GetType() in the accessors. Equality means the instance is exactly GSAPI,
		/// and anything else is a managed subclass.
		/// </summary>
		protected override global::System.Type ThresholdType {
			get { return typeof (GSAPI); }
		}

		/// <summary>
		/// Backing store for class_ref. It stays zero until the first FindClass call fills it.
		/// </summary>
		static IntPtr java_class_handle;

		/// <summary>
		/// Wraps an existing Java object reference. The transfer argument says whether this wrapper
		/// takes ownership of javaReference or only borrows it.
		/// </summary>
		protected GSAPI (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		/// <summary>
		/// Callback delegate, built once, that Java uses to reach n_GetAPIDomain when a managed
		/// subclass overrides APIDomain.
		/// </summary>
		static Delegate cb_getAPIDomain;
		/// <summary>
		/// Cached method ID for getAPIDomain, used only on the virtual call path below.
		/// </summary>
		static IntPtr id_getAPIDomain;
		#pragma warning disable 0169
		/// <summary>
		/// Named in the Register attribute on APIDomain's getter. It creates the delegate on the
		/// first call and returns the same instance afterwards, keeping it reachable through the
		/// static field while Java may call it.
		/// </summary>
		static Delegate GetGetAPIDomainHandler ()
		{
			if (cb_getAPIDomain == null)
				cb_getAPIDomain = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetAPIDomain);
			return cb_getAPIDomain;
		}

		/// <summary>
		/// Entry point from Java. It resolves the managed peer of native__this with DoNotTransfer,
		/// because the incoming reference belongs to the JNI call, then reads the possibly
		/// overridden APIDomain.
		/// </summary>
		static IntPtr n_GetAPIDomain (IntPtr jnienv, IntPtr native__this)
		{
			global::IxdaZa.Android.GSAPI __this = global::Java.Lang.Object.GetObject<global::IxdaZa.Android.GSAPI> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// NewString gives Java a new string reference as the return value, built from whatever
			// the managed property produced.
			return JNIEnv.NewString (__this.APIDomain);
		}
#pragma warning restore 0169

		/// <summary>
		/// Virtual so a managed subclass can override it. Java then reaches that override through
		/// GetGetAPIDomainHandler.
		/// </summary>
		public virtual unsafe string APIDomain {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.lanribex.socialize.android']/class[@name='GSAPI']/method[@name='getAPIDomain' and count(parameter)=0]"
			[global::Android.Runtime.Register ("getAPIDomain", "()Ljava/lang/String;", "GetGetAPIDomainHandler")]
			get {
				if (id_getAPIDomain == IntPtr.Zero)
					id_getAPIDomain = JNIEnv.GetMethodID (class_ref, "getAPIDomain", "()Ljava/lang/String;");

				// For an exact GSAPI, a normal virtual Java call is enough. For a managed
				// subclass, the Java side may route getAPIDomain back into the managed override,
				// so the else branch calls GSAPI's own Java method non-virtually, and an override
				// that calls base.APIDomain reaches Java instead of recursing. On that branch the
				// method ID is looked up on each call rather than cached.
				if (GetType () == ThresholdType)
					return JNIEnv.GetString (JNIEnv.CallObjectMethod (Handle, id_getAPIDomain), JniHandleOwnership.TransferLocalRef);
				else
					return JNIEnv.GetString (JNIEnv.CallNonvirtualObjectMethod(Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getAPIDomain", "()Ljava/lang/String;")), JniHandleOwnership.TransferLocalRef);
			}
		}

		static Delegate cb_getAPIKey;
		static IntPtr id_getAPIKey;
		#pragma warning disable 0169
		/// <summary>
		/// Same pattern as GetGetAPIDomainHandler, but it binds the getAPIKey callback.
		/// </summary>
		static Delegate GetGetAPIKeyHandler ()
		{
			if (cb_getAPIKey == null)
				cb_getAPIKey = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetAPIKey);
			return cb_getAPIKey;
		}

		/// <summary>
		/// Mirrors n_GetAPIDomain. Java calls this to read the managed APIKey and receives a new
		/// Java string reference.
		/// </summary>
		static IntPtr n_GetAPIKey (IntPtr jnienv, IntPtr native__this)
		{
			global::IxdaZa.Android.GSAPI __this = global::Java.Lang.Object.GetObject<global::IxdaZa.Android.GSAPI> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.NewString (__this.APIKey);
		}
#pragma warning restore 0169

		public virtual unsafe string APIKey {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.lanribex.socialize.android']/class[@name='GSAPI']/method[@name='getAPIKey' and count(parameter)=0]"
			[global::Android.Runtime.Register ("getAPIKey", "()Ljava/lang/String;", "GetGetAPIKeyHandler")]
			get {
				if (id_getAPIKey == IntPtr.Zero)
					id_getAPIKey = JNIEnv.GetMethodID (class_ref, "getAPIKey", "()Ljava/lang/String;");

				// Same dispatch choice as APIDomain: a virtual call for an exact GSAPI, and a
				// non-virtual call into GSAPI's Java method for a managed subclass.
				if (GetType () == ThresholdType)
					return JNIEnv.GetString (JNIEnv.CallObjectMethod (Handle, id_getAPIKey), JniHandleOwnership.TransferLocalRef);
				else
					return JNIEnv.GetString (JNIEnv.CallNonvirtualObjectMethod(Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getAPIKey", "()Ljava/lang/String;")), JniHandleOwnership.TransferLocalRef);
			}
		}

		static Delegate cb_getAccountsEventListener;
		static IntPtr id_getAccountsEventListener;
		#pragma warning disable 0169
		static Delegate GetGetAccountsEventListenerHandler ()
		{
			if (cb_getAccountsEventListener == null)
				cb_getAccountsEventListener = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetAccountsEventListener);
			return cb_getAccountsEventListener;
		}

		static IntPtr n_GetAccountsEventListener (IntPtr jnienv, IntPtr native__this)
		{
			global::IxdaZa.Android.GSAPI __this = global::Java.Lang.Object.GetObject<global::IxdaZa.Android.GSAPI> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// ToLocalJniHandle returns a new local reference to the listener's Java object, which
			// Java receives as the method's return value.
			return JNIEnv.ToLocalJniHandle (__this.AccountsEventListener);
		}
#pragma warning restore 0169

		static Delegate cb_setAccountsEventListener_Lcom_lanribex_socialize_android_event_GSAccountsEventListener_;
		static IntPtr id_setAccountsEventListener_Lcom_lanribex_socialize_android_event_GSAccountsEventListener_;
		#pragma warning disable 0169
		/// <summary>
		/// Handler for the setter side. Java calls through it when setAccountsEventListener runs on
		/// an object whose managed type overrides the setter.
		/// </summary>
		static Delegate GetSetAccountsEventListener_Lcom_lanribex_socialize_android_event_GSAccountsEventListener_Handler ()
		{
			if (cb_setAccountsEventListener_Lcom_lanribex_socialize_android_event_GSAccountsEventListener_ == null)
				cb_setAccountsEventListener_Lcom_lanribex_socialize_android_event_GSAccountsEventListener_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_SetAccountsEventListener_Lcom_lanribex_socialize_android_event_GSAccountsEventListener_);
			return cb_setAccountsEventListener_Lcom_lanribex_socialize_android_event_GSAccountsEventListener_;
		}

		static void n_SetAccountsEventListener_Lcom_lanribex_socialize_android_event_GSAccountsEventListener_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::IxdaZa.Android.GSAPI __this = global::Java.Lang.Object.GetObject<global::IxdaZa.Android.GSAPI> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Wraps the incoming listener reference without taking ownership, because that
			// reference belongs to the JNI call frame.
			global::IxdaZa.Android.Event.IGSAccountsEventListener p0 = global::Java.Lang.Object.GetObject<global::IxdaZa.Android.Event.IGSAccountsEventListener> (native_p0, JniHandleOwnership.DoNotTransfer);
			// Assigning through the property reaches the managed override of the setter, if there
			// is one.
			__this.AccountsEventListener = p0;
		}
#pragma warning restore 0169

		/// <summary>
		/// Each accessor carries its own Register attribute and handler, so a subclass can override
		/// the getter and the setter independently.
		/// </summary>
		public virtual unsafe global::IxdaZa.Android.Event.IGSAccountsEventListener AccountsEventListener {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.lanribex.socialize.android']/class[@name='GSAPI']/method[@name='getAccountsEventListener' and count(parameter)=0]"
			[global::Android.Runtime.Register ("getAccountsEventListener", "()Lcom/lanribex/socialize/android/event/GSAccountsEventListener;", "GetGetAccountsEventListenerHandler")]
			get {
				if (id_getAccountsEventListener == IntPtr.Zero)
					id_getAccountsEventListener = JNIEnv.GetMethodID (class_ref, "getAccountsEventListener", "()Lcom/lanribex/socialize/android/event/GSAccountsEventListener;");

				// GetObject turns the returned reference into an IGSAccountsEventListener wrapper
				// and takes over the local reference.
				if (GetType () == ThresholdType)
					return global::Java.Lang.Object.GetObject<global::IxdaZa.Android.Event.IGSAccountsEventListener> (JNIEnv.CallObjectMethod (Handle, id_getAccountsEventListener), JniHandleOwnership.TransferLocalRef);
				else
					return global::Java.Lang.Object.GetObject<global::IxdaZa.Android.Event.IGSAccountsEventListener> (JNIEnv.CallNonvirtualObjectMethod(Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getAccountsEventListener", "()Lcom/lanribex/socialize/android/event/GSAccountsEventListener;")), JniHandleOwnership.TransferLocalRef);
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.lanribex.socialize.android']/class[@name='GSAPI']/method[@name='setAccountsEventListener' and count(parameter)=1 and parameter[1][@type='com.lanribex.socialize.android.event.GSAccountsEventListener']]"
			[global::Android.Runtime.Register ("setAccountsEventListener", "(Lcom/lanribex/socialize/android/event/GSAccountsEventListener;)V", "GetSetAccountsEventListener_Lcom_lanribex_socialize_android_event_GSAccountsEventListener_Handler")]
			set {
				if (id_setAccountsEventListener_Lcom_lanribex_socialize_android_event_GSAccountsEventListener_ == IntPtr.Zero)
					id_setAccountsEventListener_Lcom_lanribex_socialize_android_event_GSAccountsEventListener_ = JNIEnv.GetMethodID (class_ref, "setAccountsEventListener", "(Lcom/lanribex/socialize/android/event/GSAccountsEventListener;)V");

				// Holds a single JValue argument on the stack. That memory is freed when the
				// setter returns, which is fine because the Java call below completes before then.
				JValue* __args = stackalloc JValue [1];
				// JValue carries the listener's Java handle as the single argument.
				__args [0] = new JValue (value);
				// Same virtual or non-virtual split as the getter, using the same argument array
				// on both paths.
				if (GetType () == ThresholdType)
					JNIEnv.CallVoidMethod (Handle, id_setAccountsEventListener_Lcom_lanribex_socialize_android_event_GSAccountsEventListener_, __args);
				else
					JNIEnv.CallNonvirtualVoidMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setAccountsEventListener", "(Lcom/lanribex/socialize/android/event/GSAccountsEventListener;)V"), __args);
			}
		}

		/// <summary>
		/// Cached slots for further Java methods of the class. Each cb_ field holds a delegate Java
		/// can call to reach a managed override, and each id_ field holds a lazily resolved method
		/// ID. Field names append the JNI parameter signature so that overloads stay apart.
		/// </summary>
		static Delegate cb_getConfig;
		static IntPtr id_getConfig;
		static Delegate cb_getContext;
		static IntPtr id_getContext;
		static Delegate cb_getGMID;
		static IntPtr id_getGMID;
		static IntPtr id_getInstance;
		static Delegate cb_isInetConnected;
		static IntPtr id_isInetConnected;
		static Delegate cb_getLastLoginProvider;
		static IntPtr id_getLastLoginProvider;
		static Delegate cb_getSession;
		static Delegate cb_setSession_Lcom_lanribex_socialize_android_GSSession_;
		static IntPtr id_getSession;
		static IntPtr id_setSession_Lcom_lanribex_socialize_android_GSSession_;
		static Delegate cb_getSocializeEventListener;
		static Delegate cb_setSocializeEventListener_Lcom_lanribex_socialize_android_event_GSSocializeEventListener_;
		static IntPtr id_getSocializeEventListener;
		static IntPtr id_setSocializeEventListener_Lcom_lanribex_socialize_android_event_GSSocializeEventListener_;
		static Delegate cb_getUCID;
		static IntPtr id_getUCID;
		static Delegate cb_addAccountsListener_Lcom_lanribex_socialize_android_event_GSAccountsEventListener_;
		static IntPtr id_addAccountsListener_Lcom_lanribex_socialize_android_event_GSAccountsEventListener_;
		static Delegate cb_addConnection_Landroid_app_Activity_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_GSResponseListener_Ljava_lang_Object_;
		static IntPtr id_addConnection_Landroid_app_Activity_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_GSResponseListener_Ljava_lang_Object_;
		static Delegate cb_addSocializeListener_Lcom_lanribex_socialize_android_event_GSSocializeEventListener_;
		static IntPtr id_addSocializeListener_Lcom_lanribex_socialize_android_event_GSSocializeEventListener_;
		static Delegate cb_clearSession;
		static IntPtr id_clearSession;
		/// <summary>
		/// The debug and err overloads differ only by parameter signature, so each gets its own ID
		/// field. "arrayLjava_lang_Object_" marks a Java Object[] parameter.
		/// </summary>
		static IntPtr id_debug_Ljava_lang_String_;
		static IntPtr id_debug_Ljava_lang_String_arrayLjava_lang_Object_;
		static IntPtr id_err_Ljava_lang_String_;
		static IntPtr id_err_Ljava_lang_String_Ljava_lang_Throwable_;
		static IntPtr id_err_Ljava_lang_Throwable_;
		static Delegate cb_getCookies_Ljava_lang_String_;
		static IntPtr id_getCookies_Ljava_lang_String_;
		static Delegate cb_getLoginBehavior;
		static IntPtr id_getLoginBehavior;
		static Delegate cb_getNextAndroidPermissionsRequestCode_Lcom_lanribex_socialize_android_event_GSAndroidPermissionListener_;
		static IntPtr id_getNextAndroidPermissionsRequestCode_Lcom_lanribex_socialize_android_event_GSAndroidPermissionListener_;
		static Delegate cb_gotValidSession;
		static IntPtr id_gotValidSession;
		static Delegate cb_handleAndroidPermissionsResult_IarrayLjava_lang_String_arrayI;
		static IntPtr id_handleAndroidPermissionsResult_IarrayLjava_lang_String_arrayI;
		/// <summary>
		/// The two initialize overloads differ by one trailing String parameter, and each is
		/// resolved separately.
		/// </summary>
		static Delegate cb_initialize_Landroid_content_Context_Ljava_lang_String_;
		static IntPtr id_initialize_Landroid_content_Context_Ljava_lang_String_;
		static Delegate cb_initialize_Landroid_content_Context_Ljava_lang_String_Ljava_lang_String_;
		static IntPtr id_initialize_Landroid_content_Context_Ljava_lang_String_Ljava_lang_String_;
		static Delegate cb_invokeAccountsListeners_Ljava_lang_String_arrayLjava_lang_Object_;
		static IntPtr id_invokeAccountsListeners_Ljava_lang_String_arrayLjava_lang_Object_;
		static Delegate cb_invokeSocializeListeners_Ljava_lang_String_arrayLjava_lang_Object_;
		static IntPtr id_invokeSocializeListeners_Ljava_lang_String_arrayLjava_lang_Object_;
		static Delegate cb_loadConfig;
		static IntPtr id_loadConfig;
		static Delegate cb_loadSession;
		static IntPtr id_loadSession;
		static Delegate cb_loadTimestampOffset;
		static IntPtr id_loadTimestampOffset;
		/// <summary>
		/// The two login overloads differ by a Z (boolean) parameter before the trailing Object, so
		/// each needs its own slot.
		/// </summary>
		static Delegate cb_login_Landroid_app_Activity_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_GSResponseListener_ZLjava_lang_Object_;
		static IntPtr id_login_Landroid_app_Activity_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_GSResponseListener_ZLjava_lang_Object_;
		static Delegate cb_login_Landroid_app_Activity_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_GSResponseListener_Ljava_lang_Object_;
		static IntPtr id_login_Landroid_app_Activity_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_GSResponseListener_Ljava_lang_Object_;
		static Delegate cb_logout;
		static IntPtr id_logout;
		static Delegate cb_notifyResponse_Lcom_lanribex_socialize_GSResponseListener_Ljava_lang_String_Lcom_lanribex_socialize_GSResponse_Ljava_lang_Object_;
		static IntPtr id_notifyResponse_Lcom_lanribex_socialize_GSResponseListener_Ljava_lang_String_Lcom_lanribex_socialize_GSResponse_Ljava_lang_Object_;
		static Delegate cb_removeAccountsListener_Lcom_lanribex_socialize_android_event_GSAccountsEventListener_;
		static IntPtr id_removeAccountsListener_Lcom_lanribex_socialize_android_event_GSAccountsEventListener_;
		static Delegate cb_removeConnection_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_GSResponseListener_Ljava_lang_Object_;
		static IntPtr id_removeConnection_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_GSResponseListener_Ljava_lang_Object_;
		static Delegate cb_removeSocializeListener_Lcom_lanribex_socialize_android_event_GSSocializeEventListener_;
		static IntPtr id_removeSocializeListener_Lcom_lanribex_socialize_android_event_GSSocializeEventListener_;
		static Delegate cb_reportDeepLink_Landroid_content_Intent_;
		static IntPtr id_reportDeepLink_Landroid_content_Intent_;
		static Delegate cb_reportError_Ljava_lang_String_Lcom_lanribex_socialize_GSResponse_;
		static IntPtr id_reportError_Ljava_lang_String_Lcom_lanribex_socialize_GSResponse_;
		static Delegate cb_reportURIReferral_Landroid_net_Uri_Ljava_lang_String_;
		static IntPtr id_reportURIReferral_Landroid_net_Uri_Ljava_lang_String_;
		static Delegate cb_requestNewFacebookPublishPermissions_Ljava_util_List_Lcom_lanribex_socialize_android_GSPermissionResultHandler_;
		static IntPtr id_requestNewFacebookPublishPermissions_Ljava_util_List_Lcom_lanribex_socialize_android_GSPermissionResultHandler_;
		static Delegate cb_requestNewFacebookReadPermissions_Ljava_util_List_Lcom_lanribex_socialize_android_GSPermissionResultHandler_;
		static IntPtr id_requestNewFacebookReadPermissions_Ljava_util_List_Lcom_lanribex_socialize_android_GSPermissionResultHandler_;
		static Delegate cb_requestPermissionsIfNeeded_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_android_GSPermissionResultHandler_;
		static IntPtr id_requestPermissionsIfNeeded_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_android_GSPermissionResultHandler_;
		static Delegate cb_saveSession;
		static IntPtr id_saveSession;
		static Delegate cb_saveTimestampOffset_J;
		static IntPtr id_saveTimestampOffset_J;
		/// <summary>
		/// There are five sendRequest overloads, told apart by where Z (boolean), I (int) and the
		/// logger parameter sit in the signature. Pairing a cb_ or id_ field with the wrong
		/// signature would bind a different Java method.
		/// </summary>
		static Delegate cb_sendRequest_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_ZLcom_lanribex_socialize_GSResponseListener_Ljava_lang_Object_;
		static IntPtr id_sendRequest_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_ZLcom_lanribex_socialize_GSResponseListener_Ljava_lang_Object_;
		static Delegate cb_sendRequest_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_ZLcom_lanribex_socialize_GSResponseListener_Ljava_lang_Object_I;
		static IntPtr id_sendRequest_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_ZLcom_lanribex_socialize_GSResponseListener_Ljava_lang_Object_I;
		static Delegate cb_sendRequest_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_ZILcom_lanribex_socialize_GSResponseListener_Ljava_lang_Object_Lcom_lanribex_socialize_GSLogger_;
		static IntPtr id_sendRequest_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_ZILcom_lanribex_socialize_GSResponseListener_Ljava_lang_Object_Lcom_lanribex_socialize_GSLogger_;
		static Delegate cb_sendRequest_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_GSResponseListener_Ljava_lang_Object_;
		static IntPtr id_sendRequest_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_GSResponseListener_Ljava_lang_Object_;
		static Delegate cb_sendRequest_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_GSResponseListener_Ljava_lang_Object_I;
		static IntPtr id_sendRequest_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_GSResponseListener_Ljava_lang_Object_I;
		static Delegate cb_setEventListener_Lcom_lanribex_socialize_android_event_GSEventListener_;
		static IntPtr id_setEventListener_Lcom_lanribex_socialize_android_event_GSEventListener_;
		static Delegate cb_setLastLoginProvider_Ljava_lang_String_;
		static IntPtr id_setLastLoginProvider_Ljava_lang_String_;
		static Delegate cb_setLoginBehavior_Lcom_lanribex_socialize_android_GSAPI_LoginBehavior_;
		static IntPtr id_setLoginBehavior_Lcom_lanribex_socialize_android_GSAPI_LoginBehavior_;
		static Delegate cb_setSession_Lcom_lanribex_socialize_android_GSSession_Ljava_lang_String_Lcom_lanribex_socialize_GSResponseListener_Ljava_lang_Object_;
		static IntPtr id_setSession_Lcom_lanribex_socialize_android_GSSession_Ljava_lang_String_Lcom_lanribex_socialize_GSResponseListener_Ljava_lang_Object_;
		static Delegate cb_showAddConnectionsUI_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_android_event_GSConnectUIListener_Ljava_lang_Object_;
		static IntPtr id_showAddConnectionsUI_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_android_event_GSConnectUIListener_Ljava_lang_Object_;
		static Delegate cb_showLoginUI_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_android_event_GSLoginUIListener_Ljava_lang_Object_;
		static IntPtr id_showLoginUI_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_android_event_GSLoginUIListener_Ljava_lang_Object_;
		static Delegate cb_showPluginDialog_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_android_event_GSPluginListener_Lcom_lanribex_socialize_android_event_GSDialogListener_;
		static IntPtr id_showPluginDialog_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_android_event_GSPluginListener_Lcom_lanribex_socialize_android_event_GSDialogListener_;
		static Delegate cb_showProgress_ZLjava_lang_String_;
		static IntPtr id_showProgress_ZLjava_lang_String_;
		static Delegate cb_showProgress_Ljava_lang_Boolean_;
		static IntPtr id_showProgress_Ljava_lang_Boolean_;
		
		/// <summary>
		/// Holds its target through System.WeakReference, which does not keep that object alive, so
		/// the garbage collector can reclaim it once nothing else references it.
		/// </summary>
		System.WeakReference weak_implementor_SetEventListener;

		/// <summary>
		/// Weak-reference slot named for the accounts listener setter, with the same lifetime
		/// behaviour as the field above.
		/// </summary>
		System.WeakReference weak_implementor___SetAccountsEventListener;

		/// <summary>
		/// Weak-reference slot named for the socialize listener setter, with the same lifetime
		/// behaviour as the fields above.
		/// </summary>
		System.WeakReference weak_implementor___SetSocializeEventListener;

	}
}
