// Stand-in for the Android Support library v4 besides App: Android.Support.V4.Content(.Res), .View,
// .Widget, .Util, .Graphics.Drawable. Plain bodies.
using System;
using System.Collections.Generic;
using System.Linq;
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
        public static int GetColor(Context context, int id) => context.Resources.GetColor(id);
        /// <summary>
        /// Always null here; the library returns the color list from the resource.
        /// </summary>
        public static Android.Content.Res.ColorStateList GetColorStateList(Context context, int id) => null;
        public static void StartForegroundService(Context context, Intent intent) => context.StartForegroundService(intent);
    }

    public class FileProvider : ContentProvider
    {
        /// <summary>
        /// Returns a plain file uri and ignores the authority here, whereas the library returns a
        /// content uri under that authority and throws for a path it is not configured to share.
        /// </summary>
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
        /// <summary>
        /// Always null here; the library loads the drawable.
        /// </summary>
        public static Drawable GetDrawable(Android.Content.Res.Resources res, int id, Android.Content.Res.Resources.Theme theme) => null;
        /// <summary>
        /// Always the default typeface here, whatever font resource is asked for, whereas the
        /// library loads that font.
        /// </summary>
        public static Typeface GetFont(Context context, int id) => Typeface.Default;
    }
}

namespace Android.Support.V4.View
{
    public abstract class PagerAdapter : Java.Lang.Object
    {
        public const int PositionUnchanged = -1;
        public const int PositionNone = -2;

        internal ViewPager Pager;

        public abstract int Count { get; }
        public abstract bool IsViewFromObject(global::Android.Views.View view, Java.Lang.Object @object);
        public virtual Java.Lang.Object InstantiateItem(ViewGroup container, int position) => null;
        public virtual void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object) { }
        public virtual int GetItemPosition(Java.Lang.Object @object) => PositionUnchanged;
        public virtual Java.Lang.ICharSequence GetPageTitleFormatted(int position) => null;
        public virtual void StartUpdate(ViewGroup container) { }
        public virtual void SetPrimaryItem(ViewGroup container, int position, Java.Lang.Object @object) { }
        public virtual void FinishUpdate(ViewGroup container) { }
        public virtual void NotifyDataSetChanged() => Pager?.DataSetChanged();
    }

    /// <summary>
    /// Keeps the adapter's pages from the current one less the offscreen limit to it plus the limit
    /// (instantiated and destroyed through the adapter, as the pager scrolls); a change of the current
    /// page raises PageSelected.
    /// </summary>
    public class ViewPager : ViewGroup
    {
        private readonly Dictionary<int, Java.Lang.Object> pages = new Dictionary<int, Java.Lang.Object>();
        private PagerAdapter adapter;
        private int currentItem;
        private int offscreenPageLimit = 1;

        public ViewPager(Context context) : base(context) { }
        public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected ViewPager(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public virtual PagerAdapter Adapter
        {
            get => adapter;
            set
            {
                if (adapter != null)
                {
                    adapter.StartUpdate(this);
                    foreach (var page in pages) adapter.DestroyItem(this, page.Key, page.Value);
                    adapter.FinishUpdate(this);
                    pages.Clear();
                    adapter.Pager = null;
                }
                adapter = value;
                currentItem = 0;
                if (adapter == null) return;
                adapter.Pager = this;
                Populate();
            }
        }

        public virtual int CurrentItem { get => currentItem; set => SetCurrentItem(value, true); }
        public virtual int OffscreenPageLimit { get => offscreenPageLimit; set { offscreenPageLimit = Math.Max(1, value); Populate(); } }
        public virtual int PageMargin { get; set; }

        /// <summary>
        /// Never raised in this stub, whereas the real pager reports offsets as the user drags or
        /// it scrolls between pages.
        /// </summary>
        public event EventHandler<PageScrolledEventArgs> PageScrolled;
        public event EventHandler<PageSelectedEventArgs> PageSelected;

        public virtual void SetCurrentItem(int item, bool smoothScroll)
        {
            if (adapter == null || adapter.Count == 0) return;
            item = Math.Max(0, Math.Min(adapter.Count - 1, item));
            if (item == currentItem) return;
            currentItem = item;
            Populate();
            PageSelected?.Invoke(this, new PageSelectedEventArgs(item));
        }

        public virtual void SetClipToPadding(bool clipToPadding) { }

        internal void DataSetChanged()
        {
            foreach (var page in pages.ToList())
            {
                if (adapter.GetItemPosition(page.Value) != PagerAdapter.PositionNone) continue;
                adapter.StartUpdate(this);
                adapter.DestroyItem(this, page.Key, page.Value);
                adapter.FinishUpdate(this);
                pages.Remove(page.Key);
            }
            currentItem = Math.Max(0, Math.Min(adapter.Count - 1, currentItem));
            Populate();
        }

        private void Populate()
        {
            if (adapter == null || adapter.Count == 0) return;
            adapter.StartUpdate(this);
            var first = Math.Max(0, currentItem - offscreenPageLimit);
            var last = Math.Min(adapter.Count - 1, currentItem + offscreenPageLimit);
            foreach (var page in pages.Where(page => page.Key < first || page.Key > last).ToList())
            {
                adapter.DestroyItem(this, page.Key, page.Value);
                pages.Remove(page.Key);
            }
            for (var position = first; position <= last; position++)
                if (!pages.ContainsKey(position)) pages[position] = adapter.InstantiateItem(this, position);
            adapter.SetPrimaryItem(this, currentItem, pages[currentItem]);
            adapter.FinishUpdate(this);
        }

        protected internal override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p) => new LayoutParams();
        protected internal override bool CheckLayoutParams(ViewGroup.LayoutParams p) => p is LayoutParams;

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
        public static ActionProvider GetActionProvider(IMenuItem item) => (item as PlainMenuItem)?.ActionProvider;
        /// <summary>
        /// An item of any type other than PlainMenuItem gives null here, whereas the library asks
        /// the item itself for its action view.
        /// </summary>
        public static global::Android.Views.View GetActionView(IMenuItem item) => (item as PlainMenuItem)?.ActionView;
        public static IMenuItem SetOnActionExpandListener(IMenuItem item, IOnActionExpandListener listener)
        {
            if (item is PlainMenuItem plain) plain.ExpandListener = listener;
            return item;
        }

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

        /// <summary>
        /// Does nothing here and never raises DrawerClosed, and IsDrawerOpen is always false,
        /// whereas the real layout animates the drawer and reports its state.
        /// </summary>
        public void CloseDrawer(global::Android.Views.View drawerView) { }
        public bool IsDrawerOpen(global::Android.Views.View drawer) => false;
        /// <summary>
        /// The lock mode is ignored in this stub.
        /// </summary>
        public void SetDrawerLockMode(int lockMode) { }
    }
}

namespace Android.Support.V4.Util
{
    public class LruCache : Java.Lang.Object
    {
        /// <summary>
        /// Keeps nothing: Get and Put always give null, Size gives 0, and MaxSize gives 0 whatever
        /// was passed, whereas the library stores entries up to maxSize and evicts the least
        /// recently used.
        /// </summary>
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
