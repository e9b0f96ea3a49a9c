namespace Fenrotor.Gateway
{
	/// <summary>
	/// Result of capturing an authorized payment; it also returns a token for later transactions
	/// that reference this one.
	/// </summary>
	public class CaptureResponse
	{
		//Indicates whether the transaction was approved or not
		//This is designed to not be settable, as it's up to the response code to indicate this
		public bool Approved
		{
			get
			{
				// Codes below 100 count as approved; the default GatewayError is expected to fall
				// at or above 100 so an unset result is never approved.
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

		//Response Message for the consumer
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

		//Token that allows for one-click transactions like Amazon Payments
		private string token = "";
		public string Token
		{
			get { return token; }
			set { token = value; }
		}

		//Detailed response code -- should only be used for troubleshooting, not communicated to the consumer
		private string detailedResponse = "";
		public string DetailedResponse
		{
			get { return detailedResponse; }
			set { detailedResponse = value; }
		}

		/// <summary>
		/// The GatewayError default makes an unfilled capture result read as failed.
		/// </summary>
		public CaptureResponse()
		{
		}
	}
}
