/*
 * Connects the payment framework to a hosted payment page. Invoice builds an HTML form of hidden
 * fields that posts the buyer to the gateway. Notification verifies and decodes the gateway's
 * server-to-server callback, and PostPurchase reads the status the buyer comes back with. The
 * notification URL built in Invoice carries session_id and ref_id in its query string, which
 * Notification reads back to tie the callback to the session and the payment. The PIN is the
 * shared value behind the callback checksum, and the account ID identifies the merchant in the
 * form.
 */
using System;
using System.Globalization;
using System.Web;
using System.Xml.Linq;
using Fenrotor.Gateway;
using Fenrotor.Globalization;
using Fenrotor.Security.Cryptography;

namespace Fenrotor.Gateway.Dotpay
{
    /// <summary>
    /// All fields are assigned only in the constructor and never changed afterwards, so calls on
    /// one instance do not affect each other through shared state.
    /// </summary>
    public class DotpayDirectProcessor : Processor
    {
        /// <summary>
        /// Used only to choose between the sandbox and live gateway addresses.
        /// </summary>
        private bool testMode;
        private string gatewayUrl;
        private string accountID;
        private string pin;

        /// <summary>
        /// Passes 30000 as the timeout to the full constructor.
        /// </summary>
        public DotpayDirectProcessor(bool testMode, string accountID, string pin) : this(testMode, accountID, pin, 30000)
        {
        }

        public DotpayDirectProcessor(bool testMode, string accountID, string pin, int timeout)
        {
            this.gatewayUrl = "";
            this.accountID = "";
            this.pin = "";
            this.testMode = testMode;
            // Declares the three operations that this class overrides below.
            base.SupportedMethods = (SupportedMethodFlag)(SupportedMethodFlag.Invoice | SupportedMethodFlag.Notification | SupportedMethodFlag.PostPurchase);
            if (this.testMode) this.gatewayUrl = "https://sandbox.payment-gateway.example/";
            else {
                this.gatewayUrl = "https://payment-gateway.example/";
            }
            this.accountID = accountID;
            this.pin = pin;
            base.Timeout = timeout;
            // Sets a process-wide setting, so after this runs, every outgoing connection in the
            // application, not just this gateway's, is limited to these TLS versions.
            System.Net.ServicePointManager.SecurityProtocol = (System.Net.SecurityProtocolType.Tls
                                                               | System.Net.SecurityProtocolType.Tls11
                                                               | System.Net.SecurityProtocolType.Tls12);
        }

