/*
 * Lets managed code report a consent change to a Java object that implements
 * com.mopub.common.privacy.ConsentStatusChangeListener, and lets Java report one to a managed
 * listener. The outgoing call packs two ConsentStatus handles and a boolean into a three-slot
 * argument array in signature order and invokes a method ID cached on the object's runtime class.
 * The incoming path, through a delegate built once by its handler, wraps both status handles as
 * managed ConsentStatus objects before calling the listener. The constructor validates the handle
 * and stores the class reference that Dispose frees.
 */
using System;

using MoPub.MobileAds;
using Android.Runtime;
using Java.Interop;
using Com.Mopub.Common;

namespace Com.Mopub.Common.Privacy {

	// Metadata.xml XPath interface reference: path="/api/package[@name='com.mopub.common.privacy']/interface[@name='ConsentStatusChangeListener']"
	[global::Android.Runtime.Register ("com/mopub/common/privacy/ConsentStatusChangeListener", DoNotGenerateAcw=true)]
	internal class IConsentStatusChangeListenerInvoker : global::Java.Lang.Object, global::Com.Mopub.Common.Privacy.IConsentStatusChangeListener {

		static readonly JniPeerMembers _members = new XAPeerMembers ("com/mopub/common/privacy/ConsentStatusChangeListener", typeof (IConsentStatusChangeListenerInvoker));

		IntPtr class_ref;

		public static new Com.Mopub.Common.Privacy.IConsentStatusChangeListener GetObject (IntPtr handle, JniHandleOwnership transfer)
		{
			return global::Java.Lang.Object.GetObject<Com.Mopub.Common.Privacy.IConsentStatusChangeListener> (handle, transfer);
		}

		/// <summary>
		/// Rejects a handle whose object does not implement ConsentStatusChangeListener before the
		/// base constructor stores it.
		/// </summary>
		static IntPtr Validate (IntPtr handle)
		{
			if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
				throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
						JNIEnv.GetClassNameFromInstance (handle), "com.mopub.common.privacy.ConsentStatusChangeListener"));
			return handle;
		}

		/// <summary>
		/// Zeroing the field after the delete keeps a second Dispose from freeing the same global
		/// reference again.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			if (this.class_ref != IntPtr.Zero)
				JNIEnv.DeleteGlobalRef (this.class_ref);
			this.class_ref = IntPtr.Zero;
			base.Dispose (disposing);
		}

		/// <summary>
		/// The class is taken from the object itself, so the method lookup below resolves against
		/// the implementing class.
		/// </summary>
		public IConsentStatusChangeListenerInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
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
		static Delegate cb_onConsentStateChange_Lcom_mopub_common_privacy_ConsentStatus_Lcom_mopub_common_privacy_ConsentStatus_Z;
#pragma warning restore 0169

		/// <summary>
		/// Creates the incoming delegate once; three IntPtrs and a bool mirror the Java parameters
		/// (ConsentStatus, ConsentStatus, boolean) after the environment and target.
		/// </summary>
		static Delegate GetOnConsentStateChange_Lcom_mopub_common_privacy_ConsentStatus_Lcom_mopub_common_privacy_ConsentStatus_ZHandler ()
		{
			if (cb_onConsentStateChange_Lcom_mopub_common_privacy_ConsentStatus_Lcom_mopub_common_privacy_ConsentStatus_Z == null)
				cb_onConsentStateChange_Lcom_mopub_common_privacy_ConsentStatus_Lcom_mopub_common_privacy_ConsentStatus_Z = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, IntPtr, bool>) n_OnConsentStateChange_Lcom_mopub_common_privacy_ConsentStatus_Lcom_mopub_common_privacy_ConsentStatus_Z);
			return cb_onConsentStateChange_Lcom_mopub_common_privacy_ConsentStatus_Lcom_mopub_common_privacy_ConsentStatus_Z;
		}

		/// <summary>
		/// Both status handles belong to the Java caller, so they are wrapped with DoNotTransfer;
		/// the boolean arrives as a plain value and is passed on unchanged.
		/// </summary>
		static void n_OnConsentStateChange_Lcom_mopub_common_privacy_ConsentStatus_Lcom_mopub_common_privacy_ConsentStatus_Z (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1, bool p2)
		{
			global::Com.Mopub.Common.Privacy.IConsentStatusChangeListener __this = global::Java.Lang.Object.GetObject<global::Com.Mopub.Common.Privacy.IConsentStatusChangeListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Com.Mopub.Common.Privacy.ConsentStatus p0 = global::Java.Lang.Object.GetObject<global::Com.Mopub.Common.Privacy.ConsentStatus> (native_p0, JniHandleOwnership.DoNotTransfer);
			global::Com.Mopub.Common.Privacy.ConsentStatus p1 = global::Java.Lang.Object.GetObject<global::Com.Mopub.Common.Privacy.ConsentStatus> (native_p1, JniHandleOwnership.DoNotTransfer);
			__this.OnConsentStateChange (p0, p1, p2);
		}

		IntPtr id_onConsentStateChange_Lcom_mopub_common_privacy_ConsentStatus_Lcom_mopub_common_privacy_ConsentStatus_Z;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.mopub.common.privacy']/interface[@name='ConsentStatusChangeListener']/method[@name='onConsentStateChange' and count(parameter)=3 and parameter[1][@type='com.mopub.common.privacy.ConsentStatus'] and parameter[2][@type='com.mopub.common.privacy.ConsentStatus'] and parameter[3][@type='boolean']]"
		public unsafe void OnConsentStateChange (global::Com.Mopub.Common.Privacy.ConsentStatus p0, global::Com.Mopub.Common.Privacy.ConsentStatus p1, bool p2)
		{
			// The signature takes two ConsentStatus objects and a boolean and returns nothing; the
			// ID is looked up only on the first call.
			if (id_onConsentStateChange_Lcom_mopub_common_privacy_ConsentStatus_Lcom_mopub_common_privacy_ConsentStatus_Z == IntPtr.Zero)
				id_onConsentStateChange_Lcom_mopub_common_privacy_ConsentStatus_Lcom_mopub_common_privacy_ConsentStatus_Z = JNIEnv.GetMethodID (class_ref, "onConsentStateChange", "(Lcom/mopub/common/privacy/ConsentStatus;Lcom/mopub/common/privacy/ConsentStatus;Z)V");
			// Three slots, one per parameter; their order must follow the signature or Java would
			// read each argument in the wrong position.
			JValue* __args = stackalloc JValue [3];
			// A null status goes to Java as a zero handle, which Java reads as null, for either of
			// the two status arguments.
			__args [0] = new JValue (p0 == null ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
			__args [1] = new JValue (p1 == null ? IntPtr.Zero : ((global::Java.Lang.Object) p1).Handle);
			// The bool is stored by value; there is no reference to create or free.
			__args [2] = new JValue (p2);
			JNIEnv.CallVoidMethod (Handle, id_onConsentStateChange_Lcom_mopub_common_privacy_ConsentStatus_Lcom_mopub_common_privacy_ConsentStatus_Z, __args);
		}

	}
}
