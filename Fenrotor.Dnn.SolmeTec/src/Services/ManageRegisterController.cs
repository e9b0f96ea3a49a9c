/*
 * Exposes two anonymous Web API actions for the register module, and both start the same way: they
 * read a cookie named GUID plus the portal ID and use its value to find a SalesRegister in the DNN
 * data cache. GetViewModel loads the register's sales order set and builds a view model with
 * currency, user, orders, details, product variants, products and galleries, falling back to an
 * empty set. GetSalesRegister returns just the mapped cached register, or 404. Both log any
 * exception and answer with a 500.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Web;
using System.Web.Http;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Content;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Web.Api;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Dnn.SolmeTec.Models;

namespace Fenrotor.Dnn.SolmeTec.Services
{
    public partial class ManageRegisterController : DnnApiController
    {
        private GalleryController galleryController;
        private ProductController productController;
        private ProductVariantController productVariantController;
        private SalesReturnController salesReturnController;
        private SalesReturnDetailController salesReturnDetailController;
        private SalesOrderController salesOrderController;
        private SalesOrderDetailController salesOrderDetailController;
        private SalesPaymentController salesPaymentController;
        private ShippingMethodController shippingMethodController;

        /// <summary>
        /// Each entity controller is created once per instance here and then reused by the lookups
        /// in the actions below.
        /// </summary>
        public ManageRegisterController()
        {
            galleryController = new GalleryController();
            productController = new ProductController();
            productVariantController = new ProductVariantController();
            salesReturnController = new SalesReturnController();
            salesReturnDetailController = new SalesReturnDetailController();
            salesOrderController = new SalesOrderController();
            salesOrderDetailController = new SalesOrderDetailController();
            salesPaymentController = new SalesPaymentController();
            shippingMethodController = new ShippingMethodController();
        }

        [HttpGet]
        [ActionName("ViewModel")]
        [SupportedModules("Fenrotor.Dnn.SolmeTec.ManageRegister")]
        [DnnModuleAuthorize(AccessLevel = SecurityAccessLevel.Anonymous)]
        public IHttpActionResult GetViewModel()
        {
            try
            {
                SalesOrderSet salesOrderSet = new SalesOrderSet();
                string salesRegisterGuid = null;
                // The cookie name includes the portal ID, so each portal on an installation keeps
                // its own register GUID.
                CookieHeaderValue cookie = Request.Headers.GetCookies(GUID + PortalSettings.PortalId.ToString()).FirstOrDefault();
                if (cookie != null)
                {
                    salesRegisterGuid = cookie[GUID + PortalSettings.PortalId.ToString()].Value;
                }
                // Without a cookie, a cached register or a SalesOrderID, salesOrderSet stays the
                // empty set from above and the view model describes an empty register.
                if (!String.IsNullOrEmpty(salesRegisterGuid))
                {
                    SalesRegister salesRegister = (SalesRegister)DataCache.GetCache(Constants.SALESREGISTER_CACHE_PREFIX + salesRegisterGuid);
                    if (salesRegister != null)
                    {
                        if (salesRegister.SalesOrderID != null)
                        {
                            salesOrderSet = new SalesOrderSet(new SalesOrderController().GetSalesOrder((int)salesRegister.SalesOrderID));
                        }
                    }
                }
                UserInfo userInfo = null;
                // A set with no UserID is treated as anonymous, so viewModel.User is left unset
                // rather than looked up.
                if (salesOrderSet.UserID != null)
                {
                    userInfo = new UserController().GetUser(PortalSettings.PortalId, (int)salesOrderSet.UserID);
                }
                ManageRegisterViewModel viewModel = new ManageRegisterViewModel();
                viewModel.PortalID = PortalSettings.PortalId;
                // The second argument asks for the cached currency with its flag set to true; the
                // primary currency below is fetched separately so the client gets both.
                viewModel.Currency = new CurrencyModel().MapCurrency(CurrencyController.Instance.GetCachedCurrency(PortalSettings.PortalId, true));
                viewModel.PrimaryCurrency = new CurrencyModel().MapCurrency(CurrencyController.Instance.GetCachedPrimaryCurrency(PortalSettings.PortalId));
                if (userInfo != null)
                {
                    viewModel.User = new UserModel().MapUser(userInfo, true);
                }
                viewModel.SalesOrderSet = new SalesOrderSetModel().MapSalesOrderSet(salesOrderSet);

                // The modules on the current tab decide which tab product links point to.
                var moduleInfos = new ModuleController().GetTabModules(PortalSettings.ActiveTab.TabID).Values.ToList();
                // If the current tab hosts a module whose definition name matches
                // ManageProductController.MODULE_NAME, links stay on this tab; otherwise the
                // portal's localized default tab for ProductController.MODULE_NAME is used.
                int tabID = moduleInfos.Exists(m => m.ModuleDefinition.DefinitionName == ManageProductController.MODULE_NAME) ? PortalSettings.ActiveTab.TabID : Fenrotor.Business.Fenrotor.SolmeTec.Global.GetLocalizedDefaultModuleTabID(PortalSettings.PortalId, ProductController.MODULE_NAME, true);

                // Each order and its details are mapped here and added into the SalesOrders list
                // of the set model mapped on the line before the tab lookup.
                foreach (SalesOrder salesOrder in salesOrderSet.SalesOrders)
                {
                    SalesOrderModel salesOrderModel = new SalesOrderModel().MapSalesOrder(salesOrder);
                    viewModel.SalesOrderSet.SalesOrders.Add(salesOrderModel);
                    foreach (SalesOrderDetail salesOrderDetail in salesOrder.SalesOrderDetails)
                    {
                        SalesOrderDetailModel salesOrderDetailModel = new SalesOrderDetailModel().MapSalesOrderDetail(salesOrderDetail);
                        salesOrderModel.SalesOrderDetails.Add(salesOrderDetailModel);
                        // The variant and its product come from the per-portal caches and are
                        // keyed by the detail's ProductVariantID and the variant's ProductID.
                        ProductVariant productVariant = productVariantController.GetCachedProductVariant(PortalSettings.PortalId, salesOrderDetail.ProductVariantID);
                        Product product = productController.GetCachedProduct(PortalSettings.PortalId, productVariant.ProductID);
                        // The chain maps the variant, then its detail link for tabID, then the
                        // variant's own galleries, then attaches the product model.
                        salesOrderDetailModel.ProductVariant = new ProductVariantModel().MapProductVariant(productVariant).MapProductDetail(tabID, product, productVariant, null).MapGalleries(galleryController.GetCachedGalleriesByProductVariant(PortalSettings.PortalId, salesOrderDetail.ProductVariantID)).MapProduct(product);
                        // The next line adds product-level galleries to the nested product model,
                        // kept apart from the variant galleries above.
                        salesOrderDetailModel.ProductVariant.Product.MapGalleries(galleryController.GetCachedGalleriesByProduct(PortalSettings.PortalId, productVariant.ProductID));
                    }
                }
                // Rewards points are shown only when both the rewards feature and rewarding orders
                // are active in the storefront configuration.
                viewModel.ShowRewardsPoint = StorefrontContext.Current.Configuration.RewardsPointActive && StorefrontContext.Current.Configuration.RewardsPointRewardOrderActive;
                return Ok(viewModel);
            }
            catch (Exception x)
            {
                // The exception is logged through DNN before it is returned in the 500 response.
                Exceptions.LogException(x);
                return InternalServerError(x);
            }
        }

        [HttpGet]
        [ActionName("SalesRegister")]
        [SupportedModules("Fenrotor.Dnn.SolmeTec.ManageRegister")]
        [DnnModuleAuthorize(AccessLevel = SecurityAccessLevel.Anonymous)]
        public IHttpActionResult GetSalesRegister()
        {
            try
            {
                string salesRegisterGuid = null;
                CookieHeaderValue cookie = Request.Headers.GetCookies(GUID + PortalSettings.PortalId.ToString()).FirstOrDefault();
                if (cookie != null)
                {
                    salesRegisterGuid = cookie[GUID + PortalSettings.PortalId.ToString()].Value;
                }
                // Without a cookie, salesRegisterGuid is null and the cache key is the prefix
                // alone.
                SalesRegister salesRegister = (SalesRegister)DataCache.GetCache(Constants.SALESREGISTER_CACHE_PREFIX + salesRegisterGuid);
                if (salesRegister != null)
                {
                    SalesRegisterModel salesRegisterModel = new SalesRegisterModel().MapSalesRegister(salesRegister);
                    return Ok(salesRegisterModel);
                }
                // A 404 here means no register is cached under the key, whether the entry is
                // missing or the cookie is absent.
                return NotFound();
            }
            catch (Exception x)
            {
                Exceptions.LogException(x);
                return InternalServerError(x);
            }
        }
    }
}
