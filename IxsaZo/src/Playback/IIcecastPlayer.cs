/*
 * Declares what a disposable playback backend offers: a settable AudioPlayer, lag behind live, a
 * Google Cast flag, audio focus requests, play, stop and timed fade-out.
 */
using System;
using System.Threading.Tasks;
using IxsaZo.Api;
using IxsaZo.Logging;
using IxsaZo.Streaming;
using IxsaZo.Support;
using static IxsaZo.Streaming.AudioParser;

namespace IxsaZo.Playback
{
    public interface IIcecastPlayer : IDisposable
    {
        AudioPlayer AudioPlayer { set; }

        TimeSpan TimeDelayBehindLive { get; }

        bool IsGoogleCastPlayer { get; }

        Task<bool> RequestAudioFocus();

        void Stop();

        void FadeOutAndStop(TimeSpan fadeDuration);

        void Play();
    }
}
