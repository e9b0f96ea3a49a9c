/*
 * Builds the order summary shown during checkout. Each top-level line of salesOrderSet becomes one
 * row of an in-memory DataTable, holding a product link, a thumbnail, a display name, booking
 * dates, form answers, bundled parts, a price, a line total and a quantity. That table is bound to
 * SalesOrderDetailGridView. The order-level form answers are then rendered, and the totals panel
 * is filled from salesOrderSet and salesPayments. Both fields must be loaded before BindSalesOrder
 * runs, because the method dereferences them without checks.
 */
using static Fenrotor.Business.Fenrotor.SolmeTec.Global;
using System;
using System.Xml.Linq;
using System.Linq;
using DotNetNuke.Services.Localization;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Dnn;
using Fenrotor.Xml.Linq;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard24
{
	public partial class Display : StorefrontPortalModuleBase
    {
        private void BindSalesOrder()
        {
            // Columns added without a type hold strings, and any column a row never sets stays
            // DBNull, which the grid receives as an empty value.
            var dt = new System.Data.DataTable();
            dt.Columns.Add("SalesOrderDetailID");
            dt.Columns.Add("Width", typeof (System.Web.UI.WebControls.Unit));
            dt.Columns.Add("ImageSrc");
            dt.Columns.Add("ImageAlt");
            dt.Columns.Add("ImageExists", typeof (int));
            dt.Columns.Add("ProductNavigateURL");
            dt.Columns.Add("ProductName");
            dt.Columns.Add("BookingStartDateText");
            dt.Columns.Add("BookingStopDateText");
            dt.Columns.Add("OrderInformationText");
            dt.Columns.Add("ItemizedOrdersText");
            dt.Columns.Add("Price");
            dt.Columns.Add("BookingVisible", typeof (bool));
            dt.Columns.Add("LineItemTotal");
            dt.Columns.Add("Quantity");
            // A single ProductController is reused for every row, while variant and gallery
            // controllers are created per call.
            var productController = new ProductController();

            // Only details without a parent become rows; child details reach the summary only
            // through the itemized text of their parent.
            foreach (SalesOrderDetail sod in salesOrderSet.SalesOrderDetails.Where(sod => !sod.ParentSalesOrderDetailID.HasValue))
            {
                ProductVariant prv = new ProductVariantController().GetProductVariant(sod.ProductVariantID);
                System.Data.DataRow dr = dt.NewRow();
                dr["SalesOrderDetailID"] = sod.SalesOrderDetailID;
                Product prod = productController.GetProduct(prv.ProductID);

                // Unpublished products get no ProductNavigateURL, so that cell stays DBNull.
                if (prod.Published)
                {
                    // If ProductDetailUrl is empty, the link targets the localized default
                    // product-detail tab; otherwise ProductDetailUrl is parsed as a tab ID, and
                    // int.Parse throws on non-numeric text. Each query value pairs an ID with a
                    // slug: the product's UrlName, or its Name when UrlName is empty.
                    dr["ProductNavigateURL"] = DotNetNuke.Common.Globals.NavigateURL(string.IsNullOrEmpty(prod.ProductDetailUrl) ? Global.GetLocalizedDefaultModuleTabID(base.PortalId, Global.ModuleDefinitionNames.ProductDetail, true) : Util.GetLocalizedTabID(int.Parse(prod.ProductDetailUrl), base.PortalId), null, Global.QueryStringKeys.ProductID + "-" + Server.UrlEncode(Util.OptimizeQueryValue(prod.ProductID.ToString(), string.IsNullOrEmpty(Fenrotor.Data.Dnn.ContentLocale.GetValue(prod.UrlName)) ? Fenrotor.Data.Dnn.ContentLocale.GetValue(prod.Name) : Fenrotor.Data.Dnn.ContentLocale.GetValue(prod.UrlName))), Global.QueryStringKeys.ProductVariantID + "-" + Server.UrlEncode(Util.OptimizeQueryValue(prv.ProductVariantID.ToString(), prv.GetLocalizedUrlNameOrDefault())));
                }

                // The variant's cart gallery takes precedence, and the product's default cart
                // gallery is the fallback; if both are null, the row has no image.
                var gallery = new GalleryController().GetDefaultGalleryByProductVariant(sod.ProductVariantID, GalleryFormatType.Cart);
                if (gallery == null)
                {
                    gallery = new GalleryController().GetDefaultGalleryByProduct(prod.ProductID, GalleryFormatType.Cart);
                }

                // Width is set on every row, with or without an image, from the configured
                // thumbnail width.
                dr["Width"] = System.Web.UI.WebControls.Unit.Pixel(Configuration.GalleryProductsThumbnailWidth);
                if (gallery != null)
                {
                    dr["ImageSrc"] = "DesktopModules/StorefrontCore/Handlers/ImageHandler.ashx?portalId=" + base.PortalId + "&fileName=" + Fenrotor.Data.Dnn.ContentLocale.GetValue(gallery.MediaFile);
                    dr["ImageAlt"] = Fenrotor.Data.Dnn.ContentLocale.GetValue(gallery.AlternateText);
                    dr["ImageExists"] = true;
                }
                else
                {
                    dr["ImageExists"] = false;
                }

                // The variant name is appended only when it is non-empty, giving for example
                // "Shirt - Red" or just "Shirt".
                dr["ProductName"] = Fenrotor.Data.Dnn.ContentLocale.GetValue(prv.Product.Name) + (string.IsNullOrEmpty(Fenrotor.Data.Dnn.ContentLocale.GetValue(prv.Name)) ? "" : " - " + Fenrotor.Data.Dnn.ContentLocale.GetValue(prv.Name));

                // Every InventoryUnitType other than 1 shows booking dates; a null start or stop
                // date leaves only that text cell empty.
                if (prv.InventoryUnitType != 1)
                {
                    dr["BookingVisible"] = true;
                    if (sod.BookingStartDate != null)
                    {
                        // SpecifyKind marks the stored value as UTC without shifting its ticks, so
                        // the stored date is read as UTC and converted to the portal's time zone
                        // before it is formatted with the localized date-time pattern.
                        dr["BookingStartDateText"] = string.Format(Localization.GetString(Global.LocalizedStrings.Format_DateTime, Global.FilePaths.LocalSharedResourceFile), System.TimeZoneInfo.ConvertTime(new DateTimeOffset(DateTime.SpecifyKind((DateTime)sod.BookingStartDate, DateTimeKind.Utc)), PortalSettings.TimeZone));
                    }
                    if (sod.BookingStopDate != null)
                    {
                        dr["BookingStopDateText"] = string.Format(Localization.GetString(Global.LocalizedStrings.Format_DateTime, Global.FilePaths.LocalSharedResourceFile), System.TimeZoneInfo.ConvertTime(new DateTimeOffset(DateTime.SpecifyKind((DateTime)sod.BookingStopDate, DateTimeKind.Utc)), PortalSettings.TimeZone));
                    }
                }
                else
                {
                    dr["BookingVisible"] = false;
                }
    
                // The answer HTML is built from XML. Every DynamicFormFieldResult element needs
                // both a Value and a Format attribute, because reading .Value on a missing
                // attribute throws.
                if (sod.DynamicFormResult != null)
                {
                    string dynamicFormResultHTML = "";
                    foreach (XElement dynamicFormFieldResult in sod.DynamicFormResult.Descendants("DynamicFormFieldResult"))
                    {
                        // Fields whose Value contains the "~Add~" marker are left out of the
                        // summary.
                        if (!dynamicFormFieldResult.Attribute("Value").Value.Contains("~Add~"))
                        {
                            // Control-type markers are stripped from the label, so "~TextBox~Size"
                            // becomes "Size". Label and values are HTML-encoded before they are
                            // concatenated into markup.
                            string dynamicFormFieldResultFormat = dynamicFormFieldResult.Attribute("Format").Value.Replace("~Add~", "").Replace("~Select~", "").Replace("~CheckBox~", "").Replace("~TextBox~", "").Replace("~TextArea~", "").Replace("~Date~", "").Replace("~DateTime~", "").Replace("~Hidden~", "").Replace("~File~", "");
                            dynamicFormResultHTML += "<div class=\"dynamicFormFieldResult\">" + System.Web.HttpUtility.HtmlEncode(dynamicFormFieldResultFormat) + ":";
                            foreach (var dynamicFormFieldResultValue in XUtil.GetValues(dynamicFormFieldResult))
                            {
                                dynamicFormResultHTML += " <div class=\"dynamicFormFieldValue\">" + System.Web.HttpUtility.HtmlEncode(dynamicFormFieldResultValue) + "</div>";
                            }
                        }
                    }
                    dr["OrderInformationText"] = dynamicFormResultHTML;
                }

                // Child details of a bundle are listed inline, each as name, optional variant name
                // and part quantity, for example "Bolt - M6(4)" wrapped in spans.
                if (sod.SalesOrderDetails.Count > 0)
                {
                    string itemizedOrdersHTML = "";
                    foreach (var itemizedOrderDetail in sod.SalesOrderDetails)
                    {
                        itemizedOrdersHTML += "<span class=\"ItemizedOrderDetail\">" + System.Web.HttpUtility.HtmlEncode(Fenrotor.Data.Dnn.ContentLocale.GetValue(itemizedOrderDetail.ProductName) + (string.IsNullOrEmpty(Fenrotor.Data.Dnn.ContentLocale.GetValue(itemizedOrderDetail.ProductVariantName)) ? "" : " - " + Fenrotor.Data.Dnn.ContentLocale.GetValue(itemizedOrderDetail.ProductVariantName))) + "(";
                        itemizedOrdersHTML += "<span class=\"Quantity\">" + System.Web.HttpUtility.HtmlEncode(itemizedOrderDetail.PartQuantity) + "</span>)</span>";
                    }
                    dr["ItemizedOrdersText"] = itemizedOrdersHTML;
                }

                // Returned lines get neither Price nor LineItemTotal, so both cells stay empty
                // while the quantity still shows.
                if (sod.Status != (int)SalesOrderDetailStatus.Returned)
                {
                    dr["Price"] = CurrencyController.Instance.FormatCurrency(base.PortalId, sod.CombinedPrice);
                    if (prv.RecurringInterval > 0)
                    {
                        // For recurring variants the localized interval text is appended to the
                        // price. An interval of 1 passes an empty string in place of the number,
                        // so the format can read as a single period; larger intervals pass the
                        // number itself.
                        dr["Price"] = dr["Price"] + string.Format(Localization.GetString(Global.LocalizedStrings.Format_RecurringInterval, Global.FilePaths.LocalSharedResourceFile), prv.RecurringInterval == 1 ? "" : (object) prv.RecurringInterval, Localization.GetString(prv.RecurringIntervalType.ToString(), Global.FilePaths.LocalRecurringIntervalTypeResourceFile));
                    }
                    // Display mode 2 uses the overload that takes both the net amount and the
                    // taxed amount. Every other mode formats only the net amount; the subtotal,
                    // shipping and handling labels follow the same rule.
                    dr["LineItemTotal"] = Configuration.GeneralPriceDisplayMode == 2 ? CurrencyController.Instance.FormatCurrency(base.PortalId, sod.CombinedTotalAmount, sod.CombinedTotalAmountWithTax) : CurrencyController.Instance.FormatCurrency(base.PortalId, sod.CombinedTotalAmount);
                }

                dr["Quantity"] = sod.Quantity;

                dt.Rows.Add(dr);
            }

            // Rows are bound in the order of salesOrderSet.SalesOrderDetails after the parent
            // filter.
            SalesOrderDetailGridView.DataSource = dt;
            SalesOrderDetailGridView.DataBind();

            // Clearing the literal first means an order without form results shows nothing, rather
            // than text left over from an earlier bind.
            CheckoutDynamicFormResultLiteral.Text = "";
            if (salesOrderSet.DynamicFormResult != null)
            {
                string dynamicFormResultHTML = "";
                // The order-level form results go through the same filtering, marker stripping and
                // encoding as the per-line results above.
                foreach (XElement dynamicFormFieldResult in salesOrderSet.DynamicFormResult.Descendants("DynamicFormFieldResult"))
                {
                    if (!dynamicFormFieldResult.Attribute("Value").Value.Contains("~Add~"))
                    {
                        string dynamicFormFieldResultFormat = dynamicFormFieldResult.Attribute("Format").Value.Replace("~Add~", "").Replace("~Select~", "").Replace("~CheckBox~", "").Replace("~TextBox~", "").Replace("~TextArea~", "").Replace("~Date~", "").Replace("~DateTime~", "").Replace("~Hidden~", "").Replace("~File~", "");
                        dynamicFormResultHTML += "<div class=\"dynamicFormFieldResult\">" + System.Web.HttpUtility.HtmlEncode(dynamicFormFieldResultFormat) + ":";
                        foreach (var dynamicFormFieldResultValue in XUtil.GetValues(dynamicFormFieldResult))
                        {
                            dynamicFormResultHTML += " <div class=\"dynamicFormFieldValue\">" + System.Web.HttpUtility.HtmlEncode(dynamicFormFieldResultValue) + "</div>";
                        }
                    }
                }
                CheckoutDynamicFormResultLiteral.Text = dynamicFormResultHTML;
            }

            // An order containing a quoted product hides the whole totals panel, and none of the
            // total labels are written.
            if (salesOrderSet.HasQuotedProduct)
            {
                TotalAmountPanel.Visible = false;
            }
            else
            {
                TotalAmountPanel.Visible = true;
                TotalSalesOrderDetailDiscountLabel.Text = CurrencyController.Instance.FormatCurrency(base.PortalId, salesOrderSet.TotalSalesOrderDetailDiscountAmount);
                SubTotalLabel.Text = Configuration.GeneralPriceDisplayMode == 2 ? CurrencyController.Instance.FormatCurrency(base.PortalId, salesOrderSet.SubTotalAmount, salesOrderSet.SubTotalAmountWithTax) : CurrencyController.Instance.FormatCurrency(base.PortalId, salesOrderSet.SubTotalAmount);
                ShippingLabel.Text = Configuration.GeneralPriceDisplayMode == 2 ? CurrencyController.Instance.FormatCurrency(base.PortalId, salesOrderSet.TotalShippingAmount, salesOrderSet.TotalShippingAmountWithTax) : CurrencyController.Instance.FormatCurrency(base.PortalId, salesOrderSet.TotalShippingAmount);
                HandlingLabel.Text = Configuration.GeneralPriceDisplayMode == 2 ? CurrencyController.Instance.FormatCurrency(base.PortalId, salesOrderSet.TotalHandlingAmount, salesOrderSet.TotalHandlingAmountWithTax) : CurrencyController.Instance.FormatCurrency(base.PortalId, salesOrderSet.TotalHandlingAmount);
                TaxesLabel.Text = CurrencyController.Instance.FormatCurrency(base.PortalId, salesOrderSet.TotalTaxAmount);
                TotalDiscountLabel.Text = CurrencyController.Instance.FormatCurrency(base.PortalId, salesOrderSet.TotalSavingsAmount);
                // Savings appear as a negative amount, so the discount panel is shown only when
                // TotalSavingsAmount is below zero.
                TotalDiscountPanel.Visible = salesOrderSet.TotalSavingsAmount < 0;
                TotalLabel.Text = CurrencyController.Instance.FormatCurrency(base.PortalId, salesOrderSet.TotalAmount);
                // Payments already received are added to the amounts in salesPayments, and the sum
                // is negated so it can be added to the total. For example, a total of 100, 30
                // received and 20 pending give totalPayment = -50 and a balance due of 50.
                var totalPayment = -1 * (salesOrderSet.TotalPaymentReceived + salesPayments.Sum(sp => sp.Amount));
                TotalPaymentLabel.Text = CurrencyController.Instance.FormatCurrency(base.PortalId, totalPayment);
                BalanceDueLabel.Text = CurrencyController.Instance.FormatCurrency(base.PortalId, salesOrderSet.TotalAmount + totalPayment);
                // The rewards panel needs both configuration flags to be on, but the
                // qualified-points label is set either way.
                RewardsPointQualifiedPanel.Visible = Configuration.RewardsPointActive && Configuration.RewardsPointRewardOrderActive;
                RewardsPointQualifiedLabel.Text = salesOrderSet.RewardsPointsQualified.ToString();
            }

        }
    }
}
