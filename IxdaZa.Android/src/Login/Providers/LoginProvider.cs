/*
 * Wraps a Java abstract class through JNI so C# code can call its methods and C# subclasses can
 * override them. A call from C# looks up a cached JNI method ID, packs the arguments into JValue
 * slots and calls into Java. A call from Java on an overridden method arrives at a static n_
 * method, which finds the C# wrapper objects for the raw handles and calls the C# virtual method.
 * The runtime creates each n_ method's delegate lazily through the Get...Handler method named in
 * that method's Register attribute. The nested invoker lets a Java object that implements the
 * callback interface be used from C# as IProviderCallback.
 */
using System;
using Android.Runtime;

namespace IxdaZa.Android.Login.Providers
{
	// Metadata.xml XPath class reference: path="/api/package[@name='com.lanribex.socialize.android.login.providers']/class[@name='LoginProvider']"
	[global::Android.Runtime.Register("com/lanribex/socialize/android/login/providers/LoginProvider", DoNotGenerateAcw=true)]
	public abstract class LoginProvider : global::Java.Lang.Object {
		/// <summary>
		/// Caches the JNI class reference. It starts as zero, FindClass fills it through the ref
		/// argument on first use, and later reads reuse it.
		/// </summary>
		internal static IntPtr java_class_handle;
		/// <summary>
		/// Every instance method ID below is resolved against this class, so the Java method called
		/// is the one LoginProvider declares.
		/// </summary>
		internal static IntPtr class_ref {
			get {
				return global::Android.Runtime.JNIEnv.FindClass ("com/lanribex/socialize/android/login/providers/LoginProvider", ref java_class_handle);
			}
		}

		/// <summary>
		/// The Java class used for nonvirtual calls when the C# object is a subclass. Each bound
		/// method checks it together with ThresholdType.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		/// <summary>
		/// Compared with GetType() in each bound method. Equality means no C# subclass sits between
		/// this object and the Java class.
		/// </summary>
		protected override global::System.Type ThresholdType {
			get { return typeof (LoginProvider); }
		}

		/// <summary>
		/// Used when a wrapper is needed for a Java object that already exists. The transfer
		/// argument says whether this wrapper takes over the passed reference or leaves it to the
		/// caller.
		/// </summary>
		protected LoginProvider (IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer)
			: base (javaReference, transfer)
		{}

