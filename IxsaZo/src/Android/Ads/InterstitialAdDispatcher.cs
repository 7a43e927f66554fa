/*
 * Coordinates MoPub video interstitials and Google IMA audio ads around radio tune-in and
 * midrolls. RadioTuneIn stores the tune-in bundle and picks one of three paths: a ready
 * interstitial preroll, an audio preroll, or tuning in straight away. The stored bundle is played
 * later by TuneInAfterPreroll, either when the interstitial is dismissed or when IMA asks for
 * content to resume. The activity lifecycle methods forward to MoPub and keep the current
 * activity; OnCreate requests SDK initialization, and its callback OnInitializationFinished builds
 * the interstitial adapter and starts preloading. For midrolls, AdManager calls ShowMidrollAd,
 * which queues MidrollDialogFragment, and that dialog calls back into TryPlayMidroll.
 */
using System;
using System.Threading.Tasks;
using System.Threading;

using IxsaZo.Api;
using IxsaZo.Android.Activities;
using IxsaZo.Android.UI;
using IxsaZo.Ads;
using IxsaZo.Logging;
using IxsaZo.Ads.VAST;
using IxsaZo.Playback;
using IxsaZo.Support;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Widget;
using Android.Views;
using Android.Views.InputMethods;
using Android.Support.V4.App;

using MoPub.Common;
using MoPub.MobileAds;

using Com.Google.Ads.Interactivemedia.V3.Api;

using Microsoft.AppCenter.Crashes;

namespace IxsaZo.Android.Ads
{
    /// <summary>
    /// Also serves as AdManager's interstitial controller; the constructor registers itself there,
    /// so AdManager's ad calls arrive here.
    /// </summary>
    public class InterstitialAdDispatcher : Java.Lang.Object, ISdkInitializationListener, IInterstitialAdController
    {
        readonly Logger logger = LogManager.GetLogger(nameof(InterstitialAdDispatcher));

        readonly AdManager adManager;
        readonly AudioPlayer audioPlayer;

        /// <summary>
        /// Both timers are created stopped. Once started, they fire every five minutes on a
        /// thread-pool thread.
        /// </summary>
        readonly Timer preloadCheckTimer;
        readonly Timer audioCachingTimer;
        readonly TimeSpan timeBetweenPreloadChecks = TimeSpan.FromMinutes(5);

        readonly Context context;
        GoogleImaManager googleImaManager;
        MainActivity mainActivity;
        MoPubInterstitialAdapter moPubInterstitial;
        /// <summary>
        /// Set when an interstitial is shown during a video midroll and cleared on dismissal. While
        /// it is set, ShowMidrollAd will not queue another midroll.
        /// </summary>
        bool midrollAdInProgress;
        /// <summary>
        /// Set when an interstitial preroll is shown and cleared in TuneInAfterPreroll. While it is
        /// set, preloading is skipped.
        /// </summary>
        bool prerollPlaying;
        AudioPlayer.PlayChannelBundle afterPrerollTuneIn;
        /// <summary>
        /// Set when an audio preroll starts and consumed by the IMA content-resume handler, which
        /// then tunes in to the stored bundle.
        /// </summary>
        bool shouldTuneInAfterPreroll;
        /// <summary>
        /// Stops LoadInterstitialAd from starting a second load while one is awaited.
        /// </summary>
        bool loadingInterstitial;
        /// <summary>
        /// Becomes true after the first SDK initialization, so that a later OnCreate can restart
        /// preloading at once.
        /// </summary>
        bool initialized;

        public InterstitialAdDispatcher(Context context, AdManager adManager, AudioPlayer audioPlayer)
        {
            this.context = context;
            this.adManager = adManager;
            this.adManager.InterstitialAdController = this;

            this.audioPlayer = audioPlayer;
            googleImaManager = new GoogleImaManager(context);
            googleImaManager.ContentPauseRequested += GoogleImaManagerOnContentPauseRequested;
            googleImaManager.ContentResumeRequested += GoogleImaManagerOnContentResumeRequested;

            // With Timeout.InfiniteTimeSpan as the due time, neither timer fires until Change is
            // called. Preloading therefore never runs before OnInitializationFinished has created
            // moPubInterstitial.
            preloadCheckTimer = new Timer(PreloadInterstitialAdIfNeeded, null, Timeout.InfiniteTimeSpan, timeBetweenPreloadChecks);
            audioCachingTimer = new Timer(CacheAudioAdIfNeeded, null, Timeout.InfiniteTimeSpan, timeBetweenPreloadChecks);
        }

