/*
 * Wraps the platform audio track for 16-bit PCM byte writes. It scales each written block by a
 * volume ramp and tracks bytes queued against bytes played, so it can report when playback catches
 * up with the queued data. Every byte Write passes through FadeAudioData, which asks
 * NextFadeMultipliers for per-frame gains. AudioWritten then adds the accepted count to the
 * enqueued total, advances the fade and moves the notification marker. The track registers itself
 * as its own position listener, and the marker and quarter-second callbacks compare the play head
 * with the enqueued total. One lock guards the counters and fade state shared by Write,
 * FadeToVolume and those callbacks.
 */
using System;
using Android.Media;
using Android.Runtime;
using Java.Lang;
using Java.Nio;
using IxsaZo.Logging;
using Debug = System.Diagnostics.Debug;
using Math = System.Math;

namespace IxsaZo.Android.Playback
{
    /// <summary>
    /// An audio track that supports multidirectional buffers and fading.
    /// </summary>
    public class EnhancedAudioTrack : AudioTrack, AudioTrack.IOnPlaybackPositionUpdateListener
    {
        private readonly Logger logger = LogManager.GetLogger("EnhancedAudioTrack");
        /// <summary>
        /// Bytes in one output frame: 2 bytes per 16-bit sample times 1 or 2 channels, so 4 for
        /// stereo and 2 for mono. Set in Initialize and used for every byte/frame conversion.
        /// </summary>
        private int bytesPerOutputFrame;
        /// <summary>
        /// Set when BufferUnderrun is raised; while it is set, later callbacks return before
        /// raising the event again.
        /// </summary>
        private bool underrunSignaled;
        /// <summary>
        /// Guards enqueuedBytes, playedBytes and every fade field, which are touched by the writing
        /// thread, by FadeToVolume and by the position callbacks.
        /// </summary>
        private readonly object byteCountersLock = new object();
        /// <summary>
        /// Running total of bytes the base Write reported as accepted; zero or negative results are
        /// not counted.
        /// </summary>
        private int enqueuedBytes;
        private int playedBytes;
        /// <summary>
        /// Shared by all instances: the buffer size that last succeeded, used as a cap on later
        /// requests in CreateTrackWithMaximumSupportedBufferSize. It starts unbounded.
        /// </summary>
        private static int maximumSupportedBufferSize = Int32.MaxValue;
        /// <summary>
        /// Length in frames of the current fade; zero means no fade is running.
        /// </summary>
        private int fadeDurationSamples;
        /// <summary>
        /// Frames still to be written before the fade ends, reduced by AudioWritten as data is
        /// accepted.
        /// </summary>
        private int remainingFadeSamples;
        /// <summary>
        /// Volume at the start of the current fade; the ramp moves from here toward fadedVolume.
        /// </summary>
        private float fadeStartVolume;
        /// <summary>
        /// Target gain, and the steady gain once a fade ends; above 0.999 with no fade running,
        /// data is written unscaled.
        /// </summary>
        private float fadedVolume;

        /// <summary>
        /// Creates a new EnhancedAudioTrack.
        /// </summary>
        public EnhancedAudioTrack(AudioAttributes attributes, AudioFormat format, int bufferSizeInBytes, [GeneratedEnum] AudioTrackMode mode, int sessionId) 
            : base(attributes, format, bufferSizeInBytes, mode, sessionId)
        {
            // Every constructor ends with Initialize, which relies on the native track already
            // built by the base constructor to read its state, rate, format and channels.
            Initialize();
        }

        /// <summary>
        /// Creates a new EnhancedAudioTrack.
        /// </summary>
        public EnhancedAudioTrack([GeneratedEnum] Stream streamType, int sampleRateInHz, [GeneratedEnum] ChannelOut channelConfig, [GeneratedEnum] Encoding audioFormat, int bufferSizeInBytes, [GeneratedEnum] AudioTrackMode mode) 
            : base(streamType, sampleRateInHz, channelConfig, audioFormat, bufferSizeInBytes, mode)
        {
            Initialize();
        }

