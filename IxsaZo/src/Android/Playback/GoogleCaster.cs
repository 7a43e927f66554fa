/*
 * Connects the Android app to a Google Cast receiver and exposes the connection as a track player.
 * GoogleCaster follows MediaRouter routes, and a selected route runs ConnectToCastDevice. The
 * GoogleApiClient callbacks then reach CastConnectionListener, which triggers
 * JoinReceiverApplication to launch the receiver app or re-join a saved session. A successful
 * status request on the new CastChannel sets ReadyToCast and saves the route and session in
 * application settings. Only then may GetTrackPlayer be called; its TrackPlayer sends JSON
 * GoogleCastMessages over the shared CastChannel and turns receiver messages into AudioPlayer
 * state. Teardown undoes these steps and decides whether the saved session is kept for an
 * automatic reconnect on the next OnStart or when a device reappears.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Gms.Cast;
using Android.Gms.Cast.Framework;
using Android.Gms.Common;
using Android.Gms.Common.Apis;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Support.V7.Media;
using Android.Views;
using Android.Widget;
using IxsaZo.Android.Support;
using IxsaZo.Annotations;
using IxsaZo.Api;
using IxsaZo.Logging;
using IxsaZo.Playback;
using IxsaZo.Support;
using Java.IO;
using Java.Lang;
using Com.Facebook.Imagepipeline.Common;

namespace IxsaZo.Android.Playback
{
    /// <summary>
    /// Acts as MediaRouter callback and Cast state listener at once, so route events and device
    /// availability both land here. Changes to ReadyToCast, CastAvailable and Volume are raised
    /// through INotifyPropertyChanged for subscribers such as the controller dialog.
    /// </summary>
    public class GoogleCaster : MediaRouter.Callback, IGoogleCaster, ITrackPlayerProvider, INotifyPropertyChanged, ICastStateListener
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Upper bound on RequestStatus retries. Counting the initial request made by
        /// CastChannel.Connect, this allows 11 status requests in total before
        /// CastChannelOnResultReceived gives up.
        /// </summary>
        private const int MaxRequestStatusAttempts = 10;
        private readonly Logger logger = LogManager.GetLogger(nameof(GoogleCaster));

        private readonly Context context;

        private readonly MediaRouter mediaRouter;
        private readonly MediaRouteSelector mediaRouteSelector;

        private CastContext castContext;

        public MediaRouter MediaRouter
        {
            get { return mediaRouter; }
        }

        private bool readyToCast;

        /// <summary>
        /// Becomes true only when a RequestStatus reply succeeds, and false at the start of
        /// Teardown. GetTrackPlayer refuses to build a player while it is false.
        /// </summary>
        public bool ReadyToCast
        {
            get { return readyToCast; }
            set
            {
                if (value == readyToCast)
                {
                    return;
                }

                readyToCast = value;
                OnPropertyChanged();
            }
        }

        private bool castAvailable;

        public bool CastAvailable
        {
            get
            {
                return castAvailable;
            }
            // Notifies only on real transitions. A false-to-true change while needsReconnect is
            // set starts AttemptRestoreConnection, which is how a saved session resumes once its
            // device is seen again.
            set
            {
                if (value == castAvailable)
                {
                    return;
                }

                castAvailable = value;
                OnPropertyChanged();

                if (castAvailable && needsReconnect)
                {
                    logger.Info("Cast device has become available, and we need a reconnect, automatically trying to restore the connection.");
                    AttemptRestoreConnection();
                }
            }
        }

        /// <summary>
        /// Created per connection in ConnectToCastDevice and nulled by Teardown; its Disconnected
        /// event triggers Teardown.
        /// </summary>
        private CastListener castListener;
        /// <summary>
        /// Reused across connections. It reports GoogleApiClient connect, suspend and fail events,
        /// and its ConnectionFailed flag decides in Teardown whether the saved session survives.
        /// </summary>
        private CastConnectionListener castConnectionListener;

        /// <summary>
        /// Device read from the selected route's extras; it is handed to the TrackPlayer, which
        /// uses it for DeviceName.
        /// </summary>
        private CastDevice castDevice;
        /// <summary>
        /// Message channel to the receiver, created once the receiver app has started. It is shared
        /// with the TrackPlayer, which is re-pointed when the channel is rebuilt after a
        /// suspension.
        /// </summary>
        private CastChannel castChannel;

        private MediaRouteActionProvider actionProvider;

        public MediaRouteActionProvider ActionProvider
        {
            get { return actionProvider; }
            // Wires the new provider to this class's route selector and dialog factory. The
            // assignment is ignored when the constructor could not set up Cast, since there is
            // then no selector to give it.
            set
            {
                if (actionProvider == value)
                {
                    return;
                }

                if (mediaRouteSelector == null)
                {
                    logger.Warn("ActionProvider_set: don't have a mediaRouter, aborting");
                    return;
                }

                actionProvider = value;
                actionProvider.RouteSelector = mediaRouteSelector;
                actionProvider.DialogFactory = new MediaRouteDialogFactory(this);
            }
        }

        /// <summary>
        /// Built on the first connect and reused with Reconnect afterwards, until Teardown
        /// disconnects and discards it.
        /// </summary>
        private GoogleApiClient googleApiClient;
        /// <summary>
        /// Route chosen through the MediaRouter or by AttemptRestoreConnection. Its Id and extras
        /// feed the persisted connection and the CastDevice.
        /// </summary>
        private MediaRouter.RouteInfo selectedRoute;
        private TrackPlayer trackPlayer;
        /// <summary>
        /// True once the receiver app has launched or been joined; Teardown calls StopApplication
        /// only when it is set.
        /// </summary>
        private bool applicationStarted;
        /// <summary>
        /// Session id reported by the launch or join result. It is stored with the route once
        /// RequestStatus succeeds, and Teardown uses it to stop the receiver app.
        /// </summary>
        private string sessionId;
        /// <summary>
        /// True between OnStart and OnStop. Pending route searches and restores give up once it
        /// turns false.
        /// </summary>
        private bool senderAppActive;

        /// <summary>
        /// True while a saved session should be re-joined rather than a new receiver app launched.
        /// It chooses between JoinApplication and LaunchApplication when the client connects.
        /// </summary>
        private bool needsReconnect;

        /// <summary>
        /// Route and session pair, stored as JSON in application settings so that a cast session
        /// can be re-joined after the app restarts.
        /// </summary>
        [DataContract]
        private class ConnectionData
        {
            [DataMember(Name = "routeId")]
            public string RouteId { get; set; }
            [DataMember(Name = "sessionId")]
            public string SessionId { get; set; }
        }

        /// <summary>
        /// Set only when this class selects a route on the MediaRouter, so Teardown unselects only
        /// a selection it made.
        /// </summary>
        private bool mediaRouterHasSelectedRoute;
        private bool disconnectedBecauseFailure;
        /// <summary>
        /// Cached copy of the settings entry, loaded lazily through PersistedConnection.
        /// </summary>
        private ConnectionData persistedConnection;

        /// <summary>
        /// Counts consecutive failed RequestStatus replies; it is reset to zero after a success.
        /// </summary>
        int requestStatusAttempts = 0;

        /// <summary>
        /// Volume on a 0.0 to 1.0 scale. It reads 0 and ignores writes while there is no cast
        /// channel. A successful write raises PropertyChanged, which the dialog's seek bar follows.
        /// </summary>
        public double Volume
        {
            get
            {
                if (castChannel == null)
                {
                    logger.Warn("Volume get: no castChannel");
                    return 0;
                }

                return castChannel.Volume;
            }
            set
            {
                if (castChannel == null)
                {
                    logger.Warn("Volume set: no castChannel");
                    return;
                }

                castChannel.Volume = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Forwarded to the channel, which sends volume 0 or restores its last volume. No change
        /// notification is raised here.
        /// </summary>
        public bool Muted
        {
            get
            {
                if (castChannel == null)
                {
                    logger.Warn("Muted get: no castChannel");
                    return false;
                }

                return castChannel.Muted;
            }
            set
            {
                if (castChannel == null)
                {
                    logger.Warn("Muted set: no castChannel");
                    return;
                }

                castChannel.Muted = value;
            }
        }

        private ConnectionData PersistedConnection
        {
            // Reads the settings entry on first use and caches it. A missing entry leaves the
            // result null.
            get
            {
                if (persistedConnection != null)
                {
                    return persistedConnection;
                }

                string serializedConnection;
                var settings = SettingsStorage.ApplicationSettings;
                if (settings.TryGetValue("persistedGoogleCastConnection", out serializedConnection))
                {
                    persistedConnection = Serialization.FromJson<ConnectionData>(serializedConnection);
                }

                return persistedConnection;
            }
            // Writes only real changes. Null over nothing, or an equal route and session pair,
            // returns at once. Null removes an existing stored entry, and any other value is
            // serialized as JSON, cached and saved.
            set
            {
                var settings = SettingsStorage.ApplicationSettings;
                // Loads the stored value first, so the comparisons below see what is actually
                // saved even if the getter has never run.
                if (persistedConnection == null && settings.TryGetValue("persistedGoogleCastConnection", out string serializedConnection))
                {
                    persistedConnection = Serialization.FromJson<ConnectionData>(serializedConnection);
                }

                if (value == null && persistedConnection == null)
                {
                    return;
                }

                if (value != null && persistedConnection != null && value.SessionId == persistedConnection.SessionId &&
                    value.RouteId == persistedConnection.RouteId)
                {
                    return;
                }

                if (value == null && settings.Contains("persistedGoogleCastConnection"))
                {
                    settings.Remove("persistedGoogleCastConnection");
                    persistedConnection = null;
                }
                else
                {
                    settings["persistedGoogleCastConnection"] = Serialization.ToJson(value);
                    persistedConnection = value;
                }
                settings.Save();
            }
        }

        /// <summary>
        /// If no shared CastContext can be obtained, the constructor returns early and leaves
        /// mediaRouter and mediaRouteSelector null. OnStart, OnStop, WireUpMediaRouter and
        /// ActionProvider check for that and only log a warning.
        /// </summary>
        public GoogleCaster(Context context)
        {
            this.context = context;

            try
            {
                // GetSharedInstance can throw when Google Play services are missing or
                // unsupported. The exception is logged and then handled like a null context below.
                castContext = CastContext.GetSharedInstance(context);
            }
            catch (System.Exception ex)
            {
                logger.ErrorException("Something went wrong getting shared cast context. Google play services version may not be supported.", ex);
            }

            if (castContext == null)
            {
                logger.Error("castContext is null, likely don't have google play services on this device.");
                return;
            }

            // Registers for Cast state updates, which set CastAvailable through
            // OnCastStateChanged.
            castContext.AddCastStateListener(this);

            mediaRouter = MediaRouter.GetInstance(context.ApplicationContext);

            // The selector matches only routes that can run the configured receiver app id.
            mediaRouteSelector = mediaRouteSelector ??
                new MediaRouteSelector.Builder().AddControlCategory(
                    CastMediaControlIntent.CategoryForCast(Config.Instance.GoogleCastAppId)).Build();

            // Loads any session saved by a previous run.
            persistedConnection = PersistedConnection;

            // A saved session id while not yet ready means the next connection should re-join that
            // session instead of launching a new one.
            needsReconnect = persistedConnection?.SessionId != null && !ReadyToCast;
        }

        /// <summary>
        /// Call this when the UI becomes active. It registers for route events with active
        /// discovery, starts looking for the route of any saved session, and then publishes whether
        /// a matching route is available.
        /// </summary>
        public void OnStart()
        {
            if (mediaRouter == null)
            {
                logger.Warn("OnStart: mediaRouter is null, aborting");
                return;
            }

            mediaRouter.AddCallback(mediaRouteSelector, this, MediaRouter.CallbackFlagRequestDiscovery);
            senderAppActive = true;

            // Recomputed here because the session may have been restored or cleared since
            // construction.
            needsReconnect = persistedConnection?.SessionId != null && !ReadyToCast;
            if (needsReconnect)
            {
                AttemptRestoreConnection();
            }

            CastAvailable = mediaRouter != null && mediaRouter.IsRouteAvailable(mediaRouteSelector, 0);
        }

        /// <summary>
        /// Pairs with OnStart. Clearing senderAppActive makes a running FindRoute or
        /// AttemptRestoreConnection stop at its next check.
        /// </summary>
        public void OnStop()
        {
            if (mediaRouter == null)
            {
                logger.Warn("OnStop: mediaRouter is null, aborting");
                return;
            }

            mediaRouter.RemoveCallback(this);
            senderAppActive = false;
        }

        /// <summary>
        /// Points a route button at this class's selector and dialog factory, so the button opens
        /// the custom controller dialog for a connected device.
        /// </summary>
        public void WireUpMediaRouter(MediaRouteButton mediaRouteButton)
        {
            if (mediaRouteSelector == null)
            {
                logger.Warn("WireUpMediaRouter: We don't have a media router set up, aborting");
                return;
            }

            mediaRouteButton.RouteSelector = mediaRouteSelector;
            mediaRouteButton.DialogFactory = new MediaRouteDialogFactory(this);
        }

        /// <summary>
        /// Requires a completed handshake: ReadyToCast and a live channel. Each call builds a new
        /// TrackPlayer bound to the current channel and device. The field is cleared when that
        /// player is disposed, so Teardown and channel rebuilds stop touching it.
        /// </summary>
        public ITrackPlayer GetTrackPlayer(AudioPlayer audioPlayer)
        {
            if (!ReadyToCast)
            {
                throw new IllegalStateException("Attempted to get TrackPlayer when not ready to cast.");
            }

            if (castChannel == null)
            {
                throw new IllegalStateException("GetTrackPlayer: ReadyToCast true while castChannel null");
            }

            trackPlayer = new TrackPlayer(Application.Instance, audioPlayer, this, castChannel, castDevice);
            trackPlayer.Disposed += (sender, args) => trackPlayer = null;

            return trackPlayer;
        }

        /// <summary>
        /// Looks for the route id every 500 ms, up to 15 times (about 7.5 seconds), because
        /// discovery started in OnStart may not have found the device yet. Returns null on timeout,
        /// or once OnStop has run during a wait.
        /// </summary>
        private async Task<MediaRouter.RouteInfo> FindRoute(string routeId)
        {
            int waitCount = 0;

            while (waitCount < 15)
            {
                var foundRoute = mediaRouter?.Routes.FirstOrDefault(r => r.Id == routeId);
                if (foundRoute != null)
                {
                    return foundRoute;
                }

                await Task.Delay(TimeSpan.FromMilliseconds(500d));
                if (!senderAppActive)
                {
                    return null;
                }

                waitCount++;
            }

            return null;
        }

        /// <summary>
        /// Runs as async void, detached from its caller. It reads the saved route id, waits for
        /// that route to appear and selects it on the MediaRouter, which leads to OnRouteSelected
        /// and a new connection. If the route never appears, Teardown runs instead.
        /// </summary>
        private async void AttemptRestoreConnection()
        {
            logger.Info("Attempting to restore connection with Google Cast receiver app");
            var route = await FindRoute(PersistedConnection.RouteId);
            // OnStop may have run during the wait. In that case nothing is selected and the saved
            // session stays for the next OnStart.
            if (!senderAppActive)
            {
                return;
            }

            if (route == null)
            {
                Teardown();
                return;
            }

            SelectRoute(route);
        }

        /// <summary>
        /// Every connection starts here, whether the route was picked through the route dialog or
        /// selected by AttemptRestoreConnection. The method remembers the route and opens the
        /// Google API connection to its device.
        /// </summary>
        public override void OnRouteSelected(MediaRouter router, MediaRouter.RouteInfo info)
        {
            if (info == null)
            {
                return;
            }

            selectedRoute = info;

            ConnectToCastDevice(selectedRoute);

            CastAvailable = router.IsRouteAvailable(mediaRouteSelector, 0);
        }

        /// <summary>
        /// Selects the route on the MediaRouter and records that this class owns the selection. It
        /// is also called after the receiver app starts and after status succeeds.
        /// </summary>
        private void SelectRoute(MediaRouter.RouteInfo route)
        {
            if (mediaRouter == null)
            {
                logger.Warn("SelectRoute: no mediarouter, aborting");
                return;
            }

            selectedRoute = route;
            mediaRouter.SelectRoute(route);
            mediaRouterHasSelectedRoute = true;
        }

        /// <summary>
        /// This callback and the three route callbacks below only refresh CastAvailable from
        /// whether any route still matches the selector.
        /// </summary>
        public override void OnProviderAdded(MediaRouter router, MediaRouter.ProviderInfo info)
        {
            CastAvailable = router.IsRouteAvailable(mediaRouteSelector, 0);
        }

        public override void OnProviderRemoved(MediaRouter router, MediaRouter.ProviderInfo info)
        {
            CastAvailable = router.IsRouteAvailable(mediaRouteSelector, 0);
        }

        public override void OnRouteAdded(MediaRouter router, MediaRouter.RouteInfo info)
        {
            CastAvailable = router.IsRouteAvailable(mediaRouteSelector, 0);
        }

        public override void OnRouteRemoved(MediaRouter router, MediaRouter.RouteInfo info)
        {
            CastAvailable = router.IsRouteAvailable(mediaRouteSelector, 0);
        }

        /// <summary>
        /// Any unselect reported by the router tears the session down before availability is
        /// refreshed.
        /// </summary>
        public override void OnRouteUnselected(MediaRouter router, MediaRouter.RouteInfo info)
        {
            Teardown();
            CastAvailable = router.IsRouteAvailable(mediaRouteSelector, 0);
        }

        /// <summary>
        /// Any Cast state other than NoDevicesAvailable counts as available.
        /// </summary>
        public void OnCastStateChanged(int newState)
        {
            CastAvailable = newState != CastState.NoDevicesAvailable;
        }

        /// <summary>
        /// Drives the connection from CastConnectionListener events. On a first connect only
        /// Connected changes, so the receiver app is launched, or re-joined when needsReconnect is
        /// set. A lost connection tears down. After a suspension OnConnected leaves Connected
        /// unchanged and only Suspended flips back to false, so the channel is rebuilt instead.
        /// </summary>
        private void CastConnectionListenerOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(CastConnectionListener.Connected):
                    if (castConnectionListener.Connected)
                    {
                        castDevice = CastDevice.GetFromBundle(selectedRoute.Extras);
                        // Passing !needsReconnect as launch means a pending saved session is
                        // joined; otherwise a fresh receiver app is launched.
                        JoinReceiverApplication(!needsReconnect);
                    }
                    else
                    {
                        Teardown();
                    }
                    break;
                case nameof(CastConnectionListener.Suspended):
                    if (castConnectionListener.Suspended)
                    {
                        return;
                    }

                    // On resume the old channel's callbacks are removed, and a new channel is
                    // bound to the same client. An existing TrackPlayer is switched to it, so its
                    // message subscription moves too.
                    if (castChannel != null)
                    {
                        castChannel.ResultReceived -= CastChannelOnResultReceived;
                        castChannel.Cleanup();
                    }

                    castChannel = new CastChannel(googleApiClient);
                    castChannel.ResultReceived += CastChannelOnResultReceived;

                    if (trackPlayer != null)
                    {
                        trackPlayer.CastChannel = castChannel;
                    }
                    break;
            }
        }

        /// <summary>
        /// Handles the status reply requested when a channel connects. Success completes the
        /// handshake: ReadyToCast turns true and the route and session are persisted for later
        /// re-joining. Failures retry with a counter, and the failure seen when the counter already
        /// equals 10 stops retrying.
        /// </summary>
        private void CastChannelOnResultReceived(object sender, CastChannel.ResultReceivedEventArgs args)
        {
            switch (args.Operation)
            {
                case "RequestStatus":
                    if (args.Status.IsSuccess)
                    {
                        ReadyToCast = true;
                        SelectRoute(selectedRoute);
                        PersistedConnection = new ConnectionData
                        {
                            RouteId = selectedRoute.Id,
                            SessionId = sessionId
                        };

                        // Reset so that a later reconnect gets the full retry budget again.
                        requestStatusAttempts = 0;
                    }
                    else if (requestStatusAttempts < MaxRequestStatusAttempts)
                    {
                        logger.Warn("RequestStatus failure. Message: {0}, Code: {1}. Retry attempt: {2}", args.Status.StatusMessage,
                            args.Status.StatusCode, requestStatusAttempts);

                        requestStatusAttempts++;
                        castChannel.RequestStatus();
                    }
                    else
                    {
                        logger.Warn("RequestStatus failure. Message: {0}, Code: {1}. Retry attempt: {2} Giving up.", args.Status.StatusMessage,
                            args.Status.StatusCode, requestStatusAttempts);
                    }

                    break;
            }
        }

        /// <summary>
        /// Builds Cast API options for the route's device, then connects a new GoogleApiClient or
        /// reconnects the existing one. The outcome arrives asynchronously through
        /// castConnectionListener.
        /// </summary>
        private void ConnectToCastDevice(MediaRouter.RouteInfo routeInfo)
        {
            castDevice = CastDevice.GetFromBundle(routeInfo.Extras);
            // Teardown nulls this listener, so the next connect creates and wires a new one.
            if (castListener == null)
            {
                castListener = new CastListener();
                castListener.Disconnected += (sender, e) => Teardown();
            }

            castConnectionListener = castConnectionListener ?? new CastConnectionListener();
            // Teardown removes this subscription again.
            castConnectionListener.PropertyChanged += CastConnectionListenerOnPropertyChanged;

            var castOptions = new CastClass.CastOptions.Builder(castDevice, castListener).Build();

            if (googleApiClient == null)
            {
                googleApiClient = new GoogleApiClient.Builder(context)
                    .AddApi(CastClass.API, castOptions)
                    .AddConnectionCallbacks(castConnectionListener)
                    .AddOnConnectionFailedListener(castConnectionListener)
                    .Build();

                googleApiClient.Connect();
            }
            else
            {
                googleApiClient.Reconnect();
            }
        }

        /// <summary>
        /// Launches the receiver app, or joins the saved session by its id when launch is false.
        /// The result callback reports ApplicationStarted first. Failure tears down; success marks
        /// the app started, clears needsReconnect and creates or reconnects the cast channel, whose
        /// Connect issues the RequestStatus that finishes the handshake. On success it then reports
        /// SessionId.
        /// </summary>
        private void JoinReceiverApplication(bool launch = true)
        {
            var resultCallback = new ApplicationConnectionResultCallback();
            resultCallback.PropertyChanged += (sender, args) =>
            {
                // The SessionId notification follows ApplicationStarted in OnResult and only
                // stores the id. The RequestStatus reply that persists the id arrives through its
                // own async callback.
                if (args.PropertyName == nameof(ApplicationConnectionResultCallback.SessionId))
                {
                    sessionId = resultCallback.SessionId;
                    return;
                }

                if (!resultCallback.ApplicationStarted)
                {
                    logger.Warn("JoinReceiverApplication: Application not started, tearing down");
                    Teardown();
                    return;
                }

                applicationStarted = true;
                needsReconnect = false;
                SelectRoute(selectedRoute);

                logger.Info("Application started, setting up communication channels.");
                try
                {
                    // An existing channel is reused. Connect binds it only if it has no client, as
                    // after Cleanup. For a newly constructed channel, which connected in its
                    // constructor, the call returns early.
                    castChannel = castChannel ?? new CastChannel(googleApiClient);
                    castChannel.ResultReceived += CastChannelOnResultReceived;
                    castChannel.Connect(googleApiClient);
                }
                catch (IOException ex)
                {
                    logger.ErrorException("Error creating cast channel", ex);
                }
            };

            logger.Info("{0} receiver application", launch ? "Launching" : "Attempting to re-join");
            if (launch)
            {
                // SetRelaunchIfRunning(false) attaches to a receiver app that is already running
                // instead of restarting it.
                CastClass.CastApi.LaunchApplication(googleApiClient, Config.Instance.GoogleCastAppId,
                        new LaunchOptions.Builder().SetRelaunchIfRunning(false).Build())
                    .SetResultCallback(resultCallback);
                return;
            }

            CastClass.CastApi.JoinApplication(googleApiClient, Config.Instance.GoogleCastAppId, PersistedConnection.SessionId)
                .SetResultCallback(resultCallback);
        }

        /// <summary>
        /// Resets connection state and is reached from many paths: a failed launch, a lost
        /// connection, an unselected route, or a restore that found no route. ReadyToCast goes
        /// false and the TrackPlayer is detached from its channel before the receiver app is
        /// stopped and the client disconnected.
        /// </summary>
        public void Teardown()
        {
            logger.Info("Tearing down");

            ReadyToCast = false;
            if (trackPlayer != null)
            {
                trackPlayer.CastChannel = null;
            }

            if (googleApiClient != null)
            {
                // A started receiver app is stopped only over a connected client, and its channel
                // callbacks are removed at the same time.
                if (applicationStarted)
                {
                    if (googleApiClient.IsConnected)
                    {
                        try
                        {
                            CastClass.CastApi.StopApplication(googleApiClient, sessionId);
                            if (castChannel != null)
                            {
                                castChannel.ResultReceived -= CastChannelOnResultReceived;
                                castChannel.Cleanup();
                            }
                        }
                        catch (IOException ex)
                        {
                            logger.WarnException("Teardown: error while removing channel", ex);
                        }

                        googleApiClient.Disconnect();
                    }
                    applicationStarted = false;
                }
                else if (googleApiClient.IsConnected)
                {
                    googleApiClient.Disconnect();
                }

                // Unregisters the listener from this client, because the same listener is given to
                // the next GoogleApiClient.
                if (castConnectionListener != null)
                {
                    googleApiClient.UnregisterConnectionCallbacks(castConnectionListener);
                    googleApiClient.UnregisterConnectionFailedListener(castConnectionListener);
                }
                googleApiClient = null;
            }

            // Decides what happens to the saved session. A normal disconnect forgets it. A failed
            // connection keeps it and sets needsReconnect when one exists, so the CastAvailable
            // setter or the next OnStart can resume it.
            if (castConnectionListener != null)
            {
                castConnectionListener.PropertyChanged -= CastConnectionListenerOnPropertyChanged;
                // Reset to false so that the next successful OnConnected is a real change and
                // raises Connected again.
                castConnectionListener.Connected = false;

                if (!castConnectionListener.ConnectionFailed)
                {
                    needsReconnect = false;
                    PersistedConnection = null;
                }
                else
                {
                    needsReconnect = PersistedConnection != null;
                }
            }

            // Unselects only a route this class selected, then clears the flag.
            if (mediaRouterHasSelectedRoute)
            {
                mediaRouter?.Unselect(MediaRouter.UnselectReasonDisconnected);
                mediaRouterHasSelectedRoute = false;
            }

            // The next ConnectToCastDevice creates a fresh listener and reads the device again.
            castListener = null;
            castDevice = null;
        }

        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Supplies the route dialogs: the chooser is the stock one, and the controller is the
        /// custom fragment below, bound to this caster.
        /// </summary>
        public class MediaRouteDialogFactory : global::Android.Support.V7.App.MediaRouteDialogFactory
        {
            private readonly GoogleCaster googleCaster;

            public MediaRouteDialogFactory(GoogleCaster googleCaster)
            {
                this.googleCaster = googleCaster;
            }

            public override global::Android.Support.V7.App.MediaRouteControllerDialogFragment OnCreateControllerDialogFragment()
            {
                return new MediaRouteControllerDialogFragment(googleCaster);
            }

            public override global::Android.Support.V7.App.MediaRouteChooserDialogFragment OnCreateChooserDialogFragment()
            {
                return new MediaRouteChooserDialogFragment();
            }

            public class MediaRouteChooserDialogFragment : global::Android.Support.V7.App.MediaRouteChooserDialogFragment
            {
            }

            /// <summary>
            /// Custom controller dialog. It shows the current channel or track, transport buttons
            /// and a volume slider for the connected device, and refreshes itself from AudioPlayer
            /// and GoogleCaster change events while open.
            /// </summary>
            public class MediaRouteControllerDialogFragment : global::Android.Support.V7.App.MediaRouteControllerDialogFragment
            {
                private readonly GoogleCaster googleCaster;

                private Context context;
                private Application androidApp;
                private AudioPlayer audioPlayer;

                private Dialog dialog;
                private int imageSize;
                private View mediaControlView;
                private TextView dialogTitleLabel;
                private ImageButton dialogCloseButton;
                private LinearLayout mediaViewLinearLayout;
                private Views.FrescoProgressiveView mediaArtImageView;
                private TextView mediaTitleTextView;
                private TextView mediaSubTitleTextView;
                private RelativeLayout mediaPreviousRelativeLayout;
                private RelativeLayout mediaPlayRelativeLayout;
                private RelativeLayout mediaPauseRelativeLayout;
                private RelativeLayout mediaNextRelativeLayout;
                private RelativeLayout readyToCastRelativeLayout;
                private SeekBar castVolumeSeekBar;

                /// <summary>
                /// Android recreates fragments through the parameterless constructor, so this one
                /// looks the caster up from the application's audio player.
                /// </summary>
                public MediaRouteControllerDialogFragment()
                {
                    googleCaster = Application.Instance.App.AudioPlayer.GoogleCaster as GoogleCaster;
                }

                public MediaRouteControllerDialogFragment(GoogleCaster googleCaster)
                {
                    this.googleCaster = googleCaster;
                }
                /// <summary>
                /// Subscribes to the audio player and the caster before building the view. The
                /// audio subscription is removed on DismissEvent and the caster one in OnDismiss.
                /// The close button disconnects this sender with LeaveApplication, unlike
                /// Teardown's StopApplication.
                /// </summary>
                public override Dialog OnCreateDialog(Bundle savedInstanceState)
                {
                    androidApp = Application.Instance;
                    audioPlayer = androidApp.App.AudioPlayer;
                    context = androidApp.CurrentMainActivity;
                    audioPlayer.PropertyChanged += AudioPlayerOnPropertyChanged;
                    googleCaster.PropertyChanged += GoogleCasterOnPropertyChanged;

                    dialog = new global::Android.Support.V7.App.AlertDialog.Builder(context, Resource.Style.AlertDialogTheme)
                        .SetView(PrepareCustomView())
                        .SetPositiveButton(Resource.String.close, (s, a) =>
                        {
                            if (googleCaster.googleApiClient == null)
                            {
                                return;
                            }

                            CastClass.CastApi.LeaveApplication(googleCaster.googleApiClient);
                        })
                        .Create();

                    // Sometimes the media buttons will eat the key press (play)
                    // for watching the track. Let's forcefully re-trigger the watch
                    dialog.KeyPress += (s, a) => { androidApp.CurrentMainActivity.DispatchKeyEvent(a.Event); };

                    // Refreshes again when the dialog is shown, with justOpened true so the idle
                    // radio placeholder can apply.
                    dialog.ShowEvent += (s, a) => { UpdateViews(true); };
                    dialog.DismissEvent += (s, a) => { audioPlayer.PropertyChanged -= AudioPlayerOnPropertyChanged; };

                    return dialog;
                }

                public override void OnDismiss(IDialogInterface dialogInterface)
                {
                    googleCaster.PropertyChanged -= GoogleCasterOnPropertyChanged;
                    base.OnDismiss(dialogInterface);
                }

                /// <summary>
                /// Inflates the layout, looks up the views, wires the buttons to the AudioPlayer
                /// and seeds the volume slider. imageSize is the smaller of a fixed dimension and a
                /// quarter of the screen width: a 1080 px wide screen gives 270, so a 200 px
                /// dimension would win.
                /// </summary>
                private View PrepareCustomView()
                {
                    var layoutInflater = LayoutInflater.FromContext(context);
                    imageSize = System.Math.Min(
                        context.Resources.GetDimensionPixelSize(Resource.Dimension.miniPlayer_chromecast_width),
                        context.Resources.DisplayMetrics.WidthPixels / 4);
                    mediaControlView = layoutInflater.Inflate(Resource.Layout.mediacontroller_castdevices, null);

                    dialogTitleLabel = mediaControlView.FindViewById<TextView>(Resource.Id.titleTextView);
                    dialogCloseButton = mediaControlView.FindViewById<ImageButton>(Resource.Id.closeImageButton);

                    mediaViewLinearLayout = mediaControlView.FindViewById<LinearLayout>(
                        Resource.Id.mediaController_Layout_Media);
                    mediaArtImageView = mediaControlView.FindViewById<Views.FrescoProgressiveView>(
                        Resource.Id.mediaController_ImageView_Media_Art);
                    mediaTitleTextView = mediaControlView.FindViewById<TextView>(
                        Resource.Id.mediaController_TextView_Media_Title);
                    mediaSubTitleTextView = mediaControlView.FindViewById<TextView>(
                        Resource.Id.mediaController_TextView_Media_SubTitle);
                    mediaPreviousRelativeLayout = mediaControlView.FindViewById<RelativeLayout>(
                        Resource.Id.mediaController_Button_Previous);
                    mediaPlayRelativeLayout = mediaControlView.FindViewById<RelativeLayout>(
                        Resource.Id.mediaController_Button_Play);
                    mediaPauseRelativeLayout = mediaControlView.FindViewById<RelativeLayout>(
                        Resource.Id.mediaController_Button_Pause);
                    mediaNextRelativeLayout = mediaControlView.FindViewById<RelativeLayout>(
                        Resource.Id.mediaController_Button_Next);

                    readyToCastRelativeLayout =
                        mediaControlView.FindViewById<RelativeLayout>(Resource.Id.ReadyToCastLinearLayout);

                    castVolumeSeekBar = mediaControlView.FindViewById<SeekBar>(Resource.Id.castVolumeSeekBar);

                    dialogTitleLabel.Text = googleCaster.selectedRoute.Name;

                    dialogCloseButton.Click += (sender, args) => dialog?.Dismiss();

                    mediaPreviousRelativeLayout.Click += (sender, args) => audioPlayer.Previous();
                    mediaPlayRelativeLayout.Click += (sender, args) => audioPlayer.Play();
                    mediaPauseRelativeLayout.Click += (sender, args) => audioPlayer.Stop();
                    mediaNextRelativeLayout.Click += (sender, args) => audioPlayer.Next();

                    mediaPreviousRelativeLayout.SetBackgroundResource(Resource.Drawable.dialog_background_material);
                    mediaPlayRelativeLayout.SetBackgroundResource(Resource.Drawable.dialog_background_material);
                    mediaPauseRelativeLayout.SetBackgroundResource(Resource.Drawable.dialog_background_material);
                    mediaNextRelativeLayout.SetBackgroundResource(Resource.Drawable.dialog_background_material);

                    // The slider runs 0 to 100 against a 0.0 to 1.0 volume, so 0.37 shows as 37.
                    // The int cast truncates, so 0.379 also shows 37.
                    castVolumeSeekBar.Max = 100;
                    castVolumeSeekBar.Progress = (int)(googleCaster.Volume * 100d);
                    castVolumeSeekBar.ProgressChanged += CastVolumeSeekBarOnProgressChanged;

                    UpdateViews(true);

                    return mediaControlView;
                }

                /// <summary>
                /// Does nothing while the dialog is hidden, except during the first build, which
                /// runs before the dialog exists. Radio mode shows channel art, an artist - title
                /// line and previous and next buttons. Playlist mode shows artist and title without
                /// previous or next. Both swap play and pause by whether the player is idle, and
                /// show the ready-to-cast placeholder when there is nothing to display.
                /// </summary>
                private void UpdateViews(bool justOpened)
                {
                    if (!(dialog?.IsShowing ?? false) && !justOpened)
                    {
                        return;
                    }

                    var artLayoutParams = mediaArtImageView.LayoutParameters;
                    artLayoutParams.Width = imageSize;
                    artLayoutParams.Height = imageSize;
                    mediaArtImageView.LayoutParameters = artLayoutParams;

                    if (audioPlayer.Context == BaseAudioPlayer.PlayerContext.Radio)
                    {
                        // && binds tighter than ||, so the placeholder shows when the player is
                        // idle on first open, or whenever there is no current channel.
                        if (audioPlayer.State == BaseAudioPlayer.PlayerState.Idle && justOpened || audioPlayer.CurrentChannel == null)
                        {
                            mediaViewLinearLayout.Visibility = ViewStates.Gone;
                            readyToCastRelativeLayout.Visibility = ViewStates.Visible;
                        }
                        else
                        {
                            mediaViewLinearLayout.Visibility = ViewStates.Visible;
                            readyToCastRelativeLayout.Visibility = ViewStates.Gone;

                            // A decoded track image takes precedence; otherwise the channel's
                            // default image is fetched at imageSize.
                            if (audioPlayer.TrackImage != null)
                            {
                                mediaArtImageView.SetImageBitmap(BitmapUtil.MemorySafeBitmapDecode(
                                    audioPlayer.TrackImage, imageSize, imageSize, true));
                            }
                            else
                            {
                                LoadImage(audioPlayer.CurrentChannel, mediaArtImageView, imageSize);
                            }

                            mediaArtImageView.Visibility = ViewStates.Visible;

                            mediaTitleTextView.SetText(audioPlayer.CurrentChannel.Name, TextView.BufferType.Normal);

                            // The combined artist - title line is used only when both parts exist;
                            // otherwise a fallback string resource is shown.
                            var subtitle = audioPlayer.Track?.DisplayArtist + " - " + audioPlayer.Track?.DisplayTitle;
                            bool subtitleDataAvailable = audioPlayer.Track?.DisplayArtist != null && audioPlayer.Track?.DisplayTitle != null;

                            mediaSubTitleTextView.SetText(
                                subtitleDataAvailable
                                    ? subtitle
                                    : androidApp.Resources.GetString(Resource.String.could_not_txt),
                                TextView.BufferType.Normal);

                            mediaPreviousRelativeLayout.Visibility = mediaNextRelativeLayout.Visibility = ViewStates.Visible;
                            mediaPlayRelativeLayout.Visibility =
                                audioPlayer.State == BaseAudioPlayer.PlayerState.Idle
                                    ? ViewStates.Visible
                                    : ViewStates.Gone;
                            mediaPauseRelativeLayout.Visibility =
                                audioPlayer.State == BaseAudioPlayer.PlayerState.Idle
                                    ? ViewStates.Gone
                                    : ViewStates.Visible;
                        }
                    }
                    else // Playlist
                    {
                        if (audioPlayer.Track == null)
                        {
                            mediaViewLinearLayout.Visibility = ViewStates.Gone;
                            readyToCastRelativeLayout.Visibility = ViewStates.Visible;
                        }
                        else
                        {
                            mediaViewLinearLayout.Visibility = ViewStates.Visible;
                            readyToCastRelativeLayout.Visibility = ViewStates.Gone;

                            if (audioPlayer.TrackImage != null)
                            {
                                mediaArtImageView.SetImageBitmap(BitmapUtil.MemorySafeBitmapDecode(
                                    audioPlayer.TrackImage, imageSize, imageSize, true));
                                mediaArtImageView.Visibility = ViewStates.Visible;
                            }
                            else
                            {
                                mediaArtImageView.Visibility = ViewStates.Gone;
                            }

                            mediaTitleTextView.SetText(audioPlayer.Track.DisplayArtist, TextView.BufferType.Normal);
                            mediaSubTitleTextView.SetText(audioPlayer.Track.DisplayTitle, TextView.BufferType.Normal);

                            mediaPreviousRelativeLayout.Visibility = mediaNextRelativeLayout.Visibility = ViewStates.Gone;
                            mediaPlayRelativeLayout.Visibility =
                                audioPlayer.State == BaseAudioPlayer.PlayerState.Idle
                                    ? ViewStates.Visible
                                    : ViewStates.Gone;
                            mediaPauseRelativeLayout.Visibility =
                                audioPlayer.State == BaseAudioPlayer.PlayerState.Idle
                                    ? ViewStates.Gone
                                    : ViewStates.Visible;
                        }
                    }
                }

                /// <summary>
                /// Builds a proportionally scaled image URI for the channel and queues a
                /// progressive download into the view at medium priority. Nothing happens when no
                /// URI can be built.
                /// </summary>
                private void LoadImage(IxsaZoAPI.Channel channel, Views.FrescoProgressiveView view, int size)
                {
                    var imageUri = IxsaZoAPI.GetProportionallyScaledImageUri(channel?.DefaultImageUrlString, size);

                    if (imageUri != null)
                    {
                        ProgressiveImage.ProgressiveImageDownloader.Instance.QueueImageLoading(
                            imageUri.ToString(), Priority.Medium, view);
                    }
                }

                /// <summary>
                /// Only user drags write the volume, so progress 64 sets 0.64. Programmatic
                /// Progress updates from GoogleCasterOnPropertyChanged arrive with FromUser false
                /// and are not written back to the caster.
                /// </summary>
                private void CastVolumeSeekBarOnProgressChanged(object sender, SeekBar.ProgressChangedEventArgs args)
                {
                    if (!args.FromUser)
                    {
                        return;
                    }

                    googleCaster.Volume = castVolumeSeekBar.Progress / 100d;
                }

                /// <summary>
                /// Copies caster volume changes, raised by the caster's Volume setter, into the
                /// slider.
                /// </summary>
                private void GoogleCasterOnPropertyChanged(object sender, PropertyChangedEventArgs args)
                {
                    switch (args.PropertyName)
                    {
                        case "Volume":
                            castVolumeSeekBar.Progress = (int)(googleCaster.Volume * 100d);
                            break;
                    }
                }

                /// <summary>
                /// Every audio player change refreshes the views, and UpdateViews ignores them
                /// while the dialog is hidden.
                /// </summary>
                private void AudioPlayerOnPropertyChanged(object sender, PropertyChangedEventArgs args)
                {
                    UpdateViews(false);
                }
            }
        }

        /// <summary>
        /// Playback backend that drives the receiver. Commands become GoogleCastMessages on the
        /// cast channel, and receiver messages update AudioPlayer state and raise track events.
        /// Commands that check channel readiness either return quietly or throw
        /// IllegalStateException, as noted on each method.
        /// </summary>
        public class TrackPlayer : BasePlayer, ITrackPlayer, IGoogleCastPlayer
        {
            private GoogleCaster googleCaster;
            private CastChannel castChannel;

            private string trackUri;
            private bool playOnPrepared;
            private bool prepared;
            private readonly Logger logger = LogManager.GetLogger(nameof(GoogleCaster) + "." + nameof(TrackPlayer));

            private IxsaZoAPI.Track currentTrack;

            public event PropertyChangedEventHandler PropertyChanged;
            public event EventHandler<IxsaZoAPI.Track> TrackFinished;
            public event EventHandler<IxsaZoAPI.Track> TrackSkipped;
            public event EventHandler TracksQueueExhausted;
            public event EventHandler TrackChangeImminent;

            /// <summary>
            /// Raises PropertyChanged only when the track from a TrackMetadataChange message
            /// differs by Equals.
            /// </summary>
            public IxsaZoAPI.Track CurrentTrack
            {
                get { return currentTrack; }
                private set
                {
                    if (Equals(currentTrack, value))
                    {
                        return;
                    }

                    currentTrack = value;
                    OnPropertyChanged();
                }
            }

            /// <summary>
            /// Both queue properties are updated only from TracksInQueueChange messages.
            /// </summary>
            public int NumberOfSongsInQueue { get; private set; }
            public List<IxsaZoAPI.Track> Queue { get; private set; }

            public string DeviceName => CastDevice?.FriendlyName;

            /// <summary>
            /// True while a saved session exists in the caster's settings entry.
            /// </summary>
            public bool IsRecoveringConnection
            {
                get { return googleCaster.PersistedConnection != null; }
            }

            internal CastChannel CastChannel
            {
                private get { return castChannel; }
                // Moves the MessageReceived subscription from the old channel to the new one. Null
                // detaches it, as Teardown and Dispose do.
                set
                {
                    if (value == castChannel)
                    {
                        return;
                    }

                    if (castChannel != null)
                    {
                        castChannel.MessageReceived -= CastChannelOnMessageReceived;
                    }

                    castChannel = value;

                    if (castChannel != null)
                    {
                        castChannel.MessageReceived += CastChannelOnMessageReceived;
                    }
                }
            }

            internal CastDevice CastDevice { private get; set; }

            /// <summary>
            /// Subscribes to AudioPlayer channel and playlist changes, then sends the current one,
            /// so the receiver gets the current content at once.
            /// </summary>
            internal TrackPlayer(Context context, AudioPlayer audioPlayer, GoogleCaster googleCaster, CastChannel castChannel, CastDevice castDevice)
                : base(context)
            {
                AudioPlayer = audioPlayer;

                this.CastChannel = castChannel;
                this.googleCaster = googleCaster;
                CastDevice = castDevice;

                AudioPlayer.PropertyChanged += AudioPlayerOnPropertyChanged;

                SendCurrentChannelOrPlaylist();
            }

            /// <summary>
            /// Without a channel, focus is refused with an already completed false result instead
            /// of asking the base player.
            /// </summary>
            public override Task<bool> RequestAudioFocus()
            {
                if (CastChannel == null)
                {
                    var falseTcs = new TaskCompletionSource<bool>();
                    falseTcs.SetResult(false);
                    return falseTcs.Task;
                }

                return base.RequestAudioFocus();
            }

            /// <summary>
            /// The local stop always runs; the stop message is sent only over a ready channel.
            /// </summary>
            public override void Stop()
            {
                base.Stop();

                if (CastChannel == null || !CastChannel.Ready)
                {
                    return;
                }

                CastChannel.SendMessage(new GoogleCastMessage() { Action = GoogleCastMessage.Actions.Stop });
            }

            /// <summary>
            /// Sends Pause and sets the player Idle at once, without waiting for the receiver's
            /// StateChange message. With no ready channel it does nothing.
            /// </summary>
            public void Pause(TimeSpan fadeDuration = default(TimeSpan))
            {
                if (CastChannel == null || !CastChannel.Ready)
                {
                    return;
                }

                CastChannel.SendMessage(new GoogleCastMessage { Action = GoogleCastMessage.Actions.Pause });
                AudioPlayer.State = BaseAudioPlayer.PlayerState.Idle;
            }

            /// <summary>
            /// Unlike Pause, a missing or unready channel throws here, so callers must check
            /// readiness first.
            /// </summary>
            public void Play()
            {
                logger.Info("Playing");

                if (CastChannel == null || !CastChannel.Ready)
                {
                    throw new IllegalStateException("GoogleCaster.TrackPlayer: Tried to play when CastChannel is " + (CastChannel == null ? "null" : "not ready"));
                }

                CastChannel.SendMessage(new GoogleCastMessage { Action = GoogleCastMessage.Actions.Play });
            }

            /// <summary>
            /// Shows Buffering locally until the receiver reports its next state.
            /// </summary>
            public void SkipTrack()
            {
                AudioPlayer.State = BaseAudioPlayer.PlayerState.Buffering;
                CastChannel.SendMessage(new GoogleCastMessage { Action = GoogleCastMessage.Actions.Skip });
            }

            public void SeekTo(TimeSpan time)
            {
                logger.Info("Requesting seek to {0}", time);
                CastChannel.SendMessage(new GoogleCastMessage
                {
                    Action = GoogleCastMessage.Actions.Seek,
                    Time = time
                });
            }

            /// <summary>
            /// A null or empty list with no ready channel is a silent no-op; anything else without
            /// a ready channel throws. Tracks are sent as TrackWithContext items.
            /// </summary>
            public void AppendPlaylist(List<IxsaZoAPI.Track> playlist)
            {
                if (CastChannel == null || !CastChannel.Ready)
                {
                    if (playlist == null || playlist.Count == 0)
                    {
                        return;
                    }

                    throw new IllegalStateException("GoogleCaster.TrackPlayer: Tried to append playlist when CastChannel is " + (CastChannel == null ? "null" : "not ready"));
                }

                logger.Info("Appending {0} tracks to playlist", (playlist?.Count ?? 0));
                CastChannel.SendMessage(new GoogleCastMessage
                {
                    Action = GoogleCastMessage.Actions.AppendPlaylist,
                    Tracks = playlist.Select(t => t as TrackWithContext).ToList()
                });
            }

            /// <summary>
            /// Requires a ready channel even for an empty list. startPlaying and
            /// interruptPlayingTrack are passed through to the receiver.
            /// </summary>
            public void PrependPlaylist(List<IxsaZoAPI.Track> playlist, bool startPlaying, bool interruptPlayingTrack = true)
            {
                if (CastChannel == null || !CastChannel.Ready)
                {
                    throw new IllegalStateException("GoogleCaster.TrackPlayer: Tried to prepend playlist when CastChannel is " + (CastChannel == null ? "null" : "not ready"));
                }

                logger.Info("Prepending {0} tracks to playlist", playlist?.Count ?? 0);
                CastChannel.SendMessage(new GoogleCastMessage
                {
                    Action = GoogleCastMessage.Actions.PrependPlaylist,
                    Tracks = playlist.Select(t => t as TrackWithContext).ToList(),
                    StartPlaying = startPlaying,
                    InterruptPlayingTrack = interruptPlayingTrack
                });
            }

            /// <summary>
            /// A zero time with no ready channel is ignored; a non-zero time without a ready
            /// channel throws.
            /// </summary>
            public void SetSleepTimer(TimeSpan time)
            {
                if (CastChannel == null || !CastChannel.Ready)
                {
                    if (time == TimeSpan.Zero)
                    {
                        return;
                    }

                    throw new IllegalStateException("GoogleCaster.TrackPlayer: Tried to set sleep timer when CastChannel is " + (CastChannel == null ? "null" : "not ready"));
                }
                logger.Info("Starting sleep timer for {0} seconds on receiver app", time.TotalSeconds);
                CastChannel.SendMessage(new GoogleCastMessage
                {
                    Action = GoogleCastMessage.Actions.SetSleepTimer,
                    Time = time
                });
            }

            /// <summary>
            /// Besides the base dispose, it tells the receiver to stop and removes the
            /// subscriptions to the audio player, the channel and the playback service.
            /// </summary>
            public override void Dispose()
            {
                base.Dispose();

                logger.Info($"Disposing instance");
                Stop();

                AudioPlayer.PropertyChanged -= AudioPlayerOnPropertyChanged;
                CastChannel = null;

                if (PlaybackService != null)
                {
                    PlaybackService.PropertyChanged -= PlaybackServiceOnPropertyChanged;
                }
            }

            /// <summary>
            /// Watches the playback service's focus once the binder connects. The matching
            /// unsubscribe is in BinderOnDisconnected and in Dispose.
            /// </summary>
            protected override void BinderOnConnected(object sender, EventArgs args)
            {
                base.BinderOnConnected(sender, args);

                if (PlaybackService != null)
                {
                    PlaybackService.PropertyChanged += PlaybackServiceOnPropertyChanged;
                }
            }

            protected override void BinderOnDisconnected(object sender, EventArgs args)
            {
                base.BinderOnDisconnected(sender, args);

                if (PlaybackService != null)
                {
                    PlaybackService.PropertyChanged -= PlaybackServiceOnPropertyChanged;
                }
            }

            /// <summary>
            /// In playlist mode the playlist is wrapped as a channel, so one ChannelChange message
            /// serves both modes.
            /// </summary>
            private void SendCurrentChannelOrPlaylist()
            {
                if (CastChannel == null)
                {
                    return;
                }

                IxsaZoAPI.Channel channel = AudioPlayer.IsInPlaylistsMode ? MaskPlaylistAsChannel(AudioPlayer.CurrentPlaylist) : AudioPlayer.CurrentChannel;

                CastChannel.SendMessage(new GoogleCastMessage { Action = GoogleCastMessage.Actions.ChannelChange, Channel = channel });
            }

            /// <summary>
            /// Copies name, description and images, plus the curator's name as ChannelDirector,
            /// into a new channel.
            /// </summary>
            private IxsaZoAPI.Channel MaskPlaylistAsChannel(IxsaZoAPI.Playlist playlist)
            {
                return new IxsaZoAPI.Channel
                {
                    Name = playlist.Name,
                    Description = playlist.Description,
                    ChannelDirector = playlist.Curator.Name,
                    Images = playlist.Images
                };
            }

            /// <summary>
            /// Only Focus changes matter. Losing focus while a RequestAudioFocus call is pending
            /// resolves it as false.
            /// </summary>
            private void PlaybackServiceOnPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName != nameof(PlaybackService.Focus))
                {
                    return;
                }

                if (PlaybackService.Focus == Services.PlaybackService.AudioFocusState.NoFocus)
                {
                    if (RequestAudioFocusTcs != null)
                    {
                        SetAudioFocusResult(false);
                    }
                }
            }

            /// <summary>
            /// Turns receiver messages into local state and events. Messages without an action are
            /// logged and dropped.
            /// </summary>
            private void CastChannelOnMessageReceived(object sender, CastChannel.MessageReceivedEventArgs args)
            {
                var msg = args.Message;
                if (msg.Action == GoogleCastMessage.Actions.Undefined)
                {
                    logger.Warn($"CastChannelOnMessageReceived: no action provided");
                    return;
                }

                switch (msg.Action)
                {
                    case GoogleCastMessage.Actions.TimeUpdate:
                        // Time updates are ignored when there is no local track. A track length is
                        // taken from the message only when the track has none and the message
                        // carries a duration.
                        if (AudioPlayer.Track == null)
                        {
                            return;
                        }

                        if (!AudioPlayer.Track.Length.HasValue)
                        {
                            if (msg.Duration != null)
                            {
                                AudioPlayer.Track.Length = msg.Duration.Value;
                            }
                        }
                        AudioPlayer.CurrentPlaybackTime = msg.Time;
                        break;
                    case GoogleCastMessage.Actions.TrackMetadataChange:
                        CurrentTrack = msg.Track;
                        break;
                    case GoogleCastMessage.Actions.StateChange:
                        AudioPlayer.State = msg.PlayerState;

                        if ((AudioPlayer.State != BaseAudioPlayer.PlayerState.Idle && PlaybackService == null))
                        {
                            // We should monitor for external playback events because the track player is running
                            RequestAudioFocus();
                        }

                        break;
                    case GoogleCastMessage.Actions.Skip:
                        TrackSkipped?.Invoke(this, msg.Track);
                        break;
                    case GoogleCastMessage.Actions.TrackEnded:
                        TrackFinished?.Invoke(this, msg.Track);
                        break;
                    // Replaces the local queue with the receiver's list.
                    case GoogleCastMessage.Actions.TracksInQueueChange:
                        NumberOfSongsInQueue = msg.NumberOfSongsInQueue;
                        Queue = msg.Tracks.Select(t => (IxsaZoAPI.Track)t).ToList();
                        break;
                    case GoogleCastMessage.Actions.FreshPlaylistRequested:
                        TracksQueueExhausted?.Invoke(this, null);
                        break;
                    case GoogleCastMessage.Actions.SleepTimerFinished:
                        // The receiver's sleep timer ended playback, so the local player goes idle
                        // and StopAt is reset.
                        AudioPlayer.State = BaseAudioPlayer.PlayerState.Idle;
                        AudioPlayer.StopAt = DateTimeOffset.MinValue;
                        break;
                }
            }

            /// <summary>
            /// Re-sends content when either the current channel or the current playlist changes.
            /// </summary>
            private void AudioPlayerOnPropertyChanged(object sender, PropertyChangedEventArgs args)
            {
                switch (args.PropertyName)
                {
                    case nameof(AudioPlayer.CurrentChannel):
                    case nameof(AudioPlayer.CurrentPlaylist):
                        SendCurrentChannelOrPlaylist();
                        break;
                }
            }

            [NotifyPropertyChangedInvocator]
            private void OnPropertyChanged([CallerMemberName] string propertyName = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Register gives this class a fixed Java name, so the Cast framework can create the
        /// provider by name. It sets the receiver app id that CastContext uses.
        /// </summary>
        [Register("ixsazo.CastOptionsProvider")]
        [UsedImplicitly]
        public class OptionsProvider : global::Java.Lang.Object, IOptionsProvider
        {
            public IList<SessionProvider> GetAdditionalSessionProviders(Context appContext)
            {
                // Null means no additional session providers.
                return null;
            }
            CastOptions IOptionsProvider.GetCastOptions(Context appContext)
            {
                return new CastOptions.Builder().SetReceiverApplicationId(Config.Instance.GoogleCastAppId).Build();
            }
        }

        /// <summary>
        /// Wraps a custom message namespace and a RemoteMediaPlayer on one GoogleApiClient. Connect
        /// binds it to a client and registers both message callbacks, and Cleanup unregisters them
        /// and drops the client. The results of sends and status requests are published through
        /// ResultReceived.
        /// </summary>
        internal class CastChannel : Java.Lang.Object, CastClass.IMessageReceivedCallback, RemoteMediaPlayer.IOnStatusUpdatedListener, RemoteMediaPlayer.IOnMetadataUpdatedListener, INotifyPropertyChanged
        {
            private readonly string castReceiverNamespace;

            public bool Ready
            {
                // Needs a bound and connected client plus a media player; Cleanup makes it false.
                get { return apiClient != null && apiClient.IsConnected && remoteMediaPlayer != null; }
            }

            private RemoteMediaPlayer remoteMediaPlayer;

            private GoogleApiClient apiClient;

            public event PropertyChangedEventHandler PropertyChanged;
            /// <summary>
            /// lastVolume is the latest device reading or set value. lastSetVolume holds a
            /// requested volume until the device reports it back.
            /// </summary>
            private double lastVolume;
            private double? lastSetVolume;

            public double Volume
            {
               // Returns the last known value while disconnected. While a set is pending it
               // reports the requested value: after setting 0.5 while the device still reads 0.3,
               // it returns 0.5, and once the device reads 0.5 the pending value is cleared.
               get
               {
                   if (remoteMediaPlayer == null || apiClient == null || !apiClient.IsConnected)
                   {
                       logger.Warn("Volume get: Can't access actual volume, reporting last read volume");
                       return lastVolume;
                   }

                   lastVolume = CastClass.CastApi.GetVolume(apiClient);
                   if (lastSetVolume.HasValue)
                   {
                       if (lastVolume == lastSetVolume)
                       {
                           lastSetVolume = null;
                           return lastVolume;
                       }

                       return lastSetVolume.Value;
                   }

                   return lastVolume;
               }
               set
                {
                    if (remoteMediaPlayer == null || apiClient == null || !apiClient.IsConnected)
                    {
                        logger.Error("Volume set: Can't set volume");
                        return;
                    }

                    // Clamps into the 0 to 1 range, so 1.4 becomes 1.0 and -0.2 becomes 0.0.
                    var newVolume = System.Math.Max(System.Math.Min(value, 1d), 0d);

                    try
                    {
                        CastClass.CastApi.SetVolume(apiClient, newVolume);
                        lastVolume = newVolume;
                        lastSetVolume = newVolume;
                    }
                    catch (System.Exception e)
                    {
                        logger.ErrorException($"Unable to set volume to {newVolume}", e);
                    }
                }
            }
            private bool muted;

            /// <summary>
            /// Mute sets the device volume to 0, and unmute restores lastVolume. The flag changes
            /// only if the call does not throw.
            /// </summary>
            public bool Muted
            {
                get { return muted; }
                set
                {
                    if (value == muted)
                    {
                        return;
                    }

                    if (remoteMediaPlayer == null || apiClient == null || !apiClient.IsConnected)
                    {
                        logger.Error("Can't set mute state");
                        return;
                    }

                    try
                    {
                        CastClass.CastApi.SetVolume(apiClient, value ? 0 : lastVolume);
                        muted = value;
                    }
                    catch (System.Exception e)
                    {
                        logger.ErrorException("Unable to toggle mute", e);
                    }
                }
            }

            public event EventHandler<MessageReceivedEventArgs> MessageReceived;
            public event EventHandler<ResultReceivedEventArgs> ResultReceived;

            private readonly Logger logger = LogManager.GetLogger(nameof(GoogleCaster) + "." + nameof(CastChannel));

            public class ResultReceivedEventArgs : EventArgs
            {
                public ResultReceivedEventArgs(string operation, Statuses statuses)
                {
                    Operation = operation;
                    Status = statuses;
                }
                public string Operation { get; set; }
                public Statuses Status { get; set; }
            }

            public class MessageReceivedEventArgs : EventArgs
            {
                public GoogleCastMessage Message { get; internal set; }
            }

            public CastChannel(GoogleApiClient googleApiClient)
            {
                // The custom namespace is the Cast urn:x-cast: prefix plus the app's package name,
                // and the receiver has to use the same one. The constructor connects immediately.
                castReceiverNamespace = "urn:x-cast:" + Application.Instance.PackageName;

                Connect(googleApiClient);
            }

            /// <summary>
            /// Messages are dropped silently while the client is missing or disconnected. Each
            /// send's status comes back as a SendMessage result.
            /// </summary>
            public void SendMessage(GoogleCastMessage message)
            {
                if (apiClient == null || !apiClient.IsConnected)
                {
                    return;
                }

                var json = Serialization.ToJson(message);

                CastClass.CastApi.SendMessage(apiClient, castReceiverNamespace, json)
                    .SetResultCallback(new ResultCallback<Statuses>(result =>
                    {
                        OnResultReceived("SendMessage", result);
                    }));
            }

            /// <summary>
            /// Asks the media player for its status. The reply is published as a RequestStatus
            /// result, which GoogleCaster uses to finish its handshake or retry.
            /// </summary>
            public void RequestStatus()
            {
                if (remoteMediaPlayer == null || apiClient == null)
                {
                    return;
                }

                var statusCallback = new ResultCallback<RemoteMediaPlayer.IMediaChannelResult>(result =>
                {
                    OnResultReceived("RequestStatus", result.Status);
                });

                remoteMediaPlayer.RequestStatus(apiClient).SetResultCallback(statusCallback);
            }

            /// <summary>
            /// Removes the callbacks for both namespaces, then drops the client and the player, so
            /// Ready turns false and a later Connect can rebind.
            /// </summary>
            public void Cleanup()
            {
                CastClass.CastApi.RemoveMessageReceivedCallbacks(apiClient, remoteMediaPlayer.Namespace);
                CastClass.CastApi.RemoveMessageReceivedCallbacks(apiClient, castReceiverNamespace);

                apiClient = null;
                remoteMediaPlayer = null;
            }

            /// <summary>
            /// Creates the media player once. If a client is already bound, the call changes
            /// nothing else. Otherwise it binds the given client, registers the media player and
            /// this object as message receivers, and requests status.
            /// </summary>
            public void Connect(GoogleApiClient googleApiClient)
            {
                if (remoteMediaPlayer == null)
                {
                    remoteMediaPlayer = new RemoteMediaPlayer();
                    remoteMediaPlayer.SetOnStatusUpdatedListener(this);
                    remoteMediaPlayer.SetOnMetadataUpdatedListener(this);
                }

                if (apiClient != null)
                {
                    return;
                }

                apiClient = googleApiClient;

                CastClass.CastApi.SetMessageReceivedCallbacks(apiClient, remoteMediaPlayer.Namespace, remoteMediaPlayer);
                CastClass.CastApi.SetMessageReceivedCallbacks(apiClient, castReceiverNamespace, this);

                RequestStatus();
            }

            /// <summary>
            /// Ignores other namespaces and JSON that fails to deserialize, which is logged. Debug
            /// messages are logged at their level with a [Receiver] prefix and, like the rest,
            /// still forwarded through MessageReceived.
            /// </summary>
            public void OnMessageReceived(CastDevice castDevice, string nameSpace, string rawMessage)
            {
                if (nameSpace != castReceiverNamespace)
                {
                    return;
                }

                GoogleCastMessage message;
                try
                {
                    message = Serialization.FromJson<GoogleCastMessage>(rawMessage);
                }
                catch (SerializationException e)
                {
                    logger.ErrorException("Failed to deserialize JSON from receiver. Raw message: " + rawMessage, e);
                    return;
                }

                if (message.Action == GoogleCastMessage.Actions.Debug)
                {
                    var debugMessage = "[Receiver]" + message.Message;
                    switch (message.Level)
                    {
                        case GoogleCastMessage.LogLevels.Debug:
                            logger.Debug(debugMessage);
                            break;
                        case GoogleCastMessage.LogLevels.Info:
                            logger.Info(debugMessage);
                            break;
                        case GoogleCastMessage.LogLevels.Warning:
                            logger.Warn(debugMessage);
                            break;
                        case GoogleCastMessage.LogLevels.Error:
                            logger.Error(debugMessage);
                            break;
                    }
                }

                MessageReceived?.Invoke(this, new MessageReceivedEventArgs
                {
                    Message = message
                });
            }

            /// <summary>
            /// Status and metadata updates from the media player are only logged.
            /// </summary>
            public void OnStatusUpdated()
            {
                var status = remoteMediaPlayer.MediaStatus;

                logger.Info("Status updated: now {0}", status);
            }

            public void OnMetadataUpdated()
            {
                var info = remoteMediaPlayer.MediaInfo;

                logger.Info("Metadata updated: {0}", info?.ToJson()?.ToString() ?? "[null]");
            }

            [NotifyPropertyChangedInvocator]
            protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }

            /// <summary>
            /// Used for both sends and status requests; the operation name tells handlers which
            /// call completed.
            /// </summary>
            private void OnResultReceived(string operation, Statuses statuses)
            {
                ResultReceived?.Invoke(this, new ResultReceivedEventArgs(operation, statuses));
            }
        }

        /// <summary>
        /// Turns the Cast API's application disconnect into a plain event, which GoogleCaster
        /// handles with Teardown.
        /// </summary>
        private class CastListener : CastClass.Listener
        {
            public event EventHandler Disconnected;

            public override void OnApplicationDisconnected(int statusCode)
            {
                Disconnected?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Used for monitoring the connection to the Google API client.  Once connected, the cast application is
        /// launched and then the CastChannel instance is initialized.
        /// </summary>
        private class CastConnectionListener : Java.Lang.Object, GoogleApiClient.IConnectionCallbacks, GoogleApiClient.IOnConnectionFailedListener, INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;

            private bool connected;

            public bool Connected
            {
                get { return connected; }
                // Notifies only on change; CastConnectionListenerOnPropertyChanged acts on both
                // the true and the false value.
                internal set
                {
                    if (connected == value)
                    {
                        return;
                    }

                    connected = value;

                    logger.Info("Now {0}.", connected ? nameof(Connected) : "Disconnected");
                    OnPropertyChanged();
                }
            }

            private bool suspended;

            public bool Suspended
            {
                get { return suspended; }
                // Set by OnConnectionSuspended and cleared by OnConnected. Its true-to-false
                // change is what rebuilds the cast channel.
                private set
                {
                    if (suspended == value)
                    {
                        return;
                    }

                    suspended = value;

                    if (suspended)
                    {
                        logger.Info("Connection suspended, looking to recover...");
                    }

                    OnPropertyChanged();
                }
            }

            /// <summary>
            /// Read by Teardown to keep the saved session when the connection failed instead of
            /// closing normally.
            /// </summary>
            public bool ConnectionFailed { get; private set; }

            private readonly Logger logger = LogManager.GetLogger(nameof(GoogleCaster) + "." + nameof(CastConnectionListener));

            /// <summary>
            /// Clears ConnectionFailed before raising Connected, so a later Teardown does not treat
            /// this connection as failed. After a suspension Connected is already true, so only
            /// Suspended changes.
            /// </summary>
            public void OnConnected(Bundle connectionHint)
            {
                ConnectionFailed = false;
                Connected = true;
                Suspended = false;
            }

            public void OnConnectionSuspended(int cause)
            {
                Suspended = true;
            }

            /// <summary>
            /// ConnectionFailed is set before Connected goes false, because the Connected handler
            /// tears down at once and Teardown reads the flag to keep the saved session.
            /// </summary>
            void GoogleApiClient.IOnConnectionFailedListener.OnConnectionFailed(ConnectionResult result)
            {
                ConnectionFailed = true;
                Connected = false;
            }

            [NotifyPropertyChangedInvocator]
            private void OnPropertyChanged([CallerMemberName] string propertyName = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Receives the launch or join result and exposes it as two notifying properties, which
        /// JoinReceiverApplication observes.
        /// </summary>
        private class ApplicationConnectionResultCallback : Java.Lang.Object, IResultCallback, INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;

            private bool applicationStarted;

            public bool ApplicationStarted
            {
                get { return applicationStarted; }
                // Notifies on every assignment, even with an unchanged value, so each result is
                // reported.
                private set
                {
                    applicationStarted = value;
                    OnPropertyChanged();
                }
            }

            private string sessionId;

            public string SessionId
            {
                get { return sessionId; }
                private set
                {
                    if (value == sessionId)
                    {
                        return;
                    }

                    sessionId = value;

                    OnPropertyChanged();
                }
            }

            /// <summary>
            /// Reports ApplicationStarted first and then, only on success, SessionId. The
            /// subscriber treats the first notification as the outcome and the second as the id to
            /// store.
            /// </summary>
            public void OnResult(Java.Lang.Object result)
            {
                var castResult = result.JavaCast<CastClass.IApplicationConnectionResult>();
                var status = castResult.Status;

                ApplicationStarted = status.IsSuccess;

                if (status.IsSuccess)
                {
                    SessionId = castResult.SessionId;
                }
            }

            [NotifyPropertyChangedInvocator]
            private void OnPropertyChanged([CallerMemberName] string propertyName = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
