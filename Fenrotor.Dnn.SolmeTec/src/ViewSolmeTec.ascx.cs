/*
 * Builds the module's view page: a license notice, a role- and feature-filtered navigation menu,
 * and one dynamically loaded content control picked from the page-target query value. Page_Init
 * adds license messages, reads the operation mode and stops early when dynamic mode has no seller.
 * Otherwise it builds each section's menu in turn and loads the matching .ascx into
 * ContentPlaceHolder. At the end it shows either the menu or, on phones, a panel-bar copy of it
 * made by CopyPanelBarItems. Page_Load registers scripts and fills the first-run welcome links,
 * and DoneWelcomeLinkButton_Click turns the welcome off in the portal configuration.
 */
namespace Fenrotor.Dnn.SolmeTec
{
  using System;
  using System.Collections.Generic;
  using System.Collections.Specialized;
  using System.Linq;
  using System.Reflection;
  using System.Web.UI;
  using Fenrotor.Business.Fenrotor.SolmeTec;
  using Fenrotor.ComponentModel;
  using DotNetNuke.ComponentModel;
  using DotNetNuke.Entities.Modules;
  using DotNetNuke.Entities.Modules.Actions;
  using DotNetNuke.Services.ClientCapability;
  using DotNetNuke.Services.Localization;
  using DotNetNuke.UI.Skins;
  using DotNetNuke.UI.Skins.Controls;
  using DotNetNuke.Web.UI.WebControls;
  using Fenrotor.Web.UI.WebUserControls.Dnn;
  using Telerik.Web.UI;
  
  public partial class ViewSolmeTec : StorefrontPortalModuleBase, IActionable
  {
    /// <summary>
    /// Builds a module route URL from a one-entry collection that maps the page-target query key to
    /// the given .ascx path, so following the link makes Page_Init load that control.
    /// </summary>
    private string AddMenuRouteUrl(string pageTarget)
    {
      return Business.Fenrotor.SolmeTec.Global.RouteUrl(new NameValueCollection() { { Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageTarget, pageTarget } });
    }
    
