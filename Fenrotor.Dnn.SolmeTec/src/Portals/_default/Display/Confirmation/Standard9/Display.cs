/*
 * Renders the order receipt page for a completed checkout, all from Page_Load. It first fixes the
 * local resource file and localizes the receipt grid. It then refuses anonymous visitors when
 * anonymous checkout is off and, in single-transaction mode, requires a one-time session token in
 * the query string. It loads the order by the GUID in the query string and fills the order header
 * labels. Each top-level order line becomes a row in a DataTable bound to the receipt grid.
 * Billing and shipping addresses, order-level form answers and totals follow, and an analytics
 * script is added when that is configured. Each failed check writes a message to SummaryLabel,
 * hides ConfirmationPanel and returns.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using System.IO;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Confirmation.Standard9
{
    /// <summary>
    /// Code-behind for the confirmation receipt. The protected fields below bind to the markup
    /// controls with matching IDs.
    /// </summary>
    public class Display : StorefrontPortalModuleBase
    {
        #region -- PROPERTIES -------------------------------------------------

        /// <summary>
        /// Set to the account that owns the loaded order, looked up through the order's UserID.
        /// </summary>
        private DotNetNuke.Entities.Users.UserInfo user;

        #endregion

        #region -- CONTROLS ---------------------------------------------------

        /// <summary>
        /// Protected control fields for the receipt markup. The label and grid fields are filled by
        /// Page_Load from the loaded order.
        /// </summary>
        protected LinkButton ViewCartNavigationLinkButton;
        protected LinkButton BillingAndShippingNavigationLinkButton;
        protected LinkButton PlaceOrderNavigationLinkButton;
        protected LinkButton ConfirmationNavigationLinkButton;
        protected Panel ConfirmationPanel;
        protected Label OrderConfirmationSectionLabel;
        protected Label ConfirmationMessageLabel;
        protected DotNetNuke.UI.UserControls.LabelControl OrderNumberLabelControl;
        protected Label OrderNumberReceiptLabel;
        protected Panel PurchaseOrderPanel;
        protected DotNetNuke.UI.UserControls.LabelControl PurchaseOrderNumberLabelControl;
        protected Label PurchaseOrderNumberReceiptLabel;
        protected DotNetNuke.UI.UserControls.LabelControl OrderDateLabelControl;
        protected Label OrderDateReceiptLabel;
        protected DotNetNuke.UI.UserControls.LabelControl BillToLabelControl;
        protected DotNetNuke.UI.UserControls.LabelControl ShipToLabelControl;
        protected Label BillToReceiptLabel;
        protected Label ShipToReceiptLabel;
        protected GridView SalesOrderDetailReceiptGridView;
        protected Literal CheckoutDynamicFormResultLiteral;
        protected DotNetNuke.UI.UserControls.LabelControl TotalSalesOrderDetailDiscountLabelControl;
        protected Label TotalSalesOrderDetailDiscountReceiptLabel;
        protected DotNetNuke.UI.UserControls.LabelControl SubTotalLabelControl;
        protected Label SubTotalReceiptLabel;
        protected DotNetNuke.UI.UserControls.LabelControl ShippingLabelControl;
        protected Label ShippingReceiptLabel;
        protected DotNetNuke.UI.UserControls.LabelControl HandlingLabelControl;
        protected Label HandlingReceiptLabel;
        protected DotNetNuke.UI.UserControls.LabelControl TaxesLabelControl;
        protected Label TaxesReceiptLabel;
        protected DotNetNuke.UI.UserControls.LabelControl TotalLabelControl;
        protected Label TotalReceiptLabel;
        protected DotNetNuke.UI.UserControls.LabelControl TotalDiscountLabelControl;
        protected Label TotalDiscountReceiptLabel;
        protected Label SummaryLabel;

        #endregion

        #region -- EVENT HANDLING ---------------------------------------------

        /// <summary>
        /// Builds the whole receipt in one pass on each load. The checks run in a fixed order:
        /// login, transaction token, GUID present, order found. Only then is any receipt data read.
        /// </summary>
        private void Page_Load(object sender, System.EventArgs e)
        {
            // Cleared first so a message set by an earlier check is not shown on a successful
            // render.
            SummaryLabel.Text = "";

            // If the control has no ID, the file name of the control's virtual path is appended.
            // Otherwise every occurrence of the ID in the path is replaced by that file name; for
            // example ".../App_LocalResources/Confirm" with ID "Confirm" and path
            // ".../Display.ascx" becomes ".../App_LocalResources/Display.ascx". This must happen
            // before the grid is localized, which reads the file.
            LocalResourceFile = ID == null ? LocalResourceFile + Path.GetFileName(AppRelativeVirtualPath) : LocalResourceFile.Replace(ID, Path.GetFileName(AppRelativeVirtualPath));
            DotNetNuke.Services.Localization.Localization.LocalizeGridView(ref SalesOrderDetailReceiptGridView, LocalResourceFile);

            // Same login gate as the checkout page. Both redirects use endResponse false, so the
            // return below is what ends processing.
            if (!Configuration.CheckoutAnonymousAccountActive && !Request.IsAuthenticated)
            {
                if (String.IsNullOrEmpty(Configuration.GeneralNavigationLoginUrl))
                {
                    Response.Redirect(DotNetNuke.Common.Globals.LoginURL(HttpUtility.UrlEncode(Request.RawUrl), false), false);
                }
                else
                {
                    // A null control key is passed, and the login setting is parsed as a tab ID,
                    // which throws on a non-numeric value.
                    Response.Redirect(DotNetNuke.Common.Globals.NavigateURL(Util.GetLocalizedTabID(int.Parse(this.Configuration.GeneralNavigationLoginUrl), this.PortalId), null, Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ReturnUrl + "=" + HttpUtility.UrlEncode(Request.RawUrl)), false);
                }

                return;
            }

            // In single-transaction mode the query token must be non-empty and equal the session
            // value stored under the TransactionToken key plus "Confirmation" plus the portal ID.
            if (Configuration.ConfirmationSingleTransaction)
            {
                if (string.IsNullOrEmpty(Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.TransactionToken]) || Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.TransactionToken] != (string)SessionStore.GetValue(Fenrotor.Business.Fenrotor.SolmeTec.Global.SessionKeys.TransactionToken + "Confirmation" + PortalId))
                {
                    SummaryLabel.Text = DotNetNuke.Services.Localization.Localization.GetString(
                        Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Message_TransactionInvalid,
                        Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile);

                    ConfirmationPanel.Visible = false;

                    return;
                }
                else
                {
                    // A matched token is cleared, so reloading the same receipt URL in this mode
                    // fails the check.
                    SessionStore.SetValue(Fenrotor.Business.Fenrotor.SolmeTec.Global.SessionKeys.TransactionToken + "Confirmation" + PortalId, null);
                }
            }

            // A missing GUID is reported with the same invalid-transaction message as a bad token.
            if (string.IsNullOrEmpty(Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.SalesOrderGUID]))
            {
                SummaryLabel.Text = DotNetNuke.Services.Localization.Localization.GetString(
                    Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Message_TransactionInvalid,
                    Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile);

                ConfirmationPanel.Visible = false;

                return;
            }

            // A malformed GUID string makes the Guid constructor throw a FormatException, which is
            // not caught here.
            Fenrotor.Business.Fenrotor.SolmeTec.SalesOrder orderItem = new Fenrotor.Business.Fenrotor.SolmeTec.SalesOrderController().GetSalesOrder(new Guid(Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.SalesOrderGUID]));

            if (orderItem == null)
            {
                SummaryLabel.Text = DotNetNuke.Services.Localization.Localization.GetString(
                    Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Message_TransactionInvalid,
                    Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile);

                ConfirmationPanel.Visible = false;

                return;
            }

            // UserID is nullable; reading Value throws InvalidOperationException when the order
            // has no user.
            user = DotNetNuke.Entities.Users.UserController.GetUserById(PortalId, orderItem.UserID.Value);

            Fenrotor.Business.Fenrotor.SolmeTec.ProductController productController = new Fenrotor.Business.Fenrotor.SolmeTec.ProductController();

            OrderNumberReceiptLabel.Text = orderItem.SalesOrderNumber;
            // SpecifyKind only marks the stored date as UTC without shifting it. TimeZoneInfo then
            // converts it to the portal's time zone before it is formatted with the localized date
            // format.
            OrderDateReceiptLabel.Text = String.Format(DotNetNuke.Services.Localization.Localization.GetString(Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Format_DateTime, Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile), TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(orderItem.OrderDate, DateTimeKind.Utc), PortalSettings.TimeZone));

            // The purchase order row appears only when a number exists. The number is HTML-encoded
            // because Label text is rendered without escaping.
            if (!string.IsNullOrEmpty(orderItem.PurchaseOrderNumber))
            {
                PurchaseOrderPanel.Visible = true;
                PurchaseOrderNumberReceiptLabel.Text = HttpUtility.HtmlEncode(orderItem.PurchaseOrderNumber);
            }
            else
            {
                PurchaseOrderPanel.Visible = false;
            }

            // Columns added without a type hold strings, so values such as ShowImage true and
            // Quantity are stored as their string forms, for example "True". Only Width is typed,
            // as Unit.
            DataTable orderSummaryTable = new DataTable();
            orderSummaryTable.Columns.Add("ProductVariantID");
            orderSummaryTable.Columns.Add("Width", typeof(Unit));
            orderSummaryTable.Columns.Add("AlternateText");
            orderSummaryTable.Columns.Add("ImageUrl");
            orderSummaryTable.Columns.Add("ShowImage");
            orderSummaryTable.Columns.Add("ProductUrl");
            orderSummaryTable.Columns.Add("ProductVariantUrl");
            orderSummaryTable.Columns.Add("ProductVariantDetail");
            orderSummaryTable.Columns.Add("ProductVariantOption");
            orderSummaryTable.Columns.Add("ProductVariantPriceText");
            orderSummaryTable.Columns.Add("Quantity");
            orderSummaryTable.Columns.Add("ExtendedPriceFormatted");

            // Only top-level lines (no parent ID) get rows. Their child lines are rendered inside
            // the parent row through SalesOrderDetails further down.
            foreach (Fenrotor.Business.Fenrotor.SolmeTec.SalesOrderDetail orderDetailItem in orderItem.SalesOrderDetails.Where(c=> !(c.ParentSalesOrderDetailID.HasValue)))
            {
                // The variant, product and gallery lookups run once per line. A new variant
                // controller is created on each pass, while productController is reused.
                Fenrotor.Business.Fenrotor.SolmeTec.ProductVariant variantItem = new Fenrotor.Business.Fenrotor.SolmeTec.ProductVariantController().GetProductVariant(orderDetailItem.ProductVariantID);

                DataRow orderSummaryRow = orderSummaryTable.NewRow();

                orderSummaryRow["ProductVariantID"] = variantItem.ProductVariantID;

                Fenrotor.Business.Fenrotor.SolmeTec.Product productItem = productController.GetProduct(variantItem.ProductID);

                // Only published products get a ProductUrl; for others the column stays DBNull.
                if (productItem.Published)
                {
                    // An empty ProductDetailUrl uses the default localized ProductDetail tab;
                    // otherwise it is parsed as a tab ID. The product query value combines the ID
                    // with the localized UrlName, or Name when UrlName is empty, and is
                    // URL-encoded.
                    orderSummaryRow["ProductUrl"] = DotNetNuke.Common.Globals.NavigateURL(string.IsNullOrEmpty(productItem.ProductDetailUrl) ? Fenrotor.Business.Fenrotor.SolmeTec.Global.GetLocalizedDefaultModuleTabID(this.PortalId, Fenrotor.Business.Fenrotor.SolmeTec.Global.ModuleDefinitionNames.ProductDetail, true) : Util.GetLocalizedTabID(int.Parse(productItem.ProductDetailUrl), this.PortalId), null, new string[] { 
                        Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductID + "=" + this.Server.UrlEncode(Util.OptimizeQueryValue(productItem.ProductID.ToString(), string.IsNullOrEmpty(Fenrotor.Data.Dnn.ContentLocale.GetValue(productItem.UrlName)) ? Fenrotor.Data.Dnn.ContentLocale.GetValue(productItem.Name) : Fenrotor.Data.Dnn.ContentLocale.GetValue(productItem.UrlName))), 
                        Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductVariantID + "=" + this.Server.UrlEncode(Util.OptimizeQueryValue(variantItem.ProductVariantID.ToString(), variantItem.GetLocalizedUrlNameOrDefault())) });
                }

                // Image fallback: the variant's default Item gallery first, then the product's
                // default Item gallery.
                Fenrotor.Business.Fenrotor.SolmeTec.Gallery galleryItem = new Fenrotor.Business.Fenrotor.SolmeTec.GalleryController().GetDefaultGalleryByProductVariant(orderDetailItem.ProductVariantID, Fenrotor.Business.Fenrotor.SolmeTec.GalleryFormatType.Item);

                if (galleryItem == null)
                {
                    galleryItem = new Fenrotor.Business.Fenrotor.SolmeTec.GalleryController().GetDefaultGalleryByProduct(productItem.ProductID, Fenrotor.Business.Fenrotor.SolmeTec.GalleryFormatType.Item);
                }

                // The thumbnail width is set on every row, even when no image is shown.
                orderSummaryRow["Width"] = Unit.Pixel(Configuration.GalleryProductsThumbnailWidth);

                if (galleryItem != null)
                {
                    // The image path is built from the portal ID and the localized media file name
                    // under the module's product media folder.
                    orderSummaryRow["ImageUrl"] = "~/DesktopModules/Fenrotor/SolmeTec/FileStore/ProductMedia/" + PortalId.ToString() + "/Gallery/Item/" + Fenrotor.Data.Dnn.ContentLocale.GetValue(galleryItem.MediaFile);
                    orderSummaryRow["AlternateText"] = Fenrotor.Data.Dnn.ContentLocale.GetValue(galleryItem.AlternateText);
                    orderSummaryRow["ShowImage"] = true;
                }
                else
                {
                    orderSummaryRow["ShowImage"] = false;
                }

                // The description is the product name, plus " - " and the variant name only when
                // the variant name is non-empty, for example "Shirt - Blue".
                orderSummaryRow["ProductVariantDetail"] = Fenrotor.Data.Dnn.ContentLocale.GetValue(variantItem.Product.Name) + (String.IsNullOrEmpty(Fenrotor.Data.Dnn.ContentLocale.GetValue(variantItem.Name)) ? "" : (" - " + Fenrotor.Data.Dnn.ContentLocale.GetValue(variantItem.Name)));

                // Each ResultItem anywhere under the line's form result becomes a table row, with
                // its header encoded and every value HTML-encoded in its own span. The markup is
                // appended after the name through object-plus-string concatenation.
                if (orderDetailItem.DynamicFormResult != null)
                {
                    string orderDetailItemDesc = "";

                    foreach (System.Xml.Linq.XElement orderDetailItemXElement in orderDetailItem.DynamicFormResult.Descendants("ResultItem"))
                    {
                        // The "Alt." prefixed ProductVariantID key is renamed to
                        // "ProductVariantID", and the other listed "Alt." keys are removed from
                        // the name. A ResultItem without a Name attribute throws a
                        // NullReferenceException here.
                        string nameString = orderDetailItemXElement.Attribute("Name").Value.Replace("Alt." + Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductVariantID, "ProductVariantID")
                            .Replace("Alt." + Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductPromotionGUID, "").Replace("Alt." + Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductGUID, "").Replace("Alt." + Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductReviewGUID, "").Replace("Alt." + Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductReviewActionGUID, "").Replace("Alt." + Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductURL, "").Replace("Alt." + Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.RecurringOrderGUID, "");

                        orderDetailItemDesc += "<tr><th style=\"text-align: left; vertical-align: top;\">" + HttpUtility.HtmlEncode(nameString) + "</th><td>";

                        foreach (string value in Fenrotor.Xml.Linq.XUtil.GetValues(orderDetailItemXElement))
                        {
                            orderDetailItemDesc += "<span>" + HttpUtility.HtmlEncode(value) + "</span>";
                        }

                        orderDetailItemDesc += "</td></tr>";
                    }

                    orderSummaryRow["ProductVariantDetail"] += orderDetailItemDesc;
                }

                // Child lines are listed as option rows: the encoded name and variant name, the
                // encoded PartQuantity, and "-" in the price column.
                if (orderDetailItem.SalesOrderDetails.Count > 0)
                {
                    string orderDetailOptionItemDesc = "";

                    foreach (Fenrotor.Business.Fenrotor.SolmeTec.SalesOrderDetail orderDetailOptionItem in orderDetailItem.SalesOrderDetails)
                    {
                        orderDetailOptionItemDesc += "<tr><td colspan=\"2\">" + HttpUtility.HtmlEncode(Fenrotor.Data.Dnn.ContentLocale.GetValue(orderDetailOptionItem.ProductName) + (String.IsNullOrEmpty(Fenrotor.Data.Dnn.ContentLocale.GetValue(orderDetailOptionItem.ProductVariantName)) ? "" : (" - " + Fenrotor.Data.Dnn.ContentLocale.GetValue(orderDetailOptionItem.ProductVariantName)))) + "</td><td>" + HttpUtility.HtmlEncode(orderDetailOptionItem.PartQuantity) + "</td><td>-</td></tr>";
                    }

                    orderSummaryRow["ProductVariantOption"] = orderDetailOptionItemDesc;
                }

                // The unit price shows the combined price of the line.
                orderSummaryRow["ProductVariantPriceText"] = Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(PortalId, orderDetailItem.CombinedPrice);

                // Recurring variants wrap the price in a span with the localized interval text.
                // The interval count is passed as empty for 1 and as its number otherwise, for
                // example "3", together with the localized interval type name.
                if (variantItem.RecurringInterval > 0)
                {
                    orderSummaryRow["ProductVariantPriceText"] = "<span class=\"RecurringPaymentText\">" + orderSummaryRow["ProductVariantPriceText"] + string.Format(DotNetNuke.Services.Localization.Localization.GetString(Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Format_RecurringInterval, Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile), variantItem.RecurringInterval == 1 ? "" : variantItem.RecurringInterval.ToString(), DotNetNuke.Services.Localization.Localization.GetString(variantItem.RecurringIntervalType.ToString(), Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalRecurringIntervalTypeResourceFile)) + "</span>";
                }

                orderSummaryRow["Quantity"] = orderDetailItem.Quantity;
                // Mixed display mode formats both the net and the with-tax amount; any other mode
                // formats only the net amount.
                orderSummaryRow["ExtendedPriceFormatted"] = Configuration.GeneralPriceDisplayMode == (int)Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.PriceDisplayMode.Mixed ? Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(PortalId, orderDetailItem.CombinedTotalAmount, orderDetailItem.CombinedTotalAmountWithTax) : Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(PortalId, orderDetailItem.CombinedTotalAmount);

                orderSummaryTable.Rows.Add(orderSummaryRow);
            }

            // The grid is bound once, after all rows have been built.
            SalesOrderDetailReceiptGridView.DataSource = orderSummaryTable;
            SalesOrderDetailReceiptGridView.DataBind();

            // Each address field is HTML-encoded before the <br> tags are added. Street newlines
            // are turned into <br> after encoding, so the tags are not escaped.
            BillToReceiptLabel.Text = HttpUtility.HtmlEncode(orderItem.BillingCompany) + "<br>";
            BillToReceiptLabel.Text += HttpUtility.HtmlEncode(orderItem.BillingFirstName) + " " + HttpUtility.HtmlEncode(orderItem.BillingLastName) + "<br>";
            BillToReceiptLabel.Text += HttpUtility.HtmlEncode(orderItem.BillingStreet).Replace("\n", "<br>") + "<br>";
            BillToReceiptLabel.Text += HttpUtility.HtmlEncode(orderItem.BillingCity);
            if (!String.IsNullOrEmpty(orderItem.BillingSubdivisionCode))
            {
                // The subdivision name is added only when a code is stored, and is looked up by
                // ISO code.
                BillToReceiptLabel.Text += " " + HttpUtility.HtmlEncode(Globalization.Subdivision.GetSubdivisionByIsoCode(orderItem.BillingSubdivisionCode).Name);
            }
            BillToReceiptLabel.Text += "<br>";
            // The country name is looked up from the stored ISO alpha-2 code.
            BillToReceiptLabel.Text += HttpUtility.HtmlEncode(orderItem.BillingPostalCode) + " " + HttpUtility.HtmlEncode(Globalization.Country.GetCountryByIsoAlpha2Code(orderItem.BillingCountryCode).Name) + "<br>";
            BillToReceiptLabel.Text += HttpUtility.HtmlEncode(orderItem.BillingPhone) + "<br>";
            BillToReceiptLabel.Text += HttpUtility.HtmlEncode(orderItem.BillingEmail);
            if (!string.IsNullOrEmpty(orderItem.BusinessTaxNumber))
            {
                // The business tax number appears only on the billing block, in its own paragraph.
                BillToReceiptLabel.Text += "<p>" + HttpUtility.HtmlEncode(orderItem.BusinessTaxNumber);
            }

            // The shipping block follows the same layout as billing, without the tax number.
            ShipToReceiptLabel.Text = HttpUtility.HtmlEncode(orderItem.ShippingCompany) + "<br>";
            ShipToReceiptLabel.Text += HttpUtility.HtmlEncode(orderItem.ShippingFirstName) + " " + HttpUtility.HtmlEncode(orderItem.ShippingLastName) + "<br>";
            ShipToReceiptLabel.Text += HttpUtility.HtmlEncode(orderItem.ShippingStreet).Replace("\n", "<br>") + "<br>";
            ShipToReceiptLabel.Text += HttpUtility.HtmlEncode(orderItem.ShippingCity);
            if (!String.IsNullOrEmpty(orderItem.ShippingSubdivisionCode))
            {
                ShipToReceiptLabel.Text += " " + HttpUtility.HtmlEncode(Globalization.Subdivision.GetSubdivisionByIsoCode(orderItem.ShippingSubdivisionCode).Name);
            }
            ShipToReceiptLabel.Text += "<br>";
            ShipToReceiptLabel.Text += HttpUtility.HtmlEncode(orderItem.ShippingPostalCode) + " " + HttpUtility.HtmlEncode(Globalization.Country.GetCountryByIsoAlpha2Code(orderItem.ShippingCountryCode).Name) + "<br>";
            ShipToReceiptLabel.Text += HttpUtility.HtmlEncode(orderItem.ShippingPhone) + "<br>";
            ShipToReceiptLabel.Text += HttpUtility.HtmlEncode(orderItem.ShippingEmail);


            // Cleared so the literal is empty when the order has no form result.
            CheckoutDynamicFormResultLiteral.Text = "";

            // The order-level form answers use the same name rewriting and encoding as the
            // per-line form answers above.
            if (orderItem.DynamicFormResult != null)
            {
                string orderDynamicDesc = "";

                foreach (System.Xml.Linq.XElement orderXElement in orderItem.DynamicFormResult.Descendants("ResultItem"))
                {
                    string nameString = orderXElement.Attribute("Name").Value.Replace("Alt." + Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductVariantID, "ProductVariantID")
                        .Replace("Alt." + Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductPromotionGUID, "").Replace("Alt." + Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductGUID, "").Replace("Alt." + Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductReviewGUID, "").Replace("Alt." + Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductReviewActionGUID, "").Replace("Alt." + Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductURL, "").Replace("Alt." + Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.RecurringOrderGUID, "");

                    orderDynamicDesc += "<tr><th style=\"text-align: left; vertical-align: top;\">" + HttpUtility.HtmlEncode(nameString) + "</th><td>";

                    foreach (string value in Fenrotor.Xml.Linq.XUtil.GetValues(orderXElement))
                    {
                        orderDynamicDesc += "<span>" + HttpUtility.HtmlEncode(value) + "</span>";
                    }

                    orderDynamicDesc += "</td></tr>";
                }

                CheckoutDynamicFormResultLiteral.Text = orderDynamicDesc;
            }

            // Line discounts, taxes, savings and the grand total are formatted as single amounts.
            TotalSalesOrderDetailDiscountReceiptLabel.Text = Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(this.PortalId, orderItem.TotalSalesOrderDetailDiscountAmount);

            // Subtotal, shipping and handling follow the same Mixed-mode rule as the line amounts.
            SubTotalReceiptLabel.Text = Configuration.GeneralPriceDisplayMode == (int)Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.PriceDisplayMode.Mixed ? Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(PortalId, orderItem.SubTotalAmount, orderItem.SubTotalAmountWithTax) : Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(PortalId, orderItem.SubTotalAmount);
            ShippingReceiptLabel.Text = Configuration.GeneralPriceDisplayMode == (int)Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.PriceDisplayMode.Mixed ? Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(PortalId, orderItem.TotalShippingAmount, orderItem.TotalShippingAmountWithTax) : Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(PortalId, orderItem.TotalShippingAmount);
            HandlingReceiptLabel.Text = Configuration.GeneralPriceDisplayMode == (int)Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.PriceDisplayMode.Mixed ? Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(PortalId, orderItem.TotalHandlingAmount, orderItem.TotalHandlingAmountWithTax) : Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(PortalId, orderItem.TotalHandlingAmount);
            TaxesReceiptLabel.Text = Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(PortalId, orderItem.TotalTaxAmount);
            TotalDiscountReceiptLabel.Text = Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(PortalId, orderItem.TotalSavingsAmount);
            TotalReceiptLabel.Text = Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(PortalId, orderItem.TotalAmount);

            // The analytics tracking script is added as a startup script; the true argument adds
            // the script tags.
            if (Configuration.AnalyticsGoogleActive)
            {
                Page.ClientScript.RegisterStartupScript(this.GetType(), "AnalyticsGoogleTracking", Fenrotor.Business.Fenrotor.SolmeTec.GoogleAnalytics.GetConfirmationTrackingScript(orderItem, PortalId), true);
            }
        }

        #endregion
    }
}
