/*
 * Lets an editor set the ManageRegisterDisplay template kept in the portal configuration, save it,
 * and preview it. On the first load, Page_Load fills the list from the template folder and selects
 * the stored template. The save handler reloads the record, stores the selected item's text with a
 * UTC update date, and updates it. The preview button redirects to a display route for the
 * selected template. The lookup and the save both use item text, so that text is the value kept in
 * the record.
 */
using System;
using System.Collections.Specialized;
using System.Web.UI.WebControls;

namespace Fenrotor.Dnn.SolmeTec
{
    public partial class ManageRegisterConfigurationControl : StorefrontPortalModuleBase
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // Install AJAX support.
            if (DotNetNuke.Framework.AJAX.IsInstalled())
                DotNetNuke.Framework.AJAX.RegisterScriptManager();

            if (!IsPostBack)
            {
                var keys = new Fenrotor.Business.Fenrotor.SolmeTec.ConfigurationController().GetConfigurationByPortal(this.PortalId);

                // List all installed templates. Display the template for the current entry as selected. If the template of the current entry was not found, leave the first or no templates selected.
                this.ManageRegisterDisplayTemplateDropDownListControl.Populate(Fenrotor.Business.Fenrotor.SolmeTec.Global.GetTemplatesFolderPath() + "/ManageRegisterDisplay/", false, true, true);
                // Leaves the selection Populate made when the stored template name is not among
                // the listed items.
                if (this.ManageRegisterDisplayTemplateDropDownListControl.Items.FindByText(keys.ManageRegisterDisplayTemplate) != null)
                    this.ManageRegisterDisplayTemplateDropDownListControl.SelectedValue = this.ManageRegisterDisplayTemplateDropDownListControl.Items.FindByText(keys.ManageRegisterDisplayTemplate).Value;
            }
        }

        protected void Page_PreRender(object sender, EventArgs e)
        {
            // Users who cannot edit this control get no save button.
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
                    // Reloading keeps every other field of the stored record; only
                    // ManageRegisterDisplayTemplate and UpdateDate are changed.
                    var keys = controller.GetConfigurationByPortal(this.PortalId);
                    keys.UpdateDate = DateTime.UtcNow;
                    // Stores the item text, which Page_Load later matches by text.
                    keys.ManageRegisterDisplayTemplate = this.ManageRegisterDisplayTemplateDropDownListControl.SelectedItem.Text;
                    controller.Update(keys);

                    this.MessagePlaceHolder.Controls.Add(new Literal { Text = "<DIV style=\"width: 100%; display: inline-block;\">" + DotNetNuke.Services.Localization.Localization.GetString("SettingsSuccessMessage", DotNetNuke.Services.Localization.Localization.GlobalResourceFile) + "</DIV>" });
                }
                catch (Exception exc)
                {
                    // Errors are routed to DNN's module exception handling and no success message
                    // is shown.
                    DotNetNuke.Services.Exceptions.Exceptions.ProcessModuleLoadException(exc.Message, this, exc);
                }
            }
        }

        protected void ManageRegisterDisplayTemplateLinkButton_Click(object sender, EventArgs e)
        {
            // Without a selected template there is nothing to display, so the click is ignored.
            if (this.ManageRegisterDisplayTemplateDropDownListControl.SelectedItem != null)
            {
                // Display the current template on the new page.
                string nextUrl = Fenrotor.Business.Fenrotor.SolmeTec.Global.RouteUrl(new NameValueCollection { { "controlkey", "manage\\register\\display" }, { "display", "../../DesktopModules/SolmeTec.Dnn/Templates/ManageRegisterDisplay/" }, { "templatepath", this.ManageRegisterDisplayTemplateDropDownListControl.SelectedItem.Text }, { "returnurl", this.Request.RawUrl } });
                // With false as the second argument, the rest of the request still runs after the
                // redirect is issued; returnurl brings the user back here.
                this.Response.Redirect(nextUrl, false);
            }
        }
    }
}
