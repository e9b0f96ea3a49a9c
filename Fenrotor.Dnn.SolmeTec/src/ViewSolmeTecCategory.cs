/*
 * Loads the category display template set in the module configuration into a placeholder when the
 * page initializes. It tries the portal-specific folder first and the shared template folder
 * second. Errors go to the module load exception handler together with the template name.
 */
namespace Fenrotor.Dnn.SolmeTec
{
  using System;
  using System.IO;
  using System.Web.UI.WebControls;

  using DotNetNuke.Entities.Modules.Actions;
  using DotNetNuke.Entities.Portals;
  using DotNetNuke.Services.Localization;

	public class ViewSolmeTecCategory : StorefrontPortalModuleBase, DotNetNuke.Entities.Modules.IActionable
	{
    protected PlaceHolder DynamicControlPlaceHolder;

		protected void Page_Init(object sender, EventArgs e)
		{
      string displayTemplate = string.Empty;

      try
			{
        displayTemplate = Configuration.CategoryDisplayTemplate;

        string localFilePath = this.ControlPath + "Portals/" + this.PortalId + "/Templates/Storefront/CategoryDisplay/" + displayTemplate + ".ascx";

        // MapPath turns the virtual path into a physical one for File.Exists; the shared fallback
        // path is not checked, so a missing file there fails in LoadControl and ends up in the
        // catch block.
        if (!File.Exists(MapPath(localFilePath)))
        {
          localFilePath = this.ControlPath + "Templates/Storefront/CategoryDisplay/" + displayTemplate + ".ascx";
        }

				this.DynamicControlPlaceHolder.Controls.Add(LoadControl(localFilePath));
			}
			catch (Exception ex)
			{
        DotNetNuke.Services.Exceptions.Exceptions.ProcessModuleLoadException("There was a problem loading the display template '" + displayTemplate + "'. Please verify the template exists and has no errors. Exception: " + ex.Message, this, ex);
			}
		}

    public ModuleActionCollection ModuleActions
    {
      get
      {
        ModuleActionCollection actions = new ModuleActionCollection();
        
        return actions;
      }
    }
	}
}
