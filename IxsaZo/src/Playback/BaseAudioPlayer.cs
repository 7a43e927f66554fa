/*
 * Defines the abstract player contract. Subclasses supply the state, context, current channel,
 * playlist and track, and the playback time. The base class derives the Idle, Buffering and
 * Playing flags from State and gives subclasses protected helpers to raise property-change,
 * track-change-imminent and track-end notifications. A track end is described by
 * PlaybackEventArgs, which says whether the ended track came from a channel or a playlist. The
 * device type, car detection, native track player provider and caster are plugged in through
 * settable properties.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using IxsaZo.Annotations;
using IxsaZo.Api;
using IxsaZo.Logging;

namespace IxsaZo.Playback
{
    public abstract class BaseAudioPlayer : INotifyPropertyChanged
    {
        public abstract PlaybackDeviceType CurrentPlaybackDeviceType { get; }
        /// <summary>
        /// Setters marked internal can only be assigned inside this assembly, so outside callers
        /// can read the state, context, track and time but cannot change them.
        /// </summary>
        public abstract PlayerState State { get; internal set; }
        public abstract PlayerContext Context { get; internal set; }
        public abstract IxsaZoAPI.Channel CurrentChannel { get; set; }

        public abstract IxsaZoAPI.Playlist CurrentPlaylist { get; set; }
        public abstract IxsaZoAPI.Track Track { get; internal set; }
        public abstract TimeSpan? CurrentPlaybackTime { get; internal set; }

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler TrackChangeImminent;
        public event EventHandler<PlaybackEventArgs> TrackEnd;

        public enum PlayerState
        {
            Idle,
            Buffering,
            Playing
        }

        public enum PlayerContext
        {
            Radio,
            Track,
            Show,
            Playlist,
            Custom,
            None
        }

        public enum PlaybackDeviceType
        {
            Phone,
            Car,
            Googlecast
        }

        /// <summary>
        /// Each flag is one comparison against State, so exactly one of the three is true whenever
        /// State holds one of the enum's three values.
        /// </summary>
        public bool IsIdle { get { return State == PlayerState.Idle; } }
        public bool IsBuffering { get { return State == PlayerState.Buffering; } }
        public bool IsPlaying { get { return State == PlayerState.Playing; } }

        public ICarConnectionDetector CarConnectionDetector { get; set; }
        public ITrackPlayerProvider NativeTrackPlayerProvider { get; set; }

        public virtual IGoogleCaster GoogleCaster { get; set; }

        /// <summary>
        /// Both conditions must hold: a Playlist context with CurrentPlaylist still null reads as
        /// false.
        /// </summary>
        public bool IsInPlaylistsMode => Context == PlayerContext.Playlist && CurrentPlaylist != null;

        /// <summary>
        /// The two constructors differ only in which of Channel or Playlist they fill; the other
        /// stays null, and EventContext records which one was set.
        /// </summary>
        public class PlaybackEventArgs : EventArgs
        {
            public PlaybackEventArgs(TrackWithContext trackWithContext, IxsaZoAPI.Channel channel, 
                                     TimeSpan timeInTrack, TimeSpan? destinationTimeInTrack = null)
            {
                TrackWithContext = trackWithContext;
                Channel = channel;
                TimeInTrack = timeInTrack;
                // Left null when the caller omits it, for example when the track simply ran to its
                // end rather than being moved to a new position.
                DestinationTimeInTrack = destinationTimeInTrack;
                EventContext = PlaybackEventContext.Channels;
            }

            public PlaybackEventArgs(TrackWithContext trackWithContext, IxsaZoAPI.Playlist playlist, 
                                     TimeSpan timeInTrack, TimeSpan? destinationTimeInTrack = null)
            {
                TrackWithContext = trackWithContext;
                Playlist = playlist;
                TimeInTrack = timeInTrack;
                DestinationTimeInTrack = destinationTimeInTrack;
                EventContext = PlaybackEventContext.Playlists;
            }

            public TrackWithContext TrackWithContext { get; }
            public IxsaZoAPI.Channel Channel { get; }
            public IxsaZoAPI.Playlist Playlist { get; }
            public TimeSpan TimeInTrack { get; }
            public TimeSpan? DestinationTimeInTrack { get; }
            public PlaybackEventContext EventContext { get;}

            public enum PlaybackEventContext
            {
                Channels,
                Playlists
            }
        }

        protected void TriggerTrackChangeImminent()
        {
            LogManager.GetLogger("BaseAudioPlayer").Debug("Triggering TrackChangeImminent");
            // Handlers receive null as their event args, so they must not dereference them; the
            // null-conditional call does nothing when no handler is subscribed.
            TrackChangeImminent?.Invoke(this, null);
        }

        protected void TriggerTrackEnd(PlaybackEventArgs args)
        {
            LogManager.GetLogger("BaseAudioPlayer").Debug("Triggering TrackEnd");
            TrackEnd?.Invoke(this, args);
        }

        [NotifyPropertyChangedInvocator]
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
