/*
 * Sends card transactions to the eWay payment gateway as XML posts and turns each reply into the
 * matching response type. Authorize, Purchase, Capture, Refund and Void each build an ewaygateway
 * XML element from their request. Each posts it with NetUtil.HttpWebPost using the inherited
 * Timeout, parses the reply with XDocument.Parse and hands it to a private Process method for that
 * operation. The Process methods read ewayTrxnStatus, ewayTrxnError and ewayTrxnNumber and keep
 * every returned element in DetailedResponse; authorization reuses the purchase parser and adds
 * the auth code. An exception thrown while building, sending or parsing comes back as an ERROR
 * response carrying the exception's message instead of propagating.
 */
using System;
using System.Xml.Linq;
using System.Net;
using Fenrotor.Net;

namespace Fenrotor.Gateway.eWay
{
    /// <summary>
    /// SupportedMethods and Timeout are inherited from Processor; the constructor fills them in and
    /// every posting method reads Timeout.
    /// </summary>
    public class eWayDirectPaymentProcessor : Processor
    {
        private bool testMode;
        /// <summary>
        /// Sent as ewayCustomerID at the top of every request this class builds.
        /// </summary>
        private String customerID = "";
        /// <summary>
        /// Only Refund sends this, as ewayRefundPassword.
        /// </summary>
        private string refundPassword = "";

        /// <param name="testMode">If true, connect to eWay's staging service. If false, connect to their production service.</param>
        public eWayDirectPaymentProcessor(bool testMode, String customerID, string refundPassword) : this (testMode, customerID, refundPassword, 30000){}

