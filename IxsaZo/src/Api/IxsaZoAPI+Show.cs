/*
 * Maps a show and gives it value equality by Id. It also picks image URL templates by trying image
 * keys in a fixed order, and supplies the type slug, followable type and ordering values that
 * search and follow code use. Other fields can be left unset, because equality and hashing read
 * only Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using IxsaZo.Support;


namespace IxsaZo.Api {
    // ReSharper disable once InconsistentNaming
    public partial class IxsaZoAPI {
        [DataContract]
        public class Show : ContentWithImages, IEquatable<Show>, IFollowable, ISearchable {
            [IgnoreDataMember]
            string ISearchable.TypeSlug => "shows";

            [IgnoreDataMember]
            string IFollowable.FollowableEntityType => "show";

            [DataMember(Name = "id")] public long Id { get; set; }
            [DataMember(Name = "parent_show_id")] public long? ParentShowId { get; set; }
            [DataMember(Name = "name")] public string Name { get; set; }
            /// <summary>
            /// Read-only alias of Name.
            /// </summary>
            [IgnoreDataMember] public string Title => Name;
            [DataMember(Name = "artists_tagline")] public string ArtistsTagline { get; set; }
            [DataMember(Name = "artists")] public List<Artist> Artists { get; set; }
            [DataMember(Name = "description")] public string Description { get; set; }
            [DataMember(Name = "description_html")] public string DescriptionHtml { get; set; }
            [DataMember(Name = "asset_id")] public long AssetId { get; set; }
            [DataMember(Name = "channels")] public List<Channel> Channels { get; set; }

            /// <summary>
            /// First listed channel, or null when Channels is null or empty. The image fallback and
            /// the ordering keys use it.
            /// </summary>
            [IgnoreDataMember]
            public Channel Channel => Channels?.FirstOrDefault();

            [DataMember(Name = "next_start_at")] public DateTimeOffset? StartAt { get; set; }
            [DataMember(Name = "next_end_at")] public DateTimeOffset? EndAt { get; set; }
            [DataMember(Name = "human_readable_schedule")] public List<string> HumanReadableSchedule { get; set; }
            [DataMember(Name = "slug")] public string Slug { get; set; }
            [DataMember(Name = "following")] public bool Following { get; set; }
            [DataMember(Name = "upcoming_event")] public Event NextEvent { get; set; }

            /// <summary>
            /// Square art prefers "compact", then "default", then the two banner keys. For example,
            /// with only "default" and "horizontal_banner" present it returns the "default"
            /// template.
            /// </summary>
            [IgnoreDataMember] public string PreferredSquareImageUrlTemplate => FirstAvailableImageUrlTemplate(
                "compact", "default", "di14_banner", "horizontal_banner");

            /// <summary>
            /// Banner art tries the banner keys first and uses "default" only as a last resort.
            /// </summary>
            [IgnoreDataMember] public string PreferredBannerImageUrlTemplate => FirstAvailableImageUrlTemplate(
                "di14_banner", "horizontal_banner", "default");

            /// <summary>
            /// Two nulls are equal, one null is unequal, and otherwise only the Id values are
            /// compared. Equals(Show) depends on this, because its != goes through this operator.
            /// </summary>
            public static bool operator ==(Show left, Show right) => (!(left is null) && !(right is null) && left.Id.Equals(right.Id)) || left is null && right is null;

            public static bool operator !=(Show left, Show right) => !(left == right);
            
            /// <summary>
            /// A Show with only Id set is enough to stand in for a followed show, since equality
            /// and hashing use Id alone.
            /// </summary>
            public static Show CreateMockFollowableObjectFromID(long showID) => new Show {
                Id = showID
            };

            /// <summary>
            /// Here other != null calls the overloaded operator, so a null argument returns false
            /// without reaching other.Id.
            /// </summary>
            public bool Equals(Show other) => other != null && Id == other.Id;

            public override bool Equals(object obj) => obj is Show show && show.Id == Id;

            /// <summary>
            /// Hashes Id only, which matches Equals, so shows with the same Id fall in the same
            /// hash bucket.
            /// </summary>
            public override int GetHashCode() => Id.GetHashCode();

            /// <summary>
            /// Tries the show's own "compact" and then "default" images, and after that the first
            /// channel's "default" image. It returns null when the show has no Images map.
            /// </summary>
            public string GetPreferredArtImageUrlTemplate() {
                if (Images == null) {
                    return null;
                }

                foreach (var key in new[] { "compact", "default" }) {
                    if (Images.TryGetValue(key, out var imageUrl)) {
                        return imageUrl;
                    }
                }

                // Returns null if the channel exists but its Images map is null.
                return Channel?.Images != null && Channel.Images.TryGetValue("default", out var channelImageUrl) ? channelImageUrl : null;
            }

            /// <summary>
            /// Returns the template for the first key in the given order that exists in Images. It
            /// returns null if none match or Images is null.
            /// </summary>
            private string FirstAvailableImageUrlTemplate(params string[] keys) {
                if (Images == null) {
                    return null;
                }

                foreach (var key in keys) {
                    if (Images.TryGetValue(key, out var imageUrl)) {
                        return imageUrl;
                    }
                }

                return null;
            }

            /// <summary>
            /// Relevance and RecentlyAdded sort by the show name. Oldest, Alphabetically and
            /// ChannelDescending prefix the channel name, so channel "Trance" and show "Sunrise"
            /// give "Trance Sunrise". With no channel the key becomes " Sunrise", leading space
            /// included.
            /// </summary>
            IComparable IFollowable.ValueToOrderBy(ResultOrdering ordering) {
                switch (ordering) {
                    case ResultOrdering.Relevance:
                    case ResultOrdering.RecentlyAdded:
                        return Name;
                    case ResultOrdering.Oldest:
                    case ResultOrdering.Alphabetically:
                    case ResultOrdering.ChannelDescending:
                        return (Channel?.Name ?? string.Empty) + " " + Name;
                    default:
                        return Name;
                }
            }
        }
    }
}
