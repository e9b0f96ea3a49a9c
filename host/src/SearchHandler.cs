// DNN's site search (its Search Results page, "SearchResults.aspx?Search=words"): the documents of the
// search index that hold the words, from every module the site crawler indexed, each linked to its page.
using System;
using System.Linq;
using System.Web;
using DotNetNuke.Common;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Services.Search.Controllers;
using DotNetNuke.Services.Search.Entities;
using SiteStore = DotNetNuke.StandIn.Site;

namespace Fenrotor.Host
{
    public class SearchHandler : IHttpHandler
    {
        /// <summary>
        /// Returning true lets ASP.NET reuse one instance across requests. The handler keeps no
        /// state in fields.
        /// </summary>
        public bool IsReusable
        {
            get { return true; }
        }

        public void ProcessRequest(HttpContext context)
        {
            // Searches the current portal only. A request without a "Search" parameter leaves
            // KeyWords null.
            var query = new SearchQuery { KeyWords = context.Request.QueryString["Search"], PortalIds = new[] { PortalSettings.Current.PortalId } };
            context.Response.ContentType = "text/html; charset=utf-8";
            context.Response.Write("<!DOCTYPE html><html><head><meta charset=\"utf-8\" /><title>Search Results</title></head><body><ul>");
            foreach (var result in SearchController.Instance.ModuleSearch(query).Results)
            {
                int tabId = result.TabId;
                // A result whose tab id is 0 or less takes the tab of the first module in the site
                // store with the same module id, or 0 if there is none. The lock guards the shared
                // module list while it is read.
                lock (SiteStore.SyncRoot) if (tabId <= 0) tabId = SiteStore.Modules.Where(m => m.ModuleID == result.ModuleId).Select(m => m.TabID).FirstOrDefault();
                // The result's own Url is used when present; otherwise the page URL is built from
                // the tab id.
                string url = string.IsNullOrEmpty(result.Url) ? Globals.NavigateURL(tabId) : result.Url;
                // Every value is encoded, so markup in indexed titles or descriptions shows as
                // text and cannot break the link.
                context.Response.Write(string.Format("<li><a href=\"{0}\">{1}</a> {2}</li>", HttpUtility.HtmlAttributeEncode(url), HttpUtility.HtmlEncode(result.Title), HttpUtility.HtmlEncode(result.Description)));
            }
            context.Response.Write("</ul></body></html>");
        }
    }
}
