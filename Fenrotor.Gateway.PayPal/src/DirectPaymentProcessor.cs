/*
 * Connects the gateway's payment operations to a card payment service that exchanges name-value
 * pairs. Each public operation first resolves the currency from a culture name where it needs one.
 * It then builds a request body from variable names held in settings and URL-encoded values, and
 * posts it to the endpoint the constructor picked from the test flag, using the credentials and
 * timeout stored on the instance. The reply is parsed as a query string and passed to a reader for
 * that operation, which maps the acknowledgement and error code to a result code and keeps every
 * reply pair as XML. Input errors found while the body is built throw to the caller, while
 * failures from the post onward come back as an Error response.
 */
using System;
using System.Globalization;
using System.Net;
using System.Web;
using System.Xml.Linq;
using Fenrotor.Globalization;
using Fenrotor.Net;
using System.Collections.Specialized;
using Newtonsoft.Json;

namespace Fenrotor.Gateway.PayPal
{
    /// <summary>
    /// Builds name-value request strings for the card payment service, posts them to the test or
    /// live endpoint, and turns the replies into typed responses.
    /// </summary>
    public class DirectPaymentProcessor : Processor
    {
        private bool testMode;        
        /// <summary>
        /// Set once in the constructor from the test flag. Every operation that contacts the
        /// service posts to this endpoint.
        /// </summary>
        private String nvpEndPoint;
        /// <summary>
        /// The three credentials are URL-encoded into the start of every request body, ahead of any
        /// field taken from the request.
        /// </summary>
        private String user;
        private String password;
        private String signature;

        /// <summary>
        /// This overload passes 30000 as the timeout to the full constructor.
        /// </summary>
        public DirectPaymentProcessor(bool testMode, String user, String password, String signature)
            : this(testMode, user, password, signature, 30000)
        {
        }

        /// <summary>
        /// The full constructor sets the supported operations, the endpoint, the credentials and
        /// the timeout, and then changes the process-wide TLS setting as its last step.
        /// </summary>
        public DirectPaymentProcessor(bool testMode, String user, String password, String signature, int timeout)
        {
            // The assignments below replace these blanks, so a null argument ends up stored as
            // null rather than as the blank.
            this.nvpEndPoint = "";
            this.user = "";
            this.password = "";
            this.signature = "";
            // This declares the operations this processor implements. Invoice is not among them.
            this.SupportedMethods = SupportedMethodFlag.Purchase | SupportedMethodFlag.Authorize | SupportedMethodFlag.Refund | SupportedMethodFlag.Capture | SupportedMethodFlag.Void;
            this.testMode = testMode;

            // The test flag only chooses the endpoint. The credentials are used exactly as given.
            if (this.testMode)
            {
                // Both endpoints come from application settings, so switching between test and
                // live needs no code change.
                this.nvpEndPoint = Settings.Default.DirectPaymentNvpEndPointTest;
            }
            else
            {
                this.nvpEndPoint = Settings.Default.DirectPaymentNvpEndPointLive;
            }

            // The credentials are stored as given. They are not checked here, so an empty or wrong
            // credential shows up only in the service's reply.
            this.user = user;
            this.password = password;
            this.signature = signature;

            // The timeout is passed unchanged to NetUtil.HttpWebPost on every post. The shorter
            // constructor supplies 30000.
            this.Timeout = timeout;

            // This sets the protocol for the whole process, not just this processor, so every
            // later ServicePointManager connection in the AppDomain is limited to TLS 1.2.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
        }

        private string GetCurrencyCode(string cultureInfo)
        {
            // RegionInfo needs a specific culture name (for example "en-CA" gives "CAD"). A
            // neutral or unknown name throws ArgumentException, and every caller calls this before
            // its try block, so that exception reaches the caller.
            RegionInfo myRI1 = new RegionInfo(cultureInfo);
            // For example, "en-US" gives "USD". The result is sent as the currency and is also
            // compared against the three zero-decimal currency settings, which decide how the
            // amount is written.
            return myRI1.ISOCurrencySymbol;
        }

