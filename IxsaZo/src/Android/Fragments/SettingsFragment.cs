/*
 * Settings screen fragment that binds account details, stream-quality choices and app preferences
 * to the settings layout, and routes taps to other screens or web pages. OnCreate builds the
 * account and social-login view models and caches the Application. OnCreateView then uses these to
 * look up views, seed each switch from current settings, and attach handlers that write changes
 * back. Account fields and quality labels are filled through UpdatePropertyView once at view
 * creation and again whenever the account view model or the quality settings manager raises
 * PropertyChanged; those subscriptions are taken in OnCreateView and released in OnDestroyView.
 * Push-notification toggles are debounced and flushed on pause and view teardown, and the scroll
 * offset is saved and restored across instance state.
 */
using System;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using IxsaZo.Android.Activities;
using IxsaZo.Android.Support;
using IxsaZo.Api;
using IxsaZo.Support;
using IxsaZo.ViewModels;
using Config = IxsaZo.Config;
using IxsaZo.Logging;
using Android.Content;

namespace IxsaZo.Android.Fragments
{
    /// <summary>
    /// Each instance owns its AccountViewModel, created in OnCreate and disposed in OnDestroy, so
    /// the view model outlives any single view built by OnCreateView.
    /// </summary>
    public class SettingsFragment : ContentFragment
    {
        /// <summary>
        /// Bundle key for the vertical scroll offset written in OnSaveInstanceState and read back
        /// in OnActivityCreated.
        /// </summary>
        private const string ScrollViewPositionKey = "SettingsFragment.ScrollViewPosition";
        private readonly Logger logger = LogManager.GetLogger("SettingsFragment");
        /// <summary>
        /// Window passed to the DebouncedTask; push switch toggles inside it are merged before
        /// PushEnabled is written.
        /// </summary>
        private static readonly TimeSpan PushNotificationSwitchDebounceTime = TimeSpan.FromSeconds(7);

        private Application androidApp;
        /// <summary>
        /// Read through androidApp on every access, so it only works after OnCreate has set
        /// androidApp; OnDestroyView unsubscribes through this same property, so it must still
        /// resolve then.
        /// </summary>
        private QualitySettingsManager QualitySettingsManager => androidApp.App.QualitySettingsManager;
        private SocialLoginViewModel socialLoginViewModel;

        private ScrollView scrollView;
        private TextView firstNameTextView;
        private ProgressBar firstNameProgressBar;
        private TextView lastNameTextView;
        private ProgressBar lastNameProgressBar;
        private TextView emailTextView;
        private ProgressBar emailProgressBar;
        private TextView accountTypeTextView;
        private ProgressBar accountTypeProgressBar;
        private RelativeLayout accountTypeButton;
        private TextView cellQualityTextView;
        private ProgressBar cellQualityProgressBar;
        private TextView wifiQualityTextView;
        private ProgressBar wifiQualityProgressBar;
        private RelativeLayout cellQualityRelativeLayout, wifiQualityRelativeLayout;
        private global::Android.Support.V7.Widget.SwitchCompat autoLockScreenSwitch;

        private RelativeLayout inboxRelativeLayout;
        private global::Android.Support.V7.Widget.SwitchCompat pushNotificationsSwitch;
        private global::Android.Support.V7.Widget.SwitchCompat showReminderSwitch;
        private ViewGroup showRelatedContainer;
        private TextView manageFollowedShowsLabel;

        private RelativeLayout contactSupportRelativeLayout;
        private View openPlayerOnTuneInView;
        private global::Android.Support.V7.Widget.SwitchCompat openPlayerOnTuneInSwitch, displayNowPlayingInfo;
        private RelativeLayout aboutVerticalRelativeLayout, termOfServiceRelativeLayout, privacyPolicyRelativeLayout, ourOtherAppsRelativeLayout;
        private global::Android.Support.V7.Widget.SwitchCompat enableThirdPartyEqSwitch;
        private ViewGroup settingsAndPrivacyContainer;
        private RelativeLayout exitAppRelativeLayout;
        private RelativeLayout logOutRelativeLayout;
        private TextView logOutLabel;

        /// <summary>
        /// Created in OnCreate and disposed in OnDestroy; its PropertyChanged handler is attached
        /// only while a view exists.
        /// </summary>
        private AccountViewModel viewModel;

        /// <summary>
        /// Passes the settings layout and a screen name to the base class, which backs the RootView
        /// and FindViewById calls used below.
        /// </summary>
        public SettingsFragment() : base(Resource.Layout.settings, "settings") { }

