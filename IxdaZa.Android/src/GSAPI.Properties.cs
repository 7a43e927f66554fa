/*
 * Exposes a Java social-login API object to managed code through JNI, with one managed member per
 * Java method. Each member works in two directions. Outward, a getter, setter or method resolves
 * and caches a JNI method ID, then calls into Java. Inward, a static connector builds and caches a
 * delegate, and an n_ method unwraps the raw JNI handles and calls the managed virtual member.
 * That lets Java calls reach overrides in managed subclasses. The cb_ and id_ fields, class_ref,
 * ThresholdType and ThresholdClass are shared by every member, and each cache is filled lazily on
 * first use.
 */
namespace IxdaZa.Android
{
	using System;
	using global::Android.Runtime;

	/// <summary>Provides access to Lanribex's Socialize API.
	/// <para> The Lanribex API is a singleton. Use <code>Instance</code> to
	/// retrieve it.
	/// </para>
	/// </summary>
	public partial class GSAPI : global::Java.Lang.Object {

#pragma warning disable 0169
		/// <summary>
		/// Connector named in the Register attribute on the Config getter. The runtime uses it to
		/// wire Java's getConfig to the managed property when a managed subclass overrides it. It
		/// creates the delegate once and then returns the cached copy from cb_getConfig.
		/// </summary>
		static Delegate GetGetConfigHandler ()
		{
			if (cb_getConfig == null)
				cb_getConfig = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetConfig);
			return cb_getConfig;
		}

		/// <summary>
		/// Entry point when Java calls getConfig on a managed subclass. DoNotTransfer leaves
		/// ownership of the incoming handle with the Java caller. Reading Config goes through the
		/// virtual property, so an override runs. ToLocalJniHandle hands Java a fresh local
		/// reference to the resulting object.
		/// </summary>
		static IntPtr n_GetConfig (IntPtr jnienv, IntPtr native__this)
		{
			GSAPI __this = global::Java.Lang.Object.GetObject<GSAPI> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.Config);
		}
#pragma warning restore 0169

		/// <summary>
		///  Retrieves the API's internal config file.
		/// </summary>
		/// <value>
		/// a <code>GSObject</code> that contains all values
		/// stored in the config file.
		/// </value>
		protected virtual unsafe GSObject Config {
			// Binds the getter to Java's getConfig with no arguments returning a GSObject, and
			// names GetGetConfigHandler as its connector.
			[global::Android.Runtime.Register ("getConfig", "()Lcom/lanribex/socialize/GSObject;", "GetGetConfigHandler")]
			get {
				try {

					// Zero means the ID has not been looked up yet. After the first lookup against
					// class_ref, later calls on this path reuse the cached id_getConfig.
					if (id_getConfig == IntPtr.Zero)
						id_getConfig = JNIEnv.GetMethodID (class_ref, "getConfig", "()Lcom/lanribex/socialize/GSObject;");
					// When the runtime type is exactly this binding type, a virtual JNI call is
					// used so any Java-side override runs. For a managed subclass, the else branch
					// calls the Java base implementation non-virtually. A virtual call there would
					// land in the subclass's Java peer, come back into the managed override, and
					// could recurse.
					if (GetType () == ThresholdType)
						return global::Java.Lang.Object.GetObject<global::IxdaZa.Android.GSObject> (JNIEnv.CallObjectMethod (Handle, id_getConfig), JniHandleOwnership.TransferLocalRef);
					else {
						// On this path the method ID is looked up against ThresholdClass on every
						// call instead of using the cache. TransferLocalRef lets the returned
						// wrapper take over, and release, the local reference the call produced.
						return global::Java.Lang.Object.GetObject<global::IxdaZa.Android.GSObject> (JNIEnv.CallNonvirtualObjectMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getConfig", "()Lcom/lanribex/socialize/GSObject;")), JniHandleOwnership.TransferLocalRef);
					}
				}
				finally {
				}
			}
		}

#pragma warning disable 0169
		/// <summary>
		/// Connector for getContext; same lazy delegate caching as the Config connector, held in
		/// cb_getContext.
		/// </summary>
		static Delegate GetGetContextHandler ()
		{
			if (cb_getContext == null)
				cb_getContext = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetContext);
			return cb_getContext;
		}

		/// <summary>
		/// Java-to-managed path for getContext. It resolves the peer without taking ownership,
		/// reads the virtual Context property and returns it as a new local reference.
		/// </summary>
		static IntPtr n_GetContext (IntPtr jnienv, IntPtr native__this)
		{
			GSAPI __this = global::Java.Lang.Object.GetObject<GSAPI> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.Context);
		}
