// Stand-in for Mono.Android's Android.Runtime namespace (the Java interop surface): there is no Java VM
// here, so every JNI call returns IntPtr.Zero or the type's default (IsInstanceOf says yes, so an
// invoker's type check passes), and none throws.
using System;
using System.Collections.Generic;

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2
    }

    public interface IJavaObject : IDisposable
    {
        IntPtr Handle { get; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Constructor
        | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name) { Name = name; }
        public RegisterAttribute(string name, string signature, string connector) : this(name) { Signature = signature; Connector = connector; }
        public string Name { get; }
        public string Signature { get; set; }
        public string Connector { get; set; }
        public bool DoNotGenerateAcw { get; set; }
    }

    /// <summary>
    /// Names an assembly's Resource class (the app's is the one with IsApplication).
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName) { FullName = fullName; }
        public string FullName { get; }
        public bool IsApplication { get; set; }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public struct JValue
    {
        /// <summary>
        /// The value is dropped, so every JValue is the same default struct; Mono.Android's JValue
        /// keeps the value it is given for the Java call.
        /// </summary>
        public JValue(IntPtr value) { }
        public JValue(bool value) { }
        public JValue(int value) { }
        public JValue(long value) { }
        public JValue(float value) { }
        public JValue(double value) { }
        public JValue(IJavaObject value) { }
    }

    public class XAPeerMembers : Java.Interop.JniPeerMembers
    {
        public XAPeerMembers(string jniPeerTypeName, Type managedPeerType) : base(jniPeerTypeName, managedPeerType) { }
    }

    public static class Extensions
    {
        /// <summary>
        /// Here a peer already is of its managed type, so the cast is a plain one.
        /// </summary>
        public static TResult JavaCast<TResult>(this IJavaObject instance) where TResult : class, IJavaObject => instance as TResult;
    }

    public static class JNINativeWrapper
    {
        /// <summary>
        /// The delegate comes back as it is, where Mono.Android returns a new delegate wrapping it
        /// so that exceptions thrown in it are handled before they reach Java.
        /// </summary>
        public static Delegate CreateDelegate(Delegate dlg) => dlg;
    }

    public static class TypeManager
    {
        public static void RegisterPackages(string[] packages, Converter<string, Type>[] lookups) { }

        public static string LookupTypeMapping(string[] mappings, string javaType)
        {
            foreach (var mapping in mappings)
                if (mapping.StartsWith(javaType + ":", StringComparison.Ordinal))
                    return mapping.Substring(javaType.Length + 1);
            return null;
        }
    }

    /// <summary>
    /// Keeps the items added to it.
    /// </summary>
    public class JavaList<T> : Java.Lang.Object, IEnumerable<T>
    {
        private readonly List<T> items = new List<T>();
        /// <summary>
        /// Always null, and ToLocalJniHandle always zero: a JavaList here never comes from or goes
        /// to a Java list, unlike Mono.Android's, which wraps java.util.ArrayList.
        /// </summary>
        public static IList<T> FromJniHandle(IntPtr handle, JniHandleOwnership transfer) => null;
        public static IntPtr ToLocalJniHandle(IList<T> items) => IntPtr.Zero;
        public int Count => items.Count;
        public void Add(T item) => items.Add(item);
        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    public static unsafe class JNIEnv
    {
        public static IntPtr FindClass(string classname) => IntPtr.Zero;
        /// <summary>
        /// The cache is returned as passed, zero included, and never filled, where Mono.Android
        /// looks the class up when the cache is zero and stores the handle there.
        /// </summary>
        public static IntPtr FindClass(string className, ref IntPtr cachedJniClassHandle) => cachedJniClassHandle;
        public static IntPtr GetMethodID(IntPtr kls, string name, string signature) => IntPtr.Zero;
        public static IntPtr GetStaticMethodID(IntPtr kls, string name, string signature) => IntPtr.Zero;
        public static IntPtr GetFieldID(IntPtr kls, string name, string signature) => IntPtr.Zero;
        public static IntPtr GetStaticFieldID(IntPtr kls, string name, string signature) => IntPtr.Zero;

        public static void CallVoidMethod(IntPtr jobject, IntPtr jmethod) { }
        public static void CallVoidMethod(IntPtr jobject, IntPtr jmethod, JValue* parms) { }
        public static void CallNonvirtualVoidMethod(IntPtr jobject, IntPtr jclass, IntPtr jmethod) { }
        public static void CallNonvirtualVoidMethod(IntPtr jobject, IntPtr jclass, IntPtr jmethod, JValue* parms) { }
        public static IntPtr CallObjectMethod(IntPtr jobject, IntPtr jmethod) => IntPtr.Zero;
        public static IntPtr CallObjectMethod(IntPtr jobject, IntPtr jmethod, JValue* parms) => IntPtr.Zero;
        public static IntPtr CallNonvirtualObjectMethod(IntPtr jobject, IntPtr jclass, IntPtr jmethod) => IntPtr.Zero;
        public static IntPtr CallNonvirtualObjectMethod(IntPtr jobject, IntPtr jclass, IntPtr jmethod, JValue* parms) => IntPtr.Zero;
        public static bool CallBooleanMethod(IntPtr jobject, IntPtr jmethod) => false;
        public static bool CallBooleanMethod(IntPtr jobject, IntPtr jmethod, JValue* parms) => false;
        public static bool CallNonvirtualBooleanMethod(IntPtr jobject, IntPtr jclass, IntPtr jmethod) => false;
        public static bool CallNonvirtualBooleanMethod(IntPtr jobject, IntPtr jclass, IntPtr jmethod, JValue* parms) => false;
        public static int CallIntMethod(IntPtr jobject, IntPtr jmethod) => 0;
        public static long CallLongMethod(IntPtr jobject, IntPtr jmethod) => 0;
        public static long CallNonvirtualLongMethod(IntPtr jobject, IntPtr jclass, IntPtr jmethod) => 0;
        public static IntPtr CallStaticObjectMethod(IntPtr jclass, IntPtr jmethod) => IntPtr.Zero;
        public static IntPtr CallStaticObjectMethod(IntPtr jclass, IntPtr jmethod, JValue* parms) => IntPtr.Zero;
        public static bool CallStaticBooleanMethod(IntPtr jclass, IntPtr jmethod, JValue* parms) => false;

        public static IntPtr GetObjectField(IntPtr jobject, IntPtr jfieldID) => IntPtr.Zero;
        public static bool GetBooleanField(IntPtr jobject, IntPtr jfieldID) => false;
        public static int GetIntField(IntPtr jobject, IntPtr jfieldID) => 0;
        public static IntPtr GetStaticObjectField(IntPtr jclass, IntPtr jfieldID) => IntPtr.Zero;
        public static bool GetStaticBooleanField(IntPtr jclass, IntPtr jfieldID) => false;
        public static int GetStaticIntField(IntPtr jclass, IntPtr jfieldID) => 0;
        public static void SetField(IntPtr jobject, IntPtr jfieldID, IntPtr val) { }
        public static void SetField(IntPtr jobject, IntPtr jfieldID, bool val) { }
        public static void SetField(IntPtr jobject, IntPtr jfieldID, int val) { }
        public static void SetStaticField(IntPtr jclass, IntPtr jfieldID, IntPtr val) { }
        public static void SetStaticField(IntPtr jclass, IntPtr jfieldID, bool val) { }
        public static void SetStaticField(IntPtr jclass, IntPtr jfieldID, int val) { }

        public static IntPtr NewString(string text) => IntPtr.Zero;
        /// <summary>
        /// Always null, so text passed through NewString and then GetString comes back as null
        /// rather than as the string.
        /// </summary>
        public static string GetString(IntPtr value, JniHandleOwnership transfer) => null;
        public static void DeleteLocalRef(IntPtr jobject) { }
        public static void DeleteGlobalRef(IntPtr jobject) { }
        public static IntPtr NewGlobalRef(IntPtr jobject) => IntPtr.Zero;
        public static IntPtr GetObjectClass(IntPtr jobject) => IntPtr.Zero;
        public static bool IsInstanceOf(IntPtr obj, IntPtr clazz) => true;
        public static string GetClassNameFromInstance(IntPtr jobject) => null;
        public static IntPtr ToLocalJniHandle(IJavaObject value) => IntPtr.Zero;
        public static Array GetArray(IntPtr array_ptr, JniHandleOwnership transfer, Type element_type) => null;

        public static IntPtr StartCreateInstance(Type type, string jniCtorSignature, JValue* constructorParameters) => IntPtr.Zero;
        public static IntPtr StartCreateInstance(Type type, string jniCtorSignature, params JValue[] constructorParameters) => IntPtr.Zero;
        public static IntPtr StartCreateInstance(string jniClassName, string jniCtorSignature, params JValue[] constructorParameters) => IntPtr.Zero;
        public static IntPtr StartCreateInstance(IntPtr jclass, IntPtr constructorId, JValue* constructorParameters) => IntPtr.Zero;
        public static IntPtr StartCreateInstance(IntPtr jclass, IntPtr constructorId, params JValue[] constructorParameters) => IntPtr.Zero;
        public static void FinishCreateInstance(IntPtr instance, string jniCtorSignature, JValue* constructorParameters) { }
        public static void FinishCreateInstance(IntPtr instance, string jniCtorSignature, params JValue[] constructorParameters) { }
        public static void FinishCreateInstance(IntPtr instance, IntPtr jclass, IntPtr constructorId, JValue* constructorParameters) { }
        public static void FinishCreateInstance(IntPtr instance, IntPtr jclass, IntPtr constructorId, params JValue[] constructorParameters) { }
    }
}
