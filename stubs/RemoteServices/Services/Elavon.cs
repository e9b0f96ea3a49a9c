// Stands in for the Elavon Virtual Merchant gateway (process.do, demo and live): XML <txn> in,
// XML <txn> out (ssl_result 0 = approved). Called by ElavonVirtualMerchantProcessor.
namespace RemoteServices.Services
{
    using System.Xml.Linq;

    public sealed class Elavon : Service
    {
        protected override string[] Hosts => new[] { "demo.myvirtualmerchant.com", "www.myvirtualmerchant.com" };

        public override Response Answer(Request request)
        {
            if (!request.Path.EndsWith("/process.do")) return null;
            // The merchant fields (ssl_merchant_id, ssl_user_id, ssl_pin) are never read, so any
            // credentials are accepted, whereas the real gateway refuses a transaction whose
            // credentials are wrong.
            XElement txn = XElement.Parse(request.Body);
            string F(string name) => (string)txn.Element(name);
            decimal amount = Book.Amount(F("ssl_amount"));
            string card = F("ssl_card_number");
            Transaction t;
            string error;
            switch ((F("ssl_transaction_type") ?? string.Empty).ToLowerInvariant())
            {
                case "authonly":
                case "ccauthonly":
                case "ccsale":
                    t = Book.Charge(card, amount, F("ssl_transaction_type").ToLowerInvariant() == "ccsale");
                    return t == null ? Reply("1", "DECLINED", Book.NewId(), "") : Reply("0", "APPROVAL", t.Id, t.AuthCode);
                case "cccomplete":
                    // A completion is matched by the approval code of the authorization.
                    t = Book.Find(x => x.AuthCode == F("ssl_approval_code"));
                    error = t == null ? "unknown approval code" : Book.Capture(t.Id, amount);
                    return error == null ? Reply("0", "APPROVAL", t.Id, t.AuthCode) : Error("5040", error);
                case "cccredit":
                    // A credit names the card: it returns money charged to that card before.
                    t = Book.Find(x => x.Card == card && x.Captured - x.Refunded >= amount && !x.Voided);
                    error = t == null ? "no charge on this card to credit" : Book.Refund(t.Id, amount);
                    return error == null ? Reply("0", "APPROVAL", Book.NewId(), t.AuthCode) : Error("5040", error);
                case "ccvoid":
                    error = Book.Void(F("ssl_txn_id"));
                    return error == null ? Reply("0", "APPROVAL", F("ssl_txn_id"), "") : Error("5040", error);
                default:
                    return Error("5000", "invalid ssl_transaction_type");
            }
        }

        static Response Reply(string result, string message, string id, string approval)
        {
            return Response.Xml(new XElement("txn",
                new XElement("ssl_result", result),
                new XElement("ssl_result_message", message),
                new XElement("ssl_txn_id", id),
                new XElement("ssl_approval_code", approval),
                new XElement("ssl_avs_response", result == "0" ? "Y" : "N"),
                new XElement("ssl_cvv2_response", result == "0" ? "M" : "N")).ToString());
        }

        static Response Error(string code, string message)
        {
            return Response.Xml(new XElement("txn",
                new XElement("errorCode", code),
                new XElement("errorName", "Invalid request"),
                new XElement("errorMessage", message),
                new XElement("ssl_result_message", message)).ToString());
        }
    }
}