		/// <summary>
		/// Cached JNI ID of the Java no-argument constructor. It is looked up only the first time
		/// the exact-type branch runs.
		/// </summary>
		static IntPtr id_ctor;
		[global::Android.Runtime.Register (".ctor", "()V", "")]
		public LoginProvider ()
			: base (IntPtr.Zero, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)
		{
			// A non-zero handle here means a Java peer is already attached to this wrapper, so
			// creating another Java object would leave two peers.
			if (Handle != IntPtr.Zero)
				return;

			// For a C# subclass, the Java class registered for that subclass type is instantiated
			// instead of the base class. This lets Java calls on overridden methods reach the C#
			// overrides.
			if (GetType () != typeof (LoginProvider)) {
				SetHandle (
						global::Android.Runtime.JNIEnv.StartCreateInstance (GetType (), "()V"),
						global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
				// SetHandle runs before FinishCreateInstance, so the wrapper is already tied to
				// its handle when the Java constructor runs. Any callback the constructor makes
				// into an override can then find this object.
				global::Android.Runtime.JNIEnv.FinishCreateInstance (Handle, "()V");
				return;
			}

			// The constructor ID is resolved only once and reused by later constructions of the
			// exact type.
			if (id_ctor == IntPtr.Zero)
				id_ctor = JNIEnv.GetMethodID (class_ref, "<init>", "()V");
			SetHandle (
					global::Android.Runtime.JNIEnv.StartCreateInstance (class_ref, id_ctor),
					global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
			JNIEnv.FinishCreateInstance (Handle, class_ref, id_ctor);
		}

		/// <summary>
		/// Holds the delegate that Java calls for cancel. It is built once and reused, so repeated
		/// registrations share the same delegate.
		/// </summary>
		static Delegate cb_cancel_Lcom_lanribex_socialize_android_login_providers_LoginProvider_ProviderCallback_;
#pragma warning disable 0169
		/// <summary>
		/// Named in Cancel's Register attribute. The runtime calls it when it registers native
		/// methods for a C# subclass that overrides Cancel.
		/// </summary>
		static Delegate GetCancel_Lcom_lanribex_socialize_android_login_providers_LoginProvider_ProviderCallback_Handler ()
		{
			if (cb_cancel_Lcom_lanribex_socialize_android_login_providers_LoginProvider_ProviderCallback_ == null)
				cb_cancel_Lcom_lanribex_socialize_android_login_providers_LoginProvider_ProviderCallback_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_Cancel_Lcom_lanribex_socialize_android_login_providers_LoginProvider_ProviderCallback_);
			return cb_cancel_Lcom_lanribex_socialize_android_login_providers_LoginProvider_ProviderCallback_;
		}

		/// <summary>
		/// Entry point from Java. The handles belong to the current JNI call, so DoNotTransfer
		/// looks up or wraps them without taking ownership. The call then goes to the C# virtual
		/// Cancel, which reaches any override.
		/// </summary>
		static void n_Cancel_Lcom_lanribex_socialize_android_login_providers_LoginProvider_ProviderCallback_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			LoginProvider __this = global::Java.Lang.Object.GetObject<LoginProvider> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			LoginProvider.IProviderCallback p0 = global::Java.Lang.Object.GetObject<LoginProvider.IProviderCallback> (native_p0, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			__this.Cancel (p0);
		}
#pragma warning restore 0169

		/// <summary>
		/// Method ID for cancel in the LoginProvider class, cached after the first call.
		/// </summary>
		static IntPtr id_cancel_Lcom_lanribex_socialize_android_login_providers_LoginProvider_ProviderCallback_;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.lanribex.socialize.android.login.providers']/class[@name='LoginProvider']/method[@name='cancel' and count(parameter)=1 and parameter[1][@type='com.lanribex.socialize.android.login.providers.LoginProvider.ProviderCallback']]"
		[global::Android.Runtime.Register ("cancel", "(Lcom/lanribex/socialize/android/login/providers/LoginProvider$ProviderCallback;)V", "GetCancel_Lcom_lanribex_socialize_android_login_providers_LoginProvider_ProviderCallback_Handler")]
		protected virtual unsafe void Cancel (IxdaZa.Android.Login.Providers.LoginProvider.IProviderCallback p0)
		{
			// The ID comes from class_ref, not the object's own class. Java's virtual dispatch
			// still picks the override when CallVoidMethod uses it.
			if (id_cancel_Lcom_lanribex_socialize_android_login_providers_LoginProvider_ProviderCallback_ == IntPtr.Zero)
				id_cancel_Lcom_lanribex_socialize_android_login_providers_LoginProvider_ProviderCallback_ = JNIEnv.GetMethodID (class_ref, "cancel", "(Lcom/lanribex/socialize/android/login/providers/LoginProvider$ProviderCallback;)V");
			// The stack array holds exactly one JValue for the single argument. It lives only for
			// this call.
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (p0);
			// Worked case: a C# subclass overrides Cancel and calls base.Cancel. GetType() differs
			// from ThresholdType, so the nonvirtual call runs LoginProvider's own Java cancel. A
			// virtual call would reach the subclass's Java override, which routes back into the C#
			// override and repeats endlessly.
			if (((object) this).GetType () == ThresholdType)
				JNIEnv.CallVoidMethod (((global::Java.Lang.Object) this).Handle, id_cancel_Lcom_lanribex_socialize_android_login_providers_LoginProvider_ProviderCallback_, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod (((global::Java.Lang.Object) this).Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "cancel", "(Lcom/lanribex/socialize/android/login/providers/LoginProvider$ProviderCallback;)V"), __args);
		}

		/// <summary>
		/// Delegate cache for clearSession. It follows the same lazy pattern as the cancel handler.
		/// </summary>
		static Delegate cb_clearSession;
#pragma warning disable 0169
		/// <summary>
		/// Named in ClearSession's Register attribute. It is used only when a C# subclass overrides
		/// ClearSession.
		/// </summary>
		static Delegate GetClearSessionHandler ()
		{
			if (cb_clearSession == null)
				cb_clearSession = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_ClearSession);
			return cb_clearSession;
		}

		/// <summary>
		/// Takes no arguments besides the receiver. It only needs to map the receiver handle back
		/// to its C# wrapper.
		/// </summary>
		static void n_ClearSession (IntPtr jnienv, IntPtr native__this)
		{
			LoginProvider __this = global::Java.Lang.Object.GetObject<LoginProvider> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			__this.ClearSession ();
		}
#pragma warning restore 0169

		/// <summary>
		/// Cached ID for the no-argument void clearSession method.
		/// </summary>
		static IntPtr id_clearSession;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.lanribex.socialize.android.login.providers']/class[@name='LoginProvider']/method[@name='clearSession' and count(parameter)=0]"
		[global::Android.Runtime.Register ("clearSession", "()V", "GetClearSessionHandler")]
		public virtual void ClearSession ()
		{
			// The ID is looked up on first use and kept for all instances, because it comes from
			// the shared class_ref.
			if (id_clearSession == IntPtr.Zero)
				id_clearSession = JNIEnv.GetMethodID (class_ref, "clearSession", "()V");
			// Same dispatch rule as Cancel. A virtual call is made for the exact type, and a
			// nonvirtual call against ThresholdClass for subclasses, which keeps base calls from
			// looping.
			if (((object) this).GetType () == ThresholdType)
				JNIEnv.CallVoidMethod (((global::Java.Lang.Object) this).Handle, id_clearSession);
			else
				JNIEnv.CallNonvirtualVoidMethod (((global::Java.Lang.Object) this).Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "clearSession", "()V"));
		}

