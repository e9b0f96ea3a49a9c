using System;


namespace Fenrotor.Gateway
{
	/// <summary>
	/// Input for refunding an earlier payment; string fields default to empty rather than null, so
	/// processors can read or concatenate them without null checks.
	/// </summary>
	public class RefundRequest
	{
		//Payment GUID
		private Guid paymentGuID = Guid.Empty;
		public Guid PaymentGuID
		{
			get { return paymentGuID; }
			set { paymentGuID = value; }
		}

		//Related Payment GUID - ID of payment to refund
		private Guid? relatedPaymentGuID = null;
		public Guid? RelatedPaymentGuID
		{
			get { return relatedPaymentGuID; }
			set { relatedPaymentGuID = value; }
		}
		//Refund Amount
		private decimal amount;
		public decimal Amount
		{
			get { return amount; }
			set { amount = value; }
		}

		//The type of credit card being processed
		public CreditCardType CreditCardType
		{
			// Worked out from the card number on every read rather than stored, so it always
			// follows the current CreditCardNumber; with the default empty number the result
			// depends on the processor's lookup.
			get { return Processor.GetCreditCardTypeByCardNumber(creditCardNumber); }
		}

		//Credit card number to process
		private string creditCardNumber = "";
		public string CreditCardNumber
		{
			get { return creditCardNumber; }
			set { creditCardNumber = value; }
		}

		//Credit card expiry month
		private int? expiryMonth = null;
		public int? ExpiryMonth
		{
			get { return expiryMonth; }
			set { expiryMonth = value; }
		}

		//Credit card expiry yeare
		private int? expiryYear = null;
		public int? ExpiryYear
		{
			get { return expiryYear; }
			set { expiryYear = value; }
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

		//Order Description - the description associated with the order -- used for passing to the gateway in some cases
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

		//Credit Card Hint -- Gateway specific hint on how to process a credit card payment (Ingenico Epayments uses this)
		private string creditCardHint = "";
		public string CreditCardHint
		{
			get { return creditCardHint; }
			set { creditCardHint = value; }
		}

		//Payment Hint -- Gateway specific hint on how to process a payment.  (Ingenico Epayments uses this)
		private string paymentHint = "";
		public string PaymentHint
		{
			get { return paymentHint; }
			set { paymentHint = value; }
		}

		//Payment channel determines what security level should be used for transactions
		//SecurePTLS means that the transaction is sent over the internet, but encrypted/secure
		//MOTO means that the transaction is sent over the internet, but is not encrypted/secure
		//Internet means that the transaction is sent over the internet, and doesn't specify mail order / telephone order or recurring (so it's the default for when none of the others would be appropriate)
		private PaymentChannelType paymentChannel = PaymentChannelType.Internet;
		/// <summary>
		/// Defaults to Internet when the caller does not choose a channel.
		/// </summary>
		public PaymentChannelType PaymentChannel
		{
			get { return paymentChannel; }
			set { paymentChannel = value; }
		}

		//Language Culture Code to denote the currency to payment / charge in - for now only en-US is supported.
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

		//Street address where the credit card statement is delivered
		private string billingStreet = "";
		public string BillingStreet
		{
			get { return billingStreet; }
			set { billingStreet = value; }
		}

		//Unit where the credit card statement is delivered
		private string billingUnit = "";
		public string BillingUnit
		{
			get { return billingUnit; }
			set { billingUnit = value; }
		}

		//District where the credit card statement is delivered
		private string billingDistrict = "";
		public string BillingDistrict
		{
			get { return billingDistrict; }
			set { billingDistrict = value; }
		}

		//Street address and unit where the credit card statement is delivered, as a single line
		public string BillingStreetSingleLine
		{
			// A null street is treated as empty by string concatenation, so this getter does not
			// throw when only the unit is set.
			get { return billingStreet + (string.IsNullOrEmpty(billingUnit) ? "" : ", " + billingUnit); }
		}

		//City where the credit card statement is delivered
		private string billingCity = "";
		public string BillingCity
		{
			get { return billingCity; }
			set { billingCity = value; }
		}

		//Province/State/Sub-division where the credit card statement is delivered
		private string billingSubdivisionCode = "";
		public string BillingSubdivisionCode
		{
			get { return billingSubdivisionCode; }
			set { billingSubdivisionCode = value; }
		}

		//Postal/Zip code where the credit card statement is delivered
		private string billingPostalCode = "";
		public string BillingPostalCode
		{
			get { return billingPostalCode; }
			set { billingPostalCode = value; }
		}

		//Country code where the credit card statement is delivered
		private string billingCountryCode = "";
		public string BillingCountryCode
		{
			get { return billingCountryCode; }
			set { billingCountryCode = value; }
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
