/*
 * Builds and binds a storefront product list that can be scoped to a keyword search, a category, a
 * manufacturer, a distributor, or the whole catalog. Page_Init resolves the scope entities into
 * fields and rewrites the breadcrumb trail. On first load only, Page_Load applies view settings
 * from the query string and calls DataProductListListView. That method fills DataTables, sorts
 * them, sends the table to a filter module, caps the row count and binds the list views.
 * Page_PreRender uses the same fields to set the title, meta tags and heading. Dropdown changes
 * and row commands redirect with rebuilt query strings, and SetProductComparison keeps a
 * per-portal session list of compared variant IDs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DotNetNuke.Common;
using DotNetNuke.Entities.Host;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Modules.Communications;
using DotNetNuke.Entities.Modules.Definitions;
using DotNetNuke.Services.Localization;
using DotNetNuke.Services.Search.Controllers;
using DotNetNuke.Services.Search.Entities;
using DotNetNuke.UI.UserControls;
using DotNetNuke.UI.Utilities;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Collections.Generic;
using Fenrotor.Data.Dnn;
using Fenrotor.Text;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductList.Standard7
{
    [ControlMethodClass("Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductList.Standard.Display")]
    public class Display : StorefrontPortalModuleBase
    {
        #region Protected Fields

        /// <summary>
        /// Set in Page_Init when a category ID comes from the hidden field or the query string, and
        /// null otherwise. When there is no search query, a non-null category takes priority over
        /// manufacturer and distributor for the product query, the description and the scope
        /// parameter added to product links.
        /// </summary>
        protected global::Fenrotor.Business.Fenrotor.SolmeTec.Category category;

        /// <summary>
        /// Set in Page_Init from the hidden field or the manufacturer query key. It scopes the
        /// product list only when there is no search query and no category. Page_PreRender uses it
        /// for metadata whenever it is set.
        /// </summary>
        protected global::Fenrotor.Business.Fenrotor.SolmeTec.Manufacturer manufacturer;

        /// <summary>
        /// Set only from the distributor query key. It is the last scope consulted, after search,
        /// category and manufacturer, when choosing products and link parameters.
        /// </summary>
        protected global::Fenrotor.Business.Fenrotor.SolmeTec.Distributor distributor;

        /// <summary>
        /// Detail tab used for product links and redirects when a product has no ProductDetailUrl
        /// of its own.
        /// </summary>
        protected int productDetailTabID;

        /// <summary>
        /// Tab that breadcrumb and subcategory links point to, so those links reopen a list page
        /// with a new scope parameter.
        /// </summary>
        protected int productListTabID;

        /// <summary>
        /// When this is 0, the comparison checkbox is hidden on every row, whatever the
        /// configuration says.
        /// </summary>
        protected int productComparisonTabID;

        /// <summary>
        /// Resolved once per request in Page_Init and copied into the compareUrl column of rows
        /// that show the comparison checkbox.
        /// </summary>
        protected string productComparisonTabUrl;

        /// <summary>
        /// Category ID that can be set in markup to fix the list's scope. A category ID in the
        /// query string replaces it.
        /// </summary>
        protected HiddenField OverrideCategoryIDHiddenField;

        /// <summary>
        /// Manufacturer ID set in markup. A manufacturer ID in the query string takes precedence.
        /// </summary>
        protected HiddenField OverrideManufacturerIDHiddenField;

        /// <summary>
        /// Receives the HTML-decoded description of whichever scope entity was chosen. It is left
        /// untouched for search results and the unscoped catalog.
        /// </summary>
        protected Literal DescriptionLiteral;

        /// <summary>
        /// Shown only when ProductListSubCategoryShow is on, and bound to a table of the
        /// subcategories the current user may see.
        /// </summary>
        protected ListView SubCategoryListView;

        protected LabelControl PageViewModeLabelControl;

        /// <summary>
        /// When its selected value is the List mode, the product ListView groups one item per row.
        /// Changing it redirects rather than rebinding.
        /// </summary>
        protected DropDownList PageViewModeDropDownList;

        protected LabelControl PageViewDisplayOrderLabelControl;

        /// <summary>
        /// Its value chooses the DefaultView sort, unless the query string supplies a display
        /// order.
        /// </summary>
        protected DropDownList PageViewDisplayOrderDropDownList;

        protected LabelControl PageViewSizeLabelControl;

        /// <summary>
        /// Supplies the default page size, which a page size from the query string overrides.
        /// </summary>
        protected DropDownList PageViewSizeDropDownList;

        /// <summary>
        /// Header pager. It shares its query string field, page size and start row with the footer
        /// pager so both show the same page.
        /// </summary>
        protected DataPager ProductListDataPager;

        /// <summary>
        /// Main product list, bound to the sorted and capped products table. Its first data key per
        /// item is read back as a variant ID in ProductListListView_ItemCommand.
        /// </summary>
        protected ListView ProductListListView;

        /// <summary>
        /// Footer pager, kept in step with ProductListDataPager in Page_Load and
        /// ProductListListView_PagePropertiesChanging.
        /// </summary>
        protected DataPager FooterProductListDataPager;

        #endregion

        #region Event Handlers

		/// <summary>
		/// Runs before Page_Load, so category, manufacturer and distributor are already resolved
		/// when the list is built. The breadcrumb edits here also feed the title loop in
		/// Page_PreRender.
		/// </summary>
		private void Page_Init(object sender, EventArgs e)
		{
            // Lets client script on this page call the [ControlMethod] members, such as
            // SetProductComparison for the compare checkboxes.
            ClientAPI.RegisterControlMethods(this);

            ModuleController mc = new ModuleController();
            
            // The comparison tab ID and URL are computed once here and reused for every product
            // row.
            this.productComparisonTabID = Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.ProductComparison, false);
            this.productComparisonTabUrl = Globals.NavigateURL(this.productComparisonTabID, null);
            
            this.productDetailTabID = Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.ProductDetail, true);
            this.productListTabID = Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.ProductList, true);

            int? manufacturerID = null;

            // The markup value is read first so that a query string ID, parsed next, can replace
            // it. int.Parse throws FormatException on a non-numeric value.
            if (!string.IsNullOrEmpty(this.OverrideManufacturerIDHiddenField.Value))
            {
                manufacturerID = int.Parse(this.OverrideManufacturerIDHiddenField.Value);
            }

            if (!string.IsNullOrEmpty(Util.ParseOptimizedQueryValue(this.Request.QueryString[Global.QueryStringKeys.ManufacturerID])))
            {
                manufacturerID = int.Parse(Util.ParseOptimizedQueryValue(this.Request.QueryString[Global.QueryStringKeys.ManufacturerID]));
            }

            // The last breadcrumb entry is replaced by one for the manufacturer that links back to
            // this list tab filtered by manufacturer. RemoveAt needs at least one existing entry
            // in the trail.
            if (manufacturerID.HasValue)
            {
                ManufacturerController manufacturerController = new ManufacturerController();

                this.manufacturer = manufacturerController.GetManufacturer(manufacturerID.Value);

                this.PortalSettings.ActiveTab.BreadCrumbs.RemoveAt(this.PortalSettings.ActiveTab.BreadCrumbs.Count - 1);

                DotNetNuke.Entities.Tabs.TabInfo breadcrumb = new DotNetNuke.Entities.Tabs.TabInfo();
                breadcrumb.TabID = 1000000;
                breadcrumb.TabName = ContentLocale.GetValue(this.manufacturer.Name);
                breadcrumb.Title = ContentLocale.GetValue(this.manufacturer.PageTitle);
                // The query value is built from the ID plus the localized UrlName, or the
                // localized Name when UrlName localizes to empty. It is URL-encoded so spaces and
                // symbols survive in the link.
                breadcrumb.Url = Globals.NavigateURL(this.productListTabID, null, Global.QueryStringKeys.ManufacturerID + "=" + this.Server.UrlEncode(Util.OptimizeQueryValue(this.manufacturer.ManufacturerID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(this.manufacturer.UrlName)) ? ContentLocale.GetValue(this.manufacturer.Name) : ContentLocale.GetValue(this.manufacturer.UrlName))));
                this.PortalSettings.ActiveTab.BreadCrumbs.Add(breadcrumb);
            }

            int? distributorID = null;

            if (!string.IsNullOrEmpty(Util.ParseOptimizedQueryValue(this.Request.QueryString[Global.QueryStringKeys.DistributorID])))
            {
                distributorID = int.Parse(Util.ParseOptimizedQueryValue(this.Request.QueryString[Global.QueryStringKeys.DistributorID]));
            }

            // Each block removes whatever crumb is last, so their order matters. Example: trail
            // [Home, List] with a manufacturer becomes [Home, M]; if a distributor is also given,
            // the M crumb is replaced and the trail becomes [Home, D].
            if (distributorID.HasValue)
            {
                DistributorController distributorController = new DistributorController();

                this.distributor = distributorController.GetDistributor(distributorID.Value);

                this.PortalSettings.ActiveTab.BreadCrumbs.RemoveAt(this.PortalSettings.ActiveTab.BreadCrumbs.Count - 1);

                DotNetNuke.Entities.Tabs.TabInfo breadcrumb = new DotNetNuke.Entities.Tabs.TabInfo();
                breadcrumb.TabID = 1000000;
                breadcrumb.TabName = ContentLocale.GetValue(this.distributor.Name);
                breadcrumb.Title = ContentLocale.GetValue(this.distributor.PageTitle);
                breadcrumb.Url = Globals.NavigateURL(this.productListTabID, null, Global.QueryStringKeys.DistributorID + "=" + this.Server.UrlEncode(Util.OptimizeQueryValue(this.distributor.DistributorID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(this.distributor.UrlName)) ? ContentLocale.GetValue(this.distributor.Name) : ContentLocale.GetValue(this.distributor.UrlName))));
                this.PortalSettings.ActiveTab.BreadCrumbs.Add(breadcrumb);
            }

            int? categoryID = null;

            // The hidden field is read before the query string, so a category ID in the URL
            // overrides the one set in markup.
            if (!string.IsNullOrEmpty(this.OverrideCategoryIDHiddenField.Value))
            {
                categoryID = int.Parse(this.OverrideCategoryIDHiddenField.Value);
            }

            if (!string.IsNullOrEmpty(Util.ParseOptimizedQueryValue(this.Request.QueryString[Global.QueryStringKeys.CategoryID])))
            {
                categoryID = int.Parse(Util.ParseOptimizedQueryValue(this.Request.QueryString[Global.QueryStringKeys.CategoryID]));
            }

            if (categoryID.HasValue)
            {
                CategoryController categoryController = new CategoryController();

                // With caching on, the category is looked up in the cached sorted list, and
                // FirstOrDefault yields null for an unknown ID. With caching off, a direct fetch
                // is used.
                if (Host.PerformanceSetting != Globals.PerformanceSettings.NoCaching)
                {
                    this.category = categoryController.GetCachedSortedCategories(this.PortalId).Where(c => c.CategoryID == categoryID.Value).FirstOrDefault();
                }
                else
                {
                    this.category = categoryController.GetCategory(categoryID.Value);
                }

                // The current category is put at index 0 so the reverse loop below adds it last,
                // making it the end of the trail after the ancestors.
                List<global::Fenrotor.Business.Fenrotor.SolmeTec.Category> ancestorCategories = categoryController.GetAncestorCategories(this.category.CategoryID);
                ancestorCategories.Insert(0, this.category);

                // Only one crumb is removed. That may be a manufacturer or distributor crumb added
                // above. Example: [Home, M] with a category C whose single ancestor is A becomes
                // [Home, A, C].
                this.PortalSettings.ActiveTab.BreadCrumbs.RemoveAt(this.PortalSettings.ActiveTab.BreadCrumbs.Count - 1);

                // The loop walks from the last index down to 0, and each crumb gets a TabID offset
                // by its index. Entry 0, the current category, is appended last.
                for (int i = ancestorCategories.Count - 1; i >= 0; i--)
                {
                    global::Fenrotor.Business.Fenrotor.SolmeTec.Category ancestorCategory = ancestorCategories[i];

                    DotNetNuke.Entities.Tabs.TabInfo breadcrumb = new DotNetNuke.Entities.Tabs.TabInfo();
                    breadcrumb.TabID = 1000000 + i;
                    breadcrumb.TabName = ContentLocale.GetValue(ancestorCategory.Name);
                    breadcrumb.Title = ContentLocale.GetValue(ancestorCategory.PageTitle);
                    breadcrumb.Url = Globals.NavigateURL(this.productListTabID, null, Global.QueryStringKeys.CategoryID + "=" + this.Server.UrlEncode(Util.OptimizeQueryValue(ancestorCategory.CategoryID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(ancestorCategory.UrlName)) ? ContentLocale.GetValue(ancestorCategory.Name) : ContentLocale.GetValue(ancestorCategory.UrlName))));
                    this.PortalSettings.ActiveTab.BreadCrumbs.Add(breadcrumb);
                }
            }

            // Points the resource file at this control's .ascx file name. Without an ID, the file
            // name is appended to the existing path. With an ID, the first occurrence of the ID in
            // the path is replaced by the file name.
            this.LocalResourceFile = this.ID == null ? this.LocalResourceFile + Path.GetFileName(this.AppRelativeVirtualPath) : this.LocalResourceFile.Replace(this.ID, Path.GetFileName(this.AppRelativeVirtualPath));
        }
        
        #endregion

		#region Control Methods

		/// <summary>
		/// Called from client script when a compare checkbox changes. The list is stored per portal
		/// by appending PortalId to the session key, and DataProductListListView reads it back to
		/// pre-tick checkboxes.
		/// </summary>
		[ControlMethod]
		public void SetProductComparison(int productVariantID, bool include)
		{
			List<int> productComparisonProductVariantIDs = (List<int>)SessionStore.GetValue(Global.SessionKeys.ProductComparisonList + this.PortalId);

			// No list exists until the first comparison in this portal's session, so an empty one
			// is started.
			if (productComparisonProductVariantIDs == null)
			{
				productComparisonProductVariantIDs = new List<int>();
			}

			if (include && !productComparisonProductVariantIDs.Contains(productVariantID))
			{
				productComparisonProductVariantIDs.Add(productVariantID);

				// The oldest IDs are dropped first. Example: with a maximum of 4 and [a, b, c, d],
				// adding e gives [a, b, c, d, e], then a is removed, leaving [b, c, d, e].
				while (productComparisonProductVariantIDs.Count > Configuration.ProductComparisonMaxProducts)
				{
					productComparisonProductVariantIDs.RemoveAt(0);
				}
			}
			else
			{
				// Otherwise the ID is removed. List.Remove returns false and changes nothing when
				// the ID is not in the list.
				productComparisonProductVariantIDs.Remove(productVariantID);
            }

            // The list is written back every time, because a newly created list would not
            // otherwise reach the session.
            SessionStore.SetValue(Global.SessionKeys.ProductComparisonList + this.PortalId, productComparisonProductVariantIDs);
		}

		#endregion

        #region Event Handlers

        /// <summary>
        /// Sets up view mode, sort, page size and start row from the query string, then builds the
        /// list. All of this happens on the first request only.
        /// </summary>
        private void Page_Load(object sender, System.EventArgs e)
        {
            // Every dropdown change redirects to a new GET request, so the list is always built on
            // a non-postback request that carries the chosen settings in its query string.
            if (!Page.IsPostBack)
            {
                SessionStore.SetValue(Fenrotor.Business.Fenrotor.SolmeTec.Global.SessionKeys.LastViewedProductListPage, Request.RawUrl);

                if (Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageViewMode] != null)
                {
                    // The query value is lowercased before comparison. Any value other than the
                    // two known modes leaves the dropdown at its markup default.
                    if (Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageViewMode].ToLower() == Fenrotor.Business.Fenrotor.SolmeTec.Global.PageViewModes.List)
                    {
                        this.PageViewModeDropDownList.SelectedValue = Global.PageViewModes.List;
                    }
                    else if (Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageViewMode].ToLower() == Fenrotor.Business.Fenrotor.SolmeTec.Global.PageViewModes.Gallery)
                    {
                        this.PageViewModeDropDownList.SelectedValue = Global.PageViewModes.Gallery;
                    }
                }

                if (this.PageViewModeDropDownList.SelectedValue == Global.PageViewModes.List)
                {
                    // A group size of 1 puts one product per row for list mode. Gallery mode keeps
                    // the group count from markup.
                    this.ProductListListView.GroupItemCount = 1;
                }

                if (!string.IsNullOrEmpty(Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageViewDisplayOrder]))
                {
                    this.PageViewDisplayOrderDropDownList.SelectedValue = Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageViewDisplayOrder];
                }

                // Both pagers read the page number from the same query key, so their links and the
                // start row computed below agree.
                this.ProductListDataPager.QueryStringField = Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageViewNumber;
                this.FooterProductListDataPager.QueryStringField = Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageViewNumber;

                // int.Parse throws FormatException if the dropdown value or the page size query
                // value is not numeric.
                int defaultPageSize = int.Parse(this.PageViewSizeDropDownList.SelectedValue);

                if (!string.IsNullOrEmpty(Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageViewSize]))
                {
                    defaultPageSize = int.Parse(Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageViewSize]);
                    this.PageViewSizeDropDownList.SelectedValue = Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageViewSize];
                }

                this.ProductListDataPager.PageSize = defaultPageSize;
                this.FooterProductListDataPager.PageSize = defaultPageSize;

                int startingRowIndex = 0;

                if (!string.IsNullOrEmpty(Request.QueryString[this.ProductListDataPager.QueryStringField]))
                {
                    // The page number in the query string is 1-based. Example: page 3 with a page
                    // size of 12 gives a start row of (3 - 1) * 12 = 24.
                    startingRowIndex = (int.Parse(Request.QueryString[this.ProductListDataPager.QueryStringField]) - 1) * this.ProductListDataPager.PageSize;
                }

                // Passing false sets the pagers without a data bind. DataProductListListView binds
                // the list right after.
                this.ProductListDataPager.SetPageProperties(startingRowIndex, this.ProductListDataPager.PageSize, false);
                this.FooterProductListDataPager.SetPageProperties(startingRowIndex, this.ProductListDataPager.PageSize, false);

				DataProductListListView();
            }
        }

		/// <summary>
		/// Builds the subcategory table and then the product table. Product scope is chosen in this
		/// order: search query, category, manufacturer, distributor, whole catalog. The rows are
		/// then sorted, sent to the filter module, capped and bound. Relies on the entity fields
		/// set in Page_Init.
		/// </summary>
		private void DataProductListListView()
		{
			List<Product> products = new List<Product>();

			ProductController productController = new ProductController();
            GalleryController galleryController = new GalleryController();

            DataTable subCategoriesDataTable = new DataTable();

            this.SubCategoryListView.Visible = Configuration.ProductListSubCategoryShow;

			if (Configuration.ProductListSubCategoryShow)
			{
                subCategoriesDataTable.Columns.Add("categoryUrl");
                subCategoriesDataTable.Columns.Add("categoryImageUrl");
                subCategoriesDataTable.Columns.Add("categoryAlternateText");
                // categoryWidth is typed Unit so a pixel width can be bound directly. The other
                // columns hold strings or booleans as objects.
                subCategoriesDataTable.Columns.Add("categoryWidth", typeof(Unit));
                subCategoriesDataTable.Columns.Add("visible");
			    subCategoriesDataTable.Columns.Add("categoryName");
                subCategoriesDataTable.Columns.Add("categoryTextUrl");
				
                CategoryController categoryController = new CategoryController();
                
                // Passes the current category's ID, or null when no category is set, to get that
                // level's direct children.
                List<global::Fenrotor.Business.Fenrotor.SolmeTec.Category> subCategories = categoryController.GetCachedPublicShallowChildCategories(this.category == null ? (int?)null : this.category.CategoryID, PortalId).ToList();
                
                // Galleries for all subcategories are fetched in one call, then matched to each
                // subcategory in the loop.
                List<Gallery> categoryGalleries = Host.PerformanceSetting != Globals.PerformanceSettings.NoCaching
                    ? galleryController.GetCachedGalleriesByCategories(PortalId, subCategories.Select(c => c.CategoryID).ToList())
                    : galleryController.GetGalleriesByCategories(subCategories.Select(c => c.CategoryID).ToList()).ToList();

				foreach (global::Fenrotor.Business.Fenrotor.SolmeTec.Category subCategory in subCategories)
				{
                    // Subcategories the current user, IP address and portal may not see are left
                    // out of the table.
                    if (categoryController.IsAvailable(subCategory, this.UserInfo, this.Request.UserHostAddress, this.PortalId))
                    {
                        DataRow subCategoriesDataRow = subCategoriesDataTable.NewRow();
                        subCategoriesDataRow["categoryUrl"] = Globals.NavigateURL(this.productListTabID, null, Global.QueryStringKeys.CategoryID + "=" + this.Server.UrlEncode(Util.OptimizeQueryValue(subCategory.CategoryID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(subCategory.UrlName)) ? ContentLocale.GetValue(subCategory.Name) : ContentLocale.GetValue(subCategory.UrlName))));
                        // Only the first matching gallery is used. Without one, the image is
                        // hidden and its URL and alternate text are empty strings.
                        Gallery w50h50Gallery = categoryGalleries.Where(g => g.CategoryID == subCategory.CategoryID).FirstOrDefault();
                        subCategoriesDataRow["categoryWidth"] = Unit.Pixel(Configuration.GalleryProductsThumbnailWidth);

                        if (w50h50Gallery != null)
                        {
                            subCategoriesDataRow["categoryAlternateText"] = ContentLocale.GetValue(subCategory.Name);
                            // The image is served by a handler URL that carries the portal ID and
                            // the gallery media file path.
                            subCategoriesDataRow["categoryImageUrl"] = "~/DesktopModules/SolmeTec/ProductImage.ashx?portalId=" + this.PortalId + "&upc=galleries/" + ContentLocale.GetValue(w50h50Gallery.MediaFile);
                            subCategoriesDataRow["visible"] = true;
                        }
                        else
                        {
                            subCategoriesDataRow["categoryAlternateText"] = "";
                            subCategoriesDataRow["categoryImageUrl"] = "";
                            subCategoriesDataRow["visible"] = false;
                        }

                        subCategoriesDataRow["categoryName"] = ContentLocale.GetValue(subCategory.Name);
                        // The text link reuses the image link's URL, so both go to the same
                        // filtered list page.
                        subCategoriesDataRow["categoryTextUrl"] = subCategoriesDataRow["categoryUrl"];
                        subCategoriesDataTable.Rows.Add(subCategoriesDataRow);
                    }
				}

				this.SubCategoryListView.DataSource = subCategoriesDataTable;
				this.SubCategoryListView.DataBind();
			}
			
            // A non-empty search query overrides any category, manufacturer or distributor scope
            // for choosing products. Those fields still shape product links and metadata.
            if (!string.IsNullOrEmpty(this.Request.QueryString[Global.QueryStringKeys.SearchQuery]))
            {
                List<int> productIDs = new List<int>();

                // The product detail module definition's ID limits search hits to content indexed
                // by that module.
                ModuleDefinitionInfo productDetailModuleDefinition = ModuleDefinitionController.GetModuleDefinitionByDefinitionName(Global.ModuleDefinitionNames.ProductDetail, DesktopModuleController.GetDesktopModuleByModuleName(Global.DesktopModuleNames.ProductDetail, this.PortalId).DesktopModuleID);
                
                SearchQuery searchQuery = new SearchQuery();
                searchQuery.CultureCode = Thread.CurrentThread.CurrentCulture.Name;
                searchQuery.KeyWords = this.Request.QueryString[Global.QueryStringKeys.SearchQuery];
                // SearchQuery also restricts results by portal and by the listed search type IDs.
                // The number of results is capped by ProductSearchResultsMax.
                searchQuery.ModuleDefIds = new List<int>() { productDetailModuleDefinition.ModuleDefID };
                searchQuery.PageSize = Configuration.ProductSearchResultsMax;
                searchQuery.PortalIds = new List<int>() { PortalId };
                searchQuery.SearchTypeIds = new List<int>() { 1 };
                searchQuery.WildCardSearch = true;
                
				// Only results carrying a numeric product ID key contribute a product ID.
				SearchResults searchResults = SearchController.Instance.ModuleSearch(searchQuery);

				foreach (DotNetNuke.Services.Search.Entities.SearchResult searchResult in searchResults.Results)
				{
					// Any exception while reading a result's keys is discarded, and the loop moves
					// on to the next result.
					try
					{
						if (searchResult.NumericKeys.ContainsKey(Global.QueryStringKeys.ProductID))
						{
							productIDs.Add(searchResult.NumericKeys[Global.QueryStringKeys.ProductID]);
						}
					}
					catch
					{
					}
				}
                
                // Products are loaded from the collected IDs, as active published products of this
                // portal.
                products = Host.PerformanceSetting != Globals.PerformanceSettings.NoCaching
                    ? productController.GetCachedActivePublishedProducts(PortalId, productIDs)
                    : productController.GetActivePublishedProducts(PortalId, productIDs).ToList();
            }
            else if (this.category != null)
            {
                // Descriptions are stored HTML-encoded, so they are decoded before going into the
                // Literal.
                this.DescriptionLiteral.Text = this.Server.HtmlDecode(ContentLocale.GetValue(this.category.Description));

                products = Host.PerformanceSetting != Globals.PerformanceSettings.NoCaching
                    ? productController.GetCachedActivePublishedProductsByCategory(this.category.CategoryID, PortalId)
                    : productController.GetActivePublishedProductsByCategory(this.category.CategoryID, PortalId).ToList();
			}
			else if (this.manufacturer != null)
			{
				this.DescriptionLiteral.Text = this.Server.HtmlDecode(ContentLocale.GetValue(this.manufacturer.Description));

                products = Host.PerformanceSetting != Globals.PerformanceSettings.NoCaching
                    ? productController.GetCachedActivePublishedProductsByManufacturer(this.manufacturer.ManufacturerID, PortalId)
                    : productController.GetActivePublishedProductsByManufacturer(this.manufacturer.ManufacturerID, PortalId).ToList();
			}
            else if (this.distributor != null)
            {
                this.DescriptionLiteral.Text = this.Server.HtmlDecode(ContentLocale.GetValue(this.distributor.Description));

                products = Host.PerformanceSetting != Globals.PerformanceSettings.NoCaching
                    ? productController.GetCachedActivePublishedProductsByDistributor(this.distributor.DistributorID, PortalId)
                    : productController.GetActivePublishedProductsByDistributor(this.distributor.DistributorID, PortalId).ToList();
            }
            else
            {
                // With no scope at all, a null category is passed, so the product set is whatever
                // that call returns for no category.
                products = Host.PerformanceSetting != Globals.PerformanceSettings.NoCaching
                    ? productController.GetCachedActivePublishedProductsByCategory(null, PortalId)
                    : productController.GetActivePublishedProductsByCategory(null, PortalId).ToList();
            }

            // Typed numeric and date columns let DefaultView sort by value. ProductSortName holds
            // a natural-sort rank and stays null unless natural sorting is on.
            DataTable productsDataTable = new DataTable();
            productsDataTable.Columns.Add("productID", typeof(int));
            productsDataTable.Columns.Add("productVariantID", typeof(int));
            productsDataTable.Columns.Add("ProductCreateDate", typeof(DateTime));
            productsDataTable.Columns.Add("ProductDisplayOrder", typeof(int));
            productsDataTable.Columns.Add("ProductName");
            productsDataTable.Columns.Add("ProductSortName", typeof(int));
            productsDataTable.Columns.Add("Price", typeof(decimal));
            productsDataTable.Columns.Add("productNameText");
            productsDataTable.Columns.Add("ProductUrl");
            productsDataTable.Columns.Add("ProductImageUrl");
            productsDataTable.Columns.Add("productAlternateText");
            productsDataTable.Columns.Add("ProductImageVisible");
            productsDataTable.Columns.Add("productImageWidth", typeof(Unit));
            productsDataTable.Columns.Add("compareCheckBoxVisible");
            productsDataTable.Columns.Add("compareCheckBoxChecked");
            productsDataTable.Columns.Add("compareProductVariantID");
            productsDataTable.Columns.Add("compareUrl");
            productsDataTable.Columns.Add("ProductTextUrl");
            productsDataTable.Columns.Add("reviewRating", typeof(decimal));
            productsDataTable.Columns.Add("reviewRatingVisible");
            productsDataTable.Columns.Add("priceListPromotionalVisible");
            productsDataTable.Columns.Add("priceListVisible");
            productsDataTable.Columns.Add("PriceListPromotional");
            productsDataTable.Columns.Add("priceListPromotionalUomText");
            productsDataTable.Columns.Add("priceListPromotionalLabelVisible");
            productsDataTable.Columns.Add("PriceList");
            productsDataTable.Columns.Add("priceListUomText");
            productsDataTable.Columns.Add("PriceSavings");
            productsDataTable.Columns.Add("priceSavingsVisible", typeof(Boolean));
            productsDataTable.Columns.Add("priceMSRPVisible", typeof(Boolean));
            productsDataTable.Columns.Add("PriceMSRP");
            productsDataTable.Columns.Add("priceMSRPUomText");
            productsDataTable.Columns.Add("priceTotalMSRPVisible");
            productsDataTable.Columns.Add("productText");
            productsDataTable.Columns.Add("quantityTextBoxVisible", typeof(Boolean));
            productsDataTable.Columns.Add("orderQuantityMinimumMaximumInferred", typeof(Double));
            productsDataTable.Columns.Add("orderQuantityMinimumMaximumDifferenceVisible", typeof(Boolean));
            productsDataTable.Columns.Add("orderIncrementMinimumHidden");
            productsDataTable.Columns.Add("inventoryVisible", typeof(Boolean));
            productsDataTable.Columns.Add("outOfStockQuantityTextBoxVisible", typeof(Boolean));
            productsDataTable.Columns.Add("minimumOrderQuantity");
            productsDataTable.Columns.Add("maximumOrderQuantity");
            productsDataTable.Columns.Add("detailsPlaceHolderVisible", typeof(Boolean));
            productsDataTable.Columns.Add("addToCartVisible", typeof(Boolean));
            productsDataTable.Columns.Add("buyNowVisible", typeof(Boolean));

            if (true)
            {
                SalesPromotionController salesPromotionController = new SalesPromotionController();
            }

            if (true)
            {
				ProductVariantController productVariantController = new ProductVariantController();
				ProductComponentController productComponentController = new ProductComponentController();
                ProductPartController productPartController = new ProductPartController();
                TaxClassController taxClassController = new TaxClassController();

				// Default W150xH150 galleries for all listed products are fetched in one call and
				// matched per product below.
				List<Gallery> productGalleries = Host.PerformanceSetting != Globals.PerformanceSettings.NoCaching
					? galleryController.GetCachedDefaultGalleriesByProducts(PortalId, products.Select(p => p.ProductID).ToList(), GalleryFormatType.W150xH150)
					: galleryController.GetDefaultGalleriesByProducts(products.Select(p => p.ProductID).ToList(), GalleryFormatType.W150xH150);

				// Variants for all products are grouped by ProductID. A product with no variants
				// gets an empty group.
				ILookup<int, ProductVariant> variants = Host.PerformanceSetting != Globals.PerformanceSettings.NoCaching
					? productVariantController.GetCachedActivePublishedProductVariants(products.Select(p => p.ProductID).ToList(), PortalId).ToLookup(pv => pv.ProductID)
					: productVariantController.GetActivePublishedProductVariants(products.Select(p => p.ProductID).ToList()).ToLookup(pv => pv.ProductID);

				Dictionary<int, ProductVariant> defaultVariants = new Dictionary<int, ProductVariant>();

				// A product's default variant is its first variant that the current user may buy.
				// Products with none get no entry and are skipped later.
				foreach (Product p in products)
				{
					foreach (ProductVariant pv in variants[p.ProductID])
					{
                        if (productVariantController.IsAvailableForPurchase(pv, null, this.UserInfo, this.Request.UserHostAddress, this.PortalId))
                        {
                            defaultVariants[p.ProductID] = pv;
                            break;
                        }
                    }
				}

				// Stays empty when reviews are off, and rows then show a rating of 0.
				Dictionary<int, double> productReviewAverageOverallRatings = new Dictionary<int, double>();

				if (Configuration.ProductReviewsActive)
				{
					if (Host.PerformanceSetting != Globals.PerformanceSettings.NoCaching)
					{
                        productReviewAverageOverallRatings = new ProductReviewController().GetCachedProductAverageOverallRatings(this.PortalId, products.Select(p => p.ProductID).ToList());
					}
					else
					{
                        productReviewAverageOverallRatings = new ProductReviewController().GetProductAverageOverallRatings(products.Select(p => p.ProductID).ToList());
					}
				}

                // The default country's ISO code is the destination passed to tax estimates in
                // tax-inclusive mode.
                string defaultCountryCode = Global.GetDefaultCountry(PortalId).IsoAlpha2Code;

				// May be null when nothing has been compared yet in this portal's session, and the
				// checkbox code below allows for that.
				List<int> productComparisonProductVariantIDs = (List<int>)SessionStore.GetValue(Global.SessionKeys.ProductComparisonList + this.PortalId);

				// Keeps only components whose variant is among the loaded variants. The sequence
				// is enumerated when the lookup below is built.
				IEnumerable<ProductComponent> productComponents = Host.PerformanceSetting != Globals.PerformanceSettings.NoCaching
					? productComponentController.GetCachedActiveProductComponents(PortalId).Where(pc => variants.SelectMany(pv => pv).Select(pv => pv.ProductVariantID).Contains(pc.ProductVariantID))
					: productComponentController.GetActiveProductComponents(PortalId).Where(pc => variants.SelectMany(pv => pv).Select(pv => pv.ProductVariantID).Contains(pc.ProductVariantID));

				ILookup<int, ProductComponent> productComponentLookup = productComponents.ToLookup(pc => pc.ProductVariantID);

				// Parts count only when selected and with a DefaultQuantity above 0. They are
				// grouped by component ID for the price and inventory steps.
				ILookup<int, ProductPart> productPartLookup = Host.PerformanceSetting != Globals.PerformanceSettings.NoCaching
					? productPartController.GetCachedActiveProductParts(PortalId).Where(pp => pp.Selected && pp.DefaultQuantity > 0).ToLookup(pp => pp.ProductComponentID)
					: productPartController.GetActiveProductParts(PortalId).Where(pp => pp.Selected && pp.DefaultQuantity > 0).ToLookup(pp => pp.ProductComponentID);

				// Builds one row per product that is available for purchase and has a default
				// variant. Other products get no row.
				foreach (Product p in products)
                {
                    ProductVariant defaultVariant = defaultVariants.GetValueOrDefault(p.ProductID);

                    if (productController.IsAvailableForPurchase(p, null, this.UserInfo, this.Request.UserHostAddress, this.PortalId) && defaultVariant != null)
                    {
                        DataRow productDataRow = productsDataTable.NewRow();
                        productDataRow["productID"] = p.ProductID;
                        productDataRow["productVariantID"] = defaultVariant.ProductVariantID;
                        productDataRow["ProductCreateDate"] = p.CreateDate;
                        productDataRow["ProductDisplayOrder"] = p.DisplayOrder;
                        productDataRow["ProductName"] = ContentLocale.GetValue(p.Name);
                        productDataRow["productNameText"] = ContentLocale.GetValue(p.Name);
                        Gallery w150h150Gallery = productGalleries.Where(g => g.ProductID == p.ProductID).FirstOrDefault();
                        // DataRow lookups by column name ignore case here, so ProductImageWidth
                        // fills the productImageWidth column.
                        productDataRow["ProductImageWidth"] = Unit.Pixel(Configuration.GalleryProductsThumbnailWidth);

                        if (w150h150Gallery != null)
                        {
                            productDataRow["ProductImageUrl"] = "~/DesktopModules/SolmeTec/ProductImage.ashx?portalId=" + this.PortalId + "&upc=galleries/" + ContentLocale.GetValue(w150h150Gallery.MediaFile);
                            productDataRow["productAlternateText"] = ContentLocale.GetValue(w150h150Gallery.AlternateText);
                            productDataRow["ProductImageVisible"] = true;
                        }
                        else
                        {
                            productDataRow["ProductImageVisible"] = false;
                        }

                        // The checkbox is hidden when comparison is off, when no comparison tab
                        // exists, or when the variant does not allow comparison. The variant ID is
                        // still stored.
                        if (!Configuration.ProductComparisonActive || this.productComparisonTabID == 0 || !defaultVariant.AllowProductComparison)
                        {
                            productDataRow["compareCheckBoxVisible"] = false;
                            productDataRow["compareCheckBoxChecked"] = false;
                            productDataRow["compareProductVariantID"] = defaultVariant.ProductVariantID;
                            productDataRow["compareUrl"] = "";
                        }
                        else
                        {
                            productDataRow["compareCheckBoxVisible"] = true;
                            // Pre-ticked when the session comparison list already holds this
                            // default variant.
                            productDataRow["compareCheckBoxChecked"] = (productComparisonProductVariantIDs != null && (productComparisonProductVariantIDs.Contains(defaultVariant.ProductVariantID)));
                            productDataRow["compareProductVariantID"] = defaultVariant.ProductVariantID;
                            productDataRow["compareUrl"] = this.productComparisonTabUrl;
                        }
                        
                        // The detail link carries the product and at most one scope parameter:
                        // category first, then manufacturer, then distributor.
                        List<string> navigateUrlParameters = new List<string>();
                        navigateUrlParameters.Add(Global.QueryStringKeys.ProductID + "=" + this.Server.UrlEncode(Util.OptimizeQueryValue(p.ProductID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(p.UrlName)) ? ContentLocale.GetValue(p.Name) : ContentLocale.GetValue(p.UrlName))));

                        if (this.category != null)
                        {
                            navigateUrlParameters.Add(Global.QueryStringKeys.CategoryID + "=" + this.Server.UrlEncode(Util.OptimizeQueryValue(this.category.CategoryID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(this.category.UrlName)) ? ContentLocale.GetValue(this.category.Name) : ContentLocale.GetValue(this.category.UrlName))));
                        }
                        else if (this.manufacturer != null)
                        {
                            navigateUrlParameters.Add(Global.QueryStringKeys.ManufacturerID + "=" + this.Server.UrlEncode(Util.OptimizeQueryValue(this.manufacturer.ManufacturerID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(this.manufacturer.UrlName)) ? ContentLocale.GetValue(this.manufacturer.Name) : ContentLocale.GetValue(this.manufacturer.UrlName))));
                        }
                        else if (this.distributor != null)
                        {
                            navigateUrlParameters.Add(Global.QueryStringKeys.DistributorID + "=" + this.Server.UrlEncode(Util.OptimizeQueryValue(this.distributor.DistributorID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(this.distributor.UrlName)) ? ContentLocale.GetValue(this.distributor.Name) : ContentLocale.GetValue(this.distributor.UrlName))));
                        }
                        
                        // ProductDetailUrl, when set, is parsed as a tab ID and localized for this
                        // portal. int.Parse throws FormatException if it is not numeric.
                        productDataRow["ProductUrl"] = Globals.NavigateURL(string.IsNullOrEmpty(p.ProductDetailUrl) ? this.productDetailTabID : Util.GetLocalizedTabID(int.Parse(p.ProductDetailUrl), this.PortalId), null, navigateUrlParameters.ToArray());
                        productDataRow["ProductTextUrl"] = productDataRow["ProductUrl"];
                        productDataRow["productText"] = this.Server.HtmlDecode(ContentLocale.GetValue(p.Summary));

                        List<ProductPart> productParts = new List<ProductPart>();
                        // Collects the default parts of every component of the default variant and
                        // combines them into the variant, so its combined prices include the
                        // parts.
                        productComponentLookup[defaultVariant.ProductVariantID].ToList().ForEach(productComponent => productParts.AddRange(productPartLookup[productComponent.ProductComponentID]));
                        defaultVariant.Combine(productParts);
                        
                        // The default variant is priced at its DefaultQuantity for the current
                        // user and IP address before any combined price or savings is read.
                        CartController.Instance.CalculateProduct(defaultVariant, null, defaultVariant.DefaultQuantity, null, null, null, this.UserInfo, this.Request.UserHostAddress, this.PortalId);
                        
                        // Each part is priced at its quantity times the variant's default
                        // quantity. Example: a part quantity of 2 with a DefaultQuantity of 3 is
                        // priced for 6.
                        productParts.ForEach(productPart => CartController.Instance.CalculateProduct(productPart.ProductVariant, productPart, productPart.Quantity * defaultVariant.DefaultQuantity, null, null, null, this.UserInfo, this.Request.UserHostAddress, this.PortalId));
                        
                        // Tax is estimated only when prices are displayed with tax included. It
                        // covers the product and each distinct combined variant, so the WithTax
                        // amounts below are filled.
                        if (Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax)
                        {
                            taxClassController.EstimateProductTax(p, defaultVariant, null, null, null, this.PortalId, defaultCountryCode, this.UserInfo, SalesOrderOriginType.Verbal);

                            defaultVariant.CombinedProductVariants.Distinct().ToList().ForEach(combinedVariant => taxClassController.EstimateProductTax(combinedVariant.Product, combinedVariant, null, null, null, this.PortalId, defaultCountryCode, this.UserInfo, SalesOrderOriginType.Verbal));
                        }
                        
                        if (Configuration.ProductReviewsActive && p.AllowProductReview)
                        {
                            productDataRow["reviewRatingVisible"] = true;
                            // The average is rounded with Math.Round, which rounds halves to even.
                            // Example: 3.6 becomes 4 and 2.5 becomes 2. A product with no rating
                            // entry shows 0.
                            productDataRow["reviewRating"] = productReviewAverageOverallRatings.Where(pr => pr.Key == p.ProductID).Any() ? System.Math.Round(productReviewAverageOverallRatings.Where(pr => pr.Key == p.ProductID).FirstOrDefault().Value) : 0.0;
                        }
                        else
                        {
                            productDataRow["reviewRatingVisible"] = false;
                            productDataRow["reviewRating"] = 0;
                        }

                        // When a promotion applies, the promotional price drives the sort price
                        // and the regular list price is also shown. Otherwise only the sort price
                        // is set here (PriceList, set below, is the price shown).
                        if (defaultVariant.CombinedPromotionPrice.HasValue)
                        {
                            // In tax-inclusive mode, FormatCurrency receives both the net and the
                            // with-tax promotion price. Otherwise it receives the net price only.
                            productDataRow["PriceListPromotional"] = Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax ? CurrencyController.Instance.FormatCurrency(PortalId, defaultVariant.CombinedPromotionPrice.Value, defaultVariant.CombinedPromotionPriceWithTax.Value) : CurrencyController.Instance.FormatCurrency(PortalId, defaultVariant.CombinedPromotionPrice.Value);
                            productDataRow["priceListPromotionalVisible"] = true;
                            productDataRow["priceListPromotionalLabelVisible"] = true;
                            productDataRow["priceListVisible"] = true;
                            // Price is the numeric price in the display currency, for price sorting
                            // and the product filter.
                            productDataRow["Price"] = Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax ? CurrencyController.Instance.ConvertToCurrencyFromPrimary(PortalId, defaultVariant.CombinedPromotionPriceWithTax.Value) : CurrencyController.Instance.ConvertToCurrencyFromPrimary(PortalId, defaultVariant.CombinedPromotionPrice.Value);
                        }
                        else
                        {
                            productDataRow["priceListPromotionalVisible"] = false;
                            productDataRow["PriceListPromotional"] = "";
                            productDataRow["priceListPromotionalLabelVisible"] = false;
                            productDataRow["priceListVisible"] = false;
                            // With no promotion, the sort and filter price is the combined price,
                            // with tax in tax-inclusive mode.
                            productDataRow["Price"] = Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax ? CurrencyController.Instance.ConvertToCurrencyFromPrimary(PortalId, defaultVariant.CombinedPriceWithTax) : CurrencyController.Instance.ConvertToCurrencyFromPrimary(PortalId, defaultVariant.CombinedPrice);
                        }

                        if (defaultVariant.CombinedMSRP.HasValue)
                        {
                            productDataRow["priceMSRPVisible"] = true;
                            productDataRow["priceTotalMSRPVisible"] = true;
                            // Column lookup ignores case, so priceMSRP fills PriceMSRP. The
                            // with-tax value is used only in tax-inclusive mode.
                            productDataRow["priceMSRP"] = Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax ? CurrencyController.Instance.FormatCurrency(PortalId, defaultVariant.CombinedMSRP.Value, defaultVariant.CombinedMSRPWithTax.Value) : CurrencyController.Instance.FormatCurrency(PortalId, defaultVariant.CombinedMSRP.Value);
                        }
                        else
                        {
                            productDataRow["priceMSRPVisible"] = false;
                            productDataRow["PriceMSRP"] = "";
                            productDataRow["priceTotalMSRPVisible"] = false;
                        }

						// The regular price text is set for every row. Whether it shows as a
						// struck list price depends on priceListVisible, which is true only when
						// there is a promotion.
						productDataRow["PriceList"] = Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax ? CurrencyController.Instance.FormatCurrency(PortalId, defaultVariant.CombinedPrice, defaultVariant.CombinedPriceWithTax) : CurrencyController.Instance.FormatCurrency(PortalId, defaultVariant.CombinedPrice);

                        // An interval of 0 means no recurring unit text. For an interval of 1, the
                        // number argument is an empty string so only the interval type name
                        // appears. For 3, the number 3 is passed.
                        if (defaultVariant.RecurringInterval == 0)
                        {
                            productDataRow["priceListUomText"] = "";
                        }
                        else
                        {
                            productDataRow["priceListUomText"] = string.Format(DotNetNuke.Services.Localization.Localization.GetString(Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Format_RecurringInterval, Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile), defaultVariant.RecurringInterval == 1 ? "" : (object)defaultVariant.RecurringInterval, DotNetNuke.Services.Localization.Localization.GetString(defaultVariant.RecurringIntervalType.ToString(), Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalRecurringIntervalTypeResourceFile));
                        }

                        // The promotional and MSRP prices reuse the same unit text as the list
                        // price.
                        productDataRow["priceListPromotionalUomText"] = productDataRow["priceListUomText"];
                        productDataRow["priceMSRPUomText"] = productDataRow["priceListUomText"];

                        // Savings show only when the combined savings are above zero. Otherwise
                        // the text is empty and hidden.
                        if (defaultVariant.CombinedSavings > 0)
                        {
                            productDataRow["priceSavingsVisible"] = true;

                            if (Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax)
                            {
                                // The percentage is rounded up. Example: 0.123 gives
                                // Math.Ceiling(12.3) = 13, shown as "(13%)". This branch uses a
                                // non-breaking space before the bracket and the other branch a
                                // plain space.
                                productDataRow["PriceSavings"] = CurrencyController.Instance.FormatCurrency(this.PortalId, defaultVariant.CombinedSavingsWithTax) + "&nbsp;(" + System.Math.Ceiling(defaultVariant.CombinedPercentSavingsWithTax * 100) + "%)";
                            }
                            else
                            {
                                productDataRow["PriceSavings"] = CurrencyController.Instance.FormatCurrency(this.PortalId, defaultVariant.CombinedSavings) + " (" + System.Math.Ceiling(defaultVariant.CombinedPercentSavings * 100) + "%)";
                            }
                        }
                        else
                        {
                            productDataRow["priceSavingsVisible"] = false;
                            productDataRow["PriceSavings"] = "";
                        }

                        // Default quantity limits used when the row is not orderable or the
                        // variant sets no limits. 2147483647 is int.MaxValue as text.
                        productDataRow["orderQuantityMinimumMaximumInferred"] = 1;
                        productDataRow["orderIncrementMinimumHidden"] = true;
                        productDataRow["minimumOrderQuantity"] = "1";
                        productDataRow["maximumOrderQuantity"] = "2147483647";

                        // Quantity and buy buttons appear only for products orderable online whose
                        // product and variant both have no form code of their own and whose variant uses
                        // regular inventory units.
                        if (p.AllowInternetOrder && new Code(p.DynamicFormCode).Type == CodeType.ProductForm && new Code(defaultVariant.DynamicFormCode).Type == CodeType.ProductForm && defaultVariant.InventoryUnitType == (int)Fenrotor.Business.Fenrotor.SolmeTec.Global.ProductInventoryUnitTypes.Regular)
                        {
                            // Start with all buy controls shown. The inventory check below may
                            // switch the buttons off, and the configuration switches at the end
                            // narrow them further.
                            productDataRow["quantityTextBoxVisible"] = true;
                            productDataRow["orderQuantityMinimumMaximumDifferenceVisible"] = true;
                            productDataRow["outOfStockQuantityTextBoxVisible"] = false;
                            productDataRow["addToCartVisible"] = true;
                            productDataRow["buyNowVisible"] = true;
                            productDataRow["inventoryVisible"] = true;
                            productDataRow["detailsPlaceHolderVisible"] = true;

                            if (defaultVariant.MinOrderQuantity != null)
                            {
                                // The minimum also becomes the inferred quantity, a double used as
                                // the default value bound to the quantity field.
                                productDataRow["minimumOrderQuantity"] = defaultVariant.MinOrderQuantity.Value.ToString();
                                productDataRow["orderQuantityMinimumMaximumInferred"] = defaultVariant.MinOrderQuantity.Value;
                            }

                            if (defaultVariant.MaxOrderQuantity != null)
                            {
                                productDataRow["maximumOrderQuantity"] = defaultVariant.MaxOrderQuantity.Value.ToString();
                            }

                            // The minimum-to-maximum hint is hidden only when both limits are set
                            // and equal, for example 5 and 5. A missing minimum keeps it visible.
                            if (defaultVariant.MinOrderQuantity != null && defaultVariant.MaxOrderQuantity == defaultVariant.MinOrderQuantity)
                            {
                                productDataRow["orderQuantityMinimumMaximumDifferenceVisible"] = false;
                            }
                            else
                            {
                                productDataRow["orderQuantityMinimumMaximumDifferenceVisible"] = true;
                            }

                            // A null variant inventory means the variant itself is not tracked. In
                            // that case, the stock is taken from tracked parts, if any.
                            int? productInventory = defaultVariant.Inventory;

                            if (productInventory == null)
                            {
                                foreach (ProductComponent productComponent in productComponentLookup[defaultVariant.ProductVariantID])
                                {
                                    foreach (ProductPart productPart in productPartLookup[productComponent.ProductComponentID])
                                    {
                                        // Parts without tracked inventory, and parts whose empty
                                        // behavior is OutOfStock, do not limit the count.
                                        if (productPart.ProductVariant.Inventory != null && productPart.ProductVariant.InventoryEmptyBehavior != (int)Fenrotor.Business.Fenrotor.SolmeTec.Global.ProductInventoryEmptyBehaviors.OutOfStock)
                                        {
                                            int ProductPartQuantity = productPart.MinOrderQuantity == null ? 1 : productPart.MinOrderQuantity.Value;
                                            // Stock is how many whole units the part allows, and
                                            // the smallest value across parts wins. Example: 25 in
                                            // stock with a minimum of 4 gives floor(6.25) = 6. A
                                            // second part allowing 3 lowers it to 3.
                                            int inventoryPossible = (int)System.Math.Floor((double)productPart.ProductVariant.Inventory.Value / (double)ProductPartQuantity);

                                            if (productInventory != null)
                                            {
                                                if (inventoryPossible < productInventory.Value)
                                                {
                                                    productInventory = inventoryPossible;
                                                }
                                            }
                                            else
                                            {
                                                productInventory = inventoryPossible;
                                            }
                                        }
                                    }
                                }
                            }

                            int defaultOrderQuantity = defaultVariant.DefaultQuantity;

                            // Null stock is treated as unlimited. Example: stock 5 with
                            // DefaultQuantity 1 allows buying and caps the maximum at "5". Stock 0
                            // with DefaultQuantity 1 shows the out-of-stock state and hides both
                            // buttons.
                            if (productInventory == null)
                            {
                                productDataRow["outOfStockQuantityTextBoxVisible"] = false;
                                productDataRow["addToCartVisible"] = true;
                                productDataRow["buyNowVisible"] = true;
                            }
                            else if (productInventory != null && productInventory >= defaultOrderQuantity)
                            {
                                productDataRow["outOfStockQuantityTextBoxVisible"] = false;
                                productDataRow["addToCartVisible"] = true;
                                productDataRow["buyNowVisible"] = true;
                                productDataRow["maximumOrderQuantity"] = productInventory.Value.ToString();
                            }
                            else
                            {
                                productDataRow["outOfStockQuantityTextBoxVisible"] = true;
                                productDataRow["addToCartVisible"] = false;
                                productDataRow["buyNowVisible"] = false;
                            }
                        }
                        else
                        {
                            // Products that cannot be ordered online, that use a form code, or
                            // whose variant is not a regular inventory unit get no quantity or buy
                            // controls.
                            productDataRow["quantityTextBoxVisible"] = false;
                            productDataRow["orderQuantityMinimumMaximumDifferenceVisible"] = false;
                            productDataRow["outOfStockQuantityTextBoxVisible"] = true;
                            productDataRow["addToCartVisible"] = false;
                            productDataRow["buyNowVisible"] = false;
                            productDataRow["inventoryVisible"] = false;
                            productDataRow["detailsPlaceHolderVisible"] = false;
                        }

                        // Every computed visibility is ANDed with its product list configuration
                        // switch. A feature turned off in configuration stays hidden even when the
                        // row qualifies.
                        productDataRow["priceSavingsVisible"] = ((bool)productDataRow["priceSavingsVisible"] && Configuration.ProductListSavingsShow);
                        productDataRow["priceMSRPVisible"] = ((bool)productDataRow["priceMSRPVisible"] && Configuration.ProductListMSRPShow);
                        productDataRow["quantityTextBoxVisible"] = ((bool)productDataRow["quantityTextBoxVisible"] && Configuration.ProductListQuantityShow);
                        productDataRow["orderQuantityMinimumMaximumDifferenceVisible"] = ((bool)productDataRow["orderQuantityMinimumMaximumDifferenceVisible"] && Configuration.ProductListQuantityShow);
                        productDataRow["inventoryVisible"] = ((bool)productDataRow["inventoryVisible"] && Configuration.ProductListQuantityShow);
                        productDataRow["outOfStockQuantityTextBoxVisible"] = ((bool)productDataRow["outOfStockQuantityTextBoxVisible"] && Configuration.ProductListQuantityShow);
                        productDataRow["detailsPlaceHolderVisible"] = ((bool)productDataRow["detailsPlaceHolderVisible"] && Configuration.ProductListSeeDetailsShow);
                        productDataRow["addToCartVisible"] = ((bool)productDataRow["addToCartVisible"] && Configuration.ProductListAddToCartShow);
                        productDataRow["buyNowVisible"] = ((bool)productDataRow["buyNowVisible"] && Configuration.ProductListBuyNowShow);

                        productsDataTable.Rows.Add(productDataRow);
                    }
				}

                // Natural sorting ranks names so that, for example, "Item 2" comes before "Item
                // 10". The rank is stored in ProductSortName because a DataView sort only compares
                // plain values.
                if (Configuration.ProductListSortNaturalActive)
                {
                    string[] productSortNames = productsDataTable.Rows.Cast<DataRow>().Select(c => c.IsNull("ProductName") ? "" : (string)c["ProductName"]).ToArray();

                    // Use a comparer to do a natural alphanumeric sort
                    Array.Sort(productSortNames, new Fenrotor.Collections.Generic.AlphanumericComparer());

                    // Now apply the sorted order to the source data.
                    foreach (DataRow dr in productsDataTable.Rows)
                    {
                        // Each row gets the index of its name in the sorted array. Example: the
                        // sorted array ["Item 2", "Item 10"] gives "Item 10" a rank of 1.
                        // Duplicate names share the first matching index, and a null name ranks as
                        // an empty string.
                        dr["ProductSortName"] = Array.FindIndex(productSortNames, s => s == (dr.IsNull("ProductName") ? "" : (string)dr["ProductName"]));
                    }
                }
			}

            // A display order in the query string wins over the dropdown. A value matching none of
            // the known sorts leaves rows in the order the products were loaded.
            string pageViewDisplayOrder = string.IsNullOrEmpty(this.Request.QueryString[Global.QueryStringKeys.PageViewDisplayOrder]) ? this.PageViewDisplayOrderDropDownList.SelectedValue : this.Request.QueryString[Global.QueryStringKeys.PageViewDisplayOrder];

            if (pageViewDisplayOrder == Global.DisplayOrderSorts.Featured)
            {
                productsDataTable.DefaultView.Sort = "ProductDisplayOrder ASC";
            }
            else if (pageViewDisplayOrder == Global.DisplayOrderSorts.Alphabetical)
            {
                if (Configuration.ProductListSortNaturalActive)
                {
                    productsDataTable.DefaultView.Sort = "ProductSortName ASC";
                }
                else
                {
                    productsDataTable.DefaultView.Sort = "ProductName ASC";
                }
            }
            else if (pageViewDisplayOrder == Global.DisplayOrderSorts.AlphabeticalReverse)
            {
                if (Configuration.ProductListSortNaturalActive)
                {
                    productsDataTable.DefaultView.Sort = "ProductSortName DESC";
                }
                else
                {
                    productsDataTable.DefaultView.Sort = "ProductName DESC";
                }
            }
            else if (pageViewDisplayOrder == Global.DisplayOrderSorts.Newest)
            {
                productsDataTable.DefaultView.Sort = "ProductCreateDate DESC";
            }
            else if (pageViewDisplayOrder == Global.DisplayOrderSorts.Oldest)
            {
                productsDataTable.DefaultView.Sort = "ProductCreateDate ASC";
            }
            else if (pageViewDisplayOrder == Global.DisplayOrderSorts.PriceHighest)
            {
                // Price always holds the display-currency number set above, promotional when a
                // promotion applies, so price sorting matches what the filter receives.
                productsDataTable.DefaultView.Sort = "Price DESC";
            }
            else if (pageViewDisplayOrder == Global.DisplayOrderSorts.PriceLowest)
            {
                productsDataTable.DefaultView.Sort = "Price ASC";
            }
            else if (pageViewDisplayOrder == Global.DisplayOrderSorts.RatingLowest)
            {
                productsDataTable.DefaultView.Sort = "reviewRating ASC";
            }
            else if (pageViewDisplayOrder == Global.DisplayOrderSorts.RatingHighest)
            {
                productsDataTable.DefaultView.Sort = "reviewRating DESC";
            }

            // ToTable copies the rows in view order, so later steps and binding see the sorted
            // sequence.
            productsDataTable = productsDataTable.DefaultView.ToTable();
			
			// The sorted table is sent to the filter module before the row cap below. The filter
			// therefore receives every listed product, not just the capped set.
			ModuleCommunicationEventArgs moduleCommunicationEventArgs = new ModuleCommunicationEventArgs();
			moduleCommunicationEventArgs.Sender = Fenrotor.Business.Fenrotor.SolmeTec.Global.ModuleDefinitionNames.ProductList;
			moduleCommunicationEventArgs.Target = Fenrotor.Business.Fenrotor.SolmeTec.Global.ModuleDefinitionNames.ProductFilter;
			moduleCommunicationEventArgs.Value = productsDataTable;
            // Requires this control to sit two levels below a ViewSolmeTecProductList. Otherwise
            // the cast throws InvalidCastException.
            Fenrotor.Dnn.SolmeTec.ViewSolmeTecProductList productListModule = (Fenrotor.Dnn.SolmeTec.ViewSolmeTecProductList)this.Parent.Parent;
            productListModule.RouteInterModuleCommunication(this, moduleCommunicationEventArgs);

            Fenrotor.ComponentModel.Dnn.DnnLicenseProvider dnnLicenseProvider = new Fenrotor.ComponentModel.Dnn.DnnLicenseProvider();
            Fenrotor.ComponentModel.LicenseSet licenseSet = (Fenrotor.ComponentModel.LicenseSet)dnnLicenseProvider.GetLicense(System.ComponentModel.LicenseManager.CurrentContext, this.GetType(), new Fenrotor.ComponentModel.LicenseControl(Fenrotor.Business.Fenrotor.SolmeTec.Global.Tokens.PublicKey, this.GetPortalModuleContext(this)), true);

            if (licenseSet.ApplicationLicenses.Exists(c => c.Edition.ToLower() == "enterprise"))
            {
                if (productsDataTable.Rows.Count > 10)
                {
					productsDataTable = productsDataTable.DefaultView.ToTable().Rows.Cast<DataRow>().Take(10).CopyToDataTable();
                }
            }
            else
            {
                // Take keeps the first rows of the already sorted table, so the cap drops the end
                // of the chosen order.
                if (productsDataTable.Rows.Count > Configuration.ProductListResultsMax)
                {
					productsDataTable = productsDataTable.DefaultView.ToTable().Rows.Cast<DataRow>().Take(Configuration.ProductListResultsMax).CopyToDataTable();
                }
            }

            // Both pagers are hidden when no rows remain, and shown otherwise.
            if (productsDataTable.Rows.Count == 0)
            {
                this.ProductListDataPager.Visible = false;
                this.FooterProductListDataPager.Visible = false;
            }
            else
            {
                this.ProductListDataPager.Visible = true;
                this.FooterProductListDataPager.Visible = true;
            }

            this.ProductListListView.DataSource = productsDataTable;
            this.ProductListListView.DataBind();
		}

        /// <summary>
        /// Sets the page title from the breadcrumb trail built in Page_Init. Then, for each scope
        /// entity that is set, it adds meta keywords and a description and writes the entity's name
        /// into a container label.
        /// </summary>
        private void Page_PreRender(object sender, EventArgs e)
        {
            // The title starts from the portal name, and each crumb wraps the previous title with
            // the format string. Example: portal P with crumbs A and B is formatted with (P, A),
            // then that result is formatted with B.
            this.Page.Header.Title = this.PortalSettings.PortalName;
            string titleFormat = DotNetNuke.Services.Localization.Localization.GetString(Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Format_PageTitle, Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile);

            foreach (DotNetNuke.Entities.Tabs.TabInfo breadCrumb in this.PortalSettings.ActiveTab.BreadCrumbs)
            {
                // A crumb without a Title falls back to its localized tab name.
                this.Page.Header.Title = string.Format(titleFormat, this.Page.Header.Title, string.IsNullOrEmpty(breadCrumb.Title) ? breadCrumb.LocalizedTabName : breadCrumb.Title);
            }

            if (this.manufacturer != null)
            {
                if (!string.IsNullOrEmpty(ContentLocale.GetValue(this.manufacturer.MetaKeywords)))
                {
                    // An existing keywords tag is looked up by its ID. When none exists, a new tag
                    // is added to the header.
                    HtmlMeta metaKeywords = (HtmlMeta)this.Page.FindControl("ctl00_metaKeywords");

                    if (metaKeywords == null)
                    {
                        metaKeywords = new HtmlMeta { ID = "metaKeywords", Name = "keywords", Content = "" };
                        this.Page.Header.Controls.Add(metaKeywords);
                    }

                    // Keywords are appended after a comma, so a tag that already has content keeps
                    // it.
                    if (!string.IsNullOrEmpty(metaKeywords.Content))
                    {
                        metaKeywords.Content += ", ";
                    }

                    metaKeywords.Content += ContentLocale.GetValue(this.manufacturer.MetaKeywords);
                    metaKeywords.Visible = true;
                }

                // An empty meta description falls back to the description with HTML stripped. The
                // tag is touched only when the result is non-empty.
                string description = ContentLocale.GetValue(this.manufacturer.MetaDescription);

                if (string.IsNullOrEmpty(description))
                {
                    description = StringConvert.StripHtml(ContentLocale.GetValue(this.manufacturer.Description));
                }

                if (!string.IsNullOrEmpty(description))
                {
                    HtmlMeta metaDescription = (HtmlMeta)this.Page.FindControl("ctl00_metaDescription");

                    if (metaDescription == null)
                    {
                        metaDescription = new HtmlMeta { ID = "metaDescription", Name = "description", Content = "" };
                        this.Page.Header.Controls.Add(metaDescription);
                    }

                    if (!string.IsNullOrEmpty(metaDescription.Content))
                    {
                        // Descriptions are joined with a single space when the tag already has
                        // content.
                        metaDescription.Content += " ";
                    }

                    metaDescription.Content += description;
                    metaDescription.Visible = true;
                }
                
                // Looks in the parent module's container for a Label with the first ID, then the
                // second. When found, the label shows the manufacturer's name.
                Control lbl = Fenrotor.Web.UI.WebControls.Util.FindControlRecursiveByMatchingType<Label>(((this.Parent.Parent as StorefrontPortalModuleBase).ContainerControl), "lb_titre") ?? Fenrotor.Web.UI.WebControls.Util.FindControlRecursiveByMatchingType<Label>((this.Parent.Parent as StorefrontPortalModuleBase).ContainerControl, "lb_entete");

                if (lbl != null && lbl is Label)
                {
                    (lbl as Label).Text = ContentLocale.GetValue(this.manufacturer.Name);
                }
            }

            // The manufacturer, distributor and category blocks can all run. Keywords and
            // descriptions accumulate in that order, and the heading label ends up with the name
            // from the last block that ran.
            if (this.distributor != null)
            {
                if (!string.IsNullOrEmpty(ContentLocale.GetValue(this.distributor.MetaKeywords)))
                {
                    HtmlMeta metaKeywords = (HtmlMeta)this.Page.FindControl("ctl00_metaKeywords");

                    if (metaKeywords == null)
                    {
                        metaKeywords = new HtmlMeta { ID = "metaKeywords", Name = "keywords", Content = "" };
                        this.Page.Header.Controls.Add(metaKeywords);
                    }

                    if (!string.IsNullOrEmpty(metaKeywords.Content))
                    {
                        metaKeywords.Content += ", ";
                    }

                    metaKeywords.Content += ContentLocale.GetValue(this.distributor.MetaKeywords);
                    metaKeywords.Visible = true;
                }

                string description = ContentLocale.GetValue(this.distributor.MetaDescription);

                if (string.IsNullOrEmpty(description))
                {
                    description = StringConvert.StripHtml(ContentLocale.GetValue(this.distributor.Description));
                }

                if (!string.IsNullOrEmpty(description))
                {
                    HtmlMeta metaDescription = (HtmlMeta)this.Page.FindControl("ctl00_metaDescription");

                    if (metaDescription == null)
                    {
                        metaDescription = new HtmlMeta { ID = "metaDescription", Name = "description", Content = "" };
                        this.Page.Header.Controls.Add(metaDescription);
                    }

                    if (!string.IsNullOrEmpty(metaDescription.Content))
                    {
                        metaDescription.Content += " ";
                    }

                    metaDescription.Content += description;
                    metaDescription.Visible = true;
                }
                
                Control lbl = Fenrotor.Web.UI.WebControls.Util.FindControlRecursiveByMatchingType<Label>((this.Parent.Parent as StorefrontPortalModuleBase).ContainerControl, "lb_titre") ?? Fenrotor.Web.UI.WebControls.Util.FindControlRecursiveByMatchingType<Label>((this.Parent.Parent as StorefrontPortalModuleBase).ContainerControl, "lb_entete");

                if (lbl != null && lbl is Label)
                {
                    (lbl as Label).Text = ContentLocale.GetValue(this.distributor.Name);
                }
            }

            // Same steps for the category. When several entities are set, this block runs last and
            // its name is the one left in the heading label.
            if (this.category != null)
            {
                if (!string.IsNullOrEmpty(ContentLocale.GetValue(this.category.MetaKeywords)))
                {
                    HtmlMeta metaKeywords = (HtmlMeta)this.Page.FindControl("ctl00_metaKeywords");

                    if (metaKeywords == null)
                    {
                        metaKeywords = new HtmlMeta { ID = "metaKeywords", Name = "keywords", Content = "" };
                        this.Page.Header.Controls.Add(metaKeywords);
                    }

                    if (!string.IsNullOrEmpty(metaKeywords.Content))
                    {
                        metaKeywords.Content += ", ";
                    }

                    metaKeywords.Content += ContentLocale.GetValue(this.category.MetaKeywords);
                    metaKeywords.Visible = true;
                }

                string description = ContentLocale.GetValue(this.category.MetaDescription);

                if (string.IsNullOrEmpty(description))
                {
                    description = StringConvert.StripHtml(ContentLocale.GetValue(this.category.Description));
                }

                if (!string.IsNullOrEmpty(description))
                {
                    HtmlMeta metaDescription = (HtmlMeta)this.Page.FindControl("ctl00_metaDescription");

                    if (metaDescription == null)
                    {
                        metaDescription = new HtmlMeta { ID = "metaDescription", Name = "description", Content = "" };
                        this.Page.Header.Controls.Add(metaDescription);
                    }

                    if (!string.IsNullOrEmpty(metaDescription.Content))
                    {
                        metaDescription.Content += " ";
                    }

                    metaDescription.Content += description;
                    metaDescription.Visible = true;
                }
                
                Control lbl = Fenrotor.Web.UI.WebControls.Util.FindControlRecursiveByMatchingType<Label>((this.Parent.Parent as StorefrontPortalModuleBase).ContainerControl, "lb_titre") ?? Fenrotor.Web.UI.WebControls.Util.FindControlRecursiveByMatchingType<Label>((this.Parent.Parent as StorefrontPortalModuleBase).ContainerControl, "lb_entete");

                if (lbl != null && lbl is Label)
                {
                    (lbl as Label).Text = ContentLocale.GetValue(this.category.Name);
                }
            }
        }

        /// <summary>
        /// Keeps both pagers on the same start row and page size when the ListView pages.
        /// </summary>
        protected void ProductListListView_PagePropertiesChanging(object sender, PagePropertiesChangingEventArgs e)
        {
            this.ProductListDataPager.SetPageProperties(e.StartRowIndex, e.MaximumRows, false);
            this.FooterProductListDataPager.SetPageProperties(e.StartRowIndex, e.MaximumRows, false);
        }

        protected void ProductListDataPager_PreRender(object sender, EventArgs e)
        {
            // Pager links are created by the time PreRender runs, which is when this handler
            // relabels and rewrites them.
            DataPagerPreRender(((DataPager)sender).Controls);
        }

        /// <summary>
        /// Recursively walks the pager's controls. It relabels the Previous and Next links and
        /// rebuilds each link's query string without the page mode and page action keys. A null
        /// collection ends the recursion.
        /// </summary>
        private void DataPagerPreRender(ControlCollection c)
        {
            if (c == null)
            {
                return;
            }

            foreach (Control control in c)
            {
                // Only controls whose exact type is HyperLink are rewritten. Any other control,
                // including a HyperLink subclass, is searched for child links.
                if (control.GetType() == typeof(HyperLink))
                {
                    HyperLink hyperLink = (HyperLink)control;

                    // Only the literal English texts "Previous" and "Next" are replaced with
                    // localized strings. Other link texts, such as page numbers, are left
                    // unchanged.
                    if (hyperLink.Text == "Previous")
                    {
                        hyperLink.Text = DotNetNuke.Services.Localization.Localization.GetString("PageViewModePrevious", this.LocalResourceFile);
                    }
                    else if (hyperLink.Text == "Next")
                    {
                        hyperLink.Text = DotNetNuke.Services.Localization.Localization.GetString("PageViewModeNext", this.LocalResourceFile);
                    }

                    if (hyperLink.NavigateUrl.IndexOf("?") >= 0)
                    {
                        // The query string is parsed from the "?" onward. Every key except page
                        // mode and page action is kept, matched case-insensitively, and
                        // re-encoded.
                        System.Collections.Specialized.NameValueCollection systemCollection = System.Web.HttpUtility.ParseQueryString(hyperLink.NavigateUrl.Substring(hyperLink.NavigateUrl.IndexOf("?")));
                        List<string> pagerNavigateUrl = new List<string>();

                        foreach (string s in systemCollection.AllKeys)
                        {
                            if (s.ToLower() != Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageMode.ToLower() && s.ToLower() != Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageAction.ToLower())
                            {
                                pagerNavigateUrl.Add(System.Web.HttpUtility.UrlEncode(s) + "=" + System.Web.HttpUtility.UrlEncode(systemCollection[s]));
                            }
                        }

                        // Passing an empty control key to NavigateURL rebuilds the link for the
                        // current tab using only the kept parameters.
                        hyperLink.NavigateUrl = Globals.NavigateURL("", pagerNavigateUrl.ToArray());
                    }
                }
                else
                {
                    DataPagerPreRender(control.Controls);
                }
            }
        }

        protected void ProductListListView_ItemDataBound(object sender, ListViewItemEventArgs e)
        {
            // Only data items have these labels. Each one is filled with a localized string from
            // this control's resource file.
            if (e.Item.ItemType == ListViewItemType.DataItem)
            {
                ((LabelControl)e.Item.FindControl("ProductCompareLabel")).Text = DotNetNuke.Services.Localization.Localization.GetString("ProductCompare", this.LocalResourceFile);
                ((LabelControl)e.Item.FindControl("ProductMSRPLabel")).Text = DotNetNuke.Services.Localization.Localization.GetString("ProductMSRP", this.LocalResourceFile);
                ((LabelControl)e.Item.FindControl("ProductListPriceLabel")).Text = DotNetNuke.Services.Localization.Localization.GetString("ProductListPrice", this.LocalResourceFile);
            }
        }

        /// <summary>
        /// Redirects to the same tab with every query parameter kept except page mode, page action,
        /// page number and the old display order, then adds the new order. Dropping the page number
        /// restarts at page 1.
        /// </summary>
        protected void PageViewDisplayOrderDropDownList_SelectedIndexChanged(object sender, EventArgs e)
        {
            List<string> navigateUrlParameters = new List<string>();

            foreach (string pageViewDisplayOrderKey in this.Request.QueryString.AllKeys)
            {
                // Page mode and page action are compared case-insensitively. The page number and
                // display order keys must match exactly, so a differently cased copy is kept.
                if (pageViewDisplayOrderKey != null && pageViewDisplayOrderKey.ToLower() != Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageMode.ToLower() && pageViewDisplayOrderKey.ToLower() != Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageAction.ToLower() && pageViewDisplayOrderKey != Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageViewNumber && pageViewDisplayOrderKey != Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageViewDisplayOrder)
                {
                    navigateUrlParameters.Add(HttpUtility.UrlEncode(pageViewDisplayOrderKey) + "=" + HttpUtility.UrlEncode(this.Request.QueryString[pageViewDisplayOrderKey]));
                }
            }

            navigateUrlParameters.Add(Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageViewDisplayOrder + "=" + this.PageViewDisplayOrderDropDownList.SelectedValue);
            // Passing false to Redirect lets the request finish instead of ending the response
            // with a thread abort.
            Response.Redirect(Globals.NavigateURL("", navigateUrlParameters.ToArray()), false);
        }

        /// <summary>
        /// Same rebuild as the display order handler, but replaces the page size parameter, so the
        /// list reopens on page 1 at the new size.
        /// </summary>
        protected void PageViewSizeDropDownList_SelectedIndexChanged(object sender, EventArgs e)
        {
            List<string> navigateUrlParameters = new List<string>();

            foreach (string pageViewSizeKey in this.Request.QueryString.AllKeys)
            {
                if (pageViewSizeKey != null && pageViewSizeKey.ToLower() != Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageMode.ToLower() && pageViewSizeKey.ToLower() != Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageAction.ToLower() && pageViewSizeKey != Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageViewNumber && pageViewSizeKey != Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageViewSize)
                {
                    navigateUrlParameters.Add(HttpUtility.UrlEncode(pageViewSizeKey) + "=" + HttpUtility.UrlEncode(this.Request.QueryString[pageViewSizeKey]));
                }
            }

            navigateUrlParameters.Add(Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageViewSize + "=" + this.PageViewSizeDropDownList.SelectedValue);
            Response.Redirect(Globals.NavigateURL("", navigateUrlParameters.ToArray()), false);
        }

        /// <summary>
        /// Same rebuild, replacing the view mode parameter. Page_Load then reads the parameter and
        /// sets the group size for list mode.
        /// </summary>
        protected void PageViewModeDropDownList_SelectedIndexChanged(object sender, EventArgs e)
        {
            List<string> navigateUrlParameters = new List<string>();

            foreach (string pageViewModeKey in this.Request.QueryString.AllKeys)
            {
                if (pageViewModeKey != null && pageViewModeKey.ToLower() != Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageMode.ToLower() && pageViewModeKey.ToLower() != Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageAction.ToLower() && pageViewModeKey != Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageViewNumber && pageViewModeKey != Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageViewMode)
                {
                    navigateUrlParameters.Add(HttpUtility.UrlEncode(pageViewModeKey) + "=" + HttpUtility.UrlEncode(this.Request.QueryString[pageViewModeKey]));
                }
            }

            navigateUrlParameters.Add(Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageViewMode + "=" + this.PageViewModeDropDownList.SelectedValue);
            Response.Redirect(Globals.NavigateURL("", navigateUrlParameters.ToArray()), false);
        }

        /// <summary>
        /// Loads the clicked row's variant and product, then redirects to the product detail tab.
        /// Add-to-cart and buy-now requests include a page action and a quantity.
        /// </summary>
        protected void ProductListListView_ItemCommand(object sender, ListViewCommandEventArgs e)
        {
            // The first data key of the clicked item, at its display index, is read as a product
            // variant ID.
            ProductVariant productVariant = new ProductVariantController().GetProductVariant((int)this.ProductListListView.DataKeys[((ListViewDataItem)e.Item).DisplayIndex].Values[0]);
            Product product = new ProductController().GetProduct(productVariant.ProductID);

            if (e.CommandName == "AddToCart" || e.CommandName == "BuyNow")
            {
                // The quantity field is found in the clicked item, and its text is passed along
                // unvalidated.
                DotNetNuke.Web.UI.WebControls.DnnNumericTextBox ProductVariantQuantityTextBox = (DotNetNuke.Web.UI.WebControls.DnnNumericTextBox)e.Item.FindControl("productQuantityRadNumericTextBox");
                List<string> navigateUrlParameters = new List<string>();
                navigateUrlParameters.Add(Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductID + "=" + this.Server.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(product.UrlName)) ? ContentLocale.GetValue(product.Name) : ContentLocale.GetValue(product.UrlName))));

                // Like the list links, at most one scope parameter is added: category first, then
                // manufacturer, then distributor.
                if (this.category != null)
                {
                    navigateUrlParameters.Add(Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.CategoryID + "=" + this.Server.UrlEncode(Util.OptimizeQueryValue(this.category.CategoryID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(this.category.UrlName)) ? ContentLocale.GetValue(this.category.Name) : ContentLocale.GetValue(this.category.UrlName))));
                }
                else if (this.manufacturer != null)
                {
                    navigateUrlParameters.Add(Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ManufacturerID + "=" + this.Server.UrlEncode(Util.OptimizeQueryValue(this.manufacturer.ManufacturerID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(this.manufacturer.UrlName)) ? ContentLocale.GetValue(this.manufacturer.Name) : ContentLocale.GetValue(this.manufacturer.UrlName))));
                }
                else if (this.distributor != null)
                {
                    navigateUrlParameters.Add(Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.DistributorID + "=" + this.Server.UrlEncode(Util.OptimizeQueryValue(this.distributor.DistributorID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(this.distributor.UrlName)) ? ContentLocale.GetValue(this.distributor.Name) : ContentLocale.GetValue(this.distributor.UrlName))));
                }

                if (e.CommandName == "AddToCart")
                {
                    navigateUrlParameters.Add(Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageAction + "=" + Fenrotor.Business.Fenrotor.SolmeTec.Global.PageActions.AddToCart);

                    // With in-place adding on, the current URL goes along as the return URL so the
                    // detail page can send the shopper back to this list.
                    if (Configuration.ProductListAddToCartInPlace)
                    {
                        navigateUrlParameters.Add(Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ReturnUrl + "=" + this.Server.UrlEncode(Request.RawUrl));
                    }
                }
                else
                {
                    // Buy Now sends the same AddToCart page action but never a return URL.
                    navigateUrlParameters.Add(Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageAction + "=" + Fenrotor.Business.Fenrotor.SolmeTec.Global.PageActions.AddToCart);
                }

                navigateUrlParameters.Add(Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductVariantQuantity + "=" + ProductVariantQuantityTextBox.Text);
                // The product's own detail tab is used when set, and parsed as a tab ID. Otherwise
                // the default detail tab is used.
                Response.Redirect(Globals.NavigateURL(string.IsNullOrEmpty(product.ProductDetailUrl) ? this.productDetailTabID : Util.GetLocalizedTabID(int.Parse(product.ProductDetailUrl), this.PortalId), null, navigateUrlParameters.ToArray()), false);
            }
            else if (e.CommandName == "SeeDetails")
            {
                // See Details opens the product page with the same product and scope parameters,
                // without a page action or quantity.
                List<string> navigateUrlParameters = new List<string>();
                navigateUrlParameters.Add(Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductID + "=" + this.Server.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(product.UrlName)) ? ContentLocale.GetValue(product.Name) : ContentLocale.GetValue(product.UrlName))));

                if (this.category != null)
                {
                    navigateUrlParameters.Add(Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.CategoryID + "=" + this.Server.UrlEncode(Util.OptimizeQueryValue(this.category.CategoryID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(this.category.UrlName)) ? ContentLocale.GetValue(this.category.Name) : ContentLocale.GetValue(this.category.UrlName))));
                }
                else if (this.manufacturer != null)
                {
                    navigateUrlParameters.Add(Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ManufacturerID + "=" + this.Server.UrlEncode(Util.OptimizeQueryValue(this.manufacturer.ManufacturerID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(this.manufacturer.UrlName)) ? ContentLocale.GetValue(this.manufacturer.Name) : ContentLocale.GetValue(this.manufacturer.UrlName))));
                }
                else if (this.distributor != null)
                {
                    navigateUrlParameters.Add(Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.DistributorID + "=" + this.Server.UrlEncode(Util.OptimizeQueryValue(this.distributor.DistributorID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(this.distributor.UrlName)) ? ContentLocale.GetValue(this.distributor.Name) : ContentLocale.GetValue(this.distributor.UrlName))));
                }

                Response.Redirect(Globals.NavigateURL(string.IsNullOrEmpty(product.ProductDetailUrl) ? this.productDetailTabID : Util.GetLocalizedTabID(int.Parse(product.ProductDetailUrl), this.PortalId), null, navigateUrlParameters.ToArray()), false);
            }
        }

		#endregion
	}
}