        public bool MidrollDialogIsShown { get; set; }

        IxsaZoApplication App => (context as Application).App;

        public GoogleImaManager GoogleImaManager => googleImaManager;

        /// <summary>
        /// Called on tune-in. moPubInterstitial is only assigned in OnInitializationFinished;
        /// before MoPub initializes, no video preroll is ready.
        /// </summary>
        public void RadioTuneIn(AudioPlayer.PlayChannelBundle tuneInBundle)
        {
            // The bundle is stored first so that every branch below, including an ad that ends
            // later, tunes in with it.
            afterPrerollTuneIn = tuneInBundle;

            // The null-conditional yields null before MoPub initialization, and null is not true,
            // so until the adapter exists the audio or direct path is taken.
            if (!adManager.ShouldPlayVideoPreroll || moPubInterstitial?.IsReady != true)
            {
                if (adManager.ShouldPlayAudioPrerollDisregardingVideoAd)
                {
                    logger.Debug($"{nameof(RadioTuneIn)}: No video prerolls (or not ready), but audio preroll available.");
                    PlayAudioAdBlock(forPreroll: true);
                }
                else
                {
                    logger.Debug($"{nameof(RadioTuneIn)}: No video or audio preroll.");
                    TuneInAfterPreroll();
                }
            }
            else
            {
                logger.Info($"{nameof(RadioTuneIn)}: Showing a preroll (Interstitial).");

                // The order matters: prerollPlaying stops the preload timer from loading during
                // the ad, audio stops before the interstitial covers the screen, and tune-in waits
                // for the dismissal handler.
                prerollPlaying = true;
                adManager.InitiateVideoPreroll();
                audioPlayer.Stop();
                moPubInterstitial.Show();
            }
        }

        #region Activity Lifecycle Callbacks
        public void OnInitializationFinished()
        {
            logger.Info("MoPub SDK initialization finished");

            Point size = new Point();
            // Fills size with the display size in pixels. For a 1080 by 1920 screen the keywords
            // become "w:1080,h:1920,bundle:" followed by the package name.
            mainActivity.WindowManager.DefaultDisplay.GetSize(size);
            var interstitial = new MoPubInterstitial(mainActivity, Config.Instance.MoPubInterstitialAdUnitId)
            {
                Keywords = $"w:{size.X},h:{size.Y},bundle:{mainActivity.PackageName}"
            };

            logger.Debug("Mopub interstitial keywords: {0}", interstitial.Keywords);

            // A recreated activity initializes again; the interstitial bound to the old one goes.
            moPubInterstitial?.Destroy();
            moPubInterstitial = new MoPubInterstitialAdapter(interstitial);
            moPubInterstitial.InterstitialShown += MoPubInterstitialOnInterstitialShown;
            moPubInterstitial.InterstitialFailed += MoPubInterstitialOnInterstitialFailed;
            moPubInterstitial.InterstitialDismissed += MoPubInterstitialOnInterstitialDismissed;

            // Starting the timer with a zero due time also fires it at once on a pool thread,
            // alongside the direct call below. While a load is pending, loadingInterstitial and
            // the adapter's pending task make the extra call start no second load.
            preloadCheckTimer.Change(TimeSpan.Zero, timeBetweenPreloadChecks);
            PreloadInterstitialAdIfNeeded();

            // If these flags are still set from before the activity was recreated, the dismissal
            // handler is run by hand so that audio or tune-in resumes and the flags clear.
            if (midrollAdInProgress || adManager.VideoPrerollInProgress)
            {
                logger.Warn("Activity was destroyed during midroll or preroll interstitial, assuming ad over");
                MoPubInterstitialOnInterstitialDismissed();
            }

            initialized = true;
        }
        public void OnCreate(MainActivity activity)
        {
            mainActivity = activity;

            // Request to initialize the MoPub SDK
            var sdkConfiguration = new SdkConfiguration.Builder(Config.Instance.MoPubInterstitialAdUnitId).Build();
            // Passes this as the listener, so OnInitializationFinished runs once the SDK is ready.
            MoPub.Common.MoPub.InitializeSdk(mainActivity, sdkConfiguration, this);
            MoPub.Common.MoPub.OnCreate(activity);

            googleImaManager.Activity = activity;

            // Only after an earlier initialization: this restarts the preloading that OnDestroy
            // stopped, using the adapter that already exists.
            if (initialized)
            {
                preloadCheckTimer.Change(TimeSpan.Zero, timeBetweenPreloadChecks);
                PreloadInterstitialAdIfNeeded();
            }
        }

