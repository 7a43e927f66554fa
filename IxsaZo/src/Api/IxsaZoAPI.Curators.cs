using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;

namespace IxsaZo.Api {
    /// <summary>
    /// Curators: their profile and their playlists.
    /// </summary>
    public partial class IxsaZoAPI {
        /// <summary>
        /// A curator's profile as its page shows it: the curator with a bio and counts.
        /// </summary>
        [DataContract]
        public class CuratorDetail : Curator {
            [DataMember(Name = "bio")] public string Bio { get; set; }
            [DataMember(Name = "playlist_count")] public int? PlaylistCount { get; set; }
            [DataMember(Name = "play_count")] public long? PlayCount { get; set; }
        }

        public Task<CuratorDetail> GetCuratorDetail(string curatorSlug, CancellationToken token) =>
            GetResource<CuratorDetail>(new Uri($"{NetworkPath}/curators/{Uri.EscapeDataString(curatorSlug)}", UriKind.Relative), token);

        /// <summary>
        /// Every playlist of the curator, in the order its page shows them.
        /// </summary>
        public Task<List<Playlist>> GetCuratorPlaylists(string curatorSlug, CancellationToken token) =>
            GetResource<List<Playlist>>(new Uri($"{NetworkPath}/curators/{Uri.EscapeDataString(curatorSlug)}/playlists", UriKind.Relative), token);
    }
}
