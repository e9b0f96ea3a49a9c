/*
 * Groups the fixed names that the display templates share into nested static classes by kind: XML
 * elements, data column properties, punctuation and query string keys. All are const, so each
 * value is built into its callers when they compile.
 */
namespace Fenrotor.Dnn.SolmeTec
{
    /// <summary>
    /// Names used by the display templates: data columns, query string keys, XML elements and
    /// punctuation.
    /// </summary>
    public static class SR
    {
        public static class Element
        {
            public const string WebForm = "WebForm";
        }

        public static class Property
        {
            public const string ProductVariantGroup_FieldType = "FieldType";
            public const string ProductVariantGroup_HelpText = "HelpText";
            public const string ProductVariantGroup_Name = "Name";
            public const string ProductVariantGroup_ProductVariantGroupID = "ProductVariantGroupID";
        }

        public static class Punctuation
        {
            public const string Equal = "=";
        }

        public static class UrlKey
        {
            public const string Page = "page";

            /// <summary>
            /// Nesting places this key at SR.UrlKey.ProductVariant.Action, while Page sits directly
            /// under UrlKey.
            /// </summary>
            public static class ProductVariant
            {
                public const string Action = "action";
            }
        }
    }
}
