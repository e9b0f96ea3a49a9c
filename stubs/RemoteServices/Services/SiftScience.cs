// Stands in for the Sift Science REST API v203 (JSON, $api_key in the body or api_key in the
// query): POST /v203/events records an event ($create_order, ...) for its $user_id, POST
// /v203/users/{user}/labels records a label ($is_bad), GET /v203/score/{user} answers the user's
// score between 0 and 1 by the stand-in's rule: a user labelled bad scores 0.95 and one labelled
// good 0.05; else 0.10, plus 0.30 when an order's billing and shipping countries differ, plus 0.20
// when an order's amount ($amount, in micros) is over 1000, plus 0.10 per order beyond the first
// three, at most 0.90. A request without api key answers status 51 with 401. Called by
// SiftScienceProcessor and SiftScienceProvider.
namespace RemoteServices.Services
{
    using System;
    using System.Collections.Generic;
    using System.Web.Script.Serialization;

    public sealed class SiftScience : Service
    {
        static readonly Dictionary<string, List<Dictionary<string, object>>> events = new Dictionary<string, List<Dictionary<string, object>>>();
        static readonly Dictionary<string, bool> labels = new Dictionary<string, bool>();

        protected override string[] Hosts => new[] { "api.siftscience.com" };

        public override Response Answer(Request request)
        {
            var json = new JavaScriptSerializer();
            var body = request.Method == "POST" ? json.Deserialize<Dictionary<string, object>>(request.Body) : new Dictionary<string, object>();
            string key = request.Query["api_key"] ?? (body.TryGetValue("$api_key", out object k) ? k as string : null);
            if (string.IsNullOrEmpty(key))
            {
                return Response.Json(json.Serialize(new { status = 51, error_message = "Invalid API Key. Please check your credentials and try again." }), 401);
            }
            string[] parts = request.Path.Trim('/').Split('/');
            if (parts.Length == 2 && parts[1] == "events" && request.Method == "POST")
            {
                string user = body.TryGetValue("$user_id", out object u) ? Convert.ToString(u) : null;
                if (string.IsNullOrEmpty(user) || !body.ContainsKey("$type")) return Response.Json(json.Serialize(new { status = 55, error_message = "Missing $type or $user_id field" }), 400);
                lock (events)
                {
                    if (!events.ContainsKey(user)) events[user] = new List<Dictionary<string, object>>();
                    events[user].Add(body);
                }
                return Ok(json, null);
            }
            if (parts.Length == 4 && parts[1] == "users" && parts[3] == "labels" && request.Method == "POST")
            {
                lock (labels) labels[Uri.UnescapeDataString(parts[2])] = body.TryGetValue("$is_bad", out object bad) && Convert.ToBoolean(bad);
                return Ok(json, null);
            }
            if (parts.Length == 3 && parts[1] == "score" && request.Method == "GET")
            {
                string user = Uri.UnescapeDataString(parts[2]);
                return Ok(json, new Dictionary<string, object> { { "user_id", user }, { "score", Score(user) }, { "reasons", new object[0] } });
            }
            return null;
        }

        static decimal Score(string user)
        {
            lock (labels)
            {
                if (labels.TryGetValue(user, out bool bad)) return bad ? 0.95m : 0.05m;
            }
            decimal score = 0.10m;
            int orders = 0;
            lock (events)
            {
                foreach (var e in events.TryGetValue(user, out var list) ? list : new List<Dictionary<string, object>>())
                {
                    if ((string)e["$type"] != "$create_order") continue;
                    if (++orders > 3) score += 0.10m;
                    if (Country(e, "$billing_address") != Country(e, "$shipping_address")) score += 0.30m;
                    if (e.TryGetValue("$amount", out object micros) && Convert.ToDecimal(micros) / 1000000m > 1000m) score += 0.20m;
                }
            }
            return Math.Min(score, 0.90m);
        }

        static string Country(Dictionary<string, object> e, string address)
        {
            return e.TryGetValue(address, out object a) && a is Dictionary<string, object> d && d.TryGetValue("$country", out object c) ? c as string : null;
        }

        static Response Ok(JavaScriptSerializer json, Dictionary<string, object> more)
        {
            var reply = new Dictionary<string, object> { { "status", 0 }, { "error_message", "OK" }, { "time", DateTimeOffset.UtcNow.ToUnixTimeSeconds() }, { "request", "" } };
            if (more != null) foreach (var pair in more) reply[pair.Key] = pair.Value;
            return Response.Json(json.Serialize(reply));
        }
    }
}
