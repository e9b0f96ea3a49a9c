/*
 * Builds three flat DataTables for a catalog export, one each from the portal's product
 * attributes, attribute groups and attribute definitions. Each method reads its records through a
 * controller and writes one row per record. Every table starts with an empty Unnamed column
 * followed by the record ID, and every date is shifted from UTC into the portal's time zone and
 * formatted with Functions.ServerSideDateTime. Only the attribute table cross-references other
 * data: it resolves definition, product and variant IDs to their keys through in-memory lookups
 * and drops rows whose references cannot be resolved. The methods share no state beyond PortalId,
 * PortalSettings, ProductID and ProductVariantID, so they can be called in any order.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;
using Fenrotor.Data.Linq;
using Fenrotor.Net;

namespace Fenrotor.Dnn.SolmeTec
{
    public partial class CatalogExportControl : StorefrontPortalModuleBase
    {
        /// <summary>
        /// Returns one row per exported attribute value. The scope is the narrowest filter that is
        /// set: a variant first, then a product, otherwise every attribute in the portal.
        /// </summary>
        private DataTable GetExportAttributeDataTable()
        {
            IQueryable<ProductAttribute> productAttributes;

            // ProductVariantID wins over ProductID when both are set, so a variant export never
            // widens to the whole product.
            if (ProductVariantID != null)
            {
                productAttributes =
                    new ProductAttributeController().GetProductAttributesByProductVariant(ProductVariantID.Value).OrderBy(pa => pa.ProductAttributeID);
            }
            else if (ProductID != null)
            {
                productAttributes =
                    new ProductAttributeController().GetProductAttributesByProduct(ProductID.Value).OrderBy(pa => pa.ProductAttributeID);
            }
            else
            {
                productAttributes = new ProductAttributeController().GetProductAttributes(PortalId).OrderBy(pa => pa.ProductAttributeID);
            }

            // The lookups are built once per call, so each attribute resolves its keys without
            // another query. ToLookup tolerates duplicate IDs, and First() below takes the
            // earliest match. Only active products and variants are loaded, which is what lets
            // inactive ones drop out in the loop.
            var products = new ProductController().GetActiveProducts(PortalId).ToLookup(p => p.ProductID);
            var productVariants = new ProductVariantController().GetActiveProductVariantsByPortal(PortalId);
            var productVariantLookup = productVariants.ToLookup(pv => pv.ProductVariantID);
            var productAttributeDefinitions = new ProductAttributeDefinitionController().GetProductAttributeDefinitions(PortalId).ToLookup(pad => pad.ProductAttributeDefinitionID);
            // The columns are added without a DataType, so each one is a string column.
            var exportDataTable = new DataTable();

            // The leading Unnamed column is always written as an empty string, in all three
            // tables.
            exportDataTable.Columns.Add("Unnamed");
            exportDataTable.Columns.Add("ProductAttributeID");
            exportDataTable.Columns.Add("BooleanValue");
            exportDataTable.Columns.Add("CreateDate");
            exportDataTable.Columns.Add("DecimalValue");
            exportDataTable.Columns.Add("IntegerValue");
            exportDataTable.Columns.Add("ProductAttributeDefinitionID");
            exportDataTable.Columns.Add("ProductAttributeDefinitionKey");
            exportDataTable.Columns.Add("ProductID");
            exportDataTable.Columns.Add("ProductKey");
            exportDataTable.Columns.Add("ProductVariantID");
            exportDataTable.Columns.Add("ProductVariantKey");
            exportDataTable.Columns.Add("SelectionValue");
            exportDataTable.Columns.Add("StringValue");
            exportDataTable.Columns.Add("UpdateDate");

            foreach (var productAttribute in productAttributes)
            {
                var dataRow = exportDataTable.NewRow();

                dataRow["Unnamed"] = "";
                dataRow["ProductAttributeID"] = productAttribute.ProductAttributeID;
                dataRow["BooleanValue"] = productAttribute.BooleanValue;
                // Stored dates are treated as UTC and shown in the portal's time zone. For a UTC+2
                // portal, 10:00 UTC is exported as 12:00.
                dataRow["CreateDate"] = TimeZoneInfo.ConvertTimeFromUtc(productAttribute.CreateDate, PortalSettings.TimeZone).ToString(Functions.ServerSideDateTime);
                dataRow["DecimalValue"] = productAttribute.DecimalValue;
                dataRow["IntegerValue"] = productAttribute.IntegerValue;
                dataRow["ProductAttributeDefinitionID"] = productAttribute.ProductAttributeDefinitionID;

                // An attribute whose definition is not among the portal's definitions is never
                // exported. The row built so far is discarded, because Rows.Add is inside this
                // block.
                if (productAttributeDefinitions.Contains(productAttribute.ProductAttributeDefinitionID))
                {
                    dataRow["ProductAttributeDefinitionKey"] = productAttributeDefinitions[productAttribute.ProductAttributeDefinitionID].First().ProductAttributeDefinitionKey;

                    // An attribute with neither a product nor a variant still passes through and
                    // is exported with blank ID and key columns.
                    if (productAttribute.ProductID != null)
                    {
                        dataRow["ProductID"] = productAttribute.ProductID;

                        // This Contains check guards First(): indexing a lookup with a missing key
                        // yields an empty sequence, and First() would throw. Skipping here drops
                        // attributes of inactive or unknown products entirely, instead of
                        // exporting them with a blank key.
                        if (!products.Contains(productAttribute.ProductID.Value))
                            continue;

                        dataRow["ProductKey"] = products[productAttribute.ProductID.Value].First().ProductKey;
                    }

                    if (productAttribute.ProductVariantID != null)
                    {
                        dataRow["ProductVariantID"] = productAttribute.ProductVariantID;

                        // Variants follow the same rule. A variant missing from the active set
                        // drops the whole row, even though ProductID and ProductKey may already be
                        // filled in.
                        if (!productVariantLookup.Contains(productAttribute.ProductVariantID.Value))
                            continue;

                        dataRow["ProductVariantKey"] = productVariantLookup[productAttribute.ProductVariantID.Value].First().ProductVariantKey;
                    }

                    dataRow["SelectionValue"] = productAttribute.SelectionValue;
                    // StringValue goes through ContentLocale.GetValue, like the text fields of
                    // groups and definitions, while SelectionValue is exported as stored.
                    dataRow["StringValue"] = ContentLocale.GetValue(productAttribute.StringValue);
                    dataRow["UpdateDate"] = TimeZoneInfo.ConvertTimeFromUtc(productAttribute.UpdateDate, PortalSettings.TimeZone).ToString(Functions.ServerSideDateTime);

                    exportDataTable.Rows.Add(dataRow);
                }
            }

            // Rows come out in ascending ProductAttributeID order, and skipped attributes leave
            // gaps in the ID sequence.
            return exportDataTable;
        }

        /// <summary>
        /// Exports every attribute group of the portal in ID order, with no filtering and no
        /// cross-referencing. A portal with no groups yields a table with its columns and no rows.
        /// </summary>
        private DataTable GetExportAttributeGroupDataTable()
        {
            var attributeGroups = new ProductAttributeGroupController().GetProductAttributeGroups(PortalId).OrderBy(ag => ag.ProductAttributeGroupID);
            var exportDataTable = new DataTable();

            exportDataTable.Columns.Add("Unnamed");
            exportDataTable.Columns.Add("ProductAttributeGroupID");
            exportDataTable.Columns.Add("CreateDate");
            exportDataTable.Columns.Add("Description");
            exportDataTable.Columns.Add("DisplayOrder");
            exportDataTable.Columns.Add("Name");
            exportDataTable.Columns.Add("UpdateDate");

            foreach (var attributeGroup in attributeGroups)
            {
                var dataRow = exportDataTable.NewRow();

                dataRow["Unnamed"] = "";
                dataRow["ProductAttributeGroupID"] = attributeGroup.ProductAttributeGroupID;
                dataRow["CreateDate"] = TimeZoneInfo.ConvertTimeFromUtc(attributeGroup.CreateDate, PortalSettings.TimeZone).ToString(Functions.ServerSideDateTime);
                // Description and Name go through ContentLocale.GetValue, while DisplayOrder is
                // exported as stored.
                dataRow["Description"] = ContentLocale.GetValue(attributeGroup.Description);
                dataRow["DisplayOrder"] = attributeGroup.DisplayOrder;
                dataRow["Name"] = ContentLocale.GetValue(attributeGroup.Name);
                dataRow["UpdateDate"] = TimeZoneInfo.ConvertTimeFromUtc(attributeGroup.UpdateDate, PortalSettings.TimeZone).ToString(Functions.ServerSideDateTime);

                exportDataTable.Rows.Add(dataRow);
            }

            return exportDataTable;
        }

        /// <summary>
        /// Exports every attribute definition of the portal in ID order, one row each. The
        /// ProductID and ProductVariantID filters that narrow the attribute export do not apply
        /// here.
        /// </summary>
        private DataTable GetExportAttributeDefinitionDataTable()
        {
            var attributeDefinitions = new ProductAttributeDefinitionController().GetProductAttributeDefinitions(PortalId).OrderBy(ad => ad.ProductAttributeDefinitionID);
            var exportDataTable = new DataTable();

            exportDataTable.Columns.Add("Unnamed");
            exportDataTable.Columns.Add("ProductAttributeDefinitionID");
            exportDataTable.Columns.Add("ProductAttributeDefinitionKey");
            exportDataTable.Columns.Add("Comparable");
            exportDataTable.Columns.Add("CreateDate");
            exportDataTable.Columns.Add("Description");
            exportDataTable.Columns.Add("DisplayOrder");
            exportDataTable.Columns.Add("Filterable");
            exportDataTable.Columns.Add("HelpText");
            exportDataTable.Columns.Add("Name");
            exportDataTable.Columns.Add("ProductAttributeGroupID");
            exportDataTable.Columns.Add("ProductAttributeType");
            exportDataTable.Columns.Add("Published");
            exportDataTable.Columns.Add("Searchable");
            exportDataTable.Columns.Add("StepSize");
            exportDataTable.Columns.Add("UpdateDate");

            foreach (var attributeDefinition in attributeDefinitions)
            {
                var dataRow = exportDataTable.NewRow();

                dataRow["Unnamed"] = "";
                dataRow["ProductAttributeDefinitionID"] = attributeDefinition.ProductAttributeDefinitionID;
                dataRow["ProductAttributeDefinitionKey"] = attributeDefinition.ProductAttributeDefinitionKey;
                // Comparable, Filterable, Published and Searchable all go into string columns, so
                // their values are stored as text.
                dataRow["Comparable"] = attributeDefinition.Comparable;
                dataRow["CreateDate"] = TimeZoneInfo.ConvertTimeFromUtc(attributeDefinition.CreateDate, PortalSettings.TimeZone).ToString(Functions.ServerSideDateTime);
                dataRow["Description"] = ContentLocale.GetValue(attributeDefinition.Description);
                dataRow["DisplayOrder"] = attributeDefinition.DisplayOrder;
                dataRow["Filterable"] = attributeDefinition.Filterable;
                dataRow["HelpText"] = ContentLocale.GetValue(attributeDefinition.HelpText);
                dataRow["Name"] = ContentLocale.GetValue(attributeDefinition.Name);
                // The group is exported only as its raw ID, with no key or name beside it. A
                // reader joins it against the ProductAttributeGroupID column of the group table.
                dataRow["ProductAttributeGroupID"] = attributeDefinition.ProductAttributeGroupID;
                dataRow["ProductAttributeType"] = attributeDefinition.ProductAttributeType;
                dataRow["Published"] = attributeDefinition.Published;
                dataRow["Searchable"] = attributeDefinition.Searchable;
                dataRow["StepSize"] = attributeDefinition.StepSize;
                dataRow["UpdateDate"] = TimeZoneInfo.ConvertTimeFromUtc(attributeDefinition.UpdateDate, PortalSettings.TimeZone).ToString(Functions.ServerSideDateTime);

                exportDataTable.Rows.Add(dataRow);
            }

            return exportDataTable;
        }
    }
}
