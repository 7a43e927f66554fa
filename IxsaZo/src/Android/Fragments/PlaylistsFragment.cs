using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V4.Content.Res;
using Android.Support.V4.View;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using IxsaZo.Android.Adapters;
using IxsaZo.Android.Support;
using IxsaZo.Android.UI;
using IxsaZo.Android.Views;
using IxsaZo.Annotations;
using IxsaZo.Api;
using IxsaZo.Logging;
using IxsaZo.Support;
using static IxsaZo.Support.FlurryHelper;
using IxsaZo.ViewModels;
using Fragment = Android.Support.V4.App.Fragment;
using Playlist = IxsaZo.Api.IxsaZoAPI.Playlist;
using Android.Runtime;

using ComponentModel = System.ComponentModel;

namespace IxsaZo.Android.Fragments
{
    public sealed class PlaylistsFragment : ContentFragment
    {
        /// <summary>
        /// Logger
        /// </summary>
        private readonly Logger logger = LogManager.GetLogger(nameof(PlaylistsFragment));

        /// <summary>
        /// Cached value of selected PlaylistTab, stored in arguments
        /// </summary>
        private const string CachedTabKey = "PlaylistsFragment.CachedTab";

        /// <summary>
        /// Cached value of selected filter tag, stored in arguments
        /// </summary>
        private const string CachedTagKey = "PlaylistsFragment.CachedTag";

        /// <summary>
        /// Selected tab
        /// </summary>
        private PlaylistTab? selectedTab;

        /// <summary>
        /// Selected tag
        /// </summary>
        private string selectedTag;

        /// <summary>
        /// View Pager
        /// </summary>
        private ViewPager viewPager;

        /// <summary>
        /// Tab Layout
        /// </summary>
        private TabLayout tabLayout;

        /// <summary>
        /// Playlist Pager Adapter
        /// </summary>
        private PlaylistPagerAdapter playlistPagerAdapter;

        /// <summary>
        /// Tracks if we have loaded a cached view state
        /// </summary>
        private bool haveCachedTab;

        /// <summary>
        /// Initializes a new instance of the <see cref="PlaylistsFragment"/> class.
        /// </summary>
        public PlaylistsFragment()
            : base(Resource.Layout.f_Container, "playlists")
        {
            // Init arguments bundle if necessary
            if (Arguments == null)
            {
                Arguments = new Bundle();
            }

            // Make sure cached state values are available
            if (!Arguments.ContainsKey(CachedTabKey))
            {
                // 0 is stored so later reads of the key give the Popular tab, matching the value
                // set below.
                Arguments.PutInt(CachedTabKey, 0);
                selectedTab = PlaylistTab.Popular;
            }
            else
            {
                // A stored int that is not a defined tab value still casts without error, so it
                // must be kept in range where it is written.
                selectedTab = (PlaylistTab)Arguments.GetInt(CachedTabKey, 0);
            }
        }

        /// <summary>
        /// Opens on the given tab, filtered by the tag when one is given.
        /// </summary>
        public PlaylistsFragment(PlaylistTab tab, string tag = null, string key = "playlists")
            : base(Resource.Layout.f_Container, key)
        {
            Arguments = new Bundle();
            Arguments.PutInt(CachedTabKey, (int)tab);
            if (tag != null)
            {
                Arguments.PutString(CachedTagKey, tag);
            }
            selectedTab = tab;
        }

        public PlaylistsFragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>
        /// Called to do initial creation of the fragment.
        /// </summary>
        /// <param name="savedInstanceState">Saved instance state</param>
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Set the title
            Title = Resources.GetString(Resource.String.ToolbarTitle_Playlists);
        }

        /// <summary>
        /// Creates the view for this fragment.
        /// Subclasses should call this method first and then do additional stuff on the returned view.
        /// </summary>
        /// <param name="inflater">Layout inflater</param>
        /// <param name="container">Container</param>
        /// <param name="savedInstanceState">Saved instance state</param>
        /// <returns>Created view</returns>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // This sets up rootView, among other things
            base.OnCreateView(inflater, container, savedInstanceState);

            // Restore any cached state we can
            if (savedInstanceState != null || Arguments != null)
            {
                // Saved state takes priority over Arguments; the constructor always creates
                // Arguments, so this branch normally runs.
                var cachedStateBundle = savedInstanceState ?? Arguments;

                // Once OnPause has run, haveCachedTab is true and the in-memory tab from the pager
                // wins over the bundle, which may hold an older value.
                if (!haveCachedTab)
                {
                    haveCachedTab = cachedStateBundle.ContainsKey(CachedTabKey);
                    // A missing key falls back to 0, which is the Popular tab.
                    selectedTab = (PlaylistTab)cachedStateBundle.GetInt(CachedTabKey, 0);
                }

                // Restore saved filter tag only if present, expected to be cleared otherwise
                selectedTag = cachedStateBundle.ContainsKey(CachedTagKey)
                    ? cachedStateBundle.GetString(CachedTagKey)
                    : null;
            }

            // Setup adapter and event handler for tabs and page selection
            viewPager = FindViewById<ViewPager>(Resource.Id.playlist_pager);

            // Create pager and pre-select correct tab
            playlistPagerAdapter = new PlaylistPagerAdapter(Activity, ChildFragmentManager);
            
            if (selectedTab != null)
            {
                playlistPagerAdapter.PreselectedTab = selectedTab.Value;
            }

            playlistPagerAdapter.PreselectedTag = selectedTag;

            // Setup view pager
            viewPager.Adapter = playlistPagerAdapter;
            // Keeping every page alive means all tab fragments stay created, so switching tabs
            // never rebuilds their lists or loses their scroll position.
            viewPager.OffscreenPageLimit = playlistPagerAdapter.Count;

            // Setup TabLayout for ViewStates.Visible, getting the layout from another inflate so we can set
            // the view visibility prior to first display. We don't remove it and strip it from the parent if that
            // is a Toolbar so it initializes correctly first time.
            var tabLayoutContainer = inflater.Inflate(Resource.Layout.v_PlaylistsTabContainer, null, false);
            tabLayout = tabLayoutContainer.FindViewById<TabLayout>(Resource.Id.playlists_tabs);
            tabLayout.SetupWithViewPager(viewPager);

            // Add tabLayout to whatever is being used as the temporary toolbar title
            MainActivity.ToolbarTitle = Title;
            var toolbar = MainActivity.AddToToolbar(tabLayout, true);
            // AddToToolbar may return a temporary toolbar other than the main one; only then is
            // the tab width fixed to a dimension resource.
            if (toolbar != MainActivity.Toolbar)
            {
                tabLayout.LayoutParameters.Width = Resources.GetDimensionPixelSize(Resource.Dimension.main_page_tab_width);
                // Assigning LayoutParameters back to itself makes the view apply the changed
                // width; changing Width alone does not trigger a new layout.
                tabLayout.LayoutParameters = tabLayout.LayoutParameters;
            }

