/*
 * Maps a service entry with its string key, numeric id and display name. Subscription.Services
 * holds a list of these.
 */
using System.Runtime.Serialization;

namespace IxsaZo.Api {
    // ReSharper disable once InconsistentNaming
    public partial class IxsaZoAPI {
        [DataContract]
        public class Service {
            [DataMember(Name = "key")]
            public string Key { get; set; }

            [DataMember(Name = "id")]
            public int Id { get; set; }

            [DataMember(Name = "name")]
            public string ServiceName { get; set; }
        }
    }
}
