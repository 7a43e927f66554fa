/*
 * Draws the app's audio player as an Android support fragment, with a collapsed bar and an
 * expanded view, and keeps both in step with a PlayerViewModel. OnCreateView finds the views,
 * wires click handlers and the app, activity, caster and event-monitor events, then calls the
 * Update* methods once to fill everything. From OnResume to OnPause the view model's
 * PropertyChanged handler moves to the UI thread and calls the Update* methods that match each
 * changed property. ToggleExpanded switches between the two layouts; before the view exists it
 * stores the requested state in Arguments, and when leaving the collapsed state it refreshes
 * everything. Artwork loads on background tasks and is applied back on the UI thread, while the
 * MoPub banner, sharing, voting, skipping, the sleep timer and show-reminder bubbles all read the
 * same shared view model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Android.Animation;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Support.V7.App;
using Android.Support.Graphics.Drawable;
using Android.Support.V7.Media;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using IxsaZo.Android.Activities;
using IxsaZo.Android.Playback;
using IxsaZo.Android.ProgressiveImage;
using IxsaZo.Android.Support;
using IxsaZo.Android.UI;
using IxsaZo.Android.Views;
using IxsaZo.Api;
using IxsaZo.Playback;
using IxsaZo.Support;
using IxsaZo.Logging;
using IxsaZo.ViewModels;
using Com.Appsflyer;
using Square.Picasso;
using Console = System.Console;
using MoPub.MobileAds;
using MoPub.MobileAds.Factories;
using MoPub.MobileAds.Nonstandard;
using MoPub.Common;
using MoPub.Common.Enums;
using MoPub.RxJava;
using Timer = System.Threading.Timer;
using Fragment = Android.Support.V4.App.Fragment;
using AlertDialog = Android.App.AlertDialog;
using MediaRouteButton = Android.Support.V7.App.MediaRouteButton;

namespace IxsaZo.Android.Fragments
{
    /// <summary>
    /// Also serves as the MoPub banner listener for its own banner view; the AdsEnabled setter
    /// assigns it when ads are turned on.
    /// </summary>
    public class PlayerFragment
        : Fragment
        , MoPubView.IBannerAdListener
    {
        /// <summary>
        /// Bundle key under which Init stores the requested PlayerVisibility as an int;
        /// OnCreateView reads it back to choose the starting layout.
        /// </summary>
        const String ExpandedStateKey = "PlayerFragment.ExpandedState";
        /// <summary>
        /// Width, in tiles, of the window UpdateTrackTiles searches when it looks for the currently
        /// shown track in a rebuilt tile list.
        /// </summary>
        const int VisibleTiles = 3;
        /// <summary>
        /// Extra seconds the show-reminder bubble stays on screen after the countdown reaches the
        /// show start, before the one-shot timer hides it.
        /// </summary>
        const int ReminderBubbleHideDelaySeconds = 10;
        private readonly Logger logger = LogManager.GetLogger("PlayerFragment");

        /// <summary>
        /// Current layout state. ToggleExpanded compares the requested state against it and returns
        /// early when they are equal, so assigning it elsewhere can make a later toggle do nothing.
        /// </summary>
        public MainActivity.PlayerVisibility PlayerVisibility { get; set; }

        /* Views */
        private double artWidthRatio;

        /// <summary>
        /// The app's own Application type, read in OnCreate; it gives access to App (audio player,
        /// member session, event monitor), PushEnabled and the interstitial ad dispatcher.
        /// </summary>
        private Application androidApp;
        private View rootView;
        private ViewGroup mediaInfoContainer;
        private ViewGroup horizontalInfoContainer;
        private FrescoProgressiveView smallArtImageView;
        private TextView mediaTypeLabel;
        private TextView mediaNameLabel;
        private RelativeLayout topAdvertisementLabelContainer;
        private MediaRouteButton mediaRouteButton;
        private ViewGroup topRightIconContainer;
        private RelativeLayout favoriteRelativeLayout;
        private ImageView favoriteIconImageView;
        private RelativeLayout infoIconContainer;
        private ImageView iconView;
        private ArtworkStackView artworkStackView;
        private RelativeLayout trackInfoRelativeLayout;
        private TextView trackArtistLabel;
        private TextView trackTitleLabel;
        private SmallFollowButton followShowButton;
        private AudioAdCompanionView audioAdCompanionView;

        private ImageButton playerLikeImageButton;
        private ImageButton playerDislikeImageButton;
        private ImageButton playPauseImageButton;
        /// <summary>
        /// Separate view the downvote bubble points at, so the bubble's anchor need not be the
        /// dislike button itself.
        /// </summary>
        private View playerDislikeAnchor;
        private ProgressBar bufferingProgressBar;
        private RelativeLayout shareRelativeLayout;
        private RelativeLayout controlsShareRelativeLayout;
        private RelativeLayout sleepTimerButtonRelativeLayout;
        private RelativeLayout skipTrackRelativeLayout;
        private ImageView skipTrackImageView;
        private ImageView sleepTimerImageView;
        private RelativeLayout sleepTimerRelativeLayout;
        private TextView sleepTimerLabel;
        private ProgressBar progressBar;
        private SeekBar seekBar;
        private TextView currentTimeLabel;
        private TextView durationLabel;
        private TextView onAirLabel;
        private RelativeLayout adAreaRelativeLayout;
        private ImageView placeholderAdImageView;
        private MoPubView bannerAdMoPubView;
        private RelativeLayout collapsePlayerButtonRelativeLayout;
        private ImageView collapsePlayerButtonImageView;
        private RelativeLayout expandPlayerButtonRelativeLayout;
        private RelativeLayout expandedPlayerRelativeLayout;
        private FrescoProgressiveView collapsedArtImageView;
        private TextView collapsedOnAirLabel;
        private RelativeLayout collapsedPlayerRelativeLayout;
        private RelativeLayout collapsedPlayPauseButtonRelativeLayout;
        /// <summary>
        /// Its background is repainted by ApplySlideOffset on every slide step to blend the accent
        /// colour toward transparent.
        /// </summary>
        private View colorTransitionOverlay;
        private ImageView collapsedPlayPauseButtonImageButton;
        private ProgressBar collapsedProgressBar;
        private TextView collapsedPrimaryInfoLabel;
        private TextView collapsedNowPlayingLabel;
        private LinearLayout noInternetLayout;
        private TextView noInternetLabel;
        private LinearLayout advertisementLabelContainer;
        private TextView advertisementLabel;
        private TextView removeAdsLabel;
        /// <summary>
        /// Kept so OnDestroyView can dismiss a sleep-timer dialog that is still open.
        /// </summary>
        private Dialog sleepTimerDialog;
        /// <summary>
        /// Non-null while a show reminder bubble is on screen. Its Dismissed handler and the
        /// auto-hide timer reset it to null, and the reminder handler refuses to build a second
        /// bubble while it is set.
        /// </summary>
        private BubbleMessage showReminderBubbleMessage;
        /// <summary>
        /// Kept so a new skip or downvote bubble first hides the previous one, and so ad playback,
        /// configuration changes and view teardown can hide it.
        /// </summary>
        private BubbleMessage trackSkippingBubbleMessage;
        /// <summary>
        /// Same role as the skip bubble field; both bubble fields are hidden together before either
        /// is replaced.
        /// </summary>
        private BubbleMessage downvoteBubbleMessage;

        private int artStackHeight;
        /// <summary>
        /// Pixel size read once in OnCreate and used to request channel, playlist and show images
        /// for the small art view.
        /// </summary>
        private int smallArtSize;
        /// <summary>
        /// Token source of the running sleep-timer label loop; null means no loop runs, which
        /// StartUpdatingSleepTimer checks so it never starts a second loop.
        /// </summary>
        private CancellationTokenSource sleepTimerIndicatorCts;
        /// <summary>
        /// Cached premium flag; AppOnPropertyChanged compares against it so SetupLayout only runs
        /// when the member's premium state actually changes.
        /// </summary>
        private bool memberHasPremium;
        /// <summary>
        /// Backing field for AdsEnabled. It starts false, so the setter's early return makes a
        /// first assignment of false do nothing.
        /// </summary>
        private bool adsEnabled;
        /// <summary>
        /// Set only by ToggleExpanded while the view exists. It makes IsFullyVisible true and
        /// routes bubbles into the expanded layout.
        /// </summary>
        private bool isTabletMode;
        /// <summary>
        /// Gate for most click handlers: when false they call ShowInternetError and return.
        /// ToggleInternetAvailable is its only writer after OnCreate.
        /// </summary>
        private bool availableNetwork;
        private PlayerViewModel viewModel;
        /// <summary>
        /// One-second repeating timer that rewrites the reminder bubble's countdown text; it is
        /// disposed when a new reminder arrives, when the live-interrupt event fires, or on a tick
        /// that finds the bubble gone.
        /// </summary>
        private Timer scheduledEventCountdownTimer;

        /// <summary>
        /// Largest artwork edge in pixels, also the size requested for placeholder art. It is
        /// computed in OnCreate and recomputed on each ResizeArtworkStackView pass.
        /// </summary>
        private int maxArtHeight;
        /// <summary>
        /// Cleared by ResizeArtworkStackView when the artwork is dropped for lack of space;
        /// UpdateFollowShowButton hides the follow button while it is false.
        /// </summary>
        private bool haveRoomForFollowButton;
        /// <summary>
        /// One-shot timer that hides the reminder bubble a fixed delay after the show is due to
        /// start.
        /// </summary>
        private Timer scheduledEventRemoveBubbleTimer;
        /// <summary>
        /// Created in OnCreateView and shared by every small, collapsed and placeholder art load.
        /// </summary>
        private FrescoBitmapLoader bitmapLoader;
        private ValueAnimator toggleColorAnimator;

        /// <summary>
        /// On a phone only the Expanded state counts; in tablet mode the expanded layout is always
        /// on screen, so this is always true. It controls banner auto-refresh and whether the
        /// sleep-timer label ticks.
        /// </summary>
        private bool IsFullyVisible
        { 
            get { return PlayerVisibility == MainActivity.PlayerVisibility.Expanded || isTabletMode; }
        }

        /// <summary>
        /// Expanding counts as partly visible: ToggleExpanded then shows the expanded layout but
        /// does not load or auto-refresh a banner.
        /// </summary>
        private bool IsPartiallyVisible
        {
            get { return PlayerVisibility == MainActivity.PlayerVisibility.Expanding; }
        }

        /// <summary>
        /// Scheduled-event monitor of the shared app; this fragment subscribes to it only when
        /// Config.Instance.ShowsEnabled is true.
        /// </summary>
        private ScheduledEventMonitor EventMonitor
        {
            get
            {
                return androidApp.App.ScheduledEventMonitor;
            }
        }

        /// <summary>
        /// Null when the audio player's caster is not this GoogleCaster type, so every use goes
        /// through a null check.
        /// </summary>
        private GoogleCaster GoogleCaster
        {
            get
            {
                return androidApp.App.AudioPlayer.GoogleCaster as GoogleCaster;
            }
        }

        /// <summary>
        /// Write-only switch for the banner. An equal value returns at once. Turning ads on sets
        /// the ad unit, makes this fragment the listener and loads at once only when fully visible;
        /// turning them off hides the ad area and destroys the banner view.
        /// </summary>
        private bool AdsEnabled
        {
            set
            {
                if (adsEnabled == value) { return; }
                adsEnabled = value;
                if (adsEnabled)
                {
                    bannerAdMoPubView.AdUnitId = Config.Instance.MoPubBannerId;
                    bannerAdMoPubView.BannerAdListener = this;
                    // Auto-refresh only while the banner can be seen; ToggleExpanded rewrites this
                    // flag on each visibility change.
                    bannerAdMoPubView.AutorefreshEnabled = IsFullyVisible;
                    if (IsFullyVisible)
                    {
                        bannerAdMoPubView.LoadAd(MoPubView.MoPubAdSize.MatchView);
                    }
                }
                else
                {
                    adAreaRelativeLayout.Visibility = ViewStates.Gone;
                    bannerAdMoPubView.Destroy();
                }
            }
        }

        /// <summary>
        /// Hard cast of the hosting activity; every MainActivity member used below goes through it.
        /// </summary>
        private MainActivity MainActivity
        {
            get { return (MainActivity)Activity; }
        }

        /// <summary>
        /// ToggleExpanded uses this to decide between applying a state now and storing it in
        /// Arguments for OnCreateView.
        /// </summary>
        public bool IsViewCreated()
        {
            // The view will be null if the fragment isn't currently in the hierarchy
            return rootView != null;
        }

        /// <summary>
        /// Creates the view model, which lives until OnDestroy disposes it, and computes the
        /// artwork size limits from resources before any view exists.
        /// </summary>
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            androidApp = (Application) Activity.Application;

            viewModel = new PlayerViewModel();

            availableNetwork = true; // should give us some time to check connectivity, because initially we're not connected

            artWidthRatio = Resources.ReadFloat(Resource.Dimension.art_ui_max_width_ratio_of_height);
            var columns = Resources.GetInteger(Resource.Integer.column_count);
            // The screen width is divided by the column count in integer arithmetic before the
            // ratio is applied. Example: width 1080, 2 columns and ratio 1.2 give 540 * 1.2 = 648,
            // and the smaller of 648 and the preferred maximum is kept.
            maxArtHeight = Math.Min(
                (int) ((Resources.DisplayMetrics.WidthPixels/columns)*artWidthRatio),
                Resources.GetDimensionPixelSize(Resource.Dimension.art_ui_artwork_height_preferred_max));
            smallArtSize = Resources.GetDimensionPixelSize(Resource.Dimension.ui_small_art_size);
        }

        /// <summary>
        /// The banner is null if no view was ever created; the view model is disposed before the
        /// base call.
        /// </summary>
        public override void OnDestroy()
        {
            bannerAdMoPubView?.Destroy();
            viewModel.Dispose();
            base.OnDestroy();
        }

        /// <summary>
        /// The order matters: views are looked up first, ad and premium state are set before
        /// SetupLayout, the starting layout is chosen, handlers are wired, and only then does each
        /// Update* method fill the views from the current view model.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Inflated without attaching to the container; the fragment manager adds the returned
            // view.
            rootView = inflater.Inflate(Resource.Layout.fragment_player, container, false);
            mediaInfoContainer = rootView.FindViewById<ViewGroup>(Resource.Id.media_info_container);
            horizontalInfoContainer = rootView.FindViewById<ViewGroup>(Resource.Id.horiz_info_container);
            smallArtImageView = rootView.FindViewById<FrescoProgressiveView>(Resource.Id.art_image_view);
            mediaTypeLabel = rootView.FindViewById<TextView>(Resource.Id.expanded_media_type_label);
            mediaNameLabel = rootView.FindViewById<TextView>(Resource.Id.expanded_primary_info_label);
            topAdvertisementLabelContainer = rootView.FindViewById<RelativeLayout>(Resource.Id.advertisement_container_layout);
            mediaRouteButton = rootView.FindViewById<MediaRouteButton>(Resource.Id.cast_button);
            topRightIconContainer = rootView.FindViewById<ViewGroup>(Resource.Id.top_right_icon_container);
            favoriteRelativeLayout = rootView.FindViewById<RelativeLayout>(Resource.Id.favorite_relative_layout);
            favoriteIconImageView = rootView.FindViewById<ImageView>(Resource.Id.player_favorite_image_view);
            infoIconContainer = rootView.FindViewById<RelativeLayout>(Resource.Id.player_info_container);
            iconView = rootView.FindViewById<ImageView>(Resource.Id.player_info_image_view);
            artworkStackView = rootView.FindViewById<ArtworkStackView>(Resource.Id.artwork_stack);
            trackInfoRelativeLayout = rootView.FindViewById<RelativeLayout>(Resource.Id.track_info_relative_layout);
            trackArtistLabel = rootView.FindViewById<TextView>(Resource.Id.track_artist_label);
            trackTitleLabel = rootView.FindViewById<TextView>(Resource.Id.track_title_label);
            followShowButton = rootView.FindViewById<SmallFollowButton>(Resource.Id.show_follow_btn);
            playerLikeImageButton = rootView.FindViewById<ImageButton>(Resource.Id.upvote_btn);
            playerDislikeImageButton = rootView.FindViewById<ImageButton>(Resource.Id.downvote_btn);
            playerDislikeAnchor = rootView.FindViewById(Resource.Id.downvote_anchor);
            playPauseImageButton = rootView.FindViewById<ImageButton>(Resource.Id.play_pause_btn);
            colorTransitionOverlay = rootView.FindViewById(Resource.Id.color_transition_overlay);
            bufferingProgressBar = rootView.FindViewById<ProgressBar>(Resource.Id.player_indeterminate_progress_bar);
            shareRelativeLayout = rootView.FindViewById<RelativeLayout>(Resource.Id.share_relative_layout);
            controlsShareRelativeLayout = rootView.FindViewById<RelativeLayout>(Resource.Id.player_controls_share_relative_layout);
            skipTrackRelativeLayout = rootView.FindViewById<RelativeLayout>(Resource.Id.skip_track_relative_layout);
            skipTrackImageView = rootView.FindViewById<ImageView>(Resource.Id.skip_track_image_view);
            sleepTimerButtonRelativeLayout = rootView.FindViewById<RelativeLayout>(Resource.Id.sleep_timer_button_relative_layout);
            sleepTimerImageView = rootView.FindViewById<ImageView>(Resource.Id.sleep_timer_image_view);
            sleepTimerRelativeLayout = rootView.FindViewById<RelativeLayout>(Resource.Id.sleep_timer_indicator_relative_layout);
            sleepTimerLabel = rootView.FindViewById<TextView>(Resource.Id.sleep_timer_label);
            onAirLabel = rootView.FindViewById<TextView>(Resource.Id.didj_onair_label);
            progressBar = rootView.FindViewById<ProgressBar>(Resource.Id.s_progress);
            seekBar = rootView.FindViewById<SeekBar>(Resource.Id.seek_bar);
            currentTimeLabel = rootView.FindViewById<TextView>(Resource.Id.current_time);
            durationLabel = rootView.FindViewById<TextView>(Resource.Id.duration);
            adAreaRelativeLayout = rootView.FindViewById<RelativeLayout>(Resource.Id.advertisement_layout);
            placeholderAdImageView = rootView.FindViewById<ImageView>(Resource.Id.advertisement_image_view);
            bannerAdMoPubView = rootView.FindViewById<MoPubView>(Resource.Id.mopub_ad_view);
            collapsedArtImageView = rootView.FindViewById<FrescoProgressiveView>(Resource.Id.art_imageview_collapsed);
            collapsePlayerButtonRelativeLayout = rootView.FindViewById<RelativeLayout>(Resource.Id.collapse_player_button_relative_layout);
            collapsePlayerButtonImageView = rootView.FindViewById<ImageView>(Resource.Id.collapse_player_button_imageview);
            collapsedOnAirLabel = rootView.FindViewById<TextView>(Resource.Id.didj_onair_label_collapse);
            expandPlayerButtonRelativeLayout = rootView.FindViewById<RelativeLayout>(Resource.Id.expand_button_relative_layout);
            collapsedPlayerRelativeLayout = rootView.FindViewById<RelativeLayout>(Resource.Id.collapsed_bar_relative_layout);
            expandedPlayerRelativeLayout = rootView.FindViewById<RelativeLayout>(Resource.Id.main_player_relative_layout);
            collapsedPlayPauseButtonRelativeLayout = rootView.FindViewById<RelativeLayout>(Resource.Id.play_pause_collapsed_relative_layout);
            collapsedPlayPauseButtonImageButton = rootView.FindViewById<ImageView>(Resource.Id.play_pause_collapsed_imagebutton);
            collapsedProgressBar = rootView.FindViewById<ProgressBar>(Resource.Id.progressBar_collapsed);
            collapsedPrimaryInfoLabel = rootView.FindViewById<TextView>(Resource.Id.title_textview_collapsed);
            collapsedNowPlayingLabel = rootView.FindViewById<TextView>(Resource.Id.artist_textview_collapsed);
            noInternetLayout = rootView.FindViewById<LinearLayout>(Resource.Id.none_available_linear_layout);
            noInternetLabel = rootView.FindViewById<TextView>(Resource.Id.none_available_text_view);
            advertisementLabelContainer = rootView.FindViewById<LinearLayout>(Resource.Id.advertisement_label_container);
            advertisementLabel = rootView.FindViewById<TextView>(Resource.Id.advertisement_label);
            removeAdsLabel = rootView.FindViewById<TextView>(Resource.Id.remove_ads_label);
            audioAdCompanionView = rootView.FindViewById<AudioAdCompanionView>(Resource.Id.audioad_companion_view);

            // Loads the info icon through VectorDrawableCompat so the vector resource renders with
            // the activity theme.
            iconView.SetImageDrawable(VectorDrawableCompat.Create(Resources, Resource.Drawable.ic_info, Activity.Theme));

            // Hands the companion view to the interstitial dispatcher's ad manager so audio ads
            // have a view to draw into.
            this.androidApp.InterstitialAdDispatcher.GoogleImaManager.AudioAdCompanionView = audioAdCompanionView;

            // Tablets keep the player expanded, so the collapse button is removed there.
            collapsePlayerButtonRelativeLayout.Visibility = MainActivity.IsTabletMode ? ViewStates.Gone : ViewStates.Visible;
            // Ads stay on unless a member session exists with active premium; a null session
            // counts as not premium.
            AdsEnabled = androidApp.App.MemberSession?.Member.PremiumIsActive() != true;

            playPauseImageButton.ContentDescription = Resources.GetString(Resource.String.pause);
            collapsedPlayPauseButtonRelativeLayout.ContentDescription = Resources.GetString(Resource.String.pause);
            // Same rule as the line that enables ads: false when there is no session, otherwise
            // the member's premium flag.
            memberHasPremium = androidApp.App.MemberSession != null && androidApp.App.MemberSession.Member.PremiumIsActive();

            bitmapLoader = new FrescoBitmapLoader();

            // Reapplies AdsEnabled from memberHasPremium; if it matches the value just set, the
            // setter returns without touching the banner.
            SetupLayout();

            // Arguments hold a state requested through ToggleExpanded before the view existed;
            // without one the player starts collapsed. Because rootView is already assigned,
            // ToggleExpanded applies the state now rather than storing it again.
            if (Arguments?.ContainsKey(ExpandedStateKey) == true)
            {
                var arg = (MainActivity.PlayerVisibility)Arguments.GetInt(ExpandedStateKey);
                ToggleExpanded(arg, MainActivity.IsTabletMode);
            }
            else
            {
                ToggleExpanded(MainActivity.PlayerVisibility.Collapsed, MainActivity.IsTabletMode);
            }

            // Prevent clicks on the player from causing actions on behind it
            rootView.Click += (sender, args) => {};

            // Soundless
            rootView.SoundEffectsEnabled = false;

            // Both share buttons use one handler; UpdateShareButtons keeps at most one of them
            // visible.
            shareRelativeLayout.Click += ShareClicked;
            controlsShareRelativeLayout.Click += ShareClicked;
            skipTrackRelativeLayout.Click += TrackSkipClicked;
            playerLikeImageButton.Click += LikeClicked;
            playerDislikeImageButton.Click += DislikeClicked;
            sleepTimerButtonRelativeLayout.Click += SleepTimerClicked;
            // The collapsed art and both play/pause buttons all route to PlayStopClicked, as do
            // the audio-ad companion's play/pause events.
            collapsedArtImageView.Click += PlayStopClicked;
            collapsedPlayPauseButtonRelativeLayout.Click += PlayStopClicked;
            playPauseImageButton.Click += PlayStopClicked;
            favoriteRelativeLayout.Click += FavoriteClicked;
            mediaInfoContainer.Click += InfoClicked;
            infoIconContainer.Click += InfoClicked;
            // Expanding goes through the activity's PlayerStatus rather than calling
            // ToggleExpanded directly.
            expandPlayerButtonRelativeLayout.Click += (s, a) => { MainActivity.PlayerStatus = MainActivity.PlayerVisibility.Expanded; };
            collapsePlayerButtonRelativeLayout.Click += CollapsePlayerClicked;
            audioAdCompanionView.PlayPauseClicked += PlayStopClicked;
            audioAdCompanionView.CollapseClicked += CollapsePlayerClicked;
            audioAdCompanionView.RemoveAdsClicked += (s, a) => { OpenPremiumPurchasePage(); };
            audioAdCompanionView.FallbackAdClicked += (s, a) => { OpenPremiumPurchasePage(); };

            // A long press copies the selected track to the clipboard; a short tap opens the event
            // or show page.
            trackArtistLabel.LongClick += TrackLongClicked;
            trackTitleLabel.LongClick += TrackLongClicked;
 

            // Special behavior on single track click when in event
            // The click to go to event info view only works if event is active
            trackArtistLabel.Click += TrackClicked;
            trackTitleLabel.Click += TrackClicked;

            // Clicking on follow button
            if (followShowButton != null)
            {
                // Checking the button follows the current show. Unless global reminders and push
                // are both already on, the user is asked, and the answer turns reminders for this
                // show on or off. Unchecking only unfollows.
                followShowButton.Click += async delegate
                {
                    if (followShowButton.Checked)
                    {
                        viewModel.FollowCurrentShow();
                        if (viewModel.IsGlobalShowReminderEnabled && androidApp.PushEnabled)
                        {
                            // This user already enabled reminders
                        }
                        else if (await Util.AskToEnableShowReminder())
                        {
                            viewModel.ToggleEventRemindersForCurrentShow(true);
                        }
                        else
                        {
                            viewModel.ToggleEventRemindersForCurrentShow(false);
                        }
                    }
                    else
                    {
                        viewModel.UnfollowCurrentShow();
                    }

                    // Passes the inverse of Checked, so a follow logs false and an unfollow logs
                    // true.
                    FlurryHelper.FollowEvent.LogEvent(FlurryHelper.FollowOrigins.Player, FlurryHelper.Items.Show, !followShowButton.Checked);
                };
            }

            // Premium click listeners
            advertisementLabelContainer.Click += delegate
            {
                FlurryHelper.PremiumBannerTappedEvent.LogEvent(FlurryHelper.PremiumOrigins.Player);
                OpenPremiumPurchasePage();
            };

            placeholderAdImageView.Click += (sender, e) =>
            {
                FlurryHelper.PremiumBannerTappedEvent.LogEvent(FlurryHelper.PremiumOrigins.Player);
                OpenPremiumPurchasePage();
            };

            // Sets the tile size before any tiles are added to the stack.
            artworkStackView.ArtSize = maxArtHeight;

            // A tile picked by the user is handed to the view model as UserSelectedTrack.
            artworkStackView.TrackSelected += track => viewModel.UserSelectedTrack = track;

            // The cast button is wired to the media router only when the caster exists.
            GoogleCaster?.WireUpMediaRouter(mediaRouteButton);

            // The handler ignores changes that did not come from the user, so progress set by
            // UpdateProgress does not trigger a seek.
            seekBar.ProgressChanged += SeekBarOnProgressChanged;

            // Set player on panel for sliding up and down
            if (!MainActivity.IsTabletMode)
            {
                // On phones, dragging the collapsed bar slides the panel; tablets have no sliding
                // panel to attach.
                MainActivity.SlidingUpPanelLayout.SetDragView(collapsedPlayerRelativeLayout);
            }

            // These move the reminder bubble between the collapsed and expanded layouts;
            // OnDestroyView removes both handlers.
            MainActivity.PlayerCollapsed += MainActivityOnPlayerCollapsed;
            MainActivity.PlayerExpanded += MainActivityOnPlayerExpanded;

            rootView.Click += (sender, args) => { };

            // Watches the member session so a change in premium state can turn ads on or off.
            androidApp.App.PropertyChanged += AppOnPropertyChanged;
            if (GoogleCaster != null)
            {
                GoogleCaster.PropertyChanged += GoogleCasterOnPropertyChanged;
            }
            // Subscribed only when shows are enabled; OnDestroyView checks the same flag so
            // subscribe and unsubscribe stay paired.
            if (Config.Instance.ShowsEnabled)
            {
                EventMonitor.LiveEventReminderFired += EventMonitorOnLiveEventReminderFired;
                EventMonitor.InterruptRadioForLiveShow += EventMonitorOnInterruptRadioForLiveShow;
            }

            // First full fill of every view. The view model subscription itself is only added in
            // OnResume.
            UpdateChannelData();
            UpdateShowData();
            UpdatePlaylistData();
            UpdatePlayingTrack();
            UpdateSelectedTrack();
            UpdateVote();
            UpdatePlayStopButton();
            UpdateNowPlayingAnimation();
            UpdateFavoriteState();
            UpdateSleepTimerIndicator();
            UpdatePlayerMode();
            UpdateRemoteDevice();
            UpdateGoogleCastButton();
            UpdateOnAirState();
            UpdateInterfaceForAdstate();
            UpdateMediaName();

            // Tiles are built here only when a track is already selected; otherwise they wait for
            // a view model change.
            if (viewModel.SelectedTrack != null)
            {
                UpdateTrackTiles();
            }
            return rootView;
        }

        /// <summary>
        /// Removes each handler added in OnCreateView so the app, activity, caster and event
        /// monitor stop calling into dead views, then stops the sleep loop, dismisses the dialog,
        /// destroys the banner and hides all bubbles.
        /// </summary>
        public override void OnDestroyView()
        {
            base.OnDestroyView();
            androidApp.App.PropertyChanged -= AppOnPropertyChanged;
            MainActivity.PlayerCollapsed -= MainActivityOnPlayerCollapsed;
            MainActivity.PlayerExpanded -= MainActivityOnPlayerExpanded;
            if (GoogleCaster != null)
            {
                GoogleCaster.PropertyChanged -= GoogleCasterOnPropertyChanged;
            }
            if (Config.Instance.ShowsEnabled)
            {
                EventMonitor.LiveEventReminderFired -= EventMonitorOnLiveEventReminderFired;
                EventMonitor.InterruptRadioForLiveShow -= EventMonitorOnInterruptRadioForLiveShow;
            }
            StopUpdatingSleepTimer();

            sleepTimerDialog?.Dismiss();

            // MoPub
            bannerAdMoPubView?.Destroy();

            showReminderBubbleMessage?.Hide();
            trackSkippingBubbleMessage?.Hide();
            downvoteBubbleMessage?.Hide();
        }

        /// <summary>
        /// The view model is observed only while resumed. Changes made while paused are picked up
        /// by refreshing a subset of views here before ResumePlayer runs.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();
            viewModel.PropertyChanged += ViewModelOnPropertyChanged;
            UpdateChannelData();
            UpdateShowData();
            UpdatePlaylistData();
            UpdatePlayerMode();
            UpdateRemoteDevice();
            UpdatePlayStopButton();
            viewModel.ResumePlayer();
        }

        /// <summary>
        /// After this, view model changes are missed until OnResume, or ToggleExpanded leaving the
        /// collapsed state, refreshes the views.
        /// </summary>
        public override void OnPause()
        {
            base.OnPause();
            viewModel.PropertyChanged -= ViewModelOnPropertyChanged;
        }

        /// <summary>
        /// The skip and downvote bubbles are anchored to views that may move after a configuration
        /// change, so both are hidden; the show reminder bubble stays.
        /// </summary>
        public override void OnConfigurationChanged(global::Android.Content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);

            trackSkippingBubbleMessage?.Hide();
            downvoteBubbleMessage?.Hide();
        }

        /// <summary>
        /// ArgbEvaluator blends each channel, alpha included, between the accent colour and
        /// transparent. An offset of 0 gives the full accent colour, 1 gives transparent, and 0.5
        /// gives an even mix with half alpha.
        /// </summary>
        public void ApplySlideOffset(float slideOffset)
        {
            var argbEvaluator = new ArgbEvaluator();
            var a = ContextCompat.GetColor(Activity, Resource.Color.primary_material_green_accent);
            var b = Color.Transparent.ToArgb();
            
            var blendedColor = argbEvaluator.Evaluate(slideOffset, a, b);
            colorTransitionOverlay.SetBackgroundColor(new Color((int)blendedColor));
        }

        /// <summary>
        /// Applies a layout state and records the tablet flag. The collapsed bar and the expanded
        /// layout are mutually exclusive, skip and ad views follow visibility, and leaving the
        /// collapsed state refreshes every view because events may have been missed.
        /// </summary>
        public void ToggleExpanded(MainActivity.PlayerVisibility playerVisibility, bool isTabletMode)
        {
            logger.Debug("Toggle expanded");

            // Same state: no view work and no banner reload.
            if (PlayerVisibility == playerVisibility) { return; }

            // Before the view exists, the state is stored for OnCreateView and PlayerVisibility is
            // left unchanged, so the call from OnCreateView is not swallowed by the equality
            // check.
            if (!IsViewCreated())
            {
                Init(playerVisibility);
                return;
            }

            var oldVisibility = PlayerVisibility;

            PlayerVisibility = playerVisibility;

            this.isTabletMode = isTabletMode;

            var fullyVisible = IsFullyVisible;
            var someVisible = fullyVisible || IsPartiallyVisible;

            // The collapsed bar shows only when nothing of the expanded layout is visible;
            // Expanding already shows the expanded layout.
            ToggleVisible(collapsedPlayerRelativeLayout, !someVisible);
            ToggleVisible(expandedPlayerRelativeLayout, someVisible);
            ToggleVisible(skipTrackRelativeLayout, someVisible && viewModel.SkipButtonVisible);
            UpdateCanSkip();

            // The resize is posted, so it runs after the visibility changes above have been laid
            // out.
            ResizeArtworkStackView();

            // The banner and its area appear only when ads are on and some of the expanded layout
            // is visible.
            ToggleVisible(bannerAdMoPubView, someVisible && adsEnabled);
            ToggleVisible(adAreaRelativeLayout, someVisible && adsEnabled);

            UpdateSummaryInfoView();

            // Fully collapsed: the sleep label stops ticking and both the refresh and the banner
            // load are skipped.
            if (!someVisible)
            {
                StopUpdatingSleepTimer();
                return;
            }

            if (oldVisibility == MainActivity.PlayerVisibility.Collapsed)
            {
                // Because we don't necessarily receive PropertyChanged events when this
                // fragment is paused, the values displayed in this freshly expanded fragment
                // are potentially stale.  Refresh them.
                UpdateStatus();
                UpdateCollapsedInfo();
                UpdateChannelData();
                UpdateShowData();
                UpdatePlaylistData();
                UpdatePlayingTrack();
                UpdateSelectedTrack();
                UpdateVote();
                UpdatePlayStopButton();
                UpdateFavoriteState();
                UpdateSleepTimerIndicator();
                UpdateProgress();
                UpdatePlayerMode();
                UpdateRemoteDevice();
                UpdateGoogleCastButton();
                UpdateInterfaceForAdstate();
                UpdateTrackTiles();
                UpdateMediaName();
                artworkStackView.Refresh();
            }
            // Only a fully visible player auto-refreshes and loads a banner; Expanding shows the
            // banner area without loading.
            bool refresh = fullyVisible && adsEnabled;
            bannerAdMoPubView.AutorefreshEnabled = refresh;
            if (refresh)
            {
                bannerAdMoPubView.LoadAd(MoPubView.MoPubAdSize.MatchView);
            }
        }

        /// <summary>
        /// Public entry so the activity can trigger the same offline feedback as a blocked button.
        /// </summary>
        public void ShowPlayerInternetError()
        {
            ShowInternetError();
        }

        /// <summary>
        /// Gone removes the view from layout, unlike Invisible, which UpdateVote uses to keep the
        /// vote buttons' space.
        /// </summary>
        private static void ToggleVisible(View v, bool visible)
        {
            v.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
        }

        /// <summary>
        /// A new Bundle replaces any previous Arguments, so only the last state requested before
        /// the view exists is kept.
        /// </summary>
        private void Init(MainActivity.PlayerVisibility playerVisibility)
        {
            var arg = new Bundle();
            arg.PutInt(ExpandedStateKey, (int)playerVisibility);
            Arguments = arg;
        }

        /// <summary>
        /// Reapplies ad state from memberHasPremium; it runs at view creation and again when the
        /// member's premium flag changes.
        /// </summary>
        private void SetupLayout()
        {
            AdsEnabled = !memberHasPremium;
        }

        /// <summary>
        /// Splits the screen height between artwork and track info. The work is posted to the
        /// artwork view's queue so it runs after pending layout passes. It also decides whether the
        /// follow button has room and sizes the ad companion to cover both areas.
        /// </summary>
        private void ResizeArtworkStackView()
        {
            artworkStackView.Post(() =>
            {
                // A posted action can run after the fragment has left its activity, when Resources
                // is no longer usable.
                if (Activity == null) { return; }
                // This tablet flag comes from a resource and is independent of the isTabletMode
                // field set by ToggleExpanded.
                var tabletMode = !Resources.GetBoolean(Resource.Boolean.smartphone_screen_for_player);

                var topPadHeight = tabletMode ? Resources.GetDimensionPixelSize(Resource.Dimension.ui_player_toppad_height) : 0;
                var advertisementLabelHeight = Resources.GetDimensionPixelSize(Resource.Dimension.ui_aa_label_height);
                var btmPadHeight = tabletMode ? Resources.GetDimensionPixelSize(Resource.Dimension.ui_player_btmpad_height) : 0;
                var adBannerHeight = adsEnabled ? Resources.GetDimensionPixelSize(Resource.Dimension.ui_player_ad_banner_height) : 0;
                var trackInfoPaddingMargin = Resources.GetDimensionPixelSize(Resource.Dimension.ui_player_ad_banner_portrait_label_margin);
                var displayHeight = Resources.DisplayMetrics.HeightPixels;

                // Example: display 1920, no tablet pads, banner 150, label 40 and margin 16 give
                // 1920 - 0 - 0 - 150 - 40 - 2 * 16 = 1698 pixels.
                var avail = displayHeight - topPadHeight - btmPadHeight - adBannerHeight - advertisementLabelHeight - trackInfoPaddingMargin * 2;

                var columns = Resources.GetInteger(Resource.Integer.column_count);
                // Recomputed with the current display metrics, so a width change after rotation is
                // reflected in the art size.
                maxArtHeight = Math.Min(
                    (int) ((Resources.DisplayMetrics.WidthPixels/columns)*artWidthRatio),
                    Resources.GetDimensionPixelSize(Resource.Dimension.art_ui_artwork_height_preferred_max));
                var minArtHeight = Resources.GetDimensionPixelSize(Resource.Dimension.art_ui_artwork_height_preferred_min);
                var usableArtHeight = maxArtHeight;
                
                // Only when less space is available than the maximum art size: the space is scaled
                // by the constant and passed to Clamp together with avail and maxArtHeight.
                // Example: avail 700 gives (int)(700 * 0.61803555) = 432 before clamping.
                if (avail < maxArtHeight)
                {
                    usableArtHeight = IxsaZo.Support.ExtensionMethods.Clamp((int) (avail*.61803555f), avail, maxArtHeight);
                }

                var infoHeight = Resources.GetDimensionPixelSize(Resource.Dimension.art_ui_expanded_player_info_height_small);
                // When the art would fall below its minimum and an advertisement label takes
                // height, the artwork is dropped entirely and all available height goes to the
                // track info.
                if (usableArtHeight < minArtHeight && advertisementLabelHeight > 0)
                {
                    usableArtHeight = 0;
                    infoHeight = avail;
                    haveRoomForFollowButton = avail >= infoHeight;
                }
                else
                {
                    haveRoomForFollowButton = true;
                }

                // The follow button is updated right away with the room flag just computed.
                UpdateFollowShowButton();

                trackInfoRelativeLayout.SetPadding(0, trackInfoPaddingMargin, 0, trackInfoPaddingMargin);

                // The artwork stack gets the art height, the ad companion gets art plus info
                // height so it covers the same area during an audio ad, and the track info gets
                // the rest.
                var artStackLayoutParams = (ViewGroup.MarginLayoutParams) artworkStackView.LayoutParameters;
                artStackLayoutParams.Height = usableArtHeight;
                artworkStackView.LayoutParameters = artStackLayoutParams;

                var audioAdCompanionLayoutParams = (ViewGroup.MarginLayoutParams)audioAdCompanionView.LayoutParameters;
                audioAdCompanionLayoutParams.Height = usableArtHeight + infoHeight;
                audioAdCompanionView.LayoutParameters = audioAdCompanionLayoutParams;

                var trackInfoLayoutParams = (FrameLayout.LayoutParams) trackInfoRelativeLayout.LayoutParameters;
                trackInfoLayoutParams.Height = infoHeight;
                trackInfoRelativeLayout.LayoutParameters = trackInfoLayoutParams;
            });
        }

        /// <summary>
        /// Offline mode dims the main controls to 0.2 alpha, disables seeking, shows the offline
        /// layout and re-sizes the artwork, because that layout can take room. Restoring sets alpha
        /// back to 1.
        /// </summary>
        public void ToggleInternetAvailable(bool available)
        {
            availableNetwork = available;
            noInternetLayout.Visibility = available ? ViewStates.Gone : ViewStates.Visible;
            ResizeArtworkStackView();
            favoriteIconImageView.Alpha = available ? 1 : 0.2f;
            playerLikeImageButton.Alpha = available ? 1 : 0.2f;
            playerDislikeImageButton.Alpha = available ? 1 : 0.2f;
            sleepTimerImageView.Alpha = available ? 1 : 0.2f;
            shareRelativeLayout.Alpha = available ? 1 : 0.2f;
            controlsShareRelativeLayout.Alpha = available ? 1 : 0.2f;
            seekBar.Enabled = available;
            seekBar.Alpha = available ? 1 : 0.2f;
            collapsePlayerButtonImageView.Alpha = available ? 1 : 0.2f;
            mediaNameLabel.Alpha = available ? 1 : 0.2f;
            advertisementLabel.Alpha = available ? 1 : 0.2f;
            removeAdsLabel.Alpha = available ? 1 : 0.2f;
        }

        /// <summary>
        /// Offline, the user gets the shake or activity error instead of navigating to the premium
        /// route.
        /// </summary>
        private void OpenPremiumPurchasePage()
        {
            if (!availableNetwork)
            {
                ShowInternetError();
                return;
            }

            Util.Go(Route.Premium);
        }

        /// <summary>
        /// A loop that updates the sleep-timer label once a second while a timer is active, and
        /// hides the indicator during audio ads. The null check at the top prevents a second loop;
        /// StopUpdatingSleepTimer ends the loop by cancelling and clearing the field.
        /// </summary>
        private async void StartUpdatingSleepTimer()
        {
            if (sleepTimerIndicatorCts != null) { return; }

            // The using block disposes the source when the loop exits. The loop condition also
            // checks for null, because StopUpdatingSleepTimer nulls the field.
            using (sleepTimerIndicatorCts = new CancellationTokenSource())
            {
                while (sleepTimerIndicatorCts != null && !sleepTimerIndicatorCts.IsCancellationRequested)
                {
                    try
                    {
                        if (viewModel.SleepTimerActive)
                        {
                            sleepTimerLabel.SetText(viewModel.SleepIn.FormatAsPlaybackTime(), TextView.BufferType.Normal);
                            sleepTimerRelativeLayout.Visibility = viewModel.AudioAdInProgress ? ViewStates.Gone : ViewStates.Visible;
                        }

                        // The delay takes the token so Stop ends the wait at once; the resulting
                        // TaskCanceledException is caught and the loop condition then ends the
                        // loop.
                        await Task.Delay(TimeSpan.FromSeconds(1), sleepTimerIndicatorCts.Token);
                    }
                    catch (TaskCanceledException)
                    {
                        // It's OK we are requesting this exception.
                        // ref: https://docs.microsoft.com/en-us/dotnet/standard/parallel-programming/task-cancellation
                    }
                }
            }
        }

        /// <summary>
        /// Safe to call when nothing runs: a null source returns at once. Cancelling wakes the
        /// loop's delay, and clearing the field lets a later Start begin a fresh loop.
        /// </summary>
        private void StopUpdatingSleepTimer()
        {
            if (sleepTimerIndicatorCts == null) { return; }

            sleepTimerIndicatorCts.Cancel();
            sleepTimerIndicatorCts.Dispose();
            sleepTimerIndicatorCts = null;
        }

        /// <summary>
        /// Shows the option labels (the dictionary's values). The chosen index picks the key at the
        /// same position, so both enumerations must list the options in the same order; for
        /// example, the third label sets SleepIn to the third key.
        /// </summary>
        private void OpenSleepTimerDialog()
        {
            var builder = new AlertDialog.Builder(Activity, Resource.Style.Theme_AppCompat_Dialog_Alert);
            builder.SetTitle(Resource.String.set_sleep_timer);
            builder.SetItems(
                viewModel.SleepTimerOptions.Select(kv => kv.Value).ToArray(),
                (sender, args) =>
                {
                    viewModel.SleepIn = viewModel.SleepTimerOptions.Select(kv => kv.Key).ToList()[args.Which];
                });
            builder.SetCancelable(true);

            sleepTimerDialog = builder.Create();
            sleepTimerDialog.Show();
        }

        /// <summary>
        /// Builds the share text and description for one target, or returns null when there is no
        /// URI to share or no case applies. Cases are tried in order: radio with a selected track,
        /// radio channel only, playlist with a selected track, playlist only, then any selected
        /// track. The "twitter" and "facebook" targets change the message format.
        /// </summary>
        private ShareHelper.ShareObject BuildShareObject(string networkName, string shareTarget = null)
        {
            var uri = viewModel.UriToShare();
            if (uri == null) { return null; }

            string message;
            string description;

            if (viewModel.SelectedTrack != null && viewModel.CurrentChannel != null && viewModel.Mode == PlayerViewModel.PlayerMode.Radio)
            {
                if (shareTarget == "twitter")
                {   
                    message = ShareHelper.BuildTwitterShareMessage(
                        /* Args: Resource ID, Track Title, ChannelName and NetworkName */
                        (Context)Activity,
                        Resource.String.sharing_this_track_on_channel_and_network,
                        String.Format("{0} - {1}", viewModel.SelectedTrack.DisplayArtist,
                            viewModel.SelectedTrack.DisplayTitle),
                        viewModel.CurrentChannel.Name,networkName);
                }
                else
                {
                    message = Resources.GetString(Resource.String.sharing_this_track_on_channel_and_network,
                        viewModel.SelectedTrack.DisplayTitle + " - " + viewModel.SelectedTrack.DisplayArtist,
                        viewModel.CurrentChannel.Name, networkName);
                }
                description = Resources.GetString(Resource.String.listening_to_the_channel_on_the_network,
                    viewModel.SelectedTrack.DisplayArtist + " - " + viewModel.SelectedTrack.DisplayTitle,
                    networkName);
                // When the track's artist and title push the description past 100 characters, it
                // is rebuilt with only the artist's name.
                if (description.Length > 100)
                {
                    // Track name too long; remove Song name from description
                    description = Resources.GetString(Resource.String.listening_to_the_channel_on_the_network,
                        viewModel.SelectedTrack.Artist.Name,
                        networkName);
                }

            }
            else if (viewModel.CurrentChannel != null && viewModel.Mode == PlayerViewModel.PlayerMode.Radio)
            {
                message = Resources.GetString(Resource.String.sharing_this_channel_on_network, viewModel.CurrentChannel.Name, networkName);
                description = Resources.GetString(Resource.String.listening_to_the_channel, viewModel.CurrentChannel.Name,
                    networkName);
            }
            else if (viewModel.SelectedTrack != null
                && viewModel.CurrentPlaylist != null
                && viewModel.Mode == PlayerViewModel.PlayerMode.Playlist)
            {
                string selectedTrackDisplayText = viewModel.SelectedTrack.DisplayArtist + " - " + viewModel.SelectedTrack.DisplayTitle;
                if (shareTarget == "twitter")
                {
                    message = ShareHelper.BuildTwitterShareMessage(
                        /* Args: Resource ID, Track Title, Playlist Name, Network Name */
                        (Context)Activity,
                        Resource.String.sharing_this_song_on_playlist_and_network_twitter,
                        selectedTrackDisplayText,
                        viewModel.CurrentPlaylist.Name,
                        networkName);
                }
                else
                {
                    message = Resources.GetString(Resource.String.sharing_this_song_on_playlist_and_network,
                        selectedTrackDisplayText, viewModel.CurrentPlaylist.Name, networkName);
                }

                description = Resources.GetString(Resource.String.listen_to_the_playlist_on_network,
                    viewModel.CurrentPlaylist.Name,
                    networkName);
            }
            else if (viewModel.CurrentPlaylist != null
                && viewModel.Mode == PlayerViewModel.PlayerMode.Playlist)
            {
                // With no selected track, the playlist's own share URI is added for Twitter and
                // the default target, while Facebook gets the bare URI as message.
                switch (shareTarget)
                {
                    case "twitter":
                        message = description =  Resources.GetString(Resource.String.sharing_this_playlist_on_network,
                            viewModel.CurrentPlaylist.Name, networkName);
                        message += " " + viewModel.CurrentPlaylist.ShareUri.AbsoluteUri;
                        break;
                    case "facebook":
                        message = viewModel.CurrentPlaylist.ShareUri.AbsoluteUri;
                        description = Resources.GetString(Resource.String.listen_to_the_playlist_on_network,
                            viewModel.CurrentPlaylist.Name, networkName);
                        break;
                    default:
                        description = message = Resources.GetString(Resource.String.listen_to_the_playlist_on_network,
                            viewModel.CurrentPlaylist.Name, networkName);
                        message += " " + viewModel.CurrentPlaylist.ShareUri.AbsoluteUri;
                        break;
                }
            }
            else if (viewModel.SelectedTrack != null)
            {
               description = message = Resources.GetString(Resource.String.listening_to_the_channel_on_the_network,
                    viewModel.SelectedTrack.DisplayArtist + " - " + viewModel.SelectedTrack.DisplayTitle,
                    networkName);
            }
            else { return null; }

            message = shareTarget == "facebook" ? uri.AbsoluteUri : message + " " + uri.AbsoluteUri;

            return new ShareHelper.ShareObject(message, description);
        }

        /* Event Handlers */

        private void ViewModelOnPropertyChanged(object sender,
            PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // The view model may raise events on any thread, so all handling runs on the UI
            // thread. Only PlayerViewModelPropertyChangedEventArgs are handled; other argument
            // types turn into null and fall to the default case.
            Activity.RunOnUiThread(() =>
            {
                var e = propertyChangedEventArgs as PlayerViewModelPropertyChangedEventArgs;
                switch (e?.PropertyName)
                {
                    // Old tiles are cleared before the new channel's data is shown so the stack
                    // never mixes channels.
                    case nameof(viewModel.CurrentChannel):
                        ClearArtworkStack();
                        UpdateChannelData();
                        UpdateMediaName();
                        break;

                    case nameof(viewModel.PlayingTrack):
                        UpdatePlayingTrack();
                        UpdateTrackTiles();
                        UpdateCanSkip();
                        UpdateFollowShowButton();
                        break;

                    case nameof(viewModel.SelectedTrack):
                        UpdateSelectedTrack();
                        UpdateShowData();
                        UpdateMediaName();
                        UpdateCanSkip();
                        // A selection the user made leaves the tiles alone, so the stack is not
                        // rebuilt while the user browses it; any other selection change rebuilds
                        // the tiles.
                        if (e.FromUser) { break; }
                        UpdateTrackTiles();
                        break;

                    case nameof(viewModel.CanFollow):
                        UpdateFollowShowButton();
                        break;

                    case nameof(viewModel.RelevantPlayerInfo):
                        UpdateCollapsedInfo();
                        break;

                    // After the tiles are rebuilt, the current index is moved back onto the
                    // selected track.
                    case nameof(viewModel.RecentTracks):
                        UpdateTrackTiles();
                        UpdatePlayingTrack();
                        SelectTileForSelectedTrack();
                        break;

                    case nameof(viewModel.Duration):
                        UpdatePlayingTrack();
                        UpdateProgress();
                        break;

                    case nameof(viewModel.CurrentPlaybackTime):
                        UpdateProgress();
                        break;

                    case nameof(viewModel.MostRecentTrackImage):
                        UpdateCollapsedArt();
                        UpdateTrackTiles();
                        break;

                    // All three vote properties are drawn by the same method.
                    case nameof(viewModel.CanVote):
                    case nameof(viewModel.Upvoted):
                    case nameof(viewModel.Downvoted):
                        UpdateVote();
                        break;

                    // A playback state change touches buttons, progress, ad layout, animation and
                    // skip state together.
                    case nameof(viewModel.State):
                        UpdateStatus();
                        UpdatePlayStopButton();
                        UpdateProgress();
                        UpdateInterfaceForAdstate();
                        UpdateNowPlayingAnimation();
                        UpdateCanSkip();
                        break;

                    case nameof(viewModel.ChannelIsFavorite):
                        UpdateFavoriteState();
                        break;

                    case nameof(viewModel.SleepTimerActive):
                        UpdateSleepTimerIndicator();
                        break;

                    case nameof(viewModel.IsCasting):
                    case nameof(viewModel.DeviceName):
                        UpdateRemoteDevice();
                        break;

                    case nameof(viewModel.Mode):
                        UpdatePlayerMode();
                        UpdateStatus();
                        UpdateChannelData();
                        UpdatePlaylistData();
                        UpdateSelectedTrack();
                        UpdateMediaName();
                        UpdateTrackTiles();
                        break;

                    case nameof(viewModel.CurrentShow):
                        ClearArtworkStack();
                        UpdateShowData();
                        UpdateTrackTiles();
                        UpdateMediaName();
                        break;
                    case nameof(viewModel.CurrentPlaylist):
                        ClearArtworkStack();
                        UpdatePlaylistData();
                        UpdateMediaName();
                        break;
                    case nameof(viewModel.ScheduledEventPlaying):
                        UpdateOnAirState();
                        UpdatePlayStopButton();
                        UpdateShowData();
                        UpdateMediaName();
                        break;
                    // Switching an audio ad on or off also changes whether skipping is allowed.
                    case nameof(viewModel.AudioAdInProgress):
                        {
                            UpdateInterfaceForAdstate();
                            UpdateCanSkip();
                            break;
                        }
                    case nameof(viewModel.CanSkip):
                        UpdateCanSkip();
                        break;
                    default:
                        break;
                }
            });
        }

        /// <summary>
        /// Reacts only to MemberSession changes. The premium flag is recomputed when a session
        /// exists and its premium state differs from the cached one; a session becoming null leaves
        /// the flag and the ads as they were.
        /// </summary>
        private void AppOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            IxsaZoApplication app = androidApp.App;
            switch (propertyChangedEventArgs.PropertyName)
            {
                case nameof(IxsaZoApplication.MemberSession):
                    if (app.MemberSession != null && memberHasPremium != androidApp.App.MemberSession.Member.PremiumIsActive())
                    {
                        memberHasPremium = androidApp.App.MemberSession.Member.PremiumIsActive();
                        SetupLayout();
                    }
                    break;
            }
        }

        /// <summary>
        /// After expanding, the reminder bubble is re-parented into the expanded layout and pointed
        /// at the small art, once layout has settled.
        /// </summary>
        private void MainActivityOnPlayerExpanded(object sender, EventArgs e)
        {
            if (showReminderBubbleMessage != null)
            {
                // See comment in `MainActivityOnPlayerCollapsed`
                expandedPlayerRelativeLayout.Post(() =>
                {
                    showReminderBubbleMessage.ContainerView = expandedPlayerRelativeLayout;
                    showReminderBubbleMessage.AnchorView = smallArtImageView;
                });
            }
        }

        /// <summary>
        /// After collapsing, the reminder bubble loses its container and points at the collapsed
        /// bar.
        /// </summary>
        private void MainActivityOnPlayerCollapsed(object sender, EventArgs e)
        {
            if (showReminderBubbleMessage != null)
            {
                // Schedule this for later, once the player layout has settled.
                collapsedPlayerRelativeLayout.Post(() =>
                {
                    showReminderBubbleMessage.ContainerView = null;
                    showReminderBubbleMessage.AnchorView = collapsedPlayerRelativeLayout;
                });
            }
        }

        /// <summary>
        /// Only cast availability matters here; it shows or hides the cast button.
        /// </summary>
        private void GoogleCasterOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            switch (propertyChangedEventArgs.PropertyName)
            {
                case nameof(GoogleCaster.CastAvailable):
                    UpdateGoogleCastButton();
                    break;
            }
        }

        /// <summary>
        /// Only in radio mode. The existing reminder bubble is reused: its countdown timer is
        /// stopped and its title and text change to the live-now message. When no bubble is shown,
        /// nothing happens.
        /// </summary>
        private void EventMonitorOnInterruptRadioForLiveShow(object sender, EventMonitorArgs args)
        {
            if (viewModel.Mode != PlayerViewModel.PlayerMode.Radio
                || Activity == null) { return; }

            Activity?.RunOnUiThread(() =>
            {
                if (showReminderBubbleMessage == null)
                {
                    return;
                }

                scheduledEventCountdownTimer?.Dispose();
                scheduledEventCountdownTimer = null;

                showReminderBubbleMessage.Title = args.Event.Show?.Name ?? string.Empty;
                showReminderBubbleMessage.Content = Resources.GetString(Resource.String.xxx_is_live_interrupt_radio_message, args.Channel?.Name ?? string.Empty);
            });
        }

        /// <summary>
        /// Only in radio mode, with one reminder bubble at a time. It shows the show name, a
        /// countdown of seconds to air and the show's compact image if one exists, then starts a
        /// per-second countdown timer and a one-shot timer that hides the bubble a little after the
        /// start time.
        /// </summary>
        private void EventMonitorOnLiveEventReminderFired(object sender, EventMonitorArgs args)
        {
            // Don't show bubble if we changed mode
            // The event should expire shortly anyway
            if (viewModel.Mode != PlayerViewModel.PlayerMode.Radio
                || Activity == null) { return; }

            Activity.RunOnUiThread(() =>
            {
                if (showReminderBubbleMessage != null)
                {
                    return;
                }
                
                // Content, start time
                // A managed Dispose() call on the timer allows pending callbacks to continue to fire
                // therefore we must cache the event info and handle them with in flight local members on the view

                // Item 1: create the content strings
                var channel = args.Channel;
                // Captures the channel so every countdown tick formats the same channel name with
                // the new seconds value.
                Func<int, String> getWillAirString = secondsToAir =>
                {
                    return Resources.GetString(Resource.String.xxx_will_air_in_xxx_seconds, channel.Name, secondsToAir.ToString());
                };
                String expandedArtUrl = null;
                // Leaves the URL null when the event, show, image map or key is missing, so the
                // bubble is built without an image.
                args.Event?.Show?.Images?.TryGetValue("compact", out expandedArtUrl);
                    
                var b = new BubbleMessage.Builder(Activity, Resource.Layout.view_bubble_img_top)
                    .SetTitle(args.Event.Show?.Name ?? string.Empty)
                    .SetContent(getWillAirString(args.TimeToStart));
                if (expandedArtUrl != null)
                {
                    b.SetImageUrlTemplate(expandedArtUrl);
                }

                // This can change after we show the message, but before we hide the message
                if (isTabletMode)
                {
                    b.SetContainingView(expandedPlayerRelativeLayout);
                }

                // The bubble points at the small art when the expanded layout is showing and at
                // the collapsed bar otherwise; the expand and collapse handlers move it when that
                // changes.
                if (isTabletMode || PlayerVisibility == MainActivity.PlayerVisibility.Expanded)
                {
                    b.SetAnchorView(smallArtImageView);
                }
                else
                {
                    b.SetAnchorView(collapsedPlayerRelativeLayout);
                }

                showReminderBubbleMessage = b.Create();
                // Clearing the field on dismissal lets the next reminder build a new bubble and
                // makes pending countdown ticks stop their timer.
                showReminderBubbleMessage.Dismissed += (s, a) => { showReminderBubbleMessage = null; };
                showReminderBubbleMessage.Show();

                // Item 2: relative timer
                var secondsLeftToStartOfShow = args.TimeToStart;
                // Timer callbacks run on a thread-pool thread, so each tick moves to the UI thread
                // before touching the bubble. Example: TimeToStart 30 shows 30, then 29 one second
                // later, and so on.
                scheduledEventCountdownTimer?.Dispose();
                scheduledEventCountdownTimer = new System.Threading.Timer(state =>
                {
                    Activity?.RunOnUiThread(() =>
                    {
                        if (showReminderBubbleMessage == null)
                        {
                            scheduledEventCountdownTimer?.Dispose();
                            scheduledEventCountdownTimer = null;
                            return;
                        }

                        secondsLeftToStartOfShow--;
                        showReminderBubbleMessage.Content = getWillAirString(secondsLeftToStartOfShow);

                    });
                }, null, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));

                // Item 3: auto-dismiss long running bubbles
                scheduledEventRemoveBubbleTimer?.Dispose();
                // Fires once: a period of -1 ms disables repeating. Example: TimeToStart 30 hides
                // the bubble after 30 + 10 = 40 seconds.
                scheduledEventRemoveBubbleTimer = new Timer(state =>
                {
                    Activity?.RunOnUiThread(() =>
                    {
                        showReminderBubbleMessage?.Hide();
                        showReminderBubbleMessage = null;
                    });
                }, null, TimeSpan.FromSeconds(args.TimeToStart + ReminderBubbleHideDelaySeconds), TimeSpan.FromMilliseconds(-1));
            });
        }

        /// <summary>
        /// Skipping needs the selected track to be the playing track, the player to be playing and
        /// a known playback time. When both tracks are null their ids compare equal. The layout's
        /// enabled state follows that check alone; the icon also needs CanSkip.
        /// </summary>
        private void UpdateCanSkip()
        {
            // Visibility
            skipTrackRelativeLayout.Visibility = viewModel.SkipButtonVisible ? ViewStates.Visible : ViewStates.Gone;
            // Disable skip button if track is not playing
            var trackIsValid =
                viewModel.SelectedTrack?.Id == viewModel.PlayingTrack?.Id &&
                viewModel.State == BaseAudioPlayer.PlayerState.Playing &&
                viewModel.CurrentPlaybackTime != null;
            skipTrackRelativeLayout.Enabled = trackIsValid;
            skipTrackImageView.Enabled = viewModel.CanSkip && trackIsValid;
            UpdateShareButtons();
            // While an audio ad plays, skip and downvote bubbles are hidden so they do not overlap
            // the ad layout.
            if (viewModel.AudioAdInProgress)
            {
                // Just hide message is fine. These are weak references.
                trackSkippingBubbleMessage?.Hide();
                downvoteBubbleMessage?.Hide();
            }
        }

        /// <summary>
        /// Buffering clears the icon and shows the spinner. Otherwise Idle shows play, a pausable
        /// stream shows pause and any other stream shows stop. The collapsed icon has only play and
        /// pause, and both buttons share one accessibility description.
        /// </summary>
        private void UpdatePlayStopButton()
        {
            if (viewModel.State == BaseAudioPlayer.PlayerState.Buffering)
            {
                playPauseImageButton.SetImageBitmap(null);
                bufferingProgressBar.Visibility = ViewStates.Visible;
            }
            else
            {
                playPauseImageButton.SetImageResource((viewModel.State == BaseAudioPlayer.PlayerState.Idle) ? Resource.Drawable.control_play : viewModel.CanPause ? Resource.Drawable.control_pause : Resource.Drawable.control_stop);
                bufferingProgressBar.Visibility = ViewStates.Gone;
            }
            // The collapsed bar has no stop icon, so every non-idle state shows pause there.
            this.collapsedPlayPauseButtonImageButton.SetImageResource((viewModel.State == BaseAudioPlayer.PlayerState.Idle) ? Resource.Drawable.minusbarplay : Resource.Drawable.minusbarpause);

            // The description follows the same three-way choice as the expanded icon, so
            // accessibility text matches the drawn control.
            var contentDesc = Resources.GetString((viewModel.State == BaseAudioPlayer.PlayerState.Idle) ? Resource.String.play : (viewModel.CanPause ? Resource.String.pause : Resource.String.stop));
            playPauseImageButton.ContentDescription = collapsedPlayPauseButtonRelativeLayout.ContentDescription = contentDesc;
        }

        /// <summary>
        /// Switches the player between the audio advertisement display and the regular display.
        /// </summary>
        /// <param name="adInProgress">Whether an audio ad is playing; defaults to the view model's state.</param>
        private void UpdateInterfaceForAdstate(bool? adInProgress = null)
        {
            // Callers may force the ad layout on or off; without an argument the view model's flag
            // decides.
            bool showImaAd = adInProgress ?? viewModel.AudioAdInProgress;

            // Advertisements
            artworkStackView.Visibility = showImaAd ? ViewStates.Gone : ViewStates.Visible;
            audioAdCompanionView.Visibility = showImaAd ? ViewStates.Visible : ViewStates.Gone;

            // Vote buttons and track labels are refreshed as part of the switch between the ad and
            // regular layouts.
            UpdateVote();
            UpdateSelectedTrack();

            // Sleep timer
            ToggleVisible(sleepTimerButtonRelativeLayout, !showImaAd);

            // Labels
            ToggleVisible(topAdvertisementLabelContainer, showImaAd);

            // During an ad the media name, favorite and info icons are hidden; otherwise
            // UpdatePlayerMode and UpdateMediaName restore them per mode.
            if (showImaAd)
            {
                ToggleVisible(mediaInfoContainer, false);
                ToggleVisible(favoriteRelativeLayout, false);
                ToggleVisible(infoIconContainer, false);
            }
            else
            {
                UpdatePlayerMode();
                UpdateMediaName();
            }
        }

        /// <summary>
        /// The artwork stack animates only while playing, not while buffering or idle.
        /// </summary>
        private void UpdateNowPlayingAnimation()
        {
            artworkStackView.IsPlaybackInProgress = viewModel.State == BaseAudioPlayer.PlayerState.Playing;
        }

        /// <summary>
        /// A scheduled event on air shows both on-air labels and the blue progress drawables;
        /// otherwise the labels are hidden and the pink drawables are used.
        /// </summary>
        private void UpdateOnAirState()
        {
            collapsedOnAirLabel.Visibility = onAirLabel.Visibility = viewModel.ScheduledEventPlaying ? ViewStates.Visible : ViewStates.Gone;
            progressBar.ProgressDrawable = Util.GetDrawable(viewModel.ScheduledEventPlaying
                ? Resource.Drawable.layer_list_progress_blue
                : Resource.Drawable.layer_list_progress_pink, Activity);
            collapsedProgressBar.ProgressDrawable = Util.GetDrawable(
                viewModel.ScheduledEventPlaying
                    ? Resource.Drawable.layer_list_seekbar_blue
                    : Resource.Drawable.layer_list_seekbar_pink, Activity);
        }

        /// <summary>
        /// RelevantPlayerInfo wins when present. Otherwise the special state picks a message, and
        /// None leaves the label text as it was.
        /// </summary>
        private void UpdateCollapsedInfo()
        {
            if (viewModel.RelevantPlayerInfo != null)
            {
                this.collapsedNowPlayingLabel.Text = viewModel.RelevantPlayerInfo;
            }
            else
            {
                switch (viewModel.SpecialState)
                {
                    case PlayerViewModel.SpecialStates.Advertisement:
                        this.collapsedNowPlayingLabel.Text = Resources.GetString(Resource.String.networkName_provides_this_advertisement, Config.Instance.NetworkName);
                        break;
                    case PlayerViewModel.SpecialStates.Buffering:
                        this.collapsedNowPlayingLabel.SetText(Resource.String.buffering);
                        break;
                    case PlayerViewModel.SpecialStates.Offline:
                        this.collapsedNowPlayingLabel.SetText(Resource.String.you_re_offline);
                        break;
                    case PlayerViewModel.SpecialStates.RemoteDevice:
                        var resourceId = viewModel.State == BaseAudioPlayer.PlayerState.Playing ? Resource.String.streaming_to_device : Resource.String.connected_figures_please_wait;
                        this.collapsedNowPlayingLabel.Text = Resources.GetString(resourceId, viewModel.DeviceName);
                        break;
                    case PlayerViewModel.SpecialStates.None:
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Buffering and Playing show the time labels, and Playing also refreshes the track. Idle
        /// hides them only when the stream cannot pause, so a paused stream keeps its times. The ad
        /// companion counts buffering as playing.
        /// </summary>
        private void UpdateStatus()
        {
            switch (viewModel.State)
            {
                case BaseAudioPlayer.PlayerState.Buffering:
                    this.currentTimeLabel.Visibility = this.durationLabel.Visibility = ViewStates.Visible;
                    break;
                case BaseAudioPlayer.PlayerState.Playing:
                    UpdatePlayingTrack();
                    this.currentTimeLabel.Visibility = this.durationLabel.Visibility = ViewStates.Visible;
                    break;
                case BaseAudioPlayer.PlayerState.Idle:
                    if (!viewModel.CanPause)
                    {
                        this.currentTimeLabel.Visibility = this.durationLabel.Visibility = ViewStates.Gone;
                    }
                    break;
            }
            audioAdCompanionView.IsPlaying = viewModel.State != BaseAudioPlayer.PlayerState.Idle;
            UpdateRemoteDevice();
        }

        private void UpdateRemoteDevice()
        {
            UpdateSummaryInfoView();
            UpdateExpandedMediaTypeLabel();
        }

        /// <summary>
        /// Combines the mode text with the cast status. Example: radio mode while casting and
        /// playing gives the radio label, " - " and the streaming-to-device text. With no known
        /// mode and no casting the message is null and the label is hidden.
        /// </summary>
        private void UpdateExpandedMediaTypeLabel()
        {
            string msg, modeText;
            modeText = null;
            switch (viewModel.Mode)
            {
                case PlayerViewModel.PlayerMode.Radio:
                    modeText = Resources.GetString(Resource.String.expanded_media_type_label_radio);
                    break;
                case PlayerViewModel.PlayerMode.ShowEpisode:
                    modeText = Resources.GetString(Resource.String.expanded_media_type_label_show);
                    break;
                case PlayerViewModel.PlayerMode.Playlist:
                    modeText = Resources.GetString(Resource.String.expanded_media_type_label_playlist);
                    break;
            }
            if (viewModel.IsCasting)
            {
                var resourceId = viewModel.State == BaseAudioPlayer.PlayerState.Playing ? Resource.String.streaming_to_device : Resource.String.connected_figures_please_wait;
                var castText = Resources.GetString(resourceId, viewModel.DeviceName);
                if (String.IsNullOrEmpty(modeText))
                {
                   msg = castText;
                }
                else
                {
                    msg = modeText + " - " + castText;
                }
            }
            else
            {
                msg = modeText;
            }

            ToggleVisible(mediaTypeLabel, msg != null);
            mediaTypeLabel.Text = msg;
        }

        /// <summary>
        /// The collapsed info line is hidden only when the player is idle, not casting, and there
        /// is either a channel or no playing track. Example: idle in playlist mode with a playing
        /// track keeps the line visible.
        /// </summary>
        private void UpdateSummaryInfoView()
        {
            var isStreaming = viewModel.State != BaseAudioPlayer.PlayerState.Idle;
            var isCasting = viewModel.IsCasting;

            var notStreamingNotCasting = !isStreaming && !isCasting;
            var hasChannelOrNoTrack = (viewModel.CurrentChannel != null || viewModel.PlayingTrack == null);

            var hideCollapsedInfoLabel = notStreamingNotCasting && hasChannelOrNoTrack;

            collapsedNowPlayingLabel.Visibility = hideCollapsedInfoLabel ? ViewStates.Gone : ViewStates.Visible;
        }

        /// <summary>
        /// The favorite button shows only in radio mode with a channel and no ad. Outside radio, or
        /// without a channel, only the track labels are refreshed; otherwise the collapsed title,
        /// share buttons, placeholder and both art views are updated.
        /// </summary>
        private void UpdateChannelData()
        {
            var radio = viewModel.CurrentChannel != null && viewModel.Mode == PlayerViewModel.PlayerMode.Radio && !viewModel.AudioAdInProgress;
            ToggleVisible(favoriteRelativeLayout, radio);
            var hideInfoIcon = (viewModel.CurrentChannel != null && viewModel.Mode == PlayerViewModel.PlayerMode.Radio)
                               || (viewModel.Mode == PlayerViewModel.PlayerMode.ShowEpisode && !viewModel.AudioAdInProgress);
            ToggleVisible(infoIconContainer, hideInfoIcon);

            /* Set fields */
            if (viewModel.CurrentChannel == null || viewModel.Mode != PlayerViewModel.PlayerMode.Radio)
            {
                UpdateSelectedTrack();
                return;
            }

            this.collapsedPrimaryInfoLabel.SetText(this.viewModel.CurrentChannel.Name,
                TextView.BufferType.Normal);
            UpdateShareButtons();

            if (viewModel.Mode == PlayerViewModel.PlayerMode.Radio)
            {
                artworkStackView.SetPlaceholderResource(Resource.Drawable.art_generic);
            }
            UpdateSmallImage();
            UpdateCollapsedArt();
        }

        /// <summary>
        /// Exactly one share button shows when there is a URI to share and no ad plays: the one in
        /// the controls when the skip button is hidden, the row button otherwise.
        /// </summary>
        private void UpdateShareButtons()
        {
            var hasShareUri = viewModel.UriToShare() != null && !viewModel.AudioAdInProgress;
            var showControlsShareButton = hasShareUri && viewModel.SkipButtonHidden;
            var showShareRowButton = hasShareUri && !showControlsShareButton;

            ToggleVisible(controlsShareRelativeLayout, showControlsShareButton);
            ToggleVisible(shareRelativeLayout, showShareRowButton);
        }

        /// <summary>
        /// Without a URL, art is chosen in the order channel, playlist, show; with none of them the
        /// current image stays. The bitmap is loaded on a background task and set on the UI thread.
        /// </summary>
        private void UpdateSmallImage(String url = null)
        {
            Activity?.RunOnUiThread(() =>
            {
                if (url == null)
                {
                    Uri artUrl;
                    if (viewModel.CurrentChannel != null)
                    {
                        artUrl = viewModel.CurrentChannel.GetSizedImageUri(smallArtSize);
                    }
                    else if (viewModel.CurrentPlaylist != null)
                    {
                        artUrl = viewModel.CurrentPlaylist.GetSizedImageUri(smallArtSize);
                    }
                    else if (viewModel.CurrentShow != null)
                    {
                        artUrl = viewModel.CurrentShow.GetSizedImageUri(smallArtSize);
                    }
                    else
                    {
                        return;
                    }

                    url = artUrl?.ToString();
                }

                Task.Run(async () =>
                {
                    // A URL that is still null here, such as an object without a sized image, ends
                    // the load without changing the image.
                    if (url == null) { return; }
                    var bitmap = await bitmapLoader.LoadBitmapAsync(Activity, url);
                    Activity.RunOnUiThread(() =>
                    {
                        this.smallArtImageView.SetImageBitmap(bitmap);
                    });
                });
            });
        }

        /// <summary>
        /// Without a channel URL the generic art is shown; otherwise a scaled image is loaded off
        /// the UI thread and the view's aspect ratio is set from the bitmap.
        /// </summary>
        private void UpdateCollapsedArt()
        {
            this.Activity?.RunOnUiThread(() =>
            {
                var channelUrl = viewModel.GetCurrentChannelUrl();
                if (channelUrl == null)
                {
                    this.collapsedArtImageView.SetImageResource(Resource.Drawable.art_generic);
                }
                else
                {
                    var collapsedDimension = Resources.GetDimensionPixelSize(Resource.Dimension.ui_player_art_collapsed_height);
                    var targetUrl = IxsaZoAPI.GetProportionallyScaledImageUri(channelUrl, collapsedDimension).ToString();
                    // On API level 22 and lower the view is set square before the load finishes.
                    if ((int)Build.VERSION.SdkInt <= 22)
                    {
                        collapsedArtImageView.AspectRatio = 1;
                    }

                    Task.Run(async () =>
                    {
                        var bitmap = await bitmapLoader.LoadBitmapAsync(Activity, targetUrl);
                        Activity?.RunOnUiThread(() =>
                        {
                            if (bitmap == null) { return; }
                            // Example: a 300 x 200 bitmap gives an aspect ratio of 1.5; a null
                            // bitmap leaves the view unchanged.
                            collapsedArtImageView.AspectRatio = bitmap.Width / (float)bitmap.Height;
                            this.collapsedArtImageView.SetImageBitmap(bitmap);
                        });
                    });                    
                }
            });
        }

        /// <summary>
        /// The follow button may be missing from a layout, so the update is skipped when it is
        /// null.
        /// </summary>
        private void UpdateShowData()
        {
            if (followShowButton == null) { return; }
            UpdateFollowShowButton();
        }

        /// <summary>
        /// Outside playlist mode, or without a playlist, only the track views are refreshed.
        /// Otherwise the collapsed title and generic art are set first, then the small art and the
        /// artwork placeholder are loaded.
        /// </summary>
        private void UpdatePlaylistData()
        {
            var newPlaylist = viewModel.CurrentPlaylist;

            // The small art is always shown here; UpdatePlayerMode hides it again for modes that
            // have none.
            ToggleVisible(smallArtImageView, true);

            if (newPlaylist == null || viewModel.Mode != PlayerViewModel.PlayerMode.Playlist)
            {
                UpdateSelectedTrack();
                UpdatePlayingTrack();
                return;
            }

            this.collapsedPrimaryInfoLabel.SetText(newPlaylist.Name, TextView.BufferType.Normal);

            artworkStackView.SetPlaceholderResource(Resource.Drawable.art_generic);

            smallArtImageView.SetImageResource(Resource.Drawable.art_generic);

            String smallArtUrl = newPlaylist.GetSizedImageUri(smallArtSize)?.AbsoluteUri;
            UpdateSmallImage(smallArtUrl);

            Task.Run(async () =>
            {
                // The placeholder uses the full art size so it matches the tiles in the stack.
                var url = newPlaylist.GetSizedImageUri(maxArtHeight).AbsoluteUri;
                logger.Debug("Placeholder: " + url);
                var placeholderArt = await bitmapLoader.LoadBitmapAsync(Activity, url);
                Activity?.RunOnUiThread(() =>
                {
                    artworkStackView.SetPlaceholderBitmap(placeholderArt, true);
                });
            });

            UpdateCollapsedArt();
        }

        /// <summary>
        /// Mirrors whether the current show is followed, and shows the button only when there is
        /// room, a show exists, the current event was not skipped, and the selected track is the
        /// playing one.
        /// </summary>
        private void UpdateFollowShowButton()
        {
            followShowButton.Checked = viewModel.IsCurrentShowFollowed();
            // Hide button when we don't have enough room, the event was skipped, no show is attached or another track is selected
            var btnVisible = haveRoomForFollowButton
                             && viewModel.CurrentShow != null
                             && !(viewModel.CurrentEvent?.Skipped ?? false)
                             && viewModel.SelectedTrack?.Id == viewModel.PlayingTrack?.Id;
            followShowButton.Visibility = btnVisible ? ViewStates.Visible : ViewStates.Gone;
        }

        /// <summary>
        /// Sets the <see cref="ArtworkStackView.CurrentIndex"/> of the <see cref="artworkStackView"/>
        /// if the current index is different than the tile that matches <see cref="PlayerViewModel.SelectedTrack"/>.
        ///
        /// Don't call this the first time tiles are setup on the <see cref="artworkStackView"/> but
        /// only when <see cref="PlayerViewModel.SelectedTrack"/> is changed or to ensure that the
        /// <see cref="artworkStackView.CurrentIndex"/> is on the correct tile after some operation is performed.
        /// </summary>
        private void SelectTileForSelectedTrack()
        {
            // FindLastIndex picks the last tile when a track appears more than once; a track with
            // no tile leaves the index alone.
            if (viewModel.SelectedTrack == null) { return; }
            var existingIndex = artworkStackView.Tiles.ToList().FindLastIndex(t => t.Track.Id == viewModel.SelectedTrack.Id);
            if (existingIndex == -1) { return; }
            
            artworkStackView.SetCurrentIndex(existingIndex, false);
        }

        /// <summary>
        /// Resets all the tiles on the <see cref="artworkStackView"/> but keeps the <see cref="artworkStackView.CurrentIndex"/> the same.
        /// </summary>
        private void UpdateTrackTiles()
        {
            // Rebuilds all tiles from RecentTracks and keeps the user's place. An index on the
            // last tile (or an empty stack) moves to the new last tile; an index on the first tile
            // stays at 0; otherwise the shown track is searched near its old position.
            logger.Debug($"UpdateTrackTiles: RecentTracks: {viewModel.RecentTracks.Count}");
            // Convert tracks to a tile we can display

            var displayTiles = new List<Tile>();
            
            for (int i = 0; i < viewModel.RecentTracks.Count; i++)
            {
                var track = viewModel.RecentTracks[i];
                var nowPlaying = viewModel.PlayingTrack?.Equals(track) ?? false;

                // The now-playing tile gets DateTimeOffset.MinValue as its time; others get the
                // last-played time for their list offset.
                var tile = new Tile()
                {
                    Time = nowPlaying ? DateTimeOffset.MinValue : viewModel.GetTrackLastPlayedByOffset(i),
                    Track = track,
                    IsNowPlaying = nowPlaying
                };

                displayTiles.Add(tile);
            }

            // Example: with 10 old tiles and index 9, the new list of 11 tiles is shown with index
            // 10, following the newest track.
            if (artworkStackView.CurrentIndex == artworkStackView.Tiles.Count - 1 || artworkStackView.Tiles.IsNullOrEmpty())
            {
                artworkStackView.SetTiles(displayTiles);
                artworkStackView.SetCurrentIndex(displayTiles.Count - 1, false);
            } 
            else if (artworkStackView.CurrentIndex > 0)
            {
                // Example: index 4 and 11 new tiles give a start of 3 and a count of min(3, 11 -
                // 3) = 3, so tiles 3 to 5 are searched. A match at offset 1 sets the index to 3 +
                // 1 = 4. With only 3 new tiles the count is 0, no search runs and the index
                // becomes min(4, 2) = 2.
                int findInclusiveIndexStart = artworkStackView.CurrentIndex - 1;
                int findInclusiveIndexEnd = Math.Max(0, Math.Min(VisibleTiles, displayTiles.Count - (findInclusiveIndexStart)));
                // The match index is relative to the start of the range, so the range start is
                // added back. It is -1 when the current track has left that window, and the
                // current index is then kept within the new list.
                int findIndex = findInclusiveIndexEnd == 0 ? -1 : displayTiles.GetRange(findInclusiveIndexStart, findInclusiveIndexEnd)
                    .FindIndex(item =>  item.Track.Id == artworkStackView.CurrentTile?.Track.Id);
                int keptIndex = Math.Min(artworkStackView.CurrentIndex, displayTiles.Count - 1);
                artworkStackView.SetTiles(displayTiles);
                artworkStackView.SetCurrentIndex(findIndex >= 0 ? findInclusiveIndexStart + findIndex : keptIndex, false);
            }
            else
            {
                // Index 0 stays as it is; the new tiles are set without moving it.
                artworkStackView.SetTiles(displayTiles);
            }

            // The collapsed art is updated after every rebuild, since the most recent track image
            // may have changed.
            artworkStackView.Refresh();

            UpdateCollapsedArt();
        }
        /// <summary>
        /// Does nothing without a playing track. The bars' maximum is the duration in whole
        /// seconds, for example 3:25 gives 205, and both bars hide when the duration is unknown.
        /// </summary>
        private void UpdatePlayingTrack()
        {
            if (viewModel.PlayingTrack == null) { return; }

            progressBar.Max = seekBar.Max = collapsedProgressBar.Max = (int)(this.viewModel.Duration?.TotalSeconds ?? 0);

            if (viewModel.Duration == null)
            {
                progressBar.Visibility = seekBar.Visibility = ViewStates.Gone;
            }
            else
            {
                // Seekable streams show the seek bar; others show the plain progress bar.
                progressBar.Visibility = viewModel.CanSeek ? ViewStates.Gone : ViewStates.Visible;
                seekBar.Visibility = viewModel.CanSeek ? ViewStates.Visible : ViewStates.Gone;
            }

            /* Set fields */
            if (viewModel.Mode != PlayerViewModel.PlayerMode.Radio && viewModel.Mode != PlayerViewModel.PlayerMode.Playlist)
            {
                // Show-episode and track modes put the artist in the collapsed title; radio and
                // playlist keep the channel or playlist name set elsewhere.
                this.collapsedPrimaryInfoLabel.SetText(this.viewModel.PlayingTrack?.DisplayArtist, TextView.BufferType.Normal);
            }

            // UpdateCollapsedInfo can overwrite this when RelevantPlayerInfo changes.
            this.collapsedNowPlayingLabel.Text = this.viewModel.PlayingTrack?.TrackTitle;
        }

        private void UpdateSelectedTrack()
        {
            var t = viewModel.SelectedTrack;

            // Share buttons are refreshed first, even when no track is selected.
            UpdateShareButtons();

            // No selected track clears both labels.
            if (t == null)
            {
                this.trackArtistLabel.SetText(string.Empty, TextView.BufferType.Normal);
                this.trackTitleLabel.SetText(string.Empty, TextView.BufferType.Normal);
                return;
            }

            /* Set fields */
            this.trackArtistLabel.SetText(t.DisplayArtist ?? string.Empty, TextView.BufferType.Normal);
            this.trackTitleLabel.SetText(string.IsNullOrEmpty(t.DisplayTitle) ? t.DisplayArtist + " - " + t.DisplayTitle : t.DisplayTitle,
                        TextView.BufferType.Normal);

            /* Set marquee */
            this.mediaNameLabel.Selected = this.trackArtistLabel.Selected = this.trackTitleLabel.Selected = true;
        }

        /// <summary>
        /// The label shows the passed time, or the view model's playback time without one; the bars
        /// move to its whole seconds, for example 95.7 s gives 95. Without a playback time, or when
        /// idle and not pausable, all bars reset to 0.
        /// </summary>
        private void UpdateProgress(TimeSpan? time = default(TimeSpan?))
        {
            time = time ?? viewModel.CurrentPlaybackTime;
            currentTimeLabel.SetText(time?.FormatAsPlaybackTime(), TextView.BufferType.Normal);
            durationLabel.SetText(this.viewModel.Duration?.FormatAsPlaybackTime(), TextView.BufferType.Normal);
            audioAdCompanionView.AdDuration = this.viewModel.Duration;
            audioAdCompanionView.AdCurrentTime = this.viewModel.CurrentPlaybackTime;
            
            if (!this.viewModel.CurrentPlaybackTime.HasValue || (viewModel.State == BaseAudioPlayer.PlayerState.Idle && !viewModel.CanPause))
            {
                this.progressBar.Progress = this.seekBar.Progress = collapsedProgressBar.Progress = 0;
            }
            else if (time.HasValue)
            {
                var seconds = (int)time.Value.TotalSeconds;
                this.progressBar.Progress = this.seekBar.Progress = collapsedProgressBar.Progress = seconds;
            }
        }

        /// <summary>
        /// Vote buttons become Invisible, not Gone, when voting is not allowed, so the controls
        /// keep their layout; the icons reflect the current up and down vote.
        /// </summary>
        private void UpdateVote()
        {
            // Visibility
            playerLikeImageButton.Visibility = playerDislikeImageButton.Visibility = viewModel.CanVote ?
                    ViewStates.Visible : ViewStates.Invisible;

            // Images
            playerLikeImageButton.SetImageResource(viewModel.Upvoted ? Resource.Drawable.thumb_up_on : Resource.Drawable.thumb_up_off);
            playerDislikeImageButton.SetImageResource(viewModel.Downvoted ? Resource.Drawable.thumb_down_on : Resource.Drawable.thumb_down_off);
        }

        /// <summary>
        /// Called directly after ToggleFavorite and on view model changes, so the icon follows the
        /// current favorite flag.
        /// </summary>
        private void UpdateFavoriteState()
        {
            var newImage = viewModel.ChannelIsFavorite ? Resource.Drawable.favorites_on : Resource.Drawable.favorites_off;

            favoriteIconImageView.SetImageResource(newImage);
        }

        /// <summary>
        /// The indicator shows whenever a timer is active, but its label ticks only while the
        /// player is fully visible.
        /// </summary>
        private void UpdateSleepTimerIndicator()
        {
            ToggleVisible(sleepTimerRelativeLayout, viewModel.SleepTimerActive);

            if (viewModel.SleepTimerActive && IsFullyVisible)
            {
                StartUpdatingSleepTimer();
            }
            else
            {
                StopUpdatingSleepTimer();
            }
        }

        /// <summary>
        /// The seek bar and progress bar are swapped by CanSeek, and the header icons are set per
        /// mode. Outside radio and playlist the placeholder is generic; radio with a channel and
        /// playlists load their own art as the placeholder.
        /// </summary>
        private void UpdatePlayerMode()
        {
            // Progress Bar
            ToggleVisible(progressBar, !viewModel.CanSeek);
            ToggleVisible(seekBar, viewModel.CanSeek);

            // Art, info container
            switch (viewModel.Mode)
            {
                case PlayerViewModel.PlayerMode.Radio:
                    var showRadioIcons = viewModel.CurrentChannel != null;
                    ToggleVisible(smallArtImageView, showRadioIcons);
                    ToggleVisible(topRightIconContainer, showRadioIcons);
                    ToggleVisible(favoriteRelativeLayout, showRadioIcons);
                    ToggleVisible(infoIconContainer, showRadioIcons);
                    break;
                case PlayerViewModel.PlayerMode.Playlist:
                    var showPlaylistIcons = viewModel.CurrentPlaylist != null;
                    ToggleVisible(smallArtImageView, showPlaylistIcons);
                    ToggleVisible(topRightIconContainer, showPlaylistIcons);
                    ToggleVisible(infoIconContainer, showPlaylistIcons);
                    ToggleVisible(favoriteRelativeLayout, false);
                    break;
                case PlayerViewModel.PlayerMode.ShowEpisode:
                    var showShowIcons = viewModel.CurrentShow != null;
                    ToggleVisible(smallArtImageView, false);
                    ToggleVisible(topRightIconContainer, showShowIcons);
                    ToggleVisible(favoriteRelativeLayout, false);
                    ToggleVisible(infoIconContainer, showShowIcons);
                    break;
                case PlayerViewModel.PlayerMode.Track:
                    ToggleVisible(smallArtImageView, false);
                    ToggleVisible(topRightIconContainer, false);
                    break;
                default:
                    break;
            }

            if (viewModel.Mode != PlayerViewModel.PlayerMode.Radio && viewModel.Mode != PlayerViewModel.PlayerMode.Playlist)
            {
                artworkStackView.SetPlaceholderResource(Resource.Drawable.art_generic);
            }
            else if (viewModel.CurrentChannel != null && viewModel.Mode == PlayerViewModel.PlayerMode.Radio)
            {
                // The channel art is loaded off the UI thread at full art size and applied as the
                // stack placeholder.
                Task.Run(async () =>
                {
                    var url = viewModel?.CurrentChannel?.GetSizedImageUri(maxArtHeight).AbsoluteUri;
                    logger.Debug("Placeholder: " + url);
                    var bitmap = await bitmapLoader.LoadBitmapAsync(Activity, url);
                    Activity?.RunOnUiThread(() =>
                    {
                        artworkStackView.SetPlaceholderBitmap(bitmap, true);
                    });
                });
                
            }
            else if (viewModel.CurrentPlaylist != null)
            {
                // A playlist without art falls back to the generic placeholder and returns.
                var artUrl = viewModel.CurrentPlaylist.GetSizedImageUri(maxArtHeight)?.AbsoluteUri;
                if (artUrl == null)
                {
                    logger.Debug("UpdatePlayerMode: playlist doesn't have art.");
                    artworkStackView.SetPlaceholderResource(Resource.Drawable.art_generic);
                    return;
                }
                Task.Run(async () =>
                {
                    var art = await bitmapLoader.LoadBitmapAsync(Activity, artUrl);
                    logger.Debug($"UpdatePlayerMode: art: {(art == null ? "[null]" : $"{art.Width}x{art.Height}")}");
                    
                    Activity?.RunOnUiThread(() =>
                    {
                        artworkStackView.SetPlaceholderBitmap(art, true);
                    });
                });
            }
        }

        /// <summary>
        /// Hidden during audio ads. The label shows the channel, playlist or show name, or the
        /// track title in track mode, with empty text when that item is missing; other modes leave
        /// the text as it was.
        /// </summary>
        private void UpdateMediaName()
        {
            ToggleVisible(mediaInfoContainer, !viewModel.AudioAdInProgress);
            switch (viewModel.Mode)
            {
                case PlayerViewModel.PlayerMode.Radio:
                    mediaNameLabel.Text = viewModel.CurrentChannel?.Name ?? string.Empty;
                    break;
                case PlayerViewModel.PlayerMode.Playlist:
                    mediaNameLabel.Text = viewModel.CurrentPlaylist?.Name ?? string.Empty;
                    break;
                case PlayerViewModel.PlayerMode.ShowEpisode:
                    mediaNameLabel.Text = viewModel.CurrentShow?.Name ?? string.Empty;
                    break;
                case PlayerViewModel.PlayerMode.Track:
                    mediaNameLabel.Text = viewModel.PlayingTrack?.TrackTitle ?? string.Empty;
                    break;
            }
        }

        /// <summary>
        /// Visible only when a caster exists and reports a cast device; a missing caster hides the
        /// button.
        /// </summary>
        private void UpdateGoogleCastButton()
        {
            mediaRouteButton.Visibility = GoogleCaster?.CastAvailable ?? false
                                              ? ViewStates.Visible
                                              : ViewStates.Gone;
        }

        /* Button event handlers */

        private void ShareClicked(object sender, EventArgs e)
        {
            if (!availableNetwork)
            {
                ShowInternetError();
                return;
            }

            // A current or playing scheduled event shares as "show", otherwise as "track".
            // BuildShareObject is passed as a delegate so ShareHelper can build the text for each
            // target.
            var shareType = (viewModel.CurrentEvent != null || viewModel.ScheduledEventPlaying) ? "show" : "track";
            ShareHelper.BuildShareIntents(new ShareHelper.ShareObjectBuilder(BuildShareObject), Activity, shareType);
            ShareHelper.StartShareActivity();
        }

        /// <summary>
        /// TrySkipTrack returns a message and an over-limit flag; no message means nothing to show.
        /// Any earlier bubble is hidden before the new one appears.
        /// </summary>
        private void TrackSkipClicked(object sender, EventArgs eventArgs)
        {
            var (message, overSkipLimit) = this.viewModel.TrySkipTrack();
            if (message.IsNullOrEmpty()) { return; }

            trackSkippingBubbleMessage?.Hide();
            downvoteBubbleMessage?.Hide();

            trackSkippingBubbleMessage = CreateTrackSkipBubble(message, message.Length > 100, overSkipLimit);
            trackSkippingBubbleMessage.Show();
        }

        /// <summary>
        /// In tablet mode the bubble is contained in the expanded layout, otherwise in the
        /// horizontal info container when the layout has one. Over the skip limit, tapping the
        /// bubble opens the premium route.
        /// </summary>
        private BubbleMessage CreateTrackSkipBubble(string content, bool isLarge = false, bool upsell = false)
        {
            var b = new BubbleMessage.Builder(Activity, Resource.Layout.view_bubble_base_top);
            if (isTabletMode)
            {
                b.SetContainingView(expandedPlayerRelativeLayout);
            }
            else if (horizontalInfoContainer != null)
            {
                b.SetContainingView(horizontalInfoContainer);
            }
            if (upsell)
            {
                b.SetTapAction(() => Util.Go(Route.Premium));
            }
            
            return b.SetContent(content)
                .SetShowDismissButton(false)
                .SetAnchorView(skipTrackRelativeLayout)
                .SetGravityFlags(GravityFlags.Center)
                .SetContentGravityFlags(GravityFlags.CenterVertical)
                .SetBubbleStyle(new BubbleMessage.BubbleStyle() {
                    CornerRadiusRes = Resource.Dimension.ui_bubble_corner_radius,
                    MaxWidthOnLeftRes = Resource.Dimension.ui_bubble_width_max_left,
                    ContentLineSpacingExtraRes = Resource.Dimension.ui_bubble_content_spacing_extra,
                    Height = ViewGroup.LayoutParams.WrapContent
                 })
                .SetDismissOnTap(true)
                .Create();
        }

        /// <summary>
        /// Offline or when voting is not allowed, nothing happens; otherwise the upvote flag flips
        /// and the tap is logged.
        /// </summary>
        private void LikeClicked(object sender, EventArgs e)
        {
            if (!availableNetwork)
            {
                ShowInternetError();
                return;
            }

            if (!viewModel.CanVote)
            {
                return;
            }

            FlurryHelper.LikeTapEvent.LogEvent();
            viewModel.Upvoted = !viewModel.Upvoted;
        }

        /// <summary>
        /// Flips the downvote flag, then shows the view model's dislike message, if any, in a
        /// bubble that replaces any earlier one.
        /// </summary>
        private void DislikeClicked(object sender, EventArgs e)
        {
            if (!availableNetwork)
            {
                ShowInternetError();
                return;
            }

            FlurryHelper.DislikeTapEvent.LogEvent();
            viewModel.Downvoted = !viewModel.Downvoted;
            var message = viewModel.DislikeTrackMessage();
            if (message.IsNullOrEmpty()) { return; }
            trackSkippingBubbleMessage?.Hide();
            downvoteBubbleMessage?.Hide();

            // Messages over 100 characters use the larger minimum bubble height.
            downvoteBubbleMessage = CreateDownvoteBubble(message, message.Length > 100);
            downvoteBubbleMessage.Show();
        }

        /// <summary>
        /// The bubble points at the downvote anchor and is contained like the skip bubble.
        /// </summary>
        private BubbleMessage CreateDownvoteBubble(string content, bool isLarge = false)
        {
            var bubbleMessageBuilder =
                new BubbleMessage.Builder(Activity, Resource.Layout.view_bubble_img_top)
                .SetContent(content);
            if (isTabletMode) {
                bubbleMessageBuilder.SetContainingView(expandedPlayerRelativeLayout);
            } else if (horizontalInfoContainer != null) {
                bubbleMessageBuilder.SetContainingView(horizontalInfoContainer);
            }

            return bubbleMessageBuilder.SetContent(content)
                .SetShowDismissButton(false)
                .SetAnchorView(playerDislikeAnchor)
                .SetContentGravityFlags(GravityFlags.CenterVertical)
                .SetDismissOnTap(true)
                .SetBubbleStyle(
                    new BubbleMessage.BubbleStyle()
                    {
                        CornerRadiusRes = Resource.Dimension.ui_bubble_corner_radius,
                        MaxWidthOnRightRes = Resource.Dimension.ui_bubble_width_max,
                        ContentLineSpacingExtraRes = Resource.Dimension.ui_bubble_content_spacing_extra,
                        HeightRes = isLarge ? Resource.Dimension.ui_bubble_content_height_min_large : Resource.Dimension.ui_bubble_content_height_min
                    })
                .Create();
        }

        /// <summary>
        /// Offline the dialog does not open.
        /// </summary>
        private void SleepTimerClicked(object sender, EventArgs e)
        {
            if (!availableNetwork)
            {
                ShowInternetError();
                return;
            }

            OpenSleepTimerDialog();
        }

        /// <summary>
        /// During an ad or any non-idle state the tap only toggles playback, and pausing a playing
        /// ad is logged. From idle, tune-in is logged; radio with a channel toggles, and any other
        /// mode starts the audio player directly and asks the activity to auto-expand.
        /// </summary>
        private void PlayStopClicked(object sender, EventArgs e)
        {
            var audioPlayer = androidApp.App.AudioPlayer;

            if (viewModel.AudioAdInProgress && viewModel.State == BaseAudioPlayer.PlayerState.Playing)
            {
                FlurryHelper.AudioAdBlockInteractionEvent.LogEvent(FlurryHelper.UserActions.Pause);
            }

            if (viewModel.AudioAdInProgress || viewModel.State != BaseAudioPlayer.PlayerState.Idle)
            {
                viewModel.TogglePlayback();
                return;
            }

            LogTuneInEvent();

            if (viewModel.Mode == PlayerViewModel.PlayerMode.Radio && viewModel.CurrentChannel != null)
            {
                viewModel.TogglePlayback();
                return;
            }
            audioPlayer.Play();
            MainActivity.AutoExpandPlayer(false);
        }

        /// <summary>
        /// The tune-in event is logged only for the four known modes; the AppsFlyer event is sent
        /// in every case.
        /// </summary>
        private void LogTuneInEvent()
        {
            FlurryHelper.Items? trackedType = null;
            switch (viewModel.Mode)
            {
                case PlayerViewModel.PlayerMode.Radio:
                    trackedType = FlurryHelper.Items.Channel;
                    break;
                case PlayerViewModel.PlayerMode.Playlist:
                    trackedType = FlurryHelper.Items.Playlist;
                    break;
                case PlayerViewModel.PlayerMode.Track:
                    trackedType = FlurryHelper.Items.Track;
                    break;
                case PlayerViewModel.PlayerMode.ShowEpisode:
                    trackedType = FlurryHelper.Items.Show;
                    break;
                default:
                    break;
            }
            if (trackedType != null) {
                FlurryHelper.TuneInEvent.LogEvent(FlurryHelper.TuneInOrigins.Player, 
                    trackedType.Value);
            }
            AppsFlyerLib.Instance.TrackEvent(Context, "channel_tune_in", null);
        }

        /// <summary>
        /// The toast is chosen from the state before the toggle: a favorite channel shows the
        /// removed message. The icon is updated at once instead of waiting for the property change.
        /// </summary>
        private void FavoriteClicked(object sender, EventArgs e)
        {
            if (!availableNetwork)
            {
                ShowInternetError();
                return;
            }

            if (viewModel.CurrentChannel == null) { return; }

            var message = Resources.GetString(viewModel.ChannelIsFavorite ? Resource.String.removed_from_favorites_special : Resource.String.added_to_favorites_special, viewModel.CurrentChannel.Name);
            Toast.MakeText(Activity, message, ToastLength.Short).Show();

            viewModel.ToggleFavorite();

            UpdateFavoriteState();
        }

        private void ChannelInfoClicked(object sender, EventArgs eventArgs)
        {
            if (!availableNetwork)
            {
                ShowInternetError();
                return;
            }

            var visibleChannelId = ((MainActivity)Activity).ActiveFragment is ChannelDetailFragment ? ((ChannelDetailFragment)((MainActivity)Activity).ActiveFragment).ChannelId : null;

            if (visibleChannelId == viewModel.CurrentChannel?.Id)
            {
                MainActivity.CollapsePlayerIfNeeded(false);
                return;
            }

            if (viewModel?.CurrentChannel?.Id != null)
            {
                Util.Go(Route.ChannelSearch(viewModel.CurrentChannel.Id));
            }
        }

        /// <summary>
        /// Radio with a channel opens the channel, or just collapses the player when that channel's
        /// page is already open. Otherwise the event, show, playlist or channel page opens, in that
        /// order of precedence.
        /// </summary>
        private void InfoClicked(object sender, System.EventArgs eventArgs)
        {
            if (!availableNetwork)
            {
                ShowInternetError();
                return;
            }

            if (viewModel.Mode == PlayerViewModel.PlayerMode.Radio && viewModel.CurrentChannel != null)
            {
                var visibleChannelId = ((MainActivity)Activity).ActiveFragment is ChannelDetailFragment ? ((ChannelDetailFragment)((MainActivity)Activity).ActiveFragment).ChannelId : null;
                // Opening the page that is already showing would repeat it, so the player only
                // collapses.
                if (visibleChannelId == viewModel.CurrentChannel?.Id)
                {
                    MainActivity.CollapsePlayerIfNeeded(false);
                } 
                else
                {
                    Util.Go(Route.ChannelSearch(viewModel.CurrentChannel.Id));
                }
            }
            else if (viewModel.CurrentEvent != null)
            {
                Util.Go(Route.Event(viewModel.CurrentEvent.Id));
            }
            else if (viewModel.CurrentShow != null)
            {
                Util.Go(Route.Show(viewModel.CurrentShow.Slug));
            }
            else if (viewModel.CurrentPlaylist != null)
            {
                Util.Go(Route.Playlist(viewModel.CurrentPlaylist.Id));
            }
            else if (viewModel.CurrentChannel != null)
            {
                Util.Go(Route.Channel(viewModel.CurrentChannel.Id));
            }
        }

        /// <summary>
        /// Offline the collapse is blocked and the error shown instead.
        /// </summary>
        private void CollapsePlayerClicked(object sender, EventArgs eventArgs)
        {
            if (!availableNetwork)
            {
                ShowInternetError();
                return;
            }

            MainActivity.CollapsePlayerIfNeeded(false);
        }

        /// <summary>
        /// Copies "artist - title", or just the title when the artist is null, with a clip label
        /// built from the current channel name.
        /// </summary>
        private void TrackLongClicked(object sender, EventArgs eventArgs)
        {
            if (viewModel.SelectedTrack == null) { return; }

            var clipboardManager = (ClipboardManager)Activity.GetSystemService(Context.ClipboardService);
            var trackClipText = viewModel.SelectedTrack.DisplayArtist == null ?
                viewModel.SelectedTrack.DisplayTitle : viewModel.SelectedTrack.DisplayArtist + " - " + viewModel.SelectedTrack.DisplayTitle;
            clipboardManager.PrimaryClip = ClipData.NewPlainText(Resources.GetString(Resource.String.copied_from_xxx, viewModel.CurrentChannel?.Name), trackClipText);
            Toast.MakeText(Activity, Resource.String.copied_to_clipboard, ToastLength.Long).Show();
        }

        /// <summary>
        /// Taps work only on the playing track. An event page takes precedence over the show page.
        /// </summary>
        private void TrackClicked(object sender, EventArgs eventArgs)
        {
            if (viewModel.SelectedTrack?.Id != viewModel.PlayingTrack?.Id)
            {
                return;
            }

            if(viewModel.CurrentEvent != null)
            {
                Util.Go(Route.Event(viewModel.CurrentEvent.Id));
            }
            else if (viewModel.CurrentShow != null)
            {
                Util.Go(Route.Show(viewModel.CurrentShow.Slug));
            }
        }

        /// <summary>
        /// Only user drags seek; progress set from code is ignored. Progress is in seconds, so 95
        /// seeks to 1:35, and the time label updates at once rather than waiting for the player.
        /// </summary>
        private void SeekBarOnProgressChanged(object sender, SeekBar.ProgressChangedEventArgs args)
        {
            if (!args.FromUser) { return; }

            var newTime = TimeSpan.FromSeconds(args.Progress);
            viewModel.SeekTo(newTime);

            if (args.FromUser)
            {
                UpdateProgress(newTime);
            }
        }

        /// <summary>
        /// Tablets delegate to the activity. Phones reset the offline label's offset and shake it
        /// with a cycle interpolator: 5 cycles of up to 20 pixels over 420 ms.
        /// </summary>
        private void ShowInternetError()
        {
            if (MainActivity.IsTabletMode)
            {
                MainActivity.ShowInternetError();
            }
            else
            {
                noInternetLabel.TranslationX = 0f;

                var interpolator = new CycleInterpolator(5f);
                noInternetLabel.Animate().SetDuration(420).TranslationXBy(20f).SetInterpolator(interpolator);
            }
        }
        /// <summary>
        /// Used before switching channel, show or playlist so tiles of the previous source
        /// disappear.
        /// </summary>
        private void ClearArtworkStack()
        {
            artworkStackView.Clear();
        }

        /// <summary>
        /// The banner view is shown only after an ad has loaded.
        /// </summary>
        public void OnBannerLoaded(MoPubView banner)
        {
            logger.Info("Mopub banner loaded.");
            bannerAdMoPubView.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// A failed load hides the banner view but leaves the ad area as ToggleExpanded set it.
        /// </summary>
        public void OnBannerFailed(MoPubView banner, MoPubErrorCode errorCode)
        {
            logger.Warn("Mopub banner failed to load: {0}", errorCode.Name());
            bannerAdMoPubView.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Clicks are only logged.
        /// </summary>
        public void OnBannerClicked(MoPubView banner)
        {
            logger.Info("MoPub ad clicked");
        }

        public void OnBannerExpanded(MoPubView banner)
        {
            
        }

        public void OnBannerCollapsed(MoPubView banner)
        {
            
        }
    }
}
