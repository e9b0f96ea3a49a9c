// Stands in for the Pargo API (JSON): POST /auth with username and password hands out a bearer
// token; POST /orders with a token books a W2P (to a Pargo point, pargoPointCode) or W2D (to the
// door, deliveryAddress) order and answers its tracking code and label URL; GET
// /labels/<tracking>.pdf serves the label of a booked order. Called by PargoProcessor.
namespace RemoteServices.Services
{
    using System.Collections.Generic;
    using System.Web.Script.Serialization;

    public sealed class Pargo : Service
    {
        static readonly HashSet<string> tokens = new HashSet<string>();
        static readonly HashSet<string> orders = new HashSet<string>();

        protected override string[] Hosts => new[] { "api.staging.pargo.co.za", "api.live.pargo.co.za" };

        public override Response Answer(Request request)
        {
            var json = new JavaScriptSerializer();
            if (request.Path == "/auth" && request.Method == "POST")
            {
                var login = json.Deserialize<Dictionary<string, object>>(request.Body);
                if (string.IsNullOrEmpty(login["username"] as string) || string.IsNullOrEmpty(login["password"] as string))
                {
                    return Response.Json(json.Serialize(new { errors = new[] { new { code = "invalid_credentials", title = "Invalid credentials", status = 401, detail = "username and password are required" } }, success = false }), 401);
                }
                string token = "pargo-" + Book.NewId();
                // Tokens stay valid for the life of the process in this stub, although the reply
                // says they expire after 3600 seconds.
                lock (tokens) tokens.Add(token);
                return Response.Json(json.Serialize(new { access_token = token, expires_in = 3600, scope = "orders", token_type = "Bearer" }));
            }
            if (request.Path.StartsWith("/labels/") && request.Method == "GET")
            {
                string tracking = request.Path.Substring(8).Replace(".pdf", string.Empty);
                lock (orders) if (!orders.Contains(tracking)) return Response.Text(404, "no such label");
                return new Response { ContentType = "application/pdf", Body = Freight.Label(tracking) };
            }
            if (request.Path != "/orders" || request.Method != "POST") return null;
            string auth = request.Header("Authorization") ?? string.Empty;
            bool known;
            lock (tokens) known = auth.StartsWith("Bearer ") && tokens.Contains(auth.Substring(7));
            if (!known) return Failure(json, 401, "unauthorized", "Invalid or missing bearer token");
            var data = (Dictionary<string, object>)json.Deserialize<Dictionary<string, object>>(request.Body)["data"];
            var attributes = (Dictionary<string, object>)data["attributes"];
            string type = data["type"] as string;
            if (type == "W2P" && string.IsNullOrEmpty(attributes["pargoPointCode"] as string)) return Failure(json, 422, "invalid_point", "pargoPointCode is required");
            if (type == "W2D" && !attributes.ContainsKey("deliveryAddress")) return Failure(json, 422, "invalid_address", "deliveryAddress is required");
            if (type != "W2P" && type != "W2D") return Failure(json, 422, "invalid_type", "Unknown order type");
            string code = Book.NewId("PYG");
            lock (orders) orders.Add(code);
            return Response.Json(json.Serialize(new
            {
                jsonapi = new { version = "1.0" },
                data = new
                {
                    type,
                    id = int.Parse(code.Substring(3)),
                    attributes = new { orderData = new { orderCode = code, trackingCode = code, orderNumber = attributes["orderNumber"], orderLabel = "https://" + request.Url.Host + "/labels/" + code + ".pdf" } },
                },
                success = true,
            }), 201);
        }

        static Response Failure(JavaScriptSerializer json, int status, string code, string detail)
        {
            return Response.Json(json.Serialize(new { errors = new[] { new { code, title = detail, status, detail } }, success = false }), status);
        }
    }
}
