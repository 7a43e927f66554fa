/*
 * Runs the main screen: one content area whose fragments are swapped by key or by instance, and a
 * player fragment. On phones the player sits in a sliding-up panel; on tablets it sits beside the
 * content. Navigation is a drawer or a bottom bar, chosen by config, and the activity also carries
 * the search and cast menu items and launches the app's modal dialogs. The navigation methods keep
 * their own list of back-stack entries in step with the support fragment manager, so the back key
 * can rebuild the previous screen, and that list survives recreation through the saved-instance
 * bundle. PlayerStatus is the one entry point for panel state, and the panel callbacks feed
 * changes back into the player fragment and the navigation control. Deep links arriving in intents
 * are stored in OnNewIntent and routed in OnResume once the app reports ready.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Gms.AppIndexing;
using Android.Gms.Cast.Framework;
using Android.Gms.Common;
using Android.Gms.Common.Apis;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V4.Content.Res;
using Android.Support.V4.View;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Android.Support.V7.App;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using IxsaZo.Playback;
using IxsaZo.Android.Billing;
using IxsaZo.Android.Fragments;
using IxsaZo.Android.Support;
using IxsaZo.Android.UI;
using IxsaZo.Annotations;
using IxsaZo.Api;
using IxsaZo.Logging;
using IxsaZo.Support;
using static IxsaZo.Support.FlurryHelper;
using Com.Mopub.Common.Privacy;
using Com.Sothree.Slidinguppanel;
using MoPub.MobileAds;
using AlertDialog = Android.Support.V7.App.AlertDialog;
using SearchView = Android.Widget.SearchView;
using FragmentTransaction = Android.Support.V4.App.FragmentTransaction;
using Channel = IxsaZo.Api.IxsaZoAPI.Channel;
using ChannelFilter = IxsaZo.Api.IxsaZoAPI.ChannelFilter;
using Playlist = IxsaZo.Api.IxsaZoAPI.Playlist;

namespace IxsaZo.Android.Activities
{
    /// <summary>
    /// SingleTask launch mode means a new intent aimed at an existing instance arrives through
    /// OnNewIntent instead of creating a second activity. AdjustNothing stops the window resizing
    /// for the soft keyboard, so the keyboard listener registered in OnCreate handles the player
    /// instead.
    /// </summary>
    [Activity(LaunchMode = LaunchMode.SingleTask, WindowSoftInputMode = SoftInput.AdjustNothing)]
    [MetaData("android.app.searchable", Resource = "@xml/searchable")]
    public class MainActivity : BaseActivity
    {
        /// <summary>
        /// Intent actions matched in OnNewIntent. The channel and event id extras are read with -1
        /// as the "not supplied" value.
        /// </summary>
        public const string ActionChannelDetail = "com.ixsazo.di.MainActivity.ActionChannelDetail";
        public const string ActionTuneIn = "com.ixsazo.di.MainActivity.ActionTuneIn";
        public const string ActionTuneInToEvent = "com.ixsazo.di.MainActivity.ActionTuneInToEvent";
        public const string ActionExit = "com.ixsazo.di.MainActivity.ActionExit";
        public const string ExtraChannelId = "channelId";
        public const string ExtraEventId = "eventId";
        /// <summary>
        /// Extras read and then removed in OnNewIntent; the stored URLs are routed in OnResume.
        /// </summary>
        public const string ExtraIncomingUrlKey = "incoming_url";
        public const string ExtraIncomingTargetUrlKey = "incoming_target_url";
        /// <summary>
        /// OnNewIntent reads this extra and acts only when its value equals FragmentPremiumKey,
        /// opening the premium screen.
        /// </summary>
        public const string FragmentKey = "Fragment";
        public const string FragmentPremiumKey = "Premium";
        /// <summary>
        /// Bundle keys written in OnSaveInstanceState and read back in OnCreate or
        /// OnRestoreInstanceState.
        /// </summary>
        private const string KeyBackStack = "MainActivity.BackStack";
        private const string KeyShowNavigationToggle = "MainActivity.ShowNavigationToggle";
        private const string KeyDrawerIndicatorEnabled = "MainActivity.DrawerIndicatorEnabled";
        private const string ExtraPanelExpandedState = "panelExpandedState";
        private readonly IxsaZo.Logging.Logger logger = LogManager.GetLogger(nameof(MainActivity));
        /// <summary>
        /// Raised from a posted callback in PanelStateChanged, so it fires only on phones, where
        /// the sliding panel exists.
        /// </summary>
        public event EventHandler PlayerExpanded;

        public event EventHandler PlayerCollapsed;

        /// <summary>
        /// Either a DrawerNavigation or a BottomNavigation, created at the start of OnCreate. The
        /// ShowNavigationToggle, DrawerIndicatorEnabled and OnBackPressed members dereference it,
        /// so it must exist before any of them runs.
        /// </summary>
        private BaseNavigation mainBaseNavigation;
        /// <summary>
        /// Raw requested values. The public properties AND them with TopNavigationEnabled, so under
        /// bottom navigation the effective value is always false whatever is stored here.
        /// </summary>
        private bool showNavigationToggle = true;
        private bool drawerIndicatorEnabled = true;
        private GoogleApiClient googleApiClient;

        private View playerSpaceView;
        private FrameLayout playerFrameLayout;
        private ViewGroup toolbarsLinearLayout;
        private PlayerFragment playerFragment;

        /// <summary>
        /// Set by tune-in intents when the app setting asks to open the player, then consumed and
        /// cleared in the next OnResume.
        /// </summary>
        private bool expandPlayerOnResume;
        /// <summary>
        /// True when a navigation collapsed an expanded phone player through
        /// CollapsePlayerIfNeeded(true); the next successful back step re-expands the player and
        /// clears it.
        /// </summary>
        private bool expandPlayerAfterBackAction;

        /// <summary>
        /// Parallel record of the navigation history, whose last element is the current screen.
        /// Entries flagged IsMainFragment are top-level screens, and NavigateInternal pops
        /// everything above the newest one.
        /// </summary>
        private List<FragmentBackStackEntry> backStackEntries;

        private IMenuItem castMenuItem;
        /// <summary>
        /// Maps each view that AddToToolbar put into an extra tablet toolbar to that toolbar, so
        /// RemoveFromToolbar can take the whole toolbar out again.
        /// </summary>
        private Dictionary<View, ViewGroup> activeToolbars;
        /// <summary>
        /// Player state captured when the soft keyboard appears and restored when it hides.
        /// </summary>
        private PlayerVisibility playerStatusBeforeOpeningKeyboard;

        private Dialog ratingNagDialog;
        private bool ratingNagShown;
        /// <summary>
        /// Cached player state. It is authoritative only in tablet mode; on phones the getter
        /// overwrites it from the panel on every read. Its default, 0, is Closed.
        /// </summary>
        private PlayerVisibility playerStatus;
        private string incomingUrl;
        private string incomingTargetUrl;
        /// <summary>
        /// Pending purchase request: null means none. An empty string means "buy the default
        /// product", because BuyProductSKU stores a null sku as empty and
        /// IapManagerOnPropertyChanged turns it back into null.
        /// </summary>
        private string skuToBuyAfterProductsLoad;

        private RelativeLayout overlay;
        private DialogManager dialogManager;
        private bool newUser;
        private DialogLauncher dialogLauncher;
        /// <summary>
        /// Receives GrantConsent or RevokeConsent from UpdatePersonalizedAdsConsent whenever the
        /// data preferences change.
        /// </summary>
        private PersonalInfoManager mopubPersonalInfoManager;

        public MainActivity()
        {
        }

        /// <summary>
        /// Constructor used by the Xamarin runtime when it wraps an already existing Java instance
        /// of this activity.
        /// </summary>
        public MainActivity(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Consumed by StartIndex, which clears it once indexing has started, so each URI is
        /// indexed at most once; while it is null, StartIndex does nothing.
        /// </summary>
        public global::Android.Net.Uri LatestAppUri { get; set; }

        public global::Android.Gms.AppIndexing.Action CurrentIndexingAction { get; set; }

        /// <summary>
        /// Set in InitNavigation from whether the inflated layout contains the left navigation
        /// drawer container.
        /// </summary>
        public bool IsTabletMode { get; private set; }

        public ContentFragment ActiveFragment { get; private set; }

        public InAppPurchaseManager IapManager { get; private set; }

        public SlidingUpPanelLayout SlidingUpPanelLayout { get; private set; }

        public IMenuItem SearchMenuItem { get; private set; }

        public SearchView SearchBoxView { get; private set; }

        public event EventHandler<SearchView.QueryTextChangeEventArgs> SearchQueryChanged;

        public event EventHandler<SearchView.QueryTextSubmitEventArgs> SearchQuerySubmitted;

        public event EventHandler SearchClick;

        public event EventHandler ContentVisibilityChanged;

        /// <summary>
        /// On phones the content counts as visible only while the player panel is collapsed or
        /// hidden; on tablets it is always visible.
        /// </summary>
        public bool ContentVisible => IsTabletMode
                                      || PlayerStatus == PlayerVisibility.Collapsed
                                      || PlayerStatus == PlayerVisibility.Closed;

        public PlayerVisibility PlayerStatus
        {
            get
            {
                if (IsTabletMode)
                {
                    return playerStatus;
                }

                // Phone mapping: Hidden reads as Closed and Collapsed as Collapsed. Any other
                // panel state, including a panel being dragged, reads as Expanded, so the getter
                // never returns Expanding.
                var state = SlidingUpPanelLayout.GetPanelState();
                playerStatus = state == SlidingUpPanelLayout.PanelState.Hidden ? PlayerVisibility.Closed
                               : state == SlidingUpPanelLayout.PanelState.Collapsed ? PlayerVisibility.Collapsed
                               : PlayerVisibility.Expanded;

                return playerStatus;
            }
            // The player fragment is told first and the cache updated. Tablets stop there because
            // they have no panel; phones map the value back to a panel state (Expanding, like
            // Expanded, maps to PanelState.Expanded).
            set
            {
                playerFragment.ToggleExpanded(value, IsTabletMode);
                playerStatus = value;

                if (IsTabletMode)
                {
                    return;
                }

                var panelState = value == PlayerVisibility.Collapsed ? SlidingUpPanelLayout.PanelState.Collapsed
                                 : value == PlayerVisibility.Closed ? SlidingUpPanelLayout.PanelState.Hidden
                                 : SlidingUpPanelLayout.PanelState.Expanded;

                // The panel is only changed when it differs from the target, so assigning the
                // current state is a no-op for the panel.
                if (SlidingUpPanelLayout.GetPanelState() != panelState)
                {
                    SlidingUpPanelLayout.SetPanelState(panelState);
                }
            }
        }

        /// <summary>
        /// Writes are ignored until playerFragment has been found or created in OnCreate, so any
        /// save attempted before that leaves the flag false.
        /// </summary>
        private bool ExpandPlayerAfterBackAction
        {
            set
            {
                if (playerFragment != null)
                {
                    expandPlayerAfterBackAction = value;
                }
            }
        }

        /// <summary>
        /// The setter stores the raw flag but applies the effective getter value to the action bar
        /// home, up and home-button settings. Under bottom navigation all three are therefore
        /// always turned off.
        /// </summary>
        public bool ShowNavigationToggle
        {
            private get => showNavigationToggle && mainBaseNavigation.TopNavigationEnabled;
            set
            {
                showNavigationToggle = value;
                SupportActionBar.SetDisplayShowHomeEnabled(ShowNavigationToggle);
                SupportActionBar.SetDisplayHomeAsUpEnabled(ShowNavigationToggle);
                SupportActionBar.SetHomeButtonEnabled(ShowNavigationToggle);
            }
        }

        /// <summary>
        /// Under bottom navigation the setter does nothing, not even storing the value. Otherwise
        /// it calls HideControl with 100 to show the drawer indicator or 0 to hide it.
        /// </summary>
        public bool DrawerIndicatorEnabled
        {
            get => drawerIndicatorEnabled && mainBaseNavigation.TopNavigationEnabled;
            set
            {
                if (!mainBaseNavigation.TopNavigationEnabled)
                {
                    return;
                }

                drawerIndicatorEnabled = value;
                mainBaseNavigation.HideControl(drawerIndicatorEnabled ? 100 : 0);
            }
        }

        public DialogLauncher DialogLauncherInstance { get; private set; }

        /// <summary>
        /// Only changes the alpha of the toolbar's children, to 1.0 or 0.2. It does not disable
        /// touch or clicks.
        /// </summary>
        private bool ToolbarEnabled
        {
            set
            {
                for (var i = 0; i < Toolbar.ChildCount; ++i)
                {
                    Toolbar.GetChildAt(i).Alpha = value ? 1.0f : 0.2f;
                }
            }
        }

        /// <summary>
        /// A null session or member makes the comparison with true fail, so the result is false;
        /// premium must also be enabled in config.
        /// </summary>
        private bool IsMemberPremium => Config.Instance.PremiumEnabled && App.MemberSession?.Member?.PremiumIsActive() == true;

        /// <summary>
        /// Checks run in a fixed order. An open navigation control closes first. When offline, the
        /// back key only shows an error. An expanded phone player collapses. The active fragment
        /// may consume the event. Only after all that is the activity's own history stepped back.
        /// </summary>
        public override void OnBackPressed()
        {
            if (mainBaseNavigation.CloseControl())
            {
                return;
            }

            if (!AvailableNetwork)
            {
                if (IsTabletMode)
                {
                    ShowInternetError();
                }
                else
                {
                    // Phones route the error through the player fragment, because
                    // ShowInternetError does nothing outside tablet mode.
                    playerFragment.ShowPlayerInternetError();
                }

                return;
            }

            if (CollapsePlayerIfNeeded()
                || ActiveFragment != null && ActiveFragment.OnBackPressed())
            {
                return;
            }

            // With two or more entries the previous screen sits at Count - 2. For example,
            // [channels, premium, detail] steps back to premium.
            if (backStackEntries.Count > 1)
            {
                var backStackEntry = backStackEntries.ElementAt(backStackEntries.Count - 2);
                // The fragment is found by tag, or rebuilt with MakeFragment. That returns null
                // for keys that are not main screens, in which case ActiveFragment becomes null
                // and UpdateInterfaceForCurrentFragment does nothing.
                ContentFragment fragment = (ContentFragment)SupportFragmentManager.FindFragmentByTag(backStackEntry.Key) ?? MakeFragment(backStackEntry.Key);

                // Fragments opened with NavigateTo(ContentFragment) are on the fragment manager's
                // back stack and are popped. Main screens opened by NavigateInternal are not, so
                // they are restored with a direct Replace instead.
                if (SupportFragmentManager.BackStackEntryCount > 0)
                {
                    SupportFragmentManager.PopBackStack();
                }
                else if (fragment != null)
                {
                    SupportFragmentManager.BeginTransaction().Replace(Resource.Id.root_content, fragment, backStackEntry.Key).CommitAllowingStateLoss();
                }

                // The current screen's entry is dropped only after the previous one has been read.
                backStackEntries.RemoveAt(backStackEntries.Count - 1);

                ActiveFragment = fragment;
                UpdateInterfaceForCurrentFragment();

                FragmentManager.ExecutePendingTransactions();

                // Ends app indexing for the screen being left. StopIndex is async void and is not
                // awaited.
                StopIndex();

                // Re-expands the phone player that the last forward navigation collapsed, then
                // clears the request.
                if (!IsTabletMode && expandPlayerAfterBackAction)
                {
                    PlayerStatus = PlayerVisibility.Expanded;
                    ExpandPlayerAfterBackAction = false;
                }
            }
            else
            {
                // With one entry or none there is nothing to rebuild, so the base back behaviour
                // runs after indexing is stopped.
                StopIndex();
                base.OnBackPressed();
            }
        }

        /// <summary>
        /// The drawer toggle must see configuration changes to keep its indicator in step; bottom
        /// navigation ignores them.
        /// </summary>
        public override void OnConfigurationChanged(Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            mainBaseNavigation.OnConfigurationChanged(newConfig);
        }

        /// <summary>
        /// The navigation control gets the first chance, so the drawer toggle can handle the home
        /// button before the base activity sees it.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (mainBaseNavigation.OnOptionsItemSelected(item))
            {
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// There are two paths. Without a toolbars container, or without padding, the view goes
        /// into the main Toolbar. Otherwise, on layouts with the container, a fresh sub-toolbar is
        /// inflated, the view is centered inside a full-width horizontal layout, and the pair is
        /// recorded in activeToolbars. The returned toolbar is whichever one now hosts the view.
        /// </summary>
        public global::Android.Support.V7.Widget.Toolbar AddToToolbar(View view, bool addPadding)
        {
            // If we are not in tablet mode, just use the main toolbar.
            if (toolbarsLinearLayout == null || !addPadding)
            {
                if (addPadding)
                {
                    // -2 is wrap-content for both dimensions. The left margin of one padding
                    // increment applies only when padding is requested and no toolbars container
                    // exists.
                    var layoutParams = new global::Android.Support.V7.Widget.Toolbar.LayoutParams(-2, -2);
                    layoutParams.SetMargins(Resources.GetDimensionPixelSize(Resource.Dimension.default_padding_increment), 0, 0, 0);

                    view.LayoutParameters = layoutParams;
                }

                Toolbar.AddView(view);
                return Toolbar;
            }

            // Create a new toolbar to put in the linear layout.
            var toolbar = LayoutInflater.Inflate(Resource.Layout.toolbar_subview, null, false)
                .FindViewById<global::Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbarSubview);
            toolbar.SetContentInsetsRelative(0, 0);

            // -1 is match-parent width and -2 is wrap-content height, so each extra toolbar spans
            // the container as a new row.
            var newLayoutParams = new LinearLayout.LayoutParams(-1, -2);
            toolbar.LayoutParameters = newLayoutParams;

            AdjustToolbarHeight(toolbar);

            // Create a linear layout inside the toolbar to put the view in.
            var linearLayout = new LinearLayout(this)
            {
                LayoutParameters = new global::Android.Support.V7.Widget.Toolbar.LayoutParams(-1, -2),
                Orientation = global::Android.Widget.Orientation.Horizontal,
            };
            linearLayout.SetGravity(GravityFlags.CenterHorizontal);

            linearLayout.AddView(view);
            toolbar.AddView(linearLayout);
            toolbarsLinearLayout.AddView(toolbar);
            // Dictionary.Add throws if the same view is added this way twice without an
            // intervening RemoveFromToolbar.
            activeToolbars.Add(view, toolbar);

            return toolbar;
        }

        /// <summary>
        /// Removing a view that is not in the main Toolbar has no effect. When an extra toolbar
        /// exists, it is removed from the container and the view is detached from its inner layout
        /// so it can be added again later. Removing an absent key from the dictionary is a no-op.
        /// </summary>
        public void RemoveFromToolbar(View view)
        {
            Toolbar.RemoveView(view);
            // Remove the empty toolbar if we added a new one.
            if (toolbarsLinearLayout != null && activeToolbars.ContainsKey(view))
            {
                toolbarsLinearLayout.RemoveView(activeToolbars[view]);
                (view.Parent as ViewGroup)?.RemoveView(view);
            }

            activeToolbars.Remove(view);
        }

        /// <summary>
        /// An existing search fragment is reused, and isAdded tells NavigateInternal so it can
        /// refresh in place instead of stacking a duplicate entry. The search string is set before
        /// navigation so the fragment sees it when it runs.
        /// </summary>
        public void NavigateToSearch(string search)
        {
            ContentFragment fragment = (ContentFragment)SupportFragmentManager.FindFragmentByTag("search");
            bool wasInCorrectFragmentAdded = fragment != null;

            fragment = fragment ?? MakeFragment("search");

            if (fragment == null)
            {
                logger.Error("NavigateToSearch somehow screwed up, not doing anything.");
                return;
            }

            ((SearchFragment)fragment).OverridenSearchString = search;
            NavigateInternal("search", fragment, wasInCorrectFragmentAdded);
        }

        /// <summary>
        /// The player is collapsed first while recording whether it had been expanded. Purchase
        /// states other than Idle, Succeeded and Failed divert the premium key to an intermediate
        /// screen instead of the premium page.
        /// </summary>
        public void NavigateTo(string key)
        {
            CollapsePlayerIfNeeded(true);

            if (key == "premium"
                && IapManager.State != InAppPurchaseManager.PurchaseState.Idle
                && IapManager.State != InAppPurchaseManager.PurchaseState.Succeeded
                && IapManager.State != InAppPurchaseManager.PurchaseState.Failed)
            {
                // Only Processing and ApiFailed have screens here; any other in-flight state
                // leaves navigation unchanged.
                switch (IapManager.State)
                {
                    case InAppPurchaseManager.PurchaseState.Processing:
                        NavigateTo(new PremiumProcessingFragment());
                        break;
                    case InAppPurchaseManager.PurchaseState.ApiFailed:
                        NavigateTo(new PaymentFailedFragment());
                        break;
                }

                return;
            }

            // Only keys known to MakeFragment produce a new fragment, so a key that is neither
            // already added nor a main screen is logged and ignored.
            ContentFragment fragment = (ContentFragment)SupportFragmentManager.FindFragmentByTag(key);
            bool wasInCorrectFragmentAdded = fragment != null;

            fragment = fragment ?? MakeFragment(key);

            if (fragment == null)
            {
                logger.Error("NavigateTo used with string key for a non main-nav fragment ({0}), not doing anything.", key);
                return;
            }

            NavigateInternal(key, fragment, wasInCorrectFragmentAdded);
        }

        /// <summary>
        /// Switches between top-level screens. Under drawer navigation, selecting the screen that
        /// is already active just closes the drawer, while bottom navigation skips that check so
        /// reselecting a tab refreshes it. Main screens are replaced without AddToBackStack;
        /// OnBackPressed relies on that when it chooses between PopBackStack and Replace.
        /// </summary>
        public void NavigateInternal(string key, ContentFragment fragment, bool isAdded)
        {
            // Collapse the player first
            CollapsePlayerIfNeeded();

            if (!Config.Instance.UsesBottomNavigation && ActiveFragment != null && ActiveFragment.Key == fragment.Key)
            {
                mainBaseNavigation.CloseControl();

                logger.Info("NavigateTo {0}: fragment already active, not navigating.", key);
                return;
            }

            // "Pop" back to the first fragment.
            var removeCount = backStackEntries
                .AsEnumerable()
                .Reverse()
                .TakeWhile(e => !e.IsMainFragment)
                .Count();

            for (var i = 0; i < removeCount; ++i)
            {
                backStackEntries.RemoveAt(backStackEntries.Count - 1);
                StopIndex();
                SupportFragmentManager.PopBackStack();
            }

            var transaction = SupportFragmentManager.BeginTransaction();

            // We want to replace and get fresh data if the current fragment is already added.
            if (isAdded)
            {
                // Remove any occurance of this fragment in our back stack, because we are already refreshing data
                if (backStackEntries.AsEnumerable().Any(e => e.Key == key))
                {
                    foreach (var entry in backStackEntries.AsEnumerable().Reverse().TakeWhile(e => e.Key != key).ToList())
                    {
                        backStackEntries.Remove(entry);
                    }
                }

                transaction.Replace(Resource.Id.root_content, fragment, key);

                // Appends a main entry only when the list is empty or ends with a different key,
                // so the same screen is never recorded twice in a row.
                if (backStackEntries.Count == 0 || !backStackEntries.Last().Key.Equals(key))
                {
                    backStackEntries.Add(new FragmentBackStackEntry
                    {
                        Key = key,
                        IsMainFragment = true,
                    });
                }
                // A reused premium screen has ReturnAfterPurchase cleared, whatever an earlier
                // navigation had set.
                if (fragment is PremiumFragment premiumFragment)
                {
                    premiumFragment.ReturnAfterPurchase = false;
                }
            }
            else
            {
                // A freshly made fragment always gets a new main entry appended.
                transaction.Replace(Resource.Id.root_content, fragment, key);

                backStackEntries.Add(new FragmentBackStackEntry
                {
                    Key = key,
                    IsMainFragment = true,
                });
            }

            // A plain Commit throws if the activity has already saved its state; this path offers
            // no state-loss option.
            transaction.Commit();

            ActiveFragment = fragment;
            UpdateInterfaceForCurrentFragment();

            mainBaseNavigation.CloseControl();

            // Applies the replacement immediately so the new fragment is attached before any
            // caller continues.
            SupportFragmentManager.ExecutePendingTransactions();
        }

        /// <summary>
        /// Opens a detail screen and pushes it on the fragment manager's back stack, so
        /// OnBackPressed can pop it. The entry key and fragment tag are fragment.ToString(), which
        /// is what OnBackPressed looks up, while the main-screen test uses fragment.Key.
        /// </summary>
        public void NavigateTo(ContentFragment fragment, bool finishCurrent = false, bool allowStateLoss = false)
        {
            logger.Debug($"Attempt navigating to: {fragment.Key}. Allow state loss: {allowStateLoss}");

            if (finishCurrent)
            {
                FinishCurrentFragment();
            }

            CollapsePlayerIfNeeded(true);

            // Equality is decided by the fragment's own EqualsToFragment, not by reference, so a
            // new instance for the same content is ignored.
            if (ActiveFragment != null && ActiveFragment.EqualsToFragment(fragment))
            {
                logger.Info("NavigateTo fragment {0}: fragment already active, not navigating.", fragment.Key);
                return;
            }

            var isMainFragment = NavResourceHelper.MainFragmentKeys.ToList().Contains(fragment.Key);
            var key = fragment.ToString();

            StartIndex(key);

            FragmentTransaction transaction = SupportFragmentManager.BeginTransaction()
                .Replace(Resource.Id.root_content, fragment, key)
                .AddToBackStack(fragment.ToString());

            // allowStateLoss lets callers commit even after the state has been saved, at the cost
            // of losing this transaction if the activity is recreated.
            if (allowStateLoss)
            {
                transaction.CommitAllowingStateLoss();
            }
            else
            {
                transaction.Commit();
            }

            // The entry is recorded after the commit. Its IsMainFragment flag decides whether a
            // later NavigateInternal pops it.
            backStackEntries.Add(new FragmentBackStackEntry
            {
                Key = key,
                IsMainFragment = isMainFragment,
            });

            ActiveFragment = fragment;

            UpdateInterfaceForCurrentFragment();

            mainBaseNavigation.CloseControl();

            SupportFragmentManager.ExecutePendingTransactions();
        }

        /// <summary>
        /// async void, so callers continue at once. CurrentIndexingAction is cleared only after
        /// EndAsync completes, so a quick second call can see the old action too.
        /// </summary>
        public async void StopIndex()
        {
            if (CurrentIndexingAction != null)
            {
                await AppIndex.AppIndexApi.EndAsync(googleApiClient, CurrentIndexingAction);
                CurrentIndexingAction = null;
            }
        }

        /// <summary>
        /// Ends any previous action without waiting, then indexes the current screen only when both
        /// a URI and a key are present. The view action is built around a Thing named after the
        /// key, and LatestAppUri is cleared after StartAsync so the next screen needs a new URI.
        /// </summary>
        public async void StartIndex(string key)
        {
            StopIndex();

            if (LatestAppUri == null || key == null)
            {
                return;
            }

            var url = LatestAppUri;
            var thing = new Thing.Builder()
                .SetName(key)
                .SetDescription("Content from IxsaZo")
                .SetUrl(url)
                .Build();

            var action = new global::Android.Gms.AppIndexing.Action.Builder("http://schema.org/ViewAction")
                .SetObject(thing)
                .SetActionStatus("http://schema.org/CompletedActionStatus")
                .Build();

            // JavaCast rewraps the built object as the AppIndexing Action type that StartAsync and
            // EndAsync expect.
            CurrentIndexingAction = action.JavaCast<global::Android.Gms.AppIndexing.Action>();
            await AppIndex.AppIndexApi.StartAsync(googleApiClient, CurrentIndexingAction);
            LatestAppUri = null;
        }

        /// <summary>
        /// The hardware search key opens the search screen and is reported as handled; every other
        /// key goes to the base class.
        /// </summary>
        public override bool OnKeyUp(Keycode keyCode, KeyEvent keyEvent)
        {
            if (keyCode == Keycode.Search)
            {
                NavigateTo("search");
                return true;
            }

            return base.OnKeyUp(keyCode, keyEvent);
        }

        /// <summary>
        /// The base menu must contain both the search and the cast items. The cast button stays
        /// visible only when a GoogleCaster exists, which is then given the item's media route
        /// provider.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            if (!base.OnCreateOptionsMenu(menu))
            {
                return false;
            }

            SearchMenuItem = menu.FindItem(Resource.Id.search);
            SearchMenuItem.SetVisible(true);
            SetupSearchMenu();
            castMenuItem = menu.FindItem(Resource.Id.menuCast);
            // Setup google cast for this menu item.
            if (GoogleCaster != null)
            {
                GoogleCaster.ActionProvider = MenuItemCompat.GetActionProvider(castMenuItem).JavaCast<global::Android.Support.V7.App.MediaRouteActionProvider>();
            }
            else
            {
                castMenuItem.SetVisible(false);
            }

            return true;
        }

        /// <summary>
        /// Respects the open-player-on-tune-in setting unless the caller overrides it, and only
        /// expands from Closed or Collapsed. For example, re-tuning the current channel passes
        /// true, so the player expands even with the setting off. The explanatory alert is queued
        /// only while the app still asks for it.
        /// </summary>
        public void AutoExpandPlayer(bool ignoreTuneInSetting = false)
        {
            if (!App.OpenPlayerOnTuneIn && !ignoreTuneInSetting)
            {
                return;
            }

            if (PlayerStatus != PlayerVisibility.Closed
                && PlayerStatus != PlayerVisibility.Collapsed)
            {
                return;
            }

            PlayerStatus = PlayerVisibility.Expanded;

            if (App.ShouldShowOpenPlayerAlert)
            {
                DialogManager.Instance.LaunchDialogNext(DialogManager.DialogType.ExpandedPlayer);
            }
        }

        public void RadioTuneIn(
            Channel channel,
            AudioPlayer.ChannelListContext listContext = AudioPlayer.ChannelListContext.All,
            ChannelFilter styleFilter = null)
        {
            logger.Info("RadioTuneIn: channel: {0}, listContext: {1}, styleFilter: {2}", channel.Key, listContext, styleFilter?.Key);

            // A repeat tune-in to the channel already loaded forces the player open; a different
            // channel follows the user setting.
            var isSameChannel = App.AudioPlayer.CurrentChannel != null &&
                                App.AudioPlayer.CurrentChannel.Id == channel.Id;

            AutoExpandPlayer(isSameChannel);

            logger.Debug("RadioTuneIn: about to request preroll if necessary");
            // Playback is not started here; the request is bundled and handed to the interstitial
            // dispatcher, which decides about any preroll first.
            AndroidApp.InterstitialAdDispatcher.RadioTuneIn(new AudioPlayer.PlayChannelBundle(channel, listContext, styleFilter));
        }

        /// <summary>
        /// If either product list is still null, the sku is parked (null becomes an empty string)
        /// and retried from IapManagerOnPropertyChanged. Otherwise the premium route is opened
        /// first. With an sku, subscriptions are searched and then consumables; without one, the
        /// first subscription is used. A missing product is only logged, leaving the user on the
        /// premium page.
        /// </summary>
        public void BuyProductSKU(string sku = null)
        {
            // Check for premium products already being loaded.
            if (IapManager.AvailableSubscriptions == null || IapManager.AvailableConsumables == null)
            {
                logger.Debug("Products not loaded yet, deferring purchase");
                skuToBuyAfterProductsLoad = sku ?? string.Empty;
                return;
            }

            Util.Go(Route.Premium);

            var product = sku != null
                ? IapManager.AvailableSubscriptions?.FirstOrDefault(p => p.ProductId == sku)
                  ?? IapManager.AvailableConsumables?.FirstOrDefault(p => p.ProductId == sku)
                : IapManager.AvailableSubscriptions?.FirstOrDefault();

            if (product != null)
            {
                if (sku != null)
                {
                    logger.Info("Purchasing product '{0}' from deep link", sku);
                }
                else
                {
                    logger.Info("Purchasing default product from deep link");
                }

                IapManager.BuyProduct(this, product);
            }
            else
            {
                if (sku != null)
                {
                    logger.Error("No product with id '{0}', going to premium page", sku);
                }
                else
                {
                    logger.Error("No default product, going to premium page");
                }
            }
        }

        /// <summary>
        /// Only tablets show the activity-level error; phones rely on the player fragment's own
        /// error view.
        /// </summary>
        public override void ShowInternetError()
        {
            if (!IsTabletMode)
            {
                return;
            }

            base.ShowInternetError();
        }

        /// <summary>
        /// Acts only on a phone with an expanded player. The return value tells OnBackPressed
        /// whether the back key was used up by collapsing. With savePlayerState, the flag is also
        /// overwritten when no collapse happened, which clears an earlier re-expand request.
        /// </summary>
        public bool CollapsePlayerIfNeeded(bool savePlayerState = false)
        {
            var needsCollapse = PlayerStatus == PlayerVisibility.Expanded && !IsTabletMode;
            if (needsCollapse)
            {
                PlayerStatus = PlayerVisibility.Collapsed;
            }

            if (savePlayerState)
            {
                ExpandPlayerAfterBackAction = needsCollapse;
            }

            return needsCollapse;
        }

        /// <summary>
        /// Order matters here. The layout is chosen by config. Collections and the indexing client
        /// come before anything can navigate. The navigation object exists before the saved flags
        /// are applied. The player fragment and event subscriptions are set up before the launch
        /// intent is processed. DialogLauncherInstance is created last, before OnResume
        /// dereferences it.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            OnCreate(savedInstanceState, Config.Instance.UsesBottomNavigation ? Resource.Layout.main_activity_bottom : Resource.Layout.main_activity);

            backStackEntries = new List<FragmentBackStackEntry>();
            activeToolbars = new Dictionary<View, ViewGroup>();
            googleApiClient = new GoogleApiClient.Builder(this).AddApi(AppIndex.APP_INDEX_API).Build();

            mainBaseNavigation = !Config.Instance.UsesBottomNavigation ? (BaseNavigation)new DrawerNavigation() : new BottomNavigation();
            // Opening the navigation shows the active fragment's title and notifies the fragment;
            // closing only notifies it.
            mainBaseNavigation.OnMainNavToggled += open =>
            {
                if (open)
                {
                    ToolbarTitle = ActiveFragment.Title;
                    ActiveFragment.OnMainNavOpened();
                }
                else
                {
                    ActiveFragment.OnMainNavClosed();
                }
            };
            // Selecting the item for the screen already shown does nothing; other keys go through
            // NavigateTo(string).
            mainBaseNavigation.NavItemSelected += key =>
            {
                if (ActiveFragment?.Key != key)
                {
                    NavigateTo(key);
                }
            };

            // Without a saved value, both flags default to true under drawer navigation and false
            // under bottom navigation.
            drawerIndicatorEnabled = savedInstanceState != null ? savedInstanceState.GetBoolean(KeyDrawerIndicatorEnabled, !Config.Instance.UsesBottomNavigation) : !Config.Instance.UsesBottomNavigation;
            showNavigationToggle = savedInstanceState != null ? savedInstanceState.GetBoolean(KeyShowNavigationToggle, !Config.Instance.UsesBottomNavigation) : !Config.Instance.UsesBottomNavigation;
            skuToBuyAfterProductsLoad = savedInstanceState?.GetString(nameof(skuToBuyAfterProductsLoad));

            InitActionBar(false, !showNavigationToggle);

            // The toolbars container exists only in some layouts. When it is null, AddToToolbar
            // always uses the main toolbar.
            toolbarsLinearLayout = FindViewById<ViewGroup>(Resource.Id.toolbars);

            playerSpaceView = FindViewById(Resource.Id.player_space);
            overlay = FindViewById<RelativeLayout>(Resource.Id.overlay);
            // Touching the overlay shows the internet error; since ShowInternetError acts only in
            // tablet mode, this has an effect only there.
            overlay?.Also(self =>
                self.Touch += (a, b) =>
                {
                    ShowInternetError();
                });

            if (App.KeepScreenOn)
            {
                Window.AddFlags(WindowManagerFlags.KeepScreenOn);
            }

            new MoPubConversionTracker(this).ReportAppOpen();
            AndroidApp.InterstitialAdDispatcher.OnCreate(this);
            AndroidApp.CurrentMainActivity = this;

            InitNavigation(savedInstanceState);

            // The keyboard listener is attached to the sliding panel on phones and to the overlay
            // otherwise.
            var layout = SlidingUpPanelLayout ?? overlay as View;

            // While the keyboard is up the player is closed, and afterwards it returns to the
            // state it had. For example, a collapsed player hides behind the keyboard and
            // reappears collapsed.
            Util.AddKeyboardStateListener(this, layout, (sender, args) =>
            {
                logger.Debug("Keyboard {0}", args.KeyboardIsVisible ? "shown" : "hidden");
                if (args.KeyboardIsVisible)
                {
                    playerStatusBeforeOpeningKeyboard = PlayerStatus;
                    PlayerStatus = PlayerVisibility.Closed;
                    return;
                }

                PlayerStatus = playerStatusBeforeOpeningKeyboard;
            });

            playerFrameLayout = FindViewById<FrameLayout>(Resource.Id.full_player);

            // After recreation the fragment manager restores the tagged player fragment, so only a
            // fresh start creates and adds one. Here PlayerStatus reads the panel on phones, or
            // the cached default Closed on tablets.
            playerFragment = (PlayerFragment)SupportFragmentManager.FindFragmentByTag("PlayerFragment");
            if (playerFragment == null)
            {
                playerFragment = new PlayerFragment();
                playerFragment.ToggleExpanded(PlayerStatus, IsTabletMode);

                SupportFragmentManager.BeginTransaction().Add(Resource.Id.full_player, playerFragment, "PlayerFragment").Commit();
            }

            // These subscriptions are undone in OnDestroy.
            App.AudioPlayer.PropertyChanged += AudioPlayerOnPropertyChanged;
            App.AudioPlayer.PlaylistFinished += AudioPlayerPlaylistFinished;
            App.PropertyChanged += AppOnPropertyChanged;

            IapManager = InAppPurchaseManager.GetInstance(this);
            IapManager.Initialize();
            IapManager.PropertyChanged += IapManagerOnPropertyChanged;

            // Update privacy / personalized ads opt-in selection based on session settings
            mopubPersonalInfoManager = MoPub.Common.MoPub.PersonalInformationManager;
            UpdatePersonalizedAdsConsent();

            // Check for any incoming deep links.
            if (Intent != null)
            {
                OnNewIntent(Intent);
            }

            AndroidApp.CurrentMainActivity = this;

            // Starts as online, so the first ToggleInternetAvailable call in OnResume only does
            // work if the network turns out to be unavailable.
            AvailableNetwork = true;

            DialogLauncherInstance = new DialogLauncher(this);
        }

        /// <summary>
        /// Connects the indexing client used by StartIndex and StopIndex; OnStop disconnects it.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();

            googleApiClient.Connect();

            // Start up our Google Cast stuff.
            GoogleCaster?.OnStart();

            AndroidApp.InterstitialAdDispatcher.OnStart(this);
        }

        protected override void OnRestart()
        {
            base.OnRestart();
            AndroidApp.InterstitialAdDispatcher.OnRestart(this);
        }

        /// <summary>
        /// The new-user flag is sticky because of |=, so a later intent without the extra cannot
        /// reset it. The method is async void and waits for App.WaitForReady before routing
        /// anything, which means Android's lifecycle continues while it waits.
        /// </summary>
        protected override async void OnNewIntent(Intent intent)
        {
            newUser |= intent?.Extras?.GetBoolean("TourFragmentActivity.NewUser", false) == true;
            await App.WaitForReady();

            switch (intent.Action)
            {
                // The channel id is passed through even when it is the -1 default.
                case ActionChannelDetail:
                    {
                        Util.Go(Route.ChannelSearch(intent.GetIntExtra(ExtraChannelId, -1)));
                    }
                    break;
                case ActionTuneIn:
                    {
                        // Only attempt tune-in if id was supplied
                        var channelId = intent.GetIntExtra(ExtraChannelId, -1);
                        // A tune-in intent without a channel id is ignored entirely.
                        if (channelId == -1)
                        {
                            break;
                        }

                        // Expansion is deferred to OnResume, which applies it once and clears it.
                        if (App.OpenPlayerOnTuneIn)
                        {
                            expandPlayerOnResume = true;
                        }

                        Util.Go(Route.PlayChannel(channelId));
                    }
                    break;
                case ActionTuneInToEvent:
                    {
                        var eventId = intent.GetIntExtra(ExtraEventId, -1);
                        var eventChannelId = intent.GetIntExtra(ExtraChannelId, -1);

                        // The event route and the channel tune-in are independent: an intent
                        // carrying both ids does both, and one carrying only an event id just
                        // opens the event.
                        if (eventId != -1)
                        {
                            Util.Go(Route.Event(eventId));
                        }

                        if (eventChannelId == -1)
                        {
                            break;
                        }

                        if (App.OpenPlayerOnTuneIn)
                        {
                            expandPlayerOnResume = true;
                        }

                        Util.Go(Route.PlayChannel(eventChannelId));
                    }
                    break;
                case ActionExit:
                    {
                        Finish();
                    }
                    break;
            }
            var extras = intent.Extras;

            if (extras != null)
            {
                incomingUrl = extras.GetString(ExtraIncomingUrlKey);
                incomingTargetUrl = extras.GetString(ExtraIncomingTargetUrlKey);

                // Clear values so we don't use the incoming value twice.
                intent.RemoveExtra(ExtraIncomingUrlKey);
                intent.RemoveExtra(ExtraIncomingTargetUrlKey);
            }

            var settings = SettingsStorage.ApplicationSettings;
            // Persisted URLs are used only as a fallback when the intent supplied none; OnResume
            // deletes them once they have been routed.
            if (incomingUrl == null && settings.ContainsKey("SplashActivity.IncomingUrl"))
            {
                incomingUrl = settings["SplashActivity.IncomingUrl"] as string;
                logger.Debug("Retrieved incoming url from persistent storage: {0}", incomingUrl);
            }

            if (incomingTargetUrl == null && settings.ContainsKey("SplashActivity.TargetIncomingUrl"))
            {
                incomingTargetUrl = settings["SplashActivity.TargetIncomingUrl"] as string;
                logger.Debug("Retrieved incoming target url from persistent storage: {0}", incomingTargetUrl);
            }

            // Test/debug intent for launching into a fragment
            var fragmentKey = intent.GetStringExtra(FragmentKey);
            if (fragmentKey != null
                && fragmentKey.Equals(FragmentPremiumKey))
            {
                NavigateTo("premium");
                // Clearing out the extra so it doesn't relaunch the fragment
                intent.RemoveExtra(FragmentKey);
            }
        }

        /// <summary>
        /// The drawer toggle is synced after the restored state is applied so its indicator matches
        /// whether the drawer is open.
        /// </summary>
        protected override void OnPostCreate(Bundle savedInstanceState)
        {
            base.OnPostCreate(savedInstanceState);
            mainBaseNavigation.SyncState();
        }

        /// <summary>
        /// The part before the await runs synchronously with resume: events, the deferred player
        /// expansion and dialog queuing. Deep links are routed only after the app is ready. Network
        /// state and premium navigation are re-checked last because they may have changed while the
        /// activity was paused.
        /// </summary>
        protected override async void OnResume()
        {
            base.OnResume();

            ContentVisibilityChanged?.Invoke(this, null);
            AndroidApp.InterstitialAdDispatcher.OnResume(this);

            if (expandPlayerOnResume)
            {
                PlayerStatus = PlayerVisibility.Expanded;
            }

            expandPlayerOnResume = false;

            AndroidApp.CalculateRatingNag();

            // Dialogs may be shown only between OnResume and OnPause; setting Ready to true raises
            // BecameReady for anything queued.
            DialogLauncherInstance.Ready = true;

            // A required update suppresses the privacy and rating dialogs for this resume.
            if (App.UpdateRequired)
            {
                // Must not be able to DIsmiss
                DialogManager.Instance.LaunchDialogNext(DialogManager.DialogType.RequiredUpdate);
            }
            else
            {
                // A null DataPreferences means consent is not known yet; the DataPreferences
                // branch in AppOnPropertyChanged shows the dialog once it loads.
                if (App.DataPreferences == null)
                {
                    logger.Debug("OnResume: don't know whether user has provided consent info yet.");
                }
                else
                {
                    // The privacy prompt is not queued while the privacy settings dialog is open.
                    if (!App.DataPreferences.HasConsented && DialogManager.Instance.OpenedDialog != DialogManager.DialogType.PrivacySettings)
                    {
                        logger.Info("Have not yet collected consent, showing dialog. New User: {0}", newUser ? "Yes" : "No");
                        DialogManager.Instance.LaunchDialogNext(DialogManager.DialogType.Privacy);
                    }
                }

                if (AndroidApp.ShouldRequestRating)
                {
                    DialogManager.Instance.LaunchDialogNext(DialogManager.DialogType.RatingNag);
                }
            }

            await App.WaitForReady();

            var settings = SettingsStorage.ApplicationSettings;
            // The target URL wins. If routing it succeeds, the plain incoming URL is dropped;
            // otherwise that URL is routed below. For example, with both set and Util.Go returning
            // false, both are routed in turn. Both persisted keys are cleared either way.
            if (incomingTargetUrl != null)
            {
                if (Util.Go(new Uri(incomingTargetUrl)))
                {
                    incomingUrl = null;
                }

                incomingTargetUrl = null;

                settings.Remove("SplashActivity.IncomingUrl");
                settings.Remove("SplashActivity.TargetIncomingUrl");
            }

            if (incomingUrl != null)
            {
                var url = new Uri(incomingUrl);

                // Incoming URLs whose path starts with /member/subscription open in a web view;
                // every other path is routed in-app.
                if (url.AbsolutePath.StartsWith("/member/subscription"))
                {
                    Util.OpenUrlInWebView(this, incomingUrl, true);
                }
                else
                {
                    Util.Go(url);
                }

                incomingUrl = null;
                settings.Remove("SplashActivity.IncomingUrl");
            }

            // Make sure we are showing the correct no network state.
            ToggleInternetAvailable(App.ActiveNetworkType != IxsaZoApplication.NetworkType.Unavailable);
            UpdatePremiumNavigation();
        }

        protected override void OnPause()
        {
            base.OnPause();
            AndroidApp.InterstitialAdDispatcher.OnPause(this);

            // From here until the next OnResume, the DialogManager must not show dialogs through
            // this launcher.
            DialogLauncherInstance.Ready = false;
        }

        /// <summary>
        /// Undoes OnStart in reverse before calling the base class.
        /// </summary>
        protected override void OnStop()
        {
            GoogleCaster?.OnStop();
            AndroidApp.InterstitialAdDispatcher.OnStop(this);
            googleApiClient.Disconnect();
            base.OnStop();
        }

        /// <summary>
        /// Removes every handler attached in OnCreate and InitNavigation, so the application, audio
        /// player and purchase manager stop calling into the destroyed activity.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            AndroidApp.CurrentMainActivity = null;
            IapManager.PropertyChanged -= IapManagerOnPropertyChanged;
            App.AudioPlayer.PropertyChanged -= AudioPlayerOnPropertyChanged;
            App.AudioPlayer.PlaylistFinished -= AudioPlayerPlaylistFinished;
            App.PropertyChanged -= AppOnPropertyChanged;
            AndroidApp.InterstitialAdDispatcher.OnDestroy(this);

            if (SlidingUpPanelLayout != null)
            {
                SlidingUpPanelLayout.PanelStateChanged -= PanelStateChanged;
                SlidingUpPanelLayout.PanelSlide -= PanelSlide;
            }
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Purchase flows return their results through the activity, so they are passed on to
            // the purchase manager.
            IapManager?.HandleActivityResult(requestCode, resultCode, data);
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            // The entries are stored as parcelables through FragmentBackStackEntry's CREATOR, and
            // the player state as the enum's integer value.
            outState.PutParcelableArrayList(KeyBackStack, new List<IParcelable>(backStackEntries));
            outState.PutInt(ExtraPanelExpandedState, (int)PlayerStatus);
            outState.PutBoolean(KeyShowNavigationToggle, ShowNavigationToggle);
            outState.PutBoolean(KeyDrawerIndicatorEnabled, drawerIndicatorEnabled);
            outState.PutString(nameof(skuToBuyAfterProductsLoad), skuToBuyAfterProductsLoad);
        }

        /// <summary>
        /// The saved list is rebuilt in order, and the active fragment is found by the tag of the
        /// last entry, so at least one entry must have been saved for Last() to succeed.
        /// </summary>
        protected override void OnRestoreInstanceState(Bundle savedInstanceState)
        {
            base.OnRestoreInstanceState(savedInstanceState);
            backStackEntries.Clear();
            foreach (var entry in savedInstanceState.GetParcelableArrayList(KeyBackStack))
            {
                backStackEntries.Add((FragmentBackStackEntry)entry);
            }

            ActiveFragment = (ContentFragment)SupportFragmentManager.FindFragmentByTag(backStackEntries.Last().Key);
            UpdateInterfaceForCurrentFragment();

            // Goes through the PlayerStatus setter, so both the player fragment and the panel
            // follow the restored value.
            PlayerStatus = (PlayerVisibility)savedInstanceState.GetInt(ExtraPanelExpandedState);

            // Make sure the drawer is in the correct mode
            var isTablet = Resources.GetBoolean(Resource.Boolean.is_tablet);
            // An expanded player on a phone hides the navigation control (0); any other state
            // shows it (100). Tablet detection here reads the is_tablet resource rather than
            // IsTabletMode.
            mainBaseNavigation.HideControl(PlayerStatus == PlayerVisibility.Expanded && !isTablet ? 0 : 100);
        }

        /// <summary>
        /// Runs only on a real change. Offline, the navigation control is locked closed and the
        /// player fragment is told. Tablets show the no-internet layout and overlay and dim the
        /// toolbar, while phones lock panel touch and force the player expanded. The search box is
        /// hidden and its keyboard dismissed.
        /// </summary>
        protected override void ToggleInternetAvailable(bool available)
        {
            // Don't repeatedly trigger
            if (AvailableNetwork == available)
            {
                return;
            }

            mainBaseNavigation.LockControl(!available);
            AvailableNetwork = available;

            // Make the player close itself
            playerFragment.ToggleInternetAvailable(available);

            if (IsTabletMode)
            {
                NoInternetLayout.Visibility = available ? ViewStates.Gone : ViewStates.Visible;
                overlay.Visibility = available ? ViewStates.Gone : ViewStates.Visible;
                ToolbarEnabled = available;
            }
            else
            {
                SlidingUpPanelLayout.TouchEnabled = available;
                if (!available)
                {
                    PlayerStatus = PlayerVisibility.Expanded;
                }
            }

            if (SearchBoxView != null)
            {
                SearchBoxView.Focusable = available;
                SearchBoxView.Visibility = available ? ViewStates.Visible : ViewStates.Gone;

                if (!available)
                {
                    CloseSearchKeyboard();
                }
            }
        }

        /// <summary>
        /// Creates only main-navigation screens; any other key returns null, which callers treat as
        /// "not navigable by key". followed-playlists reuses the playlists screen opened on its
        /// Followed tab with its own key.
        /// </summary>
        private static ContentFragment MakeFragment(string key)
        {
            switch (key)
            {
                case "channels-navigator":
                    return new ChannelsNavigatorFragment();

                case "radio-shows":
                    return new RadioShowsFragment();

                case "playlists":
                    return new PlaylistsFragment();

                case "tracks":
                    return new TracksFragment();

                case "premium":
                    return new PremiumFragment();

                case "my-account":
                    return new MyAccountFragment();

                case "search":
                    return new SearchFragment();

                case "settings":
                    return new SettingsFragment();

                case "followed-shows":
                    return new FollowedShowsFragment();

                case "followed-playlists":
                    return new PlaylistsFragment(PlaylistsFragment.PlaylistTab.Followed, null, "followed-playlists");

                default:
                    return null;
            }
        }

        /// <summary>
        /// Consent is granted only when PersonalizeAds is explicitly true; unknown preferences
        /// (null) revoke it.
        /// </summary>
        private void UpdatePersonalizedAdsConsent()
        {
            if (App.DataPreferences?.PersonalizeAds == true)
            {
                mopubPersonalInfoManager.GrantConsent();
            }
            else
            {
                mopubPersonalInfoManager.RevokeConsent();
            }
        }

        /// <summary>
        /// Exported under its name to the Java side, so it can be invoked without a C# reference.
        /// It replaces the favorites with an empty list, uploads that, and returns the resulting
        /// count, "0".
        /// </summary>
        [Java.Interop.Export]
        public string ClearAllFavorites()
        {
            App.FavoriteChannels = new List<Channel>();
            App.UploadFavorites();
            logger.Info("TEST: Favorites cleared");
            return App.FavoriteChannels.Count().ToString();
        }

        /// <summary>
        /// Also exported to Java; it stops playback immediately and returns a fixed confirmation
        /// string.
        /// </summary>
        [Java.Interop.Export]
        public string StopAudio()
        {
            App.AudioPlayer.Stop(TimeSpan.Zero);
            return "Stopped";
        }

        /// <summary>
        /// The searchable configuration comes from the manifest metadata declared on this activity.
        /// Expansion and collapse go through SearchViewExpandListener. Query events are re-raised
        /// as the activity's own events and marked handled, so the search view does not run its
        /// default handling.
        /// </summary>
        private void SetupSearchMenu()
        {
            var manager = (SearchManager)GetSystemService(SearchService);
            var actionView = MenuItemCompat.GetActionView(SearchMenuItem);
            SearchBoxView = actionView.JavaCast<SearchView>();
            SearchBoxView.SetSearchableInfo(manager.GetSearchableInfo(ComponentName));

            MenuItemCompat.SetOnActionExpandListener(SearchMenuItem, new SearchViewExpandListener(this));
            SearchBoxView.SetIconifiedByDefault(false);

            SearchBoxView.QueryTextSubmit += (s, e) =>
            {
                SearchQuerySubmitted?.Invoke(s, e);
                e.Handled = true;
            };

            SearchBoxView.QueryTextChange += (s, e) =>
            {
                SearchQueryChanged?.Invoke(s, e);
                e.Handled = true;
            };

            SearchBoxView.SearchClick += (s, e) => { SearchClick?.Invoke(s, e); };
        }

        /// <summary>
        /// Tablet mode is decided by which layout was inflated, and panel handlers are hooked only
        /// when a panel exists. The navigation flags are re-applied after the control is
        /// initialised, so the action bar and drawer toggle match them. The default channels route
        /// is taken only on a fresh start; after recreation, OnRestoreInstanceState rebuilds the
        /// screen.
        /// </summary>
        private void InitNavigation(Bundle savedInstanceState)
        {
            SlidingUpPanelLayout = FindViewById<SlidingUpPanelLayout>(Resource.Id.sliding_layout);
            IsTabletMode = FindViewById(Resource.Id.leftNavigationDrawerContainer) != null;

            if (SlidingUpPanelLayout != null)
            {
                SlidingUpPanelLayout.PanelStateChanged += PanelStateChanged;
                SlidingUpPanelLayout.PanelSlide += PanelSlide;
            }

            ContentVisibilityChanged?.Invoke(this, null);

            mainBaseNavigation.InitNavigation(this, IsMemberPremium);

            ShowNavigationToggle = showNavigationToggle;
            DrawerIndicatorEnabled = drawerIndicatorEnabled;

            // Only go to channels on first init, otherwise we're relying on navigation restore.
            if (savedInstanceState == null)
            {
                Util.Go(Route.Channels);
            }
        }

        /// <summary>
        /// Only ever removes the premium entry for premium members; nothing here adds it back.
        /// </summary>
        private void UpdatePremiumNavigation()
        {
            if (!IsMemberPremium)
            {
                return;
            }

            mainBaseNavigation.UpdatePremiumNavigation();
        }

        /// <summary>
        /// P2 is the new panel state. Collapsed and Expanded show the spacer, update the player
        /// fragment, and post the events and navigation change to the frame's message queue so they
        /// run after the current callback. Collapsed shows the navigation (100) and Expanded hides
        /// it (0). Hidden removes the spacer, and any other state is ignored.
        /// </summary>
        private void PanelStateChanged(object sender, SlidingUpPanelLayout.PanelStateChangedEventArgs args)
        {
            var panelState = args.P2;

            if (panelState == SlidingUpPanelLayout.PanelState.Collapsed)
            {
                playerSpaceView.Visibility = ViewStates.Visible;
                playerFragment.ToggleExpanded(PlayerVisibility.Collapsed, IsTabletMode);

                playerFrameLayout.Post(() =>
                {
                    PlayerCollapsed?.Invoke(this, null);
                    ContentVisibilityChanged?.Invoke(this, null);
                    mainBaseNavigation.HideControl(percentage: 100);
                });

                return;
            }

            if (panelState == SlidingUpPanelLayout.PanelState.Expanded)
            {
                playerSpaceView.Visibility = ViewStates.Visible;
                playerFragment.ToggleExpanded(PlayerVisibility.Expanded, IsTabletMode);
                playerFrameLayout.Post(() =>
                {
                    PlayerExpanded?.Invoke(this, null);
                    ContentVisibilityChanged?.Invoke(this, null);
                    mainBaseNavigation.HideControl(percentage: 0);
                });
            }
            else if (panelState == SlidingUpPanelLayout.PanelState.Hidden)
            {
                playerSpaceView.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// P1 is the slide offset, from 0 at collapsed to 1 at expanded. For example, 0.25 gives
        /// HideControl(75): the drawer indicator stays on, and bottom navigation sits at alpha
        /// 0.75. The player fragment is switched to Expanding only once per slide.
        /// </summary>
        private void PanelSlide(object sender, SlidingUpPanelLayout.PanelSlideEventArgs e)
        {
            playerSpaceView.Visibility = ViewStates.Visible;
            logger.Debug($"Panel slide progress {e.P1}");

            mainBaseNavigation.HideControl(100 - (int)(e.P1 * 100));

            playerFragment.ApplySlideOffset(e.P1);

            if (playerFragment.PlayerVisibility != PlayerVisibility.Expanding)
            {
                playerFragment.ToggleExpanded(PlayerVisibility.Expanding, IsTabletMode);
            }
        }

        private void AppOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Marshalled to the UI thread because every branch touches views, windows, dialogs or
            // activities.
            RunOnUiThread(() =>
            {
                switch (e.PropertyName)
                {
                    case nameof(App.MemberSession):
                        // Losing the session stops playback, shows a toast, opens the tour screen
                        // and finishes this activity.
                        if (App.MemberSession == null)
                        {
                            StopPlaybackService();

                            Toast.MakeText(ApplicationContext, Resource.String.session_expired, ToastLength.Short).Show();
                            StartActivity(typeof(TourFragmentActivity));
                            Finish();
                        }

                        break;
                    case nameof(App.UpdateRequired):
                        if (App.UpdateRequired)
                        {
                            DialogManager.Instance.LaunchDialogNext(DialogManager.DialogType.RequiredUpdate);
                        }

                        break;
                    case nameof(App.KeepScreenOn):
                        if (App.KeepScreenOn)
                        {
                            Window.AddFlags(WindowManagerFlags.KeepScreenOn);
                        }
                        else
                        {
                            Window.ClearFlags(WindowManagerFlags.KeepScreenOn);
                        }

                        break;
                    case nameof(App.ActiveNetworkType):
                        ToggleInternetAvailable(App.ActiveNetworkType != IxsaZoApplication.NetworkType.Unavailable);
                        break;
                    case nameof(App.DataPreferences):
                        if (App.DataPreferences == null)
                        {
                            break;
                        }

                        // Mirrors the check in OnResume, so the privacy prompt appears whichever
                        // of the two runs after the preferences load.
                        if (!App.DataPreferences.HasConsented)
                        {
                            logger.Info("Consent info loaded, user has not yet provided consent, showing dialog. New User: {0}", newUser ? "Yes" : "No");
                            if (DialogManager.Instance.OpenedDialog != DialogManager.DialogType.PrivacySettings)
                            {
                                DialogManager.Instance.LaunchDialogNext(DialogManager.DialogType.Privacy);
                            }
                        }
                        else
                        {
                            logger.Debug("Had already collected consent, not showing dialog.");
                        }

                        UpdatePersonalizedAdsConsent();
                        break;
                }
            });
        }

        /// <summary>
        /// Any non-idle player state, or a newly set channel, pulls a closed player up into its
        /// collapsed bar; an already visible player is left as it is.
        /// </summary>
        private void AudioPlayerOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var player = (AudioPlayer)sender;
            switch (e.PropertyName)
            {
                case nameof(AudioPlayer.State):
                    if (player.State != AudioPlayer.PlayerState.Idle && PlayerStatus == PlayerVisibility.Closed)
                    {
                        PlayerStatus = PlayerVisibility.Collapsed;
                    }

                    break;
                case nameof(AudioPlayer.CurrentChannel):
                    if (player.CurrentChannel != null && PlayerStatus == PlayerVisibility.Closed)
                    {
                        PlayerStatus = PlayerVisibility.Collapsed;
                    }

                    break;
            }
        }

        private void AudioPlayerPlaylistFinished(object sender, EventArgs args)
        {
            // The event's sender is passed as the dialog data, which the data overload of
            // DialogLauncher.LaunchDialog uses for the playlist-end dialog.
            DialogManager.Instance.LaunchDialogNext(DialogManager.DialogType.PlaylistEnd, sender);
        }

        private void IapManagerOnPropertyChanged(
            object sender,
            System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Either list arriving retries a parked purchase. The field is cleared before the
            // retry, so if the other list is still missing, BuyProductSKU parks it again. For
            // example, a parked "" becomes a null sku and buys the first subscription.
            switch (e.PropertyName)
            {
                case nameof(IapManager.AvailableSubscriptions):
                case nameof(IapManager.AvailableConsumables):
                    if (skuToBuyAfterProductsLoad != null)
                    {
                        var sku = !string.IsNullOrEmpty(skuToBuyAfterProductsLoad) ? skuToBuyAfterProductsLoad : null;
                        skuToBuyAfterProductsLoad = null;

                        logger.Debug("Attempting to buy {0}", "'" + sku + "'");
                        BuyProductSKU(sku);
                    }
                    break;
            }
        }

        private void CloseSearchKeyboard()
        {
            // Focus is cleared first, then the soft keyboard is hidden using the search box's
            // window token.
            SearchBoxView.ClearFocus();
            InputMethodManager.FromContext(this).HideSoftInputFromWindow(SearchBoxView.WindowToken, 0);
        }

        /// <summary>
        /// A null title keeps the current toolbar title. The fragment key is mapped to its
        /// main-navigation key so the matching item is highlighted even on detail screens.
        /// </summary>
        private void UpdateInterfaceForCurrentFragment()
        {
            if (ActiveFragment == null)
            {
                return;
            }

            if (ActiveFragment.Title != null)
            {
                ToolbarTitle = ActiveFragment.Title;
            }

            var correspondingMainNavKey = NavResourceHelper.GetCorrespondingMainNavKey(ActiveFragment.Key);
            mainBaseNavigation.UpdateSelectedItems(correspondingMainNavKey);
        }

        /// <summary>
        /// Backing navigation for the different layouts that MainActivity supports
        /// </summary>
        private abstract class BaseNavigation
        {
            /// <summary>
            /// Open a Corresponding Nav Item
            /// </summary>
            public virtual event Action<string> NavItemSelected;

            /// <summary>
            /// Sliding the main nav open or close
            /// </summary>
            public virtual event Action<bool> OnMainNavToggled;

            /// <summary>
            /// Whether or not the nav is the top Lefthand nav
            /// </summary>
            public virtual bool TopNavigationEnabled => false;

            /// <summary>
            /// Defaults are no-ops or false, so BottomNavigation overrides only what it uses. A
            /// false CloseControl means nothing was closed, and OnBackPressed goes on to its next
            /// check.
            /// </summary>
            public virtual void InitNavigation(MainActivity activity, bool isPremium)
            {
            }

            public virtual bool CloseControl()
            {
                return false;
            }

            /// <summary>
            /// percentage runs from 0, control hidden, to 100, control fully shown; each subclass
            /// decides how to render values in between.
            /// </summary>
            public virtual void HideControl(int percentage)
            {
            }

            public virtual void UpdateSelectedItems(string key)
            {
            }

            public virtual void UpdatePremiumNavigation()
            {
            }

            public virtual void LockControl(bool shouldLock)
            {
            }

            public virtual void OnConfigurationChanged(Configuration newConfig)
            {
            }

            public virtual bool OnOptionsItemSelected(IMenuItem item)
            {
                return false;
            }

            public virtual void SyncState()
            {
            }
        }

        private class DrawerNavigation : BaseNavigation
        {
            /// <summary>
            /// These virtual event overrides mean that handlers attached through a BaseNavigation
            /// reference land on this class's own events, which are the ones the class raises.
            /// </summary>
            public override event Action<string> NavItemSelected;

            public override event Action<bool> OnMainNavToggled;

            public override bool TopNavigationEnabled => true;

            private ListView leftNavigationDrawer;
            private DrawerLayout leftDrawerLayout;
            private global::Android.Support.V7.App.ActionBarDrawerToggle drawerToggle;
            private NavigationAdapter adapter;

            /// <summary>
            /// Builds the drawer list in display order, with config switches for playlists and
            /// shows. The premium entry appears only for non-premium members and uses its own
            /// layout id, which is how UpdatePremiumNavigation finds and removes it later.
            /// </summary>
            private List<INavItem> BuildNavItems(MainActivity activity, bool isPremium)
            {
                var items = new List<INavItem>();

                // Add top divider
                items.Add(new DividerNavItem(Resource.Layout.nav_divider_top));

                items.Add(new NavItem("channels-navigator"));

                if (Config.Instance.PlaylistsEnabled)
                {
                    items.Add(new NavItem("playlists"));
                }

                if (Config.Instance.ShowsEnabled)
                {
                    items.Add(new NavItem("radio-shows"));
                }

                items.Add(new LabelNavItem(activity.GetString(Resource.String.title_favorites)));

                if (Config.Instance.ShowsEnabled)
                {
                    items.Add(new NavItem("followed-shows"));
                }

                if (Config.Instance.PlaylistsEnabled)
                {
                    items.Add(new NavItem("followed-playlists"));
                }

                items.Add(new NavItem("tracks"));

                items.Add(new DividerNavItem(Resource.Layout.nav_divider));

                if (!isPremium)
                {
                    items.Add(new NavItem("premium", Resource.Layout.nav_item_premium));
                }

                items.Add(new NavItem("settings"));

                return items;
            }

            /// <summary>
            /// Returns true only when it actually closed the drawer, so OnBackPressed consumes the
            /// back key.
            /// </summary>
            public override bool CloseControl()
            {
                if (leftDrawerLayout.IsDrawerOpen(leftNavigationDrawer))
                {
                    leftDrawerLayout?.CloseDrawer(leftNavigationDrawer);
                    return true;
                }

                return false;
            }

            public override void HideControl(int percentage)
            {
                if (drawerToggle != null)
                {
                    // Any non-zero percentage keeps the hamburger indicator, so partial slides
                    // still show it.
                    drawerToggle.DrawerIndicatorEnabled = percentage != 0;
                }
            }

            public override void LockControl(bool shouldLock)
            {
                // Offline, the drawer is locked closed; online, it is unlocked.
                leftDrawerLayout.SetDrawerLockMode(shouldLock ? DrawerLayout.LockModeLockedClosed : DrawerLayout.LockModeUnlocked);
            }

            public override void UpdateSelectedItems(string key)
            {
                // FindIndex gives -1 when no drawer item carries the key, as happens for screens
                // without a drawer entry.
                var index = adapter.NavItems.ToList().FindIndex(x => x is NavItem navItem && navItem.NavTag == key);
                leftNavigationDrawer.SetSelection(index);
                leftNavigationDrawer.SetItemChecked(index, true);
            }

            public override void UpdatePremiumNavigation()
            {
                adapter.NavItems.RemoveAll(item => item.LayoutId == Resource.Layout.nav_item_premium);
                adapter.NotifyDataSetChanged();
            }

            public override void OnConfigurationChanged(Configuration newConfig)
            {
                drawerToggle.OnConfigurationChanged(newConfig);
            }

            public override bool OnOptionsItemSelected(IMenuItem item)
            {
                return drawerToggle.OnOptionsItemSelected(item);
            }

            public override void SyncState()
            {
                drawerToggle.SyncState();
            }

            /// <summary>
            /// Opening and closing share this handler, which reads the drawer's actual state to
            /// report which one happened.
            /// </summary>
            private void LeftNavDrawerToggled(object sender, EventArgs e)
            {
                var open = leftDrawerLayout.IsDrawerOpen(leftNavigationDrawer);
                OnMainNavToggled?.Invoke(open);
            }

            public DrawerNavigation()
            {
            }

            /// <summary>
            /// Must run before any other override, because they all dereference the fields assigned
            /// here.
            /// </summary>
            public override void InitNavigation(MainActivity activity, bool isPremium)
            {
                leftDrawerLayout = activity.FindViewById<DrawerLayout>(Resource.Id.leftDrawerLayout);
                leftNavigationDrawer = activity.FindViewById<ListView>(Resource.Id.leftNavigationDrawer);
                adapter = new NavigationAdapter(BuildNavItems(activity, isPremium));
                leftNavigationDrawer.Adapter = adapter;
                leftNavigationDrawer.ItemClick += LeftNavigationDrawerItemClick;
                drawerToggle = new global::Android.Support.V7.App.ActionBarDrawerToggle(activity, leftDrawerLayout, Resource.String.open, Resource.String.close);
                leftDrawerLayout.DrawerOpened += LeftNavDrawerToggled;
                leftDrawerLayout.DrawerClosed += LeftNavDrawerToggled;
            }

            private void LeftNavigationDrawerItemClick(object sender, AdapterView.ItemClickEventArgs e)
            {
                // Labels and dividers are not NavItems, so clicks on them are ignored.
                if (!(adapter[e.Position] is NavItem navItem))
                {
                    return;
                }

                if (navItem.NavTag == "premium")
                {
                    // Premium taps from the drawer are logged as a banner tap from the sidebar
                    // before navigating.
                    PremiumBannerTappedEvent.LogEvent(PremiumOrigins.Sidebar);
                }

                NavItemSelected?.Invoke(navItem.NavTag);
            }
        }

        /// <summary>
        /// With TopNavigationEnabled false, the action bar toggle and drawer indicator stay off.
        /// CloseControl keeps its false default, so back presses are never consumed, and
        /// OnMainNavToggled is never raised.
        /// </summary>
        private class BottomNavigation : BaseNavigation
        {
            private IxsaZo.Android.Views.BottomNavigationView bottomNavigationView;
            public override event Action<string> NavItemSelected;

            public override event Action<bool> OnMainNavToggled;

            public override bool TopNavigationEnabled => false;

            public override void InitNavigation(MainActivity activity, bool isPremium)
            {
                bottomNavigationView = activity.FindViewById<IxsaZo.Android.Views.BottomNavigationView>(Resource.Id.bottomNavigation);
                bottomNavigationView.ShowPremium(!isPremium);

                bottomNavigationView.OnKeyPressed += key =>
                {
                    NavItemSelected?.Invoke(key);
                };
            }

            public override void HideControl(int percentage)
            {
                // Alpha follows the percentage, and the bar is removed from layout only at exactly
                // 0. For example, 75 gives alpha 0.75 and visible, while 0 gives gone.
                bottomNavigationView.Alpha = percentage / 100f;
                bottomNavigationView.Visibility = percentage == 0 ? ViewStates.Gone : ViewStates.Visible;
            }

            public override void UpdateSelectedItems(string key)
            {
                bottomNavigationView.SelectItem(key);
            }

            public override void UpdatePremiumNavigation()
            {
                bottomNavigationView.ShowPremium(false);
            }
        }

        /// <summary>
        /// The bridge that DialogManager uses to show dialogs: DialogManager.Initialize registers
        /// it in the constructor. Ready gates showing, BecameReady signals the gate opening, and
        /// DialogClosed reports each dismissal back to the manager.
        /// </summary>
        public class DialogLauncher : DialogManager.IDialogLauncher
        {
            public event EventHandler DialogClosed;
            public event EventHandler BecameReady;

            private readonly DialogManager dialogManager;
            private readonly MainActivity mainActivity;
            private readonly Application androidApp;
            private readonly IxsaZoApplication app;
            private readonly IxsaZo.Logging.Logger logger = LogManager.GetLogger("MainActivity." + nameof(DialogLauncher));

            private bool ready;

            /// <summary>
            /// BecameReady fires only on a false-to-true transition; repeating a value does
            /// nothing.
            /// </summary>
            public bool Ready
            {
                get => ready;
                set
                {
                    if (ready == value)
                    {
                        return;
                    }

                    ready = value;

                    if (ready)
                    {
                        BecameReady?.Invoke(this, null);
                    }
                }
            }

            public DialogLauncher(MainActivity mainActivity)
            {
                this.mainActivity = mainActivity;
                androidApp = mainActivity.ApplicationContext as Application;
                app = IxsaZoApplication.Instance;
                dialogManager = DialogManager.Initialize(this);
            }

            /// <summary>
            /// Returns whether a dialog was actually shown. A required update stops audio first.
            /// The expanded-player alert is shown once by clearing its flag. Midroll ads are
            /// delegated to the interstitial dispatcher. Unlisted types are logged and return
            /// false.
            /// </summary>
            public bool LaunchDialog(DialogManager.DialogType dialogType)
            {
                switch (dialogType)
                {
                    case DialogManager.DialogType.RequiredUpdate:
                        {
                            app.AudioPlayer.Stop(TimeSpan.Zero);

                            new LauncherDialogFragment(DialogManager.DialogType.RequiredUpdate).Show(mainActivity.SupportFragmentManager);
                            return true;
                        }
                    case DialogManager.DialogType.ExpandedPlayer:
                        {
                            if (!app.ShouldShowOpenPlayerAlert)
                            {
                                return false;
                            }

                            app.ShouldShowOpenPlayerAlert = false;
                            new LauncherDialogFragment(DialogManager.DialogType.ExpandedPlayer).Show(mainActivity.SupportFragmentManager);
                            return true;
                        }
                    case DialogManager.DialogType.MidrollAd:
                        {
                            return androidApp.InterstitialAdDispatcher.ShowMidrollDialog();
                        }
                    case DialogManager.DialogType.RatingNag:
                    case DialogManager.DialogType.RatingNagReview:
                    case DialogManager.DialogType.RatingNagEmailSupport:
                    case DialogManager.DialogType.Privacy:
                    case DialogManager.DialogType.PrivacySettings:
                    case DialogManager.DialogType.TurnOnEventReminders:
                        {
                            new LauncherDialogFragment(dialogType).Show(mainActivity.SupportFragmentManager);

                            return true;
                        }
                    default:
                        {
                            logger.Warn("Dialog of type {0} is not implemented on Android at the moment, not showing a dialog.", dialogType);

                            return false;
                        }
                }
            }

            /// <summary>
            /// TagSelect needs Options as its data and refuses anything else. PlaylistEnd casts its
            /// data to a Playlist for its id. All other types ignore the data and fall back to the
            /// single-argument overload.
            /// </summary>
            public bool LaunchDialog(DialogManager.DialogType dialogType, object data)
            {
                switch (dialogType)
                {
                    case DialogManager.DialogType.TagSelect:
                        {
                            if (!(data is TagSelectDialogFragment.Options options))
                            {
                                logger.Error("LaunchDialog({0}, data): unable to convert data to TagSelectDialogFragment.Options", dialogType);
                                return false;
                            }

                            new TagSelectDialogFragment(options).Show(mainActivity.SupportFragmentManager);

                            return true;
                        }
                    case DialogManager.DialogType.PlaylistEnd:
                        {
                            PlaylistEndDialog.Create(((Playlist)data).Id).Show(mainActivity.SupportFragmentManager);
                            return true;
                        }
                    default:
                        {
                            return LaunchDialog(dialogType);
                        }
                }
            }

            public void DialogDismissed(DialogManager.DialogType dialogType, object result, bool canceled)
            {
                // Forwards the dismissal, with its result and cancel flag, as a DialogClosed
                // event.
                DialogClosed?.Invoke(this, new DialogManager.DialogClosedEventArgs(dialogType, result, canceled));
            }
        }

        /// <summary>
        /// Stored in saved state as an int, so the numeric values must stay stable for
        /// OnRestoreInstanceState. Closed is 0, the field default. Expanding is set only on the
        /// player fragment during a slide.
        /// </summary>
        public enum PlayerVisibility
        {
            Closed = 0,
            Collapsed,
            Expanded,
            Expanding
        }

        /// <summary>
        /// The parameterless constructor lets Android recreate the fragment, and the dialog type
        /// travels in the saved bundle so a recreated fragment rebuilds the same dialog.
        /// </summary>
        public class LauncherDialogFragment : BaseDialogFragment
        {
            private const string DialogTypeKey = "LauncherDialogFragment.DialogType";
            private const int MinRatingToAskAppReview = 4;
            private readonly IxsaZo.Logging.Logger logger = LogManager.GetLogger("MainActivity.DialogLauncher." + nameof(LauncherDialogFragment));

            public LauncherDialogFragment() { }

            public LauncherDialogFragment(DialogManager.DialogType dialogType)
                : base(dialogType.ToString(), dialogType)
            { }

            public override Dialog OnCreateDialog(Bundle savedInstanceState)
            {
                // Because of Android's limiting OnCreateDialog, re-retrieve the dialog type on re-create.
                var dialogType = savedInstanceState?.GetInt(DialogTypeKey, (int)DialogType);

                DialogType = dialogType.HasValue ? (DialogManager.DialogType)dialogType.Value : DialogType;

                logger.Debug("OnCreateDialog: retrieved dialog type {0}", DialogType);

                switch (DialogType)
                {
                    case DialogManager.DialogType.RequiredUpdate:
                        // Required-update, privacy and privacy-settings dialogs are not
                        // cancelable, so back or an outside tap does not dismiss them.
                        Cancelable = false;
                        return BuildRequiredUpdateDialog();
                    case DialogManager.DialogType.ExpandedPlayer:
                        return BuildExpandedPlayerDialog();
                    case DialogManager.DialogType.RatingNag:
                        return BuildRatingNagDialog();
                    case DialogManager.DialogType.RatingNagReview:
                        return BuildRatingNagReviewDialog();
                    case DialogManager.DialogType.RatingNagEmailSupport:
                        return BuildRatingNagEmailSupportDialog();
                    case DialogManager.DialogType.Privacy:
                        Cancelable = false;
                        return new PrivacyDialog(MainActivity, MainActivity.newUser).Create();
                    case DialogManager.DialogType.PrivacySettings:
                        Cancelable = false;
                        return new PrivacySettingsDialog(MainActivity).Create();
                    case DialogManager.DialogType.TurnOnEventReminders:
                        return BuildTurnOnEventRemindersDialog();
                    default:
                        // Throws for types that have no builder here; DialogLauncher creates this
                        // fragment only for types it knows are handled.
                        throw new ArgumentOutOfRangeException(nameof(DialogType), DialogType, @"This dialog type is not implemented by LauncherDialogFragment and must be handled elsewhere.");
                }
            }

            public override void OnSaveInstanceState(Bundle outState)
            {
                base.OnSaveInstanceState(outState);

                logger.Debug("OnSaveInstanceState: saving dialog type {0}", DialogType);
                outState.PutInt(DialogTypeKey, (int)DialogType);
            }

            private Dialog BuildRequiredUpdateDialog()
            {
                return new AlertDialog.Builder(MainActivity, Resource.Style.Base_Theme_AppCompat_Dialog_Alert)
                    .SetTitle(Resource.String.app_deprecated_title)
                    .SetMessage(Resource.String.app_deprecated_one_month_expiration)
                    .SetPositiveButton(Resource.String.app_deprecated_cta, (sender, args) =>
                    {
                        // Opens the store page first and then dismisses; the dialog is not
                        // cancelable, so this button is the only way out.
                        OpenStoreAppPage();
                        ((Dialog)sender).Dismiss();
                    })
                    .Create();
            }

            private Dialog BuildExpandedPlayerDialog()
            {
                return BaseActivity.KeyPassthroughAlertDialog.Create(MainActivity).Also(self =>
                {
                    self.SetTitle(Resource.String.open_player_on_tune_in_title);
                    self.SetMessage(MainActivity.Resources.GetString(Resource.String.open_player_on_tune_in_description));
                    self.SetButton((int)DialogButtonType.Positive, MainActivity.Resources.GetString(Resource.String.dialog_ok), (s, a) => { });
                });
            }

            /// <summary>
            /// Writes AppDaysUsed on every exit: -1 for "no thanks", 1 for "remind me", a star
            /// rating or any other dismissal. A rating of 4 or more queues the review dialog, and
            /// lower ratings the support dialog; for example, 3 stars leads to support.
            /// dismissedByButton stops DismissEvent from overwriting the value a button already
            /// set. The handlers read ratingNagDialog only after it has been assigned.
            /// </summary>
            private Dialog BuildRatingNagDialog()
            {
                Dialog ratingNagDialog = null;
                Application androidApp = MainActivity.ApplicationContext as Application;
                DialogManager dialogManager = DialogManager.Instance;
                var dismissedByButton = false;
                var contentView = MainActivity.LayoutInflater.Inflate(Resource.Layout.fragment_app_review_2, null, false);
                var ratingBar = contentView.FindViewById<RatingBar>(Resource.Id.app_review_rating);

                ratingNagDialog = new AlertDialog.Builder(MainActivity, Resource.Style.Base_Theme_AppCompat_Dialog_Alert)
                    .SetTitle(Resource.String.app_review_prompt_liking)
                    .SetView(contentView)
                    .SetNegativeButton(Resource.String.app_review_prompt_no_thanks_cta, (sender, args) =>
                    {
                        androidApp.AppDaysUsed = -1;
                        dismissedByButton = true;
                        ratingNagDialog.Dismiss();
                    })
                    .SetNeutralButton(Resource.String.app_review_prompt_remind_me, (sender, args) =>
                    {
                        androidApp.AppDaysUsed = 1;
                        dismissedByButton = true;
                        ratingNagDialog.Dismiss();
                    })
                    .Create();

                ratingBar.RatingBarChange += (sender, args) =>
                {
                    var ratingBarView = (RatingBar)sender;
                    dialogManager.LaunchDialogNext(
                        ratingBarView.Rating >= MinRatingToAskAppReview
                            ? DialogManager.DialogType.RatingNagReview
                            : DialogManager.DialogType.RatingNagEmailSupport);

                    androidApp.AppDaysUsed = 1;
                    dismissedByButton = true;
                    ratingNagDialog.Dismiss();
                };

                ratingNagDialog.DismissEvent += (sender, args) =>
                {
                    if (!dismissedByButton)
                    {
                        androidApp.AppDaysUsed = 1;
                    }
                };

                return ratingNagDialog;
            }

            /// <summary>
            /// Each button dismisses the dialog before acting: rating opens the store, and it and
            /// "no thanks" both write -1, while "ask me later" writes 1.
            /// </summary>
            private Dialog BuildRatingNagReviewDialog()
            {
                Application androidApp = MainActivity.ApplicationContext as Application;

                return new AlertDialog.Builder(MainActivity, Resource.Style.Base_Theme_AppCompat_Dialog_Alert)
                    .SetTitle(Resource.String.app_review_prompt_review)
                    .SetMessage(Resource.String.app_review_prompt_review_positive)
                    .SetPositiveButton(Resource.String.app_review_prompt_rate_in_app_store, (sender, args) =>
                    {
                        ((Dialog)sender).Dismiss();
                        OpenStoreAppPage();
                        androidApp.AppDaysUsed = -1;
                    })
                    .SetNegativeButton(Resource.String.app_review_prompt_no_thanks_cta, (sender, args) =>
                    {
                        ((Dialog)sender).Dismiss();
                        androidApp.AppDaysUsed = -1;
                    })
                    .SetNeutralButton(Resource.String.app_review_prompt_ask_me_later, (sender, args) =>
                    {
                        ((Dialog)sender).Dismiss();
                        androidApp.AppDaysUsed = 1;
                    })
                    .Create();
            }

            /// <summary>
            /// Same pattern as the review dialog, except that the positive button routes to support
            /// with a prefilled subject.
            /// </summary>
            private Dialog BuildRatingNagEmailSupportDialog()
            {
                Application androidApp = MainActivity.ApplicationContext as Application;

                return new AlertDialog.Builder(MainActivity, Resource.Style.Base_Theme_AppCompat_Dialog_Alert)
                    .SetTitle(Resource.String.app_review_prompt_sad)
                    .SetMessage(Resource.String.app_review_prompt_sad_request)
                    .SetPositiveButton(Resource.String.app_review_prompt_email_support, (sender, args) =>
                    {
                        ((Dialog)sender).Dismiss();
                        // The subject comes from a string resource, so it follows the device
                        // language.
                        Util.Go(Route.SupportWithSubject(MainActivity.Resources.GetString(Resource.String.app_review_support_request_subject)));
                        androidApp.AppDaysUsed = -1;
                    })
                    .SetNegativeButton(Resource.String.app_review_prompt_no_thanks_cta, (sender, args) =>
                    {
                        ((Dialog)sender).Dismiss();
                        androidApp.AppDaysUsed = -1;
                    })
                    .SetNeutralButton(Resource.String.app_review_prompt_ask_me_later, (sender, args) =>
                    {
                        ((Dialog)sender).Dismiss();
                        androidApp.AppDaysUsed = 1;
                    })
                    .Create();
            }

            /// <summary>
            /// DialogCanceled starts true, so closing without a button counts as canceled. "Turn
            /// on" enables the global event reminder and push settings and reports true, and "no
            /// thanks" reports false. The buttons reach the dialog only through a weak reference
            /// and dismiss it only while it can still be resolved.
            /// </summary>
            private Dialog BuildTurnOnEventRemindersDialog()
            {
                var contentView = LayoutInflater.From(MainActivity).Inflate(Resource.Layout.fragment_event_reminders, null);
                var buttonTurnOn = contentView.FindViewById<Button>(Resource.Id.button_turn_on);
                var buttonNoThanks = contentView.FindViewById<Button>(Resource.Id.button_no_thanks);

                var alertDialog = new AlertDialog.Builder(MainActivity)
                    .SetView(contentView)
                    .SetCancelable(true)
                    .Create();

                var dialogWeakReference = new WeakReference<AlertDialog>(alertDialog);

                DialogCanceled = true;

                buttonTurnOn.Click += (sender, args) =>
                {
                    IxsaZoApplication.Instance.EventReminder.IsGlobalShowReminderEnabled = true;
                    MainActivity.AndroidApp.PushEnabled = true;
                    DialogCanceled = false;
                    DialogResult = true;

                    if (dialogWeakReference.TryGetTarget(out var dialog))
                    {
                        dialog.Dismiss();
                    }
                };

                buttonNoThanks.Click += (sender, args) =>
                {
                    DialogCanceled = false;
                    DialogResult = false;

                    if (dialogWeakReference.TryGetTarget(out var dialog))
                    {
                        dialog.Dismiss();
                    }
                };

                return alertDialog;
            }

            /// <summary>
            /// The store URL comes from config, chosen by the application's AppStore value, and
            /// opens with a view intent.
            /// </summary>
            private void OpenStoreAppPage()
            {
                Application.AppStores appStore = (MainActivity.ApplicationContext as Application).AppStore;
                var i = new Intent(Intent.ActionView);

                i.SetData(global::Android.Net.Uri.Parse(appStore == IxsaZo.Android.Application.AppStores.Amazon ? Config.Instance.AmazonAppStoreUrl : Config.Instance.GooglePlayAppStoreUrl));

                MainActivity.StartActivity(i);
            }
        }

        /// <summary>
        /// Contract for drawer rows: the layout to inflate, an optional view holder stored in the
        /// row's Tag, and a method that fills in a recycled row.
        /// </summary>
        private interface INavItem
        {
            int LayoutId { get; }

            Java.Lang.Object CreateViewHolder(View view);

            void PopulateView(View view);
        }

        private class NavigationAdapter : BaseAdapter<INavItem>
        {
            public NavigationAdapter(List<INavItem> navItems) => NavItems = navItems;

            public List<INavItem> NavItems { get; }

            public override int Count => NavItems.Count;

            public override INavItem this[int position] => NavItems[position];

            /// <summary>
            /// A row is inflated from the item's own layout only when no view is given for reuse,
            /// and its holder is stored in Tag at that point; PopulateView then reads the holder
            /// back from Tag.
            /// </summary>
            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                var item = this[position];

                if (convertView == null)
                {
                    convertView = LayoutInflater.From(parent.Context).Inflate(item.LayoutId, parent, false);
                    convertView.Tag = item.CreateViewHolder(convertView);
                }

                item.PopulateView(convertView);

                return convertView;
            }

            /// <summary>
            /// Ids are just positions, so they shift when UpdatePremiumNavigation removes an item.
            /// </summary>
            public override long GetItemId(int position) => position;

            private const int ItemTypePrimary = 0;
            private const int ItemTypeLabel = ItemTypePrimary + 1;
            private const int ItemTypeDivider = ItemTypeLabel + 1;

            /// <summary>
            /// Each item kind gets its own view type; any other INavItem falls back to the base
            /// class value.
            /// </summary>
            public override int GetItemViewType(int position)
            {
                switch (this[position])
                {
                    case NavItem _:
                        return ItemTypePrimary;
                    case LabelNavItem _:
                        return ItemTypeLabel;
                    case DividerNavItem _:
                        return ItemTypeDivider;
                }

                return base.GetItemViewType(position);
            }

            /// <summary>
            /// Only NavItems can be selected or clicked; labels and dividers are inert.
            /// </summary>
            public override bool IsEnabled(int position) => this[position] is NavItem;
        }

        /// <summary>
        /// A navigable drawer row. Its view id, label and icon all come from NavResourceHelper
        /// using the tag, which is also the key sent on click.
        /// </summary>
        private class NavItem : INavItem
        {
            public NavItem(string navTag, int layoutId = Resource.Layout.nav_item) =>
                (NavTag, LayoutId) = (navTag, layoutId);

            public string NavTag { get; }

            public int LayoutId { get; }

            public Java.Lang.Object CreateViewHolder(View view) => new ViewHolder(view);

            public void PopulateView(View view)
            {
                var holder = (ViewHolder) view.Tag;

                view.Id = NavResourceHelper.GetId(NavTag);
                holder.Label.SetText(NavResourceHelper.GetLabel(NavTag));
                var icon = ResourcesCompat.GetDrawable(view.Resources, NavResourceHelper.GetIcon(NavTag), view.Context.Theme);
                holder.Icon.SetImageDrawable(icon);
            }

            private class ViewHolder : Java.Lang.Object
            {
                public ViewHolder(View view)
                {
                    Label = view.FindViewById<TextView>(Resource.Id.label);
                    Icon = view.FindViewById<ImageView>(Resource.Id.icon);
                }

                public TextView Label { get; }

                public ImageView Icon { get; }
            }
        }

        /// <summary>
        /// A non-clickable section heading whose text is fixed at construction.
        /// </summary>
        private class LabelNavItem : INavItem
        {
            public LabelNavItem(string title) => Title = title;

            private string Title { get; }

            public int LayoutId => Resource.Layout.nav_item_label;

            public Java.Lang.Object CreateViewHolder(View view) => new ViewHolder(view);

            public void PopulateView(View view) => ((ViewHolder) view.Tag).Label.Text = Title;

            private class ViewHolder : Java.Lang.Object
            {
                public ViewHolder(View view) => Label = view.FindViewById<TextView>(Resource.Id.label);

                public TextView Label { get; }
            }
        }

        /// <summary>
        /// A separator row. It has no holder and nothing to fill in, and its layout is chosen per
        /// instance (top or regular divider).
        /// </summary>
        private class DividerNavItem : INavItem
        {
            public DividerNavItem(int layoutId = Resource.Layout.nav_divider) => LayoutId = layoutId;

            public int LayoutId { get; }

            public Java.Lang.Object CreateViewHolder(View view) => null;

            public void PopulateView(View view)
            {}
        }

        /// <summary>
        /// One element of MainActivity's own navigation history, made parcelable so the list can go
        /// into the saved-instance bundle. The exported CREATOR field is what the parcel machinery
        /// looks up to rebuild entries. Writing and reading must use the same order, a string then
        /// an int; for example, IsMainFragment true is written as 1 and read back as true.
        /// </summary>
        private class FragmentBackStackEntry : Java.Lang.Object, IParcelable
        {
            public string Key { get; set; }

            public bool IsMainFragment { get; set; }

            [UsedImplicitly]
            [Java.Interop.ExportField("CREATOR")]
            public static GenericParcelableCreator<FragmentBackStackEntry> GetCreator()
            {
                return Creator;
            }

            private static readonly GenericParcelableCreator<FragmentBackStackEntry> Creator = new GenericParcelableCreator<FragmentBackStackEntry>(parcel =>
            {
                var entry = new FragmentBackStackEntry();
                entry.ReadFromParcel(parcel);
                return entry;
            });

            public int DescribeContents() => 0;

            public void WriteToParcel(Parcel parcel, [GeneratedEnum] ParcelableWriteFlags flags)
            {
                parcel.WriteString(Key);
                parcel.WriteInt(IsMainFragment ? 1 : 0);
            }

            private void ReadFromParcel(Parcel parcel)
            {
                Key = parcel.ReadString();
                IsMainFragment = parcel.ReadInt() == 1;
            }
        }

        /// <summary>
        /// Links the search menu item to navigation. Collapsing while on the search screen performs
        /// a back step, and expanding opens search unless the device is offline.
        /// OnMenuItemActionExpand returns false offline so the item stays collapsed.
        /// OnMenuItemActionCollapse returns the search fragment's ShouldCollapse, or true when
        /// search is not the active screen.
        /// </summary>
        private class SearchViewExpandListener : Java.Lang.Object, MenuItemCompat.IOnActionExpandListener
        {
            private readonly MainActivity main;

            public SearchViewExpandListener(MainActivity main)
            {
                this.main = main;
            }

            public bool OnMenuItemActionCollapse(IMenuItem item)
            {
                if (!main.IsDestroyed)
                {
                    if (main.ActiveFragment?.Key == "search")
                    {
                        main.OnBackPressed();
                    }
                }

                return (main.ActiveFragment as SearchFragment)?.ShouldCollapse ?? true;
            }

            public bool OnMenuItemActionExpand(IMenuItem item)
            {
                if (!main.AvailableNetwork)
                {
                    main.ShowInternetError();

                    // The back step is skipped on a destroyed activity; the keyboard is closed
                    // either way.
                    if (!main.IsDestroyed)
                    {
                        main.OnBackPressed();
                    }

                    main.CloseSearchKeyboard();

                    return false;
                }

                main.NavigateTo("search");

                return true;
            }
        }
    }
}
