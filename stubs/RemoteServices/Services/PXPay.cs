// Stands in for Payment Express PxPay (POST /pxaccess/pxpay.aspx on sec. and www.paymentexpress.com):
// <GenerateRequest> (PxPayUserId, PxPayKey, TxnType, AmountInput, CurrencyInput, MerchantReference,
// TxnData1, TxnId, UrlSuccess, UrlFail) answers <Request valid="1"><URI>hosted page</URI></Request>;
// the hosted page (/pxaccess/pxpay/pay?request=..., field card) charges by the decline rule and
// sends the buyer to UrlSuccess or UrlFail with result (the stand-in's result token);
// <ProcessResponse> with that token answers <Response valid="1"> with Success, ResponseText,
// DpsTxnRef, TxnData1, TxnId, MerchantReference. An unknown user or token answers valid="0".
// Called by PXPayProcessor (its card purchases go through PXPost, PaymentExpress.cs).
namespace RemoteServices.Services
{
    using System;
    using System.Collections.Generic;
    using System.Web;
    using System.Xml.Linq;

    public sealed class PXPay : Service
    {
        static readonly Dictionary<string, XElement> requests = new Dictionary<string, XElement>();
        static readonly Dictionary<string, XElement> results = new Dictionary<string, XElement>();

        protected override string[] Hosts => new[] { "sec.paymentexpress.com", "www.paymentexpress.com" };

        // Asked before PaymentExpress (PXPost), which answers the same host.
        public override int Order => -1;

        public override bool Handles(Request request) => base.Handles(request) && request.Path.StartsWith("/pxaccess/");

        public override Response Answer(Request request)
        {
            if (request.Path == "/pxaccess/pxpay/pay")
            {
                XElement generateRequest;
                lock (requests)
                {
                    if (!requests.TryGetValue(request.Query["request"] ?? string.Empty, out generateRequest)) return Response.Text(404, "unknown request");
                    requests.Remove(request.Query["request"]);
                }
                string F(string name) => (string)generateRequest.Element(name);
                Transaction t = Book.Charge(request.Form["card"] ?? request.Query["card"], Book.Amount(F("AmountInput")), F("TxnType") != "Auth");
                XElement result = new XElement("Response", new XAttribute("valid", "1"),
                    new XElement("Success", t == null ? "0" : "1"), new XElement("TxnType", F("TxnType")),
                    new XElement("AmountSettlement", F("AmountInput")), new XElement("CurrencySettlement", F("CurrencyInput")),
                    new XElement("AuthCode", t?.AuthCode ?? string.Empty), new XElement("DpsTxnRef", t?.Id ?? Book.NewId()),
                    new XElement("MerchantReference", F("MerchantReference")), new XElement("TxnData1", F("TxnData1")),
                    new XElement("TxnId", F("TxnId")), new XElement("ResponseText", t == null ? "DECLINED" : "APPROVED"));
                string token = Guid.NewGuid().ToString("N");
                lock (results) results[token] = result;
                string url = t == null ? F("UrlFail") : F("UrlSuccess");
                return Response.Redirect(url + (url.EndsWith("?") ? string.Empty : url.Contains("?") ? "&" : "?") + "result=" + token + "&userid=" + HttpUtility.UrlEncode(F("PxPayUserId")));
            }
            if (request.Path != "/pxaccess/pxpay.aspx") return null;
            XElement message = XElement.Parse(request.Body);
            if (string.IsNullOrEmpty((string)message.Element("PxPayUserId")) || string.IsNullOrEmpty((string)message.Element("PxPayKey")))
                return Invalid(message.Name.LocalName == "GenerateRequest" ? "Request" : "Response", "Invalid Key");
            if (message.Name.LocalName == "GenerateRequest")
            {
                if (Book.Amount((string)message.Element("AmountInput")) <= 0) return Invalid("Request", "Invalid Amount");
                string id = Guid.NewGuid().ToString("N");
                lock (requests) requests[id] = message;
                return Response.Xml(new XElement("Request", new XAttribute("valid", "1"),
                    new XElement("URI", "https://" + request.Url.Host + "/pxaccess/pxpay/pay?userid=" + HttpUtility.UrlEncode((string)message.Element("PxPayUserId")) + "&request=" + id)).ToString());
            }
            XElement found;
            lock (results) results.TryGetValue((string)message.Element("Response") ?? string.Empty, out found);
            return found == null ? Invalid("Response", "Invalid Response") : Response.Xml(found.ToString());
        }

        static Response Invalid(string root, string text)
        {
            return Response.Xml(new XElement(root, new XAttribute("valid", "0"), new XElement("Reco", "IP"), new XElement("ResponseText", text)).ToString());
        }
    }
}
