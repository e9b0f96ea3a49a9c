/*
 * Sends card transactions to a remote payment gateway as XML over HTTP and maps each XML reply
 * onto the shared response types. The constructor picks the endpoint from test mode and stores the
 * credentials that every request embeds. Each operation builds an Order element, posts it with
 * NetUtil.HttpWebPost, parses the reply and fills a response through three private code converters
 * plus ResponseToString. Invoice is answered locally without any network call. Any exception
 * raised inside an operation is caught there and returned as an ERROR response carrying the
 * exception message, so callers never see it thrown.
 */
using Fenrotor.Globalization;
using Fenrotor.Net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;


namespace Fenrotor.Gateway.PSiGate
{
    /// <summary>
    /// Endpoint and credentials are fixed at construction, so one instance serves one store in one
    /// mode; the operations keep no other state between calls.
    /// </summary>
    public class PSiGateProcessor : Processor
    {
        #region Fields
        /// <summary>
        /// Read only inside the constructor, to choose gatewayUrl.
        /// </summary>
        private bool testMode;
        /// <summary>
        /// Every operation posts to this address, which the constructor sets from one of two
        /// Crypt.Global values.
        /// </summary>
        private string gatewayUrl = "";
        /// <summary>
        /// Sent with passPhrase as element text in the StoreID and Passphrase children of every
        /// request.
        /// </summary>
        private string storeID = "";
        private string passPhrase = "";
        #endregion

        #region Constructors
        /// <summary>
        /// Uses 30000 as the timeout, which is stored in Timeout and handed to every HttpWebPost
        /// call.
        /// </summary>
        public PSiGateProcessor(bool testMode, string storeID, string passPhrase)
            : this(testMode, storeID, passPhrase, 30000)
        {

        }

        public PSiGateProcessor(bool testMode, string storeID, string passPhrase, int timeout)
        {
            // Invoice is overridden below but is not among the advertised flags.
            SupportedMethods = SupportedMethodFlag.Purchase | SupportedMethodFlag.Authorize |
                               SupportedMethodFlag.Capture | SupportedMethodFlag.Void | SupportedMethodFlag.Refund;

            this.testMode = testMode;
            if (this.testMode)
            {
                // The endpoint text comes from Crypt.Global, not a literal; the same holds for the
                // other address below.
                gatewayUrl = Crypt.Global("1c603749e5d78b36c723ec6183bf426ef945d3582de78caf7b39995c87880d745c5a0d2ba8cd1b00d03a1ab3cb18bbd6");
            }
            else
            {
                gatewayUrl = Crypt.Global("d4f62807a02722af9c5c0fa906797c7da3099da201ebdf2630760645f3eff1896ba5bf35e5929c6e5ce03a941f341c28");
            }
            this.storeID = storeID;
            this.passPhrase = passPhrase;
            // Timeout is the inherited property that every operation reads when posting.
            this.Timeout = timeout;
            // ServicePointManager.SecurityProtocol is process-wide, so this assignment replaces
            // any value set elsewhere and leaves only TLS 1.1 and 1.2 enabled for every HTTP
            // connection the process opens after construction.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls11
                                                            | System.Net.SecurityProtocolType.Tls12;
        }
        #endregion

        #region Invoice
        public override InvoiceResponse Invoice(InvoiceRequest request)
        {
            // Answers with Success at once; nothing is sent and the request is ignored.
            return new InvoiceResponse() { ResponseCode = ResponseCodeType.Success };
        }
        #endregion

