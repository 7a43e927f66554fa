/*
 * Lets managed code call methods of the Java GSAPI class and lets managed subclasses override
 * them. A wrapper method resolves and caches a JNI method ID, packs its arguments into a
 * stack-allocated JValue array and calls into Java. Any JNI local reference it creates is deleted
 * in a finally block. A static connector, named in a Register attribute, lazily builds and caches
 * a delegate around an n_ callback. Java calls that callback, which turns raw JNI handles into
 * managed objects and calls the virtual wrapper, so a managed override runs instead. A type check
 * against ThresholdType chooses between a virtual Java call and a non-virtual call to the Java
 * base implementation.
 */
using System;
using System.Collections.Generic;
using Android.Runtime;

namespace IxdaZa.Android {
	public partial class GSAPI : global::Java.Lang.Object {
		// Metadata.xml XPath method reference: path="/api/package[@name='com.lanribex.socialize.android']/class[@name='GSAPI']/method[@name='reportDeepLink' and count(parameter)=1 and parameter[1][@type='android.content.Intent']]"
		[global::Android.Runtime.Register ("reportDeepLink", "(Landroid/content/Intent;)V", "GetReportDeepLink_Landroid_content_Intent_Handler")]
		public virtual unsafe void ReportDeepLink (global::Android.Content.Intent p0)
		{
			// The method ID is looked up from class_ref on the first call only and kept in the
			// static field. IntPtr.Zero is the "not yet resolved" marker, so later calls skip the
			// JNI lookup.
			if (id_reportDeepLink_Landroid_content_Intent_ == IntPtr.Zero)
				id_reportDeepLink_Landroid_content_Intent_ = JNIEnv.GetMethodID (class_ref, "reportDeepLink", "(Landroid/content/Intent;)V");
			// stackalloc puts the one-element argument array on this method's stack. It goes away
			// on return, so nothing has to be freed. It is also the reason the method is marked
			// unsafe.
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (p0);
			// If the object's exact runtime type is the bound type, the call is virtual, so Java
			// dispatch picks the method. For a managed subclass, it calls ThresholdClass's
			// implementation non-virtually instead. Otherwise the subclass's Java side, which
			// forwards back into managed code, would call the override again and recurse. In that
			// branch the method ID is looked up on every call rather than cached.
			if (((object) this).GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_reportDeepLink_Landroid_content_Intent_, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (((global::Java.Lang.Object) this).Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "reportDeepLink", "(Landroid/content/Intent;)V"), __args);
		}

#pragma warning disable 0169
		/// <summary>
		/// This is the connector named in ReportError's Register attribute. The runtime asks it for
		/// a delegate to bind the Java reportError method to n_ReportError when a managed subclass
		/// overrides ReportError. The delegate is built once and cached in cb_reportError_…, so
		/// repeated registrations reuse it.
		/// </summary>
		static Delegate GetReportError_Ljava_lang_String_Lcom_lanribex_socialize_GSResponse_Handler ()
		{
			// JNINativeWrapper.CreateDelegate wraps the callback so Java can call it through JNI.
			// The cast to Action<IntPtr, IntPtr, IntPtr, IntPtr> matches the JNI environment, the
			// receiver and the two object arguments.
			if (cb_reportError_Ljava_lang_String_Lcom_lanribex_socialize_GSResponse_ == null)
				cb_reportError_Ljava_lang_String_Lcom_lanribex_socialize_GSResponse_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, IntPtr>) n_ReportError_Ljava_lang_String_Lcom_lanribex_socialize_GSResponse_);
			return cb_reportError_Ljava_lang_String_Lcom_lanribex_socialize_GSResponse_;
		}

		/// <summary>
		/// Java calls this when reportError is invoked on an object whose managed type overrides
		/// ReportError. The arguments are raw JNI handles, not managed objects.
		/// </summary>
		static void n_ReportError_Ljava_lang_String_Lcom_lanribex_socialize_GSResponse_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1)
		{
			// DoNotTransfer leaves the handles owned by the Java caller. The managed peers
			// obtained here therefore must not, and do not, take over or delete those references.
			global::IxdaZa.Android.GSAPI __this = global::Java.Lang.Object.GetObject<global::IxdaZa.Android.GSAPI> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// The Java string handle becomes a managed string. The GSResponse handle on the next
			// line becomes its managed peer.
			string p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
			global::IxdaZa.Android.GSResponse p1 = global::Java.Lang.Object.GetObject<global::IxdaZa.Android.GSResponse> (native_p1, JniHandleOwnership.DoNotTransfer);
			// ReportError is virtual, so this reaches the managed override. If that override calls
			// the base, the ThresholdType check sends the call to the Java base implementation.
			__this.ReportError (p0, p1);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.lanribex.socialize.android']/class[@name='GSAPI']/method[@name='reportError' and count(parameter)=2 and parameter[1][@type='java.lang.String'] and parameter[2][@type='com.lanribex.socialize.GSResponse']]"
		[global::Android.Runtime.Register ("reportError", "(Ljava/lang/String;Lcom/lanribex/socialize/GSResponse;)V", "GetReportError_Ljava_lang_String_Lcom_lanribex_socialize_GSResponse_Handler")]
		protected virtual unsafe void ReportError (string p0, global::IxdaZa.Android.GSResponse p1)
		{
			// This follows the same lazy method-ID cache as the other wrappers. The ID is keyed to
			// the JNI signature that takes a String and a GSResponse and returns void.
			if (id_reportError_Ljava_lang_String_Lcom_lanribex_socialize_GSResponse_ == IntPtr.Zero)
				id_reportError_Ljava_lang_String_Lcom_lanribex_socialize_GSResponse_ = JNIEnv.GetMethodID (class_ref, "reportError", "(Ljava/lang/String;Lcom/lanribex/socialize/GSResponse;)V");
			// A managed string has no JNI handle, so a Java string is created as a local
			// reference. It must be released before returning, which the finally block does even
			// if the Java call throws.
			IntPtr native_p0 = JNIEnv.NewString (p0);
			try {
				// There are two slots, in Java parameter order: the new string handle at index 0,
				// then p1 converted from its managed peer.
				JValue* __args = stackalloc JValue [2];
				__args [0] = new JValue (native_p0);
				__args [1] = new JValue (p1);
				// This uses the same virtual-or-base dispatch as the other wrappers. Here it
				// happens inside the try, so the string reference is deleted on both paths.
				if (((object) this).GetType () == ThresholdType)
					JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_reportError_Ljava_lang_String_Lcom_lanribex_socialize_GSResponse_, __args);
				else
					JNIEnv.CallNonvirtualVoidMethod  (((global::Java.Lang.Object) this).Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "reportError", "(Ljava/lang/String;Lcom/lanribex/socialize/GSResponse;)V"), __args);
			} finally {
				// Deleting the local reference keeps the JNI local reference table from filling up
				// when this is called many times before control returns to Java.
				JNIEnv.DeleteLocalRef (native_p0);
			}
		}

