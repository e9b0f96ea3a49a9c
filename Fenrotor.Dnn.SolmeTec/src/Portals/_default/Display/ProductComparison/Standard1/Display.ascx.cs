/*
 * Builds a side-by-side product comparison grid from the product variant IDs held in the session
 * for the current portal, with one grid column per shown variant and one row per compared value.
 * On the first request, BindProductComparison puts fixed rows (gallery, name, rating, prices,
 * savings, an optional SKU, manufacturer) into a DataTable. It then adds a row for each comparable
 * attribute definition found on the variants, sorts and groups the rows, and binds them to the
 * grid. While binding, the column-to-variant map it fills is read by
 * ProductComparisonDnnGrid_ItemDataBound to wire each header's remove and view controls. The same
 * handler also swaps rating markers for rating controls. Client script can call
 * RemoveProductComparison to drop a variant from the session list.
 */
using static Fenrotor.Business.Fenrotor.SolmeTec.Global;
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.UI.WebControls;
using System.Linq;
using DotNetNuke.Common;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Services.Localization;
using DotNetNuke.Web.UI.WebControls;
using Telerik.Web.UI;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductComparison.Standard1
{
    /// <summary>
    /// Names the class for the client method registration done in Page_Init, which lets client
    /// script reach the method marked with ControlMethod.
    /// </summary>
    [DotNetNuke.UI.Utilities.ControlMethodClass("Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductComparison.Standard.Display")]
    public class Display : StorefrontPortalModuleBase
    {
        #region Constants

        /// <summary>
        /// Upper bound on product columns; it matches the eight _ProductN_URL table columns, the
        /// eight header branches and the cell loop in ProductComparisonDnnGrid_ItemDataBound.
        /// </summary>
        private const int MaxColumns = 8;
        /// <summary>
        /// Prefix written into a rating cell's text during binding;
        /// ProductComparisonDnnGrid_ItemDataBound looks for it at position 0 and replaces the
        /// cell's literal with a read-only rating control showing the number after it.
        /// </summary>
        private const string RatingReplacementToken = "__RATING__:";

        /// <summary>
        /// Gallery image width
        /// </summary>
        public int GalleryImageWidth;
        
        #endregion

        #region Internal Enums

        /// <summary>
        /// Values stored in the _ProductAttributeDefinitionID column of the fixed rows, so that
        /// later code can find each row with DataTable.Select. The attribute loop matches rows by
        /// this same column, so these values must stay distinct from each other and from real
        /// definition IDs.
        /// </summary>
        private enum InternalProductAttributeDefinitionID
        {
            Gallery = -1001,
            Manufacturer = -1002,
            MSRP = -1003,
            OverallRating = -1004,
            Price = -1005,
            ProductName = -1006,
            SalePrice = -1007,
            Savings = -1008,
            Sku = -1009
        }
        
        #endregion

        #region Private Properties

        /// <summary>
        /// Default product detail tab for the portal, set in Page_Init and used when a product has
        /// no ProductDetailUrl of its own.
        /// </summary>
        private int productDetailTabID;
        
        #endregion
        
        #region Private Fields

        /// <summary>
        /// Maps a 1-based grid column number to the product variant ID shown there. Only
        /// BindProductComparison fills it, so it is populated only on requests that bind the grid.
        /// </summary>
        private Dictionary<int, int> productColumnMap = new Dictionary<int, int>();
        
        #endregion

        #region Controls

        /// <summary>
        /// Shown instead of the grid when the session comparison list is empty.
        /// </summary>
        protected System.Web.UI.WebControls.Label MissingProductComparisonLabel;
        /// <summary>
        /// Has columns at index 0 and 1 through MaxColumns; BindProductComparison hides the unused
        /// ones by index.
        /// </summary>
        protected DnnGrid ProductComparisonDnnGrid;

        #endregion

        #region Event Handlers

        /// <summary>
        /// Handles the Init event of the Page control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void Page_Init(object sender, EventArgs e)
        {
            // Needed for the ControlMethod on RemoveProductComparison to be callable from client
            // script.
            DotNetNuke.UI.Utilities.ClientAPI.RegisterControlMethods(this);
            var moduleController = new ModuleController();

            // Looks up the tab of the portal's default product detail module, passing true to the
            // localized lookup.
            productDetailTabID = Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.ProductDetail, true);

            // Points the resource file at this control's own file name. With no ID, the file name
            // is appended to the path; otherwise any occurrence of the control ID in the path is
            // replaced by the file name.
            LocalResourceFile = ID == null ? LocalResourceFile + System.IO.Path.GetFileName(AppRelativeVirtualPath)
                                : LocalResourceFile.Replace(ID, System.IO.Path.GetFileName(AppRelativeVirtualPath));
        }

        /// <summary>
        /// Client-callable; it only edits the session list and does not rebind the grid, so the
        /// removal is reflected the next time the list is bound.
        /// </summary>
        [DotNetNuke.UI.Utilities.ControlMethod]
        public void RemoveProductComparison(int productVariantID)
        {
            // The session key is the shared list key with the portal ID appended, so each portal
            // keeps its own comparison list; BindProductComparison reads the same key.
            var productComparisonList = (List<int>)SessionStore.GetValue(Global.SessionKeys.ProductComparisonList + PortalId);
            if (productComparisonList != null)
            {
                // List.Remove drops only the first matching ID and does nothing if the ID is
                // absent; the list is written back so the store holds the changed value.
                productComparisonList.Remove(productVariantID);
                SessionStore.SetValue(Global.SessionKeys.ProductComparisonList + PortalId, productComparisonList);
            }
        }

        /// <summary>
        /// Handles the Load event of the Page control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void Page_Load(object sender, EventArgs e)
        {
            // Binding runs only on the first request, which is also the only time productColumnMap
            // is filled for the header wiring.
            if (!IsPostBack)
            {
                BindProductComparison();
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Builds the comparison table and binds it. The fixed rows are created first so the
        /// per-product code can look them up by definition ID. Each valid variant then fills its
        /// own _ProductN_URL column, and attribute rows are created on first sight and reused by
        /// later products. The table is sorted by _ImportID, grouped by _DisplayOrder, and bound.
        /// </summary>
        private void BindProductComparison()
        {            
            var dataTable = new DataTable();
            // Holds the group name text used for grid grouping; the fixed rows and attributes
            // without a group get an empty string, so they share one group.
            dataTable.Columns.Add("_DisplayOrder");
            // Numeric sort key for the rows: -100000 for fixed and ungrouped rows, otherwise the
            // attribute group's DisplayOrder.
            dataTable.Columns.Add("_ImportID", typeof(int));
            dataTable.Columns.Add("_ProductAttributeDefinitionID", typeof(int));
            // Receives a descending negative number for fixed rows or the definition's
            // DisplayOrder for attribute rows; the sort at the end uses only _ImportID.
            dataTable.Columns.Add("_ImageUrl", typeof(int));
            dataTable.Columns.Add("_Label");
            dataTable.Columns.Add("_Help");
            // One HTML or text cell per product column, numbered to match the grid columns
            // Product1 to Product8.
            dataTable.Columns.Add("_Product1_URL");
            dataTable.Columns.Add("_Product2_URL");
            dataTable.Columns.Add("_Product3_URL");
            dataTable.Columns.Add("_Product4_URL");
            dataTable.Columns.Add("_Product5_URL");
            dataTable.Columns.Add("_Product6_URL");
            dataTable.Columns.Add("_Product7_URL");
            dataTable.Columns.Add("_Product8_URL");

            // A missing session value is treated as an empty list, which leads to the label-only
            // branch below.
            var productComparisonList = (List<int>)SessionStore.GetValue(Global.SessionKeys.ProductComparisonList + PortalId) ?? new List<int>();

            if (productComparisonList.Count > 0)
            {
                DataRow dataRow;

                // The fixed rows are added before any product is read, in this order, and every
                // product later writes into them by looking them up through the enum value.
                dataRow = dataTable.NewRow();
                dataRow["_ImportID"] = -100000;
                dataRow["_DisplayOrder"] = "";
                dataRow["_ProductAttributeDefinitionID"] = InternalProductAttributeDefinitionID.Gallery;
                dataRow["_ImageUrl"] = -100010;
                dataRow["_Label"] = Localization.GetString("Gallery_Help.Text", LocalResourceFile);
                dataTable.Rows.Add(dataRow);

                dataRow = dataTable.NewRow();
                dataRow["_ImportID"] = -100000;
                dataRow["_DisplayOrder"] = "";
                dataRow["_ProductAttributeDefinitionID"] = InternalProductAttributeDefinitionID.ProductName;
                dataRow["_ImageUrl"] = -100009;
                dataRow["_Label"] = Localization.GetString("ProductName_Unlocalized.Text", LocalResourceFile);
                dataRow["_Help"] = Localization.GetString("ProductName.Text", LocalResourceFile);
                dataTable.Rows.Add(dataRow);

                dataRow = dataTable.NewRow();
                dataRow["_ImportID"] = -100000;
                dataRow["_DisplayOrder"] = "";
                dataRow["_ProductAttributeDefinitionID"] = InternalProductAttributeDefinitionID.OverallRating;
                dataRow["_ImageUrl"] = -100008;
                dataRow["_Label"] = Localization.GetString("OverallRating_Unlocalized.Text", LocalResourceFile);
                dataRow["_Help"] = Localization.GetString("OverallRating.Text", LocalResourceFile);
                dataTable.Rows.Add(dataRow);

                dataRow = dataTable.NewRow();
                dataRow["_ImportID"] = -100000;
                dataRow["_DisplayOrder"] = "";
                dataRow["_ProductAttributeDefinitionID"] = InternalProductAttributeDefinitionID.SalePrice;
                dataRow["_ImageUrl"] = -100007;
                dataRow["_Label"] = Localization.GetString("SalePrice_Unlocalized.Text", LocalResourceFile);
                dataRow["_Help"] = Localization.GetString("SalePrice.Text", LocalResourceFile);
                dataTable.Rows.Add(dataRow);

                dataRow = dataTable.NewRow();
                dataRow["_ImportID"] = -100000;
                dataRow["_DisplayOrder"] = "";
                dataRow["_ProductAttributeDefinitionID"] = InternalProductAttributeDefinitionID.Price;
                dataRow["_ImageUrl"] = -100006;
                dataRow["_Label"] = Localization.GetString("Price_Unlocalized.Text", LocalResourceFile);
                dataRow["_Help"] = Localization.GetString("Price.Text", LocalResourceFile);
                dataTable.Rows.Add(dataRow);

                dataRow = dataTable.NewRow();
                dataRow["_ImportID"] = -100000;
                dataRow["_DisplayOrder"] = "";
                dataRow["_ProductAttributeDefinitionID"] = InternalProductAttributeDefinitionID.MSRP;
                dataRow["_ImageUrl"] = -100005;
                dataRow["_Label"] = Localization.GetString("MSRP_Unlocalized.Text", LocalResourceFile);
                dataRow["_Help"] = Localization.GetString("MSRP.Text", LocalResourceFile);
                dataTable.Rows.Add(dataRow);

                dataRow = dataTable.NewRow();
                dataRow["_ImportID"] = -100000;
                dataRow["_DisplayOrder"] = "";
                dataRow["_ProductAttributeDefinitionID"] = InternalProductAttributeDefinitionID.Savings;
                dataRow["_ImageUrl"] = -100004;
                dataRow["_Label"] = Localization.GetString("Savings_Unlocalized.Text", LocalResourceFile);
                dataRow["_Help"] = Localization.GetString("Savings.Text", LocalResourceFile);
                dataTable.Rows.Add(dataRow);

                // The SKU row exists only when this setting is on; the SKU write later checks the
                // same setting before looking the row up, so the lookup never runs against a
                // missing row.
                if (Configuration.ProductComparisonSkuShow)
                {
                    dataRow = dataTable.NewRow();
                    dataRow["_ImportID"] = -100000;
                    dataRow["_DisplayOrder"] = "";
                    dataRow["_ProductAttributeDefinitionID"] = InternalProductAttributeDefinitionID.Sku;
                    dataRow["_ImageUrl"] = -100003;
                    dataRow["_Label"] = Localization.GetString("Sku_Unlocalized.Text", LocalResourceFile);
                    dataRow["_Help"] = Localization.GetString("Sku.Text", LocalResourceFile);
                    dataTable.Rows.Add(dataRow);
                }

                dataRow = dataTable.NewRow();
                dataRow["_ImportID"] = -100000;
                dataRow["_DisplayOrder"] = "";
                dataRow["_ProductAttributeDefinitionID"] = InternalProductAttributeDefinitionID.Manufacturer;
                dataRow["_ImageUrl"] = -100002;
                dataRow["_Label"] = Localization.GetString("Manufacturer_Unlocalized.Text", LocalResourceFile);
                dataRow["_Help"] = Localization.GetString("Manufacturer.Text", LocalResourceFile);
                dataTable.Rows.Add(dataRow);

                            
                var productController = new ProductController();
                var productVariantController = new ProductVariantController();
                var productAttributeController = new ProductAttributeController();
                var galleryController = new GalleryController();
                var salesPromotionController = new SalesPromotionController();
                var manufacturerController = new ManufacturerController();
                var taxClassController = new TaxClassController();
                // Two-letter ISO code of the portal's default country, used only for the tax
                // estimates below.
                string defaultCountryCode = Global.GetDefaultCountry(PortalId).IsoAlpha2Code;
                
                // Counts only the variants that pass both checks below, so columns stay
                // contiguous: for the list [10, 11, 12] with 11 unpublished, 10 fills column 1 and
                // 12 fills column 2.
                int column = 0;
                foreach (var productVariantID in productComparisonList)
                {
                    var productVariant = productVariantController.GetProductVariant(productVariantID);

                    // Skips deleted or unpublished variants and any variant from another portal
                    // without using up a column.
                    if (productVariant.Deleted || !productVariant.Published || productVariant.PortalID != PortalId)
                    {
                        continue;
                    }

                    var product = productController.GetProduct(productVariant.ProductID);

                    // The parent product must pass the same deleted, published and portal checks
                    // as the variant.
                    if (product.Deleted || !product.Published || product.PortalID != PortalId)
                    {
                        continue;
                    }

                    column++;

                    // Records which variant sits in this column so the header controls can target
                    // it during item binding.
                    productColumnMap[column] = productVariantID;

                    var productDetailUrlParams = new List<string>();
                    
                    // The product ID parameter is built from the ID plus the localized URL name,
                    // falling back to the localized product name when the URL name is empty, then
                    // URL-encoded.
                    productDetailUrlParams.Add(Global.QueryStringKeys.ProductID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(), 
                        string.IsNullOrEmpty(ContentLocale.GetValue(product.UrlName)) 
                        ? ContentLocale.GetValue(product.Name) 
                        : ContentLocale.GetValue(product.UrlName))));

                    // The variant parameter is built the same way from the variant ID and its
                    // localized URL name or default.
                    productDetailUrlParams.Add(Global.QueryStringKeys.ProductVariantID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(productVariant.ProductVariantID.ToString(), 
                        productVariant.GetLocalizedUrlNameOrDefault())));

                    // A non-empty ProductDetailUrl is parsed as a tab ID and localized for the
                    // portal; otherwise the default detail tab from Page_Init is used.
                    string productDetailUrl = Globals.NavigateURL(string.IsNullOrEmpty(product.ProductDetailUrl) ? productDetailTabID : Util.GetLocalizedTabID(int.Parse(product.ProductDetailUrl), PortalId), null, productDetailUrlParams.ToArray());

                    // Prefers the variant's default large gallery and falls back to the product's;
                    // if both are null the gallery cell stays empty.
                    var gallery = galleryController.GetDefaultGalleryByProductVariant(productVariant.ProductVariantID, GalleryFormatType.Large);
                    if (gallery == null)
                    {
                        gallery = galleryController.GetDefaultGalleryByProduct(product.ProductID, GalleryFormatType.Large);
                    }

                    DataRow row;

                    row = dataTable.Select("_ProductAttributeDefinitionID = " + (int)InternalProductAttributeDefinitionID.Gallery).FirstOrDefault();

                    if (gallery != null)
                    {
                        // The gallery cell links the product detail URL around an image served
                        // through the image handler from the portal's Thumbnail folder, using the
                        // localized media file name.
                        row["_Product" + column + "_URL"] = @"<a href=""" + HttpUtility.HtmlEncode(productDetailUrl) + @"""><img border=""0"" src=""" + ResolveUrl("~/DesktopModules/SolmeTec/ImageHandler.ashx?RelPath=Storefront/Portals/") + PortalId + "/Image/Thumbnail/" + ContentLocale.GetValue(gallery.MediaFile) + @"""/></a>";
                    }

                    row = dataTable.Select("_ProductAttributeDefinitionID = " + (int)InternalProductAttributeDefinitionID.ProductName).FirstOrDefault();

                    // Shows "Product name, Variant name", or just the product name when the
                    // localized variant name is empty, linked to the detail page.
                    row["_Product" + column + "_URL"] = @"<a href=""" + HttpUtility.HtmlEncode(productDetailUrl) + @""">" + ContentLocale.GetValue(product.Name) + (string.IsNullOrEmpty(ContentLocale.GetValue(productVariant.Name)) ? "" : ", " + ContentLocale.GetValue(productVariant.Name)) + "</a>";
                    
                    // Fetched for every product, but written only when reviews are active and the
                    // product allows them; otherwise the rating cell stays empty.
                    var averageOverallRating = new ProductReviewController().GetProductAverageOverallRating(product.ProductID);

                    row = dataTable.Select("_ProductAttributeDefinitionID = " + (int)InternalProductAttributeDefinitionID.OverallRating).FirstOrDefault();

                    if (Configuration.ProductReviewsActive && product.AllowProductReview)
                    {
                        // The rating is rounded before it gets the token prefix. System.Math.Round rounds
                        // halves to even, so 3.6 becomes 4 and 2.5 becomes 2.
                        row["_Product" + column + "_URL"] = RatingReplacementToken + System.Math.Round(averageOverallRating);
                    }
                    
                    // Gathers parts from the variant's active components that are not deleted, are
                    // selected and have a positive default quantity.
                    var combinedProductParts = productVariant.ActiveProductComponents
                        .SelectMany(c => c.ProductParts)
                        .Where(c => !c.Deleted && c.Selected && c.DefaultQuantity > 0)
                        .ToList();

                    // Combine runs before the price calculations so that the Combined* price, MSRP
                    // and savings values read further down come after both this call and the
                    // calculations.
                    productVariant.Combine(combinedProductParts);

                    // Prices the variant at its default quantity for the current user and request
                    // address.
                    CartController.Instance.CalculateProduct(productVariant, null, productVariant.DefaultQuantity, null, null, null, UserInfo, Request.UserHostAddress, PortalId);
                    
                    // Each part is priced at its own quantity times the variant's default
                    // quantity: a part quantity of 2 with a default quantity of 3 is priced as 6.
                    combinedProductParts.ForEach(productPart => CartController.Instance.CalculateProduct(productPart.ProductVariant, productPart, productPart.Quantity * productVariant.DefaultQuantity, null, null, null, UserInfo, Request.UserHostAddress, PortalId));

                    // Tax is estimated only when prices are displayed with tax, for the product
                    // and each distinct combined variant, against the portal's default country.
                    if (Configuration.GeneralPriceDisplayMode == (int)PriceDisplayMode.Tax)
                    {
                        taxClassController.EstimateProductTax(product, productVariant, null, null, null, PortalId, defaultCountryCode, UserInfo, SalesOrderOriginType.Web);

                        productVariant.CombinedProductVariants.Distinct().ToList().ForEach(combinedVariant => 
                            taxClassController.EstimateProductTax(combinedVariant.Product, combinedVariant, null, null, null, PortalId, defaultCountryCode, UserInfo, SalesOrderOriginType.Web));
                    }
                    string recurringDescription = "";

                    // A zero interval means a one-off price with no suffix; any other value builds
                    // a suffix that is appended after each price below.
                    if (productVariant.RecurringInterval == 0)
                    {
                        recurringDescription = "";
                    }
                    else
                    {
                        // For an interval of 1 the number is passed as an empty string so only the
                        // localized interval type appears; for 3 the number 3 is passed with the
                        // type text.
                        recurringDescription = string.Format(Localization.GetString(Global.LocalizedStrings.Format_RecurringInterval, Global.FilePaths.LocalSharedResourceFile), productVariant.RecurringInterval == 1 ? "" : (object)productVariant.RecurringInterval, Localization.GetString(productVariant.RecurringIntervalType.ToString(), Global.FilePaths.LocalRecurringIntervalTypeResourceFile));
                    }

                    row = dataTable.Select("_ProductAttributeDefinitionID = " + (int)InternalProductAttributeDefinitionID.SalePrice).FirstOrDefault();

                    // Sale price is shown only when a promotion price exists and the product shows
                    // prices. The cell is seeded with "-" and the formatted price, recurring
                    // suffix and a line break are appended to it.
                    if (productVariant.CombinedPromotionPrice != null && product.ShowPrice)
                    {
                        row["_Product" + column + "_URL"] = "-";

                        // In tax display mode the currency is formatted from both the net and the
                        // with-tax value; otherwise only the net value is used.
                        row["_Product" + column + "_URL"] = (string)row["_Product" + column + "_URL"] 
                            + (Configuration.GeneralPriceDisplayMode == (int)PriceDisplayMode.Tax ? CurrencyController.Instance.FormatCurrency(PortalId, productVariant.CombinedPromotionPrice.Value, productVariant.CombinedPromotionPriceWithTax.Value) : CurrencyController.Instance.FormatCurrency(PortalId, productVariant.CombinedPromotionPrice.Value)) 
                            + recurringDescription + "<br/>";
                    }
                    
                    row = dataTable.Select("_ProductAttributeDefinitionID = " + (int)InternalProductAttributeDefinitionID.MSRP).FirstOrDefault();

                    // MSRP is written only when the variant has one and the product shows it,
                    // formatted the same way as the sale price with the recurring suffix.
                    if (productVariant.CombinedMSRP != null && product.ShowMSRP)
                    {
                        row["_Product" + column + "_URL"] = (Configuration.GeneralPriceDisplayMode == (int)PriceDisplayMode.Tax ? CurrencyController.Instance.FormatCurrency(PortalId, productVariant.CombinedMSRP.Value, productVariant.CombinedMSRPWithTax.Value) : CurrencyController.Instance.FormatCurrency(PortalId, productVariant.CombinedMSRP.Value)) 
                            + recurringDescription;
                    }

                    // When the product hides prices, the Price row is not looked up or written and
                    // its cell stays empty.
                    if (product.ShowPrice)
                    {
                        row = dataTable.Select("_ProductAttributeDefinitionID = " + (int)InternalProductAttributeDefinitionID.Price).FirstOrDefault();

                        // The regular price is wrapped in a strike tag, and a red font tag is
                        // opened only when a promotion price exists.
                        row["_Product" + column + "_URL"] = "<strike>" + (productVariant.CombinedPromotionPrice != null ? "<font color=red>" : "") + (Configuration.GeneralPriceDisplayMode == (int)PriceDisplayMode.Tax ? CurrencyController.Instance.FormatCurrency(PortalId, productVariant.CombinedPrice, productVariant.CombinedPriceWithTax) : CurrencyController.Instance.FormatCurrency(PortalId, productVariant.CombinedPrice));
                        row["_Product" + column + "_URL"] = (string)row["_Product" + column + "_URL"] + recurringDescription;
                        row["_Product" + column + "_URL"] = (string)row["_Product" + column + "_URL"] + "</font></strike><br/>";
                    }

                    row = dataTable.Select("_ProductAttributeDefinitionID = " + (int)InternalProductAttributeDefinitionID.Savings).FirstOrDefault();

                    // Savings are shown only when positive and the product shows them. The
                    // percentage is multiplied by 100 and rounded up, so 0.125 is displayed as
                    // 13%.
                    if (productVariant.CombinedSavings > 0 && product.ShowSavings)
                    {
                        row["_Product" + column + "_URL"] = "-";

                        row["_Product" + column + "_URL"] = Configuration.GeneralPriceDisplayMode == (int)PriceDisplayMode.Tax ? (string)row["_Product" + column + "_URL"] + CurrencyController.Instance.FormatCurrency(PortalId, productVariant.CombinedSavingsWithTax) + " (" + System.Math.Ceiling(productVariant.CombinedPercentSavingsWithTax * 100) + "%)" : (string)row["_Product" + column + "_URL"] + CurrencyController.Instance.FormatCurrency(PortalId, productVariant.CombinedSavings) + " (" + System.Math.Ceiling(productVariant.CombinedPercentSavings * 100) + "%)";

                        row["_Product" + column + "_URL"] = (string)row["_Product" + column + "_URL"] + "<br/>";
                    }
                    
                    // Both the setting and the product flag must be on for the SKU to appear.
                    if (Configuration.ProductComparisonSkuShow && product.ShowSKU)
                    {
                        row = dataTable.Select("_ProductAttributeDefinitionID = " + (int)InternalProductAttributeDefinitionID.Sku).FirstOrDefault();

                        row["_Product" + column + "_URL"] = productVariant.SKU;
                    }

                    row = dataTable.Select("_ProductAttributeDefinitionID = " + (int)InternalProductAttributeDefinitionID.Manufacturer).FirstOrDefault();

                    // ManufacturerID is nullable; without it the manufacturer cell stays empty.
                    if (productVariant.ManufacturerID != null)
                    {
                        row["_Product" + column + "_URL"] = ContentLocale.GetValue(manufacturerController.GetManufacturer(productVariant.ManufacturerID.Value).Name);
                    }

                    // Variant-level attribute views are used when any exist; only when there are
                    // none do the product-level views apply, so the two sets are never merged.
                    var attributeViews = productAttributeController.GetProductAttributeViewsByProductVariant(productVariant.ProductVariantID).ToList();
                    if (attributeViews.Count == 0)
                    {
                        attributeViews = productAttributeController.GetProductAttributeViewsByProduct(product.ProductID).ToList();
                    }

                    var productAttributeDefinitionSelectionController = new ProductAttributeDefinitionSelectionController();
                    // Loads, in one call, the selection options of every distinct selection-type
                    // definition among this product's views; the selection branch below looks up
                    // options in this list.
                    var productAttributeDefinitionSelections = productAttributeDefinitionSelectionController.GetProductAttributeDefinitionSelections(attributeViews.Where(c => c.ProductAttributeDefinition.ProductAttributeType == (int)ProductAttributeType.Selection).Select(c => c.ProductAttributeDefinition.ProductAttributeDefinitionID).Distinct().ToList()).ToList();

                    foreach (var attributeView in attributeViews)
                    {
                        // Only definitions flagged comparable get a row; the others are ignored
                        // for every product.
                        if (attributeView.ProductAttributeDefinition.Comparable)
                        {
                            DataRow attributeRow = null;
                            // Looks for a row already created for this definition, skipping rows
                            // whose ID is null, so that products share one row per definition and
                            // each fills its own column.
                            foreach (DataRow attributeDataRow in dataTable.Rows)
                            {
                                if (attributeDataRow["_ProductAttributeDefinitionID"] != DBNull.Value &&   (int)attributeDataRow["_ProductAttributeDefinitionID"] == attributeView.ProductAttributeDefinition.ProductAttributeDefinitionID)
                                {
                                    attributeRow = attributeDataRow;
                                    break;
                                }
                            }

                            // The first product that has a definition creates its row; later
                            // products reuse it.
                            if (attributeRow == null)
                            {
                                attributeRow = dataTable.NewRow();
                    
                                // Attributes without a group sort and group with the fixed rows;
                                // grouped attributes take the group's DisplayOrder as sort key and
                                // its localized name as group text.
                                if (attributeView.ProductAttributeGroup == null)
                                {
                                    attributeRow["_ImportID"] = -100000;
                                    attributeRow["_DisplayOrder"] = "";
                                }
                                else
                                {
                                    attributeRow["_ImportID"] = attributeView.ProductAttributeGroup.DisplayOrder;
                                    attributeRow["_DisplayOrder"] = ContentLocale.GetValue(attributeView.ProductAttributeGroup.Name);
                                }

                                attributeRow["_ImageUrl"] = attributeView.ProductAttributeDefinition.DisplayOrder;
                                attributeRow["_ProductAttributeDefinitionID"] = attributeView.ProductAttributeDefinition.ProductAttributeDefinitionID;
                                // The label is the localized definition name followed by the
                                // localized colon string.
                                attributeRow["_Label"] = ContentLocale.GetValue(attributeView.ProductAttributeDefinition.Name) + Localization.GetString("ColonChar.Text", LocalResourceFile);
                                attributeRow["_Help"] = ContentLocale.GetValue(attributeView.ProductAttributeDefinition.HelpText);

                                dataTable.Rows.Add(attributeRow);
                            }

                            // Each type branch writes a value only when the matching typed value
                            // is present; otherwise the cell stays as it was.
                            if (attributeView.ProductAttributeDefinition.ProductAttributeType == (int)ProductAttributeType.Boolean
                                && attributeView.ProductAttribute.BooleanValue != null)
                            {
                                if ((bool)attributeView.ProductAttribute.BooleanValue)
                                {
                                    // True and false texts come from the shared resources, since
                                    // no resource file is passed.
                                    attributeRow["_Product" + column + "_URL"] = Localization.GetString("True.Text");
                                }
                                else
                                {
                                    attributeRow["_Product" + column + "_URL"] = Localization.GetString("False.Text");
                                }
                            }
                            else if (attributeView.ProductAttributeDefinition.ProductAttributeType == (int)ProductAttributeType.Decimal
                                && attributeView.ProductAttribute.DecimalValue != null)
                            {
                                // Up to four decimals are kept with no trailing zeros: 2.5000
                                // shows as "2.5", 3 as "3" and 0.5 as "0.5".
                                attributeRow["_Product" + column + "_URL"] = ((decimal)attributeView.ProductAttribute.DecimalValue).ToString("#0.####");
                            }
                            else if (attributeView.ProductAttributeDefinition.ProductAttributeType == (int)ProductAttributeType.Integer
                                && attributeView.ProductAttribute.IntegerValue != null)
                            {
                                attributeRow["_Product" + column + "_URL"] = ((int)attributeView.ProductAttribute.IntegerValue).ToString();
                            }
                            else if (attributeView.ProductAttributeDefinition.ProductAttributeType == (int)ProductAttributeType.Selection
                                && !string.IsNullOrEmpty(attributeView.ProductAttribute.SelectionValue))
                            {
                                // SelectionValue holds option IDs separated by '|'; for "|4|7|"
                                // the empty tokens are skipped and options 4 and 7 are looked up.
                                var startIndexArry = attributeView.ProductAttribute.SelectionValue.Split('|');
                                foreach (var token in startIndexArry)
                                {
                                    if (token != "")
                                    {
                                        // A token that is not a number makes int.Parse throw; an
                                        // ID with no matching option is skipped.
                                        var productAttributeDefinitionSelection = productAttributeDefinitionSelections.Where(p => p.ProductAttributeDefinitionSelectionID == int.Parse(token)).FirstOrDefault();
                            
                                        if (productAttributeDefinitionSelection != null)
                                        {
                                            // A new row's cell holds DBNull, whose text is empty,
                                            // so the first option is written without a separator
                                            // and later ones are joined with " | ".
                                            if (attributeRow["_Product" + column + "_URL"].ToString() != "")
                                            {
                                                attributeRow["_Product" + column + "_URL"] = attributeRow["_Product" + column + "_URL"] + " | ";
                                            }
                                
                                            attributeRow["_Product" + column + "_URL"] = attributeRow["_Product" + column + "_URL"] + ContentLocale.GetValue(productAttributeDefinitionSelection.Text);
                                        }
                                    }
                                }
                            }
                            else if (attributeView.ProductAttributeDefinition.ProductAttributeType == (int)ProductAttributeType.String
                                && attributeView.ProductAttribute.StringValue != null)
                            {
                                // String values are localized through ContentLocale before
                                // display.
                                attributeRow["_Product" + column + "_URL"] = ContentLocale.GetValue(attributeView.ProductAttribute.StringValue);
                            }                            
                        }
                    }
                }
                
                // The sort uses only the integer _ImportID, so fixed rows and ungrouped attributes
                // share the key -100000.
                dataTable.DefaultView.Sort = "_ImportID";
                
                // ToTable copies the rows in sorted order, and the copy becomes the grid's data
                // source.
                dataTable = dataTable.DefaultView.ToTable();
                
                // Hides the grid columns beyond the list length. Index 0 is skipped by the + 1, so
                // with 3 items Columns[4] through Columns[8] are hidden and indexes 0 to 3 stay
                // visible.
                for (int i = productComparisonList.Count; i < MaxColumns; i++)
                {
                    ProductComparisonDnnGrid.MasterTableView.Columns[i + 1].Visible = false;
                }

                // Groups the grid rows by the _DisplayOrder text, using the same field for
                // selection and grouping.
                var groupByExpression = new GridGroupByExpression();
                GridGroupByField groupByField = new GridGroupByField();
                groupByField.FieldName = "_DisplayOrder";
                groupByField.FieldAlias = "Grouped By _DisplayOrder";
                // An empty separator keeps the group header to the value itself; the item binding
                // below also sets the header cell text directly.
                groupByField.HeaderValueSeparator = "";
                groupByExpression.SelectFields.Add(groupByField);
                groupByExpression.GroupByFields.Add(groupByField);
                ProductComparisonDnnGrid.MasterTableView.GroupByExpressions.Add(groupByExpression);
                                
                ProductComparisonDnnGrid.DataSource = dataTable;
                ProductComparisonDnnGrid.DataBind();

                // A non-empty list shows the grid and hides the empty-list label; the else branch
                // does the reverse.
                ProductComparisonDnnGrid.Visible = true;
                MissingProductComparisonLabel.Visible = false;
            }
            else
            {
                ProductComparisonDnnGrid.Visible = false;
                MissingProductComparisonLabel.Visible = true;
            }
        }
        
        /// <summary>
        /// Handles three kinds of grid item: the header gets the per-column remove and view wiring,
        /// group headers get their text, and data cells get rating controls in place of rating
        /// markers.
        /// </summary>
        protected void ProductComparisonDnnGrid_ItemDataBound(object sender, GridItemEventArgs e)
        {
            if (e.Item is GridHeaderItem)
            {
                var gridHeaderItem = (GridHeaderItem)e.Item;

                // Each column present in productColumnMap gets its remove button set to call
                // RemoveProductComparison with that variant ID and its view link set to "#" plus
                // the ID; columns with no mapped variant are left unchanged.
                if (productColumnMap.ContainsKey(1))
                {
                    ((ImageButton)gridHeaderItem.FindControl(@"ProductComparison_RemoveProductComparison1")).OnClientClick = "RemoveProductComparison(" + productColumnMap[1] + ");";
                    ((HyperLink)gridHeaderItem.FindControl(@"ProductComparison_ViewProduct1")).NavigateUrl = "#" + productColumnMap[1];

                }

                if (productColumnMap.ContainsKey(2))
                {
                    ((ImageButton)gridHeaderItem.FindControl(@"ProductComparison_RemoveProductComparison2")).OnClientClick = "RemoveProductComparison(" + productColumnMap[2] + ");";
                    ((HyperLink)gridHeaderItem.FindControl(@"ProductComparison_ViewProduct2")).NavigateUrl = "#" + productColumnMap[2];
                }

                if (productColumnMap.ContainsKey(3))
                {
                    ((ImageButton)gridHeaderItem.FindControl(@"ProductComparison_RemoveProductComparison3")).OnClientClick = "RemoveProductComparison(" + productColumnMap[3] + ");";
                    ((HyperLink)gridHeaderItem.FindControl(@"ProductComparison_ViewProduct3")).NavigateUrl = "#" + productColumnMap[3];
                }

                if (productColumnMap.ContainsKey(4))
                {
                    ((ImageButton)gridHeaderItem.FindControl(@"ProductComparison_RemoveProductComparison4")).OnClientClick = "RemoveProductComparison(" + productColumnMap[4] + ");";
                    ((HyperLink)gridHeaderItem.FindControl(@"ProductComparison_ViewProduct4")).NavigateUrl = "#" + productColumnMap[4];
                }

                if (productColumnMap.ContainsKey(5))
                {
                    ((ImageButton)gridHeaderItem.FindControl(@"ProductComparison_RemoveProductComparison5")).OnClientClick = "RemoveProductComparison(" + productColumnMap[5] + ");";
                    ((HyperLink)gridHeaderItem.FindControl(@"ProductComparison_ViewProduct5")).NavigateUrl = "#" + productColumnMap[5];
                }

                if (productColumnMap.ContainsKey(6))
                {
                    ((ImageButton)gridHeaderItem.FindControl(@"ProductComparison_RemoveProductComparison6")).OnClientClick = "RemoveProductComparison(" + productColumnMap[6] + ");";
                    ((HyperLink)gridHeaderItem.FindControl(@"ProductComparison_ViewProduct6")).NavigateUrl = "#" + productColumnMap[6];
                }

                if (productColumnMap.ContainsKey(7))
                {
                    ((ImageButton)gridHeaderItem.FindControl(@"ProductComparison_RemoveProductComparison7")).OnClientClick = "RemoveProductComparison(" + productColumnMap[7] + ");";
                    ((HyperLink)gridHeaderItem.FindControl(@"ProductComparison_ViewProduct7")).NavigateUrl = "#" + productColumnMap[7];
                }

                if (productColumnMap.ContainsKey(8))
                {
                    ((ImageButton)gridHeaderItem.FindControl(@"ProductComparison_RemoveProductComparison8")).OnClientClick = "RemoveProductComparison(" + productColumnMap[8] + ");";
                    ((HyperLink)gridHeaderItem.FindControl(@"ProductComparison_ViewProduct8")).NavigateUrl = "#" + productColumnMap[8];
                }
            }
            else if (e.Item is GridGroupHeaderItem)
            {
                // Sets the group header cell to the first value of its bound row as plain text.
                GridGroupHeaderItem item = (GridGroupHeaderItem)e.Item;
                DataRowView dataRowView = ((DataRowView)e.Item.DataItem);
                item.DataCell.Text = dataRowView.Row.ItemArray[0].ToString();
            }
            else if (e.Item is GridDataItem)
            {
                var dataItem = (GridDataItem)e.Item;
                
                // Checks all eight product cells of each row, including hidden columns; cells
                // without the marker are left as they are.
                for (int i = 1; i <= MaxColumns; i++)
                {
                    TableCell tableCell = dataItem["Product" + i];
                    Literal literal = (Literal)tableCell.FindControl("_Product" + i);

                    // IndexOf equal to 0 means the text starts with the rating marker, as only the
                    // rating row's cells do.
                    if (literal.Text.IndexOf(RatingReplacementToken) == 0)
                    {
                        // The text after the marker, such as "4" from "__RATING__:4", is parsed as
                        // a decimal for the rating value.
                        decimal value = decimal.Parse(literal.Text.Replace(RatingReplacementToken, ""));

                        tableCell.Controls.Remove(literal);

                        // The literal is removed first so that the cell shows only the read-only
                        // rating control.
                        tableCell.Controls.Add(new DnnRating { ReadOnly = true, Value = value });
                    }
                }
            }
        }
        
        #endregion
    }
}
