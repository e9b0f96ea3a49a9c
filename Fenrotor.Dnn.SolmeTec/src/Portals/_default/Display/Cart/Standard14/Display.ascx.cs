/*
 * Shows the shopping cart of a DNN portal. On every request Page_Load loads the order set from the
 * cart and the payments from the session, then works out the product-detail tab. Only the first
 * render fills the line grid, coupon list, shipping/tax estimate form and cross-sell offers. The
 * event handlers change the shared salesOrderSet, recalculate it through CartController, save it
 * with SalesOrderController.Update, then call BindSalesOrderSet and ValidateSalesOrderSet again.
 * Those two must run in that order, because binding shows the checkout button for a non-empty cart
 * and validation hides it when there are errors.
 */
#region - Using Directives -

using static Fenrotor.Business.Fenrotor.SolmeTec.Global;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI.WebControls;
using System.Xml.Linq;
using System.Text.RegularExpressions;
using DotNetNuke.Common.Lists;
using DotNetNuke.Data;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Services.Localization;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.UI.Skins;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Globalization;
using Fenrotor.Web.Mvc.Dnn;
using Fenrotor.Xml.Linq;

#endregion

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Cart.Standard14
{
	public partial class Display : StorefrontPortalModuleBase
	{
		#region " Constants "

		/// <summary>
		/// Put into cross-sell add-to-cart and buy-now URLs as the quantity query value.
		/// CrosssellProductListView_ItemDataBound later replaces the same literal text with a
		/// script expression or with "1".
		/// </summary>
		private const string QuantityToken = "__Quantity__";

		#endregion

		#region " Private Members "

		/// <summary>
		/// Loaded again in Page_Load on every request, postbacks included, so every handler works
		/// on the current cart. Handlers change it in place and then save it.
		/// </summary>
		private SalesOrderSet salesOrderSet = null;
		/// <summary>
		/// Payments read from the session, passed along to every recalculation and quantity-update
		/// call.
		/// </summary>
		private List<SalesPayment> salesPayments = null;
		/// <summary>
		/// Fallback tab for product links, used whenever a product has no ProductDetailUrl of its
		/// own.
		/// </summary>
		protected int productDetailTabID = default(int);

		#endregion

        #region " Constructors and Destructors "

        /// <summary>
        /// Looks up the localized display names of countries and regions in DNN lists for the
        /// estimate form.
        /// </summary>
        readonly DotNetNuke.Common.Lists.ListController listController;
        /// <summary>
        /// Creates the list controller once per control instance, so both estimate-form methods
        /// share it.
        /// </summary>
        public Display()
        {
            listController = new DotNetNuke.Common.Lists.ListController();
        }

        #endregion

		#region " Event Handlers "

		#region [ Page ]

		/// <summary>
		/// WebForms raises postback events after Load, so the lines before the IsPostBack check
		/// also prepare the fields that every click handler relies on.
		/// </summary>
		private void Page_Load(object sender, EventArgs e)
		{
			// Must come first, because every bind, validation and handler reads salesOrderSet.
			salesOrderSet = CartController.Instance.GetSalesOrderSetFromCart(PortalId);
			salesPayments = CartController.Instance.GetSalesPaymentsFromSession(PortalId);

			// Computed on every request, because the cross-sell bind that runs after a row
			// deletion also needs it.
			productDetailTabID = Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.ProductDetail, true);

			// Localizes the grid column headers from the module resource file on every request,
			// postbacks included.
			Localization.LocalizeGridView(ref SalesOrderDetailGridView, LocalResourceFile);

			// On postbacks the controls keep their state from view state, and only the handlers
			// rebind what changed.
			if (!IsPostBack)
			{
				if (Configuration.CheckoutPageViewMode == (int)CheckoutPageViewMode.TwoSteps)
				{
					// Appends to whatever CSS class the panel already has; the class is chosen by
					// the configured checkout view mode.
					CartPanel.CssClass += "mw_cartTwoSteps";
				}
				else
				{
					CartPanel.CssClass += "mw_cartPopUp";
				}

				// "-1" means the last product detail page seen in this session and "-2" the last
				// product list page, each used only if the session holds a non-empty URL. If "-1"
				// is set but the session value is empty, the digit-only test below fails on the
				// minus sign, so the default product list tab is used.
				if (Configuration.CartContinueShoppingNavigateUrl == "-1" && !String.IsNullOrEmpty((string)SessionStore.GetValue(Global.SessionKeys.LastViewedProductDetailPage)))
				{
					ContinueShoppingHyperLink.NavigateUrl = (string)SessionStore.GetValue(Global.SessionKeys.LastViewedProductDetailPage);
				}
				else if (Configuration.CartContinueShoppingNavigateUrl == "-2" && !String.IsNullOrEmpty((string)SessionStore.GetValue(Global.SessionKeys.LastViewedProductListPage)))
				{
					ContinueShoppingHyperLink.NavigateUrl = (string)SessionStore.GetValue(Global.SessionKeys.LastViewedProductListPage);
				}
				else if (!String.IsNullOrEmpty(Configuration.CartContinueShoppingNavigateUrl) && Regex.Match(Configuration.CartContinueShoppingNavigateUrl, "^[0-9]+$").Success)
				{
					ContinueShoppingHyperLink.NavigateUrl = DotNetNuke.Common.Globals.NavigateURL(Util.GetLocalizedTabID(int.Parse(Configuration.CartContinueShoppingNavigateUrl), PortalId));
				}
				else
				{
					ContinueShoppingHyperLink.NavigateUrl = DotNetNuke.Common.Globals.NavigateURL(Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.ProductList, true));
				}

				// Binding shows the checkout button for a non-empty cart, so it has to come before
				// validation, which may hide the button again.
				BindSalesOrderSet(null, null);

				// Fills the estimate form from the user's profile only on the first render, so
				// entries the user makes survive postbacks.
				BindEstimateShippingTax();

				ValidateSalesOrderSet();

				// Comes last because it may overwrite the checkout button's client-side click
				// script.
				BindCrosssellProduct();
			}
		}

        /// <summary>
        /// Builds one DataTable row per top-level cart line and binds it to the grid. Child lines
        /// are folded into their parent's SubComponents HTML. The method also sets panel visibility
        /// and the totals labels. Handlers call it with null arguments after every change, so it
        /// must rebuild everything from salesOrderSet alone.
        /// </summary>
        private void BindSalesOrderSet(object sender, EventArgs e)
        {
            DataTable dataTable = new DataTable();
            dataTable.Columns.Add("SalesOrderDetailID", typeof(int));
            // Columns without a type are string columns, so the flag and text values stored in
            // them are kept as text.
            dataTable.Columns.Add("ProductImageWidth", typeof(Unit));
            dataTable.Columns.Add("ProductDetailViewUrl");
            dataTable.Columns.Add("CombinedTotalAmountText");
            dataTable.Columns.Add("ProductQuantity", typeof(int));
            dataTable.Columns.Add("ProductImageUrl");
            dataTable.Columns.Add("ProductImageAlternateText");
            dataTable.Columns.Add("ProductImageVisible");
            dataTable.Columns.Add("ProductFullName");
            dataTable.Columns.Add("ProductBookingStartDate");
            dataTable.Columns.Add("ProductBookingStopDate");
            dataTable.Columns.Add("IsProductBookable", typeof(bool));
            dataTable.Columns.Add("ProductDynamicFormResult");
            dataTable.Columns.Add("LockedOut", typeof(bool));
            dataTable.Columns.Add("SubComponents");
            dataTable.Columns.Add("CombinedPriceText");

            // An empty cart hides every working panel and binds the empty table so that no old
            // rows stay in the grid. BindCoupons does nothing for an empty set, so the coupon list
            // keeps its earlier binding.
            if (salesOrderSet.IsEmpty())
            {
                EmptyCartLabel.Visible = true;
                CartDetailViewPanel.Visible = false;
                CouponPanel.Visible = false;
                EstimateShippingTaxPanel.Visible = false;
                CheckoutLinkButton.Visible = false;
                SalesOrderDetailGridView.DataSource = dataTable;
                SalesOrderDetailGridView.DataBind();
                BindCoupons();
                return;
            }
            EmptyCartLabel.Visible = false;
            CartDetailViewPanel.Visible = true;
            CouponPanel.Visible = Configuration.CartCouponShow;
            // The estimate form is hidden for any cart that has a quoted product, matching the
            // hidden totals further down.
            EstimateShippingTaxPanel.Visible = Configuration.CartEstimateShippingTaxShow && !this.salesOrderSet.HasQuotedProduct;
            CheckoutLinkButton.Visible = true;

            // Even when configured, the coupon entry is hidden if the portal has no active coupons
            // at all.
            if (new CouponController().GetActiveCoupons(PortalId).Count() == 0)
            {
                CouponPanel.Visible = false;
            }
            var productController = new ProductController();
            var requiredProductController = new RequiredProductController();

            // Only lines without a parent get rows. Their children are listed inside the parent
            // row.
            foreach (SalesOrderDetail sod in this.salesOrderSet.SalesOrderDetails.Where(sod => !sod.ParentSalesOrderDetailID.HasValue))
            {
                var variant = new ProductVariantController().GetProductVariant(sod.ProductVariantID);
                var row = dataTable.NewRow();
                row["SalesOrderDetailID"] = sod.SalesOrderDetailID;
                var product = productController.GetProduct(variant.ProductID);
                // Only published products get a detail link, so unpublished lines keep a null URL.
                // The tab comes from the product's own ProductDetailUrl parsed as an integer, else
                // from productDetailTabID. The product query value combines the ID with the URL
                // name, falling back to the product name when the URL name is empty.
                if (product.Published)
                {
                    row["ProductDetailViewUrl"] = DotNetNuke.Common.Globals.NavigateURL(
                        String.IsNullOrEmpty(product.ProductDetailUrl) ? productDetailTabID : Util.GetLocalizedTabID(int.Parse(product.ProductDetailUrl),
                        PortalId),
                        "",
                        Global.QueryStringKeys.ProductID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(), String.IsNullOrEmpty(Fenrotor.Data.Dnn.ContentLocale.GetValue(product.UrlName)) ? Fenrotor.Data.Dnn.ContentLocale.GetValue(product.Name) : Fenrotor.Data.Dnn.ContentLocale.GetValue(product.UrlName))),
                        Global.QueryStringKeys.ProductVariantID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(variant.ProductVariantID.ToString(), variant.GetLocalizedUrlNameOrDefault())));
                }
                // Uses the variant's own thumbnail gallery first and falls back to the product's
                // gallery. If neither exists, the image is hidden.
                Gallery productImageGallery = new GalleryController().GetDefaultGalleryByProductVariant(sod.ProductVariantID, GalleryFormatType.ProductThumbnailImage);
                if (productImageGallery == null)
                {
                    productImageGallery = new GalleryController().GetDefaultGalleryByProduct(product.ProductID, GalleryFormatType.ProductThumbnailImage);
                }
                row["ProductImageWidth"] = Unit.Pixel(Configuration.GalleryProductsThumbnailWidth);
                if (productImageGallery != null)
                {
                    // The path is built by joining parts. For example, home directory D, portal 3
                    // and media file a.jpg give "~/D/Images/GalleryFiles/3/a.jpg".
                    row["ProductImageUrl"] = "~/" + PortalSettings.HomeDirectory + "/Images/GalleryFiles/" + PortalId + "/" + Fenrotor.Data.Dnn.ContentLocale.GetValue(productImageGallery.MediaFile);
                    row["ProductImageAlternateText"] = Fenrotor.Data.Dnn.ContentLocale.GetValue(productImageGallery.AlternateText);
                    row["ProductImageVisible"] = true;
                }
                else
                {
                    row["ProductImageVisible"] = false;
                }
                // Gives "Shirt - Red" when the variant has a localized name, and only "Shirt" when
                // it does not.
                row["ProductFullName"] = Fenrotor.Data.Dnn.ContentLocale.GetValue(variant.Product.Name) + (String.IsNullOrEmpty(Fenrotor.Data.Dnn.ContentLocale.GetValue(variant.Name)) ? "" : " - " + Fenrotor.Data.Dnn.ContentLocale.GetValue(variant.Name));
                // Every inventory unit type other than Quantity counts as bookable. Stored booking
                // times are marked as UTC, shifted to the portal time zone, and formatted with the
                // shared localized date-time format.
                if (variant.InventoryUnitType != (int)InventoryUnitType.Quantity)
                {
                    row["IsProductBookable"] = true;
                    if (sod.BookingStartDate.HasValue)
                        row["ProductBookingStartDate"] = string.Format(DotNetNuke.Services.Localization.Localization.GetString(Global.LocalizedStrings.Format_DateTime, Global.FilePaths.LocalSharedResourceFile), TimeZoneInfo.ConvertTime(new DateTimeOffset(DateTime.SpecifyKind(sod.BookingStartDate.Value, DateTimeKind.Utc)), PortalSettings.TimeZone));
                    if (sod.BookingStopDate.HasValue)
                        row["ProductBookingStopDate"] = string.Format(DotNetNuke.Services.Localization.Localization.GetString(Global.LocalizedStrings.Format_DateTime, Global.FilePaths.LocalSharedResourceFile), TimeZoneInfo.ConvertTime(new DateTimeOffset(DateTime.SpecifyKind(sod.BookingStopDate.Value, DateTimeKind.Utc)), PortalSettings.TimeZone));
                }
                else
                {
                    row["IsProductBookable"] = false;
                }
                // Turns the line's form answers into an HTML definition list. Each "XElement"
                // descendant becomes a <dt> label plus one <dd> per value, all HTML-encoded.
                // Elements whose client ID contains the navigator marker are skipped. Each matched
                // element must carry both attributes, because .Value is read directly.
                if (sod.DynamicFormResult != null)
                {
                    string dynamicFormResult = "";
                    foreach (XElement x in sod.DynamicFormResult.Descendants("XElement"))
                    {
                        if (!x.Attribute("ControlClientID").Value.Contains("__DNN_CONTROL_NAVIGATOR__"))
                        {
                            // Removes the listed marker fragments to get a readable label. For
                            // example, "PostValue.Color_(Text)," loses "PostValue." and then
                            // "_(Text),", which leaves "Color".
                            var controlRepresentedPropertyName = x.Attribute("ControlRepresentedPropertyName")
                                                                  .Value.Replace("PostValue.", "")
                                                                  .Replace("[0](Text),", "")
                                                                  .Replace("_(Text),", "")
                                                                  .Replace("_,", "")
                                                                  .Replace("__DNN_VALUE__", "")
                                                                  .Replace("__DNN_TEXT__", "")
                                                                  .Replace("__FROM__", "")
                                                                  .Replace("__TO__", "");
                            dynamicFormResult += "<dt>" + HttpUtility.HtmlEncode(controlRepresentedPropertyName) + "</dt>";
                            foreach (var value in x.GetValues())
                            {
                                dynamicFormResult += "<dd>" + HttpUtility.HtmlEncode(value) + "</dd>";
                            }
                        }
                    }
                    row["ProductDynamicFormResult"] = dynamicFormResult;
                }
                // Each child line adds two list items: its product name (with " - variant" when
                // present) and its part quantity, both HTML-encoded.
                if (sod.SalesOrderDetails.Count > 0)
                {
                    string subComponents = "";
                    foreach (SalesOrderDetail sodChild in sod.SalesOrderDetails)
                    {
                        subComponents += "<li>"
                                + HttpUtility.HtmlEncode(
                                Fenrotor.Data.Dnn.ContentLocale.GetValue(sodChild.ProductName) + (String.IsNullOrEmpty(Fenrotor.Data.Dnn.ContentLocale.GetValue(sodChild.ProductVariantName)) ? "" : " - " + Fenrotor.Data.Dnn.ContentLocale.GetValue(sodChild.ProductVariantName)))
                                + "</li>";
                        subComponents += "<li>"
                                + HttpUtility.HtmlEncode(sodChild.PartQuantity)
                                + "</li>";
                    }
                    row["SubComponents"] = subComponents;
                }
                // Cancelled lines keep empty price texts. For recurring variants, the localized
                // format gets an empty first argument when the interval is 1 and the number
                // otherwise, plus the localized interval type name.
                if (sod.Status != (int)SalesOrderDetailStatus.Cancelled)
                {
                    row["CombinedPriceText"] = CurrencyController.Instance.FormatCurrency(PortalId, sod.CombinedPrice);
                    if (variant.RecurringInterval > 0)
                        row["CombinedPriceText"] += String.Format(DotNetNuke.Services.Localization.Localization.GetString(Global.LocalizedStrings.Format_RecurringInterval, Global.FilePaths.LocalSharedResourceFile), (variant.RecurringInterval == 1) ? (object)"" : variant.RecurringInterval, DotNetNuke.Services.Localization.Localization.GetString(variant.RecurringIntervalType.ToString(), Global.FilePaths.LocalRecurringIntervalTypeResourceFile));
                    // In the tax-separately display mode both the net and the with-tax amounts go
                    // to the formatter. Otherwise only the net amount is passed.
                    row["CombinedTotalAmountText"] = Configuration.GeneralPriceDisplayMode == (int)PriceDisplayMode.WithTaxSeparately ? CurrencyController.Instance.FormatCurrency(PortalId, sod.CombinedTotalAmount, sod.CombinedTotalAmountWithTax) : CurrencyController.Instance.FormatCurrency(PortalId, sod.CombinedTotalAmount);
                }
                // A line is locked when any line in the cart, this one included, has an active
                // required-product rule that names this line's variant. The check does one lookup
                // per cart line for each top-level line, so five lines cost twenty-five lookups.
                var hasRequiredProduct = false;
                foreach (SalesOrderDetail sod1 in this.salesOrderSet.SalesOrderDetails)
                {
                    if (requiredProductController.GetActiveRequiredProductsByProductVariant(sod1.ProductVariantID)
                                .Where((RequiredProduct rp) => rp.RequiredProductVariantID == sod.ProductVariantID)
                                .Any())
                    {
                        hasRequiredProduct = true;
                        break;
                    }
                }

                row["ProductQuantity"] = sod.Quantity;
                // A locked sales order also locks every one of its lines, whatever the
                // required-product check found.
                row["LockedOut"] = sod.SalesOrder.OrderLocked || hasRequiredProduct;
                dataTable.Rows.Add(row);
            }
            // Cleared before the optional fill so that form text from an earlier bind does not
            // survive in view state once the order-level form result is gone.
            CheckoutDynamicFormResultLiteral.Text = "";
            if (salesOrderSet.DynamicFormResult != null)
            {
                string dynamicFormResult = "";
                // Same definition-list rendering as for the line-level form answers, applied to
                // the order set's own form result.
                foreach (XElement x in salesOrderSet.DynamicFormResult.Descendants("XElement"))
                {
                    if (!x.Attribute("ControlClientID").Value.Contains("__DNN_CONTROL_NAVIGATOR__"))
                    {
                        var controlRepresentedPropertyName = x.Attribute("ControlRepresentedPropertyName")
                                                              .Value.Replace("PostValue.", "")
                                                              .Replace("[0](Text),", "")
                                                              .Replace("_(Text),", "")
                                                              .Replace("_,", "")
                                                              .Replace("__DNN_VALUE__", "")
                                                              .Replace("__DNN_TEXT__", "")
                                                              .Replace("__FROM__", "")
                                                              .Replace("__TO__", "");
                        dynamicFormResult += "<dt>" + HttpUtility.HtmlEncode(controlRepresentedPropertyName) + "</dt>";
                        foreach (var value in x.GetValues())
                        {
                            dynamicFormResult += "<dd>" + HttpUtility.HtmlEncode(value) + "</dd>";
                        }
                    }
                }
                CheckoutDynamicFormResultLiteral.Text = dynamicFormResult;
            }

            // Carts with a quoted product show no amounts at all, because the whole totals panel
            // is hidden.
            if (salesOrderSet.HasQuotedProduct)
            {
                TotalAmountPanel.Visible = false;
            }
            else
            {
                TotalAmountPanel.Visible = true;
                TotalSalesOrderDetailDiscountLabel.Text = CurrencyController.Instance.FormatCurrency(PortalId, salesOrderSet.TotalSalesOrderDetailDiscountAmount);
                // Subtotal, shipping and handling follow the price display mode, while discount,
                // taxes, total and savings always show a single amount.
                SubTotalLabel.Text = Configuration.GeneralPriceDisplayMode == (int)PriceDisplayMode.WithTaxSeparately ? CurrencyController.Instance.FormatCurrency(PortalId, salesOrderSet.SubTotalAmount, salesOrderSet.SubTotalAmountWithTax) : CurrencyController.Instance.FormatCurrency(PortalId, salesOrderSet.SubTotalAmount);
                ShippingLabel.Text = Configuration.GeneralPriceDisplayMode == (int)PriceDisplayMode.WithTaxSeparately ? CurrencyController.Instance.FormatCurrency(PortalId, salesOrderSet.TotalShippingAmount, salesOrderSet.TotalShippingAmountWithTax) : CurrencyController.Instance.FormatCurrency(PortalId, salesOrderSet.TotalShippingAmount);
                HandlingLabel.Text = Configuration.GeneralPriceDisplayMode == (int)PriceDisplayMode.WithTaxSeparately ? CurrencyController.Instance.FormatCurrency(PortalId, salesOrderSet.TotalHandlingAmount, salesOrderSet.TotalHandlingAmountWithTax) : CurrencyController.Instance.FormatCurrency(PortalId, salesOrderSet.TotalHandlingAmount);
                TaxesLabel.Text = CurrencyController.Instance.FormatCurrency(PortalId, salesOrderSet.TotalTaxAmount);
                TotalLabel.Text = CurrencyController.Instance.FormatCurrency(PortalId, salesOrderSet.TotalAmount);
                TotalDiscountLabel.Text = CurrencyController.Instance.FormatCurrency(PortalId, salesOrderSet.TotalSavingsAmount);
                // Savings are kept as a negative number, so the panel appears only when something
                // was actually saved. Zero hides it.
                TotalDiscountPanel.Visible = salesOrderSet.TotalSavingsAmount < 0;
                RewardsPointQualifiedPanel.Visible = Configuration.RewardsPointActive && Configuration.RewardsPointRewardOrderActive;
                if (RewardsPointQualifiedPanel.Visible)
                {
                    // Fills RewardsPointsQualified on the set, so it must run before the label
                    // reads that value.
                    new RewardsPointController().CalculatePointEarnings(salesOrderSet, PortalId);
                    RewardsPointQualifiedLabel.Text = salesOrderSet.RewardsPointsQualified.ToString();
                }
            }

            // The grid is bound after the totals are set, and the coupon list is refreshed from
            // the same set.
            SalesOrderDetailGridView.DataSource = dataTable;
            SalesOrderDetailGridView.DataBind();
            BindCoupons();
        }

        /// <summary>
        /// Returns true for an empty cart without calling the validator. On failure it shows all
        /// messages joined with &lt;br /&gt; in one red message and hides the checkout button.
        /// Callers run it after each rebind because binding makes the button visible again.
        /// </summary>
        private bool ValidateSalesOrderSet()
		{
			if (!salesOrderSet.IsEmpty())
			{
				List<ValidationResult> validationResults = new SalesOrderController().Validate(salesOrderSet, UserInfo, Request.UserHostAddress, PortalId, false, false);
				if (validationResults.Count > 0)
				{
					MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, String.Join("<br />", validationResults.Select((ValidationResult vr) => vr.Message).ToArray()), DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
					CheckoutLinkButton.Visible = false;
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Collects the entered quantity of each grid data row, keyed by the row's
		/// SalesOrderDetailID data key. It then sends the whole dictionary to the cart controller
		/// in a single call, so the rows are updated together.
		/// </summary>
		private void UpdateSalesOrder()
		{
			var updateDictionary = new Dictionary<int, int>();
			foreach (GridViewRow row in this.SalesOrderDetailGridView.Rows)
			{
				if (row.RowType == DataControlRowType.DataRow)
				{
					int rowIndex = row.DataItemIndex;
					int id = (int)SalesOrderDetailGridView.DataKeys[rowIndex].Value;
					// Keyed by line ID, so a duplicate key would overwrite an earlier entry
					// instead of adding a second one.
					updateDictionary[id] = System.Convert.ToInt32(((DotNetNuke.Web.UI.WebControls.DnnNumericTextBox)row.FindControl("ProductQuantityDnnNumericTextBox")).Value);
				}
			}
			CartController.Instance.UpdateProductFromCart(PortalId, updateDictionary, salesPayments, UserInfo, Request.UserHostAddress);
		}

        /// <summary>
        /// Acts only when page validation passed and the box is not empty. The code is checked
        /// lowercased but stored as typed. After it is added, the order is recalculated, saved, the
        /// cart cookie refreshed, and the grid rebound and revalidated, in that order.
        /// </summary>
        protected void AddCouponLinkButton_Click(object sender, EventArgs e)
        {
            try
            {
                if (Page.IsValid)
                {
                    if (CouponCodeTextBox.Text != "")
                    {
                        // Validates again here, so the message can appear in the module's message
                        // area as well as in the validator.
                        var validationResults = new CouponController().Validate(CouponCodeTextBox.Text.ToLower(), salesOrderSet, UserInfo, Request.UserHostAddress, PortalId);
                        if (validationResults.Count > 0)
                        {
                            MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, String.Join("<br />", validationResults.Select((ValidationResult vr) => vr.Message).ToArray()), DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
                        }
                        else
                        {
                            salesOrderSet.AddCouponCode(CouponCodeTextBox.Text);
                            CouponCodeTextBox.Text = "";
                            BindCoupons();
                            // Recalculation must come before Update so the saved order carries the
                            // coupon's effect, and before rebinding so the totals show it.
                            CartController.Instance.CalculateAll(salesOrderSet, salesPayments, UserInfo, Request.UserHostAddress, PortalId);
                            new SalesOrderController().Update(salesOrderSet.SalesOrder);
                            CartController.Instance.UpdateCartCookie(PortalId);
                            BindSalesOrderSet(null, null);
                            ValidateSalesOrderSet();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is shown as a red message and also passed to DNN exception
                // processing.
                this.MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, ex.Message, DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
                Exceptions.ProcessModuleLoadException(this, ex, false);
            }
        }

        /// <summary>
        /// Prefills city and postal code from the user's profile, then fills the country and
        /// subdivision lists for the estimate form. The selected country decides which subdivisions
        /// are listed and whether a postal code is required.
        /// </summary>
        private void BindEstimateShippingTax()
        {
            ShippingCityTextBox.Text = UserInfo.Profile.City;
            ShippingPostalCodeTextBox.Text = UserInfo.Profile.PostalCode;

            // Keeps only active countries whose ISO alpha-2 code appears in the allowed-countries
            // setting, then swaps in the localized name from the DNN "Country" list where an entry
            // exists.
            var countryList = Country.GetActiveCountries().Where(c => Configuration.GeneralCountryAllowed.Contains(c.IsoAlpha2Code)).ToList();
            countryList.ForEach(c =>
            {
                var listEntry = listController.GetListEntryInfo(Global.ListNames.Country, c.IsoAlpha2Code);
                if (listEntry != null)
                    c.Name = listEntry.Text;
            });
            
            // Sorts by the localized names, so the list order follows the current language.
            countryList = countryList.OrderBy(c => c.Name).ToList();
            ShippingCountryDropDownList.Items.Clear();
            countryList.ForEach(c => ShippingCountryDropDownList.Items.Add(new ListItem(c.Name, c.IsoAlpha2Code)));
            // Without a profile country, the portal default is selected only if it is in the
            // allowed list. Otherwise the list keeps its first item and the postal validator keeps
            // its markup setting.
            if (String.IsNullOrEmpty(UserInfo.Profile.GetCountryCode()))
            {
                var defaultCountry = Global.GetDefaultCountry(PortalId);
                if (defaultCountry != null && countryList.Exists(c => c.IsoAlpha2Code == defaultCountry.IsoAlpha2Code))
                {
                    ShippingCountryDropDownList.SelectedValue = defaultCountry.IsoAlpha2Code;
                    ShippingPostalCodeRequiredFieldValidator.Enabled = defaultCountry.HasPostalCodeSystem;
                }
            }
            else
            {
                var country = Country.GetCountryByIsoAlpha2Code(UserInfo.Profile.GetCountryCode());
                if (country != null)
                {
                    ShippingCountryDropDownList.SelectedValue = country.IsoAlpha2Code;
                    ShippingPostalCodeRequiredFieldValidator.Enabled = country.HasPostalCodeSystem;
                }
            }
            // If no country was selected, DropDownList.SelectedValue returns the first item's
            // value, so subdivisions of the first listed country are shown.
            var subdivisionList = Subdivision.GetActiveSubdivisionsByCountryCode(ShippingCountryDropDownList.SelectedValue).ToList();
            var regionList = listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + ":" + ShippingCountryDropDownList.SelectedValue);
            subdivisionList.ForEach(s =>
            {
                // Region entries are matched on the code after its first three characters. For
                // example, "US-CA" matches the entry valued "CA". Subdivision codes must therefore
                // be at least three characters long.
                var item = regionList.Where(r => r.Value == s.IsoCode.Substring(3)).FirstOrDefault();
                if (item != null)
                {
                    s.Name = item.Text;
                }
            });

            subdivisionList = subdivisionList.OrderBy(s => s.Name).ToList();
            ShippingSubdivisionDropDownList.Items.Clear();
            // When a subdivision is optional, an empty-valued "not applicable" item goes in first,
            // ahead of the sorted subdivisions.
            if (!Configuration.GeneralProfileSubdivisionRequired)
            {
                ShippingSubdivisionDropDownList.Items.Add(new ListItem(DotNetNuke.Services.Localization.Localization.GetString(Global.LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), ""));
            }
            subdivisionList.ForEach(s => ShippingSubdivisionDropDownList.Items.Add(new ListItem(s.Name, s.IsoCode)));
            // Preselects the profile's region only when it resolves to a known subdivision.
            if (!String.IsNullOrEmpty(UserInfo.Profile.GetRegionCode()))
            {
                var subdivision = Subdivision.GetSubdivisionByIsoCode(UserInfo.Profile.GetRegionCode());
                if (subdivision != null)
                {
                    ShippingSubdivisionDropDownList.SelectedValue = subdivision.IsoCode;
                }
            }
        }

        /// <summary>
        /// Rebuilds the subdivision list for the newly chosen country and sets the postal-code
        /// requirement for it. It does not reselect the profile region, so the first item stays
        /// selected.
        /// </summary>
        protected void ShippingCountryDropDownList_SelectedIndexChanged(object sender, EventArgs e)
        {
            var country = Country.GetCountryByIsoAlpha2Code(ShippingCountryDropDownList.SelectedValue);
            ShippingPostalCodeRequiredFieldValidator.Enabled = country.HasPostalCodeSystem;
            var subdivisionList = Subdivision.GetActiveSubdivisionsByCountryCode(ShippingCountryDropDownList.SelectedValue).ToList();
            var regionList = listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + ":" + ShippingCountryDropDownList.SelectedValue);
            subdivisionList.ForEach(s =>
            {
                var item = regionList.Where(r => r.Value == s.IsoCode.Substring(3)).FirstOrDefault();
                if (item != null)
                {
                    s.Name = item.Text;
                }
            });
            subdivisionList = subdivisionList.OrderBy(s => s.Name).ToList();
            ShippingSubdivisionDropDownList.Items.Clear();
            if (!Configuration.GeneralProfileSubdivisionRequired)
            {
                ShippingSubdivisionDropDownList.Items.Add(new ListItem(DotNetNuke.Services.Localization.Localization.GetString(Global.LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), ""));
            }
            subdivisionList.ForEach(s => ShippingSubdivisionDropDownList.Items.Add(new ListItem(s.Name, s.IsoCode)));
        }

		/// <summary>
		/// Handles the Click event of the EstimateShippingTaxLinkButton control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
		protected void EstimateShippingTaxLinkButton_Click(object sender, EventArgs e)
		{
			// Copies one entered address into both billing and shipping, then rebuilds the list of
			// shipping methods with a rate for each order that needs shipping. The options are
			// bound as radio choices, and the set is recalculated, saved and rebound.
			try
			{
				salesOrderSet.BillingCity = ShippingCityTextBox.Text;
				// The empty "not applicable" value is stored as null rather than as an empty code.
				salesOrderSet.BillingSubdivisionCode = ShippingSubdivisionDropDownList.SelectedValue == "" ? null : ShippingSubdivisionDropDownList.SelectedValue;
				// Postal codes are trimmed and uppercased. For example, " k1a 0b1 " becomes "K1A
				// 0B1".
				salesOrderSet.BillingPostalCode = ShippingPostalCodeTextBox.Text.Trim().ToUpper();
				salesOrderSet.BillingCountryCode = ShippingCountryDropDownList.SelectedValue;
				salesOrderSet.ShippingCity = ShippingCityTextBox.Text;
				salesOrderSet.ShippingSubdivisionCode = ShippingSubdivisionDropDownList.SelectedValue == "" ? null : ShippingSubdivisionDropDownList.SelectedValue;
				salesOrderSet.ShippingPostalCode = ShippingPostalCodeTextBox.Text.Trim().ToUpper();
				salesOrderSet.ShippingCountryCode = ShippingCountryDropDownList.SelectedValue;
				var shippingMethodController = new ShippingMethodController();
				var taxClassController = new TaxClassController();
				foreach (SalesOrder p in salesOrderSet.SalesOrders)
				{
					if (p.RequireShipping)
					{
						// Cleared first so that estimating twice does not collect duplicate
						// methods.
						p.AvailableShippingMethods.Clear();
						List<ShippingMethod> availableShippingMethods = shippingMethodController.GetActiveShippingMethodsByAvailability(p, UserInfo, Request.UserHostAddress, PortalId);
						// Rates are estimated with an empty payment list, so the session payments
						// play no part in the estimate.
						shippingMethodController.EstimateShippingRates(availableShippingMethods, p, new List<SalesPayment>(), UserInfo, Request.UserHostAddress, PortalId);
						foreach (ShippingMethod shippingMethod in availableShippingMethods)
						{
							// Only methods that returned an estimated rate are offered. Shipping
							// tax is estimated only in the tax-separately mode, which is also the
							// only mode that later reads EstimatedRateWithTax.
							if (shippingMethod.EstimatedRate.HasValue)
							{
								if (Configuration.GeneralPriceDisplayMode == (int)PriceDisplayMode.WithTaxSeparately)
								{
									taxClassController.EstimateShippingTax(shippingMethod, p, PortalId, UserInfo);
								}
								p.AvailableShippingMethods.Add(shippingMethod);
							}
						}
					}
				}
				// Shapes one group per order that needs shipping, for the repeater. The seller
				// name is empty when there is no seller. Each option value is "orderID|methodID",
				// for example "12|3", which the radio-list handlers split on the pipe.
				var result = salesOrderSet.SalesOrders.Where(so => so.RequireShipping).Select(so => new
												 {
													 SellerName = so.SellerID.HasValue ? Fenrotor.Data.Dnn.ContentLocale.GetValue(so.Seller.Name) : "",
													 SalesOrderID = so.SalesOrderID,
													 ProductsInOrder = so.SalesOrderDetails.Select(sod => new { ProductFullName = Fenrotor.Data.Dnn.ContentLocale.GetValue(sod.ProductName)}),
													 ShippingMethodsAvailable = so.AvailableShippingMethods.Select(sm => new
													 {
														 ShippingMethodName = Fenrotor.Data.Dnn.ContentLocale.GetValue(sm.Name) + " [" + ((Configuration.GeneralPriceDisplayMode == (int)PriceDisplayMode.WithTaxSeparately) ? CurrencyController.Instance.FormatCurrency(PortalId, sm.EstimatedRate.Value, sm.EstimatedRateWithTax.Value) : CurrencyController.Instance.FormatCurrency(PortalId, sm.EstimatedRate.Value)),
														 ShippingMethodValue = so.SalesOrderID.ToString() + "|" + sm.ShippingMethodID.ToString()
													 })
												 });
                // The repeater is rebound with the new options, and the selection panel is shown.
                ShippingMethodRepeater.DataSource = result;
                ShippingMethodRepeater.DataBind();
				ShippingMethodSelectionPanel.Visible = true;

                // Recalculates the set with the new address before saving, so the rebound totals
                // reflect it.
                CartController.Instance.CalculateSalesOrder(salesOrderSet, salesPayments, UserInfo, Request.UserHostAddress, PortalId);
                new SalesOrderController().Update(salesOrderSet.SalesOrder);
                BindSalesOrderSet(null, null);
			}
			catch (Exception ex)
			{
				this.MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, ex.Message, DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
				Exceptions.ProcessModuleLoadException(this, ex, false);
			}
		}

		/// <summary>
		/// Lists every coupon code on the set as one row. When the cart is empty it does nothing
		/// and leaves the earlier binding in place.
		/// </summary>
		private void BindCoupons()
		{
			if (!salesOrderSet.IsEmpty())
			{
				var dataTable = new DataTable();
				dataTable.Columns.Add("CouponCode");
				foreach (string couponCode in salesOrderSet.GetCouponCodeList())
				{
					var row = dataTable.NewRow();
					row["CouponCode"] = couponCode;
					dataTable.Rows.Add(row);
				}
				CouponDataList.DataSource = dataTable;
				CouponDataList.DataBind();
			}
		}

		/// <summary>
		/// Builds up to the configured number of cross-sell offers for the current cart. Each offer
		/// gets prices, review rating, image, links and add-to-cart controls, and the offers are
		/// listed in display order. It returns at once when the feature is off. For an empty cart
		/// it leaves the panel and the checkout click script as they were.
		/// </summary>
		private void BindCrosssellProduct()
		{
			if (!Configuration.CrosssellProductActive)
			{
				return;
			}
			var productController = new ProductController();
			var productVariantController = new ProductVariantController();
			var crosssellProductController = new CrosssellProductController();
			var taxClassController = new TaxClassController();
			if (!salesOrderSet.IsEmpty())
			{
				var dataTable = new DataTable();
                dataTable.Columns.Add("ProductID", typeof(int));
				dataTable.Columns.Add("Title");
				dataTable.Columns.Add("Description");
				dataTable.Columns.Add("ProductFullName");
				dataTable.Columns.Add("CrosssellProductDisplayOrder", typeof(int));
				dataTable.Columns.Add("ProductName");
				dataTable.Columns.Add("ProductImageUrl");
				dataTable.Columns.Add("ProductImageAlternateText");
				dataTable.Columns.Add("ProductImageVisible");
				dataTable.Columns.Add("ProductDetailViewUrl");
				dataTable.Columns.Add("ProductDetailReturnUrl");
				dataTable.Columns.Add("ProductDetailViewPopUpUrl");
				dataTable.Columns.Add("ProductDetailVisible", typeof(bool));
				dataTable.Columns.Add("CombinedPrice", typeof(decimal));
				dataTable.Columns.Add("CombinedPriceText");
				dataTable.Columns.Add("CombinedPriceRecurringIntervalText");
				dataTable.Columns.Add("CombinedPricePromotionVisible", typeof(bool));
				dataTable.Columns.Add("CombinedPricePromotionText");
				dataTable.Columns.Add("CombinedPricePromotionClass");
				dataTable.Columns.Add("CombinedPriceVisible", typeof(bool));
				dataTable.Columns.Add("CombinedPriceOrigin", typeof(decimal));
				dataTable.Columns.Add("CombinedPriceOriginText");
				dataTable.Columns.Add("CombinedPriceOriginClass");
				dataTable.Columns.Add("ProductReviewEditorVisible", typeof(bool));
				dataTable.Columns.Add("ProductReviewRating", typeof(double));
				dataTable.Columns.Add("ProductQuantity", typeof(int));
				dataTable.Columns.Add("ProductQuantityClass");
				dataTable.Columns.Add("ProductQuantityMinimum");
				dataTable.Columns.Add("ProductQuantityMaximum");
				dataTable.Columns.Add("ProductQuantityDefault");
				dataTable.Columns.Add("ProductQuantityMessageClass");
				dataTable.Columns.Add("ProductQuantityTextBoxText");
				dataTable.Columns.Add("ProductQuantityVisible", typeof(bool));
				dataTable.Columns.Add("ProductQuantityIsUseTextBox", typeof(bool));
				dataTable.Columns.Add("ProductQuantityIsUseImageButton", typeof(bool));
				dataTable.Columns.Add("ProductQuantityIsUseLinkButton", typeof(bool));
				dataTable.Columns.Add("ProductQuantityIsUsePopUp", typeof(bool));
				dataTable.Columns.Add("ProductAddToCartVisible", typeof(bool));
				dataTable.Columns.Add("ProductAddToCartIsUseTextBox", typeof(bool));
				dataTable.Columns.Add("ProductAddToCartIsUseImageButton", typeof(bool));
				dataTable.Columns.Add("ProductAddToCartIsUseLinkButton", typeof(bool));
				dataTable.Columns.Add("ProductAddToCartIsUsePopUp", typeof(bool));
				dataTable.Columns.Add("ProductAddToCartViewUrl");
				dataTable.Columns.Add("ProductAddToCartReturnUrl");
				dataTable.Columns.Add("ProductBuyNowVisible", typeof(bool));
				dataTable.Columns.Add("ProductBuyNowViewUrl");
				dataTable.Columns.Add("ProductBuyNowReturnUrl");
				new SalesPromotionController();
				// The offers are processed in the order the controller returns them. The display
				// order is only applied when the list is bound.
				var crosssellProducts = crosssellProductController.GetActiveCrosssellProductsBySalesOrder(salesOrderSet, PortalId);
				foreach (CrosssellProduct crosssellProduct in crosssellProducts)
				{
					// Stops once the limit is reached. For example, a maximum of 4 gives at most 4
					// rows, and a maximum of 0 gives none.
					if (dataTable.Rows.Count >= Configuration.CrosssellProductMaxItems)
					{
						break;
					}
					// Skips any product already in the table, using a DataTable filter such as
					// "ProductID=17", and any offer the controller reports as not available for
					// this cart.
					if (!dataTable.Select("ProductID=" + crosssellProduct.OfferProductID.ToString()).Any() && crosssellProductController.IsAvailable(crosssellProduct, salesOrderSet, UserInfo, Request.UserHostAddress, PortalId))
					{
						Product product = productController.GetProduct(crosssellProduct.OfferProductID);
						if (productController.IsAvailableForPurchase(product, null, UserInfo, Request.UserHostAddress, PortalId))
						{
							// Takes the first active, published variant that can be bought. If
							// there is none, the product adds no row.
							IEnumerable<ProductVariant> productVariants = productVariantController.GetActivePublishedProductVariants(product.ProductID);
							ProductVariant productVariant = null;
							foreach (ProductVariant pv in productVariants)
							{
								if (productVariantController.IsAvailableForPurchase(pv, null, UserInfo, Request.UserHostAddress, PortalId))
								{
									productVariant = pv;
									break;
								}
							}
							// The thumbnail is the first product gallery of the thumbnail format;
							// otherwise the image is hidden.
							var productImage = new GalleryController().GetGalleriesByProduct(product.ProductID, GalleryFormatType.ProductThumbnailImage);
							var productReviewAverageOverallRating = new ProductReviewController().GetProductAverageOverallRating(product.ProductID);
							if (productVariant != null)
							{
								var row = dataTable.NewRow();
                                row["ProductID"] = product.ProductID;
								row["Title"] = Fenrotor.Data.Dnn.ContentLocale.GetValue(crosssellProduct.Title);
								row["Description"] = Fenrotor.Data.Dnn.ContentLocale.GetValue(crosssellProduct.Description);
								row["ProductFullName"] = Fenrotor.Data.Dnn.ContentLocale.GetValue(product.Name);
								row["CrosssellProductDisplayOrder"] = product.DisplayOrder;
								row["ProductName"] = Fenrotor.Data.Dnn.ContentLocale.GetValue(product.Name);
								var productImage1 = productImage.FirstOrDefault();
								if (productImage1 != null)
								{
									row["ProductImageUrl"] = "~/" + PortalSettings.HomeDirectory + "/Images/GalleryFiles/" + PortalId + "/" + Fenrotor.Data.Dnn.ContentLocale.GetValue(productImage1.MediaFile);
									row["ProductImageAlternateText"] = Fenrotor.Data.Dnn.ContentLocale.GetValue(productImage1.AlternateText);
									row["ProductImageVisible"] = true;
								}
								else
								{
									row["ProductImageVisible"] = false;
								}
								var returnUrlParameters = new List<string>();
								// The parameter list starts with the product ID value. The
								// quantity token is added to it later, after the detail URL has
								// been built, so the detail links never carry a quantity.
								returnUrlParameters.Add(Global.QueryStringKeys.ProductID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(), String.IsNullOrEmpty(Fenrotor.Data.Dnn.ContentLocale.GetValue(product.UrlName)) ? Fenrotor.Data.Dnn.ContentLocale.GetValue(product.Name) : Fenrotor.Data.Dnn.ContentLocale.GetValue(product.UrlName))));
								row["ProductDetailViewUrl"] = DotNetNuke.Common.Globals.NavigateURL(String.IsNullOrEmpty(product.ProductDetailUrl) ? productDetailTabID : Util.GetLocalizedTabID(int.Parse(product.ProductDetailUrl), PortalId), "", returnUrlParameters.ToArray());
								row["ProductDetailReturnUrl"] = row["ProductDetailViewUrl"];
								// The popup script prefix is joined with the URL, and "return
								// false;" stops the link's normal navigation.
								row["ProductDetailViewPopUpUrl"] = OpenInModalPopUpScript + DotNetNuke.Common.Globals.NavigateURL(String.IsNullOrEmpty(product.ProductDetailUrl) ? productDetailTabID : Util.GetLocalizedTabID(int.Parse(product.ProductDetailUrl), PortalId), "", returnUrlParameters.ToArray()) + "');return false;";
								// Keeps the selected, non-deleted parts that have a positive
								// default quantity and combines them into the variant. Each part
								// is priced at its quantity times the variant's default quantity,
								// so a part quantity of 2 with a default of 3 is priced for 6.
								var combinedProductParts = productVariant.ActiveProductComponents.SelectMany((ProductComponent pc) => pc.ProductParts).Where((ProductPart pp) => !pp.Deleted && pp.Selected && pp.DefaultQuantity > 0).ToList();
								productVariant.Combine(combinedProductParts);
                                CartController.Instance.CalculateProduct(productVariant, null, productVariant.DefaultQuantity, null, null, null, UserInfo, Request.UserHostAddress, PortalId);
                                combinedProductParts.ForEach(productPart =>
                                {
                                    CartController.Instance.CalculateProduct(productPart.ProductVariant, productPart, productPart.Quantity * productVariant.DefaultQuantity, null, null, null, UserInfo, Request.UserHostAddress, PortalId);
                                });
								// In the tax-separately mode, tax is estimated for the variant and
								// for each distinct combined variant, using the portal default
								// country. The with-tax prices read below depend on this.
								if (Configuration.GeneralPriceDisplayMode == (int)PriceDisplayMode.WithTaxSeparately)
								{
									taxClassController.EstimateProductTax(product, productVariant, null, null, null, PortalId, Global.GetDefaultCountry(PortalId).IsoAlpha2Code, Request.UserHostAddress, UserInfo, Fenrotor.Business.Fenrotor.SolmeTec.SalesOrderOriginType.ProductCatalog);
									productVariant.CombinedProductVariants.Distinct().ToList().ForEach(combinedVariant => {
										taxClassController.EstimateProductTax(combinedVariant.Product, combinedVariant, null, null, null, PortalId, Global.GetDefaultCountry(PortalId).IsoAlpha2Code, Request.UserHostAddress, UserInfo, Fenrotor.Business.Fenrotor.SolmeTec.SalesOrderOriginType.ProductCatalog);
									});
								}
								if (Configuration.ProductReviewsActive && product.AllowProductReview)
								{
									row["ProductReviewEditorVisible"] = true;
									// System.Math.Round rounds midpoints to even by default, so an
									// average of 2.5 shows as 2 and 3.5 shows as 4.
									row["ProductReviewRating"] = System.Math.Round(productReviewAverageOverallRating);
								}
								else
								{
									row["ProductReviewEditorVisible"] = false;
									row["ProductReviewRating"] = 0;
								}
								// With a promotion, the numeric CombinedPrice holds the promotion
								// price, with tax in the tax-separately mode. CombinedPriceText
								// still shows the regular combined price.
								if (productVariant.CombinedPromotionPrice.HasValue)
								{
									row["CombinedPricePromotionVisible"] = true;
									row["CombinedPricePromotionText"] = Configuration.GeneralPriceDisplayMode == (int)PriceDisplayMode.WithTaxSeparately ? CurrencyController.Instance.FormatCurrency(PortalId, productVariant.CombinedPromotionPrice.Value, productVariant.CombinedPromotionPriceWithTax.Value) : CurrencyController.Instance.FormatCurrency(PortalId, productVariant.CombinedPromotionPrice.Value);
									row["CombinedPricePromotionClass"] = "mw_productCombinedPricePromotionDark";
									row["CombinedPrice"] = Configuration.GeneralPriceDisplayMode == (int)PriceDisplayMode.WithTaxSeparately ? productVariant.CombinedPromotionPriceWithTax.Value : productVariant.CombinedPromotionPrice.Value;
								}
								else
								{
									row["CombinedPricePromotionVisible"] = false;
									row["CombinedPricePromotionText"] = "";
									row["CombinedPricePromotionClass"] = "";
									row["CombinedPrice"] = Configuration.GeneralPriceDisplayMode == (int)PriceDisplayMode.WithTaxSeparately ? productVariant.CombinedPriceWithTax : productVariant.CombinedPrice;
								}
								row["CombinedPriceVisible"] = true;
								row["CombinedPriceText"] = Configuration.GeneralPriceDisplayMode == (int)PriceDisplayMode.WithTaxSeparately ? CurrencyController.Instance.FormatCurrency(PortalId, productVariant.CombinedPrice, productVariant.CombinedPriceWithTax) : CurrencyController.Instance.FormatCurrency(PortalId, productVariant.CombinedPrice);
								// An interval of 0 means the price is not recurring, so no
								// interval text is added.
								if (productVariant.RecurringInterval == 0)
								{
									row["CombinedPriceRecurringIntervalText"] = "";
								}
								else
								{
									row["CombinedPriceRecurringIntervalText"] = String.Format(DotNetNuke.Services.Localization.Localization.GetString(Global.LocalizedStrings.Format_RecurringInterval, Global.FilePaths.LocalSharedResourceFile), (productVariant.RecurringInterval == 1) ? (object)"" : productVariant.RecurringInterval, DotNetNuke.Services.Localization.Localization.GetString(productVariant.RecurringIntervalType.ToString(), Global.FilePaths.LocalRecurringIntervalTypeResourceFile));
								}
								// A localized price text on the variant replaces the displayed
								// price: the price and interval texts are cleared and the price is
								// hidden. The numeric price is still copied into
								// CombinedPriceOrigin.
								row["CombinedPriceOrigin"] = row["CombinedPrice"];
								if (!String.IsNullOrEmpty(Fenrotor.Data.Dnn.ContentLocale.GetValue(productVariant.PriceText)))
								{
									row["CombinedPriceOriginText"] = Fenrotor.Data.Dnn.ContentLocale.GetValue(productVariant.PriceText);
									row["CombinedPriceOriginClass"] = "mw_productCombinedPriceOrigin";
									row["CombinedPriceRecurringIntervalText"] = "";
									row["CombinedPriceVisible"] = false;
									row["CombinedPriceText"] = "";
								}
								// Defaults that the purchasable branch below may change.
								row["ProductQuantity"] = 1;
								row["ProductQuantityVisible"] = true;
								row["ProductQuantityClass"] = "mw_productQuantity";
								row["ProductQuantityMessageClass"] = "mw_productQuantityMessage";
								// Ordering controls appear only when the product allows internet
								// orders and both the product's and the variant's dynamic form
								// codes are of the Master type. Buy-now starts hidden on both
								// branches, so the final visibility check keeps it hidden.
								if (product.AllowInternetOrder 
                                    && new DynamicFormCode(product.DynamicFormCode).Type == CodeType.Master
									&& new DynamicFormCode(productVariant.DynamicFormCode).Type == CodeType.Master)
								{
									row["ProductAddToCartVisible"] = true;
									row["ProductBuyNowVisible"] = false;
									// For-sale variants get a text box and an image button. Any
									// other sales type gets a link button that opens a popup.
									if (productVariant.SalesType == (int)SalesType.ForSale)
									{
										row["ProductAddToCartIsUseTextBox"] = true;
										row["ProductAddToCartIsUseImageButton"] = true;
										row["ProductAddToCartIsUseLinkButton"] = false;
										row["ProductAddToCartIsUsePopUp"] = false;
									}
									else
									{
										row["ProductAddToCartIsUseTextBox"] = false;
										row["ProductAddToCartIsUseImageButton"] = false;
										row["ProductAddToCartIsUseLinkButton"] = true;
										row["ProductAddToCartIsUsePopUp"] = true;
									}
									// The quantity token goes into the shared list. Add-to-cart
									// and buy-now each take their own copy so that each gets a
									// different page action.
									returnUrlParameters.Add(Global.QueryStringKeys.ProductVariantQuantity + "=" + QuantityToken);
									var returnUrlParameters1 = returnUrlParameters.ToList();
									returnUrlParameters1.Add(Global.QueryStringKeys.PageAction + "=" + Global.PageActions.AddToCart);
									// With in-place adding, the current raw URL is passed,
									// encoded, as the return target.
									if (Configuration.ProductShowcaseAddToCartInPlace)
									{
										returnUrlParameters1.Add(Global.QueryStringKeys.ReturnUrl + "=" + Server.UrlEncode(Request.RawUrl));
									}
									row["ProductAddToCartViewUrl"] = OpenInNewWindowScript + DotNetNuke.Common.Globals.NavigateURL(String.IsNullOrEmpty(product.ProductDetailUrl) ? productDetailTabID : Util.GetLocalizedTabID(int.Parse(product.ProductDetailUrl), PortalId), "", returnUrlParameters1.ToArray()) + "');return false;";
									row["ProductAddToCartReturnUrl"] = row["ProductDetailReturnUrl"];
									var returnUrlParameters2 = returnUrlParameters.ToList();
									returnUrlParameters2.Add(Global.QueryStringKeys.PageAction + "=" + Global.PageActions.BuyNow);
									row["ProductBuyNowViewUrl"] = OpenInNewWindowScript + DotNetNuke.Common.Globals.NavigateURL(String.IsNullOrEmpty(product.ProductDetailUrl) ? productDetailTabID : Util.GetLocalizedTabID(int.Parse(product.ProductDetailUrl), PortalId), "", returnUrlParameters2.ToArray()) + "');return false;";
									row["ProductBuyNowReturnUrl"] = row["ProductDetailReturnUrl"];
									// The minimum order quantity, when set, is both the shown
									// minimum and the default quantity.
									var productVariantMinOrderQuantity = productVariant.MinOrderQuantity;
									if (productVariantMinOrderQuantity.HasValue)
									{
										row["ProductQuantityMinimum"] = productVariant.MinOrderQuantity.Value.ToString();
										row["ProductQuantityDefault"] = productVariant.MinOrderQuantity.Value;
									}
									var productVariantMaxOrderQuantity = productVariant.MaxOrderQuantity;
									if (productVariantMaxOrderQuantity.HasValue)
									{
										row["ProductQuantityMaximum"] = productVariant.MaxOrderQuantity.Value.ToString();
									}
									// When the minimum and maximum are both set and equal, only
									// one quantity is possible, so the quantity box is hidden. For
									// example, minimum 5 and maximum 5 hide it.
									if (productVariant.MinOrderQuantity.HasValue && productVariant.MaxOrderQuantity == productVariant.MinOrderQuantity)
									{
										row["ProductQuantityVisible"] = false;
									}
									else
									{
										row["ProductQuantityVisible"] = true;
									}
									// Uses the variant's own inventory when it is tracked.
									// Otherwise it takes the smallest whole number of units the
									// tracked parts can supply, counting only parts whose empty
									// behavior is not OutOfStock. Part inventories of 10 with a
									// minimum of 3 and 7 with a minimum of 1 give 3 and 7, so the
									// result is 3.
									int? requiredMinInventory = productVariant.Inventory;
									if (!requiredMinInventory.HasValue)
									{
										foreach (ProductPart productPart in combinedProductParts)
										{
											if (productPart.ProductVariant.Inventory.HasValue && productPart.ProductVariant.InventoryEmptyBehavior != (int)InventoryEmptyBehavior.OutOfStock)
											{
												var minOrderQuantity = productPart.MinOrderQuantity.HasValue ? productPart.MinOrderQuantity.Value : 1;
												var reqInventoryLimit = (int)System.Math.Floor((double)productPart.ProductVariant.Inventory.Value / minOrderQuantity);
												if (requiredMinInventory.HasValue)
												{
													if (reqInventoryLimit < requiredMinInventory.Value)
													{
														requiredMinInventory = reqInventoryLimit;
													}
												}
												else
												{
													requiredMinInventory = reqInventoryLimit;
												}
											}
										}
									}
									// Three cases. No limit gives the controls for the sales type.
									// A limit at or above the default quantity gives the same
									// controls with the limit written into the box. A lower limit,
									// such as 1 against a default of 2, turns all quantity
									// controls off.
									int defaultQuantity = productVariant.DefaultQuantity;
									if (!requiredMinInventory.HasValue)
									{
										if (productVariant.SalesType == (int)SalesType.ForSale)
										{
											row["ProductQuantityIsUseTextBox"] = true;
											row["ProductQuantityIsUseImageButton"] = true;
											row["ProductQuantityIsUseLinkButton"] = false;
											row["ProductQuantityIsUsePopUp"] = false;
										}
										else
										{
											row["ProductQuantityIsUseTextBox"] = false;
											row["ProductQuantityIsUseImageButton"] = false;
											row["ProductQuantityIsUseLinkButton"] = true;
											row["ProductQuantityIsUsePopUp"] = true;
										}
									}
									else if (requiredMinInventory.HasValue && requiredMinInventory.Value >= defaultQuantity)
									{
										if (productVariant.SalesType == (int)SalesType.ForSale)
										{
											row["ProductQuantityIsUseTextBox"] = true;
											row["ProductQuantityIsUseImageButton"] = true;
											row["ProductQuantityIsUseLinkButton"] = false;
											row["ProductQuantityIsUsePopUp"] = false;
										}
										else
										{
											row["ProductQuantityIsUseTextBox"] = false;
											row["ProductQuantityIsUseImageButton"] = false;
											row["ProductQuantityIsUseLinkButton"] = true;
											row["ProductQuantityIsUsePopUp"] = true;
										}
										// The limit is written into the quantity box text only
										// when a limit exists and covers the default quantity.
										row["ProductQuantityTextBoxText"] = requiredMinInventory.Value.ToString();
									}
									else
									{
										row["ProductQuantityIsUseTextBox"] = false;
										row["ProductQuantityIsUseImageButton"] = false;
										row["ProductQuantityIsUseLinkButton"] = false;
										row["ProductQuantityIsUsePopUp"] = false;
									}
									// Turns every quantity control off again if the chosen variant
									// cannot be bought, whatever the inventory cases decided.
									if (!productVariantController.IsAvailableForPurchase(productVariant, null, UserInfo, Request.UserHostAddress, PortalId))
									{
										row["ProductQuantityIsUseTextBox"] = false;
										row["ProductQuantityIsUseImageButton"] = false;
										row["ProductQuantityIsUseLinkButton"] = false;
										row["ProductQuantityIsUsePopUp"] = false;
									}
								}
								else
								{
									// Products that cannot be ordered online show no add-to-cart,
									// buy-now or quantity controls.
									row["ProductAddToCartVisible"] = false;
									row["ProductAddToCartIsUseTextBox"] = false;
									row["ProductAddToCartIsUseImageButton"] = false;
									row["ProductBuyNowVisible"] = false;
									row["ProductQuantityVisible"] = false;
								}
								// Each control is shown only if the row logic, the product's own
								// flag and the cross-sell setting all allow it.
								row["CombinedPricePromotionVisible"] = (bool)row["CombinedPricePromotionVisible"] && product.ShowPrice && Configuration.CrosssellProductPriceShow;
								row["CombinedPriceVisible"] = (bool)row["CombinedPriceVisible"] && product.ShowPrice && Configuration.CrosssellProductPriceShow;
								row["ProductQuantityVisible"] = (bool)row["ProductQuantityVisible"] && product.ShowQuantity && Configuration.CrosssellProductQuantityShow;
								row["ProductDetailVisible"] = product.ShowSeeDetails && Configuration.CrosssellProductSeeDetailsShow;
								row["ProductAddToCartVisible"] = (bool)row["ProductAddToCartVisible"] && product.ShowAddToCart && Configuration.CrosssellProductAddToCartShow;
								row["ProductBuyNowVisible"] = (bool)row["ProductBuyNowVisible"] && product.ShowBuyNow && Configuration.CrosssellProductBuyNowShow;
								dataTable.Rows.Add(row);
							}
						}
					}
				}
				// Binding a DataTable uses its DefaultView, so the sort by display order applies
				// to the list.
				if (dataTable.Rows.Count > 0)
				{
					dataTable.DefaultView.Sort = "CrosssellProductDisplayOrder";
					CrosssellProductListView.DataSource = dataTable;
					CrosssellProductListView.DataBind();
					CrosssellProductPanel.Visible = true;
					// When offers are shown, clicking checkout first stores the page's
					// salesOrderProductQuantityDisplayOrders script value in a site-wide cookie.
					CheckoutLinkButton.OnClientClick = "document.cookie = '" + Global.CookieKeys.ProductQuantityDisplayOrders + "=' + salesOrderProductQuantityDisplayOrders + ';path=/';";
					return;
				}
				// With no offers, the panel is hidden and the checkout click script is cleared, so
				// no cookie is written.
				CrosssellProductPanel.Visible = false;
				CheckoutLinkButton.OnClientClick = "";
			}
		}

		#endregion

		#region [ CouponDataList ]

		/// <summary>
		/// Handles the Click event of the DeleteCouponLinkButton control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
		protected void DeleteCouponLinkButton_Click(object sender, EventArgs e)
		{
			// The clicked button's CommandArgument holds the coupon code to remove. After the
			// recalculation the order is saved, then rebound and revalidated.
			salesOrderSet.DeleteCouponCode(((LinkButton)sender).CommandArgument);
			BindCoupons();
			CartController.Instance.CalculateAll(salesOrderSet, salesPayments, UserInfo, Request.UserHostAddress, PortalId);
			new SalesOrderController().Update(salesOrderSet.SalesOrder);
			BindSalesOrderSet(null, null);
			ValidateSalesOrderSet();
		}

		/// <summary>
		/// Handles the ServerValidate event of the CouponCodeCustomValidator control.
		/// </summary>
		/// <param name="source">The source of the event.</param>
		/// <param name="args">The <see cref="System.Web.UI.WebControls.ServerValidateEventArgs"/> instance containing the event data.</param>
		protected void CouponCodeCustomValidator_ServerValidate(object source, ServerValidateEventArgs args)
		{
			// An empty code counts as invalid but sets an empty message, so nothing is shown. A
			// non-empty code is checked lowercased, and every failure message is joined with <br
			// />.
			if (CouponCodeTextBox.Text != "")
			{
				var validationResults = new CouponController().Validate(CouponCodeTextBox.Text.ToLower(), salesOrderSet, UserInfo, Request.UserHostAddress, PortalId);
				if (validationResults.Count > 0)
				{
					CouponCodeCustomValidator.ErrorMessage = String.Join("<br />", validationResults.Select((ValidationResult vr) => vr.Message).ToArray());
					args.IsValid = false;
				}
				else
				{
					args.IsValid = true;
				}
			}
			else
			{
				CouponCodeCustomValidator.ErrorMessage = "";
				args.IsValid = false;
			}
		}

		#endregion

		#region [ ResetCartLinkButton ]

		/// <summary>
		/// Handles the Click event of the ResetCartLinkButton control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
		protected void ResetCartLinkButton_Click(object sender, EventArgs e)
		{
			// Passing false to Redirect lets the response finish without aborting the thread, so
			// the rest of the page lifecycle still runs.
			CartController.Instance.ResetCart(PortalId, UserInfo, Request.UserHostAddress);
			Response.Redirect(DotNetNuke.Common.Globals.NavigateURL(), false);
		}

		#endregion

		#region [ SalesOrderDetailGridView ]

		/// <summary>
		/// Handles the Click event of the CheckoutLinkButton control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
		protected void CheckoutLinkButton_Click(object sender, EventArgs e)
		{
			// Saves the entered quantities before validating, so the check runs after the grid's
			// changes are applied. On failure it stays on the page with the errors shown;
			// otherwise it goes to the localized checkout tab.
			UpdateSalesOrder();
			if (!ValidateSalesOrderSet())
			{
				return;
			}
			Response.Redirect(DotNetNuke.Common.Globals.NavigateURL(Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.Checkout, true)), false);
		}
        
        /// <summary>
        /// Handles the SelectedIndexChanged event of the SalesOrderDetailGridView control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
		protected void SalesOrderDetailGridView_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Checks only the "ProductQuantity" validation group. Any new quantity can make
			// earlier shipping estimates out of date, so the method selection is hidden.
			Page.Validate("ProductQuantity");
			if (Page.IsValid)
			{
                UpdateSalesOrder();
                BindSalesOrderSet(null, null);
                ValidateSalesOrderSet();
                ShippingMethodSelectionPanel.Visible = false;
			}
		}

		/// <summary>
		/// Handles the RowDeleting event of the SalesOrderDetailGridView control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="GridViewDeleteEventArgs" /> instance containing the event data.</param>
		protected void SalesOrderDetailGridView_RowDeleting(object sender, GridViewDeleteEventArgs e)
		{
			// Cancelling stops the GridView's own delete handling. The line is removed through the
			// cart controller using the row's data key.
			e.Cancel = true;
			CartController.Instance.DeleteProductFromCart(PortalId, (int)SalesOrderDetailGridView.DataKeys[e.RowIndex].Value, UserInfo, Request.UserHostAddress);

			BindSalesOrderSet(null, null);
			ValidateSalesOrderSet();
			// Cross-sell offers depend on what is in the cart, so they are rebuilt after a
			// deletion, and earlier shipping estimates are hidden.
			BindCrosssellProduct();
			ShippingMethodSelectionPanel.Visible = false;
		}

		/// <summary>
		/// Handles the SelectedIndexChanged event of the ShippingMethodRadioButtonList control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
		protected void ShippingMethodRadioButtonList_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Splits the "orderID|methodID" value, so "12|3" selects method 3 for order 12. Only
			// that order is recalculated and saved before the rebind.
			var values = ((ListControl)sender).SelectedValue.Split('|');
			var salesOrderID = int.Parse(values[0]);
			var shippingMethodID = int.Parse(values[1]);
			var salesOrder = salesOrderSet.SalesOrders.Where(so => so.SalesOrderID == salesOrderID).FirstOrDefault();
			salesOrder.ShippingMethodID = shippingMethodID;
            CartController.Instance.CalculateSalesOrder(salesOrder, salesPayments, UserInfo, Request.UserHostAddress, PortalId);
            new SalesOrderController().Update(salesOrder);
            BindSalesOrderSet(null, null);
            ValidateSalesOrderSet();
		}

		/// <summary>
		/// Handles the ItemDataBound event of the CrosssellProductListView control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="ListViewItemEventArgs" /> instance containing the event data.</param>
		protected void CrosssellProductListView_ItemDataBound(object sender, ListViewItemEventArgs e)
		{
			// Every button, the image-named ones included, is found as a LinkButton. A visible
			// quantity box makes each token a script expression that reads the box's value when
			// clicked. Otherwise the quantity is fixed at 1.
			var addToCartLinkButton = (LinkButton)e.Item.FindControl("AddToCartLinkButton");
			var addToCartImageButton = (LinkButton)e.Item.FindControl("AddToCartImageButton");
			var buyNowLinkButton = (LinkButton)e.Item.FindControl("BuyNowLinkButton");
			var buyNowImageButton = (LinkButton)e.Item.FindControl("BuyNowImageButton");
			var productQuantity = (DotNetNuke.Web.UI.WebControls.DnnNumericTextBox)e.Item.FindControl("ProductQuantityDnnNumericTextBox");
			if (productQuantity != null && productQuantity.Visible)
			{
				// The replacement closes the surrounding single-quoted script string, inserts the
				// box's value, and opens the string again. For example, "Quantity=__Quantity__"
				// becomes "Quantity=' + document.getElementById('id').value + '".
				addToCartLinkButton.OnClientClick = addToCartLinkButton.OnClientClick.Replace("__Quantity__", "' + document.getElementById('" + productQuantity.ClientID + "').value + '");
				buyNowLinkButton.OnClientClick = buyNowLinkButton.OnClientClick.Replace("__Quantity__", "' + document.getElementById('" + productQuantity.ClientID + "').value + '");
				addToCartImageButton.OnClientClick = addToCartImageButton.OnClientClick.Replace("__Quantity__", "' + document.getElementById('" + productQuantity.ClientID + "').value + '");
				buyNowImageButton.OnClientClick = buyNowImageButton.OnClientClick.Replace("__Quantity__", "' + document.getElementById('" + productQuantity.ClientID + "').value + '");
			}
			else
			{
				addToCartLinkButton.OnClientClick = addToCartLinkButton.OnClientClick.Replace("__Quantity__", "1");
				buyNowLinkButton.OnClientClick = buyNowLinkButton.OnClientClick.Replace("__Quantity__", "1");
				addToCartImageButton.OnClientClick = addToCartImageButton.OnClientClick.Replace("__Quantity__", "1");
				buyNowImageButton.OnClientClick = buyNowImageButton.OnClientClick.Replace("__Quantity__", "1");
			}
		}

		/// <summary>
		/// Marks each radio option as selected when its order already uses that shipping method, so
		/// a rebind shows the current choice.
		/// </summary>
		protected void ShippingMethodRadioButtonList_DataBound(object sender, EventArgs e)
		{
			foreach (ListItem li in ((ListControl)sender).Items)
			{
				var values = li.Value.Split('|');
				var salesOrderID = int.Parse(values[0]);
				var shippingMethodID = int.Parse(values[1]);
				if (salesOrderSet.SalesOrders.Where(so => so.SalesOrderID == salesOrderID && so.ShippingMethodID == shippingMethodID).Any()) {
					li.Selected = true;
				}
			}
		}
		#endregion

		#endregion

		#region " Web Form Designer Generated Code "

		/// <summary>
		/// Control fields matched by ID to the controls declared in the markup, so each name must
		/// equal its control's ID.
		/// </summary>
		protected System.Web.UI.WebControls.PlaceHolder PlaceHolder1;
		protected System.Web.UI.WebControls.Panel CartPanel;
		protected System.Web.UI.UpdateProgress UpdateProgress;
		protected System.Web.UI.UpdatePanel UpdatePanel1;
		protected System.Web.UI.WebControls.Panel CrosssellProductPanel;
		protected System.Web.UI.WebControls.ListView CrosssellProductListView;
		protected System.Web.UI.WebControls.LinkButton CloseCrosssellProductDialogLinkButton;
		protected System.Web.UI.WebControls.PlaceHolder MessagePlaceHolder;
		protected System.Web.UI.WebControls.LinkButton ViewCartNavigationLinkButton;
		protected System.Web.UI.WebControls.LinkButton BillingAndShippingNavigationLinkButton;
		protected System.Web.UI.WebControls.LinkButton PlaceOrderNavigationLinkButton;
		protected System.Web.UI.WebControls.LinkButton ConfirmationNavigationLinkButton;
		protected System.Web.UI.WebControls.Panel CartDetailViewPanel;
		protected System.Web.UI.WebControls.Label ViewCartSectionLabel;
		protected System.Web.UI.WebControls.GridView SalesOrderDetailGridView;
		protected System.Web.UI.WebControls.Literal CheckoutDynamicFormResultLiteral;
		protected System.Web.UI.WebControls.Panel CouponPanel;
		protected System.Web.UI.WebControls.Label CouponSectionLabel;
		protected DotNetNuke.UI.UserControls.LabelControl CouponLabelControl;
		protected System.Web.UI.WebControls.CustomValidator CouponCodeCustomValidator;
		protected System.Web.UI.WebControls.TextBox CouponCodeTextBox;
		protected System.Web.UI.WebControls.LinkButton AddCouponLinkButton;
		protected System.Web.UI.WebControls.DataList CouponDataList;
		protected System.Web.UI.WebControls.Panel EstimateShippingTaxPanel;
		protected System.Web.UI.WebControls.Label EstimateShippingTaxSectionLabel;
		protected DotNetNuke.UI.UserControls.LabelControl ShippingCountryLabelControl;
		protected System.Web.UI.WebControls.DropDownList ShippingCountryDropDownList;
		protected DotNetNuke.UI.UserControls.LabelControl ShippingSubdivisionLabelControl;
		protected System.Web.UI.WebControls.DropDownList ShippingSubdivisionDropDownList;
		protected DotNetNuke.UI.UserControls.LabelControl ShippingCityLabelControl;
		protected System.Web.UI.WebControls.RequiredFieldValidator ShippingCityRequiredFieldValidator;
		protected System.Web.UI.WebControls.TextBox ShippingCityTextBox;
		protected DotNetNuke.UI.UserControls.LabelControl ShippingPostalCodeLabelControl;
		protected System.Web.UI.WebControls.RequiredFieldValidator ShippingPostalCodeRequiredFieldValidator;
		protected System.Web.UI.WebControls.TextBox ShippingPostalCodeTextBox;
		protected System.Web.UI.WebControls.LinkButton EstimateShippingTaxLinkButton;
		protected System.Web.UI.WebControls.PlaceHolder EstimateShippingTaxMessagePlaceHolder;
		protected System.Web.UI.WebControls.Panel ShippingMethodSelectionPanel;
		protected DotNetNuke.UI.UserControls.LabelControl ShippingMethodLabelControl;
		protected System.Web.UI.WebControls.Repeater ShippingMethodRepeater;
		protected System.Web.UI.WebControls.Panel TotalAmountPanel;
		protected DotNetNuke.UI.UserControls.LabelControl TotalSalesOrderDetailDiscountLabelControl;
		protected System.Web.UI.WebControls.Label TotalSalesOrderDetailDiscountLabel;
		protected DotNetNuke.UI.UserControls.LabelControl SubTotalLabelControl;
		protected System.Web.UI.WebControls.Label SubTotalLabel;
		protected DotNetNuke.UI.UserControls.LabelControl ShippingLabelControl;
		protected System.Web.UI.WebControls.Label ShippingLabel;
		protected DotNetNuke.UI.UserControls.LabelControl HandlingLabelControl;
		protected System.Web.UI.WebControls.Label HandlingLabel;
		protected DotNetNuke.UI.UserControls.LabelControl TaxesLabelControl;
		protected System.Web.UI.WebControls.Label TaxesLabel;
		protected DotNetNuke.UI.UserControls.LabelControl TotalLabelControl;
		protected System.Web.UI.WebControls.Label TotalLabel;
		protected System.Web.UI.WebControls.Panel TotalDiscountPanel;
		protected DotNetNuke.UI.UserControls.LabelControl TotalDiscountLabelControl;
		protected System.Web.UI.WebControls.Label TotalDiscountLabel;
		protected System.Web.UI.WebControls.Panel RewardsPointQualifiedPanel;
		protected DotNetNuke.UI.UserControls.LabelControl RewardsPointQualifiedLabelControl;
		protected System.Web.UI.WebControls.Label RewardsPointQualifiedLabel;
		protected System.Web.UI.WebControls.Label EmptyCartLabel;
		protected System.Web.UI.WebControls.HyperLink ContinueShoppingHyperLink;
		protected System.Web.UI.WebControls.LinkButton ResetCartLinkButton;
		protected System.Web.UI.WebControls.LinkButton CheckoutLinkButton;

		#endregion
	}
}
