/*
 * Imports product variants for the current portal from a DataTable, one row at a time, inside a
 * single ReadCommitted transaction. Each row's status text chooses one of three paths: create a
 * new variant, load an existing one by id and overwrite its fields, or delete one by id.
 * Distributor, manufacturer, product and warehouse names are resolved through lookups that are
 * built once before the loop. Any failure rolls back the whole import and is rethrown with the
 * failing row's line number. Only after a successful import are the caches cleared and the detail
 * modules synchronized, and the number of rows read is returned.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Shipping;
using System.Transactions;
using System.Xml.Linq;

namespace Fenrotor.Dnn.SolmeTec
{
	public partial class CatalogImportControl : Fenrotor.Dnn.SolmeTec.StorefrontPortalModuleBase
	{
        /// <summary>
        /// Returns dt.Rows.Count, because lineNumber is raised once for every row, including blank
        /// and skipped ones. Throws ArgumentException on the first bad row, and by then nothing
        /// from the import has been committed.
        /// </summary>
        private int ImportCatalog(DataTable dt)
        {
            // These two controllers are reused for every row and again after the transaction, to
            // clear their caches.
            ProductController productController = new ProductController();
            ProductVariantController productVariantController = new ProductVariantController();
            // The product lookup only sees active products, so a row that names an inactive
            // product by name fails with the unknown-name error. A product id given directly is
            // not checked against this lookup. ToLookup tolerates duplicate names, and the later
            // FirstOrDefault calls pick the first match.
            ILookup<string, Product> productLookup = productController.GetActiveProducts(PortalId).ToLookup(x => Fenrotor.Data.Dnn.ContentLocale.GetValue(x.Name));
            // Unlike products and warehouses, distributors and manufacturers are fetched without
            // an active filter. All four lookups are keyed by the text ContentLocale.GetValue
            // returns for each entity's Name.
            ILookup<string, Distributor> distributorLookup = (new DistributorController()).GetDistributors(PortalId).ToLookup(x => Fenrotor.Data.Dnn.ContentLocale.GetValue(x.Name));
            ILookup<string, Manufacturer> manufacturerLookup = (new ManufacturerController()).GetManufacturers(PortalId).ToLookup(x => Fenrotor.Data.Dnn.ContentLocale.GetValue(x.Name));
            ILookup<string, Warehouse> warehouseLookup = (new WarehouseController()).GetActiveWarehouses(PortalId).ToLookup(x => Fenrotor.Data.Dnn.ContentLocale.GetValue(x.Name));
            int lineNumber = 1;
            // Declared outside the loop and reset to null for each row, so one row's state never
            // carries over to the next.
            ProductVariant productVariant;

            // Required joins an ambient transaction if one exists. Then Complete alone does not
            // commit, and the outer scope decides. If Complete is never reached, disposing the
            // scope rolls back every insert, update and delete made in the loop.
            using (var scope = new TransactionScope(TransactionScopeOption.Required, new TransactionOptions { IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted }))
            {
                try
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        // Raised before the emptiness check, so blank rows still count toward both
                        // the reported line number and the return value.
                        lineNumber++;
                        // Rows that IsLineNotEmpty rejects are skipped entirely, with no status
                        // check and no database work.
                        if (IsLineNotEmpty(dr))
                        {
                            productVariant = null;
                            // ToLower uses the current culture, so the status comparison ignores
                            // the letter case of the cell.
                            var StatusText = dr[HiddenStrings.StringTable.GetString(408196)].ToString().ToLower();
                            if (StatusText == HiddenStrings.StringTable.GetString(408206))
                            {
                                // A new variant keeps ProductVariantID 0, which later sends it to
                                // Insert rather than Update. CreateDate is set only on this path,
                                // so updates keep their original creation time.
                                productVariant = new ProductVariant { CreateDate = DateTime.UtcNow };
                            }
                            else if (StatusText == HiddenStrings.StringTable.GetString(408212))
                            {
                                // The id cell is parsed with int.Parse. An empty or non-numeric
                                // cell throws, and the catch below turns that into a line-numbered
                                // error.
                                productVariant = productVariantController.GetActiveProductVariant(int.Parse(dr[HiddenStrings.StringTable.GetString(408218)].ToString()));
                                if (productVariant == null)
                                {
                                    throw new ArgumentException(HiddenStrings.StringTable.GetString(408254));
                                }
                            }
                            else if (StatusText == HiddenStrings.StringTable.GetString(408380))
                            {
                                // The delete path ignores every other column: a missing or
                                // inactive variant is skipped silently, and continue jumps past
                                // the field mapping and the save.
                                productVariant = productVariantController.GetActiveProductVariant(int.Parse(dr[HiddenStrings.StringTable.GetString(408386)].ToString()));
                                if (productVariant != null)
                                {
                                    productVariantController.DeleteProductVariant(productVariant);
                                }
                                continue;
                            }
                            else
                            {
                                // Rows whose status matches none of the three values are skipped
                                // without an error, though they are still counted.
                                continue;
                            }
                            // bool.Parse accepts only "true" or "false" in any letter case,
                            // optionally surrounded by whitespace. Values such as "1", "yes" or an
                            // empty cell throw and fail the import.
                            productVariant.AllowProductComparison = bool.Parse(dr[HiddenStrings.StringTable.GetString(408422)].ToString());
                            productVariant.AllowRecurringGroupOrders = bool.Parse(dr[HiddenStrings.StringTable.GetString(408470)].ToString());
                            productVariant.AllowRewardsPoint = bool.Parse(dr[HiddenStrings.StringTable.GetString(408524)].ToString());
                            // An empty cell clears the rule to null. Any non-empty cell must be
                            // well-formed XML, or XElement.Parse throws and the whole import rolls
                            // back. The same pattern holds for the other rule and XML fields
                            // below.
                            productVariant.AvailabilityRule = string.IsNullOrEmpty(dr[HiddenStrings.StringTable.GetString(408562)].ToString()) ? null : XElement.Parse(dr[HiddenStrings.StringTable.GetString(408598)].ToString());
                            // Parsing with the invariant culture makes "12.50" always mean twelve
                            // and a half, whatever the server culture is. The int.Parse calls pass
                            // no culture and use the current one.
                            productVariant.BasePrice = decimal.Parse(dr[HiddenStrings.StringTable.GetString(408634)].ToString(), System.Globalization.CultureInfo.InvariantCulture);
                            productVariant.BookingRule = string.IsNullOrEmpty(dr[HiddenStrings.StringTable.GetString(408656)].ToString()) ? null : XElement.Parse(dr[HiddenStrings.StringTable.GetString(408682)].ToString());
                            // The variant's current value goes to SetValue together with the cell
                            // text, so on updates the existing localized content is the starting
                            // point. For new variants that value is whatever the fresh object
                            // holds.
                            productVariant.BuyingGuide = Fenrotor.Data.Dnn.ContentLocale.SetValue(productVariant.BuyingGuide, dr[HiddenStrings.StringTable.GetString(408708)].ToString());
                            productVariant.BuyingGuideName = Fenrotor.Data.Dnn.ContentLocale.SetValue(productVariant.BuyingGuideName, dr[HiddenStrings.StringTable.GetString(408734)].ToString());
                            productVariant.Depth = double.Parse(dr[HiddenStrings.StringTable.GetString(408768)].ToString(), System.Globalization.CultureInfo.InvariantCulture);
                            productVariant.DisplayOrder = int.Parse(dr[HiddenStrings.StringTable.GetString(408782)].ToString());
                            // An explicit id takes priority over a name. The name column is
                            // consulted only when the id cell is empty, and when both are empty
                            // the distributor is cleared to null. An id given directly is not
                            // checked against the lookup.
                            if (!string.IsNullOrEmpty(dr[HiddenStrings.StringTable.GetString(408810)].ToString()))
                            {
                                productVariant.DistributorID = int.Parse(dr[HiddenStrings.StringTable.GetString(408840)].ToString());
                            }
                            else if (!string.IsNullOrEmpty(dr[HiddenStrings.StringTable.GetString(408870)].ToString()))
                            {
                                if (distributorLookup.Contains(dr[HiddenStrings.StringTable.GetString(408902)].ToString()))
                                {
                                    // When several distributors share the same name, the first one
                                    // in the lookup group is used.
                                    productVariant.DistributorID = distributorLookup[dr[HiddenStrings.StringTable.GetString(408934)].ToString()].FirstOrDefault().DistributorID;
                                }
                                else
                                {
                                    // A non-empty name that matches no distributor stops the
                                    // import instead of leaving the field empty, so typos surface
                                    // as errors.
                                    throw new ArgumentException(HiddenStrings.StringTable.GetString(408966));
                                }
                            }
                            else
                            {
                                productVariant.DistributorID = null;
                            }
                            // Empty cells become null, not empty strings, for the optional text
                            // columns such as this SKU.
                            productVariant.DistributorSKU = string.IsNullOrEmpty(dr[HiddenStrings.StringTable.GetString(409028)].ToString()) ? null : dr[HiddenStrings.StringTable.GetString(409060)].ToString();
                            // Unlike the neighbouring text fields, the download file is stored as
                            // the raw cell text, so an empty cell stores an empty string rather
                            // than null.
                            productVariant.DownloadFile = dr[HiddenStrings.StringTable.GetString(409092)].ToString();
                            productVariant.DynamicFormCode = string.IsNullOrEmpty(dr[HiddenStrings.StringTable.GetString(409120)].ToString()) ? null : XElement.Parse(dr[HiddenStrings.StringTable.GetString(409154)].ToString());
                            productVariant.Extension = string.IsNullOrEmpty(dr[HiddenStrings.StringTable.GetString(409188)].ToString()) ? null : XElement.Parse(dr[HiddenStrings.StringTable.GetString(409210)].ToString());
                            productVariant.FAQ = Fenrotor.Data.Dnn.ContentLocale.SetValue(productVariant.FAQ, dr[HiddenStrings.StringTable.GetString(409232)].ToString());
                            productVariant.FAQName = Fenrotor.Data.Dnn.ContentLocale.SetValue(productVariant.FAQName, dr[HiddenStrings.StringTable.GetString(409242)].ToString());
                            productVariant.HandlingPrice = decimal.Parse(dr[HiddenStrings.StringTable.GetString(409260)].ToString(), System.Globalization.CultureInfo.InvariantCulture);
                            productVariant.Height = double.Parse(dr[HiddenStrings.StringTable.GetString(409290)].ToString(), System.Globalization.CultureInfo.InvariantCulture);
                            // Empty means no inventory value (null), which is different from 0.
                            // Non-empty text must be a valid integer.
                            productVariant.Inventory = !string.IsNullOrEmpty(dr[HiddenStrings.StringTable.GetString(409306)].ToString()) ? (int?) int.Parse(dr[HiddenStrings.StringTable.GetString(409328)].ToString()) : null;
                            // Enum.ToObject does not check that the number is a defined member, so
                            // the parsed integer passes through unchanged, for example 7 stays 7.
                            // The same holds for the other enum-typed columns.
                            productVariant.InventoryEmptyBehavior = (int) Enum.ToObject(typeof(ProductInventoryEmptyBehaviorType), int.Parse(dr[HiddenStrings.StringTable.GetString(409350)].ToString()));
                            productVariant.InventoryUnitType = (int) Enum.ToObject(typeof(InventoryUnitType), int.Parse(dr[HiddenStrings.StringTable.GetString(409398)].ToString()));
                            // Manufacturer resolution follows the same id-then-name-then-null
                            // order as distributor.
                            if (!string.IsNullOrEmpty(dr[HiddenStrings.StringTable.GetString(409436)].ToString()))
                            {
                                productVariant.ManufacturerID = int.Parse(dr[HiddenStrings.StringTable.GetString(409468)].ToString());
                            }
                            else if (!string.IsNullOrEmpty(dr[HiddenStrings.StringTable.GetString(409500)].ToString()))
                            {
                                if (manufacturerLookup.Contains(dr[HiddenStrings.StringTable.GetString(409534)].ToString()))
                                {
                                    productVariant.ManufacturerID = manufacturerLookup[dr[HiddenStrings.StringTable.GetString(409568)].ToString()].FirstOrDefault().ManufacturerID;
                                }
                                else
                                {
                                    throw new ArgumentException(HiddenStrings.StringTable.GetString(409602));
                                }
                            }
                            else
                            {
                                productVariant.ManufacturerID = null;
                            }
                            productVariant.ManufacturerSKU = string.IsNullOrEmpty(dr[HiddenStrings.StringTable.GetString(409666)].ToString()) ? null : dr[HiddenStrings.StringTable.GetString(409700)].ToString();
                            // The cell is parsed as a time in the portal's time zone and stored as
                            // UTC. For a portal two hours ahead of UTC, a cell reading 10:00 is
                            // stored as 08:00 on the same day. Every date column below uses this
                            // conversion.
                            productVariant.MaxBookingDate = !string.IsNullOrEmpty(dr[HiddenStrings.StringTable.GetString(409734)].ToString()) ? (DateTime?)TimeZoneInfo.ConvertTimeToUtc(DateTime.Parse(dr[HiddenStrings.StringTable.GetString(409766)].ToString(), System.Globalization.CultureInfo.InvariantCulture), PortalSettings.TimeZone) : null;
                            // Booking times are kept as plain TimeSpan values with no time-zone
                            // shift, unlike the date columns.
                            productVariant.MaxBookingTime = !string.IsNullOrEmpty(dr[HiddenStrings.StringTable.GetString(409798)].ToString()) ? (TimeSpan?)TimeSpan.Parse(dr[HiddenStrings.StringTable.GetString(409830)].ToString(), System.Globalization.CultureInfo.InvariantCulture) : null;
                            productVariant.MaxInventory = !string.IsNullOrEmpty(dr[HiddenStrings.StringTable.GetString(409862)].ToString()) ? (int?)int.Parse(dr[HiddenStrings.StringTable.GetString(409890)].ToString()) : null;
                            productVariant.MaxOrderQuantity = !string.IsNullOrEmpty(dr[HiddenStrings.StringTable.GetString(409918)].ToString()) ? (int?)int.Parse(dr[HiddenStrings.StringTable.GetString(409954)].ToString()) : null;
                            productVariant.MaxOrderUnit = !string.IsNullOrEmpty(dr[HiddenStrings.StringTable.GetString(409990)].ToString()) ? (int?)int.Parse(dr[HiddenStrings.StringTable.GetString(410018)].ToString()) : null;
                            productVariant.MetaDescription = Fenrotor.Data.Dnn.ContentLocale.SetValue(productVariant.MetaDescription, dr[HiddenStrings.StringTable.GetString(410046)].ToString());
                            productVariant.MetaKeywords = Fenrotor.Data.Dnn.ContentLocale.SetValue(productVariant.MetaKeywords, dr[HiddenStrings.StringTable.GetString(410080)].ToString());
                            productVariant.MinBookingDate = !string.IsNullOrEmpty(dr[HiddenStrings.StringTable.GetString(410108)].ToString()) ? (DateTime?)TimeZoneInfo.ConvertTimeToUtc(DateTime.Parse(dr[HiddenStrings.StringTable.GetString(410140)].ToString(), System.Globalization.CultureInfo.InvariantCulture), PortalSettings.TimeZone) : null;
                            productVariant.MinBookingTime = !string.IsNullOrEmpty(dr[HiddenStrings.StringTable.GetString(410172)].ToString()) ? (TimeSpan?)TimeSpan.Parse(dr[HiddenStrings.StringTable.GetString(410204)].ToString(), System.Globalization.CultureInfo.InvariantCulture) : null;
                            productVariant.MinInventory = !string.IsNullOrEmpty(dr[HiddenStrings.StringTable.GetString(410236)].ToString()) ? (int?)int.Parse(dr[HiddenStrings.StringTable.GetString(410264)].ToString()) : null;
                            productVariant.MinOrderQuantity = !string.IsNullOrEmpty(dr[HiddenStrings.StringTable.GetString(410292)].ToString()) ? (int?)int.Parse(dr[HiddenStrings.StringTable.GetString(410328)].ToString()) : null;
                            productVariant.MinOrderUnit = !string.IsNullOrEmpty(dr[HiddenStrings.StringTable.GetString(410364)].ToString()) ? (int?)int.Parse(dr[HiddenStrings.StringTable.GetString(410392)].ToString()) : null;
                            productVariant.ModifierRule = string.IsNullOrEmpty(dr[HiddenStrings.StringTable.GetString(410420)].ToString()) ? null : XElement.Parse(dr[HiddenStrings.StringTable.GetString(410448)].ToString());
                            productVariant.MSRP = !string.IsNullOrEmpty(dr[HiddenStrings.StringTable.GetString(410476)].ToString()) ? (decimal?)decimal.Parse(dr[HiddenStrings.StringTable.GetString(410488)].ToString(), System.Globalization.CultureInfo.InvariantCulture) : null;
                            productVariant.Name = Fenrotor.Data.Dnn.ContentLocale.SetValue(productVariant.Name, dr[HiddenStrings.StringTable.GetString(410500)].ToString());
                            productVariant.Overview = Fenrotor.Data.Dnn.ContentLocale.SetValue(productVariant.Overview, dr[HiddenStrings.StringTable.GetString(410512)].ToString());
                            productVariant.OverviewName = Fenrotor.Data.Dnn.ContentLocale.SetValue(productVariant.OverviewName, dr[HiddenStrings.StringTable.GetString(410532)].ToString());
                            productVariant.PackageType = (int) Enum.ToObject(typeof(PackageType), int.Parse(dr[HiddenStrings.StringTable.GetString(410560)].ToString()));
                            productVariant.PageTitle = Fenrotor.Data.Dnn.ContentLocale.SetValue(productVariant.PageTitle, dr[HiddenStrings.StringTable.GetString(410586)].ToString());
                            productVariant.PlaceOrderActionRule = string.IsNullOrEmpty(dr[HiddenStrings.StringTable.GetString(410608)].ToString()) ? null : XElement.Parse(dr[HiddenStrings.StringTable.GetString(410652)].ToString());
                            // PortalID is forced to the current portal even for variants loaded by
                            // id, so a saved row always belongs to the portal running the import.
                            productVariant.PortalID = PortalId;
                            productVariant.PreorderInterval = int.Parse(dr[HiddenStrings.StringTable.GetString(410696)].ToString());
                            productVariant.PriceText = Fenrotor.Data.Dnn.ContentLocale.SetValue(productVariant.PriceText, dr[HiddenStrings.StringTable.GetString(410732)].ToString());
                            productVariant.ProductCost  = !string.IsNullOrEmpty(dr[HiddenStrings.StringTable.GetString(410754)].ToString()) ? (decimal?)decimal.Parse(dr[HiddenStrings.StringTable.GetString(410780)].ToString(), System.Globalization.CultureInfo.InvariantCulture) : null;
                            // Product follows the id-then-name order, but a product is mandatory.
                            // If both the id and name cells are empty, the row throws instead of
                            // storing null.
                            if (!string.IsNullOrEmpty(dr[HiddenStrings.StringTable.GetString(410806)].ToString()))
                            {
                                productVariant.ProductID = int.Parse(dr[HiddenStrings.StringTable.GetString(410828)].ToString());
                            }
                            else if (!string.IsNullOrEmpty(dr[HiddenStrings.StringTable.GetString(410850)].ToString()))
                            {
                                if (productLookup.Contains(dr[HiddenStrings.StringTable.GetString(410874)].ToString()))
                                {
                                    productVariant.ProductID = productLookup[dr[HiddenStrings.StringTable.GetString(410898)].ToString()].FirstOrDefault().ProductID;
                                }
                                else
                                {
                                    throw new ArgumentException(HiddenStrings.StringTable.GetString(410922));
                                }
                            }
                            else
                            {
                                throw new ArgumentException(HiddenStrings.StringTable.GetString(410976));
                            }
                            // An empty key cell gets a fresh GUID string. On an update this
                            // replaces the stored key, because the existing key is not kept when
                            // the cell is blank.
                            productVariant.ProductVariantKey = string.IsNullOrEmpty(dr[HiddenStrings.StringTable.GetString(411068)].ToString()) ? Guid.NewGuid().ToString() : dr[HiddenStrings.StringTable.GetString(411106)].ToString();
                            productVariant.PromotionRule = string.IsNullOrEmpty(dr[HiddenStrings.StringTable.GetString(411144)].ToString()) ? null : XElement.Parse(dr[HiddenStrings.StringTable.GetString(411174)].ToString());
                            productVariant.PromotionStartDate = !string.IsNullOrEmpty(dr[HiddenStrings.StringTable.GetString(411204)].ToString()) ? (DateTime?)TimeZoneInfo.ConvertTimeToUtc(DateTime.Parse(dr[HiddenStrings.StringTable.GetString(411244)].ToString(), System.Globalization.CultureInfo.InvariantCulture), PortalSettings.TimeZone) : null;
                            productVariant.PromotionStopDate = !string.IsNullOrEmpty(dr[HiddenStrings.StringTable.GetString(411284)].ToString()) ? (DateTime?)TimeZoneInfo.ConvertTimeToUtc(DateTime.Parse(dr[HiddenStrings.StringTable.GetString(411322)].ToString(), System.Globalization.CultureInfo.InvariantCulture), PortalSettings.TimeZone) : null;
                            productVariant.Published = bool.Parse(dr[HiddenStrings.StringTable.GetString(411360)].ToString());
                            // Recurring and start-recurring intervals are required integers. Empty
                            // cells fail int.Parse even for variants that do not recur.
                            productVariant.RecurringInterval = int.Parse(dr[HiddenStrings.StringTable.GetString(411382)].ToString());
                            productVariant.RecurringIntervalType = (int) Enum.ToObject(typeof(RecurringIntervalType), int.Parse(dr[HiddenStrings.StringTable.GetString(411420)].ToString()));
                            productVariant.RecurringMaxRepeat = !string.IsNullOrEmpty(dr[HiddenStrings.StringTable.GetString(411466)].ToString()) ? (int?)int.Parse(dr[HiddenStrings.StringTable.GetString(411506)].ToString()) : null;
                            productVariant.RecurringMinRepeat = !string.IsNullOrEmpty(dr[HiddenStrings.StringTable.GetString(411546)].ToString()) ? (int?)int.Parse(dr[HiddenStrings.StringTable.GetString(411586)].ToString()) : null;
                            productVariant.RequireHandling = bool.Parse(dr[HiddenStrings.StringTable.GetString(411626)].ToString());
                            productVariant.RequireShipping = bool.Parse(dr[HiddenStrings.StringTable.GetString(411660)].ToString());
                            productVariant.RewardPoints = !string.IsNullOrEmpty(dr[HiddenStrings.StringTable.GetString(411694)].ToString()) ? (int?)int.Parse(dr[HiddenStrings.StringTable.GetString(411722)].ToString()) : null;
                            productVariant.SalesType = (int) Enum.ToObject(typeof(SalesType), int.Parse(dr[HiddenStrings.StringTable.GetString(411750)].ToString()));
                            productVariant.ShippingCode = string.IsNullOrEmpty(dr[HiddenStrings.StringTable.GetString(411772)].ToString()) ? null : dr[HiddenStrings.StringTable.GetString(411800)].ToString();
                            productVariant.ShippingPrice = decimal.Parse(dr[HiddenStrings.StringTable.GetString(411828)].ToString(), System.Globalization.CultureInfo.InvariantCulture);
                            // The SKU is optional: empty text becomes null, and any other text is
                            // stored as given, without trimming.
                            productVariant.SKU = string.IsNullOrEmpty(dr[HiddenStrings.StringTable.GetString(411858)].ToString()) ? null : dr[HiddenStrings.StringTable.GetString(411868)].ToString();
                            productVariant.Specifications = Fenrotor.Data.Dnn.ContentLocale.SetValue(productVariant.Specifications, dr[HiddenStrings.StringTable.GetString(411878)].ToString());
                            productVariant.SpecificationsName = Fenrotor.Data.Dnn.ContentLocale.SetValue(productVariant.SpecificationsName, dr[HiddenStrings.StringTable.GetString(411910)].ToString());
                            productVariant.StartDate = !string.IsNullOrEmpty(dr[HiddenStrings.StringTable.GetString(411950)].ToString()) ? (DateTime?)TimeZoneInfo.ConvertTimeToUtc(DateTime.Parse(dr[HiddenStrings.StringTable.GetString(411972)].ToString(), System.Globalization.CultureInfo.InvariantCulture), PortalSettings.TimeZone) : null;
                            productVariant.StartRecurringDate = !string.IsNullOrEmpty(dr[HiddenStrings.StringTable.GetString(411994)].ToString()) ? (DateTime?)TimeZoneInfo.ConvertTimeToUtc(DateTime.Parse(dr[HiddenStrings.StringTable.GetString(412034)].ToString(), System.Globalization.CultureInfo.InvariantCulture), PortalSettings.TimeZone) : null;
                            productVariant.StartRecurringInterval = int.Parse(dr[HiddenStrings.StringTable.GetString(412074)].ToString());
                            productVariant.StartRecurringIntervalType = (int) Enum.ToObject(typeof(RecurringIntervalType), int.Parse(dr[HiddenStrings.StringTable.GetString(412122)].ToString()));
                            productVariant.StopDate = !string.IsNullOrEmpty(dr[HiddenStrings.StringTable.GetString(412178)].ToString()) ? (DateTime?)TimeZoneInfo.ConvertTimeToUtc(DateTime.Parse(dr[HiddenStrings.StringTable.GetString(412198)].ToString(), System.Globalization.CultureInfo.InvariantCulture), PortalSettings.TimeZone) : null;
                            productVariant.Summary = Fenrotor.Data.Dnn.ContentLocale.SetValue(productVariant.Summary, dr[HiddenStrings.StringTable.GetString(412218)].ToString());
                            productVariant.TaxClassID = !string.IsNullOrEmpty(dr[HiddenStrings.StringTable.GetString(412236)].ToString()) ? (int?)int.Parse(dr[HiddenStrings.StringTable.GetString(412260)].ToString()) : null;
                            productVariant.Terms = Fenrotor.Data.Dnn.ContentLocale.SetValue(productVariant.Terms, dr[HiddenStrings.StringTable.GetString(412284)].ToString());
                            productVariant.TermsName = Fenrotor.Data.Dnn.ContentLocale.SetValue(productVariant.TermsName, dr[HiddenStrings.StringTable.GetString(412298)].ToString());
                            productVariant.UniversalProductCode = string.IsNullOrEmpty(dr[HiddenStrings.StringTable.GetString(412320)].ToString()) ? null : dr[HiddenStrings.StringTable.GetString(412364)].ToString();
                            // UpdateDate is refreshed on both the create and update paths.
                            productVariant.UpdateDate = DateTime.UtcNow;
                            productVariant.UrlName = Fenrotor.Data.Dnn.ContentLocale.SetValue(productVariant.UrlName, dr[HiddenStrings.StringTable.GetString(412408)].ToString());
                            productVariant.VoucherDefinitionID  = !string.IsNullOrEmpty(dr[HiddenStrings.StringTable.GetString(412426)].ToString()) ? (int?)int.Parse(dr[HiddenStrings.StringTable.GetString(412468)].ToString()) : null;
                            // Warehouse resolution uses the active-warehouse lookup built before
                            // the loop, with the same id-then-name-then-null order.
                            if (!string.IsNullOrEmpty(dr[HiddenStrings.StringTable.GetString(412510)].ToString()))
                            {
                                productVariant.WarehouseID = int.Parse(dr[HiddenStrings.StringTable.GetString(412536)].ToString());
                            }
                            else if (!string.IsNullOrEmpty(dr[HiddenStrings.StringTable.GetString(412562)].ToString()))
                            {
                                if (warehouseLookup.Contains(dr[HiddenStrings.StringTable.GetString(412590)].ToString()))
                                {
                                    productVariant.WarehouseID = warehouseLookup[dr[HiddenStrings.StringTable.GetString(412618)].ToString()].FirstOrDefault().WarehouseID;
                                }
                                else
                                {
                                    throw new ArgumentException(HiddenStrings.StringTable.GetString(412646));
                                }
                            }
                            else
                            {
                                productVariant.WarehouseID = null;
                            }
                            productVariant.Weight = double.Parse(dr[HiddenStrings.StringTable.GetString(412704)].ToString(), System.Globalization.CultureInfo.InvariantCulture);
                            productVariant.Width = double.Parse(dr[HiddenStrings.StringTable.GetString(412720)].ToString(), System.Globalization.CultureInfo.InvariantCulture);

                            // ValidateEntity runs only after every field is assigned, so its rules
                            // see the complete row. A non-null result means the row is invalid,
                            // and its LocalMessage becomes part of the error.
                            ValidationResult result = productVariantController.ValidateEntity(productVariant, PortalId);
                            if (result != null)
                            {
                                throw new ArgumentException(HiddenStrings.StringTable.GetString(412734) + result.LocalMessage);
                            }
                            // Zero marks a variant created on the new-row path. A loaded variant
                            // carries its stored id and is updated in place.
                            if (productVariant.ProductVariantID == 0)
                            {
                                productVariantController.Insert(productVariant);
                            }
                            else
                            {
                                productVariantController.Update(productVariant);
                            }
                        }
                    }

                    // Reached only when every row succeeded. Marking the scope complete here lets
                    // its disposal commit, or defer to an ambient transaction.
                    scope.Complete();
                }
                catch (Exception ex)
                {
                    // Every failure, whether from parsing, lookup, validation or the database, is
                    // wrapped with the current line number, and the original exception is kept as
                    // InnerException. Because the throw happens inside the using block, the scope
                    // is disposed without Complete, so all earlier rows are rolled back too.
                    throw new ArgumentException(HiddenStrings.StringTable.GetString(412774) + lineNumber + HiddenStrings.StringTable.GetString(412918) + ex.Message, ex);
                }
            }

            // Cache clearing happens only after the scope is disposed, and it is reached only when
            // no exception escaped. A failed import leaves the caches untouched.
            productController.RemoveCache(PortalId);
            productVariantController.RemoveCache(PortalId);
            (new ProductPartController()).RemoveCache(PortalId);

            var mctrl = new DotNetNuke.Entities.Modules.ModuleController();
            // Every module on this portal with the product detail definition is synchronized, so
            // pages showing product details pick up the imported variants.
            foreach (DotNetNuke.Entities.Modules.ModuleInfo module in mctrl.GetModulesByDefinition(PortalId, Global.ModuleDefinitionNames.ProductDetail))
            {
                DotNetNuke.Entities.Modules.ModuleController.SynchronizeModule(module.ModuleID);
            }

            // Subtracting the starting value of 1 gives the number of rows read, including blank,
            // skipped and deleted ones.
            return lineNumber - 1;
        }
	}
}
