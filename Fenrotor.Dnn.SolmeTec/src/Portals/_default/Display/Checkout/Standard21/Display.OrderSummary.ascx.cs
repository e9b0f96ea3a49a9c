/*
 * Builds the order summary for a checkout display and keeps the shipping address in step with the
 * billing address. BindSalesOrderForm turns the non-deleted detail lines of salesOrderSet into a
 * DataTable for SalesOrderDetailGridView. It then fills the order-level form result and the total,
 * payment and balance labels from salesOrderSet and salesPayments. When the billing country
 * changes, the handler rebuilds the billing subdivision list. If the same-as-billing box is
 * checked, it also copies billing to shipping with SameAsBilling and then calls
 * BindShippingMethodForm.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Linq;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Globalization;
using Fenrotor.Dnn.SolmeTec;
using DotNetNuke.Common;
using DotNetNuke.Services.Localization;
using Fenrotor.Data.Dnn;
using Fenrotor.Xml.Linq;
using Global = Fenrotor.Business.Fenrotor.SolmeTec.Global;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard21
{
    public partial class Display : StorefrontPortalModuleBase
    {

        #region Private Methods

        /// <summary>
        /// Reads the class members salesOrderSet and salesPayments, which are not set here, so both
        /// must be loaded before this runs.
        /// </summary>
        private void BindSalesOrderForm()
        {
            #region datatable

            // Columns added without a type are string columns, so the ids, booleans and quantities
            // assigned below are stored in their string form.
            var dt = new DataTable();
            dt.Columns.Add("SalesOrderDetailID");
            dt.Columns.Add("ThumbnailWidth", typeof(Unit));
            dt.Columns.Add("Url");
            dt.Columns.Add("ThumbnailUrl");
            // ThumbnailHeight is never assigned below, so it stays DBNull in every row.
            dt.Columns.Add("ThumbnailHeight", typeof(int));
            dt.Columns.Add("AlternateText");
            dt.Columns.Add("HasExternalImage");
            dt.Columns.Add("Name");
            dt.Columns.Add("Details");
            dt.Columns.Add("DisplayPrice");
            dt.Columns.Add("Quantity");
            dt.Columns.Add("DisplayAmount");

            #endregion

            // One ProductController serves the whole loop, while the variant and gallery
            // controllers are created anew for each line.
            var productController = new ProductController();

            #region sales order detail lisyt

            // Lines with status Deleted get no row; the other rows keep the order of
            // SalesOrderDetails.
            foreach (var salesOrderDetail in salesOrderSet.SalesOrderDetails.Where(x => x.Status != Global.SalesOrderDetailStatus.Deleted))
            {
                var productVariant = new ProductVariantController().GetProductVariant(salesOrderDetail.ProductVariantID);
                var dataRow = dt.NewRow();
                dataRow["SalesOrderDetailID"] = salesOrderDetail.SalesOrderDetailID;

                #region link

                // The product is loaded even when unpublished, because its ProductID is also
                // needed for the gallery fallback below.
                var product = productController.GetProduct(productVariant.ProductID);
                // Unpublished products get no Url, so that column stays DBNull for their rows.
                if (product.Published)
                {
                    // Each parameter is key=value, where the value is built by
                    // Util.OptimizeQueryValue from the id and a localized name, then URL-encoded;
                    // for the product, an empty localized UrlName falls back to the localized
                    // Name.
                    var queryStringParameters = new[]
                    {
                       Global.QueryStringKeys.ProductID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(), (String.IsNullOrEmpty(ContentLocale.GetValue(product.UrlName))) ? ContentLocale.GetValue(product.Name) : ContentLocale.GetValue(product.UrlName))),
                       Global.QueryStringKeys.ProductVariantID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(productVariant.ProductVariantID.ToString(), productVariant.GetLocalizedUrlNameOrDefault()))
                    };

                    // An empty ProductDetailUrl sends the link to the default localized product
                    // detail tab; otherwise the field holds a tab id as text, which is parsed with
                    // int.Parse and localized for this portal.
                    dataRow["Url"] = Globals.NavigateURL(string.IsNullOrEmpty(product.ProductDetailUrl) ? Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.ProductDetail, true) : Util.GetLocalizedTabID(int.Parse(product.ProductDetailUrl), PortalId), null, queryStringParameters);
                }

                #endregion

                #region thumbnail

                // The variant's default Custom3 gallery is tried first, then the product's; if
                // both are null the row is marked as having no image.
                Gallery gallery = new GalleryController().GetDefaultGalleryByProductVariant(salesOrderDetail.ProductVariantID, GalleryFormatType.Custom3);
                if (gallery == null)
                {
                    gallery = new GalleryController().GetDefaultGalleryByProduct(product.ProductID, GalleryFormatType.Custom3);
                }
                // The thumbnail width is set from configuration even when no gallery is found.
                dataRow["ThumbnailWidth"] = Unit.Pixel(Configuration.GalleryProductsThumbnailWidth);
                if (gallery != null)
                {
                    // The handler URL carries the portal id and the localized media file name of
                    // the chosen gallery.
                    dataRow["ThumbnailUrl"] = "~/DesktopModules/Fenrotor/Fenrotor.StorefrontSetup/Handlers/GalleryImage.ashx?&PortalRefID=" + PortalId + "&MediaFile=" + ContentLocale.GetValue(gallery.MediaFile);
                    dataRow["AlternateText"] = ContentLocale.GetValue(gallery.AlternateText);
                    dataRow["HasExternalImage"] = true;
                }
                else
                    dataRow["HasExternalImage"] = false;

                #endregion

                // For product "Shirt" and variant "Blue" this yields "Shirt - Blue"; an empty
                // localized variant name yields just "Shirt".
                dataRow["Name"] = ContentLocale.GetValue(productVariant.Product.Name) +
                    (string.IsNullOrEmpty(ContentLocale.GetValue(productVariant.Name)) ? "" : " - " + ContentLocale.GetValue(productVariant.Name));

                #region DynamicFormResult

                // Renders each form entry as a key div followed by one div per value, all
                // HTML-encoded before concatenation because the result is emitted as markup.
                if (salesOrderDetail.DynamicFormResult != null)
                {
                    var dynamicFormResult = "";
                    foreach (XElement element in salesOrderDetail.DynamicFormResult.Descendants("DynamicFormEntryValue"))
                    {
                        // Strips the prefix and the known suffixes wherever they occur, so
                        // "DynamicFormEntryValueKey_Color_Value" becomes "Color".
                        var key = element.Attribute("key").Value.Replace("DynamicFormEntryValueKey_", "").Replace("_Label", "")
                            .Replace("_Comment", "").Replace("_Value", "").Replace("_EnumerationValue", "").Replace("_BooleanOption", "");
                        
                        dynamicFormResult = dynamicFormResult + "<div class='dynamic-form-value-key'>" + HttpUtility.HtmlEncode(key) + "</div>";

                        foreach (var value in element.GetValues())
                        {
                            dynamicFormResult = dynamicFormResult + "<div class='dynamic-form-value'>" + HttpUtility.HtmlEncode(value) + "</div>";
                        }
                    }
                    dataRow["Details"] = dynamicFormResult; ;
                }

                #endregion

                #region Bundled SalesOrderDetails

                // Bundled members assign Details as well, so for a line that has both a form
                // result and bundled members, only the bundle list is kept.
                if (salesOrderDetail.SalesOrderDetails.Count > 0)
                {
                    string bundledSalesOrderDetails = "";
                    foreach (var bundledSalesOrderDetailSet in salesOrderDetail.SalesOrderDetails)
                    {
                        // Each bundled member adds a name div, with " - variant" when its variant
                        // name is non-empty, and a quantity div holding PartQuantity.
                        bundledSalesOrderDetails = bundledSalesOrderDetails + "<div class='member-product'>" + HttpUtility.HtmlEncode((ContentLocale.GetValue(bundledSalesOrderDetailSet.ProductName) + (string.IsNullOrEmpty(ContentLocale.GetValue(bundledSalesOrderDetailSet.ProductVariantName)) ? "" : " - " + ContentLocale.GetValue(bundledSalesOrderDetailSet.ProductVariantName)))) + "</div>";
                        bundledSalesOrderDetails = bundledSalesOrderDetails + "<div class='member-quantity'>" + HttpUtility.HtmlEncode(bundledSalesOrderDetailSet.PartQuantity) + "</div>";
                    }
                    dataRow["Details"] = bundledSalesOrderDetails;
                }

                #endregion

                dataRow["DisplayPrice"] = CurrencyController.Instance.FormatCurrency(PortalId, salesOrderDetail.CombinedPrice);
                // A recurring interval adds a localized suffix whose first argument is empty for
                // an interval of 1 and the number otherwise, so interval 3 passes "3", followed by
                // the localized interval type name.
                if (productVariant.RecurringInterval > 0)
                    dataRow["DisplayPrice"] = dataRow["DisplayPrice"] + string.Format(Localization.GetString(Global.LocalizedStrings.Format_RecurringInterval, Global.FilePaths.LocalSharedResourceFile), productVariant.RecurringInterval == 1 ? "" : productVariant.RecurringInterval.ToString(), Localization.GetString(productVariant.RecurringIntervalType.ToString(), Global.FilePaths.LocalRecurringIntervalTypeResourceFile));
                dataRow["Quantity"] = salesOrderDetail.Quantity;

                // In IncludingTax mode both the net and the taxed amounts go to FormatCurrency; in
                // any other mode only the net amount does.
                dataRow["DisplayAmount"] = Configuration.GeneralPriceDisplayMode == (int)PriceDisplayMode.IncludingTax ? CurrencyController.Instance.FormatCurrency(PortalId, salesOrderDetail.CombinedTotalAmount, salesOrderDetail.CombinedTotalAmountWithTax) : (CurrencyController.Instance.FormatCurrency(PortalId, salesOrderDetail.CombinedTotalAmount));

                dt.Rows.Add(dataRow);
            }

            #endregion

            // Binding happens once, after every row has been added.
            SalesOrderDetailGridView.DataSource = dt;
            SalesOrderDetailGridView.DataBind();

            #region dynamicform & price

            // Cleared first so that an order without a form result shows nothing instead of text
            // left from an earlier binding.
            CheckoutDynamicFormResultLiteral.Text = "";
            if (salesOrderSet.DynamicFormResult != null)
            {
                var dynamicFormResult = "";
                foreach (var element in salesOrderSet.DynamicFormResult.Descendants("DynamicFormEntryValue"))
                {
                    // Same key stripping as for line-level form results, so identical key formats
                    // render the same way.
                    var key = element.Attribute("key").Value.Replace("DynamicFormEntryValueKey_", "").Replace("_Label", "")
                        .Replace("_Comment", "").Replace("_Value", "").Replace("_EnumerationValue", "").Replace("_BooleanOption", "");

                    dynamicFormResult = dynamicFormResult + "<div class='dynamic-form-value-key'>" + HttpUtility.HtmlEncode(key) + "</div>";

                    foreach (var value in element.GetValues())
                    {
                        dynamicFormResult = dynamicFormResult + "<div class='dynamic-form-value'>" + HttpUtility.HtmlEncode(value) + "</div>";
                    }
                }
                CheckoutDynamicFormResultLiteral.Text = dynamicFormResult; ;
            }

            TotalSalesOrderDetailDiscountLabel.Text = CurrencyController.Instance.FormatCurrency(PortalId, salesOrderSet.TotalSalesOrderDetailDiscountAmount);

            // Subtotal, shipping and handling follow the same rule as line amounts: both the net
            // and taxed values in IncludingTax mode, net only otherwise.
            SubTotalLabel.Text = Configuration.GeneralPriceDisplayMode == (int)PriceDisplayMode.IncludingTax ? CurrencyController.Instance.FormatCurrency(PortalId, salesOrderSet.SubTotalAmount, salesOrderSet.SubTotalAmountWithTax) : (CurrencyController.Instance.FormatCurrency(PortalId, salesOrderSet.SubTotalAmount));
            ShippingLabel.Text = Configuration.GeneralPriceDisplayMode == (int)PriceDisplayMode.IncludingTax ? CurrencyController.Instance.FormatCurrency(PortalId, salesOrderSet.TotalShippingAmount, salesOrderSet.TotalShippingAmountWithTax) : (CurrencyController.Instance.FormatCurrency(PortalId, salesOrderSet.TotalShippingAmount));
            HandlingLabel.Text = Configuration.GeneralPriceDisplayMode == (int)PriceDisplayMode.IncludingTax ? CurrencyController.Instance.FormatCurrency(PortalId, salesOrderSet.TotalHandlingAmount, salesOrderSet.TotalHandlingAmountWithTax) : (CurrencyController.Instance.FormatCurrency(PortalId, salesOrderSet.TotalHandlingAmount));

            TaxesLabel.Text = CurrencyController.Instance.FormatCurrency(PortalId, salesOrderSet.TotalTaxAmount);
            TotalDiscountLabel.Text = CurrencyController.Instance.FormatCurrency(PortalId, salesOrderSet.TotalSavingsAmount);
            // The discount panel shows only when TotalSavingsAmount is below zero, so savings are
            // expected as negative amounts.
            TotalDiscountPanel.Visible = salesOrderSet.TotalSavingsAmount < 0;
            TotalLabel.Text = CurrencyController.Instance.FormatCurrency(PortalId, salesOrderSet.TotalAmount);
            // Payments are the recorded TotalPaymentReceived plus every amount in salesPayments,
            // shown negated; with a total of 100, 20 received and 30 pending, the payment label
            // shows -50.
            TotalPaymentLabel.Text = CurrencyController.Instance.FormatCurrency(PortalId, -1 * (salesOrderSet.TotalPaymentReceived + salesPayments.Sum(x => x.Amount)));
            // The balance adds that negated sum to the total: 100 + -50 gives 50 due.
            BalanceDueLabel.Text = CurrencyController.Instance.FormatCurrency(PortalId, salesOrderSet.TotalAmount + -1 * (salesOrderSet.TotalPaymentReceived + salesPayments.Sum(x => x.Amount)));

            // The panel needs both reward flags on; the qualified points text is set either way.
            RewardsPointQualifiedPanel.Visible = Configuration.RewardsPointActive && Configuration.RewardsPointRewardOrderActive;
            RewardsPointQualifiedLabel.Text = salesOrderSet.RewardsPointsQualified.ToString();

            #endregion
        }

        /// <summary>
        /// Copies every billing field to shipping; the shipping subdivision list is rebuilt for the
        /// billing country before its selection is copied, so the billing value exists among the
        /// items.
        /// </summary>
        private void SameAsBilling()
        {
            ShippingFirstNameTextBox.Text = BillingFirstNameTextBox.Text;
            ShippingLastNameTextBox.Text = BillingLastNameTextBox.Text;
            ShippingCompanyTextBox.Text = BillingCompanyTextBox.Text;
            ShippingStreetTextBox.Text = BillingStreetTextBox.Text;
            ShippingCityTextBox.Text = BillingCityTextBox.Text;

            var subdivisions = Subdivision.GetActiveSubdivisionsByCountryCode(BillingCountryDropDownList.SelectedValue);
            var regionList = listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + ":" + BillingCountryDropDownList.SelectedValue);
            // Each subdivision whose IsoCode matches a Region list entry's Value takes that
            // entry's Text as AlternateName; unmatched ones keep their own.
            subdivisions.ForEach(x => x.AlternateName = regionList.Any(y => y.Value == x.IsoCode) ? regionList.First(y => y.Value == x.IsoCode).Text : x.AlternateName);
            // Sorting is by Name, while the item text shown is the localized AlternateName.
            subdivisions = subdivisions.OrderBy(x => x.Name).ToList();
            ShippingSubdivisionDropDownList.Items.Clear();
            // The empty-valued "not applicable" item is offered only when a subdivision is not
            // required.
            if (!Configuration.GeneralProfileSubdivisionRequired)
                ShippingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(Global.LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), ""));
            subdivisions.ForEach(x => ShippingSubdivisionDropDownList.Items.Add(new ListItem(ContentLocale.GetValue(x.AlternateName), x.IsoCode)));

            ShippingSubdivisionDropDownList.SelectedValue = BillingSubdivisionDropDownList.SelectedValue;

            ShippingPostalCodeTextBox.Text = BillingPostalCodeTextBox.Text;
            // Copies whether the postal code is required, since the billing handler sets that from
            // the country.
            ShippingPostalCodeRequiredFieldValidator.Enabled = BillingPostalCodeRequiredFieldValidator.Enabled;

            ShippingCountryDropDownList.SelectedValue = BillingCountryDropDownList.SelectedValue;
            ShippingPhoneTextBox.Text = BillingPhoneTextBox.Text;
            ShippingEmailTextBox.Text = BillingEmailTextBox.Text;
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Runs when the billing country changes and repeats the subdivision rebuild for the
        /// billing list.
        /// </summary>
        protected void BillingCountryDropDownList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The postal code is required only for countries with a postal code system.
            var country = Country.GetCountryByIsoAlpha2Code(BillingCountryDropDownList.SelectedValue);
            BillingPostalCodeRequiredFieldValidator.Enabled = country.HasPostalCodeSystem;

            var subdivisions = Subdivision.GetActiveSubdivisionsByCountryCode(BillingCountryDropDownList.SelectedValue);
            var regionList = listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + ":" + BillingCountryDropDownList.SelectedValue);
            subdivisions.ForEach(x => x.AlternateName = regionList.Any(y => y.Value == x.IsoCode) ? regionList.First(y => y.Value == x.IsoCode).Text : x.AlternateName);
            subdivisions = subdivisions.OrderBy(x => x.Name).ToList();
            BillingSubdivisionDropDownList.Items.Clear();
            if (!Configuration.GeneralProfileSubdivisionRequired)
                BillingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(Global.LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), ""));
            subdivisions.ForEach(x => BillingSubdivisionDropDownList.Items.Add(new ListItem(ContentLocale.GetValue(x.AlternateName), x.IsoCode)));

            // Shipping is overwritten only when the same-as-billing box is checked, and
            // BindShippingMethodForm is called after the copied address is in place.
            if (SameAsBillingCheckBox.Checked)
            {
                SameAsBilling();
                BindShippingMethodForm();
            }
        }

        #endregion
    }
}