        public void OnDestroy(MainActivity activity)
        {
            // Each lifecycle method stores the activity it receives, so dialogs and toasts use the
            // most recent one.
            mainActivity = activity;
            MoPub.Common.MoPub.OnDestroy(activity);
            // Stops both the due time and the period, so no preload check runs until OnCreate or
            // OnInitializationFinished restarts the timer.
            preloadCheckTimer.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
        }

        public void OnStart(MainActivity activity)
        {
            mainActivity = activity;
            MoPub.Common.MoPub.OnStart(activity);
        }

        public void OnRestart(MainActivity activity)
        {
            mainActivity = activity;
            MoPub.Common.MoPub.OnRestart(activity);
        }

        public void OnStop(MainActivity activity)
        {
            mainActivity = activity;
            MoPub.Common.MoPub.OnStop(activity);
        }

        public void OnResume(MainActivity activity)
        {
            mainActivity = activity;
            MoPub.Common.MoPub.OnResume(activity);
        }

        public void OnPause(MainActivity activity)
        {
            mainActivity = activity;
            MoPub.Common.MoPub.OnPause(activity);
        }
        #endregion

        /// <summary>
        /// Relies on OnInitializationFinished having created moPubInterstitial. When no
        /// interstitial is ready, AdBannerDialogFragment is shown instead. The method returns true
        /// in both cases.
        /// </summary>
        public bool ShowMidrollDialog()
        {
            logger.Info("Showing midroll dialog");

            if (!moPubInterstitial.IsReady)
            {
                var noAdBannerDialog = new AdBannerDialogFragment();
                noAdBannerDialog.Show(mainActivity.SupportFragmentManager);
                return true;
            }

            var midrollDialog = new MidrollDialogFragment();
            midrollDialog.Show(mainActivity.SupportFragmentManager);
            return true;
        }

        /// <summary>
        /// Called from the midroll dialog's watch button. It returns false and plays nothing when
        /// no interstitial is ready, so PlayMidroll's exception is not reached from here.
        /// </summary>
        public bool TryPlayMidroll()
        {
            if (moPubInterstitial.IsReady)
            {
                PlayMidroll();
                return true;
            }
            
            logger.Warn("No Mopub interstitial ready, not playing midroll.");
            return false;    
        }

        /// <summary>
        /// Does nothing unless AdManager wants a video midroll. Audio stops before the dialog is
        /// queued. MidrollDialogIsShown is set here and cleared by the fragment's OnDismiss.
        /// </summary>
        void InitiateMidroll()
        {
            if (!adManager.ShouldPlayVideoMidroll)
            {
                return;
            }
            
            adManager.InitiateVideoMidroll();
            audioPlayer.Stop();

            logger.Info($"{nameof(InitiateMidroll)}: queueing midroll dialog");
            MidrollDialogIsShown = true;
            DialogManager.Instance.LaunchDialogNext(DialogManager.DialogType.MidrollAd, null);
        }

        /// <summary>
        /// The unused stateInfo parameter lets this method serve directly as the timer callback.
        /// The checks return early when prerolls are off, when an ad is already loaded, or while a
        /// preroll is playing.
        /// </summary>
        void PreloadInterstitialAdIfNeeded(object stateInfo = null)
        {
            if (!adManager.ShouldPlayVideoPreroll)
            {
                return;
            }
            if (moPubInterstitial.IsReady)
            {
                logger.Debug("Already have interstitial preloaded, not loading again");
                return;
            }
            if (prerollPlaying)
            {
                return;
            }

            logger.Info("Attempting to preload interstitial for potential preroll");
            LoadInterstitialAd();
        }

        /// <summary>
        /// The timer callback for audio: it requests preroll-sized audio ads only when AdManager
        /// wants an audio preroll.
        /// </summary>
        void CacheAudioAdIfNeeded(object stateInfo = null)
        {
            if (adManager.ShouldPlayAudioPreroll)
                CacheAudioAd(adManager, true);
        }
        
