/*
 * Signs outgoing payment requests and checks returning gateway callbacks with a SHA-256 digest
 * keyed by a shared secret. Invoice collects order fields, joins their values with the secret,
 * hashes the result and returns a hidden-field HTML form that posts to the gateway URL.
 * PostPurchase rebuilds a digest from the callback parameters in a fixed order, compares it with
 * the posted digest and maps the status to a response code. Both methods use the merchant ID and
 * secret set at construction, and both turn any thrown exception into an Exception response that
 * carries its message.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Xml.Linq;

namespace Fenrotor.Gateway.Cardlink
{
	public class CardlinkRedirectProcessor : Processor
    {
		private String gatewayUrl = "";
		private String merchantID = "";
		/// <summary>
		/// Appended to every digest input but never placed in the form.
		/// </summary>
		private String sharedSecret;
		private String cssUrl = "";

		/// <summary>
		/// Delegates to the full constructor with a timeout of 30000.
		/// </summary>
		public CardlinkRedirectProcessor(String merchantID, String sharedSecret, String gatewayUrl, String cssUrl): this(merchantID, sharedSecret, gatewayUrl, cssUrl, 30000){}

		public CardlinkRedirectProcessor(String merchantID, String sharedSecret, String gatewayUrl, String cssUrl, Int32 timeout)
        {
			this.SupportedMethods = SupportedMethodFlag.Invoice | SupportedMethodFlag.PostPurchase;
			this.gatewayUrl = gatewayUrl;
			this.merchantID = merchantID;
			this.sharedSecret = sharedSecret;
			this.cssUrl = cssUrl;
			this.Timeout = timeout;
			// This assigns a process-wide static, so it limits every ServicePointManager
			// connection in the application to TLS 1.2, not only this processor's.
			ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
		}

		public override InvoiceResponse Invoice(InvoiceRequest request)
		{
			InvoiceResponse response = new InvoiceResponse();
			try
			{
				// AllKeys returns entries in insertion order, so moving or adding an entry changes
				// the digest. Substring throws on a culture code shorter than two characters, and
				// RegionInfo throws on an unknown or neutral culture; both end in the catch.
				var requestData = new NameValueCollection
				{
				{ "version", "2" },
				{ "mid", merchantID },
				{ "lang", request.UICultureCode.Substring(0, 2) },
				{ "orderid", request.PaymentGuID.ToString("N") },
				{ "orderDesc", request.Description },
				{ "orderAmount", Math.Round(request.Amount, 2).ToString(CultureInfo.InvariantCulture) },
				{ "currency", new RegionInfo(request.CurrencyCultureCode).ISOCurrencySymbol },
				{ "payerCountry", request.BillingCountryCode },
				{ "payerZip", request.BillingPostalCode },
				{ "payerCity", request.BillingCity },
				{ "payerAddress", request.BillingStreet },
				{ "payMethod", "Card" },
				{ "cssUrl", cssUrl },
				{ "confirmUrl", request.SuccessReturnUrl },
				{ "cancelUrl", request.FailureReturnUrl },
				};
				// Only the values are joined, with no keys or separators, and then the secret; a
				// null value adds nothing.
				String s = "";
				foreach (String key in requestData.AllKeys)
				{
					s += requestData[key];
				}
				s += sharedSecret;
				// Added after hashing, so the digest is not part of its own input.
				requestData.Add("digest", CalculateHash(s));
				// The dummy field is not in requestData, so it is posted but not covered by the
				// digest.
				String form =
					 "<form method=\"POST\" name=\"paymentForm\" action=\"" + gatewayUrl + "\"><!--URL noted below-->" +
					"<input type=\"hidden\" name=\"dummy\" value=\"dummy\"/>";
				foreach (String key in requestData.AllKeys)
				{
					// HtmlEncode stops quotes or angle brackets in a value from breaking the
					// attribute. Keys are fixed literals and are not encoded.
					form += "<input type=\"hidden\" name=\"" + key + "\" value=\"" + HttpUtility.HtmlEncode(requestData[key]) + "\"/>";
				}
				form += "</form>";
				response.ResponseCode = ResponseCodeType.Success;
				response.PaymentFormPost = form;
			}
			catch (Exception ex)
			{
				response.ResponseCode = ResponseCodeType.Exception;
				response.Message = ex.Message;
			}
			return response;
		}

		public override PurchaseResponse PostPurchase(PurchaseRequest request)
		{
			PurchaseResponse response = new PurchaseResponse();
			try
			{
				// Joins twelve callback fields in this fixed order, then the secret; an absent
				// field reads as null and adds nothing.
				String s = "";
				s += request.SourceHttpContext.Request.Params["version"];
				s += request.SourceHttpContext.Request.Params["mid"];
				s += request.SourceHttpContext.Request.Params["orderid"];
				s += request.SourceHttpContext.Request.Params["status"];
				s += request.SourceHttpContext.Request.Params["orderAmount"];
				s += request.SourceHttpContext.Request.Params["currency"];
				s += request.SourceHttpContext.Request.Params["paymentTotal"];
				s += request.SourceHttpContext.Request.Params["message"];
				s += request.SourceHttpContext.Request.Params["riskScore"];
				s += request.SourceHttpContext.Request.Params["payMethod"];
				s += request.SourceHttpContext.Request.Params["txId"];
				s += request.SourceHttpContext.Request.Params["paymentRef"];
				s += sharedSecret;
				// A missing digest is null and never equals the computed hash, so that callback
				// gets Exception.
				if (request.SourceHttpContext.Request.Params["digest"] == CalculateHash(s))
				{
					// Only these two statuses count as success; any other status with a valid
					// digest yields Failed.
					if (request.SourceHttpContext.Request.Params["status"] == "AUTHORISED" || request.SourceHttpContext.Request.Params["status"] == "CAPTURED")
					{
						response.ResponseCode = ResponseCodeType.Success;
					}
					else
					{
						response.ResponseCode = ResponseCodeType.Failed;
					}
				}
				else
				{
					response.ResponseCode = ResponseCodeType.Exception;
				}
				// Set whatever the digest outcome, so a rejected callback still keeps its txId and
				// message.
				response.TransactionID = request.SourceHttpContext.Request.Params["txId"];
				response.Message = request.SourceHttpContext.Request.Params["message"];

				// An XElement with null content is written as an empty element, so absent
				// parameters show up as empty tags.
				XElement detailedResponse =
					new XElement("Response",
							new XElement("version", request.SourceHttpContext.Request.Params["version"]),
							new XElement("mid", request.SourceHttpContext.Request.Params["mid"]),
							new XElement("orderid", request.SourceHttpContext.Request.Params["orderid"]),
							new XElement("status", request.SourceHttpContext.Request.Params["status"]),
							new XElement("orderAmount", request.SourceHttpContext.Request.Params["orderAmount"]),
							new XElement("currency", request.SourceHttpContext.Request.Params["currency"]),
							new XElement("paymentTotal", request.SourceHttpContext.Request.Params["paymentTotal"]),
							new XElement("message", request.SourceHttpContext.Request.Params["message"]),
							new XElement("riskScore", request.SourceHttpContext.Request.Params["riskScore"]),
							new XElement("payMethod", request.SourceHttpContext.Request.Params["payMethod"]),
							new XElement("txId", request.SourceHttpContext.Request.Params["txId"]),
							new XElement("paymentRef", request.SourceHttpContext.Request.Params["paymentRef"]),
							new XElement("digest", request.SourceHttpContext.Request.Params["digest"]));
				response.DetailedResponse = detailedResponse.ToString();
			}
			catch (Exception ex)
			{
				response.ResponseCode = ResponseCodeType.Exception;
				response.Message = ex.Message;
			}
			return response;
		}


		/// <summary>
		/// Hashes the UTF-8 bytes and returns Base64, which for the 32-byte SHA-256 output is
		/// always 44 characters.
		/// </summary>
		private String CalculateHash(String text)
		{
			using (SHA256 sha256 = SHA256.Create())
			{
				return Convert.ToBase64String(sha256.ComputeHash(Encoding.UTF8.GetBytes(text)));
			}
		}

	}
}
