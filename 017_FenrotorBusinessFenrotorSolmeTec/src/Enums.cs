namespace Fenrotor.Business.Fenrotor.SolmeTec
{
    /// <summary>
    /// Values of Configuration.GeneralPriceDisplayMode under the names the screens use: prices without tax (1) or with it.
    /// </summary>
    public static class PriceDisplayMode
    {
        public const int ExcludingTax = 1;
        public const int Gross = (int)Configuration.PriceDisplayMode.AmountIncludesTax;
        public const int IncludeTax = (int)Configuration.PriceDisplayMode.AmountIncludesTax;
        public const int IncludesTax = (int)Configuration.PriceDisplayMode.AmountIncludesTax;
        public const int IncludingTAX = (int)Configuration.PriceDisplayMode.AmountIncludesTax;
        public const int IncludingTax = (int)Configuration.PriceDisplayMode.AmountIncludesTax;
        public const int InclusiveOfTaxInclusivePrice = (int)Configuration.PriceDisplayMode.AmountIncludesTax;
        public const int Tax = (int)Configuration.PriceDisplayMode.AmountIncludesTax;
        public const int TaxIncluded = (int)Configuration.PriceDisplayMode.AmountIncludesTax;
        public const int TaxInclusive = (int)Configuration.PriceDisplayMode.AmountIncludesTax;
        public const int WithTax = (int)Configuration.PriceDisplayMode.AmountIncludesTax;
        public const int WithTaxSeparately = (int)Configuration.PriceDisplayMode.AmountIncludesTax;
    }

    /// <summary>
    /// Values of Configuration.GeneralPriceDisplayMode under the names the screens use: prices without tax (1) or with it.
    /// </summary>
    public static class GeneralPriceDisplayMode
    {
        public const int ExcludesTax = 1;
        public const int IncludeTax = (int)Configuration.PriceDisplayMode.AmountIncludesTax;
        public const int NetPriceIncludingTax = (int)Configuration.PriceDisplayMode.AmountIncludesTax;
        public const int PriceInclTax = (int)Configuration.PriceDisplayMode.AmountIncludesTax;
        public const int PricesIncludeAllTax = (int)Configuration.PriceDisplayMode.AmountIncludesTax;
    }

    /// <summary>
    /// Values of Configuration.GeneralPriceDisplayMode under the names the screens use: prices without tax (1) or with it.
    /// </summary>
    public static class PriceDisplayModeType
    {
        public const int ExcludingTax = 1;
        public const int ExclusiveTax = 1;
        public const int ExclusiveVAT = 1;
        public const int IncludingTax = (int)Configuration.PriceDisplayMode.AmountIncludesTax;
        public const int PriceIncludesTax = (int)Configuration.PriceDisplayMode.AmountIncludesTax;
        public const int ShowWithTax = (int)Configuration.PriceDisplayMode.AmountIncludesTax;
        public const int UseTaxPrices = (int)Configuration.PriceDisplayMode.AmountIncludesTax;
    }

    /// <summary>
    /// The GeneralPriceDisplayMode value that shows prices with tax, under the name a product comparison display reads it by.
    /// </summary>
    public static class TaxDisplayOption
    {
        public const int DisplayPriceWithTax = (int)Configuration.PriceDisplayMode.AmountIncludesTax;
    }

    /// <summary>
    /// Values of Configuration.CheckoutPageViewMode under the names the screens use: one page (1) or several steps (2).
    /// </summary>
    public static class CheckoutPageViewMode
    {
        public const int MultiView = Global.CheckoutMode.MultiPage;
        public const int OnePage = Global.CheckoutMode.OnePage;
        public const int SinglePage = Global.CheckoutMode.OnePage;
        public const int TWO_PAGES = Global.CheckoutMode.MultiPage;
        public const int TwoSteps = Global.CheckoutMode.MultiPage;
        public const int Wizard = Global.CheckoutMode.MultiPage;
    }

    /// <summary>
    /// Values of Configuration.GeneralLogLevel.
    /// </summary>
    public static class LoggingType
    {
        public const int Debug = 8;
    }

    public enum PageAction
    {
        AddToCart,
        AddToWishList,
        BuyNow,
        Display,
        OrderNow,
        WishListAdd
    }

    public enum ProductShowcaseDisplayEffectType
    {
        Buttons,
        ButtonsOver,
        Continous,
        FromCode,
        ItemByItem,
        SlideShow,
        Slideshow
    }

    public enum ProductShowcaseModeType
    {
        CategoryFeatured,
        Custom,
        CustomCategories,
        CustomProducts,
        CustomSelection,
        Featured,
        LastestProduct,
        Latest,
        Newest,
        Oldest,
        OldestProduct,
        ProductCategory,
        ProductIDList,
        PromotedProduct,
        Random,
        RandomProduct,
        StandardCategory,
        StandardProduct
    }

    public enum ProductShowcaseScrollDirectionType
    {
        Down,
        Horizontal,
        Left,
        LeftRight,
        NoRotating,
        Random,
        Right,
        Up,
        UpDown,
        Vertical
    }

    /// <summary>
    /// Values of Configuration.CheckoutPageViewMode under the names the checkout displays use: one page (1) or
    /// the steps shown one after another, as a wizard, accordion or pop-up (2).
    /// </summary>
    public static class PageViewMode
    {
        public const int Accordion = Global.CheckoutMode.MultiPage;
        public const int PopUp = Global.CheckoutMode.MultiPage;
        public const int SinglePage = Global.CheckoutMode.OnePage;
        public const int Wizard = Global.CheckoutMode.MultiPage;
    }

    /// <summary>
    /// Values of Configuration.ProductSearchPhraseOperator: with Phrase (1) every word of a search
    /// is required; otherwise (0, the default) the query goes to the search as typed.
    /// </summary>
    public static class SearchPhraseOperatorType
    {
        public const int Phrase = 1;
    }

    /// <summary>
    /// The store pages Global.GetLocalizedDefaultModuleTabID finds by number.
    /// </summary>
    public enum TabID
    {
        ShoppingCart = 1,
        Checkout,
        ManageOrder,
        ManageReturn
    }

    public enum DefaultModuleType
    {
        Cart,
        Checkout,
        ProductDetail,
        ProductList
    }

    public enum PageActionType
    {
        AddProductVariantToWishList,
        CartAdd,
        CartBuyNow
    }

    public enum ProductListPageViewDisplayOrderType
    {
        BestMatch,
        ByDisplayOrderThenByName,
        ByNameAscending,
        ByNameDescending,
        ByPriceAscending,
        ByPriceDescending,
        ByRatingAscending,
        ByRatingDescending,
        RecentlyCreatedFirst,
        RecentlyCreatedLast
    }

    public enum OperationMode
    {
        Dynamic,
        Online
    }

    public enum ProductDetailsPageAction
    {
        AddToCart,
        AddToSavedForLaterCart,
        AddToWishList
    }

    public enum ProductPageAction
    {
        AddToWishList
    }

    public enum TaxDisplayModeType
    {
        PriceWithTaxPriceWithoutTaxText
    }

    public enum FormatType
    {
    }

}
