/*
 * Shows the shopping cart as a Web Forms user control. On the first request it picks the
 * continue-shopping link, turns the cart's sales order into a DataTable for the grid, fills the
 * subtotal, tax and total labels, and runs order validation to decide whether checkout is offered.
 * Grid events and the two link buttons send edited quantities, deletions and resets back through
 * CartController, then rebind and revalidate so the page matches the stored cart. No cart state is
 * kept in fields: binding and validation each read the order again from CartController. Checkout
 * saves quantities first and validates second, and it redirects only when validation returns no
 * messages.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.IO;
using System.Resources;
using System.Text.RegularExpressions;
using System.Text;
using System.Xml.Linq;

using Telerik.Web.UI;

using DotNetNuke.Common.Utilities;

using Fenrotor.Business.Fenrotor.SolmeTec;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Cart.Standard11
{
    public class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// The page framework fills these protected control fields from the markup controls with
        /// the same IDs; the code below only sets their visibility, text, URLs and data binding.
        /// </summary>
        protected Panel CartPanel;
        protected PlaceHolder MessagePlaceHolder;
        protected LinkButton ViewCartNavigationLinkButton;
        protected LinkButton BillingAndShippingNavigationLinkButton;
        protected LinkButton PlaceOrderNavigationLinkButton;
        protected LinkButton ConfirmationNavigationLinkButton;
        protected Panel CartDetailViewPanel;
        protected Label ViewCartSectionLabel;
        /// <summary>
        /// SaveCartChanges and the RowDeleting handler read each row's DataKeys value as an int
        /// sales order detail ID, so the grid's key must come from the SalesOrderDetailID column
        /// built in BindSalesOrderDetailGridView.
        /// </summary>
        protected GridView SalesOrderDetailGridView;
        protected Literal CheckoutDynamicFormResultLiteral;
        protected DotNetNuke.UI.UserControls.LabelControl SubTotalLabelControl;
        protected Label SubTotalLabel;
        protected DotNetNuke.UI.UserControls.LabelControl TaxesLabelControl;
        protected Label TaxesLabel;
        protected DotNetNuke.UI.UserControls.LabelControl TotalLabelControl;
        protected Label TotalLabel;
        protected Panel RewardsPointQualifiedPanel;
        protected DotNetNuke.UI.UserControls.LabelControl RewardsPointQualifiedLabelControl;
        protected Label RewardsPointQualifiedLabel;
        protected Label EmptyCartLabel;
        protected HyperLink ContinueShoppingHyperLink;
        protected LinkButton ResetCartLinkButton;
        protected LinkButton CheckoutLinkButton;

        public Display()
        {

        }

        private void Page_Load(object sender, EventArgs e)
        {
            // Points resource lookups at this control's own file name. With no ID, the .ascx file
            // name is appended to the base path; otherwise the ID inside the path is replaced by
            // that file name.
            LocalResourceFile = ID == null
                ? LocalResourceFile + Path.GetFileName(AppRelativeVirtualPath)
                : LocalResourceFile.Replace(ID, Path.GetFileName(AppRelativeVirtualPath));

            // Grid header localization depends on the resource path set just above, so these two
            // steps must stay in this order.
            DotNetNuke.Services.Localization.Localization.LocalizeGridView(ref SalesOrderDetailGridView, LocalResourceFile);

            // Postbacks skip this block; the grid event handlers and buttons rebind and revalidate
            // on their own after they change the cart.
            if (!IsPostBack)
            {
                // A view mode of 1 gives a full-width fluid container; any other value gives the
                // fixed-width container class.
                if(Configuration.CheckoutPageViewMode == 1)
                {
                    CartPanel.CssClass += " container-fluid";
                }
                else
                {
                    CartPanel.CssClass += " container";
                }

                // Branches are tried in order: the stored last detail page, the stored last list
                // page, a numeric tab ID, then the default product list tab. If the chosen session
                // value is empty, control falls through. For example,
                // "LastViewedProductDetailPage" with nothing stored fails the digits-only test and
                // ends on the default list tab.
                if(Configuration.CartContinueShoppingNavigateUrl == "LastViewedProductDetailPage" && !String.IsNullOrEmpty((string)SessionStore.GetValue(Fenrotor.Business.Fenrotor.SolmeTec.Global.SessionKeys.LastViewedProductDetailPage)))
                {
                    ContinueShoppingHyperLink.NavigateUrl = (string)SessionStore.GetValue(Fenrotor.Business.Fenrotor.SolmeTec.Global.SessionKeys.LastViewedProductDetailPage);
                }
                else if (Configuration.CartContinueShoppingNavigateUrl == "LastViewedProductListPage" && !String.IsNullOrEmpty((string)SessionStore.GetValue(Fenrotor.Business.Fenrotor.SolmeTec.Global.SessionKeys.LastViewedProductListPage)))
                {
                    ContinueShoppingHyperLink.NavigateUrl = (string)SessionStore.GetValue(Fenrotor.Business.Fenrotor.SolmeTec.Global.SessionKeys.LastViewedProductListPage);
                }
                else if (!String.IsNullOrEmpty(Configuration.CartContinueShoppingNavigateUrl) && Regex.Match(Configuration.CartContinueShoppingNavigateUrl, @"^\d+$").Success)
                {
                    ContinueShoppingHyperLink.NavigateUrl = DotNetNuke.Common.Globals.NavigateURL(Util.GetLocalizedTabID(int.Parse(Configuration.CartContinueShoppingNavigateUrl), PortalId));
                }
                else
                {
                    ContinueShoppingHyperLink.NavigateUrl = DotNetNuke.Common.Globals.NavigateURL(Fenrotor.Business.Fenrotor.SolmeTec.Global.GetLocalizedDefaultModuleTabID(PortalId, Fenrotor.Business.Fenrotor.SolmeTec.Global.ModuleDefinitionNames.ProductList, true));
                }

                // Validation runs after binding because binding shows the checkout button for a
                // non-empty cart and validation may then hide it again.
                BindSalesOrderDetailGridView();
                ValidateCheckoutLinkButton();
            }
        }

        /// <summary>
        /// Rebuilds the grid's DataTable from the current cart on every call. Only top-level
        /// details get rows; each child detail is summarized as text inside its parent's row.
        /// </summary>
        private void BindSalesOrderDetailGridView()
        {
            // create sales order detail data table
            DataTable SalesOrderDetailDataTable = new DataTable();

            // Columns added without a type default to string, so the URL, text and formatted price
            // columns all hold strings or DBNull.
            SalesOrderDetailDataTable.Columns.Add("SalesOrderDetailID", typeof(int));
            SalesOrderDetailDataTable.Columns.Add("ThumbnailWidth", typeof(Unit));
            SalesOrderDetailDataTable.Columns.Add("DetailUrl");
            SalesOrderDetailDataTable.Columns.Add("ThumbnailImageUrl");
            SalesOrderDetailDataTable.Columns.Add("AlternateText");
            SalesOrderDetailDataTable.Columns.Add("ProductVariantQuantity", typeof(int));
            SalesOrderDetailDataTable.Columns.Add("ProductVariant");
            SalesOrderDetailDataTable.Columns.Add("DynamicForm");
            SalesOrderDetailDataTable.Columns.Add("ChildProductVariant");
            SalesOrderDetailDataTable.Columns.Add("UnitPrice");
            SalesOrderDetailDataTable.Columns.Add("ProductVariantWeight", typeof(double));
            SalesOrderDetailDataTable.Columns.Add("RecurringProductVariant", typeof(bool));
            SalesOrderDetailDataTable.Columns.Add("PriceBreaks");
            SalesOrderDetailDataTable.Columns.Add("ProductVariantImageExist", typeof(bool));

            // get sales order from cart
            SalesOrder cart = CartController.Instance.GetSalesOrderFromCart(PortalId);

            // For a null or empty cart the detail panel and checkout button are hidden, but the
            // empty table is still bound at the end, so the grid shows no rows from an earlier
            // binding.
            if (cart == null || cart.SalesOrderDetails.Count == 0)
            {
                EmptyCartLabel.Visible = true;
                CartDetailViewPanel.Visible = false;
                CheckoutLinkButton.Visible = false;
            }
            else
            {
                EmptyCartLabel.Visible = false;
                CartDetailViewPanel.Visible = true;
                CheckoutLinkButton.Visible = true;

                ProductController productController = new ProductController();
                RequiredProductController requiredProductController = new RequiredProductController();

                // Rows with a parent ID are skipped here; they are reached through the parent's
                // own SalesOrderDetails collection further down.
                foreach (SalesOrderDetail salesOrderDetail in cart.SalesOrderDetails.Where(c => c.ParentSalesOrderDetailID == null))
                {
                    ProductVariant productVariant = new ProductVariantController().GetProductVariant(salesOrderDetail.ProductVariantID);

                    DataRow dr = SalesOrderDetailDataTable.NewRow();

                    dr["SalesOrderDetailID"] = salesOrderDetail.SalesOrderDetailID;

                    // get product detail url
                    Product product = productController.GetProduct(productVariant.ProductID);

                    // For an unpublished product, DetailUrl stays DBNull and the row gets no
                    // product link.
                    if (product.Published)
                    {
                        // Each query value joins an ID with a URL name through
                        // Util.OptimizeQueryValue. The product part uses its localized URL name,
                        // or its localized name when the URL name is empty.
                        string[] parameterPairs = { 
                            Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductID + "=" + Server.UrlEncode(
                                Util.OptimizeQueryValue(product.ProductID.ToString(),
                                String.IsNullOrEmpty(Fenrotor.Data.Dnn.ContentLocale.GetValue(product.UrlName))
                                    ? Fenrotor.Data.Dnn.ContentLocale.GetValue(product.Name)
                                    : Fenrotor.Data.Dnn.ContentLocale.GetValue(product.UrlName))),
                            Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ProductVariantID + "=" + Server.UrlEncode(
                                Util.OptimizeQueryValue(productVariant.ProductVariantID.ToString(),
                                productVariant.GetLocalizedUrlNameOrDefault()))
                        };

                        // ProductDetailUrl holds a tab ID as text. When it is empty the default
                        // product detail tab is used; when it is set it must parse as an int.
                        dr["DetailUrl"] = DotNetNuke.Common.Globals.NavigateURL(
                            String.IsNullOrEmpty(product.ProductDetailUrl)
                                ? Fenrotor.Business.Fenrotor.SolmeTec.Global.GetLocalizedDefaultModuleTabID(PortalId, Fenrotor.Business.Fenrotor.SolmeTec.Global.ModuleDefinitionNames.ProductDetail, true)
                                : Util.GetLocalizedTabID(int.Parse(product.ProductDetailUrl), PortalId)
                            , null, parameterPairs);
                    }

                    // get product variant default gallery image
                    Gallery productImage = new GalleryController().GetDefaultGalleryByProductVariant(salesOrderDetail.ProductVariantID, GalleryFormatType.Thumbnail);

                    // When the variant has no default thumbnail, the product's default thumbnail
                    // is tried; if both are missing the row is flagged as having no image.
                    if (productImage == null)
                    {
                        productImage = new GalleryController().GetDefaultGalleryByProduct(product.ProductID, GalleryFormatType.Thumbnail);
                    }

                    // Every row gets the same configured thumbnail width, whether or not an image
                    // was found.
                    dr["ThumbnailWidth"] = Unit.Pixel(Configuration.GalleryProductsThumbnailWidth);

                    if (productImage != null)
                    {
                        dr["ThumbnailImageUrl"] = PortalSettings.HomeDirectory + PortalId + @"/Image/Thumbnail/" + Fenrotor.Data.Dnn.ContentLocale.GetValue(productImage.MediaFile);
                        dr["AlternateText"] = Fenrotor.Data.Dnn.ContentLocale.GetValue(productImage.AlternateText);
                        dr["ProductVariantImageExist"] = true;
                    }
                    else
                    {
                        dr["ProductVariantImageExist"] = false;
                    }

                    // This cell holds HTML rather than plain text: the product name, followed by a
                    // line break and the variant name only when the variant name is non-empty.
                    dr["ProductVariant"] = Fenrotor.Data.Dnn.ContentLocale.GetValue(productVariant.Product.Name) +
                        (String.IsNullOrEmpty(Fenrotor.Data.Dnn.ContentLocale.GetValue(productVariant.Name)) ? "" : "<br />" + Fenrotor.Data.Dnn.ContentLocale.GetValue(productVariant.Name));

                    // Lists each form item label with its values beneath it, one span per line.
                    if (salesOrderDetail.DynamicFormResult != null)
                    {
                        string dynamicFormSummary = "";
                        foreach (XElement formItem in salesOrderDetail.DynamicFormResult.Descendants("FormItem"))
                        {
                            // The label's escaped angle brackets are restored and its p and em
                            // tags removed before it is HTML-encoded again. For example
                            // "&lt;p&gt;Size&lt;/p&gt;" becomes "Size". A FormItem without a label
                            // attribute throws here.
                            string dynamicFormElementLabel = formItem.Attribute("label").Value.Replace("&lt;", "<").Replace("&gt;", ">").Replace("<p>", "").Replace("</p>", "").Replace("<em>", "").Replace("</em>", "");

                            dynamicFormSummary += "<span class=\"text-muted\">" + System.Web.HttpUtility.HtmlEncode(dynamicFormElementLabel) + "</span></br>";

                            // Each value that XUtil.GetValues returns for the item gets its own
                            // encoded line.
                            foreach (string value in Fenrotor.Xml.Linq.XUtil.GetValues(formItem))
                            {
                                dynamicFormSummary += "<span class=\"text-muted\">" + System.Web.HttpUtility.HtmlEncode(value) + "</span></br>";
                            }
                        }
                        dr["DynamicForm"] = dynamicFormSummary;
                    }

                    // Each child detail adds two lines to the parent row: its localized product
                    // and variant names, then its part quantity.
                    if (salesOrderDetail.SalesOrderDetails.Count > 0)
                    {
                        string childProductSummary = "";
                        foreach (SalesOrderDetail childSalesOrderDetail in salesOrderDetail.SalesOrderDetails)
                        {
                            childProductSummary += @"<span class=""text-muted"">" + System.Web.HttpUtility.HtmlEncode(Fenrotor.Data.Dnn.ContentLocale.GetValue(childSalesOrderDetail.ProductName) + (String.IsNullOrEmpty(Fenrotor.Data.Dnn.ContentLocale.GetValue(childSalesOrderDetail.ProductVariantName)) ? "" : "<br />" + Fenrotor.Data.Dnn.ContentLocale.GetValue(childSalesOrderDetail.ProductVariantName))) + "</span></br>";
                            childProductSummary += @"<span class=""text-muted"">" + System.Web.HttpUtility.HtmlEncode(childSalesOrderDetail.PartQuantity) + "</span></br>";
                        }

                        dr["ChildProductVariant"] = childProductSummary;
                    }

                    // The price shown is the detail's CombinedPrice, formatted in the portal's
                    // currency.
                    dr["UnitPrice"] = CurrencyController.Instance.FormatCurrency(PortalId, salesOrderDetail.CombinedPrice);

                    // Recurring variants get a suffix from the shared format string. The count
                    // argument is blank when the interval is 1, and the interval type name is
                    // localized. Interval 3 of a type passes "3"; interval 1 passes "".
                    if (productVariant.RecurringInterval > 0)
                    {
                        dr["UnitPrice"] = dr["UnitPrice"] + (string.Format(DotNetNuke.Services.Localization.Localization.GetString(Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Format_RecurringInterval, Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile), productVariant.RecurringInterval == 1
                            ? "" : productVariant.RecurringInterval.ToString(),
                        DotNetNuke.Services.Localization.Localization.GetString(productVariant.RecurringIntervalType.ToString(), Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalRecurringIntervalTypeResourceFile)));
                    }

                    // determine if any item in the cart requires this product variant
                    bool cartContainsRecurringPayment = false;
                    // Scans every cart detail, children included, for a required-product rule that
                    // names this row's variant, and stops at the first match. The result feeds the
                    // RecurringProductVariant column.
                    foreach (SalesOrderDetail salesOrderDetailPart in cart.SalesOrderDetails)
                    {
                        if (requiredProductController.GetRequiredProductsByProductVariant(salesOrderDetailPart.ProductVariantID).Where(rp => rp.RequiredProductVariantID == salesOrderDetail.ProductVariantID).Any())
                        {
                            cartContainsRecurringPayment = true;
                            break;
                        }
                    }

                    dr["ProductVariantQuantity"] = salesOrderDetail.Quantity;
                    // The flag is true for every row when the order is locked; otherwise it is
                    // true only when another cart item requires this variant.
                    dr["RecurringProductVariant"] = cart.OrderLocked ? true : cartContainsRecurringPayment;
                    // In AmountIncludesTax mode the line total is formatted from both the net and
                    // the taxed amount; in any other mode only the net total is used.
                    dr["PriceBreaks"] = Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax ? CurrencyController.Instance.FormatCurrency(PortalId, salesOrderDetail.CombinedTotalAmount, salesOrderDetail.CombinedTotalAmountWithTax) : CurrencyController.Instance.FormatCurrency(PortalId, salesOrderDetail.CombinedTotalAmount);

                    SalesOrderDetailDataTable.Rows.Add(dr);
                }

                // Cleared on each bind so a cart without a checkout form result does not keep text
                // from an earlier binding.
                CheckoutDynamicFormResultLiteral.Text = "";

                // Summarizes the cart-level form result with the same label-and-values layout used
                // for each row.
                if (cart.DynamicFormResult != null)
                {
                    string dynamicFormSummary = "";
                    foreach (XElement formItem in cart.DynamicFormResult.Descendants("FormItem"))
                    {
                        string dynamicFormElementLabel = formItem.Attribute("label").Value.Replace("&lt;", "<").Replace("&gt;", ">").Replace("<p>", "").Replace("</p>", "").Replace("<em>", "").Replace("</em>", "");

                        dynamicFormSummary += "<span class=\"text-muted\">" + System.Web.HttpUtility.HtmlEncode(dynamicFormElementLabel) + "</seplaceholderLRQkspan></br>";

                        foreach (string value in Fenrotor.Xml.Linq.XUtil.GetValues(formItem))
                        {
                            dynamicFormSummary += "<span class=\"text-muted\">" + System.Web.HttpUtility.HtmlEncode(value) + "</span></br>";
                        }
                    }
                    CheckoutDynamicFormResultLiteral.Text = dynamicFormSummary;
                }


                // The subtotal follows the same tax display mode rule as the line totals; taxes
                // and total are always formatted from a single amount.
                SubTotalLabel.Text = Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax ? CurrencyController.Instance.FormatCurrency(PortalId, cart.SubTotalAmount, cart.SubTotalAmountWithTax) : CurrencyController.Instance.FormatCurrency(PortalId, cart.SubTotalAmount);
                TaxesLabel.Text = CurrencyController.Instance.FormatCurrency(PortalId, cart.TotalTaxAmount);
                TotalLabel.Text = CurrencyController.Instance.FormatCurrency(PortalId, cart.TotalAmount);

                // The rewards panel is shown only when both rewards settings are on.
                // CalculatePointEarnings must run on this cart before RewardsPointsQualified is
                // read.
                RewardsPointQualifiedPanel.Visible = (Configuration.RewardsPointActive && Configuration.RewardsPointRewardOrderActive);
                if (RewardsPointQualifiedPanel.Visible)
                {
                    new RewardsPointController().CalculatePointEarnings(cart, PortalId);

                    RewardsPointQualifiedLabel.Text = cart.RewardsPointsQualified.ToString();
                }
            }

            // Binding happens in both branches, so the grid always matches the cart that was just
            // read.
            this.SalesOrderDetailGridView.DataSource = SalesOrderDetailDataTable;
            this.SalesOrderDetailGridView.DataBind();
        }

        /// <summary>
        /// Returns true when there is no cart or the validator reports nothing. Otherwise all
        /// messages are joined with CRLF into one red module message, the checkout button is
        /// hidden, and false is returned. Each failing call adds another message control to the
        /// placeholder.
        /// </summary>
        private bool ValidateCheckoutLinkButton()
        {
            // determine if cart has errors

            SalesOrder salesOrder = CartController.Instance.GetSalesOrderFromCart(PortalId);

            if (salesOrder != null)
            {
                // validate sales order and display errors

                List<ValidationResult> validationResultList = new SalesOrderController().Validate(salesOrder, UserInfo, Request.UserHostAddress, PortalId);

                if (validationResultList.Count > 0)
                {
                    MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, String.Join("\r\n", validationResultList.Select(c => c.GetMessage()).ToArray()), DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));

                    CheckoutLinkButton.Visible = false;

                    return false;
                }
            }

            return true;
        }
        /// <summary>
        /// Reads the quantity box of each data row into a map keyed by detail ID, then passes it
        /// with the session's sales payments to UpdateProductFromCart in one call. An empty box
        /// converts to 0, and a fractional value is rounded to the nearest even, so 2.5 becomes 2.
        /// </summary>
        private void SaveCartChanges()
        {
            List<SalesPayment> salesPaymentList = CartController.Instance.GetSalesPaymentsFromSession(PortalId);

            Dictionary<int, int> productVariantQuantityByCart = new Dictionary<int, int>();

            foreach (GridViewRow gridViewRow in SalesOrderDetailGridView.Rows)
            {
                if (gridViewRow.RowType == DataControlRowType.DataRow)
                {
                    // DataKeys is indexed by the row's DataItemIndex to find the detail ID stored
                    // for that row.
                    int salesOrderDetailID = (int)SalesOrderDetailGridView.DataKeys[gridViewRow.DataItemIndex].Value;

                    productVariantQuantityByCart[salesOrderDetailID] = System.Convert.ToInt32(((RadNumericTextBox)gridViewRow.FindControl("ProductVariantQuantityNumericTextBox")).Value);
                }
            }

            CartController.Instance.UpdateProductFromCart(PortalId, productVariantQuantityByCart, salesPaymentList, UserInfo, Request.UserHostAddress);
        }

        /// <summary>
        /// After the cart is reset, the page redirects to the current tab and renders from scratch.
        /// Passing false lets the request finish instead of ending the response at once.
        /// </summary>
        protected void ResetCartLinkButton_Click(object sender, EventArgs e)
        {
            CartController.Instance.ResetCart(PortalId, UserInfo, Request.UserHostAddress);

            Response.Redirect(DotNetNuke.Common.Globals.NavigateURL(), false);
        }

        /// <summary>
        /// Quantities are saved before validation so the rules check the edited cart; on failure
        /// the user stays on the cart with the messages shown.
        /// </summary>
        protected void CheckoutLinkButton_Click(object sender, EventArgs e)
        {
            SaveCartChanges();

            if (!ValidateCheckoutLinkButton())
            {
                return;
            }

            Response.Redirect(DotNetNuke.Common.Globals.NavigateURL(Fenrotor.Business.Fenrotor.SolmeTec.Global.GetLocalizedDefaultModuleTabID(PortalId, Fenrotor.Business.Fenrotor.SolmeTec.Global.ModuleDefinitionNames.Checkout, true)), false);
        }

        /// <summary>
        /// Selecting a grid row acts as an update: page validators run first, and cart quantities
        /// are saved, rebound and revalidated only when they pass.
        /// </summary>
        protected void SalesOrderDetailGridView_SelectedIndexChanged(object sender, EventArgs e)
        {
            Page.Validate();

            if (Page.IsValid)
            {
                SaveCartChanges();

                BindSalesOrderDetailGridView();

                ValidateCheckoutLinkButton();
            }
        }

        /// <summary>
        /// Cancelling stops the GridView's own delete. The row's detail ID is removed through
        /// CartController instead, and the grid is then rebuilt from the updated cart and validated
        /// again.
        /// </summary>
        protected void SalesOrderDetailGridView_RowDeleting(object sender, GridViewDeleteEventArgs e)
        {
            e.Cancel = true;

            int salesOrderDetailID = (int)SalesOrderDetailGridView.DataKeys[e.RowIndex].Value;

            CartController.Instance.DeleteProductFromCart(PortalId, salesOrderDetailID, UserInfo, Request.UserHostAddress);

            BindSalesOrderDetailGridView();

            ValidateCheckoutLinkButton();
        }
    }
}
