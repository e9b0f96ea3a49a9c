// Stands in for the Sage Payment Solutions REST API (https://api.ppe.sagepm.uk/rest/v1/transactions/):
// JSON in, flat JSON out ({"status":"PASSED"|"FAILED","statusCode":<approval code>,
// "statusMessage","paymentNumber":<transaction>,...}); errors answer 400 with errorName and
// errorMessage. POST transactions/ authorizes, capture/{code}, refund/{paymentNumber} and
// cancel/{code} follow up. Called by 058 SageDirectProcessor.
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
            if (!request.Path.StartsWith(Root) || request.Method != "POST") return null;
            var json = new JavaScriptSerializer();
            var body = string.IsNullOrEmpty(request.Body) ? new Dictionary<string, object>() : json.Deserialize<Dictionary<string, object>>(request.Body);
            string[] parts = request.Path.Substring(Root.Length).Split('/');
            Dictionary<string, object> transaction = body.TryGetValue("transaction", out object tx) ? (Dictionary<string, object>)tx : new Dictionary<string, object>();
            string error;
            switch (parts[0])
            {
                case "":
                    var card = transaction.TryGetValue("card", out object c) && c != null ? (Dictionary<string, object>)c : null;
                    var amounts = (Dictionary<string, object>)transaction["amounts"];
                    Transaction t = Book.Charge((string)card?["number"], Book.Amount(amounts["amount"].ToString()), false);
                    return Json(json, t == null ? "FAILED" : "PASSED", t?.AuthCode ?? "D", t == null ? "DECLINED" : "APPROVED", t?.Id ?? Book.NewId());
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
                ? Json(json, "PASSED", found.AuthCode, "APPROVED", found.Id)
                : Response.Json(json.Serialize(new { errorName = "InvalidRequest", errorMessage = error }), 400);
        }

        static Response Json(JavaScriptSerializer json, string status, string code, string message, string number)
        {
            return Response.Json(json.Serialize(new Dictionary<string, string>
            {
                { "status", status }, { "statusCode", code }, { "statusMessage", message }, { "paymentNumber", number },
                { "reference", number }, { "cvvResult", status == "PASSED" ? "Y" : "N" }, { "avsResult", status == "PASSED" ? "Y" : "N" },
            }));
        }
    }
}
