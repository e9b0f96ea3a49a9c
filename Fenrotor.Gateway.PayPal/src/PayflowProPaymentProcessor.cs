/*
 * Sends card authorizations, sales, captures, voids and refunds to the PayPal Payflow Pro gateway
 * as URL-encoded name=value posts, and maps the name=value replies onto the shared response types.
 * The constructor fixes the credentials, picks the pilot or live host from testMode and sets TLS
 * 1.2. Each public operation then builds its own body from those credentials plus request fields,
 * posts it through NetUtil.HttpWebPost, parses the reply with HttpUtility.ParseQueryString and
 * hands it to a matching result handler. The handlers share ProcessResponseCode for mapping
 * RESULT, copy RESPMSG, PNREF and PPREF, and serialize every returned pair into an XML
 * DetailedResponse. Capture, Void and Refund act on an earlier transaction through the
 * TransactionID that Authorize or Purchase returned, and Invoice makes no call at all.
 */
using System;
using System.Collections.Specialized;
using System.Xml.Linq;

using Fenrotor.Globalization;
using Fenrotor.Net;

using System.Globalization;
using System.Web;

namespace Fenrotor.Gateway.PayPal
{
    public class PayflowProPaymentProcessor : Processor
    {
        /// <summary>
        /// Convenience overload that forwards everything to the full constructor with a timeout of
        /// 30000, which ends up in the Timeout property and is passed to every NetUtil.HttpWebPost
        /// call.
        /// </summary>
        public PayflowProPaymentProcessor(
            bool testMode,
            string user,
            string vendor,
            string partner,
            string password)
            : this(
                testMode: testMode,
                user: user,
                vendor: vendor,
                partner: partner,
                password: password,
                timeout: 30000
            )
        {
        }

        /// <summary>
        /// Stores the credentials and timeout and chooses the gateway host. Nothing is validated
        /// here, so null or empty credentials only show up as a gateway reply once a request is
        /// posted.
        /// </summary>
        public PayflowProPaymentProcessor(
            bool testMode,
            string user,
            string vendor,
            string partner,
            string password,
            int timeout)
        {
            SupportedMethods = SupportedMethodFlag.Invoice | SupportedMethodFlag.Authorize | SupportedMethodFlag.Purchase | SupportedMethodFlag.Capture | SupportedMethodFlag.Void | SupportedMethodFlag.Refund;

            this.testMode = testMode;

            // The host is chosen once, here. testMode is not read again, so switching between
            // pilot and live means building a new processor.
            if (this.testMode)
            {
                gatewayUrl = "https://pilot-payflowpro.paypal.com";
            }
            else
            {
                gatewayUrl = "https://payflowpro.paypal.com";
            }

            this.user = user;
            this.vendor = vendor;
            this.partner = partner;
            this.password = password;

            Timeout = timeout;

            // ServicePointManager.SecurityProtocol is static, so this assignment affects every
            // connection in the process that relies on it, not just this gateway. It replaces any
            // protocol set before rather than adding to it.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
        }

        #region Public Members

        /// <summary>
        /// Reports Success without posting anything. The response leaves Message, TransactionID and
        /// the other fields unset.
        /// </summary>
        public override InvoiceResponse Invoice(InvoiceRequest request)
        {
            // Not supported.
            return new InvoiceResponse
            {
                ResponseCode = ResponseCodeType.Success
            };
        }

