/*
 * Each concrete module passes a family name and a setting key to the base constructor. At page
 * init the base reads the template name from the module settings under that key and builds a
 * portal-specific path. It falls back to the shared path when no file exists there, then loads the
 * user control into a placeholder. Any failure while building the path or loading the control goes
 * to DNN's module-load exception handling. The module offers no menu actions.
 */
namespace Fenrotor.Dnn.SolmeTec
{
  using System;
  using System.IO;
  using System.Web.UI.WebControls;

  using DotNetNuke.Entities.Modules.Actions;

  using Global = Fenrotor.Business.Fenrotor.SolmeTec.Global;

  /// <summary>
  /// A store module whose display template is a module setting (chosen on its Set*.ascx settings
  /// screen): it loads that template from Templates/Storefront/{Family}Display/, the portal's copy
  /// first, as ViewSolmeTecProductList does.
  /// </summary>
  public abstract class ViewSolmeTecDisplayTemplateModule : StorefrontPortalModuleBase, DotNetNuke.Entities.Modules.IActionable
  {
    /// <summary>
    /// Target for the loaded template; it must be set before Page_Init runs, otherwise the Add call
    /// throws inside the try and is reported as a load failure.
    /// </summary>
    protected PlaceHolder DynamicControlPlaceHolder;

    /// <summary>
    /// Folder prefix: with family "WishList" the templates are looked up under "WishListDisplay/"
    /// in both roots.
    /// </summary>
    private readonly string family;
    private readonly string settingKey;

    protected ViewSolmeTecDisplayTemplateModule(string family, string settingKey)
    {
      this.family = family;
      this.settingKey = settingKey;
    }

    protected void Page_Init(object sender, EventArgs e)
    {
      // A missing setting yields null, which concatenates as an empty name, so the path ends in
      // "Display/.ascx" and the load fails into the catch below.
      string displayTemplate = (string)this.Settings[this.settingKey];
      try
      {
        // With PortalId 3, family "ProductDetail" and template "Grid", this is ControlPath +
        // "Portals/3/Templates/Storefront/ProductDetailDisplay/Grid.ascx"; MapPath turns it into a
        // disk path for File.Exists.
        string localFilePath = this.ControlPath + "Portals/" + this.PortalId + "/Templates/Storefront/" + this.family + "Display/" + displayTemplate + ".ascx";
        if (!File.Exists(MapPath(localFilePath)))
        {
          // If the shared copy is also absent, LoadControl throws and the catch reports it.
          localFilePath = this.ControlPath + "Templates/Storefront/" + this.family + "Display/" + displayTemplate + ".ascx";
        }
        this.DynamicControlPlaceHolder.Controls.Add(LoadControl(localFilePath));
      }
      catch (Exception ex)
      {
        // Reported through DNN instead of rethrown, so the exception does not leave Page_Init.
        DotNetNuke.Services.Exceptions.Exceptions.ProcessModuleLoadException("There was a problem loading the display template '" + displayTemplate + "'. Please verify the template exists and has no errors. Exception: " + ex.Message, this, ex);
      }
    }

    public ModuleActionCollection ModuleActions
    {
      // A new empty collection on every read, so the module adds nothing to its action menu.
      get { return new ModuleActionCollection(); }
    }
  }

  public class ViewSolmeTecProductDetail : ViewSolmeTecDisplayTemplateModule
  {
    public ViewSolmeTecProductDetail() : base("ProductDetail", Global.ModuleSettingKeys.ProductDetailDisplayTemplate) { }
  }

  public class ViewSolmeTecCartSummary : ViewSolmeTecDisplayTemplateModule
  {
    public ViewSolmeTecCartSummary() : base("CartSummary", Global.ModuleSettingKeys.CartSummaryDisplayTemplate) { }
  }

  public class ViewSolmeTecProductComparison : ViewSolmeTecDisplayTemplateModule
  {
    public ViewSolmeTecProductComparison() : base("ProductComparison", Global.ModuleSettingKeys.ProductComparisonDisplayTemplate) { }
  }

  public class ViewSolmeTecProductSearch : ViewSolmeTecDisplayTemplateModule
  {
    public ViewSolmeTecProductSearch() : base("ProductSearch", Global.ModuleSettingKeys.ProductSearchDisplayTemplate) { }
  }

  public class ViewSolmeTecProductShowcase : ViewSolmeTecDisplayTemplateModule
  {
    public ViewSolmeTecProductShowcase() : base("ProductShowcase", Global.ModuleSettingKeys.ProductShowcaseDisplayTemplate) { }
  }

  public class ViewSolmeTecWishList : ViewSolmeTecDisplayTemplateModule
  {
    public ViewSolmeTecWishList() : base("WishList", Global.ModuleSettingKeys.WishListDisplayTemplate) { }
  }

  public class ViewSolmeTecQuickOrder : ViewSolmeTecDisplayTemplateModule
  {
    public ViewSolmeTecQuickOrder() : base("QuickOrder", Global.ModuleSettingKeys.QuickOrderDisplayTemplate) { }
  }

  public class ViewSolmeTecManufacturer : ViewSolmeTecDisplayTemplateModule
  {
    public ViewSolmeTecManufacturer() : base("Manufacturer", Global.ModuleSettingKeys.ManufacturerDisplayTemplate) { }
  }

  public class ViewSolmeTecDistributor : ViewSolmeTecDisplayTemplateModule
  {
    public ViewSolmeTecDistributor() : base("Distributor", Global.ModuleSettingKeys.DistributorDisplayTemplate) { }
  }
}
