using System;

namespace Fenrotor.Business.Fenrotor.SolmeTec
{
    /// <summary>
    /// Values of ProductVariant.InventoryUnitType. Screens compare the int column with these both
    /// directly and cast, so they are int constants. 0: no stock is kept (unlimited); 1: stock is
    /// counted in units (the names the screens use for it); 2-6: the variant is booked by time.
    /// </summary>
    public static class InventoryUnitType
    {
        public const int Unlimited = 0;
        public const int Unit = 1;
        public const int Units = Unit;
        public const int Item = Unit;
        public const int Single = Unit;
        public const int Quantity = Unit;
        public const int Discrete = Unit;
        public const int Physical = Unit;
        public const int Inventory = Unit;
        public const int Minute = 2;
        public const int Hour = 3;
        public const int Day = 4;
        public const int Week = 5;
        public const int Month = 6;
    }

    /// <summary>
    /// The same values of ProductVariant.InventoryUnitType under the names of the booking screens.
    /// </summary>
    public static class ProductInventoryUnitType
    {
        public const int None = InventoryUnitType.Unlimited;
        public const int TimeSlot = InventoryUnitType.Hour;
        public const int Period = InventoryUnitType.Day;
        public const int Week = InventoryUnitType.Week;
        public const int Month = InventoryUnitType.Month;
    }

    /// <summary>
    /// Values of ProductVariant.InventoryEmptyBehavior: what the store does once counted stock is
    /// used up. 1 (Global.ProductInventoryEmptyBehaviors.OutOfStock): no more sales; 2: sales go on
    /// (stock may go negative); 3: the variant is hidden from the catalog as well.
    /// </summary>
    public static class ProductInventoryEmptyBehaviorType
    {
        public const int Disallow = 1;
        public const int PreventPurchaseAndNotifyUsers = Disallow;
        public const int ContinueSelling = 2;
        public const int Hidden = 3;
        public const int HideFromCatalog = Hidden;
    }

    public static class InventoryEmptyBehavior
    {
        public const int OutOfStock = ProductInventoryEmptyBehaviorType.Disallow;
        public const int DisallowSale = ProductInventoryEmptyBehaviorType.Disallow;
        public const int DoNotSellAfterReachingInventoryMinimum = ProductInventoryEmptyBehaviorType.Disallow;
        public const int NotSelectable = ProductInventoryEmptyBehaviorType.Disallow;
        public const int AllowOnDetailPageOnly = ProductInventoryEmptyBehaviorType.Disallow;
        public const int LetCustomerOrder = ProductInventoryEmptyBehaviorType.ContinueSelling;
        public const int Ignore = ProductInventoryEmptyBehaviorType.ContinueSelling;
    }

    /// <summary>
    /// The same value of ProductVariant.InventoryEmptyBehavior under the name of the booking and bundle screens.
    /// </summary>
    public static class ProductInventoryEmptyBehavior
    {
        public const int DisallowSale = ProductInventoryEmptyBehaviorType.Disallow;
    }

    public static class InventoryEmptyBehaviorType
    {
        public const int NoControl = ProductInventoryEmptyBehaviorType.ContinueSelling;
        public const int Allow = ProductInventoryEmptyBehaviorType.ContinueSelling;
        public const int AllowPurchase = ProductInventoryEmptyBehaviorType.ContinueSelling;
        public const int ShowNegativeInventory = ProductInventoryEmptyBehaviorType.ContinueSelling;
    }

    /// <summary>
    /// Values of ProductComponent.ComponentType: how the parts of a component are chosen.
    /// </summary>
    public static class ProductComponentType
    {
        public const int FixedContent = 1;
        public const int SelectOne = 2;
        public const int RequireOne = 3;
        public const int Quantity = 4;
        public const int ModifierGroup = 5;
    }

    public static class ComponentType
    {
        public const int Primary = ProductComponentType.FixedContent;
        public const int Custom = ProductComponentType.Quantity;
    }

