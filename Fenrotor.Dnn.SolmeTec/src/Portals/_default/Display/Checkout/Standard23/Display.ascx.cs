/*
 * Places a storefront order from the checkout page and then carries out everything that follows a
 * successful placement. ProcessOrder first turns the form's payment inputs into session payments,
 * unless it runs as a callback. It then checks availability and validation, recalculates and saves
 * the order, and hands it to the cart controller by one of three routes: quoted order, payment
 * checkout or purchase order. On success it stores a reusable payment for recurring or deferred
 * products, scores fraud, runs place-order actions, issues rights and vouchers, commits tax,
 * clears the cart and sends emails before redirecting to the confirmation page. On failure it acts
 * on the primary payment's gateway response code. The private fields hold the order set, payments,
 * user and controllers it reads and changes, and they must be assigned before ProcessOrder runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Linq;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;
using Fenrotor.Security.Cryptography;
using Fenrotor.Text;
using Fenrotor.Web.UI.WebControls;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Security;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using DotNetNuke.Services.Mail;
using DotNetNuke.UI.Skins.Controls;
using DotNetNuke.UI.Skins;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard23
{
    public partial class Display : StorefrontPortalModuleBase 
    {
        /// <summary>
        /// The order set being checked out; ProcessOrder reads its billing data and totals, saves
        /// it, and updates its fraud fields.
        /// </summary>
        private SalesOrderSet salesOrderSet;
        /// <summary>
        /// Payments attached to the order; gift card and voucher entries sit beside at most one
        /// other payment that this page replaces, and the list is reloaded from the store once the
        /// order is processed.
        /// </summary>
        private List<SalesPayment> salesPayments;
        /// <summary>
        /// The customer placing the order; its UserID and Username are dereferenced without a null
        /// check, so it must be set before ProcessOrder runs.
        /// </summary>
        private DotNetNuke.Entities.Users.UserInfo user;
        private SalesOrderController salesOrderController;
        /// <summary>
        /// Used only to award reward points when they are granted immediately, with a configured
        /// delay of zero.
        /// </summary>
        private RewardsPointController rewardsPointController;

        /// <summary>
        /// When isCallback is false the payment form is read into new session payments first; when
        /// true, payments already in the session are reused, the flag is passed on to the checkout
        /// payment call, and success navigates by client script instead of Response.Redirect.
        /// </summary>
        private void ProcessOrder(bool isCallback)
        {
            // Any exception not handled below reaches the outer catch, which shows the generic
            // processing error and logs the exception.
            try
            {
                XElement availabilityMessage;

                if (!isCallback)
                {
                    salesOrderSet.PurchaseOrderNumber = PurchaseOrderNumberTextBox.Text;

                    // Built from the billing details so it can later be saved as a reusable
                    // payment for recurring or deferred orders; it is kept in session for that
                    // step.
                    UserPayment userPayment = new UserPayment();
                    userPayment.UserPaymentGUID = Guid.NewGuid();
                    userPayment.PortalID = PortalId;
                    userPayment.UserID = user.UserID;
                    userPayment.FirstName = salesOrderSet.BillingFirstName;
                    userPayment.LastName = salesOrderSet.BillingLastName;
                    userPayment.Company = salesOrderSet.BillingCompany;
                    userPayment.CountryCode = salesOrderSet.BillingCountryCode;
                    userPayment.SubdivisionCode = salesOrderSet.BillingSubdivisionCode;
                    userPayment.Street = salesOrderSet.BillingStreet;
                    userPayment.City = salesOrderSet.BillingCity;
                    userPayment.PostalCode = salesOrderSet.BillingPostalCode;
                    userPayment.Phone = salesOrderSet.BillingPhone;
                    userPayment.Email = salesOrderSet.BillingEmail;
                    userPayment.BusinessTaxNumber = salesOrderSet.BusinessTaxNumber;
                    userPayment.UpdateDate = DateTime.UtcNow;
                    userPayment.CreateDate = DateTime.UtcNow;

                    // Only the sales order method creates a real payment; any other method falls
                    // to the else branch, which clears the payments and later leads to the
                    // purchase order route.
                    if (SalesOrderMethodsRadioButtonList.SelectedValue == Global.SalesOrderMethods.SalesOrder)
                    {
                        SalesPayment salesPayment = new SalesPayment();
                        salesPayment.SalesPaymentGUID = Guid.NewGuid();
                        salesPayment.PaymentDate = DateTime.UtcNow;
                        salesPayment.CreateDate = DateTime.UtcNow;
                        salesPayment.UpdateDate = DateTime.UtcNow;
                        salesPayment.Origin = (int)Global.PaymentOrigin.Customer;
                        salesPayment.Amount = salesOrderSet.TotalAmount;
                        salesPayment.FirstName = salesOrderSet.BillingFirstName;
                        salesPayment.LastName = salesOrderSet.BillingLastName;
                        salesPayment.Company = salesOrderSet.BillingCompany;
                        salesPayment.Street = salesOrderSet.BillingStreet;
                        salesPayment.City = salesOrderSet.BillingCity;
                        salesPayment.SubdivisionCode = salesOrderSet.BillingSubdivisionCode;
                        salesPayment.PostalCode = salesOrderSet.BillingPostalCode;
                        salesPayment.CountryCode = salesOrderSet.BillingCountryCode;
                        salesPayment.Phone = salesOrderSet.BillingPhone;
                        salesPayment.Email = salesOrderSet.BillingEmail;
                        salesPayment.UserHostAddress = Request.UserHostAddress;
                        // The radio list value must parse as an integer; a non-numeric value
                        // throws FormatException, which the outer catch reports as a processing
                        // error.
                        salesPayment.PaymentMethod = int.Parse(PaymentMethodRadioButtonList.SelectedValue);
                        salesPayment.PaymentGateway = SalesPaymentController.Instance.GetPaymentGatewayByPaymentMethod(
                            (PaymentMethodType)Enum.ToObject(typeof(PaymentMethodType), salesPayment.PaymentMethod), PortalId);

                        // For credit cards the number is checked with spaces removed and then
                        // stored encrypted with the configured key, together with CVV and expiry
                        // month and year; only the hint stays in plain text.
                        if (salesPayment.PaymentMethod == (int)PaymentMethodType.CreditCard)
                        {
                            // Spaces are stripped so input entered in groups, such as "4000 1234
                            // 5678 9010", is checked as one digit string.
                            if (!Gateway.Processor.ValidateCreditCardNumber(CreditCardNumberTextBox.Text.Replace(" ", "")))
                            {
                                throw new ArgumentException("The Credit Card Number supplied does not appear to be valid");
                            }

                            salesPayment.CreditCardNumber = SymmetricStringCrypt.Encrypt(CreditCardNumberTextBox.Text.Replace(" ", ""),
                                Configuration.DecryptedSecurityEncryptionKey);
                            // Keeps the last four digits as the visible hint: a 16-digit number
                            // has 12 characters removed from the start, so "4000123456789010"
                            // gives "9010".
                            salesPayment.CreditCardHint = CreditCardNumberTextBox.Text.Replace(" ", "").Remove(0, CreditCardNumberTextBox.Text.Replace(" ", "").Length - 4);
                            salesPayment.CreditCardCvv = SymmetricStringCrypt.Encrypt(CreditCardVerificationNumberTextBox.Text, Configuration.DecryptedSecurityEncryptionKey);
                            salesPayment.CreditCardExpiryMonth = SymmetricStringCrypt.Encrypt(ExpirationMonthDropDownList.SelectedValue, Configuration.DecryptedSecurityEncryptionKey);
                            salesPayment.CreditCardExpiryYear = SymmetricStringCrypt.Encrypt(ExpirationYearDropDownList.SelectedValue, Configuration.DecryptedSecurityEncryptionKey);
                        }
                        else if (salesPayment.PaymentMethod == (int)PaymentMethodType.PaymentProfile && PaymentProfileRadioButtonList.SelectedValue != "")
                        {
                            string[] profileParts = PaymentProfileRadioButtonList.SelectedValue.Split(new char[] { '|' });

                            salesPayment.ProfileNumber = SymmetricStringCrypt.Encrypt(profileParts[0], Configuration.DecryptedSecurityEncryptionKey);
                            salesPayment.PaymentNumber = SymmetricStringCrypt.Encrypt(profileParts[1], Configuration.DecryptedSecurityEncryptionKey);
                            salesPayment.PaymentHint = PaymentProfileRadioButtonList.SelectedItem.Text;
                        }

                        // The already encrypted card or profile fields are copied to the user
                        // payment, so the reusable record holds the same encrypted values as the
                        // sales payment.
                        userPayment.PaymentMethod = salesPayment.PaymentMethod;

                        if (salesPayment.PaymentMethod == (int)PaymentMethodType.CreditCard)
                        {
                            userPayment.CreditCardNumber = salesPayment.CreditCardNumber;
                            userPayment.CreditCardHint = salesPayment.CreditCardHint;
                            userPayment.CreditCardExpiryMonth = salesPayment.CreditCardExpiryMonth;
                            userPayment.CreditCardExpiryYear = salesPayment.CreditCardExpiryYear;
                            userPayment.CreditCardCvv = salesPayment.CreditCardCvv;
                        }
                        else if (salesPayment.PaymentMethod == (int)PaymentMethodType.PaymentProfile)
                        {
                            userPayment.ProfileNumber = salesPayment.ProfileNumber;
                            userPayment.PaymentNumber = salesPayment.PaymentNumber;
                            userPayment.PaymentHint = salesPayment.PaymentHint;
                        }

                        // Finds the single payment that is neither a gift card nor a voucher and
                        // replaces it, so applied gift cards and vouchers survive while a new
                        // attempt overwrites the previous main payment.
                        SalesPayment existingPayment = salesPayments.Where(p => p.PaymentMethod != (int)PaymentMethodType.GiftCard && p.PaymentMethod != (int)PaymentMethodType.Voucher).FirstOrDefault();

                        if (existingPayment != null) salesPayments.Remove(existingPayment);

                        salesPayments.Add(salesPayment);

                        // Payments go to session first so that a later callback request, which
                        // skips this block, can pick them up.
                        CartController.Instance.SetSalesPaymentSession(PortalId, salesPayments);

                        // The user payment is keyed by portal ID, so each portal keeps its own
                        // pending payment in the same session.
                        SessionStore.SetValue(Global.SessionKeys.UserPayment + "-" + PortalId, userPayment);
                    }
                    else
                    {
                        // Without a sales order payment the user payment records no method, and
                        // every session payment is removed, gift cards and vouchers included.
                        userPayment.PaymentMethod = (int)PaymentMethodType.None;

                        SessionStore.SetValue(Global.SessionKeys.UserPayment + "-" + PortalId, userPayment);

                        salesPayments.Clear();

                        CartController.Instance.SetSalesPaymentSession(PortalId, salesPayments);

                        SessionStore.SetValue(Global.SessionKeys.UserPayment + "-" + PortalId, userPayment);
                    }
                }

                // Reset before the call because the availability check fills this XML message
                // through its ref parameter.
                availabilityMessage = null;

                // If checkout is not allowed the localized message is shown and processing stops;
                // an empty message stops processing without showing anything.
                if (!salesOrderController.IsAvailableForCheckout(salesOrderSet, user, Request.UserHostAddress, PortalId, ref availabilityMessage))
                {
                    string message = ContentLocale.GetValue(availabilityMessage);

                    if (!string.IsNullOrEmpty(message))
                    {
                        MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, message, ModuleMessage.ModuleMessageType.RedError));
                    }

                    return;
                }

                // Every validation message is joined into one error line, so two failures "A" and
                // "B" show as "A, B", and nothing is saved.
                List<ValidationResult> validationResults = salesOrderController.Validate(salesOrderSet, user, Request.UserHostAddress, PortalId, false, false);

                if (validationResults.Count > 0)
                {
                    MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, string.Join(", ", validationResults.Select(vr => vr.Message).ToArray()), ModuleMessage.ModuleMessageType.RedError));

                    return;
                }

                // Totals are recalculated with the current payments before the order is saved, so
                // the stored amounts match what is sent to the payment route.
                CartController.Instance.CalculateAll(salesOrderSet, salesPayments, user, Request.UserHostAddress, PortalId);

                salesOrderController.Update(salesOrderSet.SalesOrder);

                // The primary payment is the first payment that is neither a gift card nor a
                // voucher; it is null when there is none, for example on the purchase order route
                // or when only gift cards cover the order.
                SalesPayment primaryPayment = salesPayments.Where(p => p.PaymentMethod != (int)PaymentMethodType.GiftCard && p.PaymentMethod != (int)PaymentMethodType.Voucher).FirstOrDefault();

                // A fresh transaction token is stored for each attempt and put into both the
                // gateway return URL and the confirmation URL, so those pages can match the
                // request to this session.
                SessionStore.SetValue(Global.SessionKeys.TransactionToken + "-" + PortalId, Guid.NewGuid().ToString());

                bool processed = false;

                // Quoted products take priority over the selected method; otherwise the sales
                // order method goes through the payment gateway and any other method becomes a
                // purchase order.
                if (salesOrderSet.HasQuotedProduct)
                {
                    processed = CartController.Instance.ProcessQuotedOrder(salesOrderSet, PortalId);
                }
                else if (SalesOrderMethodsRadioButtonList.SelectedValue == Global.SalesOrderMethods.SalesOrder)
                {
                    // The return and cancel URLs point back at this tab and carry the order GUID
                    // and return action; only the return URL also carries the transaction token.
                    string[] returnParameters = new[]
                    { 
                        Global.QueryStringKeys.PaymentReturnAction + "=" + Global.PaymentReturnActions.Return
                        , Global.QueryStringKeys.SalesOrderGUID + "=" + salesOrderSet.SalesOrder.SalesOrderGUID
                        , Global.QueryStringKeys.TransactionToken + "=" + SessionStore.GetValue(Global.SessionKeys.TransactionToken + "-" + PortalId) 
                    };

                    // NavigateURL yields a relative path, so it is resolved against the current
                    // request URL to give the absolute address a gateway needs.
                    string returnUrl = new Uri(Request.Url, DotNetNuke.Common.Globals.NavigateURL(PortalSettings.ActiveTab.TabID, null, returnParameters)).ToString();

                    string[] cancelParameters = new[]
                    { 
                        Global.QueryStringKeys.PaymentReturnAction + "=" + Global.PaymentReturnActions.Cancel
                        , Global.QueryStringKeys.SalesOrderGUID + "=" + salesOrderSet.SalesOrder.SalesOrderGUID
                    };

                    string cancelUrl = new Uri(Request.Url, DotNetNuke.Common.Globals.NavigateURL(PortalSettings.ActiveTab.TabID, null, cancelParameters)).ToString();

                    // The notification URL targets the payment web handler with portal and gateway
                    // in the query string, with the gateway name URL-encoded; it is null when
                    // there is no primary payment.
                    string notifyUrl = primaryPayment == null ? null : new Uri(Request.Url, Page.ResolveUrl(Global.PaymentWebHandlerFilePath + "?" + Global.QueryStringKeys.PortalID + "=" + PortalId + "&" + Global.QueryStringKeys.PaymentGateway + "=" + HttpUtility.UrlEncode(primaryPayment.PaymentGateway))).ToString();

                    processed = CartController.Instance.ProcessCheckoutPayment(salesOrderSet, salesPayments, user, PortalId, returnUrl, cancelUrl, notifyUrl, isCallback);
                }
                else
                {
                    processed = CartController.Instance.ProcessPurchaseOrder(salesOrderSet, PortalId);
                }

                // Everything below up to the redirect runs only after the order was placed by
                // whichever route was taken.
                if (processed)
                {
                    // Checks whether any ordered variant has a required product with a defer date
                    // or a positive defer interval; the loop stops at the first such detail.
                    bool hasDeferredProduct = false;

                    RequiredProductController requiredProductController = new RequiredProductController();

                    foreach (SalesOrderDetail salesOrderDetail in salesOrderSet.SalesOrderDetails)
                    {
                        if (requiredProductController.GetRequiredProductsByProductVariant(salesOrderDetail.ProductVariantID).Any(rp => rp.DeferDate.HasValue || rp.DeferInterval > 0))
                        {
                            hasDeferredProduct = true;

                            break;
                        }
                    }

                    // A reusable payment and a recurring sales order are created only when
                    // something is charged later, either by deferral or by a recurring product.
                    if (hasDeferredProduct || salesOrderSet.HasRecurringProduct)
                    {
                        UserPaymentController userPaymentController = new UserPaymentController();

                        // This is the user payment stored in session above, or in an earlier
                        // request when running as a callback.
                        UserPayment storedUserPayment = (UserPayment)SessionStore.GetValue(Global.SessionKeys.UserPayment + "-" + PortalId);

                        if (primaryPayment != null)
                        {
                            // For tokenized methods the gateway's profile and payment numbers
                            // replace the local values, so later charges use the gateway tokens.
                            if (primaryPayment.PaymentMethod == (int)PaymentMethodType.ProPayTokenizedCheckAccount)
                            {
                                storedUserPayment.ProfileNumber = primaryPayment.PaymentGatewayProfileNumber;
                                storedUserPayment.PaymentNumber = primaryPayment.PaymentGatewayPaymentNumber;
                                storedUserPayment.PaymentHint = primaryPayment.PaymentGatewayPaymentHint;
                            }
                            else if (primaryPayment.PaymentMethod == (int)PaymentMethodType.CreditCard)
                            {
                                // With card tokens active the card is registered with the gateway,
                                // then the raw encrypted card fields are cleared and the gateway
                                // token fields take their place; if registration throws, the error
                                // is logged and the encrypted card fields remain.
                                if (Configuration.PaymentMethodsCreditCardTokenActive)
                                {
                                    try
                                    {
                                        UserPaymentController.Instance.CreatePayment(storedUserPayment, PortalId);

                                        storedUserPayment.CreditCardNumber = null;
                                        storedUserPayment.CreditCardExpiryMonth = null;
                                        storedUserPayment.CreditCardExpiryYear = null;
                                        storedUserPayment.CreditCardHint = null;
                                        storedUserPayment.CreditCardCvv = null;
                                        storedUserPayment.PaymentNumber = storedUserPayment.PaymentGatewayPaymentNumber;
                                        storedUserPayment.ProfileNumber = storedUserPayment.PaymentGatewayProfileNumber;
                                        storedUserPayment.PaymentHint = storedUserPayment.PaymentGatewayPaymentHint;
                                    }
                                    catch (Exception ex)
                                    {
                                        Exceptions.ProcessModuleLoadException(this, ex, false);
                                    }
                                }
                            }
                            else if (primaryPayment.PaymentMethod == (int)PaymentMethodType.ProPayTokenizedCreditCard)
                            {
                                storedUserPayment.ProfileNumber = primaryPayment.PaymentGatewayProfileNumber;
                                storedUserPayment.PaymentNumber = primaryPayment.PaymentGatewayPaymentNumber;
                            }
                            else if (primaryPayment.PaymentMethod == (int)PaymentMethodType.ProPayGiftCard || primaryPayment.PaymentMethod == (int)PaymentMethodType.ProPayPurchaseCard)
                            {
                                storedUserPayment.PaymentNumber = primaryPayment.PaymentGatewayPaymentNumber;
                            }
                        }

                        // An existing matching record is reused, so repeat orders with the same
                        // payment do not insert duplicates; only a new record is inserted.
                        UserPayment matchingUserPayment = userPaymentController.FindMatchingUserPayment(storedUserPayment);

                        if (matchingUserPayment == null)
                        {
                            // The CVV is kept in the new record only when the configuration allows
                            // storing it.
                            if (!Configuration.SecurityStoreCreditCardVerification)
                            {
                                storedUserPayment.CreditCardCvv = null;
                            }

                            userPaymentController.Insert(storedUserPayment);
                        }
                        else
                        {
                            storedUserPayment = matchingUserPayment;
                        }

                        // The recurring order is linked to whichever user payment was chosen,
                        // either the newly inserted record or the matching existing one.
                        new RecurringSalesOrderController().CreateRecurringSalesOrder(salesOrderSet, storedUserPayment, PortalId);
                    }

                    // Files posted with the order form and with each line's form are moved into a
                    // per-portal upload folder under the module folder.
                    string uploadFolder = Request.MapPath(Global.FilePaths.ModuleFolder) + "\\File\\Upload\\" + PortalId + "\\";

                    CartController.Instance.MovePostedFiles(uploadFolder, salesOrderSet.DynamicFormResult);

                    foreach (SalesOrderDetail salesOrderDetail in salesOrderSet.SalesOrderDetails)
                    {
                        CartController.Instance.MovePostedFiles(uploadFolder, salesOrderDetail.DynamicFormResult);
                    }

                    try
                    {
                        // Fraud scoring runs only when active and not for the backend user
                        // context; the score and gateway are saved on the order, and any failure
                        // is logged without stopping the order.
                        if (Configuration.RiskMethodsFraudActive && SessionStore.GetValue<string>(Global.SessionKeys.UserContext) != Global.UserContext.Backend)
                        {
                            RiskMethodController riskMethodController = new RiskMethodController();

                            riskMethodController.RegisterOrderCompletedEvent(salesOrderSet, salesPayments, PortalId);

                            salesOrderSet.FraudScore = riskMethodController.GetFraudScore(salesOrderSet, salesPayments, PortalId);
                            salesOrderSet.FraudRiskGateway = Configuration.RiskMethodsFraudRiskGateway;

                            salesOrderController.Update(salesOrderSet.SalesOrder);
                        }
                    }
                    catch (Exception ex)
                    {
                        Exceptions.ProcessModuleLoadException(this, ex, false);
                    }

                                        // Payments are reloaded from the store for this order, so
                                        // the place-order actions and emails below use the
                                        // persisted records instead of the session list.
                                        salesPayments = new SalesPaymentController().GetSalesPaymentsBySalesOrder(salesOrderSet.SalesOrder.SalesOrderID).ToList();

                    if (Configuration.CheckoutRunPlaceOrderActionRule)
                    {
                        // Place-order actions run once for the order and then once per unit of
                        // each line: a line with quantity 3 calls the variant action three times.
                        salesOrderController.PlaceOrderAction(salesOrderSet, salesPayments, user, Request.UserHostAddress, PortalId);

                        ProductVariantController productVariantController = new ProductVariantController();

                        foreach (SalesOrderDetail orderDetail in salesOrderSet.SalesOrderDetails)
                        {
                            ProductVariant productVariant = productVariantController.GetProductVariant(orderDetail.ProductVariantID);

                            for (int i = 0; i < orderDetail.Quantity; i++)
                            {
                                productVariantController.PlaceOrderAction(orderDetail, orderDetail.SalesOrder, salesPayments, productVariant, user, Request.UserHostAddress, PortalId);
                            }
                        }

                        // The user's cache is cleared after the actions, so later reads of this
                        // user come from the store.
                        DataCache.ClearUserCache(salesOrderSet.PortalID, user.Username);
                    }

                    // Points are awarded here only when the reward delay is zero and the order is
                    // authorised for processing or its payment is received.
                    if (Configuration.RewardsPointActive && Configuration.RewardsPointRewardOrderActive && Configuration.RewardsPointRewardOrderDelay == 0)
                    {
                        if (salesOrderSet.Status == (int)Global.SalesOrderStatusType.AuthorisedForProcessing || salesOrderSet.SalesPaymentStatus == (int)Global.SalesPaymentStatusType.Received)
                        {
                            rewardsPointController.RewardPoints(salesOrderSet, PortalId);
                        }
                    }

                    // Rights and vouchers are issued only when the order is authorised for
                    // processing or its payment has been received.
                    if (salesOrderSet.Status == (int)Global.SalesOrderStatusType.AuthorisedForProcessing || salesOrderSet.SalesPaymentStatus == (int)Global.SalesPaymentStatusType.Received)
                    {
                        List<Right> rights = new List<Right>();

                        List<Right> assignedRights = new List<Right>();

                        RightController rightController = new RightController();

                        foreach (SalesOrderDetail rightDetail in salesOrderSet.SalesOrderDetails)
                        {
                            ProductVariant rightVariant = new ProductVariantController().GetProductVariant(rightDetail.ProductVariantID);

                            if (rightVariant.RightDefinitionID.HasValue)
                            {
                                // Takes the oldest unassigned rights up to the line quantity; with
                                // quantity 3 and only 2 available, the count check fails, the
                                // shortage is logged and none are assigned for that line.
                                rights = rightController.GetUnassignedRights(rightVariant.RightDefinitionID.Value)
                                    .OrderBy(rig => rig.CreateDate)
                                    .Take(rightDetail.Quantity).ToList();

                                if (rights.Count < rightDetail.Quantity)
                                {
                                    Exceptions.ProcessModuleLoadException(this, new InvalidOperationException("*** Not enough stock to fulfil rights for order"), false);
                                }
                                else
                                {
                                    for (int i = 0; i < rightDetail.Quantity; i++)
                                    {
                                        // Each right is tied to the buying user and the order line
                                        // and stamped with the issue time before it is saved.
                                        rights[i].AssignedUserID = salesOrderSet.UserID.Value;
                                        rights[i].IssueDate = DateTime.UtcNow;
                                        rights[i].UpdateDate = DateTime.UtcNow;
                                        rights[i].SalesOrderDetailID = rightDetail.SalesOrderDetailID;

                                        rightController.Update(rights[i]);
                                    }

                                    assignedRights.AddRange(rights);
                                }
                            }
                        }

                        // Right receipts are sent per order in the set, each holding only the
                        // rights whose product belongs to that order's seller; orders without such
                        // rights get no email.
                        if (assignedRights.Count > 0 && Configuration.CommunicationRightReceiptEmailActive)
                        {
                            try
                            {
                                foreach (SalesOrder so in salesOrderSet.SalesOrders)
                                {
                                    List<Right> vendorRights = assignedRights.Where(rig => rig.ProductVariant.Product.SellerID == so.SellerID).ToList();

                                    if (vendorRights.Count > 0)
                                    {
                                        string mailFrom = "";
                                        string mailTo = "";
                                        string mailBcc = "";
                                        string subject = "";
                                        string textBody = "";
                                        string htmlBody = "";

                                        new CommunicationController().CreateRightReceiptEmail(so, vendorRights, user, PortalId, ref mailFrom, ref mailTo, ref mailBcc, ref subject, ref textBody, ref htmlBody);

                                        // The HTML body is sent when it has content, otherwise the
                                        // text body; a body of only spaces counts as empty, so "
                                        // " sends the text version.
                                        if (String.IsNullOrEmpty(htmlBody.Trim()))
                                        {
                                            Mail.SendMail(mailFrom, mailTo, mailBcc, subject, textBody, "", "", "", "", "", "");
                                        }
                                        else
                                        {
                                            Mail.SendMail(mailFrom, mailTo, mailBcc, subject, htmlBody, "", MailFormat.Html.ToString(), "", "", "", "");
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Exceptions.ProcessModuleLoadException(this, ex, false);
                            }
                        }

                        // One voucher is created per unit ordered of each variant that has a
                        // voucher definition, with amount and initial amount taken from the
                        // definition.
                        List<Voucher> vouchers = new List<Voucher>();

                        VoucherController voucherController = new VoucherController();

                        VoucherHistoryController voucherHistoryController = new VoucherHistoryController();

                        foreach (SalesOrderDetail voucherDetail in salesOrderSet.SalesOrderDetails)
                        {
                            ProductVariant voucherVariant = new ProductVariantController().GetProductVariant(voucherDetail.ProductVariantID);

                            if (voucherVariant.VoucherDefinitionID.HasValue)
                            {
                                VoucherDefinition voucherDefinition = new VoucherDefinitionController().GetVoucherDefinition(voucherVariant.VoucherDefinitionID.Value);

                                for (int i = 0; i < voucherDetail.Quantity; i++)
                                {
                                    Voucher voucher = new Voucher()
                                    {
                                        VoucherDefinitionID = voucherDefinition.VoucherDefinitionID,
                                        Amount = voucherDefinition.Amount,
                                        Status = (int)VoucherStatusType.Available,
                                        AssignedUserID = salesOrderSet.UserID.Value,
                                        Deleted = false,
                                        AdminNotes = null,
                                        PortalID = PortalId,
                                        UpdateDate = DateTime.UtcNow,
                                        Code = StringCrypt.Encrypt(StringConvert.ToBase32String(Guid.NewGuid().ToByteArray()).Substring(0, 16).ToUpper(), Configuration.DecryptedSecurityEncryptionKey),
                                        InitialAmount = voucherDefinition.Amount,
                                        IssueDate = DateTime.UtcNow,
                                        CreateDate = DateTime.UtcNow,
                                        SalesOrderDetailID = voucherDetail.SalesOrderDetailID
                                    };

                                    // The history entry reads voucher.VoucherID, so it is built
                                    // only after the voucher has been inserted.
                                    voucherController.Insert(voucher);

                                    // The history records the full voucher amount as an adjustment
                                    // made by order assignment, linked to the order of the line.
                                    VoucherHistory voucherHistory = new VoucherHistory()
                                    {
                                        AmountAdjustment = voucher.Amount,
                                        CreateDate = DateTime.UtcNow,
                                        HistoryDate = DateTime.UtcNow,
                                        Operation = (int)Global.VoucherHistoryOperation.AssignOrder,
                                        UpdateDate = DateTime.UtcNow,
                                        VoucherID = voucher.VoucherID,
                                        SalesOrderID = voucherDetail.SalesOrderID
                                    };

                                    voucherHistoryController.Insert(voucherHistory);

                                    voucherController.CalculateVoucherPromotion(voucher, PortalId, user, Request.UserHostAddress);

                                    vouchers.Add(voucher);
                                }
                            }
                        }

                        try
                        {
                            // Voucher receipts are grouped like right receipts, but matched by the
                            // voucher definition's vendor against each order's vendor.
                            if (vouchers.Count > 0 && Configuration.CommunicationVoucherReceiptEmailActive)
                            {
                                foreach (SalesOrder so in salesOrderSet.SalesOrders)
                                {
                                    List<Voucher> vendorVouchers = vouchers.Where(vou => vou.VoucherDefinition.VendorID == so.VendorID).ToList();

                                    if (vendorVouchers.Count > 0)
                                    {
                                        string mailFrom = "";
                                        string mailTo = "";
                                        string mailBcc = "";
                                        string subject = "";
                                        string textBody = "";
                                        string htmlBody = "";

                                        new CommunicationController().CreateVoucherReceiptEmail(so, vendorVouchers, user, PortalId, ref mailFrom, ref mailTo, ref mailBcc, ref subject, ref textBody, ref htmlBody);

                                        if (String.IsNullOrEmpty(htmlBody.Trim()))
                                        {
                                            Mail.SendMail(mailFrom, mailTo, mailBcc, subject, textBody, "", "", "", "", "", "");
                                        }
                                        else
                                        {
                                            Mail.SendMail(mailFrom, mailTo, mailBcc, subject, htmlBody, "", MailFormat.Html.ToString(), "", "", "", "");
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Exceptions.ProcessModuleLoadException(this, ex, false);
                        }
                    }

                    // Tax is committed only for orders authorised for processing; an order whose
                    // payment is merely received does not commit tax here.
                    if (salesOrderSet.Status == (int)Global.SalesOrderStatusType.AuthorisedForProcessing)
                    {
                        new TaxClassController().CommitTax(salesOrderSet, PortalId);
                    }

                    // The cart cookie, the session payments and the wish list are cleared before
                    // the emails, so a failing email cannot leave the placed order in the cart.
                    CartController.Instance.DeleteCartCookie(PortalId);
                    CartController.Instance.ClearSalesPaymentSession(PortalId);

                    SessionStore.SetValue(Global.SessionKeys.WishListID + "-" + PortalId, null);

                    // The customer email follows the same route choice as processing: quote email
                    // for quoted products, receipt for gateway payments, and invoice otherwise;
                    // failures here are caught so they do not stop the redirect below.
                    try
                    {
                        if (salesOrderSet.HasQuotedProduct)
                        {
                            if (Configuration.CommunicationSalesOrderQuoteEmailActive)
                            {
                                foreach (SalesOrder salesOrder in salesOrderSet.SalesOrders)
                                {
                                    string mailFrom = "";
                                    string mailTo = "";
                                    string mailBcc = "";
                                    string subject = "";
                                    string textBody = "";
                                    string htmlBody = "";

                                    new CommunicationController().CreateSalesOrderQuoteEmail(salesOrder, salesPayments, user, PortalId, ref mailFrom, ref mailTo, ref mailBcc, ref subject, ref textBody, ref htmlBody);

                                    if (String.IsNullOrEmpty(htmlBody.Trim()))
                                    {
                                        Mail.SendMail(mailFrom, mailTo, mailBcc, subject, textBody, "", "", "", "", "", "");
                                    }
                                    else
                                    {
                                        Mail.SendMail(mailFrom, mailTo, mailBcc, subject, htmlBody, "", MailFormat.Html.ToString(), "", "", "", "");
                                    }
                                }
                            }
                        }
                        else if (SalesOrderMethodsRadioButtonList.SelectedValue == Global.SalesOrderMethods.SalesOrder)
                        {
                            if (Configuration.CommunicationSalesOrderReceiptEmailActive)
                            {
                                foreach (SalesOrder salesOrder in salesOrderSet.SalesOrders)
                                {
                                    string mailFrom = "";
                                    string mailTo = "";
                                    string mailBcc = "";
                                    string subject = "";
                                    string textBody = "";
                                    string htmlBody = "";

                                    new CommunicationController().CreateSalesOrderReceiptEmail(salesOrder, salesPayments, user, PortalId, ref mailFrom, ref mailTo, ref mailBcc, ref subject, ref textBody, ref htmlBody);

                                    if (String.IsNullOrEmpty(htmlBody.Trim()))
                                    {
                                        Mail.SendMail(mailFrom, mailTo, mailBcc, subject, textBody, "", "", "", "", "", "");
                                    }
                                    else
                                    {
                                        Mail.SendMail(mailFrom, mailTo, mailBcc, subject, htmlBody, "", MailFormat.Html.ToString(), "", "", "", "");
                                    }
                                }
                            }
                        }
                        else if (Configuration.CommunicationSalesOrderInvoiceEmailActive)
                        {
                            foreach (SalesOrder salesOrder in salesOrderSet.SalesOrders)
                            {
                                string mailFrom = "";
                                string mailTo = "";
                                string mailBcc = "";
                                string subject = "";
                                string textBody = "";
                                string htmlBody = "";

                                new CommunicationController().CreateSalesOrderInvoiceEmail(salesOrder, salesPayments, user, PortalId, ref mailFrom, ref mailTo, ref mailBcc, ref subject, ref textBody, ref htmlBody);

                                if (String.IsNullOrEmpty(htmlBody.Trim()))
                                {
                                    Mail.SendMail(mailFrom, mailTo, mailBcc, subject, textBody, "", "", "", "", "", "");
                                }
                                else
                                {
                                    Mail.SendMail(mailFrom, mailTo, mailBcc, subject, htmlBody, "", MailFormat.Html.ToString(), "", "", "", "");
                                }
                            }
                        }
                    }
                    catch
                    {
                    }

                    // The alert email is sent for every order in the set whatever route was taken;
                    // failures are logged and processing continues.
                    try
                    {
                        if (Configuration.CommunicationSalesOrderAlertEmailActive)
                        {
                            foreach (SalesOrder salesOrder in salesOrderSet.SalesOrders)
                            {
                                string mailFrom = "";
                                string mailTo = "";
                                string mailBcc = "";
                                string subject = "";
                                string textBody = "";
                                string htmlBody = "";

                                new CommunicationController().CreateSalesOrderAlertEmail(salesOrder, salesPayments, user, PortalId, ref mailFrom, ref mailTo, ref mailBcc, ref subject, ref textBody, ref htmlBody);

                                if (String.IsNullOrEmpty(htmlBody.Trim()))
                                {
                                    Mail.SendMail(mailFrom, mailTo, mailBcc, subject, textBody, "", "", "", "", "", "");
                                }
                                else
                                {
                                    Mail.SendMail(mailFrom, mailTo, mailBcc, subject, htmlBody, "", MailFormat.Html.ToString(), "", "", "", "");
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Exceptions.ProcessModuleLoadException(this, ex, false);
                    }

                    // The confirmation URL carries the same transaction token placed in the return
                    // URL, read back from session.
                    string[] confirmationParameters = new[]
                    { 
                        Global.QueryStringKeys.SalesOrderGUID + "=" + salesOrderSet.SalesOrder.SalesOrderGUID
                        , Global.QueryStringKeys.TransactionToken + "=" + SessionStore.GetValue(Global.SessionKeys.TransactionToken + "-" + PortalId) 
                    };

                    // The confirmation page is the tab holding the confirmation module, mapped to
                    // the tab for the current language.
                    string confirmationUrl = DotNetNuke.Common.Globals.NavigateURL(Util.GetLocalizedTabID(
                        new ModuleController().GetModuleByDefinition(PortalId, Global.ModuleDefinitionNames.Confirmation).TabID, PortalId), null, confirmationParameters);

                    // A callback navigates through a startup script setting window.location;
                    // otherwise Response.Redirect is called with endResponse false, so the page
                    // lifecycle finishes without a ThreadAbortException.
                    if (isCallback)
                    {
                        Page.ClientScript.RegisterStartupScript(GetType(), "", "window.location = '" + confirmationUrl + "';", true);
                    }
                    else
                    {
                        Response.Redirect(confirmationUrl, false);
                    }
                }
                else
                {
                    // When processing did not succeed, the primary payment's gateway response code
                    // chooses between a gateway hand-off, a decline message or a generic error;
                    // any other code shows nothing.
                    switch (primaryPayment.PaymentGatewayResponseCode.Value)
                    {
                        // A gateway that needs customer action either gives a redirect URL, which
                        // is preferred, or form markup that is posted from the browser.
                        case (int)Global.PaymentGatewayResponseCodes.Act:
                            if (!String.IsNullOrEmpty(primaryPayment.PaymentGatewayPaymentRedirectUrl))
                            {
                                Response.Redirect(primaryPayment.PaymentGatewayPaymentRedirectUrl, false);
                            }
                            else if (!String.IsNullOrEmpty(primaryPayment.PaymentGatewayPaymentFormPost))
                            {
                                if (primaryPayment.PaymentGatewayPaymentTarget == Global.PaymentGatewayPaymentTargets.Current)
                                {
                                    // For the current window the markup's target, action and
                                    // method attributes are removed, the markup is placed inside
                                    // the auto form and submitted; JavaScriptStringEncode keeps it
                                    // valid inside the quoted script string.
                                    string postScript = "document.dnn" + Global.ControlIDs.SalesOrderMethodForm + ".target = '_self';";

                                    string formPost = primaryPayment.PaymentGatewayPaymentFormPost.Replace("target=\"target\"", "").Replace("action=\"target\"", "").Replace("method=\"post\"", "");

                                    postScript = postScript + "document.dnn" + Global.ControlIDs.SalesOrderMethodForm + "." + Global.FormNames.Auto + ".innerHTML = '" + HttpUtility.JavaScriptStringEncode(formPost) + "'; document.dnn" + Global.ControlIDs.SalesOrderMethodForm + "." + Global.FormNames.Auto + ".submit();";

                                    // Registered through ScriptManager against the update panel,
                                    // so the script also runs after a partial postback.
                                    ScriptManager.RegisterStartupScript(UpdatePanel1, UpdatePanel1.GetType(), "posting", postScript, true);
                                }
                                else
                                {
                                    // Otherwise a new window named after the auto form is opened,
                                    // the markup's target is pointed at that window, and the form
                                    // is submitted into it.
                                    string postScript = "window.open('', '" + Global.FormNames.Auto + "', 'resizable=yes,status=yes,toolbar=yes,location=yes,menubar=yes,scrollbars=yes');" + primaryPayment.PaymentGatewayPaymentFormPost.Replace("action=\"target\"", "").Replace("target=\"target\"", "target=\"" + Global.FormNames.Auto + "\"") + "document.dnn" + Global.ControlIDs.SalesOrderMethodForm + "." + Global.FormNames.Auto + ".submit();";

                                    Page.ClientScript.RegisterStartupScript(GetType(), "", postScript, true);
                                }

                                // Returns after handing off to the gateway; if neither a redirect
                                // URL nor form markup was given, the break below ends processing
                                // with no message.
                                return;
                            }

                            break;
                        case (int)Global.PaymentGatewayResponseCodes.Declined:
                            // A decline shows the localized decline text followed by the gateway's
                            // message, and the gateway message is logged as an exception.
                            MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, Localization.GetString(Global.LocalizedStrings.Message_PaymentDeclined, Global.FilePaths.LocalSharedResourceFile) + " - " + primaryPayment.PaymentGatewayResponseMessage, ModuleMessage.ModuleMessageType.RedError));
                            Exceptions.ProcessModuleLoadException(this, new Exception(primaryPayment.PaymentGatewayResponseMessage), false);
                            break;
                        // Error and not-supported responses show the generic processing message to
                        // the customer; the gateway's own message is only logged.
                        case (int)Global.PaymentGatewayResponseCodes.Error:
                        case (int)Global.PaymentGatewayResponseCodes.NotSupported:
                            MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, Localization.GetString(Global.LocalizedStrings.Message_SalesOrderProcessingError, Global.FilePaths.LocalSharedResourceFile), ModuleMessage.ModuleMessageType.RedError));
                            Exceptions.ProcessModuleLoadException(this, new Exception(primaryPayment.PaymentGatewayResponseMessage), false);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any unhandled exception shows the generic processing error and is logged.
                MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, Localization.GetString(Global.LocalizedStrings.Message_SalesOrderProcessingError, Global.FilePaths.LocalSharedResourceFile), ModuleMessage.ModuleMessageType.RedError));
                Exceptions.ProcessModuleLoadException(this, ex, false);
            }
        }
    }
}
