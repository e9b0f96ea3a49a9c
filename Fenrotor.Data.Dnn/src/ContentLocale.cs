using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Services.Localization;

namespace Fenrotor.Data.Dnn
{
    public static class ContentLocale
    {
        /// <summary>The marker and default culture of a locale-prefixed name, as the wiki's queries match
        /// them: '#Locale##' + culture + '#'.</summary>
        public const string LocaleIdentifier = "#Locale#";
        public const string DefaultLocale = "en-US";

        #region Public methods

        /// <summary>
        /// Gets the value of the locale element which matches given culture code. If the locale element does
        /// not contain the given culture, fallback is attempted: portal settings > default language > system language
        /// then the first en-xxx, then empty string
        /// </summary>
        public static string GetValue(this XElement xLocale, string cultureCode)
        {
            return GetValue(xLocale, cultureCode, true);
        }

        /// <summary>
        /// Gets the value of the locale element which matches given culture code. If the locale element does
        /// not contain the given culture, fallback can be attempted based on attemptFallback: 
        /// portal settings > default language > system language, then the first en-xxx, then empty string
        /// </summary>
        public static string GetValue(this XElement xLocale, string cultureCode, bool attemptFallback)
        {
            // Null input gives null, while a found-nothing lookup gives an empty string; callers
            // that test for empty text need to handle both.
            if (xLocale == null)
                return null;

            // Compares only the local name, so an attribute in any namespace whose local name
            // equals the culture code matches. The first such attribute in document order is the
            // one tested.
            foreach (var language in xLocale.Attributes())
            {
                var langName = language.Name;
                // Exact, case-sensitive comparison: "en-us" does not match an attribute named
                // "en-US". A null cultureCode never matches, so it falls through to fallback.
                if (langName.LocalName == cultureCode)
                    return xLocale.Attribute(langName).Value;
            }

            // With fallback disabled, a missing culture yields an empty string and no portal or
            // locale lookups are made.
            if (attemptFallback)
            {
                // fallback
                Locale locale = LocaleController.Instance.GetLocale(cultureCode);
                // Fallback culture is used only if the element actually carries an attribute for
                // it. A null locale or an empty Fallback skips to the portal default rather than
                // failing.
                if (locale != null && !string.IsNullOrEmpty(locale.Fallback) && xLocale.Attribute(locale.Fallback) != null)
                {
                    return xLocale.Attribute(locale.Fallback).Value;
                }

                // default language
                var settings = PortalController.Instance.GetCurrentPortalSettings();
                // Settings can be null outside a portal request, in which case this step is
                // skipped and lookup moves on to the system locale.
                if (settings != null && xLocale.Attribute(settings.DefaultLanguage) != null)
                {
                    return xLocale.Attribute(settings.DefaultLanguage).Value;
                }

                // system locale
                // effectively, this means that + if culture code does not support en-US, and you are requesting en-US, 
                //      you are pretty much guaranteed to get back the en-US version
                if (xLocale.Attribute(Localization.SystemLocale) == null)
                {
                    // Only reached when the system-locale attribute is absent. Takes the first
                    // attribute in document order whose name starts with "en-", so with en-GB
                    // before en-US the en-GB text wins; the match is case-sensitive.
                    var enUsLocale = xLocale.Attributes().Where(a => a.Name.LocalName.StartsWith("en-")).FirstOrDefault();
                    if (enUsLocale != null)
                        return enUsLocale.Value;
                    else
                        return String.Empty;
                }
                else
                    return xLocale.Attribute(Localization.SystemLocale).Value;
            }

            // Reached only when attemptFallback is false; every fallback path returns above.
            return string.Empty;
        }
        
        /// <summary>
        /// Gets the value of the locale element which matches current culture from currentThread. If the locale element does
        /// not contain the given culture, fallback is attempted: portal settings > default language > system language
        /// then the first en-xxx, then empty string
        /// </summary>
        public static string GetValue(this XElement xLocale)
        {
            // Uses the thread's CurrentCulture name, such as "en-US", not CurrentUICulture.
            return GetValue(xLocale, Thread.CurrentThread.CurrentCulture.Name);
        }

