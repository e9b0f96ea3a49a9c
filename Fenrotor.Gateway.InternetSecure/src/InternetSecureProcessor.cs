using System;
using System.Linq;
using System.Xml.Linq;
using System.Collections.Specialized;
using System.Text;
using Fenrotor.Net;
using Fenrotor.Globalization;
using System.Web;
using System.Text.RegularExpressions;
using System.Globalization;
using System.IO;

namespace Fenrotor.Gateway.InternetSecure
{
    /// <summary>Defines methods used to interact with iSecure web services</summary>
	public class InternetSecureProcessor : Processor
	{
        /// <summary>
        /// These are fixed in the constructor and never changed afterwards, so one instance always
        /// talks to one environment with one gateway id.
        /// </summary>
        private bool testMode;
        private string gatewayUrl = String.Empty;
        private string gatewayID = String.Empty;

        /// <summary>Default constructor supplies credentials used to connect to iSecure web service and test mode flag, which indicates if requests are intended for integration or production web services</summary>
        /// <param name="testMode">Flag that indicates if requests are intended for the iSecure integration or production web service</param>
        public InternetSecureProcessor(bool testMode, string gatewayID)
            : this(testMode, gatewayID, 30000)
        {
        }

        /// <summary>Default constructor supplies credentials used to connect to iSecure web service and test mode flag, which indicates if requests are intended for integration or production web services. A connection and request timeout value is also supplied</summary>
        /// <param name="testMode">Flag that indicates if requests are intended for the iSecure integration or production web service</param>
        /// <param name="timeout">Default timeout value for request</param>
        public InternetSecureProcessor(bool testMode, string gatewayID, int timeout)
        {
            // These flags advertise which operations callers may invoke on this processor.
            this.SupportedMethods = (
                            SupportedMethodFlag.Invoice
                            | SupportedMethodFlag.Authorize
                            | SupportedMethodFlag.Purchase
                            | SupportedMethodFlag.Capture
                            | SupportedMethodFlag.Refund
                            | SupportedMethodFlag.Void
                            ); ;

            // Default credential values
            this.testMode = testMode;
            
            // Test mode selects the integration host, and live mode the production host. The
            // trailing "?" is part of the URL, and the fields go in the body.
            if (this.testMode)
            {
                this.gatewayUrl = "https://www.isecuregateway.com/api/transact.php?";
            }
            else
            {
                this.gatewayUrl = "https://gateway.isecure.net/api/transact.php?";
            }

            // The id is written into every request's gateway_id element as given, with no check
            // for null or empty.
            this.gatewayID = gatewayID;

            // The timeout is passed to every HttpWebPost call. The shorter constructor supplies
            // 30000.
            this.Timeout = timeout;

            // This sets the TLS version for every connection made through ServicePointManager in
            // the whole AppDomain, not just this processor's, and each new instance sets it again.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
        }

        /// <summary>Invoice operation. Accepts a payment submission with a contractual commitment to settle the transaction amount. This is also known as Receivable or AR.</summary>
        /// <param name="request">Invoice request</param>
        /// <returns>Invoice response</returns>
        public override InvoiceResponse Invoice(InvoiceRequest request)
        {
            // No gateway call is made. Every invoice is reported as Approved whatever the request
            // holds.
            var response = new InvoiceResponse();
            response.ResponseCode = ResponseCodeType.Approved;
            return response;
        }

