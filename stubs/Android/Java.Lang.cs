// Stand-in for Mono.Android's Java.Lang namespace, plain bodies.
using System;
using Android.Runtime;
using Java.Interop;

namespace Java.Lang
{
    /// <summary>
    /// Base of every Java peer. Here a peer has no Java side: its handle is the one it was given.
    /// </summary>
    public class Object : IJavaObject, IJavaPeerable
    {
        public Object()
        {
        }

        protected Object(IntPtr handle, JniHandleOwnership transfer)
        {
            Handle = handle;
        }

        public IntPtr Handle { get; private set; }

        public virtual JniPeerMembers JniPeerMembers => null;

        protected virtual IntPtr ThresholdClass => IntPtr.Zero;

        protected virtual Type ThresholdType => GetType();

        protected void SetHandle(IntPtr value, JniHandleOwnership transfer)
        {
            Handle = value;
        }

        public static T GetObject<T>(IntPtr handle, JniHandleOwnership transfer) where T : class, IJavaObject => null;

        public static T GetObject<T>(IntPtr jnienv, IntPtr handle, JniHandleOwnership transfer) where T : class, IJavaObject => null;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public abstract class Enum : Object
    {
        protected Enum(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public string Name() => null;
    }

    public sealed class Boolean : Object
    {
    }

    public class Throwable : System.Exception, IJavaObject, IJavaPeerable
    {
        public Throwable() { }
        public Throwable(string message) : base(message) { }
        public IntPtr Handle => IntPtr.Zero;
        public new void Dispose() { }
    }

    public class Exception : Throwable
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
    }

    public static class JavaSystem
    {
        public static string GetProperty(string name) => null;
    }
}
