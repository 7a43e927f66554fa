/*
 * A data-contract message whose serialized members are raw strings and numbers under lower-camel
 * names. Typed wrappers marked IgnoreDataMember convert to and from those raw members. Reading an
 * enum wrapper parses its raw string case-sensitively and falls back to a fixed default when the
 * string is missing or unknown; writing stores the enum member's name. Time and duration travel as
 * float milliseconds, with a non-positive duration meaning none. The remaining members carry
 * channel, track, queue, bitrate and text payloads unchanged.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxsaZo.Api;

namespace IxsaZo.Playback
{
    [DataContract]
    public class GoogleCastMessage
    {
        [IgnoreDataMember]
        public Actions Action
        {
            get
            {
                Actions action;
                // Parsing is case-sensitive: "ChannelChange" parses, while "channelchange" or a
                // null RawAction yields Undefined. A numeric string such as "2" also parses, as
                // the member with that value.
                return Enum.TryParse(RawAction, false, out action) ? action : Actions.Undefined;
            }
            set { RawAction = value.ToString(); }
        }

        [IgnoreDataMember]
        public Modes Mode
        {
            get
            {
                Modes mode;
                return Enum.TryParse(RawMode, false, out mode) ? mode : Modes.Undefined;
            }
            set { RawMode = value.ToString(); }
        }

        [IgnoreDataMember]
        public LogLevels Level
        {
            get
            {
                LogLevels level;
                // The fallback is Debug, which is also a real level, so a message with no level or
                // an unknown one reads the same as an explicit Debug.
                return Enum.TryParse(RawLevel, false, out level) ? level : LogLevels.Debug;
            }
            set { RawLevel = value.ToString(); }
        }

        [IgnoreDataMember]
        public BaseAudioPlayer.PlayerState PlayerState
        {
            get
            {
                BaseAudioPlayer.PlayerState state;
                // Unknown or missing strings read as Idle, so they cannot be told apart from a
                // genuine Idle report.
                return Enum.TryParse(RawPlayerState, false, out state) ? state : BaseAudioPlayer.PlayerState.Idle;
            }
            set { RawPlayerState = value.ToString(); }
        }

        public TimeSpan Time
        {
            // RawTime holds milliseconds in a float. Whole milliseconds stay exact up to
            // 16,777,216 (about 4.6 hours); larger values are rounded by the cast in the setter.
            get { return TimeSpan.FromMilliseconds(RawTime); }
            set { RawTime = (float) value.TotalMilliseconds; }
        }

        public TimeSpan? Duration
        {
            // A RawDuration of zero or less reads as null, and setting null stores 0, so a real
            // zero-length duration cannot be told apart from no duration. For example, RawDuration
            // 180000 reads as three minutes.
            get { return RawDuration > 0 ? TimeSpan.FromMilliseconds(RawDuration) : (TimeSpan?) null; }
            set
            {
                if (value.HasValue) {
                    RawDuration = (float) value.Value.TotalMilliseconds;
                } else {
                    RawDuration = 0;
                }
            }
        }

        /// <summary>
        /// The Name values set the serialized keys; the raw string members are the ones that
        /// actually go on the wire.
        /// </summary>
        [DataMember(Name = "action")]
        public string RawAction { get; set; }

        [DataMember(Name = "mode")]
        public string RawMode { get; set; }

        [DataMember(Name = "level")]
        public string RawLevel { get; set; }

        [DataMember(Name = "playerState")]
        public string RawPlayerState { get; set; }

        [DataMember(Name = "time")]
        public float RawTime { get; set; }

        [DataMember(Name = "duration")]
        public float RawDuration { get; set; }

        [DataMember(Name = "channelId")]
        public long ChannelId { get; set; }

        [DataMember(Name = "channel")]
        public IxsaZoAPI.Channel Channel { get; set; }

        [DataMember(Name = "trackName")]
        public string TrackName { get; set; }

        [DataMember(Name = "track")]
        public TrackWithContext Track { get; set; }

        [DataMember(Name = "trackId")]
        public long TrackId { get; set; }

        [DataMember(Name = "tracks")]
        public List<TrackWithContext> Tracks { get; set; }

        [DataMember(Name = "numberOfSongsInQueue")]
        public int NumberOfSongsInQueue { get; set; }

        [DataMember(Name = "image")]
        public string ImageUrlTemplate { get; set; }

        [DataMember(Name = "startPlaying")]
        public bool StartPlaying { get; set; }

        [DataMember(Name = "interruptPlayingTrack")]
        public bool InterruptPlayingTrack { get; set; }

        [DataMember(Name = "bitrate")]
        public int Bitrate { get; set; }

        [DataMember(Name = "premium")]
        public bool Premium { get; set; }

        [DataMember(Name = "message")]
        public string Message { get; set; }

        /// <summary>
        /// Undefined is first, so default(Actions) and a failed parse give the same value. Because
        /// the setters write member names, renaming any member changes the text that is sent.
        /// </summary>
        public enum Actions
        {
            Undefined,
            ChannelChange,
            StateChange,
            TrackMetadataChange,
            ModeChange,
            TimeUpdate,
            TrackEnded,
            FreshPlaylistRequested,
            Seek,
            SetSleepTimer,
            SleepTimerFinished,
            BitrateUpdate,
            ClearPlaylist,
            AppendPlaylist,
            PrependPlaylist,
            PrependScheduledPlaylist,
            TracksInQueueChange,
            Play,
            Pause,
            Stop,
            Skip,
            Debug
        }

        /// <summary>
        /// Undefined comes first here too, so both an unset mode and an unknown mode string read as
        /// Undefined.
        /// </summary>
        public enum Modes
        {
            Undefined,
            Radio,
            Track
        }

        public enum LogLevels
        {
            Debug,
            Info,
            Warning,
            Error
        }
    }
}
