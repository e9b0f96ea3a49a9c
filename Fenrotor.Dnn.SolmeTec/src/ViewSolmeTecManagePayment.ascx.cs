/*
 * Lets a signed-in user manage their saved payment methods inside a DotNetNuke module, with one
 * control switching between a grid of saved records and a details form. Page_Load chooses the view
 * from the UserPaymentID query value: a missing value shows the grid, 0 shows an empty form, and
 * any other number loads that record after an ownership check. Saving copies the form into a
 * UserPayment through PopulateUserPaymentFields, which validates the address first, may exchange
 * card data for gateway tokens, and then inserts or updates. On update it can also retry open
 * recurring orders. It then redirects with a success cookie that the next Page_Load shows once and
 * expires. The AuthorizeNetCIM link buttons work against gateway-held profiles listed by
 * PopulatePaymentProfileList.
 */
using Fenrotor.Web.UI.WebUserControls.Dnn;
namespace Fenrotor.Dnn.SolmeTec
{
    using DotNetNuke.Common;
    using DotNetNuke.Common.Lists;
    using DotNetNuke.Entities.Modules;
    using DotNetNuke.Entities.Modules.Actions;
    using DotNetNuke.Entities.Users;
    using DotNetNuke.Services.Exceptions;
    using DotNetNuke.Services.Localization;
    using DotNetNuke.Services.Mail;
    using DotNetNuke.UI.Skins;
    using DotNetNuke.UI.Skins.Controls;
    using Fenrotor.Business.Fenrotor.SolmeTec;
    using static Fenrotor.Business.Fenrotor.SolmeTec.Global;
    using Fenrotor.Gateway;
    using Fenrotor.Globalization;
    using Fenrotor.Globalization.Validation;
    using Fenrotor.Security.Cryptography;
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Data;
    using System.Linq;
    using System.Transactions;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    /// <summary>
    /// Module control that also implements IActionable, so the host asks it for menu actions
    /// through ModuleActions. All state between requests lives in the query string, view state and
    /// the one success cookie; the two controller fields are rebuilt each time Web Forms creates
    /// the control for a request.
    /// </summary>
    public class ViewSolmeTecManagePayment : StorefrontPortalModuleBase, IActionable
    {
        /// <summary>
        /// Used for DotNetNuke list lookups, namely the "Country" list and "Region" lists keyed by
        /// country, which give localized names that override the built-in Country and Subdivision
        /// names when an entry exists.
        /// </summary>
        private ListController listController = new ListController();
        /// <summary>
        /// Shared by the grid, the details form, the save path and row deletion for reading,
        /// inserting, updating and deleting UserPayment rows. The gateway operations go through
        /// UserPaymentController.Instance rather than this field.
        /// </summary>
        private UserPaymentController userPaymentController = new UserPaymentController();

        /// <summary>
        /// Receives every success, warning and error message the control shows. Messages are added
        /// as child controls, so several can stack up in one response, for example an address
        /// warning followed by a credit card error.
        /// </summary>
        protected PlaceHolder MessagePlaceHolder;
        /// <summary>
        /// Holds ListView and DetailsView. Only one is active at a time, and Page_Load sets it on
        /// first load only; postbacks keep the active view through view state.
        /// </summary>
        protected MultiView ContentMultiView;
        protected View ListView;
        protected GridView UserPaymentGridView;
        protected HyperLink AddHyperLink;
        protected View DetailsView;
        protected Label GeneralDetailsViewTabLabel;
        protected Panel GeneralDetailsViewPanel;
        protected DotNetNuke.UI.UserControls.LabelControl PaymentMethodLabelControl;
        protected DropDownList PaymentMethodDropDownList;
        protected Panel CreditCardPanel;
        protected DotNetNuke.UI.UserControls.LabelControl CreditCardNumberLabelControl;
        protected RequiredFieldValidator CreditCardNumberRequiredFieldValidator;
        protected RegularExpressionValidator CreditCardNumberRegularExpressionValidator;
        protected TextBox CreditCardNumberTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl CreditCardExpiryLabelControl;
        protected RequiredFieldValidator CreditCardExpiryYearRequiredFieldValidator;
        protected RegularExpressionValidator CreditCardExpiryYearRegularExpressionValidator;
        protected DropDownList CreditCardExpiryMonthDropDownList;
        protected TextBox CreditCardExpiryYearTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl CreditCardVerificationNumberLabelControl;
        protected TextBox CreditCardVerificationNumberTextBox;
        /// <summary>
        /// Shown for a credit card record that already holds gateway tokens. It displays the
        /// decrypted profile and payment numbers in place of the raw card fields.
        /// </summary>
        protected Panel TokenPanel;
        protected DotNetNuke.UI.UserControls.LabelControl ProfileNumberLabelControl;
        protected Label ProfileNumberLabel;
        protected DotNetNuke.UI.UserControls.LabelControl PaymentNumberLabelControl;
        protected Label PaymentNumberLabel;
        /// <summary>
        /// Panel for the AuthorizeNetCIM method. Its radio list items use
        /// "profileNumber|paymentNumber" as their value, and the create, edit, delete and update
        /// link buttons act on that selection.
        /// </summary>
        protected Panel PaymentProfilePanel;
        protected DotNetNuke.UI.UserControls.LabelControl PaymentProfileLabelControl;
        protected RequiredFieldValidator PaymentProfileRequiredFieldValidator;
        protected RadioButtonList PaymentProfileRadioButtonList;
        protected LinkButton CreatePaymentLinkButton;
        protected LinkButton EditPaymentLinkButton;
        protected LinkButton DeletePaymentLinkButton;
        protected LinkButton UpdatePaymentLinkButton;
        protected Panel MolliePanel;
        protected DotNetNuke.UI.UserControls.LabelControl InstitutionNumberLabelControl;
        protected RequiredFieldValidator InstitutionNumberRequiredFieldValidator;
        protected TextBox InstitutionNumberTextBox;
        protected Panel VoucherPanel;
        protected DotNetNuke.UI.UserControls.LabelControl VoucherCodeLabelControl;
        protected RequiredFieldValidator VoucherCodeRequiredFieldValidator;
        protected TextBox VoucherCodeTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl UserAddressLabelControl;
        /// <summary>
        /// Address book picker. Page_Load fills it from the current user's addresses, and its
        /// SelectedIndexChanged handler is attached in code on every request rather than in markup.
        /// </summary>
        protected UserAddressDropDownListControl UserAddressDropDownListControl;
        protected DotNetNuke.UI.UserControls.LabelControl FirstNameLabelControl;
        protected RequiredFieldValidator FirstNameRequiredFieldValidator;
        protected TextBox FirstNameTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl LastNameLabelControl;
        protected RequiredFieldValidator LastNameRequiredFieldValidator;
        protected TextBox LastNameTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl CompanyLabelControl;
        protected TextBox CompanyTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl CountryLabelControl;
        protected RequiredFieldValidator CountryRequiredFieldValidator;
        protected DropDownList CountryDropDownList;
        protected DotNetNuke.UI.UserControls.LabelControl StreetLabelControl;
        protected RequiredFieldValidator StreetRequiredFieldValidator;
        protected RegularExpressionValidator StreetRegularExpressionValidator;
        protected TextBox StreetTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl CityLabelControl;
        protected RequiredFieldValidator CityRequiredFieldValidator;
        protected TextBox CityTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl SubdivisionLabelControl;
        protected DropDownList SubdivisionDropDownList;
        protected DotNetNuke.UI.UserControls.LabelControl PostalCodeLabelControl;
        protected RequiredFieldValidator PostalCodeRequiredFieldValidator;
        protected TextBox PostalCodeTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl PhoneLabelControl;
        protected RequiredFieldValidator PhoneRequiredFieldValidator;
        protected TextBox PhoneTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl EmailLabelControl;
        protected RegularExpressionValidator EmailRegularExpressionValidator;
        protected TextBox EmailTextBox;
        protected LinkButton SaveLinkButton;
        protected Fenrotor.Web.UI.WebUserControls.Dnn.BackControl BackControl;

        /// <summary>
        /// Runs on every request. It registers client script, localizes the grid, and on first load
        /// only picks between list and details mode. It hides the whole module for anonymous
        /// visitors but still runs the rest of its steps.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Loads the shared address script by key. ASP.NET registers each type and key pair
            // once per page, so a second control on the page using the same key does not add the
            // include twice.
            ScriptManager.RegisterClientScriptInclude(this.Page, this.Page.GetType(), "Fenrotor.Dnn.SolmeTec.AddressDropDownList", this.ResolveUrl("~/DesktopModules/SolmeTec/Components/DesktopModules/Common/Scripts/AddressDropDownList.js"));
            // Exposes the runtime client IDs of the address controls and the current culture name
            // as global script variables for the included address script. Client IDs depend on
            // naming containers, so they can only be worked out on the server at render time.
            ScriptManager.RegisterClientScriptBlock(this.Page, this.Page.GetType(), "Fenrotor.Dnn.SolmeTec.ViewSolmeTecManagePayment", "var cityTextBoxId = '" + this.CityTextBox.ClientID + "'; var countryDropDownListId = '" + this.CountryDropDownList.ClientID + "'; var cultureName = '" + System.Threading.Thread.CurrentThread.CurrentCulture.Name + "'; var postalCodeTextBoxId = '" + this.PostalCodeTextBox.ClientID + "'; var postalCodeTextBoxRequiredFieldValidatorId = '" + this.PostalCodeRequiredFieldValidator.ClientID + "'; var streetTextBoxId = '" + this.StreetTextBox.ClientID + "'; var subdivisionDropDownListId = '" + this.SubdivisionDropDownList.ClientID + "';", true);

            // localize grid control strings.
            DotNetNuke.Services.Localization.Localization.LocalizeGridView(ref this.UserPaymentGridView, this.LocalResourceFile);
            // Setup happens on the first request only. On postbacks the controls restore their
            // items, text and visibility from view state, and event handlers make any changes.
            if (!this.IsPostBack)
            {
                // get message.
                if (this.Request.Cookies[Global.CookieKeys.MessageSuccess] != null)
                {
                    // The cookie is set by SaveLinkButton_Click just before it redirects. Its
                    // value is already localized, so it is shown as is.
                    this.MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, this.Request.Cookies[Global.CookieKeys.MessageSuccess].Value, ModuleMessage.ModuleMessageType.GreenSuccess));
                    // Sending the same cookie name back with a past expiry makes the browser drop
                    // it. Without this the success message would show again on every refresh.
                    this.Response.SetCookie(new HttpCookie(Global.CookieKeys.MessageSuccess)
                    {
                        Expires = DateTime.UtcNow.AddDays(-1.0)
                    });
                }

                // hide module if visitor is not authenticated.
                this.Visible = this.Request.IsAuthenticated;

