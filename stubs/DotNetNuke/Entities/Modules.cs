// Stands in for the DNN platform (a plain stand-in): DotNetNuke.Entities.Modules (+ .Actions, .Communications, .Definitions),
// modules and their settings from the site store, and the base classes of module controls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.UI;
using DotNetNuke.Entities.Content;
using DotNetNuke.Entities.Modules.Actions;
using DotNetNuke.Entities.Modules.Definitions;
using DotNetNuke.Entities.Users;
using DotNetNuke.Framework;
using DotNetNuke.Security;
using DotNetNuke.Security.Permissions;
using DotNetNuke.Services.Localization;
using DotNetNuke.Services.Search.Entities;
using DotNetNuke.StandIn;
using DotNetNuke.UI.Modules;

namespace DotNetNuke.Entities.Modules
{
    public class DesktopModuleInfo : ContentItem
    {
        public int DesktopModuleID { get; set; }
        public string ModuleName { get; set; }
        public string FriendlyName { get; set; }
        public string FolderName { get; set; }
        public string Version { get; set; }
        public string BusinessControllerClass { get; set; }
    }

    public class DesktopModuleController
    {
        public static DesktopModuleInfo GetDesktopModuleByModuleName(string moduleName, int portalId)
        {
            lock (Site.SyncRoot) return Site.DesktopModules.FirstOrDefault(d => string.Equals(d.ModuleName, moduleName, StringComparison.OrdinalIgnoreCase));
        }

        public static DesktopModuleInfo GetDesktopModule(int desktopModuleId, int portalId)
        {
            lock (Site.SyncRoot) return Site.DesktopModules.FirstOrDefault(d => d.DesktopModuleID == desktopModuleId);
        }
    }

    public enum DisplayMode
    {
        Edit,
        Preview
    }

    public class ModuleInfo : ContentItem
    {
        public ModuleInfo()
        {
            PortalID = -1;
            ModuleDefID = -1;
            TabModuleID = -1;
            ModulePermissions = new ModulePermissionCollection();
        }

        public int PortalID { get; set; }
        public int TabModuleID { get; set; }
        public int ModuleDefID { get; set; }
        public string ModuleTitle { get; set; }
        public bool IsDeleted { get; set; }
        public string PaneName { get; set; }
        public string CultureCode { get; set; }
        public ModulePermissionCollection ModulePermissions { get; set; }

        public ModuleDefinitionInfo ModuleDefinition
        {
            get { lock (Site.SyncRoot) return Site.ModuleDefinitions.FirstOrDefault(d => d.ModuleDefID == ModuleDefID); }
        }

        public int DesktopModuleID
        {
            get { var definition = ModuleDefinition; return definition == null ? -1 : definition.DesktopModuleID; }
        }

        public DesktopModuleInfo DesktopModule
        {
            get { return DesktopModuleController.GetDesktopModule(DesktopModuleID, PortalID); }
        }

        /// <summary>The module's settings from the settings store.</summary>
        public Hashtable ModuleSettings
        {
            get { return Site.Settings.GetModuleSettings(ModuleID); }
        }

        public Hashtable TabModuleSettings
        {
            // Each read gives a new empty table in this stub, so nothing put in it is kept; DNN
            // returns the tab-module's stored settings.
            get { return new Hashtable(); }
        }
    }

    public interface IModuleController
    {
        ModuleInfo GetModule(int moduleId, int tabId, bool ignoreCache);
        ArrayList GetModulesByDefinition(int portalId, string friendlyName);
    }

    public class ModuleController : ServiceLocator<IModuleController, ModuleController>, IModuleController
    {
        public ModuleInfo GetModule(int moduleId, int tabId, bool ignoreCache)
        {
            // ignoreCache is ignored here and the site store is always read. In DNN, true bypasses
            // the module cache.
            lock (Site.SyncRoot) return Site.Modules.FirstOrDefault(m => m.ModuleID == moduleId && (tabId < 0 || m.TabID == tabId)) ?? Site.GetModule(moduleId);
        }

        public ModuleInfo GetModule(int moduleId)
        {
            return Site.GetModule(moduleId);
        }

