/*
 * Groups one search response into four per-type result sets, keyed "tracks", "channels", "shows"
 * and "playlists". A key missing from the payload leaves its property at its default of null.
 */
using System.Runtime.Serialization;

namespace IxsaZo.Api {
    public partial class IxsaZoAPI {
        [DataContract]
        public class SearchOverviewResultSet {
            [DataMember(Name = "tracks")]
            public SearchResultSet<Track> TrackResultSet { get; set; }

            [DataMember(Name = "channels")]
            public SearchResultSet<Channel> ChannelResultSet { get; set; }

            [DataMember(Name = "shows")]
            public SearchResultSet<Show> ShowResultSet { get; set; }

            [DataMember(Name = "playlists")]
            public SearchResultSet<Playlist> PlaylistResultSet { get; set; }
        }
    }
}
