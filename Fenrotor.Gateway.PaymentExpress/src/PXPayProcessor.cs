/*
 * Sends XML requests to the PX Pay gateway and turns its XML replies into the shared Processor
 * response types. Invoice posts a GenerateRequest and hands back the gateway's redirect URI. After
 * the payer returns, PostPurchase and Notification send the "result" query value back in a
 * ProcessResponse request to learn the outcome. Purchase instead hands the work to
 * PXPostProcessor, using the PX Post credentials. All three XML calls use the gateway URL chosen
 * once in the constructor and report failures during the post or parse as GatewayError instead of
 * throwing.
 */
using System;
using System.Linq;
using System.Web;

using System.Xml.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Fenrotor.Net;

namespace Fenrotor.Gateway.PaymentExpress
{
    /// <summary>
    /// Holds two credential pairs: the PX Pay pair goes into every XML request, and the PX Post
    /// pair is only passed on for direct purchases.
    /// </summary>
    public class PXPayProcessor : Processor
    {

        private bool testMode = false;
        private string gatewayUrl = "";
        private string pxPayUserID = "";
        private string pxPayKey = "";
        private string pxPostUsername = "";
        private string pxPostPassword = "";

        /// <summary>
        /// Uses 30000 as the timeout, which is passed to every HttpWebPost call and to the
        /// delegated PXPostProcessor.
        /// </summary>
        public PXPayProcessor(bool testMode, string pxPayUserID, string pxPayKey, string pxPostUsername, string pxPostPassword)
            : this(testMode, pxPayUserID, pxPayKey, pxPostUsername, pxPostPassword, 30000)
        {
        }

        public PXPayProcessor(bool testMode, string pxPayUserID, string pxPayKey, string pxPostUsername, string pxPostPassword, int timeout)
        {
            // Lists the operations this processor overrides: Purchase, Invoice, PostPurchase and
            // Notification.
            this.SupportedMethods = SupportedMethodFlag.Purchase | SupportedMethodFlag.Invoice | SupportedMethodFlag.PostPurchase | SupportedMethodFlag.Notification;

            this.testMode = testMode;

            // The test flag picks the gateway host here and is also passed on to PXPostProcessor
            // in Purchase.
            if (this.testMode)
            {
                this.gatewayUrl = "https://sec.paymentexpress.com/pxaccess/pxpay.aspx";
            }
            else
            {
                this.gatewayUrl = "https://www.paymentexpress.com/pxaccess/pxpay.aspx";
            }

            this.pxPayUserID = pxPayUserID;
            this.pxPayKey = pxPayKey;

            this.pxPostUsername = pxPostUsername;
            this.pxPostPassword = pxPostPassword;

            this.Timeout = timeout;

            // ServicePointManager is process-wide, so this forces TLS 1.2 for every later outgoing
            // connection in the application, not just this gateway.
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
        }

        public override PurchaseResponse Purchase(PurchaseRequest request)
        {
            // A new PXPostProcessor is built on each call, so no state is kept between purchases.
            return (new PXPostProcessor(this.testMode, this.pxPostUsername, this.pxPostPassword, this.Timeout)).Purchase(request);
        }

