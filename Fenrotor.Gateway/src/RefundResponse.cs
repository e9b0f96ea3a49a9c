namespace Fenrotor.Gateway
{
	/// <summary>
	/// Result of a refund sent to a card processor; a new instance reads as not approved until a
	/// processor result code is assigned.
	/// </summary>
	public class RefundResponse
	{
		//Indicates whether the transaction was approved or not
		//This is designed to not be settable, as it's up to the response code to indicate this
		public bool Approved
		{
			get
			{
				// Approval is derived from the enum's numeric value: any code below 100 counts as
				// approved, 100 and above as declined or failed, so new ResponseCodeType members
				// must be numbered to match.
				int code = (int)ResponseCode;
				return code < 100;
			}
		}

		//Response code from the payment gateway
		private ResponseCodeType responseCode = ResponseCodeType.GatewayError;
		public ResponseCodeType ResponseCode
		{
			get { return responseCode; }
			set { responseCode = value; }
		}

		//Response Message for for the consumer
		private string message = "";
		public string Message
		{
			get { return message; }
			set { message = value; }
		}

		//Actual Transaction ID from the Payment Gateway
		private string transactionID = "";
		public string TransactionID
		{
			get { return transactionID; }
			set { transactionID = value; }
		}

		//Not normally used, but some gateways allow for reference numbers to be used in addition to the transaction ID
		private string referenceID = "";
		public string ReferenceID
		{
			get { return referenceID; }
			set { referenceID = value; }
		}

		//Detailed response code -- should only be used for troubleshooting, not communicated to the consumer
		private string detailedResponse = "";
		public string DetailedResponse
		{
			get { return detailedResponse; }
			set { detailedResponse = value; }
		}

		/// <summary>
		/// Leaves ResponseCode at GatewayError, so a refund whose processor call never sets a code
		/// is reported as not approved.
		/// </summary>
		public RefundResponse()
		{
		}
	}
}
