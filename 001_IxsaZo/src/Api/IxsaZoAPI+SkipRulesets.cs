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
        }
    }
}
