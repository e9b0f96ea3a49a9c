// Stands in for the DNN platform (a plain stand-in): DotNetNuke.Common.Globals, URLs of the site's pages.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Urls;
using DotNetNuke.StandIn;

namespace DotNetNuke.Common
{
    public class Globals
    {
        public const string glbRoleAllUsers = "-1";
        public const string glbRoleAllUsersName = "All Users";
        public const string glbRoleUnauthUser = "-3";
        public const string glbRoleUnauthUserName = "Unauthenticated Users";

        public enum PerformanceSettings
        {
            NoCaching = 0,
            LightCaching = 1,
            ModerateCaching = 3,
            HeavyCaching = 6
        }

        public enum PortalRegistrationType
        {
            NoRegistration = 0,
            PrivateRegistration = 1,
            PublicRegistration = 2,
            VerifiedRegistration = 3
        }

        /// <summary>The application's virtual path without a trailing slash ("" at the root).</summary>
        public static string ApplicationPath
        {
            get
            {
                string path = HttpRuntime.AppDomainAppVirtualPath;
                if (string.IsNullOrEmpty(path) || path == "/") return string.Empty;
                return path.TrimEnd('/');
            }
        }

        public static bool IsEditMode()
        {
            var settings = PortalSettings.Current;
            return settings != null && settings.UserMode == PortalSettings.Mode.Edit;
        }

        private static int CurrentTabId()
        {
            var settings = PortalSettings.Current;
            return settings != null && settings.ActiveTab != null ? settings.ActiveTab.TabID : -1;
        }

        public static string NavigateURL()
        {
            return NavigateURL(CurrentTabId(), PortalSettings.Current, string.Empty, null);
        }

        public static string NavigateURL(int tabID)
        {
            return NavigateURL(tabID, PortalSettings.Current, string.Empty, null);
        }

        public static string NavigateURL(string controlKey)
        {
            return NavigateURL(CurrentTabId(), PortalSettings.Current, controlKey, null);
        }

        public static string NavigateURL(string controlKey, params string[] additionalParameters)
        {
            return NavigateURL(CurrentTabId(), PortalSettings.Current, controlKey, additionalParameters);
        }

        public static string NavigateURL(int tabID, string controlKey)
        {
            return NavigateURL(tabID, PortalSettings.Current, controlKey, null);
        }

        public static string NavigateURL(int tabID, string controlKey, params string[] additionalParameters)
        {
            return NavigateURL(tabID, PortalSettings.Current, controlKey, additionalParameters);
        }

        public static string NavigateURL(int tabID, bool isSuperTab, PortalSettings settings, string controlKey, params string[] additionalParameters)
        {
            return NavigateURL(tabID, settings, controlKey, additionalParameters);
        }

