/*
 * Binds a Java API class so C# code can call its login, logout, session, config, timestamp-offset,
 * response-notification and listener or connection removal methods, and so C# subclasses can
 * override them. A Java method is exposed through three members: a static handler getter named in
 * the Register attribute, a static n_ callback that Java invokes, and a virtual C# method that
 * calls into Java. Java calls reach the n_ callback, which turns raw JNI handles into managed
 * objects and then calls the virtual C# method, so C# overrides run. Delegates and JNI method IDs
 * sit in static fields shared by all instances and are filled on first use.
 */
using System;
using Android.Runtime;

namespace IxdaZa.Android {
	public partial class GSAPI : global::Java.Lang.Object {

		/// <summary>
		/// Returns the delegate that the runtime registers as the native body of Java's loadConfig;
		/// the Register attribute on LoadConfig names this getter as a string, so renaming it
		/// breaks registration.
		/// </summary>
		static Delegate GetLoadConfigHandler ()
		{
			// The delegate is built once and kept in cb_loadConfig. Later registrations reuse it,
			// and the static field keeps it reachable so the garbage collector cannot free it
			// while Java still holds the native pointer.
			if (cb_loadConfig == null)
				cb_loadConfig = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_LoadConfig);
			return cb_loadConfig;
		}

		/// <summary>
		/// Entry point for Java calls to loadConfig. jnienv is the calling thread's JNI environment
		/// and native__this is the Java object's reference, both supplied by the runtime.
		/// </summary>
		static void n_LoadConfig (IntPtr jnienv, IntPtr native__this)
		{
			// DoNotTransfer leaves the reference owned by the Java caller; the wrapper looks up or
			// creates the managed peer without releasing the handle.
			global::IxdaZa.Android.GSAPI __this = global::Java.Lang.Object.GetObject<global::IxdaZa.Android.GSAPI> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Dispatches through the virtual method, so a C# subclass override is what runs when
			// Java calls loadConfig.
			__this.LoadConfig ();
		}

