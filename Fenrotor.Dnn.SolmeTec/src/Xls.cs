/*
 * Holds the fixed strings shared by the catalog import code: the column headers a sheet row is
 * read by, the two operation words, and the validation messages used when a row fails. Only
 * constants live here; nothing in this class reads or checks a sheet.
 */
namespace Fenrotor.Dnn.SolmeTec
{
    /// <summary>
    /// Column names, operation values and messages of the catalog import sheets (parts, required
    /// products, product categories). Operations are compared in lower case.
    /// </summary>
    public static class Xls
    {
        /// <summary>
        /// The header text is the value, not the constant name: CategoryId holds "CategoryID" with
        /// a capital D, as do the other Id constants.
        /// </summary>
        public const string CategoryId = "CategoryID";
        public const string CategoryUrl = "CategoryUrl";
        /// <summary>
        /// Two characters, a colon then a space, the same ending that ValidationRecordNumber
        /// carries.
        /// </summary>
        public const string Colon = ": ";
        public const string DefaultCategory = "DefaultCategory";
        public const string DefaultQuantity = "DefaultQuantity";
        public const string DeferDate = "DeferDate";
        public const string DeferInterval = "DeferInterval";
        public const string DeferIntervalType = "DeferIntervalType";
        /// <summary>
        /// Operation values are lower case, unlike the Pascal-case column headers around them.
        /// </summary>
        public const string Delete = "delete";
        public const string DisplayOrder = "DisplayOrder";
        public const string Insert = "insert";
        public const string MaxOrderQuantity = "MaxOrderQuantity";
        public const string MinOrderQuantity = "MinOrderQuantity";
        public const string ModifierRule = "ModifierRule";
        public const string Operation = "Operation";
        public const string ProductCategoryId = "ProductCategoryID";
        public const string ProductComponentId = "ProductComponentID";
        public const string ProductComponentUrl = "ProductComponentUrl";
        public const string ProductId = "ProductID";
        public const string ProductPartId = "ProductPartID";
        public const string ProductUrl = "ProductUrl";
        public const string ProductVariantId = "ProductVariantID";
        public const string ProductVariantSku = "ProductVariantSku";
        public const string Published = "Published";
        public const string Quantity = "Quantity";
        public const string RequiredProductId = "RequiredProductID";
        public const string RequiredProductVariantId = "RequiredProductVariantID";
        public const string RequiredProductVariantSku = "RequiredProductVariantSku";
        public const string Selected = "Selected";
        public const string ShowPrice = "ShowPrice";
        public const string ShowQuantity = "ShowQuantity";
        /// <summary>
        /// Each of these five messages pairs with one lookup column: CategoryUrl,
        /// ProductComponentUrl, ProductUrl, ProductVariantSku and RequiredProductVariantSku.
        /// </summary>
        public const string ValidationInvalidCategoryUrl = "Invalid category URL name.";
        public const string ValidationInvalidProductComponentUrl = "Invalid product component URL name.";
        public const string ValidationInvalidProductUrl = "Invalid product URL name.";
        public const string ValidationInvalidProductVariantSku = "Invalid product variant SKU.";
        public const string ValidationInvalidRequiredProductVariantSku = "Invalid required product variant SKU.";
        /// <summary>
        /// The three FromRecord prefixes end in "record " with a trailing space, so whatever text
        /// is appended follows directly after it.
        /// </summary>
        public const string ValidationProductCategoryFromRecord = "Product category import failed at record ";
        public const string ValidationProductPartFromRecord = "Product part import failed at record ";
        public const string ValidationRecordNumber = "Record is not valid: ";
        public const string ValidationRequiredProductFromRecord = "Required product import failed at record ";
    }
}
