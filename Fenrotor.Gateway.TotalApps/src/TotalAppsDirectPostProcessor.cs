/*
 * Connects the processor's request and response types to a payment gateway that takes form-encoded
 * HTTP POSTs. Each operation builds a NameValueCollection that includes the stored credentials,
 * URL-encodes its values into one body, posts that body to the single gateway address with the
 * configured Timeout, and parses the reply body back into name/value pairs. A reply whose "result"
 * equals "000.000.000" becomes Success, and ids are copied from it. Any other reply becomes Error,
 * and a thrown exception becomes SystemError. CreatePayment returns a registration id as
 * PaymentNumber, which Authorize and Purchase can later send instead of card details.
 */
using System;
using System.Linq;
using System.Collections.Specialized;
using System.Web;
using System.Globalization;
using System.Security.Cryptography.X509Certificates;
using Fenrotor.Net;

namespace Fenrotor.Gateway.TotalApps
{
	/// <summary>
	/// Every public operation catches all exceptions and reports them through the response's
	/// ResponseCode and Message, so callers check ResponseCode rather than catching errors.
	/// </summary>
	public class TotalAppsDirectPostProcessor : Processor
	{
		/// <summary>
		/// Set only in the constructor. Every operation posts to this one address, and the endpoint
		/// is chosen by the "path" field in the body when one is sent.
		/// </summary>
		string gatewayUrl = "";
		/// <summary>
		/// The username and password are copied into every request body as authentication.userId
		/// and authentication.password.
		/// </summary>
		string username = "";
		string password = "";

		public TotalAppsDirectPostProcessor(string username, string password)
			: this(username, password, 30000)
		{ }

		/// <summary>
		/// ServicePointManager.SecurityProtocol is process-wide, so constructing any instance
		/// replaces the protocol set for all other HTTP connections in the application domain. The
		/// timeout is handed unchanged to NetUtil.HttpWebPost on every call.
		/// </summary>
		public TotalAppsDirectPostProcessor(string username, string password, int timeout)
		{
			gatewayUrl = "https://api.totalprocessing.com";
			this.username = username;
			this.password = password;
			Timeout = timeout;
			// The flags cover all eight operations this class overrides.
			SupportedMethods = SupportedMethodFlag.Authorize | SupportedMethodFlag.Purchase | SupportedMethodFlag.Capture |
				SupportedMethodFlag.Void | SupportedMethodFlag.Refund | SupportedMethodFlag.CreatePayment |
				SupportedMethodFlag.UpdatePayment | SupportedMethodFlag.DeletePayment;

			// Workaround for SSL 3.0
			System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls |
				System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;
		}

		public AvsResponseCodeType MapAvsResponse(string code)
		{
			switch (code)
			{
				case "A":
				case "Y":
				case "D":
				case "M":
					return AvsResponseCodeType.AddressMatchOnly;
				case "E":
				case "R":
				case "S":
				case "U":
				case "W":
				case "G":
				case "I":
				case "B":
					return AvsResponseCodeType.NotAvailable;
				case "N":
				case "C":
					return AvsResponseCodeType.Declined;
				case "Z":
				case "P":
					return AvsResponseCodeType.PostalCodeMatchOnly;
				default:
					return AvsResponseCodeType.NotAvailable;
			}
		}

		/// <summary>
		/// Only "M" and "N" give a definite result. Null or any other code gives NotAvailable.
		/// </summary>
		public CvvResponseCodeType MapCvvResponse(string code)
		{
			switch (code)
			{
				case "M":
					return CvvResponseCodeType.Match;
				case "N":
					return CvvResponseCodeType.NoMatch;
				default:
					return CvvResponseCodeType.NotAvailable;
			}
		}