        /// <summary>
        /// Creates a new EnhancedAudioTrack.
        /// </summary>
        public EnhancedAudioTrack([GeneratedEnum] Stream streamType, int sampleRateInHz, [GeneratedEnum] ChannelOut channelConfig, [GeneratedEnum] Encoding audioFormat, int bufferSizeInBytes, [GeneratedEnum] AudioTrackMode mode, int sessionId) 
            : base(streamType, sampleRateInHz, channelConfig, audioFormat, bufferSizeInBytes, mode, sessionId)
        {
            Initialize();
        }

        /// <summary>
        /// Handle constructor the Android runtime uses to wrap an existing Java object; it runs the
        /// same setup as the others.
        /// </summary>
        protected EnhancedAudioTrack(IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            Initialize();
        }

        /// <summary>
        /// Called when this audio track catches up with our enqueued timeline i.e. A real buffer underrun has occurred.
        /// </summary>
        public event EventHandler<EventArgs> BufferUnderrun;

        /// <summary>
        /// Gets or sets the current volume gain used when playing the signal.
        /// 
        /// This value is applied on top of the volume after this instance is constructed.
        /// </summary>
        public float FadedVolume
        {
            // Reads and writes take the counters lock so they never interleave with a fade
            // calculation in progress.
            get { lock (this.byteCountersLock) { return this.fadedVolume; } }
            set { lock (this.byteCountersLock) { this.fadedVolume = value; } }
        }

        /// <summary>
        /// Creates an <see cref="AudioTrack"/> instance with the maximum supported buffer size.
        /// 
        /// <paramref name="maximumBufferSizeInBytes"/> limits the maximum requested buffer size.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public static EnhancedAudioTrack CreateTrackWithMaximumSupportedBufferSize([GeneratedEnum] Stream streamType, int sampleRateInHz,
            [GeneratedEnum] ChannelOut channelConfig, [GeneratedEnum] Encoding audioFormat, int maximumBufferSizeInBytes,
            [GeneratedEnum] AudioTrackMode mode, out int createdBufferSizeInBytes)
        {
            var debugLogger = LogManager.GetLogger("EnhancedAudioTrack");
            // Assumes 2-byte samples: stereo gives 4 bytes per frame, anything else 2; used for
            // the step size and the logged seconds.
            var bytesPerOutputFrame = (channelConfig == ChannelOut.Stereo ? 2 : 1) * 2;
            var minBufferSize = GetMinBufferSize(sampleRateInHz, channelConfig, audioFormat);
            // Start from the request capped by the cached size, but never below the platform
            // minimum. For example, a request of 2,000,000 with a cache of 352,800 starts at
            // 352,800.
            var bufferSize = Math.Max(minBufferSize, Math.Min(maximumBufferSizeInBytes, maximumSupportedBufferSize));
            EnhancedAudioTrack track;
            while (true)
            {
                debugLogger.Debug("Attempting to create output audio track: {0} hz {1}, {2} byte buffer ({3} seconds)", sampleRateInHz, channelConfig, bufferSize, (float)bufferSize / bytesPerOutputFrame / sampleRateInHz);
                track = new EnhancedAudioTrack(streamType, sampleRateInHz, channelConfig, audioFormat, bufferSize, mode);
                // Stop trying once the track initializes, or once the size has reached the
                // minimum; in the second case the track may be uninitialized, so callers must
                // check State.
                if (track.State == AudioTrackState.Initialized || bufferSize == minBufferSize)
                {
                    debugLogger.Info("Output audio track created: {0} hz {1}, {2} byte buffer ({3} seconds)", sampleRateInHz, channelConfig, bufferSize, (float)bufferSize / bytesPerOutputFrame / sampleRateInHz);

                    // The cache is updated only when the request was within the current cap, so a
                    // small successful request also lowers the cap for later calls.
                    if (maximumBufferSizeInBytes <= maximumSupportedBufferSize)
                    {
                        maximumSupportedBufferSize = bufferSize;
                    }
                    break;
                }

                // Release the failed native track before retrying so its resources are not held
                // across attempts.
                track.Release();

                debugLogger.Warn("Couldn't create audio track with {0} byte buffer, will retry with smaller size", bufferSize);
                // Step down by half a second of audio; stereo at 44100 Hz removes 4 * 44100 / 2 =
                // 88,200 bytes per attempt, and the clamp below ends the loop at the minimum.
                bufferSize -= bytesPerOutputFrame * sampleRateInHz / 2;
                bufferSize = Math.Max(bufferSize, minBufferSize);
            }

            createdBufferSizeInBytes = bufferSize;
            return track;
        }

