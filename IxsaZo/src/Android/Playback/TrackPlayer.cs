/*
 * Plays a list of API tracks in order by wrapping an ExoPlayer instance, and keeps a C# playlist
 * and a DynamicConcatenatingMediaSource in step. Entry i of the playlist is meant to match media
 * source i and the player's period index. Public calls such as PrependPlaylist, Play, Pause,
 * SkipTrack and Stop change the two queues and the player. ExoPlayer callbacks return through the
 * nested ExoPlayerListener, which advances CurrentTrack, drops finished tracks from the head of
 * both queues and maps player states onto AudioPlayer.State. A half-second polling loop publishes
 * playback time, focus changes from the bound PlaybackService pause, duck or resume playback, and
 * playerNeedsToPrepare records when the player must be handed the concatenated source again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using IxsaZo.Android.Services;
using IxsaZo.Android.Support;
using IxsaZo.Annotations;
using IxsaZo.Api;
using IxsaZo.Logging;
using IxsaZo.Playback;
using IxsaZo.Support;
using Com.Google.Android.Exoplayer2;
using Com.Google.Android.Exoplayer2.Extractor;
using Com.Google.Android.Exoplayer2.Source;
using Com.Google.Android.Exoplayer2.Trackselection;
using Com.Google.Android.Exoplayer2.Upstream;
using Exception = System.Exception;
using static Android.Net.Uri;
using static IxsaZo.Api.IxsaZoAPI;
using static IxsaZo.Playback.BaseAudioPlayer;
using Uri = Android.Net.Uri;
using IMediaSource = Com.Google.Android.Exoplayer2.Source.IMediaSource;

namespace IxsaZo.Android.Playback
{
    public partial class TrackPlayer : BasePlayer, ITrackPlayer
    {
        /// <summary>
        /// If position and the live target differ by less than this many seconds,
        /// PretendToBeLiveIfNeeded leaves the position alone.
        /// </summary>
        private const int MaxLiveTimeOffsetSeconds = 5;
        private const int MinLoadableRetryCount = 5;
        private const int TrackCutShortThresholdSeconds = 10;
        private const double MsPerSecond = 1000.0;

        private static readonly TimeSpan FadeOutTimeStep = TimeSpan.FromMilliseconds(100);
        /// <summary>
        /// Static, so every TrackPlayer instance feeds the same bandwidth meter through its data
        /// source factory.
        /// </summary>
        private static readonly DefaultBandwidthMeter BandwidthMeter = new DefaultBandwidthMeter();

        private readonly IxsaZoApplication app;
        private readonly Context context;
        private readonly IExtractorsFactory extractorsFactory;
        private readonly IDataSourceFactory dataSourceFactory;
        /// <summary>
        /// Created in the constructor without a Looper argument, so it is bound to the constructing
        /// thread's Looper. Media source events and fade-out ticks are delivered on that thread.
        /// </summary>
        private readonly Handler trackListenerHandler;

        /// <summary>
        /// Mirrors playerQueueMediaSource entry for entry. Its head is the playing or next track,
        /// and ExoPlayerListener looks tracks up here by the player's period index.
        /// </summary>
        private readonly List<IxsaZoAPI.Track> playlist = new List<IxsaZoAPI.Track>();
        /// <summary>
        /// Not readonly: ClearPlaylist releases it and swaps in a fresh empty source, which is why
        /// the player must be prepared again afterwards.
        /// </summary>
        private DynamicConcatenatingMediaSource playerQueueMediaSource;
        private ExoPlayerListener exoPlayerListener;

        private SimpleExoPlayer exoPlayer;
        private float volume = 1.0f;
        private PlaybackService.AudioFocusState audioFocus;
        private Logger logger = LogManager.GetLogger(nameof(TrackPlayer));
        private bool resumePlaybackUponRegainingAudioFocus;

        /// <summary>
        /// Makes TrackChangeImminent fire once per track. StartUpdatingProgress sets it and
        /// MoveToNextTrack clears it.
        /// </summary>
        private bool trackChangeImminentTriggered;
        /// <summary>
        /// Starts true so the first Play or AddTracksToPlay prepares the player with the queue
        /// source.
        /// </summary>
        private bool playerNeedsToPrepare = true;
        /// <summary>
        /// Amount subtracted from Volume on each fade-out tick.
        /// </summary>
        private float volumeFadeStep;
        private Timer fadeTimer;
        private CancellationTokenSource progressCts;
        private CancellationTokenSource checkContentCts;
        private IxsaZoAPI.Track currentTrack;

        public event EventHandler<IxsaZoAPI.Track> TrackFinished;
        public event EventHandler<IxsaZoAPI.Track> TrackSkipped;
        public event EventHandler TracksQueueExhausted;
        public event EventHandler FreshPlaylistRequested;
        public event EventHandler TrackChangeImminent;

        public new event PropertyChangedEventHandler PropertyChanged;

        public IxsaZoAPI.Track CurrentTrack
        {
            get => currentTrack;
            // Each real change resets the reported playback time to 0 and raises PropertyChanged
            // with the name CurrentTrack. Assigning the same track again does neither.
            private set
            {
                if (Equals(value, currentTrack))
                    return;

                currentTrack = value;
                AudioPlayer.PlaybackTimeUpdated(0);
                OnPropertyChanged();
            }
        }

        public int NumberOfSongsInQueue => Queue?.Count ?? 0;

        public List<IxsaZoAPI.Track> Queue
        {
            get
            {
                // Except removes every entry equal to CurrentTrack and also drops duplicate
                // entries. It works on a copy, so callers cannot change the playlist through the
                // returned list.
                var copy = playlist.ToList();
                var curTrackWrapper = new List<Track> { CurrentTrack };
                var queue = copy.Except(curTrackWrapper).ToList();
                return queue;
            }
        }

        protected override bool IsPlaying => exoPlayer?.PlayWhenReady ?? false;

        private float Volume
        {
            get => volume;
            set
            {
                // Clamps to the range 0 to 1, so a fade step that overshoots lands exactly on 0;
                // for example 0.05 - 0.1 gives 0. The write goes straight to exoPlayer, which must
                // not be null here.
                volume = Math.Max(0f, Math.Min(value, 1f));
                exoPlayer.Volume = volume;
            }
        }

        /// <summary>
        /// Subscribes to the app's property changes, which Dispose undoes, and builds the player at
        /// once. The handler is created on this thread, so construction must happen on a thread
        /// with a Looper.
        /// </summary>
        public TrackPlayer(Application context) : base(context)
        {
            logger.Info("Instantiating track player.");

            this.context = context;
            app = context.App;
            app.PropertyChanged += AppOnPropertyChanged;

            var userAgent = app.Api.UserAgent;
            extractorsFactory = new DefaultExtractorsFactory();
            dataSourceFactory = new DefaultDataSourceFactory(context, userAgent, BandwidthMeter);
            playerQueueMediaSource = new DynamicConcatenatingMediaSource();

            SetupMediaPlayerIfNeeded();
            trackListenerHandler = new Handler();
        }

        public void Pause(TimeSpan fadeDuration = default)
        {
            logger.Debug(nameof(Pause) + " invoked...");
            // A non-default duration hands off to the fade-out, which calls this method again
            // without a duration once volume reaches 0.
            if (fadeDuration != default)
            {
                StartFadingOut(fadeDuration);
            }
            else
            {
                CloseAudioEffectSession(AudioSessionId);
                // An explicit pause cancels any pending resume on focus regain.
                // OnAudioFocusChanged therefore sets that flag only after calling Pause.
                resumePlaybackUponRegainingAudioFocus = false;

                if (IsPlaying)
                {
                    logger.Info("Pausing.");
                    exoPlayer.PlayWhenReady = false;
                    // Clearing PlayWhenReady also ends the progress loop on its next pass, because
                    // the loop returns once PlayWhenReady is false.
                    StopUpdatingProgress();
                }
            }
        }

        public void Play()
        {
            logger.Debug(nameof(Play) + " invoked...");
            if (app.IsOffline)
            {
                logger.Debug("App is offline.");
                return;
            }

            if (IsPlaying)
            {
                logger.Debug("Already playing, ignoring redundant play request.");
                return;
            }

            if (app.MemberSession == null)
            {
                logger.Debug("MemberSession is null.");
                return;
            }

            logger.Info("Starting playback.");
            // Order matters: PrepareIfNeeded sets CurrentTrack from the playlist head, and
            // PretendToBeLiveIfNeeded reads it. The effect session needs the player built by the
            // first call.
            SetupMediaPlayerIfNeeded();
            PrepareIfNeeded();
            OpenAudioEffectSession(exoPlayer.AudioSessionId);
            PretendToBeLiveIfNeeded();
            exoPlayer.PlayWhenReady = true;
            StartUpdatingProgress();
        }

        public override void Stop()
        {
            logger.Debug(nameof(Stop) + " invoked.");
            // TrackFinished is raised only if the track was actually playing, and before
            // MediaPlayerStopped below sets the state to Idle and clears CurrentTrack.
            base.Stop();

            if (AudioPlayer.State == PlayerState.Playing && CurrentTrack != null)
                TrackFinished?.Invoke(this, CurrentTrack);

            Pause();
            exoPlayer?.Stop();
            // Rewinds to position 0 of the current window before ClearPlaylist swaps in a new
            // empty source and marks the player for a fresh prepare.
            exoPlayer?.SeekTo(exoPlayer.CurrentWindowIndex, 0);
            ClearPlaylist();
            MediaPlayerStopped();
        }

        public void SkipTrack()
        {
            var trackName = CurrentTrack?.TrackTitle ?? "[null]";
            logger.Debug($"{nameof(SkipTrack)}[{trackName}]");
            // The state stays Buffering until ExoPlayerListener reports the next state. The actual
            // advance happens later through the period transition handled by MoveToNextTrack.
            AudioPlayer.State = PlayerState.Buffering;
            TrackSkipped?.Invoke(this, CurrentTrack);

            // Subtracting 200 ms allows for seeking *slightly before the end* of the track
            // so that the end track event will be fired (after seek operations,
            // no event is fired, despite the documentation saying that is a possibility).
            try
            {
                // For example, a Duration of 180000 ms seeks to 179800 ms.
                exoPlayer.SeekTo(exoPlayer.Duration - 200);
            }
            catch (IllegalSeekPositionException e)
            {
                logger.ErrorException($"Could not skip track " +
                                      $"[{CurrentTrack?.TrackTitle ?? "[null]"}]" +
                                      $" because of invalid seek position.",
                    e);
            }
            catch (Exception e)
            {
                logger.ErrorException($"Could not skip track [{CurrentTrack?.TrackTitle ?? "[null]"}].", e);
            }
        }

        public void AppendPlaylist(List<IxsaZoAPI.Track> newTracks)
        {
            AddTracksToPlay(newTracks, false, false);
        }

        /// <summary>
        /// Unlike AddTracksToPlay, the interrupt flag defaults to true here, so a prepend restarts
        /// playback at the first new track unless the caller says otherwise.
        /// </summary>
        public void PrependPlaylist(List<IxsaZoAPI.Track> newTracks, bool startPlaying,
            bool interruptPlayingTrack = true)
        {
            AddTracksToPlay(newTracks, true, interruptPlayingTrack);
            if (startPlaying)
                Play();
        }

        public void CancelPlayingWhenReady()
        {
            // Only clears PlayWhenReady. Progress updates and audio effect state are left
            // untouched, unlike Pause.
            exoPlayer.PlayWhenReady = false;
        }

        /// <summary>
        /// Shifts both queues by one so they stay index-aligned. If either is empty they are
        /// treated as out of step, both are reset, and subscribers are asked for a fresh playlist.
        /// </summary>
        public void RemoveFirstItemFromPlaylist()
        {
            logger.Info("Removing first item from playlist and media source.");
            if (!playlist.IsNullOrEmpty() && playerQueueMediaSource.Size > 0)
            {
                playlist.RemoveAt(0);
                playerQueueMediaSource.RemoveMediaSource(0);
            }
            else
            {
                logger.Warn("Discrepancy with playlists and player queued media source, clear both.");
                ClearPlaylist();
                FreshPlaylistRequested?.Invoke(this, null);
            }
        }

        public void SeekTo(TimeSpan time)
        {
            try
            {
                // Converts to whole milliseconds, so 90 seconds becomes 90000. A null player makes
                // this a no-op, and any exception is logged and swallowed.
                exoPlayer?.SeekTo((long)time.TotalMilliseconds);
            }
            catch (Exception e)
            {
                logger.ErrorException($"Error while seeking, try and continue functionality.", e);
            }
        }

        public override void Dispose()
        {
            base.Dispose();

            logger.Info($"Disposing instance");
            // The fade timer is released first so no tick posts work against a player that is
            // being torn down.
            fadeTimer?.Dispose();
            fadeTimer = null;
            // Stop runs before TeardownMediaPlayer because it still needs the player to pause,
            // stop, seek and rewind.
            Stop();
            StopUpdatingProgress();
            TeardownMediaPlayer();

            app.PropertyChanged -= AppOnPropertyChanged;
            if (PlaybackService != null)
                PlaybackService.PropertyChanged -= PlaybackServiceOnPropertyChanged;
        }

        protected override void BinderOnConnected(object sender, EventArgs args)
        {
            base.BinderOnConnected(sender, args);

            // Focus changes from the bound service drive OnAudioFocusChanged. BinderOnDisconnected
            // and Dispose remove this subscription again.
            if (PlaybackService != null)
                PlaybackService.PropertyChanged += PlaybackServiceOnPropertyChanged;
        }

        protected override void BinderOnDisconnected(object sender, EventArgs args)
        {
            base.BinderOnDisconnected(sender, args);

            if (PlaybackService != null)
                PlaybackService.PropertyChanged -= PlaybackServiceOnPropertyChanged;
        }

        private void SetupMediaPlayerIfNeeded()
        {
            if (exoPlayer != null)
            {
                // Reusing an existing player restores full volume, which undoes an earlier
                // fade-out or duck.
                Volume = 1;
                return;
            }

            logger.Info($"Setting up exoplayer...");

            var renderersFactory = new DefaultRenderersFactory(context);
            var trackSelector = new DefaultTrackSelector();
            var loadControl = new DefaultLoadControl();
            exoPlayer = ExoPlayerFactory.NewSimpleInstance(renderersFactory, trackSelector, loadControl);

            // One listener per player instance; TeardownMediaPlayer detaches it before release.
            exoPlayerListener = new ExoPlayerListener(this);
            exoPlayer.AddListener(exoPlayerListener);
        }

        private void PrepareIfNeeded()
        {
            if (exoPlayer == null || !playerNeedsToPrepare)
                return;

            logger.Info($"Preparing media player...");
            // The flag is cleared before Prepare, so repeated calls hand the source to the player
            // only once until something sets it true again.
            playerNeedsToPrepare = false;
            exoPlayer.Prepare(playerQueueMediaSource);

            // The head of the playlist is taken as the playing track because preparing starts at
            // the first source.
            if (!playlist.IsNullOrEmpty())
                CurrentTrack = playlist[0];
        }

        private void TeardownMediaPlayer()
        {
            logger.Info($"Teardown media player.");
            if (exoPlayer == null)
            {
                logger.Info($"{nameof(TeardownMediaPlayer)}: ExoPlayer is already null, returning early.");
                return;
            }

            // The listener is detached before Release so that the listener is no longer registered
            // with the player when it shuts down.
            if (exoPlayerListener != null)
            {
                exoPlayer.RemoveListener(exoPlayerListener);
                exoPlayerListener = null;
            }

            exoPlayer.Release();
            exoPlayer.Dispose();
            // Nulling the field makes the next SetupMediaPlayerIfNeeded build a new player.
            exoPlayer = null;
        }

        private void AddTracksToPlay(IList<IxsaZoAPI.Track> newTracks, bool prepend = false,
            bool interruptPlayingTrack = false)
        {
            logger.Debug($"{nameof(AddTracksToPlay)}" +
                         $"(newTracksCount:{newTracks?.Count.ToString() ?? "[null]"}, prepend:{prepend}, " +
                         $"interruptPlayingTrack:{interruptPlayingTrack})");

            if (newTracks.IsNullOrEmpty())
            {
                logger.Error("Tried appending an empty playlist.");
                return;
            }

            var curTrack = CurrentTrack;

            // If we are prepending and interrupting, we should treat like we're continuing the current track in terms
            // of being at the beginning.

            if ((prepend && interruptPlayingTrack) && curTrack != null)
            {
                // Compares by Id, so a different instance of the same track still counts as
                // present.
                var isCurTrackInNewTracks = newTracks.Any(t => t?.Id == curTrack.Id);

                // if the user is more than half way through, they don't really want to replay again.
                if ((exoPlayer?.CurrentPosition ?? 0) > (exoPlayer?.Duration ?? 0) / 2)
                {
                    logger.Info($"PrependPlaylist: Current track is being interrupted and we were " +
                                $"over halfway through already. Discarding it from the queue.");
                }

                // Otherwise the user has decided they want to play the new tracks, but we should maintain on deck the one
                // they were currently part way through.
                else if (!isCurTrackInNewTracks)
                {
                    logger.Info($"PrependPlaylist: Current track is being interrupted but hadn't played to halfway " +
                                $"point yet. Queuing it after the tracks being prepended.");
                    // The current track already heads the playlist and the player queue, so the
                    // prepended tracks go ahead of it and it follows directly after them in both.
                }
                else
                {
                    logger.Info($"PrependPlaylist: Current track is being interrupt and hadn't played to halfway " +
                                $"point yet. However, newTracks contains the current track, so not queuing it back up.");
                }
            }

            // Null tracks and tracks already in the playlist are filtered out, but duplicates
            // within newTracks are kept. For example, playlist [A,B] with new [B,C,null] adds only
            // [C].
            var tracksToAdd = newTracks.Where(t => t != null && !playlist.Contains(t)).ToList();
            if (prepend)
            {
                // InsertRange keeps the new tracks in their given order: prepending [C,D] to [A,B]
                // gives [C,D,A,B].
                playlist.InsertRange(0, tracksToAdd);
            }
            else
            {
                playlist.AddRange(tracksToAdd);
            }

            // The increasing index inserts media sources at 0, 1, 2 and so on, matching the order
            // InsertRange used for the playlist.
            var prependIndex = 0;
            foreach (var track in tracksToAdd)
            {
                logger.Info($"Adding track {track.TrackTitle} " + (prepend ? "to start" : "to end"));

                if (prepend)
                {
                    AddTrackToPlayerQueue(track, prependIndex++);
                    // Prepended sources go ahead of the playing one in playlist order, so the
                    // player is prepared again from the new head by the call below.
                    playerNeedsToPrepare = true;
                }
                else
                {
                    // Appending to the dynamic concatenated source extends the timeline without a
                    // new prepare.
                    AddTrackToPlayerQueue(track);
                }
            }

            logger.Info($"{nameof(AddTracksToPlay)}: now have {playlist.Count} tracks on playlist.");
            // Prepares the player here if needed, which also covers appending to a player that has
            // never been prepared.
            PrepareIfNeeded();

            var playbackWasInterrupted = prepend && interruptPlayingTrack;
            if (playbackWasInterrupted)
            {
                // Spoof a track finished event here to force the app to mark the 'replay'.
                TrackFinished?.Invoke(this, curTrack);

                logger.Info($"We added tracks, and we're interrupting, seek to start of the " +
                            $"player (first window).");
                // Window 0 is now the first prepended track. The resulting seek discontinuity
                // makes ExoPlayerListener recompute CurrentTrack.
                exoPlayer?.SeekTo(0, 0);
            }
        }

        private void AddTrackToPlayerQueue(IxsaZoAPI.Track track, int? index = null)
        {
            logger.Debug($"{nameof(AddTrackToPlayerQueue)}(track:[{track?.TrackTitle ?? "[null]"}], index:[{index?.ToString() ?? "[null]"}])");
            // A null source means nothing reaches the player queue, although the track was already
            // added to the playlist by the caller.
            var source = CreateMediaSourceFromTrack(track);
            if (source == null)
            {
                logger.Warn($"Failed to add media source from track [{track?.TrackTitle ?? "[null]"}] because " +
                            $"created source was null.");
                return;
            }

            if (index == null)
            {
                playerQueueMediaSource.AddMediaSource(source);
            }
            else
            {
                // Inserts at the given position, so later sources shift up by one.
                playerQueueMediaSource.AddMediaSource(index ?? 0, source);
            }
        }

        private IMediaSource CreateMediaSourceFromTrack(IxsaZoAPI.Track track)
        {
            logger.Debug($"{nameof(CreateMediaSourceFromTrack)}(track:[{track?.TrackTitle ?? "[null]"}]");

            // A missing track or URI returns null and the caller skips the track.
            var absoluteUriString = track?.GetTrackUri()?.AbsoluteUri;
            if (absoluteUriString == null)
            {
                logger.Warn($"{nameof(CreateMediaSourceFromTrack)}: Track Absolute URI is null, media source not created.");
                return null;
            }

            IMediaSource source;

            try
            {
                var extractorMediaSource = new ExtractorMediaSource(
                    Parse(absoluteUriString),
                    dataSourceFactory,
                    extractorsFactory,
                    MinLoadableRetryCount,
                    null,
                    null,
                    null,
                    1048576);
                // The listener is given the URL string and receives its events on
                // trackListenerHandler's thread.
                extractorMediaSource.AddEventListener(trackListenerHandler, new TrackLoggerPlayerEventListener(absoluteUriString));
                source = extractorMediaSource;
            }
            catch (Exception e)
            {
                logger.WarnException($"{nameof(CreateMediaSourceFromTrack)} exception, media source not created.", e);
                return null;
            }

            return source;
        }

        private void PretendToBeLiveIfNeeded()
        {
            logger.Debug(nameof(PretendToBeLiveIfNeeded) + "()");
            // Only TrackWithContext tracks take part, and only while a player exists.
            if (!(CurrentTrack is TrackWithContext track) || exoPlayer == null)
                return;

            var playheadOffset = track.Content.PlayheadOffset;
            // An unscheduled track continues only if it has a playhead offset at or past the
            // current position. For example, offset 30 s at position 45 s returns, while offset 60
            // s at position 10 s goes on.
            if (!track.IsScheduled() && (!playheadOffset.HasValue || playheadOffset.Value < exoPlayer.CurrentPositionInSeconds()))
                return;

            // Scheduled tracks take their target from GetCurrentTime. Unscheduled ones reaching
            // here always have an offset, so the fallback of 0 is not reached.
            var streamCurrentTime = track.IsScheduled()
                ? track.GetCurrentTime(app)
                : TimeSpan.FromSeconds(playheadOffset ?? 0);

            if (streamCurrentTime == null)
            {
                // No target time means jumping to the end of the track.
                exoPlayer.SeekTo(exoPlayer.Duration);
                return;
            }

            // For example, position 12 s with target 60 s gives 48, which is at least 5, so
            // playback seeks to 60 s.
            var timeDifference = Math.Abs(exoPlayer.CurrentPositionInSeconds() - streamCurrentTime.Value.TotalSeconds);
            if (timeDifference < MaxLiveTimeOffsetSeconds)
                return;

            SeekTo(streamCurrentTime.Value);
        }

        private async void StartUpdatingProgress()
        {
            logger.Debug($"{nameof(StartUpdatingProgress)}()");
            var delayTime = TimeSpan.FromSeconds(0.5);
            var cts = new CancellationTokenSource();
            // Cancelling the previous token before storing the new one leaves at most one loop
            // publishing progress.
            progressCts?.Cancel();
            progressCts = cts;

            try
            {
                while (!cts.IsCancellationRequested)
                {
                    // The loop ends by itself when the queue empties, the player goes away or
                    // playback is paused.
                    if (playlist.IsNullOrEmpty() || exoPlayer == null || !exoPlayer.PlayWhenReady)
                        return;

                    AudioPlayer.PlaybackTimeUpdated(exoPlayer.CurrentPositionInSeconds());

                    // Duration must be positive so an unknown length cannot trigger it. For
                    // example, duration 200000 at position 191000 leaves 9000 ms, which is below
                    // 10000, so the event fires once.
                    if (!trackChangeImminentTriggered && exoPlayer.Duration > 0 && exoPlayer.Duration - exoPlayer.CurrentPosition < 10000)
                    {
                        trackChangeImminentTriggered = true;
                        TrackChangeImminent?.Invoke(this, null);
                    }

                    // Cancellation makes Task.Delay throw TaskCanceledException, handled below.
                    await Task.Delay(delayTime, cts.Token);
                }
            }
            catch (TaskCanceledException)
            {
                logger.Info($"Cancelled async {nameof(StartUpdatingProgress)}.");
            }
            catch (Exception e)
            {
                logger.ErrorException($"Unhandled exception during {nameof(StartUpdatingProgress)}.", e);
            }
        }

        private void StopUpdatingProgress()
        {
            logger.Debug($"{nameof(StopUpdatingProgress)}()");
            progressCts?.Cancel();
        }

        /// <summary>
        /// Releases the old concatenated source and replaces it with an empty one. The flag is set
        /// so the next PrepareIfNeeded hands the new source to the player.
        /// </summary>
        private void ClearPlaylist()
        {
            logger.Debug($"{nameof(ClearPlaylist)}()");
            checkContentCts?.Cancel();
            playlist.Clear();
            playerQueueMediaSource?.ReleaseSource(null);
            playerQueueMediaSource = new DynamicConcatenatingMediaSource();
            playerNeedsToPrepare = true;
        }

        /// <summary>
        /// Called on a System.Threading.Timer thread-pool thread and posts its work to the player's
        /// thread. Volume is clamped at 0, so repeated
        /// steps always reach 0, and only then is the player paused and the timer released.
        /// </summary>
        private void FadeOutTimeTick(object stateInfo)
        {
            trackListenerHandler.Post(() =>
            {
                if (exoPlayer == null)
                    return;

                Volume -= volumeFadeStep;

                if (Volume > 0)
                    return;

                logger.Debug($"Fade-out finished, pausing player.");
                Pause();
                fadeTimer?.Dispose();
                fadeTimer = null;
            });
        }

        /// <summary>
        /// queueEmpty is true when called after playback ends or fails with an empty playlist, and
        /// false from Stop.
        /// </summary>
        private void MediaPlayerStopped(bool queueEmpty = false)
        {
            logger.Debug($"{nameof(MediaPlayerStopped)}.");
            CloseAudioEffectSession(AudioSessionId);
            playerNeedsToPrepare = true;
            if (exoPlayer != null && exoPlayer.PlayWhenReady)
            {
                exoPlayer.PlayWhenReady = false;
            }
            checkContentCts?.Cancel();
            checkContentCts?.Dispose();
            checkContentCts = null;

            StopUpdatingProgress();
            AudioPlayer.State = PlayerState.Idle;

            // Clearing CurrentTrack raises PropertyChanged and resets the reported time when a
            // track was set.
            CurrentTrack = null;

            // TracksQueueExhausted is raised last, after state, progress and the content token
            // have been reset.
            if (queueEmpty)
                TracksQueueExhausted?.Invoke(this, null);
        }

        private void OnAudioFocusChanged(PlaybackService.AudioFocusState focusState)
        {
            audioFocus = focusState;
            // Captured before Pause, because Pause makes IsPlaying false and clears the resume
            // flag. The flag is therefore set after Pause.
            var shouldResumePlayback = IsPlaying;

            switch (audioFocus)
            {
                case PlaybackService.AudioFocusState.NoFocus:
                    Pause();
                    resumePlaybackUponRegainingAudioFocus = shouldResumePlayback;
                    // A pending focus request is completed with failure.
                    if (RequestAudioFocusTcs != null)
                    {
                        SetAudioFocusResult(false);
                    }
                    break;
                case PlaybackService.AudioFocusState.NoFocusTransient:
                    Pause();
                    resumePlaybackUponRegainingAudioFocus = shouldResumePlayback;
                    break;
                case PlaybackService.AudioFocusState.NoFocusCanDuck:
                    // Ducking lowers volume to 0.1 without pausing; regaining focus restores it to
                    // 1.
                    Volume = 0.1f;
                    break;
                case PlaybackService.AudioFocusState.Focused:
                    // A pending focus request is completed with success, and the break skips the
                    // resume and volume reset below.
                    if (RequestAudioFocusTcs != null)
                    {
                        SetAudioFocusResult(true);
                        break;
                    }

                    if (resumePlaybackUponRegainingAudioFocus)
                        Play();

                    Volume = 1;
                    break;
            }
        }

        private void AppOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                // Losing the member session stops playback and clears the queues.
                case nameof(app.MemberSession):
                    if (app?.MemberSession == null)
                        Stop();
                    break;
            }
        }

        private void PlaybackServiceOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(PlaybackService.Focus):
                    OnAudioFocusChanged(PlaybackService.Focus);
                    break;
            }
        }

        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The event is declared with new, so this raises only TrackPlayer's PropertyChanged
            // and not the base class's.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Receives ExoPlayer callbacks and works directly on the outer player's private queues and
        /// flags.
        /// </summary>
        private class ExoPlayerListener : PlayerDefaultEventListener
        {
            private readonly TrackPlayer exoTrackPlayer;
            private Logger logger = LogManager.GetLogger(nameof(ExoPlayerListener));

            /// <summary>
            /// Remembers the previous playback state so a repeated ended report is handled only
            /// once.
            /// </summary>
            private int? lastState = null;

            public ExoPlayerListener(TrackPlayer exoTrackPlayer)
            {
                this.exoTrackPlayer = exoTrackPlayer;
            }

            public override void OnPlayerError(ExoPlaybackException e)
            {
                base.OnPlayerError(e);
                logger.Error($"{nameof(OnPlayerError)}. {e}");

                // Some error has occurred, try skipping to the next track at least.
                if ((exoTrackPlayer.playlist?.Count ?? 0) == 0)
                {
                    exoTrackPlayer.logger.Warn($"MediaPlayer Error and no further tracks lined up; Trying to get new tracks.");
                    // Clearing the track first means MediaPlayerStopped does not raise another
                    // property change.
                    exoTrackPlayer.CurrentTrack = null;
                    exoTrackPlayer.MediaPlayerStopped(true);
                    exoTrackPlayer.FreshPlaylistRequested?.Invoke(this, null);
                    return;
                }

                exoTrackPlayer.logger.Warn($"MediaPlayer Error, skipping to next track.");
                // The failing track is reported as finished and dropped from the head of both
                // queues.
                exoTrackPlayer.TrackFinished?.Invoke(this, exoTrackPlayer.CurrentTrack);
                exoTrackPlayer.CurrentTrack = null;
                exoTrackPlayer.RemoveFirstItemFromPlaylist();
                exoTrackPlayer.playerNeedsToPrepare = true;
                // Clearing PlayWhenReady is needed because Play returns early while IsPlaying is
                // true. With the flag set above, Play then prepares the player again with the
                // remaining queue.
                exoTrackPlayer.CancelPlayingWhenReady();
                exoTrackPlayer.Play();
            }

            public override void OnPlayerStateChanged(bool playWhenReady, int playbackState)
            {
                base.OnPlayerStateChanged(playWhenReady, playbackState);
                logger.Info($"OnPlayerStateChanged: playWhenReady: {playWhenReady}, playbackState: {playbackState}");

                // The previous state is copied before being overwritten so the ended case can
                // compare against it.
                var lastStateCopy = lastState;
                lastState = playbackState;

                // Defaults to Idle, so a repeated ended state and any unlisted state both report
                // Idle.
                var exoState = PlayerState.Idle;

                // Player States from API 
                // https://developers.google.com/android/reference/com/google/android/exoplayer2/Player.EventListener.html#onPlayerStateChanged(boolean,%20int)
                switch (playbackState)
                {
                    case Com.Google.Android.Exoplayer2.Player.StateIdle:
                        exoState = PlayerState.Idle;
                        break;
                    case Com.Google.Android.Exoplayer2.Player.StateEnded:
                        if (lastStateCopy == Com.Google.Android.Exoplayer2.Player.StateEnded)
                        {
                            logger.Debug($"We already were in ended state, not doing anything.");
                        }
                        else
                        {
                            exoState = PlayerState.Idle;
                            exoTrackPlayer.TrackFinished.Invoke(exoTrackPlayer, exoTrackPlayer.CurrentTrack);
                            // Runs after TrackFinished so subscribers still see the finished track
                            // before CurrentTrack is cleared.
                            exoTrackPlayer.MediaPlayerStopped(true);
                        }
                        break;
                    case Com.Google.Android.Exoplayer2.Player.StateBuffering:
                        exoState = PlayerState.Buffering;
                        break;
                    case Com.Google.Android.Exoplayer2.Player.StateReady:
                        // Ready but paused is reported as Idle, not Playing.
                        exoState = playWhenReady ? PlayerState.Playing : PlayerState.Idle;
                        break;
                }

                // Written last, after MediaPlayerStopped has already set Idle in the ended case.
                exoTrackPlayer.AudioPlayer.State = exoState;
            }

            public override void OnPositionDiscontinuity(int reason)
            {
                base.OnPositionDiscontinuity(reason);
                logger.Info($"OnPositionDiscontinuity: reason:{reason}");

                switch (reason)
                {
                    case Com.Google.Android.Exoplayer2.Player.DiscontinuityReasonPeriodTransition:
                        // A period transition means the player moved on by itself to the next
                        // concatenated source.
                        MoveToNextTrack();
                        break;
                    case Com.Google.Android.Exoplayer2.Player.DiscontinuityReasonSeek:
                        // Seeks, such as the jump to window 0 after a prepend, only recompute
                        // which track is current.
                        UpdateCurrentlyPlayingTrack();
                        break;
                    default:
                        break;
                }
            }

            public override void OnTimelineChanged(Com.Google.Android.Exoplayer2.Timeline timeline,
                Java.Lang.Object manifest, int reason)
            {
                base.OnTimelineChanged(timeline, manifest, reason);

                logger.Info($"OnTimelineChanged: timeline.IsEmpty:{timeline.IsEmpty}, reason:{reason}");

                switch (reason)
                {
                    // Dynamic timeline changes come from sources being added to or removed from
                    // the concatenated source.
                    case Com.Google.Android.Exoplayer2.Player.TimelineChangeReasonDynamic:
                        //HACK: Media sources may wipe the reference to the current track before calling OnPositionDiscontinuity
                        UpdateCurrentlyPlayingTrack();
                        break;
                }
            }

            private void MoveToNextTrack()
            {
                logger.Debug($"{nameof(MoveToNextTrack)}(), CurrentTrackName: " + (exoTrackPlayer.CurrentTrack?.TrackTitle ?? "[null]"));

                // The order is needed: TrackFinished sees the outgoing track, then the lookup runs
                // while the old head is still in the playlist. For example, with [A,B,C] and
                // period 1, CurrentTrack becomes B, then A is removed from both queues, leaving
                // [B,C] with B at index 0.
                exoTrackPlayer.TrackFinished.Invoke(exoTrackPlayer, exoTrackPlayer.CurrentTrack);
                UpdateCurrentlyPlayingTrack();
                exoTrackPlayer.RemoveFirstItemFromPlaylist();
                // Resetting the flag lets the next track raise TrackChangeImminent.
                exoTrackPlayer.trackChangeImminentTriggered = false;
            }

            private void UpdateCurrentlyPlayingTrack()
            {
                logger.Debug($"{nameof(UpdateCurrentlyPlayingTrack)}(), CurrentTrackName: " + (exoTrackPlayer.CurrentTrack?.TrackTitle ?? "[null]"));

                if (exoTrackPlayer.playlist.IsNullOrEmpty())
                {
                    exoTrackPlayer.CurrentTrack = null;
                    return;
                }

                // Assumes exoPlayer is not null. ElementAtOrDefault yields null when the period
                // index is past the end, for example index 3 with two entries, so CurrentTrack
                // becomes null.
                var currentPeriodIndex = exoTrackPlayer.exoPlayer.CurrentPeriodIndex;
                var track = exoTrackPlayer.playlist.ElementAtOrDefault(currentPeriodIndex);
                exoTrackPlayer.CurrentTrack = track;
            }
        }
    }
}
