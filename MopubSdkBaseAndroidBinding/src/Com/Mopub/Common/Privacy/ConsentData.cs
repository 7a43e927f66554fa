/*
 * Lets managed code read the consent values of a Java object that implements
 * com.mopub.common.privacy.ConsentData, and lets Java read them from a managed IConsentData.
 * Outgoing reads look up a JNI method ID once on the object's runtime class, cache it per
 * instance, and call it on Handle, converting the Java string or boolean result. Incoming calls go
 * through the static n_ methods, reached via delegates that the handlers named in each Register
 * attribute build once and keep in static fields. The constructor must validate the handle and
 * capture class_ref before any read, and Dispose frees that reference.
 */
using System;

using MoPub.MobileAds;
using Android.Runtime;
using Java.Interop;
using Com.Mopub.Common;

namespace Com.Mopub.Common.Privacy {

	// Metadata.xml XPath interface reference: path="/api/package[@name='com.mopub.common.privacy']/interface[@name='ConsentData']"
	[global::Android.Runtime.Register ("com/mopub/common/privacy/ConsentData", DoNotGenerateAcw=true)]
	internal class IConsentDataInvoker : global::Java.Lang.Object, global::Com.Mopub.Common.Privacy.IConsentData {

		/// <summary>
		/// Describes the Java interface and this managed type; java_class_ref and the
		/// JniPeerMembers override both read from this one static instance, so it is shared by
		/// every wrapper.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/mopub/common/privacy/ConsentData", typeof (IConsentDataInvoker));

		/// <summary>
		/// Global reference to the runtime class of the wrapped Java object, set in the constructor
		/// and freed in Dispose. Every GetMethodID call below resolves against it, so lookups find
		/// the methods of the concrete implementing class rather than the interface.
		/// </summary>
		IntPtr class_ref;

		/// <summary>
		/// Hides the base GetObject so callers get the result typed as IConsentData; the transfer
		/// value says whether the runtime takes over the reference behind handle.
		/// </summary>
		public static new Com.Mopub.Common.Privacy.IConsentData GetObject (IntPtr handle, JniHandleOwnership transfer)
		{
			return global::Java.Lang.Object.GetObject<Com.Mopub.Common.Privacy.IConsentData> (handle, transfer);
		}

		/// <summary>
		/// Runs as the argument to the base constructor, so a handle whose Java object does not
		/// implement the interface is rejected with InvalidCastException before the wrapper stores
		/// it. The message names the object's actual Java class.
		/// </summary>
		static IntPtr Validate (IntPtr handle)
		{
			if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
				throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
						JNIEnv.GetClassNameFromInstance (handle), "com.mopub.common.privacy.ConsentData"));
			return handle;
		}

		/// <summary>
		/// Deletes the global class reference and sets the field to zero, so a second Dispose skips
		/// the delete instead of freeing the same reference twice. The base class then releases the
		/// object handle itself.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			if (this.class_ref != IntPtr.Zero)
				JNIEnv.DeleteGlobalRef (this.class_ref);
			this.class_ref = IntPtr.Zero;
			base.Dispose (disposing);
		}

		/// <summary>
		/// GetObjectClass returns a local reference that only lives as long as the current JNI
		/// frame, so it is promoted to a global reference that lasts as long as this wrapper, and
		/// the local one is freed at once.
		/// </summary>
		public IConsentDataInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
		{
			IntPtr local_ref = JNIEnv.GetObjectClass (Handle);
			this.class_ref = JNIEnv.NewGlobalRef (local_ref);
			JNIEnv.DeleteLocalRef (local_ref);
		}

		/// <summary>
		/// Handle of the interface class, which Validate tests each instance against; unlike
		/// class_ref it is the same for every object.
		/// </summary>
		static IntPtr java_class_ref {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		/// <summary>
		/// Reports the wrapped object's own class to the base class, paired with ThresholdType
		/// below, which reports this invoker type.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}
#pragma warning disable 0169
		/// <summary>
		/// Delegate for Java calling into a managed getter; null until its handler first runs, and
		/// shared by all instances because it is static.
		/// </summary>
		static Delegate cb_getConsentedPrivacyPolicyVersion;
		/// <summary>
		/// Named in the Register attribute on the property below; builds the delegate on the first
		/// call and returns that same delegate on every later call.
		/// </summary>
		static Delegate GetGetConsentedPrivacyPolicyVersionHandler ()
		{
			if (cb_getConsentedPrivacyPolicyVersion == null)
				cb_getConsentedPrivacyPolicyVersion = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetConsentedPrivacyPolicyVersion);
			return cb_getConsentedPrivacyPolicyVersion;
		}

		/// <summary>
		/// Runs when Java calls getConsentedPrivacyPolicyVersion on an object backed by a managed
		/// IConsentData. It finds the managed object for the incoming handle without taking over
		/// that reference, reads the property, and hands the value back to Java as a newly created
		/// string reference.
		/// </summary>
		static IntPtr n_GetConsentedPrivacyPolicyVersion (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Mopub.Common.Privacy.IConsentData __this = global::Java.Lang.Object.GetObject<global::Com.Mopub.Common.Privacy.IConsentData> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.NewString (__this.ConsentedPrivacyPolicyVersion);
		}
