// Stand-in for the Android Support design library (Android.Support.Design.Widget): tab layouts hold
// their tabs and follow their pager; a snackbar holds its text and action button.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views;

namespace Android.Support.Design.Widget
{
    /// <summary>
    /// Holds its tabs; selecting one raises TabUnselected for the one before and TabSelected. Set up
    /// with a pager, it has one tab per page, titled by the adapter, and selecting a tab or a page
    /// selects the other.
    /// </summary>
    public class TabLayout : Android.Widget.HorizontalScrollView
    {
        private readonly List<Tab> tabs = new List<Tab>();
        private Tab selected;

        public TabLayout(Context context) : base(context) { }

        public int SelectedTabPosition => selected?.Position ?? -1;

        public event EventHandler<TabSelectedEventArgs> TabSelected;
        public event EventHandler<TabUnselectedEventArgs> TabUnselected;

        public Tab NewTab() => new Tab(this);
        public void AddTab(Tab tab)
        {
            tabs.Add(tab);
            if (selected == null) tab.Select();
        }
        public Tab GetTabAt(int index) => index >= 0 && index < tabs.Count ? tabs[index] : null;
        public void RemoveAllTabs()
        {
            tabs.Clear();
            selected = null;
        }

        public void SetupWithViewPager(Android.Support.V4.View.ViewPager viewPager)
        {
            RemoveAllTabs();
            if (viewPager?.Adapter == null) return;
            for (var position = 0; position < viewPager.Adapter.Count; position++)
                AddTab(NewTab().SetText(viewPager.Adapter.GetPageTitleFormatted(position)?.ToString()));
            GetTabAt(viewPager.CurrentItem)?.Select();
            TabSelected += (sender, args) => viewPager.CurrentItem = args.Tab.Position;
            viewPager.PageSelected += (sender, args) => GetTabAt(args.Position)?.Select();
        }

        public sealed class Tab : Java.Lang.Object
        {
            private readonly TabLayout parent;

            internal Tab(TabLayout parent) { this.parent = parent; }

            public View CustomView { get; private set; }
            public int Position => parent.tabs.IndexOf(this);
            public Java.Lang.Object Tag { get; set; }

            /// <summary>
            /// The tab's title (host side).
            /// </summary>
            public string Text { get; private set; }

            public Tab SetCustomView(View view) { CustomView = view; return this; }
            public Tab SetTag(Java.Lang.Object tag) { Tag = tag; return this; }
            public Tab SetText(string text) { Text = text; return this; }

            public void Select()
            {
                if (parent.selected == this) return;
                var before = parent.selected;
                parent.selected = this;
                if (before != null) parent.TabUnselected?.Invoke(parent, new TabUnselectedEventArgs(before));
                parent.TabSelected?.Invoke(parent, new TabSelectedEventArgs(this));
            }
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

    /// <summary>
    /// Its view holds the snackbar_text text view with the text and, once SetAction is called, an
    /// action button that runs the handler and dismisses the snackbar when tapped. Shown lists the
    /// snackbars shown and not yet dismissed (no timer dismisses them).
    /// </summary>
    public sealed class Snackbar : Java.Lang.Object
    {
        public const int LengthIndefinite = -2;
        public const int LengthShort = -1;
        public const int LengthLong = 0;

        private static readonly List<Snackbar> shown = new List<Snackbar>();
        private readonly Android.Widget.FrameLayout layout;

        private Snackbar(View view, string text)
        {
            var context = view?.Context ?? Android.App.Application.Context;
            layout = new Android.Widget.FrameLayout(context);
            layout.AddView(new Android.Widget.TextView(context) { Id = Android.Content.Res.ResourceTable.Reference("@id/snackbar_text"), Text = text });
        }

        public static IReadOnlyList<Snackbar> Shown { get { lock (shown) return shown.ToArray(); } }

        public View View => layout;

        public static Snackbar Make(View view, string text, int duration) => new Snackbar(view, text);
        public Snackbar SetAction(string text, Action<View> clickHandler)
        {
            var action = new Android.Widget.Button(layout.Context) { Text = text };
            action.Click += (sender, args) => { clickHandler(action); Dismiss(); };
            layout.AddView(action);
            return this;
        }
        public Snackbar SetAction(int resId, Action<View> clickHandler) => SetAction(layout.Context.Resources.GetString(resId), clickHandler);
        public Snackbar SetActionTextColor(Color color) => this;
        public void Show() { lock (shown) shown.Add(this); }
        public void Dismiss() { lock (shown) shown.Remove(this); }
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
