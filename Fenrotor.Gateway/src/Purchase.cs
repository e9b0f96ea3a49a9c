/*
 * Adds purchase-specific fields to the invoice request and response types: a request flag for
 * identity authentication, and on the response the card-verification and address-verification
 * results.
 */
namespace Fenrotor.Gateway
{
	public class PurchaseRequest : InvoiceRequest
	{
		bool authenticateIdentity;

		public bool AuthenticateIdentity
		{
			get
			{
				return this.authenticateIdentity;
			}

			set
			{
				this.authenticateIdentity = value;
			}
		}
	}

	public class PurchaseResponse : InvoiceResponse
	{
		/// <summary>
		/// Starts at NotAvailable, so a response that is never filled in reports no result instead
		/// of the unnamed zero value.
		/// </summary>
		CvvResponseCodeType cvvResponseCode = CvvResponseCodeType.NotAvailable;

		public CvvResponseCodeType CvvResponseCode
		{
			get
			{
				return this.cvvResponseCode;
			}
			set
			{
				this.cvvResponseCode = value;
			}
		}

		AvsResponseCodeType avsResponseCode = AvsResponseCodeType.NotAvailable;

		public AvsResponseCodeType AvsResponseCode
		{
			get
			{
				return this.avsResponseCode;
			}

			set
			{
				this.avsResponseCode = value;
			}
		}
	}
}
