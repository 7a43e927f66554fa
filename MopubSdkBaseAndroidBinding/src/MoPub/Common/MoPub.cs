/*
 * Exposes the Java class com/mopub/common/MoPub as static C# members that forward through JNI.
 * Every call looks its Java method up in the shared _members table by a "name.signature" id, packs
 * arguments as JNI handles (a null managed value becomes a zero handle) and keeps managed
 * arguments alive until the call returns. When Java returns no object, PersonalInformationManager
 * falls back to a PlainPersonalInfoManager whose consent data is built in managed code. Once the
 * Java call returns, InitializeSdk posts completion to any non-null listener on the main looper.
 * The lifecycle methods pass an Activity straight through and add nothing.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace MoPub.Common {

	// Metadata.xml XPath class reference: path="/api/package[@name='com.mopub.common']/class[@name='MoPub']"
	[global::Android.Runtime.Register ("com/mopub/common/MoPub", DoNotGenerateAcw=true)]
	public partial class MoPub : global::Java.Lang.Object {

		/// <summary>
		/// Binds this class to its Java counterpart by JNI name; every static call and handle
		/// lookup below goes through this one table.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/mopub/common/MoPub", typeof (MoPub));

		/// <summary>
		/// JNI handle of the Java class, taken from the peer table.
		/// </summary>
		internal static IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		/// <summary>
		/// The runtime compares these threshold members with the instance's actual type to choose
		/// between virtual and non-virtual JNI dispatch.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Used by the runtime to wrap an existing Java reference; transfer says whether this
		/// wrapper takes over that reference.
		/// </summary>
		protected MoPub (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		/// <summary>
		/// Manager with no Java object behind it (zero handle, nothing transferred); its one
		/// override returns consent data built entirely in managed code.
		/// </summary>
		private sealed class PlainPersonalInfoManager : global::Com.Mopub.Common.Privacy.PersonalInfoManager {
			public PlainPersonalInfoManager () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer) {}

			/// <summary>
			/// Each read builds a fresh PlainConsentData, so two reads never return the same
			/// object.
			/// </summary>
			public override global::Com.Mopub.Common.Privacy.IConsentData ConsentData => new PlainConsentData ();
		}

		// The consent data of a plain manager: the current privacy policy and partner list links,
		// with nothing consented to yet.
		private sealed class PlainConsentData : global::Java.Lang.Object, global::Com.Mopub.Common.Privacy.IConsentData {
			/// <summary>
			/// Nothing has been consented to, so all three consented values are null and none of
			/// them matches the current versions below.
			/// </summary>
			public string ConsentedPrivacyPolicyVersion => null;
			public string ConsentedVendorListIabFormat => null;
			public string ConsentedVendorListVersion => null;
			public string CurrentPrivacyPolicyLink => "https://ads.example/privacy-policy";
			/// <summary>
			/// The current privacy policy and partner list versions are both "1"; the current IAB
			/// format is null.
			/// </summary>
			public string CurrentPrivacyPolicyVersion => "1";
			public string CurrentVendorListIabFormat => null;
			public string CurrentVendorListLink => "https://ads.example/partners";
			public string CurrentVendorListVersion => "1";
			/// <summary>
			/// GDPR application is not forced.
			/// </summary>
			public bool IsForceGdprApplies => false;
			/// <summary>
			/// The argument p0 is ignored: every value gives the same link as the matching
			/// property.
			/// </summary>
			public string GetCurrentPrivacyPolicyLink (string p0) => CurrentPrivacyPolicyLink;
			public string GetCurrentVendorListLink (string p0) => CurrentVendorListLink;
		}

		/// <summary>
		/// Reads the Java manager through the static getPersonalInformationManager; it never
		/// returns null, because a missing Java object is replaced by a new plain manager on each
		/// read.
		/// </summary>
		public static unsafe global::Com.Mopub.Common.Privacy.PersonalInfoManager PersonalInformationManager {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.mopub.common']/class[@name='MoPub']/method[@name='getPersonalInformationManager' and count(parameter)=0]"
			[Register ("getPersonalInformationManager", "()Lcom/mopub/common/privacy/PersonalInfoManager;", "")]
			get {
				// The id joins the Java method name with its JNI signature: no arguments, returns
				// a PersonalInfoManager.
				const string __id = "getPersonalInformationManager.()Lcom/mopub/common/privacy/PersonalInfoManager;";
				try {
					// Null arguments because the Java method takes none; the returned local
					// reference is handed to GetObject, which takes ownership of it through
					// TransferLocalRef and gives null when there is no object.
					var __rm = _members.StaticMethods.InvokeObjectMethod (__id, null);
					// The SDK isn't here: with no Java object behind the call, a plain manager stands in.
					return global::Java.Lang.Object.GetObject<global::Com.Mopub.Common.Privacy.PersonalInfoManager> (__rm.Handle, JniHandleOwnership.TransferLocalRef)
						?? new PlainPersonalInfoManager ();
				} finally {
				}
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.mopub.common']/class[@name='MoPub']/method[@name='initializeSdk' and count(parameter)=3 and parameter[1][@type='android.content.Context'] and parameter[2][@type='com.mopub.common.SdkConfiguration'] and parameter[3][@type='com.mopub.common.SdkInitializationListener']]"
		[Register ("initializeSdk", "(Landroid/content/Context;Lcom/mopub/common/SdkConfiguration;Lcom/mopub/common/SdkInitializationListener;)V", "")]
		public static unsafe void InitializeSdk (global::Android.Content.Context context, global::MoPub.Common.SdkConfiguration sdkConfiguration, global::MoPub.Common.ISdkInitializationListener sdkInitializationListener)
		{
			// Passes context, configuration and listener to the static Java initializeSdk, then
			// schedules the listener's OnInitializationFinished on the main looper, so the
			// listener runs later on the main thread and never inside this call; a null listener
			// gets nothing.
			const string __id = "initializeSdk.(Landroid/content/Context;Lcom/mopub/common/SdkConfiguration;Lcom/mopub/common/SdkInitializationListener;)V";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [3];
				// Each argument is sent as its Java handle, or as a zero handle (Java null) when
				// the managed value is null.
				__args [0] = new JniArgumentValue ((context == null) ? IntPtr.Zero : ((global::Java.Lang.Object) context).Handle);
				__args [1] = new JniArgumentValue ((sdkConfiguration == null) ? IntPtr.Zero : ((global::Java.Lang.Object) sdkConfiguration).Handle);
				__args [2] = new JniArgumentValue ((sdkInitializationListener == null) ? IntPtr.Zero : ((global::Java.Lang.Object) sdkInitializationListener).Handle);
				_members.StaticMethods.InvokeVoidMethod (__id, __args);
				// The SDK isn't here: its initialization finishes at once, and it tells the listener
				// on the main thread.
				if (sdkInitializationListener != null)
					new global::Android.OS.Handler (global::Android.OS.Looper.MainLooper).Post (sdkInitializationListener.OnInitializationFinished);
			} finally {
				// KeepAlive holds the wrappers until the JNI call has used their handles, so a
				// collection mid-call can't release the Java references they own.
				global::System.GC.KeepAlive (context);
				global::System.GC.KeepAlive (sdkConfiguration);
				global::System.GC.KeepAlive (sdkInitializationListener);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.mopub.common']/class[@name='MoPub']/method[@name='onCreate' and count(parameter)=1 and parameter[1][@type='android.app.Activity']]"
		[Register ("onCreate", "(Landroid/app/Activity;)V", "")]
		public static unsafe void OnCreate (global::Android.App.Activity activity)
		{
			// Forwards the Activity to the static Java onCreate; the lifecycle methods below
			// follow the same pattern, each with its own JNI id, and a null activity reaches Java
			// as null.
			const string __id = "onCreate.(Landroid/app/Activity;)V";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue ((activity == null) ? IntPtr.Zero : ((global::Java.Lang.Object) activity).Handle);
				_members.StaticMethods.InvokeVoidMethod (__id, __args);
			} finally {
				global::System.GC.KeepAlive (activity);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.mopub.common']/class[@name='MoPub']/method[@name='onStart' and count(parameter)=1 and parameter[1][@type='android.app.Activity']]"
		[Register ("onStart", "(Landroid/app/Activity;)V", "")]
		public static unsafe void OnStart (global::Android.App.Activity activity)
		{
			// Forwards to the static Java onStart.
			const string __id = "onStart.(Landroid/app/Activity;)V";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue ((activity == null) ? IntPtr.Zero : ((global::Java.Lang.Object) activity).Handle);
				_members.StaticMethods.InvokeVoidMethod (__id, __args);
			} finally {
				global::System.GC.KeepAlive (activity);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.mopub.common']/class[@name='MoPub']/method[@name='onRestart' and count(parameter)=1 and parameter[1][@type='android.app.Activity']]"
		[Register ("onRestart", "(Landroid/app/Activity;)V", "")]
		public static unsafe void OnRestart (global::Android.App.Activity activity)
		{
			// Forwards to the static Java onRestart.
			const string __id = "onRestart.(Landroid/app/Activity;)V";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue ((activity == null) ? IntPtr.Zero : ((global::Java.Lang.Object) activity).Handle);
				_members.StaticMethods.InvokeVoidMethod (__id, __args);
			} finally {
				global::System.GC.KeepAlive (activity);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.mopub.common']/class[@name='MoPub']/method[@name='onResume' and count(parameter)=1 and parameter[1][@type='android.app.Activity']]"
		[Register ("onResume", "(Landroid/app/Activity;)V", "")]
		public static unsafe void OnResume (global::Android.App.Activity activity)
		{
			// Forwards to the static Java onResume.
			const string __id = "onResume.(Landroid/app/Activity;)V";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue ((activity == null) ? IntPtr.Zero : ((global::Java.Lang.Object) activity).Handle);
				_members.StaticMethods.InvokeVoidMethod (__id, __args);
			} finally {
				global::System.GC.KeepAlive (activity);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.mopub.common']/class[@name='MoPub']/method[@name='onPause' and count(parameter)=1 and parameter[1][@type='android.app.Activity']]"
		[Register ("onPause", "(Landroid/app/Activity;)V", "")]
		public static unsafe void OnPause (global::Android.App.Activity activity)
		{
			// Forwards to the static Java onPause.
			const string __id = "onPause.(Landroid/app/Activity;)V";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue ((activity == null) ? IntPtr.Zero : ((global::Java.Lang.Object) activity).Handle);
				_members.StaticMethods.InvokeVoidMethod (__id, __args);
			} finally {
				global::System.GC.KeepAlive (activity);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.mopub.common']/class[@name='MoPub']/method[@name='onStop' and count(parameter)=1 and parameter[1][@type='android.app.Activity']]"
		[Register ("onStop", "(Landroid/app/Activity;)V", "")]
		public static unsafe void OnStop (global::Android.App.Activity activity)
		{
			// Forwards to the static Java onStop.
			const string __id = "onStop.(Landroid/app/Activity;)V";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue ((activity == null) ? IntPtr.Zero : ((global::Java.Lang.Object) activity).Handle);
				_members.StaticMethods.InvokeVoidMethod (__id, __args);
			} finally {
				global::System.GC.KeepAlive (activity);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.mopub.common']/class[@name='MoPub']/method[@name='onDestroy' and count(parameter)=1 and parameter[1][@type='android.app.Activity']]"
		[Register ("onDestroy", "(Landroid/app/Activity;)V", "")]
		public static unsafe void OnDestroy (global::Android.App.Activity activity)
		{
			// Forwards to the static Java onDestroy; the activity is kept alive until the call
			// returns.
			const string __id = "onDestroy.(Landroid/app/Activity;)V";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue ((activity == null) ? IntPtr.Zero : ((global::Java.Lang.Object) activity).Handle);
				_members.StaticMethods.InvokeVoidMethod (__id, __args);
			} finally {
				global::System.GC.KeepAlive (activity);
			}
		}
	}
}
