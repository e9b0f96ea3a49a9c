using System;
using System.Collections.Generic;
using System.Data;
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

            string productID = Util.ParseOptimizedQueryValue(Request.QueryString[Global.QueryStringKeys.ProductID]);
            var productController = new ProductController();
            var productVariantController = new ProductVariantController();
            product = String.IsNullOrEmpty(productID) ? null : productController.GetActivePublishedProduct(int.Parse(productID));
            if (product != null && productController.IsAvailableForPurchase(product, null, UserInfo, Request.UserHostAddress, PortalId))
            {
                variants = productVariantController.GetActivePublishedProductVariants(product.ProductID).ToList();
                variants.RemoveAll(pv => !productVariantController.IsAvailableForPurchase(pv, null, UserInfo, Request.UserHostAddress, PortalId));
                string productVariantID = Util.ParseOptimizedQueryValue(Request.QueryString[Global.QueryStringKeys.ProductVariantID]);
                variant = variants.Find(pv => !String.IsNullOrEmpty(productVariantID) && pv.ProductVariantID == int.Parse(productVariantID)) ?? variants.FirstOrDefault();
            }

            if (variant == null)
            {
                product = null;
                Skin.AddModuleMessage(this, Localization.GetString(Global.LocalizedStrings.Message_ProductNotAvailable, Global.FilePaths.LocalSharedResourceFile), ModuleMessage.ModuleMessageType.YellowWarning);
                return;
            }

            // galleries of the variant, else the ones common to the product
            var galleryController = new GalleryController();
            displayGalleries = galleryController.GetGalleriesByProductVariant(variant.ProductVariantID, GalleryFormatType.Display).ToList();
            detailedGalleries = galleryController.GetGalleriesByProductVariant(variant.ProductVariantID, GalleryFormatType.Detailed).ToList();
            if (displayGalleries.Count == 0 && detailedGalleries.Count == 0)
            {
                displayGalleries = galleryController.GetGalleriesByProduct(product.ProductID, GalleryFormatType.Display).ToList();
                detailedGalleries = galleryController.GetGalleriesByProduct(product.ProductID, GalleryFormatType.Detailed).ToList();
            }

            // dynamic cart form: the variant's, or the product's when the variant inherits it; a form
            // laid out as a table is spread over the list view (DynamicFormListView_ItemCreated)
            dynamicFormCode = new Code(variant.DynamicFormCode);
            if (dynamicFormCode.Type == CodeType.Inherit)
            {
                dynamicFormCode = new Code(product.DynamicFormCode);
            }
            dynamicFormControl = dynamicFormCode.RenderWebControl(Page, "AddToCart");
            if (dynamicFormControl != null)
            {
                if (dynamicFormCode.Type == CodeType.DynamicForm && dynamicFormControl.Controls.Count > 0 && dynamicFormControl.Controls[0] is HtmlTable)
                {
                    var rows = new DataTable();
                    for (int i = 0; i < ((HtmlTable)dynamicFormControl.Controls[0]).Rows.Count; i++)
                    {
                        rows.Rows.Add(rows.NewRow());
                    }
                    DynamicFormListView.DataSource = rows;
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
            bool withTax = Configuration.GeneralPriceDisplayMode == 2;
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

            Display_Rendering(product, variant);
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
            string url = Globals.NavigateURL(string.Empty,
                Global.QueryStringKeys.ProductID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(), !string.IsNullOrEmpty(ContentLocale.GetValue(product.UrlName)) ? ContentLocale.GetValue(product.UrlName) : ContentLocale.GetValue(product.Name))),
                Global.QueryStringKeys.ProductVariantID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(variant.ProductVariantID.ToString(), variant.GetLocalizedUrlNameOrDefault())),
                Global.QueryStringKeys.PageAction + "=" + ((int)pageAction).ToString(),
                Global.QueryStringKeys.ProductVariantQuantity + "={{QuantityDnnNumericTextBox}}");
            return "function(sender, args) { args.set_cancel(true); var quantityTextBox = $find('" + QuantityDnnNumericTextBox.ClientID + "'); var url = '" + url + "'; RadAjaxManager_OnRequestStart(url.replace('{{QuantityDnnNumericTextBox}}', quantityTextBox.get_value()) + DynamicFormQuery('"
                + Global.QueryStringKeys.DynamicFormResult + "')); }";
        }

        /// <summary>
        /// Puts the shown variant first in the session's recently viewed list of this portal (each
        /// variant once, at most ProductShowcaseMaxItems entries).
        /// </summary>
        private void AddProductToRecentlyViewed(Product product, ProductVariant variant)
        {
            string key = Global.SessionKeys.RecentlyViewedProductVariants + "-" + PortalId;
            var productVariantIDs = (List<int>)SessionStore.GetValue(key) ?? new List<int>();
            productVariantIDs.Remove(variant.ProductVariantID);
            productVariantIDs.Insert(0, variant.ProductVariantID);
            SessionStore.SetValue(key, productVariantIDs.Take(Configuration.ProductShowcaseMaxItems).ToList());
        }

        /// <summary>
        /// After an add with "continue shopping": back to the product list last viewed, else this
        /// product's page without the page action.
        /// </summary>
        private void ContinueQueryPageAction()
        {
            string lastListPage = (string)SessionStore.GetValue(Global.SessionKeys.LastViewedProductListPage);
            Response.Redirect(string.IsNullOrEmpty(lastListPage) ? (string)SessionStore.GetValue(Global.SessionKeys.LastViewedProductDetailPage) ?? Request.RawUrl : lastListPage, false);
        }

        private void CheckoutQueryPageAction()
        {
            Response.Redirect(Globals.NavigateURL(Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.Checkout, true)), false);
        }

        /// <summary>
        /// Puts the shown variant on the given wish list, or on the user's first list; returns the
        /// list's ID.
        /// </summary>
        private int AddWishListQueryPageAction(int? wishListID, int quantity)
        {
            return new WishListController().AddProductVariantToWishList(PortalId, UserId, wishListID, variant.ProductVariantID, quantity,
                Localization.GetString(Global.LocalizedStrings.Message_Default, Global.FilePaths.LocalSharedResourceFile));
        }
    }
}
