/*
 * Adapts the shared Processor operations to a payment gateway's XML interface. Each operation
 * builds a postxml document with XElement, sends it URL-encoded as the single form field load
 * through NetUtil.HttpWebPost, and maps the reply's processing result onto a response object.
 * Credentials, the two channel identifiers, the test or live choice and the endpoint are fixed at
 * construction and shared by every request; the test flag selects both the endpoint and each
 * transaction's mode attribute. Card registration, update and deletion always use the registration
 * channel, while Authorize and Purchase choose a channel per request and send either raw card data
 * or a stored payment token. A reply whose result is ACK becomes Approved and anything else
 * Declined; network failures and other exceptions become Error, except in PostAuthorize and
 * PostPurchase, which parse a reply posted to the application instead of sending a request and
 * report failures as Failed.
 */
using System;
using System.Linq;
using System.Web;
using System.Globalization;
using Fenrotor.Net;
using System.Xml.Linq;
using System.Net;
using System.IO;
using System.Text;

namespace Fenrotor.Gateway.PeachPayments
{
    /// <summary>
    /// Turns each request object into one XML document, posts it synchronously and reads a few
    /// fixed paths back out of the reply; the fields are written only in the constructor, so every
    /// operation sees the same credentials, channels and endpoint.
    /// </summary>
    public class PeachXmlIntegratorProcessor : Processor
    {
        /// <summary>
        /// Endpoint every outgoing request is posted to, chosen once in the constructor from
        /// testMode.
        /// </summary>
        private string gatewayUrl;
        /// <summary>
        /// Besides choosing the endpoint, switches each transaction's mode attribute between TEST
        /// and LIVE; the entity's own testMode attribute is sent as EXTERNAL either way.
        /// </summary>
        private bool testMode;
        /// <summary>
        /// Sent as the entityId attribute of authentication/entity on every outgoing request.
        /// </summary>
        private string sender;
        /// <summary>
        /// Sent together with password as the shopperId and password attributes of the
        /// transaction's user element.
        /// </summary>
        private string login;
        private string password;
        /// <summary>
        /// Channel for CreatePayment, DeletePayment and UpdatePayment, for Authorize and Purchase
        /// when AuthenticateIdentity is set, and for Capture, Void and Refund when the request's
        /// Token equals this value.
        /// </summary>
        private string registrationChannel;
        /// <summary>
        /// Channel used whenever the rules described for registrationChannel do not select it.
        /// </summary>
        private string paymentChannel;

        /// <summary>
        /// Forwards every argument to the main constructor with a timeout of 30000.
        /// </summary>
        public PeachXmlIntegratorProcessor(bool testMode, string sender, string login, string password, string registrationChannel, string paymentChannel)
            : this(testMode, sender, login, password, registrationChannel, paymentChannel, 30000)
        {

        }

        /// <summary>
        /// Stores credentials and channels, resolves the endpoint and declares the supported
        /// operations; every flag set here names an operation overridden further down in this
        /// class. The security protocol assignment at the end is a static ServicePointManager
        /// setting, so constructing this processor changes it for all outgoing connections in the
        /// application domain, not only for this gateway.
        /// </summary>
        public PeachXmlIntegratorProcessor(bool testMode, string sender, string login, string password, string registrationChannel, string paymentChannel, int timeout)
        {
            //Set transaction types that this processor supports
            base.SupportedMethods = SupportedMethodFlag.CreatePayment | SupportedMethodFlag.DeletePayment | SupportedMethodFlag.UpdatePayment | SupportedMethodFlag.Authorize | SupportedMethodFlag.Purchase | SupportedMethodFlag.Capture | SupportedMethodFlag.Void | SupportedMethodFlag.Refund | SupportedMethodFlag.PostAuthorize | SupportedMethodFlag.PostPurchase;

            this.testMode = testMode;

            // The test endpoint is fixed in code, while the live endpoint is read from the
            // application settings.
            if (this.testMode)
            {
                gatewayUrl = "https://testsecure.peachpayments.com/xml";
            }
            else
            {
                gatewayUrl = Fenrotor.Gateway.PeachPayments.Properties.Settings.Default.PeachXmlIntegratorLiveUrl;
            }

            this.sender = sender;
            this.login = login;
            this.password = password;
            this.registrationChannel = registrationChannel;
            this.paymentChannel = paymentChannel;

            // Kept on the base class and passed to NetUtil.HttpWebPost by each operation that
            // sends a request.
            base.Timeout = timeout;

            //Ensure .NET can use TLS 1.1 and 1.2
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
        }

        /// <summary>
        /// Maps the shared card type enum to the code written into the brand element; Visa and
        /// VisaDebit share one code. It is only called when raw card data is sent, so a token-based
        /// Authorize or Purchase never needs a mappable card type.
        /// </summary>
        private string GetResponseCardBrand(CreditCardType n)
        {
            switch (n)
            {
                case CreditCardType.AmericanExpress:
                    return "AMEX";
                case CreditCardType.DinersClub:
                    return "DINERS";
                case CreditCardType.Discover:
                    return "DISCOVER";
                case CreditCardType.JCB:
                    return "JCB";
                case CreditCardType.MasterCard:
                    return "MC";
                case CreditCardType.Maestro:
                    return "MTE";
                case CreditCardType.Visa:
                case CreditCardType.VisaDebit:
                    return "VISA";
                case CreditCardType.Solo:
                    return "SOLO";
                case CreditCardType.Switch:
                    return "SWITCH";
                case CreditCardType.VisaElectron:
                    return "VELEC";
                case CreditCardType.MasterCardMaestro:
                    return "MAESTRO";
                // Every card type not listed above lands here, so supporting another type means
                // adding a case.
                default:
                    // The parameter name ends up in the exception message, and each caller's
                    // catch-all returns that message with ResponseCode Error.
                    throw new ArgumentOutOfRangeException("CreditCardType");
            }
        }

