using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace IxsaZo.Android.Billing.Core
{
    /// <summary>
    /// A product of the store, as Google Play's SKU details describe it (JSON).
    /// </summary>
    [DataContract]
    public class Product
    {
        [DataMember(Name = "productId")] public string ProductId { get; set; }
        [DataMember(Name = "type")] public string Type { get; set; }
        [DataMember(Name = "title")] public string Title { get; set; }
        [DataMember(Name = "description")] public string Description { get; set; }
        /// <summary>
        /// The price formatted for the shop's country, such as "$4.99".
        /// </summary>
        [DataMember(Name = "price")] public string Price { get; set; }
        [DataMember(Name = "price_amount_micros")] public long PriceMicros { get; set; }
        [DataMember(Name = "price_currency_code")] public string CurrencyCode { get; set; }
        /// <summary>
        /// An ISO 8601 period, such as "P7D" or "P1W".
        /// </summary>
        [DataMember(Name = "freeTrialPeriod")] public string FreeTrialPeriod { get; set; }

        /// <summary>
        /// The JSON the store sent, handed on to the service with a purchase.
        /// </summary>
        [IgnoreDataMember] public string RawProduct { get; set; }

        [IgnoreDataMember]
        public int? TrialPeriodDays
        {
            get
            {
                var match = Regex.Match(FreeTrialPeriod ?? string.Empty, @"^P(\d+)([DW])$");
                if (!match.Success) return null;
                var count = int.Parse(match.Groups[1].Value);
                return match.Groups[2].Value == "W" ? count * 7 : count;
            }
        }
    }

    /// <summary>
    /// A purchase of the store, as Google Play's purchase data describe it (JSON), with the
    /// signature the store gave it.
    /// </summary>
    [DataContract]
    public class Purchase
    {
        [DataMember(Name = "productId")] public string ProductId { get; set; }
        [DataMember(Name = "purchaseToken")] public string PurchaseToken { get; set; }
        [DataMember(Name = "developerPayload")] public string DeveloperPayload { get; set; }
        [DataMember(Name = "autoRenewing")] public bool AutoRenewing { get; set; }

        [IgnoreDataMember] public string PurchaseSignature { get; set; }
        [IgnoreDataMember] public string RawPurchase { get; set; }
    }
}
