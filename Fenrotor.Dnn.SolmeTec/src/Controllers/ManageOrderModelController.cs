/*
 * Builds the view model for the storefront page where a signed-in customer reviews orders: either
 * one page of the current user's orders, or a single order shown with the rest of its order set,
 * the allowed actions and the payment methods that can settle it. GetViewModel fills the shared
 * parts and the paging defaults, then branches on whether an order was passed. The list branch
 * counts and fetches one page of the user's orders. The detail branch checks that the order
 * belongs to the current user, maps its set, sets the action flags and then calls
 * PopulatePaymentMethods, which reloads the order from the GUID the view model already holds.
 * Every step reads the portal, user, configuration and request from StorefrontContext.Current and
 * HttpContext.Current, so it can only run inside a web request.
 */
using System;
using System.Linq;
using System.Text;
using System.Web;

using DotNetNuke.Common;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Services.Localization;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Dnn.SolmeTec.Models;

namespace Fenrotor.Dnn.SolmeTec.Controllers
{
    /// <summary>
    /// Turns business-layer orders, details and payments into the models the manage-order view
    /// renders. Each instance creates its own business controllers, and each call to GetViewModel
    /// builds and returns a new view model, so no view state is kept between calls.
    /// </summary>
    public class ManageOrderModelController
    {
        /// <summary>
        /// These controllers are created once in the constructor and shared by the populate
        /// methods; the gallery, product and product variant controllers are used inside each
        /// order-detail loop to attach product data and images to every line.
        /// </summary>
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
        /// All controllers are built eagerly here, so constructing this class costs one object per
        /// business controller even when only the list or only the detail branch runs.
        /// </summary>
        public ManageOrderModelController()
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

        /// <summary>
        /// Entry point for the page: passing an order selects the detail view for that order's
        /// GUID, and passing null selects the paged list of the current user's orders. Missing or
        /// empty paging and sorting arguments fall back to defaults before either branch runs, so
        /// both branches can rely on size, index, sort expression and direction being set. The
        /// caller receives the finished model; nothing is written back to the business layer apart
        /// from whatever Initialize and the other controller calls do on their own.
        /// </summary>
        public ManageOrderViewModel GetViewModel(SalesOrder salesOrder, int? salesOrderPageViewSize, int? salesOrderPageViewIndex, string salesOrderSortExpression = null, string salesOrderSortDirection = null, string paymentReturnAction = null, string transactionToken = null, string returnUrl = null, string tabUrl = null)
        {
            var viewModel = new ManageOrderViewModel();

            // Cart, checkout, currency and return settings are mapped from the localized default
            // tab for each feature in the current portal, so links on the page point to the cart
            // and checkout pages in the visitor's language.
            viewModel.Cart = new CartModel().MapCartModel(Global.GetLocalizedDefaultModuleTabID(StorefrontContext.Current.PortalSettings.PortalId, (int)TabID.ShoppingCart));
            viewModel.Checkout = new CheckoutModel().MapCheckoutModel(Global.GetLocalizedDefaultModuleTabID(StorefrontContext.Current.PortalSettings.PortalId, (int)TabID.Checkout));
            viewModel.Currency = new CurrencyModel().MapCurrency(CurrencyController.Instance.GetCachedCurrency(StorefrontContext.Current.PortalSettings.PortalId));
            // Unlike the cart and checkout lookups, this one passes false as a third argument and
            // null to the mapper.
            viewModel.ManageReturn = new ManageReturnModel().MapManageReturnModel(Global.GetLocalizedDefaultModuleTabID(StorefrontContext.Current.PortalSettings.PortalId, (int)TabID.ManageReturn, false), null);
            // Both the cached current currency and the cached primary currency of the portal are
            // mapped, so the view has both available when it shows amounts.
            viewModel.PrimaryCurrency = new CurrencyModel().MapCurrency(CurrencyController.Instance.GetCachedPrimaryCurrency(StorefrontContext.Current.PortalSettings.PortalId));
            viewModel.User = new UserModel().MapUser(StorefrontContext.Current.PortalSettings.UserInfo);
            // Only the order's GUID is kept; the detail branch reloads the order from the database
            // by this GUID rather than using the passed object.
            viewModel.SalesOrderGUID = salesOrder == null ? null : (Guid?)salesOrder.SalesOrderGUID;
            // Only a missing value falls back to 10; an explicit 0 or negative size is kept as
            // given. For example, null gives a page size of 10 and 25 gives 25.
            viewModel.SalesOrderPageViewSize = salesOrderPageViewSize.HasValue ? salesOrderPageViewSize.Value : 10;
            // Page indexes are 1-based here: a missing index means the first page, and the list
            // branch later turns the index into an offset of (index - 1) * size.
            viewModel.SalesOrderPageViewIndex = salesOrderPageViewIndex.HasValue ? salesOrderPageViewIndex.Value : 1;
            // Both null and an empty string fall back, so by default the list is ordered with the
            // expression "Status" and the direction "DESC", which the list branch joins into
            // "Status DESC".
            viewModel.SalesOrderSortExpression = string.IsNullOrEmpty(salesOrderSortExpression) ? "Status" : salesOrderSortExpression;
            viewModel.SalesOrderSortDirection = string.IsNullOrEmpty(salesOrderSortDirection) ? "DESC" : salesOrderSortDirection;
            viewModel.ReturnUrl = returnUrl;
            viewModel.TabUrl = tabUrl;
            // The view is marked visible only when the request's user is authenticated; this flag
            // does not stop the populate methods from running for anonymous requests.
            viewModel.Visible = HttpContext.Current.User.Identity.IsAuthenticated;

            // A supplied order switches off the list view and fills the single-order detail; the
            // two branches fill different parts of the same view model.
            if (salesOrder != null)
            {
                viewModel.ListView = false;
                PopulateManageOrderViewModel(viewModel);                
            }
            else
            {
                // With no order, the list view is filled instead, and SalesOrderGUID stays null.
                viewModel.ListView = true;
                PopulateManageOrdersViewModel(viewModel);
            }

            return viewModel;
        }

