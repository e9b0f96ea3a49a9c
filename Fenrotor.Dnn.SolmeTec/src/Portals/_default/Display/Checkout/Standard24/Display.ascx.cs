/*
 * Code-behind for a checkout module that loads the cart in its init step and, on postbacks, writes
 * the checkout form back into the sales order before the page renders. Page_Init reads the sales
 * order set, the cart's user and the session payments from CartController, then renders the
 * configured checkout dynamic form into the page. If that form is HTML, it goes into
 * DynamicFormPlaceHolder. If it is script output holding an HtmlTable, DynamicFormListView gets
 * one empty item per table row. Page_PreRender uses the fields that Page_Init fills, so it depends
 * on Page_Init having run first in the same request. In two-page mode, while the order is still a
 * bag, Page_PreRender saves the order, rebinds the shipping, review and payment sections, and
 * shows the place-order panel, or shows a red error message if any step throws.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DotNetNuke.Common.Lists;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Users;
using DotNetNuke.Framework;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;
using DotNetNuke.UI.UserControls;
using DotNetNuke.Web.UI.WebControls;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Exceptions = DotNetNuke.Services.Exceptions.Exceptions;
using Fenrotor.Web.UI.WebUserControls.Dnn;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard24
{
    public partial class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// Contains all attributes, errors, effective dates of the object.
        /// </summary>
        private Code dynamicFormCode;

        /// <summary>
        /// Contains the dynamic form control based on the code of an item.
        /// </summary>
        private Control dynamicFormControl;

        /// <summary>
        /// The sales order set.
        /// </summary>
        private SalesOrderSet salesOrderSet;

        /// <summary>
        /// The sales order controller.
        /// </summary>
        private SalesOrderController salesOrderController;

        /// <summary>
        /// The sales payment.
        /// </summary>
        private List<SalesPayment> salesPayments;

        /// <summary>
        /// The user.
        /// </summary>
        private UserInfo user;

        /// <summary>
        /// The reward point controller.
        /// </summary>
        private RewardsPointController rewardsPointController;

        /// <summary>
        /// The list controller.
        /// </summary>
        private ListController listController;

        /// <summary>
        /// These protected fields are linked by ASP.NET to the server controls in the .ascx markup
        /// that have the same ID. Each name must stay identical to its control's ID, or the field
        /// is left null at run time.
        /// </summary>
        protected Panel CheckoutPanel;
        protected UpdateProgress UpdateProgress;
        /// <summary>
        /// Because the form sits in an update panel, many postbacks are partial. Page_Init and
        /// Page_PreRender still run on them, and IsPostBack is true.
        /// </summary>
        protected UpdatePanel UpdatePanel1;
        /// <summary>
        /// Page_PreRender's catch block adds a red module message control here, so errors during
        /// the save appear inside the module instead of as an error page.
        /// </summary>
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
        /// <summary>
        /// This name is used exactly as it appears in the markup ID. If either one is renamed
        /// without the other, the field stops being linked to its control.
        /// </summary>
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
        /// <summary>
        /// Page_PreRender reads this checkbox on each postback. When it is checked, it calls
        /// CopyBillingToShipping before the form is read into the order.
        /// </summary>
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
        /// <summary>
        /// Page_Init binds this list view to a DataTable with one empty row for each row of the
        /// HTML table that the script produced. It is bound only when the rendered form's first
        /// child is an HtmlTable.
        /// </summary>
        protected ListView DynamicFormListView;
        /// <summary>
        /// This placeholder receives the whole rendered control for an HTML form. For a script
        /// form, it receives only the trailing literal control, if one exists.
        /// </summary>
        protected PlaceHolder DynamicFormPlaceHolder;
        protected LinkButton ViewCartLinkButton;
        /// <summary>
        /// Page_Init passes this button's ValidationGroup to the dynamic form renderer, so the
        /// generated form's validators fire when this button is clicked. Changing the group in the
        /// markup changes which click validates them.
        /// </summary>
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
        /// <summary>
        /// The number of rewards points to redeem is entered here.
        /// RedeemRewardsPointCustomValidator, declared just above, sits next to it.
        /// </summary>
        protected DnnNumericTextBox RedeemRewardsPointDnnNumericTextBox;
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
        /// <summary>
        /// Bank-account fields. Required and regular-expression validators guard the institution
        /// and account numbers, and a custom validator guards the agreement checkbox.
        /// </summary>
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
        /// <summary>
        /// Card number, expiry month and year, and verification number. Each text box has both a
        /// required validator and a regular-expression validator.
        /// </summary>
        protected Panel CreditCardPanel;
        protected LabelControl CreditCardNumberLabelControl;
        protected RequiredFieldValidator CreditCardNumberRequiredFieldValidator;
        protected RegularExpressionValidator CreditCardRegularExpressionValidator;
        protected TextBox CreditCardNumberTextBox;
        protected LabelControl CreditCardExpiryLabelControl;
        protected DropDownList ExpirationMonthDropDownList;
        protected DropDownList ExpirationYearDropDownList;
        protected LabelControl CreditCardVerificationNumberLabelControl;
        protected RequiredFieldValidator CreditCardVerificationNumberRequiredFieldValidator;
        protected RegularExpressionValidator CreditCardVerificationNumberRegularExpressionValidator;
        protected TextBox CreditCardVerificationNumberTextBox;
        /// <summary>
        /// The payment profile choice is a radio list with a required validator. The link buttons
        /// below it create, edit, delete and update payment entries.
        /// </summary>
        protected Panel PaymentProfilePanel;
        protected LabelControl PaymentProfileLabelControl;
        protected RequiredFieldValidator PaymentProfileRequiredFieldValidator;
        protected RadioButtonList PaymentProfileRadioButtonList;
        protected LinkButton CreatePaymentLinkButton;
        protected LinkButton EditPaymentLinkButton;
        protected LinkButton DeletePaymentLinkButton;
        protected LinkButton UpdatePaymentLinkButton;
        protected LinkButton ViewBillingLinkButton;
        /// <summary>
        /// The final actions of the place-order step. PlaceOrderNavigationLinkButton and the other
        /// navigation link buttons above mirror the steps of the flow.
        /// </summary>
        protected LinkButton PlaceOrderLinkButton;
        protected LinkButton RequestQuoteLinkButton;

        /// <summary>
        /// The default form initialization event.
        /// </summary>
        protected void Page_Init(object sender, EventArgs e)
        {
            // Gets the sales order cart from the sesion collection.
            salesOrderSet = CartController.Instance.GetSalesOrderSetFromCart(PortalId);

            // Get the current user or anonymous user.
            user = CartController.Instance.GetUserFromCart(PortalId);
            // When the cart holds no user, the module's current UserInfo is used, so later code
            // always has a user object to work with.
            if (user == null) user = UserInfo;

            // Get the payment from the session collection.
            salesPayments = CartController.Instance.GetSalesPaymentsFromSession(PortalId);

            // Fetch the code information of the item.
            dynamicFormCode = new Code(Configuration.CheckoutDynamicFormCode);

            // Render the code on Web User Control Object with the validation
            // group of the review order button.
            dynamicFormControl = dynamicFormCode.RenderWebControl(Page, ReviewOrderLinkButton.ValidationGroup);

            // Check if the item code is found and rendered.
            if (dynamicFormControl != null)
            {
                // Check the dynamic form's type.
                if (dynamicFormCode.Type == CodeType.HTML)
                {
                    // Add the HTML control item to the placeholder container.
                    DynamicFormPlaceHolder.Controls.Add(dynamicFormControl);
                }
                else if (dynamicFormCode.Type == CodeType.JAVA_SCRIPT)
                {
                    // Check if the Java script created a HTML table object. If it
                    // does create a ListView item based on each HTML table row
                    // found.
                    if (dynamicFormControl.Controls.Count > 0 && dynamicFormControl.Controls[0].GetType() == typeof (HtmlTable))
                    {
                        // The table has no columns. Its rows carry no data and only set how many
                        // items the ListView creates. For example, a script table with 3 rows
                        // gives 3 empty DataRows and therefore 3 ListView items.
                        var dataTable = new DataTable();
                        var htmlTable = (HtmlTable) dynamicFormControl.Controls[0];
                        // The condition Rows.Count > i is the same as i < Rows.Count. A table with
                        // zero rows gives an empty DataTable, and the ListView binds with no
                        // items.
                        for (var i = 0; htmlTable.Rows.Count > i; i++)
                        {
                            // NewRow only creates a row that fits the table's schema. The Rows.Add
                            // call on the next line is what actually adds it to the table and
                            // makes it count toward the item total.
                            var dataRow = dataTable.NewRow();
                            dataTable.Rows.Add(dataRow);
                        }

                        // Page_Init does not check IsPostBack, so this binding happens on every
                        // request, postbacks included. This rebuilds the items each time before
                        // postback handling.
                        DynamicFormListView.DataSource = dataTable;
                        DynamicFormListView.DataBind();

                        // Add the extra literal control if found.
                        if (dynamicFormControl.Controls.Count > 1 && dynamicFormControl.Controls[1].GetType() == typeof (LiteralControl))
                        {
                            // Adding the literal to the placeholder removes it from
                            // dynamicFormControl's own collection, because a control can have only
                            // one parent. Only this literal is placed on the page here, not the
                            // HtmlTable itself.
                            DynamicFormPlaceHolder.Controls.Add(dynamicFormControl.Controls[1]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The default form's pre rendering event.
        /// </summary>
        protected void Page_PreRender(object sender, EventArgs e)
        {
            // On the first request, and whenever the cart is empty, nothing happens here: the
            // order is not saved and the sections are not rebound. IsEmpty is called before
            // IsPostBack is checked.
            if (!salesOrderSet.IsEmpty() && IsPostBack)
            {
                // Both conditions must hold. The page must be set to the two-page checkout view,
                // and the order must still have BAG status. In every other mode or status, the
                // postback falls through without saving the order.
                if (Configuration.CheckoutPageViewMode == CheckoutPageViewMode.TWO_PAGES && salesOrderSet.Status == SalesOrderStatus.BAG)
                {
                    // If any step in the try block throws, the steps after it are skipped. The
                    // steps that already ran are not undone. For example, if Update fails, the
                    // shipping, review and payment sections are not rebound and the place-order
                    // panel is not shown. Instead, the exception message appears in
                    // MessagePlaceHolder and the exception is passed to
                    // ProcessModuleLoadException.
                    try
                    {
                        // The copy runs before the form is read into the order, so the order picks
                        // up the shipping values the copy has just written. If this call came
                        // after UpdateSalesOrderFromForm, the order would keep the shipping fields
                        // as they were posted.
                        if (SameAsBillingCheckBox.Checked) CopyBillingToShipping();

                        // This moves the posted form values into salesOrderSet.SalesOrder in
                        // memory. Nothing is stored until the Update call that follows.
                        UpdateSalesOrderFromForm();

                        // This stores the updated sales order through salesOrderController. The
                        // binding steps after it run only if this call returns without throwing.
                        salesOrderController.Update(salesOrderSet.SalesOrder);

                        // The sections are rebound after the save, so the shipping methods shown
                        // reflect the order as it was just updated from the form.
                        BindShippingMethods();

                        // The review section is bound next. It shows the order details and totals
                        // for the saved order.
                        BindReviewOrder();

                        // The payment section is bound last among the three, after the shipping
                        // and review sections.
                        BindPayment();

                        // The place-order panel is shown only after every earlier step has
                        // succeeded. On any exception, control jumps to the catch block and this
                        // line does not run.
                        ShowPlaceOrderPanel();
                    }
                    catch (Exception ex)
                    {
                        // Add an exception message control that will 
                        // show the exception message to the MessagePlaceHolder 
                        // control.
                        MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, ex.Message, ModuleMessage.ModuleMessageType.RedError));

                        // Log the exception.
                        Exceptions.ProcessModuleLoadException(this, ex, false);
                    }
                }
            }
        }
    }
}
