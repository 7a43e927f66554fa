/*
 * Maps the trial eligibility response, which is a single allowed flag.
 */
using System.Runtime.Serialization;

namespace IxsaZo.Api {
    // ReSharper disable once InconsistentNaming
    public partial class IxsaZoAPI
    {
        [DataContract]
        public class TrialStatus
        {
            [DataMember(Name = "allowed")]
            public bool Allowed { get; set; }
        }
    }
}
