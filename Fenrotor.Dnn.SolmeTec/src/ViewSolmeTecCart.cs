/*
 * Loads the cart display template named in the module configuration into a placeholder during page
 * initialization. It prefers a copy under the portal's own folder over the shared one. Any failure
 * goes to the DotNetNuke module load exception handler instead of breaking the page.
 */
namespace Fenrotor.Dnn.SolmeTec
{
  using System;
  using System.IO;
  using System.Web.UI.WebControls;

  using DotNetNuke.Entities.Modules.Actions;
  using DotNetNuke.Entities.Portals;
  using DotNetNuke.Services.Localization;

	public class ViewSolmeTecCart : StorefrontPortalModuleBase, DotNetNuke.Entities.Modules.IActionable
	{
    protected PlaceHolder DynamicControlPlaceHolder;

		protected void Page_Init(object sender, EventArgs e)
		{
      string displayTemplate = string.Empty;

      try
			{
        displayTemplate = Configuration.CartDisplayTemplate;

        // With PortalId 3 and template Basic, this is ControlPath plus
        // Portals/3/Templates/Storefront/CartDisplay/Basic.ascx.
        string localFilePath = this.ControlPath + "Portals/" + this.PortalId + "/Templates/Storefront/CartDisplay/" + displayTemplate + ".ascx";

        if (!File.Exists(MapPath(localFilePath)))
        {
          localFilePath = this.ControlPath + "Templates/Storefront/CartDisplay/" + displayTemplate + ".ascx";
        }

        this.DynamicControlPlaceHolder.Controls.Add(LoadControl(localFilePath));
			}
			catch (Exception ex)
			{
        DotNetNuke.Services.Exceptions.Exceptions.ProcessModuleLoadException("There was a problem loading the display template '" + displayTemplate + "'. Please verify the template exists and has no errors. Exception: " + ex.Message, this, ex);
			}
		}

    /// <summary>
    /// A new empty collection is built on every read, so the module adds no menu actions.
    /// </summary>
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