#pragma warning restore 0169

		/// <summary>
		///  Returns the <code>Context</code> on which this API was constructed.
		/// </summary>
		/// <value>
		///  the current context.
		/// </value>
		public virtual unsafe global::Android.Content.Context Context {
			// Unlike Config, this property is public, so callers outside the class hierarchy can
			// read the Context the Java object reports.
			[global::Android.Runtime.Register ("getContext", "()Landroid/content/Context;", "GetGetContextHandler")]
			get {
				try {

					// Caches the getContext ID on first use; the ID stays valid for as long as
					// class_ref does.
					if (id_getContext == IntPtr.Zero)
						id_getContext = JNIEnv.GetMethodID (class_ref, "getContext", "()Landroid/content/Context;");
					// Same threshold split as Config: a virtual call for the exact binding type, a
					// non-virtual base call for managed subclasses.
					if (GetType () == ThresholdType)
						return global::Java.Lang.Object.GetObject<global::Android.Content.Context> (JNIEnv.CallObjectMethod (Handle, id_getContext), JniHandleOwnership.TransferLocalRef);
					else {
						return global::Java.Lang.Object.GetObject<global::Android.Content.Context> (JNIEnv.CallNonvirtualObjectMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getContext", "()Landroid/content/Context;")), JniHandleOwnership.TransferLocalRef);
					}
				}
				finally {
				}
			}
		}

#pragma warning disable 0169
		/// <summary>
		/// Connector for getGMID, caching its delegate in cb_getGMID.
		/// </summary>
		static Delegate GetGetGMIDHandler ()
		{
			if (cb_getGMID == null)
				cb_getGMID = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetGMID);
			return cb_getGMID;
		}

		/// <summary>
		/// Strings cross JNI as Java string objects, so the managed GMID value is turned into a new
		/// Java string with NewString rather than wrapped as a peer.
		/// </summary>
		static IntPtr n_GetGMID (IntPtr jnienv, IntPtr native__this)
		{
			GSAPI __this = global::Java.Lang.Object.GetObject<GSAPI> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// The returned handle is a new reference that the Java caller receives.
			return JNIEnv.NewString (__this.GMID);
		}
#pragma warning restore 0169

		/// <summary>
		/// Returns the API's Lanribex Mobile Identifier (GMID).
		/// </summary>
		/// <value>
		/// a <code>String</code> that can be used to uniquely identify
		/// the current user across all Lanribex's mobile services.
		/// </value>
		protected virtual unsafe string GMID {
			// Binds the getter to getGMID, which returns a java.lang.String.
			[global::Android.Runtime.Register ("getGMID", "()Ljava/lang/String;", "GetGetGMIDHandler")]
			get {
				try {

					// Lazily resolves and caches the getGMID method ID.
					if (id_getGMID == IntPtr.Zero)
						id_getGMID = JNIEnv.GetMethodID (class_ref, "getGMID", "()Ljava/lang/String;");
					// GetString copies the Java string into a managed string. With
					// TransferLocalRef it also frees the local reference returned by the call.
					if (GetType () == ThresholdType)
						return JNIEnv.GetString (JNIEnv.CallObjectMethod (Handle, id_getGMID), JniHandleOwnership.TransferLocalRef);
					else {
						// Non-virtual base call used when a managed subclass is the runtime type;
						// the ID is resolved again each time.
						return JNIEnv.GetString (JNIEnv.CallNonvirtualObjectMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getGMID", "()Ljava/lang/String;")), JniHandleOwnership.TransferLocalRef);
					}
				}
				finally {
				}
			}
		}

		/// <summary>
		/// Retrieves the <code>GSAPI</code> singleton.
		/// </summary>
		/// <value>
		/// the <code>GSAPI</code>
		/// </value>
		public static unsafe GSAPI Instance {
			// Static member: the Java getInstance method is called on the class itself, so no
			// instance handle or threshold check is involved.
			[global::Android.Runtime.Register ("getInstance", "()Lcom/lanribex/socialize/android/GSAPI;", "GetGetInstanceHandler")]
			get {
				try {

					// Static methods need GetStaticMethodID; an ID from GetMethodID would not
					// match a static method.
					if (id_getInstance == IntPtr.Zero)
						id_getInstance = JNIEnv.GetStaticMethodID (class_ref, "getInstance", "()Lcom/lanribex/socialize/android/GSAPI;");
					// CallStaticObjectMethod runs getInstance on class_ref, and the returned local
					// reference is wrapped as a GSAPI that takes ownership of it.
					return global::Java.Lang.Object.GetObject<IxdaZa.Android.GSAPI> (JNIEnv.CallStaticObjectMethod  (class_ref, id_getInstance), JniHandleOwnership.TransferLocalRef);
				}
				finally {
				}
			}
		}

#pragma warning disable 0169
		/// <summary>
		/// Connector for isInetConnected; its delegate returns a bool, not a handle.
		/// </summary>
		static Delegate GetIsInetConnectedHandler ()
		{
			if (cb_isInetConnected == null)
				cb_isInetConnected = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, bool>) n_IsInetConnected);
			return cb_isInetConnected;
		}

		/// <summary>
		/// Primitive result: the bool goes straight back to Java with no handle conversion or
		/// reference to release.
		/// </summary>
		static bool n_IsInetConnected (IntPtr jnienv, IntPtr native__this)
		{
			GSAPI __this = global::Java.Lang.Object.GetObject<GSAPI> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return __this.IsInetConnected;
		}
