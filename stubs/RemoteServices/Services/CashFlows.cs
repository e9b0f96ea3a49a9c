// Stands in for the CashFlows remote API (the processor names https://gateway.example/remote):
// form fields in (transaction_method sale/refund, accountnumber, amount,
// cashflows_payment_number), one pipe-delimited line out: status (0 = approved, 1 = declined,
// U = unavailable) | payment number | CVV/address/postcode checks | invoice id | reference.
// Called by CashFlowsRemoteAPIProcessor.
namespace RemoteServices.Services
{
    public sealed class CashFlows : Service
    {
        protected override string[] Hosts => new[] { "gateway.example" };

        public override Response Answer(Request request)
        {
            if (request.Path != "/remote") return null;
            var form = request.Form;
            decimal amount = Book.Amount(form["amount"]);
            switch (form["transaction_method"])
            {
                case "sale":
                    Transaction t = Book.Charge(form["accountnumber"], amount, true);
                    return t == null ? Line("1", Book.NewId(), "000", form["merchant_reference"]) : Line("0", t.Id, "222", form["merchant_reference"]);
                case "refund":
                    string error = Book.Refund(form["cashflows_payment_number"], amount);
                    return Line(error == null ? "0" : "1", form["cashflows_payment_number"] ?? string.Empty, "000", string.Empty);
                default:
                    return Line("1", string.Empty, "000", string.Empty);
            }
        }

        static Response Line(string status, string id, string checks, string invoice)
        {
            return Response.Text(200, string.Join("|", status, id, checks, invoice ?? string.Empty, Book.NewId("R")));
        }
    }
}