            // Event bindings for TabLayout
            tabLayout.TabSelected += TabLayoutOnTabSelected;
            tabLayout.TabUnselected += TabLayoutOnTabUnselected;

            // Flurry View Tab event
            if (selectedTab == null)
            {
                // Guarantees a value before the analytics call, which reads selectedTab.Value and
                // would throw on null.
                selectedTab = PlaylistTab.Popular;
            }
            LogTabViewedFlurryEvent(selectedTab.Value);

            return RootView;
        }

        /// <summary>
        /// Called when the destroy the view for this Fragment.
        /// </summary>
        public override void OnDestroyView()
        {
            // This will reset rootView, among other things
            base.OnDestroyView();

            MainActivity.RemoveFromToolbar(tabLayout);
        }

        /// <summary>
        /// Called when the Fragment is visible to the user.  This is generally
        /// tied to Activity.onResume of the containing Activity's lifecycle.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();

            // Show tab layout on resume
            tabLayout.Visibility = ViewStates.Visible;

            // Try to maintain the same selected tab we left with if possible
            // Setting the current item at this point because I kept getting off
            // the left side of the window for the initial page otherwise
            if (haveCachedTab)
            {
                // The cast assumes the enum values equal page positions: Popular 0, New 1,
                // Followed 2.
                viewPager.SetCurrentItem((int)selectedTab, true);
            }

            // Need this to avoid black flash while resuming
            tabLayout.Post(() =>
            {
                tabLayout.Visibility = ViewStates.Visible;
                viewPager.Visibility = ViewStates.Visible;
            });
        }

        /// <summary>
        /// Called when the Fragment is no longer interacting with the user.  This is
        /// generally tied to Activity.onPause of the containing Activity's lifecycle.
        /// </summary>
        public override void OnPause()
        {
            base.OnPause();

            // Cache state
            haveCachedTab = true;
            // The pager position is stored as a tab so the same page can be restored on resume and
            // written in OnSaveInstanceState.
            selectedTab = (PlaylistTab)viewPager.CurrentItem;

            tabLayout.Visibility = ViewStates.Gone;
            viewPager.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Called at the start of the visible lifetime.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();

            // GetTabAt returns null if the index is outside the tab count, so the tab values must
            // stay within the pager's page count.
            tabLayout.GetTabAt((int)selectedTab.GetValueOrDefault()).Select();
        }

        /// <summary>
        /// Called to retrieve per-instance state from an fragment before being killed
        /// so the state can be restored in <see cref="Fragment.OnCreate(Android.OS.Bundle)"/> or
        /// <see cref="Fragment.OnActivityCreated(Android.OS.Bundle)"/> (the Bundle populated by this method
        /// will be passed to both).
        /// </summary>
        /// <param name="outState">Bundle in which to place your saved state.</param>
        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            // The cast throws if selectedTab is null; the view setup always gives it a value
            // first.
            outState.PutInt(CachedTabKey, (int)selectedTab);
        }

        #region PlaylistsFragment implementation

        /// <summary>
        /// Gets the span count.
        /// </summary>
        /// <returns>The span count.</returns>
        /// <param name="activity">Activity.</param>
        public static int GetSpanCount(Activity activity)
        {
            // The column count depends on screen width, the largest art size and the most columns
            // allowed, so it changes with orientation.
            var screenWidth = activity.GetScreenWidth();
            var playlistArtSizeMax = activity.Resources.GetDimensionPixelSize(Resource.Dimension.black_album_art_size_max);
            var maxSpanCount = activity.Resources.GetInteger(Resource.Integer.playlist_list_size_max);

            return GridUtils.GetColumnsCount(screenWidth, playlistArtSizeMax, maxSpanCount);
        }

        public void SelectTab(PlaylistTab tab)
        {
            // Requires the view to exist; tabLayout is only set in OnCreateView.
            tabLayout.GetTabAt((int)tab).Select();
        }

        #endregion

        #region TabLayout event handling

        /// <summary>
        /// Handles TabSelected events
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event args</param>
        private void TabLayoutOnTabSelected(object sender, TabLayout.TabSelectedEventArgs e)
        {
            // The tab position is taken as the PlaylistTab value, which works only while tab order
            // matches the enum order.
            viewPager.SetCurrentItem(e.Tab.Position, true);

            // Flurry view tab event
            LogTabViewedFlurryEvent((PlaylistTab)e.Tab.Position);
        }

        /// <summary>
        /// Handles TabUnselected events
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event args</param>
        private void TabLayoutOnTabUnselected(object sender, TabLayout.TabUnselectedEventArgs e)
        {
        }

        /// <summary>
        /// Logs the tab viewed flurry event.
        /// </summary>
        /// <param name="tab">Tab.</param>
        private void LogTabViewedFlurryEvent(PlaylistTab tab)
        {
            // Log screen open for Flurry Analytics
            switch (tab)
            {
                case PlaylistTab.Popular:
                    OpenScreenEvent.LogEvent(PlaylistsScreens.Popular);
                    break;
                case PlaylistTab.New:
                    OpenScreenEvent.LogEvent(PlaylistsScreens.New);
                    break;
                case PlaylistTab.Followed:
                    OpenScreenEvent.LogEvent(PlaylistsScreens.Followed);
                    break;
            }
        }

        #endregion

        /// <summary>
        /// Playlist tab
        /// </summary>
        public enum PlaylistTab
        {
            /// <summary>
            /// Popular tab
            /// </summary>
            Popular = 0,

            /// <summary>
            /// Newest tab
            /// </summary>
            New = 1,

            /// <summary>
            /// Followed tab
            /// </summary>
            Followed = 2,
        }

        public sealed class FacetedPlaylistsFragment : InfiniteRecyclerViewFragment<Playlist>
        {
            /// <summary>
            /// The ordering key tag.
            /// </summary>
            private const string OrderingKey = "FacetedPlaylistsFragment.Ordering";

            /// <summary>
            /// The tag key tag.
            /// </summary>
            private const string TagKey = "FacetedPlaylistsFragment.Tag";

            /// <summary>
            /// The minimum length for expanded banner.
            /// </summary>
            private const int MinimumLengthForExpandedBanner = 7;

            /// <summary>
            /// Logger
            /// </summary>
            private readonly Logger logger = LogManager.GetLogger(nameof(PlaylistsFragment) + "." + nameof(FacetedPlaylistsFragment));

            /// <summary>
            /// Android application
            /// </summary>
            private Application androidApp;

            /// <summary>
            /// Application
            /// </summary>
            private IxsaZoApplication app;

            /// <summary>
            /// Result order
            /// </summary>
            private IxsaZoAPI.ResultOrdering resultOrder;

            /// <summary>
            /// Playlist View.
            /// </summary>
            private AdvancedRecyclerView playlistsListView;

            /// <summary>
            /// Playlist Grid Adapter.
            /// </summary>
            private PlaylistGridAdapter adapter;

            /// <summary>
            /// Playlist grid layout manager.
            /// </summary>
            private RecyclerView.LayoutManager layoutManager;

            /// <summary>
            /// Ad Placeholder.
            /// </summary>
            private View contractedAdPlaceholder;

            /// <summary>
            /// Premium banner.
            /// </summary>
            private TextView contractedPremiumBannerLabel;

            /// <summary>
            /// The key.
            /// </summary>
            private string key;

            /// <summary>
            /// Premium Header.
            /// </summary>
            private View premiumHeader;

            /// <summary>
            /// Upsell header label.
            /// </summary>
            private TextView upsellHeaderLabel;

            /// <summary>
            /// Upsell main label.
            /// </summary>
            private TextView upsellMainLabel;

            /// <summary>
            /// Expanded upgrade button.
            /// </summary>
            private Button expandedUpgradeButton;

            /// <summary>
            /// If member has premium.
            /// </summary>
            private bool memberHasPremium;

            /// <summary>
            /// Selected tag.
            /// </summary>
            private string selectedTag;

            /// <summary>
            /// View model
            /// </summary>
            private FacetedPlaylistsViewModel viewModel;

            [UsedImplicitly]
            public FacetedPlaylistsFragment()
                : base(Resource.Layout.f_MainListViewWithPadding, "playlists", Resource.Id.playlist_list, 0)
            {
                // Make sure args bundle is initialized
                Arguments = Arguments ?? new Bundle();

                // Make sure default result ordering is available in args, in case user ever clicks the sort options
                if (!Arguments.ContainsKey(OrderingKey))
                {
                    // Made this int instead of resultOrder so that it can be cast to a Bundle directly
                    Arguments.PutInt(OrderingKey, (int)IxsaZoAPI.ResultOrdering.PopularityDescending);
                }
            }

            public FacetedPlaylistsFragment(string key, IxsaZoAPI.ResultOrdering resultOrder, string tag = null)
                : base(Resource.Layout.f_MainListViewWithPadding, key, Resource.Id.playlist_list, 0)
            {
                this.key = key;
                this.resultOrder = resultOrder;
                this.selectedTag = tag;

                // Make sure args bundle is initialized
                Arguments = Arguments ?? new Bundle();

                // Cache args for restoring search state on orientation change
                if (!Arguments.ContainsKey(OrderingKey))
                {
                    // Made this int instead of resultOrder so that it can be cast to a Bundle directly
                    Arguments.PutInt(OrderingKey, (int)resultOrder);
                }

                // A null tag is never stored, so a missing key means no filter.
                if (selectedTag != null && !Arguments.ContainsKey(TagKey))
                {
                    Arguments.PutString(TagKey, selectedTag);
                }
            }

            protected override IDataLoader<Playlist> DataLoader => viewModel;

            /// <summary>
            /// The premium banner goes at adapter position 1.
            /// </summary>
            protected override int? PremiumBannerIndex => 1;

            protected override int GridSpanCount => 2;

            public override void OnCreate(Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);

                androidApp = (Application)Activity.Application;
                app = androidApp.App;

                // Restore cache state
                resultOrder = (IxsaZoAPI.ResultOrdering)(Arguments?.GetInt(OrderingKey, (int)IxsaZoAPI.ResultOrdering.PopularityDescending) ?? (int)IxsaZoAPI.ResultOrdering.PopularityDescending);

                // Saved state wins over Arguments; when neither has the key, the tag from the
                // constructor stays.
                if (savedInstanceState?.ContainsKey(TagKey) ?? false)
                {
                    selectedTag = savedInstanceState.GetString(TagKey);
                }
                else if (Arguments?.ContainsKey(TagKey) ?? false)
                {
                    selectedTag = Arguments.GetString(TagKey);
                }

                // Read faceted playlist filters and ordering
                var tag = selectedTag != null ? new IxsaZoAPI.Tag { Name = selectedTag } : null;

                // The view model is made once per fragment, not per view, so its data outlives
                // view re-creation and is disposed in OnDestroy.
                viewModel = new FacetedPlaylistsViewModel(app, resultOrder, tag, 1);
            }

            public override void OnDestroy()
            {
                base.OnDestroy();

                // Set to null after disposing so posted callbacks that test viewModel for null
                // stop instead of using a disposed object.
                viewModel.Dispose();
                viewModel = null;
            }

            public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
            {
                // This sets up rootView, among other things
                base.OnCreateView(inflater, container, savedInstanceState);
                
                playlistsListView = FindViewById<AdvancedRecyclerView>(Resource.Id.playlist_list);

                // hiding things that i do not want shown 
                playlistsListView.Visibility = ViewStates.Gone;

                // Ad and Premium banner placeholders
                contractedAdPlaceholder = FindViewById<View>(Resource.Id.main_list_contracted_ad_placeholder);

                // Contracted banner is 'static', using custom text if it exists, "start your trial" otherwise
                // Only used if downloaded-ad is not ready/available (test build or slow/no network)
                contractedPremiumBannerLabel = FindViewById<TextView>(Resource.Id.main_list_premium_banner_label);
                contractedPremiumBannerLabel.Click += (s, a) => ClickedPremium();

                // Create adapter and event handlers
                // Even if this ends up being null we still want an adapter for the ad cell
                adapter = new PlaylistGridAdapter(
                    Activity,
                    new List<Playlist>(),
                    null)
                {
                    HasFilter = viewModel.AvailableTags.HasItems()
                };

                // ViewModel event handlers
                viewModel.PropertyChanged += ViewModelOnPropertyChanged;
                
                adapter.FilterTagChangeClick += AdapterOnFilterTagChangeClick;
                adapter.FilterTagRemoveClick += AdapterOnFilterTagRemoveClick;
                adapter.ItemClick += AdapterOnItemClick;
                adapter.ItemLongClick += AdapterOnItemLongClick;
                
                // DialogManager is a shared instance; this handler must be removed in
                // OnDestroyView or the closed view would keep receiving dialog results.
                DialogManager.Instance.DialogClosed += DialogManagerOnDialogClosed;

                if (selectedTag != null)
                {
                    adapter.SelectedTag = selectedTag;
                }

                InitListView();

                // Premium Header
                premiumHeader = LayoutInflater.From(Activity).Inflate(Resource.Layout.v_PlaylistPremiumBanner, playlistsListView, false);
                premiumHeader.Click += (s, a) => ClickedPremium();

                upsellHeaderLabel = premiumHeader.FindViewById<TextView>(Resource.Id.playlist_list_upsell_header_label);
                upsellMainLabel = premiumHeader.FindViewById<TextView>(Resource.Id.playlist_list_upsell_label);

                expandedUpgradeButton = premiumHeader.FindViewById<Button>(Resource.Id.playlist_list_upsell_premium_button);
                expandedUpgradeButton.Click += (s, a) => ClickedPremium();

                // With no member session the member is treated as premium, which hides all upsell
                // banners.
                memberHasPremium = app.MemberSession?.Member.PremiumIsActive() ?? true;
                // The banner is shown only to non-premium members once there are playlists to show
                // with it.
                adapter.ShowPremium = !memberHasPremium && viewModel.Playlists.HasItems();
                UpdateHeaderView();
                UpdateTrialStatus();

                // Runs before data arrives so the contracted banners start in a state that matches
                // no items.
                TopItemVisible(null, true);

                // Update data state
                UpdateLoading(viewModel.Loading, viewModel.IsLoadingDataToPrepend);

                return RootView;
            }

            public override void OnDestroyView()
            {
                // This will set rootView to null, among other things
                base.OnDestroyView();

                // Remove event handlers
                viewModel.PropertyChanged -= ViewModelOnPropertyChanged;

                adapter.FilterTagChangeClick -= AdapterOnFilterTagChangeClick;
                adapter.FilterTagRemoveClick -= AdapterOnFilterTagRemoveClick;
                adapter.ItemClick -= AdapterOnItemClick;
                adapter.ItemLongClick -= AdapterOnItemLongClick;
                // Nulling the adapter makes posted UI work and later view model events return
                // early instead of touching a dead view.
                adapter = null;

                // Remove dialog event handlers
                DialogManager.Instance.DialogClosed -= DialogManagerOnDialogClosed;
            }

            public override void OnResume()
            {
                base.OnResume();
                playlistsListView.Post(() =>
                {
                    // The post can run after the view is destroyed, when the adapter has already
                    // been set to null.
                    if (adapter == null)
                    {
                        return;
                    }

                    adapter.Items = viewModel.Playlists;
                    adapter.NotifyDataSetChanged();
                    playlistsListView.Visibility = ViewStates.Visible;
                });
            }

            public override void OnSaveInstanceState(Bundle outState)
            {
                base.OnSaveInstanceState(outState);
                
                // The tag goes into both bundles: outState for process death, Arguments for when
                // the fragment instance is reused without saved state.
                if (viewModel.FilterTag != null)
                {
                    outState.PutString(TagKey, viewModel.FilterTag.Name);
                    Arguments.PutString(TagKey, viewModel.FilterTag.Name);
                }
                else
                {
                    outState.Remove(TagKey);
                    Arguments.Remove(TagKey);
                }
            }

            protected override void LoadPreviousPage()
            {
                // Loading runs off the UI thread; results come back through PropertyChanged, which
                // moves UI work to the UI thread.
                Task.Run(async () =>
                    await viewModel.LoadPlaylistsPage(false, true));
            }

            protected override void LoadNextPage()
            {
                Task.Run(async () =>
                    await viewModel.LoadPlaylistsPage(false, false));
            }

            protected override void UpdateList()
            {
                adapter?.NotifyDataSetChanged();
            }

            private void InitListView()
            {
                playlistsListView.SetAdapter(adapter);
                // Position 0 is treated as the header, so position 1 is watched as the top item
                // for the contracted banner.
                playlistsListView.TopItemIndex = 1;
                
                TopItemVisible(null, true);

                InitLayoutManager();
                InitDecorators();
            }

            private void InitLayoutManager()
            {
                var spanCount = GetSpanCount(Activity);
                // Art width is the screen width split evenly, for example 1080 pixels across 3
                // columns gives 360 pixels each.
                adapter.ArtWidth = Activity.GetScreenWidth() / spanCount;

                layoutManager = new GridLayoutManager(Activity, spanCount);
                ((GridLayoutManager)layoutManager).SetSpanSizeLookup(new PlaylistGridAdapter.SpanSizeLookup(adapter, spanCount));
                playlistsListView.SetLayoutManager(layoutManager);

                // This handler is added again each time the view is made; it captures the current
                // list view.
                playlistsListView.PropertyChanged += (s, args) =>
                {
                    if (args.PropertyName == nameof(AdvancedRecyclerView.TopItemVisible))
                    {
                        TopItemVisible(s, playlistsListView.TopItemVisible);
                    }
                };
            }

            private void InitDecorators()
            {
                // Init decorators
                var horizontalDecorator = new HeaderAwareDividerDecoration(Activity, DividerItemDecoration.Vertical);
                // Two decorations with the same drawable give both the horizontal and vertical
                // grid lines.
                var verticalDecorator = new HeaderAwareDividerDecoration(Activity, DividerItemDecoration.Horizontal);
                var divider = ResourcesCompat.GetDrawable(
                    Resources,
                    Resource.Drawable.grid_divider,
                    Activity.Theme);
                horizontalDecorator.SetDrawable(divider);
                verticalDecorator.SetDrawable(divider);
                
                playlistsListView.AddItemDecoration(horizontalDecorator);
                playlistsListView.AddItemDecoration(verticalDecorator);
            }

            private void UpdateHeaderView()
            {
                if (adapter == null)
                {
                    return;
                }

                // If we have a grid, don't display any banners
                // For normally sized lists, vertically scrolling, show banner if more than threshold items
                // videos stacked on a column of content results in a banner
                var gridView = playlistsListView as AdvancedGridRecyclerView;
                var itemCount = viewModel?.Playlists?.Count ?? 0;
                // A short non-empty list in a list that is not a grid gets no expanded header; for
                // example 6 items is below the threshold of 7.
                if (gridView == null && itemCount > 0 && itemCount < MinimumLengthForExpandedBanner)
                {
                    adapter.ShowPremium = false;
                    adapter.PremiumHeaderView = null;
                }
                else
                {
                    // A grid or a list of 7 or more items uses the expanded premium header, still
                    // only for non-premium members with items.
                    adapter.ShowPremium = !memberHasPremium && viewModel.Playlists.HasItems();
                    adapter.PremiumHeaderView = premiumHeader;
                }

                // Possibly show tag filter
                adapter.HasFilter = viewModel?.AvailableTags?.HasItems() ?? false;

                TopItemVisible(null, true);
            }

            private void UpdateTrialStatus()
            {
                // Only show trial banners when we're actually eligible!
                if(app.MobileTrialEligible && androidApp.AppStore == Application.AppStores.GooglePlay)
                {
                    // Expanded list page
                    upsellHeaderLabel.Text = GetString(Resource.String.PlaylistPremiumTrialBannerHeader);
                    upsellMainLabel.Text = GetString(Resource.String.PlaylistPremiumTrialBannerMessage);
                    expandedUpgradeButton.Text = GetString(Resource.String.PlaylistPremiumTrialButton);

                    // Contracted list page
                    contractedPremiumBannerLabel.Text = GetString(Resource.String.PlaylistPremiumTrialButton);
                }
                else
                {
                    // Expanded list page
                    upsellHeaderLabel.Text = GetString(Resource.String.PlaylistPremiumBannerHeader);
                    upsellMainLabel.Text = GetString(Resource.String.PlaylistPremiumBannerMessage);
                    expandedUpgradeButton.Text = GetString(Resource.String.PlaylistPremiumBannerButton);

                    // Contracted list page
                    contractedPremiumBannerLabel.Text = GetString(Resource.String.PlaylistPremiumBannerButton);
                }
            }

            private void TopItemVisible(object sender, bool listTopIsVisible)
            {
                // Check if the member has premium
                if (memberHasPremium || viewModel.ItemCount == 0)
                {
                    // Hide banner because we have no reason to show it
                    contractedPremiumBannerLabel.Visibility = ViewStates.Gone;
                    contractedAdPlaceholder.Visibility = ViewStates.Gone;
                    return;
                }

                // If no PremiumHeaderView then we almost certainly have an ad
                if (adapter?.PremiumHeaderView == null)
                {
                    logger.Debug("TopItemVisible: adapter has no premium header");
                    contractedPremiumBannerLabel.Visibility = ViewStates.Visible;
                    contractedAdPlaceholder.Visibility = ViewStates.Visible;
                    return;
                }

                // If we have a PremiumHeaderView then show the contracted banner based on the scrolling
                contractedPremiumBannerLabel.Visibility = listTopIsVisible ? ViewStates.Gone : ViewStates.Visible;
            }

            /// <summary>
            /// Handles the AdapterOnFilterTagShow event.
            /// </summary>
            /// <param name="sender">Sender.</param>
            /// <param name="e">Event args.</param>
            private void AdapterOnFilterTagChangeClick(object sender, EventArgs e)
            {
                // The filter bar should not be shown without tags; this guard keeps the dialog
                // from opening with an empty list.
                if (viewModel.AvailableTags.IsNullOrEmpty())
                {
                    logger.Error("No tags available, shouldn't be showing filter bar. Aborting showing of tag selection dialog.");
                    return;
                }

                // Show tag selection dialog. Will fire DialogClosed event when finished.
                DialogManager.Instance.LaunchDialogNext(DialogManager.DialogType.TagSelect, new TagSelectDialogFragment.Options(viewModel.AvailableTags, resultOrder));
            }

            /// <summary>
            /// Handles the AdapterOnFilterTagRemove event.
            /// </summary>
            /// <param name="sender">Sender.</param>
            /// <param name="e">Event args.</param>
            private void AdapterOnFilterTagRemoveClick(object sender, EventArgs e)
            {
                // Clear tag and refresh
                adapter.SelectedTag = null;

                // Setting the filter on the view model is what triggers reloading the playlists.
                viewModel.FilterTag = null;

                // Remove filter tag from cached state
                Arguments.Remove(TagKey);
            }

            /// <summary>
            /// Handles the AdpterOnItemSelected event
            /// </summary>
            /// <param name="sender">Sender</param>
            /// <param name="args">Event arguments</param>
            private void AdapterOnItemClick(object sender, PlaylistGridAdapter.PlaylistClickEventArgs args)
            {
                if (viewModel.Play(args.Playlist))
                {
                    // Flurry TuneIn event
                    LogFlurryTuneInEvent(resultOrder);

                    // Requested to expand the player
                    MainActivity.AutoExpandPlayer(false);
                }
            }

            /// <summary>
            /// Handles the AdapterOnItemLongClick event
            /// </summary>
            /// <param name="sender">Sender</param>
            /// <param name="args">Event arguments</param>
            private void AdapterOnItemLongClick(object sender, PlaylistGridAdapter.PlaylistClickEventArgs args)
            {
                // For long clicks, show the context menu
                PlaylistContextMenu.Create(args.Playlist.Id).Show(ChildFragmentManager, null);
            }

            /// <summary>
            /// Handles the TagSelect dialog events
            /// </summary>
            /// <param name="sender">Sender</param>
            /// <param name="args">Event arguments</param>
            private void DialogManagerOnDialogClosed(object sender, DialogManager.DialogClosedEventArgs args)
            {
                // Quit if not the dialog we're interested in
                if (args.DialogType != DialogManager.DialogType.TagSelect)
                {
                    return;
                }
                var results = args.Result as TagSelectDialogFragment.TagSelection;
                if (results == null)
                {
                    logger.Error("Couldn't cast result to TagSelection");
                    return;
                }

                // Quit if the results are from a different dialog (if there are any race conditions)
                if (results.Order != resultOrder)
                {
                    return;
                }

                // Cancel is checked after the ordering so other tabs never log this tab's cancel.
                if (args.Canceled)
                {
                    logger.Debug("User canceled dialog selection");
                    return;
                }

                // Get tag
                var tag = results.Tag;
                logger.Debug("User picked tag {0}", tag.Name);

                // Select tag in adapter for display in the filter bar
                adapter.SelectedTag = tag.Name;

                viewModel.FilterTag = tag;

                // cache value
                Arguments.PutString(TagKey, tag.Name);
            }

            private void ClickedPremium()
            {
                // Log trial vs. upsell
                if (app.MobileTrialEligible)
                {
                    StartTrialTappedEvent.LogEvent(PremiumOrigins.PlaylistsGrid);
                }
                else
                {
                    PremiumBannerTappedEvent.LogEvent(PremiumOrigins.PlaylistsGrid);
                }

                // Go to the premium page
                IxsaZo.Android.Support.Util.Go(Route.Premium);
            }

            private void ViewModelOnPropertyChanged(object sender, ComponentModel.PropertyChangedEventArgs args)
            {
                switch (args.PropertyName)
                {
                    case nameof(FacetedPlaylistsViewModel.Playlists):
                        // Activity is null once detached, and the change may come from a
                        // background thread, so UI work is posted to the UI thread only when
                        // attached.
                        Activity?.RunOnUiThread(() =>
                        {
                            if (viewModel == null || adapter == null)
                            {
                                return;
                            }

                            // adapter is null-checked above, like the AvailableTags case
                            // below.
                            adapter.Items = viewModel.Playlists;
                            UpdateHeaderView();

                            adapter.NotifyDataSetChanged();
                        });
                        break;
                    case nameof(FacetedPlaylistsViewModel.AvailableTags):
                        Activity?.RunOnUiThread(() =>
                        {
                            UpdateHeaderView();
                            adapter?.NotifyDataSetChanged();
                        });
                        break;
                }
            }

            /// <summary>
            /// Logs the flurry tune in event.
            /// </summary>
            /// <param name="resultOrder">Result order.</param>
            private void LogFlurryTuneInEvent(IxsaZoAPI.ResultOrdering resultOrder)
            {
                // Log TuneIn event for Flurry Analytics

                switch (resultOrder)
                {
                    case IxsaZoAPI.ResultOrdering.PopularityDescending:
                        TuneInEvent.LogEvent(TuneInOrigins.PopularPlaylists, Items.Playlist);
                        break;
                    case IxsaZoAPI.ResultOrdering.CreatedAtDescending:
                        TuneInEvent.LogEvent(TuneInOrigins.NewPlaylists, Items.Playlist);
                        break;
                }
            }
        }

        public class FollowedPlaylistsFragment : ContentFragment
        {
            /// <summary>
            /// Logger
            /// </summary>
            private readonly Logger logger = LogManager.GetLogger(nameof(PlaylistsFragment) + "." + nameof(FollowedPlaylistsFragment));

            /// <summary>
            /// Key for storing ordering in cached state
            /// </summary>
            private const string OrderingKey = "FollowedPlaylistsFragment.Ordering";

            /// <summary>
            /// Default ordering
            /// </summary>
            private const IxsaZoAPI.ResultOrdering DefaultOrdering = IxsaZoAPI.ResultOrdering.FollowDate;

            /// <summary>
            /// Mapping of sort options that are available to users
            /// </summary>
            private static readonly Dictionary<IxsaZoAPI.ResultOrdering, int> OrderOptions = new Dictionary<IxsaZoAPI.ResultOrdering, int>
            {
                { IxsaZoAPI.ResultOrdering.FollowDate, Resource.String.DialogSort_FollowDate },
                { IxsaZoAPI.ResultOrdering.NameAscending, Resource.String.DialogSort_Name }
            };

            /// <summary>
            /// Android application
            /// </summary>
            private Application androidApp;

            /// <summary>
            /// Application
            /// </summary>
            private IxsaZoApplication app;

            /// <summary>
            /// Result order
            /// </summary>
            private IxsaZoAPI.ResultOrdering resultOrder;

            /// <summary>
            /// Playlists container
            /// </summary>
            private ViewGroup playlistsContainer;

            /// <summary>
            /// ListView for found playlists
            /// </summary>
            private AdvancedRecyclerView listView;

            /// <summary>
            /// Container for the list view when there are not results
            /// </summary>
            private ViewGroup emptyContainer;

            /// <summary>
            /// Button for jumping to the popular playlists
            /// </summary>
            private Button findPlaylistsButton;

            /// <summary>
            /// Snackbar for undo'ing unfollows
            /// </summary>
            private Snackbar undoSnackbar;

            /// <summary>
            /// Playlist edit adapter for showing a delete button that removes it from list items
            /// </summary>
            private PlaylistAdapter editAdapter;

            /// <summary>
            /// Playlist adapter
            /// </summary>
            private PlaylistGridAdapter adapter;

            /// <summary>
            /// Layout manager
            /// </summary>
            private RecyclerView.LayoutManager layoutManager;

            /// <summary>
            /// View model
            /// </summary>
            private FollowedPlaylistsViewModel viewModel;

            /// <summary>
            /// Edit items menu item
            /// </summary>
            private IMenuItem editItems;

            /// <summary>
            /// Done editing items menu item
            /// </summary>
            private IMenuItem doneEditingItems;

            /// <summary>
            /// Helper for reliably doing stuff on the UI thread
            /// </summary>
            private Handler uiThreadHandler;

            /// <summary>
            /// Used to indicate that after undoing an unfollow that we should break the pattern of immediately
            /// updating the UI based on the viewModel playlists changed event and now should instead use that to
            /// our advantage and animate the adding of the item.
            /// </summary>
            private bool skipNextListUpdate;

            /// <summary>
            /// Whether the list is in edit mode
            /// </summary>
            private bool isEditing;

            /// <summary>
            /// Initializes a new instance of the <see cref="FollowedPlaylistsFragment"/> class.
            /// </summary>
            public FollowedPlaylistsFragment()
                : base(Resource.Layout.f_MainListViewWithPadding, "playlists")
            {
                // Make sure args bundle is initialized
                Arguments = Arguments ?? new Bundle();

                // Make sure default result ordering is available in args, in case user ever clicks the sort options
                if (!Arguments.ContainsKey(OrderingKey))
                {
                    // Made this int instead of resultOrder so that it can be cast to a Bundle directly
                    Arguments.PutInt(OrderingKey, (int)DefaultOrdering);
                }
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="FollowedPlaylistsFragment"/> class.
            /// </summary>
            /// <param name="initialOrdering">Initial ordering</param>
            public FollowedPlaylistsFragment(IxsaZoAPI.ResultOrdering initialOrdering = DefaultOrdering)
                : base(Resource.Layout.f_MainListViewWithPadding, "playlists")
            {
                resultOrder = initialOrdering;

                // Make sure args bundle is initialized
                Arguments = Arguments ?? new Bundle();

                // Make sure default result ordering is available in args, in case user ever clicks the sort options
                if (!Arguments.ContainsKey(OrderingKey))
                {
                    // Made this int instead of resultOrder so that it can be cast to a Bundle directly
                    Arguments.PutInt(OrderingKey, (int)initialOrdering);
                }
            }

            public FollowedPlaylistsFragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

            /// <summary>
            /// Called to do initial creation of the fragment.
            /// </summary>
            /// <param name="savedInstanceState">Saved instance state</param>
            public override void OnCreate(Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);

                androidApp = (Application)Activity.Application;
                app = androidApp.App;
                // The handler is created on the UI thread in OnCreate, so everything posted to it
                // runs on that thread.
                uiThreadHandler = new Handler();

                // Restore cache state
                Bundle savedState = null;
                // Saved state wins over Arguments, which hold the ordering from construction.
                if (savedInstanceState?.ContainsKey(OrderingKey) ?? false)
                {
                    savedState = savedInstanceState;
                }
                else if (Arguments?.ContainsKey(OrderingKey) ?? false)
                {
                    savedState = Arguments;
                }

                if (savedState != null)
                {
                    // GetInt is called without a default; the key is known to be present from the
                    // checks above.
                    resultOrder = (IxsaZoAPI.ResultOrdering)savedState.GetInt(OrderingKey);
                }
                else
                {
                    resultOrder = DefaultOrdering;
                }

                viewModel = new FollowedPlaylistsViewModel(app, resultOrder);

                // Set options menu stuff
                HasOptionsMenu = true;
            }

            /// <summary>
            /// Call when Fragment is no longer in use.
            /// </summary>
            public override void OnDestroy()
            {
                base.OnDestroy();

                viewModel.Dispose();
                viewModel = null;
            }

            /// <summary>
            /// Creates the view for this fragment.
            /// Subclasses should call this method first and then do additional stuff on the returned view.
            /// </summary>
            /// <param name="inflater">Layout inflater</param>
            /// <param name="container">Container</param>
            /// <param name="savedInstanceState">Saved instance state</param>
            /// <returns>Created view</returns>
            public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
            {
                // This sets up rootView, among other things
                base.OnCreateView(inflater, container, savedInstanceState);

                playlistsContainer = FindViewById<ViewGroup>(Resource.Id.playlist_list_container);
                listView = FindViewById<AdvancedRecyclerView>(Resource.Id.playlist_list);
                emptyContainer = FindViewById<ViewGroup>(Resource.Id.empty_container);
                findPlaylistsButton = FindViewById<Button>(Resource.Id.main_list_Button);

                // ViewModel event handlers
                viewModel.PropertyChanged += ViewModelOnPropertyChanged;

                // Create adapter and event handlers
                adapter = new PlaylistGridAdapter(
                    Activity,
                    new List<Playlist>(),
                    null)
                {
                    HasFilter = false
                };
                // The edit adapter shares the same playlists but always shows the delete action,
                // through EditingPlaylistInfoProxy.
                editAdapter = new PlaylistAdapter(Activity, new EditingPlaylistInfoProxy(), new List<Playlist>(), null);
                
                adapter.ItemClick += AdapterOnItemClick;
                adapter.ItemLongClick += AdapterOnItemLongClick;
                
                editAdapter.DeleteClick += AdapterDeleteClicked;

                // Set Jump to popular onClick event handler
                findPlaylistsButton.Click += (s, a) =>
                {
                    // Goes to the Popular tab only when the active fragment is the tab container;
                    // otherwise the tap does nothing.
                    var playlistTabs = MainActivity.ActiveFragment as PlaylistsFragment;
                    playlistTabs?.SelectTab(PlaylistTab.Popular);
                };

                // Set ListView
                InitListView();

                // If we're loading data asynchronously for the first time, update Loading status
                adapter.LoadingAppend = viewModel.Loading;

                return RootView;
            }

            /// <summary>
            /// Called when the view is destroyed
            /// </summary>
            public override void OnDestroyView()
            {
                // This will reset rootView, binding etc. to null
                base.OnDestroyView();

                // Remove event handlers
                viewModel.PropertyChanged -= ViewModelOnPropertyChanged;
                adapter.ItemClick -= AdapterOnItemClick;
                adapter.ItemLongClick -= AdapterOnItemLongClick;
                adapter = null;
                editAdapter.DeleteClick -= AdapterDeleteClicked;
                editAdapter = null;

                // Remove post to Dismiss snackbar - snackbar could be null if never created
                undoSnackbar?.Dismiss();
                undoSnackbar = null;

                // Remove UI handler event queue
                uiThreadHandler.RemoveCallbacksAndMessages(null);
            }

            /// <summary>
            /// Called to retrieve per-instance state from an fragment before being killed
            /// so the state can be restored in <see cref="Fragment.OnCreate(Bundle)"/> or
            /// <see cref="Fragment.OnActivityCreated(Bundle)"/> (the Bundle populated by this method
            /// will be passed to both).
            /// </summary>
            /// <param name="outState">Bundle in which to place your saved state.</param>
            public override void OnSaveInstanceState(Bundle outState)
            {
                base.OnSaveInstanceState(outState);

                // Cache args for restoring search state on orientation change
                // Made this int instead of resultOrder so that it can be cast to a Bundle directly
                outState.PutInt(OrderingKey, (int)viewModel.ResultOrder);
            }

            /// <summary>
            /// Called to initial the contents of the Activity's standard option menu.
            /// You should place your menu items in to menu.
            /// </summary>
            /// <param name="menu">Menu</param>
            /// <param name="inflater"></param>
            public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
            {
                inflater.Inflate(Resource.Menu.list_playlists, menu);

                editItems = menu.FindItem(Resource.Id.menu_playlists_edit);
                doneEditingItems = menu.FindItem(Resource.Id.menu_playlists_editDone);

                // The menu is rebuilt after invalidation, so editing ends each time and the menu
                // starts in browse mode.
                StopEditingItems();
                
                // Show edit items option
                editItems.SetVisible(!isEditing && viewModel.IsListAvailable);

                // For some reason this doesn't start out hidden, even when I set it to hide above
                doneEditingItems.SetVisible(isEditing && viewModel.IsListAvailable);

                // Base implementation notify's the Activity's OptionsMenu loading has been triggered
                base.OnCreateOptionsMenu(menu, inflater);
            }

            /// <summary>
            /// Called when an item in the option menu is selected.
            /// </summary>
            /// <param name="item">Selected item</param>
            /// <returns>True if the event was handled, false otherwise</returns>
            public override bool OnOptionsItemSelected(IMenuItem item)
            {
                // Base implementation notifies Activity's OptionsMenu a selection has been made
                base.OnOptionsItemSelected(item);

                switch (item.ItemId)
                {
                    case Resource.Id.menu_playlists_edit:

                        StartEditingItems();

                        return true;
                    case Resource.Id.menu_playlists_editDone:

                        StopEditingItems();

                        return true;
                    case Resource.Id.menu_playlists_sort:

                        // Pop dialog for selecting ordering to use
                        ShowSortDialog();

                        return true;
                }

                logger.Debug("Some other menu item tapped");

                return false;
            }

            /// <summary>
            /// Called when the Fragment is visible to the user.  This is generally
            /// tied to Activity.onResume of the containing Activity's lifecycle.
            /// </summary>
            public override void OnResume()
            {
                base.OnResume();

                // Make sure UI matches data state on resume
                UpdateList();
            }

            /// <summary>
            /// Called when the Fragment is no longer interacting with the user.  This is
            /// generally tied to Activity.onPause of the containing Activity's lifecycle.
            /// </summary>
            public override void OnPause()
            {
                base.OnPause();

                // Refresh the options menu so this fragment's items are cleared while it is not visible
                Activity.InvalidateOptionsMenu();
            }

            /// <summary>
            /// Called when the fragment visibility changes.
            /// </summary>
            public override void OnStop()
            {
                base.OnStop();

                // Leaving edit mode on stop brings back the grid layout before the fragment is
                // shown again.
                StopEditingItems();
            }

            /// <summary>
            /// Updates the playlist list from the current state of data.
            /// </summary>
            private void UpdateList()
            {
                // The update is posted so it runs on the UI thread, even from view model events on
                // other threads.
                uiThreadHandler?.Post(() =>
                {
                    if (viewModel == null)
                    {
                        return;
                    }

                    var isListAvailable = viewModel.IsListAvailable;
                    if (isListAvailable)
                    {
                        // After OnDestroyView the adapter is null, but emptyContainer and listView
                        // are still touched below.
                        if (adapter != null)
                        {
                            if (viewModel.Playlists.HasItems())
                            {
                                adapter.Items = viewModel.Playlists;
                                editAdapter.Items = viewModel.Playlists;
                            }
                            else
                            {
                                // Items are cleared rather than replaced, so whatever list the
                                // adapters hold is emptied.
                                adapter.Items.Clear();
                                editAdapter.Items.Clear();
                            }

                            adapter.NotifyDataSetChanged();
                            editAdapter.NotifyDataSetChanged();
                        }
                        
                        emptyContainer.Visibility = ViewStates.Gone;
                        listView.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        listView.Visibility = ViewStates.Gone;
                        emptyContainer.Visibility = ViewStates.Visible;

                        // Force stop editing - menu item state is maintained in IsListAvailable checks within setters
                        StopEditingItems();
                    }
                    
                    // Hide edit menu item if list is unavailable, show only if not editing
                    editItems?.SetVisible(!isEditing && isListAvailable);
                    doneEditingItems?.SetVisible(isEditing && isListAvailable);
                });
            }

            /// <summary>
            /// async void is used because this is started from a menu handler; exceptions other
            /// than cancellation are not caught here.
            /// </summary>
            private async void ShowSortDialog()
                {
                    try
                    {
                        // Create and show dialog
                        var choice = await RadioButtonChoiceDialog<IxsaZoAPI.ResultOrdering>.AskUserResponse(
                            Activity, 
                            OrderOptions, 
                            viewModel.ResultOrder, 
                            true);

                        logger.Debug("User chose option {0}{1}", choice, choice == viewModel.ResultOrder
                            ? ", same as current ordering. Not doing anything."
                            : string.Empty);
                        
                        // Update view model, which will update fragment UI
                        viewModel.ResultOrder = choice;
                    }
                    catch (OperationCanceledException)
                    {
                        // If an OperationCanceledException was raised it was from user cancelation so we just log
                        logger.Debug("User canceled choice dialog without making a choice");
                    }
                }

            private void StartEditingItems()
            {
                // Just do the user input stuff, nothing else
                isEditing = true;
                editItems.SetVisible(false);
                doneEditingItems.SetVisible(true);

                // Switch the list to the edit adapter, which shows a delete action per playlist
                listView.SetLayoutManager(new LinearLayoutManager(Activity));
                listView.SetAdapter(editAdapter);
            }

            private void StopEditingItems()
            {
                // Return everything to its previous state
                isEditing = false;

                // Since this function is called during OnDestroyView, some references may be null
                editItems?.SetVisible(true);
                doneEditingItems?.SetVisible(false);

                // The snackbar reference is dropped without dismissing it, so a visible undo bar
                // can still act after leaving edit mode.
                undoSnackbar = null;
                listView.SetAdapter(adapter);
                // Restores the grid layout manager built in InitLayoutManager; StopEditingItems
                // must not run before InitListView.
                listView.SetLayoutManager(layoutManager);
            }

            private void InitListView()
            {
                listView.SetAdapter(adapter);
                InitLayoutManager();
                InitDecorators();
            }

            private void InitLayoutManager()
            {
                // Grid layout manager setup

                // Get correct number of columns for playlist art grid spans
                var spanCount = PlaylistsFragment.GetSpanCount(Activity);
                
                adapter.ArtWidth = Activity.GetScreenWidth() / spanCount;

                layoutManager = new GridLayoutManager(Activity, spanCount);
                ((GridLayoutManager)layoutManager).SetSpanSizeLookup(new PlaylistGridAdapter.SpanSizeLookup(adapter, spanCount));
                listView.SetLayoutManager(layoutManager);
            }

            private void InitDecorators()
            {
                // Init decorators

                // Bit of a hack, two different decorations to add horizontal and vertical insets
                var horizontalDecorator = new DividerItemDecoration(Activity, DividerItemDecoration.Vertical);
                var verticalDecorator = new DividerItemDecoration(Activity, DividerItemDecoration.Horizontal);
                var divider = ResourcesCompat.GetDrawable(
                    Resources,
                    Resource.Drawable.grid_divider,
                    Activity.Theme);

                horizontalDecorator.SetDrawable(divider);
                verticalDecorator.SetDrawable(divider);

                listView.AddItemDecoration(horizontalDecorator);
                listView.AddItemDecoration(verticalDecorator);
            }

            /// <summary>
            /// Handles the AdpterOnItemSelected event
            /// </summary>
            /// <param name="sender">Sender</param>
            /// <param name="args">Event arguments</param>
            private void AdapterOnItemClick(object sender, PlaylistGridAdapter.PlaylistClickEventArgs args)
            {
                if (viewModel.Play(args.Playlist))
                {
                    // Flurry TuneIn event
                    TuneInEvent.LogEvent(TuneInOrigins.FollowedPlaylists, Items.Playlist);

                    // Requested to expand the player
                    MainActivity.AutoExpandPlayer(false);
                }
            }

            /// <summary>
            /// Handles the AdapterOnItemLongClick event
            /// </summary>
            /// <param name="sender">Sender</param>
            /// <param name="args">Event arguments</param>
            private void AdapterOnItemLongClick(object sender, PlaylistGridAdapter.PlaylistClickEventArgs args)
            {
                // For long clicks, show the context menu
                PlaylistContextMenu.Create(args.Playlist.Id).Show(ChildFragmentManager, null);
            }

            /// <summary>
            /// Handles the AdapterDeleteClicked event
            /// </summary>
            /// <param name="sender">Sender</param>
            /// <param name="args">Arguments</param>
            private void AdapterDeleteClicked(object sender, PlaylistAdapter.PlaylistClickEventArgs args)
            {
                // Clear any existing undo Snackbar - might be null
                undoSnackbar?.Dismiss();

                // Save the playlist for using with a snackbar action in case the user wants to undo nix'ing it
                var playlist = args.Playlist;
                // The playlist is captured before unfollowing so the undo can follow it again.
                undoSnackbar = Snackbar.Make(
                    playlistsContainer,
                    Resources.GetString(Resource.String.PlaylistUnfollowMessage, new Java.Lang.Object[] { new Java.Lang.String(playlist.Name) }),
                    Snackbar.LengthLong);
                undoSnackbar.SetAction(Resource.String.Undo,
                    v =>
                    {
                        // Follow the playlist we unfollowed now
                        viewModel.Follow(playlist);
                    });

                SnackbarHelper.ApplyTheme(undoSnackbar, Activity);
                undoSnackbar.Show();

                // Remove playlist from the list of followed playlists
                viewModel.Unfollow(playlist);
            }

            /// <summary>
            /// Handles the ViewModel property changed event
            /// </summary>
            /// <param name="sender">Sender</param>
            /// <param name="args">Event arguments</param>
            private void ViewModelOnPropertyChanged(object sender, ComponentModel.PropertyChangedEventArgs args)
            {
                switch (args.PropertyName)
                {
                    case nameof(viewModel.Playlists):
                        // Changes to playlists update the list
                        // Updates to playlists need to be run on UI thread
                        uiThreadHandler.Post(() =>
                        {
                            // If it was an undo, stop this update pass
                            if(skipNextListUpdate && viewModel.Playlists.HasItems())
                            {
                                return;
                            }
                            skipNextListUpdate = false;
                            UpdateList();
                        });
                        break;
                    case nameof(viewModel.Loading):

                        // Changes to 'Loading' actually mean that it is now finished loading data
                        UpdateList();
 
                        // And we should update loading spinner and make sure it's not animating
                        uiThreadHandler.Post(
                            () => adapter.LoadingAppend = viewModel.Loading);

                        break;
                }
            }
        }
        
        public class EditingPlaylistInfoProxy : PlaylistAdapter.IPlaylistInfoProxy
        {
            /// <summary>
            /// Editing rows always show delete and never show as playing.
            /// </summary>
            public bool ShowDeleteAction => true;

            public bool IsPlaying(Playlist playlist)
            {
                return false;
            }
        }
    }
}
