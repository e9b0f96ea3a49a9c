// Stands in for a hosted payment page gateway of the kind CustomHostedProcessor is set up for
// (its gateway URL is a setting; the stand-in answers it at https://hosted-gateway.example/payment):
// the invoke request (GET query or POST form: payport_username, payport_password, payment_amount,
// bank_purchase_number, response_url_success, response_url_fail, ...) answers a query string
// (result=Success&redirect_url=..., or status=Gateway_Configuration_Error /
// Transaction_Request_Error with reason). The hosted page (/pay?session=..., field card) charges
// the card by the decline rule and sends the buyer to response_url_success or response_url_fail
// with result (Approved/Declined), merchantReferenceNumber (the bank_purchase_number),
// authorisationReference, receiptReference, responseCode, responseMessage, cardScheme and the
// passphrase; the stand-in's merchant accounts use their password as that passphrase.
namespace RemoteServices.Services
{
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Web;

    public sealed class CustomHosted : Service
    {
        static readonly Dictionary<string, NameValueCollection> sessions = new Dictionary<string, NameValueCollection>();

        protected override string[] Hosts => new[] { "hosted-gateway.example" };

        public override Response Answer(Request request)
        {
            NameValueCollection fields = request.Method == "POST" ? request.Form : request.Query;
            if (request.Path == "/payment")
            {
                if (string.IsNullOrEmpty(fields["payport_username"]) || string.IsNullOrEmpty(fields["payport_password"]))
                    return Response.Form("result=Failure&status=Gateway_Configuration_Error&reason=" + HttpUtility.UrlEncode("Unknown merchant"));
                if (Book.Amount(fields["payment_amount"]) <= 0 || string.IsNullOrEmpty(fields["response_url_success"]))
                    return Response.Form("result=Failure&status=Transaction_Request_Error&reason=" + HttpUtility.UrlEncode("Invalid amount or return URL"));
                string id = Book.NewId("S");
                lock (sessions) sessions[id] = fields;
                return Response.Form("result=Success&status=Success&reason=&redirect_url=" + HttpUtility.UrlEncode("https://hosted-gateway.example/pay?session=" + id));
            }
            if (request.Path == "/pay")
            {
                NameValueCollection s;
                lock (sessions)
                {
                    if (!sessions.TryGetValue(request.Query["session"] ?? string.Empty, out s)) return Response.Text(404, "unknown session");
                    sessions.Remove(request.Query["session"]);
                }
                Transaction t = Book.Charge(fields["card"], Book.Amount(s["payment_amount"]), true);
                string back = "result=" + (t == null ? "Declined" : "Approved")
                    + "&merchantReferenceNumber=" + HttpUtility.UrlEncode(s["bank_purchase_number"])
                    + "&authorisationReference=" + (t?.Id ?? string.Empty) + "&receiptReference=" + (t?.AuthCode ?? string.Empty)
                    + "&responseCode=" + (t == null ? "05" : "00") + "&responseMessage=" + (t == null ? "Declined" : "Approved")
                    + "&cardScheme=" + ((fields["card"] ?? string.Empty).StartsWith("4") ? "VISA" : "MASTERCARD")
                    + "&passphrase=" + HttpUtility.UrlEncode(s["payport_password"]);
                string url = t == null ? s["response_url_fail"] ?? s["response_url_success"] : s["response_url_success"];
                return Response.Redirect(url + (url.Contains("?") ? "&" : "?") + back);
            }
            return null;
        }
    }
}