        /// <summary>Authorization operation. Authorizes a sale, capture funds on the cardholders' card.</summary>
        /// <param name="request">Authorization request</param>
        /// <returns>Authorization response</returns>
        public override AuthorizationResponse Authorize(AuthorizationRequest request)
        {
            // Nothing escapes this method. A failure while building the request, posting, parsing
            // or mapping is returned as ResponseCode Exception carrying the exception message.
            try
            {
                var parameters = new NameValueCollection();
                parameters["content-type"] = "text/xml";

                var authorization = new XElement("transaction",
                    new XElement("gateway_id", gatewayID),
                    new XElement("transaction_type", "A"),
                    new XElement("invoice_id", request.OrderID),
                    new XElement("amount", Math.Round(request.Amount, 2).ToString("0.00", CultureInfo.InvariantCulture)),
                    new XElement("description", request.Description.Replace("&", "")),
                    new XElement("cardholder", request.BillingFirstName + " " + request.BillingLastName),
                    new XElement("company", request.BillingCompany),
                    new XElement("address", request.BillingStreetSingleLine),
                    new XElement("city", request.BillingCity),
                    new XElement("state", Subdivision.GetSubdivisionByIsoCode(request.BillingSubdivisionCode).Name),
                    new XElement("zip_code", request.BillingPostalCode),
                    new XElement("country", request.BillingCountryCode),
                    new XElement("phone", request.BillingPhone),
                    new XElement("email", request.BillingEmail),

                    new XElement("ship_to_cardholder", request.ShippingFirstName + " " + request.ShippingLastName),
                    new XElement("ship_to_company", request.ShippingCompany),
                    new XElement("ship_to_address", request.ShippingStreetSingleLine),
                    new XElement("ship_to_city", request.ShippingCity),
                    new XElement("ship_to_state", Subdivision.GetSubdivisionByIsoCode(request.ShippingSubdivisionCode).Name),
                    new XElement("ship_to_zip_code", request.ShippingPostalCode),
                    new XElement("ship_to_country", request.ShippingCountryCode),
                    new XElement("ship_to_phone", request.ShippingPhone),
                    new XElement("ship_to_email", request.ShippingEmail),

                    new XElement("cc_number", request.CreditCardNumber.Replace(" ", "")),
                    new XElement("cc_exp", request.ExpiryMonth.Value.ToString("00")),
                    new XElement("cc_exp_year", request.ExpiryYear.Value),
                    new XElement("cc_cvv", request.Cvv),

                    new XElement("x_response_type", "content")
                    );

                StringBuilder sb = new StringBuilder();
                // XElement.Save to a StringWriter writes an XML declaration naming utf-16, because
                // that is the StringWriter's encoding. The declaration is sent as part of the
                // field.
                authorization.Save(new StringWriter(sb));
                
                parameters["transaction"] = sb.ToString();

                // The serialized XML travels as the URL-encoded "transaction" form field in the
                // POST body, next to the other fields.
                var raw = NetUtil.HttpWebPost(gatewayUrl, BuildQueryString(parameters), Timeout);
                var authorizationResponse = XDocument.Parse(raw);

                var authorizationResponseObject = GetAuthorizationResponse(authorizationResponse);
                return authorizationResponseObject;
            }

            catch (Exception ex)
            {
                var authorizationResponseObject = new AuthorizationResponse();

                authorizationResponseObject.ResponseCode = ResponseCodeType.Exception;
                authorizationResponseObject.Message = ex.Message;

                return authorizationResponseObject;
            }
        }

        /// <summary>Purchase operation. This operation creates both an authorization for funds and a capture for the credit card transaction.</summary>
        /// <param name="request">Purchase request</param>
        /// <returns>Purchase response</returns>
        public override PurchaseResponse Purchase(PurchaseRequest request)
        {
            // Sends the same request as Authorize with transaction type "S" (sale), which
            // captures the charge at once. The response object type differs too.
            try
            {
                var parameters = new NameValueCollection();
                parameters["content-type"] = "text/xml";

                var authorization = new XElement("transaction",
                    new XElement("gateway_id", gatewayID),
                    new XElement("transaction_type", "S"),
                    new XElement("invoice_id", request.OrderID),
                    new XElement("amount", Math.Round(request.Amount, 2).ToString("0.00", CultureInfo.InvariantCulture)),
                    new XElement("description", request.Description.Replace("&", "")),
                    new XElement("cardholder", request.BillingFirstName + " " + request.BillingLastName),
                    new XElement("company", request.BillingCompany),
                    new XElement("address", request.BillingStreetSingleLine),
                    new XElement("city", request.BillingCity),
                    new XElement("state", Subdivision.GetSubdivisionByIsoCode(request.BillingSubdivisionCode).Name),
                    new XElement("zip_code", request.BillingPostalCode),
                    new XElement("country", request.BillingCountryCode),
                    new XElement("phone", request.BillingPhone),
                    new XElement("email", request.BillingEmail),

                    new XElement("ship_to_cardholder", request.ShippingFirstName + " " + request.ShippingLastName),
                    new XElement("ship_to_company", request.ShippingCompany),
                    new XElement("ship_to_address", request.ShippingStreetSingleLine),
                    new XElement("ship_to_city", request.ShippingCity),
                    new XElement("ship_to_state", Subdivision.GetSubdivisionByIsoCode(request.ShippingSubdivisionCode).Name),
                    new XElement("ship_to_zip_code", request.ShippingPostalCode),
                    new XElement("ship_to_country", request.ShippingCountryCode),
                    new XElement("ship_to_phone", request.ShippingPhone),
                    new XElement("ship_to_email", request.ShippingEmail),

                    new XElement("cc_number", request.CreditCardNumber.Replace(" ", "")),
                    new XElement("cc_exp", request.ExpiryMonth.Value.ToString("00")),
                    new XElement("cc_exp_year", request.ExpiryYear.Value),
                    new XElement("cc_cvv", request.Cvv),

                    new XElement("x_response_type", "content")
                    );

                StringBuilder sb = new StringBuilder();
                authorization.Save(new StringWriter(sb));

                parameters["transaction"] = sb.ToString();

                var raw = NetUtil.HttpWebPost(gatewayUrl, BuildQueryString(parameters), Timeout);
                var authorizationResponse = XDocument.Parse(raw);

                var purchaseResponseObject = GetPurchaseResponse(authorizationResponse);

                return purchaseResponseObject;
            }

            catch (Exception ex)
            {
                var purchaseResponseObject = new PurchaseResponse();

                purchaseResponseObject.ResponseCode = ResponseCodeType.Exception;
                purchaseResponseObject.Message = ex.Message;

                return purchaseResponseObject;
            }
        }