		/// <summary>
		/// Sends a payment with paymentType "PA" and otherwise builds the same fields as Purchase.
		/// Only this method copies authCode into AuthorizationCode on success.
		/// </summary>
		public override AuthorizationResponse Authorize(AuthorizationRequest request)
		{
			var response = new AuthorizationResponse();
			try
			{
				var parameters = new NameValueCollection();
				parameters["path"] = "/v1/payments";
				parameters["paymentType"] = "PA";
				parameters["authentication.userId"] = username;
				parameters["authentication.password"] = password;
				// Amount is formatted with two decimals in the invariant culture, so a culture with
				// a comma decimal separator still sends "10.50".
				parameters["amount"] = request.Amount.ToString("F2", CultureInfo.InvariantCulture);
				// RegionInfo derives the currency from the culture name; for example, "en-GB"
				// yields "GBP". A neutral or unknown culture name throws ArgumentException, which
				// the catch turns into SystemError.
				parameters["currency"] = new RegionInfo(request.CurrencyCultureCode).ISOCurrencySymbol;
				parameters["merchantTransactionId"] = request.OrderID;
				// This line must stay after the currency assignment because it reads the value
				// back from the collection. Placed earlier, it would copy null.
				parameters["customParameters[SWIFT_UseParamsCurrency]"] = parameters["currency"];
				// When PaymentNumber is empty, raw card and billing details are sent. Otherwise,
				// only the stored registration id is sent, and the gateway is left to supply the
				// card.
				if (string.IsNullOrEmpty(request.PaymentNumber))
				{
					parameters["customer.givenName"] = request.BillingFirstName;
					parameters["customer.surname"] = request.BillingLastName;
					parameters["card.number"] = request.CreditCardNumber;
					// The expiry is built as two-digit month plus the last two digits of the year.
					// For month 3 and year 2027, that gives "03" + "27" = "0327". A null
					// ExpiryMonth or ExpiryYear throws InvalidOperationException, which is
					// reported as SystemError.
					parameters["card.expiry"] = request.ExpiryMonth.Value.ToString("00") + request.ExpiryYear.Value.ToString().Substring(2);
					parameters["card.cvv"] = request.Cvv;
					parameters["customer.billingAddress.country"] = request.BillingCountryCode;
					parameters["customer.billingAddress.street1"] = request.BillingStreet;
					parameters["customer.billingAddress.street2"] = request.BillingUnit;
					parameters["customer.billingAddress.city"] = request.BillingCity;
					// Drops the first three characters of the subdivision code, so "US-CA" sends
					// "CA". A non-empty code shorter than three characters throws and is reported
					// as SystemError.
					parameters["customer.billingAddress.state"] = String.IsNullOrEmpty(request.BillingSubdivisionCode) ? "" : request.BillingSubdivisionCode.Substring(3);
					parameters["customer.billingAddress.postcode"] = request.BillingPostalCode;
					parameters["customer.phone"] = request.BillingPhone;
					parameters["customer.email"] = request.BillingEmail;
				}
				else
				{
					parameters["registrationId"] = request.PaymentNumber;
				}
				// Authorize and Purchase both send this fixed value unchanged.
				parameters["customParameters[SHOPPER_ecomm_hook_v1]"] = "project=EHAM001";

				// Only the values are URL-encoded; keys such as the bracketed customParameters
				// names go out as written. NameValueCollection keeps insertion order, so fields
				// appear in the order they were assigned.
				string queryString = String.Join("&", parameters.AllKeys.Select(a => a + "=" + HttpUtility.UrlEncode(parameters[a])));
				// The reply body is parsed as a query string, so a body that is not name=value
				// pairs yields few or no keys rather than an exception.
				var responseParameters = HttpUtility.ParseQueryString(NetUtil.HttpWebPost(gatewayUrl, queryString, Timeout));
				// The comparison is exact and ordinal. A missing "result" key gives null and falls
				// to Error.
				if (responseParameters["result"] == "000.000.000")
				{
					response.ResponseCode = ResponseCodeType.Success;
					response.AuthorizationCode = responseParameters["authCode"];
					response.TransactionID = responseParameters["id"];
					// AVS and CVV codes go through the mapping methods, so absent response fields
					// become NotAvailable rather than failing.
					response.AvsResponseCode = MapAvsResponse(responseParameters["avsResponse"]);
					response.CvvResponseCode = MapCvvResponse(responseParameters["card.cvvResponse"]);
				}
				else
				{
					response.ResponseCode = ResponseCodeType.Error;
				}
				// Message and DetailedResponse are set on both the success and error branches.
				// DetailedResponse re-serializes the parsed reply into a URL-encoded string.
				response.Message = responseParameters["result.description"];
				response.DetailedResponse = responseParameters.ToString();
			}
			catch (Exception ex)
			{
				// Any failure sets SystemError with only the exception message, including a
				// network failure, a bad culture name, a null expiry value or a short subdivision
				// code. TransactionID and the other fields keep their defaults.
				response.ResponseCode = ResponseCodeType.SystemError;
				response.Message = ex.Message;
			}
			return response;
		}

