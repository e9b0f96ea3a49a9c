/*
 * Declares the fields of a partial class that derives from StorefrontPortalModuleBase: business
 * objects (a Product, its ProductVariant list, option views and galleries), integer tab
 * identifiers, a dynamic form pair, and references to the web controls of its markup. No logic
 * runs here. Every reference field starts null and every int starts at zero until it is assigned.
 * The control fields follow the ASP.NET code-behind pattern, where the page framework fills each
 * field whose name matches a control ID in the markup while it builds the control tree. The string
 * in the class attribute is only a string, so the compiler does not check it against any type
 * name.
 */
namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard14
{
    using DotNetNuke.UI.UserControls;
    using DotNetNuke.UI.Utilities;
    using DotNetNuke.Web.UI.WebControls;
    using Fenrotor.Business.Fenrotor.SolmeTec;
    using System.Collections.Generic;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    [ControlMethodClassAttribute("Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard.Display")]
    public partial class Display : StorefrontPortalModuleBase
    {
        #region Fields

        /// <summary>
        /// This is the only public field, so code outside the class hierarchy can read or write it.
        /// It stays 0 until something assigns it.
        /// </summary>
        public int RelatedProductGalleryImageWidth;

        /// <summary>
        /// These fields live only for one request, because ASP.NET builds a new control instance
        /// for each request. Any value needed after a postback must be reloaded or carried in view
        /// state or a posted field.
        /// </summary>
        protected Product product;
        protected List<ProductVariant> variants;
        /// <summary>
        /// This single variant is declared apart from the variants list, and nothing here ties it
        /// to a member of that list. Code that relies on it being one of them has to keep both in
        /// step.
        /// </summary>
        protected ProductVariant variant;

        /// <summary>
        /// Both option lists have the same element type but are separate List instances. Neither
        /// one is derived from the other by anything declared here.
        /// </summary>
        protected List<ProductVariantOptionView> availableProductVariantOptionViews;
        protected List<ProductVariantOptionView> selectedProductVariantOptionViews;

        /// <summary>
        /// These tab identifiers start at 0 until they are set, so a 0 here can mean that they were
        /// never assigned.
        /// </summary>
        protected int productListTabID;
        protected int productDetailTabID;
        protected int productComparisonTabID;
        protected int manageWishListTabID;

        /// <summary>
        /// This holds a Code object next to a plain Control reference. A control added to the tree
        /// at run time has to be added again on each postback before its posted state and events
        /// can be used.
        /// </summary>
        protected Code dynamicFormCode;
        protected Control dynamicFormControl;

        protected List<Gallery> displayGalleries;
        protected List<Gallery> detailedGalleries;

        /// <summary>
        /// HiddenField values travel with the posted form, so unlike the plain fields above they
        /// are still there on the next postback. A user can change them in the browser, though.
        /// </summary>
        protected global::System.Web.UI.WebControls.HiddenField OverrideProductIDHiddenField;
        protected global::System.Web.UI.WebControls.HiddenField ProductVariantIDHiddenField;
        protected global::System.Web.UI.WebControls.PlaceHolder MessagePlaceHolder;
        protected global::System.Web.UI.WebControls.Panel ProductDetailPanel;
        protected global::System.Web.UI.WebControls.HyperLink DisplayGalleryHyperLink;
        protected global::System.Web.UI.WebControls.ListView DisplayTileGalleryListView;
        protected global::DotNetNuke.Web.UI.WebControls.DnnWindow DetailedGalleryDnnWindow;
        protected global::System.Web.UI.WebControls.Panel DetailedGalleryPanel;
        protected global::System.Web.UI.WebControls.LinkButton CloseDetailedGalleryPanelLinkButton;
        protected global::System.Web.UI.WebControls.Image DetailedGalleryImage;
        protected global::System.Web.UI.WebControls.ListView DetailedTileGalleryListView;
        protected global::System.Web.UI.WebControls.Panel ProductComparisonPanel;
        protected global::System.Web.UI.WebControls.CheckBox ProductComparisonCheckBox;
        protected global::System.Web.UI.WebControls.HyperLink ProductComparisonHyperLink;
        protected global::System.Web.UI.WebControls.Label ProductNameLabel;
        protected global::System.Web.UI.WebControls.Literal ProductSummaryLiteral;
        protected global::DotNetNuke.Web.UI.WebControls.DnnRating ProductReviewAverageOverallRatingDnnRating;
        protected global::System.Web.UI.WebControls.Panel SellerPanel;
        protected global::DotNetNuke.UI.UserControls.LabelControl SellerLabelControl;
        protected global::System.Web.UI.WebControls.HyperLink SellerHyperLink;
        protected global::System.Web.UI.WebControls.Panel SKUPanel;
        protected global::DotNetNuke.UI.UserControls.LabelControl SKULabelControl;
        protected global::System.Web.UI.WebControls.Label SKULabel;
        protected global::System.Web.UI.WebControls.Panel SalePricePanel;
        protected global::DotNetNuke.UI.UserControls.LabelControl SalePriceLabelControl;
        protected global::System.Web.UI.WebControls.Label SalePriceValueLabel;
        protected global::System.Web.UI.WebControls.Label SaleRecurringLabel;
        protected global::System.Web.UI.WebControls.Panel PricePanel;
        protected global::DotNetNuke.UI.UserControls.LabelControl PriceLabelControl;
        protected global::System.Web.UI.WebControls.Label PriceValueLabel;
        protected global::System.Web.UI.WebControls.Label RecurringLabel;
        protected global::System.Web.UI.WebControls.Panel MSRPPricePanel;
        protected global::DotNetNuke.UI.UserControls.LabelControl MSRPLabelControl;
        protected global::System.Web.UI.WebControls.Label MSRPValueLabel;
        protected global::System.Web.UI.WebControls.Label MSRPRecurringLabel;
        protected global::System.Web.UI.WebControls.Panel SavingsPanel;
        protected global::DotNetNuke.UI.UserControls.LabelControl SavingsLabelControl;
        protected global::System.Web.UI.WebControls.Label SavingsValueLabel;
        protected global::System.Web.UI.WebControls.Panel RewardsPointRewardPanel;
        protected global::DotNetNuke.UI.UserControls.LabelControl RewardsPointRewardLabelControl;
        protected global::System.Web.UI.WebControls.Label RewardsPointRewardLabel;
        protected global::System.Web.UI.WebControls.Panel RequiredProductPanel;
        protected global::DotNetNuke.UI.UserControls.LabelControl RequiredProductLabelControl;
        protected global::System.Web.UI.WebControls.ListView RequiredProductListView;
        protected global::System.Web.UI.WebControls.Panel SelectOptionPanel;
        protected global::DotNetNuke.UI.UserControls.LabelControl SelectOptionLabelControl;
        protected global::System.Web.UI.WebControls.DropDownList SelectOptionDropDownList;
        protected global::System.Web.UI.WebControls.ListView ProductVariantSelectionListView;
        protected global::System.Web.UI.WebControls.Panel InventoryPanel;
        protected global::DotNetNuke.UI.UserControls.LabelControl InventoryLabelControl;
        protected global::System.Web.UI.WebControls.Label InventoryLabel;
        protected global::System.Web.UI.WebControls.ListView DynamicFormListView;
        protected global::System.Web.UI.WebControls.PlaceHolder DynamicFormPlaceHolder;
        protected global::System.Web.UI.WebControls.Panel QuantityPanel;
        protected global::DotNetNuke.UI.UserControls.LabelControl OrderQuantityLabelControl;
        /// <summary>
        /// An empty entry passes a RangeValidator, so only the RequiredFieldValidator rejects a
        /// blank quantity. Server code still has to check Page.IsValid, because script validation
        /// can be skipped.
        /// </summary>
        protected global::System.Web.UI.WebControls.RequiredFieldValidator QuantityRequiredFieldValidator;
        protected global::System.Web.UI.WebControls.RangeValidator QuantityRangeValidator;
        protected global::DotNetNuke.Web.UI.WebControls.DnnNumericTextBox QuantityDnnNumericTextBox;
        protected global::System.Web.UI.WebControls.Label SoldOutLabel;
        protected global::System.Web.UI.WebControls.LinkButton AddToCartLinkButton;
        protected global::System.Web.UI.WebControls.LinkButton BuyNowLinkButton;
        protected global::System.Web.UI.WebControls.LinkButton AddToWishListLinkButton;
        protected global::System.Web.UI.WebControls.LinkButton UpdateLinkButton;
        protected global::DotNetNuke.Web.UI.WebControls.DnnContextMenu AddToWishListDnnContextMenu;
        protected global::System.Web.UI.WebControls.Panel ProductDisplayDetailPanel;
        /// <summary>
        /// Each tab list item and its details panel has its own Visible flag. Hiding one does not
        /// hide the other, and a control with Visible false is not rendered at all.
        /// </summary>
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl OverviewTabListItem;
        protected global::System.Web.UI.WebControls.Label OverviewDetailsViewTabLabel;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl SpecificationsTabListItem;
        protected global::System.Web.UI.WebControls.Label SpecificationsDetailsViewTabLabel;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl TermsTabListItem;
        protected global::System.Web.UI.WebControls.Label TermsDetailsViewTabLabel;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl FAQTabListItem;
        protected global::System.Web.UI.WebControls.Label FAQDetailsViewTabLabel;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl BuyingGuideTabListItem;
        protected global::System.Web.UI.WebControls.Label BuyingGuideDetailsViewTabLabel;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl ReviewsTabListItem;
        protected global::System.Web.UI.WebControls.Label ReviewsDetailsViewTabLabel;
        protected global::System.Web.UI.WebControls.Panel OverviewDetailsViewPanel;
        protected global::System.Web.UI.WebControls.Literal OverviewLiteral;
        protected global::System.Web.UI.WebControls.Panel SpecificationsDetailsViewPanel;
        protected global::System.Web.UI.WebControls.Literal SpecificationsLiteral;
        protected global::System.Web.UI.WebControls.ListView ProductAttributeListView;
        protected global::System.Web.UI.WebControls.Panel TermsDetailsViewPanel;
        protected global::System.Web.UI.WebControls.Literal TermsLiteral;
        protected global::System.Web.UI.WebControls.Panel FAQDetailsViewPanel;
        protected global::System.Web.UI.WebControls.Literal FAQLiteral;
        protected global::System.Web.UI.WebControls.Panel BuyingGuideDetailsViewPanel;
        protected global::System.Web.UI.WebControls.Literal BuyingGuideLiteral;
        protected global::System.Web.UI.WebControls.Panel ReviewsDetailsViewPanel;
        /// <summary>
        /// During an asynchronous postback through this UpdatePanel, only its own content is sent
        /// back to the browser. Controls outside it keep the markup they already had.
        /// </summary>
        protected global::System.Web.UI.UpdatePanel ProductReviewUpdatePanel;
        protected global::System.Web.UI.WebControls.LinkButton AddProductReviewLinkButton;
        protected global::System.Web.UI.WebControls.Panel AddProductReviewPanel;
        protected global::System.Web.UI.WebControls.PlaceHolder AddProductReviewMessagePlaceHolder;
        protected global::DotNetNuke.UI.UserControls.LabelControl AddProductReviewOverallRatingLabelControl;
        protected global::DotNetNuke.Web.UI.WebControls.DnnRating AddProductReviewOverallRatingDnnRating;
        protected global::DotNetNuke.UI.UserControls.LabelControl AddProductReviewTitleLabelControl;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator AddProductReviewTitleRequiredFieldValidator;
        protected global::System.Web.UI.WebControls.TextBox AddProductReviewTitleTextBox;
        protected global::DotNetNuke.UI.UserControls.LabelControl AddProductReviewCommentLabelControl;
        protected global::System.Web.UI.WebControls.TextBox AddProductReviewCommentTextBox;
        protected global::System.Web.UI.WebControls.LinkButton SaveAddProductReviewLinkButton;
        protected global::System.Web.UI.WebControls.ListView ProductReviewListView;
        /// <summary>
        /// A DataPager only changes the paging window of the ListView named by its PagedControlID.
        /// If that ListView is filled through its DataSource property rather than a data source
        /// control, it has to be bound again after the page changes, or it shows stale rows.
        /// </summary>
        protected global::System.Web.UI.WebControls.DataPager ProductReviewDataPager;
        protected global::System.Web.UI.WebControls.Panel RelatedProductPanel;
        protected global::System.Web.UI.WebControls.Label RelatedProductTitleLabel;
        protected global::System.Web.UI.WebControls.ListView RelatedProductListView;
        /// <summary>
        /// The related product list has its own pager, so its page position is tracked separately
        /// from the review pager.
        /// </summary>
        protected global::System.Web.UI.WebControls.DataPager RelatedProductDataPager;

        #endregion
    }
}