        /// <summary>
        /// Constructor used by the Xamarin runtime to wrap an existing Java object; it passes no
        /// layout, unlike the default constructor.
        /// </summary>
        public SettingsFragment(nint handle, JniHandleOwnership transfer) : base(handle, transfer) { }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Title = Resources.GetString(Resource.String.SettingsTitle);

            // Create your fragment here
            androidApp = (Application) MainActivity.Application;
            // androidApp must be set here, before OnCreateView, because QualitySettingsManager and
            // the push and equalizer switches read from it.
            viewModel = new AccountViewModel(androidApp.App);
            socialLoginViewModel = new SocialLoginViewModel(androidApp.App);
            // Logged once per fragment creation, not each time the view is recreated.
            FlurryHelper.OpenScreenEvent.LogEvent(FlurryHelper.AccountScreens.Overview);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            // Disposed after base.OnDestroy; by this point in the fragment lifecycle OnDestroyView
            // has already detached the PropertyChanged handler.
            viewModel.Dispose();
        }

        /// <summary>
        /// Null until the push switch is first toggled; the CheckedChange handler creates it
        /// lazily.
        /// </summary>
        private DebouncedTask pushNotificationSwitchDebouncer;
        public override void OnPause()
        {
            // Flushes any pending push toggle so leaving the screen does not drop it; the null
            // check covers a visit where the switch was never touched.
            pushNotificationSwitchDebouncer?.Complete();

            base.OnPause();
        }

        /// <summary>
        /// Counts taps on the version label; -1 marks that the toast has already been shown and
        /// stops further counting.
        /// </summary>
        int easterEggCounter = 0;
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The base call runs first so the lookups below resolve against the fragment's root
            // view.
            base.OnCreateView(inflater, container, savedInstanceState);

            scrollView = FindViewById<ScrollView>(Resource.Id.ScrollView);
            firstNameTextView = FindViewById<TextView>(Resource.Id.first_name_text_view);
            firstNameProgressBar = FindViewById<ProgressBar>(Resource.Id.first_name_progress_bar);
            lastNameTextView = FindViewById<TextView>(Resource.Id.last_name_text_view);
            lastNameProgressBar = FindViewById<ProgressBar>(Resource.Id.last_name_progress_bar);
            emailTextView = FindViewById<TextView>(Resource.Id.email_text_view);
            emailProgressBar = FindViewById<ProgressBar>(Resource.Id.email_progress_bar);
            accountTypeTextView = FindViewById<TextView>(Resource.Id.account_type_text_view);
            accountTypeProgressBar = FindViewById<ProgressBar>(Resource.Id.account_type_progress_bar);
            accountTypeButton = FindViewById<RelativeLayout>(Resource.Id.account_type_button);
            cellQualityTextView = FindViewById<TextView>(Resource.Id.cell_quality_text_view);
            cellQualityProgressBar = FindViewById<ProgressBar>(Resource.Id.cell_quality_progress_bar);
            wifiQualityTextView = FindViewById<TextView>(Resource.Id.wifi_quality_text_view);
            wifiQualityProgressBar = FindViewById<ProgressBar>(Resource.Id.wifi_quality_progress_bar);
            cellQualityRelativeLayout = FindViewById<RelativeLayout>(Resource.Id.cell_quality);
            wifiQualityRelativeLayout = FindViewById<RelativeLayout>(Resource.Id.wifi_quality);
            autoLockScreenSwitch = FindViewById<global::Android.Support.V7.Widget.SwitchCompat>(Resource.Id.autolock_switch);
            inboxRelativeLayout = FindViewById<RelativeLayout>(Resource.Id.inbox);
            pushNotificationsSwitch = FindViewById<global::Android.Support.V7.Widget.SwitchCompat>(Resource.Id.push_notification);
            showRelatedContainer = FindViewById<ViewGroup>(Resource.Id.show_related);
            showReminderSwitch = FindViewById<global::Android.Support.V7.Widget.SwitchCompat>(Resource.Id.push_schedule_switch);
            manageFollowedShowsLabel = FindViewById<TextView>(Resource.Id.manage_followed_shows_label);
            contactSupportRelativeLayout = FindViewById<RelativeLayout>(Resource.Id.contact_support);
            // Kept local because its text and click handler are set later in this method and
            // nothing else needs it.
            var versionTextView = FindViewById<TextView>(Resource.Id.version_textview);
            openPlayerOnTuneInView = FindViewById<View>(Resource.Id.open_player_on_tune_in);
            openPlayerOnTuneInSwitch = FindViewById<global::Android.Support.V7.Widget.SwitchCompat>(Resource.Id.open_player_on_tune_in_switch);
            displayNowPlayingInfo = FindViewById<global::Android.Support.V7.Widget.SwitchCompat>(Resource.Id.display_now_playing_info_switch);
            aboutVerticalRelativeLayout = FindViewById<RelativeLayout>(Resource.Id.about_vertical);
            termOfServiceRelativeLayout = FindViewById<RelativeLayout>(Resource.Id.terms_of_service);
            privacyPolicyRelativeLayout = FindViewById<RelativeLayout>(Resource.Id.privacy_policy);
            ourOtherAppsRelativeLayout = FindViewById<RelativeLayout>(Resource.Id.our_other_apps);
            enableThirdPartyEqSwitch = FindViewById<global::Android.Support.V7.Widget.SwitchCompat>(Resource.Id.enable_third_party_eq_switch);
            settingsAndPrivacyContainer = FindViewById<ViewGroup>(Resource.Id.settings_and_privacy);
            exitAppRelativeLayout = FindViewById<RelativeLayout>(Resource.Id.exit_app);
            logOutRelativeLayout = FindViewById<RelativeLayout>(Resource.Id.log_out);
            logOutLabel = FindViewById<TextView>(Resource.Id.logout_label);

