/*
 * Runs part of a checkout page. It recalculates and saves the sales order, flattens the order's
 * top-level lines into a DataTable for the line-item grid, and fills the order summary from that
 * same order. BindSalesOrderDetailGridView ends by calling BindSummary, so the grid and the
 * summary are refreshed together from whatever totals salesOrder holds at that moment. The
 * billing-country handler and SetDefaultShippingDetails build a subdivision drop-down the same
 * way: they load the active subdivisions for the country, apply localized names from the DNN
 * region list, sort them, and add a blank not-applicable entry when a subdivision is optional.
 * When shipping mirrors billing, a billing country change also copies the billing fields into
 * shipping and reruns the shipping calculation.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI.WebControls;
using System.Xml.Linq;

using DotNetNuke.Common;
using DotNetNuke.Common.Lists;
using DotNetNuke.Services.Localization;

using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;
using Fenrotor.Xml.Linq;

using Util = Fenrotor.Dnn.Util;

#endregion

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard14
{
    public partial class Display : StorefrontPortalModuleBase
    {
        #region Event Handlers
        /// <summary>
        /// Rebuilds the billing subdivision options for the newly chosen country. If the shipping
        /// address mirrors billing, it then recopies the shipping fields and reruns
        /// ShippingCalculate.
        /// </summary>
        protected void BillingCountryDropDownList_SelectedIndexChanged(object sender, EventArgs e)
        {
            var billingCountry = Fenrotor.Globalization.Country.GetCountryByIsoAlpha2Code(BillingCountryDropDownList.SelectedValue);
            // The postal code is required only for countries with a postal code system. For a
            // country without one, the validator is switched off, so an empty postal code passes.
            BillingPostalCodeRequiredFieldValidator.Enabled = billingCountry.HasPostalCodeSystem;

            List<Fenrotor.Globalization.Subdivision> subdivisionList;
            subdivisionList = Fenrotor.Globalization.Subdivision.GetActiveSubdivisionsByCountryCode(
                BillingCountryDropDownList.SelectedValue);

            // Region list entries are keyed by the country list name, a dot, and the selected ISO
            // alpha-2 code.
            var regionList = listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + "." + BillingCountryDropDownList.SelectedValue);
            subdivisionList.ForEach(s =>
            {
                // Subdivisions are matched to region entries by abbreviation, and a subdivision
                // without a match keeps its default name. SingleOrDefault throws if two region
                // entries share the same text.
                var region = regionList.SingleOrDefault(l => l.Text == s.GetAbbreviation());
                if (region != null) s.LocalizedName = Util.GetLocalizedString(s, regionList);
            });

            // Sorting happens after localization, so the order follows the names the user actually
            // sees.
            subdivisionList = subdivisionList.OrderBy(s => s.LocalizedNameOrDefault).ToList();

            BillingSubdivisionDropDownList.Items.Clear();

            // When a subdivision is optional, the first option has an empty value and is selected
            // by default. When it is required, only real subdivisions are listed.
            if (!Configuration.GeneralProfileSubdivisionRequired)
                BillingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(Global.LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), ""));

            subdivisionList.ForEach(s => BillingSubdivisionDropDownList.Items.Add(new ListItem(s.LocalizedNameOrDefault, s.SubdivisionCode)));

            // This runs after the billing list has been rebuilt, so the copy into shipping sees
            // the new country and its subdivisions.
            if (SameAsBillingCheckBox.Checked)
            {
                SetDefaultShippingDetails();
                ShippingCalculate();
            }
        }
        #endregion

        #region Databinders
        /// <summary>
        /// The order must be calculated before it is saved, so that the stored record carries the
        /// new totals. The cart cookie is refreshed afterwards.
        /// </summary>
        private void BindSalesOrder()
        {
            CartController.Instance.CalculateAll(salesOrder, salesPayments, UserInfo, Request.UserHostAddress, PortalId);
            salesOrderController.Update(salesOrder);
            CartController.Instance.UpdateCartCookie(PortalId);
        }

        /// <summary>
        /// Builds one row of display-ready strings per line item, so the grid templates bind to
        /// preformatted values instead of business objects.
        /// </summary>
        private void BindSalesOrderDetailGridView()
        {
            var salesOrderDetailDataTable = new DataTable();
            salesOrderDetailDataTable.Columns.Add("SalesOrderDetailID");
            salesOrderDetailDataTable.Columns.Add("ThumbnailWidth", typeof(Unit));
            salesOrderDetailDataTable.Columns.Add("ThumbnailAlternateUrl");
            salesOrderDetailDataTable.Columns.Add("ThumbnailAlternateText");
            salesOrderDetailDataTable.Columns.Add("HasThumbnail", typeof(int));
            salesOrderDetailDataTable.Columns.Add("ProductUrl");
            salesOrderDetailDataTable.Columns.Add("ProductVariantName");
            salesOrderDetailDataTable.Columns.Add("DynamicFormResult");
            salesOrderDetailDataTable.Columns.Add("BundleProducts");
            salesOrderDetailDataTable.Columns.Add("Price");
            salesOrderDetailDataTable.Columns.Add("Quantity");
            salesOrderDetailDataTable.Columns.Add("TotalCost");

            var productController = new ProductController();

            // Only lines without a parent become rows. Their child lines, the bundle parts, are
            // rendered inside the parent row's BundleProducts cell.
            foreach (var salesOrderDetail in salesOrder.SalesOrderDetails.Where(s => !s.SalesOrderDetailIDParent.HasValue))
            {
                var productVariant = new ProductVariantController().GetProductVariant(salesOrderDetail.ProductVariantID);
                var dataRow = salesOrderDetailDataTable.NewRow();

                dataRow["SalesOrderDetailID"] = salesOrderDetail.SalesOrderDetailID;

                var product = productController.GetProduct(productVariant.ProductID);
                // Unpublished products get no ProductUrl. Otherwise the link goes to the product's
                // own detail tab parsed from ProductDetailUrl, or else to the localized default
                // product detail tab. Both query values pair an ID with the URL name, falling back
                // to the product name.
                if (product.Published)
                    dataRow["ProductUrl"] = Globals.NavigateURL(string.IsNullOrEmpty(product.ProductDetailUrl) ? Fenrotor.Business.Fenrotor.SolmeTec.Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.ProductDetail, true) : Util.GetLocalizedTabID(int.Parse(product.ProductDetailUrl), PortalId), null, new[] { Global.QueryStringKeys.ProductID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(product.UrlName)) ? ContentLocale.GetValue(product.Name) : ContentLocale.GetValue(product.UrlName))), Global.QueryStringKeys.ProductVariantID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(productVariant.ProductVariantID.ToString(), productVariant.GetLocalizedUrlNameOrDefault()))});

                // The variant's own thumbnail gallery is preferred, and the product's thumbnail
                // gallery is the fallback.
                var gallery = new GalleryController().GetDefaultGalleryByProductVariant(salesOrderDetail.ProductVariantID, GalleryFormatType.ThumbnailImage);
                if (gallery == null) gallery = new GalleryController().GetDefaultGalleryByProduct(product.ProductID, GalleryFormatType.ThumbnailImage);

                dataRow["ThumbnailWidth"] = Unit.Pixel(Configuration.GalleryProductsThumbnailWidth);

                if (gallery != null)
                {
                    // The image URL is built from the unsecure domain, the portal home directory,
                    // the portal ID, the file manager folder, and the localized media file name.
                    dataRow["ThumbnailAlternateUrl"] = UnsecureDomainUrl + PortalSettings.HomeDirectory + PortalId + Configuration.FileManagerFolderName + "/" + ContentLocale.GetValue(gallery.MediaFile);
                    dataRow["ThumbnailAlternateText"] = ContentLocale.GetValue(gallery.AlternateText);
                    dataRow["HasThumbnail"] = true;
                }
                else
                    dataRow["HasThumbnail"] = false;

                // Produces "Product: Variant", or just "Product" when the localized variant name
                // is empty.
                dataRow["ProductVariantName"] = ContentLocale.GetValue(productVariant.Product.Name) + (string.IsNullOrEmpty(ContentLocale.GetValue(productVariant.Name)) ? "" : ": " + ContentLocale.GetValue(productVariant.Name));

                if (salesOrderDetail.DynamicFormResult != null)
                {
                    var dynamicForm = "";
                    foreach (XElement element in salesOrderDetail.DynamicFormResult.Descendants("DynamicFormItemResult"))
                    {
                        // Removes display markup from the label and then strips all spaces, tabs
                        // and newlines. For example, "<strong>Gift message:&nbsp;</strong>"
                        // becomes "Gift message" and then "Giftmessage".
                        var label = element.Attribute("Label").Value.Replace("<strong>", "").Replace("</strong>", "").Replace("<span class=\"Required\">", "").Replace("</span>", "").Replace("<span class=\"Error\">", "").Replace("<span class=\"EditLink\">", "").Replace("</span>", "").Replace(":&nbsp;", "").Replace(" ", "").Replace(Environment.NewLine, "").Replace("\t", "");
                        // Labels and values are HTML-encoded because the result is emitted as raw
                        // HTML.
                        dynamicForm += string.Format("<label>{0}</label>", Server.HtmlEncode(label));

                        foreach (var value in element.GetValues())
                            dynamicForm += string.Format("<span>{0}</span>", Server.HtmlEncode(value));
                    }
                    dataRow["DynamicFormResult"] = dynamicForm;
                }

                // Each bundle part adds two list items: its name (with the variant name if
                // present), then its part quantity.
                if (salesOrderDetail.SalesOrderDetails.Count > 0)
                {
                    var bundleProducts = "";
                    foreach (var bundleDetail in salesOrderDetail.SalesOrderDetails)
                    {
                        bundleProducts += "<li style=\"clear: both;\">" + Server.HtmlEncode(ContentLocale.GetValue(bundleDetail.ProductName) + (string.IsNullOrEmpty(ContentLocale.GetValue(bundleDetail.ProductVariantName)) ? "" : ": " + ContentLocale.GetValue(bundleDetail.ProductVariantName))) + "</li>";
                        bundleProducts += "<li style=\"clear: both;\">" + HttpUtility.HtmlEncode(bundleDetail.PartQuantity) + "</li>";
                    }
                    dataRow["BundleProducts"] = bundleProducts;
                }

                dataRow["Price"] = CurrencyController.Instance.FormatCurrency(PortalId, salesOrderDetail.CombinedPrice);

                // A recurring variant appends an interval suffix to the price. An interval of 1
                // passes an empty number, while for example 3 passes "3". The interval type's text
                // comes from its own resource file.
                if (productVariant.RecurringInterval > 0)
                    dataRow["Price"] += string.Format(Localization.GetString(Global.LocalizedStrings.Format_RecurringInterval, Global.FilePaths.LocalSharedResourceFile), productVariant.RecurringInterval == 1 ? "" : productVariant.RecurringInterval.ToString(), Localization.GetString(productVariant.RecurringIntervalType.ToString(), Global.FilePaths.LocalRecurringIntervalTypeResourceFile));

                dataRow["Quantity"] = salesOrderDetail.Quantity;
                // Display mode 2 passes both the net and the with-tax totals to the formatter; any
                // other mode formats the net total only.
                dataRow["TotalCost"] = Configuration.GeneralPriceDisplayMode == 2
                                           ? CurrencyController.Instance.FormatCurrency(
                                               PortalId, salesOrderDetail.CombinedTotalAmount,
                                               salesOrderDetail.CombinedTotalAmountWithTax)
                                           : CurrencyController.Instance.FormatCurrency(
                                               PortalId, salesOrderDetail.CombinedTotalAmount);

                salesOrderDetailDataTable.Rows.Add(dataRow);
            }

            SalesOrderDetailGridView.DataSource = salesOrderDetailDataTable;
            SalesOrderDetailGridView.DataBind();

            // Keeps the summary in step with the grid, since both read the same salesOrder.
            BindSummary();
        }

        private void BindSummary()
        {
            // Cleared first so that form output from an earlier bind does not remain when the
            // order has no form result.
            CheckoutDynamicFormResultLiteral.Text = "";
            if (salesOrder.DynamicFormResult != null)
            {
                var dynamicFormResultHTML = "";
                foreach (XElement element in salesOrder.DynamicFormResult.Descendants("DynamicFormItemResult"))
                {
                    // Same label clean-up as on line items, applied to the checkout-level dynamic
                    // form.
                    var label = element.Attribute("Label").Value.Replace("<strong>", "").Replace("</strong>", "").Replace("<span class=\"Required\">", "").Replace("</span>", "").Replace("<span class=\"Error\">", "").Replace("<span class=\"EditLink\">", "").Replace("</span>", "").Replace(":&nbsp;", "").Replace(" ", "").Replace(Environment.NewLine, "").Replace("\t", "");
                    dynamicFormResultHTML += string.Format("<label>{0}</label>", HttpUtility.HtmlEncode(label));

                    foreach (var value in element.GetValues())
                        dynamicFormResultHTML += string.Format("<span>{0}</span>", HttpUtility.HtmlEncode(value));
                }
                CheckoutDynamicFormResultLiteral.Text = dynamicFormResultHTML;
            }

            TotalSalesOrderDetailDiscountLabel.Text = CurrencyController.Instance.FormatCurrency(PortalId, salesOrder.TotalSalesOrderDetailDiscountAmount);
            // Subtotal, shipping and handling follow the mode 2 net-plus-tax rule. Discounts,
            // taxes, savings and the total are always formatted as a single amount.
            SubTotalLabel.Text = Configuration.GeneralPriceDisplayMode == 2 ? CurrencyController.Instance.FormatCurrency(PortalId, salesOrder.SubTotalAmount, salesOrder.SubTotalAmountWithTax) : CurrencyController.Instance.FormatCurrency(PortalId, salesOrder.SubTotalAmount);
            ShippingLabel.Text = Configuration.GeneralPriceDisplayMode == 2 ? CurrencyController.Instance.FormatCurrency(PortalId, salesOrder.TotalShippingAmount, salesOrder.TotalShippingAmountWithTax) : CurrencyController.Instance.FormatCurrency(PortalId, salesOrder.TotalShippingAmount);
            HandlingLabel.Text = Configuration.GeneralPriceDisplayMode == 2 ? CurrencyController.Instance.FormatCurrency(PortalId, salesOrder.TotalHandlingAmount, salesOrder.TotalHandlingAmountWithTax) : CurrencyController.Instance.FormatCurrency(PortalId, salesOrder.TotalHandlingAmount);
            TaxesLabel.Text = CurrencyController.Instance.FormatCurrency(PortalId, salesOrder.TotalTaxAmount);
            TotalDiscountLabel.Text = CurrencyController.Instance.FormatCurrency(PortalId, salesOrder.TotalSavingsAmount);
            TotalLabel.Text = CurrencyController.Instance.FormatCurrency(PortalId, salesOrder.TotalAmount);
        }

        /// <summary>
        /// Copies the billing address into the shipping fields. The shipping subdivision list is
        /// rebuilt from the billing country, not from the shipping drop-down's current country.
        /// </summary>
        private void SetDefaultShippingDetails()
        {
            ShippingFirstNameTextBox.Text = BillingFirstNameTextBox.Text;
            ShippingLastNameTextBox.Text = BillingLastNameTextBox.Text;
            ShippingCompanyTextBox.Text = BillingCompanyTextBox.Text;
            ShippingStreetTextBox.Text = BillingStreetTextBox.Text;
            ShippingCityTextBox.Text = BillingCityTextBox.Text;

            var subdivisionList = Fenrotor.Globalization.Subdivision.GetActiveSubdivisionsByCountryCode(BillingCountryDropDownList.SelectedValue);
            var regionList = listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + "." + BillingCountryDropDownList.SelectedValue);
            subdivisionList.ForEach(s =>
            {
                var region = regionList.SingleOrDefault(l => l.Text == s.GetAbbreviation());
                if (region != null) s.LocalizedName = Util.GetLocalizedString(s, regionList);
            });

            subdivisionList = subdivisionList.OrderBy(s => s.LocalizedNameOrDefault).ToList();

            ShippingSubdivisionDropDownList.Items.Clear();
            if (!Configuration.GeneralProfileSubdivisionRequired)
                ShippingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(Global.LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), ""));
            subdivisionList.ForEach(s => ShippingSubdivisionDropDownList.Items.Add(new ListItem(s.LocalizedNameOrDefault, s.SubdivisionCode)));
            // The shipping list is built from the same country and rules as the billing list, so
            // the billing value is among its options.
            ShippingSubdivisionDropDownList.SelectedValue = BillingSubdivisionDropDownList.SelectedValue;

            ShippingPostalCodeTextBox.Text = BillingPostalCodeTextBox.Text;
            // Mirrors the billing validator, which already reflects whether the billing country
            // uses postal codes.
            ShippingPostalCodeRequiredFieldValidator.Enabled = BillingPostalCodeRequiredFieldValidator.Enabled;

            // The country is copied after the subdivision list is rebuilt, so the shipping
            // drop-downs end up consistent with the billing selection.
            ShippingCountryDropDownList.SelectedValue = BillingCountryDropDownList.SelectedValue;

            ShippingPhoneTextBox.Text = BillingPhoneTextBox.Text;
            ShippingEmailTextBox.Text = BillingEmailTextBox.Text;
        }

        #endregion
    }
}
