// Stands in for the USPS Web Tools API (http://production|testing.shippingapis.com/ShippingAPI*.dll,
// form fields API and XML): IntlRateV2 and RateV2 price each package by the Freight formula (weight
// in Pounds/Ounces, Length and Width in inches, the height taken from Girth, else the width), per
// mail service; Verify checks an address against the stand-in's own ZIP table (Places): an
// address whose ZIP code (or, without one, city and state) is unknown, or whose city or state do
// not match the ZIP code, is refused with an <Error> document; else it comes back normalized in
// capitals with the street suffixes abbreviated and a ZIP+4. Called by the USPSProcessor of Fenrotor.Shipping.USPS and of Fenrotor.Globalization.Validation.USPS.
namespace RemoteServices.Services
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Xml.Linq;

    /// <summary>
    /// Answer reads API and XML from the form, else the query; if either is missing it answers an
    /// authorization error, and an unknown API gets another error document. IntlRateV2 prices every
    /// package at zone 5 and lists Service elements with commitments. RateV2 takes the zone from
    /// the two ZIP codes and lists Postage elements. Services with a factor below 1 are skipped
    /// above 2 kg. Verify does not look up the ZIP+4, unlike the real service, but computes it as
    /// one plus the street's character-code sum modulo 9998: MAIN ST sums to 492, giving 0493.
    /// DPVConfirmation is always Y.
    /// </summary>
    public sealed class USPS : Service
    {
        static readonly Dictionary<string, decimal> international = new Dictionary<string, decimal>
        {
            { "Global Express Guaranteed (GXG)", 2.0m }, { "Express Mail International (EMS)", 1.5m },
            { "Priority Mail International", 1.0m }, { "First-Class Mail International Package", 0.7m },
        };

        static readonly Dictionary<string, decimal> domestic = new Dictionary<string, decimal>
        {
            { "Priority Mail Express", 1.8m }, { "Priority Mail", 1.0m }, { "First-Class Package Service", 0.7m },
        };

        protected override string[] Hosts => new[] { "production.shippingapis.com", "testing.shippingapis.com" };

        public override Response Answer(Request request)
        {
            var form = request.Form;
            var query = request.Query;
            string api = form["API"] ?? query["API"];
            string xml = form["XML"] ?? query["XML"];
            if (api == null || xml == null) return Error("-2147219099", "API Authorization failure. User is not authorized to use API.");
            XElement root = XElement.Parse(xml);
            switch (api)
            {
                case "IntlRateV2": return Rates(root, "IntlRateV2Response", international, 5);
                case "RateV2": return Rates(root, "RateV2Response", domestic, 0);
                case "Verify": return Verify(root.Element("Address"));
            }
            return Error("80040B19", "API " + api + " is not supported.");
        }

        static Response Rates(XElement root, string answer, Dictionary<string, decimal> services, int zone)
        {
            XElement reply = new XElement(answer);
            foreach (XElement package in root.Elements("Package"))
            {
                double kg = Freight.Number((string)package.Element("Pounds")) * Freight.KgPerPound + Freight.Number((string)package.Element("Ounces")) * Freight.KgPerOunce;
                double length = Freight.Number((string)package.Element("Length")) * Freight.CmPerInch;
                double width = Freight.Number((string)package.Element("Width")) * Freight.CmPerInch;
                double girth = Freight.Number((string)package.Element("Girth")) * Freight.CmPerInch;
                double height = girth > 2 * width ? girth / 2 - width : width;
                int packageZone = zone > 0 ? zone : Freight.Zone(null, (string)package.Element("ZipOrigination"), null, (string)package.Element("ZipDestination"));
                XElement packageReply = new XElement("Package", new XAttribute("ID", (string)package.Attribute("ID") ?? "0"));
                int id = 0;
                foreach (var service in services)
                {
                    if (service.Value < 1m && kg > 2) continue; // first-class: up to 2 kg
                    string postage = Freight.Price(kg, length, width, height, packageZone, service.Value).ToString(System.Globalization.CultureInfo.InvariantCulture);
                    packageReply.Add(zone > 0
                        ? new XElement("Service", new XAttribute("ID", id++), new XElement("Postage", postage), new XElement("SvcCommitments", Freight.Days(packageZone, service.Value) + " business days"), new XElement("SvcDescription", service.Key))
                        : new XElement("Postage", new XAttribute("CLASSID", id++), new XElement("MailService", service.Key), new XElement("Rate", postage)));
                }
                reply.Add(packageReply);
            }
            return Response.Xml(reply.ToString());
        }

        static Response Verify(XElement address)
        {
            string zip = ((string)address.Element("Zip5") ?? string.Empty).Trim();
            string city = ((string)address.Element("City") ?? string.Empty).Trim().ToUpperInvariant();
            string state = ((string)address.Element("State") ?? string.Empty).Trim().ToUpperInvariant();
            if (zip == string.Empty)
            {
                zip = Places.Zips.Where(z => z.Value[0] == city && z.Value[1] == state).Select(z => z.Key).FirstOrDefault() ?? string.Empty;
            }
            if (!Places.Zips.TryGetValue(zip, out string[] place))
            {
                return Error("-2147219401", "Address Not Found.");
            }
            if ((city != string.Empty && city != place[0]) || (state != string.Empty && state != place[1]))
            {
                return Error("-2147219400", "Invalid City.");
            }
            string street = Normalize((string)address.Element("Address2"));
            if (street == string.Empty) return Error("-2147219403", "Multiple addresses were found for the information you entered, and no default exists.");
            int zip4 = 1 + street.Sum(c => (int)c) % 9998;
            return Response.Xml(new XElement("AddressValidateResponse", new XElement("Address", new XAttribute("ID", (string)address.Attribute("ID") ?? "0"),
                new XElement("Address1", Normalize((string)address.Element("Address1"))),
                new XElement("Address2", street),
                new XElement("City", place[0]),
                new XElement("State", place[1]),
                new XElement("Zip5", zip),
                new XElement("Zip4", zip4.ToString("0000")),
                new XElement("DPVConfirmation", "Y"))).ToString());
        }

        static string Normalize(string line)
        {
            string s = Regex.Replace((line ?? string.Empty).Trim().ToUpperInvariant().Replace(".", string.Empty).Replace(",", string.Empty), @"\s+", " ");
            foreach (var pair in new[] { "STREET:ST", "AVENUE:AVE", "ROAD:RD", "DRIVE:DR", "BOULEVARD:BLVD", "LANE:LN", "COURT:CT", "SUITE:STE", "APARTMENT:APT", "NORTH:N", "SOUTH:S", "EAST:E", "WEST:W" })
            {
                string[] p = pair.Split(':');
                s = Regex.Replace(s, @"\b" + p[0] + @"\b", p[1]);
            }
            return s;
        }

        static Response Error(string number, string description)
        {
            return Response.Xml(new XElement("Error", new XElement("Number", number), new XElement("Source", "clsAMS"), new XElement("Description", description), new XElement("HelpFile"), new XElement("HelpContext")).ToString());
        }
    }
}