        /// <summary>
        /// A null bundle means there is nothing to tune in to. After playing, the bundle is cleared
        /// so that a second ad-end signal does not tune in again.
        /// </summary>
        void TuneInAfterPreroll()
        {
            if (afterPrerollTuneIn == null)
            {
                logger.Warn("TuneInAfterPreroll: don't have afterPrerollTuneIn bundle, not tuning in");
                return;
            }

            prerollPlaying = false;
            audioPlayer.PlayChannel(afterPrerollTuneIn);
            afterPrerollTuneIn = null;
        }

        /// <summary>
        /// The awaited result is true when an ad is ready after loading and false on no-fill.
        /// Cancellation and other load failures arrive as the two caught exceptions. The finally
        /// block clears loadingInterstitial in every outcome, so the next check can load again.
        /// </summary>
        async void LoadInterstitialAd()
        {
            if (loadingInterstitial)
            {
                return;
            }

            try
            {
                logger.Debug("LoadInterstitialAd: About to load an interstitial ad");
                loadingInterstitial = true;
                var haveAd = await moPubInterstitial.LoadAd();
                logger.Debug("LoadInterstitialAd: Have ad: {0}", haveAd);
            }
            catch (OperationCanceledException)
            {
                logger.Warn("LoadInterstitialAd: Canceled while loading interstitial");
            }
            catch (MoPubInterstitialAdapter.MoPubInterstitialFailedException e)
            {
                logger.Warn("LoadInterstitialAd: Exception while loading interstitial: {0}", e.ErrorCode);
            }
            finally
            {
                loadingInterstitial = false;
            }
        }

        /// <summary>
        /// Throws when nothing is loaded; callers such as TryPlayMidroll check IsReady first.
        /// </summary>
        void PlayMidroll()
        {
            if (moPubInterstitial.IsReady)
            {
                logger.Info("PlayMidroll: Showing interstitial");
                moPubInterstitial.Show();
                return;
            }
           
            throw new Java.Lang.IllegalStateException("Attempted to play midroll when no interstitial was loaded");
        }

        void PlayAudioAdBlock(bool forPreroll)
        {
            logger.Debug("PlayAudioAdBlock");

            // With nothing cached, this only requests ads; no ad plays on this call, and a preroll's
            // tune-in goes ahead without one.
            if (!googleImaManager.AdAvailable)
            {
                logger.Debug("PlayAudioAdBlock: no AdAvailable, calling CacheAudioAd");
                CacheAudioAd(adManager, forPreroll);
                if (forPreroll)
                {
                    TuneInAfterPreroll();
                }
                return;
            }

            // For a preroll, shouldTuneInAfterPreroll makes the IMA content-resume handler tune in
            // to the stored bundle once the audio ads finish.
            if (forPreroll)
            {
                logger.Debug("PlayAudioAdBlock: initiating audio ad preroll");

                shouldTuneInAfterPreroll = true;
                adManager.InitiateAudioPreroll();
            }
            else
            {
                logger.Debug("PlayAudioAdBlock: initiating audio ad midroll");
                adManager.InitiateAudioMidroll();
            }

            // Radio playback stops before IMA starts the cached ad.
            audioPlayer.Stop();

            googleImaManager.PlayAd();
        }

        #region IInterstitialAdController
        /// <summary>
        /// The manager argument is ignored. A second request while a midroll interstitial is still
        /// showing is dropped.
        /// </summary>
        public void ShowMidrollAd(AdManager manager)
        {
            if (!midrollAdInProgress)
            {
                InitiateMidroll();
            }
        }

        /// <summary>
        /// Requests only when nothing is cached. The count comes from AdManager for the given
        /// position: if AudioAdsPerAdBlock returns 2 for a preroll, two ads are requested for the
        /// current channel.
        /// </summary>
        public void CacheAudioAd(AdManager manager, bool forPreroll)
        {
            if (!GoogleImaManager.AdAvailable)
            {
                var numAds = manager.AudioAdsPerAdBlock(forPreroll
                    ? IxsaZoAPI.AdBlock.AdPosition.Preroll
                    : IxsaZoAPI.AdBlock.AdPosition.Midroll);

                logger.Info($"Requesting {numAds} ads from GoogleImaManager...");

                GoogleImaManager.RequestAd(audioPlayer.CurrentChannel, numAds);
            }
        }