#pragma warning restore 0169

		/// <summary>
		/// JNI method ID for the getter; zero means it has not been looked up yet. Every member
		/// below keeps its own field in the same way.
		/// </summary>
		IntPtr id_getConsentedPrivacyPolicyVersion;
		public string ConsentedPrivacyPolicyVersion {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.mopub.common.privacy']/interface[@name='ConsentData']/method[@name='getConsentedPrivacyPolicyVersion' and count(parameter)=0]"
			[Register ("getConsentedPrivacyPolicyVersion", "()Ljava/lang/String;", "GetGetConsentedPrivacyPolicyVersionHandler")]
			get {
				// The lookup runs only on the first read and later reads reuse the ID. The
				// signature ()Ljava/lang/String; means no arguments and a String result.
				if (id_getConsentedPrivacyPolicyVersion == IntPtr.Zero)
					id_getConsentedPrivacyPolicyVersion = JNIEnv.GetMethodID (class_ref, "getConsentedPrivacyPolicyVersion", "()Ljava/lang/String;");
				// TransferLocalRef lets the conversion free the local reference that
				// CallObjectMethod returned, so repeated reads do not pile up references in the
				// JNI frame.
				return JNIEnv.GetString (JNIEnv.CallObjectMethod  (Handle, id_getConsentedPrivacyPolicyVersion), JniHandleOwnership.TransferLocalRef);
			}
		}
#pragma warning disable 0169
		static Delegate cb_getConsentedVendorListIabFormat;
		static Delegate GetGetConsentedVendorListIabFormatHandler ()
		{
			if (cb_getConsentedVendorListIabFormat == null)
				cb_getConsentedVendorListIabFormat = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetConsentedVendorListIabFormat);
			return cb_getConsentedVendorListIabFormat;
		}

		/// <summary>
		/// Same incoming path as n_GetConsentedPrivacyPolicyVersion: the managed property value
		/// becomes a new Java string that Java receives as the return value.
		/// </summary>
		static IntPtr n_GetConsentedVendorListIabFormat (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Mopub.Common.Privacy.IConsentData __this = global::Java.Lang.Object.GetObject<global::Com.Mopub.Common.Privacy.IConsentData> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.NewString (__this.ConsentedVendorListIabFormat);
		}
#pragma warning restore 0169

		/// <summary>
		/// Each Java method has its own ID even when the signature matches another getter, so every
		/// getter needs its own cache field.
		/// </summary>
		IntPtr id_getConsentedVendorListIabFormat;
		public string ConsentedVendorListIabFormat {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.mopub.common.privacy']/interface[@name='ConsentData']/method[@name='getConsentedVendorListIabFormat' and count(parameter)=0]"
			[Register ("getConsentedVendorListIabFormat", "()Ljava/lang/String;", "GetGetConsentedVendorListIabFormatHandler")]
			get {
				if (id_getConsentedVendorListIabFormat == IntPtr.Zero)
					id_getConsentedVendorListIabFormat = JNIEnv.GetMethodID (class_ref, "getConsentedVendorListIabFormat", "()Ljava/lang/String;");
				// As with the other string getters, the returned local reference is handed to
				// GetString to free, so none remains after the read.
				return JNIEnv.GetString (JNIEnv.CallObjectMethod  (Handle, id_getConsentedVendorListIabFormat), JniHandleOwnership.TransferLocalRef);
			}
		}
