// Stand-in for Mono.Android's Android.App namespace (with Xamarin's manifest attributes), plain bodies.
// StartActivity/StartService/SendBroadcast record their intent in Application.StartedIntents, and
// BindService its intent and connection in Application.Bindings; NotificationManager keeps what is
// posted (or shown by StartForeground) until it is cancelled and refuses a null notification with
// Java's NullPointerException, as Android does; a notification keeps its title,
// text, content intent, large icon and actions. An activity runs its lifecycle as Instrumentation calls
// it (the host), its fragments follow and the callbacks registered with the Application hear each
// step; Finish runs what is left of it (OnPause, OnStop, OnDestroy, which dismisses its dialogs)
// on the main thread and hands its result to the activity that asked; back finishes it; when it
// resumes, its options menu is built from Resources/menu. RunOnUiThread runs its action on the main
// thread. Its content view is inflated from Resources/layout into its window, where FindViewById finds
// views. Dialogs show and dismiss with their listeners; an alert dialog's builder keeps title,
// message, items and buttons. An equal live PendingIntent is given again; one sent starts its
// activity or service or sends its broadcast, as the app's own call would; the alarms set are
// recorded in AlarmManager.SetAlarms and kept until the host fires them or the app cancels them;
// the host can tap a posted notification.
// StartIntentSenderForResult starts the sender's intent for a result; a service that stops itself
// runs OnDestroy once nothing binds it.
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
        private static readonly List<IActivityLifecycleCallbacks> activityCallbacks = new List<IActivityLifecycleCallbacks>();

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
        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) { lock (activityCallbacks) activityCallbacks.Add(callback); }

        internal static void DispatchActivityLifecycle(Action<IActivityLifecycleCallbacks> call)
        {
            IActivityLifecycleCallbacks[] callbacks;
            lock (activityCallbacks) callbacks = activityCallbacks.ToArray();
            foreach (var callback in callbacks) call(callback);
        }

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
        private enum Lifecycle { Initial, Created, Started, Resumed, Destroyed }

        private static readonly Dictionary<Intent, (Activity Caller, int RequestCode)> resultRequests = new Dictionary<Intent, (Activity, int)>();
        private static readonly List<Activity> running = new List<Activity>();
        private PlainWindow window;
        private Result resultCode = Result.Canceled;
        private Intent resultData;
        private Lifecycle lifecycle;
        private IMenu optionsMenu;

        public Activity() { }
        protected Activity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>
        /// The activities created and not yet destroyed, in the order created (host side).
        /// </summary>
        public static IReadOnlyList<Activity> Running { get { lock (running) return running.ToArray(); } }

        /// <summary>
        /// True from OnResume until OnPause (host side).
        /// </summary>
        public bool IsResumed => lifecycle == Lifecycle.Resumed;

        /// <summary>
        /// The options menu built when the activity last resumed or invalidated it (host side).
        /// </summary>
        public IMenu OptionsMenu => optionsMenu;

        public Application Application => Application.Context as Application;
        public virtual Intent Intent { get; set; }
        public Window Window => window ?? (window = new PlainWindow(this));
        public IWindowManager WindowManager => (PlainWindow)Window;
        public virtual LayoutInflater LayoutInflater => LayoutInflater.From(this);
        public virtual MenuInflater MenuInflater => new MenuInflater(this);
        public bool IsDestroyed => lifecycle == Lifecycle.Destroyed;
        public ComponentName ComponentName => new ComponentName(this, GetType());
        public FragmentManager FragmentManager { get; } = new FragmentManager();

        public T FindViewById<T>(int id) where T : View => Window.DecorView.FindViewById<T>(id);
        public View FindViewById(int id) => FindViewById<View>(id);

        public void RunOnUiThread(Action action)
        {
            if (Looper.MainLooper.IsCurrentThread) action();
            else Looper.MainLooper.Enqueue(this, action, 0);
        }

        public virtual void SetContentView(int layoutResID)
        {
            ((PlainWindow)Window).Content.RemoveAllViews();
            LayoutInflater.Inflate(layoutResID, ((PlainWindow)Window).Content);
        }
        public virtual void SetContentView(View view) => ((PlainWindow)Window).SetContentView(view);
        public bool IsFinishing { get; private set; }

        /// <summary>
        /// Hands the result to the activity that asked for it, then, on the main thread, runs
        /// OnPause, OnStop and OnDestroy as far as the activity got.
        /// </summary>
        public virtual void Finish()
        {
            if (IsFinishing) return;
            IsFinishing = true;
            Looper.MainLooper.Enqueue(this, () =>
            {
                if (lifecycle == Lifecycle.Resumed) PerformPause();
                if (lifecycle == Lifecycle.Started) PerformStop();
                if (lifecycle == Lifecycle.Created) PerformDestroy();
            }, 0);
            SendResult(Intent, resultCode, resultData);
        }

        internal static Activity CallerForResult(Intent intent)
        {
            lock (resultRequests) return intent != null && resultRequests.TryGetValue(intent, out var request) ? request.Caller : null;
        }

        internal static void SendResult(Intent intent, Result resultCode, Intent data)
        {
            (Activity Caller, int RequestCode) request;
            lock (resultRequests)
                if (intent == null || !resultRequests.Remove(intent, out request)) return;
            request.Caller.OnActivityResult(request.RequestCode, resultCode, data);
        }
        public virtual void FinishAffinity()
        {
            foreach (var activity in Running) activity.Finish();
        }
        public virtual void FinishAndRemoveTask() => Finish();
        public void SetResult([GeneratedEnum] Result resultCode) => this.resultCode = resultCode;
        public void SetResult([GeneratedEnum] Result resultCode, Intent data) { this.resultCode = resultCode; resultData = data; }
        public virtual void StartActivityForResult(Intent intent, int requestCode)
        {
            lock (resultRequests) resultRequests[intent] = (this, requestCode);
            Application.Record(intent);
        }
        public virtual void StartIntentSenderForResult(IntentSender intent, int requestCode, Intent fillInIntent, [GeneratedEnum] ActivityFlags flagsMask, [GeneratedEnum] ActivityFlags flagsValues, int extraFlags) => StartActivityForResult(intent.Intent, requestCode);
        public virtual void OverridePendingTransition(int enterAnim, int exitAnim) { }

        /// <summary>
        /// Builds the options menu anew, on the main thread, if the activity is resumed.
        /// </summary>
        public virtual void InvalidateOptionsMenu() => Looper.MainLooper.Enqueue(this, () => { if (IsResumed) BuildOptionsMenu(); }, 0);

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
        public virtual void OnBackPressed() => Finish();
        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
        public virtual bool OnPrepareOptionsMenu(IMenu menu) => true;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        /// <summary>
        /// A menu item picked: the activity's OnOptionsItemSelected, then its fragments'.
        /// </summary>
        public virtual bool OnMenuItemSelected(int featureId, IMenuItem item) => OnOptionsItemSelected(item) || DispatchOptionsItemSelected(item);
        public virtual void OnConfigurationChanged(Android.Content.Res.Configuration newConfig) { }
        public virtual bool OnKeyUp([GeneratedEnum] Keycode keyCode, KeyEvent e) => false;
        public virtual bool DispatchKeyEvent(KeyEvent e) => false;

        internal virtual void DispatchFragmentsState(int state) { }
        internal virtual bool DispatchCreateOptionsMenu(IMenu menu) => false;
        internal virtual void DispatchPrepareOptionsMenu(IMenu menu) { }
        internal virtual bool DispatchOptionsItemSelected(IMenuItem item) => false;

        internal void PerformCreate(Bundle savedInstanceState)
        {
            lock (running) running.Add(this);
            DispatchFragmentsState(1);
            OnCreate(savedInstanceState);
            lifecycle = Lifecycle.Created;
            Application.DispatchActivityLifecycle(callbacks => callbacks.OnActivityCreated(this, savedInstanceState));
            OnPostCreate(savedInstanceState);
        }

        internal void PerformRestart()
        {
            OnRestart();
            PerformStart();
        }

        internal void PerformStart()
        {
            IsStopped = false;
            DispatchFragmentsState(2);
            OnStart();
            DispatchFragmentsState(3);
            lifecycle = Lifecycle.Started;
            Application.DispatchActivityLifecycle(callbacks => callbacks.OnActivityStarted(this));
        }

        internal void PerformResume()
        {
            if (!Window.DecorView.IsAttachedToWindow) Window.DecorView.DispatchAttachedToWindow();
            OnResume();
            DispatchFragmentsState(4);
            lifecycle = Lifecycle.Resumed;
            Application.DispatchActivityLifecycle(callbacks => callbacks.OnActivityResumed(this));
            BuildOptionsMenu();
        }

        internal void PerformPause()
        {
            DispatchFragmentsState(3);
            OnPause();
            lifecycle = Lifecycle.Started;
            Application.DispatchActivityLifecycle(callbacks => callbacks.OnActivityPaused(this));
        }

        internal void PerformStop()
        {
            DispatchFragmentsState(2);
            OnStop();
            lifecycle = Lifecycle.Created;
            IsStopped = true;
            Application.DispatchActivityLifecycle(callbacks => callbacks.OnActivityStopped(this));
        }

        internal void PerformDestroy()
        {
            DispatchFragmentsState(0);
            if (Window.DecorView.IsAttachedToWindow) Window.DecorView.DispatchDetachedFromWindow();
            OnDestroy();
            foreach (var dialog in Dialog.Shown) if (dialog.Context == this) dialog.Dismiss();
            lifecycle = Lifecycle.Destroyed;
            lock (running) running.Remove(this);
            Application.DispatchActivityLifecycle(callbacks => callbacks.OnActivityDestroyed(this));
        }

        internal void PerformNewIntent(Intent intent) => OnNewIntent(intent);

        /// <summary>
        /// True from OnStart until OnStop; stopped, from OnStop until it starts again (host side).
        /// </summary>
        public bool IsStarted => lifecycle == Lifecycle.Started || lifecycle == Lifecycle.Resumed;
        public bool IsStopped { get; private set; }

        private void BuildOptionsMenu()
        {
            var menu = new PlainMenu();
            var show = OnCreateOptionsMenu(menu);
            show |= DispatchCreateOptionsMenu(menu);
            if (show)
            {
                OnPrepareOptionsMenu(menu);
                DispatchPrepareOptionsMenu(menu);
            }
            optionsMenu = show ? menu : null;
        }
    }

    /// <summary>
    /// The system's calls into an activity's lifecycle (host side), as Android's Instrumentation
    /// makes them.
    /// </summary>
    public class Instrumentation : Java.Lang.Object
    {
        public void CallActivityOnCreate(Activity activity, Bundle icicle) => activity.PerformCreate(icicle);
        public void CallActivityOnStart(Activity activity) => activity.PerformStart();
        public void CallActivityOnRestart(Activity activity) => activity.PerformRestart();
        public void CallActivityOnResume(Activity activity) => activity.PerformResume();
        public void CallActivityOnPause(Activity activity) => activity.PerformPause();
        public void CallActivityOnStop(Activity activity) => activity.PerformStop();
        public void CallActivityOnDestroy(Activity activity) => activity.PerformDestroy();
        public void CallActivityOnNewIntent(Activity activity, Intent intent) => activity.PerformNewIntent(intent);

        /// <summary>
        /// The activity that started the intent for a result that it has not had yet, or null.
        /// </summary>
        public Activity CallerForResult(Intent intent) => Activity.CallerForResult(intent);

        /// <summary>
        /// Hands the result of the activity started with the intent to the activity that asked.
        /// </summary>
        public void CallActivityOnActivityResult(Intent intent, Result resultCode, Intent data) => Activity.SendResult(intent, resultCode, data);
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

        private static readonly List<(Service Service, IServiceConnection Connection)> connections = new List<(Service, IServiceConnection)>();
        private bool stopRequested;

        /// <summary>
        /// True once the service has stopped and run OnDestroy (host side).
        /// </summary>
        public bool IsDestroyed { get; private set; }

        /// <summary>
        /// The host starts the service: OnStartCommand, after which an earlier StopSelf no longer
        /// holds.
        /// </summary>
        public StartCommandResult PerformStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            stopRequested = false;
            return OnStartCommand(intent, flags, startId);
        }

        /// <summary>
        /// The host hands the service's binder to a connection, which binds the service until it
        /// is unbound.
        /// </summary>
        public void Connect(Intent intent, IServiceConnection connection)
        {
            lock (connections) connections.Add((this, connection));
            connection.OnServiceConnected(intent.Component, OnBind(intent));
        }

        internal static void Unbind(IServiceConnection connection)
        {
            List<(Service Service, IServiceConnection Connection)> unbound;
            lock (connections)
            {
                unbound = connections.FindAll(bound => bound.Connection == connection);
                connections.RemoveAll(bound => bound.Connection == connection);
            }
            foreach (var bound in unbound) bound.Service.DestroyIfStopped();
        }

        /// <summary>
        /// The service stops, on the main thread, once nothing binds it: OnDestroy runs.
        /// </summary>
        public void StopSelf()
        {
            stopRequested = true;
            DestroyIfStopped();
        }

        private void DestroyIfStopped() => Looper.MainLooper.Enqueue(this, () =>
        {
            lock (connections) if (!stopRequested || IsDestroyed || connections.Exists(bound => bound.Service == this)) return;
            IsDestroyed = true;
            OnDestroy();
        }, 0);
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

    /// <summary>
    /// A dialog runs OnCreate when first shown and OnStart each time; while shown it is in Shown
    /// (host side). Dismiss (or Cancel, which first tells the cancel listeners) hides it and tells the
    /// dismiss listeners, once per showing.
    /// </summary>
    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        private static readonly List<Dialog> shown = new List<Dialog>();
        private PlainWindow window;
        private bool created;
        private IDialogInterfaceOnCancelListener cancelListener;
        private IDialogInterfaceOnDismissListener dismissListener;

        public Dialog(Context context) { Context = context; }
        public Dialog(Context context, int themeResId) : this(context) { }
        protected Dialog(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>
        /// The dialogs on screen, in the order shown (host side).
        /// </summary>
        public static IReadOnlyList<Dialog> Shown { get { lock (shown) return shown.ToArray(); } }

        public Context Context { get; }
        public Window Window => window ?? (window = new PlainWindow(Context));
        public bool IsShowing { get; private set; }
        public bool Cancelable { get; private set; } = true;

        /// <summary>
        /// The view set as the dialog's content (host side).
        /// </summary>
        public View ContentView { get; private set; }

        public event EventHandler CancelEvent;
        public event EventHandler DismissEvent;
        public event EventHandler ShowEvent;
        public event EventHandler<DialogKeyEventArgs> KeyPress;

        public T FindViewById<T>(int id) where T : View => Window.DecorView.FindViewById<T>(id);
        public View FindViewById(int id) => Window.DecorView.FindViewById(id);

        public virtual void Show()
        {
            if (IsShowing) return;
            if (!created)
            {
                created = true;
                OnCreate(null);
            }
            IsShowing = true;
            lock (shown) shown.Add(this);
            Window.DecorView.DispatchAttachedToWindow();
            OnStart();
            ShowEvent?.Invoke(this, EventArgs.Empty);
        }

        public virtual void Hide() { }

        public virtual void Dismiss()
        {
            if (!IsShowing) return;
            IsShowing = false;
            lock (shown) shown.Remove(this);
            Window.DecorView.DispatchDetachedFromWindow();
            OnStop();
            DismissEvent?.Invoke(this, EventArgs.Empty);
            dismissListener?.OnDismiss(this);
        }

        public virtual void Cancel()
        {
            CancelEvent?.Invoke(this, EventArgs.Empty);
            cancelListener?.OnCancel(this);
            Dismiss();
        }

        public bool RequestWindowFeature(int featureId) => false;
        public virtual void SetCancelable(bool flag) => Cancelable = flag;
        public virtual void SetCanceledOnTouchOutside(bool cancel) { }
        public virtual void SetContentView(View view)
        {
            ContentView = view;
            ((PlainWindow)Window).SetContentView(view);
        }
        public void SetOnCancelListener(IDialogInterfaceOnCancelListener listener) => cancelListener = listener;
        public void SetOnDismissListener(IDialogInterfaceOnDismissListener listener) => dismissListener = listener;
        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnStop() { }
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

    /// <summary>
    /// What an alert dialog's builder is given (title, message, view, items and buttons), and the
    /// buttons and item list that raise the app's handlers and dismiss the dialog.
    /// </summary>
    internal sealed class AlertParams
    {
        private readonly Dictionary<int, (string Text, EventHandler<DialogClickEventArgs> Handler)> buttons = new Dictionary<int, (string, EventHandler<DialogClickEventArgs>)>();
        private readonly Dictionary<int, Android.Widget.Button> buttonViews = new Dictionary<int, Android.Widget.Button>();
        private Android.Widget.ListView listView;

        public string Title;
        public string Message;
        public View View;
        public string[] Items;
        public EventHandler<DialogClickEventArgs> ItemsHandler;
        public bool Cancelable = true;
        public IDialogInterfaceOnCancelListener CancelListener;

        public void SetButton(int which, string text, EventHandler<DialogClickEventArgs> handler) => buttons[which] = (text, handler);

        public void Apply(Dialog dialog)
        {
            if (View != null) dialog.SetContentView(View);
            dialog.SetCancelable(Cancelable);
            if (CancelListener != null) dialog.SetOnCancelListener(CancelListener);
        }

        public Android.Widget.Button GetButton(Dialog dialog, int which)
        {
            if (!buttons.TryGetValue(which, out var button)) return null;
            if (!buttonViews.TryGetValue(which, out var view))
            {
                view = new Android.Widget.Button(dialog.Context) { Text = button.Text };
                view.Click += (sender, args) =>
                {
                    button.Handler?.Invoke(dialog, new DialogClickEventArgs(which));
                    dialog.Dismiss();
                };
                buttonViews[which] = view;
            }
            return view;
        }

        public Android.Widget.ListView GetListView(Dialog dialog)
        {
            if (Items == null) return null;
            if (listView == null)
            {
                listView = new Android.Widget.ListView(dialog.Context);
                listView.ItemClick += (sender, args) =>
                {
                    ItemsHandler?.Invoke(dialog, new DialogClickEventArgs(args.Position));
                    dialog.Dismiss();
                };
            }
            return listView;
        }
    }

    public class AlertDialog : Dialog
    {
        internal AlertParams Params = new AlertParams();

        public AlertDialog(Context context) : base(context) { }
        protected AlertDialog(Context context, int themeResId) : base(context, themeResId) { }
        protected AlertDialog(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>
        /// The title and message shown, and the items listed (host side).
        /// </summary>
        public string Title => Params.Title;
        public string Message => Params.Message;
        public IReadOnlyList<string> Items => Params.Items;

        public Android.Widget.ListView ListView => Params.GetListView(this);
        public Android.Widget.Button GetButton(int whichButton) => Params.GetButton(this, whichButton);
        public void SetTitle(int titleId) => Params.Title = Context.Resources.GetString(titleId);
        public void SetTitle(string title) => Params.Title = title;
        public void SetMessage(string message) => Params.Message = message;
        public void SetView(View view) { Params.View = view; SetContentView(view); }
        public void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler) => Params.SetButton(whichButton, text, handler);

        public class Builder : Java.Lang.Object
        {
            private readonly AlertParams alert = new AlertParams();

            public Builder(Context context) { Context = context; }
            public Builder(Context context, int themeResId) : this(context) { }
            public Context Context { get; }
            public Builder SetTitle(int titleId) { alert.Title = Context.Resources.GetString(titleId); return this; }
            public Builder SetTitle(string title) { alert.Title = title; return this; }
            public Builder SetMessage(string message) { alert.Message = message; return this; }
            public Builder SetView(View view) { alert.View = view; return this; }
            public Builder SetCancelable(bool cancelable) { alert.Cancelable = cancelable; return this; }
            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler) { alert.Items = items; alert.ItemsHandler = handler; return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { alert.SetButton((int)DialogButtonType.Positive, text, handler); return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { alert.SetButton((int)DialogButtonType.Negative, text, handler); return this; }
            public virtual AlertDialog Create()
            {
                var dialog = new AlertDialog(Context) { Params = alert };
                alert.Apply(dialog);
                return dialog;
            }
            public virtual AlertDialog Show() { var dialog = Create(); dialog.Show(); return dialog; }
        }
    }

    public class ProgressDialog : AlertDialog
    {
        public ProgressDialog(Context context) : base(context) { }
        public bool Indeterminate { get; set; }
    }

    /// <summary>
    /// Starts an activity, starts a service or sends a broadcast: Send does it with the context
    /// that made it, as that context's own call would. Two are equal, as Android matches them, when
    /// they do the same with the same request code and an intent of the same action, data, type and
    /// component (extras play no part).
    /// </summary>
    public sealed class PendingIntent : Java.Lang.Object, IParcelable
    {
        private enum Kind { Activity, Service, Broadcast }

        private static readonly List<PendingIntent> live = new List<PendingIntent>();

        private Context context;
        private Kind kind;
        private int requestCode;

        public IntentSender IntentSender => new IntentSender { Intent = Intent };
        /// <summary>
        /// The intent it sends (host side).
        /// </summary>
        public Intent Intent { get; private set; }
        public int DescribeContents() => 0;
        public void WriteToParcel(Parcel dest, ParcelableWriteFlags flags) { }
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, [GeneratedEnum] PendingIntentFlags flags) => Get(new PendingIntent { context = context, kind = Kind.Activity, requestCode = requestCode, Intent = intent }, flags);
        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, [GeneratedEnum] PendingIntentFlags flags) => Get(new PendingIntent { context = context, kind = Kind.Broadcast, requestCode = requestCode, Intent = intent }, flags);
        public static PendingIntent GetService(Context context, int requestCode, Intent intent, [GeneratedEnum] PendingIntentFlags flags) => Get(new PendingIntent { context = context, kind = Kind.Service, requestCode = requestCode, Intent = intent }, flags);

        /// <summary>
        /// As on Android, the live pending intent equal to the one asked for is given: UpdateCurrent
        /// replaces its extras, CancelCurrent cancels it and makes a new one.
        /// </summary>
        private static PendingIntent Get(PendingIntent asked, PendingIntentFlags flags)
        {
            lock (live)
            {
                var existing = live.Find(asked.Equals);
                if (existing != null && !flags.HasFlag(PendingIntentFlags.CancelCurrent))
                {
                    if (flags.HasFlag(PendingIntentFlags.UpdateCurrent)) existing.Intent = asked.Intent;
                    return existing;
                }
                live.Remove(existing);
                live.Add(asked);
                return asked;
            }
        }

        public void Send()
        {
            if (kind == Kind.Activity) context.StartActivity(Intent);
            else if (kind == Kind.Service) context.StartService(Intent);
            else context.SendBroadcast(Intent);
        }

        public override bool Equals(object obj) => obj is PendingIntent other && other.kind == kind && other.requestCode == requestCode
            && other.Intent.Action == Intent.Action && other.Intent.Data?.ToString() == Intent.Data?.ToString()
            && other.Intent.Type == Intent.Type && other.Intent.Component?.ClassName == Intent.Component?.ClassName;
        public override int GetHashCode() => requestCode;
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
        AutoCancel = 16,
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

        public void Notify(int id, Notification notification)
        {
            if (notification == null) throw new Java.Lang.NullPointerException();
            lock (posted) posted[id] = notification;
        }
        public void Cancel(int id) { lock (posted) posted.Remove(id); }
        public void CreateNotificationChannel(NotificationChannel channel) { }

        /// <summary>
        /// The user taps a posted notification (host side): its content intent is sent, and an
        /// auto-cancel notification is removed.
        /// </summary>
        public void Tap(int id)
        {
            Notification notification;
            lock (posted)
            {
                notification = posted[id];
                if (notification.Flags.HasFlag(NotificationFlags.AutoCancel)) posted.Remove(id);
            }
            notification.ContentIntent?.Send();
        }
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

    /// <summary>
    /// Keeps each alarm set until the host fires it (FireDue) or the app cancels it; an alarm set
    /// with an equal pending intent replaces the one before, as on Android.
    /// </summary>
    public class AlarmManager : Java.Lang.Object
    {
        private static readonly List<(AlarmType Type, long TriggerAtMillis, PendingIntent Operation)> setAlarms = new List<(AlarmType, long, PendingIntent)>();
        private static readonly List<(long TriggerAtMillis, PendingIntent Operation)> pending = new List<(long, PendingIntent)>();

        /// <summary>
        /// The alarms set, in order: their type, their time in milliseconds since the epoch and what
        /// they send (host side).
        /// </summary>
        public static IReadOnlyList<(AlarmType Type, long TriggerAtMillis, PendingIntent Operation)> SetAlarms { get { lock (setAlarms) return setAlarms.ToArray(); } }

        internal static void Record(AlarmType type, long triggerAtMillis, PendingIntent operation)
        {
            lock (setAlarms)
            {
                setAlarms.Add((type, triggerAtMillis, operation));
                pending.RemoveAll(alarm => alarm.Operation.Equals(operation));
                pending.Add((triggerAtMillis, operation));
            }
        }

        public void Cancel(PendingIntent operation) { lock (setAlarms) pending.RemoveAll(alarm => alarm.Operation.Equals(operation)); }

        /// <summary>
        /// The device's clock reaches the alarms whose time has come (host side): each is sent, in
        /// the order of their times, and dropped.
        /// </summary>
        public static void FireDue()
        {
            List<(long TriggerAtMillis, PendingIntent Operation)> due;
            lock (setAlarms)
            {
                var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                due = pending.FindAll(alarm => alarm.TriggerAtMillis <= now);
                pending.RemoveAll(due.Contains);
            }
            due.Sort((a, b) => a.TriggerAtMillis.CompareTo(b.TriggerAtMillis));
            foreach (var alarm in due) alarm.Operation.Send();
        }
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
