/*
 * Maps a track and derives length, display text and a share link from its fields. Length prefers
 * the nested Content's value over the track's own, and setting it writes both. Image maps merge
 * instead of replacing, and setting Artist pushes the artist's images into the track. Equality and
 * hashing use Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using IxsaZo.Annotations;
using IxsaZo.Support;

namespace IxsaZo.Api {
    // ReSharper disable once InconsistentNaming
    public partial class IxsaZoAPI {
        [DataContract]
        public class Track : ContentWithImages, ISearchable {
            [IgnoreDataMember]
            string ISearchable.TypeSlug => "tracks";

            [DataMember(Name = "id")]
            public long Id { get; set; }

            [DataMember(Name = "length")]
            public int? RawLength { get; set; }

            /// <summary>
            /// A non-positive or missing length reads as null. For example, RawLength 0 with no
            /// Content gives null rather than a zero TimeSpan.
            /// </summary>
            [IgnoreDataMember]
            public TimeSpan? Length {
                get {
                    // When Content is present its RawLength wins, even if the track's own
                    // RawLength is set.
                    var rawLength = Content == null
                        ? RawLength.HasValue ? RawLength.Value : (double?)null
                        : Content.RawLength;

                    return rawLength.HasValue && rawLength > 0
                        ? TimeSpan.FromSeconds(rawLength.Value)
                        : (TimeSpan?)null;
                }
                [UsedImplicitly]
                set {
                    // Truncates to whole seconds, so 90.7 s is stored as 90. Null clears RawLength
                    // but leaves Content unchanged, so the getter may still return Content's
                    // length.
                    RawLength = value.HasValue ? (int)value.Value.TotalSeconds : (int?)null;
                    if (value.HasValue && Content != null) {
                        Content.Length = value;
                    }
                }
            }

            [IgnoreDataMember]
            public string LengthString {
                get {
                    if (!Length.HasValue)
                    {
                        return string.Empty;
                    }
                    // 3725 s gives "1:02:05" and 185 s gives "03:05". Minutes are zero-padded only
                    // below one hour.
                    return Length.Value.Hours > 0
                        ? $"{Length.Value.Hours}:{Length.Value.Minutes:D2}:{Length.Value.Seconds:D2}"
                        : $"{Length.Value.Minutes:D2}:{Length.Value.Seconds:D2}";
                }
            }

            [IgnoreDataMember]
            public int TotalSeconds => (int?)Length?.TotalSeconds ?? -1;

            [DataMember(Name = "display_title")]
            public string DisplayTitle { get; set; }

            [DataMember(Name = "display_artist")]
            public string DisplayArtist { get; set; }

            /// <summary>
            /// Joins artist and title as "Artist - Title". When either is empty the other is
            /// returned alone, and both empty gives "".
            /// </summary>
            [IgnoreDataMember]
            public string TrackTitle {
                get {
                    var title = new StringBuilder();
                    title.Append(DisplayArtist);
                    title.Append(DisplayTitle);
                    if (!string.IsNullOrEmpty(DisplayArtist) && !string.IsNullOrEmpty(DisplayTitle)) {
                        // Inserting at the artist's length puts the separator exactly between the
                        // two appended parts.
                        title.Insert(DisplayArtist.Length, " - ");
                    }

                    return title.ToString();
                }
            }

            [DataMember(Name = "mix")]
            public bool Mix { get; set; }

            [DataMember(Name = "content_accessibility")]
            public ContentAccessibility ContentAccessibility { get; set; }

            [DataMember(Name = "content")]
            public Content Content { get; set; }

            [DataMember(Name = "votes")] public TrackMetadata.TrackVotes Votes { get; set; }

            /// <summary>
            /// A later assignment merges into the existing map through Merge instead of replacing
            /// it. Only the first non-null assignment sets the map directly.
            /// </summary>
            public override Dictionary<string, string> Images {
                get {
                    return images;
                }
                set {
                    if (images == null) {
                        images = value;
                    } else {
                        images.Merge(value);
                    }
                }
            }
            
            private Artist artist;
            [DataMember(Name = "artist")]
            public Artist Artist {
                get {
                    return artist;
                }
                // Each Artist assignment feeds the artist's images into Images, so they merge with
                // any images already present.
                set {
                    artist = value;
                    Images = artist?.Images;
                }
            }

            /// <summary>
            /// Uses the first asset's Uri. It returns null if Content, Assets or the first asset is
            /// missing.
            /// </summary>
            public Uri GetTrackUri() => Content?.Assets?.FirstOrDefault()?.Uri;

            /// <summary>
            /// Resolves "/tracks/{Id}" against WebsiteBaseUri.
            /// </summary>
            [IgnoreDataMember] public Uri ShareUri => new Uri(WebsiteBaseUri, $"/tracks/{Id}");

            public override bool Equals(object value) {
                return Equals(value as Track);
            }

            public bool Equals(Track value) {
                if (value == null) {
                    return false;
                }

                if (ReferenceEquals(this, value)) {
                    return true;
                }

                return Id == value.Id;
            }

            /// <summary>
            /// Narrowing the long Id to int can collide, which Equals resolves by comparing the
            /// full Id.
            /// </summary>
            public override int GetHashCode() {
                return (int)Id;
            }
        }
    }
}