    /// <summary>
    /// How the options of a variant group are offered on the product page (ProductVariantGroup.FieldType).
    /// </summary>
    public enum ProductVariantGroupFieldType
    {
        DropDownList = 1,
        DropDown = DropDownList,
        ListBox = DropDownList,
        RadioButtonList = 2,
        RadioButton = RadioButtonList,
        RadioSelection = RadioButtonList,
        ImagePicker = 3,
        BulletedListImage = ImagePicker,
        Swatch = 4,
        Color = Swatch,
        BulletedListColor = Swatch,
        Custom = 5,
        // The product page offers these apart from a radio button list.
        CheckboxList = 6,
        BulletedList = 7
    }

    /// <summary>
    /// Kinds of the code stored in DynamicFormCode columns (see <see cref="Code"/>). The screens
    /// name the same kind in several ways; the aliases share its value.
    /// </summary>
    public enum CodeType
    {
        None = 0, Unset = None, Default = None, Tokenless = None, NewNonSerialized = None,
        // An empty code takes its parent's: a variant without a form of its own uses its product's.
        Inherit = None, Inherited = Inherit, InheritFromParent = Inherit, Inherit_From_Parent = Inherit,
        // The product lists and the showcase test for a product without a form under these names.
        Integer = Inherit, Choice = Inherit, ProductForm = Inherit, Xsl = Inherit, Parse = Inherit,
        Html = 2, HTML = Html, HTMLText = Html, HtmlString = Html, RawHtml = Html, XHtml = Html, HtmlEditor = Html, HtmlTable = Html, Table = Html, HtmlVelocity = Html, Liquid = Html,
        UserControl = 3, Control = UserControl, Ascx = UserControl, File = UserControl, ServerControl = UserControl, FormControl = UserControl, ASPNET = UserControl, Aspx = UserControl, Server = UserControl,
        DynamicForm = 4, Dynamic = DynamicForm, Form = DynamicForm, DynamicControlsCode = DynamicForm, Declarative = DynamicForm,
        Xml = 5,
        JavaScript = 7, Javascript = JavaScript, Script = JavaScript, JAVA_SCRIPT = JavaScript, Client = JavaScript,
        Internal = 8, Code = Internal, Programmatic = Internal, Local = Internal, Manual = Internal,
        Hidden = 9,
        Error = 10,
        Addon, Bidding, CalculationHtmlAppend, CatalogManagerCode, DataGrid, Gallery, GiftCertificate, Master,
        OperationOverrideCode, ProductType, ProductVariant, QuantityMinimum, SQLStatement, SingleDimension, Validate
    }

    /// <summary>
    /// How a product is ordered from the lists: the value of the product's code type.
    /// </summary>
    public enum ProductInternetOrderMode
    {
        AddToCartPage = CodeType.None
    }

    /// <summary>
    /// Sizes of gallery images that the screens ask for. The store keeps one file per gallery
    /// entry, so the size does not change which entry is chosen.
    /// </summary>
    public enum GalleryFormatType
    {
        Default = 0,
        Icon, Tiny, ExtraSmall, Small, Thumbnail, ThumbnailImage, ThumbnailResized, ProductThumbnailImage, ProductsThumbnail, W150xH150, Cart, Item,
        Medium, MediumMedium, ProductImageMedium, Display, Main, Product, Products, ProductImage, Image, StandardProductList3, Custom3,
        Detail, Detailed, Details, ProductProfile, ImageAdvanced, Large, ProductBigThumbnail
    }

    public enum GalleryType
    {
        Detailed = GalleryFormatType.Detailed
    }

    public enum ProductCategoryRelationshipType
    {
        Match = 1
    }

    public enum ProductPartType
    {
        Other = 0, Description, HowToUse, KeyFeatures, Specification, Warranty
    }

    public enum AttributeType
    {
        Selection = Global.ProductAttributeType.Selection,
        Boolean = Global.ProductAttributeType.Boolean,
        Number = Global.ProductAttributeType.Integer,
        Decimal = Global.ProductAttributeType.Decimal,
        String = Global.ProductAttributeType.String
    }

    /// <summary>
    /// Kinds of promotion (SalesPromotion.PromotionType).
    /// </summary>
    public enum SalesPromotionType
    {
        Product = 1,
        SalesOrder = 2
    }

    public enum RuleType
    {
        Xslt = 1,
        Data = 2
    }
}