        /// <summary>
        /// Reads a purchase reply. Authorize reuses it through ProcessPaypalAuthorizeResponse. The
        /// result code, message and IDs come from fixed reply keys, the CVV and address-check codes
        /// are mapped to enum values, and the whole reply is kept as XML.
        /// </summary>
        private PurchaseResponse ProcessPaypalPurchaseResponse(NameValueCollection nvp)
        {
            PurchaseResponse response = new PurchaseResponse();
            response.ResponseCode = GetResponseCodeFromErrorCode(nvp[Settings.Default.DirectPaymentNvpOutputVariableAck], nvp[Settings.Default.DirectPaymentNvpOutputVariableErrorCode]);
            // If the message key is missing, Message is null.
            response.Message = nvp[Settings.Default.DirectPaymentNvpOutputVariableMessage];

            // An absent key leaves ReferenceID or TransactionID untouched, so each keeps the value
            // a new PurchaseResponse starts with.
            if (nvp[Settings.Default.DirectPaymentNvpOutputVariableOrderID] != null) response.ReferenceID = nvp[Settings.Default.DirectPaymentNvpOutputVariableOrderID];
            if (nvp[Settings.Default.DirectPaymentNvpOutputVariableTransactionID] != null) response.TransactionID = nvp[Settings.Default.DirectPaymentNvpOutputVariableTransactionID];

            // Only the listed values map to Success or SystemError. Any other value, including a
            // missing key (null), is treated as Failure.
            if (nvp[Settings.Default.DirectPaymentNvpOutputVariableCvv_Key] == Settings.Default.DirectPaymentNvpOutputVariableCvvMatch) response.CvvResponseCode = CvvResponseCodeType.Success;
            else if (nvp[Settings.Default.DirectPaymentNvpOutputVariableCvv_Key] == Settings.Default.DirectPaymentNvpOutputVariableCvvNotSupported || nvp[Settings.Default.DirectPaymentNvpOutputVariableCvv_Key] == Settings.Default.DirectPaymentNvpOutputVariableCvvMatchInvalid || nvp[Settings.Default.DirectPaymentNvpOutputVariableCvv_Key] == Settings.Default.DirectPaymentNvpOutputVariableCvvInvalit) response.CvvResponseCode = CvvResponseCodeType.NotAvailable;
            else response.CvvResponseCode = CvvResponseCodeType.Failure;

            // The address check is read in four tiers: Success, SystemError, Unavailable, then
            // Failure. Anything unmatched, including a missing key, becomes Unknown rather than
            // Failure.
            if (nvp[Settings.Default.DirectPaymentNvpOutputVariableAvs_Key] == Settings.Default.DirectPaymentNvpOutputVariableAvsStreetNumPostCodeZipMatch || nvp[Settings.Default.DirectPaymentNvpOutputVariableAvs_Key] == Settings.Default.DirectPaymentNvpOutputVariableAvsStreetNumMatch || nvp[Settings.Default.DirectPaymentNvpOutputVariableAvs_Key] == Settings.Default.DirectPaymentNvpOutputVariableAvsSuccessfulInternational || nvp[Settings.Default.DirectPaymentNvpOutputVariableAvs_Key] == Settings.Default.DirectPaymentNvpOutputVariableAvsSuccessfulInternationalInternational) response.AvsResponseCode = AvsResponseCodeType.Success;
            else if (nvp[Settings.Default.DirectPaymentNvpOutputVariableAvs_Key] == Settings.Default.DirectPaymentNvpOutputVariableAvsNotSupported || nvp[Settings.Default.DirectPaymentNvpOutputVariableAvs_Key] == Settings.Default.DirectPaymentNvpOutputVariableAvsCouldNotBeMadeSystemError) response.AvsResponseCode = AvsResponseCodeType.NotAvailable;
            else if (nvp[Settings.Default.DirectPaymentNvpOutputVariableAvs_Key] == Settings.Default.DirectPaymentNvpOutputVariableAvsGlobalUnavailableInternational || nvp[Settings.Default.DirectPaymentNvpOutputVariableAvs_Key] == Settings.Default.DirectPaymentNvpOutputVariableAvsRetryInternational || nvp[Settings.Default.DirectPaymentNvpOutputVariableAvs_Key] == Settings.Default.DirectPaymentNvpOutputVariableAvsServiceNotSupportedInternational) response.AvsResponseCode = AvsResponseCodeType.Unavailable;
            else if (nvp[Settings.Default.DirectPaymentNvpOutputVariableAvs_Key] == Settings.Default.DirectPaymentNvpOutputVariableAvsPostCodeZipMatch || nvp[Settings.Default.DirectPaymentNvpOutputVariableAvs_Key] == Settings.Default.DirectPaymentNvpOutputVariableAvsNeitherStreetMatchNorPostCodeMatch || nvp[Settings.Default.DirectPaymentNvpOutputVariableAvs_Key] == Settings.Default.DirectPaymentNvpOutputVariableAvsAddressNotVerifiedInternational) response.AvsResponseCode = AvsResponseCodeType.Failure;
            else response.AvsResponseCode = AvsResponseCodeType.Unknown;

            // Each reply key becomes an XML element name. A key that is not a valid XML name, or a
            // null key, throws. The callers' catch then turns this into an Error response.
            XElement details = new XElement(Settings.Default.DirectPaymentNvpOutputRootName);
            // Keys are visited in the order the parser stored them. When the reply repeats a key,
            // NameValueCollection returns all its values joined by commas, so one element holds
            // them all.
            foreach (String key in nvp.Keys)
            {
                details.Add(new XElement(key, nvp[key]));
            }
            // The XML text is stored as a string, so callers can inspect every reply field,
            // including fields that this class does not map.
            response.DetailedResponse = details.ToString();

            return response;
        }

        private AuthorizationResponse ProcessPaypalAuthorizeResponse(NameValueCollection nvp)
        {
            // The authorization reply is read exactly like a purchase, so the result, CVV and
            // address mapping are the same for both. The only addition is the authorization code.
            AuthorizationResponse response = new AuthorizationResponse(this.ProcessPaypalPurchaseResponse(nvp));
            // The authorization code is the transaction ID from the reply. Capture and Void later
            // send it back as the authorization ID.
            response.AuthorizationCode = response.TransactionID;

            return response;
        }

        /// <summary>
        /// This maps the reply's acknowledgement and numeric error code to Success, SystemError or
        /// Failure. It never returns Error; that result comes only from the callers' catch blocks.
        /// </summary>
        private ResponseCodeType GetResponseCodeFromErrorCode(String ack, String errorCode)
        {
            // An acknowledgement of success, or success with warning, wins even when an error code
            // is also present.
            if (ack == Settings.Default.DirectPaymentNvpOutputVariableAckSuccess || ack == Settings.Default.DirectPaymentNvpOutputVariableAckSuccessWarning)
                return ResponseCodeType.Success;
            // If there is no error code and the acknowledgement is neither success value, control
            // skips this block and ends at the Failure below it.
            if (errorCode != null)
            {
                // A non-numeric error code makes int.Parse throw a FormatException. Every caller
                // runs this inside its try block, so that exception becomes an Error response.
                int iError = int.Parse(errorCode);

                // These ranges don't overlap, so their order doesn't matter. Any code that matches
                // no range, or that is absent, is treated as Failure.
                if (iError >= 10002 && iError <= 10102) return ResponseCodeType.SystemError;
                // For example, a failed acknowledgement with code "10507" returns SystemError. A
                // code of "10506" matches no range and reaches the Failure at the end of this
                // block.
                if (iError >= 10401 && iError <= 10505) return ResponseCodeType.Failure;
                if (iError == 10507) return ResponseCodeType.SystemError;
                if (iError >= 10508 && iError <= 10521) return ResponseCodeType.Failure;
                if (iError == 10523) return ResponseCodeType.SystemError;
                if (iError >= 10525 && iError <= 10546) return ResponseCodeType.Failure;
                if (iError >= 10547 && iError <= 10552) return ResponseCodeType.SystemError;
                if (iError >= 10553 && iError <= 10567) return ResponseCodeType.Failure;
 
                // Codes 10568 to 10700 fall into no range, so they end as Failure.
                if (iError >= 10701 && iError <= 10756) return ResponseCodeType.Failure;
                if (iError == 10758) return ResponseCodeType.SystemError;
                if (iError == 10759) return ResponseCodeType.Failure;
                if (iError == 10760) return ResponseCodeType.SystemError;
                // This range runs from 10761 through 15002, so every code in it is Failure,
                // including codes outside the 107xx series.
                if (iError >= 10761 && iError <= 15002) return ResponseCodeType.Failure;

                // 15003 is the only SystemError code in the 15xxx series shown here.
                if (iError == 15003) return ResponseCodeType.SystemError;
                if (iError >= 15004 && iError <= 15008) return ResponseCodeType.Failure;

                // Codes 15009 to 80999 and codes from 81000 up both end as Failure. Only the
                // SystemError cases above change the outcome from Failure.
                if (iError >= 81000) return ResponseCodeType.Failure;
                return ResponseCodeType.Failure;
            }

            return ResponseCodeType.Failure;
        }