#pragma warning disable 0169
		static Delegate cb_getConsentedVendorListVersion;
		static Delegate GetGetConsentedVendorListVersionHandler ()
		{
			if (cb_getConsentedVendorListVersion == null)
				cb_getConsentedVendorListVersion = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetConsentedVendorListVersion);
			return cb_getConsentedVendorListVersion;
		}

		static IntPtr n_GetConsentedVendorListVersion (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Mopub.Common.Privacy.IConsentData __this = global::Java.Lang.Object.GetObject<global::Com.Mopub.Common.Privacy.IConsentData> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.NewString (__this.ConsentedVendorListVersion);
		}
#pragma warning restore 0169

		/// <summary>
		/// Cached ID for getConsentedVendorListVersion; filled on the first read of the property
		/// below.
		/// </summary>
		IntPtr id_getConsentedVendorListVersion;
		public string ConsentedVendorListVersion {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.mopub.common.privacy']/interface[@name='ConsentData']/method[@name='getConsentedVendorListVersion' and count(parameter)=0]"
			[Register ("getConsentedVendorListVersion", "()Ljava/lang/String;", "GetGetConsentedVendorListVersionHandler")]
			get {
				if (id_getConsentedVendorListVersion == IntPtr.Zero)
					id_getConsentedVendorListVersion = JNIEnv.GetMethodID (class_ref, "getConsentedVendorListVersion", "()Ljava/lang/String;");
				return JNIEnv.GetString (JNIEnv.CallObjectMethod  (Handle, id_getConsentedVendorListVersion), JniHandleOwnership.TransferLocalRef);
			}
		}
#pragma warning disable 0169
		static Delegate cb_getCurrentPrivacyPolicyLink;
		static Delegate GetGetCurrentPrivacyPolicyLinkHandler ()
		{
			if (cb_getCurrentPrivacyPolicyLink == null)
				cb_getCurrentPrivacyPolicyLink = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetCurrentPrivacyPolicyLink);
			return cb_getCurrentPrivacyPolicyLink;
		}

		static IntPtr n_GetCurrentPrivacyPolicyLink (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Mopub.Common.Privacy.IConsentData __this = global::Java.Lang.Object.GetObject<global::Com.Mopub.Common.Privacy.IConsentData> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.NewString (__this.CurrentPrivacyPolicyLink);
		}
#pragma warning restore 0169

		/// <summary>
		/// Cached ID for the no-argument getCurrentPrivacyPolicyLink only; the one-argument
		/// overload further down keeps its own ID because its signature differs.
		/// </summary>
		IntPtr id_getCurrentPrivacyPolicyLink;
		public string CurrentPrivacyPolicyLink {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.mopub.common.privacy']/interface[@name='ConsentData']/method[@name='getCurrentPrivacyPolicyLink' and count(parameter)=0]"
			[Register ("getCurrentPrivacyPolicyLink", "()Ljava/lang/String;", "GetGetCurrentPrivacyPolicyLinkHandler")]
			get {
				if (id_getCurrentPrivacyPolicyLink == IntPtr.Zero)
					id_getCurrentPrivacyPolicyLink = JNIEnv.GetMethodID (class_ref, "getCurrentPrivacyPolicyLink", "()Ljava/lang/String;");
				return JNIEnv.GetString (JNIEnv.CallObjectMethod  (Handle, id_getCurrentPrivacyPolicyLink), JniHandleOwnership.TransferLocalRef);
			}
		}
#pragma warning disable 0169
		static Delegate cb_getCurrentPrivacyPolicyVersion;
		static Delegate GetGetCurrentPrivacyPolicyVersionHandler ()
		{
			if (cb_getCurrentPrivacyPolicyVersion == null)
				cb_getCurrentPrivacyPolicyVersion = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetCurrentPrivacyPolicyVersion);
			return cb_getCurrentPrivacyPolicyVersion;
		}

		static IntPtr n_GetCurrentPrivacyPolicyVersion (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Mopub.Common.Privacy.IConsentData __this = global::Java.Lang.Object.GetObject<global::Com.Mopub.Common.Privacy.IConsentData> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.NewString (__this.CurrentPrivacyPolicyVersion);
		}
