// Stands in for the Southeastern Freight Lines rating service (POST /easyFastRestv1/upload.do,
// form fields mb-*; mb-action rateOnly): prices each line (mb-wt-<n> in lb, mb-vol-<n> in cubic
// feet when given) from the ship-to ZIP to the deliver-to ZIP by the Freight formula, the freight
// class mb-cls-<n> (50-500) scaling it by class/100, and answers XML with totalCharge and an empty
// errorMsg; missing credentials or lines answer the errorMsg. Called by SoutheasternProcessor.
namespace RemoteServices.Services
{
    using System.Globalization;
    using System.Xml.Linq;

    public sealed class Southeastern : Service
    {
        protected override string[] Hosts => new[] { "www.southeasternfreight.net" };

        public override Response Answer(Request request)
        {
            if (request.Path != "/easyFastRestv1/upload.do") return null;
            var f = request.Form;
            if (string.IsNullOrEmpty(f["mb-user"]) || string.IsNullOrEmpty(f["mb-passwd"])) return Reply("Invalid user or password.", 0m, null);
            if (f["mb-action"] != "rateOnly") return Reply("Unsupported action " + f["mb-action"] + ".", 0m, null);
            int zone = Freight.Zone(f["mb-ship-to-cntry"], f["mb-ship-to-zip"], f["mb-deliver-to-cntry"], f["mb-deliver-to-zip"]);
            decimal total = 0m;
            int lines = 0;
            for (int i = 1; f["mb-wt-" + i] != null; i++, lines++)
            {
                double cubicFeet = Freight.Number(f["mb-vol-" + i]);
                double side = System.Math.Pow(cubicFeet * 28316.8466, 1d / 3d); // cm of a cube of that volume
                decimal freightClass = decimal.TryParse(f["mb-cls-" + i], NumberStyles.Number, CultureInfo.InvariantCulture, out decimal c) && c >= 50 && c <= 500 ? c : 100m;
                total += Freight.Price(Freight.Number(f["mb-wt-" + i]) * Freight.KgPerPound, side, side, side, zone, freightClass / 100m);
            }
            if (lines == 0) return Reply("At least one line with a weight is required.", 0m, null);
            return Reply(string.Empty, total, System.DateTime.UtcNow.AddDays(Freight.Days(zone)).ToString("MM/dd/yyyy"));
        }

        static Response Reply(string error, decimal total, string delivery)
        {
            return Response.Xml(new XElement("rateResponse",
                new XElement("errorMsg", error),
                new XElement("quoteNumber", error == string.Empty ? Book.NewId("SE") : string.Empty),
                new XElement("totalCharge", total.ToString("0.00", CultureInfo.InvariantCulture)),
                new XElement("deliveryDate", delivery ?? string.Empty)).ToString());
        }
    }
}