            // Show "Show Alerts / Show Reminders" section if enabled. (It's "off" by default).
            showRelatedContainer.Visibility = (Config.Instance.ShowsEnabled ? ViewStates.Visible : ViewStates.Gone);

            // Subscribed here and removed in OnDestroyView, so each recreated view gets exactly
            // one handler of each kind; PopulateAccountInfo then fills the fields once with
            // current values.
            viewModel.PropertyChanged += ViewModelOnPropertyChanged;
            QualitySettingsManager.PropertyChanged += QualitySettingsManagerOnPropertyChanged;
            PopulateAccountInfo();
            // The switch shows auto-lock, the inverse of KeepScreenOn: with KeepScreenOn true it
            // starts unchecked. Each switch's Checked is seeded before its CheckedChange handler
            // is attached, so seeding does not write back into settings.
            autoLockScreenSwitch.Checked = !viewModel.KeepScreenOn;
            pushNotificationsSwitch.Checked = androidApp.PushEnabled;

            // GetValueOrDefault treats an unknown (null) premium status as not premium, hiding the
            // option until UpdatePropertyView sees MemberIsPremium change.
            if (viewModel.MemberIsPremium.GetValueOrDefault())
                openPlayerOnTuneInView.Visibility = ViewStates.Visible;
            else
                openPlayerOnTuneInView.Visibility = ViewStates.Gone;

            openPlayerOnTuneInSwitch.Checked = viewModel.OpenPlayerOnTuneIn;
            displayNowPlayingInfo.Checked = viewModel.DisplayNowPlayingInfo;

            openPlayerOnTuneInSwitch.CheckedChange += (sender, args) => {
                viewModel.OpenPlayerOnTuneIn = openPlayerOnTuneInSwitch.Checked;
            };
            displayNowPlayingInfo.CheckedChange += (sender, args) => {
                viewModel.DisplayNowPlayingInfo = displayNowPlayingInfo.Checked;
            };

            accountTypeButton.Click += (sender, args) => {
                Util.Go(Route.Premium);
            };
            accountTypeButton.AddTouchFeedback(Activity);

            cellQualityRelativeLayout.Click += (sender, args) =>
            {
                // The cellular and Wi-Fi rows open the same streamset screen and differ only in
                // the network type passed to the route.
                Util.Go(Route.SpecificStreamset(IxsaZoApplication.NetworkType.Cellular));
            };
            cellQualityRelativeLayout.AddTouchFeedback(Activity);

            wifiQualityRelativeLayout.Click += (sender, args) =>
            {
                Util.Go(Route.SpecificStreamset(IxsaZoApplication.NetworkType.WiFi));
            };

