/*
 * Declares the state and the server-control references for a storefront product detail display
 * built on StorefrontPortalModuleBase. The protected control fields are filled by ASP.NET from
 * markup controls with the same IDs. If a field is renamed here without renaming its markup ID,
 * that field stays null. The data fields start as null or -1 and hold nothing until assigned.
 * ASP.NET builds a new control instance for every request, so these values do not survive a
 * postback unless they are kept elsewhere, such as in the hidden fields declared below.
 */
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Dnn.SolmeTec;
using DotNetNuke;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.Connections;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.UserControls;
using DotNetNuke.UI.Utilities;
using DotNetNuke.Web.UI;
using DotNetNuke.Web.UI.WebControls;
using Fenrotor.Globalization;
using Fenrotor.Web.UI.WebControls;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard15
{
	[DotNetNuke.UI.Utilities.ControlMethodClassAttribute("Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard." +
		"Display")]
	public partial class Display : StorefrontPortalModuleBase
	{
		/// <summary>
		/// Public and writable, so the host page or a parent control can change it before
		/// rendering. It starts at 200 and sets the width of images in the related-product gallery.
		/// </summary>
		public int RelatedProductGalleryImageWidth = 200;
        /// <summary>
        /// The product being shown. It is null on every new request until code assigns it, so any
        /// member that reads it must run after that assignment.
        /// </summary>
        protected Product product = null;
        /// <summary>
        /// The product's variants, the one currently chosen, and two lists of option views
        /// (available and selected). All start null and are rebuilt each request.
        /// </summary>
        protected List<ProductVariant> variants = null;
        protected ProductVariant variant = null;
        /// <summary>
        /// The available option views and the selected option views are separate lists of the same
        /// type. They must be kept apart when either one is rebound.
        /// </summary>
        protected List<ProductVariantOptionView> availableProductVariantOptionViews = null;
		protected List<ProductVariantOptionView> selectedProductVariantOptionViews = null;
		/// <summary>
		/// These tab IDs start at -1 and keep that value until code assigns a real tab ID. Any code
		/// that builds a link from one of them should check for -1 first.
		/// </summary>
		protected int productListTabID = -1;
		protected int productDetailTabID = -1;
		protected int productComparisonTabID = -1;
		protected int manageWishListTabID = -1;
		/// <summary>
		/// A Code object paired with the Control created from it. Both stay null unless a dynamic
		/// form is set up during the request.
		/// </summary>
		protected Fenrotor.Business.Fenrotor.SolmeTec.Code dynamicFormCode = null;
		/// <summary>
		/// A control added at runtime is not recreated by ASP.NET on postback. It has to be created
		/// and added again on each request, before its posted values are needed.
		/// </summary>
		protected System.Web.UI.Control dynamicFormControl = null;
		/// <summary>
		/// Two separate gallery lists, one for the inline display and one for the detailed view.
		/// Both start null.
		/// </summary>
		protected List<Gallery> displayGalleries = null;
		protected List<Gallery> detailedGalleries = null;
		/// <summary>
		/// HiddenField values go to the browser and come back on postback. These two are the fields
		/// here that carry an ID from one request to the next.
		/// </summary>
		protected System.Web.UI.WebControls.HiddenField OverrideProductIDHiddenField;
		protected System.Web.UI.WebControls.HiddenField ProductVariantIDHiddenField;
		protected System.Web.UI.WebControls.PlaceHolder MessagePlaceHolder;
		protected System.Web.UI.WebControls.Panel ProductDetailPanel;
		protected System.Web.UI.WebControls.HyperLink DisplayGalleryHyperLink;
		protected System.Web.UI.WebControls.ListView DisplayTileGalleryListView;
		/// <summary>
		/// The detailed gallery sits inside a DnnWindow and has its own close button. It has a
		/// large image and a tile list bound separately from the inline tile list.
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
		/// Sale price, price, and MSRP each have a panel, a caption, a value label and a recurring
		/// label. Savings has a panel, caption and value with no recurring label. Each panel lets
		/// its whole row be shown or hidden as one unit.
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
		protected System.Web.UI.WebControls.Panel RequiredProductPanel;
		protected DotNetNuke.UI.UserControls.LabelControl RequiredProductLabelControl;
		/// <summary>
		/// Required products are listed in their own ListView, inside a panel that can be hidden
		/// when it has no rows.
		/// </summary>
		protected System.Web.UI.WebControls.ListView RequiredProductListView;
		protected System.Web.UI.WebControls.Panel SelectOptionPanel;
		protected DotNetNuke.UI.UserControls.LabelControl SelectOptionLabelControl;
		/// <summary>
		/// Options can be picked either from this drop-down list or from the variant-selection
		/// ListView below it.
		/// </summary>
		protected System.Web.UI.WebControls.DropDownList SelectOptionDropDownList;
		protected System.Web.UI.WebControls.ListView ProductVariantSelectionListView;
		protected System.Web.UI.WebControls.Panel InventoryPanel;
		protected DotNetNuke.UI.UserControls.LabelControl InventoryLabelControl;
		protected System.Web.UI.WebControls.Label InventoryLabel;
		protected System.Web.UI.WebControls.ListView DynamicFormListView;
		protected System.Web.UI.WebControls.PlaceHolder DynamicFormPlaceHolder;
		protected System.Web.UI.WebControls.Panel QuantityPanel;
		protected DotNetNuke.UI.UserControls.LabelControl OrderQuantityLabelControl;
		/// <summary>
		/// Quantity is checked both by a RequiredFieldValidator and by a RangeValidator. The checks
		/// run in the browser and again when the page validates on the server.
		/// </summary>
		protected System.Web.UI.WebControls.RequiredFieldValidator QuantityRequiredFieldValidator;
		protected System.Web.UI.WebControls.RangeValidator QuantityRangeValidator;
		protected DotNetNuke.Web.UI.WebControls.DnnNumericTextBox QuantityDnnNumericTextBox;
		/// <summary>
		/// SoldOutLabel and the four action buttons (add to cart, buy now, add to wish list,
		/// update) share this area. A context menu is also declared for the wish-list action.
		/// </summary>
		protected System.Web.UI.WebControls.Label SoldOutLabel;
		protected System.Web.UI.WebControls.LinkButton AddToCartLinkButton;
		protected System.Web.UI.WebControls.LinkButton BuyNowLinkButton;
		protected System.Web.UI.WebControls.LinkButton AddToWishListLinkButton;
		protected System.Web.UI.WebControls.LinkButton UpdateLinkButton;
		protected DotNetNuke.Web.UI.WebControls.DnnContextMenu AddToWishListDnnContextMenu;
		protected System.Web.UI.WebControls.Panel ProductDisplayDetailPanel;
		/// <summary>
		/// Each detail tab has an HtmlGenericControl list item and a label, plus a matching panel
		/// further down. To hide a tab, hide both its list item and its panel so the header does
		/// not point to an empty pane.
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
		/// Product attributes are bound to their own ListView, next to the specifications text
		/// literal.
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
        /// The review area sits in an UpdatePanel, so a review postback refreshes only this region
        /// through an asynchronous postback. The rest of the page is not rebuilt.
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
		/// The name and email fields sit in their own panel with their own required validators.
		/// Validators inside a hidden panel do not render, so they do not block the save when the
		/// panel is hidden.
		/// </summary>
		protected System.Web.UI.WebControls.Panel AddProductReviewAnonymousUserPanel;
		protected DotNetNuke.UI.UserControls.LabelControl AddProductReviewNameLabelControl;
		protected System.Web.UI.WebControls.RequiredFieldValidator AddProductReviewNameRequiredFieldValidator;
		protected System.Web.UI.WebControls.TextBox AddProductReviewNameTextBox;
		protected DotNetNuke.UI.UserControls.LabelControl AddProductReviewEmailLabelControl;
		protected System.Web.UI.WebControls.RequiredFieldValidator AddProductReviewEmailRequiredFieldValidator;
		/// <summary>
		/// Email is checked by both a required validator and a regular-expression validator. A
		/// blank value is left to the required validator, because a RegularExpressionValidator does
		/// not test empty input.
		/// </summary>
		protected System.Web.UI.WebControls.RegularExpressionValidator AddProductReviewEmailRegularExpressionValidator;
		protected System.Web.UI.WebControls.TextBox AddProductReviewEmailTextBox;
		protected DotNetNuke.UI.UserControls.LabelControl AddProductReviewCaptchaLabelControl;
		/// <summary>
		/// The captcha is checked as part of page validation when the review is saved.
		/// </summary>
		protected DotNetNuke.UI.WebControls.CaptchaControl AddProductReviewCaptchaControl;
		protected System.Web.UI.WebControls.LinkButton SaveAddProductReviewLinkButton;
		protected System.Web.UI.WebControls.ListView ProductReviewListView;
		/// <summary>
		/// Each DataPager pages the ListView it is bound to: this one for reviews, the one below
		/// for related products. Each pager relies on its ListView being rebound after every page
		/// change.
		/// </summary>
		protected System.Web.UI.WebControls.DataPager ProductReviewDataPager;
        protected System.Web.UI.WebControls.Panel RelatedProductPanel;
        protected System.Web.UI.WebControls.Label RelatedProductTitleLabel;
        protected System.Web.UI.WebControls.ListView RelatedProductListView;
        protected System.Web.UI.WebControls.DataPager RelatedProductDataPager;
	}
}
