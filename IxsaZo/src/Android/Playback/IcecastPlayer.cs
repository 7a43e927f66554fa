/*
 * Plays an Icecast stream on Android through an EnhancedAudioTrack, and ties playback to the app,
 * the playback service and audio focus. StartAudio queues StreamAudio onto a dedicated background
 * AsyncContextThread with a fresh cancellation token, and StopAudio stops the track and cancels
 * that token. Connection event handlers post through a Handler on the main looper before touching
 * AudioPlayer. NextStreamUri works the other way, blocking its caller until the main looper
 * supplies an answer. A session counter keeps a delayed fade-out stop from ending a later session,
 * and focus loss records whether to resume when focus returns.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Media;
using IxsaZo.Android.Services;
using IxsaZo.Logging;
using IxsaZo.Playback;
using IxsaZo.Streaming;
using Nito.AsyncEx;

using Enum = System.Enum;
using Exception = System.Exception;

namespace IxsaZo.Android.Playback
{
    /// <summary>
    /// An Android audio player that uses platform media codecs to decode Icecast streams for playback.
    /// <para>
    /// Uses AudioTrack for playback.
    /// </para>
    /// <para>
    /// Owner of logic for buffering, fading, and handling reconnects.
    /// </para>
    /// </summary>
    public partial class IcecastPlayer : BasePlayer, IIcecastPlayer, SeamlessIcecastConnection.IStreamProvider
    {
        public const float MaximumSecondsToBufferIntoAudioTrack = 5f;

        private readonly Logger logger = LogManager.GetLogger("IcecastPlayer");
        private readonly object onlyStreamOneAtATime = new object();
        private readonly IxsaZoApplication app;

        private CancellationTokenSource playbackCancellationTokenSource;
        private global::Android.OS.Handler handler;
        /// <summary>
        /// Volatile copy of the app's network type, refreshed by AppOnPropertyChanged, so any
        /// thread can read it without going through the app.
        /// </summary>
        private volatile IxsaZoApplication.NetworkType activeNetworkType;
        private float fadeDuration;
        /// <summary>
        /// Set together with fadeDuration by the timed stop; volatile so the write is seen by other
        /// threads without a lock.
        /// </summary>
        private volatile bool fadeRequested;
        /// <summary>
        /// Seconds of audio held in the hardware track, added to the stream's buffered time in
        /// TimeDelayBehindLive.
        /// </summary>
        private float hardwareAudioBufferSeconds;

        /// <summary>
        /// Single dedicated thread on which StreamAudio runs; disposed in Dispose.
        /// </summary>
        private AsyncContextThread backgroundPlaybackThread;
        private Task backgroundPlaybackTask;
        /// <summary>
        /// Incremented by each Play so a pending timed stop can tell whether its own session is
        /// still the current one.
        /// </summary>
        private int playbackSession;

        /// <summary>
        /// Set on focus loss to whether playback was running, and cleared by every Stop.
        /// </summary>
        private bool resumePlaybackUponRegainingAudioFocus;
        private PlaybackService.AudioFocusState audioFocus;
        private EnhancedAudioTrack audioTrack;
        
        /// <summary>
        /// Create a new instance.
        /// </summary>
        public IcecastPlayer(Application context) : base(context)
        {
            // Handler on the main looper; every AudioPlayer update from the connection callbacks
            // is posted through it.
            handler = new global::Android.OS.Handler(context.MainLooper);
            this.backgroundPlaybackThread = new AsyncContextThread();
            this.app = context.App;
            // Dispose removes this subscription.
            this.app.PropertyChanged += AppOnPropertyChanged;
            this.activeNetworkType = app.ActiveNetworkType;
            logger.Info("Instantiating player. Supported audio codecs on this device: {0}", AudioCodecDescriptions);
        }

        /// <summary>
        /// Gets the active network type.
        /// </summary>
        public IxsaZoApplication.NetworkType ActiveNetworkType { get { return activeNetworkType; } }
        
        /// <summary>
        /// Gets the libraries estimated time delay behind the live stream.
        /// </summary>
        public TimeSpan TimeDelayBehindLive { get; private set; }

        /// <summary>
        /// Get whether this instance is manipulating a ChromeCast or not.
        /// </summary>
        public bool IsGoogleCastPlayer
        {
            get { return false; }
        }

        /// <summary>
        /// Get a description of the audio codecs available in this device.
        /// </summary>
        static string AudioCodecDescriptions
        {
            get
            {
                var count = MediaCodecList.CodecCount;
                List<string> codecDescriptions = new List<string>();
                for (int i = 0; i < count; i++)
                {
                    MediaCodecInfo info = MediaCodecList.GetCodecInfoAt(i);
                    // Only decoders with at least one audio/ MIME type are listed, each as
                    // name[type type], e.g. name[audio/mpeg audio/flac].
                    if (info.IsEncoder) continue;

                    var mime = info.GetSupportedTypes().Where(c => c.StartsWith("audio/")).ToArray();
                    if (mime.Length == 0) continue;

                    codecDescriptions.Add(string.Format("{0}[{1}]", info.Name, string.Join(" ", mime)));
                }

                return string.Join(", ", codecDescriptions);
            }
        }

        private void ConnectionOnMetadata(object sender, SeamlessIcecastConnection.MetadataEventArgs args)
        {
            // The title is set on the main looper rather than on the thread that raised the
            // metadata event.
            this.handler.Post(() => AudioPlayer.StreamTitle = args.Track);
        }

        public Uri NextStreamUri()
        {
            // A capacity-1 collection serves as a one-shot handoff. Take blocks until the posted
            // action adds the result, so calling this on the main looper's own thread would block
            // forever, since the action could never run.
            var resultHolder = new BlockingCollection<Uri>(1);
            this.handler.Post(() => resultHolder.Add(AudioPlayer.NextStreamUri()));
            var result = resultHolder.Take();
            resultHolder.Dispose();
            return result;
        }

        private void ConnectionOnPeriodic(object sender, EventArgs e)
        {
            var connection = (SeamlessIcecastConnection) sender;
            // Values are read now, before posting, so the posted update and the delay estimate use
            // this tick's snapshot.
            var timestamp = connection.CurrentTimestamp.TotalSeconds;
            var bufferInSeconds = (float)connection.BufferedDuration.TotalSeconds;
            handler.Post(() =>
            {
                AudioPlayer.PlaybackTimeUpdated(timestamp);
            });
            // For example, 3 s buffered in the connection plus 1.5 s in the hardware track gives
            // 4.5 s behind live. This is set on the caller's thread, not posted.
            TimeDelayBehindLive = TimeSpan.FromSeconds(bufferInSeconds + this.hardwareAudioBufferSeconds);
        }

        private void ConnectionComplete(object sender, SeamlessIcecastConnection.CompletionEventArgs args)
        {
            if (args.AuthenticationFailure)
            {
                this.logger.Error("Stream authentication failed");
                // An authentication failure is reported and playback stopped on the main looper; a
                // restart request only restarts audio, leaving IsPlaying and the session
                // unchanged.
                handler.Post(() =>
                {
                    AudioPlayer.StreamAuthenticationFailed();
                    Stop();
                });
            }
            else if (args.ShouldRestartPlayback)
            {
                handler.Post(Restart);
            }
        }

        private void Restart()
        {
            StopAudio();
            StartAudio();
        }
        
        public void DataConsumed(DataUseCounter.UsageType usageType, long amount)
        {
        }

        /// <summary>
        /// Start playback.
        /// </summary>
        public void Play()
        {
            if (IsPlaying)
            {
                // Redundant play request, sometimes you can receive consecutive client.play/client.pause calls
                logger.Debug("Already playing, ignoring redundant play request");
                return;
            }

            // Without a member session the request is ignored; AppOnPropertyChanged also stops
            // playback when the session is cleared.
            if (this.app.MemberSession == null) return;

            logger.Info("Starting playback");
            // A new session makes any pending timed stop from an earlier session a no-op.
            this.playbackSession++;
            this.app.AudioPlayer.State = AudioPlayer.PlayerState.Buffering;
            // StartAudio is async void and returns at its first await, so IsPlaying is set before
            // the streaming task has been stored.
            StartAudio();
            IsPlaying = true;
        }

        /// <summary>
        /// Stop playback.
        /// </summary>
        public override void Stop()
        {
            base.Stop();
            // An explicit stop cancels auto-resume; OnAudioFocusChanged sets the flag again after
            // calling Stop.
            this.resumePlaybackUponRegainingAudioFocus = false;

            if (!IsPlaying) return;

            StopAudio();
            IsPlaying = false;

            AudioPlayer.State = AudioPlayer.PlayerState.Idle;
        }

        public void FadeOutAndStop(TimeSpan fadeOutDuration)
        {
            Stop(fadeOutDuration);
        }

        /// <summary>
        /// Fade out playback and stop after specified duration.
        /// </summary>
        private async void Stop(TimeSpan fadeOutDuration)
        {
            if (!IsPlaying) return;

            // Compared after the delay, so a Play in between keeps the new session running.
            var session = this.playbackSession;
            // Stored in seconds as a float, e.g. 2.5 for a 2500 ms fade.
            this.fadeDuration = (float) fadeOutDuration.TotalSeconds;
            this.fadeRequested = true;
            // Stop runs after the fade duration whether or not the fade finished, since the delay
            // is not tied to the audio written, unless a new playback session has started since.
            await Task.Delay(fadeOutDuration);
            if (session == this.playbackSession)
            {
                Stop();
            }
        }

        private async void StartAudio()
        {
            // A fresh token source for each start; StopAudio cancels, disposes and clears it.
            playbackCancellationTokenSource = new CancellationTokenSource();
            // Awaiting the outer task yields the task StreamAudio returned, which is kept so a
            // later StopAudio can wait on it.
            backgroundPlaybackTask = await backgroundPlaybackThread.Factory.StartNew(
                StreamAudio, CancellationToken.None);
        }

        private void StopAudio()
        {
            try
            {
                // The track is stopped first so output ends at once, then the streaming task is
                // cancelled.
                if (this.playbackCancellationTokenSource != null)
                {
                    if (this.audioTrack != null)
                    {
                        this.audioTrack.Stop();
                    }

                    // The streaming task is not waited for here: it may itself be waiting on the
                    // main looper for the next stream URI.
                    this.playbackCancellationTokenSource.Cancel();
                }
                else
                {
                    // With no token source, as after an earlier StopAudio, this waits for the last
                    // streaming task instead.
                    this.backgroundPlaybackTask.Wait();
                }
            }
            catch (TaskCanceledException)
            {
            }
            catch (AggregateException ex)
            {
                // A single wrapped TaskCanceledException is normal cancellation and is not logged.
                if (ex.InnerExceptions.Count == 1 && ex.InnerExceptions[0] is TaskCanceledException)
                {
                }
                else
                {
                    logger.WarnException("Exception while stopping playback", ex);
                }
            }
            catch (Exception ex)
            {
                logger.WarnException("Exception while stopping playback", ex);
            }

            // Disposed and cleared even after an exception, so the next StopAudio takes the
            // waiting branch unless StartAudio runs first.
            if (this.playbackCancellationTokenSource != null)
            {
                this.playbackCancellationTokenSource.Dispose();
            }
            this.playbackCancellationTokenSource = null;
        }

        private void SetPlayingState()
        {
            AudioPlayer.State = AudioPlayer.PlayerState.Playing;
        }

        void OnAudioFocusChanged(PlaybackService.AudioFocusState focusState)
        {
            this.audioFocus = focusState;
            // Captured before Stop, which clears IsPlaying, so the resume flag reflects the state
            // before focus was lost.
            var wasPlaying = IsPlaying;

            switch (this.audioFocus)
            {
                case PlaybackService.AudioFocusState.Focused:
                    if (this.resumePlaybackUponRegainingAudioFocus)
                    {
                        // Play itself ignores the request if already playing or if there is no
                        // member session.
                        Play();
                    }
                    break;

                case PlaybackService.AudioFocusState.NoFocusCanDuck:
                    // Keep playing as usual
                    break;

                case PlaybackService.AudioFocusState.NoFocusTransient:
                    // Transient loss stops playback but remembers whether to resume when focus
                    // comes back.
                    Stop();
                    this.resumePlaybackUponRegainingAudioFocus = wasPlaying;
                    break;

                case PlaybackService.AudioFocusState.NoFocus:
                    Stop();
                    this.resumePlaybackUponRegainingAudioFocus = wasPlaying;
                    
                    if (RequestAudioFocusTcs != null)
                    {
                        // We're still in the middle of calling RequestAudioFocus, forfeit on behalf of the service so we don't block indefinitely
                        SetAudioFocusResult(false);
                    }
                    break;
            }
        }

        void AppOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case "ActiveNetworkType":
                    // Keeps the volatile copy in step with the app.
                    this.activeNetworkType = this.app.ActiveNetworkType;
                    break;

                case "MemberSession":
                    if (this.app.MemberSession == null)
                    {
                        Stop();
                    }
                    break;
            }
        }

        protected override void BinderOnConnected(object sender, EventArgs args)
        {
            base.BinderOnConnected(sender, args);

            if (PlaybackService != null)
            {
                // Focus changes from the service reach OnAudioFocusChanged through this
                // subscription; BinderOnDisconnected and Dispose remove it.
                PlaybackService.PropertyChanged += PlaybackServiceOnPropertyChanged;
            }
        }

        protected override void BinderOnDisconnected(object sender, EventArgs args)
        {
            base.BinderOnDisconnected(sender, args);

            if (this.PlaybackService != null)
            {
                this.PlaybackService.PropertyChanged -= PlaybackServiceOnPropertyChanged;
            }
        }

        void PlaybackServiceOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Focus":
                    OnAudioFocusChanged(PlaybackService.Focus);
                    break;
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            logger.Info("Disposing instance");
            // Stop runs before the background thread is disposed, so streaming is cancelled first.
            Stop();
            this.backgroundPlaybackThread.Dispose();
            this.backgroundPlaybackThread = null;
            app.PropertyChanged -= AppOnPropertyChanged;
            // A null token removes every pending post, so none runs after disposal.
            this.handler.RemoveCallbacksAndMessages(null);
            this.handler = null;
            if (this.PlaybackService != null)
            {
                this.PlaybackService.PropertyChanged -= PlaybackServiceOnPropertyChanged;
            }
        }
    }
}