        public override int Write(ByteBuffer audioData, int sizeInBytes, WriteMode writeMode)
        {
            // Fading runs before the base write so the platform gets scaled samples; counters move
            // only by the count the platform reports.
            var written = base.Write(FadeAudioData(audioData, sizeInBytes), sizeInBytes, writeMode);
            AudioWritten(written);
            return written;
        }

        public override int Write(byte[] audioData, int offsetInBytes, int sizeInBytes)
        {
            // The faded array keeps the same layout, so the unchanged offset still points at the
            // first sample.
            var written = base.Write(FadeAudioData(audioData, offsetInBytes, sizeInBytes), offsetInBytes, sizeInBytes);
            AudioWritten(written);
            return written;
        }

        public override int Write(float[] audioData, int offsetInFloats, int sizeInFloats, WriteMode writeMode)
        {
            // Float and short writes throw so that every queued byte passes through fading and
            // byte counting.
            throw new UnsupportedOperationException("Only bytes are implemented for now");
        }

        public override int Write(short[] audioData, int offsetInShorts, int sizeInShorts)
        {
            throw new UnsupportedOperationException("Only bytes are implemented for now");
        }

        public void FadeToVolume(float targetVolume, TimeSpan duration)
        {
            lock (this.byteCountersLock)
            {
                // If a fade is still running, the new ramp starts from the volume already reached
                // rather than jumping. For example, a fade from 0 to 1 over 1000 frames with 250
                // left gives 0 * 0.25 + 1 * 0.75 = 0.75.
                if (this.fadeDurationSamples > 0)
                {
                    this.fadeStartVolume = this.fadeStartVolume * (this.remainingFadeSamples / (float)this.fadeDurationSamples) +
                        this.fadedVolume * (1.0f - this.remainingFadeSamples / (float)this.fadeDurationSamples);
                }
                else
                {
                    this.fadeStartVolume = this.fadedVolume;
                }

                this.fadedVolume = targetVolume;
                // Duration is converted to frames at the track's rate, so 2 s at 44100 Hz is
                // 88,200. A zero duration gives 0, which NextFadeMultipliers treats as an
                // immediate step to the target.
                this.remainingFadeSamples = this.fadeDurationSamples = (int)(duration.TotalSeconds * this.SampleRate);
            }
        }

        public void OnMarkerReached(AudioTrack track)
        {
            // The marker sits at the end of the enqueued data, so reaching it runs the same
            // underrun check as the periodic callback.
            OnPeriodicNotification(track);
        }