    /// <summary>
    /// Runs on every request, postbacks included, because ASP.NET needs dynamically loaded controls
    /// re-added before view state and postback events are processed. License problems only add
    /// messages and never stop rendering. A missing seller in dynamic mode is the one early return.
    /// </summary>
    protected void Page_Init(object sender, EventArgs e)
    {
      // The final true asks the provider to validate. The result is cast to LicenseSet, and the
      // checks below rely on its ApplicationLicenses list.
      LicenseSet licenseSet = (LicenseSet)((System.ComponentModel.LicenseProvider)new Fenrotor.ComponentModel.Dnn.DnnLicenseProvider()).GetLicense(System.ComponentModel.LicenseManager.CurrentContext, this.GetType(), new LicenseControl(Business.Fenrotor.SolmeTec.Global.Tokens.PublicKey, this), true);
      
      // No licenses at all gives an info message. Otherwise a warning is shown only if no license
      // passes IsValid for this request's fixed identifier string, host name, local server
      // address, client address and running assembly version.
      if (licenseSet.ApplicationLicenses.Count == 0)
      {
        Skin.AddModuleMessage(this, "Module concept: Invalid license.", ModuleMessage.ModuleMessageType.BlueInfo);
      }
      else if (!licenseSet.ApplicationLicenses.Exists(i => i.IsValid("7B70189D-70B6-4cd7-ADDB-9D2BC7B4E913", Request.Url.Host, Request.ServerVariables["LOCAL_ADDR"], Request.UserHostAddress, Assembly.GetExecutingAssembly().GetName().Version.ToString())))
      {
        Skin.AddModuleMessage(this, "Module concept: Expired trial license.", ModuleMessage.ModuleMessageType.YellowWarning);
      }
      
      // The edition is lower-cased first, so "Test" and "TEST" also show the test-mode notice.
      // This check runs even when earlier messages were added.
      if (licenseSet.ApplicationLicenses.Exists(i => i.Edition.ToLower() == "test"))
      {
        Skin.AddModuleMessage(this, "Module concept: The library is running in test mode. Redistribute in application code in strictly prohibited.", ModuleMessage.ModuleMessageType.BlueInfo);
      }
      
      // Online is the default when the setting is absent.
      OperationMode operationMode = OperationMode.Online;
      if (this.Settings[Global.ModuleSettingKeys.OperationMode] != null)
      {
        // The setting holds the enum's integer as a string. A non-numeric value makes int.Parse
        // throw. Enum.ToObject accepts any integer, including one with no named member, which then
        // matches neither Online nor Dynamic below.
        operationMode = (OperationMode)Enum.ToObject(typeof(OperationMode), int.Parse((string)this.Settings[Global.ModuleSettingKeys.OperationMode]));
      }
      
      // Dynamic mode without a seller returns before any menu is built or content loaded, so the
      // user sees only the messages.
      if (operationMode == OperationMode.Dynamic && this.Seller == null)
      {
        Skin.AddModuleMessage(this, "Select \"Seller Module\" for seller commands to affect linked accounts (Edit module settings).", ModuleMessage.ModuleMessageType.BlueInfo);
        return;
      }
      
      // With no PageTarget the default "MainView.ascx" is not a value in any menu or extra list
      // built below, so no content control is loaded for it.
      string target = string.IsNullOrEmpty(Request.QueryString[Global.QueryStringKeys.PageTarget]) ? "MainView.ascx" : Request.QueryString[Global.QueryStringKeys.PageTarget];
      // Clearing first means the placeholder holds only what this pass loads.
      ContentPlaceHolder.Controls.Clear();
      
      // Every section follows the same pattern. If the user may view the section's key control,
      // build its menu, add it to MainDnnMenu, and load the target if it matches an item value or
      // the section's extra list.
      if (ModuleSecurity.IsControlViewable("Store/Home.ascx"))
      {
        MainDnnMenu.Items.Add(new DnnMenuItem("Store")
        {
          Value = "Store/Home.ascx",
          NavigateUrl = this.AddMenuRouteUrl("Store/Home.ascx"),
          ImageUrl = "~/DesktopModules/SolmeTec/App_Themes/SolmeTec/Images/Menu/Storefront.jpg"
        });
        // Only the Store item exists at this point, so this matches just "Store/Home.ascx". By the
        // path rule below, that loads ControlPath + "Home.ascx".
        if (MainDnnMenu.Items.FindItemByValue(target, true) != null)
        {
          // The path drops everything up to and including the first "/", then ensures a single
          // ".ascx" suffix. For example, "Store/Home.ascx" becomes "Home.ascx". A target with no
          // "/" gives IndexOf -1 and Substring(0), so the whole string is kept.
          ContentPlaceHolder.Controls.Add(LoadControl(ControlPath + target.Substring(target.IndexOf("/") + 1).Replace(".ascx", string.Empty) + ".ascx"));
        }
      }
      
      if (ModuleSecurity.IsControlViewable("Administration/Left/System/Index.ascx"))
      {
        // Targets in this section that may load without a menu item of their own. They are matched
        // case-insensitively at the end of the block.
        List<string> controls = new List<string>();
        
        // Submenu items are appended in code order, so feature flags decide both which entries
        // appear and where they sit.
        var systemMenu = new DnnMenuItem("System")
        { ImageUrl = "~/DesktopModules/SolmeTec/App_Themes/SolmeTec/Images/Menu/Administration.jpg" };

        if (Configuration.ProductAttributeActive)
        {
          systemMenu.Items.Add(new DnnMenuItem("Product Attributes") { Value = "Administration/Left/ProductAttribute/Index.ascx", NavigateUrl = this.AddMenuRouteUrl("Administration/Left/ProductAttribute/Index.ascx") });
          systemMenu.Items.Add(new DnnMenuItem("Product Classes") { Value = "Administration/Left/ProductClass/Index.ascx", NavigateUrl = this.AddMenuRouteUrl("Administration/Left/ProductClass/Index.ascx") });
        }

        systemMenu.Items.Add(new DnnMenuItem("Products") { Value = "Administration/Left/Product/Index.ascx", NavigateUrl = this.AddMenuRouteUrl("Administration/Left/Product/Index.ascx") });

        if (Configuration.DistributorActive)
        {
          systemMenu.Items.Add(new DnnMenuItem("Distributors") { Value = "Administration/Left/Distributor/Index.ascx", NavigateUrl = this.AddMenuRouteUrl("Administration/Left/Distributor/Index.ascx") });
        }
        
        if (Configuration.ManufacturerActive)
        {
          systemMenu.Items.Add(new DnnMenuItem("Manufacturers") { Value = "Administration/Left/Manufacturer/Index.ascx", NavigateUrl = this.AddMenuRouteUrl("Administration/Left/Manufacturer/Index.ascx") });
        }

        if (Configuration.WarehouseActive)
        {
          systemMenu.Items.Add(new DnnMenuItem("Warehouses") { Value = "Administration/Left/Warehouse/Index.ascx", NavigateUrl = this.AddMenuRouteUrl("Administration/Left/Warehouse/Index.ascx") });
        }

        systemMenu.Items.Add(new DnnMenuItem("Users") { Value = "Administration/Left/User/Index.ascx", NavigateUrl = this.AddMenuRouteUrl("Administration/Left/User/Index.ascx") });
        // The user and product detail, add, edit and delete targets are listed here whatever flags
        // are set. The detail targets for the optional features are also listed even when that
        // feature's menu item is hidden.
        controls.Add("Administration/Left/User/Detail.ascx");
        controls.Add("Administration/Left/User/Add.ascx");
        controls.Add("Administration/Left/User/Edit.ascx");  
        controls.Add("Administration/Left/User/Delete.ascx");
        controls.Add("Administration/Left/Product/Detail.ascx");
        controls.Add("Administration/Left/Product/Add.ascx");
        controls.Add("Administration/Left/Product/Edit.ascx");
        controls.Add("Administration/Left/Product/Delete.ascx");
        controls.Add("Administration/Left/ProductAttribute/Detail.ascx");
        controls.Add("Administration/Left/ProductClass/Detail.ascx");
        controls.Add("Administration/Left/Distributor/Detail.ascx");
        controls.Add("Administration/Left/Manufacturer/Detail.ascx");
        controls.Add("Administration/Left/Warehouse/Detail.ascx");

        if (Configuration.RightActive)
        {
          systemMenu.Items.Add(new DnnMenuItem("Right") { Value = "Administration/Left/Right/Index.ascx", NavigateUrl = this.AddMenuRouteUrl("Administration/Left/Right/Index.ascx") });
        }

        // The Online-with-no-seller condition appears throughout the method. It gates entries that
        // dynamic mode or a seller context must not see, here Vouchers and Administrators.
        if (operationMode == OperationMode.Online && this.Seller == null)
        {
          if (Configuration.VoucherActive)
          {
            systemMenu.Items.Add(new DnnMenuItem("Vouchers") { Value = "Administration/Left/Voucher/Index.ascx", NavigateUrl = this.AddMenuRouteUrl("Administration/Left/Voucher/Index.ascx") });
          }
          
          systemMenu.Items.Add(new DnnMenuItem("Administrators") { Value = "Administration/Left/System/Index.ascx", NavigateUrl = this.AddMenuRouteUrl("Administration/Left/System/Index.ascx") });
        }
        
        this.MainDnnMenu.Items.Add(systemMenu);
        
        // If either a nested menu value or an extra-list entry equals the target, the control
        // loads. For example, "Administration/Left/User/Edit.ascx" has no menu item but is in the
        // list, so ControlPath + "Left/User/Edit.ascx" is loaded.
        if (systemMenu.Items.FindItemByValue(target, true) != null || controls.Contains(target, StringComparer.InvariantCultureIgnoreCase))
        {
          Control control = LoadControl(this.ControlPath + target.Substring(target.IndexOf("/") + 1).Replace(".ascx", string.Empty) + ".ascx");
          ContentPlaceHolder.Controls.Add(control);
        }
      }
      
      // The whole Catalog section is skipped in dynamic mode or when a seller is set, not just
      // some of its items.
      if (ModuleSecurity.IsControlViewable("Catalog/Left/Index.ascx") && operationMode == OperationMode.Online && this.Seller == null)
      {
        List<string> controls = new List<string>();
        
        var catalogMenu = new DnnMenuItem("Catalog") { ImageUrl = "~/DesktopModules/SolmeTec/App_Themes/SolmeTec/Images/Menu/Catalog.jpg" };
        catalogMenu.Items.Add(new DnnMenuItem("Categories") { Value = "Catalog/Left/Index.ascx", NavigateUrl = this.AddMenuRouteUrl("Catalog/Left/Index.ascx") });
        catalogMenu.Items.Add(new DnnMenuItem("Promotions") { Value = "Catalog/Left/Promotion/Index.ascx", NavigateUrl = this.AddMenuRouteUrl("Catalog/Left/Promotion/Index.ascx") });
        catalogMenu.Items.Add(new DnnMenuItem("Taxes") { Value = "Catalog/Left/Tax/Index.ascx", NavigateUrl = this.AddMenuRouteUrl("Catalog/Left/Tax/Index.ascx") });
        
        this.MainDnnMenu.Items.Add(catalogMenu);
        
        // Nothing is added to this block's extra list, so only the three menu values can load a
        // control here.
        if (catalogMenu.Items.FindItemByValue(target, true) != null || controls.Contains(target, StringComparer.InvariantCultureIgnoreCase))
        {
          Control control = LoadControl(this.ControlPath + target.Substring(target.IndexOf("/") + 1).Replace(".ascx", string.Empty) + ".ascx");
          ContentPlaceHolder.Controls.Add(control);
        }
      }
      
      // The Account section is built in any mode. Only Portals depends on Online mode with no
      // seller, and Seller on the marketplace flag.
      if (ModuleSecurity.IsControlViewable("Account/Left/Index.ascx"))
      {
        List<string> controls = new List<string>();
        
        var accountMenu = new DnnMenuItem("Account") { ImageUrl = "~/DesktopModules/SolmeTec/App_Themes/SolmeTec/Images/Menu/Account.jpg" };
        accountMenu.Items.Add(new DnnMenuItem("Profile") { Value = "Account/Left/Index.ascx", NavigateUrl = this.AddMenuRouteUrl("Account/Left/Index.ascx") });
        // The profile edit page has no menu entry but can still be loaded as a target.
        controls.Add("Account/Left/Edit.ascx");
        if (Configuration.SellerMarketplaceActive)
        {
          accountMenu.Items.Add(new DnnMenuItem("Seller"){ Value = "Account/Left/SellerAccount/Index.ascx", NavigateUrl = this.AddMenuRouteUrl("Account/Left/SellerAccount/Index.ascx") });
        }

        if (operationMode == OperationMode.Online && this.Seller == null)
        {
          accountMenu.Items.Add(new DnnMenuItem("Portals") { Value = "Account/Left/AccountPortal/Index.ascx", NavigateUrl = this.AddMenuRouteUrl("Account/Left/AccountPortal/Index.ascx") });
        }
        
        this.MainDnnMenu.Items.Add(accountMenu);
        
        if (accountMenu.Items.FindItemByValue(target, true) != null || controls.Contains(target, StringComparer.InvariantCultureIgnoreCase))
        {
          Control control = LoadControl(this.ControlPath + target.Substring(target.IndexOf("/") + 1).Replace(".ascx", string.Empty) + ".ascx");
          ContentPlaceHolder.Controls.Add(control);
        }
      }

      if (ModuleSecurity.IsControlViewable("Topic/Left/Index.ascx"))
      {
        List<string> controls = new List<string>();
        
        // The menu is labelled "Services" although its paths and permission key use "Topic".
        var topicMenu = new DnnMenuItem("Services") { ImageUrl = "~/DesktopModules/SolmeTec/App_Themes/SolmeTec/Images/Menu/Topic.jpg" };
        
        if (this.Configuration.ProductBookingActive)
        {
          topicMenu.Items.Add(new DnnMenuItem("Bookings") { Value = "Topic/Left/Booking/Index.ascx", NavigateUrl = this.AddMenuRouteUrl("Topic/Left/Booking/Index.ascx") });
        }

        topicMenu.Items.Add(new DnnMenuItem("Messages") { Value = "Topic/Left/Index.ascx", NavigateUrl = this.AddMenuRouteUrl("Topic/Left/Index.ascx") });
        // The message display, comment, reply and post pages, plus the nested reply display, load
        // from this section without menu entries.
        controls.Add("Topic/Left/Display.ascx");
        controls.Add("Topic/Left/Comment.ascx");
        controls.Add("Topic/Left/Reply.ascx");
        controls.Add("Topic/Left/Post.ascx");
        controls.Add("Topic/Left/Reply/Display.ascx");
        
        if (this.Configuration.RecurringSalesOrderActive)
        {
          topicMenu.Items.Add(new DnnMenuItem("Subscriptions") { Value = "Topic/Left/RecurringSalesOrder/Index.ascx", NavigateUrl = this.AddMenuRouteUrl("Topic/Left/RecurringSalesOrder/Index.ascx") });
        }
        
        if (operationMode == OperationMode.Online && this.Seller == null)
        {
          if (this.Configuration.RewardsPointActive)
          {
            topicMenu.Items.Add(new DnnMenuItem("Rewards Points") { Value = "Topic/Left/RewardsPoint/Index.ascx", NavigateUrl = this.AddMenuRouteUrl("Topic/Left/RewardsPoint/Index.ascx") });
          }
        }
        
        if (Configuration.RightActive)
        {
          topicMenu.Items.Add(new DnnMenuItem("Rights") { Value = "Topic/Left/Right/Index.ascx", NavigateUrl = this.AddMenuRouteUrl("Topic/Left/Right/Index.ascx") });
        }
        
        if (operationMode == OperationMode.Online && this.Seller == null)
        {
          if (Configuration.VoucherActive)
          {
            topicMenu.Items.Add(new DnnMenuItem("Vouchers") { Value = "Topic/Left/Voucher/Index.ascx", NavigateUrl = this.AddMenuRouteUrl("Topic/Left/Voucher/Index.ascx") });
          }
          
          topicMenu.Items.Add(new DnnMenuItem("Wish Lists") { Value = "Topic/Left/WishList/Index.ascx", NavigateUrl = this.AddMenuRouteUrl("Topic/Left/WishList/Index.ascx") });
        }
        
        this.MainDnnMenu.Items.Add(topicMenu);
        
        if (topicMenu.Items.FindItemByValue(target, true) != null || controls.Contains(target, StringComparer.InvariantCultureIgnoreCase))
        {
          Control control = LoadControl(this.ControlPath + target.Substring(target.IndexOf("/") + 1).Replace(".ascx", string.Empty) + ".ascx");
          ContentPlaceHolder.Controls.Add(control);
        }
      }
      
      // The Site section is the largest. Most entries need Online mode with no seller, but
      // fulfillment, handling, packing, shipping and statuses appear in any mode.
      if (ModuleSecurity.IsControlViewable("Site/Left/Index.ascx"))
      {
        List<string> controls = new List<string>();
        
        var siteMenu = new DnnMenuItem("Site") { ImageUrl = "~/DesktopModules/SolmeTec/App_Themes/SolmeTec/Images/Menu/Site.jpg" };

        if (operationMode == OperationMode.Online && this.Seller == null)
        {
          if (Configuration.AddressValidationActive)
          {
            siteMenu.Items.Add(new DnnMenuItem("Addresses") { Value = "Site/Left/AddressValidationHistoryEntry/Index.ascx", NavigateUrl = this.AddMenuRouteUrl("Site/Left/AddressValidationHistoryEntry/Index.ascx") });
            // Each feature's detail page is added to the extra list only under the same flag as
            // its index entry, so it can't load while the feature is off.
            controls.Add("Site/Left/AddressValidationHistoryEntry/Display.ascx");
          }
          
          if (Configuration.AnalyticsActive)
          {
            siteMenu.Items.Add(new DnnMenuItem("Analytics") { Value = "Site/Left/Analytics/Index.ascx", NavigateUrl = this.AddMenuRouteUrl("Site/Left/Analytics/Index.ascx") });
          }
          
          // API is further limited to superusers and members of the portal's administrator role.
          if (this.UserInfo.IsSuperUser || this.UserInfo.IsInRole(this.PortalSettings.AdministratorRoleName))
          {
            if (Configuration.ApiActive)
            {
              // The value keeps the "Integration/" prefix, but the path rule drops the first
              // segment, so it loads from ControlPath + "Left/Api/Index.ascx", beside the Site
              // controls.
              siteMenu.Items.Add(new DnnMenuItem("API") { Value = "Integration/Left/Api/Index.ascx", NavigateUrl = this.AddMenuRouteUrl("Integration/Left/Api/Index.ascx") });
            }
          }
          
          if (Configuration.CartActive)
          {
            siteMenu.Items.Add(new DnnMenuItem("Carts") { Value = "Site/Left/Cart/Index.ascx", NavigateUrl = this.AddMenuRouteUrl("Site/Left/Cart/Index.ascx") });
          }
          
          if (Configuration.CartSummaryActive)
          {
            siteMenu.Items.Add(new DnnMenuItem("Cart Summaries") { Value = "Site/Left/CartSummary/Index.ascx", NavigateUrl = this.AddMenuRouteUrl("Site/Left/CartSummary/Index.ascx") });
          }
          
          siteMenu.Items.Add(new DnnMenuItem("Countries") { Value = "Site/Left/Country/Index.ascx", NavigateUrl = this.AddMenuRouteUrl("Site/Left/Country/Index.ascx") });

          if (Configuration.ChannelActive)
          {
            siteMenu.Items.Add(new DnnMenuItem("Channels") { Value = "Site/Left/Channel/Index.ascx", NavigateUrl = this.AddMenuRouteUrl("Site/Left/Channel/Index.ascx") });
            controls.Add("Site/Left/Channel/Detail.ascx");
          }
          
          if (Configuration.CheckoutActive)
          {
            siteMenu.Items.Add(new DnnMenuItem("Checkouts") { Value = "Site/Left/Checkout/Index.ascx", NavigateUrl = this.AddMenuRouteUrl("Site/Left/Checkout/Index.ascx") });
          }

          siteMenu.Items.Add(new DnnMenuItem("Currencies") { Value = "Site/Left/Currency/Index.ascx", NavigateUrl = this.AddMenuRouteUrl("Site/Left/Currency/Index.ascx") });

          if (Configuration.ConfirmationActive)
          {
            siteMenu.Items.Add(new DnnMenuItem("Confirmations") { Value = "Site/Left/Confirmation/Index.ascx", NavigateUrl = this.AddMenuRouteUrl("Site/Left/Confirmation/Index.ascx") });
          }

          if (Configuration.CrosssellProductActive)
          {
            siteMenu.Items.Add(new DnnMenuItem("Crosssell Products") { Value = "Site/Left/CrosssellProduct/Index.ascx", NavigateUrl = this.AddMenuRouteUrl("Site/Left/CrosssellProduct/Index.ascx") });
          }

          controls.Add("Site/Left/CrosssellProduct/Detail.ascx");
          siteMenu.Items.Add(new DnnMenuItem("Discounts") { Value = "Site/Left/Discount/Index.ascx", NavigateUrl = this.AddMenuRouteUrl("Site/Left/Discount/Index.ascx") });

          if (Configuration.DisplayTemplateActive)
          {
            siteMenu.Items.Add(new DnnMenuItem("Display Templates") { Value = "Site/Left/DisplayTemplate/Index.ascx", NavigateUrl = this.AddMenuRouteUrl("Site/Left/DisplayTemplate/Index.ascx") });
          }

          if (Configuration.DistributorActive)
          {
            siteMenu.Items.Add(new DnnMenuItem("Distributor Products") { Value = "Site/Left/DistributorProduct/Index.ascx", NavigateUrl = this.AddMenuRouteUrl("Site/Left/DistributorProduct/Index.ascx") });
          }
        }

        if (Configuration.FulfillmentActive)
        {
          siteMenu.Items.Add(new DnnMenuItem("Fulfillments") { Value = "Site/Left/Fulfillment/Index.ascx", NavigateUrl = this.AddMenuRouteUrl("Site/Left/Fulfillment/Index.ascx") });
          controls.Add("Site/Left/Fulfillment/Detail.ascx");
        }
        
        if (operationMode == OperationMode.Online && this.Seller == null)
        {
          siteMenu.Items.Add(new DnnMenuItem("HTML Sources") { Value = "Site/Left/HtmlSource/Index.ascx", NavigateUrl = this.AddMenuRouteUrl("Site/Left/HtmlSource/Index.ascx") });
          siteMenu.Items.Add(new DnnMenuItem("Histories") { Value = "Site/Left/History/Index.ascx", NavigateUrl = this.AddMenuRouteUrl("Site/Left/History/Index.ascx") });
        }

        if (Configuration.HandlingActive)
        {
          siteMenu.Items.Add(new DnnMenuItem("Handlings Items") { Value = "Site/Left/HandlingItem/Index.ascx", NavigateUrl = this.AddMenuRouteUrl("Site/Left/HandlingItem/Index.ascx") });
        }
        
        if (operationMode == OperationMode.Online && this.Seller == null)
        {
          // Languages appears only when content localization is off, or when the current locale's
          // code equals the portal default locale's code. It also needs a superuser or portal
          // administrator.
          if (!this.PortalSettings.ContentLocalizationEnabled || LocaleController.Instance.GetCurrentLocale(this.PortalId).Code == LocaleController.Instance.GetDefaultLocale(this.PortalId).Code)
          {
            if (this.UserInfo.IsSuperUser || this.UserInfo.IsInRole(this.PortalSettings.AdministratorRoleName))
            {
              siteMenu.Items.Add(new DnnMenuItem("Languages") { Value = "Site/Left/Language/Index.ascx", NavigateUrl = this.AddMenuRouteUrl("Site/Left/Language/Index.ascx") });
            }
          }
        }

        if (operationMode == OperationMode.Online && this.Seller == null)
        {
          if (this.UserInfo.IsSuperUser)
          {
            // Logs are shown only to superusers, not to portal administrators.
            siteMenu.Items.Add(new DnnMenuItem("Logs") { Value = "Integration/Left/Log/Index.ascx", NavigateUrl = this.AddMenuRouteUrl("Integration/Left/Log/Index.ascx") });
          }

          if (operationMode == OperationMode.Online && this.Seller == null && Configuration.ManufacturerActive)
          {
            siteMenu.Items.Add(new DnnMenuItem("Manufacturer Products") { Value = "Site/Left/ManufacturerProduct/Index.ascx", NavigateUrl = this.AddMenuRouteUrl("Site/Left/ManufacturerProduct/Index.ascx") });
          }
        }

        if (Configuration.PackingActive)
        {
          siteMenu.Items.Add(new DnnMenuItem("Packaging and Insuranceing") { Value = "Site/Left/Packing/Index.ascx", NavigateUrl = this.AddMenuRouteUrl("Site/Left/Packing/Index.ascx") });
          siteMenu.Items.Add(new DnnMenuItem("Packages") { Value = "Site/Left/Package/Index.ascx", NavigateUrl = this.AddMenuRouteUrl("Site/Left/Package/Index.ascx") });
        }

        if (operationMode == OperationMode.Online && this.Seller == null)
        {
          if (this.UserInfo.IsSuperUser || this.UserInfo.IsInRole(this.PortalSettings.AdministratorRoleName))
          {
            // The API detail target is allowed under the same role test as the API menu entry.
            controls.Add("Integration/Left/Api/Detail.ascx");
          }
          siteMenu.Items.Add(new DnnMenuItem("Payments") { Value = "Site/Left/Payment/Index.ascx", NavigateUrl = this.AddMenuRouteUrl("Site/Left/Payment/Index.ascx") });
          siteMenu.Items.Add(new DnnMenuItem("Price Lists") { Value = "Site/Left/PriceList/Index.ascx", NavigateUrl = this.AddMenuRouteUrl("Site/Left/PriceList/Index.ascx") });

          if (Configuration.ProductComparisonActive)
          {
            siteMenu.Items.Add(new DnnMenuItem("Product Comparisons") { Value = "Site/Left/ProductComparison/Index.ascx", NavigateUrl = this.AddMenuRouteUrl("Site/Left/ProductComparison/Index.ascx") });
          }

          if (Configuration.ProductDetailActive)
          {
            siteMenu.Items.Add(new DnnMenuItem("Product Details") { Value = "Site/Left/ProductDetail/Index.ascx", NavigateUrl = this.AddMenuRouteUrl("Site/Left/ProductDetail/Index.ascx") });
          }

          if (Configuration.ProductFilterActive)
          {
            siteMenu.Items.Add(new DnnMenuItem("Product Filters") { Value = "Site/Left/ProductFilter/Index.ascx", NavigateUrl = this.AddMenuRouteUrl("Site/Left/ProductFilter/Index.ascx") });
          }

          if (Configuration.ProductListActive)
          {
            siteMenu.Items.Add(new DnnMenuItem("Product Lists") { Value = "Site/Left/ProductList/Index.ascx", NavigateUrl = this.AddMenuRouteUrl("Site/Left/ProductList/Index.ascx") });
          }
          
          if (Configuration.ProductSearchActive)
          {
            siteMenu.Items.Add(new DnnMenuItem("Product Searches") { Value = "Site/Left/ProductSearch/Index.ascx", NavigateUrl = this.AddMenuRouteUrl("Site/Left/ProductSearch/Index.ascx") });
          }
          
          if (Configuration.ProductShowcaseActive)
          {
            siteMenu.Items.Add(new DnnMenuItem("Product Showcases") { Value = "Site/Left/ProductShowcase/Index.ascx", NavigateUrl = this.AddMenuRouteUrl("Site/Left/ProductShowcase/Index.ascx") });
          }

          if (Configuration.QuickOrderActive)
          {
            siteMenu.Items.Add(new DnnMenuItem("Quick Orders") { Value = "Site/Left/QuickOrder/Index.ascx", NavigateUrl = this.AddMenuRouteUrl("Site/Left/QuickOrder/Index.ascx") });
          }

          if (Configuration.RecurringSalesOrderActive)
          {
            siteMenu.Items.Add(new DnnMenuItem("Recurring Sales Orders") { Value = "Site/Left/RecurringSalesOrder/Index.ascx", NavigateUrl = this.AddMenuRouteUrl("Site/Left/RecurringSalesOrder/Index.ascx") });
          }

          // Inside this block Rights is always added. Elsewhere it depends on RightActive.
          siteMenu.Items.Add(new DnnMenuItem("Rights") { Value = "Site/Left/Right/Index.ascx", NavigateUrl = this.AddMenuRouteUrl("Site/Left/Right/Index.ascx") });

          if (Configuration.RewardsPointActive)
          {
            siteMenu.Items.Add(new DnnMenuItem("Rewards Points") { Value = "Site/Left/RewardsPoint/Index.ascx", NavigateUrl = this.AddMenuRouteUrl("Site/Left/RewardsPoint/Index.ascx") });
          }

          if (Configuration.RiskActive)
          {
            siteMenu.Items.Add(new DnnMenuItem("Risks") { Value = "Site/Left/Risk/Index.ascx", NavigateUrl = this.AddMenuRouteUrl("Site/Left/Risk/Index.ascx") });
            controls.Add("Site/Left/Risk/Detail.ascx");
          }

          if (Configuration.SalesOrderActive)
          {
            siteMenu.Items.Add(new DnnMenuItem("Sales Orders") { Value = "Site/Left/SalesOrder/Index.ascx", NavigateUrl = this.AddMenuRouteUrl("Site/Left/SalesOrder/Index.ascx") });
          }

          siteMenu.Items.Add(new DnnMenuItem("Shortcuts") { Value = "Site/Left/Shortcut/Index.ascx", NavigateUrl = this.AddMenuRouteUrl("Site/Left/Shortcut/Index.ascx") });
        }

        if (Configuration.ShippingActive)
        {
          siteMenu.Items.Add(new DnnMenuItem("Shipments") { Value = "Site/Left/Shipment/Index.ascx" , NavigateUrl = this.AddMenuRouteUrl("Site/Left/Shipment/Index.ascx") });
          controls.Add("Site/Left/Shipment/Detail.ascx");
        }

        siteMenu.Items.Add(new DnnMenuItem("Statuses") { Value = "Site/Left/Status/Index.ascx", NavigateUrl = this.AddMenuRouteUrl("Site/Left/Status/Index.ascx") });
        controls.Add("Site/Left/Status/Detail.ascx");

        if (operationMode == OperationMode.Online && this.Seller == null && Configuration.UserPaymentActive)
        {
          siteMenu.Items.Add(new DnnMenuItem("User Payments Stored") { Value = "Site/Left/UserPayment/Index.ascx", NavigateUrl = this.AddMenuRouteUrl("Site/Left/UserPayment/Index.ascx") });
        }
        if (operationMode == OperationMode.Online && this.Seller == null && Configuration.WishListActive)
        {
          siteMenu.Items.Add(new DnnMenuItem("Wish Lists") { Value = "Site/Left/WishList/Index.ascx", NavigateUrl = this.AddMenuRouteUrl("Site/Left/WishList/Index.ascx") });
        }
  
        this.MainDnnMenu.Items.Add(siteMenu);

        // Uses the same matching and path rule as the other sections. "Integration/..." targets
        // are served here because their entries live in the Site menu.
        if (siteMenu.Items.FindItemByValue(target, true) != null || controls.Contains(target, StringComparer.InvariantCultureIgnoreCase))
        {
          Control control = LoadControl(this.ControlPath + target.Substring(target.IndexOf("/") + 1).Replace(".ascx", string.Empty) + ".ascx");
          ContentPlaceHolder.Controls.Add(control);

          // The cast requires the loaded control to derive from LicenseSetControl. It is then
          // given an activation query string, the public key and a license file path in the
          // module's control folder.
          if (target == "Integration/Left/Module/Index.ascx")
          {
            ((LicenseSetControl)control).ActivationUrl = "?PageTarget=Integration/Left/Module/Index.ascx&DnnPortalLicenseCommand=Activate";
            ((LicenseSetControl)control).PublicKey = Global.Tokens.PublicKey;
            ((LicenseSetControl)control).LicenseFile = System.Web.HttpContext.Current.Server.MapPath(this.ControlPath) + @"\Fenrotor.License";
          }
        }
        
        // Spreads the submenu over columns of at most 16 rows. For example, 20 items give
        // Ceiling(20 / 16.0) = 2 columns and 16 items give 1; an empty menu gives 0.
        siteMenu.GroupSettings.RepeatColumns = (int)Math.Ceiling(siteMenu.Items.Count / 16d);
      }

      // The Info menu holds only external share and product links that open in a new window. It is
      // built only in Online mode with no seller.
      if (operationMode == OperationMode.Online && this.Seller == null)
      {
        var infoMenu = new DnnMenuItem("Info") { ImageUrl = "~/DesktopModules/SolmeTec/App_Themes/SolmeTec/Images/Menu/Info.jpg" };
        infoMenu.Items.Add(new DnnMenuItem("Google Plus +1") { NavigateUrl = "https://plus.google.com/share?url=https%3A%2F%2FGitHub.com%2Ffenrotor.net%2FDnn.SolmeTec", Target = "_blank" });
        infoMenu.Items.Add(new DnnMenuItem("Twitter Tweet") { NavigateUrl = "https://twitter.com/home?status=Dnn.SolmeTec: SolmeTec is a ecommerce storefront module for DotNetNuke and Open-Edition CMS. Made in ASP.NET, C#", Target = "_blank" });
        infoMenu.Items.Add(new DnnMenuItem("Facebook Like") { NavigateUrl = "https://www.facebook.com/sharer/sharer.php?u=https%3A%2F%2FGitHub.com%2Ffenrotor.net%2FDnn.SolmeTec", Target = "_blank" });
        infoMenu.Items.Add(new DnnMenuItem("Owin Open-Edition CMS") { NavigateUrl = "https://www.Fenrotor.Net/Products/Owin.aspx", Target = "_blank" });
        this.MainDnnMenu.Items.Add(infoMenu);
      }
      
      IClientCapability clientCapability = ClientCapabilityProvider.CurrentClientCapability;
      // Only phones switch to the panel bar. Tablets and desktops keep the menu.
      if (clientCapability.IsMobile && !clientCapability.IsTablet)
      {
        // A single root "Menu" item is created, and its children receive a copy of the whole menu
        // tree.
        this.MainDnnPanelBar.Items.Add(new RadPanelItem("Menu"));
        this.CopyPanelBarItems(this.MainDnnPanelBar.Items[0].Items, this.MainDnnMenu.Items);
        // The early return skips the desktop visibility settings below, so exactly one of the two
        // navigation controls is visible.
        this.MainDnnMenu.Visible = false;
        this.MainDnnPanelBar.Visible = true;
        return;
      }
      
      this.MainDnnMenu.Visible = true;
      this.MainDnnPanelBar.Visible = false;
    }
    