        /// <summary>
        /// Reads a capture reply the same way as a purchase but reads no CVV or address codes. It
        /// fills only the result code, message, IDs and XML details.
        /// </summary>
        private CaptureResponse ProcessPaypalCapturePaymentResponse(NameValueCollection nvp)
        {
            CaptureResponse response = new CaptureResponse();
            response.ResponseCode = GetResponseCodeFromErrorCode(nvp[Settings.Default.DirectPaymentNvpOutputVariableAck], nvp[Settings.Default.DirectPaymentNvpOutputVariableErrorCode]);
            response.Message = nvp[Settings.Default.DirectPaymentNvpOutputVariableMessage];

            if (nvp[Settings.Default.DirectPaymentNvpOutputVariableOrderID] != null) response.ReferenceID = nvp[Settings.Default.DirectPaymentNvpOutputVariableOrderID];
            if (nvp[Settings.Default.DirectPaymentNvpOutputVariableTransactionID] != null) response.TransactionID = nvp[Settings.Default.DirectPaymentNvpOutputVariableTransactionID];

            XElement details = new XElement(Settings.Default.DirectPaymentNvpOutputRootName);
            foreach (String key in nvp.Keys)
            {
                details.Add(new XElement(key, nvp[key]));
            }
            response.DetailedResponse = details.ToString();

            return response;
        }

        /// <summary>
        /// Reads a void reply with the same steps as the capture reader: result code, message, the
        /// two IDs and the XML details.
        /// </summary>
        private VoidResponse ProcessPaypalVoidResponse(NameValueCollection nvp)
        {
            VoidResponse response = new VoidResponse();
            response.ResponseCode = GetResponseCodeFromErrorCode(nvp[Settings.Default.DirectPaymentNvpOutputVariableAck], nvp[Settings.Default.DirectPaymentNvpOutputVariableErrorCode]);
            response.Message = nvp[Settings.Default.DirectPaymentNvpOutputVariableMessage];

            if (nvp[Settings.Default.DirectPaymentNvpOutputVariableOrderID] != null) response.ReferenceID = nvp[Settings.Default.DirectPaymentNvpOutputVariableOrderID];
            if (nvp[Settings.Default.DirectPaymentNvpOutputVariableTransactionID] != null) response.TransactionID = nvp[Settings.Default.DirectPaymentNvpOutputVariableTransactionID];

            XElement details = new XElement(Settings.Default.DirectPaymentNvpOutputRootName);
            foreach (String key in nvp.Keys)
            {
                details.Add(new XElement(key, nvp[key]));
            }
            response.DetailedResponse = details.ToString();

            return response;
        }

        /// <summary>
        /// Reads a refund reply. It differs from the capture reader only in the key it reads the
        /// transaction ID from.
        /// </summary>
        private RefundResponse ProcessPaypalRefundTransactionResponse(NameValueCollection nvp)
        {
            RefundResponse response = new RefundResponse();
            response.ResponseCode = GetResponseCodeFromErrorCode(nvp[Settings.Default.DirectPaymentNvpOutputVariableAck], nvp[Settings.Default.DirectPaymentNvpOutputVariableErrorCode]);
            response.Message = nvp[Settings.Default.DirectPaymentNvpOutputVariableMessage];

            if (nvp[Settings.Default.DirectPaymentNvpOutputVariableOrderID] != null) response.ReferenceID = nvp[Settings.Default.DirectPaymentNvpOutputVariableOrderID];
            // A refund reports its own new transaction ID under a refund-specific key, not the
            // original transaction ID.
            if (nvp[Settings.Default.DirectPaymentNvpOutputVariableRefundTransactionID] != null) response.TransactionID = nvp[Settings.Default.DirectPaymentNvpOutputVariableRefundTransactionID];

            XElement details = new XElement(Settings.Default.DirectPaymentNvpOutputRootName);
            foreach (String key in nvp.Keys)
            {
                details.Add(new XElement(key, nvp[key]));
            }
            response.DetailedResponse = details.ToString();

            return response;
        }