        /// <summary>
        /// The four-argument overload exists so callers can override the 30000 timeout that the
        /// shorter constructor passes through unchanged.
        /// </summary>
        public eWayDirectPaymentProcessor(bool testMode, String customerID, string refundPassword, int timeout)
        {
            // Advertises six operations, including Invoice, which answers locally without posting
            // anything.
            this.SupportedMethods = SupportedMethodFlag.Authorize | SupportedMethodFlag.Capture | SupportedMethodFlag.Invoice | SupportedMethodFlag.Purchase | SupportedMethodFlag.Refund | SupportedMethodFlag.Void;
            this.testMode = testMode;
            this.customerID = customerID;
            this.refundPassword = refundPassword;
            this.Timeout = timeout;
            // SecurityProtocol is a static ServicePointManager setting, so this enables TLS 1.0,
            // 1.1 and 1.2 for every HTTP connection in the process, not just this processor's,
            // each time an instance is created.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
        }
        public override InvoiceResponse Invoice(InvoiceRequest request)
        {
            return new InvoiceResponse { ResponseCode = ResponseCodeType.Approved };
        }
        public override AuthorizationResponse Authorize(AuthorizationRequest request)
        {
            try
            {
                // The amount is sent in whole cents: 19.99 becomes 1999, and a midpoint such as
                // 0.125 gives 12.5, which Math.Round's default to-even rule turns into 12. Spaces
                // are stripped from the card number, so "4111 1111" becomes "41111111". The month
                // is zero-padded (3 becomes "03") and the year keeps what follows its first two
                // characters (2027 becomes "27", while a two-digit 27 gives ""). A null
                // ExpiryMonth, ExpiryYear or card number throws here and ends up in the catch
                // below.
                XElement postData = new XElement("ewaygateway",
                    new XElement("ewayCustomerID", customerID),
                    new XElement("ewayCustomerInvoiceRef", request.OrderID),
                    new XElement("ewayCustomerInvoiceDescription", request.Description),
                    new XElement("ewayTrxnNumber"),
                    new XElement("ewayOption1"),
                    new XElement("ewayOption2"),
                    new XElement("ewayOption3"),
                    new XElement("ewayTotalAmount", (Math.Round(request.Amount * 100)).ToString()),
                    new XElement("ewayCustomerFirstName", request.BillingFirstName),
                    new XElement("ewayCustomerLastName", request.BillingLastName),
                    new XElement("ewayCustomerAddress", request.BillingStreetSingleLine),
                    new XElement("ewayCustomerPostcode", request.BillingPostalCode),
                    new XElement("ewayCustomerEmail", request.BillingEmail),
                    new XElement("ewayCardHoldersName", request.BillingFirstName + " " + request.BillingLastName),
                    new XElement("ewayCardNumber", request.CreditCardNumber.Replace(" ", "")),
                    new XElement("ewayCardExpiryMonth", request.ExpiryMonth.Value.ToString("00")),
                    new XElement("ewayCardExpiryYear", request.ExpiryYear.Value.ToString().Substring(2)),
                    new XElement("ewayCVN", request.Cvv)
                    );

                // Whatever NetUtil.HttpWebPost returns must be well-formed XML; otherwise
                // XDocument.Parse throws and the caller gets an ERROR response.
                XDocument response = XDocument.Parse(NetUtil.HttpWebPost(testMode ? "https://nz.ewaygateway.com/Request" : "https://nz.ewaygateway.com/Request", postData.ToString(), Timeout));

                // Parsing stays inside the try, so a reply lacking an element the parser needs is
                // also reported as ERROR.
                return ProcessAuthorizationResponse(response);
            }
            catch (Exception ex)
            {
                // Catching Exception covers network failures, bad input and malformed replies
                // alike; only ex.Message reaches the caller.
                return new AuthorizationResponse
                {
                    ResponseCode = ResponseCodeType.ERROR,
                    Message = ex.Message
                };
            }
        }
        public override PurchaseResponse Purchase(PurchaseRequest request)
        {
            try
            {
                // Builds the same payload as Authorize field for field; the two differ only in
                // which Process method reads the reply.
                XElement postData = new XElement("ewaygateway",
                    new XElement("ewayCustomerID", customerID),
                    new XElement("ewayCustomerInvoiceRef", request.OrderID),
                    new XElement("ewayCustomerInvoiceDescription", request.Description),
                    new XElement("ewayTrxnNumber"),
                    new XElement("ewayOption1"),
                    new XElement("ewayOption2"),
                    new XElement("ewayOption3"),
                    new XElement("ewayTotalAmount", (Math.Round(request.Amount * 100)).ToString()),
                    new XElement("ewayCustomerFirstName", request.BillingFirstName),
                    new XElement("ewayCustomerLastName", request.BillingLastName),
                    new XElement("ewayCustomerAddress", request.BillingStreetSingleLine),
                    new XElement("ewayCustomerPostcode", request.BillingPostalCode),
                    new XElement("ewayCustomerEmail", request.BillingEmail),
                    new XElement("ewayCardHoldersName", request.BillingFirstName + " " + request.BillingLastName),
                    new XElement("ewayCardNumber", request.CreditCardNumber.Replace(" ", "")),
                    new XElement("ewayCardExpiryMonth", request.ExpiryMonth.Value.ToString("00")),
                    new XElement("ewayCardExpiryYear", request.ExpiryYear.Value.ToString().Substring(2)),
                    new XElement("ewayCVN", request.Cvv)
                    );

                XDocument response = XDocument.Parse(NetUtil.HttpWebPost(testMode ? "https://nz.ewaygateway.com/Request" : "https://nz.ewaygateway.com/Request", postData.ToString(), Timeout));

                return ProcessPurchaseResponse(response);
            }
            catch (Exception ex)
            {
                return new PurchaseResponse
                {
                    ResponseCode = ResponseCodeType.ERROR,
                    Message = ex.Message
                };
            }
        }
        public override CaptureResponse Capture(CaptureRequest request)
        {
            try
            {
                // Capture identifies the earlier authorization by the ewayAuthCode returned from
                // Authorize and sends no amount or card number, only the expiry.
                XElement postData = new XElement("ewaygateway",
                    new XElement("ewayCustomerID", customerID),
                    new XElement("ewayAuthCode", request.AuthorizationCode),
                    new XElement("ewayOption1"),
                    new XElement("ewayOption2"),
                    new XElement("ewayOption3"),
                    new XElement("ewayCardExpiryMonth", request.ExpiryMonth.Value.ToString("00")),
                    new XElement("ewayCardExpiryYear", request.ExpiryYear.Value.ToString().Substring(2))
                    );

                // Posts to the same Request endpoint as Authorize and Purchase; the fields sent
                // determine what the gateway does.
                XDocument response = XDocument.Parse(NetUtil.HttpWebPost("https://nz.ewaygateway.com/Request", postData.ToString(), Timeout));

                return ProcessCaptureResponse(response);
            }
            catch (Exception ex)
            {
                return new CaptureResponse
                {
                    ResponseCode = ResponseCodeType.ERROR,
                    Message = ex.Message
                };
            }
        }
        public override RefundResponse Refund(RefundRequest request)
        {
            try
            {
                // A refund points at the original sale through ewayOriginalTrxnNumber, takes
                // TransactionID from an earlier response, and sends the amount in cents like
                // Purchase.
                XElement postData = new XElement("ewaygateway",
                    new XElement("ewayCustomerID", customerID),
                    new XElement("ewayCustomerInvoiceRef", request.OrderID),
                    new XElement("ewayOriginalTrxnNumber", request.TransactionID),
                    new XElement("ewayOption1"),
                    new XElement("ewayOption2"),
                    new XElement("ewayOption3"),
                    new XElement("ewayTotalAmount", (Math.Round(request.Amount * 100)).ToString()),
                    new XElement("ewayCardExpiryMonth", request.ExpiryMonth.Value.ToString("00")),
                    new XElement("ewayCardExpiryYear", request.ExpiryYear.Value.ToString().Substring(2)),
                    new XElement("ewayRefundPassword", refundPassword)
                    );

                // Refunds go to the separate RefundRequest endpoint rather than Request.
                XDocument response = XDocument.Parse(NetUtil.HttpWebPost("https://nz.ewaygateway.com/RefundRequest", postData.ToString(), Timeout));

                return ProcessRefundResponse(response);
            }
            catch (Exception ex)
            {
                return new RefundResponse
                {
                    ResponseCode = ResponseCodeType.ERROR,
                    Message = ex.Message
                };
            }
        }
        public override VoidResponse Void(VoidRequest request)
        {
            try
            {
                // A void names the authorization by ewayAuthCode and repeats the amount in cents,
                // with no expiry fields.
                XElement postData = new XElement("ewaygateway",
                    new XElement("ewayCustomerID", customerID),
                    new XElement("ewayAuthCode", request.AuthorizationCode),
                    new XElement("ewayOption1"),
                    new XElement("ewayOption2"),
                    new XElement("ewayOption3"),
                    new XElement("ewayTotalAmount", (Math.Round(request.Amount * 100)).ToString())
                    );

                XDocument response = XDocument.Parse(NetUtil.HttpWebPost("https://nz.ewaygateway.com/Request", postData.ToString(), Timeout));

                return ProcessVoidResponse(response);
            }
            catch (Exception ex)
            {
                return new VoidResponse
                {
                    ResponseCode = ResponseCodeType.ERROR,
                    Message = ex.Message
                };
            }
        }