        /// <summary>Capture operation. Used to capture funds from an existing authorization</summary>
        /// <param name="request">Capture request</param>
        /// <returns>Capture response</returns>
		public override CaptureResponse Capture(CaptureRequest request)
		{
            try
            {
                var parameters = new NameValueCollection();

                parameters["content-type"] = "text/xml";
                // The reference and token from the earlier transaction go as separate form fields,
                // outside the XML.
                parameters["request_id"] = request.ReferenceID;
                parameters["token"] = request.Token;

                var authorization = new XElement("transaction",
                    new XElement("gateway_id", gatewayID),
                    new XElement("transaction_type", "C"),
                    new XElement("transaction_id", request.TransactionID),
                    new XElement("amount", Math.Round(request.Amount, 2).ToString("0.00", CultureInfo.InvariantCulture)),
                    new XElement("description", request.Description.Replace("&", ""))
                    );

                StringBuilder sb = new StringBuilder();
                authorization.Save(new StringWriter(sb));

                parameters["transaction"] = sb.ToString();

                var raw = NetUtil.HttpWebPost(gatewayUrl, BuildQueryString(parameters), Timeout);
                var authorizationResponse = XDocument.Parse(raw);

                var captureResponseObject = GetCaptureResponse(authorizationResponse);

                return captureResponseObject;
            }

            catch (Exception ex)
            {
                var captureResponseObject = new CaptureResponse();

                captureResponseObject.ResponseCode = ResponseCodeType.Exception;
                captureResponseObject.Message = ex.Message;

                return captureResponseObject;
            }

        }

        /// <summary>Refund operation. Used to refund captured funds.</summary>
        /// <param name="request">Refund request</param>
        /// <returns>Refund response</returns>
        public override RefundResponse Refund(RefundRequest request)
        {
            try
            {
                var parameters = new NameValueCollection();

                parameters["content-type"] = "text/xml";
                parameters["request_id"] = request.ReferenceID;
                parameters["token"] = request.Token;

                var authorization = new XElement("transaction",
                    new XElement("gateway_id", gatewayID),
                    new XElement("transaction_type", "R"),
                    new XElement("transaction_id", request.TransactionID),
                    new XElement("amount", Math.Round(request.Amount, 2).ToString("0.00", CultureInfo.InvariantCulture))
                    );

                StringBuilder sb = new StringBuilder();
                authorization.Save(new StringWriter(sb));

                parameters["transaction"] = sb.ToString();

                var raw = NetUtil.HttpWebPost(gatewayUrl, BuildQueryString(parameters), Timeout);
                var authorizationResponse = XDocument.Parse(raw);

                var refundResponseObject = GetRefundResponse(authorizationResponse);

                return refundResponseObject;
            }

            catch (Exception ex)
            {
                var refundResponseObject = new RefundResponse();

                refundResponseObject.ResponseCode = ResponseCodeType.Exception;
                refundResponseObject.Message = ex.Message;

                return refundResponseObject;
            }
        }

