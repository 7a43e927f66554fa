using System.Collections.Generic;
using System.Runtime.Serialization;

namespace IxsaZo.Api {
    public partial class IxsaZoAPI {
        /// <summary>
        /// What the app loads at start in one request: channels, their filters, the requested
        /// stream sets, the upcoming events and the service's notices.
        /// </summary>
        [DataContract]
        public class BatchData {
            [DataMember(Name = "channels")] public List<Channel> Channels { get; set; }
            [DataMember(Name = "channel_filters")] public List<ChannelFilter> ChannelFilters { get; set; }
            [DataMember(Name = "stream_sets")] public List<StreamSet> StreamSets { get; set; }
            [DataMember(Name = "events")] public List<Event> Events { get; set; }
            /// <summary>
            /// A notice for every listener, and whether this version of the app is too old.
            /// </summary>
            [DataMember(Name = "generic_notification")] public string GenericNotification { get; set; }
            [DataMember(Name = "update_required")] public bool UpdateRequired { get; set; }
        }

        [DataContract]
        public class ChannelStreams {
            [DataMember(Name = "id")] public long Id { get; set; }
            [DataMember(Name = "streams")] public List<Stream> Streams { get; set; }

            [DataContract]
            public class Stream {
                [DataMember(Name = "url")] public string Url { get; set; }
                [DataMember(Name = "bitrate")] public int BitRate { get; set; }
            }
        }
    }
}
