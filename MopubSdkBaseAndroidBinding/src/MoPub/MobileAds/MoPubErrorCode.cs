/*
 * Wraps the Java enum of ad error codes. The four static properties read their Java enum field
 * afresh on every access and wrap the returned reference, and IntCode asks Java for an instance's
 * numeric code. MoPubInterstitial.Load reports NetworkNoFill through this class when it raises
 * OnInterstitialFailed.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace MoPub.MobileAds {

	// Metadata.xml XPath class reference: path="/api/package[@name='com.mopub.mobileads']/class[@name='MoPubErrorCode']"
	[global::Android.Runtime.Register ("com/mopub/mobileads/MoPubErrorCode", DoNotGenerateAcw=true)]
	public sealed partial class MoPubErrorCode : global::Java.Lang.Enum, global::MoPub.MobileAds.IMoPubError {

		// Metadata.xml XPath field reference: path="/api/package[@name='com.mopub.mobileads']/class[@name='MoPubErrorCode']/field[@name='CANCELLED']"
		[Register ("CANCELLED")]
		public static global::MoPub.MobileAds.MoPubErrorCode Cancelled {
			get {
				// The field id joins the Java field name with its type descriptor.
				const string __id = "CANCELLED.Lcom/mopub/mobileads/MoPubErrorCode;";

				// Read on every access rather than cached; GetObject takes ownership of the
				// returned local reference.
				var __v = _members.StaticFields.GetObjectValue (__id);
				return global::Java.Lang.Object.GetObject<global::MoPub.MobileAds.MoPubErrorCode> (__v.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.mopub.mobileads']/class[@name='MoPubErrorCode']/field[@name='NETWORK_NO_FILL']"
		[Register ("NETWORK_NO_FILL")]
		public static global::MoPub.MobileAds.MoPubErrorCode NetworkNoFill {
			get {
				const string __id = "NETWORK_NO_FILL.Lcom/mopub/mobileads/MoPubErrorCode;";

				var __v = _members.StaticFields.GetObjectValue (__id);
				return global::Java.Lang.Object.GetObject<global::MoPub.MobileAds.MoPubErrorCode> (__v.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.mopub.mobileads']/class[@name='MoPubErrorCode']/field[@name='NO_FILL']"
		[Register ("NO_FILL")]
		public static global::MoPub.MobileAds.MoPubErrorCode NoFill {
			get {
				const string __id = "NO_FILL.Lcom/mopub/mobileads/MoPubErrorCode;";

				var __v = _members.StaticFields.GetObjectValue (__id);
				return global::Java.Lang.Object.GetObject<global::MoPub.MobileAds.MoPubErrorCode> (__v.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.mopub.mobileads']/class[@name='MoPubErrorCode']/field[@name='VIDEO_NOT_AVAILABLE']"
		[Register ("VIDEO_NOT_AVAILABLE")]
		public static global::MoPub.MobileAds.MoPubErrorCode VideoNotAvailable {
			get {
				const string __id = "VIDEO_NOT_AVAILABLE.Lcom/mopub/mobileads/MoPubErrorCode;";

				var __v = _members.StaticFields.GetObjectValue (__id);
				return global::Java.Lang.Object.GetObject<global::MoPub.MobileAds.MoPubErrorCode> (__v.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		/// <summary>
		/// Declared below the properties that use it, but as a static initializer it is set before
		/// any of them can run.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/mopub/mobileads/MoPubErrorCode", typeof (MoPubErrorCode));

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
		/// Internal, so values come only from Java references the runtime wraps.
		/// </summary>
		internal MoPubErrorCode (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		public unsafe int IntCode {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.mopub.mobileads']/class[@name='MoPubErrorCode']/method[@name='getIntCode' and count(parameter)=0]"
			[Register ("getIntCode", "()I", "")]
			get {
				const string __id = "getIntCode.()I";
				try {
					// Non-virtual int call; the number comes back from Java unchanged.
					var __rm = _members.InstanceMethods.InvokeNonvirtualInt32Method (__id, this, null);
					return __rm;
				} finally {
				}
			}
		}
	}
}
