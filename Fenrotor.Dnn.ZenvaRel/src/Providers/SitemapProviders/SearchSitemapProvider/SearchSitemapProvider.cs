/*
 * Supplies sitemap entries for the wiki topics by reading every module of the topics definition in
 * the portal. Each active topic becomes one URL marked as changing daily, with priority 0.5 and
 * the topic's update date as its last-modified date.
 */
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Controllers;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Services.Search.Controllers;
using DotNetNuke.Services.Search.Entities;
using DotNetNuke.Services.Sitemap;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Fenrotor.Data.Dnn;
using Fenrotor.Business.Fenrotor.ZenvaRel;

namespace Fenrotor.Dnn.ZenvaRel.Providers.SitemapProviders.SearchSitemapProvider
{
    public class SearchSitemapProvider : SitemapProvider
    {
        public override List<SitemapUrl> GetUrls(int portalId, PortalSettings ps, string version)
        {
            var urls = new List<SitemapUrl>();
            // Reads every matching module in the portal, whatever tab it sits on; with none, the
            // list comes back empty.
            var modules = new ModuleController().GetModulesByDefinition(portalId, "ZenvaRel.Topics").Cast<ModuleInfo>();
            foreach (var module in modules) {
                var topics = new TopicController().GetActiveTopicsByModule(module.ModuleID);
                foreach (var topic in topics) {
                    var sitemapUrl = new SitemapUrl();
                    sitemapUrl.ChangeFrequency = SitemapChangeFrequency.Daily;
                    sitemapUrl.LastModified = topic.UpdateDate;
                    sitemapUrl.Priority = 0.5f;
                    // Builds the WikiTopic value from the topic id and its localized URL name,
                    // falling back to the localized name when the URL name is empty. The value is
                    // URL-encoded before it is added to the query.
                    var queryStrings = new List<string>() { "WikiTopic=" + HttpUtility.UrlEncode(Util.OptimizeQueryValue(topic.TopicID.ToString(), String.IsNullOrEmpty(ContentLocale.GetValue(topic.UrlName)) ? ContentLocale.GetValue(topic.Name) : ContentLocale.GetValue(topic.UrlName))) };
                    // Points the link at the module's own tab, with WikiTopic passed as an extra
                    // query parameter.
                    sitemapUrl.Url = DotNetNuke.Common.Globals.NavigateURL(module.TabID, null, queryStrings.ToArray());

                    urls.Add(sitemapUrl);
                }

            }
            return urls;
        }

    }
}