        /// <summary>
        /// Fills PagedSalesOrders with one page of the current user's orders, each with its
        /// shipping method, a details link, its lines with product data and images, and its
        /// payments. The page count is computed first so that an out-of-range page index can be
        /// clamped before the page query runs.
        /// </summary>
        private void PopulateManageOrdersViewModel(ManageOrderViewModel viewModel)
        {
            // Picks the tab used for product links: the active tab when it carries a module with
            // the orders-list definition name, otherwise the localized default manage-order tab of
            // the portal. The chosen tab ID is passed to MapProductDetail for every line below.
            var moduleInstanceID = new ModuleController().GetTabModules(StorefrontContext.Current.PortalSettings.ActiveTab.TabID).Values.ToList().Exists(m => m.ModuleDefinition.DefinitionName == "Fenrotor.Web.UI.WebUserControls.Dnn.ManageOrdersDnnModuleUserControl") ? StorefrontContext.Current.PortalSettings.ActiveTab.TabID : Global.GetLocalizedDefaultModuleTabID(StorefrontContext.Current.PortalSettings.PortalId, (int)TabID.ManageOrder);

            // Page count is the user's order count divided by the page size, rounded up. For
            // example, 25 orders with a size of 10 gives 25 / 10 = 2.5, rounded up to 3 pages; 0
            // orders gives 0 pages.
            viewModel.SalesOrderPageViewCount = (int)System.Math.Ceiling((double)salesOrderController.GetCountByUser(viewModel.SalesOrderSortExpression + " " + viewModel.SalesOrderSortDirection, int.MaxValue, 1, StorefrontContext.Current.PortalSettings.PortalId, StorefrontContext.Current.PortalSettings.UserInfo.UserID) / viewModel.SalesOrderPageViewSize);

            // The index is clamped to one past the last page. With 3 pages a requested index of 7
            // becomes 4, which skips (4 - 1) * 10 = 30 rows and so returns an empty page for 25
            // orders.
            if (viewModel.SalesOrderPageViewIndex > viewModel.SalesOrderPageViewCount + 1)
                viewModel.SalesOrderPageViewIndex = viewModel.SalesOrderPageViewCount + 1;

            // The list is cleared so repeated population of the same model does not append a
            // second copy of the page.
            viewModel.PagedSalesOrders.Clear();

            // Fetches one page using the joined sort string, the page size as the row count and
            // (index - 1) * size as the number of rows to skip. For example, index 3 with size 10
            // skips 20 rows and asks for up to 10.
            var salesOrders = salesOrderController.GetAllByUser(viewModel.SalesOrderSortExpression + " " + viewModel.SalesOrderSortDirection, viewModel.SalesOrderPageViewSize, (viewModel.SalesOrderPageViewIndex - 1) * viewModel.SalesOrderPageViewSize, StorefrontContext.Current.PortalSettings.PortalId, StorefrontContext.Current.PortalSettings.UserInfo.UserID);

            foreach (var salesOrder in salesOrders)
            {
                var salesOrderModel = new SalesOrderModel().MapSalesOrder(salesOrder);

                // The shipping method is looked up only when the order has one, so orders without
                // a shipping method leave ShippingMethod unset on their model.
                if (salesOrder.ShippingMethodID.HasValue)
                    salesOrderModel.ShippingMethod = new ShippingMethodModel().MapShippingMethod(shippingMethodController.GetShippingMethod(salesOrder.ShippingMethodID.Value));

                // Every order gets its own manage-order settings mapped from the localized default
                // manage-order tab, then the details link is overwritten below.
                salesOrderModel.ManageOrder = new ManageOrderModel().MapManageOrderModel(Global.GetLocalizedDefaultModuleTabID(StorefrontContext.Current.PortalSettings.PortalId, (int)TabID.ManageOrder, false));
                // The details link routes back with the order's GUID and the current tab URL as
                // parameters, which is what lets a later request pass that order into GetViewModel
                // and reach the detail branch.
                salesOrderModel.ManageOrder.DetailsUrl = Global.RouteUrl(new System.Collections.Specialized.NameValueCollection { { ParamKeys.Guid, salesOrder.SalesOrderGUID.ToString() }, { ParamKeys.TabUrl, viewModel.TabUrl } }, false);

                foreach (var salesOrderDetail in salesOrder.SalesOrderDetails)
                {
                    var salesOrderDetailModel = new SalesOrderDetailModel().MapSalesOrderDetail(salesOrderDetail);
                    // In the list branch each line model links back to its order model, so the
                    // view can reach the order from a line.
                    salesOrderDetailModel.SalesOrder = salesOrderModel;
                    salesOrderModel.SalesOrderDetails.Add(salesOrderDetailModel);

                    // Product data comes from the portal's cached variant and then the cached
                    // product of that variant, so each line costs two cache lookups plus two
                    // gallery lookups.
                    var productVariant = productVariantController.GetCachedProductVariant(StorefrontContext.Current.PortalSettings.PortalId, salesOrderDetail.ProductVariantID);
                    var product = productController.GetCachedProduct(StorefrontContext.Current.PortalSettings.PortalId, productVariant.ProductID);
                    // The chain maps the variant, then its detail using the tab chosen above, then
                    // the variant's own galleries, and finally the parent product.
                    salesOrderDetailModel.ProductVariant = new ProductVariantModel().MapProductVariant(productVariant).MapProductDetail(moduleInstanceID, product, productVariant, null).MapGalleries(galleryController.GetCachedGalleriesByProductVariant(StorefrontContext.Current.PortalSettings.PortalId, salesOrderDetail.ProductVariantID)).MapProduct(product);
                    // Product images are mapped onto the Product set by MapProduct in the chain
                    // above, so this line depends on that step having run first.
                    salesOrderDetailModel.ProductVariant.Product.MapGalleries(galleryController.GetCachedGalleriesByProduct(StorefrontContext.Current.PortalSettings.PortalId, productVariant.ProductID));
                }

                // Each stored payment of the order is mapped in its stored order; session payments
                // are not added in the list branch.
                foreach (var salesPayment in salesOrder.SalesPayments)
                {
                    var salesPaymentModel = new SalesPaymentModel().MapSalesPayment(salesPayment);
                    salesOrderModel.SalesPayments.Add(salesPaymentModel);
                }

                // The order is added only after its lines and payments are mapped, so the page
                // keeps the order returned by the paged query.
                viewModel.PagedSalesOrders.Add(salesOrderModel);            
            }
        }

