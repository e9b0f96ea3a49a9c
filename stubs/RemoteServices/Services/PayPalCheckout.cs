// Stands in for the PayPal REST API as PayPal Checkout uses it (api.sandbox.paypal.com,
// api.paypal.com; JSON): POST /v1/oauth2/token (client id and secret as basic credential) hands
// out a bearer token; POST /v1/checkout/orders makes an order (status PAYER_ACTION_REQUIRED, an
// "approve" link to the buyer's page); the buyer's page (www.sandbox.paypal.com or
// www.paypal.com /checkoutnow?token=..., field card) authorizes the amount by the decline rule and
// sends the buyer to return_url (or cancel_url when declined) with token and PayerID;
// POST /v2/checkout/orders/{id}/capture completes an approved order and names its authorization;
// POST /v2/payments/authorizations/{id}/capture captures it. Errors answer 401/422 with name and
// message. Called by PayPalCheckoutProcessor.
namespace RemoteServices.Services
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Web.Script.Serialization;

    public sealed class PayPalCheckout : Service
    {
        sealed class Order
        {
            public string Id, Currency, ReferenceId, ReturnUrl, CancelUrl, Authorization;
            public decimal Amount;
            public bool Completed;
        }

        static readonly HashSet<string> tokens = new HashSet<string>();
        static readonly Dictionary<string, Order> orders = new Dictionary<string, Order>();

        protected override string[] Hosts => new[] { "api.sandbox.paypal.com", "api.paypal.com", "www.sandbox.paypal.com", "www.paypal.com" };

        public override Response Answer(Request request)
        {
            var json = new JavaScriptSerializer();
            string[] parts = request.Path.Trim('/').Split('/');
            if (request.Url.Host.StartsWith("www.")) return request.Path == "/checkoutnow" ? Approve(request.Query["token"], request.Form["card"] ?? request.Query["card"]) : null;
            if (request.Path == "/v1/oauth2/token")
            {
                // Only the presence of a client id is checked and the secret is never compared,
                // unlike PayPal, which answers 401 invalid_client to wrong credentials.
                if (string.IsNullOrEmpty(request.BasicUser)) return Error(json, 401, "invalid_client", "Client Authentication failed");
                string token = "A21" + Guid.NewGuid().ToString("N");
                // Tokens are never expired here, although the reply states expires_in.
                lock (tokens) tokens.Add(token);
                return Response.Json(json.Serialize(new { scope = "https://uri.paypal.com/services/payments/payment", access_token = token, token_type = "Bearer", app_id = "APP-" + request.BasicUser, expires_in = 32400, nonce = Guid.NewGuid().ToString("N") }));
            }
            string auth = request.Header("Authorization") ?? string.Empty;
            bool known;
            lock (tokens) known = auth.StartsWith("Bearer ") && tokens.Contains(auth.Substring(7));
            if (!known) return Error(json, 401, "AUTHENTICATION_FAILURE", "Authentication failed due to invalid authentication credentials or a missing Authorization header.");
            // Every non-POST call gets null, so the "self" link handed out below answers nothing
            // in this stub, unlike PayPal, which returns the order on a GET.
            if (request.Method != "POST") return null;
            if (request.Path == "/v1/checkout/orders")
            {
                var body = json.Deserialize<Dictionary<string, object>>(request.Body);
                var unit = (Dictionary<string, object>)((System.Collections.ArrayList)body["purchase_units"])[0];
                var amount = (Dictionary<string, object>)unit["amount"];
                var context = (Dictionary<string, object>)body["application_context"];
                Order o = new Order { Id = Book.NewId("ORD"), Amount = Convert.ToDecimal(amount["value"], CultureInfo.InvariantCulture), Currency = (string)amount["currency_code"], ReferenceId = unit["reference_id"] as string, ReturnUrl = context["return_url"] as string, CancelUrl = context["cancel_url"] as string };
                if (o.Amount <= 0 || o.ReturnUrl == null) return Error(json, 422, "UNPROCESSABLE_ENTITY", "The requested action could not be performed: invalid amount or return URL.");
                lock (orders) orders[o.Id] = o;
                string www = request.Url.Host.Replace("api.", "www.");
                return Response.Json(json.Serialize(new
                {
                    id = o.Id,
                    status = "PAYER_ACTION_REQUIRED",
                    links = new[] { new { href = "https://" + request.Url.Host + "/v2/checkout/orders/" + o.Id, rel = "self", method = "GET" }, new { href = "https://" + www + "/checkoutnow?token=" + o.Id, rel = "approve", method = "GET" } },
                }), 201);
            }
            if (parts.Length == 5 && parts[1] == "checkout" && parts[4] == "capture")
            {
                Order o;
                lock (orders) orders.TryGetValue(parts[3], out o);
                if (o == null) return Error(json, 404, "RESOURCE_NOT_FOUND", "The specified resource does not exist.");
                if (o.Authorization == null || o.Completed) return Error(json, 422, "UNPROCESSABLE_ENTITY", o.Completed ? "ORDER_ALREADY_CAPTURED" : "ORDER_NOT_APPROVED: the payer has not yet approved the order.");
                o.Completed = true;
                string value = o.Amount.ToString("0.00", CultureInfo.InvariantCulture);
                // The payer's name, email and id are fixed or derived from the authorization here,
                // not taken from any buyer as PayPal would report them.
                return Response.Json(json.Serialize(new
                {
                    id = o.Id,
                    status = "COMPLETED",
                    payer = new { name = new { given_name = "Buyer", surname = "Test" }, email_address = "buyer@example.com", payer_id = "P" + o.Authorization },
                    purchase_units = new[] { new { reference_id = o.ReferenceId, payments = new { authorizations = new[] { new { id = o.Authorization, status = "CREATED", amount = new { currency_code = o.Currency, value } } } } } },
                    links = new object[0],
                }), 201);
            }
            if (parts.Length == 5 && parts[1] == "payments" && parts[2] == "authorizations" && parts[4] == "capture")
            {
                var body = json.Deserialize<Dictionary<string, object>>(string.IsNullOrEmpty(request.Body) ? "{}" : request.Body);
                decimal amount = body.TryGetValue("amount", out object a) ? Convert.ToDecimal(((Dictionary<string, object>)a)["value"], CultureInfo.InvariantCulture) : 0m;
                string error = Book.Capture(parts[3], amount);
                if (error != null) return Error(json, 422, "UNPROCESSABLE_ENTITY", error);
                return Response.Json(json.Serialize(new { id = Book.NewId("CAP"), status = "COMPLETED", links = new object[0] }), 201);
            }
            return null;
        }

        static Response Approve(string id, string card)
        {
            Order o;
            lock (orders) orders.TryGetValue(id ?? string.Empty, out o);
            if (o == null || o.Authorization != null) return Response.Text(404, "no order to approve");
            Transaction t = Book.Charge(card, o.Amount, false);
            o.Authorization = t?.Id;
            string url = t == null ? o.CancelUrl ?? o.ReturnUrl : o.ReturnUrl;
            return Response.Redirect(url + (url.Contains("?") ? "&" : "?") + "token=" + o.Id + (t == null ? string.Empty : "&PayerID=P" + t.Id));
        }

        static Response Error(JavaScriptSerializer json, int status, string name, string message)
        {
            return Response.Json(json.Serialize(new { name, message, error_description = status == 401 && name == "invalid_client" ? message : null }), status);
        }
    }
}