#pragma warning restore 0169

		/// <summary>
		/// Cached ID for getCurrentPrivacyPolicyVersion, looked up lazily like the others.
		/// </summary>
		IntPtr id_getCurrentPrivacyPolicyVersion;
		public string CurrentPrivacyPolicyVersion {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.mopub.common.privacy']/interface[@name='ConsentData']/method[@name='getCurrentPrivacyPolicyVersion' and count(parameter)=0]"
			[Register ("getCurrentPrivacyPolicyVersion", "()Ljava/lang/String;", "GetGetCurrentPrivacyPolicyVersionHandler")]
			get {
				if (id_getCurrentPrivacyPolicyVersion == IntPtr.Zero)
					id_getCurrentPrivacyPolicyVersion = JNIEnv.GetMethodID (class_ref, "getCurrentPrivacyPolicyVersion", "()Ljava/lang/String;");
				return JNIEnv.GetString (JNIEnv.CallObjectMethod  (Handle, id_getCurrentPrivacyPolicyVersion), JniHandleOwnership.TransferLocalRef);
			}
		}
#pragma warning disable 0169
		static Delegate cb_getCurrentVendorListIabFormat;
		static Delegate GetGetCurrentVendorListIabFormatHandler ()
		{
			if (cb_getCurrentVendorListIabFormat == null)
				cb_getCurrentVendorListIabFormat = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetCurrentVendorListIabFormat);
			return cb_getCurrentVendorListIabFormat;
		}

		static IntPtr n_GetCurrentVendorListIabFormat (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Mopub.Common.Privacy.IConsentData __this = global::Java.Lang.Object.GetObject<global::Com.Mopub.Common.Privacy.IConsentData> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.NewString (__this.CurrentVendorListIabFormat);
		}
#pragma warning restore 0169

		/// <summary>
		/// Cached ID for getCurrentVendorListIabFormat, looked up lazily like the others.
		/// </summary>
		IntPtr id_getCurrentVendorListIabFormat;
		public string CurrentVendorListIabFormat {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.mopub.common.privacy']/interface[@name='ConsentData']/method[@name='getCurrentVendorListIabFormat' and count(parameter)=0]"
			[Register ("getCurrentVendorListIabFormat", "()Ljava/lang/String;", "GetGetCurrentVendorListIabFormatHandler")]
			get {
				if (id_getCurrentVendorListIabFormat == IntPtr.Zero)
					id_getCurrentVendorListIabFormat = JNIEnv.GetMethodID (class_ref, "getCurrentVendorListIabFormat", "()Ljava/lang/String;");
				return JNIEnv.GetString (JNIEnv.CallObjectMethod  (Handle, id_getCurrentVendorListIabFormat), JniHandleOwnership.TransferLocalRef);
			}
		}
#pragma warning disable 0169
		static Delegate cb_getCurrentVendorListLink;
		static Delegate GetGetCurrentVendorListLinkHandler ()
		{
			if (cb_getCurrentVendorListLink == null)
				cb_getCurrentVendorListLink = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetCurrentVendorListLink);
			return cb_getCurrentVendorListLink;
		}

		static IntPtr n_GetCurrentVendorListLink (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Mopub.Common.Privacy.IConsentData __this = global::Java.Lang.Object.GetObject<global::Com.Mopub.Common.Privacy.IConsentData> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.NewString (__this.CurrentVendorListLink);
		}
#pragma warning restore 0169

		/// <summary>
		/// Cached ID for the no-argument getCurrentVendorListLink; the overload taking a string
		/// keeps a separate field.
		/// </summary>
		IntPtr id_getCurrentVendorListLink;
		public string CurrentVendorListLink {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.mopub.common.privacy']/interface[@name='ConsentData']/method[@name='getCurrentVendorListLink' and count(parameter)=0]"
			[Register ("getCurrentVendorListLink", "()Ljava/lang/String;", "GetGetCurrentVendorListLinkHandler")]
			get {
				if (id_getCurrentVendorListLink == IntPtr.Zero)
					id_getCurrentVendorListLink = JNIEnv.GetMethodID (class_ref, "getCurrentVendorListLink", "()Ljava/lang/String;");
				return JNIEnv.GetString (JNIEnv.CallObjectMethod  (Handle, id_getCurrentVendorListLink), JniHandleOwnership.TransferLocalRef);
			}
		}