        public override InvoiceResponse Invoice(InvoiceRequest request)
        {
            // The ISO code comes from the region of the culture, for example "en-NZ" gives "NZD";
            // an unknown culture code throws here, outside the try block, so the caller gets the
            // exception.
            string curreny = (new System.Globalization.RegionInfo(request.CurrencyCultureCode)).ISOCurrencySymbol;

            string amount = "";
            // These currencies are sent without decimals, so 1234.6 becomes "1235"; all others
            // keep two places, so 12.5 becomes "12.50", in invariant culture.
            if (curreny == "JPY" || curreny == "KRW" || curreny == "VND")
            {
                amount = Math.Round(request.Amount).ToString("0", System.Globalization.CultureInfo.InvariantCulture);
            }
            else
            {
                amount = request.Amount.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
            }

            // Adds the PayProcessor marker as a query parameter: "/done" becomes
            // "/done?PayProcessor=PXPay", "/done?a=1" becomes "/done?a=1&PayProcessor=PXPay", and
            // a URL ending in "?" or "&" is appended to directly; a null or empty URL is sent
            // unchanged.
            string successReturnUrl = request.SuccessReturnUrl;
            if (!String.IsNullOrEmpty(successReturnUrl))
            {
                if (!successReturnUrl.Contains("?"))
                {
                    successReturnUrl += "?";
                }
                else if (!successReturnUrl.EndsWith("?") && !successReturnUrl.EndsWith("&"))
                {
                    successReturnUrl += "&";
                }
                successReturnUrl += "PayProcessor=PXPay";
            }

            // Uses the same joining rules as the success URL.
            string failureReturnUrl = request.FailureReturnUrl;
            if (!String.IsNullOrEmpty(failureReturnUrl))
            {
                if (!failureReturnUrl.Contains("?"))
                {
                    failureReturnUrl += "?";
                }
                else if (!failureReturnUrl.EndsWith("?") && !failureReturnUrl.EndsWith("&"))
                {
                    failureReturnUrl += "&";
                }
                failureReturnUrl += "PayProcessor=PXPay";
            }


            // TxnData1 carries the ASP.NET session ID and TxnId the payment GUID; Notification
            // reads both back from the gateway's reply to match the callback to the session and
            // payment. Session is read before the try block, so a missing session throws to the
            // caller.
            XElement xml = new XElement("GenerateRequest",
                new XElement("PxPayUserId", this.pxPayUserID),
                new XElement("PxPayKey", this.pxPayKey),
                new XElement("TxnType", "Purchase"),
                new XElement("AmountInput", amount),
                new XElement("CurrencyInput", curreny),
                new XElement("EmailAddress", request.BillingEmail),
                new XElement("EnableAddBillCard", "1"),
                new XElement("MerchantReference", request.OrderID),
                new XElement("TxnData1", request.SourceHttpContext.Session.SessionID),
                new XElement("TxnId", request.PaymentGuID.ToString()),
                new XElement("UrlCallback", request.NotificationUrl),
                new XElement("UrlFail", failureReturnUrl),
                new XElement("UrlSuccess", successReturnUrl)
                );

            InvoiceResponse response = new InvoiceResponse();

            try
            {
                string responseString = NetUtil.HttpWebPost(this.gatewayUrl, xml.ToString(),this.Timeout);

                XElement reply = XElement.Parse(responseString);

                // A missing "valid" attribute throws inside the try block and ends as
                // GatewayError.
                if (reply.Attribute("valid").Value == "1")
                {
                    // A reply that has both Reco and ResponseText is treated as a rejection, with
                    // the gateway text kept as the message.
                    if (reply.Element("Reco") != null && reply.Element("ResponseText") != null)
                    {
                        response.ResponseCode = ResponseCodeType.Failed;
                        response.Message = reply.Element("ResponseText").Value;
                    }
                    else
                    {
                        response.ResponseCode = ResponseCodeType.Approved;
                    }

                    if (response.Approved)
                    {
                        // The URI element is the hosted payment page the caller must redirect the
                        // payer to; it is read only when the request was approved.
                        response.PaymentRedirectUrl = reply.Element("URI").Value;
                    }

                }
                else
                {
                    response.ResponseCode = ResponseCodeType.Failed;
                }
                // The raw reply is wrapped in a PXPayResponse element so DetailedResponse holds
                // the full gateway XML.
                XElement responseX = new XElement("PXPayResponse", reply);
                response.DetailedResponse = responseX.ToString();
            }
            catch (Exception ex)
            {
                response.ResponseCode = ResponseCodeType.GatewayError;
                response.Message = ex.Message;
            }

            return response;
        }