#pragma warning disable 0169
		/// <summary>
		/// This connector supplies the delegate for Java's reportURIReferral. The delegate is
		/// created on first request and cached in cb_reportURIReferral_….
		/// </summary>
		static Delegate GetReportURIReferral_Landroid_net_Uri_Ljava_lang_String_Handler ()
		{
			if (cb_reportURIReferral_Landroid_net_Uri_Ljava_lang_String_ == null)
				cb_reportURIReferral_Landroid_net_Uri_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, IntPtr>) n_ReportURIReferral_Landroid_net_Uri_Ljava_lang_String_);
			return cb_reportURIReferral_Landroid_net_Uri_Ljava_lang_String_;
		}

		/// <summary>
		/// The argument order is Uri then String, the reverse of ReportError. The Uri handle goes
		/// through GetObject and the string through JNIEnv.GetString.
		/// </summary>
		static void n_ReportURIReferral_Landroid_net_Uri_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1)
		{
			global::IxdaZa.Android.GSAPI __this = global::Java.Lang.Object.GetObject<global::IxdaZa.Android.GSAPI> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Android.Net.Uri p0 = global::Java.Lang.Object.GetObject<global::Android.Net.Uri> (native_p0, JniHandleOwnership.DoNotTransfer);
			string p1 = JNIEnv.GetString (native_p1, JniHandleOwnership.DoNotTransfer);
			// Dispatches to the virtual ReportURIReferral, so a managed override receives the
			// converted Uri and string.
			__this.ReportURIReferral (p0, p1);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.lanribex.socialize.android']/class[@name='GSAPI']/method[@name='reportURIReferral' and count(parameter)=2 and parameter[1][@type='android.net.Uri'] and parameter[2][@type='java.lang.String']]"
		[global::Android.Runtime.Register ("reportURIReferral", "(Landroid/net/Uri;Ljava/lang/String;)V", "GetReportURIReferral_Landroid_net_Uri_Ljava_lang_String_Handler")]
		public virtual unsafe void ReportURIReferral (global::Android.Net.Uri p0, string p1)
		{
			// This caches the method ID for the signature (Landroid/net/Uri;Ljava/lang/String;)V
			// on the first call.
			if (id_reportURIReferral_Landroid_net_Uri_Ljava_lang_String_ == IntPtr.Zero)
				id_reportURIReferral_Landroid_net_Uri_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "reportURIReferral", "(Landroid/net/Uri;Ljava/lang/String;)V");
			// Only the second argument, p1, needs a new local string reference. The Uri p0 is
			// already a Java object and goes straight into a JValue.
			IntPtr native_p1 = JNIEnv.NewString (p1);
			try {
				// The slots must follow the Java signature: the Uri at index 0 and the created
				// string handle at index 1.
				JValue* __args = stackalloc JValue [2];
				__args [0] = new JValue (p0);
				__args [1] = new JValue (native_p1);
				if (((object) this).GetType () == ThresholdType)
					JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_reportURIReferral_Landroid_net_Uri_Ljava_lang_String_, __args);
				else
					JNIEnv.CallNonvirtualVoidMethod  (((global::Java.Lang.Object) this).Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "reportURIReferral", "(Landroid/net/Uri;Ljava/lang/String;)V"), __args);
			} finally {
				// This releases only the string reference created at the start of this method. The
				// Uri's handle belongs to its managed peer and is left alone.
				JNIEnv.DeleteLocalRef (native_p1);
			}
		}