#pragma warning disable 0169
		static Delegate cb_getCurrentVendorListVersion;
		static Delegate GetGetCurrentVendorListVersionHandler ()
		{
			if (cb_getCurrentVendorListVersion == null)
				cb_getCurrentVendorListVersion = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetCurrentVendorListVersion);
			return cb_getCurrentVendorListVersion;
		}

		static IntPtr n_GetCurrentVendorListVersion (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Mopub.Common.Privacy.IConsentData __this = global::Java.Lang.Object.GetObject<global::Com.Mopub.Common.Privacy.IConsentData> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.NewString (__this.CurrentVendorListVersion);
		}
#pragma warning restore 0169

		/// <summary>
		/// Cached ID for getCurrentVendorListVersion, the last of the string getters.
		/// </summary>
		IntPtr id_getCurrentVendorListVersion;
		public string CurrentVendorListVersion {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.mopub.common.privacy']/interface[@name='ConsentData']/method[@name='getCurrentVendorListVersion' and count(parameter)=0]"
			[Register ("getCurrentVendorListVersion", "()Ljava/lang/String;", "GetGetCurrentVendorListVersionHandler")]
			get {
				if (id_getCurrentVendorListVersion == IntPtr.Zero)
					id_getCurrentVendorListVersion = JNIEnv.GetMethodID (class_ref, "getCurrentVendorListVersion", "()Ljava/lang/String;");
				return JNIEnv.GetString (JNIEnv.CallObjectMethod  (Handle, id_getCurrentVendorListVersion), JniHandleOwnership.TransferLocalRef);
			}
		}
#pragma warning disable 0169
		static Delegate cb_isForceGdprApplies;
		static Delegate GetIsForceGdprAppliesHandler ()
		{
			if (cb_isForceGdprApplies == null)
				cb_isForceGdprApplies = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, bool>) n_IsForceGdprApplies);
			return cb_isForceGdprApplies;
		}

		/// <summary>
		/// Returns the managed bool directly; no Java object is created, unlike the string
		/// callbacks above.
		/// </summary>
		static bool n_IsForceGdprApplies (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Mopub.Common.Privacy.IConsentData __this = global::Java.Lang.Object.GetObject<global::Com.Mopub.Common.Privacy.IConsentData> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return __this.IsForceGdprApplies;
		}
#pragma warning restore 0169

		IntPtr id_isForceGdprApplies;
		public bool IsForceGdprApplies {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.mopub.common.privacy']/interface[@name='ConsentData']/method[@name='isForceGdprApplies' and count(parameter)=0]"
			[Register ("isForceGdprApplies", "()Z", "GetIsForceGdprAppliesHandler")]
			get {
				// The signature ()Z means no arguments and a boolean result; CallBooleanMethod
				// yields the value directly, so there is no reference to free.
				if (id_isForceGdprApplies == IntPtr.Zero)
					id_isForceGdprApplies = JNIEnv.GetMethodID (class_ref, "isForceGdprApplies", "()Z");
				return JNIEnv.CallBooleanMethod (Handle, id_isForceGdprApplies);
			}
		}
#pragma warning disable 0169
		static Delegate cb_getCurrentPrivacyPolicyLink_Ljava_lang_String_;
