using System.Runtime.Serialization;

namespace IxsaZo.Android.Billing
{
	/// <summary>
	/// Our Developer Payload used to prevent Fraud and replays when validating a purchase. 
	/// </summary>
	[DataContract]
	public class DeveloperPayload
	{
		/// <summary>
		/// Gets or sets the Member Id.
		/// </summary>
		/// <value>The member identifier.</value>
		/// <remarks>Useful for analytics.</remarks>
		[DataMember(Name = "member_id")]
		public long MemberId { get; set; }

		/// <summary>
		/// Gets or sets the Nonce.
		/// </summary>
		/// <value>The nonce.</value>
		/// <remarks>Useful for debugging purposes also.</remarks>
		[DataMember(Name = "nonce")]
		public long Nonce { get; set; }
	}
}
