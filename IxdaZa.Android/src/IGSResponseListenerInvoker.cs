/*
 * Wraps a Java object that implements the response listener interface, so managed code can call
 * its onGSResponse through JNI, and routes Java calls back into a managed listener. Construction
 * rejects handles whose object is not an instance of the Java interface class, then holds a global
 * reference to the object's concrete class. OnGSResponse looks up the method ID against that class
 * on first use, caches it, marshals the three arguments and calls the Java method; Dispose frees
 * the class reference. The static native entry point, reached through a delegate created once,
 * converts the incoming handles to a string, a response wrapper and a plain Java object before
 * calling the managed listener.
 */
using Android.Runtime;
using Java.Lang;
using System;

namespace IxdaZa.Android
{
	[Register("com/lanribex/socialize/GSResponseListener", DoNotGenerateAcw = true)]
	internal class IGSResponseListenerInvoker : Java.Lang.Object, IGSResponseListener, IJavaObject, IDisposable
	{
		static IntPtr java_class_ref = JNIEnv.FindClass("com/lanribex/socialize/GSResponseListener");

		IntPtr class_ref;

		/// <summary>
		/// Shared by all instances; filled on the first request for the handler delegate and reused
		/// after that.
		/// </summary>
		static Delegate cb_onGSResponse_Ljava_lang_String_Lcom_lanribex_socialize_GSResponse_Ljava_lang_Object_;

		/// <summary>
		/// Per-instance cache of the onGSResponse method ID, zero until the first OnGSResponse
		/// call.
		/// </summary>
		IntPtr id_onGSResponse_Ljava_lang_String_Lcom_lanribex_socialize_GSResponse_Ljava_lang_Object_;

		public static IGSResponseListener GetObject(IntPtr handle, JniHandleOwnership transfer)
		{
			return GetObject<IGSResponseListener>(handle, transfer);
		}

		static IntPtr Validate(IntPtr handle)
		{
			// Guards the base constructor: the check runs before the handle is stored, so an
			// invalid handle never becomes a wrapper.
			if (!JNIEnv.IsInstanceOf(handle, java_class_ref))
			{
				throw new InvalidCastException(string.Format("Unable to convert instance of type '{0}' to type '{1}'.",
					JNIEnv.GetClassNameFromInstance(handle), "com.lanribex.socialize.GSResponseListener"));
			}
			return handle;
		}

		protected override void Dispose(bool disposing)
		{
			if (class_ref != IntPtr.Zero)
			{
				JNIEnv.DeleteGlobalRef(class_ref);
			}
			// Reset after release so repeated Dispose calls do not delete the global reference
			// again.
			class_ref = IntPtr.Zero;
			base.Dispose(disposing);
		}

		public IGSResponseListenerInvoker(IntPtr handle, JniHandleOwnership transfer)
			: base(Validate(handle), transfer)
		{
			// The local class reference is only valid in the current frame, so it is turned into a
			// global reference kept for the life of this wrapper.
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
			get { return typeof(IGSResponseListenerInvoker); }
		}

		static Delegate GetOnGSResponse_Ljava_lang_String_Lcom_lanribex_socialize_GSResponse_Ljava_lang_Object_Handler()
		{
			if (cb_onGSResponse_Ljava_lang_String_Lcom_lanribex_socialize_GSResponse_Ljava_lang_Object_ == null)
			{
				cb_onGSResponse_Ljava_lang_String_Lcom_lanribex_socialize_GSResponse_Ljava_lang_Object_ = JNINativeWrapper.CreateDelegate(
					new Action<IntPtr, IntPtr, IntPtr, IntPtr, IntPtr>(n_OnGSResponse_Ljava_lang_String_Lcom_lanribex_socialize_GSResponse_Ljava_lang_Object_));
			}
			return cb_onGSResponse_Ljava_lang_String_Lcom_lanribex_socialize_GSResponse_Ljava_lang_Object_;
		}

		static void n_OnGSResponse_Ljava_lang_String_Lcom_lanribex_socialize_GSResponse_Ljava_lang_Object_(IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1, IntPtr native_p2)
		{
			IGSResponseListener self = Java.Lang.Object.GetObject<IGSResponseListener>(jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// The method name arrives as a Java string handle and is copied into a managed string
			// here.
			string method = JNIEnv.GetString(native_p0, JniHandleOwnership.DoNotTransfer);
			// Handles are borrowed with DoNotTransfer, since the Java caller keeps ownership of
			// the response and context objects.
			GSResponse response = Java.Lang.Object.GetObject<GSResponse>(native_p1, JniHandleOwnership.DoNotTransfer);
			Java.Lang.Object context = Java.Lang.Object.GetObject<Java.Lang.Object>(native_p2, JniHandleOwnership.DoNotTransfer);
			self.OnGSResponse(method, response, context);
		}

		public unsafe void OnGSResponse(string p0, GSResponse p1, Java.Lang.Object p2)
		{
			if (id_onGSResponse_Ljava_lang_String_Lcom_lanribex_socialize_GSResponse_Ljava_lang_Object_ == IntPtr.Zero)
			{
				id_onGSResponse_Ljava_lang_String_Lcom_lanribex_socialize_GSResponse_Ljava_lang_Object_ = JNIEnv.GetMethodID(class_ref, "onGSResponse", "(Ljava/lang/String;Lcom/lanribex/socialize/GSResponse;Ljava/lang/Object;)V");
			}
			// The string needs a new Java string held as a local reference, deleted after the
			// call; the response and context are passed by their existing handles, so nothing else
			// needs freeing.
			IntPtr native_p0 = JNIEnv.NewString(p0);
			JValue* args = stackalloc JValue[3];
			args[0] = new JValue(native_p0);
			args[1] = new JValue(p1);
			args[2] = new JValue(p2);
			JNIEnv.CallVoidMethod(Handle, id_onGSResponse_Ljava_lang_String_Lcom_lanribex_socialize_GSResponse_Ljava_lang_Object_, args);
			JNIEnv.DeleteLocalRef(native_p0);
		}
	}
}
