/*
 * Builds the data for a favorites page through a DNN Web API GET action, which a ManageFavorite
 * module calls with view permission. The action maps the cart, checkout, product list and login
 * links. It then walks the effective user's cached favorites. For each favorite whose product can
 * be purchased, it builds a product model holding its purchasable variants, priced by the cart
 * controller and given a tax estimate when prices include tax. Variants that inventory rules block
 * are dropped, and favorites left without a product or without variants are then removed. Any
 * exception is logged and returned as a 500 response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;

using DotNetNuke.Common;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Web.Api;
using Fenrotor.Business.Fenrotor.SolmeTec;

using Fenrotor.Dnn.SolmeTec.Models;


namespace Fenrotor.Dnn.SolmeTec.Services
{
  public class ManageFavoriteController : DnnApiController
  {
    #region HttpGet

    /// <summary>
    /// Routed as the ViewModel action. The attributes limit it to the ManageFavorite module and to
    /// users who can view that module.
    /// </summary>
    [ActionName("ViewModel")]
    [HttpGet()]
    [SupportedModules("Fenrotor.Dnn.SolmeTec.ManageFavorite")]
    [DnnModuleAuthorize(AccessLevel = SecurityAccessLevel.View)]
    public IHttpActionResult GetViewModel()
    {
      try
      {
        var model = new ManageFavoriteViewModel();

        model.Cart = new CartModel()
          .MapCartModel(Fenrotor.Business.Fenrotor.SolmeTec.Global.GetLocalizedDefaultModuleTabID(PortalSettings.PortalId, Fenrotor.Business.Fenrotor.SolmeTec.DefaultModuleType.Cart, true));

        model.Checkout = new CheckoutModel()
          .MapCheckoutModel(Fenrotor.Business.Fenrotor.SolmeTec.Global.GetLocalizedDefaultModuleTabID(PortalSettings.PortalId, Fenrotor.Business.Fenrotor.SolmeTec.DefaultModuleType.Checkout, true));

        model.ProductList = new ProductListModel()
          .MapProductList(Fenrotor.Business.Fenrotor.SolmeTec.Global.GetLocalizedDefaultModuleTabID(PortalSettings.PortalId, Fenrotor.Business.Fenrotor.SolmeTec.DefaultModuleType.ProductList, true), null, null, null, null);

        model.Login = new LoginModel();
        // An empty login setting falls back to the portal's standard login URL. Otherwise the
        // setting holds a tab ID as text, which is localized for the portal before a URL is built.
        // A non-numeric value makes int.Parse throw into the catch below.
        if (String.IsNullOrEmpty(StorefrontContext.Current.Configuration.GeneralNavigationLoginUrl))
        {
          model.Login.TabUrl = Globals.LoginURL("", false);
        }
        else
        {
          model.Login.TabUrl = Globals.NavigateURL(Dnn.Util.GetLocalizedTabID(int.Parse(StorefrontContext.Current.Configuration.GeneralNavigationLoginUrl), PortalSettings.PortalId), null);
        }

        var distributorController = new DistributorController();
        var galleryController = new GalleryController();
        var manufacturerController = new ManufacturerController();
        var productComponentController = new ProductComponentController();
        var productController = new ProductController();
        var productPartController = new ProductPartController();
        var productReviewController = new ProductReviewController();
        var productVariantController = new ProductVariantController();
        var taxClassController = new TaxClassController();

        // A user stored in the cart session takes precedence over the signed-in user, so
        // favorites, availability, pricing and tax all follow that user. UserInfo is used only
        // when the session gives null.
        var effectiveUser = Business.Fenrotor.SolmeTec.CartController.Instance.GetEffectiveUserFromSession(PortalSettings.PortalId) ?? UserInfo;

        // This country is used for every tax estimate in this request.
        var defaultCountryCode = Fenrotor.Business.Fenrotor.SolmeTec.Global.GetDefaultCountry(PortalSettings.PortalId).IsoAlpha2Code;

        // This product detail tab is used to build detail links for products, variants and parts
        // alike.
        var tabID = Fenrotor.Business.Fenrotor.SolmeTec.Global.GetLocalizedDefaultModuleTabID(PortalSettings.PortalId, Fenrotor.Business.Fenrotor.SolmeTec.DefaultModuleType.ProductDetail, true);

        var favoriteController = new Fenrotor.Business.Fenrotor.SolmeTec.FavoriteController();
        foreach (var favorite in favoriteController.GetCachedFavoritesByUser(PortalSettings.PortalId, effectiveUser.UserID))
        {
          var favoriteModel = new FavoriteModel()
            .MapFavorite(favorite);
          // The favorite is added before the availability check, so an unavailable product still
          // produces a favorite with no Product until the final filter drops it.
          model.Favorites.Add(favoriteModel);

          var product = productController.GetCachedProduct(PortalSettings.PortalId, favorite.ProductID);
          if (productController.IsAvailableForPurchase(product, null, effectiveUser, Request.GetUserHostAddress(), PortalSettings.PortalId))
          {
            var productModel = new ProductModel()
              .MapProduct(product)
              .MapGalleries(galleryController.GetCachedGalleriesByProduct(PortalSettings.PortalId, product.ProductID))
              .MapProductDetail(tabID, product);
            productModel.IsFavorite = true;
            productModel.ShowProductReviews = StorefrontContext.Current.Configuration.ProductReviewsActive && product.AllowProductReview;
            // The average is rounded to two places, e.g. 4.256 becomes 4.26.
            productModel.AverageOverallRating = System.Math.Round(productReviewController.GetCachedProductAverageOverallRating(PortalSettings.PortalId, product.ProductID), 2);
            productModel.RatingCount = productReviewController.GetCachedProductReviewCount(PortalSettings.PortalId, product.ProductID);
            favoriteModel.Product = productModel;

            foreach (var variant in productVariantController.GetCachedActivePublishedProductVariantsByProduct(PortalSettings.PortalId, product.ProductID))
            {
              if (productVariantController.IsAvailableForPurchase(variant, null, effectiveUser, Request.GetUserHostAddress(), PortalSettings.PortalId))
              {
                // Only components and parts not flagged Deleted take part in pricing and mapping.
                var productComponents = productComponentController.GetCachedProductComponentsByProductVariant(PortalSettings.PortalId, variant.ProductVariantID).Where(pc => pc.Deleted == false).ToList();

                var productParts = new List<ProductPart>();
                productComponents.ForEach(productComponent => productParts.AddRange(productPartController.GetCachedProductPartsByProductComponent(PortalSettings.PortalId, productComponent.ProductComponentID, true, true).Where(pp => pp.Deleted == false)));

                var dynamicFormCode = new DynamicFormCode(variant.DynamicFormCode);
                // An OperationOverrideCode on the variant defers to the product's own dynamic form
                // code.
                if (dynamicFormCode.Type == CodeType.OperationOverrideCode)
                {
                  dynamicFormCode = new DynamicFormCode(product.DynamicFormCode);
                }

                // When there is no form, a null result is passed to pricing. Otherwise the form's
                // initial result is used to price the default configuration.
                var dynamicFormResult = (dynamicFormCode.DynamicForm == null) ? null : dynamicFormCode.DynamicForm.InitialDynamicFormResult();

                // The return values of these pricing calls are not read here. The variant and its
                // parts are mapped into models afterwards.
                Business.Fenrotor.SolmeTec.CartController.Instance.CalculateProduct(variant, null, variant.DefaultQuantity, null, null, dynamicFormResult, effectiveUser, Request.GetUserHostAddress(), PortalSettings.PortalId);
                // Each part is priced at its own quantity times the variant's default quantity,
                // e.g. 2 per unit with a default of 3 gives 6.
                productParts.ForEach(productPart => Business.Fenrotor.SolmeTec.CartController.Instance.CalculateProduct(productPart.ProductVariant, productPart, productPart.Quantity * variant.DefaultQuantity, null, null, null, effectiveUser, Request.GetUserHostAddress(), PortalSettings.PortalId));

                // Tax is estimated only when the configured display mode shows prices with tax
                // included. The estimate covers the variant and every non-deleted part, against
                // the default country.
                if (StorefrontContext.Current.Configuration.GeneralPriceDisplayMode == Fenrotor.Business.Fenrotor.SolmeTec.PriceDisplayModeType.PriceIncludesTax)
                {
                  taxClassController.EstimateProductTax(product, variant, null, null, null, PortalSettings.PortalId, defaultCountryCode, Request.GetUserHostAddress(), effectiveUser, Fenrotor.Business.Fenrotor.SolmeTec.SalesOrderOriginType.Web);
                  productParts.ForEach(pp => taxClassController.EstimateProductTax(pp.ProductVariant.Product, pp.ProductVariant, null, null, null, PortalSettings.PortalId, defaultCountryCode, Request.GetUserHostAddress(), effectiveUser, Fenrotor.Business.Fenrotor.SolmeTec.SalesOrderOriginType.Web));
                }

                // Only parts that are selected and have a quantity above zero are passed to
                // Combine.
                variant.Combine(productParts.Where(pp => (pp.Selected && pp.Quantity > 0)).ToList());

                var productVariantModel = new ProductVariantModel()
                  .MapProductVariant(variant)
                  .MapGalleries(galleryController.GetCachedGalleriesByProductVariant(PortalSettings.PortalId, variant.ProductVariantID))
                  .MapProductDetail(tabID, product, variant);
                // The variant model points back to the same product model it is added to.
                productVariantModel.Product = productModel;

                if (variant.DistributorID != null)
                {
                  productVariantModel.Distributor = new DistributorModel()
                    .MapDistributor(distributorController.GetCachedDistributor(PortalSettings.PortalId, variant.DistributorID.Value));
                }

                if (variant.ManufacturerID != null)
                {
                  productVariantModel.Manufacturer = new ManufacturerModel()
                    .MapManufacturer(manufacturerController.GetCachedManufacturer(PortalSettings.PortalId, variant.ManufacturerID.Value));
                }

                productVariantModel.MapProductComponents(productComponents);

                // Each part goes under the component model with the matching ProductComponentID.
                // Each part model carries its own variant, product, galleries and detail links.
                foreach (var productComponent in productVariantModel.ProductComponents)
                {
                  foreach (var productPart in productParts.Where(pp => pp.ProductComponentID == productComponent.ProductComponentID))
                  {
                    var productPartModel = new ProductPartModel();
                    productPartModel.MapProductPart(productPart)
                      .MapProductVariant(productPart.ProductVariant);
                    productPartModel.ProductVariant.MapGalleries(galleryController.GetCachedGalleriesByProductVariant(PortalSettings.PortalId, productPart.ProductVariantID))
                      .MapProductDetail(tabID, productPart.ProductVariant.Product, productPart.ProductVariant)
                      .MapProduct(productPart.ProductVariant.Product);
                    productPartModel.ProductVariant.Product.MapGalleries(galleryController.GetCachedGalleriesByProduct(PortalSettings.PortalId, productPart.ProductVariant.ProductID))
                      .MapProductDetail(tabID, productPart.ProductVariant.Product);
                    productComponent.ProductParts.Add(productPartModel);
                  }
                }

                // A variant is skipped when its combined inventory is below its default quantity
                // and the empty-inventory behavior blocks purchase, e.g. 1 in stock against a
                // default of 2. A null inventory never triggers the skip.
                if ((productVariantModel.CombinedInventory != null) && (productVariantModel.CombinedInventory < productVariantModel.DefaultQuantity) && (productVariantModel.InventoryEmptyBehavior == ProductInventoryEmptyBehaviorType.PreventPurchaseAndNotifyUsers))
                {
                  continue;
                }

                productModel.ProductVariants.Add(productVariantModel);
              }
            }

            // Each display flag from the mapping stays on only if the matching showcase setting is
            // also on. Configuration can hide a control but never show one the mapping turned off.
            productModel.ShowAddToCart = productModel.ShowAddToCart && StorefrontContext.Current.Configuration.ProductShowcaseAddToCartShow;
            productModel.ShowBuyNow = productModel.ShowBuyNow && StorefrontContext.Current.Configuration.ProductShowcaseBuyNowShow;
            productModel.ShowSeeDetails = productModel.ShowSeeDetails && StorefrontContext.Current.Configuration.ProductShowcaseSeeDetailsShow;
            productModel.ShowPrice = productModel.ShowPrice && StorefrontContext.Current.Configuration.ProductShowcasePriceShow;
            productModel.ShowQuantity = productModel.ShowQuantity && StorefrontContext.Current.Configuration.ProductShowcaseQuantityShow;
          }
        }

        // remove products with no variants
        model.Favorites = model.Favorites.Where(f => f.Product != null && f.Product.ProductVariants.Count > 0).ToList();

        return Ok(model);
      }
      catch (Exception ex)
      {
        // Failures anywhere above, including parsing and lookups, are logged, and the exception is
        // returned as a 500 response.
        Exceptions.LogException(ex);
        return InternalServerError(ex);
      }
    }

    #endregion
  }
}
