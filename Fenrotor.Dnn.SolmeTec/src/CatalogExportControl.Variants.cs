/*
 * Builds an in-memory table of a portal's active product variants, one row per variant, for
 * catalog export. GetCatalog picks its variants in one of two ways: it takes a single product's
 * variants when ProductID has a value, or every active variant in the portal when it does not. It
 * orders them by product id. It then joins each variant to its product, distributor, manufacturer
 * and warehouse through id-keyed lookups that are loaded once before the loop. Date values are
 * shifted from UTC into the portal time zone and written as text, and localized fields pass
 * through ContentLocale.GetValue.
 */
using System;
using System.Data;
using System.Linq;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;

namespace Fenrotor.Dnn.SolmeTec
{
    public partial class CatalogExportControl : StorefrontPortalModuleBase
    {
        /// <summary>
        /// Returns a table with a fixed set of untyped columns, one row per exported variant.
        /// Variants whose product is not among the portal's active products are dropped rather than
        /// causing an error. The result can have zero rows, but the columns are always present.
        /// </summary>
        private DataTable GetCatalog()
        {
            ProductController productController = new ProductController();
            // Ordering by ProductID keeps all variants of one product next to each other in the
            // output. Enumerable.OrderBy is a stable sort, so variants with the same product keep
            // the order in which the controller returned them.
            IOrderedEnumerable<ProductVariant> productVariants;
            // When ProductID has a value, the export is limited to that one product. Otherwise it
            // covers the whole portal.
            if (ProductID != null)
            {
                Product originProduct = productController.GetProduct(ProductID.Value);
                // Rejects a product that is flagged deleted or belongs to a different portal than
                // this module's. The same exception message is used for both cases, so the caller
                // cannot tell which check failed.
                if (originProduct.Deleted || originProduct.PortalID != this.PortalId)
                {
                    throw new ArgumentException("Could not find source product");
                }
                ProductVariantController productVariantController = new ProductVariantController();
                // Only this product's active variants are fetched. Each one is still matched
                // against productLookup below, so it is exported only if its product is also in
                // the portal's active product list.
                productVariants = productVariantController.GetActiveProductVariants(ProductID.Value).OrderBy(p => p.ProductID);
            }
            else
            {
                ProductVariantController productVariantController = new ProductVariantController();
                productVariants = productVariantController.GetActiveProductVariantsByPortal(this.PortalId).OrderBy(p => p.ProductID);
            }

            // ToLookup returns an empty sequence for an id it does not contain, so FirstOrDefault
            // gives null instead of throwing. If two products share an id, the first one in the
            // source order is used.
            ILookup<int, Product> productLookup = productController.GetActiveProducts(this.PortalId).ToLookup(p => p.ProductID);
            ILookup<int, Distributor> distributorLookup;
            ILookup<int, Manufacturer> manufacturerLookup;
            ILookup<int, Warehouse> warehouseLookup;
            DistributorController distributorController = new DistributorController();
            // Distributors, manufacturers and warehouses are each loaded once for the portal, so
            // the loop below resolves their keys in memory instead of making one call per variant.
            distributorLookup = distributorController.GetDistributors(this.PortalId).ToLookup(d => d.DistributorID);
            ManufacturerController manufacturerController = new ManufacturerController();
            manufacturerLookup = manufacturerController.GetManufacturers(this.PortalId).ToLookup(m => m.ManufacturerID);
            WarehouseController warehouseController = new WarehouseController();
            // Warehouses come from the active-only query. A variant that points at a warehouse not
            // returned here finds no match, and its warehouse_key stays empty.
            warehouseLookup = warehouseController.GetActiveWarehouses(this.PortalId).ToLookup(w => w.WarehouseID);

            // No data type is given for any column, so each column defaults to string, and numbers
            // and booleans assigned later are stored as their string conversion. The order of
            // these Add calls fixes the column order of the table.
            DataTable table = new DataTable();
            // row_type is filled with a constant marker for every row this method produces, which
            // identifies the row kind in the export.
            table.Columns.Add("row_type");
            table.Columns.Add("product_variant_id");
            table.Columns.Add("product_variant_key");
            table.Columns.Add("allow_comparison");
            table.Columns.Add("allow_recurring_orders");
            table.Columns.Add("allow_rewards_points");
            table.Columns.Add("availability_rule");
            table.Columns.Add("base_price");
            table.Columns.Add("booking_rule");
            table.Columns.Add("buying_guide");
            table.Columns.Add("buying_guide_name");
            table.Columns.Add("create_date");
            table.Columns.Add("depth");
            table.Columns.Add("display_order");
            table.Columns.Add("distributor_id");
            table.Columns.Add("distributor_key");
            table.Columns.Add("distributor_sku");
            table.Columns.Add("download_file");
            table.Columns.Add("dynamic_form_code");
            table.Columns.Add("extension");
            table.Columns.Add("faq");
            table.Columns.Add("faq_name");
            table.Columns.Add("handling_price");
            table.Columns.Add("height");
            table.Columns.Add("inventory");
            table.Columns.Add("inventory_empty_behavior");
            table.Columns.Add("inventory_unit_type");
            table.Columns.Add("manufacturer_id");
            table.Columns.Add("manufacturer_key");
            table.Columns.Add("manufacturer_sku");
            table.Columns.Add("max_booking_date");
            table.Columns.Add("max_booking_time");
            table.Columns.Add("max_inventory");
            table.Columns.Add("max_order_quantity");
            table.Columns.Add("max_order_unit");
            table.Columns.Add("meta_description");
            table.Columns.Add("meta_keywords");
            table.Columns.Add("min_booking_date");
            table.Columns.Add("min_booking_time");
            table.Columns.Add("min_inventory");
            table.Columns.Add("min_order_quantity");
            table.Columns.Add("min_order_unit");
            table.Columns.Add("modifier_rule");
            table.Columns.Add("msrp");
            table.Columns.Add("name");
            table.Columns.Add("overview");
            table.Columns.Add("overview_name");
            table.Columns.Add("package_type");
            table.Columns.Add("page_title");
            table.Columns.Add("place_order_action_rule");
            table.Columns.Add("preorder_interval");
            table.Columns.Add("price_text");
            table.Columns.Add("product_cost");
            table.Columns.Add("product_id");
            table.Columns.Add("product_key");
            table.Columns.Add("promotion_rule");
            table.Columns.Add("promotion_start_date");
            table.Columns.Add("promotion_stop_date");
            table.Columns.Add("published");
            table.Columns.Add("recurring_interval");
            table.Columns.Add("recurring_interval_type");
            table.Columns.Add("recurring_max_repeat");
            table.Columns.Add("recurring_min_repeat");
            table.Columns.Add("require_handling");
            table.Columns.Add("require_shipping");
            table.Columns.Add("reward_points");
            table.Columns.Add("right_definition_id");
            table.Columns.Add("sales_type");
            table.Columns.Add("shipping_code");
            table.Columns.Add("shipping_price");
            table.Columns.Add("sku");
            table.Columns.Add("specifications");
            table.Columns.Add("specifications_name");
            table.Columns.Add("start_date");
            table.Columns.Add("start_recurring_date");
            table.Columns.Add("start_recurring_interval");
            table.Columns.Add("start_recurring_interval_type");
            table.Columns.Add("stop_date");
            table.Columns.Add("summary");
            table.Columns.Add("tax_class_id");
            table.Columns.Add("terms");
            table.Columns.Add("terms_name");
            table.Columns.Add("universal_product_code");
            table.Columns.Add("update_date");
            table.Columns.Add("url_name");
            table.Columns.Add("voucher_definition_id");
            table.Columns.Add("warehouse_id");
            table.Columns.Add("warehouse_key");
            table.Columns.Add("weight");
            table.Columns.Add("width");

            foreach (ProductVariant productVariant in productVariants)
            {
                // A variant is exported only when its product is found among the active products
                // loaded at the start. Otherwise the variant is silently skipped.
                Product product = productLookup[productVariant.ProductID].FirstOrDefault();
                if (product != null)
                {
                    DataRow row = table.NewRow();
                    row["row_type"] = "CATALOG_PRODUCT_VARIANT";
                    row["product_variant_id"] = productVariant.ProductVariantID;
                    row["product_variant_key"] = productVariant.ProductVariantKey;
                    row["allow_comparison"] = productVariant.AllowProductComparison;
                    row["allow_recurring_orders"] = productVariant.AllowRecurringGroupOrders;
                    row["allow_rewards_points"] = productVariant.AllowRewardsPoint;
                    row["availability_rule"] = productVariant.AvailabilityRule;
                    row["base_price"] = productVariant.BasePrice;
                    row["booking_rule"] = productVariant.BookingRule;
                    // Localized text fields go through ContentLocale.GetValue rather than being
                    // copied directly. The same pattern is used for every name, text and meta
                    // field below.
                    row["buying_guide"] = ContentLocale.GetValue(productVariant.BuyingGuide);
                    row["buying_guide_name"] = ContentLocale.GetValue(productVariant.BuyingGuideName);
                    // CreateDate is not nullable, so it is always converted. The custom format
                    // writes the year with at least three digits, a literal T separator and a
                    // 24-hour clock. There is no offset suffix, so the text carries the portal's
                    // local time without saying which zone it is in.
                    row["create_date"] = TimeZoneInfo.ConvertTimeFromUtc(productVariant.CreateDate, this.PortalSettings.TimeZone).ToString("yyy-MM-ddTHH:mm:ss");
                    row["depth"] = productVariant.Depth;
                    row["display_order"] = productVariant.DisplayOrder;
                    // The raw id is written even when it is null. The matching distributor_key is
                    // filled only when an id exists.
                    row["distributor_id"] = productVariant.DistributorID;
                    if (productVariant.DistributorID != null)
                    {
                        // Takes the first distributor with this id from the lookup loaded earlier.
                        // When the variant has no distributor, the key column is left unset.
                        row["distributor_key"] = distributorLookup[productVariant.DistributorID.Value].FirstOrDefault().DistributorKey;
                    }

                    row["distributor_sku"] = productVariant.DistributorSKU;
                    row["download_file"] = productVariant.DownloadFile;
                    row["dynamic_form_code"] = productVariant.DynamicFormCode;
                    row["extension"] = productVariant.Extension;
                    row["faq"] = ContentLocale.GetValue(productVariant.FAQ);
                    row["faq_name"] = ContentLocale.GetValue(productVariant.FAQName);
                    row["handling_price"] = productVariant.HandlingPrice;
                    row["height"] = productVariant.Height;
                    row["inventory"] = productVariant.Inventory;
                    row["inventory_empty_behavior"] = productVariant.InventoryEmptyBehavior;
                    row["inventory_unit_type"] = productVariant.InventoryUnitType;
                    row["manufacturer_id"] = productVariant.ManufacturerID;
                    if (productVariant.ManufacturerID != null)
                    {
                        // Same pattern as the distributor: the manufacturer key is filled only
                        // when the variant has a manufacturer id.
                        row["manufacturer_key"] = manufacturerLookup[productVariant.ManufacturerID.Value].FirstOrDefault().ManufacturerKey;
                    }

                    row["manufacturer_sku"] = productVariant.ManufacturerSKU;
                    // Nullable dates are converted only when present, and are otherwise set to
                    // null. The same conditional form is used for the booking, promotion, start,
                    // recurring and stop dates below.
                    row["max_booking_date"] = productVariant.MaxBookingDate != null ? TimeZoneInfo.ConvertTimeFromUtc((DateTime)productVariant.MaxBookingDate, this.PortalSettings.TimeZone).ToString("yyy-MM-ddTHH:mm:ss") : null;
                    // The hh specifier writes only the hours part, 00 to 23, and drops any whole
                    // days. For example, a span of one day, 2 hours and 30 minutes is written as
                    // "02:30:00".
                    row["max_booking_time"] = productVariant.MaxBookingTime != null ? ((TimeSpan)productVariant.MaxBookingTime).ToString(@"hh\:mm\:ss") : null;
                    row["max_inventory"] = productVariant.MaxInventory;
                    row["max_order_quantity"] = productVariant.MaxOrderQuantity;
                    row["max_order_unit"] = productVariant.MaxOrderUnit;
                    row["meta_description"] = ContentLocale.GetValue(productVariant.MetaDescription);
                    row["meta_keywords"] = ContentLocale.GetValue(productVariant.MetaKeywords);
                    row["min_booking_date"] = productVariant.MinBookingDate != null ? TimeZoneInfo.ConvertTimeFromUtc((DateTime)productVariant.MinBookingDate, this.PortalSettings.TimeZone).ToString("yyy-MM-ddTHH:mm:ss") : null;
                    row["min_booking_time"] = productVariant.MinBookingTime != null ? ((TimeSpan)productVariant.MinBookingTime).ToString(@"hh\:mm\:ss") : null;
                    row["min_inventory"] = productVariant.MinInventory;
                    row["min_order_quantity"] = productVariant.MinOrderQuantity;
                    row["min_order_unit"] = productVariant.MinOrderUnit;
                    row["modifier_rule"] = productVariant.ModifierRule;
                    row["msrp"] = productVariant.MSRP;
                    row["name"] = ContentLocale.GetValue(productVariant.Name);
                    row["overview"] = ContentLocale.GetValue(productVariant.Overview);
                    row["overview_name"] = ContentLocale.GetValue(productVariant.OverviewName);
                    row["package_type"] = productVariant.PackageType;
                    row["page_title"] = ContentLocale.GetValue(productVariant.PageTitle);
                    row["place_order_action_rule"] = productVariant.PlaceOrderActionRule;
                    row["preorder_interval"] = productVariant.PreorderInterval;
                    row["price_text"] = ContentLocale.GetValue(productVariant.PriceText);
                    row["product_cost"] = productVariant.ProductCost;
                    row["product_id"] = productVariant.ProductID;
                    // The lookup is repeated here, but the same product was already found and
                    // checked for null before the row was created, so this read always finds it.
                    row["product_key"] = productLookup[productVariant.ProductID].FirstOrDefault().ProductKey;
                    row["promotion_rule"] = productVariant.PromotionRule;
                    // Promotion start and stop are converted independently. Either one can be null
                    // while the other has a value.
                    row["promotion_start_date"] = productVariant.PromotionStartDate != null ? TimeZoneInfo.ConvertTimeFromUtc((DateTime)productVariant.PromotionStartDate, this.PortalSettings.TimeZone).ToString("yyy-MM-ddTHH:mm:ss") : null;
                    row["promotion_stop_date"] = productVariant.PromotionStopDate != null ? TimeZoneInfo.ConvertTimeFromUtc((DateTime)productVariant.PromotionStopDate, this.PortalSettings.TimeZone).ToString("yyy-MM-ddTHH:mm:ss") : null;
                    row["published"] = productVariant.Published;
                    row["recurring_interval"] = productVariant.RecurringInterval;
                    row["recurring_interval_type"] = productVariant.RecurringIntervalType;
                    row["recurring_max_repeat"] = productVariant.RecurringMaxRepeat;
                    row["recurring_min_repeat"] = productVariant.RecurringMinRepeat;
                    row["require_handling"] = productVariant.RequireHandling;
                    row["require_shipping"] = productVariant.RequireShipping;
                    row["reward_points"] = productVariant.RewardPoints;
                    row["right_definition_id"] = productVariant.RightDefinitionID;
                    row["sales_type"] = productVariant.SalesType;
                    row["shipping_code"] = productVariant.ShippingCode;
                    row["shipping_price"] = productVariant.ShippingPrice;
                    row["sku"] = productVariant.SKU;
                    row["specifications"] = ContentLocale.GetValue(productVariant.Specifications);
                    row["specifications_name"] = ContentLocale.GetValue(productVariant.SpecificationsName);
                    // start_date and stop_date use the same UTC-to-portal-time conversion and text
                    // format as create_date, but only when a value is present.
                    row["start_date"] = productVariant.StartDate != null ? TimeZoneInfo.ConvertTimeFromUtc((DateTime)productVariant.StartDate, this.PortalSettings.TimeZone).ToString("yyy-MM-ddTHH:mm:ss") : null;
                    row["start_recurring_date"] = productVariant.StartRecurringDate != null ? TimeZoneInfo.ConvertTimeFromUtc((DateTime)productVariant.StartRecurringDate, this.PortalSettings.TimeZone).ToString("yyy-MM-ddTHH:mm:ss") : null;
                    row["start_recurring_interval"] = productVariant.StartRecurringInterval;
                    row["start_recurring_interval_type"] = productVariant.StartRecurringIntervalType;
                    row["stop_date"] = productVariant.StopDate != null ? TimeZoneInfo.ConvertTimeFromUtc((DateTime)productVariant.StopDate, this.PortalSettings.TimeZone).ToString("yyy-MM-ddTHH:mm:ss") : null;
                    row["summary"] = ContentLocale.GetValue(productVariant.Summary);
                    row["tax_class_id"] = productVariant.TaxClassID;
                    row["terms"] = ContentLocale.GetValue(productVariant.Terms);
                    row["terms_name"] = ContentLocale.GetValue(productVariant.TermsName);
                    row["universal_product_code"] = productVariant.UniversalProductCode;
                    // UpdateDate is not nullable, and like CreateDate it is always converted.
                    row["update_date"] = TimeZoneInfo.ConvertTimeFromUtc(productVariant.UpdateDate, this.PortalSettings.TimeZone).ToString("yyy-MM-ddTHH:mm:ss");
                    row["url_name"] = ContentLocale.GetValue(productVariant.UrlName);
                    row["voucher_definition_id"] = productVariant.VoucherDefinitionID;
                    row["warehouse_id"] = productVariant.WarehouseID;
                    // Unlike the distributor and manufacturer branches, this branch checks the
                    // lookup result for null. A warehouse id that does not match an active
                    // warehouse leaves warehouse_key empty while warehouse_id is still written.
                    if (productVariant.WarehouseID != null)
                    {
                        Warehouse warehouse = warehouseLookup[productVariant.WarehouseID.Value].FirstOrDefault();
                        if (warehouse != null)
                        {
                            row["warehouse_key"] = warehouse.WarehouseKey;
                        }
                    }

                    row["weight"] = productVariant.Weight;
                    row["width"] = productVariant.Width;
                    // The row is attached to the table only after every column has been assigned.
                    // Rows skipped for a missing product never reach the table.
                    table.Rows.Add(row);
                }
            }

            // Rows appear in the product-id order set when the variants were read, with source
            // order kept among variants of the same product.
            return table;
        }
    }
}
