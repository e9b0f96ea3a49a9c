/*
 * Runs card payments against a remote gateway by posting form-encoded fields over HTTPS and
 * reading a query-string-style reply. Each public operation fills a NameValueCollection, and
 * DirectectPostResponseToString turns it into a request body with a SHA-512 signature from GetHMAC
 * appended. NetUtil.HttpWebPost sends that body, and HttpUtility.ParseQueryString parses the
 * reply. A Get…Result or Get…Response helper then maps the reply onto the framework's response
 * type, with an XML dump of every returned field. Purchase and Authorize can return an HTML form
 * for a 3-D Secure step, which PostPurchase or PostAuthorize later completes using the MD and
 * PaRes values posted back by the browser.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Net;
using System.Security.Cryptography;
using System.Web;
using System.Xml.Linq;
using System.Text.RegularExpressions;
using Fenrotor.Gateway;
using Fenrotor.Net;
using Fenrotor.Globalization;

namespace Fenrotor.Gateway.Cardstream
{
    /// <summary>
    /// Every operation reads the three fields below, which are set once in the constructor; apart
    /// from Timeout and SupportedMethods, this class keeps no other instance state.
    /// </summary>
    public class CardstreamDirectProcessor : Processor
    {
        #region [ Private variables ]

        /// <summary>
        /// Endpoint for every request; each operation posts to this one address and tells the calls
        /// apart only by the "action" field in the body.
        /// </summary>
        string gatewayUrl = "";
        /// <summary>
        /// Sent as the merchantID field by every operation except PostPurchase and PostAuthorize.
        /// </summary>
        string merchantID = "";
        /// <summary>
        /// Never sent to the gateway itself; GetHMAC appends it to the signed string, so a wrong
        /// value makes every signature differ from what the gateway computes.
        /// </summary>
        string sharedKey = "";

        #endregion

        #region [ Constructors ]

        /// <summary>
        /// Creates a new instance of the Processor class with the specified username and password.
        /// </summary>
        /// <param name="merchantID">The username of the processor.</param>
        /// <param name="sharedKey">The password of the processor.</param>
        /// <remarks>
        /// The default timeout of 30 seconds is used with this constructor.
        /// </remarks>
        public CardstreamDirectProcessor(string merchantID, string sharedKey)
            : this(merchantID, sharedKey, 30000)
        {
        }


        /// <summary>
        /// Creates a new instance of the Processor class with the specified username and password.
        /// </summary>
        /// <param name="merchantID">The username of the processor.</param>
        /// <param name="sharedKey">The password of the processor.</param>
        /// <param name="timeout">The timeout to use when communicating with the gateway, measured in milliseconds.</param>
        /// <remarks>
        /// The specified timeout value is only used when communicating with the gateway.
        /// </remarks>
        public CardstreamDirectProcessor(string merchantID, string sharedKey, int timeout)
        {
            // The flag set is stored as a raw integer cast to SupportedMethodFlag, so which
            // operations it enables can only be read from the enum's bit values.
            this.SupportedMethods = (SupportedMethodFlag)914511;

            gatewayUrl = "https://gateway.cardstream.com/direct/";

            this.merchantID = merchantID;
            this.sharedKey = sharedKey;

            // Milliseconds; every NetUtil.HttpWebPost call in this class receives this value.
            this.Timeout = timeout;

            // ServicePointManager.SecurityProtocol is static, so this assignment limits the whole
            // AppDomain to TLS 1.2 and affects connections made by other code, not just this
            // processor.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
        }
        #endregion

        #region [ Private methods ]

        /// <summary>
        /// Only responseCode "0" and "65802" count as Success. Anything else, including a reply
        /// with no responseCode key at all (the indexer returns null), becomes GatewayError. Every
        /// mapper and CreatePayment/UpdatePayment rely on this one rule.
        /// </summary>
        private ResponseCodeType GetResponseCodeTypeByResponseCode(NameValueCollection nvc)
        {
            if (nvc["responseCode"] == "0")
            {
                return ResponseCodeType.Success;
            }
            else if (nvc["responseCode"] == "65802")
            {
                return ResponseCodeType.Success;
            }
            else
            {
                return ResponseCodeType.GatewayError;
            }
        }

        /// <summary>
        /// Shared by Purchase, PostPurchase and, through GetAuthorizeResult, by Authorize and
        /// PostAuthorize. It copies the message, xref and transactionUnique, maps the CV2 and
        /// address checks, and builds a 3-D Secure form when the reply asks for one.
        /// </summary>
        private PurchaseResponse GetPurchaseResult(InvoiceRequest request, NameValueCollection nvc)
        {
            PurchaseResponse pResponse = new PurchaseResponse();
            pResponse.ResponseCode = GetResponseCodeTypeByResponseCode(nvc);
            pResponse.Message = nvc["responseMessage"];
            pResponse.ReferenceID = nvc["xref"];
            pResponse.TransactionID = nvc["transactionUnique"];

            // The strings are compared exactly and are case-sensitive; any value other than the
            // two listed, or a missing key, ends up as NotProcessed.
            switch (nvc["cv2Check"])
            {
                case "ALL MATCH":
                    pResponse.CvvResponseCode = CvvResponseCodeType.Match;
                    break;

                case "Not Supplied":
                    pResponse.CvvResponseCode = CvvResponseCodeType.NoMatch;
                    break;

                default:
                    pResponse.CvvResponseCode = CvvResponseCodeType.NotProcessed;
                    break;

            }

            // Either value may be null when the gateway leaves the check out; null never equals
            // "ALL MATCH" or "NOT CHECKED", so it falls through to NotProcessed unless the other
            // value matches.
            var addressMatch = nvc["addressCheck"];
            var postcodeMatch = nvc["postcodeCheck"];

            // The branches are tested in order and the first match wins.
            if (addressMatch == "ALL MATCH" && postcodeMatch == "ALL MATCH")
            {
                pResponse.AvsResponseCode = AvsResponseCodeType.Match;
            }
            else if (addressMatch == "ALL MATCH")
            {
                pResponse.AvsResponseCode = AvsResponseCodeType.StreetMatch;
            }
            else if (postcodeMatch == "ALL MATCH")
            {
                pResponse.AvsResponseCode = AvsResponseCodeType.PostalCodeMatch;
            }
            else if (addressMatch == "NOT CHECKED" || postcodeMatch == "NOT CHECKED")
            {
                pResponse.AvsResponseCode = AvsResponseCodeType.NoMatch;
            }
            else
            {
                pResponse.AvsResponseCode = AvsResponseCodeType.NotProcessed;
            }

            // The gateway signals the challenge by returning a non-empty threeDSRequired. The form
            // posts PaReq and MD to the returned ACS URL and sets TermUrl to the request's
            // SuccessReturnUrl, so the browser comes back there with MD and PaRes for PostPurchase
            // or PostAuthorize to read. Each value is HTML-encoded because it is placed inside an
            // attribute.
            if (!string.IsNullOrEmpty(nvc["threeDSRequired"]))
            {
                pResponse.PaymentFormPost = "<form name=\"threeds\" method=\"POST\" action=\"" + WebUtility.HtmlEncode(nvc["threeDSAcsUrl"]) + "\">";
                pResponse.PaymentFormPost += "<input type=\"hidden\" name=\"PaReq\" value=\"" + WebUtility.HtmlEncode(nvc["threeDSPaReq"]) + "\" />";
                pResponse.PaymentFormPost += "<input type=\"hidden\" name=\"MD\" value=\"" + WebUtility.HtmlEncode(nvc["threeDSMD"]) + "\" />";
                // TermUrl decides where the challenge page posts its result, so SuccessReturnUrl
                // must reach the code that calls PostPurchase or PostAuthorize.
                pResponse.PaymentFormPost += "<input type=\"hidden\" name=\"TermUrl\" value=\"" + WebUtility.HtmlEncode(request.SuccessReturnUrl) + "\" />";
                pResponse.PaymentFormPost += "</form>";
            }

            pResponse.DetailedResponse = DirectectPostResponseToXmlString(nvc);

            return pResponse;
        }

        /// <summary>
        /// Builds the request body. Keys and values are URL-encoded in the order the collection
        /// holds them, and signature comes last, computed by GetHMAC over the same fields before
        /// signature is added. For example, merchantID=100 and action=SALE give
        /// "merchantID=100&amp;action=SALE&amp;signature=&lt;hex&gt;".
        /// </summary>
        private string DirectectPostResponseToString(NameValueCollection nvc)
        {
            var sb = "";

            foreach (var key in nvc.AllKeys)
            {
                sb += WebUtility.UrlEncode(key) + "=" + WebUtility.UrlEncode(nvc[key]) + "&";
            }

            // Fields must not be added to nvc after this call; a field missing from the signed set
            // would make the signature disagree with the body.
            sb += "signature=" + GetHMAC(nvc);

            return sb;
        }

        public override InvoiceResponse Invoice(InvoiceRequest request)
        {
            return new InvoiceResponse
            {
                ResponseCode = ResponseCodeType.Success
            };
        }

        public override PurchaseResponse Purchase(PurchaseRequest request)
        {
            try
            {
                var nvHttp = CreateRequestNameValueCollection(request);

                // Any network, parse or mapping exception lands in the catch below, so callers get
                // a GatewayError response instead of an exception.
                var resultCollection = HttpUtility.ParseQueryString(NetUtil.HttpWebPost(gatewayUrl, DirectectPostResponseToString(nvHttp), this.Timeout));

                return GetPurchaseResult(request, resultCollection);
            }
            catch (Exception ex)
            {
                return new PurchaseResponse
                {
                    ResponseCode = ResponseCodeType.GatewayError,
                    Message = ex.Message
                };
            }
        }

        /// <summary>
        /// Registers card details with the gateway and returns a PaymentNumber that
        /// CreateRequestNameValueCollection later sends as paymentNumber instead of raw card
        /// fields.
        /// </summary>
        public override CreatePaymentResponse CreatePayment(CreatePaymentRequest request)
        {
            var pResponse = new CreatePaymentResponse();

            try
            {
                var nvHttp = new NameValueCollection();

                nvHttp["merchantID"] = merchantID;
                nvHttp["action"] = "76";
                nvHttp["type"] = "1";
                // Looks the code up and reads IsoAlpha2Code back from the result. If the lookup
                // fails and throws, the catch turns the failure into GatewayError.
                nvHttp["countryCode"] = Country.GetCountryByIsoAlpha2Code(request.BillingCountryCode).IsoAlpha2Code;
                // RegionInfo accepts a culture or region name and yields its currency, for example
                // "en-GB" gives "GBP". An unknown name throws ArgumentException, which is caught
                // below.
                nvHttp["currencyCode"] = new RegionInfo(request.CurrencyCultureCode).ISOCurrencySymbol;
                // Spaces are removed before sending, so "4111 1111 1111 1111" is sent as sixteen
                // digits.
                nvHttp["cardNumber"] = request.CreditCardNumber.Replace(" ", "");
                nvHttp["cardExpiryMonth"] = request.ExpiryMonth.Value.ToString();
                // Keeps the characters after the first two, so 2027 becomes "27". ExpiryYear and
                // ExpiryMonth must have values, because .Value on an empty nullable throws and the
                // call ends as GatewayError.
                nvHttp["cardExpiryYear"] = request.ExpiryYear.Value.ToString().Substring(2);
                nvHttp["cardCVV"] = request.Cvv;
                nvHttp["captureDelay"] = "0";
                nvHttp["customerAddress"] = request.BillingStreetSingleLine;
                nvHttp["customerPostCode"] = request.BillingPostalCode;
                // The success branch reads statusMessage and payID, which are among the names this
                // field lists.
                nvHttp["return"] = "gatewayReference=inv&transactionUnique=guID&statusCode=responseCode&statusMessage=responseMessage&payID=paymentNumber";

                var resultCollection = HttpUtility.ParseQueryString(NetUtil.HttpWebPost(gatewayUrl, DirectectPostResponseToString(nvHttp), this.Timeout));

                pResponse.ResponseCode = GetResponseCodeTypeByResponseCode(resultCollection);

                if (pResponse.ResponseCode == ResponseCodeType.Success)
                {
                    pResponse.Message = resultCollection["statusMessage"];
                    pResponse.PaymentNumber = resultCollection["payID"];
                    // Uses the card number as supplied, not the copy with spaces removed; "4111
                    // 1111 1111 1111" gives "xxxxxxxxxxxx1111". A number shorter than four
                    // characters throws here and ends in the catch.
                    pResponse.PaymentHint = "xxxxxxxxxxxx" + request.CreditCardNumber.Substring(request.CreditCardNumber.Length - 4);
                }

                // Set on both success and failure replies, but not in the catch, so a failed call
                // has no detailed response.
                pResponse.DetailedResponse = DirectectPostResponseToXmlString(resultCollection);

                return pResponse;
            }
            catch (Exception ex)
            {
                pResponse.ResponseCode = ResponseCodeType.GatewayError;
                pResponse.Message = ex.Message;

                return pResponse;
            }
        }

        public override DeletePaymentResponse DeletePayment(DeletePaymentRequest request)
        {
            var pResponse = new DeletePaymentResponse();

            try
            {
                pResponse.ResponseCode = ResponseCodeType.Success;

                return pResponse;
            }
            catch (Exception ex)
            {
                pResponse.ResponseCode = ResponseCodeType.GatewayError;
                pResponse.Message = ex.Message;

                return pResponse;
            }
        }

        public override UpdatePaymentResponse UpdatePayment(UpdatePaymentRequest request)
        {
            var pResponse = new UpdatePaymentResponse();

            try
            {
                // Sends the same fields as CreatePayment, including the "action" and "return"
                // values, so the gateway receives an update as the same kind of request.
                var nvHttp = new NameValueCollection();

                nvHttp["merchantID"] = merchantID;
                nvHttp["action"] = "76";
                nvHttp["type"] = "1";
                nvHttp["countryCode"] = Country.GetCountryByIsoAlpha2Code(request.BillingCountryCode).IsoAlpha2Code;
                nvHttp["currencyCode"] = new RegionInfo(request.CurrencyCultureCode).ISOCurrencySymbol;
                nvHttp["cardNumber"] = request.CreditCardNumber.Replace(" ", "");
                nvHttp["cardExpiryMonth"] = request.ExpiryMonth.Value.ToString();
                nvHttp["cardExpiryYear"] = request.ExpiryYear.Value.ToString().Substring(2);
                nvHttp["cardCVV"] = request.Cvv;
                nvHttp["captureDelay"] = "0";
                nvHttp["customerAddress"] = request.BillingStreetSingleLine;
                nvHttp["customerPostCode"] = request.BillingPostalCode;
                nvHttp["return"] = "gatewayReference=inv&transactionUnique=guID&statusCode=responseCode&statusMessage=responseMessage&payID=paymentNumber";

                var resultCollection = HttpUtility.ParseQueryString(NetUtil.HttpWebPost(gatewayUrl, DirectectPostResponseToString(nvHttp), this.Timeout));

                pResponse.ResponseCode = GetResponseCodeTypeByResponseCode(resultCollection);

                if (pResponse.ResponseCode == ResponseCodeType.Success)
                {
                    pResponse.Message = resultCollection["statusMessage"];
                    pResponse.PaymentNumber = resultCollection["payID"];
                    // As in CreatePayment, the hint takes the last four characters of the
                    // unstripped card number.
                    pResponse.PaymentHint = "xxxxxxxxxxxx" + request.CreditCardNumber.Substring(request.CreditCardNumber.Length - 4);
                }

                pResponse.DetailedResponse = DirectectPostResponseToXmlString(resultCollection);

                return pResponse;
            }
            catch (Exception ex)
            {
                pResponse.ResponseCode = ResponseCodeType.GatewayError;
                pResponse.Message = ex.Message;

                return pResponse;
            }
        }

        /// <summary>
        /// Builds the SALE fields shared by Purchase and Authorize; Authorize overwrites "action"
        /// afterwards. A stored payment (non-empty PaymentNumber) replaces the card number, expiry
        /// and CVV with payID and paymentNumber.
        /// </summary>
        private NameValueCollection CreateRequestNameValueCollection(PurchaseRequest request)
        {
            var nvHttp = new NameValueCollection();

            nvHttp["merchantID"] = merchantID;
            nvHttp["action"] = "SALE";
            nvHttp["type"] = "1";
            nvHttp["countryCode"] = Country.GetCountryByIsoAlpha2Code(request.BillingCountryCode).IsoAlpha2Code;
            nvHttp["currencyCode"] = new RegionInfo(request.CurrencyCultureCode).ISOCurrencySymbol;

            if (string.IsNullOrEmpty(request.PaymentNumber))
            {
                nvHttp["cardNumber"] = request.CreditCardNumber.Replace(" ", "");
                nvHttp["cardExpiryMonth"] = request.ExpiryMonth.Value.ToString();
                // Same two-digit year as CreatePayment: 2031 becomes "31".
                nvHttp["cardExpiryYear"] = request.ExpiryYear.Value.ToString().Substring(2);
                nvHttp["cardCVV"] = request.Cvv;
            }
            else
            {
                nvHttp["payID"] = "1";
                nvHttp["paymentNumber"] = request.PaymentNumber;
            }

            nvHttp["guID"] = request.PaymentGuID.ToString();
            nvHttp["xref"] = request.OrderID;
            // Converts to minor units with Math.Round's default round-half-to-even. For example,
            // 12.34 becomes "1234", and 12.345 also gives "1234".
            nvHttp["amount"] = ((int)Math.Round(request.Amount * 100)).ToString();
            nvHttp["customerAddress"] = request.BillingStreetSingleLine;
            nvHttp["customerPostCode"] = request.BillingPostalCode;
            nvHttp["captureDelay"] = "0";

            // The three 3-D Secure keys are added with empty values. They still appear in the body
            // and are covered by the signature.
            if (request.AuthenticateIdentity)
            {
                nvHttp["threeDSRequired"] = "";
                nvHttp["threeDSReferrerURL"] = "";
                nvHttp["threeDSUserAgent"] = "";
            }

            return nvHttp;
        }


        /// <summary>
        /// Sorts the keys with the default string comparer and joins them as key=URL-encoded value
        /// with "&amp;". It appends the shared key, changes any "%20" to "+", and hashes the UTF-8
        /// bytes with SHA-512. The result is 128 lowercase hex characters. The sort makes the
        /// signature independent of the order fields were added in.
        /// </summary>
        private string GetHMAC(NameValueCollection nvc)
        {
            var sb = "";
            int i = 0;

            foreach (var key in nvc.AllKeys.OrderBy(k => k))
            {
                if (i > 0)
                {
                    sb += "&";
                }

                sb += key + "=" + WebUtility.UrlEncode(nvc[key]);
                    
                i++;
            }

            var sha = new SHA512Managed();
            // WebUtility.UrlEncode already writes spaces as "+"; the Regex pass covers any "%20"
            // still in the string, including inside sharedKey.
            var data = sha.ComputeHash(Encoding.UTF8.GetBytes(Regex.Replace(sb + sharedKey, "%20", "+")));
            return BitConverter.ToString(data).Replace("-", "").ToLower();
        }

        private AuthorizationResponse GetAuthorizeResult(InvoiceRequest request, NameValueCollection nvc)
        {
            // Reuses the purchase mapping in full, including the 3-D Secure form, and adds only
            // the authorization code from authCode.
            return new AuthorizationResponse(GetPurchaseResult(request, nvc))
            {
                AuthorizationCode = nvc["authCode"]
            };
        }

        /// <summary>
        /// AuthorizationRequest is passed where PurchaseRequest is expected, so it must derive from
        /// it; this lets Authorize share every SALE field.
        /// </summary>
        public override AuthorizationResponse Authorize(AuthorizationRequest request)
        {
            try
            {
                var nvHttp = CreateRequestNameValueCollection(request);

                // Must come before DirectectPostResponseToString, because the signature covers the
                // action field and is computed when the body is built.
                nvHttp["action"] = "PREAUTH";

                var resultCollection = HttpUtility.ParseQueryString(NetUtil.HttpWebPost(gatewayUrl, DirectectPostResponseToString(nvHttp), this.Timeout));

                return GetAuthorizeResult(request, resultCollection);
            }
            catch (Exception ex)
            {
                return new AuthorizationResponse
                {
                    ResponseCode = ResponseCodeType.GatewayError,
                    Message = ex.Message
                };
            }
        }

        /// <summary>
        /// Turns each reply key into a child element of &lt;Response&gt; holding its value. A key
        /// that is not a valid XML name, or a null key from a segment without "=", makes XElement
        /// throw, and the calling operation reports that as an error.
        /// </summary>
        private string DirectectPostResponseToXmlString(NameValueCollection nvc)
        {
            var xe = new XElement("Response");

            foreach (var key in nvc.AllKeys)
            {
                xe.Add(new XElement(key, nvc[key]));
            }

            return xe.ToString();
        }

        /// <summary>
        /// Same field mapping as GetRefundResponse and GetVoidResponse, with no card-check or 3-D
        /// Secure handling.
        /// </summary>
        private CaptureResponse GetCaptureResponse(NameValueCollection nvc)
        {
            return new CaptureResponse
            {
                ResponseCode = GetResponseCodeTypeByResponseCode(nvc),
                Message = nvc["responseMessage"],
                ReferenceID = nvc["xref"],
                TransactionID = nvc["transactionUnique"],
                DetailedResponse = DirectectPostResponseToXmlString(nvc)
            };
        }

        /// <summary>
        /// Identifies the earlier transaction only by ReferenceID sent as xref, plus the amount in
        /// minor units; no card, country or currency fields are sent.
        /// </summary>
        public override CaptureResponse Capture(CaptureRequest request)
        {
            try
            {
                var nvHttp = new NameValueCollection();
                nvHttp["merchantID"] = merchantID;
                nvHttp["action"] = "ESALE_QUERY";

                nvHttp["xref"] = request.ReferenceID;
                // Same rounding to minor units as CreateRequestNameValueCollection: 5.00 becomes
                // "500".
                nvHttp["amount"] = ((int)Math.Round(request.Amount * 100)).ToString();

                var resultCollection = HttpUtility.ParseQueryString(NetUtil.HttpWebPost(gatewayUrl, DirectectPostResponseToString(nvHttp), this.Timeout));

                return GetCaptureResponse(resultCollection);
            }
            catch (Exception ex)
            {
                return new CaptureResponse
                {
                    ResponseCode = ResponseCodeType.GatewayError,
                    Message = ex.Message
                };
            }
        }

        private RefundResponse GetRefundResponse(NameValueCollection nvc)
        {
            return new RefundResponse
            {
                ResponseCode = GetResponseCodeTypeByResponseCode(nvc),
                Message = nvc["responseMessage"],
                ReferenceID = nvc["xref"],
                TransactionID = nvc["transactionUnique"],
                DetailedResponse = DirectectPostResponseToXmlString(nvc)
            };
        }

        /// <summary>
        /// Uses the REFUND action against the transaction given by ReferenceID; the amount is
        /// converted the same way as in Capture.
        /// </summary>
        public override RefundResponse Refund(RefundRequest request)
        {
            try
            {
                var nvHttp = new NameValueCollection();
                nvHttp["merchantID"] = merchantID;
                nvHttp["action"] = "REFUND";

                nvHttp["xref"] = request.ReferenceID;
                nvHttp["amount"] = ((int)Math.Round(request.Amount * 100)).ToString();

                var resultCollection = HttpUtility.ParseQueryString(NetUtil.HttpWebPost(gatewayUrl, DirectectPostResponseToString(nvHttp), this.Timeout));

                return GetRefundResponse(resultCollection);
            }
            catch (Exception ex)
            {
                return new RefundResponse
                {
                    ResponseCode = ResponseCodeType.GatewayError,
                    Message = ex.Message
                };
            }
        }

        private VoidResponse GetVoidResponse(NameValueCollection nvc)
        {
            return new VoidResponse
            {
                ResponseCode = GetResponseCodeTypeByResponseCode(nvc),
                Message = nvc["responseMessage"],
                ReferenceID = nvc["xref"],
                TransactionID = nvc["transactionUnique"],
                DetailedResponse = DirectectPostResponseToXmlString(nvc)
            };
        }

        /// <summary>
        /// Unlike Capture and Refund, no amount is sent; the xref alone names the transaction to
        /// cancel.
        /// </summary>
        public override VoidResponse Void(VoidRequest request)
        {
            try
            {
                var nvHttp = new NameValueCollection();
                nvHttp["merchantID"] = merchantID;
                nvHttp["action"] = "CANCEL";

                nvHttp["xref"] = request.ReferenceID;

                var resultCollection = HttpUtility.ParseQueryString(NetUtil.HttpWebPost(gatewayUrl, DirectectPostResponseToString(nvHttp), this.Timeout));

                return GetVoidResponse(resultCollection);
            }
            catch (Exception ex)
            {
                return new VoidResponse
                {
                    ResponseCode = ResponseCodeType.GatewayError,
                    Message = ex.Message
                };
            }
        }

        /// <summary>
        /// Second step of a 3-D Secure authorization. It reads MD and PaRes from the incoming HTTP
        /// request that the challenge page posted to TermUrl, sends them as threeDSMD and
        /// threeDSPaRes, and maps the reply as Authorize does.
        /// </summary>
        public override AuthorizationResponse PostAuthorize(AuthorizationRequest request)
        {
            // Created up front so the catch can fill in this object when the post or the mapping
            // throws.
            var response = new AuthorizationResponse();

            try
            {
                var nvHttp = new NameValueCollection();
                nvHttp["threeDSMD"] = request.SourceHttpContext.Request.Params["MD"];
                nvHttp["threeDSPaRes"] = request.SourceHttpContext.Request.Params["PaRes"];

                var resultCollection = HttpUtility.ParseQueryString(NetUtil.HttpWebPost(gatewayUrl, DirectectPostResponseToString(nvHttp), this.Timeout));

                response = GetAuthorizeResult(request, resultCollection);

                // The 3-D Secure form is always cleared. A declined result sends the user to
                // FailureReturnUrl, while an approved one leaves both form and redirect empty.
                if (!response.Approved)
                {
                    response.PaymentFormPost = null;
                    response.PaymentRedirectUrl = request.FailureReturnUrl;
                }
                else
                {
                    response.PaymentFormPost = null;
                    response.PaymentRedirectUrl = null;
                }
            }
            catch (Exception ex)
            {
                // Unlike the other operations, failures here are reported as NetworkError rather
                // than GatewayError, and that includes a missing SourceHttpContext.
                response.ResponseCode = ResponseCodeType.NetworkError;
                response.Message = ex.Message;
            }

            return response;
        }

        /// <summary>
        /// Purchase counterpart of PostAuthorize: the same MD/PaRes relay and the same redirect
        /// rules, but the reply is mapped with GetPurchaseResult, so no authorization code is set.
        /// </summary>
        public override PurchaseResponse PostPurchase(PurchaseRequest request)
        {
            var response = new PurchaseResponse();

            try
            {
                var nvHttp = new NameValueCollection();
                nvHttp["threeDSMD"] = request.SourceHttpContext.Request.Params["MD"];
                nvHttp["threeDSPaRes"] = request.SourceHttpContext.Request.Params["PaRes"];

                var resultCollection = HttpUtility.ParseQueryString(NetUtil.HttpWebPost(gatewayUrl, DirectectPostResponseToString(nvHttp), this.Timeout));

                response = GetPurchaseResult(request, resultCollection);

                // A declined 3-D Secure result redirects to FailureReturnUrl, and the form is
                // always cleared so the challenge is not shown again.
                if (!response.Approved)
                {
                    response.PaymentFormPost = null;
                    response.PaymentRedirectUrl = request.FailureReturnUrl;
                }
                else
                {
                    response.PaymentFormPost = null;
                    response.PaymentRedirectUrl = null;
                }
            }
            catch (Exception ex)
            {
                // As in PostAuthorize, any exception, including a missing HTTP context, is
                // reported as NetworkError.
                response.ResponseCode = ResponseCodeType.NetworkError;
                response.Message = ex.Message;
            }

            return response;
        }

        #endregion
    }
}
