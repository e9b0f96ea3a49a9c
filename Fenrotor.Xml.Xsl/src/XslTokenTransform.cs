using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Text.RegularExpressions;

namespace Fenrotor.Xml.Xsl
{
    public class XslTokenTransform
    {

        private XslTokenTransform()
        {
        }


        public static string UnescapeTokens(string xslText)
        {
            // Reverses EscapeTokens, turning "[#[xsl:if test='x']#]" back into "{xsl:if
            // test='x'}".
            return Regex.Replace(xslText, @"\[#\[(/?xsl:.+?)\]#\]", "{$1}", RegexOptions.Singleline);
        }
        public static string EscapeTokens(string xslText)
        {
            return Regex.Replace(xslText, @"{(/?xsl:.+?)}", "[#[$1]#]", RegexOptions.Singleline);

        }

        //Normalises XLST for transformation, extracting string literals and replacing tokens
        public static string Transform(XElement xInput, string xslText, bool decodeHtml)
        {
            List<string> stringLiterals = new List<string>();
            int lastIx = 0;
            int iString = 0;
            string normalisedFormula = "";

            MatchCollection matches = Regex.Matches(xslText, @"({/?xsl:.+?})", RegexOptions.Singleline); //looks for xsl tokens

            if (matches.Count == 0)
            {
                return xslText;
            }

            foreach (Match match in matches)
            {
                // Text between the previous token and this one; for "Hi {xsl:value-of
                // select='n'/}" this is "Hi ", stored as literal 0 and replaced by [[0]].
                string str = xslText.Substring(lastIx, match.Groups[1].Index - lastIx);
                //don't include whitespace in string literals
                if (str == "" || Regex.Match(str, @"^\s+$").Success || str == "\r\n" || str == "\n")
                {
                    normalisedFormula += str;
                }
                else
                {
                    stringLiterals.Add(str);
                    normalisedFormula += ("[[" + iString.ToString() + "]]"); //replace string literal with placeholder index
                    iString += 1;
                }
                normalisedFormula += match.Groups[1].Value;
                lastIx = (match.Groups[1].Index + match.Groups[1].Length);
            }

            // Any text after the last token, including pure whitespace, becomes one more literal,
            // so "{xsl:value-of select='a'/} x" yields placeholder [[0]] for " x".
            if (xslText.Length >= lastIx + 1)
            {
                stringLiterals.Add(xslText.Substring(lastIx));
                normalisedFormula += ("[[" + iString.ToString() + "]]");
            }

            //replace tokens with angle brackets
            normalisedFormula = normalisedFormula.Replace("{", "<").Replace("}", ">");

            //decode quotes
            if (decodeHtml)
            {
                normalisedFormula = normalisedFormula.Replace("&quot;", "\"").Replace("&#34;", "\"").Replace("&#39;", "'");
            }

            //wrap the formula as a full xslt transform
            if (normalisedFormula.IndexOf("<xsl:template") < 0)
            {
                // Without a template, the whole formula runs once for the document root; the extra
                // root element lets several sibling results form one well-formed output.
                normalisedFormula = "<xsl:template match=\"/\"><root>" + normalisedFormula + "</root></xsl:template>";
            }
            else //wrap content of xsl:template in additional root element, so formulas can contain multiple sibling nodes
            {
                // Only the first opening tag gains a root element; .+? stops at the first '>', so
                // a template tag containing '>' inside an attribute would be split.
                normalisedFormula = Regex.Replace(normalisedFormula, @"(<xsl:template.+?>)", "$1<root>");
                normalisedFormula = Regex.Replace(normalisedFormula, @"(</xsl:template>)", "</root>$1");
            }

            if (!normalisedFormula.StartsWith("<xsl:transform"))
            {
                if (XslPermission.HasAspNetHostingPermission)
                {
                    normalisedFormula = String.Concat("<xsl:transform version=\"2.0\" ", "xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\">", normalisedFormula, "</xsl:transform>");
                }
                else
                {
                    normalisedFormula = String.Concat("<xsl:transform version=\"1.0\" ", "xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\">", normalisedFormula, "</xsl:transform>");
                }
            }

            //invoke transform
            XslTransform transform = new XslTransform();
            System.Xml.Linq.XDocument xOutput = transform.Transform(xInput, normalisedFormula);

            //return the result, retrieving string literals that were extracted earlier.
            if (!xOutput.Root.IsEmpty)
            {
                // Every child of the output root is kept, so a result with several
                // top-level nodes keeps all of them in order.
                normalisedFormula = String.Concat(xOutput.Root.Nodes().Select(n => n.ToString()));
            }
            else
            {
                normalisedFormula = "";
            }

            // Literals are restored in index order; a literal whose text itself contains "[[n]]"
            // for a later n would be replaced again.
            for (int i = 0; i < stringLiterals.Count; i++)
            {
                normalisedFormula = normalisedFormula.Replace("[[" + i.ToString() + "]]", stringLiterals[i]);
            }

            return normalisedFormula;
        }
    }
}