        /// <summary>Void operation. Used to cancel invoices, authorizations, or other types of request. Cannot be used to get refunds, or to cancel refunds.</summary>
        /// <param name="request">Void request</param>
        /// <returns>Void response</returns>
        public override VoidResponse Void(VoidRequest request)
        {
            try
            {
                var parameters = new NameValueCollection();

                parameters["content-type"] = "text/xml";
                parameters["request_id"] = request.ReferenceID;
                parameters["token"] = request.Token;

                var authorization = new XElement("transaction",
                    new XElement("gateway_id", gatewayID),
                    new XElement("transaction_type", "V"),
                    new XElement("transaction_id", request.TransactionID),
                    new XElement("amount", Math.Round(request.Amount, 2).ToString("0.00", CultureInfo.InvariantCulture))
                    );

                StringBuilder sb = new StringBuilder();
                authorization.Save(new StringWriter(sb));

                parameters["transaction"] = sb.ToString();

                string raw = string.Empty;

                // Void posts to its own path rather than gatewayUrl, on the same host that test
                // mode selects for the other operations.
                if (testMode)
                {
                    raw = NetUtil.HttpWebPost("https://www.isecuregateway.com/void_response/index.php", BuildQueryString(parameters), Timeout);
                }
                else
                {
                    raw = NetUtil.HttpWebPost("https://gateway.isecure.net/void_response/index.php", BuildQueryString(parameters), Timeout);
                }


                var authorizationResponse = XDocument.Parse(raw);

                var voidResponseObject = GetVoidResponse(authorizationResponse);

                return voidResponseObject;
            }

            catch (Exception ex)
            {
                var voidResponseObject = new VoidResponse();

                voidResponseObject.ResponseCode = ResponseCodeType.Exception;
                voidResponseObject.Message = ex.Message;

                return voidResponseObject;
            }
        }

        /// <summary>
        /// Missing elements become "" rather than null. Descendants searches the whole document, so
        /// the first element with each name is used wherever it sits.
        /// </summary>
        private VoidResponse GetVoidResponse(XDocument o)
        {
            VoidResponse result = new VoidResponse();

            result.ResponseCode = GetResponseCode(o);

            result.Message = o.Descendants("result_text").FirstOrDefault() == null ? "" : o.Descendants("result_text").FirstOrDefault().Value;

            // Set primary response
            result.ReferenceID = o.Descendants("request_id").FirstOrDefault() == null ? "" : o.Descendants("request_id").FirstOrDefault().Value;

            result.TransactionID = o.Descendants("transaction_id").FirstOrDefault() == null ? "" : o.Descendants("transaction_id").FirstOrDefault().Value;

            // Serialize the whole message as detailed response
            var detailedResponse = new XElement("detailed_response");
            // Every element nested anywhere under each "response" element is copied. A grandchild
            // therefore appears both inside its parent's copy and again at the top level of
            // detailed_response.
            detailedResponse.Add(o.Descendants("response").Descendants());
            result.DetailedResponse = detailedResponse.ToString();

            return result;
        }

        private RefundResponse GetRefundResponse(XDocument o)
        {
            RefundResponse result = new RefundResponse();

            result.ResponseCode = GetResponseCode(o);

            result.Message = o.Descendants("result_text").FirstOrDefault() == null ? "" : o.Descendants("result_text").FirstOrDefault().Value;

            // Set primary response
            result.ReferenceID = o.Descendants("request_id").FirstOrDefault() == null ? "" : o.Descendants("request_id").FirstOrDefault().Value;

            result.TransactionID = o.Descendants("transaction_id").FirstOrDefault() == null ? "" : o.Descendants("transaction_id").FirstOrDefault().Value;

            // Serialize the whole message as detailed response
            var detailedResponse = new XElement("detailed_response");
            detailedResponse.Add(o.Descendants("response").Descendants());
            result.DetailedResponse = detailedResponse.ToString();

            return result;
        }

        private CaptureResponse GetCaptureResponse(XDocument o)
        {
            CaptureResponse result = new CaptureResponse();

            // This is primarily a capture operation

            result.ResponseCode = GetResponseCode(o);

            result.Message = o.Descendants("result_text").FirstOrDefault() == null ? "" : o.Descendants("result_text").FirstOrDefault().Value;

            // Set primary response
            result.ReferenceID = o.Descendants("request_id").FirstOrDefault() == null ? "" : o.Descendants("request_id").FirstOrDefault().Value;

            result.TransactionID = o.Descendants("transaction_id").FirstOrDefault() == null ? "" : o.Descendants("transaction_id").FirstOrDefault().Value;

            // Serialize the whole message as detailed response
            var detailedResponse = new XElement("detailed_response");
            detailedResponse.Add(o.Descendants("response").Descendants());
            result.DetailedResponse = detailedResponse.ToString();

            return result;
        }

