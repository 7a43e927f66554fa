using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxsaZo.Playback;

namespace IxsaZo.Api {
    public partial class IxsaZoAPI {
        /// <summary>
        /// A scheduled live airing of a show. It is in progress while StartAt &lt; now &lt; PreciseEndAt.
        /// </summary>
        [DataContract]
        public class Event {
            [DataMember(Name = "id")] public long Id { get; set; }
            [DataMember(Name = "show")] public Show Show { get; set; }
            [DataMember(Name = "start_at")] public DateTimeOffset? StartAt { get; set; }
            [DataMember(Name = "end_at")] public DateTimeOffset? EndAt { get; set; }
            [DataMember(Name = "precise_end_at")] public DateTimeOffset? PreciseEndAt { get; set; }
            [DataMember(Name = "reminder_notification")] public bool ShouldShowReminderNotification { get; set; }

            /// <summary>
            /// Set by the player when the listener skips the live show.
            /// </summary>
            [IgnoreDataMember] public bool Skipped { get; set; }
        }

        [DataContract]
        public class Episode {
            [DataMember(Name = "id")] public long Id { get; set; }
            [DataMember(Name = "start_at")] public DateTimeOffset? StartAt { get; set; }
            [DataMember(Name = "artists_tagline")] public string ArtistsTagline { get; set; }
            [DataMember(Name = "tracks")] public List<Track> Tracks { get; set; }
        }

        /// <summary>
        /// An event with the tracks it plays, as an authenticated listener gets it.
        /// </summary>
        [DataContract]
        public class ScheduledEvent {
            [DataMember(Name = "id")] public long Id { get; set; }
            [DataMember(Name = "tracks")] public List<TrackWithContext> Tracks { get; set; }
        }
    }
}
