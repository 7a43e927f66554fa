/*
 * Maps one radio routine: its id, channel, expiry and track list. The expiry is kept as the raw
 * string and turned into a date only when ExpiresOn is read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;
using IxsaZo.Playback;

namespace IxsaZo.Api {
    public partial class IxsaZoAPI {
        [DataContract]
        public class RadioRoutine
        {
            [DataMember(Name = "routine_id")] public long RoutineId { get; set; }
            [DataMember(Name = "channel_id")] public double ChannelId { get; set; }
            [DataMember(Name = "expires_on")] public string RawExpiresOn { get; set; }
            /// <summary>
            /// Parses RawExpiresOn again on every read, with no caching. A string that
            /// DateTimeOffset.Parse rejects throws when the property is read, not during
            /// deserialization; a null string gives null.
            /// </summary>
            [IgnoreDataMember]
            public DateTimeOffset? ExpiresOn => RawExpiresOn == null ? (DateTimeOffset?)null : DateTimeOffset.Parse(RawExpiresOn, CultureInfo.InvariantCulture);
            [DataMember(Name = "tracks")] public List<TrackWithContext> Tracks { get; set; }
        }
    }
}
