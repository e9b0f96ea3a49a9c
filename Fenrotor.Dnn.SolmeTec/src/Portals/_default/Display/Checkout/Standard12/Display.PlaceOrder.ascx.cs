/*
 * Runs the final step of checkout: it captures the payment or purchase-order choice, checks and
 * prices the order, and hands it to a quote, gateway or purchase-order processor. A successful
 * result leads to fulfilment: setting up recurring billing, moving uploaded files, fraud scoring,
 * place-order actions, issuing rights and vouchers, clearing the cart, sending emails and going to
 * the confirmation page. An unpaid result instead follows the gateway's redirect or form post, or
 * shows its error. The method works on shared page fields (salesOrder, salesPayments, user,
 * salesOrderController) and on per-portal session entries. The payment list, user payment and
 * transaction token it writes to the session early are read back later in the same call, or in the
 * call that completes payment.
 */
using static Fenrotor.Business.Fenrotor.SolmeTec.Global;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Linq;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Content;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using DotNetNuke.Services.Search;
using DotNetNuke.Services.Search.Entities;
using Telerik.Web.UI;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;
using Fenrotor.Data.Linq;
using Fenrotor.Gateway;
using Fenrotor.Math.Units;
using Fenrotor.Security.Cryptography;
using Fenrotor.Text;
using Fenrotor.Web.UI;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard12
{
    public partial class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// Places the current order; alreadyPaid is true when control returns after payment was
        /// taken elsewhere, so payment capture is skipped and the confirmation page is reached
        /// through script on the parent window instead of a server redirect.
        /// </summary>
        private void ProcessOrder(bool alreadyPaid)
        {
            // Any exception that escapes the inner handlers ends here: the user sees the generic
            // processing-error text and the exception is logged, so the exception's own message is
            // never shown.
            try
            {
                // When alreadyPaid is true this block is skipped, and the payment list and the
                // session user payment from the earlier request are used as they stand.
                if (!alreadyPaid)
                {
                    // The purchase order number is copied on both branches, so it is saved even
                    // when paying by another method.
                    salesOrder.PurchaseOrderNumber = PurchaseOrderNumberTextBox.Text;
                    // The user payment is built from the order's billing fields and kept in the
                    // session; it is read back near the end of this method to set up recurring
                    // billing.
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
                    // Both timestamps are UTC, as are all other dates set in this method.
                    userPayment.UpdateDate = DateTime.UtcNow;
                    userPayment.CreateDate = DateTime.UtcNow;
                    // The radio list decides between taking a payment now and ordering on a
                    // purchase order; the same test is repeated later to choose the processor and
                    // the customer email.
                    if (SalesOrderMethodsRadioButtonList.SelectedValue == Global.SalesOrderMethod.Payment)
                    {
                        var salesPayment = new SalesPayment();
                        // Each attempt gets a new GUID, so a retried submission adds a new payment
                        // object rather than reusing an earlier one.
                        salesPayment.SalesPaymentGUID = Guid.NewGuid();
                        salesPayment.PaymentDate = DateTime.UtcNow;
                        salesPayment.CreateDate = DateTime.UtcNow;
                        salesPayment.UpdateDate = DateTime.UtcNow;
                        salesPayment.Origin = 1;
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
                        // The client address is recorded with the payment, and the same address is
                        // passed to checkout, validation and calculation below.
                        salesPayment.UserHostAddress = Request.UserHostAddress;
                        // If no payment method is selected, the empty value makes int.Parse throw
                        // a FormatException, and the user gets the generic error from the outer
                        // catch.
                        salesPayment.PaymentMethod = int.Parse(PaymentMethodRadioButtonList.SelectedValue);
                        // The gateway name is looked up from the chosen method for this portal; a
                        // non-empty name is what later marks this payment as the gateway payment.
                        salesPayment.PaymentGateway =
                            SalesPaymentController.Instance.GetPaymentGatewayByPaymentMethod(
                                (PaymentMethodType)Enum.ToObject(typeof(PaymentMethodType), salesPayment.PaymentMethod),
                                PortalId);
                        // Spaces are removed from the card number before it is validated,
                        // encrypted and cut down to a hint, so "1234 5678 9012 3456" is handled as
                        // 16 digits.
                        if (salesPayment.PaymentMethod == (int)PaymentMethodType.CreditCard)
                        {
                            // A failed check throws, which skips all processing, but the outer
                            // catch shows the generic processing error rather than this message.
                            if (!Processor.ValidateCreditCardNumber(CreditCardNumberTextBox.Text.Replace(" ", "")))
                            {
                                throw new ArgumentException("Invalid Credit Card number. Please enter a valid number.");
                            }
                            // The card number is encrypted with the configured key before it is
                            // stored on the payment, and the same key is used for the CVV and
                            // expiry fields.
                            salesPayment.CreditCardNumber = SymmetricStringCrypt.Encrypt(
                                CreditCardNumberTextBox.Text.Replace(" ", ""),
                                Configuration.DecryptedSecurityEncryptionKey);
                            // Remove(0, length - 4) keeps only the last four digits: for
                            // "1234567890123456" it removes 12 characters and leaves "3456".
                            salesPayment.CreditCardHint =
                                CreditCardNumberTextBox.Text.Replace(" ", "").Remove(
                                    0, CreditCardNumberTextBox.Text.Replace(" ", "").Length - 4);
                            // The CVV and both expiry parts are each encrypted with the same key
                            // as the card number.
                            salesPayment.CreditCardCvv =
                                SymmetricStringCrypt.Encrypt(CreditCardVerificationNumberTextBox.Text,
                                                             Configuration.DecryptedSecurityEncryptionKey);
                            salesPayment.CreditCardExpiryMonth =
                                SymmetricStringCrypt.Encrypt(ExpirationMonthDropDownList.SelectedValue,
                                                             Configuration.DecryptedSecurityEncryptionKey);
                            salesPayment.CreditCardExpiryYear =
                                SymmetricStringCrypt.Encrypt(ExpirationYearTextBox.Text,
                                                             Configuration.DecryptedSecurityEncryptionKey);
                        }
                        else if (salesPayment.PaymentMethod == 11)
                        {
                            // For payment method 11, the only extra detail taken is the value
                            // selected in the institution dropdown.
                            salesPayment.InstitutionNumber = InstitutionNumberDropDownList.SelectedValue;
                        }

                        // The user payment receives the already-encrypted values, so a saved
                        // payment profile holds the same ciphertext as the order payment.
                        userPayment.PaymentMethod = salesPayment.PaymentMethod;
                        if (salesPayment.PaymentMethod == (int)PaymentMethodType.CreditCard)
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

                        // Only an existing payment with method 7 is taken out before the new
                        // payment is appended; any other payments already in the list stay.
                        var salesPaymentToReplace = salesPayments.Where(r => r.PaymentMethod == 7).FirstOrDefault();
                        if (salesPaymentToReplace != null)
                        {
                            salesPayments.Remove(salesPaymentToReplace);
                        }
                        salesPayments.Add(salesPayment);

                        // The list and the user payment go to the session so that the return from
                        // the gateway, which runs with alreadyPaid true, can reuse them.
                        CartController.Instance.SetSalesPaymentSession(PortalId, salesPayments);
                        SessionStore.SetValue(Global.SessionKeys.UserPayment + "|" + PortalId, userPayment);
                    }
                    else
                    {
                        // For a purchase order the payment list is emptied, so later no payment
                        // has a gateway and salesPaymentWithGateway stays null.
                        userPayment.PaymentMethod = (int)PaymentMethodType.PurchaseOrder;
                        SessionStore.SetValue(Global.SessionKeys.UserPayment + "|" + PortalId, userPayment);
                        salesPayments.Clear();
                        CartController.Instance.SetSalesPaymentSession(PortalId, salesPayments);
                        SessionStore.SetValue(Global.SessionKeys.UserPayment + "|" + PortalId, userPayment);
                    }
                }

                // When the order cannot go to checkout, xe receives the message to show; returning
                // here leaves the order unsaved and unprocessed.
                XElement xe = null;
                if (!salesOrderController.IsAvailableForCheckout(salesOrder, user, Request.UserHostAddress, PortalId, ref xe))
                {
                    SummaryLabel.Text = ContentLocale.GetValue(xe);
                    return;
                }
                // Every validation failure is collected and shown together, joined by the result
                // type's delimiter; any single failure stops the process.
                List<ValidationResult> validationResults = salesOrderController.Validate(salesOrder, user, Request.UserHostAddress, PortalId);
                if (validationResults.Count > 0)
                {
                    SummaryLabel.Text = string.Join(ValidationResult.MessageDelimiter, validationResults.Select(r => r.Message).ToArray());
                    return;
                }

                // Totals are recalculated with the current payments before the order is saved, so
                // the stored amounts match what is sent for processing.
                CartController.Instance.CalculateAll(salesOrder, salesPayments, user, Request.UserHostAddress, PortalId);
                salesOrderController.Update(salesOrder);

                // The first payment that has a gateway name drives the unpaid path and the
                // recurring setup; it is null on the purchase-order path.
                SalesPayment salesPaymentWithGateway = salesPayments.Where(r => r.PaymentGateway != null && r.PaymentGateway != "").FirstOrDefault();

                // A new token is stored on every call under the key TransactionToken plus the
                // portal ID, with no separator, unlike the "|"-joined user payment key. The return
                // and confirmation URLs read it back, so both carry this call's token.
                string transactionTokenSessionKey = Global.SessionKeys.TransactionToken + PortalId;
                Guid transactionToken = Guid.NewGuid();
                SessionStore.SetValue(transactionTokenSessionKey, transactionToken.ToString());

                bool wasPaid = false;

                // A quoted product takes precedence over the selected method; only orders without
                // one follow the payment or purchase-order choice.
                if (salesOrder.HasQuotedProduct)
                {
                    wasPaid = CartController.Instance.ProcessQuotedOrder(salesOrder, PortalId, Context);
                }
                else if (SalesOrderMethodsRadioButtonList.SelectedValue == Global.SalesOrderMethod.Payment)
                {
                    // The browser return URL carries the Process action, the order GUID and the
                    // session token, so the returning request can identify the order and be
                    // matched to this session.
                    string[] siteReturnArgs = { Global.QueryStringKeys.PaymentReturnAction + "=Process",
                                            Global.QueryStringKeys.SalesOrderGUID + "=" + salesOrder.SalesOrderGUID,
                                            Global.QueryStringKeys.TransactionToken + "=" + SessionStore.GetValue(Global.SessionKeys.TransactionToken + PortalId)};
                    // Resolving against Request.Url turns the tab-relative link into an absolute
                    // URL that an outside gateway can call.
                    string siteReturnUrl = new Uri(Request.Url, Globals.NavigateURL(PortalSettings.ActiveTab.TabID, null, siteReturnArgs)).ToString();

                    // The silent-post URL has the Post action and the order GUID but no
                    // transaction token.
                    string[] silentPostArgs = { Global.QueryStringKeys.PaymentReturnAction + "=Post",
                                            Global.QueryStringKeys.SalesOrderGUID + "=" + salesOrder.SalesOrderGUID};
                    string silentPostUrl = new Uri(Request.Url, Globals.NavigateURL(PortalSettings.ActiveTab.TabID, null, silentPostArgs)).ToString();

                    // The frame return URL points at the payment handler with the portal ID and
                    // the URL-encoded gateway name; with no gateway payment it is null.
                    string iframeReturnUrl = salesPaymentWithGateway != null ? new Uri(Request.Url, Page.ResolveUrl(Global.PaymentWebHandlerFilePath
                       + "?" + Global.QueryStringKeys.PortalID + "=" + PortalId
                       + "&" + Global.QueryStringKeys.PaymentGateway + "=" + HttpUtility.UrlEncode(salesPaymentWithGateway.PaymentGateway))).ToString() : null;

                    // The processor returns whether payment was completed now; when it is not, the
                    // gateway fields read in the else branch below decide what happens next.
                    wasPaid = CartController.Instance.ProcessCheckoutPayment(salesOrder, salesPayments, user, PortalId, siteReturnUrl, silentPostUrl, iframeReturnUrl, alreadyPaid, Context);
                }
                else
                {
                    wasPaid = CartController.Instance.ProcessPurchaseOrder(salesOrder, PortalId, Context);
                }

                // Fulfilment runs only when the processor reports the order as paid or accepted;
                // everything else goes to the gateway-result handling at the end.
                if (wasPaid)
                {
                    // An order counts as recurring if any line's variant has a required product
                    // with a defer date or a positive defer interval; the loop stops at the first
                    // such line.
                    bool isRecurring = false;
                    RequiredProductController requiredProductController = new RequiredProductController();
                    foreach (SalesOrderDetail salesOrderDetail in salesOrder.SalesOrderDetails)
                    {
                        if(requiredProductController.GetRequiredProductsByProductVariant(salesOrderDetail.ProductVariantID).Where(r =>
                            r.DeferDate.HasValue ||
                            r.DeferInterval > 0).Any())
                        {
                            isRecurring = true;
                            break;
                        }
                    }
                    // Recurring billing needs a stored user payment, which is taken from the
                    // session entry written at capture time.
                    if (isRecurring || salesOrder.HasRecurringProduct)
                    {
                        UserPaymentController userPaymentController = new UserPaymentController();

                        UserPayment userPayment = (UserPayment)SessionStore.GetValue(Global.SessionKeys.UserPayment + "|" + PortalId);
                        if (salesPaymentWithGateway != null)
                        {
                            if (salesPaymentWithGateway.PaymentMethod == (int)PaymentMethodType.CreditCard)
                            {
                                // With tokenization on, the gateway creates a payment profile, the
                                // encrypted card fields are cleared and the gateway's payment,
                                // profile and hint values take their place.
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
                                        // If profile creation fails, the exception is logged and
                                        // the clearing lines above never run, so the user payment
                                        // keeps its encrypted card data.
                                        Exceptions.ProcessModuleLoadException(this, ex, false);
                                    }
                                }
                            }
                            else if (salesPaymentWithGateway.PaymentMethod == (int)PaymentMethodType.PayPal)
                            {
                                // For PayPal only the gateway payment number from the order
                                // payment is copied onto the user payment.
                                userPayment.PaymentNumber = salesPaymentWithGateway.PaymentGatewayPaymentNumber;
                            }
                        }

                        // An existing matching user payment is reused in place of inserting a new
                        // one, so a repeat customer does not collect duplicate stored payments.
                        UserPayment matchingUserPayment = userPaymentController.FindMatchingUserPayment(userPayment);
                        if (matchingUserPayment == null)
                        {
                            // Before a new record is inserted, the CVV is dropped unless the
                            // configuration allows storing it.
                            if (!Configuration.SecurityStoreCreditCardVerification)
                            {
                                userPayment.CreditCardCvv = null;
                            }
                            userPaymentController.Insert(userPayment);
                        }
                        else
                        {
                            // The recurring order is then tied to the stored record, not to the
                            // payment built during this checkout.
                            userPayment = matchingUserPayment;
                        }
                        new RecurringSalesOrderController().CreateRecurringSalesOrder(salesOrder, userPayment, PortalId);
                    }

                    // The folder is the mapped module folder plus "/Web_Uploads/", the portal ID
                    // and "Temp\"; for portal 0 it ends in "/Web_Uploads/0/Temp\".
                    string webUploadsFolder = Request.MapPath(Global.FilePaths.ModuleFolder) + "/Web_Uploads" + "/" + PortalId + "/" + @"Temp\";
                    // Files named in the order's form result and in each line's form result are
                    // moved out of that temporary folder.
                    CartController.Instance.MovePostedFiles(webUploadsFolder, salesOrder.DynamicFormResult);
                    foreach (SalesOrderDetail salesOrderDetail in salesOrder.SalesOrderDetails)
                    {
                        CartController.Instance.MovePostedFiles(webUploadsFolder, salesOrderDetail.DynamicFormResult);
                    }

                    try
                    {
                        // Fraud scoring is skipped when the session user context is "Admin"; a
                        // failure is logged without stopping the order.
                        if (Configuration.RiskMethodsFraudActive && SessionStore.GetValue<string>(Global.SessionKeys.UserContext) != "Admin")
                        {
                            RiskMethodController riskMethodController = new RiskMethodController();
                            // The completed-order event is registered before the score is
                            // requested, and the order is saved again to keep the score and
                            // gateway.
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

                    // The payments are reloaded from storage by order ID and replace the session
                    // list, so actions and emails below see the saved payment records.
                    salesPayments = new SalesPaymentController().GetSalesPaymentsBySalesOrder(salesOrder.SalesOrderID).ToList();

                    if (Configuration.CheckoutRunPlaceOrderActionRule)
                    {
                        // The order-level action runs once, then the variant action runs once per
                        // unit: a line with quantity 3 triggers three calls.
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
                        // The user cache is cleared after the actions so that changes they made to
                        // the user can be seen on the next request.
                        DataCache.ClearUserCache(salesOrder.PortalID, UserInfo.Username);
                    }

                    // Rights and vouchers are issued only when the order is completed or payment
                    // has been received; other statuses skip straight to cleanup.
                    if (salesOrder.Status == (int)SalesOrderStatusType.OrderCompleted || salesOrder.SalesPaymentStatus == (int)SalesPaymentStatusType.PaymentReceived)
                    {
                        List<Right> rights = new List<Right>();
                        RightController rightController = new RightController();
                        foreach (SalesOrderDetail salesOrderDetail in salesOrder.SalesOrderDetails)
                        {
                            ProductVariant productVariant = new ProductVariantController().GetProductVariant(salesOrderDetail.ProductVariantID);
                            if (productVariant.RightDefinitionID != null)
                            {
                                // The oldest unassigned rights for the variant's definition are
                                // taken, up to the line quantity.
                                List<Right> detailRights = rightController.GetUnassignedRights((int)productVariant.RightDefinitionID).OrderBy(r => r.CreateDate).Take(salesOrderDetail.Quantity).ToList();
                                // If too few are free, none are assigned for that line: with
                                // quantity 5 and 3 available, the shortage is logged and the line
                                // is skipped.
                                if (detailRights.Count < salesOrderDetail.Quantity)
                                {
                                    Exceptions.ProcessModuleLoadException(this, new InvalidOperationException("Rights Unavailable"), false);
                                    continue;
                                }
                                for (int i = 0; i < salesOrderDetail.Quantity; i++)
                                {
                                    // Each taken right is bound to the ordering user, the order
                                    // line and the current time, then saved one by one.
                                    detailRights[i].AssignedUserID = salesOrder.UserID.Value;
                                    detailRights[i].IssueDate = DateTime.UtcNow;
                                    detailRights[i].UpdateDate = DateTime.UtcNow;
                                    detailRights[i].SalesOrderDetailID = salesOrderDetail.SalesOrderDetailID;
                                    rightController.Update(detailRights[i]);
                                }
                                // The assigned rights are collected so that the receipt emails
                                // below can list them.
                                rights.AddRange(detailRights);
                            }
                        }

                        try
                        {
                            // Rights emails are sent per order in salesOrder.SalesOrders, each
                            // receiving the rights whose line ID equals that order's first line.
                            if (rights.Count > 0 && Configuration.CommunicationRightReceiptEmailActive)
                            {
                                foreach (SalesOrder so in salesOrder.SalesOrders)
                                {
                                    List<Right> rightsSo = rights.Where(r => r.SalesOrderDetailID == so.SalesOrderDetails.FirstOrDefault().SalesOrderDetailID).ToList();
                                    if (rightsSo.Count > 0)
                                    {
                                        string from = "";
                                        string to = "";
                                        string replyTo = "";
                                        string subject = "";
                                        string body = "";
                                        string bcc = "";
                                        new CommunicationController().CreateRightReceiptEmail(so, rightsSo, user, PortalId, out from, out to, out replyTo, out subject, out body, out bcc);
                                        // Which SendMail argument list is used depends on whether
                                        // the generated bcc is blank after trimming.
                                        if (string.IsNullOrEmpty(bcc.Trim()))
                                        {
                                            DotNetNuke.Services.Mail.Mail.SendMail(from, to, replyTo, subject, body, "", "", "", "", "", "");
                                        }
                                        else
                                        {
                                            DotNetNuke.Services.Mail.Mail.SendMail(from, to, replyTo, subject, bcc, "", "HTML", "", "", "", "");
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Email failures are logged and do not undo the rights already
                            // assigned.
                            Exceptions.ProcessModuleLoadException(this, ex, false);
                        }

                        // One voucher is issued per unit of each line whose variant has a voucher
                        // definition, with the definition's amount as both current and initial
                        // value.
                        List<Voucher> vouchers = new List<Voucher>();
                        VoucherController voucherController = new VoucherController();
                        VoucherHistoryController voucherHistoryController = new VoucherHistoryController();
                        foreach (SalesOrderDetail salesOrderDetail in salesOrder.SalesOrderDetails)
                        {
                            ProductVariant productVariant = new ProductVariantController().GetProductVariant(salesOrderDetail.ProductVariantID);
                            if (productVariant.VoucherDefinitionID != null)
                            {
                                VoucherDefinition voucherDefinition = new VoucherDefinitionController().GetVoucherDefinition((int)productVariant.VoucherDefinitionID);
                                for (int i = 0; i < salesOrderDetail.Quantity; i++)
                                {
                                    Voucher voucher = new Voucher();
                                    voucher.VoucherDefinitionID = voucherDefinition.VoucherDefinitionID;
                                    voucher.Amount = voucherDefinition.Amount;
                                    voucher.Status = (int)VoucherStatusType.Issued;
                                    voucher.AssignedUserID = salesOrder.UserID.Value;
                                    voucher.Deleted = false;
                                    voucher.AdminNotes = null;
                                    voucher.PortalID = PortalId;
                                    voucher.UpdateDate = DateTime.UtcNow;
                                    // The code is made from a new GUID's 16 bytes in base32, which
                                    // take at least 26 characters; the first 16 are kept,
                                    // uppercased and encrypted before saving.
                                    voucher.Code = StringCrypt.Encrypt(StringConvert.ToBase32String(Guid.NewGuid().ToByteArray()).Substring(0, 16).ToUpper(), Configuration.DecryptedSecurityEncryptionKey);
                                    voucher.InitialAmount = voucherDefinition.Amount;
                                    voucher.IssueDate = DateTime.UtcNow;
                                    voucher.CreateDate = DateTime.UtcNow;
                                    voucher.SalesOrderDetailID = salesOrderDetail.SalesOrderDetailID;
                                    // The history row below reads voucher.VoucherID after this
                                    // insert, so the insert has to come first.
                                    voucherController.Insert(voucher);

                                    VoucherHistory voucherHistory = new VoucherHistory();
                                    // The issue history entry records the full voucher amount as
                                    // its adjustment.
                                    voucherHistory.AmountAdjustment = voucher.Amount;
                                    voucherHistory.CreateDate = DateTime.UtcNow;
                                    voucherHistory.HistoryDate = DateTime.UtcNow;
                                    voucherHistory.Operation = (int)VoucherHistoryOperationType.Issue;
                                    voucherHistory.UpdateDate = DateTime.UtcNow;
                                    voucherHistory.VoucherID = voucher.VoucherID;
                                    voucherHistoryController.Insert(voucherHistory);

                                    // Promotions are worked out per voucher after it and its
                                    // history are saved.
                                    voucherController.CalculateVoucherPromotion(voucher, PortalId, user, Request.UserHostAddress);

                                    vouchers.Add(voucher);
                                }
                            }
                        }

                        try
                        {
                            // All vouchers from the order go into a single receipt email.
                            if (vouchers.Count > 0 && Configuration.CommunicationVoucherReceiptEmailActive)
                            {
                                string from = "";
                                string to = "";
                                string replyTo = "";
                                string subject = "";
                                string body = "";
                                string bcc = "";
                                new CommunicationController().CreateVoucherReceiptEmail(salesOrder, vouchers, user, PortalId, out from, out to, out replyTo, out subject, out body, out bcc);
                                if (string.IsNullOrEmpty(bcc.Trim()))
                                {
                                    DotNetNuke.Services.Mail.Mail.SendMail(from, to, replyTo, subject, body, "", "", "", "", "", "");
                                }
                                else
                                {
                                    DotNetNuke.Services.Mail.Mail.SendMail(from, to, replyTo, subject, bcc, "", "HTML", "", "", "", "");
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Exceptions.ProcessModuleLoadException(this, ex, false);
                        }
                    }

                    // The cart cookie, payment session and wish list are cleared only after
                    // fulfilment; the transaction token stays in the session because the
                    // confirmation URL below reads it.
                    CartController.Instance.DeleteCartCookie(PortalId);
                    CartController.Instance.ClearSalesPaymentSession(PortalId);
                    SessionStore.SetValue(Global.SessionKeys.WishListID + "|" + PortalId, null);

                    try
                    {
                        // Only one customer email is sent: a quote email for quote status,
                        // otherwise a receipt for the payment method, otherwise an invoice.
                        if (salesOrder.Status == (int)SalesOrderStatusType.Quote)
                        {
                            if (Configuration.CommunicationSalesOrderQuoteEmailActive)
                            {
                                string from = "";
                                string to = "";
                                string replyTo = "";
                                string subject = "";
                                string body = "";
                                string bcc = "";
                                new CommunicationController().CreateSalesOrderQuoteEmail(salesOrder, salesPayments, user, PortalId, out from, out to, out replyTo, out subject, out body, out bcc);
                                if (string.IsNullOrEmpty(bcc.Trim()))
                                {
                                    DotNetNuke.Services.Mail.Mail.SendMail(from, to, replyTo, subject, body, "", "", "", "", "", "");
                                }
                                else
                                {
                                    DotNetNuke.Services.Mail.Mail.SendMail(from, to, replyTo, subject, bcc, "", "HTML", "", "", "", "");
                                }
                            }
                        }
                        else if (SalesOrderMethodsRadioButtonList.SelectedValue == Global.SalesOrderMethod.Payment)
                        {
                            if (Configuration.CommunicationSalesOrderReceiptEmailActive)
                            {
                                string from = "";
                                string to = "";
                                string replyTo = "";
                                string subject = "";
                                string body = "";
                                string bcc = "";
                                new CommunicationController().CreateSalesOrderReceiptEmail(salesOrder, salesPayments, user, PortalId, out from, out to, out replyTo, out subject, out body, out bcc);
                                if (string.IsNullOrEmpty(bcc.Trim()))
                                {
                                    DotNetNuke.Services.Mail.Mail.SendMail(from, to, replyTo, subject, body, "", "", "", "", "", "");
                                }
                                else
                                {
                                    DotNetNuke.Services.Mail.Mail.SendMail(from, to, replyTo, subject, bcc, "", "HTML", "", "", "", "");
                                }
                            }
                        }
                        else
                        {
                            if (Configuration.CommunicationSalesOrderInvoiceEmailActive)
                            {
                                string from = "";
                                string to = "";
                                string replyTo = "";
                                string subject = "";
                                string body = "";
                                string bcc = "";
                                new CommunicationController().CreateSalesOrderInvoiceEmail(salesOrder, salesPayments, user, PortalId, out from, out to, out replyTo, out subject, out body, out bcc);
                                if (string.IsNullOrEmpty(bcc.Trim()))
                                {
                                    DotNetNuke.Services.Mail.Mail.SendMail(from, to, replyTo, subject, body, "", "", "", "", "", "");
                                }
                                else
                                {
                                    DotNetNuke.Services.Mail.Mail.SendMail(from, to, replyTo, subject, bcc, "", "HTML", "", "", "", "");
                                }
                            }
                        }
                    }
                    catch
                    {
                    }


                    try
                    {
                        // The alert email is sent for every successful order, whatever method was
                        // used; failures are logged.
                        if (Configuration.CommunicationSalesOrderAlertEmailActive)
                        {
                            string from = "";
                            string to = "";
                            string replyTo = "";
                            string subject = "";
                            string body = "";
                            string bcc = "";
                            new CommunicationController().CreateSalesOrderAlertEmail(salesOrder, salesPayments, user, PortalId,
                                                                                     out from, out to, out replyTo, out subject,
                                                                                     out body, out bcc);
                            if (string.IsNullOrEmpty(bcc.Trim()))
                            {
                                DotNetNuke.Services.Mail.Mail.SendMail(from, to, replyTo, subject, body, "", "", "", "", "", "");
                            }
                            else
                            {
                                DotNetNuke.Services.Mail.Mail.SendMail(from, to, replyTo, subject, bcc, "", "HTML", "", "", "", "");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Exceptions.ProcessModuleLoadException(this, ex, false);
                    }

                    // The confirmation URL carries the order GUID and the session token, and
                    // points at the localized tab that holds the confirmation module.
                    string[] confirmationUrlArgs = { Global.QueryStringKeys.SalesOrderGUID + "=" + salesOrder.SalesOrderGUID,
                                                 Global.QueryStringKeys.TransactionToken + "=" + SessionStore.GetValue(Global.SessionKeys.TransactionToken + PortalId)};
                    string confirmationUrl = Globals.NavigateURL(Util.GetLocalizedTabID(new ModuleController().GetModuleByDefinition(PortalId, Global.ModuleDefinitionNames.Confirmation).TabID, PortalId), null, confirmationUrlArgs);

                    // With alreadyPaid, this page is running inside a frame, so a script waits
                    // 2000 ms and then moves the parent window to the confirmation page.
                    if (alreadyPaid)
                    {
                        Page.ClientScript.RegisterStartupScript(GetType(), "CloseParent", "setTimeout(\"var winref = window.parent;  winref.location.href='" + confirmationUrl + "'\", 2000);", true);
                    }
                    else
                    {
                        // Passing false lets the response go on without ending the request, which
                        // is why nothing else runs after this in the method.
                        Response.Redirect(confirmationUrl, false);
                    }
                }
                else
                {
                    // When not paid, response code 1 sends the user on to the gateway, either by
                    // redirect URL or by the form markup it returned.
                    if (salesPaymentWithGateway.PaymentGatewayResponseCode.Value == 1)
                    {
                        if (!string.IsNullOrEmpty(salesPaymentWithGateway.PaymentGatewayPaymentRedirectUrl))
                        {
                            Response.Redirect(salesPaymentWithGateway.PaymentGatewayPaymentRedirectUrl, false);
                            return;
                        }
                        if (!string.IsNullOrEmpty(salesPaymentWithGateway.PaymentGatewayPaymentFormPost))
                        {
                            // For target "1", the gateway's form is changed to submit itself on
                            // load into the top window, and it is registered through the script
                            // manager for UpdatePanel1.
                            if (salesPaymentWithGateway.PaymentGatewayPaymentTarget == "1")
                            {
                                string script = "window.onload = function () { document.getElementById('paymentForm').submit(); }";
                                // The replacements put the auto-submit script in the head, prefix
                                // the title and give the form the id paymentForm and target _top,
                                // which the script needs.
                                string html = salesPaymentWithGateway.PaymentGatewayPaymentFormPost.Replace("<head>", "<head><script type='text/javascript'>" + script + "</script> ").Replace("<title>", "<title>Redirecting... ").Replace("<form ", "<form id='paymentForm' target='_top' ");
                                string formHtml = script + "</script>" + html + @"</script>";
                                ScriptManager.RegisterStartupScript(UpdatePanel1, UpdatePanel1.GetType(), "LoadForm", formHtml, true);
                            }
                            else
                            {
                                // Since the markup is registered with script tags added, wrapping
                                // it in a closing and an opening script tag places the gateway
                                // markup outside the generated script element.
                                string html = "</script>" + salesPaymentWithGateway.PaymentGatewayPaymentFormPost.Replace("<head>", "<head>").Replace("<body>", "<body>") + "<script type='text/javascript' language='javascript'>";
                                Page.ClientScript.RegisterStartupScript(GetType(), "regBlockScript", html, true);
                                return;
                            }
                        }
                    }
                    // Code 100 shows the declined text with the gateway's message; codes 200 and
                    // 300 show the generic error and log the gateway message. Any other code
                    // leaves the summary unchanged.
                    if (salesPaymentWithGateway.PaymentGatewayResponseCode.Value == 100) { SummaryLabel.Text = Localization.GetString(Global.LocalizedStrings.Message_PaymentDeclined, Global.FilePaths.LocalSharedResourceFile) + ": " + salesPaymentWithGateway.PaymentGatewayResponseMessage; }
                    else if (salesPaymentWithGateway.PaymentGatewayResponseCode.Value == 200 || salesPaymentWithGateway.PaymentGatewayResponseCode.Value == 300) { SummaryLabel.Text = Localization.GetString(Global.LocalizedStrings.Message_SalesOrderProcessingError, Global.FilePaths.LocalSharedResourceFile); Exceptions.ProcessModuleLoadException(this, new Exception(salesPaymentWithGateway.PaymentGatewayResponseMessage), false); }
                }
            }
            catch (Exception ex)
            {
                // Errors from anywhere in the method, including the invalid-card
                // ArgumentException, end here.
                SummaryLabel.Text = Localization.GetString(Global.LocalizedStrings.Message_SalesOrderProcessingError, Global.FilePaths.LocalSharedResourceFile);
                Exceptions.ProcessModuleLoadException(this, ex, false);
            }
        }
    }
}
