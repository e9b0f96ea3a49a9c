// Stands in for the ABF express rate enquiry (GET /FreightPOCServices/clientservices.svc/
// GetExpressRateEnquiry?secureid=..&originpostcode=..&weight1=..): prices each piece
// (weight<n> in lb, no size) from origin to destination postcode by the Freight formula and answers
// XML with ItemCount 0, TotalCost and the days in transit (TransitDays); a request without a secure
// id or without pieces answers ItemCount 1 with the Message. Called by ABFProcessor.
namespace RemoteServices.Services
{
    using System.Globalization;
    using System.Xml.Linq;

    public sealed class ABF : Service
    {
        protected override string[] Hosts => new[] { "api.abfs.com.au" };

        public override Response Answer(Request request)
        {
            if (!request.Path.EndsWith("/clientservices.svc/GetExpressRateEnquiry")) return null;
            var q = request.Query;
            if (string.IsNullOrEmpty(q["secureid"])) return Failure("Invalid secure id.");
            int zone = Freight.Zone(q["origincountry"], q["originpostcode"], q["destinationcountry"], q["destinationpostcode"]);
            decimal total = 0m;
            int pieces = 0;
            for (int i = 1; q["weight" + i] != null; i++, pieces++)
            {
                total += Freight.Price(Freight.Number(q["weight" + i]) * Freight.KgPerPound, 0, 0, 0, zone);
            }
            if (pieces == 0) return Failure("No items to rate.");
            return Response.Xml(new XElement("ExpressRateEnquiryResponse",
                new XElement("ItemCount", 0),
                new XElement("TotalCost", total.ToString("0.00", CultureInfo.InvariantCulture)),
                new XElement("TransitDays", Freight.Days(zone)),
                new XElement("Messages")).ToString());
        }

        static Response Failure(string message)
        {
            return Response.Xml(new XElement("ExpressRateEnquiryResponse", new XElement("ItemCount", 1), new XElement("Messages", new XElement("Message", message))).ToString());
        }
    }
}
