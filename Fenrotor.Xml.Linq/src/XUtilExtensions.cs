using System.Collections.Generic;
using System.Xml.Linq;

namespace Fenrotor.Xml.Linq
{
    /// <summary>
    /// XUtil.GetValues called as an extension (<c>element.GetValues()</c>). Generic, so that where
    /// Fenrotor.Data.Dnn is imported too, its ContentLocale.GetValues stays the one chosen.
    /// </summary>
    public static class XUtilExtensions
    {
        public static List<string> GetValues<T>(this T xElement) where T : XElement
        {
            return XUtil.GetValues(xElement);
        }
    }
}
