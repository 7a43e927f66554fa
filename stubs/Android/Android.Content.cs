// Stand-in for Mono.Android's Android.Content namespaces (Android.Content, Android.Content.PM), plain
// bodies. GetSystemService hands out one manager of the asked kind per process; Resources are a plain
// object; StartActivity/StartService/SendBroadcast record their intent in
// Android.App.Application.StartedIntents, BindService its intent and connection in
// Android.App.Application.Bindings; RegisterReceiver records a receiver with its filter's actions
// until UnregisterReceiver, and a broadcast that SendBroadcast or the host (DeliverBroadcast) sends
// reaches each one registered for its action, on the main thread; an Intent keeps its extras in a Bundle
// (a copy keeps them, with its action, component, data, type, package and flags); SharedPreferences
// keep their values in a file per name under the app's folder; the
// PackageManager answers from the installed packages (the app, Google Play services, the Play Store,
// which installed the app) and QueryIntentActivities with PackageManager.InstalledActivities (none
// unless the host installs one).
using System;
using System.Collections.Generic;
using System.IO;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Util;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string AlarmService = "alarm";
        public const string AudioService = "audio";
        public const string ClipboardService = "clipboard";
        public const string ConnectivityService = "connectivity";
        public const string InputMethodService = "input_method";
        public const string LayoutInflaterService = "layout_inflater";
        public const string NotificationService = "notification";
        public const string PowerService = "power";
        public const string SearchService = "search";
        public const string WifiService = "wifi";

        private static readonly Dictionary<string, Java.Lang.Object> services = new Dictionary<string, Java.Lang.Object>();
        private static readonly Resources resources = new Resources();
        private static readonly PackageManager packageManager = new PlainPackageManager();
        private static readonly List<(BroadcastReceiver Receiver, IntentFilter Filter)> receivers = new List<(BroadcastReceiver, IntentFilter)>();

        protected Context() { }
        protected Context(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>
        /// The app's private files live under the host program's folder.
        /// </summary>
        public virtual Java.IO.File FilesDir
        {
            get
            {
                var path = Path.Combine(AppContext.BaseDirectory, "app-data", "files");
                Directory.CreateDirectory(path);
                return new Java.IO.File(path);
            }
        }

        public virtual Resources Resources => resources;
        public virtual Resources.Theme Theme { get; } = new Resources.Theme();
        public virtual Context ApplicationContext => Android.App.Application.Context;
        public virtual string PackageName => "com.ixsazo.cr";
        public virtual PackageManager PackageManager => packageManager;
        public virtual ContentResolver ContentResolver { get; } = new ContentResolver();
        public virtual AssetManager Assets { get; } = new AssetManager();
        public virtual Looper MainLooper => Looper.MainLooper;

        public string GetString(int resId) => Resources.GetString(resId);
        public string GetString(int resId, params Java.Lang.Object[] formatArgs) => Resources.GetString(resId, formatArgs);

        /// <summary>
        /// Every permission is granted in this stub; Android returns Denied for a permission the
        /// app has not been granted.
        /// </summary>
        public virtual Permission CheckSelfPermission(string permission) => Permission.Granted;
        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => PlainSharedPreferences.Named(name);
        /// <summary>
        /// Returns this context for any package, unlike Android, which builds a context for the
        /// named package or throws NameNotFoundException.
        /// </summary>
        public virtual Context CreatePackageContext(string packageName, PackageContextFlags flags) => this;
        public TypedArray ObtainStyledAttributes(IAttributeSet set, int[] attrs) => new TypedArray();
        /// <summary>
        /// The attributes are ignored, and an empty TypedArray comes back; Android resolves them
        /// from the set and the theme.
        /// </summary>
        public TypedArray ObtainStyledAttributes(IAttributeSet set, int[] attrs, int defStyleAttr, int defStyleRes) => new TypedArray();

        /// <summary>
        /// One manager of the asked kind, made on first request and kept for the process.
        /// </summary>
        public virtual Java.Lang.Object GetSystemService(string name)
        {
            lock (services)
            {
                if (!services.TryGetValue(name, out var service))
                {
                    service = name switch
                    {
                        AlarmService => new Android.App.AlarmManager(),
                        AudioService => new Android.Media.AudioManager(),
                        ClipboardService => new ClipboardManager(),
                        ConnectivityService => new Android.Net.ConnectivityManager(),
                        InputMethodService => new Android.Views.InputMethods.InputMethodManager(),
                        LayoutInflaterService => new Android.Views.LayoutInflater(this),
                        NotificationService => new Android.App.NotificationManager(),
                        PowerService => new Android.OS.PowerManager(),
                        SearchService => new Android.App.SearchManager(),
                        WifiService => new Android.Net.Wifi.WifiManager(),
                        _ => null
                    };
                    services[name] = service;
                }
                return service;
            }
        }

        /// <summary>
        /// The intent is only recorded; Android throws ActivityNotFoundException when no activity
        /// answers it.
        /// </summary>
        public virtual void StartActivity(Intent intent) => Android.App.Application.Record(intent);
        public void StartActivity(Type type) => StartActivity(new Intent(this, type));
        public virtual ComponentName StartService(Intent intent) { Android.App.Application.Record(intent); return intent?.Component; }
        public virtual ComponentName StartForegroundService(Intent service) => StartService(service);
        public virtual void SendBroadcast(Intent intent)
        {
            Android.App.Application.Record(intent);
            // An intent that names a component reaches no receiver here, while Android delivers it
            // to that component.
            if (intent.Component == null) Looper.MainLooper.Enqueue(this, () => DeliverBroadcast(intent), 0);
        }

        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (receivers) receivers.Add((receiver, filter));
            // Always null, while Android returns the current sticky broadcast that matches the
            // filter.
            return null;
        }

        public virtual void UnregisterReceiver(BroadcastReceiver receiver)
        {
            // A receiver that was never registered is ignored here, while Android throws
            // IllegalArgumentException.
            lock (receivers) receivers.RemoveAll(registered => registered.Receiver == receiver);
        }

        /// <summary>
        /// Hands a broadcast, on the main thread, to each receiver registered for its action, and
        /// returns when they have had it (host side: the system's broadcasts, such as a network
        /// change, go out this way).
        /// </summary>
        public static void DeliverBroadcast(Intent intent) => Looper.MainLooper.Invoke(() =>
        {
            List<BroadcastReceiver> matching;
            lock (receivers) matching = receivers.FindAll(registered => registered.Filter.HasAction(intent.Action)).ConvertAll(registered => registered.Receiver);
            foreach (var receiver in matching)
                receiver.OnReceive(Android.App.Application.Context, intent);
        });
        /// <summary>
        /// Always true, while Android returns false when no service matches the intent.
        /// </summary>
        public virtual bool BindService(Intent service, IServiceConnection conn, Bind flags) { Android.App.Application.RecordBinding(service, conn); return true; }
        public virtual void UnbindService(IServiceConnection conn) => Android.App.Service.Unbind(conn);

        private sealed class PlainPackageManager : PackageManager
        {
        }
    }

    public class ContextWrapper : Context
    {
        public ContextWrapper() { }
        /// <summary>
        /// The base context is dropped, so nothing is delegated to it as Android's ContextWrapper
        /// does.
        /// </summary>
        public ContextWrapper(Context @base) { }
        protected ContextWrapper(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public enum FileCreationMode
    {
        Private = 0
    }

    [Flags]
    public enum PackageContextFlags
    {
        IncludeCode = 1,
        IgnoreSecurity = 2
    }

    [Flags]
    public enum Bind
    {
        AutoCreate = 1
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 1,
        NoAnimation = 65536,
        ExcludeFromRecents = 8388608,
        ClearTop = 67108864,
        NewTask = 268435456,
        SingleTop = 536870912,
        ClearTask = 32768
    }

    public class Intent : Java.Lang.Object, IParcelable
    {
        public const string ActionMediaButton = "android.intent.action.MEDIA_BUTTON";
        public const string ActionMyPackageReplaced = "android.intent.action.MY_PACKAGE_REPLACED";
        public const string ActionPick = "android.intent.action.PICK";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionSendto = "android.intent.action.SENDTO";
        public const string ActionTimeChanged = "android.intent.action.TIME_SET";
        public const string ActionTimezoneChanged = "android.intent.action.TIMEZONE_CHANGED";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ExtraChosenComponent = "android.intent.extra.CHOSEN_COMPONENT";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraInitialIntents = "android.intent.extra.INITIAL_INTENTS";
        public const string ExtraKeyEvent = "android.intent.extra.KEY_EVENT";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";

        private Bundle extras;

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
        public Intent(Context packageContext, Type type) { Component = new ComponentName(packageContext, type); }
        public Intent(Intent o)
        {
            Action = o?.Action; Component = o?.Component; Data = o?.Data; Type = o?.Type; Package = o?.Package; Flags = o?.Flags ?? 0;
            if (o?.extras != null) PutExtras(o.extras);
        }

        public virtual string Action { get; set; }
        public virtual ComponentName Component { get; set; }
        public virtual Android.Net.Uri Data { get; set; }
        public virtual string Package { get; set; }
        public virtual string Type { get; set; }
        public virtual ActivityFlags Flags { get; set; }
        public virtual Bundle Extras => extras;

        /// <summary>
        /// Gives a plain copy of the target and drops the title, unlike Android, which wraps the
        /// target in an ACTION_CHOOSER intent.
        /// </summary>
        public static Intent CreateChooser(Intent target, string title) => new Intent(target);
        public static Intent CreateChooser(Intent target, string title, IntentSender sender) => new Intent(target);

        private Bundle Ensure() => extras ?? (extras = new Bundle());
        public Intent PutExtra(string name, string value) { Ensure().PutString(name, value); return this; }
        public Intent PutExtra(string name, string[] value) { Ensure().Put(name, value); return this; }
        public Intent PutExtra(string name, int value) { Ensure().PutInt(name, value); return this; }
        public Intent PutExtra(string name, long value) { Ensure().PutLong(name, value); return this; }
        public Intent PutExtra(string name, bool value) { Ensure().PutBoolean(name, value); return this; }
        public Intent PutExtra(string name, Java.Lang.ICharSequence value) { Ensure().PutString(name, value?.ToString()); return this; }
        public Intent PutExtra(string name, IParcelable value) { Ensure().PutParcelable(name, value); return this; }
        public Intent PutExtra(string name, IParcelable[] value) { Ensure().Put(name, value); return this; }
        public Intent PutExtras(Bundle extras) { Ensure().PutAll(extras); return this; }
        public void RemoveExtra(string name) => extras?.Remove(name);
        public bool HasExtra(string name) => extras?.ContainsKey(name) ?? false;
        public string GetStringExtra(string name) => extras?.GetString(name);
        public int GetIntExtra(string name, int defaultValue) => extras?.GetInt(name, defaultValue) ?? defaultValue;
        public bool GetBooleanExtra(string name, bool defaultValue) => extras?.GetBoolean(name, defaultValue) ?? defaultValue;
        public Java.Lang.Object GetParcelableExtra(string name) => extras?.GetParcelable(name);

        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
        public Intent SetType(string type) { Type = type; return this; }
        public Intent SetPackage(string packageName) { Package = packageName; return this; }
        public Intent SetComponent(ComponentName component) { Component = component; return this; }
        public Intent SetClass(Context packageContext, Type type) { Component = new ComponentName(packageContext, type); return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        /// <summary>
        /// The category is dropped, so it never takes part in matching.
        /// </summary>
        public Intent AddCategory(string category) => this;
        public Intent SetClassName(string packageName, string className) { Component = new ComponentName(packageName, className); return this; }
        public int DescribeContents() => 0;
        /// <summary>
        /// Writes nothing to the parcel.
        /// </summary>
        public void WriteToParcel(Parcel dest, ParcelableWriteFlags flags) { }
    }

    public class ComponentName : Java.Lang.Object
    {
        /// <summary>
        /// PackageName stays null here, where Android takes it from the context.
        /// </summary>
        public ComponentName(Context context, Type type) { ClassName = type.FullName; }
        public ComponentName(Context context, Java.Lang.Class cls) { ClassName = cls.Type.FullName; }
        public ComponentName(string pkg, string cls) { PackageName = pkg; ClassName = cls; }
        public ComponentName(Context pkg, string cls) { ClassName = cls; }
        public string PackageName { get; }
        public string ClassName { get; }
    }

    public class IntentFilter : Java.Lang.Object
    {
        private readonly List<string> actions = new List<string>();

        public IntentFilter() { }
        public IntentFilter(string action) { AddAction(action); }
        public void AddAction(string action) => actions.Add(action);
        public bool HasAction(string action) => actions.Contains(action);
    }

    public class ActivityNotFoundException : Java.Lang.RuntimeException
    {
    }

    public class IntentSender : Java.Lang.Object
    {
        /// <summary>
        /// The intent that its pending intent sends.
        /// </summary>
        internal Intent Intent;
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        protected BroadcastReceiver() { }
        protected BroadcastReceiver(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public abstract void OnReceive(Context context, Intent intent);
    }

    public class ContentResolver : Java.Lang.Object
    {
        // No content provider runs beside the app here.
        public System.IO.Stream OpenInputStream(Android.Net.Uri uri) => throw new Java.IO.FileNotFoundException("No content provider: " + uri);
    }

    public interface IServiceConnection : IJavaObject
    {
        void OnServiceConnected(ComponentName name, IBinder service);
        void OnServiceDisconnected(ComponentName name);
    }

    public interface ISharedPreferences : IJavaObject
    {
        bool GetBoolean(string key, bool defValue);
        string GetString(string key, string defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor : IJavaObject
    {
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor Remove(string key);
        bool Commit();
    }

    /// <summary>
    /// Preferences kept in a file of their name under the app's folder (app-data/shared_prefs), for
    /// as long as the app's files stay; one instance per name, as Android keeps it, read from the
    /// file once; the editor's changes are written by Commit.
    /// </summary>
    internal sealed class PlainSharedPreferences : Java.Lang.Object, ISharedPreferences, ISharedPreferencesEditor
    {
        private static readonly Dictionary<string, PlainSharedPreferences> named = new Dictionary<string, PlainSharedPreferences>();
        private readonly string path;
        private readonly Dictionary<string, string> values;

        private PlainSharedPreferences(string name)
        {
            path = Path.Combine(AppContext.BaseDirectory, "app-data", "shared_prefs", name + ".json");
            values = File.Exists(path) ? System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>();
        }

        public static PlainSharedPreferences Named(string name)
        {
            lock (named)
                return named.TryGetValue(name, out var preferences) ? preferences : named[name] = new PlainSharedPreferences(name);
        }

        public bool GetBoolean(string key, bool defValue) => values.TryGetValue(key, out var value) ? bool.Parse(value) : defValue;
        public string GetString(string key, string defValue) => values.TryGetValue(key, out var value) ? value : defValue;
        public ISharedPreferencesEditor Edit() => this;
        public ISharedPreferencesEditor PutBoolean(string key, bool value) { values[key] = value.ToString(); return this; }
        public ISharedPreferencesEditor Remove(string key) { values.Remove(key); return this; }
        public bool Commit()
        {
            lock (named)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, System.Text.Json.JsonSerializer.Serialize(values));
            }
            return true;
        }
    }

    public interface IDialogInterface : IJavaObject
    {
        void Cancel();
        void Dismiss();
    }

    public interface IDialogInterfaceOnCancelListener : IJavaObject
    {
        void OnCancel(IDialogInterface dialog);
    }

    public interface IDialogInterfaceOnDismissListener : IJavaObject
    {
        void OnDismiss(IDialogInterface dialog);
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }

    public class ClipboardManager : Java.Lang.Object
    {
        public ClipData PrimaryClip { get; set; }
    }

    public class ClipData : Java.Lang.Object
    {
        /// <summary>
        /// The label and text are dropped, so the clip is empty.
        /// </summary>
        public static ClipData NewPlainText(string label, string text) => new ClipData();
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1
    }

    [Flags]
    public enum PackageInfoFlags
    {
        Activities = 1
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; set; }
        public int VersionCode { get; set; }
    }

    public class ApplicationInfo : Java.Lang.Object
    {
        public int Icon { get; set; }
    }

    public class ActivityInfo : Java.Lang.Object
    {
        public string Name { get; set; }
        public string PackageName { get; set; }
    }

    public class ResolveInfo : Java.Lang.Object
    {
        public ActivityInfo ActivityInfo { get; set; }
        public int Icon { get; set; }
        /// <summary>
        /// Always null, where Android gives the activity's label.
        /// </summary>
        public string LoadLabel(PackageManager pm) => null;
    }

    public abstract class PackageManager : Java.Lang.Object
    {
        /// <summary>
        /// The installed packages by name, with their versions (host side): the app itself, a
        /// current Google Play services and the Play Store.
        /// </summary>
        public static Dictionary<string, PackageInfo> InstalledPackages { get; } = new Dictionary<string, PackageInfo>
        {
            ["com.ixsazo.cr"] = new PackageInfo { VersionName = "1.0" },
            ["com.google.android.gms"] = new PackageInfo { VersionName = "23.45.12" },
            ["com.android.vending"] = new PackageInfo { VersionName = "38.4.25" }
        };

        /// <summary>
        /// The package of the store that installed the app (host side): the Play Store's.
        /// </summary>
        public static string Installer { get; set; } = "com.android.vending";

        /// <summary>
        /// The package name is ignored here, and an unknown package does not throw as it does on
        /// Android.
        /// </summary>
        public virtual string GetInstallerPackageName(string packageName) => Installer;
        public virtual PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) =>
            InstalledPackages.TryGetValue(packageName, out var info) ? info : throw new NameNotFoundException();
        /// <summary>
        /// An unknown package gets an empty ApplicationInfo, where Android throws
        /// NameNotFoundException.
        /// </summary>
        public virtual ApplicationInfo GetApplicationInfo(string packageName, PackageInfoFlags flags) => new ApplicationInfo();
        /// <summary>
        /// Other apps' activities that answer an intent, such as a browser (host side); none unless the host installs one.
        /// </summary>
        public static List<ResolveInfo> InstalledActivities { get; } = new List<ResolveInfo>();
        public virtual IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags) => new List<ResolveInfo>(InstalledActivities);
        /// <summary>
        /// Always null, even for an installed package with a launcher activity, for which Android
        /// returns an intent.
        /// </summary>
        public virtual Intent GetLaunchIntentForPackage(string packageName) => null;

        public class NameNotFoundException : Java.Lang.Exception
        {
        }
    }

    public class LabeledIntent : Intent
    {
        public LabeledIntent(Intent origIntent, string sourcePackage, string nonLocalizedLabel, int icon) : base(origIntent) { SourcePackage = sourcePackage; }
        public string SourcePackage { get; }
        public Android.Graphics.Drawables.Drawable LoadIcon(PackageManager pm) => null;
        /// <summary>
        /// Null, where Android returns the label given to the constructor.
        /// </summary>
        public string LoadLabel(PackageManager pm) => null;
    }
}
