using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace IxsaZo.Api {
    /// <summary>
    /// Channel calls of the channel page.
    /// </summary>
    public partial class IxsaZoAPI {
        /// <summary>
        /// The channels like the given one, most alike first: only their ids, to look up among the
        /// loaded channels.
        /// </summary>
        public Task<List<SimilarChannel>> GetSimilarChannels(long channelId, CancellationToken token) =>
            GetResource<List<SimilarChannel>>(new Uri($"{NetworkPath}/channels/{channelId}/similar_channels", UriKind.Relative), token);
    }
}