        #region Authorize
        public override AuthorizationResponse Authorize(AuthorizationRequest request)
        {
            try
            {

                // The year keeps its last two digits, so 2027 becomes "27"; a one-digit year makes
                // Substring throw, which the catch turns into ERROR. Each province is the
                // subdivision's Name looked up by ISO code, or empty when no code is given. Names
                // are first and last joined by one space, so two null parts give " ". ExpiryMonth
                // and ExpiryYear must have values or .Value throws.
                XElement paymentXml = new XElement("Order",
                 new XElement("StoreID", storeID),
                 new XElement("Passphrase", passPhrase),
                 new XElement("PaymentType", Crypt.Global("6eb615af51f93f65c937")),
                 new XElement("CardAction", Crypt.Global("5b0c17ce46cc00b4c937")),
                 new XElement("CardNumber", request.CreditCardNumber),
                 new XElement("CardExpMonth", request.ExpiryMonth.Value.ToString(Crypt.Global("df60b5c12e0a"))),
                 new XElement("CardExpYear", request.ExpiryYear.Value.ToString().Substring(request.ExpiryYear.Value.ToString().Length - 2, 2)),
                 new XElement("CardIDNumber", request.Cvv),
                 new XElement("OrderID", request.OrderID),
                 new XElement("Bname", request.BillingFirstName + " " + request.BillingLastName),
                 new XElement("Bcompany", request.BillingCompany),
                 new XElement("Baddress1", request.BillingStreet),
                 new XElement("Baddress2", request.BillingUnit),
                 new XElement("Bcity", request.BillingCity),
                 new XElement("Bprovince", string.IsNullOrEmpty(request.BillingSubdivisionCode) ? "" : (Subdivision.GetSubdivisionByIsoCode(request.BillingSubdivisionCode).Name)),
                 new XElement("Bcountry", request.BillingCountryCode),
                 new XElement("Bzip", request.BillingPostalCode),
                 new XElement("Bphone", request.BillingPhone),
                 new XElement("Bemail", request.BillingEmail),
                 new XElement("CustomerIP", request.CustomerIPAddress),
                 new XElement("Sname", request.ShippingFirstName + " " + request.ShippingLastName),
                 new XElement("Scompany", request.ShippingCompany),
                 new XElement("Saddress1", request.ShippingStreet),
                 new XElement("Saddress2", request.ShippingUnit),
                 new XElement("Scity", request.ShippingCity),
                 new XElement("Sprovince", string.IsNullOrEmpty(request.ShippingSubdivisionCode) ? "" : (Subdivision.GetSubdivisionByIsoCode(request.ShippingSubdivisionCode).Name)),
                 new XElement("Scountry", request.ShippingCountryCode),
                 new XElement("Szip", request.ShippingPostalCode),
                 new XElement("Subtotal", request.Amount));

                // A network error, timeout or a reply that is not well-formed XML throws here and
                // is reported through the catch below.
                XDocument doc = XDocument.Parse(NetUtil.HttpWebPost(gatewayUrl, paymentXml.ToString(), Timeout));

                // Only the first matching element is used; a missing child makes .Value throw, and
                // if no element matches, FirstOrDefault gives null.
                var response = doc.Descendants(Crypt.Global("ecc7ed42f078367c")).Select(p => new AuthorizationResponse()
                {
                    AuthorizationCode = p.Element(Crypt.Global("93fc48190ff4b044")).Value,
                    TransactionID = p.Element(Crypt.Global("3120220b325714b8")).Value,
                    ResponseCode = ConvertPsiGateResultToResponseCodeType(p.Element(Crypt.Global("68e28fbe505a3f73")).Value),
                    Message = p.Element(Crypt.Global("a6407c45c064ae11")).Value + " (" + p.Element(Crypt.Global("33eb320fde350f1a")).Value + ")",
                    ReferenceID = p.Element(Crypt.Global("2df2033e1c6c2f24")).Value,
                    CvvResponseCode = ConvertPsiGateCvvResultToCvvResponseCodeType(p.Element(Crypt.Global("0572b22525886b8c")).Value),
                    AvsResponseCode = ConvertPsiGateAvsZipToAvsResponseCodeType(p.Element(Crypt.Global("7825e09931397d57")).Value)
                }).FirstOrDefault();

                // With a null response from the query above, this dereference throws and the
                // caller receives an ERROR response.
                response.DetailedResponse = ResponseToString(doc);

                return response;
            }
            catch (Exception ex)
            {
                // The returned response holds only the code and ex.Message; no transaction or
                // gateway fields are set.
                return new AuthorizationResponse() { ResponseCode = ResponseCodeType.ERROR, Message = ex.Message };
            }
        }
        #endregion

