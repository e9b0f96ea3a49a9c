/*
 * Adapts the platform's fraud Provider operations to the Sift Science REST API at version v203,
 * with one override per supported operation. Each remote method builds a request from the platform
 * request, serializes it to JSON, sends it through NetUtil with the instance Timeout, and
 * deserializes the JSON reply. The outcome is folded into a platform response. A normal reply
 * gives Success with the reply's error message and raw body, a WebException gives NetworkError
 * with the parsed error body, and any other exception gives ApplicationError. TrackPage makes no
 * call and only renders a browser script from the snippet key. The keys and the gateway URL are
 * fixed at construction and shared by all calls.
 */
namespace Fenrotor.Risk.Fraud.SiftScience
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Text;
	using System.Net;
	using System.Web;
	using System.Xml.Linq;
	using System.Threading;

	using Fenrotor.Globalization;
	using Fenrotor.Risk.Fraud;
	using Fenrotor.Net;
	using Fenrotor.Runtime.Serialization;

	/// <summary>
	/// Please find https://siftscience.com/demo/integrations/net and http://siftscience.com/docs/v203/getting-started for more information
	/// </summary>
	public class SiftScienceProvider : Provider
	{
		#region Private Fields

		/// <summary>
		/// Base of every request URL; this initializer is replaced by the constructor with the
		/// versioned API root.
		/// </summary>
		private string gatewayUrl = "";

		/// <summary>
		/// REST key sent as the api_key query parameter and inside JSON bodies; empty when the
		/// parameterless constructor is used.
		/// </summary>
		private string apiKey = "";

		/// <summary>
		/// Account key for the browser snippet; when it is empty, TrackPage emits no script.
		/// </summary>
		private string javascriptSnippetKey = "";

		#endregion

		#region Public Constructors

		/// <summary>
		/// Creates a new Sift Science Provider instance.
		/// </summary>
		public SiftScienceProvider()
			: this("", "")
		{
			
		}

		/// <summary>
		/// Creates a new Sift Science Provider instance.
		/// </summary>
		public SiftScienceProvider(string apiKey, string javascriptSnippetKey)
			: this(apiKey, javascriptSnippetKey, 30000)
		{
			
		}

		/// <summary>
		/// Creates a new Sift Science Provider instance.
		/// </summary>
		public SiftScienceProvider(string apiKey, string javascriptSnippetKey, int timeout)
		{
			// Advertises exactly the four operations this class overrides.
			SupportedMethods = SupportedMethodFlag.TrackPage | SupportedMethodFlag.LabelFraud | SupportedMethodFlag.RegisterOrderCompletedEvent | SupportedMethodFlag.GetFraudScore;

			this.gatewayUrl = "https://api.siftscience.com/v203";

			this.apiKey = apiKey;

			this.javascriptSnippetKey = javascriptSnippetKey;

			// The two-argument constructor passes 30000 here, and every HTTP call below hands this
			// value to NetUtil.
			this.Timeout = timeout;
			// Assigns the process-wide ServicePointManager setting, so creating any instance
			// changes the allowed TLS versions for all HTTP traffic in the AppDomain, not only for
			// these calls.
			System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// https://siftscience.com/demo/integrations/net
		/// 
		/// The basic version of the javascript snippet is embedded across all your pages. 
		/// The INDEX_CODE allows you to track users on to your web site. 
		/// This includes recording when newly created user accounts are logging in and which users are just browsing your website as guests.
		/// 
		/// Tracking payment pages is optional. 
		/// This additional javascript snippet can be embedded on any payment page to track users as they get to the point of purchase. 
		/// Signals tracked on this page include browser type, operating system, and locations. 
		/// This is particularly helpful if you allow users to checkout as guests.
		/// </summary>
		public override FraudPageResponse TrackPage(FraudPageRequest request)
		{
			FraudPageResponse response = new FraudPageResponse();
			// Success is reported whether or not a script is produced, and no remote call is made.
			response.ResponseCode = ResponseCodeType.Success;
			if (!string.IsNullOrEmpty(this.javascriptSnippetKey))
			{
				// Both values are JavaScript-string-encoded because they are placed inside
				// single-quoted literals of the inline script; the two pushes onto the _sift queue
				// sit between the two external script tags.
				response.ClientScriptBlock = "<script src=\"https://cdn.siftscience.com/s.js\"></script><script>  var _sift = _sift || [];  _sift.push(['_setAccount', '"+ HttpUtility.JavaScriptStringEncode(this.javascriptSnippetKey) + "']);  _sift.push(['_setUserId', '" + HttpUtility.JavaScriptStringEncode(request.CustomerID) + "']);  </script><script src=\"https://cdn.siftscience.com/p.js\"></script>";
			}
			return response;
		}

		/// <summary>
		/// http://siftscience.com/docs/rest-api#ban-user
		/// </summary>
		public override FraudLabelResponse LabelFraud(FraudLabelRequest request)
		{
			FraudLabelResponse response = new FraudLabelResponse();

			try
			{
				// The customer id and key are URL-encoded because they are spliced into the path
				// and the query; an id containing a slash, for example, stays one path segment.
				string address = gatewayUrl + string.Format("/users/{0}/labels", HttpUtility.UrlEncode(request.CustomerID)) + "?api_key=" + HttpUtility.UrlEncode(this.apiKey);

				SiftScienceLabelRequest labelRequest = new SiftScienceLabelRequest();
				labelRequest.APIKey = this.apiKey;
				labelRequest.Description = request.Description;
				labelRequest.IsBad = request.IsFraud;
				// Reasons starts empty and gains one code per set flag, in this fixed order. A
				// request with no matching flags sends an empty list, and one with GeoBlocking and
				// Email sends ["geo_block","spam"].
				labelRequest.Reasons = new List<string>();

				if (request.Reason.HasFlag(FraudReasonType.GeoBlocking))
				{
					labelRequest.Reasons.Add("geo_block");
				}
	
				if (request.Reason.HasFlag(FraudReasonType.PaymentGateways))
				{
					labelRequest.Reasons.Add("abusive_user");
				}

				if (request.Reason.HasFlag(FraudReasonType.IPs))
				{
					labelRequest.Reasons.Add("mult_users_per_computer");	
				}
 
				
				if (request.Reason.HasFlag(FraudReasonType.Email))
				{
					labelRequest.Reasons.Add("spam");
				}
				
				if (request.Reason.HasFlag(FraudReasonType.PaymentBinNumber))
				{
					labelRequest.Reasons.Add("carding");
				}

				if (request.Reason.HasFlag(FraudReasonType.CreditCard))
				{
					labelRequest.Reasons.Add("chargeback");
				}
				
				// Value is not assigned in this method, so it serializes as 0.
				string result = NetUtil.HttpWebPost(address, DataContractSerializerUtil.JsonSerialize(labelRequest), this.Timeout);
				SiftScienceResponse rsp = DataContractSerializerUtil.JsonDeserialize<SiftScienceResponse>(result);

				// Success is set whenever the POST returns and its body parses; an error message
				// in the body is passed through in Message and does not change the code.
				response.ResponseCode = ResponseCodeType.Success;
				response.Message = rsp.ErrorMessage;
				// Wrapping the raw JSON as element text escapes it, so DetailedResponse is
				// well-formed XML whatever the body contains.
				response.DetailedResponse = new XElement("LabelFraudResponse", result).ToString();
			}
			catch (WebException wex)
			{
				// Set first so the code stays NetworkError even if reading the error body below
				// fails.
				response.ResponseCode = ResponseCodeType.NetworkError;
				try
				{

					string responseText = null;
					// When the exception carries no response, as on a timeout or a name-resolution
					// failure, this cast and stream access throw, and the inner catch records that
					// exception's message instead.
					using (StreamReader reader = new StreamReader(((HttpWebResponse)wex.Response).GetResponseStream(), Encoding.UTF8))
					{
						responseText = reader.ReadToEnd();
					}

					SiftScienceErrorResponse rsp = DataContractSerializerUtil.JsonDeserialize<SiftScienceErrorResponse>(responseText);

					response.DetailedResponse = new XElement("LabelFraudResponse", responseText).ToString();
					response.Message = rsp.ErrorMessage; 
				}
				catch (Exception error)
				{
					response.Message = error.Message;
				}
			}
			catch (Exception ex)
			{
				// Any other failure, such as serialization, URL-building or parsing errors, maps
				// to ApplicationError with the exception's message.
				response.ResponseCode = ResponseCodeType.ApplicationError;
				response.Message = ex.Message;
			}
			return response;
		}

		/// <summary>
		/// http://siftscience.com/docs/v203/event-types/create-order
		/// </summary>
		public override FraudOrderCompletedEventResponse RegisterOrderCompletedEvent(FraudOrderCompletedEventRequest request)
		{
			FraudOrderCompletedEventResponse response = new FraudOrderCompletedEventResponse();

			try
			{
				// Events go to a single endpoint with no query string; the key travels only in the
				// JSON body, unlike in the label and score calls.
				string address = gatewayUrl + "/events";

				SiftScienceCreateOrderEventRequest orderRequest = new SiftScienceCreateOrderEventRequest();
				// Converts to micros: 12.34 becomes 12.34 × 1,000,000 = 12,340,000 after rounding.
				orderRequest.Amount = (long)Math.Round(request.Amount * 100 * 10000);
				orderRequest.APIKey = this.apiKey;

				orderRequest.BillingAddress = new SiftScienceAddress();
				orderRequest.BillingAddress.Address1 = request.BillingStreet;
				orderRequest.BillingAddress.Address2 = request.BillingUnit;
				orderRequest.BillingAddress.City = request.BillingCity;
				orderRequest.BillingAddress.Country = request.BillingCountryCode;
				orderRequest.BillingAddress.Name = request.BillingFirstName + " " + request.BillingLastName;
				orderRequest.BillingAddress.Phone = request.BillingPhone;
				// Region holds the subdivision's name, looked up from its ISO code, or an empty
				// string when no code is given.
				orderRequest.BillingAddress.Region = string.IsNullOrEmpty(request.BillingSubdivisionCode) ? "" : Subdivision.GetSubdivisionByIsoCode(request.BillingSubdivisionCode).Name;
				
				// RegionInfo takes a culture name such as "en-US" and yields its ISO currency,
				// "USD"; an unknown name throws and ends as ApplicationError.
				orderRequest.CurrencyCode = new System.Globalization.RegionInfo(request.CurrencyCultureCode).ISOCurrencySymbol;
				
				orderRequest.IP = request.CustomerIPAddress;
				orderRequest.Items = new List<SiftScienceItem>();

				foreach (var detail in request.OrderDetails)
				{
					SiftScienceItem item = new SiftScienceItem();
					// Unit price in micros: a line Amount of 30 with a Quantity of 3 gives 10 ×
					// 1,000,000 = 10,000,000.
					item.Price = (long)Math.Round(detail.Amount / detail.Quantity * 100 * 10000);
					item.ProductTitle = detail.Product;
					item.Quantity = detail.Quantity;
					item.SKU = detail.SKU;
					orderRequest.Items.Add(item);
				}
				
				orderRequest.OrderID = request.OrderID;
				orderRequest.PaymentMethods = new List<SiftSciencePaymentMethod>();

				foreach (var payment in request.Payments)
				{
					SiftSciencePaymentMethod paymentMethod = new SiftSciencePaymentMethod();

					// Requiring more than six characters ensures that a six-character BIN can be
					// taken; for example, "4111111111111111" yields bin "411111" and last4 "1111".
					if (!string.IsNullOrEmpty(payment.CreditCardNumber) && payment.CreditCardNumber.Length > 6)
					{
						paymentMethod.CardBin = payment.CreditCardNumber.Substring(0, 6);
						paymentMethod.CardLast4 = payment.CreditCardNumber.Substring(payment.CreditCardNumber.Length - 4);
					}

					// Gateways not listed leave PaymentGateway unassigned, and the payment type
					// switch below does the same for unlisted methods.
					switch (payment.PaymentGateway)
					{
						case PaymentGatewayType.AmericanExpress:
							paymentMethod.PaymentGateway = "american_express";
							break;
						case PaymentGatewayType.Discover:
							paymentMethod.PaymentGateway = "discover";
							break;
						case PaymentGatewayType.MasterCard:
							paymentMethod.PaymentGateway = "mastercard";
							break;
						case PaymentGatewayType.Visa:
							paymentMethod.PaymentGateway = "visa";
							break;
					}

					switch (payment.PaymentMethod)
					{
						case PaymentMethodType.AmericanExpress:
							paymentMethod.PaymentType = "AMERICAN_EXPRESS";
							break;
						case PaymentMethodType.ApplePay:
							paymentMethod.PaymentType = "APPLE_PAY";
							break;
						case PaymentMethodType.BitCoin:
							paymentMethod.PaymentType = "BITCOIN";
							break;
						case PaymentMethodType.Discover:
							paymentMethod.PaymentType = "DISCOVER";
							break;
						case PaymentMethodType.GoogleWallet:
							paymentMethod.PaymentType = "GOOGLE_WALLET";
							break;
						case PaymentMethodType.MasterCard:
							paymentMethod.PaymentType = "MASTERCARD";
							break;
						case PaymentMethodType.PayPal:
							paymentMethod.PaymentType = "PAYPAL";
							break;
						case PaymentMethodType.Points:
							paymentMethod.PaymentType = "POINTS";
							break;
						case PaymentMethodType.Visa:
							paymentMethod.PaymentType = "VISA";
							break;
					}

					orderRequest.PaymentMethods.Add(paymentMethod);
				}

				// The session id is sent only when an HTTP context with session state is attached.
				if (request.SourceHttpContext != null && request.SourceHttpContext.Session != null)
				{
					orderRequest.SessionID = request.SourceHttpContext.Session.SessionID;
				}

				orderRequest.ShippingAddress = new SiftScienceAddress();
				orderRequest.ShippingAddress.Address1 = request.ShippingStreet;
				orderRequest.ShippingAddress.Address2 = request.ShippingUnit;
				orderRequest.ShippingAddress.City = request.ShippingCity;
				orderRequest.ShippingAddress.Country = request.ShippingCountryCode;
				// The parts are joined with a space even when either is empty, so missing names
				// yield " ".
				orderRequest.ShippingAddress.Name = request.ShippingFirstName + " " + request.ShippingLastName;
				orderRequest.ShippingAddress.Phone = request.ShippingPhone;
				orderRequest.ShippingAddress.Region = string.IsNullOrEmpty(request.ShippingSubdivisionCode) ? "" : Subdivision.GetSubdivisionByIsoCode(request.ShippingSubdivisionCode).Name;

				// Event type value for the shared events endpoint.
				orderRequest.Type = "$create_order";
				orderRequest.UserEmail = request.BillingEmail;
				orderRequest.UserID = request.CustomerID;
				
				string result = NetUtil.HttpWebPost(address, DataContractSerializerUtil.JsonSerialize(orderRequest), this.Timeout);
				SiftScienceResponse rsp = DataContractSerializerUtil.JsonDeserialize<SiftScienceResponse>(result);

				response.ResponseCode = ResponseCodeType.Success;
				response.Message = rsp.ErrorMessage;
				response.DetailedResponse = new XElement("RegisterOrderCompletedEventResponse", result).ToString();
			}
			catch (WebException wex)
			{
				response.ResponseCode = ResponseCodeType.NetworkError;
				try
				{
					string responseText = null;
					using (StreamReader reader = new StreamReader(((HttpWebResponse)wex.Response).GetResponseStream(), Encoding.UTF8))
					{
						responseText = reader.ReadToEnd();
					}

					SiftScienceErrorResponse rsp = DataContractSerializerUtil.JsonDeserialize<SiftScienceErrorResponse>(responseText);

					response.DetailedResponse = new XElement("RegisterOrderCompletedEventResponse", responseText).ToString();
					response.Message = rsp.ErrorMessage;
				}
				catch (Exception error)
				{
					response.Message = error.Message;
				}
			}
			catch (Exception ex)
			{
				response.ResponseCode = ResponseCodeType.ApplicationError;
				response.Message = ex.Message;
			}
			
			// This runs on every path, so each call blocks the calling thread for one second after
			// the request completes or fails.
			Thread.Sleep(1000);

			return response;
		}

		/// <summary>
		/// https://siftscience.com/developers/reference/api/users/get-score-for-user/
		/// </summary>
		public override FraudScoreResponse GetFraudScore(FraudScoreRequest fraudScoreRequest)
		{
			FraudScoreResponse response = new FraudScoreResponse();

			try
			{
				// The score lookup is a GET that carries the key in the query string only.
				string address = gatewayUrl + string.Format("/score/{0}", HttpUtility.UrlEncode(fraudScoreRequest.CustomerID)) + "?api_key=" + HttpUtility.UrlEncode(this.apiKey);
				
				string result = NetUtil.HttpWebGet(address, this.Timeout);
				SiftScienceScoreResponse rsp = DataContractSerializerUtil.JsonDeserialize<SiftScienceScoreResponse>(result);

				response.Score = rsp.Score;
				// Inverts the 0–1 score onto a 0–100 scale: 0.27 rounds to 27, giving 73, so a
				// higher normalized score means a lower raw score.
				response.NormalizedScore = 100 - (int)Math.Round(rsp.Score * 100);
				response.ResponseCode = ResponseCodeType.Success;
				response.Message = rsp.ErrorMessage;
				response.DetailedResponse = new XElement("GetFraudScoreResponse", result).ToString();
			}
			catch (WebException wex)
			{
				// The error path matches the other calls; Score and NormalizedScore are not
				// assigned when the request fails.
				response.ResponseCode = ResponseCodeType.NetworkError;
				try
				{

					string responseText = null;
					using (StreamReader reader = new StreamReader(((HttpWebResponse)wex.Response).GetResponseStream(), Encoding.UTF8))
					{
						responseText = reader.ReadToEnd();
					}

					SiftScienceErrorResponse rsp = DataContractSerializerUtil.JsonDeserialize<SiftScienceErrorResponse>(responseText);

					response.DetailedResponse = new XElement("GetFraudScoreResponse", responseText).ToString();
					response.Message = rsp.ErrorMessage;
				}
				catch (Exception error)
				{
					response.Message = error.Message;
				}
			}
			catch (Exception ex)
			{
				response.ResponseCode = ResponseCodeType.ApplicationError;
				response.Message = ex.Message;
			}
			return response;
		}

		#endregion
	}
}
