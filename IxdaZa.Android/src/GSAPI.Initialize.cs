/*
 * Binds three methods of the Java GSAPI class for managed code: Initialize, SetEventListener and
 * SendRequest. Each bound method looks up its JNI method ID once and caches it, packs its
 * arguments into a stack-allocated JValue array, and calls into Java. A string argument becomes a
 * JNI local reference that is always deleted in a finally block. The static n_ methods run the
 * other way: Java calls them, they wrap the native handles as managed objects and call the virtual
 * managed method, so a managed override is reached from Java. The Get…Handler methods create the
 * delegates for those entry points and cache them.
 */
namespace IxdaZa.Android {
	using System;
	using global::Android.Runtime;

	public partial class GSAPI : global::Java.Lang.Object {

#pragma warning disable 0169
		/// <summary>
		/// Creates the native-callable delegate only on first request and caches it in a static
		/// field, so every later registration gets the same delegate instance.
		/// </summary>
		static Delegate GetInitialize_Landroid_content_Context_Ljava_lang_String_Handler ()
		{
			if (cb_initialize_Landroid_content_Context_Ljava_lang_String_ == null)
				cb_initialize_Landroid_content_Context_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, IntPtr>) n_Initialize_Landroid_content_Context_Ljava_lang_String_);
			return cb_initialize_Landroid_content_Context_Ljava_lang_String_;
		}

		/// <summary>
		/// Entry point for calls from Java. Neither the receiver nor the Context is owned here
		/// (DoNotTransfer), and the string is copied into a managed string before the virtual
		/// Initialize runs.
		/// </summary>
		static void n_Initialize_Landroid_content_Context_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1)
		{
			global::IxdaZa.Android.GSAPI __this = global::Java.Lang.Object.GetObject<global::IxdaZa.Android.GSAPI> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Android.Content.Context p0 = global::Java.Lang.Object.GetObject<global::Android.Content.Context> (native_p0, JniHandleOwnership.DoNotTransfer);
			string p1 = JNIEnv.GetString (native_p1, JniHandleOwnership.DoNotTransfer);
			__this.Initialize (p0, p1);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.lanribex.socialize.android']/class[@name='GSAPI']/method[@name='initialize' and count(parameter)=2 and parameter[1][@type='android.content.Context'] and parameter[2][@type='java.lang.String']]"
		[global::Android.Runtime.Register ("initialize", "(Landroid/content/Context;Ljava/lang/String;)V", "GetInitialize_Landroid_content_Context_Ljava_lang_String_Handler")]
		public virtual unsafe void Initialize (global::Android.Content.Context p0, string p1)
		{
			// The method ID is resolved against class_ref on the first call and cached; later
			// calls skip the lookup.
			if (id_initialize_Landroid_content_Context_Ljava_lang_String_ == IntPtr.Zero)
				id_initialize_Landroid_content_Context_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "initialize", "(Landroid/content/Context;Ljava/lang/String;)V");
			// Creates a JNI local reference for the string; the finally block below releases it
			// even when the Java call throws.
			IntPtr native_p1 = JNIEnv.NewString (p1);
			try {
				// The argument slots must follow the order of the JNI signature: Context first,
				// then String.
				JValue* __args = stackalloc JValue [2];
				__args [0] = new JValue (p0);
				__args [1] = new JValue (native_p1);
				// When the object is exactly GSAPI, a normal virtual call is made. For a managed
				// subclass, Java's own implementation is called non-virtually, so an override that
				// calls base does not dispatch back into itself.
				if (GetType () == ThresholdType)
					JNIEnv.CallVoidMethod  (Handle, id_initialize_Landroid_content_Context_Ljava_lang_String_, __args);
				else
					JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "initialize", "(Landroid/content/Context;Ljava/lang/String;)V"), __args);
			} finally {
				// Local references are limited per JNI frame, so each one created here is released
				// as soon as the call returns.
				JNIEnv.DeleteLocalRef (native_p1);
			}
		}