        /// <summary>
        /// Builds a TRXTYPE=A body from the credentials, card, billing address and amount, then
        /// posts it. Only the post and the result handling sit inside the try. Failures while
        /// building the body escape to the caller instead of becoming a Failure response: an
        /// unknown locale, a null ExpiryMonth or ExpiryYear, or a short subdivision code.
        /// </summary>
        public override AuthorizationResponse Authorize(AuthorizationRequest request)
        {
            // RegionInfo throws ArgumentException for a name it does not know. This call is
            // outside the try.
            string currencyCode = GetCurrencyCode(request.CurrencyCultureCode);

            string flags = "";

            // Credentials are sent with every request and URL-encoded, so an '&' or '=' inside a
            // password cannot split the body into extra pairs.
            flags = flags + "USER=" + HttpUtility.UrlEncode(user);
            flags = flags + "&VENDOR=" + HttpUtility.UrlEncode(vendor);
            flags = flags + "&PARTNER=" + HttpUtility.UrlEncode(partner);
            flags = flags + "&PWD=" + HttpUtility.UrlEncode(password);

            flags = flags + "&TENDER=C"; // C indicates a credit card transaction. No other payment type is accepted at this time.
            // The TRXTYPE letter is what separates the operations on the wire: A here, S in
            // Purchase, D in Capture, V in Void and C in Refund.
            flags = flags + "&TRXTYPE=A";

            flags = flags + "&ACCT=" + HttpUtility.UrlEncode(request.CreditCardNumber);
            // Month padded to two digits plus the last two digits of the year: month 3, year 2027
            // gives "03" + "27" = "0327". The year string must be at least three characters long,
            // or Substring(2) throws.
            flags = flags + "&EXPDATE=" + request.ExpiryMonth.Value.ToString("00") + request.ExpiryYear.Value.ToString().Substring(2);
            flags = flags + "&CVV2=" + HttpUtility.UrlEncode(request.Cvv);
            flags = flags + "&CUSTIP=" + HttpUtility.UrlEncode(request.CustomerIPAddress);

            flags = flags + "&FIRSTNAME=" + HttpUtility.UrlEncode(request.BillingFirstName);
            flags = flags + "&LASTNAME=" + HttpUtility.UrlEncode(request.BillingLastName);
            flags = flags + "&STREET=" + HttpUtility.UrlEncode(request.BillingStreetSingleLine);
            flags = flags + "&CITY=" + HttpUtility.UrlEncode(request.BillingCity);
            if (!string.IsNullOrEmpty(request.BillingSubdivisionCode))
            {
                // For these two countries the code is expected to carry a three-character prefix.
                // "US-NY" becomes "NY". A code shorter than three characters throws
                // ArgumentOutOfRangeException.
                if (request.BillingCountryCode == "US" || request.BillingCountryCode == "CA")
                {
                    flags = flags + "&STATE=" + HttpUtility.UrlEncode(request.BillingSubdivisionCode.Substring(3));
                }
                else
                {
                    // Other countries send the subdivision's Name from the Subdivision lookup
                    // rather than its code.
                    flags = flags + "&STATE=" + HttpUtility.UrlEncode(Subdivision.GetSubdivisionByIsoCode(request.BillingSubdivisionCode).Name);
                }
            }
            flags = flags + "&ZIP=" + HttpUtility.UrlEncode(request.BillingPostalCode);

            // For the three currencies named in Settings, the amount is first rounded to a whole
            // number. Math.Round without a mode rounds halves to even, so 1234.5 gives "1234.00"
            // and 1235.5 gives "1236.00". The "F2" format still adds two zero decimals.
            if (currencyCode == Settings.Default.ZeroDecimalCurrencyCode1 || currencyCode == Settings.Default.ZeroDecimalCurrencyCode2 || currencyCode == Settings.Default.ZeroDecimalCurrencyCode3)
            {
                flags = flags + "&AMT=" + HttpUtility.UrlEncode(Math.Round(request.Amount).ToString("F2", CultureInfo.InvariantCulture));
            }
            else
            {
                // The invariant culture keeps '.' as the decimal separator whatever the server
                // culture is. 19.9 is sent as "19.90", where a German culture would otherwise
                // produce "19,90".
                flags = flags + "&AMT=" + HttpUtility.UrlEncode(request.Amount.ToString("F2", System.Globalization.CultureInfo.InvariantCulture));
            }
            // The ISO currency symbol comes from RegionInfo and is letters only, so it is appended
            // without encoding.
            flags = flags + "&CURRENCY=" + currencyCode;
            flags = flags + "&INVNUM=" + HttpUtility.UrlEncode(request.OrderID);
            flags = flags + "&COMMENT1=" + HttpUtility.UrlEncode(request.Description);

            flags = flags + "&METHOD=C";

            flags = flags + "&VERBOSITY=HIGH";

            try
            {
                // The reply body is parsed as '&'-separated name=value pairs. A key absent from
                // the reply reads as null in the handlers, not as an error.
                NameValueCollection result = HttpUtility.ParseQueryString(NetUtil.HttpWebPost(gatewayUrl, flags, Timeout));

                return ProcessAuthorizeResult(result);
            }
            catch (Exception ex)
            {
                return new AuthorizationResponse()
                {
                    ResponseCode = ResponseCodeType.Failure,
                    Message = ex.Message
                };
            }
        }