        private AuthorizationResponse GetAuthorizationResponse(XDocument o)
        {
            // Authorization replies are parsed by the purchase mapper, so both get the same code,
            // token, AVS and CVV handling.
            AuthorizationResponse result = new AuthorizationResponse(GetPurchaseResponse(o));
            return result;
        }

        /// <summary>
        /// Maps the gateway's "result" text to a ResponseCodeType. Only the first "result" element
        /// in the whole document is read. If there is none, .Value throws and the calling
        /// operation's catch turns that into an Exception response.
        /// </summary>
        private ResponseCodeType GetResponseCode(XDocument o)
        {
            var iSecureResponseCode = o.Descendants("result").FirstOrDefault().Value;

            // 1 - Transaction was approved
            if (iSecureResponseCode == "1" || iSecureResponseCode == "111" || iSecureResponseCode == "999" || iSecureResponseCode == "1000" || iSecureResponseCode == "1001" || iSecureResponseCode == "1002" || iSecureResponseCode == "1003")
                return ResponseCodeType.Approved;
            // 0 - Transaction was declined by processor.
            // 2 - Transaction was declined.
            // 11 - Max transaction amount error

            if (iSecureResponseCode == "0" || iSecureResponseCode == "2" || iSecureResponseCode == "11" || iSecureResponseCode == "693" || iSecureResponseCode == "695" || iSecureResponseCode == "696" || iSecureResponseCode == "697")
                return ResponseCodeType.Declined;

            // 208 - Business processing configuation exceeds transaction amount
            // Hard declines on header "Downgrade to AVS and CVV2 to check to see if the transaction will downgrade. If they do not downgrade and you get hardo declines you can attempt to resubmit the transaction.
            // 141 - Error Header Missing
            // 1000
            // 300 = Duplicate
            // UKNOWN SYSTEM ERROR = 995
            // 411 – Chargeback - Label that is used to specify that a chargeback has been received on a transaction.
            // 412 - Chargeback Pending - Notificaiton request that a chargeback was pending and a request for AO will be requested.
            // 900 - Could not find gateway DEPRICATED
            // 901 - Machine error: Generally a MID/PW error but could also be a trans limit on gateway. Check the response to know exactly what happend.
            // 902 - te.decode(): decode error DEPRICATED
            // 903 - Chargeback: Response received on 01/03/2012 Transaction was not approved but was biiled and placed in suspense for cashback generally due to the splitting of transaction amounts. Use this code to void the transaction.
            // 904 - Unknown Message Format DEPRICATED
            // 905 - Unknown Transaction Status DEPRICATED
            // 906 - Unkonwn Process DEPRICATED
            // 907 - Unknown Transaction DEPRICATED
            // 908 - Invalid Merchant Account
            // 909 - The gateway is down and cannot be accepting transaction submissions. Please retry at a later time or call us to discuss the situation.
            // 910 - Invalid Merchant Account
            // 911 - Underlying Banking Provider Down
            // 912 - Gateway in Test Mode
            // 913 - Channel sytem error DEPRICATED
            // 914 - Gateway Routing Failed DEPRICATED
            // 915 - Generic Failure DEPRICATED
            // 916 - Underlying Network Provider Declined Transaction. Please retry at a later time.
            // 917 - Precheck Failed.
            // 918 - Gateway in Redundancy Mode - If using a non-redundant bank it should be moved to redundancy mode.
            // 919 - Network Error - The authorooozation for the transaction timed out due to internal routing to the paymnt provider not the payment processor.
            // 930 - Transaction Failed
            // 931 - Sales Transaction Completed
            // 932 - Find gateway operation returned false DEPRICATED
            // 933 - Account not certified for live use
            // 934 - Web Service did not completed reuqest
            // 935 - Binary Structure Generation Failed
            // 936 - IPipe Response Invalid
            // 995 - Unkown system error DEPRICATED
            // 900 - Unable to forward transaction request to machine
            // 901 - Unable to write to records of pending transaction.
            // 902 - decode error
            // 903 - Unknown error
            // 904 - Unable to fetch latest message
            // 905 - Unknown Transaction Status
            // 906 - Unknown Process
            // 907 - Unable to find transaction
            // 10000 - Recurring Transaction Success
            // 10010 - Duplicate record already exists
            // 10020 - Transaction already completed
            // 10030 - Unable to lookup record with given id
            // 10040 - Unable to process request because of an error
            // 10050 - Given parameters match multiple records
            // 10060 - Recurring transation for account id not added

            else if (Regex.Match(iSecureResponseCode, @"10\d\d0").Success || iSecureResponseCode == "695" || iSecureResponseCode == "99" || iSecureResponseCode == "208" || iSecureResponseCode == "141" || iSecureResponseCode == "1000")
                return ResponseCodeType.Error;

            else if (iSecureResponseCode == "903")
                return ResponseCodeType.Declined;

            // Any code not listed, including an empty result, falls through to Declined.
            return ResponseCodeType.Declined;
        }

