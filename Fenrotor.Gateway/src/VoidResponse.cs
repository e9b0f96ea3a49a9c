namespace Fenrotor.Gateway
{
	/// <summary>
	/// Result of voiding a payment; unlike the refund result it also returns the stored card
	/// profile and payment numbers.
	/// </summary>
	public class VoidResponse
	{
		//Indicates whether the transaction was approved or not
		//This is designed to not be settable, as it's up to the response code to indicate this
		public bool Approved
		{
			get
			{
				// Same rule as the other results: a numeric code below 100 means approved, so
				// ResponseCode alone decides the outcome.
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

		//Profile id to be used in stored credit card transactions
		private string profileNumber = "";
		public string ProfileNumber
		{
			get { return profileNumber; }
			set { profileNumber = value; }
		}

		//Payment id to be used in stored credit card transactions - For example: Bibit alias, Optimal creditcard cardonfile guid
		private string paymentNumber = "";
		public string PaymentNumber
		{
			get { return paymentNumber; }
			set { paymentNumber = value; }
		}

		/// <summary>
		/// ResponseCode starts as GatewayError, so Approved is false until the processor's result
		/// is copied in.
		/// </summary>
		public VoidResponse()
		{
		}
	}
}
