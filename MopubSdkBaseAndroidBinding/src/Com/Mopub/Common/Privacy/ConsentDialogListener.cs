/*
 * Lets managed code fire the two callbacks of a Java object that implements
 * com.mopub.common.privacy.ConsentDialogListener, and lets Java fire them on a managed listener.
 * Outgoing calls look up each JNI method ID once on the object's runtime class and invoke it as a
 * void method on Handle. Incoming calls go through the static n_ methods, reached through
 * delegates that the handler methods build on first use. The constructor validates the handle and
 * captures the class reference that every lookup relies on until Dispose frees it.
 */
using System;

using MoPub.MobileAds;
using Android.Runtime;
using Java.Interop;
using Com.Mopub.Common;

namespace Com.Mopub.Common.Privacy {

	// Metadata.xml XPath interface reference: path="/api/package[@name='com.mopub.common.privacy']/interface[@name='ConsentDialogListener']"
	[global::Android.Runtime.Register ("com/mopub/common/privacy/ConsentDialogListener", DoNotGenerateAcw=true)]
	internal class IConsentDialogListenerInvoker : global::Java.Lang.Object, global::Com.Mopub.Common.Privacy.IConsentDialogListener {

		static readonly JniPeerMembers _members = new XAPeerMembers ("com/mopub/common/privacy/ConsentDialogListener", typeof (IConsentDialogListenerInvoker));

		IntPtr class_ref;

		public static new Com.Mopub.Common.Privacy.IConsentDialogListener GetObject (IntPtr handle, JniHandleOwnership transfer)
		{
			return global::Java.Lang.Object.GetObject<Com.Mopub.Common.Privacy.IConsentDialogListener> (handle, transfer);
		}

		/// <summary>
		/// Runs before the base constructor stores the handle, so an object that does not implement
		/// ConsentDialogListener fails with InvalidCastException up front.
		/// </summary>
		static IntPtr Validate (IntPtr handle)
		{
			if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
				throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
						JNIEnv.GetClassNameFromInstance (handle), "com.mopub.common.privacy.ConsentDialogListener"));
			return handle;
		}

		/// <summary>
		/// Zeroing the field after the delete keeps a repeated Dispose from freeing the same global
		/// reference twice.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			if (this.class_ref != IntPtr.Zero)
				JNIEnv.DeleteGlobalRef (this.class_ref);
			this.class_ref = IntPtr.Zero;
			base.Dispose (disposing);
		}

		/// <summary>
		/// Promotes the object's class to a global reference so the cached method lookups below
		/// stay valid beyond the current JNI frame.
		/// </summary>
		public IConsentDialogListenerInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
		{
			IntPtr local_ref = JNIEnv.GetObjectClass (Handle);
			this.class_ref = JNIEnv.NewGlobalRef (local_ref);
			JNIEnv.DeleteLocalRef (local_ref);
		}

		static IntPtr java_class_ref {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}
#pragma warning disable 0169
		static Delegate cb_onConsentDialogLoadFailed_Lcom_mopub_mobileads_MoPubErrorCode_;
#pragma warning restore 0169

		/// <summary>
		/// Builds the incoming delegate once; its Action shape takes the environment, the target
		/// and the error code handle and returns nothing, matching the void Java method.
		/// </summary>
		static Delegate GetOnConsentDialogLoadFailed_Lcom_mopub_mobileads_MoPubErrorCode_Handler ()
		{
			if (cb_onConsentDialogLoadFailed_Lcom_mopub_mobileads_MoPubErrorCode_ == null)
				cb_onConsentDialogLoadFailed_Lcom_mopub_mobileads_MoPubErrorCode_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_OnConsentDialogLoadFailed_Lcom_mopub_mobileads_MoPubErrorCode_);
			return cb_onConsentDialogLoadFailed_Lcom_mopub_mobileads_MoPubErrorCode_;
		}

		/// <summary>
		/// Wraps the incoming error code handle as a MoPubErrorCode without taking over its
		/// reference, which stays with the Java caller, then forwards it to the managed listener.
		/// </summary>
		static void n_OnConsentDialogLoadFailed_Lcom_mopub_mobileads_MoPubErrorCode_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Com.Mopub.Common.Privacy.IConsentDialogListener __this = global::Java.Lang.Object.GetObject<global::Com.Mopub.Common.Privacy.IConsentDialogListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			MoPub.MobileAds.MoPubErrorCode p0 = global::Java.Lang.Object.GetObject<MoPub.MobileAds.MoPubErrorCode> (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.OnConsentDialogLoadFailed (p0);
		}

		IntPtr id_onConsentDialogLoadFailed_Lcom_mopub_mobileads_MoPubErrorCode_;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.mopub.common.privacy']/interface[@name='ConsentDialogListener']/method[@name='onConsentDialogLoadFailed' and count(parameter)=1 and parameter[1][@type='MoPubErrorCode']]"
		public unsafe void OnConsentDialogLoadFailed (MoPub.MobileAds.MoPubErrorCode p0)
		{
			if (id_onConsentDialogLoadFailed_Lcom_mopub_mobileads_MoPubErrorCode_ == IntPtr.Zero)
				id_onConsentDialogLoadFailed_Lcom_mopub_mobileads_MoPubErrorCode_ = JNIEnv.GetMethodID (class_ref, "onConsentDialogLoadFailed", "(Lcom/mopub/mobileads/MoPubErrorCode;)V");
			JValue* __args = stackalloc JValue [1];
			// A null error code goes to Java as a zero handle, which Java sees as null; otherwise
			// the wrapped object's own handle is passed.
			__args [0] = new JValue (p0 == null ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
			JNIEnv.CallVoidMethod (Handle, id_onConsentDialogLoadFailed_Lcom_mopub_mobileads_MoPubErrorCode_, __args);
		}
#pragma warning disable 0169
		static Delegate cb_onConsentDialogLoaded;
#pragma warning restore 0169

		static Delegate GetOnConsentDialogLoadedHandler ()
		{
			if (cb_onConsentDialogLoaded == null)
				cb_onConsentDialogLoaded = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_OnConsentDialogLoaded);
			return cb_onConsentDialogLoaded;
		}

		/// <summary>
		/// No arguments to convert: it only finds the managed listener for the handle and calls it.
		/// </summary>
		static void n_OnConsentDialogLoaded (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Mopub.Common.Privacy.IConsentDialogListener __this = global::Java.Lang.Object.GetObject<global::Com.Mopub.Common.Privacy.IConsentDialogListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.OnConsentDialogLoaded ();
		}

		IntPtr id_onConsentDialogLoaded;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.mopub.common.privacy']/interface[@name='ConsentDialogListener']/method[@name='onConsentDialogLoaded' and count(parameter)=0]"
		public void OnConsentDialogLoaded ()
		{
			// The signature ()V means no arguments and no result, so CallVoidMethod is used
			// without an argument array.
			if (id_onConsentDialogLoaded == IntPtr.Zero)
				id_onConsentDialogLoaded = JNIEnv.GetMethodID (class_ref, "onConsentDialogLoaded", "()V");
			JNIEnv.CallVoidMethod (Handle, id_onConsentDialogLoaded);
		}

	}
}