		/// <summary>
		/// This method matches Authorize except for paymentType "DB" and the absence of an
		/// AuthorizationCode.
		/// </summary>
		public override PurchaseResponse Purchase(PurchaseRequest request)
		{
			var response = new PurchaseResponse();
			try
			{
				var parameters = new NameValueCollection();
				parameters["path"] = "/v1/payments";
				parameters["paymentType"] = "DB";
				parameters["authentication.userId"] = username;
				parameters["authentication.password"] = password;
				// Formatted the same way as in Authorize.
				parameters["amount"] = request.Amount.ToString("F2", CultureInfo.InvariantCulture);
				parameters["currency"] = new RegionInfo(request.CurrencyCultureCode).ISOCurrencySymbol;
				parameters["merchantTransactionId"] = request.OrderID;
				parameters["customParameters[SWIFT_UseParamsCurrency]"] = parameters["currency"];
				if (string.IsNullOrEmpty(request.PaymentNumber))
				{
					parameters["customer.givenName"] = request.BillingFirstName;
					parameters["customer.surname"] = request.BillingLastName;
					parameters["card.number"] = request.CreditCardNumber;
					parameters["card.expiry"] = request.ExpiryMonth.Value.ToString("00") + request.ExpiryYear.Value.ToString().Substring(2);
					parameters["card.cvv"] = request.Cvv;
					parameters["customer.billingAddress.country"] = request.BillingCountryCode;
					parameters["customer.billingAddress.street1"] = request.BillingStreet;
					parameters["customer.billingAddress.street2"] = request.BillingUnit;
					parameters["customer.billingAddress.city"] = request.BillingCity;
					parameters["customer.billingAddress.state"] = string.IsNullOrEmpty(request.BillingSubdivisionCode) ? "" : request.BillingSubdivisionCode.Substring(3);
					parameters["customer.billingAddress.postcode"] = request.BillingPostalCode;
					parameters["customer.phone"] = request.BillingPhone;
					parameters["customer.email"] = request.BillingEmail;
				}
				else
				{
					parameters["registrationId"] = request.PaymentNumber;
				}
				parameters["customParameters[SHOPPER_ecomm_hook_v1]"] = "project=EHAM001";

				string queryString = String.Join("&", parameters.AllKeys.Select(a => a + "=" + HttpUtility.UrlEncode(parameters[a])));
				var responseParameters = HttpUtility.ParseQueryString(NetUtil.HttpWebPost(gatewayUrl, queryString, Timeout));
				if (responseParameters["result"] == "000.000.000")
				{
					response.ResponseCode = ResponseCodeType.Success;
					response.TransactionID = responseParameters["id"];
					response.AvsResponseCode = MapAvsResponse(responseParameters["avsResponse"]);
					response.CvvResponseCode = MapCvvResponse(responseParameters["card.cvvResponse"]);
				}
				else
				{
					response.ResponseCode = ResponseCodeType.Error;
				}
				response.Message = responseParameters["result.description"];
				response.DetailedResponse = responseParameters.ToString();
			}
			catch (Exception ex)
			{
				response.ResponseCode = ResponseCodeType.SystemError;
				response.Message = ex.Message;
			}
			return response;
		}

