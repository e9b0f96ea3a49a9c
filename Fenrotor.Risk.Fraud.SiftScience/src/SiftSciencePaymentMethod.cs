/*
 * Describes one payment in the create-order event. The provider makes one per payment and sets
 * PaymentType from the generic payment method and PaymentGateway from the generic gateway. When
 * the card number is longer than six characters it also sets CardBin and CardLast4. AVS, CVV,
 * verification status and routing number always stay null, and any method or gateway the
 * provider's switches do not list leaves the matching string null.
 */
namespace Fenrotor.Risk.Fraud.SiftScience
{
	using System;
	using System.Runtime.Serialization;

	using Fenrotor.Risk.Fraud;
	using Fenrotor.Net;

	/// <summary>
	/// http://siftscience.com/docs/rest-api#payment_method_object
	/// </summary>
	[Serializable]
	[DataContract]
	public class SiftSciencePaymentMethod
	{
		/// <summary>
		/// Type of payment method. Allowed values: "AMERICAN_EXPRESS"; "APPLE_PAY"; "BITCOIN"; "DISCOVER"; "GOOGLE_WALLET"; "MASTERCARD"; "PAYPAL"; "POINTS"; "VISA"; "OTHER" 
		/// </summary>
		[DataMember(Name = "$payment_type")]
		public string PaymentType { get; set; } 

		/// <summary>
		/// Payment gateway (Max length: 128 characters). 
		/// </summary>
		[DataMember(Name = "$payment_gateway")]
		public string PaymentGateway { get; set; } 

		/// <summary>
		/// First 6 digits of a credit card number (applies to values of types "AMERICAN_EXPRESS"; "DISCOVER"; "MASTERCARD"; and "VISA"). 
		/// </summary>
		[DataMember(Name = "$card_bin")]
		public string CardBin { get; set; }
		
		/// <summary>
		/// Last 4 digits of a credit card number (applies to values of types "AMERICAN_EXPRESS"; "DISCOVER"; "MASTERCARD"; and "VISA"). 
		/// </summary>
		[DataMember(Name = "$card_last4")]
		public string CardLast4 { get; set; } 

		/// <summary>
		/// AVS result code returned by payment gateway. 
		/// </summary>
		[DataMember(Name = "$avs_result_code")]
		public string AvsResultCode { get; set; } 

		/// <summary>
		/// CVV result code returned by payment processor. Allowed values: "D_MATCH"; "D_NOT_PROCESSED"; "I_MATCH"; "I_NO_MATCH"; "I_NOT_PROCESSED"; "I_SERVICE_NOT_SUPPORTED"; "M_MATCH"; "M_NO_MATCH"; "M_NOT_FOUND"; "M_SERVICE_NOT_SUPPORTED"; "N_MATCH"; "N_NO_MATCH"; "N_NOT_FOUND"; "N_SERVICE_NOT_SUPPORTED"; "P_MATCH"; "P_NO_MATCH"; "P_NOT_FOUND"; "P_NOT_PROCESSED"; "P_SERVICE_NOT_SUPPORTED"; "S_SERVICE_NOT_PROCESSED"; "U_UNSUPPORTED_ISSUER"; "X_MATCH"; "X_UNSUPPORTED_CARDTYPE" 
		/// </summary>
		[DataMember(Name = "$cvv_result_code")]
		public string CvvResultCode { get; set; } 

		/// <summary>
		/// verification status (Max length: 128 characters). 
		/// </summary>
		[DataMember(Name = "$verification_status")]
		public string VerificationStatus { get; set; } 

		/// <summary>
		/// payment card routing number (Max length: 128 characters). 
		/// </summary>
		[DataMember(Name = "$routing_number")]
		public string RoutingNumber { get; set; } 

		/// <summary>
		/// Only the first six and last four characters of a card number are ever copied here, never
		/// the full number. A number of six characters or fewer leaves both card fields null.
		/// </summary>
		public SiftSciencePaymentMethod()
		{
		}
	}
}
