// The host's site file (site.xml): the portal, its pages and the module on each, the admin user and
// the scheduled tasks, put into the DNN stand-in's site store as DNN reads them from its database.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Modules.Definitions;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Profile;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Entities.Urls;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security.Roles;
using DotNetNuke.Services.Scheduling;
using DotNetNuke.Services.Sitemap;
using DotNetNuke.StandIn;

namespace Fenrotor.Host
{
    /// <summary>A module placed on a page: its DNN record, its folder, its control keys and where its SQL scripts are.</summary>
    public class SiteModule
    {
        /// <summary>
        /// The DNN module record on its page. GetModuleOnTab matches pages by this record's TabID.
        /// </summary>
        public ModuleInfo Info;
        public string Folder;
        /// <summary>
        /// Maps a control key to its source path, with keys compared without case. A control
        /// element without a key is stored under "".
        /// </summary>
        public Dictionary<string, string> Controls = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Folder names from the module's "sql" attribute, split on spaces. The array is empty when
        /// the attribute is absent.
        /// </summary>
        public string[] SqlFolders = new string[0];
        /// <summary>
        /// Version names from the "upgradeVersions" attribute, split on spaces the same way. The
        /// array is empty when the attribute is absent.
        /// </summary>
        public string[] UpgradeVersions = new string[0];
    }

    public static class SiteFile
    {
        /// <summary>
        /// Load adds one entry per module element, in file order, and never removes any.
        /// </summary>
        public static readonly List<SiteModule> Modules = new List<SiteModule>();
        public static readonly List<ExtensionUrlProvider> UrlProviders = Site.UrlProviders;
        /// <summary>
        /// Filled by Load from the site's sitemapProvider elements. SitemapHandler reads only the
        /// enabled ones.
        /// </summary>
        public static readonly List<SitemapProvider> SitemapProviders = new List<SitemapProvider>();
        /// <summary>
        /// Load sets this from the portal element. LoadAccounts uses it, so Load must run first.
        /// </summary>
        public static int PortalId;

        /// <summary>
        /// Returns the first module in file order whose page matches, or null. When a page has
        /// several modules, only the first is returned.
        /// </summary>
        public static SiteModule GetModuleOnTab(int tabId)
        {
            return Modules.FirstOrDefault(m => m.Info.TabID == tabId);
        }

        private static ExtensionUrlProvider CreateUrlProvider(XElement element, int desktopModuleId)
        {
            // With throwOnError true, a type name that cannot be found makes Load throw. The type
            // also needs a public parameterless constructor and must derive from
            // ExtensionUrlProvider, or the cast fails.
            var provider = (ExtensionUrlProvider)Activator.CreateInstance(Type.GetType((string)element.Attribute("type"), true));
            // The id is one more than the count of providers already in the list, for example 3
            // when two are there.
            provider.ProviderConfig = new ExtensionUrlProviderInfo { ExtensionUrlProviderId = UrlProviders.Count + 1, ProviderName = (string)element.Attribute("name"), DesktopModuleId = desktopModuleId };
            return provider;
        }