        /// <summary>
        /// The comparison with false holds only when the adapter exists and has no ad, so nothing
        /// is loaded before MoPub initialization.
        /// </summary>
        public void CacheVideoAd(AdManager manager)
        {
            if (moPubInterstitial?.IsReady == false)
            {
                LoadInterstitialAd();
            }
        }

        public void PlayAudioAd(AdManager manager, bool preroll)
        {
            PlayAudioAdBlock(preroll);
        }

        public void VideoMidrollImminent(AdManager manager)
        {
            logger.Debug("AdManager VideoMidrollImminent");

            logger.Debug("Triggering VideoMidrollImminent");
            audioPlayer.TriggerAdImminent();
        }

        /// <summary>
        /// Unlike the video case, the imminent signal is sent only when an IMA audio ad is already
        /// cached.
        /// </summary>
        public void AudioAdImminent(AdManager manager)
        {
            logger.Debug("AdManager AudioAdImminent");

            if (GoogleImaManager.AdAvailable)
            {
                logger.Debug("Triggering AudioAdImminent");

                audioPlayer.TriggerAdImminent();
            }
        }
        #endregion

        void GoogleImaManagerOnContentPauseRequested(object sender, int numAdsQueued)
        {
        }

        void GoogleImaManagerOnContentResumeRequested(object sender, EventArgs e)
        {
            // Read before AudioAdFinished records the finish, so the check below sees whether an
            // audio ad was playing.
            var anyAudioAdPlaying = adManager.AnyAudioAdPlaying;
            adManager.AudioAdFinished();

            // If the player is idle and no audio ad was playing, there is nothing to resume.
            if (audioPlayer.IsIdle && !anyAudioAdPlaying)
            {
                return;
            }

            // When the audio ad controller starts no new content, the current stream resumes
            // instead.
            if (!googleImaManager.AudioAdController.PlayNewContentIfNeeded())
            {
                audioPlayer.Play();
            }

            // After the audio preroll the flag is cleared first, then the stored bundle is played,
            // so this runs only once per preroll.
            if (shouldTuneInAfterPreroll)
            {
                shouldTuneInAfterPreroll = false;
                TuneInAfterPreroll();
            }
        }

        /// <summary>
        /// The defaulted parameters let OnInitializationFinished call this directly. A finished
        /// midroll shows a thank-you toast, a video preroll ends and tunes in, and any other
        /// dismissal just resumes the player. midrollAdInProgress is cleared last, after the checks
        /// that read it.
        /// </summary>
        void MoPubInterstitialOnInterstitialDismissed(object sender = null, MoPubInterstitial.InterstitialDismissedEventArgs args = null)
        {
            if (midrollAdInProgress)
            {
                logger.Info("Interstitial ad dismissed");
                Toast.MakeText(mainActivity, mainActivity.Resources.GetString(Resource.String.midroll_thanks), ToastLength.Long).Show();
            }

            if (adManager.VideoPrerollInProgress)
            {
                logger.Info("Preroll ad dismissed, starting music from tune-in bundle");
                adManager.VideoPrerollFinished();
                TuneInAfterPreroll();
            }
            else
            {
                logger.Debug("Ad dismissed, Starting audio player normally");
                audioPlayer.Play();
            }

            midrollAdInProgress = false;
        }

        void MoPubInterstitialOnInterstitialFailed(object sender, MoPubInterstitial.InterstitialFailedEventArgs args)
        {
            logger.Warn("MoPub Interstitial failed");
            logger.Warn("Failed to load interstitial: " + args.P1?.ToString());
        }

        /// <summary>
        /// At show time, a video midroll is marked as in progress and reported finished to
        /// AdManager. The later dismissal then reads midrollAdInProgress to show the thank-you
        /// toast.
        /// </summary>
        void MoPubInterstitialOnInterstitialShown(object sender, MoPubInterstitial.InterstitialShownEventArgs interstitialShownEventArgs)
        {
            logger.Info("Showing interstitial ad.");

            if (adManager.VideoMidrollInProgress)
            {
                midrollAdInProgress = true;
                adManager.VideoMidrollFinished();
            }
        }

