/*
 * Builds the order summary of a checkout display. PopulateSalesOrderDetails turns each shown sales
 * order line into a DataTable row with its link, thumbnail, name, booking dates, form answers,
 * parts and formatted prices, and binds that table to the grid. It then calls
 * PopulateSalesOrderSet, so the order-wide form answers and totals are refreshed each time the
 * lines are. Both methods read the class fields salesOrderSet and salesPayments, which must be
 * loaded before either runs. CopyBillingAddressToShippingAddress stands apart: it copies the
 * billing form into the shipping form and rebuilds the shipping region list for the billing
 * country.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Linq;
using DotNetNuke.Services.Localization;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;
using Fenrotor.Globalization;
using Fenrotor.Xml.Linq;
using DotNetNuke.Common;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard22
{
    public partial class Display : StorefrontPortalModuleBase
    {

        private void PopulateSalesOrderDetails()
        {
            // The column names are what the grid's templates bind to. Columns given no type
            // default to string, so values such as QuantityVisible and Quantity are stored as
            // text.
            DataTable dataTable = new DataTable();
            dataTable.Columns.Add("ProductThumbnailUrl");
            dataTable.Columns.Add("ProductThumbnailWidth", typeof(Unit));
            dataTable.Columns.Add("ProductThumbnailAlternateText");
            dataTable.Columns.Add("QuantityVisible");
            dataTable.Columns.Add("SalesOrderDetailId", typeof(int));
            dataTable.Columns.Add("ProductSlug");
            dataTable.Columns.Add("ProductName");
            dataTable.Columns.Add("BookingRequestDetails");
            dataTable.Columns.Add("PartDetails");
            dataTable.Columns.Add("Price");
            dataTable.Columns.Add("Quantity");
            dataTable.Columns.Add("Total");
            dataTable.Columns.Add("BillingCycle", typeof(bool));
            dataTable.Columns.Add("BookingStartDate");
            dataTable.Columns.Add("BookingStopDate");

            var productController = new ProductController();

            // A line is skipped only when it is both free and priced at zero. A free line with a
            // nonzero price still shows, and so does a zero-priced line that is not free.
            foreach (SalesOrderDetail item in salesOrderSet.SalesOrderDetails.Where(od => !(od.IsFree && od.Price == 0)))
            {
                var productVariant = new ProductVariantController().GetProductVariant(item.ProductVariantID);

                DataRow dataRow = dataTable.NewRow();
                dataRow["SalesOrderDetailId"] = item.SalesOrderDetailID;
                var product = productController.GetProduct(productVariant.ProductID);
                // Only published products get a ProductSlug. For other products the cell stays
                // DBNull, so the row has no link target.
                if (product.Published)
                {
                    // Each query value pairs the numeric id with a readable name through
                    // Util.OptimizeQueryValue. For the product, the localized Name is used when
                    // the localized UrlName is empty.
                    var queryStringValues = new[] { Global.QueryStringKeys.ProductID + "=" + Server.UrlEncode(
                        Util.OptimizeQueryValue(product.ProductID.ToString(),
                        string.IsNullOrEmpty(ContentLocale.GetValue(product.UrlName)) ? ContentLocale.GetValue(product.Name) : ContentLocale.GetValue(product.UrlName))),
                    Global.QueryStringKeys.ProductVariantID + "=" + Server.UrlEncode(
                        Util.OptimizeQueryValue(productVariant.ProductVariantID.ToString(),
                        productVariant.GetLocalizedUrlNameOrDefault()))};

                    // An empty ProductDetailUrl sends the link to the portal's default
                    // product-detail tab. Otherwise the field must hold a numeric tab id, because
                    // int.Parse throws on any other text.
                    dataRow["ProductSlug"] = Globals.NavigateURL(string.IsNullOrEmpty(product.ProductDetailUrl) ?
                        Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.ProductDetail, true) : Util.GetLocalizedTabID(int.Parse(product.ProductDetailUrl), PortalId), "",
                        queryStringValues);
                }

                // The variant's own default thumbnail gallery is preferred. The product's default
                // gallery is used only when the variant has none.
                Gallery productVariantDefaultGallery = new GalleryController().GetDefaultGalleryByProductVariant(item.ProductVariantID, GalleryFormatType.Thumbnail);
                if (productVariantDefaultGallery == null)
                {
                    productVariantDefaultGallery = new GalleryController().GetDefaultGalleryByProduct(product.ProductID, GalleryFormatType.Thumbnail);
                }

                dataRow["ProductThumbnailWidth"] = Unit.Pixel(Configuration.GalleryProductsThumbnailWidth);
                if (productVariantDefaultGallery != null)
                {
                    dataRow["ProductThumbnailUrl"] = "GalleryImage.ashx?p=" + PortalId + "__" + ContentLocale.GetValue(productVariantDefaultGallery.MediaFile);
                    dataRow["ProductThumbnailAlternateText"] = ContentLocale.GetValue(productVariantDefaultGallery.AlternateText);
                    // QuantityVisible follows whether a thumbnail gallery was found, not the
                    // line's quantity.
                    dataRow["QuantityVisible"] = true;
                }
                else
                {
                    dataRow["QuantityVisible"] = false;
                }

                // The name reads as "Product / Variant", for example "Tent / Blue". It is just
                // "Tent" when the localized variant name is empty.
                dataRow["ProductName"] = ContentLocale.GetValue(productVariant.Product.Name) + (string.IsNullOrEmpty(ContentLocale.GetValue(productVariant.Name)) ? "" : " / " + ContentLocale.GetValue(productVariant.Name));

                // Any inventory unit type other than Item marks the row as a billing-cycle line,
                // and only such lines get booking dates.
                if (productVariant.InventoryUnitType != InventoryUnitType.Item)
                {
                    dataRow["BillingCycle"] = true;
                    if (item.BookingStartDate != null)
                    {
                        // The stored time is treated as UTC, converted to the portal's time zone
                        // and formatted with the shared localized date-time format. A null date
                        // leaves the cell empty.
                        dataRow["BookingStartDate"] = String.Format(Localization.GetString(Global.LocalizedStrings.Format_DateTime, Global.FilePaths.LocalSharedResourceFile), TimeZoneInfo.ConvertTime(new DateTimeOffset(DateTime.SpecifyKind(item.BookingStartDate.Value, DateTimeKind.Utc)), PortalSettings.TimeZone));
                    }
                    if (item.BookingStopDate != null)
                    {
                        dataRow["BookingStopDate"] = String.Format(Localization.GetString(Global.LocalizedStrings.Format_DateTime, Global.FilePaths.LocalSharedResourceFile), TimeZoneInfo.ConvertTime(new DateTimeOffset(DateTime.SpecifyKind(item.BookingStopDate.Value, DateTimeKind.Utc)), PortalSettings.TimeZone));
                    }
                }
                else
                {
                    dataRow["BillingCycle"] = false;
                }

                if (item.DynamicFormResult != null)
                {
                    string detailsString = "";
                    // Each form field becomes one dt holding its cleaned title, followed by one dd
                    // per value. Titles and values are HTML-encoded because the joined string is
                    // rendered as markup. A field without a title attribute makes .Value throw.
                    foreach (var element in item.DynamicFormResult.Descendants("field"))
                    {
                        // Line breaks, ": " separators and [/SHOW] markers are removed so the
                        // title fits on one line.
                        string title = element.Attribute("title").Value.Replace("\r", "").Replace("\n", "").Replace(": " + Environment.NewLine, "").Replace(": ", "").Replace("[/SHOW]", "").Replace("[/SHOW]", "").Replace("\r\n", "").Replace("\r\n", "");
                        detailsString += "<dt>" + HttpUtility.HtmlEncode(title) + "</dt>";
                        foreach (string value in element.GetValues())
                        {
                            detailsString += "<dd>" + HttpUtility.HtmlEncode(value) + "</dd>";
                        }
                    }
                    dataRow["BookingRequestDetails"] = detailsString;
                }

                // Child lines are listed as their product and variant name, each followed by its
                // part quantity.
                if (item.SalesOrderDetails.Count > 0)
                {
                    string detailsString = "";
                    foreach (SalesOrderDetail subItem in item.SalesOrderDetails)
                    {
                        detailsString += "<dt>" + HttpUtility.HtmlEncode(ContentLocale.GetValue(subItem.ProductName) + (string.IsNullOrEmpty(ContentLocale.GetValue(subItem.ProductVariantName)) ? "" : " / " + ContentLocale.GetValue(subItem.ProductVariantName))) + "</dt>";
                        detailsString += "<dd>" + HttpUtility.HtmlEncode(subItem.PartQuantity) + "</dd>";
                    }
                    dataRow["PartDetails"] = detailsString;
                }

                // Quote lines get no Price or Total, so those cells stay empty, but Quantity is
                // still filled in below.
                if (item.Status != (int)Global.SalesOrderDetailStatus.Quote)
                {
                    dataRow["Price"] = CurrencyController.Instance.FormatCurrency(PortalId, item.CombinedPrice);

                    if (productVariant.RecurringInterval > 0)
                    {
                        // Appends the localized recurring format. An interval of 1 passes an empty
                        // count, so only the interval type name shows; an interval of 3 passes
                        // "3".
                        dataRow["Price"] = dataRow["Price"]+string.Format(Localization.GetString(Global.LocalizedStrings.Format_RecurringInterval, Global.FilePaths.LocalSharedResourceFile), (productVariant.RecurringInterval == 1 ? "" : productVariant.RecurringInterval.ToString()), Localization.GetString(productVariant.RecurringIntervalType.ToString(), Global.FilePaths.LocalRecurringIntervalTypeResourceFile));
                    }

                    // In including-tax mode the two-amount FormatCurrency overload receives both
                    // the net total and the total with tax.
                    dataRow["Total"] = (Configuration.GeneralPriceDisplayMode == PriceDisplayModeType.IncludingTax
                         ? CurrencyController.Instance.FormatCurrency(PortalId, item.CombinedTotalAmount, item.CombinedTotalAmountWithTax)
                         : CurrencyController.Instance.FormatCurrency(PortalId, item.CombinedTotalAmount));
                }
                dataRow["Quantity"] = item.Quantity;

                dataTable.Rows.Add(dataRow);
            }

            // The grid is bound once, after every row has been built.
            SalesOrderDetailGridView.DataSource = dataTable;
            SalesOrderDetailGridView.DataBind();

            // Order-wide totals are filled only after the line grid is bound.
            PopulateSalesOrderSet();
        }
        private void PopulateSalesOrderSet()
        {

            // Cleared first so earlier answers do not stay on screen when the set has no form
            // result.
            CheckoutDynamicFormResultLiteral.Text = "";

            if (salesOrderSet.DynamicFormResult != null)
            {
                string detailsString = "";
                foreach (var element in salesOrderSet.DynamicFormResult.Descendants("field"))
                {
                    string title = element.Attribute("title").Value.Replace("\r", "").Replace("\n", "").Replace(": " + Environment.NewLine, "").Replace(": ", "").Replace("[/SHOW]", "").Replace("[/SHOW]", "").Replace("\r\n", "").Replace("\r\n", "");
                    detailsString += "<dt>" + HttpUtility.HtmlEncode(title) + "</dt>";
                    foreach (string value in element.GetValues())
                    {
                        detailsString += "<dd>" + HttpUtility.HtmlEncode(value) + "</dd>";
                    }
                }
                CheckoutDynamicFormResultLiteral.Text = detailsString;
            }

            // If the order has any quoted product, the whole totals panel is hidden and none of
            // the labels below are set.
            if (salesOrderSet.HasQuotedProduct)
            {
                TotalAmountPanel.Visible = false;
            }
            else
            {
                TotalAmountPanel.Visible = true;
                TotalSalesOrderDetailDiscountLabel.Text = CurrencyController.Instance.FormatCurrency(PortalId, salesOrderSet.TotalSalesOrderDetailDiscountAmount);
                SubTotalLabel.Text = (Configuration.GeneralPriceDisplayMode == PriceDisplayModeType.IncludingTax
                                        ? CurrencyController.Instance.FormatCurrency(PortalId, salesOrderSet.SubTotalAmount, salesOrderSet.SubTotalAmountWithTax)
                                        : CurrencyController.Instance.FormatCurrency(PortalId, salesOrderSet.SubTotalAmount));
                ShippingLabel.Text = (Configuration.GeneralPriceDisplayMode == PriceDisplayModeType.IncludingTax
                                        ? CurrencyController.Instance.FormatCurrency(PortalId, salesOrderSet.TotalShippingAmount, salesOrderSet.TotalShippingAmountWithTax)
                                        : CurrencyController.Instance.FormatCurrency(PortalId, salesOrderSet.TotalShippingAmount));
                HandlingLabel.Text = (Configuration.GeneralPriceDisplayMode == PriceDisplayModeType.IncludingTax
                                        ? CurrencyController.Instance.FormatCurrency(PortalId, salesOrderSet.TotalHandlingAmount, salesOrderSet.TotalHandlingAmountWithTax)
                                        : CurrencyController.Instance.FormatCurrency(PortalId, salesOrderSet.TotalHandlingAmount));
                TaxesLabel.Text = CurrencyController.Instance.FormatCurrency(PortalId, salesOrderSet.TotalTaxAmount);
                TotalDiscountLabel.Text = CurrencyController.Instance.FormatCurrency(PortalId, salesOrderSet.TotalSavingsAmount);
                // Savings are held as a negative amount, so the discount row appears only when the
                // amount is below zero.
                TotalDiscountPanel.Visible = salesOrderSet.TotalSavingsAmount < 0;
                TotalLabel.Text = CurrencyController.Instance.FormatCurrency(PortalId, salesOrderSet.TotalAmount);
                // Payments recorded on the set are added to the sum of salesPayments and the
                // result is negated. For example, 20 received plus 30 in payments shows -50, and
                // the balance below becomes 100 + (-50) = 50 on a total of 100.
                TotalPaymentLabel.Text = CurrencyController.Instance.FormatCurrency(PortalId, ((decimal)-1 * (salesOrderSet.TotalPaymentReceived + salesPayments.Sum(p => p.Amount))));
                BalanceDueLabel.Text = CurrencyController.Instance.FormatCurrency(PortalId, (salesOrderSet.TotalAmount + ((decimal)-1 * (salesOrderSet.TotalPaymentReceived + salesPayments.Sum(p => p.Amount)))));
                // The rewards panel shows only when both rewards settings are on. The points label
                // is filled either way.
                RewardsPointQualifiedPanel.Visible = Configuration.RewardsPointActive && Configuration.RewardsPointRewardOrderActive;
                RewardsPointQualifiedLabel.Text = salesOrderSet.RewardsPointsQualified.ToString();
            }
        }

        private void CopyBillingAddressToShippingAddress()
        {
            ShippingFirstNameTextBox.Text = BillingFirstNameTextBox.Text;
            ShippingLastNameTextBox.Text = BillingLastNameTextBox.Text;
            ShippingCompanyTextBox.Text = BillingCompanyTextBox.Text;
            ShippingStreetTextBox.Text = BillingStreetTextBox.Text;
            ShippingCityTextBox.Text = BillingCityTextBox.Text;

            // The shipping region list is built from the billing country, so it holds the same
            // codes as the billing list.
            List<Subdivision> activeSubdivisions = Subdivision.GetActiveSubdivisionsByCountryCode(BillingCountryDropDownList.SelectedValue);

            var regionList = listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + "." + BillingCountryDropDownList.SelectedValue);

            // CountryCode is reused to hold the localized region name from the list entry whose
            // value equals the subdivision code, or "" when there is no such entry. That name then
            // drives the sort order and prefixes each item's text.
            activeSubdivisions.ForEach(delegate(Subdivision subdivision)
            {
                subdivision.CountryCode = regionList.FirstOrDefault(e1 => e1.Value == subdivision.Code) == null ? "" : regionList.FirstOrDefault(e1 => e1.Value == subdivision.Code).Text;
            });

            activeSubdivisions = activeSubdivisions.OrderBy(subdivision => subdivision.CountryCode).ToList();
            ShippingSubdivisionDropDownList.Items.Clear();
            // When a region is not required, an entry with an empty value is offered first, so the
            // shipping form can show no region.
            if (!Configuration.GeneralProfileSubdivisionRequired)
            {
                ShippingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(Global.LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), ""));
            }
            activeSubdivisions.ForEach(delegate(Subdivision subdivision)
            {
                ShippingSubdivisionDropDownList.Items.Add(new ListItem(subdivision.CountryCode + subdivision.Code, subdivision.Code));
            });
            // The list is rebuilt above before this line, so the billing region's code is among
            // the items when it is selected.
            ShippingSubdivisionDropDownList.SelectedValue = BillingSubdivisionDropDownList.SelectedValue;
            ShippingPostalCodeTextBox.Text = BillingPostalCodeTextBox.Text;
            // The shipping postal code is required exactly when the billing postal code is.
            ShippingPostalCodeRequiredFieldValidator.Enabled = BillingPostalCodeRequiredFieldValidator.Enabled;
            ShippingCountryDropDownList.SelectedValue = BillingCountryDropDownList.SelectedValue;
            ShippingPhoneTextBox.Text = BillingPhoneTextBox.Text;
            ShippingEmailTextBox.Text = BillingEmailTextBox.Text;
        }
    }
}