        /// <summary>
        /// Create a Customer's Payment and return its unique reference number
        /// </summary>
        /// <param name="request">CreatePaymentRequest object</param>
        /// <returns></returns>
        public override CreatePaymentResponse CreatePayment(CreatePaymentRequest request)
        {
            // Building the request and reading the reply both sit inside the try, so any failure
            // comes back as a CreatePaymentResponse with ResponseCode Error rather than as an
            // exception.
            try
            {
                var cpr = new CreatePaymentResponse();

                // Registration request with payment type RG on the registration channel and an
                // empty identification element, since no token exists yet. The holder is the first
                // and last name joined by one space, so first name A and last name B give A B; the
                // month is padded to two digits, so 3 becomes 03, and ExpiryMonth must have a
                // value or Value throws. The customer block carries billing name, address and
                // email.
                var query = new XElement("postxml",
                    new XAttribute("trace", "ON"),
                    new XElement("authentication",
                        new XElement("entity",
                            new XAttribute("entityId", sender),
                            new XAttribute("testMode", "EXTERNAL"))),
                    new XElement("transaction", new XAttribute("mode", (testMode ) ? "TEST" : "LIVE"), new XAttribute("channel", registrationChannel), new XAttribute("response", "SYNC"),
                        new XElement("user",
                            new XAttribute("shopperId", login),
                            new XAttribute("password", password)),
                        new XElement("identification"),
                        new XElement("paymentType", new XAttribute("code", "RG")),
                        new XElement("sourceOfFunds", 
                                new XElement("holder", String.Format("{0} {1}", request.BillingFirstName, request.BillingLastName)),
                                new XElement("number", request.CreditCardNumber),
                                new XElement("brand", GetResponseCardBrand(request.CreditCardType)),
                                new XElement("expiry",
                                    new XAttribute("month", request.ExpiryMonth.Value.ToString("00")),
                                    new XAttribute("year", request.ExpiryYear)),
                                new XElement("cvv", request.Cvv)),
                                new XElement("customer",
                                    new XElement("name", 
                                        new XElement("givenName", request.BillingFirstName),
                                        new XElement("surname", request.BillingLastName)),
                                    new XElement("address", 
                                        new XElement("street", request.BillingStreet),
                                        new XElement("zip", request.BillingPostalCode),
                                        new XElement("city", request.BillingCity),
                                        new XElement("country", request.BillingCountryCode)),
                                    new XElement("contact", 
                                        new XElement("email", request.BillingEmail))
                                )
                            )
                );
                // The request is serialized, URL-encoded and posted as the single form field load;
                // the reply body must be one XML element, otherwise Parse throws and the call ends
                // as Error.
                XElement xml = XElement.Parse(NetUtil.HttpWebPost(gatewayUrl, "load=" + HttpUtility.UrlEncode(query.ToString()), Timeout));
                // Only the first processing element is read; its result text must be exactly ACK
                // for approval and any other value is a decline. A reply without processing or
                // result makes FirstOrDefault return null, and the resulting
                // NullReferenceException is reported as Error.
                if (xml.Descendants("processing").FirstOrDefault().Element("result").Value == "ACK")
                {
                    cpr.ResponseCode = ResponseCodeType.Approved;
                    // The registrationId inside the reply's paymentToken element becomes
                    // PaymentNumber; DeletePayment, UpdatePayment and, when it is set, Authorize
                    // and Purchase send a PaymentNumber back to the gateway as the token.
                    cpr.PaymentNumber = xml.Descendants("paymentToken").FirstOrDefault().Element("registrationId").Value;
                    // Thirteen x characters followed by the last four digits, so a number ending
                    // 1234 yields xxxxxxxxxxxxx1234. A number shorter than four characters makes
                    // Substring throw, which the catch reports as Error.
                    cpr.PaymentHint = String.Format("xxxxxxxxxxxxx{0}", request.CreditCardNumber.Substring(request.CreditCardNumber.Length - 4));
                }
                else
                {
                    cpr.ResponseCode = ResponseCodeType.Declined;
                }
                // Set for approvals and declines alike, so callers get the gateway's description
                // in both cases.
                cpr.Message = xml.Descendants("processing").FirstOrDefault().Element("description").Value;

                // The parsed reply is nested under a new response root and stored as text; every
                // operation wraps its reply the same way.
                XElement xml2 = new XElement("response", xml);
                cpr.DetailedResponse = xml2.ToString();

                return cpr;
            }
            catch (WebException webEx)
            {
                // Only a WebException that carries an HTTP response has a body to read; timeouts
                // and connection failures arrive with Response null.
                if (webEx.Response != null)
                {
                    // The reader drains the error body as UTF-8 and the using block closes it; the
                    // Message returned below is the exception's own text, not the body.
                    using (StreamReader stream = new StreamReader(((System.Net.HttpWebResponse)webEx.Response).GetResponseStream(), Encoding.UTF8))
                    {
                        stream.ReadToEnd();
                    }
                }
                return new CreatePaymentResponse() { ResponseCode = ResponseCodeType.Error, Message = webEx.Message };
            }
            catch (Exception ex)
            {
                // Any other failure, such as a missing reply element, an unmappable card type or a
                // null ExpiryMonth, is reported the same way with the exception's message.
                return new CreatePaymentResponse() { ResponseCode = ResponseCodeType.Error, Message = ex.Message };
            }
        }

