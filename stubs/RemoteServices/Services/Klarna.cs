// Stands in for the Klarna Payments API (JSON, basic auth): POST /payments/v1/sessions opens a
// session and hands out its client_token with the payment method categories; POST
// /payments/v1/authorizations/{authorization_token}/order places the order. The authorization token
// comes from Klarna's widget in the browser, which has no stand-in: the client token the session
// handed out is accepted in its place. An order is declined by the decline rule on the amount
// (order_amount in minor units), answering 400 with error_messages. Called by
// KlarnaPaymentsProcessor.
namespace RemoteServices.Services
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Web.Script.Serialization;

    public sealed class Klarna : Service
    {
        static readonly HashSet<string> tokens = new HashSet<string>();

        protected override string[] Hosts => new[] { "api.playground.klarna.com", "api.klarna.com" };

        public override Response Answer(Request request)
        {
            var json = new JavaScriptSerializer();
            if (request.BasicUser == null) return Response.Json(json.Serialize(new { error_code = "UNAUTHORIZED", error_messages = new[] { "Authentication required" } }), 401);
            var body = json.Deserialize<Dictionary<string, object>>(request.Body);
            if (request.Path == "/payments/v1/sessions")
            {
                string token = "klarna-client-" + Book.NewId();
                lock (tokens) tokens.Add(token);
                return Response.Json(json.Serialize(new
                {
                    session_id = Book.NewId("S"),
                    client_token = token,
                    payment_method_categories = new[] { "pay_later", "pay_over_time" }.Select(id => new { identifier = id, name = id == "pay_later" ? "Pay later" : "Financing", asset_urls = new { descriptive = "", standard = "" } }),
                }));
            }
            string[] parts = request.Path.Split('/');
            if (parts.Length == 6 && parts[3] == "authorizations" && parts[5] == "order")
            {
                bool known;
                lock (tokens) known = tokens.Remove(parts[4]);
                decimal amount = System.Convert.ToDecimal(body["order_amount"]) / 100m;
                if (!known) return Response.Json(json.Serialize(new { error_code = "NOT_FOUND", error_messages = new[] { "Invalid authorization token" } }), 404);
                Transaction t = Book.Charge(parts[4], amount, false);
                if (t == null) return Response.Json(json.Serialize(new { error_code = "NOT_APPROVED", error_messages = new[] { "Payment method not approved" } }), 400);
                var urls = body.TryGetValue("merchant_urls", out object u) ? (Dictionary<string, object>)u : new Dictionary<string, object>();
                string confirmation = urls.TryGetValue("confirmation", out object c) ? (string)c : null;
                return Response.Json(json.Serialize(new
                {
                    order_id = t.Id,
                    redirect_url = confirmation == null ? null : confirmation + (confirmation.Contains("?") ? "&" : "?") + "order_id=" + t.Id,
                    fraud_status = "ACCEPTED",
                    authorized_payment_method_type = "invoice",
                    payment_method_reference = new { identifier = t.AuthCode },
                }));
            }
            return null;
        }
    }
}
