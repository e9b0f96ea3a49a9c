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
    /// The GeneralPriceDisplayMode value that shows prices with tax, under the name a checkout display reads it by.
    /// </summary>
    public static class ProductPriceDisplayMode
    {
        public const int WithTax = (int)Configuration.PriceDisplayMode.AmountIncludesTax;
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

    /// <summary>
    /// How long a gallery image fetched through the display handler may be kept (sent as
    /// Global.QueryStringKeys.CacheLevel): by any cache, or as long as the page's menu.
    /// </summary>
    public enum CacheLevel
    {
        Public = 1,
        Menu = 2
    }

    /// <summary>The product page's query-string action, as its Page_Load reads it: 1 adds to the cart,
    /// 2 adds and goes to checkout, 3 adds to a wish list; the templates name the same action in
    /// different words, so those names share a value.</summary>
    public enum PageAction
    {
        AddToCart = 1,
        AddToWishList = 3,
        BuyNow = 2,
        Display = 3,
        OrderNow = 2,
        WishListAdd = 3
    }

    /// <summary>The showcase's rotation (module setting and Configuration store the number); the
    /// templates name the same kind in different words, so those names share a value.</summary>
    public enum ProductShowcaseDisplayEffectType
    {
        ItemByItem = 0,
        ButtonsOver = 1,
        Continous = 1,
        Buttons = 2,
        SlideShow = 3,
        Slideshow = 3,
        FromCode = 4
    }

    /// <summary>Which products the showcase shows (module setting and Configuration store the number):
    /// 5 the custom product ID list, 6 the custom category ID list (SetSolmeTecProductShowcase);
    /// the templates name the same mode in different words, so those names share a value.</summary>
    public enum ProductShowcaseModeType
    {
        Featured = 1,
        PromotedProduct = 1,
        Newest = 2,
        Latest = 2,
        LastestProduct = 2,
        Oldest = 3,
        OldestProduct = 3,
        Random = 4,
        RandomProduct = 4,
        CustomProducts = 5,
        ProductIDList = 5,
        StandardProduct = 5,
        CustomSelection = 5,
        CustomCategories = 6,
        ProductCategory = 6,
        StandardCategory = 6,
        Custom = 6,
        CategoryFeatured = 6
    }

    /// <summary>The showcase's scroll direction (module setting and Configuration store the number),
    /// numbered like the rotator's direction flags; Horizontal and Vertical are the two-way kinds.</summary>
    public enum ProductShowcaseScrollDirectionType
    {
        NoRotating = 0,
        Left = 1,
        Right = 2,
        LeftRight = 3,
        Horizontal = 3,
        Up = 4,
        Down = 8,
        UpDown = 12,
        Vertical = 12,
        Random = 16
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
        AddProductVariantToWishList = 3,
        CartAdd = 1,
        CartBuyNow = 2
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

    /// <summary>The product page's query-string action (ProductDetail Standard12): 1 adds to the cart,
    /// 2 adds and goes on to the wish list page, 3 puts the item on a wish list.</summary>
    public enum ProductDetailsPageAction
    {
        AddToCart = 1,
        AddToSavedForLaterCart = 3,
        AddToWishList = 2
    }

    /// <summary>The product page's wish-list action (ProductDetail Standard19), numbered as PageAction.</summary>
    public enum ProductPageAction
    {
        AddToWishList = 3
    }

    public enum TaxDisplayModeType
    {
        PriceWithTaxPriceWithoutTaxText
    }

    public enum FormatType
    {
    }

}
