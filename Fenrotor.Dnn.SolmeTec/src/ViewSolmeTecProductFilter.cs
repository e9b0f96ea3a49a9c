namespace Fenrotor.Dnn.SolmeTec
{
  using System;
  using System.IO;
  using System.Web.UI.WebControls;

  using DotNetNuke.Entities.Modules.Actions;
  using DotNetNuke.Entities.Modules.Communications;

  /// <summary>
  /// The product filter module: loads the display template named in its module settings, as the
  /// other store views do, and passes messages between that template and the other modules of the
  /// page (the templates call RouteInterModuleCommunication and listen to OnRoutedModuleCommunication).
  /// </summary>
	public class ViewSolmeTecProductFilter : StorefrontPortalModuleBase, DotNetNuke.Entities.Modules.IActionable, IModuleCommunicator, IModuleListener
	{
    protected PlaceHolder DynamicControlPlaceHolder;

    public event ModuleCommunicationEventHandler ModuleCommunication;

    public event ModuleCommunicationEventHandler OnRoutedModuleCommunication;

		protected void Page_Init(object sender, EventArgs e)
		{
      string displayTemplate = string.Empty;

      try
			{
        displayTemplate = (string)this.Settings[Fenrotor.Business.Fenrotor.SolmeTec.Global.ModuleSettingKeys.ProductFilterDisplayTemplate];

        string localFilePath = this.ControlPath + "Portals/" + this.PortalId + "/Templates/Storefront/ProductFilterDisplay/" + displayTemplate + ".ascx";

        if (!File.Exists(MapPath(localFilePath)))
        {
          localFilePath = this.ControlPath + "Templates/Storefront/ProductFilterDisplay/" + displayTemplate + ".ascx";
        }

				this.DynamicControlPlaceHolder.Controls.Add(LoadControl(localFilePath));
			}
			catch (Exception ex)
			{
        DotNetNuke.Services.Exceptions.Exceptions.ProcessModuleLoadException("There was a problem loading the display template '" + displayTemplate + "'. Please verify the template exists and has no errors. Exception: " + ex.Message, this, ex);
			}
		}

    /// <summary>
    /// Sends a message of the template to the listening modules of the page.
    /// </summary>
    public void RouteInterModuleCommunication(object sender, ModuleCommunicationEventArgs e)
    {
      if (this.ModuleCommunication != null)
        this.ModuleCommunication(sender, e);
    }

    /// <summary>
    /// Hands a message of another module on to the template.
    /// </summary>
    public void OnModuleCommunication(object s, ModuleCommunicationEventArgs e)
    {
      if (this.OnRoutedModuleCommunication != null)
        this.OnRoutedModuleCommunication(s, e);
    }

    public ModuleActionCollection ModuleActions
    {
      get { return new ModuleActionCollection(); }
    }
	}
}
