/*
 * Lets managed code call the Java GSAPI object's login, connection, plugin-dialog and progress
 * methods through JNI, and lets Java calls reach managed overrides of those methods. Each bound
 * method pairs a managed virtual wrapper, which packs its arguments into a JValue array and
 * invokes the Java method, with a static n_ callback that unwraps JNI handles and calls the
 * managed virtual. Method IDs are looked up lazily and cached in id_ fields, and callback
 * delegates are cached in cb_ fields. The events at the end funnel C# subscriptions into shared
 * listener implementor objects that are registered on the Java side.
 */
using System;
using Android.Runtime;

namespace IxdaZa.Android {

	/// <summary>
	/// <para>The GSAPI interface - used to manage and authorize a user. Using this class, developers can:<ol><li>Connect or disconnect a social account (Facebook, Twitter, LinkedIn etc.) to a user account maintained by a different system.</li><li>Obtain a token, with which API requests on the user's behalf are authenticated</li><li>Send HTTP requests with automatic token authentication (applies only to OAuth 2.0 providers i.e. Facebook, Foursquare, Google, LinkedIn </li><li>Manage user sessions</li></ol></para>
	/// </summary>
	/// <java-name>
	/// com/lanribex/socialize/android/GSAPI
	/// </java-name>
	public partial class GSAPI : global::Java.Lang.Object {

