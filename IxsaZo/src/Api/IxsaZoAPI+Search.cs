using System.Collections.Generic;
using System.Runtime.Serialization;

namespace IxsaZo.Api {
    public partial class IxsaZoAPI {
        /// <summary>
        /// A model that the typed search can look for; TypeSlug names it in the search path.
        /// </summary>
        public interface ISearchable {
            string TypeSlug { get; }
        }

        [DataContract]
        public class SearchResultSet<T> {
            [DataMember(Name = "total")] public int Total { get; set; }
            [DataMember(Name = "results")] public List<T> Results { get; set; }
        }

        [DataContract]
        public class ResultSetWithMetadata<T> {
            [DataMember(Name = "results")] public List<T> Items { get; set; }
            [DataMember(Name = "metadata")] public SearchMetadata Metadata { get; set; }
        }

        /// <summary>
        /// Sent as order_by in its underscore-separated lowercase form. Ordering by channel is the
        /// alphabetical order of channel and name.
        /// </summary>
        public enum ResultOrdering {
            Relevance = 1,
            RecentlyAdded,
            Oldest,
            FollowDate = 4,
            PopularityDescending = 5,
            Alphabetically,
            CreatedAtDescending,
            NameAscending,
            FollowName = NameAscending,
            NameDescending,
            ChannelDescending,
            ChannelAscending = Alphabetically
        }

        /// <summary>
        /// Up is another name for Likes: the up votes.
        /// </summary>
        public enum VoteFilter {
            All,
            Likes,
            Up = Likes
        }
    }
}
