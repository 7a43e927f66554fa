/*
 * Describes the JSON bodies of the IxsaZo API as data contracts nested in the partial IxsaZoAPI
 * class, with each [DataMember] name giving the wire key. Many types pair an [IgnoreDataMember]
 * typed property with a raw string or number property, and the two convert on every get and set,
 * so the serializer only sees the raw form while callers work with enums, dates and TimeSpans. The
 * paging types read their counts from Paginate-* response headers and carry the deserialized list
 * beside them. Member derives its premium state from its subscriptions. Playlist and
 * PlaybackReportedEvent define their own equality for comparing and de-duplicating instances.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http.Headers;
using System.Runtime.Serialization;
using IxsaZo.Annotations;
using IxsaZo.Support;

namespace IxsaZo.Api
{
    /// <summary>
    /// Provides access to the IxsaZo API.
    /// </summary>
    public partial class IxsaZoAPI : IDisposable
    {
        #region API Classes

        public partial class Member
        {
            // Member is premium
            public bool PremiumIsActive()
            {
                // A null Subscriptions list means not premium. Otherwise the member is premium
                // when any subscription has status exactly "active" (ordinal, case-sensitive) and
                // lists a service whose Key equals Config.Instance.PremiumServiceKey.
                if (Subscriptions != null)
                {
                    return Subscriptions.Any(sub =>
                    {
                        if (sub.Status == "active")
                        {
                            // A null Services list, or a null entry in it, counts as no match
                            // rather than throwing, through the ?. and ?? false chain.
                            return sub.Services?.Any(service => service?.Key == Config.Instance.PremiumServiceKey) ?? false;
                        }

                        return false;
                    });
                }

                return false;
            }

            // Member had a premium membership and has expired
            public bool PremiumIsExpired()
            {
                // The active check runs first, so a member with one expired and one active premium
                // subscription is reported as active and never as expired.
                if (PremiumIsActive())
                {
                    return false;
                }

                if (Subscriptions != null)
                {
                    return Subscriptions.Any(sub =>
                    {
                        // Unlike the active check, this needs status "expired". For example, a
                        // subscription with status "cancelled" and the premium service makes
                        // neither method return true.
                        return sub.Status == "expired" && (sub.Services?.Any(service => service?.Key == Config.Instance.PremiumServiceKey) ?? false);
                    });
                }

                return false;
            }

            // PremiumIsActive, but only on mobile devices
            public bool PremiumIsActiveAndMobileOnly()
            {
                // The status and service test is the same as in PremiumIsActive, plus the plan's
                // MobileOnly flag. Because this uses Any, a member with two active premium
                // subscriptions, one mobile-only and one not, still gets true here.
                if (Subscriptions != null)
                {
                    return Subscriptions.Any(sub =>
                    {
                        if (sub.Status == "active")
                        {
                            if (sub.Services?.Any(service => service?.Key == Config.Instance.PremiumServiceKey) ?? false)
                            {
                                // A subscription with no Plan counts as not mobile-only.
                                return sub.Plan?.MobileOnly ?? false;
                            }
                        }

                        return false;
                    });
                }

                return false;
            }
        }

        /// <summary>
        /// With [DataContract], only members marked [DataMember] are serialized, under the given
        /// snake_case names. This is why the typed twins elsewhere in this file carry
        /// [IgnoreDataMember].
        /// </summary>
        [DataContract]
        public class MemberSession
        {
            [DataMember(Name = "id")]
            public string Id { get; set; }

            [DataMember(Name = "member")]
            public Member Member { get; set; }

            [DataMember(Name = "key")]
            public string Key { get; set; }

            [DataMember(Name = "sso_token")]
            public string SSOToken { get; set; }

            [DataMember(Name = "audio_token")]
            public string AudioToken { get; set; }
        }

        [DataContract]
        public class NetworkSetting
        {
            [DataMember(Name = "key")]
            public string Key { get; set; }

            [DataMember(Name = "value")]
            public string Value { get; set; }
        }

        [DataContract]
        public class NetworkSettingGroup
        {
            [DataMember(Name = "key")]
            public string Key { get; set; }

            [DataMember(Name = "name")]
            public string Name { get; set; }

            [DataMember(Name = "settings")]
            public List<NetworkSetting> Settings { get; set; }
        }

        /// <summary>
        /// The paging state of a list response, read from response headers rather than from the
        /// body. The values are fixed once the object is built, since the properties are get-only.
        /// </summary>
        public abstract class BasePaginatedResponse
        {
            protected BasePaginatedResponse(HttpResponseHeaders headers)
            {
                // "-1" is the fallback handed to GetFirstValueOrDefault, so -1 in any of the four
                // counts marks a value not given. int.Parse with InvariantCulture throws
                // FormatException if a header holds anything other than an integer.
                CurrentPage = int.Parse(headers.GetFirstValueOrDefault("Paginate-Page", "-1"), CultureInfo.InvariantCulture);
                TotalPages = int.Parse(headers.GetFirstValueOrDefault("Paginate-Pages", "-1"), CultureInfo.InvariantCulture);
                TotalRecords = int.Parse(headers.GetFirstValueOrDefault("Paginate-Records", "-1"), CultureInfo.InvariantCulture);
                RecordsPerPage = int.Parse(headers.GetFirstValueOrDefault("Paginate-PerPage", "-1"), CultureInfo.InvariantCulture);
            }

            /// <summary>
            /// Copies the four counts from an existing response. This lets a list be rewrapped, for
            /// example after its items have been converted, without needing the headers again.
            /// </summary>
            protected BasePaginatedResponse(BasePaginatedResponse response)
            {
                CurrentPage = response.CurrentPage;
                TotalPages = response.TotalPages;
                TotalRecords = response.TotalRecords;
                RecordsPerPage = response.RecordsPerPage;
            }

            public int CurrentPage { get; }
            public int TotalPages { get; }
            public int TotalRecords { get; }
            public int RecordsPerPage { get; }
        }

        public class PaginatedResponse<T> : BasePaginatedResponse where T : new()
        {
            /// <summary>
            /// Headers are passed on to the base constructor, which parses them before Data is set.
            /// The where T : new() constraint applies to every list type used here.
            /// </summary>
            public PaginatedResponse([NotNull] HttpResponseHeaders headers, List<T> data) : base(headers)
            {
                Data = data;
            }

            /// <summary>
            /// Keeps the paging counts of another response but takes a new list. That list may hold
            /// a different item type from the source response.
            /// </summary>
            public PaginatedResponse([NotNull] BasePaginatedResponse response, List<T> data) : base(response)
            {
                Data = data;
            }

            public List<T> Data { get; }
        }

        public class PaginatedResponse<T1, T2> : PaginatedResponse<T1> where T1 : new()
        {
            /// <summary>
            /// Adds a second, non-list part of the body beside the paged items. Paging still comes
            /// from the headers.
            /// </summary>
            public PaginatedResponse(HttpResponseHeaders headers, List<T1> data, T2 metadata) : base(headers, data)
            {
                Metadata = metadata;
            }

            public T2 Metadata { get; }
        }

        [DataContract]
        public class Payment
        {
            [DataMember(Name = "id")]
            public long Id { get; set; }

            /// <summary>
            /// The wire carries these as lowercase strings through RawStatus. Any text that does
            /// not parse becomes Failed.
            /// </summary>
            public enum PaymentStatus
            {
                Processing,
                Failed,
                Declined,
                Completed,
                NotProcessed
            }

            [IgnoreDataMember]
            public PaymentStatus Status { get; set; }

            [DataMember(Name = "status")]
            public String RawStatus
            {
                get
                {
                    // Serializes the enum name in lowercase. For example, NotProcessed is written
                    // as "notprocessed" and Completed as "completed".
                    return Status.ToString().ToLowerInvariant();
                }
                set
                {
                    // Parsing ignores case, so "completed" and "COMPLETED" both give Completed. A
                    // null or unrecognized value sets Failed instead of throwing.
                    Status = Enum.TryParse(value, true, out PaymentStatus status) ? status : PaymentStatus.Failed;
                }
            }

            [IgnoreDataMember]
            public DateTimeOffset? ExpiresOn { get; set; }

            [DataMember(Name = "expires_on"), CanBeNull]
            public String RawExpiresOn
            {
                get
                {
                    // A null ExpiresOn serializes as null. Otherwise it is written in
                    // YmdDateFormat with invariant culture.
                    return ExpiresOn?.ToString(YmdDateFormat, CultureInfo.InvariantCulture);
                }
                set
                {
                    // Null maps back to null. A non-null string that does not match YmdDateFormat
                    // exactly makes ParseExact throw FormatException during deserialization.
                    ExpiresOn = value == null ? (DateTimeOffset?)null : DateTimeOffset.ParseExact(value, YmdDateFormat, CultureInfo.InvariantCulture);
                }
            }

            [DataMember(Name = "payment_type"), CanBeNull]
            public PaymentType Type { get; set; }

            [DataMember(Name = "trial")]
            public bool Trial { get; set; }

            [DataMember(Name = "network_id"), CanBeNull]
            public int NetworkId { get; set; }

            [DataMember(Name = "transaction_details"), CanBeNull]
            public String TransactionDetail { get; set; }
        }

        [DataContract]
        public class Playlist : ContentWithImages, ISearchable, IFollowable, IEquatable<Playlist>
        {
            /// <summary>
            /// Explicit interface implementations, so these constants are reachable only through an
            /// ISearchable or IFollowable reference and are never serialized.
            /// </summary>
            [IgnoreDataMember]
            string ISearchable.TypeSlug { get { return "playlists"; } }

            [IgnoreDataMember]
            string IFollowable.FollowableEntityType { get { return "playlist"; } }

            [DataMember(Name = "id")]
            public long Id { get; set; }

            [DataMember(Name = "name")]
            public string Name { get; set; }

            [DataMember(Name = "slug")]
            public string Slug { get; set; }

            [DataMember(Name = "curator")]
            public Curator Curator { get; set; }

            [DataMember(Name = "description")]
            public string Description { get; set; }

            [DataMember(Name = "duration")]
            public string HumanReadableDuration { get; set; }

            [DataMember(Name = "follow_count")]
            public long FollowCount { get; set; }

            [DataMember(Name = "track_count")]
            public int TrackCount { get; set; }

            [DataMember(Name = "length")]
            public int DurationSeconds { get; set; }

            /// <summary>
            /// A typed view over DurationSeconds. The setter truncates toward zero, so 90.7 seconds
            /// is stored as 90 and read back as 00:01:30.
            /// </summary>
            [IgnoreDataMember]
            public TimeSpan Duration { get { return TimeSpan.FromSeconds(DurationSeconds); } set { DurationSeconds = (int)value.TotalSeconds; } }

            [DataMember(Name = "play_count")]
            public long PlayCount { get; set; }

            [DataMember(Name = "popularity")]
            public float Popularity { get; set; }

            [DataMember(Name = "tags")]
            public List<Tag> Tags { get; set; }

            [IgnoreDataMember]
            public Uri ShareUri
            {
                get
                {
                    // Because the relative part starts with "/", it replaces any path of
                    // WebsiteBaseUri and keeps only its scheme, host and port. A null Slug yields
                    // the bare "/playlists/" path.
                    return new Uri(IxsaZoAPI.WebsiteBaseUri, "/playlists/" + Slug);
                }
            }

            /// <summary>
            /// The ordering argument is ignored, so followed playlists always sort by Name.
            /// </summary>
            IComparable IFollowable.ValueToOrderBy(ResultOrdering ordering)
            {
                return Name;
            }

            /// <summary>
            /// Identity is the Id alone. Two instances with the same Id but different names or
            /// tracks compare equal.
            /// </summary>
            public bool Equals(Playlist other)
            {
                if (other == null)
                {
                    return false;
                }

                if (this.Id == other.Id)
                {
                    return true;
                }

                return false;
            }

            public override bool Equals(object otherObj)
            {
                if (otherObj == null)
                {
                    return false;
                }

                Playlist other = otherObj as Playlist;
                if (other == null)
                {
                    return false;
                }

                return this.Equals(other);
            }

            public override int GetHashCode()
            {
                // Hashes the same field Equals compares, so equal playlists land in the same hash
                // bucket.
                return this.Id.GetHashCode();
            }

            public static bool operator ==(Playlist left, Playlist right)
            {
                // If either side is null, the result is true only when both are null. This keeps
                // left.Equals from being called on a null reference.
                if (ReferenceEquals(left, null) || ReferenceEquals(right, null))
                {
                    return ReferenceEquals(left, right);
                }

                return left.Equals(right);
            }

            public static bool operator !=(Playlist left, Playlist right)
            {
                return !(left == right);
            }

        }

        [DataContract]
        public class SearchFacet
        {
            [DataMember(Name = "label")]
            public string Label { get; set; }

            [DataMember(Name = "field")]
            public string Field { get; set; }

            [DataMember(Name = "name")]
            public string Name { get; set; }

            [DataMember(Name = "count")]
            public long Count { get; set; }

            [DataMember(Name = "active")]
            public bool Active { get; set; }
        }

        [DataContract]
        public class SearchMetadata
        {
            [DataMember(Name = "facets")]
            public List<SearchFacet> Facets { get; set; }
        }

        [DataContract]
        public class SkipInfo
        {
            [DataMember(Name = "skips_remaining")]
            public int SkipsRemaining { get; set; }

            [DataMember(Name = "expires_at")]
            public DateTime ExpiresAt { get; set; }
        }

        public class SkipEvent
        {
            public int SkippedAt { get; }
            public long TrackId { get; }
            public long? PlaylistId { get; }
            public long? EventId { get; }
            public long? ChannelId { get; }

            /// <summary>
            /// One factory per playback source. Each fills exactly one of PlaylistId, EventId and
            /// ChannelId and leaves the other two null, which tells readers the skip's context.
            /// </summary>
            public static SkipEvent CreateForPlaylist(int skippedAt, long trackId, long playlistId)
            {
                return new SkipEvent(
                    skippedAt: skippedAt,
                    trackId: trackId,
                    playlistId: playlistId
                );
            }

            public static SkipEvent CreateForEvent(int skippedAt, long trackId, long eventId)
            {
                return new SkipEvent(
                    skippedAt: skippedAt,
                    trackId: trackId,
                    eventId: eventId
                );
            }

            public static SkipEvent CreateForChannel(int skippedAt, long trackId, long channelId)
            {
                return new SkipEvent(
                    skippedAt: skippedAt,
                    trackId: trackId,
                    channelId: channelId
                );
            }

            /// <summary>
            /// Private, so instances only come from the three factories. This means no SkipEvent
            /// has more than one source id set.
            /// </summary>
            private SkipEvent(int skippedAt, long trackId, long? playlistId = null, long? eventId = null, long? channelId = null)
            {
                SkippedAt = skippedAt;
                TrackId = trackId;
                PlaylistId = playlistId;
                EventId = eventId;
                ChannelId = channelId;
            }
        }

        [DataContract]
        public class TransactionDetails
        {
            [DataMember(Name = "packageName")]
            public string PackageName { get; set; }
        }

        [DataContract]
        public class PaymentType
        {
            /// <summary>
            /// Known values of Key. Key stays a plain string, so values outside this set still
            /// deserialize.
            /// </summary>
            public const string KeyGooglePlay = "google-play";
            public const string KeyItunes = "itunes";
            public const string KeyGrace = "grace";
            public const string KeyFree = "free";

            [DataMember(Name = "key")]
            public string Key { get; set; }
        }

        [DataContract]
        public class PingResponse
        {
            [IgnoreDataMember]
            public DateTimeOffset Time { get; set; }

            // dates are formatted as an RFC 2822 timestamp
            [DataMember(Name = "time")]
            public String RawTime
            {
                get
                {
                    // Writes Time using Rfc2822DateFormat with invariant culture. This keeps day
                    // and month names independent of the machine's locale.
                    return Time.ToString(Rfc2822DateFormat, CultureInfo.InvariantCulture);
                }
                set
                {
                    // The string must match Rfc2822DateFormat exactly, or ParseExact throws
                    // FormatException. The parsed DateTime is converted implicitly to
                    // DateTimeOffset on assignment.
                    Time = DateTime.ParseExact(value, Rfc2822DateFormat, CultureInfo.InvariantCulture);
                }
            }

            [DataMember(Name = "api_version")]
            public double ApiVersion { get; set; }

            [DataMember(Name = "country")]
            public string Country { get; set; }

            [DataMember(Name = "ip")]
            public string Ip { get; set; }
        }

        [DataContract]
        public class Plan
        {
            [DataMember(Name = "allow_trial")]
            public bool AllowTrial { get; set; }

            [DataMember(Name = "key")]
            public string Key { get; set; }

            [DataMember(Name = "id")]
            public long Id { get; set; }

            [DataMember(Name = "trial_duration_days")]
            public int? TrialDurationDays { get; set; }

            [DataMember(Name = "name")]
            public string Name { get; set; }

            [DataMember(Name = "price_sets")]
            public List<PriceSet> PriceSets { get; set; }

            [DataMember(Name = "products")]
            public List<Product> Products { get; set; }

            [DataMember(Name = "mobile_only")]
            public bool MobileOnly { get; set; }

            [DataMember(Name = "services"), CanBeNull]
            public List<Service> Services { get; set; }
        }

        [DataContract]
        public class PlaybackReportedEvent
        {
            /// <summary>
            /// Carried on the wire as RawContentPurpose. The typed property converts in both
            /// directions through the case-conversion extensions.
            /// </summary>
            public enum ContentPurposeType : int
            {
                Unknown,
                Radio,
                OnDemand
            }

            public enum EventType : int
            {
                Audio
            }

            [DataMember(Name = "event")]
            public String RawEvent { get; set; }

            [IgnoreDataMember]
            public EventType Event {
                get
                {
                    // The wire text is converted to the enum's member name with ToCamelCase and
                    // then looked up with ToEnum. The setter reverses this with
                    // ToUnderscoreSeparatedLowercase, so the stored form is always the raw string.
                    return RawEvent.ToCamelCase().ToEnum<EventType>();
                }
                set
                {
                    RawEvent = value.ToString().ToUnderscoreSeparatedLowercase();
                }
            }

            [DataMember(Name = "payload")]
            public Payload EventPayload { get; set; }

            [DataContract]
            public class Payload
            {
                [DataMember(Name = "app_version")]
                public String AppVersion { get; set; }

                [DataMember(Name = "audio_token")]
                public String AudioToken { get; set; }

                [DataMember(Name = "track_id")]
                public long TrackId { get; set; }

                [DataMember(Name = "channel_id")]
                public long? ChannelId { get; set; }

                [DataMember(Name = "playlist_id")]
                public long? PlaylistId { get; set; }

                [DataMember(Name = "content_purpose")]
                public String RawContentPurpose { get; set; }

                [IgnoreDataMember]
                public ContentPurposeType ContentPurpose
                {
                    get
                    {
                        // The same conversion as Event, written as a static call instead of
                        // extension syntax.
                        return ExtensionMethods.ToEnum<ContentPurposeType>(RawContentPurpose.ToCamelCase());
                    }
                    set
                    {
                        RawContentPurpose = value.ToString().ToUnderscoreSeparatedLowercase();
                    }
                }


                [DataMember(Name = "action")]
                public String RawAction { get; set; }

                public enum ActionType : int
                {
                    Start,
                    End,
                    Skip,
                    Seek,
                    Checkpoint
                }

                [IgnoreDataMember]
                public ActionType Action
                {
                    get
                    {
                        // Action is derived from RawAction on every read, so setting RawAction
                        // directly changes Action as well.
                        return RawAction.ToCamelCase().ToEnum<ActionType>();
                    }
                    set
                    {
                        RawAction = value.ToString().ToUnderscoreSeparatedLowercase();
                    }
                }


                [DataMember(Name = "event_timestamp")]
                public decimal RawEventTimestamp { get; set; }


                [IgnoreDataMember, NotNull]
                public TimeSpan EventTime
                {
                    get
                    {
                        // The wire value is in seconds, possibly fractional. For example, 12.3
                        // reads back as 12.3 seconds.
                        return TimeSpan.FromSeconds((double)RawEventTimestamp);
                    }
                    set
                    {
                        // Truncates to tenths of a second. For example, 12,345 ms becomes 123.45,
                        // is cut to the int 123, and is stored as 12.3. Any value below 100 ms is
                        // stored as 0.
                        RawEventTimestamp = (decimal)(int)(value.TotalMilliseconds / 100) / 10;
                    }
                }


                [DataMember(Name = "destination_timestamp")]
                public decimal? RawDestinationTimestamp { get; set; }

                [IgnoreDataMember]
                public TimeSpan? DestinationTime
                {
                    get
                    {
                        const int MillisecondsInSecond = 1000;

                        // Converts seconds to milliseconds before building the TimeSpan. For
                        // example, 45.3 becomes 45,300 ms, and a null timestamp stays null.
                        return RawDestinationTimestamp == null
                            ? null
                            : new TimeSpan?(TimeSpan.FromMilliseconds((double)(RawDestinationTimestamp * MillisecondsInSecond)));
                    }
                    set
                    {
                        if (value == null)
                        {
                            RawDestinationTimestamp = null;
                            return;
                        }
                        // Uses the same tenth-of-a-second truncation as EventTime, so 45,399 ms is
                        // stored as 45.3.
                        RawDestinationTimestamp = (decimal)(int)(value.Value.TotalMilliseconds / 100) / 10;
                    }
                }


                [DataMember(Name = "recorded_at")]
                public long RawRecordedAt { get; set; }


                [IgnoreDataMember]
                public DateTimeOffset RecordedAt
                {
                    get
                    {
                        // RawRecordedAt counts milliseconds since UnixEpoch. For example, 1,500
                        // gives UnixEpoch plus 1.5 seconds.
                        return UnixEpoch + TimeSpan.FromMilliseconds(RawRecordedAt);
                    }
                    set
                    {
                        // The cast to long drops any sub-millisecond part of the difference.
                        RawRecordedAt = (long)(value - UnixEpoch).TotalMilliseconds;
                    }
                }
            }

            public class EqualityComparer : IEqualityComparer<PlaybackReportedEvent>
            {
                /// <summary>
                /// Two events are equal when both are null, or when they share Event and either
                /// both payloads are null or every listed payload field matches. AppVersion is the
                /// only payload field left out of the comparison.
                /// </summary>
                public bool Equals(PlaybackReportedEvent x, PlaybackReportedEvent y)
                {
                    if (x is null && y is null)
                    {
                        return true;
                    }

                    if (x is null || y is null)
                    {
                        return false;
                    }

                    if (x.Event != y.Event)
                    {
                        return false;
                    }

                    if (x.EventPayload is null && y.EventPayload is null)
                    {
                        return true;
                    }

                    if (x.EventPayload is null || y.EventPayload is null)
                    {
                        return false;
                    }

                    // Compares the raw wire fields rather than the typed views. Values that
                    // convert to the same enum but are spelled differently therefore count as
                    // different.
                    return x.EventPayload.AudioToken == y.EventPayload.AudioToken &&
                           x.EventPayload.TrackId == y.EventPayload.TrackId &&
                           x.EventPayload.ChannelId == y.EventPayload.ChannelId &&
                           x.EventPayload.RawContentPurpose == y.EventPayload.RawContentPurpose &&
                           x.EventPayload.RawAction == y.EventPayload.RawAction &&
                           x.EventPayload.RawEventTimestamp == y.EventPayload.RawEventTimestamp &&
                           x.EventPayload.RawDestinationTimestamp == y.EventPayload.RawDestinationTimestamp &&
                           x.EventPayload.RawRecordedAt == y.EventPayload.RawRecordedAt &&
                           x.EventPayload.PlaylistId == y.EventPayload.PlaylistId;
                }

                public int GetHashCode(PlaybackReportedEvent obj)
                {
                    // Both RawRecordedAt and Action come from fields that Equals compares, so
                    // equal events always get equal hashes. The (int) casts keep only the low 32
                    // bits, assuming an unchecked context.
                    return (int)obj.EventPayload.RawRecordedAt ^ (int)obj.EventPayload.Action;
                }
            }
        }

        [DataContract]
        public class PluralErrors : Errors
        {
            [DataMember(Name = "errors")]
            public Dictionary<string, List<string>> FieldErrors { get; set; }

            /// <summary>
            /// Exposes the field names of the 422-style error body through the Errors base API.
            /// </summary>
            public override ICollection<string> Keys
            {
                get
                {
                    return FieldErrors.Keys;
                }
            }

            public override string FirstValueForKey(string key)
            {
                // Returns the first message for a field. A key that is absent throws
                // KeyNotFoundException, and a key with an empty list makes First throw
                // InvalidOperationException.
                return FieldErrors[key].First();
            }

            public override string ToString()
            {
                // For example, {"email": ["taken", "invalid"]} prints as FieldErrors: 'email':
                // ['taken', 'invalid'].
                return $"FieldErrors: {string.Join(", ", FieldErrors.Select(e => $"'{e.Key}': ['{string.Join("', '", e.Value)}']"))}";
            }
        }

        [DataContract]
        public class PriceSet
        {
            [DataMember(Name = "price_set_options")]
            public List<PriceSetOption> PriceSetOptions { get; set; }
        }

        [DataContract]
        public class PriceSetOption
        {
            /// <summary>
            /// The only recognized units are month and year. Any other text, such as "day" or
            /// "week", becomes Other through the parse below.
            /// </summary>
            public enum UnitDuration
            {
                Other = 0,
                Month = 1,
                Year = 2,
            }

            [IgnoreDataMember]
            public UnitDuration TermUnit { get; set; }

            [DataMember(Name = "term_unit")]
            public string RawTermUnit
            {
                get
                {
                    // Writes the lowercase enum name, so an unrecognized unit that was read in is
                    // written back as "other", not as the original text.
                    return TermUnit.ToString().ToLowerInvariant();
                }
                set
                {
                    UnitDuration duration;
                    Enum.TryParse(value, true, out duration); // out is set to the enum value or Default(0) if string not recognized
                    TermUnit = duration;
                }
            }

            [DataMember(Name = "term_duration")]
            public int TermDuration { get; set; }

            [DataMember(Name = "formatted_price_string")]
            public string FormattedPrice { get; set; }
        }

        [DataContract]
        public partial class Product
        {
            /// <summary>
            /// Known values of TermUnit. Unlike PriceSetOption, Product keeps the unit as a plain
            /// string, so day and week units survive a round trip unchanged.
            /// </summary>
            public const string TermUnitDay = "day";
            public const string TermUnitWeek = "week";
            public const string TermUnitMonth = "month";
            public const string TermUnitYear = "year";

            [DataMember(Name = "sku")]
            public string Sku { get; set; }

            [DataMember(Name = "term_unit")]
            public string TermUnit { get; set; }

            [DataMember(Name = "term_duration")]
            public int TermDuration { get; set; }

            [DataMember(Name = "auto_renew")]
            public bool AutoRenew { get; set; }

            [DataMember(Name = "label")]
            public string Label { get; set; }
        }

        #endregion
    }
}
