using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Content;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Urls;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Services.Cache;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Web;
using System.Web.Caching;
using System.Text.RegularExpressions;
using Fenrotor.Data.Dnn;
using Fenrotor.Business.Fenrotor.ZenvaRel;

namespace Fenrotor.Dnn.ZenvaRel.Providers.UrlProviders.AdvancedUrlProvider
{
    /// <summary>
    /// Builds topic-name paths for outgoing links and maps them back to topic ids on incoming
    /// requests, sharing one cached name-to-id lookup per portal, tab and culture.
    /// </summary>
    [Serializable]
    public class AdvancedUrlProvider : ExtensionUrlProvider
    {
        public override bool AlwaysUsesDnnPagePath(int portalId)
        {
            return false;
        }

        public override bool AlwaysCallForRewrite(int portalId)
        {
            return false;
        }

        /// <summary>
        /// Maps the slug (the form the links carry) of each active topic's localized URL name, or of
        /// its localized name when that is empty, to its id. Only the first topics module on the tab
        /// is read; with none the lookup is empty. A later topic with the same slug overwrites the earlier id.
        /// </summary>
        private Dictionary<string,int> GetTopicUrlLookup(int tabID, int portalID, string cultureCode)
        {
            var lookup = new Dictionary<string, int>();
            var module = new ModuleController().GetModulesByDefinition(portalID, "ZenvaRel.Topics")
                .Cast<ModuleInfo>()
                .Where(m => m.TabID == tabID)
                .FirstOrDefault();
            if (module != null) {
                var topics = new TopicController().GetActiveTopicsByModule(module.ModuleID);
                foreach (var topic in topics) {
                    if (!String.IsNullOrEmpty(ContentLocale.GetValue(topic.UrlName, cultureCode)))
                        lookup[Util.SanitizeKeywords(ContentLocale.GetValue(topic.UrlName, cultureCode))] = topic.TopicID;
                    else lookup[Util.SanitizeKeywords(ContentLocale.GetValue(topic.Name, cultureCode))] = topic.TopicID;
                }
            }
            return lookup;
        }
        public override string ChangeFriendlyUrl(TabInfo tab, string friendlyUrlPath, FriendlyUrlOptions options, string cultureCode,
                                                                        ref string endingPageName, out bool useDnnPagePath, ref List<string> messages)
        {
            //  page name not checked. If useDnnPagePath is false, then the friendly url path is replaced with a page name 
            // that is chosen by the provider.  The endingPageName is either the page name chosen by this provider or the page
            //  chosen by DNN.
            useDnnPagePath = true;

            // Callers may pass a null list; the messages added below need one to exist.
            if (messages == null) {
                messages = new List<string>();
            }
            //this one is crucial.  If it isn't set, then the culture code which is sent in has no value...
            if (String.IsNullOrEmpty(cultureCode)) {
                cultureCode = Thread.CurrentThread.CurrentCulture.ToString();
            }

            // Paths ending in "tabid/{n}" are left alone so plain page addresses pass through
            // unchanged.
            if (!String.IsNullOrEmpty(friendlyUrlPath) && !Regex.IsMatch(friendlyUrlPath, "[Tt][Aa][Bb][Ii][Dd]/\\d+$", RegexOptions.IgnoreCase)) {
                //to change the url pieces to user friendly, you must define the following values in the dictionary called messages
                // "FriendlyUrl" - the url that needs to be changed to a user friendly key if necessary

                // this won't be entirely elegant... let's start by looking for friendlyUrlPath pattern of path - /WikiTopic/{key} 
                var reg = new Regex(@"WikiTopic/(?<optQs>[^/&]+)$", RegexOptions.IgnoreCase);
                var m = reg.Match(friendlyUrlPath);
                if (m.Success) {
                    // The optimized "<name>-<id>" segment after "WikiTopic/", the key the view reads.
                    var optQs = m.Groups["optQs"].Value;
                    var paramName = Util.ParseOptimizedQueryName(optQs);
                    // int.Parse throws if the parsed value is not numeric, so the optimized value
                    // must carry the id.
                    var paramValue = int.Parse(Util.ParseOptimizedQueryValue(optQs));
                    //if we find it: then translate the paramName to a unique url friendly
                    //add it to the dictionary
                    // look up the unique key, add it to the friendlyUrlPath, and add it to the list of messages

                    if (paramName != "") {
                        //retrieve the key from the cache.  If it doesn't exist then we retrieve it from the db and add it to the cache.
                        var urlLookup = DataCache.GetCache<Dictionary<string, int>>("RWWTOPICDATA-" + tab.PortalID.ToString() + "-" + tab.TabID.ToString() + "-" + cultureCode);
                        // Built on a cache miss and kept with a 24-hour sliding expiry that is
                        // reset on every access.
                        if (urlLookup == null) {
                            urlLookup = GetTopicUrlLookup(tab.TabID, tab.PortalID, cultureCode);
                            DataCache.SetCache("RWWTOPICDATA-" + tab.PortalID.ToString() + "-" + tab.TabID.ToString() + "-" + cultureCode, urlLookup, null, Cache.NoAbsoluteExpiration, new TimeSpan(24, 0, 0), CacheItemPriority.NotRemovable, null);
                        }

                        // A name seen in an outgoing link but missing from the lookup is recorded
                        // so the incoming request can resolve it back to the same id. The first id
                        // stored for a name wins.
                        if (!urlLookup.ContainsKey(paramName)) {
                            urlLookup[paramName] = paramValue;
                            DataCache.SetCache("RWWTOPICDATA-" + tab.PortalID.ToString() + "-" + tab.TabID.ToString() + "-" + cultureCode, urlLookup, null, Cache.NoAbsoluteExpiration, new TimeSpan(24, 0, 0), CacheItemPriority.NotRemovable, null);
                        }

                        var message = "ChangeFriendlyUrl matched " + friendlyUrlPath + "-";

                        // Swaps the matched "WikiTopic/..." tail for the bare name, e.g.
                        // "WikiTopic/x" becomes "WikiTopic/{name}".
                        friendlyUrlPath = reg.Replace(friendlyUrlPath, "WikiTopic/" + paramName);

                        message += friendlyUrlPath;

                        messages.Add(message);
                    }

                }
            }

            return friendlyUrlPath;
        }
        /// <summary>
        /// Turns incoming path segments back into "WikiTopic/{optimized id}" plus the remaining segments
        /// as a query string. It returns an empty string when no segment names a topic, so the
        /// request is handled normally.
        /// </summary>
        public override string TransformFriendlyUrlToQueryString(string[] urlParms, int tabId, int portalId, FriendlyUrlOptions options,
                                                                                        string cultureCode, PortalAliasInfo portalAlias, ref List<string> messages, out int status, out string location)
        {
            string result = "";
            status = 200;
            location = null;
            if (messages == null) {
                messages = new List<string>();
            }

            // When the culture is missing, the "language" request parameter is preferred over the
            // thread culture, so the cache key matches the culture used to build the link. Only a
            // language enabled for the portal is taken, as each value gets its own cache entry.
            if (String.IsNullOrEmpty(cultureCode)) {
                if (HttpContext.Current == null || String.IsNullOrEmpty(HttpContext.Current.Request.Params["language"])
                    || !DotNetNuke.Services.Localization.LocaleController.Instance.GetLocales(portalId).ContainsKey(HttpContext.Current.Request.Params["language"])) {
                    cultureCode = Thread.CurrentThread.CurrentCulture.ToString();
                }
                else {
                    cultureCode = HttpContext.Current.Request.Params["language"];
                }
            }
            var lstUrlParams = new List<string>();
            string friendlyUrlPath = string.Join("/", urlParms);
            if (!String.IsNullOrEmpty(friendlyUrlPath) && !Regex.IsMatch(friendlyUrlPath, "^[Tt][Aa][Bb][Ii][Dd]/\\d+$", RegexOptions.IgnoreCase)) {
                //retrieve the key from the cache.  If it doesn't exist then we retrieve it from the db and add it to the cache.
                var urlLookup = DataCache.GetCache<Dictionary<string, int>>("RWWTOPICDATA-" + portalId.ToString() + "-" + tabId.ToString() + "-" + cultureCode);
                if (urlLookup == null) {
                    // On a miss the lookup is built and stored under portalAlias.PortalID rather
                    // than the portalId argument. If the two differ, the cache read above will not
                    // find this entry.
                    urlLookup = GetTopicUrlLookup(tabId, portalAlias.PortalID, cultureCode);
                    DataCache.SetCache("RWWTOPICDATA-" + portalAlias.PortalID.ToString() + "-" + tabId.ToString() + "-" + cultureCode, urlLookup, null, Cache.NoAbsoluteExpiration, new TimeSpan(24, 0, 0), CacheItemPriority.NotRemovable, null);
                }
                bool found = false;
                for (var x = 0; x < urlParms.Length; x++) {
                    var val = urlParms[x];
                    var valLower = val.ToLower();
                    // Segments are lowercased before lookup, so only keys stored in lowercase can
                    // match. Only the first matching segment becomes the topic; later matches stay
                    // as plain parameters.
                    if (!found && urlLookup.ContainsKey(valLower)) {
                        //if this is a 'page' defining key we want to add it to the query string as opposed to the path
                        if (x > 0 && urlParms[x-1].ToLower() == "page".ToLower()) {
                            lstUrlParams.Add(val);
                        }
                        else {
                            result +=  "WikiTopic/" + HttpUtility.UrlEncode(Util.OptimizeQueryValue(urlLookup[valLower].ToString(), val));
                            found = true;
                        }
                    }
                    else {
                        lstUrlParams.Add(val);
                    }
                }
            }

            //now append the rest of the url
            if (result != "") {
                // Runs only when a topic matched, so unrelated URLs return empty and DNN keeps its
                // own handling.
                result += CreateQueryStringFromParameters(lstUrlParams.ToArray(), -1);
                messages.Add("TransformFriendlyUrlToQueryString: " + string.Join("/", urlParms) + " -> " + result);
            }
            return result;
        }

        public override bool CheckForRedirect(int tabId, int portalid, string httpAlias,
                                                            Uri requestUri, NameValueCollection queryStringCol, FriendlyUrlOptions options, out string redirectLocation, ref List<string> messages)
        {
            redirectLocation = "";
            return false;
        }

        public override Dictionary<string, string> GetProviderPortalSettings()
        {
            
            return null;
        }
    }
}