        /// <summary>
        /// Delete a Customer's Payment
        /// </summary>
        /// <param name="request">DeletePaymentRequest object</param>
        /// <returns></returns>
        public override DeletePaymentResponse DeletePayment(DeletePaymentRequest request)
        {
            try
            {
                var dpr = new DeletePaymentResponse();

                // Deletion reuses payment type RG and the registration channel; the card is
                // identified only by the paymentToken inside identification, taken from
                // request.PaymentNumber, and no card or customer data is sent.
                var query = new XElement("postxml",
                    new XAttribute("trace", "ON"),
                    new XElement("authentication",
                        new XElement("entity",
                            new XAttribute("entityId", sender),
                            new XAttribute("testMode", "EXTERNAL"))),
                    new XElement("transaction", new XAttribute("mode", (testMode) ? "TEST" : "LIVE"), new XAttribute("channel", registrationChannel), new XAttribute("response", "SYNC"),
                        new XElement("user",
                            new XAttribute("shopperId", login),
                            new XAttribute("password", password)),
                        new XElement("identification",
                            new XElement("paymentToken", request.PaymentNumber)),
                        new XElement("paymentType", new XAttribute("code", "RG"))));
                XElement xml = XElement.Parse(NetUtil.HttpWebPost(gatewayUrl, "load=" + HttpUtility.UrlEncode(query.ToString()), Timeout));
                // An approval here carries no extra data; only the code, description and raw reply
                // are returned.
                if (xml.Descendants("processing").FirstOrDefault().Element("result").Value == "ACK")
                {
                    dpr.ResponseCode = ResponseCodeType.Approved;
                }
                else
                {
                    dpr.ResponseCode = ResponseCodeType.Declined;
                }
                dpr.Message = xml.Descendants("processing").FirstOrDefault().Element("description").Value;

                XElement xml2 = new XElement("response", xml);
                dpr.DetailedResponse = xml2.ToString();

                return dpr;
            }
            catch (WebException webEx)
            {
                if (webEx.Response != null)
                {
                    using (StreamReader stream = new StreamReader(((System.Net.HttpWebResponse)webEx.Response).GetResponseStream(), Encoding.UTF8))
                    {
                        stream.ReadToEnd();
                    }
                }
                return new DeletePaymentResponse() { ResponseCode = ResponseCodeType.Error, Message = webEx.Message };
            }
            catch (Exception ex)
            {
                return new DeletePaymentResponse() { ResponseCode = ResponseCodeType.Error, Message = ex.Message };
            }
        }

        /// <summary>
        /// The UpdatePayment method is used when the customer requests to update their credit card details. A new Secure Token is supplied when this methods succeeds. 
        /// </summary>
        /// <param name="request">UpdatePaymentRequest object</param>
        /// <returns></returns>
        public override UpdatePaymentResponse UpdatePayment(UpdatePaymentRequest request)
        {
            try
            {
                var upr = new UpdatePaymentResponse();

                // Same envelope as CreatePayment, but the existing token goes into identification
                // and the new card details into sourceOfFunds; no customer block is sent.
                var query = new XElement("postxml",
                    new XAttribute("trace", "ON"),
                    new XElement("authentication",
                        new XElement("entity",
                            new XAttribute("entityId", sender),
                            new XAttribute("testMode", "EXTERNAL"))),
                    new XElement("transaction", new XAttribute("mode", (testMode) ? "TEST" : "LIVE"), new XAttribute("channel", registrationChannel), new XAttribute("response", "SYNC"),
                        new XElement("user",
                            new XAttribute("shopperId", login),
                            new XAttribute("password", password)),
                        new XElement("identification",
                            new XElement("paymentToken", request.PaymentNumber)),
                        new XElement("paymentType", new XAttribute("code", "RG")),
                        new XElement("sourceOfFunds",
                                new XElement("holder", String.Format("{0} {1}", request.BillingFirstName, request.BillingLastName)),
                                new XElement("number", request.CreditCardNumber),
                                new XElement("brand", GetResponseCardBrand(request.CreditCardType)),
                                new XElement("expiry",
                                    new XAttribute("month", request.ExpiryMonth.Value.ToString("00")),
                                    new XAttribute("year", request.ExpiryYear)),
                                new XElement("cvv", request.Cvv))));
                XElement xml = XElement.Parse(NetUtil.HttpWebPost(gatewayUrl, "load=" + HttpUtility.UrlEncode(query.ToString()), Timeout));
                // Approval needs only result ACK; no token or detail element is read from this
                // reply.
                if (xml.Descendants("processing").FirstOrDefault().Element("result").Value == "ACK")
                {
                    upr.ResponseCode = ResponseCodeType.Approved;
                    // PaymentNumber is copied from the request rather than read from the reply.
                    upr.PaymentNumber = request.PaymentNumber;
                    // Same mask as CreatePayment, built from the card number sent in this update.
                    upr.PaymentHint = String.Format("xxxxxxxxxxxxx{0}", request.CreditCardNumber.Substring(request.CreditCardNumber.Length - 4));
                }
                else
                {
                    upr.ResponseCode = ResponseCodeType.Declined;
                }
                upr.Message = xml.Descendants("processing").FirstOrDefault().Element("description").Value;

                XElement xml2 = new XElement("response", xml);
                upr.DetailedResponse = xml2.ToString();

                return upr;
            }
            catch (WebException webEx)
            {
                if (webEx.Response != null)
                {
                    using (StreamReader stream = new StreamReader(((System.Net.HttpWebResponse)webEx.Response).GetResponseStream(), Encoding.UTF8))
                    {
                        stream.ReadToEnd();
                    }
                }
                return new UpdatePaymentResponse() { ResponseCode = ResponseCodeType.Error, Message = webEx.Message };
            }
            catch (Exception ex)
            {
                return new UpdatePaymentResponse() { ResponseCode = ResponseCodeType.Error, Message = ex.Message };
            }
        }

