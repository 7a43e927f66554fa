// Stand-in for Mono.Android's Android.OS namespace, plain bodies. A Bundle keeps what is put in it (it
// is the data carrier between components and of the billing answers). The main looper is one thread
// that runs, in order, what is posted to it (Handler.Post, PostDelayed after its delay); it carries a
// SynchronizationContext, so an await begun on it resumes on it, as on Xamarin.Android.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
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
        public Java.Lang.ICharSequence GetCharSequenceFormatted(string key) => Value(key) is string text ? new Java.Lang.String(text) : Value(key) as Java.Lang.ICharSequence;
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
        /// <summary>
        /// Reads give 0 or null and writes are dropped, so nothing round-trips through a Parcel,
        /// unlike Android's.
        /// </summary>
        public int ReadInt() => 0;
        public string ReadString() => null;
        public void WriteInt(int val) { }
        public void WriteString(string val) { }
    }

    public class Handler : Java.Lang.Object
    {
        private readonly Looper looper;

        /// <summary>
        /// Always the main looper; Android's parameterless Handler binds to the calling thread's
        /// looper and throws on a thread without one.
        /// </summary>
        public Handler() : this(Looper.MainLooper) { }
        public Handler(Looper looper) { this.looper = looper; }

        public bool Post(Action action) { looper.Enqueue(this, action, 0); return true; }
        public bool PostDelayed(Action action, long delayMillis) { looper.Enqueue(this, action, delayMillis); return true; }
        public void RemoveCallbacks(Action action) => looper.Remove(this, action);
        /// <summary>
        /// The token is ignored and every callback this handler posted is removed; Android removes
        /// only those posted with that token, and all of them only when the token is null.
        /// </summary>
        public void RemoveCallbacksAndMessages(Java.Lang.Object token) => looper.Remove(this, null);
    }

    /// <summary>
    /// The main thread's message queue: one thread that runs each posted action when it is due, in
    /// the order posted. An exception that an action lets out is logged as Android's runtime logs a
    /// crash of the main thread (host side: UncaughtExceptions), and the loop goes on.
    /// </summary>
    public sealed class Looper : Java.Lang.Object
    {
        private readonly object gate = new object();
        private readonly List<(long Due, long Sequence, object Owner, Action Action)> queue = new List<(long, long, object, Action)>();
        private readonly Stopwatch clock = Stopwatch.StartNew();
        private readonly List<Exception> uncaught = new List<Exception>();
        private readonly Thread thread;
        private long sequence;
        private bool running;

        private Looper()
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        public static Looper MainLooper { get; } = new Looper();

        public static Looper MyLooper() => MainLooper.IsCurrentThread ? MainLooper : null;

        public bool IsCurrentThread => Thread.CurrentThread == thread;

        /// <summary>
        /// The exceptions that ended a main-thread action, in order (host side).
        /// </summary>
        public IReadOnlyList<Exception> UncaughtExceptions { get { lock (gate) return uncaught.ToArray(); } }

        /// <summary>
        /// True when no action runs and none is due (host side).
        /// </summary>
        public bool IsIdle { get { lock (gate) return !running && (queue.Count == 0 || queue[0].Due > clock.ElapsedMilliseconds); } }

        internal void Enqueue(object owner, Action action, long delayMillis)
        {
            lock (gate)
            {
                var item = (clock.ElapsedMilliseconds + Math.Max(0, delayMillis), ++sequence, owner, action);
                var index = queue.FindIndex(queued => queued.Due > item.Item1);
                queue.Insert(index < 0 ? queue.Count : index, item);
                Monitor.PulseAll(gate);
            }
        }

        internal void Remove(object owner, Action action)
        {
            lock (gate) queue.RemoveAll(queued => queued.Owner == owner && (action == null || queued.Action == action));
        }

        /// <summary>
        /// Runs the action on the main thread, after what is already due, and waits for it; what
        /// it throws is thrown here (host side). On the main thread it runs at once.
        /// </summary>
        public void Invoke(Action action)
        {
            if (IsCurrentThread)
            {
                action();
                return;
            }

            Exception thrown = null;
            using (var done = new ManualResetEventSlim())
            {
                Enqueue(this, () =>
                {
                    try { action(); }
                    catch (Exception e) { thrown = e; }
                    finally { done.Set(); }
                }, 0);
                done.Wait();
            }
            if (thrown != null)
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(thrown).Throw();
        }

        public T Invoke<T>(Func<T> function)
        {
            var result = default(T);
            Invoke(() => { result = function(); });
            return result;
        }

        private void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new MainThreadContext(this));
            while (true)
            {
                Action action;
                lock (gate)
                {
                    running = false;
                    while (queue.Count == 0 || queue[0].Due > clock.ElapsedMilliseconds)
                        Monitor.Wait(gate, queue.Count == 0 ? Timeout.Infinite : (int)Math.Max(1, queue[0].Due - clock.ElapsedMilliseconds));
                    action = queue[0].Action;
                    queue.RemoveAt(0);
                    running = true;
                }

                try
                {
                    action();
                }
                catch (Exception e)
                {
                    lock (gate) uncaught.Add(e);
                    Android.Util.Log.Error("AndroidRuntime", "FATAL EXCEPTION: main\n" + e);
                }
            }
        }

        private sealed class MainThreadContext : SynchronizationContext
        {
            private readonly Looper looper;

            public MainThreadContext(Looper looper) { this.looper = looper; }

            public override void Post(SendOrPostCallback d, object state) => looper.Enqueue(looper, () => d(state), 0);
            public override void Send(SendOrPostCallback d, object state) => looper.Invoke(() => d(state));
            public override SynchronizationContext CreateCopy() => this;
        }
    }

    public static class Build
    {
        public static string Manufacturer => "unknown";
        public static string Model => "net10.0";

        public static class VERSION
        {
            /// <summary>
            /// Fixed at O on every run; on Android it reports the device's API level.
            /// </summary>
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
            /// <summary>
            /// Always false, even after Acquire; Android's wake lock reports true while it is held.
            /// </summary>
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
        /// <summary>
        /// Always 0; Android reports the native heap bytes in use.
        /// </summary>
        public static long NativeHeapAllocatedSize => 0;
    }

    public class Environment : Java.Lang.Object
    {
        public static string DirectoryPictures => "Pictures";
        /// <summary>
        /// Resolves under the program's base directory rather than the device's shared storage, as
        /// Android does.
        /// </summary>
        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
            => new Java.IO.File(System.IO.Path.Combine(AppContext.BaseDirectory, "app-data", "external", type));
    }

    public sealed class StrictMode : Java.Lang.Object
    {
        /// <summary>
        /// The policy is ignored, so exposing a file URI never ends the process as the built
        /// penalty would on Android.
        /// </summary>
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