        #region Purchase
        public override PurchaseResponse Purchase(PurchaseRequest request)
        {
            try
            {
                // Same layout as in Authorize; only the PaymentType value and the month format
                // string differ, both taken from Crypt.Global.
                XElement paymentXml = new XElement("Order",
                 new XElement("StoreID", storeID),
                 new XElement("Passphrase", passPhrase),
                 new XElement("PaymentType", Crypt.Global("4e1c335cb67094b4b426")),
                 new XElement("CardAction", Crypt.Global("5b0c17ce46cc00b4c937")),
                 new XElement("CardNumber", request.CreditCardNumber),
                 new XElement("CardExpMonth", request.ExpiryMonth.Value.ToString(Crypt.Global("da1c2774ce3e"))),
                 new XElement("CardExpYear", request.ExpiryYear.Value.ToString().Substring(request.ExpiryYear.Value.ToString().Length - 2, 2)),
                 new XElement("CardIDNumber", request.Cvv),
                 new XElement("OrderID", request.OrderID),
                 new XElement("Bname", request.BillingFirstName + " " + request.BillingLastName),
                 new XElement("Bcompany", request.BillingCompany),
                 new XElement("Baddress1", request.BillingStreet),
                 new XElement("Baddress2", request.BillingUnit),
                 new XElement("Bcity", request.BillingCity),
                 new XElement("Bprovince", string.IsNullOrEmpty(request.BillingSubdivisionCode) ? "" : (Subdivision.GetSubdivisionByIsoCode(request.BillingSubdivisionCode).Name)),
                 new XElement("Bcountry", request.BillingCountryCode),
                 new XElement("Bzip", request.BillingPostalCode),
                 new XElement("Bphone", request.BillingPhone),
                 new XElement("Bemail", request.BillingEmail),
                 new XElement("CustomerIP", request.CustomerIPAddress),
                 new XElement("Sname", request.ShippingFirstName + " " + request.ShippingLastName),
                 new XElement("Scompany", request.ShippingCompany),
                 new XElement("Saddress1", request.ShippingStreet),
                 new XElement("Saddress2", request.ShippingUnit),
                 new XElement("Scity", request.ShippingCity),
                 new XElement("Sprovince", string.IsNullOrEmpty(request.ShippingSubdivisionCode) ? "" : (Subdivision.GetSubdivisionByIsoCode(request.ShippingSubdivisionCode).Name)),
                 new XElement("Scountry", request.ShippingCountryCode),
                 new XElement("Szip", request.ShippingPostalCode),
                 new XElement("Subtotal", request.Amount));

                // Failures in the post or parse are handled exactly as in Authorize.
                XDocument doc = XDocument.Parse(NetUtil.HttpWebPost(gatewayUrl, paymentXml.ToString(), Timeout));

                // Unlike Authorize, no AuthorizationCode is read, so that field stays at its
                // default.
                var response = doc.Descendants(Crypt.Global("15a48ed29c26c4f5")).Select(p => new PurchaseResponse()
                {
                    TransactionID = p.Element(Crypt.Global("bf52163b5cdafa42")).Value,
                    ResponseCode = ConvertPsiGateResultToResponseCodeType(p.Element(Crypt.Global("463311e5490ed3a9")).Value),
                    Message = p.Element(Crypt.Global("4c4d41af88d5eaf6")).Value + " (" + p.Element(Crypt.Global("fdb299f346a32552")).Value + ")",
                    ReferenceID = p.Element(Crypt.Global("df786197291fd47b")).Value,
                    CvvResponseCode = ConvertPsiGateCvvResultToCvvResponseCodeType(p.Element(Crypt.Global("585150ef0c9bd670")).Value),
                    AvsResponseCode = ConvertPsiGateAvsZipToAvsResponseCodeType(p.Element(Crypt.Global("1ee427743c9d20e8")).Value)
                }).FirstOrDefault();

                // Throws when no reply element matched, sending control to the catch.
                response.DetailedResponse = ResponseToString(doc);

                return response;
            }
            catch (Exception ex)
            {
                // The error carries only the exception message and ERROR code.
                return new PurchaseResponse() { ResponseCode = ResponseCodeType.ERROR, Message = ex.Message };
            }
        }
        #endregion

