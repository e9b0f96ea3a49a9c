using System;
using System.Linq;
using System.Web.UI.HtmlControls;
using DotNetNuke.Common;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;
using DotNetNuke.UI.Utilities;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;
using Util = Fenrotor.Dnn.Util;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard9
{
    public partial class Display : StorefrontPortalModuleBase
    {
        /// <summary>Width of the related products' images, read by the template.</summary>
        public int RelatedProductGalleryImageWidth;

        /// <summary>
        /// Loads the product of the query string, its buyable variants, the variant to show (the
        /// requested one if buyable, else the first), its galleries and its dynamic cart form, before
        /// view state and postback data are applied.
        /// </summary>
        private void Page_Init(object sender, EventArgs e)
        {
            ClientAPI.RegisterControlMethods(this);

            productDetailTabID = Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.ProductDetail, true);
            productComparisonTabID = Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.ProductComparison, false);
            manageWishListTabID = Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.ManageWishList, false);

            variant = ProductDetailTemplate.LoadBuyableVariant(this, null, out product, out variants);

            if (variant == null)
            {
                Skin.AddModuleMessage(this, Localization.GetString(Global.LocalizedStrings.Message_ProductNotAvailable, Global.FilePaths.LocalSharedResourceFile), ModuleMessage.ModuleMessageType.YellowWarning);
                return;
            }

            ProductDetailTemplate.LoadGalleries(product, variant, out displayGalleries, out detailedGalleries);

            // dynamic cart form: the variant's, or the product's when the variant inherits it; a form
            // laid out as a table is spread over the list view (DynamicFormListView_ItemCreated)
            dynamicFormControl = ProductDetailTemplate.RenderDynamicForm(Page, product, variant, "AddToCart", out dynamicFormCode);
            if (dynamicFormControl != null)
            {
                if (dynamicFormCode.Type == CodeType.DynamicForm && dynamicFormControl.Controls.Count > 0 && dynamicFormControl.Controls[0] is HtmlTable)
                {
                    DynamicFormListView.DataSource = ProductDetailTemplate.DynamicFormRows(dynamicFormControl);
                    DynamicFormListView.DataBind();
                }
                else
                {
                    DynamicFormPlaceHolder.Controls.Add(dynamicFormControl);
                }
            }
        }

        /// <summary>
        /// Prices the shown variant for its default quantity and shows its MSRP and savings (with
        /// tax in price display mode 2), hides the SKU and inventory when the variant has none,
        /// then renders galleries, buttons and the related products.
        /// </summary>
        private void LoadProductInformation(Product product, ProductVariant variant)
        {
            CartController.Instance.CalculateProduct(variant, variant.DefaultQuantity, UserInfo, Request.UserHostAddress, PortalId);
            bool withTax = Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax;
            MSRPLabelControl.Visible = MSRPValueLabel.Visible = variant.CombinedMSRP.HasValue;
            if (variant.CombinedMSRP.HasValue)
            {
                MSRPValueLabel.Text = CurrencyController.Instance.FormatCurrency(PortalId, withTax ? variant.CombinedMSRPWithTax.Value : variant.CombinedMSRP.Value);
            }
            MSRPRecurringLabel.Visible = variant.CombinedMSRP.HasValue && variant.RecurringInterval > 0;
            SavingsLabelControl.Visible = SavingsValueLabel.Visible = variant.CombinedSavings > 0;
            SavingsValueLabel.Text = CurrencyController.Instance.FormatCurrency(PortalId, withTax ? variant.CombinedSavingsWithTax : variant.CombinedSavings);
            SKUPanel.Visible = !String.IsNullOrEmpty(variant.SKU);
            InventoryPanel.Visible = variant.Inventory.HasValue;

            BindProductDetail(product, variant);
            BindRelatedProductList();
        }

        /// <summary>
        /// Hides the detail tabs that would be empty: specifications, images (fewer than two
        /// pictures) and ratings (reviews off for the store or the product).
        /// </summary>
        private void ManageMarkup(Product product, ProductVariant productVariant)
        {
            DetailsViewDnnTabStrip.FindTabByValue("ProductSpecifications").Visible = !String.IsNullOrEmpty(ContentLocale.GetValue(productVariant.Specifications)) || !String.IsNullOrEmpty(ContentLocale.GetValue(product.Specifications));
            DetailsViewDnnTabStrip.FindTabByValue("ProductImages").Visible = displayGalleries.Count > 1;
            DetailsViewDnnTabStrip.FindTabByValue("ProductImages2").Visible = detailedGalleries.Count > 1;
            DetailsViewDnnTabStrip.FindTabByValue("ProductRatings").Visible = Configuration.ProductReviewsActive && product.AllowProductReview;
        }

        /// <summary>
        /// Add to cart and buy now reload this page with page action 1 or 2 (see Page_Load), the
        /// quantity entered and the dynamic form's values.
        /// </summary>
        private void LoadScripts()
        {
            AddToCartDnnRadButton.OnClientClicking = PageActionScript(PageActionType.CartAdd);
            BuyNowDnnRadButton.OnClientClicking = PageActionScript(PageActionType.CartBuyNow);
        }

        private string PageActionScript(PageActionType pageAction)
        {
            string url = ProductUrl(Global.QueryStringKeys.PageAction + "=" + ((int)pageAction).ToString(),
                Global.QueryStringKeys.ProductVariantQuantity + "={{QuantityDnnNumericTextBox}}");
            return "function(sender, args) { args.set_cancel(true); var quantityTextBox = $find('" + QuantityDnnNumericTextBox.ClientID + "'); var url = '" + url + "'; RadAjaxManager_OnRequestStart(url.replace('{{QuantityDnnNumericTextBox}}', quantityTextBox.get_value()) + DynamicFormQuery('"
                + Global.QueryStringKeys.DynamicFormResult + "')); }";
        }

        /// <summary>This variant's page with the given further query values.</summary>
        private string ProductUrl(params string[] query)
        {
            return Globals.NavigateURL(string.Empty, new[] {
                Global.QueryStringKeys.ProductID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(), !string.IsNullOrEmpty(ContentLocale.GetValue(product.UrlName)) ? ContentLocale.GetValue(product.UrlName) : ContentLocale.GetValue(product.Name))),
                Global.QueryStringKeys.ProductVariantID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(variant.ProductVariantID.ToString(), variant.GetLocalizedUrlNameOrDefault())) }.Concat(query).ToArray());
        }

        /// <summary>
        /// Puts the shown variant first in the session's recently viewed list of this portal (each
        /// variant once, at most ProductShowcaseMaxItems entries).
        /// </summary>
        private void AddProductToRecentlyViewed(Product product, ProductVariant variant) => ProductDetailTemplate.AddRecentlyViewed(this, variant);

        /// <summary>
        /// After an add with "continue shopping": back to the product list last viewed, else this
        /// product's page without the page action.
        /// </summary>
        private void ContinueQueryPageAction()
        {
            string lastListPage = (string)SessionStore.GetValue(Global.SessionKeys.LastViewedProductListPage);
            Response.Redirect(string.IsNullOrEmpty(lastListPage) ? (string)SessionStore.GetValue(Global.SessionKeys.LastViewedProductDetailPage) ?? ProductUrl() : lastListPage, false);
        }

        private void CheckoutQueryPageAction() => ProductDetailTemplate.RedirectTo(this, Global.ModuleDefinitionNames.Checkout);

        /// <summary>
        /// Puts the shown variant on the given wish list, or on the user's first list; returns the
        /// list's ID.
        /// </summary>
        private int AddWishListQueryPageAction(int? wishListID, int quantity) => ProductDetailTemplate.AddToWishList(this, wishListID, variant, quantity);
    }
}
