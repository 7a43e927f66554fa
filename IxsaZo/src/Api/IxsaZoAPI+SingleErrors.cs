/*
 * Holds field errors as one message per key, read through the Errors base members.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace IxsaZo.Api {
    // ReSharper disable once InconsistentNaming
    public partial class IxsaZoAPI {
        [DataContract]
        public class SingleErrors : Errors {
            [DataMember(Name = "errors")] public Dictionary<string, string> FieldErrors { get; set; }

            public override ICollection<string> Keys => FieldErrors.Keys;

            /// <summary>
            /// The dictionary indexer throws KeyNotFoundException for a key not present.
            /// </summary>
            public override string FirstValueForKey(string key) => FieldErrors[key];

            /// <summary>
            /// Renders e.g. "FieldErrors: 'email': 'taken', 'name': 'blank'".
            /// </summary>
            public override string ToString()
                => "FieldErrors: " +
                   string.Join(", ", FieldErrors.Select(e => "'" + e.Key + "': '" + e.Value + "'"));

        }
    }
}
