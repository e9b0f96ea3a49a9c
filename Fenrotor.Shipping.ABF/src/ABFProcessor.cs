/*
 * Builds a GET query for a freight rate enquiry from a ShippingRequest, sends it, and turns the
 * XML reply into either one shipping option or an error response. The constructors chain down to
 * the two-argument one, which sets the supported method, the gateway URL, the secure ID and the
 * timeout. GetShippingOptions appends origin, destination, today's UTC date and numbered
 * per-package fields, then reads ItemCount, TransitDays and TotalCost from the reply. Any
 * exception thrown along the way becomes a ProcessException response carrying the exception
 * message.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Web;
using System.Xml.Linq;
using Fenrotor.Globalization;
using Fenrotor.Math.Units;
using Fenrotor.Net;
using System.Net;

namespace Fenrotor.Shipping.ABF
{
    public class ABFProcessor : Fenrotor.Shipping.Processor
    {
        private string gatewayUrl = "";
        /// <summary>
        /// Appended URL-encoded straight after the gateway URL, which ends in the secureid=
        /// parameter; it stays empty when the parameterless constructor is used.
        /// </summary>
        private string secureID = "";
        public ABFProcessor()
            : this("")
        { 
        }

        public ABFProcessor(string secureID)
            : this(secureID, 30000)
        { 
        }

        /// <summary>
        /// The timeout defaults to 30000 through the constructor chain and is later passed
        /// unchanged to NetUtil.HttpWebGet.
        /// </summary>
        public ABFProcessor(string secureID, int timeout)
        {
            this.SupportedMethods = SupportedMethodFlag.GetShippingOptions;
            // The reply only ever yields this one method, which GetShippingOptions picks by index
            // 0.
            this.SupportedShippingMethods = new List<ShippingMethod>() { new ShippingMethod("", "ABF", "Air Container") };
            
            //URL
            gatewayUrl = "https://api.abfs.com.au/FreightPOCServices/clientservices.svc/GetExpressRateEnquiry?secureid=";
            this.secureID = secureID;
            this.Timeout = timeout;
            // ServicePointManager settings are process-wide, so each construction adds TLS 1.2 and
            // clears SSL 3 for every connection in the application, not just this processor.
            ServicePointManager.SecurityProtocol = (ServicePointManager.SecurityProtocol | SecurityProtocolType.Tls12) & ~SecurityProtocolType.Ssl3;
      }

      public override ShippingResponse GetShippingOptions(ShippingRequest shippingRequest, string[] universalServiceNameFilter)
        {
            try {
                ShippingResponse response = new ShippingResponse();
                List<ShippingOption> shippingOptions = new List<ShippingOption>();
                
                string request = gatewayUrl;
                request += HttpUtility.UrlEncode(secureID);
                request += "&commercialdelivery=Commercial";
                request += "&originsuburb=" + HttpUtility.UrlEncode(shippingRequest.OriginCity);
               
                // Set state abbreviations for Australian States
                // Set origin state

                if (!string.IsNullOrEmpty(shippingRequest.OriginSubdivisionCode))
                {
                  // For Australian origins, Substring(3) drops the first three characters, so
                  // "AU-NSW" is sent as "NSW"; a code shorter than three characters throws and
                  // ends in the ProcessException response.
                  if ((shippingRequest.OriginCountryCode == "AUS") || (shippingRequest.OriginCountryCode == "AU"))
                  {
                    request = request + "&originstate=" + HttpUtility.UrlEncode(shippingRequest.OriginSubdivisionCode.Substring(3));
                  }
                else
                {
                  // Outside Australia, the state is sent as the subdivision's name looked up by
                  // its ISO code, not as the code itself.
                  request = request + "&originstate=" + HttpUtility.UrlEncode(Subdivision.GetSubdivisionByIsoCode(shippingRequest.OriginSubdivisionCode).Name);
                }

                }

          request = request + "&originpostcode=" + HttpUtility.UrlEncode(shippingRequest.OriginPostalCode);
                request = request + "&origincountry=" + HttpUtility.UrlEncode(shippingRequest.OriginCountryCode);
                request = request + "&destinationsuburb=" + HttpUtility.UrlEncode(shippingRequest.DestinationCity);
                // Set destination state

                if (!string.IsNullOrEmpty(shippingRequest.DestinationSubdivisionCode))
                {
                  if ((shippingRequest.DestinationCountryCode == "AUS") || (shippingRequest.DestinationCountryCode == "AU"))
                  {
                    request = request + "&destinationstate=" + HttpUtility.UrlEncode(shippingRequest.DestinationSubdivisionCode.Substring(3));
                  }
                else
                {
                  request = request + "&destinationstate=" + HttpUtility.UrlEncode(Subdivision.GetSubdivisionByIsoCode(shippingRequest.DestinationSubdivisionCode).Name);
                }
                }

          request = request + "&destinationpostcode=" + HttpUtility.UrlEncode(shippingRequest.DestinationPostalCode);
                request = request + "&destinationcountry=" + HttpUtility.UrlEncode(shippingRequest.DestinationCountryCode);

                // Set shipping dates
                request = request + "&day=" + DateTime.UtcNow.Day.ToString();
                request = request + "&month=" + DateTime.UtcNow.Month.ToString();
                request = request + "&year=" + DateTime.UtcNow.Year.ToString(); 


                // Package fields are numbered from 1, so two packages produce weight1,
                // containertype1, weight2 and containertype2.
                int piece = 0;
                foreach (ShippingPackage package in shippingRequest.Packages)
                {
                    piece++; 
                    // The weight goes through Unit.Gram.Convert with Unit.Pound, then
                    // System.Math.Round's default banker's rounding, so 2.5 becomes "2" and 3.5
                    // becomes "4".
                    request = request + "&weight" + piece.ToString() + "=" + System.Math.Round(Unit.Gram.Convert(package.Weight, Unit.Pound)).ToString();
                    request = request + "&containertype" + piece.ToString() + "=" + HttpUtility.UrlEncode(package.ShippingCode); 
                    }

                // sending and receiving process
                // create a new instance of XElement

                XElement reply = XElement.Parse(NetUtil.HttpWebGet(request, Timeout));
                // The wrapped raw reply is stored before the error check, so both the error and
                // success paths carry it.
                response.DetailedResponse = finishedXMLresponse(reply);
                // A positive ItemCount is treated as an error. The message comes from the first
                // Message element anywhere in the reply, and if there is none, FirstOrDefault
                // yields null and the resulting exception becomes a ProcessException.
                if (int.Parse(reply.Element("ItemCount").Value) > 0)
                {
                    response.ResponseCode = ResponseCodeType.Error;
                    response.Message = reply.Descendants("Message").FirstOrDefault().Value;
                }
                else
                {
                    response.ResponseCode = ResponseCodeType.Success;
                    ShippingOption shippingOption = new ShippingOption();
                    shippingOption.ShippingMethod = SupportedShippingMethods[0];
                    // TransitDays is read as a day count added to today's date; a value that is
                    // not a number is still parsed as a date with the invariant culture.
                    double transitDays;
                    if (double.TryParse(reply.Element("TransitDays").Value, NumberStyles.Float, CultureInfo.InvariantCulture, out transitDays))
                        shippingOption.DeliveryDate = DateTime.UtcNow.AddDays(transitDays);
                    else
                        shippingOption.DeliveryDate = DateTime.Parse(reply.Element("TransitDays").Value, CultureInfo.InvariantCulture);
                    // The total is parsed with the invariant culture, so "123.45" reads as 123.45
                    // whatever the server's locale.
                    shippingOption.TotalAmount = decimal.Parse(reply.Element("TotalCost").Value, CultureInfo.InvariantCulture);
                    // The amount is always labelled with the Australian culture, whatever
                    // countries the request names.
                    shippingOption.CurrencyCultureCode = "en-AU";
                    response.ShippingOptions.Add(shippingOption);
                } 
                return response;
            } catch (Exception ex) {
                // Only the exception message survives, and no DetailedResponse is set on this
                // path.
                return new ShippingResponse { ResponseCode = ResponseCodeType.ProcessException, Message = ex.Message };
            }
        }


        /// <summary>
        /// Wraps the reply element in an ItemShippingRate element and returns the formatted XML
        /// text, for example &lt;ItemShippingRate&gt;&lt;reply…/&gt;&lt;/ItemShippingRate&gt;.
        /// </summary>
        private String finishedXMLresponse(XElement XE)
        {
            XElement parentElement = new XElement("ItemShippingRate");
            parentElement.Add(XE);
            return parentElement.ToString();
        }
    }
}
