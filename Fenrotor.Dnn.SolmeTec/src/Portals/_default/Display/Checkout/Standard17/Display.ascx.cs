/*
 * Sets up the checkout page during page initialization. It reads the cart's sales order, user and
 * session payments for the current portal, then renders the configured checkout form and places it
 * on the page. The form's type decides how it is placed. An HTML-type form goes whole into a
 * placeholder. For a dynamic form whose first child is an HTML table, a list view is bound to one
 * blank row per table row, and the form's trailing literal, if present, goes into the placeholder.
 * Page_Init assigns all five private fields, and the cart data is read before the form is
 * rendered.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Gateway;
using Fenrotor.Globalization;
using Fenrotor.Dnn.SolmeTec;
using Fenrotor.Web.UI.WebControls;
using Telerik.Web.UI;
using Fenrotor.Security.Cryptography;
using Fenrotor.Channel;
using Fenrotor.Fulfillment;
using DotNetNuke.Common.Lists;
using Fenrotor.Web.UI.WebUserControls.Dnn;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard17
{
    public partial class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// Form definition built from Configuration.CheckoutDynamicFormCode. Its Type decides in
        /// Page_Init whether the rendered control is added to the placeholder whole or drives the
        /// list view binding.
        /// </summary>
        private Code dynamicFormCode;
        /// <summary>
        /// Root control rendered from dynamicFormCode, or null when rendering gives nothing, in
        /// which case no form content is added. For the dynamic-form path, Controls[0] must be an
        /// HtmlTable and Controls[1], if present, a LiteralControl.
        /// </summary>
        private Control dynamicFormControl;
        /// <summary>
        /// Sales order held by the cart for this portal, fetched from CartController at the start
        /// of Page_Init on every request, including postbacks.
        /// </summary>
        private SalesOrder salesOrder;
        /// <summary>
        /// Payments for this portal that CartController keeps in session. They are loaded together
        /// with the sales order so the two come from the same request.
        /// </summary>
        private List<SalesPayment> salesPayments;
        /// <summary>
        /// DotNetNuke user record that CartController reports for the cart of this portal, loaded
        /// in Page_Init.
        /// </summary>
        private DotNetNuke.Entities.Users.UserInfo user;

        /// <summary>
        /// Control references matching the markup. By name they cover step navigation, account
        /// notice, billing and shipping addresses, shipping method, coupons and the dynamic form,
        /// order review with totals, payment options and the final buttons.
        /// </summary>
        protected System.Web.UI.WebControls.PlaceHolder MessagePlaceHolder;
        protected System.Web.UI.WebControls.LinkButton ViewCartNavigationLinkButton;
        protected System.Web.UI.WebControls.LinkButton BillingAndShippingNavigationLinkButton;
        protected System.Web.UI.WebControls.LinkButton PlaceOrderNavigationLinkButton;
        protected System.Web.UI.WebControls.LinkButton ConfirmationNavigationLinkButton;
        protected System.Web.UI.UpdateProgress UpdateProgress;
        protected System.Web.UI.WebControls.Panel BillingAndShippingPanel;
        protected System.Web.UI.UpdatePanel UpdatePanel1;
        protected System.Web.UI.WebControls.Panel AccountSectionPanel;
        protected System.Web.UI.WebControls.Label AccountSectionLabel;
        protected System.Web.UI.WebControls.Label AccountAnonymousWarningLabel;
        protected System.Web.UI.WebControls.HyperLink AccountRegistrationHyperLink;
        protected System.Web.UI.WebControls.HyperLink AccountLoginHyperLink;
        protected System.Web.UI.WebControls.Panel BillingSectionPanel;
        protected System.Web.UI.WebControls.Label BillingSectionLabel;
        protected System.Web.UI.WebControls.Panel BilingUserAddressBookPanel;
        protected DotNetNuke.UI.UserControls.LabelControl BillingUserAddressLabelControl;
        protected UserAddressDropDownListControl BillingUserAddressDropDownListControl;
        protected DotNetNuke.UI.UserControls.LabelControl BillingFirstNameLabelControl;
        protected System.Web.UI.WebControls.RequiredFieldValidator BillingFirstNameRequiredFieldValidator;
        protected System.Web.UI.WebControls.TextBox BillingFirstNameTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl BillingLastNameLabelControl;
        protected System.Web.UI.WebControls.RequiredFieldValidator BillingLastNameRequiredFieldValidator;
        protected System.Web.UI.WebControls.TextBox BillingLastNameTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl BillingCompanyLabelControl;
        protected System.Web.UI.WebControls.TextBox BillingCompanyTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl BillingCountryLabelControl;
        protected System.Web.UI.WebControls.RequiredFieldValidator BillingCountryRequiredFieldValidator;
        protected System.Web.UI.WebControls.DropDownList BillingCountryDropDownList;
        protected DotNetNuke.UI.UserControls.LabelControl BillingStreetLabelControl;
        protected System.Web.UI.WebControls.RequiredFieldValidator BillingStreetRequiredFieldValidator;
        protected System.Web.UI.WebControls.RegularExpressionValidator BillingStreetRegularExpressionValidator;
        protected System.Web.UI.WebControls.TextBox BillingStreetTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl BillingCityLabelControl;
        protected System.Web.UI.WebControls.RequiredFieldValidator BillingCityRequiredFieldValidator;
        protected System.Web.UI.WebControls.TextBox BillingCityTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl BillingSubdivisionLabelControl;
        protected System.Web.UI.WebControls.DropDownList BillingSubdivisionDropDownList;
        protected DotNetNuke.UI.UserControls.LabelControl BillingPostalCodeLabelControl;
        protected System.Web.UI.WebControls.RequiredFieldValidator BillingPostalCodeRequiredFieldValidator;
        protected System.Web.UI.WebControls.TextBox BillingPostalCodeTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl BillingPhoneLabelControl;
        protected System.Web.UI.WebControls.RequiredFieldValidator BillingPhoneRequiredFieldValidator;
        protected System.Web.UI.WebControls.TextBox BillingPhoneTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl BillingEmailLabelControl;
        protected System.Web.UI.WebControls.RequiredFieldValidator BillingEmailRequiredFieldValidator;
        protected System.Web.UI.WebControls.RegularExpressionValidator BillingEmailRegularExpressionValidator;
        protected System.Web.UI.WebControls.TextBox BillingEmailTextBox;
        protected System.Web.UI.WebControls.Panel BusinessTaxNumberPanel;
        protected DotNetNuke.UI.UserControls.LabelControl BusinessTaxNumberLabelControl;
        protected System.Web.UI.WebControls.TextBox BusinessTaxNumberTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl SaveBillingUserAddressLabelControl;
        protected System.Web.UI.WebControls.CheckBox SaveBillingUserAddressCheckBox;
        protected DotNetNuke.UI.UserControls.LabelControl UpdateUserProfileLabelControl;
        protected System.Web.UI.WebControls.CheckBox UpdateUserProfileCheckBox;
        protected System.Web.UI.WebControls.Panel ShippingSectionPanel;
        protected System.Web.UI.WebControls.Label ShippingSectionLabel;
        protected DotNetNuke.UI.UserControls.LabelControl SameAsBillingLabelControl;
        protected System.Web.UI.WebControls.CheckBox SameAsBillingCheckBox;
        protected System.Web.UI.WebControls.Panel ShippingAddressPanel;
        protected System.Web.UI.WebControls.Panel ShippingUserAddressBookPanel;
        protected DotNetNuke.UI.UserControls.LabelControl ShippingUserAddressLabelControl;
        protected UserAddressDropDownListControl ShippingUserAddressDropDownListControl;
        protected DotNetNuke.UI.UserControls.LabelControl ShippingFirstNameLabelControl;
        protected System.Web.UI.WebControls.RequiredFieldValidator ShippingFirstNameRequiredFieldValidator;
        protected System.Web.UI.WebControls.TextBox ShippingFirstNameTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl ShippingLastNameLabelControl;
        protected System.Web.UI.WebControls.RequiredFieldValidator ShippingLastNameRequiredFieldValidator;
        protected System.Web.UI.WebControls.TextBox ShippingLastNameTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl ShippingCompanyLabelControl;
        protected System.Web.UI.WebControls.TextBox ShippingCompanyTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl ShippingCountryLabelControl;
        protected System.Web.UI.WebControls.RequiredFieldValidator ShippingCountryRequiredFieldValidator;
        protected System.Web.UI.WebControls.DropDownList ShippingCountryDropDownList;
        protected DotNetNuke.UI.UserControls.LabelControl ShippingStreetLabelControl;
        protected System.Web.UI.WebControls.RequiredFieldValidator ShippingStreetRequiredFieldValidator;
        protected System.Web.UI.WebControls.RegularExpressionValidator ShippingStreetRegularExpressionValidator;
        protected System.Web.UI.WebControls.TextBox ShippingStreetTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl ShippingCityLabelControl;
        protected System.Web.UI.WebControls.RequiredFieldValidator ShippingCityRequiredFieldValidator;
        protected System.Web.UI.WebControls.TextBox ShippingCityTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl ShippingSubdivisionLabelControl;
        protected System.Web.UI.WebControls.DropDownList ShippingSubdivisionDropDownList;
        protected DotNetNuke.UI.UserControls.LabelControl ShippingPostalCodeLabelControl;
        protected System.Web.UI.WebControls.RequiredFieldValidator ShippingPostalCodeRequiredFieldValidator;
        protected System.Web.UI.WebControls.TextBox ShippingPostalCodeTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl ShippingPhoneLabelControl;
        protected System.Web.UI.WebControls.RequiredFieldValidator ShippingPhoneRequiredFieldValidator;
        protected System.Web.UI.WebControls.TextBox ShippingPhoneTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl ShippingEmailLabelControl;
        protected System.Web.UI.WebControls.RegularExpressionValidator ShippingEmailRegularExpressionValidator;
        protected System.Web.UI.WebControls.TextBox ShippingEmailTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl SaveShippingUserAddressLabelControl;
        protected System.Web.UI.WebControls.CheckBox SaveShippingUserAddressCheckBox;
        protected System.Web.UI.WebControls.Panel ShippingMethodPanel;
        protected DotNetNuke.UI.UserControls.LabelControl ShippingMethodLabelControl;
        protected System.Web.UI.WebControls.DropDownList ShippingMethodDropDownList;
        protected System.Web.UI.WebControls.Panel OtherInformationPanel;
        protected System.Web.UI.WebControls.Label OtherSectionLabel;
        protected System.Web.UI.WebControls.Panel CouponPanel;
        protected DotNetNuke.UI.UserControls.LabelControl CouponLabelControl;
        protected System.Web.UI.WebControls.TextBox CouponCodeTextBox;
        protected System.Web.UI.WebControls.LinkButton AddCouponLinkButton;
        protected System.Web.UI.WebControls.DataList CouponDataList;
        /// <summary>
        /// Receives one data item per row of the dynamic form's HTML table. Its data source carries
        /// only a row count, not field values.
        /// </summary>
        protected System.Web.UI.WebControls.ListView DynamicFormListView;
        /// <summary>
        /// Holds either the whole rendered HTML-type form or only the trailing literal of a dynamic
        /// form, depending on the form's type.
        /// </summary>
        protected System.Web.UI.WebControls.PlaceHolder DynamicFormPlaceHolder;
        protected System.Web.UI.WebControls.LinkButton ViewCartLinkButton;
        /// <summary>
        /// Its ValidationGroup is handed to the form renderer in Page_Init, so changing the group
        /// here also changes the group the checkout form is rendered with.
        /// </summary>
        protected System.Web.UI.WebControls.LinkButton ReviewOrderLinkButton;
        protected System.Web.UI.WebControls.Panel PlaceOrderPanel;
        protected System.Web.UI.WebControls.Label ReviewOrderSectionLabel;
        protected System.Web.UI.UpdatePanel UpdatePanel2;
        protected System.Web.UI.WebControls.GridView SalesOrderDetailGridView;
        protected System.Web.UI.WebControls.Literal CheckoutDynamicFormResultLiteral;
        protected DotNetNuke.UI.UserControls.LabelControl TotalSalesOrderDetailDiscountLabelControl;
        protected System.Web.UI.WebControls.Label TotalSalesOrderDetailDiscountLabel;
        protected DotNetNuke.UI.UserControls.LabelControl SubTotalLabelControl;
        protected System.Web.UI.WebControls.Label SubTotalLabel;
        protected DotNetNuke.UI.UserControls.LabelControl ShippingLabelControl;
        protected System.Web.UI.WebControls.Label ShippingLabel;
        protected DotNetNuke.UI.UserControls.LabelControl HandlingLabelControl;
        protected System.Web.UI.WebControls.Label HandlingLabel;
        protected DotNetNuke.UI.UserControls.LabelControl TaxesLabelControl;
        protected System.Web.UI.WebControls.Label TaxesLabel;
        protected DotNetNuke.UI.UserControls.LabelControl TotalLabelControl;
        protected System.Web.UI.WebControls.Label TotalLabel;
        protected DotNetNuke.UI.UserControls.LabelControl TotalPaymentLabelControl;
        protected System.Web.UI.WebControls.Label TotalPaymentLabel;
        protected DotNetNuke.UI.UserControls.LabelControl BalanceDueLabelControl;
        protected System.Web.UI.WebControls.Label BalanceDueLabel;
        protected System.Web.UI.WebControls.Panel TotalDiscountPanel;
        protected DotNetNuke.UI.UserControls.LabelControl TotalDiscountLabelControl;
        protected System.Web.UI.WebControls.Label TotalDiscountLabel;
        protected System.Web.UI.WebControls.Panel RewardsPointQualifiedPanel;
        protected DotNetNuke.UI.UserControls.LabelControl RewardsPointQualifiedLabelControl;
        protected System.Web.UI.WebControls.Label RewardsPointQualifiedLabel;
        protected System.Web.UI.WebControls.Label PaymentSectionLabel;
        protected System.Web.UI.WebControls.Panel SalesOrderMethodsPanel;
        protected DotNetNuke.UI.UserControls.LabelControl SalesOrderMethodsLabelControl;
        protected System.Web.UI.WebControls.RadioButtonList SalesOrderMethodsRadioButtonList;
        protected System.Web.UI.WebControls.Panel PurchaseOrderPanel;
        protected DotNetNuke.UI.UserControls.LabelControl PurchaseOrderNumberLabelControl;
        protected System.Web.UI.WebControls.TextBox PurchaseOrderNumberTextBox;
        protected System.Web.UI.WebControls.Panel PaymentMethodsPanel;
        protected System.Web.UI.WebControls.Panel RewardsPointPanel;
        protected DotNetNuke.UI.UserControls.LabelControl AvailableRewardsPointsLabelControl;
        protected System.Web.UI.WebControls.Label AvailableRewardsPointsLabel;
        protected DotNetNuke.UI.UserControls.LabelControl RedeemRewardsPointLabelControl;
        protected DotNetNuke.Web.UI.WebControls.DnnNumericTextBox RedeemRewardsPointDnnNumericTextBox;
        protected System.Web.UI.WebControls.LinkButton AddRewardsPointLinkButton;
        protected System.Web.UI.WebControls.DataList RewardsPointDataList;
        protected System.Web.UI.WebControls.Panel VoucherPanel;
        protected DotNetNuke.UI.UserControls.LabelControl VoucherLabelControl;
        protected System.Web.UI.WebControls.TextBox VoucherCodeTextBox;
        protected System.Web.UI.WebControls.LinkButton AddVoucherLinkButton;
        protected System.Web.UI.WebControls.DataList VoucherDataList;
        protected DotNetNuke.UI.UserControls.LabelControl PaymentMethodLabelControl;
        protected System.Web.UI.WebControls.RadioButtonList PaymentMethodRadioButtonList;
        protected System.Web.UI.WebControls.Panel CreditCardPanel;
        protected DotNetNuke.UI.UserControls.LabelControl CreditCardNumberLabelControl;
        protected System.Web.UI.WebControls.RequiredFieldValidator CreditCardNumberRequiredFieldValidator;
        protected System.Web.UI.WebControls.RegularExpressionValidator CreditCardRegularExpressionValidator;
        protected System.Web.UI.WebControls.TextBox CreditCardNumberTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl CreditCardExpiryLabelControl;
        protected System.Web.UI.WebControls.DropDownList ExpirationMonthDropDownList;
        protected System.Web.UI.WebControls.DropDownList ExpirationYearDropDownList;
        protected DotNetNuke.UI.UserControls.LabelControl CreditCardVerificationNumberLabelControl;
        protected System.Web.UI.WebControls.RequiredFieldValidator CreditCardVerificationNumberRequiredFieldValidator;
        protected System.Web.UI.WebControls.RegularExpressionValidator CreditCardVerificationNumberRegularExpressionValidator;
        protected System.Web.UI.WebControls.TextBox CreditCardVerificationNumberTextBox;
        protected System.Web.UI.WebControls.Panel MolliePanel;
        protected DotNetNuke.UI.UserControls.LabelControl InstitutionNumberLabelControl;
        protected System.Web.UI.WebControls.DropDownList InstitutionNumberDropDownList;
        protected System.Web.UI.WebControls.LinkButton ViewBillingLinkButton;
        protected System.Web.UI.WebControls.LinkButton PlaceOrderLinkButton;

        /// <summary>
        /// Runs at page initialization, ahead of view state loading on postbacks. Controls added
        /// here exist early enough for ASP.NET to restore their posted state and raise their
        /// events. The cart is read first, and only then is the form rendered and placed.
        /// </summary>
        protected void Page_Init(object sender, EventArgs e)
        {
            // Initialize
            this.salesOrder = CartController.Instance.GetSalesOrderFromCart(this.PortalId);
            // The cart's user is read separately from the sales order, through its own
            // CartController call with the same portal id.
            this.user = CartController.Instance.GetUserFromCart(this.PortalId);
            // Session-held payments for the portal. They come from a different CartController
            // source than the order and user, which are read from the cart.
            this.salesPayments = CartController.Instance.GetSalesPaymentsFromSession(this.PortalId);

            #region Custom Elements

            // Render the dynamic form custom element (if any)
            this.dynamicFormCode = new Code(Configuration.CheckoutDynamicFormCode);
            // Renders the configured form against this page, using the review button's validation
            // group. A null result skips all placement below, leaving both the placeholder and the
            // list view untouched.
            this.dynamicFormControl = this.dynamicFormCode.RenderWebControl(this.Page, this.ReviewOrderLinkButton.ValidationGroup);
            // Both placement branches below depend on a rendered control. Nothing is added to the
            // page when the code rendered no control.
            if (this.dynamicFormControl != null)
            {
                // HTML-type forms need no row mapping. The entire rendered control is placed as
                // is, and Page_Init ends, so the list view is never bound in this case.
                if (this.dynamicFormCode.Type == CodeType.Html)
                {
                    // Add the dynamic form control to page
                    this.DynamicFormPlaceHolder.Controls.Add(this.dynamicFormControl);
                    // Ends Page_Init after placing the HTML form, so the dynamic-form branch is
                    // never evaluated for this type.
                    return;
                }

                // The dynamic-form path needs three things: the type is DynamicForm, there is at
                // least one child, and the first child's exact runtime type is HtmlTable. The
                // exact type comparison means a subclass of HtmlTable would not match. Any other
                // shape falls through, and nothing is added to the page.
                if (this.dynamicFormCode.Type == CodeType.DynamicForm && this.dynamicFormControl.Controls.Count > 0 && this.dynamicFormControl.Controls[0].GetType() == typeof(HtmlTable))
                {
                    // Build one data row per table row of the form
                    DataTable dummySource = new DataTable();
                    // The cast is safe here because the condition above checked the exact type of
                    // this child.
                    var table = (HtmlTable)this.dynamicFormControl.Controls[0];
                    // The loop only counts rows. Example: a form table with 4 rows adds 4 blank
                    // DataRows, so the bound list view creates 4 items; an empty table yields an
                    // empty data source.
                    for (int i = 0; i < table.Rows.Count; i++)
                    {
                        // NewRow only creates a row matching the table's (column-less) schema. The
                        // row counts toward the bound data only after Rows.Add. The table has no
                        // columns, so each row holds no values.
                        var dataRow = dummySource.NewRow();
                        dummySource.Rows.Add(dataRow);
                    }

                    // The blank table is the list view's only data source here. Item contents
                    // therefore cannot come from the data rows, only from the item count.
                    this.DynamicFormListView.DataSource = dummySource;
                    // Binding happens inside Page_Init on every request, including postbacks, so
                    // the list view's items are rebuilt from the current form each time.
                    this.DynamicFormListView.DataBind();

                    // Add the trailing literal of the dynamic form
                    if (this.dynamicFormControl.Controls.Count > 1 && this.dynamicFormControl.Controls[1].GetType() == typeof(LiteralControl))
                    {
                        // Adding the literal to the placeholder moves it out of
                        // dynamicFormControl's Controls, as ASP.NET control collections allow one
                        // parent per control. After this line the rendered form has one child
                        // fewer. The HtmlTable itself is not added to the page here.
                        this.DynamicFormPlaceHolder.Controls.Add(this.dynamicFormControl.Controls[1]);
                    }
                }
            }

            #endregion
        }
    }
}
