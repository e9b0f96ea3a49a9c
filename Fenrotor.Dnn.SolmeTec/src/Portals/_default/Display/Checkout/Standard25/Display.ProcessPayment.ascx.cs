/*
 * ProcessPayment runs the final place-order step of the checkout control. It turns the billing
 * fields and the chosen payment method into a UserPayment and, for a pay-now order, a
 * SalesPayment, and keeps both in the portal-scoped session. It then validates the sales order
 * set, recalculates and saves it, and hands it to CartController as a quote, a checkout payment or
 * a purchase order. On success it stores a reusable payment token and creates recurring orders
 * when needed, moves uploaded files, scores fraud, runs place-order actions, rewards points,
 * assigns rights and issues vouchers, commits tax, clears the cart, sends emails and redirects to
 * the confirmation page. On failure it either sends the browser on to the payment gateway or shows
 * a decline or error message. It shares salesOrderSet, salesPayments, user, salesOrderController
 * and rewardsPointController with the rest of the partial class.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Xml.Linq;
using Modules = DotNetNuke.Entities.Modules;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;
using static Fenrotor.Business.Fenrotor.SolmeTec.Global;

namespace Fenrotor.Dnn.SolmeTec.Portals
{
    namespace _default.Display.Checkout.Standard25
    {
        public partial class Display : StorefrontPortalModuleBase
        {
            /// <summary>
            /// When timeoutHasExpired is true, the form fields are not read at all, so the payments
            /// already in session from an earlier postback are used unchanged. The flag is also
            /// passed on to ProcessCheckoutPayment, and it switches the final redirect from
            /// Response.Redirect to a client-side startup script.
            /// </summary>
            private void ProcessPayment(bool timeoutHasExpired)
            {
                // Any exception from a step without its own try block lands in the outer catch at
                // the end, which shows the generic processing-error message. Steps that already
                // ran, such as session writes or the sales order update, are not undone.
                try
                {
                    // Set to true when any line item's product variant has an active required
                    // product with a defer date or a positive defer interval. It is always
                    // combined with salesOrderSet.HasRecurringProduct to decide early tokenization
                    // and whether a stored user payment and recurring order are created after
                    // success.
                    var hasRecurringBilling = false;
                    var requiredProductController = new RequiredProductController();
                    // The loop stops at the first match. With three details where the second has a
                    // required product with DeferInterval 30, the flag becomes true and the third
                    // detail is never looked up.
                    foreach (var salesOrderDetail in salesOrderSet.SalesOrderDetails)
                    {
                        var requiredProducts = requiredProductController.GetActiveRequiredProductsByProductVariant(salesOrderDetail.ProductVariantID);
                        if (requiredProducts.Any(rp => rp.DeferDate.HasValue || rp.DeferInterval > 0))
                        {
                            hasRecurringBilling = true;
                            break;
                        }
                    }

                    // Readable Payment
                    if (!timeoutHasExpired)
                    {
                        // Only on a normal postback does the page read the form. The purchase
                        // order number is copied onto the set before the later validation and
                        // save, so it is persisted with the order.
                        salesOrderSet.PurchaseOrderNumber = PurchaseOrderNumberTextBox.Text;

                        #region User Payment
                        // Create UserPayment structure
                        var userPayment = new UserPayment();
                        // A fresh GUID is made on every attempt, so a retried postback builds a
                        // new UserPayment. Duplicates against already stored payments are resolved
                        // after processing by FindMatchingUserPayment.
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
                        #endregion

                        // The radio choice picks between a pay-now checkout, which builds a
                        // SalesPayment, and the else branch, which is a purchase order with no
                        // sales payments. The same comparison is repeated when choosing the
                        // processing call and the email type, so all three must agree.
                        if (SalesOrderMethodsRadioButtonList.SelectedValue == Global.SalesOrderMethodTypes.CheckoutSalesOrder.ToString())
                        {
                            #region Sales Payment
                            // Create SalesPayment structure
                            var salesPayment = new SalesPayment();
                            salesPayment.SalesPaymentGUID = Guid.NewGuid();
                            salesPayment.PaymentDate = DateTime.UtcNow;
                            salesPayment.CreateDate = DateTime.UtcNow;
                            salesPayment.UpdateDate = DateTime.UtcNow;
                            salesPayment.Origin = 1; // Web Origin
                            salesPayment.Amount = salesOrderSet.TotalAmount; // Set to amount remaining to be paid in process later.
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
                            // Records the client address as ASP.NET reports it for this request,
                            // alongside the billing details.
                            salesPayment.UserHostAddress = Request.UserHostAddress;

                            // Int32.Parse throws a FormatException when no method is selected,
                            // which ends in the outer catch. The parsed number is converted to
                            // PaymentMethodType to look up the portal's gateway for that method,
                            // and that gateway is later compared against the token gateway.
                            salesPayment.PaymentMethod = Int32.Parse(PaymentMethodRadioButtonList.SelectedValue);
                            salesPayment.PaymentGateway = SalesPaymentController.Instance.GetPaymentGatewayByPaymentMethod((PaymentMethodType)Enum.ToObject(typeof(PaymentMethodType), salesPayment.PaymentMethod), PortalId);
                            // Each branch fills only the fields of its own method, and every other
                            // payment field keeps its default. The same branch structure is
                            // mirrored below when copying into userPayment.
                            if (salesPayment.PaymentMethod == (int)PaymentMethodType.FileTransfer)
                            {
                                salesPayment.InstitutionName = InstitutionNameTextBox.Text;
                                salesPayment.InstitutionNumber = InstitutionNumberTextBox.Text;
                                salesPayment.AccountType = Int32.Parse(AccountTypeDropDownList.SelectedValue);
                                // The account number is kept only in encrypted form with the
                                // configured encryption key. The plain hint is cut from the text
                                // box value: for "123456789" (length 9), Remove(0, 5) leaves
                                // "6789".
                                salesPayment.AccountNumber = Fenrotor.Security.Cryptography.SymmetricStringCrypt.Encrypt(AccountNumberTextBox.Text, Configuration.DecryptedSecurityEncryptionKey);
                                salesPayment.PaymentHint = AccountNumberTextBox.Text.Remove(0, (AccountNumberTextBox.Text.Length - 4)); // Last 4 Numbers
                            }
                            else if (salesPayment.PaymentMethod == (int)PaymentMethodType.CreditCard)
                            {
                                // If not stored payment information
                                if (String.IsNullOrEmpty(ProfileNumberHiddenField.Value) && String.IsNullOrEmpty(PaymentNumberHiddenField.Value))
                                {
                                    // Dashes are stripped both before validation and before
                                    // storage, so a number typed in dash-separated groups is
                                    // checked and stored as plain digits. A failed check throws,
                                    // and the outer catch shows the generic processing-error
                                    // message rather than the exception text.
                                    if (!Fenrotor.Gateway.Processor.ValidateCreditCardNumber(CreditCardNumberTextBox.Text.Replace("-", "")))
                                    {
                                        throw new ArgumentException("Credit card invalid.");
                                    }
                                    else
                                    {
                                        // Stored only for tokenization
                                        var creditCardNumber = CreditCardNumberTextBox.Text.Replace("-", "");
                                        // The number, CVV, expiry month and expiry year are each
                                        // encrypted with the same configured key. The hint is the
                                        // last four digits of the dash-free number, computed the
                                        // same way as the account-number hint.
                                        salesPayment.CreditCardNumber = Fenrotor.Security.Cryptography.SymmetricStringCrypt.Encrypt(creditCardNumber, Configuration.DecryptedSecurityEncryptionKey);
                                        salesPayment.CreditCardHint = creditCardNumber.Remove(0, (creditCardNumber.Length - 4)); // Last 4 Numbers
                                        salesPayment.CreditCardCvv = Fenrotor.Security.Cryptography.SymmetricStringCrypt.Encrypt(CreditCardVerificationNumberTextBox.Text, Configuration.DecryptedSecurityEncryptionKey);
                                        salesPayment.CreditCardExpiryMonth = Fenrotor.Security.Cryptography.SymmetricStringCrypt.Encrypt(ExpirationMonthDropDownList.SelectedValue, Configuration.DecryptedSecurityEncryptionKey);
                                        salesPayment.CreditCardExpiryYear = Fenrotor.Security.Cryptography.SymmetricStringCrypt.Encrypt(ExpirationYearDropDownList.SelectedValue, Configuration.DecryptedSecurityEncryptionKey);
                                    }
                                }
                                else
                                {
                                    // Stored-card identifiers are encrypted with the same key as
                                    // typed card data. The hint is the hidden field's value placed
                                    // after a fixed masked prefix, so only its trailing digits are
                                    // shown.
                                    salesPayment.ProfileNumber = Fenrotor.Security.Cryptography.SymmetricStringCrypt.Encrypt(ProfileNumberHiddenField.Value, Configuration.DecryptedSecurityEncryptionKey);
                                    salesPayment.PaymentNumber = Fenrotor.Security.Cryptography.SymmetricStringCrypt.Encrypt(PaymentNumberHiddenField.Value, Configuration.DecryptedSecurityEncryptionKey);
                                    salesPayment.PaymentHint = "•••• •••• •••• " + PaymentHintHiddenField.Value;
                                }
                            }
                            else if (salesPayment.PaymentMethod == (int)PaymentMethodType.PaymentProfile)
                            {
                                // With no profile selected, the profile number, payment number and
                                // hint stay unset and processing continues with that empty
                                // payment.
                                if (PaymentProfileRadioButtonList.SelectedValue != "")
                                {
                                    // The selected value packs two parts as "profile|payment". For
                                    // "P1|X9", values[0] is "P1" and values[1] is "X9". The hint
                                    // is the list item's display text rather than either part.
                                    var values = PaymentProfileRadioButtonList.SelectedValue.Split('|');
                                    salesPayment.ProfileNumber = Fenrotor.Security.Cryptography.SymmetricStringCrypt.Encrypt(values[0], Configuration.DecryptedSecurityEncryptionKey);
                                    salesPayment.PaymentNumber = Fenrotor.Security.Cryptography.SymmetricStringCrypt.Encrypt(values[1], Configuration.DecryptedSecurityEncryptionKey);
                                    salesPayment.PaymentHint = PaymentProfileRadioButtonList.SelectedItem.Text;
                                }
                            }
                            #endregion

                            #region User Payment Update
                            // userPayment receives the same already-encrypted values as
                            // salesPayment, so a stored user payment and the current sales payment
                            // describe the same instrument.
                            userPayment.PaymentMethod = salesPayment.PaymentMethod;
                            if (salesPayment.PaymentMethod == (int)PaymentMethodType.FileTransfer)
                            {
                                userPayment.InstitutionName = salesPayment.InstitutionName;
                                userPayment.InstitutionNumber = salesPayment.InstitutionNumber;
                                userPayment.AccountType = salesPayment.AccountType;
                                userPayment.AccountNumber = salesPayment.AccountNumber;
                                userPayment.PaymentHint = salesPayment.PaymentHint;
                            }
                            else if (salesPayment.PaymentMethod == (int)PaymentMethodType.CreditCard)
                            {
                                userPayment.ProfileNumber = salesPayment.ProfileNumber;
                                userPayment.PaymentNumber = salesPayment.PaymentNumber;
                                userPayment.PaymentHint = salesPayment.PaymentHint;
                                userPayment.CreditCardNumber = salesPayment.CreditCardNumber;
                                userPayment.CreditCardHint = salesPayment.CreditCardHint;
                                userPayment.CreditCardExpiryMonth = salesPayment.CreditCardExpiryMonth;
                                userPayment.CreditCardExpiryYear = salesPayment.CreditCardExpiryYear;
                                userPayment.CreditCardCvv = salesPayment.CreditCardCvv;

                                // Tokenize in advance if billing, otherwise place creditcard payment will tokenize at a later point
                                if ((hasRecurringBilling || salesOrderSet.HasRecurringProduct) && (salesPayment.PaymentGateway == SalesPaymentController.Instance.PaymentGatewayTypeToPaymentGateway(PaymentGatewayType.TokenGate) && Configuration.PaymentMethodsCreditCardTokenActive))
                                {
                                    // After CreatePayment, the raw card fields are cleared from
                                    // userPayment, and the token values it exposes through its
                                    // PaymentGateway properties replace its payment number,
                                    // profile number and hint.
                                    UserPaymentController.Instance.CreatePayment(userPayment, PortalId);
                                    userPayment.CreditCardNumber = null;
                                    userPayment.CreditCardExpiryMonth = null;
                                    userPayment.CreditCardExpiryYear = null;
                                    userPayment.CreditCardHint = null;
                                    userPayment.CreditCardCvv = null;
                                    userPayment.PaymentNumber = userPayment.PaymentGatewayPaymentNumber;
                                    userPayment.ProfileNumber = userPayment.PaymentGatewayProfileNumber;
                                    userPayment.PaymentHint = userPayment.PaymentGatewayPaymentHint;

                                    // Also set current payments
                                    salesPayment.ProfileNumber = userPayment.PaymentGatewayProfileNumber;
                                    salesPayment.PaymentNumber = userPayment.PaymentGatewayPaymentNumber;
                                    salesPayment.PaymentHint = userPayment.PaymentGatewayPaymentHint;
                                }
                            }
                            else if (salesPayment.PaymentMethod == (int)PaymentMethodType.PaymentProfile)
                            {
                                userPayment.ProfileNumber = salesPayment.ProfileNumber;
                                userPayment.PaymentNumber = salesPayment.PaymentNumber;
                                userPayment.PaymentHint = salesPayment.PaymentHint;
                            }
                            #endregion

                            // Replace any credit payment in session with the new sales payment
                            var creditPayment = salesPayments.Where(p => (p.PaymentMethod != (int)PaymentMethodType.Voucher) && (p.PaymentMethod != (int)PaymentMethodType.GiftCard)).FirstOrDefault();
                            if (creditPayment != null)
                            {
                                salesPayments.Remove(creditPayment);
                            }

                            salesPayments.Add(salesPayment);
                            // The updated list is written back through CartController. userPayment
                            // is stored under a key that includes the portal id, and it is read
                            // back from that key after a successful order.
                            CartController.Instance.SetSalesPaymentSession(PortalId, salesPayments);

                            SessionStore.SetValue(Global.SessionKeys.UserPayment + PortalId.ToString(), userPayment);
                        }
                        else
                        {
                            // A purchase order keeps the billing details but records PurchaseOrder
                            // as its method, and it is stored in session so a recurring order can
                            // still reference it.
                            userPayment.PaymentMethod = (int)PaymentMethodType.PurchaseOrder;
                            SessionStore.SetValue(Global.SessionKeys.UserPayment + PortalId.ToString(), userPayment);

                            // Clear also removes any vouchers and gift cards, so a purchase-order
                            // checkout carries no sales payments into calculation or processing.
                            salesPayments.Clear();
                            CartController.Instance.SetSalesPaymentSession(PortalId, salesPayments);

                            SessionStore.SetValue(Global.SessionKeys.UserPayment + PortalId.ToString(), userPayment);
                        }
                    }

                    // validationResults is filled by IsAvailableForCheckout through the ref
                    // parameter. ContentLocale.GetValue turns it into display text. When that text
                    // is empty, the method still returns, but no message is shown.
                    XElement validationResults = null;
                    if (!salesOrderController.IsAvailableForCheckout(salesOrderSet, user, Request.UserHostAddress, PortalId, ref validationResults))
                    {
                        var validationResult = ContentLocale.GetValue(validationResults);
                        if (!String.IsNullOrEmpty(validationResult))
                        {
                            MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, validationResult, DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.YellowWarning));
                        }
                        // Returning here leaves the payments just written to session in place, so
                        // a later postback that skips the form reading can reuse them.
                        return;
                    }
                    else
                    {
                        // The second check returns a list of results. Any entries are joined into
                        // one warning, so messages "A" and "B" become "A<br />B". Nothing is
                        // processed when the list is non-empty.
                        var saleOrderValidationResults = salesOrderController.Validate(salesOrderSet, user, Request.UserHostAddress, PortalId, false, false);
                        if (saleOrderValidationResults.Count > 0)
                        {
                            MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, String.Join("<br />" , saleOrderValidationResults.Select(vr => vr.Message).ToArray()), DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.YellowWarning));
                            return;
                        }
                    }

                    // Calculate all manually because coupon display order and possibly another module is dependent to be updating salesorderset
                    CartController.Instance.CalculateAll(salesOrderSet, salesPayments, user, Request.UserHostAddress, PortalId);
                    // Only salesOrderSet.SalesOrder is saved here, after CalculateAll has applied
                    // the current session payments, so the processing calls start from stored
                    // totals.
                    salesOrderController.Update(salesOrderSet.SalesOrder);

                    // Chosen after calculation with the same filter used for replacement. It is
                    // null when no credit payment exists, for example on the purchase-order path
                    // or when vouchers and gift cards are the only payments. It drives the timeout
                    // redirect URL, token registration and failure handling.
                    var salesPaymentCredit = salesPayments.Where(p => (p.PaymentMethod != (int)PaymentMethodType.Voucher) && (p.PaymentMethod != (int)PaymentMethodType.GiftCard)).FirstOrDefault();
                    // A new transaction token is made on every attempt and stored under a
                    // portal-scoped key. It is appended to the payment return URL and to the
                    // confirmation URL, which both read it back from session.
                    SessionStore.SetValue(Global.SessionKeys.TransactionToken + PortalId.ToString(), Guid.NewGuid().ToString());
                    var processResult = false;

                    #region Process Order
                    // A quoted product takes precedence over the radio choice, so a set with a
                    // quote is always processed as a quote request, whichever method was selected.
                    if (salesOrderSet.HasQuotedProduct)
                    {
                        // Quote Request
                        processResult = CartController.Instance.ProcessQuotedOrder(salesOrderSet, PortalId);
                    }
                    else if (SalesOrderMethodsRadioButtonList.SelectedValue == Global.SalesOrderMethodTypes.CheckoutSalesOrder.ToString())
                    {
                        // Checkout Order
                        var urlParameters = new String[] 
                        {
                            Global.QueryStringKeys.PaymentReturnAction + "=" + Global.ActionTypes.Payment,
                            Global.QueryStringKeys.SalesOrderGUID + "=" + salesOrderSet.SalesOrder.SalesOrderGUID.ToString(),
                            Global.QueryStringKeys.TransactionToken + "=" + ((SessionStore.GetValue(Global.SessionKeys.TransactionToken + PortalId.ToString())) == null ? null : (SessionStore.GetValue(Global.SessionKeys.TransactionToken + PortalId.ToString()).ToString()))
                        };
                        // Absolute URL resolved against the current request, pointing back to this
                        // tab with the Payment return action, the order GUID and the transaction
                        // token. It is passed to ProcessCheckoutPayment as the confirmation post
                        // URL.
                        var paymentGatewayPaymentConfirmationPostUrl = new Uri(Request.Url, DotNetNuke.Common.Globals.NavigateURL(PortalSettings.ActiveTab.TabID, null, urlParameters)).ToString();

                        var urlParameters2 = new String[] 
                        {
                            Global.QueryStringKeys.PaymentReturnAction + "=" + Global.ActionTypes.PaymentTimeout,
                            Global.QueryStringKeys.SalesOrderGUID + "=" + salesOrderSet.SalesOrder.SalesOrderGUID.ToString()
                        };
                        // The timeout URL carries the PaymentTimeout return action and the order
                        // GUID but no transaction token.
                        var paymentGatewayPaymentTimeoutUrl = new Uri(Request.Url, DotNetNuke.Common.Globals.NavigateURL(PortalSettings.ActiveTab.TabID, null, urlParameters2)).ToString();

                        // Points to the module's PortalResource.ashx handler with the portal id
                        // and the URL-encoded gateway name of the credit payment. It is null when
                        // there is no credit payment.
                        var paymentGatewayPaymentTimeoutRedirectUrl = (salesPaymentCredit == null) ? null : new Uri(Request.Url, Page.ResolveUrl(Global.FilePaths.ModuleFolder + "/PortalResource.ashx?" + Global.QueryStringKeys.PortalID + "=" + PortalId.ToString() + "&amp;" + Global.QueryStringKeys.PaymentGateway + "=" + HttpUtility.UrlEncode(salesPaymentCredit.PaymentGateway))).ToString();

                        // Receives the full payment list, including vouchers and gift cards,
                        // together with the three URLs. The timeout flag is passed through
                        // unchanged.
                        processResult = CartController.Instance.ProcessCheckoutPayment(salesOrderSet, salesPayments, user, PortalId, paymentGatewayPaymentConfirmationPostUrl, paymentGatewayPaymentTimeoutUrl, paymentGatewayPaymentTimeoutRedirectUrl, timeoutHasExpired);
                    }
                    else
                    {
                        // Approval Order
                        processResult = CartController.Instance.ProcessPurchaseOrder(salesOrderSet, PortalId);
                    }
                    #endregion

                    // A false result skips every post-order step and falls through to the gateway
                    // redirect and error handling branch.
                    if (processResult)
                    {
                        #region Register Payment Token
                        // Store User Payment if no previous payment failed and hasRecurringBilling
                        if (hasRecurringBilling || salesOrderSet.HasRecurringProduct)
                        {
                            #region Get User Payment
                            var userPaymentController = new UserPaymentController();
                            // Reads back the UserPayment written to session before processing.
                            // When the timeout flag is set, this is the copy saved by an earlier
                            // postback.
                            var userPayment = (UserPayment)SessionStore.GetValue(Global.SessionKeys.UserPayment + PortalId.ToString());

                            // Must use token with billing
                            if (salesPaymentCredit != null)
                            {
                                // For some gateway-handled methods, the reusable identifiers exist
                                // only after processing, so they are copied from the credit sales
                                // payment's PaymentGateway fields onto userPayment.
                                if (salesPaymentCredit.PaymentMethod == (int)PaymentMethodType.AmazonPay)
                                {
                                    userPayment.ProfileNumber = salesPaymentCredit.PaymentGatewayProfileNumber;
                                    userPayment.PaymentNumber = salesPaymentCredit.PaymentGatewayPaymentNumber;
                                    userPayment.PaymentHint = salesPaymentCredit.PaymentGatewayPaymentHint;
                                }
                                else if (salesPaymentCredit.PaymentMethod == (int)PaymentMethodType.CreditCard)
                                {
                                    // Tokenizes here only if card tokens are enabled and
                                    // userPayment has no payment number yet, meaning it was
                                    // neither tokenized before processing nor chosen as a stored
                                    // card. A failure is logged and the user payment keeps its
                                    // encrypted card fields.
                                    if (Configuration.PaymentMethodsCreditCardTokenActive && String.IsNullOrEmpty(userPayment.PaymentNumber))
                                    {
                                        try
                                        {
                                            // Tokenize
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
                                            DotNetNuke.Services.Exceptions.Exceptions.ProcessModuleLoadException(this, ex, false);
                                        }
                                    }
                                }
                                else if (salesPaymentCredit.PaymentMethod == (int)PaymentMethodType.PayPal)
                                {
                                    // This branch copies the profile and payment numbers but keeps
                                    // the hint set earlier.
                                    userPayment.ProfileNumber = salesPaymentCredit.PaymentGatewayProfileNumber;
                                    userPayment.PaymentNumber = salesPaymentCredit.PaymentGatewayPaymentNumber;
                                }
                                else if (salesPaymentCredit.PaymentMethod == (int)PaymentMethodType.VisaCheckout || salesPaymentCredit.PaymentMethod == (int)PaymentMethodType.MasterPass)
                                {
                                    // Only the gateway payment number is copied for these methods.
                                    // The profile number and hint keep their earlier values.
                                    userPayment.PaymentNumber = salesPaymentCredit.PaymentGatewayPaymentNumber;
                                }
                            }

                            // Check if user payment exists, otherwise store
                            var matchingUserPayment = userPaymentController.FindMatchingUserPayment(userPayment);
                            if (matchingUserPayment == null)
                            {
                                // Clear any previous settings - security related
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
                            #endregion

                            #region Recurring Sales Item
                            var recurringSalesOrderController = new RecurringSalesOrderController();
                            // Builds the recurring order from the completed set, using whichever
                            // user payment was just inserted or matched.
                            recurringSalesOrderController.CreateRecurringSalesOrder(salesOrderSet, userPayment, PortalId);
                            #endregion
                        }
                        #endregion

                        #region Transfer Temporary Multi File Uploaded Files
                        // Maps the module folder on disk and appends PostedFiles\ and the portal
                        // id, so portal 3 gives ...PostedFiles\3\. Files are moved for the
                        // order-level form result first, then for each detail's form result.
                        var postedFilesHomeDirectory = Request.MapPath(Global.FilePaths.ModuleFolder) + @"PostedFiles\" + PortalId.ToString() + @"\";
                        CartController.Instance.MovePostedFiles(postedFilesHomeDirectory, salesOrderSet.DynamicFormResult);
                        foreach (var salesOrderDetail in salesOrderSet.SalesOrderDetails)
                        {
                            CartController.Instance.MovePostedFiles(postedFilesHomeDirectory, salesOrderDetail.DynamicFormResult);
                        }
                        #endregion

                        #region Fraud
                        try
                        {
                            // Fraud scoring is skipped when fraud checks are inactive or when the
                            // session user context is Manager. The score and gateway name are
                            // saved with a second sales order update. Any error is logged and
                            // checkout continues.
                            if (Configuration.RiskMethodsFraudActive && SessionStore.GetValue<string>(Global.SessionKeys.UserContext) != UserContextType.Manager.ToString())
                            {
                                var riskController = new RiskMethodController();
                                riskController.RegisterOrderCompletedEvent(salesOrderSet, salesPayments, PortalId);
                                salesOrderSet.FraudScore = riskController.GetFraudScore(salesOrderSet, salesPayments, PortalId);
                                salesOrderSet.FraudRiskGateway = Configuration.RiskMethodsFraudRiskGateway;
                                salesOrderController.Update(salesOrderSet.SalesOrder);
                            }
                        }
                        catch (Exception ex)
                        {
                            DotNetNuke.Services.Exceptions.Exceptions.ProcessModuleLoadException(this, ex, false);
                        }
                        #endregion

                        // Refresh sales payment with payment record
                        salesPayments = new SalesPaymentController().GetSalesPaymentsBySalesOrder(salesOrderSet.SalesOrder.SalesOrderID).ToList();

                        #region Sales Order Place Order Actions
                        // The order-level action runs once, then the variant action runs once per
                        // unit: a detail with quantity 3 causes three calls. Afterwards the
                        // platform's cached data for the user is cleared, so later reads load it
                        // afresh.
                        if (Configuration.CheckoutRunPlaceOrderActionRule)
                        {
                            salesOrderController.PlaceOrderAction(salesOrderSet, salesPayments, user, Request.UserHostAddress, PortalId);
                            var productVariantController = new ProductVariantController();
                            foreach (var salesOrderDetail in salesOrderSet.SalesOrderDetails)
                            {
                                var productVariant = productVariantController.GetProductVariant(salesOrderDetail.ProductVariantID);
                                for (var i = 0; i < salesOrderDetail.Quantity; i++)
                                {
                                    productVariantController.PlaceOrderAction(salesOrderDetail, salesOrderDetail.SalesOrder, salesPayments, productVariant, user, Request.UserHostAddress, PortalId);
                                }
                            }
                            DotNetNuke.Common.Utilities.DataCache.ClearUserCache(salesOrderSet.PortalID, user.Username);
                        }
                        #endregion

                        #region Rewards Point Processing
                        // Points are awarded immediately only when rewards and order rewards are
                        // active, the reward delay is zero, and either the order or its payment
                        // status is Approved.
                        if (Configuration.RewardsPointActive && Configuration.RewardsPointRewardOrderActive && (Configuration.RewardsPointRewardOrderDelay == 0))
                        {
                            if ((salesOrderSet.Status == (int)SalesOrderStatusType.Approved) || (salesOrderSet.SalesPaymentStatus == (int)SalesPaymentStatusType.Approved))
                            {
                                rewardsPointController.RewardPoints(salesOrderSet, PortalId);
                            }
                        }
                        #endregion

                        #region Rights Processing
                        // The same approval test gates rights, vouchers and their emails. Tax is
                        // gated on order status alone.
                        if ((salesOrderSet.Status == (int)SalesOrderStatusType.Approved) || (salesOrderSet.SalesPaymentStatus == (int)SalesPaymentStatusType.Approved))
                        {
                            var rights = new List<Right>();
                            var rightController = new RightController();
                            foreach (var salesOrderDetail in salesOrderSet.SalesOrderDetails)
                            {
                                var productVariant = new ProductVariantController().GetProductVariant(salesOrderDetail.ProductVariantID);
                                if (productVariant.RightDefinitionID.HasValue)
                                {
                                    // Takes the oldest unassigned rights by CreateDate, up to the
                                    // detail quantity. If fewer are available, none are assigned
                                    // for that detail and an error is logged. With quantity 5 and
                                    // 3 available, that detail gets nothing while the other
                                    // details continue.
                                    var detailRights = rightController.GetUnassignedRights(productVariant.RightDefinitionID.Value).OrderBy(r => r.CreateDate).Take(salesOrderDetail.Quantity).ToList();
                                    if (detailRights.Count < salesOrderDetail.Quantity)
                                    {
                                        DotNetNuke.Services.Exceptions.Exceptions.ProcessModuleLoadException(this, new InvalidOperationException("Not enough rights available."), false);
                                    }
                                    else
                                    {
                                        for (var i = 0; i < salesOrderDetail.Quantity; i++)
                                        {
                                            // salesOrderSet.UserID must have a value here. Each
                                            // right is linked to the user and to the detail, and
                                            // that detail link is how rights are grouped per order
                                            // for the email.
                                            detailRights[i].AssignedUserID = salesOrderSet.UserID.Value;
                                            detailRights[i].IssueDate = DateTime.UtcNow;
                                            detailRights[i].UpdateDate = DateTime.UtcNow;
                                            detailRights[i].SalesOrderDetailID = salesOrderDetail.SalesOrderDetailID;
                                            rightController.Update(detailRights[i]);
                                        }
                                        rights.AddRange(detailRights);
                                    }
                                }
                            }

                            // Send Email
                            try
                            {
                                if ((rights.Count > 0) && Configuration.CommunicationRightReceiptEmailActive)
                                {
                                    // The set can hold several sales orders. Each one gets an
                                    // email listing only the rights whose detail id belongs to
                                    // that order's details, and an order with none gets no email.
                                    foreach (var so in salesOrderSet.SalesOrders)
                                    {
                                        var soRights = rights.Where(r => r.SalesOrderDetailID.HasValue && so.SalesOrderDetails.Select(sod => sod.SalesOrderDetailID).Contains(r.SalesOrderDetailID.Value)).ToList();
                                        if (soRights.Count > 0)
                                        {
                                            string fromEmail = "", toEmail = "", bccEmail = "", subject = "", body = "", alternateBody = "";
                                            new CommunicationController().CreateRightReceiptEmail(so, soRights, user, PortalId, ref fromEmail, ref toEmail, ref bccEmail, ref subject, ref body, ref alternateBody);
                                            // Every email send in this method follows this
                                            // pattern: a blank alternate body sends the plain body
                                            // with default format arguments, otherwise the
                                            // alternate body is sent with the HTML mail format.
                                            if (String.IsNullOrEmpty(alternateBody.Trim()))
                                            {
                                                DotNetNuke.Services.Mail.Mail.SendMail(fromEmail, toEmail, bccEmail, subject, body, "", "", "", "", "", "");
                                            }
                                            else
                                            {
                                                DotNetNuke.Services.Mail.Mail.SendMail(fromEmail, toEmail, bccEmail, subject, alternateBody, "", DotNetNuke.Services.Mail.MailFormat.Html.ToString(), "", "", "", "");
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // A mail or template error is logged without undoing the rights
                                // already assigned.
                                DotNetNuke.Services.Exceptions.Exceptions.ProcessModuleLoadException(this, ex, false);
                            }
                        }
                        #endregion

                        #region Voucher Processing
                        if ((salesOrderSet.Status == (int)SalesOrderStatusType.Approved) || (salesOrderSet.SalesPaymentStatus == (int)SalesPaymentStatusType.Approved))
                        {
                            var vouchers = new List<Voucher>();
                            var voucherController = new VoucherController();
                            var voucherHistoryController = new VoucherHistoryController();
                            foreach (var salesOrderDetail in salesOrderSet.SalesOrderDetails)
                            {
                                var productVariant = new ProductVariantController().GetProductVariant(salesOrderDetail.ProductVariantID);
                                // One voucher is created per unit of each detail whose variant has
                                // a voucher definition. Amount and InitialAmount both come from
                                // the definition, and the voucher is assigned to the order's user.
                                if (productVariant.VoucherDefinitionID.HasValue)
                                {
                                    var definition = new VoucherDefinitionController().GetVoucherDefinition(productVariant.VoucherDefinitionID.Value);

                                    // NOTE: Requires one voucher code generation per order detail quantity
                                    for (var i = 0; i < salesOrderDetail.Quantity; i++)
                                    {
                                        var voucher = new Voucher();
                                        voucher.VoucherDefinitionID = definition.VoucherDefinitionID;
                                        voucher.Amount = definition.Amount;
                                        voucher.Status = (int)VoucherStatusType.Assigned;
                                        voucher.AssignedUserID = salesOrderSet.UserID.Value;
                                        voucher.Deleted = false;
                                        voucher.AdminNotes = null;
                                        voucher.PortalID = PortalId;
                                        voucher.UpdateDate = DateTime.UtcNow;
                                        // The code is built by base32-encoding a new GUID's bytes,
                                        // keeping the first 16 characters, uppercasing them, and
                                        // then encrypting the result with StringCrypt and the
                                        // configured key.
                                        voucher.Code = Fenrotor.Security.Cryptography.StringCrypt.Encrypt(Fenrotor.Text.StringConvert.ToBase32String(Guid.NewGuid().ToByteArray()).Substring(0, 16).ToUpper(), Configuration.DecryptedSecurityEncryptionKey);
                                        voucher.InitialAmount = definition.Amount;
                                        voucher.IssueDate = DateTime.UtcNow;
                                        voucher.CreateDate = DateTime.UtcNow;
                                        voucher.SalesOrderDetailID = salesOrderDetail.SalesOrderDetailID;
                                        voucherController.Insert(voucher);

                                        // The history row is built after Insert and reads
                                        // voucher.VoucherID, recording the full voucher amount as
                                        // an Issued adjustment tied to the detail's sales order.
                                        var voucherHistory = new VoucherHistory();
                                        voucherHistory.AmountAdjustment = voucher.Amount;
                                        voucherHistory.CreateDate = DateTime.UtcNow;
                                        voucherHistory.HistoryDate = DateTime.UtcNow;
                                        voucherHistory.Operation = (int)VoucherOperationType.Issued;
                                        voucherHistory.UpdateDate = DateTime.UtcNow;
                                        voucherHistory.VoucherID = voucher.VoucherID;
                                        voucherHistory.SalesOrderID = salesOrderDetail.SalesOrderID;
                                        voucherHistoryController.Insert(voucherHistory);

                                        // Immediate Promotion
                                        voucherController.CalculateVoucherPromotion(voucher, PortalId, user, Request.UserHostAddress);

                                        vouchers.Add(voucher);
                                    }
                                }
                            }

                            // Send Email
                            try
                            {
                                if ((vouchers.Count > 0) && Configuration.CommunicationVoucherReceiptEmailActive)
                                {
                                    foreach (var so in salesOrderSet.SalesOrders)
                                    {
                                        // Groups vouchers per sales order by detail id, in the
                                        // same way as rights, so each order's email lists only its
                                        // own vouchers.
                                        var soVouchers = vouchers.Where(v => v.SalesOrderDetailID.HasValue && so.SalesOrderDetails.Select(sod => sod.SalesOrderDetailID).Contains(v.SalesOrderDetailID.Value)).ToList();
                                        if (soVouchers.Count > 0)
                                        {
                                            string fromEmail = "", toEmail = "", bccEmail = "", subject = "", body = "", alternateBody = "";
                                            new CommunicationController().CreateVoucherReceiptEmail(so, soVouchers, user, PortalId, ref fromEmail, ref toEmail, ref bccEmail, ref subject, ref body, ref alternateBody);
                                            if (String.IsNullOrEmpty(alternateBody.Trim()))
                                            {
                                                DotNetNuke.Services.Mail.Mail.SendMail(fromEmail, toEmail, bccEmail, subject, body, "", "", "", "", "", "");
                                            }
                                            else
                                            {
                                                DotNetNuke.Services.Mail.Mail.SendMail(fromEmail, toEmail, bccEmail, subject, alternateBody, "", DotNetNuke.Services.Mail.MailFormat.Html.ToString(), "", "", "", "");
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                DotNetNuke.Services.Exceptions.Exceptions.ProcessModuleLoadException(this, ex, false);
                            }
                        }
                        #endregion

                        // Tax is committed only when the order status itself is Approved. An
                        // approved payment status alone is not enough here, unlike the rights and
                        // voucher steps.
                        if (salesOrderSet.Status == (int)SalesOrderStatusType.Approved)
                        {
                            new TaxClassController().CommitTax(salesOrderSet, PortalId);
                        }

                        #region Clear Session and Cookies
                        // Runs only on the success path, so a failed or redirected attempt keeps
                        // the cart cookie, the session payments and the wish list id for the next
                        // try.
                        CartController.Instance.DeleteCartCookie(PortalId);
                        CartController.Instance.ClearSalesPaymentSession(PortalId);
                        SessionStore.SetValue(Global.SessionKeys.WishListID + PortalId.ToString(), null);
                        #endregion

                        #region Send Emails
                        try
                        {
                            // The email type follows the same precedence as processing: quote
                            // first, then the radio choice for a receipt, otherwise an invoice.
                            // Each type is sent per sales order only when its own setting is
                            // active.
                            if (salesOrderSet.HasQuotedProduct)
                            {
                                if (Configuration.CommunicationSalesOrderQuoteEmailActive)
                                {
                                    foreach (var so in salesOrderSet.SalesOrders)
                                    {
                                        string fromEmail = "", toEmail = "", bccEmail = "", subject = "", body = "", alternateBody = "";
                                        new CommunicationController().CreateSalesOrderQuoteEmail(so, salesPayments, user, PortalId, ref fromEmail, ref toEmail, ref bccEmail, ref subject, ref body, ref alternateBody);
                                        if (String.IsNullOrEmpty(alternateBody.Trim()))
                                        {
                                            DotNetNuke.Services.Mail.Mail.SendMail(fromEmail, toEmail, bccEmail, subject, body, "", "", "", "", "", "");
                                        }
                                        else
                                        {
                                            DotNetNuke.Services.Mail.Mail.SendMail(fromEmail, toEmail, bccEmail, subject, alternateBody, "", DotNetNuke.Services.Mail.MailFormat.Html.ToString(), "", "", "", "");
                                        }
                                    }
                                }
                            }
                            else if (SalesOrderMethodsRadioButtonList.SelectedValue == Global.SalesOrderMethodTypes.CheckoutSalesOrder.ToString())
                            {
                                if (Configuration.CommunicationSalesOrderReceiptEmailActive)
                                {
                                    foreach (var so in salesOrderSet.SalesOrders)
                                    {
                                        string fromEmail = "", toEmail = "", bccEmail = "", subject = "", body = "", alternateBody = "";
                                        new CommunicationController().CreateSalesOrderReceiptEmail(so, salesPayments, user, PortalId, ref fromEmail, ref toEmail, ref bccEmail, ref subject, ref body, ref alternateBody);
                                        if (String.IsNullOrEmpty(alternateBody.Trim()))
                                        {
                                            DotNetNuke.Services.Mail.Mail.SendMail(fromEmail, toEmail, bccEmail, subject, body, "", "", "", "", "", "");
                                        }
                                        else
                                        {
                                            DotNetNuke.Services.Mail.Mail.SendMail(fromEmail, toEmail, bccEmail, subject, alternateBody, "", DotNetNuke.Services.Mail.MailFormat.Html.ToString(), "", "", "", "");
                                        }
                                    }
                                }
                            }
                            else
                            {
                                if (Configuration.CommunicationSalesOrderInvoiceEmailActive)
                                {
                                    foreach (var so in salesOrderSet.SalesOrders)
                                    {
                                        string fromEmail = "", toEmail = "", bccEmail = "", subject = "", body = "", alternateBody = "";
                                        new CommunicationController().CreateSalesOrderInvoiceEmail(so, salesPayments, user, PortalId, ref fromEmail, ref toEmail, ref bccEmail, ref subject, ref body, ref alternateBody);
                                        if (String.IsNullOrEmpty(alternateBody.Trim()))
                                        {
                                            DotNetNuke.Services.Mail.Mail.SendMail(fromEmail, toEmail, bccEmail, subject, body, "", "", "", "", "", "");
                                        }
                                        else
                                        {
                                            DotNetNuke.Services.Mail.Mail.SendMail(fromEmail, toEmail, bccEmail, subject, alternateBody, "", DotNetNuke.Services.Mail.MailFormat.Html.ToString(), "", "", "", "");
                                        }
                                    }
                                }
                            }
                        }
                        catch
                        {
                        }
                        #endregion

                        #region Sales Order Alerts Email
                        try
                        {
                            // Alert emails are independent of the order type and go out for every
                            // sales order in the set whenever alerts are enabled.
                            if (Configuration.CommunicationSalesOrderAlertEmailActive)
                            {
                                foreach (var so in salesOrderSet.SalesOrders)
                                {
                                    string fromEmail = "", toEmail = "", bccEmail = "", subject = "", body = "", alternateBody = "";
                                    new CommunicationController().CreateSalesOrderAlertEmail(so, salesPayments, user, PortalId, ref fromEmail, ref toEmail, ref bccEmail, ref subject, ref body, ref alternateBody);
                                    if (String.IsNullOrEmpty(alternateBody.Trim()))
                                    {
                                        DotNetNuke.Services.Mail.Mail.SendMail(fromEmail, toEmail, bccEmail, subject, body, "", "", "", "", "", "");
                                    }
                                    else
                                    {
                                        DotNetNuke.Services.Mail.Mail.SendMail(fromEmail, toEmail, bccEmail, subject, alternateBody, "", DotNetNuke.Services.Mail.MailFormat.Html.ToString(), "", "", "", "");
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            DotNetNuke.Services.Exceptions.Exceptions.ProcessModuleLoadException(this, ex, false);
                        }
                        #endregion

                        // The confirmation URL carries the order GUID and the same transaction
                        // token that was stored before processing.
                        var urlParameters3 = new String[] 
                        {
                            Global.QueryStringKeys.SalesOrderGUID + "=" + salesOrderSet.SalesOrder.SalesOrderGUID.ToString(),
                            Global.QueryStringKeys.TransactionToken + "=" + ((SessionStore.GetValue(Global.SessionKeys.TransactionToken + PortalId.ToString())) == null ? null : (SessionStore.GetValue(Global.SessionKeys.TransactionToken + PortalId.ToString()).ToString()))
                        };
                        // The target tab is the one holding the Confirmation module definition,
                        // converted to its localized tab id.
                        var confirmationPostBackUrl = DotNetNuke.Common.Globals.NavigateURL(Util.GetLocalizedTabID(new Modules.ModuleController().GetModuleByDefinition(PortalId, Global.ModuleDefinitionNames.Confirmation).TabID, PortalId), null, urlParameters3);

                        // With the timeout flag set, the redirect is a startup script that changes
                        // window.location. Otherwise Response.Redirect is called with endResponse
                        // false, so the response is not ended at this point.
                        if (timeoutHasExpired)
                        {
                            Page.ClientScript.RegisterStartupScript(GetType(), "Redirect", "window.location.href='" + confirmationPostBackUrl + "';", true);
                        }
                        else
                        {
                            Response.Redirect(confirmationPostBackUrl, false);
                        }
                    }
                    else
                    {
                        // Reads the gateway response code of the credit payment. Code 1 means the
                        // browser must continue at the gateway, either through a redirect URL or a
                        // posted form.
                        if (salesPaymentCredit.PaymentGatewayResponseCode.Value == 1)
                        {
                            if (!String.IsNullOrEmpty(salesPaymentCredit.PaymentGatewayPaymentRedirectUrl))
                            {
                                // A redirect URL takes precedence over a form post, and the method
                                // returns so no message is added.
                                Response.Redirect(salesPaymentCredit.PaymentGatewayPaymentRedirectUrl, false);
                                return;
                            }
                            else if (!String.IsNullOrEmpty(salesPaymentCredit.PaymentGatewayPaymentFormPost))
                            {
                                // For a modal target, the form markup is retargeted to 'modal'.
                                // Then %27 becomes a quote, the literal backslash-r-backslash-n
                                // text is removed and escaped double quotes are unescaped, before
                                // the script is registered through ScriptManager on UpdatePanel1.
                                if (salesPaymentCredit.PaymentGatewayPaymentTarget == Global.HttpMethodType.Modal.ToString())
                                {
                                    var script = "<script type='text/javascript'>";
                                    var formPost = salesPaymentCredit.PaymentGatewayPaymentFormPost.Replace("form ", "form target='modal' ");
                                    formPost = formPost.Replace(@"%27", @"'");
                                    formPost = formPost.Replace(@"\r\n", @"");
                                    formPost = formPost.Replace(@"\""", @"""");
                                    script += formPost;
                                    script += "</script>";
                                    ScriptManager.RegisterStartupScript(UpdatePanel1, UpdatePanel1.GetType(), "Modal", script, false);
                                }
                                else
                                {
                                    // Otherwise the cleaned markup is appended to the body, and
                                    // the elements with class dnnClear found there are submitted
                                    // through jQuery on page load.
                                    var script = "<script type='text/javascript'>$('body').append(" + @"'" + salesPaymentCredit.PaymentGatewayPaymentFormPost.Replace(@"%27", @"'").Replace(@"\r\n", @"").Replace(@"\""", @"""") + "').find('.dnnClear').submit();</script>";
                                    Page.ClientScript.RegisterStartupScript(GetType(), "Form Post", script, false);
                                }
                                return;
                            }
                        }

                        // Code 100 shows the localized decline text followed by the gateway
                        // message. Codes 200 and 300 show the generic processing error. Both log
                        // the gateway message, and any other code adds no message.
                        if (salesPaymentCredit.PaymentGatewayResponseCode.Value == 100)
                        {
                            MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, DotNetNuke.Services.Localization.Localization.GetString(Global.LocalizedStrings.Message_PaymentDeclined, Global.FilePaths.LocalSharedResourceFile) + ": " + salesPaymentCredit.PaymentGatewayResponseMessage, DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.YellowWarning));
                            DotNetNuke.Services.Exceptions.Exceptions.ProcessModuleLoadException(this, new Exception(salesPaymentCredit.PaymentGatewayResponseMessage), false);
                        }
                        else if (salesPaymentCredit.PaymentGatewayResponseCode.Value == 200 || salesPaymentCredit.PaymentGatewayResponseCode.Value == 300)
                        {
                            MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, DotNetNuke.Services.Localization.Localization.GetString(Global.LocalizedStrings.Message_SalesOrderProcessingError, Global.FilePaths.LocalSharedResourceFile), DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.YellowWarning));
                            DotNetNuke.Services.Exceptions.Exceptions.ProcessModuleLoadException(this, new Exception(salesPaymentCredit.PaymentGatewayResponseMessage), false);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any uncaught failure in the steps above shows the generic processing-error
                    // warning and is logged. The warning does not include the exception text.
                    MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, DotNetNuke.Services.Localization.Localization.GetString(Global.LocalizedStrings.Message_SalesOrderProcessingError, Global.FilePaths.LocalSharedResourceFile), DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.YellowWarning));
                    DotNetNuke.Services.Exceptions.Exceptions.ProcessModuleLoadException(this, ex, false);
                }
            }
        }
    }
}