        #region Capture
        public override CaptureResponse Capture(CaptureRequest request)
        {
            try
            {
                // A follow-up order needs no card or address data; the earlier transaction's ID
                // travels in the CardNumber element, next to OrderID and the amount.
                XElement paymentXml = new XElement("Order",
                 new XElement("StoreID", storeID),
                 new XElement("Passphrase", passPhrase),
                 new XElement("PaymentType", Crypt.Global("f8367bbd7d595e05eb90")),
                 new XElement("CardAction", Crypt.Global("9d5025489ac058f13f3d")),
                 new XElement("OrderID", request.OrderID),
                 new XElement("CardNumber", request.TransactionID),
                 new XElement("Subtotal", request.Amount));

                // Posted and parsed the same way as a purchase.
                XDocument doc = XDocument.Parse(NetUtil.HttpWebPost(gatewayUrl, paymentXml.ToString(), Timeout));

                // Only transaction, result, message and reference fields are mapped; no CVV or AVS
                // conversion happens for captures.
                var response = doc.Descendants(Crypt.Global("2f59390a4b68863391ff")).Select(p => new CaptureResponse()
                {
                    TransactionID = p.Element(Crypt.Global("fc524cf92cd5531163ee")).Value,
                    ResponseCode = ConvertPsiGateResultToResponseCodeType(p.Element(Crypt.Global("60619bb129ed52ec4af6")).Value),
                    Message = p.Element(Crypt.Global("13d405e29d318e1c4c2f")).Value + " (" + p.Element(Crypt.Global("cdadf9ce8ba938f2a9fc")).Value + ")",
                    ReferenceID = p.Element(Crypt.Global("1e484a486f06e3808b07")).Value,
                }).FirstOrDefault();

                // A null response from an empty match throws here and becomes an ERROR result.
                response.DetailedResponse = ResponseToString(doc);

                return response;
            }
            catch (Exception ex)
            {
                // Same error shape as the other operations.
                return new CaptureResponse() { ResponseCode = ResponseCodeType.ERROR, Message = ex.Message };
            }
        }
        #endregion

        #region Void
        public override VoidResponse Void(VoidRequest request)
        {
            try
            {
                // Follows the same minimal order layout as Capture, with its own PaymentType and
                // CardAction values.
                XElement paymentXml = new XElement("Order",
                 new XElement("StoreID", storeID),
                 new XElement("Passphrase", passPhrase),
                 new XElement("PaymentType", Crypt.Global("b10f271981ca2ba26b83")),
                 new XElement("CardAction", Crypt.Global("b680462232f3e686da52")),
                 new XElement("OrderID", request.OrderID),
                 new XElement("CardNumber", request.TransactionID),
                 new XElement("Subtotal", request.ReferenceID));

                // Network and parse failures are caught below.
                XDocument doc = XDocument.Parse(NetUtil.HttpWebPost(gatewayUrl, paymentXml.ToString(), Timeout));

                // The same four fields as Capture are read, each of which must be present or
                // .Value throws.
                var response = doc.Descendants(Crypt.Global("480ea19500f49a2f9eb6")).Select(p => new VoidResponse()
                {
                    TransactionID = p.Element(Crypt.Global("d1be4423b95dfcfea88f")).Value,
                    ResponseCode = ConvertPsiGateResultToResponseCodeType(p.Element(Crypt.Global("8a3803423586e80518b0")).Value),
                    Message = p.Element(Crypt.Global("4c1e6ffdf2856325bb2c")).Value + " (" + p.Element(Crypt.Global("f7c6f2c35572b4ac216d")).Value + ")",
                    ReferenceID = p.Element(Crypt.Global("c8f8a28536d306e21880")).Value,
                }).FirstOrDefault();

                // Reached with null when no element matched, which throws into the catch.
                response.DetailedResponse = ResponseToString(doc);

                return response;
            }
            catch (Exception ex)
            {
                // The exception message becomes the only detail in the response.
                return new VoidResponse() { ResponseCode = ResponseCodeType.ERROR, Message = ex.Message };
            }
        }
        #endregion

