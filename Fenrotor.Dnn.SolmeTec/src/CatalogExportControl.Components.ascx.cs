/*
 * Builds two export sheets for a catalog, one row per product component and one per product part.
 * Each method reads rows either for one parent (when the variant or component ID property has a
 * value) or for the whole portal. It then builds keyed lookups so each row can carry its parent's
 * key beside the numeric ID. A row is kept only when its parents are found in those lookups, and
 * other rows are built and then dropped. Dates are shifted from UTC into the portal's time zone
 * and written as text in the CsvFile.DatabaseFormat pattern.
 */
using System;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;

using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Web.UI.WebControls;

using Telerik.Web.UI;
using System.Data;
using Fenrotor.Data.Dnn;

namespace Fenrotor.Dnn.SolmeTec
{
    /// <summary>
    /// Represents a DotNetNuke portal module for administrators to export a Catalog
    /// </summary>
    public partial class CatalogExportControl : StorefrontPortalModuleBase
    {
        /// <summary>
        /// Generates the 'ProductComponent' datatable sheet for
        /// the export.
        /// </summary>
        /// <returns>A <see cref="DataTable" /> object.</returns>
        private DataTable GetProductComponentSheet()
        {
            // The query is deferred and runs only when the foreach below enumerates it. Ordering
            // by ProductComponentID gives the sheet a stable row order.
            IOrderedQueryable<ProductComponent> query;
            // When ProductVariantID is set, only that variant's components are read through the
            // method named for active components; otherwise the portal-wide GetProductComponents
            // query is used.
            if (this.ProductVariantID.HasValue)
            {
                ProductComponentController productComponentController = new ProductComponentController();
                query = productComponentController.GetActiveProductComponentsByProductVariant(this.ProductVariantID.Value).OrderBy(pc => pc.ProductComponentID);
            }
            else
            {
                ProductComponentController productComponentController = new ProductComponentController();
                query = productComponentController.GetProductComponents(this.PortalId).OrderBy(pc => pc.ProductComponentID);
            }

            /// Build a variant lookup for translating productvariantid into a productvariantkey
            ILookup<int, ProductVariant> variants = new ProductVariantController().GetActiveProductVariantsByPortal(this.PortalId).ToLookup(pv => pv.ProductVariantID);

            /// Build the datatable
            DataTable productComponentTable = new DataTable();
            // Columns are added by name only, so each is a string column and every value assigned
            // below is stored as text.
            productComponentTable.Columns.Add(ProductHeaders.RowType);
            productComponentTable.Columns.Add(ProductHeaders.ProductComponentID);
            productComponentTable.Columns.Add(ProductHeaders.ProductComponentKey);
            productComponentTable.Columns.Add(ProductHeaders.ComponentType);
            productComponentTable.Columns.Add(ProductHeaders.CreateDate);
            productComponentTable.Columns.Add(ProductHeaders.DisplayOrder);
            productComponentTable.Columns.Add(ProductHeaders.Name);
            productComponentTable.Columns.Add(ProductHeaders.ProductVariantID);
            productComponentTable.Columns.Add(ProductHeaders.ProductVariantKey);
            productComponentTable.Columns.Add(ProductHeaders.UpdateDate);

            foreach (ProductComponent component in query)
            {
                DataRow productComponentRow = productComponentTable.NewRow();
                // RowType is always left empty for component rows.
                productComponentRow[ProductHeaders.RowType] = "";
                productComponentRow[ProductHeaders.ProductComponentID] = component.ProductComponentID;
                productComponentRow[ProductHeaders.ProductComponentKey] = component.ProductComponentKey;
                productComponentRow[ProductHeaders.ComponentType] = component.ComponentType;
                // ConvertTimeFromUtc treats CreateDate as UTC, so 12:00 UTC in a portal at UTC+2
                // is written as 14:00, formatted with CsvFile.DatabaseFormat.
                productComponentRow[ProductHeaders.CreateDate] = TimeZoneInfo.ConvertTimeFromUtc(component.CreateDate, PortalSettings.TimeZone).ToString(CsvFile.DatabaseFormat);
                productComponentRow[ProductHeaders.DisplayOrder] = component.DisplayOrder;
                // Name is exported through ContentLocale.GetValue rather than as stored.
                productComponentRow[ProductHeaders.Name] = ContentLocale.GetValue(component.Name);
                productComponentRow[ProductHeaders.ProductVariantID] = component.ProductVariantID;

                // A component is exported only if its variant is in the lookup built from
                // GetActiveProductVariantsByPortal. A component pointing at variant 7, when 7 is
                // absent, is filled in and then discarded. Because Contains succeeded the group is
                // non-empty, so FirstOrDefault cannot return null, and with duplicate IDs the
                // first variant's key is used.
                if (variants.Contains(component.ProductVariantID))
                {
                    // Set the productvariantkey from the lookup
                    productComponentRow[ProductHeaders.ProductVariantKey] = variants[component.ProductVariantID].FirstOrDefault().ProductVariantKey;
                    productComponentRow[ProductHeaders.UpdateDate] = TimeZoneInfo.ConvertTimeFromUtc(component.UpdateDate, PortalSettings.TimeZone).ToString(CsvFile.DatabaseFormat);

                    // NewRow only creates a detached row with the table's schema, and the row
                    // appears in the sheet only after this Add.
                    productComponentTable.Rows.Add(productComponentRow);
                }
            }

            // When no row qualifies, the table holds just its column headers.
            return productComponentTable;
        }

