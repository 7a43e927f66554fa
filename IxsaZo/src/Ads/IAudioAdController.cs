/*
 * Contract for controlling an audio ad: whether it is playing and its timing, pausing, resuming or
 * stopping it, and holding back channel, track or playlist playback until the ad ends.
 */
using System;
using System.ComponentModel;
using IxsaZo.Playback;

namespace IxsaZo.Ads
{
    public interface IAudioAdController : INotifyPropertyChanged
    {
        bool AudioAdPlaying { get; }
        TimeSpan? Duration { get; }
        TimeSpan? CurrentPlaybackTime { get; }

        void TogglePlayback();
        void StopPlayback();

        void ChangeChannelAfterAd(AudioPlayer.PlayChannelBundle tuneInBundle);
        void PlayTrackAfterAd(AudioPlayer.PlayTrackBundle playTrackBundle);
        void PlayPlaylistAfterAd(AudioPlayer.PlayPlaylistBundle playlist);
    }
}
