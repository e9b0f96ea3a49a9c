/*
 * Connects a hosted-payment-page gateway to the shared Processor model. Invoice sends the merchant
 * credentials, customer and order details to the gateway by GET or POST, then parses a URL-encoded
 * reply to get the page the customer is redirected to. The gateway later posts the outcome to the
 * notification URL, and Notification checks the shared passphrase and maps the gateway's result
 * onto a ResponseCodeType. Notification expects a merchantReferenceNumber in the form payment
 * id|session id, the same shape Invoice builds for bank_purchase_number. The credentials,
 * passphrase and request method are fixed at construction and read by every call.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Collections.Specialized;
using System.Data;
using System.Web;
using System.Xml;
using System.Xml.Linq;
using Fenrotor.Net;

namespace Fenrotor.Gateway.CustomHosted
{
    public class CustomHostedProcessor : Processor
    {
        private string gatewayUrl = "";
        private string username = "";
        private string password = "";
        private string passphrase = "";
        /// <summary>
        /// Only the exact value "GET" sends the invoice as a query string; any other value,
        /// including an empty one, posts it as the request body.
        /// </summary>
        private string requestMethod = "";

        /// <summary>
        /// Passes a timeout of 30000 to the full constructor, which stores it in base.Timeout for
        /// the HTTP calls in Invoice.
        /// </summary>
        public CustomHostedProcessor(string gatewayUrl, string username, string password, string passphrase, string requestMethod)
            : this(gatewayUrl, username, password, passphrase, requestMethod, 30000)
        {
        }

        public CustomHostedProcessor(string gatewayUrl, string username, string password, string passphrase, string requestMethod, int timeout)
        {
            base.SupportedMethods = SupportedMethodFlag.Notification | SupportedMethodFlag.Invoice | SupportedMethodFlag.Purchase;
            this.gatewayUrl = gatewayUrl;
            this.username = username;
            this.password = password;
            this.passphrase = passphrase;
            this.requestMethod = requestMethod;
            base.Timeout = timeout;

            // ServicePointManager.SecurityProtocol is a static, process-wide setting, so each
            // construction overwrites it for every outgoing connection in the process.
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
        }

        public override NotificationResponse Notification(NotificationRequest request)
        {
            NotificationResponse response = new NotificationResponse();

            try
            {
                // Request.Params merges the query string, form, cookies and server variables. A
                // mismatch ends with GatewayError and leaves Message and DetailedResponse unset.
                if (request.SourceHttpContext.Request.Params["passphrase"] == passphrase)
                {
                    XElement responseVariables;

                    // The result comparisons are exact and case-sensitive. Only "Declined" maps to
                    // Declined; "Error", "Referred" and any other value map to GatewayError.
                    if (request.SourceHttpContext.Request.Params["result"] == "Approved")
                    {
                        // OK
                        
                        string[] vals = request.SourceHttpContext.Request.Params["merchantReferenceNumber"].Split('|');

                        // The reference must split into exactly two parts. For example, "abc|xyz"
                        // gives ReferenceID "abc" and SessionID "xyz", while "abc" or "a|b|c"
                        // gives GatewayError. If the parameter is absent, Split throws and the
                        // catch below reports GatewayError.
                        if (vals.Length == 2)
                        {
                            response.ReferenceID = vals[0];
                            response.SessionID = vals[1];
                            response.TransactionID = request.SourceHttpContext.Request.Params["authorisationReference"];
                            response.ResponseCode = ResponseCodeType.Approved;
                        }
                        else
                        {
                            // missing reference
                            response.ResponseCode = ResponseCodeType.GatewayError;
                        }
                    }
                    else if (request.SourceHttpContext.Request.Params["result"] == "Declined")
                    {
                        // user error, expired card etc.
                        response.ResponseCode = ResponseCodeType.Declined;
                    }
                    else if (request.SourceHttpContext.Request.Params["result"] == "Error")
                    {
                        // gateway error
                        response.ResponseCode = ResponseCodeType.GatewayError;
                    }
                    else if (request.SourceHttpContext.Request.Params["result"] == "Referred")
                    {
                        // transaction referred, some issue requiring review
                        response.ResponseCode = ResponseCodeType.GatewayError;
                    }
                    else
                    {
                        // unknown
                        response.ResponseCode = ResponseCodeType.GatewayError;
                    }

                    // The message is copied whatever the result, so approved responses carry the
                    // gateway's text too.
                    response.Message = request.SourceHttpContext.Request.Params["responseMessage"];

                    // A parameter that is absent gives null content, so its element is written
                    // empty, e.g. <cardScheme />.
                    responseVariables = new System.Xml.Linq.XElement("webpay_asyc_return",
                        new System.Xml.Linq.XElement("authorisationReference", request.SourceHttpContext.Request.Params["authorisationReference"]),
                        new System.Xml.Linq.XElement("receiptReference", request.SourceHttpContext.Request.Params["receiptReference"]),
                        new System.Xml.Linq.XElement("responseCode", request.SourceHttpContext.Request.Params["responseCode"]),
                        new System.Xml.Linq.XElement("responseMessage", request.SourceHttpContext.Request.Params["responseMessage"]),
                        new System.Xml.Linq.XElement("cardScheme", request.SourceHttpContext.Request.Params["cardScheme"])
                        );

                    response.DetailedResponse = responseVariables.ToString();
                }
                else
                {
                    response.ResponseCode = ResponseCodeType.GatewayError;
                }
            }
            catch (Exception ex)
            {
                // Any exception in the handler, including a null dereference on a missing
                // parameter or context, becomes GatewayError with the exception's message.
                response.ResponseCode = ResponseCodeType.GatewayError;
                response.Message = ex.Message;
            }
            return response;
        }

        public override InvoiceResponse Invoice(InvoiceRequest request)
        {
            InvoiceResponse response = new InvoiceResponse();

            try
            {
                // Keys go into the query in the order they are added here.
                NameValueCollection nvc = new System.Collections.Specialized.NameValueCollection();
                nvc["payport_username"] = username;
                nvc["payport_password"] = password;
                nvc["customer_ip"] = request.CustomerIPAddress;
                nvc["customer_reference"] = request.CustomerID;

                nvc["response_url_success"] = request.SuccessReturnUrl;
                nvc["response_url_fail"] = request.FailureReturnUrl;
                nvc["asynchronous_url_success"] = request.NotificationUrl;

                // RegionInfo turns a specific culture name into its ISO currency, e.g. "en-AU"
                // gives "AUD". A neutral or unknown name throws, and the catch below reports it as
                // GatewayError.
                nvc["currency"] = new RegionInfo(request.CurrencyCultureCode).ISOCurrencySymbol;
                nvc["payment_language"] = request.UICultureCode;

                nvc["customer_email"] = request.BillingEmail;
                nvc["customer_phone"] = request.BillingPhone;
                nvc["customer_first_name"] = request.BillingFirstName;
                nvc["customer_last_name"] = request.BillingLastName;
                nvc["customer_shipping_address"] = request.BillingStreet;
                nvc["customer_shipping_suburb"] = request.BillingUnit;
                nvc["customer_shipping_city"] = request.BillingCity;
                nvc["customer_shipping_state"] = request.BillingSubdivisionCode;
                nvc["customer_shipping_country"] = request.BillingCountryCode;
                nvc["customer_shipping_postcode"] = request.BillingPostalCode;

                // The invariant culture keeps '.' as the decimal separator, so 12.5 is sent as
                // "12.5" and never as "12,5".
                nvc["payment_amount"] = request.Amount.ToString(CultureInfo.InvariantCulture);
                nvc["payment_reference"] = request.OrderID;
                // Notification splits this value on '|' and needs exactly two parts back, so
                // neither the payment GUID string nor the session ID may contain '|'. The call
                // also needs a live session on the source context.
                nvc["bank_purchase_number"] = request.PaymentGuID.ToString() + "|" + request.SourceHttpContext.Session.SessionID;

                // Values are URL-encoded but keys are not; a null value encodes to nothing, giving
                // just "key=".
                string query = string.Join("&", nvc.AllKeys.Select(a => a + "=" + HttpUtility.UrlEncode(nvc[a])));
                string result = null;
                if (requestMethod == "GET")
                {
                    string getUrl = gatewayUrl;
                    // If the configured URL already has a query string, the fields are appended
                    // with '&' instead of a second '?'.
                    if (getUrl.Contains("?"))
                    {
                        getUrl = getUrl + "&" + query;
                    }
                    else
                    {
                        getUrl = getUrl + "?" + query;
                    }
                    result = NetUtil.HttpWebGet(getUrl, Timeout);
                }
                else
                {
                    result = NetUtil.HttpWebPost(gatewayUrl, query, Timeout);
                }

                // An empty or null reply is reported as Declined, not GatewayError, and leaves
                // Message and DetailedResponse unset.
                if (string.IsNullOrEmpty(result))
                {
                    response.ResponseCode = ResponseCodeType.Declined;
                }
                else
                {
                    // The reply is read as URL-encoded pairs, e.g.
                    // "status=Success&redirect_url=...&reason=..." yields the three values used
                    // below.
                    var values = HttpUtility.ParseQueryString(result);

                    // Only "Success" gives Approved and sets PaymentRedirectUrl.
                    // "Cancelled_By_User" gives Declined, and every other status gives
                    // GatewayError.
                    if (values["status"] == "Success")
                    {
                        response.ResponseCode = ResponseCodeType.Approved;
                        response.PaymentRedirectUrl = values["redirect_url"];
                    }
                    else if (values["status"] == "Cancelled_By_User")
                    {
                        response.ResponseCode = ResponseCodeType.Declined;
                    }
                    else if (values["status"] == "Gateway_Configuration_Error")
                    {
                        response.ResponseCode = ResponseCodeType.GatewayError;
                    }
                    else if (values["status"] == "Transaction_Request_Error")
                    {
                        response.ResponseCode = ResponseCodeType.GatewayError;
                    }
                    else
                    {
                        response.ResponseCode = ResponseCodeType.GatewayError;
                    }
                    // The reason is copied for every status; it is null when the reply has no
                    // reason pair.
                    response.Message = values["reason"];
                    System.Xml.Linq.XElement responseVariables = new System.Xml.Linq.XElement("webpay_invoke_response",
                        new System.Xml.Linq.XElement("received_status", values["status"]),
                        new System.Xml.Linq.XElement("received_redirect_url", values["redirect_url"]),
                        new System.Xml.Linq.XElement("received_reason", values["reason"])
                        );
                    response.DetailedResponse = responseVariables.ToString();
                }
            }
            catch (Exception ex)
            {
                response.ResponseCode = ResponseCodeType.GatewayError;
                response.Message = ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Always reports Approved and copies authorisationReference from the returning request as
        /// the transaction ID, which is null if the parameter is absent. The gateway's verdict is
        /// read only in Notification.
        /// </summary>
        public override PurchaseResponse PostPurchase(PurchaseRequest request)
        {
            PurchaseResponse response = new PurchaseResponse();

            response.ResponseCode = ResponseCodeType.Approved;
            response.TransactionID = request.SourceHttpContext.Request.Params["authorisationReference"];

            return response;
        }
    }
}
