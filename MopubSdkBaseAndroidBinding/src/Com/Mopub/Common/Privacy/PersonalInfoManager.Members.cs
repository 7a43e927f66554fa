/*
 * Wraps a Java PersonalInfoManager object so C# can query and change consent state, and lets a
 * managed subclass override its methods for Java callers. Calls from C# go through the static
 * _members table, which looks up each Java method by a "name.signature" id and invokes it on this
 * object's Java handle. Calls from Java into an override take the reverse path. A Register
 * attribute names a Get…Handler factory, which lazily builds a delegate over an n_ method and
 * caches it in a cb_ field. The n_ method then finds the managed peer and calls the virtual
 * member.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Mopub.Common.Privacy {
	// Metadata.xml XPath class reference: path="/api/package[@name='com.mopub.common.privacy']/class[@name='PersonalInfoManager']"
	[global::Android.Runtime.Register ("com/mopub/common/privacy/PersonalInfoManager", DoNotGenerateAcw=true)]
	public partial class PersonalInfoManager : global::Java.Lang.Object {

		/// <summary>
		/// JNI class reference for com/mopub/common/privacy/PersonalInfoManager, read from _members
		/// on each access rather than stored.
		/// </summary>
		internal static IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		/// <summary>
		/// Hands the shared _members table to the Java.Lang.Object base so the runtime resolves
		/// this binding's members through it.
		/// </summary>
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		/// <summary>
		/// ThresholdClass and ThresholdType tell the base machinery which Java class and managed
		/// type this binding stands for. When an instance's runtime type is a managed subclass, the
		/// InvokeVirtual calls below use them to call the Java implementation non-virtually.
		/// Without that, the call would dispatch back into a C# override and recurse.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Used by the runtime to wrap an existing Java reference; transfer says whether this
		/// wrapper takes ownership of that reference or leaves it with the caller.
		/// </summary>
		protected PersonalInfoManager (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.mopub.common.privacy']/class[@name='PersonalInfoManager']/constructor[@name='PersonalInfoManager' and count(parameter)=3 and parameter[1][@type='android.content.Context'] and parameter[2][@type='java.lang.String'] and parameter[3][@type='com.mopub.common.SdkInitializationListener']]"
		[global::Android.Runtime.Register (".ctor", "(Landroid/content/Context;Ljava/lang/String;Lcom/mopub/common/SdkInitializationListener;)V", "")]
		public unsafe PersonalInfoManager (global::Android.Content.Context p0, string p1, global::MoPub.Common.ISdkInitializationListener p2)
			: base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A nonzero Handle means this peer is already bound to a Java object, so the body
			// returns instead of creating a second one.
			if (Handle != IntPtr.Zero)
				return;

			// Converts the C# string to a new JNI local reference, which the finally block deletes
			// whether or not construction throws.
			IntPtr native_p1 = JNIEnv.NewString (p1);
			try {
				// Three JNI argument slots on the stack, in the order of the constructor
				// signature: Context, String, SdkInitializationListener; a null Context or
				// listener becomes IntPtr.Zero, which Java sees as null.
				JniArgumentValue* __args = stackalloc JniArgumentValue [3];
				__args [0] = new JniArgumentValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
				__args [1] = new JniArgumentValue (native_p1);
				__args [2] = new JniArgumentValue ((p2 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p2).Handle);
				// GetType() is passed so a managed subclass is instantiated as its own Java type
				// rather than the plain base class; the signature string must match the Register
				// attribute above exactly.
				var __r = _members.InstanceMethods.StartCreateInstance ("(Landroid/content/Context;Ljava/lang/String;Lcom/mopub/common/SdkInitializationListener;)V", GetType (), __args);
				// Binds this object to the new Java reference, taking over the local ref so the
				// peer owns it, before FinishCreateInstance completes construction with the same
				// signature and arguments.
				SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
				_members.InstanceMethods.FinishCreateInstance ("(Landroid/content/Context;Ljava/lang/String;Lcom/mopub/common/SdkInitializationListener;)V", this, __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_p1);
			}
		}

		/// <summary>
		/// Cached delegate that Java calls into when getConsentData is overridden in managed code;
		/// it is built once on first request and reused after.
		/// </summary>
		static Delegate cb_getConsentData;
#pragma warning disable 0169
		/// <summary>
		/// Named by the third argument of the getConsentData Register attribute; the null check
		/// makes creation lazy, and _JniMarshal_PP_L matches a JNI call with env, this and an
		/// object result.
		/// </summary>
		static Delegate GetGetConsentDataHandler ()
		{
			if (cb_getConsentData == null)
				cb_getConsentData = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetConsentData);
			return cb_getConsentData;
		}

		/// <summary>
		/// Java-to-C# entry: resolves the managed peer without taking ownership of native__this,
		/// reads the virtual ConsentData property, and returns the result as a fresh local
		/// reference for the Java caller.
		/// </summary>
		static IntPtr n_GetConsentData (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Mopub.Common.Privacy.PersonalInfoManager __this = global::Java.Lang.Object.GetObject<global::Com.Mopub.Common.Privacy.PersonalInfoManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.ConsentData);
		}
#pragma warning restore 0169

		/// <summary>
		/// Same lazy cache pattern for isConsentDialogReady; _JniMarshal_PP_Z returns a bool for
		/// the JNI boolean result.
		/// </summary>
		static Delegate cb_isConsentDialogReady;
#pragma warning disable 0169
		static Delegate GetIsConsentDialogReadyHandler ()
		{
			if (cb_isConsentDialogReady == null)
				cb_isConsentDialogReady = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_Z) n_IsConsentDialogReady);
			return cb_isConsentDialogReady;
		}

		static bool n_IsConsentDialogReady (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Mopub.Common.Privacy.PersonalInfoManager __this = global::Java.Lang.Object.GetObject<global::Com.Mopub.Common.Privacy.PersonalInfoManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return __this.IsConsentDialogReady;
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.mopub.common.privacy']/class[@name='PersonalInfoManager']/method[@name='getConsentData' and count(parameter)=0]"
		public virtual unsafe global::Com.Mopub.Common.Privacy.IConsentData ConsentData {
			// The handler name here is resolved against this class's static methods, so renaming
			// GetGetConsentDataHandler breaks the Java-to-C# path.
			[Register ("getConsentData", "()Lcom/mopub/common/privacy/ConsentData;", "GetGetConsentDataHandler")]
			get {
				const string __id = "getConsentData.()Lcom/mopub/common/privacy/ConsentData;";
				// Returns a JNI local reference to whatever Java hands back; GetObject with
				// TransferLocalRef takes ownership of it and returns a managed IConsentData
				// wrapper, so the reference is not released separately.
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
				return global::Java.Lang.Object.GetObject<global::Com.Mopub.Common.Privacy.IConsentData> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.mopub.common.privacy']/class[@name='PersonalInfoManager']/method[@name='isConsentDialogReady' and count(parameter)=0]"
		public virtual unsafe bool IsConsentDialogReady {
			[Register ("isConsentDialogReady", "()Z", "GetIsConsentDialogReadyHandler")]
			get {
				// No arguments are passed (null), and the Java boolean comes back directly as
				// bool, so no reference handling is needed.
				const string __id = "isConsentDialogReady.()Z";
				try {
					return _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, null);
				} finally {
				}
			}
		}

		/// <summary>
		/// Lazy delegate cache for getPersonalInfoConsentStatus, whose Java result is an object and
		/// so uses _JniMarshal_PP_L.
		/// </summary>
		static Delegate cb_getPersonalInfoConsentStatus;
#pragma warning disable 0169
		static Delegate GetGetPersonalInfoConsentStatusHandler ()
		{
			if (cb_getPersonalInfoConsentStatus == null)
				cb_getPersonalInfoConsentStatus = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetPersonalInfoConsentStatus);
			return cb_getPersonalInfoConsentStatus;
		}

		/// <summary>
		/// Returns the managed ConsentStatus property as a new local JNI reference so the Java
		/// caller receives a usable object handle.
		/// </summary>
		static IntPtr n_GetPersonalInfoConsentStatus (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Mopub.Common.Privacy.PersonalInfoManager __this = global::Java.Lang.Object.GetObject<global::Com.Mopub.Common.Privacy.PersonalInfoManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.PersonalInfoConsentStatus);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.mopub.common.privacy']/class[@name='PersonalInfoManager']/method[@name='getPersonalInfoConsentStatus' and count(parameter)=0]"
		public virtual unsafe global::Com.Mopub.Common.Privacy.ConsentStatus PersonalInfoConsentStatus {
			[Register ("getPersonalInfoConsentStatus", "()Lcom/mopub/common/privacy/ConsentStatus;", "GetGetPersonalInfoConsentStatusHandler")]
			get {
				const string __id = "getPersonalInfoConsentStatus.()Lcom/mopub/common/privacy/ConsentStatus;";
				// ConsentStatus is a Java class bound as a managed type, so the object result is
				// wrapped with GetObject and the local ref is handed over to that wrapper.
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
				return global::Java.Lang.Object.GetObject<global::Com.Mopub.Common.Privacy.ConsentStatus> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		/// <summary>
		/// Lazy delegate cache for canCollectPersonalInformation; unlike ConsentData this Java
		/// getter is bound as a method, so the n_ callback invokes it with parentheses.
		/// </summary>
		static Delegate cb_canCollectPersonalInformation;
#pragma warning disable 0169
		static Delegate GetCanCollectPersonalInformationHandler ()
		{
			if (cb_canCollectPersonalInformation == null)
				cb_canCollectPersonalInformation = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_Z) n_CanCollectPersonalInformation);
			return cb_canCollectPersonalInformation;
		}

		static bool n_CanCollectPersonalInformation (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Mopub.Common.Privacy.PersonalInfoManager __this = global::Java.Lang.Object.GetObject<global::Com.Mopub.Common.Privacy.PersonalInfoManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// A Java boolean return maps directly to bool, so unlike n_GetConsentData no local
			// reference is created here.
			return __this.CanCollectPersonalInformation ();
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.mopub.common.privacy']/class[@name='PersonalInfoManager']/method[@name='canCollectPersonalInformation' and count(parameter)=0]"
		[Register ("canCollectPersonalInformation", "()Z", "GetCanCollectPersonalInformationHandler")]
		public virtual unsafe bool CanCollectPersonalInformation ()
		{
			// The id joins Java name and signature, "canCollectPersonalInformation.()Z", and
			// _members uses it to look up and reuse the JNI method ID.
			const string __id = "canCollectPersonalInformation.()Z";
			try {
				return _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, null);
			} finally {
			}
		}

		/// <summary>
		/// Lazy delegate cache for forceGdprApplies, a void method with no arguments, hence
		/// _JniMarshal_PP_V.
		/// </summary>
		static Delegate cb_forceGdprApplies;
#pragma warning disable 0169
		static Delegate GetForceGdprAppliesHandler ()
		{
			if (cb_forceGdprApplies == null)
				cb_forceGdprApplies = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_V) n_ForceGdprApplies);
			return cb_forceGdprApplies;
		}

		/// <summary>
		/// No result to marshal back: the peer is resolved and ForceGdprApplies is called only for
		/// its effect.
		/// </summary>
		static void n_ForceGdprApplies (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Mopub.Common.Privacy.PersonalInfoManager __this = global::Java.Lang.Object.GetObject<global::Com.Mopub.Common.Privacy.PersonalInfoManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.ForceGdprApplies ();
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.mopub.common.privacy']/class[@name='PersonalInfoManager']/method[@name='forceGdprApplies' and count(parameter)=0]"
		[Register ("forceGdprApplies", "()V", "GetForceGdprAppliesHandler")]
		public virtual unsafe void ForceGdprApplies ()
		{
			const string __id = "forceGdprApplies.()V";
			try {
				// Null argument pointer because the signature "()V" takes no parameters.
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, null);
			} finally {
			}
		}

		/// <summary>
		/// gdprApplies returns a java.lang.Boolean object, not a primitive, so its callback uses
		/// _JniMarshal_PP_L and object marshalling like ConsentData.
		/// </summary>
		static Delegate cb_gdprApplies;
#pragma warning disable 0169
		static Delegate GetGdprAppliesHandler ()
		{
			if (cb_gdprApplies == null)
				cb_gdprApplies = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GdprApplies);
			return cb_gdprApplies;
		}

		static IntPtr n_GdprApplies (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Mopub.Common.Privacy.PersonalInfoManager __this = global::Java.Lang.Object.GetObject<global::Com.Mopub.Common.Privacy.PersonalInfoManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.GdprApplies ());
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.mopub.common.privacy']/class[@name='PersonalInfoManager']/method[@name='gdprApplies' and count(parameter)=0]"
		[Register ("gdprApplies", "()Ljava/lang/Boolean;", "GetGdprAppliesHandler")]
		public virtual unsafe global::Java.Lang.Boolean GdprApplies ()
		{
			// Signature "()Ljava/lang/Boolean;" yields an object reference, so the result is a
			// Java.Lang.Boolean wrapper that callers unwrap themselves rather than a C# bool.
			const string __id = "gdprApplies.()Ljava/lang/Boolean;";
			var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
			return global::Java.Lang.Object.GetObject<global::Java.Lang.Boolean> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
		}

		/// <summary>
		/// Lazy delegate cache for grantConsent, a no-argument void method.
		/// </summary>
		static Delegate cb_grantConsent;
#pragma warning disable 0169
		static Delegate GetGrantConsentHandler ()
		{
			if (cb_grantConsent == null)
				cb_grantConsent = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_V) n_GrantConsent);
			return cb_grantConsent;
		}

		static void n_GrantConsent (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Mopub.Common.Privacy.PersonalInfoManager __this = global::Java.Lang.Object.GetObject<global::Com.Mopub.Common.Privacy.PersonalInfoManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.GrantConsent ();
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.mopub.common.privacy']/class[@name='PersonalInfoManager']/method[@name='grantConsent' and count(parameter)=0]"
		[Register ("grantConsent", "()V", "GetGrantConsentHandler")]
		public virtual unsafe void GrantConsent ()
		{
			const string __id = "grantConsent.()V";
			try {
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, null);
			} finally {
			}
		}

		/// <summary>
		/// Lazy delegate cache for loadConsentDialog; _JniMarshal_PPL_V adds one object argument
		/// after env and this.
		/// </summary>
		static Delegate cb_loadConsentDialog_Lcom_mopub_common_privacy_ConsentDialogListener_;
#pragma warning disable 0169
		static Delegate GetLoadConsentDialog_Lcom_mopub_common_privacy_ConsentDialogListener_Handler ()
		{
			if (cb_loadConsentDialog_Lcom_mopub_common_privacy_ConsentDialogListener_ == null)
				cb_loadConsentDialog_Lcom_mopub_common_privacy_ConsentDialogListener_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_LoadConsentDialog_Lcom_mopub_common_privacy_ConsentDialogListener_);
			return cb_loadConsentDialog_Lcom_mopub_common_privacy_ConsentDialogListener_;
		}

		static void n_LoadConsentDialog_Lcom_mopub_common_privacy_ConsentDialogListener_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Com.Mopub.Common.Privacy.PersonalInfoManager __this = global::Java.Lang.Object.GetObject<global::Com.Mopub.Common.Privacy.PersonalInfoManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// The listener reference belongs to the Java caller, so it is wrapped with
			// DoNotTransfer and not released here.
			global::Com.Mopub.Common.Privacy.IConsentDialogListener p0 = global::Java.Lang.Object.GetObject<global::Com.Mopub.Common.Privacy.IConsentDialogListener> (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.LoadConsentDialog (p0);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.mopub.common.privacy']/class[@name='PersonalInfoManager']/method[@name='loadConsentDialog' and count(parameter)=1 and parameter[1][@type='com.mopub.common.privacy.ConsentDialogListener']]"
		[Register ("loadConsentDialog", "(Lcom/mopub/common/privacy/ConsentDialogListener;)V", "GetLoadConsentDialog_Lcom_mopub_common_privacy_ConsentDialogListener_Handler")]
		public virtual unsafe void LoadConsentDialog (global::Com.Mopub.Common.Privacy.IConsentDialogListener p0)
		{
			const string __id = "loadConsentDialog.(Lcom/mopub/common/privacy/ConsentDialogListener;)V";
			try {
				// One slot for the listener. A null listener is sent to Java as IntPtr.Zero;
				// otherwise the handle of its Java peer is passed. Because of the cast, a non-null
				// listener must derive from Java.Lang.Object or an InvalidCastException is thrown.
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			} finally {
			}
		}

		/// <summary>
		/// Lazy delegate cache for requestSync(boolean); _JniMarshal_PPZ_V carries the flag as a
		/// bool after env and this.
		/// </summary>
		static Delegate cb_requestSync_Z;
#pragma warning disable 0169
		static Delegate GetRequestSync_ZHandler ()
		{
			if (cb_requestSync_Z == null)
				cb_requestSync_Z = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPZ_V) n_RequestSync_Z);
			return cb_requestSync_Z;
		}

		/// <summary>
		/// The JNI boolean arrives already converted to bool, so it is forwarded to RequestSync
		/// unchanged.
		/// </summary>
		static void n_RequestSync_Z (IntPtr jnienv, IntPtr native__this, bool p0)
		{
			global::Com.Mopub.Common.Privacy.PersonalInfoManager __this = global::Java.Lang.Object.GetObject<global::Com.Mopub.Common.Privacy.PersonalInfoManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.RequestSync (p0);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.mopub.common.privacy']/class[@name='PersonalInfoManager']/method[@name='requestSync' and count(parameter)=1 and parameter[1][@type='boolean']]"
		[Register ("requestSync", "(Z)V", "GetRequestSync_ZHandler")]
		public virtual unsafe void RequestSync (bool p0)
		{
			const string __id = "requestSync.(Z)V";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// A bool goes straight into a JniArgumentValue as a JNI boolean; no reference is
				// created, so nothing needs deleting.
				__args [0] = new JniArgumentValue (p0);
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			} finally {
			}
		}

		/// <summary>
		/// Lazy delegate cache for revokeConsent, the no-argument void counterpart of grantConsent.
		/// </summary>
		static Delegate cb_revokeConsent;
#pragma warning disable 0169
		static Delegate GetRevokeConsentHandler ()
		{
			if (cb_revokeConsent == null)
				cb_revokeConsent = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_V) n_RevokeConsent);
			return cb_revokeConsent;
		}

		static void n_RevokeConsent (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Mopub.Common.Privacy.PersonalInfoManager __this = global::Java.Lang.Object.GetObject<global::Com.Mopub.Common.Privacy.PersonalInfoManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.RevokeConsent ();
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.mopub.common.privacy']/class[@name='PersonalInfoManager']/method[@name='revokeConsent' and count(parameter)=0]"
		[Register ("revokeConsent", "()V", "GetRevokeConsentHandler")]
		public virtual unsafe void RevokeConsent ()
		{
			const string __id = "revokeConsent.()V";
			try {
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, null);
			} finally {
			}
		}

		/// <summary>
		/// Lazy delegate cache for setAllowLegitimateInterest(boolean), marshalled the same way as
		/// requestSync.
		/// </summary>
		static Delegate cb_setAllowLegitimateInterest_Z;
#pragma warning disable 0169
		static Delegate GetSetAllowLegitimateInterest_ZHandler ()
		{
			if (cb_setAllowLegitimateInterest_Z == null)
				cb_setAllowLegitimateInterest_Z = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPZ_V) n_SetAllowLegitimateInterest_Z);
			return cb_setAllowLegitimateInterest_Z;
		}

		static void n_SetAllowLegitimateInterest_Z (IntPtr jnienv, IntPtr native__this, bool p0)
		{
			global::Com.Mopub.Common.Privacy.PersonalInfoManager __this = global::Java.Lang.Object.GetObject<global::Com.Mopub.Common.Privacy.PersonalInfoManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.SetAllowLegitimateInterest (p0);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.mopub.common.privacy']/class[@name='PersonalInfoManager']/method[@name='setAllowLegitimateInterest' and count(parameter)=1 and parameter[1][@type='boolean']]"
		[Register ("setAllowLegitimateInterest", "(Z)V", "GetSetAllowLegitimateInterest_ZHandler")]
		public virtual unsafe void SetAllowLegitimateInterest (bool p0)
		{
			const string __id = "setAllowLegitimateInterest.(Z)V";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// Argument array built as in RequestSync: one JNI boolean slot.
				__args [0] = new JniArgumentValue (p0);
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			} finally {
			}
		}

		/// <summary>
		/// Lazy delegate cache for shouldAllowLegitimateInterest, a boolean getter bound as a
		/// method.
		/// </summary>
		static Delegate cb_shouldAllowLegitimateInterest;
#pragma warning disable 0169
		static Delegate GetShouldAllowLegitimateInterestHandler ()
		{
			if (cb_shouldAllowLegitimateInterest == null)
				cb_shouldAllowLegitimateInterest = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_Z) n_ShouldAllowLegitimateInterest);
			return cb_shouldAllowLegitimateInterest;
		}

		static bool n_ShouldAllowLegitimateInterest (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Mopub.Common.Privacy.PersonalInfoManager __this = global::Java.Lang.Object.GetObject<global::Com.Mopub.Common.Privacy.PersonalInfoManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return __this.ShouldAllowLegitimateInterest ();
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.mopub.common.privacy']/class[@name='PersonalInfoManager']/method[@name='shouldAllowLegitimateInterest' and count(parameter)=0]"
		[Register ("shouldAllowLegitimateInterest", "()Z", "GetShouldAllowLegitimateInterestHandler")]
		public virtual unsafe bool ShouldAllowLegitimateInterest ()
		{
			const string __id = "shouldAllowLegitimateInterest.()Z";
			try {
				return _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, null);
			} finally {
			}
		}

		/// <summary>
		/// Lazy delegate cache for shouldShowConsentDialog, returning a JNI boolean.
		/// </summary>
		static Delegate cb_shouldShowConsentDialog;
#pragma warning disable 0169
		static Delegate GetShouldShowConsentDialogHandler ()
		{
			if (cb_shouldShowConsentDialog == null)
				cb_shouldShowConsentDialog = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_Z) n_ShouldShowConsentDialog);
			return cb_shouldShowConsentDialog;
		}

		static bool n_ShouldShowConsentDialog (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Mopub.Common.Privacy.PersonalInfoManager __this = global::Java.Lang.Object.GetObject<global::Com.Mopub.Common.Privacy.PersonalInfoManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return __this.ShouldShowConsentDialog ();
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.mopub.common.privacy']/class[@name='PersonalInfoManager']/method[@name='shouldShowConsentDialog' and count(parameter)=0]"
		[Register ("shouldShowConsentDialog", "()Z", "GetShouldShowConsentDialogHandler")]
		public virtual unsafe bool ShouldShowConsentDialog ()
		{
			const string __id = "shouldShowConsentDialog.()Z";
			try {
				return _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, null);
			} finally {
			}
		}

		/// <summary>
		/// showConsentDialog also returns a boolean, so it is bound as a bool method and its
		/// callback uses _JniMarshal_PP_Z.
		/// </summary>
		static Delegate cb_showConsentDialog;
#pragma warning disable 0169
		static Delegate GetShowConsentDialogHandler ()
		{
			if (cb_showConsentDialog == null)
				cb_showConsentDialog = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_Z) n_ShowConsentDialog);
			return cb_showConsentDialog;
		}

		static bool n_ShowConsentDialog (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Mopub.Common.Privacy.PersonalInfoManager __this = global::Java.Lang.Object.GetObject<global::Com.Mopub.Common.Privacy.PersonalInfoManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return __this.ShowConsentDialog ();
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.mopub.common.privacy']/class[@name='PersonalInfoManager']/method[@name='showConsentDialog' and count(parameter)=0]"
		[Register ("showConsentDialog", "()Z", "GetShowConsentDialogHandler")]
		public virtual unsafe bool ShowConsentDialog ()
		{
			const string __id = "showConsentDialog.()Z";
			try {
				// The bool result comes from the Java method itself; this wrapper adds no checks
				// of its own, so whether the dialog shows is decided on the Java side.
				return _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, null);
			} finally {
			}
		}

		/// <summary>
		/// Lazy delegate cache for subscribeConsentStatusChangeListener, which takes one listener
		/// object.
		/// </summary>
		static Delegate cb_subscribeConsentStatusChangeListener_Lcom_mopub_common_privacy_ConsentStatusChangeListener_;
#pragma warning disable 0169
		static Delegate GetSubscribeConsentStatusChangeListener_Lcom_mopub_common_privacy_ConsentStatusChangeListener_Handler ()
		{
			if (cb_subscribeConsentStatusChangeListener_Lcom_mopub_common_privacy_ConsentStatusChangeListener_ == null)
				cb_subscribeConsentStatusChangeListener_Lcom_mopub_common_privacy_ConsentStatusChangeListener_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_SubscribeConsentStatusChangeListener_Lcom_mopub_common_privacy_ConsentStatusChangeListener_);
			return cb_subscribeConsentStatusChangeListener_Lcom_mopub_common_privacy_ConsentStatusChangeListener_;
		}

		static void n_SubscribeConsentStatusChangeListener_Lcom_mopub_common_privacy_ConsentStatusChangeListener_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Com.Mopub.Common.Privacy.PersonalInfoManager __this = global::Java.Lang.Object.GetObject<global::Com.Mopub.Common.Privacy.PersonalInfoManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// As with the dialog listener, the incoming reference is wrapped without taking
			// ownership.
			global::Com.Mopub.Common.Privacy.IConsentStatusChangeListener p0 = global::Java.Lang.Object.GetObject<global::Com.Mopub.Common.Privacy.IConsentStatusChangeListener> (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.SubscribeConsentStatusChangeListener (p0);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.mopub.common.privacy']/class[@name='PersonalInfoManager']/method[@name='subscribeConsentStatusChangeListener' and count(parameter)=1 and parameter[1][@type='com.mopub.common.privacy.ConsentStatusChangeListener']]"
		[Register ("subscribeConsentStatusChangeListener", "(Lcom/mopub/common/privacy/ConsentStatusChangeListener;)V", "GetSubscribeConsentStatusChangeListener_Lcom_mopub_common_privacy_ConsentStatusChangeListener_Handler")]
		public virtual unsafe void SubscribeConsentStatusChangeListener (global::Com.Mopub.Common.Privacy.IConsentStatusChangeListener p0)
		{
			const string __id = "subscribeConsentStatusChangeListener.(Lcom/mopub/common/privacy/ConsentStatusChangeListener;)V";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// The listener must be a Java.Lang.Object subclass for this cast to succeed; null
				// becomes IntPtr.Zero.
				__args [0] = new JniArgumentValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			} finally {
			}
		}

		/// <summary>
		/// Lazy delegate cache for unsubscribeConsentStatusChangeListener, shaped like the
		/// subscribe one.
		/// </summary>
		static Delegate cb_unsubscribeConsentStatusChangeListener_Lcom_mopub_common_privacy_ConsentStatusChangeListener_;
#pragma warning disable 0169
		static Delegate GetUnsubscribeConsentStatusChangeListener_Lcom_mopub_common_privacy_ConsentStatusChangeListener_Handler ()
		{
			if (cb_unsubscribeConsentStatusChangeListener_Lcom_mopub_common_privacy_ConsentStatusChangeListener_ == null)
				cb_unsubscribeConsentStatusChangeListener_Lcom_mopub_common_privacy_ConsentStatusChangeListener_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_UnsubscribeConsentStatusChangeListener_Lcom_mopub_common_privacy_ConsentStatusChangeListener_);
			return cb_unsubscribeConsentStatusChangeListener_Lcom_mopub_common_privacy_ConsentStatusChangeListener_;
		}

		static void n_UnsubscribeConsentStatusChangeListener_Lcom_mopub_common_privacy_ConsentStatusChangeListener_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Com.Mopub.Common.Privacy.PersonalInfoManager __this = global::Java.Lang.Object.GetObject<global::Com.Mopub.Common.Privacy.PersonalInfoManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Com.Mopub.Common.Privacy.IConsentStatusChangeListener p0 = global::Java.Lang.Object.GetObject<global::Com.Mopub.Common.Privacy.IConsentStatusChangeListener> (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.UnsubscribeConsentStatusChangeListener (p0);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.mopub.common.privacy']/class[@name='PersonalInfoManager']/method[@name='unsubscribeConsentStatusChangeListener' and count(parameter)=1 and parameter[1][@type='com.mopub.common.privacy.ConsentStatusChangeListener']]"
		[Register ("unsubscribeConsentStatusChangeListener", "(Lcom/mopub/common/privacy/ConsentStatusChangeListener;)V", "GetUnsubscribeConsentStatusChangeListener_Lcom_mopub_common_privacy_ConsentStatusChangeListener_Handler")]
		public virtual unsafe void UnsubscribeConsentStatusChangeListener (global::Com.Mopub.Common.Privacy.IConsentStatusChangeListener p0)
		{
			const string __id = "unsubscribeConsentStatusChangeListener.(Lcom/mopub/common/privacy/ConsentStatusChangeListener;)V";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// Converted exactly as in SubscribeConsentStatusChangeListener: null becomes
				// IntPtr.Zero and anything else is cast to Java.Lang.Object for its handle.
				__args [0] = new JniArgumentValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			} finally {
			}
		}

		/// <summary>
		/// Shared member table for the JNI class com/mopub/common/privacy/PersonalInfoManager and
		/// this managed type. Every constructor, property and method call above looks up its Java
		/// member through it. Because it is static readonly, it is set once when the class is first
		/// initialised.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/mopub/common/privacy/PersonalInfoManager", typeof (PersonalInfoManager));
	}
}
