// Stand-in for the Android Support library v7 widgets (Android.Support.V7.Widget, .Widget.Helper,
// Android.Support.V7.Util), plain bodies: a RecyclerView makes and binds its adapter's items; an
// ItemTouchHelper moves the row the app drags as the host's finger does.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Support.V7.Widget
{
    /// <summary>
    /// On the main thread, while in a shown window, after its adapter or layout manager is set, its
    /// adapter changes or it is made visible, it makes its items: a view holder from the adapter
    /// for each position, bound to it.
    /// </summary>
    public class RecyclerView : ViewGroup
    {
        private readonly List<ViewHolder> holders = new List<ViewHolder>();
        private Adapter adapter;
        private LayoutManager layoutManager;
        private bool layoutPending;

        public RecyclerView(Context context) : base(context) { }
        public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public RecyclerView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }
        protected RecyclerView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public virtual void SetAdapter(Adapter adapter)
        {
            this.adapter?.Recyclers.Remove(this);
            this.adapter = adapter;
            adapter?.Recyclers.Add(this);
            RequestItems();
        }
        public Adapter GetAdapter() => adapter;

        /// <summary>
        /// Made visible, it lays its items out again, as its adapter (a header set on it) may have
        /// changed while it was hidden.
        /// </summary>
        public override ViewStates Visibility
        {
            get => base.Visibility;
            set
            {
                var was = base.Visibility;
                base.Visibility = value;
                if (value == ViewStates.Visible && was != value) RequestItems();
            }
        }
        public virtual void SetLayoutManager(LayoutManager layout) { layoutManager = layout; RequestItems(); }
        public LayoutManager GetLayoutManager() => layoutManager;
        /// <summary>
        /// Decorations are dropped, so item offsets and dividers never apply in this stub.
        /// </summary>
        public virtual void AddItemDecoration(ItemDecoration decor) { }
        public virtual void AddOnScrollListener(OnScrollListener listener) { }
        public int GetChildAdapterPosition(View child) => holders.FirstOrDefault(holder => holder.ItemView == child)?.Position ?? -1;
        /// <summary>
        /// Always 0 here, while Android's RecyclerView derives the range from its layout manager.
        /// </summary>
        public int ComputeVerticalScrollRange() => 0;

        internal Helper.ItemTouchHelper TouchHelper;

        /// <summary>
        /// Host side: the finger that holds the row its touch helper drags (see StartDrag) moves it
        /// to the position, one row at a time, and lets go there.
        /// </summary>
        public void DragTo(int position) => TouchHelper?.DragTo(position);

        public ViewHolder FindViewHolderForAdapterPosition(int position) => holders.FirstOrDefault(holder => holder.Position == position);

        /// <summary>
        /// The holders' positions after the item at from moved to to, as the adapter tells them.
        /// </summary>
        internal void MoveHolders(int from, int to)
        {
            foreach (var holder in holders)
            {
                if (holder.Position == from) holder.Position = to;
                else if (from < to && holder.Position > from && holder.Position <= to) holder.Position--;
                else if (from > to && holder.Position >= to && holder.Position < from) holder.Position++;
            }
        }

        internal static IntPtr class_ref => IntPtr.Zero;
        protected override Type ThresholdType => typeof(RecyclerView);

        internal void RequestItems()
        {
            if (layoutPending || !IsAttachedToWindow) return;
            layoutPending = true;
            // Android lays the rows out at the next frame, about 16 ms later.
            PostDelayed(MakeItems, 16);
        }

        internal override void DispatchAttachedToWindow()
        {
            base.DispatchAttachedToWindow();
            RequestItems();
        }

        /// <summary>
        /// Creates and binds a holder for every position at once and never reuses one, whereas
        /// Android's RecyclerView binds only the rows that fit on screen and recycles holders.
        /// </summary>
        private void MakeItems()
        {
            layoutPending = false;
            if (!IsAttachedToWindow) return;
            RemoveAllViews();
            holders.Clear();
            if (adapter == null || layoutManager == null) return;
            for (var position = 0; position < adapter.ItemCount; position++)
            {
                var holder = adapter.OnCreateViewHolder(this, adapter.GetItemViewType(position));
                holder.Position = position;
                adapter.OnBindViewHolder(holder, position);
                holders.Add(holder);
                AddView(holder.ItemView);
            }
        }

        public abstract class Adapter : Java.Lang.Object
        {
            internal readonly List<RecyclerView> Recyclers = new List<RecyclerView>();
            private readonly List<AdapterDataObserver> observers = new List<AdapterDataObserver>();

            protected Adapter() { }
            protected Adapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
            public abstract int ItemCount { get; }
            public bool HasStableIds { get; set; }
            public bool HasObservers => observers.Count > 0;
            public abstract void OnBindViewHolder(ViewHolder holder, int position);
            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
            public virtual int GetItemViewType(int position) => 0;
            public virtual long GetItemId(int position) => -1;
            public virtual void OnViewAttachedToWindow(Java.Lang.Object holder) { }
            public virtual void OnViewDetachedFromWindow(Java.Lang.Object holder) { }
            public virtual void RegisterAdapterDataObserver(AdapterDataObserver observer) => observers.Add(observer);
            public virtual void UnregisterAdapterDataObserver(AdapterDataObserver observer) => observers.Remove(observer);
            public void NotifyDataSetChanged()
            {
                Changed();
                foreach (var observer in observers.ToArray()) observer.OnChanged();
            }
            /// <summary>
            /// This and the other item-level notifications only rebuild the attached lists and
            /// never reach registered observers; only NotifyDataSetChanged calls them, while
            /// Android passes every notification to its observers.
            /// </summary>
            public void NotifyItemChanged(int position) => Changed();
            public void NotifyItemChanged(int position, Java.Lang.Object payload) => Changed();
            public void NotifyItemInserted(int position) => Changed();
            public void NotifyItemMoved(int fromPosition, int toPosition)
            {
                foreach (var recycler in Recyclers.ToArray()) recycler.MoveHolders(fromPosition, toPosition);
                Changed();
            }
            public void NotifyItemRemoved(int position) => Changed();
            public void NotifyItemRangeChanged(int positionStart, int itemCount) => Changed();
            private void Changed() { foreach (var recycler in Recyclers.ToArray()) recycler.RequestItems(); }
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView) { ItemView = itemView; }
            protected ViewHolder(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
            internal int Position = -1;
            public View ItemView { get; set; }
            public int AdapterPosition => Position;
            public int LayoutPosition => Position;
            /// <summary>
            /// Always 0, unlike Android, where it gives the view type the holder was created for.
            /// </summary>
            public int ItemViewType => 0;
        }

        public abstract class LayoutManager : Java.Lang.Object
        {
            public int PaddingTop => 0;
            /// <summary>
            /// ChildCount is 0 and GetChildAt gives null even while rows are shown, unlike
            /// Android's layout managers, which report their laid-out children.
            /// </summary>
            public int ChildCount => 0;
            public View GetChildAt(int index) => null;
            public int GetPosition(View view) => -1;
            public virtual void ScrollToPosition(int position) { }
        }

        public abstract class ItemDecoration : Java.Lang.Object
        {
            public virtual void GetItemOffsets(Rect outRect, View view, RecyclerView parent, State state) { }
        }

        public abstract class AdapterDataObserver : Java.Lang.Object
        {
            public virtual void OnChanged() { }
        }

        public abstract class OnScrollListener : Java.Lang.Object
        {
            public virtual void OnScrolled(RecyclerView recyclerView, int dx, int dy) { }
        }

        public class State : Java.Lang.Object
        {
        }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public LinearLayoutManager(Context context) { }
        /// <summary>
        /// Always -1 (no position) here, where Android returns the first visible row.
        /// </summary>
        public virtual int FindFirstVisibleItemPosition() => -1;
        public virtual void ScrollToPositionWithOffset(int position, int offset) { }
    }

    public class GridLayoutManager : LinearLayoutManager
    {
        public GridLayoutManager(Context context, int spanCount) : base(context) { }

        public virtual void SetSpanSizeLookup(SpanSizeLookup spanSizeLookup) { }

        public abstract class SpanSizeLookup : Java.Lang.Object
        {
            public abstract int GetSpanSize(int position);
        }
    }

    public class DividerItemDecoration : RecyclerView.ItemDecoration
    {
        public const int Horizontal = 0;
        public const int Vertical = 1;
        public DividerItemDecoration(Context context, int orientation) { }
        public virtual void SetDrawable(Drawable drawable) { }
    }

    public class SwitchCompat : Android.Widget.CompoundButton
    {
        public SwitchCompat(Context context) : base(context) { }
    }

    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : base(context) { }

        public virtual void SetNavigationIcon(int resId) { }
        public virtual void SetNavigationIcon(Drawable icon) { }
        public virtual void SetContentInsetsRelative(int contentInsetStart, int contentInsetEnd) { }

        protected internal override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p) => new LayoutParams(p.Width, p.Height);
        protected internal override bool CheckLayoutParams(ViewGroup.LayoutParams p) => p is LayoutParams;

        public new class LayoutParams : ViewGroup.MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }
    }
}

