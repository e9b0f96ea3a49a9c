/*
 * Builds the checkout order summary and keeps the billing and shipping address fields in step.
 * BindSalesOrder turns each top-level sales order detail into one row of a DataTable and binds it
 * to the grid. Form answers and bundled child items are rendered as encoded HTML definition-list
 * fragments, and the totals, payment and balance labels are filled in. When the billing country
 * changes, its subdivision list is rebuilt. If same-as-billing is checked, the billing values are
 * then copied to shipping, which needs the shipping subdivision list rebuilt before its selection
 * is set.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using DotNetNuke;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.WebControls;
using Globalization = System.Globalization;
using DotNetNuke.Security.Roles;
using DotNetNuke.Services.Mail;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Globalization;
using Fenrotor.Dnn;
using Fenrotor.Data.Dnn;
using Fenrotor.Xml.Linq;
using Web = System.Web;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard19
{

    public partial class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// Reads the class's salesOrder and salesPayments and writes to the grid, literal and
        /// labels, so those fields must be loaded before it is called.
        /// </summary>
        void BindSalesOrder()
        {
            // Columns without a type hold strings. Only ImageWidth (Unit) and Quantity (int) are
            // typed, and cells left unset stay DBNull.
            DataTable data = new DataTable();
            data.Columns.Add("SalesOrderDetailID");
            data.Columns.Add("ImageWidth", typeof(System.Web.UI.WebControls.Unit));
            data.Columns.Add("ImageUrl");
            data.Columns.Add("ImageAlternateText");
            data.Columns.Add("Quantity", typeof(int));
            data.Columns.Add("ImageVisible");
            data.Columns.Add("ProductName");
            data.Columns.Add("ProductUrl");
            data.Columns.Add("DynamicFormResult");
            data.Columns.Add("Price");
            data.Columns.Add("BundledItems");
            data.Columns.Add("TotalAmount");

            ProductController productController = new ProductController();

            // Only details with no parent become rows. Their children appear inside the parent's
            // BundledItems cell instead of as rows of their own.
            foreach (SalesOrderDetail salesOrderDetail in salesOrder.SalesOrderDetails.Where(x => x.SalesOrderDetailParentID == null).ToList())
            {
                ProductVariant productVariant = new ProductVariantController().GetProductVariant(salesOrderDetail.ProductVariantID);

                DataRow row = data.NewRow();
                row["SalesOrderDetailID"] = salesOrderDetail.SalesOrderDetailID;

                Product product = productController.GetProduct(productVariant.ProductID);
                if (product.Published == true)
                {
                    // Each query value joins an ID with a readable name through
                    // Util.OptimizeQueryValue. The product falls back from UrlName to Name when
                    // UrlName is empty, and both values are URL-encoded.
                    string[] parameters = { Global.QueryStringKeys.ProductID + "=" + System.Web.HttpContext.Current.Server.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(), (string.IsNullOrEmpty(product.UrlName.GetValue()) ? product.Name.GetValue() : product.UrlName.GetValue()))), Global.QueryStringKeys.ProductVariantID + "=" + System.Web.HttpContext.Current.Server.UrlEncode(Util.OptimizeQueryValue(productVariant.ProductVariantID.ToString(), productVariant.GetLocalizedUrlNameOrDefault())) };
                    // An empty ProductDetailUrl uses the portal's localized default ProductDetail
                    // tab. Otherwise the value is parsed with int.Parse as a tab ID, so a
                    // non-numeric value throws FormatException.
                    row["ProductUrl"] = DotNetNuke.Common.Globals.NavigateURL((string.IsNullOrEmpty(product.ProductDetailUrl) ? Global.GetLocalizedDefaultModuleTabID(this.PortalId, Global.ModuleDefinitionNames.ProductDetail, true) : Util.GetLocalizedTabID(int.Parse(product.ProductDetailUrl), this.PortalId)), null, parameters);
                }

                // A gallery on the variant takes priority, and the product's default detail
                // gallery is used only when the variant has none.
                Gallery gallery = new GalleryController().GetDefaultGalleryByProductVariant(salesOrderDetail.ProductVariantID, GalleryFormatType.Detail);

                if (gallery == null)
                {
                    gallery = new GalleryController().GetDefaultGalleryByProduct(product.ProductID, GalleryFormatType.Detail);
                }

                // The thumbnail width is set on every row, even rows whose image is hidden.
                row["ImageWidth"] = System.Web.UI.WebControls.Unit.Pixel(Configuration.GalleryProductsThumbnailWidth);

                if (gallery != null)
                {
                    // The image is served through MediaHandler.ashx, with the portal ID and the
                    // gallery's media file name as query values.
                    row["ImageUrl"] = "MediaHandler.ashx?PortalID=" + this.PortalId + "&FileName=" + gallery.MediaFile.GetValue();
                    row["ImageAlternateText"] = gallery.AlternateText.GetValue();
                    row["ImageVisible"] = gallery != null;
                }
                else
                {
                    row["ImageVisible"] = false;
                }

                // Joins product and variant names, for example "Shirt" and "Red" give "Shirt -
                // Red". An empty variant name gives just "Shirt".
                row["ProductName"] = productVariant.Product.Name.GetValue() + (string.IsNullOrEmpty(productVariant.Name.GetValue()) ? "" : " - " + productVariant.Name.GetValue());

                if (salesOrderDetail.DynamicFormResult != null)
                {
                    String dynamicFormValues = "";
                    foreach (XElement element in salesOrderDetail.DynamicFormResult.Descendants("field"))
                    {
                        // Each field needs an id attribute, or Value is read on null. Underscores
                        // become spaces and control-type words are stripped, so
                        // "Gift_MessageTextBox" becomes "Gift Message". CheckBoxList and
                        // RadioButtonList are removed before CheckBox and RadioButton so no stray
                        // "List" is left behind.
                        String name = element.Attribute("id").Value.Replace("_", " ").Replace("DropDownList", "").Replace("TextBox", "").Replace("CheckBoxList", "").Replace("CheckBox", "").Replace("RadioButtonList", "").Replace("RadioButton", "").Replace("DatePicker", "");
                        // The field name goes in dt and each of its values in its own dd, all
                        // HTML-encoded because the result is stored as markup.
                        dynamicFormValues += "<dt>" + System.Web.HttpUtility.HtmlEncode(name) + "</dt>";
                        foreach (String value in element.GetValues())
                        {
                            dynamicFormValues += "<dd>" + System.Web.HttpUtility.HtmlEncode(value) + "</dd>";
                        }
                    }
                    row["DynamicFormResult"] = dynamicFormValues;
                }

                // Each bundled child adds a dt with its product and variant name and a dd with its
                // PartQuantity.
                if (salesOrderDetail.SalesOrderDetails.Count > 0)
                {
                    String bundledItemNames = "";

                    foreach (SalesOrderDetail bundledSalesOrderDetail in salesOrderDetail.SalesOrderDetails)
                    {
                        bundledItemNames += "<dt>" + System.Web.HttpUtility.HtmlEncode(bundledSalesOrderDetail.ProductName.GetValue() + (string.IsNullOrEmpty(bundledSalesOrderDetail.ProductVariantName.GetValue()) ? "" : " - " + bundledSalesOrderDetail.ProductVariantName.GetValue())) + "</dt>";
                        bundledItemNames += "<dd>" + System.Web.HttpUtility.HtmlEncode(bundledSalesOrderDetail.PartQuantity) + "</dd>";
                    }

                    row["BundledItems"] = bundledItemNames;
                }

                // Price shows CombinedPrice formatted in the portal's currency, and the recurring
                // suffix below may be appended to it.
                row["Price"] = Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(this.PortalId, salesOrderDetail.CombinedPrice);

                if (productVariant.RecurringInterval > 0)
                {
                    // For an interval of 1, an empty string is passed as the count so only the
                    // localized interval type appears. For an interval of 3, the number 3 is
                    // passed along with the type name.
                    row["Price"] += String.Format(Localization.GetString(Global.LocalizedStrings.Format_RecurringInterval, Global.FilePaths.LocalSharedResourceFile),
                        (productVariant.RecurringInterval == 1) ? "" : (object)productVariant.RecurringInterval,
                        Localization.GetString(productVariant.RecurringIntervalType.ToString(), Global.FilePaths.LocalRecurringIntervalTypeResourceFile));
                }

                row["Quantity"] = salesOrderDetail.Quantity;
                // GeneralPriceDisplayMode 2 uses the overload taking both the pre-tax and with-tax
                // amounts. Any other mode formats only the pre-tax amount, and subtotal, shipping
                // and handling follow the same rule.
                row["TotalAmount"] = Configuration.GeneralPriceDisplayMode == 2 ? Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(this.PortalId, salesOrderDetail.CombinedTotalAmount, salesOrderDetail.CombinedTotalAmountWithTax) : Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(this.PortalId, salesOrderDetail.CombinedTotalAmount);

                data.Rows.Add(row);
            }

            SalesOrderDetailGridView.DataSource = data;
            SalesOrderDetailGridView.DataBind();
            // Cleared first so text from an earlier binding does not remain when the order has no
            // checkout form result.
            CheckoutDynamicFormResultLiteral.Text = "";
            if (salesOrder.DynamicFormResult != null)
            {
                String dynamicFormValues = "";
                // Same definition-list rendering as the per-line form results, applied to the
                // order-level form.
                foreach (XElement element in salesOrder.DynamicFormResult.Descendants("field"))
                {
                    String name = element.Attribute("id").Value.Replace("_", " ").Replace("DropDownList", "").Replace("TextBox", "").Replace("CheckBoxList", "").Replace("CheckBox", "").Replace("RadioButtonList", "").Replace("RadioButton", "").Replace("DatePicker", "");
                    dynamicFormValues += "<dt>" + System.Web.HttpUtility.HtmlEncode(name) + "</dt>";
                    foreach (String value in element.GetValues())
                    {
                        dynamicFormValues += "<dd>" + System.Web.HttpUtility.HtmlEncode(value) + "</dd>";
                    }
                }
                CheckoutDynamicFormResultLiteral.Text = dynamicFormValues;
            }

            TotalSalesOrderDetailDiscountLabel.Text = Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(this.PortalId, salesOrder.TotalSalesOrderDetailDiscountAmount);
            SubTotalLabel.Text = Configuration.GeneralPriceDisplayMode == 2 ? Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(this.PortalId, salesOrder.SubTotalAmount, salesOrder.SubTotalAmountWithTax) : Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(this.PortalId, salesOrder.SubTotalAmount);
            ShippingLabel.Text = Configuration.GeneralPriceDisplayMode == 2 ? Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(this.PortalId, salesOrder.TotalShippingAmount, salesOrder.TotalShippingAmountWithTax) : Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(this.PortalId, salesOrder.TotalShippingAmount);
            HandlingLabel.Text = Configuration.GeneralPriceDisplayMode == 2 ? Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(this.PortalId, salesOrder.TotalHandlingAmount, salesOrder.TotalHandlingAmountWithTax) : Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(this.PortalId, salesOrder.TotalHandlingAmount);
            TaxesLabel.Text = Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(this.PortalId, salesOrder.TotalTaxAmount);
            TotalDiscountLabel.Text = Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(this.PortalId, salesOrder.TotalSavingsAmount);
            // Savings are stored as a negative amount, so the panel appears only when something
            // was actually saved.
            TotalDiscountPanel.Visible = salesOrder.TotalSavingsAmount < 0;
            TotalLabel.Text = Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(this.PortalId, salesOrder.TotalAmount);

            // Payments already received plus the amounts in salesPayments, negated. For example, a
            // total of 100 with 30 received and 20 in salesPayments gives a contribution of -50
            // and a balance due of 50.
            var totalAmountContribution = -1 * (salesOrder.TotalPaymentReceived + salesPayments.Sum(x => x.Amount));
            TotalPaymentLabel.Text = Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(this.PortalId, totalAmountContribution);
            BalanceDueLabel.Text = Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(this.PortalId, salesOrder.TotalAmount + totalAmountContribution);

            // Both the rewards-point feature and its per-order rewards must be active for the
            // panel to show.
            RewardsPointQualifiedPanel.Visible = Configuration.RewardsPointActive && Configuration.RewardsPointRewardOrderActive;
            RewardsPointQualifiedLabel.Text = salesOrder.RewardsPointsQualified.ToString();
        }

        /// <summary>
        /// Rebuilds the shipping subdivision list from the billing country before copying the
        /// selection, because setting SelectedValue to an item not in the list makes the
        /// DropDownList throw.
        /// </summary>
        void CopyBillingToShipping()
        {
            ShippingFirstNameTextBox.Text = BillingFirstNameTextBox.Text;
            ShippingLastNameTextBox.Text = BillingLastNameTextBox.Text;
            ShippingCompanyTextBox.Text = BillingCompanyTextBox.Text;
            ShippingStreetTextBox.Text = BillingStreetTextBox.Text;
            ShippingCityTextBox.Text = BillingCityTextBox.Text;
            List<Subdivision> regions = Subdivision.GetActiveSubdivisionsByCountryCode(BillingCountryDropDownList.SelectedValue);
            var regionList = listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + "." + BillingCountryDropDownList.SelectedValue);
            regions = regions.Select(region =>
            {
                // SingleOrDefault throws if two region list entries share the same code. A code
                // with no entry gives null.
                var entry = regionList.SingleOrDefault(x => x.Value == region.Code);
                // Uses the localized list text when an entry exists and yields a value, and
                // otherwise the subdivision's own name.
                Fenrotor.Globalization.Subdivision subdivision = new Fenrotor.Globalization.Subdivision() { Code = region.Code, Name = region.Name, OptionName = ((entry == null ? null : Fenrotor.Data.Dnn.ContentLocale.GetValue(entry.Text)) ?? region.Name) };
                subdivision.AssignCountry();
                return subdivision;
            }).ToList();
            // Sorted by the displayed name, not by code, so the order can change with the
            // language.
            regions = regions.OrderBy(x => x.OptionName).ToList();
            ShippingSubdivisionDropDownList.Items.Clear();
            // When a subdivision is not required, a "not applicable" option with an empty value is
            // placed first, so a billing selection of "" can still be matched.
            if (!Configuration.GeneralProfileSubdivisionRequired)
            {
                ShippingSubdivisionDropDownList.Items.Add(new System.Web.UI.WebControls.ListItem(Localization.GetString(Global.LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), ""));
            }
            regions.ForEach(region => ShippingSubdivisionDropDownList.Items.Add(new System.Web.UI.WebControls.ListItem(region.OptionName, region.Code)));
            ShippingSubdivisionDropDownList.SelectedValue = BillingSubdivisionDropDownList.SelectedValue;
            ShippingPostalCodeTextBox.Text = BillingPostalCodeTextBox.Text;
            // Mirrors the billing validator, whose state the country handler sets from the
            // country's postal code system.
            ShippingPostalCodeRequiredFieldValidator.Enabled = BillingPostalCodeRequiredFieldValidator.Enabled;
            // Set after the subdivisions, and the shipping country list must contain the billing
            // country's value.
            ShippingCountryDropDownList.SelectedValue = BillingCountryDropDownList.SelectedValue;
            ShippingPhoneTextBox.Text = BillingPhoneTextBox.Text;
            ShippingEmailTextBox.Text = BillingEmailTextBox.Text;
        }
        /// <summary>
        /// Runs on a billing country change, updating postal code validation and the subdivision
        /// options for the new country.
        /// </summary>
        protected void BillingCountryDropDownList_SelectedIndexChanged(object sender, EventArgs e)
        {
            Country country = Country.GetCountryByIsoAlpha2Code(BillingCountryDropDownList.SelectedValue);
            // Countries without a postal code system turn off the required-postal-code check.
            BillingPostalCodeRequiredFieldValidator.Enabled = country.HasPostalCodeSystem;
            List<Subdivision> regions = Subdivision.GetActiveSubdivisionsByCountryCode(BillingCountryDropDownList.SelectedValue);
            var regionList = listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + "." + BillingCountryDropDownList.SelectedValue);
            regions = regions.Select(region =>
            {
                var entry = regionList.SingleOrDefault(x => x.Value == region.Code);
                Fenrotor.Globalization.Subdivision subdivision = new Fenrotor.Globalization.Subdivision() { Code = region.Code, Name = region.Name, OptionName = (entry == null ? null : Fenrotor.Data.Dnn.ContentLocale.GetValue(entry.Text)) ?? region.Name };
                subdivision.AssignCountry();
                return subdivision;
            }).ToList();
            regions = regions.OrderBy(x => x.OptionName).ToList();
            // Old options are cleared so entries from the previous country do not remain, and any
            // earlier selection is lost.
            BillingSubdivisionDropDownList.Items.Clear();
            if (!Configuration.GeneralProfileSubdivisionRequired)
            {
                BillingSubdivisionDropDownList.Items.Add(new System.Web.UI.WebControls.ListItem(Localization.GetString(Global.LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), ""));
            }
            regions.ForEach(region => BillingSubdivisionDropDownList.Items.Add(new System.Web.UI.WebControls.ListItem(region.OptionName, region.Code)));
            // Copies only when shipping mirrors billing. The address is copied first, so shipping
            // takes the new country and the freshly rebuilt subdivision list, and then
            // CopyBillingToShippingMethods runs.
            if (SameAsBillingCheckBox.Checked)
            {
                CopyBillingToShipping();
                CopyBillingToShippingMethods();
            }
        }
    }
}
