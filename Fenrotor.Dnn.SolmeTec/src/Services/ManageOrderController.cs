/*
 * Serves the order-management module's Web API: a signed-in customer can view one of their orders,
 * resend its email, copy it back into the cart, start a return for a line, and pay what is still
 * owed. Each action that takes an order GUID loads the order first and refuses it unless its
 * portal and user match the current request. Paying is staged across calls: PostSalesPayment and
 * PostVoucher add entries to a session-held payment list, and DeleteSalesPayment removes them.
 * PostSalesPayment also puts a UserPayment in the session store. PutSalesOrderSet with a "Submit"
 * operation then passes the list to CartController to charge, saves the method, creates any
 * recurring order, clears the list and sends alerts.
 */
using Fenrotor.Business.Fenrotor.SolmeTec;
using static Fenrotor.Business.Fenrotor.SolmeTec.Global;
using Fenrotor.Dnn.SolmeTec.Controllers;
using Fenrotor.Dnn.SolmeTec.Data;
using Fenrotor.Dnn.SolmeTec.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Web.Http;
using System.Web.UI.WebControls;
using DotNetNuke.Common;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Users;
using System.Web.Configuration;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using DotNetNuke.Services.Mail;
using DotNetNuke.Web.Api;
using Fenrotor.Globalization;
using Fenrotor.Security.Cryptography;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Services.Journal;

namespace Fenrotor.Dnn.SolmeTec.Services
{
    /// <summary>
    /// DNN Web API controller whose actions need View access to the ManageOrder module and, except
    /// GetViewModel, an anti-forgery token; PortalSettings, UserInfo and Request come from the
    /// current DNN request.
    /// </summary>
    public class ManageOrderController : DnnApiController
    {
        /// <summary>
        /// Data-access controllers used by the actions; Web API builds a new controller instance
        /// per request, so these instances are never shared between requests.
        /// </summary>
        GalleryController galleryController;
        ProductController productController;
        ProductVariantController productVariantController;
        SalesReturnController salesReturnController;
        SalesReturnDetailController salesReturnDetailController;
        SalesOrderController salesOrderController;
        SalesOrderDetailController salesOrderDetailController;
        SalesPaymentController salesPaymentController;
        ShippingMethodController shippingMethodController;

