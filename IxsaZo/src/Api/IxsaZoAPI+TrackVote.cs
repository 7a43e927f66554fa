/*
 * Maps a vote on a track, optionally tied to a channel or playlist. The playlist id comes from the
 * embedded Playlist whenever one is present.
 */
using System.Runtime.Serialization;

namespace IxsaZo.Api {
    // ReSharper disable once InconsistentNaming
    public partial class IxsaZoAPI {
        [DataContract]
        public class TrackVote {
            /// <summary>
            /// Holds the playlist_id value as received. PlaylistId reads it only while Playlist is
            /// null.
            /// </summary>
            private long? playlistId;

            [DataMember(Name = "track_id")]
            public long TrackId { get; set; }

            [DataMember(Name = "channel_id")]
            public long? ChannelId { get; set; }

            [DataMember(Name = "playlist_id")]
            public long? PlaylistId
            {
                get
                {
                    // The embedded Playlist takes precedence. For example, playlist_id 5 with a
                    // Playlist whose Id is 9 reads as 9.
                    return Playlist == null ? playlistId : (long?)Playlist.Id;
                }

                set
                {
                    playlistId = value;
                }
            }

            [DataMember(Name = "playlist")]
            public Playlist Playlist { get; set; }

            [DataMember(Name = "up")]
            public bool Up { get; set; }

            [DataMember(Name = "down")]
            public bool Down { get; set; }

            [DataMember(Name = "track")]
            public Track Track { get; set; }
        }
    }
}
