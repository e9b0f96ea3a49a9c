/*
 * Declares the state and the server controls for a storefront product detail display built on a
 * DotNetNuke portal module base. The data fields hold the product, its variants and option views,
 * the IDs of related tabs and a dynamic form. The control fields cover the image gallery, pricing,
 * option selection, booking dates, quantity, cart, quote and wish-list actions, the tabbed detail
 * sections, reviews and related products. Only fields are declared, with no methods or
 * initializers, so each reference field starts as null and each int field starts at 0 until
 * assigned.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Web.UI;
using System.Web.UI.WebControls;
using DotNetNuke.UI.Utilities;
using Fenrotor.Business.Fenrotor.SolmeTec;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard18
{
    [ControlMethodClass("Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard.Display")]
    public partial class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// Public, unlike every other field declared in this class. As an int field with no
        /// initializer it holds 0 until something assigns it.
        /// </summary>
        public int RelatedProductGalleryImageWidth;

        #region Protected Control Declarations

        /// <summary>
        /// Reference field with no initializer, so it is null until assigned and must be checked
        /// before use.
        /// </summary>
        protected Fenrotor.Business.Fenrotor.SolmeTec.Product product;
        /// <summary>
        /// Starts as null rather than as an empty list, so code reading it has to tell "not loaded"
        /// (null) apart from "no variants" (empty).
        /// </summary>
        protected System.Collections.Generic.List<Fenrotor.Business.Fenrotor.SolmeTec.ProductVariant> variants;
        /// <summary>
        /// Holds a single variant, separate from the variants list above. It is null until
        /// assigned.
        /// </summary>
        protected Fenrotor.Business.Fenrotor.SolmeTec.ProductVariant variant;
        /// <summary>
        /// Two separate lists of the same view type, one named for available options and one for
        /// selected options. Each list starts as null, and neither is created from the other.
        /// </summary>
        protected System.Collections.Generic.List<Fenrotor.Business.Fenrotor.SolmeTec.ProductVariantOptionView> availableProductVariantOptionViews;
        protected System.Collections.Generic.List<Fenrotor.Business.Fenrotor.SolmeTec.ProductVariantOptionView> selectedProductVariantOptionViews;

        /// <summary>
        /// The four tab ID fields are plain ints with no initializer, so each reads 0 until
        /// assigned.
        /// </summary>
        protected int productListTabID;
        protected int productDetailTabID;
        protected int productComparisonTabID;
        protected int manageWishListTabID;

        /// <summary>
        /// The form code and the control built for it are kept in two fields.
        /// DynamicFormPlaceHolder further down is the declared container a control can be added to.
        /// </summary>
        protected Code dynamicFormCode;
        protected System.Web.UI.Control dynamicFormControl;



#pragma warning disable 1591

        /// <summary>
        /// From here to the restore directive, warning 1591 is suppressed. That warning reports a
        /// visible member with no XML doc comment, and every field in this block is protected. Each
        /// control field is matched by name to a control ID in the .ascx markup, and ASP.NET
        /// assigns the parsed control to the field. A field with no matching ID stays null. Hidden
        /// field values are posted back with the form, so they carry across postbacks.
        /// </summary>
        protected System.Web.UI.WebControls.HiddenField OverrideProductIDHiddenField;
        protected System.Web.UI.WebControls.HiddenField ProductVariantIDHiddenField;

        /// <summary>
        /// Place holder for page messages. A PlaceHolder renders no markup of its own, only its
        /// child controls.
        /// </summary>
        protected System.Web.UI.WebControls.PlaceHolder MessagePlaceHolder;

        /// <summary>
        /// Gallery controls: a link, a tile ListView, and a DnnWindow holding a detailed panel with
        /// a close button, a large image and its own tile ListView.
        /// </summary>
        protected System.Web.UI.WebControls.Panel ProductDetailPanel;
        protected System.Web.UI.WebControls.HyperLink DisplayGalleryHyperLink;
        protected System.Web.UI.WebControls.ListView DisplayTileGalleryListView;
        protected DotNetNuke.Web.UI.WebControls.DnnWindow DetailedGalleryDnnWindow;
        protected System.Web.UI.WebControls.Panel DetailedGalleryPanel;
        protected System.Web.UI.WebControls.LinkButton CloseDetailedGalleryPanelLinkButton;
        protected System.Web.UI.WebControls.Image DetailedGalleryImage;
        protected System.Web.UI.WebControls.ListView DetailedTileGalleryListView;

        /// <summary>
        /// Comparison controls: a checkbox next to a link, followed by the product name, summary
        /// and average review rating.
        /// </summary>
        protected System.Web.UI.WebControls.Panel ProductComparisonPanel;
        protected System.Web.UI.WebControls.CheckBox ProductComparisonCheckBox;
        protected System.Web.UI.WebControls.HyperLink ProductComparisonHyperLink;
        protected System.Web.UI.WebControls.Label ProductNameLabel;
        protected System.Web.UI.WebControls.Literal ProductSummaryLiteral;
        protected DotNetNuke.Web.UI.WebControls.DnnRating ProductReviewAverageOverallRatingDnnRating;
        /// <summary>
        /// Seller and SKU rows follow the same pattern, each a Panel wrapping a DNN LabelControl
        /// caption and a value control. For the seller the value control is a HyperLink, and for
        /// the SKU it is a Label.
        /// </summary>
        protected System.Web.UI.WebControls.Panel SellerPanel;
        protected DotNetNuke.UI.UserControls.LabelControl SellerLabelControl;
        protected System.Web.UI.WebControls.HyperLink SellerHyperLink;
        protected System.Web.UI.WebControls.Panel SKUPanel;
        protected DotNetNuke.UI.UserControls.LabelControl SKULabelControl;
        protected System.Web.UI.WebControls.Label SKULabel;
        /// <summary>
        /// Sale price, price and MSRP each use a panel, a caption, a value label and a recurring
        /// label. Savings uses a panel, a caption and a value label only, with no recurring label.
        /// </summary>
        protected System.Web.UI.WebControls.Panel SalePricePanel;
        protected DotNetNuke.UI.UserControls.LabelControl SalePriceLabelControl;
        protected System.Web.UI.WebControls.Label SalePriceValueLabel;
        protected System.Web.UI.WebControls.Label SaleRecurringLabel;
        protected System.Web.UI.WebControls.Panel PricePanel;
        protected DotNetNuke.UI.UserControls.LabelControl PriceLabelControl;
        protected System.Web.UI.WebControls.Label PriceValueLabel;
        protected System.Web.UI.WebControls.Label RecurringLabel;
        protected System.Web.UI.WebControls.Panel MSRPPricePanel;
        protected DotNetNuke.UI.UserControls.LabelControl MSRPLabelControl;
        protected System.Web.UI.WebControls.Label MSRPValueLabel;
        protected System.Web.UI.WebControls.Label MSRPRecurringLabel;
        protected System.Web.UI.WebControls.Panel SavingsPanel;
        protected DotNetNuke.UI.UserControls.LabelControl SavingsLabelControl;
        protected System.Web.UI.WebControls.Label SavingsValueLabel;

        /// <summary>
        /// Reward points row, laid out the same way as the price rows.
        /// </summary>
        protected System.Web.UI.WebControls.Panel RewardsPointRewardPanel;
        protected DotNetNuke.UI.UserControls.LabelControl RewardsPointRewardLabelControl;
        protected System.Web.UI.WebControls.Label RewardsPointRewardLabel;
        /// <summary>
        /// Option selection offers both a DropDownList and a variant selection ListView. Required
        /// products are listed in a ListView of their own.
        /// </summary>
        protected System.Web.UI.WebControls.Panel SelectOptionPanel;
        protected DotNetNuke.UI.UserControls.LabelControl SelectOptionLabelControl;
        protected System.Web.UI.WebControls.DropDownList SelectOptionDropDownList;
        protected System.Web.UI.WebControls.ListView ProductVariantSelectionListView;
        protected System.Web.UI.WebControls.Panel RequiredProductPanel;
        protected DotNetNuke.UI.UserControls.LabelControl RequiredProductLabelControl;
        protected System.Web.UI.WebControls.ListView RequiredProductListView;
        /// <summary>
        /// The booking start date has both a RequiredFieldValidator and a CustomValidator. The stop
        /// date has only a RequiredFieldValidator, so any check that compares the two dates belongs
        /// to the start date's custom validation.
        /// </summary>
        protected System.Web.UI.WebControls.Panel ProductBookingPanel;
        protected DotNetNuke.UI.UserControls.LabelControl BookingStartDateLabelControl;
        protected System.Web.UI.WebControls.RequiredFieldValidator BookingStartDateRequiredFieldValidator;
        protected System.Web.UI.WebControls.CustomValidator BookingStartDateCustomValidator;
        protected DotNetNuke.Web.UI.WebControls.DnnDateTimePicker BookingStartDateDnnDateTimePicker;
        protected DotNetNuke.UI.UserControls.LabelControl BookingStopDateLabelControl;
        protected System.Web.UI.WebControls.RequiredFieldValidator BookingStopDateRequiredFieldValidator;
        protected DotNetNuke.Web.UI.WebControls.DnnDateTimePicker BookingStopDateDnnDateTimePicker;
        /// <summary>
        /// Component and inventory rows, followed by a ListView and a PlaceHolder for dynamic form
        /// content.
        /// </summary>
        protected System.Web.UI.WebControls.Panel ProductComponentPanel;
        protected System.Web.UI.WebControls.ListView ProductComponentListView;
        protected System.Web.UI.WebControls.Panel InventoryPanel;
        protected DotNetNuke.UI.UserControls.LabelControl InventoryLabelControl;
        protected System.Web.UI.WebControls.Label InventoryLabel;
        protected System.Web.UI.WebControls.ListView DynamicFormListView;
        protected System.Web.UI.WebControls.PlaceHolder DynamicFormPlaceHolder;

        /// <summary>
        /// Quantity input is checked twice. The required validator rejects an empty box, and the
        /// RangeValidator rejects a value outside its configured bounds.
        /// </summary>
        protected System.Web.UI.WebControls.Panel QuantityPanel;
        protected DotNetNuke.UI.UserControls.LabelControl OrderQuantityLabelControl;
        protected System.Web.UI.WebControls.RequiredFieldValidator QuantityRequiredFieldValidator;
        protected System.Web.UI.WebControls.RangeValidator QuantityRangeValidator;
        protected DotNetNuke.Web.UI.WebControls.DnnNumericTextBox QuantityDnnNumericTextBox;
        protected System.Web.UI.WebControls.Label SoldOutLabel;
        /// <summary>
        /// These LinkButtons post back to the server. The ViewCart and ContinueShopping HyperLinks
        /// further down only navigate and raise no server event.
        /// </summary>
        protected System.Web.UI.WebControls.LinkButton AddToCartLinkButton;
        protected System.Web.UI.WebControls.LinkButton BuyNowLinkButton;

        protected System.Web.UI.WebControls.LinkButton AddToQuoteLinkButton;
        protected System.Web.UI.WebControls.LinkButton QuoteNowLinkButton;

        protected System.Web.UI.WebControls.LinkButton AddToWishListLinkButton;
        protected System.Web.UI.WebControls.LinkButton UpdateLinkButton;
        
        protected System.Web.UI.WebControls.HyperLink ViewCartHyperLink;
        protected System.Web.UI.WebControls.HyperLink ContinueShoppingHyperLink;

        /// <summary>
        /// Context menu for the wish-list action, followed by the social share panel.
        /// </summary>
        protected DotNetNuke.Web.UI.WebControls.DnnContextMenu AddToWishListDnnContextMenu;
        protected System.Web.UI.WebControls.Panel SocialSharePanel;

        protected System.Web.UI.WebControls.Panel ProductDisplayDetailPanel;

        /// <summary>
        /// Each detail tab pairs an HtmlGenericControl with a Label. HtmlGenericControl renders
        /// whatever tag the markup declares for it.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlGenericControl OverviewTabListItem;
        protected System.Web.UI.WebControls.Label OverviewDetailsViewTabLabel;

        protected System.Web.UI.HtmlControls.HtmlGenericControl SpecificationsTabListItem;
        protected System.Web.UI.WebControls.Label SpecificationsDetailsViewTabLabel;

        protected System.Web.UI.HtmlControls.HtmlGenericControl TermsTabListItem;
        protected System.Web.UI.WebControls.Label TermsDetailsViewTabLabel;

        protected System.Web.UI.HtmlControls.HtmlGenericControl FAQTabListItem;
        protected System.Web.UI.WebControls.Label FAQDetailsViewTabLabel;

        protected System.Web.UI.HtmlControls.HtmlGenericControl BuyingGuideTabListItem;
        protected System.Web.UI.WebControls.Label BuyingGuideDetailsViewTabLabel;

        protected System.Web.UI.HtmlControls.HtmlGenericControl ReviewsTabListItem;
        protected System.Web.UI.WebControls.Label ReviewsDetailsViewTabLabel;

        /// <summary>
        /// Content panels that correspond by name to the six tabs above. Each panel holds a
        /// Literal, which writes its text without encoding.
        /// </summary>
        protected System.Web.UI.WebControls.Panel OverviewDetailsViewPanel;
        protected System.Web.UI.WebControls.Literal OverviewLiteral;

        protected System.Web.UI.WebControls.Panel SpecificationsDetailsViewPanel;
        protected System.Web.UI.WebControls.Literal SpecificationsLiteral;
        /// <summary>
        /// The specifications tab also lists product attributes in a ListView.
        /// </summary>
        protected System.Web.UI.WebControls.ListView ProductAttributeListView;

        protected System.Web.UI.WebControls.Panel TermsDetailsViewPanel;
        protected System.Web.UI.WebControls.Literal TermsLiteral;

        protected System.Web.UI.WebControls.Panel FAQDetailsViewPanel;
        protected System.Web.UI.WebControls.Literal FAQLiteral;

        protected System.Web.UI.WebControls.Panel BuyingGuideDetailsViewPanel;
        protected System.Web.UI.WebControls.Literal BuyingGuideLiteral;

        protected System.Web.UI.WebControls.Panel ReviewsDetailsViewPanel;
        /// <summary>
        /// Controls placed inside an UpdatePanel post back asynchronously, and only the panel's
        /// content is re-rendered.
        /// </summary>
        protected System.Web.UI.UpdatePanel ProductReviewUpdatePanel;
        protected System.Web.UI.WebControls.PlaceHolder AddProductReviewMessagePlaceHolder;
        protected System.Web.UI.WebControls.LinkButton AddProductReviewLinkButton;

        /// <summary>
        /// Review entry form: a rating, a required title and a comment that has no validator.
        /// </summary>
        protected System.Web.UI.WebControls.Panel AddProductReviewPanel;
        protected DotNetNuke.UI.UserControls.LabelControl AddProductReviewOverallRatingLabelControl;
        protected DotNetNuke.Web.UI.WebControls.DnnRating AddProductReviewOverallRatingDnnRating;
        protected DotNetNuke.UI.UserControls.LabelControl AddProductReviewTitleLabelControl;
        protected System.Web.UI.WebControls.RequiredFieldValidator AddProductReviewTitleRequiredFieldValidator;
        protected System.Web.UI.WebControls.TextBox AddProductReviewTitleTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl AddProductReviewCommentLabelControl;
        protected System.Web.UI.WebControls.TextBox AddProductReviewCommentTextBox;

        /// <summary>
        /// Name and email fields for anonymous reviewers. Both are required, and the email also has
        /// to pass a regular expression validator.
        /// </summary>
        protected System.Web.UI.WebControls.Panel AddProductReviewAnonymousUserPanel;
        protected DotNetNuke.UI.UserControls.LabelControl AddProductReviewNameLabelControl;
        protected System.Web.UI.WebControls.RequiredFieldValidator AddProductReviewNameRequiredFieldValidator;
        protected System.Web.UI.WebControls.TextBox AddProductReviewNameTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl AddProductReviewEmailLabelControl;
        protected System.Web.UI.WebControls.RequiredFieldValidator AddProductReviewEmailRequiredFieldValidator;
        protected System.Web.UI.WebControls.RegularExpressionValidator AddProductReviewEmailRegularExpressionValidator;
        protected System.Web.UI.WebControls.TextBox AddProductReviewEmailTextBox;

        protected DotNetNuke.UI.UserControls.LabelControl AddProductReviewCaptchaLabelControl;
        /// <summary>
        /// CAPTCHA input and the button that saves the review.
        /// </summary>
        protected DotNetNuke.UI.WebControls.CaptchaControl AddProductReviewCaptchaControl;
        protected System.Web.UI.WebControls.LinkButton SaveAddProductReviewLinkButton;
        /// <summary>
        /// A DataPager pages the ListView it is linked to, by PagedControlID or by being placed
        /// inside that ListView's layout. The pager here serves the reviews list.
        /// </summary>
        protected System.Web.UI.WebControls.ListView ProductReviewListView;
        protected System.Web.UI.WebControls.DataPager ProductReviewDataPager;

        /// <summary>
        /// Related products section: a title label, a ListView and its own DataPager.
        /// </summary>
        protected System.Web.UI.WebControls.Panel RelatedProductPanel;
        protected System.Web.UI.WebControls.Label RelatedProductTitleLabel;
        protected System.Web.UI.WebControls.ListView RelatedProductListView;
        protected System.Web.UI.WebControls.DataPager RelatedProductDataPager;

#pragma warning restore 1591

        #endregion


    }
}
