namespace Fenrotor.Gateway
{
	/// <summary>
	///     Result of starting a gateway session; Token holds the session or client token.
	/// </summary>
	public class InitializeResponse : InvoiceResponse
	{
		public string PaymentType { get; set; }
	}
}
