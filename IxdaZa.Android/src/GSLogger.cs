/*
 * Binds the Java GSLogger class so Java references of that type can be wrapped as managed objects;
 * it exposes no Java methods.
 */
using System;
using Android.Runtime;

namespace IxdaZa.Android {

	// Metadata.xml XPath class reference: path="/api/package[@name='com.lanribex.socialize']/class[@name='GSLogger']"
	[global::Android.Runtime.Register ("com/lanribex/socialize/GSLogger", DoNotGenerateAcw=true)]
	public partial class GSLogger : global::Java.Lang.Object {

		internal static new IntPtr java_class_handle;
		internal static new IntPtr class_ref {
			get {
				// FindClass resolves the class on first access and caches the handle in
				// java_class_handle.
				return JNIEnv.FindClass ("com/lanribex/socialize/GSLogger", ref java_class_handle);
			}
		}

		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (GSLogger); }
		}

		/// <summary>
		/// Used by the runtime to wrap an existing Java reference; it cannot construct a new Java
		/// object.
		/// </summary>
		protected GSLogger (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}
	}
}