            autoLockScreenSwitch.CheckedChange += (sender, e) => {
                // Inverted again on write: checking auto-lock sets KeepScreenOn to false.
                viewModel.KeepScreenOn = !autoLockScreenSwitch.Checked;
            };
            pushNotificationsSwitch.CheckedChange += (sender, e) => {
                // The first toggle creates the debouncer; its change reaches PushEnabled when the
                // debounced action runs, here or in OnPause/OnDestroyView via Complete.
                // Later toggles go through Trigger, so rapid flips within the seven-second window
                // collapse into one write of the switch's final state.
                if (pushNotificationSwitchDebouncer == null)
                {
                    // First time - immediately trigger
                    pushNotificationSwitchDebouncer = new DebouncedTask(() => {
                        ExecutePushNotificationSwitchDebounce();
                    }, PushNotificationSwitchDebounceTime);
                }
                else
                {
                    pushNotificationSwitchDebouncer.Trigger(() => {
                        ExecutePushNotificationSwitchDebounce();
                    });
                }

                // Turning push off also unchecks the reminder switch. That assignment raises the
                // reminder handler, which then clears IsGlobalShowReminderEnabled, because
                // reminders need push.
                if (!pushNotificationsSwitch.Checked)
                {
                    showReminderSwitch.Checked = false;
                }
            };

            // Seeded before the handler below is attached, so setting the initial state does not
            // rerun the reminder logic.
            showReminderSwitch.Checked = IxsaZoApplication.Instance.EventReminder.IsGlobalShowReminderEnabled;
            showReminderSwitch.CheckedChange += (s, e) =>
            {
                var value = showReminderSwitch.Checked;
                // Enabling reminders writes PushEnabled directly instead of waiting for the
                // debounce, then checks the push switch. If that switch was off, its handler also
                // runs and starts or retriggers the debouncer, which later writes the same true
                // value.
                if (value == true)
                {
                    //Trying to enable show reminders, we need to enable this first
                    androidApp.PushEnabled = true;
                    pushNotificationsSwitch.Checked = true;
                }

                // Written for both values, including false when the push handler unchecks this
                // switch.
                IxsaZoApplication.Instance.EventReminder.IsGlobalShowReminderEnabled = value;
            };

            manageFollowedShowsLabel.Click += (s, e) =>
            {
                Util.Go(Route.FollowedShows);
            };
            manageFollowedShowsLabel.AddTouchFeedback(Activity);

            enableThirdPartyEqSwitch.Checked = androidApp.EnableThirdPartyEqualizers;
            enableThirdPartyEqSwitch.CheckedChange += EnableThirdPartyEqSwitchOnCheckedChange;

            settingsAndPrivacyContainer.Click += (s, a) =>
            {
                Util.Go(Route.PrivacySettings);
            };
            settingsAndPrivacyContainer.AddTouchFeedback(Activity);

            wifiQualityRelativeLayout.AddTouchFeedback(Activity);

            aboutVerticalRelativeLayout.Click += (sender, args) => {
                FlurryHelper.OpenScreenEvent.LogEvent(FlurryHelper.AccountScreens.About);
                // Each page link opens its absolute URI in an in-app web view; About logs a screen
                // event first.
                Util.OpenUrlInWebView(Activity, Config.Instance.AboutUri.AbsoluteUri);
            };
            aboutVerticalRelativeLayout.AddTouchFeedback(Activity);

            termOfServiceRelativeLayout.Click += (sender, args) =>
            {
                Util.OpenUrlInWebView(Activity, socialLoginViewModel.TermsOfServiceUri.AbsoluteUri);
            };
            termOfServiceRelativeLayout.AddTouchFeedback(Activity);

            privacyPolicyRelativeLayout.Click += (sender, args) =>
            {
                Util.OpenUrlInWebView(Activity, socialLoginViewModel.PrivacyPolicyUri.AbsoluteUri);
            };
            privacyPolicyRelativeLayout.AddTouchFeedback(Activity);

            ourOtherAppsRelativeLayout.Click += (sender, args) => {
                // Amazon builds go straight to a web view. Other builds ask the system to handle
                // the Play store URI with an ACTION_VIEW intent, and fall back to the web view
                // when StartActivity throws ActivityNotFoundException because no activity can take
                // it.
                if (androidApp.AppStore == Application.AppStores.Amazon)
                {
                    Util.OpenUrlInWebView(Activity, Config.Instance.AmazonCompanyAppsUri.AbsoluteUri);
                }
                else
                {
                    try
                    {
                        var intent = new Intent(Intent.ActionView);
                        intent.SetData(global::Android.Net.Uri.Parse(Config.Instance.GooglePlayCompanyAppsUri.AbsoluteUri));
                        Activity.StartActivity(intent);
                    }
                    catch (ActivityNotFoundException)
                    {
                        Util.OpenUrlInWebView(Activity, Config.Instance.GooglePlayCompanyAppsUri.AbsoluteUri);
                    }
                }
            };
            ourOtherAppsRelativeLayout.AddTouchFeedback(Activity);

