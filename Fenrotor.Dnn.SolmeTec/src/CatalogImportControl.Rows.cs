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
            return row.ItemArray.Any(value => value != null && value != DBNull.Value && !string.IsNullOrWhiteSpace(value.ToString()));
        }

        private static bool IsRowNotEmpty(DataRow row)
        {
            return RowHasValues(row);
        }

        private static bool NAADGLDLIONDFGOMHGKPILGCCAKKJOONFHBH(DataRow row)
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
        private static Func<ProductVariant, string> adn;
        private static Func<ProductVariantGroupOption, string> ado;
        private static Func<Product, string> adp;
        private static Func<ProductVariantGroup, string> adq;
        private static Func<Product, string> adr;
        private static Func<Product, string> ads;
        private static Func<ProductVariant, string> adt;

        private static string LJHODOCBEKPKEPOHIOBDMGFDGMGICDIEKBLP(ProductVariant productVariant)
        {
            return productVariant.ProductVariantKey;
        }

        private static string EMCJJGJNNDOEKPODMLEMPLHKFNKPLCJMGEIA(ProductVariantGroupOption groupOption)
        {
            return groupOption.ProductVariantGroupOptionKey;
        }

        private static string APHPCBBMNOLLLGDKOLLENONBFIKLBOOBGJIB(Product product)
        {
            return product.ProductKey;
        }

        private static string MACBJMIDCEOMIDGDOAAFMPLHFNMGPNNICGMP(ProductVariantGroup group)
        {
            return group.ProductVariantGroupKey;
        }

        private static string LKOOKOPMDHNBIPPBJCCPOFFBIPFEGOJEKNII(Product product)
        {
            return product.ProductKey;
        }

        private static string KHDEHHBINLOKINPDMDJMDKCHIIAKOEKIDJGG(Product product)
        {
            return product.ProductKey;
        }

        private static string OOLKEBJCDPECHDGDNHIBNPGOMELPHOFOKCCF(ProductVariant productVariant)
        {
            return productVariant.ProductVariantKey;
        }
    }
}
