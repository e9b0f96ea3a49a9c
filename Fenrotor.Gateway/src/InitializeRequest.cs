namespace Fenrotor.Gateway
{
	/// <summary>
	///     Request to start a gateway session; carries the same order and customer details as an invoice.
	/// </summary>
	public class InitializeRequest : InvoiceRequest
	{
	}
}