            // A named handler rather than a lambda, so LogOutOnClicked can detach itself after the
            // first tap.
            logOutRelativeLayout.Click += LogOutOnClicked;
            logOutRelativeLayout.AddTouchFeedback(Activity);

            exitAppRelativeLayout.Click += (sender, e) =>
            {
                var activity = Activity as BaseActivity;
                activity.ExitApp();
            };

            exitAppRelativeLayout.AddTouchFeedback(Activity);

            contactSupportRelativeLayout.Click += (sender, e) =>
            {
                // The support route receives the settings title string as its subject.
                Util.Go(Route.SupportWithSubject(GetString(Resource.String.SettingsTitle)));
            };
            contactSupportRelativeLayout.AddTouchFeedback(Activity);

            // App version
            global::Android.App.Application application = Activity.Application;
            // Flags 0 asks for the basic package info, which includes VersionName and VersionCode.
            global::Android.Content.PM.PackageInfo packageInfo = application.PackageManager.GetPackageInfo(application.PackageName, 0);
            var fullVersionName = packageInfo.VersionName;
            var displayVersion = fullVersionName.Replace($".{packageInfo.VersionCode}", string.Empty);
            var versionTag = String.Format("Version: {0} ({1})", displayVersion, packageInfo.VersionCode);
            // A non-empty base URL description is appended after a space; an empty or null one
            // leaves the tag as is.
            if (!string.IsNullOrEmpty(IxsaZoAPI.BaseUrlDescription))
                versionTag = versionTag + " " + IxsaZoAPI.BaseUrlDescription;

            versionTextView.Text = versionTag;

            // Easter egg :)
            versionTextView.Click += (sender, args) =>
            {
                // Short-circuit evaluation keeps the counter at -1 once it is set. Taps one to
                // four raise it to 4, and the fifth makes it 5 and shows the toast. Later taps
                // fail the first test, so no further increment or toast follows.
                if (easterEggCounter != -1 && ++easterEggCounter >= 5)
                {
                    easterEggCounter = -1;

                    Toast.MakeText(Activity, "The easter egg you are looking for is not here. Go SEARCH for it elsewhere.", ToastLength.Long).Show();
                }
            };

            inboxRelativeLayout.Click += (sender, args) =>
            {
                return;
            };
            inboxRelativeLayout.AddTouchFeedback(Activity);