        /// <summary>
        /// Fills the detail view for the order whose GUID is in the view model: the whole order
        /// set, the selected order, action flags and URLs, available payment methods, payments and
        /// a breadcrumb. If the GUID is missing, unknown or owned by another user, the method
        /// returns without filling anything, leaving SalesOrder and the set unset.
        /// </summary>
        private void PopulateManageOrderViewModel(ManageOrderViewModel viewModel)
        {
            // The order is shown only when its GUID exists and its UserID equals the current
            // user's UserID; the second half of the test accepts any exact match on UserID,
            // including one that is not greater than zero. GetSalesOrder is called up to twice
            // here and again below.
            if (viewModel.SalesOrderGUID.HasValue && salesOrderController.SalesOrderGUIDExists(viewModel.SalesOrderGUID.Value) && ((StorefrontContext.Current.PortalSettings.UserInfo.UserID > 0 && salesOrderController.GetSalesOrder(viewModel.SalesOrderGUID.Value).UserID == StorefrontContext.Current.PortalSettings.UserInfo.UserID) || StorefrontContext.Current.PortalSettings.UserInfo.UserID == salesOrderController.GetSalesOrder(viewModel.SalesOrderGUID.Value).UserID))
            {
                // Same tab choice as in the list branch, but matching the single-order module
                // definition name instead of the orders-list one.
                var moduleInstanceID = new ModuleController().GetTabModules(StorefrontContext.Current.PortalSettings.ActiveTab.TabID).Values.ToList().Exists(m => m.ModuleDefinition.DefinitionName == "Fenrotor.Web.UI.WebUserControls.Dnn.ManageOrderDnnModuleUserControl") ? StorefrontContext.Current.PortalSettings.ActiveTab.TabID : Global.GetLocalizedDefaultModuleTabID(StorefrontContext.Current.PortalSettings.PortalId, (int)TabID.ManageOrder);

                // The order is reloaded by GUID, so any data on the object originally passed to
                // GetViewModel is not used here.
                var salesOrder = salesOrderController.GetSalesOrder(viewModel.SalesOrderGUID.Value);
                // When the order has a parent, the set is built from the parent, so a child order
                // is shown together with the other orders of that parent's set; otherwise the
                // order starts its own set.
                var salesOrderSet = salesOrder.ParentSalesOrder != null ? new SalesOrderSet(salesOrder.ParentSalesOrder) : new SalesOrderSet(salesOrder);
                viewModel.SalesOrderSet = new SalesOrderSetModel().MapSalesOrderSet(salesOrderSet);

                // Every order of the set is mapped with its shipping method, lines, products and
                // payments, and added to the set model in the set's own order.
                foreach (var so in salesOrderSet.SalesOrders)
                {
                    var soModel = new SalesOrderModel().MapSalesOrder(so);

                    // The shipping method is looked up only when the order has one, using a newly
                    // created shipping method controller.
                    if (so.ShippingMethodID.HasValue)
                        soModel.ShippingMethod = new ShippingMethodModel().MapShippingMethod(new ShippingMethodController().GetShippingMethod(so.ShippingMethodID.Value));

                    viewModel.SalesOrderSet.SalesOrders.Add(soModel);

                    // The mapped order whose GUID equals the requested GUID becomes the view's
                    // SalesOrder; the later flag, payment and breadcrumb steps read this model, so
                    // they depend on the requested order being part of its set.
                    if (so.SalesOrderGUID == viewModel.SalesOrderGUID.Value)
                        viewModel.SalesOrder = soModel;

                    // Same line mapping as in the list branch, with the cached variant, product
                    // and galleries; here the line model is not given a link back to its order.
                    foreach (var salesOrderDetail in so.SalesOrderDetails)
                    {
                        var salesOrderDetailModel = new SalesOrderDetailModel().MapSalesOrderDetail(salesOrderDetail);
                        soModel.SalesOrderDetails.Add(salesOrderDetailModel);

                        var productVariant = productVariantController.GetCachedProductVariant(StorefrontContext.Current.PortalSettings.PortalId, salesOrderDetail.ProductVariantID);
                        var product = productController.GetCachedProduct(StorefrontContext.Current.PortalSettings.PortalId, productVariant.ProductID);
                        salesOrderDetailModel.ProductVariant = new ProductVariantModel().MapProductVariant(productVariant).MapProductDetail(moduleInstanceID, product, productVariant, null).MapGalleries(galleryController.GetCachedGalleriesByProductVariant(StorefrontContext.Current.PortalSettings.PortalId, salesOrderDetail.ProductVariantID)).MapProduct(product);
                        salesOrderDetailModel.ProductVariant.Product.MapGalleries(galleryController.GetCachedGalleriesByProduct(StorefrontContext.Current.PortalSettings.PortalId, productVariant.ProductID));
                    }

                    // Payments are mapped per order in the set; for the selected order this list
                    // is replaced further down.
                    foreach (var salesPayment in so.SalesPayments)
                    {
                        var salesPaymentModel = new SalesPaymentModel().MapSalesPayment(salesPayment);                        
                        soModel.SalesPayments.Add(salesPaymentModel);
                    }
                }

                // The rewards-point section is shown only when both the rewards-point feature and
                // rewarding orders are switched on in the storefront configuration.
                viewModel.ShowRewardsPoint = StorefrontContext.Current.Configuration.RewardsPointActive && StorefrontContext.Current.Configuration.RewardsPointRewardOrderActive;
                // The cart link carries the GUID of the set's SalesOrder, formatted with "D"
                // (hyphenated, no braces) and URL-encoded, as the cartguid query value.
                var extras = new string[] { "cartguid=" + HttpUtility.UrlEncode(salesOrderSet.SalesOrder.SalesOrderGUID.ToString("D")) };
                // Built with DNN's NavigateURL for the localized shopping cart tab, with no
                // control key and the cartguid pair as the extra parameter.
                viewModel.CartUrl = Globals.NavigateURL(Global.GetLocalizedDefaultModuleTabID(StorefrontContext.Current.PortalSettings.PortalId, (int)TabID.ShoppingCart), (string)null, extras);

                // Action flags depend on the selected order's own Status: status 7 allows resuming
                // but not emailing or printing, and clears the print URL. Statuses 1, 2, 3, 4, 8
                // and 9 allow email, print and reorder; any other status leaves these flags at
                // their defaults.
                if (salesOrder.Status == 7)
                {
                    viewModel.AllowResume = true;
                    viewModel.AllowEmail = false;
                    viewModel.AllowPrint = false;
                    viewModel.PrintUrl = "";
                }
                else if (salesOrder.Status == 4 || salesOrder.Status == 8 || salesOrder.Status == 2 || salesOrder.Status == 1 || salesOrder.Status == 3 || salesOrder.Status == 9)
                {
                    // Status 9 prints with the receipt template, regardless of the payment status.
                    if (salesOrder.Status == 9)
                    {
                        viewModel.AllowEmail = true;
                        viewModel.AllowPrint = true;
                        viewModel.PrintUrl = VirtualPathUtility.ToAbsolute("~/Resources/Shared/scripts/fenrotor/print.aspx?portalid=" + StorefrontContext.Current.PortalSettings.PortalId.ToString() + "&templateclass=receipt&cartguid=" + viewModel.SalesOrderGUID.ToString());
                    }
                    else if (salesOrder.SalesPaymentStatus == 3 || salesOrder.SalesPaymentStatus == 5 || salesOrder.SalesPaymentStatus == 6 || salesOrder.SalesPaymentStatus == 4)
                    {
                        // Payment statuses 3, 4, 5 and 6 print with the invoice template; the
                        // print URL points to the shared print page with the portal ID, the
                        // template class and the requested order's GUID.
                        viewModel.AllowEmail = true;
                        viewModel.AllowPrint = true;
                        viewModel.PrintUrl = VirtualPathUtility.ToAbsolute("~/Resources/Shared/scripts/fenrotor/print.aspx?portalid=" + StorefrontContext.Current.PortalSettings.PortalId.ToString() + "&templateclass=invoice&cartguid=" + viewModel.SalesOrderGUID.ToString());
                    }
                    else
                    {
                        // Any other payment status in this status group prints with the quote
                        // template, using the same print page and parameters.
                        viewModel.AllowEmail = true;
                        viewModel.AllowPrint = true;
                        viewModel.PrintUrl = VirtualPathUtility.ToAbsolute("~/Resources/Shared/scripts/fenrotor/print.aspx?portalid=" + StorefrontContext.Current.PortalSettings.PortalId.ToString() + "&templateclass=quote&cartguid=" + viewModel.SalesOrderGUID.ToString());
                    }
                    // Reorder is allowed for every status in this group, whichever print template
                    // was chosen.
                    viewModel.AllowReorder = true;
                }

                // Paying is allowed only when all these hold: status is not 5, 6, 7, 8 or 9,
                // payment status is 6, a positive balance is due and the order has no parent. For
                // example, status 2 with payment status 6, a balance of 10 and no parent allows
                // paying; the same order with a parent does not.
                viewModel.AllowPay = salesOrder.Status != 7 && salesOrder.Status != 5 && salesOrder.Status != 6 && salesOrder.Status != 9 && salesOrder.Status != 8 && salesOrder.SalesPaymentStatus == 6 && salesOrder.BalanceDue > 0M && !salesOrder.ParentSalesOrderID.HasValue;

                // Payment methods are filled after the flags, and this call needs SalesOrderGUID
                // to be set, which the check above guarantees.
                PopulatePaymentMethods(viewModel);

                // The selected order's payments are rebuilt: first its stored payments, then any
                // payments held in the session for this portal. Clearing first keeps the stored
                // payments mapped in the loop above from appearing twice.
                viewModel.SalesOrder.SalesPayments.Clear();
                foreach (var salesPayment in salesOrder.SalesPayments)
                {
                    var salesPaymentModel = new SalesPaymentModel().MapSalesPayment(salesPayment);
                    viewModel.SalesOrder.SalesPayments.Add(salesPaymentModel);
                }

                // Session payments are appended after the stored ones, so the view shows payments
                // that have not been saved to the order yet.
                foreach (var salesPayment in CartController.Instance.GetSalesPaymentsFromSession(StorefrontContext.Current.PortalSettings.PortalId))
                {
                    var salesPaymentModel = new SalesPaymentModel().MapSalesPayment(salesPayment);
                    viewModel.SalesOrder.SalesPayments.Add(salesPaymentModel);
                }

                // A single breadcrumb labelled with the selected order's number is added, with no
                // link.
                viewModel.Breadcrumbs.Add(new BreadcrumbModel().Map(viewModel.SalesOrder.SalesOrderNumber, null));
            }
        }

