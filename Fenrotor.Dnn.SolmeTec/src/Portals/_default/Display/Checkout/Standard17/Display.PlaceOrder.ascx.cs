/*
 * Places an order from the checkout page. When the order is not a wish list, it first copies the
 * form's billing and payment input into session-held payment objects. It then checks that the
 * order may be checked out and is valid, recalculates and saves it, and sends it down one of three
 * processing paths: quoted order, checkout payment or purchase order. On success it stores a
 * reusable user payment and a recurring order where needed, moves uploaded files, scores fraud,
 * runs place-order actions, issues rights and vouchers, sends emails, clears the cart and sends
 * the browser to the confirmation page. On failure it follows the gateway's redirect or form-post
 * reply, or shows an error. The page fields salesOrder, salesPayments and user are shared through
 * every step, as are session values whose keys end in "_" plus the portal ID.
 */
#region Using

using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Linq;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Framework;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.Skins;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;
using Fenrotor.Text;

#endregion

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard17
{
    public partial class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// Runs the whole place-order sequence for the current page request. wishList skips the
        /// payment capture block, is passed through to ProcessCheckoutPayment, and switches the
        /// final redirect from Response.Redirect to a client-side script.
        /// </summary>
        private void ProcessOrder(bool wishList)
        {
            // Any exception not handled by an inner try, such as a failed parse, an invalid card
            // or a failed save, ends here. It shows the generic processing error and is logged, so
            // the user never sees a raw exception.
            try
            {
                #region Pre-Validation

                // Payment details are captured from the form only for real orders. A wish-list
                // order goes on with whatever payment list and user payment the session already
                // holds.
                if (!wishList)
                {
                    // The purchase order number is copied on both payment paths, not only when the
                    // purchase order method is chosen.
                    salesOrder.PurchaseOrderNumber = PurchaseOrderNumberTextBox.Text;

                    // The user payment starts as a copy of the order's billing details. It is
                    // written to session below and read back after a successful order, where it
                    // may be saved as the payment for a recurring order.
                    var userPayment = new UserPayment();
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

                    // The value "0" is the one the later branch marks as Checkout. Any other value
                    // takes the else branch, which records payment method 7 and clears the payment
                    // list.
                    if (SalesOrderMethodsRadioButtonList.SelectedValue == "0")
                    {
                        SalesPayment salesPayment = new SalesPayment();
                        salesPayment.SalesPaymentGUID = Guid.NewGuid();
                        salesPayment.PaymentDate = DateTime.UtcNow;
                        salesPayment.CreateDate = DateTime.UtcNow;
                        salesPayment.UpdateDate = DateTime.UtcNow;
                        // Origin 1 is the key used to find this payment again, both when replacing
                        // an earlier one and when picking salesPaymentCC after calculation. Those
                        // lookups must use the same value.
                        salesPayment.Origin = 1;
                        // The amount is copied from the order total as it stands now, before
                        // CalculateAll runs further down.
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
                        // Int32.Parse throws a FormatException when no payment method is selected,
                        // because SelectedValue is then empty. The outer catch turns that into the
                        // generic processing error.
                        salesPayment.PaymentMethod = Int32.Parse(PaymentMethodRadioButtonList.SelectedValue);
                        // The numeric method is turned into a PaymentMethodType so the gateway
                        // configured for that method on this portal can be looked up. The gateway
                        // name is later URL-encoded into the notify URL.
                        salesPayment.PaymentGateway = SalesPaymentController.Instance.GetPaymentGatewayByPaymentMethod((PaymentMethodType)Enum.ToObject(typeof(PaymentMethodType), salesPayment.PaymentMethod), PortalId);

                        // Method 3 is the one that carries card data. Its number, CVV and expiry
                        // fields are filled and encrypted here.
                        if (salesPayment.PaymentMethod == 3)
                        {
                            // The number is checked with dashes removed. A failure throws an
                            // ArgumentException with a localized message, but the outer catch
                            // shows only the generic processing error.
                            if (!Gateway.Processor.ValidateCreditCardNumber(CreditCardNumberTextBox.Text.Replace("-", "")))
                            {
                                throw new ArgumentException(Localization.GetString("Message_InvalidCreditCard", GlobalResourceFile));
                            }
                            // Spaces are removed before the number is encrypted, with the same
                            // decrypted configuration key used for the CVV and both expiry fields.
                            salesPayment.CreditCardNumber = Security.Cryptography.SymmetricStringCrypt.Encrypt(CreditCardNumberTextBox.Text.Replace(" ", ""), Configuration.DecryptedSecurityEncryptionKey);
                            // Remove(0, length - 4) keeps only the last four characters as a plain
                            // hint. For example, "4111 1111 1111 1234" becomes 16 characters
                            // without spaces, Remove(0, 12) runs, and "1234" is left. Input
                            // shorter than four characters gives Remove a negative count, which
                            // throws.
                            salesPayment.CreditCardHint = CreditCardNumberTextBox.Text.Replace(" ", "").Remove(0, CreditCardNumberTextBox.Text.Replace(" ", "").Length - 4);
                            salesPayment.CreditCardCvv = Security.Cryptography.SymmetricStringCrypt.Encrypt(CreditCardVerificationNumberTextBox.Text, Configuration.DecryptedSecurityEncryptionKey);
                            salesPayment.CreditCardExpiryMonth = Security.Cryptography.SymmetricStringCrypt.Encrypt(ExpirationMonthDropDownList.SelectedValue, Configuration.DecryptedSecurityEncryptionKey);
                            salesPayment.CreditCardExpiryYear = Security.Cryptography.SymmetricStringCrypt.Encrypt(ExpirationYearDropDownList.SelectedValue, Configuration.DecryptedSecurityEncryptionKey);
                        }
                        else if (salesPayment.PaymentMethod == 11)
                        {
                            // Method 11 stores only the institution chosen in the dropdown and no
                            // card data.
                            salesPayment.InstitutionNumber = InstitutionNumberDropDownList.SelectedValue;
                        }

                        // The user payment mirrors the sales payment. For method 3 it receives the
                        // already encrypted card values plus the plain hint, so session never
                        // holds the raw number from this step.
                        userPayment.PaymentMethod = salesPayment.PaymentMethod;

                        if (salesPayment.PaymentMethod == 3)
                        {
                            userPayment.CreditCardNumber = salesPayment.CreditCardNumber;
                            userPayment.CreditCardHint = salesPayment.CreditCardHint;
                            userPayment.CreditCardExpiryMonth = salesPayment.CreditCardExpiryMonth;
                            userPayment.CreditCardExpiryYear = salesPayment.CreditCardExpiryYear;
                            userPayment.CreditCardCvv = salesPayment.CreditCardCvv;
                        }
                        else if (salesPayment.PaymentMethod == 11)
                        {
                            userPayment.InstitutionNumber = salesPayment.InstitutionNumber;
                        }

                        // Any earlier payment with the same origin is removed first, so submitting
                        // again replaces the Origin 1 entry instead of adding a second one.
                        // Payments with other origins stay in the list.
                        SalesPayment existingSalesPayment = salesPayments.Where(o => o.Origin == salesPayment.Origin).FirstOrDefault();
                        if (existingSalesPayment != null)
                        {
                            salesPayments.Remove(existingSalesPayment);
                        }

                       
                        salesPayments.Add(salesPayment);
                        // The updated list is written back to session through CartController so
                        // that later calculation and payment steps see the same entries.
                        CartController.Instance.SetSalesPaymentSession(PortalId, salesPayments);

                        // Session keys are the base key plus "_" and the portal ID. For example,
                        // portal 0 uses the base key followed by "_0", which keeps values for
                        // different portals apart in one session.
                        SessionStore.SetValue(Global.SessionKeys.UserPayment + "_" + PortalId, userPayment);
                    }
                    else
                    {
                        userPayment.PaymentMethod = 7; // 7: Purchase Order

                        SessionStore.SetValue(Global.SessionKeys.UserPayment + "_" + PortalId, userPayment);

                        // Clearing the list leaves no Origin 1 payment, so salesPaymentCC below is
                        // null on the purchase order path.
                        salesPayments.Clear();
                        CartController.Instance.SetSalesPaymentSession(PortalId, salesPayments);

                        SessionStore.SetValue(Global.SessionKeys.UserPayment + "_" + PortalId, userPayment);
                    }

  
                }

                XElement accessMessage = null;
                // The availability check reports its reason through accessMessage, which is then
                // localized. The method returns even when the localized text is empty, so a
                // blocked order is never saved or processed and the user may see no message.
                if (!salesOrderController.IsAvailableForCheckout(salesOrder, user, Request.UserHostAddress, PortalId, ref accessMessage))
                {
                    var rule = ContentLocale.GetValue(accessMessage);
                    if (!string.IsNullOrEmpty(rule))
                    {
                        MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, rule, DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
                    }
                    return;
                }

                // Every validation message is shown in one red message joined with "; ". For
                // example, two results "A" and "B" display as "A; B". Nothing is saved when any
                // result exists.
                List<ValidationResult> results = salesOrderController.Validate(salesOrder, user, Request.UserHostAddress, PortalId);
                if (results.Count > 0)
                {
                    MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, string.Join("; ", results.Select(v => v.Message).ToArray()), DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
                    return;
                }

                #endregion

                // Totals are recalculated with the current payment list and saved before any
                // payment processing, so the processors and later steps work on the stored order.
                CartController.Instance.CalculateAll(salesOrder, salesPayments, user, Request.UserHostAddress, PortalId);
                salesOrderController.Update(salesOrder);

                // salesPaymentCC is the Origin 1 payment, or null when the list has none. That
                // happens on the purchase order path and can happen for a wish list whose session
                // held no payment.
                SalesPayment salesPaymentCC = salesPayments.Where(o => o.Origin == 1).FirstOrDefault();
                // A fresh transaction token is stored on each attempt. The accept URL and the
                // confirmation URL both read it back from session, so those two links carry the
                // same token.
                SessionStore.SetValue(Global.SessionKeys.TransactionToken + "_" + PortalId, Guid.NewGuid().ToString());
                
                bool succeeded = false;
                // An order with a quoted product always takes the quote path, whichever method the
                // radio list shows.
                if (salesOrder.HasQuotedProduct)
                {
                    succeeded = CartController.Instance.ProcessQuotedOrder(salesOrder, PortalId, this.Context);
                }
                else if (SalesOrderMethodsRadioButtonList.SelectedValue == "0") // Checkout
                {
                    // The accept URL carries the order GUID and the transaction token. The decline
                    // URL below carries only the GUID.
                    string[] args1 = new[]
                                                                      {
                                                                          Global.QueryStringKeys.PaymentReturnAction + "=accept",
                                                                          Global.QueryStringKeys.SalesOrderGUID+"="+salesOrder.SalesOrderGUID,
                                                                          Global.QueryStringKeys.TransactionToken+"="+SessionStore.GetValue(Global.SessionKeys.TransactionToken + "_" + PortalId)
                                                                      };
                    // Combining Request.Url with the relative NavigateURL result gives an absolute
                    // URL on the current host and scheme, which the payment processor can send the
                    // browser back to.
                    string paymentAcceptUrl = new Uri(Request.Url, DotNetNuke.Common.Globals.NavigateURL(PortalSettings.ActiveTab.TabID, null, args1)).ToString();
                    string[] args2 = new[]
                                                                      {
                                                                          Global.QueryStringKeys.PaymentReturnAction + "=decline",
                                                                          Global.QueryStringKeys.SalesOrderGUID+"="+salesOrder.SalesOrderGUID
                                                                      };
                    string paymentDeclineUrl = new Uri(Request.Url, DotNetNuke.Common.Globals.NavigateURL(PortalSettings.ActiveTab.TabID, null, args2)).ToString();
                    // A notify URL is built only when there is an Origin 1 payment. It points to
                    // the module's payment notify loader and passes the portal ID and the
                    // URL-encoded gateway name in the query string.
                    string paymentNotifyUrl = (salesPaymentCC == null) ? null : new Uri(Request.Url, Page.ResolveUrl ("~/DesktopModules/" + Global.ModuleFriendlyName + Global.FilePaths.PaymentNotifyLoader + "?" + Global.QueryStringKeys.PortalID + "=" + PortalId + "&" + Global.QueryStringKeys.PaymentGateway + "=" + HttpUtility.UrlEncode(salesPaymentCC.PaymentGateway))).ToString();
                    succeeded = CartController.Instance.ProcessCheckoutPayment(salesOrder, salesPayments, user, PortalId, paymentAcceptUrl, paymentDeclineUrl, paymentNotifyUrl, wishList, this.Context);
                }
                else
                {
                    succeeded = CartController.Instance.ProcessPurchaseOrder(salesOrder, PortalId, this.Context);
                }

                // Every step below runs only after the chosen processor reports success. On
                // failure the gateway reply in salesPaymentCC decides what the user sees.
                if (succeeded)
                {
                    var requiredProductController = new RequiredProductController();

                    #region Check Required Products

                    // A recurring order is also needed when any line's variant has a deferred
                    // required product, meaning one with a defer date or a defer interval above
                    // zero. The loop stops at the first such line.
                    var canCreateSubscription = false;
                    foreach (var salesOrderDetail in salesOrder.SalesOrderDetails)
                    {
                        var defferedRequiredProducts =
                            requiredProductController.GetRequiredProductsByProductVariant(
                                salesOrderDetail.ProductVariantID).Where(
                                    d => d.DeferDate.HasValue || d.DeferInterval > 0);

                        if(defferedRequiredProducts.Any())
                        {
                            canCreateSubscription = true;
                            break;
                        }
                    }

                    // A user payment and a recurring order are created when a deferred required
                    // product was found or when at least one line is recurring.
                    if (canCreateSubscription || salesOrder.SalesOrderDetails.Count(o => o.IsRecurring) > 0)
                    {
                        var userPaymentController = new UserPaymentController();
                        // The user payment is read back from session, where the capture block
                        // stored it. For a wish-list order it is whatever an earlier request left
                        // there.
                        var userPayment = (UserPayment)SessionStore.GetValue(Global.SessionKeys.UserPayment + "_" + PortalId);

                        if (salesPaymentCC != null)
                        {
                            if (salesPaymentCC.PaymentMethod == 3)
                            {
                                // With card tokens active, the card is registered with the
                                // gateway. Its encrypted fields are then cleared and replaced by
                                // the gateway's payment number, profile number and hint. If
                                // registration throws, the error is logged and the user payment
                                // keeps its card fields.
                                if (Configuration.PaymentMethodsCreditCardTokenActive)
                                {
                                    try
                                    {
                                        UserPaymentController.Instance.CreatePayment(userPayment, PortalId);

                                        userPayment.CreditCardNumber = null;
                                        userPayment.CreditCardExpiryMonth = null;
                                        userPayment.CreditCardExpiryYear = null;
                                        userPayment.CreditCardHint = null;
                                        userPayment.CreditCardCvv = null;

                                        userPayment.PaymentNumber = userPayment.PaymentGatewayPaymentNumber;
                                        userPayment.ProfileNumber = userPayment.PaymentGatewayProfileNumber;
                                        userPayment.PaymentHint = userPayment.PaymentGatewayPaymentHint;
                                    }
                                    catch (Exception ex)
                                    {
                                        Exceptions.ProcessModuleLoadException(this, ex, false);
                                    }
                                }
                            }
                            else if (salesPaymentCC.PaymentMethod == 6)
                            {
                                // For method 6 the gateway payment number is taken from the
                                // processed sales payment, not from the user payment.
                                userPayment.PaymentNumber = salesPaymentCC.PaymentGatewayPaymentNumber;
                            }
                        }

                        // An existing stored payment that matches is reused, so the same details
                        // are not inserted twice.
                        var matchingUserPayment = userPaymentController.FindMatchingUserPayment(userPayment);

                        if (matchingUserPayment == null)
                        {
                            // The CVV is cleared before a new record is inserted unless the
                            // configuration allows storing it. A matched record is used as it is.
                            if (!Configuration.SecurityStoreCreditCardVerification)
                            {
                                userPayment.CreditCardCvv = null;
                            }

                            userPaymentController.Insert(userPayment);
                        }
                        else
                        {
                            userPayment = matchingUserPayment;
                        }


                        #region Create Recuring Sales Order

                        var rsoController = new RecurringSalesOrderController();
                        // The recurring order is tied to either the newly inserted user payment or
                        // the matched one.
                        rsoController.CreateRecurringSalesOrder(salesOrder, userPayment, PortalId);

                        #endregion
                    }

                    #endregion

                    // Uploaded files wait in the module folder's DocumentStore/{PortalId}/TEMP
                    // folder. For portal 3 the path ends in "/DocumentStore/3/TEMP".
                    string uploadsFilePath = Request.MapPath(Global.FilePaths.ModuleFolder) + "/DocumentStore/" + PortalId + "/TEMP";

                    // Files referenced by the order's own form result are moved first, then those
                    // referenced by each line's form result.
                    CartController.Instance.MovePostedFiles(uploadsFilePath, salesOrder.DynamicFormResult);
                    foreach (SalesOrderDetail salesOrderDetail in salesOrder.SalesOrderDetails)
                    {
                        CartController.Instance.MovePostedFiles(uploadsFilePath, salesOrderDetail.DynamicFormResult);
                    }

                    try
                    {
                        // Fraud scoring is skipped when the session user context is "EC". If it
                        // runs, the score and gateway name are saved with a second Update. Any
                        // error is logged without stopping the order.
                        if (Configuration.RiskMethodsFraudActive && SessionStore.GetValue<string>(Global.SessionKeys.UserContext) != "EC")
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

                    // Payments are reloaded from storage by order ID, so place-order actions and
                    // emails see the saved payments and not the session list.
                    salesPayments = new SalesPaymentController().GetSalesPaymentsBySalesOrder(salesOrder.SalesOrderID).ToList();
                    // The order-level action runs once, then the variant action runs once per unit
                    // ordered. For example, a line with quantity 3 triggers three calls for its
                    // variant. The user's cached data is cleared afterwards so the next request
                    // reloads it.
                    if (Configuration.CheckoutRunPlaceOrderActionRule)
                    {
                        salesOrderController.PlaceOrderAction(salesOrder, salesPayments, user, Request.UserHostAddress, PortalId);

                        var productVariantController = new ProductVariantController();
                        foreach (SalesOrderDetail salesOrderDetail in salesOrder.SalesOrderDetails)
                        {
                            ProductVariant productVariant = productVariantController.GetProductVariant(salesOrderDetail.ProductVariantID);
                            for (int i = 0; i < salesOrderDetail.Quantity; i++)
                            {
                                productVariantController.PlaceOrderAction(salesOrderDetail, salesOrder, salesPayments, productVariant, user, Request.UserHostAddress, PortalId);
                            }

                        }

                        DotNetNuke.Common.Utilities.DataCache.ClearUserCache(salesOrder.PortalID, UserInfo.Username);
                    }

                    // Points are awarded at once only when rewards, order rewards and a zero delay
                    // are all configured, and only when the order meets the same status test used
                    // for fulfilment below.
                    if (Configuration.RewardsPointActive && Configuration.RewardsPointRewardOrderActive && Configuration.RewardsPointRewardOrderDelay == 0)
                    {
                        if (salesOrder.Status == 4 || salesOrder.SalesPaymentStatus == 2)
                        {
                            rewardsPointController.RewardPoints(salesOrder, PortalId);
                        }
                    }

                    // Rights and vouchers are issued only for an order with status 4 or payment
                    // status 2.
                    if (salesOrder.Status == 4 || salesOrder.SalesPaymentStatus == 2)
                    {
                        List<Right> rights = new List<Right>();
                        List<Right> issuedRights = new List<Right>();

                      

                        var rightController = new RightController();
                        foreach (SalesOrderDetail salesOrderDetail in salesOrder.SalesOrderDetails)
                        {
                            var productVariant = new ProductVariantController().GetProductVariant(salesOrderDetail.ProductVariantID);
                            if (productVariant.RightDefinitionID != null)
                            {
                                // The oldest unassigned rights, ordered by CreateDate, are taken
                                // up to the line quantity. If fewer exist, an error is logged and
                                // that line gets none, while the other lines still get theirs.
                                rights =
                                    rightController.GetUnassignedRights(productVariant.RightDefinitionID.Value).OrderBy(
                                        r => r.CreateDate).Take(salesOrderDetail.Quantity).ToList();
                                if (rights.Count < salesOrderDetail.Quantity)
                                {
                                    Exceptions.ProcessModuleLoadException(this, new InvalidOperationException(Localization.GetString("Message_NotEnoughRights", GlobalResourceFile)), false);
                                }
                                else
                                {
                                    for (int i = 0; i < salesOrderDetail.Quantity; i++)
                                    {
                                        // UserID.Value requires the order to have a user ID. Each
                                        // assigned right is saved and collected for the receipt
                                        // email.
                                        rights[i].AssignedUserID = salesOrder.UserID.Value;
                                        rights[i].IssueDate = DateTime.UtcNow;
                                        rights[i].UpdateDate = DateTime.UtcNow;
                                        rights[i].SalesOrderDetailID = salesOrderDetail.SalesOrderDetailID;

                                        rightController.Update(rights[i]);
                                        issuedRights.Add(rights[i]);
                                    }
                                }
                            }
                        }

                        try
                        {
                            if (issuedRights.Count > 0 && Configuration.CommunicationRightReceiptEmailActive)
                            {
                                // Receipts are sent per sales order in salesOrder.SalesOrders.
                                // Each one lists only the issued rights whose base sales order has
                                // that order's ID.
                                foreach (SalesOrder so in salesOrder.SalesOrders)
                                {
                                    var rightsPerSalesOrder = issuedRights.Where(r => r.GetBaseSalesOrder().SalesOrderID == so.SalesOrderID).ToList();
                                    if (rightsPerSalesOrder.Count > 0)
                                    {
                                        string fromEmailAddress = "";
                                        string fromName = "";
                                        string replyToEmailAddress = "";
                                        string toEmailAddress = "";
                                        string subject = "";
                                        string body = "";
                                        new CommunicationController().CreateRightReceiptEmail(so, rightsPerSalesOrder, user, PortalId, ref fromEmailAddress, ref fromName, ref replyToEmailAddress, ref toEmailAddress, ref subject, ref body);
                                        // CreateRightReceiptEmail fills the address, subject and
                                        // body strings by reference. A blank body sends the
                                        // subject string in the fifth argument with no format;
                                        // otherwise the body is sent there along with the HTML
                                        // format name. The voucher, quote, receipt, invoice and
                                        // alert emails below use the same pattern.
                                        if (string.IsNullOrEmpty(body.Trim()))
                                        {
                                            DotNetNuke.Services.Mail.Mail.SendMail(fromEmailAddress, fromName, replyToEmailAddress, toEmailAddress, subject, "", "", "", "", "", "");
                                        }
                                        else
                                        {
                                            DotNetNuke.Services.Mail.Mail.SendMail(fromEmailAddress, fromName, replyToEmailAddress, toEmailAddress, body, "", DotNetNuke.Services.Mail.MailFormat.Html.ToString(), "", "", "", "");
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Exceptions.ProcessModuleLoadException(this, ex, false);
                        }

                        List<Voucher> vouchers = new List<Voucher>();

                        VoucherController voucherController = new VoucherController();
                        VoucherHistoryController voucherHistoryController = new VoucherHistoryController();
                        foreach (SalesOrderDetail salesOrderDetail in salesOrder.SalesOrderDetails)
                        {
                            var productVariant = new ProductVariantController().GetProductVariant(salesOrderDetail.ProductVariantID);
                            if (productVariant.VoucherDefinitionID != null)
                            {
                                // Each unit ordered of a variant with a voucher definition creates
                                // one voucher. Each voucher takes its amount and its starting
                                // amount from the definition.
                                var voucherDefinition = new VoucherDefinitionController().GetVoucherDefinition(productVariant.VoucherDefinitionID.Value);
                                for (int i = 0; i < salesOrderDetail.Quantity; i++)
                                {
                                    Voucher voucher = new Voucher();
                                    voucher.VoucherDefinitionID = voucherDefinition.VoucherDefinitionID;
                                    voucher.Amount = voucherDefinition.Amount;
                                    voucher.Status = 2;
                                    voucher.AssignedUserID = salesOrder.UserID.Value;
                                    voucher.Deleted = false;
                                    voucher.AdminNotes = null;
                                    voucher.PortalID = PortalId;
                                    voucher.UpdateDate = DateTime.UtcNow;
                                    // The voucher code is a new GUID's bytes written as base32,
                                    // cut to the first 16 characters and upper-cased, then
                                    // encrypted with the configuration key before it is stored.
                                    voucher.Code = Security.Cryptography.StringCrypt.Encrypt(StringConvert.ToBase32String(Guid.NewGuid().ToByteArray()).Substring(0, 16).ToUpper(), Configuration.DecryptedSecurityEncryptionKey);
                                    voucher.InitialAmount = voucherDefinition.Amount;
                                    voucher.IssueDate = DateTime.UtcNow;
                                    voucher.CreateDate = DateTime.UtcNow;
                                    voucher.SalesOrderDetailID = salesOrderDetail.SalesOrderDetailID;
                                    // The history row reads voucher.VoucherID, so it must be built
                                    // after this Insert.
                                    voucherController.Insert(voucher);

                                    VoucherHistory voucherHistory = new VoucherHistory();
                                    voucherHistory.AmountAdjustment = voucher.Amount;
                                    voucherHistory.CreateDate = DateTime.UtcNow;
                                    voucherHistory.HistoryDate = DateTime.UtcNow;
                                    voucherHistory.Operation = 3;
                                    voucherHistory.UpdateDate = DateTime.UtcNow;
                                    voucherHistory.VoucherID = voucher.VoucherID;
                                    voucherHistory.SalesOrderID = salesOrder.SalesOrderID;
                                    voucherHistoryController.Insert(voucherHistory);

                                    // The promotion calculation runs for each voucher after its
                                    // history row is saved.
                                    voucherController.CalculateVoucherPromotion(voucher, PortalId, user, Request.UserHostAddress);

                                    vouchers.Add(voucher);
                                }
                            }
                        }

                        try
                        {
                            // All vouchers of the order go into one receipt email. Any failure is
                            // logged.
                            if (vouchers.Count > 0 && Configuration.CommunicationVoucherReceiptEmailActive)
                            {
                                string fromEmailAddress = "";
                                string fromName = "";
                                string replyToEmailAddress = "";
                                string toEmailAddress = "";
                                string subject = "";
                                string body = "";
                                new CommunicationController().CreateVoucherReceiptEmail(salesOrder, vouchers, user, PortalId, ref fromEmailAddress, ref fromName, ref replyToEmailAddress, ref toEmailAddress, ref subject, ref body);
                                if (string.IsNullOrEmpty(body.Trim()))
                                {
                                    DotNetNuke.Services.Mail.Mail.SendMail(fromEmailAddress, fromName, replyToEmailAddress, toEmailAddress, subject, "", "", "", "", "", "");
                                }
                                else
                                {
                                    DotNetNuke.Services.Mail.Mail.SendMail(fromEmailAddress, fromName, replyToEmailAddress, toEmailAddress, body, "", DotNetNuke.Services.Mail.MailFormat.Html.ToString(), "", "", "", "");
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Exceptions.ProcessModuleLoadException(this, ex, false);
                        }
                    }

                    // The cart cookie, the payment session and the wish list ID are cleared on
                    // every successful order, whether or not rights or vouchers were issued.
                    CartController.Instance.DeleteCartCookie(PortalId);
                    CartController.Instance.ClearSalesPaymentSession(PortalId);
                    SessionStore.SetValue(Global.SessionKeys.WishListID + "_" + PortalId, null);

                    try
                    {
                        // An order with status 9 gets the quote email. Otherwise the Checkout
                        // method gets the receipt and any other method gets the invoice, each only
                        // when its setting is on. Exceptions from this block are discarded without
                        // logging.
                        if (salesOrder.Status == 9)
                        {
                            if (Configuration.CommunicationSalesOrderQuoteEmailActive)
                            {
                                string fromEmailAddress = "";
                                string fromName = "";
                                string replyToEmailAddress = "";
                                string toEmailAddress = "";
                                string subject = "";
                                string body = "";
                                new CommunicationController().CreateSalesOrderQuoteEmail(salesOrder, salesPayments, user, PortalId, ref fromEmailAddress, ref fromName, ref replyToEmailAddress, ref toEmailAddress, ref subject, ref body);
                                if (string.IsNullOrEmpty(body.Trim()))
                                {
                                    DotNetNuke.Services.Mail.Mail.SendMail(fromEmailAddress, fromName, replyToEmailAddress, toEmailAddress, subject, "", "", "", "", "", "");
                                }
                                else
                                {
                                    DotNetNuke.Services.Mail.Mail.SendMail(fromEmailAddress, fromName, replyToEmailAddress, toEmailAddress, body, "", DotNetNuke.Services.Mail.MailFormat.Html.ToString(), "", "", "", "");
                                }
                            }
                        }
                        else
                        {
                            if (SalesOrderMethodsRadioButtonList.SelectedValue == "0") // Checkout
                            {
                                if (Configuration.CommunicationSalesOrderReceiptEmailActive)
                                {
                                    string fromEmailAddress = "";
                                    string fromName = "";
                                    string replyToEmailAddress = "";
                                    string toEmailAddress = "";
                                    string subject = "";
                                    string body = "";
                                    new CommunicationController().CreateSalesOrderReceiptEmail(salesOrder, salesPayments, user, PortalId, ref fromEmailAddress, ref fromName, ref replyToEmailAddress, ref toEmailAddress, ref subject, ref body);
                                    if (string.IsNullOrEmpty(body.Trim()))
                                    {
                                        DotNetNuke.Services.Mail.Mail.SendMail(fromEmailAddress, fromName, replyToEmailAddress, toEmailAddress, subject, "", "", "", "", "", "");
                                    }
                                    else
                                    {
                                        DotNetNuke.Services.Mail.Mail.SendMail(fromEmailAddress, fromName, replyToEmailAddress, toEmailAddress, body, "", DotNetNuke.Services.Mail.MailFormat.Html.ToString(), "", "", "", "");
                                    }
                                }
                            }
                            else
                            {
                                if (Configuration.CommunicationSalesOrderInvoiceEmailActive)
                                {
                                    string fromEmailAddress = "";
                                    string fromName = "";
                                    string replyToEmailAddress = "";
                                    string toEmailAddress = "";
                                    string subject = "";
                                    string body = "";
                                    new CommunicationController().CreateSalesOrderInvoiceEmail(salesOrder, salesPayments, user, PortalId, ref fromEmailAddress, ref fromName, ref replyToEmailAddress, ref toEmailAddress, ref subject, ref body);
                                    if (string.IsNullOrEmpty(body.Trim()))
                                    {
                                        DotNetNuke.Services.Mail.Mail.SendMail(fromEmailAddress, fromName, replyToEmailAddress, toEmailAddress, subject, "", "", "", "", "", "");
                                    }
                                    else
                                    {
                                        DotNetNuke.Services.Mail.Mail.SendMail(fromEmailAddress, fromName, replyToEmailAddress, toEmailAddress, body, "", DotNetNuke.Services.Mail.MailFormat.Html.ToString(), "", "", "", "");
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {
                    }

                    try
                    {
                        // The alert email is sent separately from the customer email above, so a
                        // failure there does not prevent it.
                        if (Configuration.CommunicationSalesOrderAlertEmailActive)
                        {
                            string fromEmailAddress = "";
                            string fromName = "";
                            string replyToEmailAddress = "";
                            string toEmailAddress = "";
                            string subject = "";
                            string body = "";
                            new CommunicationController().CreateSalesOrderAlertEmail(salesOrder, salesPayments, user, PortalId, ref fromEmailAddress, ref fromName, ref replyToEmailAddress, ref toEmailAddress, ref subject, ref body);
                            if (string.IsNullOrEmpty(body.Trim()))
                            {
                                DotNetNuke.Services.Mail.Mail.SendMail(fromEmailAddress, fromName, replyToEmailAddress, toEmailAddress, subject, "", "", "", "", "", "");
                            }
                            else
                            {
                                DotNetNuke.Services.Mail.Mail.SendMail(fromEmailAddress, fromName, replyToEmailAddress, toEmailAddress, body, "", DotNetNuke.Services.Mail.MailFormat.Html.ToString(), "", "", "", "");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Exceptions.ProcessModuleLoadException(this, ex, false);
                    }

                    // The confirmation link carries the order GUID and the same transaction token
                    // that went into the accept URL.
                    string[] args = new[]
                                                                      {
                                                                          Global.QueryStringKeys.SalesOrderGUID+"="+salesOrder.SalesOrderGUID,
                                                                          Global.QueryStringKeys.TransactionToken+"="+SessionStore.GetValue(Global.SessionKeys.TransactionToken + "_" + PortalId)
                                                                      };
                    // The target is the tab holding the confirmation module, mapped to the
                    // localized tab for this portal.
                    string url = DotNetNuke.Common.Globals.NavigateURL(Util.GetLocalizedTabID(new ModuleController().GetModuleByDefinition(PortalId, Global.ModuleDefinitionNames.Confirmation).TabID, PortalId), null, args);

                    if (wishList)
                    {
                              // A wish-list order is sent on by a startup script that sets
                              // document.location.href, instead of by a server-side redirect.
                              Page.ClientScript.RegisterStartupScript(GetType(), "redirectjs", "document.location.href='" + url + "';", true);
                    }
                    else
                    {
                        // Passing false means the current response is not ended at this point, so
                        // the rest of the page lifecycle still runs.
                        Response.Redirect(url, false);
                    }
                }
                else
                {
                    // When processing did not succeed and the gateway response code is 1, a
                    // redirect URL is followed first. Otherwise a form post is rendered if one was
                    // returned.
                    if (salesPaymentCC.PaymentGatewayResponseCode.Value == 1)
                    {
                        if (!string.IsNullOrEmpty(salesPaymentCC.PaymentGatewayPaymentRedirectUrl))
                        {
                            Response.Redirect(salesPaymentCC.PaymentGatewayPaymentRedirectUrl, false);
                            return;
                        }
                        if (!string.IsNullOrEmpty(salesPaymentCC.PaymentGatewayPaymentFormPost))
                        {
                            if (salesPaymentCC.PaymentGatewayPaymentTarget == "_self")
                            {
                                // For the "_self" target, a script builds a POST form in the page
                                // and submits it. Single quotes in the gateway text are escaped as
                                // \x27 and form tags are stripped before it is put inside the
                                // script string.
                                var js = "var form = document.createElement('form');form.setAttribute('method', 'POST');form.setAttribute('action', '" + salesPaymentCC.PaymentGatewayPaymentFormPost.Replace("'", "\\x27").Replace("<form", "").Replace("</form>", "").Replace(" action=", " _action=") + "');document.body.appendChild(form);form.submit();";
                                // The script is registered through ScriptManager on UpdatePanel1
                                // with a random key, so it runs after a partial postback and never
                                // clashes with an earlier registration.
                                ScriptManager.RegisterStartupScript(UpdatePanel1, UpdatePanel1.GetType(), "form" + Guid.NewGuid().ToString().Replace("-", ""), js, true);
                            }
                            else
                            {
                                // For other targets, the gateway's form markup has its wrapper
                                // tags and submit button stripped and is rebuilt as a form behind
                                // a wait message. It is registered as raw markup, with
                                // addScriptTags set to false.
                                string formPost = "<div align='center'><br /><br />Please wait... One moment, your transaction is processing...<br />Do NOT hit the Refresh or Back button.</div><form action=\"" + salesPaymentCC.PaymentGatewayPaymentFormPost.Replace("<form action=\"", "").Replace("\" method=\"POST\">", "").Replace("<input type=\"submit\" value=\"Send\" />", "").Replace("</form>", "") + "\" method=\"post\" id=\"PaypalCheckout\" name=\"PaypalCheckout\">";
                                Page.ClientScript.RegisterStartupScript(GetType(), "PostForm", formPost, false);
                                return;
                            }
                        }
                    }

                    // Code 100 shows the localized declined message followed by the gateway's own
                    // message. Codes 200 and 300 show the generic error and log the gateway
                    // message. Any other code shows nothing.
                    if (salesPaymentCC.PaymentGatewayResponseCode == 100)
                    {
                        MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, Localization.GetString(Global.LocalizedStrings.Message_PaymentDeclined, Global.FilePaths.LocalSharedResourceFile) + "<br />" + salesPaymentCC.PaymentGatewayResponseMessage, DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
                    }
                    else if (salesPaymentCC.PaymentGatewayResponseCode == 200 || salesPaymentCC.PaymentGatewayResponseCode == 300)
                    {
                        MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, Localization.GetString(Global.LocalizedStrings.Message_SalesOrderProcessingError, Global.FilePaths.LocalSharedResourceFile), DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
                        Exceptions.ProcessModuleLoadException(this, new Exception(salesPaymentCC.PaymentGatewayResponseMessage), false);
                    }
                }
            }
            catch (Exception ex)
            {
                // This catch shows the same generic processing error used for codes 200 and 300
                // and logs the exception without rethrowing it.
                MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, Localization.GetString(Global.LocalizedStrings.Message_SalesOrderProcessingError, Global.FilePaths.LocalSharedResourceFile), DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
                Exceptions.ProcessModuleLoadException(this, ex, false);
            }
        }
    }
}
