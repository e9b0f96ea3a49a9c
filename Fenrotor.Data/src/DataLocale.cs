using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml.Linq;

namespace Fenrotor.Data
{
    /// <summary>
    /// Reads and writes translated text held as one element with one attribute per culture code,
    /// for example &lt;locale en-US="Hi" fr-FR="Salut" /&gt;.
    /// </summary>
    public class DataLocale
    {
        /// <summary>
        /// Given an xml string containing locale information, returns the localized text corresponding to specific culture
        /// </summary>
        /// <param name="xmlLocale">a string (captured from SQL XML) containing possible localizations</param>
        /// <param name="cultureCode">culture we're looking for</param>
        /// <returns>the value associated with that culture</returns>
        public static string GetValue(string xmlLocale, string cultureCode)
        {
            // Null or empty input yields null rather than an empty string, so callers can tell "no
            // localization data" apart from "no match found".
            if (string.IsNullOrEmpty(xmlLocale))
            {
                return null;
            }

            // XElement.Parse throws on malformed XML; only null and empty strings are screened out
            // before it.
            var xLang = XElement.Parse(xmlLocale);
            return GetValue(xLang, cultureCode);
        }

        /// <summary>
        /// Given an xml string containing locale information, returns the localized text corresponding to the current thread's culture
        /// </summary>
        /// <param name="xmlLocale">a string (captured from SQL XML) containing possible localizations</param>
        /// <returns>the value associated with that culture</returns>
        public static string GetValue(string xmlLocale)
        {
            return GetValue(xmlLocale, Thread.CurrentThread.CurrentCulture.Name);
        }

        /// <summary>
        /// Given an xml element containing locale information, returns the localized text corresponding to current thread's culture
        /// </summary>
        /// <param name="xLocale">an element containing information about possible localizations</param>
        /// <returns>the value associated with the current thread's culture</returns>
        public static string GetValue(XElement xLocale)
        {
            return GetValue(xLocale, Thread.CurrentThread.CurrentCulture.Name);
        }

        /// <summary>
        /// Given an xml element containing locale information, returns the localized text corresponding to current thread's culture, and optionally tries to find a valid localization if not
        /// </summary>
        /// <param name="xLocale">an element containing information about possible localizations</param>
        /// <param name="attemptFallback">exact match only (false) or also find appropriate match (true)</param>
        /// <returns>the value associated with the current thread's culture</returns>
        public static string GetValue(XElement xLocale, bool attemptFallback)
        {
            return GetValue(xLocale, Thread.CurrentThread.CurrentCulture.Name, attemptFallback);
        }

        /// <summary>
        /// Given an xml element containing locale information, returns the localized text corresponding to specific culture
        /// </summary>
        /// <param name="xLocale">an element containing information about possible localizations</param>
        /// <param name="cultureCode">culture code for the value we're looking for</param>
        /// <returns>the value associated with the current thread's culture</returns>
        public static string GetValue(XElement xLocale, string cultureCode)
        {
            return GetValue(xLocale, cultureCode, true);
        }

        /// <summary>
        /// Given an xml element containing locale information, returns the localized text corresponding to specific culture, and optionally tries to find a valid localization if not
        /// </summary>
        /// <param name="xLocale">an element containing information about possible localizations</param>
        /// <param name="cultureCode">culture code for the value we're looking for</param>
        /// <param name="attemptFallback">exact match only (false) or also find appropriate match (true)</param>
        /// <returns>the value associated with the current thread's culture</returns>
        public static string GetValue(XElement xLocale, string cultureCode, bool attemptFallback)
        {
            // A null element gives null, while a missing culture on a present element gives an
            // empty string.
            if (xLocale == null)
            {
                return null;
            }

            //first we try to find the exact culture
            foreach (XAttribute a in xLocale.Attributes())
            {
                if (a.Name.LocalName == cultureCode)
                {
                    return xLocale.Attribute(a.Name).Value;
                }
            }

            // With fallback disabled, a non-matching culture always ends in an empty string, never
            // null.
            if (attemptFallback)
            {
                //second we try to look for the same language first
                XAttribute foundMatch =
                    (from a in xLocale.Attributes() where a.Name.LocalName.StartsWith(cultureCode.Substring(0, cultureCode.IndexOf("-") + 1)) select a).
                        FirstOrDefault();
                // The first attribute in document order wins, so attribute order decides which
                // sibling culture is chosen.
                if (foundMatch != null)
                {
                    return foundMatch.Value;
                }

                //third we know en-US is always supposed to exist so we use it if it's there
                if (xLocale.Attribute(en_US_locale_code) == null)
                {
                    // Without "en-US", any "en-" culture is accepted; the first one in document
                    // order wins.
                    XAttribute anyEnglish =
                        (from a in xLocale.Attributes() where a.Name.LocalName.StartsWith("en-") select a).
                            FirstOrDefault();
                    if (anyEnglish != null)
                    {
                        return anyEnglish.Value;
                    }
                    // An element with neither a same-language culture nor any English culture
                    // yields an empty string, not null.
                    return string.Empty;
                }
                return xLocale.Attribute(en_US_locale_code).Value;
            }

            return string.Empty;
        }

