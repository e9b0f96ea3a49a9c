/*
 * Prepares a shopping cart's sales order set for checkout, loads and reselects shipping methods
 * for each order that needs shipping, and lists the reward-point and voucher payments already
 * applied. It also handles removing a coupon, reward-point payment or voucher, stores a new user
 * address only when no identical one exists, and validates billing and shipping addresses. The
 * methods share the page's fields salesOrderSet, salesPayments and user: the loaders read and
 * reset them, and the removal handlers edit them and then rerun the loaders. Several steps depend
 * on order: packages are recalculated and changes saved before per-order data is read, and the
 * payment list in session is updated before totals and tax are recalculated.
 */
namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard22
{
    using static Fenrotor.Business.Fenrotor.SolmeTec.Global;
    using DotNetNuke.Entities.Users;
    using DotNetNuke.Services.Localization;
    using DotNetNuke.UI.Skins;
    using DotNetNuke.UI.Skins.Controls;
    using Fenrotor.Business.Fenrotor.SolmeTec;
    using Fenrotor.Globalization;
    using Fenrotor.Globalization.Validation;
    using Fenrotor.Security.Cryptography;
    using Fenrotor.Web.UI.DynamicControls;
    using Fenrotor.Web.UI.WebControls;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Web.UI.WebControls;
    using System.Xml.Linq;

    public partial class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// Load data.
        /// </summary>
        private void LoadSalesOrderSet()
        {
            // Only a signed-in user with a positive ID is attached to the set; for an anonymous
            // visitor the set keeps whatever UserID it already has.
            if (this.user != null && this.user.UserID > 0)
            {
                this.salesOrderSet.UserID = this.user.UserID;
            }

            // Every call stamps the set with the current portal and Cart status, whatever status
            // it had before.
            this.salesOrderSet.PortalID = this.PortalId;
            this.salesOrderSet.Status = (int)SalesOrderStatusType.Cart;
            // Packages are recalculated and the set saved before the handling-method loop, so that
            // loop walks the orders as they stand after that save.
            this.CalculateLineItemPackages();
            this.SaveChanges();

            HandlingMethodController handlingMethodController = new HandlingMethodController();
            foreach (SalesOrder salesOrder in this.salesOrderSet.SalesOrders)
            {
                // Each order gets its seller's active handling method. When the seller has none,
                // HandlingMethodID becomes null, which clears any earlier choice rather than
                // keeping it.
                HandlingMethod handlingMethod = handlingMethodController.GetActiveHandlingMethodBySeller(this.PortalId, salesOrder.SellerID);
                salesOrder.HandlingMethodID = (handlingMethod != null) ? (int?)handlingMethod.HandlingMethodID : null;
            }

            // Answers from both dynamic-form containers are gathered into one root element. The
            // form definition file is chosen per portal: portal 0 reads
            // "P0_SalesOrder_CheckoutDisplayForm.xml" under DynamicForms\SalesOrder in the module
            // folder.
            XElement xDynamicForm = new XElement("root");
            {
                var moduleFilePath = Request.MapPath(Global.FilePaths.ModuleFolder) + "DynamicForms\\SalesOrder\\P" + this.PortalId + "_SalesOrder_CheckoutDisplayForm.xml";

                // The list view is read first and the placeholder second, and both append into the
                // same xDynamicForm, which then replaces the set's stored result.
                Fenrotor.Web.UI.DynamicControls.DynamicForm.CollectDynamicFormResult(this.DynamicFormListView, xDynamicForm, true, moduleFilePath);
                Fenrotor.Web.UI.DynamicControls.DynamicForm.CollectDynamicFormResult(this.DynamicFormPlaceHolder, xDynamicForm, true, moduleFilePath);
                this.salesOrderSet.DynamicFormResult = xDynamicForm;
            }

            // The exchange rate comes from the cached currency for the set's culture code. When
            // nothing is cached, 1.00 is used, so amounts are taken at a one-to-one rate.
            Currency cachedCurrency = new CurrencyController().GetCachedCurrency(this.salesOrderSet.CultureCode, this.PortalId);

            this.salesOrderSet.ExchangeRate = (cachedCurrency != null) ? cachedCurrency.ExchangeRate : 1.00m;

            // The preferred payment and all handling, shipping, tax and discount amounts are reset
            // on every call, so no value from an earlier calculation stays on the set.
            this.salesOrderSet.PreferredUserPaymentID = null;
            this.salesOrderSet.HandlingAmount = 0;
            this.salesOrderSet.ShippingAmount = 0;
            this.salesOrderSet.TaxAmount1 = 0;
            this.salesOrderSet.TaxAmount2 = 0;
            this.salesOrderSet.TaxAmount3 = 0;
            this.salesOrderSet.TaxAmount4 = 0;
            this.salesOrderSet.TaxAmount5 = 0;
            this.salesOrderSet.ShippingDiscountAmount = 0;
            this.salesOrderSet.HandlingDiscountAmount = 0;
            this.salesOrderSet.TaxDiscountAmount = 0;
        }

        /// <summary>
        /// Loads shipping methods for the sales orders.
        /// </summary>
        private void LoadShippingMethods()
        {
            // calcuate packages
            this.CalculateLineItemPackages();

            // Packages are recalculated just above, before any shipping rate is estimated for the
            // orders.
            ShippingMethodController shippingMethodController = new ShippingMethodController();
            TaxClassController taxClassController = new TaxClassController();

            foreach (SalesOrder salesOrder in this.salesOrderSet.SalesOrders)
            {
                // Orders that do not require shipping are skipped here and are also left out of
                // the repeater below, so they get no radio list.
                if (salesOrder.RequireShipping)
                {
                    // The list is cleared first so that repeated calls, such as those from the
                    // removal handlers, do not pile up duplicate methods.
                    salesOrder.AvailableShippingMethods.Clear();

                    // Candidate methods are filtered by availability for this order, the current
                    // user, the client IP address and the portal.
                    List<ShippingMethod> shippingMethods = shippingMethodController.GetActiveShippingMethodsByAvailability(
                        salesOrder,
                        base.UserInfo,
                        this.Request.UserHostAddress,
                        base.PortalId);

                    // Rates are estimated with an empty payment list, so no payment already
                    // applied takes part in the estimate.
                    shippingMethodController.EstimateShippingRates(
                        shippingMethods,
                        salesOrder,
                        new List<SalesPayment>(),
                        base.UserInfo,
                        this.Request.UserHostAddress,
                        base.PortalId);

                    foreach (var shippingMethod in shippingMethods)
                    {
                        // Methods that received no estimated rate are dropped. Shipping tax is
                        // estimated only when prices are shown including tax.
                        if (shippingMethod.EstimatedRate != null)
                        {
                            if (Configuration.GeneralPriceDisplayMode == (int)PriceDisplayModeType.IncludingTax)
                            {
                                taxClassController.EstimateShippingTax(
                                    shippingMethod,
                                    salesOrder,
                                    this.PortalId,
                                    this.UserInfo);
                            }

                            salesOrder.AvailableShippingMethods.Add(shippingMethod);
                        }
                    }
                }
            }

            // One repeater item is bound per order that requires shipping, each carrying its own
            // methods with the rate formatted as currency for the portal.
            this.ShippingMethodRepeater.DataSource = this.salesOrderSet.SalesOrders
                .Where(x => x.RequireShipping)
                .Select(x => new
                {
                    SalesOrderID = x.SalesOrderID,
                    AvailableShippingMethods = x.AvailableShippingMethods.Select(y => new
                    {
                        ShippingMethodID = y.ShippingMethodID,
                        Name = y.Name,
                        EstimatedRate = y.EstimatedRate.HasValue ? Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(this.PortalId, y.EstimatedRate) : DotNetNuke.Services.Localization.Localization.GetString("Message_NoAvailableShippingMethod.Text", Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile)
                    })
                });

            this.ShippingMethodRepeater.DataBind();
            this.ShippingMethodSelectionPanel.Visible = true;

            // reselect the previously selected shipping method
            var radioButtonLists = new List<RadioButtonList>();
            // Every RadioButtonList inside the repeater is collected into one flat list, across
            // all orders.
            Fenrotor.Web.UI.WebControls.Util.FindControlsRecursiveByMatchingType(radioButtonLists, ShippingMethodRepeater);

            foreach (SalesOrder salesOrder in this.salesOrderSet.SalesOrders)
            {
                if (salesOrder.RequireShipping)
                {
                    // Only orders with a saved ShippingMethodID try to restore a selection. The
                    // others are handled by the default below.
                    if (salesOrder.ShippingMethodID.HasValue)
                    {
                        foreach (var radioButtonList in radioButtonLists)
                        {
                            // Radio values have the form "SalesOrderID|ShippingMethodID", for
                            // example "12|3". Because of this composite key, each saved choice can
                            // match only the list of its own order, even though every list is
                            // searched.
                            if (radioButtonList.Items.FindByValue(salesOrder.SalesOrderID + "|" + salesOrder.ShippingMethodID) != null)
                            {
                                radioButtonList.SelectedValue = salesOrder.SalesOrderID + "|" + salesOrder.ShippingMethodID;
                            }
                        }
                    }
                }
            }

            // Default to the first option
            foreach (var radioButtonList in radioButtonLists)
            {
                // Any list still without a selection picks its first bound method. This changes
                // only the radio selection; the order's ShippingMethodID is not set here.
                if (radioButtonList.Items.Count > 0 && radioButtonList.SelectedIndex < 0)
                {
                    radioButtonList.SelectedIndex = 0;
                }
            }

            // The set is saved and then its SalesOrder is updated through the controller after the
            // methods are rebuilt.
            this.SaveChanges();
            this.salesOrderController.Update(this.salesOrderSet.SalesOrder);
        }

        /// <summary>
        /// Discover the rewards point rates from the portal and binds to the list view.
        /// </summary>
        private void LoadRewardsPointsPayments()
        {
            // prepare the discounts datatable
            DataTable rewardsPayments = new DataTable();
            // Each row pairs the points equivalent of one payment with that payment's amount
            // formatted as currency. Both are stored as strings.
            rewardsPayments.Columns.Add("PointTo");
            rewardsPayments.Columns.Add("TaxTo");

            // add current payments
            foreach (SalesPayment rewardsPointPayment in this.salesPayments.Where(x => x.PaymentType == (int)PaymentType.RewardsPoint))
            {
                // prepare the row
                DataRow rewardsPaymentRow = rewardsPayments.NewRow();
                // Points are derived from the payment's monetary Amount by the rewards controller
                // for this portal, so the shown points follow the stored amount.
                rewardsPaymentRow["PointTo"] = this.rewardsPointController.GetEquivalentPointsForRedeem(rewardsPointPayment.Amount, this.PortalId);
                rewardsPaymentRow["TaxTo"] = Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(
                    this.PortalId,
                    rewardsPointPayment.Amount);

                rewardsPayments.Rows.Add(rewardsPaymentRow);
            }

            // When no reward-point payment exists, the table has no rows and the list binds empty.
            this.RewardsPointDataList.DataSource = rewardsPayments;
            this.RewardsPointDataList.DataBind();
        }

        /// <summary>
        /// Discover the voucher rates from the portal and binds to the list view.
        /// </summary>
        private void LoadVoucherPayments()
        {
            VoucherController voucherController = new VoucherController();

            // prepare the discounts datatable
            DataTable voucherPayments = new DataTable();
            voucherPayments.Columns.Add("PaymentID");
            voucherPayments.Columns.Add("AmountTo");

            // add current payments
            foreach (SalesPayment voucherPayment in this.salesPayments.Where(x => x.PaymentType == (int)PaymentType.Voucher))
            {
                // prepare the row
                DataRow voucherDiscountRow = voucherPayments.NewRow();
                // The stored VoucherCode is encrypted. The displayed ID is the decrypted code,
                // while the lookup below uses the encrypted form unchanged.
                voucherDiscountRow["PaymentID"] = StringCrypt.Decrypt(voucherPayment.VoucherCode, Configuration.DecryptedSecurityEncryptionKey);

                Voucher voucher = voucherController.GetVoucherByEncryptedCode(voucherPayment.VoucherCode);
                // The promotion is computed for this user and client IP. The shown amount is
                // PromotionAmount when it has a value, otherwise voucher.Amount.
                voucherController.CalculateVoucherPromotion(voucher, this.PortalId, this.user, this.Request.UserHostAddress);

                voucherDiscountRow["AmountTo"] = Fenrotor.Business.Fenrotor.SolmeTec.CurrencyController.Instance.FormatCurrency(
                    this.PortalId,
                    voucher.PromotionAmount != null ? voucher.PromotionAmount.Value : voucher.Amount);

                voucherPayments.Rows.Add(voucherDiscountRow);
            }

            this.VoucherDataList.DataSource = voucherPayments;
            this.VoucherDataList.DataBind();
        }

        /// <summary>
        /// Removes the coupon named by the button's CommandArgument, reloads payments and line
        /// items, and saves before reloading shipping methods. LoadShippingMethods itself
        /// recalculates packages, saves and updates, and the order is then updated once more.
        /// </summary>
        protected void DeleteCouponLinkButton_Click(object sender, EventArgs e)
        {
            this.salesOrderSet.DeleteCouponCode(((LinkButton)sender).CommandArgument);

            this.LoadSalesPayments();
            this.LoadLineItemsCollectionsPaging();
            this.SaveChanges();

            this.LoadShippingMethods();

            this.salesOrderController.Update(this.salesOrderSet.SalesOrder);
        }

        /// <summary>
        /// Removes the first reward-point payment found, whichever button was clicked. When there
        /// is none, nothing is reloaded.
        /// </summary>
        protected void DeleteRewardsPointLinkButton_Click(object sender, EventArgs e)
        {
            LinkButton linkButton = (LinkButton)sender;

            SalesPayment rewardsPointPayment = this.salesPayments.Where(x => x.PaymentType == (int)PaymentType.RewardsPoint).FirstOrDefault();

            if (rewardsPointPayment != null)
            {
                this.salesPayments.Remove(rewardsPointPayment);
                this.LoadRewardsPointsPayments();
                // The shortened payment list is written to the session before line items, tax and
                // totals are recalculated, so those steps work from the list without the removed
                // payment.
                CartController.Instance.SetSalesPaymentSession(this.PortalId, this.salesPayments);
                this.LoadLineItemsCollectionsPaging();
                this.LoadBasketTax();
                this.LoadTotals();
                this.LoadLineItemsCollectionsPaging();
                this.LoadPotentialLoyaltyPoints();
            }
        }

        /// <summary>
        /// Matches on both payment type and the encrypted code in CommandArgument, so only the
        /// clicked voucher is removed. When nothing matches, nothing changes.
        /// </summary>
        protected void DeleteVoucherLinkButton_Click(object sender, EventArgs e)
        {
            LinkButton linkButton = (LinkButton)sender;

            SalesPayment voucherPayment = this.salesPayments.Where(x => x.PaymentType == (int)PaymentType.Voucher && x.VoucherCode == linkButton.CommandArgument).FirstOrDefault();
            if (voucherPayment != null)
            {
                this.salesPayments.Remove(voucherPayment);
                this.LoadVoucherPayments();
                CartController.Instance.SetSalesPaymentSession(this.PortalId, this.salesPayments);
                this.LoadLineItemsCollectionsPaging();
                this.LoadBasketTax();
                this.LoadTotals();
                this.LoadLineItemsCollectionsPaging();
                this.LoadPotentialLoyaltyPoints();
            }
        }

        /// <summary>
        /// Inserts an address for the current user unless an existing one matches all ten fields
        /// case-insensitively. Missing values count as empty strings, except country code, which is
        /// compared as given.
        /// </summary>
        private void CreateUserAddresses(int payNowOrShipNow, string firstName, string lastName, string company, string street, string city, string countryCode, string subdivisionCode, string postalCode, string email, string phone)
        {
            UserAddressController userAddressController = new UserAddressController();

            // x is declared outside the loop because its final value records the outcome. With 3
            // existing addresses, a match at index 1 breaks with x = 1 and nothing is inserted.
            // With no match, x ends at 3 and the insert runs.
            int x = 0;
            int existingUserAddressCount = 0;

            // this.user must be non-null here because its UserID is read directly.
            List<UserAddress> existingUserAddresses = userAddressController.GetUserAddressesByUser(this.user.UserID).ToList();
            existingUserAddressCount = existingUserAddresses.Count;

            for (x = 0; x < existingUserAddressCount; x++)
            {
                if (string.Equals(existingUserAddresses[x].City ?? "", city ?? "", StringComparison.OrdinalIgnoreCase))
                {
                    if (string.Equals(existingUserAddresses[x].Company ?? "", company ?? "", StringComparison.OrdinalIgnoreCase))
                    {
                        if (string.Equals(existingUserAddresses[x].CountryCode, countryCode, StringComparison.OrdinalIgnoreCase))
                        {
                            if (string.Equals(existingUserAddresses[x].Email ?? "", email ?? "", StringComparison.OrdinalIgnoreCase))
                            {
                                if (string.Equals(existingUserAddresses[x].FirstName ?? "", firstName ?? "", StringComparison.OrdinalIgnoreCase))
                                {
                                    if (string.Equals(existingUserAddresses[x].LastName ?? "", lastName ?? "", StringComparison.OrdinalIgnoreCase))
                                    {
                                        if (string.Equals(existingUserAddresses[x].Phone ?? "", phone ?? "", StringComparison.OrdinalIgnoreCase))
                                        {
                                            if (string.Equals(existingUserAddresses[x].PostalCode ?? "", postalCode ?? "", StringComparison.OrdinalIgnoreCase))
                                            {
                                                if (string.Equals(existingUserAddresses[x].Street ?? "", street ?? "", StringComparison.OrdinalIgnoreCase))
                                                {
                                                    if (string.Equals(existingUserAddresses[x].SubdivisionCode ?? "", subdivisionCode ?? "", StringComparison.OrdinalIgnoreCase))
                                                    {
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (x >= existingUserAddressCount)
            {
                UserAddress userAddress = new UserAddress();
                userAddress.CreateDate = DateTime.UtcNow;
                userAddress.UserID = this.user.UserID;
                userAddress.PortalID = this.PortalId;
                // The user's first address becomes primary for both billing and shipping. Later
                // addresses are stored as neither.
                userAddress.PrimaryBilling = existingUserAddressCount > 0 ? false : true;
                userAddress.PrimaryShipping = existingUserAddressCount > 0 ? false : true;

                userAddress.FirstName = firstName;
                userAddress.LastName = lastName;
                userAddress.Company = company;
                userAddress.Street = street;
                userAddress.City = city;
                userAddress.CountryCode = countryCode;
                // An empty subdivision is stored as null, and the postal code is trimmed and
                // upper-cased, so " ab1 2cd " is stored as "AB1 2CD".
                userAddress.SubdivisionCode = subdivisionCode == "" ? null : subdivisionCode;
                userAddress.PostalCode = postalCode.Trim().ToUpper();
                userAddress.Phone = phone;
                userAddress.Email = email;
                userAddress.UpdateDate = DateTime.UtcNow;

                userAddressController.Insert(userAddress);
            }
        }

        /// <summary>
        /// Validates addresses, showing messages depending on outcome.
        /// </summary>
        /// <returns>Indicates success.</returns>
        private bool ValidateAddresses()
        {
            List<string> errorMessages = new List<string>();

            AddressValidationMethodController addressValidationMethodController = new AddressValidationMethodController();
            // The validation method is chosen by the billing country. When none is configured for
            // that country, billing is not validated at all.
            AddressValidationMethod addressValidationMethod = addressValidationMethodController.GetSingleByCountry(this.PortalId, this.BillingCountryDropDownList.SelectedValue);

            if (addressValidationMethod != null)
            {
                ValidationRequest billingValidationRequest = new ValidationRequest();
                billingValidationRequest.Address.City = this.BillingCityTextBox.Text;
                billingValidationRequest.Address.CountryCode = this.BillingCountryDropDownList.SelectedValue;
                billingValidationRequest.Address.PostalCode = this.BillingPostalCodeTextBox.Text;
                billingValidationRequest.Address.Street = this.BillingStreetTextBox.Text;
                billingValidationRequest.Address.SubdivisionCode = this.BillingSubdivisionDropDownList.SelectedValue;

                // The validation service is called only when no request is cached in ViewState or
                // the entered address differs from it, as reported by CompareTo.
                ValidationRequest cachedBillingValidationRequest = (ValidationRequest)this.ViewState["BillingValidationRequest"];
                if (cachedBillingValidationRequest == null || billingValidationRequest.CompareTo(cachedBillingValidationRequest) != 0)
                {
                    ValidationResponse validationResponse = addressValidationMethodController.Validate(addressValidationMethod, billingValidationRequest, this.PortalId);
                    // On approval, the first suggested address overwrites the billing text boxes
                    // and subdivision. With no suggestions, the entry stays as typed.
                    if (validationResponse.Approved)
                    {
                        if (validationResponse.Addresses.Count > 0)
                        {
                            this.BillingCityTextBox.Text = validationResponse.Addresses[0].City;
                            this.BillingPostalCodeTextBox.Text = validationResponse.Addresses[0].PostalCode;
                            this.BillingStreetTextBox.Text = validationResponse.Addresses[0].Street;
                            this.BillingSubdivisionDropDownList.SelectedValue = validationResponse.Addresses[0].SubdivisionCode;
                        }
                    }
                    else
                    {
                        // Suggestions are joined with a trailing break each, so two suggestions
                        // give "A<br/>B<br/>". The message is filled with the entered address, the
                        // service message and the suggestions.
                        string suggestedAddresses = "";
                        foreach (var address in validationResponse.Addresses)
                        {
                            suggestedAddresses += address.AddressSingleLine + "<br/>";
                        }

                        // Error severity stops validation by throwing the message to the caller.
                        // Warning only queues it, and any other severity adds nothing.
                        if (addressValidationMethod.ValidationSeverity == (int)ValidationSeverityType.Error)
                        {
                            throw new Exception(string.Format(Localization.GetString(Global.LocalizedStrings.Message_AddressValidationInvalid, Global.FilePaths.LocalSharedResourceFile), billingValidationRequest.Address.AddressSingleLine, validationResponse.Message, suggestedAddresses));
                        }
                        else if (addressValidationMethod.ValidationSeverity == (int)ValidationSeverityType.Warning)
                        {
                            errorMessages.Add(string.Format(Localization.GetString(Global.LocalizedStrings.Message_AddressValidationInvalid, Global.FilePaths.LocalSharedResourceFile), billingValidationRequest.Address.AddressSingleLine, validationResponse.Message, suggestedAddresses));
                        }
                    }
                }

                // cache original billing address regardless if it's valid or not
                if (addressValidationMethod.ValidationSeverity == (int)ValidationSeverityType.Warning)
                {
                    this.ViewState["BillingValidationRequest"] = billingValidationRequest;
                }
            }

            // The shipping address goes through the same steps, looked up by shipping country and
            // cached under its own ViewState key.
            addressValidationMethod = addressValidationMethodController.GetSingleByCountry(this.PortalId, this.ShippingCountryDropDownList.SelectedValue);

            if (addressValidationMethod != null)
            {
                ValidationRequest shippingValidationRequest = new ValidationRequest();
                shippingValidationRequest.Address.City = this.ShippingCityTextBox.Text;
                shippingValidationRequest.Address.CountryCode = this.ShippingCountryDropDownList.SelectedValue;
                shippingValidationRequest.Address.PostalCode = this.ShippingPostalCodeTextBox.Text;
                shippingValidationRequest.Address.Street = this.ShippingStreetTextBox.Text;
                shippingValidationRequest.Address.SubdivisionCode = this.ShippingSubdivisionDropDownList.SelectedValue;

                ValidationRequest cachedShippingValidationRequest = (ValidationRequest)this.ViewState["ShippingValidationRequest"];
                if (cachedShippingValidationRequest == null || shippingValidationRequest.CompareTo(cachedShippingValidationRequest) != 0)
                {
                    ValidationResponse validationResponse = addressValidationMethodController.Validate(addressValidationMethod, shippingValidationRequest, this.PortalId);
                    if (validationResponse.Approved)
                    {
                        if (validationResponse.Addresses.Count > 0)
                        {
                            this.ShippingCityTextBox.Text = validationResponse.Addresses[0].City;
                            this.ShippingPostalCodeTextBox.Text = validationResponse.Addresses[0].PostalCode;
                            this.ShippingStreetTextBox.Text = validationResponse.Addresses[0].Street;
                            this.ShippingSubdivisionDropDownList.SelectedValue = validationResponse.Addresses[0].SubdivisionCode;
                        }
                    }
                    else
                    {
                        string suggestedAddresses = "";
                        foreach (var address in validationResponse.Addresses)
                        {
                            suggestedAddresses += address.AddressSingleLine + "<br/>";
                        }

                        if (addressValidationMethod.ValidationSeverity == (int)ValidationSeverityType.Error)
                        {
                            throw new Exception(string.Format(Localization.GetString(Global.LocalizedStrings.Message_AddressValidationInvalid, Global.FilePaths.LocalSharedResourceFile), shippingValidationRequest.Address.AddressSingleLine, validationResponse.Message, suggestedAddresses));
                        }
                        else if (addressValidationMethod.ValidationSeverity == (int)ValidationSeverityType.Warning)
                        {
                            errorMessages.Add(string.Format(Localization.GetString(Global.LocalizedStrings.Message_AddressValidationInvalid, Global.FilePaths.LocalSharedResourceFile), shippingValidationRequest.Address.AddressSingleLine, validationResponse.Message, suggestedAddresses));
                        }
                    }
                }

                // cache original shipping address regardless if it's valid or not
                if (addressValidationMethod.ValidationSeverity == (int)ValidationSeverityType.Warning)
                {
                    this.ViewState["ShippingValidationRequest"] = shippingValidationRequest;
                }
            }

            // Distinct makes an identical billing and shipping warning appear once. Each remaining
            // warning is shown as a yellow module message.
            foreach (var errorMessage in errorMessages.Distinct())
            {
                this.MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, errorMessage, ModuleMessage.ModuleMessageType.YellowWarning));
            }

            // Warnings block progress only in one-page checkout mode. In other modes the method
            // returns true even though warnings are shown, while Error severity has already thrown
            // before reaching this point.
            if (Configuration.CheckoutPageViewMode == Global.CheckoutPageViewModes.OnePage && errorMessages.Count > 0)
            {
                return false;
            }

            return true;
        }
    }
}
