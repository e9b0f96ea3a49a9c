using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Entities.Urls;

namespace Fenrotor.Dnn.SolmeTec.Providers.UrlProviders.AdvancedUrlProvider
{
    /// <summary>
    /// Base of the store's URL providers. The store's links already carry the product or category
    /// name in their optimized ID values ("red-shoes-12"): on a page holding the provider's module,
    /// the pair "Key/red-shoes-12" of its query key becomes the path's first segment "red-shoes-12",
    /// and a request whose path starts with such a segment gets it back as that key.
    /// </summary>
    [Serializable]
    public class AdvancedUrlProvider : ExtensionUrlProvider
    {
        private readonly string queryStringKey;

        public AdvancedUrlProvider(string queryStringKey)
        {
            this.queryStringKey = queryStringKey;
        }

        /// <summary>DNN calls a module's provider for the pages the module is on.</summary>
        private bool IsModulePage(int tabId)
        {
            return new ModuleController().GetTabModules(tabId).Values.Any(m => m.DesktopModuleID == this.ProviderConfig.DesktopModuleId);
        }

        public override bool AlwaysUsesDnnPagePath(int portalId)
        {
            return true;
        }

        public override bool AlwaysCallForRewrite(int portalId)
        {
            return false;
        }

        public override string ChangeFriendlyUrl(TabInfo tab, string friendlyUrlPath, FriendlyUrlOptions options, string cultureCode, ref string endingPageName, out bool useDnnPagePath, ref List<string> messages)
        {
            useDnnPagePath = true;
            if (string.IsNullOrEmpty(friendlyUrlPath) || tab == null || !IsModulePage(tab.TabID)) return friendlyUrlPath;
            var pair = new Regex("(?:^|/)" + this.queryStringKey + "/([^/]+)", RegexOptions.IgnoreCase);
            var match = pair.Match(friendlyUrlPath);
            if (!match.Success) return friendlyUrlPath;
            string rest = pair.Replace(friendlyUrlPath, string.Empty, 1).Trim('/');
            return "/" + match.Groups[1].Value + (rest.Length > 0 ? "/" + rest : string.Empty);
        }

        public override string TransformFriendlyUrlToQueryString(string[] urlParms, int tabId, int portalId, FriendlyUrlOptions options, string cultureCode, PortalAliasInfo portalAlias, ref List<string> messages, out int status, out string location)
        {
            status = 200;
            location = null;
            // The friendly segment first, then "/name/value" pairs.
            int id;
            if (urlParms.Length % 2 == 0 || !int.TryParse(Util.ParseOptimizedQueryValue(urlParms[0]), out id) || !IsModulePage(tabId)) return string.Empty;
            return this.queryStringKey + "/" + HttpUtility.UrlEncode(urlParms[0]) + CreateQueryStringFromParameters(urlParms, 0);
        }

        public override bool CheckForRedirect(int tabId, int portalid, string httpAlias, Uri requestUri, NameValueCollection queryStringCol, FriendlyUrlOptions options, out string redirectLocation, ref List<string> messages)
        {
            redirectLocation = string.Empty;
            return false;
        }

        public override Dictionary<string, string> GetProviderPortalSettings()
        {
            return null;
        }
    }
}
