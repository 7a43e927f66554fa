/*
 * Wraps the Java enum class com/mopub/common/privacy/ConsentStatus as a sealed managed peer,
 * exposing only the JNI plumbing: the shared member table, the class handle and the handle-taking
 * constructor the runtime uses to wrap enum values it receives from Java.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Mopub.Common.Privacy {

	// Metadata.xml XPath class reference: path="/api/package[@name='com.mopub.common.privacy']/class[@name='ConsentStatus']"
	[global::Android.Runtime.Register ("com/mopub/common/privacy/ConsentStatus", DoNotGenerateAcw=true)]
	public sealed partial class ConsentStatus : global::Java.Lang.Enum {

		static readonly JniPeerMembers _members = new XAPeerMembers ("com/mopub/common/privacy/ConsentStatus", typeof (ConsentStatus));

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
		/// Internal, so outside code can't create values; the runtime wraps existing Java
		/// references through it.
		/// </summary>
		internal ConsentStatus (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}
	}
}
