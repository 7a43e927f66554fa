/*
 * Maps a named stream list holding per-channel stream entries. StreamSet.StreamList holds one of
 * these.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace IxsaZo.Api {
    public partial class IxsaZoAPI {
        [DataContract]
        public class StreamList {
            [DataMember(Name = "name")]
            public string Name { get; set; }

            [DataMember(Name = "channels")]
            public List<ChannelStreams> Channels { get; set; }
        }
    }
}
