// Stand-in for the Android Support library v7 appcompat and mediarouter dialogs (Android.Support.V7.App,
// Android.Support.V7.Content.Res), plain bodies: an AppCompatActivity's action bar is a plain object;
// builders return themselves.
using System;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.Support.V7.App
{
    public class AppCompatActivity : Android.Support.V4.App.FragmentActivity
    {
        public AppCompatActivity() { }
        protected AppCompatActivity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public ActionBar SupportActionBar { get; } = new PlainActionBar();

        public virtual void SetSupportActionBar(Android.Support.V7.Widget.Toolbar toolbar) { }

        private sealed class PlainActionBar : ActionBar
        {
        }
    }

    public abstract class AppCompatDelegate : Java.Lang.Object
    {
        public static bool CompatVectorFromResourcesEnabled { get; set; }
    }

    public abstract class ActionBar : Java.Lang.Object
    {
        public virtual string Title { get; set; }
        public virtual void Show() { }
        public virtual void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) { }
        public virtual void SetDisplayShowHomeEnabled(bool showHome) { }
        public virtual void SetHomeButtonEnabled(bool enabled) { }
    }

    public class ActionBarDrawerToggle : Java.Lang.Object
    {
        public ActionBarDrawerToggle(Android.App.Activity activity, Android.Support.V4.Widget.DrawerLayout drawerLayout, int openDrawerContentDescRes, int closeDrawerContentDescRes) { }
        public bool DrawerIndicatorEnabled { get; set; }
        public void OnConfigurationChanged(Android.Content.Res.Configuration newConfig) { }
        public bool OnOptionsItemSelected(IMenuItem item) => false;
        public void SyncState() { }
    }

    public class AppCompatDialog : Android.App.Dialog
    {
        public AppCompatDialog(Context context) : base(context) { }
        public AppCompatDialog(Context context, int theme) : base(context) { }
    }

    public class AlertDialog : AppCompatDialog
    {
        protected AlertDialog(Context context) : base(context) { }

        public class Builder : Java.Lang.Object
        {
            public Builder(Context context) { Context = context; }
            public Builder(Context context, int themeResId) : this(context) { }
            public Context Context { get; }
            public Builder SetTitle(int titleId) => this;
            public Builder SetTitle(string title) => this;
            public Builder SetMessage(int messageId) => this;
            public Builder SetMessage(string message) => this;
            public Builder SetView(View view) => this;
            public Builder SetCancelable(bool cancelable) => this;
            public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) => this;
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => this;
            public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) => this;
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => this;
            public Builder SetNeutralButton(int textId, EventHandler<DialogClickEventArgs> handler) => this;
            public Builder SetOnCancelListener(IDialogInterfaceOnCancelListener onCancelListener) => this;
            public virtual AlertDialog Create() => new AlertDialog(Context);
            public virtual AlertDialog Show() { var dialog = Create(); dialog.Show(); return dialog; }
        }
    }

    public class AppCompatDialogFragment : Android.Support.V4.App.DialogFragment
    {
    }

    public class MediaRouteButton : View
    {
        public MediaRouteButton(Context context) : base(context) { }
        public Android.Support.V7.Media.MediaRouteSelector RouteSelector { get; set; }
        public MediaRouteDialogFactory DialogFactory { get; set; }
    }

    public class MediaRouteActionProvider : ActionProvider
    {
        public MediaRouteActionProvider(Context context) : base(context) { }
        public Android.Support.V7.Media.MediaRouteSelector RouteSelector { get; set; }
        public MediaRouteDialogFactory DialogFactory { get; set; }
    }

    public class MediaRouteChooserDialogFragment : Android.Support.V4.App.DialogFragment
    {
    }

    public class MediaRouteControllerDialogFragment : Android.Support.V4.App.DialogFragment
    {
    }

    public class MediaRouteDialogFactory : Java.Lang.Object
    {
        public virtual MediaRouteChooserDialogFragment OnCreateChooserDialogFragment() => new MediaRouteChooserDialogFragment();
        public virtual MediaRouteControllerDialogFragment OnCreateControllerDialogFragment() => new MediaRouteControllerDialogFragment();
    }
}

namespace Android.Support.V7.Content.Res
{
    public sealed class AppCompatResources : Java.Lang.Object
    {
        public static Drawable GetDrawable(Context context, int resId) => null;
    }
}
