/*
 * Builds the data for a product list page: an optional grid of child categories, then one row per
 * purchasable product with prices, photo, comparison state and cart-button flags. Products come
 * from a site search on the query-string keyword, or else from the selected category, manufacturer
 * or distributor, or else from the uncategorised call. Each lookup uses a cached or uncached
 * controller call depending on the host performance setting. The method relies on the category,
 * manufacturer, distributor, tab ID and comparison URL fields set elsewhere in the class. The
 * sorted table goes to the filter module before it is capped to a license- or configuration-based
 * row count and given its display columns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Threading;
using System.Web.UI;
using System.Web.UI.WebControls;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Collections.Generic;
using Fenrotor.ComponentModel;
using Fenrotor.ComponentModel.Dnn;
using Fenrotor.Data.Dnn;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Host;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Modules.Communications;
using DotNetNuke.Entities.Modules.Definitions;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Framework;
using DotNetNuke.Services.Localization;
using DotNetNuke.Services.Search.Controllers;
using DotNetNuke.Services.Search.Entities;
using DotNetNuke.UI.Utilities;
using Convert = Fenrotor.Business.Fenrotor.SolmeTec.Convert;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductList.Standard10
{
	public partial class Display : StorefrontPortalModuleBase
	{
		/// <summary>
		/// Reads the search keyword and display order from the query string and the comparison list
		/// from session, then binds both list views. Exceptions from controller calls propagate,
		/// except those raised while reading individual search results.
		/// </summary>
		private void DataBindListView()
		{
			List<Product> products = new List<Product>();

			ProductController productController = new ProductController();

			GalleryController galleryController = new GalleryController();

			// The table is created even when child categories are not shown; it then stays empty
			// and is never bound.
			DataTable parentCategoryListDataTable = new DataTable();
			// Visibility and the branch below use the same setting, so a hidden list is never
			// bound.
			SubCategoryListView.Visible = Configuration.ProductListSubCategoryShow;
			if (Configuration.ProductListSubCategoryShow)
			{
				parentCategoryListDataTable.Columns.Add("Photo");
				parentCategoryListDataTable.Columns.Add("Name");
				parentCategoryListDataTable.Columns.Add("Hyperlink");
				// Typed as Unit so the template can bind the value straight to a width property.
				parentCategoryListDataTable.Columns.Add("PhotoDisplayWidth", typeof (System.Web.UI.WebControls.Unit));
				parentCategoryListDataTable.Columns.Add("HasPhoto");
				parentCategoryListDataTable.Columns.Add("HasLink");
				parentCategoryListDataTable.Columns.Add("ShowName");

				CategoryController categoryController = new CategoryController();
				// Passes a null parent ID when no category is selected.
				List<global::Fenrotor.Business.Fenrotor.SolmeTec.Category> parentCategories = categoryController.GetCachedPublicShallowChildCategories(category == null ? null : new int?(category.CategoryID), PortalId).ToList();

				// Galleries for all listed categories are fetched in one call and matched to each
				// category inside the loop.
				List<Gallery> parentCategoryGalleries = Host.PerformanceSetting != Globals.PerformanceSettings.NoCaching
					? galleryController.GetCachedGalleriesByCategories(PortalId, parentCategories.Select(x => x.CategoryID).ToList())
					: galleryController.GetGalleriesByCategories(parentCategories.Select(x => x.CategoryID).ToList()).ToList();

				foreach (global::Fenrotor.Business.Fenrotor.SolmeTec.Category parentCategory in parentCategories)
				{
					// Categories that fail the availability check for the current user and IP
					// address get no row.
					if (!categoryController.IsAvailable(parentCategory, UserInfo, Request.UserHostAddress, PortalId)) continue;

					DataRow categoryRow = parentCategoryListDataTable.NewRow();

					// The link carries the category ID together with the localized URL name, or
					// the localized name when the URL name is empty; the pair goes through
					// OptimizeQueryValue and is URL-encoded.
					string hyperlink = Globals.NavigateURL(productListTabID, null, new String[] { String.Concat(Business.Fenrotor.SolmeTec.Global.QueryStringKeys.CategoryID, "=", Server.UrlEncode(Util.OptimizeQueryValue(parentCategory.CategoryID.ToString(), String.IsNullOrEmpty(ContentLocale.GetValue(parentCategory.UrlName)) ? ContentLocale.GetValue(parentCategory.Name) : ContentLocale.GetValue(parentCategory.UrlName)))) });

					// Takes the first gallery with a matching CategoryID; the result is null when
					// the category has none.
					Gallery parentCategoryGallery = parentCategoryGalleries.Where(g => g.CategoryID == parentCategory.CategoryID).FirstOrDefault();

					categoryRow["Hyperlink"] = hyperlink;
					categoryRow["PhotoDisplayWidth"] = Unit.Pixel(Configuration.GalleryProductsThumbnailWidth);
					// Name is filled only when there is a photo, while ShowName below always
					// carries the category name.
					if (parentCategoryGallery != null)
					{
						categoryRow["Name"] = ContentLocale.GetValue(parentCategory.Name);
						categoryRow["Photo"] = String.Concat("DesktopModules/SolmeTec/Handlers/Image.ashx?PortalID=", PortalId, "&File=", ContentLocale.GetValue(parentCategoryGallery.MediaFile));
						categoryRow["HasPhoto"] = true;
					}
					else
					{
						categoryRow["Photo"] = "";
						categoryRow["Name"] = "";
						categoryRow["HasPhoto"] = false;
					}

					categoryRow["ShowName"] = ContentLocale.GetValue(parentCategory.Name);
					// HasLink holds the same URL string as Hyperlink.
					categoryRow["HasLink"] = hyperlink;

					parentCategoryListDataTable.Rows.Add(categoryRow);
				}

				SubCategoryListView.DataSource = parentCategoryListDataTable;
				SubCategoryListView.DataBind();
			}

			// A search keyword takes precedence over any selected category, manufacturer or
			// distributor.
			if (!String.IsNullOrEmpty(Request.QueryString[Business.Fenrotor.SolmeTec.Global.QueryStringKeys.SearchQuery]))
			{
				List<Int32> productIDs = new List<Int32>();
				// The search is limited to items indexed under the product detail module
				// definition, so the module's ID is resolved first.
				ModuleDefinitionInfo moduleDefinitionInfo = ModuleDefinitionController.GetModuleDefinitionByDefinitionName(Business.Fenrotor.SolmeTec.Global.ModuleDefinitionNames.ProductDetail, DesktopModuleController.GetDesktopModuleByModuleName(Business.Fenrotor.SolmeTec.Global.DesktopModuleNames.ProductDetail, PortalId).DesktopModuleID);

				SearchQuery searchQuery = new SearchQuery();
				// Uses the current thread culture so results follow the page language.
				searchQuery.CultureCode = Thread.CurrentThread.CurrentCulture.Name;
				searchQuery.KeyWords = Request.QueryString[Business.Fenrotor.SolmeTec.Global.QueryStringKeys.SearchQuery];
				searchQuery.ModuleDefIds = new List<Int32>() { moduleDefinitionInfo.ModuleDefID };
				// The page size caps the number of search hits, and therefore the number of
				// products a search can list.
				searchQuery.PageSize = Configuration.ProductSearchResultsMax;
				searchQuery.PortalIds = new List<Int32>() { PortalId };
				searchQuery.SearchTypeIds = new List<Int32>() { 1 };
				// Wildcard matching lets partial keywords find products.
				searchQuery.WildCardSearch = true;

				SearchResults searchResults = ServiceLocator<ISearchController, SearchController>.Instance.ModuleSearch(searchQuery);
				// Only results that carry a numeric product ID key contribute. An exception while
				// reading one result is swallowed, so the remaining results are still read.
				foreach (SearchResult searchResult in searchResults.Results)
				{
					try
					{
						if (searchResult.NumericKeys.ContainsKey(Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductID))
							productIDs.Add(searchResult.NumericKeys[Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductID]);
					}
					catch
					{}
				}
				// The collected IDs are passed on even when the list is empty.
				products = Host.PerformanceSetting != Globals.PerformanceSettings.NoCaching
					? productController.GetCachedActivePublishedProducts(PortalId, productIDs)
					: productController.GetActivePublishedProducts(PortalId, productIDs).ToList();
			}
			else if (category != null)
			{
				// The selected entity's description is HTML-decoded into the literal. The search
				// branch and the fallback leave the literal unchanged.
				DescriptionLiteral.Text = Server.HtmlDecode(ContentLocale.GetValue(category.Description));
				products = Host.PerformanceSetting != Globals.PerformanceSettings.NoCaching
					? productController.GetCachedActivePublishedProductsByCategory(category.CategoryID, PortalId)
					: productController.GetActivePublishedProductsByCategory(category.CategoryID, PortalId).ToList();
			}
			else if (manufacturer != null)
			{
				DescriptionLiteral.Text = Server.HtmlDecode(ContentLocale.GetValue(manufacturer.Description));
				products = Host.PerformanceSetting != Globals.PerformanceSettings.NoCaching
					? productController.GetCachedActivePublishedProductsByManufacturer(manufacturer.ManufacturerID, PortalId)
					: productController.GetActivePublishedProductsByManufacturer(manufacturer.ManufacturerID, PortalId).ToList();
			}
			else if (distributor != null)
			{
				DescriptionLiteral.Text = Server.HtmlDecode(ContentLocale.GetValue(distributor.Description));
				products = Host.PerformanceSetting != Globals.PerformanceSettings.NoCaching
					? productController.GetCachedActivePublishedProductsByDistributor(distributor.DistributorID, PortalId)
					: productController.GetActivePublishedProductsByDistributor(distributor.DistributorID, PortalId).ToList();
			}
			else
			products = Host.PerformanceSetting != Globals.PerformanceSettings.NoCaching
					? productController.GetCachedActivePublishedProductsByCategory(null, PortalId)
					: productController.GetActivePublishedProductsByCategory(null, PortalId).ToList();

			// Typed columns make the DefaultView sorts below compare numbers and dates rather than
			// text.
			DataTable dataSource = new DataTable();
			dataSource.Columns.Add("ProductID", typeof(Int32));
			dataSource.Columns.Add("ProductVariantID", typeof(Int32));
			dataSource.Columns.Add("DatePosted", typeof(DateTime));
			dataSource.Columns.Add("Popularity", typeof(Int32));
			dataSource.Columns.Add("ProductName");
			dataSource.Columns.Add("NaturalSortIndex", typeof(Int32));
			dataSource.Columns.Add("Price", typeof(Decimal));
			dataSource.Columns.Add("Rating", typeof(Decimal));
			// Untyped columns store values as strings, so a boolean becomes "True" or "False".
			// "AllowProductReview DESC" therefore puts "True" first.
			dataSource.Columns.Add("AllowProductReview");

			// The capacity is an upper bound, because products can still be dropped in the loop
			// below.
			dataSource.MinimumCapacity = products.Count;

			ProductVariantController productVariantController = new ProductVariantController();
			ProductComponentController productComponentController = new ProductComponentController();
			ProductPartController productPartController = new ProductPartController();
			TaxClassController taxClassController = new TaxClassController();

			// Thumbnails for all products are fetched in one call and matched per row later.
			List<Gallery> galleries = Host.PerformanceSetting != Globals.PerformanceSettings.NoCaching
				? galleryController.GetCachedDefaultGalleriesByProducts(PortalId, products.Select(x => x.ProductID).ToList(), GalleryFormatType.Thumbnail)
				: galleryController.GetDefaultGalleriesByProducts(products.Select(x => x.ProductID).ToList(), GalleryFormatType.Thumbnail);

			// Variants are grouped by ProductID. Indexing a lookup with a missing key yields an
			// empty sequence, not an exception.
			ILookup<Int32, ProductVariant> variants = Host.PerformanceSetting != Globals.PerformanceSettings.NoCaching
				? productVariantController.GetCachedActivePublishedProductVariants(products.Select(x => x.ProductID).ToList(), PortalId).ToLookup(x => x.ProductID)
				: productVariantController.GetActivePublishedProductVariants(products.Select(x => x.ProductID).ToList()).ToLookup(x => x.ProductID);

			// A product's default variant is the first variant, in lookup order, that has no
			// availability rule or passes the purchase check. Products with no such variant get no
			// entry and are skipped later.
			Dictionary<Int32, ProductVariant> defaultVariantDictionary = new Dictionary<Int32, ProductVariant>();
			foreach (Product p in products)
				foreach (ProductVariant v in variants[p.ProductID])
						if (v.AvailabilityRule == null || productVariantController.IsAvailableForPurchase(v, null, UserInfo, Request.UserHostAddress, PortalId))
						{
							defaultVariantDictionary[p.ProductID] = v;
							break;
						}
			
			// Stays empty when reviews are inactive, so every rating is 0.
			Dictionary<Int32, Double> productReviewPercentRatings = new Dictionary<Int32, Double>();
			if (Configuration.ProductReviewsActive) productReviewPercentRatings = Host.PerformanceSetting != Globals.PerformanceSettings.NoCaching ? new ProductReviewController().GetCachedProductAverageOverallRatings(PortalId, products.Select(x => x.ProductID).ToList()) : new ProductReviewController().GetProductAverageOverallRatings(products.Select(x => x.ProductID).ToList());

			// The default country is used only for tax estimation further down.
			String defaultCountryCode = Business.Fenrotor.SolmeTec.Global.GetDefaultCountry(PortalId).IsoAlpha2Code;

			Currency currency = new CurrencyController().GetCachedCurrency(PortalId, true);
			// When no currency is returned, a rate of 1 keeps sort prices as stored.
			Decimal exchangeRate = 1.00M;
			if (currency != null) exchangeRate = currency.ExchangeRate;

			// The comparison list is kept per portal in session, under a key suffixed with the
			// portal ID. It may be null, which is handled where Compare is set.
			List<Int32> productComparisonList = (List<Int32>)SessionStore.GetValue(String.Concat(Business.Fenrotor.SolmeTec.Global.SessionKeys.ProductComparisonList, PortalId));

			// Keeps only components that belong to one of the fetched variants, keyed by variant
			// ID.
			ILookup<Int32, ProductComponent> productComponentLookup = Host.PerformanceSetting != Globals.PerformanceSettings.NoCaching
				? productComponentController.GetCachedActiveProductComponents(PortalId).Where(pc => variants.SelectMany(v => v).Select(v => v.ProductVariantID).Contains(pc.ProductVariantID)).ToLookup(pc => pc.ProductVariantID)
				: productComponentController.GetActiveProductComponents(PortalId).Where(pc => variants.SelectMany(v => v).Select(v => v.ProductVariantID).Contains(pc.ProductVariantID)).ToLookup(pc => pc.ProductVariantID);

			// Keeps only parts that are selected and have a positive default quantity, keyed by
			// component ID.
			ILookup<Int32, ProductPart> productPartLookup = Host.PerformanceSetting != Globals.PerformanceSettings.NoCaching
				? productPartController.GetCachedActiveProductParts(PortalId).Where(pp => pp.Selected && pp.DefaultQuantity > 0).ToLookup(pp => pp.ProductComponentID)
				: productPartController.GetActiveProductParts(PortalId).Where(pp => pp.Selected && pp.DefaultQuantity > 0).ToLookup(pp => pp.ProductComponentID);

			DataRow dr;
			foreach (Product p in products)
			{
				// The product-level check runs after variant selection; a product that fails it
				// gets no row.
				if (p.AvailabilityRule != null && !productController.IsAvailableForPurchase(p, null, UserInfo, Request.UserHostAddress, PortalId)) continue;

				// A missing dictionary entry means the product has no purchasable default variant,
				// so it is skipped.
				ProductVariant defaultVariant = defaultVariantDictionary.GetValueOrDefault(p.ProductID);
				if (defaultVariant == null) continue;

				dr = dataSource.NewRow();

				dr["ProductID"] = p.ProductID;
				dr["DatePosted"] = p.CreateDate;
				dr["ProductName"] = ContentLocale.GetValue(p.Name);
				dr["Popularity"] = p.DisplayOrder;

				// Collects the default parts of every component of the default variant and
				// initializes them. They are then combined into the variant, and the product and
				// parts are calculated. The Combined prices read later come from this sequence.
				List<ProductPart> productParts = new List<ProductPart>();
				productComponentLookup[defaultVariant.ProductVariantID].ToList().ForEach(e => productParts.AddRange(productPartLookup[e.ProductComponentID]));
				productParts.ForEach(pp => pp.Initialize());

				defaultVariant.Combine(productParts);

				// Calculates at the variant's own DefaultQuantity.
				CartController.Instance.CalculateProduct(defaultVariant, null, defaultVariant.DefaultQuantity, null, null, null, UserInfo, Request.UserHostAddress, PortalId);

				productParts.ForEach(pp => pp.Calculate());

				if (Configuration.ProductReviewsActive && p.AllowProductReview)
				{
					dr["AllowProductReview"] = true;
					// The average is rounded to a whole number. Math.Round on a double rounds
					// halves to even, so 87.5 becomes 88 and 86.5 becomes 86.
					dr["Rating"] = productReviewPercentRatings.Any(pr => pr.Key == p.ProductID) ? System.Math.Round(productReviewPercentRatings.Where(pr => pr.Key == p.ProductID).First().Value) : 0;
				}
				else
				{
					dr["AllowProductReview"] = false;
					dr["Rating"] = 0;
				}

				// The Price column is only a sort key: the promotion price when present, otherwise
				// the combined price, times the exchange rate. For example, 20.00 at rate 1.10
				// gives 22.00.
				if (defaultVariant.CombinedPromotionPrice.HasValue)
					dr["Price"] = defaultVariant.CombinedPromotionPrice.Value * exchangeRate;
				else
					dr["Price"] = defaultVariant.CombinedPrice * exchangeRate;

				dataSource.Rows.Add(dr);
			}

			// Each row's natural index is the position of its name in an array sorted with
			// AlphanumericComparer. FindIndex returns the first match, so duplicate names share
			// one index.
			if (Configuration.ProductListSortNaturalActive)
			{
				String[] sortedProductNames = dataSource.Rows.Cast<DataRow>().Select(x => x["ProductName"].ToString()).ToArray();
				Array.Sort(sortedProductNames, new AlphanumericComparer());
				foreach (DataRow dataRow in dataSource.Rows)
					dataRow["NaturalSortIndex"] = Array.FindIndex(sortedProductNames, s => s == dataRow["ProductName"].ToString());
			}

			// A display order in the query string wins over the dropdown. Values other than "1" to
			// "9" leave the view unsorted, in load order.
			String displayOrder = String.IsNullOrEmpty(Request.QueryString[Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageViewDisplayOrder]) ? PageViewDisplayOrderDropDownList.SelectedValue : Request.QueryString[Business.Fenrotor.SolmeTec.Global.QueryStringKeys.PageViewDisplayOrder];
			if (displayOrder == "1")
				dataSource.DefaultView.Sort = "Popularity ASC";
			else if (displayOrder == "2")
				dataSource.DefaultView.Sort = Configuration.ProductListSortNaturalActive ? "NaturalSortIndex ASC" : "ProductName ASC";
			else if (displayOrder == "3")
				dataSource.DefaultView.Sort = Configuration.ProductListSortNaturalActive ? "NaturalSortIndex DESC" : "ProductName DESC";
			else if (displayOrder == "4")
				dataSource.DefaultView.Sort = "Price ASC";
			else if (displayOrder == "5")
				dataSource.DefaultView.Sort = "Price DESC";
			else if (displayOrder == "6")
				dataSource.DefaultView.Sort = "AllowProductReview DESC, Rating DESC";
			else if (displayOrder == "7")
				dataSource.DefaultView.Sort = "AllowProductReview DESC, Rating ASC";
			else if (displayOrder == "8")
				dataSource.DefaultView.Sort = "DatePosted DESC";
			else if (displayOrder == "9")
				dataSource.DefaultView.Sort = "DatePosted ASC";

			// ToTable fixes the sorted order into a new table, so later steps and trimming see
			// rows in display order.
			dataSource = dataSource.DefaultView.ToTable();
			
			// The filter module receives the full sorted table, before the row cap and display
			// columns are applied.
			ModuleCommunicationEventArgs message = new ModuleCommunicationEventArgs();
			message.Sender = Business.Fenrotor.SolmeTec.Global.ModuleDefinitionNames.ProductList;
			message.Target = Business.Fenrotor.SolmeTec.Global.ModuleDefinitionNames.ProductFilter;
			message.Value = dataSource;

			((ViewSolmeTecProductList)Parent.Parent).RouteInterModuleCommunication(this, message);

			// The license is resolved for this control's type. A Standard SKU caps the list at 10
			// rows; otherwise the configured maximum applies.
			var dnnLicenseSet = (LicenseSet)new DnnLicenseProvider().GetLicense(System.ComponentModel.LicenseManager.CurrentContext, GetType(), new LicenseControl(Business.Fenrotor.SolmeTec.Global.Tokens.PublicKey, GetPortalModuleContext(this)), true);
			List<ApplicationLicense> applicationLicenses = dnnLicenseSet.ApplicationLicenses;
			if (applicationLicenses.Exists(q => q.SKU == Convert.ToLicenseSKU(LicenseSKUType.Standard)))
			{
				// Take keeps the first rows in sorted order. CopyToDataTable throws on an empty
				// sequence, but this line runs only when more than 10 rows exist.
				if (dataSource.Rows.Count > 10) dataSource = dataSource.DefaultView.ToTable().Rows.Cast<DataRow>().Take(10).CopyToDataTable();
			}
			else
			{
				if (dataSource.Rows.Count > Configuration.ProductListResultsMax) dataSource = dataSource.DefaultView.ToTable().Rows.Cast<DataRow>().Take(Configuration.ProductListResultsMax).CopyToDataTable();
			}

			// Both pagers are hidden when no rows remain.
			if (dataSource.Rows.Count == 0)
			{
				ProductListDataPager.Visible = false;
				FooterProductListDataPager.Visible = false;
			}
			else
			{
				ProductListDataPager.Visible = true;
				FooterProductListDataPager.Visible = true;
			}

			// Display columns are added after trimming, so only the kept rows are filled. Columns
			// without a type hold strings.
			dataSource.Columns.Add("ItemName");
			dataSource.Columns.Add("Hyperlink");
			dataSource.Columns.Add("PhotoUrl");
			dataSource.Columns.Add("PhotoAlternateText");
			dataSource.Columns.Add("HasPhoto");
			dataSource.Columns.Add("PhotoDisplayWidth", typeof(System.Web.UI.WebControls.Unit));
			dataSource.Columns.Add("AllowCompare");
			dataSource.Columns.Add("Compare");
			dataSource.Columns.Add("CompareID");
			dataSource.Columns.Add("CompareUrl");
			dataSource.Columns.Add("AddHyperlink");
			dataSource.Columns.Add("ShowSummary", typeof(Boolean));
			dataSource.Columns.Add("HasPromotionPrice", typeof(Boolean));
			dataSource.Columns.Add("FormattedPromotionPrice");
			dataSource.Columns.Add("PromotionPriceDisplayMode");
			dataSource.Columns.Add("PriceDisplayMode");
			dataSource.Columns.Add("ShowPrice", typeof(Boolean));
			dataSource.Columns.Add("FormattedPrice");
			dataSource.Columns.Add("Summary");
			dataSource.Columns.Add("FormattedSavings");
			dataSource.Columns.Add("ShowSavings", typeof(Boolean));
			dataSource.Columns.Add("ShowMSRP", typeof(Boolean));
			dataSource.Columns.Add("FormattedMSRP");
			dataSource.Columns.Add("MSRPDisplayMode");
			dataSource.Columns.Add("FormattedRecurring");
			dataSource.Columns.Add("ShowQuantity", typeof(Boolean));
			dataSource.Columns.Add("DefaultQuantity", typeof(Double));
			dataSource.Columns.Add("ShowRange");
			dataSource.Columns.Add("RangeMin");
			dataSource.Columns.Add("RangeMax");
			dataSource.Columns.Add("ShowSeeDetails", typeof(Boolean));
			dataSource.Columns.Add("ShowAddToCart", typeof(Boolean));
			dataSource.Columns.Add("ShowBuyNow", typeof(Boolean));
			dataSource.Columns.Add("ShowAddToCartLink", typeof(Boolean));
			dataSource.Columns.Add("ShowBuyNowLink", typeof(Boolean));
			foreach (DataRow dataRow in dataSource.Rows)
			{
				// Every row was created from this product list, so the product is found by its ID.
				Product currentProduct = products.FirstOrDefault(x => x.ProductID == (int)dataRow["ProductID"]);
				ProductVariant currentVariant = null;
				// Rows exist only for products with a default variant. The TryGetValue guard skips
				// a row otherwise.
				if (!defaultVariantDictionary.TryGetValue(currentProduct.ProductID, out currentVariant)) continue;

				// When amounts include tax, tax is estimated for the product and each distinct
				// combined variant before any price below is formatted.
				if (Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax)
				{
					taxClassController.EstimateProductTax(currentProduct, currentVariant, null, null, null, PortalId, defaultCountryCode, UserInfo, SalesOrderOriginType.ProductList );
					currentVariant.CombinedProductVariants.Distinct().ToList().ForEach(x => taxClassController.EstimateProductTax(x.CachedProduct, x, null, null, null, PortalId, defaultCountryCode, UserInfo, SalesOrderOriginType.ProductList));
				}

				dataRow["ProductVariantID"] = currentVariant.ProductVariantID;

				dataRow["ItemName"] = ContentLocale.GetValue(currentProduct.Name);

				// The first gallery for the product. When there is none, PhotoUrl and
				// PhotoAlternateText stay DBNull.
				Gallery defaultGallery = galleries.FirstOrDefault( x => x.ProductID == currentProduct.ProductID );

				dataRow["PhotoDisplayWidth"] = System.Web.UI.WebControls.Unit.Pixel(Configuration.GalleryProductsThumbnailWidth);

				if (defaultGallery != null)
				{
					dataRow["PhotoUrl"] = String.Concat("DesktopModules/SolmeTec/Handlers/Image.ashx?PortalID=", PortalId, "&File=", ContentLocale.GetValue(defaultGallery.MediaFile));
					dataRow["PhotoAlternateText"] = ContentLocale.GetValue(defaultGallery.AlternateText);
					dataRow["HasPhoto"] = true;
				}
				else
				{
					dataRow["HasPhoto"] = false;
				}

				// Comparison is off when the feature is disabled, no comparison tab is set (ID 0),
				// or the variant disallows it. CompareID is set in both cases.
				if (!Configuration.ProductComparisonActive || productComparisonTabID == 0 || !currentVariant.AllowProductComparison)
				{
					dataRow["AllowCompare"] = false;
					dataRow["Compare"] = false;
					dataRow["CompareID"] = currentVariant.ProductVariantID;
					dataRow["CompareUrl"] = "";
				}
				else
				{
					dataRow["AllowCompare"] = true;
					// A null session list means nothing is marked for comparison.
					dataRow["Compare"] = productComparisonList != null && productComparisonList.Contains(currentVariant.ProductVariantID);
					dataRow["CompareID"] = currentVariant.ProductVariantID;
					dataRow["CompareUrl"] = productComparisonTabUrl;
				}

				List<String> productListHyperlinkQueryStringList = new List<String>();
				// The product link carries the product ID with a URL-name fallback. It also
				// carries at most one of category, manufacturer or distributor, in that priority.
				productListHyperlinkQueryStringList.Add(String.Concat(Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductID, "=", Server.UrlEncode(Util.OptimizeQueryValue(currentProduct.ProductID.ToString(), String.IsNullOrEmpty(ContentLocale.GetValue(currentProduct.UrlName)) ? ContentLocale.GetValue(currentProduct.Name) : ContentLocale.GetValue(currentProduct.UrlName)))));

				if (category != null) productListHyperlinkQueryStringList.Add(String.Concat(Business.Fenrotor.SolmeTec.Global.QueryStringKeys.CategoryID, "=", Server.UrlEncode(Util.OptimizeQueryValue(category.CategoryID.ToString(), String.IsNullOrEmpty(ContentLocale.GetValue(category.UrlName)) ? ContentLocale.GetValue(category.Name) : ContentLocale.GetValue(category.UrlName)))));
				else if (manufacturer != null) productListHyperlinkQueryStringList.Add(String.Concat(Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ManufacturerID, "=", Server.UrlEncode(Util.OptimizeQueryValue(manufacturer.ManufacturerID.ToString(), String.IsNullOrEmpty(ContentLocale.GetValue(manufacturer.UrlName)) ? ContentLocale.GetValue(manufacturer.Name) : ContentLocale.GetValue(manufacturer.UrlName)))));
				else if (distributor != null) productListHyperlinkQueryStringList.Add(String.Concat(Business.Fenrotor.SolmeTec.Global.QueryStringKeys.DistributorID, "=", Server.UrlEncode(Util.OptimizeQueryValue(distributor.DistributorID.ToString(), String.IsNullOrEmpty(ContentLocale.GetValue(distributor.UrlName)) ? ContentLocale.GetValue(distributor.Name) : ContentLocale.GetValue(distributor.UrlName)))));

				// A non-empty ProductDetailUrl must hold an integer tab ID, because int.Parse
				// throws otherwise. That tab is localized; when the URL is empty, the default
				// detail tab is used.
				dataRow["Hyperlink"] = Globals.NavigateURL(String.IsNullOrEmpty(currentProduct.ProductDetailUrl) ? productDetailTabID : Util.GetLocalizedTabID(int.Parse(currentProduct.ProductDetailUrl), PortalId), null, productListHyperlinkQueryStringList.ToArray());
				// The add link points to the same product detail URL.
				dataRow["AddHyperlink"] = dataRow["Hyperlink"];
				dataRow["Summary"] = Server.HtmlDecode(ContentLocale.GetValue(currentProduct.Summary));

				dataRow["ShowSummary"] = true;

				if (currentVariant.CombinedPromotionPrice.HasValue)
				{
					dataRow["HasPromotionPrice"] = true;
					// When the display mode equals 2, the two-amount FormatCurrency overload is
					// given the tax-inclusive promotion price as well.
					dataRow["FormattedPromotionPrice"] = Configuration.GeneralPriceDisplayMode != 2 ? CurrencyController.Instance.FormatCurrency(PortalId, currentVariant.CombinedPromotionPrice.Value) : CurrencyController.Instance.FormatCurrency(PortalId, currentVariant.CombinedPromotionPrice.Value, currentVariant.CombinedPromotionPriceWithTax.Value);
					dataRow["PromotionPriceDisplayMode"] = "IncludedInPrice";
				}
				else
				{
					dataRow["HasPromotionPrice"] = false;
					dataRow["FormattedPromotionPrice"] = "";
					dataRow["PromotionPriceDisplayMode"] = "";
				}

				if (currentVariant.CombinedMSRP.HasValue)
				{
					dataRow["ShowMSRP"] = true;
					dataRow["FormattedMSRP"] = Configuration.GeneralPriceDisplayMode != 2 ? CurrencyController.Instance.FormatCurrency(PortalId, currentVariant.CombinedMSRP.Value) : CurrencyController.Instance.FormatCurrency(PortalId, currentVariant.CombinedMSRP.Value, currentVariant.CombinedMSRPWithTax.Value);
				}
				else
				{
					dataRow["ShowMSRP"] = false;
					dataRow["FormattedMSRP"] = "";
				}

				// ShowPrice starts true and is narrowed by product and configuration flags at the
				// end.
				dataRow["ShowPrice"] = true;
				dataRow["FormattedPrice"] = Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax ? CurrencyController.Instance.FormatCurrency(PortalId, currentVariant.CombinedPrice, currentVariant.CombinedPriceWithTax) : CurrencyController.Instance.FormatCurrency(PortalId, currentVariant.CombinedPrice);

				if (currentVariant.RecurringInterval == 0)
				{
					dataRow["FormattedRecurring"] = "";
				}
				else
				{
					// The format receives an empty string for an interval of 1, otherwise the
					// number, plus the localized interval type name. For example, an interval of 3
					// passes 3.
					dataRow["FormattedRecurring"] = String.Format(Localization.GetString(Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Format_RecurringInterval, Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile), currentVariant.RecurringInterval == 1 ? "" : (Object)currentVariant.RecurringInterval, Localization.GetString(currentVariant.RecurringIntervalType.ToString(), Business.Fenrotor.SolmeTec.Global.FilePaths.LocalRecurringIntervalTypeResourceFile));
				}
				// PriceDisplayMode copies the promotion mode ("IncludedInPrice" or empty), and
				// MSRPDisplayMode copies that. A PriceText value later overrides PriceDisplayMode
				// alone.
				dataRow["PriceDisplayMode"] = dataRow["PromotionPriceDisplayMode"];
				dataRow["MSRPDisplayMode"] = dataRow["PriceDisplayMode"];

				if (currentVariant.CombinedSavings > 0.00M)
				{
					if (Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax)
						dataRow["FormattedSavings"] = String.Concat(CurrencyController.Instance.FormatCurrency(PortalId, currentVariant.CombinedSavingsWithTax), " (", System.Math.Ceiling(currentVariant.CombinedPercentSavingsWithTax * 100), "%)");
					else
						dataRow["FormattedSavings"] = String.Concat(CurrencyController.Instance.FormatCurrency(PortalId, currentVariant.CombinedSavings), " (", System.Math.Ceiling(currentVariant.CombinedPercentSavings * 100), "%)");
					dataRow["ShowSavings"] = true;
				}
				else
				{
					dataRow["FormattedSavings"] = "";
					dataRow["ShowSavings"] = false;
				}

				// A localized PriceText replaces the formatted price and hides savings, the
				// promotion price and the recurring text.
				if (!String.IsNullOrEmpty(ContentLocale.GetValue(currentVariant.PriceText)))
				{
					dataRow["FormattedPrice"] = ContentLocale.GetValue(currentVariant.PriceText);
					dataRow["PriceDisplayMode"] = "ExcludedFromPrice";
					dataRow["ShowSavings"] = false;
					dataRow["HasPromotionPrice"] = false;
					dataRow["FormattedRecurring"] = "";
				}

				// Default quantity range is 1 to Int32.MaxValue. The ordering branch below can
				// narrow it.
				dataRow["DefaultQuantity"] = 1;
				dataRow["ShowRange"] = true;
				dataRow["RangeMin"] = "1";
				dataRow["RangeMax"] = "2147483647";

				// Quantity and cart controls are possible only when internet orders are allowed,
				// both dynamic form codes are tokenless, and the variant's inventory unit type is
				// Item.
				if (currentProduct.AllowInternetOrder && new Code(currentProduct.DynamicFormCode).Type == CodeType.Tokenless && new Code(currentVariant.DynamicFormCode).Type == CodeType.Tokenless && currentVariant.InventoryUnitType == (Int32)InventoryUnitType.Item)
				{
					dataRow["ShowQuantity"] = true;
					dataRow["ShowAddToCart"] = true;
					dataRow["ShowBuyNow"] = true;
					dataRow["ShowAddToCartLink"] = true;
					dataRow["ShowBuyNowLink"] = true;

					if (currentVariant.MinOrderQuantity.HasValue)
					{
						dataRow["RangeMin"] = currentVariant.MinOrderQuantity.Value.ToString();
						dataRow["DefaultQuantity"] = currentVariant.MinOrderQuantity.Value;
					}

					if (currentVariant.MaxOrderQuantity.HasValue)
						dataRow["RangeMax"] = currentVariant.MaxOrderQuantity.Value.ToString();

					// The range selector is hidden when the minimum and maximum order quantities
					// are equal.
					if ((currentVariant.MinOrderQuantity.HasValue && currentVariant.MaxOrderQuantity.HasValue && currentVariant.MaxOrderQuantity.Value == currentVariant.MinOrderQuantity.Value))
					{
						dataRow["ShowRange"] = false;
					}
					else
						dataRow["ShowRange"] = true;

					// When the variant has no inventory of its own, stock is derived from its
					// selected parts. Parts whose variant tracks inventory and is not
					// NotSelectable are counted. Each gives floor(inventory / minimum order
					// quantity, or 1), and the smallest value wins. For example, parts with 7 at
					// minimum 2 and 10 with no minimum give 3.
					int? inventory = currentVariant.Inventory;

					if (inventory == null)
					{
						foreach (ProductComponent productComponent in productComponentLookup[currentVariant.ProductVariantID])
							foreach (ProductPart productPart in productPartLookup[productComponent.ProductComponentID])
								if (productPart.ProductVariant.Inventory != null && productPart.ProductVariant.InventoryEmptyBehavior != (Int32)InventoryEmptyBehavior.NotSelectable)
								{
									int unitQuantity = (productPart.MinOrderQuantity == null) ? 1 : productPart.MinOrderQuantity.Value;
									int variantSufficientQuantity = (Int32)System.Math.Floor((double)(productPart.ProductVariant.Inventory.Value) / unitQuantity);
									if (inventory != null)
									{
										if (variantSufficientQuantity < inventory)
											inventory = variantSufficientQuantity;
									}
									else
										inventory = variantSufficientQuantity;
								}
					}

					// Stock is compared with the variant's DefaultQuantity, not with the row's
					// DefaultQuantity.
					int defaultQuantity = currentVariant.DefaultQuantity;
					// With untracked stock, static sales types show buttons and other sales types
					// show links instead.
					if (inventory == null)
					{
						if (currentVariant.SalesType == (Int32)SalesType.Static)
						{
							dataRow["ShowAddToCart"] = true;
							dataRow["ShowBuyNow"] = true;
							dataRow["ShowAddToCartLink"] = false;
							dataRow["ShowBuyNowLink"] = false;
						}
						else
						{
							dataRow["ShowAddToCart"] = false;
							dataRow["ShowBuyNow"] = false;
							dataRow["ShowAddToCartLink"] = true;
							dataRow["ShowBuyNowLink"] = true;
						}
					}
					else if (inventory != null && inventory >= defaultQuantity)
					{
						if (currentVariant.SalesType == (Int32)SalesType.Static)
						{
							dataRow["ShowAddToCart"] = true;
							dataRow["ShowBuyNow"] = true;
							dataRow["ShowAddToCartLink"] = false;
							dataRow["ShowBuyNowLink"] = false;
						}
						else
						{
							dataRow["ShowAddToCart"] = false;
							dataRow["ShowBuyNow"] = false;
							dataRow["ShowAddToCartLink"] = true;
							dataRow["ShowBuyNowLink"] = true;
						}
						dataRow["RangeMax"] = inventory.Value.ToString();
					}
					else
					{
						// Stock below the default quantity hides every cart and buy control.
						dataRow["ShowAddToCart"] = false;
						dataRow["ShowBuyNow"] = false;
						dataRow["ShowAddToCartLink"] = false;
						dataRow["ShowBuyNowLink"] = false;
					}
				}
				else
				{
					// Products that cannot be ordered online show no quantity or cart controls.
					dataRow["ShowQuantity"] = false;
					dataRow["ShowAddToCart"] = false;
					dataRow["ShowBuyNow"] = false;
					dataRow["ShowAddToCartLink"] = false;
					dataRow["ShowBuyNowLink"] = false;
				}

				// Each flag stays true only if the row value, the product setting and the list
				// configuration setting are all true.
				dataRow["ShowSummary"] = (Boolean)dataRow["ShowSummary"] && Configuration.ProductListSummaryShow;
				dataRow["ShowPrice"] = (Boolean)dataRow["ShowPrice"] && currentProduct.ShowPrice && Configuration.ProductListPriceShow;
				dataRow["HasPromotionPrice"] = (Boolean)dataRow["HasPromotionPrice"] && currentProduct.ShowPrice && Configuration.ProductListPriceShow;
				dataRow["ShowSavings"] = (Boolean)dataRow["ShowSavings"] && currentProduct.ShowSavings && Configuration.ProductListSavingsShow;
				dataRow["ShowMSRP"] = (Boolean)dataRow["ShowMSRP"] && currentProduct.ShowMSRP && Configuration.ProductListMSRPShow;
				dataRow["ShowQuantity"] = (Boolean)dataRow["ShowQuantity"] && currentProduct.ShowQuantity && Configuration.ProductListQuantityShow;
				// ShowSeeDetails depends only on the product and configuration, not on any earlier
				// row value.
				dataRow["ShowSeeDetails"] = currentProduct.ShowSeeDetails && Configuration.ProductListSeeDetailsShow;
				dataRow["ShowAddToCart"] = (Boolean)dataRow["ShowAddToCart"] && currentProduct.ShowAddToCart && Configuration.ProductListAddToCartShow;
				dataRow["ShowBuyNow"] = (Boolean)dataRow["ShowBuyNow"] && currentProduct.ShowBuyNow && Configuration.ProductListBuyNowShow;
				dataRow["ShowAddToCartLink"] = (Boolean)dataRow["ShowAddToCartLink"] && currentProduct.ShowAddToCart && Configuration.ProductListAddToCartShow;
				dataRow["ShowBuyNowLink"] = (Boolean)dataRow["ShowBuyNowLink"] && currentProduct.ShowBuyNow && Configuration.ProductListBuyNowShow;
			}
			// The list view is bound last, after every kept row is fully filled.
			ProductListListView.DataSource = dataSource;
			ProductListListView.DataBind();
		}
	}
}