        /// <summary>By any name the site store gives the module's definition (the host may list more than one).</summary>
        private static bool OfDefinition(ModuleInfo module, string name)
        {
            return Site.ModuleDefinitions.Any(definition => definition.ModuleDefID == module.ModuleDefID && (string.Equals(definition.FriendlyName, name, StringComparison.OrdinalIgnoreCase) || string.Equals(definition.DefinitionName, name, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>The first module of the definition (by friendly or definition name) in the portal.</summary>
        public ModuleInfo GetModuleByDefinition(int portalId, string friendlyName)
        {
            lock (Site.SyncRoot) return Site.Modules.FirstOrDefault(m => m.PortalID == portalId && !m.IsDeleted && OfDefinition(m, friendlyName));
        }

        public ArrayList GetModulesByDefinition(int portalId, string friendlyName)
        {
            lock (Site.SyncRoot) return new ArrayList(Site.Modules.Where(m => m.PortalID == portalId && OfDefinition(m, friendlyName)).ToList());
        }

        public Dictionary<int, ModuleInfo> GetTabModules(int tabId)
        {
            var modules = new Dictionary<int, ModuleInfo>();
            lock (Site.SyncRoot)
                foreach (var module in Site.Modules.Where(m => m.TabID == tabId)) modules[module.ModuleID] = module;
            return modules;
        }

        public void UpdateModuleSetting(int moduleId, string settingName, string settingValue)
        {
            Site.Settings.UpdateModuleSetting(moduleId, settingName, settingValue);
        }

        public void DeleteModuleSetting(int moduleId, string settingName)
        {
            Site.Settings.DeleteModuleSetting(moduleId, settingName);
        }

        /// <summary>Marks the module's content as changed: drops what is cached for it.</summary>
        public static void SynchronizeModule(int moduleID)
        {
            // Only this one cache entry is dropped here. DNN's SynchronizeModule also stores a new
            // last-content-modified date for the module.
            Common.Utilities.DataCache.RemoveCache("ModuleContent_" + moduleID);
        }
    }

    public interface IActionable
    {
        ModuleActionCollection ModuleActions { get; }
    }

    public interface IUpgradeable
    {
        string UpgradeModule(string Version);
    }

    public interface IPortable
    {
        string ExportModule(int ModuleID);
        void ImportModule(int ModuleID, string Content, string Version, int UserID);
    }

    /// <summary>Business controllers that give the search index their module's documents.</summary>
    public abstract class ModuleSearchBase
    {
        public abstract IList<SearchDocument> GetModifiedSearchDocuments(ModuleInfo moduleInfo, DateTime beginDateUtc);
    }

    /// <summary>Base of module controls. The host sets ModuleConfiguration (the module shown) before the control loads.</summary>
    public class PortalModuleBase : UserControlBase
    {
        private ModuleInstanceContext moduleContext;
        private string localResourceFile;

        public ModuleInstanceContext ModuleContext
        {
            get
            {
                if (moduleContext == null) moduleContext = new ModuleInstanceContext(this);
                return moduleContext;
            }
        }

        public ModuleInfo ModuleConfiguration
        {
            get { return ModuleContext.Configuration; }
            set { ModuleContext.Configuration = value; }
        }

        public int ModuleId
        {
            get { return ModuleContext.ModuleId; }
        }

        public int TabId
        {
            get { return ModuleContext.TabId; }
        }

        public int TabModuleId
        {
            get { return ModuleConfiguration == null ? -1 : ModuleConfiguration.TabModuleID; }
        }

        public int PortalId
        {
            get { return ModuleContext.PortalId; }
        }

        public UserInfo UserInfo
        {
            get { return UserController.Instance.GetCurrentUserInfo(); }
        }

        public int UserId
        {
            get { return UserInfo.UserID; }
        }

        public Hashtable Settings
        {
            get { return ModuleContext.Settings; }
        }

        public bool IsEditable
        {
            get { return ModuleContext.IsEditable; }
        }

        public ModuleActionCollection Actions
        {
            get { return ModuleContext.Actions; }
        }

        /// <summary>The folder of the control, with a trailing slash.</summary>
        public string ControlPath
        {
            get { return TemplateSourceDirectory.TrimEnd('/') + "/"; }
        }

        public string ModulePath
        {
            get { return ControlPath; }
        }

        /// <summary>The control's resource file root: "{folder}/App_LocalResources/{file}" (".resx" is added on lookup).</summary>
        public string LocalResourceFile
        {
            get
            {
                if (string.IsNullOrEmpty(localResourceFile))
                {
                    string file = string.IsNullOrEmpty(AppRelativeVirtualPath) ? GetType().Name + ".ascx" : Path.GetFileName(AppRelativeVirtualPath);
                    localResourceFile = ControlPath + Localization.LocalResourceDirectory + "/" + file;
                }
                return localResourceFile;
            }
            set { localResourceFile = value; }
        }

        /// <summary>The module's container: the nearest naming container above the control, else its parent.</summary>
        public Control ContainerControl
        {
            get { return NamingContainer != null && NamingContainer != this ? NamingContainer : Parent; }
        }

        public int GetNextActionID()
        {
            return ModuleContext.GetNextActionID();
        }

        protected void AddActionHandler(ActionEventHandler e)
        {
            ModuleContext.Action += e;
        }

        protected string LocalizeString(string key)
        {
            return Localization.GetString(key, LocalResourceFile);
        }

        public string EditUrl()
        {
            return ModuleContext.EditUrl();
        }

        public string EditUrl(string ControlKey)
        {
            return ModuleContext.EditUrl(ControlKey);
        }

        public string EditUrl(string KeyName, string KeyValue)
        {
            return ModuleContext.EditUrl(KeyName, KeyValue);
        }

        public string EditUrl(string KeyName, string KeyValue, string ControlKey)
        {
            return ModuleContext.EditUrl(KeyName, KeyValue, ControlKey);
        }

        public string EditUrl(string KeyName, string KeyValue, string ControlKey, params string[] AdditionalParameters)
        {
            return ModuleContext.EditUrl(KeyName, KeyValue, ControlKey, AdditionalParameters);
        }

        public string EditUrl(int TabID, string ControlKey, bool PageRedirect, params string[] AdditionalParameters)
        {
            return ModuleContext.NavigateUrl(TabID, ControlKey, PageRedirect, AdditionalParameters);
        }
    }

    /// <summary>Base of module settings controls: LoadSettings runs on the first load; the host calls UpdateSettings on save.</summary>
    public class ModuleSettingsBase : PortalModuleBase
    {
        public virtual void LoadSettings()
        {
        }

        public virtual void UpdateSettings()
        {
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (!Page.IsPostBack) LoadSettings();
        }
    }
}

namespace DotNetNuke.Entities.Modules.Actions
{
    public class ModuleAction
    {
        public ModuleAction(int id) : this(id, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, false, SecurityAccessLevel.Anonymous, true, false)
        {
        }

        public ModuleAction(int ID, string Title, string CmdName, string CmdArg, string Icon, string Url, string ClientScript, bool UseActionEvent, SecurityAccessLevel Secure, bool Visible, bool NewWindow)
        {
            this.ID = ID;
            this.Title = Title;
            CommandName = CmdName;
            CommandArgument = CmdArg;
            this.Icon = Icon;
            this.Url = Url;
            this.ClientScript = ClientScript;
            this.UseActionEvent = UseActionEvent;
            this.Secure = Secure;
            this.Visible = Visible;
            this.NewWindow = NewWindow;
            Actions = new ModuleActionCollection();
        }

        public int ID { get; set; }
        public string Title { get; set; }
        public string CommandName { get; set; }
        public string CommandArgument { get; set; }
        public string Icon { get; set; }
        public string Url { get; set; }
        public string ClientScript { get; set; }
        public bool UseActionEvent { get; set; }
        public SecurityAccessLevel Secure { get; set; }
        public bool Visible { get; set; }
        public bool NewWindow { get; set; }
        public ModuleActionCollection Actions { get; set; }
    }

    public class ModuleActionCollection : CollectionBase
    {
        public ModuleAction this[int index]
        {
            get { return (ModuleAction)List[index]; }
            set { List[index] = value; }
        }

        public int Add(ModuleAction value)
        {
            return List.Add(value);
        }

        public ModuleAction Add(int ID, string Title, string CmdName, string CmdArg, string Icon, string Url, bool UseActionEvent, SecurityAccessLevel Secure, bool Visible, bool NewWindow)
        {
            return Add(ID, Title, CmdName, CmdArg, Icon, Url, string.Empty, UseActionEvent, Secure, Visible, NewWindow);
        }

        public ModuleAction Add(int ID, string Title, string CmdName, string CmdArg, string Icon, string Url, string ClientScript, bool UseActionEvent, SecurityAccessLevel Secure, bool Visible, bool NewWindow)
        {
            var action = new ModuleAction(ID, Title, CmdName, CmdArg, Icon, Url, ClientScript, UseActionEvent, Secure, Visible, NewWindow);
            List.Add(action);
            return action;
        }

        public void AddRange(ModuleActionCollection value)
        {
            foreach (ModuleAction action in value) List.Add(action);
        }
    }

    public class ModuleActionType
    {
        public const string AddContent = "AddContent.Action";
        public const string EditContent = "EditContent.Action";
        public const string ContentOptions = "ContentOptions.Action";
        public const string ModuleSettings = "ModuleSettings.Action";
        public const string DeleteModule = "DeleteModule.Action";
    }

    public class ActionEventArgs : EventArgs
    {
        public ActionEventArgs(ModuleAction Action, Entities.Modules.ModuleInfo ModuleConfiguration)
        {
            this.Action = Action;
            this.ModuleConfiguration = ModuleConfiguration;
        }

        public ModuleAction Action { get; private set; }
        public Entities.Modules.ModuleInfo ModuleConfiguration { get; private set; }
    }

    public delegate void ActionEventHandler(object sender, ActionEventArgs e);
}

namespace DotNetNuke.Entities.Modules.Communications
{
    public class ModuleCommunicationEventArgs : EventArgs
    {
        public ModuleCommunicationEventArgs()
        {
        }

        public ModuleCommunicationEventArgs(string type, object value, string sender, string target)
        {
            Type = type;
            Value = value;
            Sender = sender;
            Target = target;
        }

        public string Type { get; set; }
        public string Text { get; set; }
        public object Value { get; set; }
        public string Sender { get; set; }
        public string Target { get; set; }
    }

    public delegate void ModuleCommunicationEventHandler(object sender, ModuleCommunicationEventArgs e);

    public interface IModuleCommunicator
    {
        event ModuleCommunicationEventHandler ModuleCommunication;
    }

    public interface IModuleListener
    {
        void OnModuleCommunication(object s, ModuleCommunicationEventArgs e);
    }

    /// <summary>Joins the communicators and listeners among the module controls of a page (the host calls it once they are loaded).</summary>
    public class ModuleCommunicate
    {
        public static void Connect(IEnumerable<Control> moduleControls)
        {
            var controls = moduleControls.ToList();
            foreach (var communicator in controls.OfType<IModuleCommunicator>())
                foreach (var listener in controls.OfType<IModuleListener>())
                    if (!ReferenceEquals(communicator, listener)) communicator.ModuleCommunication += listener.OnModuleCommunication;
        }
    }
}

namespace DotNetNuke.Entities.Modules.Definitions
{
    public class ModuleDefinitionInfo
    {
        public int ModuleDefID { get; set; }
        public int DesktopModuleID { get; set; }
        public string DefinitionName { get; set; }
        public string FriendlyName { get; set; }
    }

    public class ModuleDefinitionController
    {
        public static ModuleDefinitionInfo GetModuleDefinitionByDefinitionName(string definitionName, int desktopModuleID)
        {
            // A negative desktopModuleID matches a definition of any desktop module here. DNN only
            // searches the definitions of the given desktop module, so the same call finds nothing
            // there.
            lock (Site.SyncRoot)
                return Site.ModuleDefinitions.FirstOrDefault(d => string.Equals(d.DefinitionName, definitionName, StringComparison.OrdinalIgnoreCase) && (desktopModuleID < 0 || d.DesktopModuleID == desktopModuleID));
        }

        public static ModuleDefinitionInfo GetModuleDefinitionByFriendlyName(string friendlyName, int desktopModuleID)
        {
            // As above, a negative desktopModuleID is a wildcard only in this stub.
            lock (Site.SyncRoot)
                return Site.ModuleDefinitions.FirstOrDefault(d => string.Equals(d.FriendlyName, friendlyName, StringComparison.OrdinalIgnoreCase) && (desktopModuleID < 0 || d.DesktopModuleID == desktopModuleID));
        }
    }
}