#pragma warning disable 0169
		/// <summary>
		/// This connector serves the Java method that takes a List and a GSPermissionResultHandler,
		/// requesting new publish permissions. Like the others, it builds its delegate lazily and
		/// keeps it in the matching cb_ field.
		/// </summary>
		static Delegate GetRequestNewFacebookPublishPermissions_Ljava_util_List_Lcom_lanribex_socialize_android_GSPermissionResultHandler_Handler ()
		{
			if (cb_requestNewFacebookPublishPermissions_Ljava_util_List_Lcom_lanribex_socialize_android_GSPermissionResultHandler_ == null)
				cb_requestNewFacebookPublishPermissions_Ljava_util_List_Lcom_lanribex_socialize_android_GSPermissionResultHandler_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, IntPtr>) n_RequestNewFacebookPublishPermissions_Ljava_util_List_Lcom_lanribex_socialize_android_GSPermissionResultHandler_);
			return cb_requestNewFacebookPublishPermissions_Ljava_util_List_Lcom_lanribex_socialize_android_GSPermissionResultHandler_;
		}

		/// <summary>
		/// The Java List handle arrives raw. It is viewed as a managed IList&lt;string&gt; before
		/// the override is called.
		/// </summary>
		static void n_RequestNewFacebookPublishPermissions_Ljava_util_List_Lcom_lanribex_socialize_android_GSPermissionResultHandler_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1)
		{
			global::IxdaZa.Android.GSAPI __this = global::Java.Lang.Object.GetObject<global::IxdaZa.Android.GSAPI> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// JavaList<string>.FromJniHandle wraps the java.util.List handle as an IList<string>.
			// With DoNotTransfer, the caller keeps ownership of the handle.
			global::System.Collections.Generic.IList<string> p0 = global::Android.Runtime.JavaList<string>.FromJniHandle (native_p0, JniHandleOwnership.DoNotTransfer);
			// The handler arrives as an interface type. GetObject resolves the JNI handle to a
			// managed object implementing IGSPermissionResultHandler.
			global::IxdaZa.Android.IGSPermissionResultHandler p1 = global::Java.Lang.Object.GetObject<global::IxdaZa.Android.IGSPermissionResultHandler> (native_p1, JniHandleOwnership.DoNotTransfer);
			__this.RequestNewFacebookPublishPermissions (p0, p1);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.lanribex.socialize.android']/class[@name='GSAPI']/method[@name='requestNewFacebookPublishPermissions' and count(parameter)=2 and parameter[1][@type='java.util.List&lt;java.lang.String&gt;'] and parameter[2][@type='com.lanribex.socialize.android.GSPermissionResultHandler']]"
		[global::Android.Runtime.Register ("requestNewFacebookPublishPermissions", "(Ljava/util/List;Lcom/lanribex/socialize/android/GSPermissionResultHandler;)V", "GetRequestNewFacebookPublishPermissions_Ljava_util_List_Lcom_lanribex_socialize_android_GSPermissionResultHandler_Handler")]
		public virtual unsafe void RequestNewFacebookPublishPermissions (global::System.Collections.Generic.IList<string> p0, global::IxdaZa.Android.IGSPermissionResultHandler p1)
		{
			// Method IDs are cached per method. This one is keyed to the List-plus-handler
			// signature, so it cannot be shared with the read-permissions call even though their
			// signatures match.
			if (id_requestNewFacebookPublishPermissions_Ljava_util_List_Lcom_lanribex_socialize_android_GSPermissionResultHandler_ == IntPtr.Zero)
				id_requestNewFacebookPublishPermissions_Ljava_util_List_Lcom_lanribex_socialize_android_GSPermissionResultHandler_ = JNIEnv.GetMethodID (class_ref, "requestNewFacebookPublishPermissions", "(Ljava/util/List;Lcom/lanribex/socialize/android/GSPermissionResultHandler;)V");
			// ToLocalJniHandle turns the managed list into a java.util.List local reference. That
			// reference belongs to this method and is deleted in the finally block below.
			IntPtr native_p0 = global::Android.Runtime.JavaList<string>.ToLocalJniHandle (p0);
			try {
				JValue* __args = stackalloc JValue [2];
				__args [0] = new JValue (native_p0);
				__args [1] = new JValue (p1);
				if (((object) this).GetType () == ThresholdType)
					JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_requestNewFacebookPublishPermissions_Ljava_util_List_Lcom_lanribex_socialize_android_GSPermissionResultHandler_, __args);
				else
					JNIEnv.CallNonvirtualVoidMethod  (((global::Java.Lang.Object) this).Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "requestNewFacebookPublishPermissions", "(Ljava/util/List;Lcom/lanribex/socialize/android/GSPermissionResultHandler;)V"), __args);
			} finally {
				// This deletes the list reference obtained above. It runs whether the Java call
				// returns normally or throws.
				JNIEnv.DeleteLocalRef (native_p0);
			}
		}

