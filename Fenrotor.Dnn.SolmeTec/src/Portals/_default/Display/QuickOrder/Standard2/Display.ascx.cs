/*
 * Runs a quick-order storefront module where a shopper finds a product by typing, picks one of its
 * purchasable variants, sees its computed price and adds it to the cart without leaving the page.
 * The cart is shown below in a grid whose quantities can be edited or rows deleted. Typing fills
 * the combo box through ItemsRequested. Choosing a product fills the variant list through
 * FillProductVariantSearchDropDownList. Choosing a variant calls DisplaySearchResult, which prices
 * it and sets the quantity validator bounds. Cart changes go through CartController and are
 * followed by RebindData, so the grid and totals always reflect the stored cart rather than the
 * posted rows.
 */
using DotNetNuke.Framework;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.Skins;
using DotNetNuke.Web.UI.WebControls;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;
using Fenrotor.Xml.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.UI.WebControls;
using System.Xml.Linq;
using Telerik.Web.UI;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.QuickOrder.Standard2
{
    public class Display : StorefrontPortalModuleBase
    {
        #region Controls

        protected System.Web.UI.UpdateProgress UpdateProgress;
        protected System.Web.UI.UpdatePanel UpdatePanel1;
        protected PlaceHolder MessagePlaceHolder;
        protected Panel SearchPanel;
        protected DotNetNuke.UI.UserControls.LabelControl ProductSearchLabelControl;
        protected DnnComboBox ProductSearchDnnComboBox;
        protected DotNetNuke.UI.UserControls.LabelControl ProductVariantSearchLabelControl;
        protected DropDownList ProductVariantSearchDropDownList;
        protected DotNetNuke.UI.UserControls.LabelControl QuantitySearchLabelControl;
        protected DnnNumericTextBox QuantitySearchDnnNumericTextBox;
        protected RequiredFieldValidator QuantitySearchRequiredFieldValidator;
        /// <summary>
        /// Its minimum and maximum are rewritten by DisplaySearchResult for each displayed variant.
        /// AddToCartLinkButton_Click relies on Page.IsValid to enforce them.
        /// </summary>
        protected RangeValidator QuantitySearchRangeValidator;
        protected DotNetNuke.UI.UserControls.LabelControl SalePriceLabelControl;
        protected Label SalePriceValueLabel;
        protected Label SaleRecurringLabel;
        protected DotNetNuke.UI.UserControls.LabelControl PriceLabelControl;
        protected Label PriceValueLabel;
        protected Label RecurringLabel;
        protected LinkButton AddToCartLinkButton;
        protected HyperLink SeeDetailsHyperLink;
        protected Panel CartPanel;
        /// <summary>
        /// Rows come only from the DataTable built in RebindData, with SalesOrderDetailID as the
        /// data key. UpdateCart reads the edited quantity of each row back from the row's numeric
        /// box.
        /// </summary>
        protected GridView SalesOrderDetailGridView;
        protected DotNetNuke.UI.UserControls.LabelControl SubTotalLabelControl;
        protected Label SubTotalLabel;
        protected DotNetNuke.UI.UserControls.LabelControl TaxesLabelControl;
        protected Label TaxesLabel;
        protected DotNetNuke.UI.UserControls.LabelControl TotalLabelControl;
        protected Label TotalLabel;
        protected LinkButton CheckoutLinkButton;

        #endregion

        #region Event Handlers

        protected void Page_Load(object sender, EventArgs e)
        {
            // The script manager is registered only when AJAX is available, since the update panel
            // and the on-demand combo box need it.
            if (AJAX.IsInstalled())
            {
                AJAX.RegisterScriptManager();
            }

            // The resource path is made to point at this control's own file name. When the control
            // has no ID, the file name is appended. Otherwise the ID segment of the path is
            // replaced by the file name.
            LocalResourceFile = this.ID == null ? LocalResourceFile + Path.GetFileName(this.AppRelativeVirtualPath) : LocalResourceFile.Replace(this.ID, Path.GetFileName(this.AppRelativeVirtualPath));

            // Grid headers are localized on every request, postbacks included, because the
            // resource file was only resolved on the line above.
            DotNetNuke.Services.Localization.Localization.LocalizeGridView(ref SalesOrderDetailGridView, LocalResourceFile);

            // Only the first load resets the search area and binds the cart. On postbacks the
            // event handlers decide what to rebind, so the grid keeps its posted quantities until
            // UpdateCart reads them.
            if (!IsPostBack)
            {
                ClearSearchControls();

                RebindData();
            }
        }

        /// <summary>
        /// Called by the combo box for each text change. It rebuilds the item list from scratch, so
        /// earlier suggestions and any variant or price shown for a previous choice are discarded.
        /// </summary>
        protected void ProductSearchDnnComboBox_ItemsRequested(object sender, RadComboBoxItemsRequestedEventArgs e)
        {
            ProductSearchDnnComboBox.ClearSelection();
            ProductSearchDnnComboBox.Items.Clear();

            ClearSearchControls();

            // Searches start only at two or more typed characters. With one or zero the list stays
            // empty after the clear above.
            if (e.Text.Length > 1)
            {
                var productController = new ProductController();

                // The term is kept in session for only ten seconds.
                SessionStore.SetValue(Global.SessionKeys.ProductSearchTerm, e.Text, TimeSpan.FromSeconds(10));

                var i = 0;
                foreach (var product in productController.GetActivePublishedProductsBySearch(PortalId, e.Text))
                {
                    // The counter is tested before it is incremented, so the loop breaks when the
                    // 52nd product is reached: at most 51 search results are examined. Products
                    // that fail the availability check below still count, so fewer than 51 items
                    // can be listed.
                    if (i++ > 50) break;

                    if (productController.IsAvailableForPurchase(product, null, UserInfo, Request.UserHostAddress, PortalId))
                    {
                        ProductSearchDnnComboBox.Items.Add(new RadComboBoxItem(ContentLocale.GetValue(product.Name), product.ProductID.ToString()));
                    }
                }

                // Items are sorted by their localized display name, not by the search ranking.
                ProductSearchDnnComboBox.Sort = RadComboBoxSort.Ascending;
                ProductSearchDnnComboBox.SortItems();
            }
        }

        protected void ProductSearchDnnComboBox_SelectedIndexChanged(object o, RadComboBoxSelectedIndexChangedEventArgs e)
        {
            ClearSearchControls();

            // An empty value means the text no longer matches a listed item, and then the variant
            // list stays cleared.
            if (ProductSearchDnnComboBox.SelectedValue != "")
            {
                var productController = new ProductController();

                var product = productController.GetProduct(int.Parse(ProductSearchDnnComboBox.SelectedValue));

                FillProductVariantSearchDropDownList(product);
            }
        }

        /// <summary>
        /// Only the price and button area is reset here, not the variant list, so the user's new
        /// selection survives before the chosen variant is displayed.
        /// </summary>
        protected void ProductVariantSearchDropDownList_SelectedIndexChanged(object o, EventArgs e)
        {
            ClearSearchProductControls();

            if (ProductVariantSearchDropDownList.SelectedValue != "")
            {
                var productVariantController = new ProductVariantController();

                var productVariant = productVariantController.GetProductVariant(int.Parse(ProductVariantSearchDropDownList.SelectedValue));

                var productController = new ProductController();

                var product = productController.GetProduct(productVariant.ProductID);

                DisplaySearchResult(product, productVariant);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Empties the variant list and then resets the price, quantity and button area that
        /// depends on it.
        /// </summary>
        private void ClearSearchControls()
        {
            ProductVariantSearchDropDownList.Items.Clear();

            ClearSearchProductControls();
        }

        /// <summary>
        /// Lists the product's active, published variants that this user may buy, marks any whose
        /// SKU equals the session SKU term, and displays either that variant or the first one. If
        /// no variant is purchasable, the list stays empty and nothing is displayed.
        /// </summary>
        private void FillProductVariantSearchDropDownList(Product product)
        {
            ProductVariantSearchDropDownList.Items.Clear();

            var productVariantController = new ProductVariantController();

            var productVariants = productVariantController.GetActivePublishedProductVariants(product.ProductID);

            // The loop runs backwards so that RemoveAt does not shift the indexes of entries still
            // to be checked.
            for (var i = productVariants.Count - 1; i >= 0; i--)
            {
                if (!productVariantController.IsAvailableForPurchase(productVariants[i], null, UserInfo, Request.UserHostAddress, PortalId))
                {
                    productVariants.RemoveAt(i);
                }
            }

            foreach (var productVariant in productVariants)
            {
                var item = new ListItem();
                item.Value = productVariant.ProductVariantID.ToString();

                item.Text = ContentLocale.GetValue(productVariant.Name);

                if (!string.IsNullOrEmpty(productVariant.SKU))

                {
                    // The SKU is appended as "Name / SKU". Only variants with a SKU can be matched
                    // against the session term.
                    item.Text = item.Text + " / " + productVariant.SKU;

                    var skuSearch = (string)SessionStore.GetValue(Global.SessionKeys.ProductVariantSearchTerm);

                    // The comparison ignores case, so a stored term of "ab-1" matches SKU "AB-1"
                    // and preselects that item.
                    if (!string.IsNullOrEmpty(skuSearch) && productVariant.SKU.ToLower() == skuSearch.ToLower())
                    {
                        item.Selected = true;
                    }
                }

                ProductVariantSearchDropDownList.Items.Add(item);
            }

            // The display area is reset here so that values left from a previous product are not
            // shown when the new one is listed.
            ClearSearchProductControls();

            if (productVariants.Count > 0)
            {
                ProductVariant productVariantToDisplay;

                // The variant to show is looked up in the filtered list by the ID held in the
                // selected or first dropdown item.
                if (!string.IsNullOrEmpty(ProductVariantSearchDropDownList.SelectedValue))
                {
                    productVariantToDisplay = productVariants.Where(productVariant => productVariant.ProductVariantID == int.Parse(ProductVariantSearchDropDownList.SelectedValue)).FirstOrDefault();
                }
                else
                {
                    productVariantToDisplay = productVariants.Where(productVariant => productVariant.ProductVariantID == int.Parse(ProductVariantSearchDropDownList.Items[0].Value)).FirstOrDefault();
                }

                DisplaySearchResult(product, productVariantToDisplay);
            }
        }

        /// <summary>
        /// Restores the empty state of the result area. Prices and recurring text are blanked, the
        /// regular price styles replace the promotion styles, the buttons are hidden, and the
        /// quantity goes back to 1.
        /// </summary>
        private void ClearSearchProductControls()
        {
            SalePriceValueLabel.Text = "";
            SaleRecurringLabel.Text = "";
            PriceValueLabel.Text = "";
            RecurringLabel.Text = "";
            PriceValueLabel.CssClass = "DisplayNumeric";
            RecurringLabel.CssClass = "Label";
            AddToCartLinkButton.Visible = false;
            QuantitySearchDnnNumericTextBox.Value = 1;
            SeeDetailsHyperLink.Visible = false;
        }

        /// <summary>
        /// Sets up the detail link, the add-to-cart visibility, the quantity limits and the
        /// displayed prices for one variant. The variant is priced with its default component parts
        /// at the quantity currently in the box.
        /// </summary>
        private void DisplaySearchResult(Product product, ProductVariant productVariant)
        {
            var productVariantController = new ProductVariantController();

            var taxClassController = new TaxClassController();

            AddToCartLinkButton.Visible = true;

            SeeDetailsHyperLink.Visible = true;

            // The product's own detail page, when set, takes precedence over the default detail
            // tab. The query values carry the ID combined with a URL name, which falls back to the
            // localized product name when the URL name is empty.
            var productDetailDefaultTabID = Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.ProductDetail, true);

            var parameters = new List<string> { Global.QueryStringKeys.ProductID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(product.UrlName)) ? ContentLocale.GetValue(product.Name) : ContentLocale.GetValue(product.UrlName))),
                                               Global.QueryStringKeys.ProductVariantID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(productVariant.ProductVariantID.ToString(), productVariant.GetLocalizedUrlNameOrDefault()))};

            SeeDetailsHyperLink.NavigateUrl = DotNetNuke.Common.Globals.NavigateURL(string.IsNullOrEmpty(product.ProductDetailUrl) ? productDetailDefaultTabID : Util.GetLocalizedTabID(int.Parse(product.ProductDetailUrl), PortalId), null, parameters.ToArray());

            var dynamicFormCode = new Code(productVariant.DynamicFormCode);

            // A variant whose form code is Inherited takes the product's form code instead.
            if (dynamicFormCode.Type == CodeType.Inherited) dynamicFormCode = new Code(product.DynamicFormCode);

            // Items that need a form, have active components or use a non-regular inventory unit
            // cannot be added from here. The button is hidden and a warning sends the shopper to
            // the detail page instead.
            if (dynamicFormCode.Type != CodeType.Inherited || productVariant.ActiveProductComponents.Count() > 0 || productVariant.InventoryUnitType != Global.ProductInventoryUnitTypes.Regular)
            {
                AddToCartLinkButton.Visible = false;
                MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, Localization.GetString(Global.LocalizedStrings.Message_AddToCartFromProductDetailOnly, Global.FilePaths.LocalSharedResourceFile), DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.YellowWarning));
            }

            var defaultQuantity = productVariant.DefaultQuantity;

            // The maximum is cleared so that, when no inventory figure sets it, the check further
            // down replaces it with the 32-bit integer limit.
            QuantitySearchRangeValidator.MaximumValue = "";

            if (productVariant.Inventory != null)
            {
                // Stock must cover the default quantity. For example, inventory 10 and default 1
                // cap the quantity at 10. Inventory 0 with default 1 hides the button and shows
                // the sold-out warning instead.
                if (productVariant.Inventory >= defaultQuantity)
                {
                    QuantitySearchRangeValidator.MaximumValue = productVariant.Inventory.Value.ToString();
                }
                else
                {
                    AddToCartLinkButton.Visible = false;
                    MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, Localization.GetString(Global.LocalizedStrings.Message_ProductSoldOut, Global.FilePaths.LocalSharedResourceFile), DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.YellowWarning));
                }
            }

            // Products not allowed for internet orders are still shown with prices, but cannot be
            // added.
            if (!product.AllowInternetOrder)
            {
                AddToCartLinkButton.Visible = false;
            }

            if (QuantitySearchDnnNumericTextBox.Text == "")
            {
                QuantitySearchDnnNumericTextBox.Text = "1";
            }

            QuantitySearchRangeValidator.MinimumValue = "1";

            // A minimum order quantity raises both the validator minimum and a lower quantity in
            // the box. For example, minimum 3 with a box value of 1 puts 3 in the box.
            if (productVariant.MinOrderQuantity != null)
            {
                QuantitySearchRangeValidator.MinimumValue = productVariant.MinOrderQuantity.ToString();
                if (QuantitySearchDnnNumericTextBox.Value < productVariant.MinOrderQuantity)
                {
                    QuantitySearchDnnNumericTextBox.Text = productVariant.MinOrderQuantity.Value.ToString();
                }
            }


            if (QuantitySearchRangeValidator.MaximumValue == "")
            {
                QuantitySearchRangeValidator.MaximumValue = Global.NumberRange.Integer32Max;
            }

            // The order maximum replaces the inventory cap only when it is smaller or when no
            // inventory is tracked. For example, inventory 10 and maximum 5 give 5, while
            // inventory 4 and maximum 5 keep 4.
            if (productVariant.MaxOrderQuantity != null && (productVariant.Inventory == null || productVariant.MaxOrderQuantity < productVariant.Inventory))
            {
                QuantitySearchRangeValidator.MaximumValue = productVariant.MaxOrderQuantity.Value.ToString();
            }

            // When minimum and maximum are equal, only one quantity is valid, so the box is
            // locked.
            if (productVariant.MinOrderQuantity != null && productVariant.MinOrderQuantity == productVariant.MaxOrderQuantity)
            {
                QuantitySearchDnnNumericTextBox.Enabled = false;
            }
            else
            {
                QuantitySearchDnnNumericTextBox.Enabled = true;
            }

            // Only parts that are not deleted, are selected and have a positive default quantity
            // are priced with the variant.
            var productParts = productVariant.ActiveProductComponents.SelectMany(productComponent => productComponent.ProductParts).Where(productPart => !(bool)productPart.Deleted && productPart.Selected && productPart.DefaultQuantity > 0).ToList();

            // The parts are merged into the variant so that the Combined price values read below
            // include them.
            productVariant.Combine(productParts);

            var quantity = int.Parse(QuantitySearchDnnNumericTextBox.Text);

            CartController.Instance.CalculateProduct(productVariant, null, quantity, null, null, null, UserInfo, Request.UserHostAddress, PortalId);

            // Each part is priced at its own quantity times the order quantity. For example, a
            // part quantity of 2 with an order quantity of 3 is priced for 6.
            productParts.ForEach(productPart => CartController.Instance.CalculateProduct(productPart.ProductVariant, productPart, productPart.Quantity * quantity, null, null, null, UserInfo, Request.UserHostAddress, PortalId));

            // Tax is estimated only when prices are displayed tax-inclusive, using the portal's
            // default country. Each distinct combined variant is estimated once, so the WithTax
            // values used below are filled.
            if (Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax)
            {
                taxClassController.EstimateProductTax(product, productVariant, null, null, null, PortalId, Global.GetDefaultCountry(PortalId).IsoAlpha2Code, UserInfo, SalesOrderOriginType.Generated);

                productVariant.CombinedProductVariants.Distinct().ToList().ForEach(combinedVariant => taxClassController.EstimateProductTax(combinedVariant.Product, combinedVariant, null, null, null, PortalId, Global.GetDefaultCountry(PortalId).IsoAlpha2Code, UserInfo, SalesOrderOriginType.Generated));
            }

            // When a promotion price exists, it is shown as the sale price and the regular price
            // switches to the promotion styles.
            if (productVariant.CombinedPromotionPrice != null)
            {
                SalePriceLabelControl.Visible = true;

                SalePriceValueLabel.Text = Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax ? CurrencyController.Instance.FormatCurrency(PortalId, productVariant.CombinedPromotionPrice.Value, productVariant.CombinedPromotionPriceWithTax.Value) : CurrencyController.Instance.FormatCurrency(PortalId, productVariant.CombinedPromotionPrice.Value);

                SalePriceValueLabel.Visible = true;
                SaleRecurringLabel.Visible = true;

                PriceValueLabel.CssClass = "PromotionNumeric";
                RecurringLabel.CssClass = "PromotionLabel";
            }
            else
            {
                SalePriceLabelControl.Visible = false;
                SalePriceValueLabel.Text = "";
                SalePriceValueLabel.Visible = false;

                SaleRecurringLabel.Visible = false;

                PriceValueLabel.CssClass = "DisplayNumeric";
                RecurringLabel.CssClass = "Label";
            }

            PriceValueLabel.Text = Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax ? CurrencyController.Instance.FormatCurrency(PortalId, productVariant.CombinedPrice, productVariant.CombinedPriceWithTax) : CurrencyController.Instance.FormatCurrency(PortalId, productVariant.CombinedPrice);

            // An interval of 1 passes an empty number to the format, so the text reads per single
            // unit. Larger intervals pass the number itself.
            if (productVariant.RecurringInterval == 0)
            {
                RecurringLabel.Text = "";
            }
            else
            {
                RecurringLabel.Text = string.Format(Localization.GetString(Global.LocalizedStrings.Format_RecurringInterval, Global.FilePaths.LocalSharedResourceFile), productVariant.RecurringInterval == 1 ? "" : productVariant.RecurringInterval.ToString(), Localization.GetString(productVariant.RecurringIntervalType.ToString(), Global.FilePaths.LocalRecurringIntervalTypeResourceFile));
            }

            // The sale price shows the same recurring suffix as the regular price.
            SaleRecurringLabel.Text = RecurringLabel.Text;
        }

        protected void AddToCartLinkButton_Click(object sender, EventArgs e)
        {
            // The range and required validators guard the quantity. An invalid entry leaves the
            // cart and the search area unchanged.
            if (Page.IsValid)
            {
                var productVariantController = new ProductVariantController();

                var productVariant = productVariantController.GetProductVariant(int.Parse(ProductVariantSearchDropDownList.SelectedValue));

                var productController = new ProductController();

                var product = productController.GetProduct(productVariant.ProductID);

                // The box value is truncated to an int before the variant is added with no parts
                // and an empty form result.
                var quantity = (int)QuantitySearchDnnNumericTextBox.Value;

                CartController.Instance.AddProductToCart(PortalId, productVariant, null, quantity, null, null, ProductVariant.EmptyDynamicFormResult, UserInfo, Request.UserHostAddress, null);

                // The cart is rebound before the search area is reset, so the new line appears at
                // once and the next search starts empty.
                RebindData();

                ProductSearchDnnComboBox.Text = "";
                ProductSearchDnnComboBox.ClearSelection();
                ProductSearchDnnComboBox.Items.Clear();

                ClearSearchControls();
            }
        }

        protected void SalesOrderDetailGridView_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Validation is triggered explicitly because this event does not run it on its own.
            // The cart is only saved from the grid when all validators pass.
            Page.Validate();

            if (Page.IsValid)
            {
                UpdateCart();

                RebindData();

                ValidateCheckoutButton();
            }
        }

        protected void SalesOrderDetailGridView_RowDeleting(object sender, GridViewDeleteEventArgs e)
        {
            // Cancelling stops the GridView's own delete handling. The row is removed through
            // CartController, and the grid is then rebound from the updated cart.
            e.Cancel = true;

            // The data key at the row index gives the sales order detail ID that was bound in
            // RebindData.
            var salesOrderDetailID = (int)SalesOrderDetailGridView.DataKeys[e.RowIndex].Value;

            CartController.Instance.DeleteProductFromCart(PortalId, salesOrderDetailID, UserInfo, Request.UserHostAddress);

            RebindData();

            ValidateCheckoutButton();
        }

        /// <summary>
        /// Rebuilds the grid from the stored cart. An empty or missing cart hides the cart panel
        /// and binds an empty table, and in that case the totals labels are left as they were.
        /// </summary>
        private void RebindData()
        {
            var table = new DataTable();

            table.Columns.Add("ImageSource");
            table.Columns.Add("ImageWidth", typeof(Unit));
            table.Columns.Add("AlternateText");
            table.Columns.Add("ImageVisible");
            table.Columns.Add("SalesOrderDetailID", typeof(int));
            table.Columns.Add("NavigateUrl");
            table.Columns.Add("ProductVariantName");
            table.Columns.Add("Sku");
            table.Columns.Add("DynamicFormResult");
            table.Columns.Add("SalesOrderDetailResult");
            table.Columns.Add("Price");
            table.Columns.Add("Quantity", typeof(double));
            table.Columns.Add("Amount");


            var salesOrder = CartController.Instance.GetSalesOrderFromCart(PortalId);

            if (salesOrder == null || salesOrder.SalesOrderDetails.Count == 0)
            {
                CartPanel.Visible = false;
            }
            else
            {
                CartPanel.Visible = true;

                var productController = new ProductController();

                // Only top-level lines get rows. Child lines, which have a parent ID, are folded
                // into their parent's SalesOrderDetailResult text below.
                foreach (var salesOrderDetail in salesOrder.SalesOrderDetails.Where(salesOrderDetail => !salesOrderDetail.ParentSalesOrderDetailID.HasValue))
                {
                    var productVariant = new ProductVariantController().GetProductVariant(salesOrderDetail.ProductVariantID);

                    var row = table.NewRow();

                    row["SalesOrderDetailID"] = salesOrderDetail.SalesOrderDetailID;

                    var product = productController.GetProduct(productVariant.ProductID);

                    // Unpublished products get no link, so NavigateUrl stays null for their row.
                    if (product.Published)
                    {
                        var parameters = new[] { Global.QueryStringKeys.ProductID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(product.UrlName)) ? ContentLocale.GetValue(product.Name) : ContentLocale.GetValue(product.UrlName))),
                                                 Global.QueryStringKeys.ProductVariantID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(productVariant.ProductVariantID.ToString(), productVariant.GetLocalizedUrlNameOrDefault()))};

                        row["NavigateUrl"] = DotNetNuke.Common.Globals.NavigateURL(string.IsNullOrEmpty(product.ProductDetailUrl) ? Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.ProductDetail, true) : Util.GetLocalizedTabID(int.Parse(product.ProductDetailUrl), PortalId), null, parameters);
                    }

                    var gallery = new GalleryController().GetDefaultGalleryByProductVariant(salesOrderDetail.ProductVariantID, GalleryFormatType.Image);

                    // A variant without its own default image falls back to the product's default
                    // image. With neither, the image is hidden.
                    if (gallery == null)
                    {
                        gallery = new GalleryController().GetDefaultGalleryByProduct(product.ProductID, GalleryFormatType.Image);
                    }

                    row["ImageWidth"] = Unit.Pixel(Configuration.GalleryProductsThumbnailWidth);

                    if (gallery != null)
                    {
                        row["ImageSource"] = "imagehandler.ashx?portalid=" + PortalId + "&rif=" + ContentLocale.GetValue(gallery.MediaFile);
                        row["AlternateText"] = ContentLocale.GetValue(gallery.AlternateText);
                        row["ImageVisible"] = true;
                    }
                    else
                    {
                        row["ImageVisible"] = false;
                    }

                    // The name is "Product: Variant", or just the product name when the variant
                    // name is empty.
                    row["ProductVariantName"] = ContentLocale.GetValue(productVariant.Product.Name) + (string.IsNullOrEmpty(ContentLocale.GetValue(productVariant.Name)) ? "" : ": " + ContentLocale.GetValue(productVariant.Name));

                    row["Sku"] = productVariant.SKU;

                    if (salesOrderDetail.DynamicFormResult != null)
                    {
                        var dynamicFormResult = "";

                        foreach (var element in salesOrderDetail.DynamicFormResult.Descendants("values"))
                        {
                            // The field-type markers are stripped from the form name so that only
                            // the label is shown.
                            var formName = element.Attribute("formName").Value.Replace("[fieldset]", "").Replace("[ghosttextbox]", "").Replace("[fileuploader]", "").Replace("[multicheckbox]", "").Replace("[multicheckboxext]", "").Replace("[richtextbox]", "").Replace("[textbox]", "");

                            // Every value is HTML-encoded because the text is joined with literal
                            // line-break markup and shown as HTML.
                            dynamicFormResult = dynamicFormResult + "<br />" + HttpUtility.HtmlEncode(formName) + ":";

                            foreach (var item in element.GetValues())
                            {
                                dynamicFormResult = dynamicFormResult + "<br />- " + HttpUtility.HtmlEncode(item);
                            }
                        }

                        row["DynamicFormResult"] = dynamicFormResult;
                    }

                    if (salesOrderDetail.SalesOrderDetails.Count > 0)
                    {
                        var salesOrderDetailResult = "";

                        foreach (var childSalesOrderDetail in salesOrderDetail.SalesOrderDetails)
                        {
                            // Each child line adds its name, then its part quantity, on separate
                            // lines.
                            salesOrderDetailResult = salesOrderDetailResult + "<br />" + HttpUtility.HtmlEncode(ContentLocale.GetValue(childSalesOrderDetail.ProductName) + (string.IsNullOrEmpty(ContentLocale.GetValue(childSalesOrderDetail.ProductVariantName)) ? "" : ": " + ContentLocale.GetValue(childSalesOrderDetail.ProductVariantName))) + ": ";

                            salesOrderDetailResult = salesOrderDetailResult + "<br />" + HttpUtility.HtmlEncode(childSalesOrderDetail.PartQuantity);
                        }

                        row["SalesOrderDetailResult"] = salesOrderDetailResult;
                    }

                    row["Price"] = CurrencyController.Instance.FormatCurrency(PortalId, salesOrderDetail.CombinedPrice);

                    if (productVariant.RecurringInterval > 0)
                    {
                        // The recurring suffix is added with the same format as in
                        // DisplaySearchResult.
                        row["Price"] += string.Format(Localization.GetString(Global.LocalizedStrings.Format_RecurringInterval, Global.FilePaths.LocalSharedResourceFile), productVariant.RecurringInterval == 1 ? "" : productVariant.RecurringInterval.ToString(), Localization.GetString(productVariant.RecurringIntervalType.ToString(), Global.FilePaths.LocalRecurringIntervalTypeResourceFile));
                    }

                    row["Quantity"] = salesOrderDetail.Quantity;

                    row["Amount"] = CurrencyController.Instance.FormatCurrency(PortalId, salesOrderDetail.CombinedAmount);

                    table.Rows.Add(row);
                }

                SubTotalLabel.Text = CurrencyController.Instance.FormatCurrency(PortalId, salesOrder.SubTotalAmount);
                TaxesLabel.Text = CurrencyController.Instance.FormatCurrency(PortalId, salesOrder.TotalTaxAmount);
                TotalLabel.Text = CurrencyController.Instance.FormatCurrency(PortalId, salesOrder.TotalAmount);
            }

            SalesOrderDetailGridView.DataSource = table;
            SalesOrderDetailGridView.DataBind();
        }

        /// <summary>
        /// Quantities typed into the grid are saved first, so the validation and the checkout page
        /// see the edited cart.
        /// </summary>
        protected void CheckoutLinkButton_Click(object sender, EventArgs e)
        {
            UpdateCart();

            if (!ValidateCheckoutButton())
            {
                return;
            }

            // Passing false for endResponse lets the current request finish instead of being
            // aborted.
            Response.Redirect(DotNetNuke.Common.Globals.NavigateURL(Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.Checkout, true)), false);
        }

        /// <summary>
        /// Collects the quantity typed in each grid row, keyed by sales order detail ID, and sends
        /// them to the cart in one update together with the session's sales payments.
        /// </summary>
        private void UpdateCart()
        {
            var salesPayments = CartController.Instance.GetSalesPaymentsFromSession(PortalId);

            var quantities = new Dictionary<int, int>();

            foreach (GridViewRow row in SalesOrderDetailGridView.Rows)
            {
                if (row.RowType == DataControlRowType.DataRow)
                {
                    var salesOrderDetailID = (int)SalesOrderDetailGridView.DataKeys[row.DataItemIndex].Value;

                    // The value is rounded to the nearest int by Convert.ToInt32, so 2.6 becomes
                    // 3.
                    quantities[salesOrderDetailID] = System.Convert.ToInt32(((RadNumericTextBox)(DnnNumericTextBox)row.FindControl("RadNumericTextBox1")).Value);
                }
            }

            CartController.Instance.UpdateProductFromCart(PortalId, quantities, salesPayments, UserInfo, Request.UserHostAddress);
        }

        /// <summary>
        /// Returns true when the cart is missing or passes the sales order validation. Otherwise it
        /// shows every validation message in one red message, with messages separated by line
        /// breaks, hides the checkout button and returns false.
        /// </summary>
        private bool ValidateCheckoutButton()
        {
            var salesOrderFromCart = CartController.Instance.GetSalesOrderFromCart(PortalId);

            if (salesOrderFromCart != null)
            {
                var salesOrderController = new SalesOrderController();

                var validationResult = salesOrderController.Validate(salesOrderFromCart, UserInfo, Request.UserHostAddress, PortalId);

                if (validationResult.Count > 0)
                {
                    MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, string.Join("<br />", validationResult.Select(r => r.GetMessage()).ToArray()), DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));

                    CheckoutLinkButton.Visible = false;

                    return false;
                }
            }

            return true;
        }

        #endregion
    }
}
