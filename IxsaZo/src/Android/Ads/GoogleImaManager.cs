/*
 * Wraps the Google IMA SDK to fetch and play audio ads. RequestAd builds a tag URL from the ad
 * size, the ad unit and personalization data, and hands a request to the loader. When the loader
 * reports a loaded manager, that manager becomes the fetching manager, and PlayAd moves it into
 * the playing slot and starts it. A private listener attached to each loaded manager turns IMA ad
 * events into this class's ContentPauseRequested and ContentResumeRequested events and feeds
 * progress to the AudioAdController. While subscribed, the class's own resume handler ends the
 * controller's ad block, hides the companion view and clears the playing slot; after a Completed
 * event, a three-second timer raises a resume unless a Started or ContentResumeRequested event
 * cancels it first.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Views;
using IxsaZo.Android.Ads.CustomVastAds;
using IxsaZo.Android.Views;
using IxsaZo.Ads;
using IxsaZo.Ads.VAST;
using IxsaZo.Api;
using IxsaZo.Logging;
using IxsaZo.Support;
using Com.Appsflyer;
using Com.Google.Ads.Interactivemedia.V3.Api;
using Com.Google.Ads.Interactivemedia.V3.Api.Player;

namespace IxsaZo.Android.Ads
{
    public class GoogleImaManager
    {
        private Context context;
        private CustomImaAdFactory imaAdFactory;
        private IAdsLoader adsLoader;
        private AdsLoaderListenerEvents adsLoaderListener;
        /// <summary>
        /// Manager delivered by the loader and not yet played, or null when nothing is ready. It is
        /// set by the loaded callback and cleared on a load error and when PlayAd takes it.
        /// </summary>
        private IAdsManager fetchingAdsManager;
        /// <summary>
        /// Manager that has been started, or null when idle. AdsLoaderListenerOnAdError checks it
        /// to decide whether a load failure should resume content.
        /// </summary>
        private IAdsManager playingAdsManager;
        private AudioAdCompanionView audioAdView;
        private AudioAdController audioAdController;
        /// <summary>
        /// Token for the most recent stuck-ad timer. EnsureAdsDontGetStuck replaces it each time it
        /// runs, and SignalAdsNotStuck cancels it.
        /// </summary>
        private CancellationTokenSource adTimeoutCts;

        private readonly Logger logger = LogManager.GetLogger("GoogleImaManager");

        /// <summary>
        /// The int is the number of ads in the block, parsed from the ad data. It is 0 when that
        /// value is missing or unparsable.
        /// </summary>
        public event EventHandler<int> ContentPauseRequested;
        public event EventHandler ContentResumeRequested;

        public GoogleImaManager(Context context)
        {
            this.context = context;
            SetupAdsLoader();
            SetupContentPlayer();
            // Because of this subscription, every raise of ContentResumeRequested also resets the
            // ad UI and the playing slot. That includes raises from load errors, manager errors,
            // the timeout and the ad listener. Destroy removes the subscription.
            ContentResumeRequested += GoogleImaManagerOnContentResumeRequested;

            logger.Debug("Created.");
        }

        public AudioAdController AudioAdController => audioAdController;

        /// <summary>
        /// With no fetching manager this is false. If the manager implements IHavePreparedAd, its
        /// flag decides. Any other fetching manager is treated as available.
        /// </summary>
        public bool AdAvailable
        {
            get
            {
                if (fetchingAdsManager == null)
                {
                    logger.Debug("No ad manager fetching ads, no ad available.");
                    return false;
                }
                if (fetchingAdsManager is IHavePreparedAd ad)
                {
                    if (ad.HavePreparedAd)
                    {
                        logger.Debug("Ad Available.");
                    }
                    else
                    {
                        logger.Debug("Have an ad manager fetching ads, but it doesn't have a prepared ad - no ad available.");
                    }
                    return ad.HavePreparedAd;
                }
                logger.Trace("Have ad manager fetching ads, assuming ad available.");
                return true;
            }
        }

        public AudioAdCompanionView AudioAdCompanionView
        {
            get => audioAdView;
            set
            {
                // Points an already assigned VAST manager at the new view, so a manager held by
                // the controller renders into the current container.
                if (AudioAdController.AdsManager is AdsManager vastAdsManager)
                {
                    vastAdsManager.AdContainer = value;
                }

                if (!Equals(audioAdView, value))
                {
                    audioAdView = value;
                }
            }
        }

        public global::Android.App.Activity Activity
        {
            private get;
            set;
        }

        /// <summary>
        /// Null when the context is not an Application. SetupAdsLoader and RequestAd dereference
        /// it, so the constructor needs the Application as its context.
        /// </summary>
        protected IxsaZoApplication App => (context as Application)?.App;

        /// <summary>
        /// Completes once the request is handed to the loader; the outcome arrives later through
        /// the loader's callbacks. For example, a 300x250 position puts 300x250 in both size fields
        /// of the URL and passes "300" and "250" as extra parameters.
        /// </summary>
        public async Task RequestAd(IxsaZoAPI.Channel channel, int numAdsInBlock)
        {
            logger.Debug("Requesting ad...");

            // A null channel, or one without a unit id, falls back to the configured default unit.
            var adUnitId = channel?.AdDfpUnitId ?? Config.Instance.DefaultDfpAdUnit;
            var ads = App.AdManager;
            var width = ads.AudioAdWidthInPixels(ads.AdPositionForCurrentAudioAd);
            var height = ads.AudioAdHeightInPixels(ads.AdPositionForCurrentAudioAd);
            var vastMacrosQueryString = await AdTagUrl(width, height, adUnitId);

            var container = imaAdFactory.CreateAdDisplayContainer();
            container.AdContainer = AudioAdCompanionView;
            var request = imaAdFactory.CreateAdsRequest();
            request.AdTagUrl = vastMacrosQueryString;
            request.AdDisplayContainer = container;
            // The block size and the pixel dimensions travel as string parameters alongside the
            // tag URL.
            request.SetExtraParameter("NumAdsInBlockKey", numAdsInBlock.ToString());
            request.SetExtraParameter("AdWidthInPixelsKey", width.ToString());
            request.SetExtraParameter("AdHeightInPixelsKey", height.ToString());

            adsLoader.RequestAds(request);
        }

        /// <summary>
        /// When no ad is ready, this raises ContentResumeRequested at once so that content keeps
        /// playing. Otherwise it shows the companion view on the UI thread, which is skipped if
        /// Activity is unset, and then starts the fetched manager.
        /// </summary>
        public void PlayAd()
        {
            if (!AdAvailable)
            {
                ContentResumeRequested?.Invoke(this, null);
                return;
            }

            Activity?.RunOnUiThread(() =>
            {
                if (AudioAdCompanionView == null)
                {
                    logger.Warn("PlayAd: don't have a companion view");
                    return;
                }
                AudioAdCompanionView.Visibility = ViewStates.Visible;
            });
            // AdBlockStarting runs before the manager is assigned and started. Its counterpart,
            // AdBlockEnding, runs in the resume handler.
            audioAdController.AdBlockStarting();
            // The same manager goes to the controller and to the playing slot. Fetching is then
            // cleared, so a new request can load the next manager while this one plays.
            audioAdController.AdsManager = playingAdsManager = fetchingAdsManager;
            fetchingAdsManager = null;
            playingAdsManager.Start();
        }

        /// <summary>
        /// Destroys both the playing and the fetching manager when present. It also unhooks the
        /// resume handler, so later resume events no longer reset the ad UI.
        /// </summary>
        public void Destroy()
        {
            logger.Debug("Destroying.");
            ContentResumeRequested -= GoogleImaManagerOnContentResumeRequested;
            playingAdsManager?.Destroy();
            fetchingAdsManager?.Destroy();
        }

        /// <summary>
        /// Runs in the constructor before SetupContentPlayer. The listener's events fire later, as
        /// load results arrive.
        /// </summary>
        private void SetupAdsLoader()
        {
            imaAdFactory = CustomImaAdFactory.Instance;
            adsLoader = imaAdFactory.CreateAdsLoader(context, App.NetworkSettings);
            adsLoaderListener = new AdsLoaderListenerEvents(adsLoader);
            adsLoaderListener.AdsManagerLoaded += AdsLoaderListenerOnAdsManagerLoaded;
            adsLoaderListener.AdError += AdsLoaderListenerOnAdError;
        }

        /// <summary>
        /// Each loaded manager replaces the fetching one, without destroying the previous one, and
        /// gets its own event listener, which also calls Init on it.
        /// </summary>
        private void AdsLoaderListenerOnAdsManagerLoaded(object sender, IAdsManagerLoadedEvent e)
        {
            var adsMan = e.AdsManager;
            fetchingAdsManager = adsMan;
            AdsEventListener.InitForAdsManager(adsMan, this);
        }

        private void AdsLoaderListenerOnAdError(object sender, IAdErrorEvent e)
        {
            logger.Error("Failed to load IMA Ad Request: {0}", e?.Error);

            // A failed load leaves nothing to play, so AdAvailable reports false until the next
            // successful load.
            fetchingAdsManager = null;

            // If we have no adsManager to be playing at the moment, then we must have just
            // gotten a fetch error, so we can release control up to play more content.
            if (playingAdsManager == null)
            {
                logger.Debug("We have no playing manager, and ads failed to load, resumeing playback.");
                ContentResumeRequested?.Invoke(this, null);
            }
        }

        // VAST at least should signal back to us that the adManager is finished, audioAdController.Dynamic does not.
        // Not the greatest experience, but the audio ads stuck loop is hella frustrating.
        static readonly TimeSpan AdTimeoutDelay = TimeSpan.FromSeconds(3);
        /// <summary>
        /// Declared async void, so callers do not wait for the delay. If the delay finishes
        /// uncancelled, content resumes. Cancellation surfaces as TaskCanceledException and is only
        /// traced. Example: Completed arrives at 0s and no ContentResumeRequested or Started
        /// follows; at 3s the timer raises the resume.
        /// </summary>
        private async void EnsureAdsDontGetStuck()
        {
            adTimeoutCts = new CancellationTokenSource();
            var timeoutProvider = Task.Delay(AdTimeoutDelay, adTimeoutCts.Token);

            try
            {
                await timeoutProvider;

                logger.Warn("AdManager failure, resuming play.");
                ContentResumeRequested?.Invoke(this, null);
            }
            catch (TaskCanceledException ex)
            {
                // This should be intended behavior from token signals inside of IAdsManager events.
                logger.Trace("AdManager has succeeded, cancelling timeout with message {0}", ex.Message);
            }
            catch (Exception ex)
            {
                logger.ErrorException("Unhandled exception while waiting for ad timeout.", ex);
            }
        }

        /// <summary>
        /// Does nothing before any timer exists or once the token is already cancelled. It only
        /// affects the most recent timer.
        /// </summary>
        private void SignalAdsNotStuck()
        {
            if (adTimeoutCts == null) return;
            if (!adTimeoutCts.IsCancellationRequested)
            {
                adTimeoutCts.Cancel();
            }
        }

        /// <summary>
        /// Adapts the Play services advertising info to the base class that produces
        /// DfpQueryString. With null info, the device id is null and LimitAdTracking defaults to
        /// true.
        /// </summary>
        private class AdPersonalizationInfo : AdPersonalizationInfoBase
        {
            private readonly global::Android.Gms.Ads.Identifier.AdvertisingIdClient.Info adInfo;

            public AdPersonalizationInfo(global::Android.Gms.Ads.Identifier.AdvertisingIdClient.Info adInfo, bool personalizedAdsEnabled)
            {
                this.adInfo = adInfo;
                PersonalizedAdsEnabled = personalizedAdsEnabled;
            }

            public override string ResettableDeviceId => adInfo?.Id;

            public override bool LimitAdTracking => adInfo?.IsLimitAdTrackingEnabled ?? true;

            public override bool PersonalizedAdsEnabled { get; }

            public override DeviceIdType DeviceIdType => DeviceIdType.adid;
        }

        private void SetupContentPlayer()
        {
            audioAdController = new AudioAdController(context);
        }

        /// <summary>
        /// Waits for the app to be ready before reading preferences. Personalization counts as off
        /// when the preferences are missing. The personalization query string is appended as-is to
        /// the end of the URL.
        /// </summary>
        private async Task<string> AdTagUrl(int width, int height, string adUnitId)
        {
            await App.WaitForReady();
            var adInfo = await GetAdvertisingIdInfoAsync();
            var personalizeAds = App.DataPreferences?.PersonalizeAds ?? false;
            var personalizationQueryString = new AdPersonalizationInfo(adInfo, personalizeAds).DfpQueryString;
            return string.Format("https://pubads.g.doubleclick.net/gampad/ads?sz={0}x{1}&iu=/NETWORK_CODE/{2}&ciu_szs={3}x{4}&impl=s&gdfp_req=1&env=vp&output=vast&unviewed_position_start=1{5}",
                width, height, adUnitId, width, height, personalizationQueryString);
        }

        /// <summary>
        /// The Play services lookup is blocking, so it runs on a thread-pool thread. The three
        /// listed Play services failures are logged and yield null; any other exception propagates
        /// through the returned task.
        /// </summary>
        private async Task<global::Android.Gms.Ads.Identifier.AdvertisingIdClient.Info> GetAdvertisingIdInfoAsync()
        {
            return await Task.Run(() =>
            {
                global::Android.Gms.Ads.Identifier.AdvertisingIdClient.Info adInfo = null;
                try
                {
                    adInfo = global::Android.Gms.Ads.Identifier.AdvertisingIdClient.GetAdvertisingIdInfo(context);
                }
                catch (System.IO.IOException ex)
                {
                    logger.ErrorException("Unrecoverable error connecting to Google Play services (e.g., the old version of the service doesn't support getting AdvertisingId).", ex);
                }
                catch (global::Android.Gms.Common.GooglePlayServicesNotAvailableException ex)
                {
                    logger.ErrorException("Google Play services is not available entirely.", ex);
                }
                catch (global::Android.Gms.Auth.GooglePlayServicesAvailabilityException ex)
                {
                    logger.ErrorException("Encountered a recoverable error connecting to Google Play services.", ex);
                }
                return adInfo;
            });
        }

        /// <summary>
        /// The view is hidden through the activity that owns the view's context. This step is
        /// skipped when there is no view or its context is not an Activity.
        /// </summary>
        private void GoogleImaManagerOnContentResumeRequested(object sender, EventArgs e)
        {
            audioAdController.AdBlockEnding();
            (AudioAdCompanionView?.Context as global::Android.App.Activity)?.RunOnUiThread(() =>
            {
                AudioAdCompanionView.Visibility = ViewStates.Gone;
            });
            playingAdsManager = null;
        }

        // Helper Classes

        private class AdsEventListener : Java.Lang.Object, IAdEventAdEventListener, IAdErrorEventAdErrorListener
        {
            /// <summary>
            /// Owning manager, used to raise its events and reach its private state from inside IMA
            /// callbacks.
            /// </summary>
            private readonly GoogleImaManager googleImaManager;
            private readonly IAdsManager adsManager;

            /// <summary>
            /// Registers itself for both ad events and ad errors before calling Init on the
            /// manager.
            /// </summary>
            private AdsEventListener(GoogleImaManager googleImaManager, IAdsManager adsManager)
            {
                this.googleImaManager = googleImaManager;
                this.adsManager = adsManager;
                adsManager.AddAdEventListener(this);
                adsManager.AddAdErrorListener(this);
                adsManager.Init();
            }

            /// <summary>
            /// The new listener is not stored here; it stays reachable through the manager's
            /// listener registrations.
            /// </summary>
            public static void InitForAdsManager(IAdsManager adsManager, GoogleImaManager googleImaManager)
            {
                new AdsEventListener(googleImaManager, adsManager);
            }

            public void OnAdEvent(IAdEvent eventArgs)
            {
                // Progress events are left out of the debug log to keep the frequent ticks out of
                // it.
                if (eventArgs.Type != AdEventAdEventType.AdProgress)
                {
                    googleImaManager.logger.Debug("OnAdEvent: {0}", eventArgs.Type);
                }

                if (eventArgs.Type == AdEventAdEventType.ContentPauseRequested)
                {
                    int numAdsInBlock = 0;
                    // A missing key or null AdData leaves the count at 0. For example, "3" gives a
                    // block size of 3.
                    int.TryParse(eventArgs.AdData?["NumAdsQueuedInManager"], out numAdsInBlock);
                    googleImaManager.ContentPauseRequested?.Invoke(googleImaManager, numAdsInBlock);

                    return;
                }
                if (eventArgs.Type == AdEventAdEventType.Completed)
                {
                    // Clears the playing slot and starts the stuck-ad timer. A following
                    // ContentResumeRequested or Started event is what cancels that timer.
                    googleImaManager.AudioAdController.AdsManager = googleImaManager.playingAdsManager = null;
                    googleImaManager.EnsureAdsDontGetStuck();
                    return;
                }
                if (eventArgs.Type == AdEventAdEventType.ContentResumeRequested)
                {
                    googleImaManager.SignalAdsNotStuck();
                    googleImaManager.logger.Debug("Resume after ad completed.");

                    googleImaManager.ContentResumeRequested?.Invoke(googleImaManager, null);
                    LogAnalyticsAudioAdBlockCompleted();

                    return;
                }
                if (eventArgs.Type == AdEventAdEventType.AdProgress)
                {
                    var adProgress = adsManager.AdProgress;
                    // Updates are skipped while the SDK reports the time as not ready.
                    if (adProgress != VideoProgressUpdate.VideoTimeNotReady)
                    {
                        googleImaManager.AudioAdController.UpdateAdTimeInformation(adProgress.CurrentTime, adProgress.Duration);
                    }
                }

                // Reached by AdProgress too, since that branch has no return; only Started passes
                // this test.
                if (eventArgs.Type == AdEventAdEventType.Started)
                {
                    googleImaManager.SignalAdsNotStuck();
                    // If Completed already cleared the slot, this manager is reattached so the
                    // next ad in the same break still reaches the controller.
                    if (googleImaManager.playingAdsManager == null)
                    {
                        // Backup condition if we have an ad break that somehow has multiple ads in each break.
                        googleImaManager.playingAdsManager = adsManager;
                        googleImaManager.AudioAdController.AdsManager = adsManager;
                    }
                }
            }

            /// <summary>
            /// Records block completion with two analytics services; no extra event properties are
            /// sent.
            /// </summary>
            private void LogAnalyticsAudioAdBlockCompleted()
            {
                FlurryHelper.AudioAdBlockCompletedEvent.LogEvent();
                var audioAdBlockCompletedMessage = new Dictionary<string, Java.Lang.Object>();
                AppsFlyerLib.Instance.TrackEvent(googleImaManager.context, "audio_ad_block_completed", audioAdBlockCompletedMessage);
            }

            /// <summary>
            /// Any manager error resumes content, which also runs the reset handler that hides the
            /// view and clears the playing slot.
            /// </summary>
            public void OnAdError(IAdErrorEvent errorArgs)
            {
                googleImaManager.logger.Error("AdsManager failed: {0}", errorArgs?.Error?.Message);
                googleImaManager.ContentResumeRequested?.Invoke(googleImaManager, null);
            }
        }
    }
}