        /// <summary>
        /// Authorize (preauthorize) a customer's payment
        /// </summary>
        /// <param name="request">AuthorizationRequest object</param>
        /// <returns>AuthorizationResponse object</returns>
        public override AuthorizationResponse Authorize(AuthorizationRequest request)
        {
            // Created before the try so both catch blocks fill in the same object; fields set
            // before a failure stay set while ResponseCode and Message are overwritten.
            var tr = new AuthorizationResponse();
            try
            {
                // AuthenticateIdentity routes the request to the registration channel; otherwise
                // the payment channel is used.
                string channel = request.AuthenticateIdentity ? registrationChannel : paymentChannel;

                var body = new XElement("sourceOfFunds");
                // With no PaymentNumber, raw card data is sent and GetResponseCardBrand must
                // recognise the card type; with one, sourceOfFunds carries only a token and the
                // request's card fields are ignored.
                if (String.IsNullOrEmpty(request.PaymentNumber))
                {
                    body.Add(
                        new XElement("holder", request.BillingFirstName + " " + request.BillingLastName),
                        new XElement("number", request.CreditCardNumber),
                        new XElement("brand", GetResponseCardBrand(request.CreditCardType)),
                        new XElement("expiry",
                            new XAttribute("month", request.ExpiryMonth.Value.ToString("00")),
                            new XAttribute("year", request.ExpiryYear)),
                        new XElement("cvv", request.Cvv));
                }
                else
                {
                    // A stored payment is sent as an attribute on sourceOfFunds, not as a child
                    // element.
                    body.Add(new XAttribute("paymentToken", request.PaymentNumber));
                }

                // Transaction with payment code CC.PA and REPEATED recurrence; referenceId,
                // customer and merchant come from PaymentGuID, CustomerID and OrderID. Amount uses
                // two decimals and the invariant culture, so 12.5 is sent as 12.50 with a dot
                // whatever the server culture. Currency is the ISO symbol of the region named by
                // CurrencyCultureCode, so en-US gives USD; a name RegionInfo rejects throws and
                // ends as Error. The risk element sends risk.check.mode as false.
                var query = new XElement("transaction", new XAttribute("mode", (testMode) ? "TEST" : "LIVE"), new XAttribute("channel", channel), new XAttribute("response", "SYNC"),
                        new XElement("user",
                            new XAttribute("shopperId", login),
                            new XAttribute("password", password)),
                        new XElement("identification",
                            new XElement("referenceId", request.PaymentGuID),
                            new XElement("customer", request.CustomerID),
                            new XElement("merchant", request.OrderID)),
                        new XElement("payment", new XAttribute("code", "CC.PA"),
                            new XElement("recurrence", new XAttribute("mode", "REPEATED")),
                            new XElement("presentation",
                                new XElement("amount", request.Amount.ToString("0.00", CultureInfo.InvariantCulture)),
                                new XElement("currency", new RegionInfo(request.CurrencyCultureCode).ISOCurrencySymbol),
                                new XElement("subject", request.Description))),
                        body,
                        new XElement("customer",
                            new XElement("name",
                                new XElement("givenName", request.BillingFirstName),
                                new XElement("surname", request.BillingLastName)),
                            new XElement("address",
                                new XElement("street", request.BillingStreet),
                                new XElement("zip", request.BillingPostalCode),
                                new XElement("city", request.BillingCity),
                                new XElement("country", request.BillingCountryCode)),
                            new XElement("contact",
                                new XElement("ip", request.CustomerIPAddress),
                                new XElement("email", request.BillingEmail))),
                        new XElement("risk",
                            new XElement("parameters", new XAttribute("name", "risk.check.mode"), "false"))
                          );
                // A return URL is appended as the last child of the transaction, after the risk
                // element, only when one is supplied.
                if (!String.IsNullOrEmpty(request.SuccessReturnUrl))
                {
                    query.Add(new XElement("asynchronousResponseHandling", new XElement("returnUrl", request.SuccessReturnUrl)));
                }
                // The finished transaction is wrapped in the same postxml envelope and
                // authentication element used by every other outgoing request.
                var postdata = new XElement("postxml",
                        new XAttribute("trace", "ON"),
                        new XElement("authentication",
                            new XElement("entity",
                                new XAttribute("entityId", sender),
                                new XAttribute("testMode", "EXTERNAL"))),
                            query
                );
                // Posted and parsed exactly as in CreatePayment.
                XElement xml = XElement.Parse(NetUtil.HttpWebPost(gatewayUrl, "load=" + HttpUtility.UrlEncode(postdata.ToString()), Timeout));

                // An ACK must carry resultDetails with authCode, retrievalReferenceNumber and
                // transactionId, plus a transaction element with a token attribute; if any is
                // missing the access throws and the catch reports Error while keeping whichever of
                // these fields were already set.
                if (xml.Descendants("processing").FirstOrDefault().Element("result").Value == "ACK")
                {
                    tr.ResponseCode = ResponseCodeType.Approved;
                    tr.AuthorizationCode = xml.Descendants("resultDetails").FirstOrDefault().Element("authCode").Value;
                    tr.ReferenceID = xml.Descendants("resultDetails").FirstOrDefault().Element("retrievalReferenceNumber").Value;
                    tr.TransactionID = xml.Descendants("resultDetails").FirstOrDefault().Element("transactionId").Value;
                    tr.Token = xml.Descendants("transaction").FirstOrDefault().Attribute("token").Value;
                    // When the processing element contains processingMessages, it is turned into
                    // an HTML form stored in PaymentFormPost; a reply without it leaves
                    // PaymentFormPost unset.
                    if (xml.Descendants("processing").FirstOrDefault().Element("processingMessages") != null)
                    {
                        string x = "";
                        // The form posts to the srcURL attribute, HTML-encoded so quotes or
                        // ampersands in the value cannot end the attribute early. A
                        // processingMessages element without srcURL throws and the result becomes
                        // Error.
                        x = "<form action=\"" + HttpUtility.HtmlEncode(xml.Descendants("processing").FirstOrDefault().Element("processingMessages").Attribute("srcURL").Value) + "\" method=\"" + "POST" + "\">";
                        // Each hidden child becomes one hidden input named by its name attribute;
                        // its value has every ? and + removed before HTML encoding, so a+b?c is
                        // written as abc. A hidden element without a name attribute throws.
                        foreach (var ElmHidden in xml.Descendants("processing").FirstOrDefault().Element("processingMessages").Elements("hidden"))
                        {
                            x += "<input type=\"" + "hidden" + "\" name=\"" + HttpUtility.HtmlEncode(ElmHidden.Attribute("name").Value) + "\" value=\"" + HttpUtility.HtmlEncode(ElmHidden.Value.Replace("?", "").Replace("+", "")) + "\"/>";
                        }
                        x += "</form>";
                        tr.PaymentFormPost = x;
                    }
                }
                else
                {
                    tr.ResponseCode = ResponseCodeType.Declined;
                }
                // The description is stored on approvals and declines alike.
                tr.Message = xml.Descendants("processing").FirstOrDefault().Element("description").Value;
                
                XElement xml2 = new XElement("response", xml);
                tr.DetailedResponse = xml2.ToString();
            }
            catch (WebException webEx)
            {
                if (webEx.Response != null)
                {
                    using (StreamReader stream = new StreamReader(((System.Net.HttpWebResponse)webEx.Response).GetResponseStream(), Encoding.UTF8))
                    {
                        stream.ReadToEnd();
                    }
                }
                tr.ResponseCode = ResponseCodeType.Error;
                tr.Message = webEx.Message;
            }
            catch (Exception ex)
            {
                tr.ResponseCode = ResponseCodeType.Error;
                tr.Message = ex.Message;
            }

            return tr;
        }

