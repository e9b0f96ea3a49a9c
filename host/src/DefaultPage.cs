// The one page of the host: it shows a tab of the site with the module on it, the way DNN's skin
// does: the control for the requested key (view by default, "ctl" in the query for the others) is
// loaded from its .ascx path and given its ModuleInfo; PortalSettings and the signed-in user come
// from the request.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DotNetNuke.Common;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Modules.Actions;
using DotNetNuke.Entities.Modules.Communications;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using SiteStore = DotNetNuke.StandIn.Site;

namespace Fenrotor.Host
{
    public class DefaultPage : Page
    {
        protected Literal Menu;
        protected Literal TabName;
        protected PlaceHolder ContentPane;

        /// <summary>The request runs in the portal's culture, as DNN's pages set it: the "language" asked for when the site has that locale enabled, kept in a cookie for the pages after it.</summary>
        protected override void InitializeCulture()
        {
            var settings = PortalSettings.Current;
            string language = Request.QueryString["language"] ?? (Request.Cookies["language"] == null ? null : Request.Cookies["language"].Value);
            if (!string.IsNullOrEmpty(language) && DotNetNuke.Services.Localization.LocaleController.Instance.GetLocale(settings.PortalId, language) != null)
            {
                settings.CultureCode = language;
                Response.Cookies.Set(new HttpCookie("language", language));
            }
            var culture = new CultureInfo(settings.CultureCode ?? "en-US");
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
            base.InitializeCulture();
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            var settings = PortalSettings.Current;
            var user = UserController.Instance.GetCurrentUserInfo();
            string key = Request.QueryString["ctl"] ?? string.Empty;
            // DNN puts jQuery and jQuery UI on every page, ahead of the modules' scripts.
            foreach (string script in new[] { "jquery.min.js", "jquery-ui.min.js" })
                Header.Controls.Add(new LiteralControl("<script type=\"text/javascript\" src=\"" + ResolveUrl("~/Resources/Shared/Scripts/jquery/" + script) + "\"></script>"));

            if (string.Equals(key, "Login", StringComparison.OrdinalIgnoreCase))
            {
                Response.Redirect("~/Login.aspx?returnurl=" + HttpUtility.UrlEncode(Globals.NavigateURL()), true);
                return;
            }

            var menu = new StringBuilder();
            lock (SiteStore.SyncRoot)
                foreach (var tab in SiteStore.Tabs)
                    menu.AppendFormat("<a href=\"{0}\">{1}</a> | ", HttpUtility.HtmlAttributeEncode(Globals.NavigateURL(tab.TabID)), HttpUtility.HtmlEncode(tab.TabName));
            string login = ResolveUrl("~/Login.aspx");
            menu.Append(user.UserID < 0 ? "<a href=\"" + login + "\">Sign in</a>" : HttpUtility.HtmlEncode(user.DisplayName) + " <a href=\"" + login + "?logout=true\">Sign out</a>");
            Menu.Text = menu.ToString();
            TabName.Text = HttpUtility.HtmlEncode(settings.ActiveTab.TabName);

            // The view shows every module on the page; another control key, the one module ("mid", else the first) that has it.
            int mid;
            var modules = SiteFile.Modules.Where(m => m.Info.TabID == settings.ActiveTab.TabID && m.Controls.ContainsKey(key)
                && (key.Length == 0 || !int.TryParse(Request.QueryString["mid"], out mid) || m.Info.ModuleID == mid)).Take(key.Length == 0 ? int.MaxValue : 1).ToList();
            if (modules.Count == 0)
            {
                if (key.Length > 0) throw new HttpException(404, "No control " + key + " on this page.");
                return;
            }

            // As DNN grants by default: anyone views a module, the portal's administrators edit it.
            if (key.Length > 0 && !user.IsInRole(settings.AdministratorRoleName))
            {
                Response.Redirect("~/Login.aspx?returnurl=" + HttpUtility.UrlEncode(Request.RawUrl), true);
                return;
            }

            foreach (var module in modules)
                AddModule(module, module.Controls[key], settings, user);
            // As DNN's skin: the modules that send messages are joined to those that listen.
            ModuleCommunicate.Connect(ContentPane.Controls.OfType<Panel>().Select(p => p.Controls[p.Controls.Count - 1]));
        }