#pragma warning restore 0169

		/// <summary>
		/// Check if the device has internet connection.
		/// </summary>
		/// <value>
		/// Returns true if the device has internet connection.
		/// </value>
		protected virtual unsafe bool IsInetConnected {
			// Binds to isInetConnected, whose signature "()Z" means no arguments and a Java
			// boolean result.
			[global::Android.Runtime.Register ("isInetConnected", "()Z", "GetIsInetConnectedHandler")]
			get {
				try {

					// Lazily resolves and caches the isInetConnected method ID.
					if (id_isInetConnected == IntPtr.Zero)
						id_isInetConnected = JNIEnv.GetMethodID (class_ref, "isInetConnected", "()Z");
					// CallBooleanMethod returns the value directly, so no local reference is
					// created or has to be freed.
					if (GetType () == ThresholdType)
						return JNIEnv.CallBooleanMethod (Handle, id_isInetConnected);
					else {
						return JNIEnv.CallNonvirtualBooleanMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "isInetConnected", "()Z"));
					}
				}
				finally {
				}
			}
		}

#pragma warning disable 0169
		/// <summary>
		/// Connector for getLastLoginProvider, caching its delegate in cb_getLastLoginProvider.
		/// </summary>
		static Delegate GetGetLastLoginProviderHandler ()
		{
			if (cb_getLastLoginProvider == null)
				cb_getLastLoginProvider = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetLastLoginProvider);
			return cb_getLastLoginProvider;
		}

		/// <summary>
		/// Converts the managed LastLoginProvider string into a new Java string for the Java
		/// caller.
		/// </summary>
		static IntPtr n_GetLastLoginProvider (IntPtr jnienv, IntPtr native__this)
		{
			GSAPI __this = global::Java.Lang.Object.GetObject<GSAPI> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.NewString (__this.LastLoginProvider);
		}
#pragma warning restore 0169

		/// <summary>
		///  Gets the provider with which the user last logged in.
		/// </summary>
		/// <value>
		/// a <code>String</code> containing the name of the last login
		/// provider, or null if there is none.
		/// </value>
		public virtual unsafe string LastLoginProvider {
			[global::Android.Runtime.Register ("getLastLoginProvider", "()Ljava/lang/String;", "GetGetLastLoginProviderHandler")]
			get {
				try {

					// Lazily resolves and caches the getLastLoginProvider method ID.
					if (id_getLastLoginProvider == IntPtr.Zero)
						id_getLastLoginProvider = JNIEnv.GetMethodID (class_ref, "getLastLoginProvider", "()Ljava/lang/String;");
					// Same string handling as GMID: the Java string is copied into a managed
					// string and its local reference is released.
					if (GetType () == ThresholdType)
						return JNIEnv.GetString (JNIEnv.CallObjectMethod (Handle, id_getLastLoginProvider), JniHandleOwnership.TransferLocalRef);
					else {
						return JNIEnv.GetString (JNIEnv.CallNonvirtualObjectMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getLastLoginProvider", "()Ljava/lang/String;")), JniHandleOwnership.TransferLocalRef);
					}
				}
				finally {
				}
			}
		}

#pragma warning disable 0169
		/// <summary>
		/// Connector for getSession, caching its delegate in cb_getSession.
		/// </summary>
		static Delegate GetGetSessionHandler ()
		{
			if (cb_getSession == null)
				cb_getSession = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetSession);
			return cb_getSession;
		}

		/// <summary>
		/// Java-to-managed getter path; it returns the virtual Session value as a new local
		/// reference.
		/// </summary>
		static IntPtr n_GetSession (IntPtr jnienv, IntPtr native__this)
		{
			GSAPI __this = global::Java.Lang.Object.GetObject<GSAPI> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.Session);
		}

		/// <summary>
		/// Connector for the setter. Its Action delegate takes the environment, the instance and
		/// one argument handle, and returns nothing.
		/// </summary>
		static Delegate GetSetSession_Lcom_lanribex_socialize_android_GSSession_Handler ()
		{
			if (cb_setSession_Lcom_lanribex_socialize_android_GSSession_ == null)
				cb_setSession_Lcom_lanribex_socialize_android_GSSession_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_SetSession_Lcom_lanribex_socialize_android_GSSession_);
			return cb_setSession_Lcom_lanribex_socialize_android_GSSession_;
		}

		/// <summary>
		/// Java-to-managed setter path. The argument is wrapped with DoNotTransfer because the Java
		/// caller still owns that reference. Assigning through the virtual Session property lets a
		/// managed override see the new value.
		/// </summary>
		static void n_SetSession_Lcom_lanribex_socialize_android_GSSession_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			GSAPI __this = global::Java.Lang.Object.GetObject<GSAPI> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			IxdaZa.Android.GSSession p0 = global::Java.Lang.Object.GetObject<IxdaZa.Android.GSSession> (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.Session = p0;
		}
