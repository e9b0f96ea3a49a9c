/*
 * Requests a freight rate quote from one fixed gateway. The constructors store the credentials,
 * the timeout and a single "Any" shipping method, and GetShippingOptions reads them. It maps a
 * ShippingRequest into form fields, posts them URL-encoded and reads the XML reply into at most
 * one priced option. A country other than USA, CAN or MEX returns Error before any network call.
 * Any exception ends as UnknownError carrying the exception's message.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Net;
using System.Web;
using System.Xml.Linq;
using Fenrotor.Math.Units;
using Fenrotor.Net;

namespace Fenrotor.Shipping.Southeastern
{
	public class SoutheasternProcessor : Processor
	{
		private string gatewayUrl;
		private string username;
		private string password;
		private string customerAccount;

		public SoutheasternProcessor()
			: this("", "", "")
		{
		}

		public SoutheasternProcessor(string username, string password, string customerAccount)
			: this(username, password, customerAccount, 30000)
		{
		}

		/// <summary>
		/// The empty-string assignments are overwritten by the parameters further down. Callers
		/// using the shorter constructors get empty credentials and a timeout of 30000.
		/// </summary>
		public SoutheasternProcessor(string username, string password, string customerAccount, Int32 timeout)
		{
			gatewayUrl = "";
			this.username = "";
			this.password = "";
			this.customerAccount = "";

			SupportedMethods = SupportedMethodFlag.Rate;
			SupportedShippingMethods = new System.Collections.Generic.List<ShippingMethod>
			{
				new ShippingMethod("0", "SOE Services", "Any")
			};

			gatewayUrl = "https://www.southeasternfreight.net/easyFastRestv1/upload.do";

			this.username = username;
			this.password = password;
			this.customerAccount = customerAccount;
			Timeout = timeout;
			// This sets the process-wide protocol, not a per-instance one, so every construction
			// changes it for all ServicePointManager connections.
			ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
		}

		public override Fenrotor.Shipping.ShippingResponse GetShippingOptions(Fenrotor.Shipping.ShippingRequest shippingRequest, String[] universalServiceNameFilter)
		{
			Fenrotor.Shipping.ShippingResponse response = new Fenrotor.Shipping.ShippingResponse();
			try
			{
				NameValueCollection formData = new NameValueCollection();
				formData["mb-user"] = username;
				formData["mb-passwd"] = password;
				formData["mb-agent-name"] = customerAccount;
				formData["mb-action"] = "rateOnly";
				formData["mb-api-version"] = "1.0.2";
				formData["mb-server"] = "se";
				formData["mb-ship-from-name"] = shippingRequest.StoreName;
				formData["mb-ship-from-addr1"] = shippingRequest.StoreStreetSingleLine;
				formData["mb-ship-from-city"] = shippingRequest.StoreCity;
				// Subdivision codes are taken as a three-letter country prefix plus a dot, so
				// Substring(4) keeps "OH" from "USA.OH"; a non-empty code shorter than four
				// characters throws and ends as UnknownError.
				formData["mb-ship-from-state"] = String.IsNullOrEmpty(shippingRequest.StoreSubdivisionCode) ? "" : shippingRequest.StoreSubdivisionCode.Substring(4);
				formData["mb-ship-from-zip"] = shippingRequest.StorePostalCode;
				formData["mb-ship-from-cntry"] = "USA";

				// A null ShippingDate falls back to today's UTC date.
				DateTime shippingDate = shippingRequest.ShippingDate == null ? DateTime.UtcNow : shippingRequest.ShippingDate.Value;
				formData["mb-ship-from-month"] = shippingDate.Month.ToString("00");
				formData["mb-ship-from-day"] = shippingDate.Day.ToString("00");
				// The "00" format only pads to two digits, so a four-digit year is sent with all
				// four digits.
				formData["mb-ship-from-year"] = shippingDate.Year.ToString("00");

				formData["mb-ship-from-phone"] = "1234567891";
				formData["mb-ship-from-email"] = shippingRequest.StoreEmail;
				// Origin fields fill the ship-to block and Destination fields fill the deliver-to
				// block, while the store address is the ship-from block.
				formData["mb-ship-to-city"] = shippingRequest.OriginCity;
				formData["mb-ship-to-state"] = String.IsNullOrEmpty(shippingRequest.OriginSubdivisionCode) ? "" : shippingRequest.OriginSubdivisionCode.Substring(4);
				formData["mb-ship-to-zip"] = shippingRequest.OriginPostalCode;

				if (shippingRequest.OriginCountryCode == "USA")
				{
					formData["mb-ship-to-cntry"] = "USA";
				}
				else if (shippingRequest.OriginCountryCode == "CAN")
				{
					formData["mb-ship-to-cntry"] = "CAN";
				}
				else if (shippingRequest.OriginCountryCode == "MEX")
				{
					formData["mb-ship-to-cntry"] = "MEX";
				}
				else
				{
					response.ResponseCode = ResponseCodeType.Error;
					response.Message = "SOE does not support this country";
					return response;
				}

				formData["mb-deliver-to-city"] = shippingRequest.DestinationCity;
				formData["mb-deliver-to-state"] = String.IsNullOrEmpty(shippingRequest.DestinationSubdivisionCode) ? "" : shippingRequest.DestinationSubdivisionCode.Substring(4);
				formData["mb-deliver-to-zip"] = shippingRequest.DestinationPostalCode;

				if (shippingRequest.DestinationCountryCode == "USA")
				{
					formData["mb-deliver-to-cntry"] = "USA";
				}
				else if (shippingRequest.DestinationCountryCode == "CAN")
				{
					formData["mb-deliver-to-cntry"] = "CAN";
				}
				else if (shippingRequest.DestinationCountryCode == "MEX")
				{
					formData["mb-deliver-to-cntry"] = "MEX";
				}
				else
				{
					response.ResponseCode = ResponseCodeType.Error;
					response.Message = "SOE does not support this country";
					return response;
				}

				// Field suffixes are 1-based: the first package writes mb-cls-1, mb-wt-1, mb-vol-1
				// and mb-desc-1.
				for (Int32 i = 0; i < shippingRequest.Packages.Count; i++)
				{
					ShippingPackage package = shippingRequest.Packages[i];
					Int32 ii = i + 1;
					formData["mb-cls-" + ii.ToString()] = package.ShippingCode;
					// Weight is converted from grams to whole pounds. For example, 4536 g is about
					// 10.0 lb and sends "10". Math.Round rounds halves to even by default, so 2.5
					// lb sends "2".
					formData["mb-wt-" + ii.ToString()] = System.Math.Round((Unit.Gram.Convert(package.Weight, Unit.Pound))).ToString(CultureInfo.InvariantCulture);

					// Volume in cubic feet is sent only when Ohio is the origin or destination
					// subdivision. Otherwise the field is present but empty.
					if (shippingRequest.OriginSubdivisionCode == "USA.OH" || shippingRequest.DestinationSubdivisionCode == "USA.OH")
					{
						formData["mb-vol-" + ii.ToString()] = System.Math.Round((Unit.CubicCentimeter.Convert(package.Volume, Unit.CubicFoot))).ToString(CultureInfo.InvariantCulture);
					}
					else
					{
						formData["mb-vol-" + ii.ToString()] = "";
					}

					formData["mb-desc-" + ii.ToString()] = package.Name;
				}

				String formDataString = "";

				// Keys stay unencoded and only values pass through UrlEncode, so a space becomes
				// "+". The string ends with a trailing "&".
				foreach (String key in formData.AllKeys)
				{
					formDataString += key + "=" + HttpUtility.UrlEncode(formData[key]) + "&";
				}

				String xmlResponseString = NetUtil.HttpWebPost(gatewayUrl, formDataString, Timeout);
				XElement xmlResponse = XElement.Parse(xmlResponseString);

				// A reply without an errorMsg element throws NullReferenceException here and is
				// reported as UnknownError. A non-empty errorMsg becomes the Error message
				// instead.
				if (!String.IsNullOrEmpty(xmlResponse.Element("errorMsg").Value))
				{
					response.ResponseCode = ResponseCodeType.Error;
					response.Message = xmlResponse.Element("errorMsg").Value;
				}
				else
				{
					response.ResponseCode = ResponseCodeType.Ok;

					ShippingOption option = new ShippingOption();
					option.ShippingMethod = SupportedShippingMethods[0];
					option.DeliveryDate = null;
					// totalCharge is parsed with invariant culture, so "125.50" reads as 125.50
					// regardless of server locale. A missing element throws and lands in the
					// catch.
					option.TotalAmount = Decimal.Parse(xmlResponse.Element("totalCharge").Value, CultureInfo.InvariantCulture);
					option.CurrencyCultureCode = "en-US";

					response.ShippingOptions.Add(option);
				}

				// The raw XML is kept for both a service error and a successful quote.
				response.DetailedResponse = xmlResponseString;
			}
			catch (Exception e)
			{
				// This also catches failures from the HTTP post, the XML parse and the Substring
				// calls.
				response.ResponseCode = ResponseCodeType.UnknownError;
				response.Message = e.Message;
			}

			return response;
		}
	}
}
