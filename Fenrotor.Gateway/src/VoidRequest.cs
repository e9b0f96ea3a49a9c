using System;


namespace Fenrotor.Gateway
{
	/// <summary>
	/// Input for cancelling an earlier transaction; it carries no card number or billing address,
	/// so a processor must identify the original through the transaction, reference, token or
	/// authorization values.
	/// </summary>
	public class VoidRequest
	{
		//Payment GUID
		private Guid paymentGuID = Guid.Empty;
		public Guid PaymentGuID
		{
			get { return paymentGuID; }
			set { paymentGuID = value; }
		}

		//Related Payment GUID
		private Guid? relatedPaymentGuID = null;
		public Guid? RelatedPaymentGuID
		{
			get { return relatedPaymentGuID; }
			set { relatedPaymentGuID = value; }
		}

		//Transaction ID - ID of transaction at the payment gateway
		private string transactionID = "";
		public string TransactionID
		{
			get { return transactionID; }
			set { transactionID = value; }
		}

		//Reference ID - used by some gateways to identify later transactions that must reference the first transaction, instead of the transaction ID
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

		//Authorization Code -- returned by some gateways during authorization, which is required for future card capture or transaction voiding
		private string authorizationCode = "";
		public string AuthorizationCode
		{
			get { return authorizationCode; }
			set { authorizationCode = value; }
		}

		//Order ID - the merchant's order ID/invoice number for the transaction
		private string orderID = "";
		public string OrderID
		{
			get { return orderID; }
			set { orderID = value; }
		}

		//Order GUID - used by some gateways to match with the OrderID, so the value can be returned with it
		private Guid orderGuID = Guid.Empty;
		public Guid OrderGuID
		{
			get { return orderGuID; }
			set { orderGuID = value; }
		}

		//Order Description - the description associated with the order
		private string description = "";
		public string Description
		{
			get { return description; }
			set { description = value; }
		}

		//Customer ID - some gateways require the customer ID when doing a transaction -- this may also be called an Account ID by some gateways
		private string customerID = "";
		public string CustomerID
		{
			get { return customerID; }
			set { customerID = value; }
		}

		//Customer IP Address - some gateways require the IP address of the customer to do due-dilligence or allow for more fraud protection
		private string customerIPAddress = "";
		public string CustomerIPAddress
		{
			get { return customerIPAddress; }
			set { customerIPAddress = value; }
		}

		//Payment channel determines what security level should be used for transactions
		//SecurePTLS means that the transaction is sent over the internet, but encrypted/secure
		//MOTO means that the transaction is sent over the internet, but is not encrypted/secure
		//Internet means that the transaction is sent over the internet, and doesn't specify mail order / telephone order or recurring (so it's the default for when none of the others would be appropriate)
		private PaymentChannelType paymentChannel = PaymentChannelType.Internet;
		/// <summary>
		/// Internet is the default when the caller sets no channel.
		/// </summary>
		public PaymentChannelType PaymentChannel
		{
			get { return paymentChannel; }
			set { paymentChannel = value; }
		}

		//Amount
		private decimal amount;
		public decimal Amount
		{
			get { return amount; }
			set { amount = value; }
		}

		//Language Culture Code to denote the currency to payment / charge in - for now only en-US is supported
		private string currencyCultureCode = "";
		public string CurrencyCultureCode
		{
			get { return currencyCultureCode; }
			set { currencyCultureCode = value; }
		}

		//Language Culture Code to denote the UI to use for the payment gateway if is possible for the gateway - for now only en-US is used
		private string uiCultureCode = "";
		public string UICultureCode
		{
			get { return uiCultureCode; }
			set { uiCultureCode = value; }
		}

		//profile id to be used in stored credit card transactions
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
	}
}