        /// <summary>Reads the site file and fills the site store: portal, alias, roles, pages, modules (LoadAccounts: schedule, admin user).</summary>
        public static void Load(string path, string httpAlias)
        {
            // The whole file is parsed before anything is added. A missing file or malformed XML
            // throws while the site store is still untouched.
            var site = XElement.Load(path);
            var portal = site.Element("portal");
            // The explicit int cast throws when the id attribute is missing or is not an integer.
            PortalId = (int)portal.Attribute("id");
            var pages = site.Elements("page").ToList();

            // Every addition to Site's lists happens under SyncRoot, so readers on other threads
            // never see a half-built portal.
            lock (Site.SyncRoot)
            {
                Site.DefaultPortalId = PortalId;
                // Role ids 0 and 1 are fixed here. LoadAccounts gives the admin user these same
                // ids.
                var adminRole = new RoleInfo { RoleID = 0, PortalID = PortalId, RoleName = "Administrators" };
                var registeredRole = new RoleInfo { RoleID = 1, PortalID = PortalId, RoleName = "Registered Users" };
                Site.Roles.Add(adminRole);
                Site.Roles.Add(registeredRole);
                // The first page element becomes the home page, and with no pages HomeTabId is -1.
                // The admin element is required: without it, reading its email attribute throws.
                Site.Portals.Add(new PortalInfo
                {
                    PortalID = PortalId,
                    PortalName = (string)portal.Attribute("name"),
                    HomeDirectory = "Portals/" + PortalId,
                    HomeTabId = pages.Count > 0 ? (int)pages[0].Attribute("tabId") : -1,
                    AdministratorRoleId = adminRole.RoleID,
                    AdministratorRoleName = adminRole.RoleName,
                    RegisteredRoleName = registeredRole.RoleName,
                    Email = (string)site.Element("admin").Attribute("email")
                });
                // The alias passed by the caller becomes the portal's only alias and its primary
                // one, with id 1.
                Site.PortalAliases.Add(new PortalAliasInfo { PortalAliasID = 1, PortalID = PortalId, HTTPAlias = httpAlias, IsPrimary = true });

                // TabOrder follows file order, so three pages get 0, 1 and 2.
                int order = 0;
                foreach (var page in pages)
                {
                    int tabId = (int)page.Attribute("tabId");
                    // Every page is top level (ParentId -1) and visible. Its name serves as both
                    // the tab name and the title.
                    Site.Tabs.Add(new TabInfo { TabID = tabId, PortalID = PortalId, ParentId = -1, TabName = (string)page.Attribute("name"), Title = (string)page.Attribute("name"), IsVisible = true, TabOrder = order++ });
                    foreach (var module in page.Elements("module"))
                    {
                        int moduleId = (int)module.Attribute("id");
                        // The desktop module, its definition and the placed module all take the
                        // element's id as their own id. ModuleName falls back to the "definition"
                        // attribute when "moduleName" is absent.
                        var desktopModule = new DesktopModuleInfo { DesktopModuleID = moduleId, ModuleName = (string)module.Attribute("moduleName") ?? (string)module.Attribute("definition"), FriendlyName = (string)module.Attribute("title"), FolderName = (string)module.Attribute("folder"), BusinessControllerClass = (string)module.Attribute("businessController") };
                        // FriendlyName falls back to the definition name when "friendlyName" is
                        // absent.
                        var definition = new ModuleDefinitionInfo { ModuleDefID = moduleId, DesktopModuleID = moduleId, DefinitionName = (string)module.Attribute("definition"), FriendlyName = (string)module.Attribute("friendlyName") ?? (string)module.Attribute("definition") };
                        // Every module goes into ContentPane, and its TabModuleID equals its
                        // ModuleID.
                        var info = new ModuleInfo { ModuleID = moduleId, TabModuleID = moduleId, TabID = tabId, PortalID = PortalId, ModuleDefID = definition.ModuleDefID, ModuleTitle = desktopModule.FriendlyName, PaneName = "ContentPane" };
                        Site.DesktopModules.Add(desktopModule);
                        Site.ModuleDefinitions.Add(definition);
                        Site.Modules.Add(info);
                        // Other names the module's code looks its desktop module and definition up by: records with the same ids.
                        foreach (var name in module.Elements("name"))
                        {
                            // A name element can add a desktop module record, a definition record
                            // or both. Any part it leaves unset is copied from the main records
                            // built above.
                            if (name.Attribute("moduleName") != null)
                                Site.DesktopModules.Add(new DesktopModuleInfo { DesktopModuleID = moduleId, ModuleName = (string)name.Attribute("moduleName"), FriendlyName = desktopModule.FriendlyName, FolderName = desktopModule.FolderName, BusinessControllerClass = desktopModule.BusinessControllerClass });
                            if (name.Attribute("definition") != null || name.Attribute("friendlyName") != null)
                                Site.ModuleDefinitions.Add(new ModuleDefinitionInfo { ModuleDefID = moduleId, DesktopModuleID = moduleId, DefinitionName = (string)name.Attribute("definition") ?? definition.DefinitionName, FriendlyName = (string)name.Attribute("friendlyName") ?? definition.FriendlyName });
                        }
                        // The module's friendly URL providers, as DNN registers them with the desktop module on install.
                        foreach (var provider in module.Elements("urlProvider"))
                            UrlProviders.Add(CreateUrlProvider(provider, moduleId));

                        // Folder comes from the desktop module's FolderName, which is null when
                        // the element has no "folder" attribute.
                        var siteModule = new SiteModule { Info = info, Folder = desktopModule.FolderName };
                        foreach (var control in module.Elements("control"))
                            siteModule.Controls[(string)control.Attribute("key") ?? ""] = (string)control.Attribute("src");
                        // For example, sql="Sql Sql/Extra" gives two folders. RemoveEmptyEntries
                        // keeps doubled spaces from adding empty names.
                        siteModule.SqlFolders = ((string)module.Attribute("sql") ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        siteModule.UpgradeVersions = ((string)module.Attribute("upgradeVersions") ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        // DNN offers Export Content and Import Content on a module whose business controller is IPortable.
                        var controller = desktopModule.BusinessControllerClass == null ? null : Type.GetType(desktopModule.BusinessControllerClass, false);
                        if (controller != null && typeof(IPortable).IsAssignableFrom(controller))
                            foreach (var key in PortableModule.ControlKeys) siteModule.Controls[key] = "Admin/Modules/" + key + ".ascx";
                        // Added only after the module's controls and folders are filled, still
                        // inside the lock.
                        Modules.Add(siteModule);
                    }
                }

            }

            // The site's sitemap providers, as DNN lists them in its configuration.
            foreach (var provider in site.Elements("sitemapProvider"))
            {
                // Follows the same rules as URL providers: an unknown type throws, and the type
                // must derive from SitemapProvider. This loop runs outside the Site lock because
                // it touches only SitemapProviders.
                var sitemap = (SitemapProvider)Activator.CreateInstance(Type.GetType((string)provider.Attribute("type"), true));
                sitemap.Name = (string)provider.Attribute("name");
                SitemapProviders.Add(sitemap);
            }

            // The languages the site has enabled (DNN's Languages screen); without any, the portal's default alone.
            lock (DotNetNuke.Services.Localization.LocaleController.Locales)
                foreach (var language in portal.Elements("language"))
                    DotNetNuke.Services.Localization.LocaleController.Locales.Add(new DotNetNuke.Services.Localization.Locale { Code = (string)language.Attribute("code"), Text = System.Globalization.CultureInfo.GetCultureInfo((string)language.Attribute("code")).NativeName, Fallback = DotNetNuke.Services.Localization.Localization.SystemLocale });

            // The portal's profile properties and the "DataType" list they use exist from the start, as DNN installs them.
            ProfileController.GetPropertyDefinitionsByPortal(PortalId, false, false);
        }

        /// <summary>The site file's scheduled tasks and admin user, made when the site store (its database) does not hold them yet.</summary>
        public static void LoadAccounts(string path)
        {
            // Parses the file again on its own, and relies on PortalId having been set by Load.
            var site = XElement.Load(path);
            foreach (var schedule in site.Elements("schedule"))
            {
                // A schedule whose type is already registered is skipped, so running this at every
                // start adds each task only once.
                if (SchedulingProvider.Instance().GetSchedule((string)schedule.Attribute("type"), null) != null) continue;
                SchedulingProvider.Instance().AddSchedule(new ScheduleItem
                {
                    FriendlyName = (string)schedule.Attribute("name"),
                    TypeFullName = (string)schedule.Attribute("type"),
                    TimeLapse = (int)schedule.Attribute("timeLapse"),
                    TimeLapseMeasurement = (string)schedule.Attribute("measurement"),
                    Enabled = true
                });
            }

            var admin = site.Element("admin");
            // An existing user with that name is kept as it is: neither its password nor its roles
            // are reset from the file.
            var user = UserController.GetUserByName(PortalId, (string)admin.Attribute("username"));
            if (user == null)
            {
                user = new UserInfo { PortalID = PortalId, Username = (string)admin.Attribute("username"), Email = (string)admin.Attribute("email"), DisplayName = "Administrator" };
                // The password is taken exactly as written in the site file.
                user.Membership.Password = (string)admin.Attribute("password");
                user.Membership.Approved = true;
                // user goes in by ref. The UserID that the role rows below use is read after this
                // call.
                UserController.CreateUser(ref user);
                // Role ids 0 and 1 match the two roles Load added.
                Site.AddUserRole(new UserRoleInfo { UserID = user.UserID, RoleID = 0, PortalID = PortalId, RoleName = "Administrators" });
                Site.AddUserRole(new UserRoleInfo { UserID = user.UserID, RoleID = 1, PortalID = PortalId, RoleName = "Registered Users" });
            }
            // Runs whether the user was found or newly made, so the portal's AdministratorId
            // always points at this user. First throws if Load added no portal with this id.
            lock (Site.SyncRoot) Site.Portals.First(p => p.PortalID == PortalId).AdministratorId = user.UserID;
        }
    }
}