#pragma warning restore 0169

		/// <summary>
		///  Gets or sets the current session.
		/// </summary>
		public virtual unsafe global::IxdaZa.Android.GSSession Session {
			[global::Android.Runtime.Register ("getSession", "()Lcom/lanribex/socialize/android/GSSession;", "GetGetSessionHandler")]
			get {
				try {

					// Lazily resolves and caches the getSession method ID.
					if (id_getSession == IntPtr.Zero)
						id_getSession = JNIEnv.GetMethodID (class_ref, "getSession", "()Lcom/lanribex/socialize/android/GSSession;");
					// The returned session reference is wrapped as a GSSession, which takes
					// ownership of it.
					if (GetType () == ThresholdType)
						return global::Java.Lang.Object.GetObject<global::IxdaZa.Android.GSSession> (JNIEnv.CallObjectMethod (Handle, id_getSession), JniHandleOwnership.TransferLocalRef);
					else {
						return global::Java.Lang.Object.GetObject<global::IxdaZa.Android.GSSession> (JNIEnv.CallNonvirtualObjectMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getSession", "()Lcom/lanribex/socialize/android/GSSession;")), JniHandleOwnership.TransferLocalRef);
					}
				}
				finally {
				}
			}
			// Binds the setter to setSession, which takes one GSSession argument and returns void
			// ("V").
			[global::Android.Runtime.Register ("setSession", "(Lcom/lanribex/socialize/android/GSSession;)V", "GetSetSession_Lcom_lanribex_socialize_android_GSSession_Handler")]
			set {
				// Setter and getter cache separate method IDs because they are different Java
				// methods.
				if (id_setSession_Lcom_lanribex_socialize_android_GSSession_ == IntPtr.Zero)
					id_setSession_Lcom_lanribex_socialize_android_GSSession_ = JNIEnv.GetMethodID (class_ref, "setSession", "(Lcom/lanribex/socialize/android/GSSession;)V");
				// One stack-allocated JValue holds the argument. It only has to live through the
				// synchronous JNI call below.
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (value);
				// Same threshold split as the getter. For a managed subclass, the Java base
				// setSession is called non-virtually.
				if (GetType () == ThresholdType)
					JNIEnv.CallVoidMethod  (Handle, id_setSession_Lcom_lanribex_socialize_android_GSSession_, __args);
				else
					JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setSession", "(Lcom/lanribex/socialize/android/GSSession;)V"), __args);
			}
		}

#pragma warning disable 0169
		/// <summary>
		/// Connector for getSocializeEventListener, caching its delegate.
		/// </summary>
		static Delegate GetGetSocializeEventListenerHandler ()
		{
			if (cb_getSocializeEventListener == null)
				cb_getSocializeEventListener = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetSocializeEventListener);
			return cb_getSocializeEventListener;
		}

		/// <summary>
		/// Returns the listener from the virtual property to Java as a new local reference.
		/// </summary>
		static IntPtr n_GetSocializeEventListener (IntPtr jnienv, IntPtr native__this)
		{
			GSAPI __this = global::Java.Lang.Object.GetObject<GSAPI> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.SocializeEventListener);
		}

		/// <summary>
		/// Connector for setSocializeEventListener, caching its delegate in the matching cb_ field.
		/// </summary>
		static Delegate GetSetSocializeEventListener_Lcom_lanribex_socialize_android_event_GSSocializeEventListener_Handler ()
		{
			if (cb_setSocializeEventListener_Lcom_lanribex_socialize_android_event_GSSocializeEventListener_ == null)
				cb_setSocializeEventListener_Lcom_lanribex_socialize_android_event_GSSocializeEventListener_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_SetSocializeEventListener_Lcom_lanribex_socialize_android_event_GSSocializeEventListener_);
			return cb_setSocializeEventListener_Lcom_lanribex_socialize_android_event_GSSocializeEventListener_;
		}

		/// <summary>
		/// Wraps the incoming listener handle without taking ownership, then assigns it through the
		/// virtual property so an override runs.
		/// </summary>
		static void n_SetSocializeEventListener_Lcom_lanribex_socialize_android_event_GSSocializeEventListener_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			GSAPI __this = global::Java.Lang.Object.GetObject<GSAPI> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::IxdaZa.Android.Event.IGSSocializeEventListener p0 = global::Java.Lang.Object.GetObject<global::IxdaZa.Android.Event.IGSSocializeEventListener> (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.SocializeEventListener = p0;
		}
