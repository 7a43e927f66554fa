/*
 * Tracks an audio ad block with two flags: blockInProgress, set by AdBlockStarting and cleared by
 * AdBlockEnding, and paused, flipped by TogglePlayback, which also pauses or resumes the assigned
 * ads manager. AudioAdPlaying combines the two flags. Each change to it, Duration or
 * CurrentPlaybackTime raises PropertyChanged for bound UI. Content chosen during the ad is stored
 * as one pending bundle, and PlayNewContentIfNeeded hands it once to the application's audio
 * player.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Android.Content;
using Com.Google.Ads.Interactivemedia.V3.Api;
using IxsaZo.Ads;
using IxsaZo.Annotations;
using IxsaZo.Logging;
using IxsaZo.Playback;

namespace IxsaZo.Android.Ads
{
    /// <summary>
    /// The audio ad block as the player's controls see it: whether an ad plays, its time, pause and
    /// resume through the playing ads manager, and the content asked for during the block, played
    /// once the block ends.
    /// </summary>
    public class AudioAdController : IAudioAdController
    {
        private readonly Logger logger = LogManager.GetLogger(nameof(AudioAdController));
        /// <summary>
        /// Holds at most one request, so the latest channel, track or playlist call replaces
        /// earlier ones. It is typed as the base bundle so the switch can pick the play method by
        /// runtime subtype.
        /// </summary>
        private AudioPlayer.PlaybackBundle contentAfterAd;
        private bool blockInProgress;
        private bool paused;
        private TimeSpan? duration;
        private TimeSpan? currentPlaybackTime;

        public AudioAdController(Context context)
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public IAdsManager AdsManager { get; set; }

        /// <summary>
        /// False both outside a block and during a paused one, so StopPlayback acts only on an ad
        /// that is actually sounding.
        /// </summary>
        public bool AudioAdPlaying => blockInProgress && !paused;

        public TimeSpan? Duration
        {
            get => duration;
            private set
            {
                duration = value;
                OnPropertyChanged();
            }
        }

        public TimeSpan? CurrentPlaybackTime
        {
            get => currentPlaybackTime;
            private set
            {
                currentPlaybackTime = value;
                OnPropertyChanged();
            }
        }

        private AudioPlayer AudioPlayer => IxsaZoApplication.Instance.AudioPlayer;

        public void AdBlockStarting()
        {
            blockInProgress = true;
            paused = false;
            OnPropertyChanged(nameof(AudioAdPlaying));
        }

        /// <summary>
        /// Nulling both times makes their setters raise changes, so the UI stops showing the ad's
        /// progress.
        /// </summary>
        public void AdBlockEnding()
        {
            blockInProgress = false;
            paused = false;
            Duration = null;
            CurrentPlaybackTime = null;
            OnPropertyChanged(nameof(AudioAdPlaying));
        }

        /// <summary>
        /// Times in seconds, as the ads manager reports its progress.
        /// </summary>
        public void UpdateAdTimeInformation(float currentTime, float adDuration)
        {
            // For example, currentTime 12.5 and adDuration 30 give 00:00:12.5 of 00:00:30.
            CurrentPlaybackTime = TimeSpan.FromSeconds(currentTime);
            Duration = TimeSpan.FromSeconds(adDuration);
        }

        public void TogglePlayback()
        {
            // Does nothing outside a block or before AdsManager is assigned, so paused changes
            // only after the manager has been told to pause or resume.
            if (!blockInProgress || AdsManager == null) return;

            if (paused)
            {
                AdsManager.Resume();
            }
            else
            {
                AdsManager.Pause();
            }
            // Flipped after the call, so if Pause or Resume throws, the flag keeps its old value.
            paused = !paused;
            OnPropertyChanged(nameof(AudioAdPlaying));
        }

        /// <summary>
        /// An ad can't be stopped for good: it pauses until it is resumed.
        /// </summary>
        public void StopPlayback()
        {
            if (AudioAdPlaying)
            {
                // From the playing state a toggle always pauses, because AudioAdPlaying implies
                // paused is false.
                TogglePlayback();
            }
        }

        public void ChangeChannelAfterAd(AudioPlayer.PlayChannelBundle tuneInBundle) => contentAfterAd = tuneInBundle;

        public void PlayTrackAfterAd(AudioPlayer.PlayTrackBundle playTrackBundle) => contentAfterAd = playTrackBundle;

        public void PlayPlaylistAfterAd(AudioPlayer.PlayPlaylistBundle playlist) => contentAfterAd = playlist;

        /// <summary>
        /// Plays what was asked for during the block; false when nothing was.
        /// </summary>
        public bool PlayNewContentIfNeeded()
        {
            var content = contentAfterAd;
            // Cleared before playing, so a second call returns false instead of starting the same
            // content again.
            contentAfterAd = null;
            switch (content)
            {
                case AudioPlayer.PlayChannelBundle channel:
                    AudioPlayer.PlayChannel(channel);
                    return true;
                case AudioPlayer.PlayTrackBundle track:
                    AudioPlayer.PlayTrack(track);
                    return true;
                case AudioPlayer.PlayPlaylistBundle playlist:
                    logger.Debug("Playing the playlist asked for during the ad.");
                    // Started without awaiting, so true is returned as soon as the call is made.
                    _ = AudioPlayer.PlayPlaylist(playlist);
                    return true;
                default:
                    return false;
            }
        }

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
