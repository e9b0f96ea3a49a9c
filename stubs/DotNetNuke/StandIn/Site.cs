// Stands in for the DNN platform (a plain stand-in): the site's state that DNN keeps in its database.
// The host fills it (portals, tabs, modules, users, roles, lists, settings); a settings store can be swapped in.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Hosting;
using DotNetNuke.Common.Lists;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Modules.Definitions;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security.Roles;
using DotNetNuke.Services.Log.EventLog;
using DotNetNuke.Services.Scheduling;
using DotNetNuke.Services.Search.Entities;

namespace DotNetNuke.StandIn
{
    /// <summary>Where portal and module settings are kept. The default keeps them in memory.</summary>
    public interface ISettingsStore
    {
        Dictionary<string, string> GetPortalSettings(int portalId);
        void UpdatePortalSetting(int portalId, string settingName, string settingValue);
        Hashtable GetModuleSettings(int moduleId);
        void UpdateModuleSetting(int moduleId, string settingName, string settingValue);
        void DeleteModuleSetting(int moduleId, string settingName);
    }

    public class MemorySettingsStore : ISettingsStore
    {
        private readonly Dictionary<int, Dictionary<string, string>> portalSettings = new Dictionary<int, Dictionary<string, string>>();
        private readonly Dictionary<int, Hashtable> moduleSettings = new Dictionary<int, Hashtable>();

        public Dictionary<string, string> GetPortalSettings(int portalId)
        {
            lock (portalSettings)
            {
                Dictionary<string, string> settings;
                return portalSettings.TryGetValue(portalId, out settings) ? new Dictionary<string, string>(settings) : new Dictionary<string, string>();
            }
        }

        public void UpdatePortalSetting(int portalId, string settingName, string settingValue)
        {
            lock (portalSettings)
            {
                if (!portalSettings.ContainsKey(portalId)) portalSettings[portalId] = new Dictionary<string, string>();
                portalSettings[portalId][settingName] = settingValue;
            }
        }

        public Hashtable GetModuleSettings(int moduleId)
        {
            lock (moduleSettings)
            {
                Hashtable settings;
                return moduleSettings.TryGetValue(moduleId, out settings) ? new Hashtable(settings) : new Hashtable();
            }
        }

        public void UpdateModuleSetting(int moduleId, string settingName, string settingValue)
        {
            lock (moduleSettings)
            {
                if (!moduleSettings.ContainsKey(moduleId)) moduleSettings[moduleId] = new Hashtable();
                moduleSettings[moduleId][settingName] = settingValue;
            }
        }

        public void DeleteModuleSetting(int moduleId, string settingName)
        {
            lock (moduleSettings)
            {
                if (moduleSettings.ContainsKey(moduleId)) moduleSettings[moduleId].Remove(settingName);
            }
        }
    }

    /// <summary>The site: what DNN would read from its database. Lists are guarded by <see cref="SyncRoot"/>.</summary>
    public static class Site
    {
        public static readonly object SyncRoot = new object();

        public static ISettingsStore Settings = new MemorySettingsStore();

        public static readonly List<PortalInfo> Portals = new List<PortalInfo>();
        public static readonly List<PortalAliasInfo> PortalAliases = new List<PortalAliasInfo>();
        public static readonly List<TabInfo> Tabs = new List<TabInfo>();
        public static readonly List<ModuleInfo> Modules = new List<ModuleInfo>();
        public static readonly List<DesktopModuleInfo> DesktopModules = new List<DesktopModuleInfo>();
        public static readonly List<ModuleDefinitionInfo> ModuleDefinitions = new List<ModuleDefinitionInfo>();
        public static readonly List<UserInfo> Users = new List<UserInfo>();
        public static readonly List<RoleInfo> Roles = new List<RoleInfo>();
        public static readonly List<UserRoleInfo> UserRoles = new List<UserRoleInfo>();
        public static readonly List<ListEntryInfo> ListEntries = new List<ListEntryInfo>();
        public static readonly List<ScheduleItem> Schedules = new List<ScheduleItem>();
        public static readonly List<ScheduleHistoryItem> ScheduleHistory = new List<ScheduleHistoryItem>();
        public static readonly List<LogInfo> EventLog = new List<LogInfo>();
        public static readonly List<SearchDocument> SearchDocuments = new List<SearchDocument>();
        /// <summary>The modules' friendly URL providers (DNN's ExtensionUrlProviders), as the site registers them.</summary>
        public static readonly List<DotNetNuke.Entities.Urls.ExtensionUrlProvider> UrlProviders = new List<DotNetNuke.Entities.Urls.ExtensionUrlProvider>();

