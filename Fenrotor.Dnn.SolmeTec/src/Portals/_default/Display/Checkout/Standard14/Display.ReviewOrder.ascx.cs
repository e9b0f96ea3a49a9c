/*
 * Code-behind for a checkout review page. The review button checks the EU business tax number and
 * whether shipping methods exist, then ValidateAndUpdateAddresses and the rest of
 * UpdateUserAndSalesOrder run, and the order is placed. ValidateAndUpdateAddresses checks each
 * address against the country's validation method, and UpdateUserAndSalesOrder resolves or creates
 * the user and saves shipping, handling and dynamic-form data on the order before checking it can
 * be checked out. Payment selection handlers switch panels and recalculate the order, and address
 * edits rebind shipping methods. The class shares the salesOrder and user fields between these
 * steps, and SummaryLabel collects messages for the customer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Data;
using DotNetNuke.Framework.JavaScriptLibraries;
using DotNetNuke.UI.Utilities;
using DotNetNuke.Entities;
using Fenrotor.Web.UI.DynamicControls;
using L = Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings;
using F = Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths;
using S = Fenrotor.Business.Fenrotor.SolmeTec.Global.Settings;
using K = Fenrotor.Business.Fenrotor.SolmeTec.Global.CookieKeys;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard14
{
    using Webcontrols = System.Web.UI.WebControls;
    using W = System.Web.UI.WebControls;

    public partial class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// Builds the controllers once for each instance of the control, so every handler in the
        /// same request uses the same salesOrderController.
        /// </summary>
        public Display()
        {
            salesOrderController = new Fenrotor.Business.Fenrotor.SolmeTec.SalesOrderController();
            listController = new DotNetNuke.Common.Lists.ListController();
        }

        /// <summary>
        /// Checks the billing address first, then the shipping address. A country with no
        /// validation method skips its check. An approved response with suggestions overwrites the
        /// fields with the first suggestion. A rejected response throws at Error severity and is
        /// only collected at Warning severity. Any other severity is ignored. A billing error
        /// throws before the shipping address is checked, and any collected warning is then never
        /// shown.
        /// </summary>
        private void ValidateAndUpdateAddresses()
        {
            var errors = new List<string>();

            var validationMethodController = new Fenrotor.Business.Fenrotor.SolmeTec.AddressValidationMethodController();
            var validationMethod = validationMethodController.GetSingleByCountry(PortalId, BillingCountryDropDownList.SelectedValue);

            if (validationMethod != null)
            {
                Fenrotor.Globalization.Validation.ValidationRequest request = new Fenrotor.Globalization.Validation.ValidationRequest();
                request.Address.City = BillingCityTextBox.Text;
                request.Address.CountryCode = BillingCountryDropDownList.SelectedValue;
                request.Address.PostalCode = BillingPostalCodeTextBox.Text;
                request.Address.Street = BillingStreetTextBox.Text;
                request.Address.SubdivisionCode = BillingSubdivisionDropDownList.SelectedValue;

                Fenrotor.Globalization.Validation.ValidationResponse response = validationMethodController.Validate(validationMethod, request, PortalId);

                if (response.Approved)
                {
                    if (response.Addresses.Count > 0)
                    {
                        BillingCityTextBox.Text = response.Addresses[0].City;
                        BillingPostalCodeTextBox.Text = response.Addresses[0].PostalCode;
                        BillingStreetTextBox.Text = response.Addresses[0].Street;
                        // The suggested subdivision code must match an item in the drop-down list
                        // for this selection to succeed.
                        BillingSubdivisionDropDownList.SelectedValue = response.Addresses[0].SubdivisionCode;
                    }
                }
                else
                {
                    string resultString = "";

                    foreach (Fenrotor.Globalization.Validation.Address address in response.Addresses)
                    {
                        // Builds a space-separated list of suggested addresses. Two suggestions
                        // "A" and "B" give "A B " with a trailing space.
                        resultString = resultString + address.AddressSingleLine + " ";
                    }

                    if (validationMethod.ValidationSeverity == (int)Fenrotor.Business.Fenrotor.SolmeTec.ValidationSeverity.Error)
                    {
                         // The message of this exception is what ReviewOrderDnnRadButton_Click
                         // shows in SummaryLabel. Throwing here stops the rest of
                         // UpdateUserAndSalesOrder, so no user or order is updated.
                         throw new Exception(FormatAddressValidationMessage(request.Address.AddressSingleLine, response.Message, resultString));
                    }
                    else if (validationMethod.ValidationSeverity == (int)Fenrotor.Business.Fenrotor.SolmeTec.ValidationSeverity.Warning)
                    {
                        errors.Add(FormatAddressValidationMessage(request.Address.AddressSingleLine, response.Message, resultString));
                    }
                }
            }

            // Reuses the same controller and variable for the shipping country. This block repeats
            // the billing logic against the shipping controls.
            validationMethod = validationMethodController.GetSingleByCountry(PortalId, ShippingCountryDropDownList.SelectedValue);

            if (validationMethod != null)
            {
                Fenrotor.Globalization.Validation.ValidationRequest request = new Fenrotor.Globalization.Validation.ValidationRequest();
                request.Address.City = ShippingCityTextBox.Text;
                request.Address.CountryCode = ShippingCountryDropDownList.SelectedValue;
                request.Address.PostalCode = ShippingPostalCodeTextBox.Text;
                request.Address.Street = ShippingStreetTextBox.Text;
                request.Address.SubdivisionCode = ShippingSubdivisionDropDownList.SelectedValue;

                Fenrotor.Globalization.Validation.ValidationResponse response = validationMethodController.Validate(validationMethod, request, PortalId);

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
                    string resultString = "";

                    foreach (Fenrotor.Globalization.Validation.Address address in response.Addresses)
                    {
                        resultString = resultString + address.AddressSingleLine + " ";
                    }

                    if (validationMethod.ValidationSeverity == (int)Fenrotor.Business.Fenrotor.SolmeTec.ValidationSeverity.Error)
                    {
                        throw new Exception(FormatAddressValidationMessage(request.Address.AddressSingleLine, response.Message, resultString));
                    }
                    else if (validationMethod.ValidationSeverity == (int)Fenrotor.Business.Fenrotor.SolmeTec.ValidationSeverity.Warning)
                    {
                        errors.Add(FormatAddressValidationMessage(request.Address.AddressSingleLine, response.Message, resultString));
                    }
                }
            }

            // Distinct matters when shipping was copied from billing, because the same rejected
            // address then yields the same warning twice and it is shown once. Warnings are
            // appended to any text already in SummaryLabel.
            foreach (string error in errors.Distinct())
            {
                SummaryLabel.Text = SummaryLabel.Text + error + " ";
            }
        }

        /// <summary>
        /// Fills the localized template with the entered address, the validator's message and the
        /// suggestions. All three are HTML-encoded because the result is assigned to label text,
        /// which is rendered without encoding.
        /// </summary>
        private static string FormatAddressValidationMessage(string addressLine, string message, string suggestions)
        {
            return String.Format(
                Localization.GetString(L.Message_AddressValidationInvalid, F.LocalSharedResourceFile),
                System.Web.HttpUtility.HtmlEncode(addressLine),
                System.Web.HttpUtility.HtmlEncode(message),
                System.Web.HttpUtility.HtmlEncode(suggestions));
        }

        /// <summary>
        /// The order of steps matters. Shipping is copied from billing before validation so the
        /// copied address is checked, and validation runs before the profile update so corrected
        /// fields are the ones saved. The order is saved with its shipping method, handling method
        /// and dynamic-form XML before the availability check.
        /// </summary>
        private void UpdateUserAndSalesOrder()
        {
            if (SameAsBillingCheckBox.Checked)
            {
                SetShippingAddressSameAsBilling();
            }

            ValidateAndUpdateAddresses();

            // A negative UserId means the visitor is not logged in. An existing user in the field
            // has its profile updated; otherwise a guest account is created.
            if (UserId < 0)
            {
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
                        Thread.CurrentThread.CurrentCulture.Name,
                        PortalSettings);
                }
                else
                {
                    // A missing affiliate cookie gives -1. A cookie value that is not an integer
                    // makes int.Parse throw, and the click handler reports that error.
                    int affiliateID = Request.Cookies[K.AffiliateID] == null ? -1 : int.Parse(Request.Cookies[K.AffiliateID].Value);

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
                        Thread.CurrentThread.CurrentCulture.Name,
                        affiliateID,
                        PortalSettings,
                        Configuration.CheckoutAnonymousAccountReuse);

                    // A null from CreateGuestUser ends the checkout with the message "Existing
                    // account.", which the click handler displays.
                    if (user == null)
                    {
                        throw new Exception("Existing account.");
                    }
                }
            }
            else
            {
                user = UserInfo;
            }

            UpdateSalesOrder();

            if (salesOrder.RequireShipping)
            {
                Fenrotor.Business.Fenrotor.SolmeTec.ShippingMethodController shippingMethodController = new Fenrotor.Business.Fenrotor.SolmeTec.ShippingMethodController();
                // ShippingMethodDropDownList must have a selected numeric value here. The click
                // handler only ensures the list is non-empty when ShippingMethodPanel is visible.
                Fenrotor.Business.Fenrotor.SolmeTec.ShippingMethod shippingMethod = shippingMethodController.GetShippingMethod(int.Parse(ShippingMethodDropDownList.SelectedValue));

                salesOrder.ShippingMethodID = shippingMethod.ShippingMethodID;
                salesOrder.ShippingUniversalServiceName = shippingMethod.UniversalServiceName;
            }
            else
            {
                salesOrder.ShippingMethodID = null;
                salesOrder.ShippingUniversalServiceName = null;
            }

            Fenrotor.Business.Fenrotor.SolmeTec.HandlingMethod handlingMethod = new Fenrotor.Business.Fenrotor.SolmeTec.HandlingMethodController().GetActiveHandlingMethod(PortalId, salesOrder.SellerID);
            // Stores null when the portal and seller have no active handling method.
            salesOrder.HandlingMethodID = handlingMethod == null ? (int?)null : handlingMethod.HandlingMethodID;

            System.Xml.Linq.XElement dynamicFormResult = new System.Xml.Linq.XElement("DynamicForms");

            // For portal 3 this gives the module folder followed by
            // "Portals\_default\Display\Checkout\Standard14\DynamicForms\Portal-3\".
            string formPath = Request.MapPath(F.ModuleFolder) + "Portals\\_default\\Display\\Checkout\\Standard14\\DynamicForms\\Portal-" + PortalId + "\\";

            // Both containers write into the same DynamicForms root, so the list view fields and
            // the placeholder fields end up in one XML document on the order.
            DynamicForm.CollectDynamicFormResult(
                DynamicFormListView,
                dynamicFormResult,
                true,
                (formPath));

            DynamicForm.CollectDynamicFormResult(
                DynamicFormPlaceHolder,
                dynamicFormResult,
                true,
                (formPath));

            salesOrder.DynamicFormResult = dynamicFormResult;

            // The update happens before the availability check, so the chosen shipping method and
            // form results are stored even when checkout is refused.
            salesOrderController.Update(salesOrder);

            XElement result = null;

            // When the order cannot be checked out, result is filled with localized XML explaining
            // why. ContentLocale extracts the text to show.
            if (salesOrderController.IsAvailableForCheckout(salesOrder, user, Request.UserHostAddress, PortalId, ref result))
            {
                PlaceOrderDnnRadButton.Enabled = true;
            }
            else
            {
                // Replaces, rather than appends to, SummaryLabel, so any address warnings written
                // earlier are no longer shown.
                SummaryLabel.Text = Fenrotor.Data.Dnn.ContentLocale.GetValue(result);
                PlaceOrderDnnRadButton.Enabled = false;
            }
        }

        /// <summary>
        /// Runs only after page validators pass. Every failure inside the try is shown in
        /// SummaryLabel through the exception message and also passed to DNN's exception handling.
        /// An early return leaves the order untouched.
        /// </summary>
        protected void ReviewOrderDnnRadButton_Click(object sender, EventArgs e)
        {
            if (Page.IsValid)
            {
                try
                {
                    // The VAT check applies only when the setting is on, a number was entered and
                    // the billing country is in the European Union. An empty number or a non-EU
                    // country skips it.
                    if (Configuration.SalesOrderBusinessTaxNumberValidate)
                    {
                        if (!string.IsNullOrEmpty(BusinessTaxNumberTextBox.Text))
                        {
                            if (Fenrotor.Globalization.Union.IsEuropeanUnion(BillingCountryDropDownList.SelectedValue))
                            {
                                Fenrotor.Business.Fenrotor.SolmeTec.TaxClassController taxClassController = new Fenrotor.Business.Fenrotor.SolmeTec.TaxClassController();

                                if (!taxClassController.ValidateEuropeVATNumber(BusinessTaxNumberTextBox.Text))
                                {
                                    SummaryLabel.Text = Localization.GetString(L.Message_BusinessTaxNumberInvalid, F.LocalSharedResourceFile);
                                    return;
                                }
                            }
                        }
                    }

                    // A visible shipping panel with no methods means nothing can be selected, so
                    // the update is stopped before UpdateUserAndSalesOrder would parse an empty
                    // selection.
                    if (ShippingMethodPanel.Visible)
                    {
                        if (ShippingMethodDropDownList.Items.Count == 0)
                        {
                            SummaryLabel.Text = Localization.GetString(L.Message_ShippingMethodsUndefined, F.LocalSharedResourceFile);
                            return;
                        }
                    }

                    UpdateUserAndSalesOrder();
                    // Reached only when UpdateUserAndSalesOrder threw nothing.
                    PlaceSalesOrder();
                    Util.ResetScrollPosition(this.Page);
                }
                catch (Exception ex)
                {
                    SummaryLabel.Text = ex.Message;
                    Exceptions.ProcessModuleLoadException(this, ex, false);
                }
            }
        }

        /// <summary>
        /// Purchase order entry is always shown when payment methods are hidden.
        /// </summary>
        private void DisablePaymentOptions()
        {
            PurchaseOrderPanel.Visible = true;
            PaymentMethodsPanel.Visible = false;
        }

        private void EnablePaymentOptions()
        {
            // With payment methods shown, the purchase order panel depends on configuration.
            PurchaseOrderPanel.Visible = Configuration.CheckoutPurchaseOrderNumberShow;
            PaymentMethodsPanel.Visible = true;
        }

        protected void SalesOrderMethodsRadioButtonList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A selected value of "0" shows payment methods. Any other value shows only the
            // purchase order panel.
            if (SalesOrderMethodsRadioButtonList.SelectedValue == "0")
            {
                EnablePaymentOptions();
            }
            else
            {
                DisablePaymentOptions();
            }

            // Recalculate sales order
            CalculateSalesOrder();

            // Update user tax exempt status
            BindUserTaxExemptCheckBox();

            // Update sales order payments
            BindSalesOrderPayments();

            // Recalculate sales order
            CalculateSalesOrder();

            // Initialize page submit button
            InitializePage();
        }

        protected void PaymentMethodRadioButtonList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Both panels are computed from the same parsed value, so at most one is visible. Any
            // other payment method hides both. A non-numeric value makes int.Parse throw.
            CreditCardPanel.Visible = int.Parse(PaymentMethodRadioButtonList.SelectedValue) == (int)Fenrotor.Business.Fenrotor.SolmeTec.PaymentMethod.CreditCard;
            MolliePanel.Visible = int.Parse(PaymentMethodRadioButtonList.SelectedValue) == (int)Fenrotor.Business.Fenrotor.SolmeTec.PaymentMethod.Mollie;

            // Recalculate sales order
            CalculateSalesOrder();

            // Update user tax exempt status
            BindUserTaxExemptCheckBox();

            // Update sales order payments
            BindSalesOrderPayments();

            // Recalculate sales order
            CalculateSalesOrder();

            // Initialize page submit button
            InitializePage();
        }

        protected void ShippingSubdivisionDropDownList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Shipping methods depend on the destination, so changing the subdivision refreshes
            // the list.
            BindShippingMethodDropDownList();
        }

        protected void BillingPostalCodeTextBox_TextChanged(object sender, EventArgs e)
        {
            // A billing postal code change only affects shipping methods when shipping mirrors
            // billing. The address is copied first so the rebind sees the new code.
            if (SameAsBillingCheckBox.Checked)
            {
                SetShippingAddressSameAsBilling();
                BindShippingMethodDropDownList();
            }
        }

        protected void ShippingPostalCodeTextBox_TextChanged(object sender, EventArgs e)
        {
            BindShippingMethodDropDownList();
        }

        /// <summary>
        /// Moves the controls of one row of the generated dynamic form into this list item's
        /// placeholders. The data item at index n takes row n of the HtmlTable that is the first
        /// child of dynamicFormControl. Cell 0 supplies labels and validators, and cell 1 supplies
        /// inputs. Nothing happens unless the code is a dynamic form and the control has children.
        /// The table must have at least n+1 rows with two cells each.
        /// </summary>
        protected void DynamicFormListView_ItemCreated(object sender, W.ListViewItemEventArgs e)
        {
            // Insert dynamic form content into item template
            if (e.Item.ItemType == W.ListViewItemType.DataItem)
            {
                if (dynamicFormCode != null)
                {
                    if (dynamicFormCode.Type == Fenrotor.Business.Fenrotor.SolmeTec.CodeType.DynamicForm)
                    {
                        if (dynamicFormControl != null)
                        {
                            if (dynamicFormControl.Controls.Count > 0)
                            {
                                // The item template must contain placeholders with these three
                                // IDs, or the Add calls below fail on null.
                                System.Web.UI.WebControls.PlaceHolder labelsPlaceHolder = (Webcontrols.PlaceHolder)e.Item.FindControl("LabelsPlaceHolder");
                                System.Web.UI.WebControls.PlaceHolder validationPlaceHolder = (Webcontrols.PlaceHolder)e.Item.FindControl("ValidationPlaceHolder");
                                System.Web.UI.WebControls.PlaceHolder inputPlaceHolder = (Webcontrols.PlaceHolder)e.Item.FindControl("InputPlaceHolder");

                                // DataItemIndex selects the matching table row. The first data
                                // item uses row 0.
                                int dataItemIndex = ((W.ListViewDataItem)e.Item).DataItemIndex;

                                // Get values from dynamic form

                                List<System.Web.UI.Control> labels = new List<System.Web.UI.Control>();
                                List<System.Web.UI.Control> validations = new List<System.Web.UI.Control>();
                                List<System.Web.UI.Control> inputs = new List<System.Web.UI.Control>();

                                // Controls are collected into lists before any are moved, because
                                // adding a control to another parent removes it from this
                                // collection while it is being enumerated.
                                foreach (System.Web.UI.Control labelControl in (((System.Web.UI.HtmlControls.HtmlTable)dynamicFormControl.Controls[0]).Rows[dataItemIndex].Cells[0].Controls))
                                {
                                    // The exact type comparison takes only plain Label controls.
                                    // Label subclasses and other controls in the cell that are not
                                    // validators stay in the table.
                                    if (labelControl.GetType() == typeof(System.Web.UI.WebControls.Label))
                                    {
                                        labels.Add(labelControl);
                                    }
                                    else if (labelControl is System.Web.UI.WebControls.BaseValidator)
                                    {
                                        validations.Add(labelControl);
                                    }
                                }

                                // Every control in the input cell is taken, whatever its type.
                                foreach (System.Web.UI.Control inputControl in (((System.Web.UI.HtmlControls.HtmlTable)dynamicFormControl.Controls[0]).Rows[dataItemIndex].Cells[1].Controls))
                                {
                                    inputs.Add(inputControl);
                                }

                                // Place values into dynamic form

                                foreach (System.Web.UI.Control label in labels)
                                {
                                    // Adding the control moves it out of the table into the item,
                                    // so each row's controls can be placed only once.
                                    labelsPlaceHolder.Controls.Add(label);
                                }

                                foreach (System.Web.UI.Control validation in validations)
                                {
                                    validationPlaceHolder.Controls.Add(validation);
                                }

                                foreach (System.Web.UI.Control input in inputs)
                                {
                                    inputPlaceHolder.Controls.Add(input);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