        /// <summary>
        /// Builds every data-access helper up front so each action can use the fields directly; a
        /// few actions still create their own controller instances locally.
        /// </summary>
        public ManageOrderController()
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
        /// Returns the page model for the module, for one owned order when salesOrderGUID is given
        /// or with a null order otherwise; paging defaults to 10 items on page 1, and the
        /// payment-return and token parameters are passed through from the URLs PutSalesOrderSet
        /// builds.
        /// </summary>
        [HttpGet]
        [DnnModuleAuthorize(AccessLevel = DotNetNuke.Security.SecurityAccessLevel.View)]
        [SupportedModules("Fenrotor.Dnn.SolmeTec.ManageOrder")]
        [ActionName("ViewModel")]
        public IHttpActionResult GetViewModel([FromUri] Guid? salesOrderGUID = null, [FromUri] string paymentReturnAction = null, [FromUri]  string transactionToken = null, [FromUri] int? salesOrderPageViewSize = 10, [FromUri] int? salesOrderPageViewIndex = 1, [FromUri] string salesOrderSortExpression = null, [FromUri] string salesOrderSortDirection = null, [FromUri] string returnUrl = null, [FromUri] string tabUrl = null)
        {
            try
            {
                SalesOrder salesOrder = null;

                // Without a GUID the ownership check is skipped and the model controller receives
                // a null order.
                if (salesOrderGUID != null)
                {
                    salesOrder = (new SalesOrderController()).GetSalesOrder(salesOrderGUID.Value);

                    // A missing order, another portal's order and another user's order all give
                    // the same 400, so the caller cannot tell them apart; UserID is nullable, and
                    // a null UserID compares unequal to the current user ID, so an order with no
                    // user is rejected as well.
                    if (salesOrder == null 
                        || salesOrder.PortalID != PortalSettings.PortalId || salesOrder.UserID != UserInfo.UserID)
                    {
                        // The error text is looked up in the portal template's resource file for
                        // ViewOrder.ascx, keyed under a fixed model-state key that the client can
                        // read.
                        ModelState.AddModelError("InvalidUser.ErrorMessage.Key", Localization.GetString("InvalidUser.ErrorMessage.Value", ControlUtilies.GetPortalTemplatesSpecificResourceFile(this, "ViewOrder.ascx")));
                        return BadRequest(ModelState);
                    }
                }

                ManageOrderModelController manageOrderModelController = new ManageOrderModelController();

                // All paging, sorting, payment-return and URL parameters go to the model
                // controller unchanged; this action only does the ownership gate.
                ManageOrderViewModel viewModel = manageOrderModelController.GetViewModel(salesOrder, salesOrderPageViewSize,
                    salesOrderPageViewIndex, salesOrderSortExpression, salesOrderSortDirection, paymentReturnAction, 
                    transactionToken, returnUrl, tabUrl);

                return Ok(viewModel);
            }
            catch (Exception ex)
            {
                // Errors are logged through DNN before the 500 response, which carries the
                // exception.
                Exceptions.LogException(ex);
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Resends one email for an owned order, and only when the order is in one of the listed
        /// statuses; any other status returns 200 with nothing sent.
        /// </summary>
        [HttpPut]
        [DnnModuleAuthorize(AccessLevel = DotNetNuke.Security.SecurityAccessLevel.View)]
        [SupportedModules("Fenrotor.Dnn.SolmeTec.ManageOrder")]
        [ValidateAntiForgeryToken]
        [ActionName("Email")]
        public IHttpActionResult PutEmail(SalesOrderData salesOrderData)
        {
            try
            {
                SalesOrder salesOrder = salesOrderController.GetSalesOrder(salesOrderData.SalesOrderGUID);

                if (salesOrder == null ||
                    salesOrder.PortalID != PortalSettings.PortalId || salesOrder.UserID != UserInfo.UserID)
                {
                    ModelState.AddModelError("InvalidUser.ErrorMessage.Key", Localization.GetString("InvalidUser.ErrorMessage.Value", ControlUtilies.GetPortalTemplatesSpecificResourceFile(this, "ViewOrder.ascx")));
                    return BadRequest(ModelState);
                }

                // Orders in any status not listed here fall through to the plain 200 below without
                // an email.
                if (salesOrder.Status == (int)SalesOrderStatusType.Authorized
                    || salesOrder.Status == (int)SalesOrderStatusType.Confirmed
                    || salesOrder.Status == (int)SalesOrderStatusType.Locked
                    || salesOrder.Status == (int)SalesOrderStatusType.UnderReview
                    || salesOrder.Status == (int)SalesOrderStatusType.PartiallyDelivered
                    || salesOrder.Status == (int)SalesOrderStatusType.Delivered
                    || salesOrder.Status == (int)SalesOrderStatusType.Fulfilled)
                {
                    // The order's payments and its owner's account are loaded because every email
                    // builder below takes both.
                    List<SalesPayment> salesPayments = salesPaymentController.GetSalesPaymentsBySalesOrder(salesOrder.SalesOrderID).ToList();
                    UserInfo user = UserController.GetUserById(PortalSettings.PortalId, salesOrder.UserID.Value);

                    // These start empty and are filled by the CommunicationController builder
                    // through ref parameters, so they must be initialised before the call.
                    string from = string.Empty;
                    string to = string.Empty;
                    string cc = string.Empty;
                    string subject = string.Empty;
                    string body = string.Empty;
                    string attachmentFilename = string.Empty;

                    // UnderReview orders get a quote email; otherwise an order still awaiting
                    // payment or partly paid, credited or refunded gets an invoice, and every
                    // other payment status gets a receipt.
                    if (salesOrder.Status == (int)SalesOrderStatusType.UnderReview)
                    {
                        (new CommunicationController()).CreateSalesOrderQuoteEmail(salesOrder, salesPayments,
                            user, PortalSettings.PortalId,
                            ref from, ref to, ref cc, ref subject, ref body, ref attachmentFilename);

                        // An empty or whitespace-only attachment name sends a plain message;
                        // otherwise the file is attached with the "Pdf" argument.
                        if (string.IsNullOrEmpty(attachmentFilename.Trim()))
                        {
                            DotNetNuke.Services.Mail.Mail.SendMail(from, to, "", subject, body, "", "", "", "", "", "");
                        }
                        else
                        {
                            DotNetNuke.Services.Mail.Mail.SendMail(from, to, "", subject, body, attachmentFilename,
                            "Pdf", "", "", "", "");
                        }
                    }
                    else if (salesOrder.SalesPaymentStatus == (int)SalesPaymentStatusType.AwaitingPayment
                        || salesOrder.SalesPaymentStatus == (int)SalesPaymentStatusType.PartiallyCredited
                        || salesOrder.SalesPaymentStatus == (int)SalesPaymentStatusType.PartiallyPaid
                        || salesOrder.SalesPaymentStatus == (int)SalesPaymentStatusType.PartiallyRefunded)
                    {
                        (new CommunicationController()).CreateSalesOrderInvoiceEmail(salesOrder, salesPayments,
                            user, PortalSettings.PortalId,
                            ref from, ref to, ref cc, ref subject, ref body, ref attachmentFilename);

                        // Invoice branch: the same attachment choice as the quote branch.
                        if (string.IsNullOrEmpty(attachmentFilename.Trim()))
                        {
                            DotNetNuke.Services.Mail.Mail.SendMail(from, to, "", subject, body, "", "", "", "", "", "");
                        }
                        else
                        {
                            DotNetNuke.Services.Mail.Mail.SendMail(from, to, "", subject, body, attachmentFilename,
                            "Pdf", "", "", "", "");
                        }
                    }
                    else
                    {
                        (new CommunicationController()).CreateSalesOrderReceiptEmail(salesOrder, salesPayments,
                            user, PortalSettings.PortalId,
                            ref from, ref to, ref cc, ref subject, ref body, ref attachmentFilename);

                        // Receipt branch, reached by confirmed-type orders whose payment status is
                        // none of the four awaiting or partial states.
                        if (string.IsNullOrEmpty(attachmentFilename.Trim()))
                        {
                            DotNetNuke.Services.Mail.Mail.SendMail(from, to, "", subject, body, "", "", "", "", "", "");
                        }
                        else
                        {
                            DotNetNuke.Services.Mail.Mail.SendMail(from, to, "", subject, body, attachmentFilename,
                            "Pdf", "", "", "", "");
                        }
                    }
                }

                return Ok();
            }
            catch (Exception ex)
            {
                Exceptions.LogException(ex);
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Copies the primary lines of an owned order, with their child lines, into the current
        /// user's cart; the cart set comes from CartController for this portal before the ownership
        /// check.
        /// </summary>
        [HttpPut]
        [DnnModuleAuthorize(AccessLevel = DotNetNuke.Security.SecurityAccessLevel.View)]
        [SupportedModules("Fenrotor.Dnn.SolmeTec.ManageOrder")]
        [ValidateAntiForgeryToken]
        [ActionName("Reorder")]
        public IHttpActionResult PutReorder(SalesOrderData salesOrderData)
        {
            try
            {
                SalesOrder salesOrder = salesOrderController.GetSalesOrder(salesOrderData.SalesOrderGUID);
                SalesOrderSet salesOrderSet = CartController.Instance.GetSalesOrderSetFromCart(PortalSettings.PortalId, false);

                if (salesOrder == null || salesOrder.PortalID != PortalSettings.PortalId || salesOrder.UserID != UserInfo.UserID)
                {
                    ModelState.AddModelError("InvalidUser.ErrorMessage.Key", Localization.GetString("InvalidUser.ErrorMessage.Value", ControlUtilies.GetPortalTemplatesSpecificResourceFile(this, "ViewOrder.ascx")));
                    return BadRequest(ModelState);
                }

                // Only primary details are walked; each one's children are added under it by the
                // inner loop.
                foreach (SalesOrderDetail salesOrderDetail in salesOrder.PrimarySalesOrderDetails)
                {
                    // A line whose variant is no longer returned as active is skipped without
                    // notice, as is any variant whose inventory unit type is not Single.
                    ProductVariant productVariant = productVariantController.GetActiveProductVariant(salesOrderDetail.ProductVariantID);

                    if (productVariant != null && productVariant.InventoryUnitType == (int)InventoryUnitType.Single)
                    {
                        // The cart order is created lazily, on the first line that can be added,
                        // using that line's seller and warehouse and the caller's host address.
                        if (salesOrderSet.SalesOrder == null)
                        {
                            salesOrderSet.SalesOrder = CartController.Instance.CreateSalesOrder(PortalSettings.PortalId,
                                productVariant.Product.SellerID, productVariant.WarehouseID, null, UserInfo,
                                this.Request.GetUserHostAddress());
                        }

                        // AddProductToCart returns the details it created; the one with no parent
                        // is the new primary line, and the children below are attached to it.
                        SalesOrderDetail primarySalesOrderDetail = CartController.Instance.AddProductToCart(PortalSettings.PortalId, productVariant,
                            null, salesOrderDetail.Quantity, salesOrderDetail.BookingStartDate, salesOrderDetail.BookingStopDate, salesOrderDetail.DynamicFormResult, UserInfo,
                            this.Request.GetUserHostAddress(), salesOrderSet, null).Where<SalesOrderDetail>(s => s.ParentSalesOrderDetailID == null).FirstOrDefault();

                        // Child lines are added in the same order they hold on the original order.
                        foreach (SalesOrderDetail secondarySalesOrderDetail in salesOrderDetail.SalesOrderDetails)
                        {
                            if (secondarySalesOrderDetail.ProductPart.ProductComponent.ComponentType != (int)ComponentType.Primary) // Filter out additional primary.
                            {
                                // Each child is re-added with its own variant, product part,
                                // quantity, booking dates and form result, and is linked to the
                                // new primary line so it nests under it in the cart.
                                CartController.Instance.AddProductToCart(PortalSettings.PortalId, secondarySalesOrderDetail.ProductPart.ProductVariant,
                                    secondarySalesOrderDetail.ProductPart, secondarySalesOrderDetail.Quantity,
                                    secondarySalesOrderDetail.BookingStartDate, secondarySalesOrderDetail.BookingStopDate,
                                    secondarySalesOrderDetail.DynamicFormResult, UserInfo, this.Request.GetUserHostAddress(), salesOrderSet, primarySalesOrderDetail);
                            }
                        }
                    }
                }

                // Returns 200 even when no line qualified and the cart was left unchanged.
                return Ok();
            }
            catch (Exception ex)
            {
                Exceptions.LogException(ex);
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Builds the customer's chosen payment, from a saved method or freshly entered details,
        /// and stores it in the session payment list in place of any earlier non-voucher payment;
        /// no charge is made here, that happens in PutSalesOrderSet.
        /// </summary>
        [HttpPost]
        [DnnModuleAuthorize(AccessLevel = DotNetNuke.Security.SecurityAccessLevel.View)]
        [SupportedModules("Fenrotor.Dnn.SolmeTec.ManageOrder")]
        [ValidateAntiForgeryToken]
        [ActionName("SalesPayment")]
        public IHttpActionResult PostSalesPayment(SalesPaymentData salesPaymentData)
        {
            try
            {
                // The order is wrapped in a SalesOrderSet because the billing fields and recurring
                // flag below are read from the set.
                SalesOrder salesOrder = salesOrderController.GetSalesOrder(salesPaymentData.SalesOrderGUID);
                SalesOrderSet salesOrderSet = new SalesOrderSet(salesOrder);
                UserController userController = new UserController();
                UserInfo user = userController.GetUser(PortalSettings.PortalId, salesOrder.UserID.Value);
                // Session-held payments for this portal; vouchers added by PostVoucher live in the
                // same list.
                List<SalesPayment> salesPayments = CartController.Instance.GetSalesPaymentsFromSession(PortalSettings.PortalId);

                if (salesOrder == null || salesOrder.PortalID != PortalSettings.PortalId || salesOrder.UserID != UserInfo.UserID)
                {
                    ModelState.AddModelError("InvalidUser.ErrorMessage.Key", Localization.GetString("InvalidUser.ErrorMessage.Value", ControlUtilies.GetPortalTemplatesSpecificResourceFile(this, "ViewOrder.ascx")));
                    return BadRequest(ModelState);
                }

                // Set when any line needs later deferred billing; it feeds the card tokenisation
                // decision below.
                bool orderHasRecurringProduct = false;

                RequiredProductController requiredProductController = new RequiredProductController();
                // Get recurring products.
                foreach (SalesOrderDetail salesOrderDetail in salesOrderSet.SalesOrderDetails)
                {
                    // A variant counts as recurring when any of its active required products has a
                    // DeferDate or a positive DeferInterval; the loop stops at the first such
                    // line.
                    if (requiredProductController.GetCachedActiveRequiredProductsByProductVariant(salesOrderSet.PortalID, salesOrderDetail.ProductVariantID).Where(rp => rp.DeferDate != null || rp.DeferInterval > 0).Count() > 0)
                    {
                        orderHasRecurringProduct = true;
                        break;
                    }
                }

                UserPayment userPayment;
                SalesPayment salesPayment;

                // Saved-method branch: the stored UserPayment must belong to this portal and user,
                // or the request fails with the same 400 as an unowned order.
                if (salesPaymentData.UserPaymentGUID != null)
                {
                    userPayment = UserPaymentController.Instance.GetUserPayment(salesPaymentData.UserPaymentGUID.Value);

                    if (userPayment == null || userPayment.PortalID != PortalSettings.PortalId || userPayment.UserID != UserInfo.UserID)
                    {
                        ModelState.AddModelError("InvalidUser.ErrorMessage.Key", Localization.GetString("InvalidUser.ErrorMessage.Value", ControlUtilies.GetPortalTemplatesSpecificResourceFile(this, "ViewOrder.ascx")));
                        return BadRequest(ModelState);
                    }

                    salesPayment = new SalesPayment();
                    salesPayment.SalesPaymentGUID = Guid.NewGuid();
                    salesPayment.PaymentDate = DateTime.UtcNow;
                    salesPayment.CreateDate = DateTime.UtcNow;
                    salesPayment.UpdateDate = DateTime.UtcNow;
                    salesPayment.Origin = (int)SalesPaymentOriginType.WebManageOrder;

                    // The amount is fixed at 0 in this branch, while the new-details branch below
                    // takes salesPaymentData.Amount.
                    salesPayment.Amount = 0;

                    // Billing and card or bank fields are copied from the saved record as stored,
                    // so no encryption step runs in this branch.
                    salesPayment.FirstName = userPayment.FirstName;
                    salesPayment.LastName = userPayment.LastName;
                    salesPayment.Company = userPayment.Company;
                    salesPayment.Street = userPayment.Street;
                    salesPayment.Unit = userPayment.Unit;
                    salesPayment.District = userPayment.District;
                    salesPayment.City = userPayment.City;
                    salesPayment.SubdivisionCode = userPayment.SubdivisionCode;
                    salesPayment.PostalCode = userPayment.PostalCode;
                    salesPayment.CountryCode = userPayment.CountryCode;
                    salesPayment.Phone = userPayment.Phone;
                    salesPayment.Email = userPayment.Email;
                    salesPayment.UserHostAddress = Request.GetUserHostAddress();
                    salesPayment.PaymentMethod = userPayment.PaymentMethod;
                    // The gateway is looked up from the payment method for this portal; the stored
                    // int is turned back into PaymentMethodType with Enum.ToObject.
                    salesPayment.PaymentGateway = SalesPaymentController.Instance.GetPaymentGatewayByPaymentMethod((PaymentMethodType)Enum.ToObject(typeof(PaymentMethodType), salesPayment.PaymentMethod), PortalSettings.PortalId);

                    salesPayment.InstitutionName = userPayment.InstitutionName;
                    salesPayment.InstitutionNumber = userPayment.InstitutionNumber;
                    salesPayment.AccountType = userPayment.AccountType;
                    salesPayment.AccountNumber = userPayment.AccountNumber;
                    salesPayment.PaymentHint = userPayment.PaymentHint;
                    salesPayment.CreditCardNumber = userPayment.CreditCardNumber;
                    salesPayment.CreditCardHint = userPayment.CreditCardHint;
                    salesPayment.CreditCardCvv = userPayment.CreditCardCvv;
                    salesPayment.CreditCardExpiryMonth = userPayment.CreditCardExpiryMonth;
                    salesPayment.CreditCardExpiryYear = userPayment.CreditCardExpiryYear;
                    salesPayment.ProfileNumber = userPayment.ProfileNumber;
                    salesPayment.PaymentNumber = userPayment.PaymentNumber;

                    // Client screen, time zone, language and device values come from the request
                    // body in both branches.
                    salesPayment.ClientScreenColorDepth = salesPaymentData.ClientScreenColorDepth;
                    salesPayment.ClientScreenHeight = salesPaymentData.ClientScreenHeight;
                    salesPayment.ClientScreenWidth = salesPaymentData.ClientScreenWidth;
                    salesPayment.ClientTimeZoneOffset = salesPaymentData.ClientTimeZoneOffset;
                    salesPayment.ClientLanguage = salesPaymentData.ClientLanguage;
                    salesPayment.ClientDevice = salesPaymentData.ClientDevice;
                }
                else
                {
                    // New-details branch: a UserPayment is prepared from the order's billing
                    // details but not written here; it is put in the session and PutSalesOrderSet
                    // may insert it later.
                    userPayment = new UserPayment();
                    userPayment.UserPaymentGUID = Guid.NewGuid();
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

                    // The payment takes the requested amount and the order's billing address.
                    salesPayment = new SalesPayment();
                    salesPayment.SalesPaymentGUID = Guid.NewGuid();
                    salesPayment.PaymentDate = DateTime.UtcNow;
                    salesPayment.CreateDate = DateTime.UtcNow;
                    salesPayment.UpdateDate = DateTime.UtcNow;
                    salesPayment.Origin = (int)SalesPaymentOriginType.WebManageOrder;
                    salesPayment.Amount = salesPaymentData.Amount;
                    salesPayment.FirstName = salesOrderSet.BillingFirstName;
                    salesPayment.LastName = salesOrderSet.BillingLastName;
                    salesPayment.Company = salesOrderSet.BillingCompany;
                    salesPayment.Street = salesOrderSet.BillingStreet;
                    salesPayment.Unit = salesOrderSet.BillingUnit;
                    salesPayment.District = salesOrderSet.BillingDistrict;
                    salesPayment.City = salesOrderSet.BillingCity;
                    salesPayment.SubdivisionCode = salesOrderSet.BillingSubdivisionCode;
                    salesPayment.PostalCode = salesOrderSet.BillingPostalCode;
                    salesPayment.CountryCode = salesOrderSet.BillingCountryCode;
                    salesPayment.Phone = salesOrderSet.BillingPhone;
                    salesPayment.Email = salesOrderSet.BillingEmail;
                    salesPayment.UserHostAddress = Request.GetUserHostAddress();
                    salesPayment.PaymentMethod = (int)salesPaymentData.PaymentMethod;
                    salesPayment.PaymentGateway = SalesPaymentController.Instance.GetPaymentGatewayByPaymentMethod((PaymentMethodType)Enum.ToObject(typeof(PaymentMethodType), salesPayment.PaymentMethod), PortalSettings.PortalId);
                    salesPayment.ClientScreenColorDepth = salesPaymentData.ClientScreenColorDepth;
                    salesPayment.ClientScreenHeight = salesPaymentData.ClientScreenHeight;
                    salesPayment.ClientScreenWidth = salesPaymentData.ClientScreenWidth;
                    salesPayment.ClientTimeZoneOffset = salesPaymentData.ClientTimeZoneOffset;
                    salesPayment.ClientLanguage = salesPaymentData.ClientLanguage;
                    salesPayment.ClientDevice = salesPaymentData.ClientDevice;

                    // Only the fields of the chosen method are filled; a method not listed here
                    // keeps just the common fields set above.
                    if (salesPayment.PaymentMethod == (int)PaymentMethodType.DirectCredit)
                    {
                        salesPayment.InstitutionName = salesPaymentData.InstitutionName;
                        salesPayment.InstitutionNumber = salesPaymentData.InstitutionNumber;
                        salesPayment.AccountType = salesPaymentData.AccountType;
                        // The bank account number is encrypted with the configured key before it
                        // is stored.
                        salesPayment.AccountNumber = SymmetricStringCrypt.Encrypt(salesPaymentData.AccountNumber, StorefrontContext.Current.Configuration.DecryptedSecurityEncryptionKey);
                        // The hint keeps the last four characters by removing everything before
                        // them, so "123456789" gives "6789"; a null account number gives an empty
                        // hint.
                        salesPayment.PaymentHint = salesPaymentData.AccountNumber == null ? "" : salesPaymentData.AccountNumber.Remove(0, salesPaymentData.AccountNumber.Length - 4);
                    }
                    else if (salesPayment.PaymentMethod == (int)PaymentMethodType.CreditCard)
                    {
                        // With no card number the number, hint and CVV stay unset, but expiry,
                        // nonce, profile and payment numbers are still taken.
                        if (!string.IsNullOrEmpty(salesPaymentData.CreditCardNumber))
                        {
                            salesPayment.CreditCardNumber = SymmetricStringCrypt.Encrypt(salesPaymentData.CreditCardNumber, StorefrontContext.Current.Configuration.DecryptedSecurityEncryptionKey);
                            string creditCardDigits = salesPaymentData.CreditCardNumber.Replace(" ", "");
                            // Spaces are stripped before the last four digits are kept, and
                            // Math.Max stops the removal count going negative: "1234 5678 9012
                            // 3456" becomes 16 digits, 12 are removed and "3456" remains, while
                            // "12" stays "12".
                            salesPayment.CreditCardHint = creditCardDigits.Remove(0, System.Math.Max(0, creditCardDigits.Length - 4));
                            salesPayment.CreditCardCvv = SymmetricStringCrypt.Encrypt(salesPaymentData.CreditCardCvv, StorefrontContext.Current.Configuration.DecryptedSecurityEncryptionKey);
                        }
                        // Expiry values are turned into strings and encrypted; a missing month or
                        // year stays null.
                        salesPayment.CreditCardExpiryMonth = salesPaymentData.CreditCardExpiryMonth == null ? null : SymmetricStringCrypt.Encrypt(salesPaymentData.CreditCardExpiryMonth.ToString(), StorefrontContext.Current.Configuration.DecryptedSecurityEncryptionKey);
                        salesPayment.CreditCardExpiryYear = salesPaymentData.CreditCardExpiryYear == null ? null : SymmetricStringCrypt.Encrypt(salesPaymentData.CreditCardExpiryYear.ToString(), StorefrontContext.Current.Configuration.DecryptedSecurityEncryptionKey);
                        // The nonce, hint and authentication token are stored as received, while
                        // profile and payment numbers are encrypted with the same key.
                        salesPayment.PaymentNonce = salesPaymentData.PaymentNonce;
                        salesPayment.ProfileNumber = SymmetricStringCrypt.Encrypt(salesPaymentData.ProfileNumber, StorefrontContext.Current.Configuration.DecryptedSecurityEncryptionKey);
                        salesPayment.PaymentNumber = SymmetricStringCrypt.Encrypt(salesPaymentData.PaymentNumber, StorefrontContext.Current.Configuration.DecryptedSecurityEncryptionKey);
                        salesPayment.PaymentHint = salesPaymentData.PaymentHint;
                        salesPayment.AuthenticationToken = salesPaymentData.AuthenticationToken;
                    }
                    else if (salesPayment.PaymentMethod == (int)PaymentMethodType.Future)
                    {
                        // Future payments carry only profile and payment numbers, both encrypted,
                        // plus the hint as given.
                        salesPayment.ProfileNumber = SymmetricStringCrypt.Encrypt(salesPaymentData.ProfileNumber, StorefrontContext.Current.Configuration.DecryptedSecurityEncryptionKey);
                        salesPayment.PaymentNumber = SymmetricStringCrypt.Encrypt(salesPaymentData.PaymentNumber, StorefrontContext.Current.Configuration.DecryptedSecurityEncryptionKey);
                        salesPayment.PaymentHint = salesPaymentData.PaymentHint;
                    }
                    else if (salesPayment.PaymentMethod == (int)PaymentMethodType.BitPayInvoice
                        || salesPayment.PaymentMethod == (int)PaymentMethodType.PayPal
                        || salesPayment.PaymentMethod == (int)PaymentMethodType.BitPay)
                    {
                        // These three methods carry only a nonce from the client.
                        salesPayment.PaymentNonce = salesPaymentData.PaymentNonce;
                    }

                    // The same method-specific values, already encrypted where that applies, are
                    // mirrored onto the UserPayment so it can be saved later as a reusable method.
                    userPayment.PaymentMethod = salesPayment.PaymentMethod;

                    if (salesPayment.PaymentMethod == (int)PaymentMethodType.DirectCredit)
                    {
                        userPayment.InstitutionName = salesPayment.InstitutionName;
                        userPayment.InstitutionNumber = salesPayment.InstitutionNumber;
                        userPayment.AccountType = salesPayment.AccountType;
                        userPayment.AccountNumber = salesPayment.AccountNumber;
                        userPayment.PaymentHint = salesPayment.PaymentHint;
                    }
                    else if (salesPayment.PaymentMethod == (int)PaymentMethodType.CreditCard)
                    {
                        userPayment.PaymentNonce = salesPayment.PaymentNonce;
                        userPayment.ProfileNumber = salesPayment.ProfileNumber;
                        userPayment.PaymentNumber = salesPayment.PaymentNumber;
                        userPayment.PaymentHint = salesPayment.PaymentHint;
                        userPayment.CreditCardNumber = salesPayment.CreditCardNumber;
                        userPayment.CreditCardHint = salesPayment.CreditCardHint;
                        userPayment.CreditCardExpiryMonth = salesPayment.CreditCardExpiryMonth;
                        userPayment.CreditCardExpiryYear = salesPayment.CreditCardExpiryYear;
                        userPayment.CreditCardCvv = salesPayment.CreditCardCvv;
                        userPayment.AuthenticationToken = salesPayment.AuthenticationToken;

                        // The card is tokenised now when the order is recurring, or when the
                        // request has a payment number without a profile number, or a nonce; the
                        // gateway must also be one of the five names listed and card tokens must
                        // be active in configuration. With a nonce, the "Elavon" gateway and
                        // tokens active, a one-off order is tokenised too.
                        if ((orderHasRecurringProduct
                                || salesOrderSet.HasRecurringProduct
                                || ( ( String.IsNullOrEmpty(userPayment.ProfileNumber)
                                        && !String.IsNullOrEmpty(userPayment.PaymentNumber) )
                                        || !String.IsNullOrEmpty(userPayment.PaymentNonce) ) )
                            && ( salesPayment.PaymentGateway == "PayPalPayflow"
                                    || salesPayment.PaymentGateway == "TNSPay"
                                    || salesPayment.PaymentGateway == "USAePay"
                                    || salesPayment.PaymentGateway == "Elavon"
                                    || salesPayment.PaymentGateway == "Flavor" )
                            && StorefrontContext.Current.Configuration.PaymentMethodsCreditCardTokenActive)
                        {
                            // After CreatePayment the code reads the PaymentGateway* numbers and
                            // hint from userPayment; raw card number, hint and CVV are dropped
                            // from the UserPayment only, and the gateway values replace the
                            // numbers and hint on both records.
                            UserPaymentController.Instance.CreatePayment(userPayment, PortalSettings.PortalId);
                            userPayment.CreditCardNumber = null;
                            userPayment.CreditCardHint = null;
                            userPayment.CreditCardCvv = null;
                            userPayment.PaymentNumber = userPayment.PaymentGatewayPaymentNumber;
                            userPayment.ProfileNumber = userPayment.PaymentGatewayProfileNumber;
                            userPayment.PaymentHint = userPayment.PaymentGatewayPaymentHint;
                            salesPayment.ProfileNumber = userPayment.PaymentGatewayProfileNumber;
                            salesPayment.PaymentNumber = userPayment.PaymentGatewayPaymentNumber;
                            salesPayment.PaymentHint = userPayment.PaymentGatewayPaymentHint;
                        }
                    }
                    else if (salesPayment.PaymentMethod == (int)PaymentMethodType.Future)
                    {
                        userPayment.ProfileNumber = salesPayment.ProfileNumber;
                        userPayment.PaymentNumber = salesPayment.PaymentNumber;
                        userPayment.PaymentHint = salesPayment.PaymentHint;
                    }
                    else if (salesPayment.PaymentMethod == (int)PaymentMethodType.BitPayInvoice
                        || salesPayment.PaymentMethod == (int)PaymentMethodType.PayPal
                        || salesPayment.PaymentMethod == (int)PaymentMethodType.BitPay)
                    {
                        userPayment.PaymentNonce = salesPayment.PaymentNonce;
                    }
                }

                // The list keeps at most one non-voucher payment: MasterVoucher and MallVoucher
                // entries stay, and the first other entry is replaced, so [MasterVoucher,
                // CreditCard] plus a new Future payment becomes [MasterVoucher, Future].
                SalesPayment oldSalesPayment = salesPayments.Where(p => p.PaymentMethod != (int)PaymentMethodType.MasterVoucher && p.PaymentMethod != (int)PaymentMethodType.MallVoucher).FirstOrDefault();

                if (oldSalesPayment != null)
                {
                    salesPayments.Remove(oldSalesPayment);
                }

                salesPayments.Add(salesPayment);

                // The updated list goes back to the session; the UserPayment is saved under
                // "PaymentMethodSaveInformation" plus the portal ID, the key PutSalesOrderSet
                // reads it from.
                CartController.Instance.SetSalesPaymentSession(PortalSettings.PortalId, salesPayments);
                SessionStore.SetValue("PaymentMethodSaveInformation" + PortalSettings.PortalId.ToString(), userPayment);

                return Ok();
            }
            catch (Exception ex)
            {
                Exceptions.LogException(ex);
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Adds one line of an owned order, with its child lines, to the user's open return,
        /// creating or retargeting that return as needed, and chooses the request type from the
        /// first return window still open.
        /// </summary>
        [HttpPut]
        [DnnModuleAuthorize(AccessLevel = DotNetNuke.Security.SecurityAccessLevel.View)]
        [SupportedModules("Fenrotor.Dnn.SolmeTec.ManageOrder")]
        [ValidateAntiForgeryToken]
        [ActionName("SalesReturnDetail")]
        public IHttpActionResult PutSalesReturnDetail(SalesReturnDetailData salesReturnDetailData)
        {
            try
            {
                // The line is loaded by ID and ownership is checked on the order it belongs to.
                SalesOrderDetail salesOrderDetail = salesOrderDetailController.GetSalesOrderDetail(salesReturnDetailData.SalesOrderDetailID);
                SalesOrder salesOrder = salesOrderController.GetSalesOrder(salesOrderDetail.SalesOrderID);

                if (salesOrder == null || salesOrder.PortalID != PortalSettings.PortalId || salesOrder.UserID != UserInfo.UserID)
                {
                    ModelState.AddModelError("InvalidUser.ErrorMessage.Key", Localization.GetString("InvalidUser.ErrorMessage.Value", ControlUtilies.GetPortalTemplatesSpecificResourceFile(this, "ViewOrder.ascx")));
                    return BadRequest(ModelState);
                }

                // Candidates are the user's Locked returns; the first one that is still empty, or
                // already has this order's seller and warehouse, is reused. ToList runs the status
                // filter before the second filter reads each return's details.
                SalesReturn salesReturn = salesReturnController.GetSalesReturnsByUser(PortalSettings.PortalId, UserInfo.UserID).Where(sr => sr.Status == (int)SalesReturnStatusType.Locked).ToList().Where(sr => (sr.SalesReturnDetails.Count == 0) || (sr.SellerID.Equals(salesOrderDetail.SalesOrder.SellerID) && sr.WarehouseID.Equals(salesOrderDetail.SalesOrder.WarehouseID))).FirstOrDefault();

                // With no candidate, a new Locked return is created for this order's seller and
                // warehouse, stamped with the current culture and UTC dates, and inserted so it
                // has a SalesReturnID for the details below.
                if (salesReturn == null)
                {
                    salesReturn = new SalesReturn();
                    salesReturn.CreateDate = DateTime.UtcNow;
                    salesReturn.CultureCode = Thread.CurrentThread.CurrentCulture.Name;
                    salesReturn.PortalID = this.PortalSettings.PortalId;
                    salesReturn.SellerID = salesOrderDetail.SalesOrder.SellerID;
                    salesReturn.WarehouseID = salesOrderDetail.SalesOrder.WarehouseID;
                    salesReturn.ReturnDate = DateTime.UtcNow;

                    // Active countries limited to the configured allowed codes; this list is used
                    // only to vet the portal default country.
                    List<Fenrotor.Globalization.Country> countries = Fenrotor.Globalization.Country.GetActiveCountries().Where(c => StorefrontContext.Current.Configuration.GeneralCountryAllowed.Contains(c.IsoAlpha2Code)).ToList();
                    
                    // With no country in the profile, the portal default is used only when it is
                    // in the allowed list; otherwise the profile's code is looked up and used when
                    // found, and the shipping country stays unset in any remaining case.
                    if (String.IsNullOrEmpty(this.UserInfo.Profile.GetCountryCode()))
                    {
                        Fenrotor.Globalization.Country defaultCountry = Global.GetDefaultCountry(this.PortalSettings.PortalId);

                        if (defaultCountry != null && countries.Exists(c => c.IsoAlpha2Code == defaultCountry.IsoAlpha2Code))
                        {
                            salesReturn.ShippingCountryCode = defaultCountry.IsoAlpha2Code;
                        }
                    }
                    else
                    {
                        Fenrotor.Globalization.Country country = Fenrotor.Globalization.Country.GetCountryByIsoAlpha2Code(this.UserInfo.Profile.GetCountryCode());

                        if (country != null)
                        {
                            salesReturn.ShippingCountryCode = country.IsoAlpha2Code;
                        }
                    }

                    salesReturn.Status = (int)SalesReturnStatusType.Locked;
                    salesReturn.UpdateDate = DateTime.UtcNow;
                    salesReturn.UserID = this.UserInfo.UserID;
                    salesReturnController.Insert(salesReturn);
                }
                else if (salesReturn.SellerID != salesOrderDetail.SalesOrder.SellerID || salesReturn.WarehouseID != salesOrderDetail.SalesOrder.WarehouseID)
                {
                    // Make sure any preexisting returns are the same seller.
                    salesReturn.SellerID = salesOrderDetail.SalesOrder.SellerID;
                    // This branch is reached only by a return with no details yet, because the
                    // selection above accepts a different seller or warehouse only when
                    // SalesReturnDetails is empty; the return is moved to this line's seller and
                    // warehouse and its date is reset.
                    salesReturn.WarehouseID = salesOrderDetail.SalesOrder.WarehouseID;
                    salesReturn.ReturnDate = DateTime.UtcNow;
                    salesReturnController.Update(salesReturn);
                }

                // The primary return line asks for the full ordered quantity, starts Locked, and
                // has an Undefined reason for the customer to fill in later.
                SalesReturnDetail primarySalesReturnDetail = new SalesReturnDetail();
                primarySalesReturnDetail.ParentSalesReturnDetailID = null;
                primarySalesReturnDetail.CreateDate = DateTime.UtcNow;
                primarySalesReturnDetail.ProductVariantID = salesOrderDetail.ProductVariantID;
                primarySalesReturnDetail.Quantity = salesOrderDetail.Quantity;
                primarySalesReturnDetail.ReasonType = (int)ReturnReasonType.Undefined;
                primarySalesReturnDetail.Status = (int)SalesReturnDetailStatusType.Locked;

                // The variant is read from cache for its per-variant return windows.
                ProductVariant productVariant = productVariantController.GetCachedProductVariant(PortalSettings.PortalId, salesOrderDetail.ProductVariantID);

                // Each window uses the variant's interval when set and the store default
                // otherwise, and the interval type always comes from the same source: a variant
                // with a null CreditInterval takes both the interval and the type from
                // configuration.
                int defaultCreditInterval = productVariant.CreditInterval ?? StorefrontContext.Current.Configuration.SalesReturnCreditInterval;
                IntervalType defaultCreditIntervalType = (IntervalType)(productVariant.CreditInterval != null ? productVariant.CreditIntervalType : StorefrontContext.Current.Configuration.SalesReturnCreditIntervalType);

                int defaultExchangeInterval = productVariant.ExchangeInterval ?? StorefrontContext.Current.Configuration.SalesReturnExchangeInterval;
                IntervalType defaultExchangeIntervalType = (IntervalType)(productVariant.ExchangeInterval != null ? productVariant.ExchangeIntervalType : StorefrontContext.Current.Configuration.SalesReturnExchangeIntervalType);

                int defaultRefundInterval = productVariant.RefundInterval ?? StorefrontContext.Current.Configuration.SalesReturnRefundInterval;
                IntervalType defaultRefundIntervalType = (IntervalType)(productVariant.RefundInterval != null ? productVariant.RefundIntervalType : StorefrontContext.Current.Configuration.SalesReturnRefundIntervalType);

                int defaultRepairInterval = productVariant.RepairInterval ?? StorefrontContext.Current.Configuration.SalesReturnRepairInterval;
                IntervalType defaultRepairIntervalType = (IntervalType)(productVariant.RepairInterval != null ? productVariant.RepairIntervalType : StorefrontContext.Current.Configuration.SalesReturnRepairIntervalType);

                // Windows are tried in the order credit, exchange, refund, repair, and the first
                // one whose end, computed from the order date, is not yet past wins; an interval
                // of 0 or less disables that window. With credit at 0 and exchange still open, the
                // line becomes Exchange even if refund is also open; when no window is open
                // RequestType is left unset.
                if (defaultCreditInterval > 0 && Global.DateTimeFromInterval(salesOrder.OrderDate, defaultCreditInterval, defaultCreditIntervalType) >= DateTime.UtcNow)
                {
                    primarySalesReturnDetail.RequestType = (int)ReturnRequestType.Credit;
                }
                else if (defaultExchangeInterval > 0 && Global.DateTimeFromInterval(salesOrder.OrderDate, defaultExchangeInterval, defaultExchangeIntervalType) >= DateTime.UtcNow)
                {
                    primarySalesReturnDetail.RequestType = (int)ReturnRequestType.Exchange;
                }
                else if (defaultRefundInterval > 0 && Global.DateTimeFromInterval(salesOrder.OrderDate, defaultRefundInterval, defaultRefundIntervalType) >= DateTime.UtcNow)
                {
                    primarySalesReturnDetail.RequestType = (int)ReturnRequestType.Refund;
                }
                else if (defaultRepairInterval > 0 && Global.DateTimeFromInterval(salesOrder.OrderDate, defaultRepairInterval, defaultRepairIntervalType) >= DateTime.UtcNow)
                {
                    primarySalesReturnDetail.RequestType = (int)ReturnRequestType.Repair;
                }
                
                // The return line is linked to the order line and to the open return, whose ID was
                // assigned on insert or was already present.
                primarySalesReturnDetail.SalesOrderDetailID = salesOrderDetail.SalesOrderDetailID;
                primarySalesReturnDetail.SalesReturnID = salesReturn.SalesReturnID;
                primarySalesReturnDetail.UpdateDate = DateTime.UtcNow;
                // The primary line is inserted before its children so its SalesReturnDetailID
                // exists to serve as their parent ID.
                salesReturnDetailController.Insert(primarySalesReturnDetail);

                // Each child order line becomes a child return line with the same quantity and
                // Locked status.
                foreach (SalesOrderDetail secondarySalesOrderDetail in salesOrderDetail.SalesOrderDetails)
                {
                    SalesReturnDetail secondarySalesReturnDetail = new SalesReturnDetail();
                    secondarySalesReturnDetail.ParentSalesReturnDetailID = primarySalesReturnDetail.SalesReturnDetailID;
                    secondarySalesReturnDetail.CreateDate = DateTime.UtcNow;
                    secondarySalesReturnDetail.ProductVariantID = secondarySalesOrderDetail.ProductVariantID;
                    secondarySalesReturnDetail.Quantity = secondarySalesOrderDetail.Quantity;
                    secondarySalesReturnDetail.ReasonType = (int)ReturnReasonType.Undefined;
                    secondarySalesReturnDetail.Status = (int)SalesReturnDetailStatusType.Locked;

                    ProductVariant thisProductVariant = productVariantController.GetCachedProductVariant(PortalSettings.PortalId, secondarySalesOrderDetail.ProductVariantID);

                    // Children take the parent's request type instead of working out their own
                    // windows.
                    secondarySalesReturnDetail.RequestType = primarySalesReturnDetail.RequestType;
                    secondarySalesReturnDetail.SalesOrderDetailID = secondarySalesOrderDetail.SalesOrderDetailID;
                    secondarySalesReturnDetail.SalesReturnID = salesReturn.SalesReturnID;
                    secondarySalesReturnDetail.UpdateDate = DateTime.UtcNow;
                    salesReturnDetailController.Insert(secondarySalesReturnDetail);
                }

                // The response describes the primary return line and carries a link to the returns
                // tab for this return's GUID.
                SalesReturnDetailModel viewModel = (new SalesReturnDetailModel()).MapSalesReturnDetail(primarySalesReturnDetail);

                int salesReturnsTabID = Global.GetLocalizedDefaultModuleTabID(this.PortalSettings.PortalId, "SalesReturns", false);
                viewModel.MapManageReturn(salesReturnsTabID, salesReturn.SalesReturnGUID);

                return Ok(viewModel);
            }
            catch (Exception ex)
            {
                Exceptions.LogException(ex);
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Handles the payment submit for an owned order; an operation without "Submit" in it does
        /// nothing past the ownership check and returns 204.
        /// </summary>
        [HttpPut]
        [DnnModuleAuthorize(AccessLevel = DotNetNuke.Security.SecurityAccessLevel.View)]
        [SupportedModules("Fenrotor.Dnn.SolmeTec.ManageOrder")]
        [ValidateAntiForgeryToken]
        [ActionName("SalesOrderSet")]
        public IHttpActionResult PutSalesOrderSet(SalesOrderSetData salesOrderSetData)
        {
            try
            {
                // The user lookup reads the order's UserID before the ownership check below.
                SalesOrder salesOrder = salesOrderController.GetSalesOrder(salesOrderSetData.SalesOrderGUID);
                SalesOrderSet salesOrderSet = new SalesOrderSet(salesOrder);

                UserController userController = new UserController();
                UserInfo user = userController.GetUser(PortalSettings.PortalId, salesOrder.UserID.Value);
                List<SalesPayment> salesPayments = CartController.Instance.GetSalesPaymentsFromSession(PortalSettings.PortalId);

                if (salesOrder == null || salesOrder.PortalID != PortalSettings.PortalId || salesOrder.UserID != UserInfo.UserID)
                {
                    ModelState.AddModelError("InvalidUser.ErrorMessage.Key", Localization.GetString("InvalidUser.ErrorMessage.Value", ControlUtilies.GetPortalTemplatesSpecificResourceFile(this, "ViewOrder.ascx")));
                    return BadRequest(ModelState);
                }

                // This is a substring test, so any operation name containing "Submit" starts the
                // payment; a null Operation throws and ends in the localized 400 from the outer
                // catch.
                if (salesOrderSetData.Operation.Contains("Submit"))
                {
                    // Same non-voucher selection as PostSalesPayment, so this is the payment that
                    // action stored; it is null when the list holds only vouchers.
                    SalesPayment salesPayment = salesPayments.Where(p => p.PaymentMethod != (int)PaymentMethodType.MasterVoucher && p.PaymentMethod != (int)PaymentMethodType.MallVoucher).FirstOrDefault();

                    // The transaction token is the first 3 characters of the order GUID followed
                    // by the first 5 of a new GUID, so an order GUID starting "1a2" and a new GUID
                    // starting "9f8e7" give "1a29f8e7"; it is kept in the session and placed in
                    // the success URL.
                    SessionStore.SetValue("ManageOrderOperation" + PortalSettings.PortalId.ToString(), salesOrderSet.SalesOrder.SalesOrderGUID.ToString().Substring(0, 3) + Guid.NewGuid().ToString().Substring(0, 5));

                    // GetViewModel accepts salesOrderGUID and transactionToken as query parameters
                    // of these same names.
                    string[] transactionUrlParameters1 = { "XmlTransactionStatus=Success", "salesOrderGUID=" + salesOrderSet.SalesOrder.SalesOrderGUID.ToString(), "transactionToken=" + SessionStore.GetValue("ManageOrderOperation" + PortalSettings.PortalId)?.ToString() };

                    // NavigateURL gives a page-relative URL, and resolving it against the request
                    // URI makes it absolute for the gateway.
                    string returnUrl = new Uri(this.Request.RequestUri, Globals.NavigateURL(this.PortalSettings.ActiveTab.TabID, "", transactionUrlParameters1)).ToString();

                    // The failure URL carries the order GUID but no token.
                    string[] transactionUrlParameters2 = { "XmlTransactionStatus=Failure", "salesOrderGUID=" + salesOrderSet.SalesOrder.SalesOrderGUID.ToString() };
                    string cancelUrl = new Uri(this.Request.RequestUri, Globals.NavigateURL(this.PortalSettings.ActiveTab.TabID, "", transactionUrlParameters2)).ToString();

                    // The payment page URL names the portal and the URL-encoded payment GUID, and
                    // is null when there is no non-voucher payment.
                    string tabUrl = salesPayment != null ? new Uri(this.Request.RequestUri, System.Web.VirtualPathUtility.ToAbsolute("~/DesktopModules/FenrotorDnnSolmeTec/Payment.aspx?portalID=" + this.PortalSettings.PortalId + "&salesPaymentGUID=" + System.Web.HttpUtility.UrlEncode(salesPayment.SalesPaymentGUID.ToString()))).ToString() : null;

                    // The last argument is true only when the client sent the PaymentReturnAction
                    // "Continue"; a true result means the payment went through and the save,
                    // recurring and alert steps below run.
                    if (CartController.Instance.ProcessManageOrderPayment(salesOrderSet, salesPayments, user, this.PortalSettings.PortalId, returnUrl, cancelUrl, tabUrl, salesOrderSetData.PaymentReturnAction == "Continue"))
                    {
                        // The recurring check is repeated on the same rule as in PostSalesPayment,
                        // because this request has no access to that request's flag.
                        bool orderHasRecurringProduct = false;

                        RequiredProductController requiredProductController = new RequiredProductController();
                        
                        // Get recurring products.
                        foreach (SalesOrderDetail salesOrderDetail in salesOrderSet.SalesOrderDetails)
                        {
                            if (requiredProductController.GetCachedActiveRequiredProductsByProductVariant(salesOrderSet.PortalID, salesOrderDetail.ProductVariantID).Where(rp => rp.DeferDate != null || rp.DeferInterval > 0).Count() > 0)
                            {
                                orderHasRecurringProduct = true;
                                break;
                            }
                        }
                        
                        // The payment method is kept when the customer asked for it or when the
                        // order needs future billing.
                        if (salesOrderSetData.SaveUserPayment || orderHasRecurringProduct || salesOrderSet.HasRecurringProduct)
                        {
                            UserPaymentController userPaymentController = new UserPaymentController();

                            // Only a UserPayment still without an ID, the one built from new
                            // details, is completed and stored; a saved method loaded from the
                            // database passes straight to the recurring order.
                            UserPayment userPayment = (UserPayment)SessionStore.GetValue("PaymentMethodSaveInformation" + this.PortalSettings.PortalId);

                            if (userPayment != null && userPayment.UserPaymentID == 0)
                            {
                                // Billing fields are refreshed from the order set after the
                                // charge.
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

                                // Profile and payment numbers and the hint returned by the gateway
                                // during the charge replace the session values, but only when they
                                // are not empty.
                                if (salesPayment != null)
                                {
                                    // Check whether we have already stored a profile.
                                    if (!String.IsNullOrEmpty(salesPayment.PaymentGatewayProfileNumber))
                                    {
                                        userPayment.ProfileNumber = salesPayment.PaymentGatewayProfileNumber;
                                    }

                                    // Check whether we have already stored payment.
                                    if (!String.IsNullOrEmpty(salesPayment.PaymentGatewayPaymentNumber))
                                    {
                                        userPayment.PaymentNumber = salesPayment.PaymentGatewayPaymentNumber;
                                    }

                                    if (!String.IsNullOrEmpty(salesPayment.PaymentGatewayPaymentHint))
                                    {
                                        userPayment.PaymentHint = salesPayment.PaymentGatewayPaymentHint;
                                    }

                                    // Card tokens are created here for every active card gateway
                                    // except the names listed; a failure is logged and ignored, so
                                    // the record is still saved with the values it already has.
                                    if (salesPayment.PaymentMethod == (int)PaymentMethodType.CreditCard
                                        && StorefrontContext.Current.Configuration.PaymentMethodsCreditCardTokenActive
                                        && salesPayment.PaymentGateway != "USAePay"
                                        && salesPayment.PaymentGateway != "FlavorPayments"
                                        && salesPayment.PaymentGateway != "Flavor"
                                        && salesPayment.PaymentGateway != "Elavon"
                                        && salesPayment.PaymentGateway != "TNSPay")
                                    {
                                        try
                                        {
                                            UserPaymentController.Instance.CreatePayment(userPayment, PortalSettings.PortalId);
                                            userPayment.CreditCardNumber = null;
                                            userPayment.CreditCardHint = null;
                                            userPayment.CreditCardCvv = null;
                                            userPayment.PaymentNumber = userPayment.PaymentGatewayPaymentNumber;
                                            userPayment.ProfileNumber = userPayment.PaymentGatewayProfileNumber;
                                            userPayment.PaymentHint = userPayment.PaymentGatewayPaymentHint;
                                        }
                                        catch (Exception ex)
                                        {
                                            Exceptions.LogException(ex);
                                        }
                                    }
                                }

                                // A matching saved method is reused instead of inserting a
                                // duplicate.
                                UserPayment lastUserPayment = userPaymentController.FindMatchingUserPayment(userPayment);

                                if (lastUserPayment == null)
                                {
                                    // The CVV is dropped before insert unless configuration allows
                                    // storing card verification values.
                                    if (!StorefrontContext.Current.Configuration.SecurityStoreCreditCardVerification)
                                    {
                                        userPayment.CreditCardCvv = null;
                                    }

                                    userPaymentController.Insert(userPayment);
                                }
                                else
                                {
                                    userPayment = lastUserPayment;
                                }
                            }
                         
                            // The recurring order is created with the new or matched method, and
                            // also runs when only SaveUserPayment was set.
                            RecurringSalesOrderController recurringSalesOrderController = new RecurringSalesOrderController();

                            recurringSalesOrderController.CreateRecurringSalesOrder(salesOrderSet, userPayment, this.PortalSettings.PortalId);
                        }
                        
                        // The session list is cleared after a successful charge, while the local
                        // salesPayments list is still used by the alert emails below.
                        CartController.Instance.ClearSalesPaymentSession(PortalSettings.PortalId);

                        // Send alert e-mails.
                        try
                        {
                            // Alert emails are sent per order in the set, and only when
                            // configuration enables them; any failure is logged without affecting
                            // the 200 response.
                            if (StorefrontContext.Current.Configuration.CommunicationSalesOrderAlertEmailActive)
                            {
                                // Send to email address(es) specified.
                                foreach (SalesOrder orderSalesOrder in salesOrderSet.SalesOrders)
                                {
                                    string from = String.Empty;
                                    string to = String.Empty;
                                    string cc = String.Empty;
                                    string subject = String.Empty;
                                    string body = String.Empty;
                                    string attachmentFilename = String.Empty;

                                    new CommunicationController().CreateSalesPaymentAlertEmail(orderSalesOrder, salesPayments, this.UserInfo, this.PortalSettings.PortalId, ref from, ref to, ref cc, ref subject, ref body, ref attachmentFilename);

                                    // Unlike PutEmail, the cc list from the builder is passed as
                                    // the third argument here.
                                    if (string.IsNullOrEmpty(attachmentFilename.Trim()))
                                    {
                                        DotNetNuke.Services.Mail.Mail.SendMail(from, to, cc, subject, body, "", "", "", "", "", "");
                                    }
                                    else
                                    {
                                        DotNetNuke.Services.Mail.Mail.SendMail(from, to, cc, subject, body, attachmentFilename,
                                        "Pdf", "", "", "", "");
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Exceptions.LogException(ex);
                        }

                        string[] confirmationUrlParameters = { "salesOrderGUID=" + salesOrderSet.SalesOrder.SalesOrderGUID.ToString() };
                        // The confirmation link points to the localized tab holding the ViewOrder
                        // module and carries the order GUID.
                        salesOrderSetData.ConfirmationUrl = Globals.NavigateURL(Util.GetLocalizedTabID((new ModuleController()).GetModuleByDefinition(this.PortalSettings.PortalId, "ViewOrder").TabID, this.PortalSettings.PortalId), "", confirmationUrlParameters);

                        // Return a new HTTP 200 response message (OK) with TReturnData in the content body.
                        // This status code might be used for dynamic page template content.
                        return Ok(salesOrderSetData);
                    }
                    else
                    {
                        // A pending gateway result is not an error when the gateway gave a
                        // redirect URL or a form to post; the client gets those fields with 200,
                        // and a pending result with neither gives a 400.
                        if (salesPayment.PaymentGatewayResponseCode != null && salesPayment.PaymentGatewayResponseCode == (int)PaymentGatewayResponseCodeType.Pending)
                        {
                            if (!String.IsNullOrEmpty(salesPayment.PaymentGatewayPaymentRedirectUrl))
                            {
                                // For PayPal, Sage Pay Form and other review-view gateways.
                                salesOrderSetData.PaymentGatewayPaymentRedirectUrl = salesPayment.PaymentGatewayPaymentRedirectUrl;

                                // Return a new HTTP 200 response message (OK) with TReturnData in the content body.
                                // This status code might be used for dynamic page template content.
                                return Ok(salesOrderSetData);
                            }
                            else if (!String.IsNullOrEmpty(salesPayment.PaymentGatewayPaymentFormPost))
                            {
                                // For POST redirect HTTP.
                                salesOrderSetData.PaymentGatewayPaymentFormTarget = salesPayment.PaymentGatewayPaymentTarget;
                                salesOrderSetData.PaymentGatewayPaymentFormPost = salesPayment.PaymentGatewayPaymentFormPost;

                                // Return a new HTTP 200 response message (OK) with TReturnData in the content body.
                                // This status code might be used for dynamic page template content.
                                return Ok(salesOrderSetData);
                            }

                            // Pending with no redirect or form post: the localized pending message
                            // from PaymentReturn.ascx.
                            return BadRequest(Localization.GetString("PaymentPending.ErrorMessage", ControlUtilies.GetPortalTemplatesSpecificResourceFile(this, "PaymentReturn.ascx")));
                        }

                        // Other unforeseen error occured.
                        int adminAlertLogPortalID = this.PortalSettings.PortalId;
                        // Every other failed result is written to the admin alert log with the
                        // method, gateway, its responses, IDs, host address, user agent and user
                        // name before the response is chosen.
                        Dictionary<string, string> adminAlertLogProperties = new Dictionary<string, string>()
                        {
                            { "AdminAlertLogGUID", Guid.NewGuid().ToString() },
                            { "SalesPaymentMethod", Enum.ToObject(typeof(PaymentMethodType), salesPayment.PaymentMethod).ToString() },
                            { "SalesPaymentGateway", salesPayment.PaymentGateway },
                            { "SalesPaymentResponseMessage", salesPayment.PaymentGatewayResponseMessage },
                            { "SalesPaymentResponseDetail", salesPayment.PaymentGatewayDetailedResponse },
                            { "SalesOrderID", salesPayment.SalesOrderID.ToString() },
                            { "SalesPaymentGUID", salesPayment.SalesPaymentGUID.ToString() },
                            { "UserHostAddress", this.Request.GetUserHostAddress() },
                            { "UserAgent", this.Request.Headers.UserAgent.ToString() },
                            { "UserName", this.UserInfo.Username }
                        };

                        Util.LogAdminAlert(adminAlertLogPortalID, adminAlertLogProperties);

                        // A redirect URL is returned with 200 even after a failed result, so the
                        // client still sends the customer to the gateway.
                        if (!String.IsNullOrEmpty(salesPayment.PaymentGatewayPaymentRedirectUrl))
                        {
                            // For PayPal, Sage Pay Form and other review-view gateways.
                            salesOrderSetData.PaymentGatewayPaymentRedirectUrl = salesPayment.PaymentGatewayPaymentRedirectUrl;
                            return Ok(salesOrderSetData);
                        }
                        else
                        {
                            // Declined returns the declined text, the descriptor label and the
                            // gateway message joined together; any other non-null code except
                            // CallLine and Error gives 204, and a null code, CallLine or Error
                            // gives the generic payment error.
                            if (salesPayment.PaymentGatewayResponseCode != null && salesPayment.PaymentGatewayResponseCode == (int)PaymentGatewayResponseCodeType.Declined)
                            {
                                return BadRequest(Localization.GetString("PaymentDeclined.ErrorMessage", ControlUtilies.GetPortalTemplatesSpecificResourceFile(this, "PaymentReturn.ascx")) + Localization.GetString("PaymentDeclinedShipmentDescriptor.FieldError.Key", ControlUtilies.GetPortalTemplatesSpecificResourceFile(this, "PaymentGatewayResponse.ascx")) + salesPayment.PaymentGatewayResponseMessage);
                            }
                            else if (salesPayment.PaymentGatewayResponseCode != null
                                    && salesPayment.PaymentGatewayResponseCode != (int)PaymentGatewayResponseCodeType.CallLine
                                    && salesPayment.PaymentGatewayResponseCode != (int)PaymentGatewayResponseCodeType.Error)
                            {
                                return StatusCode(HttpStatusCode.NoContent);
                            }

                            return BadRequest(Localization.GetString("PaymentError.ErrorMessage", ControlUtilies.GetPortalTemplatesSpecificResourceFile(this, "PaymentReturn.ascx")));
                        }
                    }
                }

                // Send a new HTTP 204 response message (No Content) with no content body.
                // This status code might be used for post data for web action with no data returned.
                return StatusCode(HttpStatusCode.NoContent);
            }
            catch (Exception ex)
            {
                Exceptions.LogException(ex);
                // This action answers unexpected errors with a localized 400 from
                // ManageOrder.ascx, not the 500 the other actions return.
                return BadRequest(Localization.GetString("ProcessTransaction.ErrorMessage", ControlUtilies.GetPortalTemplatesSpecificResourceFile(this, "ManageOrder.ascx")));
            }
        }

        /// <summary>
        /// Applies a voucher code to an owned order by adding a MasterVoucher payment to the
        /// session list, capped at what is still owed; no charge is made here.
        /// </summary>
        [HttpPost]
        [DnnModuleAuthorize(AccessLevel = DotNetNuke.Security.SecurityAccessLevel.View)]
        [SupportedModules("Fenrotor.Dnn.SolmeTec.ManageOrder")]
        [ValidateAntiForgeryToken]
        [ActionName("Voucher")]
        public IHttpActionResult PostVoucher(VoucherData voucherData)
        {
            try
            {
                // A missing or empty code returns a bare 400 before the order is loaded.
                if (string.IsNullOrEmpty(voucherData.VoucherCode))
                {
                    return BadRequest();
                }

                VoucherController voucherController = new VoucherController();
                UserInfo user = this.UserInfo;
                SalesOrder salesOrder = salesOrderController.GetSalesOrder(voucherData.SalesOrderGUID);
                SalesOrderSet salesOrderSet = new SalesOrderSet(salesOrder);

                if (salesOrder == null || salesOrder.PortalID != PortalSettings.PortalId || salesOrder.UserID != UserInfo.UserID)
                {
                    ModelState.AddModelError("InvalidUser.ErrorMessage.Key", Localization.GetString("InvalidUser.ErrorMessage.Value", ControlUtilies.GetPortalTemplatesSpecificResourceFile(this, "ManageOrder.ascx")));
                    return BadRequest(ModelState);
                }

                // The code is validated with spaces removed and in upper case; any result is
                // returned as a 400 whose localized messages are joined with "<br/>".
                var isValidResults = voucherController.Validate(voucherData.VoucherCode.Replace(" ", "").ToUpper(), salesOrderSet, user, this.Request.GetUserHostAddress(), this.PortalSettings.PortalId);

                if (isValidResults.Count > 0)
                {
                    return BadRequest(String.Join("<br/>", isValidResults.Select(vr => vr.GetLocalizedMessage()).ToArray()));
                }

                string voucherCode = voucherData.VoucherCode.Replace(" ", "").ToUpper();
                // The lookup and the duplicate check both compare this ciphertext, so they depend
                // on the same code always encrypting to the same value.
                string encryptedVoucherCode = StringCrypt.Encrypt(voucherCode, StorefrontContext.Current.Configuration.DecryptedSecurityEncryptionKey);

                Voucher voucher = voucherController.GetVoucherByEncryptedCode(encryptedVoucherCode);

                // The promotion amount may be set on the voucher here; when it is not null it is
                // used below instead of the voucher's face amount.
                voucherController.CalculateVoucherPromotion(voucher, this.PortalSettings.PortalId, user, this.Request.GetUserHostAddress());

                List<SalesPayment> salesPayments = CartController.Instance.GetSalesPaymentsFromSession(PortalSettings.PortalId);

                // A voucher already in the session list is ignored and the action still returns
                // 204.
                if (!salesPayments.Exists(p => p.VoucherCode == encryptedVoucherCode))
                {
                    decimal remainingBalance = 0;

                    // Product-limited vouchers are measured against the subtotal, others against
                    // the total, minus every session payment: with a subtotal of 80 and a card
                    // payment of 30 already present, a product-limited voucher sees 50 remaining.
                    if (voucher.VoucherDefinition.PaymentLimitType == (int)PaymentLimitType.Product)
                    {
                        remainingBalance = salesOrderSet.SubTotalAmount - salesPayments.Sum(p => p.Amount);
                    }
                    else
                    {
                        remainingBalance = salesOrderSet.TotalAmount - salesPayments.Sum(p => p.Amount);
                    }

                    // Nothing is added when the payments already cover the balance or exceed it.
                    if (remainingBalance > 0)
                    {
                        SalesPayment salesPayment = new SalesPayment();
                        salesPayment.SalesPaymentGUID = Guid.NewGuid();
                        salesPayment.PaymentDate = DateTime.UtcNow;
                        salesPayment.CreateDate = DateTime.UtcNow;
                        salesPayment.UpdateDate = DateTime.UtcNow;
                        salesPayment.Origin = (int)SalesPaymentOriginType.WebStorefront;
                        // The amount is capped at the remaining balance: a 70 voucher against 50
                        // remaining records 50, and a 20 voucher records 20.
                        if (voucher.PromotionAmount != null)
                        {
                            salesPayment.Amount = voucher.PromotionAmount.Value > remainingBalance ? remainingBalance : voucher.PromotionAmount.Value;
                        }
                        else
                        {
                            salesPayment.Amount = voucher.Amount > remainingBalance ? remainingBalance : voucher.Amount;
                        }
                        salesPayment.FirstName = salesOrderSet.BillingFirstName;
                        salesPayment.LastName = salesOrderSet.BillingLastName;
                        salesPayment.Company = salesOrderSet.BillingCompany;
                        salesPayment.Street = salesOrderSet.BillingStreet;
                        salesPayment.Unit = salesOrderSet.BillingUnit;
                        salesPayment.District = salesOrderSet.BillingDistrict;
                        salesPayment.City = salesOrderSet.BillingCity;
                        salesPayment.SubdivisionCode = salesOrderSet.BillingSubdivisionCode;
                        salesPayment.PostalCode = salesOrderSet.BillingPostalCode;
                        salesPayment.CountryCode = salesOrderSet.BillingCountryCode;
                        salesPayment.Phone = salesOrderSet.BillingPhone;
                        salesPayment.Email = salesOrderSet.BillingEmail;
                        // Every voucher is recorded as MasterVoucher with no gateway, and
                        // PostSalesPayment and PutSalesOrderSet skip such entries when picking the
                        // single non-voucher payment.
                        salesPayment.PaymentMethod = (int)PaymentMethodType.MasterVoucher;
                        salesPayment.PaymentGateway = null;
                        salesPayment.UserHostAddress = this.Request.GetUserHostAddress();
                        salesPayment.VoucherCode = encryptedVoucherCode;
                        // The hint keeps the last four characters of the cleaned code, so
                        // "ABCD1234" gives "1234", while a code of four characters or fewer is
                        // kept whole.
                        salesPayment.VoucherHint = voucherCode.Length > 4 ? voucherCode.Substring(voucherCode.Length - 4) : voucherCode;

                        salesPayments.Add(salesPayment);
                        CartController.Instance.SetSalesPaymentSession(PortalSettings.PortalId, salesPayments);
                    }
                }

                // Send a new HTTP 204 response message (No Content) with no content body.
                // This status code might be used for post data for web action with no data returned.
                return StatusCode(HttpStatusCode.NoContent);
            }
            catch (Exception ex)
            {
                Exceptions.LogException(ex);
                return InternalServerError(ex);
            }
        }
        /// <summary>
        /// Removes one payment, voucher or not, from the session list by its GUID; only this
        /// session's list is touched, so no order is loaded or checked.
        /// </summary>
        [HttpDelete]
        [DnnModuleAuthorize(AccessLevel = DotNetNuke.Security.SecurityAccessLevel.View)]
        [SupportedModules("Fenrotor.Dnn.SolmeTec.ManageOrder")]
        [ValidateAntiForgeryToken]
        [ActionName("SalesPayment")]
        public IHttpActionResult DeleteSalesPayment(SalesPaymentData salesPaymentData)
        {
            try
            {
                UserInfo user = this.UserInfo;
                List<SalesPayment> salesPayments = CartController.Instance.GetSalesPaymentsFromSession(PortalSettings.PortalId);

                // An unknown GUID leaves the list unchanged, and the action still answers 204.
                SalesPayment salesPayment = salesPayments.Where(p => p.SalesPaymentGUID == salesPaymentData.SalesPaymentGUID).FirstOrDefault();

                if (salesPayment != null)
                {
                    salesPayments.Remove(salesPayment);

                    // The shortened list is written back so later submits and balance checks no
                    // longer see the removed payment.
                    CartController.Instance.SetSalesPaymentSession(PortalSettings.PortalId, salesPayments);
                }

                // Send a new HTTP 204 response message (No Content) with no content body.
                // This status code might be used for post data for web action with no data returned.
                return StatusCode(HttpStatusCode.NoContent);
            }
            catch (Exception ex)
            {
                Exceptions.LogException(ex);
                return InternalServerError(ex);
            }
        }
    }
}
