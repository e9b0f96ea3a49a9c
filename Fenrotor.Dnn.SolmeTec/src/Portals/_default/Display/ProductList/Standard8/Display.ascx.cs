/*
 * Renders a DotNetNuke storefront product list narrowed by a search query, a category, a
 * manufacturer, a distributor or nothing, in that order of precedence. Page_Init resolves those
 * filter entities from hidden fields and the query string into shared fields and appends bread
 * crumbs for them. On the first request Page_Load reads view mode, display order, page size and
 * page number from the query string, primes both data pagers and calls BindData. BindData builds a
 * sub-category table and a product DataTable holding prices, savings, stock and button flags, then
 * sorts it, hands it to the filter module, caps its size and binds it. Page_PreRender turns the
 * crumbs and filter entities into the title, meta tags and container label, while the dropdown and
 * item command handlers redirect with rebuilt query strings and SetProductComparison edits a
 * session-held comparison list through client callbacks.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Xml.Linq;
using DotNetNuke.Common;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Modules.Communications;
using DotNetNuke.Entities.Modules.Definitions;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Services.Localization;
using DotNetNuke.Services.Search.Controllers;
using DotNetNuke.Services.Search.Entities;
using DotNetNuke.Web.UI.WebControls;
using DotNetNuke.UI.UserControls;
using DotNetNuke.UI.Utilities;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Collections.Generic;
using Fenrotor.ComponentModel;
using Fenrotor.ComponentModel.Dnn;
using Fenrotor.Data.Dnn;
using Fenrotor.Dnn;
using Fenrotor.Text;
using Fenrotor.Web.UI.DynamicControls;
using Fenrotor.Web.UI.WebControls;
using Util = Fenrotor.Dnn.Util;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductList.Standard8
{
    /// <summary>
    /// Exposes the ControlMethod members, here SetProductComparison, to client script. The
    /// attribute gives the class name published for those callbacks, and that name is the Standard
    /// Display name rather than this Standard8 namespace.
    /// </summary>
    [ControlMethodClass("Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductList.Standard.Display")]
    public class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// Filter entities set in Page_Init. Each stays null when its ID is absent. BindData,
        /// Page_PreRender and ProductListListView_ItemCommand read them to pick products, metadata
        /// and link context.
        /// </summary>
        protected global::Fenrotor.Business.Fenrotor.SolmeTec.Category category;
        protected global::Fenrotor.Business.Fenrotor.SolmeTec.Manufacturer manufacturer;
        protected global::Fenrotor.Business.Fenrotor.SolmeTec.Distributor distributor;
        /// <summary>
        /// Tab IDs found in Page_Init for the default detail, list and comparison modules.
        /// productListTabID is the target of every bread crumb and sub-category link, and a
        /// productComparisonTabID of 0 turns comparison off for every row in BindData.
        /// </summary>
        protected int productDetailTabID;
        protected int productListTabID;
        protected int productComparisonTabID;
        /// <summary>
        /// Comparison page URL, computed once in Page_Init and copied into each row whose
        /// comparison check box is enabled.
        /// </summary>
        protected string productComparisonTabUrl;

        /// <summary>
        /// Optional fixed category and manufacturer IDs. A non-empty query string value for the
        /// same key replaces them in Page_Init.
        /// </summary>
        protected System.Web.UI.WebControls.HiddenField OverrideCategoryIDHiddenField;
        protected System.Web.UI.WebControls.HiddenField OverrideManufacturerIDHiddenField;
        protected Literal DescriptionLiteral;
        protected ListView SubCategoryListView;
        protected LabelControl PageViewModeLabelControl;
        /// <summary>
        /// Each dropdown's selection seeds the view on the first load, and its change handler
        /// redirects with the new value in the query string.
        /// </summary>
        protected DropDownList PageViewModeDropDownList;
        protected LabelControl PageViewDisplayOrderLabelControl;
        protected DropDownList PageViewDisplayOrderDropDownList;
        protected LabelControl PageViewSizeLabelControl;
        protected DropDownList PageViewSizeDropDownList;
        /// <summary>
        /// Header and footer pagers. Page_Load, ProductListListView_PagePropertiesChanging and
        /// ProductListDataPager_PreRender always treat them as a pair so both show the same page.
        /// </summary>
        protected DataPager ProductListDataPager;
        protected Panel PageViewModePanel;
        protected ListView ProductListListView;
        protected DataPager FooterProductListDataPager;

        /// <summary>
        /// Resolves the manufacturer, distributor and category from the request and pushes their
        /// bread crumbs onto the active tab, before any binding needs them. For the manufacturer
        /// and category the hidden field is read first and the query string second, so the query
        /// string wins when both are set. A value that is not an integer makes int.Parse throw.
        /// </summary>
        private void Page_Init(object sender, EventArgs e)
        {
            // Register this control's info for AJAX callbacks
            ClientAPI.RegisterControlMethods(this);

            new ModuleController();

            // Find product comparison tab id
            productComparisonTabID = Global.GetLocalizedDefaultModuleTabID(base.PortalId, Global.ModuleDefinitionNames.ProductComparison, false);
            // NavigateURL runs even when the comparison tab ID is 0. BindData does not put the URL
            // in any row in that case, because comparison is then disabled.
            productComparisonTabUrl = Globals.NavigateURL(productComparisonTabID);

            // Find product detail tab id
            productDetailTabID = Global.GetLocalizedDefaultModuleTabID(base.PortalId, Global.ModuleDefinitionNames.ProductDetail, true);

            // Find product list tab id
            productListTabID = Global.GetLocalizedDefaultModuleTabID(base.PortalId, Global.ModuleDefinitionNames.ProductList, true);

            // Find manufacturer and add bread crumb

            int? overrideManufacturerID = null;

            // Parse runs on the value returned by Util.ParseOptimizedQueryValue, the counterpart
            // of the Util.OptimizeQueryValue call that builds these links.
            if (!string.IsNullOrEmpty(OverrideManufacturerIDHiddenField.Value)) overrideManufacturerID = int.Parse(OverrideManufacturerIDHiddenField.Value);

            if (!string.IsNullOrEmpty(Util.ParseOptimizedQueryValue(Request.QueryString[Global.QueryStringKeys.ManufacturerID]))) overrideManufacturerID = int.Parse(Util.ParseOptimizedQueryValue(Request.QueryString[Global.QueryStringKeys.ManufacturerID]));

            // The manufacturer lookup uses the final ID, so a query string ID replaces the hidden
            // field's.
            if (overrideManufacturerID != null)
            {
                ManufacturerController manufacturerController = new ManufacturerController();

                manufacturer = manufacturerController.GetManufacturer((int)overrideManufacturerID);

                TabInfo manufacturerBreadCrumb = new TabInfo();

                manufacturerBreadCrumb.TabID = 1000000; // Unique bread crumb ID
                manufacturerBreadCrumb.TabName = ContentLocale.GetValue(manufacturer.Name);
                manufacturerBreadCrumb.Title = ContentLocale.GetValue(manufacturer.PageTitle);
                // The link value pairs the ID with the localized UrlName, or with the Name when
                // UrlName is empty for the current locale. It is URL-encoded before NavigateURL
                // places it on the product list tab. The same pattern builds every product,
                // category, manufacturer and distributor link in this class.
                manufacturerBreadCrumb.Url = Globals.NavigateURL(productListTabID, "", Global.QueryStringKeys.ManufacturerID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(manufacturer.ManufacturerID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(manufacturer.UrlName)) ? ContentLocale.GetValue(manufacturer.Name) : ContentLocale.GetValue(manufacturer.UrlName))));

                // Crumbs are appended to the active tab, so Page_PreRender folds them into the
                // page title in insertion order: manufacturer, then distributor, then categories.
                PortalSettings.ActiveTab.BreadCrumbs.Add(manufacturerBreadCrumb);
            }

            // Find distributor and add bread crumb

            int? overrideDistributorID = null;

            // The distributor has no hidden field override. Only the query string sets it.
            if (!string.IsNullOrEmpty(Util.ParseOptimizedQueryValue(Request.QueryString[Global.QueryStringKeys.DistributorID]))) overrideDistributorID = int.Parse(Util.ParseOptimizedQueryValue(Request.QueryString[Global.QueryStringKeys.DistributorID]));

            if (overrideDistributorID != null)
            {
                DistributorController distributorController = new DistributorController();

                distributor = distributorController.GetDistributor((int)overrideDistributorID);

                TabInfo distributorBreadCrumb = new TabInfo();

                distributorBreadCrumb.TabID = 1000000; // Unique bread crumb ID
                distributorBreadCrumb.TabName = ContentLocale.GetValue(distributor.Name);
                distributorBreadCrumb.Title = ContentLocale.GetValue(distributor.PageTitle);
                distributorBreadCrumb.Url = Globals.NavigateURL(productListTabID, "", Global.QueryStringKeys.DistributorID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(distributor.DistributorID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(distributor.UrlName)) ? ContentLocale.GetValue(distributor.Name) : ContentLocale.GetValue(distributor.UrlName))));

                PortalSettings.ActiveTab.BreadCrumbs.Add(distributorBreadCrumb);
            }

            // Find category and add bread crumbs

            int? categoryID = null;

            // The category follows the same rule as the manufacturer: hidden field first, then the
            // query string overriding it.
            if (!string.IsNullOrEmpty(OverrideCategoryIDHiddenField.Value)) categoryID = int.Parse(OverrideCategoryIDHiddenField.Value);
            
            if (!string.IsNullOrEmpty(Util.ParseOptimizedQueryValue(Request.QueryString[Global.QueryStringKeys.CategoryID]))) categoryID = int.Parse(Util.ParseOptimizedQueryValue(Request.QueryString[Global.QueryStringKeys.CategoryID]));

            if (categoryID != null)
            {
                CategoryController categoryController = new CategoryController();

                // With caching on, the category is found by a linear search of the cached sorted
                // list for a matching ID. With caching off it is fetched directly. The same switch
                // on Host.PerformanceSetting repeats for every load in BindData.
                if (DotNetNuke.Entities.Host.Host.PerformanceSetting != DotNetNuke.Common.Globals.PerformanceSettings.NoCaching)
                {
                    category = categoryController.GetCachedSortedCategories(PortalId).Where(c => { if (c.CategoryID == (int)categoryID) return true; else return false; }).FirstOrDefault();
                }
                else
                {
                    category = categoryController.GetCategory((int)categoryID);
                }
                // Ancestors are fetched for the resolved category. The category itself is then
                // inserted at index 0, so the list holds the current category followed by the
                // ancestors in the order they were returned.
                List<global::Fenrotor.Business.Fenrotor.SolmeTec.Category> categories = categoryController.GetAncestorCategories(category.CategoryID);

                categories.Insert(0, category);

                // Walks the list backwards, so crumbs are added from the last ancestor toward the
                // current category, which is added last. Each crumb ID is 1000000 plus its list
                // index: with two ancestors the ancestors get 1000002 and 1000001, and the current
                // category gets 1000000.
                for (int i = categories.Count - 1; i >= 0; i--)
                {
                    global::Fenrotor.Business.Fenrotor.SolmeTec.Category c = categories[i];

                    TabInfo categoryBreadCrumb = new TabInfo();

                    categoryBreadCrumb.TabID = 1000000 + i; // Unique bread crumb ID
                    categoryBreadCrumb.TabName = ContentLocale.GetValue(c.Name);
                    categoryBreadCrumb.Title = ContentLocale.GetValue(c.PageTitle);
                    categoryBreadCrumb.Url = Globals.NavigateURL(productListTabID, "", Global.QueryStringKeys.CategoryID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(c.CategoryID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(c.UrlName)) ? ContentLocale.GetValue(c.Name) : ContentLocale.GetValue(c.UrlName))));

                    PortalSettings.ActiveTab.BreadCrumbs.Add(categoryBreadCrumb);
                }
            }

            //
            // Specify filename to control localization res file
            //

            this.LocalResourceFile = ((ID == null) ? (LocalResourceFile + Path.GetFileName(AppRelativeVirtualPath)) : LocalResourceFile.Replace(ID, Path.GetFileName(AppRelativeVirtualPath)));
        }

        /// <summary>
        /// Client callback that adds a product variant to, or removes it from, the comparison list
        /// kept in SessionStore. Adding appends to the end and then trims from the front down to
        /// Configuration.ProductComparisonMaxProducts: with a maximum of 3 and the list [4, 7, 9],
        /// including 12 gives [7, 9, 12]. Excluding removes the ID if present and changes nothing
        /// otherwise. The list is written back on every call, which creates the session entry on
        /// first use.
        /// </summary>
        [ControlMethod]
        public void SetProductComparison(int productVariantID, bool include)
        {
            // The key ends with PortalId, so each portal keeps its own list. BindData reads the
            // same key to tick the comparison boxes.
            List<int> productComparisonProductVariantIDList = (List<int>)SessionStore.GetValue(Global.SessionKeys.ProductComparisonList + PortalId);

            // Create a new list if not found in session store

            if (productComparisonProductVariantIDList == null) productComparisonProductVariantIDList = new List<int>();

            // Insert ProductVariantID in comparison list if needed

            if (include && !productComparisonProductVariantIDList.Contains(productVariantID))
            {
                // The new ID goes to the end, so the front holds the oldest choice and is dropped
                // first.
                productComparisonProductVariantIDList.Add(productVariantID);

                while (productComparisonProductVariantIDList.Count > Configuration.ProductComparisonMaxProducts) productComparisonProductVariantIDList.RemoveAt(0); // Remove oldest selected product
            }
            else
            {
                productComparisonProductVariantIDList.Remove(productVariantID);
            }

            // Update session store w/ modified comparison list

            SessionStore.SetValue(Global.SessionKeys.ProductComparisonList + PortalId, productComparisonProductVariantIDList);
        }

        /// <summary>
        /// On the first request, records the current URL as the last viewed list page, applies
        /// query string view settings to the dropdowns, panel and pagers, and binds.
        /// </summary>
        private void Page_Load(object sender, EventArgs e)
        {
            // Postbacks skip setup and binding here. The dropdown handlers answer postbacks with a
            // redirect, which arrives as a new first request.
            if (!IsPostBack)
            {
                // Store last product list URL

                SessionStore.SetValue(Global.SessionKeys.LastViewedProductListPage, Request.RawUrl);

                // Find page view mode

                if (PageViewModeDropDownList.SelectedValue == "List") PageViewModePanel.CssClass = "ContentNavigationList";
                else PageViewModePanel.CssClass = "ContentNavigationGrid";

                // The CSS class set just above from the dropdown's default stays unless the query
                // string names list or grid, compared case-insensitively. Any other value leaves
                // both the dropdown and the class unchanged.
                if (Request.QueryString[Global.QueryStringKeys.PageViewMode] != null)
                {
                    if (Request.QueryString[Global.QueryStringKeys.PageViewMode].ToLower() == "list")
                    {
                        PageViewModeDropDownList.SelectedValue = "List";

                        PageViewModePanel.CssClass = "ContentNavigationList";
                    }
                    else if (Request.QueryString[Global.QueryStringKeys.PageViewMode].ToLower() == "grid")
                    {
                        PageViewModeDropDownList.SelectedValue = "Grid";

                        PageViewModePanel.CssClass = "ContentNavigationGrid";
                    }
                }

                // In grid mode each ListView group holds a single item. List mode keeps whatever
                // GroupItemCount the control already has.
                if (PageViewModeDropDownList.SelectedValue == "Grid") ProductListListView.GroupItemCount = 1;

                // Find display order

                if (!string.IsNullOrEmpty(Request.QueryString[Global.QueryStringKeys.PageViewDisplayOrder])) PageViewDisplayOrderDropDownList.SelectedValue = Request.QueryString[Global.QueryStringKeys.PageViewDisplayOrder];

                // Find page view number and size

                ProductListDataPager.QueryStringField = Global.QueryStringKeys.PageViewNumber;
                // Both pagers read the page number from the same query string key, which the pager
                // links and the dropdown handlers rewrite.
                FooterProductListDataPager.QueryStringField = Global.QueryStringKeys.PageViewNumber;

                // Page size starts as the dropdown's selected value. A query string size replaces
                // it and is also selected in the dropdown, and setting SelectedValue to a value
                // that is not in the list throws.
                int pageViewSize = int.Parse(PageViewSizeDropDownList.SelectedValue);

                if (!string.IsNullOrEmpty(Request.QueryString[Global.QueryStringKeys.PageViewSize]))
                {
                    pageViewSize = int.Parse(Request.QueryString[Global.QueryStringKeys.PageViewSize]);

                    PageViewSizeDropDownList.SelectedValue = Request.QueryString[Global.QueryStringKeys.PageViewSize];
                }

                // Both pagers get the same size, so the header and footer stay in step.
                ProductListDataPager.PageSize = pageViewSize;
                FooterProductListDataPager.PageSize = pageViewSize;

                int startRowIndex = 0;

                // Query string page numbers start at 1: page 3 with 12 rows per page gives a start
                // row of (3 - 1) * 12 = 24. Without a page number the list starts at row 0.
                if (!string.IsNullOrEmpty(Request.QueryString[ProductListDataPager.QueryStringField])) startRowIndex = (int.Parse(Request.QueryString[ProductListDataPager.QueryStringField]) - 1) * ProductListDataPager.PageSize;

                // Paging is set without a rebind and before BindData, so the first bind already
                // shows the requested page in both pagers.
                ProductListDataPager.SetPageProperties(startRowIndex, ProductListDataPager.PageSize, false);
                FooterProductListDataPager.SetPageProperties(startRowIndex, ProductListDataPager.PageSize, false);

                // Bind data

                BindData();
            }
        }

        /// <summary>
        /// Bind db data to list control
        /// </summary>
        private void BindData()
        {
            // Fills SubCategoryListView, then loads the products for the active filter. Their
            // galleries, variants, ratings, components and parts are loaded in bulk before the
            // per-product loop, so each row is built from lookups instead of separate queries.
            // Rows go into a DataTable that is sorted, sent to the filter module, trimmed to the
            // licensed or configured maximum and bound to ProductListListView.
            List<Product> products = new List<Product>();

            ProductController productController = new ProductController();
            GalleryController galleryController = new GalleryController();

            // This table holds the sub-category rows first and is later replaced by a new table
            // for the products.
            DataTable dataTable = new DataTable();

            // Create list of sub categories

            SubCategoryListView.Visible = Configuration.ProductListSubCategoryShow;

            // The schema and rows are built only when sub-categories are shown. Otherwise the list
            // view is hidden and this table stays empty until it is replaced.
            if (Configuration.ProductListSubCategoryShow)
            {
                dataTable.Columns.Add("CategoryID");
                dataTable.Columns.Add("ImageUrl");
                dataTable.Columns.Add("Name");
                dataTable.Columns.Add("ImageWidthUnit", typeof(Unit));
                dataTable.Columns.Add("GalleryEnabled");
                dataTable.Columns.Add("AlternateText");
                dataTable.Columns.Add("NavigateUrl");

                CategoryController categoryController = new CategoryController();

                // A null parent ID is passed when no category is resolved, so unfiltered, search,
                // manufacturer and distributor pages list the children of that null parent.
                List<global::Fenrotor.Business.Fenrotor.SolmeTec.Category> subCategories = categoryController.GetCachedPublicShallowChildCategories(category != null ? (int?)category.CategoryID : null, PortalId).ToList();

                // Galleries collection is used to find category images
                List<Gallery> categoryGalleries = null;

                // Galleries are fetched for all listed sub-categories at once and matched per
                // category in the loop.
                if (DotNetNuke.Entities.Host.Host.PerformanceSetting != DotNetNuke.Common.Globals.PerformanceSettings.NoCaching)
                {
                    categoryGalleries = galleryController.GetCachedGalleriesByCategories(PortalId, subCategories.Select(c => c.CategoryID).ToList()).ToList();
                }
                else
                {
                    categoryGalleries = galleryController.GetGalleriesByCategories(subCategories.Select(c => c.CategoryID).ToList()).ToList();
                }

                foreach (global::Fenrotor.Business.Fenrotor.SolmeTec.Category c in subCategories)
                {
                    // Categories that fail IsAvailable for the current user, host address and
                    // portal get no row.
                    if (categoryController.IsAvailable(c, UserInfo, Request.UserHostAddress, PortalId))
                    {
                        DataRow dataRow = dataTable.NewRow();

                        // The link uses the same ID and URL name pattern as the bread crumbs, on
                        // the product list tab.
                        string navigateUrl = Globals.NavigateURL(productListTabID, "", Global.QueryStringKeys.CategoryID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(c.CategoryID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(c.UrlName)) ? ContentLocale.GetValue(c.Name) : ContentLocale.GetValue(c.UrlName))));

                        // Find category gallery

                        Gallery gallery = categoryGalleries.Where(g => { if (g.CategoryID == c.CategoryID) return true; else return false; }).FirstOrDefault();

                        dataRow["NavigateUrl"] = navigateUrl;
                        // The first gallery with a matching CategoryID supplies the image. Every
                        // row gets the product thumbnail width.
                        dataRow["ImageWidthUnit"] = Unit.Pixel(Configuration.GalleryProductsThumbnailWidth);

                        if (gallery != null)
                        {
                            dataRow["AlternateText"] = ContentLocale.GetValue(c.Name);
                            // The image URL targets DnnImageHandler in file mode with the portal
                            // ID and the localized media file name appended without encoding.
                            dataRow["ImageUrl"] = "~/DnnImageHandler.ashx?mode=file" + "&portalid=" + base.PortalId.ToString() + "&fileName=" + ContentLocale.GetValue(gallery.MediaFile);
                            dataRow["GalleryEnabled"] = true;
                        }
                        else
                        {
                            // Without a gallery the row gets empty image and alternate text, and
                            // GalleryEnabled is false.
                            dataRow["ImageUrl"] = "";
                            dataRow["AlternateText"] = "";
                            dataRow["GalleryEnabled"] = false;
                        }

                        dataRow["Name"] = ContentLocale.GetValue(c.Name);
                        dataRow["NavigateUrl"] = navigateUrl;

                        dataTable.Rows.Add(dataRow);
                    }
                }

                SubCategoryListView.DataSource = dataTable;
                SubCategoryListView.DataBind();
            }

            // Get products based parameterized search, category, manufacturer, or distributor

            if (!string.IsNullOrEmpty(Request.QueryString[Global.QueryStringKeys.SearchQuery]))
            {
                // In search mode, product IDs come from the DNN search index rather than a catalog
                // query.
                List<int> searchResultsProductIDs = new List<int>();

                // Search is restricted to the product detail module definition, found by first
                // looking up the desktop module by name and then its definition.
                ModuleDefinitionInfo productDetailModuleDefinitionInfo = ModuleDefinitionController.GetModuleDefinitionByDefinitionName(Global.ModuleDefinitionNames.ProductDetail, DesktopModuleController.GetDesktopModuleByModuleName(Global.DesktopModuleNames.ProductDetail, base.PortalId).DesktopModuleID);

                SearchQuery searchQuery = new SearchQuery();

                searchQuery.CultureCode = System.Threading.Thread.CurrentThread.CurrentCulture.Name;
                searchQuery.KeyWords = Request.QueryString[Global.QueryStringKeys.SearchQuery];
                searchQuery.ModuleDefIds = new List<int> { productDetailModuleDefinitionInfo.ModuleDefID };
                // Only one page of hits is requested, so Configuration.ProductSearchResultsMax
                // caps the number of products a search can list. Wildcard matching applies to the
                // raw keywords.
                searchQuery.PageSize = Configuration.ProductSearchResultsMax;
                searchQuery.PortalIds = new List<int> { base.PortalId };
                searchQuery.SearchTypeIds = new List<int> { 1 /* modules only */ };
                searchQuery.WildCardSearch = true;

                SearchResults searchResults = SearchController.Instance.ModuleSearch(searchQuery);

                // The ID list keeps the order and duplicates of the search results.
                foreach (SearchResult searchResult in searchResults.Results)
                {
                    try
                    {
                        // Only results carrying a ProductID numeric key contribute. Any exception
                        // from a single result is swallowed, and the loop moves on to the next.
                        if (searchResult.NumericKeys.ContainsKey(Global.QueryStringKeys.ProductID)) searchResultsProductIDs.Add(searchResult.NumericKeys[Global.QueryStringKeys.ProductID]);
                    }
                    catch { }
                }

                // Product list based on performance setting

                if (DotNetNuke.Entities.Host.Host.PerformanceSetting != DotNetNuke.Common.Globals.PerformanceSettings.NoCaching)
                {
                    products = productController.GetCachedActivePublishedProducts(base.PortalId, searchResultsProductIDs);
                }
                else
                {
                    products = productController.GetActivePublishedProducts(base.PortalId, searchResultsProductIDs).ToList();
                }
            }
            else if (category != null)
            {
                // Each filter branch shows its entity's description, HTML-decoded before it goes
                // into the literal. Search results show no description.
                DescriptionLiteral.Text = Server.HtmlDecode(ContentLocale.GetValue(category.Description));

                // Product list based on performance setting

                if (DotNetNuke.Entities.Host.Host.PerformanceSetting != DotNetNuke.Common.Globals.PerformanceSettings.NoCaching)
                {
                    products = productController.GetCachedActivePublishedProductsByCategory(category.CategoryID, base.PortalId);
                }
                else
                {
                    products = productController.GetActivePublishedProductsByCategory(category.CategoryID, base.PortalId).ToList();
                }
            }
            else if (manufacturer != null)
            {
                DescriptionLiteral.Text = Server.HtmlDecode(ContentLocale.GetValue(manufacturer.Description));

                // Product list based on performance setting

                if (DotNetNuke.Entities.Host.Host.PerformanceSetting != DotNetNuke.Common.Globals.PerformanceSettings.NoCaching)
                {
                    products = productController.GetCachedActivePublishedProductsByManufacturer(manufacturer.ManufacturerID, base.PortalId);
                }
                else
                {
                    products = productController.GetActivePublishedProductsByManufacturer(manufacturer.ManufacturerID, base.PortalId).ToList();
                }
            }
            else if (distributor != null)
            {
                DescriptionLiteral.Text = Server.HtmlDecode(ContentLocale.GetValue(distributor.Description));

                // Product list based on performance setting

                if (DotNetNuke.Entities.Host.Host.PerformanceSetting != DotNetNuke.Common.Globals.PerformanceSettings.NoCaching)
                {
                    products = productController.GetCachedActivePublishedProductsByDistributor(distributor.DistributorID, base.PortalId);
                }
                else
                {
                    products = productController.GetActivePublishedProductsByDistributor(distributor.DistributorID, base.PortalId).ToList();
                }
            }
            else
            {
                // Product list based on performance setting

                if (DotNetNuke.Entities.Host.Host.PerformanceSetting != DotNetNuke.Common.Globals.PerformanceSettings.NoCaching)
                {
                    // With no filter, the same category query as the category branch is called
                    // with a null category ID.
                    products = productController.GetCachedActivePublishedProductsByCategory(null, base.PortalId);
                }
                else
                {
                    products = productController.GetActivePublishedProductsByCategory(null, base.PortalId).ToList();
                }
            }

            // Create product list

            dataTable = new DataTable();

            // Typed columns make DefaultView sort by number or date rather than by text; this
            // applies to Price, Rating, ProductDiscountValue, SortOrder, DisplayOrder and
            // CreateDate.
            dataTable.Columns.Add("ProductID", typeof(int));
            dataTable.Columns.Add("ProductVariantID", typeof(int));
            dataTable.Columns.Add("CreateDate", typeof(DateTime));
            dataTable.Columns.Add("DisplayOrder", typeof(int));
            dataTable.Columns.Add("Name");
            dataTable.Columns.Add("SortOrder", typeof(int));
            dataTable.Columns.Add("Price", typeof(decimal));
            dataTable.Columns.Add("ImageUrl");
            dataTable.Columns.Add("NavigateUrl");
            dataTable.Columns.Add("Title");
            dataTable.Columns.Add("AlternateText");
            // Untyped columns are string columns, so flags stored here as true or false become the
            // strings "True" and "False".
            dataTable.Columns.Add("GalleryEnabled");
            dataTable.Columns.Add("ThumbnailImageWidthUnit", typeof(Unit));
            dataTable.Columns.Add("ProductComparisonEnabled");
            dataTable.Columns.Add("ProductComparisonProductVariantChecked");
            dataTable.Columns.Add("ProductComparisonProductVariantID");
            dataTable.Columns.Add("ProductComparisonNavigateUrl");
            dataTable.Columns.Add("MoreInformationNavigateUrl");
            dataTable.Columns.Add("Rating", typeof(decimal));
            dataTable.Columns.Add("ProductReviewRow");
            dataTable.Columns.Add("ShowProductPromotionPriceRow", typeof(bool));
            dataTable.Columns.Add("ProductPromotionPrice");
            dataTable.Columns.Add("ProductDiscountPriceRow");
            dataTable.Columns.Add("ProductPromotionPriceOrRecurring");
            dataTable.Columns.Add("ProductPricingRow", typeof(bool));
            dataTable.Columns.Add("ProductPricing");
            dataTable.Columns.Add("Summary");
            dataTable.Columns.Add("ProductDiscount");
            dataTable.Columns.Add("ProductDiscountValue", typeof(decimal));
            dataTable.Columns.Add("ProductDiscountRow", typeof(bool));
            dataTable.Columns.Add("ProductPricingMSRPRow", typeof(bool));
            dataTable.Columns.Add("ProductPricingMSRP");
            dataTable.Columns.Add("ProductPriceOrRecurring");
            dataTable.Columns.Add("ProductRecurring");
            dataTable.Columns.Add("QuantityRow", typeof(bool));
            dataTable.Columns.Add("QuantityMinOrderQuantity2", typeof(double));
            dataTable.Columns.Add("QuantityVariesText");
            dataTable.Columns.Add("QuantityMinOrderQuantity");
            dataTable.Columns.Add("QuantityMaxOrderQuantity");
            dataTable.Columns.Add("SeeDetailsRow", typeof(bool));
            dataTable.Columns.Add("AddToCartRow", typeof(bool));
            dataTable.Columns.Add("BuyNowRow", typeof(bool));

            // Controllers are created once and reused for every product row.
            SalesPromotionController salesPromotionController = new SalesPromotionController();

            ProductVariantController productVariantController = new ProductVariantController();
            ProductComponentController productComponentController = new ProductComponentController();
            ProductPartController productPartController = new ProductPartController();

            TaxClassController taxClassController = new TaxClassController();

            // Load galleries

            List<Gallery> galleries = null;

            // Galleries, variants, ratings, components and parts are loaded once for all listed
            // products. The loop below only looks them up.
            if (DotNetNuke.Entities.Host.Host.PerformanceSetting != DotNetNuke.Common.Globals.PerformanceSettings.NoCaching)
            {
                galleries = galleryController.GetCachedDefaultGalleriesByProducts(base.PortalId, products.Select(c => c.ProductID).ToList(), GalleryFormatType.Thumbnail).ToList();
            }
            else
            {
                galleries = galleryController.GetDefaultGalleriesByProducts(products.Select(c => c.ProductID).ToList(), GalleryFormatType.Thumbnail).ToList();
            }

            // Load product variants from db

            ILookup<int, ProductVariant> variants;

            if (DotNetNuke.Entities.Host.Host.PerformanceSetting != DotNetNuke.Common.Globals.PerformanceSettings.NoCaching)
            {
                // Variants are grouped by ProductID. The lookup returns an empty sequence for a
                // product with no variants, so the loops need no null check.
                variants = productVariantController.GetCachedActivePublishedProductVariants(products.Select(c => c.ProductID).ToList(), base.PortalId).ToLookup(c => c.ProductID);
            }
            else
            {
                variants = productVariantController.GetActivePublishedProductVariants(products.Select(c => c.ProductID).ToList()).ToLookup(c => c.ProductID);
            }

            // Load first available product variants

            Dictionary<int, ProductVariant> variant = new Dictionary<int, ProductVariant>();

            // For each product, picks the first variant in lookup order that
            // IsAvailableForPurchase accepts. A product with no such variant gets no entry and is
            // skipped when rows are built.
            foreach (Product p in products)
            {
                foreach (var v in variants[p.ProductID])
                {
                    // Is the product variant available?

                    if (productVariantController.IsAvailableForPurchase(v, null, UserInfo, Request.UserHostAddress, PortalId))
                    {
                        // The break keeps the first available variant, not the last.
                        variant[p.ProductID] = v;

                        break;
                    }
                }
            }

            // Load product reviews from db

            Dictionary<int, double> productReviews = new Dictionary<int, double>();

            // Ratings load only when reviews are active. Otherwise the dictionary stays empty and
            // each row's Rating ends up 0.
            if (Configuration.ProductReviewsActive)
            {
                if (DotNetNuke.Entities.Host.Host.PerformanceSetting != DotNetNuke.Common.Globals.PerformanceSettings.NoCaching)
                {
                    productReviews = new ProductReviewController().GetCachedProductAverageOverallRatings(base.PortalId, products.Select(c => c.ProductID).ToList());
                }
                else
                {
                    productReviews = new ProductReviewController().GetProductAverageOverallRatings(products.Select(c => c.ProductID).ToList());
                }
            }

            // Load the default country

            string defaultCountryCode = Global.GetDefaultCountry(PortalId).IsoAlpha2Code;

            // Get product comparison list

            List<int> productComparisonProductVariantIDList = (List<int>)SessionStore.GetValue(Global.SessionKeys.ProductComparisonList + PortalId);

            // Load product components of the loaded product variants

            ILookup<int, ProductComponent> productComponentLookup;

            if (DotNetNuke.Entities.Host.Host.PerformanceSetting != DotNetNuke.Common.Globals.PerformanceSettings.NoCaching)
            {
                // Keeps only components that belong to a loaded variant of a listed product,
                // including variants that were not picked, keyed by ProductVariantID.
                productComponentLookup = productComponentController.GetCachedActiveProductComponents(base.PortalId).Where(c => variants.SelectMany(pv => pv).Select(pv => pv.ProductVariantID).Contains(c.ProductVariantID)).ToLookup(c => c.ProductVariantID);
            }
            else
            {
                productComponentLookup = productComponentController.GetActiveProductComponents(base.PortalId).Where(c => variants.SelectMany(pv => pv).Select(pv => pv.ProductVariantID).Contains(c.ProductVariantID)).ToLookup(c => c.ProductVariantID);
            }

            // Load selected product parts

            ILookup<int, ProductPart> productPartLookup;

            if (DotNetNuke.Entities.Host.Host.PerformanceSetting != DotNetNuke.Common.Globals.PerformanceSettings.NoCaching)
            {
                // Only parts marked Selected with a positive DefaultQuantity count, keyed by
                // ProductComponentID. These parts feed both the combined price and the derived
                // stock limit.
                productPartLookup = productPartController.GetCachedActiveProductParts(base.PortalId).Where(c => c.Selected && c.DefaultQuantity > 0).ToLookup(c => c.ProductComponentID);
            }
            else
            {
                productPartLookup = productPartController.GetActiveProductParts(base.PortalId).Where(c => c.Selected && c.DefaultQuantity > 0).ToLookup(c => c.ProductComponentID);
            }

            foreach (Product p in products)
            {
                // GetValueOrDefault returns null for products that have no available variant.
                ProductVariant v = variant.GetValueOrDefault(p.ProductID);

                // A row is added only when the product itself is purchasable and an available
                // variant was found. Everything below fills that one row.
                if (productController.IsAvailableForPurchase(p, null, UserInfo, Request.UserHostAddress, PortalId) && v != null)
                {
                    DataRow detailDataRow = dataTable.NewRow();

                    detailDataRow["ProductID"] = p.ProductID;
                    detailDataRow["ProductVariantID"] = v.ProductVariantID;
                    detailDataRow["CreateDate"] = p.CreateDate;
                    detailDataRow["DisplayOrder"] = p.DisplayOrder;
                    detailDataRow["Name"] = ContentLocale.GetValue(p.Name);
                    detailDataRow["Title"] = ContentLocale.GetValue(p.Name);

                    // Linear search for the product's thumbnail gallery. The first match wins.
                    Gallery gallery = galleries.Where(g => { if (g.ProductID == p.ProductID) return true; else return false; }).FirstOrDefault();

                    detailDataRow["ThumbnailImageWidthUnit"] = Unit.Pixel(Configuration.GalleryProductsThumbnailWidth);

                    if (gallery != null)
                    {
                        detailDataRow["ImageUrl"] = "~/DnnImageHandler.ashx?mode=file" + "&portalid=" + base.PortalId.ToString() + "&fileName=" + ContentLocale.GetValue(gallery.MediaFile);
                        detailDataRow["AlternateText"] = ContentLocale.GetValue(gallery.AlternateText);
                        detailDataRow["GalleryEnabled"] = true;
                    }
                    else
                    {
                        detailDataRow["GalleryEnabled"] = false;
                    }

                    // Set product comparison

                    if (!Configuration.ProductComparisonActive || productComparisonTabID == 0 || !v.AllowProductComparison)
                    {
                        // Comparison is off when configuration disables it, no comparison tab
                        // exists (ID 0) or the variant disallows it. The variant ID is still
                        // stored in both branches.
                        detailDataRow["ProductComparisonEnabled"] = false;
                        detailDataRow["ProductComparisonProductVariantChecked"] = false;
                        detailDataRow["ProductComparisonProductVariantID"] = v.ProductVariantID;
                        detailDataRow["ProductComparisonNavigateUrl"] = "";
                    }
                    else
                    {
                        detailDataRow["ProductComparisonEnabled"] = true;
                        // The box is ticked when the session list maintained by
                        // SetProductComparison already holds this variant. A missing list means
                        // unticked.
                        detailDataRow["ProductComparisonProductVariantChecked"] = (productComparisonProductVariantIDList != null && productComparisonProductVariantIDList.Contains(v.ProductVariantID));
                        detailDataRow["ProductComparisonProductVariantID"] = v.ProductVariantID;
                        detailDataRow["ProductComparisonNavigateUrl"] = productComparisonTabUrl;
                    }

                    List<string> queryStringKeys = new List<string>();

                    // The detail link carries the product plus at most one filter entity, in the
                    // same precedence as the product query: category, then manufacturer, then
                    // distributor. ProductListListView_ItemCommand builds the same keys.
                    queryStringKeys.Add(Global.QueryStringKeys.ProductID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(p.ProductID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(p.UrlName)) ? ContentLocale.GetValue(p.Name) : ContentLocale.GetValue(p.UrlName))));

                    if (category != null)
                    {
                        queryStringKeys.Add(Global.QueryStringKeys.CategoryID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(category.CategoryID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(category.UrlName)) ? ContentLocale.GetValue(category.Name) : ContentLocale.GetValue(category.UrlName))));
                    }
                    else if (manufacturer != null)
                    {
                        queryStringKeys.Add(Global.QueryStringKeys.ManufacturerID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(manufacturer.ManufacturerID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(manufacturer.UrlName)) ? ContentLocale.GetValue(manufacturer.Name) : ContentLocale.GetValue(manufacturer.UrlName))));
                    }
                    else if (distributor != null)
                    {
                        queryStringKeys.Add(Global.QueryStringKeys.DistributorID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(distributor.DistributorID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(distributor.UrlName)) ? ContentLocale.GetValue(distributor.Name) : ContentLocale.GetValue(distributor.UrlName))));
                    }

                    // A non-empty ProductDetailUrl is parsed as a tab ID and localized, so a
                    // product can link to its own detail tab. Otherwise the default detail tab is
                    // used, and a non-numeric value makes int.Parse throw.
                    detailDataRow["NavigateUrl"] = Globals.NavigateURL(string.IsNullOrEmpty(p.ProductDetailUrl) ? productDetailTabID : Util.GetLocalizedTabID(int.Parse(p.ProductDetailUrl), base.PortalId), "", queryStringKeys.ToArray());
                    detailDataRow["MoreInformationNavigateUrl"] = detailDataRow["NavigateUrl"];
                    // The summary is HTML-decoded like the descriptions, so stored encoded markup
                    // renders.
                    detailDataRow["Summary"] = Server.HtmlDecode(ContentLocale.GetValue(p.Summary));

                    // Obtain product parts for product variant

                    List<ProductPart> productParts = new List<ProductPart>();

                    // Gathers the selected parts of every component of the chosen variant. A
                    // variant without components yields an empty list.
                    productComponentLookup[v.ProductVariantID].ToList().ForEach(productComponent => productParts.AddRange(productPartLookup[productComponent.ProductComponentID]));

                    // Find pricing

                    v.Combine(productParts);

                    // Combine is called before pricing. The variant is priced at its
                    // DefaultQuantity and each part at its own quantity times that, so a part
                    // quantity of 3 on a default quantity of 2 is priced for 6.
                    CartController.Instance.CalculateProduct(v, null, v.DefaultQuantity, null, null, null, UserInfo, Request.UserHostAddress, PortalId);

                    productParts.ForEach(productPart => CartController.Instance.CalculateProduct(productPart.ProductVariant, productPart, productPart.Quantity * v.DefaultQuantity, null, null, null, UserInfo, Request.UserHostAddress, PortalId));

                    // Tax is estimated against the portal's default country only when prices
                    // display with tax included. It runs for the variant and once for each
                    // distinct combined variant, and the with-tax fields used below are read only
                    // in that mode.
                    if (Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax)
                    {
                        taxClassController.EstimateProductTax(p, v, null, null, null, PortalId, defaultCountryCode, UserInfo, SalesOrderOriginType.Web);

                        v.CombinedProductVariants.Distinct().ToList().ForEach(combinedVariant => taxClassController.EstimateProductTax(combinedVariant.Product, combinedVariant, null, null, null, PortalId, defaultCountryCode, UserInfo, SalesOrderOriginType.Web));
                    }

                    // The review row shows only when reviews are active and the product allows
                    // them.
                    if (Configuration.ProductReviewsActive && p.AllowProductReview)
                    {
                        detailDataRow["ProductReviewRow"] = true;
                        // The average is rounded to a whole rating with System.Math.Round's default
                        // banker's rounding: 3.5 becomes 4 but 2.5 becomes 2. Products with no
                        // reviews get 0.
                        detailDataRow["Rating"] = productReviews.Where(pr => pr.Key == p.ProductID).Any() ? System.Math.Round(productReviews.Where(pr => pr.Key == p.ProductID).FirstOrDefault().Value) : 0;
                    }
                    else
                    {
                        detailDataRow["ProductReviewRow"] = false;
                        detailDataRow["Rating"] = 0;
                    }

                    // Product price

                    if (v.CombinedPromotionPrice != null)
                    {
                        // With a promotion, the formatted promotion price is shown, passing the
                        // tax-inclusive amount as well in that display mode.
                        detailDataRow["ShowProductPromotionPriceRow"] = true;
                        detailDataRow["ProductPromotionPrice"] = Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax ? CurrencyController.Instance.FormatCurrency(base.PortalId, v.CombinedPromotionPrice, v.CombinedPromotionPriceWithTax) : CurrencyController.Instance.FormatCurrency(base.PortalId, v.CombinedPromotionPrice);
                        detailDataRow["ProductDiscountPriceRow"] = true;
                        // Price is the numeric, currency-converted value that the cost
                        // sorts and the product filter use. When a promotion exists, the
                        // promotion price drives them rather than the regular price.
                        detailDataRow["Price"] = Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax ? CurrencyController.Instance.ConvertToCurrencyFromPrimary(base.PortalId, (decimal)v.CombinedPromotionPriceWithTax) : CurrencyController.Instance.ConvertToCurrencyFromPrimary(base.PortalId, (decimal)v.CombinedPromotionPrice);
                    }
                    else
                    {
                        // Without a promotion, Price falls back to the combined regular price,
                        // converted from the primary currency.
                        detailDataRow["ShowProductPromotionPriceRow"] = false;
                        detailDataRow["ProductPromotionPrice"] = "";
                        detailDataRow["ProductDiscountPriceRow"] = "";
                        detailDataRow["Price"] = Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax ? CurrencyController.Instance.ConvertToCurrencyFromPrimary(base.PortalId, v.CombinedPriceWithTax) : CurrencyController.Instance.ConvertToCurrencyFromPrimary(base.PortalId, (decimal)v.CombinedPrice);
                    }

                    // Product MSRP

                    if (v.CombinedMSRP != null)
                    {
                        // The MSRP row shows only when a combined MSRP exists.
                        detailDataRow["ProductPricingMSRPRow"] = true;
                        detailDataRow["ProductPricingMSRP"] = Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax ? CurrencyController.Instance.FormatCurrency(base.PortalId, v.CombinedMSRP, v.CombinedMSRPWithTax) : CurrencyController.Instance.FormatCurrency(base.PortalId, v.CombinedMSRP);
                    }
                    else
                    {
                        detailDataRow["ProductPricingMSRPRow"] = false;
                        detailDataRow["ProductPricingMSRP"] = "";
                    }

                    // Pricing starts visible here. The product and configuration flags at the end
                    // of the loop may hide it.
                    detailDataRow["ProductPricingRow"] = true;
                    detailDataRow["ProductPricing"] = Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax ? CurrencyController.Instance.FormatCurrency(base.PortalId, v.CombinedPrice, v.CombinedPriceWithTax) : CurrencyController.Instance.FormatCurrency(base.PortalId, v.CombinedPrice);

                    // An interval of 0 leaves the recurring text empty. An interval of 1 passes an
                    // empty count, so only the localized type name fills the format, while an
                    // interval of 3 passes "3" with the type name.
                    if (v.RecurringInterval == 0)
                        detailDataRow["ProductRecurring"] = "";
                    else
                        detailDataRow["ProductRecurring"] = string.Format(Localization.GetString(Global.LocalizedStrings.Format_RecurringInterval, Global.FilePaths.LocalSharedResourceFile), (v.RecurringInterval == 1 ? "" : v.RecurringInterval.ToString()), Localization.GetString(v.RecurringIntervalType.ToString(), Global.FilePaths.LocalRecurringIntervalTypeResourceFile));

                    // Recurring interval for promotion and regular price

                    detailDataRow["ProductPromotionPriceOrRecurring"] = detailDataRow["ProductRecurring"];
                    // The promotion and regular price columns reuse the single recurring text.
                    detailDataRow["ProductPriceOrRecurring"] = detailDataRow["ProductRecurring"];

                    // Savings

                    if (v.CombinedSavings > 0)
                    {
                        // Percent savings are fractions turned into whole percents rounded up:
                        // 0.123 becomes 12.3 and then 13%.
                        if (Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax)
                            detailDataRow["ProductDiscount"] = CurrencyController.Instance.FormatCurrency(base.PortalId, v.CombinedSavingsWithTax) + " (" + System.Math.Ceiling(v.CombinedPercentSavingsWithTax * 100) + "%)";
                        else
                            detailDataRow["ProductDiscount"] = CurrencyController.Instance.FormatCurrency(base.PortalId, v.CombinedSavings) + " (" + System.Math.Ceiling(v.CombinedPercentSavings * 100) + "%)";

                        // The raw savings amount feeds the discount sorts. Rows without savings
                        // leave this column empty.
                        detailDataRow["ProductDiscountValue"] = Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax ? (decimal)v.CombinedSavingsWithTax : (decimal)v.CombinedSavings;
                        detailDataRow["ProductDiscountRow"] = true;
                    }
                    else
                    {
                        detailDataRow["ProductDiscount"] = "";
                        detailDataRow["ProductDiscountRow"] = false;
                    }

                    // Price text

                    if (!string.IsNullOrEmpty(ContentLocale.GetValue(v.PriceText)))
                    {
                        // A non-empty localized PriceText replaces the formatted price and hides
                        // MSRP and savings, whatever was computed above.
                        detailDataRow["ProductPricing"] = ContentLocale.GetValue(v.PriceText);
                        detailDataRow["ProductDiscountPriceRow"] = true;
                        detailDataRow["ProductPricingMSRPRow"] = false;
                        detailDataRow["ProductDiscountRow"] = false;
                        detailDataRow["ProductPricingMSRP"] = "";
                    }

                    // Quantity

                    detailDataRow["QuantityMinOrderQuantity2"] = 1;
                    // These defaults hold when the variant sets no limits or ordering is not
                    // offered: minimum 1, maximum 10, and the quantity marked as variable.
                    detailDataRow["QuantityVariesText"] = true;
                    detailDataRow["QuantityMinOrderQuantity"] = "1";
                    detailDataRow["QuantityMaxOrderQuantity"] = "10";

                    // Ordering controls are offered only when the product allows internet orders,
                    // the dynamic form codes of both product and variant have type None, and the
                    // variant uses the regular inventory unit type.
                    if (p.AllowInternetOrder && new Code(p.DynamicFormCode).Type == CodeType.None && new Code(v.DynamicFormCode).Type == CodeType.None && v.InventoryUnitType == Global.ProductInventoryUnitTypes.Regular)
                    {
                        detailDataRow["QuantityRow"] = true;
                        detailDataRow["AddToCartRow"] = true;
                        detailDataRow["BuyNowRow"] = true;

                        // A variant minimum replaces the default in both the text and the numeric
                        // minimum columns.
                        if (v.MinOrderQuantity != null)
                        {
                            detailDataRow["QuantityMinOrderQuantity"] = v.MinOrderQuantity.ToString();
                            detailDataRow["QuantityMinOrderQuantity2"] = v.MinOrderQuantity;
                        }

                        if (v.MaxOrderQuantity != null) detailDataRow["QuantityMaxOrderQuantity"] = v.MaxOrderQuantity.ToString();

                        // The varies text is hidden only when a minimum exists and equals the
                        // maximum.
                        if (v.MinOrderQuantity != null && v.MaxOrderQuantity == v.MinOrderQuantity) detailDataRow["QuantityVariesText"] = false;
                        else detailDataRow["QuantityVariesText"] = true;

                        // Stock starts as the variant's own inventory. When that is null, stock is
                        // derived from the parts below.
                        int? productVariantQuantityStock = v.Inventory;
                        int? tempProductVariantQuantityStock;

                        if (productVariantQuantityStock == null)
                        {
                            foreach (ProductComponent pc in productComponentLookup[v.ProductVariantID])
                            {
                                foreach (ProductPart pp in productPartLookup[pc.ProductComponentID])
                                {
                                    // Parts count only when their variant tracks inventory and its
                                    // InventoryEmptyBehavior is not 3. Each part gives the number
                                    // of minimum-quantity lots its stock allows, and the smallest
                                    // wins: inventory 10 with minimum 3 gives 3, inventory 7 with
                                    // minimum 1 gives 7, so stock is 3. A part without a minimum
                                    // counts as 1.
                                    if (pp.ProductVariant.Inventory != null && pp.ProductVariant.InventoryEmptyBehavior != 3)
                                    {
                                        int productPartMinimumOrderQuantity = pp.MinOrderQuantity == null ? 1 : (int)pp.MinOrderQuantity;

                                        tempProductVariantQuantityStock = (int)System.Math.Floor((decimal)pp.ProductVariant.Inventory / productPartMinimumOrderQuantity);

                                        if (productVariantQuantityStock != null)
                                        {
                                            if (tempProductVariantQuantityStock < productVariantQuantityStock) productVariantQuantityStock = tempProductVariantQuantityStock;
                                        }
                                        else
                                        {
                                            productVariantQuantityStock = tempProductVariantQuantityStock;
                                        }
                                    }
                                }
                            }
                        }

                        // Stock must cover the variant's default quantity for ordering to be
                        // offered.
                        int productQuantity = (int)v.DefaultQuantity;

                        // Null stock never blocks ordering. Stock that covers the default quantity
                        // allows ordering and caps the maximum at the stock, replacing any variant
                        // maximum: stock 5 with a default of 1 sets the maximum to 5. Stock below
                        // the default hides both buttons but keeps the quantity row.
                        if (productVariantQuantityStock == null)
                        {
                            detailDataRow["AddToCartRow"] = true;
                            detailDataRow["BuyNowRow"] = true;
                        }
                        else if (productVariantQuantityStock != null && productVariantQuantityStock >= productQuantity)
                        {
                            detailDataRow["AddToCartRow"] = true;
                            detailDataRow["BuyNowRow"] = true;
                            detailDataRow["QuantityMaxOrderQuantity"] = productVariantQuantityStock.ToString();
                        }
                        else
                        {
                            detailDataRow["AddToCartRow"] = false;
                            detailDataRow["BuyNowRow"] = false;
                        }
                    }
                    else
                    {
                        // When ordering is not offered, all three controls are off and the
                        // quantity defaults stay in the row.
                        detailDataRow["QuantityRow"] = false;
                        detailDataRow["AddToCartRow"] = false;
                        detailDataRow["BuyNowRow"] = false;
                    }

                    // Each computed flag is ANDed with the product's own show setting and the
                    // matching list configuration setting, so either one can hide it.
                    // SeeDetailsRow depends only on those two settings. The bool casts hold
                    // because these columns are typed bool.
                    detailDataRow["ProductPricingRow"] = (bool)detailDataRow["ProductPricingRow"] && p.ShowPrice && Configuration.ProductListPriceShow;
                    detailDataRow["ShowProductPromotionPriceRow"] = (bool)detailDataRow["ShowProductPromotionPriceRow"] && p.ShowPrice && Configuration.ProductListPriceShow;
                    detailDataRow["ProductDiscountRow"] = (bool)detailDataRow["ProductDiscountRow"] && p.ShowSavings && Configuration.ProductListSavingsShow;
                    detailDataRow["ProductPricingMSRPRow"] = (bool)detailDataRow["ProductPricingMSRPRow"] && p.ShowMSRP && Configuration.ProductListMSRPShow;
                    detailDataRow["QuantityRow"] = (bool)detailDataRow["QuantityRow"] && p.ShowQuantity && Configuration.ProductListQuantityShow;
                    detailDataRow["SeeDetailsRow"] = p.ShowSeeDetails && Configuration.ProductListSeeDetailsShow;
                    detailDataRow["AddToCartRow"] = (bool)detailDataRow["AddToCartRow"] && p.ShowAddToCart && Configuration.ProductListAddToCartShow;
                    detailDataRow["BuyNowRow"] = (bool)detailDataRow["BuyNowRow"] && p.ShowBuyNow && Configuration.ProductListBuyNowShow;

                    // Rows are added in product order, which is the order kept when no sort
                    // applies.
                    dataTable.Rows.Add(detailDataRow);
                }
            }

            // For natural sort, names are sorted with AlphanumericComparer, and each row's
            // SortOrder becomes the index of the first equal name in that sorted array. Rows with
            // duplicate names therefore share a SortOrder, and null names count as empty strings.
            if (Configuration.ProductListSortNaturalActive)
            {
                // Set up row sort array - natural sort

                string[] rowSortArray = dataTable.Rows.Cast<DataRow>().Select(c => { if (!c.IsNull("Name")) return (string)c["Name"]; else return ""; }).ToArray();

                Array.Sort(rowSortArray, new AlphanumericComparer());

                // Add a row sort column

                foreach (DataRow dr in dataTable.Rows)
                {
                    // Array.FindIndex scans the sorted array from the start for every row.
                    dr["SortOrder"] = Array.FindIndex(rowSortArray, s => s == (dr.IsNull("Name") ? "" : (string)dr["Name"]));
                }
            }

            // Sort datatable

            string pageViewDisplayOrder = string.IsNullOrEmpty(Request.QueryString[Global.QueryStringKeys.PageViewDisplayOrder]) ? PageViewDisplayOrderDropDownList.SelectedValue : Request.QueryString[Global.QueryStringKeys.PageViewDisplayOrder];

            // A query string order wins over the dropdown. Default and Alphabetical both use
            // SortOrder when natural sort is on; otherwise Default sorts by DisplayOrder and then
            // Name. Latest breaks ties on equal dates by DisplayOrder. An unrecognized value sets
            // no sort and keeps the build order.
            if (pageViewDisplayOrder == "Latest") dataTable.DefaultView.Sort = "CreateDate Desc, DisplayOrder Asc";
            else if (pageViewDisplayOrder == "Default")
            {
                if (Configuration.ProductListSortNaturalActive) dataTable.DefaultView.Sort = "SortOrder Asc";
                else dataTable.DefaultView.Sort = "DisplayOrder Asc, Name Asc";
            }
            else if (pageViewDisplayOrder == "Alphabetical")
            {
                if (Configuration.ProductListSortNaturalActive) dataTable.DefaultView.Sort = "SortOrder Asc";
                else dataTable.DefaultView.Sort = "Name Asc";
            }
            else if (pageViewDisplayOrder == "Rating") dataTable.DefaultView.Sort = "Rating Desc";
            else if (pageViewDisplayOrder == "LowestToHighestCost") dataTable.DefaultView.Sort = "Price Asc";
            else if (pageViewDisplayOrder == "HighestToLowestCost") dataTable.DefaultView.Sort = "Price Desc";
            else if (pageViewDisplayOrder == "LowestToHighestDiscount") dataTable.DefaultView.Sort = "ProductDiscountValue Asc";
            else if (pageViewDisplayOrder == "HighestToLowestDiscount") dataTable.DefaultView.Sort = "ProductDiscountValue Desc";

            // Convert to table for sort

            dataTable = dataTable.DefaultView.ToTable();

            // Add event arguments and send to module communication service

            ModuleCommunicationEventArgs moduleCommunicationEventArgs = new ModuleCommunicationEventArgs();

            // The sorted copy is routed through the grandparent control, which the cast requires
            // to be the product list module view. Sender and Target are module definition names.
            moduleCommunicationEventArgs.Sender = Global.ModuleDefinitionNames.ProductList;
            moduleCommunicationEventArgs.Target = Global.ModuleDefinitionNames.ProductFilter;
            // The filter module receives the full sorted table, before the edition and
            // ProductListResultsMax limits are applied.
            moduleCommunicationEventArgs.Value = dataTable;

            ((Fenrotor.Dnn.SolmeTec.ViewSolmeTecProductList)this.Parent.Parent).RouteInterModuleCommunication(this, moduleCommunicationEventArgs);

            // Check license for product limit - 10 products displayed for edition one

            LicenseSet licenseSet = (LicenseSet)new DnnLicenseProvider().GetLicense(System.ComponentModel.LicenseManager.CurrentContext, GetType(), new LicenseControl(Global.Tokens.PublicKey, GetPortalModuleContext(this)), true);

            // Edition names are compared case-insensitively.
            List<ApplicationLicense> applicationLicenses = licenseSet.ApplicationLicenses;

            // Any license of edition "one" caps the list at 10 rows; otherwise the configured
            // maximum applies. For example, 25 rows with a maximum of 20 keep the first 20 in
            // sorted order. The count checks mean Take never runs on an empty table, where
            // CopyToDataTable throws.
            if (applicationLicenses.Exists(c => c.Edition.ToLower() == "one"))
            {
                if (dataTable.Rows.Count > 10) dataTable = dataTable.DefaultView.ToTable().Rows.Cast<DataRow>().Take(10).CopyToDataTable();
            }
            else if (dataTable.Rows.Count > Configuration.ProductListResultsMax)
            {
                dataTable = dataTable.DefaultView.ToTable().Rows.Cast<DataRow>().Take(Configuration.ProductListResultsMax).CopyToDataTable();
            }

            // Hide pagers if there are no rows to display

            if (dataTable.Rows.Count == 0)
            {
                // Both pagers are hidden when no rows remain and shown otherwise.
                ProductListDataPager.Visible = false;
                FooterProductListDataPager.Visible = false;
            }
            else
            {
                ProductListDataPager.Visible = true;
                FooterProductListDataPager.Visible = true;
            }

            // Bind data

            ProductListListView.DataSource = dataTable;
            // Binding follows the page properties set in Page_Load, so the ListView shows the
            // requested page of this table.
            ProductListListView.DataBind();
        }

        /// <summary>
        /// The title starts as the portal name, and each bread crumb wraps it with the localized
        /// page title format, using the crumb's Title or, when that is empty, its localized tab
        /// name. If the format were "{0} &gt; {1}", crumbs Tools then Drills would give "Portal
        /// &gt; Tools &gt; Drills".
        /// </summary>
        private void Page_PreRender(object sender, EventArgs e)
        {
            // Update page title

            Page.Header.Title = PortalSettings.PortalName;

            // The format is read once and applied to every crumb, so the last crumb ends up
            // outermost.
            string pageTitleFormat = Localization.GetString(Global.LocalizedStrings.Format_PageTitle, Global.FilePaths.LocalSharedResourceFile);

            foreach (TabInfo breadCrumb in PortalSettings.ActiveTab.BreadCrumbs) Page.Header.Title = string.Format(pageTitleFormat, Page.Header.Title, (string.IsNullOrEmpty(breadCrumb.Title) ? breadCrumb.LocalizedTabName : breadCrumb.Title));

            // Update manufacturer information

            if (manufacturer != null)
            {
                // Update keywords

                if (!string.IsNullOrEmpty(ContentLocale.GetValue(manufacturer.MetaKeywords)))
                {
                    // The keywords meta tag is found by ID on the page and added to the header
                    // when absent. Existing content gets a comma before these keywords, so
                    // manufacturer, distributor and category keywords accumulate in that order.
                    HtmlMeta metaKeywords = (HtmlMeta)Page.FindControl("KeywordsMetaTag");

                    if (metaKeywords == null)
                    {
                        metaKeywords = new HtmlMeta { ID = "KeywordsMetaTag", Name = "Keywords", Content = "" };

                        Page.Header.Controls.Add(metaKeywords);
                    }

                    if (!string.IsNullOrEmpty(metaKeywords.Content)) metaKeywords.Content += ",";

                    metaKeywords.Content += ContentLocale.GetValue(manufacturer.MetaKeywords);
                    metaKeywords.Visible = true;
                }

                // Update description

                string manufacturerDescription = ContentLocale.GetValue(manufacturer.MetaDescription);

                // Without a meta description, the HTML-stripped description is used instead.
                if (string.IsNullOrEmpty(manufacturerDescription)) manufacturerDescription = StringConvert.StripHtml(ContentLocale.GetValue(manufacturer.Description));

                if (!string.IsNullOrEmpty(manufacturerDescription))
                {
                    HtmlMeta metaDescription = (HtmlMeta)Page.FindControl("DescriptionMetaTag");

                    if (metaDescription == null)
                    {
                        metaDescription = new HtmlMeta { ID = "DescriptionMetaTag", Name = "Description", Content = "" };

                        Page.Header.Controls.Add(metaDescription);
                    }

                    // Descriptions from several entities are joined with a single space.
                    if (!string.IsNullOrEmpty(metaDescription.Content)) metaDescription.Content += " ";

                    metaDescription.Content += manufacturerDescription;
                    metaDescription.Visible = true;
                }

                // The container's ManufacturerLabel is preferred, with TitleLabel as the fallback.
                // When the manufacturer, distributor and category are all set, a shared TitleLabel
                // ends with the category name because that block runs last.
                Control control = Fenrotor.Web.UI.WebControls.Util.FindControlRecursiveByMatchingType<Label>(((StorefrontPortalModuleBase)this.Parent.Parent).ContainerControl, "ManufacturerLabel") ?? Fenrotor.Web.UI.WebControls.Util.FindControlRecursiveByMatchingType<Label>(((StorefrontPortalModuleBase)this.Parent.Parent).ContainerControl, "TitleLabel");

                if (control != null && control is Label)
                {
                    ((Label)control).Text = ContentLocale.GetValue(manufacturer.Name);
                }
            }

            // Update distributor information

            if (distributor != null)
            {
                // Update keywords

                if (!string.IsNullOrEmpty(ContentLocale.GetValue(distributor.MetaKeywords)))
                {
                    // Repeats the manufacturer's keyword, description and label steps using the
                    // distributor's fields and DistributorLabel.
                    HtmlMeta metaKeywords = (HtmlMeta)Page.FindControl("KeywordsMetaTag");

                    if (metaKeywords == null)
                    {
                        metaKeywords = new HtmlMeta { ID = "KeywordsMetaTag", Name = "Keywords", Content = "" };

                        Page.Header.Controls.Add(metaKeywords);
                    }

                    if (!string.IsNullOrEmpty(metaKeywords.Content)) metaKeywords.Content += ",";

                    metaKeywords.Content += ContentLocale.GetValue(distributor.MetaKeywords);
                    metaKeywords.Visible = true;
                }

                // Update description

                string distributorDescription = ContentLocale.GetValue(distributor.MetaDescription);

                // Uses the same fallback to the HTML-stripped description as the manufacturer
                // block.
                if (string.IsNullOrEmpty(distributorDescription)) distributorDescription = StringConvert.StripHtml(ContentLocale.GetValue(distributor.Description));

                if (!string.IsNullOrEmpty(distributorDescription))
                {
                    HtmlMeta metaDescription = (HtmlMeta)Page.FindControl("DescriptionMetaTag");

                    if (metaDescription == null)
                    {
                        metaDescription = new HtmlMeta { ID = "DescriptionMetaTag", Name = "Description", Content = "" };

                        Page.Header.Controls.Add(metaDescription);
                    }

                    if (!string.IsNullOrEmpty(metaDescription.Content)) metaDescription.Content += " ";

                    metaDescription.Content += distributorDescription;
                    metaDescription.Visible = true;
                }

                Control control = Fenrotor.Web.UI.WebControls.Util.FindControlRecursiveByMatchingType<Label>(((StorefrontPortalModuleBase)this.Parent.Parent).ContainerControl, "DistributorLabel") ?? Fenrotor.Web.UI.WebControls.Util.FindControlRecursiveByMatchingType<Label>(((StorefrontPortalModuleBase)this.Parent.Parent).ContainerControl, "TitleLabel");

                if (control != null && control is Label)
                {
                    ((Label)control).Text = ContentLocale.GetValue(distributor.Name);
                }
            }

            // Update category information

            if (category != null)
            {
                // Update keywords

                if (!string.IsNullOrEmpty(ContentLocale.GetValue(category.MetaKeywords)))
                {
                    // Repeats the same steps using the category's fields and CategoryLabel.
                    HtmlMeta metaKeywords = (HtmlMeta)Page.FindControl("KeywordsMetaTag");

                    if (metaKeywords == null)
                    {
                        metaKeywords = new HtmlMeta { ID = "KeywordsMetaTag", Name = "Keywords", Content = "" };

                        Page.Header.Controls.Add(metaKeywords);
                    }

                    if (!string.IsNullOrEmpty(metaKeywords.Content)) metaKeywords.Content += ",";

                    metaKeywords.Content += ContentLocale.GetValue(category.MetaKeywords);
                    metaKeywords.Visible = true;
                }

                // Update description

                string categoryDescription = ContentLocale.GetValue(category.MetaDescription);

                if (string.IsNullOrEmpty(categoryDescription)) categoryDescription = StringConvert.StripHtml(ContentLocale.GetValue(category.Description));

                if (!string.IsNullOrEmpty(categoryDescription))
                {
                    HtmlMeta metaDescription = (HtmlMeta)Page.FindControl("DescriptionMetaTag");

                    if (metaDescription == null)
                    {
                        metaDescription = new HtmlMeta { ID = "DescriptionMetaTag", Name = "Description", Content = "" };

                        Page.Header.Controls.Add(metaDescription);
                    }

                    if (!string.IsNullOrEmpty(metaDescription.Content)) metaDescription.Content += " ";

                    metaDescription.Content += categoryDescription;
                    metaDescription.Visible = true;
                }

                Control control = Fenrotor.Web.UI.WebControls.Util.FindControlRecursiveByMatchingType<Label>(((StorefrontPortalModuleBase)this.Parent.Parent).ContainerControl, "CategoryLabel") ?? Fenrotor.Web.UI.WebControls.Util.FindControlRecursiveByMatchingType<Label>(((StorefrontPortalModuleBase)this.Parent.Parent).ContainerControl, "TitleLabel");

                if (control != null && control is Label)
                {
                    ((Label)control).Text = ContentLocale.GetValue(category.Name);
                }
            }
        }

        /// <summary>
        /// Keeps both pagers on the same start row and page size when the ListView pages, without
        /// rebinding here.
        /// </summary>
        protected void ProductListListView_PagePropertiesChanging(object sender, PagePropertiesChangingEventArgs e)
        {
            // Repopulate list data pager custom controls from page view properties

            ProductListDataPager.SetPageProperties(e.StartRowIndex, e.MaximumRows, false);
            FooterProductListDataPager.SetPageProperties(e.StartRowIndex, e.MaximumRows, false);
        }

        /// <summary>
        /// Shared PreRender handler. The pager that raised it comes from sender, so each pager's
        /// links are rewritten.
        /// </summary>
        protected void ProductListDataPager_PreRender(object sender, EventArgs e)
        {
            // Customize hyperlink text while retaining maximum rows and dynamic URL controls data pager link URLs

            FindAndReplaceHyperLink(((DataPager)sender).Controls);
        }

        /// <summary>
        /// Recursively find and replace all custom hyperlinks in a data pager
        /// </summary>
        /// <param name="c">Parent control collection</param>
        private void FindAndReplaceHyperLink(ControlCollection c)
        {
            // A null collection ends the recursion.
            if (c == null) return;

            // Iterate data pager control collection

            foreach (Control control in c)
            {
                // Found a hyperlink

                if (control.GetType() == typeof(HyperLink))
                {
                    // Only controls whose type is exactly HyperLink are rewritten. Other controls,
                    // subclasses included, are searched for children instead, and a matched
                    // hyperlink's own children are not visited.
                    HyperLink hyperLink = (HyperLink)control;

                    // Customize hyperlink display text

                    if (hyperLink.Text == "&gt;&gt;")
                    {
                        // The pager's encoded next and previous arrow texts are replaced by
                        // localized texts from this control's resource file.
                        hyperLink.Text = Localization.GetString("NextHyperLink.Text", base.LocalResourceFile);
                    }
                    else if (hyperLink.Text == "&lt;&lt;")
                    {
                        hyperLink.Text = Localization.GetString("PreviousHyperLink.Text", base.LocalResourceFile);
                    }

                    // Replace hyperlink navigation url with control parameter key url values

                    if (hyperLink.NavigateUrl.IndexOf("?") >= 0)
                    {
                        // The query part of the pager URL, from the question mark on, is parsed
                        // into key and value pairs.
                        NameValueCollection nameValuePairs = HttpUtility.ParseQueryString(hyperLink.NavigateUrl.Substring(hyperLink.NavigateUrl.IndexOf("?")));

                        List<string> queryStringKeys = new List<string>();

                        foreach (string key in nameValuePairs.AllKeys)
                        {
                            // tabid and language are dropped, compared case-insensitively. Every
                            // other pair, including the page number the pager wrote, is re-encoded
                            // for the rebuilt URL.
                            if (key != null && key.ToLower() != "tabid" && key.ToLower() != "language")
                            {
                                queryStringKeys.Add(HttpUtility.UrlEncode(key) + "=" + HttpUtility.UrlEncode(nameValuePairs[key]));
                            }
                        }

                        // NavigateURL with no tab name rebuilds the link on the current tab with
                        // the kept pairs.
                        hyperLink.NavigateUrl = Globals.NavigateURL("", queryStringKeys.ToArray());
                    }
                }
                else
                {
                    // Search child controls

                    FindAndReplaceHyperLink(control.Controls);
                }
            }
        }

        protected void ProductListListView_ItemDataBound(object sender, ListViewItemEventArgs e)
        {
            // Header, footer and separator items are skipped. Each data item template must hold
            // these three LabelControls, or setting Text on a missing one throws.
            if (e.Item.ItemType == ListViewItemType.DataItem)
            {
                ((LabelControl)e.Item.FindControl("ProductListItem_ProductPricingLabel")).Text = Localization.GetString("ProductListItem.ProductPricingLabel.Text", base.LocalResourceFile);
                ((LabelControl)e.Item.FindControl("ProductListItem_ProductQuantityLabel")).Text = Localization.GetString("ProductListItem.ProductQuantityLabel.Text", base.LocalResourceFile);
                ((LabelControl)e.Item.FindControl("ProductListItem_ProductComparisonLabel")).Text = Localization.GetString("ProductListItem.ProductComparisonLabel.Text", base.LocalResourceFile);
            }
        }

        /// <summary>
        /// Rebuilds the current query string without tabid, language, the page number and the old
        /// display order, then appends the new order and redirects. Dropping the page number
        /// returns the user to page 1. Passing false to Redirect lets the page finish instead of
        /// ending the response at once.
        /// </summary>
        protected void PageViewDisplayOrderDropDownList_SelectedIndexChanged(object sender, EventArgs e)
        {
            List<string> parameters = new List<string>();

            foreach (string key in Request.QueryString.AllKeys)
            {
                // The dropped keys are matched case-insensitively for tabid and language but
                // exactly for the module's own keys.
                if (key != null && key.ToLower() != "tabid" && key.ToLower() != "language" && key != Global.QueryStringKeys.PageViewNumber && key != Global.QueryStringKeys.PageViewDisplayOrder)
                {
                    parameters.Add(HttpUtility.UrlEncode(key) + "=" + HttpUtility.UrlEncode(Request.QueryString[key]));
                }
            }

            // Append new parameters

            parameters.Add(Global.QueryStringKeys.PageViewDisplayOrder + "=" + PageViewDisplayOrderDropDownList.SelectedValue);

            Response.Redirect(Globals.NavigateURL("", parameters.ToArray()), false);
        }

        /// <summary>
        /// Uses the same rebuild as the display order handler but replaces the page size, which
        /// Page_Load reads on the next first load.
        /// </summary>
        protected void PageViewSizeDropDownList_SelectedIndexChanged(object sender, EventArgs e)
        {
            List<string> parameters = new List<string>();

            foreach (string key in Request.QueryString.AllKeys)
            {
                if (key != null && key.ToLower() != "tabid" && key.ToLower() != "language" && key != Global.QueryStringKeys.PageViewNumber && key != Global.QueryStringKeys.PageViewSize)
                {
                    parameters.Add(HttpUtility.UrlEncode(key) + "=" + HttpUtility.UrlEncode(Request.QueryString[key]));
                }
            }

            // Append new parameters

            parameters.Add(Global.QueryStringKeys.PageViewSize + "=" + PageViewSizeDropDownList.SelectedValue);

            Response.Redirect(Globals.NavigateURL("", parameters.ToArray()), false);
        }

        /// <summary>
        /// Uses the same rebuild but replaces the view mode key with List or Grid from the
        /// dropdown.
        /// </summary>
        protected void PageViewModeDropDownList_SelectedIndexChanged(object sender, EventArgs e)
        {
            List<string> parameters = new List<string>();

            foreach (string key in Request.QueryString.AllKeys)
            {
                if (key != null && key.ToLower() != "tabid" && key.ToLower() != "language" && key != Global.QueryStringKeys.PageViewNumber && key != Global.QueryStringKeys.PageViewMode)
                {
                    parameters.Add(HttpUtility.UrlEncode(key) + "=" + HttpUtility.UrlEncode(Request.QueryString[key]));
                }
            }

            // Append new parameters

            parameters.Add(Global.QueryStringKeys.PageViewMode + "=" + PageViewModeDropDownList.SelectedValue);

            Response.Redirect(Globals.NavigateURL("", parameters.ToArray()), false);
        }

        /// <summary>
        /// Handles the per-item buttons by redirecting to the product's detail page. The clicked
        /// item's first data key is loaded as a product variant, and its product supplies the
        /// detail tab and URL name. The filter entities set in Page_Init add the same context keys
        /// as the row links.
        /// </summary>
        protected void ProductListListView_ItemCommand(object sender, ListViewCommandEventArgs e)
        {
            // Get selected product

            ProductVariant productVariant = new ProductVariantController().GetProductVariant((int)ProductListListView.DataKeys[((ListViewDataItem)e.Item).DisplayIndex].Values[0]);
            // The product is fetched through the variant's ProductID, so the detail link follows
            // the variant that was bound.
            Product product = new ProductController().GetProduct(productVariant.ProductID);

            // Perform action based on selected command

            if (e.CommandName == "AddToCart" || e.CommandName == "BuyNow")
            {
                // The quantity box's text goes into the ProductVariantQuantity key as entered.
                DnnNumericTextBox radNumericTextBox = (DnnNumericTextBox)e.Item.FindControl("ProductListItem_ProductQuantityDetailsRadNumericTextBox");

                List<string> queryStringKeys = new List<string>();

                queryStringKeys.Add(Global.QueryStringKeys.ProductID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(product.UrlName)) ? ContentLocale.GetValue(product.Name) : ContentLocale.GetValue(product.UrlName))));

                if (category != null)
                {
                    queryStringKeys.Add(Global.QueryStringKeys.CategoryID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(category.CategoryID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(category.UrlName)) ? ContentLocale.GetValue(category.Name) : ContentLocale.GetValue(category.UrlName))));
                }
                else if (manufacturer != null)
                {
                    queryStringKeys.Add(Global.QueryStringKeys.ManufacturerID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(manufacturer.ManufacturerID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(manufacturer.UrlName)) ? ContentLocale.GetValue(manufacturer.Name) : ContentLocale.GetValue(manufacturer.UrlName))));
                }
                else if (distributor != null)
                {
                    queryStringKeys.Add(Global.QueryStringKeys.DistributorID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(distributor.DistributorID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(distributor.UrlName)) ? ContentLocale.GetValue(distributor.Name) : ContentLocale.GetValue(distributor.UrlName))));
                }

                if (e.CommandName == "BuyNow")
                {
                    // Buy now adds its page action, plus an encoded return URL to this list when
                    // add-to-cart-in-place is configured. Add to cart sends only its page action.
                    queryStringKeys.Add(Global.QueryStringKeys.PageAction + "=" + Global.PageActions.BuyNow);

                    // Return url to keep user in the product list

                    if (Configuration.ProductListAddToCartInPlace)
                    {
                        queryStringKeys.Add(Global.QueryStringKeys.ReturnUrl + "=" + Server.UrlEncode(Request.RawUrl));
                    }
                }
                else
                {
                    queryStringKeys.Add(Global.QueryStringKeys.PageAction + "=" + Global.PageActions.AddToCart);
                }

                queryStringKeys.Add(Global.QueryStringKeys.ProductVariantQuantity + "=" + radNumericTextBox.Text);

                // Picks the detail tab the same way the row links do: the product's own tab ID
                // when ProductDetailUrl is set, otherwise the default detail tab.
                Response.Redirect(Globals.NavigateURL(string.IsNullOrEmpty(product.ProductDetailUrl) ? productDetailTabID : Util.GetLocalizedTabID(int.Parse(product.ProductDetailUrl), base.PortalId), "", queryStringKeys.ToArray()), false);
            }
            else if (e.CommandName == "SeeDetails")
            {
                // See details carries only the product and filter context keys, with no page
                // action or quantity.
                List<string> queryStringKeys = new List<string>();

                queryStringKeys.Add(Global.QueryStringKeys.ProductID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(product.UrlName)) ? ContentLocale.GetValue(product.Name) : ContentLocale.GetValue(product.UrlName))));

                if (category != null)
                {
                    queryStringKeys.Add(Global.QueryStringKeys.CategoryID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(category.CategoryID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(category.UrlName)) ? ContentLocale.GetValue(category.Name) : ContentLocale.GetValue(category.UrlName))));
                }
                else if (manufacturer != null)
                {
                    queryStringKeys.Add(Global.QueryStringKeys.ManufacturerID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(manufacturer.ManufacturerID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(manufacturer.UrlName)) ? ContentLocale.GetValue(manufacturer.Name) : ContentLocale.GetValue(manufacturer.UrlName))));
                }
                else if (distributor != null)
                {
                    queryStringKeys.Add(Global.QueryStringKeys.DistributorID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(distributor.DistributorID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(distributor.UrlName)) ? ContentLocale.GetValue(distributor.Name) : ContentLocale.GetValue(distributor.UrlName))));
                }

                Response.Redirect(Globals.NavigateURL(string.IsNullOrEmpty(product.ProductDetailUrl) ? productDetailTabID : Util.GetLocalizedTabID(int.Parse(product.ProductDetailUrl), base.PortalId), "", queryStringKeys.ToArray()), false);
            }
        }
    }
}