        public override PurchaseResponse PostPurchase(PurchaseRequest request)
        {
            PurchaseResponse response = new PurchaseResponse();

            try
            {

                // The "result" value is taken from the query string of the current request, the
                // one the payer lands on back from the gateway, and is sent back unchanged for
                // decoding.
                XElement xml = new XElement("ProcessResponse",
                    new XElement("PxPayUserId", this.pxPayUserID),
                    new XElement("PxPayKey", this.pxPayKey),
                    new XElement("Response", request.SourceHttpContext.Request.QueryString["result"])
                    );

                string responseString = NetUtil.HttpWebPost(this.gatewayUrl, xml.ToString(),this.Timeout);

                XElement reply = XElement.Parse(responseString);

                if (reply.Attribute("valid").Value == "1")
                {
                    if (reply.Element("Reco") != null && reply.Element("ResponseText") != null)
                    {
                        response.ResponseCode = ResponseCodeType.Failed;
                        response.Message = reply.Element("ResponseText").Value;
                    }
                    else if (reply.Element("Success") != null && reply.Element("Success").Value == "1")
                    {
                        response.ResponseCode = ResponseCodeType.Approved;
                        response.PaymentNumber = reply.Element("DpsTxnRef").Value;
                    }
                    else
                    {
                        response.ResponseCode = ResponseCodeType.Failed;
                        response.Message = reply.Element("ResponseText").Value;
                    }
                }
                else
                {
                    // An invalid reply leaves Message empty; only DetailedResponse shows the
                    // cause.
                    response.ResponseCode = ResponseCodeType.Failed;
                }

                XElement responseX = new XElement("PXPayResponse", reply);
                response.DetailedResponse = responseX.ToString();

                return response;
            }
            catch (Exception ex)
            {
                response.ResponseCode = ResponseCodeType.GatewayError;
                response.Message = ex.Message;

                return response;
            }
        }

        public override NotificationResponse Notification(NotificationRequest request)
        {
            NotificationResponse response = new NotificationResponse();

            try
            {

                // Builds the same decode request as PostPurchase, so a callback and a return for
                // one payment both query the gateway for that payment's result.
                XElement xml = new XElement("ProcessResponse",
                    new XElement("PxPayUserId", this.pxPayUserID),
                    new XElement("PxPayKey", this.pxPayKey),
                    new XElement("Response", request.SourceHttpContext.Request.QueryString["result"])
                    );

                string responseString = NetUtil.HttpWebPost(this.gatewayUrl, xml.ToString(),this.Timeout);

                XElement reply = XElement.Parse(responseString);

                if (reply.Attribute("valid").Value == "1")
                {
                    if (reply.Element("Reco") != null && reply.Element("ResponseText") != null)
                    {
                        response.ResponseCode = ResponseCodeType.Failed;
                        response.Message = reply.Element("ResponseText").Value;
                    }
                    else if (reply.Element("Success") != null && reply.Element("Success").Value == "1")
                    {
                        response.ResponseCode = ResponseCodeType.Approved;
                        response.PaymentNumber = reply.Element("DpsTxnRef").Value;
                    }
                    else
                    {
                        response.ResponseCode = ResponseCodeType.Failed;
                        response.Message = reply.Element("ResponseText").Value;
                    }

                    // These values echo the TxnData1 and TxnId sent by Invoice and are set only
                    // when the reply is valid, whatever the approval outcome.
                    response.SessionID = reply.Element("TxnData1").Value;
                    response.ReferenceID = reply.Element("TxnId").Value;
                }
                else
                {
                    response.ResponseCode = ResponseCodeType.Failed;
                }

                XElement responseX = new XElement("PXPayResponse", reply);
                response.DetailedResponse = responseX.ToString();

                return response;
            }
            catch (Exception ex)
            {
                response.ResponseCode = ResponseCodeType.GatewayError;
                response.Message = ex.Message;

                return response;
            }
        }
    }
}
