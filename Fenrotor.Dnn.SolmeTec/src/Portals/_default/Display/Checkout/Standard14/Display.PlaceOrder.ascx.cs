/*
 * Carries a checkout through to its end. ProcessSalesOrder first copies the billing address and
 * chosen payment into a UserPayment and a SalesPayment and stores them in session, encrypting card
 * data with the configured key; it skips this when called with isPage true. It then checks
 * availability and validation, recalculates and saves the order, and passes it to CartController
 * for quoted, payment or purchase-order processing. On success it stores a reusable payment and a
 * recurring order when needed, moves uploaded files, scores fraud, runs place-order actions,
 * issues rights and vouchers, sends emails, clears cart and session state, and sends the visitor
 * to confirmation. On failure it follows the gateway's redirect or form post, or shows a message.
 */
using DotNetNuke;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Content;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using DotNetNuke.Services.Mail;
using Fenrotor.Business.Fenrotor.SolmeTec;
using static Fenrotor.Business.Fenrotor.SolmeTec.Global;
using Fenrotor.Data.Dnn;
using Fenrotor.Data.Linq;
using Fenrotor.Gateway;
using Fenrotor.Security.Cryptography;
using Fenrotor.Text;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Caching;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Xml.Linq;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard14
{
	public partial class Display : StorefrontPortalModuleBase
	{
		/// <summary>
		/// isPage false reads payment data from the form controls; isPage true skips that, reuses
		/// the payments already held, and changes how the confirmation redirect is done. Any
		/// exception is caught at the end, shown as a generic processing error and logged.
		/// </summary>
		private void ProcessSalesOrder(bool isPage)
		{
			try
			{
				if (!isPage)
				{
					// The PO number is copied from the text box in both modes, even when payment
					// is selected.
					salesOrder.PurchaseOrderNumber = PurchaseOrderNumberTextBox.Text;

					// The UserPayment copies the billing address from the order. Here it is only
					// put into session; it is persisted later only for deferred or recurring
					// orders.
					UserPayment userPayment = new UserPayment();
					userPayment.PortalID = this.PortalId;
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

					// Payment mode builds a new SalesPayment for the full order total, using the
					// billing address and the selected method.
					if (SalesOrderMethodsRadioButtonList.SelectedValue == Global.SalesOrderMethod.Payment)
					{
						SalesPayment salesPayment = new SalesPayment();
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

						salesPayment.UserHostAddress = Request.UserHostAddress;

						// The radio value must parse as an integer; that number is turned into a
						// PaymentMethodType to look up the portal's gateway.
						salesPayment.PaymentMethod = int.Parse(PaymentMethodRadioButtonList.SelectedValue);

						salesPayment.PaymentGateway = SalesPaymentController.Instance.GetPaymentGatewayByPaymentMethod((PaymentMethodType)Enum.ToObject(typeof(PaymentMethodType), salesPayment.PaymentMethod), this.PortalId);

						if (salesPayment.PaymentMethod == (int)PaymentMethodType.CreditCard)
						{
							// Spaces are stripped before validation. An invalid number throws, and
							// the outer catch turns it into the generic error before anything is
							// put into session.
							if (!Processor.ValidateCreditCardNumber(CreditCardNumberTextBox.Text.Replace(" ", "")))
							{
								throw new ArgumentException("CreditCard.InvalidCreditCardNumber");
							}

							// Number, verification code, expiry month and expiry year are each
							// encrypted with the configured key before being kept.
							salesPayment.CreditCardNumber = SymmetricStringCrypt.Encrypt(CreditCardNumberTextBox.Text.Replace(" ", ""), Configuration.DecryptedSecurityEncryptionKey);
							// The hint keeps only the last four digits: "4111 1111 1111 1234"
							// becomes 16 digits, and Remove(0, 16 - 4) leaves "1234".
							salesPayment.CreditCardHint = CreditCardNumberTextBox.Text.Replace(" ", "").Remove(0, CreditCardNumberTextBox.Text.Replace(" ", "").Length - 4);
							salesPayment.CreditCardCvv = SymmetricStringCrypt.Encrypt(CreditCardVerificationNumberTextBox.Text, Configuration.DecryptedSecurityEncryptionKey);
							salesPayment.CreditCardExpiryMonth = SymmetricStringCrypt.Encrypt(ExpirationMonthDropDownList.SelectedValue, Configuration.DecryptedSecurityEncryptionKey);
							salesPayment.CreditCardExpiryYear = SymmetricStringCrypt.Encrypt(ExpirationYearTextBox.Text, Configuration.DecryptedSecurityEncryptionKey);
						}
						else if (salesPayment.PaymentMethod == (int)PaymentMethodType.Chq)
						{
							salesPayment.InstitutionNumber = InstitutionNumberDropDownList.SelectedValue;
						}

						// The same encrypted card values, or the institution number, are copied to
						// the UserPayment so a stored payment can be created from it later.
						userPayment.PaymentMethod = salesPayment.PaymentMethod;

						if (salesPayment.PaymentMethod == (int)PaymentMethodType.CreditCard)
						{
							userPayment.CreditCardNumber = salesPayment.CreditCardNumber;
							userPayment.CreditCardHint = salesPayment.CreditCardHint;
							userPayment.CreditCardExpiryMonth = salesPayment.CreditCardExpiryMonth;
							userPayment.CreditCardExpiryYear = salesPayment.CreditCardExpiryYear;
							userPayment.CreditCardCvv = salesPayment.CreditCardCvv;
						}
						else if (salesPayment.PaymentMethod == (int)PaymentMethodType.Chq)
						{
							userPayment.InstitutionNumber = salesPayment.InstitutionNumber;
						}

						// An existing primary payment is removed before the new payment is added,
						// and the updated list is written back to session through CartController.
						SalesPayment primarySalesPayment = salesPayments.Where(sp => sp.Primary == true).FirstOrDefault();

						if (primarySalesPayment != null)
						{
							salesPayments.Remove(primarySalesPayment);
						}

						salesPayments.Add(salesPayment);

						CartController.Instance.SetSalesPaymentSession(this.PortalId, salesPayments);

						// The UserPayment is kept under a per-portal session key built from
						// SessionKeys.UserPayment and the portal ID.
						SessionStore.SetValue(SessionKeys.UserPayment + HiddenStrings.StringTable.GetString(796766) + this.PortalId, userPayment);
					}
					else
					{
						// In purchase-order mode the UserPayment is marked as Pop, all sales
						// payments are dropped, and the emptied list is saved to session.
						userPayment.PaymentMethod = (int)PaymentMethodType.Pop;

						SessionStore.SetValue(SessionKeys.UserPayment + HiddenStrings.StringTable.GetString(796772) + this.PortalId, userPayment);

						salesPayments.Clear();

						CartController.Instance.SetSalesPaymentSession(this.PortalId, salesPayments);

						SessionStore.SetValue(SessionKeys.UserPayment + HiddenStrings.StringTable.GetString(796778) + this.PortalId, userPayment);
					}
				}

				// Check if available

				XElement message = null;

				// The availability check comes first; on failure its XML message is localized into
				// the summary label and processing stops before anything is saved.
				if (!salesOrderController.IsAvailableForCheckout(salesOrder, user, Request.UserHostAddress, this.PortalId, ref message))
				{
					// Display Message
					SummaryLabel.Text = ContentLocale.GetValue(message);

					return;
				}

				// Validate Sales Order
				List<ValidationResult> validationResults = salesOrderController.Validate(salesOrder, user, Request.UserHostAddress, this.PortalId);

				// Validation failures are joined into one summary text and stop processing.
				// Example: two failures show both texts, separated by the joining string.
				if (validationResults.Count > 0)
				{
					// Display Messages

					SummaryLabel.Text = string.Join(HiddenStrings.StringTable.GetString(796784), validationResults.Select(vr => vr.Text).ToArray());

					return;
				}

				// Calculate Sales Order

				CartController.Instance.CalculateAll(salesOrder, salesPayments, user, Request.UserHostAddress, this.PortalId);

				// The order is recalculated with the current payments and saved before it is
				// passed to any processor.
				salesOrderController.Update(salesOrder);

				// Process Sales Order

				SalesPayment gatewaySalesPayment = salesPayments.Where(sp => sp.Primary == true).FirstOrDefault();
				// A fresh GUID token is stored in session per portal; the notify URL and the
				// confirmation URL both read it back, so both carry the same token.
				string transactionToken = SessionKeys.TransactionToken + HiddenStrings.StringTable.GetString(796790) + this.PortalId;

				SessionStore.SetValue(transactionToken, Guid.NewGuid().ToString());

				bool success = false;

				// Processor choice: quoted products take precedence over the selected method, then
				// payment mode, otherwise purchase order.
				if (salesOrder.HasQuotedProduct)
				{
					success = CartController.Instance.ProcessQuotedOrder(salesOrder, this.PortalId, this.Context);
				}
				else if (SalesOrderMethodsRadioButtonList.SelectedValue == Global.SalesOrderMethod.Payment)
				{
					// The notify and cancel URLs point back to the current tab with the order
					// GUID, and only the notify URL carries the transaction token; new
					// Uri(Request.Url, ...) makes them absolute.
					string[] parameters = new string[] { Global.QueryStringKeys.PaymentReturnAction + HiddenStrings.StringTable.GetString(796832), Global.QueryStringKeys.SalesOrderGUID + HiddenStrings.StringTable.GetString(796852) + salesOrder.SalesOrderGUID, Global.QueryStringKeys.TransactionToken + HiddenStrings.StringTable.GetString(796858) + SessionStore.GetValue(SessionKeys.TransactionToken + HiddenStrings.StringTable.GetString(796864) + this.PortalId) };
					string notifyUrl = new Uri(Request.Url, Globals.NavigateURL(PortalSettings.ActiveTab.TabID, null, parameters)).ToString();

					string[] cancelParameters = new string[] { Global.QueryStringKeys.PaymentReturnAction + HiddenStrings.StringTable.GetString(796870), Global.QueryStringKeys.SalesOrderGUID + HiddenStrings.StringTable.GetString(796888) + salesOrder.SalesOrderGUID };
					string cancelReturnUrl = new Uri(Request.Url, Globals.NavigateURL(PortalSettings.ActiveTab.TabID, null, cancelParameters)).ToString();

					// A return URL is built only when a primary payment exists; it names the
					// portal and the URL-encoded gateway, and is null otherwise.
					string returnUrl = gatewaySalesPayment != null ? new Uri(Request.Url, Page.ResolveUrl(HiddenStrings.StringTable.GetString(796894) + Global.QueryStringKeys.PortalID + HiddenStrings.StringTable.GetString(797060) + this.PortalId + HiddenStrings.StringTable.GetString(797066) + Global.QueryStringKeys.PaymentGateway + HiddenStrings.StringTable.GetString(797072) + HttpUtility.UrlEncode(gatewaySalesPayment.PaymentGateway))).ToString() : null;

					success = CartController.Instance.ProcessCheckoutPayment(salesOrder, salesPayments, user, this.PortalId, notifyUrl, cancelReturnUrl, returnUrl, isPage, this.Context);
				}
				else
				{
					success = CartController.Instance.ProcessPurchaseOrder(salesOrder, this.PortalId, this.Context);
				}

				if (success)
				{
					// The flag is set by the first line whose product variant has a required
					// product with a defer date or a positive defer interval, and the loop then
					// stops.
					bool contains = false;
					RequiredProductController requiredProductController = new RequiredProductController();

					foreach (SalesOrderDetail salesOrderDetail in salesOrder.SalesOrderDetails)
					{
						var requiredProducts = requiredProductController.GetRequiredProductsByProductVariant(salesOrderDetail.ProductVariantID);

						if (requiredProducts.Any(rp => rp.DeferDate.HasValue || rp.DeferInterval > 0))
						{
							contains = true;

							break;
						}
					}

					// Recurring setup runs when deferred required products were found, or when any
					// line has both a frequency interval and an interval type.
					if (contains || (from sod in salesOrder.SalesOrderDetails where sod.FrequencyInterval.HasValue && sod.FrequencyIntervalType.HasValue select sod).Count() > 0)
					{
						UserPaymentController userPaymentController = new UserPaymentController();

						// Reuses the UserPayment placed in session before processing; with isPage
						// true it comes from an earlier request.
						UserPayment tempUserPayment = (UserPayment)SessionStore.GetValue(SessionKeys.UserPayment + HiddenStrings.StringTable.GetString(797086) + this.PortalId);

						if (gatewaySalesPayment != null)
						{
							if (gatewaySalesPayment.PaymentMethod == (int)PaymentMethodType.CreditCard)
							{
								// With card tokens enabled, the payment is created at the gateway,
								// then the encrypted card fields are cleared and replaced by the
								// gateway's payment number, profile number and hint. If creation
								// fails the error is logged and the card fields stay as they were.
								if (Configuration.PaymentMethodsCreditCardTokenActive)
								{
									try
									{
										UserPaymentController.Instance.CreatePayment(tempUserPayment, this.PortalId);

										tempUserPayment.CreditCardNumber = null;
										tempUserPayment.CreditCardExpiryMonth = null;
										tempUserPayment.CreditCardExpiryYear = null;
										tempUserPayment.CreditCardHint = null;
										tempUserPayment.CreditCardCvv = null;
										tempUserPayment.PaymentNumber = tempUserPayment.PaymentGatewayPaymentNumber;
										tempUserPayment.ProfileNumber = tempUserPayment.PaymentGatewayProfileNumber;
										tempUserPayment.PaymentHint = tempUserPayment.PaymentGatewayPaymentHint;
									}
									catch (Exception ex)
									{
										DotNetNuke.Services.Exceptions.Exceptions.ProcessModuleLoadException(this, ex, false);
									}
								}
							}
							else if (gatewaySalesPayment.PaymentMethod == (int)PaymentMethodType.PayPal)
							{
								// For the PayPal method, the gateway's payment number is copied
								// from the sales payment.
								tempUserPayment.PaymentNumber = gatewaySalesPayment.PaymentGatewayPaymentNumber;
							}
						}

						// A matching stored payment is reused instead of inserting a duplicate; a
						// new one is inserted, without its verification code unless configuration
						// allows storing it.
						UserPayment userPayment = userPaymentController.FindMatchingUserPayment(tempUserPayment);

						if (userPayment == null)
						{
							if (!Configuration.SecurityStoreCreditCardVerification)
							{
								tempUserPayment.CreditCardCvv = null;
							}

							userPaymentController.Insert(tempUserPayment);
						}
						else
						{
							tempUserPayment = userPayment;
						}

						RecurringSalesOrderController recurringSalesOrderController = new RecurringSalesOrderController();

						// The recurring order is created with whichever payment was found or
						// inserted.
						recurringSalesOrderController.CreateRecurringSalesOrder(salesOrder, tempUserPayment, this.PortalId);
					}

					// Uploaded files from the order's dynamic form and from each line's form are
					// moved into a per-portal folder under the module folder.
					string targetPath = Request.MapPath(Global.FilePaths.ModuleFolder) + HiddenStrings.StringTable.GetString(797092) + this.PortalId + HiddenStrings.StringTable.GetString(797112);

					// Save Files

					CartController.Instance.MovePostedFiles(targetPath, salesOrder.DynamicFormResult);

					foreach (SalesOrderDetail detail in salesOrder.SalesOrderDetails)
					{
						CartController.Instance.MovePostedFiles(targetPath, detail.DynamicFormResult);
					}

					try
					{
						// Fraud scoring runs only when enabled and the session user context
						// differs from a fixed value; errors are logged and do not stop the order.
						if (Configuration.RiskMethodsFraudActive && SessionStore.GetValue<string>(SessionKeys.UserContext) != HiddenStrings.StringTable.GetString(797142))
						{
							RiskMethodController riskMethodController = new RiskMethodController();

							riskMethodController.RegisterOrderCompletedEvent(salesOrder, salesPayments, this.PortalId);

							// The score and the configured risk gateway are saved with a second
							// Update.
							salesOrder.FraudScore = riskMethodController.GetFraudScore(salesOrder, salesPayments, this.PortalId);
							salesOrder.FraudRiskGateway = Configuration.RiskMethodsFraudRiskGateway;

							salesOrderController.Update(salesOrder);
						}
					}
					catch (Exception ex)
					{
						Exceptions.ProcessModuleLoadException(this, ex, false);
					}

					// Payments are reloaded from storage, so the actions and emails below see what
					// processing saved rather than the in-memory list.
					salesPayments = new SalesPaymentController().GetSalesPaymentsBySalesOrder(salesOrder.SalesOrderID).ToList();

					// When enabled, the order-level action runs once and the variant action runs
					// once per unit: a line with quantity 3 triggers it three times. The user's
					// cache is cleared afterwards.
					if (Configuration.CheckoutRunPlaceOrderActionRule)
					{
						salesOrderController.PlaceOrderAction(salesOrder, salesPayments, user, Request.UserHostAddress, this.PortalId);

						ProductVariantController productVariantController = new ProductVariantController();

						foreach (SalesOrderDetail salesOrderDetail in salesOrder.SalesOrderDetails)
						{
							ProductVariant productVariant = productVariantController.GetProductVariant(salesOrderDetail.ProductVariantID);

							for (int i = 0; i < salesOrderDetail.Quantity; i++)
							{
								productVariantController.PlaceOrderAction(salesOrderDetail, salesOrder, salesPayments, productVariant, user, Request.UserHostAddress, this.PortalId);
							}
						}

						DataCache.ClearUserCache(salesOrder.PortalID, this.UserInfo.Username);
					}

					// Assign Rights

					if (salesOrder.Status == (int)SalesOrderStatusType.Completed || salesOrder.SalesPaymentStatus == (int)SalesPaymentStatusType.Completed)
					{
						// Rights and vouchers are issued only when the order status or its payment
						// status is Completed.
						List<Right> rights = new List<Right>();
						List<Right> assignedRights = new List<Right>();

						RightController rightController = new RightController();

						// Get & Assign Keys

						foreach (SalesOrderDetail salesOrderDetail in salesOrder.SalesOrderDetails)
						{
							ProductVariant productVariant = new ProductVariantController().GetProductVariant(salesOrderDetail.ProductVariantID);

							if (productVariant.RightDefinitionID.HasValue)
							{
								// The oldest unassigned rights are taken, up to the line quantity.
								// Example: quantity 5 with only 3 available logs an error and
								// assigns none for that line instead of a partial set.
								rights = rightController.GetUnassignedRights(productVariant.RightDefinitionID.Value).OrderBy(r => r.CreateDate).Take(salesOrderDetail.Quantity).ToList();

								if (rights.Count < salesOrderDetail.Quantity)
								{
									// Insufficient rights exception

									Exceptions.ProcessModuleLoadException(this, new InvalidOperationException(HiddenStrings.StringTable.GetString(797168)), false);
								}
								else
								{
									for (int i = 0; i < salesOrderDetail.Quantity; i++)
									{
										// Each right is tied to the order's user, the detail line
										// and the current UTC time; salesOrder.UserID is read with
										// .Value, so this path expects the order to have a user.
										rights[i].AssignedUserID = salesOrder.UserID.Value;
										rights[i].IssueDate = DateTime.UtcNow;
										rights[i].UpdateDate = DateTime.UtcNow;
										rights[i].SalesOrderDetailID = salesOrderDetail.SalesOrderDetailID;

										rightController.Update(rights[i]);
									}

									assignedRights.AddRange(rights);
								}
							}
						}

						// Email Rights

						try
						{
							// Receipts are grouped per sub-order by comparing each right's
							// AssignedUser with the sub-order's User, so each email lists only
							// that user's rights.
							if (assignedRights.Count > 0 && Configuration.CommunicationRightReceiptEmailActive)
							{
								foreach (SalesOrder singleSalesOrder in salesOrder.SalesOrders)
								{
									List<Right> groupedRights = assignedRights.Where(r => r.AssignedUser == singleSalesOrder.User).ToList();

									if (groupedRights.Count > 0)
									{
										string mailFrom = ""; string to = ""; string cc = ""; string subject = ""; string body = ""; string bcc = "";

										new CommunicationController().CreateRightReceiptEmail(singleSalesOrder, groupedRights, user, this.PortalId, ref mailFrom, ref to, ref cc, ref subject, ref body, ref bcc);

										// CommunicationController fills the mail fields by
										// reference; an empty or whitespace bcc selects the first
										// SendMail call, anything else the second.
										if (string.IsNullOrEmpty(bcc.Trim()))
										{
											Mail.SendMail(mailFrom, to, cc, subject, body, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
										}
										else
										{
											Mail.SendMail(mailFrom, to, cc, subject, bcc, string.Empty, HiddenStrings.StringTable.GetString(797420), string.Empty, string.Empty, string.Empty, string.Empty);
										}
									}
								}
							}
						}
						catch (Exception ex)
						{
							Exceptions.ProcessModuleLoadException(this, ex, false);
						}

						// Assign Vouchers

						List<Voucher> vouchers = new List<Voucher>();

						VoucherController voucherController = new VoucherController();
						VoucherHistoryController voucherHistoryController = new VoucherHistoryController();

						foreach (SalesOrderDetail salesOrderDetail in salesOrder.SalesOrderDetails)
						{
							ProductVariant productVariant = new ProductVariantController().GetProductVariant(salesOrderDetail.ProductVariantID);

							if (productVariant.VoucherDefinitionID.HasValue)
							{
								VoucherDefinition voucherDefinition = new VoucherDefinitionController().GetVoucherDefinition(productVariant.VoucherDefinitionID.Value);

								// One voucher is created per unit of quantity, with the
								// definition's amount as both current and initial amount.
								for (int i = 0; i < salesOrderDetail.Quantity; i++)
								{
									// Generate Voucher

									Voucher voucher = new Voucher();
									voucher.VoucherDefinitionID = voucherDefinition.VoucherDefinitionID;
									voucher.Amount = voucherDefinition.Amount;
									voucher.Status = (int)VoucherStatusType.Active;
									voucher.AssignedUserID = salesOrder.UserID.Value;
									voucher.Deleted = false;
									voucher.AdminNotes = null;
									voucher.PortalID = this.PortalId;

									voucher.UpdateDate = DateTime.UtcNow;
									// The code is the first 16 characters of the base32 form of a
									// new GUID, upper-cased, then encrypted with the configured
									// key before storage.
									voucher.Code = StringCrypt.Encrypt(StringConvert.ToBase32String(Guid.NewGuid().ToByteArray()).Substring(0, 16).ToUpper(), Configuration.DecryptedSecurityEncryptionKey);
									voucher.InitialAmount = voucherDefinition.Amount;
									voucher.IssueDate = DateTime.UtcNow;
									voucher.CreateDate = DateTime.UtcNow;
									voucher.SalesOrderDetailID = salesOrderDetail.SalesOrderDetailID;

									// The voucher is inserted first so its VoucherID exists for
									// the history record that logs the purchase amount.
									voucherController.Insert(voucher);

									VoucherHistory voucherHistory = new VoucherHistory();
									voucherHistory.AmountAdjustment = voucher.Amount;
									voucherHistory.CreateDate = DateTime.UtcNow;
									voucherHistory.HistoryDate = DateTime.UtcNow;
									voucherHistory.Operation = (int)VoucherHistoryOperationType.VoucherPurchase;
									voucherHistory.UpdateDate = DateTime.UtcNow;
									voucherHistory.VoucherID = voucher.VoucherID;

									voucherHistoryController.Insert(voucherHistory);

									// Promotion is calculated for each voucher after its history
									// record is written.
									voucherController.CalculateVoucherPromotion(voucher, this.PortalId, user, Request.UserHostAddress);

									vouchers.Add(voucher);
								}
							}
						}

						// Email Vouchers

						try
						{
							if (vouchers.Count > 0 && Configuration.CommunicationVoucherReceiptEmailActive)
							{
								string mailFrom = ""; string to = ""; string cc = ""; string subject = ""; string body = ""; string bcc = "";

								new CommunicationController().CreateVoucherReceiptEmail(salesOrder, vouchers, user, this.PortalId, ref mailFrom, ref to, ref cc, ref subject, ref body, ref bcc);

								if (string.IsNullOrEmpty(bcc.Trim()))
								{
									Mail.SendMail(mailFrom, to, cc, subject, body, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
								}
								else
								{
									Mail.SendMail(mailFrom, to, cc, subject, bcc, string.Empty, HiddenStrings.StringTable.GetString(797432), string.Empty, string.Empty, string.Empty, string.Empty);
								}
							}
						}
						catch (Exception ex)
						{
							Exceptions.ProcessModuleLoadException(this, ex, false);
						}
					}

					// Clear cart cookie

					CartController.Instance.DeleteCartCookie(this.PortalId);

					// Clear transient sales payment values

					CartController.Instance.ClearSalesPaymentSession(this.PortalId);

					// Reset wish list

					SessionStore.SetValue(SessionKeys.WishListID + HiddenStrings.StringTable.GetString(797444) + this.PortalId, null);

					// Email Sales Order

					try
					{
						// Quoted orders get a quote email, payment mode a receipt, and purchase
						// orders an invoice, each only if enabled; any exception from this block
						// is ignored without logging.
						if (salesOrder.Status == (int)SalesOrderStatusType.Quoted)
						{
							if (Configuration.CommunicationSalesOrderQuoteEmailActive)
							{
								string mailFrom = ""; string to = ""; string cc = ""; string subject = ""; string body = ""; string bcc = "";

								new CommunicationController().CreateSalesOrderQuoteEmail(salesOrder, salesPayments, user, this.PortalId, ref mailFrom, ref to, ref cc, ref subject, ref body, ref bcc);

								if (string.IsNullOrEmpty(bcc.Trim()))
								{
									Mail.SendMail(mailFrom, to, cc, subject, body, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
								}
								else
								{
									Mail.SendMail(mailFrom, to, cc, subject, bcc, string.Empty, HiddenStrings.StringTable.GetString(797450), string.Empty, string.Empty, string.Empty, string.Empty);
								}
							}
						}
						else if (SalesOrderMethodsRadioButtonList.SelectedValue == Global.SalesOrderMethod.Payment)
						{
							if (Configuration.CommunicationSalesOrderReceiptEmailActive)
							{
								string mailFrom = ""; string to = ""; string cc = ""; string subject = ""; string body = ""; string bcc = "";

								new CommunicationController().CreateSalesOrderReceiptEmail(salesOrder, salesPayments, user, this.PortalId, ref mailFrom, ref to, ref cc, ref subject, ref body, ref bcc);

								if (string.IsNullOrEmpty(bcc.Trim()))
								{
									Mail.SendMail(mailFrom, to, cc, subject, body, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
								}
								else
								{
									Mail.SendMail(mailFrom, to, cc, subject, bcc, string.Empty, HiddenStrings.StringTable.GetString(797498), string.Empty, string.Empty, string.Empty, string.Empty);
								}
							}
						}
						else
						{
							if (Configuration.CommunicationSalesOrderInvoiceEmailActive)
							{
								string mailFrom = ""; string to = ""; string cc = ""; string subject = ""; string body = ""; string bcc = "";

								new CommunicationController().CreateSalesOrderInvoiceEmail(salesOrder, salesPayments, user, this.PortalId, ref mailFrom, ref to, ref cc, ref subject, ref body, ref bcc);

								if (string.IsNullOrEmpty(bcc.Trim()))
								{
									Mail.SendMail(mailFrom, to, cc, subject, body, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
								}
								else
								{
									Mail.SendMail(mailFrom, to, cc, subject, bcc, string.Empty, HiddenStrings.StringTable.GetString(797510), string.Empty, string.Empty, string.Empty, string.Empty);
								}
							}
						}
					}
					catch
					{
					}

					// Email Alert

					try
					{
						// The alert email is sent regardless of order type whenever it is enabled;
						// its failures are logged.
						if (Configuration.CommunicationSalesOrderAlertEmailActive)
						{
							string mailFrom = ""; string to = ""; string cc = ""; string subject = ""; string body = ""; string bcc = "";

							new CommunicationController().CreateSalesOrderAlertEmail(salesOrder, salesPayments, user, this.PortalId, ref mailFrom, ref to, ref cc, ref subject, ref body, ref bcc);

							if (string.IsNullOrEmpty(bcc.Trim()))
							{
								Mail.SendMail(mailFrom, to, cc, subject, body, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
							}
							else
							{
								Mail.SendMail(mailFrom, to, cc, subject, bcc, string.Empty, HiddenStrings.StringTable.GetString(797522), string.Empty, string.Empty, string.Empty, string.Empty);
							}
						}
					}
					catch (Exception ex)
					{
						Exceptions.ProcessModuleLoadException(this, ex, false);
					}

					// The confirmation URL targets the localized tab of the portal's confirmation
					// module, carrying the order GUID and the same transaction token.
					string[] parameters = new string[] { Global.QueryStringKeys.SalesOrderGUID + HiddenStrings.StringTable.GetString(797534) + salesOrder.SalesOrderGUID, Global.QueryStringKeys.TransactionToken + HiddenStrings.StringTable.GetString(797540) + SessionStore.GetValue(SessionKeys.TransactionToken + HiddenStrings.StringTable.GetString(797546) + this.PortalId) };
					string confirmationPageUrl = Globals.NavigateURL(Util.GetLocalizedTabID(new ModuleController().GetModuleByDefinition(this.PortalId, ModuleDefinitionNames.Confirmation).TabID, this.PortalId), null, parameters);

					// On a page-level call the redirect is done by a startup script; otherwise
					// Response.Redirect is used without ending the response.
					if (isPage)
					{
						Page.ClientScript.RegisterStartupScript(this.GetType(), HiddenStrings.StringTable.GetString(797552), HiddenStrings.StringTable.GetString(797596) + confirmationPageUrl + HiddenStrings.StringTable.GetString(797642), true);
					}
					else
					{
						this.Response.Redirect(confirmationPageUrl, false);
					}
				}
				else
				{
					// Payment Failed

					if (gatewaySalesPayment.PaymentGatewayResponseCode.Value == 1)
					{
						// With response code 1, a redirect URL is followed first; failing that,
						// the gateway's form post is emitted as a startup script.
						if (!string.IsNullOrEmpty(gatewaySalesPayment.PaymentGatewayPaymentRedirectUrl))
						{
							this.Response.Redirect(gatewaySalesPayment.PaymentGatewayPaymentRedirectUrl, false);

							return;
						}
						else if (!string.IsNullOrEmpty(gatewaySalesPayment.PaymentGatewayPaymentFormPost))
						{
							// The first branch registers its script through the ScriptManager on
							// UpdatePanel1 and does not return; code 1 then matches none of the
							// message checks below.
							if (gatewaySalesPayment.PaymentGatewayPaymentTarget == HiddenStrings.StringTable.GetString(797650))
							{
								string script = HiddenStrings.StringTable.GetString(797668);

								string paymentFormPostHTML = gatewaySalesPayment.PaymentGatewayPaymentFormPost
									.Replace(HiddenStrings.StringTable.GetString(797898), HiddenStrings.StringTable.GetString(797912))
									.Replace(HiddenStrings.StringTable.GetString(797958), HiddenStrings.StringTable.GetString(797964))
									.Replace(HiddenStrings.StringTable.GetString(797972), HiddenStrings.StringTable.GetString(797978));

								script += HiddenStrings.StringTable.GetString(797986) + paymentFormPostHTML + HiddenStrings.StringTable.GetString(798054);

								ScriptManager.RegisterStartupScript(UpdatePanel1, UpdatePanel1.GetType(), HiddenStrings.StringTable.GetString(798152), script, true);
							}
							else
							{
								string script = HiddenStrings.StringTable.GetString(798202) + gatewaySalesPayment.PaymentGatewayPaymentFormPost.Replace(HiddenStrings.StringTable.GetString(798330), HiddenStrings.StringTable.GetString(798336))
									.Replace(HiddenStrings.StringTable.GetString(798344), HiddenStrings.StringTable.GetString(798350))
									+ HiddenStrings.StringTable.GetString(798358);

								Page.ClientScript.RegisterStartupScript(this.GetType(), HiddenStrings.StringTable.GetString(798430), script, true);

								return;
							}
						}
					}

					// Code 100 shows the localized decline text followed by the gateway's message;
					// 200 and 300 show only the generic error and log the gateway message.
					if (gatewaySalesPayment.PaymentGatewayResponseCode.Value == 100)
					{
						// Payment declined

						SummaryLabel.Text = Localization.GetString(Global.LocalizedStrings.Message_PaymentDeclined, Global.FilePaths.LocalSharedResourceFile) + HiddenStrings.StringTable.GetString(798480) + gatewaySalesPayment.PaymentGatewayResponseMessage;
					}
					else if (gatewaySalesPayment.PaymentGatewayResponseCode.Value == 200 || gatewaySalesPayment.PaymentGatewayResponseCode.Value == 300)
					{
						SummaryLabel.Text = Localization.GetString(Global.LocalizedStrings.Message_SalesOrderProcessingError, Global.FilePaths.LocalSharedResourceFile);

						// Log all gateway errors

						Exceptions.ProcessModuleLoadException(this, new System.Exception(gatewaySalesPayment.PaymentGatewayResponseMessage), false);
					}
				}
			}
			catch (Exception ex)
			{
				// Any exception from the whole method ends here with the generic message and a log
				// entry; steps already saved before it are not undone.
				SummaryLabel.Text = Localization.GetString(Global.LocalizedStrings.Message_SalesOrderProcessingError, Global.FilePaths.LocalSharedResourceFile);

				Exceptions.ProcessModuleLoadException(this, ex, false);
			}
		}
	}
}
