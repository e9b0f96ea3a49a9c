// Stands in for the Cardstream direct gateway (https://gateway.cardstream.com/direct/): form
// fields in (action, amount in minor units, cardNumber, xref, signature), query string out
// (responseCode 0 = approved, 5 = declined; xref names the transaction). Called by
// CardstreamDirectProcessor. Stored cards: action 76 keeps the card and answers its payID.
namespace RemoteServices.Services
{
    using System.Collections.Specialized;
    using System.Linq;
    using System.Web;

    public sealed class Cardstream : Service
    {
        protected override string[] Hosts => new[] { "gateway.cardstream.com" };

        public override Response Answer(Request request)
        {
            if (!request.Path.StartsWith("/direct")) return null;
            // No field other than those read below is checked, so a wrong merchantID or signature
            // is accepted, while the real gateway refuses a request whose signature does not
            // match.
            NameValueCollection form = request.Form;
            decimal amount = Book.Amount(form["amount"]) / 100m;
            NameValueCollection reply = new NameValueCollection();
            reply["action"] = form["action"];
            reply["transactionUnique"] = form["guID"] ?? string.Empty;
            string error;
            switch (form["action"])
            {
                case "SALE":
                case "PREAUTH":
                    string card = form["paymentNumber"] != null ? Book.Stored(form["paymentNumber"]) : form["cardNumber"];
                    Transaction t = Book.Charge(card, amount, form["action"] == "SALE");
                    if (t == null) return Reply(reply, "5", "CARD DECLINED", Book.NewId());
                    reply["authCode"] = t.AuthCode;
                    reply["cv2Check"] = "ALL MATCH";
                    reply["addressCheck"] = "ALL MATCH";
                    reply["postcodeCheck"] = "ALL MATCH";
                    return Reply(reply, "0", "AUTHCODE:" + t.AuthCode, t.Id);
                case "76":
                    reply["payID"] = Book.Store(null, form["cardNumber"]);
                    return Reply(reply, "0", "CARD STORED", "");
                case "CAPTURE":
                case "ESALE_QUERY":
                    error = Book.Capture(form["xref"], amount);
                    break;
                case "REFUND":
                case "REFUND_SALE":
                    error = Book.Refund(form["xref"], amount);
                    break;
                case "CANCEL":
                    error = Book.Void(form["xref"]);
                    break;
                default:
                    return Reply(reply, "66", "INVALID ACTION", form["xref"]);
            }
            return error == null ? Reply(reply, "0", "SUCCESS", form["xref"]) : Reply(reply, "65535", error.ToUpperInvariant(), form["xref"]);
        }

        static Response Reply(NameValueCollection reply, string code, string message, string xref)
        {
            reply["responseCode"] = code;
            reply["responseMessage"] = message;
            reply["xref"] = xref ?? string.Empty;
            return Response.Form(string.Join("&", reply.AllKeys.Select(k => k + "=" + HttpUtility.UrlEncode(reply[k]))));
        }
    }
}
