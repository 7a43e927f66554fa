/*
 * Derives a truncated completion percent and quartile from a MediaPlayer; for example 30000 of
 * 120000 ms gives 25, quartile 1.
 */
using Android.Media;

namespace IxsaZo.Android.Support
{
	public static class MediaPlayerExtensionMethods
	{
		public static int CurrentCompletionPercent(this MediaPlayer player)
		{
			return (int)(((double)player.CurrentPosition / player.Duration) * 100);
		}

		public static int QuartileReached(this MediaPlayer player)
		{
			return player.CurrentCompletionPercent() / 25;
		}
	}
}