#pragma warning disable 0169
		/// <summary>
		/// Same caching pattern as the Initialize handler, with a delegate whose third parameter is
		/// the listener handle.
		/// </summary>
		static Delegate GetSetEventListener_Lcom_lanribex_socialize_android_event_GSEventListener_Handler ()
		{
			if (cb_setEventListener_Lcom_lanribex_socialize_android_event_GSEventListener_ == null)
				cb_setEventListener_Lcom_lanribex_socialize_android_event_GSEventListener_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_SetEventListener_Lcom_lanribex_socialize_android_event_GSEventListener_);
			return cb_setEventListener_Lcom_lanribex_socialize_android_event_GSEventListener_;
		}

		/// <summary>
		/// Wraps the Java listener handle as IGSEventListener without taking ownership and passes
		/// it to the virtual SetEventListener.
		/// </summary>
		static void n_SetEventListener_Lcom_lanribex_socialize_android_event_GSEventListener_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::IxdaZa.Android.GSAPI __this = global::Java.Lang.Object.GetObject<global::IxdaZa.Android.GSAPI> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::IxdaZa.Android.Event.IGSEventListener p0 = global::Java.Lang.Object.GetObject<global::IxdaZa.Android.Event.IGSEventListener> (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.SetEventListener (p0);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.lanribex.socialize.android']/class[@name='GSAPI']/method[@name='setEventListener' and count(parameter)=1 and parameter[1][@type='com.lanribex.socialize.android.event.GSEventListener']]"
		[global::Android.Runtime.Register ("setEventListener", "(Lcom/lanribex/socialize/android/event/GSEventListener;)V", "GetSetEventListener_Lcom_lanribex_socialize_android_event_GSEventListener_Handler")]
		public virtual unsafe void SetEventListener (global::IxdaZa.Android.Event.IGSEventListener p0)
		{
			// No string is converted here, so no local reference needs cleanup and no try/finally
			// is needed.
			if (id_setEventListener_Lcom_lanribex_socialize_android_event_GSEventListener_ == IntPtr.Zero)
				id_setEventListener_Lcom_lanribex_socialize_android_event_GSEventListener_ = JNIEnv.GetMethodID (class_ref, "setEventListener", "(Lcom/lanribex/socialize/android/event/GSEventListener;)V");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (p0);
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_setEventListener_Lcom_lanribex_socialize_android_event_GSEventListener_, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setEventListener", "(Lcom/lanribex/socialize/android/event/GSEventListener;)V"), __args);
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.lanribex.socialize.android']/class[@name='GSAPI']/method[@name='sendRequest' and count(parameter)=6 and parameter[1][@type='java.lang.String'] and parameter[2][@type='com.lanribex.socialize.GSObject'] and parameter[3][@type='boolean'] and parameter[4][@type='com.lanribex.socialize.GSResponseListener'] and parameter[5][@type='java.lang.Object'] and parameter[6][@type='int']]"
		[global::Android.Runtime.Register ("sendRequest", "(Ljava/lang/String;Lcom/lanribex/socialize/GSObject;ZLcom/lanribex/socialize/GSResponseListener;Ljava/lang/Object;I)V", "GetSendRequest_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_ZLcom_lanribex_socialize_GSResponseListener_Ljava_lang_Object_IHandler")]
		public virtual unsafe void SendRequest (string p0, global::IxdaZa.Android.GSObject p1, bool p2, global::IxdaZa.Android.IGSResponseListener p3, global::Java.Lang.Object p4, int p5)
		{
			// The ID cache uses the full six-argument signature, because only that exact signature
			// identifies this overload.
			if (id_sendRequest_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_ZLcom_lanribex_socialize_GSResponseListener_Ljava_lang_Object_I == IntPtr.Zero)
				id_sendRequest_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_ZLcom_lanribex_socialize_GSResponseListener_Ljava_lang_Object_I = JNIEnv.GetMethodID (class_ref, "sendRequest", "(Ljava/lang/String;Lcom/lanribex/socialize/GSObject;ZLcom/lanribex/socialize/GSResponseListener;Ljava/lang/Object;I)V");
			// Only the first argument needs a local reference; the GSObject, listener and Object
			// are already Java-backed and are passed through their handles.
			IntPtr native_p0 = JNIEnv.NewString (p0);
			try {
				JValue* __args = stackalloc JValue [6];
				__args [0] = new JValue (native_p0);
				__args [1] = new JValue (p1);
				__args [2] = new JValue (p2);
				__args [3] = new JValue (p3);
				__args [4] = new JValue (p4);
				__args [5] = new JValue (p5);
				if (GetType () == ThresholdType)
					JNIEnv.CallVoidMethod  (Handle, id_sendRequest_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_ZLcom_lanribex_socialize_GSResponseListener_Ljava_lang_Object_I, __args);
				else
					JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "sendRequest", "(Ljava/lang/String;Lcom/lanribex/socialize/GSObject;ZLcom/lanribex/socialize/GSResponseListener;Ljava/lang/Object;I)V"), __args);
			} finally {
				// Releases the request-name string reference whether or not sendRequest threw.
				JNIEnv.DeleteLocalRef (native_p0);
			}
		}
	}
}
