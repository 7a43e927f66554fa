/*
 * A RecyclerView that tracks whether its top and bottom items are on screen, swaps an empty
 * placeholder with the list when the adapter reports a change, and runs a callback once after the
 * first layout with a positive width. The nested scroll listener reads the layout manager's first
 * and last attached children and writes TopItemVisible and BottomItemVisible. Those setters notify
 * only on an actual change. SetAdapter replaces the data observer each time. Setting EmptyView
 * re-runs SetAdapter so a new observer captures the new view. The class never attaches the scroll
 * listener itself.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using IxsaZo.Annotations;
using Rivets;
using Android.Support.V7.Widget;

#pragma warning disable 67

namespace IxsaZo.Android.Views
{
    [Register("ixsazo.AdvancedRecyclerView"), UsedImplicitly]
    public class AdvancedRecyclerView : RecyclerView, INotifyPropertyChanged
    {
        /// <summary>
        /// The observer copies this view when it is created, so a new value only takes effect once
        /// a fresh observer is built.
        /// </summary>
        private View emptyView;
        /// <summary>
        /// The observer registered on the current adapter, or null when none is registered.
        /// </summary>
        private AdvancedAdapterDataObserver dataObserver;
        private Action viewTreeGlobalLayoutCallback;
        /// <summary>
        /// Latch that keeps the layout callback from running more than once.
        /// </summary>
        private bool viewIsDrawn;

        public AdvancedRecyclerView(Context context): base(context){}

        public AdvancedRecyclerView(Context context, IAttributeSet attrs): base(context, attrs){}

        public AdvancedRecyclerView(Context context, IAttributeSet attrs, int defStyle): base(context, attrs, defStyle){}

        public event PropertyChangedEventHandler PropertyChanged;

        private bool topItemVisible;

        private bool bottomItemVisible;

        public event EventHandler<bool> TopItemVisibleEvent;

        public bool TopItemVisible
        {
            get => topItemVisible;
            private set
            {
                // Scroll events fire constantly, so this guard keeps PropertyChanged and
                // TopItemVisibleEvent to real transitions.
                if (topItemVisible == value) return;
                topItemVisible = value;
                OnPropertyChanged();
                TopItemVisibleEvent?.Invoke(this, value);
            }
        }

        public bool BottomItemVisible
        {
            get => bottomItemVisible;
            private set
            {
                if (bottomItemVisible == value) return;
                bottomItemVisible = value;
                OnPropertyChanged();
            }
        }

        public int TopItemIndex { get; set; }

        public View EmptyView
        {
            get => emptyView;
            set
            {
                emptyView = value;
                // Rebuilds the adapter observer so it uses the new empty view.
                ResetAdapterObserver();
            }
        }

        public Action ViewTreeGlobalLayoutCallback
        {
            set
            {
                // The handler removes itself after it first runs the stored callback.
                ViewTreeObserver.GlobalLayout += GlobalLayoutHandler;
                viewTreeGlobalLayoutCallback = value;
            }
        }

        public class AdvancedOnScrollListener: OnScrollListener
        {
            /// <summary>
            /// Highest adapter position that still counts as "top". With 2, a first child at
            /// position 1 gives true and one at position 3 gives false.
            /// </summary>
            private readonly int topItemIndex;

            public AdvancedOnScrollListener(int topItemIndex = 0)
            {
                this.topItemIndex = topItemIndex;
            }

            public override void OnScrolled(RecyclerView recyclerView, int dx, int dy)
            {
                // Throws InvalidCastException if the listener is attached to a plain RecyclerView.
                var advancedRecyclerView = (AdvancedRecyclerView) recyclerView;
                var layoutManager = recyclerView.GetLayoutManager();
                var itemCount = recyclerView.GetAdapter().ItemCount;

                // Detect whether the top item is visible
                var topVisibleView = layoutManager.GetChildAt(0);
                // With no attached children (an empty or not yet laid out list), both flags keep
                // their previous values.
                if (topVisibleView == null) return;
                advancedRecyclerView.TopItemVisible = layoutManager.GetPosition(topVisibleView) <= topItemIndex;

                // Detect whether the last item is visible
                var bottomVisibleView = layoutManager.GetChildAt(layoutManager.ChildCount - 1);
                // With 20 items, the flag is true only when the last attached child is at position
                // 19.
                advancedRecyclerView.BottomItemVisible = layoutManager.GetPosition(bottomVisibleView) == itemCount - 1;
            }
        }

        public override void SetAdapter(Adapter adapter)
        {
            // GetAdapter still returns the old adapter here, so the old observer is detached from
            // the right adapter before base replaces it.
            UnregisterAdapterDataObserver();

            if (adapter != null)
            {
                dataObserver = new AdvancedAdapterDataObserver(this, adapter, EmptyView);
                adapter?.RegisterAdapterDataObserver(dataObserver);
            }

            base.SetAdapter(adapter);
        }

        private void UnregisterAdapterDataObserver()
        {
            var adapter = GetAdapter();
            // Unregisters only when this view holds an observer and the adapter reports at least
            // one.
            if (adapter?.HasObservers == true && dataObserver != null)
            {
                adapter.UnregisterAdapterDataObserver(dataObserver);
                dataObserver = null;
            }
        }

        /// <summary>
        /// Passing the current adapter back rebuilds the observer. With no adapter, nothing is
        /// registered.
        /// </summary>
        private void ResetAdapterObserver() => SetAdapter(GetAdapter());

        private void GlobalLayoutHandler(object sender, EventArgs args)
        {
            // A zero width means the view has not been measured yet, so the handler stays
            // subscribed for a later layout pass.
            if (viewIsDrawn || Width <= 0) return;

            viewIsDrawn = true;
            ViewTreeObserver.GlobalLayout -= GlobalLayoutHandler;
            viewTreeGlobalLayoutCallback();
        }

        private class AdvancedAdapterDataObserver: AdapterDataObserver
        {
            public AdvancedAdapterDataObserver(RecyclerView listView, Adapter adapter, View emptyView)
            {
                ListView = listView;
                Adapter = adapter;
                EmptyView = emptyView;
            }

            private View EmptyView { get; }
            private Adapter Adapter { get; }
            private RecyclerView ListView { get; }

            public override void OnChanged()
            {
                if (Adapter == null || EmptyView == null) return;

                // Only a ChannelListAdapter can report emptiness. Any other adapter counts as
                // non-empty, so the list stays visible.
                var isEmpty = (Adapter as Adapters.ChannelListAdapter)?.ListIsEmpty() ?? false;
                if (isEmpty)
                {
                    EmptyView.Visibility = ViewStates.Visible;
                    // Gone, rather than Invisible, also frees the list's layout space for the
                    // placeholder.
                    ListView.Visibility = ViewStates.Gone;
                }
                else
                {
                    EmptyView.Visibility = ViewStates.Gone;
                    ListView.Visibility = ViewStates.Visible;
                }
            }
        }

        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
