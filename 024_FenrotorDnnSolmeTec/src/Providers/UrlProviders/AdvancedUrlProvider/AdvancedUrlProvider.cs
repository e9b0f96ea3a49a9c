using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Entities.Urls;

namespace Fenrotor.Dnn.SolmeTec.Providers.UrlProviders.AdvancedUrlProvider
{
    /// <summary>
    /// Base of the store's URL providers. The store's links already carry the product or category
    /// name in their optimized ID values ("red-shoes-12"), so paths are kept as DNN builds them and
    /// incoming paths are left to DNN.
    /// </summary>
    [Serializable]
    public class AdvancedUrlProvider : ExtensionUrlProvider
    {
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
            return friendlyUrlPath;
        }

        public override string TransformFriendlyUrlToQueryString(string[] urlParms, int tabId, int portalId, FriendlyUrlOptions options, string cultureCode, PortalAliasInfo portalAlias, ref List<string> messages, out int status, out string location)
        {
            status = 200;
            location = null;
            return string.Empty;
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
