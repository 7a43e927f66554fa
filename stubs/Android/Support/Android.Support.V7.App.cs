// Stand-in for the Android Support library v7 appcompat and mediarouter dialogs (Android.Support.V7.App,
// Android.Support.V7.Content.Res), plain bodies: an AppCompatActivity's action bar is a plain object;
// an alert dialog's builder keeps what it is given, and the dialog's buttons raise the app's handlers.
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

        /// <summary>
        /// Always a plain action bar here, even when no toolbar is set and SetSupportActionBar
        /// ignores its toolbar, whereas the library can give null.
        /// </summary>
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
        /// <summary>
        /// Always false here, while the library returns true when the indicator is enabled and the
        /// home item was selected.
        /// </summary>
        public bool OnOptionsItemSelected(IMenuItem item) => false;
        public void SyncState() { }
    }

    public class AppCompatDialog : Android.App.Dialog
    {
        public AppCompatDialog(Context context) : base(context) { }
        /// <summary>
        /// The theme is ignored here.
        /// </summary>
        public AppCompatDialog(Context context, int theme) : base(context) { }
    }

    public class AlertDialog : AppCompatDialog
    {
        internal Android.App.AlertParams Params = new Android.App.AlertParams();

        protected AlertDialog(Context context) : base(context) { }

        /// <summary>
        /// The title and message shown (host side).
        /// </summary>
        public string Title => Params.Title;
        public string Message => Params.Message;

        public Android.Widget.Button GetButton(int whichButton) => Params.GetButton(this, whichButton);

        public class Builder : Java.Lang.Object
        {
            private readonly Android.App.AlertParams alert = new Android.App.AlertParams();

            public Builder(Context context) { Context = context; }
            /// <summary>
            /// The theme is ignored here.
            /// </summary>
            public Builder(Context context, int themeResId) : this(context) { }
            public Context Context { get; }
            public Builder SetTitle(int titleId) => SetTitle(Context.Resources.GetString(titleId));
            public Builder SetTitle(string title) { alert.Title = title; return this; }
            public Builder SetMessage(int messageId) => SetMessage(Context.Resources.GetString(messageId));
            public Builder SetMessage(string message) { alert.Message = message; return this; }
            public Builder SetView(View view) { alert.View = view; return this; }
            public Builder SetCancelable(bool cancelable) { alert.Cancelable = cancelable; return this; }
            public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetPositiveButton(Context.Resources.GetString(textId), handler);
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { alert.SetButton((int)Android.App.DialogButtonType.Positive, text, handler); return this; }
            public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetNegativeButton(Context.Resources.GetString(textId), handler);
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { alert.SetButton((int)Android.App.DialogButtonType.Negative, text, handler); return this; }
            public Builder SetNeutralButton(int textId, EventHandler<DialogClickEventArgs> handler) { alert.SetButton((int)Android.App.DialogButtonType.Neutral, Context.Resources.GetString(textId), handler); return this; }
            public Builder SetOnCancelListener(IDialogInterfaceOnCancelListener onCancelListener) { alert.CancelListener = onCancelListener; return this; }
            public virtual AlertDialog Create()
            {
                var dialog = new AlertDialog(Context) { Params = alert };
                alert.Apply(dialog);
                return dialog;
            }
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
        /// <summary>
        /// Always null here; the library loads the drawable.
        /// </summary>
        public static Drawable GetDrawable(Context context, int resId) => null;
    }
}
