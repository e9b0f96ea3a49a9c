// Stands in for the Mollie API (JSON, the API key as credential): POST /v2/customers makes a
// customer; POST /v2/payments makes a payment ("open", links.paymentUrl the checkout page) or, with
// recurringType "recurring", charges the card behind the customer's mandate at once ("open" when
// approved, "failed" when declined); GET /v2/payments/{id} answers the payment. The checkout page
// (www.mollie.com/checkout/select-method/{id}, field card) charges the card by the decline rule,
// marks the payment "paid" (with a mandate for a first recurring payment) or "failed", posts
// id=<payment id> to its webhookUrl (when it has one, as Mollie does on a status change) and sends
// the buyer to its redirectUrl. Amounts are plain numbers, as the processor reads them. Called by
// MollieProcessor.
namespace RemoteServices.Services
{
    using System;
    using System.Collections.Generic;
    using System.Web.Script.Serialization;

    public sealed class Mollie : Service
    {
        static readonly Dictionary<string, Dictionary<string, object>> payments = new Dictionary<string, Dictionary<string, object>>();

        protected override string[] Hosts => new[] { "api.mollie.com", "www.mollie.com" };

        public override Response Answer(Request request)
        {
            var json = new JavaScriptSerializer();
            string[] parts = request.Path.Trim('/').Split('/');
            if (request.Url.Host == "www.mollie.com")
            {
                return parts.Length == 3 && parts[0] == "checkout" ? Checkout(parts[2], request.Form["card"] ?? request.Query["card"]) : null;
            }
            if (string.IsNullOrEmpty(request.BasicUser)) return Error(json, 401, "Missing authentication, or failed to authenticate");
            if (request.Method == "POST" && request.Path == "/v2/customers")
            {
                var customer = json.Deserialize<Dictionary<string, object>>(request.Body);
                customer["resource"] = "customer";
                customer["id"] = Book.NewId("cst_");
                customer["mode"] = "test";
                customer["createdDatetime"] = DateTime.UtcNow.ToString("s") + ".0Z";
                return Response.Json(json.Serialize(customer));
            }
            if (request.Method == "POST" && request.Path == "/v2/payments")
            {
                var p = json.Deserialize<Dictionary<string, object>>(request.Body);
                decimal amount = Convert.ToDecimal(p["amount"]);
                if (amount <= 0) return Error(json, 422, "The amount is lower than the minimum");
                string id = Book.NewId("tr_");
                p["resource"] = "payment";
                p["id"] = id;
                p["mode"] = "test";
                p["createdDatetime"] = DateTime.UtcNow.ToString("s") + ".0Z";
                p["status"] = "open";
                p["links"] = new Dictionary<string, object> { { "paymentUrl", "https://www.mollie.com/checkout/select-method/" + id }, { "redirectUrl", p.TryGetValue("redirectUrl", out object r) ? r : null } };
                if ((p["recurringType"] as string) == "recurring")
                {
                    string card = Book.Stored(p["mandateId"] as string);
                    if (card == null) return Error(json, 422, "The mandate is invalid");
                    Transaction t = Book.Charge(card, amount, true);
                    p["status"] = t == null ? "failed" : "open";
                }
                lock (payments) payments[id] = p;
                return Response.Json(json.Serialize(p));
            }
            if (request.Method == "GET" && parts.Length == 3 && parts[1] == "payments")
            {
                lock (payments)
                {
                    return payments.TryGetValue(parts[2], out var p) ? Response.Json(json.Serialize(p)) : Error(json, 404, "The payment id is invalid");
                }
            }
            return null;
        }

        static Response Checkout(string id, string card)
        {
            Dictionary<string, object> p;
            lock (payments)
            {
                if (!payments.TryGetValue(id, out p) || (string)p["status"] != "open") return Response.Text(404, "no open payment " + id);
            }
            Transaction t = Book.Charge(card, Convert.ToDecimal(p["amount"]), true);
            lock (p)
            {
                p["status"] = t == null ? "failed" : "paid";
                if (t != null)
                {
                    p["paidDatetime"] = DateTime.UtcNow.ToString("s") + ".0Z";
                    p["method"] = "creditcard";
                    if ((p["recurringType"] as string) == "first") p["mandateId"] = Book.Store(Book.NewId("mdt_"), card);
                }
            }
            Webhook(p.TryGetValue("webhookUrl", out object w) ? w as string : null, id);
            return Response.Redirect((string)p["redirectUrl"]);
        }

        /// <summary>Posts the payment's id to the webhook address, straight (not through a proxy).</summary>
        static void Webhook(string url, string id)
        {
            if (string.IsNullOrEmpty(url)) return;
            try
            {
                using (var client = new System.Net.WebClient { Proxy = null })
                {
                    client.Headers[System.Net.HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                    client.UploadString(url, "id=" + Uri.EscapeDataString(id));
                }
            }
            catch (System.Net.WebException ex)
            {
                Console.Error.WriteLine("Mollie webhook " + url + ": " + ex.Message);
            }
        }

        static Response Error(JavaScriptSerializer json, int status, string message)
        {
            return Response.Json(json.Serialize(new { error = new { type = "request", message } }), status);
        }
    }
}