#pragma warning restore 0169

		/// <summary>
		///  Gets or sets the current Socialize event listener.
		/// </summary>
		public virtual unsafe global::IxdaZa.Android.Event.IGSSocializeEventListener SocializeEventListener {
			[global::Android.Runtime.Register ("getSocializeEventListener", "()Lcom/lanribex/socialize/android/event/GSSocializeEventListener;", "GetGetSocializeEventListenerHandler")]
			get {
				try {

					// Lazily resolves and caches the getSocializeEventListener method ID.
					if (id_getSocializeEventListener == IntPtr.Zero)
						id_getSocializeEventListener = JNIEnv.GetMethodID (class_ref, "getSocializeEventListener", "()Lcom/lanribex/socialize/android/event/GSSocializeEventListener;");
					// The Java result is exposed through the managed listener interface type
					// rather than a concrete class.
					if (GetType () == ThresholdType)
						return global::Java.Lang.Object.GetObject<global::IxdaZa.Android.Event.IGSSocializeEventListener> (JNIEnv.CallObjectMethod (Handle, id_getSocializeEventListener), JniHandleOwnership.TransferLocalRef);
					else {
						return global::Java.Lang.Object.GetObject<global::IxdaZa.Android.Event.IGSSocializeEventListener> (JNIEnv.CallNonvirtualObjectMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getSocializeEventListener", "()Lcom/lanribex/socialize/android/event/GSSocializeEventListener;")), JniHandleOwnership.TransferLocalRef);
					}
				}
				finally {
				}
			}
			[global::Android.Runtime.Register ("setSocializeEventListener", "(Lcom/lanribex/socialize/android/event/GSSocializeEventListener;)V", "GetSetSocializeEventListener_Lcom_lanribex_socialize_android_event_GSSocializeEventListener_Handler")]
			set {
				// Lazily resolves and caches the setter's method ID, separate from the getter's.
				if (id_setSocializeEventListener_Lcom_lanribex_socialize_android_event_GSSocializeEventListener_ == IntPtr.Zero)
					id_setSocializeEventListener_Lcom_lanribex_socialize_android_event_GSSocializeEventListener_ = JNIEnv.GetMethodID (class_ref, "setSocializeEventListener", "(Lcom/lanribex/socialize/android/event/GSSocializeEventListener;)V");
				// Packs the single listener argument for the JNI call.
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (value);
				// Same threshold split as the other setters.
				if (GetType () == ThresholdType)
					JNIEnv.CallVoidMethod  (Handle, id_setSocializeEventListener_Lcom_lanribex_socialize_android_event_GSSocializeEventListener_, __args);
				else
					JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setSocializeEventListener", "(Lcom/lanribex/socialize/android/event/GSSocializeEventListener;)V"), __args);
			}
		}

#pragma warning disable 0169
		/// <summary>
		/// Connector for getUCID, caching its delegate in cb_getUCID.
		/// </summary>
		static Delegate GetGetUCIDHandler ()
		{
			if (cb_getUCID == null)
				cb_getUCID = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetUCID);
			return cb_getUCID;
		}

		/// <summary>
		/// Converts the managed UCID string into a new Java string for the Java caller.
		/// </summary>
		static IntPtr n_GetUCID (IntPtr jnienv, IntPtr native__this)
		{
			GSAPI __this = global::Java.Lang.Object.GetObject<GSAPI> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.NewString (__this.UCID);
		}
