// Stands in for the TaxJar API v2 (JSON, Authorization: Token/Bearer <key>): POST /v2/taxes
// computes the sales tax of the order's line items and shipping at the destination (to_state, or
// the state of to_zip) from the stand-in's own rate table (Places.Rates: state, county, city and
// special district rates; shipping taxed where freight is taxable here: NY, TX, GA, WA);
// POST /v2/transactions/orders records an order and DELETE /v2/transactions/orders/{id} removes it
// (404 when unknown). Called by TaxJarProcessor.
namespace RemoteServices.Services
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Web.Script.Serialization;

    public sealed class TaxJar : Service
    {
        static readonly Dictionary<string, Dictionary<string, object>> orders = new Dictionary<string, Dictionary<string, object>>();
        static readonly string[] freightTaxable = { "NY", "TX", "GA", "WA" };

        protected override string[] Hosts => new[] { "api.taxjar.com" };

        public override Response Answer(Request request)
        {
            var json = new JavaScriptSerializer();
            string auth = request.Header("Authorization") ?? string.Empty;
            if (auth.Split(' ').Last().Length == 0 || !(auth.StartsWith("Token ") || auth.StartsWith("Bearer ")))
            {
                return Response.Json(json.Serialize(new { error = "Unauthorized", detail = "Not authorized for route", status = 401 }), 401);
            }
            if (request.Path == "/v2/taxes" && request.Method == "POST")
            {
                return Taxes(json, json.Deserialize<Dictionary<string, object>>(request.Body));
            }
            if (request.Path == "/v2/transactions/orders" && request.Method == "POST")
            {
                var order = json.Deserialize<Dictionary<string, object>>(request.Body);
                lock (orders) orders[Convert.ToString(order["transaction_id"])] = order;
                return Response.Json(json.Serialize(new { order }), 201);
            }
            if (request.Path.StartsWith("/v2/transactions/orders/") && request.Method == "DELETE")
            {
                string id = Uri.UnescapeDataString(request.Path.Substring(24));
                Dictionary<string, object> order;
                lock (orders)
                {
                    if (!orders.TryGetValue(id, out order)) return Response.Json(json.Serialize(new { error = "Not Found", detail = "Resource can not be found", status = 404 }), 404);
                    orders.Remove(id);
                }
                return Response.Json(json.Serialize(new { order = new { transaction_id = id, user_id = order.TryGetValue("customer_id", out object u) ? u : null } }));
            }
            return null;
        }

        static Response Taxes(JavaScriptSerializer json, Dictionary<string, object> body)
        {
            string state = body.TryGetValue("to_state", out object s) ? s as string : null;
            string zip = body.TryGetValue("to_zip", out object z) ? z as string : null;
            if (string.IsNullOrEmpty(state) && Places.Zips.TryGetValue((zip ?? string.Empty).PadRight(5).Substring(0, 5), out string[] place)) state = place[1];
            decimal[] rates = Places.RatesFor(state, zip);
            decimal combined = rates.Sum() / 100m;
            decimal shipping = Convert.ToDecimal(body.TryGetValue("shipping", out object sh) ? sh ?? 0 : 0);
            bool freight = freightTaxable.Contains(state ?? string.Empty);
            var lines = new List<object>();
            decimal taxable = 0m, collectable = 0m;
            foreach (Dictionary<string, object> item in (IEnumerable)(body.TryGetValue("line_items", out object li) ? li : new object[0]))
            {
                decimal amount = Convert.ToDecimal(item["unit_price"]) * Convert.ToDecimal(item["quantity"]);
                taxable += amount;
                collectable += Math.Round(amount * combined, 2);
                lines.Add(Breakdown(item["id"], amount, rates));
            }
            var breakdown = new Dictionary<string, object>
            {
                { "taxable_amount", taxable }, { "tax_collectable", collectable }, { "combined_tax_rate", combined },
                { "state_tax_rate", rates[0] / 100m }, { "county_tax_rate", rates[1] / 100m }, { "city_tax_rate", rates[2] / 100m }, { "special_tax_rate", rates[3] / 100m },
                { "line_items", lines },
            };
            if (freight && shipping > 0)
            {
                breakdown["shipping"] = Breakdown("shipping", shipping, rates);
                collectable += Math.Round(shipping * combined, 2);
                taxable += shipping;
            }
            return Response.Json(json.Serialize(new
            {
                tax = new
                {
                    order_total_amount = Convert.ToDecimal(body.TryGetValue("amount", out object a) ? a ?? 0 : 0) + shipping,
                    shipping,
                    taxable_amount = taxable,
                    amount_to_collect = collectable,
                    rate = combined,
                    has_nexus = combined > 0,
                    freight_taxable = freight,
                    tax_source = "destination",
                    jurisdictions = new { country = body.TryGetValue("to_country", out object c) ? c : "US", state, city = body.TryGetValue("to_city", out object ci) ? ci : null },
                    breakdown,
                },
            }));
        }

        static Dictionary<string, object> Breakdown(object id, decimal amount, decimal[] rates)
        {
            return new Dictionary<string, object>
            {
                { "id", id }, { "taxable_amount", amount }, { "tax_collectable", Math.Round(amount * rates.Sum() / 100m, 2) }, { "combined_tax_rate", rates.Sum() / 100m },
                { "state_amount", Math.Round(amount * rates[0] / 100m, 2) }, { "county_amount", Math.Round(amount * rates[1] / 100m, 2) },
                { "city_amount", Math.Round(amount * rates[2] / 100m, 2) }, { "special_district_amount", Math.Round(amount * rates[3] / 100m, 2) },
                { "country_amount", 0m },
            };
        }
    }
}