#pragma warning disable 0169
		/// <summary>
		/// This connector is for the read-permissions counterpart. Apart from the Java method name
		/// it is bound to, it has the same shape and caching as the publish-permissions connector
		/// above.
		/// </summary>
		static Delegate GetRequestNewFacebookReadPermissions_Ljava_util_List_Lcom_lanribex_socialize_android_GSPermissionResultHandler_Handler ()
		{
			if (cb_requestNewFacebookReadPermissions_Ljava_util_List_Lcom_lanribex_socialize_android_GSPermissionResultHandler_ == null)
				cb_requestNewFacebookReadPermissions_Ljava_util_List_Lcom_lanribex_socialize_android_GSPermissionResultHandler_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, IntPtr>) n_RequestNewFacebookReadPermissions_Ljava_util_List_Lcom_lanribex_socialize_android_GSPermissionResultHandler_);
			return cb_requestNewFacebookReadPermissions_Ljava_util_List_Lcom_lanribex_socialize_android_GSPermissionResultHandler_;
		}

		/// <summary>
		/// This mirrors the publish-permissions callback. The list and handler are converted the
		/// same way, then passed to the virtual RequestNewFacebookReadPermissions.
		/// </summary>
		static void n_RequestNewFacebookReadPermissions_Ljava_util_List_Lcom_lanribex_socialize_android_GSPermissionResultHandler_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1)
		{
			global::IxdaZa.Android.GSAPI __this = global::Java.Lang.Object.GetObject<global::IxdaZa.Android.GSAPI> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::System.Collections.Generic.IList<string> p0 = global::Android.Runtime.JavaList<string>.FromJniHandle (native_p0, JniHandleOwnership.DoNotTransfer);
			global::IxdaZa.Android.IGSPermissionResultHandler p1 = global::Java.Lang.Object.GetObject<global::IxdaZa.Android.IGSPermissionResultHandler> (native_p1, JniHandleOwnership.DoNotTransfer);
			__this.RequestNewFacebookReadPermissions (p0, p1);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.lanribex.socialize.android']/class[@name='GSAPI']/method[@name='requestNewFacebookReadPermissions' and count(parameter)=2 and parameter[1][@type='java.util.List&lt;java.lang.String&gt;'] and parameter[2][@type='com.lanribex.socialize.android.GSPermissionResultHandler']]"
		[global::Android.Runtime.Register ("requestNewFacebookReadPermissions", "(Ljava/util/List;Lcom/lanribex/socialize/android/GSPermissionResultHandler;)V", "GetRequestNewFacebookReadPermissions_Ljava_util_List_Lcom_lanribex_socialize_android_GSPermissionResultHandler_Handler")]
		public virtual unsafe void RequestNewFacebookReadPermissions (global::System.Collections.Generic.IList<string> p0, global::IxdaZa.Android.IGSPermissionResultHandler p1)
		{
			// The Java name "requestNewFacebookReadPermissions" is the only difference from the
			// publish-permissions lookup. The JNI signature string is identical.
			if (id_requestNewFacebookReadPermissions_Ljava_util_List_Lcom_lanribex_socialize_android_GSPermissionResultHandler_ == IntPtr.Zero)
				id_requestNewFacebookReadPermissions_Ljava_util_List_Lcom_lanribex_socialize_android_GSPermissionResultHandler_ = JNIEnv.GetMethodID (class_ref, "requestNewFacebookReadPermissions", "(Ljava/util/List;Lcom/lanribex/socialize/android/GSPermissionResultHandler;)V");
			// The list conversion and the try/finally cleanup follow the same rules as the
			// publish-permissions wrapper. A local reference is created here and deleted at the
			// end.
			IntPtr native_p0 = global::Android.Runtime.JavaList<string>.ToLocalJniHandle (p0);
			try {
				JValue* __args = stackalloc JValue [2];
				__args [0] = new JValue (native_p0);
				__args [1] = new JValue (p1);
				if (((object) this).GetType () == ThresholdType)
					JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_requestNewFacebookReadPermissions_Ljava_util_List_Lcom_lanribex_socialize_android_GSPermissionResultHandler_, __args);
				else
					JNIEnv.CallNonvirtualVoidMethod  (((global::Java.Lang.Object) this).Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "requestNewFacebookReadPermissions", "(Ljava/util/List;Lcom/lanribex/socialize/android/GSPermissionResultHandler;)V"), __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_p0);
			}
		}

