// Stand-in for Mono.Android's Java.Lang namespace, plain bodies.
using System;
using Android.Runtime;

namespace Java.Lang
{
    /// <summary>
    /// Base of every Java peer. Here a peer has no Java side: its handle is the one it was given.
    /// </summary>
    public class Object : IJavaObject
    {
        public Object()
        {
        }

        protected Object(IntPtr handle, JniHandleOwnership transfer)
        {
            Handle = handle;
        }

        public IntPtr Handle { get; private set; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public static class JavaSystem
    {
        public static string GetProperty(string name) => null;
    }
}
