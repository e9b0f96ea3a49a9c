// Stands in for the Peach Payments XML Integrator (POST /xml, form field load=<postxml>, answer
// <response><transaction token=..><identification>..</identification><processing><result>ACK|NOK
// </result><description>..</description><resultDetails>..</resultDetails></processing>
// </transaction></response>). Payment codes: CC.PA authorizes, CC.DB debits, CC.CP captures,
// CC.RF refunds and CC.RV reverses the transaction named by reference/retrievalReferenceNumber;
// paymentType RG registers a card (paymentToken) or deletes/updates the one named. Called by
// PeachXmlIntegratorProcessor.
namespace RemoteServices.Services
{
    using System.Xml.Linq;

    public sealed class Peach : Service
    {
        protected override string[] Hosts => new[] { "testsecure.peachpayments.com", "secure.peachpayments.com" };

        public override Response Answer(Request request)
        {
            if (request.Path != "/xml") return null;
            // The sender and user login in the request are never checked here, unlike Peach
            // Payments, which refuses a request with unknown credentials.
            XElement tx = XElement.Parse(request.Form["load"]).Element("transaction");
            string code = (string)tx.Element("payment")?.Attribute("code") ?? "RG";
            decimal amount = Book.Amount((string)tx.Element("payment")?.Element("presentation")?.Element("amount"));
            XElement funds = tx.Element("sourceOfFunds");
            string reference = (string)tx.Element("reference")?.Element("retrievalReferenceNumber");
            string token = (string)tx.Element("identification")?.Element("paymentToken");
            string error = null;
            Transaction t = null;
            switch (code)
            {
                case "RG":
                    if (funds == null)
                    {
                        error = Book.Forget(token) ? null : "unknown registration";
                    }
                    else
                    {
                        token = Book.Store(token, (string)funds.Element("number"));
                    }
                    return Reply(error, null, token, "RG");
                case "CC.PA":
                case "CC.DB":
                    string card = funds?.Attribute("paymentToken") != null ? Book.Stored((string)funds.Attribute("paymentToken")) : (string)funds?.Element("number");
                    t = Book.Charge(card, amount, code == "CC.DB");
                    return Reply(t == null ? "transaction declined (card or amount refused)" : null, t, null, code);
                case "CC.CP": error = Book.Capture(reference, amount); break;
                case "CC.RF": error = Book.Refund(reference, amount); break;
                case "CC.RV": error = Book.Void(reference); break;
                default: error = "invalid payment code " + code; break;
            }
            return Reply(error, Book.Find(reference), null, code);
        }

        static Response Reply(string error, Transaction t, string token, string code)
        {
            string uniqueId = Book.NewId("P");
            return Response.Xml(new XElement("response",
                new XElement("transaction", new XAttribute("mode", "TEST"), new XAttribute("token", uniqueId),
                    new XElement("identification", new XElement("uniqueId", uniqueId), new XElement("paymentToken", new XElement("registrationId", token ?? string.Empty))),
                    new XElement("processing", new XAttribute("code", code + (error == null ? ".90.00" : ".70.00")),
                        new XElement("result", error == null ? "ACK" : "NOK"),
                        new XElement("description", error ?? "Successful Processing"),
                        new XElement("resultDetails",
                            new XElement("authCode", t?.AuthCode ?? string.Empty),
                            new XElement("retrievalReferenceNumber", t?.AuthCode ?? string.Empty),
                            new XElement("transactionId", t?.Id ?? uniqueId))))).ToString());
        }
    }
}
