/*
 * Bootstraps the Android process and bridges platform events into the shared application object.
 * OnCreate configures image loading, TLS, analytics, push and playback services in order, then
 * waits for settings before loading persisted preferences. Property-changed handlers on the shared
 * app, audio player and ad manager recompute a dormant state, and that state registers or
 * unregisters the network, headphone and Bluetooth receivers together. Several properties persist
 * their values into SettingsStorage or shared preferences and raise PropertyChanged only when the
 * value actually changes. Connectivity changes are mapped to a coarse network type and pushed back
 * into the shared app.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Common;
using Android.Gms.Security;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Media.Session;
using Android.Support.V4.Media;
using Android.Support.V7.App;
using Android.Support.V7.Media;
using Android.Util;
using Android.Widget;
using IxsaZo.Android.Activities;
using IxsaZo.Android.BroadcastReceivers;
using IxsaZo.Android.Ads;
using IxsaZo.Android.Playback;
using IxsaZo.Android.Services;
using IxsaZo.Android.Support;
using IxsaZo.Android.Widgets;
using IxsaZo.Annotations;
using IxsaZo.Api;
using IxsaZo.Logging;
using IxsaZo.Playback;
using IxsaZo.Support;
using Com.Apptimize;
using Firebase;
using Firebase.Analytics;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Uri = Android.Net.Uri;
using Task = System.Threading.Tasks.Task;
using Com.Facebook.Drawee.Backends.Pipeline;
using Com.Facebook.Imagepipeline.Core;
using Com.Facebook.Imagepipeline.Decoder;
using Com.Appsflyer;
using Flurry.Analytics.Portable;

namespace IxsaZo.Android
{
    [Application(Icon = "@mipmap/icon", Theme = "@style/IxsaZoTheme", Enabled = true)]
    [UsedImplicitly]
    public partial class Application : global::Android.App.Application, INotifyPropertyChanged
    {
        public const string AppPackageName = "com.ixsazo.cr";
        public const string ActionMemberSessionChanged = "com.ixsazo.Application.ActionMemberSessionChanged";
        /// <summary>
        /// Prefix of the app-index URI built in TryToIndexCurrentTrack, followed by AppPackageName
        /// and a scheme segment.
        /// </summary>
        public const string AndroidIndexBaseUri = "android-app://";
        /// <summary>
        /// Keys under which the settings below are stored in SettingsStorage.ApplicationSettings;
        /// changing a key string orphans values already saved under the old one.
        /// </summary>
        private const string EnableThirdPartyEqualizersSettingKey = "enableThirdPartyEqualizers";
        private const string ShouldShowGenericNotificationKey = "shouldShowGenericNotificaiton";
        private const string AppDaysUsedSettingKey = "Application.AppDaysUsed";
        private const string AppLastUsedSettingKey = "Application.AppLastUsed";
        private const string LegacyPreferenceSessionKey = "sessionKey";

        public Application(IntPtr handle, JniHandleOwnership ownership)
             : base(handle, ownership)
        {
        }

        /// <summary>
        /// Raised by OnPropertyChanged for EnableThirdPartyEqualizers,
        /// ShouldShowGenericNotification, AppDaysUsed, AppLastUsed and PushEnabled.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private readonly Logger logger = LogManager.GetLogger("Application");

        /// <summary>
        /// Created in OnCreate and registered or unregistered as a group by the AppDormant setter,
        /// except timeChangeReceiver, which is registered once and stays registered.
        /// </summary>
        private NetworkChangeReceiver networkChangeReceiver;
        private TimeChangeReceiver timeChangeReceiver;
        private HeadphonesIntentReceiver headphonesIntentReceiver;

        /// <summary>
        /// Assigned partway through OnCreate, so it stays null for code that runs before that
        /// point, including the push service callbacks set up just above it.
        /// </summary>
        public static Application Instance { get; private set; }

        public IxsaZoApplication App
        {
            get { return IxsaZoApplication.Instance; }
        }
        public FirebaseAnalytics FirebaseAnalyticsInstance { get; private set; }
        public BitmapCache BitmapCache { get; private set; }
        public InterstitialAdDispatcher InterstitialAdDispatcher { get; private set; }
        public UrlInterpreter UrlInterpreter { get; private set; }

        public MainActivity CurrentMainActivity { get; set; }
        public System.Uri IncomingTargetUrl { get; set; }

        /// <summary>
        /// Maps the installer reported by the package manager to a store: "com.amazon.venezia"
        /// gives Amazon and "com.android.vending" gives GooglePlay; a null installer or any other
        /// package gives Unknown.
        /// </summary>
        public AppStores AppStore
        {
            get
            {
                var installerPackage = PackageManager.GetInstallerPackageName(PackageName);
                if (installerPackage != null)
                {
                    switch (installerPackage)
                    {
                        case "com.amazon.venezia":
                            return AppStores.Amazon;
                        case "com.android.vending":
                            return AppStores.GooglePlay;
                    }
                }

                return AppStores.Unknown;
            }
        }

        /// <summary>
        /// Obtained in OnCreate after the event handlers are attached; UpdateNetworkType returns
        /// early while it is still null.
        /// </summary>
        private ConnectivityManager connectivityManager;

        private bool enableThirdPartyEqualizers;
        private bool? shouldShowGenericNotification;

        /// <summary>
        /// The setter persists the flag and resets the track player so the change applies to
        /// playback; setting the current value does nothing, so no reset or event happens.
        /// </summary>
        public bool EnableThirdPartyEqualizers
        {
            get { return enableThirdPartyEqualizers; }
            set
            {
                if (enableThirdPartyEqualizers == value)
                {
                    return;
                }

                enableThirdPartyEqualizers = value;
                SettingsStorage.ApplicationSettings[EnableThirdPartyEqualizersSettingKey] = value;

                ReInitPlayerIfRequired();
                OnPropertyChanged(nameof(EnableThirdPartyEqualizers));
            }
        }

        /// <summary>
        /// Null means no stored preference: the setter removes the key instead of writing it, while
        /// true or false are written as booleans.
        /// </summary>
        public bool? ShouldShowGenericNotification
        {
            get { return shouldShowGenericNotification; }
            set
            {
                if (shouldShowGenericNotification == value)
                {
                    return;
                }

                shouldShowGenericNotification = value;

                if (value.HasValue)
                {
                    SettingsStorage.ApplicationSettings[ShouldShowGenericNotificationKey] = value.Value;
                }
                else if (SettingsStorage.ApplicationSettings.ContainsKey(ShouldShowGenericNotificationKey))
                {
                    SettingsStorage.ApplicationSettings.Remove(ShouldShowGenericNotificationKey);
                }

                OnPropertyChanged(nameof(ShouldShowGenericNotification));
            }
        }

        private int appDaysUsed;

        /// <summary>
        /// -1 is a terminal value: once the field holds -1, every later assignment is ignored, so
        /// the rating nag cannot be re-enabled through this setter. Assigning -1 also resets
        /// AppLastUsed to DateTimeOffset.MinValue. The count is stored as a string, not an int.
        /// </summary>
        public int AppDaysUsed
        {
            get => appDaysUsed; set
            {
                if (appDaysUsed == -1)
                {
                    return;
                }

                if (appDaysUsed == value)
                {
                    return;
                }
                appDaysUsed = value;
                if (appDaysUsed == -1)
                {
                    AppLastUsed = DateTimeOffset.MinValue;
                }
                logger.Debug("App rating nag: AppDaysUsed is now {0}", appDaysUsed);
                SettingsStorage.ApplicationSettings[AppDaysUsedSettingKey] = appDaysUsed.ToString();
                OnPropertyChanged(nameof(AppDaysUsed));
            }
        }

        private DateTimeOffset appLastUsed;
        public DateTimeOffset AppLastUsed
        {
            get => appLastUsed;
            set
            {
                // The setter ignores any value for which IsSameDate reports true against the
                // current value, so repeated updates that IsSameDate matches neither rewrite
                // storage nor raise the event.
                if (appLastUsed.IsSameDate(value)) return;
                appLastUsed = value;
                // Persisted as a double of milliseconds since IxsaZoAPI.UnixEpoch, not as a
                // DateTimeOffset.
                SettingsStorage.ApplicationSettings[AppLastUsedSettingKey] = (appLastUsed - IxsaZoAPI.UnixEpoch).TotalMilliseconds;
                OnPropertyChanged(nameof(AppLastUsed));
            }
        }

        /// <summary>
        /// True only when the nag is not switched off with -1 and the usage count has reached the
        /// configured threshold; e.g. with RatingNagUsageDays of 5, a count of 5 or 6 gives true, 4
        /// or -1 gives false.
        /// </summary>
        public bool ShouldRequestRating => AppDaysUsed != -1 && AppDaysUsed >= Config.Instance.RatingNagUsageDays;

        private bool nagSettingsLoaded;

        private bool appDormant;

        /// <summary>
        /// Write-only. Becoming dormant unregisters the three receivers, and waking re-registers
        /// them and refreshes the network type; networkReceiverRegistered makes both directions
        /// idempotent. The first assignment in OnCreate sets true while nothing is registered, so
        /// it only records the state and returns.
        /// </summary>
        public bool AppDormant
        {
            set
            {
                if (appDormant == value)
                {
                    return;
                }
                appDormant = value;
                if (appDormant)
                {
                    logger.Info("Now dormant, unregistering network change receiver.");

                    // Unregistering a receiver that was never registered throws on Android, so
                    // this flag must stay in sync with the three calls below.
                    if (!networkReceiverRegistered) return;

                    UnregisterReceiver(networkChangeReceiver);
                    UnregisterReceiver(headphonesIntentReceiver);
                    UnregisterReceiver(BluetoothPlaybackManager.Receiver);

                    networkReceiverRegistered = false;
                }
                else
                {
                    logger.Info("No longer dormant, registering network change receiver.");
                    if (networkReceiverRegistered) return;

                    RegisterReceiver(networkChangeReceiver, NetworkChangeReceiver.IntentFilter);
                    RegisterReceiver(headphonesIntentReceiver, HeadphonesIntentReceiver.IntentFilter);
                    RegisterReceiver(BluetoothPlaybackManager.Receiver, BluetoothPlaybackManager.BluetoothBroadcastReceiver.IntentFilter);

                    networkReceiverRegistered = true;
                    // Connectivity may have changed while the network receiver was off, so the
                    // type is re-read as soon as it is back on.
                    UpdateNetworkType();
                }
            }
        }

        private bool networkReceiverRegistered;

        /// <summary>
        /// Stored in the package-named private shared preferences under "pushEnabled" and defaults
        /// to true when nothing has been written.
        /// </summary>
        public bool PushEnabled
        {
            get
            {
                return ApplicationContext.GetSharedPreferences(ApplicationContext.PackageName, FileCreationMode.Private).GetBoolean("pushEnabled", defValue: true);
            }
            set
            {
                // Read before the write so the event fires only on a real change; the preference
                // and the push manager are still updated every time.
                bool originalValue = PushEnabled;

                var prefs = ApplicationContext.GetSharedPreferences(ApplicationContext.PackageName, FileCreationMode.Private);
                // Commit writes synchronously, so the next getter call already sees the new value.
                prefs.Edit().PutBoolean("pushEnabled", value).Commit();

                UrbanAirship.UAirship.Shared().PushManager.UserNotificationsEnabled = value;

                if (value != originalValue)
                {
                    OnPropertyChanged(nameof(PushEnabled));
                }
            }
        }

        public BluetoothPlaybackManager BluetoothPlaybackManager { get; private set; }

        private AudioPlayer AudioPlayer => App.AudioPlayer;

        /// <summary>
        /// Startup order matters: Fresco and Config must be ready before anything loads images or
        /// reads Config.Instance, receivers must exist before AppDormant is set, and
        /// SettingsStorage is read only after App.WaitForSettings completes. Being async void, the
        /// method returns to Android at the first await and the remaining lines run later.
        /// </summary>
        public override async void OnCreate()
        {
            base.OnCreate();

            InitFresco();
            ThaiCalendarCrashFix();
            EnableTlsForPreLollipop();

            // Must precede every Config.Instance read below, starting with the AppCenter secret.
            Configure();

            AppCompatDelegate.CompatVectorFromResourcesEnabled = true;

            AppCenter.Start(Config.Instance.AppCenterAppSecret, typeof(Analytics), typeof(Crashes));
            AnalyticsEventTrackerManager.Current = new AnalyticsEventTracker();

            // Fixed to true, so the push service always uses the production key and secret; the
            // development values are passed but not selected.
            bool inProduction = true;
            var options = new UrbanAirship.AirshipConfigOptions.Builder()
                                                                .SetDevelopmentAppKey(Config.Instance.UrbanAirshipDevelopmentAppKey)
                                                                .SetDevelopmentAppSecret(Config.Instance.UrbanAirshipDevelopmentAppSecret)
                                                                .SetProductionAppKey(Config.Instance.UrbanAirshipProductionAppKey)
                                                                .SetProductionAppSecret(Config.Instance.UrbanAirshipProductionAppSecret)
                                                                .SetInProduction(inProduction)
                                                                .SetGcmSender(Config.Instance.GCMSenderId)
                                                                .SetNotificationIcon(Resource.Mipmap.ic_notification)
                                                                .Build();
            // The callback runs when the push service is ready and applies the stored PushEnabled
            // preference, so a user's opt-out survives restarts.
            UrbanAirship.UAirship.TakeOff(this, options, (UrbanAirship.UAirship airship) =>
            {
                airship.PushManager.UserNotificationsEnabled = PushEnabled;
                logger.Info("UrbanAirhship started; channel ID: {0}; User notifcations enabled: {1}", UrbanAirship.UAirship.Shared().PushManager.ChannelId, PushEnabled);
            });

            PushNotificationHelper.Adapter = new PushNotificationAdapter(PackageManager);

            Instance = this;

            // Only an existing member session with a member sets the AppCenter user id here; later
            // changes are handled in AppOnPropertyChanged.
            if (App.MemberSession?.Member != null)
            {
                AppCenter.SetUserId(App.MemberSession.Member.Id.ToString());
            }

            networkChangeReceiver = new NetworkChangeReceiver();
            timeChangeReceiver = new TimeChangeReceiver();
            headphonesIntentReceiver = new HeadphonesIntentReceiver();

            // Starts from dormant; UpdateDormantState, triggered by player, ad or activity
            // changes, later wakes the app and registers the receivers.
            AppDormant = true;

            BitmapCache = new BitmapCache();
            UrlInterpreter = new UrlInterpreter(this);

            logger.Info("Starting up our application " + Config.Instance.NetworkName);

            int googlePlayServicesAvailable = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);
            App.AudioPlayer.CarConnectionDetector = new CarManager();
            App.AudioPlayer.NativeTrackPlayerProvider = new TrackPlayerProvider(this);

            // The cast integration is created only when Google Play Services reports Success;
            // otherwise GoogleCaster is left unassigned.
            if (googlePlayServicesAvailable == ConnectionResult.Success)
            {
                App.AudioPlayer.GoogleCaster = new GoogleCaster(this);
            }

            // Called after the car detector, track player provider and optional caster are
            // assigned, so the reset can use them.
            App.AudioPlayer.ResetTrackPlayer();

            InterstitialAdDispatcher = new InterstitialAdDispatcher(this, App.AdManager, App.AudioPlayer);
            // Shares the IMA audio ad controller with the ad manager so both use the same ad
            // playback.
            App.AdManager.AudioAdController = InterstitialAdDispatcher.GoogleImaManager.AudioAdController;

            BluetoothPlaybackManager = new BluetoothPlaybackManager(App.AudioPlayer);

            logger.Debug("Google Play Services is {0}. ({1})", googlePlayServicesAvailable == ConnectionResult.Success
                ? "available"
                : "not available",
                GoogleApiAvailability.Instance.GetErrorString(googlePlayServicesAvailable));

            // Runs off the startup path because it waits for network settings. Apptimize is
            // skipped when A/B testing is not explicitly enabled (null counts as disabled) or when
            // a debugger is attached, because reallyForceInitApptimize is true.
            Task.Factory.StartNew(async () =>
            {
                await App.NetworkSettings.WaitForReady();

                bool reallyForceInitApptimize = true;

                if (App.NetworkSettings.Mobile.AbTestingEnabled.GetValueOrDefault() == false || 
                    Debugger.IsAttached && reallyForceInitApptimize)
                {
                    return;
                }

                ApptimizeOptions apptimizeOptions = new ApptimizeOptions();
                apptimizeOptions.SetThirdPartyEventExportingEnabled(true);
                apptimizeOptions.SetThirdPartyEventImportingEnabled(true);

                Apptimize.Setup(this, Config.Instance.ApptimizeAppKey, apptimizeOptions);
                logger.Debug("Started Apptimize.");
            });

            AppsFlyerLib.Instance.StartTracking(this, Config.Instance.AppsFlyerDevKey);
            AppsFlyerLib.Instance.RegisterConversionListener(ApplicationContext, new AppsFlyerConversionDelegate());

            var flurryApiKey = Config.Instance.FlurryApiKey;

            AnalyticsApi.Init(this, flurryApiKey);

            if (App.MemberSession?.Member != null)
            {
                AnalyticsApi.SetUserId(App.MemberSession.Member.Id.ToString());
            }
            
            // The default Firebase app is initialized by hand from string resources only when no
            // app with the default name exists yet, since initializing it twice would fail.
            if (FirebaseApp.GetApps(this).Any(fbApp => fbApp.Name == FirebaseApp.DefaultAppName) == false)
            {
                var builder = new FirebaseOptions.Builder()
                    .SetApplicationId(GetString(Resource.String.google_app_id))
                    .SetApiKey(GetString(Resource.String.google_api_key))
                    .SetDatabaseUrl(GetString(Resource.String.firebase_database_url))
                    .SetGcmSenderId(GetString(Resource.String.gcm_defaultSenderId));

                FirebaseApp.InitializeApp(this, builder.Build());
            }

            // This initializes FirebaseAnalytics as a singleton
            FirebaseAnalyticsInstance = FirebaseAnalytics.GetInstance(ApplicationContext);

            //enables analytics
            FirebaseAnalyticsInstance.SetAnalyticsCollectionEnabled(true);

            // Handlers are attached before connectivityManager is assigned, which is why
            // UpdateNetworkType tolerates a null manager.
            App.PropertyChanged += AppOnPropertyChanged;
            App.NetworkUpdateRequest += AppOnNetworkUpdateRequest;
            // EventReminder may be null, in which case reminder updates are never observed for
            // this process.
            if (App.EventReminder != null)
            {
                App.EventReminder.PropertyChanged += EventReminderOnPropertyChanged;
            }
            App.AdManager.PropertyChanged += AdManagerOnPropertyChanged;

            App.AudioPlayer.PropertyChanged += AudioPlayerOnPropertyChanged;
            App.AudioPlayer.DisablingPlaybackForDisabledCellular += AudioPlayerOnDisablingPlaybackForDisabledCellular;

            connectivityManager = (ConnectivityManager)GetSystemService(ConnectivityService);
            UpdateNetworkType();

            var applicationLifecycleListener = new ApplicationLifecycleListener();
            // Foreground and background transitions come from activity lifecycle callbacks and are
            // forwarded to the shared app.
            applicationLifecycleListener.DidEnterForeground += (sender, e) => {
                App.ApplicationResumed();
            };

            applicationLifecycleListener.DidEnterBackground += (sender, e) => {
                App.ApplicationSuspended();
            };

            RegisterActivityLifecycleCallbacks(applicationLifecycleListener);

            // Unlike the other receivers, this one is registered for the whole process lifetime
            // and is not tied to the dormant state.
            RegisterReceiver(timeChangeReceiver, TimeChangeReceiver.IntentFilter);

            PushNotificationHelper.FinishedLaunching();

            await App.WaitForSettings();

            // Settings Storage must be initialized before we can access it.
            SettingsStorage.ApplicationSettings.TryGetValue(EnableThirdPartyEqualizersSettingKey, out bool storedEnableThirdPartyEqualizers);
            // A missing key leaves the out value false, so the default is equalizers off; since
            // the field is also false, no player reset happens in that case.
            EnableThirdPartyEqualizers = storedEnableThirdPartyEqualizers;
            SettingsStorage.ApplicationSettings.TryGetValue(ShouldShowGenericNotificationKey, out bool storedShouldShowGenericNotification);
            // Shown if it was stored as true or if a generic notification text is currently
            // present.
            ShouldShowGenericNotification = storedShouldShowGenericNotification || !string.IsNullOrEmpty(App.GenericNotification);

            // Runs once settings are available, because the rating-nag values live in
            // SettingsStorage.
            CalculateRatingNag();
        }

        /// <summary>
        /// Only devices below API 21 are touched. ProviderInstaller updates the security provider
        /// through Google Play Services, then a TLSv1.2 context is created and initialized with
        /// default managers. Any failure, including missing Play Services, is logged and startup
        /// continues.
        /// </summary>
        private void EnableTlsForPreLollipop()
        {
            if ((int)Build.VERSION.SdkInt >= 21) return;

            try
            {
                ProviderInstaller.InstallIfNeeded(this);
                var context = Javax.Net.Ssl.SSLContext.GetInstance("TLSv1.2");
                context.Init(null, null, null);
                context.CreateSSLEngine();
            }
            catch (Exception ex)
            {
                logger.ErrorException("Error while enabling TSL for pre-lollipop.", ex);
            }
            
        }

        /// <summary>
        /// Both low-memory callbacks drop every cached bitmap and force a collection; OnTrimMemory
        /// does so at every trim level.
        /// </summary>
        public override void OnLowMemory()
        {
            base.OnLowMemory();

            logger.Warn("Low memory warning");

            BitmapCache.Clear();
            GC.Collect();
        }

        public override void OnTrimMemory(TrimMemory level)
        {
            base.OnTrimMemory(level);
            logger.Info("Memory trim requested, freeing caches");
            BitmapCache.Clear();
            GC.Collect();
        }

        /// <summary>
        /// Wifi and Ethernet count as WiFi; any other connection type counts as Cellular, and no
        /// active network gives Unavailable. Returns without changes before OnCreate has set
        /// connectivityManager.
        /// </summary>
        public void UpdateNetworkType()
        {
            if (connectivityManager == null || App == null)
            {
                return;
            }

            NetworkInfo network = connectivityManager.ActiveNetworkInfo;

            if (network == null)
            {
                App.ActiveNetworkType = IxsaZoApplication.NetworkType.Unavailable;
                return;
            }

            switch (network.Type)
            {
                case ConnectivityType.Wifi:
                case ConnectivityType.Ethernet:
                    App.ActiveNetworkType = IxsaZoApplication.NetworkType.WiFi;
                    break;
                default:
                    App.ActiveNetworkType = IxsaZoApplication.NetworkType.Cellular;
                    break;
            }
        }

        /// <summary>
        /// The legacy key is removed before the recovery call, so a migration is attempted at most
        /// once even if it fails or is cancelled. Returns false without calling the API when no key
        /// was stored.
        /// </summary>
        public async Task<bool> RecoverLegacySession(CancellationToken token)
        {
            var prefs = global::Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(this);

            var oldSessionKey = prefs.GetString(LegacyPreferenceSessionKey, null);

            prefs.Edit()
                .Remove(LegacyPreferenceSessionKey)
                .Commit();

            if (oldSessionKey == null)
            {
                return false;
            }

            logger.Info("Attempting to migrate legacy app member session to new app");

            var result = await App.RecoverLegacyMemberSession(oldSessionKey, token);

            logger.Info(result ? "Successfully migrated from legacy session key." : "Failed to migrate from legacy session key.");

            return result;
        }

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The calendar instance is discarded; only its construction matters, and only when the
        /// default locale string is exactly "th_TH".
        /// </summary>
        private static void ThaiCalendarCrashFix()
        {
            // https://developer.xamarin.com/releases/android/xamarin.android_5/xamarin.android_5.1/#Calendar_fix_for_Thai_locale
            if (Java.Util.Locale.Default.ToString() == "th_TH")
            {
                new ThaiBuddhistCalendar();
            }
        }

        public enum AppStores
        {
            Unknown,
            GooglePlay,
            Amazon
        }

        /// <summary>
        /// Dormant only when the player is idle, no audio ad plays and the app is not active; any
        /// one of these being false wakes the app and its receivers.
        /// </summary>
        private void UpdateDormantState()
        {
            AppDormant = App.AudioPlayer.State == BaseAudioPlayer.PlayerState.Idle && App.AdManager.AnyAudioAdPlaying == false
                            && !App.ApplicationActive;
        }

        /// <summary>
        /// Skips the reset while playback is routed to a Google Cast device.
        /// </summary>
        private void ReInitPlayerIfRequired()
        {
            if (AudioPlayer.CurrentPlaybackDeviceType == BaseAudioPlayer.PlaybackDeviceType.Googlecast)
            {
                return;
            }

            logger.Info("ReInitPlayerIfRequired: Setting new Track Player");
            App.AudioPlayer.ResetTrackPlayer();
        }

        /// <summary>
        /// A member session change first refreshes both widget types, whether the session is null
        /// or not. A null session or member clears the AppCenter user id; otherwise member id,
        /// email and premium flag become AppCenter custom properties and the id is sent to
        /// AppCenter and Flurry.
        /// </summary>
        private void AppOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(IxsaZoApplication.MemberSession):
                    IxsaZoAPI.MemberSession memberSession = App.MemberSession;

                    SendBroadcast(BaseWidgetProvider.GetExplicitUpdateIntent<BarWidgetProvider>(global::Android.App.Application.Context));
                    SendBroadcast(BaseWidgetProvider.GetExplicitUpdateIntent<TileWidgetProvider>(global::Android.App.Application.Context));

                    if (memberSession == null)
                    {
                        AppCenter.SetUserId(null);
                        break;
                    }

                    // Runs for any non-null session, even one without a member.
                    CalculateRatingNag();
                    IxsaZoAPI.Member member = memberSession.Member;

                    if (member == null)
                    {
                        AppCenter.SetUserId(null);
                        break;
                    }

                    CustomProperties properties =
                        new CustomProperties()
                            .Set("memberId", member.Id.ToString())
                            .Set("email", member.Email)
                            .Set("premium",
                                member.PremiumIsActive().ToString());

                    AppCenter.SetCustomProperties(properties);

                    var memberId = member.Id.ToString();
                    AppCenter.SetUserId(memberId);
                    AnalyticsApi.SetUserId(memberId);
                    break;

                case nameof(IxsaZoApplication.ApplicationActive):
                    UpdateDormantState();
                    break;
                // Keeps ShouldShowGenericNotification true exactly while a non-empty generic
                // notification text exists.
                case nameof(IxsaZoApplication.GenericNotification):
                    ShouldShowGenericNotification = !string.IsNullOrEmpty(App.GenericNotification);
                    break;
            }
        }

        private void AppOnNetworkUpdateRequest(object sender, EventArgs e)
        {
            UpdateNetworkType();
        }

        /// <summary>
        /// State changes can end dormancy; track changes update the app index entry.
        /// </summary>
        private void AudioPlayerOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(BaseAudioPlayer.State):
                    UpdateDormantState();
                    break;

                case nameof(AudioPlayer.Track):
                    TryToIndexCurrentTrack();

                    break;
            }
        }

        private void AdManagerOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            UpdateDormantState();
        }

        private void AudioPlayerOnDisablingPlaybackForDisabledCellular(object sender, EventArgs args)
        {
            Toast.MakeText(this, Resource.String.disabling_playback_for_cell_toast, ToastLength.Long)
                 .Show();
        }

        private void TryToIndexCurrentTrack()
        {
            if (CurrentMainActivity == null ||
                AudioPlayer?.Track == null)
            {
                return;
            }

            //android-app://<package_name>/<scheme>/<host_path>/<optional_path>
            string trackUri = "/tracks/" + AudioPlayer.Track.Id;
            // Without a current channel the URI ends at the track id.
            if (AudioPlayer.CurrentChannel != null)
            {
                trackUri += "/" + AudioPlayer.CurrentChannel.Key;
            }

            string uriString = AndroidIndexBaseUri + AppPackageName + "/http/" + Config.Instance.AppWebBaseUri;
            uriString += trackUri;
            CurrentMainActivity.LatestAppUri = Uri.Parse(uriString);
            CurrentMainActivity.StartIndex($"{AudioPlayer.Track.DisplayArtist} - {AudioPlayer.Track.DisplayTitle}");
        }

        /// <summary>
        /// Only changes to UpcomingSubscribedEvents matter, and work is enqueued only when at least
        /// one upcoming event exists; an empty list schedules nothing.
        /// </summary>
        private void EventReminderOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            EventReminder eventReminder = App.EventReminder;
            switch (e.PropertyName)
            {
                case nameof(EventReminder.UpcomingSubscribedEvents):
                    if (eventReminder.UpcomingSubscribedEvents.Count > 0)
                    {
                        logger.Debug("Starting ReminderService to update event reminders");
                        ReminderService.EnqueueWork(this, null, -1);
                    }
                    break;
            }
        }

        /// <summary>
        /// Called first in OnCreate so the image pipeline exists before any view loads images;
        /// downsampling and progressive JPEG decoding are enabled.
        /// </summary>
        private void InitFresco()
        {
            var imagePipelineConfig = ImagePipelineConfig.NewBuilder(this)
              .SetProgressiveJpegConfig(new SimpleProgressiveJpegConfig())
              .SetDownsampleEnabled(true)
              .Build();

            Fresco.Initialize(this, imagePipelineConfig);
        }

        /// <summary>
        /// Installs CR.Config as the global configuration; every Config.Instance read in OnCreate
        /// depends on this having run.
        /// </summary>
        private void Configure()
        {
            Config.Instance = new CR.Config();
        }
    }
}
