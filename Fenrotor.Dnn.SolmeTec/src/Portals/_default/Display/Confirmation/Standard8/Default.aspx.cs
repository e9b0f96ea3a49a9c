/*
 * Renders the order confirmation receipt for a storefront portal module. The order is looked up by
 * the GUID in the query string. When single-transaction mode is on, a one-time token that must
 * match the session is also required. Page_Load checks access, validates the request, loads the
 * order, builds a string-typed DataTable of the top-level order lines for the grid and fills the
 * address, checkout-form and totals labels. Visitors who fail the access check are redirected to a
 * login page with the current URL as the return address.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.UI.WebControls;
using System.Xml.Linq;

using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;
using Fenrotor.Globalization;
using Fenrotor.Xml.Linq;

using DotNetNuke.Common;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.UserControls;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Confirmation.Standard8
{
    public class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// Filled from the order's user ID during Page_Load; nothing else in this class reads it.
        /// </summary>
        private UserInfo user;

        /// <summary>
        /// These protected fields are populated by ASP.NET from the markup controls with matching
        /// IDs, so renaming one here or in the markup breaks that link.
        /// </summary>
        protected LinkButton ViewCartNavigationLinkButton;
        protected LinkButton BillingAndShippingNavigationLinkButton;
        protected LinkButton PlaceOrderNavigationLinkButton;
        protected LinkButton ConfirmationNavigationLinkButton;
        protected Panel ConfirmationPanel;
        protected Label OrderConfirmationSectionLabel;
        protected Label ConfirmationMessageLabel;
        protected LabelControl OrderNumberLabelControl;
        protected Label OrderNumberReceiptLabel;
        protected Panel PurchaseOrderPanel;
        protected LabelControl PurchaseOrderNumberLabelControl;
        protected Label PurchaseOrderNumberReceiptLabel;
        protected LabelControl OrderDateLabelControl;
        protected Label OrderDateReceiptLabel;
        protected LabelControl BillToLabelControl;
        protected LabelControl ShipToLabelControl;
        protected Label BillToReceiptLabel;
        protected Label ShipToReceiptLabel;
        protected GridView SalesOrderDetailReceiptGridView;
        /// <summary>
        /// Receives raw HTML built in Page_Load. Every value placed in it is HTML-encoded before
        /// being wrapped in span tags.
        /// </summary>
        protected Literal CheckoutDynamicFormResultLiteral;
        protected LabelControl TotalSalesOrderDetailDiscountLabelControl;
        protected Label TotalSalesOrderDetailDiscountReceiptLabel;
        protected LabelControl SubTotalLabelControl;
        protected Label SubTotalReceiptLabel;
        protected LabelControl ShippingLabelControl;
        protected Label ShippingReceiptLabel;
        protected LabelControl HandlingLabelControl;
        protected Label HandlingReceiptLabel;
        protected LabelControl TaxesLabelControl;
        protected Label TaxesReceiptLabel;
        protected LabelControl TotalLabelControl;
        protected Label TotalReceiptLabel;
        protected LabelControl TotalDiscountLabelControl;
        protected Label TotalDiscountReceiptLabel;
        protected Label SummaryLabel;

        /// <summary>
        /// Runs on every request. Each early return hides ConfirmationPanel and shows the shared
        /// "transaction invalid" message in SummaryLabel. That label is cleared first so a stale
        /// message never survives a later successful load.
        /// </summary>
        private void Page_Load(object sender, EventArgs e)
        {
            SummaryLabel.Text = "";

            // Points the resource file at this control's markup file. With no ID, the markup file
            // name is appended to the resource path. With an ID such as "Display", the occurrences
            // of that ID in the path are replaced by the markup file name.
            LocalResourceFile = ID == null ? LocalResourceFile + Path.GetFileName(AppRelativeVirtualPath) : LocalResourceFile.Replace(ID, Path.GetFileName(AppRelativeVirtualPath));
            // Grid headers are localized before the grid is bound further down, using the resource
            // file just computed.
            Localization.LocalizeGridView(ref SalesOrderDetailReceiptGridView, LocalResourceFile);

            // Access is allowed when anonymous checkout is enabled or the visitor is logged in.
            // Everyone else falls through to the redirect branch at the end.
            if (Configuration.CheckoutAnonymousAccountActive
            || Request.IsAuthenticated)
            {
                // In single-transaction mode, the token in the query string must equal the one
                // stored in session under a per-portal key. A missing session value only matches a
                // missing query value.
                if (Configuration.ConfirmationSingleTransaction
                && Request.QueryString[Global.QueryStringKeys.TransactionToken] != (string)SessionStore.GetValue(Global.SessionKeys.TransactionToken + PortalId))
                {
                    SummaryLabel.Text = Localization.GetString(Global.LocalizedStrings.Message_TransactionInvalid, Global.FilePaths.LocalSharedResourceFile);
                    ConfirmationPanel.Visible = false;
                    return;
                }

                // The session token is cleared on every admitted request, even when
                // single-transaction mode is off. As a result, reloading the same URL in that mode
                // fails the check above.
                SessionStore.SetValue(Global.SessionKeys.TransactionToken + PortalId, null);

                // The order GUID is required. An empty or absent value is rejected before parsing.
                // A present but malformed value makes the Guid constructor throw a
                // FormatException.
                if (String.IsNullOrEmpty(Request.QueryString[Global.QueryStringKeys.SalesOrderGUID]))
                {
                    SummaryLabel.Text = Localization.GetString(Global.LocalizedStrings.Message_TransactionInvalid, Global.FilePaths.LocalSharedResourceFile);
                    ConfirmationPanel.Visible = false;
                    return;
                }

                var SalesOrder = new SalesOrderController().GetSalesOrder(new Guid(Request.QueryString[Global.QueryStringKeys.SalesOrderGUID]));

                if (SalesOrder == null)
                {
                    SummaryLabel.Text = Localization.GetString(Global.LocalizedStrings.Message_TransactionInvalid, Global.FilePaths.LocalSharedResourceFile);
                    ConfirmationPanel.Visible = false;
                    return;
                }

                // The order's UserID is cast to int and resolved against the current portal.
                user =
                UserController.GetUserById(
                    PortalId,
                    (int)SalesOrder.UserID);

                var productController = new ProductController();

                OrderNumberReceiptLabel.Text = SalesOrder.SalesOrderNumber;
                // The order date is stored without a kind, so it is marked as UTC and then
                // converted to the portal's time zone. The result is formatted with the shared
                // localized date-time pattern.
                OrderDateReceiptLabel.Text = string.Format(Localization.GetString(Global.LocalizedStrings.Format_DateTime, Global.FilePaths.LocalSharedResourceFile), TimeZoneInfo.ConvertTime(new DateTimeOffset(DateTime.SpecifyKind(SalesOrder.OrderDate, DateTimeKind.Utc)), PortalSettings.TimeZone));
                // The purchase-order row is shown only when the order has a PO number, and that
                // number is HTML-encoded because the label renders it as markup.
                if (!string.IsNullOrEmpty(SalesOrder.PurchaseOrderNumber))
                {
                    PurchaseOrderPanel.Visible = true;
                    PurchaseOrderNumberReceiptLabel.Text = Server.HtmlEncode(SalesOrder.PurchaseOrderNumber);
                }
                else
                    PurchaseOrderPanel.Visible = false;

                // Columns added by name only are string-typed. The grid binds to these names, so
                // renaming a column here means changing the markup as well.
                var SalesOrderDetails = new DataTable();
                SalesOrderDetails.Columns.Add("ProductVariantID");
                SalesOrderDetails.Columns.Add("ProductVariantURL");
                SalesOrderDetails.Columns.Add("ProductVariantName");
                SalesOrderDetails.Columns.Add("DynamicFormResult");
                SalesOrderDetails.Columns.Add("DynamicFormKitComponentsResult");
                SalesOrderDetails.Columns.Add("Quantity");
                SalesOrderDetails.Columns.Add("Price");
                SalesOrderDetails.Columns.Add("LineTotal");

                // Only top-level lines get their own grid row. Lines with a parent ID are kit
                // components and are listed under their parent further down.
                foreach (var SalesOrderDetail in
                    from c in
                        SalesOrder.SalesOrderDetails
                    where
                        !c.ParentSalesOrderDetailID.HasValue
                    select
                        c)
                {
                    var ProductVariant = new ProductVariantController().GetProductVariant(SalesOrderDetail.ProductVariantID);
                    var NewRow = SalesOrderDetails.NewRow();
                    NewRow["ProductVariantID"] = ProductVariant.ProductVariantID;
                    var Product = productController.GetProduct(ProductVariant.ProductID);
                    // A link is built only for published products; for unpublished ones the URL
                    // column stays DBNull. ProductDetailUrl holds a tab ID as text and is parsed
                    // with int.Parse. When it is empty, the portal's default product-detail tab is
                    // used. The query values combine the numeric ID with the localized URL name,
                    // falling back to the product name when no URL name is set.
                    if (Product.Published)
                        NewRow["ProductVariantURL"] = Globals.NavigateURL(string.IsNullOrEmpty(Product.ProductDetailUrl) ? Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.ProductDetail, true) : Util.GetLocalizedTabID(int.Parse(Product.ProductDetailUrl), PortalId), null,
                            Global.QueryStringKeys.ProductID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(Product.ProductID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(Product.UrlName)) ? ContentLocale.GetValue(Product.Name) : ContentLocale.GetValue(Product.UrlName))),
                            Global.QueryStringKeys.ProductVariantID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(ProductVariant.ProductVariantID.ToString(), ProductVariant.GetLocalizedUrlNameOrDefault())));
                    // The display name is the product name, plus a space and the variant name when
                    // one exists. For example, "Shirt" and "Red" give "Shirt Red", and "Shirt"
                    // with an empty variant name stays "Shirt".
                    NewRow["ProductVariantName"] = ContentLocale.GetValue(ProductVariant.Product.Name) + (string.IsNullOrEmpty(ContentLocale.GetValue(ProductVariant.Name)) ? string.Empty : " " + ContentLocale.GetValue(ProductVariant.Name));

                    if (SalesOrderDetail.DynamicFormResult != null)
                    {
                        var DynamicFormResult = string.Empty;
                        foreach (var DynamicFormTag in SalesOrderDetail.DynamicFormResult.Descendants(Global.DynamicForms.Tags.Fenrotor_DynamicForms_DynamicForm_Field_Value))
                        {
                            // Replace with null removes every occurrence of each known tag string
                            // from the field's Name attribute, leaving the bare field label.
                            // Order-detail and cart-detail prefixes are stripped here. The
                            // checkout-form block below strips order-form and checkout-form
                            // prefixes instead.
                            var DynamicFormTagName = DynamicFormTag.Attribute(Global.DynamicForms.Attributes.Name).Value
                                .Replace(Global.DynamicForms.Tags.Fenrotor_DynamicForms_DynamicForm_OrderDetail, null)
                                .Replace(Global.DynamicForms.Tags.Fenrotor_DynamicForms_DynamicForm_CartDetail, null)
                                .Replace(Global.DynamicForms.Tags.Value, null)
                                .Replace(Global.DynamicForms.Tags.Text, null)
                                .Replace(Global.DynamicForms.Tags.Quantity, null)
                                .Replace(Global.DynamicForms.Tags.Weight, null);

                            DynamicFormResult += "<span class=\"Name\">" + Server.HtmlEncode(DynamicFormTagName) + "</span> ";

                            // A field can carry several values. Each becomes its own Value span
                            // after the field's Name span.
                            foreach (var DynamicFormTagValue in DynamicFormTag.GetValues())
                            {
                                DynamicFormResult += "<span class=\"Value\">" + Server.HtmlEncode(DynamicFormTagValue) + "</span> ";
                            }
                        }
                        
                        NewRow["DynamicFormResult"] = DynamicFormResult;
                    }

                    // Kit components are the child lines of this detail. Each adds a name span,
                    // which uses the same product-plus-variant rule as above, and a quantity span.
                    if (SalesOrderDetail.SalesOrderDetails.Count > 0)
                    {
                        var DynamicFormKitComponentResult = string.Empty;

                        foreach (var SalesOrderDetailKitComponent in SalesOrderDetail.SalesOrderDetails)
                        {
                            DynamicFormKitComponentResult += "<span class=\"Name\">" + Server.HtmlEncode(ContentLocale.GetValue(SalesOrderDetailKitComponent.ProductName) + (string.IsNullOrEmpty(ContentLocale.GetValue(SalesOrderDetailKitComponent.ProductVariantName)) ? string.Empty : " " + ContentLocale.GetValue(SalesOrderDetailKitComponent.ProductVariantName))) + "</span> ";
                            DynamicFormKitComponentResult += "<span class=\"Quantity\">" + HttpUtility.HtmlEncode(SalesOrderDetailKitComponent.PartQuantity) + "</span> ";
                        }

                        NewRow["DynamicFormKitComponentsResult"] = DynamicFormKitComponentResult;
                    }

                    NewRow["Price"] = CurrencyController.Instance.FormatCurrency(PortalId, SalesOrderDetail.CombinedPrice);
                    // A recurring variant gets a localized interval suffix appended to its price.
                    // For an interval of 1, an empty string is passed as the count so only the
                    // interval type name shows. For an interval of 3, the number 3 is passed.
                    if (ProductVariant.RecurringInterval > 0)
                        NewRow["Price"] += string.Format(Localization.GetString(Global.LocalizedStrings.Format_RecurringInterval, Global.FilePaths.LocalSharedResourceFile), ProductVariant.RecurringInterval == 1 ? "" : (object)ProductVariant.RecurringInterval, Localization.GetString(ProductVariant.RecurringIntervalType.ToString(), Global.FilePaths.LocalRecurringIntervalTypeResourceFile));
                    NewRow["Quantity"] = SalesOrderDetail.Quantity;
                    // When prices are displayed tax-inclusive, the formatter receives both the net
                    // and the taxed amount. Otherwise it receives only the net line total. The
                    // same switch applies to the subtotal, shipping and handling labels below.
                    NewRow["LineTotal"] = Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax ? CurrencyController.Instance.FormatCurrency(PortalId, SalesOrderDetail.CombinedTotalAmount, SalesOrderDetail.CombinedTotalAmountWithTax) : CurrencyController.Instance.FormatCurrency(PortalId, SalesOrderDetail.CombinedTotalAmount);
                    SalesOrderDetails.Rows.Add(NewRow);
                }

                SalesOrderDetailReceiptGridView.DataSource = SalesOrderDetails;
                // The grid is bound once here, after every top-level line has been added.
                SalesOrderDetailReceiptGridView.DataBind();

                // Each value is HTML-encoded before the line breaks are added, so the inserted br
                // tags stay as markup while any markup in the address is escaped. For the same
                // reason, newlines in the street are turned into br tags only after encoding.
                BillToReceiptLabel.Text = Server.HtmlEncode(SalesOrder.BillingCompany) + "<br/>";
                BillToReceiptLabel.Text += Server.HtmlEncode(SalesOrder.BillingFirstName) + " " + Server.HtmlEncode(SalesOrder.BillingLastName) + "<br/>";
                BillToReceiptLabel.Text += Server.HtmlEncode(SalesOrder.BillingStreet).Replace("\n", "<br/>") + "<br/>";
                BillToReceiptLabel.Text += Server.HtmlEncode(SalesOrder.BillingCity);

                // The state or province name is appended only when the order has a subdivision
                // code. It is looked up by its ISO code. The country name is always looked up by
                // its two-letter ISO code.
                if (!String.IsNullOrEmpty(SalesOrder.BillingSubdivisionCode))
                    BillToReceiptLabel.Text += ", " + Server.HtmlEncode(Subdivision.GetSubdivisionByIsoCode(SalesOrder.BillingSubdivisionCode).Name);

                BillToReceiptLabel.Text += "<br/>";
                BillToReceiptLabel.Text += Server.HtmlEncode(SalesOrder.BillingPostalCode) + " " + Server.HtmlEncode(Country.GetCountryByIsoAlpha2Code(SalesOrder.BillingCountryCode).Name) + "<br/>";
                BillToReceiptLabel.Text += Server.HtmlEncode(SalesOrder.BillingPhone) + "<br/>";
                BillToReceiptLabel.Text += Server.HtmlEncode(SalesOrder.BillingEmail);

                // The business tax number is added on its own line only when one is present.
                if (!String.IsNullOrEmpty(SalesOrder.BusinessTaxNumber))
                    BillToReceiptLabel.Text += "<br/>" + Server.HtmlEncode(SalesOrder.BusinessTaxNumber);

                // The shipping address is built with the same encoding and line rules as the
                // billing address.
                ShipToReceiptLabel.Text = Server.HtmlEncode(SalesOrder.ShippingCompany) + "<br/>";
                ShipToReceiptLabel.Text += Server.HtmlEncode(SalesOrder.ShippingFirstName) + " " + Server.HtmlEncode(SalesOrder.ShippingLastName) + "<br/>";
                ShipToReceiptLabel.Text += Server.HtmlEncode(SalesOrder.ShippingStreet).Replace("\n", "<br/>") + "<br/>";
                ShipToReceiptLabel.Text += Server.HtmlEncode(SalesOrder.ShippingCity);

                if (!String.IsNullOrEmpty(SalesOrder.ShippingSubdivisionCode))
                    ShipToReceiptLabel.Text += ", " + Server.HtmlEncode(Subdivision.GetSubdivisionByIsoCode(SalesOrder.ShippingSubdivisionCode).Name);

                ShipToReceiptLabel.Text += "<br/>";
                ShipToReceiptLabel.Text += Server.HtmlEncode(SalesOrder.ShippingPostalCode) + " " + Server.HtmlEncode(Country.GetCountryByIsoAlpha2Code(SalesOrder.ShippingCountryCode).Name) + "<br/>";
                ShipToReceiptLabel.Text += Server.HtmlEncode(SalesOrder.ShippingPhone) + "<br/>";
                ShipToReceiptLabel.Text += Server.HtmlEncode(SalesOrder.ShippingEmail);

                // The literal is cleared first so it stays empty when the order has no checkout
                // form result.
                CheckoutDynamicFormResultLiteral.Text = "";
                if (SalesOrder.DynamicFormResult != null)
                {
                    var DynamicFormResult = string.Empty;
                    foreach (var DynamicFormTag in SalesOrder.DynamicFormResult.Descendants(Global.DynamicForms.Tags.Fenrotor_DynamicForms_DynamicForm_Field_Value))
                    {
                        var DynamicFormTagName = DynamicFormTag.Attribute(Global.DynamicForms.Attributes.Name).Value
                            .Replace(Global.DynamicForms.Tags.Fenrotor_DynamicForms_DynamicForm_OrderForm, null)
                            .Replace(Global.DynamicForms.Tags.Fenrotor_DynamicForms_DynamicForm_CheckoutForm, null)
                            .Replace(Global.DynamicForms.Tags.Value, null)
                            .Replace(Global.DynamicForms.Tags.Text, null)
                            .Replace(Global.DynamicForms.Tags.Quantity, null)
                            .Replace(Global.DynamicForms.Tags.Weight, null);

                        DynamicFormResult += "<span class=\"Name\">" + Server.HtmlEncode(DynamicFormTagName) + "</span> ";

                        foreach (var DynamicFormTagValue in DynamicFormTag.GetValues())
                        {
                            DynamicFormResult += "<span class=\"Value\">" + Server.HtmlEncode(DynamicFormTagValue) + "</span> ";
                        }
                    }
                    CheckoutDynamicFormResultLiteral.Text = DynamicFormResult;
                }

                // Taxes, discounts, savings and the grand total are always formatted as single
                // amounts, whatever the price display mode.
                TotalSalesOrderDetailDiscountReceiptLabel.Text = CurrencyController.Instance.FormatCurrency(PortalId, SalesOrder.TotalSalesOrderDetailDiscountAmount);
                SubTotalReceiptLabel.Text = Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax ? CurrencyController.Instance.FormatCurrency(PortalId, SalesOrder.SubTotalAmount, SalesOrder.SubTotalAmountWithTax) : CurrencyController.Instance.FormatCurrency(PortalId, SalesOrder.SubTotalAmount);
                ShippingReceiptLabel.Text = Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax ? CurrencyController.Instance.FormatCurrency(PortalId, SalesOrder.TotalShippingAmount, SalesOrder.TotalShippingAmountWithTax) : CurrencyController.Instance.FormatCurrency(PortalId, SalesOrder.TotalShippingAmount);
                HandlingReceiptLabel.Text = Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax ? CurrencyController.Instance.FormatCurrency(PortalId, SalesOrder.TotalHandlingAmount, SalesOrder.TotalHandlingAmountWithTax) : CurrencyController.Instance.FormatCurrency(PortalId, SalesOrder.TotalHandlingAmount);
                TaxesReceiptLabel.Text = CurrencyController.Instance.FormatCurrency(PortalId, SalesOrder.TotalTaxAmount);
                TotalDiscountReceiptLabel.Text = CurrencyController.Instance.FormatCurrency(PortalId, SalesOrder.TotalSavingsAmount);
                TotalReceiptLabel.Text = CurrencyController.Instance.FormatCurrency(PortalId, SalesOrder.TotalAmount);

                // The tracking script is registered under a fixed key, so ASP.NET emits it at most
                // once per page.
                if (Configuration.AnalyticsGoogleActive)
                    Page.ClientScript.RegisterStartupScript(GetType(), "GoogleTrackingScript", GoogleAnalytics.GetConfirmationTrackingScript(SalesOrder, PortalId), true);
            }
            else
            {
                // With no custom login page configured, the visitor goes to the standard DNN login
                // with the encoded current URL. Otherwise the configured value is parsed as a tab
                // ID and the current URL is passed as the return URL. Passing false for
                // endResponse lets the rest of the request run instead of aborting the thread.
                if (string.IsNullOrEmpty(Configuration.GeneralNavigationLoginUrl))
                    Response.Redirect(Globals.LoginURL(HttpUtility.UrlEncode(Request.RawUrl), false), false);
                else
                    Response.Redirect(Globals.NavigateURL(Util.GetLocalizedTabID(int.Parse(Configuration.GeneralNavigationLoginUrl), PortalId), null, Global.QueryStringKeys.ReturnUrl + "=" + HttpUtility.UrlEncode(Request.RawUrl)), false);
            }
        }
    }
}