    /// <summary>
    /// Copies a menu tree into a panel-bar collection depth-first, keeping order, text, image, URL,
    /// value and visibility. Each item's children are copied before its next sibling, and an empty
    /// collection adds nothing.
    /// </summary>
    private void CopyPanelBarItems(RadPanelItemCollection panelItemCollection, RadMenuItemCollection menuItemCollection)
    {
      foreach (RadMenuItem item in menuItemCollection)
      {
        RadPanelItem itemPanelItem = new RadPanelItem();
        itemPanelItem.Text = item.Text;
        itemPanelItem.ImageUrl = item.ImageUrl;
        itemPanelItem.NavigateUrl = item.NavigateUrl;
        itemPanelItem.Value = item.Value;
        itemPanelItem.Visible = item.Visible;
        panelItemCollection.Add(itemPanelItem);
        if (item.Items.Count > 0)
        {
          this.CopyPanelBarItems(itemPanelItem.Items, item.Items);
        }
      }
    }
    
    /// <summary>
    /// Returns a new empty collection on every read, so the module adds no entries to the
    /// platform's action menu.
    /// </summary>
    public DotNetNuke.Entities.Modules.Actions.ModuleActionCollection ModuleActions
    {
      get
      {
        ModuleActionCollection moduleActionCollection = new ModuleActionCollection();
        return moduleActionCollection;
      }
    }
    
