/*
 * Holds the state and control references for a storefront product detail display, as one part of a
 * partial class derived from StorefrontPortalModuleBase. The fields group the loaded product, its
 * variants and variant option views, tab IDs for related pages, galleries, and one instance of
 * each product, variant, component, part and sales promotion controller, created when the control
 * instance is constructed. The remaining protected fields reference the server controls by display
 * area: gallery, comparison, pricing, variant selection, booking, components, inventory, quantity,
 * cart and wish list actions, detail tabs, reviews and related products. No logic is declared
 * here.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using DotNetNuke.Common.Utilities;
using DotNetNuke.UI.UserControls;
using DotNetNuke.UI.Utilities;
using DotNetNuke.Web.UI.WebControls;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Dnn.SolmeTec.Models;
using Fenrotor.Xml.Linq;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard17
{
    [ControlMethodClass("Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard.Display")]
    public partial class Display : StorefrontPortalModuleBase
    {
        // Resizing:
        public int RelatedProductGalleryImageWidth;

        // Objects:
        protected Product product;
        /// <summary>
        /// The full variant list for the product, kept apart from the single variant field below.
        /// Both stay null until assigned.
        /// </summary>
        protected List<ProductVariant> variants;
        /// <summary>
        /// The one variant currently in play, as opposed to the whole list above.
        /// </summary>
        protected ProductVariant variant;
        /// <summary>
        /// Option views that can still be chosen. They are kept separate from the selected list on
        /// the next line, so the two sets can differ.
        /// </summary>
        protected List<ProductVariantOptionView> availableProductVariantOptionViews;
        /// <summary>
        /// Option views already chosen. Like the list above, it is null until assigned.
        /// </summary>
        protected List<ProductVariantOptionView> selectedProductVariantOptionViews;

        // Support:
        protected int productListTabID;
        /// <summary>
        /// Like the other tab ID fields, this defaults to 0 until set.
        /// </summary>
        protected int productDetailTabID;
        protected int productComparisonTabID;
        protected int manageWishListTabID;
        /// <summary>
        /// Declared with the type Code as it stands, and kept alongside the Control reference on
        /// the next line.
        /// </summary>
        protected Code dynamicFormCode;
        /// <summary>
        /// Typed as the base Control class, so it can hold any control type.
        /// </summary>
        protected Control dynamicFormControl;
        /// <summary>
        /// Two gallery lists: one for the main display and one for the detailed window. They are
        /// held independently and are null until assigned.
        /// </summary>
        protected List<Gallery> displayGalleries;
        protected List<Gallery> detailedGalleries;

        // Controllers:
        protected ProductController productController = new ProductController();
        /// <summary>
        /// Each controller field is created by its field initializer, so every instance of this
        /// control gets its own controller objects.
        /// </summary>
        protected ProductVariantController productVariantController = new ProductVariantController();
        protected ProductComponentController productComponentController = new ProductComponentController();
        protected ProductPartController productPartController = new ProductPartController();
        protected SalesPromotionController salesPromotionController = new SalesPromotionController();

        #region PageControls

        // Necessary Controls:
        protected HiddenField OverrideProductIDHiddenField;
        /// <summary>
        /// A HiddenField posts its value back with the form, so a variant ID stored here survives
        /// postbacks.
        /// </summary>
        protected HiddenField ProductVariantIDHiddenField;

        // Message Controls:
        protected PlaceHolder MessagePlaceHolder;

        // Product Controls:
        protected Panel ProductDetailPanel;

        // Product Gallery Controls:
        protected HyperLink DisplayGalleryHyperLink;
        /// <summary>
        /// The main gallery has both a single hyperlink and a tiled ListView.
        /// </summary>
        protected ListView DisplayTileGalleryListView;

        // Detailed Gallery Controls:
        protected DnnWindow DetailedGalleryDnnWindow;
        /// <summary>
        /// The detailed gallery lives inside a DnnWindow and has a panel, a close button, a large
        /// image and its own tile list.
        /// </summary>
        protected Panel DetailedGalleryPanel;
        protected LinkButton CloseDetailedGalleryPanelLinkButton;
        protected Image DetailedGalleryImage;
        protected ListView DetailedTileGalleryListView;

        // Comparison Controls:
        protected Panel ProductComparisonPanel;
        protected CheckBox ProductComparisonCheckBox;
        protected HyperLink ProductComparisonHyperLink;

        // Summary Controls:
        protected Label ProductNameLabel;
        protected Literal ProductSummaryLiteral;
        /// <summary>
        /// Shows the average overall rating. A separate DnnRating in the review form takes the
        /// user's own rating.
        /// </summary>
        protected DnnRating ProductReviewAverageOverallRatingDnnRating;

        // Seller Controls:
        protected Panel SellerPanel;
        protected LabelControl SellerLabelControl;
        protected HyperLink SellerHyperLink;

        // SKU Controls:
        protected Panel SKUPanel;
        protected LabelControl SKULabelControl;
        protected Label SKULabel;

        // Sale Price Controls:
        protected Panel SalePricePanel;
        protected LabelControl SalePriceLabelControl;
        protected Label SalePriceValueLabel;
        /// <summary>
        /// Each price block pairs a value label with its own recurring label, so the sale price,
        /// regular price and MSRP can each show a recurring note.
        /// </summary>
        protected Label SaleRecurringLabel;

        // Price Controls:
        protected Panel PricePanel;
        protected LabelControl PriceLabelControl;
        protected Label PriceValueLabel;
        protected Label RecurringLabel;

        // MSRP Controls:
        protected Panel MSRPPricePanel;
        protected LabelControl MSRPLabelControl;
        protected Label MSRPValueLabel;
        protected Label MSRPRecurringLabel;

        // Savings Controls:
        protected Panel SavingsPanel;
        protected LabelControl SavingsLabelControl;
        protected Label SavingsValueLabel;

        // Rewards Point Controls:
        protected Panel RewardsPointRewardPanel;
        protected LabelControl RewardsPointRewardLabelControl;
        protected Label RewardsPointRewardLabel;

        // Variant Selection Controls:
        protected Panel SelectOptionPanel;
        protected LabelControl SelectOptionLabelControl;
        /// <summary>
        /// Variant choice can come from this drop-down list or from the selection ListView declared
        /// next.
        /// </summary>
        protected DropDownList SelectOptionDropDownList;

        // Variant Selection Controls:
        protected ListView ProductVariantSelectionListView;

        // Required Product Controls:
        protected Panel RequiredProductPanel;
        protected LabelControl RequiredProductLabelControl;
        protected ListView RequiredProductListView;

        // Booking Controls:
        protected Panel ProductBookingPanel;
        protected LabelControl BookingStartDateLabelControl;
        /// <summary>
        /// The required validator catches an empty start date. The CustomValidator on the next line
        /// adds a check that runs custom logic.
        /// </summary>
        protected RequiredFieldValidator BookingStartDateRequiredFieldValidator;
        protected CustomValidator BookingStartDateCustomValidator;
        protected DnnDateTimePicker BookingStartDateDnnDateTimePicker;
        protected LabelControl BookingStopDateLabelControl;
        protected RequiredFieldValidator BookingStopDateRequiredFieldValidator;
        /// <summary>
        /// Only the stop date picker has a required validator; it has no custom validator.
        /// </summary>
        protected DnnDateTimePicker BookingStopDateDnnDateTimePicker;

        // Component Part Selection Controls:
        protected Panel ProductComponentPanel;
        protected ListView ProductComponentListView;

        // Inventory Controls:
        protected Panel InventoryPanel;
        protected LabelControl InventoryLabelControl;
        protected Label InventoryLabel;

        // Dynamic Form Controls:
        protected ListView DynamicFormListView;
        protected PlaceHolder DynamicFormPlaceHolder;

        // Quantity Controls:
        protected Panel QuantityPanel;
        protected LabelControl OrderQuantityLabelControl;
        protected RequiredFieldValidator QuantityRequiredFieldValidator;
        /// <summary>
        /// A RangeValidator does not check empty input, so the RequiredFieldValidator above is what
        /// rejects a blank quantity.
        /// </summary>
        protected RangeValidator QuantityRangeValidator;
        protected DnnNumericTextBox QuantityDnnNumericTextBox;

        // Action Controls:
        protected Label SoldOutLabel;
        /// <summary>
        /// These separate buttons cover adding to cart, buying now, adding to a quote, quoting now,
        /// adding to a wish list and updating. SoldOutLabel sits beside them.
        /// </summary>
        protected LinkButton AddToCartLinkButton;
        protected LinkButton BuyNowLinkButton;
        protected LinkButton AddToQuoteLinkButton;
        protected LinkButton QuoteNowLinkButton;
        protected LinkButton AddToWishListLinkButton;
        protected LinkButton UpdateLinkButton;
        /// <summary>
        /// A context menu attached to the wish list action.
        /// </summary>
        protected DnnContextMenu AddToWishListDnnContextMenu;

        // Social Plugin Controls:
        protected Panel SocialSharePanel;

        // Detail Controls:
        protected Panel ProductDisplayDetailPanel;

        // Overview Detail Controls:
        protected System.Web.UI.HtmlControls.HtmlGenericControl OverviewTabListItem;
        /// <summary>
        /// Each detail tab has an HTML list item for the tab header, a label, a panel for its body
        /// and a Literal for its content.
        /// </summary>
        protected Label OverviewDetailsViewTabLabel;
        protected Panel OverviewDetailsViewPanel;
        protected Literal OverviewLiteral;

        // Specifications Detail Controls:
        protected System.Web.UI.HtmlControls.HtmlGenericControl SpecificationsTabListItem;
        protected Label SpecificationsDetailsViewTabLabel;
        protected Panel SpecificationsDetailsViewPanel;
        protected Literal SpecificationsLiteral;
        /// <summary>
        /// Specifications show both a Literal and a ListView of product attributes.
        /// </summary>
        protected ListView ProductAttributeListView;

        // Terms Detail Controls:
        protected System.Web.UI.HtmlControls.HtmlGenericControl TermsTabListItem;
        protected Label TermsDetailsViewTabLabel;
        protected Panel TermsDetailsViewPanel;
        protected Literal TermsLiteral;

        // FAQ Detail Controls:
        protected System.Web.UI.HtmlControls.HtmlGenericControl FAQTabListItem;
        protected Label FAQDetailsViewTabLabel;
        protected Panel FAQDetailsViewPanel;
        protected Literal FAQLiteral;

        // Buying Guide Detail Controls:
        protected System.Web.UI.HtmlControls.HtmlGenericControl BuyingGuideTabListItem;
        protected Label BuyingGuideDetailsViewTabLabel;
        protected Panel BuyingGuideDetailsViewPanel;
        protected Literal BuyingGuideLiteral;

        // Product Review Detail Controls:
        protected System.Web.UI.HtmlControls.HtmlGenericControl ReviewsTabListItem;
        protected Label ReviewsDetailsViewTabLabel;
        protected Panel ReviewsDetailsViewPanel;
        /// <summary>
        /// Controls inside an UpdatePanel can refresh through a partial postback without reloading
        /// the whole page.
        /// </summary>
        protected UpdatePanel ProductReviewUpdatePanel;
        protected PlaceHolder AddProductReviewMessagePlaceHolder;
        protected LinkButton AddProductReviewLinkButton;
        protected Panel AddProductReviewPanel;
        protected LabelControl AddProductReviewOverallRatingLabelControl;
        protected DnnRating AddProductReviewOverallRatingDnnRating;
        protected LabelControl AddProductReviewTitleLabelControl;
        protected RequiredFieldValidator AddProductReviewTitleRequiredFieldValidator;
        protected TextBox AddProductReviewTitleTextBox;
        protected LabelControl AddProductReviewCommentLabelControl;
        protected TextBox AddProductReviewCommentTextBox;
        /// <summary>
        /// Name and email fields are grouped in their own panel, apart from the title, comment and
        /// rating inputs.
        /// </summary>
        protected Panel AddProductReviewAnonymousUserPanel;
        protected LabelControl AddProductReviewNameLabelControl;
        protected RequiredFieldValidator AddProductReviewNameRequiredFieldValidator;
        protected TextBox AddProductReviewNameTextBox;
        protected LabelControl AddProductReviewEmailLabelControl;
        protected RequiredFieldValidator AddProductReviewEmailRequiredFieldValidator;
        /// <summary>
        /// A RegularExpressionValidator passes empty text, so the required validator above is
        /// needed to reject a blank email.
        /// </summary>
        protected RegularExpressionValidator AddProductReviewEmailRegularExpressionValidator;
        protected TextBox AddProductReviewEmailTextBox;
        protected LabelControl AddProductReviewCaptchaLabelControl;
        /// <summary>
        /// Uses the fully qualified DotNetNuke CaptchaControl type.
        /// </summary>
        protected DotNetNuke.UI.WebControls.CaptchaControl AddProductReviewCaptchaControl;
        protected LinkButton SaveAddProductReviewLinkButton;
        protected ListView ProductReviewListView;
        /// <summary>
        /// A DataPager splits the review ListView into pages.
        /// </summary>
        protected DataPager ProductReviewDataPager;

        // Related Product Detail Controls:
        protected Panel RelatedProductPanel;
        protected Label RelatedProductTitleLabel;
        protected ListView RelatedProductListView;
        /// <summary>
        /// Related products are paged the same way as reviews, through their own DataPager.
        /// </summary>
        protected DataPager RelatedProductDataPager;

        #endregion
    }
}