        /// <summary>
        /// DNN's services framework: when a module asked for anti-forgery support, the page carries the
        /// visitor's token (and its cookie), which the module's scripts send as the service header.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (Context.Items[DotNetNuke.Framework.ServicesFramework.AntiForgeryKey] != null)
                ClientScript.RegisterHiddenField(DotNetNuke.Web.Api.ValidateAntiForgeryTokenAttribute.CookieName, DotNetNuke.Web.Api.ValidateAntiForgeryTokenAttribute.GetToken(Context));
        }

        /// <summary>The module's control in its container, with DNN's Update button for settings and its actions for editors.</summary>
        private void AddModule(SiteModule module, string source, PortalSettings settings, UserInfo user)
        {
            var control = LoadControl("~/" + source);
            control.ID = Path.GetFileNameWithoutExtension(source);
            var moduleControl = control as PortalModuleBase;
            if (moduleControl != null) moduleControl.ModuleConfiguration = module.Info;
            var container = new Panel { ID = "ctr" + module.Info.ModuleID, CssClass = "DNNModuleContent" };
            container.Controls.Add(control);
            ContentPane.Controls.Add(container);

            // DNN's module settings page: its Update button has the settings control save its values, then returns to the page.
            var settingsControl = control as ModuleSettingsBase;
            if (settingsControl != null)
            {
                var update = new LinkButton { ID = "cmdUpdate", Text = "Update" };
                update.Click += (sender, args) =>
                {
                    if (!IsValid) return;
                    settingsControl.UpdateSettings();
                    Response.Redirect(Globals.NavigateURL(), false);
                };
                ContentPane.Controls.Add(update);
            }

            // DNN's container shows an editor the module's actions (IActionable) once the module has loaded.
            var actionable = control as IActionable;
            if (actionable != null && user.IsInRole(settings.AdministratorRoleName))
            {
                // An action that uses the action event posts back to the menu, which raises the handlers the module added.
                var actionMenu = new ActionMenu { ID = "actions" + module.Info.ModuleID, Raise = index => moduleControl.ModuleContext.OnAction(actionable.ModuleActions[int.Parse(index)]) };
                container.Controls.AddAt(0, actionMenu);
                PreRender += (sender, args) =>
                {
                    var links = new StringBuilder();
                    var actions = actionable.ModuleActions;
                    for (int i = 0; i < actions.Count; i++)
                        if (actions[i].Visible) links.AppendFormat("<a class=\"ModuleAction\" href=\"{0}\">{1}</a> ", HttpUtility.HtmlAttributeEncode(actions[i].UseActionEvent ? "javascript:" + ClientScript.GetPostBackEventReference(actionMenu, i.ToString()) : actions[i].Url), HttpUtility.HtmlEncode(actions[i].Title));
                    // DNN adds Export Content and Import Content for a module whose business controller is IPortable.
                    foreach (var portable in PortableModule.ControlKeys.Where(module.Controls.ContainsKey))
                        links.AppendFormat("<a class=\"ModuleAction\" href=\"{0}\">{1}</a> ", HttpUtility.HtmlAttributeEncode(Globals.NavigateURL(settings.ActiveTab.TabID, portable, "mid=" + module.Info.ModuleID)), portable == "ExportModule" ? "Export Content" : "Import Content");
                    if (links.Length > 0) actionMenu.Text = "<div class=\"ModuleActions\">" + links + "</div>";
                    // DNN's pop-up (dnnModal.show) that the actions' URLs call: here it opens the URL in the window.
                    ClientScript.RegisterClientScriptBlock(typeof(DefaultPage), "dnnModal", "var dnnModal = { show: function (url) { location.href = url; } };", true);
                };
            }
        }

        private sealed class ActionMenu : Literal, IPostBackEventHandler
        {
            public Action<string> Raise;

            public void RaisePostBackEvent(string eventArgument)
            {
                Raise(eventArgument);
            }
        }
    }
}
