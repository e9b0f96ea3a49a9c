/*
 * Decides whether a row of an imported sheet is blank and supplies key-reading functions for the
 * import lookups. The five row predicates all route through RowHasValues, so changing the blank
 * rule there changes every one of them. The seven selector fields are static, so they are shared
 * by every instance of the control. Each has a matching Get method that returns the record's key
 * property; both product getters read ProductKey and both variant getters read ProductVariantKey.
 */
using System;
using System.Data;
using System.Linq;
using Fenrotor.Business.Fenrotor.SolmeTec;

namespace Fenrotor.Dnn.SolmeTec
{
    public partial class CatalogImportControl
    {
        /// <summary>
        /// True when a row of the imported sheet holds at least one non-blank cell; blank rows
        /// (such as trailing ones) are skipped.
        /// </summary>
        private static bool RowHasValues(DataRow row)
        {
            // A cell counts only when it isn't null, isn't DBNull and its ToString text has a
            // non-whitespace character; Any stops at the first such cell. For cells { DBNull, "
            // ", "" } the result is false, while a numeric 0 gives "0" and so true.
            return row.ItemArray.Any(value => value != null && value != DBNull.Value && !string.IsNullOrWhiteSpace(value.ToString()));
        }

        private static bool IsRowNotEmpty(DataRow row)
        {
            return RowHasValues(row);
        }

        private static bool IsNonBlankRow(DataRow row)
        {
            return RowHasValues(row);
        }

        private static bool IsLineNotEmpty(DataRow row)
        {
            return RowHasValues(row);
        }

        private static bool IsValidRow(DataRow row)
        {
            return RowHasValues(row);
        }

        // Key selectors of the import lookups, created on first use by the import methods: a row
        // names a record by its key column.
        private static Func<ProductVariant, string> variantKeySelector;
        private static Func<ProductVariantGroupOption, string> groupOptionKeySelector;
        private static Func<Product, string> groupProductKeySelector;
        private static Func<ProductVariantGroup, string> groupKeySelector;
        private static Func<Product, string> reviewProductKeySelector;
        private static Func<Product, string> relatedProductKeySelector;
        private static Func<ProductVariant, string> componentVariantKeySelector;

        /// <summary>
        /// Each Get method reads one key property and does no null check, so a null record throws
        /// NullReferenceException.
        /// </summary>
        private static string GetVariantKey(ProductVariant productVariant)
        {
            return productVariant.ProductVariantKey;
        }

        private static string GetGroupOptionKey(ProductVariantGroupOption groupOption)
        {
            return groupOption.ProductVariantGroupOptionKey;
        }

        private static string GetGroupProductKey(Product product)
        {
            return product.ProductKey;
        }

        private static string GetGroupKey(ProductVariantGroup group)
        {
            return group.ProductVariantGroupKey;
        }

        private static string GetReviewProductKey(Product product)
        {
            return product.ProductKey;
        }

        private static string GetRelatedProductKey(Product product)
        {
            return product.ProductKey;
        }

        private static string GetComponentVariantKey(ProductVariant productVariant)
        {
            return productVariant.ProductVariantKey;
        }
    }
}
