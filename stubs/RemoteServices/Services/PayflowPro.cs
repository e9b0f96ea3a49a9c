// Stands in for PayPal Payflow Pro (https://pilot-payflowpro.paypal.com and
// https://payflowpro.paypal.com): name-value pairs in (TRXTYPE A/S/D/C/V, ACCT, AMT, ORIGID),
// name-value pairs out (RESULT 0 = approved, 12 = declined, PNREF names the transaction,
// RESPMSG, AUTHCODE, AVSADDR, AVSZIP, CVV2MATCH). Called by PayflowProPaymentProcessor.
namespace RemoteServices.Services
{
    using System.Web;

    public sealed class PayflowPro : Service
    {
        protected override string[] Hosts => new[] { "pilot-payflowpro.paypal.com", "payflowpro.paypal.com" };

        public override Response Answer(Request request)
        {
            if (request.Path != "/") return null;
            // USER, VENDOR, PARTNER and PWD are never read, so any request is processed, unlike
            // Payflow Pro, which refuses a request that fails authentication.
            var form = request.Form;
            decimal amount = Book.Amount(form["AMT"]);
            string original = form["ORIGID"];
            string error;
            switch (form["TRXTYPE"])
            {
                case "A":
                case "S":
                    Transaction t = Book.Charge(form["ACCT"], amount, form["TRXTYPE"] == "S");
                    return t == null
                        ? Reply("12", "Declined", Book.NewId("P"), "")
                        : Reply("0", "Approved", t.Id, "&AUTHCODE=" + t.AuthCode + "&AVSADDR=Y&AVSZIP=Y&CVV2MATCH=Y");
                case "D": error = Book.Capture(original, amount); break;
                case "C": error = Book.Refund(original, amount); break;
                case "V": error = Book.Void(original); break;
                default: return Reply("1", "User authentication failed or invalid TRXTYPE", "", "");
            }
            return error == null ? Reply("0", "Approved", Book.NewId("P"), "") : Reply("19", "Original transaction ID not found: " + error, "", "");
        }

        static Response Reply(string result, string message, string pnref, string more)
        {
            return Response.Form("RESULT=" + result + "&PNREF=" + pnref + "&RESPMSG=" + HttpUtility.UrlEncode(message) + more);
        }
    }
}
