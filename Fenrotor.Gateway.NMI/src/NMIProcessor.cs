/*
 * Adapts the generic payment-gateway operations to a remote transaction endpoint that takes
 * URL-encoded form posts and answers with a URL-encoded reply. Each public method follows the same
 * path: it builds a NameValueCollection from the request and the stored credentials, encodes it
 * into a post body, sends it with NetUtil.HttpWebPost, and parses the reply with ParseQueryString.
 * A reply of response "1" becomes Success and anything else Failure, and the raw reply fields are
 * copied into an XML DetailedResponse. Purchase and Authorize can instead return a self-submitting
 * HTML form signed with an MD5 hash. PostPurchase and PostAuthorize then check the gateway's
 * signed redirect query string against GetReturnHash. Exceptions inside a method are caught and
 * returned as a response carrying the exception message.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Net;
using System.Web;
using System.Xml.Linq;
using Fenrotor.Gateway;
using Fenrotor.Net;
using Fenrotor.Security.Cryptography;

namespace Fenrotor.Gateway.NMI
{
    public class NMIProcessor : Processor
    {
        /// <summary>
        /// Endpoint every post and every generated form targets; falls back to the default transact
        /// URL when the constructor gets null or empty.
        /// </summary>
        private string gatewayUrl;
        /// <summary>
        /// Sent as key_id only in the browser-posted forms, next to the hash made with the key.
        /// </summary>
        private string keyID;
        /// <summary>
        /// Shared secret appended last to every MD5 input, both when signing outgoing forms and
        /// when checking redirect hashes; it is never sent as a parameter itself.
        /// </summary>
        private string key;
        /// <summary>
        /// Sent as username only on direct server-to-server posts, never placed in the browser
        /// form.
        /// </summary>
        private string username;
        private string password;

        /// <summary>
        /// Convenience overload that passes a fixed 30000 as the timeout to the full constructor.
        /// </summary>
        public NMIProcessor(string keyID, string key, string username, string password, string gatewayUrl) :
            this(keyID, key, username, password, gatewayUrl, 30000)
        {
            // Default timeout of 30s
        }

        /// <summary>
        /// Stores credentials and the timeout and declares which operations this processor handles;
        /// it does no network call, so bad credentials only show up as Failure replies later.
        /// </summary>
        public NMIProcessor(string keyID, string key, string username, string password, string gatewayUrl, int timeout)
        {
            this.gatewayUrl = "";
            this.keyID = "";
            this.key = "";
            this.username = "";
            this.password = "";

            // Declares the ten operations whose overrides below are implemented, so callers
            // checking SupportedMethods can route these requests here.
            this.SupportedMethods = SupportedMethodFlag.CreatePayment |
                SupportedMethodFlag.UpdatePayment |
                SupportedMethodFlag.DeletePayment |
                SupportedMethodFlag.Purchase |
                SupportedMethodFlag.Authorize |
                SupportedMethodFlag.Void |
                SupportedMethodFlag.Refund |
                SupportedMethodFlag.Capture |
                SupportedMethodFlag.PostPurchase |
                SupportedMethodFlag.PostAuthorize;

            // A null or empty gatewayUrl both select the built-in endpoint; any other value is
            // used as given, without validation.
            if (string.IsNullOrEmpty(gatewayUrl))
            {
                this.gatewayUrl = "https://secure.networkmerchants.com/api/transact.php";
            }
            else
            {
                this.gatewayUrl = gatewayUrl;
            }

            // Credentials are stored as passed, so null values reach the post body as empty fields
            // rather than failing here.
            this.keyID = keyID;
            this.key = key;
            this.username = username;
            this.password = password;
            // Timeout is the inherited property passed to every NetUtil.HttpWebPost call.
            this.Timeout = timeout;

            // HACK: TLS 1.2 is required for successful communication with NMI
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls |
                                                   SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
        }

        #region Private methods

        /// <summary>
        /// Maps the single-letter avsresponse field to the shared AVS enum; the compare is
        /// case-sensitive, so a lowercase letter falls through to Unknown.
        /// </summary>
        private AvsResponseCodeType GetAvsResponseCodeTypeFromString(string value)
        {
            switch (value)
            {
                case "X":
                case "Y":
                case "D":
                case "M":
                    return AvsResponseCodeType.ExactMatch;

                case "A":
                case "B":
                    return AvsResponseCodeType.AddressMatchOnly;

                case "W":
                case "Z":
                case "P":
                case "L":
                    return AvsResponseCodeType.PostalCodeMatch;

                case "N":
                case "C":
                    return AvsResponseCodeType.NoMatch;

                // A null value, which is what a missing avsresponse key yields from the parsed
                // reply, also lands here as Unknown, because switching on a null string goes to
                // default.
                default:
                    return AvsResponseCodeType.Unknown;
            }
        }

        // The gateway signs its redirect back with the key: md5(orderid|amount|response|transactionid|avsresponse|cvvresponse|customer_vault_id|time|key).
        private string GetReturnHash(string orderID, decimal amount, NameValueCollection parameters)
        {
            // Amount is formatted the same way the outgoing amount is, e.g. 12.5 becomes "12.50",
            // so the recomputed hash can match; missing query keys read as null and join as empty
            // text between the pipes.
            return new MD5Sum().ComputeSum(orderID + "|" + amount.ToString("0.00", CultureInfo.InvariantCulture) + "|" + parameters["response"] + "|" + parameters["transactionid"] + "|" + parameters["avsresponse"] + "|" + parameters["cvvresponse"] + "|" + parameters["customer_vault_id"] + "|" + parameters["time"] + "|" + this.key);
        }

        /// <summary>
        /// Maps the cvvresponse field to the shared CVV enum; only exact "M" and "N" are
        /// recognized, and null or any other code yields Unknown.
        /// </summary>
        private CvvResponseCodeType GetCvvResponseCodeTypeFromString(string value)
        {
            switch (value)
            {
                case "M":
                    return CvvResponseCodeType.Match;

                case "N":
                    return CvvResponseCodeType.NoMatch;

                default:
                    return CvvResponseCodeType.Unknown;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Stores a card in the gateway's customer vault with an add_customer post; on success the
        /// vault id from the reply becomes the PaymentNumber that Purchase, Authorize,
        /// UpdatePayment and DeletePayment later send as customer_vault_id.
        /// </summary>
        public override CreatePaymentResponse CreatePayment(CreatePaymentRequest request)
        {
            try
            {
                CreatePaymentResponse response = new CreatePaymentResponse();
                NameValueCollection parameters = new NameValueCollection();

                // Keys go into the body in the order they are assigned here, because AllKeys
                // returns them in insertion order.
                parameters["type"] = "add_customer";
                parameters["username"] = this.username;
                parameters["password"] = this.password;
                parameters["ccnumber"] = request.CreditCardNumber;
                // Builds MMYY from the nullable month and year, e.g. month 3 and year 2027 give
                // "03" + "27" = "0327"; a null month or year throws InvalidOperationException, and
                // a year shorter than two digits throws in Substring, both caught below as Error.
                parameters["ccexp"] = String.Format("{0}{1}", request.ExpiryMonth.Value.ToString("00"), request.ExpiryYear.Value.ToString().Substring(2));
                parameters["cvv"] = request.Cvv;
                parameters["first_name"] = request.BillingFirstName;
                parameters["last_name"] = request.BillingLastName;
                parameters["company"] = request.BillingCompany;
                parameters["address1"] = request.BillingStreet;
                parameters["address2"] = request.BillingUnit;
                parameters["city"] = request.BillingCity;

                // State is sent only for Canadian addresses; for any other country no state key is
                // added at all.
                if (request.BillingCountryCode == "CA")
                {
                    if (!string.IsNullOrEmpty(request.BillingSubdivisionCode))
                    {
                        // Drops the first three characters of the subdivision code, e.g. "CA-ON"
                        // becomes "ON"; a code shorter than three characters throws and ends as an
                        // Error response.
                        parameters["state"] = request.BillingSubdivisionCode.Substring(3);
                    }
                }

                parameters["zip"] = request.BillingPostalCode;
                parameters["country"] = request.BillingCountryCode;
                parameters["phone"] = request.BillingPhone;
                parameters["email"] = request.BillingEmail;

                string postdata = "";

                // A null value url-encodes to null and concatenates as empty text, giving "key=&";
                // the body keeps a trailing '&'.
                foreach (string key in parameters.AllKeys)
                {
                    postdata += HttpUtility.UrlEncode(key) + "=" + HttpUtility.UrlEncode(parameters[key]) + "&";
                }

                // The reply body is itself URL-encoded, so ParseQueryString turns it into a
                // collection where absent keys read as null.
                var responses = HttpUtility.ParseQueryString(NetUtil.HttpWebPost(this.gatewayUrl, postdata, this.Timeout));
                // Only the exact string "1" counts as success; a missing response key or any other
                // value gives Failure.
                if (responses["response"] == "1")
                {
                    response.ResponseCode = ResponseCodeType.Success;
                    response.ProfileNumber = null;
                    response.PaymentNumber = responses["customer_vault_id"];
                    // Hint is "X" plus the last four characters of the card number, e.g.
                    // "4111111111111111" gives "X1111"; a null or shorter-than-four card number
                    // throws here and is reported as Error.
                    response.PaymentHint = "X" + request.CreditCardNumber.Substring(request.CreditCardNumber.Length - 4);
                }
                else
                {
                    response.ResponseCode = ResponseCodeType.Failure;
                }

                // The gateway's response text is kept for both outcomes, so failures carry its
                // explanation.
                response.Message = responses["responsetext"];

                // Null reply values create empty elements, so the XML keeps the same element set
                // whichever fields the gateway returned.
                XElement detailedResponse = new XElement
                (
                    "CreatePayment",
                    new XElement("Response", responses["response"]),
                    new XElement("ResponseCode", responses["response_code"]),
                    new XElement("ResponseText", responses["responsetext"]),
                    new XElement("RiskScore", responses["customer_vault_id"]),
                    new XElement("TransactionID", responses["transactionid"]),
                    new XElement("AuthorizationCode", responses["authcode"]),
                    new XElement("AvsResponseCode", responses["avsresponse"]),
                    new XElement("CvvResponseCode", responses["cvvresponse"]),
                    new XElement("Message", responses["responsetext"])
                );

                response.DetailedResponse = detailedResponse.ToString();

                return response;
            }
            catch (Exception ex)
            {
                // Any exception, from request building, the HTTP call or parsing, becomes an Error
                // response holding only the exception message and no DetailedResponse.
                return new CreatePaymentResponse()
                {
                    ResponseCode = ResponseCodeType.Error,
                    Message = ex.Message
                };
            }
        }

        /// <summary>
        /// Same flow as CreatePayment with type update_customer, but the existing vault id from the
        /// request identifies the stored card and is echoed back as PaymentNumber on success.
        /// </summary>
        public override UpdatePaymentResponse UpdatePayment(UpdatePaymentRequest request)
        {
            try
            {
                UpdatePaymentResponse response = new UpdatePaymentResponse();
                NameValueCollection parameters = new NameValueCollection();

                parameters["type"] = "update_customer";
                // The vault id issued by CreatePayment selects which stored card the gateway
                // replaces.
                parameters["customer_vault_id"] = request.PaymentNumber;
                parameters["username"] = this.username;
                parameters["password"] = this.password;
                parameters["ccnumber"] = request.CreditCardNumber;
                parameters["ccexp"] = String.Format("{0}{1}", request.ExpiryMonth.Value.ToString("00"), request.ExpiryYear.Value.ToString().Substring(2));
                parameters["cvv"] = request.Cvv;
                parameters["first_name"] = request.BillingFirstName;
                parameters["last_name"] = request.BillingLastName;
                parameters["company"] = request.BillingCompany;
                parameters["address1"] = request.BillingStreet;
                parameters["address2"] = request.BillingUnit;
                parameters["city"] = request.BillingCity;

                if (request.BillingCountryCode == "CA")
                {
                    if (!string.IsNullOrEmpty(request.BillingSubdivisionCode))
                    {
                        parameters["state"] = request.BillingSubdivisionCode.Substring(3);
                    }
                }

                parameters["zip"] = request.BillingPostalCode;
                parameters["country"] = request.BillingCountryCode;
                parameters["phone"] = request.BillingPhone;
                parameters["email"] = request.BillingEmail;

                string postdata = "";

                foreach (string key in parameters.AllKeys)
                {
                    postdata += HttpUtility.UrlEncode(key) + "=" + HttpUtility.UrlEncode(parameters[key]) + "&";
                }

                var responses = HttpUtility.ParseQueryString(NetUtil.HttpWebPost(this.gatewayUrl, postdata, this.Timeout));
                if (responses["response"] == "1")
                {
                    response.ResponseCode = ResponseCodeType.Success;
                    response.ProfileNumber = null;
                    // The gateway reply is not read for an id here; the caller's PaymentNumber is
                    // returned unchanged.
                    response.PaymentNumber = request.PaymentNumber;
                    response.PaymentHint = "X" + request.CreditCardNumber.Substring(request.CreditCardNumber.Length - 4);
                }
                else
                {
                    response.ResponseCode = ResponseCodeType.Failure;
                }

                response.Message = responses["responsetext"];

                XElement detailedResponse = new XElement
                (
                    "UpdatePayment",
                    new XElement("Response", responses["response"]),
                    new XElement("ResponseCode", responses["response_code"]),
                    new XElement("ResponseText", responses["responsetext"]),
                    new XElement("RiskScore", responses["customer_vault_id"]),
                    new XElement("TransactionID", responses["transactionid"]),
                    new XElement("AuthorizationCode", responses["authcode"]),
                    new XElement("AvsResponseCode", responses["avsresponse"]),
                    new XElement("CvvResponseCode", responses["cvvresponse"]),
                    new XElement("Message", responses["responsetext"])
                );

                response.DetailedResponse = detailedResponse.ToString();

                return response;
            }
            catch (Exception ex)
            {
                return new UpdatePaymentResponse()
                {
                    ResponseCode = ResponseCodeType.Error,
                    Message = ex.Message
                };
            }
        }

        /// <summary>
        /// Removes a vault entry; only the vault id and credentials are posted, and success gives
        /// back no identifiers, just the code, message and raw fields.
        /// </summary>
        public override DeletePaymentResponse DeletePayment(DeletePaymentRequest request)
        {
            try
            {
                DeletePaymentResponse response = new DeletePaymentResponse();
                NameValueCollection parameters = new NameValueCollection();

                parameters["type"] = "delete_customer";
                // A null PaymentNumber is posted as an empty customer_vault_id value and the
                // gateway decides the outcome.
                parameters["customer_vault_id"] = request.PaymentNumber;
                parameters["username"] = this.username;
                parameters["password"] = this.password;

                string postdata = "";

                foreach (string key in parameters.AllKeys)
                {
                    postdata += HttpUtility.UrlEncode(key) + "=" + HttpUtility.UrlEncode(parameters[key]) + "&";
                }

                var responses = HttpUtility.ParseQueryString(NetUtil.HttpWebPost(this.gatewayUrl, postdata, this.Timeout));
                if (responses["response"] == "1")
                {
                    response.ResponseCode = ResponseCodeType.Success;
                }
                else
                {
                    response.ResponseCode = ResponseCodeType.Failure;
                }

                response.Message = responses["responsetext"];

                XElement detailedResponse = new XElement
                (
                    "DeletePayment",
                    new XElement("Response", responses["response"]),
                    new XElement("ResponseCode", responses["response_code"]),
                    new XElement("ResponseText", responses["responsetext"]),
                    new XElement("RiskScore", responses["customer_vault_id"]),
                    new XElement("TransactionID", responses["transactionid"]),
                    new XElement("AuthorizationCode", responses["authcode"]),
                    new XElement("AvsResponseCode", responses["avsresponse"]),
                    new XElement("CvvResponseCode", responses["cvvresponse"]),
                    new XElement("Message", responses["responsetext"])
                );

                response.DetailedResponse = detailedResponse.ToString();

                return response;
            }
            catch (Exception ex)
            {
                return new DeletePaymentResponse()
                {
                    ResponseCode = ResponseCodeType.Error,
                    Message = ex.Message
                };
            }
        }

        /// <summary>
        /// Runs a sale either directly from the server or, when AuthenticateIdentity is set, by
        /// returning an auto-submitting HTML form the customer's browser posts to the gateway,
        /// whose redirect is then checked by PostPurchase.
        /// </summary>
        public override PurchaseResponse Purchase(PurchaseRequest request)
        {
            // Created before the try so the catch can mark this same object as Error, keeping any
            // fields already set.
            PurchaseResponse response = new PurchaseResponse();

            try
            {
                // Invariant culture and two decimals give the same text in the post and in the
                // hash, e.g. 7 becomes "7.00", whatever the server's locale.
                string amount = request.Amount.ToString("0.00", CultureInfo.InvariantCulture);

                NameValueCollection parameters = new NameValueCollection();
                parameters["type"] = "sale";
                parameters["orderid"] = request.OrderID;

                // An empty PaymentNumber means a raw card is charged; otherwise only the stored
                // vault id is sent and card fields are left out.
                if (string.IsNullOrEmpty(request.PaymentNumber))
                {
                    parameters["ccnumber"] = request.CreditCardNumber;
                    parameters["ccexp"] = String.Format("{0}{1}", request.ExpiryMonth.Value.ToString("00"), request.ExpiryYear.Value.ToString().Substring(2));
                    parameters["cvv"] = request.Cvv;
                }
                else
                {
                    parameters["customer_vault_id"] = request.PaymentNumber;
                }

                parameters["amount"] = amount;
                parameters["order_description"] = request.Description;
                parameters["ipaddress"] = request.CustomerIPAddress;
                parameters["first_name"] = request.BillingFirstName;
                parameters["last_name"] = request.BillingLastName;
                parameters["company"] = request.BillingCompany;
                parameters["address1"] = request.BillingStreet;
                parameters["address2"] = request.BillingUnit;
                parameters["city"] = request.BillingCity;

                if (request.BillingCountryCode == "CA")
                {
                    if (!string.IsNullOrEmpty(request.BillingSubdivisionCode))
                    {
                        parameters["state"] = request.BillingSubdivisionCode.Substring(3);
                    }
                }

                parameters["zip"] = request.BillingPostalCode;
                parameters["country"] = request.BillingCountryCode;
                parameters["phone"] = request.BillingPhone;
                parameters["email"] = request.BillingEmail;

                // The form branch adds no username or password, since the form is posted through
                // the customer's browser; it is authenticated by key_id and the MD5 hash instead.
                if (request.AuthenticateIdentity)
                {
                    // Time is whole seconds since 1970-01-01 UTC, rounded to the nearest second,
                    // and is sent next to the hash so the gateway can recompute it.
                    string time = Math.Round((DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).ToString();
                    // Signs order id, formatted amount and time with the key in that order,
                    // pipe-separated; changing any of these values after this line without
                    // rebuilding the hash makes the signature stale.
                    string hash = new MD5Sum().ComputeSum(request.OrderID + "|" + amount + "|" + time + "|" + this.key);

                    parameters["key_id"] = this.keyID;
                    parameters["hash"] = hash;
                    parameters["time"] = time;
                    // The gateway redirects back to this URL, where PostPurchase reads the query
                    // string it appends.
                    parameters["redirect"] = request.SuccessReturnUrl;

                    // Gateway URL, keys and values are HTML-encoded so quotes or angle brackets in
                    // customer data cannot end the attribute or inject markup.
                    string returnHtml = "<form id=\"paymentForm\" action=\"" + HttpUtility.HtmlEncode(this.gatewayUrl) + "\" method=\"post\" enctype=\"application/x-www-form-urlencoded\">";
                    foreach (string key in parameters.AllKeys)
                    {
                        returnHtml += "<input type=\"hidden\" name=\"" + HttpUtility.HtmlEncode(key) + "\" value=\"" + HttpUtility.HtmlEncode(parameters[key]) + "\" />";
                    }
                    // The script submits the form as soon as the caller renders it, so this HTML
                    // must be written out as a page by the caller.
                    returnHtml += "</form><script type=\"text/javascript\">document.getElementById(\"paymentForm\").submit();</script>";

                    // Success here only means the form was built; the charge outcome arrives later
                    // through PostPurchase.
                    response.ResponseCode = ResponseCodeType.Success;
                    response.PaymentFormPost = returnHtml;
                    response.PaymentTarget = "_self";
                }
                else
                {
                    // Direct posts carry the credentials instead of a hash; they are appended
                    // last, so they come last in the body.
                    parameters["username"] = this.username;
                    parameters["password"] = this.password;

                    string postdata = "";

                    foreach (string key in parameters.AllKeys)
                    {
                        postdata += HttpUtility.UrlEncode(key) + "=" + HttpUtility.UrlEncode(parameters[key]) + "&";
                    }

                    {
                        // Reply parsing matches CreatePayment, with AVS and CVV results also
                        // mapped for the caller.
                        var responses = HttpUtility.ParseQueryString(NetUtil.HttpWebPost(this.gatewayUrl, postdata, this.Timeout));
                        if (responses["response"] == "1")
                        {
                            response.ResponseCode = ResponseCodeType.Success;
                        }
                        else
                        {
                            response.ResponseCode = ResponseCodeType.Failure;
                        }

                        response.AvsResponseCode = GetAvsResponseCodeTypeFromString(responses["avsresponse"]);
                        response.CvvResponseCode = GetCvvResponseCodeTypeFromString(responses["cvvresponse"]);
                        response.TransactionID = responses["transactionid"];
                        response.Message = responses["responsetext"];

                        XElement detailedResponse = new XElement
                        (
                            "Purchase",
                            new XElement("Response", responses["response"]),
                            new XElement("ResponseCode", responses["response_code"]),
                            new XElement("ResponseText", responses["responsetext"]),
                            new XElement("TransactionID", responses["transactionid"]),
                            new XElement("AuthorizationCode", responses["authcode"]),
                            new XElement("AvsResponseCode", responses["avsresponse"]),
                            new XElement("CvvResponseCode", responses["cvvresponse"]),
                            new XElement("OrderID", responses["orderid"]),
                            new XElement("Message", responses["responsetext"])
                        );

                        response.DetailedResponse = detailedResponse.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                // Leaves fields set before the exception in place, unlike the vault methods, which
                // return a fresh object.
                response.ResponseCode = ResponseCodeType.Error;
                response.Message = ex.Message;
            }

            return response;
        }

        /// <summary>
        /// Handles the browser's return from the gateway after the form branch of Purchase; it
        /// reads the redirect's query string and trusts it only when the recomputed hash matches.
        /// </summary>
        public override PurchaseResponse PostPurchase(PurchaseRequest request)
        {
            PurchaseResponse response = new PurchaseResponse();

            try
            {
                // Reads the live request's query string, so this must run inside the request that
                // received the gateway redirect; a null SourceHttpContext throws and ends as
                // Unknown.
                NameValueCollection parameters = request.SourceHttpContext.Request.QueryString;

                // The hash is rebuilt from the request's own OrderID and Amount, not from the
                // query values, so a redirect for a different order or amount gives Failure even
                // with response "1".
                if (parameters["response"] == "1" && parameters["hash"] == GetReturnHash(request.OrderID, request.Amount, parameters))
                {
                    response.ResponseCode = ResponseCodeType.Success;
                    response.TransactionID = parameters["transactionid"];
                    response.AvsResponseCode = GetAvsResponseCodeTypeFromString(parameters["avsresponse"]);
                    response.CvvResponseCode = GetCvvResponseCodeTypeFromString(parameters["cvvresponse"]);
                }
                else
                {
                    // Failure covers both a declined sale and a hash mismatch; the XML below keeps
                    // the raw fields so the two can be told apart.
                    response.ResponseCode = ResponseCodeType.Failure;
                }

                // Set from the query string in both cases, including when the hash check failed.
                response.Message = parameters["responsetext"];

                XElement detailedResponse = new XElement
                (
                    "PostPurchase",
                    new XElement("Response", parameters["response"]),
                    new XElement("ResponseCode", parameters["response_code"]),
                    new XElement("ResponseText", parameters["responsetext"]),
                    new XElement("TransactionID", parameters["transactionid"]),
                    new XElement("AuthorizationCode", parameters["authcode"]),
                    new XElement("AvsResponseCode", parameters["avsresponse"]),
                    new XElement("CvvResponseCode", parameters["cvvresponse"]),
                    new XElement("OrderID", parameters["orderid"]),
                    new XElement("Message", parameters["responsetext"])
                );

                response.DetailedResponse = detailedResponse.ToString();
            }
            catch (Exception ex)
            {
                // Exceptions here are reported as Unknown, not Error, since the gateway may
                // already have completed the sale.
                response.ResponseCode = ResponseCodeType.Unknown;
                response.Message = ex.Message;
            }

            return response;
        }

        /// <summary>
        /// Same two paths as Purchase but with type auth, which reserves funds without settling;
        /// the returned authorization code is what Capture and Void later send.
        /// </summary>
        public override AuthorizationResponse Authorize(AuthorizationRequest request)
        {
            AuthorizationResponse response = new AuthorizationResponse();

            try
            {
                string amount = request.Amount.ToString("0.00", CultureInfo.InvariantCulture);

                NameValueCollection parameters = new NameValueCollection();
                parameters["type"] = "auth";
                parameters["orderid"] = request.OrderID;

                if (string.IsNullOrEmpty(request.PaymentNumber))
                {
                    parameters["ccnumber"] = request.CreditCardNumber;
                    parameters["ccexp"] = String.Format("{0}{1}", request.ExpiryMonth.Value.ToString("00"), request.ExpiryYear.Value.ToString().Substring(2));
                    parameters["cvv"] = request.Cvv;
                }
                else
                {
                    parameters["customer_vault_id"] = request.PaymentNumber;
                }

                parameters["amount"] = amount;
                parameters["order_description"] = request.Description;
                parameters["ipaddress"] = request.CustomerIPAddress;
                parameters["first_name"] = request.BillingFirstName;
                parameters["last_name"] = request.BillingLastName;
                parameters["company"] = request.BillingCompany;
                parameters["address1"] = request.BillingStreet;
                parameters["address2"] = request.BillingUnit;
                parameters["city"] = request.BillingCity;

                if (request.BillingCountryCode == "CA")
                {
                    if (!string.IsNullOrEmpty(request.BillingSubdivisionCode))
                    {
                        parameters["state"] = request.BillingSubdivisionCode.Substring(3);
                    }
                }

                parameters["zip"] = request.BillingPostalCode;
                parameters["country"] = request.BillingCountryCode;
                parameters["phone"] = request.BillingPhone;
                parameters["email"] = request.BillingEmail;

                // Builds the signed auto-submit form exactly as Purchase does; the result is
                // confirmed later through PostAuthorize.
                if (request.AuthenticateIdentity)
                {
                    string time = Math.Round((DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).ToString();
                    string hash = new MD5Sum().ComputeSum(request.OrderID + "|" + amount + "|" + time + "|" + this.key);

                    parameters["key_id"] = this.keyID;
                    parameters["hash"] = hash;
                    parameters["time"] = time;
                    parameters["redirect"] = request.SuccessReturnUrl;

                    string returnHtml = "<form id=\"paymentForm\" action=\"" + HttpUtility.HtmlEncode(this.gatewayUrl) + "\" method=\"post\" enctype=\"application/x-www-form-urlencoded\">";
                    foreach (string key in parameters.AllKeys)
                    {
                        returnHtml += "<input type=\"hidden\" name=\"" + HttpUtility.HtmlEncode(key) + "\" value=\"" + HttpUtility.HtmlEncode(parameters[key]) + "\" />";
                    }
                    returnHtml += "</form><script type=\"text/javascript\">document.getElementById(\"paymentForm\").submit();</script>";

                    response.ResponseCode = ResponseCodeType.Success;
                    response.PaymentFormPost = returnHtml;
                    response.PaymentTarget = "_self";
                }
                else
                {
                    // Credentials only go into the direct server post, never into the browser
                    // form.
                    parameters["username"] = this.username;
                    parameters["password"] = this.password;

                    string postdata = "";

                    foreach (string key in parameters.AllKeys)
                    {
                        postdata += HttpUtility.UrlEncode(key) + "=" + HttpUtility.UrlEncode(parameters[key]) + "&";
                    }

                    {
                        var responses = HttpUtility.ParseQueryString(NetUtil.HttpWebPost(this.gatewayUrl, postdata, this.Timeout));
                        if (responses["response"] == "1")
                        {
                            response.ResponseCode = ResponseCodeType.Success;
                        }
                        else
                        {
                            response.ResponseCode = ResponseCodeType.Failure;
                        }

                        response.AvsResponseCode = GetAvsResponseCodeTypeFromString(responses["avsresponse"]);
                        response.CvvResponseCode = GetCvvResponseCodeTypeFromString(responses["cvvresponse"]);
                        response.TransactionID = responses["transactionid"];
                        // Unlike Purchase, the authorization code is returned so a later Capture
                        // or Void can refer to this hold.
                        response.AuthorizationCode = responses["authcode"];
                        response.Message = responses["responsetext"];

                        XElement detailedResponse = new XElement
                        (
                            "Authorize",
                            new XElement("Response", responses["response"]),
                            new XElement("ResponseCode", responses["response_code"]),
                            new XElement("ResponseText", responses["responsetext"]),
                            new XElement("TransactionID", responses["transactionid"]),
                            new XElement("AuthorizationCode", responses["authcode"]),
                            new XElement("AvsResponseCode", responses["avsresponse"]),
                            new XElement("CvvResponseCode", responses["cvvresponse"]),
                            new XElement("OrderID", responses["orderid"]),
                            new XElement("Message", responses["responsetext"])
                        );

                        response.DetailedResponse = detailedResponse.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                response.ResponseCode = ResponseCodeType.Error;
                response.Message = ex.Message;
            }

            return response;
        }

        /// <summary>
        /// Return handler for the form branch of Authorize; it applies the same response and hash
        /// test as PostPurchase and additionally returns the authorization code.
        /// </summary>
        public override AuthorizationResponse PostAuthorize(AuthorizationRequest request)
        {
            AuthorizationResponse response = new AuthorizationResponse();

            try
            {
                // Needs the incoming redirect request; values come straight from its query string.
                NameValueCollection parameters = request.SourceHttpContext.Request.QueryString;

                // As in PostPurchase, both the success flag and a hash match against the request's
                // OrderID and Amount are needed for Success.
                if (parameters["response"] == "1" && parameters["hash"] == GetReturnHash(request.OrderID, request.Amount, parameters))
                {
                    response.ResponseCode = ResponseCodeType.Success;
                    response.AuthorizationCode = parameters["authcode"];
                    response.TransactionID = parameters["transactionid"];
                    response.AvsResponseCode = GetAvsResponseCodeTypeFromString(parameters["avsresponse"]);
                    response.CvvResponseCode = GetCvvResponseCodeTypeFromString(parameters["cvvresponse"]);
                }
                else
                {
                    response.ResponseCode = ResponseCodeType.Failure;
                }

                response.Message = parameters["responsetext"];

                XElement detailedResponse = new XElement
                (
                    "PostAuthorize",
                    new XElement("Response", parameters["response"]),
                    new XElement("ResponseCode", parameters["response_code"]),
                    new XElement("ResponseText", parameters["responsetext"]),
                    new XElement("TransactionID", parameters["transactionid"]),
                    new XElement("AuthorizationCode", parameters["authcode"]),
                    new XElement("AvsResponseCode", parameters["avsresponse"]),
                    new XElement("CvvResponseCode", parameters["cvvresponse"]),
                    new XElement("OrderID", parameters["orderid"]),
                    new XElement("Message", parameters["responsetext"])
                );

                response.DetailedResponse = detailedResponse.ToString();
            }
            catch (Exception ex)
            {
                // Exceptions become Unknown rather than Error, matching PostPurchase.
                response.ResponseCode = ResponseCodeType.Unknown;
                response.Message = ex.Message;
            }

            return response;
        }

        /// <summary>
        /// Settles an earlier authorization for the given amount, formatted with two decimals in
        /// invariant culture, by posting type capture with the request's AuthorizationCode.
        /// </summary>
        public override CaptureResponse Capture(CaptureRequest request)
        {
            try
            {
                string amount = request.Amount.ToString("0.00", CultureInfo.InvariantCulture);

                NameValueCollection parameters = new NameValueCollection();
                parameters["type"] = "capture";
                // The value Authorize returned as AuthorizationCode is posted under
                // authorization_code.
                parameters["authorization_code"] = request.AuthorizationCode;
                parameters["amount"] = amount;
                parameters["username"] = this.username;
                parameters["password"] = this.password;

                string postdata = "";

                foreach (string key in parameters.AllKeys)
                {
                    postdata += HttpUtility.UrlEncode(key) + "=" + HttpUtility.UrlEncode(parameters[key]) + "&";
                }

                var responses = HttpUtility.ParseQueryString(NetUtil.HttpWebPost(this.gatewayUrl, postdata, this.Timeout));

                // The response object is only created after the post succeeds, so any exception
                // returns a fresh Error response with no transaction id.
                CaptureResponse response = new CaptureResponse();
                if (responses["response"] == "1")
                {
                    response.ResponseCode = ResponseCodeType.Success;
                }
                else
                {
                    response.ResponseCode = ResponseCodeType.Failure;
                }

                response.TransactionID = responses["transactionid"];
                response.Message = responses["responsetext"];

                XElement detailedResponse = new XElement
                (
                    "Capture",
                    new XElement("Response", responses["response"]),
                    new XElement("ResponseCode", responses["response_code"]),
                    new XElement("ResponseText", responses["responsetext"]),
                    new XElement("TransactionID", responses["transactionid"]),
                    new XElement("AuthorizationCode", responses["authcode"]),
                    new XElement("AvsResponseCode", responses["avsresponse"]),
                    new XElement("CvvResponseCode", responses["cvvresponse"]),
                    new XElement("OrderID", responses["orderid"]),
                    new XElement("Message", responses["responsetext"])
                );

                response.DetailedResponse = detailedResponse.ToString();

                return response;
            }
            catch (Exception ex)
            {
                // Error means no usable reply was read; Failure above means the gateway answered
                // with something other than "1".
                return new CaptureResponse()
                {
                    ResponseCode = ResponseCodeType.Error,
                    Message = ex.Message
                };
            }
        }

        /// <summary>
        /// Returns money against an earlier transaction id for the given amount; unlike Capture and
        /// Void it identifies the original by transactionid.
        /// </summary>
        public override RefundResponse Refund(RefundRequest request)
        {
            try
            {
                string amount = request.Amount.ToString("0.00", CultureInfo.InvariantCulture);

                NameValueCollection parameters = new NameValueCollection();
                parameters["type"] = "refund";
                // Takes the TransactionID returned by Purchase, Capture or a post-redirect
                // handler.
                parameters["transactionid"] = request.TransactionID;
                parameters["amount"] = amount;
                parameters["username"] = this.username;
                parameters["password"] = this.password;

                string postdata = "";

                foreach (string key in parameters.AllKeys)
                {
                    postdata += HttpUtility.UrlEncode(key) + "=" + HttpUtility.UrlEncode(parameters[key]) + "&";
                }

                var responses = HttpUtility.ParseQueryString(NetUtil.HttpWebPost(this.gatewayUrl, postdata, this.Timeout));

                // Built after the HTTP call, so a failed call leaves no partial response behind.
                RefundResponse response = new RefundResponse();
                if (responses["response"] == "1")
                {
                    response.ResponseCode = ResponseCodeType.Success;
                }
                else
                {
                    response.ResponseCode = ResponseCodeType.Failure;
                }

                // The reply's transaction id, if any, is returned for both Success and Failure.
                response.TransactionID = responses["transactionid"];
                response.Message = responses["responsetext"];

                XElement detailedResponse = new XElement
                (
                    "Refund",
                    new XElement("Response", responses["response"]),
                    new XElement("ResponseCode", responses["response_code"]),
                    new XElement("ResponseText", responses["responsetext"]),
                    new XElement("TransactionID", responses["transactionid"]),
                    new XElement("AuthorizationCode", responses["authcode"]),
                    new XElement("AvsResponseCode", responses["avsresponse"]),
                    new XElement("CvvResponseCode", responses["cvvresponse"]),
                    new XElement("OrderID", responses["orderid"]),
                    new XElement("Message", responses["responsetext"])
                );

                response.DetailedResponse = detailedResponse.ToString();

                return response;
            }
            catch (Exception ex)
            {
                return new RefundResponse()
                {
                    ResponseCode = ResponseCodeType.Error,
                    Message = ex.Message
                };
            }
        }

        /// <summary>
        /// Cancels an authorization by posting type void with the request's AuthorizationCode, with
        /// no amount.
        /// </summary>
        public override VoidResponse Void(VoidRequest request)
        {
            try
            {
                NameValueCollection parameters = new NameValueCollection();
                parameters["type"] = "void";
                // Sent under the same authorization_code name Capture uses.
                parameters["authorization_code"] = request.AuthorizationCode;
                parameters["username"] = this.username;
                parameters["password"] = this.password;

                string postdata = "";

                foreach (string key in parameters.AllKeys)
                {
                    postdata += HttpUtility.UrlEncode(key) + "=" + HttpUtility.UrlEncode(parameters[key]) + "&";
                }

                var responses = HttpUtility.ParseQueryString(NetUtil.HttpWebPost(this.gatewayUrl, postdata, this.Timeout));

                VoidResponse response = new VoidResponse();
                if (responses["response"] == "1")
                {
                    response.ResponseCode = ResponseCodeType.Success;
                }
                else
                {
                    response.ResponseCode = ResponseCodeType.Failure;
                }

                // The gateway's transactionid is returned as ReferenceID, not TransactionID, on
                // both Success and Failure.
                response.ReferenceID = responses["transactionid"];
                response.Message = responses["responsetext"];

                XElement detailedResponse = new XElement
                (
                    "Void",
                    new XElement("Response", responses["response"]),
                    new XElement("ResponseCode", responses["response_code"]),
                    new XElement("ResponseText", responses["responsetext"]),
                    new XElement("TransactionID", responses["transactionid"]),
                    new XElement("AuthorizationCode", responses["authcode"]),
                    new XElement("AvsResponseCode", responses["avsresponse"]),
                    new XElement("CvvResponseCode", responses["cvvresponse"]),
                    new XElement("OrderID", responses["orderid"]),
                    new XElement("Message", responses["responsetext"])
                );

                response.DetailedResponse = detailedResponse.ToString();

                return response;
            }
            catch (Exception ex)
            {
                // As in the other direct calls, any exception becomes an Error response carrying
                // only the exception message.
                return new VoidResponse()
                {
                    ResponseCode = ResponseCodeType.Error,
                    Message = ex.Message
                };
            }
        }

        #endregion
    }
}
