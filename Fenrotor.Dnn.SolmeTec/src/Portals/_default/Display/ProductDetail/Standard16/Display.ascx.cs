/*
 * Declares the state and server controls of a product detail display module derived from
 * StorefrontPortalModuleBase. The fields fall into four groups. Domain objects hold the product
 * being shown, its variants and variant option views, and its galleries. Integer tab IDs name
 * other pages. Controller instances reach product, variant, component, part and promotion data.
 * Protected control fields cover price, inventory, quantity, cart, wish list, detail tabs, reviews
 * and related products. In ASP.NET Web Forms, a protected field whose name matches a control ID in
 * the markup is assigned that control when the page builds its control tree.
 */
namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard16
{
    using System.Collections.Generic;
    using System.Transactions;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using DotNetNuke.Common;
    using DotNetNuke.Framework;
    using DotNetNuke.Security;
    using DotNetNuke.Security.Membership;
    using DotNetNuke.Services.Localization;
    using DotNetNuke.UI.UserControls;
    using DotNetNuke.UI.Utilities;
    using DotNetNuke.Web.UI.WebControls;
    using Fenrotor.Business.Fenrotor.SolmeTec;
    using Fenrotor.Dnn.SolmeTec.Models;
    using Fenrotor.Globalization;
    using Fenrotor.Globalization.Validation;
    using Fenrotor.Text;
    using Fenrotor.Web.UI;

    [DotNetNuke.UI.Utilities.ControlMethodClass("Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard.Display")]
    public partial class Display : StorefrontPortalModuleBase
    {
        #region Fields

        /// <summary>
        /// A public int field, not a property, so it stays 0 until something assigns it.
        /// </summary>
        public int RelatedProductGalleryImageWidth;
        /// <summary>
        /// The full namespace path pins this field to the business-layer product type.
        /// </summary>
        protected Fenrotor.Business.Fenrotor.SolmeTec.Product product;
        /// <summary>
        /// Reference fields such as these lists start as null, so code must assign them before
        /// enumerating.
        /// </summary>
        protected List<ProductVariant> variants;
        /// <summary>
        /// Holds a single variant, apart from the variants list.
        /// </summary>
        protected ProductVariant variant;
        /// <summary>
        /// Two separate lists of option views, one named available and one named selected.
        /// </summary>
        protected List<ProductVariantOptionView> availableProductVariantOptionViews;
        protected List<ProductVariantOptionView> selectedProductVariantOptionViews;
        /// <summary>
        /// These tab IDs default to 0 until assigned, so a link built from them before assignment
        /// carries 0.
        /// </summary>
        protected int productListTabID;
        protected int productDetailTabID;
        protected int productComparisonTabID;
        protected int manageWishListTabID;
        /// <summary>
        /// Pairs a Code value with a Control for the dynamic form.
        /// </summary>
        protected Code dynamicFormCode;
        /// <summary>
        /// A plain Control reference; the framework only sets it if the markup holds a control with
        /// this ID, so otherwise it stays null.
        /// </summary>
        protected Control dynamicFormControl;
        /// <summary>
        /// Two gallery lists, named display and detailed, matching the display and detailed gallery
        /// controls below.
        /// </summary>
        protected List<Gallery> displayGalleries;
        protected List<Gallery> detailedGalleries;
        /// <summary>
        /// One instance field per controller type: product, variant, component, part and sales
        /// promotion.
        /// </summary>
        protected ProductController productController;
        protected ProductVariantController productVariantController;
        protected ProductComponentController productComponentController;
        protected ProductPartController productPartController;
        protected SalesPromotionController salesPromotionController;
        /// <summary>
        /// Hidden field values travel with the form and come back on postback, so values written to
        /// these two fields survive between requests.
        /// </summary>
        protected HiddenField OverrideProductIDHiddenField;
        protected HiddenField ProductVariantIDHiddenField;
        protected PlaceHolder MessagePlaceHolder;
        protected Panel ProductDetailPanel;
        protected HyperLink DisplayGalleryHyperLink;
        protected ListView DisplayTileGalleryListView;
        /// <summary>
        /// The detailed gallery controls sit after this window field and are paired with their own
        /// close link button.
        /// </summary>
        protected DnnWindow DetailedGalleryDnnWindow;
        protected Panel DetailedGalleryPanel;
        protected LinkButton CloseDetailedGalleryPanelLinkButton;
        /// <summary>
        /// Written with its full namespace so the name resolves to the Web Forms image control.
        /// </summary>
        protected System.Web.UI.WebControls.Image DetailedGalleryImage;
        protected ListView DetailedTileGalleryListView;
        protected Panel ProductComparisonPanel;
        protected CheckBox ProductComparisonCheckBox;
        protected HyperLink ProductComparisonHyperLink;
        protected Label ProductNameLabel;
        protected Literal ProductSummaryLiteral;
        /// <summary>
        /// A rating control that appears next to the product name and summary fields.
        /// </summary>
        protected DnnRating ProductReviewAverageOverallRatingDnnRating;
        protected Panel SellerPanel;
        protected LabelControl SellerLabelControl;
        protected HyperLink SellerHyperLink;
        protected Panel SKUPanel;
        protected LabelControl SKULabelControl;
        protected Label SKULabel;
        /// <summary>
        /// Sale price, price and MSRP each get a panel, a caption control, a value label and a
        /// recurring label.
        /// </summary>
        protected Panel SalePricePanel;
        protected LabelControl SalePriceLabelControl;
        protected Label SalePriceValueLabel;
        protected Label SaleRecurringLabel;
        protected Panel PricePanel;
        protected LabelControl PriceLabelControl;
        protected Label PriceValueLabel;
        protected Label RecurringLabel;
        protected Panel MSRPPricePanel;
        protected LabelControl MSRPLabelControl;
        protected Label MSRPValueLabel;
        protected Label MSRPRecurringLabel;
        /// <summary>
        /// Unlike the three price groups above, savings has no recurring label.
        /// </summary>
        protected Panel SavingsPanel;
        protected LabelControl SavingsLabelControl;
        protected Label SavingsValueLabel;
        protected Panel RewardsPointRewardPanel;
        protected LabelControl RewardsPointRewardLabelControl;
        protected Label RewardsPointRewardLabel;
        protected Panel SelectOptionPanel;
        protected LabelControl SelectOptionLabelControl;
        /// <summary>
        /// A drop-down list and a variant selection ListView are declared together for choosing
        /// options.
        /// </summary>
        protected DropDownList SelectOptionDropDownList;
        protected ListView ProductVariantSelectionListView;
        protected Panel RequiredProductPanel;
        protected LabelControl RequiredProductLabelControl;
        protected ListView RequiredProductListView;
        protected Panel ProductComponentPanel;
        protected ListView ProductComponentListView;
        protected Panel InventoryPanel;
        protected LabelControl InventoryLabelControl;
        protected Label InventoryLabel;
        protected ListView DynamicFormListView;
        protected PlaceHolder DynamicFormPlaceHolder;
        protected Panel QuantityPanel;
        protected LabelControl OrderQuantityLabelControl;
        /// <summary>
        /// Two validators guard the quantity box: one requires a value, the other limits it to a
        /// range.
        /// </summary>
        protected RequiredFieldValidator QuantityRequiredFieldValidator;
        protected RangeValidator QuantityRangeValidator;
        protected DnnNumericTextBox QuantityDnnNumericTextBox;
        /// <summary>
        /// Declared alongside the cart, buy-now, wish list and update link buttons.
        /// </summary>
        protected Label SoldOutLabel;
        protected LinkButton AddToCartLinkButton;
        protected LinkButton BuyNowLinkButton;
        protected LinkButton AddToWishListLinkButton;
        protected LinkButton UpdateLinkButton;
        /// <summary>
        /// A context menu field declared next to the wish list button.
        /// </summary>
        protected DnnContextMenu AddToWishListDnnContextMenu;
        protected Panel SocialSharePanel;
        protected Panel ProductDisplayDetailPanel;
        /// <summary>
        /// HtmlGenericControl is a server-side HTML element, so each detail tab's list item can
        /// have its attributes or visibility changed in code.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlGenericControl OverviewTabListItem;
        protected Label OverviewDetailsViewTabLabel;
        protected System.Web.UI.HtmlControls.HtmlGenericControl SpecificationsTabListItem;
        protected Label SpecificationsDetailsViewTabLabel;
        protected System.Web.UI.HtmlControls.HtmlGenericControl TermsTabListItem;
        protected Label TermsDetailsViewTabLabel;
        protected System.Web.UI.HtmlControls.HtmlGenericControl FAQTabListItem;
        protected Label FAQDetailsViewTabLabel;
        protected System.Web.UI.HtmlControls.HtmlGenericControl BuyingGuideTabListItem;
        protected Label BuyingGuideDetailsViewTabLabel;
        protected System.Web.UI.HtmlControls.HtmlGenericControl ReviewsTabListItem;
        protected Label ReviewsDetailsViewTabLabel;
        /// <summary>
        /// Each detail tab has a matching panel holding its content, here a Literal.
        /// </summary>
        protected Panel OverviewDetailsViewPanel;
        protected Literal OverviewLiteral;
        protected Panel SpecificationsDetailsViewPanel;
        protected Literal SpecificationsLiteral;
        /// <summary>
        /// The specifications panel holds a ListView for product attributes in addition to its
        /// literal.
        /// </summary>
        protected ListView ProductAttributeListView;
        protected Panel TermsDetailsViewPanel;
        protected Literal TermsLiteral;
        protected Panel FAQDetailsViewPanel;
        protected Literal FAQLiteral;
        protected Panel BuyingGuideDetailsViewPanel;
        protected Literal BuyingGuideLiteral;
        protected Panel ReviewsDetailsViewPanel;
        /// <summary>
        /// An UpdatePanel lets the review section refresh through a partial postback without
        /// reloading the whole page.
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
        /// The name and email fields sit in their own panel, apart from the title, comment and
        /// captcha fields.
        /// </summary>
        protected Panel AddProductReviewAnonymousUserPanel;
        protected LabelControl AddProductReviewNameLabelControl;
        protected RequiredFieldValidator AddProductReviewNameRequiredFieldValidator;
        protected TextBox AddProductReviewNameTextBox;
        protected LabelControl AddProductReviewEmailLabelControl;
        protected RequiredFieldValidator AddProductReviewEmailRequiredFieldValidator;
        /// <summary>
        /// Email gets both a required-field and a regular-expression validator; the pattern lives
        /// on the control.
        /// </summary>
        protected RegularExpressionValidator AddProductReviewEmailRegularExpressionValidator;
        protected TextBox AddProductReviewEmailTextBox;
        protected LabelControl AddProductReviewCaptchaLabelControl;
        protected DotNetNuke.UI.WebControls.CaptchaControl AddProductReviewCaptchaControl;
        protected LinkButton SaveAddProductReviewLinkButton;
        protected ListView ProductReviewListView;
        /// <summary>
        /// The review list is paged by a DataPager, as is the related product list below.
        /// </summary>
        protected DataPager ProductReviewDataPager;
        protected Panel RelatedProductPanel;
        protected Label RelatedProductTitleLabel;
        protected ListView RelatedProductListView;
        /// <summary>
        /// Pages the related product list.
        /// </summary>
        protected DataPager RelatedProductDataPager;

        #endregion Fields
    }
}
