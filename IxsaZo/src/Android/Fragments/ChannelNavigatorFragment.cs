/*
 * Shows channels under three tabs placed in the host toolbar: favorites, all channels and styles.
 * Selecting a tab calls SetMode, which uses UnsetMode to tear down the previous mode's views
 * before building the new one. ViewModel property changes rebuild a mode's layout only when that
 * mode is active and its data is non-null. In favorites editing, a sortable list works on a copy
 * of the favorites, and each drop, each removal and the end of editing write that copy back to
 * ViewModel.FavoriteChannels. The last mode and the style list's scroll position are captured in
 * OnPause, saved to and read back from the instance-state bundle, and reapplied in OnResume.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using IxsaZo.Android.Adapters;
using IxsaZo.Android.Views;
using static IxsaZo.Api.IxsaZoAPI;
using IxsaZo.Logging;
using IxsaZo.Playback;
using IxsaZo.ViewModels;
using Calligraphy;
using Java.Lang;

namespace IxsaZo.Android.Fragments {
    public class ChannelNavigatorFragment : ChannelListFragment {
        // These constants are for the TabLayout's options: "Favorites", "All Channels" and "Styles"
        private const string ModeFavorites = "Mode.Favorites";
        private const string ModeAllChannels = "Mode.AllChannels";
        private const string ModeStyles = "Mode.Styles";
        /// <summary>
        /// RefreshFavorites skips a refresh when no more than this many seconds have passed since
        /// the last one; the comparison is &lt;=, so a gap of exactly 10 seconds is also skipped.
        /// </summary>
        private const int MinSecondsBetweenFavoritesRefresh = 10;

        // the key with which to save/restore cached state
        const string CachedModeKey = "ChannelNavigatorFragment.CachedMode";
        const string CachedStyleListIndexKey = "ChannelNavigatorFragment.CachedStyleListIndex";
        const string CachedStyleListTopKey = "ChannelNavigatorFragment.CachedStyleListTop";

        readonly Logger logger = LogManager.GetLogger("ChannelNavigatorFragment");

        // These remember what the user had selected last time
        private string cachedMode;
        /// <summary>
        /// Index of the first visible style row, captured in OnPause. If both this and
        /// cachedStyleListTop are zero, OnResume skips restoring the scroll position.
        /// </summary>
        private int cachedStyleListIndex;
        /// <summary>
        /// Pixel offset of the first visible style row's top, measured from the list's top padding.
        /// It can be negative when that row is partly scrolled off.
        /// </summary>
        private int cachedStyleListTop;

        /// <summary>
        /// Set whenever TabSelected fires. InitFavoritesLayout reads it to decide whether an empty
        /// favorites list may switch automatically to all channels.
        /// </summary>
        private bool hasSwitchedTabs;

        /// <summary>
        /// One of the three mode constants, or null. While it is null, UnsetMode has nothing to
        /// tear down.
        /// </summary>
        private string activeMode;

        /// <summary>
        /// Maps each mode constant to its tab. CreateTab fills it with Add, which throws on a
        /// duplicate key, so it has to be cleared (OnDestroyView does this) before tabs are created
        /// again.
        /// </summary>
        private readonly Dictionary<string, TabLayout.Tab> tabDictionary = new Dictionary<string, TabLayout.Tab>();

        // These are the different views that we swap between
        private RelativeLayout noFavoritesRelativeLayout;
        private ListView styleListView;

        /// <summary>
        /// A tab's Tag takes a Java object, so the mode string is wrapped here and read back in
        /// ChannelFiltersTabOnTabSelected.
        /// </summary>
        private class ModeWrapper : Java.Lang.Object {
            public string Mode { get; set; }
        }

        /// <summary>
        /// Binds ChannelFilter items to rows that show the style name and its channel count, and
        /// turns row taps into the StyleClicked event.
        /// </summary>
        private class StyleListAdapter : ArrayAdapter<ChannelFilter> {
            private readonly ChannelNavigatorFragment context;
            private readonly List<ChannelFilter> items;

            /// <summary>
            /// Uses the fragment's Activity as the inflation context and keeps the items list for
            /// GetView to index by position.
            /// </summary>
            public StyleListAdapter(ChannelNavigatorFragment context, List<ChannelFilter> items)
                : base(context.Activity, Resource.Layout.manage_style_list_item, items) {
                this.context = context;
                this.items = items;
            }

            public class StyleClickEventArgs : EventArgs {
                public StyleClickEventArgs(ChannelFilter style) {
                    Style = style;
                }

                public ChannelFilter Style { get; }
            }

            /// <summary>
            /// Raised through StyleClickListener. The fragment subscribes to it on each new adapter
            /// in InitStylesLayout.
            /// </summary>
            public event EventHandler<StyleClickEventArgs> StyleClicked;

            /// <summary>
            /// Reuses convertView only when its Tag is a ViewHolder; otherwise it inflates a fresh
            /// row and attaches a holder. A style with 12 channels shows its name and "(12)".
            /// </summary>
            public override View GetView(int position, View convertView, ViewGroup parent) {
                ViewHolder holder = null;

                var view = convertView;
                var style = items[position];

                if (null != view) {
                    holder = view.Tag as ViewHolder;
                }

                if (holder == null) {
                    view = context.Activity.LayoutInflater.Inflate(Resource.Layout.manage_style_list_item, null);
                    holder = new ViewHolder {
                        StyleNameTextView = view.FindViewById<TextView>(Resource.Id.style_name),
                        StyleChannelCountTextView = view.FindViewById<TextView>(Resource.Id.style_channel_count)
                    };
                    view.Tag = holder;
                }

                holder.StyleNameTextView.Text = style.Name;
                holder.StyleChannelCountTextView.Text = "(" + style.Channels.Count + ")";
                // A new listener is set on every bind, so a recycled row reports the style at its
                // current position rather than the one it showed before.
                view.SetOnClickListener(new StyleClickListener(style, this));

                return view;
            }

            /// <summary>
            /// Private, but the nested StyleClickListener can still reach it and raise the event.
            /// </summary>
            private void OnStyleClicked(StyleClickEventArgs e) {
                StyleClicked?.Invoke(this, e);
            }

            /// <summary>
            /// Extends Java.Lang.Object so it can be stored in View.Tag.
            /// </summary>
            private class ViewHolder : Java.Lang.Object {
                public TextView StyleNameTextView { get; set; }

                public TextView StyleChannelCountTextView { get; set; }
            }

            /// <summary>
            /// Captures a single style and forwards taps on its row to the adapter's StyleClicked
            /// event.
            /// </summary>
            private class StyleClickListener : Java.Lang.Object, View.IOnClickListener {
                private readonly ChannelFilter style;
                private readonly StyleListAdapter adapter;

                public StyleClickListener(ChannelFilter style, StyleListAdapter adapter) {
                    this.style = style;
                    this.adapter = adapter;
                }

                public void OnClick(View v) {
                    adapter.OnStyleClicked(new StyleClickEventArgs(style));
                }
            }
        }

        /// <summary>
        /// Set in OnCreateOptionsMenu. The null-conditional calls elsewhere on the menu item cover
        /// the time before the menu has been built.
        /// </summary>
        private global::Android.Views.IMenu actionBarMenu;
        private IMenuItem editFavoritesMenuItem;

        /// <summary>
        /// Inflated from its own layout and handed to MainActivity's toolbar rather than living in
        /// RootView. It is removed again in OnDestroyView.
        /// </summary>
        private TabLayout channelFiltersTab;

        /// <summary>
        /// Working copy of the favorites while editing. The drop and remove handlers change it and
        /// push it back to ViewModel.
        /// </summary>
        private List<Channel> favorites;
        /// <summary>
        /// Built over the same favorites list as the sortable adapter. The drop handler notifies it
        /// of moves.
        /// </summary>
        private ChannelListAdapter favoritesListAdapter;
        private SortableListView manageFavoritesListView;
        /// <summary>
        /// The adapter attached to manageFavoritesListView while editing. StopFavoritesEditing sets
        /// it back to null.
        /// </summary>
        private SortableChannelListAdapter favoritesSortableListAdapter;

        /// <summary>
        /// Unix time in seconds of the last ViewModel.RefreshFavorites call. It starts at 0, so the
        /// first RefreshFavorites call always goes through.
        /// </summary>
        private double lastFavoritesRefresh;
        private TextView accessibilityTextView;

        private bool editingFavorites;

        public ChannelNavigatorFragment() : base(Resource.Layout.channel_list_fragment, "channels", AudioPlayer.ChannelListContext.All, null) { }

        public override void OnCreate(Bundle savedInstanceState) {
            base.OnCreate(savedInstanceState);

            // Without this call the options menu, including the edit-favorites item, would not be
            // created.
            SetHasOptionsMenu(true);
            Title = Resources.GetString(Resource.String.channel_list_title);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) {
            base.OnCreateView(inflater, container, savedInstanceState);

            // Cleared so the first SetMode on this new view has no earlier mode to unset.
            activeMode = null;

            // Inflated with no parent and not attached; only the TabLayout is kept from that
            // layout.
            channelFiltersTab = inflater.Inflate(Resource.Layout.toolbar_selection_popup, null, false)
                .FindViewById<TabLayout>(Resource.Id.channel_filters_tab);
            // Tabs appear in the order they are added. CreateTab also registers each tab in
            // tabDictionary.
            channelFiltersTab.AddTab(CreateTab(ModeFavorites));
            channelFiltersTab.AddTab(CreateTab(ModeAllChannels));
            channelFiltersTab.AddTab(CreateTab(ModeStyles));

            noFavoritesRelativeLayout = FindViewById<RelativeLayout>(Resource.Id.no_favorites_layout);

            manageFavoritesListView = FindViewById<SortableListView>(Resource.Id.manage_favorites_listview);
            styleListView = FindViewById<ListView>(Resource.Id.style_list);

            accessibilityTextView = FindViewById<TextView>(Resource.Id.accessibility_text);

            // Both lists show the loading layout while they have no items.
            styleListView.EmptyView = LoadingRelativeLayout;
            ChannelListView.EmptyView = LoadingRelativeLayout;

            manageFavoritesListView.ViewDragStarting += FavoriteOnViewDragStarting;
            manageFavoritesListView.ViewDragStarted += FavoriteOnViewDragStarted;
            manageFavoritesListView.ItemDropped += FavoriteOnItemDropped;
            manageFavoritesListView.ItemRemoved += FavoriteOnItemRemoved;

            // Unsubscribed in OnDestroyView so a destroyed view no longer reacts to ViewModel
            // changes.
            ViewModel.PropertyChanged += ViewModelOnPropertyChanged;

            // a little bit hacky to pass and set title using a property, however the activity is live at this point so updating the toolbar title is easiest way
            MainActivity.ToolbarTitle = Title;
            // AddToToolbar returns the toolbar the tabs were placed in. The fixed tab width is
            // applied only when that toolbar is not the main Toolbar.
            var toolbar = MainActivity.AddToToolbar(channelFiltersTab, true);
            if (toolbar != MainActivity.Toolbar) {
                // a bit hacky to set a width for channelFiltersTab here, however MainActivity might possibly need LayoutParameters in future?
                channelFiltersTab.LayoutParameters.Width = Resources.GetDimensionPixelSize(Resource.Dimension.toolbar_selection_tab_width);
                // Assigning LayoutParameters back makes the view take up the changed width.
                channelFiltersTab.LayoutParameters = channelFiltersTab.LayoutParameters;
            }

            // Attached after the tabs are added, so the TabLayout's automatic selection of the
            // first tab does not run SetMode here; the first mode is set in OnResume.
            channelFiltersTab.TabSelected += ChannelFiltersTabOnTabSelected;
            channelFiltersTab.TabUnselected += ChannelFiltersTabOnTabUnselected;

            // With no saved state, the cached fields keep the values they already hold from an
            // earlier pause.
            if (savedInstanceState == null) {
                return RootView;
            }

            // Each read falls back to the field's current value, so a missing key leaves that
            // field unchanged.
            cachedMode = savedInstanceState.GetString(CachedModeKey, cachedMode);
            cachedStyleListIndex = savedInstanceState.GetInt(CachedStyleListIndexKey, cachedStyleListIndex);
            cachedStyleListTop = savedInstanceState.GetInt(CachedStyleListTopKey, cachedStyleListTop);

            return RootView;
        }

        /// <summary>
        /// Undoes what OnCreateView registered. Clearing the tabs and the dictionary lets the next
        /// OnCreateView add the same modes again.
        /// </summary>
        public override void OnDestroyView() {
            base.OnDestroyView();

            MainActivity.RemoveFromToolbar(channelFiltersTab);

            ViewModel.PropertyChanged -= ViewModelOnPropertyChanged;

            channelFiltersTab.TabSelected -= ChannelFiltersTabOnTabSelected;
            channelFiltersTab.TabUnselected -= ChannelFiltersTabOnTabUnselected;
            channelFiltersTab.RemoveAllTabs();
            tabDictionary.Clear();

            // Ending an unfinished edit writes the working favorites back to ViewModel before the
            // view goes away.
            if (editingFavorites) {
                StopFavoritesEditing();
            }
        }

        public override void OnResume() {
            try {
                RefreshFavorites();

                // Falls back to favorites when no mode was cached, and selects the matching tab.
                var newMode = cachedMode ?? ModeFavorites;
                SetMode(newMode, true);

                // Index 0 with offset 0 means the list is already at the top, so there is nothing
                // to restore.
                if (cachedStyleListIndex == 0 && cachedStyleListTop == 0) {
                    return;
                }

                // Only the style list's scroll position is restored; it applies only when the
                // restored mode is styles.
                if (newMode == ModeStyles) {
                    styleListView.SetSelectionFromTop(cachedStyleListIndex, cachedStyleListTop);
                }
            } finally {
                // Placed in finally so the base resume runs on the early return and if an
                // exception is thrown.
                base.OnResume();
            }
        }

        public override void OnPause() {
            base.OnPause();
            cachedMode = activeMode;
            // For example, if row 4 is first and its top is at -30 with no padding, the cached
            // values are 4 and -30. SetSelectionFromTop(4, -30) later puts row 4 back 30 pixels
            // above the top.
            cachedStyleListIndex = styleListView.FirstVisiblePosition;
            var v = styleListView.GetChildAt(0);
            // GetChildAt(0) is null when the list has no rows, and the offset then falls back to
            // 0.
            cachedStyleListTop = (v?.Top - styleListView.PaddingTop) ?? 0;
        }

        /// <summary>
        /// Reads the same keys as OnCreateView, with the same fallback to the current field values.
        /// </summary>
        public override void OnActivityCreated(Bundle savedInstanceState) {
            base.OnActivityCreated(savedInstanceState);
            if (savedInstanceState == null) {
                return;
            }
            cachedMode = savedInstanceState.GetString(CachedModeKey, cachedMode);
            cachedStyleListIndex = savedInstanceState.GetInt(CachedStyleListIndexKey, cachedStyleListIndex);
            cachedStyleListTop = savedInstanceState.GetInt(CachedStyleListTopKey, cachedStyleListTop);
        }

        /// <summary>
        /// Writes the values captured in OnPause, not live values read from the views.
        /// </summary>
        public override void OnSaveInstanceState(Bundle outState) {
            base.OnSaveInstanceState(outState);

            outState.PutString(CachedModeKey, cachedMode);
            outState.PutInt(CachedStyleListIndexKey, cachedStyleListIndex);
            outState.PutInt(CachedStyleListTopKey, cachedStyleListTop);
        }

        public override void OnCreateOptionsMenu(global::Android.Views.IMenu menu, MenuInflater inflater) {
            actionBarMenu = menu;

            inflater.Inflate(Resource.Menu.channel_list_menu, actionBarMenu);

            // The menu item is looked up after inflation so UpdateEditFavoritesVisibility and the
            // editing methods can change it.
            editFavoritesMenuItem = actionBarMenu.FindItem(Resource.Id.editFavoritesMenuItem);
            UpdateEditFavoritesVisibility();

            base.OnCreateOptionsMenu(menu, inflater);
        }

        public override bool OnOptionsItemSelected(IMenuItem item) {
            base.OnOptionsItemSelected(item);
            // Returns false for every item, including the edit item once the toggle has run.
            if (item != editFavoritesMenuItem) {
                return false;
            }

            // The same menu item toggles editing: it starts editing, or stops it and saves the
            // order.
            if (editingFavorites) {
                StopFavoritesEditing();
            } else {
                StartFavoritesEditing();
                accessibilityTextView.AnnounceForAccessibility(GetString(Resource.String.accessibility_channel_favorites_announce));
            }

            return false;
        }

        /// <summary>
        /// Rebuilds a mode's layout only when the changed property belongs to the active mode and
        /// is non-null. Changes for inactive modes are picked up when SetMode rebuilds that mode.
        /// </summary>
        protected override void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs e) {
            base.ViewModelOnPropertyChanged(sender, e);
            switch (e.PropertyName) {
                case "FavoriteChannels":
                    if (ViewModel.FavoriteChannels == null || activeMode != ModeFavorites) {
                        break;
                    }

                    // While editing, a new favorites value restarts editing with a fresh copy;
                    // otherwise the normal list is torn down and rebuilt.
                    if (editingFavorites) {
                        StartFavoritesEditing();
                    } else {
                        DestroyFavoritesLayout();
                        InitFavoritesLayout();
                    }

                    break;

                case "AllChannels":
                    if (ViewModel.AllChannels == null || activeMode != ModeAllChannels) {
                        break;
                    }

                    InitAllChannelsLayout();

                    break;

                case "ChannelFilters":
                    if (ViewModel.ChannelFilters == null || activeMode != ModeStyles) {
                        break;
                    }

                    InitStylesLayout();

                    break;
            }
        }

        /// <summary>
        /// Maps a mode to its tab label string resource. An unknown mode returns 0.
        /// </summary>
        private static int GetLabelResource(string listMode) {
            switch (listMode) {
                case ModeFavorites:
                    return Resource.String.channel_list_tab_favorites;
                case ModeAllChannels:
                    return Resource.String.channel_list_tab_all;
                case ModeStyles:
                    return Resource.String.channel_list_tab_styles;
                default:
                    return 0;
            }
        }

        private void UpdateEditFavoritesVisibility() {
            // The item is shown only in favorites mode when not editing.
            editFavoritesMenuItem?.SetVisible(activeMode == ModeFavorites && !editingFavorites);
        }

        /// <summary>
        /// Marks that a tab has been selected, switches layouts, and sets the tab text to full
        /// white. The unselect handler below dims it to 50 percent.
        /// </summary>
        private void ChannelFiltersTabOnTabSelected(object sender, TabLayout.TabSelectedEventArgs e) {
            hasSwitchedTabs = true;
            SetMode(((ModeWrapper)e.Tab.Tag).Mode);
            UpdateEditFavoritesVisibility();

            var tabText = e.Tab.CustomView.FindViewById<TextView>(Resource.Id.tabText);
            tabText.SetTextColor(Support.Util.GetColor(Resource.Color.ixsazo_white, (Activity)));
        }

        private void ChannelFiltersTabOnTabUnselected(object sender, TabLayout.TabUnselectedEventArgs e) {
            var tabText = e.Tab.CustomView.FindViewById<TextView>(Resource.Id.tabText);
            tabText.SetTextColor(Support.Util.GetColor(Resource.Color.ixsazo_white_50_percent, (Activity)));
        }

        /// <summary>
        /// Highlights the dragged row and its handle while a drag begins; ViewDragStarted then puts
        /// the normal colours back.
        /// </summary>
        private void FavoriteOnViewDragStarting(object sender, SortableListView.ViewDragEventArgs e) {
            var imgDragHandle = e.View.FindViewById<ImageView>(Resource.Id.imgFavoriteDragHandle);

            e.View.SetBackgroundColor(Support.Util.GetColor(Resource.Color.ixsazo_offblack, (Activity)));
            imgDragHandle.SetImageResource(Resource.Drawable.drag_handle_pressed);
        }

        private void FavoriteOnViewDragStarted(object sender, SortableListView.ViewDragEventArgs e) {
            var imgDragHandle = e.View.FindViewById<ImageView>(Resource.Id.imgFavoriteDragHandle);

            e.View.SetBackgroundColor(Support.Util.GetColor(Resource.Color.ixsazo_darkgrey, (Activity)));
            imgDragHandle.SetImageResource(Resource.Drawable.drag_handle_normal);
        }

        /// <summary>
        /// Moves the channel in the working copy and in the sortable adapter, then writes the list
        /// to ViewModel. For example, a drop from 0 to 2 turns [A,B,C,D] into [B,C,D] and then
        /// [B,C,A,D].
        /// </summary>
        private void FavoriteOnItemDropped(object sender, SortableListView.ItemDragEventArgs e) {
            var channel = favorites[e.FromIndex];
            logger.Info("Moving favorite \"{0}\" to position {1}", channel.Name, e.ToIndex);
            favorites.Remove(channel);
            favorites.Insert(e.ToIndex, channel);
            favoritesSortableListAdapter.Remove(channel);
            favoritesSortableListAdapter.Insert(channel, e.ToIndex);
            // The plain list adapter built alongside the sortable one is only told about the move.
            favoritesListAdapter.NotifyItemMoved(e.FromIndex, e.ToIndex);
            ViewModel.FavoriteChannels = favorites;
        }

        /// <summary>
        /// Removes the channel at the swiped index from both the adapter and the working copy, then
        /// pushes the shorter list to ViewModel.
        /// </summary>
        private void FavoriteOnItemRemoved(object sender, SortableListView.ItemRemoveEventArgs e) {
            var channel = favorites[e.Index];
            ((SortableChannelListAdapter)manageFavoritesListView.Adapter).Remove(channel);
            favorites.Remove(channel);
            ViewModel.FavoriteChannels = favorites;
        }

        private void StyleOnClicked(object sender, StyleListAdapter.StyleClickEventArgs e) {
            var style = e.Style;
            logger.Info("Style {0} tapped, navigating to StyleChannelListFragment.", style.Key);
            // Navigates to the route for the tapped style, built from its name and key.
            Support.Util.Go(Route.SpecificStyle(style.Name, style.Key));
        }

        /// <summary>
        /// Builds a tab with a custom label view, registers it under its mode, and tags it with a
        /// ModeWrapper so the selection handler can recover the mode.
        /// </summary>
        private TabLayout.Tab CreateTab(string listMode) {
            var tabContent = (ViewGroup)LayoutInflater.FromContext(Activity).Inflate(Resource.Layout.channel_filter_dropdown_item, null);
            var tabText = tabContent.FindViewById<TextView>(Resource.Id.tabText);
            tabText.SetText(Resources.GetString(GetLabelResource(listMode)), TextView.BufferType.Normal);

            var tab = channelFiltersTab.NewTab().SetCustomView(tabContent);
            tabDictionary.Add(listMode, tab);

            tab.SetTag(new ModeWrapper {
                Mode = listMode
            });

            return tab;
        }

        /// <summary>
        /// Always unsets the current mode first, so selecting the same mode again tears it down and
        /// rebuilds it. An unknown mode string leaves no layout built.
        /// </summary>
        private void SetMode(string newMode) {
            logger.Info("SetMode: [{0}]", newMode);
            UnsetMode(activeMode);
            activeMode = newMode;
            switch (newMode) {
                case ModeFavorites:
                    InitFavoritesLayout();
                    break;

                case ModeAllChannels:
                    InitAllChannelsLayout();
                    break;

                case ModeStyles:
                    InitStylesLayout();
                    break;
            }
        }

        /// <summary>
        /// When selectTab is set and the mode has a tab, it selects that tab and makes its text
        /// white before switching layouts.
        /// </summary>
        private void SetMode(string newMode, bool selectTab) {
            if (selectTab && tabDictionary.TryGetValue(newMode, out var tab)) {
                tab.Select();

                var tabText = tab.CustomView.FindViewById<TextView>(Resource.Id.tabText);
                tabText.SetTextColor(Support.Util.GetColor(Resource.Color.ixsazo_white, Activity));
            }

            SetMode(newMode);
        }

        /// <summary>
        /// Tears down only the given mode's views. A null or unknown mode does nothing.
        /// </summary>
        private void UnsetMode(string mode) {
            switch (mode) {
                case ModeFavorites:
                    DestroyFavoritesLayout();
                    break;

                case ModeAllChannels:
                    DestroyAllChannelsLayout();
                    break;

                case ModeStyles:
                    DestroyStylesLayout();
                    break;
            }
        }

        /// <summary>
        /// Hides both the no-favorites and loading placeholders; each Init method chooses which to
        /// show again.
        /// </summary>
        private void HideEmptyViews() {
            noFavoritesRelativeLayout.Visibility = ViewStates.Gone;
            LoadingRelativeLayout.Visibility = ViewStates.Gone;
        }

        private void RefreshFavorites() {
            // For example, with a last refresh at 1000 seconds, a call at 1008 gives 8, which is
            // within 10, so it returns. A call at 1011 refreshes and stores 1011.
            double timeNowSeconds = DateTimeOffset.UtcNow.Subtract(new DateTimeOffset(1970, 1, 1, 0, 0, 0, TimeSpan.Zero)).TotalSeconds;
            if (timeNowSeconds - lastFavoritesRefresh <= MinSecondsBetweenFavoritesRefresh) {
                return;
            }
            ViewModel.RefreshFavorites();
            lastFavoritesRefresh = timeNowSeconds;
        }

        /// <summary>
        /// The list id is set even while editing, but nothing else is built then. Null favorites
        /// mean the data is not loaded yet: the list stays visible with its loading empty view and
        /// the options menu is turned off.
        /// </summary>
        private void InitFavoritesLayout() {
            ChannelListView.Id = Resource.Id.channel_list_favorites;
            if (editingFavorites) {
                return;
            }

            RefreshFavorites();

            ChannelListView.Visibility = ViewStates.Visible;

            if (ViewModel.FavoriteChannels == null) {
                SetHasOptionsMenu(false);
                return;
            }

            // With no favorites, the no-favorites layout becomes the empty view and the edit item
            // is hidden.
            if (ViewModel.FavoriteChannels.Count == 0) {
                LoadingRelativeLayout.Visibility = ViewStates.Gone;
                ChannelListView.Visibility = ViewStates.Gone;
                noFavoritesRelativeLayout.Visibility = ViewStates.Visible;
                ChannelListView.EmptyView = noFavoritesRelativeLayout;
                SetHasOptionsMenu(false);
                editFavoritesMenuItem?.SetVisible(false);
                if (hasSwitchedTabs) {
                    return;
                }
                logger.Info("No favorites and user hasn't touched tabs, switching to all channels");
                // Happens only before any tab has been selected. This SetMode unsets favorites and
                // selects the all-channels tab.
                SetMode(ModeAllChannels, true);
            } else {
                SetHasOptionsMenu(true);
                // The last argument differs from the all-channels call, which passes true.
                PopulateList(ViewModel.FavoriteChannels, PremiumHeader, false);

                ListContext = AudioPlayer.ChannelListContext.Favorites;
                accessibilityTextView.AnnounceForAccessibility(GetString(Resource.String.accessibility_channel_favorites_announce));
            }
        }

        /// <summary>
        /// When editing, StopFavoritesEditing first writes the favorites back and rebuilds the list
        /// through InitFavoritesLayout; the steps below then clear that list again.
        /// </summary>
        private void DestroyFavoritesLayout() {
            StopFavoritesEditing();
            ChannelListView.SetAdapter(null);
            manageFavoritesListView.Adapter = null;
            ChannelListView.EmptyView = LoadingRelativeLayout;
            ChannelListView.Visibility = ViewStates.Gone;
            HideEmptyViews();
            manageFavoritesListView.Visibility = ViewStates.Gone;

            SetHasOptionsMenu(false);
            editFavoritesMenuItem?.SetVisible(false);
        }

        /// <summary>
        /// With null or empty data, the list stays visible with the loading empty view until an
        /// AllChannels change rebuilds it.
        /// </summary>
        private void InitAllChannelsLayout() {
            ChannelListView.Id = Resource.Id.channel_list_all;
            ChannelListView.EmptyView = LoadingRelativeLayout;

            ChannelListView.Visibility = ViewStates.Visible;

            if (ViewModel.AllChannels == null || ViewModel.AllChannels.Count == 0) {
                return;
            }

            PopulateList(ViewModel.AllChannels, PremiumHeader, true);

            ListContext = AudioPlayer.ChannelListContext.All;
        }

        private void DestroyAllChannelsLayout() {
            ChannelListView.SetAdapter(null);
            ChannelListView.Visibility = ViewStates.Gone;
            HideEmptyViews();
        }

        /// <summary>
        /// Each build creates a new adapter and subscribes to its StyleClicked. DestroyStylesLayout
        /// drops the adapter by setting it to null.
        /// </summary>
        private void InitStylesLayout() {
            styleListView.Id = Resource.Id.channel_list_styles;

            styleListView.Visibility = ViewStates.Visible;

            if (ViewModel.ChannelFilters == null || ViewModel.ChannelFilters.Count == 0) {
                return;
            }

            styleListView.Adapter = new StyleListAdapter(this, ViewModel.ChannelFilters);

            ((StyleListAdapter)styleListView.Adapter).StyleClicked += StyleOnClicked;
        }

        private void DestroyStylesLayout() {
            styleListView.Adapter = null;
            styleListView.Visibility = ViewStates.Gone;

            HideEmptyViews();
        }

        /// <summary>
        /// Works only in favorites mode. Copying ViewModel's list means edits reach ViewModel only
        /// when the handlers or StopFavoritesEditing assign it back; a null list becomes an empty
        /// copy.
        /// </summary>
        private void StartFavoritesEditing() {
            if (activeMode != ModeFavorites) {
                logger.Info("Not in favorites mode, not starting favorites editing");
                return;
            }
            favorites = ViewModel.FavoriteChannels == null ? new List<Channel>() : new List<Channel>(ViewModel.FavoriteChannels);

            editingFavorites = true;

            editFavoritesMenuItem.SetIcon(Resource.Drawable.ic_check_grey600_36dp);
            editFavoritesMenuItem.SetTitle(Resource.String.channel_list_save_favorite_order);

            manageFavoritesListView.Visibility = ViewStates.Visible;

            // Both adapters are given the same favorites list instance.
            favoritesListAdapter = new ChannelListAdapter(this, favorites, PremiumHeader, Resource.Layout.favorite_channel_list_item, false, false);

            favoritesSortableListAdapter = new SortableChannelListAdapter(this, favorites, ViewModel, Resource.Layout.favorite_channel_list_item, false,
                false);

            manageFavoritesListView.Adapter = favoritesSortableListAdapter;
            ChannelListView.SetAdapter(null);
            HideEmptyViews();
            ChannelListView.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Always resets the edit item and hides the sortable list. The write-back and rebuild
        /// happen only when editing was active, which DestroyFavoritesLayout relies on when it
        /// calls this unconditionally.
        /// </summary>
        private void StopFavoritesEditing() {
            editFavoritesMenuItem?.SetIcon(Resource.Drawable.ic_mode_edit_grey600_36dp);
            editFavoritesMenuItem?.SetTitle(Resource.String.channel_list_edit_favorite_order);
            manageFavoritesListView.Visibility = ViewStates.Gone;

            if (manageFavoritesListView.Adapter != null) {
                // The chained assignment clears both the list's adapter and the field.
                manageFavoritesListView.Adapter = favoritesSortableListAdapter = null;
            }

            if (!editingFavorites) {
                return;
            }

            editingFavorites = false;
            ViewModel.FavoriteChannels = favorites;
            InitFavoritesLayout();
        }
    }
}
