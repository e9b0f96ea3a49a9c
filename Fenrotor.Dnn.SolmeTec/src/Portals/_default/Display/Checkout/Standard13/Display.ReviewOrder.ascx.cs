/*
 * Drives the order review step of a checkout page, working on the shared salesOrder and user
 * fields. The review click runs tax number and shipping method checks, then UpdateSalesOrder
 * copies billing to shipping if asked, validates both addresses, resolves or creates the user,
 * writes shipping, handling and dynamic form data onto the order, saves it and enables the place
 * order button only if the checkout check passes. Selection and text change handlers toggle
 * payment panels and refresh shipping methods, order totals and summary. ItemCreated moves label,
 * validator and input controls from a built dynamic form table into each list view row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Transactions;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Linq;
using Fenrotor.Gateway;
using Fenrotor.Globalization.Validation;
using Fenrotor.Web.UI.DynamicControls;
using Fenrotor.Web.UI.WebControls;
using Fenrotor.Xml.Linq;
using System.Xml.Linq;
using static Fenrotor.Business.Fenrotor.SolmeTec.Global;
using Fenrotor.Data.Dnn;
using Fenrotor.Globalization;
using DotNetNuke.Common.Lists;
using Fenrotor.Shipping;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Modules;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard13
{
    public partial class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// Creates the controllers when the control is constructed. UpdateSalesOrder uses
        /// salesOrderController to save and check the order.
        /// </summary>
        public Display()
        {
            salesOrderController = new SalesOrderController();
            listController = new ListController();
        }

        /// <summary>
        /// Checks billing and then shipping against the validation method set for each address's
        /// country, skipping a country with none. An approved response with addresses overwrites
        /// the fields with the first returned address. A rejected one throws under Error severity
        /// and aborts UpdateSalesOrder before any user or order write. Under Warning it keeps a
        /// message, and any other severity ignores the rejection. Warnings are shown only after
        /// both checks.
        /// </summary>
        private void ValidateAddresses()
        {
            // Holds warning messages from both addresses so they can be shown once, deduplicated,
            // at the end.
            List<string> addressSingleLines = new List<string>();

            AddressValidationMethodController addressValidationMethodController = new AddressValidationMethodController();

            AddressValidationMethod addressValidationMethod = 
                addressValidationMethodController.GetSingleByCountry(PortalId, BillingCountryDropDownList.SelectedValue);

            if (addressValidationMethod != null)
            {
                ValidationRequest request = new ValidationRequest();
                request.Address.City = BillingCityTextBox.Text;
                request.Address.CountryCode = BillingCountryDropDownList.SelectedValue;
                request.Address.PostalCode = BillingPostalCodeTextBox.Text;
                request.Address.Street = BillingStreetTextBox.Text;
                request.Address.SubdivisionCode = BillingSubdivisionDropDownList.SelectedValue;

                ValidationResponse response = 
                    addressValidationMethodController.Validate(addressValidationMethod, request, PortalId);

                // On approval the service's first address replaces what the shopper typed, so
                // later steps see the corrected values.
                if (response.Approved)
                {
                    if (response.Addresses.Count > 0)
                    {
                        BillingCityTextBox.Text = response.Addresses[0].City;
                        BillingPostalCodeTextBox.Text = response.Addresses[0].PostalCode;
                        BillingStreetTextBox.Text = response.Addresses[0].Street;
                        BillingSubdivisionDropDownList.SelectedValue = response.Addresses[0].SubdivisionCode;
                    }
                }
                else
                {
                    // Builds one line per returned address, each ending in a newline. With no
                    // addresses it stays empty.
                    string suggestions = "";

                    foreach (Address address in response.Addresses)
                    {
                        suggestions += address.AddressSingleLine + "\n";
                    }

                    if (addressValidationMethod.ValidationSeverity == ValidationSeverity.Error)
                    {
                        // Throwing here means the shipping address is never checked when billing
                        // fails at Error severity.
                        throw new Exception(FormatAddressValidationMessage(
                            request.Address.AddressSingleLine, 
                            response.Message,
                            suggestions));
                    }
                    else if (addressValidationMethod.ValidationSeverity == ValidationSeverity.Warning)
                    {
                        addressSingleLines.Add(
                            FormatAddressValidationMessage(
                            request.Address.AddressSingleLine, 
                            response.Message,
                            suggestions));
                    }
                }
            }

            // Same flow for shipping. When SameAsBilling was checked, shipping already holds the
            // copied billing values and is validated again.
            addressValidationMethod = addressValidationMethodController.GetSingleByCountry(PortalId, ShippingCountryDropDownList.SelectedValue);

            if (addressValidationMethod != null)
            {
                ValidationRequest request = new ValidationRequest();
                request.Address.City = ShippingCityTextBox.Text;
                request.Address.CountryCode = ShippingCountryDropDownList.SelectedValue;
                request.Address.PostalCode = ShippingPostalCodeTextBox.Text;
                request.Address.Street = ShippingStreetTextBox.Text;
                request.Address.SubdivisionCode = ShippingSubdivisionDropDownList.SelectedValue;

                ValidationResponse response = 
                    addressValidationMethodController.Validate(addressValidationMethod, request, PortalId);

                if (response.Approved)
                {
                    if (response.Addresses.Count > 0)
                    {
                        ShippingCityTextBox.Text = response.Addresses[0].City;
                        ShippingPostalCodeTextBox.Text = response.Addresses[0].PostalCode;
                        ShippingStreetTextBox.Text = response.Addresses[0].Street;
                        ShippingSubdivisionDropDownList.SelectedValue = response.Addresses[0].SubdivisionCode;
                    }
                }
                else
                {
                    string suggestions = "";

                    foreach (Address address in response.Addresses)
                    {
                        suggestions += address.AddressSingleLine + "\n";
                    }

                    if (addressValidationMethod.ValidationSeverity == ValidationSeverity.Error)
                    {
                        throw new Exception(
                            FormatAddressValidationMessage(
                            request.Address.AddressSingleLine, 
                            response.Message,
                            suggestions));
                    }
                    else if (addressValidationMethod.ValidationSeverity == ValidationSeverity.Warning)
                    {
                        addressSingleLines.Add(
                            FormatAddressValidationMessage(
                            request.Address.AddressSingleLine, 
                            response.Message,
                            suggestions));
                    }
                }
            }

            // If billing and shipping produce the identical formatted message, for example after
            // copying billing to shipping, it is shown only once.
            foreach (string s in addressSingleLines.Distinct())
            {
                // Appends rather than replaces, so any text already in SummaryLabel is kept and
                // each warning ends with a line break.
                SummaryLabel.Text += s + "<br />";
            }
        }

        /// <summary>
        /// Fills the localized address validation template with the HTML encoded address, service
        /// message and suggestions. The result goes into SummaryLabel as markup or into an
        /// exception message shown there.
        /// </summary>
        private string FormatAddressValidationMessage(string addressSingleLine, string message, string suggestions)
        {
            return string.Format(
                DotNetNuke.Services.Localization.Localization.GetString(LocalizedStrings.Message_AddressValidationInvalid, FilePaths.LocalSharedResourceFile),
                HttpUtility.HtmlEncode(addressSingleLine),
                HttpUtility.HtmlEncode(message),
                HttpUtility.HtmlEncode(suggestions));
        }

        /// <summary>
        /// Step order matters. Billing is copied first so validation, profile and order all use the
        /// final values. Validation runs before any user is created or updated, so an Error
        /// severity failure leaves the account and order untouched. Exceptions propagate to the
        /// review click handler, which shows the message.
        /// </summary>
        private void UpdateSalesOrder()
        {
            if (SameAsBillingCheckBox.Checked)
            {
                CopyBillingToShipping();
            }

            ValidateAddresses();

            // A negative UserId means nobody is logged in. A guest user is then updated or created
            // from the billing fields; a logged in shopper uses UserInfo.
            if (UserId < 0)
            {
                // A user already held in the user field is updated instead of creating another
                // guest account.
                if (user != null)
                {
                    Util.UpdateUserProfile(
                        user,
                        BillingFirstNameTextBox.Text,
                        BillingLastNameTextBox.Text,
                        BillingStreetTextBox.Text,
                        BillingCityTextBox.Text,
                        BillingCountryDropDownList.SelectedValue,
                        BillingSubdivisionDropDownList.SelectedValue,
                        BillingPostalCodeTextBox.Text,
                        BillingEmailTextBox.Text,
                        BillingPhoneTextBox.Text,
                        System.Threading.Thread.CurrentThread.CurrentCulture.Name,
                        this.PortalSettings);
                }
                else
                {
                    // Reads the affiliate ID from its cookie when present, e.g. a cookie value of
                    // "42" gives 42. Without the cookie it is Null.NullInteger.
                    int affiliateID = Request.Cookies[CookieKeys.AffiliateID] == null ? Null.NullInteger : int.Parse(Request.Cookies[CookieKeys.AffiliateID].Value);

                    user = Util.CreateGuestUser(
                        BillingFirstNameTextBox.Text,
                        BillingLastNameTextBox.Text,
                        BillingStreetTextBox.Text,
                        BillingCityTextBox.Text,
                        BillingCountryDropDownList.SelectedValue,
                        BillingSubdivisionDropDownList.SelectedValue,
                        BillingPostalCodeTextBox.Text,
                        BillingEmailTextBox.Text,
                        BillingPhoneTextBox.Text,
                        System.Threading.Thread.CurrentThread.CurrentCulture.Name,
                        affiliateID,
                        this.PortalSettings,
                        Configuration.CheckoutAnonymousAccountReuse);

                    // A guest that could not be created stops the update with a localized message.
                    if (user == null)
                    {
                        throw new Exception(DotNetNuke.Services.Localization.Localization.GetString(LocalizedStrings.Message_CurrentUserUndefined, FilePaths.LocalSharedResourceFile));
                    }
                }
            }
            else
            {
                user = UserInfo;
            }

            // Runs only after the user is resolved, right before the order fields below are set.
            UpdateSalesOrderAddresses();

            // The shipping method comes from the dropdown's selected ID, and both its ID and
            // universal service name are copied. Orders that need no shipping get both cleared, so
            // an earlier choice does not linger.
            if (salesOrder.RequireShipping)
            {
                Fenrotor.Business.Fenrotor.SolmeTec.ShippingMethod shippingMethod = new ShippingMethodController().GetShippingMethod(int.Parse(ShippingMethodDropDownList.SelectedValue));
                salesOrder.ShippingMethodID = shippingMethod.ShippingMethodID;
                salesOrder.ShippingUniversalServiceName = shippingMethod.UniversalServiceName;
            }
            else
            {
                salesOrder.ShippingMethodID = null;
                salesOrder.ShippingUniversalServiceName = null;
            }

            // Uses the active handling method for this portal and the order's seller, or null when
            // there is none.
            HandlingMethod handlingMethod = new HandlingMethodController().GetActiveHandlingMethod(PortalId, salesOrder.SellerID);
            salesOrder.HandlingMethodID = handlingMethod != null ? handlingMethod.HandlingMethodID : (int?)null;

            // Collects answers from both the list view and the placeholder into one
            // DynamicFormResult element. For portal 0 the lookup path ends in
            // \0\Input\Redirect\Checkout.xml under the mapped module folder.
            XElement dynamicFormResult = new XElement("DynamicFormResult");
            string search = Request.MapPath(FilePaths.ModuleFolder) + "\\" + PortalId + "\\Input\\Redirect\\Checkout.xml";
            DynamicForm.CollectDynamicFormResult(DynamicFormListView, dynamicFormResult, true, search);
            DynamicForm.CollectDynamicFormResult(DynamicFormPlaceHolder, dynamicFormResult, true, search);
            salesOrder.DynamicFormResult = dynamicFormResult;

            // The order is saved before the availability check, so it is stored even when checkout
            // is then refused.
            salesOrderController.Update(salesOrder);
            
            XElement errors = null;
        
            // When the order is not available, errors is filled by reference. Its localized text
            // replaces SummaryLabel, so warnings written by ValidateAddresses are overwritten.
            if (salesOrderController.IsAvailableForCheckout(salesOrder, user, Request.UserHostAddress, PortalId, ref errors))
            {
                PlaceOrderDnnRadButton.Enabled = true;
            }
            else
            {
                SummaryLabel.Text = ContentLocale.GetValue(errors);
                PlaceOrderDnnRadButton.Enabled = false;
            }
        }

        /// <summary>
        /// Runs only when the page validators pass. It rejects a failed EU VAT number, but only
        /// when validation is configured, a number was entered and the billing country is in the
        /// EU. It then rejects a visible shipping section with no methods. Otherwise it updates the
        /// order, binds the review and resets scrolling. Any exception is shown in SummaryLabel and
        /// passed to the DNN exception service.
        /// </summary>
        protected void ReviewOrderDnnRadButton_Click(object sender, EventArgs e)
        {
            if (Page.IsValid)
            {
                try
                {
                    if (Configuration.SalesOrderBusinessTaxNumberValidate && 
                        !string.IsNullOrEmpty(BusinessTaxNumberTextBox.Text) &&
                        Union.IsEuropeanUnion(BillingCountryDropDownList.SelectedValue) && 
                        !new TaxClassController().ValidateEuropeVATNumber(BusinessTaxNumberTextBox.Text))
                    {
                        SummaryLabel.Text = DotNetNuke.Services.Localization.Localization.GetString(LocalizedStrings.Message_BusinessTaxNumberInvalid, FilePaths.LocalSharedResourceFile);
                    }
                    else if (ShippingMethodPanel.Visible && ShippingMethodDropDownList.Items.Count == 0)
                    {
                        SummaryLabel.Text = DotNetNuke.Services.Localization.Localization.GetString(LocalizedStrings.Message_ShippingMethodsUndefined, FilePaths.LocalSharedResourceFile);
                    }
                    else
                    {
                        UpdateSalesOrder();

                        BindReview();

                        Util.ResetScrollPosition(this.Page);
                    }
                }
                catch (Exception exception)
                {
                    SummaryLabel.Text = exception.Message;
                    Exceptions.ProcessModuleLoadException(this, exception, false);
                }
            }
        }

        /// <summary>
        /// Purchase order mode shows only the purchase order panel.
        /// </summary>
        private void ShowPurchaseOrder()
        {
            PurchaseOrderPanel.Visible = true;
            PaymentMethodsPanel.Visible = false;
        }

        /// <summary>
        /// Payment mode always shows payment methods, and shows the purchase order number only when
        /// configured.
        /// </summary>
        private void ShowPaymentMethods()
        {
            PurchaseOrderPanel.Visible = Configuration.CheckoutPurchaseOrderNumberShow;
            PaymentMethodsPanel.Visible = true;
        }

        /// <summary>
        /// The value SalesOrderMethod.Payment selects payment mode, and any other value selects
        /// purchase order mode. The order is refreshed both before and after the payment methods
        /// and dynamic form are rebuilt, and the summary is refreshed last.
        /// </summary>
        protected void SalesOrderMethodsRadioButtonList_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (SalesOrderMethodsRadioButtonList.SelectedValue == SalesOrderMethod.Payment)
            {
                ShowPaymentMethods();
            }
            else
            {
                ShowPurchaseOrder();
            }

            RefreshSalesOrder();
            RefreshPaymentMethods();
            RefreshDynamicForm();
            RefreshSalesOrder();
            RefreshSummary();
        }

        protected void PaymentMethodRadioButtonList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Payment method ID 3 shows the credit card panel and ID 11 shows the Mollie panel.
            // Any other ID hides both.
            CreditCardPanel.Visible = (int.Parse(PaymentMethodRadioButtonList.SelectedValue) == 3);
            MolliePanel.Visible = (int.Parse(PaymentMethodRadioButtonList.SelectedValue) == 11);

            RefreshSalesOrder();
            RefreshPaymentMethods();
            RefreshDynamicForm();
            RefreshSalesOrder();
            RefreshSummary();
        }

        /// <summary>
        /// A new shipping subdivision rebuilds the list of offered shipping methods.
        /// </summary>
        protected void ShippingSubdivisionDropDownList_SelectedIndexChanged(object sender, EventArgs e)
        {
            RefreshShippingMethods();
        }

        /// <summary>
        /// A billing postal code change affects shipping only when shipping mirrors billing. The
        /// copy must happen before the refresh so the methods use the new code.
        /// </summary>
        protected void BillingPostalCodeTextBox_TextChanged(object sender, EventArgs e)
        {
            if (SameAsBillingCheckBox.Checked)
            {
                CopyBillingToShipping();
                RefreshShippingMethods();
            }
        }

        protected void ShippingPostalCodeTextBox_TextChanged(object sender, EventArgs e)
        {
            RefreshShippingMethods();
        }

        /// <summary>
        /// Acts only on data items, and only when the dynamic form code is of Control type and its
        /// built control has children. For DataItemIndex 2 it reads row 2 of the first child table.
        /// Cell 0 supplies labels, exact Label type only, and any BaseValidator. Cell 1 supplies
        /// every control.
        /// </summary>
        protected void DynamicFormListView_ItemCreated(object sender, ListViewItemEventArgs e)
        {
            if (e.Item.ItemType == ListViewItemType.DataItem && dynamicFormCode != null && dynamicFormCode.Type == CodeType.Control && dynamicFormControl != null &&
                dynamicFormControl.Controls.Count > 0)
            {
                PlaceHolder labelPlaceHolder = (PlaceHolder)e.Item.FindControl("LabelPlaceHolder");
                PlaceHolder validatorPlaceHolder = (PlaceHolder)e.Item.FindControl("ValidatorPlaceHolder");
                PlaceHolder optionPlaceHolder = (PlaceHolder)e.Item.FindControl("OptionPlaceHolder");

                // Controls are gathered into lists first because adding a control to a placeholder
                // removes it from its old parent. Doing that inside the loops would change the
                // collection being enumerated.
                List<Control> labelControls = new List<Control>();
                List<Control> validatorControls = new List<Control>();
                List<Control> optionControls = new List<Control>();

                foreach (Control control in ((HtmlTable)dynamicFormControl.Controls[0]).Rows[((ListViewDataItem)(e.Item)).DataItemIndex].Cells[0].Controls)
                {
                    if (control.GetType() == typeof(Label))
                    {
                        labelControls.Add(control);
                    }
                    else if (control is BaseValidator)
                    {
                        validatorControls.Add(control);
                    }
                }

                foreach (Control control in ((HtmlTable)dynamicFormControl.Controls[0]).Rows[((ListViewDataItem)(e.Item)).DataItemIndex].Cells[1].Controls)
                {
                    optionControls.Add(control);
                }

                foreach (Control control in labelControls)
                {
                    labelPlaceHolder.Controls.Add(control);
                }

                foreach (Control control in validatorControls)
                {
                    validatorPlaceHolder.Controls.Add(control);
                }

                foreach (Control control in optionControls)
                {
                    optionPlaceHolder.Controls.Add(control);
                }
            }
        }
    }
}
