/*
 * Android search screen that shows SearchViewModel results either as a mixed overview (filter All,
 * through SearchOverviewListAdapter) or as one paged category list (through SearchListAdapter with
 * a totals header row). Query text arrives from the activity's search box events and is pushed
 * into the view model, whose PropertyChanged events are moved onto the UI thread to pick which
 * adapter to refresh and whether the info, list or no-results panel is shown. The query and filter
 * are copied into cached fields and the saved-state bundle so a re-created fragment rebuilds its
 * view model with them, unless OverridenSearchString is set first. Click events from
 * SearchViewHelper navigate, play or pause, and a per-track popup menu offers play, pause and
 * share. Handlers attached in OnCreateView are detached in OnDestroyView.
 */
using System;
using System.ComponentModel;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.Content.Res;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using IxsaZo.Android.Adapters;
using IxsaZo.Android.Support;
using IxsaZo.Android.Views;
using IxsaZo.Logging;
using IxsaZo.Support;
using static IxsaZo.Support.FlurryHelper;
using IxsaZo.ViewModels;
using SearchViewHelper = IxsaZo.Android.Support.SearchViewHelper;
using SearchOverviewListAdapter = IxsaZo.Android.Adapters.SearchOverviewListAdapter;
using SearchListAdapter = IxsaZo.Android.Adapters.SearchListAdapter;
using Util = IxsaZo.Android.Support.Util;

namespace IxsaZo.Android.Fragments
{
    /// <summary>
    /// Uses object as the item type because both adapters mix channels, playlists, shows and tracks
    /// in one list.
    /// </summary>
    public class SearchFragment : InfiniteListViewFragment<object>
    {
        /// <summary>
        /// Passed to the overview adapter as its limit for summary results.
        /// </summary>
        private const int MaxSummaryResults = 3;
        /// <summary>
        /// Bundle key for the saved query; read back by LoadCachedData.
        /// </summary>
        private const string QueryKey = "SearchFragment.Query";
        /// <summary>
        /// Bundle key for the saved filter, stored as the enum's int value.
        /// </summary>
        private const string FilterKey = "SearchFragment.Filter";

        private readonly Logger logger = LogManager.GetLogger("SearchFragment");

        /// <summary>
        /// Cast from the activity's application context in OnCreate; its App is handed to the view
        /// model and its AudioPlayer is stopped by the pause menu item.
        /// </summary>
        private Application androidApp;
        private SearchViewModel viewModel;
        private LinearLayout searchInfoLinearLayout;
        private TextView searchInfoTextView;
        private Button searchForEverythingButton;
        private LinearLayout noResultsLinearLayout;
        private TextView noResultsTextView;
        private Button noResultsAllResultsButton;
        private ImageView searchInfoIconImageView;
        private SearchViewHelper searchViewHelper;
        private SearchOverviewListAdapter searchOverviewAdapter;
        private SearchListAdapter searchListAdapter;
        /// <summary>
        /// Header row showing the category total; attached only while a specific filter is active.
        /// </summary>
        private View listHeaderView;
        private TextView listHeaderSearchHeaderTextView;
        private PopupMenu trackMorePopupMenu;
        /// <summary>
        /// Track whose popup menu is open; cleared when the popup is dismissed or replaced.
        /// </summary>
        private IxsaZo.Api.IxsaZoAPI.Track contextMenuTrack;
        /// <summary>
        /// Copy of the popup track kept for BuildShareObject, because dismissing the popup nulls
        /// contextMenuTrack.
        /// </summary>
        private IxsaZo.Api.IxsaZoAPI.Track trackToShare;
        /// <summary>
        /// Popup items saved at creation so TrackMoreMenuItemClicked can tell the clicked item
        /// apart by reference.
        /// </summary>
        private IMenuItem playNowItem;
        private IMenuItem pauseItem;
        private IMenuItem shareItem;
        /// <summary>
        /// Query and filter kept between the view model and the saved-state bundle; they seed the
        /// view model in OnCreate and are refreshed by CacheData.
        /// </summary>
        private string cachedQuery;
        /// <summary>
        /// Set when the view opens with an empty query; OnCreateOptionsMenu focuses the search box
        /// once and clears it.
        /// </summary>
        private bool openKeyboardOnResume;
        /// <summary>
        /// Asks UpdateList to restore the saved scroll position once after the view is built.
        /// </summary>
        private bool restoreScroll;
        private SearchViewModel.ResultType cachedFilter;

        /// <summary>
        /// Stays -1 until OnCreateView resets it to 0; EasterEgg counts taps with it and pushes it
        /// negative to pause the messages.
        /// </summary>
        private int easterEggCounter = -1;

        public SearchFragment() : base(Resource.Layout.search_fragment, "search", Resource.Id.LoadingLinearLayout, Resource.Id.EmptyStateTextView)
        {
        }

        /// <summary>
        /// Set this to a valid string to use custom search text
        /// Supersedes anything cached
        /// </summary>
        public string OverridenSearchString { get; set; }

        /// <summary>
        /// Check this right after seting OverrideSearchString to see if
        /// the user is already on the search results page. If so, we should pop back once based
        /// on the old search results to show the new search results.
        /// </summary>
        public bool ShouldCollapse { get; private set; }