        /// <summary>
        /// Fills AvailablePaymentMethods with each method that is both switched on in configuration
        /// and reported available for this order set, in a fixed order that decides the default
        /// choice at the end. Each entry gets a localized name, the method type and the gateway
        /// configured for it; some methods also get client keys, test-mode flags or a token from
        /// Initialize. Finally a primary method is chosen when none is set yet.
        /// </summary>
        private void PopulatePaymentMethods(ManageOrderViewModel viewModel)
        {
            // The set here is built from the order for the GUID itself, without switching to its
            // parent as the detail branch does.
            var salesOrderSet = new SalesOrderSet(salesOrderController.GetSalesOrder(viewModel.SalesOrderGUID.Value));
            // Stored payments of the set's SalesOrder are loaded once and passed to every
            // availability check and Initialize call below.
            var salesPayments = salesPaymentController.GetSalesPaymentsBySalesOrder(salesOrderSet.SalesOrder.SalesOrderID).ToList();

            // Cleared so that calling this again on the same model rebuilds the list instead of
            // adding to it.
            viewModel.AvailablePaymentMethods.Clear();

            // Every block follows the same pattern: the configuration switch is tested first, and
            // the availability check, which gets the method, set, payments, current user, client
            // IP address and portal, runs only when the switch is on.
            if (StorefrontContext.Current.Configuration.PaymentMethodsVoucherActive && SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.Voucher, salesOrderSet, salesPayments, StorefrontContext.Current.PortalSettings.UserInfo, HttpContext.Current.Request.GetUserHostAddress(), StorefrontContext.Current.PortalSettings.PortalId))
            {
                PaymentMethodModel paymentMethod = new PaymentMethodModel();
                // The display name comes from the "Global.ascx" resource file, using the method's
                // numeric enum value as the resource key.
                paymentMethod.PaymentMethodName = Localization.GetString(((int)PaymentMethodType.Voucher).ToString(), "Global.ascx");
                paymentMethod.PaymentMethod = PaymentMethodType.Voucher;
                // The gateway name returned here is what later blocks compare against fixed
                // strings to decide which extra settings to copy.
                paymentMethod.PaymentGateway = SalesPaymentController.Instance.GetPaymentGatewayByPaymentMethod(paymentMethod.PaymentMethod, StorefrontContext.Current.PortalSettings.PortalId);
                viewModel.AvailablePaymentMethods.Add(paymentMethod);
            }

            // The Account method is controlled by the switch named PaymentMethodsNoneActive rather
            // than by a switch carrying the Account name.
            if (StorefrontContext.Current.Configuration.PaymentMethodsNoneActive && SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.Account, salesOrderSet, salesPayments, StorefrontContext.Current.PortalSettings.UserInfo, HttpContext.Current.Request.GetUserHostAddress(), StorefrontContext.Current.PortalSettings.PortalId))
            {
                PaymentMethodModel paymentMethod = new PaymentMethodModel();
                paymentMethod.PaymentMethodName = Localization.GetString(((int)PaymentMethodType.Account).ToString(), "Global.ascx");
                paymentMethod.PaymentMethod = PaymentMethodType.Account;
                paymentMethod.PaymentGateway = SalesPaymentController.Instance.GetPaymentGatewayByPaymentMethod(paymentMethod.PaymentMethod, StorefrontContext.Current.PortalSettings.PortalId);
                viewModel.AvailablePaymentMethods.Add(paymentMethod);
            }

