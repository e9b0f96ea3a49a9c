/*
 * Connects the shared fraud-processor interface to the Sift Science REST API. TrackPage returns a
 * browser script. Labelling, order events and score lookups each build a request, send it through
 * NetUtil with the stored timeout, and copy the reply into the caller's response object. The three
 * HTTP methods handle errors the same way: a WebException gives Failed and the error body is
 * parsed for a message, while any other exception gives Error. The label and score URLs are built
 * from gatewayUrl by dropping its last path segment, so that segment must sit directly under the
 * API root.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using System.Xml.Linq;
using Fenrotor.Globalization;
using Fenrotor.Net;
using Fenrotor.Runtime.Serialization;

namespace Fenrotor.Risk.Fraud.SiftScience
{
	public class SiftScienceProcessor : Processor
	{
		/// <summary>
		/// Holds the events endpoint; the label and score methods cut it at its last '/' to reach
		/// the API root.
		/// </summary>
		private string gatewayUrl;
		private string apiKey;
		/// <summary>
		/// Account key written into the browser script; when it is empty, TrackPage returns no
		/// script at all.
		/// </summary>
		private string javascriptSnippetKey;

		/// <summary>
		/// Passes empty keys, so TrackPage emits nothing and every API call sends an empty api_key.
		/// </summary>
		public SiftScienceProcessor()
			: this("", "")
		{
		}

		public SiftScienceProcessor(string apiKey, string javascriptSnippetKey)
			: this(apiKey, javascriptSnippetKey, 30000)
		{
		}

		/// <summary>
		/// Sets the supported-method flags, endpoint, credentials and timeout that every later call
		/// reads.
		/// </summary>
		public SiftScienceProcessor(string apiKey, string javascriptSnippetKey, int timeout)
		{
			this.gatewayUrl = "";
			this.apiKey = "";
			this.javascriptSnippetKey = "";
			this.SupportedMethods = SupportedMethodFlag.GetFraudScore | SupportedMethodFlag.LabelFraud | SupportedMethodFlag.RegisterOrderCompletedEvent | SupportedMethodFlag.TrackPage;
			this.gatewayUrl = "https://api.siftscience.com/v203/events";
			this.apiKey = apiKey;
			this.javascriptSnippetKey = javascriptSnippetKey;
			this.Timeout = timeout;
			// This assignment replaces the process-wide protocol set for all ServicePointManager
			// connections, not only this processor's, and runs again on each construction.
			ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
		}

		public override FraudPageResponse TrackPage(FraudPageRequest request)
		{
			FraudPageResponse response = new FraudPageResponse();
			response.ResponseCode = ResponseCodeType.Success;

			// The response reports Success even without a key; ClientScriptBlock is then left
			// unassigned.
			if (!string.IsNullOrEmpty(this.javascriptSnippetKey))
			{
				// The key and CustomerID are placed inside single-quoted JavaScript strings, and
				// CustomerID serves as the session id.
				response.ClientScriptBlock = "<script>" +
																		 "var _sift = _sift || [];" +
																		 "_sift.push(['_setAccount', '" + this.javascriptSnippetKey + "']);" +
																		 "_sift.push(['_setSessionId', '" + request.CustomerID + "']);" +
																		 "_sift.push(['_trackPageview']);" +
																		 "</script>";
			}

			return response;
		}

		public override FraudLabelResponse LabelFraud(FraudLabelRequest request)
		{
			FraudLabelResponse labelResponse = new FraudLabelResponse();

			try
			{
				// Labels sit at the API root beside /events. CustomerID is URL-encoded because it becomes a path segment. The key goes in the
				// query string and is also sent in the body.
				string url = gatewayUrl.Substring(0, gatewayUrl.LastIndexOf('/')) + string.Format("/users/{0}/labels", HttpUtility.UrlEncode(request.CustomerID));
				url += "?api_key=" + HttpUtility.UrlEncode(this.apiKey);

				SiftScienceLabelRequest labelRequest = new SiftScienceLabelRequest();
				labelRequest.APIKey = this.apiKey;
				labelRequest.Description = request.Description;
				labelRequest.IsBad = request.IsFraud;
				labelRequest.Reasons = new List<string>();

				// Each set flag adds its reason in this fixed order, so Payment plus Login sends
				// ["payment", "login"], and no flags sends an empty list.
				if (request.Reason.HasFlag(FraudReasonType.Payment))
				{
					labelRequest.Reasons.Add("payment");
				}

				if (request.Reason.HasFlag(FraudReasonType.OrderForm))
				{
					labelRequest.Reasons.Add("order_form");
				}

				if (request.Reason.HasFlag(FraudReasonType.Login))
				{
					labelRequest.Reasons.Add("login");
				}

				if (request.Reason.HasFlag(FraudReasonType.Customer))
				{
					labelRequest.Reasons.Add("customer_profile");
				}

				if (request.Reason.HasFlag(FraudReasonType.OrderHistory))
				{
					labelRequest.Reasons.Add("order_history");
				}

				if (request.Reason.HasFlag(FraudReasonType.Console))
				{
					labelRequest.Reasons.Add("manual_console");
				}

				string restResponse = NetUtil.HttpWebPost(url, DataContractSerializerUtil.JsonSerialize<SiftScienceLabelRequest>(labelRequest), this.Timeout);
				SiftScienceResponse siftScienceResponse = DataContractSerializerUtil.JsonDeserialize<SiftScienceResponse>(restResponse);
				// Success here means the POST returned without throwing; the body's error message
				// is still copied into Message, and the raw JSON is stored as text inside a
				// LabelFraudResponse element.
				labelResponse.ResponseCode = ResponseCodeType.Success;
				labelResponse.Message = siftScienceResponse.ErrorMessage;
				labelResponse.DetailedResponse = new XElement("LabelFraudResponse", restResponse).ToString();
			}
			catch (WebException ex)
			{
				labelResponse.ResponseCode = ResponseCodeType.Failed;

				try
				{
					string failedResponse = null;

					// A WebException can also come with no response, for example on a timeout;
					// ex.Response is then null, this line throws, and the inner catch records that
					// message while DetailedResponse stays unset. DetailedResponse is also left
					// unset when the error body is not valid JSON.
					using (StreamReader streamReader = new StreamReader(((HttpWebResponse)ex.Response).GetResponseStream(), Encoding.UTF8))
					{
						failedResponse = streamReader.ReadToEnd();
					}

					SiftScienceErrorResponse siftScienceErrorResponse = DataContractSerializerUtil.JsonDeserialize<SiftScienceErrorResponse>(failedResponse);
					labelResponse.DetailedResponse = new XElement("FailedReason", failedResponse).ToString();
					labelResponse.Message = siftScienceErrorResponse.ErrorMessage;
				}
				catch (Exception innerEx)
				{
					labelResponse.Message = innerEx.Message;
				}
			}
			catch (Exception ex)
			{
				// Any other failure, such as a serialization error, is reported as Error rather
				// than Failed.
				labelResponse.ResponseCode = ResponseCodeType.Error;
				labelResponse.Message = ex.Message;
			}

			return labelResponse;
		}

		public override FraudOrderCompletedEventResponse RegisterOrderCompletedEvent(FraudOrderCompletedEventRequest request)
		{
			FraudOrderCompletedEventResponse orderCompletedResponse = new FraudOrderCompletedEventResponse();

			try
			{
				// The order event goes to the events endpoint with return_score=false; scores are
				// fetched separately through GetFraudScore.
				string url = gatewayUrl + "?return_score=false";

				SiftScienceCreateOrderEventRequest orderRequest = new SiftScienceCreateOrderEventRequest();
				// Multiplying by 100 and then by 10000 scales the amount by one million before
				// rounding, so 12.34 becomes 12340000.
				orderRequest.Amount = (long)Math.Round(request.Amount * 100 * 10000);
				orderRequest.APIKey = this.apiKey;
				orderRequest.BillingAddress = new SiftScienceAddress();
				orderRequest.BillingAddress.Address1 = request.BillingStreet;
				orderRequest.BillingAddress.Address2 = request.BillingUnit;
				orderRequest.BillingAddress.City = request.BillingCity;
				orderRequest.BillingAddress.Country = request.BillingCountryCode;
				// First and last names are joined with a space, so a missing part leaves a stray
				// space.
				orderRequest.BillingAddress.Name = request.BillingFirstName + " " + request.BillingLastName;
				orderRequest.BillingAddress.Phone = request.BillingPhone;
				// Region holds the subdivision's name, not its code; an empty code gives an empty
				// string.
				orderRequest.BillingAddress.Region = string.IsNullOrEmpty(request.BillingSubdivisionCode) ? "" : Subdivision.GetSubdivisionByIsoCode(request.BillingSubdivisionCode).Name;
				// RegionInfo accepts a culture or region name such as en-US and throws
				// ArgumentException for an unknown one, which ends in the Error branch.
				orderRequest.CurrencyCode = new RegionInfo(request.CurrencyCultureCode).ISOCurrencySymbol;
				orderRequest.IP = request.CustomerIPAddress;
				orderRequest.Items = new List<SiftScienceItem>();
				
				foreach (OrderDetail orderDetail in request.OrderDetails)
				{
					SiftScienceItem orderItem = new SiftScienceItem();
					// Unit price is the line amount divided by quantity, scaled the same way: 30
					// over 3 gives 10, which becomes 10000000.
					orderItem.Price = (long)Math.Round((orderDetail.Amount / orderDetail.Quantity) * 100 * 10000);
					orderItem.ProductTitle = orderDetail.Product;
					orderItem.Quantity = orderDetail.Quantity;
					orderItem.SKU = orderDetail.SKU;
					orderRequest.Items.Add(orderItem);
				}

				orderRequest.OrderID = request.OrderID;
				orderRequest.PaymentMethods = new List<SiftSciencePaymentMethod>();

				foreach (Payment payment in request.Payments)
				{
					SiftSciencePaymentMethod paymentMethod = new SiftSciencePaymentMethod();

					// The number needs more than six characters. A 16-digit number gives its first
					// six and last four digits; anything shorter leaves both fields unset.
					if (!string.IsNullOrEmpty(payment.CreditCardNumber) && payment.CreditCardNumber.Length > 6)
					{
						paymentMethod.CardBin = payment.CreditCardNumber.Substring(0, 6);
						paymentMethod.CardLast4 = payment.CreditCardNumber.Substring(payment.CreditCardNumber.Length - 4);
					}

					// A gateway not listed here leaves PaymentGateway unset.
					switch (payment.PaymentGateway)
					{
						case PaymentGatewayType.Braintree:
							paymentMethod.PaymentGateway = "Braintree";
							break;
						case PaymentGatewayType.PayPal:
							paymentMethod.PaymentGateway = "PayPal";
							break;
						case PaymentGatewayType.Stripe:
							paymentMethod.PaymentGateway = "Stripe";
							break;
						case PaymentGatewayType.WorldPay:
							paymentMethod.PaymentGateway = "WorldPay";
							break;
					}

					// A payment method not listed here leaves PaymentType unset, and both Amex and
					// brand-specific cards get their own label instead of "Credit Card".
					switch (payment.PaymentMethod)
					{
						case PaymentMethodType.AmericanExpress:
							paymentMethod.PaymentType = "Amex";
							break;
						case PaymentMethodType.ByPhone:
							paymentMethod.PaymentType = "By Phone";
							break;
						case PaymentMethodType.Cash:
							paymentMethod.PaymentType = "Cash";
							break;
						case PaymentMethodType.CreditCard:
							paymentMethod.PaymentType = "Credit Card";
							break;
						case PaymentMethodType.GooglePayment:
							paymentMethod.PaymentType = "Google Payment";
							break;
						case PaymentMethodType.MasterCard:
							paymentMethod.PaymentType = "MasterCard";
							break;
						case PaymentMethodType.PayPalExpress:
							paymentMethod.PaymentType = "PayPal";
							break;
						case PaymentMethodType.Visa:
							paymentMethod.PaymentType = "Visa";
							break;
					}

					orderRequest.PaymentMethods.Add(paymentMethod);
				}

				// The session id is taken only when both the HTTP context and its session exist;
				// otherwise the field stays unset.
				if (request.SourceHttpContext != null && request.SourceHttpContext.Session != null)
				{
					orderRequest.SessionID = request.SourceHttpContext.Session.SessionID;
				}

				orderRequest.ShippingAddress = new SiftScienceAddress();
				orderRequest.ShippingAddress.Address1 = request.ShippingStreet;
				orderRequest.ShippingAddress.Address2 = request.ShippingUnit;
				orderRequest.ShippingAddress.City = request.ShippingCity;
				orderRequest.ShippingAddress.Country = request.ShippingCountryCode;
				orderRequest.ShippingAddress.Name = request.ShippingFirstName + " " + request.ShippingLastName;
				orderRequest.ShippingAddress.Phone = request.ShippingPhone;
				orderRequest.ShippingAddress.Region = string.IsNullOrEmpty(request.ShippingSubdivisionCode) ? "" : Subdivision.GetSubdivisionByIsoCode(request.ShippingSubdivisionCode).Name;
				// This event-type string tells the events endpoint which kind of event the body
				// describes.
				orderRequest.Type = "$create_order";
				orderRequest.UserEmail = request.BillingEmail;
				orderRequest.UserID = request.CustomerID;
				string restResponse = NetUtil.HttpWebPost(url, DataContractSerializerUtil.JsonSerialize<SiftScienceCreateOrderEventRequest>(orderRequest), this.Timeout);
				SiftScienceResponse siftScienceResponse = DataContractSerializerUtil.JsonDeserialize<SiftScienceResponse>(restResponse);
				orderCompletedResponse.ResponseCode = ResponseCodeType.Success;
				orderCompletedResponse.Message = siftScienceResponse.ErrorMessage;
				orderCompletedResponse.DetailedResponse = new XElement("OrderCompletedResponse", restResponse).ToString();
			}
			catch (WebException ex)
			{
				// Same error handling as LabelFraud: an HTTP error status gives Failed with the
				// parsed message, and a missing response leaves only the inner exception's
				// message.
				orderCompletedResponse.ResponseCode = ResponseCodeType.Failed;

				try
				{
					string failedResponse = null;

					using (StreamReader streamReader = new StreamReader(((HttpWebResponse)ex.Response).GetResponseStream(), Encoding.UTF8))
					{
						failedResponse = streamReader.ReadToEnd();
					}

					SiftScienceErrorResponse siftScienceErrorResponse = DataContractSerializerUtil.JsonDeserialize<SiftScienceErrorResponse>(failedResponse);
					orderCompletedResponse.DetailedResponse = new XElement("FailedReason", failedResponse).ToString();
					orderCompletedResponse.Message = siftScienceErrorResponse.ErrorMessage;
				}
				catch (Exception innerEx)
				{
					orderCompletedResponse.Message = innerEx.Message;
				}
			}
			catch (Exception ex)
			{
				orderCompletedResponse.ResponseCode = ResponseCodeType.Error;
				orderCompletedResponse.Message = ex.Message;
			}

			// Every outcome, failures included, waits one second before returning, so each call
			// takes at least that long.
			Thread.Sleep(1000);

			return orderCompletedResponse;
		}

		public override FraudScoreResponse GetFraudScore(FraudScoreRequest fraudScoreRequest)
		{
			FraudScoreResponse fraudScoreResponse = new FraudScoreResponse();

			try
			{
				// Replaces the events segment with /score/{id}; as this is a GET, the key travels
				// only in the query string.
				string url = gatewayUrl.Substring(0, gatewayUrl.LastIndexOf('/')) + string.Format("/score/{0}", HttpUtility.UrlEncode(fraudScoreRequest.CustomerID));
				url += "?api_key=" + HttpUtility.UrlEncode(this.apiKey);
				string restResponse = NetUtil.HttpWebGet(url, this.Timeout);
				SiftScienceScoreResponse siftScienceScoreResponse = DataContractSerializerUtil.JsonDeserialize<SiftScienceScoreResponse>(restResponse);
				fraudScoreResponse.Score = siftScienceScoreResponse.Score;
				// Maps the score onto an inverted percentage: 0.87 rounds to 87 and gives 13, so a
				// higher returned score produces a lower NormalizedScore.
				fraudScoreResponse.NormalizedScore = 100 - (int)Math.Round(siftScienceScoreResponse.Score * 100);
				fraudScoreResponse.ResponseCode = ResponseCodeType.Success;
				fraudScoreResponse.Message = siftScienceScoreResponse.ErrorMessage;
				fraudScoreResponse.DetailedResponse = new XElement("ScoreResponse", restResponse).ToString();
			}
			catch (WebException ex)
			{
				// Failed marks an HTTP-level error; Score and NormalizedScore keep their defaults
				// on this path and in the Error path below.
				fraudScoreResponse.ResponseCode = ResponseCodeType.Failed;

				try
				{
					string failedResponse = null;

					using (StreamReader streamReader = new StreamReader(((HttpWebResponse)ex.Response).GetResponseStream(), Encoding.UTF8))
					{
						failedResponse = streamReader.ReadToEnd();
					}

					SiftScienceErrorResponse siftScienceErrorResponse = DataContractSerializerUtil.JsonDeserialize<SiftScienceErrorResponse>(failedResponse);
					fraudScoreResponse.DetailedResponse = new XElement("FailedReason", failedResponse).ToString();
					fraudScoreResponse.Message = siftScienceErrorResponse.ErrorMessage;
				}
				catch (Exception innerEx)
				{
					fraudScoreResponse.Message = innerEx.Message;
				}
			}
			catch (Exception ex)
			{
				fraudScoreResponse.ResponseCode = ResponseCodeType.Error;
				fraudScoreResponse.Message = ex.Message;
			}

			return fraudScoreResponse;
		}
	}
}
