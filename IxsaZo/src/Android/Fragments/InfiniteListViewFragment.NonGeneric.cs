/*
 * Base fragment for a ListView that loads pages from an IDataLoader as the user scrolls to either
 * end. Subclasses supply the loader, the first visible item, page loading and list refresh. This
 * class listens to the loader's DataLoading and DataLoaded events to toggle header or footer
 * progress rows and the optional no-results view. The scroll position is cached when the view is
 * destroyed or state is saved. It is read back from the bundle in OnCreate, OnCreateView and
 * OnActivityCreated, and applied by RestoreScrollPosition.
 */
using IxsaZo.Support;

using Android.Widget;
using Android.OS;
using Android.Views;

using System.Linq.Expressions;
using IxsaZo.Android.Activities;
using IxsaZo.Android.Support;

using static Android.Widget.AbsListView;
using static Android.Widget.AdapterView;

using IxsaZo.Api;
using View = Android.Views.View;

namespace IxsaZo.Android.Fragments
{
	/// <summary>
	/// Base class for infinite list view fragments
	/// </summary>
	public abstract class InfiniteListViewFragment : ContentFragment
	{
		readonly int listViewResourceId;
		readonly int noResultsViewResourceId;
		readonly string cachedPageKey;
		readonly string cachedIndexInSetKey;
		readonly string cachedIndexOnPageKey;
		readonly string cachedListTopKey;
		readonly string cachedItemsLoadedKey;

		// Header/footer progress layouts
		LinearLayout headerProgressLinearLayout;
		LinearLayout footerProgressLinearLayout;

		/// <summary>
		/// Last first-visible index seen while scrolling; a value of 0 following a positive one
		/// means the top was reached.
		/// </summary>
		int previousTopItemIndex;
		/// <summary>
		/// Item count at which the next page was last requested from the bottom; -1 means no
		/// request yet.
		/// </summary>
		int previousBottomItemIndex = -1;

		// We cache these scroll position values to restore scroll position later
		int cachedIndexInSet;
		int cachedIndexOnPage;
		int cachedListTop;

		// Keeping track of loaded page and number of items to restore scroll position
		int cachedItemsLoaded;

		/// <summary>
		/// Page of the first visible item at the last cache, starting at 1.
		/// </summary>
		protected int CachedPage { get; private set; } = 1;

		protected abstract IDataLoader DataLoader { get; }
		protected abstract IxsaZoAPI.IPaginateAble FirstVisibleItem { get; }

		protected InfiniteListViewFragment(int layoutResourceId, string key,
			int listViewResourceId, int noResultsViewResourceId = 0) : base(layoutResourceId, key)
		{
			this.listViewResourceId = listViewResourceId;
			this.noResultsViewResourceId = noResultsViewResourceId;

			// Keys carry the concrete type name so different subclasses do not overwrite each
			// other's values in a bundle; a subclass named X gets
			// "X:InfiniteListViewFragment.CachedPage".
			cachedPageKey = $"{GetType ().Name}:{nameof (InfiniteListViewFragment)}.{nameof (CachedPage)}";
			cachedIndexInSetKey = $"{GetType ().Name}:{nameof (InfiniteListViewFragment)}.CachedIndexInSet";
			cachedIndexOnPageKey = $"{GetType ().Name}:{nameof (InfiniteListViewFragment)}.CachedIndexOnPage";
			cachedListTopKey = $"{GetType ().Name}:{nameof (InfiniteListViewFragment)}.CachedListTop";
			cachedItemsLoadedKey = $"{GetType ().Name}:{nameof (InfiniteListViewFragment)}.CachedItemsLoaded";
		}

		protected ListView ListView { get; private set; }
		protected View NoResultsView { get; private set; }

		public override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);

