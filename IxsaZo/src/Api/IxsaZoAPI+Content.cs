/*
 * Data contracts for playable content and related metadata. A track's content lists its audio
 * assets and carries its length and start offset in seconds; Length reads and writes the same raw
 * field as a TimeSpan. Assets turn their raw URL into a Uri on each read, and artists and curators
 * add ids and names to the image-bearing base.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace IxsaZo.Api {
    public partial class IxsaZoAPI {
        /// <summary>
        /// The playable part of a track: its audio assets and whether it can be played on demand.
        /// </summary>
        [DataContract]
        public class Content {
            /// <summary>
            /// The initializer gives objects built in code a list to add to; a payload can still
            /// replace it.
            /// </summary>
            [DataMember(Name = "assets")] public List<AudioAsset> Assets { get; set; } = new List<AudioAsset>();
            [DataMember(Name = "interactive")] public bool Interactive { get; set; }
            [DataMember(Name = "length")] public double? RawLength { get; set; }
            /// <summary>
            /// Where playback of the asset starts, in seconds.
            /// </summary>
            [DataMember(Name = "offset")] public double? PlayheadOffset { get; set; }

            [IgnoreDataMember]
            public TimeSpan? Length {
                get => RawLength.HasValue ? TimeSpan.FromSeconds(RawLength.Value) : (TimeSpan?)null;
                // Setting null clears RawLength; a value stores its total seconds, so 3 minutes 30
                // seconds becomes 210.
                set => RawLength = value?.TotalSeconds;
            }
        }

        [DataContract]
        public class AudioAsset {
            [DataMember(Name = "url")] public string RawUrl { get; set; }

            /// <summary>
            /// Protocol-relative URLs ("//host/...") are taken as https.
            /// </summary>
            [IgnoreDataMember]
            public Uri Uri => string.IsNullOrEmpty(RawUrl) ? null : new Uri(RawUrl.StartsWith("//") ? "https:" + RawUrl : RawUrl);
        }

        public enum ContentAccessibility {
            [EnumMember(Value = "full_access")] FullAccess,
            [EnumMember(Value = "denied_access")] DeniedAccess
        }

        [DataContract]
        public class Artist : ContentWithImages {
            [DataMember(Name = "id")] public long Id { get; set; }
            [DataMember(Name = "name")] public string Name { get; set; }
        }

        [DataContract]
        public class Curator : ContentWithImages {
            [DataMember(Name = "id")] public long Id { get; set; }
            [DataMember(Name = "name")] public string Name { get; set; }
            [DataMember(Name = "slug")] public string Slug { get; set; }
            [DataMember(Name = "official")] public bool Official { get; set; }
        }
    }
}
