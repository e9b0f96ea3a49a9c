/*
 * Sends purchases and refunds to a card gateway as URL-encoded form posts, and turns its
 * pipe-delimited replies into the shared response types. Purchase and Refund each build a
 * NameValueCollection from the stored profile credentials and the request. They post it through
 * NetUtil.HttpWebPost with the base Timeout, split the reply on '|', and pass the fields to a
 * parser that maps field 0 to a response code. Exceptions raised inside their try blocks become a
 * Failure response that carries the exception message. Invoice makes no network call.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using Fenrotor.Net;
using System.Net;
using System.Web;
using System.Globalization;
using System.Xml.Linq;
using Fenrotor.Globalization;

namespace Fenrotor.Gateway.CashFlows
{
	public class CashFlowsRemoteAPIProcessor : Processor
	{
		private bool testMode;
		private string gatewayUrl = "",
			profileID = "",
			password = "";

		public CashFlowsRemoteAPIProcessor(bool testMode, string profileID, string password)
			: this(testMode, profileID, password, 30000)
		{ }
		/// <summary>
		/// Setting ServicePointManager.SecurityProtocol is process-wide, so building one processor
		/// limits later ServicePointManager connections in the whole process to TLS 1.2; the
		/// shorter constructor passes 30000 as the timeout.
		/// </summary>
		public CashFlowsRemoteAPIProcessor(bool testMode, string profileID, string password, int timeout)
		{
			base.SupportedMethods = SupportedMethodFlag.Purchase | SupportedMethodFlag.Refund;

			this.testMode = testMode;
			this.gatewayUrl = "https://gateway.example/remote";
			this.profileID = profileID;
			this.password = password;
			this.Timeout = timeout;

			ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
		}


		/// <summary>
		/// Only field 0 decides the outcome: "0" is Approved, "U" is NetworkError, and anything
		/// else, such as "1", is Declined.
		/// </summary>
		private ResponseCodeType CashFlowsResponseCode(string[] response)
		{
			if (response[0] == "0")
				return ResponseCodeType.Approved;
			else if (response[0] == "U")
				return ResponseCodeType.NetworkError;
			return ResponseCodeType.Declined;
		}

		/// <summary>
		/// Field 1 is the transaction id; a non-approved reply reads fields 3 and 4 into the
		/// message, while an approved one decodes field 2 character by character.
		/// </summary>
		private PurchaseResponse ProcessBankTransferResponse(string[] resp)
		{
			PurchaseResponse result = new PurchaseResponse();
			if (resp.Length > 0)
			{
				result.ResponseCode = CashFlowsResponseCode(resp);
				result.TransactionID = resp[1];

				if (result.Approved == false)
					result.Message = "InvoiceID:" + resp[3] + ", ReferenceNo:" + resp[4];
				else
				{
					// Character 0 of field 2 gives the CVV result: '2' is a match, '3' or '4' a
					// mismatch, any other character not available.
					switch (resp[2][0])
					{
						case '2':
							result.CvvResponseCode = CvvResponseCodeType.Match; break;
						case '3':
						case '4':
							result.CvvResponseCode = CvvResponseCodeType.NoMatch; break;

						default:
							result.CvvResponseCode = CvvResponseCodeType.NotAvailable; break;
					}

					// Characters 1 and 2 combine into the AVS result, for example "422" gives
					// Match, "423" Partial, "412" NoMatch and "411" NotAvailable.
					switch (resp[2][1])
					{
						case '2':
							switch (resp[2][2])
							{
								case '2':
									result.AvsResponseCode = AvsResponseCodeType.Match; break;
								default:
									result.AvsResponseCode = AvsResponseCodeType.Partial; break;
							}
							break;

						default:
							switch (resp[2][2])
							{
								case '2':
									result.AvsResponseCode = AvsResponseCodeType.NoMatch; break;
								default:
									result.AvsResponseCode = AvsResponseCodeType.NotAvailable; break;
							}
							break;
					}
				}

				result.DetailedResponse = ResponseToXml(resp).ToString();
			}
			return result;
		}

		/// <summary>
		/// Every key and value is URL-encoded and followed by '&amp;', so {a: "1 2"} becomes
		/// "a=1+2&amp;" with a trailing separator.
		/// </summary>
		private string ArgsToUrl(NameValueCollection a)
		{
			string result = "";
			foreach (string key in a.AllKeys)
				result = result + HttpUtility.UrlEncode(key) + "=" + HttpUtility.UrlEncode(a[key]) + "&";
			return result;
		}

		/// <summary>
		/// Reports approval without contacting the gateway.
		/// </summary>
		public override InvoiceResponse Invoice(InvoiceRequest request)
		{
			InvoiceResponse response = new InvoiceResponse();
			response.ResponseCode = ResponseCodeType.Approved;
			return response;
		}

		public override PurchaseResponse Purchase(PurchaseRequest request)
		{
			PurchaseResponse response;
			try
			{
				NameValueCollection args = new NameValueCollection();
				args["profile_id"] = this.profileID;
				args["profile_key"] = this.password;
				args["transactiontype"] = this.testMode ? "test" : "transaction";
				args["transaction_method"] = "sale";

				// Bank transfers send pay_by_bank and also leave out the cvv field below.
				if (request.PaymentChannel == PaymentChannelType.BankTransfer)
				{
					args["transaction_detail"] = "pay_by_bank";
				}
				else
				{
					args["transaction_detail"] = "pay_by_creditcard";
				}

				args["accountnumber"] = request.CreditCardNumber.Replace(" ", "");
				// Builds MMYY, so month 3 of 2027 becomes "03" + "27" = "0327"; a null month or
				// year throws and ends as a Failure response.
				args["expirydate"] = string.Concat(request.ExpiryMonth.Value.ToString("00"), request.ExpiryYear.Value.ToString().Substring(2));

				if (request.PaymentChannel != PaymentChannelType.BankTransfer)
					args["cvv"] = request.Cvv;
				args["merchant_reference"] = request.OrderID;
				// The currency comes from the region of the culture code, so "en-GB" sends "GBP".
				args["currencycode"] = new RegionInfo(request.CurrencyCultureCode).ISOCurrencySymbol;
				// The invariant culture keeps a dot as the decimal separator in every locale, so
				// 10 is sent as "10.00".
				args["amount"] = Math.Round(request.Amount, 2).ToString("0.00", CultureInfo.InvariantCulture);


				if (string.IsNullOrEmpty(request.Description) == false)
					args["summarycodes"] = request.Description.Length > 99 ? request.Description.Substring(0, 99) : request.Description;


				args["billingname"] = request.BillingFirstName + " " + request.BillingLastName;
				args["address1"] = request.BillingStreetSingleLine;
				args["cardholder_postcode"] = request.BillingPostalCode;
				args["cardholdercountry"] = Fenrotor.Globalization.Country.GetCountryByIsoAlpha2Code(request.BillingCountryCode).IsoAlpha2Code;
				args["telnocc"] = request.BillingPhone;
				args["email"] = request.BillingEmail;
				args["ipaddress"] = request.CustomerIPAddress;

				string result = NetUtil.HttpWebPost(this.gatewayUrl, ArgsToUrl(args), base.Timeout);
				// The reply's fields are positional, so everything downstream relies on the '|'
				// order.
				string[] parsed = result.Split('|');
				response = ProcessBankTransferResponse(parsed);
			}
			catch (Exception exc)
			{
				// Any failure while building, posting or parsing is reported as Failure, not
				// thrown.
				response = new PurchaseResponse();
				response.ResponseCode = ResponseCodeType.Failure;
				response.Message = exc.Message;
			}
			return response;
		}

		private string ResponseToXml(string[] resp)
		{
			// Rejoins the fields and stores them as the text of a single response element.
			XElement response = new XElement("response", string.Join("|", resp));
			return response.ToString();
		}

		/// <summary>
		/// Uses the same code mapping and message fields as purchases, but decodes no CVV or AVS
		/// data.
		/// </summary>
		private RefundResponse ProcessCashflowsRefundResponse(string[] resp)
		{
			RefundResponse response = new RefundResponse();
			if (resp.Length > 0)
			{
				response.ResponseCode = CashFlowsResponseCode(resp);
				response.TransactionID = resp[1];
				if (response.Approved == false)
					response.Message = "InvoiceID:" + resp[3] + ", ReferenceNo:" + resp[4];

				response.DetailedResponse = ResponseToXml(resp);
			}
			return response;
		}
		/// <summary>
		/// Arguments are built before the try, so an invalid culture code here throws to the caller
		/// instead of returning Failure.
		/// </summary>
		public override RefundResponse Refund(RefundRequest request)
		{
			NameValueCollection args = new NameValueCollection();
			args["profile_id"] = this.profileID;
			args["profile_key"] = this.password;
			args["transaction_method"] = "refund";
			args["transaction_detail"] = "pay_by_creditcard";
			args["transactiontype"] = this.testMode ? "test" : "transaction";
			args["currencycode"] = new RegionInfo(request.CurrencyCultureCode).ISOCurrencySymbol;
			args["amount"] = Math.Round(request.Amount, 2).ToString("0.00", CultureInfo.InvariantCulture);
			// Identifies the original payment to refund by its gateway transaction id.
			args["cashflows_payment_number"] = request.TransactionID;

			string result;
			string[] parsed;
			RefundResponse response;

			try
			{
				result = NetUtil.HttpWebPost(this.gatewayUrl, ArgsToUrl(args), base.Timeout);
				parsed = result.Split('|');
				response = ProcessCashflowsRefundResponse(parsed);

			}
			catch (Exception exc)
			{
				response = new RefundResponse();
				response.ResponseCode = ResponseCodeType.Failure;
				response.Message = exc.Message;
			}
			return response;
		}
	}
}