        /// <summary>
        /// Purchase (Authorize and Capture in a single request) a customer's payment. Will debit the payment without the need to authorize and capture separately.
        /// </summary>
        /// <param name="request">PurchaseRequest object</param>
        /// <returns>PurchaseResponse object</returns>
        public override PurchaseResponse Purchase(PurchaseRequest request)
        {
            // Follows the same steps as Authorize, except that the payment code is CC.DB and no
            // authCode is read from the reply.
            var tr = new PurchaseResponse();
            try
            {
                // Same channel rule as Authorize: AuthenticateIdentity selects the registration
                // channel.
                string channel = request.AuthenticateIdentity ? registrationChannel : paymentChannel;

                var body = new XElement("sourceOfFunds");
                // Raw card data when PaymentNumber is empty, otherwise only the token attribute,
                // as in Authorize.
                if (String.IsNullOrEmpty(request.PaymentNumber))
                {
                    body.Add(
                        new XElement("holder", request.BillingFirstName + " " + request.BillingLastName),
                        new XElement("number", request.CreditCardNumber),
                        new XElement("brand", GetResponseCardBrand(request.CreditCardType)),
                        new XElement("expiry",
                            new XAttribute("month", request.ExpiryMonth.Value.ToString("00")),
                            new XAttribute("year", request.ExpiryYear)),
                        new XElement("cvv", request.Cvv));
                }
                else
                {
                    body.Add(new XAttribute("paymentToken", request.PaymentNumber));
                }

                // Identification, amount formatting, currency lookup, customer and risk elements
                // are built exactly as in Authorize.
                var query = new XElement("transaction", new XAttribute("mode", (testMode) ? "TEST" : "LIVE"), new XAttribute("channel", channel), new XAttribute("response", "SYNC"),
                        new XElement("user",
                            new XAttribute("shopperId", login),
                            new XAttribute("password", password)),
                        new XElement("identification",
                            new XElement("referenceId", request.PaymentGuID),
                            new XElement("customer", request.CustomerID),
                            new XElement("merchant", request.OrderID)),
                        new XElement("payment", new XAttribute("code", "CC.DB"),
                            new XElement("recurrence", new XAttribute("mode", "REPEATED")),
                            new XElement("presentation",
                                new XElement("amount", request.Amount.ToString("0.00", CultureInfo.InvariantCulture)),
                                new XElement("currency", new RegionInfo(request.CurrencyCultureCode).ISOCurrencySymbol),
                                new XElement("subject", request.Description))),
                        body,
                        new XElement("customer",
                            new XElement("name",
                                new XElement("givenName", request.BillingFirstName),
                                new XElement("surname", request.BillingLastName)),
                            new XElement("address",
                                new XElement("street", request.BillingStreet),
                                new XElement("zip", request.BillingPostalCode),
                                new XElement("city", request.BillingCity),
                                new XElement("country", request.BillingCountryCode)),
                            new XElement("contact",
                                new XElement("ip", request.CustomerIPAddress),
                                new XElement("email", request.BillingEmail))),
                        new XElement("risk",
                            new XElement("parameters", new XAttribute("name", "risk.check.mode"), "false"))
                          );
                if (!String.IsNullOrEmpty(request.SuccessReturnUrl))
                {
                    query.Add(new XElement("asynchronousResponseHandling", new XElement("returnUrl", request.SuccessReturnUrl)));
                }
                var postdata = new XElement("postxml",
                        new XAttribute("trace", "ON"),
                        new XElement("authentication",
                            new XElement("entity",
                                new XAttribute("entityId", sender),
                                new XAttribute("testMode", "EXTERNAL"))),
                            query
                );
                XElement xml = XElement.Parse(NetUtil.HttpWebPost(gatewayUrl, "load=" + HttpUtility.UrlEncode(postdata.ToString()), Timeout));

                // An ACK must carry retrievalReferenceNumber and transactionId under resultDetails
                // and a token attribute on transaction, or the access throws and the result is
                // Error.
                if (xml.Descendants("processing").FirstOrDefault().Element("result").Value == "ACK")
                {
                    tr.ResponseCode = ResponseCodeType.Approved;
                    tr.ReferenceID = xml.Descendants("resultDetails").FirstOrDefault().Element("retrievalReferenceNumber").Value;
                    tr.TransactionID = xml.Descendants("resultDetails").FirstOrDefault().Element("transactionId").Value;
                    tr.Token = xml.Descendants("transaction").FirstOrDefault().Attribute("token").Value;
                    // Form construction matches Authorize, including removing ? and + from hidden
                    // values.
                    if (xml.Descendants("processing").FirstOrDefault().Element("processingMessages") != null)
                    {
                        string x = "";
                        x = "<form action=\"" + HttpUtility.HtmlEncode(xml.Descendants("processing").FirstOrDefault().Element("processingMessages").Attribute("srcURL").Value) + "\" method=\"" + "POST" + "\">";
                        foreach (var ElmHidden in xml.Descendants("processing").FirstOrDefault().Element("processingMessages").Elements("hidden"))
                        {
                            x += "<input type=\"" + "hidden" + "\" name=\"" + HttpUtility.HtmlEncode(ElmHidden.Attribute("name").Value) + "\" value=\"" + HttpUtility.HtmlEncode(ElmHidden.Value.Replace("?", "").Replace("+", "")) + "\"/>";
                        }
                        x += "</form>";
                        tr.PaymentFormPost = x;
                    }
                }
                else
                {
                    tr.ResponseCode = ResponseCodeType.Declined;
                }
                tr.Message = xml.Descendants("processing").FirstOrDefault().Element("description").Value;

                XElement xml2 = new XElement("response", xml);
                tr.DetailedResponse = xml2.ToString();
            }
            catch (WebException webEx)
            {
                if (webEx.Response != null)
                {
                    using (StreamReader stream = new StreamReader(((System.Net.HttpWebResponse)webEx.Response).GetResponseStream(), Encoding.UTF8))
                    {
                        stream.ReadToEnd();
                    }
                }
                tr.ResponseCode = ResponseCodeType.Error;
                tr.Message = webEx.Message;
            }
            catch (Exception ex)
            {
                tr.ResponseCode = ResponseCodeType.Error;
                tr.Message = ex.Message;
            }
            return tr;
        }

