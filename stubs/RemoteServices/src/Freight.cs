// Stands in for the carriers' tariffs: the one formula every carrier stand-in prices a package by.
namespace RemoteServices
{
    using System;

    public static class Freight
    {
        /// <summary>
        /// The distance zone between two postal codes: 1 when the first three characters agree,
        /// 2 when the first agrees, 3 within a country, 5 between countries (a null country counts as
        /// the same country).
        /// </summary>
        public static int Zone(string fromCountry, string fromPostal, string toCountry, string toPostal)
        {
            if (!string.IsNullOrEmpty(fromCountry) && !string.IsNullOrEmpty(toCountry) && !string.Equals(fromCountry.Substring(0, 2), toCountry.Substring(0, 2), StringComparison.OrdinalIgnoreCase))
            {
                return 5;
            }
            string origin = (fromPostal ?? string.Empty).Replace(" ", string.Empty).ToUpperInvariant();
            string destination = (toPostal ?? string.Empty).Replace(" ", string.Empty).ToUpperInvariant();
            if (origin.Length >= 3 && destination.Length >= 3 && origin.Substring(0, 3) == destination.Substring(0, 3)) return 1;
            if (origin.Length >= 1 && destination.Length >= 1 && origin[0] == destination[0]) return 2;
            return 3;
        }

        /// <summary>
        /// The charge for one package: (4.00 + 1.50 per kg of the billed weight) times the zone,
        /// times the service factor, rounded to cents. The billed weight is the greater of the
        /// weight and the volumetric weight (length x width x height in cm / 5000).
        /// </summary>
        public static decimal Price(double kilograms, double lengthCm, double widthCm, double heightCm, int zone, decimal serviceFactor = 1m)
        {
            double billed = Math.Max(kilograms, lengthCm * widthCm * heightCm / 5000d);
            return Math.Round((4.00m + 1.50m * (decimal)billed) * zone * serviceFactor, 2);
        }

        /// <summary>Transit days: the zone, one more for an economy service (factor below 1).</summary>
        public static int Days(int zone, decimal serviceFactor = 1m) => zone + (serviceFactor < 1m ? 1 : 0);

        public const double KgPerPound = 0.45359237, KgPerOunce = KgPerPound / 16, CmPerInch = 2.54;

        public static double Number(string text)
        {
            return double.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double d) ? d : 0d;
        }

        /// <summary>A one-page PDF label naming the tracking code, the stand-in's shipping label.</summary>
        public static string Label(string tracking)
        {
            string stream = "BT /F1 18 Tf 40 100 Td (" + tracking + ") Tj ET";
            string pdf = "%PDF-1.4\n1 0 obj<</Type/Catalog/Pages 2 0 R>>endobj\n2 0 obj<</Type/Pages/Kids[3 0 R]/Count 1>>endobj\n"
                + "3 0 obj<</Type/Page/Parent 2 0 R/MediaBox[0 0 288 216]/Contents 4 0 R/Resources<</Font<</F1 5 0 R>>>>>>endobj\n"
                + "4 0 obj<</Length " + stream.Length + ">>stream\n" + stream + "\nendstream endobj\n"
                + "5 0 obj<</Type/Font/Subtype/Type1/BaseFont/Helvetica>>endobj\ntrailer<</Root 1 0 R>>\n%%EOF\n";
            return pdf;
        }
    }
}
