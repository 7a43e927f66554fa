/*
 * Calls the Java isNestedScrollingEnabled and setNestedScrollingEnabled on a wrapped RecyclerView
 * through raw JNI. It uses reflection to read the binding's nonpublic ThresholdClass,
 * ThresholdType and class_ref members. Method IDs are looked up against class_ref once and cached
 * in fields. Each call makes a virtual call when the wrapper's runtime base type equals
 * ThresholdType, and a nonvirtual call through ThresholdClass otherwise.
 */
using System;
using System.Reflection;
using Android.Runtime;
using Android.Support.V7.Widget;

namespace IxsaZo.Android.Views
{
    public class RecyclerViewUtils
    {
        private readonly RecyclerView recyclerView;
        /// <summary>
        /// IntPtr.Zero means the method ID has not been looked up yet.
        /// </summary>
        private IntPtr id_setNestedScrollingEnabled;
        private IntPtr id_isNestedScrollingEnabled;

        public RecyclerViewUtils(RecyclerView rv)
        {
            recyclerView = rv;
        }

        /// <summary>
        /// Handle of the Java object behind the wrapper; every JNI call is made on it.
        /// </summary>
        public IntPtr baseHandle => ((Java.Lang.Object)recyclerView).Handle;
        /// <summary>
        /// These three properties run reflection on every read; none of them caches its value.
        /// </summary>
        public IntPtr ThresholdClass => (IntPtr)typeof(RecyclerView).GetProperty("ThresholdClass", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(recyclerView);
        public Type ThresholdType => (Type)typeof(RecyclerView).GetProperty("ThresholdType", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(recyclerView);
        public IntPtr class_ref => (IntPtr)typeof(RecyclerView).GetProperty("class_ref", BindingFlags.Static | BindingFlags.NonPublic).GetValue(recyclerView);

        [Register("isNestedScrollingEnabled", "()Z", "GetIsNestedScrollingEnabledHandler")]
        public virtual bool IsNestedScrollingEnabled()
        {
            if (id_isNestedScrollingEnabled == IntPtr.Zero)
            {
                id_isNestedScrollingEnabled = JNIEnv.GetMethodID(class_ref, "isNestedScrollingEnabled", "()Z");
            }

            if (((Java.Lang.Object)recyclerView).GetType().BaseType == ThresholdType)
            {
                return JNIEnv.CallBooleanMethod(baseHandle, id_isNestedScrollingEnabled);
            }
            else
            {
                // The nonvirtual path looks up its method ID on ThresholdClass on every call
                // instead of using the cached field.
                return JNIEnv.CallNonvirtualBooleanMethod(baseHandle, ThresholdClass, JNIEnv.GetMethodID(ThresholdClass, "isNestedScrollingEnabled", "()Z"));
            }
        }

        [Register("setNestedScrollingEnabled", "(Z)V", "GetSetNestedScrollingEnabledHandler")]
        public virtual unsafe void SetNestedScrollingEnabled(bool value)
        {
            if (id_setNestedScrollingEnabled == IntPtr.Zero)
            {
                id_setNestedScrollingEnabled = JNIEnv.GetMethodID(class_ref, "setNestedScrollingEnabled", "(Z)V");
            }

            // A one-element JValue array on the stack holds the single bool argument that the (Z)V
            // signature expects.
            JValue* __args = stackalloc JValue[1];
            __args[0] = new JValue(value);

            if (((Java.Lang.Object)recyclerView).GetType().BaseType == ThresholdType)
            {
                JNIEnv.CallVoidMethod(baseHandle, id_setNestedScrollingEnabled, __args);
            }
            else
            {
                JNIEnv.CallNonvirtualVoidMethod(baseHandle, ThresholdClass, JNIEnv.GetMethodID(ThresholdClass, "setNestedScrollingEnabled", "(Z)V"), __args);
            }
        }
    }
}
