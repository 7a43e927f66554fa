/*
 * Maps one similar-channel entry, which carries only the related channel's id.
 */
using System.Runtime.Serialization;

namespace IxsaZo.Api {
    public partial class IxsaZoAPI {
        [DataContract]
        public class SimilarChannel {
            [DataMember(Name = "similar_channel_id")]
            public long SimilarChannelId { get; set; }
        }
    }
}
