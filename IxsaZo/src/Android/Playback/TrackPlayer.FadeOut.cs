using System;
using System.Threading;

namespace IxsaZo.Android.Playback
{
    public partial class TrackPlayer
    {
        /// <summary>
        /// Lowers the volume step by step over fadeDuration; the last tick pauses the player. A fade
        /// under way goes on as it is, since the sleep timer asks again on every progress tick.
        /// </summary>
        private void StartFadingOut(TimeSpan fadeDuration)
        {
            if (fadeTimer != null)
                return;

            logger.Debug($"Fading out over {fadeDuration}.");
            var steps = Math.Max(1, fadeDuration.Ticks / FadeOutTimeStep.Ticks);
            volumeFadeStep = Volume / steps;
            fadeTimer = new Timer(FadeOutTimeTick, null, FadeOutTimeStep, FadeOutTimeStep);
        }
    }
}
