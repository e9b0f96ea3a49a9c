/*
 * Builds a product comparison grid for a DotNetNuke portal from the list of product variant IDs
 * kept in session under a per-portal key. On first load BindData creates a DataTable with one row
 * per attribute and one text column per compared product. It fills fixed rows first (image, name,
 * rating, prices, savings, SKU, brand), then one row per comparable attribute, sorts the table and
 * binds it to a Telerik grid grouped by attribute name. While the grid binds,
 * ProductComparisonDnnGrid_ItemDataBound wires each header remove button to the variant held in
 * productColumnMap and swaps rating markers for rating controls, so BindData must fill that map
 * before it calls DataBind. RemoveProductComparison is a client-callable control method that edits
 * the same session list.
 */
#region using

using static Fenrotor.Business.Fenrotor.SolmeTec.Global;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Linq;
using DotNetNuke.Common;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.Utilities;
using DotNetNuke.Web.UI.WebControls;
using Telerik.Web.UI;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;
using Fenrotor.Web.UI.WebControls;

#endregion using

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductComparison.Standard2
{
	/// <summary>
	/// The attribute gives the class name that client script uses for the control methods
	/// registered in Page_Init, so the client call made by the remove buttons reaches
	/// RemoveProductComparison here.
	/// </summary>
	[ControlMethodClass("Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductComparison.Standard.Display")]
	public class Display : StorefrontPortalModuleBase
	{
		/// <summary>
		/// Matches the eight Column1..Column8 table columns and the eight RemoveProductButton
		/// controls. Loops in BindData and ItemDataBound rely on this count.
		/// </summary>
		private const int MaxColumns = 8;
		/// <summary>
		/// Prefix that BindData writes into rating cells and ItemDataBound looks for at the start
		/// of a cell's text. Both sides must keep using this same string.
		/// </summary>
		private const string RatingReplacementToken = @"__RATING__:";
		private int productDetailTabID;
		public int GalleryImageWidth;

		/// <summary>
		/// Keys run from 1 up to the number of products actually shown. Variants skipped in
		/// BindData get no key, so column numbers stay contiguous. The map is filled only by
		/// BindData, which runs on the first request only.
		/// </summary>
		private Dictionary<int, int> productColumnMap = new Dictionary<int, int>(); // columnNumber -> productVariantID

		protected Label MissingProductComparisonLabel;
		protected DnnGrid ProductComparisonDnnGrid;

		/// <summary>
		/// The negative IDs mark the built-in rows inside the same ProductAttributeDefinitionID
		/// column that real attribute rows use, and BindData finds each built-in row again by
		/// selecting on that ID.
		/// </summary>
		private enum InternalProductAttributeDefinitionID
		{
			ProductName = -1006,
			MSRP = -1003,
			Price = -1005,
			SalePrice = -1007,
			Savings = -1008,
			Sku = -1009,
			OverallRating = -1004,
			Manufacturer = -1002,
			Gallery = -1001,
		}

		#region Event Handlers

		/// <summary>
		/// Runs before Page_Load, so the resource file path and the detail tab are set before
		/// BindData reads them.
		/// </summary>
		private void Page_Init(object sender, EventArgs e)
		{
			// Makes the [ControlMethod] members callable from client script. The remove buttons'
			// click handlers depend on this.
			ClientAPI.RegisterControlMethods(this);
			var moduleController = new ModuleController();
			this.productDetailTabID = Global.GetLocalizedDefaultModuleTabID(this.PortalId, Global.ModuleDefinitionNames.ProductDetail);
			// With no control ID, the control's file name is appended to the resource path.
			// Otherwise every occurrence of the ID in the path is replaced by the file name, for
			// example "x/ctl01" with ID "ctl01" becomes "x/Display.ascx.cs".
			this.LocalResourceFile = (this.ID == null) ? this.LocalResourceFile + System.IO.Path.GetFileName(this.AppRelativeVirtualPath) : this.LocalResourceFile.Replace(this.ID, System.IO.Path.GetFileName(this.AppRelativeVirtualPath));
		}

		/// <summary>
		/// Called from the client when a remove button is clicked. It changes only the session
		/// list; the grid is not rebuilt here.
		/// </summary>
		[ControlMethod]
		public void RemoveProductComparison(int productVariantID)
		{
			// With no list stored for this portal, there is nothing to remove and the method
			// returns.
			var l = SessionStore.GetValue(Global.SessionKeys.ProductComparisonList + PortalId) as List<int>;
			if (l == null)
				return;

			// List.Remove takes out only the first matching ID, so a duplicated variant ID leaves
			// one copy behind. An ID that is not in the list is ignored.
			l.Remove(productVariantID);
			SessionStore.SetValue(Global.SessionKeys.ProductComparisonList + PortalId, l);
		}

		#region Page_Load

		/// <summary>
		/// The grid is built only on the first request. Postbacks keep the bound grid and leave
		/// productColumnMap empty.
		/// </summary>
		private void Page_Load(object sender, EventArgs e)
		{
			if (!this.IsPostBack)
			{
				this.BindData();
			}
		}

		/// <summary>
		/// Each table row is one attribute and each ColumnN holds the HTML or text for the Nth
		/// product shown. An empty comparison list skips all of this and shows the
		/// missing-comparison label instead.
		/// </summary>
		private void BindData()
		{
			var productComparisonDataTable = new DataTable();
			productComparisonDataTable.Columns.Add("AttributeName");
			productComparisonDataTable.Columns.Add("AttributeDisplayOrder", typeof(int));
			productComparisonDataTable.Columns.Add("ProductAttributeDefinitionID", typeof(int));
			productComparisonDataTable.Columns.Add("AttributeDisplayOrder1", typeof(int));
			productComparisonDataTable.Columns.Add("AttributeGroupName");
			productComparisonDataTable.Columns.Add("AttributeHelpText");
			productComparisonDataTable.Columns.Add("Column1");
			productComparisonDataTable.Columns.Add("Column2");
			productComparisonDataTable.Columns.Add("Column3");
			productComparisonDataTable.Columns.Add("Column4");
			productComparisonDataTable.Columns.Add("Column5");
			productComparisonDataTable.Columns.Add("Column6");
			productComparisonDataTable.Columns.Add("Column7");
			productComparisonDataTable.Columns.Add("Column8");
			// The list is read from the same per-portal session key that RemoveProductComparison
			// writes. A missing value becomes an empty list.
			var productVariantIDs = SessionStore.GetValue(Global.SessionKeys.ProductComparisonList + PortalId) as List<int> ?? new List<int>();
			if (productVariantIDs.Count > 0)
			{
				// Every built-in row shares AttributeDisplayOrder -100000 and an empty group name.
				// Their AttributeDisplayOrder1 values, from -100010 to -100002, fix their order
				// after the sort: gallery, name, rating, sale price, price, MSRP, savings, SKU,
				// brand.
				var dataRow = productComparisonDataTable.NewRow();
				dataRow["AttributeDisplayOrder"] = -100000;
				dataRow["AttributeGroupName"] = "";
				dataRow["ProductAttributeDefinitionID"] = InternalProductAttributeDefinitionID.Gallery;
				dataRow["AttributeDisplayOrder1"] = -100010;
				dataRow["AttributeName"] = Localization.GetString("Gallery.Text", LocalResourceFile);
				productComparisonDataTable.Rows.Add(dataRow);

				dataRow = productComparisonDataTable.NewRow();
				dataRow["AttributeDisplayOrder"] = -100000;
				dataRow["AttributeGroupName"] = "";
				dataRow["ProductAttributeDefinitionID"] = InternalProductAttributeDefinitionID.ProductName;
				dataRow["AttributeDisplayOrder1"] = -100009;
				dataRow["AttributeName"] = Localization.GetString("ProductName.Text", LocalResourceFile);
				dataRow["AttributeHelpText"] = Localization.GetString("ProductName.Help", LocalResourceFile);
				productComparisonDataTable.Rows.Add(dataRow);

				dataRow = productComparisonDataTable.NewRow();
				dataRow["AttributeDisplayOrder"] = -100000;
				dataRow["AttributeGroupName"] = "";
				dataRow["ProductAttributeDefinitionID"] = InternalProductAttributeDefinitionID.OverallRating;
				dataRow["AttributeDisplayOrder1"] = -100008;
				dataRow["AttributeName"] = Localization.GetString("OverallRating.Text", LocalResourceFile);
				dataRow["AttributeHelpText"] = Localization.GetString("OverallRating.Help", LocalResourceFile);
				productComparisonDataTable.Rows.Add(dataRow);

				dataRow = productComparisonDataTable.NewRow();
				dataRow["AttributeDisplayOrder"] = -100000;
				dataRow["AttributeGroupName"] = "";
				dataRow["ProductAttributeDefinitionID"] = InternalProductAttributeDefinitionID.SalePrice;
				dataRow["AttributeDisplayOrder1"] = -100007;
				dataRow["AttributeName"] = Localization.GetString("SalePrice.Text", LocalResourceFile);
				dataRow["AttributeHelpText"] = Localization.GetString("SalePrice.Help", LocalResourceFile);
				productComparisonDataTable.Rows.Add(dataRow);

				dataRow = productComparisonDataTable.NewRow();
				dataRow["AttributeDisplayOrder"] = -100000;
				dataRow["AttributeGroupName"] = "";
				dataRow["ProductAttributeDefinitionID"] = InternalProductAttributeDefinitionID.Price;
				dataRow["AttributeDisplayOrder1"] = -100006;
				dataRow["AttributeName"] = Localization.GetString("Price.Text", LocalResourceFile);
				dataRow["AttributeHelpText"] = Localization.GetString("Price.Help", LocalResourceFile);
				productComparisonDataTable.Rows.Add(dataRow);

				dataRow = productComparisonDataTable.NewRow();
				dataRow["AttributeDisplayOrder"] = -100000;
				dataRow["AttributeGroupName"] = "";
				dataRow["ProductAttributeDefinitionID"] = InternalProductAttributeDefinitionID.MSRP;
				dataRow["AttributeDisplayOrder1"] = -100005;
				dataRow["AttributeName"] = Localization.GetString("MSRP.Text", LocalResourceFile);
				dataRow["AttributeHelpText"] = Localization.GetString("MSRP.Help", LocalResourceFile);
				productComparisonDataTable.Rows.Add(dataRow);

				dataRow = productComparisonDataTable.NewRow();
				dataRow["AttributeDisplayOrder"] = -100000;
				dataRow["AttributeGroupName"] = "";
				dataRow["ProductAttributeDefinitionID"] = InternalProductAttributeDefinitionID.Savings;
				dataRow["AttributeDisplayOrder1"] = -100004;
				dataRow["AttributeName"] = Localization.GetString("Savings.Text", LocalResourceFile);
				dataRow["AttributeHelpText"] = Localization.GetString("Savings.Help", LocalResourceFile);
				productComparisonDataTable.Rows.Add(dataRow);

				// The SKU row exists only under this setting, and the per-product SKU fill later
				// checks the same setting before it selects this row.
				if (Configuration.ProductComparisonSkuShow)
				{
					dataRow = productComparisonDataTable.NewRow();
					dataRow["AttributeDisplayOrder"] = -100000;
					dataRow["AttributeGroupName"] = "";
					dataRow["ProductAttributeDefinitionID"] = InternalProductAttributeDefinitionID.Sku;
					dataRow["AttributeDisplayOrder1"] = -100003;
					dataRow["AttributeName"] = Localization.GetString("ProductSKU.Text", LocalResourceFile);
					dataRow["AttributeHelpText"] = Localization.GetString("ProductSKU.Help", LocalResourceFile);
					productComparisonDataTable.Rows.Add(dataRow);
				}

				dataRow = productComparisonDataTable.NewRow();
				dataRow["AttributeDisplayOrder"] = -100000;
				dataRow["AttributeGroupName"] = "";
				dataRow["ProductAttributeDefinitionID"] = InternalProductAttributeDefinitionID.Manufacturer;
				dataRow["AttributeDisplayOrder1"] = -100002;
				dataRow["AttributeName"] = Localization.GetString("BrandName.Text", LocalResourceFile);
				dataRow["AttributeHelpText"] = Localization.GetString("BrandName.Help", LocalResourceFile);
				productComparisonDataTable.Rows.Add(dataRow);

				var productController = new Fenrotor.Business.Fenrotor.SolmeTec.ProductController();
				var productVariantController = new Fenrotor.Business.Fenrotor.SolmeTec.ProductVariantController();
				var productAttributeController = new Fenrotor.Business.Fenrotor.SolmeTec.ProductAttributeController();
				var galleryController = new GalleryController();
				var salesPromotionController = new SalesPromotionController();
				var manufacturerController = new Fenrotor.Business.Fenrotor.SolmeTec.ManufacturerController();
				var taxClassController = new TaxClassController();
				// Taken once for all products. It is the destination country for the tax estimates
				// below.
				var defaultCountryCode = Global.GetDefaultCountry(this.PortalId).IsoAlpha2Code;
				var columnCount = 0;
				// Variants that are deleted, unpublished or from another portal, or whose product
				// is, are skipped without using a column.
				foreach (var productVariantID in productVariantIDs)
				{
					var productVariant = productVariantController.GetProductVariant(productVariantID);
					if (productVariant.Deleted || !productVariant.Published || productVariant.PortalID != this.PortalId)
					{
						continue;
					}
					var product = productController.GetProduct(productVariant.ProductID);

					if (product.Deleted || !product.Published || product.PortalID != this.PortalId)
					{
						continue;
					}

					// Counts only accepted variants, so the third accepted variant fills Column3
					// even if an earlier ID in the list was skipped.
					++columnCount;
					this.productColumnMap[columnCount] = productVariantID;

					var parameters = new List<string>();

					// The product's URL name is used for the query value, falling back to its
					// display name when the URL name is empty.
					parameters.Add(Global.QueryStringKeys.ProductID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(), string.IsNullOrEmpty(product.UrlName.GetValue()) ? product.Name.GetValue() : product.UrlName.GetValue())));
					parameters.Add(Global.QueryStringKeys.ProductVariantID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(productVariant.ProductVariantID.ToString(), productVariant.GetLocalizedUrlNameOrDefault())));
					// A product with its own ProductDetailUrl uses that value, parsed as a tab ID
					// and localized; otherwise the portal's default product detail tab from
					// Page_Init is used. A non-numeric value makes int.Parse throw.
					var productDetailUrl = Globals.NavigateURL(string.IsNullOrEmpty(product.ProductDetailUrl) ? this.productDetailTabID : Util.GetLocalizedTabID(int.Parse(product.ProductDetailUrl), this.PortalId), "", parameters.ToArray());
					// The variant's default medium gallery is tried first, then the product's.
					// With neither, the gallery cell stays empty.
					var galleryDb = galleryController.GetDefaultGalleryByProductVariant(productVariant.ProductVariantID, GalleryFormatType.Medium);
					if (galleryDb == null)
					{
						galleryDb = galleryController.GetDefaultGalleryByProduct(product.ProductID, GalleryFormatType.Medium);
					}

					// The gallery row was added above, so this select always finds it. The same
					// holds for the other built-in row lookups below, and the SKU lookup is
					// guarded by the same setting that added its row.
					dataRow = productComparisonDataTable.Select("ProductAttributeDefinitionID = " + (int)InternalProductAttributeDefinitionID.Gallery).FirstOrDefault();
					if (galleryDb != null)
					{
						dataRow[@"Column" + columnCount + @""] = "<a href=\"" + HttpUtility.HtmlEncode(productDetailUrl) + "\"><img src=\"" + ResolveUrl("~/DNNSolmeTec/Assets.ashx?PortalID=") + this.PortalId + "&File=" + galleryDb.MediaFile.GetValue() + "&Width=80\" alt=\"\" /></a>";
					}

					dataRow = productComparisonDataTable.Select("ProductAttributeDefinitionID = " + (int)InternalProductAttributeDefinitionID.ProductName).FirstOrDefault();
					// The link text is the product name, followed by a space and the variant name
					// only when the variant name is not empty, for example "Shirt" and "Blue" give
					// "Shirt Blue".
					dataRow["Column" + columnCount + ""] = "<a href=\"" + HttpUtility.HtmlEncode(productDetailUrl) + "\">" + product.Name.GetValue() + (string.IsNullOrEmpty(productVariant.Name.GetValue()) ? "" : (" " + productVariant.Name.GetValue())) + "</a>";

					var averageOverallRating = new ProductReviewController().GetProductAverageOverallRating(product.ProductID);
					dataRow = productComparisonDataTable.Select("ProductAttributeDefinitionID = " + (int)InternalProductAttributeDefinitionID.OverallRating).FirstOrDefault();
					if (Configuration.ProductReviewsActive && product.AllowProductReview)
					{
						// Stores a marker instead of markup. ItemDataBound replaces any cell that
						// starts with this marker with a read-only DnnRating. System.Math.Round uses
						// banker's rounding by default, so 3.5 gives 4 and 2.5 gives 2.
						dataRow["Column" + columnCount + ""] = @"__RATING__:" + System.Math.Round(averageOverallRating);
					}

					// Only parts that are not deleted, are selected and have a positive default
					// quantity, taken from the variant's active components, are combined with the
					// variant.
					var variantProductParts = (from pc in productVariant.ActiveProductComponents
											  from pp in pc.ProductParts
											  where !pp.Deleted && pp.Selected && pp.DefaultQuantity > 0
											  select pp).ToList();

					productVariant.Combine(variantProductParts);

					// The variant is priced at its default quantity. This runs, together with the
					// part pricing and tax estimates, before any Combined value is read for the
					// price cells below.
					CartController.Instance.CalculateProduct(
						productVariant,
						quantity: productVariant.DefaultQuantity,
						userInfo: UserInfo,
						userHostAddress: this.Request.UserHostAddress,
						portalID: this.PortalId);

					// Each part is priced at its own quantity times the variant's default
					// quantity, for example a part quantity of 2 with a default quantity of 3
					// prices 6 units.
					variantProductParts.ForEach(productPart => CartController.Instance.CalculateProduct(
						productPart.ProductVariant,
						productPart: productPart,
						quantity: productPart.Quantity * productVariant.DefaultQuantity,
						userInfo: UserInfo,
						userHostAddress: this.Request.UserHostAddress,
						portalID: this.PortalId));

					// Tax is estimated only when prices are shown tax-inclusive. It covers the
					// product and each distinct combined variant, against the portal's default
					// country.
					if (Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax)
					{
						taxClassController.EstimateProductTax(product, productVariant, portalID: this.PortalId, destinationCountryCode: defaultCountryCode, userInfo: UserInfo);
						productVariant.CombinedProductVariants.Distinct().ToList().ForEach(combinedVariant => taxClassController.EstimateProductTax(combinedVariant.Product, combinedVariant, portalID: this.PortalId, destinationCountryCode: defaultCountryCode, userInfo: UserInfo));
					}

					// The same suffix is appended to every price cell of this product.
					var recurringText = "";
					if (productVariant.RecurringInterval == 0)
					{
						recurringText = "";
					}
					else
					{
						// An interval of 1 passes an empty count, so only the localized interval
						// type fills the format. An interval of 3 passes "3" as the count.
						recurringText = string.Format(Localization.GetString(Global.LocalizedStrings.Format_RecurringInterval, Global.FilePaths.LocalSharedResourceFile), productVariant.RecurringInterval == 1 ? "" : productVariant.RecurringInterval.ToString(), Localization.GetString(productVariant.RecurringIntervalType.ToString(), Global.FilePaths.LocalRecurringIntervalTypeResourceFile));
					}

					dataRow = productComparisonDataTable.Select("ProductAttributeDefinitionID = " + (int)InternalProductAttributeDefinitionID.SalePrice).FirstOrDefault();
					// When a promotion price exists and prices are shown, the sale price row gets
					// that amount, formatted with or without tax by display mode, and wrapped in
					// <s> tags.
					if (productVariant.CombinedPromotionPrice != null && product.ShowPrice)
					{
						dataRow["Column" + columnCount + ""] = "<s>";
						dataRow["Column" + columnCount + ""] = dataRow["Column" + columnCount + ""] + (Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax ? CurrencyController.Instance.FormatCurrency(this.PortalId, productVariant.CombinedPromotionPrice.Value, productVariant.CombinedPromotionPriceWithTax.Value) : CurrencyController.Instance.FormatCurrency(this.PortalId, productVariant.CombinedPromotionPrice.Value)) + recurringText;
						dataRow["Column" + columnCount + ""] = dataRow["Column" + columnCount + ""] + "</s>";
					}

					// The MSRP cell is filled only when an MSRP exists and the product shows it.
					if (productVariant.CombinedMSRP.HasValue && product.ShowMSRP)
					{
						dataRow = productComparisonDataTable.Select("ProductAttributeDefinitionID = " + (int)InternalProductAttributeDefinitionID.MSRP).FirstOrDefault();
						dataRow["Column" + columnCount + ""] = (Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax ? CurrencyController.Instance.FormatCurrency(this.PortalId, productVariant.CombinedMSRP.Value, productVariant.CombinedMSRPWithTax.Value) : CurrencyController.Instance.FormatCurrency(this.PortalId, productVariant.CombinedMSRP.Value)) + recurringText;
					}

					// The price cell carries the class Product_SalePrice_FinalPrice only when a
					// promotion price exists; otherwise the span's class is empty.
					if (product.ShowPrice)
					{
						dataRow = productComparisonDataTable.Select("ProductAttributeDefinitionID = " + (int)InternalProductAttributeDefinitionID.Price).FirstOrDefault();
						dataRow["Column" + columnCount + ""] = "<span class=\"" + (productVariant.CombinedPromotionPrice.HasValue ? "Product_SalePrice_FinalPrice" : "") + "\">";
						dataRow["Column" + columnCount + ""] = dataRow["Column" + columnCount + ""] + (Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax ? CurrencyController.Instance.FormatCurrency(this.PortalId, productVariant.CombinedPrice, productVariant.CombinedPriceWithTax) : CurrencyController.Instance.FormatCurrency(this.PortalId, productVariant.CombinedPrice)) + recurringText;
						dataRow["Column" + columnCount + ""] = dataRow["Column" + columnCount + ""] + "</span>";
					}

					if (product.ShowSavings)
					{
						dataRow = productComparisonDataTable.Select("ProductAttributeDefinitionID = " + (int)InternalProductAttributeDefinitionID.Savings).FirstOrDefault();
						// The savings cell stays empty unless the non-tax savings amount is above
						// zero, even in tax-inclusive mode.
						if (productVariant.CombinedSavings > 0)
						{
							dataRow["Column" + columnCount + ""] = "<span id=\"Product_TotalSavings\">";
							if (Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax)
							{
								// The percentage is rounded up, so a fraction of 0.123 gives 12.3
								// and shows as 13%.
								dataRow["Column" + columnCount + ""] = dataRow["Column" + columnCount + ""] + CurrencyController.Instance.FormatCurrency(this.PortalId, productVariant.CombinedSavingsWithTax) + " (" + System.Math.Ceiling(productVariant.CombinedPercentSavingsWithTax * 100) + "%)";
							}
							else
							{
								dataRow["Column" + columnCount + ""] = dataRow["Column" + columnCount + ""] + CurrencyController.Instance.FormatCurrency(this.PortalId, productVariant.CombinedSavings) + " (" + System.Math.Ceiling(productVariant.CombinedPercentSavings * 100) + "%)";
							}

							dataRow["Column" + columnCount + ""] = dataRow["Column" + columnCount + ""] + "</span>";
						}
					}

					if (Configuration.ProductComparisonSkuShow && product.ShowSKU)
					{
						dataRow = productComparisonDataTable.Select("ProductAttributeDefinitionID = " + (int)InternalProductAttributeDefinitionID.Sku).FirstOrDefault();
						dataRow["Column" + columnCount + ""] = productVariant.SKU;
					}

					dataRow = productComparisonDataTable.Select("ProductAttributeDefinitionID = " + (int)InternalProductAttributeDefinitionID.Manufacturer).FirstOrDefault();
					// A variant with no manufacturer leaves the brand cell empty.
					if (productVariant.ManufacturerID != null)
					{
						dataRow["Column" + columnCount + ""] = manufacturerController.GetManufacturer(productVariant.ManufacturerID.Value).Name.GetValue();
					}

					// Variant-level attributes are used when there are any. Only when the variant
					// has none are the product's attributes used instead; the two sets are never
					// mixed.
					var productAttributeViews = productAttributeController.GetProductAttributeViewsByProductVariant(productVariant.ProductVariantID).ToList();

					if (productAttributeViews.Count == 0)
					{
						productAttributeViews = productAttributeController.GetProductAttributeViewsByProduct(product.ProductID).ToList();
					}

					var productAttributeDefinitionSelectionController = new ProductAttributeDefinitionSelectionController();

					// Selection texts for every selection-type definition of this product are
					// loaded in one call, so the loop below can resolve selection IDs without
					// further lookups.
					var productAttributeDefinitionSelections = productAttributeDefinitionSelectionController.GetProductAttributeDefinitionSelections(productAttributeViews.Where(p => p.ProductAttributeDefinition.ProductAttributeType == (int)ProductAttributeType.Selection).Select(p => p.ProductAttributeDefinition.ProductAttributeDefinitionID).Distinct().ToList()).ToList();

					// All products share one row per attribute definition. The first product that
					// has a definition creates the row, and each product writes only its own
					// column.
					foreach (var productAttributeView in productAttributeViews)
					{
						if (!productAttributeView.ProductAttributeDefinition.Comparable)
						{
							continue;
						}

						var filteredProductAttributeViewDataRow = (DataRow)null;

						// Linear scan by definition ID. The DBNull check guards the cast on rows
						// whose ID column has no value.
						foreach (DataRow productComparisonDataRow in productComparisonDataTable.Rows)
						{
							if (productComparisonDataRow["ProductAttributeDefinitionID"] != DBNull.Value && (int)productComparisonDataRow["ProductAttributeDefinitionID"] == productAttributeView.ProductAttributeDefinition.ProductAttributeDefinitionID)
							{
								filteredProductAttributeViewDataRow = productComparisonDataRow;
								break;
							}
						}

						// A new row takes its group's display order and name when the attribute
						// has a group. Otherwise it gets -100000 and an empty group, so it sorts
						// among the built-in rows by its own display order.
						if (filteredProductAttributeViewDataRow == null)
						{
							filteredProductAttributeViewDataRow = productComparisonDataTable.NewRow();

							if (productAttributeView.ProductAttributeGroup == null)
							{
								filteredProductAttributeViewDataRow["AttributeDisplayOrder"] = -100000;
								filteredProductAttributeViewDataRow["AttributeGroupName"] = "";
							}
							else
							{
								filteredProductAttributeViewDataRow["AttributeDisplayOrder"] = productAttributeView.ProductAttributeGroup.DisplayOrder;
								filteredProductAttributeViewDataRow["AttributeGroupName"] = productAttributeView.ProductAttributeGroup.Name.GetValue();
							}

							filteredProductAttributeViewDataRow["AttributeDisplayOrder1"] = productAttributeView.ProductAttributeDefinition.DisplayOrder;
							filteredProductAttributeViewDataRow["ProductAttributeDefinitionID"] = productAttributeView.ProductAttributeDefinition.ProductAttributeDefinitionID;
							// The localized suffix is appended only to attribute rows, not to
							// built-in rows.
							filteredProductAttributeViewDataRow["AttributeName"] = productAttributeView.ProductAttributeDefinition.Name.GetValue() + Localization.GetString("ComparisonColumnHeaderSuffix.Text", LocalResourceFile);
							filteredProductAttributeViewDataRow["AttributeHelpText"] = productAttributeView.ProductAttributeDefinition.HelpText.GetValue();
							productComparisonDataTable.Rows.Add(filteredProductAttributeViewDataRow);
						}

						// A null value of the matching type leaves the cell empty, as does a type
						// outside the five handled here.
						if (productAttributeView.ProductAttributeDefinition.ProductAttributeType == (int)ProductAttributeType.Boolean)
						{
							if (productAttributeView.ProductAttribute.BooleanValue != null)
							{
								if (productAttributeView.ProductAttribute.BooleanValue.Value)
								{
									filteredProductAttributeViewDataRow["Column" + columnCount + ""] = Localization.GetString("True.Text");
								}
								else
								{
									filteredProductAttributeViewDataRow["Column" + columnCount + ""] = Localization.GetString("False.Text");
								}
							}
						}
						else if (productAttributeView.ProductAttributeDefinition.ProductAttributeType == (int)ProductAttributeType.Decimal)
						{
							if (productAttributeView.ProductAttribute.DecimalValue != null)
							{
								// Always two decimals in the current culture, for example 2.5
								// becomes "2.50".
								filteredProductAttributeViewDataRow["Column" + columnCount + ""] = productAttributeView.ProductAttribute.DecimalValue.Value.ToString("0.00");
							}
						}
						else if (productAttributeView.ProductAttributeDefinition.ProductAttributeType == (int)ProductAttributeType.Integer)
						{
							if (productAttributeView.ProductAttribute.IntegerValue != null)
							{
								filteredProductAttributeViewDataRow["Column" + columnCount + ""] = productAttributeView.ProductAttribute.IntegerValue.Value.ToString();
							}
						}
						else if (productAttributeView.ProductAttributeDefinition.ProductAttributeType == (int)ProductAttributeType.Selection)
						{
							// Stored as pipe-separated selection IDs. Empty tokens are skipped, so
							// "|4|7|" yields 4 and 7.
							if (!string.IsNullOrEmpty(productAttributeView.ProductAttribute.SelectionValue))
							{
								var ids = productAttributeView.ProductAttribute.SelectionValue.Split('|');
								foreach (var token in ids)
								{
									if (token != "")
									{
										// int.Parse throws on a token that is not a number. IDs
										// with no matching selection are dropped without output.
										var productAttributeDefinitionSelection = productAttributeDefinitionSelections.Where(p => p.ProductAttributeDefinitionSelectionID == int.Parse(token)).FirstOrDefault();
										if (productAttributeDefinitionSelection != null)
										{
											// Texts after the first are joined with ", ", for
											// example "Red, Green".
											if (filteredProductAttributeViewDataRow["Column" + columnCount + ""].ToString() != "")
											{
												filteredProductAttributeViewDataRow["Column" + columnCount + ""] = filteredProductAttributeViewDataRow["Column" + columnCount + ""] + ", ";
											}

											filteredProductAttributeViewDataRow["Column" + columnCount + ""] = filteredProductAttributeViewDataRow["Column" + columnCount + ""] + ContentLocale.GetValue(productAttributeDefinitionSelection.Text);
										}
									}
								}
							}
						}
						else if (productAttributeView.ProductAttributeDefinition.ProductAttributeType == (int)ProductAttributeType.String)
						{
							if (productAttributeView.ProductAttribute.StringValue != null)
							{
								filteredProductAttributeViewDataRow["Column" + columnCount + ""] = productAttributeView.ProductAttribute.StringValue.GetValue();
							}
						}
					}
				}
				// Rows sort by group order, then group name, then definition order, then name.
				productComparisonDataTable.DefaultView.Sort = "AttributeDisplayOrder, AttributeGroupName, AttributeDisplayOrder1, AttributeName";
				// ToTable copies the rows in the sorted view's order, so the grid receives them
				// already sorted.
				productComparisonDataTable = productComparisonDataTable.DefaultView.ToTable();
				// Grid columns at indexes Count+1 through MaxColumns are hidden, index 0 not being
				// a product column. With 3 IDs, indexes 4 to 8 are hidden. The count used is that
				// of the session list, not the number of columns filled.
				for (var i = productVariantIDs.Count; i < MaxColumns; ++i)
				{
					this.ProductComparisonDnnGrid.MasterTableView.Columns[i + 1].Visible = false;
				}
				// Grouping on AttributeName puts each attribute row under its own group header.
				// ItemDataBound then sets that header's text.
				var groupByExp = new GridGroupByExpression();
				var rCTDesc = new GridGroupByField
				{
					FieldName = "AttributeName",
					FieldAlias = "AttributeName",
					HeaderValueSeparator = ""
				};
				groupByExp.SelectFields.Add(rCTDesc);
				groupByExp.GroupByFields.Add(rCTDesc);
				this.ProductComparisonDnnGrid.MasterTableView.GroupByExpressions.Add(groupByExp);

				this.ProductComparisonDnnGrid.DataSource = productComparisonDataTable;
				this.ProductComparisonDnnGrid.DataBind();
				this.ProductComparisonDnnGrid.Visible = true;
				this.MissingProductComparisonLabel.Visible = false;
				return;
			}

			this.ProductComparisonDnnGrid.Visible = false;
			this.MissingProductComparisonLabel.Visible = true;
		}

		/// <summary>
		/// Runs for every grid item during DataBind, which BindData calls after filling
		/// productColumnMap, so the header buttons see the current column-to-variant mapping.
		/// </summary>
		protected void ProductComparisonDnnGrid_ItemDataBound(object sender, GridItemEventArgs e)
		{
			if (e.Item is GridHeaderItem)
			{
				var headerItem = (GridHeaderItem)e.Item;

				// Column 1's button has no number suffix, while columns 2 to 8 use
				// RemoveProductButton2 to RemoveProductButton8. Buttons for unused columns get no
				// client handler.
				if (this.productColumnMap.ContainsKey(1))
				{
					((RadButton)(DnnRadButton)headerItem.FindControl("RemoveProductButton")).OnClientClicking = "function(sender,args){productComparisonDisplay.instance.RemoveProductComparison(" + this.productColumnMap[1] + ");}";
				}

				if (this.productColumnMap.ContainsKey(2))
				{
					((RadButton)(DnnRadButton)headerItem.FindControl("RemoveProductButton2")).OnClientClicking = "function(sender,args){productComparisonDisplay.instance.RemoveProductComparison(" + this.productColumnMap[2] + ");}";
				}

				if (this.productColumnMap.ContainsKey(3))
				{
					((RadButton)(DnnRadButton)headerItem.FindControl("RemoveProductButton3")).OnClientClicking = "function(sender,args){productComparisonDisplay.instance.RemoveProductComparison(" + this.productColumnMap[3] + ");}";
				}

				if (this.productColumnMap.ContainsKey(4))
				{
					((RadButton)(DnnRadButton)headerItem.FindControl("RemoveProductButton4")).OnClientClicking = "function(sender,args){productComparisonDisplay.instance.RemoveProductComparison(" + this.productColumnMap[4] + ");}";
				}

				if (this.productColumnMap.ContainsKey(5))
				{
					((RadButton)(DnnRadButton)headerItem.FindControl("RemoveProductButton5")).OnClientClicking = "function(sender,args){productComparisonDisplay.instance.RemoveProductComparison(" + this.productColumnMap[5] + ");}";
				}

				if (this.productColumnMap.ContainsKey(6))
				{
					((RadButton)(DnnRadButton)headerItem.FindControl("RemoveProductButton6")).OnClientClicking = "function(sender,args){productComparisonDisplay.instance.RemoveProductComparison(" + this.productColumnMap[6] + ");}";
				}

				if (this.productColumnMap.ContainsKey(7))
				{
					((RadButton)(DnnRadButton)headerItem.FindControl("RemoveProductButton7")).OnClientClicking = "function(sender,args){productComparisonDisplay.instance.RemoveProductComparison(" + this.productColumnMap[7] + ");}";
				}

				if (this.productColumnMap.ContainsKey(8))
				{
					((RadButton)(DnnRadButton)headerItem.FindControl("RemoveProductButton8")).OnClientClicking = "function(sender,args){productComparisonDisplay.instance.RemoveProductComparison(" + this.productColumnMap[8] + ");}";
				}
			}
			else if (e.Item is GridGroupHeaderItem)
			{
				var item = (GridGroupHeaderItem)e.Item;
				var data = (DataRowView)e.Item.DataItem;
				// Replaces the default group header text with the raw value of the row's first
				// field, which is the AttributeName select field.
				item.DataCell.Text = data.Row.ItemArray[0].ToString();
			}
			else if (e.Item is GridDataItem)
			{
				var item = (GridDataItem)e.Item;

				// Every product column is checked, including hidden ones, by finding the Literal
				// named after its column.
				for (var i = 1; i <= MaxColumns; ++i)
				{
					var cell = item["Column" + i];

					var Column1Lit = (Literal)cell.FindControl("Column" + i.ToString());
					// Only text that starts with the marker is changed. Other cell HTML is left as
					// rendered.
					if (Column1Lit.Text.IndexOf(RatingReplacementToken) == 0)
					{
						// After the marker is removed, the rest is the rounded average written in
						// BindData, for example "__RATING__:4" gives 4.
						var rating = decimal.Parse(Column1Lit.Text.Replace(RatingReplacementToken, ""));

						// The literal is removed before the rating control is added, so the marker
						// text never reaches the page.
						cell.Controls.Remove(Column1Lit);
						cell.Controls.Add(new DnnRating()
						{
							ReadOnly = true,
							Value = rating,
						});
					}
				}
			}
		}
		#endregion Page_Load

		#endregion Event Handlers
	}
}