        /// <summary>
        /// Capture (debit) a payment which was previously authorized. Capture can be done only once.
        /// </summary>
        /// <param name="request">CaptureRequest object</param>
        /// <returns>CaptureResponse object</returns>
        public override CaptureResponse Capture(CaptureRequest request)
        {
            try
            {
                // Built inside the try, so on failure a fresh CaptureResponse holding only
                // ResponseCode Error and Message is returned.
                var tr = new CaptureResponse();

                // Capture sends no card data; it points at the earlier transaction through
                // uniqueId, taken from PaymentGuID, and retrievalReferenceNumber, taken from
                // AuthorizationCode. The channel is registrationChannel only when request.Token
                // equals that channel's value; any other Token, including null, selects
                // paymentChannel. Amount and currency are formatted as in Authorize.
                var query = new XElement("postxml",
                    new XAttribute("trace", "ON"),
                    new XElement("authentication",
                        new XElement("entity",
                            new XAttribute("entityId", sender),
                            new XAttribute("testMode", "EXTERNAL"))),
                    new XElement("transaction", new XAttribute("mode", (testMode) ? "TEST" : "LIVE"), new XAttribute("channel", (request.Token == registrationChannel) ? registrationChannel : paymentChannel), new XAttribute("response", "SYNC"),
                        new XElement("user",
                            new XAttribute("shopperId", login),
                            new XAttribute("password", password)),
                                new XElement("reference",
                                        new XElement("uniqueId", request.PaymentGuID),
                                        new XElement("retrievalReferenceNumber", request.AuthorizationCode)),
                        new XElement("payment", new XAttribute("code", "CC.CP"),
                            new XElement("presentation",
                                new XElement("amount", request.Amount.ToString("0.00", CultureInfo.InvariantCulture)),
                                new XElement("currency", new RegionInfo(request.CurrencyCultureCode).ISOCurrencySymbol),
                                new XElement("subject", request.Description))))
                          );
                XElement xml = XElement.Parse(NetUtil.HttpWebPost(gatewayUrl, "load=" + HttpUtility.UrlEncode(query.ToString()), Timeout));
                // An ACK must contain resultDetails with transactionId and
                // retrievalReferenceNumber, or the access throws and the result is Error.
                if (xml.Descendants("processing").FirstOrDefault().Element("result").Value == "ACK")
                {
                    tr.ResponseCode = ResponseCodeType.Approved;
                    tr.TransactionID = xml.Descendants("resultDetails").FirstOrDefault().Element("transactionId").Value;
                    tr.ReferenceID = xml.Descendants("resultDetails").FirstOrDefault().Element("retrievalReferenceNumber").Value;
                }
                else
                {
                    tr.ResponseCode = ResponseCodeType.Declined;
                }
                tr.Message = xml.Descendants("processing").FirstOrDefault().Element("description").Value;

                XElement xml2 = new XElement("response", xml);
                tr.DetailedResponse = xml2.ToString();

                return tr;
            }
            catch (WebException webEx)
            {
                if (webEx.Response != null)
                {
                    using (StreamReader stream = new StreamReader(((System.Net.HttpWebResponse)webEx.Response).GetResponseStream(), Encoding.UTF8))
                    {
                        stream.ReadToEnd();
                    }
                }
                return new CaptureResponse() { ResponseCode = ResponseCodeType.Error, Message = webEx.Message };
            }
            catch (Exception ex)
            {
                return new CaptureResponse() { ResponseCode = ResponseCodeType.Error, Message = ex.Message };
            }
        }

