/*
 * Submits the checkout order. It turns the form's payment entry into a sales payment and a user
 * payment kept in the session, checks that the order may be checked out, validates, recalculates
 * and saves it, and then hands it to one of three processors: quoted order, prepaid payment
 * through a gateway, or purchase order. On success it sets up recurring orders, moves uploaded
 * files, scores fraud, runs place-order actions, rewards points, issues rights and vouchers,
 * commits tax, clears the cart, sends mails and goes to the confirmation page. On failure it
 * follows the gateway's response code. Uncaught exceptions show a generic processing error and are
 * logged.
 */
using static Fenrotor.Business.Fenrotor.SolmeTec.Global;
using System;
using System.Collections.Generic;
using System.Data;
using System.Configuration;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Xml.Linq;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Linq;
using Fenrotor.Data.Dnn;
using Fenrotor.Gateway;
using Fenrotor.Globalization;
using Fenrotor.Globalization.Validation;
using Fenrotor.Math.Units;
using Fenrotor.Security.Cryptography;
using Fenrotor.Shipping;
using Fenrotor.Text;
using Fenrotor.Web.UI.DynamicControls;
using Fenrotor.Web.UI.WebControls;
using Telerik.Web.UI;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard20
{
    public partial class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// When isPopUp is false, the payment is rebuilt from the form controls and success ends in
        /// a redirect. When it is true, salesPayments is used as it stands and success registers a
        /// startup script instead.
        /// </summary>
        private void SubmitOrder(bool isPopUp)
        {
            try
            {

                // Only a page submission reads the purchase order number and payment fields. A
                // pop-up submission skips straight to the availability check.
                if (!isPopUp)
                {
                    salesOrder.PurchaseOrderNumber = PurchaseOrderNumberTextBox.Text;

                    // The user payment copies the order's billing name, address, contact and tax
                    // number, so a stored payment carries the address it was billed to.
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
                    userPayment.BusinessTaxNumber = salesOrder.BusinessTaxNumber;
                    userPayment.UpdateDate = DateTime.UtcNow;
                    userPayment.CreateDate = DateTime.UtcNow;

                    // Only the prepaid method builds a new sales payment from the form. Every
                    // other selection takes the else branch further down.
                    if (SalesOrderMethodsRadioButtonList.SelectedValue == ((int)Global.SalesOrderMethodType.PaymentPrepaid).ToString())
                    {
                        SalesPayment newSalesPayment = new SalesPayment();
                        newSalesPayment.SalesPaymentGUID = Guid.NewGuid();
                        newSalesPayment.PaymentDate = DateTime.UtcNow;
                        newSalesPayment.CreateDate = DateTime.UtcNow;
                        newSalesPayment.UpdateDate = DateTime.UtcNow;
                        newSalesPayment.Origin = 1;
                        // The amount is the order total at this moment. The recalculation further
                        // down runs after it is set.
                        newSalesPayment.Amount = salesOrder.TotalAmount;
                        newSalesPayment.FirstName = salesOrder.BillingFirstName;
                        newSalesPayment.LastName = salesOrder.BillingLastName;
                        newSalesPayment.Company = salesOrder.BillingCompany;
                        newSalesPayment.Street = salesOrder.BillingStreet;
                        newSalesPayment.City = salesOrder.BillingCity;
                        newSalesPayment.SubdivisionCode = salesOrder.BillingSubdivisionCode;
                        newSalesPayment.PostalCode = salesOrder.BillingPostalCode;
                        newSalesPayment.CountryCode = salesOrder.BillingCountryCode;
                        newSalesPayment.Phone = salesOrder.BillingPhone;
                        newSalesPayment.Email = salesOrder.BillingEmail;
                        newSalesPayment.UserHostAddress = Request.UserHostAddress;
                        // int.Parse throws on an empty selection, and the outer catch turns that
                        // into the generic processing error message.
                        newSalesPayment.PaymentMethod = int.Parse(PaymentMethodRadioButtonList.SelectedValue);
                        // The method number is cast to PaymentMethodType to look up the gateway
                        // name. That name later goes into the gateway post-back URL.
                        newSalesPayment.PaymentGateway = SalesPaymentController.Instance
                            .GetPaymentGatewayByPaymentMethod((PaymentMethodType) Enum.ToObject(typeof (PaymentMethodType), newSalesPayment.PaymentMethod), PortalId);

                        // Method 3 reads the card fields. Spaces are stripped before the number
                        // check, and a number that fails it throws, ending in the generic error
                        // message.
                        if (newSalesPayment.PaymentMethod == 3)
                        {
                            if (!Fenrotor.Gateway.Processor.ValidateCreditCardNumber(CreditCardNumberTextBox.Text.Replace(" ", "")))
                            {
                                throw new ArgumentException("Invalid credit card number");
                            }
                            // Number, CVV and both expiry parts are each encrypted with the
                            // configured key before being set on the payment.
                            newSalesPayment.CreditCardNumber = SymmetricStringCrypt.Encrypt(CreditCardNumberTextBox.Text.Replace(" ", ""), Configuration.DecryptedSecurityEncryptionKey);
                            // The hint keeps only the last four digits. Remove(0, length - 4)
                            // drops everything before them, so "1234 5678 1234 5678" becomes
                            // "1234567812345678" and then "5678".
                            newSalesPayment.CreditCardHint = CreditCardNumberTextBox.Text.Replace(" ", "").Remove(0, CreditCardNumberTextBox.Text.Replace(" ", "").Length - 4);
                            newSalesPayment.CreditCardCvv = SymmetricStringCrypt.Encrypt(CreditCardVerificationNumberTextBox.Text, Configuration.DecryptedSecurityEncryptionKey);
                            newSalesPayment.CreditCardExpiryMonth = SymmetricStringCrypt.Encrypt(ExpirationMonthDropDownList.SelectedValue, Configuration.DecryptedSecurityEncryptionKey);
                            newSalesPayment.CreditCardExpiryYear = SymmetricStringCrypt.Encrypt(ExpirationYearDropDownList.SelectedValue, Configuration.DecryptedSecurityEncryptionKey);
                        }
                        else if (newSalesPayment.PaymentMethod == 18)
                        {
                            // Method 18 uses a saved profile. The selected value is split on '|':
                            // the first part becomes the profile number and the second the payment
                            // number, both encrypted, and the item's text becomes the hint. With
                            // nothing selected these fields stay unset.
                            if (PaymentProfileRadioButtonList.SelectedValue != "")
                            {
                                var ppiarray = PaymentProfileRadioButtonList.SelectedValue.Split('|');
                                newSalesPayment.ProfileNumber = SymmetricStringCrypt.Encrypt(ppiarray[0], Configuration.DecryptedSecurityEncryptionKey);
                                newSalesPayment.PaymentNumber = SymmetricStringCrypt.Encrypt(ppiarray[1], Configuration.DecryptedSecurityEncryptionKey);
                                newSalesPayment.PaymentHint = PaymentProfileRadioButtonList.SelectedItem.Text;
                            }
                        }
                        else if (newSalesPayment.PaymentMethod == 11)
                        {
                            // Method 11 only records the chosen institution number, unencrypted.
                            newSalesPayment.InstitutionNumber = InstitutionNumberDropDownList.SelectedValue;
                        }

                        // The same method-specific fields are then copied to the user payment,
                        // taking the already encrypted values from the sales payment rather than
                        // the form text.
                        userPayment.PaymentMethod = newSalesPayment.PaymentMethod;

                        if (newSalesPayment.PaymentMethod == 3)
                        {
                            userPayment.CreditCardNumber = newSalesPayment.CreditCardNumber;
                            userPayment.CreditCardHint = newSalesPayment.CreditCardHint;
                            userPayment.CreditCardExpiryMonth = newSalesPayment.CreditCardExpiryMonth;
                            userPayment.CreditCardExpiryYear = newSalesPayment.CreditCardExpiryYear;
                            userPayment.CreditCardCvv = newSalesPayment.CreditCardCvv;
                        }
                        else if (newSalesPayment.PaymentMethod == 18)
                        {
                            userPayment.ProfileNumber = newSalesPayment.ProfileNumber;
                            userPayment.PaymentNumber = newSalesPayment.PaymentNumber;
                            userPayment.PaymentHint = newSalesPayment.PaymentHint;
                        }
                        else if (newSalesPayment.PaymentMethod == 11)
                        {
                            userPayment.InstitutionNumber = newSalesPayment.InstitutionNumber;
                        }

                        // Only the first payment whose method is not 13, 16 or 22 is replaced by
                        // the new one. Payments of those three methods stay in the list alongside
                        // it.
                        var olsp = salesPayments.Where(sp => sp.PaymentMethod != 13 && sp.PaymentMethod != 16 && sp.PaymentMethod != 22).FirstOrDefault();
                        if (olsp != null)
                        {
                            salesPayments.Remove(olsp);
                        }
                        salesPayments.Add(newSalesPayment);

                        // The updated list goes to the session. The user payment is stored under a
                        // key made of the UserPayment session key, a CheckoutStrings entry and the
                        // portal id.
                        CartController.Instance.SetSalesPaymentSession(PortalId, salesPayments);
                        SessionStore.SetValue(Global.SessionKeys.UserPayment + CheckoutStrings.GetString(1235) + PortalId, userPayment);
                    }
                    else
                    {
                        // Non-prepaid checkouts record method 7 on the user payment and empty the
                        // payment list, both in the field and in the session. The user payment is
                        // stored under two keys built from different CheckoutStrings entries.
                        userPayment.PaymentMethod = 7;
                        SessionStore.SetValue(Global.SessionKeys.UserPayment + CheckoutStrings.GetString(1237) + PortalId, userPayment);
                        salesPayments.Clear();
                        CartController.Instance.SetSalesPaymentSession(PortalId, salesPayments);
                        SessionStore.SetValue(Global.SessionKeys.UserPayment + CheckoutStrings.GetString(1243) + PortalId, userPayment);
                    }
                }


                // If the order is not available for checkout, the submission stops before anything
                // is saved. The localized message is shown only when it is non-empty, so an empty
                // one stops the submission silently.
                XElement errorResult = null;
                if (!salesOrderController.IsAvailableForCheckout(salesOrder, user, Request.UserHostAddress, PortalId, ref errorResult))
                {
                    var errorMessage = ContentLocale.GetValue(errorResult);
                    if (!String.IsNullOrEmpty(errorMessage))
                    {
                        MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, errorMessage, DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
                    }
                    return;
                }

                // All validation messages are joined with "<br />" into one red message, and any
                // message at all stops processing.
                List<ValidationResult> messages = salesOrderController.Validate(salesOrder, user, Request.UserHostAddress, PortalId);

                if (messages.Count > 0)
                {
                    MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, string.Join("<br />", messages.Select(vr => vr.ResourceString).ToArray()), DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
                    return;
                }

                // Totals are recalculated with the payment list built above, and the order is
                // saved before any processor runs.
                CartController.Instance.CalculateAll(salesOrder, salesPayments, user, Request.UserHostAddress, PortalId);
                salesOrderController.Update(salesOrder);

                // Same filter as the replacement above. This payment feeds the post-back URL, the
                // recurring update and the failure handling. It is null when the list is empty or
                // holds only methods 13, 16 and 22.
                var salesPayment = salesPayments.Where(sp => sp.PaymentMethod != 13 && sp.PaymentMethod != 16 && sp.PaymentMethod != 22).FirstOrDefault();

                // Each submission stores a fresh GUID token in the session. The success URLs read
                // it back, so a return always carries the token of the latest attempt.
                string transactionToken = Global.SessionKeys.TransactionToken + CheckoutStrings.GetString(1247) + PortalId;
                SessionStore.SetValue(transactionToken, Guid.NewGuid().ToString());

                var process = false;
                // A quoted product takes precedence over the selected method. Otherwise prepaid
                // goes through the gateway and every other method is processed as a purchase
                // order.
                if (salesOrder.HasQuotedProduct)
                {
                    process = CartController.Instance.ProcessQuotedOrder(salesOrder, PortalId, Context);
                }
                else if (SalesOrderMethodsRadioButtonList.SelectedValue == ((int)Global.SalesOrderMethodType.PaymentPrepaid).ToString())
                {
                    // Success and failure URLs both return to the current tab with an action flag
                    // and the order GUID. Only the success URL carries the token.
                    var successScreenKeyValues = new string[] {
                                Global.QueryStringKeys.PaymentReturnAction + "=" + "item-done",
                                Global.QueryStringKeys.SalesOrderGUID + "=" + salesOrder.SalesOrderGUID,
                                Global.QueryStringKeys.TransactionToken + "=" + SessionStore.GetValue(Global.SessionKeys.TransactionToken + CheckoutStrings.GetString(1247) + PortalId)
                            };
                    // Resolving against Request.Url turns the tab path into an absolute URL to
                    // hand to the gateway.
                    var paymentGatewaySuccessReturnUrl = new Uri(Request.Url, DotNetNuke.Common.Globals.NavigateURL(PortalSettings.ActiveTab.TabID, null, successScreenKeyValues)).ToString();

                    var failureScreenKeyValues = new string[] {
                                Global.QueryStringKeys.PaymentReturnAction + "=" + "item-failed",
                                Global.QueryStringKeys.SalesOrderGUID + "=" + salesOrder.SalesOrderGUID
                            };
                    var paymentGatewayFailureReturnUrl = new Uri(Request.Url, DotNetNuke.Common.Globals.NavigateURL(PortalSettings.ActiveTab.TabID, null, failureScreenKeyValues)).ToString();

                    // The post-back URL is built only when a gateway payment was picked, with the
                    // gateway name URL-encoded. Otherwise null is passed.
                    var paymentGatewayPostBackUrl = (salesPayment != null) ? new Uri(Request.Url, Page.ResolveUrl(CheckoutStrings.GetString(1245)
                        + Global.QueryStringKeys.PortalID + 
                        CheckoutStrings.GetString(1251) + PortalId  + 
                        CheckoutStrings.GetString(1257)+ Global.QueryStringKeys.PaymentGateway + 
                        CheckoutStrings.GetString(1263)
                        + HttpUtility.UrlEncode(salesPayment.PaymentGateway))).ToString() : null;

                    // isPopUp is passed to the processor together with the three URLs and the HTTP
                    // context.
                    process = CartController.Instance.ProcessCheckoutPayment(salesOrder, salesPayments, user, PortalId, paymentGatewaySuccessReturnUrl, paymentGatewayFailureReturnUrl, paymentGatewayPostBackUrl, isPopUp, Context);
                }
                else
                {
                    // Purchase orders need no return URLs, only the order, portal and context.
                    process = CartController.Instance.ProcessPurchaseOrder(salesOrder, PortalId, Context);
                }

                // A true result from the processor leads into the completion steps. False falls
                // through to the gateway response handling at the end.
                if (process)
                {
                    // A recurring order is needed when any line's variant has a required product
                    // with a defer date or a positive defer interval. The scan stops at the first
                    // match.
                    var hasRequiredProduct = false;
                    var rpController = new RequiredProductController(); 
                    foreach (var salesOrderDetail in salesOrder.SalesOrderDetails)
                    {
                        var rps = rpController.GetRequiredProductsByProductVariant(salesOrderDetail.ProductVariantID);

                        if(rps.Where(pvp => pvp.DeferDate != null || pvp.DeferInterval > 0).Any())
                        {
                            hasRequiredProduct = true;
                            break;
                        }
                    }

                    // Recurring setup also runs when at least one line still has no IssueDate.
                    if (hasRequiredProduct || salesOrder.SalesOrderDetails.Where(sod => sod.IssueDate == null).Count() > 0)
                    {

                        UserPaymentController upController = new UserPaymentController();

                        // The user payment is read back from the session and updated with what the
                        // gateway returned for the processed payment.
                        var up = (UserPayment)SessionStore.GetValue(Global.SessionKeys.UserPayment + CheckoutStrings.GetString(1265) + PortalId);

                        if (salesPayment != null)
                        {
                            // Method 20 takes the profile number, payment number and hint returned
                            // by the gateway.
                            if (salesPayment.PaymentMethod == 20)
                            {

                                up.ProfileNumber = salesPayment.PaymentGatewayProfileNumber;
                                up.PaymentNumber = salesPayment.PaymentGatewayPaymentNumber;
                                up.PaymentHint = salesPayment.PaymentGatewayPaymentHint;
                            }
                            else if (salesPayment.PaymentMethod == 3)
                            {
                                // With card tokens active, the payment is created at the gateway,
                                // and the card fields are cleared and replaced by the gateway's
                                // payment number, profile number and hint. A failure is logged,
                                // and whatever the try block had already set stays as it was.
                                if (Configuration.PaymentMethodsCreditCardTokenActive)
                                {
                                    try
                                    {
                                        UserPaymentController.Instance.CreatePayment(up, PortalId);
                                        up.CreditCardNumber = null;
                                        up.CreditCardExpiryMonth = null;
                                        up.CreditCardExpiryYear = null;
                                        up.CreditCardHint = null;
                                        up.CreditCardCvv = null;
                                        up.PaymentNumber = up.PaymentGatewayPaymentNumber;
                                        up.ProfileNumber = up.PaymentGatewayProfileNumber;
                                        up.PaymentHint = up.PaymentGatewayPaymentHint;
                                    }
                                    catch (Exception ex)
                                    {
                                        DotNetNuke.Services.Exceptions.Exceptions.ProcessModuleLoadException(this, ex, false);
                                    }
                                }
                            }
                            else if (salesPayment.PaymentMethod == 6)
                            {
                                // Method 6 only takes the gateway payment number.
                                up.PaymentNumber = salesPayment.PaymentGatewayPaymentNumber;
                            }
                        }

                        // A matching stored user payment is reused rather than inserted again.
                        var existingMatch = upController.FindMatchingUserPayment(up);

                        if (existingMatch == null)
                        {
                            // A new user payment loses its CVV before insert unless the
                            // configuration keeps card verification values.
                            if(!Configuration.SecurityStoreCreditCardVerification)
                            {
                                up.CreditCardCvv = null;
                            }
                            upController.Insert(up);
                        }
                        else
                        {
                            up = existingMatch;
                        }

                        // The recurring order is created against whichever user payment was
                        // settled on, new or existing.
                        RecurringSalesOrderController controller = new RecurringSalesOrderController();
                        controller.CreateRecurringSalesOrder(salesOrder, up, PortalId);
                        
                    }

                    // The order's dynamic form files and each line's files are moved into a
                    // per-portal folder under the module folder. The path parts come from
                    // CheckoutStrings.
                    var uploadsFolder = Request.MapPath(Global.FilePaths.ModuleFolder) + CheckoutStrings.GetString(1259) + PortalId
                        + CheckoutStrings.GetString(1269);
                    CartController.Instance.MovePostedFiles(uploadsFolder, salesOrder.DynamicFormResult);

                    foreach (var salesOrderDetail in salesOrder.SalesOrderDetails)
                    {
                        CartController.Instance.MovePostedFiles(uploadsFolder, salesOrderDetail.DynamicFormResult);                    
                    }

                    try
                    {                    
                        // Fraud scoring runs only when enabled and the session user context
                        // differs from a CheckoutStrings entry. The score and risk gateway are
                        // saved with a second Update, and any error is logged without stopping the
                        // order.
                        if (Configuration.RiskMethodsFraudActive
                            && SessionStore.GetValue<string>(Global.SessionKeys.UserContext) != CheckoutStrings.GetString(1273))
                        {
                            var riskMethodController = new RiskMethodController();
                            riskMethodController.RegisterOrderCompletedEvent(salesOrder, salesPayments, PortalId);

                            salesOrder.FraudScore = riskMethodController.GetFraudScore(salesOrder, salesPayments, PortalId);
                            salesOrder.FraudRiskGateway = Configuration.RiskMethodsFraudRiskGateway;
                            salesOrderController.Update(salesOrder);
                        }
                    }
                    catch (Exception ex)
                    {
                        DotNetNuke.Services.Exceptions.Exceptions.ProcessModuleLoadException(this, ex, false);
                    }

                    // Payments are reloaded from storage, so the actions and mails below see what
                    // processing stored rather than the in-memory list.
                    salesPayments = new SalesPaymentController()
                        .GetSalesPaymentsBySalesOrder(salesOrder.SalesOrderID)
                        .ToList();

                    if (Configuration.CheckoutRunPlaceOrderActionRule)
                    {
                        // The order-level action runs once. The variant action then runs once per
                        // unit, so a line of quantity 3 calls it three times.
                        salesOrderController.PlaceOrderAction(salesOrder, salesPayments, user, Request.UserHostAddress, PortalId);

                        var productVariantController = new ProductVariantController();

                        foreach (var salesOrderDetail in salesOrder.SalesOrderDetails)
                        {
                            var productVariant = productVariantController.GetProductVariant(salesOrderDetail.ProductVariantID);
                            for (int i = 0; i < salesOrderDetail.Quantity; i++)
                            {
                                productVariantController.PlaceOrderAction(salesOrderDetail, salesOrder, salesPayments, productVariant, user, Request.UserHostAddress, PortalId);
                            }
                        }

                        // The user's cache is cleared after all actions, so later reads of that
                        // user are fetched again.
                        DotNetNuke.Common.Utilities.DataCache.ClearUserCache(salesOrder.PortalID, UserInfo.Username);
                    }

                    // Points are rewarded here only when rewards and order rewards are both on
                    // with a delay of 0, and only for a completed order or a captured payment.
                    if (Configuration.RewardsPointActive 
                        && Configuration.RewardsPointRewardOrderActive
                        && Configuration.RewardsPointRewardOrderDelay == 0)
                    {
                        if (salesOrder.Status == (int)SalesOrderStatusType.Complete
                            || salesOrder.SalesPaymentStatus == (int)SalesPaymentStatusType.Captured)
                        {
                            rewardsPointController.RewardPoints(salesOrder, PortalId);
                        }
                    }

                    // Rights and vouchers are issued only when the order is complete or its
                    // payment is captured.
                    if (salesOrder.Status == (int)SalesOrderStatusType.Complete
                        || salesOrder.SalesPaymentStatus == (int)SalesPaymentStatusType.Captured)
                    {
                        List<Right> rights = new List<Right>();
                        RightController rController = new RightController();
                        foreach (SalesOrderDetail sod in salesOrder.SalesOrderDetails)
                        {
                            ProductVariantController pvController = new ProductVariantController();
                            ProductVariant pv = pvController.GetProductVariant(sod.ProductVariantID);
                            if (pv.RightDefinitionID != null)
                            {
                                // The oldest unassigned rights of the variant's definition are
                                // taken, one per unit.
                                var detailRights = rController.GetUnassignedRights((int)pv.RightDefinitionID).OrderBy(r => r.CreateDate).Take(sod.Quantity).ToList();

                                // If fewer rights exist than the quantity, an error is logged and
                                // none of that line's rights are assigned, but the other lines go
                                // on.
                                if (detailRights.Count < sod.Quantity)
                                {
                                    DotNetNuke.Services.Exceptions.Exceptions.ProcessModuleLoadException(this, new InvalidOperationException(CheckoutStrings.GetString(1275)), false);
                                }
                                else
                                {
                                    for (int i = 0; i < sod.Quantity; i++)
                                    {
                                        // Each right is tied to the order's user and the detail
                                        // line, stamped with the current UTC time and saved.
                                        detailRights[i].AssignedUserID = (int)salesOrder.UserID;
                                        detailRights[i].IssueDate = DateTime.UtcNow;
                                        detailRights[i].UpdateDate = DateTime.UtcNow;
                                        detailRights[i].SalesOrderDetailID= sod.SalesOrderDetailID;
                                        rController.Update(detailRights[i]);
                                    }
                                    rights.AddRange(detailRights);
                                }
                            }
                        }

                        try
                        {
                            // Right receipts are mailed per sub-order, each carrying only the
                            // rights whose detail belongs to that sub-order. Sub-orders with no
                            // rights get no mail, and errors are logged.
                            if (rights.Count > 0 && Configuration.CommunicationRightReceiptEmailActive)
                            {
                                foreach (var so in salesOrder.SalesOrders)
                                {
                                    var subRights = rights.Where(r => r.SalesOrderDetail.SalesOrderID == so.SalesOrderID).ToList();
                                    if (subRights.Count > 0)
                                    {
                                        string emailFrom = "";
                                        string emailFromName = "";
                                        string emailTo = "";
                                        string emailCC = "";
                                        string emailBCC = "";
                                        string emailSubject = "";

                                        new CommunicationController().CreateRightReceiptEmail(so, subRights, user, PortalId, out emailFrom, out emailFromName, out emailTo, out emailCC, out emailBCC, out emailSubject);

                                        if (String.IsNullOrWhiteSpace(emailSubject))
                                        {
                                            DotNetNuke.Services.Mail.Mail.SendMail(emailFrom, emailFromName, emailTo, emailCC, emailBCC, "", "", "", "", "", "");
                                        }
                                        else
                                        {
                                            DotNetNuke.Services.Mail.Mail.SendMail(emailFrom, emailFromName, emailTo, emailCC, emailSubject, "", CheckoutStrings.GetString(1196), "", "", "", "");
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            DotNetNuke.Services.Exceptions.Exceptions.ProcessModuleLoadException(this, ex, false);
                        }


                        List<Voucher> Vouchers = new List<Voucher>();
                        VoucherController vController = new VoucherController();
                        VoucherHistoryController vhController = new VoucherHistoryController();
                        foreach (SalesOrderDetail sod in salesOrder.SalesOrderDetails)
                        {
                            ProductVariantController pvController = new ProductVariantController();
                            ProductVariant pv = pvController.GetProductVariant(sod.ProductVariantID);
                            // Each unit of a line whose variant has a voucher definition gets its
                            // own active voucher, for the definition's amount and assigned to the
                            // order's user.
                            if (pv.VoucherDefinitionID != null)
                            {
                                VoucherDefinitionController vdController = new VoucherDefinitionController();
                                VoucherDefinition vd = vdController.GetVoucherDefinition((int)pv.VoucherDefinitionID);
                                for (int i = 0; i < sod.Quantity; i++)
                                {
                                    Voucher voucher = new Voucher();
                                    voucher.VoucherDefinitionID = vd.VoucherDefinitionID;
                                    voucher.Amount = vd.Amount;
                                    voucher.Status = (int)VoucherStatusType.Active;
                                    voucher.AssignedUserID = (int)salesOrder.UserID;
                                    voucher.Deleted = false;
                                    voucher.AdminNotes = null;
                                    voucher.PortalID = PortalId;
                                    voucher.UpdateDate = DateTime.UtcNow;
                                    // The code is the first 16 characters of a new GUID in Base32,
                                    // upper-cased, and then encrypted before it is stored.
                                    voucher.Code = StringCrypt.Encrypt(StringConvert.ToBase32String(Guid.NewGuid().ToByteArray()).Substring(0, 16).ToUpper(), Configuration.DecryptedSecurityEncryptionKey);
                                    voucher.InitialAmount = vd.Amount;
                                    voucher.IssueDate = DateTime.UtcNow;
                                    voucher.CreateDate = DateTime.UtcNow;
                                    voucher.SalesOrderDetailID = sod.SalesOrderDetailID;

                                    vController.Insert(voucher);

                                    // The history row is written after the insert and takes its
                                    // VoucherID from the inserted voucher, with the full amount as
                                    // a promotion adjustment.
                                    VoucherHistory vh = new VoucherHistory();
                                    vh.AmountAdjustment = voucher.Amount;
                                    vh.CreateDate = DateTime.UtcNow;
                                    vh.HistoryDate = DateTime.UtcNow;
                                    vh.Operation = (int)VoucherOperationType.PromotionAdjustment;
                                    vh.UpdateDate = DateTime.UtcNow;
                                    vh.VoucherID = voucher.VoucherID;
                                    vh.SalesOrderID = salesOrder.SalesOrderID;
                                    vhController.Insert(vh);

                                    // Promotion is calculated per voucher after its history row
                                    // exists.
                                    vController.CalculateVoucherPromotion(voucher, PortalId, user, Request.UserHostAddress);

                                    Vouchers.Add(voucher);
                                }
                            }
                        }

                        try
                        {
                            // One voucher receipt mail covers every voucher of the order, sent
                            // only when that mail is on. Errors are logged.
                            if (Vouchers.Count > 0 && Configuration.CommunicationVoucherReceiptEmailActive)
                            {
                                string emailFrom = "";
                                string emailFromName = "";
                                string emailTo = "";
                                string emailCC = "";
                                string emailBCC = "";
                                string emailSubject = "";

                                new CommunicationController().CreateVoucherReceiptEmail(salesOrder, Vouchers, user, PortalId, out emailFrom, out emailFromName, out emailTo, out emailCC, out emailBCC, out emailSubject);

                                if (String.IsNullOrWhiteSpace(emailSubject))
                                {
                                    DotNetNuke.Services.Mail.Mail.SendMail(emailFrom, emailFromName, emailTo, emailCC, emailBCC, "", "", "", "", "", "");
                                }
                                else
                                {
                                    DotNetNuke.Services.Mail.Mail.SendMail(emailFrom, emailFromName, emailTo, emailCC, emailSubject, "", CheckoutStrings.GetString(1234), "", "", "", "");
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            DotNetNuke.Services.Exceptions.Exceptions.ProcessModuleLoadException(this, ex, false);
                        }
                    }

                    // Tax is committed only for a completed order, not for a captured payment
                    // alone.
                    if(salesOrder.Status == (int)SalesOrderStatusType.Complete)
                    {
                        TaxClassController tcController = new TaxClassController();
                        tcController.CommitTax(salesOrder, PortalId);
                    }

                    // The cart cookie, the payment session and the session wish list entry are
                    // cleared once processing has succeeded, whatever happens with the mails
                    // after.
                    CartController.Instance.DeleteCartCookie(PortalId);
                    CartController.Instance.ClearSalesPaymentSession(PortalId);
                    SessionStore.SetValue(Global.SessionKeys.WishListID + CheckoutStrings.GetString(1323) + PortalId, null);

                    try
                    {
                        // The customer mail depends on state: quotes get the quote mail, prepaid
                        // checkouts the receipt, and everything else the invoice, each only when
                        // its setting is on. An exception here is caught and ignored, so the
                        // confirmation step still runs.
                        if (salesOrder.Status == (int)SalesOrderStatusType.Quote)
                        {
                            if (Configuration.CommunicationSalesOrderQuoteEmailActive)
                            {
                                string emailFrom = "";
                                string emailFromName = "";
                                string emailTo = "";
                                string emailCC = "";
                                string emailBCC = "";
                                string emailSubject = "";

                                new CommunicationController().CreateSalesOrderQuoteEmail(salesOrder, salesPayments, user, PortalId, out emailFrom, out emailFromName, out emailTo, out emailCC, out emailBCC, out emailSubject);

                                if (String.IsNullOrWhiteSpace(emailSubject))
                                {
                                    DotNetNuke.Services.Mail.Mail.SendMail(emailFrom, emailFromName, emailTo, emailCC, emailBCC, "", "", "", "", "", "");
                                }
                                else
                                {
                                    DotNetNuke.Services.Mail.Mail.SendMail(emailFrom, emailFromName, emailTo, emailCC, emailSubject, "", CheckoutStrings.GetString(1276), "", "", "", "");
                                }
                            }
                        }
                        else if (SalesOrderMethodsRadioButtonList.SelectedValue == ((int)Global.SalesOrderMethodType.PaymentPrepaid).ToString())
                        {
                            if (Configuration.CommunicationSalesOrderReceiptEmailActive)
                            {
                                string emailFrom = "";
                                string emailFromName = "";
                                string emailTo = "";
                                string emailCC = "";
                                string emailBCC = "";
                                string emailSubject = "";

                                new CommunicationController().CreateSalesOrderReceiptEmail(salesOrder, salesPayments, user, PortalId, out emailFrom, out emailFromName, out emailTo, out emailCC, out emailBCC, out emailSubject);

                                if (String.IsNullOrWhiteSpace(emailSubject))
                                {
                                    DotNetNuke.Services.Mail.Mail.SendMail(emailFrom, emailFromName, emailTo, emailCC, emailBCC, "", "", "", "", "", "");
                                }
                                else
                                {
                                    DotNetNuke.Services.Mail.Mail.SendMail(emailFrom, emailFromName, emailTo, emailCC, emailSubject, "", CheckoutStrings.GetString(1303), "", "", "", "");
                                }
                            }
                        }
                        else
                        {
                            if (Configuration.CommunicationSalesOrderInvoiceEmailActive)
                            {
                                string emailFrom = "";
                                string emailFromName = "";
                                string emailTo = "";
                                string emailCC = "";
                                string emailBCC = "";
                                string emailSubject = "";

                                new CommunicationController().CreateSalesOrderInvoiceEmail(salesOrder, salesPayments, user, PortalId, out emailFrom, out emailFromName, out emailTo, out emailCC, out emailBCC, out emailSubject);

                                if (String.IsNullOrWhiteSpace(emailSubject))
                                {
                                    DotNetNuke.Services.Mail.Mail.SendMail(emailFrom, emailFromName, emailTo, emailCC, emailBCC, "", "", "", "", "", "");
                                }
                                else
                                {
                                    DotNetNuke.Services.Mail.Mail.SendMail(emailFrom, emailFromName, emailTo, emailCC, emailSubject, "", CheckoutStrings.GetString(1309), "", "", "", "");
                                }
                            }
                        }
                    }
                    catch
                    {
                    }

                    try
                    {
                        // The alert mail is separate from the customer mail, with its own setting
                        // and its errors logged.
                        if (Configuration.CommunicationSalesOrderAlertEmailActive)
                        {
                            string emailFrom = "";
                            string emailFromName = "";
                            string emailTo = "";
                            string emailCC = "";
                            string emailBCC = "";
                            string emailSubject = "";

                            new CommunicationController().CreateSalesOrderAlertEmail(salesOrder, salesPayments, user, PortalId, out emailFrom, out emailFromName, out emailTo, out emailCC, out emailBCC, out emailSubject);

                            if (String.IsNullOrWhiteSpace(emailSubject))
                            {
                                DotNetNuke.Services.Mail.Mail.SendMail(emailFrom, emailFromName, emailTo, emailCC, emailBCC, "", "", "", "", "", "");
                            }
                            else
                            {
                                DotNetNuke.Services.Mail.Mail.SendMail(emailFrom, emailFromName, emailTo, emailCC, emailSubject, "", CheckoutStrings.GetString(1315), "", "", "", "");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        DotNetNuke.Services.Exceptions.Exceptions.ProcessModuleLoadException(this, ex, false);
                    }

                    // The confirmation URL carries the order GUID and the session token.
                    var successScreenKeyValues = new string[] {
                                Global.QueryStringKeys.SalesOrderGUID + "=" + salesOrder.SalesOrderGUID,
                                Global.QueryStringKeys.TransactionToken + "=" + SessionStore.GetValue(Global.SessionKeys.TransactionToken + CheckoutStrings.GetString(1345) + PortalId)
                            };

                    // The target tab is the one holding the confirmation module definition,
                    // localized for the portal.
                    var returnUrl = DotNetNuke.Common.Globals.NavigateURL(Util.GetLocalizedTabID(new DotNetNuke.Entities.Modules.ModuleController().GetModuleByDefinition(PortalId, Global.ModuleDefinitionNames.Confirmation).TabID, PortalId), null, successScreenKeyValues);

                    // A pop-up checkout registers a startup script wrapped around returnUrl. A
                    // page checkout redirects without ending the response.
                    if (isPopUp)
                    {
                        Page.ClientScript.RegisterStartupScript(GetType(), CheckoutStrings.GetString(1351), CheckoutStrings.GetString(1357) + returnUrl + CheckoutStrings.GetString(1403), true);
                    }
                    else
                    {
                        Response.Redirect(returnUrl, false);
                    }
                }
                else
                {
                    if (salesPayment.PaymentGatewayResponseCode.Value == 1) // Gateway requires redirect  
                    {
                        // A redirect URL takes precedence over a form post. With neither, nothing
                        // more happens for code 1.
                        if (!String.IsNullOrEmpty(salesPayment.PaymentGatewayPaymentRedirectUrl))
                        {
                            Response.Redirect(salesPayment.PaymentGatewayPaymentRedirectUrl, false);
                            return;
                        }
                        else if (!String.IsNullOrEmpty(salesPayment.PaymentGatewayPaymentFormPost))
                        {
                            // A form post whose target matches a CheckoutStrings entry is
                            // rewritten by three replacements and wrapped into a script registered
                            // on the update panel.
                            if (salesPayment.PaymentGatewayPaymentTarget == CheckoutStrings.GetString(1411))
                            {
                                var script = CheckoutStrings.GetString(1429);
                                var script2 = salesPayment.PaymentGatewayPaymentFormPost.Replace(CheckoutStrings.GetString(1659), CheckoutStrings.GetString(1673)).Replace(CheckoutStrings.GetString(1719), CheckoutStrings.GetString(1725)).Replace(CheckoutStrings.GetString(1733), CheckoutStrings.GetString(1739));
                                script = script + CheckoutStrings.GetString(1747) + script2 + CheckoutStrings.GetString(1815);
                                ScriptManager.RegisterStartupScript(UpdatePanel1, UpdatePanel1.GetType(), CheckoutStrings.GetString(1913), script, true);
                            }
                            else 
                            {
                                // Any other target is posted into PaymentGatewayFrame. The target
                                // is added whether the form tag starts with action or method.
                                string script = CheckoutStrings.GetString(1963) + salesPayment.PaymentGatewayPaymentFormPost.Replace("<form action=", "<form target=\"PaymentGatewayFrame\" action=").Replace("<form method=", "<form target=\"PaymentGatewayFrame\" method=") + CheckoutStrings.GetString(2091);
                                Page.ClientScript.RegisterStartupScript(GetType(), CheckoutStrings.GetString(2191), script, true);
                            }
                            // Either form post returns here, leaving the browser to run the
                            // registered script.
                            return;
                        }

                    }
                    else if (salesPayment.PaymentGatewayResponseCode.Value == 100)
                    {
                        // Code 100 shows the localized declined message followed by the gateway's
                        // own message.
                        MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, DotNetNuke.Services.Localization.Localization.GetString(Global.LocalizedStrings.Message_PaymentDeclined, Global.FilePaths.LocalSharedResourceFile) + CheckoutStrings.GetString(2213) + salesPayment.PaymentGatewayResponseMessage, DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
                    }
                    else if (salesPayment.PaymentGatewayResponseCode.Value == 200 || salesPayment.PaymentGatewayResponseCode.Value == 300)
                    {
                        // Codes 200 and 300 show the generic processing error and log the gateway
                        // message as an exception. Other codes show nothing.
                        MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, DotNetNuke.Services.Localization.Localization.GetString(Global.LocalizedStrings.Message_SalesOrderProcessingError, Global.FilePaths.LocalSharedResourceFile), DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
                        DotNetNuke.Services.Exceptions.Exceptions.ProcessModuleLoadException(this, new Exception(salesPayment.PaymentGatewayResponseMessage), false);
                    }
                }
            }
            catch (Exception ex)
            {
                // Everything thrown above ends here, including an invalid card number or an
                // unparsable method: the customer sees the generic processing error and the
                // exception is logged.
                MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, DotNetNuke.Services.Localization.Localization.GetString(Global.LocalizedStrings.Message_SalesOrderProcessingError, Global.FilePaths.LocalSharedResourceFile), DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
                DotNetNuke.Services.Exceptions.Exceptions.ProcessModuleLoadException(this, ex, false);            
            }

        }
        
    }
}
