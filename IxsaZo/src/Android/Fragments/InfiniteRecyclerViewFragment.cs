/*
 * A base fragment that pages T items into an AdvancedRecyclerView, loading earlier or later pages
 * when the view reports that its top or bottom item became visible. It subscribes to the loader's
 * start and finish events and to the view's PropertyChanged event when the view is built, and
 * drops those subscriptions in OnDestroyView. Loading indicators are handed to the adapter through
 * IInfiniteAdapter flags rather than to header or footer views. On teardown and state save, only
 * the pixel offset and item count are recomputed. The page and index values are read from the
 * bundle in OnCreate, OnCreateView and OnActivityCreated.
 */
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using IxsaZo.Android.Adapters;
using IxsaZo.Android.Views;
using IxsaZo.Support;
using Java.Lang;

namespace IxsaZo.Android.Fragments
{
    /// <summary>
    /// A subclass supplies the loader, the banner index, the page loads and the list refresh.
    /// </summary>
    public abstract class InfiniteRecyclerViewFragment<T> : ContentFragment where T : new()
    {
        private readonly int listViewResourceId;
        private readonly int noResultsViewResourceId;
        private readonly string cachedPageKey;
        private readonly string cachedIndexInSetKey;
        private readonly string cachedIndexOnPageKey;
        private readonly string cachedListTopKey;
        private readonly string cachedItemsLoadedKey;

        private int previousTopItemIndex;
        private int previousBottomItemIndex = -1;
        private int cachedIndexInSet;
        private int cachedIndexOnPage;
        private int cachedListTop;
        private int cachedItemsLoaded;

        private RecyclerView.LayoutManager layoutManager;

        /// <summary>
        /// This starts at 1 and changes only when a bundle carries a saved value.
        /// </summary>
        protected int CachedPage { get; private set; } = 1;
        protected abstract IDataLoader<T> DataLoader { get; }
        protected abstract int? PremiumBannerIndex { get; }
        protected abstract int GridSpanCount { get; }

        protected InfiniteRecyclerViewFragment(int layoutResourceId, string key, int listViewResourceId, int noResultsViewResourceId = 0)
            : base(layoutResourceId, key)
        {
            this.listViewResourceId = listViewResourceId;
            this.noResultsViewResourceId = noResultsViewResourceId;

            // Keys are prefixed with the concrete type name so different subclasses store separate
            // values.
            var baseKey = GetType().Name + ":InfiniteRecyclerViewFragment";
            cachedPageKey = baseKey + ".CachedPage";
            cachedIndexInSetKey = baseKey + ".CachedIndexInSet";
            cachedIndexOnPageKey = baseKey + ".CachedIndexOnPage";
            cachedListTopKey = baseKey + ".CachedListTop";
            cachedItemsLoadedKey = baseKey + ".CachedItemsLoaded";
        }


        protected AdvancedRecyclerView ListView { get; private set; }
        protected View NoResultsView { get; private set; }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            if (savedInstanceState != null)
            {
                LoadCachedPosition(savedInstanceState);
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            ListView = FindViewById<AdvancedRecyclerView>(listViewResourceId);

            if (noResultsViewResourceId != 0)
            {
                NoResultsView = FindViewById<View>(noResultsViewResourceId);
            }

            if (DataLoader == null)
            {
                throw new IllegalStateException("DataLoader null at OnCreateView");
            }

            DataLoader.DataStartedLoading += DataLoaderOnDataStartedLoading;
            DataLoader.DataFinishedLoading += DataLoaderOnDataFinishedLoading;
            // The scroll listener gets the subclass's banner index, or 0 when the subclass gives
            // none.
            ListView.AddOnScrollListener(new AdvancedRecyclerView.AdvancedOnScrollListener(PremiumBannerIndex ?? 0));
            ListView.PropertyChanged += ListViewOnPropertyChanged;

            // If a load is already running, its start event is replayed so the adapter shows the
            // right indicator.
            if (DataLoader.Loading)
            {
                DataLoaderOnDataStartedLoading(DataLoader, new DataLoadEventArgs(DataLoader.IsLoadingDataToPrepend));
            }

            // If a key is absent, the field keeps its current value, so repeated reads of the same
            // bundle agree.
            if (savedInstanceState != null)
            {
                LoadCachedPosition(savedInstanceState);
            }

            return RootView;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();

            if (DataLoader == null)
            {
                throw new IllegalStateException("DataLoader null at OnPause");
            }

            DataLoader.DataStartedLoading -= DataLoaderOnDataStartedLoading;
            DataLoader.DataFinishedLoading -= DataLoaderOnDataFinishedLoading;
            ListView.PropertyChanged -= ListViewOnPropertyChanged;
            
            // A null view or adapter gives a null count, which is treated as 0 and skips caching.
            var itemCount = ListView?.GetAdapter()?.ItemCount;
            
            if ((itemCount ?? 0) != 0)
            {
                CachePosition();
            }
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            if (savedInstanceState != null)
            {
                LoadCachedPosition(savedInstanceState);
            }
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            var itemCount = ListView?.GetAdapter()?.ItemCount;
            
            // With no items, nothing is saved, and a later restore keeps the prior or default
            // values.
            if ((itemCount ?? 0) == 0)
            {
                return;
            }

            CachePosition();

            outState.PutInt(cachedPageKey, CachedPage);
            outState.PutInt(cachedIndexInSetKey, cachedIndexInSet);
            outState.PutInt(cachedIndexOnPageKey, cachedIndexOnPage);
            outState.PutInt(cachedListTopKey, cachedListTop);
            outState.PutInt(cachedItemsLoadedKey, cachedItemsLoaded);
        }

