using System.Collections.Generic;
using IxsaZo.Android.Fragments;
using static IxsaZo.Api.IxsaZoAPI;

namespace IxsaZo.Android.Adapters
{
    /// <summary>
    /// The channel detail page's list of similar channels, drawn and clicked like any channel
    /// list, without favourite stars.
    /// </summary>
    public class SimilarChannelListAdapter : ChannelListAdapter
    {
        public SimilarChannelListAdapter(ChannelDetailFragment fragment, List<Channel> similarChannels)
            : base(fragment, similarChannels, indicateFavorites: false)
        {
        }
    }
}
