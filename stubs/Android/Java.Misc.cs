// Stand-in for Mono.Android's smaller Java namespaces: Java.Nio, Java.Security, Java.Text and
// Javax.Net.Ssl. Plain bodies; SecureRandom draws from the system's cryptographic random source.
using System;
using Android.Runtime;

namespace Java.Nio
{
    public abstract class Buffer : Java.Lang.Object
    {
    }

    public abstract class ByteBuffer : Buffer
    {
        /// <summary>
        /// The array is neither kept nor copied here, and Get copies no bytes into dst; in Java the
        /// buffer is backed by the array, and Get fills dst and advances the position.
        /// </summary>
        public static ByteBuffer Wrap(byte[] array) => new PlainByteBuffer();
        public ByteBuffer Get(byte[] dst, int offset, int length) => this;

        private sealed class PlainByteBuffer : ByteBuffer
        {
        }
    }
}

namespace Java.Security
{
    public class SecureRandom : Java.Lang.Object
    {
        public long NextLong() => System.BitConverter.ToInt64(System.Security.Cryptography.RandomNumberGenerator.GetBytes(8), 0);
    }
}

namespace Java.Text
{
    public abstract class Format : Java.Lang.Object
    {
    }

    public class DateFormat : Format
    {
        public string Format(Java.Util.Date date) => date?.ToString();
    }

    public abstract class NumberFormat : Format
    {
        public static NumberFormat Instance { get; } = new PlainNumberFormat();
        public string Format(long number) => number.ToString("N0");
        public string Format(Java.Lang.Object number) => number is Java.Lang.Long l ? Format(l.Value) : number is Java.Lang.Integer i ? Format(i.Value) : string.Empty;

        private sealed class PlainNumberFormat : NumberFormat
        {
        }
    }
}

namespace Javax.Net.Ssl
{
    public interface IKeyManager : IJavaObject
    {
    }

    public interface ITrustManager : IJavaObject
    {
    }

    public class SSLEngine : Java.Lang.Object
    {
    }

    public class SSLContext : Java.Lang.Object
    {
        public static SSLContext GetInstance(string protocol) => new SSLContext();
        public void Init(IKeyManager[] km, ITrustManager[] tm, Java.Security.SecureRandom random) { }
        public SSLEngine CreateSSLEngine() => new SSLEngine();
    }
}
