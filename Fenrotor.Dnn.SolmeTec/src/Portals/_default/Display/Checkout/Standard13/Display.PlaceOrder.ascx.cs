/*
 * Turns the checkout into a placed order using the salesOrder, salesPayments and user fields that
 * this partial class shares, plus session values keyed by portal. When the order is not already
 * paid, it first builds a user payment from the billing details, and for the credit-card order
 * method a sales payment as well, and puts both into the session. It then checks availability and
 * validation rules, recalculates and saves the order, and hands it to quote, checkout-payment or
 * purchase-order processing. On success it stores or reuses the user payment, issues rights and
 * vouchers for paid orders, clears the cart, sends emails and redirects to confirmation. On
 * failure it follows the gateway's off-site redirect or form post, or shows a decline or error
 * message.
 */
using static Fenrotor.Business.Fenrotor.SolmeTec.Global;
using System;
using System.Data.Linq.SqlClient;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Transactions;
using Telerik.Web.UI;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Security.Cryptography;
using Fenrotor.Gateway;
using Fenrotor.Text;
using Fenrotor.Web.UI.DynamicControls;
using Fenrotor.Globalization;
using Fenrotor.Globalization.Validation;
using Fenrotor.Net;
using Fenrotor.Xml.Linq;
using Fenrotor.Math.Units;
using Fenrotor.Data.Dnn;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Security;
using DotNetNuke.Security.Permissions;
using DotNetNuke.Security.Roles;
using DotNetNuke.Services.Authentication;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using DotNetNuke.Services.Mail;
using Newtonsoft.Json;
using Fenrotor.Data.Linq;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard13
{
	/// <summary>
	/// Fenrotor Ecommerce Storefront Checkout Standard13 Display Class
	/// </summary>
	public partial class Display : StorefrontPortalModuleBase
	{
		/// <summary>
		/// Processes the place order.
		/// </summary>
		/// <param name="alreadyPaid">if set to <c>true</c> [already paid].</param>
		private void ProcessPlaceOrder(bool alreadyPaid)
		{
			// Any exception thrown anywhere below, including the invalid-card ArgumentException,
			// ends in the outer catch, which shows the generic processing-error message instead of
			// the exception text.
			try
			{
				//
				// Store Payment Information
				//

				if (!alreadyPaid)
				{
					// purchase order
					this.salesOrder.PurchaseOrderNumber = this.PurchaseOrderNumberTextBox.Text;

					// The user field must be set at this point, because its UserID is read while
					// the object is built. The billing fields are copied from the order, so the
					// order must already hold the submitted addresses.
					var userPayment = new UserPayment
					{
						PortalID = this.PortalId,
						UserID = this.user.UserID,
						FirstName = salesOrder.BillingFirstName,
						LastName = salesOrder.BillingLastName,
						Company = salesOrder.BillingCompany,
						CountryCode = salesOrder.BillingCountryCode,
						SubdivisionCode = salesOrder.BillingSubdivisionCode,
						Street = salesOrder.BillingStreet,
						City = salesOrder.BillingCity,
						PostalCode = salesOrder.BillingPostalCode,
						Phone = salesOrder.BillingPhone,
						Email = salesOrder.BillingEmail,
						BusinessTaxNumber = salesOrder.BusinessTaxNumber,
						UpdateDate = DateTime.UtcNow,
						CreateDate = DateTime.UtcNow
					};

					// make sure this is a credit card transaction
					if (this.SalesOrderMethodsRadioButtonList.SelectedValue == GetLocalResourceObject("CreditCard").ToString())
					{
						// save the sales payment
						var salesPayment = new SalesPayment
						{
							SalesPaymentGUID = Guid.NewGuid(),
							PaymentDate = DateTime.UtcNow,
							CreateDate = DateTime.UtcNow,
							UpdateDate = DateTime.UtcNow,
							Origin = (int)SalesPaymentOriginType.Site,
							Amount = this.salesOrder.TotalAmount,
							FirstName = this.salesOrder.BillingFirstName,
							LastName = this.salesOrder.BillingLastName,
							Company = this.salesOrder.BillingCompany,
							Street = this.salesOrder.BillingStreet,
							City = this.salesOrder.BillingCity,
							SubdivisionCode = this.salesOrder.BillingSubdivisionCode,
							PostalCode = this.salesOrder.BillingPostalCode,
							CountryCode = this.salesOrder.BillingCountryCode,
							Phone = this.salesOrder.BillingPhone,
							Email = this.salesOrder.BillingEmail,
							UserHostAddress = this.Request.UserHostAddress,
							PaymentMethod = int.Parse(PaymentMethodRadioButtonList.SelectedValue)
						};
						// The gateway is looked up from the selected payment method for this
						// portal, so it matches the method stored on the payment.
						salesPayment.PaymentGateway = SalesPaymentController.Instance.GetPaymentGatewayByPaymentMethod((PaymentMethodType)Enum.ToObject(typeof(PaymentMethodType), salesPayment.PaymentMethod), this.PortalId);

						// Card handling runs only when the payment-method list selects CreditCard,
						// even though the order-method list already matched the CreditCard
						// resource value.
						if (salesPayment.PaymentMethod == (int)PaymentMethodType.CreditCard)
						{
							// validate the credit card number
							if (!Fenrotor.Gateway.Processor.ValidateCreditCardNumber(CreditCardNumberTextBox.Text.Replace("-", "")))
							{
								// Dashes are stripped before validation, so "4111-1111-1111-1234"
								// is checked and stored as "4111111111111234". Throwing here
								// leaves the session payments untouched, but the purchase order
								// number has already been set on the order.
								throw new ArgumentException(GetLocalResourceObject("InvalidCreditCard.Text").ToString());
							}

							// store the credit card information
							salesPayment.CreditCardNumber = SymmetricStringCrypt.Encrypt(CreditCardNumberTextBox.Text.Replace("-", ""), Configuration.DecryptedSecurityEncryptionKey);
							// With no asterisks in the text, this keeps the last four characters,
							// so "4111-1111-1111-1234" gives the hint "1234". The cut point comes
							// from the length of the original text.
							salesPayment.CreditCardHint = CreditCardNumberTextBox.Text.Replace("*", "").Remove(0, CreditCardNumberTextBox.Text.Length - 4);
							// CVV, month and year are encrypted with the same configured key as
							// the card number, and each of them is encrypted separately.
							salesPayment.CreditCardCvv = SymmetricStringCrypt.Encrypt(CreditCardVerificationNumberTextBox.Text, Configuration.DecryptedSecurityEncryptionKey);
							salesPayment.CreditCardExpiryMonth = SymmetricStringCrypt.Encrypt(ExpirationMonthDropDownList.SelectedValue, Configuration.DecryptedSecurityEncryptionKey);
							salesPayment.CreditCardExpiryYear = SymmetricStringCrypt.Encrypt(ExpirationYearTextBox.Text, Configuration.DecryptedSecurityEncryptionKey);
						}

						else if(salesPayment.PaymentMethod == (int)PaymentMethodType.ETransferI)
						{
							// An ETransferI payment carries only the chosen institution number and
							// no card fields.
							salesPayment.InstitutionNumber = this.InstitutionNumberDropDownList.SelectedValue;
						}

						// copy sales payment card information to user payment
						userPayment.PaymentMethod = salesPayment.PaymentMethod;

						// The card fields copied to the user payment are already encrypted, so the
						// user payment never holds the plain number.
						if (salesPayment.PaymentMethod == (int)PaymentMethodType.CreditCard)
						{
							userPayment.CreditCardNumber = salesPayment.CreditCardNumber;
							userPayment.CreditCardHint = salesPayment.CreditCardHint;
							userPayment.CreditCardExpiryMonth = salesPayment.CreditCardExpiryMonth;
							userPayment.CreditCardExpiryYear = salesPayment.CreditCardExpiryYear;
							userPayment.CreditCardCvv = salesPayment.CreditCardCvv;
						}
						else if (salesPayment.PaymentMethod == (int)PaymentMethodType.ETransferI)
						{
							// The institution number is copied only for ETransferI, which mirrors
							// how the sales payment was filled above.
							userPayment.InstitutionNumber = salesPayment.InstitutionNumber;
						}

						// Only a payment with the same method is replaced. Payments of other
						// methods, such as vouchers, stay in the list, and if none matches the new
						// payment is simply appended.
						var salesPaymentExists = this.salesPayments.Where(x => x.PaymentMethod == salesPayment.PaymentMethod).FirstOrDefault();

						if (salesPaymentExists != null)
						{
							this.salesPayments.Remove(salesPaymentExists);
						}

						// The new payment always ends up in the list, whether or not an older one
						// was removed first.
						this.salesPayments.Add(salesPayment);

						// The updated list is written back to the session so that later steps and
						// requests see the new payment.
						CartController.Instance.SetSalesPaymentSession(this.PortalId, this.salesPayments);

						// save into session for associating with the sales order later
						this.SessionStore.SetValue(Global.SessionKeys.UserPayment + GetLocalResourceObject("TemporaryPayment").ToString() + this.PortalId, userPayment);
					}
					else
					{
						// Is COD - Cash On Delivery
						// save into session for associating with the sales order later
						userPayment.PaymentMethod = (int) PaymentMethodType.CashOnDelivery;
						// Any order method other than the CreditCard value is recorded as cash on
						// delivery, and no sales payment is created for it.
						this.SessionStore.SetValue(Global.SessionKeys.UserPayment + GetLocalResourceObject("TemporaryPayment").ToString() + this.PortalId, userPayment);
						
						// In the cash-on-delivery case every sales payment is dropped, vouchers
						// included, and the emptied list is saved to the session.
						this.salesPayments.Clear();
						CartController.Instance.SetSalesPaymentSession(this.PortalId, this.salesPayments);

						// save into session for associating with the sales order later
						this.SessionStore.SetValue(Global.SessionKeys.UserPayment + GetLocalResourceObject("TemporaryPayment").ToString() + this.PortalId, userPayment);
					}	
				}

				//
				// Process the order
				//

				// validate data availability
				XElement availableMessage = null;
				// The availability check fills availableMessage through ref, and that message
				// becomes the summary text. Returning here keeps the session payments stored
				// above.
				if (!this.salesOrderController.IsAvailableForCheckout(this.salesOrder, this.user, this.Request.UserHostAddress, this.PortalId, ref availableMessage))
				{
					this.SummaryLabel.Text = ContentLocale.GetValue(availableMessage);
					return;
				}

				// validate the sales order, including all sales order details, against validation rules
				var validationResults = this.salesOrderController.Validate(this.salesOrder, this.user, this.Request.UserHostAddress, this.PortalId);
				if (validationResults.Count > 0)
				{
					// Each validation result builds its message from the listed parameter keys,
					// and the messages are joined with a resource-defined separator into a single
					// summary.
					this.SummaryLabel.Text = string.Join(GetLocalResourceObject("ValidationResultsSeparator.Text").ToString(), validationResults.Select(x => x.GenerateMessage(new[] { Global.ParameterKeys.User, Global.ParameterKeys.SalesOrder, Global.ParameterKeys.SalesPayment, Global.ParameterKeys.RequestUserHostAddress, Global.ParameterKeys.PortalID })).ToArray());
					return;
				}

				// calculate all pricing in case it's changed
				CartController.Instance.CalculateAll(this.salesOrder, this.salesPayments, this.user, this.Request.UserHostAddress, this.PortalId);
				
				// update the database
				this.salesOrderController.Update(this.salesOrder);

				// build the result
				var checkoutSalesPayment = this.salesPayments.Where(x => x.PaymentMethod != (int)PaymentMethodType.Unspecified).FirstOrDefault();
				// A fresh GUID token is stored under a portal-specific session key on every call.
				// Both the return URL and the confirmation redirect read it back from the session.
				var transactionToken = Global.SessionKeys.TransactionToken + GetLocalResourceObject("TransactionTokenExtender").ToString() + this.PortalId;
				this.SessionStore.SetValue(transactionToken, Guid.NewGuid().ToString());

				// Exactly one of the three branches below decides success. An order with a quoted
				// product takes that branch whatever order method is selected.
				var success = false;

				if (this.salesOrder.HasQuotedProduct)
				{
					success = CartController.Instance.ProcessQuotedOrder(this.salesOrder, this.PortalId, this.Context);
				}
				else if (this.SalesOrderMethodsRadioButtonList.SelectedValue == GetLocalResourceObject("CreditCard").ToString())
				{
					// create the return url and pass it to the result object

					string returnUrl = new Uri(this.Request.Url, Globals.NavigateURL(this.PortalSettings.ActiveTab.TabID, string.Empty, new[] { Global.QueryStringKeys.PaymentReturnAction + GetLocalResourceObject("Success").ToString(),
					                                                                                                                Global.QueryStringKeys.SalesOrderGUID + GetLocalResourceObject("SalesOrderGUID").ToString() + this.salesOrder.SalesOrderGUID,
					                                                                                                                Global.QueryStringKeys.TransactionToken + GetLocalResourceObject("TransactionToken").ToString() + this.SessionStore.GetValue(Global.SessionKeys.TransactionToken + GetLocalResourceObject("TransactionTokenExtender").ToString() + this.PortalId) })).ToString();

					// The void URL carries the order GUID but no transaction token, unlike the
					// return URL.
					string voidUrl = new Uri(this.Request.Url, Globals.NavigateURL(this.PortalSettings.ActiveTab.TabID, string.Empty, new[] { Global.QueryStringKeys.PaymentReturnAction + GetLocalResourceObject("Void").ToString(),
					                                                                                                               Global.QueryStringKeys.SalesOrderGUID + GetLocalResourceObject("SalesOrderGUID2").ToString() + this.salesOrder.SalesOrderGUID })).ToString();

					// A notify URL is built only when there is a payment with a specified method.
					// The gateway name is URL-encoded because it is placed in the query string.
					string notifyUrl = (checkoutSalesPayment != null) ? new Uri(this.Request.Url, this.Page.ResolveUrl(GetLocalResourceObject("NotifyUrl1").ToString() + Global.QueryStringKeys.PortalID + GetLocalResourceObject("NotifyUrl2").ToString() + this.PortalId + GetLocalResourceObject("NotifyUrl3").ToString() + Global.QueryStringKeys.PaymentGateway + GetLocalResourceObject("NotifyUrl4").ToString() + HttpUtility.UrlEncode(checkoutSalesPayment.PaymentGateway))).ToString() : null;

					// alreadyPaid is passed on, so the checkout processing can tell a return from
					// a completed payment apart from a first attempt.
					success = CartController.Instance.ProcessCheckoutPayment(this.salesOrder, this.salesPayments, this.user, this.PortalId, returnUrl, voidUrl, notifyUrl, alreadyPaid, this.Context);
				}
				else
				{
					// else process the order for a purchase order, save it locally
					success = CartController.Instance.ProcessPurchaseOrder(this.salesOrder, this.PortalId, this.Context);
				}

				if (success)
				{
					// requiresPayment becomes true when any line's variant has a required product
					// with a defer date or a defer interval above zero. The loop stops at the
					// first such line.
					bool requiresPayment = false;
					RequiredProductController requiredProductController = new RequiredProductController();
					foreach(var salesOrderDetail in this.salesOrder.SalesOrderDetails)
					{
						// check if there's something in the cart that requires the customer to get a charge immediately, even if it's 0 (e.g. recharge, recurring)
						IQueryable<RequiredProduct> requiredProducts = requiredProductController.GetRequiredProductsByProductVariant(salesOrderDetail.ProductVariantID);
						if (requiredProducts.Where(rp => rp.DeferDate.HasValue || rp.DeferInterval > 0).Any())
						{
							requiresPayment = true;
							break;
						}
					}

					// store the user payment unless nothing needs charging and no active item is left
					if (requiresPayment || salesOrder.SalesOrderDetails.Count(sod => sod.IsActive) > 0)
					{
						// find the sales payment session
						UserPaymentController userPaymentController = new UserPaymentController();
						// The payment is read from the session key written earlier. When
						// alreadyPaid is true, this call wrote nothing, so the value comes from an
						// earlier request.
						UserPayment userPayment = (UserPayment)this.SessionStore.GetValue(Global.SessionKeys.UserPayment + GetLocalResourceObject("TemporaryPayment").ToString() + this.PortalId);

						// Tokenising happens only for a credit-card payment when card tokens are
						// switched on in configuration.
						if (checkoutSalesPayment != null && checkoutSalesPayment.PaymentMethod == (int)PaymentMethodType.CreditCard && Configuration.PaymentMethodsCreditCardTokenActive)
						{
							// A failure while creating the gateway payment is logged and then
							// ignored, so the order is still completed and saved.
							try
							{
								// need it stored so the returned data can be entered into it
								// payment method and key details are immutable, other details we could allow to update
								UserPaymentController.Instance.CreatePayment(userPayment, this.PortalId);

								// clear any secure information from the table once the order is placed
								userPayment.CreditCardNumber = null;
								// After the gateway call the card fields are cleared, so the
								// Insert below stores no card data for tokenised payments. Without
								// tokens, the encrypted card fields stay on the user payment.
								userPayment.CreditCardExpiryMonth = null;
								userPayment.CreditCardExpiryYear = null;
								userPayment.CreditCardHint = null;
								userPayment.CreditCardCvv = null;

								// some gateways return payment number and profile number
								userPayment.PaymentNumber = userPayment.PaymentGatewayPaymentNumber;
								// The gateway's payment number, profile number and hint are copied
								// into the fields that get stored.
								userPayment.ProfileNumber = userPayment.PaymentGatewayProfileNumber;
								userPayment.PaymentHint = userPayment.PaymentGatewayPaymentHint;
							}
							catch (Exception ex)
							{
								// still need to PROCESS the payment so the order will get recorded
								// so the order will get recorded no matter what
								// if the payment fails, an admin can call the user to fix the payment
								Exceptions.ProcessModuleLoadException(this, ex, false);
							}
						}
						else if (checkoutSalesPayment != null && (
							checkoutSalesPayment.PaymentMethod == (int)PaymentMethodType.eDebitPmts
							))
						{
							// For eDebitPmts the payment number comes from the checkout sales
							// payment, not from the user payment.
							userPayment.PaymentNumber = checkoutSalesPayment.PaymentGatewayPaymentNumber;														
						}

						// When a matching stored payment exists, it is reused for the recurring
						// order and the new one is not inserted.
						UserPayment existingUserPayment = userPaymentController.FindMatchingUserPayment(userPayment);

						if (existingUserPayment == null)
						{
							// if the storefront is configured to prevent credit cards from being stored (more due diligence), remove it from the db only
							if (!Configuration.SecurityStoreCreditCardVerification)
							{
								// The CVV is kept only when SecurityStoreCreditCardVerification is
								// on. This applies only to newly inserted payments.
								userPayment.CreditCardCvv = null;
							}

							userPaymentController.Insert(userPayment);
						}
						else
						{
							userPayment = existingUserPayment;
						}
						
						// create the recurring sales order subscription
						new RecurringSalesOrderController().CreateRecurringSalesOrder(this.salesOrder, userPayment, this.PortalId);
					}

					// associate the form output with the sales order
					string uploadedFilePath = this.Request.MapPath(Global.FilePaths.ModuleFolder) + GetLocalResourceObject("FilePathExtender").ToString() + this.PortalId + GetLocalResourceObject("FilePaths").ToString();
					// Uploaded files are moved from a folder under the module path specific to
					// this portal, first for the order's own form result and then for each line's
					// form result.
					CartController.Instance.MovePostedFiles(uploadedFilePath, this.salesOrder.DynamicFormResult);

					foreach (SalesOrderDetail salesOrderDetail in this.salesOrder.SalesOrderDetails)
					{
						CartController.Instance.MovePostedFiles(uploadedFilePath, salesOrderDetail.DynamicFormResult);
					}

					// get fraud risk score after everything has been calculated
					try
					{
						// Fraud scoring is skipped when the session marks a back-end user. Any
						// error is logged and does not stop the order.
						if (Configuration.RiskMethodsFraudActive && SessionStore.GetValue<string>(Global.SessionKeys.UserContext) != GetLocalResourceObject("BackEndUser").ToString())
						{
							// perform these both at the same time since they will both validate payment risks
							var riskMethodController = new RiskMethodController();
							riskMethodController.RegisterOrderCompletedEvent(this.salesOrder, this.salesPayments, this.PortalId);
							this.salesOrder.FraudScore = riskMethodController.GetFraudScore(this.salesOrder, this.salesPayments, this.PortalId);
							// The score and the configured risk gateway are written together and
							// then saved with a second update of the order.
							this.salesOrder.FraudRiskGateway = Configuration.RiskMethodsFraudRiskGateway;
							salesOrderController.Update(this.salesOrder);
						}
					}
					catch (Exception ex)
					{
						Exceptions.ProcessModuleLoadException(this, ex, false);
					}

					// get the updated sales payments
					this.salesPayments = new SalesPaymentController().GetSalesPaymentsBySalesOrder(this.salesOrder.SalesOrderID).ToList();

					// run after the order has been placed
					if (Configuration.CheckoutRunPlaceOrderActionRule)
					{
						// run once on the sales order
						this.salesOrderController.PlaceOrderAction(this.salesOrder, this.salesPayments, this.user, this.Request.UserHostAddress, this.PortalId);
						
						// Place-order actions run once per unit, so a line with a quantity of 3
						// triggers three calls with the same variant.
						var productVariantController = new ProductVariantController();
						// run once for each sales order detail
						foreach (var salesOrderDetail in this.salesOrder.SalesOrderDetails)
						{
							var productVariant = productVariantController.GetProductVariant(salesOrderDetail.ProductVariantID);
							for (int i = 0; i < salesOrderDetail.Quantity; i++)
							{
								productVariantController.PlaceOrderAction(salesOrderDetail, this.salesOrder, this.salesPayments, productVariant, this.user, this.Request.UserHostAddress, this.PortalId);	
							}
						}

						// refresh user role information if any actions have changed it
						DataCache.ClearUserCache(this.salesOrder.PortalID, this.UserInfo.Username);
					}

					// Rights and vouchers are issued only when the order status or the payment
					// status is Paid.
					if (this.salesOrder.Status == (int)SalesOrderStatusType.Paid || this.salesOrder.SalesPaymentStatus == (int)SalesPaymentStatusType.Paid)
					{
						// generate rights
						List<Right> rights = new List<Right>();
						var rightController = new RightController();
						foreach (SalesOrderDetail salesOrderDetail in this.salesOrder.SalesOrderDetails)
						{
							var productVariant = new ProductVariantController().GetProductVariant(salesOrderDetail.ProductVariantID);

							if (productVariant.RightDefinitionID.HasValue)
							{
								// The oldest unassigned rights are taken first by create date, up
								// to the line quantity, so 2 units take the two earliest rights.
								var productRights = rightController
									.GetUnassignedRights(productVariant.RightDefinitionID.Value)
									.OrderBy(x => x.CreateDate)
									.Take(salesOrderDetail.Quantity)
									.ToList();

								// if there aren't enough rights, log an exception
								if (productRights.Count < salesOrderDetail.Quantity)
								{
									// When there are too few rights, the shortage is logged and
									// none are assigned for that line. Other lines are still
									// processed.
									Exceptions.ProcessModuleLoadException(this, new InvalidOperationException(GetLocalResourceObject("NotEnough.Text").ToString()), false);
								}
								else
								{
									// assign the rights
									for (int i = 0; i < salesOrderDetail.Quantity; i++)
									{
										// Each right is tied to the order's user and to this line,
										// then saved one at a time.
										productRights[i].AssignedUserID = this.salesOrder.UserID.Value;
										productRights[i].IssueDate = DateTime.UtcNow;
										productRights[i].UpdateDate = DateTime.UtcNow;
										productRights[i].SalesOrderDetailID = salesOrderDetail.SalesOrderDetailID;
										rightController.Update(productRights[i]);
									}
									rights.AddRange(productRights);
								}
							}
						}

						// send an email receipt for the rights provided
						try
						{
							if (rights.Count > 0 && Configuration.CommunicationRightReceiptEmailActive)
							{
								// Right receipts are sent per sub-order in SalesOrders, each with
								// only the rights whose line belongs to that sub-order.
								foreach (var so in this.salesOrder.SalesOrders)
								{
									var soRights = rights.Where(x => x.SalesOrderDetail.SalesOrderID == so.SalesOrderID).ToList();
									
									if (soRights.Count > 0)
									{
										string fromEmail = "", toEmail = "", ccEmail = "", subject = "", message = "", toMobileEmail = "";

										new CommunicationController().CreateRightReceiptEmail(so, soRights, this.user, this.PortalId, out fromEmail, out toEmail, out ccEmail, out subject, out message, out toMobileEmail);

										// An empty mobile text sends the normal message. Otherwise
										// the mobile text is sent as the body with the HTML format
										// argument.
										if (string.IsNullOrEmpty(toMobileEmail.Trim()))
										{
											DotNetNuke.Services.Mail.Mail.SendMail(fromEmail, toEmail, ccEmail, subject, message, "", "", "", "", "", "");
										}
										else
										{
											DotNetNuke.Services.Mail.Mail.SendMail(fromEmail, toEmail, ccEmail, subject, toMobileEmail, "", MailFormat.Html.ToString(), "", "", "", "");
										}
									}
								}
							}
						}
						catch (Exception ex)
						{
							// A failure in the right receipt is logged and does not block issuing
							// vouchers.
							Exceptions.ProcessModuleLoadException(this, ex, false);
						}

						// generate voucher
						List<Voucher> vouchers = new List<Voucher>();
						var voucherController = new VoucherController();
						var voucherHistoryController = new VoucherHistoryController();
						foreach (SalesOrderDetail salesOrderDetail in this.salesOrder.SalesOrderDetails)
						{
							var productVariant = new ProductVariantController().GetProductVariant(salesOrderDetail.ProductVariantID);

							if (productVariant.VoucherDefinitionID.HasValue)
							{
								var voucherDefinition = new VoucherDefinitionController().GetVoucherDefinition(productVariant.VoucherDefinitionID.Value);

								// create as many vouchers as requested
								for (int i = 0; i < salesOrderDetail.Quantity; i++)
								{
									// The code is 16 upper-case characters taken from the base-32
									// form of a new GUID, and it is stored encrypted with the
									// configured key.
									var voucher = new Voucher
									{
										VoucherDefinitionID = voucherDefinition.VoucherDefinitionID,
										Amount = voucherDefinition.Amount,
										Status = (int) VoucherStatusType.Active,
										AssignedUserID = this.salesOrder.UserID.Value,
										Deleted = false,
										AdminNotes = null,
										PortalID = this.PortalId,
										UpdateDate = DateTime.UtcNow,
										Code = StringCrypt.Encrypt(StringConvert.ToBase32String(Guid.NewGuid().ToByteArray()).Substring(0, 16).ToUpper(), Configuration.DecryptedSecurityEncryptionKey),
										InitialAmount = voucherDefinition.Amount,
										IssueDate = DateTime.UtcNow,
										CreateDate = DateTime.UtcNow,
										SalesOrderDetailID = salesOrderDetail.SalesOrderDetailID
									};
									voucherController.Insert(voucher);

									// The history row records the voucher's starting amount as its
									// adjustment, using the voucher ID assigned by the insert
									// above.
									var voucherHistory = new VoucherHistory
									{
										AmountAdjustment = voucher.Amount,
										CreateDate = DateTime.UtcNow,
										HistoryDate = DateTime.UtcNow,
										Operation = (int) VoucherHistoryOperationType.POii,
										UpdateDate = DateTime.UtcNow,
										VoucherID = voucher.VoucherID
									};
									voucherHistoryController.Insert(voucherHistory);

									// The promotion is worked out after the voucher is saved, for
									// this portal, user and host address.
									voucherController.CalculateVoucherPromotion(voucher, this.PortalId, this.user, this.Request.UserHostAddress);
									vouchers.Add(voucher);
								}
							}
						}

						// send an email receipt for the vouchers provided
						try
						{
							if (vouchers.Count > 0 && Configuration.CommunicationVoucherReceiptEmailActive)
							{
								string fromEmail = "", toEmail = "", ccEmail = "", subject = "", message = "", toMobileEmail = "";
								// A single voucher receipt covers every voucher issued for the
								// whole order.
								new CommunicationController().CreateVoucherReceiptEmail(salesOrder, vouchers, this.user, this.PortalId, out fromEmail, out toEmail, out ccEmail, out subject, out message, out toMobileEmail);	

								// check for mobile
								if (string.IsNullOrEmpty(toMobileEmail.Trim()))
								{
									DotNetNuke.Services.Mail.Mail.SendMail(fromEmail, toEmail, ccEmail, subject, message, "", "", "", "", "", "");
								}
								else
								{
									DotNetNuke.Services.Mail.Mail.SendMail(fromEmail, toEmail, ccEmail, subject, toMobileEmail, "", MailFormat.Html.ToString(), "", "", "", ""); 
								}
							}
						}
						catch (Exception ex)
						{
							// A failure in the voucher receipt is logged and processing carries
							// on.
							Exceptions.ProcessModuleLoadException(this, ex, false);
						}
					
					}

					// delete cookie and session cache variables
					CartController.Instance.DeleteCartCookie(this.PortalId);
					// The cart cookie, the payment session and the wish-list session value are all
					// cleared before the emails go out, whatever the order status.
					CartController.Instance.ClearSalesPaymentSession(this.PortalId);
					this.SessionStore.SetValue(Global.SessionKeys.WishListID + GetLocalResourceObject("WishListIDExtender").ToString() + this.PortalId, null);

					// handle email messages
					try
					{
						// A Quoting order gets a quote email and the credit-card order method gets
						// a receipt. Any other case gets an invoice, when that email is switched
						// on.
						if (this.salesOrder.Status == (int)SalesOrderStatusType.Quoting)
						{
							if (Configuration.CommunicationSalesOrderQuoteEmailActive)
							{
								string fromEmail = "", toEmail = "", ccEmail = "", subject = "", message = "", toMobileEmail = "";
								new CommunicationController().CreateSalesOrderQuoteEmail(this.salesOrder, this.salesPayments, this.user, this.PortalId, out fromEmail, out toEmail, out ccEmail, out subject, out message, out toMobileEmail);

								// check for mobile
								if (string.IsNullOrEmpty(toMobileEmail.Trim()))
								{
									DotNetNuke.Services.Mail.Mail.SendMail(fromEmail, toEmail, ccEmail, subject, message, "", "", "", "", "", "");
								}
								else
								{
									DotNetNuke.Services.Mail.Mail.SendMail(fromEmail, toEmail, ccEmail, subject, toMobileEmail, "", MailFormat.Html.ToString(), "", "", "", ""); 
								}
							}
						}
						else if (this.SalesOrderMethodsRadioButtonList.SelectedValue == GetLocalResourceObject("CreditCard").ToString())
						{
							if (Configuration.CommunicationSalesOrderReceiptEmailActive)
							{
								string fromEmail = "", toEmail = "", ccEmail = "", subject = "", message = "", toMobileEmail = "";
								new CommunicationController().CreateSalesOrderReceiptEmail(this.salesOrder, this.salesPayments, this.user, this.PortalId, out fromEmail, out toEmail, out ccEmail, out subject, out message, out toMobileEmail);

								// check for mobile
								if (string.IsNullOrEmpty(toMobileEmail.Trim()))
								{
									DotNetNuke.Services.Mail.Mail.SendMail(fromEmail, toEmail, ccEmail, subject, message, "", "", "", "", "", "");
								}
								else
								{
									DotNetNuke.Services.Mail.Mail.SendMail(fromEmail, toEmail, ccEmail, subject, toMobileEmail, "", MailFormat.Html.ToString(), "", "", "", ""); 
								}
							}
						}
						else if (Configuration.CommunicationSalesOrderInvoiceEmailActive)
						{
							string fromEmail = "", toEmail = "", ccEmail = "", subject = "", message = "", toMobileEmail = "";
							new CommunicationController().CreateSalesOrderInvoiceEmail(this.salesOrder, this.salesPayments, this.user, this.PortalId, out fromEmail, out toEmail, out ccEmail, out subject, out message, out toMobileEmail);

							// check for mobile
							if (string.IsNullOrEmpty(toMobileEmail.Trim()))
							{
								DotNetNuke.Services.Mail.Mail.SendMail(fromEmail, toEmail, ccEmail, subject, message, "", "", "", "", "", "");
							}
							else
							{
								DotNetNuke.Services.Mail.Mail.SendMail(fromEmail, toEmail, ccEmail, subject, toMobileEmail, "", MailFormat.Html.ToString(), "", "", "", ""); 
							}
						}
					}
					catch
					{
						// fail silently
					}

					// The alert email has its own try block, so it is still attempted when the
					// customer email fails. Errors here are logged, unlike the silent catch above.
					try
					{
						// always send the admin alert no matter what - it's the most important part!
						if (Configuration.CommunicationSalesOrderAlertEmailActive)
						{
							string fromEmail = "", toEmail = "", ccEmail = "", subject = "", message = "", toMobileEmail = "";
							new CommunicationController().CreateSalesOrderAlertEmail(this.salesOrder, this.salesPayments, this.user, this.PortalId, out fromEmail, out toEmail, out ccEmail, out subject, out message, out toMobileEmail);

							if (string.IsNullOrEmpty(toMobileEmail.Trim()))
							{
								DotNetNuke.Services.Mail.Mail.SendMail(fromEmail, toEmail, ccEmail, subject, message, "", "", "", "", "", "");
							}
							else
							{
								DotNetNuke.Services.Mail.Mail.SendMail(fromEmail, toEmail, ccEmail, subject, toMobileEmail, "", MailFormat.Html.ToString(), "", "", "", ""); 
							}
						}
					}
					catch (Exception ex)
					{
						Exceptions.ProcessModuleLoadException(this, ex, false);
					}

					// redirect to the confirmation page after successful checkout
					var values = new[] { Global.QueryStringKeys.SalesOrderGUID + GetLocalResourceObject("SalesOrderGUID3").ToString() + this.salesOrder.SalesOrderGUID,
						Global.QueryStringKeys.TransactionToken + GetLocalResourceObject("TransactionToken2").ToString() + this.SessionStore.GetValue(Global.SessionKeys.TransactionToken + GetLocalResourceObject("TransactionTokenExtender").ToString() + this.PortalId) };

					var moduleController = new ModuleController();
					// The confirmation tab is found by module definition and then localised for
					// this portal before the URL is built.
					var tabId = Util.GetLocalizedTabID(moduleController.GetModuleByDefinition(this.PortalId, Global.ModuleDefinitionNames.Confirmation).TabID, this.PortalId);
					var redirectUrl = Globals.NavigateURL(tabId, string.Empty, values);

					// An already paid order is redirected through a registered client script.
					// Otherwise Response.Redirect is used with false, so the response is not ended
					// at that point.
					if (alreadyPaid)
					{
						this.Page.ClientScript.RegisterStartupScript(GetType(), GetLocalResourceObject("RedirectScriptRegistrationKey.Text").ToString(), GetLocalResourceObject("RedirectScript1.Text").ToString() + redirectUrl + GetLocalResourceObject("RedirectScript2.Text").ToString(), true);
					}
					else
					{
						this.Response.Redirect(redirectUrl, false);
					}
				}
				else
				{
					// if the response code = 1, this is an Off-site request, process the result
					if (checkoutSalesPayment.PaymentGatewayResponseCode.Value == 1)
					{
						// always redirect
						if (!string.IsNullOrEmpty(checkoutSalesPayment.PaymentGatewayPaymentRedirectUrl))
						{
							// When the gateway gives a redirect URL, the method redirects and
							// returns, which skips the form post and the response-code messages
							// below.
							this.Response.Redirect(checkoutSalesPayment.PaymentGatewayPaymentRedirectUrl, false);
							return;
						}
						
						// remote post requested
						if (!string.IsNullOrEmpty(checkoutSalesPayment.PaymentGatewayPaymentFormPost))
						{
							// A blank target registers the script through ScriptManager on
							// UpdatePanel1; any other target uses the page's ClientScript.
							if (checkoutSalesPayment.PaymentGatewayPaymentTarget == GetLocalResourceObject("TargetBlank").ToString())
							{
								string remotePostScript = GetLocalResourceObject("BlankTarget1.Text").ToString();
										
								// The gateway form markup goes through three resource-defined
								// replacements in this branch before it is wrapped in script text.
								string remotePostScriptExtension = checkoutSalesPayment.PaymentGatewayPaymentFormPost
									// possible Java execution vulnerability
									.Replace(GetLocalResourceObject("Replace1.Text").ToString(), GetLocalResourceObject("Replace1Extender.Text").ToString())
									.Replace(GetLocalResourceObject("Replace2.Text").ToString(), GetLocalResourceObject("Replace2Extender.Text").ToString())
									.Replace(GetLocalResourceObject("Replace3.Text").ToString(), GetLocalResourceObject("Replace3Extender.Text").ToString());
										
								remotePostScript += GetLocalResourceObject("BlankTargetForm.Text").ToString() + remotePostScriptExtension;

								remotePostScript += GetLocalResourceObject("BlankTarget2.Text").ToString();

								ScriptManager.RegisterStartupScript(this.UpdatePanel1, this.UpdatePanel1.GetType(), GetLocalResourceObject("ScriptRegistrationKey.Text").ToString(), remotePostScript, true);
							}
							else
							{
								// This branch applies only the first two of those replacements
								// before wrapping the markup.
								var remotePostScript = GetLocalResourceObject("FormScript1.Text").ToString() + checkoutSalesPayment.PaymentGatewayPaymentFormPost
									// possible Java execution vulnerability
									.Replace(GetLocalResourceObject("Replace1.Text").ToString(), GetLocalResourceObject("Replace1Extender.Text").ToString())
									.Replace(GetLocalResourceObject("Replace2.Text").ToString(), GetLocalResourceObject("Replace2Extender.Text").ToString()) +
								GetLocalResourceObject("FormScript2.Text").ToString();
									
								this.Page.ClientScript.RegisterStartupScript(GetType(), "submitValues", remotePostScript, true);
							}
						}
					} 

					// Code 100 shows the declined message with the gateway text HTML-encoded.
					// Codes 200 and 300 show a processing error and log the gateway text. Any
					// other code leaves the summary as it was.
					if (checkoutSalesPayment.PaymentGatewayResponseCode.Value == 100)
					{
						this.SummaryLabel.Text = DotNetNuke.Services.Localization.Localization.GetString(Global.LocalizedStrings.Message_PaymentDeclined, Global.FilePaths.LocalSharedResourceFile) + GetLocalResourceObject("SummaryLabel.Text").ToString() + HttpUtility.HtmlEncode(checkoutSalesPayment.PaymentGatewayResponseMessage);
					}
					else if (checkoutSalesPayment.PaymentGatewayResponseCode.Value == 200 || checkoutSalesPayment.PaymentGatewayResponseCode.Value == 300)
					{
						this.SummaryLabel.Text = DotNetNuke.Services.Localization.Localization.GetString(Global.LocalizedStrings.Message_SalesOrderProcessingError, Global.FilePaths.LocalSharedResourceFile);
						Exceptions.ProcessModuleLoadException(this, new Exception(checkoutSalesPayment.PaymentGatewayResponseMessage), false);
					}
				}
			}
			catch (Exception ex)
			{
				// Errors from any step above, including card validation, show the generic
				// processing error and are logged.
				this.SummaryLabel.Text = DotNetNuke.Services.Localization.Localization.GetString(Global.LocalizedStrings.Message_SalesOrderProcessingError, Global.FilePaths.LocalSharedResourceFile);
				Exceptions.ProcessModuleLoadException(this, ex, false);
			}
		}
	}
}
