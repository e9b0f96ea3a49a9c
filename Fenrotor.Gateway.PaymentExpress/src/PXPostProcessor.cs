/*
 * Sends card payments to a remote gateway as XML posts and turns each reply into the framework's
 * response objects. The constructor picks the endpoint from the test flag and stores the
 * credentials and timeout. Each operation method works on its own: it converts the request's
 * culture code to an ISO currency, formats the amount, builds a Txn element, posts it through
 * NetUtil.HttpWebPost and parses the reply. A reply counts as Success only when the Transaction
 * element's success attribute is exactly "1"; any other value gives Failed. Any exception inside
 * an operation gives Error instead. Authorize and Purchase send card details or a billing id,
 * while Capture and Refund point at an earlier transaction through DpsTxnRef.
 */
using System;
using System.Net;
using Fenrotor.Gateway;
using System.Xml.Linq;
using Fenrotor.Net;
using System.Globalization;

namespace Fenrotor.Gateway.PaymentExpress
{
    public class PXPostProcessor : Fenrotor.Gateway.Processor
    {
        /// <summary>
        /// Besides choosing the endpoint, this flag makes every operation send the validate
        /// transaction type instead of its real one.
        /// </summary>
        private bool testMode;
        private string gatewayUrl = "";
        private string pxPostUsername = "";
        private string pxPostPassword = "";

        /// <summary>
        /// Falls back to a timeout value of 30000, which is handed unchanged to NetUtil.HttpWebPost
        /// on every post.
        /// </summary>
        public PXPostProcessor(bool testMode, string pxPostUsername, string pxPostPassword)
            : this(testMode, pxPostUsername, pxPostPassword, 30000)
        {
        }

        public PXPostProcessor(bool testMode, string pxPostUsername, string pxPostPassword, int timeout)
        {
            // Declares the four operations this processor implements. Each has an override below.
            SupportedMethods = SupportedMethodFlag.Authorize | SupportedMethodFlag.Purchase | SupportedMethodFlag.Capture | SupportedMethodFlag.Refund;

            this.testMode = testMode;
            // The two endpoints differ only in host, so the same XML is valid against either.
            if (this.testMode)
            {
                gatewayUrl = "https://uat.paymentexpress.com/pxpost.aspx";
            }
            else
            {
                gatewayUrl = "https://sec.paymentexpress.com/pxpost.aspx";
            }
            this.pxPostUsername = pxPostUsername;
            this.pxPostPassword = pxPostPassword;
            this.Timeout = timeout;
            // ServicePointManager.SecurityProtocol is a static, process-wide setting, so building
            // any instance limits all later ServicePointManager-based connections in the process
            // to TLS 1.1 and 1.2. Each new instance sets it again.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
        }

        public override AuthorizationResponse Authorize(AuthorizationRequest request)
        {
            AuthorizationResponse response = new AuthorizationResponse();
            try
            {
                // RegionInfo accepts a specific culture or region name, for example "en-NZ" gives
                // "NZD". A neutral name such as "en", or an unknown name, throws
                // ArgumentException, which the catch below reports as Error.
                string currencyCode = new RegionInfo(request.CurrencyCultureCode).ISOCurrencySymbol;
                string amount = "";

                // These three currencies are sent with no decimal places. Math.Round without a
                // mode rounds halves to even, so 1234.5 becomes 1234 and 1235.5 becomes 1236.
                if (currencyCode == "JPY" || currencyCode == "VND" || currencyCode == "KRW")
                {
                    amount = Math.Round(request.Amount).ToString("R", CultureInfo.InvariantCulture);
                }
                else
                {
                    // Other currencies get exactly two decimals: 12.5 becomes "12.50". The
                    // invariant culture keeps the separator a dot whatever the server culture is.
                    amount = request.Amount.ToString("F2", CultureInfo.InvariantCulture);
                }

                // The username and password go inside the XML body of every request rather than in
                // HTTP headers. In test mode, TxnType is "TxnType_Validate" instead of "Auth".
                XElement postXml = new XElement("Txn",
                    new XElement("PostUsername", pxPostUsername),
                    new XElement("PostPassword", pxPostPassword),
                    new XElement("InputCurrency", "XXX"),
                    new XElement("Amount", amount),
                    new XElement("CurrencySettlement", currencyCode),
                    new XElement("EmailAddress", request.BillingEmail),
                    new XElement("TxnId", request.OrderID),
                    new XElement("DpsBillingId", request.PaymentNumber),
                    new XElement("EnableAvsData", "0"),
                    new XElement("TxnType", testMode ? "TxnType_Validate" : "Auth"));

                // Card details are added only when no billing id was supplied. Spaces are stripped
                // from the card number. DateExpiry is MMYY: month 3 and year 2027 give "03" + "27"
                // = "0327". A null ExpiryMonth or ExpiryYear throws and ends as Error.
                // Cvc2Presence is "1" only when a CVV string is present.
                if (string.IsNullOrEmpty(request.PaymentNumber))
                {
                    postXml.Add(
                        new XElement("CardNumber", request.CreditCardNumber.Replace(" ", "")),
                        new XElement("DateExpiry", request.ExpiryMonth.Value.ToString("00") + request.ExpiryYear.Value.ToString().Substring(2)),
                        new XElement("Cvc2", request.Cvv),
                        new XElement("Cvc2Presence", string.IsNullOrEmpty(request.Cvv) ? "0" : "1"));
                }
                else
                {
                    postXml.Add(new XElement("DpsBillingId", request.PaymentNumber));
                }

                // The post is synchronous and the reply must parse as XML. If the reply has no
                // Transaction child, the element lookups below throw NullReferenceException, which
                // is caught as Error.
                XElement pxResponseXml = XElement.Parse(NetUtil.HttpWebPost(gatewayUrl, postXml.ToString(), this.Timeout));

                if (pxResponseXml.Element("Transaction").Attribute("success").Value == "1")
                {
                    response.ResponseCode = ResponseCodeType.Success;
                    // DpsTxnRef is the gateway's reference for this transaction. Capture and
                    // Refund send a reference back in the same element name.
                    response.TransactionID = pxResponseXml.Element("Transaction").Element("DpsTxnRef").Value;
                    response.AuthorizationCode = pxResponseXml.Element("Transaction").Element("AuthCode").Value;
                }
                else
                {
                    response.ResponseCode = ResponseCodeType.Failed;
                    // On a decline, the gateway's responseText becomes the message, and
                    // TransactionID and AuthorizationCode stay unset.
                    response.Message = pxResponseXml.Element("Transaction").Attribute("responseText").Value;
                }

                // The raw reply is wrapped in a Gateway root and kept for both success and
                // decline. After an exception, DetailedResponse is never set.
                XElement detailedResponseXml = new XElement("Gateway", pxResponseXml);
                response.DetailedResponse = detailedResponseXml.ToString();
            }
            catch (Exception e)
            {
                // Every failure inside the try block ends here: a bad culture code, missing
                // expiry, network error, unparsable reply or missing reply element. Only the
                // exception message survives.
                response.ResponseCode = ResponseCodeType.Error;
                response.Message = e.Message;
            }

            return response;
        }

