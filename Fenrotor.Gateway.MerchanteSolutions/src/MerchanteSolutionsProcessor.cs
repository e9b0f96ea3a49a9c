/*
 * Translates the library's generic payment requests into name/value calls to a card gateway and
 * turns the URL-encoded replies into typed responses. Each public operation fills a
 * NameValueCollection with the profile credentials, a transaction type and its own fields, then
 * encodes it with CollectionToUrlEncoded. It sends the result through NetUtil, as a POST body for
 * authorize and purchase and as a GET query string for capture, refund and void. The parsed reply
 * goes to a private builder, and every builder shares ResponseCode for the summary outcome and
 * returnXML for the raw detail. Authorize stores the gateway's reference number as the
 * authorization code, so Capture and Void later send that same value as xAuth.
 */
using System;
using System.Collections.Specialized;
using System.Web;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using Fenrotor.Net;


namespace Fenrotor.Gateway.MerchanteSolutions
{
	/// <summary>
	/// Enables real-time payment processing with the Merchant e-Solutions gateway.
	/// </summary>
	public class MerchanteSolutionsProcessor : Processor
	{
		private bool testMode = false;
		/// <summary>
		/// Set once by the constructor from testMode; every operation appends its own script path
		/// to this base.
		/// </summary>
		private string gatewayUrl = "";
		private string profileID = "";
		private string profileKey = "";

		/// <summary>
		/// Initializes an instance.
		/// </summary>
		/// <param name="testMode">Indicates whether the instance will use the test or live gateway server.</param>
		/// <param name="profileID">The merchant profile ID.</param>
		/// <param name="profileKey">The merchant profile key.</param>
		public MerchanteSolutionsProcessor(bool testMode, string profileID, string profileKey)
			: this(testMode, profileID, profileKey, 30000) { }

		/// <summary>
		/// Initializes an instance.
		/// </summary>
		/// <param name="testMode">Indicates whether the instance will use the test or live gateway server.</param>
		/// <param name="profileID">The merchant profile ID.</param>
		/// <param name="profileKey">The merchant profile key.</param>
		/// <param name="timeout">The timeout.</param>
		public MerchanteSolutionsProcessor(bool testMode, string profileID, string profileKey, Int32 timeout)
			: base()
		{
			// Tells callers which operations they may invoke; Invoice is overridden but not listed
			// here.
			this.SupportedMethods = (SupportedMethodFlag)(SupportedMethodFlag.Authorize
				| SupportedMethodFlag.Capture
				| SupportedMethodFlag.Refund
				| SupportedMethodFlag.Void
				| SupportedMethodFlag.Purchase);

			// The endpoint is fixed at construction, so switching between test and live needs a
			// new instance.
			this.testMode = testMode;
			if (this.testMode)
				gatewayUrl = ("TEST URL HERE");
			else
				gatewayUrl = ("PROD URL HERE");

			// These credentials are sent as xRname and xRkey on every request, and Timeout is
			// passed to every NetUtil call.
			this.profileID = profileID;
			this.profileKey = profileKey;
			this.Timeout = timeout;

			// ServicePointManager is static, so this sets the allowed protocols for every
			// connection in the process, not only this processor's, and each new instance sets
			// them again.
			ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls
				| System.Net.SecurityProtocolType.Tls11
				| System.Net.SecurityProtocolType.Tls12;
		}

		/// <summary>
		/// Processes the specified request as a shell for other methods to function.
		/// </summary>
		/// <param name="request">The request to be processed.</param>
		/// <returns>An instance of InvoiceResponse.</returns>
		public override InvoiceResponse Invoice(InvoiceRequest request)
		{
			// Contacts no gateway and always reports success, whatever the request holds.
			return new InvoiceResponse() { ResponseCode = ResponseCodeType.Success };
		}