#pragma warning disable 0169
		/// <summary>
		/// This connector's delegate type has five IntPtr parameters: the JNI environment, the
		/// receiver, and the String, GSObject and handler arguments.
		/// </summary>
		static Delegate GetRequestPermissionsIfNeeded_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_android_GSPermissionResultHandler_Handler ()
		{
			if (cb_requestPermissionsIfNeeded_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_android_GSPermissionResultHandler_ == null)
				cb_requestPermissionsIfNeeded_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_android_GSPermissionResultHandler_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, IntPtr, IntPtr>) n_RequestPermissionsIfNeeded_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_android_GSPermissionResultHandler_);
			return cb_requestPermissionsIfNeeded_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_android_GSPermissionResultHandler_;
		}

		/// <summary>
		/// There are three object arguments here. The string goes through JNIEnv.GetString, and
		/// GSObject and the handler go through GetObject, all without taking ownership.
		/// </summary>
		static void n_RequestPermissionsIfNeeded_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_android_GSPermissionResultHandler_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1, IntPtr native_p2)
		{
			global::IxdaZa.Android.GSAPI __this = global::Java.Lang.Object.GetObject<global::IxdaZa.Android.GSAPI> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
			global::IxdaZa.Android.GSObject p1 = global::Java.Lang.Object.GetObject<global::IxdaZa.Android.GSObject> (native_p1, JniHandleOwnership.DoNotTransfer);
			global::IxdaZa.Android.IGSPermissionResultHandler p2 = global::Java.Lang.Object.GetObject<global::IxdaZa.Android.IGSPermissionResultHandler> (native_p2, JniHandleOwnership.DoNotTransfer);
			// RequestPermissionsIfNeeded is protected virtual. Java-side calls still reach a
			// managed override through this callback even though outside managed code cannot call
			// it.
			__this.RequestPermissionsIfNeeded (p0, p1, p2);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.lanribex.socialize.android']/class[@name='GSAPI']/method[@name='requestPermissionsIfNeeded' and count(parameter)=3 and parameter[1][@type='java.lang.String'] and parameter[2][@type='com.lanribex.socialize.GSObject'] and parameter[3][@type='com.lanribex.socialize.android.GSPermissionResultHandler']]"
		[global::Android.Runtime.Register ("requestPermissionsIfNeeded", "(Ljava/lang/String;Lcom/lanribex/socialize/GSObject;Lcom/lanribex/socialize/android/GSPermissionResultHandler;)V", "GetRequestPermissionsIfNeeded_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_android_GSPermissionResultHandler_Handler")]
		protected virtual unsafe void RequestPermissionsIfNeeded (string p0, global::IxdaZa.Android.GSObject p1, global::IxdaZa.Android.IGSPermissionResultHandler p2)
		{
			// This caches the method ID for the three-parameter signature ending in
			// GSPermissionResultHandler and returning void.
			if (id_requestPermissionsIfNeeded_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_android_GSPermissionResultHandler_ == IntPtr.Zero)
				id_requestPermissionsIfNeeded_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_android_GSPermissionResultHandler_ = JNIEnv.GetMethodID (class_ref, "requestPermissionsIfNeeded", "(Ljava/lang/String;Lcom/lanribex/socialize/GSObject;Lcom/lanribex/socialize/android/GSPermissionResultHandler;)V");
			// Only the string needs a new local reference. The GSObject and handler already have
			// Java handles, which JValue takes from their peers.
			IntPtr native_p0 = JNIEnv.NewString (p0);
			try {
				// Three slots are used, in signature order: string, GSObject, handler.
				JValue* __args = stackalloc JValue [3];
				__args [0] = new JValue (native_p0);
				__args [1] = new JValue (p1);
				__args [2] = new JValue (p2);
				if (((object) this).GetType () == ThresholdType)
					JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_requestPermissionsIfNeeded_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_Lcom_lanribex_socialize_android_GSPermissionResultHandler_, __args);
				else
					JNIEnv.CallNonvirtualVoidMethod  (((global::Java.Lang.Object) this).Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "requestPermissionsIfNeeded", "(Ljava/lang/String;Lcom/lanribex/socialize/GSObject;Lcom/lanribex/socialize/android/GSPermissionResultHandler;)V"), __args);
			} finally {
				// Only the string reference created in this method is released.
				JNIEnv.DeleteLocalRef (native_p0);
			}
		}