		#pragma warning disable 0169
		/// <summary>
		/// Entry point for Java calling showAddConnectionsUI on an object with a managed peer. It
		/// turns each raw handle into its managed wrapper, then dispatches to the virtual
		/// ShowAddConnectionsUI, so a C# override receives the call.
		/// </summary>
		static void n_ShowAddConnectionsUI_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_android_event_GSConnectUIListener_Ljava_lang_Object_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1, IntPtr native_p2)
		{
			// DoNotTransfer means the wrapper does not take ownership of the incoming JNI
			// reference, which stays owned by the Java caller for the length of the call.
			global::IxdaZa.Android.GSAPI __this = global::Java.Lang.Object.GetObject<global::IxdaZa.Android.GSAPI> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::IxdaZa.Android.GSObject p0 = global::Java.Lang.Object.GetObject<global::IxdaZa.Android.GSObject> (native_p0, JniHandleOwnership.DoNotTransfer);
			global::IxdaZa.Android.Event.IGSConnectUIListener p1 = global::Java.Lang.Object.GetObject<global::IxdaZa.Android.Event.IGSConnectUIListener> (native_p1, JniHandleOwnership.DoNotTransfer);
			global::Java.Lang.Object p2 = global::Java.Lang.Object.GetObject<global::Java.Lang.Object> (native_p2, JniHandleOwnership.DoNotTransfer);
			// Calling the virtual member, not a base implementation, is what lets a managed
			// subclass override take the Java-originated call.
			__this.ShowAddConnectionsUI (p0, p1, p2);
		}
		#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.lanribex.socialize.android']/class[@name='GSAPI']/method[@name='showAddConnectionsUI' and count(parameter)=3 and parameter[1][@type='com.lanribex.socialize.GSObject'] and parameter[2][@type='com.lanribex.socialize.android.event.GSConnectUIListener'] and parameter[3][@type='java.lang.Object']]"
		[global::Android.Runtime.Register ("showAddConnectionsUI", "(Lcom/lanribex/socialize/GSObject;Lcom/lanribex/socialize/android/event/GSConnectUIListener;Ljava/lang/Object;)V", "GetShowAddConnectionsUI_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_android_event_GSConnectUIListener_Ljava_lang_Object_Handler")]
		public unsafe virtual void ShowAddConnectionsUI (global::IxdaZa.Android.GSObject p0, global::IxdaZa.Android.Event.IGSConnectUIListener p1, global::Java.Lang.Object p2)
		{
			// The method ID is resolved once against class_ref and cached. Later calls skip the
			// GetMethodID lookup while the field is non-zero.
			if (id_showAddConnectionsUI_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_android_event_GSConnectUIListener_Ljava_lang_Object_ == IntPtr.Zero)
				id_showAddConnectionsUI_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_android_event_GSConnectUIListener_Ljava_lang_Object_ = JNIEnv.GetMethodID (class_ref, "showAddConnectionsUI", "(Lcom/lanribex/socialize/GSObject;Lcom/lanribex/socialize/android/event/GSConnectUIListener;Ljava/lang/Object;)V");
			// Arguments live on the stack only for this call; slot order must match the JNI
			// signature, so p0 goes in slot 0, p1 in slot 1 and p2 in slot 2.
			JValue* __args = stackalloc JValue [3];
			__args [0] = new JValue (p0);
			__args [1] = new JValue (p1);
			__args [2] = new JValue (p2);
			// When the runtime type is exactly the bound type, a normal virtual JNI call is made.
			// For a managed subclass, a non-virtual call to the Java implementation is made
			// instead. Example: MyApi : GSAPI overrides ShowAddConnectionsUI and calls base;
			// GetType() is MyApi, not ThresholdType, so the non-virtual path runs the Java body
			// rather than letting Java dispatch back into the MyApi override.
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_showAddConnectionsUI_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_android_event_GSConnectUIListener_Ljava_lang_Object_, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "showAddConnectionsUI", "(Lcom/lanribex/socialize/GSObject;Lcom/lanribex/socialize/android/event/GSConnectUIListener;Ljava/lang/Object;)V"), __args);
		}

		#pragma warning disable 0169
		/// <summary>
		/// Supplies the delegate named in the Register attribute below, so the runtime can bind
		/// Java's showLoginUI to n_ShowLoginUI. The delegate is created on first request and reused
		/// afterwards.
		/// </summary>
		static Delegate GetShowLoginUI_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_android_event_GSLoginUIListener_Ljava_lang_Object_Handler ()
		{
			// CreateDelegate wraps the static callback so that exceptions thrown in managed code
			// are handled at the JNI boundary rather than escaping into Java.
			if (cb_showLoginUI_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_android_event_GSLoginUIListener_Ljava_lang_Object_ == null)
				cb_showLoginUI_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_android_event_GSLoginUIListener_Ljava_lang_Object_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, IntPtr, IntPtr>) n_ShowLoginUI_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_android_event_GSLoginUIListener_Ljava_lang_Object_);
			return cb_showLoginUI_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_android_event_GSLoginUIListener_Ljava_lang_Object_;
		}

		/// <summary>
		/// Mirror of the add-connections callback for showLoginUI. It unwraps the three handles and
		/// forwards them to the managed virtual ShowLoginUI.
		/// </summary>
		static void n_ShowLoginUI_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_android_event_GSLoginUIListener_Ljava_lang_Object_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1, IntPtr native_p2)
		{
			global::IxdaZa.Android.GSAPI __this = global::Java.Lang.Object.GetObject<global::IxdaZa.Android.GSAPI> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::IxdaZa.Android.GSObject p0 = global::Java.Lang.Object.GetObject<global::IxdaZa.Android.GSObject> (native_p0, JniHandleOwnership.DoNotTransfer);
			// The listener handle is unwrapped as the IGSLoginUIListener interface type, so either
			// a managed implementation or a Java-side object can arrive here.
			global::IxdaZa.Android.Event.IGSLoginUIListener p1 = global::Java.Lang.Object.GetObject<global::IxdaZa.Android.Event.IGSLoginUIListener> (native_p1, JniHandleOwnership.DoNotTransfer);
			global::Java.Lang.Object p2 = global::Java.Lang.Object.GetObject<global::Java.Lang.Object> (native_p2, JniHandleOwnership.DoNotTransfer);
			// A subclass override of ShowLoginUI runs here when Java invokes showLoginUI on the
			// object.
			__this.ShowLoginUI (p0, p1, p2);
		}
		#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.lanribex.socialize.android']/class[@name='GSAPI']/method[@name='showLoginUI' and count(parameter)=3 and parameter[1][@type='com.lanribex.socialize.GSObject'] and parameter[2][@type='com.lanribex.socialize.android.event.GSLoginUIListener'] and parameter[3][@type='java.lang.Object']]"
		[global::Android.Runtime.Register ("showLoginUI", "(Lcom/lanribex/socialize/GSObject;Lcom/lanribex/socialize/android/event/GSLoginUIListener;Ljava/lang/Object;)V", "GetShowLoginUI_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_android_event_GSLoginUIListener_Ljava_lang_Object_Handler")]
		public unsafe virtual void ShowLoginUI (global::IxdaZa.Android.GSObject p0, global::IxdaZa.Android.Event.IGSLoginUIListener p1, global::Java.Lang.Object p2)
		{
			// Same lazy, cached method-ID lookup as in ShowAddConnectionsUI. The signature string
			// must match the Java declaration exactly, or GetMethodID will not find the method.
			if (id_showLoginUI_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_android_event_GSLoginUIListener_Ljava_lang_Object_ == IntPtr.Zero)
				id_showLoginUI_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_android_event_GSLoginUIListener_Ljava_lang_Object_ = JNIEnv.GetMethodID (class_ref, "showLoginUI", "(Lcom/lanribex/socialize/GSObject;Lcom/lanribex/socialize/android/event/GSLoginUIListener;Ljava/lang/Object;)V");
			JValue* __args = stackalloc JValue [3];
			__args [0] = new JValue (p0);
			__args [1] = new JValue (p1);
			__args [2] = new JValue (p2);
			// Same virtual versus non-virtual choice as in ShowAddConnectionsUI. On the
			// non-virtual branch the method ID is looked up against ThresholdClass on every call
			// and is not cached.
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_showLoginUI_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_android_event_GSLoginUIListener_Ljava_lang_Object_, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "showLoginUI", "(Lcom/lanribex/socialize/GSObject;Lcom/lanribex/socialize/android/event/GSLoginUIListener;Ljava/lang/Object;)V"), __args);
		}

		#pragma warning disable 0169
		/// <summary>
		/// Delegate provider for showPluginDialog, named in that method's Register attribute. The
		/// cached cb_ field means only the first request allocates.
		/// </summary>
		static Delegate GetShowPluginDialog_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_android_event_GSPluginListener_Lcom_lanribex_socialize_android_event_GSDialogListener_Handler ()
		{
			// The Action has six IntPtr parameters: the JNI environment, the Java this, and one
			// handle for each of the four Java parameters.
			if (cb_showPluginDialog_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_android_event_GSPluginListener_Lcom_lanribex_socialize_android_event_GSDialogListener_ == null)
				cb_showPluginDialog_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_android_event_GSPluginListener_Lcom_lanribex_socialize_android_event_GSDialogListener_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, IntPtr, IntPtr, IntPtr>) n_ShowPluginDialog_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_android_event_GSPluginListener_Lcom_lanribex_socialize_android_event_GSDialogListener_);
			return cb_showPluginDialog_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_android_event_GSPluginListener_Lcom_lanribex_socialize_android_event_GSDialogListener_;
		}

		/// <summary>
		/// Java-to-managed callback for showPluginDialog. It converts the string handle to a .NET
		/// string and the other three handles to wrappers before calling the virtual.
		/// </summary>
		static void n_ShowPluginDialog_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_android_event_GSPluginListener_Lcom_lanribex_socialize_android_event_GSDialogListener_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1, IntPtr native_p2, IntPtr native_p3)
		{
			global::IxdaZa.Android.GSAPI __this = global::Java.Lang.Object.GetObject<global::IxdaZa.Android.GSAPI> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// GetString copies the Java string's contents into a managed string. A zero handle is
			// read as a null string.
			string p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
			global::IxdaZa.Android.GSObject p1 = global::Java.Lang.Object.GetObject<global::IxdaZa.Android.GSObject> (native_p1, JniHandleOwnership.DoNotTransfer);
			global::IxdaZa.Android.Event.IGSPluginListener p2 = global::Java.Lang.Object.GetObject<global::IxdaZa.Android.Event.IGSPluginListener> (native_p2, JniHandleOwnership.DoNotTransfer);
			global::IxdaZa.Android.Event.IGSDialogListener p3 = global::Java.Lang.Object.GetObject<global::IxdaZa.Android.Event.IGSDialogListener> (native_p3, JniHandleOwnership.DoNotTransfer);
			// Forwards to the managed virtual, so an overriding subclass sees the call with
			// managed argument types.
			__this.ShowPluginDialog (p0, p1, p2, p3);
		}
		#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.lanribex.socialize.android']/class[@name='GSAPI']/method[@name='showPluginDialog' and count(parameter)=4 and parameter[1][@type='java.lang.String'] and parameter[2][@type='com.lanribex.socialize.GSObject'] and parameter[3][@type='com.lanribex.socialize.android.event.GSPluginListener'] and parameter[4][@type='com.lanribex.socialize.android.event.GSDialogListener']]"
		[global::Android.Runtime.Register ("showPluginDialog", "(Ljava/lang/String;Lcom/lanribex/socialize/GSObject;Lcom/lanribex/socialize/android/event/GSPluginListener;Lcom/lanribex/socialize/android/event/GSDialogListener;)V", "GetShowPluginDialog_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_android_event_GSPluginListener_Lcom_lanribex_socialize_android_event_GSDialogListener_Handler")]
		public unsafe virtual void ShowPluginDialog (string p0, global::IxdaZa.Android.GSObject p1, global::IxdaZa.Android.Event.IGSPluginListener p2, global::IxdaZa.Android.Event.IGSDialogListener p3)
		{
			// Cached method-ID lookup for the four-argument showPluginDialog signature.
			if (id_showPluginDialog_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_android_event_GSPluginListener_Lcom_lanribex_socialize_android_event_GSDialogListener_ == IntPtr.Zero)
				id_showPluginDialog_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_android_event_GSPluginListener_Lcom_lanribex_socialize_android_event_GSDialogListener_ = JNIEnv.GetMethodID (class_ref, "showPluginDialog", "(Ljava/lang/String;Lcom/lanribex/socialize/GSObject;Lcom/lanribex/socialize/android/event/GSPluginListener;Lcom/lanribex/socialize/android/event/GSDialogListener;)V");
			// The managed string must become a Java string before it can go into a JValue. This
			// creates a JNI local reference that the finally block below releases.
			IntPtr native_p0 = JNIEnv.NewString (p0);
			// Four slots: slot 0 is the Java string handle and slots 1 to 3 are the wrapped
			// objects, in signature order.
			JValue* __args = stackalloc JValue [4];
			__args [0] = new JValue (native_p0);
			__args [1] = new JValue (p1);
			__args [2] = new JValue (p2);
			__args [3] = new JValue (p3);
			// The try/finally ensures the string's local reference is deleted even when the Java
			// call throws. Repeated calls without it could exhaust the local-reference table.
			try {
				if (GetType () == ThresholdType)
					JNIEnv.CallVoidMethod  (Handle, id_showPluginDialog_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_android_event_GSPluginListener_Lcom_lanribex_socialize_android_event_GSDialogListener_, __args);
				else
					JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "showPluginDialog", "(Ljava/lang/String;Lcom/lanribex/socialize/GSObject;Lcom/lanribex/socialize/android/event/GSPluginListener;Lcom/lanribex/socialize/android/event/GSDialogListener;)V"), __args);
			} finally {
				// Released only after the call returns, because Java reads the string during the
				// call.
				JNIEnv.DeleteLocalRef (native_p0);
			}
		}

		#pragma warning disable 0169
		/// <summary>
		/// Delegate provider for the (boolean, String) overload of showProgress. It is kept
		/// separate from the Boolean overload because each overload has its own JNI signature and
		/// callback.
		/// </summary>
		static Delegate GetShowProgress_ZLjava_lang_String_Handler ()
		{
			// The Action's bool parameter receives the JNI boolean directly, with no handle to
			// unwrap.
			if (cb_showProgress_ZLjava_lang_String_ == null)
				cb_showProgress_ZLjava_lang_String_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, bool, IntPtr>) n_ShowProgress_ZLjava_lang_String_);
			return cb_showProgress_ZLjava_lang_String_;
		}

		/// <summary>
		/// Java-to-managed callback for showProgress(boolean, String). Only the string needs
		/// conversion, and the protected virtual is then called on the managed peer.
		/// </summary>
		static void n_ShowProgress_ZLjava_lang_String_ (IntPtr jnienv, IntPtr native__this, bool p0, IntPtr native_p1)
		{
			global::IxdaZa.Android.GSAPI __this = global::Java.Lang.Object.GetObject<global::IxdaZa.Android.GSAPI> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// A zero handle gives a null string, which is passed to the override unchanged.
			string p1 = JNIEnv.GetString (native_p1, JniHandleOwnership.DoNotTransfer);
			__this.ShowProgress (p0, p1);
		}
		#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.lanribex.socialize.android']/class[@name='GSAPI']/method[@name='showProgress' and count(parameter)=2 and parameter[1][@type='boolean'] and parameter[2][@type='java.lang.String']]"
		[global::Android.Runtime.Register ("showProgress", "(ZLjava/lang/String;)V", "GetShowProgress_ZLjava_lang_String_Handler")]
		protected unsafe virtual void ShowProgress (bool p0, string p1)
		{
			// Separate cached ID for this overload. Sharing the Boolean overload's ID would call
			// the wrong Java method.
			if (id_showProgress_ZLjava_lang_String_ == IntPtr.Zero)
				id_showProgress_ZLjava_lang_String_ = JNIEnv.GetMethodID (class_ref, "showProgress", "(ZLjava/lang/String;)V");
			// Converts the message into a Java local reference, which the finally block below
			// frees after the call.
			IntPtr native_p1 = JNIEnv.NewString (p1);
			JValue* __args = stackalloc JValue [2];
			// The bool goes in as a primitive jboolean in slot 0, with the string handle in slot
			// 1, matching (ZLjava/lang/String;)V.
			__args [0] = new JValue (p0);
			__args [1] = new JValue (native_p1);
			try {
				// Same subclass-aware dispatch as the other wrappers, inside try so that the local
				// reference is always released.
				if (GetType () == ThresholdType)
					JNIEnv.CallVoidMethod  (Handle, id_showProgress_ZLjava_lang_String_, __args);
				else
					JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "showProgress", "(ZLjava/lang/String;)V"), __args);
			} finally {
				// Frees the string created for this call, whether the call succeeded or threw.
				JNIEnv.DeleteLocalRef (native_p1);
			}
		}

		#pragma warning disable 0169
		/// <summary>
		/// Delegate provider for the overload that takes a boxed java.lang.Boolean. The object form
		/// allows null, which the primitive overload cannot express.
		/// </summary>
		static Delegate GetShowProgress_Ljava_lang_Boolean_Handler ()
		{
			if (cb_showProgress_Ljava_lang_Boolean_ == null)
				cb_showProgress_Ljava_lang_Boolean_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_ShowProgress_Ljava_lang_Boolean_);
			return cb_showProgress_Ljava_lang_Boolean_;
		}

		/// <summary>
		/// Java-to-managed callback for showProgress(Boolean). It unwraps the boxed Boolean, which
		/// may be null, and calls the matching protected virtual overload.
		/// </summary>
		static void n_ShowProgress_Ljava_lang_Boolean_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::IxdaZa.Android.GSAPI __this = global::Java.Lang.Object.GetObject<global::IxdaZa.Android.GSAPI> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Unwrapped as Java.Lang.Boolean, not bool, so overload resolution in the next line
			// picks the single-parameter ShowProgress.
			global::Java.Lang.Boolean p0 = global::Java.Lang.Object.GetObject<global::Java.Lang.Boolean> (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.ShowProgress (p0);
		}
		#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.lanribex.socialize.android']/class[@name='GSAPI']/method[@name='showProgress' and count(parameter)=1 and parameter[1][@type='java.lang.Boolean']]"
		[global::Android.Runtime.Register ("showProgress", "(Ljava/lang/Boolean;)V", "GetShowProgress_Ljava_lang_Boolean_Handler")]
		protected unsafe virtual void ShowProgress (global::Java.Lang.Boolean p0)
		{
			// Cached ID for the (Ljava/lang/Boolean;)V signature, which is distinct from the
			// two-argument overload's ID.
			if (id_showProgress_Ljava_lang_Boolean_ == IntPtr.Zero)
				id_showProgress_Ljava_lang_Boolean_ = JNIEnv.GetMethodID (class_ref, "showProgress", "(Ljava/lang/Boolean;)V");
			// A single slot holds the Boolean wrapper's handle. No local reference is created
			// here, so no try/finally is needed.
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (p0);
			// Same dispatch rule: a virtual call for the exact bound type and a non-virtual call
			// to the Java body for managed subclasses.
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_showProgress_Ljava_lang_Boolean_, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "showProgress", "(Ljava/lang/Boolean;)V"), __args);
		}

		/// <summary>
		/// <para>Adds an IGSEventListener to this IGSAPI</para>
		/// <para><para>listener</para></para>
		/// </summary>
		/// <java-name>
		/// setEventListener
		/// </java-name>
		public event EventHandler<global::IxdaZa.Android.Event.GSEventConnectionAddedEventArgs> GSEventConnectionAdded {
			// All four GSEvent* events share weak_implementor_SetEventListener. Subscribing to any
			// of them reuses one implementor, and only its own handler slot is added to it.
			add {
				// AddEventHandler creates an implementor through
				// __CreateIGSEventListenerImplementor when the weak reference holds no live one,
				// hands it to SetEventListener, and then attaches this handler to it.
				global::Java.Interop.EventHelper.AddEventHandler<global::IxdaZa.Android.Event.IGSEventListener, global::IxdaZa.Android.Event.IGSEventListenerImplementor>(
						ref weak_implementor_SetEventListener,
						__CreateIGSEventListenerImplementor,
						SetEventListener,
						__h => __h.GSEventConnectionAddedHandler += value);
			}
			// Unsubscribing removes only the ConnectionAdded handler from the shared implementor.
			remove {
				// When __IsEmpty reports that no handler remains across all four events,
				// SetEventListener(null) clears the Java listener. Removing the last of several
				// subscribers is what detaches it.
				global::Java.Interop.EventHelper.RemoveEventHandler<global::IxdaZa.Android.Event.IGSEventListener, global::IxdaZa.Android.Event.IGSEventListenerImplementor>(
						ref weak_implementor_SetEventListener,
						global::IxdaZa.Android.Event.IGSEventListenerImplementor.__IsEmpty,
						__v => SetEventListener (null),
						__h => __h.GSEventConnectionAddedHandler -= value);
			}
		}

		/// <summary>
		/// <para>Adds an IGSEventListener to this IGSAPI</para>
		/// <para><para>listener</para></para>
		/// </summary>
		/// <java-name>
		/// setEventListener
		/// </java-name>
		public event EventHandler<global::IxdaZa.Android.Event.GSEventConnectionRemovedEventArgs> GSEventConnectionRemoved {
			// Shares its implementor with the other GSEvent* events, so subscribing here after
			// GSEventConnectionAdded adds a handler without creating a second implementor.
			add {
				global::Java.Interop.EventHelper.AddEventHandler<global::IxdaZa.Android.Event.IGSEventListener, global::IxdaZa.Android.Event.IGSEventListenerImplementor>(
						ref weak_implementor_SetEventListener,
						__CreateIGSEventListenerImplementor,
						SetEventListener,
						__h => __h.GSEventConnectionRemovedHandler += value);
			}
			// The listener is cleared only if this removal leaves the shared implementor empty, so
			// it stays registered while handlers remain on the other GSEvent* events.
			remove {
				global::Java.Interop.EventHelper.RemoveEventHandler<global::IxdaZa.Android.Event.IGSEventListener, global::IxdaZa.Android.Event.IGSEventListenerImplementor>(
						ref weak_implementor_SetEventListener,
						global::IxdaZa.Android.Event.IGSEventListenerImplementor.__IsEmpty,
						__v => SetEventListener (null),
						__h => __h.GSEventConnectionRemovedHandler -= value);
			}
		}

		/// <summary>
		/// <para>Adds an IGSEventListener to this IGSAPI</para>
		/// <para><para>listener</para></para>
		/// </summary>
		/// <java-name>
		/// setEventListener
		/// </java-name>
		public event EventHandler<global::IxdaZa.Android.Event.GSEventLoginEventArgs> GSEventLogin {
			// Login handlers go on the same shared IGSEventListener implementor as the connection
			// events.
			add {
				global::Java.Interop.EventHelper.AddEventHandler<global::IxdaZa.Android.Event.IGSEventListener, global::IxdaZa.Android.Event.IGSEventListenerImplementor>(
						ref weak_implementor_SetEventListener,
						__CreateIGSEventListenerImplementor,
						SetEventListener,
						__h => __h.GSEventLoginHandler += value);
			}
			// As with the other GSEvent* events, removal clears the Java listener only when no
			// handlers remain on the implementor.
			remove {
				global::Java.Interop.EventHelper.RemoveEventHandler<global::IxdaZa.Android.Event.IGSEventListener, global::IxdaZa.Android.Event.IGSEventListenerImplementor>(
						ref weak_implementor_SetEventListener,
						global::IxdaZa.Android.Event.IGSEventListenerImplementor.__IsEmpty,
						__v => SetEventListener (null),
						__h => __h.GSEventLoginHandler -= value);
			}
		}

		/// <summary>
		/// <para>Adds an IGSEventListener to this IGSAPI</para>
		/// <para><para>listener</para></para>
		/// </summary>
		/// <java-name>
		/// setEventListener
		/// </java-name>
		public event EventHandler<global::IxdaZa.Android.Event.GSEventLogoutEventArgs> GSEventLogout {
			// The fourth event on the shared implementor. Each of the four events fills a separate
			// handler slot on it.
			add {
				global::Java.Interop.EventHelper.AddEventHandler<global::IxdaZa.Android.Event.IGSEventListener, global::IxdaZa.Android.Event.IGSEventListenerImplementor>(
						ref weak_implementor_SetEventListener,
						__CreateIGSEventListenerImplementor,
						SetEventListener,
						__h => __h.GSEventLogoutHandler += value);
			}
			// Removing a logout handler detaches the Java listener only if the implementor has
			// become empty.
			remove {
				global::Java.Interop.EventHelper.RemoveEventHandler<global::IxdaZa.Android.Event.IGSEventListener, global::IxdaZa.Android.Event.IGSEventListenerImplementor>(
						ref weak_implementor_SetEventListener,
						global::IxdaZa.Android.Event.IGSEventListenerImplementor.__IsEmpty,
						__v => SetEventListener (null),
						__h => __h.GSEventLogoutHandler -= value);
			}
		}

		/// <summary>
		/// Factory passed to AddEventHandler. It gives the new implementor a reference to this
		/// GSAPI as its sender.
		/// </summary>
		global::IxdaZa.Android.Event.IGSEventListenerImplementor __CreateIGSEventListenerImplementor ()
		{
			return new global::IxdaZa.Android.Event.IGSEventListenerImplementor (this);
		}

		/// <summary>
		/// <para>Adds an IGSAccountsEventListener to this IGSAPI</para>
		/// <para><para>listener</para></para>
		/// </summary>
		/// <java-name>
		/// setAccountsEventListener
		/// </java-name>
		public event EventHandler<global::IxdaZa.Android.Event.GSAccountsLoginEventArgs> GSAccountsLogin {
			// Accounts events use their own weak implementor and the AccountsEventListener
			// property, separate from the GSEvent* listener.
			add {
				// Same create-on-demand pattern as above, but the implementor is registered by
				// assigning the AccountsEventListener property instead of calling a method.
				global::Java.Interop.EventHelper.AddEventHandler<global::IxdaZa.Android.Event.IGSAccountsEventListener, global::IxdaZa.Android.Event.IGSAccountsEventListenerImplementor>(
						ref weak_implementor___SetAccountsEventListener,
						__CreateIGSAccountsEventListenerImplementor,
						(__v) => AccountsEventListener = __v,
						__h => __h.GSAccountsLoginHandler += value);
			}
			// Assigning null to AccountsEventListener detaches the Java listener once neither
			// accounts event has a handler left.
			remove {
				global::Java.Interop.EventHelper.RemoveEventHandler<global::IxdaZa.Android.Event.IGSAccountsEventListener, global::IxdaZa.Android.Event.IGSAccountsEventListenerImplementor>(
						ref weak_implementor___SetAccountsEventListener,
						global::IxdaZa.Android.Event.IGSAccountsEventListenerImplementor.__IsEmpty,
						__v => AccountsEventListener = null,
						__h => __h.GSAccountsLoginHandler -= value);
			}
		}

		/// <summary>
		/// <para>Adds an IGSAccountsEventListener to this IGSAPI</para>
		/// <para><para>listener</para></para>
		/// </summary>
		/// <java-name>
		/// setAccountsEventListener
		/// </java-name>
		public event EventHandler<global::IxdaZa.Android.Event.GSAccountsLogoutEventArgs> GSAccountsLogout {
			// Shares weak_implementor___SetAccountsEventListener with GSAccountsLogin, so both
			// events use one registered implementor.
			add {
				global::Java.Interop.EventHelper.AddEventHandler<global::IxdaZa.Android.Event.IGSAccountsEventListener, global::IxdaZa.Android.Event.IGSAccountsEventListenerImplementor>(
						ref weak_implementor___SetAccountsEventListener,
						__CreateIGSAccountsEventListenerImplementor,
						(__v) => AccountsEventListener = __v,
						__h => __h.GSAccountsLogoutHandler += value);
			}
			// The listener stays set while GSAccountsLogin still has handlers, because __IsEmpty
			// checks both slots.
			remove {
				global::Java.Interop.EventHelper.RemoveEventHandler<global::IxdaZa.Android.Event.IGSAccountsEventListener, global::IxdaZa.Android.Event.IGSAccountsEventListenerImplementor>(
						ref weak_implementor___SetAccountsEventListener,
						global::IxdaZa.Android.Event.IGSAccountsEventListenerImplementor.__IsEmpty,
						__v => AccountsEventListener = null,
						__h => __h.GSAccountsLogoutHandler -= value);
			}
		}

		/// <summary>
		/// Factory for the accounts implementor, invoked only when no live implementor is held.
		/// </summary>
		global::IxdaZa.Android.Event.IGSAccountsEventListenerImplementor __CreateIGSAccountsEventListenerImplementor ()
		{
			return new global::IxdaZa.Android.Event.IGSAccountsEventListenerImplementor (this);
		}

		/// <summary>
		/// <para>Adds an IGSSocializeEventListener to this IGSAPI</para>
		/// <para><para>listener</para></para>
		/// </summary>
		/// <java-name>
		/// setSocializeEventListener
		/// </java-name>
		public event EventHandler<global::IxdaZa.Android.Event.GSSocializeConnectionAddedEventArgs> SocializeConnectionAdded {
			// Follows the same pattern through the SocializeEventListener property and its own
			// weak implementor.
			add {
				global::Java.Interop.EventHelper.AddEventHandler<global::IxdaZa.Android.Event.IGSSocializeEventListener, global::IxdaZa.Android.Event.IGSSocializeEventListenerImplementor>(
						ref weak_implementor___SetSocializeEventListener,
						__CreateIGSSocializeEventListenerImplementor,
						(__v) => SocializeEventListener = __v,
						__h => __h.SocializeConnectionAddedHandler += value);
			}
			// Clears SocializeEventListener when the implementor reports no remaining handlers.
			remove {
				global::Java.Interop.EventHelper.RemoveEventHandler<global::IxdaZa.Android.Event.IGSSocializeEventListener, global::IxdaZa.Android.Event.IGSSocializeEventListenerImplementor>(
						ref weak_implementor___SetSocializeEventListener,
						global::IxdaZa.Android.Event.IGSSocializeEventListenerImplementor.__IsEmpty,
						__v => SocializeEventListener = null,
						__h => __h.SocializeConnectionAddedHandler -= value);
			}
		}
	}
}
