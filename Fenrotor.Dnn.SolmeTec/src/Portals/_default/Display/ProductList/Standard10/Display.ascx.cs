/*
 * Builds a storefront product-list page for products filtered by manufacturer, distributor or
 * category. Page_Init reads each ID from a hidden override field and/or the query string, loads
 * the matching entity into a shared field, and appends breadcrumb entries to the active tab.
 * Page_Load, on the first request only, copies view mode, display order, page size and page number
 * from the query string into the drop-downs and both data pagers, then binds the list.
 * SetProductComparison is registered for client script calls and keeps a per-portal session list
 * of product variant IDs, capped at a configured maximum.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Policy;
using System.Web;
using System.Web.Caching;
using System.Web.Configuration;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Framework;
using DotNetNuke.UI.WebControls;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;
using Fenrotor.Globalization;
using Fenrotor.Globalization.Validation;
using Fenrotor.Math.Units;
using Fenrotor.Security.Cryptography;
using Fenrotor.Shipping;
using Fenrotor.Shipping.USPS;
using Fenrotor.Web.UI.DynamicControls;
using Fenrotor.Web.UI.WebUserControls;
using Fenrotor.Web.UI.WebUserControls.Dnn;
using Fenrotor.Web.UI.WebControls;
using Fenrotor.Xml;
using Fenrotor.Xml.Linq;
using DotNetNuke.Web.UI;
using DotNetNuke.UI.Utilities;
using Fenrotor.Drawing;
using DotNetNuke.Common;

/// <summary>
/// This user control displays a list of active products within a specific category, manufacturer, distributor, or section.
/// </summary>
namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductList.Standard10
{
    [DotNetNuke.UI.Utilities.ControlMethodClass("Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductList.Standard.Display")]
    public partial class Display : StorefrontPortalModuleBase
    {

        #region Public & Protected Fields

        /// <summary>
        /// In the Page_Init event, this field gets populated with the Category whose ID is requested
        /// through the override field or the querystring.
        /// </summary>
        protected global::Fenrotor.Business.Fenrotor.SolmeTec.Category category;
        /// <summary>
        /// Set in Page_Init only when a manufacturer ID comes from the override field or the query
        /// string; otherwise it stays null.
        /// </summary>
        protected global::Fenrotor.Business.Fenrotor.SolmeTec.Manufacturer manufacturer;
        /// <summary>
        /// Unlike manufacturer and category, this can only come from the query string.
        /// </summary>
        protected global::Fenrotor.Business.Fenrotor.SolmeTec.Distributor distributor;
        /// <summary>
        /// These tab IDs are resolved once per request in Page_Init from the portal's localized
        /// default module tabs.
        /// </summary>
        protected int productDetailTabID;
        protected int productListTabID;
        protected int productComparisonTabID;
        /// <summary>
        /// Built from productComparisonTabID with Globals.NavigateURL in Page_Init.
        /// </summary>
        protected string productComparisonTabUrl;

        #endregion


        #region Controls

        /// <summary>
        /// When non-empty, its value must be an integer, or int.Parse throws in Page_Init.
        /// </summary>
        protected System.Web.UI.WebControls.HiddenField OverrideCategoryIDHiddenField;
        protected System.Web.UI.WebControls.HiddenField OverrideManufacturerIDHiddenField;
        protected Literal DescriptionLiteral;
        protected ListView SubCategoryListView;
        protected DotNetNuke.UI.UserControls.LabelControl PageViewModeLabelControl;
        protected DropDownList PageViewModeDropDownList;
        protected DotNetNuke.UI.UserControls.LabelControl PageViewDisplayOrderLabelControl;
        protected DropDownList PageViewDisplayOrderDropDownList;
        protected DotNetNuke.UI.UserControls.LabelControl PageViewSizeLabelControl;
        protected DropDownList PageViewSizeDropDownList;
        protected DataPager ProductListDataPager;
        protected Panel PageViewModePanel;
        protected ListView ProductListListView;
        /// <summary>
        /// Gets the same query string field, page size and start row as ProductListDataPager.
        /// </summary>
        protected DataPager FooterProductListDataPager;

        #endregion


        #region Page Events

        protected void Page_Init(object sender, EventArgs e)
        {
            // Register service methods
            ServicesFramework.Instance.RequestAjaxAntiForgerySupport();
            // Makes methods marked with ControlMethod, such as SetProductComparison, callable from
            // client script.
            ClientAPI.RegisterControlMethods(this);

            // Setup some commonly used variables
            ModuleController mc = new ModuleController();
            productComparisonTabID = Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.ProductComparison, false);
            productComparisonTabUrl = Globals.NavigateURL(productComparisonTabID);
            productDetailTabID = Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.ProductDetail);
            productListTabID = Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.ProductList);

            // Load products by manufacturer
            int? manufacturerID = null;
            // The hidden field is read first and the query string second, so a query string value
            // replaces the override when both are present.
            if (!string.IsNullOrEmpty(this.OverrideManufacturerIDHiddenField.Value))
            {
                manufacturerID = int.Parse(this.OverrideManufacturerIDHiddenField.Value);
            }
            if (!string.IsNullOrEmpty(Util.ParseOptimizedQueryValue(Request.QueryString[Global.QueryStringKeys.ManufacturerID])))
            {
                manufacturerID = int.Parse(Util.ParseOptimizedQueryValue(Request.QueryString[Global.QueryStringKeys.ManufacturerID]));
            }

            if (manufacturerID.HasValue)
            {
                ManufacturerController mc1 = new ManufacturerController();
                manufacturer = mc1.GetManufacturer(manufacturerID.Value);

                // The crumb is a new TabInfo with a fixed TabID; only its name, title and URL are
                // filled in.
                DotNetNuke.Entities.Tabs.TabInfo dnnTab = new DotNetNuke.Entities.Tabs.TabInfo();
                dnnTab.TabID = 1000000;
                dnnTab.TabName = ContentLocale.GetValue(manufacturer.Name);
                dnnTab.Title = ContentLocale.GetValue(manufacturer.PageTitle);
                // Links back to the product list tab. The ID is passed to Util.OptimizeQueryValue
                // with the localized UrlName, or with the Name when UrlName is empty, and the
                // result is URL-encoded.
                dnnTab.Url = Globals.NavigateURL(productListTabID, "", new string[] { Global.QueryStringKeys.ManufacturerID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(manufacturer.ManufacturerID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(manufacturer.UrlName)) ? ContentLocale.GetValue(manufacturer.Name) : ContentLocale.GetValue(manufacturer.UrlName))) });
                // Crumbs are appended in the order manufacturer, distributor, then the category
                // chain.
                PortalSettings.ActiveTab.BreadCrumbs.Add(dnnTab);
            }

            // Load products by distributor
            int? distributorID = null;
            // No override field exists for distributors; only the query string is checked.
            if (!string.IsNullOrEmpty(Util.ParseOptimizedQueryValue(Request.QueryString[Global.QueryStringKeys.DistributorID])))
            {
                distributorID = int.Parse(Util.ParseOptimizedQueryValue(Request.QueryString[Global.QueryStringKeys.DistributorID]));
            }
            if (distributorID.HasValue)
            {
                DistributorController cc1 = new DistributorController();
                distributor = cc1.GetDistributor(distributorID.Value);

                DotNetNuke.Entities.Tabs.TabInfo dnnTab = new DotNetNuke.Entities.Tabs.TabInfo();
                dnnTab.TabID = 1000000;
                dnnTab.TabName = ContentLocale.GetValue(distributor.Name);
                dnnTab.Title = ContentLocale.GetValue(distributor.PageTitle);
                dnnTab.Url = Globals.NavigateURL(productListTabID, "", new string[] { Global.QueryStringKeys.DistributorID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(distributor.DistributorID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(distributor.UrlName)) ? ContentLocale.GetValue(distributor.Name) : ContentLocale.GetValue(distributor.UrlName))) });
                PortalSettings.ActiveTab.BreadCrumbs.Add(dnnTab);
            }

            // Display products by category
            int? categoryID = null;
            if (!string.IsNullOrEmpty(OverrideCategoryIDHiddenField.Value))
            {
                categoryID = int.Parse(OverrideCategoryIDHiddenField.Value);
            }
            if (!string.IsNullOrEmpty(Util.ParseOptimizedQueryValue(Request.QueryString[Global.QueryStringKeys.CategoryID])))
            {
                categoryID = int.Parse(Util.ParseOptimizedQueryValue(Request.QueryString[Global.QueryStringKeys.CategoryID]));
            }

            if (categoryID.HasValue)
            {
                // Load the category based upon the category ID
                CategoryController cc0 = new CategoryController();

                // With host caching enabled, the category comes from the portal's cached sorted
                // list, where FirstOrDefault gives null if the ID isn't there. With NoCaching, it
                // is fetched directly.
                if (DotNetNuke.Entities.Host.Host.PerformanceSetting != DotNetNuke.Common.Globals.PerformanceSettings.NoCaching)
                {
                    this.category = cc0.GetCachedSortedCategories(PortalId).Where(x => x.CategoryID == categoryID.Value).FirstOrDefault();
                }
                else
                {
                    this.category = cc0.GetCategory(categoryID.Value);
                }

                // Populate the breadcrumbs
                List<global::Fenrotor.Business.Fenrotor.SolmeTec.Category> ancestors = cc0.GetAncestorCategories(category.CategoryID);
                // Putting the current category at index 0 and looping from the end adds it last.
                // For example, ancestors [A, B] become [C, A, B] and are added as B, A, C.
                ancestors.Insert(0, this.category);
                for (int i = ancestors.Count - 1; i >= 0; i--)
                {
                    global::Fenrotor.Business.Fenrotor.SolmeTec.Category c = ancestors[i];
                    DotNetNuke.Entities.Tabs.TabInfo dnnTab = new DotNetNuke.Entities.Tabs.TabInfo();
                    // Offsetting by the index keeps the category crumbs distinct: in the [C, A, B]
                    // example, B gets 1000002, A 1000001 and C 1000000, the same ID the
                    // manufacturer and distributor crumbs use.
                    dnnTab.TabID = 1000000 + i;
                    dnnTab.TabName = ContentLocale.GetValue(c.Name);
                    dnnTab.Title = ContentLocale.GetValue(c.PageTitle);
                    dnnTab.Url = Globals.NavigateURL(productListTabID, "", new string[] { Global.QueryStringKeys.CategoryID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(c.CategoryID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(c.UrlName)) ? ContentLocale.GetValue(c.Name) : ContentLocale.GetValue(c.UrlName))) });
                    PortalSettings.ActiveTab.BreadCrumbs.Add(dnnTab);
                }
            }

            // Fix for resources files in Controls (multiples the control name)
            this.LocalResourceFile = this.ID == null ? this.LocalResourceFile + Path.GetFileName(AppRelativeVirtualPath) : LocalResourceFile.Replace(this.ID, Path.GetFileName(AppRelativeVirtualPath));
        }

        /// <summary>
        /// Called from client script to add or remove one product variant from the comparison list.
        /// </summary>
        [DotNetNuke.UI.Utilities.ControlMethod]
        public void SetProductComparison(int productVariantID, bool include)
        {
            // Adding PortalId to the key gives each portal its own comparison list within one
            // session.
            List<int> productComparisonList = (List<int>)SessionStore.GetValue(Global.SessionKeys.ProductComparisonList + this.PortalId);
            // Null when nothing has been stored yet for this portal, so the method starts from an
            // empty list.
            if (productComparisonList == null)
            {
                productComparisonList = new List<int>();
            }

            // An ID that is already present fails this test and falls to the else branch, so
            // passing include true for it removes it.
            if (include && !productComparisonList.Contains(productVariantID))
            {
                productComparisonList.Add(productVariantID);
                // The oldest entries are dropped from the front. With a maximum of 4, adding 5 to
                // [1, 2, 3, 4] gives [2, 3, 4, 5].
                while (productComparisonList.Count > Configuration.ProductComparisonMaxProducts)
                {
                    productComparisonList.RemoveAt(0);
                }
            }
            else
            {
                productComparisonList.Remove(productVariantID);
            }

            // Written back every time, so a newly created list is stored after the first call.
            SessionStore.SetValue(Global.SessionKeys.ProductComparisonList + this.PortalId, productComparisonList);
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // All setup runs only on the first request; on a postback nothing in this method runs.
            if (!IsPostBack)
            {
                // Update the viewed product list page
                SessionStore.SetValue(Global.SessionKeys.LastViewedProductListPage, Request.RawUrl);

                // Set the initial PageViewMode
                if (PageViewModeDropDownList.SelectedValue == "Straggered")
                {
                    // The value "Straggered" is used as spelled for both the drop-down value and
                    // the CSS class.
                    PageViewModePanel.CssClass = "Straggered";
                }
                else
                {
                    PageViewModePanel.CssClass = "List";
                }

                // The query value is compared after ToLower, so "LIST" also matches. Any other
                // value leaves the selection and the class from the defaults above.
                if (this.Request.QueryString[Global.QueryStringKeys.PageViewMode] != null)
                {
                    if (this.Request.QueryString[Global.QueryStringKeys.PageViewMode].ToLower() == "straggered")
                    {
                        PageViewModeDropDownList.SelectedValue = "Straggered";
                        PageViewModePanel.CssClass = "Straggered";
                    }
                    else if (this.Request.QueryString[Global.QueryStringKeys.PageViewMode].ToLower() == "list")
                    {
                        PageViewModeDropDownList.SelectedValue = "List";
                        PageViewModePanel.CssClass = "List";
                    }
                }

                // List mode shows one item per group; otherwise GroupItemCount stays as declared
                // in the markup.
                if (PageViewModeDropDownList.SelectedValue == "List")
                {
                    ProductListListView.GroupItemCount = 1;
                }

                if (!string.IsNullOrEmpty(this.Request.QueryString[Global.QueryStringKeys.PageViewDisplayOrder]))
                {
                    // The query value is assigned unchanged and is expected to match one of the
                    // drop-down's item values.
                    this.PageViewDisplayOrderDropDownList.SelectedValue = this.Request.QueryString[Global.QueryStringKeys.PageViewDisplayOrder];
                }

                // Both pagers read the page number from the same query string key, which keeps
                // them on the same page.
                ProductListDataPager.QueryStringField = Global.QueryStringKeys.PageViewNumber;
                FooterProductListDataPager.QueryStringField = Global.QueryStringKeys.PageViewNumber;

                // The drop-down's selection is the default size. A query string size replaces it,
                // must parse as an integer, and is also shown as the selection.
                int pageViewSize = int.Parse(PageViewSizeDropDownList.SelectedValue);
                if (!string.IsNullOrEmpty(Request.QueryString[Global.QueryStringKeys.PageViewSize]))
                {
                    pageViewSize = int.Parse(Request.QueryString[Global.QueryStringKeys.PageViewSize]);
                    PageViewSizeDropDownList.SelectedValue = Request.QueryString[Global.QueryStringKeys.PageViewSize];
                }

                ProductListDataPager.PageSize = pageViewSize;
                FooterProductListDataPager.PageSize = pageViewSize;

                int startRowIndex = 0;
                if (!string.IsNullOrEmpty(Request.QueryString[ProductListDataPager.QueryStringField]))
                {
                    // Page numbers are 1-based: page 3 with a page size of 20 gives startRowIndex
                    // (3 - 1) * 20 = 40.
                    startRowIndex = (int.Parse(Request.QueryString[ProductListDataPager.QueryStringField]) - 1) * ProductListDataPager.PageSize;
                }
                // Passing false sets the paging window without binding, so the list is bound only
                // once, by the call below.
                ProductListDataPager.SetPageProperties(startRowIndex, ProductListDataPager.PageSize, false);
                FooterProductListDataPager.SetPageProperties(startRowIndex, ProductListDataPager.PageSize, false);

                // Binding comes after both pagers hold their final size and start row.
                DataBindListView();
            }
        }

        #endregion
    }
}
