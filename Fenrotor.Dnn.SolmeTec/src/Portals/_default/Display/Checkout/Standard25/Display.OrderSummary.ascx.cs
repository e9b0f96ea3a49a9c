/*
 * Builds the checkout order summary from the salesOrderSet and salesPayments members, which must
 * be loaded before LoadData runs. It builds an in-memory DataTable with one row per top-level
 * sales order detail and binds it to SalesOrderDetailGridView. Each row collects product link,
 * thumbnail, booking dates, form answers, kit parts and formatted prices. It then renders the
 * order-level dynamic form answers into a literal and fills the total, tax, payment and balance
 * labels. Every column is named by a localized resource string, so a cell is always written
 * through the same key and LocalResourceFile lookup that created its column.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Transactions;
using DotNetNuke.Common;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Security;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using DotNetNuke.Framework.JavaScriptLibraries;
using System.Data;
using Fenrotor.Business.Fenrotor.SolmeTec;
using static Fenrotor.Business.Fenrotor.SolmeTec.Global;
using Fenrotor.Xml.Linq;
using System.Data.Linq;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard25
{
    public partial class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// The LoadData method loads all the fields dynamically.
        /// </summary>
        private void LoadData()
        {
            // Columns get their names from LocalResourceFile lookups, so two keys that resolve to
            // the same text would give duplicate column names, and DataTable.Add rejects
            // duplicates. Columns with no type argument hold strings.
            DataTable dataTable = new DataTable();
            dataTable.Columns.Add(Localization.GetString(LocalizedKeys.SalesOrderDetailID.ToString(), FilePaths.LocalResourceFile));
            // The Thumbnail column holds a Unit (the display width), not an image path. The image
            // path is written into the Label column further down.
            dataTable.Columns.Add(Localization.GetString(LocalizedKeys.Thumbnail.ToString(), FilePaths.LocalResourceFile), typeof(Unit));
            dataTable.Columns.Add(Localization.GetString(LocalizedKeys.PartName.ToString(), FilePaths.LocalResourceFile));
            dataTable.Columns.Add(Localization.GetString(LocalizedKeys.Label.ToString(), FilePaths.LocalResourceFile));
            dataTable.Columns.Add(Localization.GetString(LocalizedKeys.Quantity.ToString(), FilePaths.LocalResourceFile), typeof(int));
            dataTable.Columns.Add(Localization.GetString(LocalizedKeys.BookingStartDate.ToString(), FilePaths.LocalResourceFile));
            dataTable.Columns.Add(Localization.GetString(LocalizedKeys.BookingStopDate.ToString(), FilePaths.LocalResourceFile));
            dataTable.Columns.Add(Localization.GetString(LocalizedKeys.Price.ToString(), FilePaths.LocalResourceFile));
            dataTable.Columns.Add(Localization.GetString(LocalizedKeys.ImageAlternateText.ToString(), FilePaths.LocalResourceFile));
            dataTable.Columns.Add(Localization.GetString(LocalizedKeys.HasThumbnail.ToString(), FilePaths.LocalResourceFile));
            dataTable.Columns.Add(Localization.GetString(LocalizedKeys.ProductFullName.ToString(), FilePaths.LocalResourceFile));
            dataTable.Columns.Add(Localization.GetString(LocalizedKeys.TotalAmount.ToString(), FilePaths.LocalResourceFile));
            dataTable.Columns.Add(Localization.GetString(LocalizedKeys.IsBooking.ToString(), FilePaths.LocalResourceFile), typeof(bool));
            dataTable.Columns.Add(Localization.GetString(LocalizedKeys.DynamicFormResult.ToString(), FilePaths.LocalResourceFile));
            dataTable.Columns.Add(Localization.GetString(LocalizedKeys.Components.ToString(), FilePaths.LocalResourceFile));

            // One ProductController is reused for every row, while the variant and gallery
            // controllers are created anew inside the loop.
            var productController = new ProductController();

            // Only details without a parent become rows. Child details of a kit are not rows of
            // their own; they are listed in their parent's Components cell.
            foreach (var sod in salesOrderSet.SalesOrderDetails.Where(sod => !sod.ParentSalesOrderDetailID.HasValue))
            {
                // GetProductVariant's result is used without a null check, so every detail's
                // ProductVariantID must resolve to a variant.
                var productVariant = new ProductVariantController().GetProductVariant(sod.ProductVariantID);

                var dataRow = dataTable.NewRow();

                // The detail ID is kept in the row so the grid can identify the line it renders.
                dataRow[Localization.GetString(LocalizedKeys.SalesOrderDetailID.ToString(), FilePaths.LocalResourceFile)] = sod.SalesOrderDetailID;

                // Link the product name and thumbnail image to the product detail if the selected product variant is published.
                var product = productController.GetProduct(productVariant.ProductID);
                // For an unpublished product, PartName is never assigned and stays DBNull, so no
                // link to the detail page is offered.
                if (product.Published)
                {
                    // The target tab is the localized default ProductDetail module tab when
                    // ProductDetailUrl is empty. Otherwise ProductDetailUrl is parsed with
                    // int.Parse as a tab ID, so it must be numeric. The two query parts pair each
                    // ID with an optimized value, using the product's UrlName or, if that is
                    // empty, its Name. Both parts are URL-encoded.
                    dataRow[Localization.GetString(LocalizedKeys.PartName.ToString(), FilePaths.LocalResourceFile)] = Globals.NavigateURL(string.IsNullOrEmpty(product.ProductDetailUrl) ? Global.GetLocalizedDefaultModuleTabID(PortalId, ModuleDefinitionNames.ProductDetail, true) : Util.GetLocalizedTabID(int.Parse(product.ProductDetailUrl), PortalId), string.Empty, Global.QueryStringKeys.ProductID + Global.QueryStringKeys.QueryStringValueSeparator + Server.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(), string.IsNullOrEmpty(Fenrotor.Data.Dnn.ContentLocale.GetValue(product.UrlName)) ? Fenrotor.Data.Dnn.ContentLocale.GetValue(product.Name) : Fenrotor.Data.Dnn.ContentLocale.GetValue(product.UrlName))), Global.QueryStringKeys.ProductVariantID + Global.QueryStringKeys.QueryStringValueSeparator + Server.UrlEncode(Util.OptimizeQueryValue(productVariant.ProductVariantID.ToString(), productVariant.GetLocalizedUrlNameOrDefault())));
                }

                // The variant's small-format default gallery is tried first.
                var gallery = new GalleryController().GetDefaultGalleryByProductVariant(sod.ProductVariantID, GalleryFormatType.Small);
                //Cannot find the gallery from product variant, try find it from product.
                if (gallery == null)
                {
                    // This fallback needs the product loaded above, so the product lookup must
                    // stay ahead of this point.
                    gallery = new GalleryController().GetDefaultGalleryByProduct(product.ProductID, GalleryFormatType.Small);
                }
                // The thumbnail width comes from configuration and is set for every row, even when
                // no gallery is found.
                dataRow[Localization.GetString(LocalizedKeys.Thumbnail.ToString(), FilePaths.LocalResourceFile)] = Unit.Pixel(Configuration.GalleryProductsThumbnailWidth);
                if (gallery != null)
                {
                    // The image URL is built by concatenation: portal home directory, then the
                    // product images folder, then the localized media file name.
                    dataRow[Localization.GetString(LocalizedKeys.Label.ToString(), FilePaths.LocalResourceFile)] = PortalSettings.HomeDirectory + Global.FilePaths.ProductImagesFolder + Fenrotor.Data.Dnn.ContentLocale.GetValue(gallery.MediaFile);
                    dataRow[Localization.GetString(LocalizedKeys.ImageAlternateText.ToString(), FilePaths.LocalResourceFile)] = Fenrotor.Data.Dnn.ContentLocale.GetValue(gallery.AlternateText);
                    dataRow[Localization.GetString(LocalizedKeys.HasThumbnail.ToString(), FilePaths.LocalResourceFile)] = true;
                }
                else
                {
                    // HasThumbnail is always written, true or false, so the grid never sees an
                    // empty value in this column.
                    dataRow[Localization.GetString(LocalizedKeys.HasThumbnail.ToString(), FilePaths.LocalResourceFile)] = false;
                }

                // The variant name is appended only when it is non-empty. For product "Kayak" and
                // variant "Red" the result is "Kayak", ProductNameSeparator, "Red"; with an empty
                // variant name it is just "Kayak".
                dataRow[Localization.GetString(LocalizedKeys.ProductFullName.ToString(), FilePaths.LocalResourceFile)] = Fenrotor.Data.Dnn.ContentLocale.GetValue(productVariant.Product.Name) + (string.IsNullOrEmpty(Fenrotor.Data.Dnn.ContentLocale.GetValue(productVariant.Name)) ? "" : Global.FilePaths.ProductNameSeparator + Fenrotor.Data.Dnn.ContentLocale.GetValue(productVariant.Name));
                // Every inventory unit type other than Unit is treated as a booking, and only
                // those rows get start and stop dates.
                if (productVariant.InventoryUnitType != (int)InventoryUnitType.Unit)
                {
                    dataRow[Localization.GetString(LocalizedKeys.IsBooking.ToString(), FilePaths.LocalResourceFile)] = true;

                    if (sod.BookingStartDate != null)
                    {
                        // The stored date is marked as UTC and converted to the portal's time zone
                        // before formatting with the shared Format_DateTime pattern. For example,
                        // 12:00 UTC in a portal at UTC+2 shows as 14:00. A null date leaves the
                        // cell empty.
                        dataRow[Localization.GetString(LocalizedKeys.BookingStartDate.ToString(), FilePaths.LocalResourceFile)] = String.Format(Localization.GetString(LocalizedStrings.Format_DateTime, FilePaths.LocalSharedResourceFile), System.TimeZoneInfo.ConvertTime(new DateTimeOffset(DateTime.SpecifyKind((DateTime)sod.BookingStartDate, DateTimeKind.Utc)), PortalSettings.TimeZone));
                    }
                    if (sod.BookingStopDate != null)
                    {
                        // Same conversion as the start date: UTC to the portal time zone,
                        // formatted with Format_DateTime.
                        dataRow[Localization.GetString(LocalizedKeys.BookingStopDate.ToString(), FilePaths.LocalResourceFile)] = String.Format(Localization.GetString(LocalizedStrings.Format_DateTime, FilePaths.LocalSharedResourceFile), System.TimeZoneInfo.ConvertTime(new DateTimeOffset(DateTime.SpecifyKind((DateTime)sod.BookingStopDate, DateTimeKind.Utc)), PortalSettings.TimeZone));
                    }
                }
                else
                {
                    // IsBooking is always set, so the bool column never stays DBNull.
                    dataRow[Localization.GetString(LocalizedKeys.IsBooking.ToString(), FilePaths.LocalResourceFile)] = false;
                }
                // The detail's own form answers are turned into HTML here. The same building code
                // runs again later for the order-level form.
                if (sod.DynamicFormResult != null)
                {
                    var htmlResult = "";
                    // Elements are matched by a localized element name. Attribute values are read
                    // directly, so every matched element must carry both the type and the prompt
                    // attributes.
                    foreach (var element in sod.DynamicFormResult.Descendants(Localization.GetString(LocalizedKeys.XElement_Element.ToString(), FilePaths.LocalResourceFile)))
                    {
                        // An element whose type attribute contains the localized Static text is
                        // skipped, so it contributes neither prompt nor values.
                        if (!element.Attribute(Localization.GetString(LocalizedKeys.XAttribute_ElementType.ToString(), FilePaths.LocalResourceFile)).Value.Contains(Localization.GetString(LocalizedKeys.Static.ToString(), FilePaths.LocalResourceFile)))
                        {
                            // Each markup token named by the XElement_Html* keys is removed from
                            // the prompt before encoding. Removing them first keeps them from
                            // showing up encoded as visible text.
                            string columnHtmlTemplate = element.Attribute(Localization.GetString(LocalizedKeys.XAttribute_Prompt.ToString(), FilePaths.LocalResourceFile)).Value
                                .Replace(Localization.GetString(LocalizedKeys.XElement_HtmlStrong.ToString(), FilePaths.LocalResourceFile), "")
                                .Replace(Localization.GetString(LocalizedKeys.XElement_HtmlStrongEnd.ToString(), FilePaths.LocalResourceFile), "")
                                .Replace(Localization.GetString(LocalizedKeys.XElement_HtmlItalic.ToString(), FilePaths.LocalResourceFile), "")
                                .Replace(Localization.GetString(LocalizedKeys.XElement_HtmlItalicEnd.ToString(), FilePaths.LocalResourceFile), "")
                                .Replace(Localization.GetString(LocalizedKeys.XElement_HtmlUnderline.ToString(), FilePaths.LocalResourceFile), "")
                                .Replace(Localization.GetString(LocalizedKeys.XElement_HtmlUnderlineEnd.ToString(), FilePaths.LocalResourceFile), "")
                                .Replace(Localization.GetString(LocalizedKeys.XElement_HtmlBreak.ToString(), FilePaths.LocalResourceFile), "")
                                .Replace(Localization.GetString(LocalizedKeys.XElement_HtmlBreakSpace.ToString(), FilePaths.LocalResourceFile), "")
                                .Replace(Localization.GetString(LocalizedKeys.XElement_HtmlBreakClose.ToString(), FilePaths.LocalResourceFile), "")
                                .Replace(Localization.GetString(LocalizedKeys.XElement_HtmlBreakSelf.ToString(), FilePaths.LocalResourceFile), "")
                                .Replace(Localization.GetString(LocalizedKeys.XElement_HtmlNewLine.ToString(), FilePaths.LocalResourceFile), "");
                            // The cleaned prompt is HTML-encoded and wrapped between the
                            // BreakSpace and StrongColon strings. Appending with += keeps the
                            // prompts in document order.
                            htmlResult += Localization.GetString(LocalizedKeys.XElement_HtmlBreakSpace.ToString(), FilePaths.LocalResourceFile) + HttpUtility.HtmlEncode(columnHtmlTemplate) + Localization.GetString(LocalizedKeys.XElement_HtmlStrongColon.ToString(), FilePaths.LocalResourceFile);
                            // Each value returned by GetValues is encoded separately. An element
                            // with several values produces several wrapped entries after its
                            // prompt.
                            foreach (var value in element.GetValues())
                            {
                                htmlResult += Localization.GetString(LocalizedKeys.XElement_HtmlBreakSpace.ToString(), FilePaths.LocalResourceFile) + HttpUtility.HtmlEncode(value) + Localization.GetString(LocalizedKeys.XElement_HtmlBreakClose.ToString(), FilePaths.LocalResourceFile);
                            }
                        }
                    }
                    // The cell is written only when a form result exists; otherwise it stays
                    // DBNull.
                    dataRow[Localization.GetString(LocalizedKeys.DynamicFormResult.ToString(), FilePaths.LocalResourceFile)] = htmlResult;
                }
                //Show Special Offer Kit's parts
                if (sod.SalesOrderDetails.Count > 0)
                {
                    // Each kit part adds two wrapped entries: its localized product name, with the
                    // variant name added when present, and its part quantity after the
                    // ElementAttributesQty label.
                    var htmlResult = "";

                    // The parts come from this detail's own child collection, the same children
                    // that the top-level filter kept out of the rows.
                    foreach (var partSod in sod.SalesOrderDetails)
                    {
                        // The whole name string is encoded once, after the variant name has been
                        // appended.
                        htmlResult += Localization.GetString(LocalizedKeys.XElement_HtmlBreak.ToString(), FilePaths.LocalResourceFile) + HttpUtility.HtmlEncode(Fenrotor.Data.Dnn.ContentLocale.GetValue(partSod.ProductName) + (string.IsNullOrEmpty(Fenrotor.Data.Dnn.ContentLocale.GetValue(partSod.ProductVariantName)) ? "" : Global.FilePaths.ProductNameSeparator + Fenrotor.Data.Dnn.ContentLocale.GetValue(partSod.ProductVariantName))) + Localization.GetString(LocalizedKeys.XElement_HtmlBreakClose.ToString(), FilePaths.LocalResourceFile);
                        // PartQuantity is encoded through the object overload of HtmlEncode.
                        htmlResult += Localization.GetString(LocalizedKeys.ElementAttributesQty.ToString(), FilePaths.LocalResourceFile) + HttpUtility.HtmlEncode(partSod.PartQuantity) + Localization.GetString(LocalizedKeys.XElement_HtmlBreakClose.ToString(), FilePaths.LocalResourceFile);
                    }

                    // Rows with no child details leave Components as DBNull.
                    dataRow[Localization.GetString(LocalizedKeys.Components.ToString(), FilePaths.LocalResourceFile)] = htmlResult;
                }

                // A deleted detail still produces a row with its name and quantity, but its Price
                // and TotalAmount cells stay empty.
                if (sod.Status != (int)SalesOrderDetailStatus.Deleted)
                {
                    // CombinedPrice is formatted in the portal's currency. The recurring hint
                    // below appends to this text rather than replacing it.
                    dataRow[Localization.GetString(LocalizedKeys.Price.ToString(), FilePaths.LocalResourceFile)] = CurrencyController.Instance.FormatCurrency(PortalId, sod.CombinedPrice);
                    //If product is subscription, add hint to price
                    if (productVariant.RecurringInterval > 0)
                    {
                        // An interval of 1 passes an empty string, so the count is left out of
                        // Format_RecurringInterval; an interval of 3 passes 3. The unit name is
                        // looked up from the recurring interval resource file by the enum name.
                        dataRow[Localization.GetString(LocalizedKeys.Price.ToString(), FilePaths.LocalResourceFile)] = dataRow[Localization.GetString(LocalizedKeys.Price.ToString(), FilePaths.LocalResourceFile)]?.ToString() + ((String.Format(Localization.GetString(LocalizedStrings.Format_RecurringInterval, FilePaths.LocalSharedResourceFile), productVariant.RecurringInterval == 1 ? "" : (object)productVariant.RecurringInterval, Localization.GetString(productVariant.RecurringIntervalType.ToString(), FilePaths.LocalRecurringIntervalTypeResourceFile))));
                    }

                    // In ShowWithTax mode both the net and the with-tax totals go to the
                    // two-argument FormatCurrency overload; any other mode formats the net total
                    // alone.
                    dataRow[Localization.GetString(LocalizedKeys.TotalAmount.ToString(), FilePaths.LocalResourceFile)] = (Configuration.GeneralPriceDisplayMode == (int)PriceDisplayModeType.ShowWithTax) ?
                        CurrencyController.Instance.FormatCurrency(PortalId, sod.CombinedTotalAmount, sod.CombinedTotalAmountWithTax) :
                        CurrencyController.Instance.FormatCurrency(PortalId, sod.CombinedTotalAmount);
                }

                // Quantity is written for every row, including deleted ones.
                dataRow[Localization.GetString(LocalizedKeys.Quantity.ToString(), FilePaths.LocalResourceFile)] = sod.Quantity;

                // The row becomes part of the table only here, after all its cells are filled.
                dataTable.Rows.Add(dataRow);
            }

            // The binding happens once, after all rows are built, so the grid renders the complete
            // table.
            SalesOrderDetailGridView.DataSource = dataTable;
            SalesOrderDetailGridView.DataBind();

            // Dynamic Form
            CheckoutDynamicFormResultLiteral.Text = "";
            // The literal is cleared just before this check, so an order without a form result
            // shows nothing rather than text left from an earlier request.
            if (salesOrderSet.DynamicFormResult != null)
            {
                var htmlResult = "";
                // Same rules as the per-detail form: match by localized element name and skip
                // Static types. Both attributes must be present.
                foreach (var element in salesOrderSet.DynamicFormResult.Descendants(Localization.GetString(LocalizedKeys.XElement_Element.ToString(), FilePaths.LocalResourceFile)))
                {
                    if (!element.Attribute(Localization.GetString(LocalizedKeys.XAttribute_ElementType.ToString(), FilePaths.LocalResourceFile)).Value.Contains(Localization.GetString(LocalizedKeys.Static.ToString(), FilePaths.LocalResourceFile)))
                    {
                        // Markup tokens are removed from the prompt before it is encoded, as in
                        // the per-detail form.
                        string columnHtmlTemplate = element.Attribute(Localization.GetString(LocalizedKeys.XAttribute_Prompt.ToString(), FilePaths.LocalResourceFile)).Value
                            .Replace(Localization.GetString(LocalizedKeys.XElement_HtmlStrong.ToString(), FilePaths.LocalResourceFile), "")
                            .Replace(Localization.GetString(LocalizedKeys.XElement_HtmlStrongEnd.ToString(), FilePaths.LocalResourceFile), "")
                            .Replace(Localization.GetString(LocalizedKeys.XElement_HtmlItalic.ToString(), FilePaths.LocalResourceFile), "")
                            .Replace(Localization.GetString(LocalizedKeys.XElement_HtmlItalicEnd.ToString(), FilePaths.LocalResourceFile), "")
                            .Replace(Localization.GetString(LocalizedKeys.XElement_HtmlUnderline.ToString(), FilePaths.LocalResourceFile), "")
                            .Replace(Localization.GetString(LocalizedKeys.XElement_HtmlUnderlineEnd.ToString(), FilePaths.LocalResourceFile), "")
                            .Replace(Localization.GetString(LocalizedKeys.XElement_HtmlBreak.ToString(), FilePaths.LocalResourceFile), "")
                            .Replace(Localization.GetString(LocalizedKeys.XElement_HtmlBreakSpace.ToString(), FilePaths.LocalResourceFile), "")
                            .Replace(Localization.GetString(LocalizedKeys.XElement_HtmlBreakClose.ToString(), FilePaths.LocalResourceFile), "")
                            .Replace(Localization.GetString(LocalizedKeys.XElement_HtmlBreakSelf.ToString(), FilePaths.LocalResourceFile), "")
                            .Replace(Localization.GetString(LocalizedKeys.XElement_HtmlNewLine.ToString(), FilePaths.LocalResourceFile), "");

                        // Prompts and values are appended in document order into a single HTML
                        // string.
                        htmlResult += Localization.GetString(LocalizedKeys.XElement_HtmlBreakSpace.ToString(), FilePaths.LocalResourceFile) + HttpUtility.HtmlEncode(columnHtmlTemplate) + Localization.GetString(LocalizedKeys.XElement_HtmlStrongColon.ToString(), FilePaths.LocalResourceFile);
                        // Each value is encoded and wrapped on its own.
                        foreach (var value in element.GetValues())
                        {
                            htmlResult += Localization.GetString(LocalizedKeys.XElement_HtmlBreakSpace.ToString(), FilePaths.LocalResourceFile) + HttpUtility.HtmlEncode(value) + Localization.GetString(LocalizedKeys.XElement_HtmlBreakClose.ToString(), FilePaths.LocalResourceFile);
                        }
                    }
                }
                // The literal receives HTML built from encoded text, so user-entered answers
                // render as text.
                CheckoutDynamicFormResultLiteral.Text = htmlResult;
            }

            // When any product is quoted, the whole totals panel is hidden and none of its labels
            // are filled.
            if (salesOrderSet.HasQuotedProduct)
            {
                // The labels keep whatever text they had before; only the panel's visibility
                // changes.
                TotalAmountPanel.Visible = false;
            }
            else
            {
                TotalAmountPanel.Visible = true;

                // The line-item discount total is formatted as is, with no tax variant.
                TotalSalesOrderDetailDiscountLabel.Text = CurrencyController.Instance.FormatCurrency(PortalId, salesOrderSet.TotalSalesOrderDetailDiscountAmount);
                // Subtotal, shipping and handling all follow the same ShowWithTax choice as the
                // per-row totals.
                SubTotalLabel.Text = (Configuration.GeneralPriceDisplayMode == (int)PriceDisplayModeType.ShowWithTax) ?
                    CurrencyController.Instance.FormatCurrency(PortalId, salesOrderSet.SubTotalAmount, salesOrderSet.SubTotalAmountWithTax) :
                    CurrencyController.Instance.FormatCurrency(PortalId, salesOrderSet.SubTotalAmount);
                ShippingLabel.Text = (Configuration.GeneralPriceDisplayMode == (int)PriceDisplayModeType.ShowWithTax) ?
                    CurrencyController.Instance.FormatCurrency(PortalId, salesOrderSet.TotalShippingAmount, salesOrderSet.TotalShippingAmountWithTax) :
                    CurrencyController.Instance.FormatCurrency(PortalId, salesOrderSet.TotalShippingAmount);
                HandlingLabel.Text = (Configuration.GeneralPriceDisplayMode == (int)PriceDisplayModeType.ShowWithTax) ?
                    CurrencyController.Instance.FormatCurrency(PortalId, salesOrderSet.TotalHandlingAmount, salesOrderSet.TotalHandlingAmountWithTax) :
                    CurrencyController.Instance.FormatCurrency(PortalId, salesOrderSet.TotalHandlingAmount);
                // Tax is always shown as a single amount, whatever the display mode.
                TaxesLabel.Text = CurrencyController.Instance.FormatCurrency(PortalId, salesOrderSet.TotalTaxAmount);
                // Calculate savings
                TotalDiscountLabel.Text = CurrencyController.Instance.FormatCurrency(PortalId, salesOrderSet.TotalSavingsAmount);
                // Savings count only when negative, so the panel appears only for a value below
                // zero; zero or positive hides it.
                TotalDiscountPanel.Visible = (salesOrderSet.TotalSavingsAmount < 0);
                //Total
                TotalLabel.Text = CurrencyController.Instance.FormatCurrency(PortalId, salesOrderSet.TotalAmount);
                // Payments already recorded on the order and the amounts in salesPayments are
                // added and then negated; an empty salesPayments sums to 0. Example: total 100,
                // received 30 and pending payments of 20 give received = -50.
                var received = decimal.MinusOne * (salesOrderSet.TotalPaymentReceived + salesPayments.Sum(sp => sp.Amount));
                // The payment label shows the negated sum, for example -50.
                TotalPaymentLabel.Text = CurrencyController.Instance.FormatCurrency(PortalId, received);
                // Adding the negative received amount gives the balance: 100 + (-50) = 50.
                BalanceDueLabel.Text = CurrencyController.Instance.FormatCurrency(PortalId, salesOrderSet.TotalAmount + received);
                //Qualified reward points
                RewardsPointQualifiedPanel.Visible = Configuration.RewardsPointActive && Configuration.RewardsPointRewardOrderActive;
                // The qualified points text is set whether or not the rewards panel is visible.
                RewardsPointQualifiedLabel.Text = salesOrderSet.RewardsPointsQualified.ToString();
            }
        }
    }
}
