using System.Runtime.Serialization;
using IxsaZo.Support;

namespace IxsaZo.Api {
    // ReSharper disable once InconsistentNaming
    public partial class IxsaZoAPI {
        [DataContract]
        public partial class SkipRulesets {
            [DataMember(Name = "listener_type")]
            public string RawListener { get; set; }

            /// <summary>
            /// Converted on each read; a null RawListener or unknown value fails here, not at
            /// deserialization.
            /// </summary>
            [IgnoreDataMember]
            public ListenerType Listener => RawListener.ToCamelCase().ToEnum<ListenerType>();

            /// <summary>
            /// How many skips the listener has per period, such as "hour", and how many are left.
            /// </summary>
            [DataMember(Name = "skip_limit")]
            public uint SkipLimit { get; set; }

            [DataMember(Name = "skip_period")]
            public string SkipPeriod { get; set; }

            [DataMember(Name = "skips_remaining")]
            public int SkipsRemaining { get; set; }
        }
    }
}