            if (StorefrontContext.Current.Configuration.PaymentMethodsACHActive && SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.ACH, salesOrderSet, salesPayments, StorefrontContext.Current.PortalSettings.UserInfo, HttpContext.Current.Request.GetUserHostAddress(), StorefrontContext.Current.PortalSettings.PortalId))
            {
                PaymentMethodModel paymentMethod = new PaymentMethodModel();
                paymentMethod.PaymentMethodName = Localization.GetString(((int)PaymentMethodType.ACH).ToString(), "Global.ascx");
                paymentMethod.PaymentMethod = PaymentMethodType.ACH;
                paymentMethod.PaymentGateway = SalesPaymentController.Instance.GetPaymentGatewayByPaymentMethod(paymentMethod.PaymentMethod, StorefrontContext.Current.PortalSettings.PortalId);
                viewModel.AvailablePaymentMethods.Add(paymentMethod);
            }

            if (StorefrontContext.Current.Configuration.PaymentMethodsAuthorizeNetSIMActive && SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.AuthorizeNetSIM, salesOrderSet, salesPayments, StorefrontContext.Current.PortalSettings.UserInfo, HttpContext.Current.Request.GetUserHostAddress(), StorefrontContext.Current.PortalSettings.PortalId))
            {
                PaymentMethodModel paymentMethod = new PaymentMethodModel();
                paymentMethod.PaymentMethodName = Localization.GetString(((int)PaymentMethodType.AuthorizeNetSIM).ToString(), "Global.ascx");
                paymentMethod.PaymentMethod = PaymentMethodType.AuthorizeNetSIM;
                paymentMethod.PaymentGateway = SalesPaymentController.Instance.GetPaymentGatewayByPaymentMethod(paymentMethod.PaymentMethod, StorefrontContext.Current.PortalSettings.PortalId);
                viewModel.AvailablePaymentMethods.Add(paymentMethod);
            }

            if (StorefrontContext.Current.Configuration.PaymentMethodsCardlinkRedirectActive && SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.CardlinkRedirect, salesOrderSet, salesPayments, StorefrontContext.Current.PortalSettings.UserInfo, HttpContext.Current.Request.GetUserHostAddress(), StorefrontContext.Current.PortalSettings.PortalId))
            {
                PaymentMethodModel paymentMethod = new PaymentMethodModel();
                paymentMethod.PaymentMethodName = Localization.GetString(((int)PaymentMethodType.CardlinkRedirect).ToString(), "Global.ascx");
                paymentMethod.PaymentMethod = PaymentMethodType.CardlinkRedirect;
                paymentMethod.PaymentGateway = SalesPaymentController.Instance.GetPaymentGatewayByPaymentMethod(paymentMethod.PaymentMethod, StorefrontContext.Current.PortalSettings.PortalId);
                viewModel.AvailablePaymentMethods.Add(paymentMethod);
            }

            if (StorefrontContext.Current.Configuration.PaymentMethodsCashActive && SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.Cash, salesOrderSet, salesPayments, StorefrontContext.Current.PortalSettings.UserInfo, HttpContext.Current.Request.GetUserHostAddress(), StorefrontContext.Current.PortalSettings.PortalId))
            {
                PaymentMethodModel paymentMethod = new PaymentMethodModel();
                paymentMethod.PaymentMethodName = Localization.GetString(((int)PaymentMethodType.Cash).ToString(), "Global.ascx");
                paymentMethod.PaymentMethod = PaymentMethodType.Cash;
                paymentMethod.PaymentGateway = SalesPaymentController.Instance.GetPaymentGatewayByPaymentMethod(paymentMethod.PaymentMethod, StorefrontContext.Current.PortalSettings.PortalId);
                viewModel.AvailablePaymentMethods.Add(paymentMethod);
            }

            if (StorefrontContext.Current.Configuration.PaymentMethodsCheckActive && SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.Check, salesOrderSet, salesPayments, StorefrontContext.Current.PortalSettings.UserInfo, HttpContext.Current.Request.GetUserHostAddress(), StorefrontContext.Current.PortalSettings.PortalId))
            {
                PaymentMethodModel paymentMethod = new PaymentMethodModel();
                paymentMethod.PaymentMethodName = Localization.GetString(((int)PaymentMethodType.Check).ToString(), "Global.ascx");
                paymentMethod.PaymentMethod = PaymentMethodType.Check;
                paymentMethod.PaymentGateway = SalesPaymentController.Instance.GetPaymentGatewayByPaymentMethod(paymentMethod.PaymentMethod, StorefrontContext.Current.PortalSettings.PortalId);
                viewModel.AvailablePaymentMethods.Add(paymentMethod);
            }

            if (StorefrontContext.Current.Configuration.PaymentMethodsClearActive && SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.Clear, salesOrderSet, salesPayments, StorefrontContext.Current.PortalSettings.UserInfo, HttpContext.Current.Request.GetUserHostAddress(), StorefrontContext.Current.PortalSettings.PortalId))
            {
                PaymentMethodModel paymentMethod = new PaymentMethodModel();
                paymentMethod.PaymentMethodName = Localization.GetString(((int)PaymentMethodType.Clear).ToString(), "Global.ascx");
                paymentMethod.PaymentMethod = PaymentMethodType.Clear;
                paymentMethod.PaymentGateway = SalesPaymentController.Instance.GetPaymentGatewayByPaymentMethod(paymentMethod.PaymentMethod, StorefrontContext.Current.PortalSettings.PortalId);
                viewModel.AvailablePaymentMethods.Add(paymentMethod);
            }

            // Credit card is the one method whose extra settings depend on the configured gateway;
            // gateways other than those tested below get only the name, type, gateway and identity
            // flag.
            if (StorefrontContext.Current.Configuration.PaymentMethodsCreditCardActive && SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.CreditCard, salesOrderSet, salesPayments, StorefrontContext.Current.PortalSettings.UserInfo, HttpContext.Current.Request.GetUserHostAddress(), StorefrontContext.Current.PortalSettings.PortalId))
            {
                PaymentMethodModel paymentMethod = new PaymentMethodModel();
                paymentMethod.PaymentMethodName = Localization.GetString(((int)PaymentMethodType.CreditCard).ToString(), "Global.ascx");
                paymentMethod.PaymentMethod = PaymentMethodType.CreditCard;
                paymentMethod.PaymentGateway = SalesPaymentController.Instance.GetPaymentGatewayByPaymentMethod(paymentMethod.PaymentMethod, StorefrontContext.Current.PortalSettings.PortalId);

                // Whether identity authentication is required comes from configuration and is set
                // for every credit card gateway.
                paymentMethod.AuthenticateIdentity = StorefrontContext.Current.Configuration.PaymentMethodsCreditCardAuthenticateIdentity;

                // For this gateway the client receives the login as UserID, the public key and the
                // test-mode flag from configuration.
                if (paymentMethod.PaymentGateway == "Authorize.Net-AcceptJS")
                {
                    paymentMethod.UserID = StorefrontContext.Current.Configuration.PaymentGatewaysAuthorizeNetAcceptLogin;
                    paymentMethod.PublicKey = StorefrontContext.Current.Configuration.PaymentGatewaysAuthorizeNetAcceptPublicKey;
                    paymentMethod.TestMode = StorefrontContext.Current.Configuration.PaymentGatewaysAuthorizeNetAcceptTestMode;
                }
                else if (paymentMethod.PaymentGateway == "Authorize.Net-TransactionCenter")
                {
                    // For this gateway the token and payment type come from Initialize, called
                    // with the Venmo method type, the set and its payments, so building the page
                    // performs that call each time credit card is offered through this gateway.
                    var sdkResponse = SalesPaymentController.Instance.Initialize(PaymentMethodType.Venmo, salesOrderSet, salesPayments, StorefrontContext.Current.PortalSettings.PortalId);

                    paymentMethod.Token = sdkResponse.Token;
                    paymentMethod.PaymentType = sdkResponse.PaymentType;
                }
                else if (paymentMethod.PaymentGateway == "IntuitQB-Payments")
                {
                    // This gateway gets only its test-mode flag.
                    paymentMethod.TestMode = StorefrontContext.Current.Configuration.PaymentGatewaysIntuitQBPaymentsTestMode;
                }
                else if (paymentMethod.PaymentGateway == "Square")
                {
                    // This gateway gets the location ID as LocationKey, the application ID as
                    // PublicKey, and its test-mode flag.
                    paymentMethod.LocationKey = StorefrontContext.Current.Configuration.PaymentGatewaysSquareLocationID;
                    paymentMethod.PublicKey = StorefrontContext.Current.Configuration.PaymentGatewaysSquareApplicationID;
                    paymentMethod.TestMode = StorefrontContext.Current.Configuration.PaymentGatewaysSquareTestMode;
                }
                else if (paymentMethod.PaymentGateway == "Stripe")
                {
                    // This gateway gets only the publishable key as PublicKey.
                    paymentMethod.PublicKey = StorefrontContext.Current.Configuration.PaymentGatewaysStripePublishableKey;
                }

                viewModel.AvailablePaymentMethods.Add(paymentMethod);
            }

            if (StorefrontContext.Current.Configuration.PaymentMethodsVenmoActive && SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.Venmo, salesOrderSet, salesPayments, StorefrontContext.Current.PortalSettings.UserInfo, HttpContext.Current.Request.GetUserHostAddress(), StorefrontContext.Current.PortalSettings.PortalId))
            {
                PaymentMethodModel paymentMethod = new PaymentMethodModel();
                paymentMethod.PaymentMethodName = Localization.GetString(((int)PaymentMethodType.Venmo).ToString(), "Global.ascx");
                paymentMethod.PaymentMethod = PaymentMethodType.Venmo;
                paymentMethod.PaymentGateway = SalesPaymentController.Instance.GetPaymentGatewayByPaymentMethod(paymentMethod.PaymentMethod, StorefrontContext.Current.PortalSettings.PortalId);

                // Venmo is initialized while the page is built, and the returned token and payment
                // type are handed to the client on the model.
                var sdkResponse = SalesPaymentController.Instance.Initialize(PaymentMethodType.Venmo, salesOrderSet, salesPayments, StorefrontContext.Current.PortalSettings.PortalId);
                paymentMethod.Token = sdkResponse.Token;
                paymentMethod.PaymentType = sdkResponse.PaymentType;

                viewModel.AvailablePaymentMethods.Add(paymentMethod);
            }

            if (StorefrontContext.Current.Configuration.PaymentMethodsCustomHostedActive && SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.CustomHosted, salesOrderSet, salesPayments, StorefrontContext.Current.PortalSettings.UserInfo, HttpContext.Current.Request.GetUserHostAddress(), StorefrontContext.Current.PortalSettings.PortalId))
            {
                PaymentMethodModel paymentMethod = new PaymentMethodModel();
                paymentMethod.PaymentMethodName = Localization.GetString(((int)PaymentMethodType.CustomHosted).ToString(), "Global.ascx");
                paymentMethod.PaymentMethod = PaymentMethodType.CustomHosted;
                paymentMethod.PaymentGateway = SalesPaymentController.Instance.GetPaymentGatewayByPaymentMethod(paymentMethod.PaymentMethod, StorefrontContext.Current.PortalSettings.PortalId);
                viewModel.AvailablePaymentMethods.Add(paymentMethod);
            }

            if (StorefrontContext.Current.Configuration.PaymentMethodsDotpayActive && SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.Dotpay, salesOrderSet, salesPayments, StorefrontContext.Current.PortalSettings.UserInfo, HttpContext.Current.Request.GetUserHostAddress(), StorefrontContext.Current.PortalSettings.PortalId))
            {
                PaymentMethodModel paymentMethod = new PaymentMethodModel();
                paymentMethod.PaymentMethodName = Localization.GetString(((int)PaymentMethodType.Dotpay).ToString(), "Global.ascx");
                paymentMethod.PaymentMethod = PaymentMethodType.Dotpay;
                paymentMethod.PaymentGateway = SalesPaymentController.Instance.GetPaymentGatewayByPaymentMethod(paymentMethod.PaymentMethod, StorefrontContext.Current.PortalSettings.PortalId);
                viewModel.AvailablePaymentMethods.Add(paymentMethod);
            }

            if (StorefrontContext.Current.Configuration.PaymentMethodsFlutterwaveStandardActive && SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.FlutterwaveStandard, salesOrderSet, salesPayments, StorefrontContext.Current.PortalSettings.UserInfo, HttpContext.Current.Request.GetUserHostAddress(), StorefrontContext.Current.PortalSettings.PortalId))
            {
                PaymentMethodModel paymentMethod = new PaymentMethodModel();
                paymentMethod.PaymentMethodName = Localization.GetString(((int)PaymentMethodType.FlutterwaveStandard).ToString(), "Global.ascx");
                paymentMethod.PaymentMethod = PaymentMethodType.FlutterwaveStandard;
                paymentMethod.PaymentGateway = SalesPaymentController.Instance.GetPaymentGatewayByPaymentMethod(paymentMethod.PaymentMethod, StorefrontContext.Current.PortalSettings.PortalId);
                viewModel.AvailablePaymentMethods.Add(paymentMethod);
            }

            if (StorefrontContext.Current.Configuration.PaymentMethodsFundActive && SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.Fund, salesOrderSet, salesPayments, StorefrontContext.Current.PortalSettings.UserInfo, HttpContext.Current.Request.GetUserHostAddress(), StorefrontContext.Current.PortalSettings.PortalId))
            {
                PaymentMethodModel paymentMethod = new PaymentMethodModel();
                paymentMethod.PaymentMethodName = Localization.GetString(((int)PaymentMethodType.Fund).ToString(), "Global.ascx");
                paymentMethod.PaymentMethod = PaymentMethodType.Fund;
                paymentMethod.PaymentGateway = SalesPaymentController.Instance.GetPaymentGatewayByPaymentMethod(paymentMethod.PaymentMethod, StorefrontContext.Current.PortalSettings.PortalId);
                viewModel.AvailablePaymentMethods.Add(paymentMethod);
            }

            if (StorefrontContext.Current.Configuration.PaymentMethodsIPayAfricaWebActive && SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.IPayAfricaWeb, salesOrderSet, salesPayments, StorefrontContext.Current.PortalSettings.UserInfo, HttpContext.Current.Request.GetUserHostAddress(), StorefrontContext.Current.PortalSettings.PortalId))
            {
                PaymentMethodModel paymentMethod = new PaymentMethodModel();
                paymentMethod.PaymentMethodName = Localization.GetString(((int)PaymentMethodType.IPayAfricaWeb).ToString(), "Global.ascx");
                paymentMethod.PaymentMethod = PaymentMethodType.IPayAfricaWeb;
                paymentMethod.PaymentGateway = SalesPaymentController.Instance.GetPaymentGatewayByPaymentMethod(paymentMethod.PaymentMethod, StorefrontContext.Current.PortalSettings.PortalId);
                viewModel.AvailablePaymentMethods.Add(paymentMethod);
            }

            if (StorefrontContext.Current.Configuration.PaymentMethodsKlarnaPaymentsActive && SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.KlarnaPayments, salesOrderSet, salesPayments, StorefrontContext.Current.PortalSettings.UserInfo, HttpContext.Current.Request.GetUserHostAddress(), StorefrontContext.Current.PortalSettings.PortalId))
            {
                PaymentMethodModel paymentMethod = new PaymentMethodModel();
                paymentMethod.PaymentMethodName = Localization.GetString(((int)PaymentMethodType.KlarnaPayments).ToString(), "Global.ascx");
                paymentMethod.PaymentMethod = PaymentMethodType.KlarnaPayments;
                paymentMethod.PaymentGateway = SalesPaymentController.Instance.GetPaymentGatewayByPaymentMethod(paymentMethod.PaymentMethod, StorefrontContext.Current.PortalSettings.PortalId);
                // Klarna Payments is also initialized while the page is built, with its own method
                // type, and gets the returned token and payment type.
                var sdkResponse = SalesPaymentController.Instance.Initialize(PaymentMethodType.KlarnaPayments, salesOrderSet, salesPayments, StorefrontContext.Current.PortalSettings.PortalId);
                paymentMethod.Token = sdkResponse.Token;
                paymentMethod.PaymentType = sdkResponse.PaymentType;
                viewModel.AvailablePaymentMethods.Add(paymentMethod);
            }

            if (StorefrontContext.Current.Configuration.PaymentMethodsMasterCardIGSHostedActive && SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.MasterCardIGSHosted, salesOrderSet, salesPayments, StorefrontContext.Current.PortalSettings.UserInfo, HttpContext.Current.Request.GetUserHostAddress(), StorefrontContext.Current.PortalSettings.PortalId))
            {
                PaymentMethodModel paymentMethod = new PaymentMethodModel();
                paymentMethod.PaymentMethodName = Localization.GetString(((int)PaymentMethodType.MasterCardIGSHosted).ToString(), "Global.ascx");
                paymentMethod.PaymentMethod = PaymentMethodType.MasterCardIGSHosted;
                paymentMethod.PaymentGateway = SalesPaymentController.Instance.GetPaymentGatewayByPaymentMethod(paymentMethod.PaymentMethod, StorefrontContext.Current.PortalSettings.PortalId);
                viewModel.AvailablePaymentMethods.Add(paymentMethod);
            }

            if (StorefrontContext.Current.Configuration.PaymentMethodsMollieActive && SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.Mollie, salesOrderSet, salesPayments, StorefrontContext.Current.PortalSettings.UserInfo, HttpContext.Current.Request.GetUserHostAddress(), StorefrontContext.Current.PortalSettings.PortalId))
            {
                PaymentMethodModel paymentMethod = new PaymentMethodModel();
                paymentMethod.PaymentMethodName = Localization.GetString(((int)PaymentMethodType.Mollie).ToString(), "Global.ascx");
                paymentMethod.PaymentMethod = PaymentMethodType.Mollie;
                paymentMethod.PaymentGateway = SalesPaymentController.Instance.GetPaymentGatewayByPaymentMethod(paymentMethod.PaymentMethod, StorefrontContext.Current.PortalSettings.PortalId);
                viewModel.AvailablePaymentMethods.Add(paymentMethod);
            }

            if (StorefrontContext.Current.Configuration.PaymentMethodsMoneyOrderActive && SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.MoneyOrder, salesOrderSet, salesPayments, StorefrontContext.Current.PortalSettings.UserInfo, HttpContext.Current.Request.GetUserHostAddress(), StorefrontContext.Current.PortalSettings.PortalId))
            {
                PaymentMethodModel paymentMethod = new PaymentMethodModel();
                paymentMethod.PaymentMethodName = Localization.GetString(((int)PaymentMethodType.MoneyOrder).ToString(), "Global.ascx");
                paymentMethod.PaymentMethod = PaymentMethodType.MoneyOrder;
                paymentMethod.PaymentGateway = SalesPaymentController.Instance.GetPaymentGatewayByPaymentMethod(paymentMethod.PaymentMethod, StorefrontContext.Current.PortalSettings.PortalId);
                viewModel.AvailablePaymentMethods.Add(paymentMethod);
            }

            if (StorefrontContext.Current.Configuration.PaymentMethodsPaymentExpressActive && SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.PaymentExpress, salesOrderSet, salesPayments, StorefrontContext.Current.PortalSettings.UserInfo, HttpContext.Current.Request.GetUserHostAddress(), StorefrontContext.Current.PortalSettings.PortalId))
            {
                PaymentMethodModel paymentMethod = new PaymentMethodModel();
                paymentMethod.PaymentMethodName = Localization.GetString(((int)PaymentMethodType.PaymentExpress).ToString(), "Global.ascx");
                paymentMethod.PaymentMethod = PaymentMethodType.PaymentExpress;
                paymentMethod.PaymentGateway = SalesPaymentController.Instance.GetPaymentGatewayByPaymentMethod(paymentMethod.PaymentMethod, StorefrontContext.Current.PortalSettings.PortalId);
                viewModel.AvailablePaymentMethods.Add(paymentMethod);
            }

            if (StorefrontContext.Current.Configuration.PaymentMethodsPayFastActive && SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.PayFast, salesOrderSet, salesPayments, StorefrontContext.Current.PortalSettings.UserInfo, HttpContext.Current.Request.GetUserHostAddress(), StorefrontContext.Current.PortalSettings.PortalId))
            {
                PaymentMethodModel paymentMethod = new PaymentMethodModel();
                paymentMethod.PaymentMethodName = Localization.GetString(((int)PaymentMethodType.PayFast).ToString(), "Global.ascx");
                paymentMethod.PaymentMethod = PaymentMethodType.PayFast;
                paymentMethod.PaymentGateway = SalesPaymentController.Instance.GetPaymentGatewayByPaymentMethod(paymentMethod.PaymentMethod, StorefrontContext.Current.PortalSettings.PortalId);
                viewModel.AvailablePaymentMethods.Add(paymentMethod);
            }

            if (StorefrontContext.Current.Configuration.PaymentMethodsPayPalActive && SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.PayPal, salesOrderSet, salesPayments, StorefrontContext.Current.PortalSettings.UserInfo, HttpContext.Current.Request.GetUserHostAddress(), StorefrontContext.Current.PortalSettings.PortalId))
            {
                PaymentMethodModel paymentMethod = new PaymentMethodModel();
                paymentMethod.PaymentMethodName = Localization.GetString(((int)PaymentMethodType.PayPal).ToString(), "Global.ascx");
                paymentMethod.PaymentMethod = PaymentMethodType.PayPal;
                paymentMethod.PaymentGateway = SalesPaymentController.Instance.GetPaymentGatewayByPaymentMethod(paymentMethod.PaymentMethod, StorefrontContext.Current.PortalSettings.PortalId);

                // Only the PayPal-Checkout gateway gets a client ID as PublicKey and a test-mode
                // flag; other PayPal gateways get just the common fields.
                if (paymentMethod.PaymentGateway == "PayPal-Checkout")
                {
                    paymentMethod.PublicKey = StorefrontContext.Current.Configuration.PaymentGatewaysPayPalCheckoutClientID;
                    paymentMethod.TestMode = StorefrontContext.Current.Configuration.PaymentGatewaysPayPalCheckoutTestMode;
                }

                viewModel.AvailablePaymentMethods.Add(paymentMethod);
            }

            if (StorefrontContext.Current.Configuration.PaymentMethodsPaystation3PartyActive && SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.Paystation3Party, salesOrderSet, salesPayments, StorefrontContext.Current.PortalSettings.UserInfo, HttpContext.Current.Request.GetUserHostAddress(), StorefrontContext.Current.PortalSettings.PortalId))
            {
                PaymentMethodModel paymentMethod = new PaymentMethodModel();
                paymentMethod.PaymentMethodName = Localization.GetString(((int)PaymentMethodType.Paystation3Party).ToString(), "Global.ascx");
                paymentMethod.PaymentMethod = PaymentMethodType.Paystation3Party;
                paymentMethod.PaymentGateway = SalesPaymentController.Instance.GetPaymentGatewayByPaymentMethod(paymentMethod.PaymentMethod, StorefrontContext.Current.PortalSettings.PortalId);
                viewModel.AvailablePaymentMethods.Add(paymentMethod);
            }

            if (StorefrontContext.Current.Configuration.PaymentMethodsPayUBusinessActive && SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.PayuBusiness, salesOrderSet, salesPayments, StorefrontContext.Current.PortalSettings.UserInfo, HttpContext.Current.Request.GetUserHostAddress(), StorefrontContext.Current.PortalSettings.PortalId))
            {
                PaymentMethodModel paymentMethod = new PaymentMethodModel();
                paymentMethod.PaymentMethodName = Localization.GetString(((int)PaymentMethodType.PayuBusiness).ToString(), "Global.ascx");
                paymentMethod.PaymentMethod = PaymentMethodType.PayuBusiness;
                paymentMethod.PaymentGateway = SalesPaymentController.Instance.GetPaymentGatewayByPaymentMethod(paymentMethod.PaymentMethod, StorefrontContext.Current.PortalSettings.PortalId);
                viewModel.AvailablePaymentMethods.Add(paymentMethod);
            }

            if (StorefrontContext.Current.Configuration.PaymentMethodsPayULatamWebCheckoutActive && SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.PayULatamWebCheckout, salesOrderSet, salesPayments, StorefrontContext.Current.PortalSettings.UserInfo, HttpContext.Current.Request.GetUserHostAddress(), StorefrontContext.Current.PortalSettings.PortalId))
            {
                PaymentMethodModel paymentMethod = new PaymentMethodModel();
                paymentMethod.PaymentMethodName = Localization.GetString(((int)PaymentMethodType.PayULatamWebCheckout).ToString(), "Global.ascx");
                paymentMethod.PaymentMethod = PaymentMethodType.PayULatamWebCheckout;
                paymentMethod.PaymentGateway = SalesPaymentController.Instance.GetPaymentGatewayByPaymentMethod(paymentMethod.PaymentMethod, StorefrontContext.Current.PortalSettings.PortalId);
                viewModel.AvailablePaymentMethods.Add(paymentMethod);
            }

            if (StorefrontContext.Current.Configuration.PaymentMethodsSagePayFormActive && SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.SagePayForm, salesOrderSet, salesPayments, StorefrontContext.Current.PortalSettings.UserInfo, HttpContext.Current.Request.GetUserHostAddress(), StorefrontContext.Current.PortalSettings.PortalId))
            {
                PaymentMethodModel paymentMethod = new PaymentMethodModel();
                paymentMethod.PaymentMethodName = Localization.GetString(((int)PaymentMethodType.SagePayForm).ToString(), "Global.ascx");
                paymentMethod.PaymentMethod = PaymentMethodType.SagePayForm;
                paymentMethod.PaymentGateway = SalesPaymentController.Instance.GetPaymentGatewayByPaymentMethod(paymentMethod.PaymentMethod, StorefrontContext.Current.PortalSettings.PortalId);
                viewModel.AvailablePaymentMethods.Add(paymentMethod);
            }

            if (StorefrontContext.Current.Configuration.PaymentMethodsVirtualCardServicesPayActive && SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.VirtualCardServicesPay, salesOrderSet, salesPayments, StorefrontContext.Current.PortalSettings.UserInfo, HttpContext.Current.Request.GetUserHostAddress(), StorefrontContext.Current.PortalSettings.PortalId))
            {
                PaymentMethodModel paymentMethod = new PaymentMethodModel();
                paymentMethod.PaymentMethodName = Localization.GetString(((int)PaymentMethodType.VirtualCardServicesPay).ToString(), "Global.ascx");
                paymentMethod.PaymentMethod = PaymentMethodType.VirtualCardServicesPay;
                paymentMethod.PaymentGateway = SalesPaymentController.Instance.GetPaymentGatewayByPaymentMethod(paymentMethod.PaymentMethod, StorefrontContext.Current.PortalSettings.PortalId);
                viewModel.AvailablePaymentMethods.Add(paymentMethod);
            }

            // Wire transfer is the last block, so it is the last candidate for the default primary
            // method.
            if (StorefrontContext.Current.Configuration.PaymentMethodsWireTransferActive && SalesPaymentController.Instance.IsPaymentMethodAvailable(PaymentMethodType.WireTransfer, salesOrderSet, salesPayments, StorefrontContext.Current.PortalSettings.UserInfo, HttpContext.Current.Request.GetUserHostAddress(), StorefrontContext.Current.PortalSettings.PortalId))
            {
                PaymentMethodModel paymentMethod = new PaymentMethodModel();
                paymentMethod.PaymentMethodName = Localization.GetString(((int)PaymentMethodType.WireTransfer).ToString(), "Global.ascx");
                paymentMethod.PaymentMethod = PaymentMethodType.WireTransfer;
                paymentMethod.PaymentGateway = SalesPaymentController.Instance.GetPaymentGatewayByPaymentMethod(paymentMethod.PaymentMethod, StorefrontContext.Current.PortalSettings.PortalId);
                viewModel.AvailablePaymentMethods.Add(paymentMethod);
            }

            // A primary method is chosen only when none is set, so a value already on the model is
            // kept.
            if (!viewModel.PrimaryPaymentMethod.HasValue)
            {
                // Session payments are read again here, separately from the list built in the
                // detail branch.
                var salesPaymentsFromSession = CartController.Instance.GetSalesPaymentsFromSession(StorefrontContext.Current.PortalSettings.PortalId);
                // The first session payment whose method value is neither 10 nor 16 is taken as
                // the candidate; this is null when the session has no such payment.
                var primarySessionPayment = salesPaymentsFromSession.Where(sp => sp.PaymentMethod != 10 && sp.PaymentMethod != 16).FirstOrDefault();

                // The session's method is used only if it is among the methods offered above,
                // compared by numeric value. For example, a session PayPal payment makes PayPal
                // primary only when the PayPal block added it.
                if (primarySessionPayment != null && viewModel.AvailablePaymentMethods.Exists(pm => (int)pm.PaymentMethod == primarySessionPayment.PaymentMethod))
                {
                    viewModel.PrimaryPaymentMethod = (PaymentMethodType)primarySessionPayment.PaymentMethod;
                }
                else
                {
                    // Otherwise the first offered method that is not a voucher or gift certificate
                    // is used, in the block order above. If no method qualifies,
                    // PrimaryPaymentMethod stays empty.
                    var primaryPaymentMethod = viewModel.AvailablePaymentMethods.Where(pm => pm.PaymentMethod != PaymentMethodType.Voucher && pm.PaymentMethod != PaymentMethodType.GiftCertificate).FirstOrDefault();
                    if (primaryPaymentMethod != null)
                    {
                        viewModel.PrimaryPaymentMethod = primaryPaymentMethod.PaymentMethod;
                    }
                }
            }
        }
    }
}
