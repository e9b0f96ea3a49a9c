/*
 * Renders a side-by-side product comparison grid for the product variant IDs kept in the session
 * for the current portal, and lets the shopper remove variants from that list from the browser. On
 * the first load, BuildProductComparison turns each valid variant into one value column of a
 * DataTable. The table's rows are fixed built-in attributes plus every comparable product
 * attribute, and the table is then sorted, grouped and bound to the grid. While binding,
 * ProductComparisonDnnGrid_ItemDataBound uses productColumnMap, filled during the build, to wire
 * each column's header link to RemoveProductComparison, and swaps rating marker text for rating
 * controls. The session list is the only state this control shares with the rest of the store.
 */
using static Fenrotor.Business.Fenrotor.SolmeTec.Global;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI.WebControls;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.Utilities;
using DotNetNuke.Web.UI.WebControls;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;
using Fenrotor.Dnn.SolmeTec.Portals._default;
using Telerik.Web.UI;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductComparison.Standard3
{
    /// <summary>
    /// Names the class for the ClientAPI control-method registration done in Page_Init; the header
    /// links call the method from script as Display.RemoveProductComparison.
    /// </summary>
    [ControlMethodClass("Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductComparison.Standard.Display")]
    public class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// Number of product value columns the table and grid support, matching ColumnValue1 to
        /// ColumnValue8, the eight header link buttons and the eight Value literals looked up while
        /// binding.
        /// </summary>
        private const int MaxColumns = 8;
        /// <summary>
        /// Prefix marking a cell as a rating rather than text. BuildProductComparison writes it
        /// followed by a whole number, for example "__RATING__:4", and ItemDataBound strips it,
        /// parses the rest as a decimal and shows a DnnRating instead.
        /// </summary>
        private const string RatingReplacementToken = "__RATING__:";

        public int GalleryImageWidth;
        /// <summary>
        /// Tab used for product links when a product has no ProductDetailUrl of its own; set in
        /// Page_Init, which runs before Page_Load builds the table.
        /// </summary>
        private int productDetailTabID;
        /// <summary>
        /// Maps the 1-based column number to the product variant ID shown in that column. Filled
        /// only by BuildProductComparison and read while the grid binds, so it stays empty on
        /// postbacks, where the build does not run.
        /// </summary>
        private Dictionary<int, int> productColumnMap = new Dictionary<int, int>();

        protected Label MissingProductComparisonLabel;
        protected DnnGrid ProductComparisonDnnGrid;

        private void Page_Init(object sender, EventArgs e)
        {
            // Registers the [ControlMethod] members so client script can call
            // RemoveProductComparison.
            ClientAPI.RegisterControlMethods(this);

            ModuleController controller = new ModuleController();
            // Looks up the localized tab that hosts the product detail module for this portal,
            // used as the default link target for products.
            productDetailTabID = Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.ProductDetail, true);
            // Points resource lookups at this control's own file name: with no ID the file name is
            // appended, otherwise the ID inside the path is replaced by it. For example, if the
            // virtual path ends in "Display.ascx", "Display.ascx" is what gets appended or
            // substituted.
            LocalResourceFile = (ID == null)
                ? LocalResourceFile + System.IO.Path.GetFileName(AppRelativeVirtualPath)
                : LocalResourceFile.Replace(ID, System.IO.Path.GetFileName(AppRelativeVirtualPath));
        }

        /// <summary>
        /// Called from the browser through ClientAPI, not on postback. Removes the variant from the
        /// session list for this portal and stores the list back; List.Remove drops only the first
        /// match, and an ID not in the list or a missing list leaves the session unchanged. The
        /// grid itself is not rebuilt here.
        /// </summary>
        [ControlMethod]
        public void RemoveProductComparison(int productVariantID)
        {
            List<int> productComparisonList = (List<int>)SessionStore.GetValue(Global.SessionKeys.ProductComparisonList + PortalId);
            if (productComparisonList != null)
            {
                productComparisonList.Remove(productVariantID);
                SessionStore.SetValue(Global.SessionKeys.ProductComparisonList + PortalId, productComparisonList);
            }
        }

        private void Page_Load(object sender, EventArgs e)
        {
            // Building only on the first request keeps the grid from being rebuilt on postback,
            // which is also why productColumnMap is filled only on that first request.
            if (!IsPostBack)
            {
                BuildProductComparison();
            }
        }

        /// <summary>
        /// Builds one DataTable row per attribute and one column per product. The fixed rows are
        /// added first, then each valid variant fills its column in order, adding rows for
        /// comparable attributes the first time any product has them. The table is then sorted,
        /// unused grid columns are hidden, and the grid is grouped by attribute group and bound; an
        /// empty list shows the missing-comparison label instead.
        /// </summary>
        private void BuildProductComparison()
        {
            DataTable dataTable = new DataTable();
            // The six descriptor columns hold the group and definition names, their display orders
            // and the definition ID used to find a row; ColumnValue1 to ColumnValue8 hold one
            // product each as HTML or plain text.
            dataTable.Columns.Add("ProductAttributeGroupName");
            dataTable.Columns.Add("ProductAttributeGroupDisplayOrder", typeof(int));
            dataTable.Columns.Add("ProductAttributeDefinitionID", typeof(int));
            dataTable.Columns.Add("ProductAttributeDefinitionDisplayOrder", typeof(int));
            dataTable.Columns.Add("ProductAttributeDefinitionName");
            dataTable.Columns.Add("ProductAttributeDefinitionHelpText");
            dataTable.Columns.Add("ColumnValue1");
            dataTable.Columns.Add("ColumnValue2");
            dataTable.Columns.Add("ColumnValue3");
            dataTable.Columns.Add("ColumnValue4");
            dataTable.Columns.Add("ColumnValue5");
            dataTable.Columns.Add("ColumnValue6");
            dataTable.Columns.Add("ColumnValue7");
            dataTable.Columns.Add("ColumnValue8");

            // A missing session entry is treated as an empty list, which leads to the else branch
            // that hides the grid.
            List<int> productComparisonList = (List<int>)SessionStore.GetValue(Global.SessionKeys.ProductComparisonList + PortalId) ?? new List<int>();
            if (productComparisonList.Count > 0)
            {
                // Built-in rows all share group order -100000 with an empty group name, and their
                // definition orders run from -100010 for the gallery to -100002 for the
                // manufacturer. After sorting they therefore appear as gallery, name, rating, sale
                // price, price, MSRP, savings, SKU, manufacturer.
                DataRow dataRow = dataTable.NewRow();
                dataRow["ProductAttributeGroupDisplayOrder"] = -100000;
                dataRow["ProductAttributeGroupName"] = "";
                dataRow["ProductAttributeDefinitionID"] = InternalProductAttributeDefinitionID.Gallery;
                dataRow["ProductAttributeDefinitionDisplayOrder"] = -100010;
                dataRow["ProductAttributeDefinitionName"] = (Localization.GetString("Format_ProductAttributeAsHeader", LocalResourceFile));
                dataTable.Rows.Add(dataRow);

                dataRow = dataTable.NewRow();
                dataRow["ProductAttributeGroupDisplayOrder"] = -100000;
                dataRow["ProductAttributeGroupName"] = "";
                dataRow["ProductAttributeDefinitionID"] = InternalProductAttributeDefinitionID.ProductName;
                dataRow["ProductAttributeDefinitionDisplayOrder"] = -100009;
                dataRow["ProductAttributeDefinitionName"] = (Localization.GetString("ProductName", LocalResourceFile));
                dataRow["ProductAttributeDefinitionHelpText"] = (Localization.GetString("Format_ProductAttributeAsLink", LocalResourceFile));
                dataTable.Rows.Add(dataRow);

                dataRow = dataTable.NewRow();
                dataRow["ProductAttributeGroupDisplayOrder"] = -100000;
                dataRow["ProductAttributeGroupName"] = "";
                dataRow["ProductAttributeDefinitionID"] = InternalProductAttributeDefinitionID.OverallRating;
                dataRow["ProductAttributeDefinitionDisplayOrder"] = -100008;
                dataRow["ProductAttributeDefinitionName"] = (Localization.GetString("Format_OverallRating", LocalResourceFile));
                dataRow["ProductAttributeDefinitionHelpText"] = (Localization.GetString("Format_OverallRatingAsRating", LocalResourceFile));
                dataTable.Rows.Add(dataRow);

                dataRow = dataTable.NewRow();
                dataRow["ProductAttributeGroupDisplayOrder"] = -100000;
                dataRow["ProductAttributeGroupName"] = "";
                dataRow["ProductAttributeDefinitionID"] = InternalProductAttributeDefinitionID.SalePrice;
                dataRow["ProductAttributeDefinitionDisplayOrder"] = -100007;
                dataRow["ProductAttributeDefinitionName"] = (Localization.GetString("Format_SalePrice", LocalResourceFile));
                dataRow["ProductAttributeDefinitionHelpText"] = (Localization.GetString("Format_SalePriceText", LocalResourceFile));
                dataTable.Rows.Add(dataRow);

                dataRow = dataTable.NewRow();
                dataRow["ProductAttributeGroupDisplayOrder"] = -100000;
                dataRow["ProductAttributeGroupName"] = "";
                dataRow["ProductAttributeDefinitionID"] = InternalProductAttributeDefinitionID.Price;
                dataRow["ProductAttributeDefinitionDisplayOrder"] = -100006;
                dataRow["ProductAttributeDefinitionName"] = (Localization.GetString("Format_Price", LocalResourceFile));
                dataRow["ProductAttributeDefinitionHelpText"] = (Localization.GetString("Format_PriceText", LocalResourceFile));
                dataTable.Rows.Add(dataRow);

                dataRow = dataTable.NewRow();
                dataRow["ProductAttributeGroupDisplayOrder"] = -100000;
                dataRow["ProductAttributeGroupName"] = "";
                dataRow["ProductAttributeDefinitionID"] = InternalProductAttributeDefinitionID.MSRP;
                dataRow["ProductAttributeDefinitionDisplayOrder"] = -100005;
                dataRow["ProductAttributeDefinitionName"] = (Localization.GetString("Format_MSRP", LocalResourceFile));
                dataRow["ProductAttributeDefinitionHelpText"] = (Localization.GetString("Format_MSRPText", LocalResourceFile));
                dataTable.Rows.Add(dataRow);

                dataRow = dataTable.NewRow();
                dataRow["ProductAttributeGroupDisplayOrder"] = -100000;
                dataRow["ProductAttributeGroupName"] = "";
                dataRow["ProductAttributeDefinitionID"] = InternalProductAttributeDefinitionID.Savings;
                dataRow["ProductAttributeDefinitionDisplayOrder"] = -100004;
                dataRow["ProductAttributeDefinitionName"] = (Localization.GetString("Format_Savings", LocalResourceFile));
                dataRow["ProductAttributeDefinitionHelpText"] = (Localization.GetString("Format_SavingsText", LocalResourceFile));
                dataTable.Rows.Add(dataRow);

                // The SKU row exists only when this setting is on; the SKU fill further down
                // checks the same setting, so it only looks up this row when it was added.
                if (Configuration.ProductComparisonSkuShow)
                {
                    dataRow = dataTable.NewRow();
                    dataRow["ProductAttributeGroupDisplayOrder"] = -100000;
                    dataRow["ProductAttributeGroupName"] = "";
                    dataRow["ProductAttributeDefinitionID"] = InternalProductAttributeDefinitionID.Sku;
                    dataRow["ProductAttributeDefinitionDisplayOrder"] = -100003;
                    dataRow["ProductAttributeDefinitionName"] = (Localization.GetString("Format_Sku", LocalResourceFile));
                    dataRow["ProductAttributeDefinitionHelpText"] = (Localization.GetString("Format_SkuAsText", LocalResourceFile));
                    dataTable.Rows.Add(dataRow);
                }

                dataRow = dataTable.NewRow();
                dataRow["ProductAttributeGroupDisplayOrder"] = -100000;
                dataRow["ProductAttributeGroupName"] = "";
                dataRow["ProductAttributeDefinitionID"] = InternalProductAttributeDefinitionID.Manufacturer;
                dataRow["ProductAttributeDefinitionDisplayOrder"] = -100002;
                dataRow["ProductAttributeDefinitionName"] = (Localization.GetString("Format_ManufacturerName", LocalResourceFile));
                dataRow["ProductAttributeDefinitionHelpText"] = (Localization.GetString("Format_ManufacturerNameAsLink", LocalResourceFile));
                dataTable.Rows.Add(dataRow);

                ProductController productController = new ProductController();
                ProductVariantController productVariantController = new ProductVariantController();
                ProductAttributeController productAttributeController = new ProductAttributeController();
                GalleryController galleryController = new GalleryController();
                SalesPromotionController salesPromotionController = new SalesPromotionController();
                ManufacturerController manufacturerController = new ManufacturerController();
                TaxClassController taxClassController = new TaxClassController();
                string defaultCountryCode = Global.GetDefaultCountry(PortalId).IsoAlpha2Code;

                // Counts only products that pass the checks below, so a skipped variant leaves no
                // empty column; the first shown product goes to ColumnValue1.
                int productColumnIndex = 0;
                foreach (int productVariantID in productComparisonList)
                {
                    ProductVariant variant = productVariantController.GetProductVariant(productVariantID);
                    // Variants that are deleted, unpublished or belong to another portal are
                    // skipped without taking a column; the product is checked the same way next.
                    if (variant.Deleted || !variant.Published || variant.PortalID != PortalId)
                    {
                        continue;
                    }

                    Product product = productController.GetProduct(variant.ProductID);
                    if (product.Deleted || !product.Published || product.PortalID != PortalId)
                    {
                        continue;
                    }

                    productColumnIndex++;
                    // Records which variant owns this column so the header remove link for the
                    // column can pass its ID.
                    productColumnMap[productColumnIndex] = productVariantID;

                    List<string> parameters = new List<string>();
                    // The product query value is built from the product ID and its URL name,
                    // falling back to the product name when the URL name is empty; the variant
                    // value uses the variant's localized URL name or its default.
                    parameters.Add(Global.QueryStringKeys.ProductID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(), (string.IsNullOrEmpty(product.UrlName.GetValue()) ? product.Name.GetValue() : product.UrlName.GetValue()))));
                    parameters.Add(Global.QueryStringKeys.ProductVariantID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(variant.ProductVariantID.ToString(), variant.GetLocalizedUrlNameOrDefault())));

                    // A product with no ProductDetailUrl links to the default detail tab;
                    // otherwise ProductDetailUrl is parsed as a tab ID and localized, so a
                    // non-numeric value makes int.Parse throw.
                    string productDetailTabUrl = DotNetNuke.Common.Globals.NavigateURL(string.IsNullOrEmpty(product.ProductDetailUrl) ? productDetailTabID : Util.GetLocalizedTabID(int.Parse(product.ProductDetailUrl), PortalId), null, parameters.ToArray());

                    // Prefers the variant's default large gallery image and falls back to the
                    // product's; if neither exists the gallery cell for this column stays empty.
                    Gallery gallery = galleryController.GetDefaultGalleryByProductVariant(variant.ProductVariantID, GalleryFormatType.Large);
                    if (gallery == null)
                    {
                        gallery = galleryController.GetDefaultGalleryByProduct(product.ProductID, GalleryFormatType.Large);
                    }
                    // Each built-in row is found by filtering on its negative internal ID, for
                    // example "ProductAttributeDefinitionID = -1001" for the gallery row.
                    dataRow = dataTable.Select("ProductAttributeDefinitionID = " + (int)InternalProductAttributeDefinitionID.Gallery).FirstOrDefault();
                    if (gallery != null)
                    {
                        // Wraps the image in a link to the product page; the image is served by
                        // the module's image handler with the portal ID and the gallery media file
                        // as query values.
                        dataRow["ColumnValue" + productColumnIndex] = "<a href=\"" + HttpUtility.HtmlEncode(productDetailTabUrl) + "\"><img alt=\"image\" src=\"" + ResolveUrl("~/DesktopModules/Fenrotor.SolmeTec/HttpImageHandler.ashx?s=") + PortalId + "&l=True&f=" + gallery.MediaFile.GetValue() + "\"/></a>";
                    }

                    dataRow = dataTable.Select("ProductAttributeDefinitionID = " + (int)InternalProductAttributeDefinitionID.ProductName).FirstOrDefault();
                    // Link text is the product name, followed by a comma and the variant name when
                    // the variant has one, for example "Chair, Red".
                    dataRow["ColumnValue" + productColumnIndex] = "<a href=\"" + HttpUtility.HtmlEncode(productDetailTabUrl) + "\">" + product.Name.GetValue() + (string.IsNullOrEmpty(variant.Name.GetValue()) ? "" : ", " + variant.Name.GetValue()) + "</a>";

                    // The average is fetched for every product but written only when reviews are
                    // active and the product allows them; the cell then holds the rating marker
                    // followed by the rounded number for the grid to replace.
                    double overallRating = new ProductReviewController().GetProductAverageOverallRating(product.ProductID);
                    dataRow = dataTable.Select("ProductAttributeDefinitionID = " + (int)InternalProductAttributeDefinitionID.OverallRating).FirstOrDefault();
                    if (Configuration.ProductReviewsActive && product.AllowProductReview)
                    {
                        // System.Math.Round uses banker's rounding here: 3.5 becomes 4 but 4.5 becomes 4.
                        // The result is always whole, so the later decimal.Parse never meets a
                        // decimal separator.
                        dataRow["ColumnValue" + productColumnIndex] = RatingReplacementToken + System.Math.Round(overallRating);
                    }

                    // The delegate inside the tax block below uses these locals for the controller
                    // and the country code.
                    TaxClassController _taxClassController = taxClassController;
                    string _defaultCountryCode = defaultCountryCode;
                    // Collects parts from the variant's active components, keeping only those that
                    // are not deleted, are selected and have a positive default quantity. These
                    // are passed to variant.Combine before any Combined value is read below.
                    IEnumerable<ProductPart> productParts = variant.ActiveProductComponents.SelectMany(c => c.ProductParts);
                    List<ProductPart> activeProductParts = productParts.Where(c => !c.Deleted && c.Selected && c.DefaultQuantity > 0).ToList();
                    variant.Combine(activeProductParts);

                    // Calculates the variant at its default quantity, then each active part at its
                    // own quantity multiplied by that default; a part quantity of 2 with a variant
                    // default of 3 is calculated at 6.
                    CartController.Instance.CalculateProduct(variant, default(ProductPart), variant.DefaultQuantity, default(DateTime?), default(DateTime?), default(System.Xml.Linq.XElement), UserInfo, Request.UserHostAddress, PortalId);
                    activeProductParts.ForEach(
                        delegate(ProductPart productPart) {
                            CartController.Instance.CalculateProduct(productPart.ProductVariant, productPart, productPart.Quantity * variant.DefaultQuantity, default(DateTime?), default(DateTime?), default(System.Xml.Linq.XElement), UserInfo, Request.UserHostAddress, PortalId);
                        }
                    );

                    // Tax is estimated only in the display mode that shows prices with and without
                    // tax, first for the product and then once per distinct combined variant; only
                    // that mode formats the WithTax values below.
                    if (Configuration.GeneralPriceDisplayMode == (int)TaxDisplayModeType.PriceWithTaxPriceWithoutTaxText)
                    {
                        taxClassController.EstimateProductTax(product, variant, default(DateTime?), default(DateTime?), null, PortalId, defaultCountryCode, UserInfo, SalesOrderOriginType.Website);
                        variant.CombinedProductVariants.Distinct().ToList().ForEach(
                            delegate(ProductVariant combinedVariant) {
                                _taxClassController.EstimateProductTax(combinedVariant.Product, combinedVariant, default(DateTime?), default(DateTime?), null, PortalId, _defaultCountryCode, UserInfo, SalesOrderOriginType.Website);
                            }
                        );
                    }

                    string recurringIntervalText = "";
                    // No interval gives an empty suffix. Otherwise the shared format receives an
                    // empty count for an interval of 1, the number itself above 1, and the
                    // localized interval type; the object cast lets the conditional mix a string
                    // and an int.
                    if (variant.RecurringInterval == 0)
                    {
                        recurringIntervalText = "";
                    }
                    else
                    {
                        recurringIntervalText = string.Format(Localization.GetString(Global.LocalizedStrings.Format_RecurringInterval, Global.FilePaths.LocalSharedResourceFile), variant.RecurringInterval == 1 ? "" : (object)variant.RecurringInterval, Localization.GetString(variant.RecurringIntervalType.ToString(), Global.FilePaths.LocalRecurringIntervalTypeResourceFile));
                    }

                    // A non-empty price text replaces the formatted price in the price column and
                    // suppresses the sale price and savings cells.
                    string priceText = variant.PriceText.GetValue();

                    dataRow = dataTable.Select("ProductAttributeDefinitionID = " + (int)InternalProductAttributeDefinitionID.SalePrice).FirstOrDefault();
                    // A sale price is shown only when a combined promotion price exists, there is
                    // no price text and the product shows prices; in the with-and-without-tax mode
                    // FormatCurrency receives both amounts, otherwise only the net one.
                    if (variant.CombinedPromotionPrice != default(decimal?) && String.IsNullOrEmpty(priceText) && product.ShowPrice)
                    {
                        dataRow["ColumnValue" + productColumnIndex] = "True";
                        dataRow["ColumnValue" + productColumnIndex] = dataRow["ColumnValue" + productColumnIndex] + (Configuration.GeneralPriceDisplayMode == (int)TaxDisplayModeType.PriceWithTaxPriceWithoutTaxText ? CurrencyController.Instance.FormatCurrency(PortalId, variant.CombinedPromotionPrice, variant.CombinedPromotionPriceWithTax) : CurrencyController.Instance.FormatCurrency(PortalId, variant.CombinedPromotionPrice));
                        dataRow["ColumnValue" + productColumnIndex] = dataRow["ColumnValue" + productColumnIndex] + recurringIntervalText;
                        dataRow["ColumnValue" + productColumnIndex] = dataRow["ColumnValue" + productColumnIndex] + "</s>";
                    }

                    dataRow = dataTable.Select("ProductAttributeDefinitionID = " + (int)InternalProductAttributeDefinitionID.MSRP).FirstOrDefault();
                    // MSRP is shown only when a combined MSRP exists and the product shows it; the
                    // with-tax mode passes both the MSRP and its with-tax value.
                    if (variant.CombinedMSRP != default(decimal?) && product.ShowMSRP)
                    {
                        dataRow["ColumnValue" + productColumnIndex] = "True";
                        dataRow["ColumnValue" + productColumnIndex] = dataRow["ColumnValue" + productColumnIndex] + (Configuration.GeneralPriceDisplayMode == (int)TaxDisplayModeType.PriceWithTaxPriceWithoutTaxText ? CurrencyController.Instance.FormatCurrency(PortalId, variant.CombinedMSRP.Value, variant.CombinedMSRPWithTax.Value) : CurrencyController.Instance.FormatCurrency(PortalId, variant.CombinedMSRP.Value));
                        dataRow["ColumnValue" + productColumnIndex] = dataRow["ColumnValue" + productColumnIndex] + recurringIntervalText;
                        dataRow["ColumnValue" + productColumnIndex] = dataRow["ColumnValue" + productColumnIndex] + "</s>";
                    }

                    dataRow = dataTable.Select("ProductAttributeDefinitionID = " + (int)InternalProductAttributeDefinitionID.Price).FirstOrDefault();
                    if (product.ShowPrice)
                    {
                        // With no price text the combined price is formatted with the recurring
                        // suffix, and a strike tag is opened when a promotion price exists so the
                        // regular price appears crossed out beside the sale price.
                        if (String.IsNullOrEmpty(priceText))
                        {
                            dataRow["ColumnValue" + productColumnIndex] = "<s>" + (variant.CombinedPromotionPrice != default(decimal?) ? "<strike>" : "");
                            dataRow["ColumnValue" + productColumnIndex] = dataRow["ColumnValue" + productColumnIndex] + (Configuration.GeneralPriceDisplayMode == (int)TaxDisplayModeType.PriceWithTaxPriceWithoutTaxText ? CurrencyController.Instance.FormatCurrency(PortalId, variant.CombinedPrice, variant.CombinedPriceWithTax) : CurrencyController.Instance.FormatCurrency(PortalId, variant.CombinedPrice));
                            dataRow["ColumnValue" + productColumnIndex] = dataRow["ColumnValue" + productColumnIndex] + recurringIntervalText;
                            dataRow["ColumnValue" + productColumnIndex] = dataRow["ColumnValue" + productColumnIndex] + "</s>";
                        }
                        else
                        {
                            // Price text, when set, is shown as it is in place of any formatted
                            // amount.
                            dataRow["ColumnValue" + productColumnIndex] = "<s>";
                            dataRow["ColumnValue" + productColumnIndex] = dataRow["ColumnValue" + productColumnIndex] + priceText;
                            dataRow["ColumnValue" + productColumnIndex] = dataRow["ColumnValue" + productColumnIndex] + "</s>";
                        }
                    }

                    // The savings row is looked up and filled only for products that show savings.
                    if (product.ShowSavings)
                    {
                        dataRow = dataTable.Select("ProductAttributeDefinitionID = " + (int)InternalProductAttributeDefinitionID.Savings).FirstOrDefault();
                        // Savings need a positive combined amount and no price text. The
                        // percentage is rounded up to a whole number: a fraction of 0.123 becomes
                        // 12.3 and then 13%. The with-tax mode uses the with-tax amount and
                        // percentage.
                        if (variant.CombinedSavings > 0 && String.IsNullOrEmpty(priceText))
                        {
                            dataRow["ColumnValue" + productColumnIndex] = "True";
                            dataRow["ColumnValue" + productColumnIndex] = (Configuration.GeneralPriceDisplayMode == (int)TaxDisplayModeType.PriceWithTaxPriceWithoutTaxText ? dataRow["ColumnValue" + productColumnIndex] + CurrencyController.Instance.FormatCurrency(PortalId, variant.CombinedSavingsWithTax) + " (" + System.Math.Ceiling(variant.CombinedPercentSavingsWithTax * 100) + "%)" : dataRow["ColumnValue" + productColumnIndex] + CurrencyController.Instance.FormatCurrency(PortalId, variant.CombinedSavings) + " (" + System.Math.Ceiling(variant.CombinedPercentSavings * 100) + "%)");
                            dataRow["ColumnValue" + productColumnIndex] = dataRow["ColumnValue" + productColumnIndex] + "</s>";
                        }
                    }

                    // The row exists only with the SKU setting on, and it is filled only for
                    // products that show their SKU.
                    if (Configuration.ProductComparisonSkuShow && product.ShowSKU)
                    {
                        dataRow = dataTable.Select("ProductAttributeDefinitionID = " + (int)InternalProductAttributeDefinitionID.Sku).FirstOrDefault();
                        dataRow["ColumnValue" + productColumnIndex] = variant.SKU;
                    }

                    dataRow = dataTable.Select("ProductAttributeDefinitionID = " + (int)InternalProductAttributeDefinitionID.Manufacturer).FirstOrDefault();
                    // The manufacturer name is loaded only when the variant has a manufacturer ID;
                    // otherwise the cell stays empty.
                    if (variant.ManufacturerID != default(int?))
                    {
                        dataRow["ColumnValue" + productColumnIndex] = manufacturerController.GetManufacturer((int)variant.ManufacturerID).Name.GetValue();
                    }

                    // Attribute values set on the variant are used when there are any; a variant
                    // with none falls back to the product's attribute values.
                    List<ProductAttributeView> productAttributeViews = productAttributeController.GetProductAttributeViewsByProductVariant((int)variant.ProductVariantID).ToList();
                    if (productAttributeViews.Count == 0)
                    {
                        productAttributeViews = productAttributeController.GetProductAttributeViewsByProduct(product.ProductID).ToList();
                    }

                    ProductAttributeDefinitionSelectionController productAttributeDefinitionSelectionController = new ProductAttributeDefinitionSelectionController();
                    // Loads the selection options for all selection-type definitions among these
                    // attributes in one call, each definition ID once, so the selection branch
                    // below can look options up in memory.
                    List<ProductAttributeDefinitionSelection> productAttributeDefinitionSelections = productAttributeDefinitionSelectionController.GetProductAttributeDefinitionSelections(productAttributeViews.Where(c => c.ProductAttributeDefinition.ProductAttributeType == (int)ProductAttributeType.Selection).Select(c => c.ProductAttributeDefinition.ProductAttributeDefinitionID).Distinct().ToList()).ToList();

                    foreach (ProductAttributeView productAttributeView in productAttributeViews)
                    {
                        // Only comparable definitions appear in the table.
                        if (productAttributeView.ProductAttributeDefinition.Comparable)
                        {
                            DataRow drPA = null;
                            // Scans the table for a row already holding this definition ID,
                            // skipping rows whose ID is null, so a definition shared by several
                            // products gets one row and each product fills its own column in it.
                            foreach (DataRow newDataRow in dataTable.Rows)
                            {
                                if (newDataRow["ProductAttributeDefinitionID"] != DBNull.Value && (int)newDataRow["ProductAttributeDefinitionID"] == productAttributeView.ProductAttributeDefinition.ProductAttributeDefinitionID)
                                {
                                    drPA = newDataRow;
                                    break;
                                }
                            }
                            // The first product that has this definition creates its row. A
                            // definition without a group joins the built-in group at order -100000
                            // with an empty name, and sorting then places it among the built-in
                            // rows by its definition order.
                            if (drPA == null)
                            {
                                drPA = dataTable.NewRow();
                                if (productAttributeView.ProductAttributeGroup == null)
                                {
                                    drPA["ProductAttributeGroupDisplayOrder"] = -100000;
                                    drPA["ProductAttributeGroupName"] = "";
                                }
                                else
                                {
                                    drPA["ProductAttributeGroupDisplayOrder"] = productAttributeView.ProductAttributeGroup.DisplayOrder;
                                    drPA["ProductAttributeGroupName"] = productAttributeView.ProductAttributeGroup.Name.GetValue();
                                }
                                drPA["ProductAttributeDefinitionDisplayOrder"] = productAttributeView.ProductAttributeDefinition.DisplayOrder;
                                drPA["ProductAttributeDefinitionID"] = productAttributeView.ProductAttributeDefinition.ProductAttributeDefinitionID;
                                // The localized colon suffix is appended to the definition name
                                // for display.
                                drPA["ProductAttributeDefinitionName"] = productAttributeView.ProductAttributeDefinition.Name.GetValue() + (Localization.GetString("ColonSuffix", LocalResourceFile));
                                drPA["ProductAttributeDefinitionHelpText"] = productAttributeView.ProductAttributeDefinition.HelpText.GetValue();
                                dataTable.Rows.Add(drPA);
                            }

                            // Each attribute type writes its own value form, and a null or empty
                            // value leaves the cell empty.
                            if (productAttributeView.ProductAttributeDefinition.ProductAttributeType == (int)ProductAttributeType.Boolean)
                            {
                                if (productAttributeView.ProductAttribute.BooleanValue != null)
                                {
                                    if ((bool)productAttributeView.ProductAttribute.BooleanValue)
                                    {
                                        // Boolean values are shown with the localized "True" or
                                        // "False" strings.
                                        drPA["ColumnValue" + productColumnIndex] = Localization.GetString("True");
                                    }
                                    else
                                    {
                                        drPA["ColumnValue" + productColumnIndex] = Localization.GetString("False");
                                    }
                                }
                            }
                            else if (productAttributeView.ProductAttributeDefinition.ProductAttributeType == (int)ProductAttributeType.Decimal)
                            {
                                if (productAttributeView.ProductAttribute.DecimalValue != null)
                                {
                                    // Decimals are shown with two places, for example 3.456 as
                                    // "3.46", using the current culture's decimal separator.
                                    drPA["ColumnValue" + productColumnIndex] = ((decimal)productAttributeView.ProductAttribute.DecimalValue).ToString("0.00");
                                }
                            }
                            else if (productAttributeView.ProductAttributeDefinition.ProductAttributeType == (int)ProductAttributeType.Integer)
                            {
                                if (productAttributeView.ProductAttribute.IntegerValue != null)
                                {
                                    drPA["ColumnValue" + productColumnIndex] = ((int)productAttributeView.ProductAttribute.IntegerValue).ToString();
                                }
                            }
                            else if (productAttributeView.ProductAttributeDefinition.ProductAttributeType == (int)ProductAttributeType.Selection)
                            {
                                if (!string.IsNullOrEmpty(productAttributeView.ProductAttribute.SelectionValue))
                                {
                                    // The stored value is a list of selection IDs separated by
                                    // '|', and empty pieces are skipped, so "|3|7|" yields 3 and
                                    // 7. Each ID is matched against the preloaded options,
                                    // unmatched IDs are ignored, and matched texts are joined with
                                    // ", " in stored order.
                                    string[] selections = productAttributeView.ProductAttribute.SelectionValue.Split('|');
                                    foreach (string token in selections)
                                    {
                                        if (token != "")
                                        {
                                            // int.Parse throws on a piece that is not a whole
                                            // number.
                                            ProductAttributeDefinitionSelection productAttributeDefinitionSelection = productAttributeDefinitionSelections.Where(p => p.ProductAttributeDefinitionSelectionID == int.Parse(token)).FirstOrDefault();
                                            if (productAttributeDefinitionSelection != null)
                                            {
                                                if (drPA["ColumnValue" + productColumnIndex].ToString() != "")
                                                {
                                                    drPA["ColumnValue" + productColumnIndex] = drPA["ColumnValue" + productColumnIndex] + ", ";
                                                }
                                                drPA["ColumnValue" + productColumnIndex] = drPA["ColumnValue" + productColumnIndex] + ContentLocale.GetValue(productAttributeDefinitionSelection.Text);
                                            }
                                        }
                                    }
                                }
                            }
                            else if (productAttributeView.ProductAttributeDefinition.ProductAttributeType == (int)ProductAttributeType.String)
                            {
                                if (productAttributeView.ProductAttribute.StringValue != null)
                                {
                                    // String values are shown through their GetValue result.
                                    drPA["ColumnValue" + productColumnIndex] = productAttributeView.ProductAttribute.StringValue.GetValue();
                                }
                            }
                        }
                    }
                }

                // Sorting by group order and then by definition order, then copying the view with
                // ToTable, hands the grid its rows in that order, since the grid binds to the
                // copied table.
                dataTable.DefaultView.Sort = "ProductAttributeGroupDisplayOrder ASC, ProductAttributeDefinitionDisplayOrder ASC";
                dataTable = dataTable.DefaultView.ToTable();

                // Hides value columns beyond the number of IDs in the session list, with grid
                // column indexes offset by one. With 3 IDs, columnIndex runs from 3 to 7 and grid
                // columns 4 to 8 are hidden, while index 0 is never touched.
                for (int columnIndex = productComparisonList.Count; columnIndex < MaxColumns; columnIndex++)
                {
                    ProductComparisonDnnGrid.MasterTableView.Columns[columnIndex + 1].Visible = false;
                }

                // Groups rows by attribute group name; the same field is both selected and grouped
                // on, and the group header text is then set in ItemDataBound.
                GridGroupByExpression expression = new GridGroupByExpression();
                GridGroupByField gridGroupByField = new GridGroupByField()
                {
                    FieldName = "ProductAttributeGroupName",
                    FieldAlias = "ProductAttributeGroupDisplayOrder",
                    HeaderValueSeparator = ""
                };
                expression.SelectFields.Add(gridGroupByField);
                expression.GroupByFields.Add(gridGroupByField);
                ProductComparisonDnnGrid.MasterTableView.GroupByExpressions.Add(expression);
                // DataBind raises ItemDataBound for each header, group header and data item, which
                // reads the productColumnMap filled above.
                ProductComparisonDnnGrid.DataSource = dataTable;
                ProductComparisonDnnGrid.DataBind();

                ProductComparisonDnnGrid.Visible = true;
                MissingProductComparisonLabel.Visible = false;
            }
            else
            {
                // An empty comparison list shows only the missing-comparison label.
                ProductComparisonDnnGrid.Visible = false;
                MissingProductComparisonLabel.Visible = true;
            }
        }

        /// <summary>
        /// Runs for each grid item during DataBind. Header items get remove links for the columns
        /// in productColumnMap, group headers get the group name as text, and data items have
        /// rating markers replaced by rating controls.
        /// </summary>
        protected void ProductComparisonDnnGrid_ItemDataBound(object sender, GridItemEventArgs e)
        {
            if (e.Item is GridHeaderItem)
            {
                GridHeaderItem item = (GridHeaderItem)e.Item;

                // Each link calls the registered client method with its column's variant ID, and
                // "return false;" stops the link from posting back; columns missing from the map
                // keep their links unchanged.
                if (productColumnMap.ContainsKey(1))
                {
                    ((LinkButton)item.FindControl("MoveRightLinkButton1")).OnClientClick = "Display.RemoveProductComparison(" + productColumnMap[1] + "); return false;";
                }
                if (productColumnMap.ContainsKey(2))
                {
                    ((LinkButton)item.FindControl("MoveRightLinkButton2")).OnClientClick = "Display.RemoveProductComparison(" + productColumnMap[2] + "); return false;";
                }
                if (productColumnMap.ContainsKey(3))
                {
                    ((LinkButton)item.FindControl("MoveRightLinkButton3")).OnClientClick = "Display.RemoveProductComparison(" + productColumnMap[3] + "); return false;";
                }
                if (productColumnMap.ContainsKey(4))
                {
                    ((LinkButton)item.FindControl("MoveRightLinkButton4")).OnClientClick = "Display.RemoveProductComparison(" + productColumnMap[4] + "); return false;";
                }
                if (productColumnMap.ContainsKey(5))
                {
                    ((LinkButton)item.FindControl("MoveRightLinkButton5")).OnClientClick = "Display.RemoveProductComparison(" + productColumnMap[5] + "); return false;";
                }
                if (productColumnMap.ContainsKey(6))
                {
                    ((LinkButton)item.FindControl("MoveRightLinkButton6")).OnClientClick = "Display.RemoveProductComparison(" + productColumnMap[6] + "); return false;";
                }
                if (productColumnMap.ContainsKey(7))
                {
                    ((LinkButton)item.FindControl("MoveRightLinkButton7")).OnClientClick = "Display.RemoveProductComparison(" + productColumnMap[7] + "); return false;";
                }
                if (productColumnMap.ContainsKey(8))
                {
                    ((LinkButton)item.FindControl("MoveRightLinkButton8")).OnClientClick = "Display.RemoveProductComparison(" + productColumnMap[8] + "); return false;";
                }
            }
            else if (e.Item is GridGroupHeaderItem)
            {
                GridGroupHeaderItem item = (GridGroupHeaderItem)e.Item;
                DataRowView groupDataRow = (DataRowView)e.Item.DataItem;
                // Sets the header text to the first value of the group's row, the group name field
                // selected for grouping, in place of the grid's default header text.
                item.DataCell.Text = groupDataRow.Row.ItemArray[0].ToString();
            }
            else if (e.Item is GridDataItem)
            {
                GridDataItem item = (GridDataItem)e.Item;
                // Checks each of the eight value cells, including hidden ones.
                for (int productColumnIndex = 1; productColumnIndex <= MaxColumns; productColumnIndex++)
                {
                    TableCell tableCell = item["ColumnValue" + productColumnIndex];
                    Literal literal = (Literal)tableCell.FindControl("Value" + productColumnIndex);
                    // Only text that starts with the marker is replaced. For "__RATING__:4" the
                    // marker is removed, "4" parses to 4, and a read-only DnnRating with that
                    // value takes the literal's place in the cell.
                    if (literal.Text.IndexOf(RatingReplacementToken) == 0)
                    {
                        decimal value = decimal.Parse(literal.Text.Replace(RatingReplacementToken, ""));
                        tableCell.Controls.Remove(literal);
                        tableCell.Controls.Add(
                            new DnnRating() {
                                CssClass = "partial",
                                ReadOnly = true,
                                Value = value
                            }
                        );
                    }
                }
            }
        }

        /// <summary>
        /// Negative IDs for the built-in rows, stored in the ProductAttributeDefinitionID column
        /// and used in the Select filters to find each row again; each value is distinct.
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
    }
}