    /// <summary>
    /// The two script includes are registered on every request, postbacks included. Their fixed
    /// keys stop each one being emitted twice on the page.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
      ScriptManager.RegisterClientScriptInclude(this.Page, this.Page.GetType(), "Core.js", this.ResolveUrl("App_Themes/SolmeTec/Images/Storefront/Core.js"));
      ScriptManager.RegisterClientScriptInclude(this.Page, this.Page.GetType(), "RegularExpressions.js", this.ResolveUrl("App_Themes/SolmeTec/Images/Storefront/RegularExpressions.js"));

      // The welcome panel is set up only on a first load while the configuration flag is on. Each
      // link targets a page already routed by Page_Init.
      if (!this.IsPostBack && this.Configuration.GeneralInstallWelcomeActive)
      {
        WelcomePanel.Visible = true;
        GeneralWelcomeHyperLink.NavigateUrl = this.AddMenuRouteUrl("Store/Home.ascx");
        PaymentWelcomeHyperLink.NavigateUrl = this.AddMenuRouteUrl("Administration/Left/System/Index.ascx");
        TaxesWelcomeHyperLink.NavigateUrl = this.AddMenuRouteUrl("Site/Left/Country/Index.ascx");
        ProductsWelcomeHyperLink.NavigateUrl = this.AddMenuRouteUrl("Administration/Left/Product/Index.ascx");
      }
    }
    
    /// <summary>
    /// Switches off both the welcome and the auto-install flags in the portal's configuration and
    /// saves them.
    /// </summary>
    protected void DoneWelcomeLinkButton_Click(object sender, EventArgs e)
    {
      ConfigurationController configurationController = new ConfigurationController();
      Configuration configuration =configurationController.GetConfigurationByPortal(this.PortalId);
      configuration.GeneralInstallWelcomeActive = false;
      configuration.GeneralInstallAutoActive = false;
     configurationController.Update(configuration);
      // Clearing the portal's cached configuration makes the next request read the updated flags,
      // so the welcome panel is not shown again.
      configurationController.RemoveCache(this.PortalId);
      // Passing false lets the response finish without aborting the thread. The redirect to the
      // same URL makes the next request a first load with the welcome flag now off.
      this.Response.Redirect(this.Request.RawUrl, false);
    }
  }
}
