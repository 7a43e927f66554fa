/*
 * A base fragment that shows T items in a ListView and asks its subclass for the previous or next
 * page when the user scrolls to either end. When the view is built it adds progress rows at the
 * top and bottom and subscribes to the loader's start and finish events and to the list's scroll
 * event. It unsubscribes in OnDestroyView. Loader events are posted to the UI thread, where they
 * switch the progress rows and swap the list for an optional no-results view. The scroll position
 * is cached when the view is torn down and when state is saved, and it is read back from the
 * bundle in OnCreate, OnCreateView and OnActivityCreated so a subclass can call
 * RestoreScrollPosition.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using IxsaZo.Support;
using Java.Lang;

namespace IxsaZo.Android.Fragments
{
    /// <summary>
    /// A subclass supplies the loader, the first visible item, the two page loads and the list
    /// refresh.
    /// </summary>
    public abstract class InfiniteListViewFragment<T> : ContentFragment where T : new()
    {
        private readonly int listViewResourceId;
        private readonly int noResultsViewResourceId;
        /// <summary>
        /// Every key is prefixed with the concrete type name, so different subclasses write to
        /// different bundle entries.
        /// </summary>
        private readonly string cachedPageKey;
        private readonly string cachedIndexInSetKey;
        private readonly string cachedIndexOnPageKey;
        private readonly string cachedListTopKey;
        private readonly string cachedItemsLoadedKey;
        private LinearLayout headerProgressLinearLayout;
        private LinearLayout footerProgressLinearLayout;
        /// <summary>
        /// These record the last scroll edges seen, so that reaching an end triggers one load
        /// rather than one on every scroll event.
        /// </summary>
        private int previousTopItemIndex;
        /// <summary>
        /// A value of -1 lets the first bottom hit fire even when the bottom index is 0.
        /// </summary>
        private int previousBottomItemIndex = -1;
        /// <summary>
        /// These cached fields are filled by CachePosition or from the bundle, and
        /// RestoreScrollPosition reads them.
        /// </summary>
        private int cachedIndexInSet;
        private int cachedIndexOnPage;
        private int cachedListTop;
        private int cachedItemsLoaded;

        /// <summary>
        /// This is the page of the first visible item at the last cache, and it is 1 until
        /// something is cached.
        /// </summary>
        protected int CachedPage { get; private set; } = 1;
        protected abstract IDataLoader<T> DataLoader { get; }

        protected InfiniteListViewFragment(int layoutResourceId, string key, int listViewResourceId, int noResultsViewResourceId = 0)
            : base(layoutResourceId, key)
        {
            this.listViewResourceId = listViewResourceId;
            this.noResultsViewResourceId = noResultsViewResourceId;

            cachedPageKey = GetType().Name + ":InfiniteListViewFragment.CachedPage";
            cachedIndexInSetKey = GetType().Name + ":InfiniteListViewFragment.CachedIndexInSet";
            cachedIndexOnPageKey = GetType().Name + ":InfiniteListViewFragment.CachedIndexOnPage";
            cachedListTopKey = GetType().Name + ":InfiniteListViewFragment.CachedListTop";
            cachedItemsLoadedKey = GetType().Name + ":InfiniteListViewFragment.CachedItemsLoaded";
        }

        protected ListView ListView { get; private set; }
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

            ListView = FindViewById<ListView>(listViewResourceId);

            if (noResultsViewResourceId != 0)
            {
                NoResultsView = FindViewById<View>(noResultsViewResourceId);
            }

            var header = inflater.Inflate(Resource.Layout.component_progress_center, null);
            headerProgressLinearLayout = header.FindViewById<LinearLayout>(Resource.Id.progressWrap);

            var footer = inflater.Inflate(Resource.Layout.component_progress_center, null);
            footerProgressLinearLayout = footer.FindViewById<LinearLayout>(Resource.Id.progressWrap);

            // Both progress rows come from the same layout. UpdateLoading later removes or adds
            // the header's progress wrapper and switches the footer's visibility.
            ListView.AddHeaderView(header);
            ListView.RemoveHeaderView(headerProgressLinearLayout);
            ListView.AddFooterView(footer);

            // The loader must exist by the time the view is built, because subscriptions and the
            // loading replay below depend on it.
            if (DataLoader == null)
            {
                throw new IllegalStateException("DataLoader null at OnCreateView");
            }

            DataLoader.DataStartedLoading += DataLoaderOnDataStartedLoading;
            DataLoader.DataFinishedLoading += DataLoaderOnDataFinishedLoading;
            ListView.Scroll += ListViewOnScroll;

            // If a load started before this view existed, its start event is replayed here so the
            // matching progress row shows.
            if (DataLoader.Loading)
            {
                DataLoaderOnDataStartedLoading(DataLoader, new DataLoadEventArgs(DataLoader.IsLoadingDataToPrepend));
            }

            // If a key is missing, the field keeps its current value, so reading the same bundle
            // again at several lifecycle points is harmless.
            if (savedInstanceState != null)
            {
                LoadCachedPosition(savedInstanceState);
            }

            return RootView;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();

            // The edge trackers are reset so a recreated view does not compare against indices
            // from the old one.
            previousTopItemIndex = 0;
            previousBottomItemIndex = 0;

            if (DataLoader == null)
            {
                throw new IllegalStateException("DataLoader null at OnPause");
            }

            DataLoader.DataStartedLoading -= DataLoaderOnDataStartedLoading;
            DataLoader.DataFinishedLoading -= DataLoaderOnDataFinishedLoading;
            ListView.Scroll -= ListViewOnScroll;

            // The position is cached only when a non-empty adapter exists. A null list or adapter
            // counts as empty.
            if (!(ListView?.Adapter?.IsEmpty ?? true))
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

            // With nothing listed, nothing is written, so a later restore keeps the earlier cached
            // or default values.
            if (ListView?.Adapter?.IsEmpty ?? true)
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

        protected abstract T FirstVisibleItem { get; }
        protected abstract void LoadPreviousPage();
        protected abstract void LoadNextPage();

        protected void RestoreScrollPosition()
        {
            if (DataLoader == null)
            {
                throw new IllegalStateException("DataLoader is null in RestoreScrollPosition");
            }

            // If the loaded item count differs from the count at caching time, the index within
            // the page is used; otherwise the absolute index is used. For example, if the position
            // was cached with 60 items loaded at absolute 45 and page index 5, and only 20 items
            // are now loaded, row 5 is selected. The pixel offset is reapplied either way.
            ListView.SetSelectionFromTop(cachedItemsLoaded != DataLoader.ItemCount ? cachedIndexOnPage : cachedIndexInSet, cachedListTop);
        }

        protected void ResetScroll()
        {
            previousBottomItemIndex = -1;
            previousTopItemIndex = 0;
        }

        protected abstract void UpdateList();

        /// <summary>
        /// When loading stops, both rows are hidden and the header wrapper is detached. A top load
        /// attaches and shows the header, and a bottom load shows only the footer.
        /// </summary>
        protected void UpdateLoading(bool loading, bool top)
        {
            if (!loading)
            {
                footerProgressLinearLayout.Visibility = ViewStates.Gone;
                headerProgressLinearLayout.Visibility = ViewStates.Gone;
                ListView.RemoveHeaderView(headerProgressLinearLayout);
            }
            else if (top)
            {
                headerProgressLinearLayout.Visibility = ViewStates.Visible;
                ListView.AddHeaderView(headerProgressLinearLayout);
            }
            else
            {
                footerProgressLinearLayout.Visibility = ViewStates.Visible;
            }
        }

        private void DataLoaderOnDataStartedLoading(object sender, DataLoadEventArgs args)
        {
            // Loader events may arrive off the UI thread. If the fragment is detached, Activity is
            // null and the update is skipped.
            Activity?.RunOnUiThread(() =>
            {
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
                // An empty result shows the no-results view instead of the list, but only if one
                // was configured.
                if (((IDataLoader<T>) sender).ItemCount == 0 && NoResultsView != null)
                {
                    ListView.Visibility = ViewStates.Gone;
                    NoResultsView.Visibility = ViewStates.Visible;
                }

                UpdateList();
                UpdateLoading(false, false);

                // After a prepend, the selection moves down by the inserted count so the same row
                // stays in view. For example, with first visible 1 and 20 items prepended, 1 + 20
                // - 1 selects 20.
                if (args.IsPrepend)
                {
                    ListView.SetSelectionFromTop(ListView.FirstVisiblePosition + args.ItemCount - 1, ListView.ScrollY);
                }
            });
        }

        private void ListViewOnScroll(object sender, AbsListView.ScrollEventArgs args)
        {
            // This fires when the list reaches index 0 after having been below it. A first event
            // at 0 does not fire, because the tracker starts at 0.
            if (args.FirstVisibleItem == 0 && previousTopItemIndex > 0)
            {
                LoadPreviousPage();
                return;
            }

            previousTopItemIndex = args.FirstVisibleItem;

            // This is one past the last visible row, and it equals TotalItemCount (header and
            // footer included) once the end is on screen.
            var bottomItemIndex = args.FirstVisibleItem + args.VisibleItemCount;

            // The next page is requested only when the end is visible and lies beyond the last
            // bottom that triggered a load. For example, with 22 rows, the first hit at 22 loads;
            // later events at 22 are ignored until the total grows and the new end is reached.
            if (bottomItemIndex != args.TotalItemCount || bottomItemIndex <= previousBottomItemIndex)
            {
                return;
            }

            LoadNextPage();
            previousBottomItemIndex = bottomItemIndex;
        }

        /// <summary>
        /// Each field falls back to its current value, so absent keys change nothing.
        /// </summary>
        private void LoadCachedPosition(BaseBundle bundle)
        {
            CachedPage = bundle.GetInt(cachedPageKey, CachedPage);
            cachedIndexInSet = bundle.GetInt(cachedIndexInSetKey, cachedIndexInSet);
            cachedIndexOnPage = bundle.GetInt(cachedIndexOnPageKey, cachedIndexOnPage);
            cachedListTop = bundle.GetInt(cachedListTopKey, cachedListTop);
            cachedItemsLoaded = bundle.GetInt(cachedItemsLoadedKey, cachedItemsLoaded);
        }

        /// <summary>
        /// If there is no first visible item, the previous cache is left unchanged.
        /// </summary>
        private void CachePosition()
        {
            var firstVisibleItem = FirstVisibleItem;

            if (firstVisibleItem == null)
            {
                return;
            }

            CachedPage = DataLoader.GetPageOf(firstVisibleItem);
            cachedIndexInSet = ListView.FirstVisiblePosition;
            cachedIndexOnPage = DataLoader.GetIndexOnPageOf(firstVisibleItem);
            // This is the first child's top relative to the list's top padding, in pixels. It is 0
            // when no child is laid out.
            cachedListTop = (ListView.GetChildAt(0)?.Top - ListView.PaddingTop) ?? 0;
            cachedItemsLoaded = DataLoader.ItemCount;
        }
    }
}
