/*
 * Data contracts for ad rules read from the API: a ruleset with its list of blocks, and each
 * block's position, network, size and limits. Numeric limits stay nullable so an absent field is
 * distinct from zero. The interval and account-age seconds are also exposed as TimeSpans, which
 * are null when the raw field is.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace IxsaZo.Api {
    public partial class IxsaZoAPI {
        /// <summary>
        /// The ad rules of one device type.
        /// </summary>
        [DataContract]
        public class AdRuleset {
            [DataMember(Name = "id")] public long Id { get; set; }
            [DataMember(Name = "ad_blocks")] public List<AdBlock> AdBlocks { get; set; }
        }

        /// <summary>
        /// When and how an ad network's ads may play: at tune-in (preroll) or between tracks
        /// (midroll). Intervals and ages come in seconds.
        /// </summary>
        [DataContract]
        public class AdBlock {
            public enum AdPosition {
                [EnumMember(Value = "preroll")] Preroll,
                [EnumMember(Value = "midroll")] Midroll
            }

            [DataMember(Name = "position")] public AdPosition Position { get; set; }
            [DataMember(Name = "network")] public string Network { get; set; }
            [DataMember(Name = "duration")] public int? Duration { get; set; }
            [DataMember(Name = "width")] public int? Width { get; set; }
            [DataMember(Name = "height")] public int? Height { get; set; }
            [DataMember(Name = "max_ads_per_block")] public int? MaxAdsPerBlock { get; set; }
            /// <summary>
            /// Seconds as sent; MinimumInterval gives the converted value, so 900 becomes 15
            /// minutes.
            /// </summary>
            [DataMember(Name = "minimum_interval")] public int? RawMinimumInterval { get; set; }
            [DataMember(Name = "minimum_account_age")] public int? RawMinimumAccountAge { get; set; }

            /// <summary>
            /// IgnoreDataMember keeps the computed values out of serialization, so only the raw
            /// seconds travel.
            /// </summary>
            [IgnoreDataMember]
            public TimeSpan? MinimumInterval => RawMinimumInterval.HasValue ? TimeSpan.FromSeconds(RawMinimumInterval.Value) : (TimeSpan?)null;

            [IgnoreDataMember]
            public TimeSpan? MinimumAccountAge => RawMinimumAccountAge.HasValue ? TimeSpan.FromSeconds(RawMinimumAccountAge.Value) : (TimeSpan?)null;
        }
    }
}
