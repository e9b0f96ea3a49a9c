// Stands in for the Sage Payment Solutions REST API (https://api.ppe.sagepm.uk/rest/v1/transactions/):
// JSON in, flat JSON out ({"status":"PASSED"|"FAILED","statusCode":<approval code>,
// "statusMessage","paymentNumber":<transaction>,...}, with the card's last four digits as a nested
// paymentMethod object when includePaymentMethod=true); errors answer 400 with errorName and
// errorMessage. POST transactions/ authorizes, capture/{paymentNumber}, refund/{paymentNumber} and
// cancel/{paymentNumber} follow up. The card vault: POST payment_methods/card stores a card
// (vaultResponse status PASSED, data = its payment number), PUT payment_methods/card/{number}
// replaces it (UPDATED), DELETE removes it (DELETED); a charge with vault {paymentNumber,
// operation Read} takes the stored card. Called by SageDirectProcessor.
namespace RemoteServices.Services
{
    using System.Collections.Generic;
    using System.Web.Script.Serialization;

    public sealed class Sage : Service
    {
        const string Root = "/rest/v1/transactions/";

        protected override string[] Hosts => new[] { "api.ppe.sagepm.uk" };

        public override Response Answer(Request request)
        {
            if (!request.Path.StartsWith(Root)) return null;
            var json = new JavaScriptSerializer();
            var body = string.IsNullOrEmpty(request.Body) ? new Dictionary<string, object>() : json.Deserialize<Dictionary<string, object>>(request.Body);
            string[] parts = request.Path.Substring(Root.Length).Split('/');
            if (parts[0] == "payment_methods" && parts.Length > 1 && parts[1] == "card")
            {
                return Vault(json, request.Method, parts.Length > 2 ? parts[2] : null, body.TryGetValue("card", out object vc) ? vc as Dictionary<string, object> : null);
            }
            if (request.Method != "POST") return null;
            Dictionary<string, object> transaction = body.TryGetValue("transaction", out object tx) ? (Dictionary<string, object>)tx : new Dictionary<string, object>();
            string error;
            switch (parts[0])
            {
                case "":
                    var card = transaction.TryGetValue("card", out object c) && c != null ? (Dictionary<string, object>)c : null;
                    var amounts = (Dictionary<string, object>)transaction["amounts"];
                    var vault = body.TryGetValue("vault", out object v) ? v as Dictionary<string, object> : null;
                    string number = card != null ? (string)card["number"] : Book.Stored(vault?["paymentNumber"] as string);
                    Transaction t = number == null ? null : Book.Charge(number, Book.Amount(amounts["amount"].ToString()), false);
                    var reply = Fields(t == null ? "FAILED" : "PASSED", t?.AuthCode ?? "D", t == null ? "DECLINED" : "APPROVED", t?.Id ?? Book.NewId());
                    if (request.Query["includePaymentMethod"] == "true" && number != null) reply["paymentMethod"] = new Dictionary<string, object> { { "lastFour", number.Substring(number.Length - 4) } };
                    return Response.Json(json.Serialize(reply));
                case "capture":
                    error = Book.Capture(parts[1], Book.Amount(transaction.TryGetValue("amount", out object a) ? a.ToString() : "0"));
                    break;
                case "refund":
                    error = Book.Refund(parts[1], Book.Amount(body.TryGetValue("total", out object total) ? total.ToString() : "0"));
                    break;
                case "cancel":
                    error = Book.Void(parts[1]);
                    break;
                default:
                    return null;
            }
            Transaction found = Book.Find(parts[1]);
            return error == null
                ? Response.Json(json.Serialize(Fields("PASSED", found.AuthCode, "APPROVED", found.Id)))
                : Response.Json(json.Serialize(new { errorName = "InvalidRequest", errorMessage = error }), 400);
        }

        static Response Vault(JavaScriptSerializer json, string method, string number, Dictionary<string, object> card)
        {
            string status = null;
            if (method == "POST" && number == null && card != null)
            {
                number = Book.Store(null, (string)card["number"]);
                status = "PASSED";
            }
            else if (method == "PUT" && card != null && Book.Stored(number) != null)
            {
                Book.Store(number, (string)card["number"]);
                status = "UPDATED";
            }
            else if (method == "DELETE" && Book.Forget(number))
            {
                status = "DELETED";
            }
            return status == null
                ? Response.Json(json.Serialize(new { errorName = "InvalidRequest", errorMessage = "no such stored card or request" }), 400)
                : Response.Json(json.Serialize(new { vaultResponse = new { status, data = number } }));
        }

        static Dictionary<string, object> Fields(string status, string code, string message, string number)
        {
            return new Dictionary<string, object>
            {
                { "status", status }, { "statusCode", code }, { "statusMessage", message }, { "paymentNumber", number },
                { "reference", number }, { "cvvResult", status == "PASSED" ? "Y" : "N" }, { "avsResult", status == "PASSED" ? "Y" : "N" },
            };
        }
    }
}
