/*
 * Module settings page that configures the license control: on the first request only, it supplies
 * the activation URL, the public key and the physical path of the license file kept beside this
 * control.
 */
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;
using Fenrotor.Web.UI.WebControls;
using DotNetNuke.Entities.Modules;
using Fenrotor.Web.UI.WebUserControls.Dnn;
using Global = Fenrotor.Business.Fenrotor.Fenrotor.TaskScheduler.Global;

namespace Fenrotor.Dnn.SyvaTix
{
    public class TaskSchedulerSettings : ModuleSettingsBase
    {
        protected LicenseSetControl LicenseSetControl;

        public override void LoadSettings()
        {
            if (!IsPostBack)
            {
                LicenseSetControl.ActivationUrl = Global.Urls.Admin_LicenseActivation;
                LicenseSetControl.PublicKey = Business.Fenrotor.Fenrotor.TaskScheduler.Global.Tokens.PublicKey;
                // The file name is appended directly, so the mapped control folder path must end
                // with a separator.
                LicenseSetControl.LicenseFile = HttpContext.Current.Server.MapPath(ControlPath) + "Fenrotor.Dnn.SyvaTix.xml.resources";
            }
        }
    }
}
