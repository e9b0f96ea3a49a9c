// Stands in for the eWAY XML gateway (https://nz.ewaygateway.com/Request and /RefundRequest):
// XML <ewaygateway> in, XML <ewayResponse> out (ewayTrxnStatus True = approved). Called by
// eWayDirectPaymentProcessor. /Request with a card number is a payment (charged at once);
// with an approval code it completes (no amount) or voids (with an amount) that payment.
namespace RemoteServices.Services
{
    using System.Xml.Linq;

    public sealed class eWay : Service
    {
        protected override string[] Hosts => new[] { "nz.ewaygateway.com" };

        public override Response Answer(Request request)
        {
            if (request.Path != "/Request" && request.Path != "/RefundRequest") return null;
            XElement x = XElement.Parse(request.Body);
            string F(string name) => (string)x.Element(name);
            decimal amount = Book.Amount(F("ewayTotalAmount")) / 100m;
            if (request.Path == "/RefundRequest")
            {
                string refundError = Book.Refund(F("ewayOriginalTrxnNumber"), amount);
                return Reply(refundError == null, refundError ?? "00,Transaction Approved", F("ewayOriginalTrxnNumber"), "", amount);
            }
            if (!string.IsNullOrEmpty(F("ewayCardNumber")))
            {
                Transaction t = Book.Charge(F("ewayCardNumber"), amount, true);
                return t == null ? Reply(false, "05,Do Not Honour", Book.NewId(), "", amount) : Reply(true, "00,Transaction Approved", t.Id, t.AuthCode, amount);
            }
            Transaction found = Book.Find(t => t.AuthCode == F("ewayAuthCode"));
            string error = found == null ? "unknown approval code" : F("ewayTotalAmount") == null ? Book.Capture(found.Id, 0) : Book.Void(found.Id);
            return Reply(error == null, error ?? "00,Transaction Approved", found?.Id ?? string.Empty, F("ewayAuthCode"), amount);
        }

        static Response Reply(bool ok, string message, string id, string authCode, decimal amount)
        {
            return Response.Xml(new XElement("ewayResponse",
                new XElement("ewayTrxnStatus", ok ? "True" : "False"),
                new XElement("ewayTrxnNumber", id),
                new XElement("ewayTrxnReference", id),
                new XElement("ewayAuthCode", authCode),
                new XElement("ewayReturnAmount", ((int)(amount * 100)).ToString()),
                new XElement("ewayTrxnError", message)).ToString());
        }
    }
}
