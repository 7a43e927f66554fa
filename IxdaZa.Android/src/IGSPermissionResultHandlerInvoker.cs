/*
 * Wraps a Java object that implements the permission-result handler interface, so managed code can
 * call its onResult through JNI, and routes Java calls to onResult on to a managed implementation.
 * The constructor first checks the handle against the Java interface class, then keeps a global
 * reference to the object's runtime class, which OnResult uses to look up and cache the method ID
 * on first call and which Dispose releases. The native entry point turns the raw JNI handles into
 * managed objects and forwards them to OnResult, using a delegate created once and kept in a
 * static field.
 */
using Android.Runtime;
using Java.Lang;
using System;
using System.Collections.Generic;

namespace IxdaZa.Android
{
	[Register("com/lanribex/socialize/android/GSPermissionResultHandler", DoNotGenerateAcw = true)]
	internal class IGSPermissionResultHandlerInvoker : Java.Lang.Object, IGSPermissionResultHandler, IJavaObject, IDisposable
	{
		/// <summary>
		/// Resolved once, when the type is first used, and only used by Validate to test handles.
		/// </summary>
		static IntPtr java_class_ref = JNIEnv.FindClass("com/lanribex/socialize/android/GSPermissionResultHandler");

		/// <summary>
		/// Global reference to the wrapped object's concrete class rather than the interface class,
		/// so method lookups resolve that class's own onResult.
		/// </summary>
		IntPtr class_ref;

		static Delegate cb_onResult_ZLjava_lang_Exception_Ljava_util_List_;

		IntPtr id_onResult_ZLjava_lang_Exception_Ljava_util_List_;

		public static IGSPermissionResultHandler GetObject(IntPtr handle, JniHandleOwnership transfer)
		{
			return GetObject<IGSPermissionResultHandler>(handle, transfer);
		}

		static IntPtr Validate(IntPtr handle)
		{
			// A handle whose object does not implement the interface is rejected with the actual
			// Java class name in the message.
			if (!JNIEnv.IsInstanceOf(handle, java_class_ref))
			{
				throw new InvalidCastException(string.Format("Unable to convert instance of type '{0}' to type '{1}'.",
					JNIEnv.GetClassNameFromInstance(handle), "com.lanribex.socialize.android.GSPermissionResultHandler"));
			}
			return handle;
		}

		protected override void Dispose(bool disposing)
		{
			if (class_ref != IntPtr.Zero)
			{
				JNIEnv.DeleteGlobalRef(class_ref);
			}
			// Zeroing after the delete means a second Dispose call skips DeleteGlobalRef instead
			// of freeing the same reference twice.
			class_ref = IntPtr.Zero;
			base.Dispose(disposing);
		}

		public IGSPermissionResultHandlerInvoker(IntPtr handle, JniHandleOwnership transfer)
			: base(Validate(handle), transfer)
		{
			// GetObjectClass returns a local reference valid only in the current JNI frame, so it
			// is promoted to a global one and the local one freed at once.
			IntPtr localRef = JNIEnv.GetObjectClass(Handle);
			class_ref = JNIEnv.NewGlobalRef(localRef);
			JNIEnv.DeleteLocalRef(localRef);
		}

		protected override IntPtr ThresholdClass
		{
			get { return class_ref; }
		}

		protected override Type ThresholdType
		{
			get { return typeof(IGSPermissionResultHandlerInvoker); }
		}

		static Delegate GetOnResult_ZLjava_lang_Exception_Ljava_util_List_Handler()
		{
			if (cb_onResult_ZLjava_lang_Exception_Ljava_util_List_ == null)
			{
				cb_onResult_ZLjava_lang_Exception_Ljava_util_List_ = JNINativeWrapper.CreateDelegate(
					new Action<IntPtr, IntPtr, bool, IntPtr, IntPtr>(n_OnResult_ZLjava_lang_Exception_Ljava_util_List_));
			}
			return cb_onResult_ZLjava_lang_Exception_Ljava_util_List_;
		}

		static void n_OnResult_ZLjava_lang_Exception_Ljava_util_List_(IntPtr jnienv, IntPtr native__this, bool p0, IntPtr native_p1, IntPtr native_p2)
		{
			// DoNotTransfer because the caller on the Java side still owns these references for
			// the duration of the call.
			IGSPermissionResultHandler self = Java.Lang.Object.GetObject<IGSPermissionResultHandler>(jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			Java.Lang.Exception exception = Java.Lang.Object.GetObject<Java.Lang.Exception>(native_p1, JniHandleOwnership.DoNotTransfer);
			IList<string> permissions = JavaList<string>.FromJniHandle(native_p2, JniHandleOwnership.DoNotTransfer);
			self.OnResult(p0, exception, permissions);
		}

		public unsafe void OnResult(bool p0, Java.Lang.Exception p1, IList<string> p2)
		{
			// Method ID is looked up once per instance and reused on later calls.
			if (id_onResult_ZLjava_lang_Exception_Ljava_util_List_ == IntPtr.Zero)
			{
				id_onResult_ZLjava_lang_Exception_Ljava_util_List_ = JNIEnv.GetMethodID(class_ref, "onResult", "(ZLjava/lang/Exception;Ljava/util/List;)V");
			}
			// The managed list is copied into a new Java list held by a local reference, which is
			// freed after the call to avoid filling the local reference table.
			IntPtr native_p2 = JavaList<string>.ToLocalJniHandle(p2);
			JValue* args = stackalloc JValue[3];
			args[0] = new JValue(p0);
			args[1] = new JValue(p1);
			args[2] = new JValue(native_p2);
			JNIEnv.CallVoidMethod(Handle, id_onResult_ZLjava_lang_Exception_Ljava_util_List_, args);
			JNIEnv.DeleteLocalRef(native_p2);
		}
	}
}