        /// <summary>
        /// The view model is the paging source the base class drives through LoadPreviousPage and
        /// LoadNextPage.
        /// </summary>
        protected override IDataLoader<object> DataLoader => viewModel;

        /// <summary>
        /// Maps the first visible ListView row back to an adapter item so the base class can
        /// remember the scroll position.
        /// </summary>
        protected override object FirstVisibleItem
        {
            get
            {
                // Header is included, so we should make sure we are actually grabbing 
                // the proper list item in the adapter
                var firstVisiblePosition = ListView.FirstVisiblePosition == 0 ? 0 : ListView.FirstVisiblePosition - 1;
                return searchListAdapter[firstVisiblePosition];
            }
        }

        /// <summary>
        /// Builds the view model from the override string or the saved query and filter, before any
        /// view exists.
        /// </summary>
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            HasOptionsMenu = true;

            // An override string wins over saved state, always starts in All mode and is cleared
            // so it is used only once.
            if (OverridenSearchString != null)
            {
                cachedQuery = OverridenSearchString;
                cachedFilter = SearchViewModel.ResultType.All;
                OverridenSearchString = null;
            }
            else if (savedInstanceState != null)
            {
                LoadCachedData(savedInstanceState);
            }

            androidApp = (Application)Activity.ApplicationContext;
            // CachedPage comes from the base class, so a re-created fragment resumes paging where
            // it was; the Config flags decide which result categories the view model offers.
            viewModel = new SearchViewModel(androidApp.App, cachedQuery, cachedFilter, CachedPage, Config.Instance.ShowsEnabled, Config.Instance.OnDemandEnabled, Config.Instance.PlaylistsEnabled);

            // Logs the screen matching the starting filter; later filter changes are logged in
            // ViewModelOnPropertyChanged.
            LogFlurryEvent(cachedFilter);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            // The view model belongs to this fragment and is disposed only when the fragment
            // itself is destroyed, not when its view is.
            viewModel.Dispose();
        }

        /// <summary>
        /// Builds the adapters and view references, wires every click and search event, and puts
        /// the list in the mode matching the current filter before listening to the view model.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            searchViewHelper = new SearchViewHelper(Activity, viewModel);
            searchViewHelper.ChannelClicked += SearchViewHelperOnChannelClicked;
            searchViewHelper.ChannelInfoClicked += SearchViewHelperOnChannelInfoClicked;
            searchViewHelper.PlaylistClicked += SearchViewHelperOnPlaylistClicked;
            searchViewHelper.PlaylistArtClicked += SearchViewHelperOnPlaylistArtClicked;
            searchViewHelper.ShowClicked += SearchViewHelperOnShowClicked;
            searchViewHelper.TrackPlayPauseClicked += SearchViewHelperOnTrackPlayPauseClicked;
            searchViewHelper.TrackMoreClicked += SearchViewHelperOnTrackMoreClicked;

            searchOverviewAdapter = new SearchOverviewListAdapter(Activity, searchViewHelper, viewModel, MaxSummaryResults);
            searchOverviewAdapter.ViewMoreClicked += SearchOverviewAdapterOnViewMoreClicked;
            searchListAdapter = new SearchListAdapter(Activity, searchViewHelper, viewModel);

            searchInfoLinearLayout = FindViewById<LinearLayout>(Resource.Id.SearchInfoLinearLayout);
            searchInfoIconImageView = FindViewById<ImageView>(Resource.Id.SearchInfoIconImageView);
            searchInfoTextView = FindViewById<TextView>(Resource.Id.SearchInfoTextView);
            searchForEverythingButton = FindViewById<Button>(Resource.Id.SearchForEverythingButton);
            searchForEverythingButton.Click += (sender, args) => Back();
            noResultsLinearLayout = FindViewById<LinearLayout>(Resource.Id.EmptyStateTextView);
            noResultsTextView = FindViewById<TextView>(Resource.Id.NoResultsTextView);
            noResultsAllResultsButton = FindViewById<Button>(Resource.Id.NoResultsAllResultsButton);
            noResultsAllResultsButton.Click += (sender, args) => Back();
            easterEggCounter = 0;
            searchInfoIconImageView.Click += (sender, args) => EasterEgg();

            // Inflated with no parent so it can be added to and removed from the ListView as the
            // mode changes.
            listHeaderView = inflater.Inflate(Resource.Layout.search_list_header, null);
            listHeaderSearchHeaderTextView = listHeaderView.FindViewById<TextView>(Resource.Id.SearchForTextView);
            // Adding the header before assigning the adapter makes the ListView wrap the adapter
            // in a HeaderViewListAdapter, which UpdateFilter unwraps when comparing adapters.
            ListView.AddHeaderView(listHeaderView);

            // Must be done AFTER header has been added
            ListView.Adapter = searchOverviewAdapter;

            // Header should only exist when using the searchListAdapter
            ListView.RemoveHeaderView(listHeaderView);

            // An empty query means the user came to type, so the keyboard is requested later in
            // OnCreateOptionsMenu.
            openKeyboardOnResume = string.IsNullOrEmpty(viewModel.Query);

            MainActivity.SearchClick += MainActivityOnSearchClick;
            MainActivity.SearchQueryChanged += SearchEditTextOnTextChanged;
            MainActivity.SearchQuerySubmitted += MainActivityOnSearchQuerySubmitted;

