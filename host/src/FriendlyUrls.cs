// DNN's friendly URL rewriting in the host: a request for "/<page path>/<segments...>" (no file of
// that name) is rewritten to Default.aspx with the page's tab id. The segments are first offered to
// the registered extension URL providers (TransformFriendlyUrlToQueryString); when none takes them,
// they are read as DNN reads them, "/name/value" pairs of the query string.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Entities.Urls;
using SiteStore = DotNetNuke.StandIn.Site;

namespace Fenrotor.Host
{
    public static class FriendlyUrls
    {
        public static void Rewrite(HttpContext context)
        {
            string path = context.Request.AppRelativeCurrentExecutionFilePath.TrimStart('~', '/');
            if (path.Length == 0 || path.StartsWith("DesktopModules/", StringComparison.OrdinalIgnoreCase) || System.IO.File.Exists(context.Request.PhysicalPath)) return;
            var segments = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(HttpUtility.UrlDecode).ToList();

            // The page: "tabid/<n>" or the longest page path ("//Parent//Page") the segments start with.
            TabInfo tab = null;
            int used = 0;
            int tabId;
            if (segments.Count >= 2 && string.Equals(segments[0], "tabid", StringComparison.OrdinalIgnoreCase) && int.TryParse(segments[1], out tabId))
            {
                tab = SiteStore.GetTab(tabId);
                used = 2;
            }
            else
            {
                List<TabInfo> tabs;
                lock (SiteStore.SyncRoot) tabs = SiteStore.Tabs.Where(t => t.PortalID == SiteFile.PortalId).ToList();
                foreach (var candidate in tabs)
                {
                    var tabSegments = candidate.TabPath.Split(new[] { "//" }, StringSplitOptions.RemoveEmptyEntries);
                    if (tabSegments.Length > used && tabSegments.Length <= segments.Count
                        && tabSegments.Select((s, i) => string.Equals(s, segments[i], StringComparison.OrdinalIgnoreCase)).All(m => m))
                    {
                        tab = candidate;
                        used = tabSegments.Length;
                    }
                }
            }
            if (tab == null) return;
            var parameters = segments.Skip(used).ToArray();
            if (parameters.Length > 0 && parameters[parameters.Length - 1].EndsWith(".aspx", StringComparison.OrdinalIgnoreCase))
                parameters = parameters.Take(parameters.Length - 1).ToArray();

            var query = new StringBuilder("tabid=" + tab.TabID);
            string custom = string.Empty;
            if (parameters.Length > 0)
            {
                PortalAliasInfo alias;
                lock (SiteStore.SyncRoot) alias = SiteStore.PortalAliases.FirstOrDefault(a => a.PortalID == SiteFile.PortalId);
                var portal = SiteStore.GetPortal(SiteFile.PortalId);
                string cultureCode = (portal == null ? null : portal.DefaultLanguage) ?? "en-US";
                foreach (var provider in SiteFile.UrlProviders.Where(p => p.ProviderConfig.IsActive))
                {
                    var messages = new List<string>();
                    int status;
                    string location;
                    custom = provider.TransformFriendlyUrlToQueryString(parameters, tab.TabID, tab.PortalID, new FriendlyUrlOptions(), cultureCode, alias, ref messages, out status, out location) ?? string.Empty;
                    if ((status == 301 || status == 302) && !string.IsNullOrEmpty(location))
                    {
                        context.Response.RedirectLocation = location;
                        context.Response.StatusCode = status;
                        context.ApplicationInstance.CompleteRequest();
                        return;
                    }
                    if (status == 404) throw new HttpException(404, "Not found: " + path);
                    if (custom.Length > 0) break;
                }
            }

            if (custom.Length > 0)
            {
                // A provider's answer: "name/value/..." path pairs, then "&name=value" query pairs.
                int amp = custom.IndexOf('&');
                string pathPart = amp < 0 ? custom : custom.Substring(0, amp);
                AppendPairs(query, pathPart.TrimStart('?').Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries), true);
                if (amp >= 0) AppendPairs(query, QueryPairs(custom.Substring(amp + 1)), true);
            }
            else
            {
                AppendPairs(query, parameters, false);
            }
            AppendPairs(query, QueryPairs(context.Request.Url.Query.TrimStart('?')), true);
            context.RewritePath("~/" + SiteStore.PageName, string.Empty, query.ToString());
        }

        /// <summary>"a=1&amp;b=2" as "a", "1", "b", "2".</summary>
        private static string[] QueryPairs(string query)
        {
            return query.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split(new[] { '=' }, 2)).SelectMany(p => new[] { p[0], p.Length > 1 ? p[1] : string.Empty }).ToArray();
        }

        private static void AppendPairs(StringBuilder query, string[] parts, bool encoded)
        {
            for (int i = 0; i < parts.Length; i += 2)
            {
                string name = parts[i], value = i + 1 < parts.Length ? parts[i + 1] : string.Empty;
                // The page is the path's (a "tabid" pair would give a second one, as links that pass
                // every query key have), and a name without a value adds nothing to one already given.
                if (string.Equals(name, "tabid", StringComparison.OrdinalIgnoreCase)
                    || (value.Length == 0 && query.ToString().IndexOf("&" + name + "=", StringComparison.OrdinalIgnoreCase) >= 0)) continue;
                query.Append('&').Append(encoded ? name : HttpUtility.UrlEncode(name)).Append('=').Append(encoded ? value : HttpUtility.UrlEncode(value));
            }
        }
    }
}
