// DNN's sitemap (SiteMap.aspx): the URLs of each sitemap provider the site registers, as the
// sitemaps.org XML that DNN's sitemap handler writes.
using System;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Xml;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Services.Sitemap;

namespace Fenrotor.Host
{
    public class SitemapHandler : IHttpHandler
    {
        public bool IsReusable
        {
            get { return true; }
        }

        public void ProcessRequest(HttpContext context)
        {
            var settings = PortalSettings.Current;
            context.Response.ContentType = "text/xml";
            // The writer sits on Response.Output. Disposing it at the end of the using block
            // flushes the finished document.
            using (var writer = XmlWriter.Create(context.Response.Output, new XmlWriterSettings { Indent = true }))
            {
                // Every url element below inherits the sitemaps.org namespace set on this root.
                writer.WriteStartElement("urlset", "http://www.sitemaps.org/schemas/sitemap/0.9");
                // Providers that are not Enabled are skipped. Each enabled provider is asked for
                // the current portal's URLs, in list order.
                foreach (var provider in SiteFile.SitemapProviders.Where(p => p.Enabled))
                    foreach (var url in provider.GetUrls(settings.PortalId, settings, "1.0"))
                    {
                        writer.WriteStartElement("url");
                        // A null Url becomes an empty loc instead of throwing.
                        string loc = url.Url ?? string.Empty;
                        writer.WriteElementString("loc", loc.StartsWith("/") ? context.Request.Url.GetLeftPart(UriPartial.Authority) + loc : loc);
                        // The invariant culture keeps the date as yyyy-MM-dd whatever the server's
                        // culture.
                        writer.WriteElementString("lastmod", url.LastModified.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
                        // Writes the enum value's name in lower case.
                        writer.WriteElementString("changefreq", url.ChangeFrequency.ToString().ToLowerInvariant());
                        // When OverridePriority is set, the provider's priority replaces every
                        // URL's own. "F1" with the invariant culture writes one decimal with a
                        // dot, so 1 becomes "1.0" and 0.5 becomes "0.5".
                        writer.WriteElementString("priority", (provider.OverridePriority ? provider.Priority : url.Priority).ToString("F1", CultureInfo.InvariantCulture));
                        writer.WriteEndElement();
                    }
                writer.WriteEndElement();
            }
        }
    }
}
