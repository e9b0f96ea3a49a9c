/*
 * Quick-order storefront control: a customer types part of a product name, picks a product and one
 * of its purchasable variants, sees its computed price, allowed quantity range and reward points,
 * and adds it to a cart shown in a grid below. Search runs from the combo box's on-demand item
 * request, through the product selection that fills the variant list, to SearchProduct_Update,
 * which prices the chosen variant and decides whether it can be added from here at all. The typed
 * search text is kept in SessionStore so the variant list can preselect a variant whose SKU
 * matches it exactly. Each cart change (add, quantity update, delete, checkout) goes through
 * CartController, and the add, update and delete paths then rebuild the grid with Cart_Show.
 * Update, delete and checkout run Cart_Validate, so order errors appear before checkout.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Linq;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using Telerik.Web.UI;
using Fenrotor.Business.Fenrotor.SolmeTec;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;
using DotNetNuke.Web.UI.WebControls;
using DotNetNuke.Common;
using DotNetNuke.Framework;
using Fenrotor.Xml.Linq;
using Fenrotor.Data.Dnn;
using Fenrotor.Collections.Generic;

#endregion

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.QuickOrder.Standard3
{
    public partial class Display : StorefrontPortalModuleBase
    {
        #region Event Handlers

        /// <summary>
        /// Runs on every request, but the search and cart are only initialised on the first one;
        /// after that, the controls keep their state across postbacks and the event handlers
        /// refresh them.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Registers the ASP.NET AJAX script manager when AJAX is available, which the
            // UpdatePanel and UpdateProgress on this control rely on.
            if (DotNetNuke.Framework.AJAX.IsInstalled ())
            {
                DotNetNuke.Framework.AJAX.RegisterScriptManager ();
            }
            // Points the resource file at this control's own file name: with no ID the file name
            // is appended to the base path, otherwise the ID inside the path is replaced by it.
            LocalResourceFile = ID == null ? LocalResourceFile + Path.GetFileName (AppRelativeVirtualPath) : LocalResourceFile.Replace (ID, Path.GetFileName (AppRelativeVirtualPath));

            // Column headers are localized on every request, before any postback handler binds the
            // grid.
            Localization.LocalizeGridView (ref SalesOrderDetailGridView, LocalResourceFile);
            if (!IsPostBack)
            {
                // Starting state: no variants, cleared price fields, and the current cart
                // rendered, or hidden when it is empty.
                ProductVariantSearchDropDownList.Items.Clear ();
                SearchProductVariant_Reset ();
                Cart_Show ();
            }
        }

        /// <summary>
        /// Load-on-demand handler of the product combo box: each request rebuilds the item list
        /// from scratch and clears the variant list and price fields, so a stale selection is never
        /// left priced.
        /// </summary>
        protected void ProductSearchDnnComboBox_ItemsRequested(object sender, RadComboBoxItemsRequestedEventArgs e)
        {
            ProductSearchDnnComboBox.ClearSelection ();
            ProductSearchDnnComboBox.Items.Clear ();
            SearchProductVariant_Reset ();

            // Texts of zero or one character leave the list empty, so a search needs at least two
            // characters.
            if (e.Text.Length > 1)
            {
                var productController = new ProductController ();

                // The typed text is stored with a ten-second TimeSpan so that
                // ProductVariantDropDownList_Fill can preselect a variant whose SKU equals it.
                SessionStore.SetValue (Properties.Settings.Default.Storefront_Display_QuickOrder_Standard_Display_ProductPartialSearch, e.Text, TimeSpan.FromSeconds (10));

                var currentResult = 0;
                foreach (var product in productController.GetActivePublishedProductsBySearch (PortalId, e.Text))
                {
                    // The counter is compared before it is incremented, so results one to 51 are
                    // examined and the loop stops at the 52nd; results are counted whether or not
                    // they end up listed.
                    if (currentResult++ > 50)
                        break;

                    // Only products the current user, address and portal may buy are listed; the
                    // item text is the localized name and the item value is the ProductID, which
                    // is parsed later.
                    if (productController.IsAvailableForPurchase (product, null, UserInfo, Request.UserHostAddress, PortalId))
                        ProductSearchDnnComboBox.Items.Add (new RadComboBoxItem (product.Name.GetValue (), product.ProductID.ToString ()));
                }

                // Sorting happens after all items are added, so the list is alphabetical by name
                // rather than in search order.
                ProductSearchDnnComboBox.Sort = RadComboBoxSort.Ascending;
                ProductSearchDnnComboBox.SortItems ();
            }
        }

        /// <summary>
        /// A product pick replaces the variant list and prices the preselected or first variant; an
        /// empty value leaves the search section reset.
        /// </summary>
        protected void ProductSearchDnnComboBox_SelectedIndexChanged(object o, RadComboBoxSelectedIndexChangedEventArgs e)
        {
            SearchProductVariant_Reset ();
            if (ProductSearchDnnComboBox.SelectedValue != "")
            {
                var productController = new ProductController ();
                var product = productController.GetProduct (int.Parse (ProductSearchDnnComboBox.SelectedValue));
                ProductVariantDropDownList_Fill (product);
            }
        }

        /// <summary>
        /// Switching variant re-prices only the price area and keeps the variant list, so the
        /// product is reloaded from the variant's ProductID.
        /// </summary>
        protected void ProductVariantSearchDropDownList_SelectedIndexChanged(object o, EventArgs e)
        {
            SearchProduct_Reset ();
            if (ProductVariantSearchDropDownList.SelectedValue != "")
            {
                var productVariantController = new ProductVariantController ();
                var productVariant = productVariantController.GetProductVariant (int.Parse (ProductVariantSearchDropDownList.SelectedValue));
                var product = new ProductController ().GetProduct (productVariant.ProductID);
                SearchProduct_Update (product, productVariant);
            }
        }
        #endregion

        #region Event Handlers - Search Section

        /// <summary>
        /// Clears the variant list as well as everything SearchProduct_Reset clears; used whenever
        /// the product choice is lost or changes.
        /// </summary>
        private void SearchProductVariant_Reset()
        {
            ProductVariantSearchDropDownList.Items.Clear ();
            SearchProduct_Reset ();
        }

        /// <summary>
        /// Lists the product's active, published variants that the user can buy, then prices one of
        /// them.
        /// </summary>
        private void ProductVariantDropDownList_Fill(Product product)
        {
            ProductVariantSearchDropDownList.Items.Clear ();
            var productVariantController = new ProductVariantController ();
            var productVariants = productVariantController.GetActivePublishedProductVariants (product.ProductID);
            // Walks backwards so RemoveAt never shifts an element that has not yet been checked.
            for (var i = productVariants.Count - 1; i >= 0; i--)
            {
                if (productVariantController.IsAvailableForPurchase (productVariants[i], null, UserInfo, Request.UserHostAddress, PortalId) == false)
                    productVariants.RemoveAt (i);
            }
            foreach (var productVariant in productVariants)
            {
                var item = new ListItem ();
                item.Value = productVariant.ProductVariantID.ToString ();
                item.Text = productVariant.Name.GetValue ();

                // A variant without a SKU shows only its name; one with a SKU shows the name, a
                // separator setting and the SKU.
                if (!string.IsNullOrEmpty (productVariant.SKU))
                {
                    item.Text += Properties.Settings.Default.Storefront_Display_QuickOrder_Standard_Display_ProductSKU + productVariant.SKU;

                    var productPartialSearch = (string) SessionStore.GetValue (Properties.Settings.Default.Storefront_Display_QuickOrder_Standard_Display_ProductPartialSearch);

                    // Case-insensitive exact match: a search for "ab-12" selects a variant with
                    // SKU "AB-12", but "ab" selects nothing here.
                    if (!string.IsNullOrEmpty (productPartialSearch) && productVariant.SKU.ToLower () == productPartialSearch.ToLower ())
                        item.Selected = true;
                }
                ProductVariantSearchDropDownList.Items.Add (item);
            }

            // Restores the default quantity of 1 and the hidden buttons before pricing, so
            // SearchProduct_Update starts from a clean state.
            SearchProduct_Reset ();

            // With no purchasable variant the section stays reset and nothing can be added.
            if (productVariants.Count > 0)
            {
                // Prices the SKU-matched variant when one was selected, otherwise the first listed
                // one, which is also the item the drop-down list shows by default.
                var currentProductVariant =
                    !string.IsNullOrEmpty (ProductVariantSearchDropDownList.SelectedValue)
                        ? productVariants.Where (pv => pv.ProductVariantID == int.Parse (ProductVariantSearchDropDownList.SelectedValue)).FirstOrDefault ()
                        : productVariants.Where (pv => pv.ProductVariantID == int.Parse (ProductVariantSearchDropDownList.Items[0].Value)).FirstOrDefault ();
                SearchProduct_Update (product, currentProductVariant);
            }
        }

        /// <summary>
        /// Blanks all price and reward text, hides add-to-cart and the detail link, and sets the
        /// quantity back to 1; it leaves panel visibility and CSS classes as they are.
        /// </summary>
        private void SearchProduct_Reset()
        {
            SalePriceValueLabel.Text = "";
            SaleRecurringLabel.Text = "";
            PriceValueLabel.Text = "";
            RecurringLabel.Text = "";
            RewardsPointRewardLabel.Text = "";
            AddToCartLinkButton.Visible = false;
            QuantitySearchDnnNumericTextBox.Value = 1;
            SeeDetailsHyperLink.Visible = false;
        }

        /// <summary>
        /// Fills the price area for one variant and decides step by step whether it may be added
        /// from here; after the button is shown below, each later check can only hide it again.
        /// </summary>
        private void SearchProduct_Update(Product product, ProductVariant productVariant)
        {
            var productVariantController = new ProductVariantController ();
            var taxClassController = new TaxClassController ();

            AddToCartLinkButton.Visible = true;
            SeeDetailsHyperLink.Visible = true;
            var tabID = Global.GetLocalizedDefaultModuleTabID (PortalId, Global.ModuleDefinitionNames.ProductDetail, true);

            // The ProductID and ProductVariantID query values each pair the id with a URL name
            // (falling back to the product name) through Util.OptimizeQueryValue, and are
            // URL-encoded.
            var parameters = new List<string> ();
            parameters.Add (Global.QueryStringKeys.ProductID + Properties.Settings.Default.Core_Global_EqualsSymbol + Server.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString (), (string.IsNullOrEmpty (product.UrlName.GetValue ()) ? product.Name.GetValue () : product.UrlName.GetValue ()))));
            parameters.Add (Global.QueryStringKeys.ProductVariantID + Properties.Settings.Default.Core_Global_EqualsSymbol + Server.UrlEncode(Util.OptimizeQueryValue(productVariant.ProductVariantID.ToString (), productVariant.GetLocalizedUrlNameOrDefault ())));

            // A product with its own ProductDetailUrl holds a tab id there, which is parsed and
            // localized; otherwise the portal's default product detail tab is used.
            SeeDetailsHyperLink.NavigateUrl = Globals.NavigateURL (string.IsNullOrEmpty (product.ProductDetailUrl) ? tabID : Util.GetLocalizedTabID (int.Parse (product.ProductDetailUrl), PortalId), "", parameters.ToArray ());

            // The variant's dynamic form code takes precedence; the product's code is used only
            // when the variant's is of the default type.
            var code = new Code (productVariant.DynamicFormCode);
            if (code.Type == CodeType.Default)
                code = new Code (product.DynamicFormCode);
            // Variants that need a form, have active components or are not sold in whole units
            // must be set up on the detail page, so a warning replaces the button.
            if (code.Type != CodeType.Default || productVariant.ActiveProductComponents.Count() > 0 || productVariant.InventoryUnitType != InventoryUnitType.Units)
            {
                AddToCartLinkButton.Visible = false;
                MessagePlaceHolder.Controls.Add (Skin.GetModuleMessageControl (null, Localization.GetString (Global.LocalizedStrings.Message_AddToCartFromProductDetailOnly, Global.FilePaths.LocalSharedResourceFile), ModuleMessage.ModuleMessageType.YellowWarning));
            }

            // Stock is only checked when the variant tracks inventory (non-null); enough stock for
            // the default quantity caps the range at the stock level, too little shows a sold-out
            // warning.
            var defaultQuantity = productVariant.DefaultQuantity;
            QuantitySearchRangeValidator.MaximumValue = "";
            if (productVariant.Inventory != null)
            {
                if (productVariant.Inventory >= defaultQuantity)
                    QuantitySearchRangeValidator.MaximumValue = productVariant.Inventory.Value.ToString ();
                else
                {
                    AddToCartLinkButton.Visible = false;
                    MessagePlaceHolder.Controls.Add (Skin.GetModuleMessageControl (null, Localization.GetString (Global.LocalizedStrings.Message_ProductSoldOut, Global.FilePaths.LocalSharedResourceFile), ModuleMessage.ModuleMessageType.YellowWarning));
                }
            }
            // Products that cannot be ordered online lose the button without any message.
            if (!product.AllowInternetOrder)
            {
                AddToCartLinkButton.Visible = false;
            }

            // A blank box becomes 1; the range minimum is 1 unless the variant sets its own
            // minimum, and a smaller entered value is raised to it, e.g. 1 becomes 6 for a minimum
            // of 6.
            if (QuantitySearchDnnNumericTextBox.Text == "")
                QuantitySearchDnnNumericTextBox.Text = "1";
            QuantitySearchRangeValidator.MinimumValue = "1";
            if (productVariant.MinOrderQuantity != null)
            {
                QuantitySearchRangeValidator.MinimumValue = productVariant.MinOrderQuantity.Value.ToString ();

                if (QuantitySearchDnnNumericTextBox.Value < productVariant.MinOrderQuantity)
                    QuantitySearchDnnNumericTextBox.Text = productVariant.MinOrderQuantity.Value.ToString ();
            }
            // When neither stock nor MaxOrderQuantity limits it, this fixed value is the upper bound of the range.
            if (QuantitySearchRangeValidator.MaximumValue == "")
                QuantitySearchRangeValidator.MaximumValue = "214748363";
            // The order maximum only replaces the cap when stock is untracked or larger: stock 20
            // and maximum 5 gives 5, while stock 3 and maximum 5 keeps 3.
            if (productVariant.MaxOrderQuantity != null && (productVariant.Inventory == null || productVariant.MaxOrderQuantity < productVariant.Inventory))
                QuantitySearchRangeValidator.MaximumValue = productVariant.MaxOrderQuantity.Value.ToString ();

            // When minimum and maximum are equal the quantity is fixed, so the box is locked at
            // the value set above.
            if (productVariant.MinOrderQuantity != null && productVariant.MaxOrderQuantity == productVariant.MinOrderQuantity)
                QuantitySearchDnnNumericTextBox.Enabled = false;
            else
                QuantitySearchDnnNumericTextBox.Enabled = true;

            // Combo parts are those that are selected, not deleted and have a positive default
            // quantity, taken across all active components; they are combined into the variant
            // before pricing so the Combined prices include them.
            var comboProductPartList = productVariant.ActiveProductComponents.SelectMany (pc => pc.ProductParts).Where (pp => !pp.Deleted && pp.Selected && pp.DefaultQuantity > 0).ToList ();
            productVariant.Combine (comboProductPartList);

            // Each part is priced for its own quantity times the ordered quantity: a part with
            // quantity 2 and 3 ordered is priced for 6.
            var quantity = int.Parse(QuantitySearchDnnNumericTextBox.Text);
            CartController.Instance.CalculateProduct (productVariant, null, quantity, null, null, null, UserInfo, Request.UserHostAddress, PortalId);
            comboProductPartList.ForEach (productPart => CartController.Instance.CalculateProduct (productPart.ProductVariant, productPart, productPart.Quantity*quantity, null, null, null, UserInfo, Request.UserHostAddress, PortalId));
            // Tax is estimated only in tax-inclusive display mode, for the variant and once for
            // each distinct combined variant, using the portal's default country.
            if (Configuration.GeneralPriceDisplayMode == PriceDisplayMode.IncludeTax)
            {
                taxClassController.EstimateProductTax (product, productVariant, null, null, null, PortalId, Global.GetDefaultCountry (PortalId).IsoAlpha2Code, UserInfo, SalesOrderOriginType.Storefront);
                productVariant.CombinedProductVariants.Distinct ().ToList ().ForEach (combinedVariant => taxClassController.EstimateProductTax (combinedVariant.Product, combinedVariant, null, null, null, PortalId, Global.GetDefaultCountry (PortalId).IsoAlpha2Code, UserInfo, SalesOrderOriginType.Storefront));
            }

            // A combined promotion price shows the sale panel and appends the sale style setting
            // to the price panel's CssClass; without one, the sale panel is hidden and the sale
            // CSS class setting is stripped from it.
            if (productVariant.CombinedPromotionPrice != null)
            {
                SalePricePanel.Visible = true;
                SalePriceValueLabel.Text = Configuration.GeneralPriceDisplayMode == PriceDisplayMode.IncludeTax
                    ? CurrencyController.Instance.FormatCurrency (PortalId, productVariant.CombinedPromotionPrice.Value, productVariant.CombinedPromotionPriceWithTax.Value)
                    : CurrencyController.Instance.FormatCurrency (PortalId, productVariant.CombinedPromotionPrice.Value);
                PricePanel.CssClass += Properties.Settings.Default.Storefront_Display_QuickOrder_Standard_Display_SalePriceStyle;
            }
            else
            {
                SalePricePanel.Visible = false;
                SalePriceValueLabel.Text = "";
                PricePanel.CssClass = PricePanel.CssClass.Replace (Properties.Settings.Default.Storefront_Display_QuickOrder_Standard_Display_SalePriceCSSClass, "");
            }
            PriceValueLabel.Text = Configuration.GeneralPriceDisplayMode == PriceDisplayMode.IncludeTax
                ? CurrencyController.Instance.FormatCurrency (PortalId, productVariant.CombinedPrice, productVariant.CombinedPriceWithTax)
                : CurrencyController.Instance.FormatCurrency (PortalId, productVariant.CombinedPrice);
            // An interval of 1 passes an empty count so the format reads as a single period, an
            // interval of 3 passes "3", and 0 means no recurring text.
            if (productVariant.RecurringInterval == 0)
                RecurringLabel.Text = "";
            else
            {
                RecurringLabel.Text = string.Format (Localization.GetString (Global.LocalizedStrings.Format_RecurringInterval, Global.FilePaths.LocalSharedResourceFile),
                    productVariant.RecurringInterval == 1 ? "" : productVariant.RecurringInterval.ToString (), Localization.GetString (productVariant.RecurringIntervalType.ToString (), Global.FilePaths.LocalRecurringIntervalTypeResourceFile));
            }
            // The sale label shares the recurring text, copied before a price text override clears
            // the regular label.
            SaleRecurringLabel.Text = RecurringLabel.Text;
            // A localized price text replaces the formatted price, swaps the panel's price class
            // for the retail one, and hides both the sale panel and the recurring text.
            if (!string.IsNullOrEmpty (productVariant.PriceText.GetValue ()))
            {
                PriceValueLabel.Text = productVariant.PriceText.GetValue ();
                PricePanel.CssClass = PricePanel.CssClass.Replace (Properties.Settings.Default.Storefront_Display_QuickOrder_Standard_Display_PriceCSSClass, "") + Properties.Settings.Default.Storefront_Display_QuickOrder_Standard_Display_RetailPriceCSSClass;
                SalePricePanel.Visible = false;
                RecurringLabel.Text = "";
            }

            // Reward points show the variant's explicit RewardPoints first, else points converted
            // from its PromotionPrice, else points converted from its regular Price.
            if (Configuration.RewardsPointActive &&
                Configuration.RewardsPointRewardOrderActive &&
                productVariant.AllowRewardsPoint)
            {
                RewardsPointRewardPanel.Visible = true;
                if (productVariant.RewardPoints != null)
                    RewardsPointRewardLabel.Text = productVariant.RewardPoints.ToString ();
                else if (productVariant.PromotionPrice != null)
                    RewardsPointRewardLabel.Text = new RewardsPointController ().GetEquivalentPointsForReward ((decimal)productVariant.PromotionPrice, PortalId).ToString ();
                else
                    RewardsPointRewardLabel.Text = new RewardsPointController ().GetEquivalentPointsForReward (productVariant.Price, PortalId).ToString ();
            }
            else
                RewardsPointRewardPanel.Visible = false;
        }
        #endregion

        #region Event Handlers - Cart Section

        /// <summary>
        /// Acts only when the quantity validators pass; the variant comes from the drop-down list
        /// and the quantity from the numeric box, and an empty form result is attached.
        /// </summary>
        protected void AddToCartLinkButton_Click(object sender, EventArgs e)
        {
            if (Page.IsValid)
            {
                var productVariant = new ProductVariantController ().GetProductVariant (int.Parse (ProductVariantSearchDropDownList.SelectedValue));
                var product = new ProductController ().GetProduct (productVariant.ProductID);
                CartController.Instance.AddProductToCart (PortalId, productVariant, null, (int)QuantitySearchDnnNumericTextBox.Value.Value, null, null, ProductVariant.EmptyDynamicFormResult, UserInfo, Request.UserHostAddress, null);

                // After adding, the cart is redrawn and the whole search section is cleared for
                // the next item.
                Cart_Show ();
                ProductSearchDnnComboBox.Text = "";
                ProductSearchDnnComboBox.ClearSelection ();
                ProductSearchDnnComboBox.Items.Clear ();
                SearchProductVariant_Reset ();
            }
        }

        /// <summary>
        /// The grid's select command serves as the quantity update: validated quantities are saved,
        /// the grid is rebuilt, and the cart is checked for errors.
        /// </summary>
        protected void SalesOrderDetailGridView_SelectedIndexChanged(object sender, EventArgs e)
        {
            Page.Validate ();
            if (Page.IsValid)
            {
                Cart_Update ();
                Cart_Show ();
                Cart_Validate ();
            }
        }

        /// <summary>
        /// Cancels the grid's own delete; the line with the row's SalesOrderDetailID data key is
        /// deleted through the cart controller instead, and the grid is rebuilt from the cart.
        /// </summary>
        protected void SalesOrderDetailGridView_RowDeleting(object sender, GridViewDeleteEventArgs e)
        {
            e.Cancel = true;
            CartController.Instance.DeleteProductFromCart (PortalId, (int)SalesOrderDetailGridView.DataKeys[e.RowIndex].Value, UserInfo, Request.UserHostAddress);
            Cart_Show ();
            Cart_Validate ();
        }

        /// <summary>
        /// Rebuilds the cart grid from the current cart on every call, using a fresh DataTable
        /// whose column names come from settings.
        /// </summary>
        private void Cart_Show()
        {
            var dataTable = new DataTable ();
            dataTable.Columns.Add (Properties.Settings.Default.Storefront_Display_QuickOrder_Standard_Display_Column_SalesOrderDetailID, typeof (int));
            dataTable.Columns.Add (Properties.Settings.Default.Storefront_Display_QuickOrder_Standard_Display_Column_ThumbnailWidth, typeof (Unit));
            dataTable.Columns.Add (Properties.Settings.Default.Storefront_Display_QuickOrder_Standard_Display_Column_ImageURL);
            dataTable.Columns.Add (Properties.Settings.Default.Storefront_Display_QuickOrder_Standard_Display_Column_AlternateText);
            dataTable.Columns.Add (Properties.Settings.Default.Storefront_Display_QuickOrder_Standard_Display_Column_ImageVisible, typeof (int));
            dataTable.Columns.Add (Properties.Settings.Default.Storefront_Display_QuickOrder_Standard_Display_Column_ProductName);
            dataTable.Columns.Add (Properties.Settings.Default.Storefront_Display_QuickOrder_Standard_Display_Column_SKU);
            dataTable.Columns.Add (Properties.Settings.Default.Storefront_Display_QuickOrder_Standard_Display_Column_DynamicFormXml);
            dataTable.Columns.Add (Properties.Settings.Default.Storefront_Display_QuickOrder_Standard_Display_Column_ComponentProductNames);
            dataTable.Columns.Add (Properties.Settings.Default.Storefront_Display_QuickOrder_Standard_Display_Column_ProductNavigateUrl);
            dataTable.Columns.Add (Properties.Settings.Default.Storefront_Display_QuickOrder_Standard_Display_Column_CombinedPriceText);
            dataTable.Columns.Add (Properties.Settings.Default.Storefront_Display_QuickOrder_Standard_Display_Column_Quantity, typeof (double));
            dataTable.Columns.Add (Properties.Settings.Default.Storefront_Display_QuickOrder_Standard_Display_Column_QuantityVisible, typeof (bool));
            dataTable.Columns.Add (Properties.Settings.Default.Storefront_Display_QuickOrder_Standard_Display_Column_CombinedAmountText);

            var salesOrderSet = CartController.Instance.GetSalesOrderSetFromCart (PortalId);
            // An empty cart hides the panel but still binds the empty table, which clears any rows
            // left from earlier.
            if (salesOrderSet.IsEmpty ())
                CartPanel.Visible = false;
            else
            {
                CartPanel.Visible = true;

                var productController = new ProductController ();
                var requiredProductController = new RequiredProductController ();

                // Only top-level lines become rows; child lines, which have a parent id, appear
                // inside their parent row as component markup.
                foreach (var so in salesOrderSet.SalesOrderDetails.Where (pvd => !pvd.ParentSalesOrderDetailID.HasValue))
                {
                    var productVariant = new ProductVariantController ().GetProductVariant (so.ProductVariantID);

                    var dataRow = dataTable.NewRow ();
                    dataRow[Properties.Settings.Default.Storefront_Display_QuickOrder_Standard_Display_Column_SalesOrderDetailID] = so.SalesOrderDetailID;

                    var product = productController.GetProduct (productVariant.ProductID);
                    // Unpublished products get no link, so that column stays null.
                    if (product.Published)
                    {
                        var parameters = new[] { Global.QueryStringKeys.ProductID + Properties.Settings.Default.Core_Global_EqualsSymbol + Server.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString (), (string.IsNullOrEmpty (product.UrlName.GetValue ()) ? product.Name.GetValue () : product.UrlName.GetValue ()))), Global.QueryStringKeys.ProductVariantID + Properties.Settings.Default.Core_Global_EqualsSymbol + Server.UrlEncode(Util.OptimizeQueryValue(productVariant.ProductVariantID.ToString (), productVariant.GetLocalizedUrlNameOrDefault ())) };
                        dataRow[Properties.Settings.Default.Storefront_Display_QuickOrder_Standard_Display_Column_ProductNavigateUrl] = Globals.NavigateURL (string.IsNullOrEmpty (product.ProductDetailUrl) ? Global.GetLocalizedDefaultModuleTabID (PortalId, Global.ModuleDefinitionNames.ProductDetail, true) : Util.GetLocalizedTabID (int.Parse (product.ProductDetailUrl), PortalId), "", parameters);
                    }

                    // The variant's default gallery image is preferred, then the product's; with
                    // neither, the image is hidden.
                    var gallery = new GalleryController ().GetDefaultGalleryByProductVariant (so.ProductVariantID, GalleryFormatType.Details);
                    if (gallery == null)
                        gallery = new GalleryController ().GetDefaultGalleryByProduct (product.ProductID, GalleryFormatType.Details);
                    dataRow[Properties.Settings.Default.Storefront_Display_QuickOrder_Standard_Display_Column_ThumbnailWidth] = Unit.Pixel (this.Configuration.GalleryProductsThumbnailWidth);
                    if (gallery != null)
                    {
                        // The image URL joins the application path, the upload directory, the
                        // portal id, a directory setting and the media file name.
                        dataRow[Properties.Settings.Default.Storefront_Display_QuickOrder_Standard_Display_Column_ImageURL] = Properties.Settings.Default.Core_Global_ApplicationPath +
                                                                          Properties.Settings.Default.Core_Global_UploadDirectory + PortalId +
                                                                          Properties.Settings.Default.Storefront_Display_QuickOrder_Standard_Display_ConfigDirectory +
                                                                          gallery.MediaFile.GetValue ();
                        dataRow[Properties.Settings.Default.Storefront_Display_QuickOrder_Standard_Display_Column_AlternateText] = gallery.AlternateText.GetValue ();
                        dataRow[Properties.Settings.Default.Storefront_Display_QuickOrder_Standard_Display_Column_ImageVisible] = true;
                    }
                    else
                        dataRow[Properties.Settings.Default.Storefront_Display_QuickOrder_Standard_Display_Column_ImageVisible] = false;
                    // The row name is the product name, plus a separator and the variant name when
                    // the variant has one.
                    dataRow[Properties.Settings.Default.Storefront_Display_QuickOrder_Standard_Display_Column_ProductName] = productVariant.Product.Name.GetValue () +
                                                                      (string.IsNullOrEmpty (productVariant.Name.GetValue ())
                                                                           ? ""
                                                                           : Properties.Settings.Default.Storefront_Display_QuickOrder_Standard_Display_ProductNameSeparator + productVariant.Name.GetValue ());
                    dataRow[Properties.Settings.Default.Storefront_Display_QuickOrder_Standard_Display_Column_SKU] = productVariant.SKU;

                    // Form answers are rendered as markup: each matching element gives an
                    // HTML-encoded heading built from its name, with the separator replaced and
                    // prefix and control-type markers removed, followed by each of its values,
                    // also encoded.
                    if (so.DynamicFormResult != null)
                    {
                        var parameterMarkup = "";
                        foreach (var element in so.DynamicFormResult.Descendants (Properties.Settings.Default.Storefront_Display_QuickOrder_Standard_Display_XMLNamespace))
                        {
                            var paramName = element.Attribute (Properties.Settings.Default.Storefront_Display_QuickOrder_Standard_Display_NameKey).Value;
                            paramName = paramName.Replace (Properties.Settings.Default.Storefront_Display_QuickOrder_Standard_Display_ParamNameSeparator, Properties.Settings.Default.Storefront_Display_QuickOrder_Standard_Display_ParamNameSeparatorReplacement);
                            paramName = paramName.Replace (Properties.Settings.Default.Storefront_Display_QuickOrder_Standard_Display_ParamsPrefix, "");
                            paramName = paramName.Replace (Properties.Settings.Default.Storefront_Display_QuickOrder_Standard_Display_ImageUploadDateStamp, "");
                            paramName = paramName.Replace (Properties.Settings.Default.Storefront_Display_QuickOrder_Standard_Display_CheckboxListName, "");
                            paramName = paramName.Replace (Properties.Settings.Default.Storefront_Display_QuickOrder_Standard_Display_ListName, "");
                            paramName = paramName.Replace (Properties.Settings.Default.Storefront_Display_QuickOrder_Standard_Display_RadingButtonListName, "");
                            paramName = paramName.Replace (Properties.Settings.Default.Storefront_Display_QuickOrder_Standard_Display_TextBoxName, "");
                            paramName = paramName.Replace (Properties.Settings.Default.Storefront_Display_QuickOrder_Standard_Display_TextAreaName, "");
                            parameterMarkup += Properties.Settings.Default.Storefront_Display_QuickOrder_Standard_Display_ParameterMarkup_L1_Open + HttpUtility.HtmlEncode (paramName) + Properties.Settings.Default.Storefront_Display_QuickOrder_Standard_Display_ParameterMarkup_L1_Close;
                            foreach (var paramValue in element.GetValues ())
                                parameterMarkup += Properties.Settings.Default.Storefront_Display_QuickOrder_Standard_Display_ParameterMarkup_L2_Open + HttpUtility.HtmlEncode (paramValue) + Properties.Settings.Default.Storefront_Display_QuickOrder_Standard_Display_ParameterMarkup_L2_Close;
                        }
                        dataRow[Properties.Settings.Default.Storefront_Display_QuickOrder_Standard_Display_Column_DynamicFormXml] = parameterMarkup;
                    }

                    // Child lines are listed as name, optional variant name and part quantity,
                    // each HTML-encoded.
                    if (so.SalesOrderDetails.Count > 0)
                    {
                        var componentMarkup = "";
                        foreach (var salesOrderDetail in so.SalesOrderDetails)
                        {
                            componentMarkup += Properties.Settings.Default.Storefront_Display_QuickOrder_Standard_Display_ComponentMarkup_BulletOpen + HttpUtility.HtmlEncode (salesOrderDetail.ProductName.GetValue () +
                                                              (string.IsNullOrEmpty (salesOrderDetail.ProductVariantName.GetValue ())
                                                                   ? ""
                                                                   : Properties.Settings.Default.Storefront_Display_QuickOrder_Standard_Display_ProductNameSeparator + salesOrderDetail.ProductVariantName.GetValue ())) +
                                              Properties.Settings.Default.Storefront_Display_QuickOrder_Standard_Display_ComponentMarkup_BulletClose1;
                            componentMarkup += Properties.Settings.Default.Storefront_Display_QuickOrder_Standard_Display_ComponentMarkup_QuantityOpen + HttpUtility.HtmlEncode (salesOrderDetail.PartQuantity) + Properties.Settings.Default.Storefront_Display_QuickOrder_Standard_Display_ComponentMarkup_QuantityClose;
                        }
                        dataRow[Properties.Settings.Default.Storefront_Display_QuickOrder_Standard_Display_Column_ComponentProductNames] = componentMarkup;
                    }

                    dataRow[Properties.Settings.Default.Storefront_Display_QuickOrder_Standard_Display_Column_CombinedPriceText] = CurrencyController.Instance.FormatCurrency (PortalId, so.CombinedPrice);
                    // Recurring variants get the same interval suffix after the unit price as in
                    // the search section.
                    if (productVariant.RecurringInterval > 0)
                    {
                        dataRow[Properties.Settings.Default.Storefront_Display_QuickOrder_Standard_Display_Column_CombinedPriceText] += string.Format (Localization.GetString (Global.LocalizedStrings.Format_RecurringInterval, Global.FilePaths.LocalSharedResourceFile),
                            productVariant.RecurringInterval == 1 ? "" : productVariant.RecurringInterval.ToString (), Localization.GetString (productVariant.RecurringIntervalType.ToString (), Global.FilePaths.LocalRecurringIntervalTypeResourceFile));
                    }

                    // The quantity is shown when any line in salesOrderSet.SalesOrderDetails, not
                    // only top-level ones, requires this line's variant, or when the order is
                    // locked.
                    var showQuantity = false;
                    foreach (var salesOrderDetail in salesOrderSet.SalesOrderDetails)
                    {
                        var requiredProducts = requiredProductController.GetRequiredProductsByProductVariant (salesOrderDetail.ProductVariantID);
                        if (requiredProducts.Where (rp => rp.RequiredProductVariantID == so.ProductVariantID).Any ())
                        {
                            showQuantity = true; break;
                        }
                    }

                    dataRow[Properties.Settings.Default.Storefront_Display_QuickOrder_Standard_Display_Column_Quantity] = so.Quantity;
                    dataRow[Properties.Settings.Default.Storefront_Display_QuickOrder_Standard_Display_Column_QuantityVisible] = (so.SalesOrder.OrderLocked ? true : showQuantity);
                    dataRow[Properties.Settings.Default.Storefront_Display_QuickOrder_Standard_Display_Column_CombinedAmountText] = CurrencyController.Instance.FormatCurrency (PortalId, so.CombinedAmount);
                    dataTable.Rows.Add (dataRow);
                }

                // Totals come from the sales order set as computed by the cart controller.
                SubTotalLabel.Text = CurrencyController.Instance.FormatCurrency (PortalId, salesOrderSet.SubTotalAmount);
                TaxesLabel.Text = CurrencyController.Instance.FormatCurrency (PortalId, salesOrderSet.TotalTaxAmount);
                TotalLabel.Text = CurrencyController.Instance.FormatCurrency (PortalId, salesOrderSet.TotalAmount);

                RewardsPointQualifiedPanel.Visible = Configuration.RewardsPointActive && Configuration.RewardsPointRewardOrderActive;
                // Point earnings are calculated into salesOrderSet first, so
                // RewardsPointsQualified is read only after that call.
                if (RewardsPointQualifiedPanel.Visible)
                {
                    new RewardsPointController ().CalculatePointEarnings (salesOrderSet, PortalId);
                    RewardsPointQualifiedLabel.Text = salesOrderSet.RewardsPointsQualified.ToString ();
                }
            }

            SalesOrderDetailGridView.DataSource = dataTable;
            SalesOrderDetailGridView.DataBind ();
        }

        /// <summary>
        /// Collects each data row's quantity box keyed by its SalesOrderDetailID and sends them in
        /// one update together with the session's payments; a repeated id keeps its last value.
        /// </summary>
        private void Cart_Update()
        {
            var salesPayments = CartController.Instance.GetSalesPaymentsFromSession (PortalId);

            var updatedSalesOrderDetails = new Dictionary<int, int> ();
            foreach (var row in SalesOrderDetailGridView.Rows)
            {
                if (((GridViewRow)row).RowType == DataControlRowType.DataRow)
                {
                    var salesOrderDetailID = (int)SalesOrderDetailGridView.DataKeys[((GridViewRow)row).DataItemIndex].Value;
                    updatedSalesOrderDetails[salesOrderDetailID] = System.Convert.ToInt32 (((DnnNumericTextBox)((GridViewRow)row).FindControl (Properties.Settings.Default.Storefront_Display_QuickOrder_Standard_Display_QuantityControl)).Value);
                }
            }

            CartController.Instance.UpdateProductFromCart (PortalId, updatedSalesOrderDetails, salesPayments, UserInfo, Request.UserHostAddress);
        }

        /// <summary>
        /// Quantities typed in the grid are saved before validating, so checkout sees the edits;
        /// any validation error stops the redirect.
        /// </summary>
        protected void CheckoutLinkButton_Click(object sender, EventArgs e)
        {
            Cart_Update ();
            if (!Cart_Validate ()) return;

            // Passing false lets the request finish normally instead of ending the response at
            // once.
            Response.Redirect (Globals.NavigateURL (Global.GetLocalizedDefaultModuleTabID (PortalId, Global.ModuleDefinitionNames.Checkout, true)), false);
        }

        /// <summary>
        /// A missing cart counts as valid; otherwise all validation messages are joined with a
        /// delimiter into one red error, and the checkout button is hidden.
        /// </summary>
        private bool Cart_Validate()
        {
            var salesOrder = CartController.Instance.GetSalesOrderFromCart (PortalId);
            if (salesOrder != null)
            {
                var validationResults = new SalesOrderController ().Validate (salesOrder, UserInfo, Request.UserHostAddress, PortalId);
                if (validationResults.Count > 0)
                {
                    MessagePlaceHolder.Controls.Add (Skin.GetModuleMessageControl (null, string.Join (Properties.Settings.Default.Storefront_Display_QuickOrder_Standard_Display_Delimiter, validationResults.Select (x => x.GetMessage ()).ToArray ()), ModuleMessage.ModuleMessageType.RedError));
                    CheckoutLinkButton.Visible = false;
                    return false;
                }
            }
            return true;
        }
        #endregion
    }
}
