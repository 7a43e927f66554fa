// Stand-in for Mono.Android's Android.OS namespace, plain bodies. A Bundle keeps what is put in it (it
// is the data carrier between components and of the billing answers); Handler.Post/PostDelayed run
// their action.
using System;
using System.Collections.Generic;
using Android.Runtime;

namespace Android.OS
{
    public interface IBinder : IJavaObject
    {
    }

    public interface IInterface : IJavaObject
    {
        IBinder AsBinder();
    }

    public class Binder : Java.Lang.Object, IBinder
    {
        public Binder() { }
        protected Binder(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public abstract class BaseBundle : Java.Lang.Object
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        internal void Put(string key, object value) { lock (values) values[key] = value; }
        internal object Value(string key) { lock (values) return values.TryGetValue(key, out var v) ? v : null; }
        private T Get<T>(string key, T defaultValue) => Value(key) is T t ? t : defaultValue;
        internal List<KeyValuePair<string, object>> Entries { get { lock (values) return new List<KeyValuePair<string, object>>(values); } }

        public bool ContainsKey(string key) { lock (values) return values.ContainsKey(key); }
        public void Remove(string key) { lock (values) values.Remove(key); }
        public void PutBoolean(string key, bool value) => Put(key, value);
        public void PutInt(string key, int value) => Put(key, value);
        public void PutLong(string key, long value) => Put(key, value);
        public void PutString(string key, string value) => Put(key, value);
        public bool GetBoolean(string key) => Get(key, false);
        public bool GetBoolean(string key, bool defaultValue) => Get(key, defaultValue);
        public int GetInt(string key) => Get(key, 0);
        public int GetInt(string key, int defaultValue) => Get(key, defaultValue);
        public long GetLong(string key) => Get(key, 0L);
        public long GetLong(string key, long defaultValue) => Get(key, defaultValue);
        public string GetString(string key) => Get<string>(key, null);
        public string GetString(string key, string defaultValue) => Get(key, defaultValue);
    }

    public sealed class Bundle : BaseBundle, IParcelable
    {
        public Bundle() { }

        public void PutAll(Bundle bundle) { foreach (var e in bundle.Entries) Put(e.Key, e.Value); }
        public void PutParcelable(string key, IParcelable value) => Put(key, value);
        public void PutParcelableArrayList(string key, IList<IParcelable> value) => Put(key, value);
        public void PutStringArrayList(string key, IList<string> value) => Put(key, value);
        public void PutBundle(string key, Bundle value) => Put(key, value);
        public Bundle GetBundle(string key) => Value(key) as Bundle;
        public ICollection<string> KeySet() { var keys = new List<string>(); foreach (var e in Entries) keys.Add(e.Key); return keys; }
        public Java.Lang.Object GetParcelable(string key) => Value(key) as Java.Lang.Object;
        public IList<IParcelable> GetParcelableArrayList(string key) => Value(key) as IList<IParcelable>;
        public IList<string> GetStringArrayList(string key) => Value(key) as IList<string>;
        public int DescribeContents() => 0;
        public void WriteToParcel(Parcel dest, ParcelableWriteFlags flags) { }
    }

    public interface IParcelable : IJavaObject
    {
        int DescribeContents();
        void WriteToParcel(Parcel dest, ParcelableWriteFlags flags);
    }

    public interface IParcelableCreator : IJavaObject
    {
        Java.Lang.Object CreateFromParcel(Parcel source);
        Java.Lang.Object[] NewArray(int size);
    }

    [Flags]
    public enum ParcelableWriteFlags
    {
        None = 0,
        ReturnValue = 1
    }

    public sealed class Parcel : Java.Lang.Object
    {
        public int ReadInt() => 0;
        public string ReadString() => null;
        public void WriteInt(int val) { }
        public void WriteString(string val) { }
    }

    public class Handler : Java.Lang.Object
    {
        public Handler() { }
        public Handler(Looper looper) { }

        public bool Post(Action action) { action(); return true; }
        public bool PostDelayed(Action action, long delayMillis) { action(); return true; }
        public void RemoveCallbacksAndMessages(Java.Lang.Object token) { }
    }

    public sealed class Looper : Java.Lang.Object
    {
        public static Looper MainLooper { get; } = new Looper();
    }

    public static class Build
    {
        public static string Manufacturer => "unknown";
        public static string Model => "net10.0";

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.O;
            public static string Release => "8.0.0";
        }
    }

    public enum BuildVersionCodes
    {
        Kitkat = 19,
        Lollipop = 21,
        LollipopMr1 = 22,
        M = 23,
        N = 24,
        NMr1 = 25,
        O = 26,
        OMr1 = 27,
        P = 28
    }

    public sealed class PowerManager : Java.Lang.Object
    {
        public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag) => new WakeLock();

        public sealed class WakeLock : Java.Lang.Object
        {
            public bool IsHeld => false;
            public void Acquire() { }
            public void Release() { }
        }
    }

    [Flags]
    public enum WakeLockFlags
    {
        Partial = 1
    }

    public sealed class Debug : Java.Lang.Object
    {
        public static long NativeHeapAllocatedSize => 0;
    }

    public class Environment : Java.Lang.Object
    {
        public static string DirectoryPictures => "Pictures";
        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
            => new Java.IO.File(System.IO.Path.Combine(AppContext.BaseDirectory, "app-data", "external", type));
    }

    public sealed class StrictMode : Java.Lang.Object
    {
        public static void SetVmPolicy(VmPolicy policy) { }

        public sealed class VmPolicy : Java.Lang.Object
        {
            public sealed class Builder : Java.Lang.Object
            {
                public Builder PenaltyDeathOnFileUriExposure() => this;
                public VmPolicy Build() => new VmPolicy();
            }
        }
    }
}