		/// <summary>
		/// Works on an earlier transaction, identified by request.TransactionID, and sends no
		/// "path" field. The same is true of Void and Refund.
		/// </summary>
		public override CaptureResponse Capture(CaptureRequest request)
		{
			var response = new CaptureResponse();
			try
			{
				var parameters = new NameValueCollection();
				// Capture, Void and Refund build their bodies the same way and differ only in this
				// paymentType value.
				parameters["paymentType"] = "CP";
				parameters["authentication.userId"] = username;
				parameters["authentication.password"] = password;
				parameters["amount"] = request.Amount.ToString("F2", CultureInfo.InvariantCulture);

				// This is the id of the earlier transaction being acted on. The new id from the
				// reply replaces it in the response on success.
				parameters["id"] = request.TransactionID;

				string queryString = String.Join("&", parameters.AllKeys.Select(a => a + "=" + HttpUtility.UrlEncode(parameters[a])));
				var responseParameters = HttpUtility.ParseQueryString(NetUtil.HttpWebPost(gatewayUrl, queryString, Timeout));
				if (responseParameters["result"] == "000.000.000")
				{
					response.ResponseCode = ResponseCodeType.Success;
					// On Error the response's TransactionID is not set, even though the request
					// carried one.
					response.TransactionID = responseParameters["id"];
				}
				else
				{
					response.ResponseCode = ResponseCodeType.Error;
				}
				response.Message = responseParameters["result.description"];
				response.DetailedResponse = responseParameters.ToString();
			}
			catch (Exception ex)
			{
				response.ResponseCode = ResponseCodeType.SystemError;
				response.Message = ex.Message;
			}
			return response;
		}

		/// <summary>
		/// Sends paymentType "RV" against request.TransactionID, including the request's amount.
		/// </summary>
		public override VoidResponse Void(VoidRequest request)
		{
			var response = new VoidResponse();
			try
			{
				var parameters = new NameValueCollection();
				parameters["paymentType"] = "RV";
				parameters["authentication.userId"] = username;
				parameters["authentication.password"] = password;
				// The amount uses the same two-decimal invariant formatting as Authorize, so 12.5
				// is sent as "12.50".
				parameters["amount"] = request.Amount.ToString("F2", CultureInfo.InvariantCulture);
				parameters["id"] = request.TransactionID;
				
				string queryString = String.Join("&", parameters.AllKeys.Select(a => a + "=" + HttpUtility.UrlEncode(parameters[a])));
				var responseParameters = HttpUtility.ParseQueryString(NetUtil.HttpWebPost(gatewayUrl, queryString, Timeout));
				if (responseParameters["result"] == "000.000.000")
				{
					response.ResponseCode = ResponseCodeType.Success;
					response.TransactionID = responseParameters["id"];
				}
				else
				{
					response.ResponseCode = ResponseCodeType.Error;
				}
				response.Message = responseParameters["result.description"];
				response.DetailedResponse = responseParameters.ToString();
			}
			catch (Exception ex)
			{
				response.ResponseCode = ResponseCodeType.SystemError;
				response.Message = ex.Message;
			}
			return response;
		}

