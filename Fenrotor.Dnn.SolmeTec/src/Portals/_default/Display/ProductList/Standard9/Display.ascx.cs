/*
 * Renders a storefront product list for a category, manufacturer, distributor, search query or the
 * whole catalog, together with sub-category links, breadcrumbs, paging, sort order and view-mode
 * controls. Page_Init works out the selected category, manufacturer and distributor from hidden
 * override fields and the query string, and stores them in fields that Page_Load, DataSources,
 * Page_PreRender and the item command handler all read later. On a first request, Page_Load
 * applies the paging and view settings from the query string and then calls DataSources.
 * DataSources builds a DataTable of priced, filtered and sorted products, passes it to other
 * modules and binds it to the list view. The drop-down handlers and item commands redirect to
 * rebuilt URLs instead of rebinding in place, and SetProductComparison is a client-callable method
 * that edits a per-portal session list of variants to compare.
 */
namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductList.Standard9
{
	using Fenrotor.Business.Fenrotor.SolmeTec;
	using System;
	using System.IO;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.HtmlControls;

	using Telerik.Web.UI;
	using DotNetNuke.Entities.Tabs;
	using DotNetNuke.UI.UserControls;
	using DotNetNuke.UI.Utilities;
	using DotNetNuke.Common;
	using System.Collections.Generic;
	using DotNetNuke.Services.Localization;
	using System.Linq;
	using DotNetNuke.Services.Search.Entities;
	using DotNetNuke.Services.Search.Controllers;
	using System.Threading;
	using DotNetNuke.Entities.Modules.Definitions;
	using DotNetNuke.Entities.Modules;
	using System.Data;
	using DotNetNuke.Framework;
	using System.Xml.Linq;
	using System.Text;
	using DotNetNuke.Entities.Portals;
	using DotNetNuke.Entities.Modules.Communications;
	using System.Web.UI.WebControls;
	using Fenrotor.Web.UI.DynamicControls;
	using Fenrotor.Collections.Generic;
	using Fenrotor.ComponentModel.Dnn;
	using Fenrotor.ComponentModel;
	using System.ComponentModel;
	using DotNetNuke.Entities.Host;
	using Fenrotor.Data.Dnn;
	using Fenrotor.Text;
	
	/// <summary>
	/// Provides the presentation for list of products.
	/// </summary>
	[DotNetNuke.UI.Utilities.ControlMethodClassAttribute("Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductList.Standard.Display")]
	public class Display : StorefrontPortalModuleBase
	{
		#region Control Declarations

		/// <summary>
		/// Category chosen in Page_Init from the override hidden field or the query string, and
		/// null when neither gives one. When it is set, it takes precedence over the manufacturer
		/// and distributor in DataSources, in product URLs and in item commands, but not over a
		/// search query.
		/// </summary>
		protected global::Fenrotor.Business.Fenrotor.SolmeTec.Category category;

		/// <summary>
		/// Manufacturer loaded in Page_Init from the override hidden field or the query string. It
		/// is used to select products only when there is no search query and no category.
		/// </summary>
		protected global::Fenrotor.Business.Fenrotor.SolmeTec.Manufacturer manufacturer;

		/// <summary>
		/// Distributor loaded in Page_Init from the query string only, since there is no override
		/// field for it. It comes last in precedence, after category and manufacturer.
		/// </summary>
		protected global::Fenrotor.Business.Fenrotor.SolmeTec.Distributor distributor;

		/// <summary>
		/// Default product detail tab, used for a product link whenever the product has no
		/// ProductDetailUrl of its own.
		/// </summary>
		protected int productDetailTabID;

		/// <summary>
		/// Tab that breadcrumb and sub-category links point to; each link carries a category,
		/// manufacturer or distributor query value.
		/// </summary>
		protected int productListTabID;

		/// <summary>
		/// Tab that hosts product comparison. A value of 0 turns off the compare option on every
		/// row in DataSources.
		/// </summary>
		protected int productComparisonTabID;

		/// <summary>
		/// URL of the comparison tab, computed once in Page_Init and copied into each row's
		/// compareUrl when comparison is enabled.
		/// </summary>
		protected string productComparisonTabUrl;

		/// <summary>
		/// When not empty, its integer value seeds the category id before the query string is read,
		/// so a category in the query string still replaces it.
		/// </summary>
		protected System.Web.UI.WebControls.HiddenField OverrideCategoryIDHiddenField;

		/// <summary>
		/// Plays the same role as the category override, but for the manufacturer id; the
		/// query-string value wins when both are present.
		/// </summary>
		protected System.Web.UI.WebControls.HiddenField OverrideManufacturerIDHiddenField;

		protected Literal DescriptionLiteral;

		protected ListView SubCategoryListView;

		protected LabelControl PageViewModeLabelControl;

		protected DropDownList PageViewModeDropDownList;

		protected LabelControl PageViewDisplayOrderLabelControl;

		protected DropDownList PageViewDisplayOrderDropDownList;

		protected LabelControl PageViewSizeLabelControl;

		protected DropDownList PageViewSizeDropDownList;

		/// <summary>
		/// Header pager. Every place that changes paging sets both this pager and
		/// FooterProductListDataPager to the same start row and page size, so the two stay in step.
		/// </summary>
		protected DataPager ProductListDataPager;

		protected Panel PageViewModePanel;

		protected ListView ProductListListView;

		protected DataPager FooterProductListDataPager;

		#endregion

		#region Event Handling

		#region ASP.NET

		/// <summary>
		/// Handles the Init event of the Page control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void Page_Init(object sender, System.EventArgs e)
		{
			// Registers the methods marked ControlMethod, such as SetProductComparison, so that
			// client script can call them through the DotNetNuke client API.
			ClientAPI.RegisterControlMethods(this);

			ModuleController mc = new ModuleController();

			this.productComparisonTabID = Global.GetLocalizedDefaultModuleTabID(this.PortalId, Global.ModuleDefinitionNames.ProductComparison, false);
			// The comparison URL is derived right after its tab id is resolved, so every row can
			// reuse one string instead of building its own.
			this.productComparisonTabUrl = Globals.NavigateURL(this.productComparisonTabID);

			this.productDetailTabID = Global.GetLocalizedDefaultModuleTabID(this.PortalId, Global.ModuleDefinitionNames.ProductDetail, true);
			// Tab ids for the product detail and product list pages; every link this control
			// builds starts from one of them.
			this.productListTabID = Global.GetLocalizedDefaultModuleTabID(this.PortalId, Global.ModuleDefinitionNames.ProductList, true);

			#region Breadcrumbs

			#region Manufacturer

			// The breadcrumb entries appended below are TabInfo objects built in memory, with ids
			// starting at 1000000. They carry only a name, a title and a URL, which the breadcrumb
			// and the page title in Page_PreRender read.
			int? manufacturerID = null;

			// The hidden field is read first and the query string second, so a manufacturer id in
			// the URL replaces the override. A value that is not an integer string makes int.Parse
			// throw.
			if (OverrideManufacturerIDHiddenField.Value != "")
			{
				manufacturerID = int.Parse(OverrideManufacturerIDHiddenField.Value);
			}

			// The raw query value passes through ParseOptimizedQueryValue before int.Parse. The
			// links built below pass each id through OptimizeQueryValue together with a URL name.
			if (!string.IsNullOrEmpty(Fenrotor.Dnn.Util.ParseOptimizedQueryValue(Request.QueryString[Global.QueryStringKeys.ManufacturerID])))
			{
				manufacturerID = int.Parse(Fenrotor.Dnn.Util.ParseOptimizedQueryValue(Request.QueryString[Global.QueryStringKeys.ManufacturerID]));
			}

			if (manufacturerID.HasValue)
			{
				ManufacturerController manufacturerController = new ManufacturerController();

				this.manufacturer = manufacturerController.GetManufacturer(manufacturerID.Value);

				TabInfo tab = new TabInfo();

				tab.TabID = 1000000;
				tab.TabName = manufacturer.Name.GetValue();
				tab.Title = manufacturer.PageTitle.GetValue();

				// The link uses UrlName when it is set and Name otherwise. The encoded pair
				// becomes the only extra parameter of the product list URL.
				string[] message = new string[] { Global.QueryStringKeys.ManufacturerID + "=" + Server.UrlEncode(Fenrotor.Dnn.Util.OptimizeQueryValue(manufacturer.ManufacturerID.ToString(), string.IsNullOrEmpty(manufacturer.UrlName.GetValue()) ? manufacturer.Name.GetValue() : manufacturer.UrlName.GetValue())) };
				tab.Url = Globals.NavigateURL((int)this.productListTabID, String.Empty, message);

				// Adding to ActiveTab.BreadCrumbs also feeds Page_PreRender, which folds every
				// breadcrumb title into the page title.
				this.PortalSettings.ActiveTab.BreadCrumbs.Add(tab);
			}

			#endregion

			#region Distributor

			// The distributor has no hidden-field override; only the query string can set it. Its
			// breadcrumb is appended after any manufacturer breadcrumb.
			int? distributorID = null;

			if (!string.IsNullOrEmpty(Fenrotor.Dnn.Util.ParseOptimizedQueryValue(Request.QueryString[Global.QueryStringKeys.DistributorID])))
			{
				distributorID = int.Parse(Fenrotor.Dnn.Util.ParseOptimizedQueryValue(Request.QueryString[Global.QueryStringKeys.DistributorID]));
			}

			if (distributorID.HasValue)
			{
				DistributorController distributorController = new DistributorController();

				this.distributor = distributorController.GetDistributor(distributorID.Value);

				TabInfo tab = new TabInfo();

				tab.TabID = 1000000;
				tab.TabName = distributor.Name.GetValue();
				tab.Title = distributor.PageTitle.GetValue();

				string[] message = new string[] { Global.QueryStringKeys.DistributorID + "=" + Server.UrlEncode(Fenrotor.Dnn.Util.OptimizeQueryValue(distributor.DistributorID.ToString(), string.IsNullOrEmpty(distributor.UrlName.GetValue()) ? distributor.Name.GetValue() : distributor.UrlName.GetValue())) };
				tab.Url = Globals.NavigateURL((int)this.productListTabID, String.Empty, message);

				this.PortalSettings.ActiveTab.BreadCrumbs.Add(tab);
			}
			#endregion

			#region Category

			int? categoryID = null;

			// Uses the same override order as the manufacturer: hidden field first, then the query
			// string, which replaces it.
			if (OverrideCategoryIDHiddenField.Value != "")
			{
				categoryID = int.Parse(OverrideCategoryIDHiddenField.Value);
			}

			if (!string.IsNullOrEmpty(Fenrotor.Dnn.Util.ParseOptimizedQueryValue(Request.QueryString[Global.QueryStringKeys.CategoryID])))
			{
				categoryID = int.Parse(Fenrotor.Dnn.Util.ParseOptimizedQueryValue(Request.QueryString[Global.QueryStringKeys.CategoryID]));
			}

			if (categoryID.HasValue)
			{
				CategoryController categoryController = new CategoryController();

				#region Data Validation

				// With caching on, the category is found in the cached sorted list and is null
				// when the id is not there. With NoCaching, it is read directly by id.
				if (Host.PerformanceSetting != Globals.PerformanceSettings.NoCaching)
				{
					this.category = (from c in categoryController.GetCachedSortedCategories(this.PortalId) where c.CategoryID == categoryID.Value select c).FirstOrDefault();
				}
				else
				{
					this.category = categoryController.GetCategory(categoryID.Value);
				}

				#endregion

				// The selected category is inserted at index 0 of its ancestor list, and the loop
				// walks from the end down to index 0, so breadcrumbs are added in reverse list
				// order with the selected category last. With ancestors [A, B], the list becomes
				// [C, A, B] and breadcrumbs read B, A, C, with tab ids 1000002, 1000001 and
				// 1000000.
				List<global::Fenrotor.Business.Fenrotor.SolmeTec.Category> ancestor = categoryController.GetAncestorCategories(this.category.CategoryID);

				ancestor.Insert(0, category);

				for (int i = ancestor.Count - 1; i >= 0; i--)
				{
					global::Fenrotor.Business.Fenrotor.SolmeTec.Category c = ancestor[i];

					TabInfo tab = new TabInfo();

					tab.TabID = 1000000 + i;
					tab.TabName = c.Name.GetValue();
					tab.Title = c.PageTitle.GetValue();

					string[] message = new string[] { Global.QueryStringKeys.CategoryID + "=" + Server.UrlEncode(Fenrotor.Dnn.Util.OptimizeQueryValue(c.CategoryID.ToString(), string.IsNullOrEmpty(c.UrlName.GetValue()) ? c.Name.GetValue() : c.UrlName.GetValue())) };
					tab.Url = Globals.NavigateURL((int)this.productListTabID, String.Empty, message);

					this.PortalSettings.ActiveTab.BreadCrumbs.Add(tab);
				}
			}

			#endregion

			#endregion

			//The resource path for this control typically is not the App_LocalResource folder, but rather that path of the parent page.
			this.LocalResourceFile = this.ID == null ?
				this.LocalResourceFile + Path.GetFileName(this.AppRelativeVirtualPath) :
				this.LocalResourceFile.Replace(this.ID, Path.GetFileName(this.AppRelativeVirtualPath));
		}

		#endregion

		#region AJAX

		/// <summary>
		/// Sets the product comparison for a product variant.
		/// </summary>
		/// <param name="productVariantID">The <see cref="ProductVariant"/> identity.</param>
		/// <param name="include"><c>true</c> to include; <c>false</c> to exclude.</param>
		[DotNetNuke.UI.Utilities.ControlMethod]
		public void SetProductComparison(int productVariantID, bool include)
		{
			// The comparison list is kept in session under a key suffixed with the portal id, so
			// each portal has its own list. A missing entry starts an empty list.
			List<int> value = (List<int>) SessionStore.GetValue(Global.SessionKeys.ProductComparisonList + this.PortalId);

			if (value == null)
			{
				value = new List<int>();
			}

			// The else branch runs both when include is false and when the id is already in the
			// list. In either case Remove takes the id out, and removing an id that is absent
			// leaves the list unchanged.
			if (include && !value.Contains(productVariantID))
			{
				// New ids go to the end, and the oldest are dropped from the front until the count
				// fits. With a maximum of 3 and a list [4, 7, 9], including 12 gives [4, 7, 9, 12]
				// and then [7, 9, 12].
				value.Add(productVariantID);

				// Enforce the maximum.

				while (value.Count > Configuration.ProductComparisonMaxProducts)
				{
					// Remove the first item in the list treating it as a queue.

					value.RemoveAt(0);
				}
			}
			else
			{
				value.Remove(productVariantID);
			}

			// The list is written back even when unchanged, so after the call the session always
			// holds the result.
			SessionStore.SetValue(Global.SessionKeys.ProductComparisonList + this.PortalId, value);
		}

		#endregion

		/// <summary>
		/// Handles the Load event of the Page control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void Page_Load(object sender, System.EventArgs e)
		{
			// Nothing in this branch runs on postbacks. The drop-down handlers redirect to a
			// rebuilt URL, which arrives as a new non-postback request and comes back through
			// here.
			if (!(this.IsPostBack))
			{
				// Records the raw URL of this list page, including its query string, under
				// LastViewedProductListPage.
				SessionStore.SetValue(Global.SessionKeys.LastViewedProductListPage, Request.RawUrl);

				// The panel class is first chosen from the drop-down's current value, then
				// replaced below if the query string names a view mode.
				if (this.PageViewModeDropDownList.SelectedValue == Configuration.ProductListPageViewModeDefault)
				{
					this.PageViewModePanel.CssClass = "productListStandardPageViewMode";
				}
				else
				{
					this.PageViewModePanel.CssClass = "productListStandardPageViewModeInline";
				}

				// The query value is lower-cased before comparing, so the configured vertical and
				// horizontal values must be lower case to match. Any other value leaves the
				// drop-down and the class unchanged.
				if (this.Request.QueryString[Global.QueryStringKeys.PageViewMode] != null)
				{
					if (this.Request.QueryString[Global.QueryStringKeys.PageViewMode].ToLower() == Configuration.ProductListPageViewModeVertical)
					{
						this.PageViewModeDropDownList.SelectedValue = Configuration.ProductListPageViewModeVertical;
						this.PageViewModePanel.CssClass = "productListStandardPageViewMode";
					}
					else if (this.Request.QueryString[Global.QueryStringKeys.PageViewMode].ToLower() == Configuration.ProductListPageViewModeHorizontal)
					{
						this.PageViewModeDropDownList.SelectedValue = Configuration.ProductListPageViewModeHorizontal;
						this.PageViewModePanel.CssClass = "productListStandardPageViewModeInline";
					}
				}

				// Horizontal mode sets one item per group; other modes keep whatever
				// GroupItemCount the list view already has.
				if (this.PageViewModeDropDownList.SelectedValue == Configuration.ProductListPageViewModeHorizontal)
				{
					this.ProductListListView.GroupItemCount = 1;
				}

				if (!string.IsNullOrEmpty(this.Request.QueryString[Global.QueryStringKeys.PageViewDisplayOrder]))
				{
					// The query value must be one of the drop-down's values. DataSources reads the
					// same query value again when it chooses the sort.
					this.PageViewDisplayOrderDropDownList.SelectedValue = this.Request.QueryString[Global.QueryStringKeys.PageViewDisplayOrder];
				}

				// Both pagers read the page number from the same query-string key, so page links
				// and the start-row calculation below agree.
				this.ProductListDataPager.QueryStringField = Global.QueryStringKeys.PageViewNumber;
				this.FooterProductListDataPager.QueryStringField = Global.QueryStringKeys.PageViewNumber;

				// The drop-down's selected value gives the default page size. A PageViewSize query
				// value replaces it and is also selected in the drop-down.
				int pageSize = int.Parse(this.PageViewSizeDropDownList.SelectedValue);

				if (!string.IsNullOrEmpty(this.Request.QueryString[Global.QueryStringKeys.PageViewSize]))
				{
					pageSize = int.Parse(this.Request.QueryString[Global.QueryStringKeys.PageViewSize]);

					this.PageViewSizeDropDownList.SelectedValue = this.Request.QueryString[Global.QueryStringKeys.PageViewSize];
				}

				this.ProductListDataPager.PageSize = pageSize;
				this.FooterProductListDataPager.PageSize = pageSize;

				int startRowIndex = 0;

				if (!string.IsNullOrEmpty(this.Request.QueryString[this.ProductListDataPager.QueryStringField]))
				{
					// Page numbers in the query string start at 1: page 3 with a page size of 12
					// gives a start row of (3 − 1) × 12 = 24. Without the key, the list starts at
					// row 0.
					startRowIndex = (int.Parse(this.Request.QueryString[this.ProductListDataPager.QueryStringField]) - 1) * this.ProductListDataPager.PageSize;
				}

				// The third argument, false, sets the page properties without binding data.
				// DataSources binds the list view right after.
				this.ProductListDataPager.SetPageProperties(startRowIndex, this.ProductListDataPager.PageSize, false);
				this.FooterProductListDataPager.SetPageProperties(startRowIndex, this.ProductListDataPager.PageSize, false);

				// Runs after the pager setup above, so the bind uses the start row and page size
				// just set on both pagers.
				DataSources();
			}
		}

		#region Data Sources

		/// <summary>
		/// Datasources for all controls
		/// </summary>
		private void DataSources()
		{
			// Starts empty, and each branch below replaces it with a product list. Everything else
			// in the method (variants, galleries, ratings and rows) is derived from this list.
			List<Product> product = new List<Product>();

			#region Product Lists

			ProductController productController = new ProductController();
			GalleryController galleryController = new GalleryController();

			#region Category

			DataTable dataTableCategory = new DataTable();

			// The sub-category view is hidden and left unbound when ProductListSubCategoryShow is
			// false.
			this.SubCategoryListView.Visible = Configuration.ProductListSubCategoryShow;

			if (Configuration.ProductListSubCategoryShow == true)
			{
				// The CategoryID column actually stores the category link URL, the same value that
				// goes into urlName below.
				dataTableCategory.Columns.Add(Global.QueryStringKeys.CategoryID);
				dataTableCategory.Columns.Add("imageAlternateText");
				dataTableCategory.Columns.Add("imageUrl");
				dataTableCategory.Columns.Add("imageWidth", typeof(Unit));
				dataTableCategory.Columns.Add("displayDetails");
				dataTableCategory.Columns.Add("name");
				dataTableCategory.Columns.Add("urlName");

				CategoryController theCategoryController = new CategoryController();
				// Loads the public shallow children of the selected category, passing a null
				// parent id when no category is selected.
				List<global::Fenrotor.Business.Fenrotor.SolmeTec.Category> category = theCategoryController.GetCachedPublicShallowChildCategories(this.category != null ? this.category.CategoryID : (int?)null, this.PortalId).ToList();

				List<Gallery> gallery;

				// One gallery lookup covers all child categories at once. Each child then takes
				// the first gallery whose CategoryID matches.
				if (Host.PerformanceSetting == Globals.PerformanceSettings.NoCaching)
				{
					gallery = galleryController.GetGalleriesByCategories(category.Select(c => c.CategoryID).ToList()).ToList();
				}
				else
				{
					gallery = galleryController.GetCachedGalleriesByCategories(this.PortalId, category.Select(c => c.CategoryID).ToList());
				}

				foreach (global::Fenrotor.Business.Fenrotor.SolmeTec.Category thecategory in category)
				{
					// Categories that fail IsAvailable for the current user and host address get
					// no row.
					if (theCategoryController.IsAvailable(thecategory, this.UserInfo, this.Request.UserHostAddress, this.PortalId) == true)
					{
						DataRow thesubcategory = dataTableCategory.NewRow();

						string url = Globals.NavigateURL(this.productListTabID, string.Empty, new string[] { Global.QueryStringKeys.CategoryID + "=" + Server.UrlEncode(Fenrotor.Dnn.Util.OptimizeQueryValue(thecategory.CategoryID.ToString(), string.IsNullOrEmpty(thecategory.UrlName.GetValue()) ? thecategory.Name.GetValue() : thecategory.UrlName.GetValue())) });
						Gallery thesubgallery = gallery.Where(g => g.CategoryID == thecategory.CategoryID).FirstOrDefault();

						thesubcategory[Global.QueryStringKeys.CategoryID] = url;
						thesubcategory["imageWidth"] = Unit.Pixel(Configuration.GalleryProductsThumbnailWidth);

						if (thesubgallery != null)
						{
							thesubcategory["imageAlternateText"] = thecategory.Name.GetValue();
							// The image URL points at Handler.ashx, with the object type, portal
							// id and gallery media file as query values.
							thesubcategory["imageUrl"] = "Handler.ashx?" + Global.QueryStringKeys.Type + "=" + Global.QueryStringValues.ObjectType.Category + "&" + Global.QueryStringKeys.PortalID + "=" + this.PortalId + "&" + Global.QueryStringKeys.MediaFile + "=" + thesubgallery.MediaFile.GetValue();
							thesubcategory["displayDetails"] = true;
						}
						else
						{
							thesubcategory["imageAlternateText"] = "";
							thesubcategory["imageUrl"] = "";
							thesubcategory["displayDetails"] = false;
						}

						thesubcategory["name"] = thecategory.Name.GetValue();
						thesubcategory["urlName"] = url;

						dataTableCategory.Rows.Add(thesubcategory);
					}
				}

				// The table is bound even when it has no rows.
				this.SubCategoryListView.DataSource = dataTableCategory;
				this.SubCategoryListView.DataBind();
			}

			#endregion

			#region Search

			// The product source is chosen in a fixed order: a search query first, then category,
			// manufacturer and distributor. Otherwise, all products are loaded by passing a null
			// category id.
			if (!string.IsNullOrEmpty(this.Request.QueryString[Global.QueryStringKeys.SearchQuery]))
			{
				List<int> productIDs = new List<int>();

				// The search is limited to content indexed under the product detail module
				// definition, found through the desktop module of that name in this portal.
				ModuleDefinitionInfo productDetailModuleDefinition = ModuleDefinitionController.GetModuleDefinitionByDefinitionName(Global.ModuleDefinitionNames.ProductDetail, DesktopModuleController.GetDesktopModuleByModuleName(Global.DesktopModuleNames.ProductDetail, this.PortalId).DesktopModuleID);

				SearchQuery searchQuery = new SearchQuery();

				// The search uses the current thread culture, a wildcard match on the raw query
				// text, this portal only and at most ProductSearchResultsMax hits.
				searchQuery.CultureCode = Thread.CurrentThread.CurrentCulture.Name;
				searchQuery.KeyWords = this.Request.QueryString[Global.QueryStringKeys.SearchQuery];
				searchQuery.ModuleDefIds = new List<int>() { productDetailModuleDefinition.ModuleDefID };
				searchQuery.PageSize = Configuration.ProductSearchResultsMax;
				searchQuery.PortalIds = new List<int>() { this.PortalId };
				searchQuery.SearchTypeIds = new List<int>() { 1 };
				searchQuery.WildCardSearch = true;

				SearchResults searchResults = SearchController.Instance.ModuleSearch(searchQuery);

				// Only results that carry a ProductID numeric key add an id. Any exception while
				// reading a result is caught and ignored, so the loop moves on to the next result.
				foreach (SearchResult searchResult in searchResults.Results)
				{
					try
					{
						if (searchResult.NumericKeys.ContainsKey(Global.QueryStringKeys.ProductID) == true)
						{
							productIDs.Add(searchResult.NumericKeys[Global.QueryStringKeys.ProductID]);
						}
					}
					catch
					{
					}
				}

				// The ids from the search are narrowed to the active, published products of this
				// portal; display order is decided later by the sort.
				if (Host.PerformanceSetting != Globals.PerformanceSettings.NoCaching)
				{
					product = productController.GetCachedActivePublishedProducts(this.PortalId, productIDs);
				}
				else
				{
					product = productController.GetActivePublishedProducts(this.PortalId, productIDs).ToList();
				}
			}
			else if (this.category != null)
			{
				// The description is HTML-decoded before it goes into the literal, so stored
				// encoded markup renders as HTML.
				this.DescriptionLiteral.Text = Server.HtmlDecode(this.category.Description.GetValue());

				if (Host.PerformanceSetting != Globals.PerformanceSettings.NoCaching)
				{
					product = productController.GetCachedActivePublishedProductsByCategory(this.category.CategoryID, this.PortalId);
				}
				else
				{
					product = productController.GetActivePublishedProductsByCategory(this.category.CategoryID, this.PortalId).ToList();
				}
			}
			else if (this.manufacturer != null)
			{

				this.DescriptionLiteral.Text = Server.HtmlDecode(manufacturer.Description.GetValue());

				if (Host.PerformanceSetting != Globals.PerformanceSettings.NoCaching)
				{
					product = productController.GetCachedActivePublishedProductsByManufacturer(this.manufacturer.ManufacturerID, this.PortalId);
				}
				else
				{
					product = productController.GetActivePublishedProductsByManufacturer(this.manufacturer.ManufacturerID, this.PortalId).ToList();
				}
			}
			else if (this.distributor != null)
			{
				this.DescriptionLiteral.Text = Server.HtmlDecode(this.distributor.Description.GetValue());

				if (Host.PerformanceSetting != Globals.PerformanceSettings.NoCaching)
				{
					product = productController.GetCachedActivePublishedProductsByDistributor(this.distributor.DistributorID, this.PortalId);
				}
				else
				{
					product = productController.GetActivePublishedProductsByDistributor(this.distributor.DistributorID, this.PortalId).ToList();
				}

			}
			else
			{
				// With no search, category, manufacturer or distributor, products are requested
				// with a null category id.
				if (Host.PerformanceSetting != Globals.PerformanceSettings.NoCaching)
				{
					product = productController.GetCachedActivePublishedProductsByCategory(null, this.PortalId);
				}
				else
				{
					product = productController.GetActivePublishedProductsByCategory(null, this.PortalId).ToList();
				}
			}

			#endregion

			#endregion

			#region product list

			// This table drives both sorting and paging. Name, display order, create date, price
			// and rating are filled now for every available product. The display columns are added
			// later and filled only for rows that survive the result cap.
			DataTable dataTable = new DataTable();

			dataTable.Columns.Add("productID", typeof(int));
			dataTable.Columns.Add("displayOrder", typeof(int));
			dataTable.Columns.Add("createDate", typeof(DateTime));
			dataTable.Columns.Add("productVariantID", typeof(int));
			dataTable.Columns.Add("name");
			dataTable.Columns.Add("sortOrder", typeof(int));
			dataTable.Columns.Add("price", typeof(decimal));
			dataTable.Columns.Add("rating", typeof(decimal));
			dataTable.Columns.Add("hasRating", typeof(bool));
			// Preallocates space for one row per product. Rows for unavailable products are never
			// added, so the final count can be lower.
			dataTable.MinimumCapacity = product.Count;

			SalesPromotionController salesPromotionController = new SalesPromotionController();

			ProductVariantController productVariantController = new ProductVariantController();
			ProductComponentController productComponentController = new ProductComponentController();
			ProductPartController productPartController = new ProductPartController();
			TaxClassController taxClassController = new TaxClassController();

			#region Arrays

			// Loads the default gallery of every product in the StandardProductList3 format in a
			// single call.
			List<Gallery> defaultGallery;

			if (Host.PerformanceSetting == Globals.PerformanceSettings.NoCaching)
			{
				defaultGallery = galleryController.GetDefaultGalleriesByProducts(product.Select(c => c.ProductID).ToList(), GalleryFormatType.StandardProductList3);
			}
			else
			{
				defaultGallery = galleryController.GetCachedDefaultGalleriesByProducts(this.PortalId, product.Select(c => c.ProductID).ToList(), GalleryFormatType.StandardProductList3);
			}

			// Variants are grouped by product id, so each product can reach its own variants
			// without another query.
			ILookup<int, ProductVariant> variants;

			if (Host.PerformanceSetting == Globals.PerformanceSettings.NoCaching)
			{
				variants = productVariantController.GetActivePublishedProductVariants(product.Select(c => c.ProductID).ToList()).ToLookup(c => c.ProductID);
			}
			else
			{
				variants = productVariantController.GetCachedActivePublishedProductVariants(product.Select(c => c.ProductID).ToList(), this.PortalId).ToLookup(c => c.ProductID);
			}

			Dictionary<int, ProductVariant> productVariantLookup = new Dictionary<int, ProductVariant>();

			// For each product, keeps the first variant that either has no availability rule or
			// passes IsAvailableForPurchase. Products with no such variant get no entry and are
			// left out of the table below.
			foreach (var p in product)
			{
				foreach (var pv in variants[p.ProductID])
				{
					if ((pv.AvailabilityRule == null) || (productVariantController.IsAvailableForPurchase(pv, null, this.UserInfo, this.Request.UserHostAddress, this.PortalId) == true))
					{
						productVariantLookup[p.ProductID] = pv;
						break;
					}
				}
			}

			// Stays empty when reviews are inactive, in which case every row either has no rating
			// or a rating of 0.
			Dictionary<int, double> productAverageRatings = new Dictionary<int, double>();

			if (Configuration.ProductReviewsActive == true)
			{
				if (Host.PerformanceSetting == Globals.PerformanceSettings.NoCaching)
				{
					productAverageRatings = new ProductReviewController().GetProductAverageOverallRatings(product.Select(c => c.ProductID).ToList());
				}
				else
				{
					productAverageRatings = new ProductReviewController().GetCachedProductAverageOverallRatings(this.PortalId, product.Select(c => c.ProductID).ToList());
				}
			}

			// The portal's default country code, passed to the tax estimates when prices are shown
			// including tax.
			string defaultCountryCode = Global.GetDefaultCountry(this.PortalId).IsoAlpha2Code;

			CurrencyController currencyController = new CurrencyController();
			// The numeric price column is multiplied by the currency's exchange rate. When no
			// currency is returned, the rate stays 1 and prices pass through unchanged. A price of
			// 20.00 with a rate of 1.25 is stored as 25.00.
			Currency currency = currencyController.GetCachedCurrency(this.PortalId, true);

			decimal exchangeRate = 1;

			if (currency != null)
			{
				exchangeRate = currency.ExchangeRate;
			}

			#endregion

			// Read once here; it is null when nothing has been stored for comparison in this
			// portal.
			List<int> productComparisonProductIDs = (List<int>)SessionStore.GetValue(Global.SessionKeys.ProductComparisonList + this.PortalId);

			ILookup<int, ProductComponent> productComponents;

			if (Host.PerformanceSetting == Globals.PerformanceSettings.NoCaching)
			{
				// Active components are reduced to those whose variant belongs to one of the
				// loaded products, then grouped by variant id.
				productComponents = productComponentController.GetActiveProductComponents(this.PortalId).Where(pc => (variants.SelectMany(pv => pv).Select(pv => pv.ProductVariantID).Contains(pc.ProductVariantID) == true)).ToLookup(pc => pc.ProductVariantID);
			}
			else
			{
				productComponents = productComponentController.GetCachedActiveProductComponents(this.PortalId).Where(pc => (variants.SelectMany(pv => pv).Select(pv => pv.ProductVariantID).Contains(pc.ProductVariantID) == true)).ToLookup(pc => pc.ProductVariantID);
			}

			ILookup<int, ProductPart> productPartLookup;

			if (Host.PerformanceSetting == Globals.PerformanceSettings.NoCaching)
			{
				// Keeps only parts marked Selected with a positive DefaultQuantity, grouped by
				// component id.
				productPartLookup = productPartController.GetActiveProductParts(this.PortalId).Where(pp => (pp.Selected == true) && (pp.DefaultQuantity > 0)).ToLookup(pp => pp.ProductComponentID);
			}
			else
			{
				productPartLookup = productPartController.GetCachedActiveProductParts(this.PortalId).Where(pp => (pp.Selected == true) && (pp.DefaultQuantity > 0)).ToLookup(pp => pp.ProductComponentID);
			}

			// A product gets a row only if it is purchasable (no availability rule, or
			// IsAvailableForPurchase returns true) and has a chosen variant in
			// productVariantLookup.
			foreach (Product p in product)
			{
				if ((p.AvailabilityRule == null) || (productController.IsAvailableForPurchase(p, null, this.UserInfo, this.Request.UserHostAddress, this.PortalId) == true))
				{
					ProductVariant variant = productVariantLookup.GetValueOrDefault(p.ProductID);

					if (variant != null)
					{
						DataRow dr = dataTable.NewRow();

						dr["productID"] = p.ProductID;
						dr["createDate"] = p.CreateDate;
						dr["name"] = p.Name.GetValue();
						dr["displayOrder"] = p.DisplayOrder;

						// The variant's parts are gathered through its components: first the
						// component ids from productComponents, then each component's selected
						// parts from productPartLookup.
						List<ProductComponent> productComponent = productComponents[variant.ProductVariantID].ToList();

						List<ProductPart> productParts = new List<ProductPart>();

						// ReSharper disable once ReturnValueOfPureMethodIsNotUsed
						productComponent.ForEach(pc => productParts.AddRange(productPartLookup[pc.ProductComponentID]));

						productParts.ForEach(productPart =>
						{
							// The part's product is cloned from its current variant first. The
							// part's variant is then replaced by the result of
							// CloneWithDataContract, and the cloned product is attached to it, so
							// the calculations below run on the results of these clone calls.
							Product clonedProduct = Fenrotor.Prototype.CloneWithDataContract(productPart.ProductVariant.Product);

							productPart.ProductVariant = Fenrotor.Prototype.CloneWithDataContract(productPart.ProductVariant);
							productPart.ProductVariant.Product = clonedProduct;

						});

						// Parts are combined into the variant before any price calculation; the
						// row reads the variant's Combined values afterwards.
						variant.Combine(productParts);

						// The variant is priced at its default quantity, and each part at its own
						// quantity times that default. A part quantity of 2 with a default
						// quantity of 3 is priced for 6 units.
						CartController.Instance.CalculateProduct(variant, null, variant.DefaultQuantity, null, null, null, this.UserInfo, this.Request.UserHostAddress, this.PortalId);

						productParts.ForEach(productPart => CartController.Instance.CalculateProduct(productPart.ProductVariant, productPart, productPart.Quantity * variant.DefaultQuantity, null, null, null, this.UserInfo, this.Request.UserHostAddress, this.PortalId));

						if (Configuration.ProductReviewsActive == true && p.AllowProductReview == true)
						{
							dr["hasRating"] = true;
							// Ratings are rounded to whole numbers. System.Math.Round on a double rounds
							// halves to even, so 3.5 gives 4 and 2.5 gives 2. A product with no
							// average rating gets 0.
							dr["rating"] = productAverageRatings.Any(pr => pr.Key == p.ProductID) == false ? 0.0 : System.Math.Round(productAverageRatings.Where(pr => pr.Key == p.ProductID).FirstOrDefault().Value);
						}
						else
						{
							dr["hasRating"] = false;
							dr["rating"] = 0;
						}

						// The numeric price, used only for the price sort, is the combined
						// promotional price when there is one and the combined price otherwise,
						// times the exchange rate. The price strings shown to shoppers are
						// formatted separately later.
						if (variant.CombinedPromotionPrice != null)
						{
							dr["price"] = (variant.CombinedPromotionPrice.Value) * exchangeRate;
						}
						else
						{
							dr["price"] = (variant.CombinedPrice) * exchangeRate;

						}

						dataTable.Rows.Add(dr);

					}
				}
			}

			#endregion

			#region Sorting

			if (Configuration.ProductListSortNaturalActive == true)
			{
				// For natural sort, each row gets the index of its name in a copy of all names
				// sorted with AlphanumericComparer, with null names treated as empty strings.
				// Duplicate names share the index of their first match in the sorted array.
				string[] sort = dataTable.Rows.Cast<DataRow>().Select(dr => dr.IsNull("name") ? "" : (string)dr["name"]).ToArray();

				Array.Sort(sort, new AlphanumericComparer());

				foreach (DataRow dr in dataTable.Rows)
				{
					dr["sortOrder"] = Array.FindIndex(sort, s => s == (dr.IsNull("name") ? "" : (string)dr["name"]));
				}
			}

			// The query value wins over the drop-down. A value that matches none of the configured
			// orders sets no sort and keeps the order in which rows were added.
			string orderDisplayOrder = string.IsNullOrEmpty(this.Request.QueryString[Global.QueryStringKeys.PageViewDisplayOrder]) ? this.PageViewDisplayOrderDropDownList.SelectedValue : this.Request.QueryString[Global.QueryStringKeys.PageViewDisplayOrder];

			if (orderDisplayOrder == Configuration.ProductListPageViewDisplayOrderDisplayOrderASC)
			{
				// DataTable looks up column names without regard to case when only one column
				// matches, so "Name" resolves to the name column.
				dataTable.DefaultView.Sort = "displayOrder ASC, Name ASC";
			}
			else if (orderDisplayOrder == Configuration.ProductListPageViewDisplayOrderDINameASC)
			{
				if (Configuration.ProductListSortNaturalActive == true)
				{
					dataTable.DefaultView.Sort = "sortOrder ASC";
				}
				else
				{
					dataTable.DefaultView.Sort = "Name ASC";
				}
			}
			else if (orderDisplayOrder == Configuration.ProductListPageViewDisplayOrderDINameDESC)
			{
				if (Configuration.ProductListSortNaturalActive == true)
				{
					dataTable.DefaultView.Sort = "sortOrder DESC";
				}
				else
				{
					dataTable.DefaultView.Sort = "Name DESC";
				}
			}
			else if (orderDisplayOrder == Configuration.ProductListPageViewDisplayOrderDateASC)
			{
				dataTable.DefaultView.Sort = "createDate ASC";
			}
			else if (orderDisplayOrder == Configuration.ProductListPageViewDisplayOrderDateDESC)
			{
				dataTable.DefaultView.Sort = "createDate DESC";
			}
			else if (orderDisplayOrder == Configuration.ProductListPageViewDisplayOrderPriceASC)
			{
				dataTable.DefaultView.Sort = "price ASC";
			}
			else if (orderDisplayOrder == Configuration.ProductListPageViewDisplayOrderPriceDESC)
			{
				dataTable.DefaultView.Sort = "price DESC";
			}

			// ToTable materializes the view in its sorted order, so the result cap, the detail
			// loop and data binding all follow the chosen sort.
			dataTable = dataTable.DefaultView.ToTable();

			#endregion

			#region Module Communication

			// The event names the product list definition as sender and the product filter
			// definition as target, and carries the sorted table as its value.
			ModuleCommunicationEventArgs eventArgs = new ModuleCommunicationEventArgs();

			eventArgs.Sender = Global.ModuleDefinitionNames.ProductList;
			eventArgs.Target = Global.ModuleDefinitionNames.ProductFilter;
			// Other modules receive the sorted table before the result cap is applied and before
			// the detail columns are added. The cast requires this control to sit two levels below
			// a ViewSolmeTecProductList; anywhere else it throws InvalidCastException.
			eventArgs.Value = dataTable;

			((ViewSolmeTecProductList)this.Parent.Parent).RouteInterModuleCommunication(this, eventArgs);

			#endregion

			#region Limits

			// Reads the license set for this control type through the DNN license provider, using
			// the public-key token and this module's context.
			LicenseSet appLink = (LicenseSet)new DnnLicenseProvider().GetLicense(LicenseManager.CurrentContext, this.GetType(), new LicenseControl(Global.Tokens.PublicKey, this.GetPortalModuleContext(this)), true);
			List<ApplicationLicense> check = appLink.ApplicationLicenses;

			// When any license edition, lower-cased, equals the fixed edition string, the table is
			// cut to its first 10 rows; otherwise it is cut to ProductListResultsMax. Both cuts go
			// through CopyToDataTable, which needs at least one row, and run only when the count
			// exceeds the limit.
			if (check.Exists(c => c.Edition.ToLower() == "GFN88RQ5ZVMM82DYTSA4MITBJTHGZPRWI90VPORPPXIXG9RUL6VTUW4LF3ZW"))
			{
				if (dataTable.Rows.Count > 10)
				{
					dataTable = dataTable.DefaultView.ToTable().Rows.Cast<DataRow>().Take(10).CopyToDataTable();
				}
			}
			else if (dataTable.Rows.Count > Configuration.ProductListResultsMax)
			{
				dataTable = dataTable.DefaultView.ToTable().Rows.Cast<DataRow>().Take(Configuration.ProductListResultsMax).CopyToDataTable();
			}

			// Both pagers are hidden for an empty list and shown otherwise.
			if (dataTable.Rows.Count == 0)
			{
				this.ProductListDataPager.Visible = false;
				this.FooterProductListDataPager.Visible = false;
			}
			else
			{
				this.ProductListDataPager.Visible = true;
				this.FooterProductListDataPager.Visible = true;
			}

			#endregion

			#region Detail Columns

			// Display columns are added only after the cap, so only the kept rows get detail work.
			// A row skipped by the loop below keeps DBNull in all of them.
			dataTable.Columns.Add("thumbnailImageUrl");
			dataTable.Columns.Add("thumbnailMediaWidth", typeof(Unit));
			dataTable.Columns.Add("thumbnailMediaAlternateText");
			dataTable.Columns.Add("thumbnailMediaAvailable", typeof(bool));
			dataTable.Columns.Add("url");
			dataTable.Columns.Add("description");
			dataTable.Columns.Add("showDescription", typeof(bool));
			dataTable.Columns.Add("hasSalesPrice", typeof(bool));
			dataTable.Columns.Add("salesPrice");
			dataTable.Columns.Add("salesPriceText");
			dataTable.Columns.Add("hasListPrice", typeof(bool));
			dataTable.Columns.Add("listPrice");
			dataTable.Columns.Add("showPrice", typeof(bool));
			dataTable.Columns.Add("regularPrice");
			dataTable.Columns.Add("showSavings", typeof(bool));
			dataTable.Columns.Add("savings");
			dataTable.Columns.Add("priceText");
			dataTable.Columns.Add("displayPrice");
			dataTable.Columns.Add("displayText");
			dataTable.Columns.Add("quantityMinimum");
			dataTable.Columns.Add("quantityMaximum");
			dataTable.Columns.Add("quantityIncrements");
			dataTable.Columns.Add("showQuantity", typeof(bool));
			dataTable.Columns.Add("addToCartEnabled", typeof(bool));
			dataTable.Columns.Add("quantityInventory");
			dataTable.Columns.Add("quantityIndefinitelyAvailable", typeof(bool));
			dataTable.Columns.Add("quantityInventoryUnitPlural");
			dataTable.Columns.Add("quantityInventoryUnitSingular");
			dataTable.Columns.Add("quantityInventoryUnitEnabled", typeof(bool));
			dataTable.Columns.Add("showSeeDetails", typeof(bool));
			dataTable.Columns.Add("showAddToCart", typeof(bool));
			dataTable.Columns.Add("showBuyNow", typeof(bool));
			dataTable.Columns.Add("compareEnabled", typeof(bool));
			dataTable.Columns.Add("compareText", typeof(bool));
			dataTable.Columns.Add("compareVariantID");
			dataTable.Columns.Add("compareUrl");

			#endregion

			foreach (DataRow dr in dataTable.Rows)
			{
				// Each row's product is found again in the product list by id. Every row was
				// created from that list, so a product is always found.
				Product p = product.Where(p2 => p2.ProductID == (int)dr["productID"]).FirstOrDefault();

				#region Validation

				ProductVariant variant;

				// Rows whose product has no chosen variant are skipped. Building the table already
				// required a variant, so this repeats that condition.
				if (productVariantLookup.TryGetValue(p.ProductID, out variant) == false)
				{
					continue;
				}

				if (Configuration.GeneralPriceDisplayMode == (int)GeneralPriceDisplayMode.PriceInclTax)
				{
					// In tax-inclusive display mode, tax is estimated for the variant and for each
					// distinct combined variant before their WithTax values are formatted below.
					taxClassController.EstimateProductTax(p, variant, null, null, null, this.PortalId, defaultCountryCode, this.UserInfo, SalesOrderOriginType.Internet);

					variant.CombinedProductVariants.Distinct().ToList().ForEach(combinedVariant =>
					{
						// ReSharper disable once ReturnValueOfPureMethodIsNotUsed
						taxClassController.EstimateProductTax(combinedVariant.Product, combinedVariant, null, null, null, this.PortalId, defaultCountryCode, this.UserInfo, SalesOrderOriginType.Internet);
					});
				}

				#endregion

				#region Catalog

				dr["productVariantID"] = variant.ProductVariantID;

				dr["name"] = p.Name.GetValue();

				// The thumbnail comes from this product's default gallery. Without one, only the
				// width is set and thumbnailMediaAvailable is false.
				Gallery dpl = defaultGallery.Where(g => g.ProductID == p.ProductID).FirstOrDefault();

				dr["thumbnailMediaWidth"] = Unit.Pixel(Configuration.GalleryProductsThumbnailWidth);

				if (dpl != null)
				{
					dr["thumbnailImageUrl"] = "Handler.ashx?" + Global.QueryStringKeys.Type + "=" + Global.QueryStringValues.ObjectType.Product + "&" + Global.QueryStringKeys.PortalID + "=" + this.PortalId + "&" + Global.QueryStringKeys.MediaFile + "=" + dpl.MediaFile.GetValue();
					dr["thumbnailMediaAlternateText"] = dpl.AlternateText.GetValue();
					dr["thumbnailMediaAvailable"] = true;
				}
				else
				{
					dr["thumbnailMediaAvailable"] = false;
				}

				// Comparison is off when it is globally inactive, when the comparison tab id is 0
				// or when the variant disallows it. compareVariantID is filled in either case.
				if (Configuration.ProductComparisonActive == false || this.productComparisonTabID == 0 || variant.AllowProductComparison == false)
				{
					dr["compareEnabled"] = false;
					dr["compareText"] = false;
					dr["compareVariantID"] = variant.ProductVariantID;
					dr["compareUrl"] = "";
				}
				else
				{
					dr["compareEnabled"] = true;
					// compareText is true when the variant is already in the session comparison
					// list read earlier; a null list counts as empty.
					dr["compareText"] = productComparisonProductIDs != null && productComparisonProductIDs.Contains(variant.ProductVariantID);
					dr["compareVariantID"] = variant.ProductVariantID;
					dr["compareUrl"] = productComparisonTabUrl;
				}

				#endregion

				#region URL

				// The product link carries the product id plus, as context, only the first of
				// category, manufacturer or distributor that is set.
				List<string> message = new List<string>();

				message.Add(Global.QueryStringKeys.ProductID + "=" + Server.UrlEncode(Fenrotor.Dnn.Util.OptimizeQueryValue(p.ProductID.ToString(), string.IsNullOrEmpty(p.UrlName.GetValue()) ? p.Name.GetValue() : p.UrlName.GetValue())));

				if (this.category != null)
				{
					message.Add(Global.QueryStringKeys.CategoryID + "=" + Server.UrlEncode(Fenrotor.Dnn.Util.OptimizeQueryValue(category.CategoryID.ToString(), string.IsNullOrEmpty(category.UrlName.GetValue()) ? category.Name.GetValue() : category.UrlName.GetValue())));
				}
				else if (this.manufacturer != null)
				{
					message.Add(Global.QueryStringKeys.ManufacturerID + "=" + Server.UrlEncode(Fenrotor.Dnn.Util.OptimizeQueryValue(manufacturer.ManufacturerID.ToString(), string.IsNullOrEmpty(manufacturer.UrlName.GetValue()) ? manufacturer.Name.GetValue() : manufacturer.UrlName.GetValue())));
				}
				else if (this.distributor != null)
				{
					message.Add(Global.QueryStringKeys.DistributorID + "=" + Server.UrlEncode(Fenrotor.Dnn.Util.OptimizeQueryValue(distributor.DistributorID.ToString(), string.IsNullOrEmpty(distributor.UrlName.GetValue()) ? distributor.Name.GetValue() : distributor.UrlName.GetValue())));
				}

				// When ProductDetailUrl is set, it is parsed as a tab id and localized for this
				// portal; otherwise the default product detail tab is used.
				dr["url"] = Globals.NavigateURL(string.IsNullOrEmpty(p.ProductDetailUrl) ? productDetailTabID : Fenrotor.Dnn.Util.GetLocalizedTabID(int.Parse(p.ProductDetailUrl), this.PortalId), string.Empty, message.ToArray());

				dr["quantityMaximum"] = dr["quantityMinimum"];

				#endregion

				#region Details

				dr["description"] = Server.HtmlDecode(p.Summary.GetValue());
				dr["showDescription"] = true;

				// The sale price uses the tax-inclusive FormatCurrency overload only in
				// tax-inclusive display mode; otherwise the net promotional price is formatted.
				if (variant.CombinedPromotionPrice != null)
				{
					dr["hasSalesPrice"] = true;
					dr["salesPrice"] = Configuration.GeneralPriceDisplayMode == (int)GeneralPriceDisplayMode.PriceInclTax ? CurrencyController.Instance.FormatCurrency(this.PortalId, variant.CombinedPromotionPrice.Value, variant.CombinedPromotionPriceWithTax.Value) : CurrencyController.Instance.FormatCurrency(this.PortalId, variant.CombinedPromotionPrice.Value);
					dr["salesPriceText"] = Global.LocalizedStrings.CurrentPrice_Text;
				}
				else
				{
					dr["hasSalesPrice"] = false;
					dr["salesPrice"] = "";
					dr["salesPriceText"] = "";
				}

				// The list price comes from the combined MSRP and is blank when there is none.
				// Whether it shows also depends on ShowMSRP and the configuration below.
				if (variant.CombinedMSRP != null)
				{
					dr["hasListPrice"] = true;
					dr["listPrice"] = Configuration.GeneralPriceDisplayMode == (int)GeneralPriceDisplayMode.PriceInclTax ? CurrencyController.Instance.FormatCurrency(this.PortalId, variant.CombinedMSRP.Value, variant.CombinedMSRPWithTax.Value) : CurrencyController.Instance.FormatCurrency(this.PortalId, variant.CombinedMSRP.Value);
				}
				else
				{
					dr["hasListPrice"] = false;
					dr["listPrice"] = "";
				}

				dr["showPrice"] = true;
				// The regular price is formatted for every row; showPrice, computed at the end,
				// decides whether it appears.
				dr["regularPrice"] = Configuration.GeneralPriceDisplayMode == (int)GeneralPriceDisplayMode.PriceInclTax ? CurrencyController.Instance.FormatCurrency(this.PortalId, (decimal?)variant.CombinedPrice, (decimal?)variant.CombinedPriceWithTax) : CurrencyController.Instance.FormatCurrency(this.PortalId, (decimal?)variant.CombinedPrice);

				// A recurring interval of 0 gives no recurring text. For an interval of 1, the
				// count argument is an empty string, so only the localized interval type appears;
				// for 3, the format receives 3 and the localized type.
				if (variant.RecurringInterval == 0)
				{
					dr["priceText"] = "";
				}
				else
				{
					dr["priceText"] = string.Format(Localization.GetString(Global.LocalizedStrings.Format_RecurringInterval, Global.FilePaths.LocalSharedResourceFile), variant.RecurringInterval == 1 ? "" : (object)variant.RecurringInterval, Localization.GetString(variant.RecurringIntervalType.ToString(), Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalRecurringIntervalTypeResourceFile));
				}

				// Display price and text start as the sale price. A non-empty PriceText below
				// replaces them and turns off the sale price, savings and recurring text.
				dr["displayPrice"] = dr["salesPrice"];
				dr["displayText"] = dr["salesPriceText"];

				// Savings percentages are scaled by 100 and rounded up: a percent savings of 0.125
				// gives Ceiling(12.5) = 13.
				if (variant.CombinedSavings > 0)
				{
					if (Configuration.GeneralPriceDisplayMode == (int)GeneralPriceDisplayMode.PriceInclTax)
					{
						dr["savings"] = CurrencyController.Instance.FormatCurrency(this.PortalId, (decimal?)variant.CombinedSavingsWithTax) + "" + System.Math.Ceiling(variant.CombinedPercentSavingsWithTax * 100) + "";
					}
					else
					{
						dr["savings"] = CurrencyController.Instance.FormatCurrency(this.PortalId, (decimal?)variant.CombinedSavings) + "" + System.Math.Ceiling(variant.CombinedPercentSavings * 100) + "";
					}

					dr["showSavings"] = true;
				}
				else
				{
					dr["savings"] = "";
					dr["showSavings"] = false;
				}

				if (!string.IsNullOrEmpty(variant.PriceText.GetValue()))
				{
					dr["displayPrice"] = variant.PriceText.GetValue();
					dr["displayText"] = "";
					dr["hasSalesPrice"] = false;
					dr["showSavings"] = false;
					dr["priceText"] = "";
				}

				// These are defaults that the purchasable branch below may override;
				// quantityIncrements becomes MinOrderQuantity when one is set.
				dr["quantityIncrements"] = 1;
				dr["addToCartEnabled"] = true;
				dr["quantityInventoryUnitPlural"] = "";
				dr["quantityInventoryUnitSingular"] = "";

				// Quantity entry and add to cart are allowed only for internet orders, when both
				// neither the product nor the variant has a dynamic form code and the variant is
				// counted by quantity. Every other case disables both.
				if ((p.AllowInternetOrder == true) &&
					(new Code(p.DynamicFormCode).Type == CodeType.Choice) &&
					(new Code(variant.DynamicFormCode).Type == CodeType.Choice) &&
					(variant.InventoryUnitType == (int)Fenrotor.Business.Fenrotor.SolmeTec.InventoryUnitType.Quantity))
				{
					dr["showQuantity"] = true;
					dr["addToCartEnabled"] = true;
					dr["quantityInventoryUnitEnabled"] = true;

					if (variant.MinOrderQuantity != null)
					{
						dr["quantityMinimum"] = variant.MinOrderQuantity.ToString();
						dr["quantityIncrements"] = variant.MinOrderQuantity;
					}

					if (variant.MaxOrderQuantity != null)
					{
						dr["quantityMaximum"] = variant.MaxOrderQuantity.ToString();
					}

					// When a minimum is set and the maximum equals it (for example, both are 5),
					// quantityIndefinitelyAvailable is false. Any other combination, including no
					// minimum, sets it true.
					if ((variant.MinOrderQuantity != null) && (variant.MaxOrderQuantity == variant.MinOrderQuantity))
					{
						dr["quantityIndefinitelyAvailable"] = false;
					}
					else
					{
						dr["quantityIndefinitelyAvailable"] = true;
					}

					// When the variant has no inventory of its own, one is derived from its
					// selected parts. For each part with inventory whose empty behavior is not
					// Ignore, inventory is divided by the part's minimum order quantity (1 when
					// none) and rounded down, and the smallest result wins. Parts with 17 and 9 in
					// stock and minimums of 5 and 2 give 3 and 4, so inventory is 3. If no part
					// qualifies, it stays null.
					int? quantityInventory = variant.Inventory;

					if (quantityInventory == null)
					{
						foreach (ProductComponent productComponent in productComponents[variant.ProductVariantID])
						{
							foreach (ProductPart productPart in productPartLookup[productComponent.ProductComponentID])
							{
								if ((productPart.ProductVariant.Inventory != null) && (productPart.ProductVariant.InventoryEmptyBehavior != (int)InventoryEmptyBehavior.Ignore))
								{
									int productPartMinOrderQuantity;

									// ReSharper disable once ConditionIsAlwaysTrueOrFalse
									if (productPart.MinOrderQuantity == null)
									{
										productPartMinOrderQuantity = 1;
									}
									else
									{
										productPartMinOrderQuantity = productPart.MinOrderQuantity.Value;
									}

									int quantityPartInventory = (int)System.Math.Floor((double)productPart.ProductVariant.Inventory.Value / (double)productPartMinOrderQuantity);

									if (quantityInventory != null)
									{
										if (quantityPartInventory < quantityInventory)
										{
											quantityInventory = quantityPartInventory;
										}
									}
									else
									{
										quantityInventory = quantityPartInventory;
									}
								}
							}
						}
					}

					// Null inventory means no limit is known, and buying stays enabled. Otherwise,
					// buying is enabled only if inventory covers the default quantity. An
					// inventory of 2 with a default quantity of 3 turns off both the quantity box
					// and add to cart.
					int quantityDefault = variant.DefaultQuantity;

					// ReSharper disable once UseNullPropagation
					if (quantityInventory == null)
					{
						dr["addToCartEnabled"] = true;
						dr["showQuantity"] = true;
					}
					else if ((quantityInventory != null) && (quantityInventory >= quantityDefault))
					{
						dr["addToCartEnabled"] = true;
						dr["showQuantity"] = true;
						dr["quantityInventory"] = quantityInventory.ToString();
					}
					else
					{
						dr["addToCartEnabled"] = false;
						dr["showQuantity"] = false;
					}
				}
				else
				{
					dr["showQuantity"] = false;
					dr["addToCartEnabled"] = false;
					dr["quantityInventoryUnitEnabled"] = false;
				}

				// Each computed flag is finally ANDed with the product's own show setting and the
				// list configuration; showAddToCart and showBuyNow also require addToCartEnabled.
				dr["showDescription"] = ((bool)dr["showDescription"] && Configuration.ProductListSummaryShow);
				dr["showPrice"] = ((bool)dr["showPrice"] && p.ShowPrice && Configuration.ProductListPriceShow);
				dr["hasSalesPrice"] = ((bool)dr["hasSalesPrice"] && p.ShowPrice && Configuration.ProductListPriceShow);
				dr["showSavings"] = ((bool)dr["showSavings"] && p.ShowSavings && Configuration.ProductListSavingsShow);
				dr["hasListPrice"] = ((bool)dr["hasListPrice"] && p.ShowMSRP && Configuration.ProductListMSRPShow);
				dr["showQuantity"] = ((bool)dr["showQuantity"] && p.ShowQuantity && Configuration.ProductListQuantityShow);
				dr["showSeeDetails"] = (p.ShowSeeDetails && Configuration.ProductListSeeDetailsShow);
				dr["showAddToCart"] = ((bool)dr["addToCartEnabled"] && p.ShowAddToCart && Configuration.ProductListAddToCartShow);
				dr["showBuyNow"] = ((bool)dr["addToCartEnabled"] && p.ShowBuyNow && Configuration.ProductListBuyNowShow);

				#endregion
			}

			#region Gallery Controllers

			// The list view pages through this whole table using the pager settings from
			// Page_Load, rendering only the current page's rows.
			this.ProductListListView.DataSource = dataTable;

			this.ProductListListView.DataBind();

			#endregion
		}
		#endregion

		/// <summary>
		/// Handles the PreRender event of the Page control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void Page_PreRender(object sender, System.EventArgs e)
		{
			#region Head

			// The title starts with the portal name, and each breadcrumb is folded in with the
			// localized pattern, using the breadcrumb's title or, when that is empty, its
			// localized name. With a pattern of "{0} > {1}" and breadcrumbs Shoes and Boots, the
			// title becomes "Portal > Shoes > Boots".
			string titlePattern = Localization.GetString(Global.LocalizedStrings.Format_PageTitle, Global.FilePaths.LocalSharedResourceFile);

			this.Page.Header.Title = this.PortalSettings.PortalName;

			foreach (TabInfo tab in this.PortalSettings.ActiveTab.BreadCrumbs)
			{
				this.Page.Header.Title = string.Format(titlePattern, this.Page.Header.Title, string.IsNullOrEmpty(tab.Title) ? tab.LocalizedTabName : tab.Title);
			}

			// Meta tags are written for the manufacturer, then the distributor, then the category.
			// Each block appends to the same keyword and description tags, so when several are set
			// their texts build up in that order.
			if (manufacturer != null)
			{
				#region Keywords

				if (!string.IsNullOrEmpty(manufacturer.MetaKeywords.GetValue()))
				{
					// An existing metaKeywords control is reused; otherwise, one is created and
					// added to the head. New keywords follow ", " when the tag already has
					// content.
					HtmlMeta htmlMeta = (HtmlMeta)this.Page.FindControl("metaKeywords");

					if (htmlMeta == null)
					{
						htmlMeta = new HtmlMeta();
						htmlMeta.ID = "metaKeywords";
						htmlMeta.Name = "keywords";
						// ReSharper disable once RedundantAssignment
						htmlMeta.Content = "";

						this.Page.Header.Controls.Add(htmlMeta);
					}

					// ReSharper disable ConditionIsAlwaysTrueOrFalse
					if (!string.IsNullOrEmpty(htmlMeta.Content))
					{
						htmlMeta.Content += ", ";
					}
					// ReSharper restore ConditionIsAlwaysTrueOrFalse

					htmlMeta.Content += manufacturer.MetaKeywords.GetValue();

					htmlMeta.Visible = true;
				}

				#endregion

				#region Description

				// The explicit meta description is preferred; otherwise, the description with HTML
				// stripped is used. Nothing is written when both are empty.
				string manufacturerMetaDescription = manufacturer.MetaDescription.GetValue();

				if (string.IsNullOrEmpty(manufacturerMetaDescription))
				{
					manufacturerMetaDescription = manufacturer.Description.GetValue().StripHtml();
				}

				if (!string.IsNullOrEmpty(manufacturerMetaDescription))
				{
					HtmlMeta htmlMeta = (HtmlMeta)this.Page.FindControl("metaDescription");

					if (htmlMeta == null)
					{
						htmlMeta = new HtmlMeta();
						htmlMeta.ID = "metaDescription";
						htmlMeta.Name = "description";
						// ReSharper disable once RedundantAssignment
						htmlMeta.Content = "";

						this.Page.Header.Controls.Add(htmlMeta);
					}

					// ReSharper disable ConditionIsAlwaysTrueOrFalse
					if (!string.IsNullOrEmpty(htmlMeta.Content))
					{
						htmlMeta.Content += " ";
					}
					// ReSharper restore ConditionIsAlwaysTrueOrFalse

					htmlMeta.Content += manufacturerMetaDescription;

					htmlMeta.Visible = true;
				}

				#endregion

				// Looks for lblPageHeading, then lblPageTitle, in the container of the control two
				// levels up. This block and the two below each set the label text in turn, so the
				// category name wins over the distributor, and the distributor over the
				// manufacturer.
				Control control = Fenrotor.Web.UI.WebControls.Util.FindControlRecursiveByMatchingType<Label>(((StorefrontPortalModuleBase)this.Parent.Parent).ContainerControl, "lblPageHeading") ?? Fenrotor.Web.UI.WebControls.Util.FindControlRecursiveByMatchingType<Label>(((StorefrontPortalModuleBase)this.Parent.Parent).ContainerControl, "lblPageTitle");

				if (control != null && control is Label)
				{
					((Label)control).Text = this.manufacturer.Name.GetValue();
				}
			}

			// Repeats the manufacturer steps for the distributor, appending after any manufacturer
			// keywords and description.
			if (distributor != null)
			{
				#region Keywords

				if (!string.IsNullOrEmpty(this.distributor.MetaKeywords.GetValue()))
				{
					HtmlMeta htmlMeta = (HtmlMeta)this.Page.FindControl("metaKeywords");

					if (htmlMeta == null)
					{
						htmlMeta = new HtmlMeta();
						htmlMeta.ID = "metaKeywords";
						htmlMeta.Name = "keywords";
						// ReSharper disable once RedundantAssignment
						htmlMeta.Content = "";

						this.Page.Header.Controls.Add(htmlMeta);
					}

					// ReSharper disable ConditionIsAlwaysTrueOrFalse
					if (!string.IsNullOrEmpty(htmlMeta.Content))
					{
						htmlMeta.Content += ", ";
					}
					// ReSharper restore ConditionIsAlwaysTrueOrFalse

					htmlMeta.Content += this.distributor.MetaKeywords.GetValue();

					htmlMeta.Visible = true;
				}

				#endregion

				#region Description

				string categoryMetaDescription = this.distributor.MetaDescription.GetValue();

				if (string.IsNullOrEmpty(categoryMetaDescription))
				{
					categoryMetaDescription = this.distributor.Description.GetValue().StripHtml();
				}

				if (!string.IsNullOrEmpty(categoryMetaDescription))
				{
					HtmlMeta htmlMeta = (HtmlMeta)this.Page.FindControl("metaDescription");

					if (htmlMeta == null)
					{
						htmlMeta = new HtmlMeta();
						htmlMeta.ID = "metaDescription";
						htmlMeta.Name = "description";
						// ReSharper disable once RedundantAssignment
						htmlMeta.Content = "";

						this.Page.Header.Controls.Add(htmlMeta);
					}

					// ReSharper disable ConditionIsAlwaysTrueOrFalse
					if (!string.IsNullOrEmpty(htmlMeta.Content))
					{
						htmlMeta.Content += " ";
					}
					// ReSharper restore ConditionIsAlwaysTrueOrFalse

					htmlMeta.Content += categoryMetaDescription;

					htmlMeta.Visible = true;
				}

				#endregion

				Control control = Fenrotor.Web.UI.WebControls.Util.FindControlRecursiveByMatchingType<Label>(((StorefrontPortalModuleBase)this.Parent.Parent).ContainerControl, "lblPageHeading") ?? Fenrotor.Web.UI.WebControls.Util.FindControlRecursiveByMatchingType<Label>(((StorefrontPortalModuleBase)this.Parent.Parent).ContainerControl, "lblPageTitle");

				if (control != null && control is Label)
				{
					((Label)control).Text = this.distributor.Name.GetValue();
				}
			}

			// The category block runs last, so its keywords and description follow any
			// manufacturer or distributor text, and its name becomes the final heading.
			if (category != null)
			{
				#region Keywords

				if (!string.IsNullOrEmpty(this.category.MetaKeywords.GetValue()))
				{
					HtmlMeta htmlMeta = (HtmlMeta)this.Page.FindControl("metaKeywords");

					if (htmlMeta == null)
					{
						htmlMeta = new HtmlMeta();
						htmlMeta.ID = "metaKeywords";
						htmlMeta.Name = "keywords";
						// ReSharper disable once RedundantAssignment
						htmlMeta.Content = "";

						this.Page.Header.Controls.Add(htmlMeta);
					}

					// ReSharper disable ConditionIsAlwaysTrueOrFalse
					if (!string.IsNullOrEmpty(htmlMeta.Content))
					{
						htmlMeta.Content += ", ";
					}
					// ReSharper restore ConditionIsAlwaysTrueOrFalse

					htmlMeta.Content += this.category.MetaKeywords.GetValue();

					htmlMeta.Visible = true;
				}

				#endregion

				#region Description

				string categoryMetaDescription = this.category.MetaDescription.GetValue();

				if (string.IsNullOrEmpty(categoryMetaDescription))
				{
					categoryMetaDescription = this.category.Description.GetValue().StripHtml();
				}

				if (!string.IsNullOrEmpty(categoryMetaDescription))
				{
					HtmlMeta htmlMeta = (HtmlMeta)this.Page.FindControl("metaDescription");

					if (htmlMeta == null)
					{
						htmlMeta = new HtmlMeta();
						htmlMeta.ID = "metaDescription";
						htmlMeta.Name = "description";
						// ReSharper disable once RedundantAssignment
						htmlMeta.Content = "";

						this.Page.Header.Controls.Add(htmlMeta);
					}

					// ReSharper disable ConditionIsAlwaysTrueOrFalse
					if (!string.IsNullOrEmpty(htmlMeta.Content))
					{
						htmlMeta.Content += " ";
					}
					// ReSharper restore ConditionIsAlwaysTrueOrFalse

					htmlMeta.Content += categoryMetaDescription;

					htmlMeta.Visible = true;
				}

				#endregion

				Control control = Fenrotor.Web.UI.WebControls.Util.FindControlRecursiveByMatchingType<Label>(((StorefrontPortalModuleBase)this.Parent.Parent).ContainerControl, "lblPageHeading") ?? Fenrotor.Web.UI.WebControls.Util.FindControlRecursiveByMatchingType<Label>(((StorefrontPortalModuleBase)this.Parent.Parent).ContainerControl, "lblPageTitle");

				if (control != null && control is Label)
				{
					((Label)control).Text = this.category.Name.GetValue();
				}
			}

			#endregion
		}

		/// <summary>
		/// Forward routine to postpone the value for pager on the list view with the databind.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Web.UI.WebControls.PagePropertiesChangingEventArgs"/> instance containing the event data.</param>
		protected void ProductListListView_PagePropertiesChanging(object sender, PagePropertiesChangingEventArgs e)
		{
			// Both pagers are set from the same event values without binding data, so the header
			// and footer always show the same position.
			this.ProductListDataPager.SetPageProperties(e.StartRowIndex, e.MaximumRows, false);
			this.FooterProductListDataPager.SetPageProperties(e.StartRowIndex, e.MaximumRows, false);
		}

		/// <summary>
		/// Handles the PreRender event of the ProductListDataPager control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		protected void ProductListDataPager_PreRender(object sender, EventArgs e)
		{
			// Starts the recursive walk over the pager's child controls.
			this.ProductListDataPager_PreRender(((DataPager)sender).Controls);
		}

		/// <summary>
		/// Localizes the labels within the data pager.
		/// </summary>
		/// <param name="c">A <see cref="ControlCollection"/> to search.</param>
		private void ProductListDataPager_PreRender(ControlCollection c)
		{
			// A null collection ends this branch of the recursion.
			if (c == null)
			{
				return;
			}

			foreach (Control control in c)
			{
				// Only controls whose exact type is HyperLink are processed. Any other control,
				// including a subclass of HyperLink, is searched recursively through its children
				// instead.
				if (control.GetType() == typeof(HyperLink))
				{
					HyperLink hyperLink = (HyperLink)control;

					// Pager links are matched by the English texts Previous and Next and given the
					// localized Pager_Previous and Pager_Next strings; other links keep their
					// text.
					if (hyperLink.Text == "Previous")
					{
						hyperLink.Text = Localization.GetString("Pager_Previous", this.LocalResourceFile);
					}
					else if (hyperLink.Text == "Next")
					{
						hyperLink.Text = Localization.GetString("Pager_Next", this.LocalResourceFile);
					}

					// Links with a query string are rebuilt through NavigateURL from their query
					// pairs, leaving out null keys, the page-number key and the portal key,
					// compared without regard to case.
					if (hyperLink.NavigateUrl.IndexOf("?") >= 0)
					{
						System.Collections.Specialized.NameValueCollection queryString = HttpUtility.ParseQueryString(hyperLink.NavigateUrl.Substring(hyperLink.NavigateUrl.IndexOf("?")));

						List<string> message = new List<string>();

						foreach (string key in queryString.AllKeys)
						{
							if ((key != null) && (key.ToLower() != Global.QueryStringKeys.PageViewNumber.ToLower()) && (key.ToLower() != Global.QueryStringKeys.PortalID.ToLower()))
							{
								message.Add(HttpUtility.UrlEncode(key) + "=" + HttpUtility.UrlEncode(queryString[key]));
							}
						}

						hyperLink.NavigateUrl = Globals.NavigateURL(string.Empty, message.ToArray());
					}
				}
				else
				{
					this.ProductListDataPager_PreRender(control.Controls);
				}
			}
		}

		/// <summary>
		/// Formats the controls within the product list dynamically.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="ListViewItemEventArgs"/> instance containing the event data.</param>
		protected void ProductListListView_ItemDataBound(object sender, ListViewItemEventArgs e)
		{
			// Only data items carry these labels; each FindControl result is cast and used as
			// found.
			if (e.Item.ItemType == ListViewItemType.DataItem)
			{
				((LabelControl)e.Item.FindControl("LabelLabelControl")).Text = Localization.GetString("Quantity_Name", this.LocalResourceFile);
				((LabelControl)e.Item.FindControl("MoreInfoLabelControl")).Text = Localization.GetString("MoreInfo_Text", this.LocalResourceFile);
				((LabelControl)e.Item.FindControl("CompareLabelControl")).Text = Localization.GetString("Compare_Text", this.LocalResourceFile);
			}
		}

		/// <summary>
		/// Handles the SelectedIndexChanged event of the PageViewDisplayOrderDropDownList control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		protected void PageViewDisplayOrderDropDownList_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Remove the old PageViewDisplayOrder and PageViewNumber settings.

			List<string> message = new List<string>();

			// The rebuilt query keeps every key except null keys, the portal and tab keys
			// (compared without case), and the page-number and display-order keys (exact case).
			// Dropping the page number returns the list to its first page.
			foreach (string key in this.Request.QueryString.AllKeys)
			{
				if ((key != null) && (key.ToLower() != Global.QueryStringKeys.PortalID.ToLower()) && (key.ToLower() != Global.QueryStringKeys.TabID.ToLower()) && (key != Global.QueryStringKeys.PageViewNumber) && (key != Global.QueryStringKeys.PageViewDisplayOrder))
				{
					message.Add(HttpUtility.UrlEncode(key) + "=" + HttpUtility.UrlEncode(this.Request.QueryString[key]));
				}
			}

			// The chosen order is added last; Page_Load selects it in the drop-down on the next
			// request, and DataSources sorts by it.
			message.Add(Global.QueryStringKeys.PageViewDisplayOrder + "=" + this.PageViewDisplayOrderDropDownList.SelectedValue);

			// Redirects with endResponse false, so the rest of the page lifecycle still runs for
			// this request.
			this.Response.Redirect(Globals.NavigateURL(string.Empty, message.ToArray()), false);
		}

		/// <summary>
		/// Handles the SelectedIndexChanged event of the PageViewSizeDropDownList control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		protected void PageViewSizeDropDownList_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Remove the old PageViewSize and PageViewNumber settings.

			List<string> message = new List<string>();

			// Uses the same query rebuild as the display-order handler, but replaces the page-size
			// key instead.
			foreach (string key in this.Request.QueryString.AllKeys)
			{
				if ((key != null) && (key.ToLower() != Global.QueryStringKeys.PortalID.ToLower()) && (key.ToLower() != Global.QueryStringKeys.TabID.ToLower()) && (key != Global.QueryStringKeys.PageViewNumber) && (key != Global.QueryStringKeys.PageViewSize))
				{
					message.Add(HttpUtility.UrlEncode(key) + "=" + HttpUtility.UrlEncode(this.Request.QueryString[key]));
				}
			}

			// Page_Load parses this value as the page size on the next request.
			message.Add(Global.QueryStringKeys.PageViewSize + "=" + this.PageViewSizeDropDownList.SelectedValue);

			this.Response.Redirect(Globals.NavigateURL(string.Empty, message.ToArray()), false);
		}

		/// <summary>
		/// Handles the SelectedIndexChanged event of the PageViewModeDropDownList control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		protected void PageViewModeDropDownList_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Remove the old PageViewMode and PageViewNumber settings.

			List<string> message = new List<string>();

			// Uses the same query rebuild, this time replacing the view-mode key.
			foreach (string key in this.Request.QueryString.AllKeys)
			{
				if ((key != null) && (key.ToLower() != Global.QueryStringKeys.PortalID.ToLower()) && (key.ToLower() != Global.QueryStringKeys.TabID.ToLower()) && (key != Global.QueryStringKeys.PageViewNumber) && (key != Global.QueryStringKeys.PageViewMode))
				{
					message.Add(HttpUtility.UrlEncode(key) + "=" + HttpUtility.UrlEncode(this.Request.QueryString[key]));
				}
			}

			// Page_Load lower-cases this value and compares it against the vertical and horizontal
			// settings.
			message.Add(Global.QueryStringKeys.PageViewMode + "=" + this.PageViewModeDropDownList.SelectedValue);

			this.Response.Redirect(Globals.NavigateURL(string.Empty, message.ToArray()), false);
		}

		/// <summary>
		/// Handles the commands raised by the items within the product list.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="ListViewCommandEventArgs"/> instance containing the event data.</param>
		protected void ProductListListView_ItemCommand(object sender, ListViewCommandEventArgs e)
		{
			// The item's first data key value is read as a product variant id, and its variant and
			// product are loaded again here rather than taken from the bound table.
			ProductVariant productVariant = new ProductVariantController().GetProductVariant((int)this.ProductListListView.DataKeys[((ListViewDataItem)e.Item).DisplayIndex].Values[0]);
			Product product = new ProductController().GetProduct(productVariant.ProductID);

			// Both add-to-cart and buy-now redirect to the product detail page with a page action,
			// passing the quantity exactly as typed in the item's TextBoxControl.
			if ((e.CommandName == "ProductVariantAddToCart") || (e.CommandName == "ProductVariantBuyNow"))
			{
				DotNetNuke.Web.UI.WebControls.DnnNumericTextBox TextBoxControl = (DotNetNuke.Web.UI.WebControls.DnnNumericTextBox)e.Item.FindControl("TextBoxControl");

				List<string> message = new List<string>();

				message.Add(Global.QueryStringKeys.ProductID + "=" + this.Server.UrlEncode(Fenrotor.Dnn.Util.OptimizeQueryValue(product.ProductID.ToString(), string.IsNullOrEmpty(product.UrlName.GetValue()) ? product.Name.GetValue() : product.UrlName.GetValue())));

				// Context follows the same precedence as the row links: category, then
				// manufacturer, then distributor.
				if (this.category != null)
				{
					message.Add(Global.QueryStringKeys.CategoryID + "=" + this.Server.UrlEncode(Fenrotor.Dnn.Util.OptimizeQueryValue(category.CategoryID.ToString(), string.IsNullOrEmpty(category.UrlName.GetValue()) ? category.Name.GetValue() : category.UrlName.GetValue())));
				}
				else if (this.manufacturer != null)
				{
					message.Add(Global.QueryStringKeys.ManufacturerID + "=" + this.Server.UrlEncode(Fenrotor.Dnn.Util.OptimizeQueryValue(manufacturer.ManufacturerID.ToString(), string.IsNullOrEmpty(manufacturer.UrlName.GetValue()) ? manufacturer.Name.GetValue() : manufacturer.UrlName.GetValue())));
				}
				else if (this.distributor != null)
				{
					message.Add(Global.QueryStringKeys.DistributorID + "=" + this.Server.UrlEncode(Fenrotor.Dnn.Util.OptimizeQueryValue(distributor.DistributorID.ToString(), string.IsNullOrEmpty(distributor.UrlName.GetValue()) ? distributor.Name.GetValue() : distributor.UrlName.GetValue())));
				}

				if (e.CommandName == "ProductVariantBuyNow")
				{
					message.Add(Global.QueryStringKeys.PageAction + "=" + Global.PageActions.BuyNow);

					// A return URL is added only for buy-now when ProductListAddToCartInPlace is
					// on; add-to-cart never carries one.
					if (Configuration.ProductListAddToCartInPlace == true)
					{
						message.Add(Global.QueryStringKeys.ReturnUrl + "=" + this.Server.UrlEncode(Request.RawUrl));
					}
				}
				else
				{
					message.Add(Global.QueryStringKeys.PageAction + "=" + Global.PageActions.AddToCart);
				}

				message.Add(Global.QueryStringKeys.ProductVariantQuantity + "=" + TextBoxControl.Text);

				// Navigate

				this.Response.Redirect(Globals.NavigateURL(string.IsNullOrEmpty(product.ProductDetailUrl) ? productDetailTabID : Fenrotor.Dnn.Util.GetLocalizedTabID(int.Parse(product.ProductDetailUrl), this.PortalId), string.Empty, message.ToArray()), false);
			}
			else if (e.CommandName == "ProductVariantDetail")
			{
				// The detail command builds the same product and context parameters, without a
				// page action or quantity.
				List<string> message = new List<string>();

				message.Add(Global.QueryStringKeys.ProductID + "=" + this.Server.UrlEncode(Fenrotor.Dnn.Util.OptimizeQueryValue(product.ProductID.ToString(), string.IsNullOrEmpty(product.UrlName.GetValue()) ? product.Name.GetValue() : product.UrlName.GetValue())));

				if (this.category != null)
				{
					message.Add(Global.QueryStringKeys.CategoryID + "=" + this.Server.UrlEncode(Fenrotor.Dnn.Util.OptimizeQueryValue(category.CategoryID.ToString(), string.IsNullOrEmpty(category.UrlName.GetValue()) ? category.Name.GetValue() : category.UrlName.GetValue())));
				}
				else if (this.manufacturer != null)
				{
					message.Add(Global.QueryStringKeys.ManufacturerID + "=" + this.Server.UrlEncode(Fenrotor.Dnn.Util.OptimizeQueryValue(manufacturer.ManufacturerID.ToString(), string.IsNullOrEmpty(manufacturer.UrlName.GetValue()) ? manufacturer.Name.GetValue() : manufacturer.UrlName.GetValue())));
				}
				else if (this.distributor != null)
				{
					message.Add(Global.QueryStringKeys.DistributorID + "=" + this.Server.UrlEncode(Fenrotor.Dnn.Util.OptimizeQueryValue(distributor.DistributorID.ToString(), string.IsNullOrEmpty(distributor.UrlName.GetValue()) ? distributor.Name.GetValue() : distributor.UrlName.GetValue())));
				}

				// Navigate

				this.Response.Redirect(Globals.NavigateURL(string.IsNullOrEmpty(product.ProductDetailUrl) ? productDetailTabID : Fenrotor.Dnn.Util.GetLocalizedTabID(int.Parse(product.ProductDetailUrl), this.PortalId), string.Empty, message.ToArray()), false);
			}
		}

		#endregion
	}
}