namespace Android.Support.V7.Widget.Helper
{
    /// <summary>
    /// Keeps its callback and the list it is attached to. A row whose drag the app starts
    /// (StartDrag) follows the host's finger (RecyclerView.DragTo): the callback's OnMove for each
    /// row it passes, ClearView where it is dropped.
    /// </summary>
    public class ItemTouchHelper : Android.Support.V7.Widget.RecyclerView.ItemDecoration
    {
        public const int Up = 1;
        public const int Down = 2;

        private readonly Callback callback;
        private Android.Support.V7.Widget.RecyclerView recyclerView;
        private Android.Support.V7.Widget.RecyclerView.ViewHolder dragged;

        public ItemTouchHelper(Callback callback) { this.callback = callback; }

        public void AttachToRecyclerView(Android.Support.V7.Widget.RecyclerView recyclerView)
        {
            this.recyclerView = recyclerView;
            recyclerView.TouchHelper = this;
        }
        public void StartDrag(Android.Support.V7.Widget.RecyclerView.ViewHolder viewHolder) => dragged = viewHolder;

        internal void DragTo(int position)
        {
            var holder = dragged;
            if (holder == null) return;
            dragged = null;
            while (holder.Position != position)
            {
                var from = holder.Position;
                var target = recyclerView.FindViewHolderForAdapterPosition(from + Math.Sign(position - from));
                if (target == null || !callback.OnMove(recyclerView, holder, target) || holder.Position == from) break;
            }
            callback.ClearView(recyclerView, holder);
        }