        /// <summary>Whether users, user roles, settings and schedules are kept in the database (<see cref="UseDatabase"/>).</summary>
        public static bool UsesDatabase { get; private set; }

        /// <summary>
        /// From now on keeps users, user roles, settings, schedule items and history in DNN's tables
        /// (DotNetNuke.sql) of the "SiteSqlServer" database, reading what they hold; the roles, tabs and
        /// modules already in the site are written there. Without that connection string all stays in memory (false).
        /// </summary>
        public static bool UseDatabase()
        {
            if (System.Configuration.ConfigurationManager.ConnectionStrings[Data.DataProvider.ConnectionStringName] == null) return false;
            SiteDatabase.Load();
            Settings = new DatabaseSettingsStore();
            UsesDatabase = true;
            return true;
        }

        /// <summary>Puts a user in a role.</summary>
        public static void AddUserRole(UserRoleInfo userRole)
        {
            lock (SyncRoot)
            {
                userRole.UserRoleID = UsesDatabase ? SiteDatabase.AddUserRole(userRole) : NextId();
                UserRoles.Add(userRole);
            }
        }

        /// <summary>The page that shows a tab (Globals.NavigateURL points at it).</summary>
        public static string PageName = "Default.aspx";

        /// <summary>Physical root of the site when no ASP.NET host runs (tests, scheduler).</summary>
        public static string RootPath = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>Folder each sent mail is written to as an .eml file; default App_Data/Mail under the root.</summary>
        public static string MailPickupFolder;

        /// <summary>Portal used when no request names one.</summary>
        public static int DefaultPortalId = 0;

        private static int nextId = 1000;

        public static int NextId()
        {
            return System.Threading.Interlocked.Increment(ref nextId);
        }

        /// <summary>Maps "~/x" or "/x" to a physical path, under ASP.NET or under RootPath.</summary>
        public static string MapPath(string virtualPath)
        {
            if (string.IsNullOrEmpty(virtualPath)) virtualPath = "~/";
            if (HostingEnvironment.IsHosted)
            {
                if (!virtualPath.StartsWith("~") && !virtualPath.StartsWith("/")) virtualPath = "~/" + virtualPath;
                return HostingEnvironment.MapPath(virtualPath);
            }
            string relative = virtualPath.TrimStart('~');
            string appPath = Common.Globals.ApplicationPath;
            if (appPath.Length > 0 && relative.StartsWith(appPath + "/", StringComparison.OrdinalIgnoreCase)) relative = relative.Substring(appPath.Length);
            relative = relative.TrimStart('/').Replace('/', Path.DirectorySeparatorChar);
            return Path.Combine(RootPath, relative);
        }

        public static PortalInfo GetPortal(int portalId)
        {
            lock (SyncRoot) return Portals.FirstOrDefault(p => p.PortalID == portalId);
        }

        public static TabInfo GetTab(int tabId)
        {
            lock (SyncRoot) return Tabs.FirstOrDefault(t => t.TabID == tabId);
        }

        public static ModuleInfo GetModule(int moduleId)
        {
            lock (SyncRoot) return Modules.FirstOrDefault(m => m.ModuleID == moduleId);
        }

        public static UserInfo GetUser(int userId)
        {
            lock (SyncRoot) return Users.FirstOrDefault(u => u.UserID == userId);
        }
    }
}
