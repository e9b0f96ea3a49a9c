// DNN's Export Content and Import Content screens (control keys "ExportModule" and "ImportModule") in
// their plainest form, for a module whose business controller is IPortable: the export shows what the
// controller's ExportModule gives; the import hands the content pasted into it to ImportModule.
using System;
using System.Linq;
using System.Web.UI.WebControls;
using DotNetNuke.Common;
using DotNetNuke.Entities.Modules;

namespace Fenrotor.Host
{
    public class PortableModule : PortalModuleBase
    {
        public static readonly string[] ControlKeys = { "ExportModule", "ImportModule" };

        protected TextBox ContentTextBox;
        protected LinkButton ImportLinkButton;

        private IPortable Controller
        {
            get { return (IPortable)Activator.CreateInstance(Type.GetType(ModuleConfiguration.DesktopModule.BusinessControllerClass, true)); }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            ImportLinkButton.Click += (sender, args) =>
            {
                var module = SiteFile.Modules.First(m => m.Info.ModuleID == ModuleId);
                Controller.ImportModule(ModuleId, ContentTextBox.Text, module.UpgradeVersions.LastOrDefault() ?? string.Empty, UserId);
                Response.Redirect(Globals.NavigateURL(), false);
            };
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (!IsPostBack && !ImportLinkButton.Visible) ContentTextBox.Text = Controller.ExportModule(ModuleId);
        }
    }
}