            // Shows the current loading state right away, since the PropertyChanged handler is
            // attached only at the end of this method.
            UpdateLoading(viewModel.Loading, false);
            if (viewModel.HasResults)
            {
                if (viewModel.Filter == SearchViewModel.ResultType.All)
                    searchOverviewAdapter.NotifyDataSetChanged();
                else
                    searchListAdapter.NotifyDataSetChanged();
            }

            // UpdateList refreshes the adapter for the current filter; UpdateListMode then
            // attaches the matching adapter and header and sets the info texts.
            UpdateList();
            UpdateListMode();

            // Lets the first UpdateList in a specific filter restore the earlier scroll position.
            restoreScroll = true;

            viewModel.PropertyChanged += ViewModelOnPropertyChanged;

            return RootView;
        }

        /// <summary>
        /// Detaches every handler attached in OnCreateView so a destroyed view gets no updates,
        /// collapses the search box and caches the query and filter for the next view.
        /// </summary>
        public override void OnDestroyView()
        {
            base.OnDestroyView();
            viewModel.PropertyChanged -= ViewModelOnPropertyChanged;
            MainActivity.SearchQueryChanged -= SearchEditTextOnTextChanged;
            MainActivity.SearchClick -= MainActivityOnSearchClick;
            MainActivity.SearchQuerySubmitted -= MainActivityOnSearchQuerySubmitted;
            MainActivity.SearchMenuItem.CollapseActionView();
            MainActivity.SearchBoxView.Iconified = true;
            ToggleKeyboard(false);
            CacheData();
        }

        /// <summary>
        /// Three cases: with an empty query in All mode, back leaves the screen; with a query in
        /// All mode, it clears the query and refocuses the box; in a specific filter, it returns to
        /// the overview.
        /// </summary>
        public override bool OnBackPressed()
        {
            if (string.IsNullOrWhiteSpace(viewModel.Query) && viewModel.Filter == SearchViewModel.ResultType.All)
            {
                ToggleKeyboard(false);
                ShouldCollapse = true;
                // Only this case lets the base handle back; ShouldCollapse tells callers the
                // screen is being left.
                return base.OnBackPressed();
            }
            if (viewModel.Filter == SearchViewModel.ResultType.All)
            {
                // Clearing the query in the view model and the search box keeps both in step; the
                // box is reset without submitting.
                viewModel.SetQuery(string.Empty, false);
                MainActivity.SearchBoxView.SetQuery(string.Empty, false);
                ToggleKeyboard(true);
                ShouldCollapse = false;
                return true;
            }
            ShouldCollapse = false;
            Back();
            return true;
        }

        public override void OnMainNavOpened()
        {
            ToggleKeyboard(false);
        }

        /// <summary>
        /// Re-reads the saved query and filter into the cached fields; the view model built in
        /// OnCreate is not touched here.
        /// </summary>
        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            if (savedInstanceState != null)
            {
                LoadCachedData(savedInstanceState);
            }
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            // CacheData runs first so the bundle gets the view model's current values, not stale
            // cached ones.
            CacheData();
            outState.PutString(QueryKey, cachedQuery);
            outState.PutInt(FilterKey, (int)cachedFilter);
        }

        /// <summary>
        /// Expands the activity's search box, loads the current query into it and restyles it, then
        /// focuses it when the view opened with an empty query.
        /// </summary>
        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            // The search menu item belongs to the activity and may not exist yet; nothing here can
            // be done without it.
            if (MainActivity?.SearchMenuItem == null)
            {
                logger.Error("SearchMenuItem not ready! This is a bad error!");
                return;
            }

            MainActivity.SearchMenuItem.ExpandActionView();
            MainActivity.SearchBoxView.SetQuery(viewModel.Query, true);
            MainActivity.SearchBoxView.Iconified = false;

            // Looks up the platform SearchView's own child views by their framework ids to hide
            // the magnifier icon and clear the plate background.
            var searchMagIconId = Resources.GetIdentifier("android:id/search_mag_icon", null, null);
            MainActivity.SearchBoxView.FindViewById<ImageView>(searchMagIconId).LayoutParameters = new LinearLayout.LayoutParams(0, 0);
            var id = Resources.GetIdentifier("android:id/search_plate", null, null);
            MainActivity.SearchBoxView.FindViewById(id).SetBackgroundColor(Color.Transparent);
            var searchPlateLayoutParams = MainActivity.SearchBoxView.LayoutParameters;
            // Widens the search box to fill its parent when it has layout parameters.
            if (searchPlateLayoutParams != null)
            {
                searchPlateLayoutParams.Width = LinearLayout.LayoutParams.MatchParent;
                MainActivity.SearchBoxView.LayoutParameters = searchPlateLayoutParams;
            }

            // Returns before focusing when the keyboard is not wanted or there is no network.
            if (!openKeyboardOnResume || !MainActivity.AvailableNetwork)
                return;

            ToggleKeyboard(true);
            openKeyboardOnResume = false;

            base.OnCreateOptionsMenu(menu, inflater);
        }

        /// <summary>
        /// true asks the view model for the page before the loaded range, false for the one after
        /// it.
        /// </summary>
        protected override void LoadPreviousPage()
        {
            viewModel.LoadMore(true);
        }

        protected override void LoadNextPage()
        {
            viewModel.LoadMore(false);
        }

        /// <summary>
        /// In All mode the overview is refreshed and scrolled to the top; in a specific filter the
        /// list is refreshed and the saved scroll restored once.
        /// </summary>
        protected override void UpdateList()
        {
            if (viewModel.Filter == SearchViewModel.ResultType.All)
            {
                searchOverviewAdapter.NotifyDataSetChanged();
                //move to the top
                ListView.SetSelectionFromTop(0, 0);
            }
            else
            {
                searchListAdapter.NotifyDataSetChanged();
                // Posted so the restore runs after the ListView has laid out the new data.
                ListView.Post(() =>
                {
                    // Skips when detached, already restored or still empty; an empty list leaves
                    // restoreScroll set so a later update can try again.
                    if (Activity == null || !restoreScroll || searchListAdapter.IsEmpty)
                        return;

                    RestoreScrollPosition();
                    restoreScroll = false;
                });
            }
        }

        private void SearchViewHelperOnPlaylistClicked(object sender, SearchViewHelper.PlaylistClickEventArgs args)
        {
            ToggleKeyboard(false);
            Util.Go(Route.Playlist(args.Playlist.Id));
        }

        /// <summary>
        /// Tapping playlist art plays it directly instead of opening it, and logs a tune-in from
        /// search.
        /// </summary>
        private void SearchViewHelperOnPlaylistArtClicked(object sender, SearchViewHelper.PlaylistClickEventArgs args)
        {
            viewModel.Play(args.Playlist);
            MainActivity.AutoExpandPlayer(false);
            FlurryHelper.TuneInEvent.LogEvent(TuneInOrigins.Search, Items.Playlist);
        }

        /// <summary>
        /// Defaults let it be called with no arguments; then query is null and the view model gets
        /// a null query.
        /// </summary>
        private void SearchEditTextOnTextChanged(object sender = null, SearchView.QueryTextChangeEventArgs args = null)
        {
            logger.Debug("SearchEditTextOnTextChanged");

            // Panels are updated first from the raw text so the list shows or hides at once, while
            // the view model publishes its query later.
            UpdateEditText(args);

            var query = args?.NewText.Trim();
            viewModel?.SetQuery(query, deferPublishing: true);
        }

        /// <summary>
        /// Hides the keyboard unless this view is still waiting to open it and a network is
        /// present.
        /// </summary>
        private void MainActivityOnSearchClick(object s, EventArgs e)
        {
            if (!openKeyboardOnResume || !MainActivity.AvailableNetwork)
                ToggleKeyboard(false);
        }

        private void MainActivityOnSearchQuerySubmitted(object s, SearchView.QueryTextSubmitEventArgs e)
        {
            // Marking the submit handled keeps the search box from taking its own default submit
            // action.
            viewModel?.SetQuery(e.Query, deferPublishing: true);
            ToggleKeyboard(false);
            e.Handled = true;
        }

        /// <summary>
        /// Shows the result list only for queries of at least three trimmed characters; "ab " trims
        /// to "ab" (length 2) and shows the info panel instead.
        /// </summary>
        private void UpdateEditText(SearchView.QueryTextChangeEventArgs args)
        {
            var query = args?.NewText.Trim();
            // A new keystroke always hides an earlier no-results message until UpdateHasResults
            // decides again.
            noResultsLinearLayout.Visibility = ViewStates.Gone;
            if (string.IsNullOrEmpty(query) || query.Length < 3)
            {
                ListView.Visibility = ViewStates.Gone;
                searchInfoLinearLayout.Visibility = ViewStates.Visible;
            }
            else
            {
                ListView.Visibility = ViewStates.Visible;
                searchInfoLinearLayout.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Swaps adapters and header when the filter changes, scrolls to the start and sets the
        /// info text and button for the new mode.
        /// </summary>
        private void UpdateFilter()
        {
            ResetScroll();
            searchOverviewAdapter.NotifyDataSetChanged();
            // Once a header is attached the ListView holds a HeaderViewListAdapter wrapper, so the
            // wrapped adapter is compared instead.
            var currentAdapter = ((ListView.Adapter as HeaderViewListAdapter)?.WrappedAdapter ??
                                  ListView.Adapter);

            if (viewModel.Filter == SearchViewModel.ResultType.All)
            {
                // All results filter to all results view, replacing 
                // the search list adapter with the search overview adapter
                // and setting the ListView to use headers
                if (currentAdapter != searchOverviewAdapter)
                {
                    ListView.RemoveHeaderView(listHeaderView);
                    ListView.Adapter = searchOverviewAdapter;
                }

                searchInfoTextView.SetText(Resource.String.search_info_specific);
                searchForEverythingButton.Visibility = ViewStates.Gone;
            }
            else
            {
                // Specific filter, so replace search overview adapter with
                // search list adapter and set the ListView to use headers
                if (currentAdapter != searchListAdapter)
                {
                    ListView.AddHeaderView(listHeaderView);
                    ListView.Adapter = searchListAdapter;
                }

                // Fills the header with the total for the new category before it is shown.
                UpdateTotalInHeader();

                // The search-for-everything button returns to All mode through Back, so it is only
                // shown in a specific filter.
                searchForEverythingButton.Visibility = ViewStates.Visible;
                switch (viewModel.Filter)
                {
                    case SearchViewModel.ResultType.Channels:
                        searchInfoTextView.SetText(Resource.String.search_filter_channels);
                        break;
                    case SearchViewModel.ResultType.Playlists:
                        searchInfoTextView.SetText(Resource.String.search_filter_playlists);
                        break;
                    case SearchViewModel.ResultType.Shows:
                        searchInfoTextView.SetText(Resource.String.search_filter_shows);
                        break;
                    case SearchViewModel.ResultType.Tracks:
                        searchInfoTextView.SetText(Resource.String.search_filter_tracks);
                        break;
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread because the event may fire elsewhere, and does nothing when the
        /// fragment is detached.
        /// </summary>
        private void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            Activity?.RunOnUiThread(() =>
            {
                // Two switches run one after the other, so one property can act in both: Channels
                // in All mode is handled by the first, Channels in Channels mode by the second.
                switch (args.PropertyName)
                {
                    // Update the overview mode when certain properties change
                    // which only happens in the overview mode
                    case nameof(viewModel.Channels):
                    case nameof(viewModel.Playlists):
                    case nameof(viewModel.Shows):
                    case nameof(viewModel.Tracks):
                    case nameof(viewModel.TotalChannels):
                    case nameof(viewModel.TotalShows):
                    case nameof(viewModel.TotalTracks):
                        if (viewModel.Filter == SearchViewModel.ResultType.All)
                        {
                            ListView.SetSelectionFromTop(0, 0);
                            searchOverviewAdapter.NotifyDataSetChanged();
                        }

                        break;
                    // Update should only happen in overview mode, since
                    // channel, shows, etc. UI shows loading state there, whereas
                    // other search lists get the list adapter refreshed
                    case nameof(viewModel.Loading) when viewModel.Filter == SearchViewModel.ResultType.All:
                        UpdateLoading(viewModel.Loading, false);
                        break;
                }

                switch (args.PropertyName)
                {
                    // Playback changes redraw play and pause icons, which only appear in the
                    // overview and the tracks list.
                    case nameof(viewModel.ResumableTrack):
                    case nameof(viewModel.PlayingTrack):
                        if (viewModel.Filter == SearchViewModel.ResultType.All)
                            searchOverviewAdapter.NotifyDataSetChanged();
                        else if (viewModel.Filter == SearchViewModel.ResultType.Tracks)
                            searchListAdapter.NotifyDataSetChanged();
                        break;
                    // Each collection change reloads the list only when it matches the active
                    // filter.
                    case nameof(viewModel.Channels) when viewModel.Filter == SearchViewModel.ResultType.Channels:
                    case nameof(viewModel.Playlists) when viewModel.Filter == SearchViewModel.ResultType.Playlists:
                    case nameof(viewModel.Shows) when viewModel.Filter == SearchViewModel.ResultType.Shows:
                    case nameof(viewModel.Tracks) when viewModel.Filter == SearchViewModel.ResultType.Tracks:
                        UpdateList();
                        break;
                    // Each total updates the header and list only when it matches the active
                    // filter.
                    case nameof(viewModel.TotalChannels) when viewModel.Filter == SearchViewModel.ResultType.Channels:
                        UpdateTotalInHeader();
                        searchListAdapter.NotifyDataSetChanged();
                        break;
                    case nameof(viewModel.TotalPlaylists) when viewModel.Filter == SearchViewModel.ResultType.Playlists:
                        UpdateTotalInHeader();
                        searchListAdapter.NotifyDataSetChanged();
                        break;
                    case nameof(viewModel.TotalShows) when viewModel.Filter == SearchViewModel.ResultType.Shows:
                        UpdateTotalInHeader();
                        searchListAdapter.NotifyDataSetChanged();
                        break;
                    case nameof(viewModel.TotalTracks) when viewModel.Filter == SearchViewModel.ResultType.Tracks:
                        UpdateTotalInHeader();
                        searchListAdapter.NotifyDataSetChanged();
                        break;
                    case nameof(viewModel.HasResults):
                        UpdateHasResults();
                        break;
                    // The filter change is logged after the view switches so the logged screen
                    // matches what is shown.
                    case nameof(viewModel.Filter):
                        UpdateFilter();
                        LogFlurryEvent(viewModel.Filter);
                        break;
                }

            });
        }

        /// <summary>
        /// Sets the header text to the count for the active category, e.g. Tracks with TotalTracks
        /// 42 formats search_tracks_total with 42.
        /// </summary>
        private void UpdateTotalInHeader()
        {
            if (viewModel.Filter == SearchViewModel.ResultType.All)
                return;

            // Stays 0 only for a filter not listed below.
            var stringResId = 0;
            var total = 0;
            switch (viewModel.Filter)
            {
                case SearchViewModel.ResultType.Channels:
                    stringResId = Resource.String.search_channels_total;
                    total = viewModel.TotalChannels;
                    break;
                case SearchViewModel.ResultType.Playlists:
                    stringResId = Resource.String.search_playlists_total;
                    total = viewModel.TotalPlaylists;
                    break;
                case SearchViewModel.ResultType.Shows:
                    stringResId = Resource.String.search_shows_total;
                    total = viewModel.TotalShows;
                    break;
                case SearchViewModel.ResultType.Tracks:
                    stringResId = Resource.String.search_tracks_total;
                    total = viewModel.TotalTracks;
                    break;
            }

            listHeaderSearchHeaderTextView.SetText(Resources.GetString(stringResId, total), TextView.BufferType.Normal);
        }

        // This should management should only be performed when the 
        // Filter actually changes, so it isn't called every property changed
        private void UpdateListMode()
        {
            if (viewModel.Filter == SearchViewModel.ResultType.All)
            {
                ListView.RemoveHeaderView(listHeaderView);
                ListView.Adapter = searchOverviewAdapter;
                searchInfoTextView.SetText(Resource.String.search_info_specific);
                searchForEverythingButton.Visibility = ViewStates.Gone;
            }
            else
            {
                ListView.AddHeaderView(listHeaderView);
                ListView.Adapter = searchListAdapter;
                UpdateTotalInHeader();

                searchForEverythingButton.Visibility = ViewStates.Visible;
                switch (viewModel.Filter)
                {
                    case SearchViewModel.ResultType.Channels:
                        searchInfoTextView.SetText(Resource.String.search_filter_channels);
                        break;
                    case SearchViewModel.ResultType.Playlists:
                        searchInfoTextView.SetText(Resource.String.search_filter_playlists);
                        break;
                    case SearchViewModel.ResultType.Shows:
                        searchInfoTextView.SetText(Resource.String.search_filter_shows);
                        break;
                    case SearchViewModel.ResultType.Tracks:
                        searchInfoTextView.SetText(Resource.String.search_filter_tracks);
                        break;
                }
            }
        }

        /// <summary>
        /// Shows the list or a no-results message that names the query, for queries of at least
        /// three characters in the search box.
        /// </summary>
        private void UpdateHasResults()
        {
            // Reads the search box text, not the view model query, so it follows what the user
            // sees.
            var channel = MainActivity.SearchBoxView.Query;
            // Uses the same three-character limit as UpdateEditText, so short queries keep the
            // info panel.
            if (string.IsNullOrWhiteSpace(channel) || channel.Trim().Length < 3)
                return;

            if (viewModel.HasResults)
            {
                noResultsLinearLayout.Visibility = ViewStates.Gone;
                ListView.Visibility = ViewStates.Visible;
                return;
            }

            var stringResId = 0;
            switch (viewModel.Filter)
            {
                case SearchViewModel.ResultType.All:
                    stringResId = Resource.String.search_empty_all;
                    break;
                case SearchViewModel.ResultType.Channels:
                    stringResId = Resource.String.search_empty_channels;
                    break;
                case SearchViewModel.ResultType.Playlists:
                    stringResId = Resource.String.search_empty_playlists;
                    break;
                case SearchViewModel.ResultType.Shows:
                    stringResId = Resource.String.search_empty_shows;
                    break;
                case SearchViewModel.ResultType.Tracks:
                    stringResId = Resource.String.search_empty_tracks;
                    break;
            }

            // The query is inserted into the message and then found again to style it.
            var query = viewModel.Query;
            var text = Resources.GetString(stringResId, query);
            var span = new SpannableStringBuilder(text);
            var index = text.IndexOf(query, StringComparison.Ordinal);

            var colorSpan = new ForegroundColorSpan(Util.GetColor(Resource.Color.red, Activity));
            // The spans cover the query in the text, e.g. a 4-character query at index 15 covers
            // 15 to 19.
            var endingIndex = index + query.Length;

            span.SetSpan(colorSpan, index, endingIndex, SpanTypes.ExclusiveExclusive);

            // To keep historical typeface used
            var customTypefaceSpan = new CustomTypefaceSpan(ResourcesCompat.GetFont(Activity, Resource.Font.NunitoSans_Regular));
            span.SetSpan(customTypefaceSpan, index,
                index + query.Length, SpanTypes.ExclusiveExclusive);

            var styleSpan = new StyleSpan(TypefaceStyle.Bold);
            span.SetSpan(styleSpan, index, index + query.Length, SpanTypes.ExclusiveExclusive);

            noResultsTextView.SetText(span, TextView.BufferType.Spannable);

            noResultsLinearLayout.Visibility = ViewStates.Visible;
            ListView.Visibility = ViewStates.Gone;

            // No point in showing "show all others" button for 
            // "all" results, so show or hide based on filter mode
            noResultsAllResultsButton.Visibility = (viewModel.Filter == SearchViewModel.ResultType.All)
                ? ViewStates.Gone
                : ViewStates.Visible;
        }

        /// <summary>
        /// Counts taps on the search info icon and shows a toast for some of them after the first
        /// few.
        /// </summary>
        private void EasterEgg()
        {
            var egg = new string[]
            {
                "There's no Easter egg here.",
                "No really, nothing here.",
                "Please stop pressing me, I told you there's no easter egg.",
                "Look, you're on the search page. Don't you have something to be searching for?",
                string.Empty,
                string.Empty,
                string.Empty,
                "You can stop tapping this icon now.",
                string.Empty,
                "Stop!"
            };

            // Taps 1 to 4 give a negative index and show nothing; tap 5 shows the first message
            // and tap 14 shows "Stop!".
            easterEggCounter++;
            var egg_index = easterEggCounter - 5;
            if (egg_index > egg.Length || egg_index < 0)
                return;

            // Tap 15 puts a phrase into the search box and sets the counter to -20, so the
            // messages begin again only on the 25th tap after.
            if (egg_index == egg.Length)
            {
                MainActivity.SearchBoxView.SetQuery("U Can't Touch This", true);
                easterEggCounter = -20;
                return;
            }

            var msg = egg[easterEggCounter - 5];

            // Empty entries are silent taps within the sequence.
            if (msg != string.Empty)
                Toast.MakeText(Activity, msg, ToastLength.Short).Show();
        }

        /// <summary>
        /// Returns to the overview: the panels are set from whether a query exists, then setting
        /// Filter to All raises PropertyChanged, which runs UpdateFilter.
        /// </summary>
        private void Back()
        {
            ToggleKeyboard(false);

            noResultsLinearLayout.Visibility = ViewStates.Gone;
            var hasQuery = !string.IsNullOrWhiteSpace(viewModel.Query);
            ListView.Visibility = hasQuery ? ViewStates.Visible : ViewStates.Gone;
            searchInfoLinearLayout.Visibility = hasQuery ? ViewStates.Gone : ViewStates.Visible;
            viewModel.Filter = SearchViewModel.ResultType.All;
        }

        /// <summary>
        /// Starts the channel, collapses the player and logs tune-in events with two analytics
        /// libraries.
        /// </summary>
        private void SearchViewHelperOnChannelClicked(object sender, SearchViewHelper.ChannelClickEventArgs args)
        {
            ToggleKeyboard(false);
            Util.Go(Route.PlayChannel(args.Channel.Id));
            MainActivity.AutoExpandPlayer(false);
            FlurryHelper.TuneInEvent.LogEvent(TuneInOrigins.Search, Items.Channel);
            Com.Appsflyer.AppsFlyerLib.Instance.TrackEvent(Context, "channel_tune_in", null);
        }

        private void SearchViewHelperOnChannelInfoClicked(object sender, SearchViewHelper.ChannelClickEventArgs args)
        {
            ToggleKeyboard(false);
            Util.Go(Route.ChannelSearch(args.Channel.Id));
        }

        private void SearchViewHelperOnShowClicked(object sender, SearchViewHelper.ShowClickEventArgs args)
        {
            ToggleKeyboard(false);
            Util.Go(Route.ShowSearch(args.Show.Id));
        }

        /// <summary>
        /// Toggles the track: pauses it if playing; otherwise plays it, and only a successful start
        /// expands the player and is logged.
        /// </summary>
        private void SearchViewHelperOnTrackPlayPauseClicked(object sender, SearchViewHelper.TrackClickEventArgs args)
        {
            ToggleKeyboard(false);
            if (viewModel.IsPlaying(args.Track))
            {
                viewModel.PauseOnDemandTrack(args.Track);
                return;
            }

            if (viewModel.PlayOnDemandTrack(args.Track))
            {
                MainActivity.AutoExpandPlayer(false);
                FlurryHelper.TuneInEvent.LogEvent(TuneInOrigins.Search, Items.Track);
            }
        }

        /// <summary>
        /// Opens a popup of track actions when the more icon is selected, and closes it when the
        /// icon is deselected.
        /// </summary>
        private void SearchViewHelperOnTrackMoreClicked(object sender, SearchViewHelper.TrackClickEventArgs args)
        {
            // Safe cleanup of old popupmenu just in case
            // shut it down
            trackMorePopupMenu?.Dismiss();
            contextMenuTrack = null;

            // The icon's Selected state is read as a toggle: deselected means only close the menu.
            if (args.MoreIconImageView.Selected == false)
                return;

            contextMenuTrack = args.Track;
            trackMorePopupMenu = new PopupMenu(Activity, args.MoreIconImageView);
            trackMorePopupMenu.Inflate(Resource.Menu.track_more_actions);
            playNowItem = trackMorePopupMenu.Menu.FindItem(Resource.Id.TrackMorePlayNowItem);
            pauseItem = trackMorePopupMenu.Menu.FindItem(Resource.Id.TrackMorePauseItem);
            shareItem = trackMorePopupMenu.Menu.FindItem(Resource.Id.TrackMoreShareItem);
            // Tracks that can't play on demand get neither play nor pause; otherwise only the one
            // matching the current playback is shown.
            if (contextMenuTrack.CanPlayOnDemand())
            {
                playNowItem.SetVisible(!viewModel.IsPlaying(contextMenuTrack));
                pauseItem.SetVisible(viewModel.IsPlaying(contextMenuTrack));
            }
            else
            {
                playNowItem.SetVisible(false);
                pauseItem.SetVisible(false);
            }

            trackMorePopupMenu.MenuItemClick += TrackMoreMenuItemClicked;

            // The handler captures this call's args, so dismissing always deselects the icon that
            // opened this popup.
            trackMorePopupMenu.DismissEvent += (clickSender, dismissArgs) =>
            {
                args.MoreIconImageView.Selected = false;
                contextMenuTrack = null;
                trackMorePopupMenu.MenuItemClick -= TrackMoreMenuItemClicked;
            };

            trackMorePopupMenu.Show();
        }

        /// <summary>
        /// Works out the chosen item by comparing it with the items saved when the popup was built.
        /// </summary>
        private void TrackMoreMenuItemClicked(object sender, PopupMenu.MenuItemClickEventArgs e)
        {
            ToggleKeyboard(false);
            if (e.Item == playNowItem)
            {
                if (viewModel.PlayOnDemandTrack(contextMenuTrack))
                {
                    MainActivity.AutoExpandPlayer(false);
                    FlurryHelper.TuneInEvent.LogEvent(TuneInOrigins.Search, Items.Track);
                }

                return;
            }

            if (e.Item == pauseItem)
            {
                // Stops the audio player only if the popup track is still the one playing.
                if (viewModel.IsPlaying(contextMenuTrack))
                    androidApp.App.AudioPlayer.Stop();
                return;
            }

            if (e.Item != shareItem)
                return;

            // Copied before sharing because dismissing the popup sets contextMenuTrack to null
            // while the share helper may still call BuildShareObject.
            trackToShare = contextMenuTrack;
            ShareHelper.BuildShareIntents(BuildShareObject, Activity, "track");
            ShareHelper.StartShareActivity();
        }

        /// <summary>
        /// Builds the share text for one target and returns null when the track has no share link.
        /// </summary>
        private ShareHelper.ShareObject BuildShareObject(string networkName, string shareTarget = null)
        {
            var shareUri = trackToShare.ShareUri;
            if (shareUri == null)
                return null;

            var message = Resources.GetString(Resource.String.share_track_subject, $"{trackToShare.DisplayArtist} - {trackToShare.DisplayTitle}", networkName);
            string shareMessage;

            // The twitter target gets a helper-built message, facebook gets the bare link, and
            // other targets get the formatted message.
            if (shareTarget == "twitter")
            {
                shareMessage = ShareHelper.BuildTwitterShareMessage(Activity, Resource.String.share_track_subject,
                    $"{trackToShare.DisplayArtist} - {trackToShare.DisplayTitle}", networkName);
            }
            else if (shareTarget == "facebook")
            {
                shareMessage = shareUri.AbsoluteUri;
            }
            else
            {
                shareMessage = message;
            }

            // Every target but facebook gets the link appended after a space, since facebook's
            // message is already the link.
            if (shareTarget != "facebook")
            {
                shareMessage += " " + shareUri.AbsoluteUri;
            }

            // A message over 100 characters is rebuilt with the artist name only, and this shorter
            // text is passed as the second ShareObject argument.
            if (message.Length > 100)
                message = Resources.GetString(Resource.String.share_track_subject, trackToShare.Artist.Name, networkName);

            return new ShareHelper.ShareObject(shareMessage, message);
        }

        /// <summary>
        /// Setting Filter raises PropertyChanged, which swaps to the single-category list through
        /// UpdateFilter.
        /// </summary>
        private void SearchOverviewAdapterOnViewMoreClicked(object sender, SearchOverviewListAdapter.ViewMoreClickEventArgs args)
        {
            ToggleKeyboard(false);
            viewModel.Filter = args.ResultType;
        }

        /// <summary>
        /// Showing works by focusing the search box; hiding clears focus only when it holds focus,
        /// and the null checks apply to hiding only.
        /// </summary>
        private void ToggleKeyboard(bool show)
        {
            if (show)
            {
                MainActivity.SearchBoxView.RequestFocus(FocusSearchDirection.Forward);
            }
            else if (MainActivity?.SearchBoxView?.HasFocus == true)
            {
                MainActivity.SearchBoxView.ClearFocus();
            }
        }

        /// <summary>
        /// Keeps the current cached values when a key is missing from the bundle.
        /// </summary>
        private void LoadCachedData(BaseBundle bundle)
        {
            cachedQuery = bundle.GetString(QueryKey, cachedQuery);
            // The filter is saved as int and cast back to the enum here.
            cachedFilter = (SearchViewModel.ResultType)bundle.GetInt(FilterKey, (int)cachedFilter);
        }

        /// <summary>
        /// Takes the live values from the view model for OnSaveInstanceState and for the next view.
        /// </summary>
        private void CacheData()
        {
            cachedQuery = viewModel.Query;
            cachedFilter = viewModel.Filter;
        }

        /// <summary>
        /// Channels, Shows and Playlists log their full-list screen; every other filter, Tracks and
        /// All included, logs the overview screen.
        /// </summary>
        private void LogFlurryEvent(SearchViewModel.ResultType resultType)
        {
            switch (resultType)
            {
                case SearchViewModel.ResultType.Channels:
                    OpenScreenEvent.LogEvent(SearchScreens.FullListChannels);
                    break;
                case SearchViewModel.ResultType.Shows:
                    OpenScreenEvent.LogEvent(SearchScreens.FullListShows);
                    break;
                case SearchViewModel.ResultType.Playlists:
                    OpenScreenEvent.LogEvent(SearchScreens.FullListPlaylists);
                    break;
                default:
                    OpenScreenEvent.LogEvent(SearchScreens.Overview);
                    break;
            }
                
        }
    }
}
