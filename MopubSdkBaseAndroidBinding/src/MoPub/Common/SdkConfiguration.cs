/*
 * Wraps the Java SdkConfiguration and its nested Builder. A caller creates a Builder from an ad
 * unit id, which constructs the Java builder over JNI, then calls Build to get the Java
 * SdkConfiguration wrapped as this class; that object is what MoPub.InitializeSdk takes. The outer
 * class exposes nothing of its own beyond the JNI plumbing, so it only carries the Java object
 * from Build to the initializer.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace MoPub.Common {

	// Metadata.xml XPath class reference: path="/api/package[@name='com.mopub.common']/class[@name='SdkConfiguration']"
	[global::Android.Runtime.Register ("com/mopub/common/SdkConfiguration", DoNotGenerateAcw=true)]
	public partial class SdkConfiguration : global::Java.Lang.Object {

		// Metadata.xml XPath class reference: path="/api/package[@name='com.mopub.common']/class[@name='SdkConfiguration.Builder']"
		[global::Android.Runtime.Register ("com/mopub/common/SdkConfiguration$Builder", DoNotGenerateAcw=true)]
		public partial class Builder : global::Java.Lang.Object {

			/// <summary>
			/// Separate peer table for the nested Java class, named in the "$" form JNI uses for
			/// inner classes.
			/// </summary>
			static readonly JniPeerMembers _members = new XAPeerMembers ("com/mopub/common/SdkConfiguration$Builder", typeof (Builder));

			internal static IntPtr class_ref {
				get {
					return _members.JniPeerType.PeerReference.Handle;
				}
			}

			public override global::Java.Interop.JniPeerMembers JniPeerMembers {
				get { return _members; }
			}

			protected override IntPtr ThresholdClass {
				get { return _members.JniPeerType.PeerReference.Handle; }
			}

			protected override global::System.Type ThresholdType {
				get { return _members.ManagedPeerType; }
			}

			/// <summary>
			/// Used by the runtime to wrap an existing Java builder reference.
			/// </summary>
			protected Builder (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

			// Metadata.xml XPath constructor reference: path="/api/package[@name='com.mopub.common']/class[@name='SdkConfiguration.Builder']/constructor[@name='SdkConfiguration.Builder' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
			[Register (".ctor", "(Ljava/lang/String;)V", "")]
			public unsafe Builder (string adUnitId) : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
			{
				// A constructor id is the signature alone: one String argument, returning void.
				const string __id = "(Ljava/lang/String;)V";

				// A handle already set means the Java object exists and the runtime is binding
				// this wrapper to it, so creating a second Java object is skipped.
				if (((global::Java.Lang.Object) this).Handle != IntPtr.Zero)
					return;

				// Converts the ad unit id to a Java string local reference; the finally block
				// deletes it whether or not construction throws, so local references don't pile
				// up.
				IntPtr native_adUnitId = JNIEnv.NewString (adUnitId);
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					__args [0] = new JniArgumentValue (native_adUnitId);
					// StartCreateInstance makes the Java object for this managed type, and the
					// handle is attached before FinishCreateInstance, so the wrapper is bound
					// before construction completes.
					var __r = _members.InstanceMethods.StartCreateInstance (__id, ((object) this).GetType (), __args);
					SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
					_members.InstanceMethods.FinishCreateInstance (__id, this, __args);
				} finally {
					JNIEnv.DeleteLocalRef (native_adUnitId);
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.mopub.common']/class[@name='SdkConfiguration.Builder']/method[@name='build' and count(parameter)=0]"
			[Register ("build", "()Lcom/mopub/common/SdkConfiguration;", "")]
			public unsafe global::MoPub.Common.SdkConfiguration Build ()
			{
				const string __id = "build.()Lcom/mopub/common/SdkConfiguration;";
				try {
					// Non-virtual call to Java build; the returned local reference is taken over
					// by GetObject and wrapped as SdkConfiguration.
					var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, null);
					return global::Java.Lang.Object.GetObject<global::MoPub.Common.SdkConfiguration> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
				} finally {
				}
			}
		}

		static readonly JniPeerMembers _members = new XAPeerMembers ("com/mopub/common/SdkConfiguration", typeof (SdkConfiguration));

		internal static IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		protected SdkConfiguration (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}
	}
}
