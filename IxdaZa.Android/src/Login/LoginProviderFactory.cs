/*
 * Exposes a Java login-provider factory class to .NET through JNI. Each managed member looks up
 * and caches a Java method ID, converts its arguments to JNI values, calls the Java method and
 * wraps any returned reference as a managed object. The call is virtual when the instance's
 * runtime type is exactly LoginProviderFactory, and non-virtual against ThresholdClass when a
 * managed subclass is in use. The static n_ methods run the other way: Java reaches them through
 * delegates that each Get...Handler creates once and caches, and they find the managed instance
 * and forward to its virtual member. Method IDs and delegates are static fields shared by every
 * instance.
 */
using System;
using Android.Runtime;

namespace IxdaZa.Android.Login {
	// Metadata.xml XPath class reference: path="/api/package[@name='com.lanribex.socialize.android.login']/class[@name='LoginProviderFactory']"
	[global::Android.Runtime.Register ("com/lanribex/socialize/android/login/LoginProviderFactory", DoNotGenerateAcw=true)]
	public class LoginProviderFactory : global::Java.Lang.Object {
		/// <summary>
		/// Cached reference to the Java class. It starts as IntPtr.Zero, and class_ref passes it by
		/// ref to JNIEnv.FindClass so that later lookups can reuse it.
		/// </summary>
		internal static IntPtr java_class_handle;
		internal static IntPtr class_ref {
			get {
				return JNIEnv.FindClass ("com/lanribex/socialize/android/login/LoginProviderFactory", ref java_class_handle);
			}
		}

		/// <summary>
		/// ThresholdClass and ThresholdType mark where this binding's Java class sits. Members
		/// compare GetType() with ThresholdType to choose between a virtual call and a non-virtual
		/// call on ThresholdClass.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (LoginProviderFactory); }
		}

		/// <summary>
		/// Used to wrap a Java reference that already exists. The transfer argument says whether
		/// this wrapper takes over that reference or leaves it with the caller.
		/// </summary>
		protected LoginProviderFactory (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}
		/// <summary>
		/// Method ID of the no-argument Java constructor. It is looked up only on the first direct
		/// construction of this exact type.
		/// </summary>
		static IntPtr id_ctor;
		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.lanribex.socialize.android.login']/class[@name='LoginProviderFactory']/constructor[@name='LoginProviderFactory' and count(parameter)=0]"
		[global::Android.Runtime.Register (".ctor", "()V", "")]
		public LoginProviderFactory () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A handle that is already set means the Java peer exists, so no second Java object is
			// created.
			if (Handle != IntPtr.Zero)
				return;

			// For a managed subclass, the Java object is built from the Java type registered for
			// GetType(), so Java calls to overridden members reach managed code. The cached
			// id_ctor belongs to the base class and is not used on this path.
			if (GetType () != typeof (LoginProviderFactory)) {
				SetHandle (JNIEnv.StartCreateInstance (GetType (), "()V"), JniHandleOwnership.TransferLocalRef);
				JNIEnv.FinishCreateInstance (Handle, "()V");
				return;
			}

			if (id_ctor == IntPtr.Zero)
				id_ctor = JNIEnv.GetMethodID (class_ref, "<init>", "()V");
			// TransferLocalRef hands the new local reference to this wrapper, which then owns it.
			// FinishCreateInstance runs the Java constructor only after the handle has been set.
			SetHandle (JNIEnv.StartCreateInstance (class_ref, id_ctor), JniHandleOwnership.TransferLocalRef);
			JNIEnv.FinishCreateInstance (Handle, class_ref, id_ctor);
		}

		/// <summary>
		/// Holds the delegate after it is first created, so every later request for the
		/// getLoginProviders handler reuses the same wrapper.
		/// </summary>
		static Delegate cb_getLoginProviders;
#pragma warning disable 0169
		static Delegate GetGetLoginProvidersHandler ()
		{
			if (cb_getLoginProviders == null)
				cb_getLoginProviders = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetLoginProviders);
			return cb_getLoginProviders;
		}

		/// <summary>
		/// Java calls this for getLoginProviders. It resolves the managed wrapper for the Java
		/// object without taking ownership, reads LoginProviders (possibly a subclass override) and
		/// returns a new local JNI handle to the result.
		/// </summary>
		static IntPtr n_GetLoginProviders (IntPtr jnienv, IntPtr native__this)
		{
			global::IxdaZa.Android.Login.LoginProviderFactory __this = global::Java.Lang.Object.GetObject<global::IxdaZa.Android.Login.LoginProviderFactory> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.LoginProviders);
		}
