/*
 * Lets a portal editor choose the machine provider stored in the portal's configuration record,
 * save it, and open that provider's definition page through a link. Page_Load fills the drop-down
 * from the stored record on the first request. The selection-changed handler keeps the link's
 * target in step with later choices. Page_PreRender hides the save button when the license check
 * fails or the user lacks edit rights. The save handler reloads the record, writes the selection
 * with a UTC update date and persists it.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Web.UI.WebControls;
using Fenrotor.ComponentModel;
using Fenrotor.ComponentModel.Dnn;

namespace Fenrotor.Dnn.SolmeTec
{
    public partial class MachineConfigurationControl : StorefrontPortalModuleBase
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // Install AJAX support.
            if (DotNetNuke.Framework.AJAX.IsInstalled())
                DotNetNuke.Framework.AJAX.RegisterScriptManager();

            // Loads only on the first request, so a postback keeps the user's unsaved choice
            // instead of resetting it to the stored value.
            if (!IsPostBack)
            {
                var keys = new Fenrotor.Business.Fenrotor.SolmeTec.ConfigurationController().GetConfigurationByPortal(this.PortalId);

                this.MachineProviderDropDownList.SelectedValue = keys.MachineProvider;
                // The link target is set only when a provider is selected. For a stored provider
                // "X", the route carries Controlkey, MachineProvider=X and returnurl set to the
                // current raw URL, so the definition page can send the user back here.
                if (!string.IsNullOrEmpty(this.MachineProviderDropDownList.SelectedValue))
                {
                    this.MachineProviderHyperLink.NavigateUrl = Fenrotor.Business.Fenrotor.SolmeTec.Global.RouteUrl(new NameValueCollection { { "Controlkey", "control\\fraud\\machine\\definition" }, { "MachineProvider", this.MachineProviderDropDownList.SelectedValue }, { "returnurl", this.Request.RawUrl } });
                }
            }
        }

        protected void Page_PreRender(object sender, EventArgs e)
        {
            var license = (LicenseSet)new DnnLicenseProvider().GetLicense(LicenseManager.CurrentContext, this.GetType(), new LicenseControl("LICENSE_KEY_PLACEHOLDER", Server.MapPath("~/DesktopModules/SolmeTec.Dnn/Md5IdsButAesEncryptedApplicationLicenseSets.config")), true);
            // The error appears only when at least one license exists and none is valid for this
            // feature, host, physical path, client address and assembly version with an empty,
            // standard, enterprise or source edition, compared lower-cased. With zero licenses the
            // condition is false and saving stays available. A single valid license whose edition
            // is "Professional" fails the edition test, so the error shows.
            if (license.ApplicationLicenses.Count > 0 && !license.ApplicationLicenses.Exists(a => a.IsValid("Business.Fenrotor.SolmeTec.RiskMethods.Fraud.MachineMd5E", this.Request.Url.Host, this.Request.ServerVariables["APPL_PHYSICAL_PATH"], this.Request.GetUserHostAddress(), System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString()) && (string.IsNullOrEmpty(a.Edition) || a.Edition.ToLower() == "standard" || a.Edition.ToLower() == "enterprise" || a.Edition.ToLower() == "source")))
            {
                this.MessagePlaceHolder.Controls.Add(new Literal { Text = "<DIV class=\"dnnFormMessage dnnFormError\" style=\"width: 100%; display: inline-block;\">" + DotNetNuke.Services.Localization.Localization.GetString("LicenseErrorMessage", DotNetNuke.Services.Localization.Localization.GlobalResourceFile) + "</DIV>" });

                this.SaveLinkButton.Visible = false;
            }

            // Runs after the license check, so either rule alone hides the button, and nothing
            // here makes it visible again.
            if (!this.ModuleSecurity.CanEditControl)
                this.SaveLinkButton.Visible = false;
        }

        protected void SaveLinkButton_Click(object sender, EventArgs e)
        {
            if (this.Page.IsValid)
            {
                try
                {
                    var controller = new Fenrotor.Business.Fenrotor.SolmeTec.ConfigurationController();
                    // Reloads the existing record rather than building a new one, so fields that
                    // other controls edit keep their stored values; only MachineProvider and
                    // UpdateDate change.
                    var keys = controller.GetConfigurationByPortal(this.PortalId);
                    keys.UpdateDate = DateTime.UtcNow;
                    keys.MachineProvider = this.MachineProviderDropDownList.SelectedValue;
                    controller.Update(keys);

                    this.MessagePlaceHolder.Controls.Add(new Literal { Text = "<DIV style=\"width: 100%; display: inline-block;\">" + DotNetNuke.Services.Localization.Localization.GetString("SettingsSuccessMessage", DotNetNuke.Services.Localization.Localization.GlobalResourceFile) + "</DIV>" });
                }
                catch (Exception exc)
                {
                    // Failures go through DNN's module exception handling instead of escaping the
                    // handler, and no success message is added.
                    DotNetNuke.Services.Exceptions.Exceptions.ProcessModuleLoadException(exc.Message, this, exc);
                }
            }
        }

        protected void MachineProviderDropDownList_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(this.MachineProviderDropDownList.SelectedValue))
            {
                this.MachineProviderHyperLink.NavigateUrl = Fenrotor.Business.Fenrotor.SolmeTec.Global.RouteUrl(new NameValueCollection { { "Controlkey", "control\\fraud\\machine\\definition" }, { "MachineProvider", this.MachineProviderDropDownList.SelectedValue }, { "returnurl", this.Request.RawUrl } });
            }
            else
            {
                // Clears the target when the empty choice is picked, so the link stops pointing at
                // the previously chosen provider.
                this.MachineProviderHyperLink.NavigateUrl = null;
            }
        }
    }
}
