// Stand-in for Mono.Android's Java.Util namespaces (Java.Util, Java.Util.Concurrent, Java.Util.Concurrent.Atomic), plain bodies.
using System;
using Android.Runtime;

namespace Java.Util
{
    public sealed class Locale : Java.Lang.Object
    {
        private readonly string name;
        private Locale(string name) { this.name = name; }
        public static Locale Default => new Locale(System.Globalization.CultureInfo.CurrentCulture.Name.Replace('-', '_'));
        public override string ToString() => name;
    }

    public class Date : Java.Lang.Object
    {
        public Date(long date) { Time = date; }
        public long Time { get; set; }
        /// <summary>
        /// Gives only the local short time here; Java's Date.toString gives the day, date, time,
        /// zone and year.
        /// </summary>
        public override string ToString() => DateTimeOffset.FromUnixTimeMilliseconds(Time).ToLocalTime().ToString("t");
    }
}

namespace Java.Util.Concurrent
{
    public class ConcurrentHashMap : Java.Lang.Object
    {
    }

    public interface IExecutor : IJavaObject
    {
    }

    public interface IExecutorService : IExecutor
    {
    }

    public class Executors : Java.Lang.Object
    {
        public static IExecutorService NewSingleThreadExecutor() => new PlainExecutorService();

        private sealed class PlainExecutorService : Java.Lang.Object, IExecutorService
        {
        }
    }
}

namespace Java.Util.Concurrent.Atomic
{
    public class AtomicInteger : Java.Lang.Number
    {
        private int value;
        public AtomicInteger(int initialValue) { value = initialValue; }
        public int Get() => System.Threading.Volatile.Read(ref value);
        public bool CompareAndSet(int expect, int update) => System.Threading.Interlocked.CompareExchange(ref value, update, expect) == expect;
    }
}
