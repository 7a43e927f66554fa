/*
 * Shows a grid of channels, either every channel or the channels of one style filter (with
 * "popular" handled specially), and offers a premium upsell to members without premium. The
 * constructors record the list mode, and style fragments also store their title and style key in
 * Arguments. OnCreate builds the ChannelsViewModel, OnCreateView restores those arguments,
 * resolves the filter and builds the adapter, grid and premium headers. Selecting the page
 * subscribes to app and view-model events, and unselecting or destroying the view unsubscribes.
 * Those events funnel into PopulateList, which swaps the adapter items on the UI thread. Scroll
 * position, selection, subscription state and the member's premium flag are shared fields that
 * these paths read and update in turn.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Android.OS;
using Android.Widget;
using Android.Views;
using static IxsaZo.ViewModels.ChannelsViewModel;
using static IxsaZo.Api.IxsaZoAPI;
using IxsaZo.ViewModels;
using IxsaZo.Playback;
using IxsaZo.Android.Adapters;
using IxsaZo.Android.UI;
using IxsaZo.Android.Views;
using IxsaZo.Android.Support;
using IxsaZo.Support;
using Android.Support.V7.Widget;
using Android.Content.Res;
using Android.Content;
using IxsaZo.Api;
using IxsaZo.Logging;
using Com.Appsflyer;
using Java.Lang;
using Math = System.Math;

namespace IxsaZo.Android.Fragments
{
    /// <summary>
    /// Registers its grid for context menus, while a long-press on a cell opens a
    /// ChannelCellContextMenu dialog from the adapter. Many members are virtual, and
    /// FavoritesListFragment is detected with a type check in two places, so subclasses reuse this
    /// flow with their own list.
    /// </summary>
    public class ChannelsListFragment: ContentFragment, View.IOnCreateContextMenuListener
    {
        /// <summary>
        /// Only used by UpdateHeaderView when the list view is not an AdvancedGridRecyclerView.
        /// There a list of, say, 6 channels (6 &lt; 7) gets the dummy header instead of the
        /// expanded upsell header.
        /// </summary>
        const int MinimumLengthForExpandedBanner = 7;
        
        // gotta share this number between code and the style XML :)
        const float HalfTileDivider = 0.5f;
        /// <summary>
        /// Converted with DpToPx to give the adapter's ImagePadding and the starting cell padding
        /// in the grid size calculation.
        /// </summary>
        const float CellPaddingDp = HalfTileDivider;

        /// <summary>
        /// Bundle keys for the title and the style key. The style constructor writes both,
        /// OnSaveInstanceState writes only the title, and RestoreBundleParams reads both.
        /// </summary>
        const string TitleKey = "ChannelsListFragment.Title";
        const string StyleKeyKey = "ChannelsListFragment.StyleKey";

        /// <summary>
        /// Cleared by RestoreBundleParams for any style other than "popular". Combined with
        /// memberHasPremium in OnCreateView, it decides whether the adapter shows the premium row.
        /// </summary>
        bool showPremiumHeader = true;

        protected View PremiumHeader { get; set; }
        protected TextView ContractedPremiumBannerLabel { get; set; }
        protected ProgressBar LoadingProgressBar { get; set; }
        public ChannelListAdapter ChannelsListAdapter { get; private set; }
        protected ChannelsViewModel ViewModel { get; set; }

        /// <summary>
        /// Comes from ViewModel.AllChannels, ViewModel.FavoriteChannels or StyleFilter.Channels
        /// depending on mode. In style mode it stays null until the filter has been found.
        /// </summary>
        protected List<Channel> ChannelsList { get; set; }
        protected IxsaZoApplication App { get; set; }

        readonly Logger logger = LogManager.GetLogger("ChannelsListFragment");

        /// <summary>
        /// Together with savedTopPosition, this holds the first visible adapter position and its
        /// pixel offset. SaveListPosition fills them, and InitLayoutManager replays them through
        /// ScrollToPositionWithOffset.
        /// </summary>
        protected int SavedIndex { get; set; }
        protected AdvancedRecyclerView ChannelsListView { get; set; }
        /// <summary>
        /// Passed to Route.PlayChannel when a channel is tapped. The style constructor overrides it
        /// to Style after the chained constructor sets All.
        /// </summary>
        protected IxsaZo.Playback.AudioPlayer.ChannelListContext ListContext { get; set; }

        /// <summary>
        /// PopulateList and UpdateChannelsList refuse to work in all-channels mode unless this is
        /// true. SelectFragmentPage sets it, and so does OnCreateView when a style filter is found.
        /// </summary>
        protected bool IsSelected { get; private set; }

        /// <summary>
        /// Alternative header given to the adapter by UpdateHeaderView. While it is the adapter's
        /// header, TopItemVisible keeps the contracted banner strip visible whatever the scroll
        /// position.
        /// </summary>
        View premiumDummyHeader;
        /// <summary>
        /// A missing member session counts as premium (the "?? true" in OnCreateView and
        /// AppOnPropertyChanged), so no upsell shows without a session.
        /// </summary>
        bool memberHasPremium;
        RecyclerView.LayoutManager layoutManager;
        /// <summary>
        /// The handler for "AllChannels" view-model changes compares Key against
        /// AllChannelsFragmentKey, so only the all-channels fragment reacts to them.
        /// </summary>
        const string AllChannelsFragmentKey = "allChannels";
        const string PopularChannelsFragmentKey = "popularChannels";
        IxsaZo.Android.Views.StoreDependentTextView upsellHeaderLabel;
        TextView upsellMainLabel;
        StoreDependentButton expandedUpgradeButton;
        Application androidApp;

        int savedTopPosition;
        /// <summary>
        /// Makes SetupSubscriptions and TeardownSubscriptions idempotent, so repeated selection
        /// never adds a handler twice and repeated teardown never removes one that was not added.
        /// </summary>
        bool subscribed;
        Action populateListAction;
        /// <summary>
        /// Set when selection was requested before OnCreate ran (App still null), or when
        /// OnCreateView found a style filter. OnCreateView clears it and posts the deferred
        /// selection.
        /// </summary>
        bool selectWhenViewCreated;

        /// <summary>
        /// Default mode is the full channel list under the all-channels key with the All list
        /// context. A non-null styleFilter is stored but is re-resolved from the view model in
        /// OnCreateView.
        /// </summary>
        public ChannelsListFragment(int layoutId = Resource.Layout.fragment_channels,
                                    string key = AllChannelsFragmentKey,
                                    IxsaZo.Playback.AudioPlayer.ChannelListContext listContext 
                                    = IxsaZo.Playback.AudioPlayer.ChannelListContext.All,
                                    IxsaZoAPI.ChannelFilter styleFilter = null) : base(layoutId, key)
        {
            ListContext = listContext;
            StyleFilter = styleFilter;
        }

        /// <summary>
        /// Key becomes the popular key only for "popular" and null for any other style. Title and
        /// style go into Arguments so RestoreBundleParams can recover them in OnCreateView.
        /// </summary>
        public ChannelsListFragment(string title, string style):
                    this(layoutId: Resource.Layout.fragment_channels,
                         key: style == "popular" 
                              ? PopularChannelsFragmentKey 
                              : null,
                         AudioPlayer.ChannelListContext.All,
                         null)
        {
            // A fresh Bundle replaces any existing Arguments. The title is stored only when given,
            // while the style key is always written, even when null.
            Arguments = new Bundle();
            if (title != null)
            {
                Arguments.PutString(TitleKey, title);
            }
            Arguments.PutString(StyleKeyKey, style);

            // Set directly as well as in Arguments, so OnCreate already sees a style fragment and
            // skips preloading the all-channels list.
            StyleKey = style;
            ListContext = AudioPlayer.ChannelListContext.Style;
        }

        /// <summary>
        /// Parameterless form used when the fragment is built without arguments. It produces the
        /// same all-channels setup as the defaulted constructor.
        /// </summary>
        public ChannelsListFragment(): this (layoutId: Resource.Layout.fragment_channels,
                                             key: AllChannelsFragmentKey,
                                             listContext: AudioPlayer.ChannelListContext.All,
                                             styleFilter: null)
        {
        }

        /// <summary>
        /// Resolved from the view model by StyleKey through FindFilterInViewModel, and null until
        /// the filters load. TuneInOrigin, TopItemVisible and PopulateList also branch on it.
        /// </summary>
        IxsaZoAPI.ChannelFilter StyleFilter { get; set; }
        string StyleKey { get; set; }

        /// <summary>
        /// The ViewModel is created here, and OnCreateView, the subscriptions and OnDestroy all use
        /// it, so OnCreate must run before any of them.
        /// </summary>
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Kept for UpdateTrialStatus, which checks the store the app was installed from.
            androidApp = (Application)Activity.Application;

            App = IxsaZoApplication.Instance;
            ViewModel = new ChannelsViewModel();

            if ( StyleKey == null)
            {
                ChannelsList = ViewModel.AllChannels;
            }
        }
        
        /// <summary>
        /// With no filter the origin is AllChannels, with key "popular" it is PopularChannels, and
        /// with any other key it is StyleChannels.
        /// </summary>
        protected virtual FlurryHelper.TuneInOrigins TuneInOrigin
        {
            get
            {
                if (StyleFilter == null)
                {
                    return FlurryHelper.TuneInOrigins.AllChannels;
                }
                else
                {
                    return StyleFilter.Key == "popular" ? FlurryHelper.TuneInOrigins.PopularChannels : FlurryHelper.TuneInOrigins.StyleChannels;
                }
            }
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            // Runs after OnDestroyView, where TeardownSubscriptions has already removed this
            // fragment's handlers from the view model.
            ViewModel.Dispose();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            // NOTE:  OnCreateView is called before OnActivityCreated, so be careful accessing
            // anything in the activity until then
            RestoreBundleParams(Arguments);

            // Has to follow RestoreBundleParams, because the style key may only become known from
            // Arguments. Returns null while the view model's filters are not loaded.
            StyleFilter = FindFilterInViewModel();

            if (StyleKey != null)
            {
                // A found filter supplies the list and marks the page as selected. The full
                // selection is deferred until the view exists, through selectWhenViewCreated
                // below.
                if (StyleFilter != null)
                {
                    ChannelsList = StyleFilter.Channels;
                    IsSelected = true;

                    selectWhenViewCreated = true;

                    // The popular list keeps the title from Arguments, while other styles take the
                    // filter's display name.
                    if (StyleKey != "popular")
                    {
                        Title = StyleFilter.Name;
                    }
                }
                else if (ViewModel.ChannelFilters != null)
                {
                    // Channels in the playlist no longer exist. so pop this fragment;
                    FragmentManager.PopBackStack();
                }
            }
            else
            {
                ChannelsList = ViewModel.AllChannels;
            }

            // The contracted strip, the expanded header and its button all route taps to
            // ClickedPremium.
            ContractedPremiumBannerLabel = this.FindViewById<TextView>(Resource.Id.channels_list_premium_strip);
            ContractedPremiumBannerLabel.Click += (sender, args) =>
            {
                ClickedPremium();
            };

            // The adapter must exist before InitChannelsListView, which attaches it to the grid
            // and sets its ImageSize and SpanCount while building the layout manager.
            InitChannelsListAdapter();

            InitChannelsListView();

            // Both headers are inflated against the grid for layout parameters but not attached.
            // UpdateHeaderView decides which one the adapter gets.
            PremiumHeader = LayoutInflater.From(Activity).Inflate(Resource.Layout.listitem_channels_premium, ChannelsListView, false);
            premiumDummyHeader = LayoutInflater.From(Activity).Inflate(Resource.Layout.fragment_channels_nopremium, ChannelsListView, false);

            PremiumHeader.Click += (sender, args) =>
            {
                ClickedPremium();
            };

            upsellHeaderLabel = PremiumHeader.FindViewById<StoreDependentTextView>(Resource.Id.channels_list_premium_header);
            upsellMainLabel = PremiumHeader.FindViewById<TextView>(Resource.Id.channels_list_premium_message);
            expandedUpgradeButton = PremiumHeader.FindViewById<StoreDependentButton>(Resource.Id.channels_list_premium_button);
            expandedUpgradeButton.Click += (sender, args) =>
            {
                ClickedPremium();
            };

            // UpdateHeaderView needs the adapter and both headers, so it can only run after they
            // exist.
            UpdateHeaderView();

            // ShowPremium is true only for non-premium members in the all-channels or popular
            // list. While it is on, adapter positions are shifted by one row (see
            // ViewModelOnChannelPropertyChanged).
            memberHasPremium = this.App.MemberSession?.Member.PremiumIsActive() ?? true;
            ChannelsListAdapter.ShowPremium = !memberHasPremium && showPremiumHeader;

            // Must come after the upsell labels and the button are looked up, because
            // UpdateTrialStatus writes their texts.
            UpdateTrialStatus();

            // Style fragments with a resolved filter subscribe at once. The all-channels fragment
            // waits for SelectFragmentPage.
            if (IsSelected)
            {
                SetupSubscriptions();
            }

            // Treats the top as visible only when SavedIndex is 0 or below. For example,
            // SavedIndex 0 hides the strip unless the dummy header is in use.
            TopItemVisible(null, SavedIndex < 1);

            if (selectWhenViewCreated)
            {
                selectWhenViewCreated = false;
                // Post runs the selection after the view has been attached, and the Activity check
                // drops it if the fragment was detached in the meantime.
                RootView.Post(() =>
                {
                    if (Activity == null)
                    {
                        return;
                    }

                    SelectFragmentPage();
                    UpdateChannelsList();
                });
            }

            return this.RootView;
        }

        public override void OnDestroyView()
        {
            // Unsubscribes before the views are torn down, so later app or view-model events
            // cannot reach released views.
            TeardownSubscriptions();
            base.OnDestroyView();
        }

        /// <summary>
        /// A null App means OnCreate has not run yet, so the update is deferred through
        /// selectWhenViewCreated. The all-channels fragment needs to be selected first, and a style
        /// fragment needs its filter. Otherwise the list is re-read and handed to PopulateList.
        /// </summary>
        public virtual void UpdateChannelsList()
        {
            if (App == null)
            {
                selectWhenViewCreated = true;
                return;
            }

            if (!IsSelected && StyleKey == null)
            {
                return;
            }

            if (StyleKey != null)
            {
                if (StyleFilter != null)
                {
                    ChannelsList = StyleFilter.Channels;
                }
                else
                {
                    return;
                }
            }
            else
            {
                ChannelsList = ViewModel.AllChannels;
            }

            PopulateList(ChannelsList, ViewModel.CurrentPlayingChannel);
        }

        public override void OnResume()
        {
            base.OnResume();

            // Refreshes the list and activates the view model only while the main content is
            // visible. MainActivityOnContentVisibilityChanged keeps Active in step afterwards.
            if (MainActivity.ContentVisible)
            {
                UpdateChannelsList();

                if (ViewModel != null)
                {
                    ViewModel.Active = true;
                }
            }
        }

        public override void OnPause()
        {
            base.OnPause();

            if (ViewModel != null)
            {
                ViewModel.Active = false;
            }

        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            // Note:  We should probably restore from saved instance state, but we need to check
            // to make sure this the saved instance happens when the user clicks layer on an audio
            // notification and navigates to a category that disappeared without the user explicitly
            // clicking back or switching categories.
            RestoreBundleParams(savedInstanceState);
        }

        /// <summary>
        /// A null bundle is a no-op, and absent keys leave the current values alone. Any resolved
        /// style key other than "popular" turns off the premium header. OnActivityCreated calls
        /// this again with the saved state, so saved values win over Arguments.
        /// </summary>
        void RestoreBundleParams(Bundle bundle)
        {
            if (bundle == null)
            {
                return;
            }

            if (bundle.ContainsKey(TitleKey))
            {
                Title = bundle.GetString(TitleKey);
            }

            if (bundle.ContainsKey(StyleKeyKey))
            {
                StyleKey = bundle.GetString(StyleKeyKey);
            }

            if (StyleKey != null && StyleKey != "popular")
            {
                showPremiumHeader = false;
            }
        }

        /// <summary>
        /// Only the title is saved here, so the style key is recovered from Arguments on
        /// recreation.
        /// </summary>
        public override void OnSaveInstanceState(Bundle outState)
        {
            outState.PutString(TitleKey, Title);

            base.OnSaveInstanceState(outState);
        }

        /// <summary>
        /// Defers when App is still null, as UpdateChannelsList does. Otherwise it marks the page
        /// selected, subscribes and retries the filter lookup if it failed earlier, then refreshes
        /// the list.
        /// </summary>
        public virtual void SelectFragmentPage()
        {
            if (App == null)
            {
                selectWhenViewCreated = true;
                return;
            }

            IsSelected = true;
            // Re-reads App.DisplayNowPlayingInfo on every selection, not only when the adapter is
            // created.
            ChannelsListAdapter.ExpandNowPlayingInfo = App.DisplayNowPlayingInfo;

            SetupSubscriptions();

            if (StyleKey != null && StyleFilter == null)
            {
                StyleFilter = FindFilterInViewModel();
            }

            UpdateChannelsList();
        }

        /// <summary>
        /// The scroll position is saved before unsubscribing, so reselection and later list
        /// rebuilds can restore it.
        /// </summary>
        public virtual void UnselectFragmentPage()
        {
            IsSelected = false;
            SaveListPosition();
            TeardownSubscriptions();
        }

        /// <summary>
        /// Handlers run on the UI thread and are dropped if the fragment has no Activity. Each case
        /// either replaces ChannelsList when the change concerns this fragment or returns from the
        /// lambda. "CurrentlyAiringOnChannels" only redraws the cells. A null or empty list leaves
        /// the current items on screen, and otherwise the list and the header are rebuilt.
        /// </summary>
        protected virtual void ViewModelOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            Activity?.RunOnUiThread(() =>
            {
                switch (args.PropertyName)
                {
                    case "AllChannels":
                        if (Key == AllChannelsFragmentKey)
                        {
                            ChannelsList = ViewModel.AllChannels;
                        }
                        else
                        {
                            return;
                        }
                        break;
                    case "FavoriteChannels":
                        if (this is FavoritesListFragment)
                        {
                            ChannelsList = ViewModel.FavoriteChannels;
                        }
                        else
                        {
                            return;
                        }
                        break;
                    // Style fragments re-resolve their filter from the newly loaded filters.
                    // Without a filter there is nothing to show, so the handler stops.
                    case "ChannelFilters":
                        if (StyleKey != null)
                        {
                            StyleFilter = FindFilterInViewModel();
                        }

                        if (StyleFilter == null)
                        {
                            return;
                        }

                        ChannelsList = StyleFilter.Channels;
                        break;
                    case "CurrentlyAiringOnChannels":
                        ChannelsListAdapter?.NotifyDataSetChanged();
                        return;
                }
                if (ChannelsList == null || (ChannelsList?.Count ?? 0) == 0)
                {
                    return;
                }

                PopulateList(ChannelsList, ViewModel.CurrentPlayingChannel);
                UpdateHeaderView();
            });
        }

        /// <summary>
        /// On a "CurrentTrack" change only the matching cell is redrawn. With ShowPremium on, a
        /// channel at list index 4 is adapter position 5. A channel that is not in this list is
        /// ignored.
        /// </summary>
        protected virtual void ViewModelOnChannelPropertyChanged(object sender, Channel.ChannelPropertyChangedEventArgs args)
        {
            Activity?.RunOnUiThread(() =>
            {
                switch (args.PropertyName)
                {
                    case "CurrentTrack":
                        if (ChannelsListAdapter != null && ChannelsList != null)
                        {
                            var headerOffset = ChannelsListAdapter.ShowPremium ? 1: 0;
                            var channelIndex = ChannelsList.FindIndex(c => c.Id == args.Channel.Id);
                            if (channelIndex < 0)
                            {
                                return;
                            }
                            ChannelsListAdapter.NotifyItemChanged(channelIndex + headerOffset);
                        }
                        break;
                }
            });
        }      

        /// <summary>
        /// Needs an attached Activity. It also needs a selected page or an existing style filter,
        /// so style fragments refresh even when unselected. The scroll position is captured before
        /// the items are swapped, and the swap itself is a full adapter refresh on the UI thread.
        /// </summary>
        protected void PopulateList(List<Channel> channels, Channel currentChannel)
        {
            if (Activity == null)
            {
                return;
            }

            if (!IsSelected && StyleFilter == null)
            {
                return;
            }

            SaveListPosition();
            
            if (populateListAction != null)
            {
                ChannelsListView.RemoveCallbacks(populateListAction);
            }
            
            Activity.RunOnUiThread(() =>
            {
                ChannelsListAdapter.Items = channels;
                ChannelsListAdapter.NotifyDataSetChanged();
            });
        }

        /// <summary>
        /// The info flag sends the user to the channel detail route. A plain tap starts playback
        /// with this list's context and the filter key (null for all channels), then logs the
        /// tune-in.
        /// </summary>
        protected void ChannelOnClicked(object sender, ChannelListAdapter.ChannelClickEventArgs e)
        {
            if (e.Info)
            {
                logger.Info("Channel {0} info icon tapped. Navigating to channel detail", e.Channel.Key);
                Util.Go(Route.ChannelSearch(e.Channel.Id));
            }    
            else
            {
                logger.Info("Channel {0} tapped. Tuning in.", e.Channel.Key);
                Util.Go(Route.PlayChannel(e.Channel.Id, ListContext, StyleFilter?.Key));
                LogAnalyticsTuneInEvent();
            }
        }

        /// <summary>
        /// The first event records where the tune-in came from through TuneInOrigin. The second
        /// sends a fixed event name with an empty parameter map.
        /// </summary>
        protected void LogAnalyticsTuneInEvent()
        {
            FlurryHelper.TuneInEvent.LogEvent(TuneInOrigin, FlurryHelper.Items.Channel);

            var parameter = new Dictionary<string, Java.Lang.Object>();
            AppsFlyerLib.Instance.TrackEvent(Context, "channel_tune_in", parameter);
        }

        /// <summary>
        /// Subscribes to app, view-model and channel changes. The content-visibility event is only
        /// hooked while an Activity is attached, and TeardownSubscriptions applies the same check
        /// when unhooking.
        /// </summary>
        void SetupSubscriptions()
        {
            if (!subscribed)
            {
                App.PropertyChanged += AppOnPropertyChanged;
                ViewModel.PropertyChanged += ViewModelOnPropertyChanged;
                ViewModel.ChannelPropertyChanged += ViewModelOnChannelPropertyChanged;
                if (Activity != null)
                {
                    MainActivity.ContentVisibilityChanged += MainActivityOnContentVisibilityChanged;
                }
                subscribed = true;
            }
        }

        void TeardownSubscriptions()
        {
            if (subscribed)
            {
                App.PropertyChanged -= AppOnPropertyChanged;
                ViewModel.PropertyChanged -= ViewModelOnPropertyChanged;
                ViewModel.ChannelPropertyChanged -= ViewModelOnChannelPropertyChanged;

                if (Activity != null)
                {
                    MainActivity.ContentVisibilityChanged -= MainActivityOnContentVisibilityChanged;
                }
                subscribed = false;
            }
        }

        /// <summary>
        /// ChannelsList may still be null here in style mode. The fifth argument is false only for
        /// FavoritesListFragment. ImagePadding is the 0.5dp cell padding converted to whole pixels.
        /// </summary>
        void InitChannelsListAdapter()
        {
            ChannelsListAdapter = new ChannelListAdapter(this,
                                                         ChannelsList, 
                                                         null, 
                                                         ViewModel.CurrentlyAiringOnChannels,
                                                         !(this is FavoritesListFragment),
                                                         true);
            
            ChannelsListAdapter.ExpandNowPlayingInfo = App.DisplayNowPlayingInfo;
            ChannelsListAdapter.HasStableIds = true;
            ChannelsListAdapter.ImagePadding = (int)DpToPx(CellPaddingDp);
            ChannelsListAdapter.ChannelClicked += ChannelOnClicked;
            ChannelsListAdapter.ChannelLongClicked += (sender, args) =>
            {
                ChannelCellContextMenu.Create(args.Channel.Id, args.IsLive)
                                      .Show(FragmentManager, "channel_cell_context_menu");
            };
        }

        /// <summary>
        /// The adapter is attached before any layout manager exists. TopItemVisible runs here
        /// before the headers and premium state are set, and OnCreateView calls it again once they
        /// are ready.
        /// </summary>
        void InitChannelsListView()
        {
            ChannelsListView = FindViewById<AdvancedRecyclerView>(Resource.Id.channels_grid);
            ChannelsListView.SetAdapter(ChannelsListAdapter);
            
            TopItemVisible(null, true);

            // Initialize empty view, which is basically a loading spinner
            LoadingProgressBar = FindViewById<ProgressBar>(Resource.Id.channels_list_progress_bar);
            // The progress bar acts as the grid's empty view and starts hidden.
            ChannelsListView.EmptyView = LoadingProgressBar;
            ChannelsListView.EmptyView.Visibility = ViewStates.Gone;

            RegisterForContextMenu(ChannelsListView);

            ChannelsListView.AddOnScrollListener(new AdvancedRecyclerView.AdvancedOnScrollListener());

            InitLayoutManager();
        }

        /// <summary>
        /// If the grid has no width yet, this method registers itself as the global-layout callback
        /// and builds a provisional manager from the screen width. Once the grid is measured, the
        /// callback is cleared and the final manager is built. Only that final pass hooks the
        /// TopItemVisible property listener. Both passes restore SavedIndex and savedTopPosition.
        /// </summary>
        void InitLayoutManager()
        {
            var gridView = ChannelsListView as AdvancedGridRecyclerView;

            var layoutManagerNotInitialized = false;
            if (gridView.Width == 0)
            {
                ChannelsListView.ViewTreeGlobalLayoutCallback = InitLayoutManager;
                layoutManagerNotInitialized = true;
            }
            else
            {
                ChannelsListView.ViewTreeGlobalLayoutCallback = null;
            }

            layoutManager = CreateGridLayoutManager();
            ChannelsListView.SetLayoutManager(layoutManager);

            ((GridLayoutManager)layoutManager).ScrollToPositionWithOffset(SavedIndex, savedTopPosition);

            if (layoutManagerNotInitialized)
            {
                return;
            }

            ChannelsListView.PropertyChanged += (s, args) =>
            {
                if (args.PropertyName == "TopItemVisible")
                {
                    TopItemVisible(s, ChannelsListView.TopItemVisible);
                }
            };
        }

        /// <summary>
        /// Sizes cells so that spanCount images plus padding fill the grid width, then stores the
        /// size and span count on the adapter before creating the manager with a matching span-size
        /// lookup.
        /// </summary>
        GridLayoutManager CreateGridLayoutManager()
        {
            var minimumCellWidth = Resources.GetDimensionPixelSize(Resource.Dimension.channels_list_image_diameter);

            var cellPaddingPx = DpToPx(CellPaddingDp);

            var maxSpans = Resources.GetInteger(Resource.Integer.channels_max_grid_spans);
            var width = ChannelsListView.MeasuredWidth;
            // A grid that has not been laid out falls back to the full display width.
            if (ChannelsListView.Width == 0)
            {
                logger.Warn("Error if List View Width zero!");
                width = Resources.DisplayMetrics.WidthPixels;
            }

            // Column count is the widest whole number of minimum-size cells that fit, capped by
            // channels_max_grid_spans. Example: width 1080px, minimum cell 300px, cap 4 gives 3
            // spans. A width narrower than one cell still gets 1 span.
            var spanCount = GridUtils.GetColumnsCount(width, minimumCellWidth, maxSpans);
            // width/spanCount is integer division. With 1080px, 3 spans and 480 dpi (3 px per dp,
            // so 1.5px padding), this gives 360 - 3 = 357.
            var imageSize = width/spanCount - cellPaddingPx*2f;

            // Two half dividers make 3px at 480 dpi, and each of the 3 spans gives up a third, so
            // 357 becomes 356.
            var halfTileDividerPx = DpToPx(HalfTileDivider)*2;
            imageSize -= halfTileDividerPx/spanCount;

            // properly center content
            cellPaddingPx = (width - (imageSize*spanCount))/((spanCount*2) + 2);

            ChannelsListAdapter.ImageSize = (int) imageSize;
            ChannelsListAdapter.SpanCount = spanCount;

            var layoutManager = new GridLayoutManager(Activity, spanCount);
            layoutManager.SetSpanSizeLookup(new AdvancedSpanSizeLookup(ChannelsListAdapter, spanCount));
            return layoutManager;
        }

        /// <summary>
        /// At 320 dpi this gives 2 px per dp, so CellPaddingDp (0.5) becomes 1px. The density is
        /// first cast to an int.
        /// </summary>
        float DpToPx(float dp)
        {
            // Height and width is based on 160 dpi (1 dp = 1 pixel on 160 dpi screen)
            var pixelsPerDp =  (int)Resources.DisplayMetrics.DensityDpi / 160f;
            return dp * pixelsPerDp;
        }

        /// <summary>
        /// The offset is the first child's top minus the manager's top padding, and it goes
        /// negative when that row is partly scrolled off. For example, a top of 10 with padding 30
        /// gives -20. A manager that is not a grid is treated as a LinearLayoutManager.
        /// </summary>
        void SaveListPosition()
        {
            // happens if this is the first time the fragment is becoming visible
            if (layoutManager == null)
            {
                savedTopPosition = 0;
                SavedIndex = 0;
                return;
            }

            var topChild = layoutManager.GetChildAt(0);
            savedTopPosition =  0;
            if (topChild != null) 
            { 
                savedTopPosition = topChild.Top - layoutManager.PaddingTop;
            }

            var gridlm = layoutManager as GridLayoutManager;
            if (gridlm != null)
            {
                SavedIndex = gridlm.FindFirstVisibleItemPosition();
                return;
            }
            var lm = (LinearLayoutManager) layoutManager;
            SavedIndex = lm.FindFirstVisibleItemPosition();
        }

        /// <summary>
        /// A change to "InAppProducts" only refreshes the upsell texts. A change to "MemberSession"
        /// recomputes the premium flag and rebuilds the list only when the flag actually flipped
        /// and the adapter already holds items.
        /// </summary>
        void AppOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "InAppProducts")
            {
                UpdateTrialStatus();
            }
            else if (args.PropertyName == "MemberSession")
            {
                var oldMemberHasPremium = memberHasPremium;
                memberHasPremium = App.MemberSession?.Member.PremiumIsActive() ?? true;
                if (oldMemberHasPremium == memberHasPremium)
                {
                    return;
                }

                if (ChannelsListAdapter?.Items == null)
                {
                    return;
                }

                PopulateList(ChannelsListAdapter.Items, ViewModel.CurrentPlayingChannel);
            }
        }

        /// <summary>
        /// The strip is hidden for premium members, for style lists other than popular, and for an
        /// empty list. With the dummy header it is always shown. Otherwise it shows only once the
        /// top has scrolled away, so a true listTopIsVisible hides it.
        /// </summary>
        protected void TopItemVisible(object sender, bool listTopIsVisible)
        {
            if (memberHasPremium || 
                (StyleFilter != null && StyleFilter.Key != "popular") || 
                (ChannelsList?.Count ?? 0) == 0)
            {
                ContractedPremiumBannerLabel.Visibility = ViewStates.Gone;
                return;
            }

            if (ChannelsListAdapter?.HeaderView == premiumDummyHeader)
            {
                ContractedPremiumBannerLabel.Visibility = ViewStates.Visible;
            }
            else
            {
                ContractedPremiumBannerLabel.Visibility 
                    = listTopIsVisible ? ViewStates.Gone : ViewStates.Visible;
            }
        }

        /// <summary>
        /// Keeps the view model active only while the main content is visible, and a missing
        /// MainActivity counts as not visible.
        /// </summary>
        void MainActivityOnContentVisibilityChanged(object sender, EventArgs e)
        {
            if (ViewModel == null)
            {
                return;
            }

            ViewModel.Active = MainActivity?.ContentVisible ?? false;
        }

        /// <summary>
        /// Trial wording is used only when the member is trial-eligible and the app came from
        /// Google Play. Otherwise the store-dependent views get both their AndroidText and
        /// AmazonText variants, and plain labels get the generic upgrade text.
        /// </summary>
        protected void UpdateTrialStatus()
        {
            if (App.MobileTrialEligible && androidApp.AppStore == Application.AppStores.GooglePlay)
            {
                upsellHeaderLabel.Text = GetString(Resource.String.start_trial_header_google);
                upsellMainLabel.Text = GetString(Resource.String.start_trial_upsell_body_google);
                expandedUpgradeButton.Text = GetString(Resource.String.start_trial);
                ContractedPremiumBannerLabel.Text = GetString(Resource.String.start_trial);
            }
            else
            {
                upsellHeaderLabel.AndroidText = GetString(Resource.String.upgrade_now_header);
                upsellHeaderLabel.AmazonText = GetString(Resource.String.upgrade_now_header_amazon);
                upsellMainLabel.Text = GetString(Resource.String.ad_free_upgrade);
                expandedUpgradeButton.AndroidText = GetString(Resource.String.upgrade_now);
                expandedUpgradeButton.AmazonText = GetString(Resource.String.upgrade_now_amazon);
                ContractedPremiumBannerLabel.Text = GetString(Resource.String.upgrade_now);
            } 
        }

        /// <summary>
        /// Shared by all three premium tap targets. The analytics event depends on trial
        /// eligibility, and both paths then navigate to the premium route.
        /// </summary>
        void ClickedPremium()
        {
            if (App.MobileTrialEligible)
            {
                FlurryHelper.StartTrialTappedEvent.LogEvent(FlurryHelper.PremiumOrigins.ChannelsGrid);
            }
            else
            {
                FlurryHelper.PremiumBannerTappedEvent.LogEvent(FlurryHelper.PremiumOrigins.ChannelsGrid);
            }

            Util.Go(Route.Premium);
        }

        /// <summary>
        /// An AdvancedGridRecyclerView always keeps the expanded header. Any other list view
        /// switches to the dummy header in landscape or below MinimumLengthForExpandedBanner
        /// channels. For example, 6 channels in portrait gets the dummy header.
        /// </summary>
        protected void UpdateHeaderView()
        {
            var gridView = ChannelsListView as AdvancedGridRecyclerView;
            var header = PremiumHeader;
            if (gridView == null)
            {
                if (Resources.Configuration.Orientation == global::Android.Content.Res.Orientation.Landscape ||
                    (ChannelsList?.Count ?? 0) < MinimumLengthForExpandedBanner)
                {
                    header = premiumDummyHeader;
                }
            }
            ChannelsListAdapter.HeaderView = header;
        }

        /// <summary>
        /// Returns null when there is no style key or the filters are not loaded yet, and callers
        /// treat null as "not available yet". "popular" maps to the view model's popular filter.
        /// Other keys need an exact, case-sensitive match, and a missing key is logged as a
        /// warning.
        /// </summary>
        IxsaZoAPI.ChannelFilter FindFilterInViewModel()
        {
            if (StyleKey == null)
            {
                return null;
            }

            if (ViewModel.ChannelFilters == null)
            {
                logger.Info("GetChannels: Channel filters not loaded yet.");
                return null;
            }

            if (StyleKey == "popular")
            {
                return ViewModel.PopularChannelFilter;
            }

            var styleFilter = ViewModel.ChannelFilters.Find((filter) => filter.Key.Equals(StyleKey));
            if (styleFilter != null)
            {
                return styleFilter;
            }

            logger.Warn("GetChannels: Couldn't find channel filter for key {0}", StyleKey);

            return null;
        }
    }
}
