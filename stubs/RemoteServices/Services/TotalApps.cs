// Stands in for the Total Processing API (https://api.totalprocessing.com): form fields in
// (path, paymentType PA/DB/CP/RV/RF, id, card.*), query string out (result 000.000.000 =
// approved). Called by TotalAppsDirectPostProcessor; path /v1/registrations keeps cards.
namespace RemoteServices.Services
{
    using System.Collections.Specialized;
    using System.Linq;
    using System.Web;

    /// <summary>
    /// Answers each form post from Book's in-memory ledger. Registration posts store a card, or
    /// delete one when no card number is sent. PA and DB authorize or charge a card given directly
    /// or a stored one, CP, RF and RV act on an earlier id, and any other paymentType is refused.
    /// </summary>
    public sealed class TotalApps : Service
    {
        protected override string[] Hosts => new[] { "api.totalprocessing.com" };

        public override Response Answer(Request request)
        {
            NameValueCollection form = request.Form;
            decimal amount = Book.Amount(form["amount"]);
            if (form["path"] == "/v1/registrations")
            {
                if (form["card.number"] != null)
                {
                    return Reply("000.000.000", "Request successfully processed", Book.Store(form["id"], form["card.number"]));
                }
                return Book.Forget(form["id"]) ? Reply("000.000.000", "Request successfully processed", form["id"]) : Reply("700.400.000", "registration not found", form["id"]);
            }
            string error;
            switch (form["paymentType"])
            {
                case "PA":
                case "DB":
                    string card = form["registrationId"] != null ? Book.Stored(form["registrationId"]) : form["card.number"];
                    Transaction t = Book.Charge(card, amount, form["paymentType"] == "DB");
                    return t == null
                        ? Reply("800.100.151", "transaction declined (invalid card)", Book.NewId())
                        : Reply("000.000.000", "Request successfully processed", t.Id, "&authCode=" + t.AuthCode + "&avsResponse=Y&card.cvvResponse=M");
                case "CP": error = Book.Capture(form["id"], amount); break;
                case "RF": error = Book.Refund(form["id"], amount); break;
                case "RV": error = Book.Void(form["id"]); break;
                default: return Reply("200.300.404", "invalid or missing parameter paymentType", "");
            }
            return error == null ? Reply("000.000.000", "Request successfully processed", form["id"]) : Reply("700.400.100", error, form["id"]);
        }

        static Response Reply(string result, string description, string id, string more = "")
        {
            return Response.Form("result=" + result + "&result.description=" + HttpUtility.UrlEncode(description) + "&id=" + HttpUtility.UrlEncode(id ?? string.Empty) + more);
        }
    }
}
