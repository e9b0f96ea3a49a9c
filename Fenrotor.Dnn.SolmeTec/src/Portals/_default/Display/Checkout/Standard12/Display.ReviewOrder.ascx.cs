/*
 * Turns the review-order step of a checkout into a saved sales order and then allows or blocks
 * placing it. Postback handlers for the sales-order method, payment method, subdivision and
 * postal-code controls switch panels and refresh shipping methods, estimates and payment options.
 * The review button checks the tax number and whether shipping methods exist, then calls
 * BillSalesOrder. BillSalesOrder copies billing to shipping if asked, validates both addresses,
 * resolves the user, initializes the order, sets shipping, handling and dynamic-form data, and
 * saves it. It fills the salesOrder and user fields, and the handler calls CheckOutSalesOrder only
 * after BillSalesOrder returns without throwing.
 */
using Fenrotor.Business.Fenrotor.SolmeTec;
using DotNetNuke.Common;
using DotNetNuke.Common.Lists;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security.Membership;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using DotNetNuke.Services.Mail;
using Fenrotor.Globalization;
using Fenrotor.Globalization.Validation;
using Fenrotor.IO;
using Fenrotor.Math.Units;
using Newtonsoft.Json.Linq;
using Telerik.Web.UI;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml;
using System.Xml.Linq;
using biz=Fenrotor.Business.Fenrotor.SolmeTec;
using dal=Fenrotor.Data.Dnn;
using ui=Fenrotor.Web.UI;
using dlx=Fenrotor.Data.Linq;
using glo=Fenrotor.Globalization;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard12
{
    public partial class Display : StorefrontPortalModuleBase
    {

        #region Constructors

        /// <summary>
        /// Creates the controllers once per page instance; salesOrderController is the one
        /// BillSalesOrder uses to save the order and check it.
        /// </summary>
        public Display()
        {
            salesOrderController = new biz.SalesOrderController();
            listController = new ListController();
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Runs only when the page validators pass. Any exception from the steps below shows its
        /// message in SummaryLabel and goes to the module exception handler without being rethrown,
        /// so the page stays on the review step. This includes address rejections and guest-user
        /// failures raised in BillSalesOrder.
        /// </summary>
        protected void ReviewOrderDnnRadButton_Click(object sender, EventArgs e)
        {
            if (Page.IsValid)
            {
                try
                {
                    // Validate EU customer tax number
                    if (Configuration.SalesOrderBusinessTaxNumberValidate && !string.IsNullOrEmpty(BusinessTaxNumberTextBox.Text) && glo.Union.IsEuropeanUnion(BillingCountryDropDownList.SelectedValue) && !new biz.TaxClassController().ValidateEuropeVATNumber(BusinessTaxNumberTextBox.Text))
                    {
                        // Rejects the number only when validation is configured, a number was
                        // entered, the billing country is in the EU and the VAT check fails; an
                        // empty number or a non-EU country skips the check.
                        SummaryLabel.Text = Localization.GetString(biz.Global.LocalizedStrings.Message_BusinessTaxNumberInvalid, biz.Global.FilePaths.LocalSharedResourceFile);
                        // Returning before BillSalesOrder means nothing is validated, created or
                        // saved for this click.
                        return;
                    }

                    // Validate shipping method availability
                    if (ShippingMethodPanel.Visible && ShippingMethodDropDownList.Items.Count == 0)
                    {
                        // With the panel visible but no options, BillSalesOrder would have no
                        // shipping method id to parse, so billing stops here with a message.
                        SummaryLabel.Text = Localization.GetString(biz.Global.LocalizedStrings.Message_ShippingMethodsUndefined, biz.Global.FilePaths.LocalSharedResourceFile);
                        return;
                    }
                    
                    // Set SalesOrder properties
                    BillSalesOrder();

                    // Check if SalesOrder can be checked out
                    CheckOutSalesOrder();

                    // Reached only when both billing and checkout returned without an exception.
                    Util.ResetScrollPosition(Page);
                }
                catch (Exception ex)
                {
                    SummaryLabel.Text = ex.Message;
                    Exceptions.ProcessModuleLoadException(this, ex, false);
                }
            }
        }

        /// <summary>
        /// After the panels are switched, the dependent parts refresh in a fixed order: payment
        /// options, estimate, order validation, payment options again, then issuers. The second
        /// payment-option pass therefore runs after the estimate and validation.
        /// </summary>
        protected void SalesOrderMethodsRadioButtonList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Show or hide the purchase order control on the basis of currently selected SalesOrderMethod
            if (SalesOrderMethodsRadioButtonList.SelectedValue == HiddenStrings.StringTable.GetString(789824))
            {
                // Matching the string-table value shows the payment methods, and any other
                // selection shows the purchase-order panel instead.
                ShowPaymentMethods();
            }
            else
            {
                ShowPurchaseOrder();
            }

            UpdateAvailablePaymentMethods();
            UpdateEstimate();
            ValidateOrder();
            UpdateAvailablePaymentMethods();
            UpdateMollieIssuers();
        }

        /// <summary>
        /// The selected value is parsed as an integer for each panel, so afterwards the credit-card
        /// panel, the Mollie panel or neither is visible, never both. The refresh order that
        /// follows is the same as for the sales-order method change.
        /// </summary>
        protected void PaymentMethodRadioButtonList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Display the appropriate instruction
            CreditCardPanel.Visible = int.Parse(PaymentMethodRadioButtonList.SelectedValue) == 3;
            MolliePanel.Visible = int.Parse(PaymentMethodRadioButtonList.SelectedValue) == 11;

            UpdateAvailablePaymentMethods();
            UpdateEstimate();
            ValidateOrder();
            UpdateAvailablePaymentMethods();
            UpdateMollieIssuers();
        }

        protected void ShippingSubdivisionDropDownList_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Update an estimate of all sums after update shipping subdivision
            UpdateShippingMethods();
        }

        /// <summary>
        /// A billing postal-code change affects shipping only when shipping mirrors billing, so
        /// otherwise nothing is refreshed.
        /// </summary>
        protected void BillingPostalCodeTextBox_TextChanged(object sender, EventArgs e)
        {
            // Set a shipping address same as a billing address if it required
            if (SameAsBillingCheckBox.Checked)
            {
                CopyBillingAddressToShipping();

                // Update an estimate of all sums after update shipping subdivision
                UpdateShippingMethods();
            }
        }

        protected void ShippingPostalCodeTextBox_TextChanged(object sender, EventArgs e)
        {
            UpdateShippingMethods();
        }

        /// <summary>
        /// Moves the controls of one row of the generated dynamic-form table into this list item's
        /// three placeholders. The row index equals the item's DataItemIndex, so item 2 takes its
        /// controls from row 2. In cell 0, Labels go to the title holder and validators to the
        /// caption holder, while every control of cell 1 goes to the input holder.
        /// </summary>
        protected void DynamicFormListView_ItemCreated(object sender, System.Web.UI.WebControls.ListViewItemEventArgs e)
        {
            // Only data items are handled, and only when a dynamic-form code is loaded and its
            // generated control has content to take rows from.
            if (e.Item.ItemType == ListViewItemType.DataItem && dynamicFormCode != null && dynamicFormCode.Type == biz.CodeType.DynamicForm && dynamicFormControl != null && dynamicFormControl.Controls.Count > 0)
            {
                var titlePlaceHolder = (PlaceHolder)e.Item.FindControl(HiddenStrings.StringTable.GetString(789860));
                var captionPlaceHolder = (PlaceHolder)e.Item.FindControl(HiddenStrings.StringTable.GetString(789918));
                var inputPlaceHolder = (PlaceHolder)e.Item.FindControl(HiddenStrings.StringTable.GetString(789984));
                // Controls are gathered into lists first because adding a control to a new parent
                // removes it from its old collection, which would change the collection while it
                // is being enumerated.
                var titleControlCollection = new List<System.Web.UI.Control>();
                var captionControlCollection = new List<System.Web.UI.Control>();
                var inputControlCollection = new List<System.Web.UI.Control>();

                foreach (System.Web.UI.Control control in ((HtmlTable)dynamicFormControl.Controls[0]).Rows[((ListViewDataItem)e.Item).DataItemIndex].Cells[0].Controls)
                {
                    // Uses an exact type match, so Label subclasses are not titles, while any
                    // BaseValidator subclass counts as a caption; other controls in cell 0 stay
                    // where they are.
                    if (control.GetType() == typeof(Label))
                    {
                        titleControlCollection.Add(control);
                    }
                    else if (control is BaseValidator)
                    {
                        captionControlCollection.Add(control);
                    }
                }

                foreach (System.Web.UI.Control control in ((HtmlTable)dynamicFormControl.Controls[0]).Rows[((ListViewDataItem)e.Item).DataItemIndex].Cells[1].Controls)
                {
                    inputControlCollection.Add(control);
                }

                foreach (System.Web.UI.Control control in titleControlCollection)
                {
                    titlePlaceHolder.Controls.Add(control);
                }

                foreach (System.Web.UI.Control control in captionControlCollection)
                {
                    captionPlaceHolder.Controls.Add(control);
                }

                foreach (System.Web.UI.Control control in inputControlCollection)
                {
                    inputPlaceHolder.Controls.Add(control);
                }
            }
        }

        #endregion

        #region Private procedures

        /// <summary>
        /// Checks the billing address and then the shipping address with the validation service
        /// configured for each one's country; a country without a service skips its check. An
        /// approved answer with suggestions overwrites the text boxes with the first suggestion. A
        /// rejection under Error severity throws, ending billing before any user is created, and
        /// under Warning severity it only collects a message.
        /// </summary>
        private void ValidateAddresses()
        {
            // Initialize local collections
            var validationWarningCollection = new List<string>();
            var addressValidationServicesController = new AddressValidationMethodController();
            var addressValidationService = addressValidationServicesController.GetSingleByCountry(PortalId, BillingCountryDropDownList.SelectedValue);

            if (addressValidationService != null)
            {
                var validationRequest = new ValidationRequest();
                validationRequest.Address.City = BillingCityTextBox.Text;
                validationRequest.Address.CountryCode = BillingCountryDropDownList.SelectedValue;
                validationRequest.Address.PostalCode = BillingPostalCodeTextBox.Text;
                validationRequest.Address.Street = BillingStreetTextBox.Text;
                validationRequest.Address.SubdivisionCode = BillingSubdivisionDropDownList.SelectedValue;
                var validationResponse = addressValidationServicesController.Validate(addressValidationService, validationRequest, PortalId);

                if (validationResponse.Approved)
                {
                    // An approved answer without suggestions leaves the entered address as typed.
                    if (validationResponse.Addresses.Count > 0)
                    {
                        BillingCityTextBox.Text = validationResponse.Addresses[0].City;
                        BillingPostalCodeTextBox.Text = validationResponse.Addresses[0].PostalCode;
                        BillingStreetTextBox.Text = validationResponse.Addresses[0].Street;
                        BillingSubdivisionDropDownList.SelectedValue = validationResponse.Addresses[0].SubdivisionCode;
                    }
                }
                else
                {
                    // Compose a list of validation warnings
                    var messageSubcollection = "";
                    foreach (glo.Validation.Address validationResponseAddress in validationResponse.Addresses)
                    {
                        // Each suggested address is followed by a string-table separator, and the
                        // joined text becomes the third format argument of the message.
                        messageSubcollection = messageSubcollection + validationResponseAddress.AddressSingleLine + HiddenStrings.StringTable.GetString(789674);
                    }

                    // Check the validation service error severity
                    if (addressValidationService.ValidationSeverity == biz.ValidationSeverity.Error)
                    {
                        // Stop a validation operation and return an error message
                        throw new Exception(String.Format(Localization.GetString(biz.Global.LocalizedStrings.Message_AddressValidationInvalid, biz.Global.FilePaths.LocalSharedResourceFile), validationRequest.Address.AddressSingleLine, validationResponse.Message, messageSubcollection));
                    }
                    else if (addressValidationService.ValidationSeverity == biz.ValidationSeverity.Warning)
                    {
                        // Collect the validation warning message
                        validationWarningCollection.Add(String.Format(Localization.GetString(biz.Global.LocalizedStrings.Message_AddressValidationInvalid, biz.Global.FilePaths.LocalSharedResourceFile), validationRequest.Address.AddressSingleLine, validationResponse.Message, messageSubcollection));
                    }
                }
            }

            // Get address validation service for Shipping
            addressValidationService = addressValidationServicesController.GetSingleByCountry(PortalId, ShippingCountryDropDownList.SelectedValue);
            // Repeats the billing steps for the shipping address. When both addresses share a
            // country the same service is used again, and an address copied from billing can
            // produce the same warning twice.
            if (addressValidationService != null)
            {
                var validationRequest = new ValidationRequest();
                validationRequest.Address.City = ShippingCityTextBox.Text;
                validationRequest.Address.CountryCode = ShippingCountryDropDownList.SelectedValue;
                validationRequest.Address.PostalCode = ShippingPostalCodeTextBox.Text;
                validationRequest.Address.Street = ShippingStreetTextBox.Text;
                validationRequest.Address.SubdivisionCode = ShippingSubdivisionDropDownList.SelectedValue;
                var validationResponse = addressValidationServicesController.Validate(addressValidationService, validationRequest, PortalId);
                
                if (validationResponse.Approved)
                {
                    if (validationResponse.Addresses.Count > 0)
                    {
                        ShippingCityTextBox.Text = validationResponse.Addresses[0].City;
                        ShippingPostalCodeTextBox.Text = validationResponse.Addresses[0].PostalCode;
                        ShippingStreetTextBox.Text = validationResponse.Addresses[0].Street;
                        ShippingSubdivisionDropDownList.SelectedValue = validationResponse.Addresses[0].SubdivisionCode;
                    }
                }
                else
                {
                    // Compose a list of validation warnings
                    var messageSubcollection = "";
                    foreach (glo.Validation.Address validationResponseAddress in validationResponse.Addresses)
                    {
                        messageSubcollection = messageSubcollection + validationResponseAddress.AddressSingleLine + HiddenStrings.StringTable.GetString(789682);
                    }

                    // Check the validation service error severity
                    if (addressValidationService.ValidationSeverity == biz.ValidationSeverity.Error)
                    {
                        // Stop a validation operation and return an error message
                        throw new Exception(String.Format(Localization.GetString(biz.Global.LocalizedStrings.Message_AddressValidationInvalid, biz.Global.FilePaths.LocalSharedResourceFile), validationRequest.Address.AddressSingleLine, validationResponse.Message, messageSubcollection));
                    }
                    else if (addressValidationService.ValidationSeverity == biz.ValidationSeverity.Warning)
                    {
                        // Collect the validation warning message
                        validationWarningCollection.Add(String.Format(Localization.GetString(biz.Global.LocalizedStrings.Message_AddressValidationInvalid, biz.Global.FilePaths.LocalSharedResourceFile), validationRequest.Address.AddressSingleLine, validationResponse.Message, messageSubcollection));
                    }
                }
            }

            // Show collected validation warning messages
            foreach (string validationWarning in validationWarningCollection.Distinct())
            {
                // Distinct drops such repeated warnings. Each remaining warning is appended to the
                // existing summary text with a separator, so earlier text is kept.
                SummaryLabel.Text += validationWarning + HiddenStrings.StringTable.GetString(789690);
            }
        }

        /// <summary>
        /// Validation follows the copy so that a mirrored shipping address is validated too. User
        /// resolution follows validation, so a rejected address never creates or updates a user.
        /// </summary>
        private void BillSalesOrder()
        {
            // Set shipping address same as a billing address if it required
            if (SameAsBillingCheckBox.Checked)
            {
                CopyBillingAddressToShipping();
            }

            ValidateAddresses();
            
            // Get the current user or create it if the user is not exists
            if (UserId < 0)
            {
                // An anonymous visitor whose user field is already set gets that user's profile
                // updated with the current billing fields instead of a new guest account.
                if (user != null)
                {
                    Util.UpdateUserProfile(user, BillingFirstNameTextBox.Text, BillingLastNameTextBox.Text, BillingStreetTextBox.Text, BillingCityTextBox.Text, BillingCountryDropDownList.SelectedValue, BillingSubdivisionDropDownList.SelectedValue, BillingPostalCodeTextBox.Text, BillingEmailTextBox.Text, BillingPhoneTextBox.Text, System.Threading.Thread.CurrentThread.CurrentCulture.Name, PortalSettings);
                }
                else
                {
                    // The affiliate id is read from the cookie when it is present, and is
                    // Null.NullInteger when it is absent.
                    var affiliateUserId = Request.Cookies[biz.Global.CookieKeys.AffiliateID] == null ? Null.NullInteger : int.Parse(Request.Cookies[biz.Global.CookieKeys.AffiliateID].Value);
                    user = Util.CreateGuestUser(BillingFirstNameTextBox.Text, BillingLastNameTextBox.Text, BillingStreetTextBox.Text, BillingCityTextBox.Text, BillingCountryDropDownList.SelectedValue, BillingSubdivisionDropDownList.SelectedValue, BillingPostalCodeTextBox.Text, BillingEmailTextBox.Text, BillingPhoneTextBox.Text, System.Threading.Thread.CurrentThread.CurrentCulture.Name, affiliateUserId, PortalSettings, Configuration.CheckoutAnonymousAccountReuse);
                    // A null result stops billing with an exception, whose message the click
                    // handler shows in SummaryLabel.
                    if (user == null)
                    {
                        throw new Exception(HiddenStrings.StringTable.GetString(789696));
                    }
                }
            }
            else
            {
                // A signed-in visitor is billed as the current portal user, and the billing fields
                // are not written to that profile here.
                user = UserInfo;
            }

            // Initialize the new SalesOrder
            InitializeSalesOrder();

            // Set new sales order shipping method properties
            if (salesOrder.RequireShipping)
            {
                // The selected drop-down value is parsed as the method id; the click handler's
                // empty-list check runs before this.
                var shippingMethod = new biz.ShippingMethodController().GetShippingMethod(int.Parse(ShippingMethodDropDownList.SelectedValue));
                salesOrder.ShippingMethodID = shippingMethod.ShippingMethodID;
                salesOrder.ShippingUniversalServiceName = shippingMethod.UniversalServiceName;
            }
            else
            {
                // An order that needs no shipping gets both shipping fields set explicitly to
                // null.
                salesOrder.ShippingMethodID = null;
                salesOrder.ShippingUniversalServiceName = null;
            }

            // Set a new SalesOrder handling method
            var handlingMethod = new biz.HandlingMethodController().GetActiveHandlingMethod(PortalId, salesOrder.SellerID);
            // With no active handling method for the portal and seller, HandlingMethodID stays
            // null.
            salesOrder.HandlingMethodID = handlingMethod != null ? (int?)handlingMethod.HandlingMethodID : null;

            // Process a dynamic form controls values
            var dynamicFormResultElement = new System.Xml.Linq.XElement(HiddenStrings.StringTable.GetString(789750));
            // The mapping path is the module folder joined with string-table parts around the
            // portal id, so each portal resolves its own mapping file.
            var mappingFileName = Request.MapPath(biz.Global.FilePaths.ModuleFolder) + HiddenStrings.StringTable.GetString(789766) + PortalId + HiddenStrings.StringTable.GetString(789786);
            // Both the list view and the placeholder write into the same root element, so fields
            // from either container end up in one XML result.
            ui.DynamicControls.DynamicForm.CollectDynamicFormResult(DynamicFormListView, dynamicFormResultElement, true, mappingFileName);
            ui.DynamicControls.DynamicForm.CollectDynamicFormResult(DynamicFormPlaceHolder, dynamicFormResultElement, true, mappingFileName);
            salesOrder.DynamicFormResult = dynamicFormResultElement;
            // The order is saved before IsAvailableForCheckout runs, so a failed check still
            // leaves the updated order stored.
            salesOrderController.Update(salesOrder);
            
            XElement salesOrderValidationDetails = null;
            // The check returns its reasons through the ref element. On failure their localized
            // value replaces SummaryLabel, overwriting any address warnings added earlier.
            if (salesOrderController.IsAvailableForCheckout(salesOrder, user, Request.UserHostAddress, PortalId, ref salesOrderValidationDetails))
            {
                PlaceOrderDnnRadButton.Enabled = true;
            }
            else
            {
                SummaryLabel.Text = dal.ContentLocale.GetValue(salesOrderValidationDetails);
                PlaceOrderDnnRadButton.Enabled = false;
            }
        }

        #region Purchase orders

        /// <summary>
        /// Purchase-order mode always shows the purchase-order panel and hides the payment methods.
        /// </summary>
        private void ShowPurchaseOrder()
        {
            PurchaseOrderPanel.Visible = true;
            PaymentMethodsPanel.Visible = false;
        }

        #endregion

        #region Order payments

        /// <summary>
        /// Payment mode always shows payment methods, and shows the purchase-order number panel
        /// only when the configuration asks for it.
        /// </summary>
        private void ShowPaymentMethods()
        {
            PurchaseOrderPanel.Visible = Configuration.CheckoutPurchaseOrderNumberShow;
            PaymentMethodsPanel.Visible = true;
        }

        #endregion

        #endregion
    }
}