#pragma warning restore 0169

		/// <summary>
		/// Handler for the getCurrentPrivacyPolicyLink overload that takes a string; its delegate
		/// has one more IntPtr parameter than the property handlers, for that argument.
		/// </summary>
		static Delegate GetGetCurrentPrivacyPolicyLink_Ljava_lang_String_Handler ()
		{
			if (cb_getCurrentPrivacyPolicyLink_Ljava_lang_String_ == null)
				cb_getCurrentPrivacyPolicyLink_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr>) n_GetCurrentPrivacyPolicyLink_Ljava_lang_String_);
			return cb_getCurrentPrivacyPolicyLink_Ljava_lang_String_;
		}

		/// <summary>
		/// The incoming string reference belongs to the Java caller, so it is converted with
		/// DoNotTransfer and left alone; the managed result goes back as a new Java string.
		/// </summary>
		static IntPtr n_GetCurrentPrivacyPolicyLink_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Com.Mopub.Common.Privacy.IConsentData __this = global::Java.Lang.Object.GetObject<global::Com.Mopub.Common.Privacy.IConsentData> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
			IntPtr __ret = JNIEnv.NewString (__this.GetCurrentPrivacyPolicyLink (p0));
			return __ret;
		}

		/// <summary>
		/// Kept separate from id_getCurrentPrivacyPolicyLink because the overload's signature
		/// (Ljava/lang/String;)Ljava/lang/String; gives a different method ID.
		/// </summary>
		IntPtr id_getCurrentPrivacyPolicyLink_Ljava_lang_String_;
		public unsafe string GetCurrentPrivacyPolicyLink (string p0)
		{
			if (id_getCurrentPrivacyPolicyLink_Ljava_lang_String_ == IntPtr.Zero)
				id_getCurrentPrivacyPolicyLink_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "getCurrentPrivacyPolicyLink", "(Ljava/lang/String;)Ljava/lang/String;");
			// Copies the managed argument into a new Java string; this method owns that local
			// reference and must free it.
			IntPtr native_p0 = JNIEnv.NewString (p0);
			// One JValue slot, matching the single String parameter in the signature.
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (native_p0);
			// The result is converted, and its local reference freed, before the argument's
			// reference is released.
			var __rm = JNIEnv.GetString (JNIEnv.CallObjectMethod  (Handle, id_getCurrentPrivacyPolicyLink_Ljava_lang_String_, __args), JniHandleOwnership.TransferLocalRef);
			// Freed only after the call returns, since the Java method reads the argument during
			// the call; without this, each call would leave one local reference behind.
			JNIEnv.DeleteLocalRef (native_p0);
			return __rm;
		}
#pragma warning disable 0169
		static Delegate cb_getCurrentVendorListLink_Ljava_lang_String_;
#pragma warning restore 0169

		static Delegate GetGetCurrentVendorListLink_Ljava_lang_String_Handler ()
		{
			if (cb_getCurrentVendorListLink_Ljava_lang_String_ == null)
				cb_getCurrentVendorListLink_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr>) n_GetCurrentVendorListLink_Ljava_lang_String_);
			return cb_getCurrentVendorListLink_Ljava_lang_String_;
		}

		/// <summary>
		/// Same incoming steps as the privacy policy link overload: borrow the Java string
		/// argument, call the managed method, return a new Java string.
		/// </summary>
		static IntPtr n_GetCurrentVendorListLink_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Com.Mopub.Common.Privacy.IConsentData __this = global::Java.Lang.Object.GetObject<global::Com.Mopub.Common.Privacy.IConsentData> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
			IntPtr __ret = JNIEnv.NewString (__this.GetCurrentVendorListLink (p0));
			return __ret;
		}

		IntPtr id_getCurrentVendorListLink_Ljava_lang_String_;
		/// <summary>
		/// Same steps as GetCurrentPrivacyPolicyLink(string): create a Java string for the
		/// argument, call through the cached ID, convert the result, then free the argument
		/// reference.
		/// </summary>
		public unsafe string GetCurrentVendorListLink (string p0)
		{
			if (id_getCurrentVendorListLink_Ljava_lang_String_ == IntPtr.Zero)
				id_getCurrentVendorListLink_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "getCurrentVendorListLink", "(Ljava/lang/String;)Ljava/lang/String;");
			IntPtr native_p0 = JNIEnv.NewString (p0);
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (native_p0);
			var __rm = JNIEnv.GetString (JNIEnv.CallObjectMethod  (Handle, id_getCurrentVendorListLink_Ljava_lang_String_, __args), JniHandleOwnership.TransferLocalRef);
			// Released after the call for the same reason as in the privacy policy link overload.
			JNIEnv.DeleteLocalRef (native_p0);
			return __rm;
		}

	}
}