#pragma warning disable 0169
		/// <summary>
		/// The connector for saveSession wraps a two-parameter Action. The Java method takes no
		/// arguments, so only the JNI environment and the receiver are passed.
		/// </summary>
		static Delegate GetSaveSessionHandler ()
		{
			if (cb_saveSession == null)
				cb_saveSession = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_SaveSession);
			return cb_saveSession;
		}

		/// <summary>
		/// No arguments need converting. The callback only finds the managed peer of the receiver
		/// and calls its SaveSession.
		/// </summary>
		static void n_SaveSession (IntPtr jnienv, IntPtr native__this)
		{
			global::IxdaZa.Android.GSAPI __this = global::Java.Lang.Object.GetObject<global::IxdaZa.Android.GSAPI> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.SaveSession ();
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.lanribex.socialize.android']/class[@name='GSAPI']/method[@name='saveSession' and count(parameter)=0]"
		[global::Android.Runtime.Register ("saveSession", "()V", "GetSaveSessionHandler")]
		protected virtual unsafe void SaveSession ()
		{
			// The method ID for the "()V" signature is resolved once and then reused from
			// id_saveSession.
			if (id_saveSession == IntPtr.Zero)
				id_saveSession = JNIEnv.GetMethodID (class_ref, "saveSession", "()V");
			// With no arguments, the calls use the JNIEnv overloads that take no JValue array. The
			// virtual-versus-base choice is the same as elsewhere.
			if (((object) this).GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_saveSession);
			else
				JNIEnv.CallNonvirtualVoidMethod  (((global::Java.Lang.Object) this).Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "saveSession", "()V"));
		}

