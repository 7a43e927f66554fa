/*
 * Binds the Java HostActivity, which derives from Activity, together with its nested handler
 * interface, which has no members. The Register attribute on that interface names an invoker type,
 * which the runtime uses to wrap Java objects that implement it.
 */
using System;
using Android.Runtime;

namespace IxdaZa.Android.UI {

	// Metadata.xml XPath class reference: path="/api/package[@name='com.lanribex.socialize.android.ui']/class[@name='HostActivity']"
	[global::Android.Runtime.Register ("com/lanribex/socialize/android/ui/HostActivity", DoNotGenerateAcw=true)]
	public partial class HostActivity : global::Android.App.Activity {

		// Metadata.xml XPath interface reference: path="/api/package[@name='com.lanribex.socialize.android.ui']/interface[@name='HostActivity.HostActivityHandler']"
		[Register ("com/lanribex/socialize/android/ui/HostActivity$HostActivityHandler", "", "IxdaZa.Android.UI.HostActivity/IHostActivityHandlerInvoker")]
		public partial interface IHostActivityHandler : IJavaObject {
		}

		/// <summary>
		/// Hides Activity's class handle with this class's own, so JNI lookups and non-virtual
		/// calls target HostActivity.
		/// </summary>
		internal static new IntPtr java_class_handle;
		internal static new IntPtr class_ref {
			get {
				return JNIEnv.FindClass ("com/lanribex/socialize/android/ui/HostActivity", ref java_class_handle);
			}
		}

		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (HostActivity); }
		}

		/// <summary>
		/// Wraps an existing Java activity reference; nothing here creates a new activity.
		/// </summary>
		protected HostActivity (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}
	}
}
