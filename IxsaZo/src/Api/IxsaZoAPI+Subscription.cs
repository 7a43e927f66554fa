/*
 * Maps a subscription with plan, status, term, dates, services and payments. Dates and the term
 * unit travel as strings, and each raw property converts to and from its typed counterpart on
 * every get and set. The typed values are the stored state, so the raw getters re-serialize
 * whatever was last set on either side.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;

namespace IxsaZo.Api {
    // ReSharper disable once InconsistentNaming
    public partial class IxsaZoAPI {
        [DataContract]
        public class Subscription {
            /// <summary>
            /// String values compared against Status. The Status property itself is not restricted
            /// to them.
            /// </summary>
            public struct StatusState {
                public const string Active = "active";
                public const string Expired = "expired";
            }

            /// <summary>
            /// Other is the fallback for any term unit that does not parse.
            /// </summary>
            public enum UnitSubscriptionDuration {
                Other, Day, Week, Month, Year
            }

            /// <summary>
            /// A public field, not a property. DataMember binds it the same way.
            /// </summary>
            [DataMember(Name = "plan")]
            public Plan Plan;

            [DataMember(Name = "id")]
            public long Id { get; set; }

            [DataMember(Name = "auto_renew")]
            public bool AutoRenew { get; set; }

            [DataMember(Name = "status")]
            public string Status { get; set; }

            [DataMember(Name = "starts_on")]
            public string RawStartsOn {
                // Formats StartsOn with YmdDateFormat, or gives null when StartsOn is unset.
                get { return StartsOn?.ToString(YmdDateFormat, CultureInfo.InvariantCulture); }
                // ParseExact throws on any string not matching YmdDateFormat. Null clears
                // StartsOn.
                set { StartsOn = value == null ? (DateTimeOffset?)null : DateTimeOffset.ParseExact(value, YmdDateFormat, CultureInfo.InvariantCulture); }
            }

            [IgnoreDataMember]
            public DateTimeOffset? StartsOn { get; set; }

            [DataMember(Name = "expires_on")]
            public string RawExpiresOn {
                get { return ExpiresOn?.ToString(YmdDateFormat, CultureInfo.InvariantCulture); }
                // Writes straight into ExpiresOn. There is no separate backing store for the raw
                // string.
                set { ExpiresOn = value == null ? (DateTimeOffset?)null : DateTimeOffset.ParseExact(value, YmdDateFormat, CultureInfo.InvariantCulture); }
            }

            [IgnoreDataMember]
            public UnitSubscriptionDuration TermUnit { get; set; }

            [DataMember(Name = "term_unit")]
            public string RawTermUnit {
                // Lower-cases the enum name, so Month serializes as "month" and the fallback as
                // "other".
                get { return TermUnit.ToString().ToLowerInvariant(); }
                // Case-insensitive, so "Month" and "month" both give Month. An unknown value such
                // as "quarter", or null, gives Other.
                set { TermUnit = Enum.TryParse(value, true, out UnitSubscriptionDuration unitSubscriptionDuration) ? unitSubscriptionDuration : UnitSubscriptionDuration.Other; }
            }

            [DataMember(Name = "term_duration")]
            public int? TermDuration { get; set; }

            [IgnoreDataMember]
            public DateTimeOffset? ExpiresOn { get; set; }

            [DataMember(Name = "trial")]
            public bool Trial { get; set; }

            [DataMember(Name = "services")]
            public List<Service> Services { get; set; }


            [DataMember(Name = "payments")] public List<Payment> Payments { get; set; }
        }
    }
}