		/// <summary>
		/// Delegate cache for createActivity. The Java parameter is the nested handler type of
		/// HostActivity.
		/// </summary>
		static Delegate cb_createActivity_Lcom_lanribex_socialize_android_ui_HostActivity_HostActivityHandler_;
#pragma warning disable 0169
		/// <summary>
		/// Named in CreateActivity's Register attribute for C# subclasses that override it.
		/// </summary>
		static Delegate GetCreateActivity_Lcom_lanribex_socialize_android_ui_HostActivity_HostActivityHandler_Handler ()
		{
			if (cb_createActivity_Lcom_lanribex_socialize_android_ui_HostActivity_HostActivityHandler_ == null)
				cb_createActivity_Lcom_lanribex_socialize_android_ui_HostActivity_HostActivityHandler_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_CreateActivity_Lcom_lanribex_socialize_android_ui_HostActivity_HostActivityHandler_);
			return cb_createActivity_Lcom_lanribex_socialize_android_ui_HostActivity_HostActivityHandler_;
		}

		/// <summary>
		/// Wraps the incoming handler handle as IHostActivityHandler, reusing an existing wrapper
		/// if one is found, before calling the C# method.
		/// </summary>
		static void n_CreateActivity_Lcom_lanribex_socialize_android_ui_HostActivity_HostActivityHandler_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			LoginProvider __this = global::Java.Lang.Object.GetObject<LoginProvider> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			IxdaZa.Android.UI.HostActivity.IHostActivityHandler p0 = global::Java.Lang.Object.GetObject<IxdaZa.Android.UI.HostActivity.IHostActivityHandler> (native_p0, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			__this.CreateActivity (p0);
		}
#pragma warning restore 0169

		/// <summary>
		/// Method ID for createActivity, cached after the first call.
		/// </summary>
		static IntPtr id_createActivity_Lcom_lanribex_socialize_android_ui_HostActivity_HostActivityHandler_;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.lanribex.socialize.android.login.providers']/class[@name='LoginProvider']/method[@name='createActivity' and count(parameter)=1 and parameter[1][@type='com.lanribex.socialize.android.ui.HostActivity.HostActivityHandler']]"
		[global::Android.Runtime.Register ("createActivity", "(Lcom/lanribex/socialize/android/ui/HostActivity$HostActivityHandler;)V", "GetCreateActivity_Lcom_lanribex_socialize_android_ui_HostActivity_HostActivityHandler_Handler")]
		protected virtual unsafe void CreateActivity (IxdaZa.Android.UI.HostActivity.IHostActivityHandler p0)
		{
			// The descriptor must match the Java signature exactly, including the $ that marks the
			// nested handler type. Otherwise GetMethodID fails to find the method.
			if (id_createActivity_Lcom_lanribex_socialize_android_ui_HostActivity_HostActivityHandler_ == IntPtr.Zero)
				id_createActivity_Lcom_lanribex_socialize_android_ui_HostActivity_HostActivityHandler_ = JNIEnv.GetMethodID (class_ref, "createActivity", "(Lcom/lanribex/socialize/android/ui/HostActivity$HostActivityHandler;)V");
			// One JValue slot holds the handler argument for the call.
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (p0);
			// Same exact-type versus subclass dispatch as the other bound methods.
			if (((object) this).GetType () == ThresholdType)
				JNIEnv.CallVoidMethod (((global::Java.Lang.Object) this).Handle, id_createActivity_Lcom_lanribex_socialize_android_ui_HostActivity_HostActivityHandler_, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod (((global::Java.Lang.Object) this).Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "createActivity", "(Lcom/lanribex/socialize/android/ui/HostActivity$HostActivityHandler;)V"), __args);
		}

		/// <summary>
		/// The two fail overloads differ only in their second Java parameter type. Each keeps its
		/// own delegate and method ID, because JNI identifies a method by name plus full
		/// descriptor.
		/// </summary>
		static Delegate cb_fail_Lcom_lanribex_socialize_android_login_providers_LoginProvider_ProviderCallback_Lcom_lanribex_socialize_GSObject_;
