// Stands in for the DNN platform (a plain stand-in): DotNetNuke.Framework, DotNetNuke.ComponentModel and DotNetNuke.UI.Modules.
using System;
using System.Collections;
using System.Web;
using System.Web.UI;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Modules.Actions;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Security;
using DotNetNuke.Security.Permissions;
using DotNetNuke.StandIn;

namespace DotNetNuke.Framework
{
    /// <summary>One shared instance per contract; SetTestableInstance swaps it.</summary>
    public abstract class ServiceLocator<TContract, TSelf> where TSelf : class, TContract, new()
    {
        private static TContract instance;

        public static TContract Instance
        {
            get
            {
                if (instance == null) instance = new TSelf();
                return instance;
            }
        }

        public static void SetTestableInstance(TContract testableInstance)
        {
            instance = testableInstance;
        }

        public static void ClearInstance()
        {
            instance = default(TContract);
        }
    }

    public class UserControlBase : UserControl
    {
        public PortalSettings PortalSettings
        {
            get { return PortalSettings.Current; }
        }

        public bool IsHostMenu
        {
            // Always false in this stub, unlike DNN, where it is true when the active tab belongs
            // to the host menu.
            get { return false; }
        }
    }

    public class AJAX
    {
        public static bool IsInstalled()
        {
            return true;
        }

        /// <summary>Puts a ScriptManager on the current page's form if it has none.</summary>
        public static void RegisterScriptManager()
        {
            var page = HttpContext.Current == null ? null : HttpContext.Current.Handler as Page;
            if (page == null || page.Form == null || ScriptManager.GetCurrent(page) != null) return;
            page.Form.Controls.AddAt(0, new ScriptManager { ID = "ScriptManager" });
        }
    }

    public interface IServicesFramework
    {
        void RequestAjaxAntiForgerySupport();
        void RequestAjaxScriptSupport();
    }

    /// <summary>Records what the page asked for in HttpContext.Items; the host's page emits the scripts and the anti-forgery token.</summary>
    public class ServicesFramework : ServiceLocator<IServicesFramework, ServicesFramework>, IServicesFramework
    {
        public const string AntiForgeryKey = "ServicesFramework.AntiForgery";
        public const string AjaxScriptKey = "ServicesFramework.AjaxScript";

        public void RequestAjaxAntiForgerySupport()
        {
            RequestAjaxScriptSupport();
            if (HttpContext.Current != null) HttpContext.Current.Items[AntiForgeryKey] = true;
        }

        public void RequestAjaxScriptSupport()
        {
            if (HttpContext.Current != null) HttpContext.Current.Items[AjaxScriptKey] = true;
        }
    }
}

namespace DotNetNuke.ComponentModel
{
    public abstract class ComponentBase<TContract, TType> where TType : class, TContract, new()
    {
        private static TContract instance;

        public static TContract Instance
        {
            get
            {
                if (instance == null) instance = new TType();
                return instance;
            }
        }

        public static void RegisterInstance(TContract componentInstance)
        {
            // This replaces any instance already set. DNN's RegisterInstance instead keeps a
            // component that is already registered and ignores the new one.
            instance = componentInstance;
        }
    }
}

namespace DotNetNuke.UI.Modules
{
    /// <summary>The module a control shows and what follows from it (settings, permissions, URLs).</summary>
    public class ModuleInstanceContext
    {
        private readonly Control control;
        private ModuleActionCollection actions;
        private int nextActionId = -1;

        public ModuleInstanceContext()
        {
        }

        public ModuleInstanceContext(Control moduleControl)
        {
            control = moduleControl;
        }

        public ModuleInfo Configuration { get; set; }

        public event ActionEventHandler Action;

        public int ModuleId
        {
            get { return Configuration == null ? -1 : Configuration.ModuleID; }
        }

        public int TabId
        {
            get
            {
                if (Configuration != null && Configuration.TabID >= 0) return Configuration.TabID;
                var settings = PortalSettings.Current;
                return settings != null && settings.ActiveTab != null ? settings.ActiveTab.TabID : -1;
            }
        }

        public int PortalId
        {
            get { return Configuration != null && Configuration.PortalID >= 0 ? Configuration.PortalID : PortalSettings.PortalId; }
        }

        public PortalSettings PortalSettings
        {
            get { return PortalSettings.Current; }
        }

        public Hashtable Settings
        {
            get { return Configuration == null ? new Hashtable() : Configuration.ModuleSettings; }
        }

        public bool IsEditable
        {
            // Only the module's edit rights decide here. In DNN, IsEditable is also false while
            // the page is shown in view mode rather than edit mode.
            get { return Configuration != null && ModulePermissionController.HasModuleAccess(SecurityAccessLevel.Edit, "CONTENT", Configuration); }
        }

        /// <summary>The module's actions as the control lists them (IActionable).</summary>
        public ModuleActionCollection Actions
        {
            get
            {
                if (actions == null)
                {
                    actions = new ModuleActionCollection();
                    var actionable = control as IActionable;
                    if (actionable != null && actionable.ModuleActions != null) actions.AddRange(actionable.ModuleActions);
                }
                return actions;
            }
            set { actions = value; }
        }

        public int GetNextActionID()
        {
            return ++nextActionId;
        }

        /// <summary>Runs the handlers the control added for actions that use the action event.</summary>
        public void OnAction(ModuleAction action)
        {
            var handler = Action;
            if (handler != null) handler(control, new ActionEventArgs(action, Configuration));
        }

        public string EditUrl()
        {
            return EditUrl(string.Empty, string.Empty, "Edit");
        }

        public string EditUrl(string controlKey)
        {
            return EditUrl(string.Empty, string.Empty, controlKey);
        }

        public string EditUrl(string keyName, string keyValue)
        {
            return EditUrl(keyName, keyValue, "Edit");
        }

        public string EditUrl(string keyName, string keyValue, string controlKey)
        {
            return EditUrl(keyName, keyValue, controlKey, new string[0]);
        }

        /// <summary>The module's control on the current tab: ctl=key, mid=module, then key=value and the additional parameters.</summary>
        public string EditUrl(string keyName, string keyValue, string controlKey, params string[] additionalParameters)
        {
            var parameters = new System.Collections.Generic.List<string> { "mid=" + ModuleId };
            if (!string.IsNullOrEmpty(keyName) && !string.IsNullOrEmpty(keyValue)) parameters.Add(keyName + "=" + keyValue);
            if (additionalParameters != null) parameters.AddRange(additionalParameters);
            return Common.Globals.NavigateURL(TabId, PortalSettings, string.IsNullOrEmpty(controlKey) ? "Edit" : controlKey, parameters.ToArray());
        }

        public string NavigateUrl(int tabID, string controlKey, bool pageRedirect, params string[] additionalParameters)
        {
            return Common.Globals.NavigateURL(tabID, PortalSettings, controlKey, additionalParameters);
        }
    }
}
