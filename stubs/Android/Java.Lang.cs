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
        /// <summary>
        /// No Java instance is created here, so Handle stays IntPtr.Zero; in Mono.Android this
        /// constructor creates the Java object.
        /// </summary>
        public Object()
        {
        }

        /// <summary>
        /// The transfer argument is ignored here; Mono.Android uses it to decide how the JNI
        /// reference to handle is taken over or released.
        /// </summary>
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

        /// <summary>
        /// Always null in this stub; Mono.Android returns the managed peer for a non-zero handle
        /// and creates one when needed.
        /// </summary>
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

        public static implicit operator Object(string value) => value == null ? null : new String(value);
        public static implicit operator Object(int value) => new Integer(value);
        public static implicit operator Object(long value) => new Long(value);
        public static implicit operator Object(float value) => new Float(value);
        public static implicit operator Object(double value) => new Double(value);
        public static explicit operator int(Object value) => value is Integer i ? i.Value : 0;
    }

    public abstract class Enum : Object
    {
        protected Enum(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public string Name() => null;
    }

    public sealed class Boolean : Object
    {
    }

    public abstract class Number : Object
    {
    }

    public sealed class Integer : Number
    {
        public Integer(int value) { Value = value; }
        internal int Value { get; }
        public override string ToString() => Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    public sealed class Long : Number
    {
        public Long(long value) { Value = value; }
        internal long Value { get; }
        public override string ToString() => Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    public sealed class Float : Number
    {
        public Float(float value) { Value = value; }
        internal float Value { get; }
        public override string ToString() => Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    public sealed class Double : Number
    {
        public Double(double value) { Value = value; }
        internal double Value { get; }
        public override string ToString() => Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    public class Throwable : System.Exception, IJavaObject, IJavaPeerable
    {
        public Throwable() { }
        public Throwable(string message) : base(message) { }
        public IntPtr Handle => IntPtr.Zero;
        public void Dispose() { }
    }

    public class Exception : Throwable
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
    }

    public interface ICharSequence : IJavaObject
    {
    }

    public sealed class String : Object, ICharSequence
    {
        private readonly string value;
        public String(string value) { this.value = value; }
        public override string ToString() => value;
    }

    public class RuntimeException : Exception
    {
        public RuntimeException() { }
        public RuntimeException(string message) : base(message) { }
    }

    public class IllegalArgumentException : RuntimeException
    {
    }

    public class IndexOutOfBoundsException : RuntimeException
    {
    }

    public class NullPointerException : RuntimeException
    {
    }

    public class ClassCastException : RuntimeException
    {
        public ClassCastException(string message) : base(message) { }
    }

    public sealed class Class : Object
    {
        private Class(System.Type type) { Type = type; }
        internal System.Type Type { get; }
        public static Class FromType(System.Type type) => new Class(type);
    }

    public class Runtime : Object
    {
        private static readonly Runtime runtime = new Runtime();
        public static Runtime GetRuntime() => runtime;
        /// <summary>
        /// Fixed at long.MaxValue here; Java gives the heap limit, and gives long.MaxValue only
        /// when there is none.
        /// </summary>
        public long MaxMemory() => long.MaxValue;
    }

    public class IllegalStateException : Exception
    {
        public IllegalStateException() { }
        public IllegalStateException(string message) : base(message) { }
    }

    public class UnsupportedOperationException : Exception
    {
        public UnsupportedOperationException() { }
        public UnsupportedOperationException(string message) : base(message) { }
    }

    public static class JavaSystem
    {
        /// <summary>
        /// Every property reads as null here, unlike Java, which returns the value of a system
        /// property that is set.
        /// </summary>
        public static string GetProperty(string name) => null;
    }
}