        /// <summary>
        /// This puts the edge trackers back to their initial values for a fresh list.
        /// </summary>
        protected void ResetScroll()
        {
            previousBottomItemIndex = -1;
            previousTopItemIndex = 0;
        }

        protected abstract void LoadPreviousPage();
        protected abstract void LoadNextPage();
        protected abstract void UpdateList();

        /// <summary>
        /// If the adapter is not an IInfiniteAdapter, nothing changes. At most one flag is set:
        /// (true, true) sets prepend, (true, false) sets append, and loading false clears both.
        /// </summary>
        protected void UpdateLoading(bool loading, bool top)
        {
            var infiniteAdapter = ListView.GetAdapter() as IInfiniteAdapter;
            
            if (infiniteAdapter == null)
            {
                return;
            }
            
            infiniteAdapter.LoadingPrepend = loading && top;
            infiniteAdapter.LoadingAppend = loading && !top;
        }
        
        /// <summary>
        /// Loads are triggered only when a visibility property turns true, not when it turns false.
        /// </summary>
        private void ListViewOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(ListView.TopItemVisible):
                    if (ListView.TopItemVisible)
                    {
                        LoadPreviousPage();
                    }
                    break;
                case nameof(ListView.BottomItemVisible):
                    if (ListView.BottomItemVisible)
                    {
                        LoadNextPage();
                    }
                    break;
            }
        }

        private void DataLoaderOnDataStartedLoading(object sender, DataLoadEventArgs args)
        {
            Activity?.RunOnUiThread(() =>
            {
                // If the fragment is detached, Activity is null and the update is skipped.
                UpdateLoading(true, args.IsPrepend);

                if (NoResultsView == null)
                {
                    return;
                }

                NoResultsView.Visibility = ViewStates.Gone;
                ListView.Visibility = ViewStates.Visible;
            });
        }

        private void DataLoaderOnDataFinishedLoading(object sender, DataLoadEventArgs args)
        {
            Activity?.RunOnUiThread(() =>
            {
                // This reads the fragment's loader rather than the event sender, and skips the
                // update if it is gone.
                if (DataLoader == null)
                {
                    return;
                }
                
                // An empty loader hides the list behind the no-results view, but only when that
                // view exists.
                if (DataLoader.ItemCount == 0 && NoResultsView != null)
                {
                    ListView.Visibility = ViewStates.Gone;
                    NoResultsView.Visibility = ViewStates.Visible;
                }

                UpdateList();
                UpdateLoading(false, false);

                if (args.IsPrepend)
                {
                    // After a prepend, the view scrolls back to the first position.
                    ListView.GetLayoutManager().ScrollToPosition(0);
                }
            });
        }

        private void LoadCachedPosition(BaseBundle bundle)
        {
            // Each read falls back to the current field value when its key is missing.
            CachedPage = bundle.GetInt(cachedPageKey, CachedPage);
            cachedIndexInSet = bundle.GetInt(cachedIndexInSetKey, cachedIndexInSet);
            cachedIndexOnPage = bundle.GetInt(cachedIndexOnPageKey, cachedIndexOnPage);
            cachedListTop = bundle.GetInt(cachedListTopKey, cachedListTop);
            cachedItemsLoaded = bundle.GetInt(cachedItemsLoadedKey, cachedItemsLoaded);
        }

        /// <summary>
        /// Only the offset and count are refreshed here. The page and index fields keep whatever
        /// the bundle or defaults gave them.
        /// </summary>
        private void CachePosition()
        {
            // This is the first child's top minus the top padding, in pixels, or 0 when no child
            // is laid out.
            cachedListTop = (ListView.GetChildAt(0)?.Top - ListView.PaddingTop) ?? 0;
            cachedItemsLoaded = DataLoader.ItemCount;
        }
    }
}