        private PurchaseResponse GetPurchaseResponse(XDocument o)
        {
            var result = new PurchaseResponse();

            result.ResponseCode = GetResponseCode(o);

            result.Message = o.Descendants("result_text").FirstOrDefault() == null ? "" : o.Descendants("result_text").FirstOrDefault().Value;

            result.ReferenceID = o.Descendants("request_id").FirstOrDefault() == null ? "" : o.Descendants("request_id").FirstOrDefault().Value;

            result.TransactionID = o.Descendants("transaction_id").FirstOrDefault() == null ? "" : o.Descendants("transaction_id").FirstOrDefault().Value;

            // Token is only read here, so Authorize and Purchase are the operations that return
            // one.
            result.Token = o.Descendants("token").FirstOrDefault() == null ? "" : o.Descendants("token").FirstOrDefault().Value;

            // AVS Code
            if (o.Descendants("avs_response").FirstOrDefault() != null)
            {
                var avsResponse = o.Descendants("avs_response").FirstOrDefault().Value;

                // Matches
                if (avsResponse == "X" || avsResponse == "Y")
                {
                    result.AvsResponseCode = AvsResponseCodeType.Match;
                }

                // No Match
                else if (avsResponse == "A" || avsResponse == "B" || avsResponse == "C" || avsResponse == "E" || avsResponse == "G" || avsResponse == "P" || avsResponse == "S" || avsResponse == "W")
                {
                    result.AvsResponseCode = AvsResponseCodeType.NoMatch;
                }

                // Not Avaialble
                else if (avsResponse == "I" || avsResponse == "N" || avsResponse == "R" || avsResponse == "U" || avsResponse == "S")
                {
                    result.AvsResponseCode = AvsResponseCodeType.NotAvailable;
                }

                else if (avsResponse == "D")
                {
                    result.AvsResponseCode = AvsResponseCodeType.AddressMatchOnly;
                }

                else if (avsResponse == "M" || avsResponse == "Q")
                {
                    result.AvsResponseCode = AvsResponseCodeType.PostalCodeMatchOnly;
                }

                else
                {
                    result.AvsResponseCode = AvsResponseCodeType.NoMatch;
                }
            }

            // CVV Code
            if (o.Descendants("cvv_result").FirstOrDefault() != null)
            {
                var cvvResponse = o.Descendants("cvv_result").FirstOrDefault().Value;

                if (cvvResponse == "M")
                {
                    result.CvvResponseCode = CvvResponseCodeType.Match;
                }
                else if (cvvResponse == "N")
                {
                    result.CvvResponseCode = CvvResponseCodeType.NoMatch;
                }
                else
                {
                    result.CvvResponseCode = CvvResponseCodeType.NotAvailable;
                }
            }

            // Serialize the whole message as detailed response
            var detailedResponse = new XElement("detailed_response");
            detailedResponse.Add(o.Descendants("response").Descendants());
            result.DetailedResponse = detailedResponse.ToString();

            return result;
        }

        /// <summary>
        /// Form-encodes the pairs in insertion order, and every pair ends with "&amp;". For example
        /// {a=1, b=x y} gives "a=1&amp;b=x+y&amp;". An empty collection gives "". A null value
        /// becomes "key=&amp;" because string concatenation treats null as empty.
        /// </summary>
        private string BuildQueryString(NameValueCollection c)
        {
            var result = string.Empty;

            foreach (var key in c.AllKeys)
            {
                result += HttpUtility.UrlEncode(key) + "=" + HttpUtility.UrlEncode(c[key]) + "&";
            }

            return result;
        }
    }
}