		/// <summary>
		/// Processes the specified request to authorize a payment.
		/// </summary>
		/// <param name="request">The request to be processed.</param>
		/// <returns>An instance of AuthorizationResponse.</returns>
		public override AuthorizationResponse Authorize(AuthorizationRequest request)
		{
			// Any failure below is returned as an Exception response carrying the exception's
			// message instead of propagating. That includes a null card number, an empty
			// ExpiryMonth or ExpiryYear (.Value throws), a network error or an unparseable reply.
			try
			{
				NameValueCollection postData = new NameValueCollection();
				postData["xRname"] = profileID;
				postData["xRkey"] = profileKey;
				// xTtype picks the gateway operation; each public method sends its own fixed value
				// alongside a matching script path.
				postData["xTtype"] = "4";
				// Invariant culture keeps a decimal point whatever the server locale, so 12.5 is
				// sent as "12.5" rather than "12,5".
				postData["xDollars"] = request.Amount.ToString(CultureInfo.InvariantCulture);
				// Spaces are stripped, so "4111 1111" is sent as "41111111".
				postData["xCard"] = request.CreditCardNumber.Replace(" ", "");
				postData["xCVV"] = request.Cvv;
				// Builds MMYY: month 3 and year 2027 give "03" + "27" = "0327". A year written
				// with fewer than three digits, such as 7, makes Substring(2) throw, which ends in
				// the catch below.
				postData["xExpire"] = request.ExpiryMonth.Value.ToString("00") + request.ExpiryYear.Value.ToString().Substring(2);
				postData["reference"] = request.OrderID;
				postData["xAddr"] = request.BillingStreetSingleLine;
				postData["xZip"] = request.BillingPostalCode;

				// Post it.
				string result = NetUtil.HttpWebPost(gatewayUrl + "/authonly.php", CollectionToUrlEncoded(postData), Timeout);

				// Parse it.
				return Response(HttpUtility.ParseQueryString(result));
			}
			catch (Exception ex)
			{
				// The response builders run inside the try, so exceptions raised while parsing the
				// reply are reported here as well.
				return new AuthorizationResponse() { ResponseCode = ResponseCodeType.Exception, Message = ex.Message };
			}
		}

		/// <summary>
		/// Processes the specified request to authorize and immediately charge a payment.
		/// </summary>
		/// <param name="request">The request to be processed.</param>
		/// <returns>An instance of PurchaseResponse.</returns>
		public override PurchaseResponse Purchase(PurchaseRequest request)
		{
			try
			{
				NameValueCollection postData = new NameValueCollection();
				postData["xRname"] = profileID;
				postData["xRkey"] = profileKey;
				// Sends the same card, address and reference fields as Authorize, with a different
				// xTtype and script. The reply goes straight to NewResponse, so the result keeps
				// the AVS and CVV mapping.
				postData["xTtype"] = "1";
				postData["xDollars"] = request.Amount.ToString(CultureInfo.InvariantCulture);
				postData["xCard"] = request.CreditCardNumber.Replace(" ", "");
				postData["xCVV"] = request.Cvv;
				postData["xExpire"] = request.ExpiryMonth.Value.ToString("00") + request.ExpiryYear.Value.ToString().Substring(2);
				postData["reference"] = request.OrderID;
				postData["xAddr"] = request.BillingStreetSingleLine;
				postData["xZip"] = request.BillingPostalCode;

				// Post it.
				string result = NetUtil.HttpWebPost(gatewayUrl + "/sale.php", CollectionToUrlEncoded(postData), Timeout);
				
				// Parse it.
				return NewResponse(HttpUtility.ParseQueryString(result));
			}
			catch (Exception ex)
			{
				return new PurchaseResponse() { ResponseCode = ResponseCodeType.Exception, Message = ex.Message };
			}
		}

		/// <summary>
		/// Processes the specified request to capture an authorized payment.
		/// </summary>
		/// <param name="request">The request to be processed.</param>
		/// <returns>An instance of CaptureResponse.</returns>
		public override CaptureResponse Capture(CaptureRequest request)
		{
			try
			{
				NameValueCollection postData = new NameValueCollection();
				postData["xRname"] = profileID;
				postData["xRkey"] = profileKey;
				postData["xTtype"] = "5";
				postData["xDollars"] = request.Amount.ToString(CultureInfo.InvariantCulture);
				// Expects the AuthorizationCode that Authorize filled in, which is the gateway's
				// xRefNum from that earlier reply.
				postData["xAuth"] = request.AuthorizationCode;
				// Unlike Authorize and Purchase, these fields travel in the query string through
				// HttpWebGet; the trailing "&" from CollectionToUrlEncoded ends up as the last
				// character of the URL.
				postData["reference"] = request.OrderID;

				// Post it.
				string result = NetUtil.HttpWebGet(gatewayUrl + "/settlepartial.php?" + CollectionToUrlEncoded(postData), Timeout);
								
				// Parse it.
				return CaptureResponse(HttpUtility.ParseQueryString(result));
			}
			catch (Exception ex)
			{
				return new CaptureResponse() { ResponseCode = ResponseCodeType.Exception, Message = ex.Message };
			}
		}

