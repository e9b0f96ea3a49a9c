/*
 * Checks the product license before loading the configured checkout template into a placeholder,
 * resolving the template portal-first like the other storefront views. With no application
 * licenses, an evaluation notice is shown, and once the trial age or order limit is exceeded, a
 * script hides order submission and no template loads. When licenses exist but none is valid, a
 * test-mode warning is shown and no template loads.
 */
namespace Fenrotor.Dnn.SolmeTec
{
  using System;
  using System.ComponentModel;
  using System.IO;
  using System.Reflection;
  using System.Web.UI.WebControls;

  using DotNetNuke.Entities.Modules.Actions;
  using DotNetNuke.Entities.Portals;
  using DotNetNuke.Services.Localization;
  using DotNetNuke.UI.Skins;
  using DotNetNuke.UI.Skins.Controls;

	public class ViewSolmeTecCheckout: StorefrontPortalModuleBase, DotNetNuke.Entities.Modules.IActionable
	{
    protected PlaceHolder DynamicControlPlaceHolder;

		protected void Page_Init(object sender, EventArgs e)
		{
      string displayTemplate = string.Empty;

      try
			{
        // The provider receives the public key token and this control; the result is cast to
        // LicenseSet, and any exception from the lookup or the cast is handled by the catch below.
        Fenrotor.ComponentModel.LicenseSet license = (Fenrotor.ComponentModel.LicenseSet)new Fenrotor.ComponentModel.Dnn.DnnLicenseProvider().GetLicense(LicenseManager.CurrentContext, this.GetType(), new Fenrotor.ComponentModel.LicenseControl(Fenrotor.Business.Fenrotor.SolmeTec.Global.Tokens.PublicKey, this), true);

        if (license.ApplicationLicenses.Count == 0)
        {
          Skin.AddModuleMessage(this, "NOTE: This base version of SolmeTec can only process 50 orders during its evaluation period. These transacations are not charged when using in test mode and will reset after installing an activation key.", ModuleMessage.ModuleMessageType.BlueInfo);

          DateTime createDate = this.Configuration.CreateDate;

          // A configuration created 31 days ago, or a portal with 50 sales orders, takes this
          // branch; because of the short-circuit ||, the order count query runs only while the
          // 30-day window is still open.
          if (createDate.AddDays(30) < DateTime.UtcNow || new Fenrotor.Business.Fenrotor.SolmeTec.SalesOrderController().GetSalesOrderCount(this.PortalId) >= 50)
          {
            // On document ready, the script hides the order submission link inside the checkout
            // container and inserts an upgrade notice after it.
            this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "DisableSubmitWhenTestMode", "<script>$(function (){$('#fenrotor-solmetec-checkout A.OrderSubmissionLink').attr('style', 'visibility:hidden').after($('<div><strong>This module version has been disabled because the evaluation period has expired or the sales order limit has been reached. If you are ready to process orders then <a class=\"OrderSubmissionLink\" href=\"http://www.shop-vendor.example/Product/Download.Aspx\">upgrade to the premier version</a>.</div>'));});</script>", true);

            return;
          }
        }
        else if (!license.ApplicationLicenses.Exists(c => c.IsValid("Pro", this.Request.Url.Host, this.Request.ServerVariables["SERVER_NAME"], this.Request.UserHostAddress, Assembly.GetExecutingAssembly().GetName().Version.ToString())))
        {
          // This branch is reached when licenses exist but none is valid for Pro with this
          // request's host, server name, client address and the executing assembly version.
          Skin.AddModuleMessage(this, "NOTE: This premier version of SolmeTec is currently in test mode. Please remember to upgrade to production in the Administration > Storefront Module > Configuration > License section.", ModuleMessage.ModuleMessageType.YellowWarning);

          return;
        }

        displayTemplate = Configuration.CheckoutDisplayTemplate;

        string localFilePath = this.ControlPath + "Portals/" + this.PortalId + "/Templates/Storefront/CheckoutDisplay/" + displayTemplate + ".ascx";

        if (!File.Exists(MapPath(localFilePath)))
        {
          localFilePath = this.ControlPath + "Templates/Storefront/CheckoutDisplay/" + displayTemplate + ".ascx";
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
