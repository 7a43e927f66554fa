/*
 * Binds the Java GSResponse class as read-only access to a server response. The properties
 * ErrorCode, ErrorDetails, ErrorMessage and ResponseText each call one Java getter. GetString
 * looks up a value by key with a fallback. Every method ID is resolved lazily on first use and
 * cached in its own static field. String results returned from Java come back as local references;
 * converting them with TransferLocalRef hands ownership to the conversion, so they are not freed
 * separately.
 */
using System;
using Android.Runtime;

namespace IxdaZa.Android {

	// Metadata.xml XPath class reference: path="/api/package[@name='com.lanribex.socialize']/class[@name='GSResponse']"
	[global::Android.Runtime.Register ("com/lanribex/socialize/GSResponse", DoNotGenerateAcw=true)]
	public partial class GSResponse : global::Java.Lang.Object {

		internal static new IntPtr java_class_handle;
		internal static new IntPtr class_ref {
			get {
				return JNIEnv.FindClass ("com/lanribex/socialize/GSResponse", ref java_class_handle);
			}
		}

		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (GSResponse); }
		}

		protected GSResponse (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		/// <summary>
		/// Zero means the getErrorCode ID has not been looked up yet.
		/// </summary>
		static IntPtr id_getErrorCode;
		public unsafe int ErrorCode {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.lanribex.socialize']/class[@name='GSResponse']/method[@name='getErrorCode' and count(parameter)=0]"
			[global::Android.Runtime.Register ("getErrorCode", "()I", "")]
			get {
				if (id_getErrorCode == IntPtr.Zero)
					id_getErrorCode = JNIEnv.GetMethodID (class_ref, "getErrorCode", "()I");
				// The int comes back as a JNI primitive, so no reference has to be released.
				return JNIEnv.CallIntMethod (((global::Java.Lang.Object) this).Handle, id_getErrorCode);
			}
		}

		static IntPtr id_getErrorDetails;
		public unsafe string ErrorDetails {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.lanribex.socialize']/class[@name='GSResponse']/method[@name='getErrorDetails' and count(parameter)=0]"
			[global::Android.Runtime.Register ("getErrorDetails", "()Ljava/lang/String;", "")]
			get {
				if (id_getErrorDetails == IntPtr.Zero)
					id_getErrorDetails = JNIEnv.GetMethodID (class_ref, "getErrorDetails", "()Ljava/lang/String;");
				// GetString takes ownership of the local reference returned by CallObjectMethod
				// (TransferLocalRef), so no DeleteLocalRef is needed here.
				return JNIEnv.GetString (JNIEnv.CallObjectMethod (((global::Java.Lang.Object) this).Handle, id_getErrorDetails), JniHandleOwnership.TransferLocalRef);
			}
		}

		static IntPtr id_getErrorMessage;
		public unsafe string ErrorMessage {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.lanribex.socialize']/class[@name='GSResponse']/method[@name='getErrorMessage' and count(parameter)=0]"
			[global::Android.Runtime.Register ("getErrorMessage", "()Ljava/lang/String;", "")]
			get {
				if (id_getErrorMessage == IntPtr.Zero)
					id_getErrorMessage = JNIEnv.GetMethodID (class_ref, "getErrorMessage", "()Ljava/lang/String;");
				// Same ownership handling as ErrorDetails: the returned local reference is
				// consumed by the conversion.
				return JNIEnv.GetString (JNIEnv.CallObjectMethod (((global::Java.Lang.Object) this).Handle, id_getErrorMessage), JniHandleOwnership.TransferLocalRef);
			}
		}

		static IntPtr id_getResponseText;
		public unsafe string ResponseText {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.lanribex.socialize']/class[@name='GSResponse']/method[@name='getResponseText' and count(parameter)=0]"
			[global::Android.Runtime.Register ("getResponseText", "()Ljava/lang/String;", "")]
			get {
				if (id_getResponseText == IntPtr.Zero)
					id_getResponseText = JNIEnv.GetMethodID (class_ref, "getResponseText", "()Ljava/lang/String;");
				// The response text is read from Java on every access; nothing is cached on the
				// managed side.
				return JNIEnv.GetString (JNIEnv.CallObjectMethod (((global::Java.Lang.Object) this).Handle, id_getResponseText), JniHandleOwnership.TransferLocalRef);
			}
		}

		static IntPtr id_getString_Ljava_lang_String_Ljava_lang_String_;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.lanribex.socialize']/class[@name='GSResponse']/method[@name='getString' and count(parameter)=2 and parameter[1][@type='java.lang.String'] and parameter[2][@type='java.lang.String']]"
		[global::Android.Runtime.Register ("getString", "(Ljava/lang/String;Ljava/lang/String;)Ljava/lang/String;", "")]
		public unsafe string GetString (string p0, string p1)
		{
			// The ID is keyed by the two-String signature, which selects this overload of
			// getString.
			if (id_getString_Ljava_lang_String_Ljava_lang_String_ == IntPtr.Zero)
				id_getString_Ljava_lang_String_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "getString", "(Ljava/lang/String;Ljava/lang/String;)Ljava/lang/String;");
			// Both argument strings become local references that the finally block releases; the
			// result reference is consumed by GetString instead.
			IntPtr native_p0 = JNIEnv.NewString (p0);
			IntPtr native_p1 = JNIEnv.NewString (p1);
			try {
				JValue* __args = stackalloc JValue [2];
				__args [0] = new JValue (native_p0);
				__args [1] = new JValue (native_p1);
				// The return runs inside try, so the finally block still deletes both argument
				// references after the result has been converted.
				return JNIEnv.GetString (JNIEnv.CallObjectMethod (((global::Java.Lang.Object) this).Handle, id_getString_Ljava_lang_String_Ljava_lang_String_, __args), JniHandleOwnership.TransferLocalRef);
			} finally {
				JNIEnv.DeleteLocalRef (native_p0);
				JNIEnv.DeleteLocalRef (native_p1);
			}
		}
	}
}
