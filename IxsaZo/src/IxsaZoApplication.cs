/*
 * Holds the app-wide state as a lazily created single instance. The constructor wires the managers
 * and one ApiBasedProperty per kind of service data. Start loads the settings, restores the stored
 * member session, starts the periodic refreshes, and only then completes the ready task. Each
 * refresh function sets its properties and returns the delay before its next run. Three task
 * sources let other code wait, in order, for the settings, the session check and readiness. A new
 * member session is stored and starts LoadMemberDataAsync, which loads favourites, data
 * preferences and plans.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using IxsaZo.Ads;
using IxsaZo.Annotations;
using IxsaZo.Api;
using IxsaZo.Logging;
using IxsaZo.Playback;
using IxsaZo.Reporting;
using IxsaZo.Support;
using static IxsaZo.Api.IxsaZoAPI;

namespace IxsaZo
{
    /// <summary>
    /// The app-wide state and the owner of the core's managers: the member session, the API client,
    /// the player, the ads, the channels and everything else loaded from the service, the server
    /// clock and the network. It loads the settings, restores the session, then keeps the data fresh.
    /// </summary>
    public class IxsaZoApplication : INotifyPropertyChanged
    {
        public const string SettingsApplicationName = "IxsaZo";
        /// <summary>
        /// Passed to GetAdRulesets to select the rulesets fetched.
        /// </summary>
        private const string AdRulesetDeviceType = "android";

        /// <summary>
        /// Keys in the application settings; the session is kept as JSON text, the other values as
        /// they are.
        /// </summary>
        private const string MemberSessionKey = "MemberSession";
        private const string DeviceUidKey = "DeviceUid";
        private const string OpenPlayerOnTuneInKey = "OpenPlayerOnTuneIn";
        private const string ShouldShowOpenPlayerAlertKey = "ShouldShowOpenPlayerAlert";
        private const string KeepScreenOnKey = "KeepScreenOn";
        private const string DisplayNowPlayingInfoKey = "DisplayNowPlayingInfo";
        private const string HasSeenTipAboutShowRemindersKey = "HasSeenTipAboutShowReminders";

        /// <summary>
        /// Guards the creation in Instance.
        /// </summary>
        private static readonly object InstanceLock = new object();
        private static IxsaZoApplication instance;

        private readonly Logger logger = LogManager.GetLogger(nameof(IxsaZoApplication));
        /// <summary>
        /// RunContinuationsAsynchronously keeps awaiting code from running inline inside
        /// TrySetResult, so Start carries on before the waiters resume.
        /// </summary>
        private readonly TaskCompletionSource<bool> settingsLoaded = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        private readonly TaskCompletionSource<bool> ready = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        private readonly TaskCompletionSource<bool> sessionChecked = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        /// <summary>
        /// Each is created idle; Start decides when it begins updating, and the TimeSpan its
        /// function returns sets the wait before the next run.
        /// </summary>
        private readonly ApiBasedProperty serverTimeProperty;
        private readonly ApiBasedProperty batchDataProperty;
        private readonly ApiBasedProperty adRulesetsProperty;
        private readonly ApiBasedProperty networkSettingsProperty;
        private readonly ApiBasedProperty qualitiesProperty;
        private readonly ApiBasedProperty memberSessionProperty;
        /// <summary>
        /// A count of one lets a single favourites upload run at a time, and lets FavoritesUploaded
        /// wait for it.
        /// </summary>
        private readonly SemaphoreSlim favoritesUpload = new SemaphoreSlim(1);

        private IxsaZoAPI.MemberSession memberSession;
        /// <summary>
        /// Server clock minus device clock at the last ping; zero until the first ping, so
        /// ServerTime starts as the device time.
        /// </summary>
        private TimeSpan serverTimeOffset = TimeSpan.Zero;
        /// <summary>
        /// Taken as WiFi until the platform reports otherwise.
        /// </summary>
        private NetworkType activeNetworkType = NetworkType.WiFi;
        private bool applicationActive;
        private List<Channel> favoriteChannels;
        private List<AdBlock> adBlocks;
        private List<Event> upcomingEvents;
        private List<Product> inAppProducts;
        private string genericNotification;
        private bool updateRequired;
        private bool mobileTrialEligible;
        private bool openPlayerOnTuneIn = true;
        private bool keepScreenOn;
        private bool displayNowPlayingInfo = true;
        private string deviceUid;
        private bool settingsAvailable;
        /// <summary>
        /// The member-data load started by the latest session change, so that Start can await it
        /// instead of starting another.
        /// </summary>
        private Task memberDataLoading = Task.CompletedTask;

        public enum NetworkType
        {
            WiFi,
            Cellular,
            Unavailable
        }

        /// <summary>
        /// What the User-Agent says of the app and the system it runs on.
        /// </summary>
        public class ApplicationInfo
        {
            public string AppIdentifier => Config.Instance?.PackageId;

            public string NormalizedVersion
            {
                get
                {
                    var version = typeof(IxsaZoApplication).Assembly.GetName().Version;
                    return version.Major + "." + version.Minor;
                }
            }

            public string OsName => "Android";

            public string SystemVersion => Environment.OSVersion.Version.ToString();
        }

        public static ApplicationInfo AppInfo { get; } = new ApplicationInfo();

        /// <summary>
        /// Created on first use; Config.Instance must be set by then.
        /// </summary>
        public static IxsaZoApplication Instance
        {
            get
            {
                // The lock makes concurrent first calls create and start a single instance.
                lock (InstanceLock)
                {
                    if (instance == null)
                    {
                        instance = new IxsaZoApplication();
                        // Start runs synchronously only up to its first await, so Instance returns
                        // while the settings are still loading; callers wait with WaitForSettings
                        // or WaitForReady.
                        instance.Start();
                    }
                    return instance;
                }
            }
        }

        private IxsaZoApplication()
        {
            Api = IxsaZoAPI.Instance;
            NetworkSettings = NetworkSettings.Instance;

            serverTimeProperty = new ApiBasedProperty(nameof(ServerTime), RefreshServerTimeAsync);
            batchDataProperty = new ApiBasedProperty(nameof(AllChannels), RefreshBatchDataAsync);
            adRulesetsProperty = new ApiBasedProperty(nameof(AdBlocks), RefreshAdBlocksAsync);
            // Network settings and qualities refresh hourly, and the member session every 30
            // minutes.
            networkSettingsProperty = new ApiBasedProperty(nameof(NetworkSettings), async token =>
            {
                await NetworkSettings.Load(Api, token);
                return TimeSpan.FromHours(1);
            });
            qualitiesProperty = new ApiBasedProperty(nameof(QualitySettingsManager), async token =>
            {
                QualitySettingsManager.UpdateEveryAvailableQualityFromApiBasedProperty(await Api.GetEveryAvailableQualityFromServer(token));
                return TimeSpan.FromHours(1);
            });
            memberSessionProperty = new ApiBasedProperty(nameof(MemberSession), async token =>
            {
                await RefreshMemberSessionAsync(token);
                return TimeSpan.FromMinutes(30);
            });

            // These constructors run before the static field is assigned, and the lock is
            // re-entrant on one thread, so a read of Instance from inside them would create a
            // second object. EventReminder subscribes here and waits for the settings.
            ScheduledEventMonitor = new ScheduledEventMonitor(this);
            QualitySettingsManager = new QualitySettingsManager(this);
            ListenHistoryManager = new ListenHistoryManager(this);
            TrackVoteManager = new TrackVoteManager(this);
            EventReminder = new EventReminder(this);
            FollowedPlaylistsModel = new FollowedItemsModel<Playlist>(this);
            FollowedShowsModel = new FollowedItemsModel<Show>(this);
            AudioPlayer = new AudioPlayer(this);
            AdManager = new AdManager(this);
            // Built after AudioPlayer, which it is handed.
            SleepTimerManager = new SleepTimerManager(new SleepTimerManager.PlayerSleepProvider(AudioPlayer));
            PlaybackPerformanceReporter.Initialize(this, AppInfo.NormalizedVersion);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised when the app needs the platform to report the active network again.
        /// </summary>
        public event EventHandler NetworkUpdateRequest;

        public IxsaZoAPI Api { get; }
        public AudioPlayer AudioPlayer { get; }
        public AdManager AdManager { get; }
        public NetworkSettings NetworkSettings { get; }
        public ScheduledEventMonitor ScheduledEventMonitor { get; }
        public QualitySettingsManager QualitySettingsManager { get; }
        public ListenHistoryManager ListenHistoryManager { get; }
        public SleepTimerManager SleepTimerManager { get; }
        public TrackVoteManager TrackVoteManager { get; }
        public EventReminder EventReminder { get; }
        public FollowedItemsModel<Playlist> FollowedPlaylistsModel { get; }
        public FollowedItemsModel<Show> FollowedShowsModel { get; }

        public bool SettingsHaveLoaded { get; private set; }

        /// <summary>
        /// Completes even when loading the settings failed, so waiters never hang.
        /// </summary>
        public Task WaitForSettings() => settingsLoaded.Task;

        /// <summary>
        /// Completes once the restored member session is checked with the service (and dropped if it ended).
        /// </summary>
        public Task WaitForSessionCheck() => sessionChecked.Task;

        /// <summary>
        /// Completes once the settings, the member session, the channels and the plan are loaded.
        /// </summary>
        public Task WaitForReady() => ready.Task;

        /// <summary>
        /// Kept in the settings, so that the listener stays signed in.
        /// </summary>
        public IxsaZoAPI.MemberSession MemberSession
        {
            get => memberSession;
            set
            {
                // Setting the same session again stores nothing, raises nothing and starts no
                // load.
                if (memberSession == value) return;
                memberSession = value;
                // Stored first, then the notice, then the member data is loaded for the new
                // session.
                StoreMemberSession();
                OnPropertyChanged();
                OnMemberSessionChanged();
            }
        }

        public DataPreferences DataPreferences { get; private set; }

        public Uri WebsiteUri => Config.Instance.WebsiteUri;

        /// <summary>
        /// Now, by the server's clock.
        /// </summary>
        public DateTimeOffset ServerTime => DateTimeOffset.UtcNow + serverTimeOffset;

        public NetworkType ActiveNetworkType
        {
            get => activeNetworkType;
            set
            {
                if (activeNetworkType == value) return;
                // IsOffline is noticed only when crossing to or from Unavailable; a move from WiFi
                // to Cellular changes only ActiveNetworkType.
                var wasOffline = IsOffline;
                activeNetworkType = value;
                OnPropertyChanged();
                if (wasOffline != IsOffline)
                {
                    OnPropertyChanged(nameof(IsOffline));
                }
            }
        }

        public bool IsOffline => ActiveNetworkType == NetworkType.Unavailable;

        /// <summary>
        /// While the app is in the background the platform may not report network changes, so the
        /// platform is asked for the active network.
        /// </summary>
        public void RequestNetworkUpdateIfInactive()
        {
            if (!ApplicationActive)
            {
                NetworkUpdateRequest?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The app is in the foreground.
        /// </summary>
        public bool ApplicationActive
        {
            get => applicationActive;
            private set
            {
                if (applicationActive == value) return;
                applicationActive = value;
                OnPropertyChanged();
            }
        }

        public void ApplicationResumed()
        {
            ApplicationActive = true;
            // Always asks for the network again and resyncs the clock on resume, since either may
            // have changed while suspended.
            NetworkUpdateRequest?.Invoke(this, EventArgs.Empty);
            RefreshServerTime();
        }

        public void ApplicationSuspended()
        {
            ApplicationActive = false;
        }

        public List<Channel> AllChannels { get; private set; }

        public List<ChannelFilter> ChannelFilters { get; private set; }

        public List<StreamSet> StreamSets { get; private set; }

        public List<Channel> FavoriteChannels
        {
            get => favoriteChannels;
            set
            {
                favoriteChannels = value;
                OnPropertyChanged();
            }
        }

        public List<AdBlock> AdBlocks
        {
            get => adBlocks;
            private set
            {
                adBlocks = value;
                OnPropertyChanged();
            }
        }

        public List<Event> UpcomingEvents
        {
            get => upcomingEvents;
            private set
            {
                upcomingEvents = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Whether the network airs live shows, so that event lookups are worth doing.
        /// </summary>
        public bool NetworkHasShows => UpcomingEvents?.Count > 0;

        /// <summary>
        /// The plan on sale in the app, its products, and the products of every mobile plan (so
        /// that an earlier purchase is still recognised).
        /// </summary>
        public Plan InAppPlan { get; private set; }

        public List<Product> InAppProducts
        {
            get => inAppProducts;
            private set
            {
                inAppProducts = value;
                OnPropertyChanged();
            }
        }

        public List<Product> ExistingInAppProducts { get; private set; }

        public bool MobileTrialEligible
        {
            get => mobileTrialEligible;
            private set
            {
                if (mobileTrialEligible == value) return;
                mobileTrialEligible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A notice from the service to show to every listener; null when there is none.
        /// </summary>
        public string GenericNotification
        {
            get => genericNotification;
            private set
            {
                if (genericNotification == value) return;
                genericNotification = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The service no longer supports this version of the app.
        /// </summary>
        public bool UpdateRequired
        {
            get => updateRequired;
            private set
            {
                if (updateRequired == value) return;
                updateRequired = value;
                OnPropertyChanged();
            }
        }

        public bool OpenPlayerOnTuneIn
        {
            get => openPlayerOnTuneIn;
            set
            {
                if (openPlayerOnTuneIn == value) return;
                openPlayerOnTuneIn = value;
                StoreSetting(OpenPlayerOnTuneInKey, value);
                OnPropertyChanged();
            }
        }

        public bool KeepScreenOn
        {
            get => keepScreenOn;
            set
            {
                if (keepScreenOn == value) return;
                keepScreenOn = value;
                StoreSetting(KeepScreenOnKey, value);
                OnPropertyChanged();
            }
        }

        public bool DisplayNowPlayingInfo
        {
            get => displayNowPlayingInfo;
            set
            {
                if (displayNowPlayingInfo == value) return;
                displayNowPlayingInfo = value;
                StoreSetting(DisplayNowPlayingInfoKey, value);
                OnPropertyChanged();
            }
        }

        public bool ShouldShowOpenPlayerAlert
        {
            get => ReadSetting(ShouldShowOpenPlayerAlertKey, true);
            set => StoreSetting(ShouldShowOpenPlayerAlertKey, value);
        }

        public bool HasSeenTipAboutShowReminders
        {
            get => ReadSetting(HasSeenTipAboutShowRemindersKey, false);
            set => StoreSetting(HasSeenTipAboutShowRemindersKey, value);
        }

        [CanBeNull]
        public Channel GetChannel(long channelId) => AllChannels?.Find(channel => channel.Id == channelId);

        [CanBeNull]
        public Channel GetChannel(string channelKey) => AllChannels?.Find(channel => channel.Key == channelKey);

        public bool ChannelIsFavorite(Channel channel) => channel != null && (FavoriteChannels?.Any(favorite => favorite.Id == channel.Id) ?? false);

        /// <summary>
        /// Adds the channel to the favourites, or takes it out, and uploads the new list.
        /// </summary>
        public void ToggleFavorite(Channel channel)
        {
            // A copy, so a list handed out earlier is left as it was and the setter raises its
            // notice with a new list.
            var favorites = new List<Channel>(FavoriteChannels ?? new List<Channel>());
            // RemoveAll returns 0 when the channel was not a favourite, so it is added at the end;
            // otherwise every entry with its id is removed.
            if (favorites.RemoveAll(favorite => favorite.Id == channel.Id) == 0)
            {
                favorites.Add(channel);
            }
            FavoriteChannels = favorites;
            UploadFavorites();
        }

        /// <summary>
        /// Sends the favourites, in their order, to the member's account; one upload at a time, each
        /// with the list as it is when its turn comes, so that the account ends on the last list.
        /// </summary>
        public async void UploadFavorites()
        {
            // Without a member, nothing is uploaded and the counter stays as it is.
            var member = MemberSession?.Member;
            if (member == null) return;

            // Counted before waiting, so callers can tell an upload is queued.
            FavoritesUploadsBegun++;
            await favoritesUpload.WaitAsync();
            // Read only once the semaphore is held, so each queued upload sends the list as it is
            // at that moment; the position is the index, so [A, B] sends A at 0 and B at 1.
            var favorites = (FavoriteChannels ?? new List<Channel>())
                .Select((channel, index) => new Favorite { ChannelId = channel.Id, Position = index })
                .ToList();
            try
            {
                // Sent with no cancellation, so leaving a page does not stop the upload.
                await DefaultRetryPolicy.ExecuteAsync(() => Api.SetFavorites(member.Id, member.ApiKey, favorites, CancellationToken.None));
            }
            catch (Exception e)
            {
                logger.ErrorException("Couldn't upload the favourite channels.", e);
            }
            finally
            {
                // Released in finally, so a failed upload does not block later ones.
                favoritesUpload.Release();
            }
        }

        /// <summary>
        /// How many uploads of the favourites have begun.
        /// </summary>
        public int FavoritesUploadsBegun { get; private set; }

        /// <summary>
        /// Completes once the uploads of the favourites begun so far have ended.
        /// </summary>
        public async Task FavoritesUploaded(CancellationToken token)
        {
            // Taking the semaphore shows that no upload holds it at that moment; it is given back
            // at once so the next upload can run.
            await favoritesUpload.WaitAsync(token);
            favoritesUpload.Release();
        }

        /// <summary>
        /// The uri with a single sign-on token of the member's session, so that the website opens
        /// signed in; the uri as it is when there is no session or no token.
        /// </summary>
        public async Task<Uri> AddSSOTokenToUri(Uri uri, CancellationToken token, bool retry)
        {
            // Without a session, no request is made.
            if (MemberSession == null) return uri;

            try
            {
                // The retry flag picks the interactive retry policy; otherwise there is a single
                // attempt.
                var ssoToken = retry
                    ? await InteractiveRetryPolicy.ExecuteAsync(() => Api.GetSSOToken(MemberSession, token))
                    : await Api.GetSSOToken(MemberSession, token);
                if (string.IsNullOrEmpty(ssoToken)) return uri;

                // The token goes in the sso_token query parameter.
                return uri.AddParam("sso_token", ssoToken);
            }
            catch (Exception e) when (!(e is OperationCanceledException))
            {
                logger.ErrorException("Couldn't get a single sign-on token.", e);
                return uri;
            }
        }

        public void RefreshMemberSession()
        {
            memberSessionProperty.Refresh();
        }

        /// <summary>
        /// Reloads the member session from the service. A session that the service no longer knows
        /// signs the listener out.
        /// </summary>
        public async Task RefreshMemberSessionAsync(CancellationToken token)
        {
            var current = MemberSession;
            // A session without a key cannot be reloaded, so it is kept as it is.
            if (current?.Key == null) return;

            try
            {
                var refreshed = await Api.GetMemberSession(current.Key, token);
                // If the listener signed in or out during the request, the newer session is not
                // overwritten by this response.
                if (MemberSession == current)
                {
                    MemberSession = refreshed;
                }
            }
            catch (HttpRequestExceptionWithResponse e) when (
                e.HttpExceptionStatusCode == HttpStatusCode.Unauthorized ||
                e.HttpExceptionStatusCode == HttpStatusCode.Forbidden ||
                e.HttpExceptionStatusCode == HttpStatusCode.NotFound)
            {
                logger.Warn("The member session is no longer valid, signing out.");
                if (MemberSession == current)
                {
                    MemberSession = null;
                }
            }
        }

        /// <summary>
        /// Signs in with the session key of an earlier version of the app; false when the service
        /// doesn't know the key.
        /// </summary>
        public async Task<bool> RecoverLegacyMemberSession(string sessionKey, CancellationToken token)
        {
            try
            {
                // A null answer leaves the listener signed out and gives false.
                MemberSession = await DefaultRetryPolicy.ExecuteAsync(() => Api.GetMemberSession(sessionKey, token));
                return MemberSession != null;
            }
            catch (Exception e) when (!(e is OperationCanceledException))
            {
                logger.ErrorException("Couldn't recover the legacy member session.", e);
                return false;
            }
        }

        /// <summary>
        /// The service refused a request of the member: the session or its premium status may have
        /// changed.
        /// </summary>
        public void HandleApiRequestForbidden()
        {
            logger.Warn("An API request was forbidden, refreshing the member session.");
            RefreshMemberSession();
        }

        public void RefreshServerTime()
        {
            serverTimeProperty.Refresh();
        }

        /// <summary>
        /// Reloads the whole batch once, channels included, not only the events.
        /// </summary>
        public Task RefreshUpcomingEventsAsync(CancellationToken token) => batchDataProperty.RefreshOnce(token);

        public async Task RefreshDataPreferencesAsync(CancellationToken token)
        {
            // Without a session, the preferences are cleared with no request, and the notice is
            // raised either way.
            DataPreferences = MemberSession == null ? null : await Api.GetDataPreferences(token);
            OnPropertyChanged(nameof(DataPreferences));
        }

        private async void Start()
        {
            try
            {
                var settings = SettingsStorage.ApplicationSettings;
                // If this throws, settingsAvailable stays false, every read then gives its default
                // and every write is skipped.
                await settings.Initialize(SettingsApplicationName);
                settingsAvailable = true;

                // Set on the field, bypassing the setter, so the session is not stored again and
                // no member-data load starts here.
                memberSession = ReadSetting<string>(MemberSessionKey, null).FromJson<IxsaZoAPI.MemberSession>();
                deviceUid = ReadSetting<string>(DeviceUidKey, null);
                if (deviceUid == null)
                {
                    // The "N" format gives 32 hex digits without hyphens; the id is made once and
                    // then kept in the settings.
                    deviceUid = Guid.NewGuid().ToString("N");
                    StoreSetting(DeviceUidKey, deviceUid);
                }
                openPlayerOnTuneIn = ReadSetting(OpenPlayerOnTuneInKey, openPlayerOnTuneIn);
                keepScreenOn = ReadSetting(KeepScreenOnKey, keepScreenOn);
                displayNowPlayingInfo = ReadSetting(DisplayNowPlayingInfoKey, displayNowPlayingInfo);
            }
            catch (Exception e)
            {
                logger.ErrorException("Couldn't load the settings.", e);
            }

            // Set even after a failure, so Save calls elsewhere and the waiters go ahead.
            SettingsHaveLoaded = true;
            settingsLoaded.TrySetResult(true);
            if (memberSession != null)
            {
                logger.Info("Restored the session of member {0}", memberSession.Member?.Id);
                // Raised only now, so listeners subscribed during construction see the restored
                // session.
                OnPropertyChanged(nameof(MemberSession));
            }

            serverTimeProperty.StartUpdating();
            networkSettingsProperty.StartUpdating();
            adRulesetsProperty.StartUpdating();
            qualitiesProperty.StartUpdating();
            batchDataProperty.StartUpdating();

            // Kept to tell, after the refresh, whether the session was replaced.
            var restored = MemberSession;
            try
            {
                // Fetched once here, so that the loop started below waits its period before the next.
                await memberSessionProperty.RefreshOnce(CancellationToken.None);
            }
            catch (Exception e)
            {
                logger.ErrorException("Couldn't refresh the member session.", e);
            }
            sessionChecked.TrySetResult(true);
            memberSessionProperty.StartUpdating();
            // A session the refresh replaced has its data loading already.
            await (MemberSession == restored ? LoadMemberDataAsync() : memberDataLoading);

            // Readiness also needs the channel batch, which may not have arrived yet.
            await WaitUntilReady(batchDataProperty);
            logger.Info("Ready: {0} channels, member {1}", AllChannels?.Count ?? 0, MemberSession?.Member?.Id.ToString() ?? "none");
            ready.TrySetResult(true);
        }

        private static Task WaitUntilReady(ApiBasedProperty property)
        {
            // The handler is attached before Ready is checked, so a change in between is not
            // missed; it is never detached.
            var loaded = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            property.PropertyChanged += (sender, args) =>
            {
                if (property.Ready) loaded.TrySetResult(true);
            };
            return property.Ready ? Task.CompletedTask : loaded.Task;
        }

        private async Task<TimeSpan> RefreshServerTimeAsync(CancellationToken token)
        {
            var ping = await Api.Ping(token);
            // Network delay is not taken into account, so the offset includes the time the
            // response took to arrive.
            serverTimeOffset = ping.Time - DateTimeOffset.UtcNow;
            return TimeSpan.FromHours(1);
        }

        private async Task<TimeSpan> RefreshBatchDataAsync(CancellationToken token)
        {
            // Distinct sends a key found in both lists once; the keys are joined with commas, so
            // "a" and "b" give "a,b".
            var streamSetKeys = Config.Instance.FreeStreamSets.Concat(Config.Instance.PremiumStreamSets).Distinct();
            var batch = await Api.GetBatchUpdate(string.Join(",", streamSetKeys), token);

            AllChannels = batch.Channels ?? new List<Channel>();
            ChannelFilters = batch.ChannelFilters ?? new List<ChannelFilter>();
            // A filter's channels are replaced by the matching objects in AllChannels, so one
            // channel is a single object everywhere; channels not found there are kept as sent.
            ChannelFilters.ForEach(filter => filter.Channels = filter.Channels?.Select(channel => GetChannel(channel.Id) ?? channel).ToList());
            StreamSets = batch.StreamSets ?? new List<StreamSet>();
            GenericNotification = batch.GenericNotification;
            UpdateRequired = batch.UpdateRequired;
            logger.Info("Loaded {0} channels and {1} channel filters", AllChannels.Count, ChannelFilters.Count);
            // These two have plain setters, so their notices are raised here once both are set.
            OnPropertyChanged(nameof(AllChannels));
            OnPropertyChanged(nameof(ChannelFilters));
            UpcomingEvents = batch.Events ?? new List<Event>();
            if (FavoriteChannels != null)
            {
                // Favourites are swapped for the freshly loaded channel objects, keeping any
                // channel not found.
                FavoriteChannels = FavoriteChannels.Select(favorite => GetChannel(favorite.Id) ?? favorite).ToList();
            }
            return TimeSpan.FromMinutes(15);
        }

        private async Task<TimeSpan> RefreshAdBlocksAsync(CancellationToken token)
        {
            var rulesets = await Api.GetAdRulesets(AdRulesetDeviceType, token);
            // Rulesets without ad blocks are skipped, and a null response gives an empty list.
            AdBlocks = rulesets?.Where(ruleset => ruleset.AdBlocks != null).SelectMany(ruleset => ruleset.AdBlocks).ToList()
                       ?? new List<AdBlock>();
            return TimeSpan.FromHours(1);
        }

        private void OnMemberSessionChanged()
        {
            // Before the settings load, Start loads the member data itself.
            if (!SettingsHaveLoaded) return;
            memberDataLoading = LoadMemberDataAsync();
        }

        /// <summary>
        /// What belongs to the member: favourites, consents, and the plan on sale to them.
        /// </summary>
        private async Task LoadMemberDataAsync()
        {
            var session = MemberSession;
            var member = session?.Member;
            try
            {
                // Favourites are matched against the channel list, so that list must be loaded
                // first.
                await WaitUntilReady(batchDataProperty);
                var favorites = member == null
                    ? new List<Favorite>()
                    : await DefaultRetryPolicy.ExecuteAsync(() => Api.GetFavorites(member.Id, member.ApiKey, CancellationToken.None));
                // Ordered by their stored position; favourites whose channel is not in AllChannels
                // are dropped.
                FavoriteChannels = favorites
                    .OrderBy(favorite => favorite.Position)
                    .Select(favorite => GetChannel(favorite.ChannelId))
                    .Where(channel => channel != null)
                    .ToList();

                await RefreshDataPreferencesAsync(CancellationToken.None);

                Plan plan = null;
                List<Plan> allPlans = null;
                if (session != null)
                {
                    var productTypeKey = Config.Instance.ProductTypeKey;
                    plan = await DefaultRetryPolicy.ExecuteAsync(() => Api.GetActiveMobilePlanInfo(productTypeKey, session.Key, deviceUid, CancellationToken.None));
                    allPlans = await DefaultRetryPolicy.ExecuteAsync(() => Api.GetAllMobilePlans(productTypeKey, session.Key, deviceUid, CancellationToken.None));
                }
                InAppPlan = plan;
                // True only with a plan that allows a trial and a known member without active
                // premium; with no member the comparison with false fails, giving false.
                MobileTrialEligible = plan?.AllowTrial == true && member?.PremiumIsActive() == false;
                InAppProducts = plan?.Products ?? new List<Product>();
                // The products of every plan, so that a purchase made under another plan is still
                // recognised.
                ExistingInAppProducts = allPlans?.Where(p => p.Products != null).SelectMany(p => p.Products).ToList() ?? new List<Product>();
                OnPropertyChanged(nameof(ExistingInAppProducts));
            }
            catch (Exception e)
            {
                // Values set before the failure, such as the favourites, are kept.
                logger.ErrorException("Couldn't load the member's data.", e);
            }
        }

        private void StoreMemberSession()
        {
            // Before the settings are initialised, the session is not stored.
            if (!settingsAvailable) return;
            if (memberSession == null)
            {
                // Signing out removes the key rather than storing an empty value.
                SettingsStorage.ApplicationSettings.Remove(MemberSessionKey);
            }
            else
            {
                StoreSetting(MemberSessionKey, memberSession.ToJson());
            }
        }

        /// <summary>
        /// A missing key, or settings that failed to initialise, gives the default.
        /// </summary>
        private T ReadSetting<T>(string key, T defaultValue) =>
            settingsAvailable && SettingsStorage.ApplicationSettings.TryGetValue(key, out T value) ? value : defaultValue;

        /// <summary>
        /// Async void: callers do not wait for the write to finish.
        /// </summary>
        private async void StoreSetting<T>(string key, T value)
        {
            if (!settingsAvailable) return;
            SettingsStorage.ApplicationSettings[key] = value;
            await SettingsStorage.ApplicationSettings.Save();
        }

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
