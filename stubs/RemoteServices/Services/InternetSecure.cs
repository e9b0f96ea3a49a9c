// Stands in for the InternetSecure gateway (/api/transact.php and /void_response/index.php, test
// and live hosts): form fields in (transaction = XML <transaction>, request_id, token), XML
// <response> out (result 1 = approved, 2 = declined). Called by InternetSecureProcessor.
// A follow-up names its transaction by transaction_id; an unknown id or an amount that is no number is refused.
namespace RemoteServices.Services
{
    using System.Xml.Linq;

    public sealed class InternetSecure : Service
    {
        protected override string[] Hosts => new[] { "www.isecuregateway.com", "gateway.isecure.net" };

        public override Response Answer(Request request)
        {
            if (request.Path != "/api/transact.php" && request.Path != "/void_response/index.php") return null;
            var form = request.Form;
            XElement txn = XElement.Parse(form["transaction"]);
            string F(string name) => (string)txn.Element(name) ?? string.Empty;
            decimal amount = Book.Amount(F("amount"));
            string type = F("transaction_type");
            if (amount <= 0 && type != "V")
            {
                return Reply("2", "Invalid amount", form["request_id"], "", "");
            }
            if (request.Path.StartsWith("/void_response") && type != "V")
            {
                return Reply("99", "Only voids are taken here", form["request_id"], "", "");
            }
            if (type == "A" || type == "S")
            {
                Transaction t = Book.Charge(F("cc_number"), amount, type == "S");
                return t == null
                    ? Reply("2", "Declined", form["request_id"], Book.NewId(), "")
                    : Reply("1", "Approved", form["request_id"], t.Id, "T" + t.Id);
            }
            string id = F("transaction_id");
            string error;
            switch (type)
            {
                case "C": error = Book.Capture(id, amount); break;
                case "R": error = Book.Refund(id, amount); break;
                case "V": error = Book.Void(id); break;
                default: return Reply("99", "Invalid transaction_type", form["request_id"], "", "");
            }
            return error == null ? Reply("1", "Approved", form["request_id"], id, "T" + id) : Reply("2", error, form["request_id"], id, "");
        }

        static Response Reply(string result, string text, string requestId, string id, string token)
        {
            return Response.Xml(new XDocument(new XElement("response",
                new XElement("result", result),
                new XElement("result_text", text),
                new XElement("request_id", requestId ?? string.Empty),
                new XElement("transaction_id", id),
                new XElement("token", token),
                new XElement("avs_response", result == "1" ? "Y" : "N"),
                new XElement("cvv_result", result == "1" ? "M" : "N"))).ToString());
        }
    }
}
