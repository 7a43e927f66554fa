/*
 * Supplies an ITrackPlayer for a given AudioPlayer.
 */
namespace IxsaZo.Playback
{
    public interface ITrackPlayerProvider
    {
        ITrackPlayer GetTrackPlayer(AudioPlayer audioPlayer);
    }
}
