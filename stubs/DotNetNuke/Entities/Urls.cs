// Stands in for the DNN platform (a plain stand-in): DotNetNuke.Entities.Urls, the base of friendly URL providers.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using System.Web;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Tabs;

namespace DotNetNuke.Entities.Urls
{
    public class FriendlyUrlOptions
    {
        public string PunctuationReplacement { get; set; } = "-";
        public string SpaceEncoding { get; set; } = "%20";
        public string PageExtension { get; set; } = string.Empty;
        public int MaxUrlPathLength { get; set; } = 255;
        public bool ConvertDiacriticChars { get; set; }
        public bool CanGenerateNonStandardPath { get; set; } = true;
    }

    public class ExtensionUrlProviderInfo
    {
        public int ExtensionUrlProviderId { get; set; }
        public string ProviderName { get; set; }
        public int DesktopModuleId { get; set; }
        public bool IsActive { get; set; } = true;
        public Dictionary<string, string> Settings { get; set; } = new Dictionary<string, string>();
    }

    /// <summary>Base of module URL providers: turns query strings into friendly paths and back.</summary>
    public abstract class ExtensionUrlProvider
    {
        public ExtensionUrlProviderInfo ProviderConfig { get; set; } = new ExtensionUrlProviderInfo();

        public abstract bool AlwaysCallForRewrite(int portalId);

        public abstract bool AlwaysUsesDnnPagePath(int portalId);

        public abstract string ChangeFriendlyUrl(TabInfo tab, string friendlyUrlPath, FriendlyUrlOptions options, string cultureCode, ref string endingPageName, out bool useDnnPagePath, ref List<string> messages);

        public abstract bool CheckForRedirect(int tabId, int portalid, string httpAlias, Uri requestUri, NameValueCollection queryStringCol, FriendlyUrlOptions options, out string redirectLocation, ref List<string> messages);

        public abstract Dictionary<string, string> GetProviderPortalSettings();

        public abstract string TransformFriendlyUrlToQueryString(string[] urlParms, int tabId, int portalId, FriendlyUrlOptions options, string cultureCode, PortalAliasInfo portalAlias, ref List<string> messages, out int status, out string location);

        /// <summary>"&amp;name=value" for each pair of path segments after skipUpToIndex (a lone last name gets an empty value).</summary>
        protected string CreateQueryStringFromParameters(string[] urlParms, int skipUpToIndex)
        {
            var result = new StringBuilder();
            for (int i = skipUpToIndex + 1; i < urlParms.Length; i += 2)
            {
                string name = urlParms[i];
                string value = i + 1 < urlParms.Length ? urlParms[i + 1] : string.Empty;
                result.Append('&').Append(HttpUtility.UrlEncode(name)).Append('=').Append(HttpUtility.UrlEncode(value));
            }
            return result.ToString();
        }
    }
}
