/*
 * Validates the current sales order, recalculates and saves its totals, binds its lines and totals
 * to the checkout page, and copies the billing address controls into the shipping controls. The
 * helpers share the salesOrder, salesPayments, salesOrderController and listController members of
 * the class. GenerateSalesOrderTable recalculates and stores the order. GeneratePurchaseOrder only
 * reads the amounts the order already holds, so running the recalculation first is what makes the
 * displayed totals current. ValidateSalesOrder decides whether the place-order button is enabled
 * and adds any error messages to the message placeholder.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Linq;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;
using Fenrotor.Data.Linq;
using Fenrotor.Xml.Linq;
using DotNetNuke.Common.Lists;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Framework;
using System.Web;
using System.Web.UI.WebControls.WebParts;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Host;
using DotNetNuke.Security;
using DotNetNuke.Services.FileSystem;
using DotNetNuke.Services.Tokens;
using Fenrotor.Globalization;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard16
{
    public partial class Display : StorefrontPortalModuleBase
    {
        #region Private Methods

        /// <summary>
        /// Validates the order against the current user, the client's host address and the portal.
        /// With no order loaded it does nothing, so the place-order button keeps whatever state it
        /// had.
        /// </summary>
        private void ValidateSalesOrder()
        {
            if (this.salesOrder != null)
            {
                List<ValidationResult> validationResults = this.salesOrderController.Validate(this.salesOrder, this.UserInfo, this.Request.UserHostAddress, PortalId);

                if (validationResults.Count > 0)
                {
                    // All failures are shown together in one red error message, joined by <br />,
                    // so two failures with messages A and B display as "A<br />B".
                    this.MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, string.Join("<br />", validationResults.Select(v => v.Message).ToArray()), ModuleMessage.ModuleMessageType.RedError));

                    // Any validation failure blocks placing the order. The else branch re-enables
                    // the button, so a later clean validation undoes an earlier disable.
                    this.PlaceOrderLinkButton.Enabled = false;
                }
                else
                {
                    this.PlaceOrderLinkButton.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Recalculates the order against its payments, then stores it and refreshes the cart
        /// cookie. The calculation has to come before Update, or the saved order would keep its old
        /// totals.
        /// </summary>
        private void GenerateSalesOrderTable()
        {
            CartController.Instance.CalculateAll(this.salesOrder, this.salesPayments, this.UserInfo, this.Request.UserHostAddress, this.PortalId);

            this.salesOrderController.Update(this.salesOrder);

            // Update cart cookie
            CartController.Instance.UpdateCartCookie(this.PortalId);
        }

        /// <summary>
        /// Builds an in-memory table with one row per top-level order line and binds it to the
        /// grid. It then fills the checkout form literal and the summary labels from the amounts
        /// stored on the order.
        /// </summary>
        private void GeneratePurchaseOrder()
        {
            DataTable purchaseOrderDataTable = new DataTable();

            // Columns added without a type default to string, so values such as SalesOrderDetailID
            // and Quantity are stored as text.
            purchaseOrderDataTable.Columns.Add("SalesOrderDetailID");
            purchaseOrderDataTable.Columns.Add("ImageWidth", typeof(Unit));
            purchaseOrderDataTable.Columns.Add("ImageUrl");
            purchaseOrderDataTable.Columns.Add("ImageAlternateText");
            purchaseOrderDataTable.Columns.Add("ImageHasValue", typeof(int));
            purchaseOrderDataTable.Columns.Add("ProductName");
            purchaseOrderDataTable.Columns.Add("ProductDescription");
            purchaseOrderDataTable.Columns.Add("ProductDetailUrl");
            purchaseOrderDataTable.Columns.Add("ProductPrice");
            purchaseOrderDataTable.Columns.Add("Quantity");
            purchaseOrderDataTable.Columns.Add("AlternateQuantityLabel");
            purchaseOrderDataTable.Columns.Add("Subtotal");

            ProductController productController = new ProductController();
            ProductVariant productVariant;
            DataRow productVariantDataRow;
            Product product;
            Gallery gallery;

            // Lines with a parent ID get no row of their own; they appear inside their parent's
            // description further down.
            foreach (SalesOrderDetail salesOrderDetail in this.salesOrder.SalesOrderDetails.Where(salesOrderDetail => salesOrderDetail.ParentSalesOrderDetailID == null))
            {
                productVariant = new ProductVariantController().GetProductVariant(salesOrderDetail.ProductVariantID);
                productVariantDataRow = purchaseOrderDataTable.NewRow();

                productVariantDataRow["SalesOrderDetailID"] = salesOrderDetail.SalesOrderDetailID;

                product = productController.GetProduct(productVariant.ProductID);

                // Unpublished products get no detail link, and the row's ProductDetailUrl stays
                // empty.
                if (product.Published)
                {
                    // Each query value pairs an ID with a localized URL name through
                    // Util.OptimizeQueryValue. For the product, an empty localized UrlName falls
                    // back to the localized Name.
                    string[] ProductQueryStringParams = new string[]
                        {
                            Global.QueryStringKeys.ProductID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(product.UrlName)) ? ContentLocale.GetValue(product.Name) : ContentLocale.GetValue(product.UrlName))),
                            Global.QueryStringKeys.ProductVariantID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(productVariant.ProductVariantID.ToString(), productVariant.GetLocalizedUrlNameOrDefault()))
                        };

                    // If ProductDetailUrl is empty, the portal's default Product Detail tab is
                    // used. Otherwise the field is parsed as a tab ID, so it must hold an integer.
                    productVariantDataRow["ProductDetailUrl"] = DotNetNuke.Common.Globals.NavigateURL(string.IsNullOrEmpty(product.ProductDetailUrl) ? Global.GetLocalizedDefaultModuleTabID(this.PortalId, Global.ModuleDefinitionNames.ProductDetail, true) : Util.GetLocalizedTabID(int.Parse(product.ProductDetailUrl), this.PortalId), (String)null, ProductQueryStringParams);
                }

                // The variant's own default product image is tried first, and the product's
                // default image is the fallback.
                gallery = new GalleryController().GetDefaultGalleryByProductVariant(salesOrderDetail.ProductVariantID, GalleryFormatType.ProductImage);

                if (gallery == null)
                {
                    gallery = new GalleryController().GetDefaultGalleryByProduct(product.ProductID, GalleryFormatType.ProductImage);
                }

                // The width is set on every row, including rows that end up with no image.
                productVariantDataRow["ImageWidth"] = Unit.Pixel(Configuration.GalleryProductsThumbnailWidth);

                if (gallery != null)
                {
                    // For example, portal 0 with media file "a.jpg" gives
                    // "~/Data/Sites/0/Media/a.jpg".
                    productVariantDataRow["ImageUrl"] = string.Concat("~/Data/Sites/", this.PortalId, "/Media/", ContentLocale.GetValue(gallery.MediaFile));
                    productVariantDataRow["ImageAlternateText"] = ContentLocale.GetValue(gallery.AlternateText);
                    productVariantDataRow["ImageHasValue"] = true;
                }
                else
                {
                    productVariantDataRow["ImageHasValue"] = false;
                }

                // For example, product "Shirt" with variant "Blue" gives "Shirt, Blue", and an
                // empty variant name gives just "Shirt".
                productVariantDataRow["ProductName"] = string.Concat(ContentLocale.GetValue(productVariant.Product.Name), (string.IsNullOrEmpty(ContentLocale.GetValue(productVariant.Name)) ? "" : ", " + ContentLocale.GetValue(productVariant.Name)));

                // The line's form answers are rendered as definition-list pairs, with the label in
                // dt and each answer in dd. Both are HTML-encoded.
                if (salesOrderDetail.DynamicFormResult != null)
                {
                    string dynamicFormResult = "";

                    foreach (XElement xElement in salesOrderDetail.DynamicFormResult.Descendants("Entry"))
                    {
                        // Angle brackets, parentheses and quote marks are stripped from the label,
                        // whether literal or written as &lt;, &gt; or &quot;. &lt; is turned into
                        // < first so that the next step removes it along with the rest.
                        string xElementAttributeValue = xElement.Attribute("field-label").Value.Replace("&lt;", "<")
                            .Replace("&gt;", "")
                            .Replace("<", "")
                            .Replace(">", "")
                            .Replace("(", "")
                            .Replace(")", "")
                            .Replace("&quot;", "")
                            .Replace("\"", "");

                        dynamicFormResult += "<dt>" + HttpUtility.HtmlEncode(xElementAttributeValue) + "</dt>";

                        // Each value of an entry becomes its own dd, so a field answered with two
                        // values yields one dt followed by two dd.
                        foreach (string value in xElement.GetValues())
                        {
                            dynamicFormResult += "<dd>" + HttpUtility.HtmlEncode(value) + "</dd>";
                        }
                    }

                    productVariantDataRow["ProductDescription"] = dynamicFormResult;
                }
                
                // This block runs after the form block. When a line has child lines, their list
                // replaces any form answers in the description.
                if (salesOrderDetail.SalesOrderDetails.Count > 0)
                {
                    string productVariantDescription = "";

                    foreach (SalesOrderDetail salesOrderDetailDescription in salesOrderDetail.SalesOrderDetails)
                    {
                        productVariantDescription += "<dt>" + HttpUtility.HtmlEncode(ContentLocale.GetValue(salesOrderDetailDescription.ProductName) + (string.IsNullOrEmpty(ContentLocale.GetValue(salesOrderDetailDescription.ProductVariantName)) ? "" : ", " + ContentLocale.GetValue(salesOrderDetailDescription.ProductVariantName))) + "</dt>";
                        // The child's PartQuantity is shown, not its Quantity.
                        productVariantDescription += "<dd>" + HttpUtility.HtmlEncode(salesOrderDetailDescription.PartQuantity) + "</dd>";
                    }

                    productVariantDataRow["ProductDescription"] = productVariantDescription;
                }

                // The price is the line's CombinedPrice formatted in the portal currency.
                productVariantDataRow["ProductPrice"] = CurrencyController.Instance.FormatCurrency(this.PortalId, salesOrderDetail.CombinedPrice);

                // For recurring variants, a localized interval suffix is appended. An interval of
                // 1 passes an empty string as the count, while 3 passes "3".
                if (productVariant.RecurringInterval > 0)
                {
                    productVariantDataRow["ProductPrice"] += String.Format(Localization.GetString(Global.LocalizedStrings.Format_RecurringInterval, Global.FilePaths.LocalSharedResourceFile), productVariant.RecurringInterval == 1 ? "" : productVariant.RecurringInterval.ToString(), Localization.GetString(productVariant.RecurringIntervalType.ToString(), Global.FilePaths.LocalRecurringIntervalTypeResourceFile));
                }

                productVariantDataRow["Quantity"] = salesOrderDetail.Quantity;
                // In display mode 2, the formatter receives both the net and the with-tax amount;
                // any other mode formats the net amount alone.
                productVariantDataRow["Subtotal"] = Configuration.GeneralPriceDisplayMode == 2 ? CurrencyController.Instance.FormatCurrency(this.PortalId, salesOrderDetail.CombinedTotalAmount, salesOrderDetail.CombinedTotalAmountWithTax) : CurrencyController.Instance.FormatCurrency(this.PortalId, salesOrderDetail.CombinedTotalAmount);
                
                purchaseOrderDataTable.Rows.Add(productVariantDataRow);
            }

            // The grid binds once, after every top-level line has its row.
            this.SalesOrderDetailGridView.DataSource = purchaseOrderDataTable;
            this.SalesOrderDetailGridView.DataBind();

            // The literal is cleared first, so an order without a form result shows nothing
            // instead of earlier text.
            this.CheckoutDynamicFormResultLiteral.Text = "";

            if (this.salesOrder.DynamicFormResult != null)
            {
                string dynamicFormResult = "";

                foreach (XElement xElement in this.salesOrder.DynamicFormResult.Descendants("Entry"))
                {
                    // The order-level form labels get the same character stripping as the per-line
                    // entries above.
                    string xElementAttributeValue = xElement.Attribute("field-label").Value.Replace("&lt;", "<")
                        .Replace("&gt;", "")
                        .Replace("<", "")
                        .Replace(">", "")
                        .Replace("(", "")
                        .Replace(")", "")
                        .Replace("&quot;", "")
                        .Replace("\"", "");

                    dynamicFormResult += "<dt>" + HttpUtility.HtmlEncode(xElementAttributeValue) + "</dt>";

                    foreach (string value in xElement.GetValues())
                    {
                        dynamicFormResult += "<dd>" + HttpUtility.HtmlEncode(value) + "</dd>";
                    }
                }

                this.CheckoutDynamicFormResultLiteral.Text = dynamicFormResult;
            }

            // The detail discount, taxes, total savings and grand total are always formatted from
            // a single amount, whatever the display mode.
            this.TotalSalesOrderDetailDiscountLabel.Text = CurrencyController.Instance.FormatCurrency(this.PortalId, this.salesOrder.TotalSalesOrderDetailDiscountAmount);
            this.SubTotalLabel.Text = Configuration.GeneralPriceDisplayMode == 2 ? CurrencyController.Instance.FormatCurrency(this.PortalId, this.salesOrder.SubTotalAmount, this.salesOrder.SubTotalAmountWithTax) : CurrencyController.Instance.FormatCurrency(this.PortalId, this.salesOrder.SubTotalAmount);
            this.ShippingLabel.Text = Configuration.GeneralPriceDisplayMode == 2 ? CurrencyController.Instance.FormatCurrency(this.PortalId, this.salesOrder.TotalShippingAmount, this.salesOrder.TotalShippingAmountWithTax) : CurrencyController.Instance.FormatCurrency(this.PortalId, this.salesOrder.TotalShippingAmount);
            this.HandlingLabel.Text = Configuration.GeneralPriceDisplayMode == 2 ? CurrencyController.Instance.FormatCurrency(this.PortalId, this.salesOrder.TotalHandlingAmount, this.salesOrder.TotalHandlingAmountWithTax) : CurrencyController.Instance.FormatCurrency(this.PortalId, this.salesOrder.TotalHandlingAmount);
            this.TaxesLabel.Text = CurrencyController.Instance.FormatCurrency(this.PortalId, this.salesOrder.TotalTaxAmount);
            this.TotalDiscountLabel.Text = CurrencyController.Instance.FormatCurrency(this.PortalId, this.salesOrder.TotalSavingsAmount);
            // The savings panel is shown only when TotalSavingsAmount is below zero; zero or a
            // positive amount hides it.
            this.TotalDiscountPanel.Visible = this.salesOrder.TotalSavingsAmount < 0;
            this.TotalLabel.Text = CurrencyController.Instance.FormatCurrency(this.PortalId, this.salesOrder.TotalAmount);
        }
        
        /// <summary>
        /// Copies each billing control's value into the matching shipping control. It also rebuilds
        /// the shipping region list for the billing country.
        /// </summary>
        private void LoadBillingInfoFromShippingInfo()
        {
            List<Subdivision> subdivisions;

            // Copy shipping fields
            this.ShippingFirstNameTextBox.Text = this.BillingFirstNameTextBox.Text;
            this.ShippingLastNameTextBox.Text = this.BillingLastNameTextBox.Text;
            this.ShippingCompanyTextBox.Text = this.BillingCompanyTextBox.Text;
            this.ShippingStreetTextBox.Text = this.BillingStreetTextBox.Text;
            this.ShippingCityTextBox.Text = this.BillingCityTextBox.Text;

            // Retrieve region list
            subdivisions = Subdivision.GetActiveSubdivisionsByCountryCode(this.BillingCountryDropDownList.SelectedValue);
            // Region list entries are fetched for the selected billing country, keyed by the
            // country list name, a colon and the country code.
            var regionList = this.listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + ":" + this.BillingCountryDropDownList.SelectedValue);

            // Where a region entry's Text equals a subdivision's name, the name is replaced by the
            // entry's Value. Unmatched subdivisions keep their names, and a null list leaves all
            // of them unchanged.
            subdivisions.ForEach(a =>
            {
                if (regionList != null)
                {
                    ListEntryInfo listEntryInfo = regionList.FirstOrDefault(l => l.Text == a.Name);

                    if (listEntryInfo != null)
                    {
                        a.Name = listEntryInfo.Value;
                    }
                }
            });

            // Sorting happens after the renaming, so the dropdown order follows the names actually
            // shown.
            subdivisions = subdivisions.OrderBy(a => a.Name).ToList();

            // Rebuild the country subdivisions
            this.ShippingSubdivisionDropDownList.Items.Clear();

            // When a region is not required, a "not applicable" item with an empty value goes
            // first, so an empty billing selection still has a matching item.
            if (!Configuration.GeneralProfileSubdivisionRequired)
            {
                this.ShippingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(Global.LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), ""));
            }

            // The items are rebuilt before the selection is copied below, so the billing
            // subdivision value is looked up among items built from the billing country, not the
            // old shipping country.
            subdivisions.ForEach(a => this.ShippingSubdivisionDropDownList.Items.Add(new ListItem(ContentLocale.GetValue(a.Name), ContentLocale.GetValue(a.Value))));

            // Copy shipping fields
            this.ShippingSubdivisionDropDownList.SelectedValue = this.BillingSubdivisionDropDownList.SelectedValue;
            this.ShippingPostalCodeTextBox.Text = this.BillingPostalCodeTextBox.Text;
            // The shipping postal-code validator is switched on exactly when the billing one is.
            this.ShippingPostalCodeRequiredFieldValidator.Enabled = this.BillingPostalCodeRequiredFieldValidator.Enabled;

            // Copy shipping fields
            this.ShippingCountryDropDownList.SelectedValue = this.BillingCountryDropDownList.SelectedValue;
            this.ShippingPhoneTextBox.Text = this.BillingPhoneTextBox.Text;
            this.ShippingEmailTextBox.Text = this.BillingEmailTextBox.Text;
        }
        #endregion
    }
}
