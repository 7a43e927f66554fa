// Stand-in for the Android Support library v4 (Android.Support.V4.App), plain bodies: fragments keep
// their arguments; a fragment manager finds no fragment and its transactions change nothing; a
// NotificationCompat.Builder's notification keeps its title, text, content intent, large icon and actions;
// AlarmManagerCompat records its alarms in AlarmManager.SetAlarms; JobIntentService work is started as
// its service, which handles it in OnStartCommand.
using System;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.Support.V4.App
{
    public class Fragment : Java.Lang.Object, global::Android.Views.View.IOnCreateContextMenuListener
    {
        public Fragment() { }
        protected Fragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public FragmentActivity Activity { get; }
        public virtual Context Context { get; set; }
        public virtual Bundle Arguments { get; set; }
        public Resources Resources => (Context ?? Android.App.Application.Context).Resources;
        public virtual bool HasOptionsMenu { get; set; }
        public virtual bool RetainInstance { get; set; }
        public FragmentManager FragmentManager { get; } = new FragmentManager();
        public FragmentManager ChildFragmentManager { get; } = new FragmentManager();

        public string GetString(int resId) => Resources.GetString(resId);
        public string GetString(int resId, params Java.Lang.Object[] formatArgs) => Resources.GetString(resId, formatArgs);
        public virtual void SetHasOptionsMenu(bool hasMenu) => HasOptionsMenu = hasMenu;
        public void RequestPermissions(string[] permissions, int requestCode) { }
        public virtual void StartActivity(Intent intent) => (Context ?? Android.App.Application.Context).StartActivity(intent);
        public virtual void StartActivityForResult(Intent intent, int requestCode) => StartActivity(intent);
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
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        public virtual void OnCreateContextMenu(IContextMenu menu, global::Android.Views.View v, IContextMenuContextMenuInfo menuInfo) { }
        public virtual bool OnContextItemSelected(IMenuItem item) => false;
    }

    public class DialogFragment : Fragment, IDialogInterfaceOnCancelListener, IDialogInterfaceOnDismissListener
    {
        public DialogFragment() { }
        protected DialogFragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Dialog Dialog { get; }
        public virtual bool Cancelable { get; set; } = true;

        public virtual void Show(FragmentManager manager, string tag) { }
        public virtual void Dismiss() { }
        public virtual void DismissAllowingStateLoss() { }
        public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => null;
        public virtual void OnCancel(IDialogInterface dialog) { }
        public virtual void OnDismiss(IDialogInterface dialog) { }
    }

    public class FragmentActivity : Activity
    {
        public FragmentActivity() { }
        protected FragmentActivity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public FragmentManager SupportFragmentManager { get; } = new FragmentManager();
    }

    public class FragmentManager : Java.Lang.Object
    {
        public virtual int BackStackEntryCount => 0;
        public virtual FragmentTransaction BeginTransaction() => new FragmentTransaction();
        public virtual Fragment FindFragmentByTag(string tag) => null;
        public virtual bool ExecutePendingTransactions() => false;
        public virtual void PopBackStack() { }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        public virtual FragmentTransaction Add(int containerViewId, Fragment fragment, string tag) => this;
        public virtual FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag) => this;
        public virtual FragmentTransaction AddToBackStack(string name) => this;
        public virtual int Commit() => 0;
        public virtual int CommitAllowingStateLoss() => 0;
    }

    public abstract class FragmentPagerAdapter : Android.Support.V4.View.PagerAdapter
    {
        protected FragmentPagerAdapter(FragmentManager fm) { }
        public abstract Fragment GetItem(int position);
        public override bool IsViewFromObject(global::Android.Views.View view, Java.Lang.Object @object) => false;
    }

    public class NotificationCompat : Java.Lang.Object
    {
        /// <summary>
        /// The notification it builds keeps its title, text, content intent, large icon and actions.
        /// </summary>
        public class Builder : Java.Lang.Object
        {
            private readonly System.Collections.Generic.List<Notification.Action> actions = new System.Collections.Generic.List<Notification.Action>();
            private string title, text;
            private PendingIntent contentIntent;
            private Android.Graphics.Bitmap largeIcon;

            public Builder(Context context) { }
            public Builder(Context context, string channelId) { }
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
            public Builder SetAutoCancel(bool autoCancel) => this;
            public Builder SetVibrate(long[] pattern) => this;
            public Builder SetSound(Android.Net.Uri sound) => this;
            public Builder SetStyle(Style style) => this;
            public Builder AddAction(Action action) { actions.Add(new Notification.Action(action.Icon, action.Title, action.ActionIntent)); return this; }

            public Notification Build()
            {
                var notification = new Notification { ContentIntent = contentIntent, LargeIcon = largeIcon, Actions = actions.ToArray() };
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
        public static void SetAndAllowWhileIdle(AlarmManager alarmManager, [GeneratedEnum] AlarmType type, long triggerAtMillis, PendingIntent operation) => AlarmManager.Record(type, triggerAtMillis, operation);
        public static void SetExactAndAllowWhileIdle(AlarmManager alarmManager, [GeneratedEnum] AlarmType type, long triggerAtMillis, PendingIntent operation) => AlarmManager.Record(type, triggerAtMillis, operation);
    }

    public abstract class JobIntentService : Service
    {
        public override IBinder OnBind(Intent intent) => null;
        protected abstract void OnHandleWork(Intent intent);
        public override StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId) { OnHandleWork(intent); return StartCommandResult.NotSticky; }
        public static void EnqueueWork(Context context, Java.Lang.Class cls, int jobId, Intent work) => context.StartService(new Intent(work) { Component = new ComponentName(context, cls) });
    }
}
