/*
 * Turns the processor's request objects into signed JSON calls to a REST payment gateway, then
 * maps each reply back into a response object. Each operation builds its own body and derives a
 * timestamp that also serves as the nonce. It signs the HTTP method, full URI, body, merchant ID,
 * nonce and timestamp with HMAC-SHA512 keyed by clientSecret, and sends the Base64 result in a
 * hash header alongside the credential headers. The private fields set by the constructor are the
 * only instance state the operations read, and none of them writes those fields. Each method
 * catches its own failures: a WebException becomes Error, with the gateway's error text when the
 * error body can be read, and any other exception becomes Exception with its message.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;

using Fenrotor.Runtime.Serialization;

namespace Fenrotor.Gateway.Sage
{
	/// <summary>
	/// Implements its operations as overrides of Processor; Invoice returns without contacting the
	/// gateway, while every other override makes exactly one HTTP call.
	/// </summary>
	public class SageDirectProcessor : Processor
	{
		/// <summary>
		/// Sent as the clientId header on every call; the constructor overwrites this empty
		/// default.
		/// </summary>
		private string clientID = "";
		/// <summary>
		/// Its ASCII bytes are the HMAC key for every request's hash header, so changing it changes
		/// every signature.
		/// </summary>
		private string clientSecret = "";
		/// <summary>
		/// Sent in the merchantId header and also concatenated into the signed text, so the header
		/// and the signature carry the same value.
		/// </summary>
		private string merchantID = "";
		/// <summary>
		/// Sent only as the apikey header; unlike merchantID it is not part of the signed text.
		/// </summary>
		private string merchantKey = "";

		/// <summary>
		/// Base transaction URL ending in a slash; each method appends its sub-path directly, so
		/// capturing reference R posts to gatewayUrl + "capture/R", and that full string, query
		/// included, is what gets signed.
		/// </summary>
		private string gatewayUrl = "";

		/// <summary>
		/// Delegates to the three-argument constructor with 30000 as the timeout.
		/// </summary>
		public SageDirectProcessor(string merchantID, string merchantKey)
			: this(merchantID, merchantKey, 30000)
		{

		}

		/// <summary>
		/// Stores the merchant credentials and hands timeout to the inherited Timeout property; the
		/// client credentials and base URL are fixed here regardless of arguments.
		/// </summary>
		public SageDirectProcessor(string merchantID, string merchantKey, int timeout)
		{
			// These literals, not the arguments, supply the client credentials, so every instance
			// sends the same clientId and signs with the same clientSecret.
			clientID = "YOUR_CLIENT_ID";
			clientSecret = "YOUR_CLIENT_SECRET";

			SupportedMethods = SupportedMethodFlag.Authorize |
					SupportedMethodFlag.Purchase |
					SupportedMethodFlag.Refund |
					SupportedMethodFlag.Capture |
					SupportedMethodFlag.Void;

			this.merchantID = merchantID;
			this.merchantKey = merchantKey;
			Timeout = timeout;

			gatewayUrl = "https://api.ppe.sagepm.uk/rest/v1/transactions/";

			// ServicePointManager.SecurityProtocol is process-wide, so constructing any instance
			// limits every HttpWebRequest in the application domain to TLS 1.1 or 1.2, replacing
			// whatever was set before.
			ServicePointManager.SecurityProtocol =
				SecurityProtocolType.Tls11 |
				SecurityProtocolType.Tls12;
		}

		/// <summary>
		/// Invoice is not supported. This method always returns a successful response.
		/// </summary>
		public override InvoiceResponse Invoice(InvoiceRequest request)
		{
			return new InvoiceResponse()
			{
				ResponseCode = ResponseCodeType.Success
			};
		}

		/// <summary>
		/// Sends a card, or a vaulted payment, to the transactions endpoint and fills the response
		/// from the flat JSON reply.
		/// </summary>
		public override AuthorizationResponse Authorize(AuthorizationRequest request)
		{
			JavaScriptSerializer jsonHandler = new JavaScriptSerializer();
			AuthorizationResponse response = new AuthorizationResponse();

			try
			{
				// Builds the body. It carries card details when PaymentNumber is empty, otherwise
				// a vault Read of that number, and the unused branch serializes as null. Region
				// drops the subdivision code's first three characters, so "US-CA" becomes "CA",
				// and a code shorter than three throws. Expiry is the two-digit month plus the
				// year from its third digit on: month 7, year 2027 give "0727". On the card path a
				// null ExpiryMonth or ExpiryYear throws into the general catch. The amount is
				// rounded to two places and written with the invariant culture, so its decimal
				// separator is a period.
				var jsonContent = jsonHandler.Serialize(new
				{
					transaction = new
					{
						orderNumber = request.OrderID,

						amounts = new
						{
							amount = Math.Round(request.Amount, 2).ToString(CultureInfo.InvariantCulture)
						},

						billingDetails = new
						{
							name = request.BillingFirstName + " " + request.BillingLastName,
							address1 = request.BillingStreetSingleLine,
							city = request.BillingCity,
							region = string.IsNullOrEmpty(request.BillingSubdivisionCode) ? "" : request.BillingSubdivisionCode.Substring(3),
							postalCode = request.BillingPostalCode,
							country = request.BillingCountryCode
						},

						card = string.IsNullOrEmpty(request.PaymentNumber) ? new
						{
							number = request.CreditCardNumber,
							expiryDate = request.ExpiryMonth.Value.ToString("00") + request.ExpiryYear.Value.ToString().Substring(2),
							cvv = request.Cvv
						} :
						null
					},

					vault = string.IsNullOrEmpty(request.PaymentNumber) ? null :
					new
					{
						paymentNumber = request.PaymentNumber,
						operation = "Read"
					}
				});

				// Seconds since the Unix epoch; TotalSeconds is a double, so the string keeps its
				// fractional part and follows the current culture because ToString() gets no
				// provider.
				TimeSpan t = DateTime.UtcNow - new DateTime(1970, 1, 1);
				string timeStamp = t.TotalSeconds.ToString();
				// The nonce is the same string as the timestamp, so that value appears twice in
				// the signed text and in two headers.
				string nonce = timeStamp;
				// The query string is part of the signed URI, so the string passed to
				// WebRequest.Create and the one in clearHash must stay identical.
				string resourceAbsoluteUri = gatewayUrl + "?includePaymentMethod=true";
				string contentType = "application/json";

				// Plain concatenation with no separators, in the order method, URI, body, merchant
				// ID, nonce, timestamp; reordering or altering any part, or changing the body
				// after this point, changes the signature.
				string clearHash = "POST" + resourceAbsoluteUri + jsonContent + merchantID + nonce + timeStamp;

				byte[] keyByte = new ASCIIEncoding().GetBytes(clientSecret);
				byte[] value = new ASCIIEncoding().GetBytes(clearHash);

				// HMAC-SHA512 yields 64 bytes, which Base64 turns into an 88-character string for
				// the hash header.
				HMACSHA512 hmacSHA256 = new HMACSHA512(keyByte);
				byte[] hashValue = hmacSHA256.ComputeHash(value);
				string hmacInHex = Convert.ToBase64String(hashValue);

				HttpWebRequest httpWebRequest;

				httpWebRequest = (HttpWebRequest)WebRequest.Create(resourceAbsoluteUri);

				httpWebRequest.Method = "POST";
				// Apart from Content-Type these header names are the gateway's own; nonce,
				// timestamp and hash must carry the exact strings used to build clearHash.
				httpWebRequest.Headers["clientId"] = clientID;
				httpWebRequest.Headers["merchantId"] = merchantID;
				httpWebRequest.Headers["apikey"] = merchantKey;
				httpWebRequest.Headers["nonce"] = nonce;
				httpWebRequest.Headers["timestamp"] = timeStamp;
				httpWebRequest.Headers["hash"] = hmacInHex;
				httpWebRequest.ContentType = contentType;

				// The body bytes use the same ASCII encoding as the signed message, and
				// ContentLength has to be set before the request stream is opened.
				byte[] data = Encoding.ASCII.GetBytes(jsonContent);
				httpWebRequest.ContentLength = data.Length;

				// Closing the request stream finishes the upload before GetResponse is called.
				Stream requestStream = httpWebRequest.GetRequestStream();
				requestStream.Write(data, 0, data.Length);
				requestStream.Close();

				// GetResponse throws WebException for HTTP error statuses and for connection
				// failures, so only successful replies reach the parsing below.
				HttpWebResponse httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();
				Stream responseStream = httpResponse.GetResponseStream();
				string responseString = new StreamReader(responseStream).ReadToEnd();

				// Every top-level value is read as text, and each key read below must be present.
				// Otherwise the exception lands in the general catch.
				Dictionary<string, string> respond = new Dictionary<string, string>();
				foreach (KeyValuePair<string, object> entry in jsonHandler.Deserialize<Dictionary<string, object>>(responseString))
				{
					respond[entry.Key] = Convert.ToString(entry.Value, CultureInfo.InvariantCulture);
				}

				// Only the exact, case-sensitive text PASSED counts as success; any other status
				// gives Failed with no codes or reference set.
				if (respond["status"] == "PASSED")
				{
					response.ResponseCode = ResponseCodeType.Success;
					// AuthorizationCode takes the gateway's statusCode and ReferenceID its
					// paymentNumber; Capture, Refund and Void build their URLs from a request's
					// ReferenceID.
					response.AuthorizationCode = respond["statusCode"];
					response.ReferenceID = respond["paymentNumber"];

					// CVV: Y is Match, P is NotAvailable, and anything else, including an empty
					// string, is NoMatch.
					switch (respond["cvvResult"])
					{
						case "Y":
							response.CvvResponseCode = CvvResponseCodeType.Match;
							break;
						case "P":
							response.CvvResponseCode = CvvResponseCodeType.NotAvailable;
							break;
						default:
							response.CvvResponseCode = CvvResponseCodeType.NoMatch;
							break;
					}

					// AVS: M or Y mean an exact match, P postal code only, F or B address only;
					// any other letter, such as N, falls to NoMatch.
					switch (respond["avsResult"])
					{
						case "M":
						case "Y":
							response.AvsResponseCode = AvsResponseCodeType.ExactMatch;
							break;
						case "P":
							response.AvsResponseCode = AvsResponseCodeType.PostalCodeMatchOnly;
							break;
						case "F":
						case "B":
							response.AvsResponseCode = AvsResponseCodeType.AddressMatchOnly;
							break;
						default:
							response.AvsResponseCode = AvsResponseCodeType.NoMatch;
							break;
					}
				}
				else
				{
					response.ResponseCode = ResponseCodeType.Failed;
				}

				// Set on both outcomes; if statusMessage is absent the lookup throws, and the
				// general catch replaces the Success or Failed code already set with Exception.
				response.Message = respond["statusMessage"];
				response.DetailedResponse = responseString;
			}
			catch (WebException e)
			{
				// Error covers both HTTP error replies and failures that produced no reply at all.
				response.ResponseCode = ResponseCodeType.Error;

				try
				{
					// When the exception carries no response, e.Response is null and the throw
					// here is swallowed, leaving Message and DetailedResponse unset.
					String responseString = new StreamReader(e.Response.GetResponseStream()).ReadToEnd();
					// The error body has to be a flat object with string values holding errorName
					// and errorMessage, or the inner catch discards it; errorName X with
					// errorMessage Y gives "X -> Y".
					Dictionary<string, string> result = jsonHandler.Deserialize<Dictionary<string, string>>(responseString);
					response.Message = result["errorName"] + " -> " + result["errorMessage"];
					response.DetailedResponse = responseString;
				}
				catch
				{

				}
			}
			catch (Exception e)
			{
				// Reached by the expiry, subdivision-code or missing-key failures above and by
				// malformed reply JSON.
				response.ResponseCode = ResponseCodeType.Exception;
				response.Message = e.Message;
			}

			return response;
		}

		/// <summary>
		/// Same body, endpoint, signing and reply handling as Authorize; the only mapping
		/// difference is that no AuthorizationCode is set.
		/// </summary>
		public override PurchaseResponse Purchase(PurchaseRequest request)
		{
			JavaScriptSerializer jsonHandler = new JavaScriptSerializer();
			PurchaseResponse response = new PurchaseResponse();

			try
			{
				// Card or vault branch is chosen by PaymentNumber exactly as in Authorize, with
				// the same region and expiry derivations and the same failure cases.
				var jsonContent = jsonHandler.Serialize(new
				{
					transaction = new
					{
						orderNumber = request.OrderID,

						amounts = new
						{
							amount = Math.Round(request.Amount, 2).ToString(CultureInfo.InvariantCulture)
						},

						billingDetails = new
						{
							name = request.BillingFirstName + " " + request.BillingLastName,
							address1 = request.BillingStreetSingleLine,
							city = request.BillingCity,
							region = string.IsNullOrEmpty(request.BillingSubdivisionCode) ? "" : request.BillingSubdivisionCode.Substring(3),
							postalCode = request.BillingPostalCode,
							country = request.BillingCountryCode
						},

						card = string.IsNullOrEmpty(request.PaymentNumber) ? new
						{
							number = request.CreditCardNumber,
							expiryDate = request.ExpiryMonth.Value.ToString("00") + request.ExpiryYear.Value.ToString().Substring(2),
							cvv = request.Cvv
						} :
						null
					},

					vault = string.IsNullOrEmpty(request.PaymentNumber) ? null : new
					{
						paymentNumber = request.PaymentNumber,
						operation = "Read"
					}
				});

				// The timestamp doubles as the nonce, and both go into the signature.
				TimeSpan t = DateTime.UtcNow - new DateTime(1970, 1, 1);
				string timeStamp = t.TotalSeconds.ToString();
				string nonce = timeStamp;
				string resourceAbsoluteUri = gatewayUrl + "?includePaymentMethod=true";
				string contentType = "application/json";

				// Same signed layout as Authorize, query string included.
				string clearHash = "POST" + resourceAbsoluteUri + jsonContent + merchantID + nonce + timeStamp;

				byte[] keyByte = new ASCIIEncoding().GetBytes(clientSecret);
				byte[] value = new ASCIIEncoding().GetBytes(clearHash);

				HMACSHA512 hmacSHA256 = new HMACSHA512(keyByte);
				byte[] hashValue = hmacSHA256.ComputeHash(value);
				string hmacInHex = Convert.ToBase64String(hashValue);

				HttpWebRequest httpWebRequest;

				httpWebRequest = (HttpWebRequest)WebRequest.Create(resourceAbsoluteUri);

				httpWebRequest.Method = "POST";
				httpWebRequest.Headers["clientId"] = clientID;
				httpWebRequest.Headers["merchantId"] = merchantID;
				httpWebRequest.Headers["apikey"] = merchantKey;
				httpWebRequest.Headers["nonce"] = nonce;
				httpWebRequest.Headers["timestamp"] = timeStamp;
				httpWebRequest.Headers["hash"] = hmacInHex;
				httpWebRequest.ContentType = contentType;

				byte[] data = Encoding.ASCII.GetBytes(jsonContent);
				httpWebRequest.ContentLength = data.Length;

				Stream requestStream = httpWebRequest.GetRequestStream();
				requestStream.Write(data, 0, data.Length);
				requestStream.Close();

				HttpWebResponse httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();
				Stream responseStream = httpResponse.GetResponseStream();
				string responseString = new StreamReader(responseStream).ReadToEnd();

				// Each top-level value becomes invariant-culture text, so numbers and booleans are
				// compared as text; a JSON true, for instance, becomes "True".
				Dictionary<string, string> respond = new Dictionary<string, string>();
				foreach (KeyValuePair<string, object> entry in jsonHandler.Deserialize<Dictionary<string, object>>(responseString))
				{
					respond[entry.Key] = Convert.ToString(entry.Value, CultureInfo.InvariantCulture);
				}

				// Anything but PASSED is Failed, with no ReferenceID or verification codes.
				if (respond["status"] == "PASSED")
				{
					response.ResponseCode = ResponseCodeType.Success;
					// ReferenceID is the gateway's paymentNumber, not a value from the request.
					response.ReferenceID = respond["paymentNumber"];

					switch (respond["cvvResult"])
					{
						case "Y":
							response.CvvResponseCode = CvvResponseCodeType.Match;
							break;
						case "P":
							response.CvvResponseCode = CvvResponseCodeType.NotAvailable;
							break;
						default:
							response.CvvResponseCode = CvvResponseCodeType.NoMatch;
							break;
					}

					// Same AVS letter mapping as Authorize: M or Y exact, P postal only, F or B
					// address only, else NoMatch.
					switch (respond["avsResult"])
					{
						case "M":
						case "Y":
							response.AvsResponseCode = AvsResponseCodeType.ExactMatch;
							break;
						case "P":
							response.AvsResponseCode = AvsResponseCodeType.PostalCodeMatchOnly;
							break;
						case "F":
						case "B":
							response.AvsResponseCode = AvsResponseCodeType.AddressMatchOnly;
							break;
						default:
							response.AvsResponseCode = AvsResponseCodeType.NoMatch;
							break;
					}
				}
				else
				{
					response.ResponseCode = ResponseCodeType.Failed;
				}

				// Read after the branch, so a reply without statusMessage turns an already decided
				// result into Exception.
				response.Message = respond["statusMessage"];
				response.DetailedResponse = responseString;
			}
			catch (WebException e)
			{
				// A failed read of the error body leaves only this code, as in the other
				// operations.
				response.ResponseCode = ResponseCodeType.Error;

				try
				{
					String responseString = new StreamReader(e.Response.GetResponseStream()).ReadToEnd();
					Dictionary<string, string> result = jsonHandler.Deserialize<Dictionary<string, string>>(responseString);
					response.Message = result["errorName"] + " -> " + result["errorMessage"];
					response.DetailedResponse = responseString;
				}
				catch
				{

				}
			}
			catch (Exception e)
			{
				response.ResponseCode = ResponseCodeType.Exception;
				response.Message = e.Message;
			}

			return response;
		}

		/// <summary>
		/// Posts the refund amount to refund/ followed by the request's ReferenceID and judges the
		/// reply's status text.
		/// </summary>
		public override RefundResponse Refund(RefundRequest request)
		{
			JavaScriptSerializer jsonHandler = new JavaScriptSerializer();
			RefundResponse response = new RefundResponse();

			try
			{
				// The body is only a top-level total, rounded to two places with invariant
				// formatting; Capture, by contrast, wraps its amount in a transaction object.
				var jsonContent = jsonHandler.Serialize(new
				{
					total = Math.Round(request.Amount, 2).ToString(CultureInfo.InvariantCulture)
				});

				TimeSpan t = DateTime.UtcNow - new DateTime(1970, 1, 1);
				string timeStamp = t.TotalSeconds.ToString();
				string nonce = timeStamp;
				// ReferenceID is appended as given, and the resulting URI is what gets signed; an
				// empty ReferenceID posts to refund/ itself.
				string resourceAbsoluteUri = gatewayUrl + "refund/" + request.ReferenceID;
				string contentType = "application/json";

				string clearHash = "POST" + resourceAbsoluteUri + jsonContent + merchantID + nonce + timeStamp;

				byte[] keyByte = new ASCIIEncoding().GetBytes(clientSecret);
				byte[] value = new ASCIIEncoding().GetBytes(clearHash);

				HMACSHA512 hmacSHA256 = new HMACSHA512(keyByte);
				byte[] hashValue = hmacSHA256.ComputeHash(value);
				string hmacInHex = Convert.ToBase64String(hashValue);

				HttpWebRequest httpWebRequest;

				httpWebRequest = (HttpWebRequest)WebRequest.Create(resourceAbsoluteUri);

				httpWebRequest.Method = "POST";
				httpWebRequest.Headers["clientId"] = clientID;
				httpWebRequest.Headers["merchantId"] = merchantID;
				httpWebRequest.Headers["apikey"] = merchantKey;
				httpWebRequest.Headers["nonce"] = nonce;
				httpWebRequest.Headers["timestamp"] = timeStamp;
				httpWebRequest.Headers["hash"] = hmacInHex;
				httpWebRequest.ContentType = contentType;

				byte[] data = Encoding.ASCII.GetBytes(jsonContent);
				httpWebRequest.ContentLength = data.Length;

				Stream requestStream = httpWebRequest.GetRequestStream();
				requestStream.Write(data, 0, data.Length);
				requestStream.Close();

				HttpWebResponse httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();
				Stream responseStream = httpResponse.GetResponseStream();
				string responseString = new StreamReader(responseStream).ReadToEnd();

				// Unlike Authorize, the reply is read directly as a string-valued dictionary
				// rather than converting values one at a time.
				Dictionary<string, string> respond = jsonHandler.Deserialize<Dictionary<string, string>>(responseString);

				// PASSED gives Success with the gateway's paymentNumber as ReferenceID; any other
				// status gives Failed.
				if (respond["status"] == "PASSED")
				{
					response.ResponseCode = ResponseCodeType.Success;
					response.ReferenceID = respond["paymentNumber"];
				}
				else
				{
					response.ResponseCode = ResponseCodeType.Failed;
				}

				// statusMessage has to be present on either path, or the general catch reports
				// Exception instead.
				response.Message = respond["statusMessage"];
				response.DetailedResponse = responseString;
			}
			catch (WebException e)
			{
				response.ResponseCode = ResponseCodeType.Error;

				try
				{
					String responseString = new StreamReader(e.Response.GetResponseStream()).ReadToEnd();
					Dictionary<string, string> result = jsonHandler.Deserialize<Dictionary<string, string>>(responseString);
					response.Message = result["errorName"] + " -> " + result["errorMessage"];
					response.DetailedResponse = responseString;
				}
				catch
				{

				}
			}
			catch (Exception e)
			{
				response.ResponseCode = ResponseCodeType.Exception;
				response.Message = e.Message;
			}

			return response;
		}

		/// <summary>
		/// Posts to capture/ followed by the request's ReferenceID, with the amount rounded
		/// to two places.
		/// </summary>
		public override CaptureResponse Capture(CaptureRequest request)
		{
			JavaScriptSerializer jsonHandler = new JavaScriptSerializer();
			CaptureResponse response = new CaptureResponse();

			try
			{
				// The amount sits under a transaction wrapper here, while Refund sends it as a
				// top-level total.
				var jsonContent = jsonHandler.Serialize(new
				{
					transaction = new
					{
						amount = Math.Round(request.Amount, 2).ToString(CultureInfo.InvariantCulture)
					}
				});

				TimeSpan t = DateTime.UtcNow - new DateTime(1970, 1, 1);
				string timeStamp = t.TotalSeconds.ToString();
				string nonce = timeStamp;
				string resourceAbsoluteUri = gatewayUrl + "capture/" + request.ReferenceID;
				string contentType = "application/json";

				// The signed URI includes ReferenceID, so it must match the string passed to
				// WebRequest.Create exactly.
				string clearHash = "POST" + resourceAbsoluteUri + jsonContent + merchantID + nonce + timeStamp;

				byte[] keyByte = new ASCIIEncoding().GetBytes(clientSecret);
				byte[] value = new ASCIIEncoding().GetBytes(clearHash);

				HMACSHA512 hmacSHA256 = new HMACSHA512(keyByte);
				byte[] hashValue = hmacSHA256.ComputeHash(value);
				string hmacInHex = Convert.ToBase64String(hashValue);

				HttpWebRequest httpWebRequest;

				httpWebRequest = (HttpWebRequest)WebRequest.Create(resourceAbsoluteUri);

				httpWebRequest.Method = "POST";
				httpWebRequest.Headers["clientId"] = clientID;
				httpWebRequest.Headers["merchantId"] = merchantID;
				httpWebRequest.Headers["apikey"] = merchantKey;
				httpWebRequest.Headers["nonce"] = nonce;
				httpWebRequest.Headers["timestamp"] = timeStamp;
				httpWebRequest.Headers["hash"] = hmacInHex;
				httpWebRequest.ContentType = contentType;

				byte[] data = Encoding.ASCII.GetBytes(jsonContent);
				httpWebRequest.ContentLength = data.Length;

				Stream requestStream = httpWebRequest.GetRequestStream();
				requestStream.Write(data, 0, data.Length);
				requestStream.Close();

				HttpWebResponse httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();
				Stream responseStream = httpResponse.GetResponseStream();
				string responseString = new StreamReader(responseStream).ReadToEnd();

				// Success depends only on GetResponse returning without a WebException; the reply
				// body is kept in DetailedResponse but never inspected, and Message stays unset.
				response.ResponseCode = ResponseCodeType.Success;
				// Echoes the request's ReferenceID rather than anything from the reply.
				response.ReferenceID = request.ReferenceID;
				response.DetailedResponse = responseString;
			}
			catch (WebException e)
			{
				response.ResponseCode = ResponseCodeType.Error;

				try
				{
					String responseString = new StreamReader(e.Response.GetResponseStream()).ReadToEnd();
					Dictionary<string, string> result = jsonHandler.Deserialize<Dictionary<string, string>>(responseString);
					response.Message = result["errorName"] + " -> " + result["errorMessage"];
					response.DetailedResponse = responseString;
				}
				catch
				{

				}
			}
			catch (Exception e)
			{
				response.ResponseCode = ResponseCodeType.Exception;
				response.Message = e.Message;
			}

			return response;
		}

		/// <summary>
		/// Cancels the transaction named by ReferenceID by posting an empty JSON object to cancel/
		/// plus that reference.
		/// </summary>
		public override VoidResponse Void(VoidRequest request)
		{
			JavaScriptSerializer jsonHandler = new JavaScriptSerializer();
			VoidResponse response = new VoidResponse();

			try
			{
				// An anonymous type with no members serializes to {}, and those two characters are
				// both signed and sent, giving a ContentLength of 2.
				var jsonContent = jsonHandler.Serialize(new
				{
				});

				TimeSpan t = DateTime.UtcNow - new DateTime(1970, 1, 1);
				string timeStamp = t.TotalSeconds.ToString();
				string nonce = timeStamp;
				string resourceAbsoluteUri = gatewayUrl + "cancel/" + request.ReferenceID;
				string contentType = "application/json";

				string clearHash = "POST" + resourceAbsoluteUri + jsonContent + merchantID + nonce + timeStamp;

				byte[] keyByte = new ASCIIEncoding().GetBytes(clientSecret);
				byte[] value = new ASCIIEncoding().GetBytes(clearHash);

				HMACSHA512 hmacSHA256 = new HMACSHA512(keyByte);
				byte[] hashValue = hmacSHA256.ComputeHash(value);
				string hmacInHex = Convert.ToBase64String(hashValue);

				HttpWebRequest httpWebRequest;

				httpWebRequest = (HttpWebRequest)WebRequest.Create(resourceAbsoluteUri);

				httpWebRequest.Method = "POST";
				httpWebRequest.Headers["clientId"] = clientID;
				httpWebRequest.Headers["merchantId"] = merchantID;
				httpWebRequest.Headers["apikey"] = merchantKey;
				httpWebRequest.Headers["nonce"] = nonce;
				httpWebRequest.Headers["timestamp"] = timeStamp;
				httpWebRequest.Headers["hash"] = hmacInHex;
				httpWebRequest.ContentType = contentType;

				byte[] data = Encoding.ASCII.GetBytes(jsonContent);
				httpWebRequest.ContentLength = data.Length;

				Stream requestStream = httpWebRequest.GetRequestStream();
				requestStream.Write(data, 0, data.Length);
				requestStream.Close();

				HttpWebResponse httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();
				Stream responseStream = httpResponse.GetResponseStream();
				string responseString = new StreamReader(responseStream).ReadToEnd();

				// As in Capture, any non-error HTTP status counts as Success; the reply is not
				// parsed and ReferenceID is not set.
				response.ResponseCode = ResponseCodeType.Success;
				response.DetailedResponse = responseString;
			}
			catch (WebException e)
			{
				response.ResponseCode = ResponseCodeType.Error;

				try
				{
					String responseString = new StreamReader(e.Response.GetResponseStream()).ReadToEnd();
					Dictionary<string, string> result = jsonHandler.Deserialize<Dictionary<string, string>>(responseString);
					response.Message = result["errorName"] + " -> " + result["errorMessage"];
					response.DetailedResponse = responseString;
				}
				catch
				{

				}
			}
			catch (Exception e)
			{
				response.ResponseCode = ResponseCodeType.Exception;
				response.Message = e.Message;
			}

			return response;
		}

		/// <summary>
		/// Stores a card in the gateway vault and returns the vault's token as PaymentNumber.
		/// </summary>
		public override CreatePaymentResponse CreatePayment(CreatePaymentRequest request)
		{
			JavaScriptSerializer jsonHandler = new JavaScriptSerializer();
			CreatePaymentResponse response = new CreatePaymentResponse();

			try
			{
				// Only number and expiry are sent, with no CVV; expiry is built as in Authorize,
				// so month 12 and year 2030 give "1230", and a null month or year ends in
				// Exception.
				var jsonContent = jsonHandler.Serialize(new
				{
					card = new
					{
						number = request.CreditCardNumber,
						expiryDate = request.ExpiryMonth.Value.ToString("00") + request.ExpiryYear.Value.ToString().Substring(2)
					}
				});

				TimeSpan t = DateTime.UtcNow - new DateTime(1970, 1, 1);
				string timeStamp = t.TotalSeconds.ToString();
				string nonce = timeStamp;
				// The vault endpoint hangs off the transactions base URL, so the signed URI is
				// gatewayUrl followed by payment_methods/card.
				string resourceAbsoluteUri = gatewayUrl + "payment_methods/card";
				string contentType = "application/json";

				string clearHash = "POST" + resourceAbsoluteUri + jsonContent + merchantID + nonce + timeStamp;

				byte[] keyByte = new ASCIIEncoding().GetBytes(clientSecret);
				byte[] value = new ASCIIEncoding().GetBytes(clearHash);

				HMACSHA512 hmacSHA256 = new HMACSHA512(keyByte);
				byte[] hashValue = hmacSHA256.ComputeHash(value);
				string hmacInHex = Convert.ToBase64String(hashValue);

				HttpWebRequest httpWebRequest;

				httpWebRequest = (HttpWebRequest)WebRequest.Create(resourceAbsoluteUri);

				httpWebRequest.Method = "POST";
				httpWebRequest.Headers["clientId"] = clientID;
				httpWebRequest.Headers["merchantId"] = merchantID;
				httpWebRequest.Headers["apikey"] = merchantKey;
				httpWebRequest.Headers["nonce"] = nonce;
				httpWebRequest.Headers["timestamp"] = timeStamp;
				httpWebRequest.Headers["hash"] = hmacInHex;
				httpWebRequest.ContentType = contentType;

				byte[] data = Encoding.ASCII.GetBytes(jsonContent);
				httpWebRequest.ContentLength = data.Length;

				Stream requestStream = httpWebRequest.GetRequestStream();
				requestStream.Write(data, 0, data.Length);
				requestStream.Close();

				HttpWebResponse httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();
				Stream responseStream = httpResponse.GetResponseStream();
				string responseString = new StreamReader(responseStream).ReadToEnd();

				// Unlike the transaction methods, the reply goes through a typed data contract; if
				// VaultResponse comes back null, the next dereference throws into the general
				// catch.
				SageTokenResponse jsonResult = DataContractSerializerUtil.JsonDeserialize<SageTokenResponse>(responseString);

				// Status has to be exactly PASSED, and the stored token comes from
				// VaultResponse.Data.
				if (jsonResult.VaultResponse.Status == "PASSED")
				{
					response.ResponseCode = ResponseCodeType.Success;
					response.PaymentNumber = jsonResult.VaultResponse.Data;
				}
				else
				{
					response.ResponseCode = ResponseCodeType.Failed;
				}

				// Message is never set on this path, so callers get only the code and the raw
				// reply.
				response.DetailedResponse = responseString;
			}
			catch (WebException e)
			{
				response.ResponseCode = ResponseCodeType.Error;

				try
				{
					String responseString = new StreamReader(e.Response.GetResponseStream()).ReadToEnd();
					Dictionary<string, string> result = jsonHandler.Deserialize<Dictionary<string, string>>(responseString);
					response.Message = result["errorName"] + " -> " + result["errorMessage"];
					response.DetailedResponse = responseString;
				}
				catch
				{

				}
			}
			catch (Exception e)
			{
				response.ResponseCode = ResponseCodeType.Exception;
				response.Message = e.Message;
			}

			return response;
		}

		/// <summary>
		/// Replaces the card details stored under PaymentNumber with a PUT to payment_methods/card/
		/// plus that number.
		/// </summary>
		public override UpdatePaymentResponse UpdatePayment(UpdatePaymentRequest request)
		{
			JavaScriptSerializer jsonHandler = new JavaScriptSerializer();
			UpdatePaymentResponse response = new UpdatePaymentResponse();

			try
			{
				// Same card body as CreatePayment: number and two-digit month plus two-digit year,
				// no CVV.
				var jsonContent = jsonHandler.Serialize(new
				{
					card = new
					{
						number = request.CreditCardNumber,
						expiryDate = request.ExpiryMonth.Value.ToString("00") + request.ExpiryYear.Value.ToString().Substring(2)
					}
				});

				TimeSpan t = DateTime.UtcNow - new DateTime(1970, 1, 1);
				string timeStamp = t.TotalSeconds.ToString();
				string nonce = timeStamp;
				string resourceAbsoluteUri = gatewayUrl + "payment_methods/card/" + request.PaymentNumber;
				string contentType = "application/json";

				// The signed text starts with PUT because the Method set below is PUT; the two
				// must change together or the signature no longer describes the request.
				string clearHash = "PUT" + resourceAbsoluteUri + jsonContent + merchantID + nonce + timeStamp;

				byte[] keyByte = new ASCIIEncoding().GetBytes(clientSecret);
				byte[] value = new ASCIIEncoding().GetBytes(clearHash);

				HMACSHA512 hmacSHA256 = new HMACSHA512(keyByte);
				byte[] hashValue = hmacSHA256.ComputeHash(value);
				string hmacInHex = Convert.ToBase64String(hashValue);

				HttpWebRequest httpWebRequest;

				httpWebRequest = (HttpWebRequest)WebRequest.Create(resourceAbsoluteUri);

				httpWebRequest.Method = "PUT";
				httpWebRequest.Headers["clientId"] = clientID;
				httpWebRequest.Headers["merchantId"] = merchantID;
				httpWebRequest.Headers["apikey"] = merchantKey;
				httpWebRequest.Headers["nonce"] = nonce;
				httpWebRequest.Headers["timestamp"] = timeStamp;
				httpWebRequest.Headers["hash"] = hmacInHex;
				httpWebRequest.ContentType = contentType;

				byte[] data = Encoding.ASCII.GetBytes(jsonContent);
				httpWebRequest.ContentLength = data.Length;

				Stream requestStream = httpWebRequest.GetRequestStream();
				requestStream.Write(data, 0, data.Length);
				requestStream.Close();

				HttpWebResponse httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();
				Stream responseStream = httpResponse.GetResponseStream();
				string responseString = new StreamReader(responseStream).ReadToEnd();

				SageTokenResponse jsonResult = DataContractSerializerUtil.JsonDeserialize<SageTokenResponse>(responseString);

				// Success here requires the status UPDATED instead of PASSED, and PaymentNumber is
				// taken from the reply, not copied from the request.
				if (jsonResult.VaultResponse.Status == "UPDATED")
				{
					response.ResponseCode = ResponseCodeType.Success;
					response.PaymentNumber = jsonResult.VaultResponse.Data;
				}
				else
				{
					response.ResponseCode = ResponseCodeType.Failed;
				}

				response.DetailedResponse = responseString;
			}
			catch (WebException e)
			{
				response.ResponseCode = ResponseCodeType.Error;

				try
				{
					String responseString = new StreamReader(e.Response.GetResponseStream()).ReadToEnd();
					Dictionary<string, string> result = jsonHandler.Deserialize<Dictionary<string, string>>(responseString);
					response.Message = result["errorName"] + " -> " + result["errorMessage"];
					response.DetailedResponse = responseString;
				}
				catch
				{

				}
			}
			catch (Exception e)
			{
				response.ResponseCode = ResponseCodeType.Exception;
				response.Message = e.Message;
			}

			return response;
		}

		/// <summary>
		/// Removes the stored card named by PaymentNumber with a DELETE that still carries a signed
		/// {} body.
		/// </summary>
		public override DeletePaymentResponse DeletePayment(DeletePaymentRequest request)
		{
			JavaScriptSerializer jsonHandler = new JavaScriptSerializer();
			DeletePaymentResponse response = new DeletePaymentResponse();

			try
			{
				var jsonContent = jsonHandler.Serialize(new
				{
				});

				TimeSpan t = DateTime.UtcNow - new DateTime(1970, 1, 1);
				string timeStamp = t.TotalSeconds.ToString();
				string nonce = timeStamp;
				string resourceAbsoluteUri = gatewayUrl + "payment_methods/card/" + request.PaymentNumber;
				string contentType = "application/json";

				// DELETE leads the signed text and must stay in step with the HTTP method set
				// below.
				string clearHash = "DELETE" + resourceAbsoluteUri + jsonContent + merchantID + nonce + timeStamp;

				byte[] keyByte = new ASCIIEncoding().GetBytes(clientSecret);
				byte[] value = new ASCIIEncoding().GetBytes(clearHash);

				HMACSHA512 hmacSHA256 = new HMACSHA512(keyByte);
				byte[] hashValue = hmacSHA256.ComputeHash(value);
				string hmacInHex = Convert.ToBase64String(hashValue);

				HttpWebRequest httpWebRequest;

				httpWebRequest = (HttpWebRequest)WebRequest.Create(resourceAbsoluteUri);

				httpWebRequest.Method = "DELETE";
				httpWebRequest.Headers["clientId"] = clientID;
				httpWebRequest.Headers["merchantId"] = merchantID;
				httpWebRequest.Headers["apikey"] = merchantKey;
				httpWebRequest.Headers["nonce"] = nonce;
				httpWebRequest.Headers["timestamp"] = timeStamp;
				httpWebRequest.Headers["hash"] = hmacInHex;
				httpWebRequest.ContentType = contentType;

				// The {} body is written even for DELETE, so the bytes on the wire are the ones
				// included in the signature.
				byte[] data = Encoding.ASCII.GetBytes(jsonContent);
				httpWebRequest.ContentLength = data.Length;

				Stream requestStream = httpWebRequest.GetRequestStream();
				requestStream.Write(data, 0, data.Length);
				requestStream.Close();

				HttpWebResponse httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();
				Stream responseStream = httpResponse.GetResponseStream();
				string responseString = new StreamReader(responseStream).ReadToEnd();

				SageTokenResponse jsonResult = DataContractSerializerUtil.JsonDeserialize<SageTokenResponse>(responseString);

				// Only DELETED counts as success; no PaymentNumber is returned on either path.
				if (jsonResult.VaultResponse.Status == "DELETED")
				{
					response.ResponseCode = ResponseCodeType.Success;
				}
				else
				{
					response.ResponseCode = ResponseCodeType.Failed;
				}

				response.DetailedResponse = responseString;
			}
			catch (WebException e)
			{
				// Same handling as the other operations: Error code, plus "errorName ->
				// errorMessage" when the error body parses.
				response.ResponseCode = ResponseCodeType.Error;

				try
				{
					String responseString = new StreamReader(e.Response.GetResponseStream()).ReadToEnd();
					Dictionary<string, string> result = jsonHandler.Deserialize<Dictionary<string, string>>(responseString);
					response.Message = result["errorName"] + " -> " + result["errorMessage"];
					response.DetailedResponse = responseString;
				}
				catch
				{

				}
			}
			catch (Exception e)
			{
				response.ResponseCode = ResponseCodeType.Exception;
				response.Message = e.Message;
			}

			return response;
		}
	}
}