        /// <summary>
        /// Same body as Authorize, except TRXTYPE=S and METHOD=S. The reply goes to
        /// ProcessPurchaseResult directly, so there is no AuthorizationCode.
        /// </summary>
        public override PurchaseResponse Purchase(PurchaseRequest request)
        {
            string currencyCode = GetCurrencyCode(request.CurrencyCultureCode);

            string flags = "";

            flags = flags + "USER=" + HttpUtility.UrlEncode(user);
            flags = flags + "&VENDOR=" + HttpUtility.UrlEncode(vendor);
            flags = flags + "&PARTNER=" + HttpUtility.UrlEncode(partner);
            flags = flags + "&PWD=" + HttpUtility.UrlEncode(password);

            flags = flags + "&TENDER=C"; // C indicates a credit card transaction. No other payment type is accepted at this time.
            flags = flags + "&TRXTYPE=S";

            flags = flags + "&ACCT=" + HttpUtility.UrlEncode(request.CreditCardNumber);
            flags = flags + "&EXPDATE=" + request.ExpiryMonth.Value.ToString("00") + request.ExpiryYear.Value.ToString().Substring(2);
            flags = flags + "&CVV2=" + HttpUtility.UrlEncode(request.Cvv);
            flags = flags + "&CUSTIP=" + HttpUtility.UrlEncode(request.CustomerIPAddress);

            flags = flags + "&FIRSTNAME=" + HttpUtility.UrlEncode(request.BillingFirstName);
            flags = flags + "&LASTNAME=" + HttpUtility.UrlEncode(request.BillingLastName);
            flags = flags + "&STREET=" + HttpUtility.UrlEncode(request.BillingStreetSingleLine);
            flags = flags + "&CITY=" + HttpUtility.UrlEncode(request.BillingCity);
            if (!string.IsNullOrEmpty(request.BillingSubdivisionCode))
            {
                if (request.BillingCountryCode == "US" || request.BillingCountryCode == "CA")
                {
                    flags = flags + "&STATE=" + HttpUtility.UrlEncode(request.BillingSubdivisionCode.Substring(3));
                }
                else
                {
                    flags = flags + "&STATE=" + HttpUtility.UrlEncode(Subdivision.GetSubdivisionByIsoCode(request.BillingSubdivisionCode).Name);
                }
            }
            flags = flags + "&ZIP=" + HttpUtility.UrlEncode(request.BillingPostalCode);

            if (currencyCode == Settings.Default.ZeroDecimalCurrencyCode1 || currencyCode == Settings.Default.ZeroDecimalCurrencyCode2 || currencyCode == Settings.Default.ZeroDecimalCurrencyCode3)
            {
                flags = flags + "&AMT=" + HttpUtility.UrlEncode(Math.Round(request.Amount).ToString("F2", CultureInfo.InvariantCulture));
            }
            else
            {
                flags = flags + "&AMT=" + HttpUtility.UrlEncode(request.Amount.ToString("F2", System.Globalization.CultureInfo.InvariantCulture));
            }
            flags = flags + "&CURRENCY=" + currencyCode;
            flags = flags + "&INVNUM=" + HttpUtility.UrlEncode(request.OrderID);
            flags = flags + "&COMMENT1=" + HttpUtility.UrlEncode(request.Description);

            flags = flags + "&METHOD=S";

            flags = flags + "&VERBOSITY=HIGH";

            try
            {
                NameValueCollection result = HttpUtility.ParseQueryString(NetUtil.HttpWebPost(gatewayUrl, flags, Timeout));

                return ProcessPurchaseResult(result);
            }
            catch (Exception ex)
            {
                return new PurchaseResponse()
                {
                    ResponseCode = ResponseCodeType.Failure,
                    Message = ex.Message
                };
            }
        }

