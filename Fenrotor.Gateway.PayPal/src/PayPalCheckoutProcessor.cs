/*
 * Connects the checkout flow to PayPal's REST API in two stages. Invoice obtains an OAuth token,
 * creates an order from the request's billing, shipping and line-item data, and returns the payer
 * approval link. PostPurchase runs after the payer returns: it captures the order, checks that the
 * authorized amount and currency equal the request's, and then captures that authorization. Both
 * stages map the HTTP results onto response codes and keep the raw JSON, wrapped in XML, as the
 * detailed response.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Web;
using System.Xml.Linq;
using Newtonsoft.Json;
using Fenrotor.Net;

namespace Fenrotor.Gateway.PayPal
{
	/// <summary>
	/// Settles payments through two calls made in sequence, Invoice and then PostPurchase. Neither
	/// call keeps order state on the instance; the order id comes back through the request.
	/// </summary>
	public class PayPalCheckoutProcessor : Processor
	{
		private Boolean testMode;

		/// <summary>
		/// Base address for every API call, chosen once in the constructor from testMode.
		/// </summary>
		private String gatewayUrl = "";
		private String clientID = "";
		private String secret = "";

		public PayPalCheckoutProcessor(Boolean testMode, String clientID, String secret) : this(testMode, clientID, secret, 30000) { }
		/// <summary>
		/// The three-argument overload passes 30000 as the timeout.
		/// </summary>
		public PayPalCheckoutProcessor(Boolean testMode, String clientID, String secret, Int32 timeout)
		{
			SupportedMethods = SupportedMethodFlag.Invoice | SupportedMethodFlag.PostPurchase;

			this.testMode = testMode;
			if (this.testMode)
			{
				gatewayUrl = "https://api.sandbox.paypal.com";
			}
			else
			{
				gatewayUrl = "https://api.paypal.com";
			}

			this.clientID = clientID;
			this.secret = secret;

			Timeout = timeout;

			// REF: https://developer.paypal.com/docs/classic/api/tls12-readiness/
			ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
		}

		/// <summary>
		/// Runs the client-credentials grant with clientID and secret and returns the access_token
		/// field of the JSON reply. Nothing is cached, so each Invoice or PostPurchase call
		/// requests a new token.
		/// </summary>
		private String GetAccessToken()
		{
			var result = NetUtil.HttpWebPost(clientID, secret, null, gatewayUrl + "/v1/oauth2/token?grant_type=client_credentials", "grant_type=client_credentials", Timeout, "text/xml", new NameValueCollection { { "Accept", "application/json" }, { "Accept-Language", "en_US" } });

			var v = new { scope = "", access_token = "", token_type = "", app_id = "", expires_in = "", nonce = "" };
			String accessToken = JsonConvert.DeserializeAnonymousType(result, v).access_token;

			return accessToken;
		}

		public override InvoiceResponse Invoice(InvoiceRequest request)
		{
			var result = new InvoiceResponse();
			try
			{
				var accessToken = GetAccessToken();

				// Builds a summary such as "Order - Item(s): 2x Widget (W1), ", with each product
				// name cut to its first 15 characters.
				String itemDescriptions = request.Description + " - Item(s): ";
				foreach (OrderDetail od in request.OrderDetails)
				{
					itemDescriptions += od.Quantity.ToString() + "x " + ((od.Product.Length > 15) ? od.Product.Substring(0, 15) : od.Product) + " (" + od.SKU + "), ";
				}
				// Keeps the description at most 127 characters: a 200-character string becomes its
				// first 124 characters plus "...", which is 127 in total.
				if (itemDescriptions.Length > 127)
					itemDescriptions = itemDescriptions.Substring(0, 124) + "...";

				var url = gatewayUrl + "/v1/checkout/orders";
				var payload = new
				{
					intent = "CAPTURE",
					purchase_units = new[] { new {
						// Substring(3) drops the first three characters of a subdivision code, so
						// "US-CA" becomes "CA". An empty or null code is sent as an empty string.
						payer = new {
							name = new {
								given_name = request.BillingFirstName,
								surname = request.BillingLastName
							},
							email = request.BillingEmail,
							phone = request.BillingPhone,
							address = new {
								address_line_1 = request.BillingStreet,
								address_line_2 = request.BillingUnit,
								admin_area_1 = (String.IsNullOrEmpty(request.BillingSubdivisionCode) ? "" : request.BillingSubdivisionCode.Substring(3)),
								admin_area_2 = request.BillingCity,
								postal_code = request.BillingPostalCode,
								country_code = request.BillingCountryCode
							}
						},
						amount = new {
							currency_code = (new RegionInfo(request.CurrencyCultureCode)).ISOCurrencySymbol,
							value = Math.Round(request.Amount, 2)
						},
						reference_id = request.PaymentGuID.ToString(),
						invoice_id = request.OrderID,
						description = itemDescriptions,
						shipping = new {
							address = new {
								address_line_1 = request.ShippingStreet,
								address_line_2 = request.ShippingUnit,
								admin_area_1 = (String.IsNullOrEmpty(request.ShippingSubdivisionCode) ? "" : request.ShippingSubdivisionCode.Substring(3)),
								admin_area_2 = request.ShippingCity,
								postal_code = request.ShippingPostalCode,
								country_code = request.ShippingCountryCode
							}
						}
					} },
					application_context = new {
						locale = request.UICultureCode,
						return_url = request.SuccessReturnUrl,
						cancel_url = request.FailureReturnUrl,
						shipping_preference = (request.OrderDetails.Any(od => od.RequireShipping) ? "GET_FROM_FILE" : "NO_SHIPPING")
					}
				};

				// Any non-success HTTP status surfaces as a WebException and is handled in the
				// catch blocks below, not here.
				var resultStr = NetUtil.HttpWebPost("", "", "", url, JsonConvert.SerializeObject(payload), Timeout, "text/xml", new NameValueCollection { { "Authorization", "Bearer " + accessToken} });

				var v = new { id = "", status = "", links = new[] { new { href = "", rel = "", method = "" } } };
				var obj = JsonConvert.DeserializeAnonymousType(resultStr, v);

				// An order that still needs the payer to approve counts as a successful invoice.
				// The caller must send the payer to the "approve" link and come back to
				// PostPurchase.
				if (obj.status == "PAYER_ACTION_REQUIRED")
				{
					result.ResponseCode = ResponseCodeType.Approved;
					result.PaymentRedirectUrl = obj.links.Where(l => l.rel == "approve").FirstOrDefault().href;
				}
				else {
					result.ResponseCode = ResponseCodeType.Declined;
				}

				// The JSON is stored as the text of an XML element, so its characters are escaped
				// rather than parsed as markup.
				var xml = new XElement("PayPalCheckoutProcessor-Response", resultStr);
				result.DetailedResponse = xml.ToString();
			}
			catch (WebException wex)
			{
				// A null Response means no HTTP reply arrived, for example a timeout or a DNS
				// failure. That is treated as a gateway error, not a decline.
				if (wex.Response == null)
				{
					result.ResponseCode = ResponseCodeType.GatewayError;
				}
				else
				{
					String resultStr = "";
					using (var sr = new StreamReader(wex.Response.GetResponseStream()))
					{
						resultStr = sr.ReadToEnd();
					}
					result.ResponseCode = ResponseCodeType.Declined;

					var v = new { name = "", message = "", error_description = "" };
					var obj = JsonConvert.DeserializeAnonymousType(resultStr, v);
					// Token-endpoint errors carry error_description, while order errors carry
					// message. The first one present is used.
					result.Message = (String.IsNullOrEmpty(obj.error_description) ? obj.message : obj.error_description);

					var xml = new XElement("PayPalCheckoutProcessor-Response", resultStr);
					result.DetailedResponse = xml.ToString();
				}
			}
			catch (Exception ex)
			{
				// Catches the remaining failures, such as an invalid currency culture code in
				// RegionInfo or a JSON body that does not parse.
				result.ResponseCode = ResponseCodeType.GatewayError;
				result.Message = ex.Message;
			}

			return result;
		}



		public override PurchaseResponse PostPurchase(PurchaseRequest request)
		{
			var result = new PurchaseResponse();

			try
			{
				var accessToken = GetAccessToken();

				//capture
				String invoiceId = request.PaymentNonce;
				// If no nonce was supplied, the order id is read from the "token" parameter of the
				// request PayPal redirected back with.
				if (String.IsNullOrEmpty(invoiceId))
				{
					invoiceId = request.SourceHttpContext.Request.Params["token"];
				}

				var captureUrl = gatewayUrl + "/v2/checkout/orders/" + invoiceId + "/capture";

				var captureV = new { id = "", status = "", payer = new { name = new { given_name = "", surname = "" }, email_address = "", payer_id = "" }, purchase_units = new[] { new { reference_id = "", shipping = new { address = new { address_line_1 = "", address_line_2 = "", admin_area_2 = "", admin_area_1 = "", postal_code = "", country_code = "" } }, payments = new { authorizations = new[] { new { id = "", status = "", amount = new { currency_code = "", value = "" }, seller_protection = new { status = "", dispute_categories = new[] { "" } }, expiration_time = "", create_time = "", update_time = "", links = new[] { new { href = "", rel = "", method = "" } } } } } } }, links = new[] { new { href = "", rel = "", method = "" } } };
				var captureResultStr = NetUtil.HttpWebPost("", "", "", captureUrl, null, Timeout, "text/xml", new NameValueCollection { { "Authorization", "Bearer " + accessToken } });
				var captureObj = JsonConvert.DeserializeAnonymousType(captureResultStr, captureV);

				var captureXml = new XElement("PayPalCheckoutProcessor-Response", captureResultStr);
				// The capture reply is recorded first. It stays as the detailed response when the
				// amount check fails, and is replaced when the second capture runs.
				result.DetailedResponse = captureXml.ToString();

				// Compares the first authorization of the first purchase unit with the request's
				// rounded amount and its currency, for example "USD" for the culture code "en-US".
				// A mismatch or any status other than COMPLETED is a decline, and no money is
				// captured.
				if (captureObj.status == "COMPLETED" && AuthorizedAmountMatches(captureObj.purchase_units[0].payments.authorizations[0].amount.value, captureObj.purchase_units[0].payments.authorizations[0].amount.currency_code, Convert.ToDecimal(Math.Round(request.Amount, 2)), new RegionInfo(request.CurrencyCultureCode).ISOCurrencySymbol))
				{
					var authorizationUrl = gatewayUrl + "/v2/payments/authorizations/" + captureObj.purchase_units[0].payments.authorizations[0].id + "/capture";

					var authorizationPayload = new
					{
						amount = new
						{
							value = Math.Round(request.Amount, 2).ToString(System.Globalization.CultureInfo.InvariantCulture),
							currency_code = new RegionInfo(request.CurrencyCultureCode).ISOCurrencySymbol
						}
					};

					String authorizationResultStr = NetUtil.HttpWebPost("", "", "", authorizationUrl, JsonConvert.SerializeObject(authorizationPayload), Timeout, "text/xml", new NameValueCollection { { "Authorization", "Bearer " + accessToken } });
					var authorizationV = new { id = "", status = "", links = new[] { new { href = "", rel = "", method = "" } } };
					var authorizationObj = JsonConvert.DeserializeAnonymousType(authorizationResultStr, authorizationV);

					// PENDING also counts as approved, because the capture was accepted even
					// though it has not settled yet.
					if (authorizationObj.status == "COMPLETED" || authorizationObj.status == "PENDING")
					{
						result.ResponseCode = ResponseCodeType.Approved;
					}
					else
					{
						result.ResponseCode = ResponseCodeType.Declined;
					}

					var authorizationXml = new XElement("PayPalCheckoutProcessor-Response", authorizationResultStr);
					result.DetailedResponse = authorizationXml.ToString();
				}
				else
				{
					result.ResponseCode = ResponseCodeType.Declined;
				}

			}
			catch (WebException wex)
			{
				// Same error mapping as in Invoice: a missing reply is a gateway error, and a
				// reply body is a decline with its message.
				if (wex.Response == null)
				{
					result.ResponseCode = ResponseCodeType.GatewayError;
				}
				else
				{
					String resultStr = "";
					using (var sr = new StreamReader(wex.Response.GetResponseStream()))
					{
						resultStr = sr.ReadToEnd();
					}
					result.ResponseCode = ResponseCodeType.Declined;

					var v = new { name = "", message = "", error_description = "" };
					var obj = JsonConvert.DeserializeAnonymousType(resultStr, v);
					result.Message = (String.IsNullOrEmpty(obj.error_description) ? obj.message : obj.error_description);

					var xml = new XElement("PayPalCheckoutProcessor-Response", resultStr);
					result.DetailedResponse = xml.ToString();
				}
			}
			catch (Exception ex)
			{
				result.ResponseCode = ResponseCodeType.GatewayError;
				result.Message = ex.Message;
			}

			return result;
		}

		/// <summary>
		/// Parses the amount with the invariant culture and compares it as a decimal, so "10.50"
		/// matches 10.5. Text that does not parse gives false, never an exception. Currency codes
		/// are compared ordinally and ignore case.
		/// </summary>
		private static Boolean AuthorizedAmountMatches(String value, String currencyCode, Decimal expectedAmount, String expectedCurrencyCode)
		{
			Decimal authorizedAmount;
			return Decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out authorizedAmount)
				&& authorizedAmount == expectedAmount
				&& String.Equals(currencyCode, expectedCurrencyCode, StringComparison.OrdinalIgnoreCase);
		}
	}
}