        /// <summary>
        /// Several bank-branded cards are folded into the generic Mastercard or Visa value, because
        /// the service only receives the card network.
        /// </summary>
        private String GetCreditCardType(CreditCardType creditCardType)
        {
            // The result is URL-encoded by each caller and sent as the card-type value.
            switch (creditCardType)
            {
                // Plain Visa reads a different setting from the bank-branded Visa cases below. The
                // two sent values can therefore differ if those settings differ.
                case CreditCardType.Visa: return Settings.Default.DirectPaymentNvpCreditCardTypeVisa;
                case CreditCardType.MasterCard:
                case CreditCardType.MapleMoney:
                case CreditCardType.NationalBankMasterCard:
                case CreditCardType.ScotiabankMasterCard:
                    // Mastercard and the three bank-branded Mastercard types all send this one
                    // value.
                    return Settings.Default.DirectPaymentNvpInputVariableCreditCardTypeMastercard;
                case CreditCardType.AmericanExpress: return Settings.Default.DirectPaymentNvpInputVariableCreditCardTypeAmex;
                // Maestro has its own value and is not folded into another network.
                case CreditCardType.Maestro: return Settings.Default.DirectPaymentNvpInputVariableCreditCardTypeMaestro;
                case CreditCardType.ScotiabankVisa:
                case CreditCardType.NationalBankVisa:
                case CreditCardType.DesjardinsVisa: return Settings.Default.DirectPaymentNvpInputVariableCreditCardTypeVisa;
                // An unmapped card type throws here. The request builders call this before their
                // try block, so the exception reaches the caller.
                default: throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// This makes no call to the service and always reports success.
        /// </summary>
        public override InvoiceResponse Invoice(InvoiceRequest request)
        {
            // Because nothing is sent, the response carries no IDs, message or details.
            return new InvoiceResponse() { ResponseCode = ResponseCodeType.Success };
        }

        /// <summary>
        /// Builds a full authorization body, with card, billing and shipping data in the order of
        /// the statements below, and posts it. Currency, card-type, expiry and subdivision problems
        /// throw before the try block.
        /// </summary>
        public override AuthorizationResponse Authorize(AuthorizationRequest request)
        {
            // The currency code is resolved before any request text is built. A bad culture name
            // therefore fails the call before anything is sent.
            String cultureCode = this.GetCurrencyCode(request.CurrencyCultureCode);

            // The body starts with the method setting and the prefix. Each pair after that is a
            // variable setting, the separator setting and a URL-encoded value, and nothing is
            // added between pairs, so any delimiter must be part of the variable settings.
            string url = Settings.Default.DirectPaymentNvpInputVariableMethodDoPayment;
            url += Settings.Default.DefaultInputVarsPrefix;
            url += Settings.Default.DirectPaymentNvpInputVariableUser + Settings.Default.DefaultInputVarsSeparator + HttpUtility.UrlEncode(this.user);
            url += Settings.Default.DirectPaymentNvpInputVariablePassword + Settings.Default.DefaultInputVarsSeparator + HttpUtility.UrlEncode(this.password);
            url += Settings.Default.DirectPaymentNvpInputVariableSignature + Settings.Default.DefaultInputVarsSeparator + HttpUtility.UrlEncode(this.signature);
            url += Settings.Default.DirectPaymentNvpInputVariableCustomerIpAddress + Settings.Default.DefaultInputVarsSeparator + HttpUtility.UrlEncode(request.CustomerIPAddress);
            // The currency code is added without encoding here, while Purchase encodes it. An ISO
            // currency code is three letters, so both give the same text.
            url += Settings.Default.DirectPaymentNvpInputVariableCurrencyCode + Settings.Default.DefaultInputVarsSeparator + cultureCode;
            // The authorization action is what makes this a hold rather than a sale. Purchase uses
            // the same body with the sale action.
            url += Settings.Default.DirectPaymentNvpInputVariablePaymentAction + Settings.Default.DefaultInputVarsSeparator + Settings.Default.DirectPaymentNvpInputVariablePaymentActionAuthorization;
            // GetCreditCardType runs here, before the try block, so an unmapped card type throws
            // ArgumentOutOfRangeException to the caller instead of coming back as an Error
            // response.
            url += Settings.Default.DirectPaymentNvpInputVariableCreditCardType + Settings.Default.DefaultInputVarsSeparator + HttpUtility.UrlEncode(this.GetCreditCardType(request.CreditCardType));
            // The card number and CVV are put into the body as given, only URL-encoded. Nothing
            // here checks their format or length.
            url += Settings.Default.DirectPaymentNvpInputVariableCreditCardNumber + Settings.Default.DefaultInputVarsSeparator + HttpUtility.UrlEncode(request.CreditCardNumber);
            // The expiry is the month padded to two digits followed by the year as given. For
            // example, month 3 and year 2027 give "032027". If either value is null, .Value throws
            // here, before the try block.
            url += Settings.Default.DirectPaymentNvpInputVariableCreditCardExpiry + Settings.Default.DefaultInputVarsSeparator + request.ExpiryMonth.Value.ToString("00") + request.ExpiryYear.Value.ToString();
            url += Settings.Default.DirectPaymentNvpInputVariableCreditCardCvv + Settings.Default.DefaultInputVarsSeparator + HttpUtility.UrlEncode(request.Cvv);
            // Billing email and phone are sent under the payer variables, not under billing ones.
            url += Settings.Default.DirectPaymentNvpInputVariablePayerEmail + Settings.Default.DefaultInputVarsSeparator + HttpUtility.UrlEncode(request.BillingEmail);
            url += Settings.Default.DirectPaymentNvpInputVariablePayerPhone + Settings.Default.DefaultInputVarsSeparator + HttpUtility.UrlEncode(request.BillingPhone);
            url += Settings.Default.DirectPaymentNvpInputVariableBillingFirstName + Settings.Default.DefaultInputVarsSeparator + HttpUtility.UrlEncode(request.BillingFirstName);
            url += Settings.Default.DirectPaymentNvpInputVariableBillingLastName + Settings.Default.DefaultInputVarsSeparator + HttpUtility.UrlEncode(request.BillingLastName);
            url += Settings.Default.DirectPaymentNvpInputVariableBillingStreet + Settings.Default.DefaultInputVarsSeparator + HttpUtility.UrlEncode(request.BillingStreet);
            url += Settings.Default.DirectPaymentNvpInputVariableBillingUnit + Settings.Default.DefaultInputVarsSeparator + HttpUtility.UrlEncode(request.BillingUnit);
            url += Settings.Default.DirectPaymentNvpInputVariableBillingCity + Settings.Default.DefaultInputVarsSeparator + HttpUtility.UrlEncode(request.BillingCity);

            // A null or empty subdivision code sends no state or province variable at all.
            if (!string.IsNullOrEmpty(request.BillingSubdivisionCode))
            {
                // The country check is an exact string match against the two settings, so a code
                // in different letter case goes to the international branch.
                if (request.BillingCountryCode == Settings.Default.BillingCountryCodeCa || request.BillingCountryCode == Settings.Default.BillingCountryCodeUs)
                {
                    // Substring(3) drops the first three characters of the code, so "CA-QC" sends
                    // "QC". A code shorter than three characters throws before the try block.
                    url += Settings.Default.DirectPaymentNvpInputVariableBillingSubdivisionCode + Settings.Default.DefaultInputVarsSeparator + HttpUtility.UrlEncode(request.BillingSubdivisionCode.Substring(3));
                }
                else
                {
                    // Outside Canada and the US, the subdivision's name is sent under a different
                    // variable instead of its code.
                    url += Settings.Default.DirectPaymentNvpInputVariableBillingState + Settings.Default.DefaultInputVarsSeparator + HttpUtility.UrlEncode(Subdivision.GetSubdivisionByIsoCode(request.BillingSubdivisionCode).Name);
                }
            }

            // The country and postal code are always sent, even when no subdivision was sent.
            url += Settings.Default.DirectPaymentNvpInputVariableBillingCountry + Settings.Default.DefaultInputVarsSeparator + HttpUtility.UrlEncode(request.BillingCountryCode);
            url += Settings.Default.DirectPaymentNvpInputVariableBillingPostalCode + Settings.Default.DefaultInputVarsSeparator + HttpUtility.UrlEncode(request.BillingPostalCode);

            // For the three zero-decimal currencies, the amount is rounded before formatting.
            // Math.Round rounds halves to even, so 1234.5 becomes "1234.00" and 1235.5 becomes
            // "1236.00".
            if (cultureCode == Settings.Default.ZeroDecimalCurrencyCode1 || cultureCode == Settings.Default.ZeroDecimalCurrencyCode2 || cultureCode == Settings.Default.ZeroDecimalCurrencyCode3)
                url += Settings.Default.DirectPaymentNvpInputVariableAmountWithoutFloatingPoint + HttpUtility.UrlEncode(Math.Round(request.Amount).ToString("0.00", CultureInfo.InvariantCulture));
            else
                url += Settings.Default.DirectPaymentNvpInputVariableAmount + HttpUtility.UrlEncode(request.Amount.ToString("0.00", CultureInfo.InvariantCulture));

            // The current UTC tick count is appended after "ESF", so repeated calls for the same
            // order send different order IDs.
            url += Settings.Default.DirectPaymentNvpInputVariableOrderId + Settings.Default.DefaultInputVarsSeparator + HttpUtility.UrlEncode(request.OrderID + "ESF" + DateTime.UtcNow.Ticks.ToString());
            // The description is sent as given, only URL-encoded.
            url += Settings.Default.DirectPaymentNvpInputVariableDescription + Settings.Default.DefaultInputVarsSeparator + HttpUtility.UrlEncode(request.Description);
            // First and last names are joined with a space. If either one is null or empty, the
            // sent name keeps a leading or trailing space.
            url += Settings.Default.DirectPaymentNvpInputVariableShippingToName + Settings.Default.DefaultInputVarsSeparator + HttpUtility.UrlEncode(request.ShippingFirstName + " " + request.ShippingLastName);
            // The shipping unit is sent as the second street line.
            url += Settings.Default.DirectPaymentNvpInputVariableShippingToStreet + Settings.Default.DefaultInputVarsSeparator + HttpUtility.UrlEncode(request.ShippingStreet);
            url += Settings.Default.DirectPaymentNvpInputVariableShippingToStreet2 + Settings.Default.DefaultInputVarsSeparator + HttpUtility.UrlEncode(request.ShippingUnit);
            url += Settings.Default.DirectPaymentNvpInputVariableShippingToCity + Settings.Default.DefaultInputVarsSeparator + HttpUtility.UrlEncode(request.ShippingCity);

            // Shipping follows the same rule as billing: no variable when the code is empty, the
            // trimmed code for the two countries, and the subdivision name otherwise.
            if (!string.IsNullOrEmpty(request.ShippingSubdivisionCode))
            {
                // Shipping uses its own pair of country settings, separate from the billing
                // settings above.
                if (request.ShippingCountryCode == Settings.Default.ShippingCountryCodeCa || request.ShippingCountryCode == Settings.Default.ShippingCountryCodeUs)
                {
                    // The same Substring(3) is used here, so a shipping code shorter than three
                    // characters also throws before the try block.
                    url += Settings.Default.DirectPaymentNvpInputVariableShippingToStateProvince + Settings.Default.DefaultInputVarsSeparator + HttpUtility.UrlEncode(request.ShippingSubdivisionCode.Substring(3));
                }
                else
                {
                    // Outside the two countries, the name is sent under the international
                    // state-or-province variable.
                    url += Settings.Default.DirectPaymentNvpInputVariableShippingToStateProvinceInternational + Settings.Default.DefaultInputVarsSeparator + HttpUtility.UrlEncode(Subdivision.GetSubdivisionByIsoCode(request.ShippingSubdivisionCode).Name);
                }
            }

            url += Settings.Default.DirectPaymentNvpInputVariableShippingToPostalCode + Settings.Default.DefaultInputVarsSeparator + HttpUtility.UrlEncode(request.ShippingPostalCode);
            url += Settings.Default.DirectPaymentNvpInputVariableShippingToCountryCode + Settings.Default.DefaultInputVarsSeparator + HttpUtility.UrlEncode(request.ShippingCountryCode);
            url += Settings.Default.DirectPaymentNvpInputVariableShippingPhone + Settings.Default.DefaultInputVarsSeparator + HttpUtility.UrlEncode(request.ShippingPhone);
            // The suffix setting ends the body, and NetUtil.HttpWebPost sends the whole string to
            // the endpoint.
            url += Settings.Default.DefaultInputVarsSuffix;

            try
            {
                // Network failures, timeouts and reply-parsing errors all come back as an Error
                // response carrying the exception message. They are not thrown.
                NameValueCollection nvc = HttpUtility.ParseQueryString(NetUtil.HttpWebPost(this.nvpEndPoint, url, this.Timeout));
                // The reply text is parsed with ParseQueryString, which splits and decodes the
                // pairs before the purchase reader maps them.
                return this.ProcessPaypalAuthorizeResponse(nvc);
            }
            catch (Exception e)
            {
                // The Error response holds only the code and the exception text. IDs, CVV and
                // address results are left unset.
                return new AuthorizationResponse() { ResponseCode = ResponseCodeType.Error, Message = e.Message };
            }
        }

        /// <summary>
        /// Builds the same body as Authorize, field for field, except that the action is sale and
        /// the currency code is URL-encoded. The same inputs throw before the try block.
        /// </summary>
        public override PurchaseResponse Purchase(PurchaseRequest request)
        {
            String cultureCode = this.GetCurrencyCode(request.CurrencyCultureCode);

            string url = Settings.Default.DirectPaymentNvpInputVariableMethodDoPayment;
            url += Settings.Default.DefaultInputVarsPrefix;
            url += Settings.Default.DirectPaymentNvpInputVariableUser + Settings.Default.DefaultInputVarsSeparator + HttpUtility.UrlEncode(this.user);
            url += Settings.Default.DirectPaymentNvpInputVariablePassword + Settings.Default.DefaultInputVarsSeparator + HttpUtility.UrlEncode(this.password);
            url += Settings.Default.DirectPaymentNvpInputVariableSignature + Settings.Default.DefaultInputVarsSeparator + HttpUtility.UrlEncode(this.signature);
            url += Settings.Default.DirectPaymentNvpInputVariableCustomerIpAddress + Settings.Default.DefaultInputVarsSeparator + HttpUtility.UrlEncode(request.CustomerIPAddress);
            url += Settings.Default.DirectPaymentNvpInputVariableCurrencyCode + Settings.Default.DefaultInputVarsSeparator + (HttpUtility.UrlEncode(cultureCode));
            // The sale action asks for the charge at once, so no later capture is needed for this
            // payment.
            url += Settings.Default.DirectPaymentNvpInputVariablePaymentAction + Settings.Default.DefaultInputVarsSeparator + Settings.Default.DirectPaymentNvpInputVariablePaymentActionSale;
            url += Settings.Default.DirectPaymentNvpInputVariableCreditCardType + Settings.Default.DefaultInputVarsSeparator + HttpUtility.UrlEncode(this.GetCreditCardType(request.CreditCardType));
            url += Settings.Default.DirectPaymentNvpInputVariableCreditCardNumber + Settings.Default.DefaultInputVarsSeparator + (HttpUtility.UrlEncode(request.CreditCardNumber));
            // The expiry format is the same as in Authorize: month 3 and year 2027 give "032027".
            url += Settings.Default.DirectPaymentNvpInputVariableCreditCardExpiry + Settings.Default.DefaultInputVarsSeparator + request.ExpiryMonth.Value.ToString("00") + request.ExpiryYear.Value.ToString();
            url += Settings.Default.DirectPaymentNvpInputVariableCreditCardCvv + Settings.Default.DefaultInputVarsSeparator + HttpUtility.UrlEncode(request.Cvv);
            url += Settings.Default.DirectPaymentNvpInputVariablePayerEmail + Settings.Default.DefaultInputVarsSeparator + HttpUtility.UrlEncode(request.BillingEmail);
            url += Settings.Default.DirectPaymentNvpInputVariablePayerPhone + Settings.Default.DefaultInputVarsSeparator + HttpUtility.UrlEncode(request.BillingPhone);
            url += Settings.Default.DirectPaymentNvpInputVariableBillingFirstName + Settings.Default.DefaultInputVarsSeparator + HttpUtility.UrlEncode(request.BillingFirstName);
            url += Settings.Default.DirectPaymentNvpInputVariableBillingLastName + Settings.Default.DefaultInputVarsSeparator + HttpUtility.UrlEncode(request.BillingLastName);
            url += Settings.Default.DirectPaymentNvpInputVariableBillingStreet + Settings.Default.DefaultInputVarsSeparator + HttpUtility.UrlEncode(request.BillingStreet);
            url += Settings.Default.DirectPaymentNvpInputVariableBillingUnit + Settings.Default.DefaultInputVarsSeparator + HttpUtility.UrlEncode(request.BillingUnit);
            url += Settings.Default.DirectPaymentNvpInputVariableBillingCity + Settings.Default.DefaultInputVarsSeparator + HttpUtility.UrlEncode(request.BillingCity);

            if (!string.IsNullOrEmpty(request.BillingSubdivisionCode))
            {
                if (request.BillingCountryCode == Settings.Default.BillingCountryCodeCa || request.BillingCountryCode == Settings.Default.BillingCountryCodeUs)
                {
                    url += Settings.Default.DirectPaymentNvpInputVariableBillingSubdivisionCode + Settings.Default.DefaultInputVarsSeparator + HttpUtility.UrlEncode(request.BillingSubdivisionCode.Substring(3));
                }
                else
                {
                    url += Settings.Default.DirectPaymentNvpInputVariableBillingState + Settings.Default.DefaultInputVarsSeparator + HttpUtility.UrlEncode(Subdivision.GetSubdivisionByIsoCode(request.BillingSubdivisionCode).Name);
                }
            }

            url += Settings.Default.DirectPaymentNvpInputVariableBillingCountry + Settings.Default.DefaultInputVarsSeparator + HttpUtility.UrlEncode(request.BillingCountryCode);
            url += Settings.Default.DirectPaymentNvpInputVariableBillingPostalCode + Settings.Default.DefaultInputVarsSeparator + HttpUtility.UrlEncode(request.BillingPostalCode);

            // The amount rule is the same as in Authorize. For example, 99.5 in a zero-decimal
            // currency rounds to 100 and is sent as "100.00".
            if (cultureCode == Settings.Default.ZeroDecimalCurrencyCode1 || cultureCode == Settings.Default.ZeroDecimalCurrencyCode2 || cultureCode == Settings.Default.ZeroDecimalCurrencyCode3)
                url += Settings.Default.DirectPaymentNvpInputVariableAmountWithoutFloatingPoint + HttpUtility.UrlEncode(Math.Round(request.Amount).ToString("0.00", CultureInfo.InvariantCulture));
            else
                url += Settings.Default.DirectPaymentNvpInputVariableAmount + HttpUtility.UrlEncode(request.Amount.ToString("0.00", CultureInfo.InvariantCulture));

            // Each call reads a new tick count, so a retried purchase sends a different order ID
            // each time.
            url += Settings.Default.DirectPaymentNvpInputVariableOrderId + Settings.Default.DefaultInputVarsSeparator + HttpUtility.UrlEncode(request.OrderID + "ESF" + DateTime.UtcNow.Ticks.ToString());
            url += Settings.Default.DirectPaymentNvpInputVariableDescription + Settings.Default.DefaultInputVarsSeparator + HttpUtility.UrlEncode(request.Description);
            url += Settings.Default.DirectPaymentNvpInputVariableShippingToName + Settings.Default.DefaultInputVarsSeparator + HttpUtility.UrlEncode(request.ShippingFirstName + " " + request.ShippingLastName);
            url += Settings.Default.DirectPaymentNvpInputVariableShippingToStreet + Settings.Default.DefaultInputVarsSeparator + HttpUtility.UrlEncode(request.ShippingStreet);
            url += Settings.Default.DirectPaymentNvpInputVariableShippingToStreet2 + Settings.Default.DefaultInputVarsSeparator + HttpUtility.UrlEncode(request.ShippingUnit);
            url += Settings.Default.DirectPaymentNvpInputVariableShippingToCity + Settings.Default.DefaultInputVarsSeparator + HttpUtility.UrlEncode(request.ShippingCity);

            if (!string.IsNullOrEmpty(request.ShippingSubdivisionCode))
            {
                if (request.ShippingCountryCode == Settings.Default.ShippingCountryCodeCa || request.ShippingCountryCode == Settings.Default.ShippingCountryCodeUs)
                {
                    url += Settings.Default.DirectPaymentNvpInputVariableShippingToStateProvince + Settings.Default.DefaultInputVarsSeparator + HttpUtility.UrlEncode(request.ShippingSubdivisionCode.Substring(3));
                }
                else
                {
                    url += Settings.Default.DirectPaymentNvpInputVariableShippingToStateProvinceInternational + Settings.Default.DefaultInputVarsSeparator + HttpUtility.UrlEncode(Subdivision.GetSubdivisionByIsoCode(request.ShippingSubdivisionCode).Name);
                }
            }

            url += Settings.Default.DirectPaymentNvpInputVariableShippingToPostalCode + Settings.Default.DefaultInputVarsSeparator + HttpUtility.UrlEncode(request.ShippingPostalCode);
            url += Settings.Default.DirectPaymentNvpInputVariableShippingToCountryCode + Settings.Default.DefaultInputVarsSeparator + HttpUtility.UrlEncode(request.ShippingCountryCode);
            url += Settings.Default.DirectPaymentNvpInputVariableShippingPhone + Settings.Default.DefaultInputVarsSeparator + HttpUtility.UrlEncode(request.ShippingPhone);
            url += Settings.Default.DefaultInputVarsSuffix;

            try
            {
                // The reply goes to the purchase reader, which sets CVV and address results as
                // well as the result code.
                NameValueCollection nvc = HttpUtility.ParseQueryString(NetUtil.HttpWebPost(this.nvpEndPoint, url, this.Timeout));
                return this.ProcessPaypalPurchaseResponse(nvc);
            }
            catch (Exception e)
            {
                // The Error response holds only the code and the exception message.
                return new PurchaseResponse() { ResponseCode = ResponseCodeType.Error, Message = e.Message };
            }
        }

        /// <summary>
        /// Captures an earlier authorization. Only credentials, IP address, currency, authorization
        /// ID and amount are sent, so the captured amount comes from this request and not from the
        /// authorization.
        /// </summary>
        public override CaptureResponse Capture(CaptureRequest request)
        {
            // The currency is needed for the currency pair and the zero-decimal check. A bad
            // culture name throws here, before anything is sent.
            String cultureCode = this.GetCurrencyCode(request.CurrencyCultureCode);

            string url = Settings.Default.DirectPaymentNvpInputVariableMethodDoCapture;
            url += Settings.Default.DefaultInputVarsPrefix;
            url += Settings.Default.DirectPaymentNvpInputVariableUser + Settings.Default.DefaultInputVarsSeparator + HttpUtility.UrlEncode(this.user);
            url += Settings.Default.DirectPaymentNvpInputVariablePassword + Settings.Default.DefaultInputVarsSeparator + HttpUtility.UrlEncode(this.password);
            url += Settings.Default.DirectPaymentNvpInputVariableSignature + Settings.Default.DefaultInputVarsSeparator + HttpUtility.UrlEncode(this.signature);
            url += Settings.Default.DirectPaymentNvpInputVariableCustomerIpAddress + Settings.Default.DefaultInputVarsSeparator + HttpUtility.UrlEncode(request.CustomerIPAddress);
            url += Settings.Default.DirectPaymentNvpInputVariableCurrencyCode + Settings.Default.DefaultInputVarsSeparator + (HttpUtility.UrlEncode(cultureCode));
            // This sends back the authorization code that Authorize returned, which is the
            // authorization's transaction ID.
            url += Settings.Default.DirectPaymentNvpInputVariableAuthorizationId + Settings.Default.DefaultInputVarsSeparator + HttpUtility.UrlEncode(request.AuthorizationCode);

            // The amount settings get no separator added, so each one must already end with
            // whatever comes between the name and the value.
            if (cultureCode == Settings.Default.ZeroDecimalCurrencyCode1 || cultureCode == Settings.Default.ZeroDecimalCurrencyCode2 || cultureCode == Settings.Default.ZeroDecimalCurrencyCode3)
                url += Settings.Default.DirectPaymentNvpInputVariableAmountWithoutFloatingPoint + HttpUtility.UrlEncode(Math.Round(request.Amount).ToString("0.00", CultureInfo.InvariantCulture));
            else
                url += Settings.Default.DirectPaymentNvpInputVariableAmount + HttpUtility.UrlEncode(request.Amount.ToString("0.00", CultureInfo.InvariantCulture));

            // The suffix ends the body, as in Authorize and Purchase.
            url += Settings.Default.DefaultInputVarsSuffix;

            try
            {
                // The capture reader reads no CVV or address codes, only the result code, message,
                // IDs and details.
                NameValueCollection nvc = HttpUtility.ParseQueryString(NetUtil.HttpWebPost(this.nvpEndPoint, url, this.Timeout));
                return this.ProcessPaypalCapturePaymentResponse(nvc);
            }
            catch (Exception e)
            {
                // A failed post or parse becomes an Error response with the exception message.
                return new CaptureResponse() { ResponseCode = ResponseCodeType.Error, Message = e.Message };
            }
        }

        /// <summary>
        /// Void sends no currency or amount; only the authorization ID identifies what is voided.
        /// </summary>
        public override VoidResponse Void(VoidRequest request)
        {
            // There is no currency lookup, so building this body cannot throw for a bad culture
            // name.
            string url = Settings.Default.DirectPaymentNvpInputVariableMethodDoVoid;
            url += Settings.Default.DefaultInputVarsPrefix;
            url += Settings.Default.DirectPaymentNvpInputVariableUser + Settings.Default.DefaultInputVarsSeparator + HttpUtility.UrlEncode(this.user);
            url += Settings.Default.DirectPaymentNvpInputVariablePassword + Settings.Default.DefaultInputVarsSeparator + HttpUtility.UrlEncode(this.password);
            url += Settings.Default.DirectPaymentNvpInputVariableSignature + Settings.Default.DefaultInputVarsSeparator + HttpUtility.UrlEncode(this.signature);
            url += Settings.Default.DirectPaymentNvpInputVariableCustomerIpAddress + Settings.Default.DefaultInputVarsSeparator + HttpUtility.UrlEncode(request.CustomerIPAddress);
            // The authorization code is the only field that tells the service which authorization
            // to void.
            url += Settings.Default.DirectPaymentNvpInputVariableAuthorizationId + Settings.Default.DefaultInputVarsSeparator + HttpUtility.UrlEncode(request.AuthorizationCode);

            try
            {
                // The void reply is read by ProcessPaypalVoidResponse.
                NameValueCollection nvc = HttpUtility.ParseQueryString(NetUtil.HttpWebPost(this.nvpEndPoint, url, this.Timeout));
                return this.ProcessPaypalVoidResponse(nvc);
            }
            catch (Exception e)
            {
                // A failed post or parse becomes an Error response with the exception message.
                return new VoidResponse() { ResponseCode = ResponseCodeType.Error, Message = e.Message };
            }
        }

        /// <summary>
        /// Refunds an earlier transaction by its transaction ID. The currency and amount come from
        /// the request.
        /// </summary>
        public override RefundResponse Refund(RefundRequest request)
        {
            // A bad culture name throws here, before the body is built.
            String cultureCode = this.GetCurrencyCode(request.CurrencyCultureCode);

            String url = Settings.Default.DirectPaymentNvpInputVariableMethodRefundTransaction;
            url += Settings.Default.DefaultInputVarsPrefix;
            url += Settings.Default.DirectPaymentNvpInputVariableUser + Settings.Default.DefaultInputVarsSeparator + HttpUtility.UrlEncode(this.user);
            url += Settings.Default.DirectPaymentNvpInputVariablePassword + Settings.Default.DefaultInputVarsSeparator + HttpUtility.UrlEncode(this.password);
            url += Settings.Default.DirectPaymentNvpInputVariableSignature + Settings.Default.DefaultInputVarsSeparator + HttpUtility.UrlEncode(this.signature);
            url += Settings.Default.DirectPaymentNvpInputVariableCustomerIpAddress + Settings.Default.DefaultInputVarsSeparator + HttpUtility.UrlEncode(request.CustomerIPAddress);
            // This is the original transaction's ID. The new refund ID comes back under a
            // different key.
            url += Settings.Default.DirectPaymentNvpInputVariableRefundTransactionIdentifier + Settings.Default.DefaultInputVarsSeparator + HttpUtility.UrlEncode(request.TransactionID);
            // As in Authorize, the three-letter code is added without encoding.
            url += Settings.Default.DirectPaymentNvpInputVariableCurrencyCode + Settings.Default.DefaultInputVarsSeparator + cultureCode;
            // This setting is appended as is, with no separator added, so it must already hold the
            // whole name-value pair.
            url += Settings.Default.DirectPaymentNvpInputVariableRefundTypeValue;

            // The amount is always sent, so the refunded amount is whatever request.Amount holds,
            // with the same rounding for the zero-decimal currencies.
            if (cultureCode == Settings.Default.ZeroDecimalCurrencyCode1 || cultureCode == Settings.Default.ZeroDecimalCurrencyCode2 || cultureCode == Settings.Default.ZeroDecimalCurrencyCode3)
                url += Settings.Default.DirectPaymentNvpInputVariableAmountWithoutFloatingPoint + HttpUtility.UrlEncode(Math.Round(request.Amount).ToString("0.00", CultureInfo.InvariantCulture));
            else
                url += Settings.Default.DirectPaymentNvpInputVariableAmount + HttpUtility.UrlEncode(request.Amount.ToString("0.00", CultureInfo.InvariantCulture));

            try
            {
                // The reply goes to the refund reader, which takes TransactionID from the
                // refund-specific key.
                NameValueCollection nvc = HttpUtility.ParseQueryString(NetUtil.HttpWebPost(this.nvpEndPoint, url, this.Timeout));
                return this.ProcessPaypalRefundTransactionResponse(nvc);
            }
            catch (Exception e)
            {
                // A failed post or parse becomes an Error response with the exception message.
                return new RefundResponse() { ResponseCode = ResponseCodeType.Error, Message = e.Message };
            }
        }
    }
}
