using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using DotNetNuke.Common;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;
using DotNetNuke.UI.Utilities;
using DotNetNuke.Web.UI.WebControls;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;
using Fenrotor.Dnn.SolmeTec.Models;
using Localization = DotNetNuke.Services.Localization.Localization;
using Util = Fenrotor.Dnn.Util;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard16
{
    public partial class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// Loads the product of the query string (else of the override field), its buyable variants,
        /// the variant to show (the requested one if buyable, else the first), its galleries and its
        /// dynamic cart form, before view state and postback data are applied.
        /// </summary>
        private void Page_Init(object sender, EventArgs e)
        {
            ClientAPI.RegisterControlMethods(this);

            productController = new ProductController();
            productVariantController = new ProductVariantController();
            productComponentController = new ProductComponentController();
            productPartController = new ProductPartController();
            salesPromotionController = new SalesPromotionController();

            productListTabID = Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.ProductList, true);
            productDetailTabID = Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.ProductDetail, true);
            productComparisonTabID = Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.ProductComparison, false);
            manageWishListTabID = Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.ManageWishList, false);

            variant = ProductDetailTemplate.LoadBuyableVariant(this, OverrideProductIDHiddenField.Value, out product, out variants);

            if (variant == null)
            {
                Skin.AddModuleMessage(this, Localization.GetString(Global.LocalizedStrings.Message_ProductNotAvailable, Global.FilePaths.LocalSharedResourceFile), ModuleMessage.ModuleMessageType.YellowWarning);
                ProductDetailPanel.Visible = false;
                return;
            }

            ProductDetailTemplate.LoadGalleries(product, variant, out displayGalleries, out detailedGalleries);

            // dynamic cart form: the variant's, or the product's when the variant inherits it
            dynamicFormControl = ProductDetailTemplate.RenderDynamicForm(Page, product, variant, Global.ValidationGroupKeys.ProductVariantAddToCart, out dynamicFormCode);
            if (dynamicFormControl != null)
            {
                DynamicFormPlaceHolder.Controls.Add(dynamicFormControl);
            }
        }

        /// <summary>
        /// Fills the page for the variant: its prices with the parts chosen (the parts' defaults when
        /// none are given), then galleries, components, stock, actions and the settings filter, then
        /// the related products.
        /// </summary>
        private void PopulateProductManufacturers(Product product, ProductVariant productVariant, List<ProductComponentModel> productComponentModels = null)
        {
            BindProductDetail(product, productVariant, productComponentModels ?? CreateProductComponentModelCollection(null, productVariant));
            PopulateControls(product, productVariant);
            RelatedProductBinding();
        }

        /// <summary>
        /// The variant's components with their parts as the shopper has chosen them in the control:
        /// a part's check box and quantity box (matched by the part ID in their tool tip) give its
        /// choice and quantity. Parts of cumulative components, and parts without a box (the list not
        /// bound yet), keep the part's default choice and quantity.
        /// </summary>
        private List<ProductComponentModel> CreateProductComponentModelCollection(Control control, ProductVariant productVariant)
        {
            var checkBoxes = new List<CheckBox>();
            var quantityBoxes = new List<DnnNumericTextBox>();
            if (control != null)
            {
                Fenrotor.Web.UI.WebControls.Util.FindControlsRecursiveByMatchingType(checkBoxes, control);
                Fenrotor.Web.UI.WebControls.Util.FindControlsRecursiveByMatchingType(quantityBoxes, control);
            }

            var productComponentModels = new List<ProductComponentModel>();
            foreach (ProductComponent productComponent in productVariant.ActiveProductComponents.OrderBy(pc => pc.DisplayOrder))
            {
                var productComponentModel = new ProductComponentModel(productComponent);
                foreach (ProductPart productPart in productPartController.GetActiveProductPartsByProductComponent(productComponent.ProductComponentID).OrderBy(pp => pp.DisplayOrder))
                {
                    var matcher = new ProductPartMatcher { productPart = productPart };
                    CheckBox checkBox = checkBoxes.FirstOrDefault(matcher.IsPartCheckBox);
                    DnnNumericTextBox quantityBox = quantityBoxes.FirstOrDefault(matcher.IsPartQuantityTextBox);
                    productPart.Quantity = quantityBox != null && quantityBox.Value.HasValue ? (int)quantityBox.Value.Value : productPart.DefaultQuantity;
                    var productPartModel = new ProductPartModel(productPart);
                    productPartModel.Selected = checkBox != null && productComponent.ComponentType != Global.ProductComponentTypes.Cumulative ? checkBox.Checked : productPart.Selected;
                    productComponentModel.ProductPartModels.Add(productPartModel);
                }
                productComponentModels.Add(productComponentModel);
            }
            return productComponentModels;
        }

        #region Parts priced and combined into the variant's price

        // Cumulative components are not listed for choosing: their parts are priced and folded in
        // from the variant; the listed components' parts come from the component models.
        private static bool IsPricedComponent(ProductComponent c) => c.ComponentType == Global.ProductComponentTypes.Cumulative;

        private static bool IsPricedPart(ProductPart c) => IsPartNotDeleted(c);

        private static ProductPart GetProductPart(ProductPartModel c) => c.ProductPart;

        private static bool IsCombinedComponent(ProductComponent c) => c.ComponentType == Global.ProductComponentTypes.Cumulative;

        private static IEnumerable<ProductPart> GetCombinedComponentParts(ProductComponent c) => c.ProductParts;

        private static bool IsCombinedPart(ProductPart c) => IsDefaultSelectedPart(c);

        private static IEnumerable<ProductPartModel> GetCombinedPartModels(ProductComponentModel c) => c.ProductPartModels;

        // The cumulative components' parts are already folded in from the variant.
        private static bool IsCombinedPartModel(ProductPartModel c) => IsPartModelSelected(c) && c.ProductPart.ProductComponent.ComponentType != Global.ProductComponentTypes.Cumulative;

        private static ProductPart GetCombinedProductPart(ProductPartModel c) => GetPartModelProductPart(c);

        private static bool IsCombinableProductPart(ProductPart c) => HasPartQuantity(c);

        #endregion

        /// <summary>
        /// Attributes of the selection type (5), whose values are '|'-separated selection IDs.
        /// </summary>
        private static bool IsSelectionAttributeView(ProductAttributeView c) => c.ProductAttributeDefinition.ProductAttributeType == 5;

        private static int GetProductAttributeDefinitionID(ProductAttributeView c) => c.ProductAttributeDefinition.ProductAttributeDefinitionID;

        /// <summary>
        /// Add to cart and buy now run through the page's query string actions, carrying the quantity
        /// and each listed part's choice and quantity as read from its boxes in the browser.
        /// </summary>
        private void AddControlAttributes(Product product, ProductVariant productVariant, List<ProductComponentModel> productComponentModels)
        {
            List<int> productPartIDs = productComponentModels.SelectMany(GetComponentPartModels).Select(m => m.ProductPartID).ToList();
            string script = "var quantity=document.getElementById('" + QuantityDnnNumericTextBox.ClientID + "').value,selections=[],quantities=[];" +
                "[" + String.Join(",", productPartIDs) + "].forEach(function(id){var c=document.querySelector('[title=\"'+id+'\"] input[type=checkbox],input[type=checkbox][title=\"'+id+'\"]'),t=document.querySelector('input[type=text][title=\"'+id+'\"]');" +
                "selections.push(c?c.checked:'');quantities.push(t?t.value:'');});window.location.href='";
            string replacements = "'.replace('QUANTITY',encodeURIComponent(quantity)).replace('SELECTIONS',selections.join('|')).replace('QUANTITIES',quantities.join('|'));return false;";
            AddToCartLinkButton.OnClientClick = script + PageActionUrl(product, productVariant, PageAction.AddToCart, productPartIDs) + replacements;
            BuyNowLinkButton.OnClientClick = script + PageActionUrl(product, productVariant, PageAction.BuyNow, productPartIDs) + replacements;
        }

        private string PageActionUrl(Product product, ProductVariant productVariant, PageAction pageAction, List<int> productPartIDs)
        {
            var keys = new List<string>
            {
                Global.QueryStringKeys.ProductID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(), String.IsNullOrEmpty(ContentLocale.GetValue(product.UrlName)) ? ContentLocale.GetValue(product.Name) : ContentLocale.GetValue(product.UrlName))),
                Global.QueryStringKeys.ProductVariantID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(productVariant.ProductVariantID.ToString(), productVariant.GetLocalizedUrlNameOrDefault())),
                Global.QueryStringKeys.PageAction + "=" + (int)pageAction,
                Global.QueryStringKeys.ProductVariantQuantity + "=QUANTITY"
            };
            if (productPartIDs.Count > 0)
            {
                keys.Add(Global.QueryStringKeys.ProductPartIDs + "=" + String.Join("|", productPartIDs));
                keys.Add(Global.QueryStringKeys.ProductPartSelections + "=SELECTIONS");
                keys.Add(Global.QueryStringKeys.ProductPartQuantities + "=QUANTITIES");
            }
            return Globals.NavigateURL("", keys.ToArray());
        }

        /// <summary>
        /// The rewards panel shows only when the variant, with its parts, earns points.
        /// </summary>
        private void SetRewardPointsInformation()
        {
            RewardsPointRewardPanel.Visible = RewardsPointRewardPanel.Visible && variant.CombinedRewardsPointsQualified > 0;
        }

        /// <summary>
        /// Lists the product's approved reviews, newest first, and shows their mean rating.
        /// </summary>
        private void BindProductReviews()
        {
            List<ProductReview> productReviews = new ProductReviewController().GetProductReviewsByProduct(product.ProductID).Where(r => r.Approved).OrderByDescending(r => r.CreateDate).ToList();
            var reviewTable = new DataTable();
            reviewTable.Columns.Add("OverallRating", typeof(int));
            reviewTable.Columns.Add("CreateDate");
            reviewTable.Columns.Add("Name");
            reviewTable.Columns.Add("Title");
            reviewTable.Columns.Add("Comment");
            foreach (ProductReview productReview in productReviews)
            {
                var user = productReview.UserID.HasValue ? DotNetNuke.Entities.Users.UserController.GetUserById(PortalId, productReview.UserID.Value) : null;
                reviewTable.Rows.Add(productReview.OverallRating,
                    TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(productReview.CreateDate, DateTimeKind.Utc), PortalSettings.TimeZone).ToShortDateString(),
                    user != null ? user.DisplayName : productReview.FirstName + " " + productReview.LastName,
                    ContentLocale.GetValue(productReview.Title),
                    System.Web.HttpUtility.HtmlEncode(ContentLocale.GetValue(productReview.Comment)).Replace("\n", "<br />"));
            }
            ProductReviewListView.DataSource = reviewTable;
            ProductReviewListView.DataBind();
            ProductReviewAverageOverallRatingDnnRating.Value = productReviews.Count > 0 ? (int)System.Math.Round(productReviews.Select(GetOverallRating).Average()) : 0;
        }

        /// <summary>
        /// Puts the variant on or off the session's comparison list of this portal (at most
        /// ProductComparisonMaxProducts entries, the oldest dropped first).
        /// </summary>
        [ControlMethod]
        public void SetProductComparison(int productVariantID, bool include)
        {
            string key = Global.SessionKeys.ProductComparisonList + PortalId;
            var productComparisonList = (List<int>)SessionStore.GetValue(key) ?? new List<int>();
            productComparisonList.Remove(productVariantID);
            if (include)
            {
                productComparisonList.Add(productVariantID);
            }
            SessionStore.SetValue(key, productComparisonList.Skip(System.Math.Max(0, productComparisonList.Count - Configuration.ProductComparisonMaxProducts)).ToList());
        }

        private List<int> ProductPartIDs => ProductDetailTemplate.ProductPartIDs(Request);

        private List<bool?> ProductPartSelections => ProductDetailTemplate.ProductPartSelections(Request);

        private List<int?> ProductPartQuantities => ProductDetailTemplate.ProductPartQuantities(Request);

        private void RedirectToCart() => ProductDetailTemplate.RedirectTo(this, Global.ModuleDefinitionNames.Cart);

        private void RedirectToBuyNow() => ProductDetailTemplate.RedirectTo(this, Global.ModuleDefinitionNames.Checkout);

        /// <summary>
        /// Puts the shown variant on the given wish list, or on the user's first list; returns the
        /// list's ID.
        /// </summary>
        private int AddProductToWishList(int? wishListID, int quantity) => ProductDetailTemplate.AddToWishList(this, wishListID, variant, quantity);
    }
}