        public void OnPeriodicNotification(AudioTrack track)
        {
            // Skip the check once the track is no longer initialized.
            if (State != AudioTrackState.Initialized) return;

            int playbackHeadPosition;
            try
            {
                // Reading the head can throw IllegalStateException while the track is being torn
                // down; this callback is then skipped.
                playbackHeadPosition = track.PlaybackHeadPosition;
            }
            catch (Java.Lang.IllegalStateException caught)
            {
                logger.WarnException("IllegalStateException caught, skipping..", caught);
                return;
            }

            int enqueuedBytes;
            lock (this.byteCountersLock)
            {
                // Head position is in frames; 44,100 stereo frames become 176,400 played bytes.
                this.playedBytes = playbackHeadPosition * this.bytesPerOutputFrame;
                enqueuedBytes = this.playedBytes;
                // No underrun while the head is still behind the enqueued total, and none once one
                // has been reported.
                if (this.playedBytes < this.enqueuedBytes || this.underrunSignaled) return;
            }

            this.underrunSignaled = true;

            // Hitting this means that the audio waiting in our output audio track has been played to the speaker jack
            logger.Error("Buffer underrun {0} >= {1} detected.", enqueuedBytes, this.enqueuedBytes);

            if (this.BufferUnderrun == null) return;
            // The event is raised outside the counters lock, on whichever thread delivered the
            // position callback.
            this.BufferUnderrun(this, EventArgs.Empty);
        }

        public override void SetPlaybackPositionUpdateListener(IOnPlaybackPositionUpdateListener listener)
        {
            // Replacing the listener would stop the underrun checks, because the track registers
            // itself in Initialize.
            throw new UnsupportedOperationException("This is used internally by this subclass and the override is not yet implemented");
        }

        private void Initialize()
        {
            // A track that failed to initialize gets no listener, no frame size and no volume
            // setup.
            if (State != AudioTrackState.Initialized) return;

            // Periodic callback every SampleRate / 4 frames, which is a quarter second of audio.
            SetPositionNotificationPeriod(SampleRate / 4);
            base.SetPlaybackPositionUpdateListener(this);

            // The format check runs after the listener is registered; the fade code decodes only
            // 2-byte little-endian samples.
            if (AudioFormat != Encoding.Pcm16bit)
            {
                throw new UnsupportedOperationException("Only 16-bit PCM is implemented for now");
            }

            this.bytesPerOutputFrame = ((ChannelConfiguration == ChannelOut.Stereo) ? 2 : 1) * 2;
            // Start at full volume so writes pass through unscaled until a fade is requested.
            FadedVolume = 1.0f;
        }

        private void AudioWritten(int written)
        {
            // Error codes and zero-length writes change no counters.
            if (written <= 0) return;

            lock (this.byteCountersLock)
            {
                this.enqueuedBytes += written;
                // The fade advances by the frames actually accepted, so a partial write advances
                // it only partly. Once it passes the end, the fade is cleared and fadedVolume
                // becomes the steady gain.
                this.remainingFadeSamples -= written / bytesPerOutputFrame;
                if (this.remainingFadeSamples <= 0)
                {
                    this.fadeDurationSamples = 0;
                    this.remainingFadeSamples = 0;
                }

                // The marker is set to the total enqueued frames, so OnMarkerReached fires when
                // playback reaches the last written frame.
                SetNotificationMarkerPosition(this.enqueuedBytes / this.bytesPerOutputFrame);
            }
        }

        private ByteBuffer FadeAudioData(ByteBuffer audioData, int sizeInBytes)
        {
            var numFrames = sizeInBytes / this.bytesPerOutputFrame;
            var pFramesFadeMultiplier = NextFadeMultipliers(numFrames);
            if (pFramesFadeMultiplier == null) return audioData;

            var buffer = new byte[sizeInBytes];
            // Copies sizeInBytes from the buffer's current position into an array, advancing that
            // position, and wraps the faded copy in a new buffer for the base write.
            audioData.Get(buffer, 0, sizeInBytes);
            return ByteBuffer.Wrap(FadeAudioData(buffer, 0, sizeInBytes));
        }