        /// <summary>
        /// Given an xml element containing locale information, returns a dictionary containing all of the values
        /// </summary>
        /// <param name="xLocale">an element containing information about possible localizations</param>
        /// <returns>a List of all of the localization values</returns>
        public static Dictionary<string, string> GetAllLocales(XElement xLocale)
        {
            // Keys are local names; if two attributes share a local name in different namespaces,
            // the later one overwrites the earlier.
            var l = new Dictionary<string, string>();
            if (xLocale != null)
            {
                foreach (XAttribute a in xLocale.Attributes())
                {
                    // The default namespace declaration is excluded so only culture attributes
                    // come back.
                    if (a.Name.LocalName != "xmlns") l[a.Name.LocalName] = xLocale.Attribute(a.Name).Value;
                }
            }
            return l;
        }

        /// <summary>
        /// Given an xml element containing locale information, returns a list of all of the values for any language
        /// </summary>
        /// <param name="xLocale">an element containing information about possible localizations</param>
        /// <returns>a List of all of the localization values</returns>
        public static List<string> GetAllValueAnyLocale(XElement xLocale)
        {
            var l = new List<string>();
            if (xLocale != null)
            {
                foreach (XAttribute a in xLocale.Attributes())
                {
                    // Values keep document order and are not deduplicated, so equal texts under
                    // different cultures all appear.
                    if (a.Name.LocalName != "xmlns") l.Add(xLocale.Attribute(a.Name).Value);
                }
            }
            return l;
        }

        /// <summary>
        /// Creates a new element containing the given text at the culture of the current thread
        /// </summary>
        /// <param name="value">the sentence to add at the culture of the current thread</param>
        /// <returns>a XElement containing the new localization</returns>
        public static XElement SetValue(string value)
        {
            // The root element is always named "locale"; the result is never null here unless
            // value is null.
            return SetValue(new XElement("locale"), Thread.CurrentThread.CurrentCulture.Name, value);
        }

        /// <summary>
        /// Given an xml string containing locale information, adds or replace the localized text corresponding to a specific culture at the specific culture of the current thread, and returns a a new element containing the changed information about the locale
        /// </summary>
        /// <param name="xmlLocale">a string (captured from SQL XML) containing possible localizations</param>
        /// <param name="value">the sentence to add/replace at this specific culture</param>
        /// <returns>a XElement containing the new set of all localizations with the specified one changed</returns>
        public static XElement SetValue(string xmlLocale, string value)
        {
            // Empty input starts a fresh "locale" element instead of being parsed, since parsing
            // an empty string would throw.
            if (string.IsNullOrEmpty(xmlLocale))
            {
                return SetValue(new XElement("locale"), Thread.CurrentThread.CurrentCulture.Name, value);
            }
            return SetValue(XElement.Parse(xmlLocale), Thread.CurrentThread.CurrentCulture.Name, value);
        }

        /// <summary>
        /// Given an xml string containing locale information, adds or replace the localized text corresponding to a specific culture, and returns a a new element containing the changed information about the locale
        /// </summary>
        /// <param name="xmlLocale">a string (captured from SQL XML) containing possible localizations</param>
        /// <param name="cultureCode">culture code for the value we're replacing/adding</param>
        /// <param name="value">the sentence to add/replace at this specific culture</param>
        /// <returns>a XElement containing the new set of all localizations with the specified one changed</returns>
        public static XElement SetValue(string xmlLocale, string cultureCode, string value)
        {
            if (string.IsNullOrEmpty(xmlLocale))
            {
                return SetValue(new XElement("locale"), cultureCode, value);
            }
            return SetValue(XElement.Parse(xmlLocale), cultureCode, value);
        }

        /// <summary>
        /// Given an xml element containing locale information, adds or replace the localized text corresponding to a specific culture, and returns a a new element containing the changed information about the locale
        /// </summary>
        /// <param name="xLocale">an element containing information about possible localizations</param>
        /// <param name="value">the sentence to add/replace at this specific culture</param>
        /// <returns>a XElement containing the new set of all localizations with the specified one changed</returns>
        public static XElement SetValue(XElement xLocale, string value)
        {
            return SetValue(xLocale, Thread.CurrentThread.CurrentCulture.Name, value);
        }

        /// <summary>
        /// Given an xml element containing locale information, adds or replace the localized text corresponding to a specific culture, and returns a a new element containing the changed information about the locale
        /// </summary>
        /// <param name="xLocale">an element containing information about possible localizations</param>
        /// <param name="cultureCode">culture code for the value we're replacing/adding</param>
        /// <param name="value">the sentence to add/replace at this specific culture</param>
        /// <returns>a XElement containing the new set of all localizations with the specified one changed</returns>
        public static XElement SetValue(XElement xLocale, string cultureCode, string value)
        {
            // The element passed in is never modified; the XElement copy constructor makes a deep
            // copy, so the caller keeps the original and must use the return value.
            if (xLocale == null)
            {
                xLocale = new XElement("locale");
            }
            else
            {
                xLocale = new XElement(xLocale);
            }

            // A null value means "remove this culture" rather than storing an empty attribute.
            if (value != null)
            {
                // XAttribute rejects a null value, so the null case is handled separately below.
                if (xLocale.Attribute(cultureCode) == null)
                {
                    xLocale.Add(new XAttribute(cultureCode, value));
                }
                else
                {
                    xLocale.Attribute(cultureCode).Value = value;
                }
            }
            else if (xLocale.Attribute(cultureCode) != null)
            {
                xLocale.Attribute(cultureCode).Remove();
            }

            // Removing the last culture makes the method return null instead of an empty element,
            // so callers can store no XML at all.
            if (xLocale.Attributes().Count() == 0)
            {
                return null;
            }
            return xLocale;
        }

        //Accessory reference to better known locale
        private const string en_US_locale_code = "en-US";

        //This shut off "public constructor" from stylecop rules
        protected DataLocale()
        { }
    }
}