        /// <summary>
        /// References an earlier authorization only by ORIGID. No amount is sent, and no card or
        /// address data is sent either.
        /// </summary>
        public override CaptureResponse Capture(CaptureRequest request)
        {
            string flags = "";

            flags = flags + "USER=" + HttpUtility.UrlEncode(user);
            flags = flags + "&VENDOR=" + HttpUtility.UrlEncode(vendor);
            flags = flags + "&PARTNER=" + HttpUtility.UrlEncode(partner);
            flags = flags + "&PWD=" + HttpUtility.UrlEncode(password);

            flags = flags + "&TENDER=C";
            flags = flags + "&TRXTYPE=D";

            // ORIGID is the PNREF that an earlier response exposed as TransactionID. An empty or
            // unknown value is posted as-is and surfaces through the gateway's RESULT.
            flags = flags + "&ORIGID=" + HttpUtility.UrlEncode(request.TransactionID);

            flags = flags + "&METHOD=F";

            try
            {
                NameValueCollection result = HttpUtility.ParseQueryString(NetUtil.HttpWebPost(gatewayUrl, flags, Timeout));

                return ProcessCaptureResult(result);
            }
            catch (Exception ex)
            {
                return new CaptureResponse()
                {
                    ResponseCode = ResponseCodeType.Failure,
                    Message = ex.Message
                };
            }
        }

        /// <summary>
        /// Voids the transaction named by ORIGID, using the same body shape and error handling as
        /// Capture.
        /// </summary>
        public override VoidResponse Void(VoidRequest request)
        {
            string flags = "";

            flags = flags + "USER=" + HttpUtility.UrlEncode(user);
            flags = flags + "&VENDOR=" + HttpUtility.UrlEncode(vendor);
            flags = flags + "&PARTNER=" + HttpUtility.UrlEncode(partner);
            flags = flags + "&PWD=" + HttpUtility.UrlEncode(password);

            flags = flags + "&TENDER=C";
            flags = flags + "&TRXTYPE=V";

            flags = flags + "&ORIGID=" + HttpUtility.UrlEncode(request.TransactionID);

            flags = flags + "&METHOD=V";

            try
            {
                NameValueCollection result = HttpUtility.ParseQueryString(NetUtil.HttpWebPost(gatewayUrl, flags, Timeout));

                return ProcessVoidResult(result);
            }
            catch (Exception ex)
            {
                return new VoidResponse()
                {
                    ResponseCode = ResponseCodeType.Failure,
                    Message = ex.Message
                };
            }
        }

