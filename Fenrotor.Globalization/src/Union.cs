/*
 * Keeps a fixed list of 27 Country objects for the European Union member codes and answers
 * membership checks against it. The static constructor fills the list once, before the class is
 * first used, by looking up each two-letter code through Country.GetCountryByIsoAlpha2Code, so the
 * Country data must be loadable at that moment. IsEuropeanUnion and GetEuropeanCountries both read
 * this single shared list.
 */
using System;
using System.Collections.Generic;

namespace Fenrotor.Globalization
{
    public class Union
    {
        /// <summary>
        /// Built once in the static constructor and then shared by both public methods.
        /// </summary>
        private static List<Country> europeanCountries;

        static Union()
        {
            europeanCountries = new List<Country>();
            europeanCountries.Add(Country.GetCountryByIsoAlpha2Code("AT"));
            europeanCountries.Add(Country.GetCountryByIsoAlpha2Code("BE"));
            europeanCountries.Add(Country.GetCountryByIsoAlpha2Code("BG"));
            europeanCountries.Add(Country.GetCountryByIsoAlpha2Code("CY"));
            europeanCountries.Add(Country.GetCountryByIsoAlpha2Code("CZ"));
            europeanCountries.Add(Country.GetCountryByIsoAlpha2Code("DE"));
            europeanCountries.Add(Country.GetCountryByIsoAlpha2Code("DK"));
            europeanCountries.Add(Country.GetCountryByIsoAlpha2Code("EE"));
            europeanCountries.Add(Country.GetCountryByIsoAlpha2Code("GR"));
            europeanCountries.Add(Country.GetCountryByIsoAlpha2Code("ES"));
            europeanCountries.Add(Country.GetCountryByIsoAlpha2Code("FI"));
            europeanCountries.Add(Country.GetCountryByIsoAlpha2Code("FR"));
            europeanCountries.Add(Country.GetCountryByIsoAlpha2Code("HR"));
            europeanCountries.Add(Country.GetCountryByIsoAlpha2Code("HU"));
            europeanCountries.Add(Country.GetCountryByIsoAlpha2Code("IE"));
            europeanCountries.Add(Country.GetCountryByIsoAlpha2Code("IT"));
            europeanCountries.Add(Country.GetCountryByIsoAlpha2Code("LT"));
            europeanCountries.Add(Country.GetCountryByIsoAlpha2Code("LU"));
            europeanCountries.Add(Country.GetCountryByIsoAlpha2Code("LV"));
            europeanCountries.Add(Country.GetCountryByIsoAlpha2Code("MT"));
            europeanCountries.Add(Country.GetCountryByIsoAlpha2Code("NL"));
            europeanCountries.Add(Country.GetCountryByIsoAlpha2Code("PL"));
            europeanCountries.Add(Country.GetCountryByIsoAlpha2Code("PT"));
            europeanCountries.Add(Country.GetCountryByIsoAlpha2Code("RO"));
            europeanCountries.Add(Country.GetCountryByIsoAlpha2Code("SE"));
            europeanCountries.Add(Country.GetCountryByIsoAlpha2Code("SI"));
            europeanCountries.Add(Country.GetCountryByIsoAlpha2Code("SK"));
        }

        /// <summary>
        /// Private, so the class is never instantiated and is used only through its static members.
        /// </summary>
        private Union() { }


        /// <summary>
        /// Null or empty input returns false before the list is searched.
        /// </summary>
        public static bool IsEuropeanUnion(string countryCode)
        {
            if (String.IsNullOrEmpty(countryCode))
                return false;

            // Upper-cases the input before comparing, so "de" matches the stored "DE" entry; the
            // comparison against IsoAlpha2Code itself is exact.
            return europeanCountries.Exists(scountry => scountry.IsoAlpha2Code == countryCode.ToUpperInvariant());
        }

        public static List<Country> GetEuropeanCountries()
        {
            // Returns the shared list itself, so any change a caller makes to it also changes what
            // IsEuropeanUnion reports.
            return europeanCountries;
        }
    }
}