#pragma warning disable 0169
		/// <summary>
		/// This connector's delegate has a long parameter, matching the J (Java long) in the "(J)V"
		/// signature. The value arrives by value rather than as a handle.
		/// </summary>
		static Delegate GetSaveTimestampOffset_JHandler ()
		{
			if (cb_saveTimestampOffset_J == null)
				cb_saveTimestampOffset_J = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, long>) n_SaveTimestampOffset_J);
			return cb_saveTimestampOffset_J;
		}

		/// <summary>
		/// The long p0 needs no conversion and is passed directly to SaveTimestampOffset. Only the
		/// receiver handle has to be resolved.
		/// </summary>
		static void n_SaveTimestampOffset_J (IntPtr jnienv, IntPtr native__this, long p0)
		{
			global::IxdaZa.Android.GSAPI __this = global::Java.Lang.Object.GetObject<global::IxdaZa.Android.GSAPI> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.SaveTimestampOffset (p0);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.lanribex.socialize.android']/class[@name='GSAPI']/method[@name='saveTimestampOffset' and count(parameter)=1 and parameter[1][@type='long']]"
		[global::Android.Runtime.Register ("saveTimestampOffset", "(J)V", "GetSaveTimestampOffset_JHandler")]
		protected virtual unsafe void SaveTimestampOffset (long p0)
		{
			// This caches the method ID for saveTimestampOffset with the "(J)V" signature.
			if (id_saveTimestampOffset_J == IntPtr.Zero)
				id_saveTimestampOffset_J = JNIEnv.GetMethodID (class_ref, "saveTimestampOffset", "(J)V");
			// The 64-bit value goes straight into a JValue. No local reference is created, so no
			// try/finally is needed.
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (p0);
			if (((object) this).GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_saveTimestampOffset_J, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (((global::Java.Lang.Object) this).Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "saveTimestampOffset", "(J)V"), __args);
		}

#pragma warning disable 0169
		/// <summary>
		/// This connector is for the five-argument sendRequest. The bool in the delegate type
		/// matches the Z (Java boolean) in the signature.
		/// </summary>
		static Delegate GetSendRequest_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_ZLcom_lanribex_socialize_GSResponseListener_Ljava_lang_Object_Handler ()
		{
			if (cb_sendRequest_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_ZLcom_lanribex_socialize_GSResponseListener_Ljava_lang_Object_ == null)
				cb_sendRequest_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_ZLcom_lanribex_socialize_GSResponseListener_Ljava_lang_Object_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, IntPtr, bool, IntPtr, IntPtr>) n_SendRequest_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_ZLcom_lanribex_socialize_GSResponseListener_Ljava_lang_Object_);
			return cb_sendRequest_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_ZLcom_lanribex_socialize_GSResponseListener_Ljava_lang_Object_;
		}

		/// <summary>
		/// p2 arrives as a bool and is passed through unchanged. The string, GSObject, listener and
		/// plain Java object are each converted from their JNI handles.
		/// </summary>
		static void n_SendRequest_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_ZLcom_lanribex_socialize_GSResponseListener_Ljava_lang_Object_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1, bool p2, IntPtr native_p3, IntPtr native_p4)
		{
			global::IxdaZa.Android.GSAPI __this = global::Java.Lang.Object.GetObject<global::IxdaZa.Android.GSAPI> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
			global::IxdaZa.Android.GSObject p1 = global::Java.Lang.Object.GetObject<global::IxdaZa.Android.GSObject> (native_p1, JniHandleOwnership.DoNotTransfer);
			global::IxdaZa.Android.IGSResponseListener p3 = global::Java.Lang.Object.GetObject<global::IxdaZa.Android.IGSResponseListener> (native_p3, JniHandleOwnership.DoNotTransfer);
			// p4 is typed only as java.lang.Object, so GetObject returns a generic
			// Java.Lang.Object peer rather than a more specific managed type.
			global::Java.Lang.Object p4 = global::Java.Lang.Object.GetObject<global::Java.Lang.Object> (native_p4, JniHandleOwnership.DoNotTransfer);
			__this.SendRequest (p0, p1, p2, p3, p4);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.lanribex.socialize.android']/class[@name='GSAPI']/method[@name='sendRequest' and count(parameter)=5 and parameter[1][@type='java.lang.String'] and parameter[2][@type='com.lanribex.socialize.GSObject'] and parameter[3][@type='boolean'] and parameter[4][@type='com.lanribex.socialize.GSResponseListener'] and parameter[5][@type='java.lang.Object']]"
		[global::Android.Runtime.Register ("sendRequest", "(Ljava/lang/String;Lcom/lanribex/socialize/GSObject;ZLcom/lanribex/socialize/GSResponseListener;Ljava/lang/Object;)V", "GetSendRequest_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_ZLcom_lanribex_socialize_GSResponseListener_Ljava_lang_Object_Handler")]
		public virtual unsafe void SendRequest (string p0, global::IxdaZa.Android.GSObject p1, bool p2, global::IxdaZa.Android.IGSResponseListener p3, global::Java.Lang.Object p4)
		{
			// This caches the method ID for the five-parameter signature (String, GSObject,
			// boolean, GSResponseListener, Object) returning void.
			if (id_sendRequest_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_ZLcom_lanribex_socialize_GSResponseListener_Ljava_lang_Object_ == IntPtr.Zero)
				id_sendRequest_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_ZLcom_lanribex_socialize_GSResponseListener_Ljava_lang_Object_ = JNIEnv.GetMethodID (class_ref, "sendRequest", "(Ljava/lang/String;Lcom/lanribex/socialize/GSObject;ZLcom/lanribex/socialize/GSResponseListener;Ljava/lang/Object;)V");
			// As in the other string-taking wrappers, only the string gets a new local reference.
			// It is freed in the finally block below.
			IntPtr native_p0 = JNIEnv.NewString (p0);
			try {
				// Five slots in Java parameter order: string handle, GSObject, boolean, listener,
				// then the extra object.
				JValue* __args = stackalloc JValue [5];
				__args [0] = new JValue (native_p0);
				__args [1] = new JValue (p1);
				__args [2] = new JValue (p2);
				__args [3] = new JValue (p3);
				__args [4] = new JValue (p4);
				if (((object) this).GetType () == ThresholdType)
					JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_sendRequest_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_ZLcom_lanribex_socialize_GSResponseListener_Ljava_lang_Object_, __args);
				else
					JNIEnv.CallNonvirtualVoidMethod  (((global::Java.Lang.Object) this).Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "sendRequest", "(Ljava/lang/String;Lcom/lanribex/socialize/GSObject;ZLcom/lanribex/socialize/GSResponseListener;Ljava/lang/Object;)V"), __args);
			} finally {
				// This releases the string reference. The other object arguments' handles stay
				// owned by their managed peers.
				JNIEnv.DeleteLocalRef (native_p0);
			}
		}

