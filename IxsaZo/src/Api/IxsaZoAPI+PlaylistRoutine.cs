using System.Collections.Generic;
using System.Runtime.Serialization;
using IxsaZo.Playback;
using IxsaZo.Support;

namespace IxsaZo.Api {
    public partial class IxsaZoAPI {
        /// <summary>
        /// The next tracks of a playlist for this listener, and how far through it they are.
        /// </summary>
        [DataContract]
        public class PlaylistRoutine {
            [DataMember(Name = "last_tracks")] public bool LastTracks { get; set; }
            [DataMember(Name = "tracks")] public List<TrackWithContext> Tracks { get; set; }
            [DataMember(Name = "progress")] public PlaylistProgress ProgressInfo { get; set; }

            [DataContract]
            public class PlaylistProgress {
                [DataMember(Name = "remaining_tracks")] public int RemainingTracks { get; set; }
                [DataMember(Name = "played_tracks")] public int PlayedTracks { get; set; }
                /// <summary>
                /// 0 to 1.
                /// </summary>
                [DataMember(Name = "progress")] public double Progress { get; set; }
            }
        }

        /// <summary>
        /// One entry of the listen history: a track and when it started, in seconds since the Unix
        /// epoch.
        /// </summary>
        [DataContract]
        public class ListenHistoryPair {
            [DataMember(Name = "started")] public long Started { get; set; }
            [DataMember(Name = "channel_id")] public long? ChannelId { get; set; }
            [DataMember(Name = "track")] public Track Track { get; set; }

            public TrackMetadata ConvertToTrackMetadata() {
                var metadata = Track.ConvertToTrackMetadata(UnixEpoch.AddSeconds(Started));
                metadata.ChannelId = ChannelId ?? 0;
                return metadata;
            }
        }

        public enum ListenerType {
            Guest,
            Free,
            Premium
        }
    }
}
