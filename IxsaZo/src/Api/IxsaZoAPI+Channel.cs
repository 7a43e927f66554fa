/*
 * Data contracts for a channel, its now-playing entry and a named filter that groups channels. A
 * channel can be found through search under the "channels" type slug and builds its share link
 * from the website base and its key. Its current track can be replaced locally with a track the
 * player supplies.
 */
using System;
using System.Runtime.Serialization;

namespace IxsaZo.Api {
    public partial class IxsaZoAPI {
        [DataContract]
        public partial class Channel : ContentWithImages, ISearchable {
            /// <summary>
            /// The interface member is implemented explicitly, so the slug is visible only through
            /// an ISearchable reference.
            /// </summary>
            [IgnoreDataMember]
            string ISearchable.TypeSlug => "channels";

            [DataMember(Name = "id")] public long Id { get; set; }
            [DataMember(Name = "key")] public string Key { get; set; }
            [DataMember(Name = "name")] public string Name { get; set; }
            [DataMember(Name = "description")] public string Description { get; set; }
            [DataMember(Name = "channel_director")] public string ChannelDirector { get; set; }
            [DataMember(Name = "ad_dfp_unit_id")] public string AdDfpUnitId { get; set; }
            [DataMember(Name = "current_track")] public CurrentTrack CurrentTrack { get; set; }

            /// <summary>
            /// A new Uri on each read: for key "jazz" the path is "/jazz". Because the path is
            /// rooted, it replaces any path that WebsiteBaseUri carries.
            /// </summary>
            [IgnoreDataMember]
            public Uri ShareUri => new Uri(WebsiteBaseUri, "/" + Key);

            /// <summary>
            /// Keeps the channel's now-playing entry in step with what the player plays on it.
            /// </summary>
            public void UpdateCurrentTrackWithTrack(Track track) {
                // Builds a new entry with this channel's Id instead of changing the old one, so
                // anything holding the previous CurrentTrack keeps it unchanged.
                CurrentTrack = new CurrentTrack { ChannelId = Id, Track = track };
            }
        }

        [DataContract]
        public class CurrentTrack {
            [DataMember(Name = "channel_id")] public long ChannelId { get; set; }
            [DataMember(Name = "track")] public Track Track { get; set; }
        }

        [DataContract]
        public class ChannelFilter {
            [DataMember(Name = "id")] public long Id { get; set; }
            [DataMember(Name = "key")] public string Key { get; set; }
            [DataMember(Name = "name")] public string Name { get; set; }
            [DataMember(Name = "channels")] public System.Collections.Generic.List<Channel> Channels { get; set; }
        }
    }
}