		/// <summary>
		/// Processes the specified request to refund a processed payment.
		/// </summary>
		/// <param name="request">The request to be processed.</param>
		/// <returns>An instance of RefundResponse.</returns>
		public override RefundResponse Refund(RefundRequest request)
		{
			try
			{
				NameValueCollection postData = new NameValueCollection();
				postData["xRname"] = profileID;
				postData["xRkey"] = profileKey;
				postData["xTtype"] = "3";
				postData["xDollars"] = request.Amount.ToString(CultureInfo.InvariantCulture);
				// The original transaction is identified by TransactionID, sent as xRefNum,
				// together with the amount to return.
				postData["xRefNum"] = request.TransactionID;

				// Post it.
				string result = NetUtil.HttpWebGet(gatewayUrl + "/refund.php?" + CollectionToUrlEncoded(postData), Timeout);
				
				// Parse it.
				return RefundResponse(HttpUtility.ParseQueryString(result));
			}
			catch (Exception ex)
			{
				return new RefundResponse() { ResponseCode = ResponseCodeType.Exception, Message = ex.Message };
			}
		}

		/// <summary>
		/// Processes the specified request to void a transaction.
		/// </summary>
		/// <param name="request">The request to be processed.</param>
		/// <returns>An instance of VoidResponse.</returns>
		public override VoidResponse Void(VoidRequest request)
		{
			try
			{
				NameValueCollection postData = new NameValueCollection();
				postData["xRname"] = profileID;
				postData["xRkey"] = profileKey;
				postData["xTtype"] = "7";
				// Void sends only the credentials, the type and the authorization code, with no
				// amount.
				postData["xAuth"] = request.AuthorizationCode;

				// Post it.
				string result = NetUtil.HttpWebGet(gatewayUrl + "/void.php?" + CollectionToUrlEncoded(postData), Timeout);
				
				// Parse it.
				return VoidResponse(HttpUtility.ParseQueryString(result));
			}
			catch (Exception ex)
			{
				return new VoidResponse() { ResponseCode = ResponseCodeType.Exception, Message = ex.Message };
			}
		}

		#region Response types

		/// <summary>
		/// The void and refund builders read Message from xError, while the capture and purchase
		/// builders read xResponse.
		/// </summary>
		private VoidResponse VoidResponse(NameValueCollection arguments)
		{
			return new VoidResponse()
			{
				ResponseCode = ResponseCode(arguments),
				Message = arguments["xError"],
				TransactionID = arguments["xRefNum"],
                DetailedResponse = returnXML(arguments)
			};
		}

		private RefundResponse RefundResponse(NameValueCollection arguments)
		{
			return new RefundResponse()
			{
				ResponseCode = ResponseCode(arguments),
				Message = arguments["xError"],
				TransactionID = arguments["xRefNum"],
                DetailedResponse = returnXML(arguments)
			};
		}

		private CaptureResponse CaptureResponse(NameValueCollection arguments)
		{
			return new CaptureResponse()
			{
				ResponseCode = ResponseCode(arguments),
				Message = arguments["xResponse"],
				TransactionID = arguments["xRefNum"],
                DetailedResponse = returnXML(arguments)
			};
		}

		/// <summary>
		/// Reuses NewResponse so authorizations get the same outcome, AVS and CVV mapping, then
		/// copies TransactionID (xRefNum) into AuthorizationCode for later Capture or Void calls.
		/// </summary>
		private AuthorizationResponse Response(NameValueCollection arguments)
		{
			AuthorizationResponse authorizationResponse = new AuthorizationResponse(NewResponse(arguments));
			authorizationResponse.AuthorizationCode = authorizationResponse.TransactionID;
			return authorizationResponse;
		}

		/// <summary>
		/// Retrieves the summary response code from response arguments.
		/// </summary>
		/// <param name="arguments">The arguments to be parsed.</param>
		/// <returns>The summary response code.</returns>
		private ResponseCodeType ResponseCode(NameValueCollection arguments)
		{
			// If the reply has no xResponseCode, this is null. It fails the "0" test, then the
			// first StartsWith throws, and the calling operation's catch turns that into an
			// Exception response.
			string errorNumber = arguments["xResponseCode"];

			// The branches are tried in order. "0" is Success; "1", "15" or "123" are Declined;
			// "305" is Declined through the "30" test. Every other code, such as "3", "31" or
			// "205", ends as GatewayError, either by an explicit test or by the final else.
			if (errorNumber == "0")
                return ResponseCodeType.Success;
			else if (errorNumber.StartsWith("1"))
                return ResponseCodeType.Declined;
			else if (errorNumber.StartsWith("20") || errorNumber == "50" ||
				errorNumber == "60" || errorNumber == "89" || errorNumber == "99")
                return ResponseCodeType.GatewayError;
			else if (errorNumber.StartsWith("21") || errorNumber.StartsWith("22"))
                return ResponseCodeType.GatewayError;
			else if (errorNumber.StartsWith("30"))
                return ResponseCodeType.Declined;
			else
                return ResponseCodeType.GatewayError;

		}