		/// <summary>
		/// Sends paymentType "RF" for request.Amount against request.TransactionID. On success, the
		/// reply's id becomes the response TransactionID.
		/// </summary>
		public override RefundResponse Refund(RefundRequest request)
		{
			var response = new RefundResponse();
			try
			{
				var parameters = new NameValueCollection();
				parameters["paymentType"] = "RF";
				parameters["authentication.userId"] = username;
				parameters["authentication.password"] = password;
				parameters["amount"] = request.Amount.ToString("F2", CultureInfo.InvariantCulture);
				parameters["id"] = request.TransactionID;

				string queryString = String.Join("&", parameters.AllKeys.Select(a => a + "=" + HttpUtility.UrlEncode(parameters[a])));
				var responseParameters = HttpUtility.ParseQueryString(NetUtil.HttpWebPost(gatewayUrl, queryString, Timeout));
				if (responseParameters["result"] == "000.000.000")
				{
					response.ResponseCode = ResponseCodeType.Success;
					response.TransactionID = responseParameters["id"];
				}
				else
				{
					response.ResponseCode = ResponseCodeType.Error;
				}
				response.Message = responseParameters["result.description"];
				response.DetailedResponse = responseParameters.ToString();
			}
			catch (Exception ex)
			{
				response.ResponseCode = ResponseCodeType.SystemError;
				response.Message = ex.Message;
			}
			return response;
		}

		/// <summary>
		/// Registers card and billing details at "/v1/registrations" without taking a payment. The
		/// returned id becomes the PaymentNumber used by Authorize, Purchase, UpdatePayment and
		/// DeletePayment.
		/// </summary>
		public override CreatePaymentResponse CreatePayment(CreatePaymentRequest request)
		{
			var response = new CreatePaymentResponse();
			try
			{
				var parameters = new NameValueCollection();
				parameters["path"] = "/v1/registrations";
				parameters["authentication.userId"] = username;
				parameters["authentication.password"] = password;
				parameters["card.number"] = request.CreditCardNumber;
				parameters["card.expiry"] = request.ExpiryMonth.Value.ToString("00") + request.ExpiryYear.Value.ToString().Substring(2);
				parameters["card.cvv"] = request.Cvv;
				parameters["customer.billingAddress.country"] = request.BillingCountryCode;
				parameters["customer.billingAddress.street1"] = request.BillingStreet;
				parameters["customer.billingAddress.street2"] = request.BillingUnit;
				parameters["customer.billingAddress.city"] = request.BillingCity;
				// The state field uses the same three-character trim as Authorize.
				parameters["customer.billingAddress.state"] = String.IsNullOrEmpty(request.BillingSubdivisionCode) ? "" : request.BillingSubdivisionCode.Substring(3);
				parameters["customer.billingAddress.postcode"] = request.BillingPostalCode;
				parameters["customer.phone"] = request.BillingPhone;
				parameters["customer.email"] = request.BillingEmail;

				string queryString = String.Join("&", parameters.AllKeys.Select(a => a + "=" + HttpUtility.UrlEncode(parameters[a])));
				var responseParameters = HttpUtility.ParseQueryString(NetUtil.HttpWebPost(gatewayUrl, queryString, Timeout));
				if (responseParameters["result"] == "000.000.000")
				{
					response.ResponseCode = ResponseCodeType.Success;
					// The registration id comes from the reply's "id" field. On Error,
					// PaymentNumber is left unset.
					response.PaymentNumber = responseParameters["id"];
					// The hint takes the last four characters of the request's card number, not
					// anything from the reply. A number shorter than four characters throws here
					// after a successful reply, and the call then reports SystemError.
					response.PaymentHint = "Card number ending " + request.CreditCardNumber.Substring(request.CreditCardNumber.Length - 4);
				}
				else
				{
					response.ResponseCode = ResponseCodeType.Error;
				}
				response.Message = responseParameters["result.description"];
				response.DetailedResponse = responseParameters.ToString();
			}
			catch (Exception ex)
			{
				response.ResponseCode = ResponseCodeType.SystemError;
				response.Message = ex.Message;
			}
			return response;
		}

