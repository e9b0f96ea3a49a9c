/*
 * Places the order submitted from the checkout page and carries it through to confirmation. On a
 * first submission it copies the billing fields into a saved-payment record kept in session and,
 * for online payment, builds a single local sales payment from the chosen method. It then checks
 * availability and validation, recalculates and saves the order, issues a new transaction token
 * and hands the order to quote, online-payment or purchase-order processing. On success it creates
 * recurring orders, moves uploaded files, scores fraud, runs place-order actions, grants rewards,
 * rights and vouchers, clears cart state, sends emails and redirects; otherwise it follows the
 * gateway's instruction or shows an error.
 */
namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard18
{
    using static Fenrotor.Business.Fenrotor.SolmeTec.Global;
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Data.Linq;
    using System.Linq.Expressions;
    using System.Text;
    using System.Transactions;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Xml.Linq;
    using Fenrotor.Business.Fenrotor.SolmeTec;
    using DotNetNuke.Common.Utilities;
    using DotNetNuke.Entities.Modules;
    using DotNetNuke.Services.Exceptions;
    using DotNetNuke.Services.Localization;
    using DotNetNuke.Services.Mail;
    using DotNetNuke.UI.Skins;
    using DotNetNuke.UI.Skins.Controls;
    using DotNetNuke.UI.Utilities;
    using Fenrotor.Text;
    using Fenrotor.Data.Dnn;
    using Fenrotor.Gateway;
    using Fenrotor.Security.Cryptography;
    using Fenrotor.Globalization;
    using Fenrotor.Business.Fenrotor.SolmeTec;
    using Fenrotor.Dnn.SolmeTec;
    using Fenrotor.Globalization;
    using DotNetNuke.Entities.Users;
    using System.Linq;

    public partial class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// When returnPostBack is false the payment data is rebuilt from the form controls and
        /// saved to session. When it is true that step is skipped, and the salesPayments list and
        /// the session user payment from the earlier submission are used as they stand. The flag
        /// also goes to the payment processor and decides how the final redirect is made.
        /// </summary>
        private void InitiateCheckout(bool returnPostBack)
        {
            // Any exception in the body ends in the catch at the bottom, which shows the general
            // processing-error message and logs the exception. This includes the ArgumentException
            // for an invalid card number.
            try
            {
                if (returnPostBack == false)
                {
                    // The purchase order number is only read from the text box on a form
                    // submission; a return postback keeps whatever the order already holds.
                    salesOrder.PurchaseOrderNumber = PurchaseOrderNumberTextBox.Text;

                    // The user payment mirrors the order's billing address. It is stored in
                    // session and later becomes the saved payment that a recurring order is tied
                    // to.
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

                    // Only the value "OnlinePayment" builds a sales payment. Any other selection
                    // is handled as an invoice in the else branch below.
                    if (SalesOrderMethodsRadioButtonList.SelectedValue == "OnlinePayment")
                    {
                        // Create new payment.
                        SalesPayment salesPayment = new SalesPayment();
                        // Each submission makes a new GUID. An earlier payment is not updated but
                        // replaced by the removal step further down.
                        salesPayment.SalesPaymentGUID = Guid.NewGuid();
                        salesPayment.PaymentDate = DateTime.UtcNow;
                        salesPayment.CreateDate = DateTime.UtcNow;
                        salesPayment.UpdateDate = DateTime.UtcNow;
                        // The Local origin marks this as the payment the checkout page itself
                        // creates. Both the replace step and the lookup after recalculation find
                        // the payment by this origin.
                        salesPayment.Origin = (int)SalesPaymentOriginType.Local;
                        // The amount is the order total before the recalculation further down,
                        // taken as it stands when the form is submitted.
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
                        // int.Parse throws a FormatException when no method is selected (an empty
                        // SelectedValue), and the outer catch then reports the processing error.
                        salesPayment.PaymentMethod = int.Parse(PaymentMethodRadioButtonList.SelectedValue);
                        // The gateway name is resolved from the method for this portal. It is
                        // later URL-encoded into the payment notification address.
                        salesPayment.PaymentGateway = SalesPaymentController.Instance.GetPaymentGatewayByPaymentMethod((PaymentMethodType)Enum.ToObject(typeof(PaymentMethodType), salesPayment.PaymentMethod), PortalId);

                        if (salesPayment.PaymentMethod == (int)PaymentMethodType.CreditCard)
                        {
                            // Spaces are stripped before checking, so "4111 1111 1111 1234" is
                            // validated as "4111111111111234".
                            if (Processor.ValidateCreditCardNumber(CreditCardNumberTextBox.Text.Replace(" ", "")) == false)
                            {
                                throw (new ArgumentException(Localization.GetString(Global.LocalizedStrings.Message_InvalidCreditCard, Global.FilePaths.LocalSharedResourceFile)));
                            }
                            else
                            {
                                // The card number, CVV and both expiry values are encrypted with
                                // the configured key. Only the hint below is kept in plain text.
                                salesPayment.CreditCardNumber = SymmetricStringCrypt.Encrypt(CreditCardNumberTextBox.Text.Replace(" ", ""), Configuration.DecryptedSecurityEncryptionKey);
                                // Removing all but the last four characters leaves the hint. For
                                // the stripped number "4111111111111234" (16 digits), Remove(0,
                                // 12) keeps "1234".
                                salesPayment.CreditCardHint = CreditCardNumberTextBox.Text.Replace(" ", "").Remove(0, CreditCardNumberTextBox.Text.Replace(" ", "").Length - 4);
                                salesPayment.CreditCardCvv = SymmetricStringCrypt.Encrypt(CreditCardVerificationNumberTextBox.Text, Configuration.DecryptedSecurityEncryptionKey);
                                salesPayment.CreditCardExpiryMonth = SymmetricStringCrypt.Encrypt(ExpirationMonthDropDownList.SelectedValue, Configuration.DecryptedSecurityEncryptionKey);
                                salesPayment.CreditCardExpiryYear = SymmetricStringCrypt.Encrypt(ExpirationYearDropDownList.SelectedValue, Configuration.DecryptedSecurityEncryptionKey);
                            }
                        }
                        else if (salesPayment.PaymentMethod == (int)PaymentMethodType.CreditCardToken)
                        {
                            // When no stored profile is selected, the profile and payment numbers
                            // stay unset on the payment.
                            if (PaymentProfileRadioButtonList.SelectedValue != "")
                            {
                                // The item value has the form "profile|payment": index 0 is the
                                // profile number and index 1 the payment number. A value without
                                // '|' would throw here and end in the outer catch.
                                string[] paymentParts = PaymentProfileRadioButtonList.SelectedValue.Split('|');
                                salesPayment.ProfileNumber = SymmetricStringCrypt.Encrypt(paymentParts[0], Configuration.DecryptedSecurityEncryptionKey);
                                salesPayment.PaymentNumber = SymmetricStringCrypt.Encrypt(paymentParts[1], Configuration.DecryptedSecurityEncryptionKey);
                                // The hint is the visible text of the selected item, not taken
                                // from the encrypted parts.
                                salesPayment.PaymentHint = PaymentProfileRadioButtonList.SelectedItem.Text;
                            }
                        }
                        else if (salesPayment.PaymentMethod == (int)PaymentMethodType.BankDraft)
                        {
                            // For a bank draft only the institution number is recorded, and it is
                            // not encrypted.
                            salesPayment.InstitutionNumber = InstitutionNumberDropDownList.SelectedValue;
                        }

                        // The user payment takes the same method and, below, the same
                        // already-encrypted values, so the saved payment and the sales payment
                        // hold identical ciphertext.
                        userPayment.PaymentMethod = salesPayment.PaymentMethod;

                        if (salesPayment.PaymentMethod == (int)PaymentMethodType.CreditCard)
                        {
                            userPayment.CreditCardNumber = salesPayment.CreditCardNumber;
                            userPayment.CreditCardHint = salesPayment.CreditCardHint;
                            userPayment.CreditCardExpiryMonth = salesPayment.CreditCardExpiryMonth;
                            userPayment.CreditCardExpiryYear = salesPayment.CreditCardExpiryYear;
                            userPayment.CreditCardCvv = salesPayment.CreditCardCvv;
                        }
                        else if (salesPayment.PaymentMethod == (int)PaymentMethodType.CreditCardToken)
                        {
                            userPayment.ProfileNumber = salesPayment.ProfileNumber;
                            userPayment.PaymentNumber = salesPayment.PaymentNumber;
                            userPayment.PaymentHint = salesPayment.PaymentHint;
                        }
                        else if (salesPayment.PaymentMethod == (int)PaymentMethodType.BankDraft)
                        {
                            userPayment.InstitutionNumber = salesPayment.InstitutionNumber;
                        }

                        // Remove the sales payment of the same origin.
                        SalesPayment sp = salesPayments.Where(_ => _.Origin == salesPayment.Origin).FirstOrDefault();
                        // This keeps at most one payment per origin. Submitting twice swaps the
                        // earlier local payment for the new one instead of charging both.
                        if (sp != null)
                        {
                            salesPayments.Remove(sp);
                        }

                        // Add new sales payment.
                        salesPayments.Add(salesPayment);
                        // The list is written back to session so it survives into later postbacks,
                        // including a return postback that skips this block.
                        CartController.Instance.SetSalesPaymentSession(PortalId, salesPayments);

                        // The session key is the user-payment key followed directly by the portal
                        // id. The recurring-order step reads the value back from this same key.
                        SessionStore.SetValue(Global.SessionKeys.UserPayment + PortalId, userPayment);
                    }
                    else
                    {
                        // On the invoice path the payment list is emptied and saved, so a local
                        // payment from an earlier online attempt does not remain on an invoiced
                        // order.
                        userPayment.PaymentMethod = (int)PaymentMethodType.Invoice;
                        SessionStore.SetValue(Global.SessionKeys.UserPayment + PortalId, userPayment);
                        salesPayments.Clear();
                        CartController.Instance.SetSalesPaymentSession(PortalId, salesPayments);
                        SessionStore.SetValue(Global.SessionKeys.UserPayment + PortalId, userPayment);
                    }
                }

                // IsAvailableForCheckout fills this result when the order can't be checked out;
                // the result is then used to look up a localized message.
                XElement result = null;
                if (salesOrderController.IsAvailableForCheckout(salesOrder, user, Request.UserHostAddress, PortalId, ref result) == false)
                {
                    // Verify whether the error has a corresponding localized message.
                    string value = Fenrotor.Data.Dnn.ContentLocale.GetValue(result);
                    // A message is only shown when the result maps to localized text. Otherwise
                    // the method returns with nothing displayed.
                    if (string.IsNullOrEmpty(value) == false)
                    {
                        MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, value, ModuleMessage.ModuleMessageType.RedError));
                    }
                    // The return comes before validation and processing, so an order that can't be
                    // checked out is neither recalculated nor saved here.
                    return;
                }

                // Validation runs on both paths, including return postbacks, against the user held
                // by this control.
                List<ValidationResult> results = salesOrderController.Validate(salesOrder, user, Request.UserHostAddress, PortalId);

                if (results.Count > 0)
                {
                    // The messages are joined with Global.Strings.NewLine and carry no control
                    // ids, unlike the page-load validation that prefixes each message with its
                    // control id.
                    MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, String.Join(Global.Strings.NewLine, results.Select(_ => _.Message).ToArray()), ModuleMessage.ModuleMessageType.RedError));
                }
                else
                {
                    // Totals are recalculated with the current payment list and the order is saved
                    // before any processing, so the processors receive the updated amounts.
                    CartController.Instance.CalculateAll(salesOrder, salesPayments, user, Request.UserHostAddress, PortalId);
                    salesOrderController.Update(salesOrder);

                    // This is null on the invoice path or when no local payment is in the list.
                    // The recurring step checks it for null before using it.
                    SalesPayment salesPayment = salesPayments.Where(_ => _.Origin == (int)SalesPaymentOriginType.Local).FirstOrDefault();

                    // This token is used to ensure the request arrives from a valid return location.
                    SessionStore.SetValue(Global.SessionKeys.TransactionToken + PortalId, Guid.NewGuid().ToString());

                    // result2 is true when the chosen processor reports that the order went
                    // through. The success branch below depends on it.
                    bool result2 = false;
                    // An order with a quoted product always goes to quote processing, whatever
                    // payment option the user selected.
                    if (salesOrder.HasQuotedProduct)
                    {
                        result2 = CartController.Instance.ProcessQuotedOrder(salesOrder, PortalId, this.Context);
                    }
                    else if (SalesOrderMethodsRadioButtonList.SelectedValue == "OnlinePayment")
                    {
                        // The return-post URL carries the sales order GUID and the new transaction
                        // token. The plain return URL built below carries only the GUID.
                        string[] returnPostParameters = new string[3] { Global.QueryStringKeys.PaymentReturnAction + Global.ExecutionActionNames.NotifyPaymentGateway, Global.QueryStringKeys.SalesOrderGUID + "=" + salesOrder.SalesOrderGUID.ToString(), Global.QueryStringKeys.TransactionToken + "=" + SessionStore.GetValue(Global.SessionKeys.TransactionToken + PortalId) };
                        // Combining Request.Url with the relative tab URL gives an absolute URL
                        // that uses the current request's scheme and host.
                        string returnPostUrl = new Uri(Request.Url, DotNetNuke.Common.Globals.NavigateURL(PortalSettings.ActiveTab.TabID, String.Empty, returnPostParameters)).ToString();

                        string[] returnParameters = new string[2] { Global.QueryStringKeys.PaymentReturnAction + Global.ExecutionActionNames.NotifyPaymentGateway, Global.QueryStringKeys.SalesOrderGUID + "=" + salesOrder.SalesOrderGUID.ToString() };
                        string returnUrl = new Uri(Request.Url, DotNetNuke.Common.Globals.NavigateURL(PortalSettings.ActiveTab.TabID, String.Empty, returnParameters)).ToString();

                        // The path is ApplicationPath, then the PortalID key and the portal
                        // number, then the PaymentGateway key and the URL-encoded gateway name.
                        // With no local payment there is no gateway, so null is passed.
                        string paymentNotificationUrl =
                            salesPayment != null ?
                            new Uri(Request.Url, Page.ResolveUrl(
                                Global.ApplicationPath + "/" +
                                Global.QueryStringKeys.PortalID + "/" + PortalId + "/" +
                                Global.QueryStringKeys.PaymentGateway + "/" + HttpUtility.UrlEncode(salesPayment.PaymentGateway))).ToString() :
                            null;

                        // The payment processor receives all three URLs, the full payment list and
                        // the returnPostBack flag.
                        result2 = CartController.Instance.ProcessCheckoutPayment(salesOrder, salesPayments, user, PortalId, returnPostUrl, returnUrl, paymentNotificationUrl, returnPostBack, this.Context);
                    }
                    else
                    {
                        // Any non-online, non-quoted checkout is processed as a purchase order.
                        result2 = CartController.Instance.ProcessPurchaseOrder(salesOrder, PortalId, this.Context);
                    }

                    if (result2)
                    {
                        // A recurring order is needed when a product has deferred required
                        // products or when any line is marked recurring.
                        bool createRecurringProfile = false;
                        RequiredProductController requiredProductController = new RequiredProductController();
                        foreach (SalesOrderDetail salesOrderDetail in salesOrder.SalesOrderDetails)
                        {
                            // A required product counts if it has a defer date or a defer interval
                            // above zero. The first match is enough, so the loop stops there.
                            if (requiredProductController.GetRequiredProductsByProductVariant(salesOrderDetail.ProductVariantID).Any(_ => (_.DeferDate.HasValue || _.DeferInterval > 0)))
                            {
                                createRecurringProfile = true;
                                break;
                            }
                        }

                        if (createRecurringProfile == true || salesOrder.SalesOrderDetails.Count(_ => _.IsRecurring) > 0)
                        {
                            UserPaymentController userPaymentController = new UserPaymentController();
                            // This is the user payment stored in session during the form
                            // submission, either an online or an invoice record.
                            UserPayment checkoutPayment = (UserPayment)SessionStore.GetValue(Global.SessionKeys.UserPayment + PortalId);
                            if (salesPayment != null)
                            {
                                if (salesPayment.PaymentMethod == (int)PaymentMethodType.CreditCard)
                                {
                                    // A gateway-side stored payment is only created for credit
                                    // cards, and only when token payments are enabled.
                                    if (Configuration.PaymentMethodsCreditCardTokenActive == true)
                                    {
                                        try
                                        {
                                            UserPaymentController.Instance.CreatePayment(checkoutPayment, PortalId);

                                            // Clear credit card information, so duplicate payment is not be added.
                                            checkoutPayment.CreditCardNumber = null;
                                            // After the gateway has stored the card, the raw card
                                            // fields are cleared and the gateway's payment number,
                                            // profile number and hint are copied in. The saved
                                            // payment then refers to the gateway's copy instead of
                                            // holding the card itself.
                                            checkoutPayment.CreditCardExpiryMonth = null;
                                            checkoutPayment.CreditCardExpiryYear = null;
                                            checkoutPayment.CreditCardHint = null;
                                            checkoutPayment.CreditCardCvv = null;

                                            checkoutPayment.PaymentNumber = checkoutPayment.PaymentGatewayPaymentNumber;
                                            checkoutPayment.ProfileNumber = checkoutPayment.PaymentGatewayProfileNumber;
                                            checkoutPayment.PaymentHint = checkoutPayment.PaymentGatewayPaymentHint;
                                        }
                                        catch (Exception exception)
                                        {
                                            // When creating the gateway payment fails, the error
                                            // is logged and the step carries on with the card
                                            // fields still set.
                                            Exceptions.ProcessModuleLoadException(this, exception, false);
                                        }
                                    }
                                }
                                else if (salesPayment.PaymentMethod == (int)PaymentMethodType.MerchantAccount)
                                {
                                    // For a merchant account the saved payment takes the payment
                                    // number returned by the gateway on the sales payment.
                                    checkoutPayment.PaymentNumber = salesPayment.PaymentGatewayPaymentNumber;
                                }
                            }

                            // An existing saved payment that matches is reused, so checking out
                            // again with the same payment details does not insert a duplicate.
                            UserPayment matchingPayment = userPaymentController.FindMatchingUserPayment(checkoutPayment);
                            if (matchingPayment == null)
                            {
                                // The CVV is only kept on a new saved payment when the
                                // configuration allows it; otherwise it is set to null before the
                                // insert.
                                if (Configuration.SecurityStoreCreditCardVerification == false)
                                {
                                    checkoutPayment.CreditCardCvv = null;
                                }

                                userPaymentController.Insert(checkoutPayment);
                            }
                            else
                            {
                                checkoutPayment = matchingPayment;
                            }

                            RecurringSalesOrderController recurringSalesOrderController = new RecurringSalesOrderController();
                            // The recurring order is linked either to the newly inserted saved
                            // payment or to the matching one found above.
                            recurringSalesOrderController.CreateRecurringSalesOrder(salesOrder, checkoutPayment, PortalId);
                        }

                        // Uploaded files are staged under Temp/<portal id>/ in the module folder,
                        // for example Temp/0/ for portal 0.
                        string tempFilesPath = Request.MapPath(Global.FilePaths.ModuleFolder + "Temp/" + PortalId + "/");

                        // The order-level form result is handled first, then the form result of
                        // each line in the loop below.
                        CartController.Instance.MovePostedFiles(tempFilesPath, salesOrder.DynamicFormResult);

                        foreach (SalesOrderDetail salesOrderDetail in salesOrder.SalesOrderDetails)
                        {
                            CartController.Instance.MovePostedFiles(tempFilesPath, salesOrderDetail.DynamicFormResult);
                        }
                        try
                        {
                            // Fraud scoring only runs when it is enabled and the session's user
                            // context is not the store context.
                            if (Configuration.RiskMethodsFraudActive == true && SessionStore.GetValue<string>(Global.SessionKeys.UserContext) != Global.UserContexts.Store)
                            {
                                RiskMethodController riskMethodController = new RiskMethodController();
                                riskMethodController.RegisterOrderCompletedEvent(salesOrder, salesPayments, PortalId);

                                // The score and the configured risk gateway are stored on the
                                // order and saved. Any failure is logged without stopping the
                                // order.
                                salesOrder.FraudScore = riskMethodController.GetFraudScore(salesOrder, salesPayments, PortalId);
                                salesOrder.FraudRiskGateway = Configuration.RiskMethodsFraudRiskGateway;

                                salesOrderController.Update(salesOrder);
                            }
                        }
                        catch (Exception exception)
                        {
                            Exceptions.ProcessModuleLoadException(this, exception, false);
                        }

                        // The payment list is reloaded from the database by order id, so the
                        // actions and emails below work from the payments stored for this order
                        // and not from the session list.
                        salesPayments = new Fenrotor.Business.Fenrotor.SolmeTec.SalesPaymentController().GetSalesPaymentsBySalesOrder(salesOrder.SalesOrderID).ToList();

                        // The place-order actions only run when the configuration turns them on.
                        if (Configuration.CheckoutRunPlaceOrderActionRule == true)
                        {
                            salesOrderController.PlaceOrderAction(salesOrder, salesPayments, user, Request.UserHostAddress, PortalId);

                            // Run each sales order detail product variants' place order action.
                            ProductVariantController productVariantController = new ProductVariantController();
                            foreach (SalesOrderDetail salesOrderDetail in salesOrder.SalesOrderDetails)
                            {
                                ProductVariant productVariant = productVariantController.GetProductVariant(salesOrderDetail.ProductVariantID);

                                // The variant's action runs once per unit ordered: a line with
                                // quantity 3 triggers three calls.
                                for (int i = 0; i < salesOrderDetail.Quantity; i++)
                                {
                                    productVariantController.PlaceOrderAction(salesOrderDetail, salesOrder, salesPayments, productVariant, user, Request.UserHostAddress, PortalId);
                                }
                            }

                            // Cached user data for the order's portal and the current username is
                            // cleared, so it is read again on next use.
                            DataCache.ClearUserCache(salesOrder.PortalID, UserInfo.Username);
                        }

                        // Check whether rewards points were just obtained because of the sales payment.
                        if (Configuration.RewardsPointActive && Configuration.RewardsPointRewardOrderActive && Configuration.RewardsPointRewardOrderDelay == 0)
                        {
                            // Points are only awarded immediately when no delay is configured and
                            // the order is closed or paid.
                            if (salesOrder.Status == (int)SalesOrderStatusType.Closed || salesOrder.SalesPaymentStatus == (int)SalesPaymentStatusType.Paid)
                            {
                                rewardsPointController.RewardPoints(salesOrder, PortalId);
                            }
                        }

                        // Assign Rights.
                        if (salesOrder.Status == (int)SalesOrderStatusType.Closed || salesOrder.SalesPaymentStatus == (int)SalesPaymentStatusType.Paid)
                        {
                            // Rights and vouchers are only issued for orders that are closed or
                            // paid.
                            List<Right> rights = new List<Right>();
                            List<Right> assignedRights = new List<Right>();
                            RightController rightController = new RightController();

                            foreach (SalesOrderDetail salesOrderDetail in salesOrder.SalesOrderDetails)
                            {
                                ProductVariant productVariant = new ProductVariantController().GetProductVariant(salesOrderDetail.ProductVariantID);
                                if (productVariant.RightDefinitionID.HasValue == true)
                                {
                                    // The oldest unassigned rights (by CreateDate) are taken
                                    // first, up to the line's quantity.
                                    rights = rightController.GetUnassignedRights(productVariant.RightDefinitionID.Value).OrderBy(_ => _.CreateDate).Take(salesOrderDetail.Quantity).ToList();
                                    // Assignment is all or nothing for each line. With quantity 3
                                    // and only 2 free rights, none are assigned and the shortage
                                    // is logged as an error.
                                    if (rights.Count < salesOrderDetail.Quantity)
                                    {
                                        Exceptions.ProcessModuleLoadException(this, new InvalidOperationException(Localization.GetString(Global.LocalizedStrings.Message_NoAvailableRights, Global.FilePaths.LocalSharedResourceFile)), false);
                                    }
                                    else
                                    {
                                        for (int i = 0; i < salesOrderDetail.Quantity; i++)
                                        {
                                            // Each right is bound to the order's user and to the
                                            // line that paid for it. UserID.Value throws when the
                                            // order has no user id.
                                            rights[i].AssignedUserID = salesOrder.UserID.Value;
                                            rights[i].IssueDate = DateTime.UtcNow;
                                            rights[i].UpdateDate = DateTime.UtcNow;
                                            rights[i].SalesOrderDetailID = salesOrderDetail.SalesOrderDetailID;

                                            rightController.Update(rights[i]);
                                        }

                                        // Rights are collected across all lines so the receipt
                                        // email can send them together.
                                        assignedRights.AddRange(rights);
                                    }
                                }
                            }

                            try
                            {
                                if (assignedRights.Count > 0 && Configuration.CommunicationRightReceiptEmailActive)
                                {
                                    // One email is sent for each order in salesOrder.SalesOrders,
                                    // not one for the whole checkout.
                                    foreach (SalesOrder so in salesOrder.SalesOrders)
                                    {
                                        // A right with no loaded sales order detail matches every
                                        // order and is included in each email.
                                        List<Right> soRights = assignedRights.Where(_ => _.SalesOrderDetail == null || _.SalesOrderDetail.SalesOrderID == so.SalesOrderID).ToList();
                                        if (soRights.Count > 0)
                                        {
                                            string fromRightReceiptEmail = "";
                                            string subjectRightReceiptEmail = "";
                                            string bodyRightReceiptEmail = "";
                                            string toRightReceiptEmail = "";
                                            string toCcRightReceiptEmail = "";
                                            string toBccRightReceiptEmail = "";

                                            // The builder fills the six ref strings: sender,
                                            // subject, body, recipient, cc and bcc.
                                            new CommunicationController().CreateRightReceiptEmail(so, soRights, user, PortalId, ref fromRightReceiptEmail, ref subjectRightReceiptEmail, ref bodyRightReceiptEmail, ref toRightReceiptEmail, ref toCcRightReceiptEmail, ref toBccRightReceiptEmail);
                                            // When the bcc value is blank, the cc value is passed
                                            // in the fifth argument with no format. Otherwise the
                                            // bcc value takes that slot and the format is HTML.
                                            if (String.IsNullOrEmpty(toBccRightReceiptEmail.Trim()) == true)
                                            {
                                                Mail.SendMail(fromRightReceiptEmail, subjectRightReceiptEmail, bodyRightReceiptEmail, toRightReceiptEmail, toCcRightReceiptEmail, "", "", "", "", "", "");
                                            }
                                            else
                                            {
                                                Mail.SendMail(fromRightReceiptEmail, subjectRightReceiptEmail, bodyRightReceiptEmail, toRightReceiptEmail, toBccRightReceiptEmail, "", MailFormat.Html.ToString(), "", "", "", "");
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception exception)
                            {
                                Exceptions.ProcessModuleLoadException(this, exception, false);
                            }

                            // Assign Vouchers.
                            List<Voucher> vouchers = new List<Voucher>();
                            // Vouchers are created for variants that name a voucher definition,
                            // using the amount set in that definition.
                            VoucherController voucherController = new VoucherController();
                            VoucherHistoryController voucherHistoryController = new VoucherHistoryController();

                            foreach (SalesOrderDetail salesOrderDetail in salesOrder.SalesOrderDetails)
                            {
                                ProductVariant productVariant = new ProductVariantController().GetProductVariant(salesOrderDetail.ProductVariantID);
                                if (productVariant.VoucherDefinitionID.HasValue == true)
                                {
                                    VoucherDefinition voucherDefinition = new VoucherDefinitionController().GetVoucherDefinition(productVariant.VoucherDefinitionID.Value);

                                    // One voucher is made per unit, so a quantity of 2 issues two
                                    // separate vouchers with separate codes.
                                    for (int i = 0; i < salesOrderDetail.Quantity; i++)
                                    {
                                        Voucher voucher = new Voucher();

                                        voucher.VoucherDefinitionID = voucherDefinition.VoucherDefinitionID;
                                        voucher.Amount = voucherDefinition.Amount;
                                        voucher.Status = (int)VoucherStatusType.Assigned;
                                        voucher.AssignedUserID = salesOrder.UserID.Value;
                                        voucher.Deleted = false;
                                        voucher.AdminNotes = null;
                                        voucher.PortalID = PortalId;
                                        voucher.UpdateDate = DateTime.UtcNow;
                                        // The code is the first 16 characters of a new GUID in
                                        // base 32, uppercased and stored encrypted with the
                                        // configured key.
                                        voucher.Code = StringCrypt.Encrypt(StringConvert.ToBase32String(Guid.NewGuid().ToByteArray()).Substring(0, 16).ToUpper(), Configuration.DecryptedSecurityEncryptionKey);
                                        voucher.InitialAmount = voucherDefinition.Amount;
                                        voucher.IssueDate = DateTime.UtcNow;
                                        voucher.CreateDate = DateTime.UtcNow;
                                        voucher.SalesOrderDetailID = salesOrderDetail.SalesOrderDetailID;
                                        // The voucher is inserted before its history row, and the
                                        // history row then reads VoucherID from it.
                                        voucherController.Insert(voucher);

                                        VoucherHistory voucherHistory = new VoucherHistory();
                                        voucherHistory.AmountAdjustment = voucher.Amount;
                                        voucherHistory.CreateDate = DateTime.UtcNow;
                                        voucherHistory.HistoryDate = DateTime.UtcNow;
                                        voucherHistory.Operation = (int)VoucherHistoryOperationType.Issued;
                                        voucherHistory.UpdateDate = DateTime.UtcNow;
                                        voucherHistory.VoucherID = voucher.VoucherID;
                                        voucherHistory.SalesOrderID = salesOrder.SalesOrderID;
                                        // Each voucher gets an Issued history entry for its full
                                        // amount, linked to this order.
                                        voucherHistoryController.Insert(voucherHistory);

                                        // The promotion is calculated for each voucher after it
                                        // and its history row are stored.
                                        voucherController.CalculateVoucherPromotion(voucher, PortalId, user, Request.UserHostAddress);

                                        vouchers.Add(voucher);
                                    }
                                }
                            }

                            try
                            {
                                // Unlike rights, all vouchers go out together in a single email
                                // for the whole order.
                                if (vouchers.Count > 0 && Configuration.CommunicationVoucherReceiptEmailActive)
                                {
                                    string fromVoucherReceiptEmail = "";
                                    string subjectVoucherReceiptEmail = "";
                                    string bodyVoucherReceiptEmail = "";
                                    string toVoucherReceiptEmail = "";
                                    string toCcVoucherReceiptEmail = "";
                                    string toBccVoucherReceiptEmail = "";

                                    new CommunicationController().CreateVoucherReceiptEmail(salesOrder, vouchers, user, PortalId, ref fromVoucherReceiptEmail, ref subjectVoucherReceiptEmail, ref bodyVoucherReceiptEmail, ref toVoucherReceiptEmail, ref toCcVoucherReceiptEmail, ref toBccVoucherReceiptEmail);
                                    if (String.IsNullOrEmpty(toBccVoucherReceiptEmail.Trim()) == true)
                                    {
                                        Mail.SendMail(fromVoucherReceiptEmail, subjectVoucherReceiptEmail, bodyVoucherReceiptEmail, toVoucherReceiptEmail, toCcVoucherReceiptEmail, "", "", "", "", "", "");
                                    }
                                    else
                                    {
                                        Mail.SendMail(fromVoucherReceiptEmail, subjectVoucherReceiptEmail, bodyVoucherReceiptEmail, toVoucherReceiptEmail, toBccVoucherReceiptEmail, "", MailFormat.Html.ToString(), "", "", "", "");
                                    }
                                }
                            }
                            catch (Exception exception)
                            {
                                Exceptions.ProcessModuleLoadException(this, exception, false);
                            }
                        }

                        // Clear payment information from the client.
                        CartController.Instance.DeleteCartCookie(PortalId);
                        // The cart cookie, the payment session and the wish-list id are cleared
                        // only after the order succeeded.
                        CartController.Instance.ClearSalesPaymentSession(PortalId);
                        SessionStore.SetValue(Global.SessionKeys.WishListID + PortalId, null);

                        // Failures in this block are dropped without logging, unlike the blocks
                        // around it, which log them.
                        try
                        {
                            // The quote email is chosen by order status; otherwise the online
                            // option sends a receipt and anything else sends an invoice.
                            if (salesOrder.Status == (int)SalesOrderStatusType.Quoted)
                            {
                                if (Configuration.CommunicationSalesOrderQuoteEmailActive)
                                {
                                    string fromSalesOrderQuoteEmail = "";
                                    string subjectSalesOrderQuoteEmail = "";
                                    string bodySalesOrderQuoteEmail = "";
                                    string toSalesOrderQuoteEmail = "";
                                    string toCcSalesOrderQuoteEmail = "";
                                    string toBccSalesOrderQuoteEmail = "";

                                    new CommunicationController().CreateSalesOrderQuoteEmail(salesOrder, salesPayments, user, PortalId, ref fromSalesOrderQuoteEmail, ref subjectSalesOrderQuoteEmail, ref bodySalesOrderQuoteEmail, ref toSalesOrderQuoteEmail, ref toCcSalesOrderQuoteEmail, ref toBccSalesOrderQuoteEmail);
                                    if (String.IsNullOrEmpty(toBccSalesOrderQuoteEmail.Trim()) == true)
                                    {
                                        Mail.SendMail(fromSalesOrderQuoteEmail, subjectSalesOrderQuoteEmail, bodySalesOrderQuoteEmail, toSalesOrderQuoteEmail, toCcSalesOrderQuoteEmail, "", "", "", "", "", "");
                                    }
                                    else
                                    {
                                        Mail.SendMail(fromSalesOrderQuoteEmail, subjectSalesOrderQuoteEmail, bodySalesOrderQuoteEmail, toSalesOrderQuoteEmail, toBccSalesOrderQuoteEmail, "", MailFormat.Html.ToString(), "", "", "", "");
                                    }
                                }
                            }
                            else if (SalesOrderMethodsRadioButtonList.SelectedValue == "OnlinePayment")
                            {
                                if (Configuration.CommunicationSalesOrderReceiptEmailActive)
                                {
                                    string fromSalesOrderReceiptEmail = "";
                                    string subjectSalesOrderReceiptEmail = "";
                                    string bodySalesOrderReceiptEmail = "";
                                    string toSalesOrderReceiptEmail = "";
                                    string toSalesdcReceiptEmail = "";
                                    string toSalesbcReceiptEmail = "";

                                    new CommunicationController().CreateSalesOrderReceiptEmail(salesOrder, salesPayments, user, PortalId, ref fromSalesOrderReceiptEmail, ref subjectSalesOrderReceiptEmail, ref bodySalesOrderReceiptEmail, ref toSalesOrderReceiptEmail, ref toSalesdcReceiptEmail, ref toSalesbcReceiptEmail);
                                    if (String.IsNullOrEmpty(toSalesbcReceiptEmail.Trim()) == true)
                                    {
                                        Mail.SendMail(fromSalesOrderReceiptEmail, subjectSalesOrderReceiptEmail, bodySalesOrderReceiptEmail, toSalesOrderReceiptEmail, toSalesdcReceiptEmail, "", "", "", "", "", "");
                                    }
                                    else
                                    {
                                        Mail.SendMail(fromSalesOrderReceiptEmail, subjectSalesOrderReceiptEmail, bodySalesOrderReceiptEmail, toSalesOrderReceiptEmail, toSalesbcReceiptEmail, "", MailFormat.Html.ToString(), "", "", "", "");
                                    }
                                }
                            }
                            else
                            {
                                if (Configuration.CommunicationSalesOrderInvoiceEmailActive)
                                {
                                    string fromSalesOrderInvoiceEmail = "";
                                    string subjectSalesOrderInvoiceEmail = "";
                                    string bodySalesOrderInvoiceEmail = "";
                                    string toSalesOrderInvoiceEmail = "";
                                    string toSalesdcInvoiceEmail = "";
                                    string toSalesbcInvoiceEmail = "";

                                    new CommunicationController().CreateSalesOrderInvoiceEmail(salesOrder, salesPayments, user, PortalId, ref fromSalesOrderInvoiceEmail, ref subjectSalesOrderInvoiceEmail, ref bodySalesOrderInvoiceEmail, ref toSalesOrderInvoiceEmail, ref toSalesdcInvoiceEmail, ref toSalesbcInvoiceEmail);
                                    if (String.IsNullOrEmpty(toSalesbcInvoiceEmail.Trim()) == true)
                                    {
                                        Mail.SendMail(fromSalesOrderInvoiceEmail, subjectSalesOrderInvoiceEmail, bodySalesOrderInvoiceEmail, toSalesOrderInvoiceEmail, toSalesdcInvoiceEmail, "", "", "", "", "", "");
                                    }
                                    else
                                    {
                                        Mail.SendMail(fromSalesOrderInvoiceEmail, subjectSalesOrderInvoiceEmail, bodySalesOrderInvoiceEmail, toSalesOrderInvoiceEmail, toSalesbcInvoiceEmail, "", MailFormat.Html.ToString(), "", "", "", "");
                                    }
                                }
                            }
                        }
                        catch
                        {
                        }


                        // The alert email is independent of the payment method and is sent
                        // whenever it is enabled.
                        try
                        {
                            if (Configuration.CommunicationSalesOrderAlertEmailActive)
                            {
                                string fromSalesOrderAlertEmail = "";
                                string subjectSalesOrderAlertEmail = "";
                                string bodySalesOrderAlertEmail = "";
                                string toSalesOrderAlertEmail = "";
                                string toSalesdcAlertEmail = "";
                                string toSalesbcAlertEmail = "";

                                new CommunicationController().CreateSalesOrderAlertEmail(salesOrder, salesPayments, user, PortalId, ref fromSalesOrderAlertEmail, ref subjectSalesOrderAlertEmail, ref bodySalesOrderAlertEmail, ref toSalesOrderAlertEmail, ref toSalesdcAlertEmail, ref toSalesbcAlertEmail);
                                if (String.IsNullOrEmpty(toSalesbcAlertEmail.Trim()) == true)
                                {
                                    Mail.SendMail(fromSalesOrderAlertEmail, subjectSalesOrderAlertEmail, bodySalesOrderAlertEmail, toSalesOrderAlertEmail, toSalesdcAlertEmail, "", "", "", "", "", "");
                                }
                                else
                                {
                                    Mail.SendMail(fromSalesOrderAlertEmail, subjectSalesOrderAlertEmail, bodySalesOrderAlertEmail, toSalesOrderAlertEmail, toSalesbcAlertEmail, "", MailFormat.Html.ToString(), "", "", "", "");
                                }
                            }
                        }
                        catch (Exception exception)
                        {
                            Exceptions.ProcessModuleLoadException(this, exception, false);
                        }

                        // Redirect to confirmation page.
                        string[] parameters = new string[2] { Global.QueryStringKeys.SalesOrderGUID + "=" + salesOrder.SalesOrderGUID, Global.QueryStringKeys.TransactionToken + "=" + SessionStore.GetValue(Global.SessionKeys.TransactionToken + PortalId) };
                        // The confirmation tab is the tab of the portal's confirmation module,
                        // mapped to the current language. The URL carries the order GUID and the
                        // transaction token.
                        string url = DotNetNuke.Common.Globals.NavigateURL(Util.GetLocalizedTabID(new ModuleController().GetModuleByDefinition(PortalId, Global.ModuleDefinitionNames.Confirmation).TabID, PortalId), String.Empty, parameters);

                        if (returnPostBack)
                        {
                            // On a return postback the browser is sent on by a startup script that
                            // sets window.location.
                            Page.ClientScript.RegisterStartupScript(GetType(), "Redirect", "window.location='" + url + "';", true);
                        }
                        else
                        {
                            // Passing false does not end the response, so the rest of the page
                            // lifecycle still runs after the redirect is set.
                            Response.Redirect(url, false);
                        }
                    }
                    else
                    {
                        // A Continue code means the gateway needs the browser to go on to it,
                        // either by a redirect URL or by posting a form.
                        if (salesPayment.PaymentGatewayResponseCode.Value == (int)PaymentGatewayResponseCodeType.Continue)
                        {
                            // A redirect URL takes priority over a form post, and the method stops
                            // here.
                            if (!String.IsNullOrEmpty(salesPayment.PaymentGatewayPaymentRedirectUrl))
                            {
                                Response.Redirect(salesPayment.PaymentGatewayPaymentRedirectUrl, false);
                                return;
                            }
                            else if (!String.IsNullOrEmpty(salesPayment.PaymentGatewayPaymentFormPost))
                            {
                                // With the "Redirect" target, the gateway's value is used as the
                                // address for the top window.
                                if (salesPayment.PaymentGatewayPaymentTarget == "Redirect")
                                {
                                    string script = "window.top.location.href=\"";
                                    // Quotes are escaped and newlines written as \r\n so the value
                                    // fits in one script string. For example, a'b"c becomes
                                    // a\'b\"c.
                                    string value = salesPayment.PaymentGatewayPaymentFormPost.Replace("'", @"\'").Replace("\"", @"\""").Replace(Environment.NewLine, @"\r\n");
                                    script += value;
                                    script += "\";";

                                    // Registering through ScriptManager with UpdatePanel1 lets the
                                    // script run after an asynchronous postback of that panel.
                                    ScriptManager.RegisterStartupScript(UpdatePanel1, UpdatePanel1.GetType(), "RedirectScript", script, true);
                                }
                                else
                                {
                                    // For any other target, the gateway's form markup is placed in
                                    // a hidden div on the page.
                                    string script = @"<div id=""paymentProccessingWindow"" style=""display: none;"">";
                                    script += salesPayment.PaymentGatewayPaymentFormPost.Replace(Environment.NewLine, @"\r\n").Replace(Environment.CommandLine, @"\r\n");
                                    script += "</div>";

                                    // false is passed because the content is HTML markup, not a
                                    // script body, so no script tags are added around it.
                                    Page.ClientScript.RegisterStartupScript(GetType(), "PaymentForm", script, false);

                                    return;
                                }
                            }
                        }

                        // A declined payment shows the declined message followed by the gateway's
                        // own response text.
                        if (salesPayment.PaymentGatewayResponseCode == (int)PaymentGatewayResponseCodeType.Failed)
                        {
                            MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, Localization.GetString(Global.LocalizedStrings.Message_PaymentDeclined, Global.FilePaths.LocalSharedResourceFile) + " " + salesPayment.PaymentGatewayResponseMessage, ModuleMessage.ModuleMessageType.RedError));
                        }
                        else if (salesPayment.PaymentGatewayResponseCode == (int)PaymentGatewayResponseCodeType.Error || salesPayment.PaymentGatewayResponseCode == (int)PaymentGatewayResponseCodeType.Cancelled)
                        {
                            // An error or a cancellation shows the general processing message. The
                            // gateway's text is only logged, not shown.
                            MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, Localization.GetString(Global.LocalizedStrings.Message_SalesOrderProcessingError, Global.FilePaths.LocalSharedResourceFile), ModuleMessage.ModuleMessageType.RedError));
                            Exceptions.ProcessModuleLoadException(this, new Exception(salesPayment.PaymentGatewayResponseMessage), false);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // This is the catch for the whole method: the user sees the general
                // processing-error message and the exception is logged.
                MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, Localization.GetString(Global.LocalizedStrings.Message_SalesOrderProcessingError, Global.FilePaths.LocalSharedResourceFile), ModuleMessage.ModuleMessageType.RedError));
                Exceptions.ProcessModuleLoadException(this, exception, false);
            }
        }
    }
}
