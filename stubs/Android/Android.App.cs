// Stand-in for Mono.Android's Android.App namespace (with Xamarin's manifest attributes), plain bodies.
// StartActivity/StartService/SendBroadcast record their intent in Application.StartedIntents, and
// BindService its intent and connection in Application.Bindings; NotificationManager keeps what is
// posted (or shown by StartForeground) until it is cancelled (a notification keeps its title, text, content intent, large icon and
// actions); an activity started for a result hands its result to the one that
// asked when it finishes; RunOnUiThread runs its action; FindViewById<T> hands out a view of the
// asked type; an activity's or dialog's window is a plain object; a PendingIntent keeps the intent it
// sends, and the alarms set are recorded in AlarmManager.SetAlarms.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
    public class Application : ContextWrapper
    {
        private static readonly List<Intent> startedIntents = new List<Intent>();
        private static readonly List<(Intent, IServiceConnection)> bindings = new List<(Intent, IServiceConnection)>();

        private static Application current;

        /// <summary>
        /// The application's context: the app's own Application object once the host has made it,
        /// until then one plain Application.
        /// </summary>
        public static Context Context => current ?? (current = new Application());

        public Application() { if (GetType() != typeof(Application)) current = this; }
        protected Application(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { if (GetType() != typeof(Application)) current = this; }

        /// <summary>
        /// The intents handed to StartActivity, StartService and SendBroadcast, in order (host side).
        /// </summary>
        public static IReadOnlyList<Intent> StartedIntents { get { lock (startedIntents) return startedIntents.ToArray(); } }

        internal static void Record(Intent intent) { lock (startedIntents) startedIntents.Add(intent); }

        /// <summary>
        /// The intents and connections handed to BindService, in order (host side).
        /// </summary>
        public static IReadOnlyList<(Intent Intent, IServiceConnection Connection)> Bindings { get { lock (bindings) return bindings.ToArray(); } }

        internal static void RecordBinding(Intent intent, IServiceConnection connection) { lock (bindings) bindings.Add((intent, connection)); }

        public virtual void OnCreate() { }
        public virtual void OnLowMemory() { }
        public virtual void OnTrimMemory([GeneratedEnum] TrimMemory level) { }
        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) { }

        public interface IActivityLifecycleCallbacks : IJavaObject
        {
            void OnActivityCreated(Activity activity, Bundle savedInstanceState);
            void OnActivityDestroyed(Activity activity);
            void OnActivityPaused(Activity activity);
            void OnActivityResumed(Activity activity);
            void OnActivitySaveInstanceState(Activity activity, Bundle outState);
            void OnActivityStarted(Activity activity);
            void OnActivityStopped(Activity activity);
        }
    }

    public enum TrimMemory
    {
        Complete = 80,
        Moderate = 60,
        Background = 40,
        UiHidden = 20,
        RunningCritical = 15,
        RunningLow = 10,
        RunningModerate = 5
    }

    public enum Result
    {
        Canceled = 0,
        FirstUser = 1,
        Ok = -1
    }

    public class Activity : ContextThemeWrapper
    {
        private static readonly Dictionary<Intent, (Activity Caller, int RequestCode)> resultRequests = new Dictionary<Intent, (Activity, int)>();
        private readonly Dictionary<int, View> views = new Dictionary<int, View>();
        private PlainWindow window;
        private Result resultCode = Result.Canceled;
        private Intent resultData;

        public Activity() { }
        protected Activity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Application Application => Application.Context as Application;
        public virtual Intent Intent { get; set; }
        public Window Window => window ?? (window = new PlainWindow(this));
        public IWindowManager WindowManager => (PlainWindow)Window;
        public virtual LayoutInflater LayoutInflater => LayoutInflater.From(this);
        public virtual MenuInflater MenuInflater => new MenuInflater(this);
        public bool IsDestroyed => false;
        public ComponentName ComponentName => new ComponentName(this, GetType());
        public FragmentManager FragmentManager { get; } = new FragmentManager();

        public T FindViewById<T>(int id) where T : View => ViewStore.Get<T>(views, id, this);
        public View FindViewById(int id) => FindViewById<View>(id);

        public void RunOnUiThread(Action action) => action();

        public virtual void SetContentView(int layoutResID) { }
        public virtual void SetContentView(View view) { }
        public bool IsFinishing { get; private set; }
        public virtual void Finish()
        {
            IsFinishing = true;
            (Activity Caller, int RequestCode) request;
            lock (resultRequests)
                if (Intent == null || !resultRequests.Remove(Intent, out request)) return;
            request.Caller.OnActivityResult(request.RequestCode, resultCode, resultData);
        }
        public virtual void FinishAffinity() => IsFinishing = true;
        public virtual void FinishAndRemoveTask() => IsFinishing = true;
        public void SetResult([GeneratedEnum] Result resultCode) => this.resultCode = resultCode;
        public void SetResult([GeneratedEnum] Result resultCode, Intent data) { this.resultCode = resultCode; resultData = data; }
        public virtual void StartActivityForResult(Intent intent, int requestCode)
        {
            lock (resultRequests) resultRequests[intent] = (this, requestCode);
            Application.Record(intent);
        }
        public virtual void StartIntentSenderForResult(IntentSender intent, int requestCode, Intent fillInIntent, [GeneratedEnum] ActivityFlags flagsMask, [GeneratedEnum] ActivityFlags flagsValues, int extraFlags) { }
        public virtual void OverridePendingTransition(int enterAnim, int exitAnim) { }
        public virtual void InvalidateOptionsMenu() { }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnSaveInstanceState(Bundle outState) { }
        protected virtual void OnRestoreInstanceState(Bundle savedInstanceState) { }
        protected virtual void OnPostCreate(Bundle savedInstanceState) { }
        protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data) { }
        public virtual void OnBackPressed() { }
        public virtual bool OnCreateOptionsMenu(IMenu menu) => false;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        public virtual void OnConfigurationChanged(Android.Content.Res.Configuration newConfig) { }
        public virtual bool OnKeyUp([GeneratedEnum] Keycode keyCode, KeyEvent e) => false;
        public virtual bool DispatchKeyEvent(KeyEvent e) => false;
    }

    public abstract class Service : ContextWrapper
    {
        protected Service() { }
        protected Service(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Application Application => Application.Context as Application;

        public abstract IBinder OnBind(Intent intent);
        public virtual void OnCreate() { }
        public virtual void OnDestroy() { }
        public virtual StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
        public virtual void OnTaskRemoved(Intent rootIntent) { }
        private int foregroundId;

        /// <summary>
        /// The foreground notification is posted as Notify posts it; StopForeground can take it away.
        /// </summary>
        public void StartForeground(int id, Notification notification)
        {
            foregroundId = id;
            NotificationManager.FromContext(this).Notify(id, notification);
        }

        public void StopForeground(bool removeNotification)
        {
            if (removeNotification) NotificationManager.FromContext(this).Cancel(foregroundId);
        }
        public void StopSelf() { }
    }

    public enum StartCommandResult
    {
        StickyCompatibility = 0,
        Sticky = 1,
        NotSticky = 2,
        RedeliverIntent = 3
    }

    [Flags]
    public enum StartCommandFlags
    {
        Redelivery = 1,
        Retry = 2
    }

    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        private readonly Dictionary<int, View> views = new Dictionary<int, View>();
        private PlainWindow window;

        public Dialog(Context context) { Context = context; }
        public Dialog(Context context, int themeResId) : this(context) { }
        protected Dialog(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Context Context { get; }
        public Window Window => window ?? (window = new PlainWindow(Context));
        public bool IsShowing => false;

        public event EventHandler CancelEvent;
        public event EventHandler DismissEvent;
        public event EventHandler ShowEvent;
        public event EventHandler<DialogKeyEventArgs> KeyPress;

        public T FindViewById<T>(int id) where T : View => ViewStore.Get<T>(views, id, Context);

        public virtual void Show() { }
        public virtual void Hide() { }
        public virtual void Dismiss() { }
        public virtual void Cancel() { }
        public bool RequestWindowFeature(int featureId) => false;
        public virtual void SetCancelable(bool flag) { }
        public virtual void SetCanceledOnTouchOutside(bool cancel) { }
        public virtual void SetContentView(View view) { }
        protected virtual void OnStart() { }
        public virtual bool DispatchKeyEvent(KeyEvent e) => false;
    }

    public class DialogKeyEventArgs : EventArgs
    {
        public DialogKeyEventArgs(bool handled, Keycode keyCode, KeyEvent e) { Handled = handled; KeyCode = keyCode; Event = e; }
        public bool Handled { get; set; }
        public Keycode KeyCode { get; }
        public KeyEvent Event { get; }
    }

    public enum DialogButtonType
    {
        Negative = -2,
        Neutral = -3,
        Positive = -1
    }

    public class AlertDialog : Dialog
    {
        public AlertDialog(Context context) : base(context) { }
        protected AlertDialog(Context context, int themeResId) : base(context, themeResId) { }
        protected AlertDialog(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public void SetTitle(int titleId) { }
        public void SetTitle(string title) { }
        public void SetMessage(string message) { }
        public void SetView(View view) { }
        public void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler) { }

        public class Builder : Java.Lang.Object
        {
            public Builder(Context context) { Context = context; }
            public Builder(Context context, int themeResId) : this(context) { }
            public Context Context { get; }
            public Builder SetTitle(int titleId) => this;
            public Builder SetTitle(string title) => this;
            public Builder SetMessage(string message) => this;
            public Builder SetView(View view) => this;
            public Builder SetCancelable(bool cancelable) => this;
            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler) => this;
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => this;
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => this;
            public virtual AlertDialog Create() => new AlertDialog(Context);
            public virtual AlertDialog Show() { var dialog = Create(); dialog.Show(); return dialog; }
        }
    }

    public class ProgressDialog : AlertDialog
    {
        public ProgressDialog(Context context) : base(context) { }
        public bool Indeterminate { get; set; }
    }

    public sealed class PendingIntent : Java.Lang.Object, IParcelable
    {
        public IntentSender IntentSender { get; } = new IntentSender();
        /// <summary>
        /// The intent it sends (host side).
        /// </summary>
        public Intent Intent { get; private set; }
        public int DescribeContents() => 0;
        public void WriteToParcel(Parcel dest, ParcelableWriteFlags flags) { }
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, [GeneratedEnum] PendingIntentFlags flags) => new PendingIntent { Intent = intent };
        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, [GeneratedEnum] PendingIntentFlags flags) => new PendingIntent { Intent = intent };
        public static PendingIntent GetService(Context context, int requestCode, Intent intent, [GeneratedEnum] PendingIntentFlags flags) => new PendingIntent { Intent = intent };
    }

    [Flags]
    public enum PendingIntentFlags
    {
        OneShot = 1073741824,
        NoCreate = 536870912,
        CancelCurrent = 268435456,
        UpdateCurrent = 134217728
    }

    public class Notification : Java.Lang.Object
    {
        public const string ExtraTitle = "android.title";
        public const string ExtraText = "android.text";

        public PendingIntent DeleteIntent { get; set; }
        public NotificationFlags Flags { get; set; }
        public PendingIntent ContentIntent { get; set; }
        public Android.Graphics.Bitmap LargeIcon { get; set; }
        public Bundle Extras { get; set; } = new Bundle();
        public Action[] Actions { get; set; } = new Action[0];

        public class Action : Java.Lang.Object
        {
            public Action(int icon, string title, PendingIntent intent) { Icon = icon; Title = title; ActionIntent = intent; }
            public int Icon { get; }
            public string Title { get; }
            public PendingIntent ActionIntent { get; }
        }
    }

    [Flags]
    public enum NotificationFlags
    {
        OngoingEvent = 2,
        NoClear = 32
    }

    public enum NotificationVisibility
    {
        Private = 0,
        Public = 1,
        Secret = -1
    }

    public class NotificationManager : Java.Lang.Object
    {
        private readonly Dictionary<int, Notification> posted = new Dictionary<int, Notification>();

        public static NotificationManager FromContext(Context context) => (NotificationManager)context.GetSystemService(Context.NotificationService);

        /// <summary>
        /// The notifications posted and not cancelled, by id (host side).
        /// </summary>
        public IReadOnlyDictionary<int, Notification> Posted { get { lock (posted) return new Dictionary<int, Notification>(posted); } }

        public void Notify(int id, Notification notification) { lock (posted) posted[id] = notification; }
        public void Cancel(int id) { lock (posted) posted.Remove(id); }
        public void CreateNotificationChannel(NotificationChannel channel) { }
    }

    public enum NotificationImportance
    {
        Unspecified = -1000,
        None = 0,
        Min = 1,
        Low = 2,
        Default = 3,
        High = 4,
        Max = 5
    }

    public sealed class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, Java.Lang.ICharSequence name, [GeneratedEnum] NotificationImportance importance) { }
        public NotificationChannel(string id, string name, [GeneratedEnum] NotificationImportance importance) { }
        public string Description { get; set; }
        public NotificationVisibility LockscreenVisibility { get; set; }
        public void EnableVibration(bool vibration) { }
        public void SetShowBadge(bool showBadge) { }
        public void SetVibrationPattern(long[] vibrationPattern) { }
    }

    public class AlarmManager : Java.Lang.Object
    {
        private static readonly List<(AlarmType Type, long TriggerAtMillis, PendingIntent Operation)> setAlarms = new List<(AlarmType, long, PendingIntent)>();

        /// <summary>
        /// The alarms set, in order: their type, their time in milliseconds since the epoch and what
        /// they send (host side).
        /// </summary>
        public static IReadOnlyList<(AlarmType Type, long TriggerAtMillis, PendingIntent Operation)> SetAlarms { get { lock (setAlarms) return setAlarms.ToArray(); } }

        internal static void Record(AlarmType type, long triggerAtMillis, PendingIntent operation) { lock (setAlarms) setAlarms.Add((type, triggerAtMillis, operation)); }

        public void Cancel(PendingIntent operation) { }
    }

    public enum AlarmType
    {
        RtcWakeup = 0,
        Rtc = 1,
        ElapsedRealtimeWakeup = 2,
        ElapsedRealtime = 3
    }

    public class SearchManager : Java.Lang.Object
    {
        public SearchableInfo GetSearchableInfo(ComponentName componentName) => null;
    }

    public sealed class SearchableInfo : Java.Lang.Object
    {
    }

    public class FragmentManager : Java.Lang.Object
    {
        public virtual bool ExecutePendingTransactions() => false;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class ActivityAttribute : Attribute
    {
        public bool AllowTaskReparenting { get; set; }
        public bool AlwaysRetainTaskState { get; set; }
        public bool ClearTaskOnLaunch { get; set; }
        public bool Enabled { get; set; }
        public bool ExcludeFromRecents { get; set; }
        public bool FinishOnTaskLaunch { get; set; }
        public string Label { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public bool MainLauncher { get; set; }
        public string Name { get; set; }
        public bool NoHistory { get; set; }
        public Type ParentActivity { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public bool StateNotNeeded { get; set; }
        public string Theme { get; set; }
        public SoftInput WindowSoftInputMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly, AllowMultiple = false, Inherited = false)]
    public sealed class ApplicationAttribute : Attribute
    {
        public bool Enabled { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Icon { get; set; }
        public string Permission { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
        public string[] Categories { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly, AllowMultiple = true, Inherited = false)]
    public sealed class MetaDataAttribute : Attribute
    {
        public MetaDataAttribute(string name) { Name = name; }
        public string Name { get; }
        public string Resource { get; set; }
    }
}
