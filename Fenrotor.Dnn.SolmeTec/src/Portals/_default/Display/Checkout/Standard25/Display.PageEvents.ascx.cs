/*
 * Turns the cart into an editable checkout page and copies posted values back into the order on
 * each single-page postback. Page_Init loads the portal's cart order set, the buyer and the
 * session's payments into private fields, and builds the configurable checkout form so its
 * controls exist on every request. Page_PreRender later reads salesOrderSet, which Page_Init
 * filled, and pushes the posted payment, address, order-method, shipping-method and payment-method
 * values into the order in a fixed order. The protected fields are the page's server controls, and
 * the private fields hold state shared by both handlers and the rest of the partial class. Errors
 * while reading the forms are shown as a red module message and are not thrown further.
 */
using System;
using System.Collections.Generic;
using System.Data;
using DotNetNuke.Entities.Users;
using DotNetNuke.UI;
using DotNetNuke.Common.Lists;
using Business = Fenrotor.Business.Fenrotor.SolmeTec;
using System.Transactions;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DotNetNuke.UI.UserControls;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;
using System.Security.Cryptography;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Linq;
using Fenrotor.Web.UI.WebUserControls.Dnn;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard25
{
    public partial class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// Configured checkout form definition, built in Page_Init from
        /// Configuration.CheckoutDynamicFormCode. Its Type decides whether the rendered control is
        /// added to the page as is, or is reduced to a row count that drives DynamicFormListView.
        /// </summary>
        Code dynamicFormCode;
        /// <summary>
        /// The fields of the dynamic form.
        /// </summary>
        Control dynamicFormControl;

        /// <summary>
        /// Cart contents for this portal, loaded in Page_Init. Page_PreRender checks that it is not
        /// empty and still has Cart status before reading any form into it.
        /// </summary>
        SalesOrderSet salesOrderSet;

        /// <summary>
        /// Payments kept in session for this portal's cart, loaded again in each Page_Init.
        /// </summary>
        List<SalesPayment> salesPayments;

        /// <summary>
        /// The buyer: the user attached to the cart, or the current portal user when the cart has
        /// none, so it is only null if both are.
        /// </summary>
        UserInfo user;

        Fenrotor.Business.Fenrotor.SolmeTec.SalesOrderController salesOrderController;

        Fenrotor.Business.Fenrotor.SolmeTec.RewardsPointController rewardsPointController;

        private ListController listController;

        /// <summary>
        /// Each protected field below must match the ID of a server control in the user control
        /// markup, because ASP.NET fills these fields by ID. Renaming either side alone breaks that
        /// link.
        /// </summary>
        protected Panel CheckoutPanel;
        protected UpdateProgress UpdateProgress;
        protected UpdatePanel UpdatePanel1;
        protected PlaceHolder MessagePlaceHolder;
        protected LinkButton ViewCartNavigationLinkButton;
        protected LinkButton BillingAndShippingNavigationLinkButton;
        protected LinkButton PlaceOrderNavigationLinkButton;
        protected LinkButton ConfirmationNavigationLinkButton;
        protected Panel BillingAndShippingPanel;
        protected Panel AccountSectionPanel;
        protected Label AccountSectionLabel;
        protected Label AccountAnonymousWarningLabel;
        protected HyperLink AccountRegistrationHyperLink;
        protected HyperLink AccountLoginHyperLink;
        protected Panel BillingSectionPanel;
        protected Label BillingSectionLabel;
        protected Panel BilingUserAddressBookPanel;
        protected LabelControl BillingUserAddressLabelControl;
        protected UserAddressDropDownListControl BillingUserAddressDropDownListControl;
        protected LabelControl BillingFirstNameLabelControl;
        protected RequiredFieldValidator BillingFirstNameRequiredFieldValidator;
        protected TextBox BillingFirstNameTextBox;
        protected LabelControl BillingLastNameLabelControl;
        protected RequiredFieldValidator BillingLastNameRequiredFieldValidator;
        protected TextBox BillingLastNameTextBox;
        protected LabelControl BillingCompanyLabelControl;
        protected TextBox BillingCompanyTextBox;
        protected LabelControl BillingCountryLabelControl;
        protected RequiredFieldValidator BillingCountryRequiredFieldValidator;
        protected DropDownList BillingCountryDropDownList;
        protected LabelControl BillingStreetLabelControl;
        protected RequiredFieldValidator BillingStreetRequiredFieldValidator;
        protected RegularExpressionValidator BillingStreetRegularExpressionValidator;
        protected TextBox BillingStreetTextBox;
        protected LabelControl BillingCityLabelControl;
        protected RequiredFieldValidator BillingCityRequiredFieldValidator;
        protected TextBox BillingCityTextBox;
        protected LabelControl BillingSubdivisionLabelControl;
        protected DropDownList BillingSubdivisionDropDownList;
        protected LabelControl BillingPostalCodeLabelControl;
        protected RequiredFieldValidator BillingPostalCodeRequiredFieldValidator;
        protected TextBox BillingPostalCodeTextBox;
        protected LabelControl BillingPhoneLabelControl;
        protected RequiredFieldValidator BillingPhoneRequiredFieldValidator;
        protected TextBox BillingPhoneTextBox;
        protected LabelControl BillingEmailLabelControl;
        protected RequiredFieldValidator BillingEmailRequiredFieldValidator;
        protected RegularExpressionValidator BillingEmailRegularExpressionValidator;
        protected TextBox BillingEmailTextBox;
        protected Panel BusinessTaxNumberPanel;
        protected LabelControl BusinessTaxNumberLabelControl;
        protected TextBox BusinessTaxNumberTextBox;
        protected Panel SaveBillingUserAddressPanel;
        protected LabelControl SaveBillingUserAddressLabelControl;
        protected CheckBox SaveBillingUserAddressCheckBox;
        protected Panel UpdateUserProfilePanel;
        protected LabelControl UpdateUserProfileLabelControl;
        protected CheckBox UpdateUserProfileCheckBox;
        protected Panel ShippingSectionPanel;
        protected Label ShippingSectionLabel;
        protected LabelControl SameAsBillingLabelControl;
        protected CheckBox SameAsBillingCheckBox;
        protected Panel ShippingAddressPanel;
        protected Panel ShippingUserAddressBookPanel;
        protected LabelControl ShippingUserAddressLabelControl;
        protected UserAddressDropDownListControl ShippingUserAddressDropDownListControl;
        protected LabelControl ShippingFirstNameLabelControl;
        protected RequiredFieldValidator ShippingFirstNameRequiredFieldValidator;
        protected TextBox ShippingFirstNameTextBox;
        protected LabelControl ShippingLastNameLabelControl;
        protected RequiredFieldValidator ShippingLastNameRequiredFieldValidator;
        protected TextBox ShippingLastNameTextBox;
        protected LabelControl ShippingCompanyLabelControl;
        protected TextBox ShippingCompanyTextBox;
        protected LabelControl ShippingCountryLabelControl;
        protected RequiredFieldValidator ShippingCountryRequiredFieldValidator;
        protected DropDownList ShippingCountryDropDownList;
        protected LabelControl ShippingStreetLabelControl;
        protected RequiredFieldValidator ShippingStreetRequiredFieldValidator;
        protected RegularExpressionValidator ShippingStreetRegularExpressionValidator;
        protected TextBox ShippingStreetTextBox;
        protected LabelControl ShippingCityLabelControl;
        protected RequiredFieldValidator ShippingCityRequiredFieldValidator;
        protected TextBox ShippingCityTextBox;
        protected LabelControl ShippingSubdivisionLabelControl;
        protected DropDownList ShippingSubdivisionDropDownList;
        protected LabelControl ShippingPostalCodeLabelControl;
        protected RequiredFieldValidator ShippingPostalCodeRequiredFieldValidator;
        protected TextBox ShippingPostalCodeTextBox;
        protected LabelControl ShippingPhoneLabelControl;
        protected RequiredFieldValidator ShippingPhoneRequiredFieldValidator;
        protected TextBox ShippingPhoneTextBox;
        protected LabelControl ShippingEmailLabelControl;
        protected RegularExpressionValidator ShippingEmailRegularExpressionValidator;
        protected TextBox ShippingEmailTextBox;
        protected LabelControl SaveShippingUserAddressLabelControl;
        protected CheckBox SaveShippingUserAddressCheckBox;
        protected Panel ShippingMethodSelectionPanel;
        protected LabelControl ShippingMethodLabelControl;
        protected Repeater ShippingMethodRepeater;
        protected Panel OtherInformationPanel;
        protected Label OtherSectionLabel;
        protected Panel CouponPanel;
        protected LabelControl CouponLabelControl;
        protected CustomValidator CouponCodeCustomValidator;
        protected TextBox CouponCodeTextBox;
        protected LinkButton AddCouponLinkButton;
        protected DataList CouponDataList;
        protected ListView DynamicFormListView;
        protected PlaceHolder DynamicFormPlaceHolder;
        protected LinkButton ViewCartLinkButton;
        protected LinkButton ReviewOrderLinkButton;
        protected Panel PlaceOrderPanel;
        protected Panel ReviewOrderPanel;
        protected Label ReviewOrderSectionLabel;
        protected GridView SalesOrderDetailGridView;
        protected Literal CheckoutDynamicFormResultLiteral;
        protected Panel TotalAmountPanel;
        protected LabelControl TotalSalesOrderDetailDiscountLabelControl;
        protected Label TotalSalesOrderDetailDiscountLabel;
        protected LabelControl SubTotalLabelControl;
        protected Label SubTotalLabel;
        protected LabelControl ShippingLabelControl;
        protected Label ShippingLabel;
        protected LabelControl HandlingLabelControl;
        protected Label HandlingLabel;
        protected LabelControl TaxesLabelControl;
        protected Label TaxesLabel;
        protected LabelControl TotalLabelControl;
        protected Label TotalLabel;
        protected LabelControl TotalPaymentLabelControl;
        protected Label TotalPaymentLabel;
        protected LabelControl BalanceDueLabelControl;
        protected Label BalanceDueLabel;
        protected Panel TotalDiscountPanel;
        protected LabelControl TotalDiscountLabelControl;
        protected Label TotalDiscountLabel;
        protected Panel RewardsPointQualifiedPanel;
        protected LabelControl RewardsPointQualifiedLabelControl;
        protected Label RewardsPointQualifiedLabel;
        protected LinkButton EditCartLinkButton;
        protected Panel PaymentPanel;
        protected Label PaymentSectionLabel;
        protected Panel SalesOrderMethodsPanel;
        protected LabelControl SalesOrderMethodsLabelControl;
        protected RadioButtonList SalesOrderMethodsRadioButtonList;
        protected Panel PurchaseOrderPanel;
        protected LabelControl PurchaseOrderNumberLabelControl;
        protected TextBox PurchaseOrderNumberTextBox;
        protected Panel PaymentMethodsPanel;
        protected Panel RewardsPointPanel;
        protected LabelControl AvailableRewardsPointsLabelControl;
        protected Label AvailableRewardsPointsLabel;
        protected LabelControl RedeemRewardsPointLabelControl;
        protected CustomValidator RedeemRewardsPointCustomValidator;
        protected DotNetNuke.Web.UI.WebControls.DnnNumericTextBox RedeemRewardsPointDnnNumericTextBox;
        protected LinkButton AddRewardsPointLinkButton;
        protected DataList RewardsPointDataList;
        protected Panel VoucherPanel;
        protected LabelControl VoucherLabelControl;
        protected CustomValidator VoucherCodeCustomValidator;
        protected TextBox VoucherCodeTextBox;
        protected LinkButton AddVoucherLinkButton;
        protected DataList VoucherDataList;
        protected LabelControl PaymentMethodLabelControl;
        protected RadioButtonList PaymentMethodRadioButtonList;
        protected Panel ACHPanel;
        protected LabelControl InstitutionNameLabelControl;
        protected RequiredFieldValidator InstitutionNameRequiredFieldValidator;
        protected TextBox InstitutionNameTextBox;
        protected LabelControl InstitutionNumberLabelControl;
        protected RequiredFieldValidator InstitutionNumberRequiredFieldValidator;
        protected RegularExpressionValidator InstitutionNumberRegularExpressionValidator;
        protected TextBox InstitutionNumberTextBox;
        protected LabelControl AccountTypeLabelControl;
        protected DropDownList AccountTypeDropDownList;
        protected LabelControl AccountNumberLabelControl;
        protected RequiredFieldValidator AccountNumberRequiredFieldValidator;
        protected RegularExpressionValidator AccountNumberRegularExpressionValidator;
        protected TextBox AccountNumberTextBox;
        protected LabelControl ACHAgreementLabelControl;
        protected CustomValidator ACHAgreementCustomValidator;
        protected CheckBox ACHAgreementCheckBox;
        protected Label ACHAgreementLabel;
        protected Panel CreditCardPanel;
        protected LabelControl CreditCardNumberLabelControl;
        protected RequiredFieldValidator CreditCardNumberRequiredFieldValidator;
        protected RegularExpressionValidator CreditCardRegularExpressionValidator;
        protected TextBox CreditCardNumberTextBox;
        protected LabelControl CreditCardExpiryLabelControl;
        protected DropDownList ExpirationMonthDropDownList;
        protected DropDownList ExpirationYearDropDownList;
        protected HiddenField ProfileNumberHiddenField;
        protected HiddenField PaymentNumberHiddenField;
        protected HiddenField PaymentHintHiddenField;
        protected LabelControl CreditCardVerificationNumberLabelControl;
        protected RequiredFieldValidator CreditCardVerificationNumberRequiredFieldValidator;
        protected RegularExpressionValidator CreditCardVerificationNumberRegularExpressionValidator;
        protected TextBox CreditCardVerificationNumberTextBox;
        protected Panel PaymentProfilePanel;
        protected LabelControl PaymentProfileLabelControl;
        protected RequiredFieldValidator PaymentProfileRequiredFieldValidator;
        protected RadioButtonList PaymentProfileRadioButtonList;
        protected LinkButton CreatePaymentLinkButton;
        protected LinkButton EditPaymentLinkButton;
        protected LinkButton DeletePaymentLinkButton;
        protected LinkButton UpdatePaymentLinkButton;
        protected LinkButton ViewBillingLinkButton;
        protected LinkButton PlaceOrderLinkButton;
        protected LinkButton RequestQuoteLinkButton;

        /// <summary>
        /// Runs on every request, postbacks included, so the dynamic form controls are created
        /// again before view state and posted values are loaded into them. Creating them later in
        /// the lifecycle would lose what the user entered.
        /// </summary>
        protected void Page_Init(object sender, EventArgs e)
        {
            salesOrderSet = Fenrotor.Business.Fenrotor.SolmeTec.CartController.Instance.GetSalesOrderSetFromCart(PortalId);

            user = Fenrotor.Business.Fenrotor.SolmeTec.CartController.Instance.GetUserFromCart(PortalId);

            // A cart with no user attached falls back to the signed-in user. For an anonymous
            // visitor this is DNN's user object for that visitor.
            if (user == null)
            {
                user = UserInfo;
            }

            salesPayments = CartController.Instance.GetSalesPaymentsFromSession(PortalId);

            // RenderWebControl gets ReviewOrderLinkButton's validation group, so any validators
            // inside the configured form run when that button posts. Other buttons in different
            // groups skip them.
            dynamicFormCode = new Code(Configuration.CheckoutDynamicFormCode);
            dynamicFormControl = dynamicFormCode.RenderWebControl(this.Page, ReviewOrderLinkButton.ValidationGroup);
            // A null control means nothing is configured to render, and the page then shows no
            // dynamic form at all.
            if (dynamicFormControl != null)
            {
                // Script output is placed in the placeholder unchanged. Html output is used only
                // when its first child is an HtmlTable, and any other shape is silently ignored.
                if(dynamicFormCode.Type == CodeType.Script)
                {
                    DynamicFormPlaceHolder.Controls.Add(dynamicFormControl);
                }
                else if(dynamicFormCode.Type == CodeType.Html && dynamicFormControl.Controls.Count > 0 && dynamicFormControl.Controls[0].GetType() == typeof(HtmlTable))
                {

                    // Only the row count is carried over. A three-row HTML table gives a DataTable
                    // with no columns and three empty rows, so the ListView renders three items,
                    // and the cell contents of the table are not copied into it.
                    DataTable dataSource = new DataTable();
                    HtmlTable htmlSource = (HtmlTable)dynamicFormControl.Controls[0];

                    for (int i = 0; i < htmlSource.Rows.Count; i++)
                    {
                        HtmlTableRow row = htmlSource.Rows[i];
                        DataRow newRow = dataSource.NewRow();
                        // NewRow only creates a detached row, so the Add is what makes each row
                        // count toward the bound items.
                        dataSource.Rows.Add(newRow);
                    }

                    // Binding happens in Init on every request, so the ListView items are rebuilt
                    // before posted values are applied to them.
                    DynamicFormListView.DataSource = dataSource;
                    DynamicFormListView.DataBind();

                    // Only a LiteralControl in the second position is kept, added below the list.
                    // Children after the second are dropped.
                    if (dynamicFormControl.Controls.Count > 1 && dynamicFormControl.Controls[1].GetType() == typeof(LiteralControl))
                    {
                        DynamicFormPlaceHolder.Controls.Add(dynamicFormControl.Controls[1]);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the posted forms into the order late in the lifecycle, after all control events
        /// have run. This way values changed by a button handler during the same postback are also
        /// captured.
        /// </summary>
        protected void Page_PreRender(object sender, EventArgs e)
        {
            // All four conditions must hold: the cart has items, this is a postback, checkout is
            // shown as a single page, and the order is still a cart. A first page load, a
            // multi-page checkout or an order past the Cart status leaves the order untouched.
            // salesOrderSet must be non-null here, because IsEmpty is called on it first.
            if (!salesOrderSet.IsEmpty() && IsPostBack && Configuration.CheckoutPageViewMode == CheckoutPageViewMode.SinglePage && salesOrderSet.Status == SalesOrderStatus.Cart)
            {
                try
                {
                    // When billing doubles as shipping, the shipping form is set up before any
                    // form is read. That way the address read further below sees shipping fields
                    // that match the checkbox.
                    if(SameAsBillingCheckBox.Checked)
                    {
                        InitializeShippingForm();
                    }                    
                    // Payment values are read first. Only the sales order is then passed to
                    // Update, before the four remaining form reads below.
                    UpdateSalesPaymentFromPaymentForm();
                    salesOrderController.Update(salesOrderSet.SalesOrder);

                    // These four reads run in this order: address, then sales order method, then
                    // shipping method, then payment method. An exception in one of them stops the
                    // ones after it.
                    UpdateSalesOrderSetFromAddressForm();
                    UpdateSalesOrderSetFromSalesOrderMethodForm();
                    UpdateSalesOrderSetFromShippingMethodForm();
                    UpdateSalesOrderSetFromPaymentMethodForm();
                }
                catch (Exception exception)
                {
                    // The exception text appears as a red message in MessagePlaceHolder. DNN's
                    // handler is called with message display turned off, so the user sees only
                    // this one message while the error is still processed.
                    MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, exception.Message, ModuleMessage.ModuleMessageType.RedError));
                    Exceptions.ProcessModuleLoadException(this, exception, false);
                }
            }
        }
    }
}
