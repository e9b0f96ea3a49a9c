// Stands in for Payment Express PXPost (/pxpost.aspx on uat. and sec.paymentexpress.com): XML
// <Txn> in (TxnType Auth, Purchase, Complete, Refund, Validate; DpsTxnRef names the
// transaction), XML <Txn><Transaction success="1|0" responseText=...> out. Called by
// PXPostProcessor.
namespace RemoteServices.Services
{
    using System.Xml.Linq;

    public sealed class PaymentExpress : Service
    {
        protected override string[] Hosts => new[] { "uat.paymentexpress.com", "sec.paymentexpress.com" };

        public override Response Answer(Request request)
        {
            if (request.Path != "/pxpost.aspx") return null;
            // The login fields of the request are never read in this stub, whereas PXPost refuses
            // a transaction sent with credentials it does not know.
            XElement x = XElement.Parse(request.Body);
            string F(string name) => (string)x.Element(name);
            decimal amount = Book.Amount(F("Amount"));
            string card = F("CardNumber") ?? Book.Stored(F("DpsBillingId"));
            string reference = F("DpsTxnRef");
            string error;
            switch (F("TxnType"))
            {
                case "Auth":
                case "Purchase":
                    Transaction t = Book.Charge(card, amount, F("TxnType") == "Purchase");
                    return t == null ? Reply(false, "DECLINED", Book.NewId(), "", amount) : Reply(true, "APPROVED", t.Id, t.AuthCode, amount);
                case "Validate":
                    error = Book.Declines(card, 1m) ? "DECLINED" : null;
                    return Reply(error == null, error ?? "APPROVED", Book.NewId(), "", 0m);
                case "Complete": error = Book.Capture(reference, amount); break;
                case "Refund": error = Book.Refund(reference, amount); break;
                default: return Reply(false, "INVALID TXNTYPE", string.Empty, "", amount);
            }
            return Reply(error == null, error?.ToUpperInvariant() ?? "APPROVED", reference ?? string.Empty, Book.Find(reference)?.AuthCode ?? "", amount);
        }

        static Response Reply(bool ok, string text, string reference, string authCode, decimal amount)
        {
            return Response.Xml(new XElement("Txn",
                new XElement("Transaction", new XAttribute("success", ok ? "1" : "0"), new XAttribute("responseText", text),
                    new XElement("Authorized", ok ? "1" : "0"),
                    new XElement("AuthCode", authCode),
                    new XElement("Amount", amount.ToString("F2", System.Globalization.CultureInfo.InvariantCulture)),
                    new XElement("DpsTxnRef", reference)),
                new XElement("ReCo", ok ? "00" : "51"),
                new XElement("ResponseText", text),
                new XElement("Success", ok ? "1" : "0")).ToString());
        }
    }
}