		/// <summary>
		/// "()V" is the JNI signature: no arguments and a void return. It must match the Java
		/// declaration exactly or GetMethodID fails at runtime.
		/// </summary>
		[global::Android.Runtime.Register ("loadConfig", "()V", "GetLoadConfigHandler")]
		protected virtual void LoadConfig ()
		{
			// IntPtr.Zero marks an ID that has not yet been looked up. The ID is resolved against
			// class_ref the first time and cached for all later calls.
			if (id_loadConfig == IntPtr.Zero)
				id_loadConfig = JNIEnv.GetMethodID (class_ref, "loadConfig", "()V");
			// ThresholdType is the bound type itself. An exact match means no C# subclass is
			// involved, so a normal virtual Java call is used. For a subclass, a virtual call
			// would go to the subclass's Java peer, back into n_LoadConfig and into the override,
			// so base.LoadConfig() would recurse without end. The non-virtual call on
			// ThresholdClass avoids that. Its method ID is looked up on every call and is not
			// cached.
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_loadConfig);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "loadConfig", "()V"));
		}

		/// <summary>
		/// Supplies the cached native delegate for Java's loadSession. It follows the same lazy
		/// build and cache steps as the loadConfig handler.
		/// </summary>
		static Delegate GetLoadSessionHandler ()
		{
			if (cb_loadSession == null)
				cb_loadSession = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_LoadSession);
			return cb_loadSession;
		}

		/// <summary>
		/// Called from Java when loadSession runs on an object whose peer is managed. The call is
		/// forwarded to the overridable LoadSession.
		/// </summary>
		static void n_LoadSession (IntPtr jnienv, IntPtr native__this)
		{
			global::IxdaZa.Android.GSAPI __this = global::Java.Lang.Object.GetObject<global::IxdaZa.Android.GSAPI> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.LoadSession ();
		}

		/// <summary>
		/// Protected, so only subclasses call it from C#. Java can still reach it through the
		/// registration named in this attribute.
		/// </summary>
		[global::Android.Runtime.Register ("loadSession", "()V", "GetLoadSessionHandler")]
		protected virtual void LoadSession ()
		{
			// Caches the loadSession method ID in id_loadSession on the first call only.
			if (id_loadSession == IntPtr.Zero)
				id_loadSession = JNIEnv.GetMethodID (class_ref, "loadSession", "()V");
			// The exact-type check sends a C# subclass calling base.LoadSession() to the Java
			// implementation instead of back into its own override.
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_loadSession);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "loadSession", "()V"));
		}

		/// <summary>
		/// Handler getter for loadTimestampOffset. Its delegate type is Func returning long because
		/// the Java method returns a 64-bit value.
		/// </summary>
		static Delegate GetLoadTimestampOffsetHandler ()
		{
			if (cb_loadTimestampOffset == null)
				cb_loadTimestampOffset = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, long>) n_LoadTimestampOffset);
			return cb_loadTimestampOffset;
		}

		/// <summary>
		/// Returns the managed result straight to Java as a jlong; a C# long maps to a JNI long
		/// with no conversion.
		/// </summary>
		static long n_LoadTimestampOffset (IntPtr jnienv, IntPtr native__this)
		{
			global::IxdaZa.Android.GSAPI __this = global::Java.Lang.Object.GetObject<global::IxdaZa.Android.GSAPI> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return __this.LoadTimestampOffset ();
		}

		/// <summary>
		/// The "()J" signature declares a Java long return, which is why the call helpers below are
		/// the Long variants.
		/// </summary>
		[global::Android.Runtime.Register ("loadTimestampOffset", "()J", "GetLoadTimestampOffsetHandler")]
		protected virtual long LoadTimestampOffset ()
		{
			// Lazily resolves and stores the method ID so the class_ref lookup runs once per
			// process.
			if (id_loadTimestampOffset == IntPtr.Zero)
				id_loadTimestampOffset = JNIEnv.GetMethodID (class_ref, "loadTimestampOffset", "()J");
			// CallLongMethod returns the Java value directly. The non-virtual branch returns the
			// same type from ThresholdClass's implementation.
			if (GetType () == ThresholdType)
				return JNIEnv.CallLongMethod  (Handle, id_loadTimestampOffset);
			else
				return JNIEnv.CallNonvirtualLongMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "loadTimestampOffset", "()J"));
		}

		/// <summary>
		/// Handler getter for the five-argument login overload. The Z in its name and signature
		/// stands for the boolean parameter that sets it apart from the four-argument overload
		/// below.
		/// </summary>
		static Delegate GetLogin_Landroid_app_Activity_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_GSResponseListener_ZLjava_lang_Object_Handler ()
		{
			if (cb_login_Landroid_app_Activity_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_GSResponseListener_ZLjava_lang_Object_ == null)
				cb_login_Landroid_app_Activity_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_GSResponseListener_ZLjava_lang_Object_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr, IntPtr, bool, IntPtr, IntPtr>) n_Login_Landroid_app_Activity_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_GSResponseListener_ZLjava_lang_Object_);
			return cb_login_Landroid_app_Activity_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_GSResponseListener_ZLjava_lang_Object_;
		}

		/// <summary>
		/// Java passes each object argument as a raw reference, and the boolean p3 arrives as a C#
		/// bool. The returned IntPtr is a JNI reference that Java receives as the GSLoginRequest
		/// result.
		/// </summary>
		static IntPtr n_Login_Landroid_app_Activity_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_GSResponseListener_ZLjava_lang_Object_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1, IntPtr native_p2, bool p3, IntPtr native_p4)
		{
			global::IxdaZa.Android.GSAPI __this = global::Java.Lang.Object.GetObject<global::IxdaZa.Android.GSAPI> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Wraps each incoming reference as its managed type without taking ownership, since
			// the Java caller owns these local references. A null reference is passed through
			// GetObject as given.
			global::Android.App.Activity p0 = global::Java.Lang.Object.GetObject<global::Android.App.Activity> (native_p0, JniHandleOwnership.DoNotTransfer);
			global::IxdaZa.Android.GSObject p1 = global::Java.Lang.Object.GetObject<global::IxdaZa.Android.GSObject> (native_p1, JniHandleOwnership.DoNotTransfer);
			global::IxdaZa.Android.IGSResponseListener p2 = global::Java.Lang.Object.GetObject<global::IxdaZa.Android.IGSResponseListener> (native_p2, JniHandleOwnership.DoNotTransfer);
			global::Java.Lang.Object p4 = global::Java.Lang.Object.GetObject<global::Java.Lang.Object> (native_p4, JniHandleOwnership.DoNotTransfer);
			// The managed result is turned into a new local JNI reference because Java expects a
			// reference as the return value, not a managed object.
			IntPtr __ret = JNIEnv.ToLocalJniHandle (__this.Login (p0, p1, p2, p3, p4));
			return __ret;
		}

		/// <summary>
		/// The long signature string encodes the parameter order Activity, GSObject,
		/// GSResponseListener, boolean, Object and the GSLoginRequest return type. Both the cached
		/// and the non-virtual lookup rely on it, so it must stay identical in all three places.
		/// </summary>
		[global::Android.Runtime.Register ("login", "(Landroid/app/Activity;Lcom/lanribex/socialize/GSObject;Lcom/lanribex/socialize/GSResponseListener;ZLjava/lang/Object;)Lcom/lanribex/socialize/android/GSLoginRequest;", "GetLogin_Landroid_app_Activity_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_GSResponseListener_ZLjava_lang_Object_Handler")]
		public virtual unsafe global::IxdaZa.Android.GSLoginRequest Login (global::Android.App.Activity p0, global::IxdaZa.Android.GSObject p1, global::IxdaZa.Android.IGSResponseListener p2, bool p3, global::Java.Lang.Object p4)
		{
			// The method ID field is distinct from the other overload's, because the two Java
			// methods share the name login and differ only by signature.
			if (id_login_Landroid_app_Activity_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_GSResponseListener_ZLjava_lang_Object_ == IntPtr.Zero)
				id_login_Landroid_app_Activity_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_GSResponseListener_ZLjava_lang_Object_ = JNIEnv.GetMethodID (class_ref, "login", "(Landroid/app/Activity;Lcom/lanribex/socialize/GSObject;Lcom/lanribex/socialize/GSResponseListener;ZLjava/lang/Object;)Lcom/lanribex/socialize/android/GSLoginRequest;");
			// Arguments are packed into a JValue array on the stack. It lives only for this call,
			// and its slot order must follow the JNI signature: slot 3 holds the boolean, slot 4
			// the trailing Object.
			JValue* __args = stackalloc JValue [5];
			__args [0] = new JValue (p0);
			__args [1] = new JValue (p1);
			__args [2] = new JValue (p2);
			// JValue(bool) stores the value as a JNI boolean to match the Z in the signature.
			__args [3] = new JValue (p3);
			__args [4] = new JValue (p4);
			global::IxdaZa.Android.GSLoginRequest __ret;
			// Either branch returns a new local reference. TransferLocalRef hands it to the
			// managed wrapper, which then owns and releases it, so no separate DeleteLocalRef is
			// needed here.
			if (GetType () == ThresholdType)
				__ret = global::Java.Lang.Object.GetObject<global::IxdaZa.Android.GSLoginRequest> (JNIEnv.CallObjectMethod  (Handle, id_login_Landroid_app_Activity_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_GSResponseListener_ZLjava_lang_Object_, __args), JniHandleOwnership.TransferLocalRef);
			else
				__ret = global::Java.Lang.Object.GetObject<global::IxdaZa.Android.GSLoginRequest> (JNIEnv.CallNonvirtualObjectMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "login", "(Landroid/app/Activity;Lcom/lanribex/socialize/GSObject;Lcom/lanribex/socialize/GSResponseListener;ZLjava/lang/Object;)Lcom/lanribex/socialize/android/GSLoginRequest;"), __args), JniHandleOwnership.TransferLocalRef);
			// The result may be null if the Java method returned null, since GetObject passes a
			// null handle through.
			return __ret;
		}

		/// <summary>
		/// Handler getter for the four-argument login overload. It uses its own cached delegate and
		/// returns a Func with one fewer IntPtr parameter than the boolean overload.
		/// </summary>
		static Delegate GetLogin_Landroid_app_Activity_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_GSResponseListener_Ljava_lang_Object_Handler ()
		{
			if (cb_login_Landroid_app_Activity_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_GSResponseListener_Ljava_lang_Object_ == null)
				cb_login_Landroid_app_Activity_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_GSResponseListener_Ljava_lang_Object_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr, IntPtr, IntPtr, IntPtr>) n_Login_Landroid_app_Activity_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_GSResponseListener_Ljava_lang_Object_);
			return cb_login_Landroid_app_Activity_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_GSResponseListener_Ljava_lang_Object_;
		}

		/// <summary>
		/// Compared with the boolean overload, the last IntPtr here is the Object argument, and no
		/// bool is passed.
		/// </summary>
		static IntPtr n_Login_Landroid_app_Activity_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_GSResponseListener_Ljava_lang_Object_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1, IntPtr native_p2, IntPtr native_p3)
		{
			global::IxdaZa.Android.GSAPI __this = global::Java.Lang.Object.GetObject<global::IxdaZa.Android.GSAPI> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Android.App.Activity p0 = global::Java.Lang.Object.GetObject<global::Android.App.Activity> (native_p0, JniHandleOwnership.DoNotTransfer);
			global::IxdaZa.Android.GSObject p1 = global::Java.Lang.Object.GetObject<global::IxdaZa.Android.GSObject> (native_p1, JniHandleOwnership.DoNotTransfer);
			global::IxdaZa.Android.IGSResponseListener p2 = global::Java.Lang.Object.GetObject<global::IxdaZa.Android.IGSResponseListener> (native_p2, JniHandleOwnership.DoNotTransfer);
			global::Java.Lang.Object p3 = global::Java.Lang.Object.GetObject<global::Java.Lang.Object> (native_p3, JniHandleOwnership.DoNotTransfer);
			// Calls the four-argument virtual Login, so an override of this overload runs rather
			// than the boolean one.
			IntPtr __ret = JNIEnv.ToLocalJniHandle (__this.Login (p0, p1, p2, p3));
			return __ret;
		}

		/// <summary>
		/// This signature lacks the Z, so it binds a separate Java login method. Changing one
		/// overload's signature string would leave the other unaffected.
		/// </summary>
		[global::Android.Runtime.Register ("login", "(Landroid/app/Activity;Lcom/lanribex/socialize/GSObject;Lcom/lanribex/socialize/GSResponseListener;Ljava/lang/Object;)Lcom/lanribex/socialize/android/GSLoginRequest;", "GetLogin_Landroid_app_Activity_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_GSResponseListener_Ljava_lang_Object_Handler")]
		public virtual unsafe global::IxdaZa.Android.GSLoginRequest Login (global::Android.App.Activity p0, global::IxdaZa.Android.GSObject p1, global::IxdaZa.Android.IGSResponseListener p2, global::Java.Lang.Object p3)
		{
			if (id_login_Landroid_app_Activity_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_GSResponseListener_Ljava_lang_Object_ == IntPtr.Zero)
				id_login_Landroid_app_Activity_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_GSResponseListener_Ljava_lang_Object_ = JNIEnv.GetMethodID (class_ref, "login", "(Landroid/app/Activity;Lcom/lanribex/socialize/GSObject;Lcom/lanribex/socialize/GSResponseListener;Ljava/lang/Object;)Lcom/lanribex/socialize/android/GSLoginRequest;");
			// Four argument slots, ordered Activity, GSObject, listener, Object, as the signature
			// requires.
			JValue* __args = stackalloc JValue [4];
			__args [0] = new JValue (p0);
			__args [1] = new JValue (p1);
			__args [2] = new JValue (p2);
			__args [3] = new JValue (p3);
			global::IxdaZa.Android.GSLoginRequest __ret;
			// The dispatch choice and ownership transfer are the same as in the five-argument
			// overload; only the method ID and argument array differ.
			if (GetType () == ThresholdType)
				__ret = global::Java.Lang.Object.GetObject<global::IxdaZa.Android.GSLoginRequest> (JNIEnv.CallObjectMethod  (Handle, id_login_Landroid_app_Activity_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_GSResponseListener_Ljava_lang_Object_, __args), JniHandleOwnership.TransferLocalRef);
			else
				__ret = global::Java.Lang.Object.GetObject<global::IxdaZa.Android.GSLoginRequest> (JNIEnv.CallNonvirtualObjectMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "login", "(Landroid/app/Activity;Lcom/lanribex/socialize/GSObject;Lcom/lanribex/socialize/GSResponseListener;Ljava/lang/Object;)Lcom/lanribex/socialize/android/GSLoginRequest;"), __args), JniHandleOwnership.TransferLocalRef);
			return __ret;
		}

		/// <summary>
		/// Handler getter for logout, which takes no arguments and returns nothing, like
		/// loadConfig.
		/// </summary>
		static Delegate GetLogoutHandler ()
		{
			if (cb_logout == null)
				cb_logout = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_Logout);
			return cb_logout;
		}

		/// <summary>
		/// Java callback for logout; it resolves the managed peer and runs the overridable Logout.
		/// </summary>
		static void n_Logout (IntPtr jnienv, IntPtr native__this)
		{
			global::IxdaZa.Android.GSAPI __this = global::Java.Lang.Object.GetObject<global::IxdaZa.Android.GSAPI> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.Logout ();
		}

		/// <summary>
		/// Public virtual, so both callers and subclasses can use it. Overrides must call base to
		/// reach the Java logout.
		/// </summary>
		[global::Android.Runtime.Register ("logout", "()V", "GetLogoutHandler")]
		public virtual void Logout ()
		{
			if (id_logout == IntPtr.Zero)
				id_logout = JNIEnv.GetMethodID (class_ref, "logout", "()V");
			// Uses the cached id_logout when the object is exactly the bound type, and otherwise a
			// non-virtual call that looks up the ID each time.
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_logout);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "logout", "()V"));
		}

		/// <summary>
		/// Handler getter for notifyResponse. Its Action delegate takes six IntPtrs: the
		/// environment, this, and four object references including the string.
		/// </summary>
		static Delegate GetNotifyResponse_Lcom_lanribex_socialize_GSResponseListener_Ljava_lang_String_Lcom_lanribex_socialize_GSResponse_Ljava_lang_Object_Handler ()
		{
			if (cb_notifyResponse_Lcom_lanribex_socialize_GSResponseListener_Ljava_lang_String_Lcom_lanribex_socialize_GSResponse_Ljava_lang_Object_ == null)
				cb_notifyResponse_Lcom_lanribex_socialize_GSResponseListener_Ljava_lang_String_Lcom_lanribex_socialize_GSResponse_Ljava_lang_Object_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, IntPtr, IntPtr, IntPtr>) n_NotifyResponse_Lcom_lanribex_socialize_GSResponseListener_Ljava_lang_String_Lcom_lanribex_socialize_GSResponse_Ljava_lang_Object_);
			return cb_notifyResponse_Lcom_lanribex_socialize_GSResponseListener_Ljava_lang_String_Lcom_lanribex_socialize_GSResponse_Ljava_lang_Object_;
		}

		/// <summary>
		/// Unlike the other callbacks, one argument is a Java string, converted to a C# string
		/// instead of wrapped as an object.
		/// </summary>
		static void n_NotifyResponse_Lcom_lanribex_socialize_GSResponseListener_Ljava_lang_String_Lcom_lanribex_socialize_GSResponse_Ljava_lang_Object_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1, IntPtr native_p2, IntPtr native_p3)
		{
			global::IxdaZa.Android.GSAPI __this = global::Java.Lang.Object.GetObject<global::IxdaZa.Android.GSAPI> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::IxdaZa.Android.IGSResponseListener p0 = global::Java.Lang.Object.GetObject<global::IxdaZa.Android.IGSResponseListener> (native_p0, JniHandleOwnership.DoNotTransfer);
			// GetString copies the Java string into a managed string; with DoNotTransfer the Java
			// local reference stays owned by the caller.
			string p1 = JNIEnv.GetString (native_p1, JniHandleOwnership.DoNotTransfer);
			global::IxdaZa.Android.GSResponse p2 = global::Java.Lang.Object.GetObject<global::IxdaZa.Android.GSResponse> (native_p2, JniHandleOwnership.DoNotTransfer);
			global::Java.Lang.Object p3 = global::Java.Lang.Object.GetObject<global::Java.Lang.Object> (native_p3, JniHandleOwnership.DoNotTransfer);
			__this.NotifyResponse (p0, p1, p2, p3);
		}

		/// <summary>
		/// Protected, so it is reached from subclasses or from Java through this registration. The
		/// signature fixes the order listener, String, GSResponse, Object.
		/// </summary>
		[global::Android.Runtime.Register ("notifyResponse", "(Lcom/lanribex/socialize/GSResponseListener;Ljava/lang/String;Lcom/lanribex/socialize/GSResponse;Ljava/lang/Object;)V", "GetNotifyResponse_Lcom_lanribex_socialize_GSResponseListener_Ljava_lang_String_Lcom_lanribex_socialize_GSResponse_Ljava_lang_Object_Handler")]
		protected virtual unsafe void NotifyResponse (global::IxdaZa.Android.IGSResponseListener p0, string p1, global::IxdaZa.Android.GSResponse p2, global::Java.Lang.Object p3)
		{
			if (id_notifyResponse_Lcom_lanribex_socialize_GSResponseListener_Ljava_lang_String_Lcom_lanribex_socialize_GSResponse_Ljava_lang_Object_ == IntPtr.Zero)
				id_notifyResponse_Lcom_lanribex_socialize_GSResponseListener_Ljava_lang_String_Lcom_lanribex_socialize_GSResponse_Ljava_lang_Object_ = JNIEnv.GetMethodID (class_ref, "notifyResponse", "(Lcom/lanribex/socialize/GSResponseListener;Ljava/lang/String;Lcom/lanribex/socialize/GSResponse;Ljava/lang/Object;)V");
			// The managed string is turned into a new Java string local reference, which this
			// method owns and must release.
			IntPtr native_p1 = JNIEnv.NewString (p1);
			// The try block makes sure the string reference is freed even if the Java call throws.
			try {
				JValue* __args = stackalloc JValue [4];
				__args [0] = new JValue (p0);
				__args [1] = new JValue (native_p1);
				__args [2] = new JValue (p2);
				__args [3] = new JValue (p3);
				if (GetType () == ThresholdType)
					JNIEnv.CallVoidMethod  (Handle, id_notifyResponse_Lcom_lanribex_socialize_GSResponseListener_Ljava_lang_String_Lcom_lanribex_socialize_GSResponse_Ljava_lang_Object_, __args);
				else
					JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "notifyResponse", "(Lcom/lanribex/socialize/GSResponseListener;Ljava/lang/String;Lcom/lanribex/socialize/GSResponse;Ljava/lang/Object;)V"), __args);
			} finally {
				// Deletes the local reference created above. Without this, repeated calls on one
				// thread could use up the JNI local reference table.
				JNIEnv.DeleteLocalRef (native_p1);
			}
		}

		/// <summary>
		/// Handler getter for removeAccountsListener, a one-argument void method.
		/// </summary>
		static Delegate GetRemoveAccountsListener_Lcom_lanribex_socialize_android_event_GSAccountsEventListener_Handler ()
		{
			if (cb_removeAccountsListener_Lcom_lanribex_socialize_android_event_GSAccountsEventListener_ == null)
				cb_removeAccountsListener_Lcom_lanribex_socialize_android_event_GSAccountsEventListener_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_RemoveAccountsListener_Lcom_lanribex_socialize_android_event_GSAccountsEventListener_);
			return cb_removeAccountsListener_Lcom_lanribex_socialize_android_event_GSAccountsEventListener_;
		}

		/// <summary>
		/// Wraps the listener reference as the bound accounts listener interface, then forwards it
		/// to the overridable method.
		/// </summary>
		static void n_RemoveAccountsListener_Lcom_lanribex_socialize_android_event_GSAccountsEventListener_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::IxdaZa.Android.GSAPI __this = global::Java.Lang.Object.GetObject<global::IxdaZa.Android.GSAPI> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::IxdaZa.Android.Event.IGSAccountsEventListener p0 = global::Java.Lang.Object.GetObject<global::IxdaZa.Android.Event.IGSAccountsEventListener> (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.RemoveAccountsListener (p0);
		}

		/// <summary>
		/// The event package path in the signature must match the Java listener type exactly, or
		/// the method lookup fails.
		/// </summary>
		[global::Android.Runtime.Register ("removeAccountsListener", "(Lcom/lanribex/socialize/android/event/GSAccountsEventListener;)V", "GetRemoveAccountsListener_Lcom_lanribex_socialize_android_event_GSAccountsEventListener_Handler")]
		protected virtual unsafe void RemoveAccountsListener (global::IxdaZa.Android.Event.IGSAccountsEventListener p0)
		{
			if (id_removeAccountsListener_Lcom_lanribex_socialize_android_event_GSAccountsEventListener_ == IntPtr.Zero)
				id_removeAccountsListener_Lcom_lanribex_socialize_android_event_GSAccountsEventListener_ = JNIEnv.GetMethodID (class_ref, "removeAccountsListener", "(Lcom/lanribex/socialize/android/event/GSAccountsEventListener;)V");
			// A one-slot argument array holding only the listener.
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (p0);
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_removeAccountsListener_Lcom_lanribex_socialize_android_event_GSAccountsEventListener_, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "removeAccountsListener", "(Lcom/lanribex/socialize/android/event/GSAccountsEventListener;)V"), __args);
		}

		/// <summary>
		/// Handler getter for removeConnection, which takes a parameters object, a response
		/// listener and a context Object.
		/// </summary>
		static Delegate GetRemoveConnection_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_GSResponseListener_Ljava_lang_Object_Handler ()
		{
			if (cb_removeConnection_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_GSResponseListener_Ljava_lang_Object_ == null)
				cb_removeConnection_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_GSResponseListener_Ljava_lang_Object_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, IntPtr, IntPtr>) n_RemoveConnection_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_GSResponseListener_Ljava_lang_Object_);
			return cb_removeConnection_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_GSResponseListener_Ljava_lang_Object_;
		}

		/// <summary>
		/// Converts the three Java references to managed peers without taking ownership and calls
		/// RemoveConnection.
		/// </summary>
		static void n_RemoveConnection_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_GSResponseListener_Ljava_lang_Object_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1, IntPtr native_p2)
		{
			global::IxdaZa.Android.GSAPI __this = global::Java.Lang.Object.GetObject<global::IxdaZa.Android.GSAPI> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::IxdaZa.Android.GSObject p0 = global::Java.Lang.Object.GetObject<global::IxdaZa.Android.GSObject> (native_p0, JniHandleOwnership.DoNotTransfer);
			global::IxdaZa.Android.IGSResponseListener p1 = global::Java.Lang.Object.GetObject<global::IxdaZa.Android.IGSResponseListener> (native_p1, JniHandleOwnership.DoNotTransfer);
			global::Java.Lang.Object p2 = global::Java.Lang.Object.GetObject<global::Java.Lang.Object> (native_p2, JniHandleOwnership.DoNotTransfer);
			__this.RemoveConnection (p0, p1, p2);
		}

		/// <summary>
		/// Public virtual and void. Its signature orders GSObject, GSResponseListener, Object, and
		/// the JValue slots below follow that order.
		/// </summary>
		[global::Android.Runtime.Register ("removeConnection", "(Lcom/lanribex/socialize/GSObject;Lcom/lanribex/socialize/GSResponseListener;Ljava/lang/Object;)V", "GetRemoveConnection_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_GSResponseListener_Ljava_lang_Object_Handler")]
		public virtual unsafe void RemoveConnection (global::IxdaZa.Android.GSObject p0, global::IxdaZa.Android.IGSResponseListener p1, global::Java.Lang.Object p2)
		{
			if (id_removeConnection_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_GSResponseListener_Ljava_lang_Object_ == IntPtr.Zero)
				id_removeConnection_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_GSResponseListener_Ljava_lang_Object_ = JNIEnv.GetMethodID (class_ref, "removeConnection", "(Lcom/lanribex/socialize/GSObject;Lcom/lanribex/socialize/GSResponseListener;Ljava/lang/Object;)V");
			// Three stack-allocated slots, valid only for the duration of the Java call.
			JValue* __args = stackalloc JValue [3];
			__args [0] = new JValue (p0);
			__args [1] = new JValue (p1);
			__args [2] = new JValue (p2);
			// The same exact-type dispatch keeps a subclass's base.RemoveConnection call from
			// looping back into its override.
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_removeConnection_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_GSResponseListener_Ljava_lang_Object_, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "removeConnection", "(Lcom/lanribex/socialize/GSObject;Lcom/lanribex/socialize/GSResponseListener;Ljava/lang/Object;)V"), __args);
		}

		/// <summary>
		/// Handler getter for removeSocializeListener, built and cached the same way as the
		/// accounts-listener handler.
		/// </summary>
		static Delegate GetRemoveSocializeListener_Lcom_lanribex_socialize_android_event_GSSocializeEventListener_Handler ()
		{
			if (cb_removeSocializeListener_Lcom_lanribex_socialize_android_event_GSSocializeEventListener_ == null)
				cb_removeSocializeListener_Lcom_lanribex_socialize_android_event_GSSocializeEventListener_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_RemoveSocializeListener_Lcom_lanribex_socialize_android_event_GSSocializeEventListener_);
			return cb_removeSocializeListener_Lcom_lanribex_socialize_android_event_GSSocializeEventListener_;
		}

		/// <summary>
		/// Java callback that wraps the socialize listener and passes it to the protected virtual
		/// method.
		/// </summary>
		static void n_RemoveSocializeListener_Lcom_lanribex_socialize_android_event_GSSocializeEventListener_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::IxdaZa.Android.GSAPI __this = global::Java.Lang.Object.GetObject<global::IxdaZa.Android.GSAPI> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::IxdaZa.Android.Event.IGSSocializeEventListener p0 = global::Java.Lang.Object.GetObject<global::IxdaZa.Android.Event.IGSSocializeEventListener> (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.RemoveSocializeListener (p0);
		}

		/// <summary>
		/// Mirrors RemoveAccountsListener but binds the socialize event listener type.
		/// </summary>
		[global::Android.Runtime.Register ("removeSocializeListener", "(Lcom/lanribex/socialize/android/event/GSSocializeEventListener;)V", "GetRemoveSocializeListener_Lcom_lanribex_socialize_android_event_GSSocializeEventListener_Handler")]
		protected virtual unsafe void RemoveSocializeListener (global::IxdaZa.Android.Event.IGSSocializeEventListener p0)
		{
			if (id_removeSocializeListener_Lcom_lanribex_socialize_android_event_GSSocializeEventListener_ == IntPtr.Zero)
				id_removeSocializeListener_Lcom_lanribex_socialize_android_event_GSSocializeEventListener_ = JNIEnv.GetMethodID (class_ref, "removeSocializeListener", "(Lcom/lanribex/socialize/android/event/GSSocializeEventListener;)V");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (p0);
			// Uses the cached ID on the exact bound type and the non-virtual ThresholdClass call
			// otherwise.
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_removeSocializeListener_Lcom_lanribex_socialize_android_event_GSSocializeEventListener_, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "removeSocializeListener", "(Lcom/lanribex/socialize/android/event/GSSocializeEventListener;)V"), __args);
		}

		/// <summary>
		/// Handler getter for reportDeepLink, whose single argument is an Android Intent.
		/// </summary>
		static Delegate GetReportDeepLink_Landroid_content_Intent_Handler ()
		{
			if (cb_reportDeepLink_Landroid_content_Intent_ == null)
				cb_reportDeepLink_Landroid_content_Intent_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_ReportDeepLink_Landroid_content_Intent_);
			return cb_reportDeepLink_Landroid_content_Intent_;
		}

		/// <summary>
		/// Java callback for reportDeepLink, receiving the Intent as a raw reference.
		/// </summary>
		static void n_ReportDeepLink_Landroid_content_Intent_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::IxdaZa.Android.GSAPI __this = global::Java.Lang.Object.GetObject<global::IxdaZa.Android.GSAPI> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// The Intent is wrapped as the platform Intent type without taking ownership of the
			// caller's reference.
			global::Android.Content.Intent p0 = global::Java.Lang.Object.GetObject<global::Android.Content.Intent> (native_p0, JniHandleOwnership.DoNotTransfer);
			// Dispatches to the virtual ReportDeepLink so a C# override receives the Intent.
			__this.ReportDeepLink (p0);
		}
	}
}
