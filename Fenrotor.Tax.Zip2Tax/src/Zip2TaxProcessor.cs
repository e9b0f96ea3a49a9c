/*
 * Looks up sales tax rates for a destination address through an HTTP GET to a web service and maps
 * the XML reply onto a TaxRateResponse. GetTaxRates builds the query from the credentials and
 * destination fields, parses the reply and converts its response code. When the response is
 * approved, it spreads the per-jurisdiction breakdown percentages across every request detail as
 * tax amounts. TestConnection sends a fixed one-line request through the same path. Any exception
 * during the call or parsing becomes an IOError response rather than being thrown.
 */
using System;
using System.Linq;
using System.Web;
using System.Xml.Linq;
using Fenrotor.Net;
using Fenrotor.Tax;
using System.Net;
namespace Fenrotor.Tax.Zip2Tax
{
	public class Zip2TaxProcessor : Processor
	{
		private string username;
		private string password;
		private string gatewayUrl;
		public Zip2TaxProcessor() : this("", "")
		{
		}
		public Zip2TaxProcessor(string username, string password) : this(username, password, 30000)
		{
		}
		public Zip2TaxProcessor(string username, string password, int timeout)
		{
			this.username = "";
			this.password = "";
			this.gatewayUrl = "";
			base.SupportedMethods = SupportedMethodFlag.GetTaxRates;
			this.username = username;
			this.password = password;
			this.gatewayUrl = "https://webservice.zip2tax.com/rates.asmx/GetTaxRate?";
			// Assigning ServicePointManager.SecurityProtocol changes the protocol set for the
			// whole process, so constructing any instance affects every later connection made
			// through that API.
			ServicePointManager.SecurityProtocol = (SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12);
		}
		public override bool TestConnection()
		{
			TaxRateRequest taxRateRequest = new TaxRateRequest();
			TaxRateRequestDetail taxRateRequestDetail = new TaxRateRequestDetail();
			// The decimal constructor with scale 2 gives 100 × 10^-2, an amount of 1.00.
			taxRateRequestDetail.Amount = new decimal(100, 0, 0, false, 2);
			taxRateRequestDetail.Description = "Test";
			taxRateRequestDetail.Quantity = 1;
			taxRateRequestDetail.SKU = "";
			taxRateRequestDetail.TaxCode = "";
			taxRateRequestDetail.TaxType = TaxType.Sales;
			taxRateRequest.RequestDetails.Add(taxRateRequestDetail);
			taxRateRequest.OriginCity = "Everett";
			taxRateRequest.OriginCountryCode = "US";
			taxRateRequest.OriginDistrict = "";
			taxRateRequest.OriginPostalCode = "98203";
			taxRateRequest.OriginStreet = "100 Example Street";
			taxRateRequest.OriginSubdivisionCode = "US-WA";
			taxRateRequest.OriginUnit = "";
			taxRateRequest.DestinationCity = "Everett";
			taxRateRequest.DestinationCountryCode = "US";
			taxRateRequest.DestinationDistrict = "";
			taxRateRequest.DestinationPostalCode = "98203";
			taxRateRequest.DestinationStreet = "100 Example Street";
			taxRateRequest.DestinationSubdivisionCode = "US-WA";
			taxRateRequest.DestinationUnit = "";
			taxRateRequest.UserID = "";
			// Returns true for any response code other than Errors.
			return this.GetTaxRates(taxRateRequest).ResponseCode != ResponseCodeType.Errors;
		}
		public override TaxRateResponse GetTaxRates(TaxRateRequest request)
		{
			TaxRateResponse taxRateResponse = new TaxRateResponse(request);
			try
			{
				string url = this.gatewayUrl;
				// Each value is URL-encoded so spaces or ampersands cannot split the query string;
				// only destination fields are sent, and origin fields are not read.
				url = url + "name=" + HttpUtility.UrlEncode(this.username);
				url = url + "&pass=" + HttpUtility.UrlEncode(this.password);
				url = url + "&zip=" + HttpUtility.UrlEncode(request.DestinationPostalCode);
				if (!string.IsNullOrEmpty(request.DestinationSubdivisionCode))
				{
					// Substring(3) drops the first three characters, so "US-WA" becomes "WA"; a
					// code shorter than three characters throws and ends in the IOError branch.
					url = url + "&state=" + HttpUtility.UrlEncode(request.DestinationSubdivisionCode.Substring(3));
				}
				if (!string.IsNullOrEmpty(request.DestinationCity))
				{
					url = url + "&city=" + HttpUtility.UrlEncode(request.DestinationCity);
				}
				if (!string.IsNullOrEmpty(request.DestinationStreet))
				{
					url = url + "&address=" + HttpUtility.UrlEncode(request.DestinationStreet);
				}
				XElement xElement = XElement.Parse(NetUtil.HttpWebGet(url, base.Timeout));
				string value = xElement.Element("Response").Element("Code").Value;
				// Codes matched by no case fall to default and become Errors, as the two explicit
				// Errors cases do.
				switch (value)
				{
				case "1.1.1.1":
					taxRateResponse.ResponseCode = ResponseCodeType.Success;
					break;
				case "1.2.1.1":
				case "1.5.1.1":
				case "1.6.1.1":
				case "1.7.1.1":
				case "1.8.1.1":
				case "1.10.1.1":
				case "1.11.1.1":
				case "1.12.1.1":
				case "1.13.1.1":
				case "201":
				case "211":
				case "301":
				case "304":
				case "307":
					taxRateResponse.ResponseCode = ResponseCodeType.InvalidRequestOrError;
					break;
				case "1.3.1.1":
				case "1.4.1.1":
					taxRateResponse.ResponseCode = ResponseCodeType.Errors;
					break;
				default:
					taxRateResponse.ResponseCode = ResponseCodeType.Errors;
					break;
				}
				// With both elements present the message is Message, a space, then SubMessage;
				// with only Message it keeps a trailing space.
				taxRateResponse.Message = "";
				if (xElement.Element("Response").Element("Message") != null)
				{
					taxRateResponse.Message = taxRateResponse.Message + xElement.Element("Response").Element("Message").Value + " ";
				}
				if (xElement.Element("Response").Element("SubMessage") != null)
				{
					taxRateResponse.Message += xElement.Element("Response").Element("SubMessage").Value;
				}
				if (taxRateResponse.Approved)
				{
					// Reads the first nested Rates under the top-level Rates and the BreakDowns of
					// its first Rate; a missing element here throws and is reported as IOError.
					XElement breakDowns = xElement.Element("Rates").Descendants("Rates").FirstOrDefault<XElement>().Element("Rate").Element("BreakDowns");
					decimal unusedRate = 0m;
					decimal stateRate = 0m;
					decimal countyRate = 0m;
					decimal cityRate = 0m;
					decimal specialDistrictRate = 0m;
					foreach (XElement breakDown in breakDowns.Elements("BreakDown"))
					{
						if (breakDown.Element("Title").Value == "State Tax")
						{
							// Amounts are percentages, so "6.5" becomes 0.065. Titles outside
							// these four are ignored, and a repeated title adds to its total.
							stateRate += decimal.Parse(breakDown.Element("Amount").Value) / 100m;
						}
						else if (breakDown.Element("Title").Value == "County Tax")
						{
							countyRate += decimal.Parse(breakDown.Element("Amount").Value) / 100m;
						}
						else if (breakDown.Element("Title").Value == "City Tax")
						{
							cityRate += decimal.Parse(breakDown.Element("Amount").Value) / 100m;
						}
						else if (breakDown.Element("Title").Value == "Special District Tax")
						{
							specialDistrictRate += decimal.Parse(breakDown.Element("Amount").Value) / 100m;
						}
					}
					foreach (TaxRateResponseDetail responseDetail in taxRateResponse.ResponseDetails)
					{
						// unusedRate is never added to, so TaxAmount1 is always zero here.
						responseDetail.TaxAmount1 = unusedRate * responseDetail.RequestDetail.Amount;
						// Every detail gets the same rates applied to its own Amount, e.g. 0.065 ×
						// 1.00 gives 0.065 state tax.
						responseDetail.TaxAmount2 = stateRate * responseDetail.RequestDetail.Amount;
						responseDetail.TaxAmount3 = countyRate * responseDetail.RequestDetail.Amount;
						responseDetail.TaxAmount4 = cityRate * responseDetail.RequestDetail.Amount;
						responseDetail.TaxAmount5 = specialDistrictRate * responseDetail.RequestDetail.Amount;
						if (responseDetail.RequestDetail.TaxType == TaxType.Sales)
						{
							bool taxable = true;
							// Stops at the first Rate whose EffectiveZone is State; this detail's
							// amounts are zeroed only if that Rate's TaxID starts with "46".
							// Non-sales details skip this check.
							foreach (XElement rate in xElement.Element("Rates").Descendants("Rates").FirstOrDefault<XElement>().Elements("Rate"))
							{
								if (rate.Element("EffectiveZone").Value == "State")
								{
									if (!rate.Element("TaxID").Value.StartsWith("46"))
									{
										break;
									}
									taxable = false;
									break;
								}
							}
							if (!taxable)
							{
								responseDetail.TaxAmount1 = decimal.Zero;
								responseDetail.TaxAmount2 = decimal.Zero;
								responseDetail.TaxAmount3 = decimal.Zero;
								responseDetail.TaxAmount4 = decimal.Zero;
								responseDetail.TaxAmount5 = decimal.Zero;
							}
						}
					}
				}
				// Set only when no exception occurred, with the parsed reply wrapped in a
				// NetONTarget root.
				taxRateResponse.DetailedResponse = new XElement("NetONTarget", xElement).ToString();
			}
			catch (Exception ex)
			{
				// HTTP, XML parsing, decimal parsing and missing-element failures all arrive here
				// and are reported with the exception's message.
				taxRateResponse.ResponseCode = ResponseCodeType.IOError;
				taxRateResponse.Message = ex.Message;
			}
			return taxRateResponse;
		}
	}
}
