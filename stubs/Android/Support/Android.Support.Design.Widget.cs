// Stand-in for the Android Support design library (Android.Support.Design.Widget), plain bodies: tab
// layouts and snackbars show nothing.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views;

namespace Android.Support.Design.Widget
{
    public class TabLayout : Android.Widget.HorizontalScrollView
    {
        public TabLayout(Context context) : base(context) { }

        public int SelectedTabPosition => -1;

        public event EventHandler<TabSelectedEventArgs> TabSelected;
        public event EventHandler<TabUnselectedEventArgs> TabUnselected;

        public Tab NewTab() => new Tab();
        public void AddTab(Tab tab) { }
        public Tab GetTabAt(int index) => null;
        public void RemoveAllTabs() { }
        public void SetupWithViewPager(Android.Support.V4.View.ViewPager viewPager) { }

        public sealed class Tab : Java.Lang.Object
        {
            public View CustomView { get; private set; }
            public int Position => -1;
            public Java.Lang.Object Tag { get; set; }
            public Tab SetCustomView(View view) { CustomView = view; return this; }
            public Tab SetTag(Java.Lang.Object tag) { Tag = tag; return this; }
            public void Select() { }
        }

        public class TabSelectedEventArgs : EventArgs
        {
            public TabSelectedEventArgs(Tab tab) { Tab = tab; }
            public Tab Tab { get; }
        }

        public class TabUnselectedEventArgs : EventArgs
        {
            public TabUnselectedEventArgs(Tab tab) { Tab = tab; }
            public Tab Tab { get; }
        }
    }

    public sealed class Snackbar : Java.Lang.Object
    {
        public const int LengthIndefinite = -2;
        public const int LengthShort = -1;
        public const int LengthLong = 0;

        private Snackbar(View view) { View = new Android.Widget.FrameLayout(view?.Context ?? Android.App.Application.Context); }

        public View View { get; }

        public static Snackbar Make(View view, string text, int duration) => new Snackbar(view);
        public Snackbar SetAction(string text, Action<View> clickHandler) => this;
        public Snackbar SetAction(int resId, Action<View> clickHandler) => this;
        public Snackbar SetActionTextColor(Color color) => this;
        public void Show() { }
        public void Dismiss() { }
    }

    public class BottomSheetBehavior : Java.Lang.Object
    {
        public const int StateExpanded = 3;
        public static BottomSheetBehavior From(View view) => new BottomSheetBehavior();
        public virtual int State { get; set; }
    }

    public class BottomSheetDialogFragment : Android.Support.V7.App.AppCompatDialogFragment
    {
    }

    public class TextInputLayout : Android.Widget.LinearLayout
    {
        public TextInputLayout(Context context) : base(context) { }
        public string Hint { get; set; }
    }
}
