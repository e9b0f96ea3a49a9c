/*
 * Handles the place-order action. Unless the call comes from the PayPal path, it first turns the
 * form into a UserPayment and, for the PlaceOrder method, into a SalesPayment that replaces any
 * pending payment of the same method in session. It then checks availability and validation,
 * recalculates and saves the order, and processes it as a quote, a gateway checkout payment or a
 * purchase order. On success it records reusable payment details for recurring items and moves
 * posted files. It also runs fraud scoring, place-order actions, rewards, rights and vouchers,
 * commits tax, clears cart state, sends emails and navigates to confirmation. On failure it
 * follows a pending gateway redirect or shows the decline or error message.
 */
using static Fenrotor.Business.Fenrotor.SolmeTec.Global;
using Fenrotor.Business.Fenrotor.SolmeTec;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Xml.XPath;
using System.Xml.Linq;
using Fenrotor.Data.Dnn;
using Fenrotor.Gateway;
using Fenrotor.Security.Cryptography;
using DotNetNuke;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Content;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Framework;
using DotNetNuke.Security.Roles;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using DotNetNuke.Services.Mail;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;
using Global = Fenrotor.Business.Fenrotor.SolmeTec.Global;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard22
{
    public partial class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// When isPayPal is true, no payment data is read from the form. The pending payments
        /// already in session are processed as they are, and the final navigation uses a script on
        /// the parent window instead of a server redirect.
        /// </summary>
        private void SalesOrderMethodsLinkButton_Click(bool isPayPal)
        {
            // Any exception not caught further in, including the card-number ArgumentException
            // below, ends in the generic processing-error message and is logged.
            try
            {
                if (!isPayPal)
                {
                    #region Payments

                    // The purchase order number is copied onto the order before either payment
                    // branch, so it is saved with the order later.
                    salesOrderSet.PurchaseOrderNumber = PurchaseOrderNumberTextBox.Text;

                    // A UserPayment is built from the order's billing fields on every non-PayPal
                    // click. Both branches store it in session under the same key, which is read
                    // back later when a recurring order needs a payment profile.
                    UserPayment userPayment = new UserPayment();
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

                    // PlaceOrder means paying through a payment method. Any other selection takes
                    // the else branch, which records NoMethod and later goes through
                    // ProcessPurchaseOrder.
                    if (SalesOrderMethodsRadioButtonList.SelectedValue == Global.SalesOrderMethods.PlaceOrder)
                    {
                        SalesPayment salesPayment = new SalesPayment();
                        salesPayment.SalesPaymentGUID = Guid.NewGuid();
                        salesPayment.PaymentDate = DateTime.UtcNow;
                        salesPayment.CreateDate = DateTime.UtcNow;
                        salesPayment.UpdateDate = DateTime.UtcNow;
                        salesPayment.Origin = 1; // Storefront
                        // The single payment built here always covers the full order total.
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
                        // Int32.Parse throws on an empty selection, which sends the request to the
                        // outer catch.
                        salesPayment.PaymentMethod = Int32.Parse(PaymentMethodRadioButtonList.SelectedValue);
                        // The gateway is looked up from the chosen method for this portal, and its
                        // name is used later to build the gateway URL.
                        salesPayment.PaymentGateway = SalesPaymentController.Instance.GetPaymentGatewayByPaymentMethod((PaymentMethodType)Enum.ToObject(typeof(PaymentMethodType), salesPayment.PaymentMethod), PortalId);

                        if (salesPayment.PaymentMethod == (Int32)PaymentMethodType.CreditCard)
                        {
                            // Spaces are removed before validation and before encryption, so "1234
                            // 5678" and "12345678" are treated alike.
                            if (!Processor.ValidateCreditCardNumber(CreditCardNumberTextBox.Text.Replace(" ", "")))
                            {
                                throw new ArgumentException("The credit card number that you supplied is not valid.");
                            }
                            else
                            {
                                // Number, CVV and expiry month and year are each encrypted with
                                // the configured key before they are stored on the payment.
                                salesPayment.CreditCardNumber = SymmetricStringCrypt.Encrypt(CreditCardNumberTextBox.Text.Replace(" ", ""), Configuration.DecryptedSecurityEncryptionKey);
                                // The hint keeps the last four digits: for a 16-digit number,
                                // Remove(0, 12) leaves positions 13 to 16, so "1234567890123456"
                                // gives "3456".
                                salesPayment.CreditCardHint = CreditCardNumberTextBox.Text.Replace(" ", "").Remove(0, CreditCardNumberTextBox.Text.Replace(" ", "").Length - 4);
                                salesPayment.CreditCardCvv = SymmetricStringCrypt.Encrypt(CreditCardVerificationNumberTextBox.Text, Configuration.DecryptedSecurityEncryptionKey);
                                salesPayment.CreditCardExpiryMonth = SymmetricStringCrypt.Encrypt(ExpirationMonthDropDownList.SelectedValue, Configuration.DecryptedSecurityEncryptionKey);
                                salesPayment.CreditCardExpiryYear = SymmetricStringCrypt.Encrypt(ExpirationYearDropDownList.SelectedValue, Configuration.DecryptedSecurityEncryptionKey);
                            }
                        }
                        else if (salesPayment.PaymentMethod == (Int32)PaymentMethodType.TokenExpress)
                        {
                            // With no saved profile selected, the payment carries no profile or
                            // payment numbers.
                            if (PaymentProfileRadioButtonList.SelectedValue != String.Empty)
                            {
                                // The selected value is expected as "profile|payment". The first
                                // part becomes the profile number and the second the payment
                                // number, both encrypted, and the visible item text is kept as the
                                // hint.
                                string[] profileNumberAndPaymentNumber = PaymentProfileRadioButtonList.SelectedValue.Split(new char[] { '|' });
                                salesPayment.ProfileNumber = SymmetricStringCrypt.Encrypt(profileNumberAndPaymentNumber[0], Configuration.DecryptedSecurityEncryptionKey);
                                salesPayment.PaymentNumber = SymmetricStringCrypt.Encrypt(profileNumberAndPaymentNumber[1], Configuration.DecryptedSecurityEncryptionKey);
                                salesPayment.PaymentHint = PaymentProfileRadioButtonList.SelectedItem.Text;
                            }
                        }
                        else if (salesPayment.PaymentMethod == (Int32)PaymentMethodType.POLIPayments)
                        {
                            salesPayment.InstitutionNumber = InstitutionNumberDropDownList.SelectedValue;
                        }

                        // The same encrypted fields are mirrored onto the UserPayment, so the
                        // session copy can be saved later as a reusable payment.
                        userPayment.PaymentMethod = salesPayment.PaymentMethod;
                        if (salesPayment.PaymentMethod == (Int32)PaymentMethodType.CreditCard)
                        {
                            userPayment.CreditCardNumber = salesPayment.CreditCardNumber;
                            userPayment.CreditCardHint = salesPayment.CreditCardHint;
                            userPayment.CreditCardExpiryMonth = salesPayment.CreditCardExpiryMonth;
                            userPayment.CreditCardExpiryYear = salesPayment.CreditCardExpiryYear;
                            userPayment.CreditCardCvv = salesPayment.CreditCardCvv;
                        }
                        else if (salesPayment.PaymentMethod == (Int32)PaymentMethodType.TokenExpress)
                        {
                            userPayment.ProfileNumber = salesPayment.ProfileNumber;
                            userPayment.PaymentNumber = salesPayment.PaymentNumber;
                            userPayment.PaymentHint = salesPayment.PaymentHint;
                        }
                        else if (salesPayment.PaymentMethod == (Int32)PaymentMethodType.POLIPayments)
                        {
                            userPayment.InstitutionNumber = salesPayment.InstitutionNumber;
                        }

                        // At most one pending payment is kept per method: a list holding an older
                        // CreditCard payment A becomes [B] when CreditCard payment B is submitted,
                        // and payments of other methods remain.
                        SalesPayment tempSalesPayment = salesPayments.Where(t => t.PaymentMethod == salesPayment.PaymentMethod).FirstOrDefault();
                        if (tempSalesPayment != null)
                        {
                            salesPayments.Remove(tempSalesPayment);
                        }
                        salesPayments.Add(salesPayment);

                        // The pending list is written back to session so later requests and the
                        // PayPal path see the same payments.
                        CartController.Instance.SetSalesPaymentSession(PortalId, salesPayments);

                        SessionStore.SetValue(Global.SessionKeys.UserPayment + "-UserPayment-PortalID" + PortalId, userPayment);
                    }
                    else
                    {
                        // Without a payment method, all pending payments are discarded and the
                        // stored UserPayment is marked NoMethod.
                        userPayment.PaymentMethod = (Int32)PaymentMethodType.NoMethod;
                        SessionStore.SetValue(Global.SessionKeys.UserPayment + "-UserPayment-PortalID" + PortalId, userPayment);
                        salesPayments.Clear();
                        CartController.Instance.SetSalesPaymentSession(PortalId, salesPayments);
                        SessionStore.SetValue(Global.SessionKeys.UserPayment + "-UserPayment-PortalID" + PortalId, userPayment);
                    }

                    #endregion
                }

                #region Process

                XElement availableForCheckoutMessageOut = null;

                // When the order is not available for checkout, the reason is read in the current
                // locale from the returned XML. If it is empty, nothing is shown and nothing is
                // processed.
                if (!salesOrderController.IsAvailableForCheckout(salesOrderSet, user, Request.UserHostAddress, PortalId, ref availableForCheckoutMessageOut))
                {
                    string messageText = ContentLocale.GetValue(availableForCheckoutMessageOut);

                    if (!String.IsNullOrEmpty(messageText))
                    {
                        MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, messageText, ModuleMessage.ModuleMessageType.RedError));
                    }
                }
                else
                {
                    // Validation runs only after availability passes, and every message is joined
                    // with "<br>" into one red message.
                    List<ValidationResult> validationResults = salesOrderController.Validate(salesOrderSet, user, Request.UserHostAddress, PortalId);

                    if (validationResults.Count > 0)
                    {
                        MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, string.Join("<br>", validationResults.Select(v => v.Message).ToArray()), ModuleMessage.ModuleMessageType.RedError));
                    }
                    else
                    {
                        // Totals are recalculated with the final pending payments and saved, so
                        // processing works on current amounts.
                        CartController.Instance.CalculateAll(salesOrderSet, salesPayments, user, Request.UserHostAddress, PortalId);
                        salesOrderController.Update(salesOrderSet.SalesOrder);

                        // Picks the first pending payment that goes through a gateway or token
                        // method. It is null on the purchase-order path, and it is used later for
                        // the gateway URL, recurring profile data and failure handling.
                        SalesPayment salesPayment = salesPayments.Where(t => t.PaymentMethod == (Int32)PaymentMethodType.TokenExpress || t.PaymentMethod == (Int32)PaymentMethodType.CreditCard || t.PaymentMethod == (Int32)PaymentMethodType.AppleStore || t.PaymentMethod == (Int32)PaymentMethodType.POLIPayments || t.PaymentMethod == (Int32)PaymentMethodType.POLITransactions || t.PaymentMethod == (Int32)PaymentMethodType.POLIRefunds || t.PaymentMethod == (Int32)PaymentMethodType.PayPal || t.PaymentMethod == (Int32)PaymentMethodType.TokenPayment).FirstOrDefault();
                        string tokenGUID = Global.SessionKeys.TransactionToken + "-TokenGUID-PortalID" + PortalId;
                        // Every attempt stores a fresh token under this key. The return URL below
                        // and the confirmation URL at the end read it back from the same key.
                        SessionStore.SetValue(tokenGUID, Guid.NewGuid().ToString());

                        bool processResult = false;

                        // A quoted product takes precedence over the chosen method, so quotes
                        // never go through payment processing.
                        if (salesOrderSet.HasQuotedProduct)
                        {
                            processResult = CartController.Instance.ProcessQuotedOrder(salesOrderSet, PortalId, Context);
                        }
                        else if (SalesOrderMethodsRadioButtonList.SelectedValue == Global.SalesOrderMethods.PlaceOrder)
                        {
                            // The gateway's return URL carries action "r", the order GUID and the
                            // token. The cancel URL below carries action "c" and no token. Both
                            // are resolved against the current request URL, so the gateway
                            // receives absolute addresses.
                            string[] redirectReturnQueryParams = new string[] { Global.QueryStringKeys.PaymentReturnAction + "=r", Global.QueryStringKeys.SalesOrderGUID + "=" + salesOrderSet.SalesOrder.SalesOrderGUID, Global.QueryStringKeys.TransactionToken + "=" + SessionStore.GetValue(Global.SessionKeys.TransactionToken + "-TokenGUID-PortalID" + PortalId) };
                            string redirectReturnUrl = new Uri(Request.Url, Globals.NavigateURL(PortalSettings.ActiveTab.TabID, string.Empty, redirectReturnQueryParams)).ToString();

                            string[] redirectCancelQueryParams = new string[] { Global.QueryStringKeys.PaymentReturnAction + "=c", Global.QueryStringKeys.SalesOrderGUID + "=" + salesOrderSet.SalesOrder.SalesOrderGUID };
                            string redirectCancelUrl = new Uri(Request.Url, Globals.NavigateURL(PortalSettings.ActiveTab.TabID, string.Empty, redirectCancelQueryParams)).ToString();

                            // The current URL is built only when a gateway payment exists, with
                            // the gateway name URL-encoded into the query.
                            string currentUrl = (salesPayment != null) ? new Uri(Request.Url, Page.ResolveUrl(Global.QueryStringKeys.PortalID + "=" + PortalId + "&" + Global.QueryStringKeys.PaymentGateway + "=" + HttpUtility.UrlEncode(salesPayment.PaymentGateway))).ToString() : null;

                            processResult = CartController.Instance.ProcessCheckoutPayment(salesOrderSet, salesPayments, user, PortalId, redirectReturnUrl, redirectCancelUrl, currentUrl, isPayPal, Context);
                        }
                        else
                        {
                            processResult = CartController.Instance.ProcessPurchaseOrder(salesOrderSet, PortalId, Context);
                        }

                        if (processResult)
                        {
                            // The scan stops at the first order line whose variant has a required
                            // product with a defer date or a positive defer interval.
                            bool containsPeriodicOrRecurring = false;
                            RequiredProductController requiredProductController = new RequiredProductController();
                            foreach (SalesOrderDetail salesOrderDetail in salesOrderSet.SalesOrderDetails)
                            {
                                var requiredProduct = requiredProductController.GetRequiredProductsByProductVariant(salesOrderDetail.ProductVariantID).Where(p => p.DeferDate != null || p.DeferInterval > 0);
                                if (requiredProduct.Any())
                                {
                                    containsPeriodicOrRecurring = true;
                                    break;
                                }
                            }

                            // Recurring setup needs the UserPayment stored in session by this or
                            // an earlier click.
                            if (containsPeriodicOrRecurring || salesOrderSet.HasRecurringProduct)
                            {
                                UserPaymentController userPaymentController = new UserPaymentController();
                                UserPayment matchingUserPayment = (UserPayment)SessionStore.GetValue(Global.SessionKeys.UserPayment + "-UserPayment-PortalID" + PortalId);
                                if (salesPayment != null)
                                {
                                    // For PayPal, the gateway's profile and payment numbers and
                                    // hint are copied from the processed sales payment.
                                    if (salesPayment.PaymentMethod == (Int32)PaymentMethodType.PayPal)
                                    {
                                        matchingUserPayment.ProfileNumber = salesPayment.PaymentGatewayProfileNumber;
                                        matchingUserPayment.PaymentNumber = salesPayment.PaymentGatewayPaymentNumber;
                                        matchingUserPayment.PaymentHint = salesPayment.PaymentGatewayPaymentHint;
                                    }
                                    else if (salesPayment.PaymentMethod == (Int32)PaymentMethodType.CreditCard)
                                    {
                                        // With card tokens active, the card is registered at the
                                        // gateway, and the raw card fields are then replaced by
                                        // the gateway's profile and payment numbers. If
                                        // registration throws, the error is logged and the card
                                        // fields stay as they were.
                                        if (Configuration.PaymentMethodsCreditCardTokenActive)
                                        {
                                            try
                                            {
                                                UserPaymentController.Instance.CreatePayment(matchingUserPayment, PortalId);

                                                matchingUserPayment.CreditCardNumber = null;
                                                matchingUserPayment.CreditCardExpiryMonth = null;
                                                matchingUserPayment.CreditCardExpiryYear = null;
                                                matchingUserPayment.CreditCardHint = null;
                                                matchingUserPayment.CreditCardCvv = null;
                                                matchingUserPayment.PaymentNumber = matchingUserPayment.PaymentGatewayPaymentNumber;
                                                matchingUserPayment.ProfileNumber = matchingUserPayment.PaymentGatewayProfileNumber;
                                                matchingUserPayment.PaymentHint = matchingUserPayment.PaymentGatewayPaymentHint;
                                            }
                                            catch (Exception ex)
                                            {
                                                Exceptions.ProcessModuleLoadException(this, ex, false);
                                            }
                                        }
                                    }
                                    else if (salesPayment.PaymentMethod == (Int32)PaymentMethodType.TokenPayment)
                                    {
                                        // A token payment needs only the gateway payment number
                                        // carried over.
                                        matchingUserPayment.PaymentNumber = salesPayment.PaymentGatewayPaymentNumber;
                                    }
                                }

                                // An existing matching user payment is reused instead of inserting
                                // a duplicate. A new one loses its CVV before insert unless the
                                // configuration keeps card verification values.
                                UserPayment userPayment = userPaymentController.FindMatchingUserPayment(matchingUserPayment);
                                if (userPayment == null)
                                {
                                    if (!Configuration.SecurityStoreCreditCardVerification)
                                    {
                                        matchingUserPayment.CreditCardCvv = null;
                                    }
                                    userPaymentController.Insert(matchingUserPayment);
                                }
                                else
                                {
                                    matchingUserPayment = userPayment;
                                }

                                RecurringSalesOrderController recurringSalesOrderController = new RecurringSalesOrderController();
                                // The recurring order is tied to whichever user payment was reused
                                // or inserted above.
                                recurringSalesOrderController.CreateRecurringSalesOrder(salesOrderSet, matchingUserPayment, PortalId);
                            }

                            #region Posted Files

                            // Posted files go into a folder for this portal under the module
                            // folder, first for the order-level form result and then for each
                            // line's form result.
                            string dynamicDataPath = Request.MapPath(Global.FilePaths.ModuleFolder) + "DynamicDataSalesOrderProcess//" + PortalId + "//";
                            CartController.Instance.MovePostedFiles(dynamicDataPath, salesOrderSet.DynamicFormResult);

                            foreach (SalesOrderDetail salesOrderDetail in salesOrderSet.SalesOrderDetails)
                            {
                                CartController.Instance.MovePostedFiles(dynamicDataPath, salesOrderDetail.DynamicFormResult);
                            }

                            #endregion

                            #region Fraud

                            try
                            {
                                // Fraud scoring is skipped when the session context is
                                // "FraudCheck". The score and the gateway are saved with a second
                                // Update, and any failure is logged without stopping the order.
                                if (Configuration.RiskMethodsFraudActive && SessionStore.GetValue<string>(Global.SessionKeys.UserContext) != "FraudCheck")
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

                            #endregion

                            // Need to Re-Fetch the payments.
                            salesPayments = new SalesPaymentController().GetSalesPaymentsBySalesOrder(salesOrderSet.SalesOrder.SalesOrderID).ToList();

                            // The order-level action runs once, then the variant action runs once
                            // per unit: a line with quantity 3 triggers three calls. The user
                            // cache is cleared afterwards, so later requests reload the user's
                            // data.
                            if (Configuration.CheckoutRunPlaceOrderActionRule)
                            {
                                salesOrderController.PlaceOrderAction(salesOrderSet, salesPayments, user, Request.UserHostAddress, PortalId);

                                ProductVariantController productVariantController = new ProductVariantController();
                                foreach (SalesOrderDetail salesOrderDetail in salesOrderSet.SalesOrderDetails)
                                {
                                    ProductVariant productVariant = productVariantController.GetProductVariant(salesOrderDetail.ProductVariantID);
                                    for (int i = 0; i < salesOrderDetail.Quantity; i++)
                                        productVariantController.PlaceOrderAction(salesOrderDetail, salesOrderDetail.SalesOrder, salesPayments, productVariant, user, Request.UserHostAddress, PortalId);
                                }
                                DataCache.ClearUserCache(salesOrderSet.PortalID, base.UserInfo.Username);
                            }

                            // Points are rewarded only when rewards and order rewards are active
                            // with no delay, and the order is shipped or paid.
                            if (Configuration.RewardsPointActive && Configuration.RewardsPointRewardOrderActive && Configuration.RewardsPointRewardOrderDelay == 0)
                            {
                                // Reward points
                                if (salesOrderSet.Status == (Int32)SalesOrderStatusType.Shipped || salesOrderSet.SalesPaymentStatus == (Int32)SalesPaymentStatusType.Paid)
                                    rewardsPointController.RewardPoints(salesOrderSet, PortalId);
                            }

                            // Assign Rights
                            if (salesOrderSet.Status == (Int32)SalesOrderStatusType.Shipped || salesOrderSet.SalesPaymentStatus == (Int32)SalesPaymentStatusType.Paid)
                            {
                                List<Right> rights = new List<Right>();
                                List<Right> assignedRights = new List<Right>();
                                RightController rightController = new RightController();
                                foreach (SalesOrderDetail salesOrderDetail in salesOrderSet.SalesOrderDetails)
                                {
                                    ProductVariant productVariant = new ProductVariantController().GetProductVariant(salesOrderDetail.ProductVariantID);
                                    if (productVariant.RightDefinitionID.HasValue)
                                    {
                                        // The oldest unassigned rights are taken first, up to the
                                        // line quantity. If fewer are available, for example 2 for
                                        // a quantity of 3, none are assigned for that line, an
                                        // InvalidOperationException is logged, and the loop moves
                                        // on.
                                        rights = rightController.GetUnassignedRights(productVariant.RightDefinitionID.Value).OrderBy(r => r.CreateDate).Take(salesOrderDetail.Quantity).ToList();
                                        if (rights.Count < salesOrderDetail.Quantity)
                                        {
                                            Exceptions.ProcessModuleLoadException(this, new InvalidOperationException("Unable to reserve sufficient rights to complete sales order."), false);
                                        }
                                        else
                                        {
                                            for (int i = 0; i < salesOrderDetail.Quantity; i++)
                                            {
                                                // Each right is bound to the order's user and to the
                                                // order line, and is saved individually.
                                                rights[i].AssignedUserID = salesOrderSet.UserID.Value;
                                                rights[i].IssueDate = DateTime.UtcNow;
                                                rights[i].UpdateDate = DateTime.UtcNow;
                                                rights[i].SalesOrderDetailID = salesOrderDetail.SalesOrderDetailID;
                                                rightController.Update(rights[i]);
                                            }

                                            assignedRights.AddRange(rights);
                                        }
                                    }
                                }

                                if (assignedRights.Count > 0)
                                {
                                    // Notification - Right Issued
                                    try
                                    {
                                        if (Configuration.CommunicationRightReceiptEmailActive)
                                        {
                                            // One email per sales order, containing only the
                                            // rights whose line belongs to that order.
                                            foreach (SalesOrder salesOrder in salesOrderSet.SalesOrders)
                                            {
                                                var tempRights = assignedRights.Where(r => r.SalesOrderDetail.SalesOrderID == salesOrder.SalesOrderID).ToList();

                                                if (tempRights.Count > 0)
                                                {
                                                    string from, to, bcc, subject, textBody, htmlBody;
                                                    new CommunicationController().CreateRightReceiptEmail(salesOrder, tempRights, user, PortalId, out from, out to, out bcc, out subject, out textBody, out htmlBody);
                                                    // A blank HTML body sends the text body with default
                                                    // format; otherwise the HTML body is sent as HTML.
                                                    // Every email block below follows the same rule.
                                                    if (String.IsNullOrEmpty(htmlBody.Trim()))
                                                    {
                                                        Mail.SendMail(from, to, bcc, subject, textBody, "", "", "", "", "", "");
                                                    }
                                                    else
                                                    {
                                                        Mail.SendMail(from, to, bcc, subject, htmlBody, "", MailFormat.Html.ToString(), "", "", "", "");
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

                                // Issue Voucher
                                List<Voucher> vouchers = new List<Voucher>();
                                VoucherController voucherController = new VoucherController();
                                VoucherHistoryController voucherHistoryController = new VoucherHistoryController();
                                foreach (SalesOrderDetail salesOrderDetail in salesOrderSet.SalesOrderDetails)
                                {
                                    ProductVariant productVariant = new ProductVariantController().GetProductVariant(salesOrderDetail.ProductVariantID);
                                    if (productVariant.VoucherDefinitionID.HasValue)
                                    {
                                        VoucherDefinition voucherDefinition = new VoucherDefinitionController().GetVoucherDefinition(productVariant.VoucherDefinitionID.Value);

                                        // One voucher is created per unit of quantity, with the
                                        // definition's amount as both the current and the initial
                                        // amount.
                                        for (int i = 0; i < salesOrderDetail.Quantity; i++)
                                        {
                                            Voucher voucher = new Voucher();
                                            voucher.VoucherDefinitionID = voucherDefinition.VoucherDefinitionID;
                                            voucher.Amount = voucherDefinition.Amount;
                                            voucher.Status = (Int32)VoucherStatusType.Active;
                                            voucher.AssignedUserID = salesOrderSet.UserID.Value;
                                            voucher.Deleted = false;
                                            voucher.AdminNotes = null;
                                            voucher.PortalID = PortalId;
                                            voucher.UpdateDate = DateTime.UtcNow;
                                            // The code is the Base32 form of a new GUID, cut to 16
                                            // characters, upper-cased and then encrypted with the
                                            // configured key.
                                            voucher.Code = StringCrypt.Encrypt(Fenrotor.Text.StringConvert.ToBase32String(Guid.NewGuid().ToByteArray()).Substring(0, 16).ToUpper(), Configuration.DecryptedSecurityEncryptionKey);
                                            voucher.InitialAmount = voucherDefinition.Amount;
                                            voucher.IssueDate = DateTime.UtcNow;
                                            voucher.CreateDate = DateTime.UtcNow;
                                            voucher.SalesOrderDetailID = salesOrderDetail.SalesOrderDetailID;
    
                                            voucherController.Insert(voucher);

                                            VoucherHistory voucherHistory = new VoucherHistory();
                                            voucherHistory.AmountAdjustment = voucher.Amount;
                                            voucherHistory.CreateDate = DateTime.UtcNow;
                                            voucherHistory.HistoryDate = DateTime.UtcNow;
                                            voucherHistory.Operation = (Int32)VoucherOperationType.Gain;
                                            voucherHistory.UpdateDate = DateTime.UtcNow;
                                            // The history row reads voucher.VoucherID after the
                                            // insert above, so the voucher must be inserted first.
                                            voucherHistory.VoucherID = voucher.VoucherID;
                                            voucherHistory.SalesOrderID = salesOrderDetail.SalesOrderID;

                                            voucherHistoryController.Insert(voucherHistory);

                                            // Promotion calculation runs after the gain has been
                                            // recorded in history.
                                            voucherController.CalculateVoucherPromotion(voucher, PortalId, user, Request.UserHostAddress);

                                            vouchers.Add(voucher);
                                        }
                                    }
                                }

                                if (vouchers.Count > 0)
                                {
                                    // Notification - Voucher Issued
                                    try
                                    {
                                        if (Configuration.CommunicationVoucherReceiptEmailActive)
                                        {
                                            // Voucher emails are grouped per sales order in the
                                            // same way as right emails.
                                            foreach (SalesOrder salesOrder in salesOrderSet.SalesOrders)
                                            {
                                                var tempVouchers = vouchers.Where(v => v.SalesOrderDetail.SalesOrderID == salesOrder.SalesOrderID).ToList();

                                                if (tempVouchers.Count > 0)
                                                {
                                                    string from, to, bcc, subject, textBody, htmlBody;
                                                    new CommunicationController().CreateVoucherReceiptEmail(salesOrder, tempVouchers, user, PortalId, out from, out to, out bcc, out subject, out textBody, out htmlBody);
                                                    if (String.IsNullOrEmpty(htmlBody.Trim()))
                                                    {
                                                        Mail.SendMail(from, to, bcc, subject, textBody, "", "", "", "", "", "");
                                                    }
                                                    else
                                                    {
                                                        Mail.SendMail(from, to, bcc, subject, htmlBody, "", MailFormat.Html.ToString(), "", "", "", "");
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
                            }

                            // Tax is committed only for shipped orders; paid but unshipped orders
                            // are not committed here.
                            if (salesOrderSet.Status == (Int32)SalesOrderStatusType.Shipped)
                            {
                                new TaxClassController().CommitTax(salesOrderSet, PortalId);
                            }

                            // Cart cookie, pending payments and wish-list ID are cleared only
                            // after successful processing, so a failed attempt keeps the cart for
                            // another try.
                            CartController.Instance.DeleteCartCookie(PortalId);
                            CartController.Instance.ClearSalesPaymentSession(PortalId);
                            SessionStore.SetValue(Global.SessionKeys.WishListID + "-WishListID-PortalID" + PortalId, null);

                            // Send emails
                            try
                            {
                                #region Status Email (Quote)

                                // The quote email goes out for quotes, the receipt for PlaceOrder,
                                // and the invoice otherwise. Any failure in this block is
                                // swallowed without logging, and processing continues to the alert
                                // email and the redirect.
                                if (salesOrderSet.HasQuotedProduct)
                                {
                                    if (Configuration.CommunicationSalesOrderQuoteEmailActive)
                                    {
                                        foreach (SalesOrder salesOrder in salesOrderSet.SalesOrders)
                                        {
                                            string from, to, bcc, subject, textBody, htmlBody;
                                            new CommunicationController().CreateSalesOrderQuoteEmail(salesOrder, salesPayments, user, PortalId, out from, out to, out bcc, out subject, out textBody, out htmlBody);
                                            if (String.IsNullOrEmpty(htmlBody.Trim()))
                                            {
                                                Mail.SendMail(from, to, bcc, subject, textBody, "", "", "", "", "", "");
                                            }
                                            else
                                            {
                                                Mail.SendMail(from, to, bcc, subject, htmlBody, "", MailFormat.Html.ToString(), "", "", "", "");
                                            }
                                        }
                                    }
                                }

                                #endregion
                                #region Status Email

                                else if (SalesOrderMethodsRadioButtonList.SelectedValue == Global.SalesOrderMethods.PlaceOrder)
                                {
                                    if (Configuration.CommunicationSalesOrderReceiptEmailActive)
                                    {
                                        foreach (SalesOrder salesOrder in salesOrderSet.SalesOrders)
                                        {
                                            string from, to, bcc, subject, textBody, htmlBody;
                                            new CommunicationController().CreateSalesOrderReceiptEmail(salesOrder, salesPayments, user, PortalId, out from, out to, out bcc, out subject, out textBody, out htmlBody);
                                            if (String.IsNullOrEmpty(htmlBody.Trim()))
                                            {
                                                Mail.SendMail(from, to, bcc, subject, textBody, "", "", "", "", "", "");
                                            }
                                            else
                                            {
                                                Mail.SendMail(from, to, bcc, subject, htmlBody, "", MailFormat.Html.ToString(), "", "", "", "");
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    if (Configuration.CommunicationSalesOrderInvoiceEmailActive)
                                    {
                                        foreach (SalesOrder salesOrder in salesOrderSet.SalesOrders)
                                        {
                                            string from, to, bcc, subject, textBody, htmlBody;
                                            new CommunicationController().CreateSalesOrderInvoiceEmail(salesOrder, salesPayments, user, PortalId, out from, out to, out bcc, out subject, out textBody, out htmlBody);
                                            if (String.IsNullOrEmpty(htmlBody.Trim()))
                                            {
                                                Mail.SendMail(from, to, bcc, subject, textBody, "", "", "", "", "", "");
                                            }
                                            else
                                            {
                                                Mail.SendMail(from, to, bcc, subject, htmlBody, "", MailFormat.Html.ToString(), "", "", "", "");
                                            }
                                        }
                                    }
                                }

                                #endregion
                            }
                            catch { }

                            try
                            {
                                #region Admin Alert Email

                                // Admin alerts are sent per sales order. Failures here are logged,
                                // and the redirect still happens.
                                if (Configuration.CommunicationSalesOrderAlertEmailActive)
                                {
                                    foreach (SalesOrder salesOrder in salesOrderSet.SalesOrders)
                                    {
                                        string from, to, bcc, subject, textBody, htmlBody;
                                        new CommunicationController().CreateSalesOrderAlertEmail(salesOrder, salesPayments, user, PortalId, out from, out to, out bcc, out subject, out textBody, out htmlBody);
                                        if (String.IsNullOrEmpty(htmlBody.Trim()))
                                        {
                                            Mail.SendMail(from, to, bcc, subject, textBody, "", "", "", "", "", "");
                                        }
                                        else
                                        {
                                            Mail.SendMail(from, to, bcc, subject, htmlBody, "", MailFormat.Html.ToString(), "", "", "", "");
                                        }
                                    }
                                }

                                #endregion
                            }
                            catch (Exception ex)
                            {
                                Exceptions.ProcessModuleLoadException(this, ex, false);
                            }

                            // The confirmation URL carries the order GUID and the token stored for
                            // this attempt, and points to the localized tab that holds the
                            // confirmation module.
                            string[] queryParams = new string[] { Global.QueryStringKeys.SalesOrderGUID + "=" + salesOrderSet.SalesOrder.SalesOrderGUID, Global.QueryStringKeys.TransactionToken + "=" + SessionStore.GetValue(Global.SessionKeys.TransactionToken + "-TokenGUID-PortalID" + PortalId) };
                            string returnUrl = Globals.NavigateURL(Util.GetLocalizedTabID(new ModuleController().GetModuleByDefinition(PortalId, Global.ModuleDefinitionNames.Confirmation).TabID, PortalId), string.Empty, queryParams);

                            // The PayPal path sets the parent window's location through a startup
                            // script, leaving the inner frame. Other paths redirect on the server.
                            if (isPayPal)
                            {
                                Page.ClientScript.RegisterStartupScript(GetType(), "pprt2", "<script language=\"JavaScript\">window.parent.location.href = '" + returnUrl + "';</script>", false);
                            }
                            else
                            {
                                Response.Redirect(returnUrl, false);
                            }
                        }
                        else
                        {
                            // Processing failed. A pending response either redirects to the
                            // gateway's URL or posts a form to it, and returns before the decline
                            // and error checks.
                            if (salesPayment.PaymentGatewayResponseCode.Value == (Int32)PaymentGatewayResponseCodeType.Pending)
                            {
                                if (!String.IsNullOrEmpty(salesPayment.PaymentGatewayPaymentRedirectUrl))
                                {
                                    Response.Redirect(salesPayment.PaymentGatewayPaymentRedirectUrl, false);
                                    return;
                                }
                                else if (!String.IsNullOrEmpty(salesPayment.PaymentGatewayPaymentFormPost))
                                {
                                    // For the "_top" target, a script registered through the
                                    // update panel builds a POST form whose action is the gateway
                                    // URL with quotes escaped and angle brackets removed, then
                                    // submits it.
                                    if (salesPayment.PaymentGatewayPaymentTarget == "_top")
                                    {
                                        string script = "window.location.href = 'about:blank';";
                                        script += "var redirectForm = document.createElement('form');";
                                        script += "redirectForm.setAttribute('method', 'POST');";
                                        script += "redirectForm.setAttribute('action', '" + salesPayment.PaymentGatewayPaymentFormPost.Replace("\"", "\\\"").Replace("<", "").Replace(">", "").Replace("'", "\\'") + "');";
                                        script += "document.body.appendChild(redirectForm);";
                                        script += "redirectForm.submit();";
                                        ScriptManager.RegisterStartupScript(UpdatePanel1, UpdatePanel1.GetType(), "V1", script, true);
                                    }
                                    else
                                    {
                                        // Otherwise a page-load script retargets the page's first
                                        // form to the gateway URL with target _top and submits it.
                                        string script = "<script language=\"JavaScript\" type=\"text/javascript\">window.onload = function() {document.forms[0].action='" + salesPayment.PaymentGatewayPaymentFormPost.Replace("\"", "\\\"").Replace("<", "").Replace(">", "") + "';document.forms[0].target = '_top';document.forms[0].submit();};</script>";
                                        Page.ClientScript.RegisterStartupScript(GetType(), "V2", script, false);
                                    }
                                    return;
                                }
                            }

                            // A decline shows the shared message followed by the gateway's text.
                            // An error shows the generic message and logs the gateway text. Any
                            // other response code shows nothing.
                            if (salesPayment.PaymentGatewayResponseCode.Value == (Int32)PaymentGatewayResponseCodeType.Declined)
                            {
                                MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, Localization.GetString(Global.LocalizedStrings.Message_PaymentDeclined, Global.FilePaths.LocalSharedResourceFile) + "<BR>" + salesPayment.PaymentGatewayResponseMessage, ModuleMessage.ModuleMessageType.RedError));
                            }
                            else if (salesPayment.PaymentGatewayResponseCode.Value == (Int32)PaymentGatewayResponseCodeType.Error)
                            {
                                MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, Localization.GetString(Global.LocalizedStrings.Message_SalesOrderProcessingError, Global.FilePaths.LocalSharedResourceFile), ModuleMessage.ModuleMessageType.RedError));
                                Exceptions.ProcessModuleLoadException(this, new Exception(salesPayment.PaymentGatewayResponseMessage), false);
                            }
                        }
                    }
                }

                #endregion
            }
            catch (Exception ex)
            {
                // Any exception from the steps above ends with the generic processing-error
                // message and is logged.
                MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, Localization.GetString(Global.LocalizedStrings.Message_SalesOrderProcessingError, Global.FilePaths.LocalSharedResourceFile), ModuleMessage.ModuleMessageType.RedError));
                Exceptions.ProcessModuleLoadException(this, ex, false);
            }
        }
    }
}
