/*
 * Places a checkout order for the storefront module, working on the page's controls, the session
 * and the fields salesOrder, salesPayments, user and salesOrderController. When it is not
 * redisplaying a transaction, it first builds a session user payment from the billing fields. For
 * order method "1" it also builds a primary sales payment from the payment form. It then checks
 * availability and validation, recalculates and saves the order, and sends it down the quoted,
 * payment or purchase-order path of the cart controller. On success it stores the payment profile,
 * scores fraud, runs order actions, issues rights and vouchers, clears the cart session, sends
 * emails and moves to the confirmation page. On failure it follows the gateway's redirect or form
 * post, or shows an error.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using DotNetNuke.Common;
using static DotNetNuke.UI.Skins.Controls.ModuleMessage;
using DotNetNuke.UI.Skins;
using DotNetNuke.Services.Installer.Blocker;
using DotNetNuke.Security;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Mail;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.Localization;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Fenrotor.Data.Dnn;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Math.Units;
using Fenrotor.Web.UI.WebUserControls.Dnn;
using Fenrotor.Shipping.USPS;
using Global = Fenrotor.Business.Fenrotor.SolmeTec.Global;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard16
{
    public partial class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// With displayTransaction true, the form controls are not read and the user payment and
        /// sales payments already in session are used. The flag is also passed to
        /// ProcessCheckoutPayment. On success it replaces the redirect with a script that hands the
        /// confirmation URL to the opener window. The fields salesOrder, salesPayments, user and
        /// salesOrderController must already be set, because every step reads or replaces them.
        /// </summary>
        private void ProcessPost(bool displayTransaction)
        {
            // Any exception not caught by an inner block ends at the outer catch. That catch adds
            // the localized processing-error message to the page and logs the exception.
            try
            {
                if (!displayTransaction)
                {
                    // The purchase order number is copied for every order method, even when a
                    // payment is also taken.
                    salesOrder.PurchaseOrderNumber = (PurchaseOrderNumberTextBox.Text);

                    // The user payment is a reusable payment profile built from the order's
                    // billing fields. It goes only to session here and is written to the database
                    // further down, after a successful checkout.
                    UserPayment userPayment = new UserPayment();

                    userPayment.PortalID = PortalId;
                    userPayment.UserID = user.UserID;
                    userPayment.FirstName = salesOrder.BillingFirstName;
                    userPayment.LastName = salesOrder.BillingLastName;
                    userPayment.Company = salesOrder.BillingCompany;
                    userPayment.CountryCode = salesOrder.BillingCountryCode;
                    userPayment.SubdivisionCode = salesOrder.BillingSubdivisionCode;
                    userPayment.Street = salesOrder.BillingStreet;
                    userPayment.City = salesOrder.BillingCity;
                    userPayment.PostalCode = salesOrder.BillingPostalCode;
                    userPayment.Phone = salesOrder.BillingPhone;
                    userPayment.Email = salesOrder.BillingEmail;
                    userPayment.BusinessTaxNumber = (salesOrder.BusinessTaxNumber);
                    userPayment.UpdateDate = DateTime.UtcNow;
                    userPayment.CreateDate = DateTime.UtcNow;

                    // Order method "1" is the branch that collects a payment from the form. Any
                    // other value takes the else branch, which leaves no sales payment in session.
                    if (SalesOrderMethodsRadioButtonList.SelectedValue == "1")
                    {
                        // get payment
                        SalesPayment salesPayment = new SalesPayment();
                        // Each post creates a new payment object with a fresh GUID, and it
                        // replaces any primary payment left from an earlier post further down.
                        salesPayment.SalesPaymentGUID = Guid.NewGuid();
                        salesPayment.PaymentDate = DateTime.UtcNow;
                        salesPayment.CreateDate = DateTime.UtcNow;
                        salesPayment.UpdateDate = DateTime.UtcNow;
                        salesPayment.Origin = 1;
                        // The amount is the order total as it stands before CalculateAll runs
                        // later in this method.
                        salesPayment.Amount = salesOrder.TotalAmount;
                        salesPayment.FirstName = salesOrder.BillingFirstName;
                        salesPayment.LastName = salesOrder.BillingLastName;
                        salesPayment.Company = salesOrder.BillingCompany;
                        salesPayment.Street = salesOrder.BillingStreet;
                        salesPayment.City = salesOrder.BillingCity;
                        salesPayment.SubdivisionCode = salesOrder.BillingSubdivisionCode;
                        salesPayment.PostalCode = salesOrder.BillingPostalCode;
                        salesPayment.CountryCode = salesOrder.BillingCountryCode;
                        salesPayment.Phone = salesOrder.BillingPhone;
                        salesPayment.Email = salesOrder.BillingEmail;
                        salesPayment.UserHostAddress = Request.UserHostAddress;
                        // int.Parse throws on an empty or non-numeric selection. That exception
                        // reaches the outer catch and shows the processing-error message.
                        salesPayment.PaymentMethod = int.Parse(PaymentMethodRadioButtonList.SelectedValue);
                        // The gateway name is looked up from the chosen method for this portal. It
                        // is later URL-encoded into the form-post address.
                        salesPayment.PaymentGateway = Fenrotor.Business.Fenrotor.SolmeTec.SalesPaymentController.Instance.GetPaymentGatewayByPaymentMethod((PaymentMethodType)Enum.ToObject(typeof(PaymentMethodType), salesPayment.PaymentMethod), PortalId);

                        if (salesPayment.PaymentMethod == (int)PaymentMethodType.CreditCard)
                        {
                            // Only dashes are stripped, so "4111-1111-1111-1111" becomes the
                            // 16-digit string that is validated and then encrypted.
                            string creditCardNumber = CreditCardNumberTextBox.Text.Replace("-", "");
                            if (!Gateway.Processor.ValidateCreditCardNumber(creditCardNumber))
                            {
                                // This exception is not caught locally, so the outer catch turns
                                // it into the processing-error message. Nothing from this post has
                                // been written to session by then.
                                throw new ArgumentException("ProcessPost.CreditCardNumberTextBox");
                            }

                            // The card number, CVV and both expiry parts are each encrypted with
                            // the decrypted security key before being set on the payment. The
                            // session therefore holds them only in encrypted form.
                            salesPayment.CreditCardNumber = Fenrotor.Security.Cryptography.SymmetricStringCrypt.Encrypt(CreditCardNumberTextBox.Text.Replace("-", ""), Configuration.DecryptedSecurityEncryptionKey);
                            // The hint keeps the last four characters by removing everything
                            // before them. A 16-digit number loses its first 12 characters,
                            // leaving "1111" for the example above.
                            salesPayment.CreditCardHint = CreditCardNumberTextBox.Text.Replace("-", "").Remove(0, creditCardNumber.Length - 4);
                            salesPayment.CreditCardCvv = Fenrotor.Security.Cryptography.SymmetricStringCrypt.Encrypt(CreditCardVerificationNumberTextBox.Text, Configuration.DecryptedSecurityEncryptionKey);
                            salesPayment.CreditCardExpiryMonth = Fenrotor.Security.Cryptography.SymmetricStringCrypt.Encrypt(ExpirationMonthDropDownList.SelectedValue, Configuration.DecryptedSecurityEncryptionKey);
                            salesPayment.CreditCardExpiryYear = Fenrotor.Security.Cryptography.SymmetricStringCrypt.Encrypt(ExpirationYearDropDownList.SelectedValue, Configuration.DecryptedSecurityEncryptionKey);
                        }
                        else if (salesPayment.PaymentMethod == (int)PaymentMethodType.DirectCredit)
                        {
                            // Direct credit needs only the selected institution number, and no
                            // card fields are set.
                            salesPayment.InstitutionNumber = (InstitutionNumberDropDownList.SelectedValue);
                        }

                        // The user payment takes the same method and the already encrypted values,
                        // so the session profile and the sales payment carry identical card data.
                        userPayment.PaymentMethod = salesPayment.PaymentMethod;

                        if (salesPayment.PaymentMethod == (int)PaymentMethodType.CreditCard)
                        {
                            userPayment.CreditCardNumber = (salesPayment.CreditCardNumber);
                            userPayment.CreditCardHint = (salesPayment.CreditCardHint);
                            userPayment.CreditCardExpiryMonth = (salesPayment.CreditCardExpiryMonth);
                            userPayment.CreditCardExpiryYear = (salesPayment.CreditCardExpiryYear);
                            userPayment.CreditCardCvv = (salesPayment.CreditCardCvv);
                        }
                        else if (salesPayment.PaymentMethod == (int)PaymentMethodType.DirectCredit)
                        {
                            userPayment.InstitutionNumber = (salesPayment.InstitutionNumber);
                        }

                        // unset first if applicable
                        SalesPayment currentSalesPayment = salesPayments.Where(x => x.Origin == (int)SalesPaymentOrigin.Primary).FirstOrDefault();
                        // At most one primary payment is kept in the list. A primary payment from
                        // an earlier post is removed before the new one is added, while payments
                        // of other origins stay.
                        if (currentSalesPayment != null)
                        {
                            salesPayments.Remove(currentSalesPayment);
                        }

                        // commit payment
                        salesPayments.Add(salesPayment);
                        // The changed list is written back to session, where the payment session
                        // of the cart is kept for later steps and pages.
                        CartController.Instance.SetSalesPaymentSession(PortalId, salesPayments);

                        // populate user payment session
                        SessionStore.SetValue(Global.SessionKeys.UserPayment + "-" + PortalId, userPayment);
                    }
                    else
                    {
                        // For non-"1" methods the profile is still stored, marked with no payment
                        // method. This lets the post-settlement code find a session value without
                        // a payment.
                        userPayment.PaymentMethod = (int)PaymentMethodType.None;

                        // populate user payment session
                        SessionStore.SetValue(Global.SessionKeys.UserPayment + "-" + PortalId, userPayment);

                        // unset payment if applicable
                        salesPayments.Clear();
                        // Clearing the whole list drops any payment left by an earlier post with
                        // method "1", so none is carried into this order.
                        CartController.Instance.SetSalesPaymentSession(PortalId, salesPayments);

                        // populate user payment session
                        SessionStore.SetValue(Global.SessionKeys.UserPayment + "-" + PortalId, userPayment);
                    }
                }

                // check stock quantities and reapply cart promotions
                XElement deliveryTimestamp = null;
                // Availability is checked before validation. On failure the check fills the
                // XElement passed by ref, and that element's localized text becomes the message.
                // When the text is empty, the method returns without showing anything.
                if (!salesOrderController.IsAvailableForCheckout(salesOrder, user, Request.UserHostAddress, PortalId, ref deliveryTimestamp))
                {
                    string displayMessage = ContentLocale.GetValue(deliveryTimestamp);

                    if (!string.IsNullOrEmpty(displayMessage))
                    {
                        MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, displayMessage, ModuleMessageType.RedError));
                    }

                    return;
                }

                // perform validation
                List<ValidationResult> validationResults = salesOrderController.Validate(salesOrder, user, Request.UserHostAddress, PortalId);

                // All validation descriptions are joined with HTML line breaks into one red error
                // box. Two failures "A" and "B", for example, show as "A<br />B".
                if (validationResults.Count > 0)
                {
                    MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null,
                        string.Join("<br />", validationResults.Select(x => x.Description).ToArray()), ModuleMessageType.RedError));
                    return;
                }

                // calculate cart
                CartController.Instance.CalculateAll(salesOrder, salesPayments, user, Request.UserHostAddress, PortalId);

                // update sales order with recalculated values
                salesOrderController.Update(salesOrder);

                // get payment
                SalesPayment pendingPayment = salesPayments.Where(payment => payment.Origin == (int)SalesPaymentOrigin.Primary).FirstOrDefault();

                // register transaction token
                string paymentTransactionTokenKey = Global.SessionKeys.TransactionToken + "-" + PortalId;
                // A new token is stored in session on every post, before the return URL reads it
                // back from session. The confirmation URL further down reads the same value, and a
                // later post replaces it.
                SessionStore.SetValue(paymentTransactionTokenKey, Guid.NewGuid().ToString());

                // finish purchasing
                bool paymentSuccess = false;

                // Quoted products take precedence over the chosen method. An order with any quoted
                // product never goes through payment processing, even when "1" is selected.
                if (salesOrder.HasQuotedProduct == true)
                {
                    // The quoted path gets neither the payment list nor any return URL, and its
                    // result alone decides success.
                    paymentSuccess = CartController.Instance.ProcessQuotedOrder(salesOrder, PortalId, Context);
                }
                else if (SalesOrderMethodsRadioButtonList.SelectedValue == "1")
                {
                    // The return URL asks for the receipt of this order GUID and carries the
                    // token. The cancel URL below returns to checkout with the order GUID but no
                    // token.
                    string[] paymentReturnUrlParameters = {
                        Global.QueryStringKeys.PaymentReturnAction + "=" + Global.ParameterValues.DisplayReceipt,
                        Global.QueryStringKeys.SalesOrderGUID + "=" + salesOrder.SalesOrderGUID,
                        Global.QueryStringKeys.TransactionToken + "=" + SessionStore.GetValue(Global.SessionKeys.TransactionToken + "-" + PortalId)
                    }; 
                    // Resolving against Request.Url turns the relative NavigateURL result into an
                    // absolute URL that can be handed to the gateway.
                    string paymentReturnUrl = new Uri(Request.Url, Globals.NavigateURL(PortalSettings.ActiveTab.TabID, null, paymentReturnUrlParameters)).ToString();

                    string[] paymentCancelUrlParameters = {
                        Global.QueryStringKeys.PaymentReturnAction + "=" + Global.ParameterValues.DisplayCheckout,
                        Global.QueryStringKeys.SalesOrderGUID + "=" + salesOrder.SalesOrderGUID
                    };
                    string paymentCancelUrl = new Uri(Request.Url, Globals.NavigateURL(PortalSettings.ActiveTab.TabID, null, paymentCancelUrlParameters)).ToString();

                    // The form-post page address is built only when a primary payment exists.
                    // Otherwise null is passed to the payment call.
                    string paymentFormPostUrl = ((pendingPayment != null) ?
                        new Uri(Request.Url, Page.ResolveUrl(Global.FilePaths.ModuleFolder + "Gateways/PostForm.aspx?" + Global.QueryStringKeys.PortalID + "=" + PortalId + "&" + Global.QueryStringKeys.PaymentGateway + "=" + HttpUtility.UrlEncode(pendingPayment.PaymentGateway))).ToString() : null);

                    // The whole payment list goes to ProcessCheckoutPayment. Its gateway response
                    // is read back from pendingPayment in the failure branch below.
                    paymentSuccess = CartController.Instance.ProcessCheckoutPayment(salesOrder, salesPayments, user, PortalId, paymentReturnUrl, paymentCancelUrl, paymentFormPostUrl, displayTransaction, Context);
                }
                else
                {
                    // A non-quoted order with any method other than "1" is placed as a purchase
                    // order without a payment.
                    paymentSuccess = CartController.Instance.ProcessPurchaseOrder(salesOrder, PortalId, Context);
                }

                // Everything up to the confirmation step runs only on success. On failure the cart
                // cookie and session payments are left as they are.
                if (paymentSuccess)
                {
                    // intercept if required products with positive deferred intervals are not presented
                    bool deferredRequirement = false;
                    // The loop stops at the first order line whose variant has a required product
                    // with a defer date or a positive defer interval.
                    RequiredProductController requiredProductController = new RequiredProductController();
                    foreach (SalesOrderDetail salesOrderDetail in salesOrder.SalesOrderDetails)
                    {
                        IQueryable<RequiredProduct> requiredProducts = requiredProductController.GetRequiredProductsByProductVariant(salesOrderDetail.ProductVariantID);

                        if (requiredProducts.Where(x => x.DeferDate.HasValue || x.DeferInterval > 0).Any())
                        {
                            deferredRequirement = true;

                            break;
                        }
                    }

                    // The profile and recurring-order step runs when a deferred requirement was
                    // found or when the order has any detail line.
                    if (deferredRequirement || salesOrder.SalesOrderDetails.Count() > 0)
                    {
                        // set pending payment to internal method and add payment to sales order and validate payment
                        UserPaymentController userPaymentController = new UserPaymentController();
                        // The cast reads the user payment stored at the top of this method or by
                        // an earlier post. At this point it still holds the encrypted card fields.
                        UserPayment sessionUserPayment = (UserPayment)SessionStore.GetValue(Global.SessionKeys.UserPayment + "-" + PortalId);

                        if (pendingPayment != null)
                        {
                            if (pendingPayment.PaymentMethod == (int)PaymentMethodType.CreditCard)
                            {
                                //add credit card token payment
                                if (Configuration.PaymentMethodsCreditCardTokenActive)
                                {
                                    // With token payments active, CreatePayment registers the
                                    // profile. The encrypted card fields are then cleared and
                                    // replaced by the gateway's payment number, profile number and
                                    // hint. If CreatePayment throws, the error is logged and the
                                    // profile keeps its encrypted card fields.
                                    try
                                    {
                                        UserPaymentController.Instance.CreatePayment(sessionUserPayment, PortalId);

                                        // update user payment method
                                        sessionUserPayment.CreditCardNumber = null;
                                        sessionUserPayment.CreditCardExpiryMonth = null;
                                        sessionUserPayment.CreditCardExpiryYear = null;
                                        sessionUserPayment.CreditCardHint = null;
                                        sessionUserPayment.CreditCardCvv = null;

                                        // These gateway values are read from the same object after
                                        // CreatePayment has returned.
                                        sessionUserPayment.PaymentNumber = sessionUserPayment.PaymentGatewayPaymentNumber;
                                        sessionUserPayment.ProfileNumber = sessionUserPayment.PaymentGatewayProfileNumber;
                                        sessionUserPayment.PaymentHint = sessionUserPayment.PaymentGatewayPaymentHint;
                                    }
                                    catch (Exception ex)
                                    {
                                        Exceptions.ProcessModuleLoadException(this, ex, false);
                                    }
                                }

                            }
                            else if (pendingPayment.PaymentMethod == (int)PaymentMethodType.PayPal)
                            {
                                // For PayPal the profile takes its payment number from the
                                // processed sales payment's gateway payment number.
                                sessionUserPayment.PaymentNumber = pendingPayment.PaymentGatewayPaymentNumber;
                            }
                        }

                        // A matching stored profile is reused instead of inserting another one,
                        // and the session profile is then dropped.
                        UserPayment existingUserPayment = userPaymentController.FindMatchingUserPayment(sessionUserPayment);
                        if (existingUserPayment == null)
                        {
                            // The CVV is removed before insert unless configuration allows storing
                            // card verification values.
                            if (!Configuration.SecurityStoreCreditCardVerification)
                            {
                                sessionUserPayment.CreditCardCvv = null;
                            }
                            userPaymentController.Insert(sessionUserPayment);
                        }
                        else
                        {
                            sessionUserPayment = existingUserPayment;
                        }

                        // if required create recurring sales order
                        RecurringSalesOrderController recurringSalesOrderController = new RecurringSalesOrderController();
                        // The recurring order is tied to whichever profile was picked above,
                        // either the newly inserted one or the matched one.
                        recurringSalesOrderController.CreateRecurringSalesOrder(salesOrder, sessionUserPayment, PortalId);
                    }

                    // deal with file uploads
                    string returnPath = Request.MapPath(Global.FilePaths.ModuleFolder) + "Transactions/" + PortalId + "/";

                    CartController.Instance.MovePostedFiles(returnPath, salesOrder.DynamicFormResult);

                    foreach (SalesOrderDetail salesOrderDetail in salesOrder.SalesOrderDetails)
                    {
                        CartController.Instance.MovePostedFiles(returnPath, salesOrderDetail.DynamicFormResult);
                    }

                    // try scoring
                    try
                    {
                        // Scoring is skipped when the session user context equals "VIP". The
                        // order-completed event is registered first, then the score and the
                        // configured risk gateway are saved with a second Update. Any failure here
                        // is logged and does not stop the order.
                        if (Configuration.RiskMethodsFraudActive && SessionStore.GetValue<string>(Global.SessionKeys.UserContext) != "VIP")
                        {
                            RiskMethodController riskMethodController = new RiskMethodController();
                            riskMethodController.RegisterOrderCompletedEvent(salesOrder, salesPayments, PortalId);
                            salesOrder.FraudScore = riskMethodController.GetFraudScore(salesOrder, salesPayments, PortalId);
                            salesOrder.FraudRiskGateway = Configuration.RiskMethodsFraudRiskGateway;
                            salesOrderController.Update(salesOrder);
                        }
                    }
                    catch (Exception ex)
                    {
                        Exceptions.ProcessModuleLoadException(this, ex, false);
                    }

                    // reload sales payments
                    salesPayments = new SalesPaymentController().GetSalesPaymentsBySalesOrder(salesOrder.SalesOrderID).ToList();

                    // The order-level action runs first, then each variant action runs once per
                    // unit, so a line with quantity 3 calls it three times. The user cache is
                    // cleared afterwards so roles changed by these actions are read fresh.
                    if (Configuration.CheckoutRunPlaceOrderActionRule)
                    {
                        // place actions
                        salesOrderController.PlaceOrderAction(salesOrder, salesPayments, user, Request.UserHostAddress, PortalId);

                        ProductVariantController productVariantController = new ProductVariantController();
                        foreach (SalesOrderDetail salesOrderDetail in salesOrder.SalesOrderDetails)
                        {
                            ProductVariant productVariant = productVariantController.GetProductVariant(salesOrderDetail.ProductVariantID);

                            for (int i = 0; i < salesOrderDetail.Quantity; i++)
                            {
                                productVariantController.PlaceOrderAction(salesOrderDetail, salesOrder, salesPayments, productVariant, user, Request.UserHostAddress, PortalId);
                            }
                        }

                        // clear cached roles after actions
                        DotNetNuke.Common.Utilities.DataCache.ClearUserCache(salesOrder.PortalID, UserInfo.Username);
                    }

                    // create rights
                    if (salesOrder.Status == (int)SalesOrderStatus.Complete || salesOrder.SalesPaymentStatus == (int)SalesPaymentStatus.Paid)
                    {
                        // assign rights
                        List<Right> rights = new List<Right>();
                        // Rights are issued only when the order status is Complete or its payment
                        // status is Paid.
                        RightController rightController = new RightController();
                        foreach (SalesOrderDetail salesOrderDetail in salesOrder.SalesOrderDetails)
                        {
                            ProductVariant productVariant = new ProductVariantController().GetProductVariant(salesOrderDetail.ProductVariantID);
                            if (productVariant.RightDefinitionID != null)
                            {
                                // Unassigned rights are taken oldest first, up to the line
                                // quantity. A line asking for 3 when only 2 exist gets none, logs
                                // NotEnoughRights and moves on to the next line.
                                List<Right> lineRights = rightController.GetUnassignedRights(productVariant.RightDefinitionID.Value).OrderBy(x => x.CreateDate).Take(salesOrderDetail.Quantity).ToList();

                                if (lineRights.Count < salesOrderDetail.Quantity)
                                {
                                    Exceptions.ProcessModuleLoadException(this, new InvalidOperationException("ProcessPost.NotEnoughRights"), false);

                                    continue;
                                }

                                for (int i = 0; i < salesOrderDetail.Quantity; i++)
                                {
                                    // Rights go to the order's user through UserID.Value, so the
                                    // order must carry a user ID here.
                                    lineRights[i].AssignedUserID = salesOrder.UserID.Value;
                                    lineRights[i].IssueDate = DateTime.UtcNow;
                                    lineRights[i].UpdateDate = DateTime.UtcNow;
                                    lineRights[i].SalesOrderDetailID = salesOrderDetail.SalesOrderDetailID;
                                    rightController.Update(lineRights[i]);
                                }

                                rights.AddRange(lineRights);
                            }
                        }

                        // send email
                        try
                        {
                            // rights collects the assigned rights of every right-bearing line. A
                            // line skipped for shortage adds nothing here.
                            if (rights.Count > 0)
                            {
                                if (Configuration.CommunicationRightReceiptEmailActive)
                                {
                                    // One right receipt goes to each order in
                                    // salesOrder.SalesOrders that received rights. Rights are
                                    // matched to an order through their detail's order ID.
                                    foreach (SalesOrder salesOrderReceipt in salesOrder.SalesOrders)
                                    {
                                        List<Right> salesOrderRights = rights.Where(x => x.SalesOrderDetail.SalesOrderID == salesOrderReceipt.SalesOrderID).ToList();
                                        if (salesOrderRights.Count > 0)
                                        {
                                            string toAddress = "";
                                            string toName = "";
                                            string fromAddress = "";
                                            string fromName = "";
                                            string subject = "";
                                            string body = "";

                                            // The builder fills all six strings through ref
                                            // parameters. They start empty so that Trim has a
                                            // non-null value even when the body is left unset.
                                            new CommunicationController().CreateRightReceiptEmail(salesOrderReceipt, salesOrderRights, user, PortalId, ref toAddress, ref toName, ref fromAddress, ref fromName, ref subject, ref body);

                                            // Which SendMail call runs depends on whether the
                                            // built body is blank after trimming. The second call
                                            // passes the body with HTML format.
                                            if (string.IsNullOrEmpty(body.Trim()))
                                            {
                                                Mail.SendMail(toAddress, toName, fromAddress, fromName, subject, "", "", "", "", "", "");
                                            }
                                            else
                                            {
                                                Mail.SendMail(toAddress, toName, fromAddress, fromName, body, "", MailFormat.Html.ToString(), "", "", "", "");
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Exceptions.ProcessModuleLoadException(this, ex, false);
                        }

                        // redeem vouchers
                        List<Voucher> vouchers = new List<Voucher>();
                        VoucherController voucherController = new VoucherController();
                        VoucherHistoryController voucherHistoryController = new VoucherHistoryController();
                        foreach (SalesOrderDetail salesOrderDetail in salesOrder.SalesOrderDetails)
                        {
                            ProductVariant productVariant = new ProductVariantController().GetProductVariant(salesOrderDetail.ProductVariantID);
                            if (productVariant.VoucherDefinitionID != null)
                            {
                                // Each unit of a voucher-bearing line gets its own voucher, so
                                // quantity 2 issues two vouchers. Each one uses the definition's
                                // amount as both its amount and its initial amount.
                                VoucherDefinition voucherDefinition = new VoucherDefinitionController().GetVoucherDefinition(productVariant.VoucherDefinitionID.Value);

                                for (int i = 0; i < salesOrderDetail.Quantity; i++)
                                {
                                    // redeem voucher
                                    Voucher voucher = new Voucher();
                                    voucher.VoucherDefinitionID = voucherDefinition.VoucherDefinitionID;
                                    voucher.Amount = voucherDefinition.Amount;
                                    voucher.Status = (int)VoucherStatus.Valid;
                                    voucher.AssignedUserID = salesOrder.UserID.Value;
                                    // The code is the first 16 characters of the Base32 text of a
                                    // new GUID's 16 bytes, uppercased and then encrypted. It uses
                                    // StringCrypt with the security key rather than the
                                    // SymmetricStringCrypt used for card data.
                                    voucher.Code = Fenrotor.Security.Cryptography.StringCrypt.Encrypt(Fenrotor.Text.StringConvert.ToBase32String(Guid.NewGuid().ToByteArray()).Substring(0, 16).ToUpper(), Configuration.DecryptedSecurityEncryptionKey);
                                    voucher.InitialAmount = voucherDefinition.Amount;
                                    voucher.IssueDate = DateTime.UtcNow;
                                    voucher.Deleted = false;
                                    voucher.AdminNotes = null;
                                    voucher.PortalID = PortalId;
                                    voucher.UpdateDate = DateTime.UtcNow;
                                    voucher.CreateDate = DateTime.UtcNow;
                                    voucher.SalesOrderDetailID = salesOrderDetail.SalesOrderDetailID;

                                    // The history record is built after this insert because it
                                    // copies voucher.VoucherID from the same object.
                                    voucherController.Insert(voucher);

                                    // update voucher history
                                    VoucherHistory voucherHistory = new VoucherHistory();
                                    voucherHistory.AmountAdjustment = voucher.Amount;
                                    voucherHistory.CreateDate = DateTime.UtcNow;
                                    voucherHistory.HistoryDate = DateTime.UtcNow;
                                    // The history records the voucher's full amount as a Redeem
                                    // adjustment.
                                    voucherHistory.Operation = (int)VoucherOperation.Redeem;
                                    voucherHistory.UpdateDate = DateTime.UtcNow;
                                    voucherHistory.VoucherID = voucher.VoucherID;

                                    voucherHistoryController.Insert(voucherHistory);

                                    // voucher promotion
                                    voucherController.CalculateVoucherPromotion(voucher, PortalId, user, Request.UserHostAddress);

                                    // add voucher to list to send later
                                    vouchers.Add(voucher);
                                }
                            }
                        }

                        // send email
                        try
                        {
                            // All vouchers of the order go out in one email, while right receipts
                            // are sent per order.
                            if (vouchers.Count > 0)
                            {
                                if (Configuration.CommunicationVoucherReceiptEmailActive)
                                {
                                    string toAddress = "";
                                    string toName = "";
                                    string fromAddress = "";
                                    string fromName = "";
                                    string subject = "";
                                    string body = "";

                                    new CommunicationController().CreateVoucherReceiptEmail(salesOrder, vouchers, user, PortalId, ref toAddress, ref toName, ref fromAddress, ref fromName, ref subject, ref body);

                                    if (string.IsNullOrEmpty(body.Trim()))
                                    {
                                        Mail.SendMail(toAddress, toName, fromAddress, fromName, subject, "", "", "", "", "", "");
                                    }
                                    else
                                    {
                                        Mail.SendMail(toAddress, toName, fromAddress, fromName, body, "", MailFormat.Html.ToString(), "", "", "", "");
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Exceptions.ProcessModuleLoadException(this, ex, false);
                        }
                    }

                    // clear sales payment sessions
                    CartController.Instance.DeleteCartCookie(PortalId);
                    // The cart cookie, session payments and wish list ID are cleared only after
                    // success. The transaction token stays in session because the confirmation URL
                    // below reads it.
                    CartController.Instance.ClearSalesPaymentSession(PortalId);
                    SessionStore.SetValue(Global.SessionKeys.WishListID + "-" + PortalId, null);

                    // send email
                    try
                    {
                        // Quotes get the quote email, "1" orders get the receipt, and everything
                        // else gets the invoice. Any error in this block is silently dropped.
                        if (salesOrder.Status == (int)SalesOrderStatus.Quote)
                        {
                            // The email is chosen from the order's status first and the selected
                            // method second. An order whose status is Quote gets the quote email
                            // even when method "1" was chosen.
                            if (Configuration.CommunicationSalesOrderQuoteEmailActive)
                            {
                                string toAddress = "";
                                string toName = "";
                                string fromAddress = "";
                                string fromName = "";
                                string subject = "";
                                string body = "";

                                new CommunicationController().CreateSalesOrderQuoteEmail(salesOrder, salesPayments, user, PortalId, ref toAddress, ref toName, ref fromAddress, ref fromName, ref subject, ref body);

                                if (string.IsNullOrEmpty(body.Trim()))
                                {
                                    Mail.SendMail(toAddress, toName, fromAddress, fromName, subject, "", "", "", "", "", "");
                                }
                                else
                                {
                                    Mail.SendMail(toAddress, toName, fromAddress, fromName, body, "", MailFormat.Html.ToString(), "", "", "", "");
                                }
                            }
                        }
                        else if (SalesOrderMethodsRadioButtonList.SelectedValue == "1")
                        {
                            if (Configuration.CommunicationSalesOrderReceiptEmailActive)
                            {
                                string toAddress = "";
                                string toName = "";
                                string fromAddress = "";
                                string fromName = "";
                                string subject = "";
                                string body = "";

                                new CommunicationController().CreateSalesOrderReceiptEmail(salesOrder, salesPayments, user, PortalId, ref toAddress, ref toName, ref fromAddress, ref fromName, ref subject, ref body);

                                if (string.IsNullOrEmpty(body.Trim()))
                                {
                                    Mail.SendMail(toAddress, toName, fromAddress, fromName, subject, "", "", "", "", "", "");
                                }
                                else
                                {
                                    Mail.SendMail(toAddress, toName, fromAddress, fromName, body, "", MailFormat.Html.ToString(), "", "", "", "");
                                }
                            }
                        }
                        else
                        {
                            if (Configuration.CommunicationSalesOrderInvoiceEmailActive)
                            {
                                string toAddress = "";
                                string toName = "";
                                string fromAddress = "";
                                string fromName = "";
                                string subject = "";
                                string body = "";

                                new CommunicationController().CreateSalesOrderInvoiceEmail(salesOrder, salesPayments, user, PortalId, ref toAddress, ref toName, ref fromAddress, ref fromName, ref subject, ref body);

                                if (string.IsNullOrEmpty(body.Trim()))
                                {
                                    Mail.SendMail(toAddress, toName, fromAddress, fromName, subject, "", "", "", "", "", "");
                                }
                                else
                                {
                                    Mail.SendMail(toAddress, toName, fromAddress, fromName, body, "", MailFormat.Html.ToString(), "", "", "", "");
                                }
                            }
                        }
                    }
                    catch { }

                    // send email
                    try
                    {
                        // When enabled, the alert email is built for every successful order,
                        // whatever its type. Unlike the block above, errors here are logged.
                        if (Configuration.CommunicationSalesOrderAlertEmailActive)
                        {
                            string toAddress = "";
                            string toName = "";
                            string fromAddress = "";
                            string fromName = "";
                            string subject = "";
                            string body = "";

                            new CommunicationController().CreateSalesOrderAlertEmail(salesOrder, salesPayments, user, PortalId, ref toAddress, ref toName, ref fromAddress, ref fromName, ref subject, ref body);

                            if (string.IsNullOrEmpty(body.Trim()))
                            {
                                Mail.SendMail(toAddress, toName, fromAddress, fromName, subject, "", "", "", "", "", "");
                            }
                            else
                            {
                                Mail.SendMail(toAddress, toName, fromAddress, fromName, body, "", MailFormat.Html.ToString(), "", "", "", "");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Exceptions.ProcessModuleLoadException(this, ex, false);
                    }

                    // return url cookie
                    string[] confirmationUrlParameters = {
                        Global.QueryStringKeys.SalesOrderGUID + "=" + salesOrder.SalesOrderGUID,
                        Global.QueryStringKeys.TransactionToken + "=" + SessionStore.GetValue(Global.SessionKeys.TransactionToken + "-" + PortalId)
                    };
                    // The confirmation page is the tab holding the module with the Confirmation
                    // definition, mapped to the localized tab for this portal. The order GUID and
                    // token are added to its query string.
                    string confirmationUrl = Globals.NavigateURL(Util.GetLocalizedTabID(new ModuleController().GetModuleByDefinition(PortalId, Global.ModuleDefinitionNames.Confirmation).TabID, PortalId), null, confirmationUrlParameters);

                    if (displayTransaction)
                    {
                        // In transaction display mode, the browser script passes the confirmation
                        // URL to SetInvoiceToOpener or closes the window, and no redirect happens.
                        Page.ClientScript.RegisterStartupScript(GetType(), "DisplayInvoice", "if (SetInvoiceToOpener != undefined) { SetInvoiceToOpener(\"" + confirmationUrl + "\"); } else { self.close(); }", true);
                    }
                    else
                    {
                        // Redirect with false does not end the response, and the method returns
                        // after this branch.
                        Response.Redirect(confirmationUrl, false);
                    }
                }
                else
                {
                    // process failure
                    if (pendingPayment.PaymentGatewayResponseCode.Value == 1)
                    {
                        // For response code 1, the redirect URL is used when present and the form
                        // post is used otherwise. A redirect URL wins when both are set.
                        if (!String.IsNullOrEmpty(pendingPayment.PaymentGatewayPaymentRedirectUrl))
                        {
                            Response.Redirect(pendingPayment.PaymentGatewayPaymentRedirectUrl, false);
                        }
                        else if (!string.IsNullOrEmpty(pendingPayment.PaymentGatewayPaymentFormPost))
                        {
                            // With target "NEW", a blank window named PostForm is opened and the
                            // gateway form is rewritten to post into it. Its script tags and
                            // closing form tag are stripped and "</form>\");" is appended, so the
                            // text runs as one startup script. The script is registered through
                            // ScriptManager on UpdatePanel1.
                            if (pendingPayment.PaymentGatewayPaymentTarget == "NEW")
                            {
                                string paymentFormPost = "window.open(\"about:blank\", \"PostForm\");";
                                paymentFormPost += pendingPayment.PaymentGatewayPaymentFormPost
                                    .Replace("<form", "<form target=\"PostForm\"")
                                    .Replace("</form>", "")
                                    .Replace("<script type=\"text/javascript\">", "")
                                    .Replace("</script>", "");
                                paymentFormPost += "</form>\");";

                                // prepare modal script
                                ScriptManager.RegisterStartupScript(UpdatePanel1, UpdatePanel1.GetType(), "PostForm", paymentFormPost, true);
                            }
                            else
                            {
                                // Otherwise the form is hidden, wrapped in script tags and
                                // registered with addScriptTags false, because the tags are
                                // already in the string. The method returns so no error message is
                                // added.
                                string paymentFormPost = "<script type=\"text/javascript\">" +
                                    pendingPayment.PaymentGatewayPaymentFormPost.Replace("<form", "<form style=\"display: none;\"") + 
                                    "</script>";

                                Page.ClientScript.RegisterStartupScript(GetType(), "PostForm", paymentFormPost, false);
                                return;
                            }
                        }
                    }

                    // Code 100 shows the localized declined message followed by the gateway's own
                    // message. Codes 200 and 300 show the generic processing error and log the
                    // gateway message as an exception. Other codes add no message.
                    if (pendingPayment.PaymentGatewayResponseCode.Value == 100)
                    {
                        MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, DotNetNuke.Services.Localization.Localization.GetString(Global.LocalizedStrings.Message_PaymentDeclined, Global.FilePaths.LocalSharedResourceFile) + "<br />" + pendingPayment.PaymentGatewayResponseMessage, ModuleMessageType.RedError));
                    }
                    else if (pendingPayment.PaymentGatewayResponseCode.Value == 200 || pendingPayment.PaymentGatewayResponseCode.Value == 300)
                    {
                        MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, DotNetNuke.Services.Localization.Localization.GetString(Global.LocalizedStrings.Message_SalesOrderProcessingError, Global.FilePaths.LocalSharedResourceFile), ModuleMessageType.RedError));
                        Exceptions.ProcessModuleLoadException(this, new Exception(pendingPayment.PaymentGatewayResponseMessage), false);
                    }
                }
            }
            catch (Exception ex)
            {
                MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, DotNetNuke.Services.Localization.Localization.GetString(Global.LocalizedStrings.Message_SalesOrderProcessingError, Global.FilePaths.LocalSharedResourceFile), ModuleMessageType.RedError));
                Exceptions.ProcessModuleLoadException(this, ex, false);
            }
        }
    }
}
