/*
 * Lets managed code call a Java login provider object that has no managed subclass of its own.
 * Each override looks up its Java method ID once through JNI, caches it in a static field, then
 * invokes that method on the wrapped Java handle.
 */
using Android.Runtime;
using Java.Interop;
using Java.Lang;
using System;

namespace IxdaZa.Android.Login.Providers
{
    /// <summary>
    /// Maps this class to the Java type name; DoNotGenerateAcw stops a Java wrapper class from
    /// being generated for it.
    /// </summary>
    [Register("com/lanribex/socialize/android/login/providers/LoginProvider", DoNotGenerateAcw = true)]
    internal class LoginProviderInvoker : LoginProvider
    {
        /// <summary>
        /// Wraps an existing Java reference; transfer says how ownership of that handle passes to
        /// this object.
        /// </summary>
        public LoginProviderInvoker(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        /// <summary>
        /// Reports this invoker type to the binding runtime as the threshold type.
        /// </summary>
        protected override Type ThresholdType
        {
            get
            {
                return typeof(LoginProviderInvoker);
            }
        }

        static IntPtr id_finish;
        [Register("finish", "()V", "GetFinishHandler")]
        protected override unsafe void Finish()
        {
            // The ID is looked up only on the first call, and later calls reuse the cached value.
            if (id_finish == IntPtr.Zero)
            {
                id_finish = JNIEnv.GetMethodID(class_ref, "finish", "()V");
            }
            JNIEnv.CallVoidMethod(base.Handle, id_finish);
        }

        static IntPtr id_login_Landroid_app_Activity_Lcom_lanribex_socialize_GSObject_Ljava_lang_Boolean_Lcom_lanribex_socialize_android_login_providers_LoginProvider_ProviderCallback_;
        [Register("login", "(Landroid/app/Activity;Lcom/lanribex/socialize/GSObject;Ljava/lang/Boolean;Lcom/lanribex/socialize/android/login/providers/LoginProvider$ProviderCallback;)V", "GetLogin_Landroid_app_Activity_Lcom_lanribex_socialize_GSObject_Ljava_lang_Boolean_Lcom_lanribex_socialize_android_login_providers_LoginProvider_ProviderCallback_Handler")]
        public override unsafe void Login(global::Android.App.Activity p0, GSObject p1, global::Java.Lang.Boolean p2, global::IxdaZa.Android.Login.Providers.LoginProvider.IProviderCallback p3)
        {
            if (id_login_Landroid_app_Activity_Lcom_lanribex_socialize_GSObject_Ljava_lang_Boolean_Lcom_lanribex_socialize_android_login_providers_LoginProvider_ProviderCallback_ == IntPtr.Zero)
            {
                id_login_Landroid_app_Activity_Lcom_lanribex_socialize_GSObject_Ljava_lang_Boolean_Lcom_lanribex_socialize_android_login_providers_LoginProvider_ProviderCallback_ = JNIEnv.GetMethodID(class_ref, "login", "(Landroid/app/Activity;Lcom/lanribex/socialize/GSObject;Ljava/lang/Boolean;Lcom/lanribex/socialize/android/login/providers/LoginProvider$ProviderCallback;)V");
            }
            // The four arguments go into a stack buffer in the order of the JNI signature, so
            // reordering them would hand values to the wrong Java parameters.
            JValue* __args = stackalloc JValue[4];
            __args[0] = new JValue(p0);
            __args[1] = new JValue(p1);
            __args[2] = new JValue(p2);
            __args[3] = new JValue(p3);
            // Invoking through the object's handle lets Java dispatch to its actual
            // implementation.
            JNIEnv.CallVoidMethod(base.Handle, id_login_Landroid_app_Activity_Lcom_lanribex_socialize_GSObject_Ljava_lang_Boolean_Lcom_lanribex_socialize_android_login_providers_LoginProvider_ProviderCallback_, __args);
        }

    }

}