        /// <summary>
        /// Generates the 'ProductPart' datatable sheet for
        /// the export.
        /// </summary>
        /// <returns>A <see cref="DataTable" /> object.</returns>
        private DataTable GetProductPartSheet()
        {
            IOrderedQueryable<ProductPart> query;
            // This makes the same choice as the component sheet: one component's parts through the
            // method named for active parts, or all parts of the portal.
            if (this.ProductComponentID.HasValue)
            {
                ProductPartController productPartController = new ProductPartController();
                query = productPartController.GetActiveProductPartsByProductComponent(this.ProductComponentID.Value).OrderBy(pp => pp.ProductPartID);
            }
            else
            {
                ProductPartController productPartController = new ProductPartController();
                query = productPartController.GetProductParts(this.PortalId).OrderBy(pp => pp.ProductPartID);
            }

            /// Build lookups for translating productcomponentid into a productcomponentkey and
            /// productvariantid into a productvariantkey
            ILookup<int, ProductComponent> components = new ProductComponentController().GetProductComponents(this.PortalId).ToLookup(pc => pc.ProductComponentID);
            // The component lookup reuses the portal-wide GetProductComponents query, while the
            // variant lookup comes from GetActiveProductVariantsByPortal, as in the component
            // sheet.
            ILookup<int, ProductVariant> variants = new ProductVariantController().GetActiveProductVariantsByPortal(this.PortalId).ToLookup(pv => pv.ProductVariantID);

            /// Build the datatable
            DataTable productPartTable = new DataTable();
            // The loop below writes by column position, so the order of these sixteen Add calls
            // fixes where each value lands. Inserting or reordering a column shifts every indexed
            // assignment; for example, index 9 must stay ProductComponentKey and index 15
            // UpdateDate.
            productPartTable.Columns.Add(ProductHeaders.RowType);
            productPartTable.Columns.Add(ProductHeaders.ProductPartID);
            productPartTable.Columns.Add(ProductHeaders.CreateDate);
            productPartTable.Columns.Add(ProductHeaders.DefaultQuantity);
            productPartTable.Columns.Add(ProductHeaders.DisplayOrder);
            productPartTable.Columns.Add(ProductHeaders.MaxOrderQuantity);
            productPartTable.Columns.Add(ProductHeaders.MinOrderQuantity);
            productPartTable.Columns.Add(ProductHeaders.ModifierRule);
            productPartTable.Columns.Add(ProductHeaders.ProductComponentID);
            productPartTable.Columns.Add(ProductHeaders.ProductComponentKey);
            productPartTable.Columns.Add(ProductHeaders.ProductVariantID);
            productPartTable.Columns.Add(ProductHeaders.ProductVariantKey);
            productPartTable.Columns.Add(ProductHeaders.Selected);
            productPartTable.Columns.Add(ProductHeaders.ShowPrice);
            productPartTable.Columns.Add(ProductHeaders.ShowQuantity);
            productPartTable.Columns.Add(ProductHeaders.UpdateDate);


            foreach (ProductPart part in query)
            {
                DataRow productPartRow = productPartTable.NewRow();
                // Index 0 is RowType, left empty as in the component sheet.
                productPartRow[0] = "";
                productPartRow[1] = part.ProductPartID;
                productPartRow[2] = TimeZoneInfo.ConvertTimeFromUtc(part.CreateDate, PortalSettings.TimeZone).ToString(CsvFile.DatabaseFormat);
                productPartRow[3] = part.DefaultQuantity;
                productPartRow[4] = part.DisplayOrder;
                productPartRow[5] = part.MaxOrderQuantity;
                productPartRow[6] = part.MinOrderQuantity;
                productPartRow[7] = part.ModifierRule;
                productPartRow[8] = part.ProductComponentID;

                // A part needs both its component (checked here) and its variant (checked below)
                // in the lookups. If either is missing, the partly filled row is never added.
                if (components.Contains(part.ProductComponentID))
                {
                    // Set the productcomponentkey from the lookup
                    productPartRow[9] = components[part.ProductComponentID].FirstOrDefault().ProductComponentKey;
                    
                    // Set the productpartid
                    productPartRow[1] = part.ProductPartID;
                    productPartRow[10] = part.ProductVariantID;

                    if (variants.Contains(part.ProductVariantID))
                    {
                        // Contains guarantees a non-empty group, so FirstOrDefault cannot yield
                        // null here.
                        productPartRow[11] = variants[part.ProductVariantID].FirstOrDefault().ProductVariantKey;
                        productPartRow[12] = part.Selected;
                        productPartRow[13] = part.ShowPrice;
                        productPartRow[14] = part.ShowQuantity;
                        productPartRow[15] = TimeZoneInfo.ConvertTimeFromUtc(part.UpdateDate, PortalSettings.TimeZone).ToString(CsvFile.DatabaseFormat);

                        // This is reached only when both lookups matched. For example, a part of
                        // component 3 whose variant 9 is missing from the variant lookup is
                        // skipped.
                        productPartTable.Rows.Add(productPartRow);
                    }
                }
            }

            // Rows come out in ProductPartID order, because the query was ordered that way and
            // each kept row is appended.
            return productPartTable;
        }



    }
}
