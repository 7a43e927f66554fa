// Stand-in for the Android Support library v4 besides App: Android.Support.V4.Content(.Res), .View,
// .Widget, .Util, .Graphics.Drawable. Plain bodies.
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Support.V4.Content
{
    public class ContextCompat : Java.Lang.Object
    {
        public static int GetColor(Context context, int id) => 0;
        public static Android.Content.Res.ColorStateList GetColorStateList(Context context, int id) => null;
        public static void StartForegroundService(Context context, Intent intent) => context.StartForegroundService(intent);
    }

    public class FileProvider : ContentProvider
    {
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file) => Android.Net.Uri.FromFile(file);
    }

    public abstract class ContentProvider : Java.Lang.Object
    {
    }
}

namespace Android.Support.V4.Content.Res
{
    public sealed class ResourcesCompat : Java.Lang.Object
    {
        public static Drawable GetDrawable(Android.Content.Res.Resources res, int id, Android.Content.Res.Resources.Theme theme) => null;
        public static Typeface GetFont(Context context, int id) => Typeface.Default;
    }
}

namespace Android.Support.V4.View
{
    public abstract class PagerAdapter : Java.Lang.Object
    {
        public const int PositionUnchanged = -1;

        public abstract int Count { get; }
        public abstract bool IsViewFromObject(global::Android.Views.View view, Java.Lang.Object @object);
        public virtual Java.Lang.Object InstantiateItem(ViewGroup container, int position) => null;
        public virtual void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object) { }
        public virtual int GetItemPosition(Java.Lang.Object @object) => PositionUnchanged;
        public virtual Java.Lang.ICharSequence GetPageTitleFormatted(int position) => null;
        public virtual void NotifyDataSetChanged() { }
    }

    public class ViewPager : ViewGroup
    {
        public ViewPager(Context context) : base(context) { }
        public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected ViewPager(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public virtual PagerAdapter Adapter { get; set; }
        public virtual int CurrentItem { get; set; }
        public virtual int OffscreenPageLimit { get; set; }
        public virtual int PageMargin { get; set; }

        public event EventHandler<PageScrolledEventArgs> PageScrolled;
        public event EventHandler<PageSelectedEventArgs> PageSelected;

        public virtual void SetCurrentItem(int item, bool smoothScroll) => CurrentItem = item;
        public virtual void SetClipToPadding(bool clipToPadding) { }

        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams() : base(MatchParent, MatchParent) { }
            public bool IsDecor { get; set; }
        }

        public class PageScrolledEventArgs : EventArgs
        {
            public PageScrolledEventArgs(int position, float positionOffset, int positionOffsetPixels) { Position = position; PositionOffset = positionOffset; PositionOffsetPixels = positionOffsetPixels; }
            public int Position { get; }
            public float PositionOffset { get; }
            public int PositionOffsetPixels { get; }
        }

        public class PageSelectedEventArgs : EventArgs
        {
            public PageSelectedEventArgs(int position) { Position = position; }
            public int Position { get; }
        }
    }

    public sealed class MenuItemCompat : Java.Lang.Object
    {
        public static ActionProvider GetActionProvider(IMenuItem item) => null;
        public static global::Android.Views.View GetActionView(IMenuItem item) => null;
        public static IMenuItem SetOnActionExpandListener(IMenuItem item, IOnActionExpandListener listener) => item;

        public interface IOnActionExpandListener : IJavaObject
        {
            bool OnMenuItemActionCollapse(IMenuItem item);
            bool OnMenuItemActionExpand(IMenuItem item);
        }
    }
}

namespace Android.Support.V4.Widget
{
    public class DrawerLayout : ViewGroup
    {
        public const int LockModeUnlocked = 0;
        public const int LockModeLockedClosed = 1;

        public DrawerLayout(Context context) : base(context) { }

        public event EventHandler<DrawerOpenedEventArgs> DrawerOpened;
        public event EventHandler<DrawerClosedEventArgs> DrawerClosed;

        public class DrawerOpenedEventArgs : EventArgs { }
        public class DrawerClosedEventArgs : EventArgs { }

        public void CloseDrawer(global::Android.Views.View drawerView) { }
        public bool IsDrawerOpen(global::Android.Views.View drawer) => false;
        public void SetDrawerLockMode(int lockMode) { }
    }
}

namespace Android.Support.V4.Util
{
    public class LruCache : Java.Lang.Object
    {
        public LruCache(int maxSize) { }
        public Java.Lang.Object Get(Java.Lang.Object key) => null;
        public Java.Lang.Object Put(Java.Lang.Object key, Java.Lang.Object value) => null;
        public int MaxSize() => 0;
        public int Size() => 0;
        public void EvictAll() { }
        protected virtual int SizeOf(Java.Lang.Object key, Java.Lang.Object value) => 1;
    }
}

namespace Android.Support.V4.Graphics.Drawable
{
    public sealed class DrawableCompat : Java.Lang.Object
    {
    }
}