            return RootView;
        }

        public override void OnDestroyView()
        {
            // Flushed before base teardown, while the push switch still holds the state that
            // ExecutePushNotificationSwitchDebounce reads.
            pushNotificationSwitchDebouncer?.Complete();

            base.OnDestroyView();
            // Detaching both handlers stops the view model and quality manager from calling
            // UpdatePropertyView on views from a destroyed layout.
            viewModel.PropertyChanged -= ViewModelOnPropertyChanged;
            QualitySettingsManager.PropertyChanged -= QualitySettingsManagerOnPropertyChanged;
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            // scrollView is null when state is saved before OnCreateView has run; the key is then
            // simply left out.
            if (scrollView != null)
            {
                outState.PutInt(ScrollViewPositionKey, scrollView.ScrollY);
            }
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            // Runs after OnCreateView, so scrollView is set; ContainsKey guards bundles saved
            // without a scroll position.
            if (savedInstanceState != null && savedInstanceState.ContainsKey(ScrollViewPositionKey))
            {
                scrollView.ScrollTo(0, savedInstanceState.GetInt(ScrollViewPositionKey));
            }
        }

        private void EnableThirdPartyEqSwitchOnCheckedChange(object checkedChangeSender, CompoundButton.CheckedChangeEventArgs e)
        {
            // Writes the switch's new state straight through, with no debounce, unlike the push
            // switch.
            androidApp.EnableThirdPartyEqualizers = enableThirdPartyEqSwitch.Checked;
        }

        /// <summary>
        /// Maps a property name to its text view, progress bar and display string.
        /// assumeLoadingIfNull decides whether a null value means still loading (spinner shown,
        /// text hidden) or simply empty (text shown blank).
        /// </summary>
        private void UpdatePropertyView(string propertyName, bool assumeLoadingIfNull)
        {
            ProgressBar progressBarView = null;
            TextView valueView = null;
            var value = default(string);

            // The names match PropertyChanged names from both AccountViewModel and
            // QualitySettingsManager, so one method serves both handlers.
            switch (propertyName)
            {
                case "MemberFirstName":
                    valueView = firstNameTextView;
                    progressBarView = firstNameProgressBar;
                    value = viewModel.MemberFirstName;
                    break;
                case "MemberLastName":
                    valueView = lastNameTextView;
                    progressBarView = lastNameProgressBar;
                    value = viewModel.MemberLastName;
                    break;
                case "MemberEmail":
                    valueView = emailTextView;
                    progressBarView = emailProgressBar;
                    value = viewModel.MemberEmail;
                    break;
                case "MemberIsPremium":
                    // Premium status also controls the open-player option, so a status that
                    // arrives late can reveal it.
                    openPlayerOnTuneInView.Visibility = viewModel.MemberIsPremium.GetValueOrDefault() ? ViewStates.Visible : ViewStates.Gone;
                    valueView = accountTypeTextView;
                    progressBarView = accountTypeProgressBar;

                    if (viewModel.MemberIsPremium != null)
                        value = viewModel.MemberIsPremium.Value ? Resources.GetString(Resource.String.AccountTypePremium) : Resources.GetString(Resource.String.AccountTypeFree);

                    // A trial subscription overrides the premium or free label, and supplies a
                    // value even while MemberIsPremium is still null.
                    if (viewModel.ActiveSubscription?.Trial == true)
                        value = Resources.GetString(Resource.String.AccountTypeTrial);

                    break;
                case "SelectedCellularQuality":
                    valueView = cellQualityTextView;
                    progressBarView = cellQualityProgressBar;
                    // A null quality selection leaves value null, which shows the spinner on the
                    // first fill.
                    if (QualitySettingsManager.SelectedCellularQuality != null)
                        value = QualitySettingsManager.SelectedCellularQuality.Description;

                    break;
                case "SelectedWifiQuality":
                    valueView = wifiQualityTextView;
                    progressBarView = wifiQualityProgressBar;
                    if (QualitySettingsManager.SelectedWifiQuality != null)
                        value = QualitySettingsManager.SelectedWifiQuality.Description;

                    break;
                default:
                    break;
            }

            // Any other name raised by either source leaves both views null and is only logged.
            if (progressBarView == null || valueView == null)
            {
                logger.Debug("Update PropertyView called with unknown propertyName \"{0}", propertyName);
                return;
            }

            if (assumeLoadingIfNull && value == null)
            {
                progressBarView.Visibility = ViewStates.Visible;
                valueView.Visibility = ViewStates.Gone;
            }
            else
            {
                progressBarView.Visibility = ViewStates.Gone;
                valueView.Visibility = ViewStates.Visible;
            }

            // Null becomes empty text in both branches, so a loaded but null value clears the
            // label.
            valueView.Text = value ?? string.Empty;
        }

        /// <summary>
        /// The name fields pass false, so a missing first or last name shows blank at once; email,
        /// account type and both qualities start with a spinner until a value exists.
        /// </summary>
        private void PopulateAccountInfo()
        {
            UpdatePropertyView("MemberFirstName", false);
            UpdatePropertyView("MemberLastName", false);
            UpdatePropertyView("MemberEmail", true);
            UpdatePropertyView("MemberIsPremium", true);
            UpdatePropertyView("SelectedCellularQuality", true);
            UpdatePropertyView("SelectedWifiQuality", true);
        }

        private void ViewModelOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            // Change events pass false: after the first fill, a null value is shown as blank
            // rather than bringing the spinner back.
            UpdatePropertyView(args.PropertyName, false);
        }

        private void QualitySettingsManagerOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            UpdatePropertyView(args.PropertyName, false);
        }

        private void LogOutOnClicked(object sender, EventArgs e)
        {
            // Only the label changes here; the row stays visible, and the handler detaches so
            // repeated taps cannot start a second Logout.
            viewModel.Logout();
            logOutLabel.SetText(Resource.String.LoggingOutLabel);
            logOutRelativeLayout.Click -= LogOutOnClicked;
        }

        private void ExecutePushNotificationSwitchDebounce()
        {
            // Reads the switch when the debounced action runs, not at toggle time, so a burst of
            // flips writes only the state left at the end.
            logger.Info("New push notification status: {0}", pushNotificationsSwitch.Checked ? "opt-in" : "opt-out");
            androidApp.PushEnabled = pushNotificationsSwitch.Checked;
        }
    }
}
