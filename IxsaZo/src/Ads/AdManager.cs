using System;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using IxsaZo.Annotations;
using static IxsaZo.Api.IxsaZoAPI;
using IxsaZo.Logging;
using IxsaZo.Playback;
using IxsaZo.Support;


namespace IxsaZo.Ads
{
  /// <summary>
  /// Decides whether a video or audio ad is due and asks InterstitialAdController to cache,
  /// announce or play it. Premium members never get ads, and every check below returns false for
  /// them before anything else.
  /// </summary>
  public class AdManager : IDisposable, INotifyPropertyChanged
  {
    public const int MidRollPreloadTimeSeconds = 60;
    private const int MidrollTuneInGraceTimeSeconds = 60;
    private const int DefaultAudioAdWidthPixels = 300;
    private const int DefaultAudioAdHeightPixels = 250;
    /// <summary>
    /// How far before a track change the ad checks look ahead when announcing an ad that is about
    /// to play.
    /// </summary>
    public static readonly TimeSpan PreTrackChangeInterval = TimeSpan.FromSeconds(5);
    private readonly IxsaZoApplication app;
    private readonly BaseAudioPlayer audioPlayer;
    private readonly IVideoAdRuleContainer videoAdRuleContainer;
    private readonly SessionIdleTimer sessionIdleTimer;
    private readonly IAudioAdRuleContainer audioRules;
    private static readonly bool VerboseLogging = false;

    /// <summary>
    /// Caching starts when an ad would be due and the track ends within this window. For example,
    /// with a 60 s window, a video midroll is cached once the track has less than 60 s left.
    /// </summary>
    private static readonly TimeSpan VideoMidrollCacheTime = TimeSpan.FromSeconds(MidRollPreloadTimeSeconds);
    private static readonly TimeSpan AudioCacheTime = TimeSpan.FromSeconds(MidRollPreloadTimeSeconds);

    private readonly Logger logger = LogManager.GetLogger("AdManager");
    private bool videoPrerollInProgress;
    private bool videoMidrollInProgress;
    private bool cachingVideoAd;

    private NetworkSettings NetworkSettings => NetworkSettings.Instance;

    private bool audioPrerollInProgress;
    private bool audioMidrollInProgress;
    private bool cachingAudioAd;

    private Track lastSeenTrack;
    private Member member;

    private DateTimeOffset lastVideoAdEndTime = DateTimeOffset.MinValue;
    private DateTimeOffset lastAudioAdEndTime = DateTimeOffset.MinValue;

    public IInterstitialAdController InterstitialAdController { get; set; }

    public IAudioAdController AudioAdController { get; set; }

    public AdManager(IxsaZoApplication app)
    {
      this.app = app;
      audioPlayer = app.AudioPlayer;
      app.PropertyChanged += AppOnPropertyChanged;
      audioPlayer.PropertyChanged += AudioPlayerOnPropertyChanged;
      audioPlayer.TrackChangeImminent += AudioPlayerOnTrackChangeImminent;
      audioPlayer.TrackEnd += AudioPlayerOnTrackEnd;
      videoAdRuleContainer = new VideoAdRuleContainer(app);
      sessionIdleTimer = new SessionIdleTimer(app, videoAdRuleContainer);
      audioRules = new AudioAdRuleContainer(app);
      Initialize();
    }

    // Initialized with custom dependencies for tests
    private AdManager(BaseAudioPlayer audioPlayer, IVideoAdRuleContainer videoAdRuleContainer,
      IAudioAdRuleContainer audioRules)
    {
      this.audioPlayer = audioPlayer;
      this.videoAdRuleContainer = videoAdRuleContainer;
      this.audioRules = audioRules;
      // Initialize is not run here, so member stays null until SetTestMember is called.
      sessionIdleTimer = SessionIdleTimer.CreateTestInstance(audioPlayer, videoAdRuleContainer);
    }