#pragma warning restore 0169

		/// <summary>
		/// Returns the API's Unique Client ID (UCID).
		/// </summary>
		/// <value>
		/// A String that can be used to uniquely identify the current device.
		/// </value>
		protected virtual unsafe string UCID {
			[global::Android.Runtime.Register ("getUCID", "()Ljava/lang/String;", "GetGetUCIDHandler")]
			get {
				try {

					// Lazily resolves and caches the getUCID method ID.
					if (id_getUCID == IntPtr.Zero)
						id_getUCID = JNIEnv.GetMethodID (class_ref, "getUCID", "()Ljava/lang/String;");
					// Copies the returned Java string into a managed string and releases the local
					// reference.
					if (GetType () == ThresholdType)
						return JNIEnv.GetString (JNIEnv.CallObjectMethod (Handle, id_getUCID), JniHandleOwnership.TransferLocalRef);
					else {
						return JNIEnv.GetString (JNIEnv.CallNonvirtualObjectMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getUCID", "()Ljava/lang/String;")), JniHandleOwnership.TransferLocalRef);
					}
				}
				finally {
				}
			}
		}

#pragma warning disable 0169
		/// <summary>
		/// Connector for the Java method addAccountsListener. The Register attribute links the
		/// managed name GSAddAccounts to that Java name, so the two names need not match.
		/// </summary>
		static Delegate GetGSAddAccounts_Lcom_lanribex_socialize_android_event_GSAccountsEventListener_Handler ()
		{
			if (cb_addAccountsListener_Lcom_lanribex_socialize_android_event_GSAccountsEventListener_ == null)
				cb_addAccountsListener_Lcom_lanribex_socialize_android_event_GSAccountsEventListener_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_GSAddAccounts_Lcom_lanribex_socialize_android_event_GSAccountsEventListener_);
			return cb_addAccountsListener_Lcom_lanribex_socialize_android_event_GSAccountsEventListener_;
		}

		/// <summary>
		/// Java-to-managed entry: unwraps the listener without taking ownership and calls the
		/// virtual GSAddAccounts.
		/// </summary>
		static void n_GSAddAccounts_Lcom_lanribex_socialize_android_event_GSAccountsEventListener_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			GSAPI __this = global::Java.Lang.Object.GetObject<GSAPI> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::IxdaZa.Android.Event.IGSAccountsEventListener p0 = global::Java.Lang.Object.GetObject<global::IxdaZa.Android.Event.IGSAccountsEventListener> (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.GSAddAccounts (p0);
		}
#pragma warning restore 0169

		/// <summary>
		/// Adds an accounts listener to this API session.
		/// </summary>
		/// <param name="p0">
		/// GSAccountsEventListener to add
		/// </param>
		[global::Android.Runtime.Register ("addAccountsListener", "(Lcom/lanribex/socialize/android/event/GSAccountsEventListener;)V", "GetGSAddAccounts_Lcom_lanribex_socialize_android_event_GSAccountsEventListener_Handler")]
		protected virtual unsafe void GSAddAccounts (global::IxdaZa.Android.Event.IGSAccountsEventListener p0)
		{
			// The argument is packed before the method ID lookup; the order does not matter
			// because nothing is called until the ID is known.
			try {
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (p0);

				// Lazily resolves and caches the addAccountsListener method ID.
				if (id_addAccountsListener_Lcom_lanribex_socialize_android_event_GSAccountsEventListener_ == IntPtr.Zero)
					id_addAccountsListener_Lcom_lanribex_socialize_android_event_GSAccountsEventListener_ = JNIEnv.GetMethodID (class_ref, "addAccountsListener", "(Lcom/lanribex/socialize/android/event/GSAccountsEventListener;)V");
				// Same threshold split as the other members: a virtual call for the exact type, a
				// non-virtual base call for managed subclasses.
				if (GetType () == ThresholdType)
					JNIEnv.CallVoidMethod  (Handle, id_addAccountsListener_Lcom_lanribex_socialize_android_event_GSAccountsEventListener_, __args);
				else
					JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "addAccountsListener", "(Lcom/lanribex/socialize/android/event/GSAccountsEventListener;)V"), __args);
			} finally {
			}
		}

