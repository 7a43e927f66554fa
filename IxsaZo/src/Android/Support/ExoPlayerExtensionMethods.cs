/*
 * Converts the player's current position from milliseconds to seconds as a double, so 2500 ms
 * gives 2.5.
 */
using Android.Media;
using Com.Google.Android.Exoplayer2;

namespace IxsaZo.Android.Support
{
    public static class ExoPlayerExtensionMethods
    {
        private static double MsPerSecond = 1000;

        public static double CurrentPositionInSeconds(this SimpleExoPlayer exoPlayer)
        {
            return exoPlayer.CurrentPosition / MsPerSecond;
        }
    }
}
