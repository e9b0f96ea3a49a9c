/*
 * Holds only string constants that name the fields of one showcase product row, so code and
 * templates can share the names instead of repeating literals. No logic or state is kept here.
 */
namespace Fenrotor.Business.Fenrotor.SolmeTec
{
    /// <summary>
    /// The fields of one product of a product showcase: the column names of the table the
    /// showcase's item template binds to.
    /// </summary>
    public static class ProductShowcaseItem
    {
        /// <summary>
        /// Each constant's value is its own identifier spelled out exactly. Changing a value
        /// changes the column a template must bind to, while renaming only the identifier leaves
        /// the bound name unchanged.
        /// </summary>
        public static class Choice
        {
            /// <summary>
            /// Names follow a Base_Property pattern, so AddToCart_Enabled, AddToCart_LinkUrl and
            /// AddToCart_Visible all belong to AddToCart, and the Image1 and Quantity groups work
            /// the same way.
            /// </summary>
            public const string AddToCart_Enabled = "AddToCart_Enabled";
            public const string AddToCart_LinkUrl = "AddToCart_LinkUrl";
            public const string AddToCart_Required_Visible = "AddToCart_Required_Visible";
            public const string AddToCart_Visible = "AddToCart_Visible";
            public const string AmountTotal = "AmountTotal";
            public const string Button1_NavigateUrl = "Button1_NavigateUrl";
            public const string Button1_Visible = "Button1_Visible";
            public const string Description = "Description";
            public const string Description_CssText = "Description_CssText";
            public const string Description_Visible = "Description_Visible";
            /// <summary>
            /// Collection names carry a second suffix after _Collection; the strings are used
            /// exactly as written, with no parsing here.
            /// </summary>
            public const string Descriptions_Collection_ResourceKeys = "Descriptions_Collection_ResourceKeys";
            public const string Image1_AlternateText = "Image1_AlternateText";
            public const string Image1_CssImage = "Image1_CssImage";
            public const string Image1_CssLink = "Image1_CssLink";
            public const string Image1_NavigateUrl = "Image1_NavigateUrl";
            public const string Image1_Url = "Image1_Url";
            public const string Image1_Visible = "Image1_Visible";
            public const string Image1_Width = "Image1_Width";
            public const string MaxQuantity = "MaxQuantity";
            public const string MinQuantity = "MinQuantity";
            public const string NewDescription = "NewDescription";
            public const string NewDescription_Visible = "NewDescription_Visible";
            public const string NewDescriptions_Collection_ResourceKeys = "NewDescriptions_Collection_ResourceKeys";
            public const string NewDescriptions_Collection_XmlText = "NewDescriptions_Collection_XmlText";
            public const string OldDescription = "OldDescription";
            public const string OldDescription_CssText = "OldDescription_CssText";
            public const string OldDescription_Visible = "OldDescription_Visible";
            public const string Quantity_ClientId = "Quantity_ClientId";
            public const string Quantity_CssText = "Quantity_CssText";
            public const string Quantity_Enabled = "Quantity_Enabled";
            public const string Quantity_Required_Visible = "Quantity_Required_Visible";
            public const string Quantity_Text = "Quantity_Text";
            public const string Quantity_Visible = "Quantity_Visible";
            /// <summary>
            /// Stars, Title and Variant stand alone, and their _Visible or _CssText companions sit
            /// next to them in the list.
            /// </summary>
            public const string Stars = "Stars";
            public const string Stars_Required_Visible = "Stars_Required_Visible";
            public const string Stars_Visible = "Stars_Visible";
            public const string Title = "Title";
            public const string Title_CssText = "Title_CssText";
            public const string Title_Link = "Title_Link";
            public const string Variant = "Variant";
        }
    }
}
