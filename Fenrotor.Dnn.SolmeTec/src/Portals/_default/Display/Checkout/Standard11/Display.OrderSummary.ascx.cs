/*
 * Builds the checkout page's order summary and keeps the shipping address fields in step with the
 * billing address. PopulateSalesOrderDetailGridView turns each order line into a row of an
 * in-memory table bound to the grid, then fills the order-level labels from the salesOrder field.
 * The country dropdown handlers rebuild subdivision lists, renaming entries from the region list
 * in listController, and switch the postal code validators. When shipping matches billing,
 * ProcessSameAsBilling copies the billing controls into the shipping controls; the billing country
 * handler then calls UpdateSalesOrder, and the shipping country handler calls it on every change.
 */
using System;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Linq;

using DotNetNuke.Common;
using DotNetNuke.Common.Lists;
using DotNetNuke.Services.Localization;

using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;
using Fenrotor.Globalization;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard11
{
    public partial class Display : StorefrontPortalModuleBase
    {
        #region Private Methods

        /// <summary>
        /// Every cell is filled with an already formatted string, some of them HTML fragments with
        /// &lt;br /&gt; separators, so the grid only has to bind columns. Order totals are written
        /// to labels after the grid is bound.
        /// </summary>
        private void PopulateSalesOrderDetailGridView()
        {
            System.Data.DataTable table = new System.Data.DataTable();

            // Only this column is typed; the others use the DataTable default of string, so
            // Quantity is stored as text.
            table.Columns.Add("SalesOrderDetailID", typeof(int));
            table.Columns.Add("ProductDetailUrl");
            table.Columns.Add("ProductName");
            table.Columns.Add("SalesOrderDetailDescription");
            table.Columns.Add("Quantity");
            table.Columns.Add("CombinedPrice");
            table.Columns.Add("CombinedTotalAmount");

            ProductController productController = new ProductController();
            // Lines with zero or negative quantity get no row, so they never appear in the
            // summary.
            foreach (SalesOrderDetail salesOrderDetail in this.salesOrder.SalesOrderDetails.Where(c => c.Quantity > 0))
            {
                ProductVariant productVariant = new ProductVariantController().GetProductVariant(salesOrderDetail.ProductVariantID);

                System.Data.DataRow row = table.NewRow();

                row["SalesOrderDetailID"] = salesOrderDetail.SalesOrderDetailID;

                Product product = productController.GetProduct(productVariant.ProductID);
                // An unpublished product leaves ProductDetailUrl as DBNull, so the grid template
                // has to cope with a row that has no link.
                if (product.Published)
                {
                    // Each ID is passed through Util.OptimizeQueryValue together with a localized
                    // name, the product's UrlName when it is non-empty and its Name otherwise,
                    // then URL-encoded.
                    var parameters = new string[] { Global.QueryStringKeys.ProductID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(product.UrlName)) ? ContentLocale.GetValue(product.Name) : ContentLocale.GetValue(product.UrlName))), Global.QueryStringKeys.ProductVariantID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(productVariant.ProductVariantID.ToString(), productVariant.GetLocalizedUrlNameOrDefault())) };
                    // An empty ProductDetailUrl falls back to the default localized ProductDetail
                    // module tab; otherwise the field must hold a numeric tab ID, because
                    // int.Parse throws a FormatException on anything else.
                    row["ProductDetailUrl"] = Globals.NavigateURL(string.IsNullOrEmpty(product.ProductDetailUrl) ? Global.GetLocalizedDefaultModuleTabID(this.PortalId, Global.ModuleDefinitionNames.ProductDetail, true) : Util.GetLocalizedTabID(int.Parse(product.ProductDetailUrl), this.PortalId), "", parameters);
                }

                // A product "Shirt" with variant "Large" gives "Shirt<br />Large"; an empty
                // localized variant name gives just "Shirt".
                row["ProductName"] = ContentLocale.GetValue(productVariant.Product.Name) + (string.IsNullOrEmpty(ContentLocale.GetValue(productVariant.Name)) ? "" : "<br />" + ContentLocale.GetValue(productVariant.Name));

                if (salesOrderDetail.DynamicFormResult != null)
                {
                    // Each Row element yields a Title and TextBox pair; the explicit string casts
                    // give null when either element is missing.
                    var packageDynamicForms = from e in salesOrderDetail.DynamicFormResult.Descendants("Row") select new { Name = (string)e.Element("Title"), Value = (string)e.Element("TextBox") };

                    var result = "";
                    foreach (var dynamicForm in packageDynamicForms)
                    {
                        // The break goes only between entries, so the text neither starts nor ends
                        // with one.
                        if (result != "") result += "<br />";
                        // Only all-lowercase and all-uppercase strong and b tags are removed;
                        // mixed-case tags such as <Strong> remain.
                        var name = dynamicForm.Name.Replace("<strong>", "").Replace("</strong>", "").Replace("<STRONG>", "").Replace("</STRONG>", "").Replace("<b>", "").Replace("</b>", "").Replace("<B>", "").Replace("</B>", "");
                        result += name + ": ";
                        // A 45-character value shows its first 30 characters, HTML-encoded,
                        // followed by "..". A 30-character value is shown in full.
                        if (dynamicForm.Value.Length > 30)
                        {
                            result += Server.HtmlEncode(dynamicForm.Value.Substring(0, 30)) + "..";
                        }
                        else
                        {
                            result += Server.HtmlEncode(dynamicForm.Value);
                        }
                    }
                    row["SalesOrderDetailDescription"] = result;
                }

                row["CombinedPrice"] = CurrencyController.Instance.FormatCurrency(this.PortalId, salesOrderDetail.CombinedPrice);
                // A recurring variant gets the interval text appended to its price. The first
                // format argument is blank for an interval of 1 and the number otherwise, so an
                // interval of 3 passes "3" along with the localized name of the interval type.
                if (productVariant.RecurringInterval > 0)
                {
                    row["CombinedPrice"] = row["CombinedPrice"] + string.Format(Localization.GetString(Global.LocalizedStrings.Format_RecurringInterval, Global.FilePaths.LocalSharedResourceFile), productVariant.RecurringInterval == 1 ? "" : productVariant.RecurringInterval.ToString(), Localization.GetString(productVariant.RecurringIntervalType.ToString(), Global.FilePaths.LocalRecurringIntervalTypeResourceFile));
                }

                row["Quantity"] = salesOrderDetail.Quantity;
                // In IncludeTax mode the formatter receives both the net amount and the amount
                // with tax; in every other mode it receives only the net amount.
                row["CombinedTotalAmount"] = Configuration.GeneralPriceDisplayMode == PriceDisplayMode.IncludeTax ? CurrencyController.Instance.FormatCurrency(this.PortalId, salesOrderDetail.CombinedTotalAmount, salesOrderDetail.CombinedTotalAmountWithTax) : CurrencyController.Instance.FormatCurrency(this.PortalId, salesOrderDetail.CombinedTotalAmount);

                table.Rows.Add(row);
            }

            this.SalesOrderDetailGridView.DataSource = table;
            this.SalesOrderDetailGridView.DataBind();

            // Cleared first so an order without a form result shows nothing rather than text from
            // an earlier binding.
            this.CheckoutDynamicFormResultLabel.Text = "";
            if (this.salesOrder.DynamicFormResult != null)
            {
                // The order-level form result is formatted by the same rules as the per-line
                // descriptions above.
                var packageDynamicForms = from e in this.salesOrder.DynamicFormResult.Descendants("Row") select new { Name = (string)e.Element("Title"), Value = (string)e.Element("TextBox") };

                var result = "";
                foreach (var packageDynamicForm in packageDynamicForms)
                {
                    if (result != "") result += "<br />";
                    var name = packageDynamicForm.Name.Replace("<strong>", "").Replace("</strong>", "").Replace("<STRONG>", "").Replace("</STRONG>", "").Replace("<b>", "").Replace("</b>", "").Replace("<B>", "").Replace("</B>", "");
                    result += name + ": ";
                    if (packageDynamicForm.Value.Length > 30)
                    {
                        result += Server.HtmlEncode(packageDynamicForm.Value.Substring(0, 30)) + "..";
                    }
                    else
                    {
                        result += Server.HtmlEncode(packageDynamicForm.Value);
                    }
                }
                this.CheckoutDynamicFormResultLabel.Text = result;
            }

            // Discount, taxes, savings and total are formatted with a single amount in every
            // display mode; only subtotal, shipping and handling change with
            // GeneralPriceDisplayMode.
            this.TotalSalesOrderDetailDiscountLabel.Text = CurrencyController.Instance.FormatCurrency(this.PortalId, this.salesOrder.TotalSalesOrderDetailDiscountAmount);
            this.SubTotalLabel.Text = Configuration.GeneralPriceDisplayMode == PriceDisplayMode.IncludeTax ? CurrencyController.Instance.FormatCurrency(this.PortalId, this.salesOrder.SubTotalAmount, this.salesOrder.SubTotalAmountWithTax) : CurrencyController.Instance.FormatCurrency(this.PortalId, this.salesOrder.SubTotalAmount);
            this.ShippingLabel.Text = Configuration.GeneralPriceDisplayMode == PriceDisplayMode.IncludeTax ? CurrencyController.Instance.FormatCurrency(this.PortalId, this.salesOrder.TotalShippingAmount, this.salesOrder.TotalShippingAmountWithTax) : CurrencyController.Instance.FormatCurrency(this.PortalId, this.salesOrder.TotalShippingAmount);
            this.HandlingLabel.Text = Configuration.GeneralPriceDisplayMode == PriceDisplayMode.IncludeTax ? CurrencyController.Instance.FormatCurrency(this.PortalId, this.salesOrder.TotalHandlingAmount, this.salesOrder.TotalHandlingAmountWithTax) : CurrencyController.Instance.FormatCurrency(this.PortalId, this.salesOrder.TotalHandlingAmount);
            this.TaxesLabel.Text = CurrencyController.Instance.FormatCurrency(this.PortalId, this.salesOrder.TotalTaxAmount);
            this.TotalDiscountLabel.Text = CurrencyController.Instance.FormatCurrency(this.PortalId, this.salesOrder.TotalSavingsAmount);
            this.TotalLabel.Text = CurrencyController.Instance.FormatCurrency(this.PortalId, this.salesOrder.TotalAmount);
        }

        /// <summary>
        /// The shipping subdivision list is rebuilt from the billing country before its
        /// SelectedValue is copied, so the billing selection is one of its items.
        /// </summary>
        private void ProcessSameAsBilling()
        {
            this.ShippingFirstNameTextBox.Text = this.BillingFirstNameTextBox.Text;
            this.ShippingLastNameTextBox.Text = this.BillingLastNameTextBox.Text;
            this.ShippingCompanyTextBox.Text = this.BillingCompanyTextBox.Text;
            this.ShippingStreetTextBox.Text = this.BillingStreetTextBox.Text;
            this.ShippingCityTextBox.Text = this.BillingCityTextBox.Text;

            var subdivisions = Subdivision.GetActiveSubdivisionsByCountryCode(this.BillingCountryDropDownList.SelectedValue);

            // Populate Region DropDown lists
            var regionList = this.listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + ":" + this.BillingCountryDropDownList.SelectedValue);
            subdivisions.ForEach(subdivision =>
            {
                // A subdivision whose RegionCode matches a region entry's Value takes that entry's
                // text as its name; one with no match keeps its original name.
                var entry = (from ListEntryInfo item in regionList where item.Value.ToString() == subdivision.RegionCode select item).FirstOrDefault();
                if (entry != null) subdivision.Name = entry.Text;
            });

            // Sorting happens after renaming, so the list is ordered by the names the user sees.
            subdivisions = subdivisions.OrderBy(x => x.Name).ToList();

            this.ShippingSubdivisionDropDownList.Items.Clear();
            subdivisions.ForEach(subdivision => this.ShippingSubdivisionDropDownList.Items.Add(new ListItem(subdivision.Name, subdivision.IsoCode)));
            this.ShippingSubdivisionDropDownList.SelectedValue = this.BillingSubdivisionDropDownList.SelectedValue;

            this.ShippingPostalCodeTextBox.Text = this.BillingPostalCodeTextBox.Text;
            // The validator state is copied rather than recomputed, so it follows whatever the
            // billing country handler last set.
            this.ShippingPostalCodeRequiredFieldValidator.Enabled = this.BillingPostalCodeRequiredFieldValidator.Enabled;

            // Set in code, so the shipping country handler does not run for this change.
            this.ShippingCountryDropDownList.SelectedValue = this.BillingCountryDropDownList.SelectedValue;
            this.ShippingPhoneTextBox.Text = this.BillingPhoneTextBox.Text;
            this.ShippingEmailTextBox.Text = this.BillingEmailTextBox.Text;
        }

        /// <summary>
        /// Hides both the address entry and the order placement panels, leaving the rest of the
        /// page visible.
        /// </summary>
        private void HideCheckout()
        {
            this.BillingAndShippingPanel.Visible = false;
            this.PlaceOrderPanel.Visible = false;
        }

        #endregion

        #region Protected Methods

        protected void BillingCountryDropDownList_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Update Country Visibilities.
            var country = Country.GetCountryByIsoAlpha2Code(this.BillingCountryDropDownList.SelectedValue);

            // A postal code is required only when the selected country has a postal code system.
            this.BillingPostalCodeRequiredFieldValidator.Enabled = country.HasPostalCodeSystem;

            {
                var subdivisions = Subdivision.GetActiveSubdivisionsByCountryCode(this.BillingCountryDropDownList.SelectedValue);

                // Populate Region DropDown lists
                var regionList = this.listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + ":" + this.BillingCountryDropDownList.SelectedValue);
                subdivisions.ForEach(subdivision =>
                {
                    var entry = (from ListEntryInfo item in regionList where item.Value.ToString() == subdivision.RegionCode select item).FirstOrDefault();
                    if (entry != null) subdivision.Name = entry.Text;
                });

                subdivisions = subdivisions.OrderBy(x => x.Name).ToList();

                // Cleared before refilling so entries from the previously selected country do not
                // remain.
                this.BillingSubdivisionDropDownList.Items.Clear();
                subdivisions.ForEach(subdivision => this.BillingSubdivisionDropDownList.Items.Add(new ListItem(subdivision.Name, subdivision.IsoCode)));
            }

            // When the addresses differ, a billing country change rebuilds only the billing
            // controls and does not call UpdateSalesOrder here.
            if (this.SameAsBillingCheckBox.Checked)
            {
                this.ProcessSameAsBilling();
                this.UpdateSalesOrder();
            }
        }

        protected void ShippingCountryDropDownList_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Update Country Visibilities.
            var country = Country.GetCountryByIsoAlpha2Code(this.ShippingCountryDropDownList.SelectedValue);

            this.ShippingPostalCodeRequiredFieldValidator.Enabled = country.HasPostalCodeSystem;

            {
                var subdivisions = Subdivision.GetActiveSubdivisionsByCountryCode(this.ShippingCountryDropDownList.SelectedValue);

                // Populate Region DropDown lists
                var regionList = this.listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + ":" + this.ShippingCountryDropDownList.SelectedValue);
                subdivisions.ForEach(subdivision =>
                {
                    var entry = (from ListEntryInfo item in regionList where item.Value.ToString() == subdivision.RegionCode select item).FirstOrDefault();
                    if (entry != null) subdivision.Name = entry.Text;
                });

                subdivisions = subdivisions.OrderBy(x => x.Name).ToList();

                this.ShippingSubdivisionDropDownList.Items.Clear();
                subdivisions.ForEach(subdivision => this.ShippingSubdivisionDropDownList.Items.Add(new ListItem(subdivision.Name, subdivision.IsoCode)));
            }

            // Runs on every shipping country change, after the shipping subdivision list has been
            // rebuilt.
            this.UpdateSalesOrder();
        }


        protected void SameAsBillingCheckBox_CheckedChanged(object sender, System.EventArgs e)
        {
            // Checking the box hides the shipping panel. ProcessSameAsBilling runs on both check
            // and uncheck, so unchecking leaves the shipping fields filled with the billing
            // values. This handler does not call UpdateSalesOrder.
            this.ShippingAddressDetailsViewPanel.Visible = !this.SameAsBillingCheckBox.Checked;
            this.ProcessSameAsBilling();
        }
        #endregion
    }
}