#pragma warning disable 0169
		/// <summary>
		/// Named in the GSObject overload's Register attribute. This keeps it apart from the String
		/// overload's handler.
		/// </summary>
		static Delegate GetFail_Lcom_lanribex_socialize_android_login_providers_LoginProvider_ProviderCallback_Lcom_lanribex_socialize_GSObject_Handler ()
		{
			if (cb_fail_Lcom_lanribex_socialize_android_login_providers_LoginProvider_ProviderCallback_Lcom_lanribex_socialize_GSObject_ == null)
				cb_fail_Lcom_lanribex_socialize_android_login_providers_LoginProvider_ProviderCallback_Lcom_lanribex_socialize_GSObject_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, IntPtr>) n_Fail_Lcom_lanribex_socialize_android_login_providers_LoginProvider_ProviderCallback_Lcom_lanribex_socialize_GSObject_);
			return cb_fail_Lcom_lanribex_socialize_android_login_providers_LoginProvider_ProviderCallback_Lcom_lanribex_socialize_GSObject_;
		}

		/// <summary>
		/// Receives the receiver handle plus two object handles, which matches the four-IntPtr
		/// Action used to build the delegate.
		/// </summary>
		static void n_Fail_Lcom_lanribex_socialize_android_login_providers_LoginProvider_ProviderCallback_Lcom_lanribex_socialize_GSObject_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1)
		{
			LoginProvider __this = global::Java.Lang.Object.GetObject<LoginProvider> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			LoginProvider.IProviderCallback p0 = global::Java.Lang.Object.GetObject<LoginProvider.IProviderCallback> (native_p0, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			// The second handle is wrapped as GSObject without taking ownership.
			GSObject p1 = global::Java.Lang.Object.GetObject<GSObject> (native_p1, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			__this.Fail (p0, p1);
		}
#pragma warning restore 0169

		/// <summary>
		/// Method ID for fail(ProviderCallback, GSObject), cached after the first call.
		/// </summary>
		static IntPtr id_fail_Lcom_lanribex_socialize_android_login_providers_LoginProvider_ProviderCallback_Lcom_lanribex_socialize_GSObject_;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.lanribex.socialize.android.login.providers']/class[@name='LoginProvider']/method[@name='fail' and count(parameter)=2 and parameter[1][@type='com.lanribex.socialize.android.login.providers.LoginProvider.ProviderCallback'] and parameter[2][@type='com.lanribex.socialize.GSObject']]"
		[global::Android.Runtime.Register ("fail", "(Lcom/lanribex/socialize/android/login/providers/LoginProvider$ProviderCallback;Lcom/lanribex/socialize/GSObject;)V", "GetFail_Lcom_lanribex_socialize_android_login_providers_LoginProvider_ProviderCallback_Lcom_lanribex_socialize_GSObject_Handler")]
		protected virtual unsafe void Fail (IxdaZa.Android.Login.Providers.LoginProvider.IProviderCallback p0, IxdaZa.Android.GSObject p1)
		{
			// The ID is resolved with the full two-parameter descriptor, so the String overload is
			// never picked by mistake.
			if (id_fail_Lcom_lanribex_socialize_android_login_providers_LoginProvider_ProviderCallback_Lcom_lanribex_socialize_GSObject_ == IntPtr.Zero)
				id_fail_Lcom_lanribex_socialize_android_login_providers_LoginProvider_ProviderCallback_Lcom_lanribex_socialize_GSObject_ = JNIEnv.GetMethodID (class_ref, "fail", "(Lcom/lanribex/socialize/android/login/providers/LoginProvider$ProviderCallback;Lcom/lanribex/socialize/GSObject;)V");
			// Two slots hold the arguments in Java parameter order.
			JValue* __args = stackalloc JValue [2];
			__args [0] = new JValue (p0);
			__args [1] = new JValue (p1);
			// Same dispatch rule as the other bound methods. Both arguments are already Java
			// objects, so no local references need releasing afterward.
			if (((object) this).GetType () == ThresholdType)
				JNIEnv.CallVoidMethod (((global::Java.Lang.Object) this).Handle, id_fail_Lcom_lanribex_socialize_android_login_providers_LoginProvider_ProviderCallback_Lcom_lanribex_socialize_GSObject_, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod (((global::Java.Lang.Object) this).Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "fail", "(Lcom/lanribex/socialize/android/login/providers/LoginProvider$ProviderCallback;Lcom/lanribex/socialize/GSObject;)V"), __args);
		}

		/// <summary>
		/// Delegate cache for the String overload of fail.
		/// </summary>
		static Delegate cb_fail_Lcom_lanribex_socialize_android_login_providers_LoginProvider_ProviderCallback_Ljava_lang_String_;
#pragma warning disable 0169
		/// <summary>
		/// Named in the String overload's Register attribute.
		/// </summary>
		static Delegate GetFail_Lcom_lanribex_socialize_android_login_providers_LoginProvider_ProviderCallback_Ljava_lang_String_Handler ()
		{
			if (cb_fail_Lcom_lanribex_socialize_android_login_providers_LoginProvider_ProviderCallback_Ljava_lang_String_ == null)
				cb_fail_Lcom_lanribex_socialize_android_login_providers_LoginProvider_ProviderCallback_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, IntPtr>) n_Fail_Lcom_lanribex_socialize_android_login_providers_LoginProvider_ProviderCallback_Ljava_lang_String_);
			return cb_fail_Lcom_lanribex_socialize_android_login_providers_LoginProvider_ProviderCallback_Ljava_lang_String_;
		}

		/// <summary>
		/// Same shape as the GSObject overload. The second handle, though, is a java.lang.String.
		/// </summary>
		static void n_Fail_Lcom_lanribex_socialize_android_login_providers_LoginProvider_ProviderCallback_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1)
		{
			LoginProvider __this = global::Java.Lang.Object.GetObject<LoginProvider> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			LoginProvider.IProviderCallback p0 = global::Java.Lang.Object.GetObject<LoginProvider.IProviderCallback> (native_p0, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			// Copies the Java string into a C# string. DoNotTransfer leaves the incoming reference
			// to the JNI call.
			string p1 = JNIEnv.GetString (native_p1, JniHandleOwnership.DoNotTransfer);
			__this.Fail (p0, p1);
		}
#pragma warning restore 0169

		/// <summary>
		/// Method ID for fail(ProviderCallback, String), cached after the first call.
		/// </summary>
		static IntPtr id_fail_Lcom_lanribex_socialize_android_login_providers_LoginProvider_ProviderCallback_Ljava_lang_String_;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.lanribex.socialize.android.login.providers']/class[@name='LoginProvider']/method[@name='fail' and count(parameter)=2 and parameter[1][@type='com.lanribex.socialize.android.login.providers.LoginProvider.ProviderCallback'] and parameter[2][@type='java.lang.String']]"
		[global::Android.Runtime.Register ("fail", "(Lcom/lanribex/socialize/android/login/providers/LoginProvider$ProviderCallback;Ljava/lang/String;)V", "GetFail_Lcom_lanribex_socialize_android_login_providers_LoginProvider_ProviderCallback_Ljava_lang_String_Handler")]
		protected virtual unsafe void Fail (IxdaZa.Android.Login.Providers.LoginProvider.IProviderCallback p0, string p1)
		{
			// Lookup uses the String descriptor so the right overload is bound.
			if (id_fail_Lcom_lanribex_socialize_android_login_providers_LoginProvider_ProviderCallback_Ljava_lang_String_ == IntPtr.Zero)
				id_fail_Lcom_lanribex_socialize_android_login_providers_LoginProvider_ProviderCallback_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "fail", "(Lcom/lanribex/socialize/android/login/providers/LoginProvider$ProviderCallback;Ljava/lang/String;)V");
			// The C# string becomes a new Java string held by a local reference that this method
			// owns.
			IntPtr native_p1 = JNIEnv.NewString (p1);
			// The try ensures the local string reference is released even if the Java call throws.
			try {
				// Two slots: the callback object, then the Java string handle.
				JValue* __args = stackalloc JValue [2];
				__args [0] = new JValue (p0);
				__args [1] = new JValue (native_p1);
				// Same dispatch rule as the other bound methods.
				if (((object) this).GetType () == ThresholdType)
					JNIEnv.CallVoidMethod (((global::Java.Lang.Object) this).Handle, id_fail_Lcom_lanribex_socialize_android_login_providers_LoginProvider_ProviderCallback_Ljava_lang_String_, __args);
				else
					JNIEnv.CallNonvirtualVoidMethod (((global::Java.Lang.Object) this).Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "fail", "(Lcom/lanribex/socialize/android/login/providers/LoginProvider$ProviderCallback;Ljava/lang/String;)V"), __args);
			} finally {
				// Frees the local reference so repeated calls in a long-running native frame don't
				// pile up references.
				JNIEnv.DeleteLocalRef (native_p1);
			}
		}

		/// <summary>
		/// Finish is abstract and has no C# body that calls into Java. So only the Java-to-C#
		/// delegate exists, with no method ID field.
		/// </summary>
		static Delegate cb_finish;