    public static AdManager CreateTestInstance(BaseAudioPlayer audioPlayer, IVideoAdRuleContainer videoAdRuleContainer,
      IAudioAdRuleContainer audioAdRuleContainer)
    {
      return new AdManager(audioPlayer, videoAdRuleContainer, audioAdRuleContainer);
    }

    public void SetTestMember(Member testMember)
    {
      member = testMember;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public bool VideoPrerollInProgress
    {
      get => videoPrerollInProgress;

      private set
      {
        // The early return keeps repeated false values from moving the end time forward.
        if (videoPrerollInProgress == value) return;
        videoPrerollInProgress = value;
        if (!videoPrerollInProgress)
        {
          LastVideoAdEndTime = DateTimeOffset.Now;
        }
      }
    }

    public bool VideoMidrollInProgress
    {
      get => videoMidrollInProgress;

      private set
      {
        if (videoMidrollInProgress == value) return;
        videoMidrollInProgress = value;
        if (!videoMidrollInProgress)
        {
          LastVideoAdEndTime = DateTimeOffset.Now;
        }
      }
    }

    public bool ShouldPlayVideoPreroll => VideoAdWithin(TimeSpan.Zero, true);
    public bool ShouldPlayVideoMidroll => VideoAdWithin(TimeSpan.Zero, false);

    public bool ShouldPlayAudioPreroll => AudioAdWithin(TimeSpan.Zero, true);
    public bool ShouldPlayAudioMidroll => AudioAdWithin(TimeSpan.Zero, false);

    public bool ShouldPlayAudioPrerollDisregardingVideoAd => AudioAdWithin(TimeSpan.Zero, true, false);
    public bool ShouldPlayAudioMidrollDisregardingVideoAd => AudioAdWithin(TimeSpan.Zero, false, false);

    public bool AudioPrerollInProgress
    {
      get => audioPrerollInProgress;

      private set
      {
        if (audioPrerollInProgress == value) return;
        audioPrerollInProgress = value;
        if (!audioPrerollInProgress)
        {
          LastAudioAdEndTime = DateTimeOffset.Now;
        }

        // Only the audio flags raise PropertyChanged; the video flags raise none.
        OnPropertyChanged(nameof(AudioPrerollInProgress));
        OnPropertyChanged(nameof(AnyAudioAdPlaying));
      }
    }

    public bool AudioMidrollInProgress
    {
      get => audioMidrollInProgress;

      private set
      {
        if (audioMidrollInProgress == value) return;
        audioMidrollInProgress = value;
        if (!audioMidrollInProgress) LastAudioAdEndTime = DateTimeOffset.Now;
        OnPropertyChanged(nameof(AudioMidrollInProgress));
        OnPropertyChanged(nameof(AnyAudioAdPlaying));
      }
    }

    public bool AnyAudioAdPlaying => AudioPrerollInProgress || AudioMidrollInProgress;

    public int AudioAdsPerAdBlock(AdBlock.AdPosition adPosition)
    {
      // Falls back to one ad per block when there are no audio rules.
      return audioRules?.MaxAdsPerBlock(adPosition) ?? 1;
    }

    public int AudioAdLength(AdBlock.AdPosition adPosition)
    {
      return (int?)audioRules?.Duration(adPosition)?.TotalSeconds ?? 30;
    }

    public int AudioAdWidthInPixels(AdBlock.AdPosition adPosition)
    {
      return audioRules?.Width(adPosition) ?? DefaultAudioAdWidthPixels;
    }

    public int AudioAdHeightInPixels(AdBlock.AdPosition adPosition)
    {
      return audioRules?.Height(adPosition) ?? DefaultAudioAdHeightPixels;
    }

    public AdBlock.AdPosition AdPositionForCurrentAudioAd => AudioMidrollInProgress
      ? AdBlock.AdPosition.Midroll
      : AdBlock.AdPosition.Preroll;

    private TimeSpan AccountAge
    {
      get
      {
        var now = DateTimeOffset.Now;
        // With no member the signup date is MinValue, so the account age is huge and passes every
        // minimum account age check.
        var creationDate = member?.SignupDate ?? DateTimeOffset.MinValue;
        return now - creationDate;
      }
    }


    /// <summary>
    /// Ads only fit the main stream player or playlists mode, and never while the player is idle.
    /// </summary>
    private bool AdsFitContext => (audioPlayer.Context == BaseAudioPlayer.PlayerContext.Radio || audioPlayer.IsInPlaylistsMode) && !audioPlayer.IsIdle;

    private DateTimeOffset LastVideoAdEndTime
    {
      get
      {
        // An end time later than now is reset to MinValue, which makes the gap count as elapsed
        // instead of blocking ads until the clock catches up.
        if (lastVideoAdEndTime > DateTimeOffset.Now)
        {
          // This probably shouldn't happen, but defend against it anyway
          lastVideoAdEndTime = DateTimeOffset.MinValue;
        }

        return lastVideoAdEndTime;
      }
      set
      {
        if (lastVideoAdEndTime == value) return;
        lastVideoAdEndTime = value;
      }
    }

    private DateTimeOffset LastAudioAdEndTime
    {
      get
      {
        if (lastAudioAdEndTime > DateTimeOffset.Now)
        {
          // This probably shouldn't happen, but defend against it anyway
          lastAudioAdEndTime = DateTimeOffset.MinValue;
        }

        return lastAudioAdEndTime;
      }
      set
      {
        if (lastAudioAdEndTime == value) return;
        lastAudioAdEndTime = value;
      }
    }

    public void InitiateVideoPreroll()
    {
      VideoPrerollInProgress = true;
    }

    public void VideoPrerollFinished()
    {
      // Both flags are cleared because VideoAdWithin answers yes for a preroll while a midroll is
      // still flagged in progress.
      VideoPrerollInProgress = false;
      VideoMidrollInProgress = false;
    }

    public void InitiateVideoMidroll()
    {
      VideoMidrollInProgress = true;
    }

    public void VideoMidrollFinished()
    {
      VideoMidrollInProgress = false;
    }

    public void InitiateAudioPreroll()
    {
      AudioPrerollInProgress = true;
    }

    public void InitiateAudioMidroll()
    {
      AudioMidrollInProgress = true;
    }

    public void AudioAdFinished()
    {
      AudioPrerollInProgress = false;
      AudioMidrollInProgress = false;
    }

    public void ResetAudioAdInfo()
    {
      // Starts the audio gap from now, so the next audio ad waits a full minimum gap.
      LastAudioAdEndTime = DateTimeOffset.Now;
    }

    public void Dispose()
    {
      // The test instance has no app, so there is nothing to unsubscribe.
      if (app == null) return;
      app.PropertyChanged -= AppOnPropertyChanged;
      audioPlayer.PropertyChanged -= AudioPlayerOnPropertyChanged;
      audioPlayer.TrackChangeImminent -= AudioPlayerOnTrackChangeImminent;
      audioPlayer.TrackEnd -= AudioPlayerOnTrackEnd;
    }

    private void AppOnPropertyChanged(object sender, PropertyChangedEventArgs args)
    {
      switch (args.PropertyName)
      {
        case nameof(IxsaZoApplication.MemberSession):
          member = app.MemberSession?.Member;
          break;
      }
    }

    private void AudioPlayerOnPropertyChanged(object sender, PropertyChangedEventArgs args)
    {
      switch (args.PropertyName)
      {
        case nameof(BaseAudioPlayer.CurrentChannel):
          // Forgetting the last track makes the first track end after a channel change only record
          // the track, with no midroll.
          lastSeenTrack = null;
          break;

        case nameof(BaseAudioPlayer.Track):
          if (!AdsFitContext) return;
          if (audioPlayer.Track == null) return;
          lastSeenTrack = audioPlayer.Track;
          break;

        case nameof(BaseAudioPlayer.CurrentPlaybackTime):
          // Order matters: cache first, then play a mix interruption ad that is due now, then
          // cache video.
          CacheAudioMidrollIfNeeded(); // Cache audio mid-roll if minimum time elapsed, audio ad is pending and class logic dictates we should.
          if (MixInterruptionWithin(TimeSpan.Zero))
          {
            // The mix interruption flag drops the upcoming video ad check, so a pending video ad
            // does not hold this audio ad back.
            PlayAudioMidrollIfNeeded(true, true);
          }

          CacheVideoMidrollIfNeeded();
          break;
      }
    }

    private void AudioPlayerOnTrackChangeImminent(object sender, EventArgs e)
    {
      logger.Debug("AudioPlayerOnTrackChangeImminent");
      // Video takes precedence. An audio ad is announced only when no video midroll is due within
      // the look-ahead and no audio ad is already playing.
      if (VideoAdWithin(PreTrackChangeInterval, false))
      {
        logger.Debug("Triggering VideoMidrollImminent");
        InterstitialAdController?.VideoMidrollImminent(this);
      }
      else if (!AnyAudioAdPlaying && AudioAdWithin(PreTrackChangeInterval, false))
      {
        logger.Debug("Triggering AudioAdImminent");
        InterstitialAdController?.AudioAdImminent(this);
      }
      else
      {
        logger.Debug("Neither video midroll or audio ad imminent. AudioAdInProgress: {0}",
          new object[] {AnyAudioAdPlaying});
      }
    }

    private void AudioPlayerOnTrackEnd(object sender, EventArgs e)
    {
      logger.Debug("AudioPlayerOnTrackEnd");

      // Captured before lastSeenTrack is overwritten, so the first track end seen only records the
      // track.
      var hadTrack = lastSeenTrack != null;

      if (!AdsFitContext)
      {
        logger.Debug("AudioPlayerOnTrackEnd - Ads don't fit context");
        return;
      }

      if (audioPlayer.Track == null)
      {
        logger.Debug("AudioPlayerOnTrackEnd - No track");
        return;
      }

      lastSeenTrack = audioPlayer.Track;

      if (!hadTrack)
      {
        logger.Debug("AudioPlayerOnTrackEnd - Had no track yet");
        return;
      }

      // The audio midroll is tried only when no video midroll is due.
      if (ShouldPlayVideoMidroll)
      {
        logger.Debug("Radio is playing, channel did not change, track ended, triggering video midroll.");
        InterstitialAdController?.ShowMidrollAd(this);
      }
      else
      {
        PlayAudioMidrollIfNeeded(false, false);
      }
    }

    private async void Initialize()
    {
      await app.WaitForSettings();
      member = app.MemberSession?.Member;
    }

    private void CacheAudioMidrollIfNeeded()
    {
      // The flag latches so CacheAudioAd is invoked once per window. It is cleared when the
      // condition lapses, so the next window caches again.
      if (AudioAdWithin(AudioCacheTime, false) &&
          (TrackEndingWithin(AudioCacheTime) || MixInterruptionWithin(AudioCacheTime)))
      {
        if (!cachingAudioAd)
        {
          cachingAudioAd = true;
          logger.Debug("Invoking CacheAudioAd");
          InterstitialAdController?.CacheAudioAd(this, false);
        }
      }
      else
      {
        cachingAudioAd = false;
      }
    }

    private void CacheVideoMidrollIfNeeded()
    {
      if (VideoAdWithin(VideoMidrollCacheTime, false, true) && TrackEndingWithin(VideoMidrollCacheTime))
      {
        if (cachingVideoAd == false)
        {
          cachingVideoAd = true;
          logger.Debug("Invoking CacheVideoAd");
          InterstitialAdController?.CacheVideoAd(this);
        }
      }
      else
      {
        cachingVideoAd = false;
      }
    }

    private void PlayAudioMidrollIfNeeded(bool addTimeWhenResuming, bool forMixInterrupt = false)
    {
      logger.Debug(
        $"PlayAudioMidrollIfNeeded: AnyAudioAdPlaying: {AnyAudioAdPlaying} and AudioAdWithin: {AudioAdWithin(TimeSpan.Zero, false, !forMixInterrupt)}");
      if (!AnyAudioAdPlaying && AudioAdWithin(TimeSpan.Zero, false, !forMixInterrupt))
      {
        logger.Debug("Triggering PlayAudioAd");
        InterstitialAdController?.PlayAudioAd(this, false);
      }
    }

    private bool TrackEndingWithin(TimeSpan time)
    {
      // Null when there is no track or no length, and then the track never counts as ending.
      var playbackTimeLeft = audioPlayer.Track?.Length - audioPlayer.CurrentPlaybackTime;
      var timeOffset = time;

      return playbackTimeLeft.HasValue && playbackTimeLeft < timeOffset;
    }

    private bool MixInterruptionWithin(TimeSpan time)
    {
      if (member?.PremiumIsActive() == true)
      {
        if (VerboseLogging)
        {
          logger.Debug("MixInterruptionWithin: member is premium");
        }

        return false;
      }

      if (NetworkSettings.Mobile == null)
      {
        if (VerboseLogging)
        {
          logger.Debug("MixInterruptionWithin: No network settings loaded yet.");
        }

        return false;
      }

      // The ad length follows the current ad position, while the count is always the midroll
      // maximum.
      var length = AudioAdLength(AdPositionForCurrentAudioAd);

      // The span of one full ad block. For example, 30 s × 2 ads = 60 s. It is zero when there are
      // no audio rules.
      var adBlockLength = TimeSpan.FromSeconds(length * (audioRules?.MaxAdsPerBlock(AdBlock.AdPosition.Midroll) ?? 0));

      // Only tracks longer than InterruptibleTrackLength can be interrupted, and only once
      // playback plus the look-ahead passes the grace period. A missing track length makes this
      // false.
      if (audioPlayer.Track?.Length > NetworkSettings.Mobile.InterruptibleTrackLength &&
          audioPlayer.CurrentPlaybackTime + time > NetworkSettings.Mobile.InterruptibleTrackGracePeriod)
      {
        // A track already within one ad block of its end is left to the track-end midroll.
        return !TrackEndingWithin(adBlockLength);
      }

      return false;
    }

    private bool AudioAdWithin(TimeSpan time, bool forPrerolls, bool upcomingVideoAdRelevant = true)
    {
      var forMidrolls = !forPrerolls;
      var audioAdPosition = forPrerolls ? AdBlock.AdPosition.Preroll : AdBlock.AdPosition.Midroll;
      if (member?.PremiumIsActive() == true)
      {
        if (VerboseLogging)
        {
          logger.Debug("AudioAdWithin: member is premium");
        }

        return false;
      }

      if (audioRules?.MinimumTimeBetweenAudioAds(audioAdPosition) == null)
      {
        if (VerboseLogging)
        {
          logger.Warn(
            "Missing one or more network settings to determine ad timing (might still be loading), don't play audio ad");
        }

        return false;
      }

      if (forPrerolls && audioRules.PrerollsEnabled == false)
      {
        if (VerboseLogging)
        {
          logger.Debug("AudioAdWithin: for preroll but prerolls disabled");
        }

        return false;
      }

      if (forMidrolls && audioRules.MidrollsEnabled == false)
      {
        if (VerboseLogging)
        {
          logger.Debug("AudioAdWithin: for midroll but midrolls disabled");
        }

        return false;
      }

      if (forMidrolls && sessionIdleTimer.SessionStart == null)
      {
        if (VerboseLogging)
        {
          logger.Debug("AudioAdWithin: sessionIdleTimer.SessionStart == null");
        }

        return false;
      }

      // Midrolls count the gap from the later of the session start and the last audio ad, so a new
      // session waits a full gap before its first midroll. SessionStart is non-null here.
      var adLastEnded = forPrerolls
        ? LastAudioAdEndTime
        : new[] {sessionIdleTimer.SessionStart, LastAudioAdEndTime}.Max();

      // Shifting now by time asks whether an ad will be due after time. For example, with a 10 min
      // gap, an ad that ended 9.5 min ago and a 60 s look-ahead give 10.5 min, so the answer is
      // yes.
      var adLastEndedWasSecondsAgo = DateTimeOffset.Now + time - adLastEnded;
      if (adLastEndedWasSecondsAgo < audioRules.MinimumTimeBetweenAudioAds(audioAdPosition))
      {
        if (VerboseLogging)
        {
          logger.Debug(
            "AudioAdWithin: Not time for an ad yet; we have seen an audio ad, or the sesion has started, too recently.");
        }

        return false;
      }

      if (NetworkSettings.Mobile == null)
      {
        if (VerboseLogging)
        {
          logger.Debug("AudioAdWithin: No network settings loaded yet.");
        }

        return false;
      }

      // While any video ads are enabled, audio waits MaxAdFrequency after the last video ad. A
      // null MaxAdFrequency makes the comparison false and imposes no wait.
      if (videoAdRuleContainer != null)
      {
        if (videoAdRuleContainer.MidrollsEnabled || videoAdRuleContainer.PrerollsEnabled)
        {
          var videoAdEndedWasSecondsAgo = DateTimeOffset.Now + time - LastVideoAdEndTime;
          if (videoAdEndedWasSecondsAgo < NetworkSettings.Mobile.MaxAdFrequency)
          {
            if (VerboseLogging)
            {
              logger.Debug("AudioAdWithin: We've seen a video add too recently for an audio ad.");
            }

            return false;
          }
        }
      }
       
      // Looks further ahead by MaxAdFrequency, so audio is held back if a video ad would be due
      // that soon after it.
      var minimumTimeBetweenVideoAndAudioIfVideoExpectedSoon = NetworkSettings.Mobile.MaxAdFrequency ?? TimeSpan.FromSeconds(0);
      if (upcomingVideoAdRelevant && VideoAdWithin(time + minimumTimeBetweenVideoAndAudioIfVideoExpectedSoon, forPrerolls, false))
      {
        // While the app is active, audio yields to the expected video ad. Otherwise the audio ad
        // is allowed.
        if (app.ApplicationActive)
        {
          if (VerboseLogging)
          {
            logger.Debug($"AudioAdWithin: Wait for now, we are expecting a video ad for {(forPrerolls ? "prerolls" : "midrolls")} to be starting within {(time + minimumTimeBetweenVideoAndAudioIfVideoExpectedSoon).Minutes} mins.");
          }

          return false;
        }
        else
        {
          if (VerboseLogging)
          {
            logger.Debug(
              "AudioAdWithin: Yes, we are ready for a video ad, but the app isn't active, use audio ad instead.");
          }

          return true;
        }
      }

      if (VerboseLogging)
      {
        logger.Debug("AudioAdWithin: Yes.");
      }

      return true;
    }

    private bool VideoAdWithin(TimeSpan timeOffset, bool forPreroll, bool forCache = false)
    {
      // Car playback never gets video ads.
      if (audioPlayer.CurrentPlaybackDeviceType == BaseAudioPlayer.PlaybackDeviceType.Car)
      {
        return false;
      }

      var forMidrolls = !forPreroll;

      if (member?.PremiumIsActive() == true)
      {
        if (VerboseLogging)
        {
          logger.Debug("VideoAdWithin: Member is premium.");
        }

        return false;
      }

      // An unfinished midroll makes the preroll check say yes before any gap, age or settings
      // check.
      if (forPreroll && VideoMidrollInProgress)
      {
        logger.Info("VideoAdWithin: Checking for preroll, we have unfinished midroll ad business, so yes");
        return true;
      }

      if (forPreroll &&
          (videoAdRuleContainer?.MinimumTimeBetweenPrerolls == null ||
           videoAdRuleContainer?.PrerollMinimumAccountAge == null))
      {
        logger.Warn(
          "Missing one or more network settings to determine ad timing (might still be loading), don't play preroll");
        return false;
      }

      if (forMidrolls &&
          (videoAdRuleContainer?.MinimumTimeBetweenMidrolls == null ||
           videoAdRuleContainer?.MidrollMinimumAccountAge == null))
      {
        logger.Warn(
          "Missing one or more network settings to determine ad timing (might still be loading), don't play midroll.");
        return false;
      }

      if (forPreroll && videoAdRuleContainer.PrerollsEnabled == false)
      {
        if (VerboseLogging)
        {
          logger.Debug("VideoAdWithin: For Preroll, but prerolls not enabled.");
        }

        return false;
      }

      if (forMidrolls && videoAdRuleContainer.MidrollsEnabled == false)
      {
        if (VerboseLogging)
        {
          logger.Debug("VideoAdWithin: For Midroll, but midrolls not enabled.");
        }

        return false;
      }

      if (forMidrolls && sessionIdleTimer.SessionStart == null)
      {
        if (VerboseLogging)
        {
          logger.Debug("VideoAdWithin: For Midroll, but no session start timer (Session may have gone idle).");
        }

        return false;
      }

      // The context and track-length checks apply only when deciding whether to cache a midroll.
      if (forCache && forMidrolls && !AdsFitContext)
      {
        if (VerboseLogging)
        {
          logger.Debug("VideoAdWithin: For Midroll, but ads don't fit context.");
        }
        return false;
      }

      if (forCache && forMidrolls && audioPlayer.Track?.Length == null)
      {
        if (VerboseLogging)
        {
          logger.Debug("VideoAdWithin: For Midroll, but no track length.");
        }
        return false;
      }

      // Midroll gaps count from the later of the session start and the last video ad. SessionStart
      // is non-null here.
      var since = forPreroll
        ? LastVideoAdEndTime
        : new[] {sessionIdleTimer.SessionStart, LastVideoAdEndTime}.Max();

      var minimumTimeBetweenVideoAds = forPreroll
        ? videoAdRuleContainer.MinimumTimeBetweenPrerolls
        : videoAdRuleContainer.MinimumTimeBetweenMidrolls;

      var lastVideoAdWasSecondsAgo = DateTimeOffset.Now + timeOffset - since;
      if (lastVideoAdWasSecondsAgo < minimumTimeBetweenVideoAds)
      {
        if (VerboseLogging)
        {
          logger.Debug(
            $"VideoAdWithin: For {(forPreroll ? "prerolls" : "midrolls")}, we've seen a video ad in the last {minimumTimeBetweenVideoAds?.Minutes} minutes.");
        }

        return false;
      }

      if (forMidrolls && AccountAge < videoAdRuleContainer.MidrollMinimumAccountAge)
      {
        if (VerboseLogging)
        {
          logger.Debug(
            $"VideoAdWithin: No midroll if user's account younger than {videoAdRuleContainer.MidrollMinimumAccountAge?.Days} days.");
        }

        return false;
      }

      if (forPreroll && AccountAge < videoAdRuleContainer.PrerollMinimumAccountAge)
      {
        if (VerboseLogging)
        {
          logger.Debug(
            $"VideoAdWithin: No preroll if user's account younger than {videoAdRuleContainer.PrerollMinimumAccountAge?.Days} days.");
        }

        return false;
      }

      if (NetworkSettings.Mobile == null)
      {
        if (VerboseLogging)
        {
          logger.Debug("VideoAdWithin: No network settings loaded yet.");
        }

        return false;
      }

      // Mirrors the audio side: while audio ads are enabled, video waits MaxAdFrequency after the
      // last audio ad.
      if (audioRules != null)
      {
        if (audioRules.MidrollsEnabled || audioRules.PrerollsEnabled)
        {
          var audioAdWasLastSeenSecondsAgo = DateTimeOffset.Now + timeOffset - LastAudioAdEndTime;
          if (audioAdWasLastSeenSecondsAgo < NetworkSettings.Mobile.MaxAdFrequency)
          {
            if (VerboseLogging)
            {
              logger.Debug("VideoAdWithin: We have played an audio ad too recently.");
            }

            return false;
          }
        }
      }

      if (VerboseLogging)
      {
        logger.Debug("VideoAdWithin: Yes.");
      }

      return true;
    }

    [NotifyPropertyChangedInvocator]
    private void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// A session starts at the first Playing state. A Stopped state starts a SessionTimeout wait
    /// that Playing cancels. Expiry clears SessionStart, which blocks midrolls until playback
    /// starts again.
    /// </summary>
    public class SessionIdleTimer
    {
      private readonly BaseAudioPlayer audioPlayer;
      private readonly IVideoAdRuleContainer ruleContainer;
      private CancellationTokenSource cts;

      public SessionIdleTimer(IxsaZoApplication app, IVideoAdRuleContainer ruleContainer)
      {
        audioPlayer = app.AudioPlayer;
        this.ruleContainer = ruleContainer;
        audioPlayer.PropertyChanged += AudioPlayerOnPropertyChanged;
      }

      private SessionIdleTimer(BaseAudioPlayer audioPlayer, IVideoAdRuleContainer ruleContainer)
      {
        this.audioPlayer = audioPlayer;
        this.ruleContainer = ruleContainer;
        this.audioPlayer.PropertyChanged += AudioPlayerOnPropertyChanged;
      }

      public event EventHandler SessionExpired;

      public DateTimeOffset? SessionStart { get; private set; }

      public static SessionIdleTimer CreateTestInstance(BaseAudioPlayer audioPlayer, IVideoAdRuleContainer ruleContainer)
      {
        return new SessionIdleTimer(audioPlayer, ruleContainer);
      }

      private void AudioPlayerOnPropertyChanged(object sender, PropertyChangedEventArgs args)
      {
        switch (args.PropertyName)
        {
          case nameof(BaseAudioPlayer.State):
            switch (audioPlayer.State)
            {
              case BaseAudioPlayer.PlayerState.Idle:
                // A stop with no session running schedules nothing.
                if (SessionStart != null)
                {
                  WaitForSessionToExpire();
                }

                break;
              case BaseAudioPlayer.PlayerState.Playing:
                // Keeps the original start across a stop and resume within the timeout, so the
                // midroll gap is not restarted.
                SessionStart ??= DateTimeOffset.Now;
                cts?.Cancel();
                cts?.Dispose();
                cts = null;
                break;
            }

            break;
        }
      }

      private async void WaitForSessionToExpire()
      {
        try
        {
          // A repeated Stopped restarts the wait and cancels any earlier one.
          cts?.Cancel();
          cts?.Dispose();
          cts = new CancellationTokenSource();
          // A null SessionTimeout gives -1 ms, which Task.Delay treats as infinite, so the session
          // then ends only by cancellation. Cancellation throws OperationCanceledException, which
          // the empty catch absorbs when playback resumes.
          await Task.Delay(ruleContainer.SessionTimeout ?? TimeSpan.FromMilliseconds(-1), cts.Token);
          SessionStart = null;
          SessionExpired?.Invoke(this, null);
        }
        catch (OperationCanceledException)
        {
        }
      }
    }
  }
}
