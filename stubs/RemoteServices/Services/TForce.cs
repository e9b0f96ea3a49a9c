// Stands in for the TForce Freight API: POST /session/token (client credentials, basic auth)
// hands out a bearer token; POST /rating/v2/quote prices the shipmentCharges (weight in lb,
// dimensions in inches) from origin to destination by the Freight formula, the service named by
// customerContext.shipmentTracingRef setting the factor (guaranteed by 5 PM 1.6, by 12 PM 2.0,
// end of day 1.0, other 0.9). A token request with empty credentials, or a quote without a token
// issued here, answers 401. Called by TForceFreightProcessor.
namespace RemoteServices.Services
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Web.Script.Serialization;

    public sealed class TForce : Service
    {
        static readonly HashSet<string> tokens = new HashSet<string>();

        static readonly Dictionary<string, decimal> factors = new Dictionary<string, decimal>
        {
            { "Guaranteed by 5 PM", 1.6m }, { "12 PM", 2.0m }, { "END OF DAY", 1.0m }, { "OTHER", 0.9m },
        };

        protected override string[] Hosts => new[] { "api.tforcefreight.com" };

        public override Response Answer(Request request)
        {
            var json = new JavaScriptSerializer();
            if (request.Path == "/session/token")
            {
                if (string.IsNullOrEmpty(request.BasicUser) && (string.IsNullOrEmpty(request.Form["client_id"]) || string.IsNullOrEmpty(request.Form["client_secret"]))) return Response.Json(json.Serialize(new { error = "invalid_client" }), 401);
                string token = "tforce-" + Book.NewId();
                lock (tokens) tokens.Add(token);
                return Response.Json(json.Serialize(new { access_token = token, token_type = "Bearer", expires_in = "3600" }));
            }
            if (request.Path != "/rating/v2/quote") return null;
            string auth = request.Header("Authorization") ?? string.Empty;
            bool known;
            lock (tokens) known = auth.StartsWith("Bearer ") && tokens.Contains(auth.Substring(7));
            if (!known) return Response.Json(json.Serialize(new { message = "Unauthorized", developerMessage = "invalid bearer token" }), 401);
            var body = json.Deserialize<Dictionary<string, object>>(request.Body);
            string from = Postal(body, "origin", out string fromCountry), to = Postal(body, "destination", out string toCountry);
            int zone = Freight.Zone(fromCountry, from, toCountry, to);
            string service = (string)((Dictionary<string, object>)body["customerContext"])["shipmentTracingRef"];
            decimal factor = factors.TryGetValue(service ?? string.Empty, out decimal f) ? f : 1m;
            decimal total = 0m;
            double pounds = 0d;
            foreach (Dictionary<string, object> charge in (IEnumerable)body["shipmentCharges"])
            {
                var weight = (Dictionary<string, object>)charge["weight"];
                var size = (Dictionary<string, object>)charge["dimensions"];
                double lb = System.Convert.ToDouble(weight["value"], CultureInfo.InvariantCulture) * System.Convert.ToInt32(charge["quantity"]);
                pounds += lb;
                total += Freight.Price(lb * Freight.KgPerPound, Inch(size, "depth"), Inch(size, "width"), Inch(size, "height"), zone, factor);
            }
            string quote = Book.NewId("Q");
            string day = System.DateTime.UtcNow.AddDays(Freight.Days(zone, factor)).ToString("yyyy-MM-dd");
            return Response.Json(json.Serialize(new
            {
                summary = new { responseStatus = new { code = "1", message = "Success" }, transaction = new { id = quote }, quoteNumber = quote, quoteDate = System.DateTime.UtcNow.ToString("yyyy-MM-dd"), pickupDate = System.DateTime.UtcNow.ToString("yyyy-MM-dd"), deliveryDate = day, currency = "USD", isGuaranteed = factor > 1.5m },
                detail = new[]
                {
                    new
                    {
                        service = new { code = service, message = "" },
                        alerts = new object[0],
                        responseStatus = new { code = "1", description = "Success" },
                        total = new { weight = new { value = pounds.ToString("0.##", CultureInfo.InvariantCulture), unit = "lb" } },
                        shipmentCharges = new { total = new { value = total.ToString("0.00", CultureInfo.InvariantCulture), currency = "USD" } },
                    },
                },
            }));
        }

        static string Postal(Dictionary<string, object> body, string party, out string country)
        {
            var address = (Dictionary<string, object>)((Dictionary<string, object>)body[party])["address"];
            country = address["country"] as string;
            return address["zip"] as string;
        }

        static double Inch(Dictionary<string, object> size, string name) => System.Convert.ToDouble(size[name], CultureInfo.InvariantCulture) * Freight.CmPerInch;
    }
}