        /// <summary>
        /// If an authorization fails Void (reverse) the authorization, Or Void the capture transaction for a successful authorization and capture (debit).
        /// </summary>
        /// <param name="request">VoidRequest object</param>
        /// <returns>VoidResponse object</returns>
        public override VoidResponse Void(VoidRequest request)
        {
            try
            {
                var tr = new VoidResponse();

                // Uses payment code CC.RV with the same reference and channel rules as Capture,
                // and sends no amount, currency or description.
                var query = new XElement("postxml",
                    new XAttribute("trace", "ON"),
                    new XElement("authentication",
                        new XElement("entity",
                            new XAttribute("entityId", sender),
                            new XAttribute("testMode", "EXTERNAL"))),
                    new XElement("transaction", new XAttribute("mode", (testMode) ? "TEST" : "LIVE"), new XAttribute("channel", (request.Token == registrationChannel) ? registrationChannel : paymentChannel), new XAttribute("response", "SYNC"),
                        new XElement("user",
                            new XAttribute("shopperId", login),
                            new XAttribute("password", password)),
                                new XElement("reference",
                                        new XElement("uniqueId", request.PaymentGuID),
                                        new XElement("retrievalReferenceNumber", request.AuthorizationCode)),
                        new XElement("payment", new XAttribute("code", "CC.RV")))
                          );
                XElement xml = XElement.Parse(NetUtil.HttpWebPost(gatewayUrl, "load=" + HttpUtility.UrlEncode(query.ToString()), Timeout));
                // Requires the same reply fields as Capture on an ACK.
                if (xml.Descendants("processing").FirstOrDefault().Element("result").Value == "ACK")
                {
                    tr.ResponseCode = ResponseCodeType.Approved;
                    tr.TransactionID = xml.Descendants("resultDetails").FirstOrDefault().Element("transactionId").Value;
                    tr.ReferenceID = xml.Descendants("resultDetails").FirstOrDefault().Element("retrievalReferenceNumber").Value;
                }
                else
                {
                    tr.ResponseCode = ResponseCodeType.Declined;
                }
                tr.Message = xml.Descendants("processing").FirstOrDefault().Element("description").Value;

                XElement xml2 = new XElement("response", xml);
                tr.DetailedResponse = xml2.ToString();

                return tr;
            }
            catch (WebException webEx)
            {
                if (webEx.Response != null)
                {
                    using (StreamReader stream = new StreamReader(((System.Net.HttpWebResponse)webEx.Response).GetResponseStream(), Encoding.UTF8))
                    {
                        stream.ReadToEnd();
                    }
                }
                return new VoidResponse() { ResponseCode = ResponseCodeType.Error, Message = webEx.Message };
            }
            catch (Exception ex)
            {
                return new VoidResponse() { ResponseCode = ResponseCodeType.Error, Message = ex.Message };
            }
        }