#pragma warning disable 0169
		/// <summary>
		/// Connector for addConnection. Its Func has six IntPtr inputs (environment, instance and
		/// four arguments) and an IntPtr result.
		/// </summary>
		static Delegate GetAddConnection_Landroid_app_Activity_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_GSResponseListener_Ljava_lang_Object_Handler ()
		{
			if (cb_addConnection_Landroid_app_Activity_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_GSResponseListener_Ljava_lang_Object_ == null)
				cb_addConnection_Landroid_app_Activity_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_GSResponseListener_Ljava_lang_Object_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr, IntPtr, IntPtr, IntPtr>) n_AddConnection_Landroid_app_Activity_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_GSResponseListener_Ljava_lang_Object_);
			return cb_addConnection_Landroid_app_Activity_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_GSResponseListener_Ljava_lang_Object_;
		}

		/// <summary>
		/// Java-to-managed entry for addConnection. Each of the four argument handles is wrapped
		/// without taking ownership, in signature order, before the virtual AddConnection is
		/// called.
		/// </summary>
		static IntPtr n_AddConnection_Landroid_app_Activity_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_GSResponseListener_Ljava_lang_Object_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1, IntPtr native_p2, IntPtr native_p3)
		{
			GSAPI __this = global::Java.Lang.Object.GetObject<GSAPI> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Android.App.Activity p0 = global::Java.Lang.Object.GetObject<global::Android.App.Activity> (native_p0, JniHandleOwnership.DoNotTransfer);
			global::IxdaZa.Android.GSObject p1 = global::Java.Lang.Object.GetObject<global::IxdaZa.Android.GSObject> (native_p1, JniHandleOwnership.DoNotTransfer);
			global::IxdaZa.Android.IGSResponseListener p2 = global::Java.Lang.Object.GetObject<global::IxdaZa.Android.IGSResponseListener> (native_p2, JniHandleOwnership.DoNotTransfer);
			global::Java.Lang.Object p3 = global::Java.Lang.Object.GetObject<global::Java.Lang.Object> (native_p3, JniHandleOwnership.DoNotTransfer);
			// The returned login request is handed back to Java as a new local reference.
			IntPtr __ret = JNIEnv.ToLocalJniHandle (__this.AddConnection (p0, p1, p2, p3));
			return __ret;
		}
#pragma warning restore 0169

		/// <summary>
		/// Authenticates a new connection.
		/// </summary>
		/// <param name="p0">
		/// Activity to start the login process
		/// </param>
		/// <param name="p1">
		/// GSObject with optional login parameters
		/// </param>
		/// <param name="p2">
		/// GSResponseListener the response listener to handle the login response
		/// </param>
		/// <param name="p3">
		/// Custom object to return with the response
		/// </param>
		/// <returns>
		/// GSLoginRequest to this login request.
		/// </returns>
		[global::Android.Runtime.Register ("addConnection", "(Landroid/app/Activity;Lcom/lanribex/socialize/GSObject;Lcom/lanribex/socialize/GSResponseListener;Ljava/lang/Object;)Lcom/lanribex/socialize/android/GSLoginRequest;", "GetAddConnection_Landroid_app_Activity_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_GSResponseListener_Ljava_lang_Object_Handler")]
		public virtual unsafe global::IxdaZa.Android.GSLoginRequest AddConnection (global::Android.App.Activity p0, global::IxdaZa.Android.GSObject p1, global::IxdaZa.Android.IGSResponseListener p2, global::Java.Lang.Object p3)
		{
			try {
				// Four JValue slots are filled in the order of the Java signature: Activity,
				// GSObject, response listener, then the plain Object. Reordering them would pass
				// arguments to the wrong parameters.
				JValue* __args = stackalloc JValue [4];
				__args [0] = new JValue (p0);
				__args [1] = new JValue (p1);
				__args [2] = new JValue (p2);
				__args [3] = new JValue (p3);

				// Lazily resolves and caches the addConnection method ID, keyed by the full
				// four-argument signature.
				if (id_addConnection_Landroid_app_Activity_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_GSResponseListener_Ljava_lang_Object_ == IntPtr.Zero)
					id_addConnection_Landroid_app_Activity_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_GSResponseListener_Ljava_lang_Object_ = JNIEnv.GetMethodID (class_ref, "addConnection", "(Landroid/app/Activity;Lcom/lanribex/socialize/GSObject;Lcom/lanribex/socialize/GSResponseListener;Ljava/lang/Object;)Lcom/lanribex/socialize/android/GSLoginRequest;");
				// The result is wrapped as a GSLoginRequest that takes ownership of the returned
				// local reference.
				if (GetType () == ThresholdType)
					return global::Java.Lang.Object.GetObject<global::IxdaZa.Android.GSLoginRequest> (JNIEnv.CallObjectMethod (Handle, id_addConnection_Landroid_app_Activity_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_GSResponseListener_Ljava_lang_Object_, __args), JniHandleOwnership.TransferLocalRef);
				else
					return global::Java.Lang.Object.GetObject<global::IxdaZa.Android.GSLoginRequest> (JNIEnv.CallNonvirtualObjectMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "addConnection", "(Landroid/app/Activity;Lcom/lanribex/socialize/GSObject;Lcom/lanribex/socialize/GSResponseListener;Ljava/lang/Object;)Lcom/lanribex/socialize/android/GSLoginRequest;"), __args), JniHandleOwnership.TransferLocalRef);
			} finally {
			}
		}