        public abstract class Callback : Java.Lang.Object
        {
            public virtual void ClearView(Android.Support.V7.Widget.RecyclerView recyclerView, Android.Support.V7.Widget.RecyclerView.ViewHolder viewHolder) { }
            public abstract bool OnMove(Android.Support.V7.Widget.RecyclerView recyclerView, Android.Support.V7.Widget.RecyclerView.ViewHolder viewHolder, Android.Support.V7.Widget.RecyclerView.ViewHolder target);
            public abstract void OnSwiped(Android.Support.V7.Widget.RecyclerView.ViewHolder viewHolder, int direction);
        }

        public abstract class SimpleCallback : Callback
        {
            protected SimpleCallback(int dragDirs, int swipeDirs) { }
        }
    }
}

namespace Android.Support.V7.Util
{
    public class DiffUtil : Java.Lang.Object
    {
        /// <summary>
        /// Returns an empty result whose DispatchUpdatesTo does nothing, so the callback is never
        /// asked and the adapter gets no notifications, unlike Android's DiffUtil.
        /// </summary>
        public static DiffResult CalculateDiff(Callback cb) => new DiffResult();

        public class DiffResult : Java.Lang.Object
        {
            public void DispatchUpdatesTo(Android.Support.V7.Widget.RecyclerView.Adapter adapter) { }
        }

        public abstract class Callback : Java.Lang.Object
        {
            public abstract int OldListSize { get; }
            public abstract int NewListSize { get; }
            public abstract bool AreItemsTheSame(int oldItemPosition, int newItemPosition);
            public abstract bool AreContentsTheSame(int oldItemPosition, int newItemPosition);
        }
    }
}