        #region MoPubInterstitialAdapter
        /// <summary>
        /// Wraps one MoPubInterstitial, re-raises its events, and turns its callback-based loading
        /// into a Task&lt;bool&gt;. At most one load task is pending at a time, held in
        /// loadInterstitialTaskCs.
        /// </summary>
        class MoPubInterstitialAdapter
        {
            public event EventHandler<MoPubInterstitial.InterstitialClickedEventArgs> InterstitialClicked;
            public event EventHandler<MoPubInterstitial.InterstitialDismissedEventArgs> InterstitialDismissed;
            public event EventHandler<MoPubInterstitial.InterstitialFailedEventArgs> InterstitialFailed;
            public event EventHandler<MoPubInterstitial.InterstitialLoadedEventArgs> InterstitialLoaded;
            public event EventHandler<MoPubInterstitial.InterstitialShownEventArgs> InterstitialShown;

            public bool IsReady => moPubInterstitial.IsReady;

            readonly MoPubInterstitial moPubInterstitial;
            /// <summary>
            /// LoadAd can be called from a timer thread, so Load is posted to the main looper
            /// through this handler.
            /// </summary>
            readonly Handler mainThreadHandler;
            TaskCompletionSource<bool> loadInterstitialTaskCs;

            public MoPubInterstitialAdapter(MoPubInterstitial moPubInterstitial)
            {
                this.moPubInterstitial = moPubInterstitial;
                mainThreadHandler = new Handler(Looper.MainLooper);
                moPubInterstitial.InterstitialLoaded += MoPubInterstitialOnInterstitialLoaded;
                moPubInterstitial.InterstitialShown += MoPubInterstitialOnInterstitialShown;
                moPubInterstitial.InterstitialClicked += MoPubInterstitialOnInterstitialClicked;
                moPubInterstitial.InterstitialFailed += MoPubInterstitialOnInterstitialFailed;
                moPubInterstitial.InterstitialDismissed += MoPubInterstitialOnInterstitialDismissed;
            }

            public void Destroy()
            {
                moPubInterstitial.Destroy();
                // A destroyed interstitial reports no more, so a pending load ends as cancelled.
                loadInterstitialTaskCs?.TrySetCanceled();
                loadInterstitialTaskCs = null;

                moPubInterstitial.InterstitialLoaded -= MoPubInterstitialOnInterstitialLoaded;
                moPubInterstitial.InterstitialShown -= MoPubInterstitialOnInterstitialShown;
                moPubInterstitial.InterstitialClicked -= MoPubInterstitialOnInterstitialClicked;
                moPubInterstitial.InterstitialFailed -= MoPubInterstitialOnInterstitialFailed;
                moPubInterstitial.InterstitialDismissed -= MoPubInterstitialOnInterstitialDismissed;
            }

            public void Show()
            {
                moPubInterstitial.Show();
            }

            /// <summary>
            /// While a load is pending, every caller gets the same task. If an ad is already ready,
            /// a task completed with true is returned and the field is cleared at once. Otherwise
            /// Load is posted, and the Loaded or Failed handler completes the task.
            /// </summary>
            public Task<bool> LoadAd()
            {
                if (loadInterstitialTaskCs != null)
                {
                    return loadInterstitialTaskCs.Task;
                }

                loadInterstitialTaskCs = new TaskCompletionSource<bool>();

                if (moPubInterstitial.IsReady)
                {
                    loadInterstitialTaskCs.SetResult(true);
                    var ret = loadInterstitialTaskCs.Task;
                    loadInterstitialTaskCs = null;
                    return ret;
                }

                mainThreadHandler.Post(() => { moPubInterstitial.Load(); });

                return loadInterstitialTaskCs.Task;
            }

            void MoPubInterstitialOnInterstitialDismissed(object sender, MoPubInterstitial.InterstitialDismissedEventArgs args)
            {
                InterstitialDismissed?.Invoke(sender, args);
            }
                
            void MoPubInterstitialOnInterstitialShown(object sender, MoPubInterstitial.InterstitialShownEventArgs args)
            {
                InterstitialShown?.Invoke(sender, args);
            }