        public override NotificationResponse Notification(NotificationRequest request)
        {
            NotificationResponse notificationResponse = new NotificationResponse();
            // Rebuilds the checksum from the PIN and ten posted fields, joined by semicolons in
            // exactly this order, and compares it with the posted md5 value using exact,
            // case-sensitive equality. A missing field becomes an empty segment, as in
            // pin;id;control;t_id;;email and so on. An empty PIN always fails, so a processor
            // built without a PIN never accepts a notification.
            if (string.IsNullOrEmpty(this.pin) || GenerateChecksum(this.pin + ";" + request.SourceHttpContext.Request.Form["id"] + ";" + request.SourceHttpContext.Request.Form["control"] + ";" + request.SourceHttpContext.Request.Form["t_id"] + ";" + request.SourceHttpContext.Request.Form["amount"] + ";" + request.SourceHttpContext.Request.Form["email"] + ";" + request.SourceHttpContext.Request.Form["service"] + ";" + request.SourceHttpContext.Request.Form["code"] + ";" + request.SourceHttpContext.Request.Form["username"] + ";" + request.SourceHttpContext.Request.Form["password"] + ";" + request.SourceHttpContext.Request.Form["t_status"]) != request.SourceHttpContext.Request.Form["md5"])
            {
                // Throws instead of returning a Failure response, so an unverified callback
                // reaches the caller as an exception.
                throw new System.InvalidOperationException("Received notification with invalid checksum.");
            }
            string value = request.SourceHttpContext.Request.Form["t_status"];
            // Only a t_status of "2" counts as approved; any other value, including a missing one,
            // gives Failure.
            if (value == "2")
            {
                notificationResponse.ResponseCode = ResponseCodeType.Approved;
            }
            else
            {
                notificationResponse.ResponseCode = ResponseCodeType.Failure;
            }
            // These two values come from the query string that Invoice appended to the
            // notification URL, not from the posted form.
            notificationResponse.SessionID = request.SourceHttpContext.Request.QueryString["session_id"];
            notificationResponse.ReferenceID = request.SourceHttpContext.Request.QueryString["ref_id"];
            notificationResponse.TransactionID = request.SourceHttpContext.Request.Form["t_id"];
            // Keeps the raw posted fields as XML in DetailedResponse, including fields outside the
            // checksum such as orginal_amount, t_date and p_info. The element names match the form
            // keys as spelled, and a missing field gives an empty element.
            XElement x = new XElement("Notification", new object[]
            {
                new XElement("control", request.SourceHttpContext.Request.Form["control"]),
                new XElement("t_id", request.SourceHttpContext.Request.Form["t_id"]),
                new XElement("amount", request.SourceHttpContext.Request.Form["amount"]),
                new XElement("orginal_amount", request.SourceHttpContext.Request.Form["orginal_amount"]),
                new XElement("email", request.SourceHttpContext.Request.Form["email"]),
                new XElement("service", request.SourceHttpContext.Request.Form["service"]),
                new XElement("code", request.SourceHttpContext.Request.Form["code"]),
                new XElement("username", request.SourceHttpContext.Request.Form["username"]),
                new XElement("password", request.SourceHttpContext.Request.Form["password"]), 
                new XElement("t_status", request.SourceHttpContext.Request.Form["t_status"]),
                new XElement("t_date", request.SourceHttpContext.Request.Form["t_date"]),
                new XElement("p_info", request.SourceHttpContext.Request.Form["p_info"]), 
                new XElement("md5", request.SourceHttpContext.Request.Form["md5"])
            });
            notificationResponse.DetailedResponse = x.ToString();
            // Reached only when the checksum matched.
            notificationResponse.EchoResponse = "OK";
            return notificationResponse;
        }

