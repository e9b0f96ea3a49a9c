/*
 * Wraps the TaxJar v2 REST API behind the generic tax `Processor`, so it can quote, record and
 * delete orders. Each public operation follows the same pattern. It maps the request fields onto
 * an anonymous object, sends it as JSON with a "Token" Authorization header built from the stored
 * token, and reads the JSON reply. It then stores that reply as XML in `DetailedResponse`.
 * Failures become response codes instead of exceptions: HTTP 401, 403, 404 and 410 are Decline,
 * other HTTP errors are Error, and anything else is Exception. `TestConnection` is a `GetTaxRates`
 * call with a fixed one-item request.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using Newtonsoft.Json;
using Fenrotor.Net;

namespace Fenrotor.Tax.TaxJar
{
    /// <summary>
    /// Only the three operations flagged in `SupportedMethods` are overridden here, and all three
    /// share `gatewayUrl`, `token` and the base class `Timeout`.
    /// </summary>
    public class TaxJarProcessor : Processor
    {
        /// <summary>
        /// Sent on every call as the Authorization header value "Token " followed by this string.
        /// </summary>
        private string token;
        /// <summary>
        /// Base address ending in "/", to which each operation appends a relative path such as
        /// "taxes" or "transactions/orders".
        /// </summary>
        private string gatewayUrl;
        private bool testMode;

        /// <summary>
        /// Builds a processor with an empty token in live mode; calls made with it carry the header
        /// "Token " with nothing after it.
        /// </summary>
        public TaxJarProcessor() : this("", false) { }

        /// <summary>
        /// Fixes the timeout argument at 30000 and passes everything on to the three-argument
        /// constructor.
        /// </summary>
        public TaxJarProcessor(string token, bool testMode) : this(token, 30000, testMode)
        { }

        /// <summary>
        /// The `timeout` argument is accepted here, but the HTTP calls read the inherited `Timeout`
        /// property.
        /// </summary>
        public TaxJarProcessor(string token, int timeout, bool testMode)
        {
            this.token = "";
            this.gatewayUrl = "";

            // Advertises the rate, commit and cancel operations to callers of the base class.
            this.SupportedMethods = (SupportedMethodFlag.GetTaxRates | SupportedMethodFlag.CommitTax | SupportedMethodFlag.CancelTax);

            this.token = token;
            this.testMode = testMode;

            // Both branches assign a base URL ending in "/", which the operations rely on when
            // they concatenate paths.
            if (this.testMode)
            {
                gatewayUrl = "https://api.taxjar.com/v2/";
            }
            else
            {
                gatewayUrl = "https://api.taxjar.com/v2/";
            }

            // This assigns a static, process-wide setting, so it replaces the protocol choice for
            // every `HttpWebRequest` in the AppDomain, not only this processor's calls.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
        }

        /// <summary>
        /// Reports whether a minimal rate quote succeeds, and returns the response's `Approved`
        /// flag. Because `GetTaxRates` turns network and parsing failures into response codes, a
        /// failed connection gives false here instead of an exception.
        /// </summary>
        public override bool TestConnection()
        {
            TaxRateRequest request = new TaxRateRequest();

            TaxRateRequestDetail rd = new TaxRateRequestDetail();
            // One sales-type item with amount 1.00 and quantity 1, so the unit price sent is 1.00
            // / 1 = 1.00.
            rd.Amount = 1.00M;
            rd.Description = "Test Product 1";
            rd.Quantity = 1;
            rd.SKU = "SKU1";
            rd.TaxCode = "";
            rd.TaxType = TaxType.Sales;
            rd.UniqueKey = "ITEM_1";

            // The destination postal code, subdivision and city below must all be non-empty, or
            // `GetTaxRates` rejects the request before making any network call.
            request.RequestDetails.Add(rd);

            request.OriginCity = "Richmond";
            request.OriginCountryCode = "US";
            request.OriginPostalCode = "23238";
            request.OriginStreet = "8214 Three Chopt Rd";
            request.OriginSubdivisionCode = "US-VA";

            request.DestinationCity = "Richmond";
            request.DestinationCountryCode = "US";
            request.DestinationPostalCode = "23233";
            request.DestinationStreet = "10638 Patterson Ave";
            request.DestinationSubdivisionCode = "US-VA";

            request.UserID = "";
            // An empty `UserID` is sent as an empty `customer_id`.
            TaxRateResponse response = this.GetTaxRates(request);

            if (response.Approved)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Deletes the order keyed by `request.OrderID` with an HTTP DELETE. On success it sets
        /// Success and keeps the raw reply as XML; it returns no parsed order data.
        /// </summary>
        public override TaxCancellationResponse CancelTax(TaxCancellationRequest request)
        {
            TaxCancellationResponse response = new TaxCancellationResponse();
            try
            {
                // `OrderID` is appended unescaped; a null `OrderID` leaves the URL ending in
                // "orders/".
                string taxRequestURL = gatewayUrl + "transactions/orders/" + request.OrderID;

                // The Authorization header carries the token; the three leading empty strings are
                // passed through to `NetUtil` unchanged.
                string resultHeader = NetUtil.HttpWebDelete("", "", "", taxRequestURL, Timeout, "application/json", new System.Collections.Specialized.NameValueCollection(){ { "Authorization", "Token " + token } });

                var responseBody = new { order = new { transaction_id = "", user_id = "" } };
                // Any failure while reading the reply from here on, in this deserialization or in
                // the JSON-to-XML conversion below, goes to the general catch, which replaces the
                // Success code with Exception.
                JsonConvert.DeserializeAnonymousType(resultHeader, responseBody);

                //mark as processed
                response.ResponseCode = ResponseCodeType.Success;

                //convert to xml for detailed repsonse
                var detailedResponseXML = new XElement("taxjar", XElement.Parse(JsonConvert.DeserializeXmlNode(resultHeader).InnerXml));
                // The converted XML is wrapped in a root element named "taxjar".
                // `DeserializeXmlNode` needs the JSON to have a single top-level property, which
                // it turns into the inner element.
                response.DetailedResponse = detailedResponseXML.ToString();
            }
            catch (WebException ex)
            {
                // Only protocol errors carry an HTTP status. For other statuses, such as timeouts
                // or name-resolution failures, `ResponseCode` is left as it was and only
                // `ex.Message` is appended below.
                if (ex.Status == WebExceptionStatus.ProtocolError)
                {
                    var httpResponse = ex.Response as HttpWebResponse;
                    if (httpResponse != null)
                    {
                        // These four statuses (403, 410, 401, 404) count as a refusal of the
                        // request. Every other HTTP error status, such as 400 or 500, counts as
                        // Error.
                        if (httpResponse.StatusCode == HttpStatusCode.Forbidden || httpResponse.StatusCode == HttpStatusCode.Gone || httpResponse.StatusCode == HttpStatusCode.Unauthorized || httpResponse.StatusCode == HttpStatusCode.NotFound)
                        {
                            //Declined.
                            response.ResponseCode = ResponseCodeType.Decline;
                        }
                        else
                        {
                            //Error.
                            response.ResponseCode = ResponseCodeType.Error;
                        }

                        // The error body usually holds the service's explanation. It is placed in
                        // front of the exception text, for example "{...body...}. The remote
                        // server returned an error: (404) Not Found."
                        Stream stream = httpResponse.GetResponseStream();

                        if (stream != null)
                        {
                            StreamReader streamReader = new StreamReader(stream);

                            response.Message = streamReader.ReadToEnd() + ". ";
                            streamReader.Close();
                        }
                    }
                    else
                    {
                        //Declined.
                        response.ResponseCode = ResponseCodeType.Decline;
                    }
                }

                // `+=` treats a null `Message` as empty, so this works whether or not the body was
                // read above.
                response.Message += ex.Message;
            }
            catch (Exception ex)
            {
                // Covers anything outside `WebException`, including bad JSON in the reply and the
                // XML conversion.
                response.ResponseCode = ResponseCodeType.Exception;
                response.Message = ex.Message;
            }

            return response;
        }

        /// <summary>
        /// Records a completed order with TaxJar by POSTing it to "transactions/orders".
        /// Shipping-type details are left out of `line_items`. The totals are taken as given from
        /// `TotalAmount`, `TotalTaxAmount` and `TotalShippingAmount`, not summed from the details.
        /// </summary>
        public override TaxCommitmentResponse CommitTax(TaxCommitmentRequest request)
        {
            TaxCommitmentResponse response = new TaxCommitmentResponse();
            try
            {
                // In the body below, a state is sent only for US or CA addresses, by dropping the
                // first three characters of the subdivision code: "US-VA" becomes "VA". A
                // three-character code gives "". A code shorter than three characters makes
                // `Substring` throw, which ends in the Exception code. In the date format, "/" is
                // the culture's date separator, so the text follows the current culture.
                string taxRequestURL = gatewayUrl + "transactions/orders";

                //Fill post body and serialize to JSON
                string strRequestBody = JsonConvert.SerializeObject(new
                {
                    transaction_id = request.OrderID,
                    transaction_date = request.OrderDate.ToString("yyyy/MM/dd"),
                    from_city = request.OriginCity,
                    from_country = request.OriginCountryCode,
                    from_state = string.IsNullOrEmpty(request.OriginSubdivisionCode) ? "" : ((request.OriginCountryCode == "US" || request.OriginCountryCode == "CA") ? request.OriginSubdivisionCode.Substring(3) : ""),
                    from_street = request.OriginStreet,
                    from_zip = request.OriginPostalCode,

                    to_city = request.DestinationCity,
                    to_country = request.DestinationCountryCode,
                    to_state = string.IsNullOrEmpty(request.DestinationSubdivisionCode) ? "" : ((request.DestinationCountryCode == "US" || request.DestinationCountryCode == "CA") ? request.DestinationSubdivisionCode.Substring(3) : ""),
                    to_street = request.DestinationStreet,
                    to_zip = request.DestinationPostalCode,

                    amount = request.TotalAmount,
                    sales_tax = request.TotalTaxAmount,
                    shipping = request.TotalShippingAmount,

                    customer_id = request.UserID,
                    line_items = from r in request.RequestDetails
                                 where r.TaxType != TaxType.Shipping
                                 select new
                                 {
                                     // `id` is the caller's `UniqueKey`. `unit_price` treats
                                     // `Amount` as the line total: 10.00 over quantity 4 gives
                                     // 2.50. A quantity of 0 throws `DivideByZeroException` while
                                     // the body is serialized, which returns the Exception code.
                                     id = r.UniqueKey,
                                     SKU = r.SKU,
                                     description = r.Description,
                                     quantity = r.Quantity,
                                     product_tax_code = r.TaxCode,
                                     unit_price = r.Amount / r.Quantity
                                 }
                });

                // The `line_items` query is lazy, so it is evaluated during `SerializeObject`
                // above, inside this try block.
                string resultHeader = NetUtil.HttpWebPost("", "", "", taxRequestURL, strRequestBody

                    , Timeout, "application/json", new System.Collections.Specialized.NameValueCollection(){ { "Authorization", "Token " + token } });

                var responseBody = new { order = new { transaction_id = "", user_id = "", transaction_date = DateTime.UtcNow, to_country = "", to_zip = "", to_state = "", to_city = "", to_street = "", amount = 0.00M, shipping = 0.00M, sales_tax = 0.00M, line_items = new[] { new { id = "", quantity = 0, product_identifier = "", product_tax_code = "", unit_price = 0.00M, discount = 0.00M, sales_tax = 0.00M } } } };
                // A reply that is not valid JSON throws here and is reported with the Exception
                // code instead of Success.
                JsonConvert.DeserializeAnonymousType(resultHeader, responseBody);

                //mark as processed
                response.ResponseCode = ResponseCodeType.Success;

                //convert to xml for detailed repsonse
                var detailedResponseXML = new XElement("taxjar", XElement.Parse(JsonConvert.DeserializeXmlNode(resultHeader).InnerXml));
                // Same XML wrapping as in `CancelTax`: the root is "taxjar" and the reply's single
                // top-level "order" property becomes the element inside it.
                response.DetailedResponse = detailedResponseXML.ToString();
            }
            catch (WebException ex)
            {
                // Same status mapping as `CancelTax`: 401, 403, 404 and 410 are Decline, any other
                // HTTP status is Error, and non-HTTP failures keep the existing code.
                if (ex.Status == WebExceptionStatus.ProtocolError)
                {
                    var httpResponse = ex.Response as HttpWebResponse;
                    if (httpResponse != null)
                    {
                        if (httpResponse.StatusCode == HttpStatusCode.Forbidden || httpResponse.StatusCode == HttpStatusCode.Gone || httpResponse.StatusCode == HttpStatusCode.Unauthorized || httpResponse.StatusCode == HttpStatusCode.NotFound)
                        {
                            //Declined.
                            response.ResponseCode = ResponseCodeType.Decline;
                        }
                        else
                        {
                            //Error.
                            response.ResponseCode = ResponseCodeType.Error;
                        }

                        Stream stream = httpResponse.GetResponseStream();

                        if (stream != null)
                        {
                            StreamReader streamReader = new StreamReader(stream);

                            response.Message = streamReader.ReadToEnd() + ". ";
                            streamReader.Close();
                        }
                    }
                    else
                    {
                        //Declined.
                        response.ResponseCode = ResponseCodeType.Decline;
                    }
                }

                // The exception text always ends the message, after the server body if one was
                // read.
                response.Message += ex.Message;
            }
            catch (Exception ex)
            {
                // Anything outside `WebException`, including a serialization or parsing failure,
                // lands here.
                response.ResponseCode = ResponseCodeType.Exception;
                response.Message = ex.Message;
            }

            return response;
        }

        /// <summary>
        /// Quotes tax for a request and writes the amounts into the matching `ResponseDetails`.
        /// Non-shipping details become `line_items` keyed by `UniqueKey`. The breakdown for each
        /// item is matched back by that id, and the shipping breakdown goes to the first
        /// shipping-type detail.
        /// </summary>
        public override TaxRateResponse GetTaxRates(TaxRateRequest request)
        {
            // The response is built from the request, and `ResponseDetails` is searched below by
            // each entry's `RequestDetail`.
            TaxRateResponse response = new TaxRateResponse(request);

            try
            { //Make sure minimum fields are filled
                string taxRequestURL = gatewayUrl + "taxes";

                // Guard clause: without a destination postal code, subdivision and city the call
                // returns Error at once, with no HTTP request made.
                if (string.IsNullOrEmpty(request.DestinationPostalCode) || string.IsNullOrEmpty(request.DestinationSubdivisionCode) || string.IsNullOrEmpty(request.DestinationCity))
                {
                    response.ResponseCode = ResponseCodeType.Error;
                    response.Message = "Not all required destination address fields have been filled.";
                    return response;
                }

                //Fill post body and serialize to JSON
                string strRequestBody = JsonConvert.SerializeObject(new
                {
                    from_city = request.OriginCity,
                    from_country = request.OriginCountryCode,
                    from_state = string.IsNullOrEmpty(request.OriginSubdivisionCode) ? "" : ((request.OriginCountryCode == "US" || request.OriginCountryCode == "CA") ? request.OriginSubdivisionCode.Substring(3) : ""),
                    from_street = request.OriginStreet,
                    from_zip = request.OriginPostalCode,

                    to_city = request.DestinationCity,
                    to_country = request.DestinationCountryCode,
                    to_state = string.IsNullOrEmpty(request.DestinationSubdivisionCode) ? "" : ((request.DestinationCountryCode == "US" || request.DestinationCountryCode == "CA") ? request.DestinationSubdivisionCode.Substring(3) : ""),
                    to_street = request.DestinationStreet,
                    to_zip = request.DestinationPostalCode,

                    amount = request.RequestDetails.Where(rd => rd.TaxType != TaxType.Shipping).Sum(rd => rd.Amount),
                    shipping = request.RequestDetails.Any(rd => rd.TaxType == TaxType.Shipping) ? request.RequestDetails.Where(rd => rd.TaxType == TaxType.Shipping).First().Amount : 0M,

                    customer_id = request.UserID,
                    line_items = from rd in request.RequestDetails
                                 where rd.TaxType != TaxType.Shipping
                                 select new
                                 {
                                     // Only id, quantity, tax code and unit price are sent. For
                                     // example, `Amount` 9.00 with `Quantity` 3 sends `unit_price`
                                     // 3.00, and a quantity of 0 leads to the Exception code.
                                     id = rd.UniqueKey,
                                     quantity = rd.Quantity,
                                     product_tax_code = rd.TaxCode,
                                     unit_price = rd.Amount / rd.Quantity
                                 }
                });

                // The body's `amount` is the sum of all non-shipping `Amount` values. `shipping`
                // is the amount of the first shipping-type detail only: shipping lines of 5.00 and
                // 3.00 send 5.00.
                string resultHeader = NetUtil.HttpWebPost("", "", "", taxRequestURL, strRequestBody
                    , Timeout, "application/json", new System.Collections.Specialized.NameValueCollection(){ { "Authorization", "Token " + token } });

                // The anonymous object is only a type template for the reply shape; the values it
                // holds are discarded on the next line.
                var responseBody = new { tax = new { order_total_amount = 0.00M, shipping = 0.00M, taxable_amount = 0.00M, amount_to_collect = 0.00M, rate = 0.00M, has_nexus = false, freight_taxable = false, tax_source = "", jurisdictions = new { state = "", country = "", county = "", city = "" }, breakdown = new { taxable_amount = 0.00M, tax_collectable = 0.00M, combined_tax_rate = 0.00M, state_taxable_amount = 0.00M, state_tax_rate = 0.00M, state_tax_collectable = 0.00M, county_taxable_amount = 0.00M, county_tax_rate = 0.00M, county_tax_collectable = 0.00M, city_taxable_amount = 0.00M, city_tax_rate = 0.00M, city_tax_collectable = 0.00M, special_district_taxable_amount = 0.00M, special_tax_rate = 0.00M, special_district_tax_collectable = 0.00M, country_taxable_amount = 0.00M, country_tax_rate = 0.00M, country_tax_collectable = 0.00M, shipping = new { id = "", taxable_amount = 0.00M, tax_collectable = 0.00M, combined_tax_rate = 0.00M, state_taxable_amount = 0.00M, state_sales_tax_rate = 0.00M, state_amount = 0.00M, county_taxable_amount = 0.00M, county_tax_rate = 0.00M, county_amount = 0.00M, city_taxable_amount = 0.00M, city_tax_rate = 0.00M, city_amount = 0.00M, special_taxable_amount = 0.00M, special_tax_rate = 0.00M, special_district_amount = 0.00M, country_taxable_amount = 0.00M, country_tax_rate = 0.00M, country_amount = 0.00M }, line_items = new[] { new { id = "", taxable_amount = 0.00M, tax_collectable = 0.00M, combined_tax_rate = 0.00M, state_taxable_amount = 0.00M, state_sales_tax_rate = 0.00M, state_amount = 0.00M, county_taxable_amount = 0.00M, county_tax_rate = 0.00M, county_amount = 0.00M, city_taxable_amount = 0.00M, city_tax_rate = 0.00M, city_amount = 0.00M, special_district_taxable_amount = 0.00M, special_tax_rate = 0.00M, special_district_amount = 0.00M, country_taxable_amount = 0.00M, country_tax_rate = 0.00M, country_tax_collectable = 0.00M, country_amount = 0.00M } } } } };

                // JSON keys absent from the reply leave their members at default values. That is
                // why `breakdown` and `shipping` are null-checked before use.
                responseBody = JsonConvert.DeserializeAnonymousType(resultHeader, responseBody);
                //mark as sucessful
                response.ResponseCode = ResponseCodeType.Success;

                // Success is set before this step, so any failure while applying the breakdown
                // falls into the general catch and becomes Exception.
                if (responseBody.tax.breakdown != null)
                {
                    //cycle through line items and assign taxes
                    foreach (var lineItem in responseBody.tax.breakdown.line_items)
                    {
                        // The match is on the id sent as `UniqueKey`. With duplicate keys only the
                        // first detail is updated, and an id with no match is skipped.
                        TaxRateResponseDetail responseDetail = response.ResponseDetails.Where(rd => rd.RequestDetail.UniqueKey == lineItem.id).FirstOrDefault();

                        if (responseDetail != null)
                        {
                            // Each jurisdiction level has a fixed exemption slot: country→1,
                            // state→2, county→3, city→4, special district→5. A level is written
                            // only when its amount is positive and its exemption number is empty;
                            // otherwise the detail's `TaxAmount` keeps its prior value.
                            if (lineItem.country_amount > 0M && String.IsNullOrEmpty(request.TaxExemptionNumber1))
                            {
                                responseDetail.TaxAmount1 = lineItem.country_amount;
                            }

                            if (lineItem.state_amount > 0M && String.IsNullOrEmpty(request.TaxExemptionNumber2))
                            {
                                responseDetail.TaxAmount2 = lineItem.state_amount;
                            }

                            if (lineItem.county_amount > 0M && String.IsNullOrEmpty(request.TaxExemptionNumber3))
                            {
                                responseDetail.TaxAmount3 = lineItem.county_amount;
                            }

                            if (lineItem.city_amount > 0M && String.IsNullOrEmpty(request.TaxExemptionNumber4))
                            {
                                responseDetail.TaxAmount4 = lineItem.city_amount;
                            }

                            if (lineItem.special_district_amount > 0M && String.IsNullOrEmpty(request.TaxExemptionNumber5))
                            {
                                responseDetail.TaxAmount5 = lineItem.special_district_amount;
                            }

                        }
                    }

                    //Assign Tax for the shipping fee if there is one
                    if (responseBody.tax.breakdown.shipping != null)
                    {
                        // Shipping is never sent as a line item, so its breakdown can only be
                        // matched by type, and it goes to the first shipping-type detail found.
                        TaxRateResponseDetail responseDetail = response.ResponseDetails.Where(rd => rd.RequestDetail.TaxType == TaxType.Shipping).FirstOrDefault();

                        if (responseDetail != null)
                        {
                            // Uses the same level-to-exemption-slot pairing and the same
                            // positive-amount rule as the line items above.
                            if (responseBody.tax.breakdown.shipping.country_amount > 0M && String.IsNullOrEmpty(request.TaxExemptionNumber1))
                            {
                                responseDetail.TaxAmount1 = responseBody.tax.breakdown.shipping.country_amount;
                            }

                            if (responseBody.tax.breakdown.shipping.state_amount > 0M && String.IsNullOrEmpty(request.TaxExemptionNumber2))
                            {
                                responseDetail.TaxAmount2 = responseBody.tax.breakdown.shipping.state_amount;
                            }

                            if (responseBody.tax.breakdown.shipping.county_amount > 0M && String.IsNullOrEmpty(request.TaxExemptionNumber3))
                            {
                                responseDetail.TaxAmount3 = responseBody.tax.breakdown.shipping.county_amount;
                            }

                            if (responseBody.tax.breakdown.shipping.city_amount > 0M && String.IsNullOrEmpty(request.TaxExemptionNumber4))
                            {
                                responseDetail.TaxAmount4 = responseBody.tax.breakdown.shipping.city_amount;
                            }

                            if (responseBody.tax.breakdown.shipping.special_district_amount > 0M && String.IsNullOrEmpty(request.TaxExemptionNumber5))
                            {
                                responseDetail.TaxAmount5 = responseBody.tax.breakdown.shipping.special_district_amount;
                            }

                        }
                    }
                }

                //convert to xml for detailed repsonse
                var detailedResponseXML = new XElement("taxjar", XElement.Parse(JsonConvert.DeserializeXmlNode(resultHeader).InnerXml));
                // Saves the whole reply, including fields not copied into `ResponseDetails`, as
                // XML under a "taxjar" root.
                response.DetailedResponse = detailedResponseXML.ToString();
            }
            catch (WebException ex)
            {
                // Uses the same status mapping as the other operations.
                if (ex.Status == WebExceptionStatus.ProtocolError)
                {
                    var httpResponse = ex.Response as HttpWebResponse;
                    if (httpResponse != null)
                    {
                        if (httpResponse.StatusCode == HttpStatusCode.Forbidden || httpResponse.StatusCode == HttpStatusCode.Gone || httpResponse.StatusCode == HttpStatusCode.Unauthorized || httpResponse.StatusCode == HttpStatusCode.NotFound)
                        {
                            //Declined.
                            response.ResponseCode = ResponseCodeType.Decline;
                        }
                        else
                        {
                            //Error.
                            response.ResponseCode = ResponseCodeType.Error;
                        }

                        Stream stream = httpResponse.GetResponseStream();

                        if (stream != null)
                        {
                            StreamReader streamReader = new StreamReader(stream);

                            response.Message = streamReader.ReadToEnd() + ". ";
                            streamReader.Close();
                        }
                    }
                    else
                    {
                        //Declined.
                        response.ResponseCode = ResponseCodeType.Decline;
                    }
                }

                // For a protocol error with a readable body, the final message is the body, then
                // ". ", then the exception text.
                response.Message += ex.Message;
            }
            catch (Exception ex)
            {
                response.ResponseCode = ResponseCodeType.Exception;
                // This also catches an error from the required-field guard, which sets `Error` and
                // returns before any exception can happen.
                response.Message = ex.Message;
            }

            return response;
        }
    }
}