#pragma warning restore 0169

		static IntPtr id_getLoginProviders;
		/// <summary>
		/// Returns the Java map of providers wrapped as a managed ConcurrentHashMap. The wrapper
		/// takes ownership of the local reference the call returns.
		/// </summary>
		public virtual unsafe global::Java.Util.Concurrent.ConcurrentHashMap LoginProviders {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.lanribex.socialize.android.login']/class[@name='LoginProviderFactory']/method[@name='getLoginProviders' and count(parameter)=0]"
			[global::Android.Runtime.Register ("getLoginProviders", "()Ljava/util/concurrent/ConcurrentHashMap;", "GetGetLoginProvidersHandler")]
			get {
				if (id_getLoginProviders == IntPtr.Zero)
					id_getLoginProviders = JNIEnv.GetMethodID (class_ref, "getLoginProviders", "()Ljava/util/concurrent/ConcurrentHashMap;");
				// For a subclass, the ThresholdClass implementation is called non-virtually, so
				// that a managed override calling base does not dispatch back into itself. The
				// method ID in that branch is looked up on every call and is not cached.
				if (GetType () == ThresholdType)
					return global::Java.Lang.Object.GetObject<global::Java.Util.Concurrent.ConcurrentHashMap> (JNIEnv.CallObjectMethod  (Handle, id_getLoginProviders), JniHandleOwnership.TransferLocalRef);
				else
					return global::Java.Lang.Object.GetObject<global::Java.Util.Concurrent.ConcurrentHashMap> (JNIEnv.CallNonvirtualObjectMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getLoginProviders", "()Ljava/util/concurrent/ConcurrentHashMap;")), JniHandleOwnership.TransferLocalRef);
			}
		}

		static Delegate cb_getLoginProvider_Ljava_lang_String_;
#pragma warning disable 0169
		static Delegate GetGetLoginProvider_Ljava_lang_String_Handler ()
		{
			if (cb_getLoginProvider_Ljava_lang_String_ == null)
				cb_getLoginProvider_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr>) n_GetLoginProvider_Ljava_lang_String_);
			return cb_getLoginProvider_Ljava_lang_String_;
		}

		/// <summary>
		/// Java still owns the string reference, so DoNotTransfer is used and p0 is a managed copy
		/// of its text.
		/// </summary>
		static IntPtr n_GetLoginProvider_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::IxdaZa.Android.Login.LoginProviderFactory __this = global::Java.Lang.Object.GetObject<global::IxdaZa.Android.Login.LoginProviderFactory> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
			IntPtr __ret = JNIEnv.ToLocalJniHandle (__this.GetLoginProvider (p0));
			return __ret;
		}
#pragma warning restore 0169

		static IntPtr id_getLoginProvider_Ljava_lang_String_;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.lanribex.socialize.android.login']/class[@name='LoginProviderFactory']/method[@name='getLoginProvider' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[global::Android.Runtime.Register ("getLoginProvider", "(Ljava/lang/String;)Lcom/lanribex/socialize/android/login/providers/LoginProvider;", "GetGetLoginProvider_Ljava_lang_String_Handler")]
		public virtual unsafe global::IxdaZa.Android.Login.Providers.LoginProvider GetLoginProvider (string p0)
		{
			// p0 is copied into a new Java string. That local reference is deleted in the finally
			// block whether the call returns or throws, while the result wrapper owns the returned
			// reference.
			if (id_getLoginProvider_Ljava_lang_String_ == IntPtr.Zero)
				id_getLoginProvider_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "getLoginProvider", "(Ljava/lang/String;)Lcom/lanribex/socialize/android/login/providers/LoginProvider;");
			IntPtr native_p0 = JNIEnv.NewString (p0);
			try {
				// One stack slot, matching the single String parameter in the JNI signature.
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (native_p0);
				global::IxdaZa.Android.Login.Providers.LoginProvider __ret;
				if (GetType () == ThresholdType)
					__ret = global::Java.Lang.Object.GetObject<global::IxdaZa.Android.Login.Providers.LoginProvider> (JNIEnv.CallObjectMethod  (Handle, id_getLoginProvider_Ljava_lang_String_, __args), JniHandleOwnership.TransferLocalRef);
				else
					__ret = global::Java.Lang.Object.GetObject<global::IxdaZa.Android.Login.Providers.LoginProvider> (JNIEnv.CallNonvirtualObjectMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getLoginProvider", "(Ljava/lang/String;)Lcom/lanribex/socialize/android/login/providers/LoginProvider;"), __args), JniHandleOwnership.TransferLocalRef);
				return __ret;
			} finally {
				JNIEnv.DeleteLocalRef (native_p0);
			}
		}

		static Delegate cb_hasLoginProvider_Ljava_lang_String_;
#pragma warning disable 0169
		static Delegate GetHasLoginProvider_Ljava_lang_String_Handler ()
		{
			if (cb_hasLoginProvider_Ljava_lang_String_ == null)
				cb_hasLoginProvider_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, bool>) n_HasLoginProvider_Ljava_lang_String_);
			return cb_hasLoginProvider_Ljava_lang_String_;
		}

		/// <summary>
		/// The managed result is handed back to Java directly as the JNI boolean.
		/// </summary>
		static bool n_HasLoginProvider_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::IxdaZa.Android.Login.LoginProviderFactory __this = global::Java.Lang.Object.GetObject<global::IxdaZa.Android.Login.LoginProviderFactory> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
			bool __ret = __this.HasLoginProvider (p0);
			return __ret;
		}