                // populate payment methods.
                if (this.UserPaymentID != null)
                {
                    // Any UserPaymentID value, including 0, opens the details form. The method
                    // list and the address picker are filled before the record-specific branches
                    // read from them.
                    this.ContentMultiView.SetActiveView(this.DetailsView);
                    this.PopulatePaymentMethodList();
                    // Fills the address picker with the current user's stored addresses so one can
                    // be copied into the form.
                    this.UserAddressDropDownListControl.Populate(this.UserId);

                    // if user payment identifier was not specified by user, show a new user payment.
                    if (this.UserPaymentID == 0)
                    {
                        // clear controls and populate controls with default values.
                        this.ClearFields();

                        // enable payment method drop down list.
                        this.PaymentMethodDropDownList.Enabled = true;

                        // populate payment profiles.
                        if (this.PaymentMethodDropDownList.Items.Count > 0)
                        {
                            // populate fields related to payment method.
                            this.CreditCardPanel.Visible = false;
                            // Hide every method panel, then show only the one that matches the
                            // preselected method. ClearFields cleared the selection, and a
                            // DropDownList then reports its first remaining item as selected, so
                            // the first active method decides the panel. For example, if credit
                            // card was removed and the first item left has no branch below, no
                            // method panel is shown.
                            this.TokenPanel.Visible = false;
                            this.PaymentProfilePanel.Visible = false;
                            this.MolliePanel.Visible = false;
                            this.VoucherPanel.Visible = false;
                            // The list values are the numeric PaymentMethodType values as text, so
                            // each branch compares against the enum cast to int and then turned
                            // into a string.
                            if (this.PaymentMethodDropDownList.SelectedValue == ((int)PaymentMethodType.CreditCard).ToString())
                            {
                                this.CreditCardPanel.Visible = true;
                            }
                            else if (this.PaymentMethodDropDownList.SelectedValue == ((int)PaymentMethodType.AuthorizeNetCIM).ToString())
                            {
                                // AuthorizeNetCIM keeps cards at the gateway, so the panel lists
                                // the user's existing gateway profiles instead of showing card
                                // fields.
                                this.PaymentProfilePanel.Visible = true;
                                this.PopulatePaymentProfileList();
                            }
                            else if (this.PaymentMethodDropDownList.SelectedValue == ((int)PaymentMethodType.Mollie).ToString())
                            {
                                this.MolliePanel.Visible = true;
                            }
                            else if (this.PaymentMethodDropDownList.SelectedValue == ((int)PaymentMethodType.VirtualCardServicesPay).ToString())
                            {
                                // VirtualCardServicesPay takes raw card details on entry, so it
                                // reuses the credit card panel.
                                this.CreditCardPanel.Visible = true;
                            }
                            else if (this.PaymentMethodDropDownList.SelectedValue == ((int)PaymentMethodType.Voucher).ToString())
                            {
                                this.VoucherPanel.Visible = true;
                            }
                        }
                    }
                    else
                    {
                        // get user payment.
                        UserPayment UserPayment = this.userPaymentController.GetUserPayment((int)this.UserPaymentID);

                        // Ownership check: a record that is missing, belongs to another portal, or
                        // belongs to another user is never shown. The early return also skips the
                        // address picker handler registration at the end of Page_Load.
                        if (UserPayment == null || UserPayment.PortalID != this.PortalId || UserPayment.UserID != this.UserId)
                        {
                            this.ContentMultiView.Visible = false;
                            this.MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, DotNetNuke.Services.Localization.Localization.GetString(Global.LocalizedStrings.Message_InvalidRequest, Global.FilePaths.LocalSharedResourceFile), ModuleMessage.ModuleMessageType.RedError));
                            return;
                        }

