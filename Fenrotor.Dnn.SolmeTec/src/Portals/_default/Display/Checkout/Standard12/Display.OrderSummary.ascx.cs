/*
 * Builds the checkout order summary and keeps the billing and shipping address inputs consistent
 * for one checkout display control. The order-level members all work on the shared salesOrder:
 * CalculateAll sends it, with salesPayments, through the cart calculation and saves it.
 * RefreshSalesOrderDetailGridView turns the same order into a grid of line items and a set of
 * total labels. The country and checkbox handlers rebuild the subdivision drop-downs for the
 * selected country. When shipping mirrors billing, they copy every billing field across, so the
 * shipping fields stay in step even while their panel is hidden.
 */
using System;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DotNetNuke.Common.Lists;
using DotNetNuke.Services.Localization;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;
using Fenrotor.Globalization;
using Global = Fenrotor.Business.Fenrotor.SolmeTec.Global;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard12
{
    public partial class Display : StorefrontPortalModuleBase
    {
        #region Methods

        /// <summary>
        /// Works by side effect and returns nothing; it mutates the shared salesOrder and
        /// salesPayments. The order of steps matters: the save must follow the calculation so the
        /// stored order holds the new amounts, and the cookie is refreshed last so it matches the
        /// saved order.
        /// </summary>
        private void CalculateAll()
        {
            // Calculate all sales information (subtotals, amounts, etc)
            CartController.Instance.CalculateAll(this.salesOrder, this.salesPayments, UserInfo, Request.UserHostAddress, this.PortalId);

            // Update sales order entity with data that was calculated.
            this.salesOrderController.Update(this.salesOrder);

            // Update the cart cookie to reflect updated numbers
            CartController.Instance.UpdateCartCookie(this.PortalId);
        }

        /// <summary>
        /// Fills a fresh DataTable with one row per top-level order line and binds it to the grid.
        /// Lines with a non-null ParentSalesOrderDetailID are skipped, so child lines never get
        /// rows of their own. It then writes the order-level form summary and the formatted totals
        /// into their labels.
        /// </summary>
        private void RefreshSalesOrderDetailGridView()
        {
            // Create data table
            var salesOrderDetailDataTable = new DataTable();

            // Add columns
            salesOrderDetailDataTable.Columns.Add(Global.DataTableColumnNames.SalesOrderDetailID, typeof(int));
            // Only the ID column is given a type; this and the following columns default to
            // string, so price, quantity and total are stored as already-formatted text.
            salesOrderDetailDataTable.Columns.Add(Global.DataTableColumnNames.SalesOrderDetailProductName);
            salesOrderDetailDataTable.Columns.Add(Global.DataTableColumnNames.SalesOrderDetailUrl);
            salesOrderDetailDataTable.Columns.Add(Global.DataTableColumnNames.SalesOrderDetailSku);
            salesOrderDetailDataTable.Columns.Add(Global.DataTableColumnNames.SalesOrderDetailPrice);
            salesOrderDetailDataTable.Columns.Add(Global.DataTableColumnNames.SalesOrderDetailQuantity);
            salesOrderDetailDataTable.Columns.Add(Global.DataTableColumnNames.SalesOrderDetailTotal);

            // Create controller objects
            var productController = new ProductController();

            // Iterate each sales order detail
            foreach (SalesOrderDetail salesOrderDetail in this.salesOrder.SalesOrderDetails.Where(item => item.ParentSalesOrderDetailID == null))
            {
                // Get product variant
                var productVariant = new ProductVariantController().GetProductVariant(salesOrderDetail.ProductVariantID);

                // Create sales order detail data row
                var salesOrderDetailDataRow = salesOrderDetailDataTable.NewRow();

                // Set sales order detail id
                salesOrderDetailDataRow[Global.DataTableColumnNames.SalesOrderDetailID] = salesOrderDetail.SalesOrderDetailID;

                // Get product
                var product = productController.GetProduct(productVariant.ProductID);

                // Validate product is published
                if (product.Published)
                {
                    // Set query string parameters
                    var queryStringParams = new[]
                    {
                        Global.QueryStringKeys.ProductID + "/" + Server.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(), string.IsNullOrEmpty(ContentLocale.GetValue(product.UrlName)) ? ContentLocale.GetValue(product.Name) : ContentLocale.GetValue(product.UrlName))),
                        Global.QueryStringKeys.ProductVariantID + "/" + Server.UrlEncode(Util.OptimizeQueryValue(productVariant.ProductVariantID.ToString(), productVariant.GetLocalizedUrlNameOrDefault()))
                    };

                    // Set sales order detail url
                    salesOrderDetailDataRow[Global.DataTableColumnNames.SalesOrderDetailUrl] = DotNetNuke.Common.Globals.NavigateURL(string.IsNullOrEmpty(product.ProductDetailUrl) ?
                        Global.GetLocalizedDefaultModuleTabID(this.PortalId, Global.ModuleDefinitionNames.ProductDetail, true) : Fenrotor.Dnn.Util.GetLocalizedTabID(Int32.Parse(product.ProductDetailUrl), this.PortalId), null, queryStringParams);
                }

                // Set product name
                salesOrderDetailDataRow[Global.DataTableColumnNames.SalesOrderDetailProductName] = ContentLocale.GetValue(productVariant.Product.Name) + (string.IsNullOrEmpty(ContentLocale.GetValue(productVariant.Name)) ? "" : " / " + ContentLocale.GetValue(productVariant.Name));

                // Set dynamic form result
                if (salesOrderDetail.DynamicFormResult != null)
                {
                    // Matches GroupedTextBoxResult elements at any depth under the result. A
                    // missing LabelText or Text child becomes an empty string, so an incomplete
                    // entry shows as a blank label or value instead of throwing. The query is lazy
                    // and runs in the foreach below.
                    var groupedTextBoxResults = salesOrderDetail.DynamicFormResult.Descendants("GroupedTextBoxResult").Select(x => new
                                       {
                                           Name = (x.Element("LabelText") == null ? "" : x.Element("LabelText").Value),
                                           Value = (x.Element("Text") == null ? "" : x.Element("Text").Value)
                                       });

                    // Accumulates one line of text for the whole form; it stays empty when the
                    // form has no matching elements.
                    var salesOrderResult = "";

                    foreach (var entryResult in groupedTextBoxResults)
                    {
                        // The separator goes only between entries, so "Note"/"Hi" and
                        // "Color"/"Red" give "Note: Hi, Color: Red".
                        if (salesOrderResult != "")
                        {
                            salesOrderResult += ", ";
                        }

                        // Label text is cleaned for inline display: colons and bold or break tags
                        // are removed, since ": " is appended after the name, and newlines become
                        // <br /> tags.
                        var name = entryResult.Name
                                        .Replace(":", "")
                                        .Replace("<strong>", "")
                                        .Replace("</strong>", "")
                                        .Replace("<b>", "")
                                        .Replace("</b>", "")
                                        .Replace("<br>", "")
                                        .Replace(Environment.NewLine, "<br />")
                                        .Replace("<br /><br>", "<br />");

                        salesOrderResult += name + ": ";

                        // Values longer than 30 characters are cut to their first 30 and marked
                        // with "..."; a 45-character value therefore shows 30 characters plus the
                        // ellipsis. Encoding happens after the cut, so an HTML entity is never
                        // split.
                        if (entryResult.Value.Length > 30)
                        {
                            salesOrderResult += HttpUtility.HtmlEncode(entryResult.Value.Substring(0, 30)) + "...";
                        }
                        else
                        {
                            salesOrderResult += HttpUtility.HtmlEncode(entryResult.Value);
                        }
                    }
                    
                    // The form summary is placed in the Sku column; without a form result that
                    // column is left unset (DBNull).
                    salesOrderDetailDataRow[Global.DataTableColumnNames.SalesOrderDetailSku] = salesOrderResult;
                }

                // Set price
                salesOrderDetailDataRow[Global.DataTableColumnNames.SalesOrderDetailPrice] = CurrencyController.Instance.FormatCurrency(this.PortalId, salesOrderDetail.CombinedPrice);

                // check if it's a subscription
                if (productVariant.RecurringInterval > 0)
                {
                    // Then display the subscription information
                    salesOrderDetailDataRow[Global.DataTableColumnNames.SalesOrderDetailPrice] = salesOrderDetailDataRow[Global.DataTableColumnNames.SalesOrderDetailPrice] + string.Format(Localization.GetString(Global.LocalizedStrings.Format_RecurringInterval, Global.FilePaths.LocalSharedResourceFile), (productVariant.RecurringInterval == 1 ? "" : (productVariant.RecurringInterval).ToString()), Localization.GetString(productVariant.RecurringIntervalType.ToString(), Global.FilePaths.LocalRecurringIntervalTypeResourceFile));
                }

                // Set quantity
                salesOrderDetailDataRow[Global.DataTableColumnNames.SalesOrderDetailQuantity] = salesOrderDetail.Quantity;

                // Set total
                salesOrderDetailDataRow[Global.DataTableColumnNames.SalesOrderDetailTotal] = Configuration.GeneralPriceDisplayMode == (int)PriceDisplayMode.IncludesTax ? CurrencyController.Instance.FormatCurrency(this.PortalId, salesOrderDetail.CombinedTotalAmount, salesOrderDetail.CombinedTotalAmountWithTax) : CurrencyController.Instance.FormatCurrency(this.PortalId, salesOrderDetail.CombinedTotalAmount);

                // Add the filled data row to the grid
                salesOrderDetailDataTable.Rows.Add(salesOrderDetailDataRow);
            }

            // Set datasource
            this.SalesOrderDetailGridView.DataSource = salesOrderDetailDataTable;
            // Binding happens before the labels are filled, so the grid shows the line rows even
            // if a later label step throws.
            this.SalesOrderDetailGridView.DataBind();

            // Clearing first keeps text from an earlier request from staying on the label when the
            // order has no form result.
            CheckoutDynamicFormResultLabel.Text = "";
            {
                {
                    // Uses the same formatting as the per-line form results above, applied to the
                    // order's own form.
                    if (salesOrder.DynamicFormResult != null)
                    {
                        // Missing LabelText or Text children again become empty strings.
                        var groupedTextBoxResults = salesOrder.DynamicFormResult.Descendants("GroupedTextBoxResult").Select(x => new
                        {
                            Name = (x.Element("LabelText") == null ? "" : x.Element("LabelText").Value),
                            Value = (x.Element("Text") == null ? "" : x.Element("Text").Value)
                        });

                        // Stays empty when no GroupedTextBoxResult elements exist, and the label
                        // then remains blank.
                        var salesOrderResult = "";

                        foreach (var entryResult in groupedTextBoxResults)
                        {
                            // Entries are comma-joined in document order, with no separator before
                            // the first one.
                            if (salesOrderResult != "")
                            {
                                salesOrderResult += ", ";
                            }

                            // The same cleaning as for line items: colons and bold or break tags
                            // are dropped, and newlines become <br /> tags.
                            var name = entryResult.Name
                                            .Replace(":", "")
                                            .Replace("<strong>", "")
                                            .Replace("</strong>", "")
                                            .Replace("<b>", "")
                                            .Replace("</b>", "")
                                            .Replace("<br>", "")
                                            .Replace(Environment.NewLine, "<br />")
                                            .Replace("<br /><br>","<br />");

                            salesOrderResult += name + ": ";

                            // Truncates at 30 characters with "..." appended, and encodes after
                            // cutting.
                            if (entryResult.Value.Length > 30)
                            {
                                salesOrderResult += HttpUtility.HtmlEncode(entryResult.Value.Substring(0, 30)) + "...";
                            }
                            else
                            {
                                salesOrderResult += HttpUtility.HtmlEncode(entryResult.Value);
                            }
                        }

                        // The label receives the combined form text only when the order carries a
                        // form result.
                        CheckoutDynamicFormResultLabel.Text = salesOrderResult;
                    }

                    // Discounts on individual lines, shown apart from the order-wide savings
                    // figure.
                    this.TotalSalesOrderDetailDiscountLabel.Text = CurrencyController.Instance.FormatCurrency(this.PortalId, this.salesOrder.TotalSalesOrderDetailDiscountAmount);
                    // In tax-inclusive display mode, both the net and the with-tax amounts go to
                    // the formatter; otherwise only the net amount is shown. The same rule is used
                    // for shipping and handling.
                    this.SubTotalLabel.Text = Configuration.GeneralPriceDisplayMode == (int)PriceDisplayMode.IncludesTax ? CurrencyController.Instance.FormatCurrency(this.PortalId, this.salesOrder.SubTotalAmount, this.salesOrder.SubTotalAmountWithTax) : CurrencyController.Instance.FormatCurrency(this.PortalId, this.salesOrder.SubTotalAmount);
                    this.ShippingLabel.Text = Configuration.GeneralPriceDisplayMode == (int)PriceDisplayMode.IncludesTax ? CurrencyController.Instance.FormatCurrency(this.PortalId, this.salesOrder.TotalShippingAmount, this.salesOrder.TotalShippingAmountWithTax) : CurrencyController.Instance.FormatCurrency(this.PortalId, this.salesOrder.TotalShippingAmount);
                    this.HandlingLabel.Text = Configuration.GeneralPriceDisplayMode == (int)PriceDisplayMode.IncludesTax ? CurrencyController.Instance.FormatCurrency(this.PortalId, this.salesOrder.TotalHandlingAmount, this.salesOrder.TotalHandlingAmountWithTax) : CurrencyController.Instance.FormatCurrency(this.PortalId, this.salesOrder.TotalHandlingAmount);
                    // Taxes, savings and the grand total are always shown as a single amount,
                    // whatever the display mode.
                    this.TaxesLabel.Text = CurrencyController.Instance.FormatCurrency(this.PortalId, this.salesOrder.TotalTaxAmount);
                    this.TotalDiscountLabel.Text = CurrencyController.Instance.FormatCurrency(this.PortalId, this.salesOrder.TotalSavingsAmount);
                    this.TotalLabel.Text = CurrencyController.Instance.FormatCurrency(this.PortalId, this.salesOrder.TotalAmount);
                }
            }
        }

        /// <summary>
        /// Copies every billing field into the matching shipping field. The shipping subdivision
        /// list is rebuilt for the billing country before its selection is set, because a list
        /// control rejects a selected value that is not among its items.
        /// </summary>
        private void SynchronizeShippingAddress()
        {
            this.ShippingFirstNameTextBox.Text = this.BillingFirstNameTextBox.Text;
            this.ShippingLastNameTextBox.Text = this.BillingLastNameTextBox.Text;
            this.ShippingCompanyTextBox.Text = this.BillingCompanyTextBox.Text;
            this.ShippingStreetTextBox.Text = this.BillingStreetTextBox.Text;
            this.ShippingCityTextBox.Text = this.BillingCityTextBox.Text;

            // Subdivisions come from the billing country's ISO alpha-2 code, the drop-down's
            // selected value.
            var subsList = Subdivision.GetActiveSubdivisionsByCountryCode(this.BillingCountryDropDownList.SelectedValue);

            // Region entries are looked up under the key "Country.<code>", so only that country's
            // entries are candidates for renaming.
            var regionList = this.listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + "." + this.BillingCountryDropDownList.SelectedValue);

            // Each subdivision takes the display text of the region list entry whose value has the
            // subdivision ID after its first dot, and keeps its own name when no entry matches. An
            // entry value with no dot matches nothing.
            subsList.ForEach(x => x.Name = (regionList.FirstOrDefault(y => y.Value.Split('.').ElementAtOrDefault(1) == x.Code) != null ? regionList.FirstOrDefault(y => y.Value.Split('.').ElementAtOrDefault(1) == x.Code).Text : x.Name));

            // Sorting follows the renaming, so the order matches the names the user sees.
            subsList = subsList.OrderBy(x => x.Name).ToList();

            this.ShippingSubdivisionDropDownList.Items.Clear();

            // When a subdivision is optional, an empty-valued "not applicable" entry is put first;
            // with an empty billing selection it is the entry that gets selected.
            if (!Configuration.GeneralProfileSubdivisionRequired)
            {
                this.ShippingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(Global.LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), ""));
            }

            // Each subdivision becomes a list item through its ToListItem conversion, in the
            // sorted order.
            subsList.ForEach(x => this.ShippingSubdivisionDropDownList.Items.Add(x.ToListItem()));

            // This works only because the list was just filled from the billing country, so the
            // billing value exists among its items.
            this.ShippingSubdivisionDropDownList.SelectedValue = this.BillingSubdivisionDropDownList.SelectedValue;

            this.ShippingPostalCodeTextBox.Text = this.BillingPostalCodeTextBox.Text;
            // Mirrors the billing postal-code requirement, which the billing country handler sets
            // from the country's postal code system.
            this.ShippingPostalCodeRequiredFieldValidator.Enabled = BillingPostalCodeRequiredFieldValidator.Enabled;
            // Country, phone and email are copied after the subdivision so every shipping field
            // ends up equal to its billing counterpart.
            this.ShippingCountryDropDownList.SelectedValue = this.BillingCountryDropDownList.SelectedValue;
            this.ShippingPhoneTextBox.Text = this.BillingPhoneTextBox.Text;
            this.ShippingEmailTextBox.Text = this.BillingEmailTextBox.Text;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Rebuilds the billing subdivision list for the newly chosen country. The postal code is
        /// required only if that country has a postal code system.
        /// </summary>
        protected void BillingCountryDropDownList_SelectedIndexChanged(object sender, EventArgs e)
        {
            var country = Country.GetCountryByIsoAlpha2Code(this.BillingCountryDropDownList.SelectedValue);

            // Countries without postal codes disable the validator, so an empty postal code
            // passes.
            this.BillingPostalCodeRequiredFieldValidator.Enabled = country.HasPostalCodeSystem;

            var subsList = Subdivision.GetActiveSubdivisionsByCountryCode(this.BillingCountryDropDownList.SelectedValue);

            var regionList = this.listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + "." + this.BillingCountryDropDownList.SelectedValue);

            // Region list text replaces subdivision names when an entry's second dot-separated
            // part equals the subdivision code, as described in SynchronizeShippingAddress.
            subsList.ForEach(x => x.Name = (regionList.FirstOrDefault(y => y.Value.Split('.').ElementAtOrDefault(1) == x.Code) != null ? regionList.FirstOrDefault(y => y.Value.Split('.').ElementAtOrDefault(1) == x.Code).Text : x.Name));

            subsList = subsList.OrderBy(x => x.Name).ToList();

            // Clearing first stops subdivisions of the previous country from staying in the list.
            this.BillingSubdivisionDropDownList.Items.Clear();

            // The empty-valued "not applicable" item is offered only when subdivisions are
            // optional.
            if (!Configuration.GeneralProfileSubdivisionRequired)
            {
                this.BillingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(Global.LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), ""));
            }

            subsList.ForEach(x => this.BillingSubdivisionDropDownList.Items.Add(x.ToListItem()));

            // While shipping mirrors billing, a billing country change is pushed through to the
            // shipping fields at once.
            if (this.SameAsBillingCheckBox.Checked)
            {
                // Synchronization runs before the shipping initialization, so that call sees the
                // billing values already copied across.
                this.SynchronizeShippingAddress();
                this.ShippingCountryAndSubdivisionInitialization();
            }
        }

        /// <summary>
        /// Does for the shipping side what the billing handler does: it sets the postal validator,
        /// rebuilds the subdivision list and then runs the shipping initialization.
        /// </summary>
        protected void ShippingCountryDropDownList_SelectedIndexChanged(object sender, EventArgs e)
        {
            var country = Country.GetCountryByIsoAlpha2Code(this.ShippingCountryDropDownList.SelectedValue);

            // The requirement follows the newly selected shipping country.
            this.ShippingPostalCodeRequiredFieldValidator.Enabled = country.HasPostalCodeSystem;

            var subsList = Subdivision.GetActiveSubdivisionsByCountryCode(this.ShippingCountryDropDownList.SelectedValue);

            var regionList = this.listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + "." + this.ShippingCountryDropDownList.SelectedValue);

            subsList.ForEach(x => x.Name = (regionList.FirstOrDefault(y => y.Value.Split('.').ElementAtOrDefault(1) == x.Code) != null ? regionList.FirstOrDefault(y => y.Value.Split('.').ElementAtOrDefault(1) == x.Code).Text : x.Name));

            subsList = subsList.OrderBy(x => x.Name).ToList();

            // Old subdivisions are cleared before the new country's list is added.
            this.ShippingSubdivisionDropDownList.Items.Clear();

            if (!Configuration.GeneralProfileSubdivisionRequired)
            {
                this.ShippingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(Global.LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), ""));
            }

            subsList.ForEach(x => this.ShippingSubdivisionDropDownList.Items.Add(x.ToListItem()));

            // Runs after the list is rebuilt, so it works against the new country's subdivisions.
            this.ShippingCountryAndSubdivisionInitialization();
        }

        /// <summary>
        /// Handles both checking and unchecking the box.
        /// </summary>
        protected void SameAsBillingCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Checking the box hides the shipping panel; the hidden fields still hold the copied
            // billing values.
            this.ShippingAddressDetailsViewPanel.Visible = !this.SameAsBillingCheckBox.Checked;
            // Synchronization also runs on uncheck, so the shipping form reappears pre-filled with
            // the billing address.
            this.SynchronizeShippingAddress();
        }

        #endregion

        /// <summary>
        /// Hides the address entry and order placement panels together, so neither can be used from
        /// this view.
        /// </summary>
        private void UnAuthorizeView()
        {
            BillingAndShippingPanel.Visible = false;
            PlaceOrderPanel.Visible = false;
        }

    }
}
