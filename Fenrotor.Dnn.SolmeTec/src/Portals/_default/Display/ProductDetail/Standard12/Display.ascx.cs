/*
 * Holds the per-request state and the server-control fields of a product detail display user
 * control, a partial class built on StorefrontPortalModuleBase. The private fields keep the loaded
 * product, its variant list, the current variant, the lists of available and selected option
 * views, three tab IDs, a dynamic form's code and the control built from it, and two gallery
 * lists. The protected fields are bound by ASP.NET to markup controls that share their IDs. They
 * cover pricing, options, quantity, cart and wish-list actions, tabbed detail sections, reviews
 * and related products.
 */
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard12
{
	[DotNetNuke.UI.Utilities.ControlMethodClassAttribute("Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard.Display")]
	public partial class Display
		: Fenrotor.Dnn.SolmeTec.StorefrontPortalModuleBase
	{
		#region Properties
			/// <summary>
			/// A public int field, so the hosting page or binding code can read or set it. It is 0
			/// until something assigns it.
			/// </summary>
			public int RelatedProductGalleryImageWidth;

		/// <summary>
		/// Reference fields like this one are null until assigned. Code reading them must run after
		/// they are loaded in the same request, because instance fields are not kept across
		/// postbacks.
		/// </summary>
		private Fenrotor.Business.Fenrotor.SolmeTec.Product product;
		/// <summary>
		/// This field holds every variant of the product, while the next field holds a single
		/// variant.
		/// </summary>
		private List<Fenrotor.Business.Fenrotor.SolmeTec.ProductVariant> variants;
		private Fenrotor.Business.Fenrotor.SolmeTec.ProductVariant variant;
		/// <summary>
		/// Two separate lists of the same view type: one for the options on offer and one for the
		/// options already chosen.
		/// </summary>
		private List<Fenrotor.Business.Fenrotor.SolmeTec.ProductVariantOptionView> availableProductVariantOptionViews;
		private List<Fenrotor.Business.Fenrotor.SolmeTec.ProductVariantOptionView> selectedProductVariantOptionViews;

		/// <summary>
		/// These int tab IDs default to 0 when nothing assigns them.
		/// </summary>
		private int productListTabID;
		private int productComparisonTabID;
		private int manageWishListTabID;

		/// <summary>
		/// The dynamic form's code is kept apart from the control built from it in the next field.
		/// </summary>
		private Fenrotor.Business.Fenrotor.SolmeTec.Code dynamicFormCode;

		/// <summary>
		/// Typed as the base Control class, so any control type can be held and added to a
		/// placeholder.
		/// </summary>
		private Control dynamicFormControl;

		/// <summary>
		/// Both gallery lists share one element type, so a gallery can be placed in either list.
		/// </summary>
		private List<Fenrotor.Business.Fenrotor.SolmeTec.Gallery> displayGalleries;
		private List<Fenrotor.Business.Fenrotor.SolmeTec.Gallery> detailedGalleries;
		#endregion

		#region Controls
		/// <summary>
		/// Hidden field values post back with the form, so they carry IDs from one request to the
		/// next, unlike the private fields above.
		/// </summary>
		protected HiddenField OverrideProductIDHiddenField;
		protected HiddenField ProductVariantIDHiddenField;
		protected PlaceHolder MessagePlaceHolder;
		protected Panel ProductDetailPanel;
		protected HyperLink DisplayGalleryHyperLink;
		protected ListView DisplayTileGalleryListView;
		protected DotNetNuke.Web.UI.WebControls.DnnWindow DetailedGalleryDnnWindow;
		protected Panel DetailedGalleryPanel;
		protected LinkButton CloseDetailedGalleryPanelLinkButton;
		protected System.Web.UI.WebControls.Image DetailedGalleryImage;
		protected ListView DetailedTileGalleryListView;
		protected Panel ProductComparisonPanel;
		protected CheckBox ProductComparisonCheckBox;
		protected HyperLink ProductComparisonHyperLink;
		protected Label ProductNameLabel;
		protected Literal ProductSummaryLiteral;
		protected DotNetNuke.Web.UI.WebControls.DnnRating ProductReviewAverageOverallRatingDnnRating;
		protected Panel SKUPanel;
		protected DotNetNuke.UI.UserControls.LabelControl SKULabelControl;
		protected Label SKULabel;
		protected Panel SalePricePanel;
		protected DotNetNuke.UI.UserControls.LabelControl SalePriceLabelControl;
		protected Label SalePriceValueLabel;
		protected Label SaleRecurringLabel;
		protected Panel PricePanel;
		protected DotNetNuke.UI.UserControls.LabelControl PriceLabelControl;
		protected Label PriceValueLabel;
		protected Label RecurringLabel;
		protected Panel MSRPPricePanel;
		protected DotNetNuke.UI.UserControls.LabelControl MSRPLabelControl;
		protected Label MSRPValueLabel;
		protected Label MSRPRecurringLabel;
		protected Panel SavingsPanel;
		protected DotNetNuke.UI.UserControls.LabelControl SavingsLabelControl;
		protected Label SavingsValueLabel;
		protected Panel RequiredProductPanel;
		protected DotNetNuke.UI.UserControls.LabelControl RequiredProductLabelControl;
		protected ListView RequiredProductListView;
		protected Panel SelectOptionPanel;
		protected DotNetNuke.UI.UserControls.LabelControl SelectOptionLabelControl;
		protected DropDownList SelectOptionDropDownList;
		protected ListView ProductVariantSelectionListView;
		protected Panel InventoryPanel;
		protected DotNetNuke.UI.UserControls.LabelControl InventoryLabelControl;
		protected Label InventoryLabel;
		protected ListView DynamicFormListView;
		protected PlaceHolder DynamicFormPlaceHolder;
		protected Panel QuantityPanel;
		protected DotNetNuke.UI.UserControls.LabelControl OrderQuantityLabelControl;
		/// <summary>
		/// These two validators check the quantity text box. Validation fails if the box is empty
		/// or if its value falls outside the range set in markup.
		/// </summary>
		protected RequiredFieldValidator QuantityRequiredFieldValidator;
		protected RangeValidator QuantityRangeValidator;
		protected DotNetNuke.Web.UI.WebControls.DnnNumericTextBox QuantityDnnNumericTextBox;
		protected Label SoldOutLabel;
		protected LinkButton AddToCartLinkButton;
		protected LinkButton BuyNowLinkButton;
		protected LinkButton AddToWishListLinkButton;
		protected LinkButton UpdateLinkButton;
		/// <summary>
		/// A DNN context menu attached to the wish-list action.
		/// </summary>
		protected DotNetNuke.Web.UI.WebControls.DnnContextMenu AddToWishListDnnContextMenu;
		protected Panel ProductDisplayDetailPanel;
		/// <summary>
		/// HtmlGenericControl fields bind to plain HTML elements marked runat="server". Each tab
		/// list item is paired with a label and a details panel.
		/// </summary>
		protected HtmlGenericControl OverviewTabListItem;
		protected Label OverviewDetailsViewTabLabel;
		protected HtmlGenericControl SpecificationsTabListItem;
		protected Label SpecificationsDetailsViewTabLabel;
		protected HtmlGenericControl TermsTabListItem;
		protected Label TermsDetailsViewTabLabel;
		protected HtmlGenericControl FAQTabListItem;
		protected Label FAQDetailsViewTabLabel;
		protected HtmlGenericControl BuyingGuideTabListItem;
		protected Label BuyingGuideDetailsViewTabLabel;
		protected HtmlGenericControl ReviewsTabListItem;
		protected Label ReviewsDetailsViewTabLabel;
		protected Panel OverviewDetailsViewPanel;
		protected Literal OverviewLiteral;
		protected Panel SpecificationsDetailsViewPanel;
		protected Literal SpecificationsLiteral;
		protected ListView ProductAttributeListView;
		protected Panel TermsDetailsViewPanel;
		protected Literal TermsLiteral;
		protected Panel FAQDetailsViewPanel;
		protected Literal FAQLiteral;
		protected Panel BuyingGuideDetailsViewPanel;
		protected Literal BuyingGuideLiteral;
		protected Panel ReviewsDetailsViewPanel;
		/// <summary>
		/// An UpdatePanel re-renders only its own contents on an asynchronous postback. Review
		/// actions placed inside it do not reload the whole page.
		/// </summary>
		protected UpdatePanel ProductReviewUpdatePanel;
		protected LinkButton AddProductReviewLinkButton;
		protected Panel AddProductReviewPanel;
		protected PlaceHolder AddProductReviewMessagePlaceHolder;
		protected DotNetNuke.UI.UserControls.LabelControl AddProductReviewOverallRatingLabelControl;
		protected DotNetNuke.Web.UI.WebControls.DnnRating AddProductReviewOverallRatingDnnRating;
		protected DotNetNuke.UI.UserControls.LabelControl AddProductReviewTitleLabelControl;
		protected RequiredFieldValidator AddProductReviewTitleRequiredFieldValidator;
		protected TextBox AddProductReviewTitleTextBox;
		protected DotNetNuke.UI.UserControls.LabelControl AddProductReviewCommentLabelControl;
		protected TextBox AddProductReviewCommentTextBox;
		protected LinkButton SaveAddProductReviewLinkButton;
		protected ListView ProductReviewListView;
		/// <summary>
		/// A DataPager pages whichever pageable ListView its PagedControlID names in markup.
		/// </summary>
		protected DataPager ProductReviewDataPager;
		protected Panel RelatedProductPanel;
		protected Label RelatedProductTitleLabel;
		protected ListView RelatedProductListView;
		/// <summary>
		/// The related-product pager works on its own, apart from the review pager, so each list
		/// keeps its own page position.
		/// </summary>
		protected DataPager RelatedProductDataPager;
		#endregion
	}
}
