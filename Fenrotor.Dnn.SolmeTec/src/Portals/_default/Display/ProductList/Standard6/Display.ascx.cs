/*
 * Renders a storefront product list, with its breadcrumbs, sort and paging controls and page
 * metadata. Page_Init reads manufacturer, distributor and category IDs from the query string (a
 * hidden field can also supply the category), loads those entities into fields and appends
 * breadcrumb entries for them. On a first (non-postback) request, Page_Load copies view mode, sort
 * order, page size and page number from the query string into the dropdowns and both pagers, then
 * calls BindProductList. BindProductList loads sub-categories and products, prices each product's
 * first purchasable variant, sorts and caps the rows and binds them. Page_PreRender reuses the
 * same entity fields to build the page title and meta tags. Dropdown and item command handlers
 * redirect with a rebuilt query string instead of rebinding in place, and SetProductComparison
 * edits a comparison list kept in session state.
 */
using Encoder = DotNetNuke.Common.Globals;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.ComponentModel;
using Fenrotor.ComponentModel.Dnn;
using Fenrotor.Data.Dnn;
using Fenrotor.Gateway;
using Fenrotor.Text;
using Fenrotor.Web.UI.WebControls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using DotNetNuke.Entities.Host;
using DotNetNuke.Entities.Modules.Communications;
using System.Web.UI.WebControls;
using System.Data;
using DotNetNuke.Web.UI.WebControls;
using System.Xml.Linq;
using Telerik.Web.UI;
using Fenrotor.Collections.Generic;
using DotNetNuke.Security;
using DotNetNuke.UI.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Modules.Definitions;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Services.Localization;
using System.Transactions;
using DotNetNuke.Services.Search.Controllers;
using LicenseProvider = Fenrotor.ComponentModel.Dnn.DnnLicenseProvider;
using DotNetNuke.Services.Search.Entities;
using DotNetNuke.Framework;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductList.Standard6
{
	/// <summary>
	/// Portal module control whose protected fields carry per-request state from Page_Init into
	/// Page_Load, BindProductList, Page_PreRender and the command handlers. The category,
	/// manufacturer and distributor fields stay null unless the request named them.
	/// </summary>
	[ControlMethodClass("Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductList.Standard.Display")]
	public class Display : StorefrontPortalModuleBase
	{
		/// <summary>
		/// Set in Page_Init from the hidden override field or the query string. When non-null it
		/// takes precedence over manufacturer and distributor, both for product selection and for
		/// the context key added to detail links.
		/// </summary>
		protected Fenrotor.Business.Fenrotor.SolmeTec.Category category;
		/// <summary>
		/// Loaded in Page_Init when the manufacturer query key is present. It is used for product
		/// selection only when no search query and no category apply.
		/// </summary>
		protected Fenrotor.Business.Fenrotor.SolmeTec.Manufacturer manufacturer;
		/// <summary>
		/// Loaded in Page_Init when the distributor query key is present. It is the last non-search
		/// context consulted, after category and manufacturer.
		/// </summary>
		protected Fenrotor.Business.Fenrotor.SolmeTec.Distributor distributor;
		/// <summary>
		/// Default target tab for every detail, add-to-cart and buy-now link. It is used unless a
		/// product carries its own ProductDetailUrl tab ID.
		/// </summary>
		protected int productDetailTabID;
		/// <summary>
		/// Tab that every breadcrumb and sub-category link points at, with the entity key added to
		/// the query string.
		/// </summary>
		protected int productListTabID;
		/// <summary>
		/// A value of 0 turns the comparison option off for every row, because BindProductList
		/// requires this ID to be non-zero before setting ShowProductComparison.
		/// </summary>
		protected int productComparisonTabID;
		/// <summary>
		/// Resolved once in Page_Init and copied into each row's ProductComparisonImageUrl when
		/// comparison is shown.
		/// </summary>
		protected string productComparisonTabUrl;
		/// <summary>
		/// Supplies a category ID when the query string has none. A category ID in the query string
		/// replaces this value.
		/// </summary>
		protected System.Web.UI.WebControls.HiddenField OverrideCategoryIDHiddenField;
		protected System.Web.UI.WebControls.Literal DescriptionLiteral;
		/// <summary>
		/// Shown only when ProductListSubCategoryShow is on, and bound with the children of the
		/// current category, or with top-level categories when there is no current category.
		/// </summary>
		protected System.Web.UI.WebControls.ListView SubCategoryListView;
		protected DotNetNuke.UI.UserControls.LabelControl PageViewModeLabelControl;
		/// <summary>
		/// A selected value of "List" makes Page_Load set the product list view's GroupItemCount to
		/// 1. Any change triggers a redirect that carries the new mode in the query string.
		/// </summary>
		protected System.Web.UI.WebControls.DropDownList PageViewModeDropDownList;
		protected DotNetNuke.UI.UserControls.LabelControl PageViewDisplayOrderLabelControl;
		protected System.Web.UI.WebControls.DropDownList PageViewDisplayOrderDropDownList;
		protected DotNetNuke.UI.UserControls.LabelControl PageViewSizeLabelControl;
		protected System.Web.UI.WebControls.DropDownList PageViewSizeDropDownList;
		/// <summary>
		/// Header pager. It shares its query-string field, page size and start row with
		/// FooterProductListDataPager, and every place that updates one updates the other.
		/// </summary>
		protected System.Web.UI.WebControls.DataPager ProductListDataPager;
		/// <summary>
		/// Bound by BindProductList to the sorted, capped product table. The first data key is read
		/// back by ProductListListView_ItemCommand as a product variant ID.
		/// </summary>
		protected System.Web.UI.WebControls.ListView ProductListListView;
		protected System.Web.UI.WebControls.DataPager FooterProductListDataPager;

		/// <summary>
		/// Runs before Page_Load. It resolves the comparison, detail and list tab IDs, loads the
		/// entities named in the request and pushes their breadcrumbs onto the active tab, so later
		/// stages find the fields already populated.
		/// </summary>
		private void Page_Init(object sender, EventArgs e)
		{
			// Registers this control's [ControlMethod] members, such as SetProductComparison, with
			// the DotNetNuke client API so client script can call them.
			ClientAPI.RegisterControlMethods(this);
			var moduleController = new ModuleController();
			productComparisonTabID = (Fenrotor.Business.Fenrotor.SolmeTec.Global.GetLocalizedDefaultModuleTabID(this.PortalId, Fenrotor.Business.Fenrotor.SolmeTec.Global.ModuleDefinitionNames.ProductComparison, false));
			// The comparison URL is computed once here and not per row.
			productComparisonTabUrl = Encoder.NavigateURL(productComparisonTabID);
			productDetailTabID = (Fenrotor.Business.Fenrotor.SolmeTec.Global.GetLocalizedDefaultModuleTabID(this.PortalId, Fenrotor.Business.Fenrotor.SolmeTec.Global.ModuleDefinitionNames.ProductDetail, true));
			productListTabID = (Fenrotor.Business.Fenrotor.SolmeTec.Global.GetLocalizedDefaultModuleTabID(this.PortalId, Fenrotor.Business.Fenrotor.SolmeTec.Global.ModuleDefinitionNames.ProductList, true));

			// The query value is in the form produced by Util.OptimizeQueryValue. The parsed
			// result is handed to int.Parse, so it must be numeric text or the parse throws.
			if (!String.IsNullOrEmpty(Util.ParseOptimizedQueryValue(Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ManufacturerID])))
			{
				var manufacturerId = int.Parse(Util.ParseOptimizedQueryValue(Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ManufacturerID]));

				var manufacturerController = new ManufacturerController();
				manufacturer = (manufacturerController.GetManufacturer(manufacturerId));
				var tabInfo = new TabInfo();
				tabInfo.TabID = 1000000;
				tabInfo.TabName = manufacturer.Name.GetValue();
				tabInfo.Title = manufacturer.PageTitle.GetValue();
				// The breadcrumb link carries the manufacturer ID together with UrlName, or Name
				// when UrlName is empty. For example, ID 12 with an empty UrlName and Name
				// "Widgets" becomes OptimizeQueryValue("12", "Widgets"), then URL-encoded.
				string[] args = { Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ManufacturerID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(manufacturer.ManufacturerID.ToString(), string.IsNullOrEmpty(manufacturer.UrlName.GetValue()) ? manufacturer.Name.GetValue() : manufacturer.UrlName.GetValue())) };
				tabInfo.Url = Encoder.NavigateURL(productListTabID, "", args);
				// Breadcrumbs are appended in the order manufacturer, distributor, then the
				// category chain. Page_PreRender folds them into the page title in that same
				// order.
				this.PortalSettings.ActiveTab.BreadCrumbs.Add(tabInfo);
			}

			if (!String.IsNullOrEmpty(Util.ParseOptimizedQueryValue(Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.DistributorID])))
			{
				var distributorId = int.Parse(Util.ParseOptimizedQueryValue(Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.DistributorID]));

				var distributorController = new DistributorController();
				distributor = (distributorController.GetDistributor(distributorId));
				var tabInfo = new TabInfo();
				tabInfo.TabID = 1000000;
				tabInfo.TabName = distributor.Name.GetValue();
				tabInfo.Title = distributor.PageTitle.GetValue();
				// Same link construction as for manufacturers, using the distributor key and the
				// distributor's UrlName or Name.
				string[] args = { Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.DistributorID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(distributor.DistributorID.ToString(), string.IsNullOrEmpty(distributor.UrlName.GetValue()) ? distributor.Name.GetValue() : distributor.UrlName.GetValue())) };
				tabInfo.Url = Encoder.NavigateURL(productListTabID, "", args);
				this.PortalSettings.ActiveTab.BreadCrumbs.Add(tabInfo);
			}

			// Category precedence: the hidden field value is read first, and a category ID in the
			// query string overwrites it. For example, hidden "5" with query category "9" selects
			// 9.
			int? categoryId = null;
			if (!String.IsNullOrEmpty(OverrideCategoryIDHiddenField.Value))
			{
				categoryId = (int.Parse(OverrideCategoryIDHiddenField.Value));
			}

			if (!String.IsNullOrEmpty(Util.ParseOptimizedQueryValue(Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.CategoryID])))
			{
				categoryId = (int.Parse(Util.ParseOptimizedQueryValue(Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.CategoryID])));
			}

			if (categoryId != null)
			{
				var categoryController = new CategoryController();

				// With caching enabled, the category is picked from the cached sorted list.
				// FirstOrDefault yields null when no cached category has the ID. With NoCaching,
				// the controller reads the category directly.
				if (Host.PerformanceSetting != DotNetNuke.Common.Globals.PerformanceSettings.NoCaching)
				{
					category = (categoryController.GetCachedSortedCategories(this.PortalId).Where(c => c.CategoryID == categoryId.Value).FirstOrDefault());
				}
				else
				{
					category = (categoryController.GetCategory(categoryId.Value));
				}

				// The cast requires GetAncestorCategories to return a List<Category> at runtime.
				// Inserting at index 0 puts the current category in front of its ancestors.
				List<global::Fenrotor.Business.Fenrotor.SolmeTec.Category> ancestorCategories = (List<global::Fenrotor.Business.Fenrotor.SolmeTec.Category>)categoryController.GetAncestorCategories(category.CategoryID);
				ancestorCategories.Insert(0, category);

				// The loop walks backwards, so the ancestors are added in reverse of the order the
				// controller returned them, and the current category comes last. For example,
				// [current, A, B] adds B (TabID 1000002), then A (1000001), then current
				// (1000000).
				for (var i = ancestorCategories.Count - 1; i >= 0; i--)
				{
					var ancestorCategory = ancestorCategories[i];
					var tabInfo = new TabInfo();
					tabInfo.TabID = 1000000 + i;
					tabInfo.TabName = ancestorCategory.Name.GetValue();
					tabInfo.Title = ancestorCategory.PageTitle.GetValue();
					string[] args = { Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.CategoryID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(ancestorCategory.CategoryID.ToString(), string.IsNullOrEmpty(ancestorCategory.UrlName.GetValue()) ? ancestorCategory.Name.GetValue() : ancestorCategory.UrlName.GetValue())) };
					tabInfo.Url = Encoder.NavigateURL(productListTabID, "", args);
					this.PortalSettings.ActiveTab.BreadCrumbs.Add(tabInfo);
				}
			}

			// Points the resource file at this .ascx file. With no ID, the file name is appended
			// to the existing path. Otherwise each occurrence of the ID in the path is replaced by
			// the file name. For example, an ID of "ProductList" becomes "Display.ascx".
			this.LocalResourceFile = this.ID == null ? this.LocalResourceFile + Path.GetFileName(this.AppRelativeVirtualPath) : this.LocalResourceFile.Replace(this.ID, Path.GetFileName(this.AppRelativeVirtualPath));
		}

		/// <summary>
		/// Called from client script to add or remove one variant in the comparison list. The
		/// session key appends PortalId, so each portal keeps its own list, and BindProductList
		/// reads the same key to flag rows.
		/// </summary>
		[ControlMethod]
		public void SetProductComparison(int productVariantID, bool include)
		{
			var productVariantIDs = (List<int>)SessionStore.GetValue(Fenrotor.Business.Fenrotor.SolmeTec.Global.SessionKeys.ProductComparisonList + this.PortalId);


			// No list in the session yet is treated as an empty list.
			if (productVariantIDs == null)
			{
				productVariantIDs = new List<int>();
			}

			// Adding appends to the end. The while loop then drops entries from the front until
			// the count fits ProductComparisonMaxProducts, so the oldest entries leave first. For
			// example, with a maximum of 4 and [1,2,3,4], including 5 gives [2,3,4,5].
			if (include && !productVariantIDs.Contains(productVariantID))
			{
				productVariantIDs.Add(productVariantID);

				while (productVariantIDs.Count > Configuration.ProductComparisonMaxProducts)
				{
					productVariantIDs.RemoveAt(0);
				}
			}
			else
			{
				// In every other case the ID is removed. List.Remove leaves the list unchanged
				// when the ID is absent.
				productVariantIDs.Remove(productVariantID);
			}

			// The list is written back under the same key, so a list created fresh above is also
			// stored.
			SessionStore.SetValue(Fenrotor.Business.Fenrotor.SolmeTec.Global.SessionKeys.ProductComparisonList + this.PortalId, productVariantIDs);
		}
		/// <summary>
		/// Work happens only on a first request. Dropdown postbacks redirect to a new GET, which
		/// then passes through this block with the new settings in the query string.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			if (!this.IsPostBack)
			{
				// Records the full raw URL, including paging and sorting keys, as the last product
				// list page viewed.
				SessionStore.SetValue(Fenrotor.Business.Fenrotor.SolmeTec.Global.SessionKeys.LastViewedProductListPage, this.Request.RawUrl);

				// The mode value is compared case-insensitively against "list" and "grid". Any
				// other value leaves the dropdown's current selection in place.
				if (Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageViewMode] != null)
				{
					if (Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageViewMode].ToLower() == "list")
					{
						this.PageViewModeDropDownList.SelectedValue = ("List");
					}
					else if (Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageViewMode].ToLower() == "grid")
					{
						this.PageViewModeDropDownList.SelectedValue = ("Grid");
					}
				}

				// List mode renders one item per group. Grid mode keeps the GroupItemCount set in
				// the markup.
				if (this.PageViewModeDropDownList.SelectedValue == "List")
				{
					this.ProductListListView.GroupItemCount = (1);
				}

				if (!String.IsNullOrEmpty(Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageViewDisplayOrder]))
				{
					// The query value must match one of the dropdown's items, because the
					// DropDownList rejects a SelectedValue it does not contain.
					this.PageViewDisplayOrderDropDownList.SelectedValue = (Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageViewDisplayOrder]);
				}

				// Both pagers read and write the same page-number key, so their generated links
				// agree.
				this.ProductListDataPager.QueryStringField = Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageViewNumber;
				this.FooterProductListDataPager.QueryStringField = Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageViewNumber;

				// The page size defaults to the dropdown's selection. A page-size query value
				// replaces it and is also mirrored into the dropdown, so that value must be a
				// valid integer and one of the items.
				var pageViewSize = int.Parse(PageViewSizeDropDownList.SelectedValue);

				if (!String.IsNullOrEmpty(Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageViewSize]))
				{
					pageViewSize = int.Parse(Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageViewSize]);
					this.PageViewSizeDropDownList.SelectedValue = (Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageViewSize]);
				}

				this.ProductListDataPager.PageSize = (pageViewSize);
				this.FooterProductListDataPager.PageSize = (pageViewSize);

				int startRowIndex = 0;

				if (!String.IsNullOrEmpty(Request.QueryString[this.ProductListDataPager.QueryStringField]))
				{
					// Converts a 1-based page number into a 0-based start row. For example, page 3
					// with a page size of 12 gives (3 - 1) * 12 = 24.
					startRowIndex = ((int.Parse(Request.QueryString[this.ProductListDataPager.QueryStringField]) - 1) * this.ProductListDataPager.PageSize);
				}
				// Passing false sets the paging state without triggering a bind. BindProductList
				// performs the single bind right after.
				this.ProductListDataPager.SetPageProperties(startRowIndex, this.ProductListDataPager.PageSize, false);
				this.FooterProductListDataPager.SetPageProperties(startRowIndex, this.ProductListDataPager.PageSize, false);

				this.BindProductList();
			}
		}
		/// <summary>
		/// Builds and binds both list views. First it binds sub-categories if enabled. Then it
		/// selects products by search, category, manufacturer, distributor or all, prices each
		/// product's default variant into one DataTable row, sorts, sends the table to the filter
		/// module, caps it and binds it.
		/// </summary>
		private void BindProductList()
		{
			var products = new List<Fenrotor.Business.Fenrotor.SolmeTec.Product>();
			var productController = new Fenrotor.Business.Fenrotor.SolmeTec.ProductController();
			var galleryController = new Fenrotor.Business.Fenrotor.SolmeTec.GalleryController();
			// This table is used for sub-categories only. It is replaced by a new product table
			// further down.
			var dataTable = new DataTable();

			SubCategoryListView.Visible = Configuration.ProductListSubCategoryShow;

			if (Configuration.ProductListSubCategoryShow)
			{
				dataTable.Columns.Add("CategoryName");
				dataTable.Columns.Add("PageUrl");
				dataTable.Columns.Add("ThumbnailImageUrl");
				dataTable.Columns.Add("ThumbnailWidth", typeof(System.Web.UI.WebControls.Unit));
				dataTable.Columns.Add("ThumbnailAlt");
				dataTable.Columns.Add("HasThumbnailImage");
				dataTable.Columns.Add("Name");

				var categoryController = new CategoryController();
				// Requests the shallow children of the current category, or passes a null parent
				// ID when no category is set.
				var categories = categoryController.GetCachedPublicShallowChildCategories(this.category == null ? null : (int?)this.category.CategoryID, this.PortalId).ToList();

				List<Gallery> galleries;

				// Each data read in this method has a cached and an uncached path, chosen by the
				// host performance setting. Only NoCaching selects the direct controller calls.
				if (Host.PerformanceSetting != DotNetNuke.Common.Globals.PerformanceSettings.NoCaching)
				{
					galleries = galleryController.GetCachedGalleriesByCategories(this.PortalId, categories.Select(c => c.CategoryID).ToList());
				}
				else
				{
					galleries = galleryController.GetGalleriesByCategories(categories.Select(c => c.CategoryID).ToList()).ToList();
				}

				foreach (var c in categories)
				{
					// Categories not available to this user and client IP produce no row.
					if (categoryController.IsAvailable(c, this.UserInfo, Request.UserHostAddress, this.PortalId))
					{
						var newRow = dataTable.NewRow();
						string url;
						var queryStrings = new string[] { Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.CategoryID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(c.CategoryID.ToString(), string.IsNullOrEmpty(c.UrlName.GetValue()) ? c.Name.GetValue() : c.UrlName.GetValue())) };
						url = Encoder.NavigateURL(productListTabID, "", queryStrings);
						// The first gallery whose CategoryID matches supplies the thumbnail.
						// Without one, the row carries empty thumbnail text and HasThumbnailImage
						// false.
						var gallery = galleries.Where(g => g.CategoryID == c.CategoryID).FirstOrDefault();
						newRow["PageUrl"] = url;
						newRow["ThumbnailWidth"] = Unit.Pixel(Configuration.GalleryProductsThumbnailWidth);
						if (gallery != null)
						{
							newRow["ThumbnailAlt"] = c.Name.GetValue();
							// The thumbnail URL is built from PortalId and the gallery's media
							// file name.
							newRow["ThumbnailImageUrl"] = "/DotNetNuke.Web.UI/Telerik.Web.UI.Image/DisplayProductImage.aspx?extension=jpg?portalId=" + PortalId + "&fileName=" + gallery.MediaFile.GetValue();
							newRow["HasThumbnailImage"] = true;
						}
						else
						{
							newRow["ThumbnailAlt"] = "";
							newRow["ThumbnailImageUrl"] = "";
							newRow["HasThumbnailImage"] = false;
						}
						newRow["Name"] = c.Name.GetValue();
						newRow["PageUrl"] = url;
						dataTable.Rows.Add(newRow);
					}
				}

				this.SubCategoryListView.DataSource = dataTable;
				this.SubCategoryListView.DataBind();
			}

			// If in search mode, produce a list of Products from the Search module.
			if (!String.IsNullOrEmpty(Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.SearchQuery]))
			{
				// Search mode takes precedence over every category, manufacturer or distributor
				// context.
				var productIDs = new List<int>();
				// Looks up the product detail module definition, so the search below only returns
				// entries indexed for that definition.
				var productDetailModuleDefinition = ModuleDefinitionController.GetModuleDefinitionByDefinitionName(Fenrotor.Business.Fenrotor.SolmeTec.Global.ModuleDefinitionNames.ProductDetail, DesktopModuleController.GetDesktopModuleByModuleName(Fenrotor.Business.Fenrotor.SolmeTec.Global.DesktopModuleNames.ProductDetail, this.PortalId).DesktopModuleID);

				var searchQuery = new SearchQuery();
				// The search uses the current thread culture, the raw search query text, wildcard
				// matching and this portal only. ProductSearchResultsMax caps how many hits come
				// back.
				searchQuery.CultureCode = System.Threading.Thread.CurrentThread.CurrentCulture.Name;
				searchQuery.KeyWords = Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.SearchQuery];
				searchQuery.ModuleDefIds = new List<int> { productDetailModuleDefinition.ModuleDefID };
				searchQuery.PageSize = Configuration.ProductSearchResultsMax;
				searchQuery.PortalIds = new List<int> { this.PortalId };
				searchQuery.SearchTypeIds = new List<int> { 1 };
				searchQuery.WildCardSearch = true;

				// Resolves the search controller through the DotNetNuke ServiceLocator instead of
				// constructing it directly.
				var searchController = ServiceLocator<ISearchController, SearchController>.Instance;
				var searchResults = searchController.ModuleSearch(searchQuery);

				// Only results with a ProductID numeric key contribute an ID. An exception while
				// reading one result is ignored, and the loop moves to the next result.
				foreach (var r in searchResults.Results)
				{
					try
					{
						if (r.NumericKeys.ContainsKey(Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductID))
						{
							productIDs.Add(r.NumericKeys[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductID]);
						}
					}
					catch
					{
					}
				}

				// The collected IDs are turned into active, published products. Which of them
				// return, and in what order, is up to the product controller.
				if (Host.PerformanceSetting != DotNetNuke.Common.Globals.PerformanceSettings.NoCaching)
				{
					products = productController.GetCachedActivePublishedProducts(this.PortalId, productIDs);
				}
				else
				{
					products = productController.GetActivePublishedProducts(this.PortalId, productIDs).ToList();
				}
			}
			else if (category != null)
			{
				this.DescriptionLiteral.Text = (Server.HtmlDecode(category.Description.GetValue()));

				if (Host.PerformanceSetting != DotNetNuke.Common.Globals.PerformanceSettings.NoCaching)
				{
					products = productController.GetCachedActivePublishedProductsByCategory(category.CategoryID, this.PortalId);
				}
				else
				{
					products = productController.GetActivePublishedProductsByCategory(category.CategoryID, this.PortalId).ToList();
				}
			}
			else if (manufacturer != null)
			{
				// Manufacturer context, used only when there is no search query and no category.
				this.DescriptionLiteral.Text = (Server.HtmlDecode(manufacturer.Description.GetValue()));

				if (Host.PerformanceSetting != DotNetNuke.Common.Globals.PerformanceSettings.NoCaching)
				{
					products = productController.GetCachedActivePublishedProductsByManufacturer(manufacturer.ManufacturerID, this.PortalId);
				}
				else
				{
					products = productController.GetActivePublishedProductsByManufacturer(manufacturer.ManufacturerID, this.PortalId).ToList();
				}
			}
			else if (distributor != null)
			{
				// Distributor context, used only when search, category and manufacturer are all
				// absent.
				this.DescriptionLiteral.Text = (Server.HtmlDecode(distributor.Description.GetValue()));

				if (Host.PerformanceSetting != DotNetNuke.Common.Globals.PerformanceSettings.NoCaching)
				{
					products = productController.GetCachedActivePublishedProductsByDistributor(distributor.DistributorID, this.PortalId);
				}
				else
				{
					products = productController.GetActivePublishedProductsByDistributor(distributor.DistributorID, this.PortalId).ToList();
				}
			}
			else
			{
				// No context at all. The product query is made with a null category ID, and
				// DescriptionLiteral keeps whatever text it already had.
				if (Host.PerformanceSetting != DotNetNuke.Common.Globals.PerformanceSettings.NoCaching)
				{
					products = productController.GetCachedActivePublishedProductsByCategory(null, this.PortalId);
				}
				else
				{
					products = productController.GetActivePublishedProductsByCategory(null, this.PortalId).ToList();
				}
			}

			// Columns without a type default to string. Columns later read back with a (bool)
			// cast, such as ShowSavings, ShowMSRP, AllowInternetOrder and the Show*Action flags,
			// must stay typed bool, or the unboxing cast throws.
			dataTable = new DataTable();
			dataTable.Columns.Add("ProductID", typeof(int));
			dataTable.Columns.Add("ProductVariantID", typeof(int));
			dataTable.Columns.Add("CreateDate", typeof(DateTime));
			dataTable.Columns.Add("DisplayOrder", typeof(int));
			dataTable.Columns.Add("Name");
			// Holds the natural-sort position of the product name. It is filled only when
			// ProductListSortNaturalActive is on and is used as the sort key for the name orders.
			dataTable.Columns.Add("SortIndex", typeof(int));
			// Holds the numeric price in display currency and is the sort key for PriceAsc and
			// PriceDesc. It is kept separate from the formatted text columns so sorting is
			// numeric.
			dataTable.Columns.Add("Price", typeof(decimal));
			dataTable.Columns.Add("SortName");
			dataTable.Columns.Add("ThumbnailImageUrl");
			dataTable.Columns.Add("ThumbnailAlt");
			dataTable.Columns.Add("HasThumbnailImage");
			dataTable.Columns.Add("ShowProductComparison");
			dataTable.Columns.Add("ThumbnailWidth", typeof(System.Web.UI.WebControls.Unit));
			dataTable.Columns.Add("ProductInComparisonList");
			dataTable.Columns.Add("ProductComparisonImageUrl");
			dataTable.Columns.Add("ProductDetailUrl");
			dataTable.Columns.Add("ViewDetailsUrl");
			dataTable.Columns.Add("Summary");
			dataTable.Columns.Add("Quantity", typeof(decimal));
			dataTable.Columns.Add("CanShowReviews");
			dataTable.Columns.Add("ShowPrice");
			dataTable.Columns.Add("ProductPriceText");
			dataTable.Columns.Add("HasAttributes");
			dataTable.Columns.Add("HasBreakPrices");
			dataTable.Columns.Add("HasMSRPs");
			dataTable.Columns.Add("MSRPText");
			dataTable.Columns.Add("PriceText");
			dataTable.Columns.Add("RecurringText");
			dataTable.Columns.Add("ShowSavings", typeof(bool));
			dataTable.Columns.Add("ShowMSRP", typeof(bool));
			dataTable.Columns.Add("AddToCartPageActionUrl");
			dataTable.Columns.Add("BuyNowPageActionUrl");
			dataTable.Columns.Add("SavingsText");
			dataTable.Columns.Add("MinOrderQuantity");
			dataTable.Columns.Add("AllowInternetOrder", typeof(bool));
			dataTable.Columns.Add("ProductReviewRating", typeof(double));
			dataTable.Columns.Add("EnableQuantity", typeof(bool));
			dataTable.Columns.Add("MaxOrderQuantity");
			dataTable.Columns.Add("ShowQuantity", typeof(bool));
			dataTable.Columns.Add("ShowQuantityLabel", typeof(bool));
			dataTable.Columns.Add("FormulatedMinMaxQuantity");
			dataTable.Columns.Add("ShowActions");
			dataTable.Columns.Add("ShowSeeDetailsAction", typeof(bool));
			dataTable.Columns.Add("ShowAddToCartAction", typeof(bool));
			dataTable.Columns.Add("ShowBuyNowAction", typeof(bool));
			var salesPromotionController = new SalesPromotionController();
			// Assigned near the end of this method from the license set. It decides the row cap.
			List<ApplicationLicense> storefrontApplicationLicenses;
			{
				var productVariantController = new ProductVariantController();
				{
					var productComponentController = new ProductComponentController();
					{
						var productPartController = new ProductPartController();
						var taxClassController = new TaxClassController();
						{
							List<Gallery> galleries;

							if (Host.PerformanceSetting != DotNetNuke.Common.Globals.PerformanceSettings.NoCaching)
							{
								// Fetches one default ProductProfile gallery per product in a
								// single call. The row loop then matches galleries by ProductID.
								galleries = galleryController.GetCachedDefaultGalleriesByProducts(this.PortalId, products.Select(p => p.ProductID).ToList(), GalleryFormatType.ProductProfile);
							}
							else
							{
								galleries = galleryController.GetDefaultGalleriesByProducts(products.Select(p => p.ProductID).ToList(), GalleryFormatType.ProductProfile).ToList();
							}

							List<ProductVariant> defaultVariants;
							ILookup<int, ProductVariant> variants;

							if (Host.PerformanceSetting != DotNetNuke.Common.Globals.PerformanceSettings.NoCaching)
							{
								// Both paths group variants by ProductID into a lookup. Indexing a
								// lookup with a missing key yields an empty sequence, so products
								// without variants simply get no entry below.
								defaultVariants = productVariantController.GetCachedActivePublishedProductVariants(products.Select(vp => vp.ProductID).ToList(), this.PortalId);
								variants = defaultVariants.ToLookup(v => v.ProductID);
							}
							else
							{
								var tmp = productVariantController.GetActivePublishedProductVariants(products.Select(vp => vp.ProductID).ToList());
								variants = tmp.ToLookup(v => v.ProductID);
							}

							// Maps each product to the first of its variants, in lookup order,
							// that is available for purchase to this user and IP. Products with no
							// such variant are left out of the map and skipped in the row loop.
							var defaultVariantLookup = new Dictionary<int, ProductVariant>();

							foreach (var p in products)
							{
								foreach (var v in variants[p.ProductID])
								{
									if (productVariantController.IsAvailableForPurchase(v, null, this.UserInfo, Request.UserHostAddress, this.PortalId))
									{
										defaultVariantLookup[p.ProductID] = v;
										break;
									}
								}
							}

							// Stays empty when reviews are inactive. In that case every row's
							// rating falls back to 0.
							var productReviewAverageOverallRatingLookup = new Dictionary<int, double>();

							if (Configuration.ProductReviewsActive)
							{
								if (Host.PerformanceSetting != DotNetNuke.Common.Globals.PerformanceSettings.NoCaching)
								{
									var productReviewController = new ProductReviewController();
									productReviewAverageOverallRatingLookup = productReviewController.GetCachedProductAverageOverallRatings(this.PortalId, products.Select(p => p.ProductID).ToList());
								}
								else
								{
									var productReviewController = new ProductReviewController();
									productReviewAverageOverallRatingLookup = productReviewController.GetProductAverageOverallRatings(products.Select(p => p.ProductID).ToList());
								}
							}

							// The portal's default country is used for every tax estimate below.
							var defaultCountryCode = Fenrotor.Business.Fenrotor.SolmeTec.Global.GetDefaultCountry(this.PortalId).IsoAlpha2Code;

							// May be null when nothing has been added to comparison yet. The row
							// code checks for null before calling Contains.
							var productComparisonVariantIDs = (List<int>)SessionStore.GetValue(Fenrotor.Business.Fenrotor.SolmeTec.Global.SessionKeys.ProductComparisonList + this.PortalId);

							IEnumerable<ProductComponent> activeProductComponents;
							if (Host.PerformanceSetting != DotNetNuke.Common.Globals.PerformanceSettings.NoCaching)
							{
								// Keeps only the components that belong to one of the loaded
								// variants. The Where is deferred and is evaluated when ToLookup
								// materializes it.
								activeProductComponents = productComponentController.GetCachedActiveProductComponents(this.PortalId).Where(pc => variants.SelectMany(pv => pv).Select(pv => pv.ProductVariantID).Contains(pc.ProductVariantID));
							}
							else
							{
								activeProductComponents = productComponentController.GetActiveProductComponents(this.PortalId).Where(pc => variants.SelectMany(pv => pv).Select(pv => pv.ProductVariantID).Contains(pc.ProductVariantID));
							}

							var activeProductComponentLookup = activeProductComponents.ToLookup(pc => pc.ProductVariantID);

							IEnumerable<ProductPart> activeProductParts;
							if (Host.PerformanceSetting != DotNetNuke.Common.Globals.PerformanceSettings.NoCaching)
							{
								var tmp = productPartController.GetCachedActiveProductParts(this.PortalId);
								// Only parts that are selected and have a default quantity above 0
								// count toward pricing and inventory.
								activeProductParts = tmp.Where(p => p.Selected && p.DefaultQuantity > 0);
							}
							else
							{
								activeProductParts = productPartController.GetActiveProductParts(this.PortalId).Where(p => p.Selected && p.DefaultQuantity > 0);
							}

							// Groups those parts by component ID, so each variant's parts are
							// found by going variant to components to parts.
							var activeProductPartLookup = activeProductParts.ToLookup(p => p.ProductComponentID);

							foreach (var p in products)
							{
								Gallery gallery = null;
								ProductVariant variant = defaultVariantLookup.GetValueOrDefault(p.ProductID);

								// A product is skipped when it is not available for purchase or
								// when it has no purchasable variant. Such products produce no row
								// at all.
								if (!productController.IsAvailableForPurchase(p, null, this.UserInfo, Request.UserHostAddress, this.PortalId) || variant == null)
								{
									continue;
								}

								var productParts = new List<ProductPart>();
								// Collects the qualifying parts of all of this variant's
								// components into one list. The same list drives both pricing and
								// the combination step.
								activeProductComponentLookup[variant.ProductVariantID].ToList().ForEach(productComponent => productParts.AddRange(activeProductPartLookup[productComponent.ProductComponentID]));
								variant.Combine(productParts);
								// Pricing order matters. The variant is combined with its parts,
								// priced at its default quantity, and then each part is priced at
								// its own quantity times that default quantity. For example, a
								// part quantity of 2 with a default quantity of 3 is priced at 6.
								// The Combined* values read below come after these calls.
								Fenrotor.Business.Fenrotor.SolmeTec.CartController.Instance.CalculateProduct(variant, null, variant.DefaultQuantity, null, null, null, this.UserInfo, Request.UserHostAddress, this.PortalId);
								productParts.ForEach(productPart => Fenrotor.Business.Fenrotor.SolmeTec.CartController.Instance.CalculateProduct(productPart.ProductVariant, productPart, productPart.Quantity * variant.DefaultQuantity, null, null, null, this.UserInfo, Request.UserHostAddress, this.PortalId));

								// In tax-inclusive display mode, tax is estimated for the
								// product's variant and then once for each distinct combined
								// variant, so the *WithTax amounts used below are populated.
								if (Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax) // Including Tax
								{
									taxClassController.EstimateProductTax(p, variant, null, null, null, this.PortalId, defaultCountryCode, this.UserInfo, SalesOrderOriginType.Storefront);
									variant.CombinedProductVariants.Distinct().ToList().ForEach(combinedVariant =>
										taxClassController.EstimateProductTax(combinedVariant.Product, combinedVariant, null, null, null, this.PortalId, defaultCountryCode, this.UserInfo, SalesOrderOriginType.Storefront)
									);
								}

								var row = dataTable.NewRow();

								row["ProductID"] = p.ProductID;
								row["ProductVariantID"] = variant.ProductVariantID;
								row["CreateDate"] = p.CreateDate;
								row["DisplayOrder"] = p.DisplayOrder;

								row["Name"] = p.Name.GetValue();
								row["SortName"] = p.Name.GetValue();

								// The first gallery matching this product supplies the thumbnail.
								// Without one, ThumbnailImageUrl and ThumbnailAlt stay DBNull and
								// only HasThumbnailImage is set.
								gallery = galleries.Where(g => g.ProductID == p.ProductID).FirstOrDefault();

								row["ThumbnailWidth"] = Unit.Pixel(Configuration.GalleryProductsThumbnailWidth);

								if (gallery != null)
								{
									row["ThumbnailImageUrl"] = "/DotNetNuke.Web.UI/Telerik.Web.UI.Image/DisplayProductImage.aspx?extension=jpg?portalId=" + PortalId + "&fileName=" + gallery.MediaFile.GetValue();
									row["ThumbnailAlt"] = gallery.AlternateText.GetValue();
									row["HasThumbnailImage"] = true;
								}
								else
								{
									row["HasThumbnailImage"] = false;
								}

								// Comparison is offered only when it is active in configuration, a
								// comparison tab was found, and the variant allows it. The in-list
								// flag comes from the session list read above.
								if (Configuration.ProductComparisonActive && this.productComparisonTabID != 0 && variant.AllowProductComparison)
								{
									row["ShowProductComparison"] = true;
									row["ProductInComparisonList"] = (productComparisonVariantIDs != null && productComparisonVariantIDs.Contains(variant.ProductVariantID));
									row["ProductVariantID"] = variant.ProductVariantID;
									row["ProductComparisonImageUrl"] = (this.productComparisonTabUrl);
								}
								else
								{
									row["ShowProductComparison"] = false;
									row["ProductInComparisonList"] = false;
									row["ProductVariantID"] = variant.ProductVariantID;
									row["ProductComparisonImageUrl"] = "";
								}

                                // Detail links carry the product key plus at most one context key,
                                // picked in the order category, manufacturer, distributor. This is
                                // the same order used for product selection.
                                var queryStrings = new List<string>();
                                queryStrings.Add(Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(p.ProductID.ToString(), string.IsNullOrEmpty(p.UrlName.GetValue()) ? p.Name.GetValue() : p.UrlName.GetValue())));
                                if (category != null)
                                {
                                    queryStrings.Add(Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.CategoryID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(category.CategoryID.ToString(), string.IsNullOrEmpty(category.UrlName.GetValue()) ? category.Name.GetValue() : category.UrlName.GetValue())));
                                }
                                else if (manufacturer != null)
                                {
                                    queryStrings.Add(Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ManufacturerID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(manufacturer.ManufacturerID.ToString(), string.IsNullOrEmpty(manufacturer.UrlName.GetValue()) ? manufacturer.Name.GetValue() : manufacturer.UrlName.GetValue())));
                                }
                                else if (distributor != null)
                                {
                                    queryStrings.Add(Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.DistributorID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(distributor.DistributorID.ToString(), string.IsNullOrEmpty(distributor.UrlName.GetValue()) ? distributor.Name.GetValue() : distributor.UrlName.GetValue())));
                                }

								// A non-empty ProductDetailUrl on the product is parsed as a tab
								// ID and localized for this portal. Otherwise the default detail
								// tab is used.
								row["ProductDetailUrl"] = Encoder.NavigateURL(string.IsNullOrEmpty(p.ProductDetailUrl) ? productDetailTabID : Util.GetLocalizedTabID(int.Parse(p.ProductDetailUrl), this.PortalId), "", queryStrings.ToArray());
								// Details, add-to-cart and buy-now links in the row all point at
								// the same detail URL. The item command handler adds the page
								// action when those commands post back.
								row["ViewDetailsUrl"] = row["ProductDetailUrl"];

								row["Summary"] = Server.HtmlDecode(p.Summary.GetValue());

								if (Configuration.ProductReviewsActive && p.AllowProductReview)
								{
									row["CanShowReviews"] = true;
									// The average rating is rounded with Math.Round, which rounds
									// midpoints to even. For example, 3.5 becomes 4 and 2.5
									// becomes 2. Products without ratings get 0.
									row["ProductReviewRating"] = productReviewAverageOverallRatingLookup.Where(pr => pr.Key == p.ProductID).Any() ? System.Math.Round(productReviewAverageOverallRatingLookup.Where(pr => pr.Key == p.ProductID).FirstOrDefault().Value) : 0;
								}
								else
								{
									row["CanShowReviews"] = false;
									row["ProductReviewRating"] = 0;
								}

								// A combined promotion price turns on ShowPrice, HasAttributes and
								// HasBreakPrices. The sortable Price then uses the promotion
								// amount, with or without tax depending on the display mode.
								if (variant.CombinedPromotionPrice != null)
								{
									row["ShowPrice"] = true;
									row["ProductPriceText"] = Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax ? Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(PortalId, variant.CombinedPromotionPrice.Value, variant.CombinedPromotionPriceWithTax.Value) : Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(PortalId, variant.CombinedPromotionPrice.Value);
									row["HasAttributes"] = true;
									row["HasBreakPrices"] = true;
									row["Price"] = Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.Instance.ConvertToCurrencyFromPrimary(PortalId, Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax ? variant.CombinedPromotionPriceWithTax.Value : variant.CombinedPromotionPrice.Value);
								}
								else
								{
									row["ShowPrice"] = false;
									row["ProductPriceText"] = "";
									row["HasAttributes"] = false;
									row["HasBreakPrices"] = false;
									// Without a promotion, the sortable Price uses the variant's
									// own price or price-with-tax, converted from the primary
									// currency.
									row["Price"] = Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.Instance.ConvertToCurrencyFromPrimary(PortalId, Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax ? variant.PriceWithTax : variant.Price);
								}

								// MSRP text appears only when a combined MSRP exists. Later it is
								// gated again by ProductListMSRPShow.
								if (variant.CombinedMSRP != null)
								{
									row["ShowMSRP"] = true;
									row["MSRPText"] = (Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax ? Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(PortalId, variant.CombinedMSRP.Value, variant.CombinedMSRPWithTax.Value) : Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(PortalId, variant.CombinedMSRP.Value));
									row["HasMSRPs"] = true;
								}
								else
								{
									row["ShowMSRP"] = false;
									row["MSRPText"] = "";
									row["HasMSRPs"] = false;
								}

								// PriceText always shows the combined price, whether or not a
								// promotion exists. In tax-inclusive mode both the net and
								// with-tax amounts are passed to the formatter.
								row["PriceText"] = Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax ? Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(PortalId, variant.CombinedPrice, variant.CombinedPriceWithTax) : Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(PortalId, variant.CombinedPrice);

								// An interval of 0 means no recurring text. An interval of 1
								// passes an empty string as the count, so only the localized
								// interval type appears. Interval 3 passes 3 followed by the type.
								if (variant.RecurringInterval == 0)
								{
									row["RecurringText"] = "";
								}
								else
								{
									row["RecurringText"] = String.Format(Localization.GetString(Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Format_RecurringInterval, Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile), (variant.RecurringInterval == 1 ? "" : (object)variant.RecurringInterval), Localization.GetString(variant.RecurringIntervalType.ToString(), Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalRecurringIntervalTypeResourceFile));
								}

								row["AddToCartPageActionUrl"] = row["ProductDetailUrl"];
								row["BuyNowPageActionUrl"] = row["ProductDetailUrl"];

								// The percentage is rounded up to a whole number. For example, a
								// combined percent savings of 0.123 gives 12.3, which Ceiling
								// makes 13%.
								if (variant.CombinedSavings > 0)
								{
									if (Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax)
									{
										row["SavingsText"] = Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(PortalId, variant.CombinedSavingsWithTax) + " (" + System.Math.Ceiling(variant.CombinedPercentSavingsWithTax * 100) + "%)";
									}
									else
									{
										row["SavingsText"] = Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(PortalId, variant.CombinedSavings) + " (" + System.Math.Ceiling(variant.CombinedPercentSavings * 100) + "%)";
									}

									row["ShowSavings"] = true;
								}
								else
								{
									row["SavingsText"] = "";
									row["ShowSavings"] = false;
								}

								// These are defaults for rows that cannot be quick-ordered. The
								// quantity starts at 1 and the maximum is the text of
								// Int32.MaxValue, which means no upper bound unless the variant or
								// inventory sets one below.
								row["Quantity"] = 1;
								row["ShowActions"] = true;
								row["MinOrderQuantity"] = "1";
								row["MaxOrderQuantity"] = "2147483647";

								// Quick ordering from the list needs internet ordering and no dynamic
								// form code (the empty code) on both product and variant. It also needs an
								// inventory unit type of 1; otherwise the shopper is sent to
								// details.
								if (p.AllowInternetOrder && new Fenrotor.Business.Fenrotor.SolmeTec.Code(p.DynamicFormCode).Type == CodeType.Integer && new Code(variant.DynamicFormCode).Type == CodeType.Integer && variant.InventoryUnitType == Global.ProductInventoryUnitTypes.Regular)
								{
									// Quick-order rows start with the cart actions on and details
									// off. The inventory check below can switch them back.
									row["AllowInternetOrder"] = true;
									row["EnableQuantity"] = true;
									row["ShowSeeDetailsAction"] = false;
									row["ShowAddToCartAction"] = true;
									row["ShowBuyNowAction"] = true;
									row["ShowQuantity"] = true;
									row["ShowQuantityLabel"] = true;
                                    // A variant minimum order quantity becomes both the displayed
                                    // minimum and the starting quantity.
                                    var minOrderQuantity = variant.MinOrderQuantity;
                                    if (minOrderQuantity != null)
                                    {
                                        row["MinOrderQuantity"] = variant.MinOrderQuantity.ToString();
                                        row["Quantity"] = variant.MinOrderQuantity.Value;
                                    }
                                    if (variant.MaxOrderQuantity != null)
                                    {
                                        row["MaxOrderQuantity"] = variant.MaxOrderQuantity.ToString();
                                    }
                                    // FormulatedMinMaxQuantity is false only for a fixed quantity,
                                    // meaning a minimum exists and the maximum equals it. For
                                    // example, min 5 with max 5 gives false, while min 5 with no
                                    // max gives true, because null compared with 5 is not equal.
                                    if (variant.MinOrderQuantity != null && variant.MaxOrderQuantity == variant.MinOrderQuantity)
                                    {
                                        row["FormulatedMinMaxQuantity"] = false;
                                    }
                                    else
                                    {
                                        row["FormulatedMinMaxQuantity"] = true;
                                    }

									// Starts from the variant's own inventory. A null value means
									// the variant tracks none, and the parts are then consulted.
									int? potencialInventory = variant.Inventory;

									if (potencialInventory == null)
									{
										foreach (var variantProduct in activeProductComponentLookup[variant.ProductVariantID])
										{
											foreach (var productPart in activeProductPartLookup[variantProduct.ProductComponentID])
											{
												// Only parts whose variant tracks inventory and uses
												// inventory control limit the count. Each such part
												// allows floor(inventory / part minimum order
												// quantity) units, with the minimum defaulting to 1,
												// and the smallest of these wins. For example, part
												// A with inventory 10 and min 3 allows 3, part B
												// with 7 and min 1 allows 7, so the result is 3.
												if(productPart.ProductVariant.Inventory != null && productPart.ProductVariant.InventoryEmptyBehavior != (int)InventoryEmptyBehaviorType.NoControl)
												{
													var break_qty = productPart.MinOrderQuantity == null ? 1 : productPart.MinOrderQuantity.Value;
													var quantityCurrentBreak = (int)System.Math.Floor((double)productPart.ProductVariant.Inventory.Value / break_qty);

													if(potencialInventory != null)
													{
														if (quantityCurrentBreak < potencialInventory.Value)
														{
															potencialInventory = quantityCurrentBreak;
														}
													}
													else
													{
														potencialInventory = quantityCurrentBreak;
													}
												}
											}
										}
									}

									// Available inventory is compared against the variant's
									// default quantity, not against the minimum order quantity.
									var minimumQuantityToRender = variant.DefaultQuantity;

									// No inventory limit from either the variant or its parts
									// leaves ordering open.
									if (potencialInventory == null)
									{
										row["ShowSeeDetailsAction"] = false;
										row["ShowAddToCartAction"] = true;
										row["ShowBuyNowAction"] = true;
									}
									else if (potencialInventory != null && potencialInventory.Value >= minimumQuantityToRender)
									{
										row["ShowSeeDetailsAction"] = false;
										row["ShowAddToCartAction"] = true;
										row["ShowBuyNowAction"] = true;
										row["MaxOrderQuantity"] = potencialInventory.Value.ToString();
									}
									else
									{
										row["ShowSeeDetailsAction"] = true;
										row["ShowAddToCartAction"] = false;
										row["ShowBuyNowAction"] = false;
									}
								}
								else
								{
									row["AllowInternetOrder"] = false;
									row["EnableQuantity"] = false;
									row["ShowSeeDetailsAction"] = true;
									row["ShowAddToCartAction"] = false;
									row["ShowBuyNowAction"] = false;
									row["ShowQuantity"] = false;
									row["ShowQuantityLabel"] = false;
								}

								// Configuration switches are applied last as a logical AND over
								// what the row logic decided. A switched-off setting hides the
								// element even for purchasable products, and when
								// ProductListSeeDetailsShow is off, a row that cannot be
								// quick-ordered shows none of the three actions.
								row["ShowSavings"] = (bool)row["ShowSavings"] && Configuration.ProductListSavingsShow;
								row["ShowMSRP"] = (bool)row["ShowMSRP"] && Configuration.ProductListMSRPShow;
								row["AllowInternetOrder"] = (bool)row["AllowInternetOrder"] && Configuration.ProductListQuantityShow;
								row["EnableQuantity"] = (bool)row["EnableQuantity"] && Configuration.ProductListQuantityShow;
								row["ShowQuantity"] = (bool)row["ShowQuantity"] && Configuration.ProductListQuantityShow;
								row["ShowQuantityLabel"] = (bool)row["ShowQuantityLabel"] && Configuration.ProductListQuantityShow;
								row["ShowSeeDetailsAction"] = (bool)row["ShowSeeDetailsAction"] && Configuration.ProductListSeeDetailsShow;
								row["ShowAddToCartAction"] = (bool)row["ShowAddToCartAction"] && Configuration.ProductListAddToCartShow;
								row["ShowBuyNowAction"] = (bool)row["ShowBuyNowAction"] && Configuration.ProductListBuyNowShow;

								dataTable.Rows.Add(row);
							}
						}
					}
				}
			}

			// Sorts all names with AlphanumericComparer. Each row's SortIndex becomes the first
			// position of its name in that sorted array, so rows with equal names share an index,
			// and a missing name is treated as an empty string.
			if (Configuration.ProductListSortNaturalActive)
			{
				var dataRows = (from DataRow d in dataTable.Rows select d.IsNull("SortName") ? "" : (string)d["SortName"]).ToArray();
				Array.Sort(dataRows, new AlphanumericComparer());

				// Add the natural sort index to the data table.
				foreach (DataRow dr in dataTable.Rows)
				{
					dr["SortIndex"] = Array.FindIndex(dataRows, s => s == (dr.IsNull("SortName") ? "" : (string)dr["SortName"]));
				}
			}

			// The query string wins, and otherwise the dropdown's selection is used. An
			// unrecognised value sets no sort, so rows keep the order in which products were
			// added.
			var defaultSortOrder = String.IsNullOrEmpty(Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageViewDisplayOrder]) ? PageViewDisplayOrderDropDownList.SelectedValue : Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageViewDisplayOrder];

			if (defaultSortOrder == "DefaultDisplayOrder")
			{
				// Manually set, otherwise we will have inconsistent sorts because DefaultDisplayOrder is not a field.

				dataTable.DefaultView.Sort = ("DisplayOrder");
			}
			else if (defaultSortOrder == "NameAsc")
			{
				if (Configuration.ProductListSortNaturalActive)
				{
					// With natural sorting on, name orders sort by the precomputed SortIndex
					// instead of by plain string comparison of Name.
					dataTable.DefaultView.Sort = ("SortIndex");
				}
				else
				{
					dataTable.DefaultView.Sort = ("Name");
				}
			}
			else if (defaultSortOrder == "NameDesc")
			{
				if (Configuration.ProductListSortNaturalActive)
				{
					dataTable.DefaultView.Sort = ("SortIndex DESC");
				}
				else
				{
					dataTable.DefaultView.Sort = ("Name DESC");
				}
			}
			else if (defaultSortOrder == "PriceAsc")
			{
				// Sorts on the decimal Price column, so the order is numeric in display currency
				// rather than by the formatted price text.
				dataTable.DefaultView.Sort = ("Price");
			}
			else if (defaultSortOrder == "PriceDesc")
			{
				dataTable.DefaultView.Sort = ("Price DESC");
			}
			else if (defaultSortOrder == "CreateDateAsc")
			{
				dataTable.DefaultView.Sort = ("CreateDate");
			}
			else if (defaultSortOrder == "CreateDateDesc")
			{
				dataTable.DefaultView.Sort = ("CreateDate DESC");
			}
			else if (defaultSortOrder == "ProductIDAsc")
			{
				dataTable.DefaultView.Sort = ("ProductID");
			}
			else if (defaultSortOrder == "ProductIDDesc")
			{
				dataTable.DefaultView.Sort = ("ProductID DESC");
			}

			// Materializes the sorted view into a new table, so the message below, the row cap and
			// the binding all see rows in the chosen order.
			dataTable = dataTable.DefaultView.ToTable();

			// Sends the full sorted table, before any row cap, from the product list module to the
			// product filter module. The route goes through the parent control, so
			// this.Parent.Parent must be a ViewSolmeTecProductList or the cast throws.
			var moduleCommunicationEventArgs = new ModuleCommunicationEventArgs();
			moduleCommunicationEventArgs.Sender = Fenrotor.Business.Fenrotor.SolmeTec.Global.ModuleDefinitionNames.ProductList;
			moduleCommunicationEventArgs.Target = Fenrotor.Business.Fenrotor.SolmeTec.Global.ModuleDefinitionNames.ProductFilter;
			moduleCommunicationEventArgs.Value = dataTable;

			((ViewSolmeTecProductList)this.Parent.Parent).RouteInterModuleCommunication(this, moduleCommunicationEventArgs);

			// Reads the license set for this control type using the portal module context. Its
			// application licenses decide the row cap below.
			var licenseSet = (LicenseSet)new LicenseProvider().GetLicense(LicenseManager.CurrentContext, this.GetType(), new LicenseControl(Fenrotor.Business.Fenrotor.SolmeTec.Global.Tokens.PublicKey, GetPortalModuleContext(this)), true);
			storefrontApplicationLicenses = licenseSet.ApplicationLicenses;

			// When any license edition equals "gold", ignoring case, the table is cut to its first
			// 10 rows. Otherwise it is cut to ProductListResultsMax. For example, 25 rows with a
			// maximum of 20 keeps the first 20 in sorted order.
			if (storefrontApplicationLicenses.Exists(l => l.Edition.ToLower() == "gold"))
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

			// Show the pagers only when there are items.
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

			// The pagers page over this capped table, using the start row and page size set in
			// Page_Load or in ProductListListView_PagePropertiesChanging.
			this.ProductListListView.DataSource = dataTable;
			this.ProductListListView.DataBind();
		}

		/// <summary>
		/// Builds the title by folding each breadcrumb into the portal name through the localized
		/// Format_PageTitle pattern, preferring the breadcrumb's Title over its localized tab name.
		/// For example, with crumbs "Tools" and "Saws" the result is Format(Format(portal,
		/// "Tools"), "Saws").
		/// </summary>
		private void Page_PreRender(object sender, System.EventArgs e)
		{
			this.Page.Header.Title = PortalSettings.PortalName;
			var titleFormat = DotNetNuke.Services.Localization.Localization.GetString(Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Format_PageTitle, Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile);

			foreach (TabInfo breadCrumb in PortalSettings.ActiveTab.BreadCrumbs)
			{
				this.Page.Header.Title = (string.Format(titleFormat, this.Page.Header.Title, String.IsNullOrEmpty(breadCrumb.Title) ? breadCrumb.LocalizedTabName : breadCrumb.Title));
			}

			// Manufacturer Section
			if (manufacturer != null)
			{
				// Keywords from manufacturer, distributor and category all go into one shared
				// "ModuleMetaKeywords" tag, created on first use. Each addition is appended after
				// ", " when the tag already has content, in that order.
				if (!string.IsNullOrEmpty(manufacturer.MetaKeywords.GetValue()))
				{
					var metaKeywords = (HtmlMeta)Page.FindControl("ModuleMetaKeywords");

					if (metaKeywords == null)
					{
						metaKeywords = new HtmlMeta();
						metaKeywords.ID = "ModuleMetaKeywords";
						metaKeywords.Name = "keywords";
						metaKeywords.Content = "";
						Page.Header.Controls.Add(metaKeywords);
					}

					if (!String.IsNullOrEmpty(metaKeywords.Content))
					{
						metaKeywords.Content += (", ");
					}

					metaKeywords.Content += (manufacturer.MetaKeywords.GetValue());
					metaKeywords.Visible = true;
				}

				// An empty meta description falls back to the description with HTML stripped.
				// Descriptions join the shared "ModuleMetaDescription" tag with " - " between
				// contributions.
				var metaDescription = manufacturer.MetaDescription.GetValue();
				if (string.IsNullOrEmpty(metaDescription))
				{
					metaDescription = StringConvert.StripHtml(manufacturer.Description.GetValue());
				}

				if (!string.IsNullOrEmpty(metaDescription))
				{
					var description = (HtmlMeta)Page.FindControl("ModuleMetaDescription");

					if (description == null)
					{
						description = new HtmlMeta();
						description.ID = "ModuleMetaDescription";
						description.Name = "description";
						description.Content = "";
						Page.Header.Controls.Add(description);
					}

					if (!String.IsNullOrEmpty(description.Content))
					{
						description.Content += (" - ");
					}

					description.Content += (metaDescription);
					description.Visible = true;
				}

				// Looks for a label named "lblCrumb2" in the parent module's container and puts
				// the manufacturer name in it. Nothing happens when the label is not found.
				var tmpLabel = Fenrotor.Web.UI.WebControls.Util.FindControlRecursiveByMatchingType<Label>(((Fenrotor.Dnn.SolmeTec.ViewSolmeTecProductList)this.Parent.Parent).ContainerControl, "lblCrumb2") ?? Fenrotor.Web.UI.WebControls.Util.FindControlRecursiveByMatchingType<Label>(((Fenrotor.Dnn.SolmeTec.ViewSolmeTecProductList)this.Parent.Parent).ContainerControl, "lblCrumb2");

				if (tmpLabel != null && tmpLabel is Label)
				{
					((Label)tmpLabel).Text = manufacturer.Name.GetValue();
				}
			}

			// Distributor Section
			if (distributor != null)
			{
				// Same keyword handling as for manufacturers, so a request naming both has their
				// keywords joined in one tag.
				if (!string.IsNullOrEmpty(distributor.MetaKeywords.GetValue()))
				{
					var metaKeywords = (HtmlMeta)Page.FindControl("ModuleMetaKeywords");

					if (metaKeywords == null)
					{
						metaKeywords = new HtmlMeta();
						metaKeywords.ID = "ModuleMetaKeywords";
						metaKeywords.Name = "keywords";
						metaKeywords.Content = "";
						Page.Header.Controls.Add(metaKeywords);
					}

					if (!String.IsNullOrEmpty(metaKeywords.Content))
					{
						metaKeywords.Content += (", ");
					}

					metaKeywords.Content += (distributor.MetaKeywords.GetValue());
					metaKeywords.Visible = true;
				}

				var metaDescription = distributor.MetaDescription.GetValue();
				if (string.IsNullOrEmpty(metaDescription))
				{
					metaDescription = StringConvert.StripHtml(distributor.Description.GetValue());
				}

				if (!string.IsNullOrEmpty(metaDescription))
				{
					var description = (HtmlMeta)Page.FindControl("ModuleMetaDescription");

					if (description == null)
					{
						description = new HtmlMeta();
						description.ID = "ModuleMetaDescription";
						description.Name = "description";
						description.Content = "";
						Page.Header.Controls.Add(description);
					}

					if (!String.IsNullOrEmpty(description.Content))
					{
						description.Content += (" - ");
					}

					description.Content += (metaDescription);
					description.Visible = true;
				}

				// Writes the distributor name into "lblCrumb2". This runs after the manufacturer
				// step, so when both are present the distributor name is what remains.
				var tmpLabel = Fenrotor.Web.UI.WebControls.Util.FindControlRecursiveByMatchingType<Label>(((Fenrotor.Dnn.SolmeTec.ViewSolmeTecProductList)this.Parent.Parent).ContainerControl, "lblCrumb2") ?? Fenrotor.Web.UI.WebControls.Util.FindControlRecursiveByMatchingType<Label>(((Fenrotor.Dnn.SolmeTec.ViewSolmeTecProductList)this.Parent.Parent).ContainerControl, "lblCrumb2");

				if (tmpLabel != null && tmpLabel is Label)
				{
					((Label)tmpLabel).Text = distributor.Name.GetValue();
				}
			}

			if (category != null)
			{
				// The category is handled last, so its keywords and description come at the end of
				// the shared meta tags.
				if (!string.IsNullOrEmpty(category.MetaKeywords.GetValue()))
				{
					var metaKeywords = (HtmlMeta)Page.FindControl("ModuleMetaKeywords");

					if (metaKeywords == null)
					{
						metaKeywords = new HtmlMeta();
						metaKeywords.ID = "ModuleMetaKeywords";
						metaKeywords.Name = "keywords";
						metaKeywords.Content = "";
						Page.Header.Controls.Add(metaKeywords);
					}

					if (!String.IsNullOrEmpty(metaKeywords.Content))
					{
						metaKeywords.Content += (", ");
					}

					metaKeywords.Content += (category.MetaKeywords.GetValue());
					metaKeywords.Visible = true;
				}

				var metaDescription = category.MetaDescription.GetValue();
				if (string.IsNullOrEmpty(metaDescription))
				{
					metaDescription = StringConvert.StripHtml(category.Description.GetValue());
				}

				if (!string.IsNullOrEmpty(metaDescription))
				{
					var description = (HtmlMeta)Page.FindControl("ModuleMetaDescription");

					if (description == null)
					{
						description = new HtmlMeta();
						description.ID = "ModuleMetaDescription";
						description.Name = "description";
						description.Content = "";
						Page.Header.Controls.Add(description);
					}

					if (!String.IsNullOrEmpty(description.Content))
					{
						description.Content += (" - ");
					}

					description.Content += (metaDescription);
					description.Visible = true;
				}

				// The category name goes into "lblCrumb3" when that label exists, and otherwise
				// into "lblCrumb2". In the fallback case it overwrites any manufacturer or
				// distributor name written above.
				var tmpLabel = Fenrotor.Web.UI.WebControls.Util.FindControlRecursiveByMatchingType<Label>(((Fenrotor.Dnn.SolmeTec.ViewSolmeTecProductList)this.Parent.Parent).ContainerControl, "lblCrumb3") ?? Fenrotor.Web.UI.WebControls.Util.FindControlRecursiveByMatchingType<Label>(((Fenrotor.Dnn.SolmeTec.ViewSolmeTecProductList)this.Parent.Parent).ContainerControl, "lblCrumb2");

				if (tmpLabel != null && tmpLabel is Label)
				{
					((Label)tmpLabel).Text = category.Name.GetValue();
				}
			}
		}

		/// <summary>
		/// Applies the new page to both pagers together. Passing false defers binding to the normal
		/// flow.
		/// </summary>
		protected void ProductListListView_PagePropertiesChanging(object sender, PagePropertiesChangingEventArgs e)
		{
			this.ProductListDataPager.SetPageProperties(e.StartRowIndex, e.MaximumRows, false);
			this.FooterProductListDataPager.SetPageProperties(e.StartRowIndex, e.MaximumRows, false);
		}

		/// <summary>
		/// Runs for each pager before rendering, after the pager has generated its links, so the
		/// rewrite below sees the final controls.
		/// </summary>
		protected void ProductListDataPager_PreRender(object sender, EventArgs e)
		{
			this.UpdatePager(((System.Web.UI.WebControls.DataPager)sender).Controls);
		}

		/// <summary>
		/// Walks the pager's control tree depth-first. Each control whose exact type is HyperLink
		/// is rewritten, and every other control is searched through its children. A null
		/// collection ends that branch.
		/// </summary>
		private void UpdatePager(ControlCollection c)
		{
			if (c == null)
			{
				return;
			}

			foreach (Control control in c)
			{
				if (control.GetType() == typeof(HyperLink))
				{
					var hyperLink = (HyperLink)control;

					// The arrow captions ">" and ">>" are replaced by the localized "Next" and
					// "Last" strings from this control's resource file.
					if (hyperLink.Text == ">")
					{
						hyperLink.Text = (DotNetNuke.Services.Localization.Localization.GetString("Next", this.LocalResourceFile));
					}
					else if (hyperLink.Text == ">>")
					{
						hyperLink.Text = (DotNetNuke.Services.Localization.Localization.GetString("Last", this.LocalResourceFile));
					}

					// For search links, everything from the exact-case "SearchQuery" key onward is
					// re-parsed, returntabid and ctl are dropped, and the link is rebuilt for the
					// current tab. For example, "...&SearchQuery=saw&returntabid=5&pageview=2"
					// keeps only SearchQuery and pageview. Keys that come before SearchQuery are
					// not carried over.
					if (hyperLink.NavigateUrl.IndexOf("&SearchQuery=") >= 0)
					{
						var queryStrings = HttpUtility.ParseQueryString(hyperLink.NavigateUrl.Substring(hyperLink.NavigateUrl.IndexOf("&SearchQuery=") + 1));
						var newQueryStrings = new List<string>();

						foreach (var queryString in queryStrings.AllKeys)
						{
							if (queryString.ToLower() != "returntabid" && queryString.ToLower() != "ctl")
							{
								newQueryStrings.Add(HttpUtility.UrlEncode(queryString) + "=" + HttpUtility.UrlEncode(queryStrings[queryString]));
							}
						}

						hyperLink.NavigateUrl = (Encoder.NavigateURL("", newQueryStrings.ToArray()));
					}
				}
				else
				{
					this.UpdatePager(control.Controls);
				}
			}
		}

		/// <summary>
		/// Localizes the quantity, price and MSRP captions in each data item. Every item template
		/// must contain all three LabelControls, because a missing one leaves FindControl returning
		/// null and the .Text assignment throws.
		/// </summary>
		protected void ProductListListView_ItemDataBound(object sender, ListViewItemEventArgs e)
		{
			if (e.Item.ItemType == ListViewItemType.DataItem)
			{
				((DotNetNuke.UI.UserControls.LabelControl)e.Item.FindControl("QuantityLabelControl")).Text = (DotNetNuke.Services.Localization.Localization.GetString("Quantity", this.LocalResourceFile));
				((DotNetNuke.UI.UserControls.LabelControl)e.Item.FindControl("PriceLabelControl")).Text = (DotNetNuke.Services.Localization.Localization.GetString("Price", this.LocalResourceFile));
				((DotNetNuke.UI.UserControls.LabelControl)e.Item.FindControl("MSRPLabelControl")).Text = (DotNetNuke.Services.Localization.Localization.GetString("MSRP", this.LocalResourceFile));
			}
		}

		/// <summary>
		/// The rebuilt query string keeps every named key except returntabid, ctl, the page number
		/// and the old sort order, then appends the new sort order. Dropping the page number sends
		/// the shopper back to page 1. For example, "CategoryID=9&amp;pageview=3&amp;order=NameAsc"
		/// becomes "CategoryID=9&amp;order=PriceAsc".
		/// </summary>
		protected void PageViewDisplayOrderDropDownList_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Build positional query string.
			var queryStrings = new List<string>();

			// AllKeys can hold null for value-only query parameters, so the null check skips those
			// before ToLower is called.
			foreach (string queryString in this.Request.QueryString.AllKeys)
			{
				if (queryString != null && queryString.ToLower() != "returntabid" && queryString.ToLower() != "ctl" && queryString != Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageViewNumber && queryString != Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageViewDisplayOrder)
				{
					queryStrings.Add(HttpUtility.UrlEncode(queryString) + "=" + HttpUtility.UrlEncode(this.Request.QueryString[queryString]));
				}
			}

			queryStrings.Add(Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageViewDisplayOrder + "=" + this.PageViewDisplayOrderDropDownList.SelectedValue);
			// Passing false to Redirect avoids ending the response with an abort. The following
			// GET rebinds with the new setting via Page_Load.
			this.Response.Redirect(Encoder.NavigateURL("", queryStrings.ToArray()), false);
		}

		/// <summary>
		/// Same rebuild as the sort handler, but for page size. Because the page number is dropped,
		/// a new size always starts from the first page.
		/// </summary>
		protected void PageViewSizeDropDownList_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Build positional query string.
			var queryStrings = new List<string>();

			foreach (string queryString in this.Request.QueryString.AllKeys)
			{
				if (queryString != null && queryString.ToLower() != "returntabid" && queryString.ToLower() != "ctl" && queryString != Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageViewNumber && queryString != Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageViewSize)
				{
					queryStrings.Add(HttpUtility.UrlEncode(queryString) + "=" + HttpUtility.UrlEncode(this.Request.QueryString[queryString]));
				}
			}

			queryStrings.Add(Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageViewSize + "=" + this.PageViewSizeDropDownList.SelectedValue);
			this.Response.Redirect(Encoder.NavigateURL("", queryStrings.ToArray()), false);
		}

		/// <summary>
		/// Same rebuild again for view mode. On the redirected request, Page_Load maps "list" or
		/// "grid" back into the dropdown.
		/// </summary>
		protected void PageViewModeDropDownList_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Build positional query string.
			var queryStrings = new List<string>();

			foreach (string queryString in this.Request.QueryString.AllKeys)
			{
				if (queryString != null && queryString.ToLower() != "returntabid" && queryString.ToLower() != "ctl" && queryString != Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageViewNumber && queryString != Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageViewMode)
				{
					queryStrings.Add(HttpUtility.UrlEncode(queryString) + "=" + HttpUtility.UrlEncode(this.Request.QueryString[queryString]));
				}
			}

			queryStrings.Add(Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageViewMode + "=" + this.PageViewModeDropDownList.SelectedValue);
			this.Response.Redirect(Encoder.NavigateURL("", queryStrings.ToArray()), false);
		}

		/// <summary>
		/// The first data key of the clicked item is read as a product variant ID, so the list
		/// view's first DataKeyName must be the ProductVariantID column. The product is then loaded
		/// from that variant.
		/// </summary>
		protected void ProductListListView_ItemCommand(object sender, ListViewCommandEventArgs e)
		{
			var productVariant = new ProductVariantController().GetProductVariant((int)this.ProductListListView.DataKeys[((ListViewDataItem)e.Item).DisplayIndex].Values[0]);
			var product = new Fenrotor.Business.Fenrotor.SolmeTec.ProductController().GetProduct(productVariant.ProductID);

            // Both commands redirect to the detail tab with a page action. "InternetOrder" maps to
            // the AddToCart action, and "AddToCart" maps to the QuickView action.
            if (e.CommandName == "InternetOrder" || e.CommandName == "AddToCart")
            {
                // The item must contain a DnnNumericTextBox named "QuantitySpinner". Its text is
                // passed unchanged as the requested quantity.
                var quantityTextBox = (DotNetNuke.Web.UI.WebControls.DnnNumericTextBox)e.Item.FindControl("QuantitySpinner");

                var queryStrings = new List<string>();
                queryStrings.Add(Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(), string.IsNullOrEmpty(product.UrlName.GetValue()) ? product.Name.GetValue() : product.UrlName.GetValue())));
                // The context key follows the same category, manufacturer, distributor order used
                // for the detail links built in BindProductList.
                if (category != null)
                {
                    queryStrings.Add(Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.CategoryID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(category.CategoryID.ToString(), string.IsNullOrEmpty(category.UrlName.GetValue()) ? category.Name.GetValue() : category.UrlName.GetValue())));
                }
                else if (manufacturer != null)
                {
                    queryStrings.Add(Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ManufacturerID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(manufacturer.ManufacturerID.ToString(), string.IsNullOrEmpty(manufacturer.UrlName.GetValue()) ? manufacturer.Name.GetValue() : manufacturer.UrlName.GetValue())));
                }
                else if (distributor != null)
                {
                    queryStrings.Add(Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.DistributorID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(distributor.DistributorID.ToString(), string.IsNullOrEmpty(distributor.UrlName.GetValue()) ? distributor.Name.GetValue() : distributor.UrlName.GetValue())));
                }

                if (e.CommandName == "InternetOrder")
                {
                    queryStrings.Add(Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageAction + "=" + Fenrotor.Business.Fenrotor.SolmeTec.Global.PageActions.AddToCart);

                    // With ProductListAddToCartInPlace on, the current raw URL is passed as the
                    // return URL, so the detail page can send the shopper back to this list.
                    if (Configuration.ProductListAddToCartInPlace)
                    {
                        queryStrings.Add(Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ReturnUrl + "=" + Server.UrlEncode(this.Request.RawUrl));
                    }
                }
                else
                {
                    queryStrings.Add(Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageAction + "=" + Fenrotor.Business.Fenrotor.SolmeTec.Global.PageActions.QuickView);
                }

                queryStrings.Add(Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductVariantQuantity + "=" + quantityTextBox.Text);

                // The detail tab is resolved the same way as in BindProductList: the product's own
                // tab ID when set, and otherwise the default detail tab.
                this.Response.Redirect(Encoder.NavigateURL(string.IsNullOrEmpty(product.ProductDetailUrl) ? productDetailTabID : Util.GetLocalizedTabID(int.Parse(product.ProductDetailUrl), this.PortalId), "", queryStrings.ToArray()), false);
                // Returning here keeps the Details branch below from also running for these
                // commands.
                return;
            }
            
            // "Details" redirects to the detail tab with only the product and context keys,
            // without a page action or quantity.
            if (e.CommandName == "Details") {
                var queryStrings = new List<string>();
                queryStrings.Add(Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(), string.IsNullOrEmpty(product.UrlName.GetValue()) ? product.Name.GetValue() : product.UrlName.GetValue())));
                if (category != null)
                {
                    queryStrings.Add(Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.CategoryID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(category.CategoryID.ToString(), string.IsNullOrEmpty(category.UrlName.GetValue()) ? category.Name.GetValue() : category.UrlName.GetValue())));
                }
                else if (manufacturer != null)
                {
                    queryStrings.Add(Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ManufacturerID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(manufacturer.ManufacturerID.ToString(), string.IsNullOrEmpty(manufacturer.UrlName.GetValue()) ? manufacturer.Name.GetValue() : manufacturer.UrlName.GetValue())));
                }
                else if (distributor != null)
                {
                    queryStrings.Add(Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.DistributorID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(distributor.DistributorID.ToString(), string.IsNullOrEmpty(distributor.UrlName.GetValue()) ? distributor.Name.GetValue() : distributor.UrlName.GetValue())));
                }

				this.Response.Redirect(Encoder.NavigateURL(string.IsNullOrEmpty(product.ProductDetailUrl) ? productDetailTabID : Util.GetLocalizedTabID(int.Parse(product.ProductDetailUrl), this.PortalId), "", queryStrings.ToArray()), false);
			}
		}
	}
}