        /// <summary>The URL of a tab, absolute and friendly as DNN's: "http://{alias}/{page path}/ctl/key/name/value...",
        /// the path offered to the friendly URL providers of the tab's modules (ChangeFriendlyUrl); a pair
        /// whose name or value is not a plain path word stays in the query string, and a "tabid" pair is
        /// the page path itself. Without a portal alias (no request): "{app}/Default.aspx?tabid=N[&amp;...]".
        /// Parameters come as "name=value" (or "name", "value" pairs without '='). The array is
        /// not a params one, so the screens' NavigateURL(tabId, null, "name=value") binds to the
        /// (int, string, params string[]) form instead of being ambiguous with this one.</summary>
        public static string NavigateURL(int tabID, PortalSettings settings, string controlKey, string[] additionalParameters)
        {
            var query = new List<string> { "tabid=" + tabID };
            if (!string.IsNullOrEmpty(controlKey)) query.Add("ctl=" + HttpUtility.UrlEncode(controlKey));
            if (additionalParameters != null)
            {
                var parts = additionalParameters.Where(p => !string.IsNullOrEmpty(p)).ToArray();
                for (int i = 0; i < parts.Length; i++)
                {
                    if (parts[i].Contains("=")) query.Add(parts[i]);
                    else if (i + 1 < parts.Length) { query.Add(parts[i] + "=" + parts[i + 1]); i++; }
                    else query.Add(parts[i]);
                }
            }
            var tab = Site.GetTab(tabID);
            if (settings == null || settings.PortalAlias == null || tab == null)
                return ApplicationPath + "/" + Site.PageName + "?" + string.Join("&", query);

            var path = new List<string>();
            var rest = new List<string>();
            foreach (string pair in query.Skip(1))
            {
                int eq = pair.IndexOf('=');
                string name = eq < 0 ? pair : pair.Substring(0, eq), value = eq < 0 ? string.Empty : pair.Substring(eq + 1);
                if (string.Equals(name, "tabid", StringComparison.OrdinalIgnoreCase)) continue;
                if (Regex.IsMatch(name, "^[A-Za-z0-9_.~-]+$") && Regex.IsMatch(value, "^[A-Za-z0-9_.~-]+$")) path.Add(name + "/" + value);
                else rest.Add(pair);
            }
            string friendlyPath = string.Join("/", path), pageName = string.Empty;
            bool useDnnPagePath = true;
            List<ExtensionUrlProvider> providers;
            lock (Site.SyncRoot) providers = Site.UrlProviders.Where(p => p.ProviderConfig.IsActive && Site.Modules.Any(m => m.TabID == tabID && m.DesktopModuleID == p.ProviderConfig.DesktopModuleId)).ToList();
            foreach (var provider in providers)
            {
                var messages = new List<string>();
                bool usePagePath;
                try
                {
                    string changed = provider.ChangeFriendlyUrl(tab, friendlyPath, new FriendlyUrlOptions(), settings.CultureCode ?? "en-US", ref pageName, out usePagePath, ref messages);
                    if (changed == friendlyPath) continue;
                    friendlyPath = changed ?? string.Empty;
                    useDnnPagePath = usePagePath;
                    break;
                }
                catch (Exception ex)
                {
                    Services.Exceptions.Exceptions.LogException(ex);
                }
            }
            var url = new StringBuilder(HttpContext.Current != null && HttpContext.Current.Request.IsSecureConnection ? "https://" : "http://").Append(settings.PortalAlias.HTTPAlias.TrimEnd('/'));
            if (useDnnPagePath) url.Append(tab.TabPath.Replace("//", "/"));
            if (friendlyPath.Length > 0) url.Append('/').Append(friendlyPath.TrimStart('/'));
            if (!string.IsNullOrEmpty(pageName)) url.Append('/').Append(pageName);
            if (rest.Count > 0) url.Append('?').Append(string.Join("&", rest));
            return url.ToString();
        }

        /// <summary>A link given as a tab id becomes that tab's URL; a plain path is a file of the portal's home folder; other links are returned resolved.</summary>
        public static string LinkClick(string Link, int TabID, int ModuleID)
        {
            if (string.IsNullOrEmpty(Link)) return string.Empty;
            int linkTab;
            if (int.TryParse(Link, out linkTab)) return NavigateURL(linkTab);
            if (Link.StartsWith("~/")) return ApplicationPath + Link.Substring(1);
            if (Link.Contains("://") || Link.StartsWith("/") || Link.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase)) return Link;
            return PortalSettings.Current.HomeDirectory + Link;
        }

        public static string LoginURL(string returnURL, bool @override)
        {
            var parameters = string.IsNullOrEmpty(returnURL) ? new string[0] : new[] { "returnurl=" + HttpUtility.UrlEncode(returnURL) };
            return NavigateURL(CurrentTabId(), PortalSettings.Current, "Login", parameters);
        }

        /// <summary>
        /// In this stub, originalURL is ignored and the result is always the "Register" control on
        /// the current tab. DNN instead goes to the portal's registration page when one is set.
        /// </summary>
        public static string RegisterURL(string returnURL, string originalURL)
        {
            var parameters = string.IsNullOrEmpty(returnURL) ? new string[0] : new[] { "returnurl=" + HttpUtility.UrlEncode(returnURL) };
            return NavigateURL(CurrentTabId(), PortalSettings.Current, "Register", parameters);
        }
    }
}