		/// <summary>
		/// Builds the purchase-shaped result shared by Purchase and Authorize. xRefNum becomes
		/// TransactionID and xServerID becomes ReferenceID, before the optional AVS and CVV codes
		/// are mapped.
		/// </summary>
		private PurchaseResponse NewResponse(NameValueCollection arguments)
		{
			PurchaseResponse operationResponse = new PurchaseResponse();
			operationResponse.ResponseCode = ResponseCode(arguments);
			operationResponse.Message = arguments["xResponse"];
			operationResponse.TransactionID = arguments["xRefNum"];
			operationResponse.ReferenceID = arguments["xServerID"];

            // An empty or missing AVS code leaves AvsResponseCode at its default. Any non-empty
            // letter not listed, lowercase included, falls to Declined.
            if (!string.IsNullOrEmpty(arguments["xAVSResponse"]))
            {
                string avsCode = arguments["xAVSResponse"];
                switch (avsCode)
                {
                    case "A":
                    case "B":
                    case "C":
                    case "I":
                    case "N":
                    case "R":
                    case "U":
                        operationResponse.AvsResponseCode = AvsResponseCodeType.Declined;
                        break;
                    case "E":
                    case "O":
                    case "S":
                        operationResponse.AvsResponseCode = AvsResponseCodeType.NotAvailable;
                        break;
                    case "D":
                    case "F":
                    case "G":
                    case "M":
                    case "P":
                    case "W":
                    case "Y":
                        operationResponse.AvsResponseCode = AvsResponseCodeType.ExactMatch;
                        break;
                    case "L":
                    case "T":
                    case "V":
                        operationResponse.AvsResponseCode = AvsResponseCodeType.AddressMatchOnly;
                        break;
                    case "Z":
                        operationResponse.AvsResponseCode = AvsResponseCodeType.PostalCodeMatchOnly;
                        break;
                    default:
                        operationResponse.AvsResponseCode = AvsResponseCodeType.Declined;
                        break;
                }
            }

            // Only "M" and "N" are told apart; any other non-empty CVV code becomes NotAvailable,
            // and an empty one leaves the default.
            if (!string.IsNullOrEmpty(arguments["xCVVResponse"]))
            {
                string cvvCode = arguments["xCVVResponse"];

                switch (cvvCode)
                {
                    case "M":
                        operationResponse.CvvResponseCode = CvvResponseCodeType.Match;
                        break;
                    case "N":
                        operationResponse.CvvResponseCode = CvvResponseCodeType.NoMatch;
                        break;
                    default:
                        operationResponse.CvvResponseCode = CvvResponseCodeType.NotAvailable;
                        break;
                }
            }

            // The detail keeps every field the gateway returned, including ones not mapped above.
            operationResponse.DetailedResponse = returnXML(arguments);

			return operationResponse;
		}

        private string returnXML(NameValueCollection arguments)
        {
            // Each reply key becomes a child element name, so a key that is not a valid XML name
            // makes XElement throw. A null key, which ParseQueryString gives for a segment without
            // "=", does the same, and the calling operation's catch reports it.
            XElement elem = new XElement("detailedresponse");

            foreach (string k in arguments.Keys)
            {
                // For a key that appears several times, the indexer gives its values joined by
                // commas in one element.
                elem.Add(new XElement(k, arguments[k]));
            }

            return elem.ToString();

        }
		#endregion

		/// <summary>
		/// Builds a urlencoded string from the specified posted data.
		/// </summary>
		/// <param name="data">The data to be encoded.</param>
		/// <returns>A URL-encoded string.</returns>
		private string CollectionToUrlEncoded(NameValueCollection data)
		{
			// Pairs come out in the order keys were first added, each followed by "&": xRname=a
			// then xTtype=4 gives "xRname=a&xTtype=4&". A null value encodes as nothing, giving
			// "key=&".
			String result = "";
			foreach (String key in data.AllKeys)
				result += HttpUtility.UrlEncode(key) + "=" + HttpUtility.UrlEncode(data[key]) + "&";
			return result;
		}
	}
}
