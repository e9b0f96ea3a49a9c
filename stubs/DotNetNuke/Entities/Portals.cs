// Stands in for the DNN platform (a plain stand-in): DotNetNuke.Entities.Portals, portals and their settings from the site store.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Entities.Users;
using DotNetNuke.Framework;
using DotNetNuke.StandIn;

namespace DotNetNuke.Entities.Portals
{
    public class PortalInfo
    {
        public PortalInfo()
        {
            PortalID = -1;
            AdministratorId = -1;
            HomeTabId = -1;
            AdministratorRoleName = "Administrators";
            RegisteredRoleName = "Registered Users";
            DefaultLanguage = "en-US";
            TimeZoneId = TimeZoneInfo.Local.Id;
        }

        public int PortalID { get; set; }
        public string PortalName { get; set; }
        /// <summary>Relative to the application, e.g. "Portals/0".</summary>
        public string HomeDirectory { get; set; }
        public int AdministratorId { get; set; }
        public int AdministratorRoleId { get; set; }
        public string AdministratorRoleName { get; set; }
        public string RegisteredRoleName { get; set; }
        public string Email { get; set; }
        public string DefaultLanguage { get; set; }
        public int HomeTabId { get; set; }
        public int LoginTabId { get; set; }
        public int UserRegistration { get; set; }
        public string TimeZoneId { get; set; }
        public bool ContentLocalizationEnabled { get; set; }
    }

    public class PortalAliasInfo
    {
        public int PortalAliasID { get; set; }
        public int PortalID { get; set; }
        public string HTTPAlias { get; set; }
        public string CultureCode { get; set; }
        public bool IsPrimary { get; set; }
    }

    public interface IPortalAliasController
    {
        IEnumerable<PortalAliasInfo> GetPortalAliasesByPortalId(int portalId);
    }

    public class PortalAliasController : ServiceLocator<IPortalAliasController, PortalAliasController>, IPortalAliasController
    {
        public IEnumerable<PortalAliasInfo> GetPortalAliasesByPortalId(int portalId)
        {
            lock (Site.SyncRoot) return Site.PortalAliases.Where(a => a.PortalID == portalId).ToList();
        }
    }

    public interface IPortalController
    {
        PortalSettings GetCurrentPortalSettings();
        PortalInfo GetPortal(int portalId);
        ArrayList GetPortals();
    }

    public class PortalController : ServiceLocator<IPortalController, PortalController>, IPortalController
    {
        public PortalSettings GetCurrentPortalSettings()
        {
            return PortalSettings.Current;
        }

        public PortalInfo GetPortal(int portalId)
        {
            return Site.GetPortal(portalId);
        }

        public ArrayList GetPortals()
        {
            lock (Site.SyncRoot) return new ArrayList(Site.Portals);
        }

        public static string GetPortalSetting(string settingName, int portalID, string defaultValue)
        {
            string value;
            return Site.Settings.GetPortalSettings(portalID).TryGetValue(settingName, out value) && value != null ? value : defaultValue;
        }

        public static void UpdatePortalSetting(int portalID, string settingName, string settingValue)
        {
            Site.Settings.UpdatePortalSetting(portalID, settingName, settingValue);
        }
    }

    /// <summary>What a request knows about its portal. The host puts it in HttpContext.Items["PortalSettings"].</summary>
    public class PortalSettings
    {
        public enum Mode
        {
            View,
            Edit,
            Layout
        }

        public PortalSettings()
        {
            PortalId = -1;
            UserMode = Mode.View;
        }

        /// <summary>Settings of the alias's portal, with the given tab active.</summary>
        public PortalSettings(int tabID, PortalAliasInfo objPortalAliasInfo) : this(tabID, objPortalAliasInfo != null ? objPortalAliasInfo.PortalID : Site.DefaultPortalId)
        {
            PortalAlias = objPortalAliasInfo;
        }

        public PortalSettings(int tabID, int portalID) : this()
        {
            var portal = Site.GetPortal(portalID) ?? new PortalInfo { PortalID = portalID };
            PortalId = portal.PortalID;
            PortalName = portal.PortalName;
            HomeDirectory = Common.Globals.ApplicationPath + "/" + (portal.HomeDirectory ?? "Portals/" + portal.PortalID).Trim('/') + "/";
            AdministratorId = portal.AdministratorId;
            AdministratorRoleId = portal.AdministratorRoleId;
            AdministratorRoleName = portal.AdministratorRoleName;
            RegisteredRoleName = portal.RegisteredRoleName;
            Email = portal.Email;
            DefaultLanguage = portal.DefaultLanguage;
            CultureCode = portal.DefaultLanguage;
            DefaultTabId = portal.HomeTabId;
            HomeTabId = portal.HomeTabId;
            LoginTabId = portal.LoginTabId;
            UserRegistration = portal.UserRegistration;
            ContentLocalizationEnabled = portal.ContentLocalizationEnabled;
            try { TimeZone = TimeZoneInfo.FindSystemTimeZoneById(portal.TimeZoneId); } catch (Exception) { TimeZone = TimeZoneInfo.Local; }
            // A copy for this request, as DNN's: what a module changes on it (its bread crumbs) stays in the request.
            var tab = Site.GetTab(tabID) ?? Site.GetTab(portal.HomeTabId);
            ActiveTab = tab != null ? tab.Clone() : new TabInfo { TabID = tabID, PortalID = portal.PortalID };
            lock (Site.SyncRoot)
                PortalAlias = Site.PortalAliases.Where(a => a.PortalID == portal.PortalID).OrderByDescending(a => a.IsPrimary).FirstOrDefault();
        }

        /// <summary>The request's settings (HttpContext.Items["PortalSettings"]); without one, those of the default portal.</summary>
        public static PortalSettings Current
        {
            get
            {
                // When the request holds no settings, the stub builds settings for the default
                // portal and stores them in HttpContext.Items for the rest of the request. Off a
                // request, it builds new ones on every read. DNN gives null when the request holds
                // no settings.
                var context = HttpContext.Current;
                if (context != null && context.Items["PortalSettings"] is PortalSettings) return (PortalSettings)context.Items["PortalSettings"];
                var settings = new PortalSettings(-1, Site.DefaultPortalId);
                if (context != null) context.Items["PortalSettings"] = settings;
                return settings;
            }
        }

        public int PortalId { get; set; }
        public string PortalName { get; set; }
        public PortalAliasInfo PortalAlias { get; set; }
        public TabInfo ActiveTab { get; set; }
        public int AdministratorId { get; set; }
        public int AdministratorRoleId { get; set; }
        public string AdministratorRoleName { get; set; }
        public string RegisteredRoleName { get; set; }
        public bool ContentLocalizationEnabled { get; set; }
        public string CultureCode { get; set; }
        public string DefaultLanguage { get; set; }
        public int DefaultTabId { get; set; }
        public int HomeTabId { get; set; }
        public int LoginTabId { get; set; }
        public string Email { get; set; }
        /// <summary>Virtual path with a trailing slash, e.g. "/Portals/0/".</summary>
        public string HomeDirectory { get; set; }
        public TimeZoneInfo TimeZone { get; set; }
        public Mode UserMode { get; set; }
        public int UserRegistration { get; set; }

        public string HomeDirectoryMapPath
        {
            get { return Site.MapPath(HomeDirectory); }
        }

        public int UserId
        {
            get { return UserInfo.UserID; }
        }

        public UserInfo UserInfo
        {
            get { return UserController.Instance.GetCurrentUserInfo(); }
        }
    }
}