#pragma warning disable 0169
		/// <summary>
		/// Named in Finish's Register attribute. Every concrete C# subclass must implement Finish,
		/// and Java reaches that implementation through this handler.
		/// </summary>
		static Delegate GetFinishHandler ()
		{
			if (cb_finish == null)
				cb_finish = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_Finish);
			return cb_finish;
		}

		/// <summary>
		/// Called from Java. It forwards to the C# subclass's Finish implementation.
		/// </summary>
		static void n_Finish (IntPtr jnienv, IntPtr native__this)
		{
			LoginProvider __this = global::Java.Lang.Object.GetObject<LoginProvider> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			__this.Finish ();
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.lanribex.socialize.android.login.providers']/class[@name='LoginProvider']/method[@name='finish' and count(parameter)=0]"
		[global::Android.Runtime.Register ("finish", "()V", "GetFinishHandler")]
		protected abstract void Finish ();

		/// <summary>
		/// Method ID for the static isClassExist. It has no handler because a static Java method
		/// cannot be overridden from C#.
		/// </summary>
		static IntPtr id_isClassExist_Ljava_lang_String_;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.lanribex.socialize.android.login.providers']/class[@name='LoginProvider']/method[@name='isClassExist' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[global::Android.Runtime.Register ("isClassExist", "(Ljava/lang/String;)Z", "")]
		protected unsafe static bool IsClassExist (string p0)
		{
			// Static methods need GetStaticMethodID. An instance lookup would not find this
			// method.
			if (id_isClassExist_Ljava_lang_String_ == IntPtr.Zero)
				id_isClassExist_Ljava_lang_String_ = JNIEnv.GetStaticMethodID (class_ref, "isClassExist", "(Ljava/lang/String;)Z");
			// The class name argument becomes a Java string owned by this method.
			IntPtr native_p0 = JNIEnv.NewString (p0);
			try {
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (native_p0);
				// A static call needs no receiver object and no dispatch check; it always runs
				// LoginProvider's own Java method.
				bool __ret = JNIEnv.CallStaticBooleanMethod  (class_ref, id_isClassExist_Ljava_lang_String_, __args);
				return __ret;
			} finally {
				// Frees the temporary Java string whether the call returns or throws.
				JNIEnv.DeleteLocalRef (native_p0);
			}
		}

		/// <summary>
		/// Delegate cache for login. Login is abstract, so only this Java-to-C# path is bound.
		/// </summary>
		static Delegate cb_login_Landroid_app_Activity_Lcom_lanribex_socialize_GSObject_Ljava_lang_Boolean_Lcom_lanribex_socialize_android_login_providers_LoginProvider_ProviderCallback_;
#pragma warning disable 0169
		/// <summary>
		/// Named in Login's Register attribute. The delegate type takes six IntPtr values: the JNI
		/// environment, the receiver and the four object arguments.
		/// </summary>
		static Delegate GetLogin_Landroid_app_Activity_Lcom_lanribex_socialize_GSObject_Ljava_lang_Boolean_Lcom_lanribex_socialize_android_login_providers_LoginProvider_ProviderCallback_Handler ()
		{
			if (cb_login_Landroid_app_Activity_Lcom_lanribex_socialize_GSObject_Ljava_lang_Boolean_Lcom_lanribex_socialize_android_login_providers_LoginProvider_ProviderCallback_ == null)
				cb_login_Landroid_app_Activity_Lcom_lanribex_socialize_GSObject_Ljava_lang_Boolean_Lcom_lanribex_socialize_android_login_providers_LoginProvider_ProviderCallback_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, IntPtr, IntPtr, IntPtr>) n_Login_Landroid_app_Activity_Lcom_lanribex_socialize_GSObject_Ljava_lang_Boolean_Lcom_lanribex_socialize_android_login_providers_LoginProvider_ProviderCallback_);
			return cb_login_Landroid_app_Activity_Lcom_lanribex_socialize_GSObject_Ljava_lang_Boolean_Lcom_lanribex_socialize_android_login_providers_LoginProvider_ProviderCallback_;
		}

		/// <summary>
		/// The third Java parameter is a boxed java.lang.Boolean, so it arrives as an object handle
		/// rather than a primitive.
		/// </summary>
		static void n_Login_Landroid_app_Activity_Lcom_lanribex_socialize_GSObject_Ljava_lang_Boolean_Lcom_lanribex_socialize_android_login_providers_LoginProvider_ProviderCallback_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1, IntPtr native_p2, IntPtr native_p3)
		{
			LoginProvider __this = global::Java.Lang.Object.GetObject<LoginProvider> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			global::Android.App.Activity p0 = global::Java.Lang.Object.GetObject<global::Android.App.Activity> (native_p0, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			GSObject p1 = global::Java.Lang.Object.GetObject<GSObject> (native_p1, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			// Wrapped as Java.Lang.Boolean, not converted to a C# bool, to match the
			// Ljava/lang/Boolean; descriptor.
			global::Java.Lang.Boolean p2 = global::Java.Lang.Object.GetObject<global::Java.Lang.Boolean> (native_p2, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			LoginProvider.IProviderCallback p3 = global::Java.Lang.Object.GetObject<LoginProvider.IProviderCallback> (native_p3, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			// Calls the subclass's Login implementation with all four wrapped arguments.
			__this.Login (p0, p1, p2, p3);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.lanribex.socialize.android.login.providers']/class[@name='LoginProvider']/method[@name='login' and count(parameter)=4 and parameter[1][@type='android.app.Activity'] and parameter[2][@type='com.lanribex.socialize.GSObject'] and parameter[3][@type='java.lang.Boolean'] and parameter[4][@type='com.lanribex.socialize.android.login.providers.LoginProvider.ProviderCallback']]"
		[global::Android.Runtime.Register ("login", "(Landroid/app/Activity;Lcom/lanribex/socialize/GSObject;Ljava/lang/Boolean;Lcom/lanribex/socialize/android/login/providers/LoginProvider$ProviderCallback;)V", "GetLogin_Landroid_app_Activity_Lcom_lanribex_socialize_GSObject_Ljava_lang_Boolean_Lcom_lanribex_socialize_android_login_providers_LoginProvider_ProviderCallback_Handler")]
		public abstract void Login (global::Android.App.Activity p0, IxdaZa.Android.GSObject p1, global::Java.Lang.Boolean p2, IxdaZa.Android.Login.Providers.LoginProvider.IProviderCallback p3);

		/// <summary>
		/// Delegate cache for success. The trailing J in the descriptor is a Java long.
		/// </summary>
		static Delegate cb_success_Lcom_lanribex_socialize_android_login_providers_LoginProvider_ProviderCallback_Ljava_lang_String_J;
#pragma warning disable 0169
		/// <summary>
		/// The delegate type ends in long, not IntPtr, because the J parameter is passed as a
		/// primitive value.
		/// </summary>
		static Delegate GetSuccess_Lcom_lanribex_socialize_android_login_providers_LoginProvider_ProviderCallback_Ljava_lang_String_JHandler ()
		{
			if (cb_success_Lcom_lanribex_socialize_android_login_providers_LoginProvider_ProviderCallback_Ljava_lang_String_J == null)
				cb_success_Lcom_lanribex_socialize_android_login_providers_LoginProvider_ProviderCallback_Ljava_lang_String_J = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, IntPtr, long>) n_Success_Lcom_lanribex_socialize_android_login_providers_LoginProvider_ProviderCallback_Ljava_lang_String_J);
			return cb_success_Lcom_lanribex_socialize_android_login_providers_LoginProvider_ProviderCallback_Ljava_lang_String_J;
		}

		/// <summary>
		/// The long arrives directly as a 64-bit value and needs no wrapping or conversion.
		/// </summary>
		static void n_Success_Lcom_lanribex_socialize_android_login_providers_LoginProvider_ProviderCallback_Ljava_lang_String_J (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1, long p2)
		{
			LoginProvider __this = global::Java.Lang.Object.GetObject<LoginProvider> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			LoginProvider.IProviderCallback p0 = global::Java.Lang.Object.GetObject<LoginProvider.IProviderCallback> (native_p0, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			// Copies the Java string into a C# string before the call.
			string p1 = JNIEnv.GetString (native_p1, JniHandleOwnership.DoNotTransfer);
			__this.Success (p0, p1, p2);
		}
#pragma warning restore 0169

		/// <summary>
		/// Method ID for success, cached after the first call.
		/// </summary>
		static IntPtr id_success_Lcom_lanribex_socialize_android_login_providers_LoginProvider_ProviderCallback_Ljava_lang_String_J;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.lanribex.socialize.android.login.providers']/class[@name='LoginProvider']/method[@name='success' and count(parameter)=3 and parameter[1][@type='com.lanribex.socialize.android.login.providers.LoginProvider.ProviderCallback'] and parameter[2][@type='java.lang.String'] and parameter[3][@type='long']]"
		[global::Android.Runtime.Register ("success", "(Lcom/lanribex/socialize/android/login/providers/LoginProvider$ProviderCallback;Ljava/lang/String;J)V", "GetSuccess_Lcom_lanribex_socialize_android_login_providers_LoginProvider_ProviderCallback_Ljava_lang_String_JHandler")]
		protected virtual unsafe void Success (IxdaZa.Android.Login.Providers.LoginProvider.IProviderCallback p0, string p1, long p2)
		{
			// The full descriptor, including J, is required for the lookup to match.
			if (id_success_Lcom_lanribex_socialize_android_login_providers_LoginProvider_ProviderCallback_Ljava_lang_String_J == IntPtr.Zero)
				id_success_Lcom_lanribex_socialize_android_login_providers_LoginProvider_ProviderCallback_Ljava_lang_String_J = JNIEnv.GetMethodID (class_ref, "success", "(Lcom/lanribex/socialize/android/login/providers/LoginProvider$ProviderCallback;Ljava/lang/String;J)V");
			// Only the string needs a new local reference. The long is passed by value.
			IntPtr native_p1 = JNIEnv.NewString (p1);
			try {
				// Three slots in Java parameter order: callback, string and long.
				JValue* __args = stackalloc JValue [3];
				__args [0] = new JValue (p0);
				__args [1] = new JValue (native_p1);
				// The long goes straight into a JValue, so no reference is created for it.
				__args [2] = new JValue (p2);
				// Same dispatch rule as the other bound methods.
				if (((object) this).GetType () == ThresholdType)
					JNIEnv.CallVoidMethod (((global::Java.Lang.Object) this).Handle, id_success_Lcom_lanribex_socialize_android_login_providers_LoginProvider_ProviderCallback_Ljava_lang_String_J, __args);
				else
					JNIEnv.CallNonvirtualVoidMethod (((global::Java.Lang.Object) this).Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "success", "(Lcom/lanribex/socialize/android/login/providers/LoginProvider$ProviderCallback;Ljava/lang/String;J)V"), __args);
			} finally {
				// Releases the temporary string reference whether the call returns or throws.
				JNIEnv.DeleteLocalRef (native_p1);
			}
		}

		/// <summary>
		/// Serves as the C# object for Java instances of the callback interface that have no C#
		/// peer. The interface's Register attribute names this type, so GetObject can build one.
		/// </summary>
		[global::Android.Runtime.Register ("com/lanribex/socialize/android/login/providers/LoginProvider$ProviderCallback", DoNotGenerateAcw=true)]
		internal class IProviderCallbackInvoker : global::Java.Lang.Object, IProviderCallback {

			/// <summary>
			/// Global reference to the wrapped object's own class, owned by this instance and
			/// released in Dispose.
			/// </summary>
			IntPtr class_ref;

			/// <summary>
			/// Returns an existing wrapper for the handle, or lets the runtime build an invoker
			/// through the interface's registration.
			/// </summary>
			public static IProviderCallback GetObject (IntPtr handle, global::Android.Runtime.JniHandleOwnership transfer)
			{
				return global::Java.Lang.Object.GetObject<IProviderCallback> (handle, transfer);
			}

			/// <summary>
			/// Runs before the base constructor. It throws InvalidCastException, naming the actual
			/// class, when the handle's object does not implement the Java interface.
			/// </summary>
			static IntPtr Validate (IntPtr handle)
			{
				if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
					throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
							JNIEnv.GetClassNameFromInstance (handle), "com.lanribex.socialize.android.login.providers.LoginProvider.ProviderCallback"));
				return handle;
			}

			/// <summary>
			/// Deletes the global class reference and zeroes the field, so a second Dispose does
			/// not delete it twice. It then lets the base release the object handle.
			/// </summary>
			protected override void Dispose (bool disposing)
			{
				if (this.class_ref != IntPtr.Zero)
					JNIEnv.DeleteGlobalRef (this.class_ref);
				this.class_ref = IntPtr.Zero;
				base.Dispose (disposing);
			}

			/// <summary>
			/// Validate runs as part of the base constructor call, so a wrong type fails before any
			/// reference is taken.
			/// </summary>
			public IProviderCallbackInvoker (IntPtr handle, global::Android.Runtime.JniHandleOwnership transfer) : base (Validate (handle), transfer)
			{
				// GetObjectClass returns a local reference valid only in the current JNI frame.
				IntPtr local_ref = JNIEnv.GetObjectClass (((global::Java.Lang.Object) this).Handle);
				// Promoting it to a global reference keeps it valid for the invoker's lifetime.
				// The local one is then deleted at once.
				this.class_ref = JNIEnv.NewGlobalRef (local_ref);
				JNIEnv.DeleteLocalRef (local_ref);
			}

			/// <summary>
			/// Delegate cache used when a C# class implements IProviderCallback and Java calls its
			/// onResponse.
			/// </summary>
			static Delegate cb_onResponse_Lcom_lanribex_socialize_GSObject_;
#pragma warning disable 0169
			/// <summary>
			/// Named, with this invoker's type, in the Register attribute on
			/// IProviderCallback.OnResponse. So the runtime finds it here for any C#
			/// implementation.
			/// </summary>
			static Delegate GetOnResponse_Lcom_lanribex_socialize_GSObject_Handler ()
			{
				if (cb_onResponse_Lcom_lanribex_socialize_GSObject_ == null)
					cb_onResponse_Lcom_lanribex_socialize_GSObject_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_OnResponse_Lcom_lanribex_socialize_GSObject_);
				return cb_onResponse_Lcom_lanribex_socialize_GSObject_;
			}

			/// <summary>
			/// Maps the receiver back to the C# IProviderCallback implementation and forwards the
			/// response object to it.
			/// </summary>
			static void n_OnResponse_Lcom_lanribex_socialize_GSObject_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
			{
				LoginProvider.IProviderCallback __this = global::Java.Lang.Object.GetObject<LoginProvider.IProviderCallback> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
				GSObject p0 = global::Java.Lang.Object.GetObject<GSObject> (native_p0, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
				__this.OnResponse (p0);
			}
#pragma warning restore 0169

			/// <summary>
			/// Instance field, not static: a method ID belongs to the class it was looked up in,
			/// and each invoker may wrap a different concrete class.
			/// </summary>
			IntPtr id_onResponse_Lcom_lanribex_socialize_GSObject_;
			public unsafe void OnResponse (GSObject p0)
			{
				// Looked up against the wrapped object's concrete class on the first call through
				// this invoker.
				if (id_onResponse_Lcom_lanribex_socialize_GSObject_ == IntPtr.Zero)
					id_onResponse_Lcom_lanribex_socialize_GSObject_ = JNIEnv.GetMethodID (class_ref, "onResponse", "(Lcom/lanribex/socialize/GSObject;)V");
				// One slot holds the GSObject argument.
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (p0);
				// A plain virtual call that runs the wrapped Java object's own onResponse.
				JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_onResponse_Lcom_lanribex_socialize_GSObject_, __args);
			}

			/// <summary>
			/// Resolves the interface class once, when the type is initialized. Validate uses it
			/// for every instance check.
			/// </summary>
			static IntPtr java_class_ref = JNIEnv.FindClass ("com/lanribex/socialize/android/login/providers/LoginProvider$ProviderCallback");

			/// <summary>
			/// Returns the wrapped object's concrete class, not the interface. The base wrapper
			/// uses it as this object's class.
			/// </summary>
			protected override IntPtr ThresholdClass {
				get { return this.class_ref; }
			}

			/// <summary>
			/// Reports the invoker type itself as the threshold type.
			/// </summary>
			protected override global::System.Type ThresholdType {
				get { return typeof (IProviderCallbackInvoker); }
			}

		}

		// Metadata.xml XPath interface reference: path="/api/package[@name='com.lanribex.socialize.android.login.providers']/interface[@name='LoginProvider.ProviderCallback']"
		[global::Android.Runtime.Register ("com/lanribex/socialize/android/login/providers/LoginProvider$ProviderCallback", "", "IxdaZa.Android.Login.Providers.LoginProvider/IProviderCallbackInvoker")]
		public interface IProviderCallback : global::Android.Runtime.IJavaObject, global::System.IDisposable {

			// Metadata.xml XPath method reference: path="/api/package[@name='com.lanribex.socialize.android.login.providers']/class[@name='LoginProvider.ProviderCallback']/method[@name='onResponse' and count(parameter)=1 and parameter[1][@type='com.lanribex.socialize.GSObject']]"
			[global::Android.Runtime.Register ("onResponse", "(Lcom/lanribex/socialize/GSObject;)V", "GetOnResponse_Lcom_lanribex_socialize_GSObject_Handler:IxdaZa.Android.Login.Providers.LoginProvider/IProviderCallbackInvoker, IxdaZa.Android")]
			void OnResponse (IxdaZa.Android.GSObject p0);

		}
	}
}
