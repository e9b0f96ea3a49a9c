/*
 * Places the current order at the end of checkout, working on the salesOrder, salesPayments, user
 * and salesOrderController fields that the rest of this partial class keeps. When the caller says
 * no payment is required yet, it first builds payment records from the form and puts them in
 * session. It then validates the order, recalculates it, saves it, and sends it to the quote,
 * checkout-payment or purchase-order process. On success it handles recurring payment profiles,
 * uploaded files, fraud scoring, place-order actions, rights, vouchers and emails, then sends the
 * browser to the confirmation page. On failure it forwards the browser to the gateway's redirect
 * or form post, or shows a message, and any exception becomes a generic error in SummaryLabel.
 */
using static Fenrotor.Business.Fenrotor.SolmeTec.Global;
using System;
using System.Linq;
using System.Data.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Linq;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Services.Exceptions;
using Fenrotor.Data.Linq;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Gateway;

using System.Collections.Generic;
using DotNetNuke.Common.Utilities;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard11
{
    public partial class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// When paymentRequired is false, payment details are read from this form before anything
        /// else. When it is true, the existing salesPayments list is used as it stands and the
        /// confirmation redirect is done by client script. The flag is also passed on to
        /// ProcessCheckoutPayment.
        /// </summary>
        private void SubmitSalesOrder(bool paymentRequired)
        {
            // Every exception thrown in this block, including the invalid card number
            // ArgumentException, ends in the outer catch. That catch shows a localized processing
            // error and logs the exception.
            try
            {

                if (!paymentRequired)
                {
                    // The purchase order number is copied whatever method is selected, so it is
                    // saved with the order in both branches.
                    salesOrder.PurchaseOrderNumber = PurchaseOrderNumberTextBox.Text;
                    
                    // userPayment copies the billing details so it can be saved later as a
                    // reusable payment profile. It is kept in session under a key that depends on
                    // the order method, and the Billing key is read back when recurring or
                    // deferred products need a stored profile.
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
                    userPayment.UpdateDate = System.DateTime.UtcNow;
                    userPayment.CreateDate = System.DateTime.UtcNow;

					// ToString("d") turns the enum into its integer text, which is the form the
					// radio list values use, so the comparison works on the selected value string.
					if (SalesOrderMethodsRadioButtonList.SelectedValue == Global.SalesOrderMethodType.Checkout.ToString("d"))
					{

						// Amount takes the order total as it stands now. CalculateAll further down
						// runs with this payment in the list before anything is sent to a gateway.
						SalesPayment salesPayment = new SalesPayment();
						salesPayment.SalesPaymentGUID = System.Guid.NewGuid();
						salesPayment.PaymentDate = System.DateTime.UtcNow;
						salesPayment.CreateDate = System.DateTime.UtcNow;
						salesPayment.UpdateDate = System.DateTime.UtcNow;
						salesPayment.Origin = 1; //Storefront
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
						// int.Parse throws if the selected value is not an integer, so a missing
						// selection ends in the outer catch. The parsed method then chooses the
						// gateway name.
						salesPayment.PaymentMethod = int.Parse(PaymentMethodRadioButtonList.SelectedValue);
						// The gateway name set here is what later marks this payment as the
						// processing payment that drives the continue URL and the failure
						// handling.
						salesPayment.PaymentGateway = SalesPaymentController.Instance.GetPaymentGatewayByPaymentMethod((PaymentMethodType)Enum.ToObject(typeof(PaymentMethodType), salesPayment.PaymentMethod), PortalId);

						//Credit Card
						if (salesPayment.PaymentMethod == (int)PaymentMethodType.CreditCard)
						{
							//Validate Credit Card Number
							if (
								!Fenrotor.Gateway.Processor.ValidateCreditCardNumber(
									CreditCardNumberTextBox.Text.Replace("-", "")))
							{
								// This ArgumentException is not shown as is; the outer catch
								// replaces it with the generic processing error message.
								throw new ArgumentException("invalid credit card number.");
							}
							// The card number is stored only in encrypted form, using the
							// configured key, with spaces removed first.
							salesPayment.CreditCardNumber =
								Fenrotor.Security.Cryptography.SymmetricStringCrypt.Encrypt(
                                    CreditCardNumberTextBox.Text.Replace(" ", "")
									, Configuration.DecryptedSecurityEncryptionKey
                                    );
							// The hint keeps the last four digits by removing everything before
							// them. For "4111111111111111", which has 16 characters, Remove(0, 12)
							// leaves "1111".
							salesPayment.CreditCardHint =
								CreditCardNumberTextBox.Text.Replace(" ", "").Remove(0,
																					  CreditCardNumberTextBox.Text.Length - 4);
							// The CVV, the expiry month and the expiry year are each encrypted
							// separately with the same configured key.
							salesPayment.CreditCardCvv =
								Fenrotor.Security.Cryptography.SymmetricStringCrypt.Encrypt(
									CreditCardVerificationNumberTextBox.Text
									, Configuration.DecryptedSecurityEncryptionKey
                                    );
							salesPayment.CreditCardExpiryMonth =
								Fenrotor.Security.Cryptography.SymmetricStringCrypt.Encrypt(
									ExpirationMonthDropDownList.SelectedValue
									, Configuration.DecryptedSecurityEncryptionKey
                                    );
							salesPayment.CreditCardExpiryYear =
								Fenrotor.Security.Cryptography.SymmetricStringCrypt.Encrypt(
									ExpirationYearTextBox.Text
									, Configuration.DecryptedSecurityEncryptionKey
                                    );
						}
						else if(salesPayment.PaymentMethod == (int)PaymentMethodType.BankTransfer)
						{
							// Bank transfers store only the institution chosen in the drop-down;
							// no card fields are set.
							salesPayment.InstitutionNumber = InstitutionNumberDropDownList.SelectedValue;
						}

						// The profile gets the same method and the same encrypted values as the
						// payment, so the stored profile matches what was charged.
						userPayment.PaymentMethod = salesPayment.PaymentMethod;

						if (salesPayment.PaymentMethod == (int)PaymentMethodType.CreditCard)
						{
							userPayment.CreditCardNumber = salesPayment.CreditCardNumber;
							userPayment.CreditCardHint = salesPayment.CreditCardHint;
							userPayment.CreditCardExpiryMonth = salesPayment.CreditCardExpiryMonth;
							userPayment.CreditCardExpiryYear = salesPayment.CreditCardExpiryYear;
							userPayment.CreditCardCvv = salesPayment.CreditCardCvv;
						}
						else if	(salesPayment.PaymentMethod == (int)PaymentMethodType.BankTransfer)
						{
							userPayment.InstitutionNumber = salesPayment.InstitutionNumber;
						}

						// Check if there is a sales payment with the same creeditcardnumber, if so remove it
						SalesPayment salesPaymentToRemove = salesPayments.Where(p => p.CreditCardNumber != null && p.CreditCardNumber.Trim() == salesPayment.CreditCardNumber.Trim()).FirstOrDefault();
						if (salesPaymentToRemove != null)
						{
							salesPayments.Remove(salesPaymentToRemove);
						}
						// Add the new salespayment
						salesPayments.Add(salesPayment);

						// The updated list is written back to the cart's payment session so later
						// steps and pages see the same payments.
						CartController.Instance.SetSalesPaymentSession(PortalId, salesPayments);

						// This Billing-keyed entry is the one read back after a successful payment
						// to create or reuse a saved payment profile.
						SessionStore.SetValue(
							Global.SessionKeys.UserPayment + Global.DefaultDictionaryKeys.Billing + PortalId,
							userPayment);

					}
					else
					{
						// The purchase order branch marks the profile as PurchaseOrder and keeps
						// it under the PurchaseOrder key, apart from the Billing key.
						userPayment.PaymentMethod = (int)PaymentMethodType.PurchaseOrder;

						SessionStore.SetValue(
							Global.SessionKeys.UserPayment + Global.DefaultDictionaryKeys.PurchaseOrder + PortalId,
							userPayment);
						// Clearing the list leaves no gateway payment, so processingPayment below
						// is null for purchase orders placed from this form.
						salesPayments.Clear();
						CartController.Instance.SetSalesPaymentSession(PortalId, salesPayments);

						SessionStore.SetValue(
							Global.SessionKeys.UserPayment + Global.DefaultDictionaryKeys.PurchaseOrder + PortalId,
							userPayment);
					}
				}

				// IsAvailableForCheckout fills this ref element with a localized message when the
				// order cannot be checked out.
				XElement validationMessageElement = null;
                if (!salesOrderController.IsAvailableForCheckout(salesOrder, user, Request.UserHostAddress, PortalId, ref validationMessageElement))
                {
                    // The message is resolved for the current locale, and the method stops before
                    // anything is saved or charged.
                    SummaryLabel.Text = Fenrotor.Data.Dnn.ContentLocale.GetValue(validationMessageElement);
                    return;
                }

                // Validate returns every problem it finds. Any result stops the submit, and all
                // messages are shown together, joined by line breaks.
                List<ValidationResult> messages = salesOrderController.Validate(salesOrder, user, Request.UserHostAddress, PortalId);
                if (messages.Count > 0)
                {
                    SummaryLabel.Text = string.Join("<br />", messages.Select(m => m.Message).ToArray());
                    return;
                }
                // Totals are recalculated with the current payments, then saved, so the order is
                // stored with its final amounts before any payment is processed.
                CartController.Instance.CalculateAll(salesOrder, salesPayments, user, Request.UserHostAddress, PortalId);
                salesOrderController.Update(salesOrder);

				// The first payment with a non-empty gateway name drives the gateway URLs and, on
				// failure, the response handling. It is null when no payment has a gateway.
				SalesPayment processingPayment = salesPayments.Where(p => p.PaymentGateway != null && p.PaymentGateway != "").FirstOrDefault();

                // Each submit stores a fresh GUID token. It is added to the success URL and the
                // confirmation URL so a later request can carry it back.
                string transactionTokenSessionKey = Global.SessionKeys.TransactionToken + Global.DefaultDictionaryKeys.Unspecified + PortalId;
                SessionStore.SetValue(transactionTokenSessionKey, Guid.NewGuid().ToString());
                
				bool paymentSuccessful = false;

                // Orders with a quoted product always go to quote processing, whatever order
                // method is selected.
                if (salesOrder.HasQuotedProduct)
                {
                    paymentSuccessful = CartController.Instance.ProcessQuotedOrder(
                        salesOrder
                        , PortalId
                        , this.Context);
                }
                else if (SalesOrderMethodsRadioButtonList.SelectedValue == Global.SalesOrderMethodType.Checkout.ToString("d"))
				{
					// The success URL carries the success action, the order GUID and the token.
					// Resolving NavigateURL against Request.Url makes it an absolute URL a gateway
					// can call back.
					string[] successParams = { Global.QueryStringKeys.PaymentReturnAction + "=success", Global.QueryStringKeys.SalesOrderGUID + "=" + salesOrder.SalesOrderGUID, Global.QueryStringKeys.TransactionToken + "=" + SessionStore.GetValue(Global.SessionKeys.TransactionToken + Global.DefaultDictionaryKeys.Unspecified + PortalId) };
					string successUrl = new Uri(Request.Url, DotNetNuke.Common.Globals.NavigateURL(PortalSettings.ActiveTab.TabID, null, successParams)).ToString();

					// The cancel URL carries only the cancel action and the order GUID, without
					// the token.
					string[] cancelParams = { Global.QueryStringKeys.PaymentReturnAction + "=cancel", Global.QueryStringKeys.SalesOrderGUID + "=" + salesOrder.SalesOrderGUID };
					string cancelUrl = new Uri(Request.Url, DotNetNuke.Common.Globals.NavigateURL(PortalSettings.ActiveTab.TabID, null, cancelParams)).ToString();

					// The continue URL points the gateway to the payment web handler, with the
					// portal id and the URL-encoded gateway name. It is null when there is no
					// processing payment.
					string continueUrl =
						processingPayment == null
						? null
						: new Uri(Request.Url, Page.ResolveUrl(Global.PaymentWebHandlerFilePath + "?" + Global.QueryStringKeys.PortalID + "=" + PortalId + "&" + Global.QueryStringKeys.PaymentGateway + "=" + HttpUtility.UrlEncode(processingPayment.PaymentGateway))).ToString();

					// A false result is not always final: the failure branch below checks whether
					// the gateway asked for a redirect or a form post.
					paymentSuccessful = CartController.Instance.ProcessCheckoutPayment(
						salesOrder
						, salesPayments
						, user
						, PortalId
						, successUrl
						, cancelUrl
                        , continueUrl
                        , paymentRequired
                        , this.Context
						);
				}
				else
				{
					// Purchase orders are processed without any gateway payment.
					paymentSuccessful = CartController.Instance.ProcessPurchaseOrder(
						salesOrder
						, PortalId
                        , this.Context
						);
				}

				if (paymentSuccessful)
				{
					// process digital objects - only process if there is a required product
					bool requiredProductExists = false;
					RequiredProductController requiredProductController = new RequiredProductController();
					foreach (SalesOrderDetail sod in salesOrder.SalesOrderDetails)
					{
						if (requiredProductController.GetRequiredProductsByProductVariant(sod.ProductVariantID).Where(rp => rp.DeferDate.HasValue || rp.DeferInterval > 0).Any())
						{
							requiredProductExists = true;
							break;
						}
					}

					// A saved payment profile and a recurring order are needed when a deferred
					// required product exists or any order line is marked recurring.
					if (requiredProductExists || salesOrder.SalesOrderDetails.Where(sod => sod.RecurringOption == true).Count() > 0)
					{
						UserPaymentController userPaymentController = new UserPaymentController();
						// This reads the profile stored under the Billing key when the form was
						// submitted.
						UserPayment checkoutPayment = (UserPayment)SessionStore.GetValue(Global.SessionKeys.UserPayment + Global.DefaultDictionaryKeys.Billing + PortalId);

						if (processingPayment != null)
						{
							if (processingPayment.PaymentMethod == (int)PaymentMethodType.CreditCard)
							{
								// In token mode the gateway creates a stored payment. The raw card
								// fields are then cleared and replaced by the gateway's payment
								// number, profile number and hint. If creation fails, the error is
								// logged and the card fields stay as they were.
								if (Configuration.PaymentMethodsCreditCardTokenActive)
								{
									try
									{
										UserPaymentController.Instance.CreatePayment(checkoutPayment, PortalId);
										checkoutPayment.CreditCardNumber = null;
										checkoutPayment.CreditCardExpiryMonth = null;
										checkoutPayment.CreditCardExpiryYear = null;
										checkoutPayment.CreditCardHint = null;
										checkoutPayment.CreditCardCvv = null;
										checkoutPayment.PaymentNumber = checkoutPayment.PaymentGatewayPaymentNumber;
										checkoutPayment.ProfileNumber = checkoutPayment.PaymentGatewayProfileNumber;
										checkoutPayment.PaymentHint = checkoutPayment.PaymentGatewayPaymentHint;
									}
									catch (Exception exc)
									{
										Exceptions.ProcessModuleLoadException(this, exc, false);
									}
								}
							}
							else if (processingPayment.PaymentMethod == (int)PaymentMethodType.Manual)
							{
								// For manual payments only the gateway payment number is copied to
								// the profile.
								checkoutPayment.PaymentNumber = processingPayment.PaymentGatewayPaymentNumber;
							}
						}

						// An existing profile that matches is reused instead of inserting a
						// duplicate, and the recurring order is linked to whichever profile wins.
						UserPayment existingPayment = userPaymentController.FindMatchingUserPayment(checkoutPayment);
						if (existingPayment == null)
						{
							if (!Configuration.SecurityStoreCreditCardVerification)
							{
								// The CVV is removed before saving a new profile unless the
								// configuration allows keeping it.
								checkoutPayment.CreditCardCvv = null;
							}
							userPaymentController.Insert(checkoutPayment);
						}
						else
						{
							checkoutPayment = existingPayment;
						}

						//update recurring order table
						RecurringSalesOrderController recurringSalesOrderController = new RecurringSalesOrderController();
						// The recurring order is created from this order and the chosen profile.
						recurringSalesOrderController.CreateRecurringSalesOrder(salesOrder, checkoutPayment, PortalId);
					}

					//process any form attachments
					string checkoutUploadFilePath = Request.MapPath(Global.FilePaths.ModuleFolder) + "/Uploads/Checkout/" + PortalId + "/";
					// Files from the order-level form result are moved first, then files from each
					// line's own form result.
					CartController.Instance.MovePostedFiles(checkoutUploadFilePath, salesOrder.DynamicFormResult);
					foreach (SalesOrderDetail salesOrderDetail in salesOrder.SalesOrderDetails)
					{
						CartController.Instance.MovePostedFiles(checkoutUploadFilePath, salesOrderDetail.DynamicFormResult);
					}

					try
					{
						// Fraud scoring is skipped when the session user context is
						// "administration". The score and the gateway name are saved with a second
						// Update, and any failure is logged without stopping the order.
						if (Configuration.RiskMethodsFraudActive && SessionStore.GetValue<string>(Global.SessionKeys.UserContext) != "administration")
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

					SalesPaymentController salesPaymentController = new SalesPaymentController();
					// Payments are reloaded from the database for this order and replace the
					// session list. The place-order actions and emails below therefore work on the
					// saved payment records.
					salesPayments = salesPaymentController.GetSalesPaymentsBySalesOrder(salesOrder.SalesOrderID).ToList();

					// The order-level action runs once. The variant action then runs once per
					// unit, so a line with quantity 3 makes three calls.
					if (Configuration.CheckoutRunPlaceOrderActionRule)
					{
						salesOrderController.PlaceOrderAction(
							salesOrder
							, salesPayments
							, user
							, Request.UserHostAddress
							, PortalId
							);

						ProductVariantController productVariantController = new ProductVariantController();
						foreach (SalesOrderDetail salesOrderDetail in salesOrder.SalesOrderDetails)
						{
							ProductVariant productVariant = productVariantController.GetProductVariant(salesOrderDetail.ProductVariantID);

							for (int i = 0; i < salesOrderDetail.Quantity; i++)
							{
								productVariantController.PlaceOrderAction(
									salesOrderDetail
									, salesOrder
									, salesPayments
									, productVariant
									, user
									, Request.UserHostAddress
									, PortalId
									);
							}
						}

						// The user cache is cleared so the next request reads the user's current
						// data from the database.
						DotNetNuke.Common.Utilities.DataCache.ClearUserCache(salesOrder.PortalID, UserInfo.Username);
					}

					// Rights and vouchers are issued only when the order is complete or its
					// payment has been received.
					if (salesOrder.Status == (int)SalesOrderStatusType.Complete || salesOrder.SalesPaymentStatus == (int)SalesPaymentStatusType.Received)
					{

						// rights holds the current line's batch, and assignedRights collects every
						// right assigned across all lines for the receipt emails.
						List<Right> rights = new List<Right>();
						List<Right> assignedRights = new List<Right>();
						RightController rightController = new RightController();

						foreach (SalesOrderDetail salesOrderDetail in salesOrder.SalesOrderDetails)
						{

							ProductVariant productVariant = new ProductVariantController().GetProductVariant(salesOrderDetail.ProductVariantID);

							if (productVariant.RightDefinitionID.HasValue)
							{
								// The oldest unassigned rights in the definition are taken first,
								// by CreateDate, up to the line's quantity.
								rights =
									rightController.GetUnassignedRights(productVariant.RightDefinitionID.Value).OrderBy(
										p => p.CreateDate).Take(salesOrderDetail.Quantity).ToList();
								// If there are too few rights, an error is logged and none are
								// assigned for this line. Other lines still get their rights.
								if (rights.Count < salesOrderDetail.Quantity)
								{
									Exceptions.ProcessModuleLoadException(this,
																		  new InvalidOperationException("New rights could not assigned because of insufficent number of rights in the definition."), false);
								}
								else
								{
									for (int k = 0; k < salesOrderDetail.Quantity; k++)
									{
										// Each right is tied to the ordering user and to the order
										// line, so the receipt step can group rights by line.
										rights[k].AssignedUserID = salesOrder.UserID.Value;
										rights[k].IssueDate = System.DateTime.UtcNow;
										rights[k].UpdateDate = System.DateTime.UtcNow;
										rights[k].SalesOrderDetailID = salesOrderDetail.SalesOrderDetailID;

										rightController.Update(rights[k]);

									}
									assignedRights.AddRange(rights);
								}
							}
						}

						try
						{
							// One right receipt is sent per order in SalesOrders. Each one holds
							// only the rights whose order line belongs to that order.
							if (assignedRights.Count > 0 && Configuration.CommunicationRightReceiptEmailActive)
							{
								foreach (SalesOrder so in salesOrder.SalesOrders)
								{
									List<Right> rightReceiptRights = assignedRights.Where(p => so.SalesOrderDetails.Any(d => d.SalesOrderDetailID == p.SalesOrderDetailID)).ToList();
									if (rightReceiptRights.Count > 0)
									{

										string fromAddress = "";
										string fromName = "";
										string receiptEmail = "";
										string rightReceiptSubject = "";
										string rightReceiptBody = "";
										string rightReceiptBodyLite = "";
										CommunicationController communicationController = new CommunicationController();

										communicationController.CreateRightReceiptEmail(so, rightReceiptRights, user, PortalId, ref fromAddress, ref fromName, ref receiptEmail, ref rightReceiptSubject, ref rightReceiptBody, ref rightReceiptBodyLite);

										// When the lite body is empty, the full body is sent with
										// an empty format argument. Otherwise the lite text is
										// sent as text/plain.
										if (String.IsNullOrEmpty(rightReceiptBodyLite.Trim()))
										{
											DotNetNuke.Services.Mail.Mail.SendMail(
												fromAddress,
												fromName,
												receiptEmail,
												rightReceiptSubject,
												rightReceiptBody,
												"",
												"", "", "", "", "");
										}
										else
										{
											// if this is a text or sms only receipt send the lite version to that address
											DotNetNuke.Services.Mail.Mail.SendMail(
											fromAddress,
											fromName,
											receiptEmail,
											rightReceiptSubject,
											rightReceiptBodyLite,
											"",
											"text/plain", "", "", "", "");
										}
										
									}
								}
							}
						}
						catch (Exception ex)
						{
							// Receipt failures are logged and do not stop voucher issuing.
							Exceptions.ProcessModuleLoadException(this, ex, false);
						}
						// One voucher is issued per unit of each line whose variant has a voucher
						// definition. All of them are collected for a single receipt.
						List<Voucher> vouchers = new List<Voucher>();
						VoucherController voucherController = new VoucherController();
						foreach (SalesOrderDetail salesOrderDetail in salesOrder.SalesOrderDetails)
						{

							ProductVariant productVariant = new ProductVariantController().GetProductVariant(salesOrderDetail.ProductVariantID);

							if (productVariant.VoucherDefinitionID.HasValue)
							{
								// The definition is loaded once per line and gives every voucher
								// its amount and initial amount.
								VoucherDefinition voucherDefinition =
									new VoucherDefinitionController().GetVoucherDefinition(
										productVariant.VoucherDefinitionID.Value);
								VoucherHistoryController voucherHistoryController = new VoucherHistoryController();

								for (int k = 0; k < salesOrderDetail.Quantity; k++)
								{
									Voucher voucher = new Voucher();
									voucher.VoucherDefinitionID = voucherDefinition.VoucherDefinitionID;
									voucher.Amount = voucherDefinition.Amount;
									voucher.Status = (int)VoucherStatus.Active;
									voucher.AssignedUserID = salesOrder.UserID.Value;
									voucher.Deleted = false;
									voucher.AdminNotes = null;
									voucher.PortalID = PortalId;
									voucher.UpdateDate = System.DateTime.UtcNow;
									// The code is the first 16 characters of the Base32 form of a
									// new GUID's 16 bytes, upper-cased and then encrypted before
									// it is stored.
									voucher.Code =
										Fenrotor.Security.Cryptography.StringCrypt.Encrypt(
											Fenrotor.Text.StringConvert.ToBase32String(Guid.NewGuid().ToByteArray()).Substring(
												0, 16).ToUpper(), Configuration.DecryptedSecurityEncryptionKey);
									voucher.InitialAmount = voucherDefinition.Amount;
									voucher.IssueDate = System.DateTime.UtcNow;
									voucher.CreateDate = System.DateTime.UtcNow;
									voucher.SalesOrderDetailID = salesOrderDetail.SalesOrderDetailID;

									// The voucher is inserted before its history record is built,
									// because that record uses voucher.VoucherID.
									voucherController.Insert(voucher);

									// voucher history
									VoucherHistory voucherHistory = new VoucherHistory();
									voucherHistory.AmountAdjustment = voucher.Amount;
									voucherHistory.CreateDate = System.DateTime.UtcNow;
									voucherHistory.HistoryDate = System.DateTime.UtcNow;
									// The issue history entry records the full voucher amount as
									// the first adjustment.
									voucherHistory.Operation = (int)VoucherHistoryType.Issue;
									voucherHistory.UpdateDate = System.DateTime.UtcNow;
									voucherHistory.VoucherID = voucher.VoucherID;

									voucherHistoryController.Insert(voucherHistory);

									// The promotion is calculated for each voucher after it and
									// its history are saved.
									voucherController.CalculateVoucherPromotion(
										voucher
										, PortalId
										, user
										, Request.UserHostAddress
										);

									vouchers.Add(voucher);
								}
							}
						}

						try
						{
							// All vouchers from the order go into one receipt email, built from
							// the whole order.
							if (vouchers.Count > 0 && Configuration.CommunicationVoucherReceiptEmailActive)
							{
								string fromAddress = "";
								string fromName = "";
								string receiptEmail = "";
								string voucherReceiptSubject = "";
								string voucherReceiptBody = "";
								string voucherReceiptBodyLite = "";
								CommunicationController communicationController = new CommunicationController();

								communicationController.CreateVoucherReceiptEmail(salesOrder, vouchers, user, PortalId, ref fromAddress, ref fromName, ref receiptEmail, ref voucherReceiptSubject, ref voucherReceiptBody, ref voucherReceiptBodyLite);

								if (String.IsNullOrEmpty(voucherReceiptBodyLite.Trim()))
								{
									DotNetNuke.Services.Mail.Mail.SendMail(
										fromAddress,
										fromName,
										receiptEmail,
										voucherReceiptSubject,
										voucherReceiptBody,
										"",
										"", "", "", "", "");
								}
								else
								{
									// if this is a text or sms only receipt send the lite version to that address
									DotNetNuke.Services.Mail.Mail.SendMail(
									fromAddress,
									fromName,
									receiptEmail,
									voucherReceiptSubject,
									voucherReceiptBodyLite,
									"",
									"text/plain", "", "", "", "");
								}
							}
						}
						catch (Exception ex)
						{
							// Voucher receipt failures are logged so the cleanup, emails and
							// redirect still happen.
							Exceptions.ProcessModuleLoadException(this, ex, false);
						}
	                }

	                // Once payment succeeds, the cart cookie, the payment session and the
	                // shopping-list session are cleared, whether or not rights or vouchers were
	                // issued.
	                CartController.Instance.DeleteCartCookie(PortalId);
	                CartController.Instance.ClearSalesPaymentSession(PortalId);

	                SessionStore.SetValue(Global.SessionKeys.WishListID + Global.DefaultDictionaryKeys.ShoppingList + PortalId, null);

					//Send Emails.
					try
					{
						// Only one customer email is chosen: the quote email for quote status, the
						// receipt for purchase orders, and the invoice otherwise. Each is sent
						// only when its configuration switch is on.
						if (salesOrder.Status == (int)SalesOrderStatusType.Quote)
						{
							if (Configuration.CommunicationSalesOrderQuoteEmailActive)
							{
								string sendEmailFromAddress = "";
								string sendEmailFromName = "";
								string sendEmailAddress = "";
								string sendEmailSubject = "";
								string sendEmailBody = "";
								string sendEmailBodyLite = "";

								CommunicationController communicationController = new CommunicationController();
								communicationController.CreateSalesOrderQuoteEmail(salesOrder, salesPayments, user, PortalId, ref sendEmailFromAddress, ref sendEmailFromName, ref sendEmailAddress, ref sendEmailSubject, ref sendEmailBody, ref sendEmailBodyLite);

								if (String.IsNullOrEmpty(sendEmailBodyLite.Trim()))
								{
									DotNetNuke.Services.Mail.Mail.SendMail(
										sendEmailFromAddress,
										sendEmailFromName,
										sendEmailAddress,
										sendEmailSubject,
										sendEmailBody,
										"",
										"", "", "", "", "");
								}
								else
								{
									// if this is a text or sms only receipt send the lite version to that address
									DotNetNuke.Services.Mail.Mail.SendMail(
									sendEmailFromAddress,
									sendEmailFromName,
									sendEmailAddress,
									sendEmailSubject,
									sendEmailBodyLite,
									"",
									"text/plain", "", "", "", "");
								}
							}
						}
						else if (SalesOrderMethodsRadioButtonList.SelectedValue == Global.SalesOrderMethodType.PurchaseOrder.ToString("d"))
						{
							// The purchase order test uses the selected radio value, formatted
							// with "d" as at the start of the method.
							if (Configuration.CommunicationSalesOrderReceiptEmailActive)
							{
								string sendEmailFromAddress = "";
								string sendEmailFromName = "";
								string sendEmailAddress = "";
								string sendEmailSubject = "";
								string sendEmailBody = "";
								string sendEmailBodyLite = "";
				
								CommunicationController communicationController = new CommunicationController();
								communicationController.CreateSalesOrderReceiptEmail(salesOrder, salesPayments, user, PortalId, ref sendEmailFromAddress, ref sendEmailFromName, ref sendEmailAddress, ref sendEmailSubject, ref sendEmailBody, ref sendEmailBodyLite);
				
								if (String.IsNullOrEmpty(sendEmailBodyLite.Trim()))
								{
									DotNetNuke.Services.Mail.Mail.SendMail(
										sendEmailFromAddress,
										sendEmailFromName,
										sendEmailAddress,
										sendEmailSubject,
										sendEmailBody,
										"",
										"", "", "", "", "");
								}
								else
								{
									// if this is a text or sms only receipt send the lite version to that address
									DotNetNuke.Services.Mail.Mail.SendMail(
									    sendEmailFromAddress,
									    sendEmailFromName,
									    sendEmailAddress,
									    sendEmailSubject,
									    sendEmailBodyLite,
									    "",
									    "text/plain", "", "", "", "");
								}
							}
						}
						else
						{
							// The invoice email covers every order that is not a quote and not
							// placed by purchase order.
							if (Configuration.CommunicationSalesOrderInvoiceEmailActive)
							{
								string sendEmailFromAddress = "";
								string sendEmailFromName = "";
								string sendEmailAddress = "";
								string sendEmailSubject = "";
								string sendEmailBody = "";
								string sendEmailBodyLite = "";
				
								CommunicationController communicationController = new CommunicationController();
								communicationController.CreateSalesOrderInvoiceEmail(salesOrder, salesPayments, user, PortalId, ref sendEmailFromAddress, ref sendEmailFromName, ref sendEmailAddress, ref sendEmailSubject, ref sendEmailBody, ref sendEmailBodyLite);
				
								if (String.IsNullOrEmpty(sendEmailBodyLite.Trim()))
								{
									DotNetNuke.Services.Mail.Mail.SendMail(
										sendEmailFromAddress,
										sendEmailFromName,
										sendEmailAddress,
										sendEmailSubject,
										sendEmailBody,
										"",
										"", "", "", "", "");
								}
								else
								{
									// if this is a text or sms only receipt send the lite version to that address
									DotNetNuke.Services.Mail.Mail.SendMail(
									sendEmailFromAddress,
									sendEmailFromName,
									sendEmailAddress,
									sendEmailSubject,
									sendEmailBodyLite,
									"",
									"text/plain", "", "", "", "");
								}
							}
						}
					}
					catch
					{
					}

					try
					{
						// The alert email is sent separately from the customer email. Its failures
						// are logged, unlike the exceptions from the block above, which are
						// dropped.
						if (Configuration.CommunicationSalesOrderAlertEmailActive)
						{
							string sendEmailFromAddress = "";
							string sendEmailFromName = "";
							string sendEmailAddress = "";
							string sendEmailSubject = "";
							string sendEmailBody = "";
							string sendEmailBodyLite = "";

							CommunicationController communicationController = new CommunicationController();
							communicationController.CreateSalesOrderAlertEmail(salesOrder, salesPayments, user, PortalId, ref sendEmailFromAddress, ref sendEmailFromName, ref sendEmailAddress, ref sendEmailSubject, ref sendEmailBody, ref sendEmailBodyLite);

							if (String.IsNullOrEmpty(sendEmailBodyLite.Trim()))
							{
								DotNetNuke.Services.Mail.Mail.SendMail(
									sendEmailFromAddress,
									sendEmailFromName,
									sendEmailAddress,
									sendEmailSubject,
									sendEmailBody,
									"",
									"", "", "", "", "");
							}
							else
							{
								// if this is a text or sms only receipt send the lite version to that address
								DotNetNuke.Services.Mail.Mail.SendMail(
								sendEmailFromAddress,
								sendEmailFromName,
								sendEmailAddress,
								sendEmailSubject,
								sendEmailBodyLite,
								"",
								"text/plain", "", "", "", "");
							}
						}
					}
					catch (Exception ex)
					{
						Exceptions.ProcessModuleLoadException(this, ex, false);
					}

					// redirect to confirmation
					string[] confirmationParams = { Global.QueryStringKeys.SalesOrderGUID + "=" + salesOrder.SalesOrderGUID, Global.QueryStringKeys.TransactionToken + "=" + SessionStore.GetValue(Global.SessionKeys.TransactionToken + Global.DefaultDictionaryKeys.Unspecified + PortalId) };
					// The confirmation tab is the one holding the Confirmation module definition,
					// mapped to the current locale's tab.
					string confirmationUrl = DotNetNuke.Common.Globals.NavigateURL(Util.GetLocalizedTabID(new ModuleController().GetModuleByDefinition(PortalId, Global.ModuleDefinitionNames.Confirmation).TabID, PortalId), null, confirmationParams);

					if (paymentRequired)
					{
						// When payment was required, the page is moved by a startup script instead
						// of a server redirect.
						Page.ClientScript.RegisterStartupScript(GetType(), "goConfirm", "document.location.href=\"" + confirmationUrl + "\";", true);
					}
					else
					{
						// Passing false lets the request finish normally instead of ending the
						// response with a thread abort.
						Response.Redirect(confirmationUrl, false);
					}

				}
				else
				{
					// When the response code is 1, a redirect URL wins over a form post, and
					// either one ends the method without showing a message.
					if (processingPayment.PaymentGatewayResponseCode.Value == 1)
					{
						if (!String.IsNullOrEmpty(processingPayment.PaymentGatewayPaymentRedirectUrl))
						{
							Response.Redirect(processingPayment.PaymentGatewayPaymentRedirectUrl, false);
							return;
						}
						if (!String.IsNullOrEmpty(processingPayment.PaymentGatewayPaymentFormPost))
						{
							// The gateway's form-post script has top.location.href and
							// window.location.href rewritten to top.toploc.document.href before it
							// is registered as a startup script.
							string postUrlCommand = "<script language=\"javascript\">"
								+ processingPayment.PaymentGatewayPaymentFormPost
									.Replace("top.location.href", "top.toploc.document.href")
									.Replace("window.location.href", "top.toploc.document.href")
								+ "</script>";
							Page.ClientScript.RegisterStartupScript(GetType(), "goCheckout", postUrlCommand, true);
							return;
						}
					}

					// Declined payments show the localized declined text followed by the gateway's
					// own message.
					if (processingPayment.PaymentGatewayResponseCode.Value == (int)PaymentResponseCode.Declined)
					{
						SummaryLabel.Text = DotNetNuke.Services.Localization.Localization.GetString(Global.LocalizedStrings.Message_PaymentDeclined, Global.FilePaths.LocalSharedResourceFile)
							+ "<br />" + processingPayment.PaymentGatewayResponseMessage;
					}
					else if (processingPayment.PaymentGatewayResponseCode.Value == (int)PaymentResponseCode.ErrorFailure
						|| processingPayment.PaymentGatewayResponseCode.Value == (int)PaymentResponseCode.NotProcessed)
					{
						// Errors and unprocessed payments show the generic message, and the
						// gateway message is logged. Any other response code leaves SummaryLabel
						// unchanged.
						SummaryLabel.Text = DotNetNuke.Services.Localization.Localization.GetString(Global.LocalizedStrings.Message_SalesOrderProcessingError, Global.FilePaths.LocalSharedResourceFile);

						Exceptions.ProcessModuleLoadException(this, new Exception(processingPayment.PaymentGatewayResponseMessage), false);
					}


				}
			}
			catch (Exception exc)
			{
				// Every exception not handled further in ends here, after any earlier steps in the
				// method have already run and been saved.
				SummaryLabel.Text = DotNetNuke.Services.Localization.Localization.GetString(Global.LocalizedStrings.Message_SalesOrderProcessingError, Global.FilePaths.LocalSharedResourceFile);

				Exceptions.ProcessModuleLoadException(this, exc, false);
			}
		}
	}
}