        /// <summary>
        /// Gets the value of the locale element which matches current culture from currentThread. If the locale element does
        /// not contain the given culture, fallback is attempted based on attemptFallback: 
        /// portal settings > default language > system language, then the first en-xxx, then empty string
        /// </summary>
        public static string GetValue(this XElement xLocale, bool attemptFallback)
        {
            return GetValue(xLocale, Thread.CurrentThread.CurrentCulture.Name, attemptFallback);
        }

        /// <summary>
        /// Gets the value of the Xml element where locales are serialized and locale value matches given culture code. 
        /// If the locale element does not contain the given culture, fallback is attempted: 
        /// portal settings > default language > system language, then the first en-xxx, then empty string
        /// </summary>
        public static string GetValue(string xmlLocale, string cultureCode)
        {
            // Null or empty XML returns null, not an empty string, matching the null-element
            // overload.
            if (string.IsNullOrEmpty(xmlLocale))
                return null;

            // Malformed XML is not caught here; XElement.Parse throws on it.
            XElement xLocale = XElement.Parse(xmlLocale);
            return GetValue(xLocale, cultureCode);
        }

        /// <summary>
        /// Gets the value of the Xml element where locales are serialized and locale value matches current culture from currentThread. 
        /// If the locale element does not contain the given culture, fallback is attempted: 
        /// portal settings > default language > system language, then the first en-xxx, then empty string
        /// </summary>
        public static string GetValue(string xmlLocale)
        {
            return GetValue(xmlLocale, Thread.CurrentThread.CurrentCulture.Name);
        }

        /// <summary>
        /// Create a copy of the locale from the given xml element into a Dictionary, mapping locale name to 
        /// locale value
        /// </summary>
        public static Dictionary<string, string> GetAllLocales(this XElement xLocale)
        {
            // Reading and writing of the dictionary and value forms is delegated to DataLocale;
            // this class only adds the culture-aware lookup in GetValue.
            return DataLocale.GetAllLocales(xLocale);
        }

        /// <summary>
        /// Retrieves all values, disregarding named locale
        /// </summary>
        public static List<string> GetAllValueAnyLocale(this XElement xLocale)
        {
            return DataLocale.GetAllValueAnyLocale(xLocale);
        }

        /// <summary>
        /// Gets the simple values held in an element, in document order: the element's own value when
        /// it has no child elements, else the values of its leaf descendants. Never null.
        /// </summary>
        public static List<string> GetValues(this XElement xElement)
        {
            var values = new List<string>();
            if (xElement == null) return values;
            if (!xElement.HasElements) values.Add(xElement.Value);
            else values.AddRange(xElement.Descendants().Where(e => !e.HasElements).Select(e => e.Value));
            return values;
        }

        /// <summary>
        /// Add a new name + value to the xml, overwriting if named locale already exists. Appends to the greater xml object if 
        /// Xml is null or does not match the expected format
        /// </summary>
        public static XElement SetValue(this XElement xLocale, string cultureCode, string value)
        {
            return DataLocale.SetValue(xLocale, cultureCode, value);
        }

        /// <summary>
        /// Assumes that there is only one value regardless of locale
        /// </summary>
        public static XElement SetValue(this XElement xLocale, string value)
        {
            return DataLocale.SetValue(xLocale, value);
        }

        /// <summary>
        /// Add a new name + value to the xml, overwriting if named locale already exists. Creates new xml object if 
        /// one is already serialized into the xml string, but does not match the expected format
        /// </summary> 
        public static XElement SetValue(string xmlLocale, string cultureCode, string value)
        {
            return DataLocale.SetValue(xmlLocale, cultureCode, value);
        }

        /// <summary>
        /// Add a new name + value to the xml, overwriting if named locale already exists. Creates new xml object if 
        /// one is already serialized into the xml string, but does not match the expected format
        /// </summary> 
        public static XElement SetValue(string xmlLocale, string value)
        {
            return DataLocale.SetValue(xmlLocale, value);
        }

        /// <summary>
        /// Assumes that there is only one value regardless of locale
        /// </summary> 
        public static XElement SetValue(string value)
        {
            return DataLocale.SetValue(value);
        }

        #endregion
    }
}
