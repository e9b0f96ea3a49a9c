using System.Collections.Generic;
using System.Text;
using System.Xml.Linq;

namespace Fenrotor.Xml.Linq
{
    /// <summary>
    /// Static helpers only; the private constructor blocks instances.
    /// </summary>
    public class XUtil
    {
        private XUtil() { }

        /// <summary>
        /// true if the provided string is an XML; otherwise false.
        /// The HTML is not supported.
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        public static bool IsXml(string xml)
        {
            if (xml == null)
                return false;

            // Only the first and last non-whitespace characters are checked, so "<a>junk<b>"
            // passes and well-formedness is never verified.
            return xml.TrimStart().StartsWith("<") && xml.TrimEnd().EndsWith(">");
        }

        /// <summary>
        /// true if the provided instance of an XElement is null or empty; otherwise false.
        /// </summary>
        /// <param name="xElement"></param>
        /// <returns></returns>
        public static bool IsNullOrEmpty(XElement xElement)
        {
            if (xElement == null)
                return true;

            // Value concatenates all descendant text, so an element with only whitespace text is
            // not empty, and one with only attributes is.
            if (!xElement.HasElements && string.IsNullOrEmpty(xElement.Value))
                return true;

            return false;
        }

        /// <summary>
        /// Null passes through as null instead of throwing.
        /// </summary>
        public static string ConvertToString(XElement xElement)
        { 
            if (xElement == null) 
                return null;

            return xElement.ToString(); 
        }

        /// <summary>
        /// Gets all the simple values of an XML document inside an XElement.
        /// </summary>
        /// <param name="xElement"></param>
        /// <returns></returns>
        public static List<string> GetValues(XElement xElement)
        {
            // Never null; a null element yields an empty list.
            var values = new List<string>();
            GetValuesInternal(xElement, values);
            return values;
        }

        /// <summary>
        /// Gets all the simple values of an XML document inside an XElement.
        /// </summary>
        /// <param name="xElement"></param>
        /// <param name="list"></param>
        private static void GetValuesInternal(XElement xElement, List<string> list)
        {
            if (xElement != null)
            {
                // Depth-first, document order; an element with children contributes nothing
                // itself, so mixed text beside child elements is dropped.
                if (xElement.HasElements) foreach (var e in xElement.Elements()) GetValuesInternal(e, list);
                else list.Add(xElement.Value);
            }
        }

        /// <summary>
        /// Sanitizes a name of an XML element that can be used in a XPath expression.
        /// 
        /// Rules:
        /// Names of a node must contain letters, digits, underscores, and/or periods.
        /// Names must not start with a number or punctuation character.
        /// Names cannot start with the letters xml (or XML, or Xml - or any combination thereof).
        /// </summary>
        /// <param name="xmlName"></param>
        /// <returns></returns>
        public static string SanitizeName(string xmlName)
        {
            // We cannot allow empty name.
            if (string.IsNullOrEmpty(xmlName))
                return "_";

            // Remove any invalid characters from the xmlName string.
            var sb = new StringBuilder(xmlName);
            // Replacing in place keeps the length, so "a-b c" becomes "a_b_c" and distinct inputs
            // can collide.
            for (int i = 0; i < sb.Length; i++)
                if (!char.IsLetterOrDigit(sb[i]) && sb[i] != '.' && sb[i] != '_') sb[i] = '_';
            // Checking "xml" after replacement means "x-m-l" ("x_m_l") is not prefixed, while
            // "XmlData" becomes "_XmlData".
            xmlName = sb.ToString();

            // Name cannot start with the letters xml, or with anything but a letter.
            if (xmlName.ToLower().StartsWith("xml") || !char.IsLetter(xmlName[0]))
                xmlName = "_" + xmlName;

            return xmlName;
        }
    }
}