        /// <summary>
        /// Refund (credit) to a customer's account. Can be done only after a successful capture (debit) and only once.
        /// </summary>
        /// <param name="request">RefundRequest object</param>
        /// <returns>RefundResponse object</returns>
        public override RefundResponse Refund(RefundRequest request)
        {
            try
            {
                var tr = new RefundResponse();

                // Uses payment code CC.RF with Capture's channel rule, but fills
                // retrievalReferenceNumber from request.ReferenceID instead of AuthorizationCode
                // and, unlike Void, sends an amount, currency and description.
                var query = new XElement("postxml",
                    new XAttribute("trace", "ON"),
                    new XElement("authentication",
                        new XElement("entity",
                            new XAttribute("entityId", sender),
                            new XAttribute("testMode", "EXTERNAL"))),
                    new XElement("transaction", new XAttribute("mode", (testMode) ? "TEST" : "LIVE"), new XAttribute("channel", (request.Token == registrationChannel) ? registrationChannel : paymentChannel), new XAttribute("response", "SYNC"),
                        new XElement("user",
                            new XAttribute("shopperId", login),
                            new XAttribute("password", password)),
                                new XElement("reference",
                                        new XElement("uniqueId", request.PaymentGuID),
                                        new XElement("retrievalReferenceNumber", request.ReferenceID)),
                        new XElement("payment", new XAttribute("code", "CC.RF"),
                            new XElement("presentation",
                                new XElement("amount", request.Amount.ToString("0.00", CultureInfo.InvariantCulture)),
                                new XElement("currency", new RegionInfo(request.CurrencyCultureCode).ISOCurrencySymbol),
                                new XElement("subject", request.Description))))
                          );
                XElement xml = XElement.Parse(NetUtil.HttpWebPost(gatewayUrl, "load=" + HttpUtility.UrlEncode(query.ToString()), Timeout));
                // Requires the same reply fields as Capture on an ACK.
                if (xml.Descendants("processing").FirstOrDefault().Element("result").Value == "ACK")
                {
                    tr.ResponseCode = ResponseCodeType.Approved;
                    tr.TransactionID = xml.Descendants("resultDetails").FirstOrDefault().Element("transactionId").Value;
                    tr.ReferenceID = xml.Descendants("resultDetails").FirstOrDefault().Element("retrievalReferenceNumber").Value;
                }
                else
                {
                    tr.ResponseCode = ResponseCodeType.Declined;
                }
                tr.Message = xml.Descendants("processing").FirstOrDefault().Element("description").Value;

                XElement xml2 = new XElement("response", xml);
                tr.DetailedResponse = xml2.ToString();

                return tr;
            }
            catch (WebException webEx)
            {
                if (webEx.Response != null)
                {
                    using (StreamReader stream = new StreamReader(((System.Net.HttpWebResponse)webEx.Response).GetResponseStream(), Encoding.UTF8))
                    {
                        stream.ReadToEnd();
                    }
                }
                return new RefundResponse() { ResponseCode = ResponseCodeType.Error, Message = webEx.Message };
            }
            catch (Exception ex)
            {
                return new RefundResponse() { ResponseCode = ResponseCodeType.Error, Message = ex.Message };
            }
        }

        /// <summary>
        /// For CC Authorization method only. After user has completed the registration card details on the payment form, this Processor method is called to notify us that the process is complete.
        /// </summary>
        /// <param name="request"></param>
        /// <returns>AuthorizationResponse object</returns>
        public override AuthorizationResponse PostAuthorize(AuthorizationRequest request)
        {
            var tr = new AuthorizationResponse();
            try
            {
                // Nothing is sent here: the gateway's XML arrives as the load parameter of the
                // incoming HTTP request in SourceHttpContext, and is URL-decoded and parsed. A
                // missing load parameter or a value that is not XML throws, and the catch reports
                // it.
                XElement xml = XElement.Parse(HttpUtility.UrlDecode(request.SourceHttpContext.Request.Params["load"]));
                // Reads the same paths as Authorize's reply: authCode, transactionId and
                // retrievalReferenceNumber under resultDetails and the token attribute of
                // transaction.
                if (xml.Descendants("processing").FirstOrDefault().Element("result").Value == "ACK")
                {
                    tr.ResponseCode = ResponseCodeType.Approved;
                    tr.AuthorizationCode = xml.Descendants("resultDetails").FirstOrDefault().Element("authCode").Value;
                    tr.TransactionID = xml.Descendants("resultDetails").FirstOrDefault().Element("transactionId").Value;
                    tr.ReferenceID = xml.Descendants("resultDetails").FirstOrDefault().Element("retrievalReferenceNumber").Value;
                    tr.Token = xml.Descendants("transaction").FirstOrDefault().Attribute("token").Value;
                }
                else
                {
                    tr.ResponseCode = ResponseCodeType.Declined;
                }
                tr.Message = xml.Descendants("processing").FirstOrDefault().Element("description").Value;

                XElement xml2 = new XElement("response", xml);
                tr.DetailedResponse = xml2.ToString();
            }
            catch (Exception ex)
            {
                // Failures here map to Failed rather than the Error used by the operations that
                // send requests, and there is no WebException branch because no network call is
                // made.
                tr.ResponseCode = ResponseCodeType.Failed;
                tr.Message = ex.Message;
            }

            return tr;
        }

        /// <summary>
        /// For CC Purchase method only. After user has completed the registration card details on the payment form, this Processor method is called to notify us that the process is complete.
        /// </summary>
        /// <param name="request"></param>
        /// <returns>PurchaseResponse object</returns>
        public override PurchaseResponse PostPurchase(PurchaseRequest request)
        {
            var tr = new PurchaseResponse();
            try
            {
                // Reads and parses the incoming load parameter the same way as PostAuthorize.
                XElement xml = XElement.Parse(HttpUtility.UrlDecode(request.SourceHttpContext.Request.Params["load"]));
                // Unlike PostAuthorize, an ACK here needs no authCode, matching the fields
                // Purchase reads.
                if (xml.Descendants("processing").FirstOrDefault().Element("result").Value == "ACK")
                {
                    tr.ResponseCode = ResponseCodeType.Approved;
                    tr.TransactionID = xml.Descendants("resultDetails").FirstOrDefault().Element("transactionId").Value;
                    tr.ReferenceID = xml.Descendants("resultDetails").FirstOrDefault().Element("retrievalReferenceNumber").Value;
                    tr.Token = xml.Descendants("transaction").FirstOrDefault().Attribute("token").Value;
                }
                else
                {
                    tr.ResponseCode = ResponseCodeType.Declined;
                }
                tr.Message = xml.Descendants("processing").FirstOrDefault().Element("description").Value;

                XElement xml2 = new XElement("response", xml);
                tr.DetailedResponse = xml2.ToString();
            }
            catch (Exception ex)
            {
                // Failed, as in PostAuthorize, with the exception's message.
                tr.ResponseCode = ResponseCodeType.Failed;
                tr.Message = ex.Message;
            }

            return tr;
        }
    }
}
