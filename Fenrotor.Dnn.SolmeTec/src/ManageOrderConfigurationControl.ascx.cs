/*
 * Lets an editor pick the ManageOrderDisplay template recorded in the portal configuration, save
 * it, and open a preview of it. On the first request, Page_Load lists the installed templates and
 * selects the stored one. Saving reloads the record, sets the chosen item's text and a UTC update
 * date, and persists it. The link button sends the browser to a display page for the chosen
 * template. The stored value is the item text, and Page_Load matches it with FindByText.
 */
using System;
using System.Collections.Specialized;
using System.Web.UI.WebControls;

namespace Fenrotor.Dnn.SolmeTec
{
    public partial class ManageOrderConfigurationControl : StorefrontPortalModuleBase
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
                this.ManageOrderDisplayTemplateDropDownListControl.Populate(Fenrotor.Business.Fenrotor.SolmeTec.Global.GetTemplatesFolderPath() + "/ManageOrderDisplay/", false, true, true);
                // A stored name with no matching item, such as a removed template, yields null
                // here and leaves the default selection.
                if (this.ManageOrderDisplayTemplateDropDownListControl.Items.FindByText(keys.ManageOrderDisplayTemplate) != null)
                    this.ManageOrderDisplayTemplateDropDownListControl.SelectedValue = this.ManageOrderDisplayTemplateDropDownListControl.Items.FindByText(keys.ManageOrderDisplayTemplate).Value;
            }
        }

        protected void Page_PreRender(object sender, EventArgs e)
        {
            // Without edit rights the save button is hidden.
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
                    // Works on the freshly loaded record, so fields set by other configuration
                    // controls are kept; only ManageOrderDisplayTemplate and UpdateDate change.
                    var keys = controller.GetConfigurationByPortal(this.PortalId);
                    keys.UpdateDate = DateTime.UtcNow;
                    // Item text is stored, not the value, to match the text lookup used when the
                    // page first loads.
                    keys.ManageOrderDisplayTemplate = this.ManageOrderDisplayTemplateDropDownListControl.SelectedItem.Text;
                    controller.Update(keys);

                    this.MessagePlaceHolder.Controls.Add(new Literal { Text = "<DIV style=\"width: 100%; display: inline-block;\">" + DotNetNuke.Services.Localization.Localization.GetString("SettingsSuccessMessage", DotNetNuke.Services.Localization.Localization.GlobalResourceFile) + "</DIV>" });
                }
                catch (Exception exc)
                {
                    // The exception is handed to DNN's module error handling, and the success
                    // message is skipped.
                    DotNetNuke.Services.Exceptions.Exceptions.ProcessModuleLoadException(exc.Message, this, exc);
                }
            }
        }

        protected void ManageOrderDisplayTemplateLinkButton_Click(object sender, EventArgs e)
        {
            // Does nothing when no template is selected, for example when the folder is empty.
            if (this.ManageOrderDisplayTemplateDropDownListControl.SelectedItem != null)
            {
                // Display the current template on the new page.
                string nextUrl = Fenrotor.Business.Fenrotor.SolmeTec.Global.RouteUrl(new NameValueCollection { { "controlkey", "manage\\order\\display" }, { "display", "../../DesktopModules/SolmeTec.Dnn/Templates/ManageOrderDisplay/" }, { "templatepath", this.ManageOrderDisplayTemplateDropDownListControl.SelectedItem.Text }, { "returnurl", this.Request.RawUrl } });
                // The false argument lets the request finish normally instead of stopping it at
                // once; returnurl carries the current address for the way back.
                this.Response.Redirect(nextUrl, false);
            }
        }
    }
}
