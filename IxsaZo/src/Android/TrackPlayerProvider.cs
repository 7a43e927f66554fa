/*
 * Supplies track players for Android playback. Each request builds a new TrackPlayer from the
 * stored Application, and the AudioPlayer argument is not used.
 */
using Android.App;
using IxsaZo.Android.Playback;
using IxsaZo.Playback;

namespace IxsaZo.Android
{
    internal class TrackPlayerProvider : ITrackPlayerProvider
    {
        public Application Application { get; private set; }

        public TrackPlayerProvider(Application application)
        {
            Application = application;
        }

        public ITrackPlayer GetTrackPlayer(AudioPlayer audioPlayer)
        {
            return new TrackPlayer(Application);
        }
    }
}
