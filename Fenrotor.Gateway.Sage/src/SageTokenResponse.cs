using System.Runtime.Serialization;

namespace Fenrotor.Gateway.Sage
{
	/// <summary>
	/// Reply of the card vault (payment_methods) calls.
	/// </summary>
	[DataContract]
	public class SageTokenResponse
	{
		[DataMember(Name = "vaultResponse")]
		public SageVaultResponse VaultResponse { get; set; }
	}

	[DataContract]
	public class SageVaultResponse
	{
		[DataMember(Name = "status")]
		public string Status { get; set; }

		[DataMember(Name = "data")]
		public string Data { get; set; }
	}
}
