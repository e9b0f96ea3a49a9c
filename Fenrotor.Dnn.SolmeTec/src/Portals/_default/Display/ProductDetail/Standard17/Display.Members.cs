using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Xml.Linq;
using DotNetNuke.Common;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;
using DotNetNuke.UI.Utilities;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;
using Fenrotor.Dnn.SolmeTec.Models;
using Fenrotor.Web.UI.DynamicControls;
using Util = Fenrotor.Dnn.Util;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard17
{
    public partial class Display
    {
        private List<int> ProductPartIDs => ProductDetailTemplate.ProductPartIDs(Request);

        private List<bool?> ProductPartSelections => ProductDetailTemplate.ProductPartSelections(Request);

        private List<int?> ProductPartQuantities => ProductDetailTemplate.ProductPartQuantities(Request);

        // Gallery files of a portal: /Portals/<id>/Gallery/ holds the detailed images, its Thumbnails/
        // folder the display ones; the tiles are sized by the image handler beside them.
        private const string PortalsDefault = Global.FilePaths.PortalsRootFolder;
        private const string ImagesPath = Global.FilePaths.UploadedGalleryFilesFolderView_ConcatFragment;
        private const string ThumbnailsPath = ImagesPath + "Thumbnails/";
        private const string DisplayHandlerPath = ImagesPath + "Display.ashx";

        /// <summary>
        /// Loads the product of the query string (else the override field), its buyable variants and
        /// the variant to show (the requested one if buyable, else the first), and puts its dynamic
        /// form on the page before view state and postback data are applied.
        /// </summary>
        private void Page_Init(object sender, EventArgs e)
        {
            ClientAPI.RegisterControlMethods(this);

            productListTabID = Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.ProductList, true);
            productDetailTabID = Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.ProductDetail, true);
            productComparisonTabID = Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.ProductComparison, false);
            manageWishListTabID = Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.ManageWishList, false);

            variant = ProductDetailTemplate.LoadBuyableVariant(this, OverrideProductIDHiddenField.Value, out product, out variants);

            if (variant == null)
            {
                MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, Localization.GetString(Global.LocalizedStrings.Message_ProductNotAvailable, Global.FilePaths.LocalSharedResourceFile), ModuleMessage.ModuleMessageType.YellowWarning));
                ProductDetailPanel.Visible = false;
                return;
            }

            // the variant's form, or the product's when the variant inherits it
            dynamicFormControl = ProductDetailTemplate.RenderDynamicForm(Page, product, variant, AddToCartLinkButton.ValidationGroup, out dynamicFormCode);
            if (dynamicFormControl != null)
            {
                DynamicFormPlaceHolder.Controls.Add(dynamicFormControl);
            }
        }

        /// <summary>
        /// Loads the galleries of the variant (else the ones common to the product) and the script
        /// that swaps an image in; on the first load the whole product is bound with them, on a
        /// postback (images kept in view state) the product is shown again with the parts chosen.
        /// </summary>
        private void SetupGalleryImages(Product product, ProductVariant variant, List<ProductComponentModel> productComponentModels = null)
        {
            ProductDetailTemplate.LoadGalleries(product, variant, out displayGalleries, out detailedGalleries);

            // (element ID, image URL, alternate text): the element or the image inside it shows the URL
            Page.ClientScript.RegisterClientScriptBlock(GetType(), "mpuacse8mj2yiefdhs8c",
                "function mpuacse8mj2yiefdhs8c(id, url, alt) { var e = document.getElementById(id); if (!e) return; var i = e.tagName == 'IMG' ? e : (e.getElementsByTagName('img')[0] || e); i.src = url; if (alt !== undefined) { i.alt = alt; i.title = alt; } }", true);

            if (productComponentModels == null)
            {
                BindProductDetail(product, variant);
            }
            else
            {
                ProductDetailHandler(product, variant, productComponentModels);
            }
        }

        /// <summary>
        /// Shows the name, summary, SKU, seller, detail tabs and reviews; prices the variant with the
        /// parts chosen for the quantity, booking dates and form answers entered, and lists the parts
        /// with their prices.
        /// </summary>
        private void ProductDetailHandler(Product product, ProductVariant productVariant, List<ProductComponentModel> productComponentModels)
        {
            ProductNameLabel.Text = ContentLocale.GetValue(product.Name);
            string summary = ContentLocale.GetValue(productVariant.Summary);
            ProductSummaryLiteral.Text = Server.HtmlDecode(string.IsNullOrEmpty(summary) ? ContentLocale.GetValue(product.Summary) : summary);
            SKUPanel.Visible = !string.IsNullOrEmpty(productVariant.SKU);
            SKULabel.Text = productVariant.SKU;
            SellerPanel.Visible = product.SellerID != null;
            if (product.SellerID != null)
            {
                SellerHyperLink.Text = HttpUtility.HtmlEncode(ContentLocale.GetValue(new SellerController().GetCachedSeller(PortalId, product.SellerID.Value).Name));
            }

            ProductDetailTemplate.ShowDetailTabs(this, product, productVariant,
                new[] { OverviewDetailsViewPanel, SpecificationsDetailsViewPanel, TermsDetailsViewPanel, FAQDetailsViewPanel, BuyingGuideDetailsViewPanel },
                new[] { OverviewTabListItem, SpecificationsTabListItem, TermsTabListItem, FAQTabListItem, BuyingGuideTabListItem },
                new[] { OverviewLiteral, SpecificationsLiteral, TermsLiteral, FAQLiteral, BuyingGuideLiteral });
            bool reviews = Configuration.ProductReviewsActive && product.AllowProductReview;
            ReviewsDetailsViewPanel.Visible = ReviewsTabListItem.Visible = ProductReviewAverageOverallRatingDnnRating.Visible = reviews;
            if (reviews)
            {
                BindProductReviews();
            }
            ProductDisplayDetailPanel.Visible = OverviewDetailsViewPanel.Visible || SpecificationsDetailsViewPanel.Visible || TermsDetailsViewPanel.Visible || FAQDetailsViewPanel.Visible || BuyingGuideDetailsViewPanel.Visible || reviews;

            // quantity within the variant's order limits (the inventory may lower the maximum later)
            QuantityRangeValidator.MinimumValue = (productVariant.MinOrderQuantity ?? 1).ToString();
            QuantityRangeValidator.MaximumValue = (productVariant.MaxOrderQuantity ?? int.MaxValue).ToString();
            if (!QuantityDnnNumericTextBox.Value.HasValue)
            {
                QuantityDnnNumericTextBox.Value = System.Math.Max(productVariant.DefaultQuantity, productVariant.MinOrderQuantity ?? 1);
            }
            int quantity = (int)QuantityDnnNumericTextBox.Value.Value;
            DateTime? bookingStartDate = BookingStartDateDnnDateTimePicker.SelectedDate == null ? (DateTime?)null : TimeZoneInfo.ConvertTimeToUtc(BookingStartDateDnnDateTimePicker.SelectedDate.Value, PortalSettings.TimeZone);
            DateTime? bookingStopDate = BookingStopDateDnnDateTimePicker.SelectedDate == null ? (DateTime?)null : TimeZoneInfo.ConvertTimeToUtc(BookingStopDateDnnDateTimePicker.SelectedDate.Value, PortalSettings.TimeZone);
            var dynamicFormResult = new XElement("dynamicFormResult");
            DynamicForm.CollectDynamicFormResult(DynamicFormPlaceHolder, dynamicFormResult);

            // the chosen parts are priced into the variant's combined figures; every listed part gets its price
            var productPartModels = productComponentModels.SelectMany(pcm => pcm.ProductPartModels).ToList();
            productVariant.Combine(productPartModels.Where(ppm => ppm.Selected && ppm.ProductPart.Quantity > 0).Select(ppm => ppm.ProductPart).ToList());
            CartController.Instance.CalculateProduct(productVariant, null, quantity, bookingStartDate, bookingStopDate, dynamicFormResult, UserInfo, Request.UserHostAddress, PortalId);
            bool withTax = Configuration.GeneralPriceDisplayMode == (int)PriceDisplayMode.TaxIncluded;
            if (withTax)
            {
                new TaxClassController().EstimateProductTax(product, productVariant, bookingStartDate, bookingStopDate, dynamicFormResult, PortalId, Global.GetDefaultCountry(PortalId).IsoAlpha2Code, UserInfo, SalesOrderOriginType.Online);
            }
            foreach (var productPartModel in productPartModels)
            {
                var partVariant = productPartModel.ProductPart.ProductVariant;
                CartController.Instance.CalculateProduct(partVariant, productPartModel.ProductPart, quantity, bookingStartDate, bookingStopDate, dynamicFormResult, UserInfo, Request.UserHostAddress, PortalId);
                productPartModel.SellingPriceLabel = withTax ? CurrencyController.Instance.FormatCurrency(PortalId, partVariant.SellingPrice, partVariant.SellingPriceWithTax) : CurrencyController.Instance.FormatCurrency(PortalId, partVariant.SellingPrice);
            }
            ProductComponentListView.DataSource = productComponentModels;
            ProductComponentListView.DataBind();

            PriceValueLabel.Text = withTax ? CurrencyController.Instance.FormatCurrency(PortalId, productVariant.CombinedPrice, productVariant.CombinedPriceWithTax) : CurrencyController.Instance.FormatCurrency(PortalId, productVariant.CombinedPrice);
            SalePricePanel.Visible = productVariant.CombinedPromotionPrice != null;
            SalePriceValueLabel.Text = productVariant.CombinedPromotionPrice == null ? "" : withTax ? CurrencyController.Instance.FormatCurrency(PortalId, productVariant.CombinedPromotionPrice, productVariant.CombinedPromotionPriceWithTax) : CurrencyController.Instance.FormatCurrency(PortalId, productVariant.CombinedPromotionPrice.Value);
            MSRPPricePanel.Visible = productVariant.CombinedMSRP != null;
            MSRPValueLabel.Text = productVariant.CombinedMSRP == null ? "" : withTax ? CurrencyController.Instance.FormatCurrency(PortalId, productVariant.CombinedMSRP, productVariant.CombinedMSRPWithTax) : CurrencyController.Instance.FormatCurrency(PortalId, productVariant.CombinedMSRP.Value);
            SavingsPanel.Visible = productVariant.CombinedSavings > decimal.Zero;
            SavingsValueLabel.Text = withTax
                ? CurrencyController.Instance.FormatCurrency(PortalId, productVariant.CombinedSavingsWithTax) + " (" + System.Math.Round(productVariant.CombinedPercentSavingsWithTax * 100m) + "%)"
                : CurrencyController.Instance.FormatCurrency(PortalId, productVariant.CombinedSavings) + " (" + System.Math.Round(productVariant.CombinedPercentSavings * 100m) + "%)";
            RecurringLabel.Text = productVariant.RecurringInterval == 0 ? "" : string.Format(Localization.GetString(Global.LocalizedStrings.Format_RecurringInterval, Global.FilePaths.LocalSharedResourceFile),
                productVariant.RecurringInterval == 1 ? "" : productVariant.RecurringInterval.ToString(), Localization.GetString(productVariant.RecurringIntervalType.ToString(), Global.FilePaths.LocalRecurringIntervalTypeResourceFile));
            SaleRecurringLabel.Text = MSRPRecurringLabel.Text = RecurringLabel.Text;
            // a price text stands in for the figures
            if (!string.IsNullOrEmpty(ContentLocale.GetValue(productVariant.PriceText)))
            {
                PriceValueLabel.Text = ContentLocale.GetValue(productVariant.PriceText);
                SalePricePanel.Visible = SavingsPanel.Visible = false;
                RecurringLabel.Text = "";
            }

            RewardsPointRewardPanel.Visible = Configuration.RewardsPointActive && Configuration.RewardsPointRewardOrderActive && productVariant.CombinedAllowRewardsPoint;
            if (RewardsPointRewardPanel.Visible)
            {
                var rewardsPointController = new RewardsPointController();
                rewardsPointController.CalculatePointEarnings(productVariant, PortalId);
                productPartModels.ForEach(ppm => rewardsPointController.CalculatePointEarnings(ppm.ProductPart.ProductVariant, PortalId));
                RewardsPointRewardLabel.Text = productVariant.CombinedRewardsPointsQualified.ToString();
            }
        }

        /// <summary>
        /// Puts on the page the script the wish list button and menu call with the quantity box and
        /// this page's wish list address (its last key waits for the quantity).
        /// </summary>
        private void AddToWishlistHandler()
        {
            Page.ClientScript.RegisterClientScriptBlock(GetType(), "pblovibjtyy9f9qu5ske",
                "function pblovibjtyy9f9qu5ske(quantityID, url) { var q = document.getElementById(quantityID); window.location = url + '=' + encodeURIComponent(q && q.value ? q.value : '1'); return false; }", true);
        }

        /// <summary>
        /// Adds the variant and its chosen parts as the cart button does, then goes on to checkout.
        /// </summary>
        protected void BuyNowLinkButton_Click(object sender, EventArgs e)
        {
            if (Page.IsValid)
            {
                AddToCartLinkButton_Click(sender, e);
                RedirectToCheckout();
            }
        }

        private void RedirectToShoppingCart() => ProductDetailTemplate.RedirectTo(this, Global.ModuleDefinitionNames.Cart);

        private void RedirectToCheckout() => ProductDetailTemplate.RedirectTo(this, Global.ModuleDefinitionNames.Checkout);
    }
}