            void MoPubInterstitialOnInterstitialLoaded(object sender, MoPubInterstitial.InterstitialLoadedEventArgs args)
            {
                // The field is cleared before the event is re-raised, so a handler that calls
                // LoadAd starts a fresh load.
                loadInterstitialTaskCs?.SetResult(moPubInterstitial.IsReady);
                loadInterstitialTaskCs = null;
                
                InterstitialLoaded?.Invoke(sender, args);
            }

            void MoPubInterstitialOnInterstitialFailed(object sender, MoPubInterstitial.InterstitialFailedEventArgs args)
            {
                var errorCode = args.P1;

                // No-fill codes complete with false, since having no ad is an ordinary result.
                // Cancelled cancels the task, which surfaces as OperationCanceledException when
                // awaited. Any other code faults the task with the error code. These outcomes
                // match the catch blocks in LoadInterstitialAd.
                if (errorCode == MoPubErrorCode.NetworkNoFill || errorCode == MoPubErrorCode.NoFill || errorCode == MoPubErrorCode.VideoNotAvailable)
                {
                    loadInterstitialTaskCs?.SetResult(false);
                }
                else if (errorCode == MoPubErrorCode.Cancelled)
                {
                    loadInterstitialTaskCs?.SetCanceled();
                }
                else
                {
                    loadInterstitialTaskCs?.SetException(new MoPubInterstitialFailedException("Failed to load interstitial", args.P1));
                }

                loadInterstitialTaskCs = null;

                InterstitialFailed?.Invoke(sender, args);
            }

            void MoPubInterstitialOnInterstitialClicked(object sender, MoPubInterstitial.InterstitialClickedEventArgs args)
            {
                InterstitialClicked?.Invoke(sender, args);
            }
            
            /// <summary>
            /// Carries the MoPub error code so the caller can log it.
            /// </summary>
            public class MoPubInterstitialFailedException : Exception
            {
                public MoPubInterstitialFailedException(string message, MoPubErrorCode errorCode) : base(message)
                {
                    ErrorCode = errorCode;
                }
                public MoPubErrorCode ErrorCode { get; }
            }
        }
        #endregion
    }

    /// <summary>
    /// A midroll prompt with two buttons: one plays the ready interstitial through TryPlayMidroll,
    /// the other goes to the Premium route. madeChoice records whether either button was used
    /// before the dialog closed.
    /// </summary>
    public class MidrollDialogFragment : BaseDialogFragment
    {
        readonly IxsaZo.Android.Activities.MainActivity activity;
        readonly Logger logger = LogManager.GetLogger(nameof(MidrollDialogFragment));

        AlertDialog dialog;
        bool madeChoice;

        public MidrollDialogFragment() : base(nameof(MidrollDialogFragment), DialogManager.DialogType.MidrollAd)
        {
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var view = LayoutInflater.From(MainActivity).Inflate(Resource.Layout.dialog_midroll, null);
            dialog = new AlertDialog.Builder(MainActivity)
                .SetView(view)
                .SetCancelable(false)
                .Create();

            var background = view.FindViewById<Button>(Resource.Id.midroll_is_ok);
            var upgrade = view.FindViewById<Button>(Resource.Id.midroll_upgrade);

            background.Click += (s, args) =>
                {
                    logger.Info("Midroll: WatchAd was chosen");
                    madeChoice = true;

                    dialog.Dismiss();
                    // The dispatcher is reached through the Application instance's
                    // InterstitialAdDispatcher.
                    var application = (MainActivity.Application as Application);
                    application.InterstitialAdDispatcher.TryPlayMidroll();
                };

            upgrade.Click += (s, args) =>
                {
                    logger.Info("Midroll: UpgradeToPremium was chosen");
                    madeChoice = true;
                    dialog.Dismiss();
                    Support.Util.Go(Route.Premium);     
                };

            return dialog;
        }

        /// <summary>
        /// Every dismissal, by either button or otherwise, clears MidrollDialogIsShown. The
        /// null-conditional covers a fragment whose activity is already gone.
        /// </summary>
        public override void OnDismiss(IDialogInterface dialog)
        {
            base.OnDismiss(dialog);

            if (!madeChoice)
            {
                logger.Info("Midroll: User dismissed dialog without choosing. Will try to play preroll on next tune-in.");
            }

            var application = (MainActivity?.Application as Application);
            if (application != null)
            {
                application.InterstitialAdDispatcher.MidrollDialogIsShown = false;
            }
        }
    }
}