		/// <summary>
		/// Sends the full card and billing field set again with "id" set to the existing
		/// registration. Every field is rewritten from the request, so blank request fields are
		/// sent as empty or null values rather than being left out.
		/// </summary>
		public override UpdatePaymentResponse UpdatePayment(UpdatePaymentRequest request)
		{
			var response = new UpdatePaymentResponse();
			try
			{
				var parameters = new NameValueCollection();
				parameters["path"] = "/v1/registrations";
				// The registration being updated is named by id, using the same path as
				// CreatePayment. Including this field is what separates the body from a create
				// request.
				parameters["id"] = request.PaymentNumber;
				parameters["authentication.userId"] = username;
				parameters["authentication.password"] = password;
				parameters["card.number"] = request.CreditCardNumber;
				parameters["card.expiry"] = request.ExpiryMonth.Value.ToString("00") + request.ExpiryYear.Value.ToString().Substring(2);
				parameters["card.cvv"] = request.Cvv;
				parameters["customer.billingAddress.country"] = request.BillingCountryCode;
				parameters["customer.billingAddress.street1"] = request.BillingStreet;
				parameters["customer.billingAddress.street2"] = request.BillingUnit;
				parameters["customer.billingAddress.city"] = request.BillingCity;
				parameters["customer.billingAddress.state"] = String.IsNullOrEmpty(request.BillingSubdivisionCode) ? "" : request.BillingSubdivisionCode.Substring(3);
				parameters["customer.billingAddress.postcode"] = request.BillingPostalCode;
				parameters["customer.phone"] = request.BillingPhone;
				parameters["customer.email"] = request.BillingEmail;

				string queryString = String.Join("&", parameters.AllKeys.Select(a => a + "=" + HttpUtility.UrlEncode(parameters[a])));
				var responseParameters = HttpUtility.ParseQueryString(NetUtil.HttpWebPost(gatewayUrl, queryString, Timeout));
				if (responseParameters["result"] == "000.000.000")
				{
					response.ResponseCode = ResponseCodeType.Success;
					// PaymentNumber is taken from the reply, so the caller should store this value
					// rather than assume the old one still applies.
					response.PaymentNumber = responseParameters["id"];
					response.PaymentHint = "Card number ending " + request.CreditCardNumber.Substring(request.CreditCardNumber.Length - 4);
				}
				else
				{
					response.ResponseCode = ResponseCodeType.Error;
				}
				response.Message = responseParameters["result.description"];
				response.DetailedResponse = responseParameters.ToString();
			}
			catch (Exception ex)
			{
				response.ResponseCode = ResponseCodeType.SystemError;
				response.Message = ex.Message;
			}
			return response;
		}

		/// <summary>
		/// The request carries only the path, the registration id and the credentials. Its body has
		/// the same path and id as UpdatePayment but no card or billing fields.
		/// </summary>
		public override DeletePaymentResponse DeletePayment(DeletePaymentRequest request)
		{
			var response = new DeletePaymentResponse();
			try
			{
				var parameters = new NameValueCollection();
				parameters["path"] = "/v1/registrations";
				parameters["id"] = request.PaymentNumber;
				parameters["authentication.userId"] = username;
				parameters["authentication.password"] = password;

				string queryString = String.Join("&", parameters.AllKeys.Select(a => a + "=" + HttpUtility.UrlEncode(parameters[a])));
				var responseParameters = HttpUtility.ParseQueryString(NetUtil.HttpWebPost(gatewayUrl, queryString, Timeout));
				if (responseParameters["result"] == "000.000.000")
				{
					// Only the result code is read on success. No ids are copied, because the
					// response has no payment fields to fill.
					response.ResponseCode = ResponseCodeType.Success;
				}
				else
				{
					response.ResponseCode = ResponseCodeType.Error;
				}
				response.Message = responseParameters["result.description"];
				response.DetailedResponse = responseParameters.ToString();
			}
			catch (Exception ex)
			{
				response.ResponseCode = ResponseCodeType.SystemError;
				response.Message = ex.Message;
			}
			return response;
		}
	}
}