        /// <summary>
        /// Shares its status, message, transaction-number and DetailedResponse logic with the other
        /// three parsers below.
        /// </summary>
        private VoidResponse ProcessVoidResponse(XDocument response)
        {
            VoidResponse result = new VoidResponse();
            // The comparison is case-insensitive, so "True" and "TRUE" approve; any other text
            // declines, and a missing element throws a NullReferenceException that Void turns into
            // ERROR.
            if (response.Root.Element("ewayTrxnStatus").Value.ToLower() == "true")
            {
                result.ResponseCode = ResponseCodeType.Approved;
            }
            else
            {
                result.ResponseCode = ResponseCodeType.Declined;
            }
            // ewayTrxnError is optional; when it is absent, Message keeps whatever VoidResponse's
            // constructor gave it.
            if (response.Root.Element("ewayTrxnError") != null) result.Message = response.Root.Element("ewayTrxnError").Value;
            // Unlike ewayTrxnError, ewayTrxnNumber must be present or the parse fails.
            result.TransactionID = response.Root.Element("ewayTrxnNumber").Value;
            XElement detailedResponse = new XElement("detailedResponse");
            // Descendants yields every element below the root at any depth. Adding elements that
            // already belong to the parsed document copies them, so DetailedResponse becomes a
            // string record of all returned fields.
            detailedResponse.Add(response.Root.Descendants());
            result.DetailedResponse = detailedResponse.ToString();
            return result;
        }
        /// <summary>
        /// Same parsing as ProcessVoidResponse, producing a RefundResponse whose TransactionID is
        /// the refund's own number.
        /// </summary>
        private RefundResponse ProcessRefundResponse(XDocument response)
        {
            RefundResponse result = new RefundResponse();
            if (response.Root.Element("ewayTrxnStatus").Value.ToLower() == "true")
            {
                result.ResponseCode = ResponseCodeType.Approved;
            }
            else
            {
                result.ResponseCode = ResponseCodeType.Declined;
            }
            if (response.Root.Element("ewayTrxnError") != null) result.Message = response.Root.Element("ewayTrxnError").Value;
            result.TransactionID = response.Root.Element("ewayTrxnNumber").Value;
            XElement detailedResponse = new XElement("detailedResponse");
            detailedResponse.Add(response.Root.Descendants());
            result.DetailedResponse = detailedResponse.ToString();
            return result;
        }
        /// <summary>
        /// Same parsing as ProcessVoidResponse, producing a CaptureResponse.
        /// </summary>
        private CaptureResponse ProcessCaptureResponse(XDocument response)
        {
            CaptureResponse result = new CaptureResponse();
            if (response.Root.Element("ewayTrxnStatus").Value.ToLower() == "true")
            {
                result.ResponseCode = ResponseCodeType.Approved;
            }
            else
            {
                result.ResponseCode = ResponseCodeType.Declined;
            }
            if (response.Root.Element("ewayTrxnError") != null) result.Message = response.Root.Element("ewayTrxnError").Value;
            result.TransactionID = response.Root.Element("ewayTrxnNumber").Value;
            XElement detailedResponse = new XElement("detailedResponse");
            detailedResponse.Add(response.Root.Descendants());
            result.DetailedResponse = detailedResponse.ToString();
            return result;
        }
        /// <summary>
        /// Runs the purchase parser first, so status, message, transaction number, AVS/CVV defaults
        /// and DetailedResponse come from there.
        /// </summary>
        private AuthorizationResponse ProcessAuthorizationResponse(XDocument response)
        {
            // AuthorizationResponse is built from the parsed PurchaseResponse, then ewayAuthCode
            // is added; that code is what Capture and Void later send. A reply without
            // ewayAuthCode throws, and Authorize reports it as ERROR.
            return new AuthorizationResponse(ProcessPurchaseResponse(response))
            {
                AuthorizationCode = response.Root.Element("ewayAuthCode").Value,
            };
        }
        private PurchaseResponse ProcessPurchaseResponse(XDocument response)
        {
            PurchaseResponse result = new PurchaseResponse();
            // Approval hinges on ewayTrxnStatus reading "true" in any letter case, the same rule
            // the other parsers use.
            if (response.Root.Element("ewayTrxnStatus").Value.ToLower() == "true")
            {
                result.ResponseCode = ResponseCodeType.Approved;
            }
            else
            {
                result.ResponseCode = ResponseCodeType.Declined;
            }
            if (response.Root.Element("ewayTrxnError") != null) result.Message = response.Root.Element("ewayTrxnError").Value;
            result.TransactionID = response.Root.Element("ewayTrxnNumber").Value;
            // The reply is never inspected for address or CVV results, so both codes are set to
            // NotAvailable on every purchase and authorization.
            result.AvsResponseCode = AvsResponseCodeType.NotAvailable;
            result.CvvResponseCode = CvvResponseCodeType.NotAvailable;
            XElement detailedResponse = new XElement("detailedResponse");
            detailedResponse.Add(response.Root.Descendants());
            result.DetailedResponse = detailedResponse.ToString();
            return result;
        }
    }
}
