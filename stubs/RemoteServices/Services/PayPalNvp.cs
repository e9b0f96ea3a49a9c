// Stands in for the PayPal NVP API (POST /nvp, METHOD=DoDirectPayment|DoCapture|DoVoid|
// RefundTransaction with USER/PWD/SIGNATURE, name=value pairs out: ACK=Success|Failure,
// TRANSACTIONID, AVSCODE, CVV2MATCH, L_ERRORCODE0, L_LONGMESSAGE0). A declined card answers
// error 15005 (processor decline). Called by DirectPaymentProcessor.
namespace RemoteServices.Services
{
    using System.Collections.Specialized;
    using System.Web;

    public sealed class PayPalNvp : Service
    {
        protected override string[] Hosts => new[] { "api-3t.sandbox.paypal.com", "api-3t.paypal.com" };

        public override Response Answer(Request request)
        {
            if (request.Path != "/nvp") return null;
            NameValueCollection form = request.Form;
            // Only USER and PWD are checked, and only for being non-empty, while SIGNATURE is
            // never read, unlike PayPal, which refuses credentials that do not match an account.
            if (string.IsNullOrEmpty(form["USER"]) || string.IsNullOrEmpty(form["PWD"]))
            {
                return Failure("10002", "Security header is not valid");
            }
            decimal amount = Book.Amount(form["AMT"]);
            string error;
            switch (form["METHOD"])
            {
                case "DoDirectPayment":
                    Transaction t = Book.Charge(form["ACCT"], amount, form["PAYMENTACTION"] == "Sale");
                    return t == null
                        ? Failure("15005", "This transaction was declined by the processor.")
                        : Success("&TRANSACTIONID=" + t.Id + "&AMT=" + form["AMT"] + "&AVSCODE=Y&CVV2MATCH=M");
                case "DoCapture":
                    error = Book.Capture(form["AUTHORIZATIONID"], amount);
                    return error == null ? Success("&AUTHORIZATIONID=" + form["AUTHORIZATIONID"] + "&TRANSACTIONID=" + Book.Find(form["AUTHORIZATIONID"]).Id) : Failure("10602", error);
                case "DoVoid":
                    error = Book.Void(form["AUTHORIZATIONID"]);
                    return error == null ? Success("&AUTHORIZATIONID=" + form["AUTHORIZATIONID"]) : Failure("10602", error);
                case "RefundTransaction":
                    error = Book.Refund(form["TRANSACTIONID"], form["REFUNDTYPE"] == "Full" ? 0 : amount);
                    return error == null ? Success("&REFUNDTRANSACTIONID=" + Book.NewId("R") + "&GROSSREFUNDAMT=" + form["AMT"]) : Failure("10009", error);
            }
            return Failure("81002", "Unspecified Method");
        }

        static Response Success(string more)
        {
            return Response.Form("ACK=Success&TIMESTAMP=" + HttpUtility.UrlEncode(System.DateTime.UtcNow.ToString("s") + "Z") + "&CORRELATIONID=" + Book.NewId("c") + "&VERSION=56.0" + more);
        }

        static Response Failure(string code, string message)
        {
            return Response.Form("ACK=Failure&L_ERRORCODE0=" + code + "&L_SHORTMESSAGE0=" + HttpUtility.UrlEncode(message) + "&L_LONGMESSAGE0=" + HttpUtility.UrlEncode(message) + "&L_SEVERITYCODE0=Error&VERSION=56.0");
        }
    }
}
