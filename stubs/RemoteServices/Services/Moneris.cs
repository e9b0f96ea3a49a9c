// Stands in for the Moneris eSELECTplus gateway (POST /gateway2/servlet/MpgRequest, XML
// <request><store_id/><api_token/><preauth|purchase|completion|purchasecorrection|refund>...
// </request> in, <response><receipt>...</receipt></response> out). ResponseCode below 50 is
// approved, 476 a decline, 481 a refused follow-up. Called by MonerisProcessor through the
// stubs/Moneris API stand-in.
namespace RemoteServices.Services
{
    using System.Linq;
    using System.Xml.Linq;

    public sealed class Moneris : Service
    {
        protected override string[] Hosts => new[] { "esqa.moneris.com", "www3.moneris.com" };

        public override Response Answer(Request request)
        {
            if (request.Path != "/gateway2/servlet/MpgRequest") return null;
            XElement root = XElement.Parse(request.Body);
            // Any elements other than store_id and api_token are read, and those two are never
            // checked in this stub, whereas Moneris refuses a request whose store ID or API token
            // it does not know.
            XElement txn = root.Elements().First(e => e.Name != "store_id" && e.Name != "api_token");
            string type = txn.Name.LocalName;
            string reference = (string)txn.Element("txn_number");
            string error = null;
            Transaction t;
            switch (type)
            {
                case "preauth":
                case "purchase":
                    t = Book.Charge((string)txn.Element("pan"), Book.Amount((string)txn.Element("amount")), type == "purchase");
                    return Receipt(txn, type, t, t == null ? "476" : "027", t == null ? "DECLINED * =" : "APPROVED * =", (string)txn.Element("amount"));
                case "completion": error = Book.Capture(reference, Book.Amount((string)txn.Element("comp_amount"))); break;
                case "purchasecorrection": error = Book.Void(reference); break;
                case "refund": error = Book.Refund(reference, Book.Amount((string)txn.Element("amount"))); break;
                default: error = "invalid transaction type"; break;
            }
            t = Book.Find(reference);
            return Receipt(txn, type, t, error == null ? "027" : "481", error == null ? "APPROVED * =" : "DECLINED * " + error + " =", (string)txn.Element("comp_amount") ?? (string)txn.Element("amount"));
        }

        static Response Receipt(XElement txn, string type, Transaction t, string code, string message, string amount)
        {
            bool ok = code == "027";
            // CardType is always V here, whatever card number was sent, unlike Moneris, which
            // reports the brand of the card actually used.
            return Response.Xml(new XElement("response", new XElement("receipt",
                new XElement("ReceiptId", (string)txn.Element("order_id") ?? "null"),
                new XElement("ReferenceNum", Book.NewId("6600")),
                new XElement("ResponseCode", code),
                new XElement("ISO", ok ? "01" : "05"),
                new XElement("AuthCode", t?.AuthCode ?? string.Empty),
                new XElement("TransTime", System.DateTime.Now.ToString("HH:mm:ss")),
                new XElement("TransDate", System.DateTime.Now.ToString("yyyy-MM-dd")),
                new XElement("TransType", type == "preauth" ? "01" : type == "purchase" ? "00" : type == "completion" ? "02" : type == "refund" ? "04" : "11"),
                new XElement("Complete", "true"),
                new XElement("Message", message),
                new XElement("TransAmount", amount ?? "null"),
                new XElement("CardType", "V"),
                new XElement("TransID", t?.Id ?? "null"),
                new XElement("TimedOut", "false"),
                new XElement("BankTotals", "null"),
                new XElement("Ticket", "null"),
                new XElement("AvsResultCode", ok ? "Y" : "null"),
                new XElement("CvdResultCode", ok ? "1M" : "null"),
                new XElement("RecurSuccess", "null"))).ToString());
        }
    }
}
