/*
 * Drives the payment and address steps of a checkout page. It shows which payment methods may be
 * used, turns the chosen one into a pending SalesPayment kept in the cart session, copies the
 * form's billing and shipping fields into the shared salesOrder, and fills the shipping-method
 * list with estimated rates. The methods share page fields (salesOrder, salesPayments, user and
 * Configuration), so call order matters: BindSalesPayment reads billing data that CreateSalesOrder
 * last wrote, and it reads the radio selection that BindPaymentMethods settles. Removing a voucher
 * rebinds the voucher list, payment methods, pending payment and coupons in a fixed sequence. A
 * shipping address is added to the user's address book only when no stored address already matches
 * it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Web.UI.WebControls;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using Fenrotor.Business.Fenrotor.SolmeTec;
using static Fenrotor.Business.Fenrotor.SolmeTec.Global;
using Fenrotor.Data.Dnn;
using Fenrotor.Dnn.SolmeTec;
using Fenrotor.Globalization.Validation;
using Fenrotor.Gateway;
using Fenrotor.Security.Cryptography;
using Fenrotor.Shipping;
using Fenrotor.Web.UI.DynamicControls;
using Fenrotor.Xml.Linq;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard15
{
    /// <summary>
    /// The Checkout Standard 1.5 module UI.
    /// </summary>
    public partial class Display : StorefrontPortalModuleBase
    {
        #region Private Methods

        /// <summary>
        /// Binds the payment methods.
        /// </summary>
        private void BindPaymentMethods()
        {
            // voucher
            VoucherPanel.Visible = Configuration.PaymentMethodsVoucherActive && SalesPaymentController.Instance.IsPaymentMethodAvailable(
                PaymentMethodType.Voucher,
                salesOrder,
                salesPayments,
                UserInfo,
                Request.UserHostAddress,
                PortalId);

            // none
            ListItem paymentMethodsNoneListItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.None).ToString());
            // A method whose item is not in the radio list is skipped entirely. Every block below
            // follows the same remove-or-enable pattern, keyed on the enum's integer value as the
            // item value.
            if (paymentMethodsNoneListItem != null)
            {
                // When the method is switched off in configuration, the item is removed outright,
                // so the customer never sees it rather than seeing it greyed out.
                if (!Configuration.PaymentMethodsNoneActive)
                {
                    // Once removed, the item stays gone from the collection, so a later call to
                    // this method in the same request finds nothing and skips the block.
                    PaymentMethodRadioButtonList.Items.Remove(paymentMethodsNoneListItem);
                }
                else
                {
                    // If the method is active but not usable for this order, payment list, user,
                    // client address or portal, it stays visible but disabled. Disabled items are
                    // ignored by the auto-selection further down.
                    paymentMethodsNoneListItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(
                        PaymentMethodType.None,
                        salesOrder,
                        salesPayments,
                        UserInfo,
                        Request.UserHostAddress,
                        PortalId);
                }
            }

            // authorize net sim
            ListItem paymentMethodsAuthorizeNetSIMListItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.AuthorizeNetSIM).ToString());
            if (paymentMethodsAuthorizeNetSIMListItem != null)
            {
                if (!Configuration.PaymentMethodsAuthorizeNetSIMActive)
                {
                    PaymentMethodRadioButtonList.Items.Remove(paymentMethodsAuthorizeNetSIMListItem);
                }
                else
                {
                    // The current salesPayments list is passed in along with the order, so the
                    // answer is computed against whatever payments are held at the moment of this
                    // call.
                    paymentMethodsAuthorizeNetSIMListItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(
                        PaymentMethodType.AuthorizeNetSIM,
                        salesOrder,
                        salesPayments,
                        UserInfo,
                        Request.UserHostAddress,
                        PortalId);
                }
            }

            // cash
            ListItem paymentMethodsCashListItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.Cash).ToString());
            if (paymentMethodsCashListItem != null)
            {
                if (!Configuration.PaymentMethodsCashActive)
                {
                    PaymentMethodRadioButtonList.Items.Remove(paymentMethodsCashListItem);
                }
                else
                {
                    paymentMethodsCashListItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(
                        PaymentMethodType.Cash,
                        salesOrder,
                        salesPayments,
                        UserInfo,
                        Request.UserHostAddress,
                        PortalId);
                }
            }

            // check
            ListItem paymentMethodsCheckListItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.Check).ToString());
            if (paymentMethodsCheckListItem != null)
            {
                if (!Configuration.PaymentMethodsCheckActive)
                {
                    PaymentMethodRadioButtonList.Items.Remove(paymentMethodsCheckListItem);
                }
                else
                {
                    paymentMethodsCheckListItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(
                        PaymentMethodType.Check,
                        salesOrder,
                        salesPayments,
                        UserInfo,
                        Request.UserHostAddress,
                        PortalId);
                }
            }

            // credit card
            ListItem paymentMethodsCreditCardListItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.CreditCard).ToString());
            if (paymentMethodsCreditCardListItem != null)
            {
                if (!Configuration.PaymentMethodsCreditCardActive)
                {
                    PaymentMethodRadioButtonList.Items.Remove(paymentMethodsCreditCardListItem);
                }
                else
                {
                    // Enabling the card item does not by itself show the card panel; that is
                    // decided only after the final selection below.
                    paymentMethodsCreditCardListItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(
                        PaymentMethodType.CreditCard,
                        salesOrder,
                        salesPayments,
                        UserInfo,
                        Request.UserHostAddress,
                        PortalId);
                }
            }

            // hosted
            ListItem paymentMethodsMasterCardIGSHostedListItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.MastercardIGSHosted).ToString());
            if (paymentMethodsMasterCardIGSHostedListItem != null)
            {
                if (!Configuration.PaymentMethodsMasterCardIGSHostedActive)
                {
                    PaymentMethodRadioButtonList.Items.Remove(paymentMethodsMasterCardIGSHostedListItem);
                }
                else
                {
                    paymentMethodsMasterCardIGSHostedListItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(
                        PaymentMethodType.MastercardIGSHosted,
                        salesOrder,
                        salesPayments,
                        UserInfo,
                        Request.UserHostAddress,
                        PortalId);
                }
            }

            // mollie
            ListItem paymentMethodsMollieListItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.Mollie).ToString());
            if (paymentMethodsMollieListItem != null)
            {
                if (!Configuration.PaymentMethodsMollieActive)
                {
                    PaymentMethodRadioButtonList.Items.Remove(paymentMethodsMollieListItem);
                }
                else
                {
                    // As with the card item, the bank-choice panel depends on the final selection,
                    // not on this flag.
                    paymentMethodsMollieListItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(
                        PaymentMethodType.Mollie,
                        salesOrder,
                        salesPayments,
                        UserInfo,
                        Request.UserHostAddress,
                        PortalId);
                }
            }

            // money order
            ListItem paymentMethodsMoneyOrderListItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.MoneyOrder).ToString());
            if (paymentMethodsMoneyOrderListItem != null)
            {
                if (!Configuration.PaymentMethodsMoneyOrderActive)
                {
                    PaymentMethodRadioButtonList.Items.Remove(paymentMethodsMoneyOrderListItem);
                }
                else
                {
                    paymentMethodsMoneyOrderListItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(
                        PaymentMethodType.MoneyOrder,
                        salesOrder,
                        salesPayments,
                        UserInfo,
                        Request.UserHostAddress,
                        PortalId);
                }
            }

            // pay fast
            ListItem paymentMethodsPayFastListItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.PayFast).ToString());
            if (paymentMethodsPayFastListItem != null)
            {
                if (!Configuration.PaymentMethodsPayFastActive)
                {
                    PaymentMethodRadioButtonList.Items.Remove(paymentMethodsPayFastListItem);
                }
                else
                {
                    paymentMethodsPayFastListItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(
                        PaymentMethodType.PayFast,
                        salesOrder,
                        salesPayments,
                        UserInfo,
                        Request.UserHostAddress,
                        PortalId);
                }
            }

            // pay pal
            ListItem paymentMethodsPayPalListItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.PayPal).ToString());
            if (paymentMethodsPayPalListItem != null)
            {
                if (!Configuration.PaymentMethodsPayPalActive)
                {
                    PaymentMethodRadioButtonList.Items.Remove(paymentMethodsPayPalListItem);
                }
                else
                {
                    paymentMethodsPayPalListItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(
                        PaymentMethodType.PayPal,
                        salesOrder,
                        salesPayments,
                        UserInfo,
                        Request.UserHostAddress,
                        PortalId);
                }
            }

            // paystation
            ListItem paymentMethodsPaystation3PartyListItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.Paystation3Party).ToString());
            if (paymentMethodsPaystation3PartyListItem != null)
            {
                if (!Configuration.PaymentMethodsPaystation3PartyActive)
                {
                    PaymentMethodRadioButtonList.Items.Remove(paymentMethodsPaystation3PartyListItem);
                }
                else
                {
                    paymentMethodsPaystation3PartyListItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(
                        PaymentMethodType.Paystation3Party,
                        salesOrder,
                        salesPayments,
                        UserInfo,
                        Request.UserHostAddress,
                        PortalId);
                }
            }

            // suomen verkkomaksut
            ListItem paymentMethodsSuomenVerkkomaksutListItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.SuomenVerkkomaksut).ToString());
            if (paymentMethodsSuomenVerkkomaksutListItem != null)
            {
                if (!Configuration.PaymentMethodsSuomenVerkkomaksutActive)
                {
                    PaymentMethodRadioButtonList.Items.Remove(paymentMethodsSuomenVerkkomaksutListItem);
                }
                else
                {
                    paymentMethodsSuomenVerkkomaksutListItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(
                        PaymentMethodType.SuomenVerkkomaksut,
                        salesOrder,
                        salesPayments,
                        UserInfo,
                        Request.UserHostAddress,
                        PortalId);
                }
            }

            // towah
            ListItem paymentMethodsTowahListItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.Towah).ToString());
            if (paymentMethodsTowahListItem != null)
            {
                if (!Configuration.PaymentMethodsTowahActive)
                {
                    PaymentMethodRadioButtonList.Items.Remove(paymentMethodsTowahListItem);
                }
                else
                {
                    paymentMethodsTowahListItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(
                        PaymentMethodType.Towah,
                        salesOrder,
                        salesPayments,
                        UserInfo,
                        Request.UserHostAddress,
                        PortalId);
                }
            }

            // wire transfer
            ListItem paymentMethodsWireTransferListItem = PaymentMethodRadioButtonList.Items.FindByValue(((int)PaymentMethodType.WireTransfer).ToString());
            if (paymentMethodsWireTransferListItem != null)
            {
                if (!Configuration.PaymentMethodsWireTransferActive)
                {
                    PaymentMethodRadioButtonList.Items.Remove(paymentMethodsWireTransferListItem);
                }
                else
                {
                    paymentMethodsWireTransferListItem.Enabled = SalesPaymentController.Instance.IsPaymentMethodAvailable(
                        PaymentMethodType.WireTransfer,
                        salesOrder,
                        salesPayments,
                        UserInfo,
                        Request.UserHostAddress,
                        PortalId);
                }
            }

            // credit card
            CreditCardPanel.Visible = false;

            // mollie
            MolliePanel.Visible = false;

            // Only enabled items count: removed ones are gone and disabled ones cannot be picked.
            // If none are left, both panels stay hidden by the two assignments just above.
            if (PaymentMethodRadioButtonList.Items.Cast<ListItem>().Where(pmrbli => pmrbli.Enabled).Any())
            {
                // SelectedIndex -1 means nothing has been picked yet. A picked item that has just
                // become disabled is also replaced. Example: items None (disabled), Cash
                // (enabled), Check (enabled) with None selected, so the selection moves to Cash,
                // the first enabled item in list order.
                if (PaymentMethodRadioButtonList.SelectedIndex == -1 || !PaymentMethodRadioButtonList.SelectedItem.Enabled)
                {
                    // First() cannot throw here because the enclosing Any() has already found at
                    // least one enabled item.
                    PaymentMethodRadioButtonList.SelectedValue = PaymentMethodRadioButtonList.Items.Cast<ListItem>()
                        .Where(pmrbli => pmrbli.Enabled)
                        .First()
                        .Value;
                }

                // credit card
                CreditCardPanel.Visible = int.Parse(PaymentMethodRadioButtonList.SelectedValue) == (int)PaymentMethodType.CreditCard;

                // mollie
                MolliePanel.Visible = int.Parse(PaymentMethodRadioButtonList.SelectedValue) == (int)PaymentMethodType.Mollie;

                // set expiration defaults
                ExpirationYearTextBox.Text = DateTime.UtcNow.Year.ToString();
            }
            else
            {
                // With no usable method, only delivery orders block checkout. For any other order
                // method, BindSalesPayment empties the payment list anyway, so no method is
                // needed.
                if (SalesOrderMethodsRadioButtonList.SelectedValue == (((int)SalesOrderMethodType.Delivery).ToString()))
                {
                    // payments required and not created so create a summary label
                    SummaryLabel.Text = Localization.GetString(LocalizedStrings.Message_PaymentMethodsUndefined, FilePaths.LocalSharedResourceFile);

                    // disable place order button
                    PlaceOrderDnnRadButton.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Binds the sales payment.
        /// </summary>
        private void BindSalesPayment()
        {
            // Only delivery orders get a non-voucher payment built here. Every other order method
            // falls into the else branch, which clears the whole list, vouchers included.
            if (SalesOrderMethodsRadioButtonList.SelectedValue == ((int)SalesOrderMethodType.Delivery).ToString())
            {
                // If no method is enabled, nothing is created, and salesPayments and the session
                // are left untouched.
                if (PaymentMethodRadioButtonList.Items.Cast<ListItem>().Where(pmrbli => pmrbli.Enabled).Any())
                {
                    // create payment
                    SalesPayment salesPayment = new SalesPayment();
                    // A new GUID on each call means a rebuilt payment is a new object, not an edit
                    // of the previous one; the old one is dropped further down.
                    salesPayment.SalesPaymentGUID = Guid.NewGuid();
                    salesPayment.PaymentDate = DateTime.UtcNow;
                    salesPayment.CreateDate = DateTime.UtcNow;
                    salesPayment.UpdateDate = DateTime.UtcNow;
                    salesPayment.Origin = (int)PaymentOrigin.Online;
                    // The amount starts at 0; nothing in this method sets the amount to be
                    // charged.
                    salesPayment.Amount = 0;
                    // Billing fields come from salesOrder, not from the form. They therefore hold
                    // whatever the order held when this runs, normally what CreateSalesOrder
                    // copied in.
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
                    // Parsing relies on BindPaymentMethods having already set SelectedValue to an
                    // enabled item's integer value earlier in the request.
                    salesPayment.PaymentMethod = int.Parse(PaymentMethodRadioButtonList.SelectedValue);
                    // The stored integer is turned back into the enum so the controller can map
                    // the method to a gateway for this portal.
                    salesPayment.PaymentGateway = SalesPaymentController.Instance.GetPaymentGatewayByPaymentMethod((PaymentMethodType)Enum.ToObject(typeof(PaymentMethodType), salesPayment.PaymentMethod), PortalId);

                    // credit card
                    if (salesPayment.PaymentMethod == (int)PaymentMethodType.CreditCard)
                    {
                        // remove common formatting - we can only store and work with numbers
                        string creditCardNumber = CreditCardNumberTextBox.Text.Replace(" ", "");

                        // validate credit card number
                        if (!Fenrotor.Gateway.Processor.ValidateCreditCardNumber(creditCardNumber))
                        {
                            // Thrown before anything is encrypted or added to the list, so an
                            // invalid number leaves salesPayments and the session as they were;
                            // the exception propagates to the caller.
                            throw new ArgumentException("Credit Card Validation Failed");
                        }

                        // process credit card
                        salesPayment.CreditCardNumber = SymmetricStringCrypt.Encrypt(creditCardNumber, Configuration.DecryptedSecurityEncryptionKey);
                        // Keeps only the last four characters for display. A 16-digit number such
                        // as 1234567890123456 gives Remove(0, 12), leaving 3456. A number of four
                        // characters or fewer stores an empty hint.
                        salesPayment.CreditCardHint = (creditCardNumber.Length > 4) ? creditCardNumber.Remove(0, creditCardNumber.Length - 4) : "";
                        // The CVV and both expiry parts are encrypted with the same key as the
                        // number. The year is whatever the text box holds, and each
                        // BindPaymentMethods call presets it to the current UTC year.
                        salesPayment.CreditCardCvv = SymmetricStringCrypt.Encrypt(CreditCardVerificationNumberTextBox.Text, Configuration.DecryptedSecurityEncryptionKey);
                        salesPayment.CreditCardExpiryMonth = SymmetricStringCrypt.Encrypt(ExpirationMonthDropDownList.SelectedValue, Configuration.DecryptedSecurityEncryptionKey);
                        salesPayment.CreditCardExpiryYear = SymmetricStringCrypt.Encrypt(ExpirationYearTextBox.Text, Configuration.DecryptedSecurityEncryptionKey);
                    }

                    // mollie
                    if (salesPayment.PaymentMethod == (int)PaymentMethodType.Mollie)
                    {
                        // store the user's selected bank
                        salesPayment.InstitutionNumber = InstitutionNumberDropDownList.SelectedValue;
                    }

                    // remove any existing sales payment
                    SalesPayment existingSalesPayment = salesPayments.Where(sp => sp.PaymentMethod != (int)PaymentMethodType.Voucher).FirstOrDefault();
                    // Only the first non-voucher payment is replaced. Voucher payments are kept,
                    // so vouchers can sit alongside the new payment in the list.
                    if (existingSalesPayment != null)
                    {
                        salesPayments.Remove(existingSalesPayment);
                    }

                    // add payment to the list
                    salesPayments.Add(salesPayment);

                    // update session
                    CartController.Instance.SetSalesPaymentSession(PortalId, salesPayments);
                }
            }
            else
            {
                // clear payments if pick up selected
                salesPayments.Clear();
                // The session is rewritten even when the list was already empty, so after this
                // branch the stored cart matches salesPayments.
                CartController.Instance.SetSalesPaymentSession(PortalId, salesPayments);
            }
        }

        /// <summary>
        /// Creates the sales order.
        /// </summary>
        private void CreateSalesOrder()
        {
            // initialize sales order
            if (user != null)
            {
                // For a null user, UserID keeps whatever value salesOrder already had.
                salesOrder.UserID = user.UserID;
            }
            salesOrder.PortalID = PortalId;
            // Each call resets the status to OnlineNew and blanks AdminNotes, whatever they held
            // before.
            salesOrder.Status = (int)SalesOrderStatus.OnlineNew;
            salesOrder.AdminNotes = "";
            salesOrder.UserHostAddress = Request.UserHostAddress;

            // create sales order
            salesOrder.BillingFirstName = BillingFirstNameTextBox.Text;
            salesOrder.BillingLastName = BillingLastNameTextBox.Text;
            salesOrder.BillingCompany = BillingCompanyTextBox.Text;
            salesOrder.BillingStreet = BillingStreetTextBox.Text;
            salesOrder.BillingCity = BillingCityTextBox.Text;
            // An empty dropdown value, meaning no subdivision was chosen, is stored as null rather
            // than an empty string. The shipping subdivision below follows the same rule.
            salesOrder.BillingSubdivisionCode = (BillingSubdivisionDropDownList.SelectedValue == "") ? null : BillingSubdivisionDropDownList.SelectedValue;
            // postal codes should all be uppercase
            salesOrder.BillingPostalCode = BillingPostalCodeTextBox.Text.Trim().ToUpper();
            salesOrder.BillingCountryCode = BillingCountryDropDownList.SelectedValue;
            salesOrder.BillingPhone = BillingPhoneTextBox.Text;
            salesOrder.BillingEmail = BillingEmailTextBox.Text;
            // The business tax number is normalised like postal codes, trimmed and upper-cased: "
            // de123 " becomes "DE123".
            salesOrder.BusinessTaxNumber = BusinessTaxNumberTextBox.Text.Trim().ToUpper();
            salesOrder.ShippingFirstName = ShippingFirstNameTextBox.Text;
            salesOrder.ShippingLastName = ShippingLastNameTextBox.Text;
            salesOrder.ShippingCompany = ShippingCompanyTextBox.Text;
            salesOrder.ShippingStreet = ShippingStreetTextBox.Text;
            salesOrder.ShippingCity = ShippingCityTextBox.Text;
            salesOrder.ShippingSubdivisionCode = (ShippingSubdivisionDropDownList.SelectedValue == "") ? null : ShippingSubdivisionDropDownList.SelectedValue;
            // postal codes should all be uppercase
            salesOrder.ShippingPostalCode = ShippingPostalCodeTextBox.Text.Trim().ToUpper();
            salesOrder.ShippingCountryCode = ShippingCountryDropDownList.SelectedValue;
            salesOrder.ShippingPhone = ShippingPhoneTextBox.Text;
            salesOrder.ShippingEmail = ShippingEmailTextBox.Text;

            // set culture
            salesOrder.CultureCode = Thread.CurrentThread.CurrentCulture.Name;
            // The currency is looked up by the current thread culture's name, for example en-GB,
            // together with the portal.
            Currency currency = new CurrencyController().GetCachedCurrency(salesOrder.CultureCode, PortalId);
            // With no cached currency for that culture, the order falls back to an exchange rate
            // of 1.00.
            salesOrder.ExchangeRate = (currency == null) ? (decimal)1.00 : currency.ExchangeRate;
            // No preferred user payment is attached to the order at this stage.
            salesOrder.PreferredUserPaymentID = null;

            // set required sales order values
            salesOrder.HandlingAmount = 0;
            // Handling, shipping, tax and discount amounts are all zeroed on every call, so
            // nothing calculated on an earlier pass is carried into the saved order.
            salesOrder.ShippingAmount = 0;
            salesOrder.TaxAmount1 = 0;
            salesOrder.TaxAmount2 = 0;
            salesOrder.TaxAmount3 = 0;
            salesOrder.TaxAmount4 = 0;
            salesOrder.TaxAmount5 = 0;
            salesOrder.ShippingDiscountAmount = 0;
            salesOrder.HandlingDiscountAmount = 0;
            salesOrder.TaxDiscountAmount = 0;

            // save sales order
            salesOrderController.Update(salesOrder);
        }

        /// <summary>
        /// Rates the shipping.
        /// </summary>
        private void RateShipping()
        {
            // initial sales order values
            CreateSalesOrder();

            // update shipping method drop down
            ShippingMethodDropDownList.Items.Clear();

            // only do this if we have to ship
            if (salesOrder.RequireShipping)
            {
                // attempt to get an estimate for shipping
                ShippingMethodController shippingMethodController = new ShippingMethodController();
                // Only used when prices are displayed including tax.
                TaxClassController taxClassController = new TaxClassController();

                // Active methods are filtered for availability against the order just saved by
                // CreateSalesOrder, the user, the client address and the portal.
                List<Fenrotor.Business.Fenrotor.SolmeTec.ShippingMethod> shippingMethods = shippingMethodController.GetActiveShippingMethodsByAvailability(salesOrder, UserInfo, Request.UserHostAddress, PortalId);
                // Rates are estimated with an empty payment list, so the estimate is made without
                // the payments held in salesPayments.
                shippingMethodController.EstimateShippingRates(shippingMethods, salesOrder, new List<SalesPayment>(), UserInfo, Request.UserHostAddress, PortalId);

                // Methods with a null EstimatedRate are left out, so the dropdown can end up empty
                // even when shipping is required. Each item's value is ShippingMethodID. Its text
                // is the localized name plus the formatted rate, with the tax-inclusive figure
                // also passed when prices include tax.
                foreach (Fenrotor.Business.Fenrotor.SolmeTec.ShippingMethod shippingMethod in shippingMethods)
                {
                    // make sure we got a rate
                    if (shippingMethod.EstimatedRate != null)
                    {
                        // see if we need to include tax in lookup
                        if (Configuration.GeneralPriceDisplayMode == (int)PriceDisplayMode.IncludesTax)
                        {
                            // tax it up
                            taxClassController.EstimateShippingTax(shippingMethod, salesOrder, PortalId, UserInfo);
                        }

                        // add shipping method to drop down
                        ShippingMethodDropDownList.Items.Add(new ListItem(ContentLocale.GetValue(shippingMethod.Name) + " - " + ((Configuration.GeneralPriceDisplayMode == (int)PriceDisplayMode.IncludesTax) ? CurrencyController.Instance.FormatCurrency(PortalId, shippingMethod.EstimatedRate, shippingMethod.EstimatedRateWithTax) : CurrencyController.Instance.FormatCurrency(PortalId, shippingMethod.EstimatedRate)), shippingMethod.ShippingMethodID.ToString()));
                    }
                }
            }
        }

        /// <summary>
        /// Binds the data.
        /// </summary>
        private void BindData()
        {
            // Used only to look up each voucher's amount for display.
            VoucherController voucherController = new VoucherController();

            // create a table for bind
            DataTable dataTable = new DataTable();
            // Column names must match the keys the rows are filled with below.
            dataTable.Columns.Add("VoucherCode");
            dataTable.Columns.Add("Amount");
            
            // only bind vouchers
            foreach (SalesPayment salesPayment in salesPayments.Where(sp => sp.PaymentMethod == ((int)PaymentMethodType.Voucher)))
            {
                // One row is added per voucher payment; other payment methods are filtered out by
                // the loop's Where clause.
                DataRow dataRow = dataTable.NewRow();
                // The list shows the plain code. RemoveVoucherImageButton_Click compares its
                // CommandArgument against this decrypted form, not against the stored encrypted
                // value.
                dataRow["VoucherCode"] = StringCrypt.Decrypt(salesPayment.VoucherCode, Configuration.DecryptedSecurityEncryptionKey);

                // The lookup uses the encrypted code exactly as it is stored on the payment.
                Voucher voucher = voucherController.GetVoucherByEncryptedCode(salesPayment.VoucherCode);
                // PromotionAmount is used when set, otherwise Amount. Example: Amount 50 with
                // PromotionAmount 40 shows 40, formatted in the portal's currency.
                dataRow["Amount"] = CurrencyController.Instance.FormatCurrency(PortalId, (decimal?)((voucher.PromotionAmount != null) ? voucher.PromotionAmount : voucher.Amount));

                dataTable.Rows.Add(dataRow);
            }

            // With no voucher payments, the table has its columns but no rows, so the list binds
            // empty.
            VoucherDataList.DataSource = dataTable;
            VoucherDataList.DataBind();
        }

        /// <summary>
        /// Handles the Click event of the RemoveCouponImageButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
        protected void RemoveCouponImageButton_Click(object sender, EventArgs e)
        {
            // CommandArgument is encrypted voucher code 
            salesOrder.DeleteCouponCode(((ImageButton)sender).CommandArgument);

            // display coupon codes for sales order
            BindCoupons();

            // update sales order
            salesOrderController.Update(salesOrder);
        }

        /// <summary>
        /// Handles the Click event of the RemoveVoucherImageButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
        protected void RemoveVoucherImageButton_Click(object sender, EventArgs e)
        {
            // The sender is cast directly, so this handler is meant only for ImageButton controls.
            ImageButton btn = ((ImageButton)sender);

            // remove voucher from sales order
            SalesPayment salesPayment = salesPayments.Where(sp => sp.PaymentMethod == ((int)PaymentMethodType.Voucher) && StringCrypt.Decrypt(sp.VoucherCode, Configuration.DecryptedSecurityEncryptionKey) == btn.CommandArgument).FirstOrDefault();
            // An unmatched code does nothing: no rebind and no session write.
            if (salesPayment != null)
            {
                salesPayments.Remove(salesPayment);
                // Rebuilds in a fixed order. The voucher list is redrawn first, then the session
                // is saved. Payment methods are then rebound against the reduced voucher list
                // before BindSalesPayment reads the selection, and coupons are bound both before
                // and after those two steps.
                BindData();

                // update session
                CartController.Instance.SetSalesPaymentSession(PortalId, salesPayments);

                // rebind coupon panel
                BindCouponCodes();

                // rebind payment method
                BindPaymentMethods();

                // bind sales payment
                BindSalesPayment();

                // rebind coupon codes - vouchers can be applied to the order total and cause the
                // need for coupons - i.e. a voucher drops the total under the coupon minimum value
                BindCouponCodes();

                // Runs last, after payments and coupons have been rebuilt.
                SetUserProfileBillingValidations();
            }
        }

        /// <summary>
        /// Adds the shipping address if necessary.
        /// </summary>
        /// <param name="userID">The user ID.</param>
        /// <param name="shippingFirstName">First name of the shipping.</param>
        /// <param name="shippingLastName">Last name of the shipping.</param>
        /// <param name="shippingCompany">The shipping company.</param>
        /// <param name="shippingStreet">The shipping street.</param>
        /// <param name="shippingCity">The shipping city.</param>
        /// <param name="shippingCountryCode">The shipping country code.</param>
        /// <param name="shippingSubdivisionCode">The shipping subdivision code.</param>
        /// <param name="shippingPostalCode">The shipping postal code.</param>
        /// <param name="shippingEmail">The shipping email.</param>
        /// <param name="shippingPhone">The shipping phone.</param>
        private void AddShippingAddressIfNecessary(int userID, string shippingFirstName, string shippingLastName, string shippingCompany, string shippingStreet, string shippingCity, string shippingCountryCode, string shippingSubdivisionCode, string shippingPostalCode, string shippingEmail, string shippingPhone)
        {
            UserAddressController userAddressController = new UserAddressController();
            // Loads the stored addresses through the user field's UserID, so user must be non-null
            // when this is called.
            List<UserAddress> userAddresses = userAddressController.GetUserAddressesByUser(user.UserID).ToList();

            bool exists = false;
            foreach (UserAddress userAddress in userAddresses)
            {
                // All ten fields must match, ignoring case. Null and empty are treated alike for
                // every field except CountryCode, which is compared as is. Example: stored Street
                // "Main St" against input "MAIN ST", with everything else equal, counts as already
                // existing.
                if (String.Equals(userAddress.City ?? "", shippingCity ?? "", StringComparison.OrdinalIgnoreCase)
                    && String.Equals(userAddress.Company ?? "", shippingCompany ?? "", StringComparison.OrdinalIgnoreCase)
                    && String.Equals(userAddress.CountryCode, shippingCountryCode, StringComparison.OrdinalIgnoreCase)
                    && String.Equals(userAddress.Email ?? "", shippingEmail ?? "", StringComparison.OrdinalIgnoreCase)
                    && String.Equals(userAddress.FirstName ?? "", shippingFirstName ?? "", StringComparison.OrdinalIgnoreCase)
                    && String.Equals(userAddress.LastName ?? "", shippingLastName ?? "", StringComparison.OrdinalIgnoreCase)
                    && String.Equals(userAddress.Phone ?? "", shippingPhone ?? "", StringComparison.OrdinalIgnoreCase)
                    && String.Equals(userAddress.PostalCode ?? "", shippingPostalCode ?? "", StringComparison.OrdinalIgnoreCase)
                    && String.Equals(userAddress.Street ?? "", shippingStreet ?? "", StringComparison.OrdinalIgnoreCase)
                    && String.Equals(userAddress.SubdivisionCode ?? "", shippingSubdivisionCode ?? "", StringComparison.OrdinalIgnoreCase))
                {
                    // One match is enough, so the loop stops at the first one.
                    exists = true;
                    break;
                }
            }

            // Only an address combination not already stored is inserted, so submitting the same
            // address again does not add copies.
            if (!exists)
            {
                // create new user address from input controls
                UserAddress userAddress = new UserAddress();
                userAddress.CreateDate = DateTime.UtcNow;
                userAddress.UserID = user.UserID;
                userAddress.PortalID = PortalId;
                // The first address a user ever gets becomes both primary billing and primary
                // shipping; later ones are neither.
                userAddress.PrimaryBilling = (userAddresses.Count == 0);
                userAddress.PrimaryShipping = (userAddresses.Count == 0);

                // shipping
                userAddress.FirstName = shippingFirstName;
                userAddress.LastName = shippingLastName;
                userAddress.Company = shippingCompany;
                userAddress.Street = shippingStreet;
                userAddress.City = shippingCity;
                userAddress.CountryCode = shippingCountryCode;
                // An empty subdivision is stored as null, the same way CreateSalesOrder stores it
                // on the order.
                userAddress.SubdivisionCode = (shippingSubdivisionCode == "") ? null : shippingSubdivisionCode;
                // postal codes should all be uppercase
                userAddress.PostalCode = shippingPostalCode.Trim().ToUpper();
                userAddress.Phone = shippingPhone;
                userAddress.Email = shippingEmail;

                // Set just before the insert, alongside CreateDate, both in UTC.
                userAddress.UpdateDate = DateTime.UtcNow;

                // save the address
                userAddressController.Insert(userAddress);
            }
        }

        #endregion
    }
}
