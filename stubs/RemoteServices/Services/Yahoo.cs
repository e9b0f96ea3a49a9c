// Stands in for the Yahoo Finance quotes download (GET /d/quotes.csv?s=<FROM><TO>=X&f=l1): answers
// the last trade price (field l1) of the currency pair as one CSV line, computed from the
// stand-in's own table of units per US dollar; an unknown currency answers N/A, as the service did.
// Called by YahooProcessor.
namespace RemoteServices.Services
{
    using System.Collections.Generic;
    using System.Globalization;

    public sealed class Yahoo : Service
    {
        /// <summary>Units of each currency per US dollar.</summary>
        static readonly Dictionary<string, decimal> perDollar = new Dictionary<string, decimal>
        {
            { "USD", 1m }, { "EUR", 0.92m }, { "GBP", 0.79m }, { "CAD", 1.36m }, { "AUD", 1.52m }, { "NZD", 1.64m },
            { "JPY", 151.20m }, { "CHF", 0.90m }, { "CNY", 7.23m }, { "INR", 83.40m }, { "ZAR", 18.70m }, { "MXN", 16.80m },
            { "SEK", 10.70m }, { "NOK", 10.80m }, { "DKK", 6.88m }, { "BRL", 5.05m },
        };

        protected override string[] Hosts => new[] { "download.finance.yahoo.com" };

        public override Response Answer(Request request)
        {
            if (request.Path != "/d/quotes.csv") return null;
            string symbol = request.Query["s"] ?? string.Empty;
            if (symbol.Length != 8 || !symbol.EndsWith("=X")) return Response.Text(200, "N/A\r\n");
            if (!perDollar.TryGetValue(symbol.Substring(0, 3).ToUpperInvariant(), out decimal from) || !perDollar.TryGetValue(symbol.Substring(3, 3).ToUpperInvariant(), out decimal to))
            {
                return new Response { ContentType = "application/octet-stream", Body = "N/A\r\n" };
            }
            return new Response { ContentType = "application/octet-stream", Body = decimal.Round(to / from, 4).ToString(CultureInfo.InvariantCulture) + "\r\n" };
        }
    }
}
