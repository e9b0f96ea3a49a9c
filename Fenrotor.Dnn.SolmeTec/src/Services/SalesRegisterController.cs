/*
 * Serves the in-store point-of-sale register of a DNN portal as Web API actions on walk-in sales
 * orders. GetViewModel builds the whole register screen: the working order set with its lines,
 * products, payments and the payment methods it can take, plus the recent walk-in orders, the
 * default customer and the default billing location. The other actions change that working order,
 * one request each: lines, coupons, payments, vouchers, contact, addresses, placing the order, the
 * new customer and the emailed receipt. Most of them end by calling UpdateSalesRegister, which
 * only refreshes a cache entry that GetViewModel created under a key read from a request cookie.
 * Actions that load a stored order by id or GUID first compare its PortalID with the current
 * portal. Payments live in two places: some actions read and write a payment list held in the
 * session through the cart controller, others read and insert stored payments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;
using System.Xml.Linq;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Content;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using DotNetNuke.Web.Api;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Services.Mail;
using System.Reflection;
using Fenrotor.Globalization;
using Fenrotor.Dnn.SolmeTec.Models;
using Fenrotor.Business.Fenrotor.SolmeTec;
using static Fenrotor.Business.Fenrotor.SolmeTec.Global;
using Fenrotor.Dnn.SolmeTec.Data;
using Fenrotor.Text;
using Fenrotor.Security.Cryptography;
using Fenrotor.Web.UI.DynamicControls;
using System.Web.Hosting;

namespace Fenrotor.Dnn.SolmeTec.Services
{
    /// <summary>
    /// Performs instant sales register actions.
    /// </summary>
    public class SalesRegisterController : DnnApiController
    {
        // Controllers
        private Fenrotor.Business.Fenrotor.SolmeTec.CartController cartController;
        private Fenrotor.Business.Fenrotor.SolmeTec.CategoryController categoryController;
        private Fenrotor.Business.Fenrotor.SolmeTec.CouponController couponController;
        private Fenrotor.Business.Fenrotor.SolmeTec.GalleryController galleryController;
        private Fenrotor.Business.Fenrotor.SolmeTec.ProductController productController;
        private Fenrotor.Business.Fenrotor.SolmeTec.ProductPartController productPartController;
        private Fenrotor.Business.Fenrotor.SolmeTec.ProductVariantController productVariantController;
        private Fenrotor.Business.Fenrotor.SolmeTec.SalesReturnController salesReturnController;
        private Fenrotor.Business.Fenrotor.SolmeTec.SalesReturnDetailController salesReturnDetailController;
        private Fenrotor.Business.Fenrotor.SolmeTec.SalesOrderController salesOrderController;
        private Fenrotor.Business.Fenrotor.SolmeTec.SalesOrderDetailController salesOrderDetailController;
        private Fenrotor.Business.Fenrotor.SolmeTec.SalesPaymentController salesPaymentController;
        private Fenrotor.Business.Fenrotor.SolmeTec.ShippingMethodController shippingMethodController;

        /// <summary>
        /// Initializes an instance of the SalesRegisterController class.
        /// </summary>
        public SalesRegisterController()
        {
            // Web API builds a new controller instance for every request, so these business
            // controllers are created afresh each time and nothing set on them carries over to the
            // next request.
            this.cartController = new Fenrotor.Business.Fenrotor.SolmeTec.CartController();
            this.categoryController = new Fenrotor.Business.Fenrotor.SolmeTec.CategoryController();
            this.couponController = new Fenrotor.Business.Fenrotor.SolmeTec.CouponController();
            this.galleryController = new Fenrotor.Business.Fenrotor.SolmeTec.GalleryController();
            this.productController = new Fenrotor.Business.Fenrotor.SolmeTec.ProductController();
            this.productPartController = new Fenrotor.Business.Fenrotor.SolmeTec.ProductPartController();
            this.productVariantController = new Fenrotor.Business.Fenrotor.SolmeTec.ProductVariantController();
            this.salesReturnController = new Fenrotor.Business.Fenrotor.SolmeTec.SalesReturnController();
            this.salesReturnDetailController = new Fenrotor.Business.Fenrotor.SolmeTec.SalesReturnDetailController();
            this.salesOrderController = new Fenrotor.Business.Fenrotor.SolmeTec.SalesOrderController();
            this.salesOrderDetailController = new Fenrotor.Business.Fenrotor.SolmeTec.SalesOrderDetailController();
            this.salesPaymentController = new Fenrotor.Business.Fenrotor.SolmeTec.SalesPaymentController();
            this.shippingMethodController = new Fenrotor.Business.Fenrotor.SolmeTec.ShippingMethodController();
        }

        /// <summary>
        /// View model for a sales register.
        /// </summary>
        /// <param name="salesOrderNumber">The sales order number (optional).</param>
        /// <param name="defaultCustomerUserID">The user id of the default customer (optional).</param>
        /// <returns>View model for a sales register.</returns>
        [HttpGet]
        [DnnModuleAuthorize(AccessLevel = SecurityAccessLevel.View)]
        [SupportedModules("Fenrotor.Dnn.SolmeTec")]
        [ActionName("ViewModel")]
        public IHttpActionResult GetViewModel([FromUri] string salesOrderNumber = null, [FromUri] int defaultCustomerUserID = 0)
        {
            try
            {
                // Stays null when no order number is given; the view model then gets an empty
                // order set instead of a working order.
                SalesOrder salesOrder = null;

                // Sales order corresponding to sales order number?
                if (!string.IsNullOrEmpty(salesOrderNumber) && salesOrderNumber != "-1")
                {
                    // The lookup is already scoped by portal, and the PortalID comparison below
                    // still rejects an order from another portal that the lookup might return.
                    salesOrder = new SalesOrderController().GetSalesOrder(salesOrderNumber, this.PortalSettings.PortalId);

                    if (salesOrder == null || salesOrder.PortalID != this.PortalSettings.PortalId)
                    {
                        // An unknown number or a foreign order both give the same localized error
                        // in the model state, returned as a 400.
                        this.ModelState.AddModelError(Constants.MODEL_ERROR_DEFAULT, Localization.GetString("InvalidSalesOrderNumber", Constants.LOCAL_RESOURCE_FILE));
                        return this.BadRequest(this.ModelState);
                    }
                }

                // Sales order number was -1 so instantly create a new sales order which will become our
                // working order (until checked out i.e. it expires).
                if (salesOrderNumber == "-1")
                {
                    // The value -1 skipped the lookup above and means "start a new sale". The new
                    // order is a walk-in order with no user, stamped with the caller's IP address,
                    // and it becomes the working order of this register.
                    salesOrder = (new CartController()).CreateSalesOrder(this.PortalSettings.PortalId, null, null, null, null, this.Request.GetIPAddress(), SalesOrderOriginType.WalkIn);
                }
                
                // Get or update sales register
                HttpRequestHeaders requestHeaders = this.Request.Headers;
                // The register key rides inside the portal's cart cookie; with no such cookie
                // nothing is cached, and the rest of the view model is still built.
                CookieHeaderValue salesRegisterCookie = requestHeaders.GetCookies(Constants.CART_COOKIE + this.PortalSettings.PortalId).FirstOrDefault();

                if (salesRegisterCookie != null) // If we have a cookie already, retrieve it
                {
                    // The register key is the value of a sub-entry named by the register constant
                    // plus the portal id. An empty value skips the caching step.
                    string salesRegisterKey = salesRegisterCookie[Constants.SALES_REGISTER_COOKIE + this.PortalSettings.PortalId].Value;

                    if (!string.IsNullOrEmpty(salesRegisterKey))
                    {
                        // Cache the instant sales register without expiry
                        string cacheKey = Constants.SALES_REGISTER_CACHE_KEY + salesRegisterKey;

                        // A fresh SalesRegister replaces any entry already cached under this key,
                        // so opening the register always resets its SalesOrderID, to the order
                        // resolved above or to null.
                        SalesRegister salesRegister = new SalesRegister() { SalesRegisterKey = salesRegisterKey};
                        
                        salesRegister.SalesOrderID = salesOrder != null ? salesOrder.SalesOrderID : (int?)null;
                        salesRegister.UpdateDate = DateTime.UtcNow;

                        // NotRemovable with neither absolute nor sliding expiry: the entry stays
                        // until DeleteSalesRegister removes it. UpdateSalesRegister only refreshes
                        // an entry that this call has created.
                        DataCache.SetCache(cacheKey, salesRegister, (DotNetNuke.Services.Cache.DNNCacheDependency)null, System.Web.Caching.Cache.NoAbsoluteExpiration, System.Web.Caching.Cache.NoSlidingExpiration, System.Web.Caching.CacheItemPriority.NotRemovable, null);
                    }
                }

                // Everything from here on fills the view model that the 200 response returns. The
                // order-dependent parts are filled only when a working order exists.
                SalesRegisterViewModel salesRegisterViewModel = new SalesRegisterViewModel();

                // Module security
                salesRegisterViewModel.ModuleSecurity = new ModuleSecurityModel().MapModuleSecurity(new ModuleSecurity(this.ActiveModule));

                // Portal Id
                salesRegisterViewModel.PortalID = this.PortalSettings.PortalId;

                // Currency
                salesRegisterViewModel.Currency = new CurrencyModel().MapCurrency(CurrencyController.Instance.GetCachedCurrency(this.PortalSettings.PortalId, true));

                // Primary currency
                salesRegisterViewModel.PrimaryCurrency = new CurrencyModel().MapCurrency(CurrencyController.Instance.GetCachedPrimaryCurrency(this.PortalSettings.PortalId));

                // Categories
                salesRegisterViewModel.Categories.AddRange(categoryController.GetCachedCategories(this.PortalSettings.PortalId).Select<Category, CategoryModel>(c => new CategoryModel().MapCategory(c)));

                // Default customer
                UserInfo user = new UserController().GetUser(this.PortalSettings.PortalId, defaultCustomerUserID);

                // Falls back to the portal administrator when no user is found for the given id.
                // The parameter defaults to 0 when the query string omits it.
                if (user == null)
                    user = new UserController().GetUser(this.PortalSettings.PortalId, this.PortalSettings.AdministratorId);

                // If neither lookup finds a user, user.Profile throws and the outer catch answers
                // with a 500.
                salesRegisterViewModel.DefaultCustomer = new UserModel().MapUser(user, false).MapUserProfile(user.Profile, false);

                // Default billing location
                salesRegisterViewModel.DefaultBillingCountryCode = "";
                // Every billing default except country and subdivision stays an empty string. Only
                // those two codes can be filled below from portal settings.
                salesRegisterViewModel.DefaultBillingCity = "";
                salesRegisterViewModel.DefaultBillingCompany = "";
                salesRegisterViewModel.DefaultBillingDistrict = "";
                salesRegisterViewModel.DefaultBillingEmail = "";
                salesRegisterViewModel.DefaultBillingFirstName = "";
                salesRegisterViewModel.DefaultBillingLastName = "";
                salesRegisterViewModel.DefaultBillingPhone = "";
                salesRegisterViewModel.DefaultBillingPostalCode = "";
                salesRegisterViewModel.DefaultBillingStreet = "";
                salesRegisterViewModel.DefaultBillingSubdivisionCode = "";
                salesRegisterViewModel.DefaultBillingUnit = "";
                salesRegisterViewModel.DefaultBusinessTaxNumber = "";

                // Active countries are narrowed to those whose ISO alpha-2 code appears in the
                // storefront's allowed-country setting. This list only gates the default country;
                // the subdivision check below does not use it.
                List<Country> allowedCountries = Country.GetActiveCountries()
                    .Where<Country>(c => StorefrontContext.Current.Configuration.GeneralCountryAllowed.Contains(c.IsoAlpha2Code))
                        .ToList();

                Country defaultCountry = Global.GetDefaultCountry(this.PortalSettings.PortalId);

                // The portal's default country is offered only when it is allowed. For example, a
                // default country missing from the allowed setting leaves
                // DefaultBillingCountryCode as "".
                if (defaultCountry != null && allowedCountries.Exists(c => c.IsoAlpha2Code == defaultCountry.IsoAlpha2Code))
                    salesRegisterViewModel.DefaultBillingCountryCode = defaultCountry.IsoAlpha2Code;

                // Subdivisions come from the default country itself, whether or not it passed the
                // allowed test above. With no default country, null is passed as the code.
                IEnumerable<Subdivision> subdivisions = Subdivision.GetActiveSubdivisionsByCountryCode(defaultCountry != null ? defaultCountry.IsoAlpha2Code : null);
                
                Subdivision defaultSubdivision = Global.GetDefaultSubdivision(this.PortalSettings.PortalId, defaultCountry);

                // The default subdivision is used only when its ISO code is among the active
                // subdivisions of that country; otherwise the code stays "".
                if (defaultSubdivision != null && subdivisions.Any(s => s.IsoCode == defaultSubdivision.IsoCode))
                    salesRegisterViewModel.DefaultBillingSubdivisionCode = defaultSubdivision.IsoCode;

                // Default shipping location same as default billing location
                salesRegisterViewModel.DefaultShippingCity = salesRegisterViewModel.DefaultBillingCity;
                // Shipping defaults copy the billing defaults one by one. Since billing holds only
                // empty strings apart from country and subdivision, only those two shipping codes
                // can carry values.
                salesRegisterViewModel.DefaultShippingCompany = salesRegisterViewModel.DefaultBillingCompany;
                salesRegisterViewModel.DefaultShippingCountryCode = salesRegisterViewModel.DefaultBillingCountryCode;
                salesRegisterViewModel.DefaultShippingEmail = salesRegisterViewModel.DefaultBillingEmail;
                salesRegisterViewModel.DefaultShippingFirstName = salesRegisterViewModel.DefaultBillingFirstName;
                salesRegisterViewModel.DefaultShippingLastName = salesRegisterViewModel.DefaultBillingLastName;
                salesRegisterViewModel.DefaultShippingPhone = salesRegisterViewModel.DefaultBillingPhone;
                salesRegisterViewModel.DefaultShippingPostalCode = salesRegisterViewModel.DefaultBillingPostalCode;
                salesRegisterViewModel.DefaultShippingStreet = salesRegisterViewModel.DefaultBillingStreet;
                salesRegisterViewModel.DefaultShippingUnit = salesRegisterViewModel.DefaultBillingUnit;
                salesRegisterViewModel.DefaultShippingDistrict = salesRegisterViewModel.DefaultBillingDistrict;
                salesRegisterViewModel.DefaultShippingSubdivisionCode = salesRegisterViewModel.DefaultBillingSubdivisionCode;
            
                // Recent walk-in orders of the last 60 days
                IOrderedQueryable<SalesOrder> recentOrders = this.salesOrderController.GetSalesOrdersByDateRange(this.PortalSettings.PortalId, DateTime.UtcNow.AddDays(-60), DateTime.UtcNow)
                    .Where(so => so.ParentSalesOrderID == null && so.Origin == (int)SalesOrderOriginType.WalkIn)
                        .OrderByDescending(so => so.OrderDate);

                // The query above keeps top-level orders (no parent) of walk-in origin dated
                // within the last 60 days, newest first. Take caps them at 100, and each becomes
                // an order set of its own.
                foreach (SalesOrder so in recentOrders.Take(100)) // Only take the most recent 100 orders
                {
                    // A set is built from the parent order and lists its linked orders. Recent
                    // orders are mapped without lines, users or payments, unlike the working order
                    // below.
                    SalesOrderSet soSet = new SalesOrderSet(so);
                    SalesOrderSetModel soSetModel = new SalesOrderSetModel().MapSalesOrderSet(soSet, false);

                    // MapSalesOrderSet does not add the orders, so each linked order is mapped and
                    // appended here.
                    foreach (SalesOrder linkedSo in soSet.SalesOrders)
                    {                        
                        SalesOrderModel soModel = new SalesOrderModel().MapSalesOrder(linkedSo, false);     
                    
                        soSetModel.SalesOrders.Add(soModel);
                    }
                    
                    salesRegisterViewModel.RecentOrders.Add(soSetModel);
                }

                // Order set
                if (salesOrder != null)
                {
                    // The working order is mapped in full: customer, lines with product variants
                    // and galleries, and payments. The client needs all of these to render and
                    // edit the sale.
                    SalesOrderSet salesOrderSet = new SalesOrderSet(salesOrder);
                    
                    salesRegisterViewModel.SalesOrderSet = new SalesOrderSetModel().MapSalesOrderSet(salesOrderSet, false);
                    // The GUID is exposed separately because PutSalesOrderSet and PutEmail look
                    // orders up by GUID, not by id.
                    salesRegisterViewModel.SalesOrderGUID = salesOrderSet.SalesOrder.SalesOrderGUID;

                    // This stays null for a walk-in order with no customer. It is passed to every
                    // payment-method availability check below.
                    UserInfo registerSoUser = null;

                    if (salesOrder.UserID.HasValue)
                        registerSoUser = new UserController().GetUser(this.PortalSettings.PortalId, salesOrder.UserID.Value);

                    // Product detail links point at the current tab when it hosts a module of this
                    // module definition. Otherwise they point at the portal's localized default
                    // tab for that definition.
                    int reDirectTabId = new ModuleController().GetTabModules(((ContentItem)this.PortalSettings.ActiveTab).TabID).Values.ToList().Exists(m => m.ModuleDefinition.DefinitionName == Fenrotor.Business.Fenrotor.SolmeTec.Constants.MODULE_DEFINITION_NAME) ? ((ContentItem)this.PortalSettings.ActiveTab).TabID : Global.GetLocalizedDefaultModuleTabID(this.PortalSettings.PortalId, Fenrotor.Business.Fenrotor.SolmeTec.Constants.MODULE_DEFINITION_NAME, true);

                    foreach (SalesOrder so in salesOrderSet.SalesOrders)
                    {
                        // The order is added to the set model before its user, lines and payments
                        // are filled. The same model object is filled in place below.
                        var soModel = new SalesOrderModel().MapSalesOrder(so, false);
                        salesRegisterViewModel.SalesOrderSet.SalesOrders.Add(soModel);

                        if (so.UserID.HasValue)
                        {
                            // A customer id that no longer resolves leaves soModel.User unset
                            // instead of failing.
                            UserInfo soUser = UserController.GetUserById(this.PortalSettings.PortalId, so.UserID.Value);

                            if (soUser != null)
                            {
                                soModel.User = new UserModel().MapUser(soUser, false).MapUserProfile(soUser.Profile, false);
                            }
                        }

                        foreach (SalesOrderDetail sod in so.SalesOrderDetails)
                        {
                            // Add corresponding product variant (detail) to sales order detail model
                            SalesOrderDetailModel sodModel = new SalesOrderDetailModel().MapSalesOrderDetail(sod);
                            soModel.SalesOrderDetails.Add(sodModel);

                            // Each line's variant comes from the portal cache by its id. The
                            // variant's ProductID then fetches the product that the mapping chain
                            // needs.
                            ProductVariant productVariant = productVariantController.GetCachedProductVariant(
                                this.PortalSettings.PortalId,
                                sod.ProductVariantID);
                            
                            Product product = productController.GetCachedProduct(this.PortalSettings.PortalId, productVariant.ProductID);

                            // The chain maps the variant, then its detail link (built with
                            // reDirectTabId), then the variant's own galleries, then its product.
                            sodModel.ProductVariant = new ProductVariantModel().MapProductVariant(productVariant)
                                .MapProductDetail(reDirectTabId, product, productVariant, null)
                                .MapGalleries(galleryController.GetCachedGalleriesByProductVariant(this.PortalSettings.PortalId, sod.ProductVariantID))
                                .MapProduct(product);

                            // Product-level galleries go on the nested product model, which exists
                            // only after MapProduct in the chain above.
                            sodModel.ProductVariant.Product.MapGalleries(galleryController.GetCachedGalleriesByProduct(this.PortalSettings.PortalId, productVariant.ProductID));
                        }

                        foreach (SalesPayment sp in so.SalesPayments)
                        {
                            SalesPaymentModel spModel = new SalesPaymentModel().MapSalesPayment(sp);
                            soModel.SalesPayments.Add(spModel);
                        }

                        // The payments are re-sorted by method name, so the client sees them
                        // grouped by method and not in stored order.
                        soModel.SalesPayments = soModel.SalesPayments.OrderBy(sp => sp.PaymentMethodName).ToList();
                    }    

                    // Available payment methods
                    if (StorefrontContext.Current.Configuration.PaymentMethodsVoucherActive)
                    {
                        // A method is offered only when its storefront switch is on and the
                        // payment controller accepts it for this set, customer and client address.
                        // The four checks run voucher, cash, check, credit card, and that is the
                        // order of AvailablePaymentMethods.
                        if (SalesPaymentController.Instance.IsPaymentMethodAvailable(
                                PaymentMethodType.Voucher, 
                                salesOrderSet, 
                                null,
                                registerSoUser, 
                                this.Request.GetUserHostAddress(), 
                                this.PortalSettings.PortalId))
                        {
                            PaymentMethodModel paymentMethodModel = new PaymentMethodModel();
                            // The display name is a local resource whose key is the enum's numeric
                            // value written as a string.
                            paymentMethodModel.PaymentMethodName = Localization.GetString(((int)PaymentMethodType.Voucher).ToString(), Constants.LOCAL_RESOURCE_FILE);
                            paymentMethodModel.PaymentMethod = PaymentMethodType.Voucher;
                            // The gateway is resolved per method and portal, so a method offered
                            // without a configured gateway carries whatever the controller
                            // returns.
                            paymentMethodModel.PaymentGateway = SalesPaymentController.Instance.GetPaymentGatewayByPaymentMethod(paymentMethodModel.PaymentMethod, this.PortalSettings.PortalId);
                            
                            salesRegisterViewModel.AvailablePaymentMethods.Add(paymentMethodModel);
                        }
                    }

                    if (StorefrontContext.Current.Configuration.PaymentMethodsCashActive)
                    {
                        if (SalesPaymentController.Instance.IsPaymentMethodAvailable(
                               PaymentMethodType.Cash,
                               salesOrderSet,
                               null,
                               registerSoUser,
                               this.Request.GetUserHostAddress(),
                               this.PortalSettings.PortalId))
                        {
                            PaymentMethodModel paymentMethodModel = new PaymentMethodModel();
                            // Same pattern as the voucher entry: a localized name keyed by the
                            // enum number, plus the gateway for cash.
                            paymentMethodModel.PaymentMethodName = Localization.GetString(((int)PaymentMethodType.Cash).ToString(), Constants.LOCAL_RESOURCE_FILE);
                            paymentMethodModel.PaymentMethod = PaymentMethodType.Cash;
                            paymentMethodModel.PaymentGateway = SalesPaymentController.Instance.GetPaymentGatewayByPaymentMethod(paymentMethodModel.PaymentMethod, this.PortalSettings.PortalId);
                            
                            salesRegisterViewModel.AvailablePaymentMethods.Add(paymentMethodModel);
                        }
                    }

                    if (StorefrontContext.Current.Configuration.PaymentMethodsCheckActive)
                    {
                        if (SalesPaymentController.Instance.IsPaymentMethodAvailable(
                                PaymentMethodType.Check,
                                salesOrderSet,
                                null,
                                registerSoUser,
                                this.Request.GetUserHostAddress(),
                                this.PortalSettings.PortalId))
                        {
                            PaymentMethodModel paymentMethodModel = new PaymentMethodModel();
                            // Check payments are offered the same way, with the gateway for
                            // checks.
                            paymentMethodModel.PaymentMethodName = Localization.GetString(((int)PaymentMethodType.Check).ToString(), Constants.LOCAL_RESOURCE_FILE);
                            paymentMethodModel.PaymentMethod = PaymentMethodType.Check;
                            paymentMethodModel.PaymentGateway = SalesPaymentController.Instance.GetPaymentGatewayByPaymentMethod(paymentMethodModel.PaymentMethod, this.PortalSettings.PortalId);

                            salesRegisterViewModel.AvailablePaymentMethods.Add(paymentMethodModel);
                        }
                    }

                    if (StorefrontContext.Current.Configuration.PaymentMethodsCreditCardActive)
                    {
                        if (SalesPaymentController.Instance.IsPaymentMethodAvailable(
                                PaymentMethodType.CreditCard,
                                salesOrderSet,
                                null,
                                registerSoUser,
                                this.Request.GetUserHostAddress(),
                                this.PortalSettings.PortalId))
                        {
                            PaymentMethodModel paymentMethodModel = new PaymentMethodModel();
                            // Card payments at the register carry no gateway and set
                            // AuthenticateIdentity to false. This differs from the three methods
                            // above, which ask the controller for a gateway.
                            paymentMethodModel.PaymentMethodName = Localization.GetString(((int)PaymentMethodType.CreditCard).ToString(), Constants.LOCAL_RESOURCE_FILE);
                            paymentMethodModel.PaymentMethod = PaymentMethodType.CreditCard;
                            paymentMethodModel.PaymentGateway = null;
                            paymentMethodModel.AuthenticateIdentity = false;
                            
                            salesRegisterViewModel.AvailablePaymentMethods.Add(paymentMethodModel);                                
                        }

                    }

                    // Picks the primary method: credit card if offered, else cash, else the first
                    // method that is neither purchase order nor voucher. From the four methods
                    // added above, that last case can only be check. For example, with voucher and
                    // check offered, check is primary.
                    PaymentMethodModel pmm = salesRegisterViewModel.AvailablePaymentMethods
                                                    .Where(pm => pm.PaymentMethod == PaymentMethodType.CreditCard).FirstOrDefault() ??
                                            salesRegisterViewModel.AvailablePaymentMethods
                                                    .Where(pm => pm.PaymentMethod == PaymentMethodType.Cash).FirstOrDefault() ??
                                            salesRegisterViewModel.AvailablePaymentMethods
                                                    .Where(pm => pm.PaymentMethod != PaymentMethodType.PurchaseOrder && pm.PaymentMethod != PaymentMethodType.Voucher).FirstOrDefault() ??
                                            null;

                    // With only a voucher (or nothing) offered, pmm is null and
                    // PrimaryPaymentMethod keeps its default value.
                    if(pmm != null)
                        salesRegisterViewModel.PrimaryPaymentMethod = pmm.PaymentMethod;
                }
                else
                {
                    // With no working order the client still receives an empty set object instead
                    // of null.
                    salesRegisterViewModel.SalesOrderSet = new SalesOrderSetModel();
                }

                return this.Ok(salesRegisterViewModel);
            }
            catch (Exception exc)
            {
                // Every failure in building the view model is logged, and the exception is
                // returned as a 500.
                Exceptions.LogException(exc);
                return InternalServerError(exc);
            }
        }
        
        /// <summary>
        /// Deletes a coupon with the given coupon data.
        /// </summary>
        /// <param name="couponData">The coupon data to look up against (Required)</param>
        /// <returns>An action result.</returns>
        [HttpDelete]
        [DnnModuleAuthorize(AccessLevel = SecurityAccessLevel.Edit)]
        [ValidateAntiForgeryToken]
        [SupportedModules("Fenrotor.Dnn.SolmeTec")]
        [ActionName("Coupon")]
        public IHttpActionResult DeleteCoupon(CouponData couponData)
        {
            try
            {
                // An empty code is rejected with a bare 400 and no message, before any order
                // lookup.
                if (string.IsNullOrEmpty(couponData.CouponCode))
                {
                    return this.BadRequest();
                }

                // The order id is required because the coupon belongs to an order, and the id is
                // checked before the lookup.
                if (!couponData.SalesOrderID.HasValue)
                {
                    this.ModelState.AddModelError(Constants.MODEL_ERROR_DEFAULT, Localization.GetString("InvalidSalesOrder", Constants.LOCAL_RESOURCE_FILE));
                    return this.BadRequest(this.ModelState);
                }

                // Orders are fetched by id; the PortalID check keeps one portal's register from
                // editing another portal's order.
                SalesOrder so = this.salesOrderController.GetSalesOrder(couponData.SalesOrderID.Value);

                if (so == null || so.PortalID != this.PortalSettings.PortalId)
                {
                    this.ModelState.AddModelError(Constants.MODEL_ERROR_DEFAULT, Localization.GetString("InvalidSalesOrder", Constants.LOCAL_RESOURCE_FILE));
                    return this.BadRequest(this.ModelState);
                }

                SalesOrderSet salesOrderSet = new SalesOrderSet(so);

                // Pricing depends on the customer, so the order's user (if any) is passed to the
                // recalculation below.
                UserInfo user = null;

                if (so.UserID.HasValue)
                {
                    user = new UserController().GetUser(this.PortalSettings.PortalId, so.UserID.Value);
                }

                // The code is removed only on the in-memory set. Nothing is stored until the set
                // is recalculated and updated below.
                salesOrderSet.DeleteCouponCode(couponData.CouponCode);

                // The recalculation uses the payments held in the session, not the stored
                // payments, so session vouchers are counted against the new totals.
                List<SalesPayment> salesPayments = Fenrotor.Business.Fenrotor.SolmeTec.CartController.Instance.GetSalesPaymentsFromSession(this.PortalSettings.PortalId);
                Fenrotor.Business.Fenrotor.SolmeTec.CartController.Instance.CalculateAll(salesOrderSet, salesPayments, user, this.Request.GetUserHostAddress(), this.PortalSettings.PortalId);

                // Only the set's parent SalesOrder is passed to Update, after CalculateAll has
                // refreshed its amounts.
                SalesOrderController salesOrderController = new SalesOrderController();
                salesOrderController.Update(salesOrderSet.SalesOrder);

                // Refreshes the cached register's timestamp; it does not change which order the
                // register points to.
                this.UpdateSalesRegister();
                                
                // Success returns 204, so the client must reload the view model to see the new
                // totals.
                return this.StatusCode(HttpStatusCode.NoContent);
            }            
            catch (Exception exc)
            {
                Exceptions.LogException(exc);
                return InternalServerError(exc);
            }
        }

        /// <summary>
        /// Deletes a sales register (instant session) with the given sales data.
        /// </summary>
        /// <param name="salesRegisterData">The sales register data to look up against (Required)</param>
        /// <returns>An action result.</returns>
        [HttpDelete]
        [DnnModuleAuthorize(AccessLevel = SecurityAccessLevel.Edit)]
        [ValidateAntiForgeryToken]
        [SupportedModules("Fenrotor.Dnn.SolmeTec")]
        [ActionName("SalesRegister")]
        public IHttpActionResult DeleteSalesRegister(SalesRegisterData salesRegisterData)
        {
            try
            {
                // Remove the instant sales register
                if (!string.IsNullOrEmpty(salesRegisterData.SalesRegisterKey))
                {
                    // Removes the register entry that GetViewModel cached without expiry. An empty
                    // key does nothing and still answers 204.
                    DataCache.RemoveCache(Constants.SALES_REGISTER_CACHE_KEY + salesRegisterData.SalesRegisterKey);
                }                

                return this.StatusCode(HttpStatusCode.NoContent);
            }
            catch (Exception exc)
            {
                Exceptions.LogException(exc);
                return InternalServerError(exc);
            }
        }

        /// <summary>
        /// Puts an email with the given sales order data.
        /// </summary>
        /// <param name="salesOrderData">The sales order data to look up against, i.e. the identifier of a sales order (optional).</param>
        /// <returns>An HTTP status code.</returns>
        [HttpPut]
        [DnnModuleAuthorize(AccessLevel = SecurityAccessLevel.Edit)]
        [ValidateAntiForgeryToken]
        [SupportedModules("Fenrotor.Dnn.SolmeTec")]
        [ActionName("Email")]
        public IHttpActionResult PutEmail(SalesOrderData salesOrderData)
        {
            try
            {
                // Look up sales order based on sales order data (the register's sale is its customer's, or a walk-in's, not the cashier's)
                SalesOrder so = this.salesOrderController.GetSalesOrder(salesOrderData.SalesOrderGUID);

                // A missing GUID match or a foreign portal gives the same lookup error as a 400.
                if (so == null || so.PortalID != this.PortalSettings.PortalId)
                {
                    this.ModelState.AddModelError(Constants.MODEL_ERROR_DEFAULT, Localization.GetString("SalesOrderLookupError", Constants.LOCAL_RESOURCE_FILE));
                    return this.BadRequest(this.ModelState);
                }

                // A sale the register placed is complete.
                if (so.Status == (int)SalesOrderStatusType.Complete ||
                    so.Status == (int)SalesOrderStatusType.Quote ||
                    so.Status == (int)SalesOrderStatusType.Invoice ||
                    so.Status == (int)SalesOrderStatusType.Pending ||
                    so.Status == (int)SalesOrderStatusType.Backorder ||
                    so.Status == (int)SalesOrderStatusType.Waitlist ||
                    so.Status == (int)SalesOrderStatusType.Review ||
                    so.Status == (int)SalesOrderStatusType.Research)
                {
                    // Only orders in one of the listed statuses get an email. Any other status
                    // falls through to 200 OK with nothing sent.
                    List<SalesPayment> pp = this.salesPaymentController.GetSalesPaymentsBySalesOrder(so.SalesOrderID).ToList();
                    // A walk-in order with no customer passes a null user to the email builders.
                    UserInfo user = so.UserID.HasValue ? UserController.GetUserById(this.PortalSettings.PortalId, so.UserID.Value) : null;
                    // The builders fill these strings through ref parameters; they start empty so
                    // an unfilled body is caught by the checks below.
                    string fromEmail = "", toEmail = "", bccEmail = "", subject = "", textBody = "", htmlBody = "";

                    // Quote status wins first. Otherwise a payment status of review, verifying,
                    // failed or approved picks the invoice email, and anything else gets the
                    // receipt. For example, a Complete order with an Approved payment gets the
                    // invoice, not the receipt.
                    if (so.Status == (int)SalesOrderStatusType.Quote)
                    {
                        new CommunicationController().CreateSalesOrderQuoteEmail(so, pp, user,
                           this.PortalSettings.PortalId, ref fromEmail, ref toEmail,
                           ref bccEmail, ref subject, ref textBody, ref htmlBody);

                        // A blank or whitespace-only HTML body falls back to the text body. The
                        // third argument is the blind-copy address, left empty in these three
                        // sends while the later alert and receipt sends pass bccEmail.
                        if (string.IsNullOrEmpty(htmlBody.Trim()))
                            Mail.SendMail(fromEmail, toEmail, "", subject, textBody, "", "", "", "", "", "");
                        else
                            Mail.SendMail(fromEmail, toEmail, "", subject, htmlBody, "", "Text", "", "", "", "");
                    }
                    else if (so.SalesPaymentStatus == (int)SalesOrderPaymentStatusType.Review ||
                            so.SalesPaymentStatus == (int)SalesOrderPaymentStatusType.Verifying ||
                            so.SalesPaymentStatus == (int)SalesOrderPaymentStatusType.Failed ||
                            so.SalesPaymentStatus == (int)SalesOrderPaymentStatusType.Approved)
                    {
                        // Same build-and-send pattern as the quote email, using the invoice
                        // template.
                        new CommunicationController().CreateSalesOrderInvoiceEmail(so, pp, user,
                          this.PortalSettings.PortalId, ref fromEmail, ref toEmail,
                          ref bccEmail, ref subject, ref textBody, ref htmlBody);

                        if (string.IsNullOrEmpty(htmlBody.Trim()))
                            Mail.SendMail(fromEmail, toEmail, "", subject, textBody, "", "", "", "", "", "");
                        else
                            Mail.SendMail(fromEmail, toEmail, "", subject, htmlBody, "", "Text", "", "", "", "");
                    }
                    else
                    {
                        // The receipt is the fallback for listed order statuses whose payment
                        // status is none of the four above.
                        new CommunicationController().CreateSalesOrderReceiptEmail(so, pp, user,
                           this.PortalSettings.PortalId, ref fromEmail, ref toEmail,
                           ref bccEmail, ref subject, ref textBody, ref htmlBody);

                        if (string.IsNullOrEmpty(htmlBody.Trim()))
                            Mail.SendMail(fromEmail, toEmail, "", subject, textBody, "", "", "", "", "", "");
                        else
                            Mail.SendMail(fromEmail, toEmail, "", subject, htmlBody, "", "Text", "", "", "", "");
                    }
                }

                return this.Ok();
                                
            }
            catch (Exception exc)
            {
                Exceptions.LogException(exc);
                return InternalServerError(exc);
            }
        }

        /// <summary>
        /// Posts a coupon with the given coupon data.
        /// </summary>
        /// <param name="couponData">The coupon data to look up against (Required)</param>
        /// <returns>An action result.</returns>
        [HttpPost]
        [DnnModuleAuthorize(AccessLevel = SecurityAccessLevel.Edit)]
        [ValidateAntiForgeryToken]
        [SupportedModules("Fenrotor.Dnn.SolmeTec")]
        [ActionName("Coupon")]
        public IHttpActionResult PostCoupon(CouponData couponData)
        {
            try
            {
                // As in DeleteCoupon, an empty code is a bare 400 and the order id is required
                // before any lookup.
                if (string.IsNullOrEmpty(couponData.CouponCode))
                {
                    return this.BadRequest();
                }

                if (!couponData.SalesOrderID.HasValue)
                {
                    this.ModelState.AddModelError(Constants.MODEL_ERROR_DEFAULT, Localization.GetString("InvalidSalesOrder", Constants.LOCAL_RESOURCE_FILE));
                    return this.BadRequest(this.ModelState);
                }

                // The order is fetched by id and must belong to the current portal before a coupon
                // can change its price.
                SalesOrder so = this.salesOrderController.GetSalesOrder(couponData.SalesOrderID.Value);

                if (so == null || so.PortalID != this.PortalSettings.PortalId)
                {
                    this.ModelState.AddModelError(Constants.MODEL_ERROR_DEFAULT, Localization.GetString("InvalidSalesOrder", Constants.LOCAL_RESOURCE_FILE));
                    return this.BadRequest(this.ModelState);
                }

                SalesOrderSet salesOrderSet = new SalesOrderSet(so);

                UserInfo user = null;

                if (so.UserID.HasValue)
                {
                    user = new UserController().GetUser(this.PortalSettings.PortalId, so.UserID.Value);
                }


                // Coupon validation
                List<ValidationResult> validationResults = this.couponController.Validate(couponData.CouponCode.ToLower(), salesOrderSet, user, this.Request.GetUserHostAddress(), this.PortalSettings.PortalId);
                if (validationResults.Count > 0)
                {
                    return this.BadRequest(string.Join(",", validationResults.Select<ValidationResult, string>(vr => vr.Message).ToArray()));
                }

                // A code already on the set, compared in lower case, is a bare 400. Adding it
                // again would apply the same coupon twice.
                if (salesOrderSet.GetCouponCodeList().Contains(couponData.CouponCode.ToLower()))
                {
                    return this.BadRequest();
                }

                // Adds the code to the in-memory set. Recalculation and Update below make it count
                // and persist it.
                salesOrderSet.AddCouponCode(couponData.CouponCode);

                List<SalesPayment> salesPayments = Fenrotor.Business.Fenrotor.SolmeTec.CartController.Instance.GetSalesPaymentsFromSession(this.PortalSettings.PortalId);
                // Prices are recalculated with the session payments before Update, so the stored
                // totals include the new discount.
                Fenrotor.Business.Fenrotor.SolmeTec.CartController.Instance.CalculateAll(
                    salesOrderSet,
                    salesPayments,
                    user,
                    this.Request.GetUserHostAddress(),
                    this.PortalSettings.PortalId);
                
                SalesOrderController salesOrderController = new SalesOrderController();
                salesOrderController.Update(salesOrderSet.SalesOrder);

                // Update cart cookie
                Fenrotor.Business.Fenrotor.SolmeTec.CartController.Instance.UpdateCartCookie(this.PortalSettings.PortalId);

                this.UpdateSalesRegister();

                return this.StatusCode(HttpStatusCode.NoContent);
            }
            catch (Exception exc)
            {
                Exceptions.LogException(exc);
                return InternalServerError(exc);
            }
        }

        /// <summary>
        /// Posts a sales order with the given sales order data.
        /// </summary>
        /// <param name="salesOrderData">The sales order data to look up against, i.e. the identifier of a sales order (optional).</param>
        /// <returns>The model for an sales order.</returns>
        [HttpPost]
        [DnnModuleAuthorize(AccessLevel = SecurityAccessLevel.Edit)]
        [ValidateAntiForgeryToken]
        [SupportedModules("Fenrotor.Dnn.SolmeTec")]
        [ActionName("SalesOrder")]
        public IHttpActionResult PostSalesOrder(SalesOrderData salesOrderData)
        {
            try
            {
                // Look up user based on user data
                UserInfo user = null;
                
                // The customer is optional. An id that matches no user leaves user null and the
                // order is created without one.
                if (salesOrderData.UserID.HasValue)
                {
                    user = new UserController().GetUser(this.PortalSettings.PortalId, salesOrderData.UserID.Value);
                }
                
                // Each call creates a separate walk-in order for the caller's IP. The cached
                // register's SalesOrderID is not changed here, because UpdateSalesRegister only
                // touches UpdateDate.
                SalesOrder salesOrder = (new CartController()).CreateSalesOrder(this.PortalSettings.PortalId, null, null, null, user, this.Request.GetIPAddress(), SalesOrderOriginType.WalkIn);
                // The new order is mapped without its details and returned, so the client can
                // switch to it.
                SalesOrderModel salesOrderModel = new SalesOrderModel().MapSalesOrder(salesOrder, false);

                this.UpdateSalesRegister();

                return this.Ok<SalesOrderModel>(salesOrderModel);
            }
            catch (Exception exc)
            {
                Exceptions.LogException(exc);
                return InternalServerError(exc);
            }
        }

        /// <summary>
        /// Posts a sales payment with the given sales order data.
        /// </summary>
        /// <param name="salesPaymentData">The sales payment data to look up against, i.e. the identifier of a sales order (optional).</param>
        /// <returns>An action result.</returns>
        [HttpPost]
        [DnnModuleAuthorize(AccessLevel = SecurityAccessLevel.Edit)]
        [ValidateAntiForgeryToken]
        [SupportedModules("Fenrotor.Dnn.SolmeTec")]
        [ActionName("SalesPayment")]
        public IHttpActionResult PostSalesPayment(SalesPaymentData salesPaymentData)
        {
            try
            {             
                // The order and its set are loaded by id before the portal check below. The set
                // supplies the billing details copied onto the payment.
                SalesOrder so = this.salesOrderController.GetSalesOrder(salesPaymentData.SalesOrderID);
                SalesOrderSet soSet = new SalesOrderSet(so);

                if (so == null || so.PortalID != this.PortalSettings.PortalId)
                {
                    this.ModelState.AddModelError(Constants.MODEL_ERROR_DEFAULT, Localization.GetString("InvalidSalesOrder", Constants.LOCAL_RESOURCE_FILE));
                    return this.BadRequest(this.ModelState);
                }

                // The order's customer, if any, is needed only by the voucher redemption further
                // down.
                UserInfo user = null;

                if (so.UserID.HasValue)
                {
                    user = new UserController().GetUser(this.PortalSettings.PortalId, so.UserID.Value);
                }

                // Every new payment gets a new GUID, UTC timestamps and walk-in origin. The amount
                // is taken from the client unless the voucher branch replaces it.
                SalesPayment salesPayment = new SalesPayment();
                salesPayment.SalesPaymentGUID = System.Guid.NewGuid();
                salesPayment.SalesOrderID = salesPaymentData.SalesOrderID;
                salesPayment.PaymentDate = System.DateTime.UtcNow;
                salesPayment.CreateDate = System.DateTime.UtcNow;
                salesPayment.UpdateDate = System.DateTime.UtcNow;
                salesPayment.Origin = (int)SalesPaymentOriginType.WalkIn;
                salesPayment.Amount = salesPaymentData.Amount;
                // Billing name and address are copied from the order set at the moment of payment.
                // Later changes to the order do not alter them.
                salesPayment.FirstName = soSet.BillingFirstName;
                salesPayment.LastName = soSet.BillingLastName;
                salesPayment.Company = soSet.BillingCompany;                
                salesPayment.Street = soSet.BillingStreet;
                salesPayment.Unit = soSet.BillingUnit;
                salesPayment.District = soSet.BillingDistrict;
                salesPayment.City = soSet.BillingCity;
                salesPayment.SubdivisionCode = soSet.BillingSubdivisionCode;
                salesPayment.PostalCode = soSet.BillingPostalCode;
                salesPayment.CountryCode = soSet.BillingCountryCode;
                salesPayment.Phone = soSet.BillingPhone;
                salesPayment.Email = soSet.BillingEmail;
                salesPayment.UserHostAddress = this.Request.GetUserHostAddress();                
                salesPayment.PaymentMethod = (int)salesPaymentData.PaymentMethod;
                // The gateway is empty for every method recorded here; the register records
                // payments and does not route them.
                salesPayment.PaymentGateway = "";                
                // The client's screen, time zone, language and device are stored as sent.
                salesPayment.ClientScreenColorDepth = salesPaymentData.ClientScreenColorDepth;
                salesPayment.ClientScreenHeight = salesPaymentData.ClientScreenHeight;
                salesPayment.ClientScreenWidth = salesPaymentData.ClientScreenWidth;
                salesPayment.ClientTimeZoneOffset = salesPaymentData.ClientTimeZoneOffset;
                salesPayment.ClientLanguage = salesPaymentData.ClientLanguage;
                salesPayment.ClientDevice = salesPaymentData.ClientDevice;

                // For electronic checks the account number is encrypted and the hint keeps its
                // last four characters. For example, "123456789" has length 9, so Remove(0, 5)
                // leaves "6789". A non-null number shorter than four characters makes Remove
                // throw, and the outer catch returns a 500.
                if (salesPayment.PaymentMethod == (int)PaymentMethodType.ECheck)
                {
                    salesPayment.InstitutionName = salesPaymentData.InstitutionName;
                    salesPayment.InstitutionNumber = salesPaymentData.InstitutionNumber;
                    salesPayment.AccountType = salesPaymentData.AccountType;
                    salesPayment.AccountNumber = Fenrotor.Security.Cryptography.SymmetricStringCrypt.Encrypt(salesPaymentData.AccountNumber, StorefrontContext.Current.Configuration.DecryptedSecurityEncryptionKey);
                    salesPayment.PaymentHint = salesPaymentData.AccountNumber == null ? "" : salesPaymentData.AccountNumber.Remove(0, salesPaymentData.AccountNumber.Length - 4);                    
                }                         
                else if (salesPayment.PaymentMethod == (int)PaymentMethodType.CreditCard)
                {
                    // The card number and CVV are encrypted only when a number is given. The hint
                    // strips spaces first: "4111 1111 1111 1234" becomes 16 digits and keeps
                    // "1234".
                    if (!string.IsNullOrEmpty(salesPaymentData.CreditCardNumber))
                    {
                        salesPayment.CreditCardNumber = Fenrotor.Security.Cryptography.SymmetricStringCrypt.Encrypt(salesPaymentData.CreditCardNumber, StorefrontContext.Current.Configuration.DecryptedSecurityEncryptionKey);
                        string creditCardDigits = salesPaymentData.CreditCardNumber.Replace(" ", "");
                        salesPayment.CreditCardHint = creditCardDigits.Remove(0, creditCardDigits.Length - 4);
                        salesPayment.CreditCardCvv = Fenrotor.Security.Cryptography.SymmetricStringCrypt.Encrypt(salesPaymentData.CreditCardCvv, StorefrontContext.Current.Configuration.DecryptedSecurityEncryptionKey);
                    }
                    // Expiry month and year are encrypted as their string forms, or left null when
                    // not sent.
                    salesPayment.CreditCardExpiryMonth = salesPaymentData.CreditCardExpiryMonth.HasValue ? Fenrotor.Security.Cryptography.SymmetricStringCrypt.Encrypt(salesPaymentData.CreditCardExpiryMonth.ToString(), StorefrontContext.Current.Configuration.DecryptedSecurityEncryptionKey) : null;
                    salesPayment.CreditCardExpiryYear = salesPaymentData.CreditCardExpiryYear.HasValue ? Fenrotor.Security.Cryptography.SymmetricStringCrypt.Encrypt(salesPaymentData.CreditCardExpiryYear.ToString(), StorefrontContext.Current.Configuration.DecryptedSecurityEncryptionKey) : null;
                    salesPayment.PaymentNonce = salesPaymentData.PaymentNonce;
                    // Gateway profile and payment numbers are stored encrypted; the hint, nonce
                    // and authentication token are kept as sent.
                    salesPayment.ProfileNumber = Fenrotor.Security.Cryptography.SymmetricStringCrypt.Encrypt(salesPaymentData.ProfileNumber, StorefrontContext.Current.Configuration.DecryptedSecurityEncryptionKey);
                    salesPayment.PaymentNumber = Fenrotor.Security.Cryptography.SymmetricStringCrypt.Encrypt(salesPaymentData.PaymentNumber, StorefrontContext.Current.Configuration.DecryptedSecurityEncryptionKey);
                    salesPayment.PaymentHint = salesPaymentData.PaymentHint;
                    salesPayment.AuthenticationToken = salesPaymentData.AuthenticationToken;
                }
                else if (salesPayment.PaymentMethod == (int)PaymentMethodType.UserPayment)
                {
                    // A saved customer payment is referenced only by its encrypted profile and
                    // payment numbers plus the hint.
                    salesPayment.ProfileNumber = Fenrotor.Security.Cryptography.SymmetricStringCrypt.Encrypt(salesPaymentData.ProfileNumber, StorefrontContext.Current.Configuration.DecryptedSecurityEncryptionKey);
                    salesPayment.PaymentNumber = Fenrotor.Security.Cryptography.SymmetricStringCrypt.Encrypt(salesPaymentData.PaymentNumber, StorefrontContext.Current.Configuration.DecryptedSecurityEncryptionKey);
                    salesPayment.PaymentHint = salesPaymentData.PaymentHint;
                }
                else if (salesPayment.PaymentMethod == (int)PaymentMethodType.Interac ||
                    salesPayment.PaymentMethod == (int)PaymentMethodType.BitPay ||
                    salesPayment.PaymentMethod == (int)PaymentMethodType.PayPal)
                {
                    // These three methods carry only the client-side nonce; there are no card or
                    // account fields to store.
                    salesPayment.PaymentNonce = salesPaymentData.PaymentNonce;
                }
                else if (salesPayment.PaymentMethod == (int)PaymentMethodType.Voucher)
                {
                    // Voucher payments are sized by the server, not by the posted amount. The code
                    // is normalized by deleting every upper-case "G" and then upper-casing the
                    // rest, so "abGcd" becomes "ABCD". A lower-case "g" survives the Replace and
                    // ends up as "G".
                    VoucherController voucherController = new VoucherController();

                    // Validation runs with no user, so customer-bound voucher rules see an
                    // anonymous caller. Any failures come back as one comma-joined localized
                    // message.
                    List<ValidationResult> validationResults = voucherController.Validate(salesPaymentData.VoucherCode.Replace("G", "").ToUpper(), soSet, null, this.Request.GetUserHostAddress(), this.PortalSettings.PortalId);

                    if (validationResults.Count > 0)
                    {
                        return this.BadRequest(string.Join(",", validationResults.Select<ValidationResult, string>(vr => vr.GetLocalizedMessage()).ToArray()));
                    }

                    string unencryptedVoucherCode = salesPaymentData.VoucherCode.Replace("G", "").ToUpper();
                    // The voucher is found by its encrypted code, which relies on StringCrypt
                    // producing the same ciphertext for the same code and key.
                    string encryptedVoucherCode = StringCrypt.Encrypt(unencryptedVoucherCode, StorefrontContext.Current.Configuration.DecryptedSecurityEncryptionKey);
                    Voucher voucher = voucherController.GetVoucherByEncryptedCode(encryptedVoucherCode);

                    // Computes PromotionAmount for this portal and client, which the amount step
                    // below prefers over the face amount.
                    voucherController.CalculateVoucherPromotion(voucher, this.PortalSettings.PortalId, null, this.Request.GetUserHostAddress());

                    // Unlike PostVoucher, the limit here is computed from stored payments of the
                    // order, not from the session list.
                    List<SalesPayment> salesPayments = salesPaymentController.GetSalesPaymentsBySalesOrder(soSet.SalesOrder.SalesOrderID).ToList();
                    decimal upperLimit = 0;

                    if (voucher.VoucherDefinition.PaymentLimitType == (int)PaymentLimitType.SubTotal)
                    {
                        // The headroom is the subtotal (or total, per the voucher definition)
                        // minus stored voucher and refund payments. For example, a subtotal of 80
                        // with a prior voucher of 30 leaves 50, so a 70 voucher pays 50.
                        upperLimit = soSet.SubTotalAmount - salesPayments.Where(p => p.PaymentMethod == (int)PaymentMethodType.Voucher || p.PaymentMethod == (int)PaymentMethodType.Refund).Sum(p => p.Amount);
                    }
                    else // (int)PaymentLimitType.Total
                    {
                        upperLimit = soSet.TotalAmount - salesPayments.Where(p => p.PaymentMethod == (int)PaymentMethodType.Voucher || p.PaymentMethod == (int)PaymentMethodType.Refund).Sum(p => p.Amount); ;                        
                    }

                    // With no headroom left, the payment is refused as failed instead of recording
                    // a zero or negative voucher.
                    if (upperLimit > decimal.Zero)
                    {
                        // Payment amount
                        if (voucher.PromotionAmount.HasValue)
                        {
                            // The promotion amount, when present, replaces the face amount. Either
                            // one is capped at the headroom.
                            salesPayment.Amount = voucher.PromotionAmount.Value > upperLimit ? upperLimit : voucher.PromotionAmount.Value;
                        }
                        else
                        {
                            salesPayment.Amount = voucher.Amount > upperLimit ? upperLimit : voucher.Amount;
                        }

                        // The payment stores the encrypted code. The hint keeps its last four
                        // characters, so "ABCD1234" shows "1234" and a code of four characters or
                        // fewer is shown whole.
                        salesPayment.VoucherCode = encryptedVoucherCode;
                        salesPayment.VoucherHint = unencryptedVoucherCode.Length > 4 ? unencryptedVoucherCode.Substring(unencryptedVoucherCode.Length - 4) : unencryptedVoucherCode;           

                        // The voucher is redeemed for the capped amount before the payment is
                        // inserted. If redemption fails, the method returns 400 and no payment row
                        // is written.
                        if (!voucherController.Redeem(voucher, salesPayment.Amount, soSet.SalesOrder, user, this.PortalSettings.PortalId))
                        {
                            this.ModelState.AddModelError(Constants.MODEL_ERROR_DEFAULT, Localization.GetString("VoucherPaymentFailed", Constants.LOCAL_RESOURCE_FILE));
                            return this.BadRequest(this.ModelState);
                        }
                    }
                    else
                    {
                        this.ModelState.AddModelError(Constants.MODEL_ERROR_DEFAULT, Localization.GetString("VoucherPaymentFailed", Constants.LOCAL_RESOURCE_FILE));
                        return this.BadRequest(this.ModelState);
                    }
                }

                // start transaction if manual payment
                if (salesPaymentData.TransactionType.Value == SalesPaymentTransactionType.Authorize)
                {
                    Fenrotor.Business.Fenrotor.SolmeTec.SalesPaymentController.Instance.ManualAuthorize(
                        salesPayment,
                        so,
                        this.PortalSettings.PortalId);
                }
                else if (salesPaymentData.TransactionType.Value == SalesPaymentTransactionType.Purchase)
                {
                    Fenrotor.Business.Fenrotor.SolmeTec.SalesPaymentController.Instance.ManualPurchase(
                        salesPayment, 
                        so,
                        this.PortalSettings.PortalId);
                }

                // The insert comes after the manual transaction call, so whatever that call set on
                // the payment is stored with it.
                this.salesPaymentController.Insert(salesPayment);

                this.UpdateSalesRegister();

                return this.Ok();
            }
            catch (Exception exc)
            {
                Exceptions.LogException(exc);
                return InternalServerError(exc);
            }
        }

        /// <summary>
        /// Posts a sales order detail with the given sales order detail data.
        /// </summary>
        /// <param name="salesOrderDetailData">The sales order detail data to add to a sales order.</param>
        /// <returns>The data of the added sales order detail.</returns>
        [HttpPost]
        [DnnModuleAuthorize(AccessLevel = SecurityAccessLevel.Edit)]
        [ValidateAntiForgeryToken]
        [SupportedModules("Fenrotor.Dnn.SolmeTec")]
        [ActionName("SalesOrderDetail")]
        public IHttpActionResult PostSalesOrderDetail(SalesOrderDetailData salesOrderDetailData)
        {
            try
            {
                // The order id is required before any lookup, because the line has to be attached
                // to an existing order.
                if (!salesOrderDetailData.SalesOrderID.HasValue)
                {
                    this.ModelState.AddModelError(Constants.MODEL_ERROR_DEFAULT, Localization.GetString("InvalidSalesOrder", Constants.LOCAL_RESOURCE_FILE));
                    return this.BadRequest(this.ModelState);
                }

                // Look up sales order based on sales order detail data
                SalesOrder so = this.salesOrderController.GetSalesOrder(salesOrderDetailData.SalesOrderID.Value);

                // A missing order or one from another portal gives the lookup error as a 400.
                if (so == null || so.PortalID != this.PortalSettings.PortalId)
                {
                    this.ModelState.AddModelError(Constants.MODEL_ERROR_DEFAULT, Localization.GetString("SalesOrderLookupError", Constants.LOCAL_RESOURCE_FILE));
                    return this.BadRequest(this.ModelState);
                }

                // The posted data is turned into a detliel entity first. Its quantity, booking
                // dates and form result feed the add call below.
                SalesOrderDetail sod = salesOrderDetailData.ToSalesOrderDetail();
                // Only an active variant can be sold. An inactive or unknown variant ends in a
                // bare 400 in the else branch.
                ProductVariant productVariant = productVariantController.GetActiveProductVariant(salesOrderDetailData.ProductVariantID);

                if (productVariant != null)
                {
                    // Files uploaded through a dynamic form are gathered into a per-portal
                    // temporary gallery folder under the site root.
                    string storedGalleryIdentifier = System.Web.Hosting.HostingEnvironment.MapPath(Constants.GALLERIES_FOLDER_TEMP) + "/" + this.PortalSettings.PortalId.ToString() + "/";

                    if (sod.DynamicFormResult != null)
                    {
                        // A submitted form result is collected into that folder. Without one, the
                        // line starts from the initial result of the product's form.
                        sod.DynamicFormResult = DynamicForm.CollectDynamicFormResult(sod.DynamicFormResult, true, storedGalleryIdentifier);
                    }
                    else
                    {
                        DynamicFormCode dynamicFormCode = new DynamicFormCode(productVariant.DynamicFormCode);

                        // When the variant's form code has type Local, the product's form code is
                        // used instead of the variant's.
                        if (dynamicFormCode.Type == CodeType.Local)
                        {
                            dynamicFormCode = new DynamicFormCode(productVariant.Product.DynamicFormCode);
                        }

                        if (dynamicFormCode.DynamicForm != null)
                        {
                            // A line gets an initial result only when a form is defined. Otherwise
                            // DynamicFormResult stays null.
                            sod.DynamicFormResult = dynamicFormCode.DynamicForm.InitialDynamicFormResult();
                        }
                    }

                    SalesOrderSet salesOrderSet = new SalesOrderSet(so);
                    // A line without a product part id is validated as a product; with one, it is
                    // validated as a part.
                    bool isProduct = !sod.ProductPartID.HasValue;

                    // Validation runs with no user and with the set's parent order. Any messages
                    // are joined with commas into a 400.
                    List<ValidationResult> validationResults = this.salesOrderDetailController.Validate(sod, salesOrderSet.SalesOrder, null, this.Request.GetUserHostAddress(), this.PortalSettings.PortalId, isProduct);
                    if (validationResults.Count > 0)
                    {
                        return this.BadRequest(string.Join(",", validationResults.Select<ValidationResult, string>(vr => vr.Message).ToArray()));
                    }

                    // Parent Sales Order Detail
                    SalesOrderDetail parentSod = null;

                    if (salesOrderDetailData.ParentSalesOrderDetailID.HasValue)
                    {
                        // The optional parent line lets the new line be added beneath an existing
                        // one.
                        parentSod = this.salesOrderDetailController.GetSalesOrderDetail(salesOrderDetailData.ParentSalesOrderDetailID.Value);
                    }

                    // Related Product Part
                    ProductPart productPart = null;

                    if (salesOrderDetailData.ProductPartID.HasValue)
                    {
                        // An unknown or inactive part leaves productPart null, and the add call
                        // receives null.
                        productPart = this.productPartController.GetActiveProductPart(salesOrderDetailData.ProductPartID.Value);
                    }

                    // Add
                    sod = cartController.AddProductToCart(
                        this.PortalSettings.PortalId,
                        productVariant,
                        productPart,
                        sod.Quantity,
                        sod.BookingStartDate,
                        sod.BookingStopDate,
                        sod.DynamicFormResult,
                        null,
                        this.Request.GetUserHostAddress(),
                        salesOrderSet,
                        parentSod,
                        false)
                        .Where<SalesOrderDetail>(sodt => !sodt.ParentSalesOrderDetailID.HasValue)
                        .FirstOrDefault();

                    // The register is refreshed before the response is chosen. The add may return
                    // several lines; the first one without a parent is the one reported.
                    this.UpdateSalesRegister();

                    // The mapped top-level line is returned with 200. If no top-level line came
                    // back, the answer is 204 with no body.
                    if (sod != null)
                        return this.Ok(new SalesOrderDetailData().MapSalesOrderDetail(sod));
                    else
                        return this.StatusCode(HttpStatusCode.NoContent);
                }
                else
                {
                    return this.BadRequest();
                }                
            }
            catch (Exception exc)
            {
                Exceptions.LogException(exc);
                return InternalServerError(exc);
            }
        }
        
        /// <summary>
        /// Puts a sales order set with the given sales order set data.
        /// </summary>
        /// <param name="salesOrderSetData">The sales order set data to look up against, i.e. the identifier of a sales order (optional).</param>
        /// <returns>The updated model for the sales order set.</returns>
        [HttpPut]
        [DnnModuleAuthorize(AccessLevel = SecurityAccessLevel.Edit)]
        [ValidateAntiForgeryToken]
        [SupportedModules("Fenrotor.Dnn.SolmeTec")]
        [ActionName("SalesOrderSet")]
        public IHttpActionResult PutSalesOrderSet(SalesOrderSetData salesOrderSetData)
        {
            try
            {
                // Look up sales order based on sales order set data
                SalesOrder so = this.salesOrderController.GetSalesOrder(salesOrderSetData.SalesOrderGUID);
                // The set is built before the null and portal check, then edited in memory by each
                // requested operation.
                SalesOrderSet salesOrderSet = new SalesOrderSet(so);

                if (so == null || so.PortalID != this.PortalSettings.PortalId)
                {
                    this.ModelState.AddModelError(Constants.MODEL_ERROR_DEFAULT, Localization.GetString("SalesOrderLookupError", Constants.LOCAL_RESOURCE_FILE));
                    return this.BadRequest(this.ModelState);
                }

                // Look up user based on user data
                UserInfo user = null;

                // The current customer prices the recalculation unless the contact operation below
                // replaces it.
                if (so.UserID.HasValue)
                {
                    user = new UserController().GetUser(this.PortalSettings.PortalId, so.UserID.Value);
                }

                // Sales payment(s)
                List<SalesPayment> existingSalesPayments = this.salesPaymentController.GetSalesPaymentsBySalesOrder(so.SalesOrderID).ToList();

                // Each operation is tested on its own, so one request can change contact, billing,
                // shipping and notes together before a single recalculation and save.
                if (salesOrderSetData.Operation.Contains(Constants.OPERATION_CHANGE_CONTACT))
                {
                    if (salesOrderSetData.UserID.HasValue)
                    {
                        // An id that matches no user stops the request with an error, and nothing
                        // is saved because Update has not run yet.
                        user = new UserController().GetUser(this.PortalSettings.PortalId, salesOrderSetData.UserID.Value);

                        if (user == null)
                        {
                            this.ModelState.AddModelError(Constants.MODEL_ERROR_DEFAULT, Localization.GetString("SalesOrderUserLookupError", Constants.LOCAL_RESOURCE_FILE));
                            return this.BadRequest(this.ModelState);
                        }

                        salesOrderSet.UserID = user.UserID;
                    }
                    else
                    {
                        // Omitting the user id with a contact change turns the order back into an
                        // anonymous walk-in sale.
                        salesOrderSet.UserID = null;
                    }
                }

                // Operation to change billing location?
                if (salesOrderSetData.Operation.Contains(Constants.OPERATION_CHANGE_BILLING))
                {
                    // The country must exist. Any early 400 from here on returns before Update, so
                    // earlier in-memory changes are discarded.
                    if (Country.GetCountryByIsoAlpha2Code(salesOrderSetData.BillingCountryCode) == null)
                    {
                        return this.BadRequest();
                    }

                    // The country code is stored upper-cased, and the subdivision check compares
                    // against this stored value.
                    salesOrderSet.BillingCountryCode = salesOrderSetData.BillingCountryCode.ToUpper();

                    if (string.IsNullOrEmpty(salesOrderSetData.BillingSubdivisionCode))
                    {
                        // An empty subdivision clears the stored one instead of keeping the old
                        // value.
                        salesOrderSet.BillingSubdivisionCode = null;
                    }
                    else
                    {
                        Subdivision subdivision = Subdivision.GetSubdivisionByIsoCode(salesOrderSetData.BillingSubdivisionCode);

                        // A subdivision is accepted only if it exists and belongs to the newly set
                        // billing country. A subdivision of another country gives a 400.
                        if (subdivision != null && subdivision.CountryIsoAlpha2Code == salesOrderSet.BillingCountryCode)
                        {
                            salesOrderSet.BillingSubdivisionCode = salesOrderSetData.BillingSubdivisionCode.ToUpper();
                        }
                        else
                        {
                            return this.BadRequest();
                        }
                    }

                    salesOrderSet.BillingCity = salesOrderSetData.BillingCity;
                    salesOrderSet.BillingCompany = salesOrderSetData.BillingCompany;
                    salesOrderSet.BillingEmail = salesOrderSetData.BillingEmail;
                    salesOrderSet.BillingFirstName = salesOrderSetData.BillingFirstName;
                    salesOrderSet.BillingLastName = salesOrderSetData.BillingLastName;
                    salesOrderSet.BillingPhone = salesOrderSetData.BillingPhone;             
                    // A null postal code becomes "". Any other value is trimmed and upper-cased;
                    // the other billing fields are copied exactly as sent.
                    salesOrderSet.BillingPostalCode = salesOrderSetData.BillingPostalCode == null ? "" : salesOrderSetData.BillingPostalCode.Trim().ToUpper();
                    salesOrderSet.BillingStreet = salesOrderSetData.BillingStreet;
                    salesOrderSet.BillingUnit = salesOrderSetData.BillingUnit;
                    salesOrderSet.BillingDistrict = salesOrderSetData.BillingDistrict;
                    salesOrderSet.BusinessTaxNumber = salesOrderSetData.BusinessTaxNumber;
                }

                // Operation to change shipping location?
                if (salesOrderSetData.Operation.Contains(Constants.OPERATION_CHANGE_SHIPPING))
                {
                    // Shipping follows the same rules as billing: the country must exist, the
                    // subdivision must belong to it, and the postal code is normalized.
                    if (Country.GetCountryByIsoAlpha2Code(salesOrderSetData.ShippingCountryCode) == null)
                    {
                        return this.BadRequest();
                    }

                    salesOrderSet.ShippingCountryCode = salesOrderSetData.ShippingCountryCode.ToUpper();

                    if (string.IsNullOrEmpty(salesOrderSetData.ShippingSubdivisionCode))
                    {
                        salesOrderSet.ShippingSubdivisionCode = null;
                    }
                    else
                    {
                        Subdivision subdivision = Subdivision.GetSubdivisionByIsoCode(salesOrderSetData.ShippingSubdivisionCode);

                        // The shipping subdivision is matched against the upper-cased shipping
                        // country set just above.
                        if (subdivision != null && subdivision.CountryIsoAlpha2Code == salesOrderSet.ShippingCountryCode)
                        {
                            salesOrderSet.ShippingSubdivisionCode = salesOrderSetData.ShippingSubdivisionCode.ToUpper();
                        }
                        else
                        {
                            return this.BadRequest();
                        }
                    }

                    salesOrderSet.ShippingCity = salesOrderSetData.ShippingCity;
                    salesOrderSet.ShippingCompany = salesOrderSetData.ShippingCompany;
                    salesOrderSet.ShippingEmail = salesOrderSetData.ShippingEmail;
                    salesOrderSet.ShippingFirstName = salesOrderSetData.ShippingFirstName;
                    salesOrderSet.ShippingLastName = salesOrderSetData.ShippingLastName;
                    salesOrderSet.ShippingPhone = salesOrderSetData.ShippingPhone;
                    // A null shipping postal code becomes "", and other values are trimmed and
                    // upper-cased, as on the billing side.
                    salesOrderSet.ShippingPostalCode = salesOrderSetData.ShippingPostalCode == null ? "" : salesOrderSetData.ShippingPostalCode.Trim().ToUpper();
                    salesOrderSet.ShippingStreet = salesOrderSetData.ShippingStreet;
                    salesOrderSet.ShippingUnit = salesOrderSetData.ShippingUnit;
                    salesOrderSet.ShippingDistrict = salesOrderSetData.ShippingDistrict;
                }
               
                // Operation to change admin notes?
                if (salesOrderSetData.Operation.Contains(Constants.OPERATION_CHANGE_ADMIN_NOTES))
                {
                    // Notes are replaced as sent, including with null.
                    salesOrderSet.AdminNotes = salesOrderSetData.AdminNotes;
                }

                // Recalculate sales order
                Fenrotor.Business.Fenrotor.SolmeTec.CartController.Instance.CalculateSalesOrder(salesOrderSet, existingSalesPayments, user, this.Request.GetUserHostAddress(), this.PortalSettings.PortalId);

                // Update sales order                
                this.salesOrderController.Update(salesOrderSet.SalesOrder);

                
                // Placing the order runs only after the set has been recalculated and stored. The
                // recalculation uses the stored payments read earlier.
                if (salesOrderSetData.Operation.Contains(Constants.OPERATION_PLACE_ORDER)) {

                    // The register payment is the first stored payment that is neither a voucher
                    // nor a refund, taken from the list read before processing.
                    SalesPayment registerPayment = existingSalesPayments.Where(p => p.PaymentMethod != (int)PaymentMethodType.Voucher &&  p.PaymentMethod != (int)PaymentMethodType.Refund).FirstOrDefault();

                    // When the controller does not accept the register payment, all fulfilment
                    // below is skipped, yet the request still ends with a refresh and a 204.
                    if (Fenrotor.Business.Fenrotor.SolmeTec.CartController.Instance.ProcessRegisterPayment(salesOrderSet))
                    {
                        bool saveUserPaymentCard = false;

                        
                        // A saved card is also needed when any line's variant has an active
                        // required product with a defer date or a positive defer interval. For
                        // example, one such line with a deferred interval of 30 sets the flag, and
                        // the loop stops at that line.
                        RequiredProductController requiredProductController = new RequiredProductController();                        
                        foreach (SalesOrderDetail sod in salesOrderSet.SalesOrderDetails)
                        {
                            if (requiredProductController.GetCachedActiveRequiredProductsByProductVariant(salesOrderSet.PortalID, sod.ProductVariantID).Where(rp => rp.DeferDate.HasValue || rp.DeferInterval > 0).Any())
                            {
                                saveUserPaymentCard = true;
                                break;
                            }
                        }

                        // save the user's credit card, if they have chosen to, or if there is a subscription active
                        // (a walk-in order with no customer has no one to save it for or to bill a repeat to)
                        if (salesOrderSet.UserID.HasValue && (salesOrderSetData.SaveUserPayment || saveUserPaymentCard || salesOrderSet.HasRecurringProduct))
                        {
                            
                            // Cards are saved and repeat orders created only for orders with a
                            // customer. The trigger is the client's choice, a deferred required
                            // product, or a recurring product.
                            UserPaymentController userPaymentController = new UserPaymentController();

                            // get the user payment from the session
                            UserPayment userPayment = (UserPayment)SessionStore.GetValue(Constants.USER_PAYMENT + this.PortalSettings.PortalId);

                            if (userPayment != null && userPayment.UserPaymentID == 0)
                            {
                                // The saved card takes the order's portal, customer and billing
                                // details, with fresh UTC dates.
                                userPayment.PortalID = this.PortalSettings.PortalId;
                                userPayment.UserID = salesOrderSet.UserID.Value;
                                
                                userPayment.FirstName = salesOrderSet.BillingFirstName;
                                userPayment.LastName = salesOrderSet.BillingLastName;
                                userPayment.Company = salesOrderSet.BillingCompany;
                                userPayment.CountryCode = salesOrderSet.BillingCountryCode;
                                userPayment.SubdivisionCode = salesOrderSet.BillingSubdivisionCode;
                                userPayment.Street = salesOrderSet.BillingStreet;
                                userPayment.Unit = salesOrderSet.BillingUnit;
                                userPayment.District = salesOrderSet.BillingDistrict;
                                userPayment.City = salesOrderSet.BillingCity;
                                userPayment.PostalCode = salesOrderSet.BillingPostalCode;
                                userPayment.Phone = salesOrderSet.BillingPhone;
                                userPayment.Email = salesOrderSet.BillingEmail;
                                userPayment.BusinessTaxNumber = salesOrderSet.BusinessTaxNumber;
                                userPayment.UpdateDate = DateTime.UtcNow;
                                userPayment.CreateDate = DateTime.UtcNow;

                                // Add payment gateway transaction access information?
                                if (registerPayment != null)
                                {
                                    // Gateway profile, payment number and hint from the register
                                    // payment are copied only when non-empty, so existing values
                                    // are not blanked.
                                    if (!string.IsNullOrEmpty(registerPayment.PaymentGatewayProfileNumber))
                                    {
                                        userPayment.ProfileNumber = registerPayment.PaymentGatewayProfileNumber;
                                    }

                                    if (!string.IsNullOrEmpty(registerPayment.PaymentGatewayPaymentNumber))
                                    {
                                        userPayment.PaymentNumber = registerPayment.PaymentGatewayPaymentNumber;
                                    }

                                    if (!string.IsNullOrEmpty(registerPayment.PaymentGatewayPaymentHint))
                                    {
                                        userPayment.PaymentHint = registerPayment.PaymentGatewayPaymentHint;
                                    }

                                    // Create payment profile if we have the ability to
                                    if (registerPayment.PaymentMethod == (int)PaymentMethodType.CreditCard &&
                                        StorefrontContext.Current.Configuration.PaymentMethodsCreditCardTokenActive &&
                                            registerPayment.PaymentGateway != "Fenrotor.Payment.Braintree" &&
                                            registerPayment.PaymentGateway != "Fenrotor.Payment.PayFabric" &&
                                            registerPayment.PaymentGateway != "Fenrotor.Payment.SysPay" &&
                                            registerPayment.PaymentGateway != "Fenrotor.Payment.EMS" &&
                                            registerPayment.PaymentGateway != "Fenrotor.Payment.PayFast")
                                    {
                                        // Tokenized Credit Card

                                        try
                                        {
                                            // Tokenization runs for card payments when tokens are
                                            // enabled and the gateway is none of the excluded
                                            // ones. On success the raw card fields are cleared and
                                            // the gateway's references kept. On failure the error
                                            // is logged and saving goes on with the fields as they
                                            // were.
                                            UserPaymentController.Instance.CreatePayment(
                                                userPayment,
                                                this.PortalSettings.PortalId);

                                            userPayment.CreditCardNumber = null;
                                            userPayment.CreditCardHint = null;
                                            userPayment.CreditCardCvv = null;

                                            userPayment.PaymentNumber = userPayment.PaymentGatewayPaymentNumber;
                                            userPayment.ProfileNumber = userPayment.PaymentGatewayProfileNumber;
                                            userPayment.PaymentHint = userPayment.PaymentGatewayPaymentHint;
                                        }
                                        catch (Exception exc)
                                        {
                                            Exceptions.LogException(exc);
                                        }
                                    }            
                                }

                                // A matching stored card is reused instead of inserted, so paying
                                // twice with the same card does not create duplicates.
                                UserPayment existingUserPayment = userPaymentController.FindMatchingUserPayment(userPayment);

                                if (existingUserPayment == null)
                                {
                                    // The CVV is dropped before insert unless the storefront is
                                    // set to store card verification values.
                                    if (!StorefrontContext.Current.Configuration.SecurityStoreCreditCardVerification)
                                    {
                                        userPayment.CreditCardCvv = null;
                                    }
                                    userPaymentController.Insert(userPayment);
                                }
                                else
                                {
                                    userPayment = existingUserPayment;
                                }
                            }

                            // A recurring order is created whenever this customer branch runs,
                            // with the new, the matched or the session card.
                            RecurringSalesOrderController rsoc = new RecurringSalesOrderController();
                             rsoc.CreateRecurringSalesOrder(salesOrderSet, userPayment, this.PortalSettings.PortalId);
                        }

                        // Requery payments
                        existingSalesPayments = new SalesPaymentController().GetSalesPaymentsBySalesOrder(salesOrderSet.SalesOrder.SalesOrderID).ToList();

                        // Place order action fulfillment?
                        if (StorefrontContext.Current.Configuration.CheckoutRunPlaceOrderActionRule)
                        {
                            // Payments were re-read just above, so the order-level action sees any
                            // payment written during processing.
                            salesOrderController.PlaceOrderAction(
                                salesOrderSet,
                                existingSalesPayments,
                                user,
                                this.Request.GetUserHostAddress(),
                                this.PortalSettings.PortalId);

                            ProductVariantController productVariantController = new ProductVariantController();
                           
                            foreach (SalesOrderDetail sod in salesOrderSet.SalesOrderDetails)
                            {
                                ProductVariant productVariant = productVariantController.GetCachedProductVariant(salesOrderSet.PortalID, sod.ProductVariantID);

                                // Variant actions run once per unit. A line with quantity 3
                                // triggers PlaceOrderAction three times.
                                for (int i = 0; i < sod.Quantity; i++)
                                {
                                    productVariantController.PlaceOrderAction(
                                        sod,
                                        sod.SalesOrder,
                                        existingSalesPayments,
                                        productVariant,
                                        user,
                                        this.Request.GetUserHostAddress(),
                                        this.PortalSettings.PortalId);
                                }
                            }

                            if (user != null)
                            {
                                // Clears the customer's cached user data so later reads reload
                                // what the order actions may have changed.
                                DataCache.ClearUserCache(salesOrderSet.PortalID, user.Username);
                            }
                        }

                        // Rewards Point action Allocation?
                        if (StorefrontContext.Current.Configuration.RewardsPointActive &&
                            StorefrontContext.Current.Configuration.RewardsPointRewardOrderActive &&
                            StorefrontContext.Current.Configuration.RewardsPointRewardOrderDelay == 0)
                        {
                            // Points are rewarded at once only when both rewards settings are on,
                            // no delay is configured, and the order is complete or its payment
                            // approved.
                            if (salesOrderSet.Status == (int)SalesOrderStatusType.Complete ||
                                salesOrderSet.SalesPaymentStatus == (int)SalesOrderPaymentStatusType.Approved)
                                {
                                    (new RewardsPointController()).RewardPoints(
                                        salesOrderSet,
                                        this.PortalSettings.PortalId);
                                }
                        }

                        // Right allocation?
                        if (salesOrderSet.Status == (int)SalesOrderStatusType.Complete ||
                            salesOrderSet.SalesPaymentStatus == (int)SalesOrderPaymentStatusType.Approved)
                        {
                            // Rights, vouchers and funds are all issued only for a complete order
                            // or an approved payment.
                            List<Right> rights = new List<Right>();
                            RightController rightController = new RightController();                            

                            foreach (SalesOrderDetail sod in salesOrderSet.SalesOrderDetails) // Get rights for each line item
                            {
                                ProductVariant productVariant = new ProductVariantController().GetCachedProductVariant(salesOrderSet.PortalID, sod.ProductVariantID);

                                if (productVariant.RightDefinitionID.HasValue)
                                {
                                    // Loop through appropriate rights using product variant right definition
                                    List<Right> unassignedRights = rightController.GetUnassignedRights(productVariant.RightDefinitionID.Value).OrderBy(r => r.CreateDate).Take(sod.Quantity).ToList();

                                    // A line is all or nothing. With quantity 3 and only 2 rights
                                    // free, the shortage is logged and none are assigned for that
                                    // line.
                                    if (unassignedRights.Count < sod.Quantity)
                                    {
                                        Exceptions.LogException(new InvalidOperationException("PartialRightError"));
                                    }
                                    else
                                    {
                                        // Assign each right to user & sales order detail
                                        for (int i = 0; i < sod.Quantity; i++)
                                        {
                                            // Each right is tied to the customer (null for an
                                            // anonymous sale), the issue time and the line, and is
                                            // saved one by one.
                                            unassignedRights[i].AssignedUserID = salesOrderSet.UserID;                                            
                                            unassignedRights[i].IssueDate = DateTime.UtcNow;
                                            unassignedRights[i].UpdateDate = DateTime.UtcNow;
                                            unassignedRights[i].SalesOrderDetailID = sod.SalesOrderDetailID;

                                            rightController.Update(unassignedRights[i]);
                                        }

                                        rights.AddRange(unassignedRights);
                                    }
                                }                                
                            }

                            // Send right receipt emails
                            try
                            {
                                // Right receipt emails are grouped per order in the set. Mail
                                // errors are logged without failing the placed order.
                                if (rights.Count > 0 &&
                                    StorefrontContext.Current.Configuration.CommunicationRightReceiptEmailActive)
                                {
                                    foreach (SalesOrder setSalesOrder in salesOrderSet.SalesOrders)
                                    {
                                        // The filter follows each right's SalesOrderDetail
                                        // navigation to match the order, skipping rights whose
                                        // detail is not loaded.
                                        List<Right> sor = rights.Where(r => r.SalesOrderDetail != null && r.SalesOrderDetail.SalesOrderID == setSalesOrder.SalesOrderID).ToList();
                                        
                                        if (sor.Count > 0)
                                        {
                                            string fromEmail = "", toEmail = "", bccEmail = "", subject = "", textBody = "", htmlBody = "";

                                            new CommunicationController().CreateRightReceiptEmail(setSalesOrder, sor, user,
                                                this.PortalSettings.PortalId, ref fromEmail, ref toEmail,
                                                ref bccEmail, ref subject, ref textBody, ref htmlBody);

                                            if (string.IsNullOrEmpty(htmlBody.Trim()))
                                                Mail.SendMail(fromEmail, toEmail, bccEmail, subject, textBody, "", "", "", "", "", "");
                                            else
                                                Mail.SendMail(fromEmail, toEmail, bccEmail, subject, htmlBody, "", "Text", "", "", "", "");
                                        }
                                    }
                                }
                            }
                            catch (Exception exc)
                            {
                                Exceptions.LogException(exc);
                            }

                            // Voucher allocation?
                            List<Voucher> vouchers = new List<Voucher>();
                            // One voucher is issued per unit of each line whose variant has a
                            // voucher definition.
                            VoucherController voucherController = new VoucherController();
                            VoucherHistoryController voucherHistoryController = new VoucherHistoryController();

                            // Issue vouchers (1 row per line item per product variant quantity)
                            foreach (SalesOrderDetail sod in salesOrderSet.SalesOrderDetails)
                            {
                                ProductVariant productVariant = new ProductVariantController().GetCachedProductVariant(salesOrderSet.PortalID, sod.ProductVariantID);

                                if (productVariant.VoucherDefinitionID.HasValue)
                                {
                                    VoucherDefinition voucherDefinition = new VoucherDefinitionController().GetVoucherDefinition(productVariant.VoucherDefinitionID.Value);

                                    for (int i = 0; i < sod.Quantity; i++)
                                    {
                                        Voucher voucher = new Voucher();
                                        
                                        // Config from voucher definition
                                        voucher.VoucherDefinitionID = voucherDefinition.VoucherDefinitionID;
                                        voucher.Amount = voucherDefinition.Amount;
                                        voucher.Status = (int)VoucherStatusType.Active;

                                        // Relations
                                        voucher.AssignedUserID = salesOrderSet.UserID;                                            

                                        // Config
                                        voucher.Deleted = false;
                                        voucher.AdminNotes = null;

                                        // System
                                        voucher.PortalID = this.PortalSettings.PortalId;
                                        voucher.UpdateDate = DateTime.UtcNow;
                                        // Each code comes from a new GUID written in base 32, cut
                                        // to 16 characters and upper-cased. Only its encrypted
                                        // form is stored.
                                        voucher.Code = StringCrypt.Encrypt(StringConvert.ToBase32String(System.Guid.NewGuid().ToByteArray()).Substring(0, 16).ToUpper(), StorefrontContext.Current.Configuration.DecryptedSecurityEncryptionKey);
                                        voucher.InitialAmount = voucherDefinition.Amount;
                                        voucher.IssueDate = DateTime.UtcNow;
                                        voucher.CreateDate = DateTime.UtcNow;
                                        voucher.SalesOrderDetailID = sod.SalesOrderDetailID;
                                                                                
                                        // The history row is written after Insert and takes
                                        // voucher.VoucherID from the inserted voucher.
                                        voucherController.Insert(voucher);

                                        VoucherHistory voucherHistory = new VoucherHistory();
                                        voucherHistory.AmountAdjustment = voucher.Amount;
                                        voucherHistory.CreateDate = DateTime.UtcNow;
                                        voucherHistory.HistoryDate = DateTime.UtcNow;
                                        voucherHistory.Operation = (int)VoucherOperationType.Issue;
                                        voucherHistory.UpdateDate = DateTime.UtcNow;
                                        voucherHistory.VoucherID = voucher.VoucherID;
                                        voucherHistory.SalesOrderID = sod.SalesOrderID;

                                        voucherHistoryController.Insert(voucherHistory);


                                        // The promotion amount is computed for the issued voucher
                                        // before it is collected for the receipt email.
                                        voucherController.CalculateVoucherPromotion(voucher, this.PortalSettings.PortalId, user, this.Request.GetUserHostAddress());

                                        vouchers.Add(voucher);
                                    }
                                }
                            }

                            // Send voucher receipt emails
                            try
                            {
                                if (vouchers.Count > 0 &&
                                    StorefrontContext.Current.Configuration.CommunicationVoucherReceiptEmailActive)
                                {
                                    foreach (SalesOrder setSalesOrder in salesOrderSet.SalesOrders)
                                    {
                                        // Vouchers are grouped per order in the set through their
                                        // line's SalesOrderID. Mail errors are logged and ignored
                                        // as with rights.
                                        List<Voucher> sor = vouchers.Where(v => v.SalesOrderDetail.SalesOrderID == setSalesOrder.SalesOrderID).ToList();

                                        if (sor.Count > 0)
                                        {
                                            string fromEmail = "", toEmail = "", bccEmail = "", subject = "", textBody = "", htmlBody = "";

                                            new CommunicationController().CreateVoucherReceiptEmail(setSalesOrder, sor, user,
                                                this.PortalSettings.PortalId, ref fromEmail, ref toEmail,
                                                ref bccEmail, ref subject, ref textBody, ref htmlBody);

                                            if (string.IsNullOrEmpty(htmlBody.Trim()))
                                                Mail.SendMail(fromEmail, toEmail, bccEmail, subject, textBody, "", "", "", "", "", "");
                                            else
                                                Mail.SendMail(fromEmail, toEmail, bccEmail, subject, htmlBody, "", "Text", "", "", "", "");
                                        }
                                    }
                                }
                            }
                            catch (Exception exc)
                            {
                                Exceptions.LogException(exc);
                            }

                            // Fund allocation?
                            FundController fundController = new FundController();
                            // Funds go only to lines whose variant issues funds, and only when the
                            // order has a customer.
                            FundHistoryController fundHistoryController = new FundHistoryController();

                            // Add or update funds applicable to line item(s)
                            foreach (SalesOrderDetail sod in salesOrderSet.SalesOrderDetails)
                            {
                                ProductVariant productVariant = new ProductVariantController().GetCachedProductVariant(salesOrderSet.PortalID, sod.ProductVariantID);

                                // A fund is the customer's: a walk-in order with no customer issues none
                                if (productVariant.IssueFund && salesOrderSet.UserID.HasValue)
                                {
                                    // The customer's first active fund is topped up. If there is
                                    // none, a new active fund starts at the line amount.
                                    Fund f = fundController.GetActiveFundsByPortalUser(this.PortalSettings.PortalId, salesOrderSet.UserID.Value).FirstOrDefault();

                                    if (f == null) // Insert new fund
                                    {
                                        f = new Fund();
                                        f.Amount = sod.Amount;
                                        f.CreateDate = DateTime.UtcNow;
                                        f.Deleted = false;
                                        f.PortalID = this.PortalSettings.PortalId;
                                        f.Status = (int)FundStatusType.Active;
                                        f.UpdateDate = DateTime.UtcNow;
                                        f.UserID = salesOrderSet.UserID.Value;

                                        fundController.Insert(f);
                                    }
                                    else // Update existing
                                    {
                                        // For example, an existing balance of 20 plus a line
                                        // amount of 15 leaves the fund at 35.
                                        f.Amount = f.Amount + sod.Amount;
                                        f.UpdateDate = System.DateTime.UtcNow;

                                        fundController.Update(f);
                                    }

                                    FundHistory fundHistory = new FundHistory();
                                    // Each line adds one issue history row linking the fund, order
                                    // and line with the line amount.
                                    fundHistory.AmountAdjustment = sod.Amount;
                                    fundHistory.CreateDate = DateTime.UtcNow;
                                    fundHistory.HistoryDate = DateTime.UtcNow;
                                    fundHistory.Operation = (int)FundOperationType.Issue;
                                    fundHistory.UpdateDate = DateTime.UtcNow;
                                    fundHistory.FundID = f.FundID;
                                    fundHistory.SalesOrderID = sod.SalesOrderID;
                                    fundHistory.SalesOrderDetailID = sod.SalesOrderDetailID;

                                    fundHistoryController.Insert(fundHistory);
                                }
                            }
                        }

                        // Commit tax?
                        if (salesOrderSet.Status == (int)SalesOrderStatusType.Complete)
                        {
                            // Tax is committed only for Complete status; an approved payment alone
                            // does not commit it.
                            new TaxClassController().CommitTax(salesOrderSet, this.PortalSettings.PortalId); 
                        }

                        // Send sales order alert emails
                        try
                        {
                            // One alert email per order in the set, built with the re-read
                            // payments and sent with the blind copy. Failures are logged only.
                            if (StorefrontContext.Current.Configuration.CommunicationSalesOrderAlertEmailActive)
                            {
                                foreach (SalesOrder setSalesOrder in salesOrderSet.SalesOrders)
                                {
                                    string fromEmail = "", toEmail = "", bccEmail = "", subject = "", textBody = "", htmlBody = "";

                                    new CommunicationController().CreateSalesOrderAlertEmail(setSalesOrder, existingSalesPayments, user,
                                        this.PortalSettings.PortalId, ref fromEmail, ref toEmail,
                                        ref bccEmail, ref subject, ref textBody, ref htmlBody);

                                    if (string.IsNullOrEmpty(htmlBody.Trim()))
                                        Mail.SendMail(fromEmail, toEmail, bccEmail, subject, textBody, "", "", "", "", "", "");
                                    else
                                        Mail.SendMail(fromEmail, toEmail, bccEmail, subject, htmlBody, "", "Text", "", "", "", "");
                                }
                            }
                        }
                        catch (Exception exc)
                        {
                            Exceptions.LogException(exc);
                        }
                    }
                }

                // Runs whether or not an order was placed, so the register timestamp moves with
                // every successful set change.
                this.UpdateSalesRegister();

                return this.StatusCode(HttpStatusCode.NoContent);
            }
            catch (Exception exc)
            {
                Exceptions.LogException(exc);
                // Unlike the other actions, a failure here is logged and answered with a localized
                // 400 instead of a 500.
                return this.BadRequest(Localization.GetString("RecalculateOrderError", Constants.LOCAL_RESOURCE_FILE));
            }
        }

        
        /// <summary>
        /// Posts a user with the given user data.
        /// </summary>
        /// <param name="userData">The user data to look up against, i.e. the email and subscriber status.</param>
        /// <returns>The model for an user.</returns>
        [HttpPost]
        [DnnModuleAuthorize(AccessLevel = SecurityAccessLevel.Edit)]
        [SupportedModules("Fenrotor.Dnn.SolmeTec")]
        [ActionName("User")]
        public IHttpActionResult PostUser(UserData userData)
        {
            try
            {
                // A taken username stops creation with a localized 400.
                UserInfo user = UserController.GetUserByName(this.PortalSettings.PortalId, userData.Username);

                if (user != null)
                {
                    return this.BadRequest(Localization.GetString("UsernameAlreadyExistsError", Constants.LOCAL_RESOURCE_FILE));
                }

                // Guest creation failures of type InvalidOperationException return their own
                // message as a 400. Other exceptions reach the outer catch and become a 500.
                try
                {
                    // Create the guest user with random password
                    user = Util.CreateGuestUser(
                        userData.FirstName,
                        userData.LastName,
                        null,
                        null,
                        null,
                        null,
                        null,
                        null,
                        userData.Email,
                        userData.Phone,
                        null,
                        Null.NullInteger,
                        this.PortalSettings,
                        true);

                    // Only a created user is mapped, with profile, and returned. A null result
                    // gives a bare 400.
                    if (user != null)
                    {
                        UserModel userModel = new UserModel().MapUser(user, false).MapUserProfile(user.Profile, false);

                        this.UpdateSalesRegister();

                        return this.Ok<UserModel>(userModel);
                    }
                    else
                    {
                        return this.BadRequest();
                    }
                }
                catch (InvalidOperationException exc)
                {
                    return this.BadRequest(exc.Message);
                }                
            }
            catch (Exception exc)
            {
                Exceptions.LogException(exc);
                return InternalServerError(exc);
            }
        }

        /// <summary>
        /// Posts a voucher with the given voucher data.
        /// </summary>
        /// <param name="voucherData">The voucher data to look up against.</param>
        /// <returns>An action result.</returns>        
        [HttpPost]
        [DnnModuleAuthorize(AccessLevel = SecurityAccessLevel.Edit)]
        [ValidateAntiForgeryToken]
        [SupportedModules("Fenrotor.Dnn.SolmeTec")]
        [ActionName("Voucher")]
        public IHttpActionResult PostVoucher(VoucherData voucherData)
        {
            try
            {
                // An empty code is a bare 400. The order is looked up by GUID, and the current
                // signed-in user prices and validates the voucher.
                if (string.IsNullOrEmpty(voucherData.VoucherCode))
                {
                    return this.BadRequest();
                }

                VoucherController voucherController = new VoucherController();
                UserInfo user = this.UserInfo;

                // Look up sales order based on sales order data
                SalesOrder so = this.salesOrderController.GetSalesOrder(voucherData.SalesOrderGUID);
                SalesOrderSet soSet = new SalesOrderSet(so);

                // The order must belong to the signed-in user as well as the portal. An anonymous
                // walk-in order has a null UserID, never equals it, and is rejected.
                if (so == null || so.PortalID != this.PortalSettings.PortalId || so.UserID != this.UserInfo.UserID)
                {
                    this.ModelState.AddModelError(Constants.MODEL_ERROR_DEFAULT, Localization.GetString("SalesOrderLookupError", Constants.LOCAL_RESOURCE_FILE));
                    return this.BadRequest(this.ModelState);
                }

                // Codes are normalized as in PostSalesPayment: upper-case "G" removed, then
                // upper-cased. Validation failures are joined into one localized message.
                List<ValidationResult> validationResults = voucherController.Validate(voucherData.VoucherCode.Replace("G", "").ToUpper(), soSet, user, this.Request.GetUserHostAddress(), this.PortalSettings.PortalId);

                if (validationResults.Count > 0)
                {
                    return this.BadRequest(string.Join(",", validationResults.Select<ValidationResult, string>(vr => vr.GetLocalizedMessage()).ToArray()));
                }

                string unencryptedVoucherCode = voucherData.VoucherCode.Replace("G", "").ToUpper();
                string encryptedVoucherCode = StringCrypt.Encrypt(unencryptedVoucherCode, StorefrontContext.Current.Configuration.DecryptedSecurityEncryptionKey);

                // The voucher is found by its encrypted code, and its promotion amount is then
                // computed for this user and address.
                Voucher voucher = voucherController.GetVoucherByEncryptedCode(encryptedVoucherCode);

                voucherController.CalculateVoucherPromotion(voucher, this.PortalSettings.PortalId, user, this.Request.GetUserHostAddress());

                List<SalesPayment> salesPayments = Fenrotor.Business.Fenrotor.SolmeTec.CartController.Instance.GetSalesPaymentsFromSession(this.PortalSettings.PortalId);
                
                // A voucher already in the session list is ignored, and the request still answers
                // 204.
                if (!salesPayments.Exists(p => p.VoucherCode == encryptedVoucherCode))
                {
                    decimal upperLimit = 0;

                    if (voucher.VoucherDefinition.PaymentLimitType == (int)PaymentLimitType.SubTotal)
                    {
                        // Here every session payment counts against the limit, whatever its
                        // method. For example, a total of 100 with 40 already in session leaves
                        // 60.
                        upperLimit = soSet.SubTotalAmount - salesPayments.Sum(p => p.Amount);
                    }
                    else // (int)PaymentLimitType.Total
                    {
                        upperLimit = soSet.TotalAmount - salesPayments.Sum(p => p.Amount);
                    }

                    // With nothing left to cover, no payment is added and the request still
                    // answers 204.
                    if (upperLimit > decimal.Zero) // Amt remaining at least a cent to make this viable
                    {
                        SalesPayment salesPayment = new SalesPayment();
                        salesPayment.SalesPaymentGUID = System.Guid.NewGuid();
                        salesPayment.PaymentDate = DateTime.UtcNow;
                        salesPayment.CreateDate = DateTime.UtcNow;
                        salesPayment.UpdateDate = DateTime.UtcNow;
                        // The payment is marked online and kept only in the session list, not
                        // inserted, and no SalesOrderID is set on it.
                        salesPayment.Origin = (int)SalesPaymentOriginType.Online;

                        // Payment amount
                        if (voucher.PromotionAmount.HasValue)
                        {
                            // The promotion amount wins over the face amount when present, and
                            // either is capped at the remaining limit.
                            salesPayment.Amount = voucher.PromotionAmount.Value > upperLimit ? upperLimit : voucher.PromotionAmount.Value;
                        }
                        else
                        {
                            salesPayment.Amount = voucher.Amount > upperLimit ? upperLimit : voucher.Amount;
                        }

                        // Customer billing details
                        salesPayment.FirstName = soSet.BillingFirstName;
                        salesPayment.LastName = soSet.BillingLastName;
                        salesPayment.Company = soSet.BillingCompany;
                        salesPayment.Street = soSet.BillingStreet;
                        salesPayment.Unit = soSet.BillingUnit;
                        salesPayment.District = soSet.BillingDistrict;
                        salesPayment.City = soSet.BillingCity;
                        salesPayment.SubdivisionCode = soSet.BillingSubdivisionCode;
                        salesPayment.PostalCode = soSet.BillingPostalCode;
                        salesPayment.CountryCode = soSet.BillingCountryCode;
                        salesPayment.Phone = soSet.BillingPhone;
                        salesPayment.Email = soSet.BillingEmail;                    

                        // Voucher instruments
                        salesPayment.PaymentMethod = (int)PaymentMethodType.Voucher;
                        salesPayment.PaymentGateway = null;
                        salesPayment.UserHostAddress = this.Request.GetUserHostAddress();

                        // The encrypted code lets the duplicate check above match, and the hint
                        // keeps its last four characters.
                        salesPayment.VoucherCode = encryptedVoucherCode;
                        salesPayment.VoucherHint = unencryptedVoucherCode.Length > 4 ? unencryptedVoucherCode.Substring(unencryptedVoucherCode.Length - 4) : unencryptedVoucherCode;                        
                            
                        salesPayments.Add(salesPayment);

                        // Writing the list back to the session is what makes the voucher visible
                        // to later recalculations that read session payments.
                        Fenrotor.Business.Fenrotor.SolmeTec.CartController.Instance.SetSalesPaymentSession(this.PortalSettings.PortalId, salesPayments);

                        this.UpdateSalesRegister();
                    }
                }

                return this.StatusCode(HttpStatusCode.NoContent);
            }
            catch (Exception exc)
            {
                Exceptions.LogException(exc);
                return InternalServerError(exc);
            }
        }

        /// <summary>
        /// Deletes a sales order detail with the given sales order detail data.
        /// </summary>
        /// <param name="salesOrderDetailData">The sales order detail data to look up against (Required)</param>
        /// <returns>An action result.</returns>
        [HttpDelete]
        [DnnModuleAuthorize(AccessLevel = SecurityAccessLevel.Edit)]
        [ValidateAntiForgeryToken]
        [SupportedModules("Fenrotor.Dnn.SolmeTec")]
        [ActionName("SalesOrderDetail")]
        public IHttpActionResult DeleteSalesOrderDetail(SalesOrderDetailData salesOrderDetailData)
        {
            try
            {                
                // An unknown detail id does nothing and still answers 204.
                SalesOrderDetail salesOrderDetail = this.salesOrderDetailController.GetSalesOrderDetail(salesOrderDetailData.SalesOrderDetailID);
            
                if (salesOrderDetail != null)
                {
                    // The owning order is loaded through the detail and must be in the current
                    // portal before the line is removed.
                    SalesOrder so = this.salesOrderController.GetSalesOrder(salesOrderDetail.SalesOrderID);

                    if (so == null || so.PortalID != this.PortalSettings.PortalId)
                    {
                        this.ModelState.AddModelError(Constants.MODEL_ERROR_DEFAULT, Localization.GetString("SalesOrderLookupError", Constants.LOCAL_RESOURCE_FILE));
                        return this.BadRequest(this.ModelState);
                    }

                    // The line is deleted before the recalculation, so the new totals exclude it.
                    this.salesOrderDetailController.DeleteSalesOrderDetail(salesOrderDetail);

                    UserInfo user = so.UserID.HasValue ? UserController.GetUserById(this.PortalSettings.PortalId, so.UserID.Value) : null;
                    List<SalesPayment> salesPayments = this.salesPaymentController.GetSalesPaymentsBySalesOrder(so.SalesOrderID).ToList();

                    // Recalculates the order alone, not a set, using stored payments and the host
                    // address saved on the order rather than the caller's.
                    Fenrotor.Business.Fenrotor.SolmeTec.CartController.Instance.CalculateAll(so, salesPayments, user, so.UserHostAddress, this.PortalSettings.PortalId);

                    this.salesOrderController.Update(so);

                    this.UpdateSalesRegister();
                }

                return this.StatusCode(HttpStatusCode.NoContent);
            }
            catch (Exception exc)
            {
                Exceptions.LogException(exc);
                return InternalServerError(exc);
            }
        }

        /// <summary>
        /// Deletes a sales payment with the given sales payment data.
        /// </summary>
        /// <param name="salesPaymentData">The sales payment data to look up against (Required)</param>
        /// <returns>An action result.</returns>
        [HttpDelete]
        [DnnModuleAuthorize(AccessLevel = SecurityAccessLevel.View)]
        [ValidateAntiForgeryToken]
        [SupportedModules("Fenrotor.Dnn.SolmeTec")]
        [ActionName("SalesPayment")]
        public IHttpActionResult DeleteSalesPayment(SalesPaymentData salesPaymentData)
        {
            try
            {
                // Only the session payment list is searched, so stored payments from
                // PostSalesPayment are never removed here.
                List<SalesPayment> salesPayments = Fenrotor.Business.Fenrotor.SolmeTec.CartController.Instance.GetSalesPaymentsFromSession(this.PortalSettings.PortalId);
                SalesPayment salesPayment = salesPayments.Where(p => p.SalesPaymentGUID == salesPaymentData.SalesPaymentGUID).FirstOrDefault();

                // A GUID that is not in the list changes nothing and still answers 204.
                if (salesPayment != null)
                {
                    salesPayments.Remove(salesPayment);

                    // The shortened list is written back to the session, and the register
                    // timestamp is refreshed only when a payment was removed.
                    Fenrotor.Business.Fenrotor.SolmeTec.CartController.Instance.SetSalesPaymentSession(this.PortalSettings.PortalId, salesPayments);

                    this.UpdateSalesRegister();
                }
                return this.StatusCode(HttpStatusCode.NoContent);
            }
            catch (Exception exc)
            {
                Exceptions.LogException(exc);
                return InternalServerError(exc);
            }
        }

        /// <summary>
        /// Puts a sales order detail with the given sales order detail data.
        /// </summary>
        /// <param name="salesOrderDetailData">The sales order detail data to look up against (Required)</param>
        /// <returns>An action result.</returns>
        [HttpPut]
        [DnnModuleAuthorize(AccessLevel = SecurityAccessLevel.Edit)]
        [ValidateAntiForgeryToken]
        [SupportedModules("Fenrotor.Dnn.SolmeTec")]
        [ActionName("SalesOrderDetail")]
        public IHttpActionResult PutSalesOrderDetail(SalesOrderDetailData salesOrderDetailData)
        {
            try
            {                
                // An unknown detail id is a 400 with the detail lookup error.
                SalesOrderDetail sod = this.salesOrderDetailController.GetSalesOrderDetail(salesOrderDetailData.SalesOrderDetailID);

                if (sod == null)
                {
                    this.ModelState.AddModelError(Constants.MODEL_ERROR_DEFAULT, Localization.GetString("SalesOrderDetailLookupError", Constants.LOCAL_RESOURCE_FILE));
                    return this.BadRequest(this.ModelState);
                }

                // The owning order is loaded through the detail and must belong to the current
                // portal before the line changes.
                SalesOrder so = this.salesOrderController.GetSalesOrder(sod.SalesOrderID);

                if (so == null || so.PortalID != this.PortalSettings.PortalId)
                {
                    this.ModelState.AddModelError(Constants.MODEL_ERROR_DEFAULT, Localization.GetString("SalesOrderLookupError", Constants.LOCAL_RESOURCE_FILE));
                    return this.BadRequest(this.ModelState);
                }

                SalesOrderSet salesOrderSet = new SalesOrderSet(so);

                UserInfo user = null;

                if (so.UserID.HasValue)
                    user = new UserController().GetUser(this.PortalSettings.PortalId, so.UserID.Value);

                // The order in the set that holds this line is located. If none holds it, nothing
                // is changed, yet the register is refreshed and 204 returned.
                SalesOrder salesOrder = salesOrderSet.SalesOrders.Where(m => m.SalesOrderDetails.Any(sodt => sodt.SalesOrderDetailID == sod.SalesOrderDetailID)).FirstOrDefault();

                if (salesOrder != null)
                {
                    // Update
                    sod.PreviousQuantity = sod.Quantity;
                    // The earlier line saved the old quantity into PreviousQuantity, so the detail
                    // carries both the old and the new quantity.
                    sod.Quantity = salesOrderDetailData.Quantity;
                                    
                    // Dynamic form
                    string storedGalleryIdentifier = System.Web.Hosting.HostingEnvironment.MapPath(Constants.GALLERIES_FOLDER_TEMP) + "/" + this.PortalSettings.PortalId.ToString() + "/";

                    // A non-empty form result is parsed as XML and collected into the temp gallery
                    // folder. Malformed XML throws, and the outer catch answers 500.
                    if (!String.IsNullOrEmpty(salesOrderDetailData.DynamicFormResult))
                    {
                        sod.DynamicFormResult = DynamicForm.CollectDynamicFormResult(XElement.Parse(salesOrderDetailData.DynamicFormResult), true, storedGalleryIdentifier);
                    }

                    // Booking date(s)
                    if (salesOrderDetailData.BookingStartDate.HasValue)
                    {
                        // Booking dates change only when both start and stop are sent; a start
                        // date alone is ignored.
                        if (salesOrderDetailData.BookingStopDate.HasValue)
                        {
                            sod.BookingStartDate = salesOrderDetailData.BookingStartDate;
                            sod.BookingStopDate = salesOrderDetailData.BookingStopDate;                           
                        }                        
                    }

                    bool isProduct = !sod.ProductPartID.HasValue;
                    
                    // Validation uses the customer and the order that holds the line. Failures
                    // come back as a comma-joined 400 before anything is saved.
                    List<ValidationResult> validationResults = this.salesOrderDetailController.Validate(sod, salesOrder, user, this.Request.GetUserHostAddress(), this.PortalSettings.PortalId, isProduct);
                    if (validationResults.Count > 0)
                    {
                        return this.BadRequest(string.Join(",", validationResults.Select<ValidationResult, string>(vr => vr.Message).ToArray()));
                    }
                                        
                    // Replace
                    this.cartController.UpdateSalesOrderDetail(this.PortalSettings.PortalId, sod, user, this.Request.GetUserHostAddress(), false);
                }

                this.UpdateSalesRegister();

                return this.StatusCode(HttpStatusCode.NoContent);
            }
            catch (Exception exc)
            {
                Exceptions.LogException(exc);
                return InternalServerError(exc);
            }
        }

        /// <summary>
        /// Refreshes the update date of the cached instant sales register named by the request cookie.
        /// </summary>
        private void UpdateSalesRegister()
        {
            // Reads the same cookie and sub-entry key as GetViewModel, so only a register that
            // view opened can be refreshed.
            HttpRequestHeaders requestHeaders = this.Request.Headers;
            CookieHeaderValue salesRegisterCookie = requestHeaders.GetCookies(Constants.CART_COOKIE + this.PortalSettings.PortalId).FirstOrDefault();

            if (salesRegisterCookie != null) // If we have a cookie already, retrieve it
            {
                string salesRegisterKey = salesRegisterCookie[Constants.SALES_REGISTER_COOKIE + this.PortalSettings.PortalId].Value;

                if (!string.IsNullOrEmpty(salesRegisterKey))
                {
                    // Re-cache the instant sales register without expiry
                    string cacheKey = Constants.SALES_REGISTER_CACHE_KEY + salesRegisterKey;

                    // A missing entry (never opened, or deleted by DeleteSalesRegister) is left
                    // missing; this method never creates one.
                    SalesRegister salesRegister = (SalesRegister)DataCache.GetCache(cacheKey);

                    if(salesRegister != null)
                    {
                        // Only the timestamp changes. SalesOrderID keeps whatever GetViewModel
                        // stored, and the entry is re-cached with the same no-expiry settings.
                        salesRegister.UpdateDate = DateTime.UtcNow;

                        DataCache.SetCache(cacheKey, salesRegister, (DotNetNuke.Services.Cache.DNNCacheDependency)null, System.Web.Caching.Cache.NoAbsoluteExpiration, System.Web.Caching.Cache.NoSlidingExpiration, System.Web.Caching.CacheItemPriority.NotRemovable, null);
                    }
                }
            }
        }       
    }
}
