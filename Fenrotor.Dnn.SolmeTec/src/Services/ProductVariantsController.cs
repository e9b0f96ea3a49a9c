/*
 * Builds, for one posted product ID, the list of that product's purchasable variants as view
 * models and returns it through Ok. The action loads the portal configuration and chooses a
 * product detail tab. Then, for each active published variant that passes the availability check,
 * it gathers the variant's non-deleted components and parts and prices them with CartController.
 * It estimates tax when prices are shown excluding tax, folds the selected parts into the variant
 * and maps everything into a ProductVariantModel. The pricing and tax steps run on the variant and
 * its parts before Combine and the Map calls read them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Security;
using DotNetNuke.Web.Api;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Dnn.SolmeTec.Controllers;
using Fenrotor.Dnn.SolmeTec.Data;
using Fenrotor.Dnn.SolmeTec.Models;

namespace Fenrotor.Dnn.SolmeTec.Services
{
    public class ProductVariantsController : DnnApiController
    {
        /// <summary>
        /// The action answers only requests made from one of the listed module definitions, and
        /// only for users who have view access to that module.
        /// </summary>
        [SupportedModules("Fenrotor.Dnn.SolmeTec.Cart,Fenrotor.Dnn.SolmeTec.CartSummary,Fenrotor.Dnn.SolmeTec.Checkout,Fenrotor.Dnn.SolmeTec.Confirmation,Fenrotor.Dnn.SolmeTec.ProductComparison,Fenrotor.Dnn.SolmeTec.ProductDetail,Fenrotor.Dnn.SolmeTec.ProductList,Fenrotor.Dnn.SolmeTec.ProductShowcase,Fenrotor.Dnn.SolmeTec.QuickOrder,Fenrotor.Dnn.SolmeTec.WishList")]
        [DnnModuleAuthorize(AccessLevel = SecurityAccessLevel.View)]
        [ActionName("Search"), HttpPost()]
        public IHttpActionResult PostSearch(ProductVariantSearchData productVariantSearchData)
        {
            // The cached portal configuration supplies mapping options. Its
            // GeneralPriceDisplayMode also decides below whether tax is estimated.
            Configuration configuration = new ConfigurationController().GetCachedConfigurationByPortal(PortalSettings.PortalId);
            List<ProductVariantModel> productVariants = new List<ProductVariantModel>();
            // Detail links point to the current tab when it hosts a ProductDetail module, and
            // otherwise to the portal's localized default ProductDetail tab. For example, a
            // product list page without a detail module links to that default tab.
            var productDetailTabId = new ModuleController().GetTabModules(PortalSettings.ActiveTab.TabID).Values.ToList().Exists(m => m.ModuleDefinition.DefinitionName == Global.ModuleDefinitionNames.ProductDetail) ? PortalSettings.ActiveTab.TabID : Global.GetLocalizedDefaultModuleTabID(PortalSettings.PortalId, Global.ModuleDefinitionNames.ProductDetail, true);
            GalleryController galleryController = new GalleryController();
            DistributorController distributorController = new DistributorController();
            ManufacturerController manufacturerController = new ManufacturerController();
            ProductAttributeModelController productAttributeModelController = new ProductAttributeModelController();
            ProductVariantController productVariantController = new ProductVariantController();
            ProductComponentController productComponentController = new ProductComponentController();
            var productPartController = new ProductPartController();
            var taxClassController = new TaxClassController();

            // Every tax estimate in this request uses the portal's default country, not a country
            // taken from the visitor.
            var defaultCountryCode = Global.GetDefaultCountry(PortalSettings.PortalId).IsoAlpha2Code;
            
            // A variant that fails IsAvailableForPurchase for this user, IP address and portal is
            // skipped with no trace in the result, so an unknown product ID simply yields an empty
            // list.
            foreach (var variant in productVariantController.GetActivePublishedProductVariants(productVariantSearchData.ProductID))
                if (productVariantController.IsAvailableForPurchase(variant, null, UserInfo, Request.GetIPAddress(), PortalSettings.PortalId))
                {
                    // Deleted components are dropped here, so they never reach pricing, Combine or
                    // the mapped component list.
                    List<ProductComponent> productComponents = productComponentController.GetCachedProductComponentsByProductVariant(PortalSettings.PortalId, variant.ProductVariantID).Where(pc => pc.Deleted == false).ToList();
                    List<ProductPart> productParts = new List<ProductPart>();

                    // Parts from all components are collected into one flat list. The loop further
                    // down regroups them under their component by ProductComponentID.
                    productComponents.ForEach(productComponent => productParts.AddRange(productPartController.GetCachedProductPartsByProductComponent(PortalSettings.PortalId, productComponent.ProductComponentID, true, true).Where(pp => pp.Deleted == false)));

                    DynamicFormCode dynamicFormCode = new DynamicFormCode(variant.DynamicFormCode);
                    // An Inherit code on the variant means the product's own dynamic form code
                    // applies instead.
                    if (dynamicFormCode.Type == CodeType.Inherit)
                        dynamicFormCode = new DynamicFormCode(variant.Product.DynamicFormCode);

                    // With no dynamic form, a null result is passed to the price calculation.
                    var dynamicFormResult = (dynamicFormCode.DynamicForm != null) ? dynamicFormCode.DynamicForm.InitialDynamicFormResult() : null;

                    // The variant is priced at its default quantity.
                    CartController.Instance.CalculateProduct(variant, null, variant.DefaultQuantity, null, null, dynamicFormResult, UserInfo, Request.GetIPAddress(), PortalSettings.PortalId);
                    // Each part is priced at its own quantity times the variant's default
                    // quantity. For example, a part quantity of 2 and a default quantity of 3
                    // prices 6 units.
                    productParts.ForEach(pp => CartController.Instance.CalculateProduct(pp.ProductVariant, pp, pp.Quantity * variant.DefaultQuantity, null, null, null, UserInfo, Request.GetIPAddress(), PortalSettings.PortalId));


                    // Tax is estimated only in ExcludingTax display mode, for the variant and
                    // every part, selected or not.
                    if (configuration.GeneralPriceDisplayMode == (int)PriceDisplayModeType.ExcludingTax)
                    {
                        taxClassController.EstimateProductTax(variant.Product, variant, null, null, null, PortalSettings.PortalId, defaultCountryCode, Request.GetIPAddress(), UserInfo, SalesOrderOriginType.Storefront);
                        productParts.ForEach(pp => taxClassController.EstimateProductTax(pp.ProductVariant.Product, pp.ProductVariant, null, null, null, PortalSettings.PortalId, defaultCountryCode, Request.GetIPAddress(), UserInfo, SalesOrderOriginType.Storefront));
                    }

                    // Only parts that are selected and have a quantity above zero are combined
                    // into the variant. Unselected parts still appear under their components
                    // below.
                    variant.Combine(productParts.Where(pp => pp.Selected == true && pp.Quantity > 0).ToList());

                    ProductVariantModel productVariant = new ProductVariantModel();

                    productVariant.MapProductVariant(PortalSettings.PortalId, configuration, variant).MapProductDetail(productDetailTabId, variant.Product, variant, null).MapGalleries(galleryController.GetCachedGalleriesByProductVariant(PortalSettings.PortalId, variant.ProductVariantID)).MapProduct(variant.Product, configuration, PortalSettings.PortalId);

                    // Distributor and manufacturer models are attached only when the variant
                    // carries the matching ID. Otherwise those properties keep whatever
                    // ProductVariantModel sets by default.
                    if (variant.DistributorID != null) productVariant.Distributor = new DistributorModel().MapDistributor(distributorController.GetCachedDistributor(PortalSettings.PortalId, (int)variant.DistributorID), configuration, PortalSettings.PortalId);
                    if (variant.ManufacturerID != null) productVariant.Manufacturer = new ManufacturerModel().MapManufacturer(manufacturerController.GetCachedManufacturer(PortalSettings.PortalId, (int)variant.ManufacturerID), configuration, PortalSettings.PortalId);

                    productVariant.MapProductComponents(productComponents);

                    // Each mapped component receives a ProductPartModel for every collected part
                    // whose ProductComponentID matches its own.
                    foreach (ProductComponentModel productComponent in productVariant.ProductComponents)
                        foreach (ProductPart productPart in productParts.Where(pp => pp.ProductComponentID == productComponent.ProductComponentID))
                        {
                            ProductPartModel productPartModel = new ProductPartModel();
                            productPartModel.MapProductPart(productPart).MapProductVariant(PortalSettings.PortalId, configuration, productPart.ProductVariant);
                            productPartModel.ProductVariant.MapGalleries(galleryController.GetCachedGalleriesByProductVariant(PortalSettings.PortalId, productPart.ProductVariantID)).MapProductDetail(productDetailTabId, productPart.ProductVariant.Product, productPart.ProductVariant, null).MapProduct(productPart.ProductVariant.Product, configuration, PortalSettings.PortalId);
                            // The part's product gets its own product-level galleries and detail
                            // link, separate from the variant-level galleries mapped on the line
                            // above.
                            productPartModel.ProductVariant.Product.MapGalleries(galleryController.GetCachedGalleriesByProduct(PortalSettings.PortalId, productPart.ProductVariant.ProductID)).MapProductDetail(productDetailTabId, productPart.ProductVariant.Product, null);
                            productComponent.ProductParts.Add(productPartModel);
                        }

                    // The stock check runs only after mapping. A variant is left out when its
                    // combined inventory is known, falls below its default quantity and the empty
                    // behaviour is Disallow. For example, an inventory of 1 against a default of 2
                    // drops it, while a null inventory never does.
                    if ((productVariant.CombinedInventory != null) && (productVariant.CombinedInventory < productVariant.DefaultQuantity) && (productVariant.InventoryEmptyBehavior == ProductInventoryEmptyBehaviorType.Disallow))
                        continue;

                    // The comparison list is kept in session under a key that includes the portal
                    // ID. When nothing is stored, the lookup gives null and IsCompared stays
                    // false.
                    var productComparisonList = (List<int>)SessionStore.GetValue(Global.SessionKeys.ProductComparisonList + PortalSettings.PortalId);
                    productVariant.IsCompared = ((productComparisonList != null) && productComparisonList.Contains(variant.ProductVariantID));

                    // Attribute models are appended to any attributes already set by MapProduct.
                    productVariant.Product.ProductAttributes.AddRange(productAttributeModelController.GetProductAttributeModelsByProductVariant(variant.PortalID, variant.ProductVariantID));

                    // Only published entries among the active required products are added.
                    foreach (RequiredProduct requiredProduct in new RequiredProductController().GetCachedActiveRequiredProductsByProductVariant(PortalSettings.PortalId, variant.ProductVariantID).Where(rp => rp.Published == true))
                    {
                        // Each required variant is loaded by ID and priced at its own default
                        // quantity, with no parts and no dynamic form result.
                        ProductVariant requiredVariant = productVariantController.GetProductVariant(requiredProduct.RequiredProductVariantID);
                        RequiredProductModel requiredProductModel = new RequiredProductModel();
                        requiredProductModel.Published = true;

                        CartController.Instance.CalculateProduct(requiredVariant, null, requiredVariant.DefaultQuantity, null, null, null, UserInfo, Request.GetIPAddress(), PortalSettings.PortalId);

                        if (configuration.GeneralPriceDisplayMode == (int)PriceDisplayModeType.ExcludingTax)
                            taxClassController.EstimateProductTax(requiredVariant.Product, requiredVariant, null, null, null, PortalSettings.PortalId, defaultCountryCode, Request.GetIPAddress(), UserInfo, SalesOrderOriginType.Storefront);

                        requiredProductModel.ProductVariant = new ProductVariantModel().MapProductVariant(PortalSettings.PortalId, configuration, requiredVariant).MapGalleries(galleryController.GetCachedGalleriesByProductVariant(PortalSettings.PortalId, requiredVariant.ProductVariantID)).MapProductDetail(productDetailTabId, requiredVariant.Product, requiredVariant, null);
                        requiredProductModel.ProductVariant.Product = new ProductModel().MapProduct(requiredVariant.Product, configuration, PortalSettings.PortalId).MapGalleries(galleryController.GetCachedGalleriesByProduct(PortalSettings.PortalId, requiredVariant.Product.ProductID)).MapProductDetail(productDetailTabId, requiredVariant.Product, null);
                        productVariant.RequiredProducts.Add(requiredProductModel);
                    }

                    productVariants.Add(productVariant);
                }

            // The list holds only variants that passed the availability and stock checks, and it
            // is empty when none did.
            return Ok(productVariants);
        }
    }
}
