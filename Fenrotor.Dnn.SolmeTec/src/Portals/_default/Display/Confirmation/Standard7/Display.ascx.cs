/*
 * Renders an order confirmation receipt when the page loads. It first checks access and a one-time
 * transaction token held in session state, then loads the sales order named by a query-string
 * GUID. From that order it fills labels and a grid with the order number, date, addresses, line
 * items and totals. Any failed check writes a localized invalid-transaction message to
 * SummaryLabel and hides ConfirmationPanel instead of rendering partial data. Line items become an
 * untyped DataTable of preformatted strings. Amounts follow the configured price display mode, and
 * an analytics startup script is added when enabled.
 */
using System;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Xml.Linq;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;
using Fenrotor.Globalization;
using Fenrotor.Web.UI.WebControls;
using Fenrotor.Xml.Linq;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.Localization;
using Global = Fenrotor.Business.Fenrotor.SolmeTec.Global;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Confirmation.Standard7
{
    /// <summary>
    /// Stateless apart from the fields below; all work happens in Page_Load on every request, with
    /// no postback branch, so each load rebuilds the receipt from the stored order.
    /// </summary>
    public class Display : StorefrontPortalModuleBase
    {
        #region Private Members

        /// <summary>
        /// Filled from the order's UserID after the order is found; it is not read again within
        /// Page_Load.
        /// </summary>
        private UserInfo user;

        #endregion

        #region Controls

        protected System.Web.UI.WebControls.LinkButton ViewCartNavigationLinkButton;
        protected System.Web.UI.WebControls.LinkButton BillingAndShippingNavigationLinkButton;
        protected System.Web.UI.WebControls.LinkButton PlaceOrderNavigationLinkButton;
        protected System.Web.UI.WebControls.LinkButton ConfirmationNavigationLinkButton;
        protected System.Web.UI.WebControls.Panel ConfirmationPanel;
        protected System.Web.UI.WebControls.Label OrderConfirmationSectionLabel;
        protected System.Web.UI.WebControls.Label ConfirmationMessageLabel;
        protected DotNetNuke.UI.UserControls.LabelControl OrderNumberLabelControl;
        protected System.Web.UI.WebControls.Label OrderNumberReceiptLabel;
        protected System.Web.UI.WebControls.Panel PurchaseOrderPanel;
        protected DotNetNuke.UI.UserControls.LabelControl PurchaseOrderNumberLabelControl;
        protected System.Web.UI.WebControls.Label PurchaseOrderNumberReceiptLabel;
        protected DotNetNuke.UI.UserControls.LabelControl OrderDateLabelControl;
        protected System.Web.UI.WebControls.Label OrderDateReceiptLabel;
        protected DotNetNuke.UI.UserControls.LabelControl BillToLabelControl;
        protected DotNetNuke.UI.UserControls.LabelControl ShipToLabelControl;
        protected System.Web.UI.WebControls.Label BillToReceiptLabel;
        protected System.Web.UI.WebControls.Label ShipToReceiptLabel;
        protected System.Web.UI.WebControls.GridView SalesOrderDetailReceiptGridView;
        protected System.Web.UI.WebControls.Label CheckoutDynamicFormResultLabel;
        protected DotNetNuke.UI.UserControls.LabelControl TotalSalesOrderDetailDiscountLabelControl;
        protected System.Web.UI.WebControls.Label TotalSalesOrderDetailDiscountReceiptLabel;
        protected DotNetNuke.UI.UserControls.LabelControl SubTotalLabelControl;
        protected System.Web.UI.WebControls.Label SubTotalReceiptLabel;
        protected DotNetNuke.UI.UserControls.LabelControl ShippingLabelControl;
        protected System.Web.UI.WebControls.Label ShippingReceiptLabel;
        protected DotNetNuke.UI.UserControls.LabelControl HandlingLabelControl;
        protected System.Web.UI.WebControls.Label HandlingReceiptLabel;
        protected DotNetNuke.UI.UserControls.LabelControl TaxesLabelControl;
        protected System.Web.UI.WebControls.Label TaxesReceiptLabel;
        protected DotNetNuke.UI.UserControls.LabelControl TotalLabelControl;
        protected System.Web.UI.WebControls.Label TotalReceiptLabel;
        protected DotNetNuke.UI.UserControls.LabelControl TotalDiscountLabelControl;
        protected System.Web.UI.WebControls.Label TotalDiscountReceiptLabel;
        protected System.Web.UI.WebControls.Label SummaryLabel;

        #endregion

        #region Event Handlers

        /// <summary>
        /// Every early exit first sets SummaryLabel or redirects, so the receipt controls keep
        /// their markup defaults whenever a check fails.
        /// </summary>
        private void Page_Load(object sender, EventArgs e)
        {
            // Cleared first so an error message from any later check is the only summary text
            // shown.
            SummaryLabel.Text = "";

            // Builds the resource file for this control. With no ID, the .ascx file name is
            // appended, so a folder path ending in "App_LocalResources/" becomes
            // ".../App_LocalResources/Display.ascx". With an ID, that ID inside the path is
            // swapped for the file name.
            LocalResourceFile = ID == null ? LocalResourceFile + Path.GetFileName(AppRelativeVirtualPath) : LocalResourceFile.Replace(ID, Path.GetFileName(AppRelativeVirtualPath));

            // The grid is localized with the adjusted resource file, so its headers resolve
            // against the .ascx-named resources set just above.
            Localization.LocalizeGridView(ref SalesOrderDetailReceiptGridView, LocalResourceFile);
            
            // Check access
            if (!Configuration.CheckoutAnonymousAccountActive && !Request.IsAuthenticated)
            {
                // An empty setting falls back to the platform login page; otherwise the setting is
                // parsed with int.Parse as a tab ID, so a non-numeric value throws here.
                if (string.IsNullOrEmpty(Configuration.GeneralNavigationLoginUrl))
                {
                    // The raw URL is encoded as the return target so the user comes back to this
                    // confirmation after logging in. Passing false does not end the response,
                    // which is why the return below is needed.
                    Response.Redirect(DotNetNuke.Common.Globals.LoginURL(HttpUtility.UrlEncode(Request.RawUrl), false), false);
                }
                else
                {
                    // Same return-URL scheme, but sent to the configured login tab resolved to the
                    // portal's localized tab ID.
                    Response.Redirect(DotNetNuke.Common.Globals.NavigateURL(Util.GetLocalizedTabID(int.Parse(Configuration.GeneralNavigationLoginUrl), PortalId), null, Global.QueryStringKeys.ReturnUrl + "" + HttpUtility.UrlEncode(Request.RawUrl)), false);
                }
                // Stops rendering after the redirect, since the false flag above lets the request
                // continue.
                return;
            }

            // With single-transaction mode on, the token in the query string must match the one
            // stored in session under the key plus PortalId. A missing query value only passes
            // when the session value is also null.
            if (Configuration.ConfirmationSingleTransaction && Request.QueryString[Global.QueryStringKeys.TransactionToken] != (string)SessionStore.GetValue(Global.SessionKeys.TransactionToken + PortalId))
            {
                SummaryLabel.Text = Localization.GetString(Global.LocalizedStrings.Message_TransactionInvalid, Global.FilePaths.LocalSharedResourceFile);
                ConfirmationPanel.Visible = false;
                return;
            }

            // Clears the stored token once this point is reached, so with single-transaction mode
            // on, a reload or reused link fails the check above. The clear also runs when that
            // mode is off.
            SessionStore.SetValue(Global.SessionKeys.TransactionToken + PortalId, null);

            // Without an order GUID there is nothing to show, so the same invalid-transaction
            // message is used.
            if (string.IsNullOrEmpty(Request.QueryString[Global.QueryStringKeys.SalesOrderGUID]))
            {
                SummaryLabel.Text = Localization.GetString(Global.LocalizedStrings.Message_TransactionInvalid, Global.FilePaths.LocalSharedResourceFile);
                ConfirmationPanel.Visible = false;
                return;
            }

            // The GUID constructor throws on a value that is not a valid GUID; only a missing or
            // empty value is caught by the check above.
            SalesOrder salesOrder = new SalesOrderController().GetSalesOrder(new Guid(Request.QueryString[Global.QueryStringKeys.SalesOrderGUID]));

            // An unknown GUID yields null here and shows the same message as a bad token, so the
            // page does not tell the two cases apart.
            if (salesOrder == null)
            {
                SummaryLabel.Text = Localization.GetString(Global.LocalizedStrings.Message_TransactionInvalid, Global.FilePaths.LocalSharedResourceFile);
                ConfirmationPanel.Visible = false;
                return;
            }

            // UserID is nullable; .Value throws InvalidOperationException if the order has no
            // user.
            user = UserController.GetUserById(PortalId, salesOrder.UserID.Value);

            ProductController productController = new ProductController();

            OrderNumberReceiptLabel.Text = salesOrder.SalesOrderNumber;

            // The stored order date is marked as UTC and then converted to the portal's time zone.
            // For example, 14:00 UTC in a UTC+2 portal becomes 16:00 before the localized format
            // string is applied.
            OrderDateReceiptLabel.Text = string.Format(Localization.GetString(Global.LocalizedStrings.Format_DateTime, Global.FilePaths.LocalSharedResourceFile), TimeZoneInfo.ConvertTime((DateTimeOffset)DateTime.SpecifyKind(salesOrder.OrderDate, DateTimeKind.Utc), PortalSettings.TimeZone));

            // The purchase-order row appears only when a PO number exists; the value is
            // HTML-encoded because it is free text.
            if (!string.IsNullOrEmpty(salesOrder.PurchaseOrderNumber))
            {
                PurchaseOrderPanel.Visible = true;
                PurchaseOrderNumberReceiptLabel.Text = HttpUtility.HtmlEncode(salesOrder.PurchaseOrderNumber);
            }
            else
            {
                PurchaseOrderPanel.Visible = false;
            }

            // All columns are untyped strings that the grid binds by name, so every amount is
            // formatted before it is stored.
            DataTable salesOrderDetails = new DataTable();
            salesOrderDetails.Columns.Add("ID");
            salesOrderDetails.Columns.Add("Name");
            salesOrderDetails.Columns.Add("URL");
            salesOrderDetails.Columns.Add("Options");
            salesOrderDetails.Columns.Add("Price");
            salesOrderDetails.Columns.Add("Quantity");
            salesOrderDetails.Columns.Add("TotalPrice");
            // Only top-level details are listed. Details with a ParentSalesOrderDetailID are child
            // lines and are left out of the grid.
            foreach (SalesOrderDetail salesOrderDetail in salesOrder.SalesOrderDetails.Where(c => !c.ParentSalesOrderDetailID.HasValue))
            {
                ProductVariant productVariant = new ProductVariantController().GetProductVariant(salesOrderDetail.ProductVariantID);
                
                DataRow dRow = salesOrderDetails.NewRow();

                dRow["ID"] = productVariant.ProductVariantID;
            
                // The product is fetched again through the controller to read Published and the
                // URL fields, while the name below comes from productVariant.Product.
                Product product = productController.GetProduct(productVariant.ProductID);

                // Only published products get a link. For unpublished ones the URL column stays
                // DBNull.
                if (product.Published)
                {
                    // An empty ProductDetailUrl falls back to the default ProductDetail module
                    // tab; otherwise it is parsed as a tab ID. The product and variant IDs are
                    // each passed through OptimizeQueryValue with the URL name, or the display
                    // name if the URL name is empty.
                    dRow["URL"] = DotNetNuke.Common.Globals.NavigateURL(string.IsNullOrEmpty(product.ProductDetailUrl) ? Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.ProductDetail, true) : Util.GetLocalizedTabID(int.Parse(product.ProductDetailUrl), PortalId), string.Empty, new[] { Global.QueryStringKeys.ProductID + "" + Server.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(), string.IsNullOrEmpty(product.UrlName.GetValue()) ? product.Name.GetValue() : product.UrlName.GetValue())), Global.QueryStringKeys.ProductVariantID + "" + Server.UrlEncode(Util.OptimizeQueryValue(productVariant.ProductVariantID.ToString(), productVariant.GetLocalizedUrlNameOrDefault())) });
                }

                // Example: product "Shirt" with variant "Blue" gives "Shirt - Blue"; a variant
                // with an empty name gives just "Shirt".
                dRow["Name"] = productVariant.Product.Name.GetValue() + (string.IsNullOrEmpty(productVariant.Name.GetValue()) ? "" : " - " + productVariant.Name.GetValue());

                if (salesOrderDetail.DynamicFormResult != null)
                {
                    string resultString = "";
                    // Each Item element gives a name/value pair; an Item without a Name attribute
                    // throws a NullReferenceException on .Value.
                    foreach (var result in salesOrderDetail.DynamicFormResult.Descendants("Item").Select(c => new { Name = c.Attribute("Name").Value, Value = c.Value }))
                    {
                        // Inserts a <br /> only between entries, so the first entry has no leading
                        // break.
                        if (resultString != "")
                        {
                            resultString += "<br />";
                        }

                        // The name goes through a Replace overload with a set of whitespace and
                        // punctuation strings and an empty replacement.
                        string resultName = result.Name
            .Replace(new[] { "\n", "\t", "\r", "\f", "-", "_", "#", ".", " ", "?", "!", "/", "\\" }, "");
                        resultString += HttpUtility.HtmlEncode(resultName) + ": ";
                        // Values longer than 30 characters are cut: a 45-character value shows its
                        // first 30 characters plus "...", while exactly 30 is shown whole.
                        // Encoding runs after the cut, so an entity is never split.
                        if (result.Value.Length > 30)
                        {
                            resultString += HttpUtility.HtmlEncode(result.Value.Substring(0, 30)) + "...";
                        }
                        else
                        {
                            resultString += HttpUtility.HtmlEncode(result.Value);
                        }
                    }
                    dRow["Options"] = resultString;
                }

                // CombinedPrice is shown as the unit price, regardless of the price display mode
                // used for TotalPrice.
                dRow["Price"] = CurrencyController.Instance.FormatCurrency(PortalId, salesOrderDetail.CombinedPrice);

                if (productVariant.RecurringInterval > 0)
                {
                    // An interval of 1 passes an empty count, so the format shows only the
                    // interval-type name; an interval of 3 passes "3". The type name is localized
                    // from the recurring-interval resource file.
                    dRow["Price"] += String.Format(Localization.GetString(Global.LocalizedStrings.Format_RecurringInterval, Global.FilePaths.LocalSharedResourceFile), productVariant.RecurringInterval == 1 ? "" : productVariant.RecurringInterval.ToString(), Localization.GetString(productVariant.RecurringIntervalType.ToString(), Global.FilePaths.LocalRecurringIntervalTypeResourceFile));
                }
                dRow["Quantity"] = salesOrderDetail.Quantity;
                // In TaxInclusiveOnly mode the formatter gets both the net and with-tax totals; in
                // every other mode it gets only the net total.
                dRow["TotalPrice"] = Configuration.GeneralPriceDisplayMode == (int)Constants.priceDisplayMode.TaxInclusiveOnly ? CurrencyController.Instance.FormatCurrency(PortalId, salesOrderDetail.CombinedTotalAmount, salesOrderDetail.CombinedTotalAmountWithTax) : CurrencyController.Instance.FormatCurrency(PortalId, salesOrderDetail.CombinedTotalAmount);

                salesOrderDetails.Rows.Add(dRow);
            }

            SalesOrderDetailReceiptGridView.DataSource = salesOrderDetails;
            // Binding happens once per load, after every row has been added.
            SalesOrderDetailReceiptGridView.DataBind();

            // Each address part is HTML-encoded one at a time. Newlines in the street are removed
            // before encoding.
            BillToReceiptLabel.Text = HttpUtility.HtmlEncode(salesOrder.BillingCompany) + "";
            BillToReceiptLabel.Text += HttpUtility.HtmlEncode(salesOrder.BillingFirstName) + "" + HttpUtility.HtmlEncode(salesOrder.BillingLastName) + "";
            BillToReceiptLabel.Text += HttpUtility.HtmlEncode(salesOrder.BillingStreet.Replace("\n", "")) + "";
            BillToReceiptLabel.Text += HttpUtility.HtmlEncode(salesOrder.BillingCity);
            // Subdivision names are looked up only when a code is present, since orders may lack a
            // state or province.
            if (!string.IsNullOrEmpty(salesOrder.BillingSubdivisionCode))
            {
                BillToReceiptLabel.Text += "" + HttpUtility.HtmlEncode(Subdivision.GetSubdivisionByIsoCode(salesOrder.BillingSubdivisionCode).Name);
            }
            BillToReceiptLabel.Text += "";
            // The country name comes from a lookup on the two-letter ISO code.
            BillToReceiptLabel.Text += HttpUtility.HtmlEncode(salesOrder.BillingPostalCode) + "" + HttpUtility.HtmlEncode(Country.GetCountryByIsoAlpha2Code(salesOrder.BillingCountryCode).Name) + "";
            BillToReceiptLabel.Text += HttpUtility.HtmlEncode(salesOrder.BillingPhone) + "";
            BillToReceiptLabel.Text += HttpUtility.HtmlEncode(salesOrder.BillingEmail);
            // The business tax number is added only when present, and only to the billing block.
            if (!string.IsNullOrEmpty(salesOrder.BusinessTaxNumber))
            {
                BillToReceiptLabel.Text += "" + HttpUtility.HtmlEncode(salesOrder.BusinessTaxNumber);
            }

            // The shipping block is built the same way as billing, but without a tax number.
            ShipToReceiptLabel.Text = HttpUtility.HtmlEncode(salesOrder.ShippingCompany) + "";
            ShipToReceiptLabel.Text += HttpUtility.HtmlEncode(salesOrder.ShippingFirstName) + "" + HttpUtility.HtmlEncode(salesOrder.ShippingLastName) + "";
            ShipToReceiptLabel.Text += HttpUtility.HtmlEncode(salesOrder.ShippingStreet.Replace("\n", "")) + "";
            ShipToReceiptLabel.Text += HttpUtility.HtmlEncode(salesOrder.ShippingCity);
            if (!string.IsNullOrEmpty(salesOrder.ShippingSubdivisionCode))
            {
                ShipToReceiptLabel.Text += "" + HttpUtility.HtmlEncode(Subdivision.GetSubdivisionByIsoCode(salesOrder.ShippingSubdivisionCode).Name);
            }
            ShipToReceiptLabel.Text += "";
            ShipToReceiptLabel.Text += HttpUtility.HtmlEncode(salesOrder.ShippingPostalCode) + "" + HttpUtility.HtmlEncode(Country.GetCountryByIsoAlpha2Code(salesOrder.ShippingCountryCode).Name) + "";
            ShipToReceiptLabel.Text += HttpUtility.HtmlEncode(salesOrder.ShippingPhone) + "";
            ShipToReceiptLabel.Text += HttpUtility.HtmlEncode(salesOrder.ShippingEmail);

            if (salesOrder.DynamicFormResult != null)
            {
                // Applies the same name cleanup, HTML encoding, 30-character truncation and <br />
                // separation as the per-line options above, to the order-level form result.
                CheckoutDynamicFormResultLabel.Text = salesOrder.DynamicFormResult.Descendants("Item").Select(c => new { Name = c.Attribute("Name").Value, Value = c.Value }).Aggregate("", (current, result) => current + ((current != "" ? "<br />" : "") + (HttpUtility.HtmlEncode(result.Name.Replace(new[] { "\n", "\t", "\r", "\f", "-", "_", "#", ".", " ", "?", "!", "/", "\\" }, "")) + ": ") + (result.Value.Length > 30 ? HttpUtility.HtmlEncode(result.Value.Substring(0, 30)) + "..." : HttpUtility.HtmlEncode(result.Value))));
            }

            // Line-item discounts, taxes, savings and the grand total are always shown as single
            // amounts, without the tax-inclusive pairing.
            TotalSalesOrderDetailDiscountReceiptLabel.Text = CurrencyController.Instance.FormatCurrency(PortalId, salesOrder.TotalSalesOrderDetailDiscountAmount);
            // Subtotal, shipping and handling follow the same TaxInclusiveOnly choice as each
            // line's TotalPrice.
            SubTotalReceiptLabel.Text = Configuration.GeneralPriceDisplayMode == (int)Constants.priceDisplayMode.TaxInclusiveOnly ? CurrencyController.Instance.FormatCurrency(PortalId, salesOrder.SubTotalAmount, salesOrder.SubTotalAmountWithTax) : CurrencyController.Instance.FormatCurrency(PortalId, salesOrder.SubTotalAmount);
            ShippingReceiptLabel.Text = Configuration.GeneralPriceDisplayMode == (int)Constants.priceDisplayMode.TaxInclusiveOnly ? CurrencyController.Instance.FormatCurrency(PortalId, salesOrder.TotalShippingAmount, salesOrder.TotalShippingAmountWithTax) : CurrencyController.Instance.FormatCurrency(PortalId, salesOrder.TotalShippingAmount);
            HandlingReceiptLabel.Text = Configuration.GeneralPriceDisplayMode == (int)Constants.priceDisplayMode.TaxInclusiveOnly ? CurrencyController.Instance.FormatCurrency(PortalId, salesOrder.TotalHandlingAmount, salesOrder.TotalHandlingAmountWithTax) : CurrencyController.Instance.FormatCurrency(PortalId, salesOrder.TotalHandlingAmount);
            TaxesReceiptLabel.Text = CurrencyController.Instance.FormatCurrency(PortalId, salesOrder.TotalTaxAmount);
            TotalDiscountReceiptLabel.Text = CurrencyController.Instance.FormatCurrency(PortalId, salesOrder.TotalSavingsAmount);
            TotalReceiptLabel.Text = CurrencyController.Instance.FormatCurrency(PortalId, salesOrder.TotalAmount);

            if (Configuration.AnalyticsGoogleActive)
            {
                // Registered under the key "Analytics" for this control type, so the tracking
                // script is emitted at most once per page. The script is built from the loaded
                // order.
                Page.ClientScript.RegisterStartupScript(GetType(), "Analytics", GoogleAnalytics.GetConfirmationTrackingScript(salesOrder, PortalId), true);
            }
        }

        #endregion
    }
}
