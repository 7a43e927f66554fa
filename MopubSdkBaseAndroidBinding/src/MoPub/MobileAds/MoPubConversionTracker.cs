/*
 * Wraps the Java conversion tracker: the constructor creates the Java object from an Android
 * Context over JNI, and ReportAppOpen forwards one no-argument call to it. Each tracker owns its
 * own Java instance; trackers share nothing beyond the static peer table.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace MoPub.MobileAds {

	// Metadata.xml XPath class reference: path="/api/package[@name='com.mopub.mobileads']/class[@name='MoPubConversionTracker']"
	[global::Android.Runtime.Register ("com/mopub/mobileads/MoPubConversionTracker", DoNotGenerateAcw=true)]
	public partial class MoPubConversionTracker : global::Java.Lang.Object {

		static readonly JniPeerMembers _members = new XAPeerMembers ("com/mopub/mobileads/MoPubConversionTracker", typeof (MoPubConversionTracker));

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

		protected MoPubConversionTracker (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.mopub.mobileads']/class[@name='MoPubConversionTracker']/constructor[@name='MoPubConversionTracker' and count(parameter)=1 and parameter[1][@type='android.content.Context']]"
		[Register (".ctor", "(Landroid/content/Context;)V", "")]
		public unsafe MoPubConversionTracker (global::Android.Content.Context context) : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			const string __id = "(Landroid/content/Context;)V";

			// A handle already set means the runtime is binding this wrapper to an existing Java
			// object, so no new one is created.
			if (((global::Java.Lang.Object) this).Handle != IntPtr.Zero)
				return;

			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// A null context reaches the Java constructor as a zero handle.
				__args [0] = new JniArgumentValue ((context == null) ? IntPtr.Zero : ((global::Java.Lang.Object) context).Handle);
				var __r = _members.InstanceMethods.StartCreateInstance (__id, ((object) this).GetType (), __args);
				SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
				_members.InstanceMethods.FinishCreateInstance (__id, this, __args);
			} finally {
				// Keeps the context wrapper alive until the Java constructor has used its handle.
				global::System.GC.KeepAlive (context);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.mopub.mobileads']/class[@name='MoPubConversionTracker']/method[@name='reportAppOpen' and count(parameter)=0]"
		[Register ("reportAppOpen", "()V", "")]
		public unsafe void ReportAppOpen ()
		{
			const string __id = "reportAppOpen.()V";
			try {
				// Non-virtual, so the Java implementation runs even for a managed subclass; no
				// arguments and no result.
				_members.InstanceMethods.InvokeNonvirtualVoidMethod (__id, this, null);
			} finally {
			}
		}
	}
}
