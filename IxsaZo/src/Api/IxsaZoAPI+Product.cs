/*
 * Adds pricing and flag fields to the nested Product type, each bound by DataMember to a
 * snake_case key such as "effective_price". Discount and prices stay as the strings received, with
 * no parsing here.
 */
using System.Runtime.Serialization;

namespace IxsaZo.Api {
    // ReSharper disable once InconsistentNaming
    public partial class IxsaZoAPI {
        public partial class Product {
            [DataMember(Name = "duration_description")]
            public string DurationDescription { get; set; }
            [DataMember(Name = "discount")]
            public string Discount { get; set; }
            [DataMember(Name = "effective_price")]
            public string EffectivePrice { get; set; }
            [DataMember(Name = "popular")]
            public bool Popular { get; set; }
            [DataMember(Name = "trial")]
            public bool Trial { get; set; }
        }
    }
}
