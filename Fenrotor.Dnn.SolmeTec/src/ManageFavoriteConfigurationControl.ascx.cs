using System;
using System.Collections.Specialized;
using System.Web.UI;
using System.Web.UI.WebControls;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Framework;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.UserControls;
using Fenrotor.Business.Fenrotor.SolmeTec;

namespace Fenrotor.Dnn.SolmeTec
{
  /// <summary>
  ///  The ManageFavoriteConfigurationControl PortalModuleBase is used by administrators to manage the configuration used in 
  ///  ManageFavoriteView PortalModuleBase.
  /// </summary>
  public class ManageFavoriteConfigurationControl : StorefrontPortalModuleBase
  {
    /// <summary>
    /// Administrator page that stores the favourites display template for the whole portal and can
    /// hand off to the template editor for the chosen one.
    /// </summary>
    protected PlaceHolder MessagePlaceHolder;
    protected LabelControl ManageFavoriteDisplayTemplateLabelControl;
    protected DisplayTemplateDropDownListControl ManageFavoriteDisplayTemplateDropDownListControl;
    protected LinkButton ManageFavoriteDisplayTemplateLinkButton;
    protected LinkButton SaveLinkButton;

    /// <summary>Event handler on page load action</summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
    protected void Page_Load(object sender, EventArgs e)
    {
      if (AJAX.IsInstalled())
      {
        AJAX.RegisterScriptManager();
      }

      if (!IsPostBack)
      {
        var storefrontConfigurationController = new ConfigurationController();
        var storefrontConfiguration = storefrontConfigurationController.GetConfigurationByPortal(this.PortalId);
        // Runs only on first load, so a postback keeps the administrator's unsaved choice instead
        // of resetting it to the stored one.
        ManageFavoriteDisplayTemplateDropDownListControl.Populate(Global.GetTemplatesFolderPath() + "/ManageFavoriteDisplay/", false, true, true);
        // Select current display template on dropsown list
        if (ManageFavoriteDisplayTemplateDropDownListControl.Items.FindByText(storefrontConfiguration.ManageFavoriteDisplayTemplate) != null)
        {
          // The setting holds the template's display text, not the item value, so the match is
          // made on text and then mapped to the value; an unknown or empty stored name leaves the
          // default selection.
          ManageFavoriteDisplayTemplateDropDownListControl.SelectedValue = ManageFavoriteDisplayTemplateDropDownListControl.Items.FindByText(storefrontConfiguration.ManageFavoriteDisplayTemplate).Value;
        }
      }
    }

    /// <summary>Page on pre render</summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
    protected void Page_PreRender(object sender, EventArgs e)
    {
      if (!(this.ModuleSecurity.CanEditControl))
      {
        // Users without edit rights still see the current setting but cannot save it.
        SaveLinkButton.Visible = false;
      }
    }

    /// <summary>Event handler on save link button action</summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
    protected void SaveLinkButton_Click(object sender, EventArgs e)
    {
      if (Page.IsValid)
      {
        try
        {
          ConfigurationController storefrontConfigurationController = new ConfigurationController();
          // The configuration is read fresh before the change so only the template and update time
          // are altered on the record that is written back.
          var storefrontConfiguration = storefrontConfigurationController.GetConfigurationByPortal(this.PortalId);

          storefrontConfiguration.UpdateDate = DateTime.UtcNow;
          // The item text is stored, matching how the page load looks it up; storing the value
          // would break that lookup.
          storefrontConfiguration.ManageFavoriteDisplayTemplate = ManageFavoriteDisplayTemplateDropDownListControl.SelectedItem.Text;
    
          storefrontConfigurationController.Update(storefrontConfiguration);

          MessagePlaceHolder.Controls.Add(new Literal { Text = "<br><div class=\"dnnFormMessage dnnFormSuccess\">" + Localization.GetString("RecordsSaved", Localization.SharedResourceFile) + "</div>" });
        }
        catch (Exception ex)
        {
          // Any failure is reported through the module error display instead of the success
          // message.
          Exceptions.ProcessModuleLoadException(ex.Message, this, ex);
        }
      }
    }

    /// <summary>
    /// Event handler on save and manage display template link button action
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">
    /// The <see cref="System.EventArgs"/> instance containing the event data.
    /// </param>
    protected void ManageFavoriteDisplayTemplateLinkButton_Click(Object sender, EventArgs e)
    {

      // Without a selected item there is nothing to edit, so the click does nothing.
      if (ManageFavoriteDisplayTemplateDropDownListControl.SelectedItem != null)
      {
        var nameValueCollection = new NameValueCollection
        {
            {"Controller", "Display.Editor"},
            {"Action", "index"},
            {"displayTemplate", ManageFavoriteDisplayTemplateDropDownListControl.SelectedItem.Text},
            {"returnUrl", Request.RawUrl}
        };

        // The current raw URL goes in returnUrl so the editor can come back to this page.
        var url = Fenrotor.Business.Fenrotor.SolmeTec.Global.RouteUrl(nameValueCollection);

        // Passing false skips ending the response, so no ThreadAbortException is raised from the
        // redirect.
        Response.Redirect(url, false);
      }
    }
  }
}
