// Stands in for the Zip2Tax web service (GET /rates.asmx/GetTaxRate?name=&pass=&zip=&state=
// &city=&address=): answers the sales tax rate of the ZIP code (its state taken from the stand-in's
// ZIP table) from the stand-in's own rate table (Places.Rates), as XML with
// Response/Code 1.1.1.1 and one Rate per zone (State, County, City, Special District) whose
// BreakDowns give the percentages; an unknown ZIP code answers code 1.4.1.1, missing credentials
// 1.3.1.1. Called by Zip2TaxProcessor.
namespace RemoteServices.Services
{
    using System.Globalization;
    using System.Xml.Linq;

    public sealed class Zip2Tax : Service
    {
        protected override string[] Hosts => new[] { "webservice.zip2tax.com" };

        public override Response Answer(Request request)
        {
            if (request.Path != "/rates.asmx/GetTaxRate") return null;
            var q = request.Query;
            if (string.IsNullOrEmpty(q["name"]) || string.IsNullOrEmpty(q["pass"])) return Reply("1.3.1.1", "Login failed", null);
            string zip = (q["zip"] ?? string.Empty).Trim();
            zip = zip.Length >= 5 ? zip.Substring(0, 5) : zip;
            if (!Places.Zips.TryGetValue(zip, out string[] place)) return Reply("1.4.1.1", "Zip code not found", null);
            string state = place[1];
            decimal[] rates = Places.RatesFor(state, zip);
            string[] zones = { "State", "County", "City", "Special District" };
            XElement breakdowns = new XElement("BreakDowns");
            XElement rate = new XElement("Rate", new XElement("TaxID", "06" + zip), new XElement("EffectiveZone", "State"), new XElement("ZipCode", zip), new XElement("State", state), breakdowns);
            for (int i = 0; i < zones.Length; i++)
            {
                breakdowns.Add(new XElement("BreakDown", new XElement("Title", zones[i] + " Tax"), new XElement("Amount", rates[i].ToString(CultureInfo.InvariantCulture))));
            }
            return Reply("1.1.1.1", "Success", new XElement("Rates", new XElement("Rates", new XElement("TotalRate", (rates[0] + rates[1] + rates[2] + rates[3]).ToString(CultureInfo.InvariantCulture)), rate)));
        }

        static Response Reply(string code, string message, XElement rates)
        {
            return Response.Xml(new XElement("TaxRateResult", new XElement("Response", new XElement("Code", code), new XElement("Message", message)), rates).ToString());
        }
    }
}