			if (savedInstanceState != null) {
				LoadCachedPosition (savedInstanceState);
			}
		}

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView (inflater, container, savedInstanceState);

			ListView = FindViewById<ListView> (listViewResourceId);
			if (noResultsViewResourceId != 0) {
				NoResultsView = FindViewById<View> (noResultsViewResourceId);
			}

			// Add header without message and empty view so we can remove it later and revert to empty message
			View headerView = inflater.Inflate (Resource.Layout.ProgressContainer, null);
			headerProgressLinearLayout = headerView.FindViewById<LinearLayout> (Resource.Id.ProgressContainer_LinearLayout);

			View footerView = inflater.Inflate (Resource.Layout.ProgressContainer, null);
			footerProgressLinearLayout = footerView.FindViewById<LinearLayout> (Resource.Id.ProgressContainer_LinearLayout);

			ListView.AddHeaderView (headerView);
			ListView.RemoveHeaderView (headerProgressLinearLayout);
			// The footer stays in the list and is shown or hidden by UpdateLoading, which adds and
			// removes the header progress row instead.
			ListView.AddFooterView (footerView);
			
			if (DataLoader == null) {
				throw new Java.Lang.IllegalStateException ("DataLoader null at OnCreateView");
			}
			DataLoader.DataLoading += DataLoaderOnDataLoading;
			DataLoader.DataLoaded += DataLoaderOnDataLoaded;
			
			ListView.Scroll += ListViewOnScroll;

			// If the loader was already busy before these handlers were attached, the progress row
			// is shown now instead of waiting for the next DataLoading.
			if (DataLoader.Loading) {
				DataLoaderOnDataLoading (DataLoader, new DataLoadEventArgs (DataLoader.LoadingPrepend));
			}

			if (savedInstanceState != null) {
				LoadCachedPosition (savedInstanceState);
			}
			return RootView;
		}

		public override void OnDestroyView ()
		{
			base.OnDestroyView ();

			// Scroll tracking is reset for the next view, and the position is cached only if the
			// list has items.
			previousTopItemIndex = 0;
			previousBottomItemIndex = 0;
			if (DataLoader == null) {
				throw new Java.Lang.IllegalStateException ("DataLoader null at OnPause");
			}
			DataLoader.DataLoading -= DataLoaderOnDataLoading;
			DataLoader.DataLoaded -= DataLoaderOnDataLoaded;

			ListView.Scroll -= ListViewOnScroll;

			if (ListView?.Adapter?.IsEmpty == false) {
				CachePosition ();
			}
		}

		public override void OnActivityCreated (Bundle savedInstanceState)
		{
			base.OnActivityCreated (savedInstanceState);

			if (savedInstanceState != null) {
				LoadCachedPosition (savedInstanceState);
			}
		}

		public override void OnSaveInstanceState (Bundle outState)
		{
			base.OnSaveInstanceState (outState);

			// Nothing is saved when the list, its adapter or its data is missing or empty, so the
			// keys are absent and LoadCachedPosition keeps the current values.
			if (ListView?.Adapter?.IsEmpty != false) {
				return;
			}

			CachePosition ();

			outState.PutInt (cachedPageKey, CachedPage);
			outState.PutInt (cachedIndexInSetKey, cachedIndexInSet);
			outState.PutInt (cachedIndexOnPageKey, cachedIndexOnPage);
			outState.PutInt (cachedListTopKey, cachedListTop);
			outState.PutInt (cachedItemsLoadedKey, cachedItemsLoaded);
		}

		protected void RestoreScrollPosition ()
		{
			if (DataLoader == null) {
				throw new Java.Lang.IllegalStateException ("DataLoader is null in RestoreScrollPosition");
			}
			// Restore scroll position (respecting new channels loaded)
			int idx = cachedItemsLoaded != DataLoader.ItemCount ? cachedIndexOnPage : cachedIndexInSet;
			ListView.SetSelectionFromTop (idx, cachedListTop);
		}
		
		protected void ResetScroll ()
		{
			// -1 lets the next time the bottom is reached request a page.
			previousBottomItemIndex = -1;
			previousTopItemIndex = 0;
		}

		protected abstract void LoadPreviousPage();
		protected abstract void LoadNextPage();
		protected abstract void UpdateList ();

		/// <summary>
		/// Stopping hides both progress rows and removes the header row; starting at the top adds
		/// the header row; otherwise the footer row is shown.
		/// </summary>
		protected void UpdateLoading (bool loading, bool top)
		{
			if (!loading) {
				footerProgressLinearLayout.Visibility = ViewStates.Gone;
				headerProgressLinearLayout.Visibility = ViewStates.Gone;

				ListView.RemoveHeaderView (headerProgressLinearLayout);
				
				return;
			}
			if (top) {
				headerProgressLinearLayout.Visibility = ViewStates.Visible;

				ListView.AddHeaderView (headerProgressLinearLayout);
				return;
			}
			footerProgressLinearLayout.Visibility = ViewStates.Visible;
		}

		void DataLoaderOnDataLoading (object sender, DataLoadEventArgs args)
		{
			UpdateLoading (true, args.IsPrepend);

			if (NoResultsView == null) {
				return;
			}
			NoResultsView.Visibility = ViewStates.Gone;
			ListView.Visibility = ViewStates.Visible;
		}

		void DataLoaderOnDataLoaded (object sender, DataLoadEventArgs args)
		{
			IDataLoader loader = (IDataLoader)sender;
			
			UpdateLoading (false, false);
			
			if (loader.ItemCount == 0 && NoResultsView != null) {
				ListView.Visibility = ViewStates.Gone;
				NoResultsView.Visibility = ViewStates.Visible;
			}
			
			UpdateList ();

			if (args.IsPrepend) {
				// If items need to be prepended, update the scroll position

				ListView.SetSelectionFromTop (
					ListView.FirstVisiblePosition + args.ItemCount - 1,
					ListView.ScrollY
				);
			}
		}

		void ListViewOnScroll (object sender, ScrollEventArgs args)
		{
			// Handle loading next/previous pages when we hit the top/bottom of the list
			if (args.FirstVisibleItem == 0 && previousTopItemIndex > 0) {
				LoadPreviousPage ();
			} else {
				previousTopItemIndex = args.FirstVisibleItem;
				
				// Example: first visible 10, 5 visible and 15 total gives 15, which loads the next
				// page once and records 15, so further events at the bottom wait for the total to
				// grow.
				int tmp = args.FirstVisibleItem + args.VisibleItemCount;

				if (tmp == args.TotalItemCount && tmp > previousBottomItemIndex) {
					LoadNextPage ();

					previousBottomItemIndex = tmp;
				}
			}
		}

		void LoadCachedPosition (BaseBundle bundle)
		{
			// Each key defaults to the current value, so a bundle missing a key leaves that field
			// unchanged.
			CachedPage = bundle.GetInt (cachedPageKey, CachedPage);
			cachedIndexInSet = bundle.GetInt (cachedIndexInSetKey, cachedIndexInSet);
			cachedIndexOnPage = bundle.GetInt (cachedIndexOnPageKey, cachedIndexOnPage);
			cachedListTop = bundle.GetInt (cachedListTopKey, cachedListTop);
			cachedItemsLoaded = bundle.GetInt (cachedItemsLoadedKey, cachedItemsLoaded);
		}

		void CachePosition ()
		{
			var firstVisibleItem = FirstVisibleItem;
			CachedPage = DataLoader.GetPageOf (firstVisibleItem);
			cachedIndexInSet = ListView.FirstVisiblePosition;
			cachedIndexOnPage = DataLoader.GetIndexOnPageOf (firstVisibleItem);
			// Pixel offset of the first child's top inside the padding; for example, top 30 with
			// padding 10 gives 20, and 0 when the list has no child.
			cachedListTop = ListView.GetChildAt (0)?.Top - ListView.PaddingTop ?? 0;
			cachedItemsLoaded = DataLoader.ItemCount;
		}
	}
}
