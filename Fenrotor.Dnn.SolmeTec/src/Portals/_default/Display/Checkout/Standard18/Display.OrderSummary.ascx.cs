/*
 * Builds the read-only order summary on the checkout page and keeps the billing and shipping
 * address controls in step. The summary method turns each non-gift line of the current sales order
 * into a row of an in-memory table. For each row it looks up variant, product and gallery data,
 * then binds the table to the detail grid before filling the discount, subtotal, shipping,
 * handling, tax, total, payment and balance labels. The billing country handler rebuilds the
 * billing subdivision list. When the same-as-billing box is ticked, it copies the billing fields
 * to shipping through the copy helper and then refreshes shipping options. Both list-building
 * paths rename subdivisions through the region list and sort them by the mapped name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;
using Fenrotor.Globalization;
using Fenrotor.Web.UI.WebControls;
using Fenrotor.Web.UI;
using DotNetNuke.Services.Localization;

using Configuration = Fenrotor.Business.Fenrotor.SolmeTec.Configuration;
using Telerik.Web.UI;

using System.Xml.Linq;
using Fenrotor.Xml.Linq;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard18
{
    public partial class Display : StorefrontPortalModuleBase
    {
        #region Private Methods

        /// <summary>
        /// Reads the salesOrder and salesPayments fields, so both must be loaded before this runs.
        /// The grid is bound to a DataTable built here rather than to the order details, so each
        /// row carries display-ready values: formatted prices, navigation URLs and pre-encoded HTML
        /// fragments.
        /// </summary>
        private void BindSalesOrderSummary()
        {
            DataTable mockSalesOrderDetailDataTable = new DataTable();

            mockSalesOrderDetailDataTable.Columns.Add(Global.DataColumnNames.SalesOrderDetailID);
            // Columns added without a type hold strings; only ImageWidth (Unit), ShowZoomButton
            // (int) and ShowImage (bool) are typed.
            mockSalesOrderDetailDataTable.Columns.Add(Global.DataColumnNames.ImageWidth, typeof(Unit));
            mockSalesOrderDetailDataTable.Columns.Add(Global.DataColumnNames.ImageUrl);
            mockSalesOrderDetailDataTable.Columns.Add(Global.DataColumnNames.ProductImageAlternateText);
            mockSalesOrderDetailDataTable.Columns.Add(Global.DataColumnNames.ShowZoomButton, typeof(int));
            mockSalesOrderDetailDataTable.Columns.Add(Global.DataColumnNames.ZoomUrl);
            mockSalesOrderDetailDataTable.Columns.Add(Global.DataColumnNames.ProductName);
            mockSalesOrderDetailDataTable.Columns.Add(Global.DataColumnNames.ProductUrl);
            mockSalesOrderDetailDataTable.Columns.Add(Global.DataColumnNames.ShowImage, typeof(bool));
            mockSalesOrderDetailDataTable.Columns.Add(Global.DataColumnNames.DynamicFormResult);
            mockSalesOrderDetailDataTable.Columns.Add(Global.DataColumnNames.SalesOrderDetailKit);
            mockSalesOrderDetailDataTable.Columns.Add(Global.DataColumnNames.SalesOrderDetailPrice);
            mockSalesOrderDetailDataTable.Columns.Add(Global.DataColumnNames.ItemQuantity);
            mockSalesOrderDetailDataTable.Columns.Add(Global.DataColumnNames.SalesOrderDetailUnitAmount);

            ProductController productController = new ProductController();

            // Populate data table
            foreach (SalesOrderDetail salesOrderDetail in this.salesOrder.SalesOrderDetails.Where(salesOrderDetail => salesOrderDetail.IsGift == false))
            {
                // Retrieve product variant information
                ProductVariant productVariant = new ProductVariantController().GetProductVariant(salesOrderDetail.ProductVariantID);

                // New mock data table row
                DataRow dataRow = mockSalesOrderDetailDataTable.NewRow();
                // One row per non-gift detail, keyed by the detail ID; gift lines filtered out
                // above never reach the grid.
                dataRow[Global.DataColumnNames.SalesOrderDetailID] = salesOrderDetail.SalesOrderDetailID;

                // Get product information
                Product product = productController.GetProduct(productVariant.ProductID);

                // Only published products get a link; for an unpublished product the ProductUrl
                // cell stays DBNull.
                if (product.Published == true)
                {
                    // Get product detail URL
                    string[] urlParameters = new string[]
                    {
                        Global.QueryStringKeys.ProductID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(), string.IsNullOrEmpty(product.UrlName.GetValue()) == true ? product.Name.GetValue() : product.UrlName.GetValue())),
                        Global.QueryStringKeys.ProductVariantID  + "=" + Server.UrlEncode(Util.OptimizeQueryValue(productVariant.ProductVariantID.ToString(), productVariant.GetLocalizedUrlNameOrDefault()))
                    };
                    // The query values pair each ID with a URL name, falling back to the product
                    // name when UrlName is empty, and are encoded after Util.OptimizeQueryValue.
                    // With no ProductDetailUrl, the localized default product-detail tab is the
                    // target; otherwise ProductDetailUrl is parsed as a tab ID, so it must hold an
                    // integer string or int.Parse throws.
                    dataRow[Global.DataColumnNames.ProductUrl] = DotNetNuke.Common.Globals.NavigateURL(string.IsNullOrEmpty(product.ProductDetailUrl) == true ? Global.GetLocalizedDefaultModuleTabID(this.PortalId, Global.ModuleDefinitionNames.ProductDetail, true) : Util.GetLocalizedTabID(int.Parse(product.ProductDetailUrl), this.PortalId), null, urlParameters);
                }

                // Load image
                Gallery gallery = new GalleryController().GetDefaultGalleryByProductVariant(salesOrderDetail.ProductVariantID, GalleryFormatType.ProductImage);
                // Falls back from the variant's default gallery to the product's default gallery
                // when the variant has none.
                if (gallery == null)
                {
                    gallery = new GalleryController().GetDefaultGalleryByProduct(product.ProductID, GalleryFormatType.ProductImage);
                }
                // The thumbnail width is set on every row, including rows whose image is hidden.
                dataRow[Global.DataColumnNames.ImageWidth] = Unit.Pixel(Configuration.GalleryProductsThumbnailWidth);
                if (gallery != null)
                {
                    // The path is built from the portal ID and the gallery's media file name, e.g.
                    // portal 3 and "a.jpg" give "/Data/Sites/3/Media/Galleries/Files/a.jpg".
                    dataRow[Global.DataColumnNames.ImageUrl] = @"/Data/Sites/" + this.PortalId + @"/Media/Galleries/Files/" + gallery.MediaFile.GetValue();
                    dataRow[Global.DataColumnNames.ProductImageAlternateText] = gallery.AlternateText.GetValue();
                    dataRow[Global.DataColumnNames.ShowImage] = true;
                }
                else
                {
                    // Without any gallery, only ShowImage is set; the URL and alternate-text cells
                    // stay DBNull.
                    dataRow[Global.DataColumnNames.ShowImage] = false;
                }

                // The variant name is appended after ": " only when it is non-empty, so "Shirt"
                // with variant "Red" shows "Shirt: Red" and with no variant name just "Shirt".
                dataRow[Global.DataColumnNames.ProductName] = productVariant.Product.Name.GetValue() + (string.IsNullOrEmpty(productVariant.Name.GetValue()) == true ? "" : ": " + (productVariant.Name.GetValue()));

                // A detail with no form result leaves the DynamicFormResult cell DBNull.
                if (salesOrderDetail.DynamicFormResult != null)
                {
                    string dynamicFormResultHtml = "";
                    foreach (XElement dynamicFormField in salesOrderDetail.DynamicFormResult.Descendants("DynamicFormField"))
                    {
                        // Removes status suffixes from the field label, e.g. "Email (Required)"
                        // becomes "Email", before it is shown.
                        var formatPropertyValue = dynamicFormField.Attribute("Label").Value.Replace(" (Optional)", "").Replace(" (Required)", "").Replace(" (Unavailable)", "").Replace(" (Hidden)", "").Replace(" (Editable)", "").Replace(" (Not Visible)", "").Replace(" (Visible)", "").Replace(" (Public)", "");

                        // Label and values are HTML-encoded because the string is rendered as
                        // markup; each value is padded with a space on both sides.
                        dynamicFormResultHtml += "<strong>" + HttpUtility.HtmlEncode(formatPropertyValue) + ":</strong>";
                        foreach (var singleValue in dynamicFormField.GetValues())
                            dynamicFormResultHtml += " " + HttpUtility.HtmlEncode(singleValue) + " ";
                    }
                    dataRow[Global.DataColumnNames.DynamicFormResult] = dynamicFormResultHtml;
                }

                // Bind sales order detail kit
                if (salesOrderDetail.SalesOrderDetails.Count > 0)
                {
                    // All kit parts of the line are joined into one HTML string, each with its
                    // encoded name (plus variant name when present) and part quantity.
                    string salesOrderDetailKitHtml = "";
                    foreach (SalesOrderDetail salesOrderDetailKit in salesOrderDetail.SalesOrderDetails)
                    {
                        salesOrderDetailKitHtml += "<div>" + HttpUtility.HtmlEncode(salesOrderDetailKit.ProductName.GetValue() + (string.IsNullOrEmpty(salesOrderDetailKit.ProductVariantName.GetValue()) == true ? "" : ": " + (salesOrderDetailKit.ProductVariantName.GetValue()))) + "</div>";
                        salesOrderDetailKitHtml += " &times; " + HttpUtility.HtmlEncode(salesOrderDetailKit.PartQuantity) + "</div>";
                    }
                    dataRow[Global.DataColumnNames.SalesOrderDetailKit] = salesOrderDetailKitHtml;
                }
                // The price column shows CombinedPrice; for recurring variants the localized
                // interval text is appended to the same cell.
                dataRow[Global.DataColumnNames.SalesOrderDetailPrice] = CurrencyController.Instance.FormatCurrency(this.PortalId, salesOrderDetail.CombinedPrice);
                if (productVariant.RecurringInterval > 0)
                {
                    // An interval of 1 passes an empty string, so the format shows only the
                    // interval type name; an interval of 3 passes "3" ahead of it.
                    dataRow[Global.DataColumnNames.SalesOrderDetailPrice] += string.Format(Localization.GetString(Global.LocalizedStrings.Format_RecurringInterval, Global.FilePaths.LocalSharedResourceFile), (productVariant.RecurringInterval == 1 ? "" : productVariant.RecurringInterval.ToString()), Localization.GetString(productVariant.RecurringIntervalType.ToString(), Global.FilePaths.LocalRecurringIntervalTypeResourceFile));
                }
                dataRow[Global.DataColumnNames.ItemQuantity] = salesOrderDetail.Quantity;
                // In NetPriceIncludingTax mode the two-amount overload receives both the net and
                // the with-tax totals; in any other mode only the net total is formatted.
                dataRow[Global.DataColumnNames.SalesOrderDetailUnitAmount] = Configuration.GeneralPriceDisplayMode == (int)GeneralPriceDisplayMode.NetPriceIncludingTax ? CurrencyController.Instance.FormatCurrency(this.PortalId, salesOrderDetail.CombinedTotalAmount, salesOrderDetail.CombinedTotalAmountWithTax) : CurrencyController.Instance.FormatCurrency(this.PortalId, salesOrderDetail.CombinedTotalAmount);

                // Add sales order detail
                mockSalesOrderDetailDataTable.Rows.Add(dataRow);
            }

            // Bound once, after every row has been added.
            SalesOrderDetailGridView.DataSource = mockSalesOrderDetailDataTable;
            SalesOrderDetailGridView.DataBind();

            // Bind checkout form results
            CheckoutDynamicFormResultLiteral.Text = "";
            // The literal is cleared first so an order without a checkout form result shows
            // nothing. The labels are cleaned and encoded the same way as the per-line form
            // results.
            if (salesOrder.DynamicFormResult != null)
            {
                string dynamicFormResultHtml = "";
                foreach (XElement dynamicFormField in salesOrder.DynamicFormResult.Descendants("DynamicFormField"))
                {
                    var formatPropertyValue = dynamicFormField.Attribute("Label").Value.Replace(" (Optional)", "").Replace(" (Required)", "").Replace(" (Unavailable)", "").Replace(" (Hidden)", "").Replace(" (Editable)", "").Replace(" (Not Visible)", "").Replace(" (Visible)", "").Replace(" (Public)", "");

                    dynamicFormResultHtml += "<strong>" + HttpUtility.HtmlEncode(formatPropertyValue) + ":</strong>";
                    foreach (var singleValue in dynamicFormField.GetValues())
                        dynamicFormResultHtml += " " + HttpUtility.HtmlEncode(singleValue) + " ";
                }
                CheckoutDynamicFormResultLiteral.Text = dynamicFormResultHtml;
            }

            // Bind discounts
            TotalSalesOrderDetailDiscountLabel.Text = CurrencyController.Instance.FormatCurrency(this.PortalId, salesOrder.TotalSalesOrderDetailDiscountAmount);

            // Bind summary

            SubTotalLabel.Text = Configuration.GeneralPriceDisplayMode == (int)GeneralPriceDisplayMode.NetPriceIncludingTax ? CurrencyController.Instance.FormatCurrency(this.PortalId, salesOrder.SubTotalAmount, salesOrder.SubTotalAmountWithTax) : CurrencyController.Instance.FormatCurrency(this.PortalId, salesOrder.SubTotalAmount);
            // Shipping and handling follow the same display-mode rule as the subtotal: net plus
            // with-tax amounts in NetPriceIncludingTax mode, net otherwise.
            ShippingLabel.Text = Configuration.GeneralPriceDisplayMode == (int)GeneralPriceDisplayMode.NetPriceIncludingTax ? CurrencyController.Instance.FormatCurrency(this.PortalId, salesOrder.TotalShippingAmount, salesOrder.TotalShippingAmountWithTax) : CurrencyController.Instance.FormatCurrency(this.PortalId, salesOrder.TotalShippingAmount);
            HandlingLabel.Text = Configuration.GeneralPriceDisplayMode == (int)GeneralPriceDisplayMode.NetPriceIncludingTax ? CurrencyController.Instance.FormatCurrency(this.PortalId, salesOrder.TotalHandlingAmount, salesOrder.TotalHandlingAmountWithTax) : CurrencyController.Instance.FormatCurrency(this.PortalId, salesOrder.TotalHandlingAmount);
            TaxesLabel.Text = CurrencyController.Instance.FormatCurrency(this.PortalId, salesOrder.TotalTaxAmount);
            TotalDiscountLabel.Text = CurrencyController.Instance.FormatCurrency(this.PortalId, salesOrder.TotalSavingsAmount);
            // The savings panel is shown only when TotalSavingsAmount is below zero, so zero or
            // positive savings hide it.
            TotalDiscountPanel.Visible = salesOrder.TotalSavingsAmount < 0;
            TotalLabel.Text = CurrencyController.Instance.FormatCurrency(this.PortalId, salesOrder.TotalAmount);

            // Payments are the amount already received plus the sum of the salesPayments amounts,
            // negated. A total of 100 with 30 received and 20 in salesPayments gives -50, so the
            // balance due is 100 + (-50) = 50.
            decimal totalPaymentAmount = -1 * (salesOrder.TotalPaymentReceived + salesPayments.Sum(salesPayment => salesPayment.PaymentAmount));

            TotalPaymentLabel.Text = CurrencyController.Instance.FormatCurrency(this.PortalId, totalPaymentAmount);
            BalanceDueLabel.Text = CurrencyController.Instance.FormatCurrency(this.PortalId, salesOrder.TotalAmount + totalPaymentAmount);

            // Populate rewards points information
            RewardsPointQualifiedPanel.Visible = Configuration.RewardsPointActive == true && Configuration.RewardsPointRewardOrderActive == true;
            // The label is filled even when the panel is hidden by the rewards settings.
            RewardsPointQualifiedLabel.Text = salesOrder.RewardsPointsQualified.ToString();
        }

        /// <summary>
        /// Copies every billing field to the matching shipping control. The shipping subdivision
        /// list is rebuilt for the billing country before its selection is set, because
        /// SelectedValue must match an item already in the list.
        /// </summary>
        private void CopyBillingToShipping()
        {
            ShippingFirstNameTextBox.Text = BillingFirstNameTextBox.Text;
            ShippingLastNameTextBox.Text = BillingLastNameTextBox.Text;
            ShippingCompanyTextBox.Text = BillingCompanyTextBox.Text;
            ShippingStreetTextBox.Text = BillingStreetTextBox.Text;
            ShippingCityTextBox.Text = BillingCityTextBox.Text;

            // Subdivisions are renamed by MappedRegionName against the region list entries stored
            // under "Country." plus the country code, then sorted by the mapped name.
            List<Subdivision> subdivisions = Subdivision.GetActiveSubdivisionsByCountryCode(BillingCountryDropDownList.SelectedValue);
            var regionList = listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + "." + BillingCountryDropDownList.SelectedValue);

            // Map region items
            subdivisions.ForEach(subdivision => subdivision.Name = MappedRegionName(regionList, subdivision));
            subdivisions = subdivisions.OrderBy(subdivision => subdivision.Name).ToList();

            ShippingSubdivisionDropDownList.Items.Clear();
            // A "not applicable" item with an empty value goes first, but only when the
            // subdivision is not required. It lets an empty billing selection carry over.
            if (Configuration.GeneralProfileSubdivisionRequired == false)
            {
                ShippingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(Global.LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), ""));
            }
            // Each item shows the name with its code, e.g. "Ontario (ON)", and uses the code as
            // its value.
            subdivisions.ForEach(subdivision => ShippingSubdivisionDropDownList.Items.Add(new ListItem(subdivision.Name + " (" + subdivision.SubdivisionCode + ")", subdivision.SubdivisionCode)));

            ShippingSubdivisionDropDownList.SelectedValue = BillingSubdivisionDropDownList.SelectedValue;
            ShippingPostalCodeTextBox.Text = BillingPostalCodeTextBox.Text;
            // The shipping postal-code validator is enabled or disabled to match the billing one,
            // which the country handler sets.
            ShippingPostalCodeRequiredFieldValidator.Enabled = BillingPostalCodeRequiredFieldValidator.Enabled;
            // The shipping country is set after the subdivision list, which was already built from
            // the billing country.
            ShippingCountryDropDownList.SelectedValue = BillingCountryDropDownList.SelectedValue;
            ShippingPhoneTextBox.Text = BillingPhoneTextBox.Text;
            ShippingEmailTextBox.Text = BillingEmailTextBox.Text;
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Runs when the billing country changes. It resets the postal-code rule and rebuilds the
        /// billing subdivision list, discarding the previous selection.
        /// </summary>
        protected void BillingCountryDropDownList_SelectedIndexChanged(object sender, EventArgs e)
        {
            Country selectedCountry = Country.GetCountryByIsoAlpha2Code(BillingCountryDropDownList.SelectedValue);
            // A postal code is required only when the selected country has a postal code system.
            BillingPostalCodeRequiredFieldValidator.Enabled = selectedCountry.HasPostalCodeSystem;

            List<Subdivision> subdivisions = Subdivision.GetActiveSubdivisionsByCountryCode(BillingCountryDropDownList.SelectedValue);
            var regionList = listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + "." + BillingCountryDropDownList.SelectedValue);

            // Map region items
            subdivisions.ForEach(subdivision => subdivision.Name = MappedRegionName(regionList, subdivision));
            subdivisions = subdivisions.OrderBy(subdivision => subdivision.Name).ToList();

            BillingSubdivisionDropDownList.Items.Clear();
            // Same optional empty item and mapped, sorted list as in the copy helper, here for the
            // billing list.
            if (Configuration.GeneralProfileSubdivisionRequired == false)
            {
                BillingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(Global.LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), ""));
            }
            subdivisions.ForEach(subdivision => BillingSubdivisionDropDownList.Items.Add(new ListItem(subdivision.Name + " (" + subdivision.SubdivisionCode + ")", subdivision.SubdivisionCode)));

            // The copy runs before RefreshShippingOptions, so the shipping fields already hold the
            // new billing values when it is called.
            if (this.SameAsBillingCheckBox.Checked)
            {
                CopyBillingToShipping();
                RefreshShippingOptions();
            }
        }

        #endregion
    }
}
