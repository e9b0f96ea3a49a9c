// Stands in for the address and sales-tax data the address validation and tax services keep: a
// small fixed table of US ZIP codes and of the sales tax rates per state, county and city.
namespace RemoteServices
{
    using System.Collections.Generic;

    public static class Places
    {
        /// <summary>Known ZIP codes: city, state, county.</summary>
        public static readonly Dictionary<string, string[]> Zips = new Dictionary<string, string[]>
        {
            { "95113", new[] { "SAN JOSE", "CA", "SANTA CLARA" } },
            { "94105", new[] { "SAN FRANCISCO", "CA", "SAN FRANCISCO" } },
            { "90210", new[] { "BEVERLY HILLS", "CA", "LOS ANGELES" } },
            { "10001", new[] { "NEW YORK", "NY", "NEW YORK" } },
            { "23233", new[] { "RICHMOND", "VA", "HENRICO" } },
            { "23238", new[] { "RICHMOND", "VA", "HENRICO" } },
            { "98203", new[] { "EVERETT", "WA", "SNOHOMISH" } },
            { "60601", new[] { "CHICAGO", "IL", "COOK" } },
            { "73301", new[] { "AUSTIN", "TX", "TRAVIS" } },
            { "30303", new[] { "ATLANTA", "GA", "FULTON" } },
            { "02108", new[] { "BOSTON", "MA", "SUFFOLK" } },
            { "97201", new[] { "PORTLAND", "OR", "MULTNOMAH" } },
        };

        /// <summary>Sales tax rates in percent per state: state, county, city, special district; a state not listed has none.</summary>
        public static readonly Dictionary<string, decimal[]> Rates = new Dictionary<string, decimal[]>
        {
            { "CA", new[] { 6.00m, 0.25m, 1.00m, 2.125m } },
            { "NY", new[] { 4.00m, 0.00m, 4.50m, 0.375m } },
            { "VA", new[] { 4.30m, 1.00m, 0.00m, 0.00m } },
            { "WA", new[] { 6.50m, 0.00m, 2.40m, 1.00m } },
            { "IL", new[] { 6.25m, 1.75m, 1.25m, 1.00m } },
            { "TX", new[] { 6.25m, 0.00m, 1.00m, 1.00m } },
            { "GA", new[] { 4.00m, 3.00m, 0.00m, 1.90m } },
            { "MA", new[] { 6.25m, 0.00m, 0.00m, 0.00m } },
        };

        /// <summary>The rates for a state (or the state of a known ZIP code when the state is missing); zeros when none.</summary>
        public static decimal[] RatesFor(string state, string zip)
        {
            if (string.IsNullOrEmpty(state) && zip != null && zip.Length >= 5 && Zips.TryGetValue(zip.Substring(0, 5), out string[] place))
            {
                state = place[1];
            }
            return state != null && Rates.TryGetValue(state.ToUpperInvariant(), out decimal[] rates) ? rates : new decimal[4];
        }
    }
}
