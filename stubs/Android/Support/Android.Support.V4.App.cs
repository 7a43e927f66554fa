// Stand-in for the Android Support library v4 (Android.Support.V4.App). Fragments run their lifecycle
// as Android runs it, on the main thread: a transaction committed runs there (at once with
// ExecutePendingTransactions); a fragment added is attached to its activity and brought to the state of
// its manager (created, its view made and put in its container, started, resumed), which follows the
// activity's lifecycle, or the parent fragment's for a child manager; a fragment removed or replaced
// goes down to detached, or only to its view's destruction when its transaction is on the back stack,
// which PopBackStack undoes (consecutive pops together). A dialog fragment makes its dialog
// (OnCreateDialog), shows it when started and is removed when it is dismissed. A fragment's
// StartActivityForResult goes through its activity, which hands the result to the fragment's
// OnActivityResult. FragmentPagerAdapter adds the pager's pages to its manager, the current one's
// options menu alone visible. A NotificationCompat.Builder's notification keeps its title, text,
// content intent, large icon and actions;
// AlarmManagerCompat records its alarms in AlarmManager.SetAlarms; JobIntentService work is started as
// its service, which handles it in OnStartCommand.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.Support.V4.App
{
    /// <summary>
    /// Every lifecycle call here receives a null savedInstanceState, and nothing calls
    /// OnSaveInstanceState, so, unlike Android, a fragment is never saved and restored across
    /// re-creation.
    /// </summary>
    public class Fragment : Java.Lang.Object, global::Android.Views.View.IOnCreateContextMenuListener
    {
        internal const int Initializing = 0, Created = 1, ActivityCreated = 2, Started = 3, Resumed = 4;

        internal int State;
        internal int ContainerId;
        internal string FragmentTag;
        internal ViewGroup Container;
        internal global::Android.Views.View FragmentView;
        private FragmentManager childFragmentManager;

        public Fragment() { }
        protected Fragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public FragmentActivity Activity { get; internal set; }
        public virtual Context Context => Activity;
        public global::Android.Views.View View => FragmentView;
        public bool IsAdded => FragmentManager != null && FragmentManager.Fragments.Contains(this);
        public bool IsResumed => State == Resumed;
        public virtual Bundle Arguments { get; set; }
        /// <summary>
        /// With no context attached, this falls back to the application's resources, where the
        /// support library throws IllegalStateException for a fragment not attached to an activity.
        /// </summary>
        public Resources Resources => (Context ?? Android.App.Application.Context).Resources;
        public virtual bool HasOptionsMenu { get; set; }
        public virtual bool RetainInstance { get; set; }
        public FragmentManager FragmentManager { get; internal set; }
        public FragmentManager ChildFragmentManager => childFragmentManager ?? (childFragmentManager = new FragmentManager(null, this));
        internal FragmentManager ChildManagerIfAny => childFragmentManager;

        /// <summary>
        /// Names the instance as Android does: its class and its identity hash.
        /// </summary>
        public override string ToString() => $"{GetType().Name}{{{System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this):x}}}";

        public string GetString(int resId) => Resources.GetString(resId);
        public string GetString(int resId, params Java.Lang.Object[] formatArgs) => Resources.GetString(resId, formatArgs);
        /// <summary>
        /// Only sets the flag. The support library also invalidates the activity's options menu
        /// when the value changes on an added, shown fragment.
        /// </summary>
        public virtual void SetHasOptionsMenu(bool hasMenu) => HasOptionsMenu = hasMenu;

        internal bool MenuVisible = true;

        /// <summary>
        /// Whether its options menu items show; a change rebuilds the activity's options menu.
        /// </summary>
        public virtual void SetMenuVisibility(bool menuVisible)
        {
            if (MenuVisible == menuVisible) return;
            MenuVisible = menuVisible;
            if (HasOptionsMenu && IsAdded) Activity?.InvalidateOptionsMenu();
        }
        /// <summary>
        /// Does nothing in this stub, so no OnRequestPermissionsResult ever follows. The support
        /// library asks the host activity and passes the result back.
        /// </summary>
        public void RequestPermissions(string[] permissions, int requestCode) { }
        /// <summary>
        /// When detached, this falls back to the application context, where the support library
        /// throws IllegalStateException.
        /// </summary>
        public virtual void StartActivity(Intent intent) => (Context ?? Android.App.Application.Context).StartActivity(intent);
        public virtual void StartActivityForResult(Intent intent, int requestCode) => Activity.StartActivityFromFragment(this, intent, requestCode);
        /// <summary>
        /// Empty here, so a long press shows no context menu. The support library sets the fragment
        /// as the view's context-menu listener.
        /// </summary>
        public virtual void RegisterForContextMenu(global::Android.Views.View view) { }
        public virtual void UnregisterForContextMenu(global::Android.Views.View view) { }

        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual global::Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnViewCreated(global::Android.Views.View view, Bundle savedInstanceState) { }
        public virtual void OnActivityCreated(Bundle savedInstanceState) { }
        public virtual void OnAttach(Context context) { }
        public virtual void OnStart() { }
        public virtual void OnResume() { }
        public virtual void OnPause() { }
        public virtual void OnStop() { }
        public virtual void OnDestroyView() { }
        public virtual void OnDestroy() { }
        public virtual void OnDetach() { }
        public virtual void OnSaveInstanceState(Bundle outState) { }
        public virtual void OnActivityResult(int requestCode, int resultCode, Intent data) { }
        public virtual void OnConfigurationChanged(Configuration newConfig) { }
        public virtual void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater) { }
        public virtual void OnPrepareOptionsMenu(IMenu menu) { }
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        public virtual void OnCreateContextMenu(IContextMenu menu, global::Android.Views.View v, IContextMenuContextMenuInfo menuInfo) { }
        public virtual bool OnContextItemSelected(IMenuItem item) => false;

        /// <summary>
        /// Android's part between the lifecycle calls of a dialog fragment (none for a plain one).
        /// </summary>
        internal virtual void BeforeCreateView() { }
        internal virtual void AfterActivityCreated() { }
        internal virtual void AfterStart() { }
        internal virtual void AfterStop() { }
        internal virtual void AfterDestroyView() { }
    }

    public class DialogFragment : Fragment, IDialogInterfaceOnCancelListener, IDialogInterfaceOnDismissListener
    {
        private bool viewDestroyed;
        private bool dismissed;

        public DialogFragment() { }
        protected DialogFragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Dialog Dialog { get; private set; }
        public virtual bool Cancelable { get; set; } = true;

        public virtual void Show(FragmentManager manager, string tag)
        {
            dismissed = false;
            manager.BeginTransaction().Add(this, tag).Commit();
        }

        public virtual void Dismiss() => DismissInternal();
        public virtual void DismissAllowingStateLoss() => DismissInternal();
        public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(Activity);
        public virtual void OnCancel(IDialogInterface dialog) { }
        public virtual void OnDismiss(IDialogInterface dialog)
        {
            if (!viewDestroyed) DismissInternal();
        }

        private void DismissInternal()
        {
            if (dismissed) return;
            dismissed = true;
            Dialog?.Dismiss();
            FragmentManager?.BeginTransaction().Remove(this).CommitAllowingStateLoss();
        }

        internal override void BeforeCreateView()
        {
            viewDestroyed = false;
            Dialog = OnCreateDialog(null);
        }

        internal override void AfterActivityCreated()
        {
            if (Dialog == null) return;
            if (FragmentView != null) Dialog.SetContentView(FragmentView);
            Dialog.SetCancelable(Cancelable);
            Dialog.SetOnCancelListener(this);
            Dialog.SetOnDismissListener(this);
        }

        internal override void AfterStart() => Dialog?.Show();
        internal override void AfterStop() => Dialog?.Hide();

        internal override void AfterDestroyView()
        {
            viewDestroyed = true;
            Dialog?.Dismiss();
            Dialog = null;
        }
    }

    public class FragmentActivity : Activity
    {
        private FragmentManager supportFragmentManager;
        private readonly List<Fragment> requestingFragments = new List<Fragment>();

        public FragmentActivity() { }
        protected FragmentActivity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public FragmentManager SupportFragmentManager => supportFragmentManager ?? (supportFragmentManager = new FragmentManager(this, null));

        /// <summary>
        /// Started for the fragment: its index (from 1) in the upper bits of the request code, so
        /// that OnActivityResult hands the result to the fragment.
        /// </summary>
        public void StartActivityFromFragment(Fragment fragment, Intent intent, int requestCode)
        {
            lock (requestingFragments)
            {
                requestingFragments.Add(fragment);
                // Upper bits of requestCode are dropped silently. The support library throws
                // IllegalArgumentException when a request code uses more than the lower 16 bits.
                requestCode = (requestingFragments.Count << 16) + (requestCode & 0xffff);
            }
            StartActivityForResult(intent, requestCode);
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            if (requestCode >> 16 == 0) base.OnActivityResult(requestCode, resultCode, data);
            else requestingFragments[(requestCode >> 16) - 1].OnActivityResult(requestCode & 0xffff, (int)resultCode, data);
        }

        public override void OnBackPressed()
        {
            if (!SupportFragmentManager.PopBackStackImmediate()) base.OnBackPressed();
        }

        internal override void DispatchFragmentsState(int state)
        {
            if (state == Fragment.ActivityCreated) SupportFragmentManager.ExecutePendingTransactions();
            SupportFragmentManager.DispatchState(state);
        }

        internal override bool DispatchCreateOptionsMenu(IMenu menu) => SupportFragmentManager.DispatchCreateOptionsMenu(menu, MenuInflater);
        internal override void DispatchPrepareOptionsMenu(IMenu menu) => SupportFragmentManager.DispatchPrepareOptionsMenu(menu);
        internal override bool DispatchOptionsItemSelected(IMenuItem item) => SupportFragmentManager.DispatchOptionsItemSelected(item);
    }

    public class FragmentManager : Java.Lang.Object
    {
        private readonly FragmentActivity activity;
        private readonly Fragment parent;
        private readonly List<Fragment> added = new List<Fragment>();
        private readonly List<Fragment> kept = new List<Fragment>();
        private readonly List<FragmentTransaction> backStack = new List<FragmentTransaction>();
        private readonly List<Action> pending = new List<Action>();
        private readonly List<Fragment> poppedTogether = new List<Fragment>();
        private readonly Action popBackStack;
        private int state;
        private bool destroyed;

        internal FragmentManager(FragmentActivity activity, Fragment parent)
        {
            this.activity = activity;
            this.parent = parent;
            state = parent?.State ?? Fragment.Initializing;
            popBackStack = () => PopBackStackNow();
        }

        private FragmentActivity Host => parent != null ? parent.Activity : activity;

        /// <summary>
        /// The fragments added, in the order added (host side).
        /// </summary>
        public IReadOnlyList<Fragment> Fragments => added.ToArray();

        public virtual int BackStackEntryCount => backStack.Count;
        public virtual FragmentTransaction BeginTransaction() => new FragmentTransaction(this);
        public virtual Fragment FindFragmentByTag(string tag) => added.LastOrDefault(f => f.FragmentTag == tag) ?? kept.LastOrDefault(f => f.FragmentTag == tag);
        public virtual Fragment FindFragmentById(int id) => added.LastOrDefault(f => f.ContainerId == id) ?? kept.LastOrDefault(f => f.ContainerId == id);
        public virtual void PopBackStack() => Enqueue(popBackStack);

        public virtual bool PopBackStackImmediate()
        {
            ExecutePendingTransactions();
            return PopBackStackNow();
        }

        public virtual bool ExecutePendingTransactions()
        {
            var any = false;
            while (pending.Count > 0)
            {
                var operation = pending[0];
                pending.RemoveAt(0);
                // Consecutive pops run together: only the last brings the fragments to their state.
                if (operation == popBackStack) PopBackStackNow(pending.FirstOrDefault() != popBackStack);
                else operation();
                any = true;
            }
            return any;
        }

        internal void Enqueue(Action operation)
        {
            if (destroyed) return;
            pending.Add(operation);
            Looper.MainLooper.Enqueue(this, () => ExecutePendingTransactions(), 0);
        }

        internal void Execute(FragmentTransaction transaction)
        {
            foreach (var (command, containerId, fragment, tag) in transaction.Operations)
            {
                if (command == FragmentTransaction.Command.Remove)
                {
                    Remove(fragment, transaction);
                    continue;
                }
                if (command == FragmentTransaction.Command.Replace)
                    foreach (var replaced in added.Where(f => f.ContainerId == containerId && f != fragment).ToList())
                        Remove(replaced, transaction);
                fragment.ContainerId = containerId;
                fragment.FragmentTag = tag ?? fragment.FragmentTag;
                transaction.Added.Add(fragment);
                Add(fragment);
            }
            if (transaction.OnBackStack) backStack.Add(transaction);
            InvalidateMenuIfShown(transaction);
        }

        /// <summary>
        /// A fragment with an options menu that comes or goes makes its activity build its menu anew.
        /// </summary>
        private void InvalidateMenuIfShown(FragmentTransaction transaction)
        {
            if (transaction.Added.Concat(transaction.Removed).Any(fragment => fragment.HasOptionsMenu)) Host?.InvalidateOptionsMenu();
        }

        private void Add(Fragment fragment)
        {
            kept.Remove(fragment);
            if (!added.Contains(fragment)) added.Add(fragment);
            fragment.FragmentManager = this;
            MoveToState(fragment, state);
        }

        private void Remove(Fragment fragment, FragmentTransaction transaction)
        {
            if (!added.Remove(fragment)) return;
            transaction.Removed.Add(fragment);
            if (transaction.OnBackStack) kept.Add(fragment);
            MoveToState(fragment, transaction.OnBackStack ? Fragment.Created : Fragment.Initializing);
        }

        private bool PopBackStackNow(bool moveToState = true)
        {
            if (backStack.Count == 0) return false;
            var transaction = backStack[backStack.Count - 1];
            backStack.RemoveAt(backStack.Count - 1);
            foreach (var fragment in transaction.Added) added.Remove(fragment);
            foreach (var fragment in transaction.Removed)
            {
                kept.Remove(fragment);
                if (!added.Contains(fragment)) added.Add(fragment);
            }
            poppedTogether.AddRange(transaction.Added.Concat(transaction.Removed));
            InvalidateMenuIfShown(transaction);
            if (!moveToState) return true;

            // Those taken out go first, then the ones back on top come to the manager's state.
            foreach (var fragment in poppedTogether.Distinct().OrderBy(added.Contains).ToList())
                MoveToState(fragment, added.Contains(fragment) ? state : kept.Contains(fragment) ? Fragment.Created : Fragment.Initializing);
            poppedTogether.Clear();
            return true;
        }

        /// <summary>
        /// Brings the fragments to the state of their host: the activity's, or the parent fragment's.
        /// </summary>
        internal void DispatchState(int newState)
        {
            state = newState;
            if (newState == Fragment.Initializing && parent == null)
            {
                destroyed = true;
                pending.Clear();
            }
            foreach (var fragment in added.ToList()) MoveToState(fragment, newState);
            if (newState == Fragment.Initializing)
                foreach (var fragment in kept.ToList()) MoveToState(fragment, newState);
        }

        private void MoveToState(Fragment fragment, int target)
        {
            while (fragment.State < target)
            {
                switch (fragment.State)
                {
                    case Fragment.Initializing:
                        fragment.Activity = Host;
                        fragment.FragmentManager = this;
                        fragment.OnAttach(Host);
                        fragment.OnCreate(null);
                        fragment.State = Fragment.Created;
                        break;
                    case Fragment.Created:
                        fragment.BeforeCreateView();
                        fragment.Container = fragment.ContainerId == 0 ? null : FindContainer(fragment.ContainerId);
                        fragment.FragmentView = fragment.OnCreateView(Host.LayoutInflater, fragment.Container, null);
                        if (fragment.FragmentView != null)
                        {
                            fragment.Container?.AddView(fragment.FragmentView);
                            fragment.OnViewCreated(fragment.FragmentView, null);
                        }
                        fragment.OnActivityCreated(null);
                        fragment.AfterActivityCreated();
                        fragment.State = Fragment.ActivityCreated;
                        fragment.ChildManagerIfAny?.DispatchState(Fragment.ActivityCreated);
                        break;
                    case Fragment.ActivityCreated:
                        fragment.OnStart();
                        fragment.AfterStart();
                        fragment.State = Fragment.Started;
                        fragment.ChildManagerIfAny?.DispatchState(Fragment.Started);
                        break;
                    default:
                        fragment.OnResume();
                        fragment.State = Fragment.Resumed;
                        fragment.ChildManagerIfAny?.DispatchState(Fragment.Resumed);
                        break;
                }
            }

            while (fragment.State > target)
            {
                switch (fragment.State)
                {
                    case Fragment.Resumed:
                        fragment.ChildManagerIfAny?.DispatchState(Fragment.Started);
                        fragment.OnPause();
                        fragment.State = Fragment.Started;
                        break;
                    case Fragment.Started:
                        fragment.ChildManagerIfAny?.DispatchState(Fragment.ActivityCreated);
                        fragment.OnStop();
                        fragment.AfterStop();
                        fragment.State = Fragment.ActivityCreated;
                        break;
                    case Fragment.ActivityCreated:
                        fragment.ChildManagerIfAny?.DispatchState(Fragment.Created);
                        fragment.OnDestroyView();
                        fragment.AfterDestroyView();
                        if (fragment.FragmentView != null) fragment.Container?.RemoveView(fragment.FragmentView);
                        fragment.FragmentView = null;
                        fragment.Container = null;
                        fragment.State = Fragment.Created;
                        break;
                    default:
                        fragment.ChildManagerIfAny?.DispatchState(Fragment.Initializing);
                        fragment.OnDestroy();
                        fragment.OnDetach();
                        fragment.Activity = null;
                        fragment.State = Fragment.Initializing;
                        break;
                }
            }
        }

        private ViewGroup FindContainer(int id)
        {
            if (parent != null) return parent.FragmentView?.FindViewById<ViewGroup>(id);
            return activity.FindViewById<ViewGroup>(id);
        }

        internal bool DispatchCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            var show = false;
            foreach (var fragment in added.Where(f => f.State >= Fragment.Created).ToList())
            {
                if (fragment.HasOptionsMenu && fragment.MenuVisible)
                {
                    fragment.OnCreateOptionsMenu(menu, inflater);
                    show = true;
                }
                show |= fragment.ChildManagerIfAny?.DispatchCreateOptionsMenu(menu, inflater) ?? false;
            }
            return show;
        }

        internal void DispatchPrepareOptionsMenu(IMenu menu)
        {
            foreach (var fragment in added.Where(f => f.State >= Fragment.Created).ToList())
            {
                if (fragment.HasOptionsMenu && fragment.MenuVisible) fragment.OnPrepareOptionsMenu(menu);
                fragment.ChildManagerIfAny?.DispatchPrepareOptionsMenu(menu);
            }
        }

        internal bool DispatchOptionsItemSelected(IMenuItem item)
        {
            foreach (var fragment in added.Where(f => f.State >= Fragment.Created).ToList())
            {
                if (fragment.HasOptionsMenu && fragment.MenuVisible && fragment.OnOptionsItemSelected(item)) return true;
                if (fragment.ChildManagerIfAny?.DispatchOptionsItemSelected(item) == true) return true;
            }
            return false;
        }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        internal enum Command { Add, Replace, Remove }

        private readonly FragmentManager manager;
        internal readonly List<(Command Command, int ContainerId, Fragment Fragment, string Tag)> Operations = new List<(Command, int, Fragment, string)>();
        internal readonly List<Fragment> Added = new List<Fragment>();
        internal readonly List<Fragment> Removed = new List<Fragment>();
        internal bool OnBackStack;

        internal FragmentTransaction(FragmentManager manager) { this.manager = manager; }

        public virtual FragmentTransaction Add(Fragment fragment, string tag) => Add(0, fragment, tag);
        public virtual FragmentTransaction Add(int containerViewId, Fragment fragment, string tag) { Operations.Add((Command.Add, containerViewId, fragment, tag)); return this; }
        public virtual FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag) { Operations.Add((Command.Replace, containerViewId, fragment, tag)); return this; }
        public virtual FragmentTransaction Remove(Fragment fragment) { Operations.Add((Command.Remove, 0, fragment, null)); return this; }
        /// <summary>
        /// The name is ignored here. The support library keeps it for popping back to a named
        /// entry.
        /// </summary>
        public virtual FragmentTransaction AddToBackStack(string name) { OnBackStack = true; return this; }
        /// <summary>
        /// Always returns 0 and never rejects a second commit or one made after the state is saved.
        /// The support library returns the back stack entry's id or a negative number, and throws
        /// IllegalStateException in those cases.
        /// </summary>
        public virtual int Commit() { manager.Enqueue(() => manager.Execute(this)); return 0; }
        public virtual int CommitAllowingStateLoss() => Commit();
        public virtual void CommitNowAllowingStateLoss() => manager.Execute(this);
    }

    /// <summary>
    /// Adds each page the pager asks for to the manager, with a tag made of the pager's id and the
    /// page's position, and removes the pages it lets go. Only the current page's options menu
    /// shows: the other pages' menu visibility is off.
    /// </summary>
    public abstract class FragmentPagerAdapter : Android.Support.V4.View.PagerAdapter
    {
        private readonly FragmentManager manager;
        private FragmentTransaction transaction;
        private Fragment primary;

        protected FragmentPagerAdapter(FragmentManager fm) { manager = fm; }

        public abstract Fragment GetItem(int position);
        public virtual long GetItemId(int position) => position;
        public override bool IsViewFromObject(global::Android.Views.View view, Java.Lang.Object @object) => (@object as Fragment)?.FragmentView == view;

        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            transaction = transaction ?? manager.BeginTransaction();
            var tag = "android:switcher:" + container.Id + ":" + GetItemId(position);
            var fragment = manager.FindFragmentByTag(tag);
            if (fragment == null)
            {
                fragment = GetItem(position);
                transaction.Add(container.Id, fragment, tag);
            }
            if (fragment != primary) fragment.SetMenuVisibility(false);
            return fragment;
        }

        public override void SetPrimaryItem(ViewGroup container, int position, Java.Lang.Object @object)
        {
            if (@object == primary) return;
            primary?.SetMenuVisibility(false);
            primary = (Fragment)@object;
            primary?.SetMenuVisibility(true);
        }

        public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object)
        {
            transaction = transaction ?? manager.BeginTransaction();
            // Removes the page for good, so a later InstantiateItem for it finds no fragment by
            // tag and calls GetItem again. The support library's FragmentPagerAdapter detaches the
            // page instead and keeps the fragment in its manager to reattach.
            transaction.Remove((Fragment)@object);
        }

        public override void FinishUpdate(ViewGroup container)
        {
            transaction?.CommitNowAllowingStateLoss();
            transaction = null;
        }
    }

    public class NotificationCompat : Java.Lang.Object
    {
        /// <summary>
        /// The notification it builds keeps its title, text, content intent, large icon, actions and auto-cancel.
        /// </summary>
        public class Builder : Java.Lang.Object
        {
            private readonly System.Collections.Generic.List<Notification.Action> actions = new System.Collections.Generic.List<Notification.Action>();
            private string title, text;
            private PendingIntent contentIntent;
            private Android.Graphics.Bitmap largeIcon;
            private bool autoCancel;

            /// <summary>
            /// The context and channel id are ignored.
            /// </summary>
            public Builder(Context context) { }
            public Builder(Context context, string channelId) { }
            /// <summary>
            /// The small icon, ticker, show-when, visibility, category, alert-once, vibration,
            /// sound and style setters drop their values, which the support library carries into
            /// the built notification.
            /// </summary>
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetLargeIcon(Android.Graphics.Bitmap icon) { largeIcon = icon; return this; }
            public Builder SetContentTitle(string title) { this.title = title; return this; }
            public Builder SetContentText(string text) { this.text = text; return this; }
            public Builder SetTicker(string tickerText) => this;
            public Builder SetContentIntent(PendingIntent intent) { contentIntent = intent; return this; }
            public Builder SetShowWhen(bool show) => this;
            public Builder SetVisibility(int visibility) => this;
            public Builder SetCategory(string category) => this;
            public Builder SetOnlyAlertOnce(bool onlyAlertOnce) => this;
            public Builder SetAutoCancel(bool autoCancel) { this.autoCancel = autoCancel; return this; }
            public Builder SetVibrate(long[] pattern) => this;
            public Builder SetSound(Android.Net.Uri sound) => this;
            public Builder SetStyle(Style style) => this;
            public Builder AddAction(Action action) { actions.Add(new Notification.Action(action.Icon, action.Title, action.ActionIntent)); return this; }

            public Notification Build()
            {
                var notification = new Notification { ContentIntent = contentIntent, LargeIcon = largeIcon, Actions = actions.ToArray(), Flags = autoCancel ? NotificationFlags.AutoCancel : 0 };
                notification.Extras.PutString(Notification.ExtraTitle, title);
                notification.Extras.PutString(Notification.ExtraText, text);
                return notification;
            }
        }

        public abstract class Style : Java.Lang.Object
        {
        }

        public class Action : Java.Lang.Object
        {
            public Action(int icon, string title, PendingIntent intent) { Icon = icon; Title = title; ActionIntent = intent; }
            public int Icon { get; }
            public string Title { get; }
            public PendingIntent ActionIntent { get; }
        }
    }

    public sealed class AlarmManagerCompat : Java.Lang.Object
    {
        /// <summary>
        /// The alarmManager argument is unused, and exact and inexact alarms are recorded alike,
        /// whereas the support library calls the matching method on the given manager.
        /// </summary>
        public static void SetAndAllowWhileIdle(AlarmManager alarmManager, [GeneratedEnum] AlarmType type, long triggerAtMillis, PendingIntent operation) => AlarmManager.Record(type, triggerAtMillis, operation);
        public static void SetExactAndAllowWhileIdle(AlarmManager alarmManager, [GeneratedEnum] AlarmType type, long triggerAtMillis, PendingIntent operation) => AlarmManager.Record(type, triggerAtMillis, operation);
    }

    public abstract class JobIntentService : Service
    {
        public override IBinder OnBind(Intent intent) => null;
        protected abstract void OnHandleWork(Intent intent);
        private System.Threading.Tasks.Task work = System.Threading.Tasks.Task.CompletedTask;

        // As on Android, the work runs in order on a background thread; an exception it lets out
        // ends the app as a crash on the main thread does.
        public override StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId)
        {
            lock (this) work = work.ContinueWith(_ =>
            {
                try { OnHandleWork(intent); }
                catch (Exception e) { new Handler(Looper.MainLooper).Post(() => throw e); }
            }, System.Threading.Tasks.TaskScheduler.Default);
            return StartCommandResult.NotSticky;
        }
        /// <summary>
        /// jobId is ignored and the work always starts the service. On API 26 and later the support
        /// library schedules a job under jobId instead.
        /// </summary>
        public static void EnqueueWork(Context context, Java.Lang.Class cls, int jobId, Intent work) => context.StartService(new Intent(work) { Component = new ComponentName(context, cls) });
    }
}
