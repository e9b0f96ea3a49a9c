/*
 * Runs a quick-order storefront module with a product search, a variant picker, a price preview
 * and an editable cart grid, all in one control. Typing in the combo box fills it with purchasable
 * products. Choosing a product fills the variant list, and choosing a variant fills the price,
 * quantity limits, add-to-cart button and details link. Adding, editing or deleting cart lines
 * goes through CartController.Instance, and BindCart then rebuilds the grid and totals from the
 * cart's sales order. ResetProductVariantSearch and ResetProductVariantDetails clear the shared
 * controls, so each new selection starts from a blank state. Checkout first saves the quantities
 * typed in the grid, then validates the order, and only then redirects.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.UI.WebControls;
using System.Xml.Linq;

using DotNetNuke.Framework;
using DotNetNuke.Web.UI.WebControls;
using DotNetNuke.UI.UserControls;

using Fenrotor.Business.Fenrotor.SolmeTec;

using Fenrotor.Data.Dnn;
using Fenrotor.Xml.Linq;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.QuickOrder.Standard1 {

    /// <summary>
    /// Child portlet that displays the quick order user control.
    /// </summary>
    public class Display : StorefrontPortalModuleBase {

        /// <summary>
        /// Controls declared in the markup and bound by name; the cart grid's template columns read
        /// the DataTable columns built in BindCart.
        /// </summary>
        protected System.Web.UI.UpdateProgress UpdateProgress;
        protected System.Web.UI.UpdatePanel UpdatePanel1;
        protected System.Web.UI.WebControls.Label SummaryLabel;
        protected System.Web.UI.WebControls.Panel SearchPanel;
        protected DotNetNuke.UI.UserControls.LabelControl ProductSearchLabelControl;
        protected DotNetNuke.Web.UI.WebControls.DnnComboBox ProductSearchDnnComboBox;
        protected System.Web.UI.WebControls.RequiredFieldValidator ProductSearchRequiredFieldValidator;
        protected DotNetNuke.UI.UserControls.LabelControl ProductVariantSearchLabelControl;
        protected System.Web.UI.WebControls.DropDownList ProductVariantSearchDropDownList;
        protected DotNetNuke.UI.UserControls.LabelControl QuantitySearchLabelControl;
        protected DotNetNuke.Web.UI.WebControls.DnnNumericTextBox QuantitySearchDnnNumericTextBox;
        protected System.Web.UI.WebControls.RequiredFieldValidator QuantitySearchRequiredFieldValidator;
        protected System.Web.UI.WebControls.RangeValidator QuantitySearchRangeValidator;
        protected DotNetNuke.UI.UserControls.LabelControl SalePriceLabelControl;
        protected System.Web.UI.WebControls.Label SalePriceValueLabel;
        protected System.Web.UI.WebControls.Label SaleRecurringLabel;
        protected DotNetNuke.UI.UserControls.LabelControl PriceLabelControl;
        protected System.Web.UI.WebControls.Label PriceValueLabel;
        protected System.Web.UI.WebControls.Label RecurringLabel;
        protected System.Web.UI.WebControls.LinkButton AddToCartLinkButton;
        protected System.Web.UI.WebControls.HyperLink SeeDetailsHyperLink;
        protected System.Web.UI.WebControls.Panel CartPanel;
        protected System.Web.UI.WebControls.GridView SalesOrderDetailGridView;
        protected DotNetNuke.UI.UserControls.LabelControl SubTotalLabelControl;
        protected System.Web.UI.WebControls.Label SubTotalLabel;
        protected DotNetNuke.UI.UserControls.LabelControl TaxesLabelControl;
        protected System.Web.UI.WebControls.Label TaxesLabel;
        protected DotNetNuke.UI.UserControls.LabelControl TotalLabelControl;
        protected System.Web.UI.WebControls.Label TotalLabel;
        protected System.Web.UI.WebControls.LinkButton CheckoutLinkButton;

        protected void Page_Load(object sender, EventArgs e) {

            // The update panel and progress controls need a script manager, so one is registered
            // only when the framework reports AJAX as installed.
            if (DotNetNuke.Framework.AJAX.IsInstalled())
                DotNetNuke.Framework.AJAX.RegisterScriptManager();

            // Points the resource file at this control's own file name. When ID is null the file
            // name is appended to the current path; otherwise every occurrence of ID in the path
            // is replaced by the file name, so a path ending in the control ID now ends in the
            // .ascx name.
            LocalResourceFile = (ID == null) ? LocalResourceFile + System.IO.Path.GetFileName(AppRelativeVirtualPath) : LocalResourceFile.Replace(ID, System.IO.Path.GetFileName(AppRelativeVirtualPath));

            // Localizes the grid's header texts from the resource file chosen above, so it has to
            // run after the path is fixed.
            DotNetNuke.Services.Localization.Localization.LocalizeGridView(ref SalesOrderDetailGridView, LocalResourceFile);

            // On the first request the variant area starts empty and the cart is loaded; postbacks
            // keep the state the event handlers set.
            if (!IsPostBack) {
                ResetProductVariantSearch();
                BindCart();
            }

            // Hidden on every load, so a message only shows when a later handler in the same
            // request sets it visible again.
            SummaryLabel.Visible = false;

        }

        /// <summary>
        /// Fills the combo box on demand as the user types. Old items and any variant details are
        /// cleared first, so a new search never shows stale prices.
        /// </summary>
        protected void ProductSearchDnnComboBox_ItemsRequested(object sender, Telerik.Web.UI.RadComboBoxItemsRequestedEventArgs e) {

            ProductSearchDnnComboBox.ClearSelection();
            ProductSearchDnnComboBox.Items.Clear();
            ResetProductVariantSearch();

            // Nothing is searched until at least two characters are typed; a single letter leaves
            // the list empty.
            if (e.Text.Length > 1) {

                // Display result set limited to 50 items.
                ProductController _ProductController = new ProductController();
                // Keeps the term in the session for ten seconds only, long enough for the requests
                // that follow the typing.
                SessionStore.SetValue(Global.SessionKeys.ProductSearchTerm, e.Text, TimeSpan.FromSeconds(10));

                // The counter rises for every product the search returns, including ones later
                // skipped as unavailable, so it caps how many products are scanned rather than how
                // many are shown.
                Int32 _Limiter = 0;
                foreach (Product _Product in _ProductController.GetActivePublishedProductsBySearch(PortalId, e.Text)) {
                    if (_Limiter++ > 50) break;

                    // Each product is checked against the current user and client address; only
                    // products that pass are listed, with the product ID as the item value.
                    if (_ProductController.IsAvailableForPurchase(
                        _Product,
                        null,
                        UserInfo,
                        Request.UserHostAddress,
                        PortalId)) {

                        ProductSearchDnnComboBox.Items.Add(new Telerik.Web.UI.RadComboBoxItem(
                                ContentLocale.GetValue(_Product.Name),
                                _Product.ProductID.ToString()));
                    }
                }
                // Items are sorted by their localized display name after the loop, so the order
                // does not depend on what the search returned.
                ProductSearchDnnComboBox.Sort = Telerik.Web.UI.RadComboBoxSort.Ascending;
                ProductSearchDnnComboBox.SortItems();

            }

        }

        /// <summary>
        /// A new product selection always clears the old variant list first; an empty selected
        /// value leaves the variant area blank.
        /// </summary>
        protected void ProductSearchDnnComboBox_SelectedIndexChanged(object o, Telerik.Web.UI.RadComboBoxSelectedIndexChangedEventArgs e) {

            ResetProductVariantSearch();

            if (ProductSearchDnnComboBox.SelectedValue != "") {
                // The combo item value holds the product ID set in the search handler, so it can
                // be parsed directly.
                var _Product = new ProductController().GetProduct(Int32.Parse(ProductSearchDnnComboBox.SelectedValue));
                LoadProductVariants(_Product);
            }

        }

        /// <summary>
        /// Clears the price area, then loads the chosen variant together with its parent product,
        /// which LoadProductVariantDetails needs for links, form codes and taxes.
        /// </summary>
        protected void ProductVariantSearchDropDownList_SelectedIndexChanged(object o, EventArgs e) {

            ResetProductVariantDetails();

            if (ProductVariantSearchDropDownList.SelectedValue != "") {

                var _ProductVariant = new ProductVariantController().GetProductVariant(
                    Int32.Parse(ProductVariantSearchDropDownList.SelectedValue));

                var _Product = new ProductController().GetProduct(_ProductVariant.ProductID);

                LoadProductVariantDetails(_Product, _ProductVariant);

            }

        }

        /// <summary>
        /// Clears both the variant choices and everything derived from a variant.
        /// </summary>
        private void ResetProductVariantSearch() {

            ProductVariantSearchDropDownList.Items.Clear();
            ResetProductVariantDetails();

        }

        /// <summary>
        /// Fills the variant list with the product's active, published variants that the current
        /// user may buy, and then shows details for one of them.
        /// </summary>
        private void LoadProductVariants(Product _Product) {

            ProductVariantSearchDropDownList.Items.Clear();

            // Load all the search results in to a list
            ProductVariantController _ProductVariantController = new ProductVariantController();
            // The returned collection is indexed, counted and changed in place in the loop below.
            var _ProductVariants = _ProductVariantController.GetActivePublishedProductVariants(_Product.ProductID);

            // Remove the items that aren't available for purchase
            for (int i = _ProductVariants.Count - 1; i >= 0; i--) {
                if (!_ProductVariantController.IsAvailableForPurchase(
                    _ProductVariants[i],
                    null,
                    UserInfo,
                    Request.UserHostAddress,
                    PortalId)) {

                    _ProductVariants.RemoveAt(i);
                }
            }

            foreach (var _ProductVariant in _ProductVariants) {

                var _ListItem = new ListItem();
                _ListItem.Value = _ProductVariant.ProductVariantID.ToString();
                _ListItem.Text = ContentLocale.GetValue(_ProductVariant.Name);
                // Variants with a SKU show it after the name, for example "Large - L-100";
                // variants without one show only the name.
                if (!string.IsNullOrEmpty(_ProductVariant.SKU)) {

                    _ListItem.Text = _ListItem.Text + " - " + _ProductVariant.SKU;

                    // Any variant whose SKU matches the value stored under the variant search key,
                    // ignoring case, is preselected.
                    string _SKU = (string) SessionStore.GetValue(Global.SessionKeys.ProductVariantSearchTerm);
                    if ((!string.IsNullOrEmpty(_SKU)) && (_ProductVariant.SKU.ToLower() == _SKU.ToLower())) {
                        _ListItem.Selected = true;
                    }
                }
                ProductVariantSearchDropDownList.Items.Add(_ListItem);

            }

            // Clears the details before one variant's values are loaded.
            ResetProductVariantDetails();

            // With no purchasable variants the details stay blank and the add button stays hidden.
            if (_ProductVariants.Count > 0) {

                ProductVariant _ProductVariant;

                // A variant preselected by SKU wins; otherwise the first list entry is shown.
                if (!string.IsNullOrEmpty(ProductVariantSearchDropDownList.SelectedValue)) {
                    _ProductVariant = _ProductVariants.Where(c => c.ProductVariantID == Int32.Parse(ProductVariantSearchDropDownList.SelectedValue)).FirstOrDefault();
                } else {
                    _ProductVariant = _ProductVariants.Where(c => c.ProductVariantID == Int32.Parse(ProductVariantSearchDropDownList.Items[0].Value)).FirstOrDefault();
                }

                LoadProductVariantDetails(_Product, _ProductVariant);

            }

        }

        /// <summary>
        /// Blanks the prices, puts back the strike-through styles, hides the actions and sets the
        /// quantity back to 1, which LoadProductVariantDetails depends on as its starting state.
        /// </summary>
        private void ResetProductVariantDetails() {

            SalePriceValueLabel.Text = "";
            SaleRecurringLabel.Text = "";

            PriceValueLabel.Text = "";
            RecurringLabel.Text = "";
            PriceValueLabel.CssClass = "SalePriceLabelStrikeThrough";
            RecurringLabel.CssClass = "SalePriceRecurringLabelStrikeThrough";

            AddToCartLinkButton.Visible = false;

            QuantitySearchDnnNumericTextBox.Value = 1.0;
            SeeDetailsHyperLink.Visible = false;

        }

        /// <summary>
        /// Fills in the price area for one variant: the details link, whether direct adding is
        /// allowed, the quantity limits and the combined price.
        /// </summary>
        private void LoadProductVariantDetails(Product _Product, ProductVariant _ProductVariant) {

            // Show the available fields
            AddToCartLinkButton.Visible = true;
            // Both actions start visible; the checks below may hide the add button again.
            SeeDetailsHyperLink.Visible = true;

            // Load the see details link
            Int32 _ProductDetailTabId = Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.ProductDetail, true);

            // The link carries product and variant IDs, each paired with a localized URL name. The
            // product falls back to its name when no URL name is set.
            var _QueryStringKeyValuePairs = new List<string>();

            _QueryStringKeyValuePairs.Add(Global.QueryStringKeys.ProductID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(_Product.ProductID.ToString(), (string.IsNullOrEmpty(ContentLocale.GetValue(_Product.UrlName)) ? ContentLocale.GetValue(_Product.Name) : ContentLocale.GetValue(_Product.UrlName)))));
            _QueryStringKeyValuePairs.Add(Global.QueryStringKeys.ProductVariantID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(_ProductVariant.ProductVariantID.ToString(), _ProductVariant.GetLocalizedUrlNameOrDefault())));
            // A product with its own detail URL uses that value parsed as a tab ID; otherwise the
            // portal's default product detail tab is used.
            SeeDetailsHyperLink.NavigateUrl = DotNetNuke.Common.Globals.NavigateURL(
                (string.IsNullOrEmpty(_Product.ProductDetailUrl) ? _ProductDetailTabId : Util.GetLocalizedTabID(Int32.Parse(_Product.ProductDetailUrl), PortalId)),
                null,
                _QueryStringKeyValuePairs.ToArray());

            // Determine if the add to cart button should be shown
            Code _Code = new Code(_ProductVariant.DynamicFormCode);

            // A variant whose form code is Inherit takes the product's code instead.
            if (_Code.Type == CodeType.Inherit) {
                _Code = new Code(_Product.DynamicFormCode);
            }
            // Items that need a form, have active components or are not sold per unit can only be
            // added from the product detail page, so the button is hidden and a message explains
            // why.
            if ((_Code.Type != CodeType.Inherit) || (_ProductVariant.ActiveProductComponents.Count() > 0) || (_ProductVariant.InventoryUnitType !=  InventoryUnitType.Unit)) { 
                AddToCartLinkButton.Visible = false;
                SummaryLabel.Visible = true;
                SummaryLabel.Text = DotNetNuke.Services.Localization.Localization.GetString(Global.LocalizedStrings.Message_AddToCartFromProductDetailOnly, Global.FilePaths.LocalSharedResourceFile);
            }

            // Figure out the quantity
            int _Quantity = _ProductVariant.DefaultQuantity;
            // The maximum starts empty so that the fallback at the end can tell whether any limit
            // was set.
            QuantitySearchRangeValidator.MaximumValue = "";
            if (_ProductVariant.Inventory.HasValue) {
                // With tracked stock, stock at or above the default quantity becomes the maximum;
                // lower stock marks the item sold out and hides the button.
                if (_ProductVariant.Inventory >= _Quantity) {
                    QuantitySearchRangeValidator.MaximumValue = _ProductVariant.Inventory.Value.ToString();
                } else {
                    AddToCartLinkButton.Visible = false;
                    SummaryLabel.Visible = true;
                    SummaryLabel.Text = DotNetNuke.Services.Localization.Localization.GetString(Global.LocalizedStrings.Message_ProductSoldOut, Global.FilePaths.LocalSharedResourceFile);
                }
            }
            // Products not open to internet orders keep the price visible but lose the add button.
            if (!_Product.AllowInternetOrder) {
                AddToCartLinkButton.Visible = false;
            }
            // An empty box would make the Int32.Parse used for pricing below fail, so it falls
            // back to 1.
            if (QuantitySearchDnnNumericTextBox.Text == "") {
                QuantitySearchDnnNumericTextBox.Text = "1";
            }

            // The minimum is 1 unless the variant sets its own minimum order. A typed quantity
            // below that minimum is raised to it, for example 2 becomes 5 when the minimum is 5.
            QuantitySearchRangeValidator.MinimumValue = "1";
            if (_ProductVariant.MinOrderQuantity.HasValue) {
                QuantitySearchRangeValidator.MinimumValue = _ProductVariant.MinOrderQuantity.Value.ToString();

                if ((QuantitySearchDnnNumericTextBox.Value < (double) _ProductVariant.MinOrderQuantity) && (QuantitySearchDnnNumericTextBox.Value != null)) {
                    QuantitySearchDnnNumericTextBox.Text = _ProductVariant.MinOrderQuantity.Value.ToString();
                }
            }
            // Untracked stock with no other limit gets a ceiling of 1000.
            if (QuantitySearchRangeValidator.MaximumValue == "") {
                QuantitySearchRangeValidator.MaximumValue = "1000";
            }
            // An order maximum wins when stock is untracked or when the maximum is below stock.
            // For example, with stock 20 and maximum 5 the limit becomes 5; with stock 3 and
            // maximum 5 it stays 3.
            if (_ProductVariant.MaxOrderQuantity.HasValue && (!_ProductVariant.Inventory.HasValue || _ProductVariant.MaxOrderQuantity < _ProductVariant.Inventory)) {
                QuantitySearchRangeValidator.MaximumValue = _ProductVariant.MaxOrderQuantity.Value.ToString();
            }
            // When the minimum and maximum are equal there is only one valid quantity, so the box
            // is locked.
            if (_ProductVariant.MinOrderQuantity.HasValue && _ProductVariant.MaxOrderQuantity == _ProductVariant.MinOrderQuantity) {
                QuantitySearchDnnNumericTextBox.Enabled = false;
            } else {
                QuantitySearchDnnNumericTextBox.Enabled = true;
            }

            // Calculate and display the price
            var _ProductParts = _ProductVariant.ActiveProductComponents.SelectMany(c => c.ProductParts).Where(c => (!c.Deleted) && (c.Selected) && (c.DefaultQuantity > 0)).ToList();
            // Only parts that are not deleted, are selected and have a positive default quantity
            // are merged into the variant's combined price.
            _ProductVariant.Combine(_ProductParts);
            // The box's text is the quantity used for pricing; the variant is priced at it, and
            // each part at its own quantity times it, for example 2 per unit times 3 ordered gives
            // 6.
            int _QuantityStepOutOfLoop = Int32.Parse(QuantitySearchDnnNumericTextBox.Text);
            CartController.Instance.CalculateProduct(_ProductVariant, null, _QuantityStepOutOfLoop, null, null, null, UserInfo, Request.UserHostAddress, PortalId);
            _ProductParts.ForEach(productPart => CartController.Instance.CalculateProduct(productPart.ProductVariant, productPart, productPart.Quantity * _QuantityStepOutOfLoop, null, null, null, UserInfo, Request.UserHostAddress, PortalId));

            // In tax-inclusive display mode, tax is estimated for the variant and for each
            // distinct combined variant, using the portal's default country, so the "with tax"
            // amounts used below are filled in.
            if (Configuration.GeneralPriceDisplayMode == Configuration.GeneralPriceDisplayModeType.InclusiveTax) {

                var _TaxClassController = new TaxClassController();

                _TaxClassController.EstimateProductTax(_Product, _ProductVariant, null, null, null, PortalId, Global.GetDefaultCountry(PortalId).IsoAlpha2Code, UserInfo, SalesOrderOriginType.Internal);

                _ProductVariant.CombinedProductVariants.Distinct().ToList().ForEach(combinedVariant =>
                    _TaxClassController.EstimateProductTax(combinedVariant.Product, combinedVariant, null, null, null, PortalId, Global.GetDefaultCountry(PortalId).IsoAlpha2Code, UserInfo, SalesOrderOriginType.Internal)
                    );

            }

            // A promotion shows the sale price and strikes through the regular price; without one
            // the sale fields are hidden and the regular price uses its normal style.
            if (_ProductVariant.CombinedPromotionPrice.HasValue) {
                SalePriceLabelControl.Visible = true;
                SalePriceValueLabel.Text = (Configuration.GeneralPriceDisplayMode == Configuration.GeneralPriceDisplayModeType.InclusiveTax ? CurrencyController.Instance.FormatCurrency(PortalId, _ProductVariant.CombinedPromotionPrice.Value, _ProductVariant.CombinedPromotionPriceWithTax.Value) : CurrencyController.Instance.FormatCurrency(PortalId, _ProductVariant.CombinedPromotionPrice.Value));
                SalePriceValueLabel.Visible = true;
                SaleRecurringLabel.Visible = true;
                PriceValueLabel.CssClass = "SalePriceLabelStrikeThrough";
                RecurringLabel.CssClass = "SalePriceRecurringLabelStrikeThrough";
            } else {
                SalePriceLabelControl.Visible = false;
                SalePriceValueLabel.Text = "";
                SalePriceValueLabel.Visible = false;
                SaleRecurringLabel.Visible = false;
                PriceValueLabel.CssClass = "PriceLabel";
                RecurringLabel.CssClass = "PriceRecurringLabel";
            }
            // The regular price always shows the combined price, with tax included only in
            // tax-inclusive mode.
            PriceValueLabel.Text = Configuration.GeneralPriceDisplayMode == Configuration.GeneralPriceDisplayModeType.InclusiveTax ? CurrencyController.Instance.FormatCurrency(PortalId, _ProductVariant.CombinedPrice, _ProductVariant.CombinedPriceWithTax) : CurrencyController.Instance.FormatCurrency(PortalId, _ProductVariant.CombinedPrice);
            // An interval of 0 means a one-time price. An interval of 1 leaves the count out of
            // the format, as in "per month", while 3 puts it in, as in "every 3 months", followed
            // by the localized interval type.
            if (_ProductVariant.RecurringInterval == 0) {
                RecurringLabel.Text = "";
            } else {
                RecurringLabel.Text = string.Format(DotNetNuke.Services.Localization.Localization.GetString(Global.LocalizedStrings.Format_RecurringInterval, Global.FilePaths.LocalSharedResourceFile),
                    (_ProductVariant.RecurringInterval == 1) ? "" : (object) _ProductVariant.RecurringInterval,
                    DotNetNuke.Services.Localization.Localization.GetString(_ProductVariant.RecurringIntervalType.ToString(), Global.FilePaths.LocalRecurringIntervalTypeResourceFile)
                );
            }

            // The sale price repeats the same recurrence text.
            SaleRecurringLabel.Text = RecurringLabel.Text;
        }

        /// <summary>
        /// Adds the chosen variant at the typed quantity, but only when the range and required
        /// validators pass. The quantity is cast to int, so any fraction is dropped.
        /// </summary>
        protected void AddToCartLinkButton_Click(object sender, EventArgs e) {

            if (Page.IsValid) {

                var _ProductVariant = new ProductVariantController().GetProductVariant(
                    Int32.Parse(ProductVariantSearchDropDownList.SelectedValue));

                var _Product = new ProductController().GetProduct(_ProductVariant.ProductID);

                CartController.Instance.AddProductToCart(
                    PortalId,
                    _ProductVariant,
                    null,
                    (int) QuantitySearchDnnNumericTextBox.Value.Value,
                    null,
                    null,
                    ProductVariant.EmptyDynamicFormResult,
                    UserInfo,
                    Request.UserHostAddress,
                    null);

                // The cart is rebound before the search is cleared, so the new line shows at once
                // and the form is ready for the next item.
                BindCart();

                ProductSearchDnnComboBox.Text = "";
                ProductSearchDnnComboBox.ClearSelection();
                ProductSearchDnnComboBox.Items.Clear();
                ResetProductVariantSearch();

            }

        }

        /// <summary>
        /// Validates the page, then saves the typed quantities to the cart, redraws it and shows
        /// any order messages.
        /// </summary>
        protected void SalesOrderDetailGridView_SelectedIndexChanged(object sender, EventArgs e) {

            Page.Validate();

            if (Page.IsValid) {

                UpdateCart();
                BindCart();
                ValidateCart();

            }

        }

        /// <summary>
        /// Cancels the grid's built-in delete and removes the line through the cart controller,
        /// using the row's data key, which holds its sales order detail ID.
        /// </summary>
        protected void SalesOrderDetailGridView_RowDeleting(object sender, GridViewDeleteEventArgs e) {

            // Cancel the delete event and delete on our own
            e.Cancel = true;

            CartController.Instance.DeleteProductFromCart(
                PortalId,
                (int) SalesOrderDetailGridView.DataKeys[e.RowIndex].Value,
                UserInfo,
                Request.UserHostAddress);

            // The grid is rebound and the order re-validated, because removing a line can change
            // both totals and order messages.
            BindCart();
            ValidateCart();

        }

        /// <summary>
        /// Rebuilds the cart grid from the current sales order. The table is always bound, even
        /// when empty, so removed lines vanish from the grid.
        /// </summary>
        private void BindCart() {

            var _SalesOrderDetailDataTable = new DataTable();

            _SalesOrderDetailDataTable.Columns.Add("SalesOrderDetailID", typeof(int));

            // Typed columns hold a Unit, an int and a double; the other columns store formatted
            // strings or prebuilt HTML.
            _SalesOrderDetailDataTable.Columns.Add("ImageWidth", typeof(Unit));
            _SalesOrderDetailDataTable.Columns.Add("ImagePath");
            _SalesOrderDetailDataTable.Columns.Add("ImageCaption");

            _SalesOrderDetailDataTable.Columns.Add("IsConfigurable", typeof(int));
            _SalesOrderDetailDataTable.Columns.Add("VariantUrl");

            _SalesOrderDetailDataTable.Columns.Add("Name");
            _SalesOrderDetailDataTable.Columns.Add("SKU");
            _SalesOrderDetailDataTable.Columns.Add("DynamicFormResult");
            _SalesOrderDetailDataTable.Columns.Add("Options");
            _SalesOrderDetailDataTable.Columns.Add("Price");
            _SalesOrderDetailDataTable.Columns.Add("Quantity", typeof(double));
            _SalesOrderDetailDataTable.Columns.Add("Amount");

            var _SalesOrder = CartController.Instance.GetSalesOrderFromCart(PortalId);

            // A missing order or an order with no lines hides the whole cart panel, and the totals
            // are left as they were.
            if (_SalesOrder == null || _SalesOrder.SalesOrderDetails.Count == 0) {
                CartPanel.Visible = false;
            } else {
                CartPanel.Visible = true;

                ProductController _ProductController = new ProductController();

                // Add items to cart
                foreach (SalesOrderDetail _SalesOrderDetail in _SalesOrder.SalesOrderDetails.Where(c => !c.ParentSalesOrderDetailID.HasValue)) {

                    ProductVariant _ProductVariant = new ProductVariantController().GetProductVariant(_SalesOrderDetail.ProductVariantID);

                    var _DataRow = _SalesOrderDetailDataTable.NewRow();
                    _DataRow["SalesOrderDetailID"] = _SalesOrderDetail.SalesOrderDetailID;

                    // Load the the product
                    Product _Product = _ProductController.GetProduct(_ProductVariant.ProductID);

                    // Load the see details link
                    if (_Product.Published) {

                        Int32 _ProductDetailTabId = Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.ProductDetail, true);

                        var _QueryStringKeyValuePairs = new[] { 
                            Global.QueryStringKeys.ProductID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(_Product.ProductID.ToString(), (string.IsNullOrEmpty(ContentLocale.GetValue(_Product.UrlName)) ? ContentLocale.GetValue(_Product.Name) : ContentLocale.GetValue(_Product.UrlName)))), 
                            Global.QueryStringKeys.ProductVariantID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(_ProductVariant.ProductVariantID.ToString(), _ProductVariant.GetLocalizedUrlNameOrDefault()))
                        };
                        _DataRow["VariantUrl"] = DotNetNuke.Common.Globals.NavigateURL(
                            (string.IsNullOrEmpty(_Product.ProductDetailUrl) ? _ProductDetailTabId : Util.GetLocalizedTabID(Int32.Parse(_Product.ProductDetailUrl), PortalId)),
                            null,
                            _QueryStringKeyValuePairs);

                    }

                    // Load the gallery image
                    var _Gallery = new GalleryController().GetDefaultGalleryByProductVariant(_SalesOrderDetail.ProductVariantID, GalleryFormatType.Icon);
                    // Uses the variant's icon image first and the product's icon image when the
                    // variant has none.
                    if (_Gallery == null) _Gallery = new GalleryController().GetDefaultGalleryByProduct(_Product.ProductID, GalleryFormatType.Icon);

                    _DataRow["ImageWidth"] = Unit.Pixel(Configuration.GalleryProductsThumbnailWidth);
                    if (_Gallery != null) {
                        _DataRow["ImagePath"] = "/Portals/" + PortalId + "/ProductFile/" + ContentLocale.GetValue(_Gallery.MediaFile);
                        _DataRow["ImageCaption"] = ContentLocale.GetValue(_Gallery.AlternateText);
                        // This column is true only when an icon image was found, so it follows
                        // image presence rather than any product setting.
                        _DataRow["IsConfigurable"] = true;
                    } else {
                        _DataRow["IsConfigurable"] = false;
                    }

                    // Shows "Product - Variant", or just the product name when the variant name is
                    // empty.
                    _DataRow["Name"] = ContentLocale.GetValue(_ProductVariant.Product.Name) + (string.IsNullOrEmpty((string) ContentLocale.GetValue(_ProductVariant.Name)) ? "" : " - " + ContentLocale.GetValue(_ProductVariant.Name));

                    _DataRow["SKU"] = _ProductVariant.SKU;

                    // Builds HTML from the saved form XML. Control placeholders are removed from
                    // each item's Format text, and the label and each of its values are
                    // HTML-encoded before being wrapped in markup.
                    if (_SalesOrderDetail.DynamicFormResult != null) {
                        var _DynamicFormResultBuilder = "";
                        foreach (var _Item in _SalesOrderDetail.DynamicFormResult.Descendants("Item")) {
                            string _HtmlFormat = _Item.Attribute("Format").Value.Replace("<TextBox />", "").Replace(@"<DropDownList ItemType=""None"" />", "").Replace(@"<DropDownList ItemType=""SalesTaxRateAreaRequest"" />", "").Replace(@"<AddressVerification />", "").Replace(@"<CaptchaControl />", "");
                            _DynamicFormResultBuilder = _DynamicFormResultBuilder + "<div class=\"DynamicFormResult_Item\"><strong>" + System.Web.HttpUtility.HtmlEncode(_HtmlFormat) + "</strong><br>";
                            foreach (var _Value in XUtil.GetValues(_Item)) {
                                _DynamicFormResultBuilder = _DynamicFormResultBuilder + " &nbsp; &nbsp; &nbsp; " + System.Web.HttpUtility.HtmlEncode(_Value) + "<br>";
                            }
                        }
                        _DataRow["DynamicFormResult"] = _DynamicFormResultBuilder;
                    }

                    // Each child line is listed by its product and variant name, with its part
                    // quantity indented below.
                    if (_SalesOrderDetail.SalesOrderDetails.Count > 0) {
                        var _OptionsBuilder = "";
                        foreach (var _SalesOrderDetailComponent in _SalesOrderDetail.SalesOrderDetails) {
                            _OptionsBuilder = _OptionsBuilder + "<div class=\"SalesOrderDetailComponent_ProductName\"><strong>" + System.Web.HttpUtility.HtmlEncode(ContentLocale.GetValue(_SalesOrderDetailComponent.ProductName) + (string.IsNullOrEmpty((string) ContentLocale.GetValue(_SalesOrderDetailComponent.ProductVariantName)) ? "" : " - " + ContentLocale.GetValue(_SalesOrderDetailComponent.ProductVariantName))) + "</strong><br>";
                            _OptionsBuilder = _OptionsBuilder + " &nbsp; &nbsp; &nbsp; " + System.Web.HttpUtility.HtmlEncode(_SalesOrderDetailComponent.PartQuantity) + "</div>";
                        }

                        _DataRow["Options"] = _OptionsBuilder;
                    }

                    _DataRow["Price"] = CurrencyController.Instance.FormatCurrency(PortalId, _SalesOrderDetail.CombinedPrice);

                    // Recurring items get the same interval suffix as the price preview.
                    if (_ProductVariant.RecurringInterval > 0) {
                        _DataRow["Price"] = _DataRow["Price"] + string.Format(DotNetNuke.Services.Localization.Localization.GetString(Global.LocalizedStrings.Format_RecurringInterval, Global.FilePaths.LocalSharedResourceFile),
                            (_ProductVariant.RecurringInterval == 1) ? "" : (object) _ProductVariant.RecurringInterval,
                            DotNetNuke.Services.Localization.Localization.GetString(_ProductVariant.RecurringIntervalType.ToString(), Global.FilePaths.LocalRecurringIntervalTypeResourceFile));
                    }

                    _DataRow["Quantity"] = _SalesOrderDetail.Quantity;
                    _DataRow["Amount"] = CurrencyController.Instance.FormatCurrency(PortalId, _SalesOrderDetail.CombinedAmount);

                    _SalesOrderDetailDataTable.Rows.Add(_DataRow);
                }

                // The totals come straight from the sales order, not from the rows added here.
                SubTotalLabel.Text = CurrencyController.Instance.FormatCurrency(PortalId, _SalesOrder.SubTotalAmount);
                TaxesLabel.Text = CurrencyController.Instance.FormatCurrency(PortalId, _SalesOrder.TotalTaxAmount);
                TotalLabel.Text = CurrencyController.Instance.FormatCurrency(PortalId, _SalesOrder.TotalAmount);

            }

            SalesOrderDetailGridView.DataSource = _SalesOrderDetailDataTable;
            SalesOrderDetailGridView.DataBind();

        }

        /// <summary>
        /// Saves the typed quantities first so the checks and the checkout page see them. When
        /// validation fails the method stops, and the messages and hidden checkout button stay on
        /// the page.
        /// </summary>
        protected void CheckoutLinkButton_Click(object sender, EventArgs e) {

            UpdateCart();

            if (!ValidateCart()) return;

            // Passing false means the rest of this request still runs after the redirect is set.
            Response.Redirect(
                DotNetNuke.Common.Globals.NavigateURL(
                    Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.Checkout, true)
                    ), false);

        }

        /// <summary>
        /// Reads every quantity box in the grid and sends them to the cart in one call, keyed by
        /// sales order detail ID. If an ID appears twice, the last box read wins.
        /// </summary>
        private void UpdateCart() {

            // Gets sales payments from the session
            var _SalesPayments = CartController.Instance.GetSalesPaymentsFromSession(PortalId);

            var _Quantities = new Dictionary<int, int>();
            foreach (GridViewRow _GridViewRow in SalesOrderDetailGridView.Rows) {
                if (_GridViewRow.RowType == DataControlRowType.DataRow) {
                    // DataItemIndex is the row's index in the bound table, used here to find its
                    // key.
                    var _ID = (int) SalesOrderDetailGridView.DataKeys[_GridViewRow.DataItemIndex].Value;
                    _Quantities[_ID] = System.Convert.ToInt32(((DnnNumericTextBox) _GridViewRow.FindControl("QuantityDnnNumericTextBox")).Value);
                }
            }
            CartController.Instance.UpdateProductFromCart(
                PortalId,
                _Quantities,
                _SalesPayments,
                UserInfo,
                Request.UserHostAddress);

        }

        /// <summary>
        /// Returns false and shows each order message joined with line breaks, also hiding
        /// checkout. With no order, or an order that passes, checkout shows and it returns true.
        /// </summary>
        private bool ValidateCart() {
            var _SalesOrder = CartController.Instance.GetSalesOrderFromCart(PortalId);

            if (_SalesOrder != null) {

                var _SalesOrderValidationMessage = new SalesOrderController().Validate(_SalesOrder, UserInfo, Request.UserHostAddress, PortalId);
                if (_SalesOrderValidationMessage.Count > 0) {
                    SummaryLabel.Visible = true;
                    SummaryLabel.Text = string.Join("<br>", _SalesOrderValidationMessage.Select(c => c.GetMessage()).ToArray());
                    CheckoutLinkButton.Visible = false;
                    return false;
                }

            }
            CheckoutLinkButton.Visible = true;
            return true;
        }

    }

}