                        // populate controls with stored values.
                        this.PopulateFields(this.UserPaymentID.Value);
                    }
                }
                else
                {
                    // No UserPaymentID in the query string means list mode. The grid shows only
                    // the user's records, and the Add link opens the form with UserPaymentID=0.
                    this.ContentMultiView.SetActiveView(this.ListView);

                    // populate grid view.
                    this.PopulateGridView();

                    // populate "Add" hyperlink.
                    this.AddHyperLink.NavigateUrl = Global.RouteUrl(new NameValueCollection()
                    {
                        {
                            Global.QueryStringKeys.UserPaymentID,
                            "0"
                        },
                        {
                            Global.QueryStringKeys.ReturnUrl,
                            this.Request.RawUrl
                        }
                    });
                }
            }
            else
            {
                // Only postbacks re-localize the method list items here. The first-load path
                // leaves the list texts as they came from the markup.
                Util.LocalizeListControl(this.PaymentMethodDropDownList, this.LocalResourceFile);
            }

            // register event handlers.
            UserAddressDropDownListControl.SelectedIndexChanged += new System.EventHandler(this.UserAddressDropDownListControl_SelectedIndexChanged);
        }

        /// <summary>
        /// Read fresh from the query string on every access. An absent or empty value gives null,
        /// "0" means a new record, and text that is not a whole number such as "abc" makes
        /// int.Parse throw a FormatException.
        /// </summary>
        public int? UserPaymentID
        {
            get
            {
                if (string.IsNullOrEmpty(this.Request.QueryString[Global.QueryStringKeys.UserPaymentID]))
                {
                    return null;
                }
                return int.Parse(this.Request.QueryString[Global.QueryStringKeys.UserPaymentID]);
            }
        }

        /// <summary>
        /// Returns a new, empty collection each time, so the module adds no entries to the
        /// DotNetNuke action menu.
        /// </summary>
        public ModuleActionCollection ModuleActions
        {
            get
            {
                ModuleActionCollection actions = new ModuleActionCollection();
                return actions;
            }
        }

        /// <summary>
        /// Starts from the items declared in markup and removes each method whose configuration
        /// flag is off. It never adds items, so the offered methods are the markup items minus the
        /// inactive ones, in markup order. It must run before any code reads SelectedValue, because
        /// the first surviving item becomes the default choice.
        /// </summary>
        private void PopulatePaymentMethodList()
        {
            // remove inactive payment methods.
            if (!Configuration.PaymentMethodsAuthorizeNetCIMActive)
            {
                this.PaymentMethodDropDownList.Items.Remove(this.PaymentMethodDropDownList.Items.FindByValue(((int)PaymentMethodType.AuthorizeNetCIM).ToString()));
            }
            if (!Configuration.PaymentMethodsAuthorizeNetSIMActive)
            {
                this.PaymentMethodDropDownList.Items.Remove(this.PaymentMethodDropDownList.Items.FindByValue(((int)PaymentMethodType.AuthorizeNetSIM).ToString()));
            }
            if (!Configuration.PaymentMethodsCashActive)
            {
                this.PaymentMethodDropDownList.Items.Remove(this.PaymentMethodDropDownList.Items.FindByValue(((int)PaymentMethodType.Cash).ToString()));
            }
            if (!Configuration.PaymentMethodsCheckActive)
            {
                this.PaymentMethodDropDownList.Items.Remove(this.PaymentMethodDropDownList.Items.FindByValue(((int)PaymentMethodType.Check).ToString()));
            }
            if (!Configuration.PaymentMethodsCreditCardActive)
            {
                this.PaymentMethodDropDownList.Items.Remove(this.PaymentMethodDropDownList.Items.FindByValue(((int)PaymentMethodType.CreditCard).ToString()));
            }
            if (!Configuration.PaymentMethodsDotpayActive)
            {
                this.PaymentMethodDropDownList.Items.Remove(this.PaymentMethodDropDownList.Items.FindByValue(((int)PaymentMethodType.Dotpay).ToString()));
            }
            if (!Configuration.PaymentMethodsMasterCardIGSHostedActive)
            {
                this.PaymentMethodDropDownList.Items.Remove(this.PaymentMethodDropDownList.Items.FindByValue(((int)PaymentMethodType.MasterCardIGSHosted).ToString()));
            }
            if (!Configuration.PaymentMethodsMollieActive)
            {
                this.PaymentMethodDropDownList.Items.Remove(this.PaymentMethodDropDownList.Items.FindByValue(((int)PaymentMethodType.Mollie).ToString()));
            }
            if (!Configuration.PaymentMethodsMoneyOrderActive)
            {
                this.PaymentMethodDropDownList.Items.Remove(this.PaymentMethodDropDownList.Items.FindByValue(((int)PaymentMethodType.MoneyOrder).ToString()));
            }
            if (!Configuration.PaymentMethodsNoneActive)
            {
                this.PaymentMethodDropDownList.Items.Remove(this.PaymentMethodDropDownList.Items.FindByValue(((int)PaymentMethodType.None).ToString()));
            }
            if (!Configuration.PaymentMethodsPayFastActive)
            {
                this.PaymentMethodDropDownList.Items.Remove(this.PaymentMethodDropDownList.Items.FindByValue(((int)PaymentMethodType.PayFast).ToString()));
            }
            if (!Configuration.PaymentMethodsPayPalActive)
            {
                this.PaymentMethodDropDownList.Items.Remove(this.PaymentMethodDropDownList.Items.FindByValue(((int)PaymentMethodType.PayPal).ToString()));
            }
            if (!Configuration.PaymentMethodsPaystation3PartyActive)
            {
                this.PaymentMethodDropDownList.Items.Remove(this.PaymentMethodDropDownList.Items.FindByValue(((int)PaymentMethodType.Paystation3Party).ToString()));
            }
            if (!Configuration.PaymentMethodsPayUBusinessActive)
            {
                this.PaymentMethodDropDownList.Items.Remove(this.PaymentMethodDropDownList.Items.FindByValue(((int)PaymentMethodType.PayUBusiness).ToString()));
            }
            if (!Configuration.PaymentMethodsSagePayFormActive)
            {
                this.PaymentMethodDropDownList.Items.Remove(this.PaymentMethodDropDownList.Items.FindByValue(((int)PaymentMethodType.SagePayForm).ToString()));
            }
            if (!Configuration.PaymentMethodsSuomenVerkkomaksutActive)
            {
                this.PaymentMethodDropDownList.Items.Remove(this.PaymentMethodDropDownList.Items.FindByValue(((int)PaymentMethodType.SuomenVerkkomaksut).ToString()));
            }
            if (!Configuration.PaymentMethodsTowahActive)
            {
                this.PaymentMethodDropDownList.Items.Remove(this.PaymentMethodDropDownList.Items.FindByValue(((int)PaymentMethodType.Towah).ToString()));
            }
            if (!Configuration.PaymentMethodsVirtualCardServicesPayActive)
            {
                this.PaymentMethodDropDownList.Items.Remove(this.PaymentMethodDropDownList.Items.FindByValue(((int)PaymentMethodType.VirtualCardServicesPay).ToString()));
            }
            if (!Configuration.PaymentMethodsVoucherActive)
            {
                this.PaymentMethodDropDownList.Items.Remove(this.PaymentMethodDropDownList.Items.FindByValue(((int)PaymentMethodType.Voucher).ToString()));
            }
            if (!Configuration.PaymentMethodsWireTransferActive)
            {
                this.PaymentMethodDropDownList.Items.Remove(this.PaymentMethodDropDownList.Items.FindByValue(((int)PaymentMethodType.WireTransfer).ToString()));
            }
        }

        /// <summary>
        /// Rebuilds the grid data from scratch on each call. It is called on first load and again
        /// after a row is deleted. Each row holds a display label, a one-line address, and the id
        /// that RowDataBound and RowDeleting read back.
        /// </summary>
        private void PopulateGridView()
        {
            // get user payments allowed to be deleted.
            IEnumerable<UserPayment> userPaymentsAllowedToBeDeleted = this.userPaymentController.GetAllowedUserPaymentsByUser(this.UserId, this.PortalId);

            // create user payment data.
            DataTable userPaymentData = new DataTable();
            // Columns are looked up by the same Global.DataColumnNames constants that the grid
            // markup and event handlers use, so renaming one means changing all of them together.
            userPaymentData.Columns.Add(Global.DataColumnNames.UserPaymentMethod);
            userPaymentData.Columns.Add(Global.DataColumnNames.UserPaymentAddress);
            // Typed as int because UserPaymentGridView_RowDataBound casts the cell value straight
            // to int.
            userPaymentData.Columns.Add(Global.DataColumnNames.UserPaymentID, typeof(int));
            foreach (UserPayment userPayment in userPaymentsAllowedToBeDeleted)
            {
                DataRow userPaymentDataRow = userPaymentData.NewRow();
                // The method label comes from a resource key equal to the method's numeric value
                // as text, read from the payment method type resource file. A hint is then added
                // so several cards of the same type can be told apart.
                userPaymentDataRow[Global.DataColumnNames.UserPaymentMethod] = DotNetNuke.Services.Localization.Localization.GetString(userPayment.PaymentMethod.ToString(), Global.FilePaths.LocalPaymentMethodTypeResourceFile);
                // A credit card with no gateway payment number is still stored as an encrypted raw
                // card and shows its own four-digit CreditCardHint. A tokenized card shows the
                // gateway's PaymentHint.
                if (userPayment.PaymentMethod == (int)PaymentMethodType.CreditCard)
                {
                    if (string.IsNullOrEmpty(userPayment.PaymentNumber))
                    {
                        userPaymentDataRow[Global.DataColumnNames.UserPaymentMethod] = userPaymentDataRow[Global.DataColumnNames.UserPaymentMethod] + " " + userPayment.CreditCardHint;
                    }
                    else
                    {
                        userPaymentDataRow[Global.DataColumnNames.UserPaymentMethod] = userPaymentDataRow[Global.DataColumnNames.UserPaymentMethod] + " " + userPayment.PaymentHint;
                    }
                }
                else if (userPayment.PaymentMethod == (int)PaymentMethodType.AuthorizeNetCIM || userPayment.PaymentMethod == (int)PaymentMethodType.VirtualCardServicesPay)
                {
                    userPaymentDataRow[Global.DataColumnNames.UserPaymentMethod] = userPaymentDataRow[Global.DataColumnNames.UserPaymentMethod] + " " + userPayment.PaymentHint;
                }
                else if (userPayment.PaymentMethod == (int)PaymentMethodType.Voucher)
                {
                    userPaymentDataRow[Global.DataColumnNames.UserPaymentMethod] = userPaymentDataRow[Global.DataColumnNames.UserPaymentMethod] + " " + userPayment.VoucherHint;
                }
                // The address is built piece by piece. For example, street "12 Elm St", city
                // "Riverton", subdivision text "Ontario", country text "Canada" and postal code
                // "K1A 0B1" give "12 Elm St, Riverton, Ontario, Canada, K1A 0B1".
                userPaymentDataRow[Global.DataColumnNames.UserPaymentAddress] = userPayment.Street + ", " + userPayment.City + ", ";
                if (!string.IsNullOrEmpty(userPayment.SubdivisionCode))
                {
                    // Looks up the region in the DotNetNuke list whose parent key is "Country."
                    // plus the country code, matching the stored SubdivisionCode against the entry
                    // Value. When no entry matches, the built-in subdivision name from the ISO
                    // code is used.
                    DotNetNuke.Common.Lists.ListEntryInfo region = this.listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + "." + userPayment.CountryCode).Where(r => r.Value == userPayment.SubdivisionCode).FirstOrDefault();
                    userPaymentDataRow[Global.DataColumnNames.UserPaymentAddress] = userPaymentDataRow[Global.DataColumnNames.UserPaymentAddress] + ((region == null) ? Subdivision.GetSubdivisionByIsoCode(userPayment.SubdivisionCode).Name : region.Text);
                }
                userPaymentDataRow[Global.DataColumnNames.UserPaymentAddress] = userPaymentDataRow[Global.DataColumnNames.UserPaymentAddress] + ", ";
                // The localized country text comes from the DotNetNuke Country list when the code
                // is there, otherwise from the built-in Country data by ISO alpha-2 code.
                ListEntryInfo country = this.listController.GetListEntryInfo(Global.ListNames.Country, userPayment.CountryCode);
                userPaymentDataRow[Global.DataColumnNames.UserPaymentAddress] = userPaymentDataRow[Global.DataColumnNames.UserPaymentAddress] + ((country == null) ? Country.GetCountryByIsoAlpha2Code(userPayment.CountryCode).Name : country.Text);
                userPaymentDataRow[Global.DataColumnNames.UserPaymentAddress] = userPaymentDataRow[Global.DataColumnNames.UserPaymentAddress] + ", " + userPayment.PostalCode;
                userPaymentDataRow[Global.DataColumnNames.UserPaymentID] = userPayment.UserPaymentID;
                userPaymentData.Rows.Add(userPaymentDataRow);
            }
            // Binding a DataTable directly, rather than a data source control, is why RowDeleting
            // must cancel the default delete and do the work itself.
            this.UserPaymentGridView.DataSource = userPaymentData;
            this.UserPaymentGridView.DataBind();
        }

        /// <summary>
        /// Resets the details form to defaults for a new entry. It rebuilds the country and
        /// subdivision lists, picks a starting country, clears every text field, and makes all
        /// method panels visible. Callers then hide the panels that do not apply, and Page_Load
        /// re-enables the method list for new records.
        /// </summary>
        private void ClearFields()
        {
            // payment method.
            this.PaymentMethodDropDownList.Enabled = false;
            // After this the DropDownList reports its first item as selected, and Page_Load's
            // panel choice relies on that.
            this.PaymentMethodDropDownList.SelectedIndex = -1;

            // user address.
            this.UserAddressDropDownListControl.SelectedIndex = -1;

            this.FirstNameTextBox.Text = "";
            this.LastNameTextBox.Text = "";
            this.CompanyTextBox.Text = "";

            // Built-in country names are replaced by their DotNetNuke list text where an entry
            // exists, then sorted by the final name, so the order follows the localized text
            // rather than the ISO data.
            List<Country> countries = Country.GetCountries();

            // apply localization to countries.
            countries.ForEach(c =>
            {
                DotNetNuke.Common.Lists.ListEntryInfo country = this.listController.GetListEntryInfo(Global.ListNames.Country, c.IsoAlpha2Code);
                if (country != null)
                {
                    c.Name = country.Text;
                }
            });

            // sort countries by name.
            countries = countries.OrderBy(c => c.Name).ToList();

            // populate country.
            this.CountryDropDownList.Items.Clear();
            countries.ForEach(c =>
            {
                this.CountryDropDownList.Items.Add(new ListItem(c.Name, c.IsoAlpha2Code));
            });

            // set user country.
            if (this.UserInfo == null || this.UserInfo.Profile == null || string.IsNullOrEmpty(this.UserInfo.Profile.GetCountryCode()))
            {
                // get default country.
                Country defaultCountry = Global.GetDefaultCountry(this.PortalId);
                if (defaultCountry != null && countries.Exists(c => c.IsoAlpha2Code == defaultCountry.IsoAlpha2Code))
                {
                    this.CountryDropDownList.SelectedValue = defaultCountry.IsoAlpha2Code;
                    // Countries without a postal code system do not require a postal code.
                    this.PostalCodeRequiredFieldValidator.Enabled = defaultCountry.HasPostalCodeSystem;
                }
            }
            else
            {
                Country country = Country.GetCountryByIsoAlpha2Code(this.UserInfo.Profile.GetCountryCode());
                if (country != null)
                {
                    this.CountryDropDownList.SelectedValue = country.IsoAlpha2Code;
                    this.PostalCodeRequiredFieldValidator.Enabled = country.HasPostalCodeSystem;
                }
            }

            // populate subdivisions.
            List<Subdivision> subdivisions = Subdivision.GetActiveSubdivisionsByCountryCode(this.CountryDropDownList.SelectedValue);
            // Region entries for the chosen country. If no country was set above, SelectedValue
            // falls back to the first item, which is the alphabetically first country.
            IEnumerable<ListEntryInfo> regionList = this.listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + "." + this.CountryDropDownList.SelectedValue);

            // apply localization to subdivisions.
            subdivisions.ForEach(s =>
            {
                // DotNetNuke region values hold the part of the ISO 3166-2 code after the country
                // prefix, so the first three characters are dropped, for example "CA-ON" becomes
                // "ON". An IsoCode shorter than three characters would make Substring throw.
                ListEntryInfo region = regionList.Where(c => c.Value == s.IsoCode.Substring(3)).FirstOrDefault();
                if (region != null)
                {
                    s.Name = region.Text;
                }
            });

            // sort subdivisions by name.
            subdivisions = subdivisions.OrderBy(s => s.Name).ToList();

            this.SubdivisionDropDownList.Items.Clear();
            // When a subdivision is optional, an empty-valued "not applicable" entry comes first.
            // PopulateUserPaymentFields turns that empty value into a null SubdivisionCode.
            if (!Configuration.GeneralProfileSubdivisionRequired)
            {
                this.SubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(Global.LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), ""));
            }
            subdivisions.ForEach(s =>
            {
                // Item values are the full ISO subdivision code, such as "CA-ON", and that is what
                // gets stored as SubdivisionCode.
                this.SubdivisionDropDownList.Items.Add(new ListItem(s.Name, s.IsoCode));
            });

            // user address.
            this.StreetTextBox.Text = "";
            this.CityTextBox.Text = "";
            this.PostalCodeTextBox.Text = "";
            this.PostalCodeRequiredFieldValidator.Enabled = true;

            // user authentication.
            this.PhoneTextBox.Text = "";
            this.EmailTextBox.Text = "";

            // user payment.
            this.CreditCardPanel.Visible = true;
            this.CreditCardNumberTextBox.Text = "";
            this.CreditCardExpiryMonthDropDownList.SelectedIndex = -1;
            // The expiry year defaults to the current UTC year as four digits rather than being
            // left blank.
            this.CreditCardExpiryYearTextBox.Text = DateTime.UtcNow.Year.ToString();
            this.CreditCardVerificationNumberTextBox.Text = "";
            this.TokenPanel.Visible = true;
            this.ProfileNumberLabel.Text = "";
            this.PaymentNumberLabel.Text = "";

            // user payment profile
            this.PaymentProfilePanel.Visible = true;
            this.PaymentProfileRadioButtonList.Items.Clear();
            this.MolliePanel.Visible = true;
            this.InstitutionNumberTextBox.Text = "";
            this.VoucherPanel.Visible = true;
            this.VoucherCodeTextBox.Text = "";
        }

        /// <summary>
        /// Runs only when the portal has an address validation method for the selected country;
        /// otherwise it does nothing. On approval it copies the first suggested address into the
        /// form. On rejection it lists the candidates and then, depending on severity, throws,
        /// warns, or stays silent for any other severity.
        /// </summary>
        private void ValidateAddress()
        {
            AddressValidationMethodController addressValidationMethodController = new AddressValidationMethodController();
            // There is at most one method per portal and country. A null result means this country
            // is not validated.
            AddressValidationMethod addressValidationMethod = addressValidationMethodController.GetSingleByCountry(this.PortalId, this.CountryDropDownList.SelectedValue);
            if (addressValidationMethod != null)
            {
                ValidationRequest validationRequest = new ValidationRequest();

                validationRequest.Address.City = this.CityTextBox.Text;
                validationRequest.Address.CountryCode = this.CountryDropDownList.SelectedValue;
                validationRequest.Address.PostalCode = this.PostalCodeTextBox.Text;
                validationRequest.Address.Street = this.StreetTextBox.Text;
                validationRequest.Address.SubdivisionCode = this.SubdivisionDropDownList.SelectedValue;

                // The request is built from the raw form values, before any trimming or
                // upper-casing is applied by PopulateUserPaymentFields.
                ValidationResponse validationResponse = addressValidationMethodController.Validate(addressValidationMethod, validationRequest, this.PortalId);
                if (validationResponse.Approved == true)
                {
                    if (validationResponse.Addresses.Count > 0)
                    {
                        // The first suggestion replaces what the user typed, so the corrected
                        // values are the ones PopulateUserPaymentFields copies next.
                        this.CityTextBox.Text = validationResponse.Addresses[0].City;
                        this.PostalCodeTextBox.Text = validationResponse.Addresses[0].PostalCode;
                        this.StreetTextBox.Text = validationResponse.Addresses[0].Street;
                        // Setting SelectedValue to a code that is not in the subdivision list
                        // throws, and the calling save handler shows that as an error.
                        this.SubdivisionDropDownList.SelectedValue = validationResponse.Addresses[0].SubdivisionCode;
                    }
                }
                else
                {
                    // Candidates are joined one per line, each ending in a newline, for example
                    // two candidates give "A\nB\n". The result fills the third placeholder of the
                    // message.
                    string candidateAddresses = "";
                    foreach (var candidateAddress in validationResponse.Addresses)
                    {
                        candidateAddresses = candidateAddresses + candidateAddress.AddressSingleLine + "\n";
                    }

                    if (addressValidationMethod.ValidationSeverity == (int)ValidationSeverityType.Reject)
                    {
                        // The thrown message carries the entered address, the service message and
                        // the candidates. The save handler's outer catch shows it in red, and no
                        // record is written.
                        throw new Exception(string.Format(DotNetNuke.Services.Localization.Localization.GetString(Global.LocalizedStrings.Message_AddressValidationInvalid, Global.FilePaths.LocalSharedResourceFile), validationRequest.Address.AddressSingleLine, validationResponse.Message, candidateAddresses));
                    }
                    else if (addressValidationMethod.ValidationSeverity == (int)ValidationSeverityType.Warn)
                    {
                        // A warning severity shows the same text in yellow and lets the save
                        // continue with the unchanged address.
                        this.MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, string.Format(DotNetNuke.Services.Localization.Localization.GetString(Global.LocalizedStrings.Message_AddressValidationInvalid, Global.FilePaths.LocalSharedResourceFile), validationRequest.Address.AddressSingleLine, validationResponse.Message, candidateAddresses), ModuleMessage.ModuleMessageType.YellowWarning));
                    }
                }
            }
        }

        /// <summary>
        /// Copies the form into the given UserPayment, either a new one or one loaded for update.
        /// Address validation runs first, so a rejected address throws before any field is set, and
        /// an approved correction is what gets copied. Owner, portal and UpdateDate are always
        /// overwritten; CreateDate is left to the caller.
        /// </summary>
        private void PopulateUserPaymentFields(UserPayment userPayment)
        {
            // validate address.
            this.ValidateAddress();

            userPayment.UserID = this.UserId;
            userPayment.PortalID = this.PortalId;
            userPayment.FirstName = this.FirstNameTextBox.Text;
            userPayment.LastName = this.LastNameTextBox.Text;
            userPayment.Company = this.CompanyTextBox.Text;
            userPayment.CountryCode = this.CountryDropDownList.SelectedValue;
            // The empty "not applicable" subdivision item is stored as null rather than an empty
            // string.
            userPayment.SubdivisionCode = (this.SubdivisionDropDownList.SelectedValue == "") ? null : this.SubdivisionDropDownList.SelectedValue;
            userPayment.Street = this.StreetTextBox.Text;
            userPayment.City = this.CityTextBox.Text;
            // Postal codes are normalized, for example " k1a 0b1 " becomes "K1A 0B1".
            userPayment.PostalCode = this.PostalCodeTextBox.Text.Trim().ToUpper();
            userPayment.Phone = this.PhoneTextBox.Text;
            userPayment.Email = this.EmailTextBox.Text;

            // get form fields.
            userPayment.PaymentMethod = int.Parse(this.PaymentMethodDropDownList.SelectedValue);
            if (userPayment.PaymentMethod == (int)PaymentMethodType.CreditCard)
            {
                // Card number, month and year are encrypted with the configured key. The hint
                // keeps the last four digits by removing the rest, for example "4111111111111111"
                // gives "1111". A number shorter than four characters makes the removal count
                // negative, and Remove throws.
                userPayment.CreditCardNumber = SymmetricStringCrypt.Encrypt(this.CreditCardNumberTextBox.Text, Configuration.DecryptedSecurityEncryptionKey);
                userPayment.CreditCardHint = this.CreditCardNumberTextBox.Text.Remove(0, this.CreditCardNumberTextBox.Text.Length - 4);
                userPayment.CreditCardExpiryMonth = SymmetricStringCrypt.Encrypt(this.CreditCardExpiryMonthDropDownList.SelectedValue, Configuration.DecryptedSecurityEncryptionKey);
                userPayment.CreditCardExpiryYear = SymmetricStringCrypt.Encrypt(this.CreditCardExpiryYearTextBox.Text, Configuration.DecryptedSecurityEncryptionKey);
                // The verification number is stored encrypted only when configuration allows it;
                // otherwise it is forced to null.
                if (Configuration.SecurityStoreCreditCardVerification == true)
                {
                    userPayment.CreditCardCvv = SymmetricStringCrypt.Encrypt(this.CreditCardVerificationNumberTextBox.Text, Configuration.DecryptedSecurityEncryptionKey);
                }
                else
                {
                    userPayment.CreditCardCvv = null;
                }
            }
            else if (userPayment.PaymentMethod == (int)PaymentMethodType.AuthorizeNetCIM)
            {
                // The selected radio value has the form "profileNumber|paymentNumber". Index 0 is
                // the profile and index 1 is the payment, and each is encrypted separately. The
                // radio text becomes the display hint, and with nothing selected the token fields
                // keep their old values.
                if (this.PaymentProfileRadioButtonList.SelectedValue != "")
                {
                    string[] paymentProfileValue = this.PaymentProfileRadioButtonList.SelectedValue.Split('|');
                    userPayment.ProfileNumber = SymmetricStringCrypt.Encrypt(paymentProfileValue[0], Configuration.DecryptedSecurityEncryptionKey);
                    userPayment.PaymentNumber = SymmetricStringCrypt.Encrypt(paymentProfileValue[1], Configuration.DecryptedSecurityEncryptionKey);
                    userPayment.PaymentHint = this.PaymentProfileRadioButtonList.SelectedItem.Text;
                }
            }
            else if (userPayment.PaymentMethod == (int)PaymentMethodType.Mollie)
            {
                userPayment.InstitutionNumber = this.InstitutionNumberTextBox.Text;
            }
            else if (userPayment.PaymentMethod == (int)PaymentMethodType.VirtualCardServicesPay)
            {
                // For this method the last-four hint goes into PaymentHint rather than
                // CreditCardHint. The save handler later clears the raw fields once the gateway
                // accepts the card.
                userPayment.CreditCardCvv = SymmetricStringCrypt.Encrypt(this.CreditCardVerificationNumberTextBox.Text, Configuration.DecryptedSecurityEncryptionKey);
                userPayment.CreditCardNumber = SymmetricStringCrypt.Encrypt(this.CreditCardNumberTextBox.Text, Configuration.DecryptedSecurityEncryptionKey);
                userPayment.CreditCardExpiryMonth = SymmetricStringCrypt.Encrypt(this.CreditCardExpiryMonthDropDownList.SelectedValue, Configuration.DecryptedSecurityEncryptionKey);
                userPayment.CreditCardExpiryYear = SymmetricStringCrypt.Encrypt(this.CreditCardExpiryYearTextBox.Text, Configuration.DecryptedSecurityEncryptionKey);
                userPayment.PaymentHint = this.CreditCardNumberTextBox.Text.Remove(0, this.CreditCardNumberTextBox.Text.Length - 4);
            }
            else if (userPayment.PaymentMethod == (int)PaymentMethodType.Voucher)
            {
                // The voucher code is normalized before encryption, for example "ab12 cd34"
                // becomes "AB12CD34". It uses StringCrypt rather than SymmetricStringCrypt, and
                // PopulateFields decrypts it with the same class. The hint is the last four
                // characters ("CD34"), and a code of four or fewer characters is kept whole.
                string voucherCode = this.VoucherCodeTextBox.Text.Replace(" ", "").ToUpper();
                string voucherCodeSecure = StringCrypt.Encrypt(voucherCode, Configuration.DecryptedSecurityEncryptionKey);
                userPayment.VoucherCode = voucherCodeSecure;
                userPayment.VoucherHint = (voucherCode.Length > 4) ? voucherCode.Substring(voucherCode.Length - 4) : voucherCode;
            }
            userPayment.UpdateDate = DateTime.UtcNow;
        }

        /// <summary>
        /// Loads a stored record into the form. It calls ClearFields first so the lists exist, then
        /// sets the method, panels and decrypted values, and rebuilds the subdivisions for the
        /// record's country. It does no null or ownership check, so callers must do that first, as
        /// Page_Load does.
        /// </summary>
        private void PopulateFields(int userPaymentID)
        {
            // clear fields.
            this.ClearFields();

            // get user payment.
            UserPayment userPayment = this.userPaymentController.GetUserPayment(userPaymentID);

            // payment method.
            this.PaymentMethodDropDownList.SelectedValue = userPayment.PaymentMethod.ToString();
            // Enum.ToObject accepts any integer, so a stored number with no named member still
            // converts but matches none of the branches.
            PaymentMethodType userPaymentMethod = (PaymentMethodType)Enum.ToObject(typeof(PaymentMethodType), userPayment.PaymentMethod);
            this.CreditCardPanel.Visible = false;
            this.PaymentProfilePanel.Visible = false;
            this.MolliePanel.Visible = false;
            this.VoucherPanel.Visible = false;
            if (userPaymentMethod == PaymentMethodType.CreditCard)
            {
                this.CreditCardPanel.Visible = true;
                // A card with a gateway payment number shows its decrypted profile and payment
                // numbers. The raw card fields stay as ClearFields left them.
                if (!String.IsNullOrEmpty(userPayment.PaymentNumber))
                {
                    this.TokenPanel.Visible = true;
                    this.ProfileNumberLabel.Text = SymmetricStringCrypt.Decrypt(userPayment.ProfileNumber, Configuration.DecryptedSecurityEncryptionKey);
                    this.PaymentNumberLabel.Text = SymmetricStringCrypt.Decrypt(userPayment.PaymentNumber, Configuration.DecryptedSecurityEncryptionKey);
                }
                else
                {
                    this.CreditCardNumberTextBox.Text = SymmetricStringCrypt.Decrypt(userPayment.CreditCardNumber, Configuration.DecryptedSecurityEncryptionKey);
                    // Expiry month and year are only decrypted when they are stored. The month
                    // value must match one of the month dropdown items, otherwise setting
                    // SelectedValue throws.
                    if (!string.IsNullOrEmpty(userPayment.CreditCardExpiryMonth))
                    {
                        this.CreditCardExpiryMonthDropDownList.SelectedValue = SymmetricStringCrypt.Decrypt(userPayment.CreditCardExpiryMonth, Configuration.DecryptedSecurityEncryptionKey);
                    }
                    if (!string.IsNullOrEmpty(userPayment.CreditCardExpiryYear))
                    {
                        this.CreditCardExpiryYearTextBox.Text = SymmetricStringCrypt.Decrypt(userPayment.CreditCardExpiryYear, Configuration.DecryptedSecurityEncryptionKey);
                    }
                    this.CreditCardVerificationNumberTextBox.Text = SymmetricStringCrypt.Decrypt(userPayment.CreditCardCvv, Configuration.DecryptedSecurityEncryptionKey);
                }
            }
            else if (userPaymentMethod == PaymentMethodType.AuthorizeNetCIM)
            {
                this.PaymentProfilePanel.Visible = true;
                this.PopulatePaymentProfileList();
                string profileNumber = SymmetricStringCrypt.Decrypt(userPayment.ProfileNumber, Configuration.DecryptedSecurityEncryptionKey);
                string paymentNumber = SymmetricStringCrypt.Decrypt(userPayment.PaymentNumber, Configuration.DecryptedSecurityEncryptionKey);
                // The value is rebuilt in the same "profileNumber|paymentNumber" form used by
                // PopulatePaymentProfileList, and selected only if the gateway still lists that
                // profile.
                string paymentProfileValue = profileNumber + "|" + paymentNumber;
                if (this.PaymentProfileRadioButtonList.Items.FindByValue(paymentProfileValue) != null)
                {
                    this.PaymentProfileRadioButtonList.SelectedValue = paymentProfileValue;
                }
            }
            else if (userPaymentMethod == PaymentMethodType.Mollie)
            {
                this.MolliePanel.Visible = true;
                this.InstitutionNumberTextBox.Text = userPayment.InstitutionNumber;
            }
            else if (userPaymentMethod == PaymentMethodType.VirtualCardServicesPay)
            {
                // Saved VirtualCardServicesPay records hold no raw card data, so the card panel is
                // shown with empty fields for entering new details.
                this.CreditCardPanel.Visible = true;
            }
            else if (userPaymentMethod == PaymentMethodType.Voucher)
            {
                this.VoucherPanel.Visible = true;
                this.VoucherCodeTextBox.Text = StringCrypt.Decrypt(userPayment.VoucherCode, Configuration.DecryptedSecurityEncryptionKey);
            }

            this.FirstNameTextBox.Text = userPayment.FirstName;
            this.LastNameTextBox.Text = userPayment.LastName;
            this.CompanyTextBox.Text = userPayment.Company;

            // Uses the subdivision set for the record's stored country, which may differ from the
            // country chosen in ClearFields. The list is rebuilt with the same localization and
            // sorting steps before the stored code is selected.
            List<Subdivision> subdivisions = Subdivision.GetSubdivisionsByCountryCode(userPayment.CountryCode);
            IEnumerable<ListEntryInfo> regionList = this.listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + "." + userPayment.CountryCode);

            // apply localization to subdivisions.
            subdivisions.ForEach(s =>
            {
                ListEntryInfo region = regionList.Where(c => c.Value == s.IsoCode.Substring(3)).FirstOrDefault();
                if (region != null)
                {
                    s.Name = region.Text;
                }
            });

            // sort subdivisions by name.
            subdivisions = subdivisions.OrderBy(s => s.Name).ToList();

            // The country list already exists from ClearFields, so this only changes the
            // selection, and it throws if the stored code is not in that list.
            this.CountryDropDownList.SelectedValue = userPayment.CountryCode;
            this.SubdivisionDropDownList.Items.Clear();
            if (!Configuration.GeneralProfileSubdivisionRequired)
            {
                this.SubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(Global.LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), ""));
            }
            subdivisions.ForEach(s =>
            {
                this.SubdivisionDropDownList.Items.Add(new ListItem(s.Name, s.IsoCode));
            });
            // The stored subdivision is selected only after the list has been rebuilt, so its code
            // is there to match.
            this.SubdivisionDropDownList.SelectedValue = string.IsNullOrEmpty(userPayment.SubdivisionCode) ? null : userPayment.SubdivisionCode;
            this.StreetTextBox.Text = userPayment.Street;
            this.CityTextBox.Text = userPayment.City;
            this.PostalCodeTextBox.Text = userPayment.PostalCode;
            this.PhoneTextBox.Text = userPayment.Phone;
            this.EmailTextBox.Text = userPayment.Email;
        }

        /// <summary>
        /// Runs when the method dropdown changes on a postback. It hides every method panel,
        /// including the token panel, and shows the one for the new method. Switching to
        /// AuthorizeNetCIM asks the gateway for the user's profiles each time.
        /// </summary>
        protected void PaymentMethodDropDownList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // populate fields related to payment method.
            PaymentMethodType paymentMethod = (PaymentMethodType)Enum.ToObject(typeof(PaymentMethodType), int.Parse(this.PaymentMethodDropDownList.SelectedValue));
            this.CreditCardPanel.Visible = false;
            this.TokenPanel.Visible = false;
            this.PaymentProfilePanel.Visible = false;
            this.MolliePanel.Visible = false;
            this.VoucherPanel.Visible = false;
            if (paymentMethod == PaymentMethodType.CreditCard)
            {
                this.CreditCardPanel.Visible = true;
            }
            else if (paymentMethod == PaymentMethodType.AuthorizeNetCIM)
            {
                this.PaymentProfilePanel.Visible = true;
                this.PopulatePaymentProfileList();
            }
            else if (paymentMethod == PaymentMethodType.Mollie)
            {
                this.MolliePanel.Visible = true;
            }
            else if (paymentMethod == PaymentMethodType.VirtualCardServicesPay)
            {
                this.CreditCardPanel.Visible = true;
            }
            else if (paymentMethod == PaymentMethodType.Voucher)
            {
                this.VoucherPanel.Visible = true;
            }
        }

        /// <summary>
        /// Runs when the user changes the country. It enables the postal code validator only where
        /// the country has a postal code system, then rebuilds the subdivision list. The selected
        /// subdivision is lost because the list is cleared.
        /// </summary>
        protected void CountryDropDownList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // set postal code validator.
            Country country = Country.GetCountryByIsoAlpha2Code(this.CountryDropDownList.SelectedValue);
            // The lookup result is used without a null check, so every country in the list must be
            // known to Country.GetCountryByIsoAlpha2Code.
            this.PostalCodeRequiredFieldValidator.Enabled = country.HasPostalCodeSystem;

            // populate subdivisions.
            List<Subdivision> subdivisions = Subdivision.GetSubdivisionsByCountryCode(this.CountryDropDownList.SelectedValue);
            IEnumerable<ListEntryInfo> regionList = this.listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + "." + this.CountryDropDownList.SelectedValue);

            // apply localization to subdivisions.
            subdivisions.ForEach(s =>
            {
                ListEntryInfo region = regionList.Where(c => c.Value == s.IsoCode.Substring(3)).FirstOrDefault();
                if (region != null)
                {
                    s.Name = region.Text;
                }
            });

            // sort subdivisions by name.
            subdivisions = subdivisions.OrderBy(s => s.Name).ToList();

            // This rebuild repeats the one in ClearFields and PopulateFields, including the
            // optional empty first item. The same order must be kept in every copy so the stored
            // values match.
            this.SubdivisionDropDownList.Items.Clear();
            if (!Configuration.GeneralProfileSubdivisionRequired)
            {
                this.SubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(Global.LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), ""));
            }
            subdivisions.ForEach(s =>
            {
                this.SubdivisionDropDownList.Items.Add(new ListItem(s.Name, s.IsoCode));
            });
        }

        /// <summary>
        /// Rebuilds the AuthorizeNetCIM profile radio list from the gateway. It keeps the previous
        /// selection when that profile still exists, and shows the edit and delete buttons only
        /// when at least one profile is listed.
        /// </summary>
        private void PopulatePaymentProfileList()
        {
            // get selected value.
            string selectedValue = this.PaymentProfileRadioButtonList.SelectedValue;

            // clear payment profiles.
            this.PaymentProfileRadioButtonList.Items.Clear();

            // get payments.
            UserPayment payment = new UserPayment();
            // A throwaway query object carrying the method, user and portal. ProfileNumber is
            // null, and UserPaymentController.Instance.GetPayments uses the object only to know
            // whose profiles to fetch; it is never saved.
            payment.CreateDate = DateTime.UtcNow;
            payment.UpdateDate = DateTime.UtcNow;
            payment.PaymentMethod = (int)PaymentMethodType.AuthorizeNetCIM;
            payment.UserID = this.UserId;
            payment.ProfileNumber = null;
            payment.PortalID = this.PortalId;
            List<Fenrotor.Gateway.Payment> payments = UserPaymentController.Instance.GetPayments(payment, this.PortalId);

            // populate payment profiles.
            foreach (Fenrotor.Gateway.Payment item in payments)
            {
                // Each item value joins the gateway profile and payment numbers with "|". The
                // save, edit and delete paths split on that character, so a number containing "|"
                // would break them.
                this.PaymentProfileRadioButtonList.Items.Add(new ListItem(item.Description, item.ProfileNumber + "|" + item.PaymentNumber));
            }

            // select payment profile and manage buttons.
            if (PaymentProfileRadioButtonList.Items.Count > 0)
            {
                // Example: previous value "P1|A2" still listed keeps it selected; if it is gone,
                // or nothing was selected before, the first profile is chosen instead.
                if (PaymentProfileRadioButtonList.Items.FindByValue(selectedValue) != null)
                {
                    PaymentProfileRadioButtonList.SelectedValue = selectedValue;
                }
                else
                {
                    PaymentProfileRadioButtonList.SelectedIndex = 0;
                }
                EditPaymentLinkButton.Visible = true;
                DeletePaymentLinkButton.Visible = true;
            }
            else
            {
                // With no profiles there is nothing to edit or delete, so only creation remains
                // available.
                EditPaymentLinkButton.Visible = false;
                DeletePaymentLinkButton.Visible = false;
            }
        }

        /// <summary>
        /// Copies a saved address from the user's address book into the form fields. The handler is
        /// attached in Page_Load on every request, which a handler added in code needs in order to
        /// fire. An empty value means no address was picked and nothing changes.
        /// </summary>
        protected void UserAddressDropDownListControl_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // if an address was selected, select it.
            if (this.UserAddressDropDownListControl.SelectedValue != "")
            {
                // get useraddress.
                UserAddress userAddress = new UserAddressController().GetUserAddress(int.Parse(this.UserAddressDropDownListControl.SelectedValue));
                this.FirstNameTextBox.Text = userAddress.FirstName;
                this.LastNameTextBox.Text = userAddress.LastName;
                this.CompanyTextBox.Text = userAddress.Company;
                this.StreetTextBox.Text = userAddress.Street;
                this.CityTextBox.Text = userAddress.City;
                // Throws if the address's country code is not in the country list built by
                // ClearFields.
                this.CountryDropDownList.SelectedValue = userAddress.CountryCode;

                // populate subdivisions.
                List<Subdivision> subdivisions = Subdivision.GetSubdivisionsByCountryCode(userAddress.CountryCode);
                IEnumerable<ListEntryInfo> regionList = this.listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + "." + userAddress.CountryCode);

                // apply localization to subdivisions.
                subdivisions.ForEach(s =>
                {
                    ListEntryInfo region = regionList.Where(c => c.Value == s.IsoCode.Substring(3)).FirstOrDefault();
                    if (region != null)
                    {
                        s.Name = region.Text;
                    }
                });

                // sort subdivisions by name.
                subdivisions = subdivisions.OrderBy(s => s.Name).ToList();

                this.SubdivisionDropDownList.Items.Clear();
                if (!Configuration.GeneralProfileSubdivisionRequired)
                {
                    this.SubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(Global.LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), ""));
                }
                subdivisions.ForEach(s => this.SubdivisionDropDownList.Items.Add(new ListItem(s.Name, s.IsoCode)));

                // Selected only after the list is rebuilt for the address's own country, so the
                // stored code can be found.
                this.SubdivisionDropDownList.SelectedValue = string.IsNullOrEmpty(userAddress.SubdivisionCode) ? null : userAddress.SubdivisionCode;

                // user address.
                this.PostalCodeTextBox.Text = userAddress.PostalCode;
                // The postal code requirement follows the address's country, the same rule as in
                // CountryDropDownList_SelectedIndexChanged.
                this.PostalCodeRequiredFieldValidator.Enabled = Country.GetCountryByIsoAlpha2Code(userAddress.CountryCode).HasPostalCodeSystem;
                this.PhoneTextBox.Text = userAddress.Phone;
                this.EmailTextBox.Text = userAddress.Email;
            }
        }

        /// <summary>
        /// Save handler for both the plain save and the "SaveReturn" variant. It checks the card
        /// and optionally verifies it, then inserts when UserPaymentID is 0 or updates an owned
        /// record. On update it can retry recurring orders, and it finally redirects. Any exception
        /// from these steps is caught at the bottom, logged, and shown in red, and the form stays
        /// on the page.
        /// </summary>
        protected void SaveLinkButton_Click(object sender, System.EventArgs e)
        {
            // Nothing runs when a validator fails. The page then shows the validators' own
            // messages.
            if (this.Page.IsValid)
            {
                try
                {
                    // validate payment information.
                    if ((PaymentMethodType)Enum.ToObject(typeof(PaymentMethodType), int.Parse(this.PaymentMethodDropDownList.SelectedValue)) == PaymentMethodType.CreditCard)
                    {
                        // check credit number using luhn algorithm.
                        if (!Fenrotor.Gateway.Processor.ValidateCreditCardNumber(this.CreditCardNumberTextBox.Text))
                        {
                            // A card number that fails the check stops the save before any address
                            // validation, encryption or gateway call.
                            this.MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, DotNetNuke.Services.Localization.Localization.GetString(Global.LocalizedStrings.Message_CreditCardInvalid, Global.FilePaths.LocalSharedResourceFile), ModuleMessage.ModuleMessageType.RedError));
                            return;
                        }

                        // verify user payment.
                        if (Configuration.UserPaymentVerificationActive == true)
                        {
                            // Verification fills a throwaway UserPayment and asks the gateway to
                            // verify it for the configured amount. A false result stops the save,
                            // but an exception here, including an address rejection, is only
                            // logged. The address check runs again in PopulateUserPaymentFields
                            // below and throws there.
                            try
                            {
                                // create user payment.
                                UserPayment verificationUserPayment = new UserPayment();

                                // populate user payment fields with values specified.
                                this.PopulateUserPaymentFields(verificationUserPayment);

                                // verify credit card.
                                if (this.userPaymentController.Verify(this.PortalId, verificationUserPayment, Configuration.UserPaymentVerificationAmount, System.Threading.Thread.CurrentThread.CurrentCulture.Name, HttpContext.Current, this.Request.UserHostAddress) == false)
                                {
                                    this.MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, DotNetNuke.Services.Localization.Localization.GetString(Global.LocalizedStrings.Message_CreditCardInvalid, Global.FilePaths.LocalSharedResourceFile), ModuleMessage.ModuleMessageType.RedError));
                                    return;
                                }
                            }
                            catch (Exception ex)
                            {
                                // log error.
                                Exceptions.ProcessModuleLoadException(ex.Message, this, ex, false);
                            }
                        }
                    }

                    UserPayment userPayment = null;
                    // Starts as the query value and is replaced by the new row's id after an
                    // insert, so the redirect at the end reopens the saved record.
                    int UserPaymentID = UserPaymentID = (int)this.UserPaymentID;
                    // 0 means create. Any other value goes to the update branch, which checks
                    // ownership again.
                    if (this.UserPaymentID == 0)
                    {
                        // create user payment.
                        userPayment = new UserPayment();

                        // populate user payment fields.
                        this.PopulateUserPaymentFields(userPayment);
                        // CreateDate is set only on insert; PopulateUserPaymentFields already set
                        // UpdateDate.
                        userPayment.CreateDate = DateTime.UtcNow;

                        // if payment method is Virtual Card Services Pay.
                        if (userPayment.PaymentMethod == (int)PaymentMethodType.VirtualCardServicesPay)
                        {
                            // store payment information.
                            Fenrotor.Business.Fenrotor.SolmeTec.UserPaymentController.Instance.CreatePayment(userPayment, this.PortalId);
                            // In this code a response code of 1 means the gateway accepted the
                            // card. Only the gateway payment number is kept, and every raw card
                            // field is cleared before the insert. Any other code throws the
                            // gateway message, which the outer catch shows, and nothing is
                            // inserted.
                            if (userPayment.PaymentGatewayResponseCode == 1)
                            {
                                userPayment.PaymentNumber = userPayment.PaymentGatewayPaymentNumber;
                                userPayment.CreditCardCvv = null;
                                userPayment.CreditCardExpiryMonth = null;
                                userPayment.CreditCardExpiryYear = null;
                                userPayment.CreditCardNumber = null;
                                this.userPaymentController.Insert(userPayment);
                                UserPaymentID = userPayment.UserPaymentID;
                            }
                            else
                            {
                                throw new InvalidOperationException(userPayment.PaymentGatewayResponseMessage);
                            }
                        }
                        else if (userPayment.PaymentMethod == (int)PaymentMethodType.CreditCard)
                        {
                            // store payment information.
                            if (Configuration.PaymentMethodsCreditCardTokenActive == true)
                            {
                                // With tokenization on, a successful gateway call swaps the raw
                                // card fields for the gateway's profile number, payment number and
                                // hint. If the call throws, the error is only logged and the
                                // record is still inserted with the encrypted raw card data.
                                try
                                {
                                    Fenrotor.Business.Fenrotor.SolmeTec.UserPaymentController.Instance.CreatePayment(userPayment, this.PortalId);
                                    userPayment.CreditCardNumber = null;
                                    userPayment.CreditCardExpiryMonth = null;
                                    userPayment.CreditCardExpiryYear = null;
                                    userPayment.CreditCardHint = null;
                                    userPayment.CreditCardCvv = null;

                                    userPayment.PaymentNumber = userPayment.PaymentGatewayPaymentNumber;
                                    userPayment.ProfileNumber = userPayment.PaymentGatewayProfileNumber;
                                    userPayment.PaymentHint = userPayment.PaymentGatewayPaymentHint;
                                }
                                catch (Exception ex)
                                {
                                    // log error.
                                    Exceptions.ProcessModuleLoadException(this, ex, false);
                                }
                            }

                            // remove credit card verification if storing it is disabled.
                            if (Configuration.SecurityStoreCreditCardVerification == false)
                            {
                                userPayment.CreditCardCvv = null;
                            }

                            // store user payment.
                            this.userPaymentController.Insert(userPayment);
                            // Set after Insert because the new id is assigned on the entity during
                            // the insert.
                            UserPaymentID = userPayment.UserPaymentID;
                        }
                        else
                        {
                            // remove credit card verification if storing it is disabled.
                            if (Configuration.SecurityStoreCreditCardVerification == false)
                            {
                                userPayment.CreditCardCvv = null;
                            }
                            // Covers every other method, such as AuthorizeNetCIM tokens, Mollie
                            // institution numbers and vouchers, which are stored as
                            // PopulateUserPaymentFields left them.
                            this.userPaymentController.Insert(userPayment);
                            UserPaymentID = userPayment.UserPaymentID;
                        }
                    }
                    else
                    {
                        // get user payment.
                        userPayment = this.userPaymentController.GetUserPayment((int)this.UserPaymentID);

                        // Same ownership rule as Page_Load. A posted form cannot update a record
                        // that belongs to another user or portal.
                        if (userPayment == null || userPayment.PortalID != this.PortalId || userPayment.UserID != this.UserId)
                        {
                            this.MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, DotNetNuke.Services.Localization.Localization.GetString(Global.LocalizedStrings.Message_InvalidRequest, Global.FilePaths.LocalSharedResourceFile), ModuleMessage.ModuleMessageType.RedError));
                            return;
                        }

                        // populate user payment fields.
                        this.PopulateUserPaymentFields(userPayment);

                        // update credit card.
                        if (userPayment.PaymentMethod == (int)PaymentMethodType.VirtualCardServicesPay)
                        {
                            // update payment information.
                            Fenrotor.Business.Fenrotor.SolmeTec.UserPaymentController.Instance.UpdatePayment(userPayment, this.PortalId);
                            // Same success rule as on insert, but the profile number and hint from
                            // the gateway are also copied before updating.
                            if (userPayment.PaymentGatewayResponseCode == 1)
                            {
                                userPayment.CreditCardCvv = null;
                                userPayment.CreditCardExpiryMonth = null;
                                userPayment.CreditCardExpiryYear = null;
                                userPayment.CreditCardNumber = null;
                                userPayment.PaymentNumber = userPayment.PaymentGatewayPaymentNumber;
                                userPayment.ProfileNumber = userPayment.PaymentGatewayProfileNumber;
                                userPayment.PaymentHint = userPayment.PaymentGatewayPaymentHint;
                                this.userPaymentController.Update(userPayment);
                            }
                            else
                            {
                                throw new InvalidOperationException(userPayment.PaymentGatewayResponseMessage);
                            }
                        }
                        else if (userPayment.PaymentMethod == (int)PaymentMethodType.CreditCard)
                        {
                            // update payment information.
                            if (Configuration.PaymentMethodsCreditCardTokenActive == true)
                            {
                                try
                                {
                                    // The update sends the existing record, with the newly entered
                                    // card fields, to the gateway. As on insert, a failure is
                                    // logged and the encrypted raw card data is still saved.
                                    Fenrotor.Business.Fenrotor.SolmeTec.UserPaymentController.Instance.UpdatePayment(userPayment, this.PortalId);
                                    userPayment.CreditCardNumber = null;
                                    userPayment.CreditCardExpiryMonth = null;
                                    userPayment.CreditCardExpiryYear = null;
                                    userPayment.CreditCardHint = null;
                                    userPayment.CreditCardCvv = null;

                                    userPayment.PaymentNumber = userPayment.PaymentGatewayPaymentNumber;
                                    userPayment.ProfileNumber = userPayment.PaymentGatewayProfileNumber;
                                    userPayment.PaymentHint = userPayment.PaymentGatewayPaymentHint;
                                }
                                catch (Exception ex)
                                {
                                    // log error.
                                    Exceptions.ProcessModuleLoadException(this, ex, false);
                                }
                            }

                            // remove credit card verification if storing it is disabled.
                            if (Configuration.SecurityStoreCreditCardVerification == false)
                            {
                                userPayment.CreditCardCvv = null;
                            }

                            // update user payment.
                            this.userPaymentController.Update(userPayment);
                        }
                        else
                        {
                            // remove credit card verification if storing it is disabled.
                            if (Configuration.SecurityStoreCreditCardVerification == false)
                            {
                                userPayment.CreditCardCvv = null;
                            }

                            // update user payment.
                            this.userPaymentController.Update(userPayment);
                        }

                        // Only after an update, and only for card-like methods, the save retries
                        // recurring orders that point at this payment record and have not been
                        // paid, so a changed card can settle them at once.
                        if (Configuration.RecurringSalesOrderPaymentIncompleteRetryActive == true)
                        {
                            // if user payment method is credit card.
                            if (userPayment.PaymentMethod == (int)PaymentMethodType.CreditCard || userPayment.PaymentMethod == (int)PaymentMethodType.AuthorizeNetCIM || userPayment.PaymentMethod == (int)PaymentMethodType.VirtualCardServicesPay)
                            {
                                // get sales orders.
                                SalesOrderController salesOrderController = new SalesOrderController();

                                SalesOrderDetailController salesOrderDetailController = new SalesOrderDetailController();

                                // get recurring sales orders with incomplete payments.
                                SalesPaymentController salesPaymentController = new SalesPaymentController();
                                IQueryable<SalesOrder> salesOrders;
                                // Picks recurring orders that prefer this payment, are Approved or
                                // Open, and whose payment is NotProcessed or Failed, oldest first
                                // so older balances are charged first.
                                salesOrders = salesOrderController.GetSalesOrdersByPreferredUserPayment(userPayment.UserPaymentID).Where(o => (o.Origin == (int)SalesOrderOriginType.Recurring && (o.Status == (int)SalesOrderStatusType.Approved || o.Status == (int)SalesOrderStatusType.Open)) && (o.SalesPaymentStatus == (int)SalesPaymentStatusType.NotProcessed || o.SalesPaymentStatus == (int)SalesPaymentStatusType.Failed)).OrderBy(o => o.OrderDate);
                                foreach (SalesOrder salesOrder in salesOrders)
                                {
                                    // Each order has its own try, so one failed charge is logged
                                    // and the loop moves on to the next order. The outer save
                                    // still counts as successful.
                                    try
                                    {
                                        // if balance due is greater zero.
                                        if (salesOrder.BalanceDue > 0m)
                                        {
                                            // A new payment for the full balance due, for example
                                            // BalanceDue 49.90 gives Amount 49.90. It carries the
                                            // billing details and the stored encrypted card or
                                            // token fields from the saved record, and the gateway
                                            // is chosen for the payment method and portal.
                                            SalesPayment salesPayment = new SalesPayment
                                            {
                                                Origin = (int)SalesPaymentOriginType.Recurring,
                                                SalesPaymentGUID = Guid.NewGuid(),
                                                SalesOrderID = salesOrder.SalesOrderID,
                                                Amount = salesOrder.BalanceDue,
                                                UserHostAddress = this.Request.UserHostAddress,
                                                FirstName = userPayment.FirstName,
                                                LastName = userPayment.LastName,
                                                Company = userPayment.Company,
                                                CountryCode = userPayment.CountryCode,
                                                SubdivisionCode = userPayment.SubdivisionCode,
                                                Street = userPayment.Street,
                                                City = userPayment.City,
                                                PostalCode = userPayment.PostalCode,
                                                Phone = userPayment.Phone,
                                                Email = userPayment.Email,
                                                PaymentGateway = SalesPaymentController.Instance.GetPaymentGatewayByPaymentMethod((PaymentMethodType)userPayment.PaymentMethod, this.PortalId),
                                                PaymentMethod = userPayment.PaymentMethod,
                                                CreditCardNumber = userPayment.CreditCardNumber,
                                                CreditCardHint = userPayment.CreditCardHint,
                                                CreditCardCvv = userPayment.CreditCardCvv,
                                                CreditCardExpiryMonth = userPayment.CreditCardExpiryMonth,
                                                CreditCardExpiryYear = userPayment.CreditCardExpiryYear,
                                                ProfileNumber = userPayment.ProfileNumber,
                                                PaymentHint = userPayment.PaymentHint,
                                                PaymentNumber = userPayment.PaymentNumber,
                                                UpdateDate = DateTime.UtcNow,
                                                CreateDate = DateTime.UtcNow,
                                                PaymentDate = DateTime.UtcNow
                                            };
                                            // Credit card charges depend on configuration: with no
                                            // gateway for the method, a manual authorize or
                                            // purchase is recorded; with a gateway, an online one
                                            // runs. The configured transaction type chooses
                                            // authorization or purchase in both cases.
                                            if (salesPayment.PaymentMethod == (int)PaymentMethodType.CreditCard)
                                            {
                                                // if payment gateway is not defined.
                                                if (string.IsNullOrEmpty(salesPayment.PaymentGateway))
                                                {
                                                    // perform manual payment.
                                                    if (Configuration.PaymentMethodsCreditCardTransactionType == (int)CreditCardTransactionType.Authorization)
                                                    {
                                                        Fenrotor.Business.Fenrotor.SolmeTec.SalesPaymentController.Instance.ManualAuthorize(salesPayment, salesOrder, this.PortalId);
                                                    }
                                                    else
                                                    {
                                                        Fenrotor.Business.Fenrotor.SolmeTec.SalesPaymentController.Instance.ManualPurchase(salesPayment, salesOrder, this.PortalId);
                                                    }

                                                    // remove credit card verification if storing it is disabled.
                                                    if (Configuration.SecurityStoreCreditCardVerification == false)
                                                    {
                                                        salesPayment.CreditCardCvv = null;
                                                    }

                                                    // store sales payment.
                                                    salesPaymentController.Insert(salesPayment);
                                                }
                                                else
                                                {
                                                    // perform online payment.
                                                    if (Configuration.PaymentMethodsCreditCardTransactionType == (int)CreditCardTransactionType.Authorization)
                                                    {
                                                        // Online authorization or purchase through the
                                                        // gateway mutates salesPayment, including its
                                                        // response code, before it is stored.
                                                        Fenrotor.Business.Fenrotor.SolmeTec.SalesPaymentController.Instance.Authorize(salesPayment, salesOrder, this.PortalId);
                                                    }
                                                    else
                                                    {
                                                        Fenrotor.Business.Fenrotor.SolmeTec.SalesPaymentController.Instance.Purchase(salesPayment, salesOrder, this.PortalId);
                                                    }

                                                    // remove credit card verification if storing it is disabled.
                                                    if (Configuration.SecurityStoreCreditCardVerification == false)
                                                    {
                                                        salesPayment.CreditCardCvv = null;
                                                    }

                                                    // remove credit card information if storing it is disabled.
                                                    if (Configuration.SecurityStoreCreditCard == false)
                                                    {
                                                        salesPayment.CreditCardCvv = null;
                                                        salesPayment.CreditCardExpiryMonth = null;
                                                        salesPayment.CreditCardExpiryYear = null;
                                                        salesPayment.CreditCardNumber = null;
                                                    }

                                                    // store sales payment.
                                                    salesPaymentController.Insert(salesPayment);
                                                }
                                            }
                                            else if (salesPayment.PaymentMethod == (int)PaymentMethodType.AuthorizeNetCIM)
                                            {
                                                // AuthorizeNetCIM has its own transaction type
                                                // setting, separate from the credit card one.
                                                if (Configuration.PaymentMethodsAuthorizeNetCIMTransactionType == (int)CreditCardTransactionType.Authorization)
                                                {
                                                    Fenrotor.Business.Fenrotor.SolmeTec.SalesPaymentController.Instance.Authorize(salesPayment, salesOrder, this.PortalId);
                                                }
                                                else
                                                {
                                                    Fenrotor.Business.Fenrotor.SolmeTec.SalesPaymentController.Instance.Purchase(salesPayment, salesOrder, this.PortalId);
                                                }
                                                // store sales payment.
                                                salesPaymentController.Insert(salesPayment);
                                            }
                                            else if (salesPayment.PaymentMethod == (int)PaymentMethodType.VirtualCardServicesPay)
                                            {
                                                // perform online payment.
                                                Fenrotor.Business.Fenrotor.SolmeTec.SalesPaymentController.Instance.Purchase(salesPayment, salesOrder, this.PortalId);

                                                // store sales payment.
                                                salesPaymentController.Insert(salesPayment);
                                            }

                                            // if payment succeeded.
                                            if (string.IsNullOrEmpty(salesPayment.PaymentGateway) || salesPayment.PaymentGatewayResponseCode.Value == 1)
                                            {
                                                // update sales order balance.
                                                salesOrder.TotalPaymentReceived += salesPayment.Amount;
                                                // A payment with no gateway, meaning a manual one,
                                                // counts as successful here. The amount is added to
                                                // the order's total received, for example 0 plus
                                                // 49.90 gives 49.90, and the order's payment status
                                                // becomes Completed.
                                                salesOrder.SalesPaymentStatus = (int)SalesPaymentStatusType.Completed;
                                                salesOrder.UpdateDate = DateTime.UtcNow;
                                                salesOrderController.Update(salesOrder);

                                                // get sales payments.
                                                IEnumerable<SalesPayment> salesPayments = salesPaymentController.GetSalesPaymentsBySalesOrder(salesOrder.SalesOrderID).ToList();

                                                // salesOrder.UserID.Value throws for an order with
                                                // no user. That is caught by the per-order catch,
                                                // after the order update above has already been
                                                // saved.
                                                UserInfo userInfo = UserController.GetUserById(this.PortalId, salesOrder.UserID.Value);

                                                // send payment alert email.
                                                try
                                                {
                                                    // The alert email is built by
                                                    // CommunicationController, which fills the ref
                                                    // parameters. It is sent only when there is a To or
                                                    // Cc address. A failure is logged and does not undo
                                                    // the order update.
                                                    if (Configuration.CommunicationSalesPaymentAlertEmailActive == true)
                                                    {
                                                        string from = "";
                                                        string to = "";
                                                        string cc = "";
                                                        string bcc = "";
                                                        string subject = "";
                                                        string body = "";
                                                        new CommunicationController().CreateSalesPaymentAlertEmail
                                                        (
                                                            salesOrder,
                                                            salesPayments.ToList(),
                                                            userInfo,
                                                            this.PortalId,
                                                            ref from,
                                                            ref to,
                                                            ref cc,
                                                            ref bcc,
                                                            ref subject,
                                                            ref body
                                                        );
                                                        // Without a To or a Cc address nothing is sent, even
                                                        // when Bcc is filled.
                                                        if (!string.IsNullOrEmpty(to) || !string.IsNullOrEmpty(cc))
                                                        {
                                                            if (string.IsNullOrEmpty(body.Trim()))
                                                            {
                                                                Mail.SendMail(from, to, cc, bcc, subject, "", "", "", "", "", "");
                                                            }
                                                            else
                                                            {
                                                                Mail.SendMail(from, to, cc, bcc, body, "", "text/html", "", "", "", "");
                                                            }
                                                        }
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    DotNetNuke.Services.Exceptions.Exceptions.LogException(ex);
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        DotNetNuke.Services.Exceptions.Exceptions.LogException(ex);
                                    }
                                }
                            }
                        }
                    }

                    // if commanding a return, perform return, otherwise redirect with success message.
                    if (((LinkButton)sender).CommandArgument == "SaveReturn" && !string.IsNullOrEmpty(this.Request.QueryString[Global.QueryStringKeys.ReturnUrl]))
                    {
                        // Passing false does not end the response, so no thread abort exception
                        // reaches the catch block, and the page finishes its life cycle before the
                        // browser follows the redirect.
                        this.Response.Redirect(this.Request.QueryString[Global.QueryStringKeys.ReturnUrl], false);
                    }
                    else
                    {
                        // redirect with success message added to cookie.
                        this.Response.SetCookie(new HttpCookie(Global.CookieKeys.MessageSuccess,
                            DotNetNuke.Services.Localization.Localization.GetString(Global.LocalizedStrings.Message_SavedSuccess, Global.FilePaths.LocalSharedResourceFile)));

                        // The success text goes into the cookie that the next Page_Load shows and
                        // expires. The redirect merges the saved id into the current query string,
                        // for example a new record given id 57 reopens as UserPaymentID=57 in edit
                        // mode.
                        this.Response.Redirect(Global.RouteUrl(new NameValueCollection()
                        {
                            {
                                Global.QueryStringKeys.UserPaymentID,
                                UserPaymentID.ToString()
                            }
                        }, this.Request.QueryString), false);
                    }
                }
                catch (Exception ex)
                {
                    // log error.
                    Exceptions.ProcessModuleLoadException(ex.Message, this, ex, false);

                    // show error.
                    this.MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, ex.Message, ModuleMessage.ModuleMessageType.RedError));
                }
            }
        }

        /// <summary>
        /// Refreshes the profile list after a gateway form opened by the create or edit buttons.
        /// The script those handlers inject looks up this button by its UniqueID.
        /// </summary>
        protected void UpdatePaymentLinkButton_Click(object sender, System.EventArgs e)
        {
            this.PopulatePaymentProfileList();
        }

        /// <summary>
        /// Asks the gateway to start a new stored payment profile for the chosen method. If the
        /// gateway returns HTML form markup, the user finishes entry in that form; otherwise the
        /// returned token fields are inserted as a UserPayment at once. The radio list is not
        /// refreshed here, which is left to UpdatePaymentLinkButton.
        /// </summary>
        protected void CreatePaymentLinkButton_Click(object sender, System.EventArgs e)
        {
            try
            {
                UserPayment userPayment = new UserPayment();
                userPayment.CreateDate = DateTime.UtcNow;
                userPayment.UpdateDate = DateTime.UtcNow;
                userPayment.UserID = this.UserId;
                userPayment.PortalID = this.PortalId;
                userPayment.PaymentMethod = int.Parse(this.PaymentMethodDropDownList.SelectedValue);
                UserPaymentController.Instance.CreatePayment(userPayment, this.PortalId);
                if (!string.IsNullOrEmpty(userPayment.PaymentGatewayPaymentFormPost))
                {
                    // The gateway markup is wrapped in a formSubmit function: forms open in a new
                    // window, and the markup's own document.forms[0].submit call is redirected to
                    // formSubmit. The function then runs once after 1000 milliseconds.
                    string command = @"function formSubmit() {var frmScript = document.getElementById('" + this.UpdatePaymentLinkButton.UniqueID + @"'); " + userPayment.PaymentGatewayPaymentFormPost.Replace("<form ", "<form target='_blank' ").Replace("<script ", "<script language=\"javascript\" ").Replace("document.forms[0].submit", "formSubmit") + " } setTimeout('formSubmit()', 1000)";
                    // Create and edit use the same type and key, so at most one such startup
                    // script is registered per response.
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "AjaxScriptManager", command, true);
                }
                else
                {
                    // Without a hosted form the gateway has already created the profile, so its
                    // payment number, profile number and hint are stored as a new UserPayment.
                    userPayment.PaymentNumber = userPayment.PaymentGatewayPaymentNumber;
                    userPayment.ProfileNumber = userPayment.PaymentGatewayProfileNumber;
                    userPayment.PaymentHint = userPayment.PaymentGatewayPaymentHint;
                    userPaymentController.Insert(userPayment);
                }
            }
            catch (Exception ex)
            {
                // log error.
                Exceptions.ProcessModuleLoadException(ex.Message, this, ex, false);

                // show error.
                this.MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, ex.Message, ModuleMessage.ModuleMessageType.RedError));
            }
        }

        /// <summary>
        /// Opens the gateway's edit form for the selected profile. The
        /// "profileNumber|paymentNumber" value is split and each part encrypted the same way as
        /// stored records. No local record is changed here, and if no form markup comes back
        /// nothing visible happens.
        /// </summary>
        protected void EditPaymentLinkButton_Click(object sender, System.EventArgs e)
        {
            try
            {
                string paymentProfileValue = this.PaymentProfileRadioButtonList.SelectedValue;
                if (!string.IsNullOrEmpty(paymentProfileValue))
                {
                    string[] paymentProfileValueArray = paymentProfileValue.Split('|');
                    string profileNumber = paymentProfileValueArray[0];
                    string paymentNumber = paymentProfileValueArray[1];

                    UserPayment userPayment = new UserPayment();
                    userPayment.CreateDate = DateTime.UtcNow;
                    userPayment.UpdateDate = DateTime.UtcNow;
                    userPayment.UserID = this.UserId;
                    userPayment.PortalID = this.PortalId;
                    userPayment.PaymentMethod = int.Parse(this.PaymentMethodDropDownList.SelectedValue);
                    userPayment.ProfileNumber = SymmetricStringCrypt.Encrypt(profileNumber, Configuration.DecryptedSecurityEncryptionKey);
                    userPayment.PaymentNumber = SymmetricStringCrypt.Encrypt(paymentNumber, Configuration.DecryptedSecurityEncryptionKey);
                    UserPaymentController.Instance.UpdatePayment(userPayment, this.PortalId);
                    if (!string.IsNullOrEmpty(userPayment.PaymentGatewayPaymentFormPost))
                    {
                        string command = @"function formSubmit() {var frmScript = document.getElementById('" + this.UpdatePaymentLinkButton.UniqueID + @"'); " + userPayment.PaymentGatewayPaymentFormPost.Replace("<form ", "<form target='_blank' ").Replace("<script ", "<script language=\"javascript\" ").Replace("document.forms[0].submit", "formSubmit") + " } setTimeout('formSubmit()', 1000)";
                        ScriptManager.RegisterStartupScript(this, this.GetType(), "AjaxScriptManager", command, true);
                    }
                }
            }
            catch (Exception ex)
            {
                // log error.
                Exceptions.ProcessModuleLoadException(ex.Message, this, ex, false);

                // show error.
                this.MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, ex.Message, ModuleMessage.ModuleMessageType.RedError));
            }
        }

        /// <summary>
        /// Deletes the selected profile at the gateway, then rebuilds the radio list. If the
        /// deleted profile was selected, the first remaining one becomes selected, or the buttons
        /// are hidden when none remain. No local UserPayment row is removed here.
        /// </summary>
        protected void DeletePaymentLinkButton_Click(object sender, System.EventArgs e)
        {
            try
            {
                string paymentProfileValue = this.PaymentProfileRadioButtonList.SelectedValue;
                if (!string.IsNullOrEmpty(paymentProfileValue))
                {
                    string[] paymentProfileValueArray = paymentProfileValue.Split('|');
                    string profileNumber = paymentProfileValueArray[0];
                    string paymentNumber = paymentProfileValueArray[1];

                    UserPayment userPayment = new UserPayment();
                    userPayment.CreateDate = DateTime.UtcNow;
                    userPayment.UpdateDate = DateTime.UtcNow;
                    userPayment.UserID = this.UserId;
                    userPayment.PortalID = this.PortalId;
                    userPayment.PaymentMethod = int.Parse(this.PaymentMethodDropDownList.SelectedValue);
                    userPayment.ProfileNumber = SymmetricStringCrypt.Encrypt(profileNumber, Configuration.DecryptedSecurityEncryptionKey);
                    userPayment.PaymentNumber = SymmetricStringCrypt.Encrypt(paymentNumber, Configuration.DecryptedSecurityEncryptionKey);
                    UserPaymentController.Instance.DeletePayment(userPayment, this.PortalId);
                    this.PopulatePaymentProfileList();
                }
            }
            catch (Exception ex)
            {
                // log error.
                Exceptions.ProcessModuleLoadException(ex.Message, this, ex, false);

                // show error.
                this.MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, ex.Message, ModuleMessage.ModuleMessageType.RedError));
            }
        }

        /// <summary>
        /// Builds each data row's edit link and delete confirmation. The edit link carries the row
        /// id and a return URL built from the grid's page index, sort direction and sort
        /// expression.
        /// </summary>
        protected void UserPaymentGridView_RowDataBound(object sender, System.Web.UI.WebControls.GridViewRowEventArgs e)
        {
            // modify row components in GridView.
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                // modify edit link.
                int UserPaymentID = (int)((DataRowView)e.Row.DataItem)[Fenrotor.Business.Fenrotor.SolmeTec.Global.DataColumnNames.UserPaymentID];
                // The template must contain controls with IDs "EditHyperLink" and, in the second
                // cell, "DeleteLinkButton"; otherwise FindControl returns null and the cast
                // throws.
                HyperLink editHyperLink = (HyperLink)e.Row.FindControl("EditHyperLink");
                string returnUrl = Global.RouteUrl(new NameValueCollection()
                {
                    {
                        Global.QueryStringKeys.UserPaymentPageViewIndex,
                        this.UserPaymentGridView.PageIndex.ToString()
                    },
                    {
                        Global.QueryStringKeys.UserPaymentPageViewIndex,
                        ((int)this.UserPaymentGridView.SortDirection).ToString()
                    },
                    {
                        Global.QueryStringKeys.UserPaymentPageViewIndex,
                        this.UserPaymentGridView.SortExpression
                    }
                });
                // The edit link reopens this page in details mode for the row's id, with the
                // return URL that the save handler follows for "SaveReturn".
                editHyperLink.NavigateUrl = Global.RouteUrl(new NameValueCollection()
                {
                    {
                        Global.QueryStringKeys.UserPaymentID,
                        UserPaymentID.ToString()
                    },
                    {
                        Global.QueryStringKeys.ReturnUrl,
                        returnUrl
                    }
                });

                // modify delete link.
                ((LinkButton)e.Row.Cells[1].FindControl("DeleteLinkButton")).OnClientClick = @"return confirm('" + DotNetNuke.Services.Localization.Localization.GetString(Global.LocalizedStrings.Message_ConfirmDelete, Global.FilePaths.LocalSharedResourceFile) + @"');";
            }
        }

        /// <summary>
        /// Handles the grid's delete command itself. The grid is bound to a DataTable, so the
        /// automatic delete is cancelled and the row id is read from DataKeys. Deletion is refused
        /// while recurring orders use the payment; otherwise the record is removed inside a
        /// transaction and the grid rebuilt. Errors are logged through the module exception handler
        /// rather than added to MessagePlaceHolder.
        /// </summary>
        protected void UserPaymentGridView_RowDeleting(object sender, System.Web.UI.WebControls.GridViewDeleteEventArgs e)
        {
            try
            {
                // don't delete record.
                e.Cancel = true;

                // get data.
                int UserPaymentID = (int)this.UserPaymentGridView.DataKeys[e.RowIndex].Value;

                // get recurring sales orders.
                RecurringSalesOrderController recurringSalesOrderController = new RecurringSalesOrderController();
                // Count() runs the query in full; any recurring order linked to this payment,
                // whatever its state, blocks the delete.
                int recurringSalesOrderCount = recurringSalesOrderController.GetRecurringSalesOrdersByUserPaymentID(UserPaymentID).Count();

                // if there are recurring orders associated with user payment.
                if (recurringSalesOrderCount > 0)
                {
                    // show message.
                    this.MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, DotNetNuke.Services.Localization.Localization.GetString(Global.LocalizedStrings.Message_PaymentMethodRemovalDenied, Global.FilePaths.LocalSharedResourceFile), ModuleMessage.ModuleMessageType.RedError));
                }
                else
                {
                    // Fetch and delete share one ambient ReadCommitted transaction. If anything
                    // throws before Complete, disposing the scope rolls the work back.
                    using (TransactionScope ts = new TransactionScope(TransactionScopeOption.Required, new TransactionOptions() { IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted }))
                    {
                        // delete user payment.
                        UserPayment userPayment = this.userPaymentController.GetUserPayment(UserPaymentID);
                        this.userPaymentController.DeleteUserPayment(userPayment);
                        // Marks the transaction to commit when the using block disposes the scope;
                        // skipping this call would roll back the delete.
                        ts.Complete();
                    }

                    // repopulate data.
                    this.PopulateGridView();
                }
            }
            catch (Exception ex)
            {
                // log error.
                Exceptions.ProcessModuleLoadException(ex.Message, this, ex);
            }
        }
    }
}