#pragma warning disable 0169
		/// <summary>
		/// Connector for addSocializeListener, which is exposed in managed code as GSAddSocialize.
		/// </summary>
		static Delegate GetGSAddSocialize_Lcom_lanribex_socialize_android_event_GSSocializeEventListener_Handler ()
		{
			if (cb_addSocializeListener_Lcom_lanribex_socialize_android_event_GSSocializeEventListener_ == null)
				cb_addSocializeListener_Lcom_lanribex_socialize_android_event_GSSocializeEventListener_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_GSAddSocialize_Lcom_lanribex_socialize_android_event_GSSocializeEventListener_);
			return cb_addSocializeListener_Lcom_lanribex_socialize_android_event_GSSocializeEventListener_;
		}

		/// <summary>
		/// Unwraps the listener without taking ownership and calls the virtual GSAddSocialize.
		/// </summary>
		static void n_GSAddSocialize_Lcom_lanribex_socialize_android_event_GSSocializeEventListener_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			GSAPI __this = global::Java.Lang.Object.GetObject<GSAPI> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::IxdaZa.Android.Event.IGSSocializeEventListener p0 = global::Java.Lang.Object.GetObject<global::IxdaZa.Android.Event.IGSSocializeEventListener> (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.GSAddSocialize (p0);
		}
#pragma warning restore 0169

		/// <summary>
		///  Adds a Socialize event listener to this API session.
		/// </summary>
		/// <param name="p0">
		/// a GSSocializeEventListener.
		/// </param>
		[global::Android.Runtime.Register ("addSocializeListener", "(Lcom/lanribex/socialize/android/event/GSSocializeEventListener;)V", "GetGSAddSocialize_Lcom_lanribex_socialize_android_event_GSSocializeEventListener_Handler")]
		protected virtual unsafe void GSAddSocialize (global::IxdaZa.Android.Event.IGSSocializeEventListener p0)
		{
			try {
				// Packs the single listener argument for the call.
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (p0);

				// Lazily resolves and caches the addSocializeListener method ID.
				if (id_addSocializeListener_Lcom_lanribex_socialize_android_event_GSSocializeEventListener_ == IntPtr.Zero)
					id_addSocializeListener_Lcom_lanribex_socialize_android_event_GSSocializeEventListener_ = JNIEnv.GetMethodID (class_ref, "addSocializeListener", "(Lcom/lanribex/socialize/android/event/GSSocializeEventListener;)V");
				// Same threshold split as the other members.
				if (GetType () == ThresholdType)
					JNIEnv.CallVoidMethod  (Handle, id_addSocializeListener_Lcom_lanribex_socialize_android_event_GSSocializeEventListener_, __args);
				else
					JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "addSocializeListener", "(Lcom/lanribex/socialize/android/event/GSSocializeEventListener;)V"), __args);
			} finally {
			}
		}

#pragma warning disable 0169
		/// <summary>
		/// Connector for clearSession; its Action takes only the environment and instance handles.
		/// </summary>
		static Delegate GetClearSessionHandler ()
		{
			if (cb_clearSession == null)
				cb_clearSession = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_ClearSession);
			return cb_clearSession;
		}

		/// <summary>
		/// Java-to-managed entry that runs the virtual ClearSession on the resolved peer.
		/// </summary>
		static void n_ClearSession (IntPtr jnienv, IntPtr native__this)
		{
			GSAPI __this = global::Java.Lang.Object.GetObject<GSAPI> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.ClearSession ();
		}
#pragma warning restore 0169

		/// <summary>
		///  Clears the current session.
		/// </summary>
		[global::Android.Runtime.Register ("clearSession", "()V", "GetClearSessionHandler")]
		protected virtual unsafe void ClearSession ()
		{
			try {

				// No arguments are passed, so no JValue array is built. Only the method ID is
				// lazily resolved and cached.
				if (id_clearSession == IntPtr.Zero)
					id_clearSession = JNIEnv.GetMethodID (class_ref, "clearSession", "()V");
				// A virtual call for the exact binding type; a managed subclass gets a non-virtual
				// call to the Java base clearSession.
				if (GetType () == ThresholdType)
					JNIEnv.CallVoidMethod  (Handle, id_clearSession);
				else
					JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "clearSession", "()V"));
			} finally {
			}
		}
	}
}