        private byte[] FadeAudioData(byte[] audioData, int offsetInBytes, int sizeInBytes)
        {
            var numFrames = sizeInBytes / this.bytesPerOutputFrame;
            var pFramesFadeMultiplier = NextFadeMultipliers(numFrames);
            if (pFramesFadeMultiplier == null) return audioData;

            // The result matches the input length up to offset + size. Only whole frames are
            // written, so bytes before the offset and any trailing partial frame stay zero.
            var result = new byte[offsetInBytes + sizeInBytes];
            if (this.bytesPerOutputFrame == 4)
            {
                // Stereo
                for (var pFrame = 0; pFrame < numFrames; pFrame++)
                {
                    var pData = offsetInBytes + pFrame * bytesPerOutputFrame;
                    // Samples are little-endian, low byte first; bytes 0x34 then 0x12 give 0x1234.
                    var sampleL = (short) ((audioData[pData + 1] << 8) | audioData[pData]);
                    var sampleR = (short) ((audioData[pData + 3] << 8) | audioData[pData + 2]);

                    // Multipliers lie between 0 and 1, so the scaled value fits a short; the cast
                    // truncates toward zero.
                    sampleL = (short) (sampleL * pFramesFadeMultiplier[pFrame]);
                    sampleR = (short) (sampleR * pFramesFadeMultiplier[pFrame]);

                    // Scaled samples are written back little-endian at the same positions they
                    // were read from.
                    result[pData + 1] = (byte) (sampleL >> 8);
                    result[pData] = (byte) (sampleL & 0xff);
                    result[pData + 3] = (byte) (sampleR >> 8);
                    result[pData + 2] = (byte) (sampleR & 0xff);
                }
            }
            else
            {
                // Mono
                for (var pFrame = 0; pFrame < numFrames; pFrame++)
                {
                    var pData = offsetInBytes + pFrame * bytesPerOutputFrame;
                    // Mono frames hold a single 2-byte sample, decoded the same way.
                    var sample = (short) ((audioData[pData + 1] << 8) | audioData[pData]);

                    sample = (short) (sample * pFramesFadeMultiplier[pFrame]);

                    result[pData + 1] = (byte) (sample >> 8);
                    result[pData] = (byte) (sample & 0xff);
                }
            }

            return result;
        }

        private double[] NextFadeMultipliers(int numFrames)
        {
            float startVol, endVol;

            lock (this.byteCountersLock)
            {
                // Anything above 0.999 counts as full volume and skips the fade path once no fade
                // is still running.
                if (fadedVolume > 0.999 && this.remainingFadeSamples <= 0)
                {
                    return null;
                }

                // With no fade running, the whole batch gets the flat fadedVolume.
                if (this.remainingFadeSamples <= 0 || this.fadeDurationSamples == 0)
                {
                    startVol = endVol = this.fadedVolume;
                }
                else
                {
                    // Alphas are the fraction of the fade done at the batch's first and last
                    // frame. With a duration of 1000, 1000 frames remaining and a 100-frame batch,
                    // startAlpha is 0 and endAlpha is 0.1.
                    float startAlpha = 1.0f - this.remainingFadeSamples / (float)this.fadeDurationSamples;
                    startVol = this.fadeStartVolume * (1.0f - startAlpha) + this.fadedVolume * startAlpha;
                    float endAlpha = 1.0f - (this.remainingFadeSamples - numFrames) / (float)this.fadeDurationSamples;
                    endVol = this.fadeStartVolume * (1.0f - endAlpha) + this.fadedVolume * endAlpha;
                }
            }

            var batchDecayMultiplier = new double[numFrames];

            for (var pFrame = 0; pFrame < numFrames; pFrame++)
            {
                // Linear interpolation across the batch, from startVol at the first frame to
                // endVol at the last.
                var alpha = pFrame / (float)(numFrames - 1);
                var vol = Math.Min(1.0f, Math.Max(0.0f, startVol * (1.0f - alpha) + endVol * alpha));
                // The gain is the clamped volume to the fourth power, so the ramp is steep near
                // silence: a volume of 0.5 gives 0.0625.
                batchDecayMultiplier[pFrame] = Math.Pow(vol, 4.0);
            }

            return batchDecayMultiplier;
        }
    }
}
