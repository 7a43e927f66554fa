using System;
using System.Threading;

namespace IxsaZo.Android.Playback
{
    public partial class TrackPlayer
    {
        /// <summary>
        /// Lowers the volume step by step over fadeDuration; the last tick pauses the player.
        /// </summary>
        private void StartFadingOut(TimeSpan fadeDuration)
        {
            logger.Debug($"Fading out over {fadeDuration}.");
            var steps = Math.Max(1, fadeDuration.Ticks / FadeOutTimeStep.Ticks);
            volumeFadeStep = Volume / steps;
            fadeTimer?.Dispose();
            fadeTimer = new Timer(FadeOutTimeTick, null, FadeOutTimeStep, FadeOutTimeStep);
        }
    }
}
