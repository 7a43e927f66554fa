/*
 * Maps now-playing track metadata. It turns raw seconds and Unix start times into TimeSpan and
 * local time values, and builds a rough "how long ago" text from the start time. Voting counts and
 * voter sets live in the nested TrackVotes.
 */
using System;
using System.Runtime.Serialization;
using IxsaZo.Support;

namespace IxsaZo.Api {
    public partial class IxsaZoAPI {
        [DataContract]
        public class TrackMetadata : ContentWithImages {
            [DataMember(Name = "length")] public int RawLength { get; set; }

            [IgnoreDataMember]
            public TimeSpan? Length {
                get {
                    // Zero or negative seconds read as null.
                    return RawLength > 0 ? new TimeSpan(0, 0, RawLength) : (TimeSpan?)null;
                }
                [IxsaZo.Annotations.UsedImplicitly]
                set {
                    // Truncates to whole seconds, and null stores 0, which the getter then reads
                    // back as null.
                    RawLength = value.HasValue ? (int)value.Value.TotalSeconds : 0;
                }

            }

            [DataMember(Name = "display_artist")] public string DisplayArtist { get; set; }
            [DataMember(Name = "release")] public string Release { get; set; }
            [DataMember(Name = "display_title")] public string DisplayTitle { get; set; }
            [DataMember(Name = "track")] public string Track { get; set; }
            [DataMember(Name = "started")] public long Started { get; set; }

            [IgnoreDataMember]
            public DateTimeOffset StartedAt {
                get {
                    // Started counts seconds from UnixEpoch, so Started 60 is one minute past the
                    // epoch, shown in the local offset.
                    return UnixEpoch.AddSeconds(Started).ToLocalTime();
                }
                [IxsaZo.Annotations.UsedImplicitly]
                set {
                    // The inverse of the getter, truncating any fractional seconds.
                    Started = (long)value.Subtract( UnixEpoch ).TotalSeconds;
                }
            }
            [DataMember(Name = "track_id")] public long? TrackId { get; set; }
            [DataMember(Name = "channel_id")] public long ChannelId { get; set; }
            [DataMember(Name = "type")] public string Type { get; set; }
            [DataMember(Name = "votes")] public TrackVotes Votes { get; set; }

            /// <summary>
            /// Matches only the exact, case-sensitive Type "advertisement".
            /// </summary>
            public bool IsAdvertisement => Type == "advertisement";

            /// <summary>
            /// Rounds elapsed time up. 30 s gives "a minute ago", 90 min gives "90 minutes ago",
            /// and 119.5 min rounds to 120, which falls through to the hour branch and gives "2
            /// hours ago". 150 min gives "3 hours ago", 50 h gives "3 days ago", and zero elapsed
            /// gives "0 minutes ago".
            /// </summary>
            public string PlaybackStartedDescription {
                get {
                    var elapsedTime = (DateTimeOffset.Now - StartedAt);

                    int minutes = (int)Math.Ceiling(elapsedTime.TotalMinutes);
                    if (minutes == 1)
                        return "a minute ago";
                    if (minutes < 120)
                        return $"{minutes} minutes ago";

                    double hours;
                    if (elapsedTime.TotalHours < 48)
                    {
                        hours = Math.Ceiling(elapsedTime.TotalHours);
                        return $"{hours} hours ago";
                    }
                    
                    double days = Math.Ceiling(elapsedTime.TotalDays);
                    return $"{days} days ago";

                }
            }

            [IgnoreDataMember]
            public Uri ShareUri => new Uri(WebsiteBaseUri, $"/tracks/{TrackId}");

            /// <summary>
            /// Up and down counts, plus BloomFilter values recording who voted each way.
            /// </summary>
            [DataContract]
            public class TrackVotes {
                [DataMember(Name = "up")] public int Up { get; set; }
                [DataMember(Name = "down")] public int Down { get; set; }
                [DataMember(Name = "who_upvoted")] public BloomFilter WhoUpvoted { get; set; }
                [DataMember(Name = "who_downvoted")] public BloomFilter WhoDownvoted { get; set; }
            }
        }
    }
}