        /// <summary>
        /// Follows the same steps as Authorize but sends TxnType "Purchase". On success it returns
        /// only the gateway reference and no authorization code.
        /// </summary>
        public override PurchaseResponse Purchase(PurchaseRequest request)
        {
            PurchaseResponse response = new PurchaseResponse();
            try
            {
                string currencyCode = new RegionInfo(request.CurrencyCultureCode).ISOCurrencySymbol;
                string amount = "";

                // Same zero-decimal rule as in Authorize. The currency list is repeated in every
                // operation, so a change must be made in all four places.
                if (currencyCode == "JPY" || currencyCode == "VND" || currencyCode == "KRW")
                {
                    amount = Math.Round(request.Amount).ToString("R", CultureInfo.InvariantCulture);
                }
                else
                {
                    amount = request.Amount.ToString("F2", CultureInfo.InvariantCulture);
                }

                XElement postXml = new XElement("Txn",
                    new XElement("PostUsername", pxPostUsername),
                    new XElement("PostPassword", pxPostPassword),
                    new XElement("InputCurrency", "XXX"),
                    new XElement("Amount", amount),
                    new XElement("CurrencySettlement", currencyCode),
                    new XElement("EmailAddress", request.BillingEmail),
                    new XElement("TxnId", request.OrderID),
                    new XElement("DpsBillingId", request.PaymentNumber),
                    new XElement("EnableAvsData", "0"),
                    new XElement("TxnType", testMode ? "TxnType_Validate" : "Purchase"));

                // Either card details or the billing id are appended, as in Authorize.
                if (string.IsNullOrEmpty(request.PaymentNumber))
                {
                    postXml.Add(
                        new XElement("CardNumber", request.CreditCardNumber.Replace(" ", "")),
                        new XElement("DateExpiry", request.ExpiryMonth.Value.ToString("00") + request.ExpiryYear.Value.ToString().Substring(2)),
                        new XElement("Cvc2", request.Cvv),
                        new XElement("Cvc2Presence", string.IsNullOrEmpty(request.Cvv) ? "0" : "1"));
                }
                else
                {
                    postXml.Add(new XElement("DpsBillingId", request.PaymentNumber));
                }

                XElement pxResponseXml = XElement.Parse(NetUtil.HttpWebPost(gatewayUrl, postXml.ToString(), this.Timeout));

                if (pxResponseXml.Element("Transaction").Attribute("success").Value == "1")
                {
                    response.ResponseCode = ResponseCodeType.Success;
                    // This DpsTxnRef can later be passed to Refund as the request's TransactionID.
                    response.TransactionID = pxResponseXml.Element("Transaction").Element("DpsTxnRef").Value;
                }
                else
                {
                    response.ResponseCode = ResponseCodeType.Failed;
                    response.Message = pxResponseXml.Element("Transaction").Attribute("responseText").Value;
                }

                XElement detailedResponseXml = new XElement("Gateway", pxResponseXml);
                response.DetailedResponse = detailedResponseXml.ToString();
            }
            catch (Exception e)
            {
                response.ResponseCode = ResponseCodeType.Error;
                response.Message = e.Message;
            }

            return response;
        }

