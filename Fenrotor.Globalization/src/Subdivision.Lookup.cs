/*
 * Serves subdivision lookups from a shared static dictionary of Subdivision entries, whose values
 * back the full and active listings as well as lookup by ISO code or by name within a country.
 * Code lookups upper-case the input before the dictionary search, so they match only if the keys
 * are stored upper-case. The per-country lists come from the Country object's own collections, and
 * each item is passed through Copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fenrotor.Globalization
{
    public partial class Subdivision
    {
        /// <summary>
        /// Shared by every lookup below; this part never fills it, so it must be populated before
        /// any of these methods run.
        /// </summary>
        private static Dictionary<string, Subdivision> subdivisionDictionary;

        public string Name { get; set; }
        public string IsoCode { get; set; }
        /// <summary>
        /// Drops the first three characters, so "US-CA" yields "CA".
        /// </summary>
        public string SubdivisionCode { get { return IsoCode.Substring(3); } }
        /// <summary>
        /// Takes the first two characters, so "US-CA" yields "US".
        /// </summary>
        public string CountryIsoAlpha2Code { get { return IsoCode.Substring(0, 2); } }
        public bool Active { get; set; }

        private Subdivision(string isoCode, string name, bool active)
        {
            IsoCode = isoCode;
            Name = name;
            Active = active;
        }

        public static ICollection<Subdivision> GetSubdivisions()
        {
            // Hands back the dictionary's live value collection, not a snapshot.
            return subdivisionDictionary.Values;
        }

        public static IEnumerable<Subdivision> GetActiveSubdivisions()
        {
            // Deferred query: the Active flags are read when the caller enumerates it.
            return subdivisionDictionary.Values.Where(s => s.Active);
        }

        public static Subdivision GetSubdivisionByIsoCode(string isoCode)
        {
            if (string.IsNullOrEmpty(isoCode))
                return null;

            Subdivision subdivision = null;
            // A missing key leaves subdivision null, so unknown codes return null.
            subdivisionDictionary.TryGetValue(isoCode.ToUpperInvariant(), out subdivision);

            return subdivision;
        }

        public static Subdivision GetSubdivisionByName(string name, string countryIsoAlpha2Code)
        {
            if (string.IsNullOrEmpty(name))
                return null;

            // Matches on the "XX-" prefix and compares names case-insensitively by upper-casing
            // both sides; if several match, the first one enumerated wins.
            return subdivisionDictionary.Values.Where(s => s.IsoCode.StartsWith(countryIsoAlpha2Code + "-") && s.Name.ToUpper() == name.ToUpper()).FirstOrDefault();
        }

        public static List<Subdivision> GetActiveSubdivisionsByCountryCode(string isoAlpha2Code)
        {
            Country country = Country.GetCountryByIsoAlpha2Code(isoAlpha2Code);
            // An unknown country gives an empty list rather than null.
            if (country != null)
                return country.ActiveSubdivisions.Select(s => s.Copy()).ToList();
            else
                return new List<Subdivision>();
        }

        public static List<Subdivision> GetSubdivisionsByCountryCode(string isoAlpha2Code)
        {
            Country country = Country.GetCountryByIsoAlpha2Code(isoAlpha2Code);
            if (country != null)
                return country.Subdivisions.Select(s => s.Copy()).ToList();
            else
                return new List<Subdivision>();

        }
    }
}