        /// <summary>
        /// Sends TRXTYPE=C against ORIGID with no amount field, then maps the reply through
        /// ProcessRefundResult.
        /// </summary>
        public override RefundResponse Refund(RefundRequest request)
        {
            string flags = "";

            flags = flags + "USER=" + HttpUtility.UrlEncode(user);
            flags = flags + "&VENDOR=" + HttpUtility.UrlEncode(vendor);
            flags = flags + "&PARTNER=" + HttpUtility.UrlEncode(partner);
            flags = flags + "&PWD=" + HttpUtility.UrlEncode(password);

            flags = flags + "&TENDER=C";
            flags = flags + "&TRXTYPE=C";

            flags = flags + "&ORIGID=" + HttpUtility.UrlEncode(request.TransactionID);

            flags = flags + "&METHOD=C";

            try
            {
                NameValueCollection result = HttpUtility.ParseQueryString(NetUtil.HttpWebPost(gatewayUrl, flags, Timeout));

                return ProcessRefundResult(result);
            }
            catch (Exception ex)
            {
                return new RefundResponse()
                {
                    ResponseCode = ResponseCodeType.Failure,
                    Message = ex.Message
                };
            }
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Maps a culture name to its region's ISO 4217 currency code. "en-US" gives "USD" and
        /// "ja-JP" gives "JPY". A neutral or unknown name such as "en" throws ArgumentException.
        /// </summary>
        private string GetCurrencyCode(string locale)
        {
            RegionInfo region = new RegionInfo(locale);

            return region.ISOCurrencySymbol;
        }

        #region Result Handlers

        /// <summary>
        /// Fills the common fields, then translates the CVV and AVS indicators, then dumps the
        /// whole reply into DetailedResponse. ProcessAuthorizeResult builds on this method, so
        /// changes here also change authorizations.
        /// </summary>
        private PurchaseResponse ProcessPurchaseResult(NameValueCollection result)
        {
            PurchaseResponse response = new PurchaseResponse();

            response.ResponseCode = ProcessResponseCode(result);
            response.Message = result["RESPMSG"];
            response.TransactionID = result["PNREF"];

            // ReferenceID is set only when PPREF is present, so otherwise it keeps whatever the
            // response type initializes it to.
            if (result["PPREF"] != null)
            {
                response.ReferenceID = result["PPREF"];
            }

            // Only "Y" and "N" are mapped. A missing CVV2MATCH or any other value falls through to
            // NotAvailable.
            if (result["CVV2MATCH"] == "Y")
            {
                response.CvvResponseCode = CvvResponseCodeType.Match;
            }
            else if (result["CVV2MATCH"] == "N")
            {
                response.CvvResponseCode = CvvResponseCodeType.NoMatch;
            }
            else
            {
                response.CvvResponseCode = CvvResponseCodeType.NotAvailable;
            }

            // Both indicators must be "Y" for ExactMatch. AVSADDR "X" gives Partial and "N" gives
            // No, whatever AVSZIP says.
            if (result["AVSZIP"] == "Y" && result["AVSADDR"] == "Y")
            {
                response.AvsResponseCode = AvsResponseCodeType.ExactMatch;
            }
            else if (result["AVSADDR"] == "X")
            {
                response.AvsResponseCode = AvsResponseCodeType.Partial;
            }
            else if (result["AVSADDR"] == "N")
            {
                response.AvsResponseCode = AvsResponseCodeType.No;
            }
            else if (result["AVSZIP"] == "Y" && result["AVSADDR"] == "Y")
            {
                response.AvsResponseCode = AvsResponseCodeType.Unknown;
            }
            else
            {
                response.AvsResponseCode = AvsResponseCodeType.NotAvailable;
            }

            // Each reply pair becomes a child element named after its key, for example
            // <RESULT>0</RESULT>.
            XElement xml = new XElement("Response");

            // A key that is not a valid XML element name makes XElement throw. Since the handler
            // runs inside the caller's try, that turns the whole reply into a Failure response.
            foreach (string key in result.Keys)
            {
                xml.Add(new XElement(key, result[key]));
            }

            response.DetailedResponse = xml.ToString();

            return response;
        }

        /// <summary>
        /// Reuses the purchase mapping through the AuthorizationResponse constructor, then adds
        /// AUTHCODE, which stays null when the reply has none.
        /// </summary>
        private AuthorizationResponse ProcessAuthorizeResult(NameValueCollection result)
        {
            AuthorizationResponse response = new AuthorizationResponse(ProcessPurchaseResult(result));

            response.AuthorizationCode = result["AUTHCODE"];

            return response;
        }

        /// <summary>
        /// Only RESULT "0" counts as Success, and the explicitly listed codes become Declined.
        /// </summary>
        private ResponseCodeType ProcessResponseCode(NameValueCollection result)
        {
            string code = result["RESULT"];

            switch (code)
            {
                case "0": // Approval
                    return ResponseCodeType.Success;
                case "50": // InsufficientFundTransactionDeclined
                    return ResponseCodeType.Declined;
                case "51": // InsufficientFundTransactionDeclined
                    return ResponseCodeType.Declined;
                case "12": // Declined
                    return ResponseCodeType.Declined;
                case "13": // ReferralTransactionDeclined
                    return ResponseCodeType.Declined;
                case "4": // InvalidTransactionDeclined
                    return ResponseCodeType.Declined;
                case "18": // Invalid Account Number
                    return ResponseCodeType.Declined;
                case "22": // InvalidTransaction
                    return ResponseCodeType.Declined;
                case "106": // Risk Management_ Verification failed
                    return ResponseCodeType.Declined;
                case "107": // Update Cardholder information
                    return ResponseCodeType.Declined;
                // Any unlisted code lands here, and so does a reply with no RESULT at all, since
                // the null key matches no case.
                default: // All other codes
                    return ResponseCodeType.Error;
            }
        }

        /// <summary>
        /// Same field mapping and XML dump as the purchase handler, without the CVV and AVS
        /// translation. The void and refund handlers below follow the same pattern.
        /// </summary>
        private CaptureResponse ProcessCaptureResult(NameValueCollection result)
        {
            CaptureResponse response = new CaptureResponse();

            response.ResponseCode = ProcessResponseCode(result);
            response.Message = result["RESPMSG"];
            response.TransactionID = result["PNREF"];

            if (result["PPREF"] != null)
            {
                response.ReferenceID = result["PPREF"];
            }

            XElement xml = new XElement("Response");

            foreach (string key in result.Keys)
            {
                xml.Add(new XElement(key, result[key]));
            }

            response.DetailedResponse = xml.ToString();

            return response;
        }

        private VoidResponse ProcessVoidResult(NameValueCollection result)
        {
            VoidResponse response = new VoidResponse();

            response.ResponseCode = ProcessResponseCode(result);
            response.Message = result["RESPMSG"];
            response.TransactionID = result["PNREF"];

            if (result["PPREF"] != null)
            {
                response.ReferenceID = result["PPREF"];
            }

            XElement xml = new XElement("Response");

            foreach (string key in result.Keys)
            {
                xml.Add(new XElement(key, result[key]));
            }

            response.DetailedResponse = xml.ToString();

            return response;
        }

        private RefundResponse ProcessRefundResult(NameValueCollection result)
        {
            RefundResponse response = new RefundResponse();

            response.ResponseCode = ProcessResponseCode(result);
            response.Message = result["RESPMSG"];
            response.TransactionID = result["PNREF"];

            if (result["PPREF"] != null)
            {
                response.ReferenceID = result["PPREF"];
            }

            XElement xml = new XElement("Response");

            foreach (string key in result.Keys)
            {
                xml.Add(new XElement(key, result[key]));
            }

            response.DetailedResponse = xml.ToString();

            return response;
        }

        #endregion

        #endregion

        #region Fields

        /// <summary>
        /// Set once by the constructor and only read afterwards. The credential fields are
        /// URL-encoded into every request body.
        /// </summary>
        private bool testMode;
        private string gatewayUrl = "";
        private string user = "";
        private string vendor = "";
        private string partner = "";
        private string password = "";

        #endregion
    }
}