#pragma warning restore 0169

		static IntPtr id_hasLoginProvider_Ljava_lang_String_;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.lanribex.socialize.android.login']/class[@name='LoginProviderFactory']/method[@name='hasLoginProvider' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[global::Android.Runtime.Register ("hasLoginProvider", "(Ljava/lang/String;)Z", "GetHasLoginProvider_Ljava_lang_String_Handler")]
		public virtual unsafe bool HasLoginProvider (string p0)
		{
			// Follows the same steps as GetLoginProvider, but the Java method returns a primitive
			// boolean, so there is no returned reference to wrap or release.
			if (id_hasLoginProvider_Ljava_lang_String_ == IntPtr.Zero)
				id_hasLoginProvider_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "hasLoginProvider", "(Ljava/lang/String;)Z");
			IntPtr native_p0 = JNIEnv.NewString (p0);
			try {
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (native_p0);
				bool __ret;
				if (GetType () == ThresholdType)
					__ret = JNIEnv.CallBooleanMethod  (Handle, id_hasLoginProvider_Ljava_lang_String_, __args);
				else
					__ret = JNIEnv.CallNonvirtualBooleanMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "hasLoginProvider", "(Ljava/lang/String;)Z"), __args);
				return __ret;
			} finally {
				JNIEnv.DeleteLocalRef (native_p0);
			}
		}

		static Delegate cb_updateWebProvider;
#pragma warning disable 0169
		static Delegate GetUpdateWebProviderHandler ()
		{
			if (cb_updateWebProvider == null)
				cb_updateWebProvider = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_UpdateWebProvider);
			return cb_updateWebProvider;
		}

		/// <summary>
		/// Forwards through the managed virtual method, so a subclass override of UpdateWebProvider
		/// runs when Java calls updateWebProvider.
		/// </summary>
		static void n_UpdateWebProvider (IntPtr jnienv, IntPtr native__this)
		{
			global::IxdaZa.Android.Login.LoginProviderFactory __this = global::Java.Lang.Object.GetObject<global::IxdaZa.Android.Login.LoginProviderFactory> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.UpdateWebProvider ();
		}
#pragma warning restore 0169

		static IntPtr id_updateWebProvider;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.lanribex.socialize.android.login']/class[@name='LoginProviderFactory']/method[@name='updateWebProvider' and count(parameter)=0]"
		[global::Android.Runtime.Register ("updateWebProvider", "()V", "GetUpdateWebProviderHandler")]
		public virtual unsafe void UpdateWebProvider ()
		{
			// The method takes no arguments and returns nothing, so only the method ID lookup and
			// the choice between virtual and non-virtual dispatch are needed.
			if (id_updateWebProvider == IntPtr.Zero)
				id_updateWebProvider = JNIEnv.GetMethodID (class_ref, "updateWebProvider", "()V");
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_updateWebProvider);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "updateWebProvider", "()V"));
		}

		static Delegate cb_validatePermissions_Lcom_lanribex_socialize_GSObject_;
#pragma warning disable 0169
		static Delegate GetValidatePermissions_Lcom_lanribex_socialize_GSObject_Handler ()
		{
			if (cb_validatePermissions_Lcom_lanribex_socialize_GSObject_ == null)
				cb_validatePermissions_Lcom_lanribex_socialize_GSObject_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_ValidatePermissions_Lcom_lanribex_socialize_GSObject_);
			return cb_validatePermissions_Lcom_lanribex_socialize_GSObject_;
		}

		static void n_ValidatePermissions_Lcom_lanribex_socialize_GSObject_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::IxdaZa.Android.Login.LoginProviderFactory __this = global::Java.Lang.Object.GetObject<global::IxdaZa.Android.Login.LoginProviderFactory> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// The GSObject argument is wrapped with DoNotTransfer because the Java caller keeps
			// its own reference.
			global::IxdaZa.Android.GSObject p0 = global::Java.Lang.Object.GetObject<global::IxdaZa.Android.GSObject> (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.ValidatePermissions (p0);
		}
#pragma warning restore 0169

		static IntPtr id_validatePermissions_Lcom_lanribex_socialize_GSObject_;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.lanribex.socialize.android.login']/class[@name='LoginProviderFactory']/method[@name='validatePermissions' and count(parameter)=1 and parameter[1][@type='com.lanribex.socialize.GSObject']]"
		[global::Android.Runtime.Register ("validatePermissions", "(Lcom/lanribex/socialize/GSObject;)V", "GetValidatePermissions_Lcom_lanribex_socialize_GSObject_Handler")]
		public virtual unsafe void ValidatePermissions (global::IxdaZa.Android.GSObject p0)
		{
			if (id_validatePermissions_Lcom_lanribex_socialize_GSObject_ == IntPtr.Zero)
				id_validatePermissions_Lcom_lanribex_socialize_GSObject_ = JNIEnv.GetMethodID (class_ref, "validatePermissions", "(Lcom/lanribex/socialize/GSObject;)V");
			// The GSObject is passed through its existing Java peer. Unlike the string methods, no
			// local reference is created here, so nothing needs deleting after the call.
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (p0);
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_validatePermissions_Lcom_lanribex_socialize_GSObject_, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "validatePermissions", "(Lcom/lanribex/socialize/GSObject;)V"), __args);
		}

	}
}
