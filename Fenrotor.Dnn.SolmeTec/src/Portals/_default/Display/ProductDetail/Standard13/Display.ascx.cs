/*
 * Declares the state and server controls of a DotNetNuke product-detail display module: the
 * product with its variants and option views, page IDs for linked pages, a dynamically loaded
 * form, image galleries, and controls for pricing, inventory, quantity, cart and wish-list
 * buttons, detail tabs, reviews and related products. The class derives from
 * StorefrontPortalModuleBase and carries a ControlMethodClass attribute naming a Standard Display
 * type. Only fields are declared here. Each value therefore starts at its default, null or zero,
 * until other code assigns it, and nothing here fixes an order of calls.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using DotNetNuke.UI.Utilities;

using Fenrotor.Globalization;
using Fenrotor.Business.Fenrotor.SolmeTec;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard13
{
	[ControlMethodClass("Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard.Display")]
	public partial class Display
		: StorefrontPortalModuleBase
	{
		#region Properties

			/// <summary>
			/// A public field rather than a property, so assigning it runs no code. Being public,
			/// it can be set from outside the control, and it stays 0 until something sets it.
			/// </summary>
			public int RelatedProductGalleryImageWidth;

		#endregion


		/// <summary>
		/// ASP.NET creates a new control instance for every request, so these plain fields hold
		/// their values for one request only. On a postback they start again as null until
		/// reloaded. Only state kept in view state or in the hidden fields below survives between
		/// requests.
		/// </summary>
		protected Product product;
		protected List<ProductVariant> variants;
		/// <summary>
		/// A single variant kept beside the variants list. Nothing in these declarations ties it to
		/// a member of that list or keeps the two in step.
		/// </summary>
		protected ProductVariant variant;
		/// <summary>
		/// Two separate lists of the same view type, one for available options and one for selected
		/// options. Each starts as null rather than empty, so code reading them before assignment
		/// must handle null.
		/// </summary>
		protected List<ProductVariantOptionView> availableProductVariantOptionViews;
		protected List<ProductVariantOptionView> selectedProductVariantOptionViews;

		/// <summary>
		/// In DotNetNuke a tab is a page, so these ints identify pages by ID. They are unrelated to
		/// the detail-tab list items declared further down, and each is 0 until assigned.
		/// </summary>
		protected int productListTabID;
		protected int productDetailTabID;
		protected int productComparisonTabID;
		protected int manageWishListTabID;

		/// <summary>
		/// The Code value and the control are kept as a pair of fields. The control is typed as the
		/// base System.Web.UI.Control, so any control type can be held, and a caller must cast it
		/// to reach members of a specific type.
		/// </summary>
		protected Code dynamicFormCode;
		protected System.Web.UI.Control dynamicFormControl;


		/// <summary>
		/// Two gallery lists kept apart, one for the display view and one for the detailed view.
		/// They match the two tile-gallery ListViews declared below.
		/// </summary>
		protected List<Gallery> displayGalleries;
		protected List<Gallery> detailedGalleries;

		/// <summary>
		/// ASP.NET assigns each of these fields the markup control whose ID matches the field name.
		/// Renaming a field without renaming the control leaves it null. The global:: prefix makes
		/// System and DotNetNuke resolve from the root namespace, even inside this deeply nested
		/// namespace.
		/// </summary>
		protected global::System.Web.UI.WebControls.HiddenField OverrideProductIDHiddenField;
		/// <summary>
		/// A HiddenField's value is sent to the browser and posted back. These two IDs therefore
		/// survive between requests, unlike the plain fields above. Being client-posted, they can
		/// arrive changed or empty.
		/// </summary>
		protected global::System.Web.UI.WebControls.HiddenField ProductVariantIDHiddenField;
		protected global::System.Web.UI.WebControls.PlaceHolder MessagePlaceHolder;
		protected global::System.Web.UI.WebControls.Panel ProductDetailPanel;
		protected global::System.Web.UI.WebControls.HyperLink DisplayGalleryHyperLink;
		protected global::System.Web.UI.WebControls.ListView DisplayTileGalleryListView;
		/// <summary>
		/// A DotNetNuke window control that holds the detailed gallery panel, image and tile list
		/// declared after it.
		/// </summary>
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
		/// <summary>
		/// Two DnnRating controls are declared: this one for the average overall rating and a later
		/// one for the rating entered with a new review. They must not be confused.
		/// </summary>
		protected global::DotNetNuke.Web.UI.WebControls.DnnRating ProductReviewAverageOverallRatingDnnRating;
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
		/// A RangeValidator treats empty input as valid. The RequiredFieldValidator is therefore
		/// what rejects a blank quantity, while the range check covers only non-empty values.
		/// </summary>
		protected global::System.Web.UI.WebControls.RequiredFieldValidator QuantityRequiredFieldValidator;
		protected global::System.Web.UI.WebControls.RangeValidator QuantityRangeValidator;
		/// <summary>
		/// A DnnNumericTextBox restricts input to numbers in the browser, but the validators above
		/// still run on the server after postback.
		/// </summary>
		protected global::DotNetNuke.Web.UI.WebControls.DnnNumericTextBox QuantityDnnNumericTextBox;
		protected global::System.Web.UI.WebControls.Label SoldOutLabel;
		protected global::System.Web.UI.WebControls.LinkButton AddToCartLinkButton;
		protected global::System.Web.UI.WebControls.LinkButton BuyNowLinkButton;
		protected global::System.Web.UI.WebControls.LinkButton AddToWishListLinkButton;
		protected global::System.Web.UI.WebControls.LinkButton UpdateLinkButton;
		/// <summary>
		/// A DotNetNuke context menu that sits next to the wish-list button.
		/// </summary>
		protected global::DotNetNuke.Web.UI.WebControls.DnnContextMenu AddToWishListDnnContextMenu;
		protected global::System.Web.UI.WebControls.Panel ProductDisplayDetailPanel;
		/// <summary>
		/// HtmlGenericControl gives server access to a plain HTML element, so these tab headers can
		/// be shown, hidden or styled from code. Each has a label and a matching details panel
		/// declared below.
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
		/// An UpdatePanel lets its contents refresh through a partial-page postback, so review
		/// controls inside it can post without reloading the whole page.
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
		/// A DataPager works with a ListView because ListView implements IPageableItemContainer.
		/// Each pager here is declared right after the ListView it sits beside, one for reviews and
		/// one for related products.
		/// </summary>
		protected global::System.Web.UI.WebControls.DataPager ProductReviewDataPager;
		protected global::System.Web.UI.WebControls.Panel RelatedProductPanel;
		protected global::System.Web.UI.WebControls.Label RelatedProductTitleLabel;
		protected global::System.Web.UI.WebControls.ListView RelatedProductListView;
		protected global::System.Web.UI.WebControls.DataPager RelatedProductDataPager;
	}
}