        /// <summary>
        /// Completes an earlier authorization. It sends no card data and no email, only the amount,
        /// order id and a reference to the earlier transaction.
        /// </summary>
        public override CaptureResponse Capture(CaptureRequest request)
        {
            CaptureResponse response = new CaptureResponse();
            try
            {
                string currencyCode = new RegionInfo(request.CurrencyCultureCode).ISOCurrencySymbol;
                string amount = "";

                if (currencyCode == "JPY" || currencyCode == "VND" || currencyCode == "KRW")
                {
                    amount = Math.Round(request.Amount).ToString("R", CultureInfo.InvariantCulture);
                }
                else
                {
                    amount = request.Amount.ToString("F2", CultureInfo.InvariantCulture);
                }

                // Whatever request.AuthorizationCode holds is sent as DpsTxnRef, so the caller
                // must fill it with the reference the gateway expects for the earlier transaction.
                XElement postXml = new XElement("Txn",
                    new XElement("PostUsername", pxPostUsername),
                    new XElement("PostPassword", pxPostPassword),
                    new XElement("InputCurrency", "XXX"),
                    new XElement("Amount", amount),
                    new XElement("CurrencySettlement", currencyCode),
                    new XElement("TxnId", request.OrderID),
                    new XElement("DpsTxnRef", request.AuthorizationCode),
                    new XElement("TxnType", testMode ? "TxnType_Validate" : "Complete"));

                XElement pxResponseXml = XElement.Parse(NetUtil.HttpWebPost(gatewayUrl, postXml.ToString(), this.Timeout));

                if (pxResponseXml.Element("Transaction").Attribute("success").Value == "1")
                {
                    response.ResponseCode = ResponseCodeType.Success;
                    // The gateway reference from the completion reply replaces the earlier one as
                    // this response's TransactionID.
                    response.TransactionID = pxResponseXml.Element("Transaction").Element("DpsTxnRef").Value;
                }
                else
                {
                    response.ResponseCode = ResponseCodeType.Failed;
                    response.Message = pxResponseXml.Element("Transaction").Attribute("responseText").Value;
                }

                XElement detailedResponseXml = new XElement("Gateway", pxResponseXml);
                response.DetailedResponse = detailedResponseXml.ToString();
            }
            catch (Exception e)
            {
                response.ResponseCode = ResponseCodeType.Error;
                response.Message = e.Message;
            }

            return response;
        }

        /// <summary>
        /// Returns money against an earlier transaction. request.TransactionID is sent as
        /// DpsTxnRef, and the amount is formatted by the same currency rules as the other
        /// operations.
        /// </summary>
        public override RefundResponse Refund(RefundRequest request)
        {
            RefundResponse response = new RefundResponse();
            try
            {
                string currencyCode = new RegionInfo(request.CurrencyCultureCode).ISOCurrencySymbol;
                string amount = "";

                if (currencyCode == "JPY" || currencyCode == "VND" || currencyCode == "KRW")
                {
                    amount = Math.Round(request.Amount).ToString("R", CultureInfo.InvariantCulture);
                }
                else
                {
                    amount = request.Amount.ToString("F2", CultureInfo.InvariantCulture);
                }

                XElement postXml = new XElement("Txn",
                    new XElement("PostUsername", pxPostUsername),
                    new XElement("PostPassword", pxPostPassword),
                    new XElement("InputCurrency", "XXX"),
                    new XElement("Amount", amount),
                    new XElement("CurrencySettlement", currencyCode),
                    new XElement("TxnId", request.OrderID),
                    new XElement("DpsTxnRef", request.TransactionID),
                    new XElement("TxnType", testMode ? "TxnType_Validate" : "Refund"));

                // The reply is checked the same way as the other operations, so a missing
                // Transaction element also ends as Error.
                XElement pxResponseXml = XElement.Parse(NetUtil.HttpWebPost(gatewayUrl, postXml.ToString(), this.Timeout));

                if (pxResponseXml.Element("Transaction").Attribute("success").Value == "1")
                {
                    // A successful refund records only the response code. No new transaction id is
                    // copied from the reply, although the full reply is still kept in
                    // DetailedResponse.
                    response.ResponseCode = ResponseCodeType.Success;
                }
                else
                {
                    response.ResponseCode = ResponseCodeType.Failed;
                    response.Message = pxResponseXml.Element("Transaction").Attribute("responseText").Value;
                }

                XElement detailedResponseXml = new XElement("Gateway", pxResponseXml);
                response.DetailedResponse = detailedResponseXml.ToString();
            }
            catch (Exception e)
            {
                response.ResponseCode = ResponseCodeType.Error;
                response.Message = e.Message;
            }

            return response;
        }
    }
}