        public override InvoiceResponse Invoice(InvoiceRequest request)
        {
            // Uses the invariant culture, so the decimal separator is always a dot; for example,
            // 12.5 becomes "12.50".
            string amount = request.Amount.ToString("0.00", CultureInfo.InvariantCulture);
            // Takes the currency from the culture code's region; for example, "pl-PL" gives "PLN".
            // RegionInfo throws for a neutral or unknown culture name.
            string isoCurrencySymbol = new RegionInfo(request.CurrencyCultureCode).ISOCurrencySymbol;
            string notificationUrl = request.NotificationUrl;
            if (!string.IsNullOrEmpty(notificationUrl))
            {
                // Adds a "?" when the URL has none. For example, .../notify becomes
                // .../notify?session_id=abc&ref_id=<guid>.
                if (notificationUrl.IndexOf("?") < 0)
                {
                    notificationUrl += "?";
                }
                notificationUrl = notificationUrl + "session_id=" + System.Web.HttpUtility.UrlEncode(request.SourceHttpContext.Session.SessionID);
                notificationUrl = notificationUrl + "&ref_id=" + System.Web.HttpUtility.UrlEncode(request.PaymentGuID.ToString());
            }
            string formPost = "<form action=\"" + this.gatewayUrl + "\" method=\"post\">";
            formPost = formPost + "<input type=\"hidden\" name=\"id\" value=\"" + System.Web.HttpUtility.HtmlEncode(this.accountID) + "\"/>";
            formPost = formPost + "<input type=\"hidden\" name=\"amount\" value=\"" + amount + "\"/>";
            formPost = formPost + "<input type=\"hidden\" name=\"currency\" value=\"" + isoCurrencySymbol + "\"/>";
            // Sends only the language part before the first hyphen: "en-US" becomes "en", and "pl"
            // is sent unchanged.
            formPost = formPost + "<input type=\"hidden\" name=\"lang\" value=\"" + (request.UICultureCode.IndexOf("-") < 0 ? request.UICultureCode : request.UICultureCode.Substring(0, request.UICultureCode.IndexOf("-"))) + "\"/>";
            if (!string.IsNullOrEmpty(request.Description))
            {
                // Strips angle brackets before HTML-encoding the description.
                string s = request.Description.Replace("<", "").Replace(">", "");
                formPost = formPost + "<input type=\"hidden\" name=\"description\" value=\"" + System.Web.HttpUtility.HtmlEncode(s) + "\"/>";
            }
            formPost = formPost + "<input type=\"hidden\" name=\"URL\" value=\"" + System.Web.HttpUtility.HtmlEncode(request.SuccessReturnUrl) + "\"/>";
            formPost = formPost + "<input type=\"hidden\" name=\"URLC\" value=\"" + System.Web.HttpUtility.HtmlEncode(request.FailureReturnUrl) + "\"/>";
            formPost = formPost + "<input type=\"hidden\" name=\"URLC\" value=\"" + System.Web.HttpUtility.HtmlEncode(notificationUrl) + "\"/>";
            formPost += "<input type=\"hidden\" name=\"type\" value=\"0\"/>";
            // The order ID sent as control is posted back in the notification and is part of the
            // checksum there.
            formPost = formPost + "<input type=\"hidden\" name=\"control\" value=\"" + System.Web.HttpUtility.HtmlEncode(request.OrderID) + "\"/>";
            formPost = formPost + "<input type=\"hidden\" name=\"firstname\" value=\"" + System.Web.HttpUtility.HtmlEncode(request.BillingFirstName) + "\"/>";
            formPost = formPost + "<input type=\"hidden\" name=\"lastname\" value=\"" + System.Web.HttpUtility.HtmlEncode(request.BillingLastName) + "\"/>";
            formPost = formPost + "<input type=\"hidden\" name=\"email\" value=\"" + System.Web.HttpUtility.HtmlEncode(request.BillingEmail) + "\"/>";
            formPost = formPost + "<input type=\"hidden\" name=\"street\" value=\"" + System.Web.HttpUtility.HtmlEncode(request.BillingStreet) + "\"/>";
            formPost = formPost + "<input type=\"hidden\" name=\"city\" value=\"" + System.Web.HttpUtility.HtmlEncode(request.BillingCity) + "\"/>";
            // A US subdivision code is sent as it is. For other countries, the subdivision's name
            // is looked up, and the field is left out when no code is given.
            if (request.BillingCountryCode == "US")
            {
                formPost = formPost + "<input type=\"hidden\" name=\"state\" value=\"" + System.Web.HttpUtility.HtmlEncode(request.BillingSubdivisionCode) + "\"/>";
            }
            else if (!string.IsNullOrEmpty(request.BillingSubdivisionCode))
            {
                formPost = formPost + "<input type=\"hidden\" name=\"state\" value=\"" + System.Web.HttpUtility.HtmlEncode(Subdivision.GetSubdivisionByIsoCode(request.BillingSubdivisionCode).Name) + "\"/>";
            }
            // Converts the alpha-2 country code to alpha-3; for example, "PL" becomes "POL".
            formPost = formPost + "<input type=\"hidden\" name=\"country\" value=\"" + System.Web.HttpUtility.HtmlEncode(Country.GetCountryByIsoAlpha2Code(request.BillingCountryCode).IsoAlpha3Code) + "\"/>";
            formPost = formPost + "<input type=\"hidden\" name=\"postcode\" value=\"" + System.Web.HttpUtility.HtmlEncode(request.BillingPostalCode) + "\"/>";
            formPost += "</form>";
            // Always reports Approved, because this step only prepares the form and does not
            // contact the gateway.
            return new InvoiceResponse
            {
                ResponseCode = ResponseCodeType.Approved,
                PaymentFormPost = formPost
            };
        }

        public override PurchaseResponse PostPurchase(PurchaseRequest request)
        {
            PurchaseResponse purchaseResponse = new PurchaseResponse();
            // Params searches the query string, form, cookies and server variables together. Only
            // an exact "OK" approves.
            if (request.SourceHttpContext.Request.Params["status"] == "OK")
            {
                purchaseResponse.ResponseCode = ResponseCodeType.Approved;
            }
            else
            {
                purchaseResponse.ResponseCode = ResponseCodeType.Failure;
            }
            return purchaseResponse;
        }

        /// <summary>
        /// Delegates hashing to MD5Sum. Notification compares this output with the posted md5
        /// field, so any change to the output format changes which callbacks are accepted.
        /// </summary>
        public string GenerateChecksum(string rawCheckSum)
        {
            MD5Sum mD5Sum = new MD5Sum();
            return mD5Sum.ComputeSum(rawCheckSum);
        }
    }
}
