/*
 * Runs a two-step hosted payment flow against a remote gateway. Invoice posts a URL-encoded form
 * with the merchant identifiers, a unique session value, the amount in cents, the currency, the
 * order reference and a trimmed order summary, then reads the XML reply for the URL the customer
 * is redirected to for payment. When the customer comes back, PostPurchase maps the result code in
 * the return request's query string to success, declined or gateway error. Both methods copy the
 * raw reply into DetailedResponse as XML.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Xml.Linq;

namespace Fenrotor.Gateway.Paystation
{
    public class Paystation3PartyProcessor : Processor
    {
        /// <summary>
        /// When set, Invoice adds the pstn_tm=t field to the form post.
        /// </summary>
        private bool testMode;
        private string gatewayUrl;
        private string paystationID;
        private string gatewayID;

        /// <summary>
        /// Delegates with a fixed Timeout of 30000, which is later passed to every gateway post.
        /// </summary>
        public Paystation3PartyProcessor(bool testMode, string paystationID, string gatewayID)
            : this(testMode, paystationID, gatewayID, 30000)
        { }

        public Paystation3PartyProcessor(bool testMode, string paystationID, string gatewayID, int timeout)
        {
            this.gatewayUrl = string.Empty;
            this.paystationID = string.Empty;
            this.gatewayID = string.Empty;

            this.SupportedMethods = SupportedMethodFlag.PostPurchase | SupportedMethodFlag.Invoice;
            this.testMode = testMode;
            this.gatewayUrl = "https://www.paystation.co.nz/direct/paystation.dll";
            this.paystationID = paystationID;
            this.gatewayID = gatewayID;
            this.Timeout = timeout;

            // ServicePointManager.SecurityProtocol is process-wide, so constructing any instance
            // replaces the protocol set for every outbound connection in the application, not just
            // this gateway's.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
        }

        /// <summary>
        /// Splits on newlines and cuts each line at its first colon only, so "a:b:c" gives key "a"
        /// and value "b:c". A line with no colon gets an empty value, and a repeated key keeps the
        /// last value. Null or empty input returns an empty collection.
        /// </summary>
        private NameValueCollection ParseFormResponse(string formResponse)
        {
            NameValueCollection data = new NameValueCollection();
            if (!string.IsNullOrEmpty(formResponse))
            {
                foreach (string r in formResponse.Split('\n'))
                {
                    string[] kv = r.Replace("2 ", "").Split(":".ToCharArray(), 2);
                    if (kv[0] != "")
                    {
                        data[kv[0]] = kv.Length > 1 ? kv[1] : "";
                    }
                }
            }
            return data;
        }

        public override InvoiceResponse Invoice(InvoiceRequest request)
        {
            string postData;
            postData = "paystation=_empty";
            postData = postData + "&pstn_pi=" + HttpUtility.UrlEncode(this.paystationID);
            postData = postData + "&pstn_gi=" + HttpUtility.UrlEncode(this.gatewayID);
            // Appending the current UTC tick count means repeated invoices for the same payment
            // GUID send different session values.
            postData = postData + "&pstn_ms=" + HttpUtility.UrlEncode(request.PaymentGuID.ToString() + "+" + DateTime.UtcNow.Ticks.ToString());
            // Converts to cents. For example, 19.99 becomes 1999. Math.Round's default midpoint
            // rule rounds halves to even, so 12.345 gives 1234.
            postData = postData + "&pstn_am=" + Math.Round(request.Amount * 100).ToString();
            postData = postData + "&pstn_nr=" + "t";
            // This runs outside the try block, so a culture code that RegionInfo cannot resolve
            // throws to the caller instead of returning GatewayError.
            postData = postData + "&pstn_cu=" + HttpUtility.UrlEncode(new RegionInfo(request.CurrencyCultureCode).ISOCurrencySymbol);
            postData = postData + "&pstn_mr=" + HttpUtility.UrlEncode(request.OrderID);

            // The summary is the description followed by one line per item, in the form "qty x
            // product (x SKU)", with product names cut to 15 characters.
            string pstn_mo = request.Description + "\n";
            foreach (var orderDetail in request.OrderDetails)
            {
                pstn_mo = pstn_mo + orderDetail.Quantity.ToString() + " x " + (orderDetail.Product.Length > 15 ? orderDetail.Product.Substring(0, 15) : orderDetail.Product) + " (x " + orderDetail.SKU + ")" + "\n";
            }
            // Caps the summary at 127 characters (124 plus "...") before URL encoding, so the
            // encoded field can be longer than that.
            if (pstn_mo.Length > 127)
            {
                pstn_mo = pstn_mo.Substring(0, 124) + "...";
            }
            postData = postData + "&pstn_mo=" + HttpUtility.UrlEncode(pstn_mo);
            if (testMode)
            {
                postData += "&pstn_tm=t";
            }

            // WARNING: There can be inconsistencies with encoding query string parameters into the URL.
            // See this SO answer: http://stackoverflow.com/a/24535283
            // Rule to consider - (from section 3 of https://tools.ietf.org/html/rfc3986)
            // Using percent-encoding, an "at" sign is encoded to "%40". A space is encoded into either "+" or "%20". A comma is encoded to "%2C".
            // The choice of "%20" versus "+" for space depends on the component-specific encoding rules.
            // In the query component, space can be either "+" or "%20" since both have the same meaning whereas in the path component, the space can only be encoded as "%20".
            // HttpUtility (or your application) should be smart-enough to choose if the space replacement character should be "+" or "%20", depending on whether
            // it is part of the query string or path of the URI.

            Uri returnUrl = new Uri(request.SuccessReturnUrl);
            var qs = HttpUtility.ParseQueryString(returnUrl.Query);
            // Walks the path segments backwards two at a time, adding segment i-1 as a key and
            // segment i as its value, with trailing slashes trimmed. For "/return/id/42", i starts
            // at 2, which adds return=id. At i=0 the loop stops, so the last segment is never
            // read.
            for (int i = (returnUrl.Segments.Length - 2); i >= 0; i -= 2)
            {
                // Once we reach the path component that ends with a querystring, exit
                if (i - 1 < 0)
                    break;

                string key = returnUrl.Segments[i - 1].TrimEnd('/');
                string val = returnUrl.Segments[i].TrimEnd('/');
                if (key != "" && val != "")
                {
                    qs.Add(key, val);
                }
            }

            // qs.ToString() is already URL-encoded, and encoding it again makes the whole return
            // query travel as the single pstn_du value.
            postData = postData + "&pstn_du=" + HttpUtility.UrlEncode(qs.ToString());

            InvoiceResponse response = new InvoiceResponse();
            try
            {
                // Any failure from here on, whether in the post, the XML parsing or a missing
                // element, falls to the catch below and yields GatewayError with no message or
                // detail.
                string gatewayResponse = Fenrotor.Net.NetUtil.HttpWebPost(this.gatewayUrl, postData, this.Timeout);

                var formResponse = XElement.Parse(gatewayResponse);
                if (formResponse.Name == "Invoice")
                {
                    response.ResponseCode = ResponseCodeType.Success;
                    // If the DigitalOrder child is missing, Element returns null and reading Value
                    // throws, which ends up as GatewayError.
                    response.PaymentRedirectUrl = formResponse.Element("DigitalOrder").Value;
                }
                else
                {
                    // Any root other than Invoice counts as declined, but a message is only built
                    // for the error-code root.
                    response.ResponseCode = ResponseCodeType.Declined;
                    if (formResponse.Name == "PaystationErrorCode")
                    {
                        // Response error
                        response.Message = formResponse.Element("Code").Value + " [" + formResponse.Element("E").Value;
                    }
                }

                var detailedResponse = new System.Xml.Linq.XElement("response");
                detailedResponse.Add(formResponse);
                response.DetailedResponse = detailedResponse.ToString();
            }
            catch
            {
                response.ResponseCode = ResponseCodeType.GatewayError;
            }


            return response;
        }

        public override PurchaseResponse PostPurchase(PurchaseRequest request)
        {
            PurchaseResponse response = new PurchaseResponse();

            var querystring = HttpUtility.ParseQueryString(request.SourceHttpContext.Request.Url.Query);
            // "0" is success and the listed codes are declined. Any other value, including a
            // missing ec parameter, is treated as a gateway error.
            if (querystring["ec"] == "0")
            {
                response.ResponseCode = ResponseCodeType.Success;
            }
            else if (querystring["ec"] == "11" || querystring["ec"] == "12" || querystring["ec"] == "13" || querystring["ec"] == "14" || querystring["ec"] == "29" || querystring["ec"] == "30" || querystring["ec"] == "31" || querystring["ec"] == "32" || querystring["ec"] == "34" || querystring["ec"] == "35" || querystring["ec"] == "58" || querystring["ec"] == "61" || querystring["ec"] == "86" || querystring["ec"] == "87")
            {
                response.ResponseCode = ResponseCodeType.Declined;
            }
            else
            {
                response.ResponseCode = ResponseCodeType.GatewayError;
            }

            // This is null when the return URL has no em parameter.
            response.Message = querystring["em"];
            var detailedResponse = new System.Xml.Linq.XElement("response");
            foreach (var key in querystring.Keys)
            {
                // A key that cannot form an XML element name, such as one starting with a digit or
                // the null key for a query part without '=', throws here and is skipped.
                try
                {
                    detailedResponse.Add(new XElement((string)key, querystring[(string)key]));
                }
                catch { }
            }

            response.DetailedResponse = detailedResponse.ToString();
            return response;
        }

        /// <summary>
        /// Returns the Base64 HMAC-SHA256 of the lowercased input, keyed with the UTF-8 bytes of
        /// the secret. ToLower uses the current culture.
        /// </summary>
        public string GenerateChecksum(string rawCheckSum, string secretKey)
        {
            var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(secretKey));
            return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(rawCheckSum.ToLower())));
        }
    }

}
