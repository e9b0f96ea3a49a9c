/*
 * Holds the per-request state and server control references for a product detail display. Product,
 * variant, option and tab-ID fields hold data for the product being shown, and the control fields
 * reference elements of the page: gallery, pricing, option selection, booking dates, quantity,
 * cart and wish-list actions, detail tabs, reviews and related products. Each protected control
 * field's name matches a control ID in the markup, which is how the framework links the two.
 * Renaming a field without changing that ID breaks the link.
 */
using System.Collections.Generic;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard19
{
	[DotNetNuke.UI.Utilities.ControlMethodClassAttribute("Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard.Display")]
	public partial class Display : StorefrontPortalModuleBase
	{
        /// <summary>
        /// The only public field here, so the markup or code outside this class can read or set it;
        /// like any int field it holds 0 until assigned.
        /// </summary>
        public int RelatedProductGalleryImageWidth;


		/// <summary>
		/// Control instances are created again for each request, so this and the fields below start
		/// empty on every request, including postbacks. Any value needed after a postback has to be
		/// loaded again or carried by a posted field.
		/// </summary>
		protected Fenrotor.Business.Fenrotor.SolmeTec.Product product;
		/// <summary>
		/// The list holds the product's variants, while the field below holds a single variant.
		/// Both are null until assigned, so reading either before it is loaded fails.
		/// </summary>
		protected List<Fenrotor.Business.Fenrotor.SolmeTec.ProductVariant> variants;
		protected Fenrotor.Business.Fenrotor.SolmeTec.ProductVariant variant;
		/// <summary>
		/// The available and selected option views are kept as separate lists. Neither is filled
		/// here, so each stays null until assigned.
		/// </summary>
		protected List<Fenrotor.Business.Fenrotor.SolmeTec.ProductVariantOptionView> availableProductVariantOptionViews;
		protected List<Fenrotor.Business.Fenrotor.SolmeTec.ProductVariantOptionView> selectedProductVariantOptionViews;
		/// <summary>
		/// These tab IDs start at 0, as any int field does, so reading one before it is resolved
		/// yields 0 rather than an error.
		/// </summary>
		protected int productListTabID;
		protected int productDetailTabID;
		protected int productComparisonTabID;
		protected int manageWishListTabID;
		/// <summary>
		/// Paired with the control field below. Typed as the base Control, that field can hold any
		/// control type, such as one placed into DynamicFormPlaceHolder.
		/// </summary>
		protected Fenrotor.Business.Fenrotor.SolmeTec.Code dynamicFormCode;
		protected System.Web.UI.Control dynamicFormControl;


		/// <summary>
		/// Controllers are held as fields so one instance can serve the whole request rather than
		/// being created in each handler.
		/// </summary>
		/// <summary>
		/// Hidden fields carry their values through the form post, so these ids survive a postback
		/// without relying on view state. If a field is renamed, any client script that looks it up
		/// by ID must change with it.
		/// </summary>
		protected System.Web.UI.WebControls.HiddenField OverrideProductIDHiddenField;
		/// <summary>
		/// A HiddenField's Value is a string, so an ID read from it must be parsed, and an unset
		/// field gives an empty string.
		/// </summary>
		protected System.Web.UI.WebControls.HiddenField ProductVariantIDHiddenField;
		protected System.Web.UI.WebControls.PlaceHolder MessagePlaceHolder;
		/// <summary>
		/// Setting Visible to false on a Panel hides every child control inside it, so the panels
		/// below each switch a whole group of label and value controls at once.
		/// </summary>
		protected System.Web.UI.WebControls.Panel ProductDetailPanel;
		protected System.Web.UI.WebControls.HyperLink DisplayGalleryHyperLink;
		protected System.Web.UI.WebControls.ListView DisplayTileGalleryListView;
		/// <summary>
		/// The detailed gallery window, panel, close button, large image and tile list sit together
		/// as one group, separate from the tile gallery above.
		/// </summary>
		protected DotNetNuke.Web.UI.WebControls.DnnWindow DetailedGalleryDnnWindow;
		protected System.Web.UI.WebControls.Panel DetailedGalleryPanel;
		protected System.Web.UI.WebControls.LinkButton CloseDetailedGalleryPanelLinkButton;
		protected System.Web.UI.WebControls.Image DetailedGalleryImage;
		protected System.Web.UI.WebControls.ListView DetailedTileGalleryListView;
		protected System.Web.UI.WebControls.Panel ProductComparisonPanel;
		protected System.Web.UI.WebControls.CheckBox ProductComparisonCheckBox;
		protected System.Web.UI.WebControls.HyperLink ProductComparisonHyperLink;
		protected System.Web.UI.WebControls.Label ProductNameLabel;
		protected System.Web.UI.WebControls.Literal ProductSummaryLiteral;
		protected DotNetNuke.Web.UI.WebControls.DnnRating ProductReviewAverageOverallRatingDnnRating;
		protected System.Web.UI.WebControls.Panel SellerPanel;
		protected DotNetNuke.UI.UserControls.LabelControl SellerLabelControl;
		protected System.Web.UI.WebControls.HyperLink SellerHyperLink;
		protected System.Web.UI.WebControls.Panel SKUPanel;
		protected DotNetNuke.UI.UserControls.LabelControl SKULabelControl;
		protected System.Web.UI.WebControls.Label SKULabel;
		/// <summary>
		/// Sale price, regular price, MSRP and savings each follow the same layout: a panel, a
		/// caption label control and a value label. The first three also have a label for the
		/// recurring part.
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
		protected System.Web.UI.WebControls.Panel RewardsPointRewardPanel;
		protected DotNetNuke.UI.UserControls.LabelControl RewardsPointRewardLabelControl;
		protected System.Web.UI.WebControls.Label RewardsPointRewardLabel;
		protected System.Web.UI.WebControls.Panel SelectOptionPanel;
		protected DotNetNuke.UI.UserControls.LabelControl SelectOptionLabelControl;
		/// <summary>
		/// Option choice can come through the drop-down list or through the variant selection list
		/// view below.
		/// </summary>
		protected System.Web.UI.WebControls.DropDownList SelectOptionDropDownList;
		protected System.Web.UI.WebControls.ListView ProductVariantSelectionListView;
		protected System.Web.UI.WebControls.Panel RequiredProductPanel;
		protected DotNetNuke.UI.UserControls.LabelControl RequiredProductLabelControl;
		protected System.Web.UI.WebControls.ListView RequiredProductListView;
		protected System.Web.UI.WebControls.Panel ProductBookingPanel;
		protected DotNetNuke.UI.UserControls.LabelControl BookingStartDateLabelControl;
		/// <summary>
		/// The start date has a custom validator besides its required validator, while the stop
		/// date only has a required validator. A CustomValidator's server check runs during page
		/// validation, so its result counts only where Page.IsValid is checked.
		/// </summary>
		protected System.Web.UI.WebControls.RequiredFieldValidator BookingStartDateRequiredFieldValidator;
		protected System.Web.UI.WebControls.CustomValidator BookingStartDateCustomValidator;
		protected DotNetNuke.Web.UI.WebControls.DnnDateTimePicker BookingStartDateDnnDateTimePicker;
		protected DotNetNuke.UI.UserControls.LabelControl BookingStopDateLabelControl;
		protected System.Web.UI.WebControls.RequiredFieldValidator BookingStopDateRequiredFieldValidator;
		protected DotNetNuke.Web.UI.WebControls.DnnDateTimePicker BookingStopDateDnnDateTimePicker;
		protected System.Web.UI.WebControls.Panel ProductComponentPanel;
		protected System.Web.UI.WebControls.ListView ProductComponentListView;
		protected System.Web.UI.WebControls.Panel InventoryPanel;
		protected DotNetNuke.UI.UserControls.LabelControl InventoryLabelControl;
		protected System.Web.UI.WebControls.Label InventoryLabel;
		protected System.Web.UI.WebControls.ListView DynamicFormListView;
		protected System.Web.UI.WebControls.PlaceHolder DynamicFormPlaceHolder;
		protected System.Web.UI.WebControls.Panel QuantityPanel;
		protected DotNetNuke.UI.UserControls.LabelControl OrderQuantityLabelControl;
		/// <summary>
		/// A RangeValidator passes when its input is empty, so the required validator is what
		/// rejects a blank quantity. The range validator then checks only values that are present.
		/// </summary>
		protected System.Web.UI.WebControls.RequiredFieldValidator QuantityRequiredFieldValidator;
		protected System.Web.UI.WebControls.RangeValidator QuantityRangeValidator;
		protected DotNetNuke.Web.UI.WebControls.DnnNumericTextBox QuantityDnnNumericTextBox;
		protected System.Web.UI.WebControls.Label SoldOutLabel;
		/// <summary>
		/// Add to cart, buy now, add to quote, quote now, add to wish list and update are separate
		/// buttons, so each postback tells which action was chosen.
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
		/// The wish-list context menu sits next to the add-to-wish-list button.
		/// </summary>
		protected DotNetNuke.Web.UI.WebControls.DnnContextMenu AddToWishListDnnContextMenu;
		protected System.Web.UI.WebControls.Panel SocialSharePanel;
		protected System.Web.UI.WebControls.Panel ProductDisplayDetailPanel;
		/// <summary>
		/// The six list-item controls are the tab headers, each paired with a label. The panels
		/// from OverviewDetailsViewPanel on are the matching tab bodies, so adding a tab takes a
		/// header item, a label and a panel.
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
		protected System.Web.UI.WebControls.Panel OverviewDetailsViewPanel;
		protected System.Web.UI.WebControls.Literal OverviewLiteral;
		protected System.Web.UI.WebControls.Panel SpecificationsDetailsViewPanel;
		protected System.Web.UI.WebControls.Literal SpecificationsLiteral;
		/// <summary>
		/// Attributes are listed in a list view inside the specifications panel, next to the
		/// specifications literal.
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
		/// Controls inside an UpdatePanel can refresh through a partial postback, so the review
		/// form and messages can change without reloading the whole page.
		/// </summary>
		protected System.Web.UI.UpdatePanel ProductReviewUpdatePanel;
		protected System.Web.UI.WebControls.PlaceHolder AddProductReviewMessagePlaceHolder;
		protected System.Web.UI.WebControls.LinkButton AddProductReviewLinkButton;
		protected System.Web.UI.WebControls.Panel AddProductReviewPanel;
		protected DotNetNuke.UI.UserControls.LabelControl AddProductReviewOverallRatingLabelControl;
		protected DotNetNuke.Web.UI.WebControls.DnnRating AddProductReviewOverallRatingDnnRating;
		protected DotNetNuke.UI.UserControls.LabelControl AddProductReviewTitleLabelControl;
		protected System.Web.UI.WebControls.RequiredFieldValidator AddProductReviewTitleRequiredFieldValidator;
		protected System.Web.UI.WebControls.TextBox AddProductReviewTitleTextBox;
		protected DotNetNuke.UI.UserControls.LabelControl AddProductReviewCommentLabelControl;
		protected System.Web.UI.WebControls.TextBox AddProductReviewCommentTextBox;
		/// <summary>
		/// The name and email fields are grouped in their own panel for anonymous users, so hiding
		/// that panel hides both inputs.
		/// </summary>
		protected System.Web.UI.WebControls.Panel AddProductReviewAnonymousUserPanel;
		protected DotNetNuke.UI.UserControls.LabelControl AddProductReviewNameLabelControl;
		protected System.Web.UI.WebControls.RequiredFieldValidator AddProductReviewNameRequiredFieldValidator;
		protected System.Web.UI.WebControls.TextBox AddProductReviewNameTextBox;
		protected DotNetNuke.UI.UserControls.LabelControl AddProductReviewEmailLabelControl;
		protected System.Web.UI.WebControls.RequiredFieldValidator AddProductReviewEmailRequiredFieldValidator;
		/// <summary>
		/// A RegularExpressionValidator also passes on empty input, so the required validator on
		/// email is what rejects a blank address. The pattern check covers only text that is
		/// entered.
		/// </summary>
		protected System.Web.UI.WebControls.RegularExpressionValidator AddProductReviewEmailRegularExpressionValidator;
		protected System.Web.UI.WebControls.TextBox AddProductReviewEmailTextBox;
		protected DotNetNuke.UI.UserControls.LabelControl AddProductReviewCaptchaLabelControl;
		/// <summary>
		/// The captcha control sits with the review form fields.
		/// </summary>
		protected DotNetNuke.UI.WebControls.CaptchaControl AddProductReviewCaptchaControl;
		protected System.Web.UI.WebControls.LinkButton SaveAddProductReviewLinkButton;
		protected System.Web.UI.WebControls.ListView ProductReviewListView;
		/// <summary>
		/// Reviews and related products each pair a ListView with a DataPager, so each list is
		/// paged on its own.
		/// </summary>
		protected System.Web.UI.WebControls.DataPager ProductReviewDataPager;
		protected System.Web.UI.WebControls.Panel RelatedProductPanel;
		protected System.Web.UI.WebControls.Label RelatedProductTitleLabel;
		protected System.Web.UI.WebControls.ListView RelatedProductListView;
		protected System.Web.UI.WebControls.DataPager RelatedProductDataPager;
	}
}
