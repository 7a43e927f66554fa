/*
 * Shows the user's favorite channels, using the channel-list behaviour from ChannelsListFragment,
 * and adds an edit mode that swaps the normal list for a reorderable list with delete buttons. The
 * options menu item toggles edit mode. Starting it copies ChannelsList into the sortable adapter;
 * stopping it writes the adapter's items back to ViewModel.FavoriteChannels and rebuilds the
 * normal list. While editing, changes to FavoriteChannels are diffed into the edit list; otherwise
 * the normal list is rebuilt. Server refreshes are throttled to at most one per ten-second window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Android.App;
using Android.OS;
using Android.Support.V7.Util;
using Android.Support.V7.Widget;
using Android.Support.V7.Widget.Helper;
using Android.Views;
using Android.Widget;
using IxsaZo.Android.Adapters;
using IxsaZo.Android.Support;
using IxsaZo.Android.UI;
using static IxsaZo.Android.Support.ExtensionMethods;
using IxsaZo.Api;
using static IxsaZo.Api.IxsaZoAPI;
using IxsaZo.Logging;
using IxsaZo.Playback;
using static IxsaZo.Support.FlurryHelper;


namespace IxsaZo.Android.Fragments
{
    public class FavoritesListFragment : ChannelsListFragment
    {
        /// <summary>
        /// Seconds, compared against Unix-epoch seconds in RefreshFavorites.
        /// </summary>
        private const int MinSecondsBetweenFavoritesRefresh = 10;

        private const string FavoritesFragmentKey = "favorites";

        private SortableChannelListAdapter favoritesSortableListAdapter;

        private TextView accessibilityTextView;

        private IMenu actionBarMenu;

        private IMenuItem editFavoritesMenuItem;

        /// <summary>
        /// Unix-epoch seconds of the last refresh; it starts at 0, so the first RefreshFavorites
        /// call always refreshes.
        /// </summary>
        private double lastFavoritesRefresh;

        /// <summary>
        /// True between StartFavoritesEditing and StopFavoritesEditing; while set, context menus
        /// are suppressed and InitFavoritesLayout does nothing.
        /// </summary>
        private bool editingFavorites;

        private RecyclerView manageFavoritesRecyclerView;

        private ItemTouchHelper sortableHelper;

        protected override TuneInOrigins TuneInOrigin => TuneInOrigins.Favorites;

        private readonly Logger logger = LogManager.GetLogger(nameof(FavoritesListFragment));

        public FavoritesListFragment() : base(Resource.Layout.FavoritesLayout, FavoritesFragmentKey, AudioPlayer.ChannelListContext.Favorites)
        {
        }

        #region Fragment lifecycle
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            HasOptionsMenu = true;

            // Runs after base.OnCreate so the view model is available.
            ChannelsList = ViewModel.FavoriteChannels;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            // The empty view is shown by InitFavoritesLayout when the favorites list has no
            // entries.
            ChannelsListView.EmptyView = FindViewById<RelativeLayout>(Resource.Id.empty_list_containder);
            accessibilityTextView = FindViewById<TextView>(Resource.Id.textview_accessibility);

            manageFavoritesRecyclerView = FindViewById<RecyclerView>(Resource.Id.manage_favorites_list);
            manageFavoritesRecyclerView.SetLayoutManager(new LinearLayoutManager(Activity));

            // The touch helper handles the reordering; drags are started by
            // FavoriteOnViewDragStarted through StartDrag, not by a long press.
            var callback = new SortableTouchHelperCallback();
            sortableHelper = new ItemTouchHelper(callback);
            sortableHelper.AttachToRecyclerView(manageFavoritesRecyclerView);

            // Starts empty and is filled only when editing starts.
            favoritesSortableListAdapter = new SortableChannelListAdapter(this, new List<Channel>(), Resource.Layout.FavoriteItemLayout,
                indicateFavorites: false, respondToClick: false);
            callback.OnDraggingFinished += FavoriteOnItemDropped;
            favoritesSortableListAdapter.ChannelDeleteClicked += FavoriteOnItemRemoved;
            favoritesSortableListAdapter.ChannelDragStarted += FavoriteOnViewDragStarted;
            manageFavoritesRecyclerView.SetAdapter(favoritesSortableListAdapter);

            return RootView;
        }

        public override void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo)
        {
            // No context menu is shown on channels while the edit list is active.
            if (editingFavorites)
            {
                return;
            }

            base.OnCreateContextMenu(menu, v, menuInfo);
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            actionBarMenu = menu;
            inflater.Inflate(Resource.Menu.favorite_actions, actionBarMenu);

            editFavoritesMenuItem = actionBarMenu.FindItem(Resource.Id.edit_favorites_menu_item);
            // Visibility is set as soon as the item exists, because earlier updates found it null
            // and were skipped.
            UpdateEditFavoritesVisibility();

            base.OnCreateOptionsMenu(menu, inflater);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            base.OnOptionsItemSelected(item);

            // Only the edit item is handled here; any other item returns false.
            if (item != editFavoritesMenuItem)
            {
                return false;
            }

            if (editingFavorites)
            {
                StopFavoritesEditing();
            }
            else
            {
                StartFavoritesEditing();
                accessibilityTextView.AnnounceForAccessibility(GetString(Resource.String.dragging_channel));
            }

            return true;
        }

        public override void OnStart()
        {
            base.OnStart();
            accessibilityTextView.AnnounceForAccessibility(GetString(Resource.String.dragging_channel));
        }

        public override void OnStop()
        {
            base.OnStop();

            // Leaving the screen stops editing through UnselectFragmentPage, which also commits
            // any edits in progress.
            UnselectFragmentPage();
        }
        #endregion
        #region Overrides of ChannelsListFragment
        public override void UpdateChannelsList()
        {
            // Nothing is done before the application object is available.
            if (App == null)
            {
                return;
            }

            ChannelsList = ViewModel.FavoriteChannels;

            // The list reference is refreshed even when the page is not selected, but the layout
            // is rebuilt only for the selected page.
            if (!IsSelected)
            {
                return;
            }
            TopItemVisible(null, SavedIndex < 1);
            InitFavoritesLayout();
        }

        public override void UnselectFragmentPage()
        {
            base.UnselectFragmentPage();

            if (editingFavorites)
            {
                StopFavoritesEditing();
            }

            // The handle check avoids touching a menu item whose Java peer is no longer valid.
            if (editFavoritesMenuItem.IsHandleValid() && editFavoritesMenuItem.IsVisible)
            {
                editFavoritesMenuItem.SetVisible(false);
            }
        }

        protected override void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Property changes can arrive off the UI thread, so handling is posted to it and
            // skipped while the fragment is detached.
            Activity?.RunOnUiThread(() =>
            {
                var propertyName = args.PropertyName;
                if (propertyName == nameof(ViewModel.FavoriteChannels))
                {
                    // While editing, the edit list is updated in place so the user's screen is not
                    // replaced by the normal list.
                    if (editingFavorites)
                    {
                        UpdateEditingChannelList();
                    }
                    else
                    {
                        UpdateChannelsList();

                        // When a channel is added to favorites or remove during the app navigation need to show/hide the edit icon
                        UpdateEditFavoritesVisibility();
                    }
                }
            });
        }
        #endregion

        private void UpdateEditingChannelList()
        {
            var newList = new List<Channel>();
            // Snapshot of the rows currently shown, taken before Items is replaced, so the diff
            // compares old with new.
            newList.AddRange(favoritesSortableListAdapter.Items);

            var latestList = ViewModel.FavoriteChannels == null ?
                new List<Channel>() : new List<Channel>(ViewModel.FavoriteChannels);
            var diffResult = DiffUtil.CalculateDiff(new ChannelListDiffCallback(newList, latestList));

            // Items is swapped before the diff is dispatched, so the adapter binds the new list
            // when it handles the notifications.
            favoritesSortableListAdapter.Items = latestList;

            diffResult.DispatchUpdatesTo(favoritesSortableListAdapter);
        }

        /// <summary>
        /// Does nothing while editing. A null list only updates the menu item; an empty list hides
        /// the list, header, progress bar and banner and shows the empty view; a non-empty list
        /// shows the list and header.
        /// </summary>
        private void InitFavoritesLayout()
        {
            if (editingFavorites)
            {
               return;
            }

            RefreshFavorites();
            if (ChannelsList == null)
            {
                UpdateEditFavoritesVisibility();
                return;
            }

            PopulateList(ChannelsList, ViewModel.CurrentPlayingChannel);
            if (ChannelsList.Count == 0)
            {
                LoadingProgressBar.Visibility = ViewStates.Gone;
                ChannelsListView.Visibility = ViewStates.Gone;
                ChannelsListAdapter.HeaderView.Visibility = ViewStates.Gone;
                ChannelsListView.EmptyView.Visibility = ViewStates.Visible;
                ContractedPremiumBannerLabel.Visibility = ViewStates.Gone;
            }
            else
            {
                UpdateEditFavoritesVisibility();
                ChannelsListView.Visibility = ViewStates.Visible;
                ChannelsListAdapter.HeaderView.Visibility = ViewStates.Visible;
            }
        }

        private void RefreshFavorites()
        {
            var now = DateTimeOffset.UtcNow.Subtract(UnixEpoch).TotalSeconds;
            // Example: a last refresh at 1000 s and now 1008 gives 8, which is not over 10, so no
            // refresh happens; at 1011 the difference is 11, so it refreshes and records 1011.
            if (now - lastFavoritesRefresh > MinSecondsBetweenFavoritesRefresh)
            {
                ViewModel.RefreshFavorites();
                lastFavoritesRefresh = now;
            }
        }

        private void UpdateEditFavoritesVisibility()
        {
            // Shown only outside edit mode and when the normal list has entries; the
            // null-conditional covers the time before the options menu exists.
            var show = !editingFavorites && !ChannelsListAdapter.ListIsEmpty();
            editFavoritesMenuItem?.SetVisible(show);
        }

        private void StartFavoritesEditing()
        {
            editingFavorites = true;
            LoadingProgressBar.Visibility = ViewStates.Gone;
            ChannelsListView.Visibility = ViewStates.Gone;
            ChannelsListView.EmptyView.Visibility = ViewStates.Gone;
            ChannelsListAdapter.HeaderView.Visibility = ViewStates.Gone;
            ContractedPremiumBannerLabel.Visibility = ViewStates.Gone;
            editFavoritesMenuItem.SetIcon(Resource.Drawable.check);
            editFavoritesMenuItem.SetTitle(Resource.String.done);
            // Editing works on a copy, so the first reorder does not change ChannelsList directly.
            favoritesSortableListAdapter.Items = ChannelsList == null ?
                new List<Channel>() : new List<Channel>(ChannelsList);
            favoritesSortableListAdapter.NotifyDataSetChanged();
            manageFavoritesRecyclerView.Visibility = ViewStates.Visible;
        }

        private void StopFavoritesEditing()
        {
            editFavoritesMenuItem?.SetIcon(Resource.Drawable.pen_new);
            editFavoritesMenuItem?.SetTitle(Resource.String.edit);

            // The menu item is reset and the edit list hidden even when editing was not active, so
            // the screen is always left in normal mode.
            manageFavoritesRecyclerView.Visibility = ViewStates.Gone;
            if (!editingFavorites)
            {
                return;
            }

            // The flag is cleared before UpdateChannelsList, otherwise InitFavoritesLayout would
            // return early and not rebuild the list.
            editingFavorites = false;
            var adapter = (SortableChannelListAdapter)manageFavoritesRecyclerView.GetAdapter();
            // The edited order and any removals are committed to the view model only here.
            ViewModel.FavoriteChannels = adapter.Items;

            UpdateChannelsList();
        }

        private void FavoriteOnViewDragStarted(object sender, SortableChannelListAdapter.ViewDragEventArgs e)
        {
            View row = e.ViewHolder.ItemView;
            var dragHandle = row.FindViewById<ImageView>(Resource.Id.drag_handle);

            // The row and its handle are highlighted before the drag is handed to the touch
            // helper.
            row.SetBackgroundColor(Util.GetColor(Resource.Color.container_background, Activity));
            dragHandle.SetImageResource(Resource.Drawable.ic_reorder_highlight);

            sortableHelper.StartDrag(e.ViewHolder);
        }

        private void FavoriteOnItemDropped()
        {
            // After a drop, ChannelsList refers to the adapter's reordered list.
            ChannelsList = favoritesSortableListAdapter.Items;
        }

        private void FavoriteOnItemRemoved(object sender, SortableChannelListAdapter.ItemRemoveEventArgs e)
        {
            logger.Debug($"Remove item index: {e.Index}");

            var adapter = (SortableChannelListAdapter)manageFavoritesRecyclerView.GetAdapter();
            // The index comes from the row that raised the event and is resolved against the
            // adapter's current items.
            var channel = adapter.Items[e.Index];

            adapter.Items.Remove(channel);
            
            // Refreshes every row, so the positions of the rows after the removed one are rebound
            // too.
            adapter.NotifyDataSetChanged();

            ChannelsList = adapter.Items;
        }
    }
}