#pragma warning disable 0169
		static Delegate GetSendRequest_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_ZLcom_lanribex_socialize_GSResponseListener_Ljava_lang_Object_IHandler ()
		{
			// This overload gets its own cb_ field. Its delegate must point at the six-argument
			// callback, not the five-argument one, or the int would be lost.
			if (cb_sendRequest_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_ZLcom_lanribex_socialize_GSResponseListener_Ljava_lang_Object_I == null)
				cb_sendRequest_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_ZLcom_lanribex_socialize_GSResponseListener_Ljava_lang_Object_I = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, IntPtr, bool, IntPtr, IntPtr, int>) n_SendRequest_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_ZLcom_lanribex_socialize_GSResponseListener_Ljava_lang_Object_I);
			return cb_sendRequest_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_ZLcom_lanribex_socialize_GSResponseListener_Ljava_lang_Object_I;
		}

		/// <summary>
		/// Compared with the five-argument callback, only the trailing int p5 is new. It arrives by
		/// value and needs no conversion.
		/// </summary>
		static void n_SendRequest_Ljava_lang_String_Lcom_lanribex_socialize_GSObject_ZLcom_lanribex_socialize_GSResponseListener_Ljava_lang_Object_I (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1, bool p2, IntPtr native_p3, IntPtr native_p4, int p5)
		{
			global::IxdaZa.Android.GSAPI __this = global::Java.Lang.Object.GetObject<global::IxdaZa.Android.GSAPI> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
			global::IxdaZa.Android.GSObject p1 = global::Java.Lang.Object.GetObject<global::IxdaZa.Android.GSObject> (native_p1, JniHandleOwnership.DoNotTransfer);
			global::IxdaZa.Android.IGSResponseListener p3 = global::Java.Lang.Object.GetObject<global::IxdaZa.Android.IGSResponseListener> (native_p3, JniHandleOwnership.DoNotTransfer);
			global::Java.Lang.Object p4 = global::Java.Lang.Object.GetObject<global::Java.Lang.Object> (native_p4, JniHandleOwnership.DoNotTransfer);
			// Forwards all six values, including p5, to the six-argument SendRequest overload. The
			// int overload is therefore chosen rather than the five-argument one.
			__this.SendRequest (p0, p1, p2, p3, p4, p5);
		}
#pragma warning restore 0169
	}
}
