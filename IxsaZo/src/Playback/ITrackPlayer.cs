/*
 * Contract for a queued track player: it exposes the current track and the queue, takes play,
 * pause, seek, stop and skip commands, and raises events when tracks finish, are skipped or are
 * about to change, and when the queue runs out.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

namespace IxsaZo.Playback
{
    public interface ITrackPlayer : IDisposable, INotifyPropertyChanged
    {
        event EventHandler<Api.IxsaZoAPI.Track> TrackFinished;
        event EventHandler<Api.IxsaZoAPI.Track> TrackSkipped;
        event EventHandler TracksQueueExhausted;
        event EventHandler TrackChangeImminent;

        AudioPlayer AudioPlayer { set; }
        Api.IxsaZoAPI.Track CurrentTrack { get; }
        int NumberOfSongsInQueue { get; }
        List<Api.IxsaZoAPI.Track> Queue { get; }

        Task<bool> RequestAudioFocus();
        void Stop();
        /// <summary>
        /// default(TimeSpan) is zero, so calling Pause with no argument asks for no fade.
        /// </summary>
        void Pause(TimeSpan fadeDuration = default(TimeSpan));
        void Play();
        void SeekTo(TimeSpan time);

        void SkipTrack();
        void AppendPlaylist(List<Api.IxsaZoAPI.Track> playlist);
        void PrependPlaylist(List<Api.IxsaZoAPI.Track> playlist, bool startPlaying, bool interruptPlayingTrack = true);
    }
}
