/*
 * Supplies the string names and texts that the display templates read. Each top-level constant
 * holds its own identifier as its value. The nested Views, Language and Locale classes expose
 * read-only properties that pass their own name to Lookup. Lookup answers null for every key, so
 * every text property returns null, and a caller must handle a null text before using it.
 */
namespace Fenrotor.Dnn.SolmeTec
{
    /// <summary>
    /// The names and texts the display templates read through Resources. The data column names
    /// are named after themselves, as in SR. The texts in Views, Language and Locale are hidden
    /// strings of the first commit: this lookup holds none of them and answers null.
    /// </summary>
    public static class Resources
    {
        /// <summary>
        /// Each value equals its identifier, so Resources.Name and
        /// SR.Property.ProductVariantGroup_Name both hold "Name". Because these are const, their
        /// values are copied into calling assemblies at compile time, so changing one means
        /// rebuilding those callers.
        /// </summary>
        public const string DisplayOrder = "DisplayOrder";
        public const string FormattedPrice = "FormattedPrice";
        public const string FormattedPricingText = "FormattedPricingText";
        public const string FormattedPromotionPrice = "FormattedPromotionPrice";
        public const string HasImage = "HasImage";
        public const string HasProductReviewCount = "HasProductReviewCount";
        public const string HasPromotionPrice = "HasPromotionPrice";
        public const string ImageAlternateText = "ImageAlternateText";
        public const string ImageSrc = "ImageSrc";
        public const string Name = "Name";
        public const string Price = "Price";
        public const string ProductLinkUrl = "ProductLinkUrl";
        public const string ProductReviewCount = "ProductReviewCount";
        public const string PromotionPrice = "PromotionPrice";
        public const string PromotionPriceText = "PromotionPriceText";
        public const string RecurringBillingText = "RecurringBillingText";
        public const string RelatedProductUrl = "RelatedProductUrl";
        public const string Thumbnail = "Thumbnail";

        // The hidden texts are not in the first commit; none is supplied.
        private static string Lookup(string key)
        {
            // The key is never read: every property in Views, Language and Locale reaches this
            // line and gets null. Calling a string member such as Length on the result throws a
            // NullReferenceException.
            return null;
        }

        public static class Views
        {
            /// <summary>
            /// nameof passes the property's own identifier, here "GLOBAL_ERROR_16", as the key, so
            /// renaming a property also changes the key it looks up.
            /// </summary>
            public static string GLOBAL_ERROR_16 { get { return Lookup(nameof(GLOBAL_ERROR_16)); } }
            public static string GLOBAL_ERROR_22 { get { return Lookup(nameof(GLOBAL_ERROR_22)); } }
            public static string GLOBAL_ERROR_32 { get { return Lookup(nameof(GLOBAL_ERROR_32)); } }
            public static string GLOBAL_ERROR_50 { get { return Lookup(nameof(GLOBAL_ERROR_50)); } }
            public static string GLOBAL_ERROR_52 { get { return Lookup(nameof(GLOBAL_ERROR_52)); } }
            public static string GLOBAL_ERROR_84 { get { return Lookup(nameof(GLOBAL_ERROR_84)); } }
            public static string GLOBAL_ERROR_108 { get { return Lookup(nameof(GLOBAL_ERROR_108)); } }
            public static string GLOBAL_ERROR_142 { get { return Lookup(nameof(GLOBAL_ERROR_142)); } }
            public static string GLOBAL_ERROR_190 { get { return Lookup(nameof(GLOBAL_ERROR_190)); } }
            public static string GLOBAL_ERROR_242 { get { return Lookup(nameof(GLOBAL_ERROR_242)); } }
            public static string GLOBAL_ERROR_258 { get { return Lookup(nameof(GLOBAL_ERROR_258)); } }
        }

        public static class Language
        {
            /// <summary>
            /// These texts take the same Lookup path and also return null.
            /// </summary>
            public static string SHARED_CONTROLFILE_VOUCHERAMOUNT_TEXT { get { return Lookup(nameof(SHARED_CONTROLFILE_VOUCHERAMOUNT_TEXT)); } }
            public static string SHARED_CONTROLFILE_VOUCHERCODE_TEXT { get { return Lookup(nameof(SHARED_CONTROLFILE_VOUCHERCODE_TEXT)); } }
            public static string TEXT_24 { get { return Lookup(nameof(TEXT_24)); } }
        }

        public static class Locale
        {
            public static string ProductNotAvailableText { get { return Lookup(nameof(ProductNotAvailableText)); } }
        }
    }
}