        #region Refund
        public override RefundResponse Refund(RefundRequest request)
        {
            try
            {
                // Builds the same minimal order as Capture, carrying the refund amount in Subtotal
                // and the earlier transaction's ID in CardNumber.
                XElement paymentXml = new XElement("Order",
                 new XElement("StoreID", storeID),
                 new XElement("Passphrase", passPhrase),
                 new XElement("PaymentType", Crypt.Global("fc47c956cec813f4b93d")),
                 new XElement("CardAction", Crypt.Global("7f24101b5694a1e9084c")),
                 new XElement("OrderID", request.OrderID),
                 new XElement("CardNumber", request.TransactionID),
                 new XElement("Subtotal", request.Amount));

                // Failures here are reported as ERROR through the catch.
                XDocument doc = XDocument.Parse(NetUtil.HttpWebPost(gatewayUrl, paymentXml.ToString(), Timeout));

                // Maps the same fields as Capture and Void.
                var response = doc.Descendants(Crypt.Global("55b5ea2ddce6d446d1e1")).Select(p => new RefundResponse()
                {
                    TransactionID = p.Element(Crypt.Global("c54aa1bc33ad9341dae7")).Value,
                    ResponseCode = ConvertPsiGateResultToResponseCodeType(p.Element(Crypt.Global("3123cfeb81fd3a3f08e5")).Value),
                    Message = p.Element(Crypt.Global("e2f43fd1014ad611185d")).Value + " (" + p.Element(Crypt.Global("6058e993f3186b376d90")).Value + ")",
                    ReferenceID = p.Element(Crypt.Global("ce3183598dc7f8b213ca")).Value,
                }).FirstOrDefault();

                // Throws when the query found nothing, sending control to the catch.
                response.DetailedResponse = ResponseToString(doc);

                return response;
            }
            catch (Exception ex)
            {
                // Same error shape as the other operations.
                return new RefundResponse() { ResponseCode = ResponseCodeType.ERROR, Message = ex.Message };
            }
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Builds the DetailedResponse text for each operation by copying reply elements under a
        /// fresh root and serialising it.
        /// </summary>
        private string ResponseToString(XDocument doc)
        {
            // Descendants() returns elements at every depth, so a nested element appears inside
            // its parent's copy and again on its own in the output.
            IEnumerable<XElement> elements = doc.Descendants(Crypt.Global("eeb2c965f11d0d88")).Descendants();
            // The elements still belong to the parsed document, so Add copies them into this new
            // root instead of moving them.
            XElement doc2 = new XElement(Crypt.Global("77f53d78b5a2f183"));
            doc2.Add(elements);
            // XElement.ToString gives indented XML.
            return doc2.ToString();
        }

        /// <summary>
        /// Matching is exact and case-sensitive: "GOOD" becomes Success and "DECLINED" becomes
        /// Declined.
        /// </summary>
        private ResponseCodeType ConvertPsiGateResultToResponseCodeType(string result)
        {
            switch (result)
            {
                case "GOOD":
                    return ResponseCodeType.Success;
                case "DECLINED":
                    return ResponseCodeType.Declined;
            }
            // Any other text, including empty or null, ends here as GatewayError.
            return ResponseCodeType.GatewayError;
        }

        /// <summary>
        /// "M" gives Match and "N" gives NoMatch, both matched case-sensitively.
        /// </summary>
        private CvvResponseCodeType ConvertPsiGateCvvResultToCvvResponseCodeType(string cvv)
        {
            switch (cvv)
            {
                case "M":
                    return CvvResponseCodeType.Match;
                case "N":
                    return CvvResponseCodeType.NoMatch;
            }

            // Every other code, empty or null, falls back to NotAvailable.
            return CvvResponseCodeType.NotAvailable;
        }

        /// <summary>
        /// Maps the AVS code taken from the reply onto the shared AVS enumeration.
        /// </summary>
        private AvsResponseCodeType ConvertPsiGateAvsZipToAvsResponseCodeType(string avs)
        {
            switch (avs)
            {
                // "B" and "D" both count as a full match, "C" as address only and "E" or "F" as
                // postal code only.
                case "B":
                case "D":
                    return AvsResponseCodeType.ExactMatch;
                case "C":
                    return AvsResponseCodeType.AddressMatchOnly;
                case "E":
                case "F":
                    return AvsResponseCodeType.PostalCodeMatchOnly;
                // "0" is reported as Declined.
                case "0":
                    return AvsResponseCodeType.Declined;
            }

            // Unlisted codes, lowercase letters and null all give NotAvailable.
            return AvsResponseCodeType.NotAvailable;
        }
        #endregion
    }
}
