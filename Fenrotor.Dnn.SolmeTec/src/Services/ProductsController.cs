/*
 * Exposes two POST web API actions that turn a posted search query into a list of product models
 * and return it through Ok. Search runs a best-match query through ProductListModelController for
 * the current portal, user and client IP address, then trims the result to MaxItems. Lookup reads
 * the cached portal configuration, fetches cached products filtered by query and seller ID with
 * MaxItems passed into the fetch, and maps each one to a ProductModel. Both actions return an
 * empty list when Query is null.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Web.Mvc.Dnn;
using DotNetNuke.Web.Api;
using Fenrotor.Dnn.SolmeTec.Controllers;
using Fenrotor.Dnn.SolmeTec.Models;
using Fenrotor.Dnn.SolmeTec.Data;

namespace Fenrotor.Dnn.SolmeTec.Services
{
    public class ProductsController : DnnApiController
    {
        /// <summary>
        /// Search answers only requests from the modules listed here, and only for callers with
        /// view access to the module.
        /// </summary>
        [SupportedModules("Fenrotor.Dnn.SolmeTec.Cart,Fenrotor.Dnn.SolmeTec.CartSummary,Fenrotor.Dnn.SolmeTec.Checkout,Fenrotor.Dnn.SolmeTec.Confirmation,Fenrotor.Dnn.SolmeTec.ProductComparison,Fenrotor.Dnn.SolmeTec.ProductDetail,Fenrotor.Dnn.SolmeTec.ProductList,Fenrotor.Dnn.SolmeTec.ProductShowcase,Fenrotor.Dnn.SolmeTec.QuickOrder,Fenrotor.Dnn.SolmeTec.WishList")]
        [DnnModuleAuthorize(AccessLevel = DotNetNuke.Security.SecurityAccessLevel.View)]
        [ActionName("Search")]
        [HttpPost]
        public IHttpActionResult PostSearch(ProductSearchData productSearchData)
        {
            var products = new List<ProductModel>();

            // Only a null query short-circuits; an empty string still goes through to the search.
            if (productSearchData.Query == null)
            {
                return Ok(products);
            }
            var productListModelController = new ProductListModelController();

            products = productListModelController.GetProducts(this.PortalSettings.PortalId, this.UserInfo, DotNetNuke.Web.Api.HttpRequestMessageExtensions.GetIPAddress(this.Request), null, null, null, productSearchData.Query, ProductListPageViewDisplayOrderType.BestMatch, null, null);

            // A MaxItems of zero or less means no limit. For example, 25 results with MaxItems 10
            // removes 15 items starting at index 10, which keeps the first 10 in best-match order.
            if (productSearchData.MaxItems > 0 && products.Count > productSearchData.MaxItems)
            {
                products.RemoveRange(productSearchData.MaxItems, products.Count - productSearchData.MaxItems);
            }

            return Ok(products);

        }

        /// <summary>
        /// Lookup accepts a different module list from Search.
        /// </summary>
        [SupportedModules("Fenrotor.Dnn.SolmeTec,Fenrotor.Dnn.SolmeTec.ManageReturn")]
        [DnnModuleAuthorize(AccessLevel = DotNetNuke.Security.SecurityAccessLevel.View)]
        [ActionName("Lookup")]
        [HttpPost]
        public IHttpActionResult PostLookup(ProductSearchData productSearchData)
        {
            var products = new List<ProductModel>();

            if (productSearchData.Query == null)
            {
                return Ok(products);
            }

            // The configuration is read once here and reused for every MapProduct call in the
            // loop.
            var configuration = new ConfigurationController().GetCachedConfigurationByPortal(this.PortalSettings.PortalId);

            // Unlike Search, the limit goes into the fetch itself rather than being applied
            // afterwards.
            foreach (var product in new ProductController().GetCachedAll(EncodedStrings.Get(823834), productSearchData.MaxItems, 0, false, this.PortalSettings.PortalId, productSearchData.Query, null, null, null, 0, productSearchData.SellerID))
            {
                products.Add(new ProductModel().MapProduct(product, configuration, this.PortalSettings.PortalId));
            }

            return Ok(products);

        }
    }
}
