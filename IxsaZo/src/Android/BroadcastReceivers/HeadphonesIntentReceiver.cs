/*
 * Pauses playback when the system reports that audio is becoming noisy, as when headphones are
 * unplugged, unless output is going to a Google Cast device. The static IntentFilter supplies the
 * one action this receiver handles, and OnReceive sends the stop through a TransportControlHelper.
 */
using Android.Content;
using Android.Media;
using IxsaZo.Android.Playback;
using IxsaZo.Logging;
using IxsaZo.Playback;

namespace IxsaZo.Android.BroadcastReceivers
{
    /// <summary>
    /// A BroadcastReceiver for events called when the headset unplugged.
    /// Pauses the audio playing if it is.
    /// </summary>
	public class HeadphonesIntentReceiver : BroadcastReceiver
	{
		private readonly Logger logger = LogManager.GetLogger("HeadphonesIntentReceiver");

		private static IntentFilter intentFilter;

        private TransportControlHelper helper;

		/// <summary>
		/// The filter is built on the first read and kept in the static field, so every later read
		/// returns the same instance.
		/// </summary>
		public static IntentFilter IntentFilter
		{
			get
			{
				if (intentFilter != null)
				{
					return intentFilter;
				}

				intentFilter = new IntentFilter();
				intentFilter.AddAction(AudioManager.ActionAudioBecomingNoisy);
				return intentFilter;
			}
		}

        private AudioPlayer AudioPlayer => IxsaZoApplication.Instance.AudioPlayer;

        public override void OnReceive(Context context, Intent intent)
		{
            helper = new TransportControlHelper();

            if (intent.Action != AudioManager.ActionAudioBecomingNoisy)
			{
				return;
			}

		    // Cast output is not affected by a local audio route change, so playback keeps going.
		    if (AudioPlayer.CurrentPlaybackDeviceType == BaseAudioPlayer.PlaybackDeviceType.Googlecast)
		    {
                logger.Info("Becoming noisy, but using google cast, so ignoring.");
                return;
            }

            logger.Info("Becoming noisy, pausing");
			helper.StopPlayback();
		}
	}
}
