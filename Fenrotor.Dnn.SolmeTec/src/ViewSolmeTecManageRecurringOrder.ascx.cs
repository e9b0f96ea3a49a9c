/*
 * Lets a signed-in customer list their own recurring sales orders and edit the status, payment and
 * shipping address of one of them, inside a DotNetNuke module. Page_Load picks the view from the
 * RecurringSalesOrderID query value. With no value it shows a grid bound through an
 * ObjectDataSource limited to the current user, with sort and page restored from the query string.
 * With a value it fills the detail form: PopulateInitialValueForStatus resets the form and
 * PopulateForm then loads the order, but only if the order belongs to this portal and user. On
 * save, the ownership check runs again, PopulateObject runs address validation and copies the
 * form, the order is updated, and the browser is redirected. The address and country drop-downs
 * post back to refill the shipping fields and rebuild the subdivision list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Collections.Specialized;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DotNetNuke.Common;
using DotNetNuke.Common.Lists;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Modules.Actions;
using DotNetNuke.Security;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;
using DotNetNuke.Web.Client.ClientResourceManagement;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;
using Fenrotor.Globalization;
using Fenrotor.Globalization.Validation;
using Fenrotor.Web.UI.WebControls;
using Fenrotor.Web.UI.WebUserControls.Dnn;

namespace Fenrotor.Dnn.SolmeTec
{
    /// <summary>
    /// One control serves both the list and the detail screens. Which one shows is decided on each
    /// request by the RecurringSalesOrderID query value.
    /// </summary>
    public class ViewSolmeTecManageRecurringOrder : StorefrontPortalModuleBase, IActionable
    {
        /// <summary>
        /// Used by every country and subdivision lookup to fetch localized names from DNN lists,
        /// which then replace the built-in names before sorting.
        /// </summary>
        private ListController listController;
        /// <summary>
        /// Used to load an order for display and for the ownership checks, and to save it in
        /// SaveLinkButton_Click.
        /// </summary>
        private RecurringSalesOrderController recurringSalesOrderController;

        /// <summary>
        /// Holds success, warning and error messages, added by Page_Load,
        /// PopulateFormWithValidatedAddress and the save handler.
        /// </summary>
        protected System.Web.UI.WebControls.PlaceHolder MessagePlaceHolder;
        /// <summary>
        /// Switches between ListView and DetailsView. It is hidden entirely when a requested order
        /// fails the ownership check.
        /// </summary>
        protected System.Web.UI.WebControls.MultiView ContentMultiView;
        protected System.Web.UI.WebControls.View ListView;
        protected System.Web.UI.WebControls.GridView RecurringSalesOrderGridView;
        protected System.Web.UI.WebControls.ObjectDataSource RecurringSalesOrderObjectDataSource;
        protected System.Web.UI.WebControls.View DetailsView;
        protected System.Web.UI.WebControls.Label GeneralDetailsViewTabLabel;
        protected System.Web.UI.WebControls.Label ShippingDetailsViewTabLabel;
        protected System.Web.UI.WebControls.Label PaymentDetailsViewTabLabel;
        protected System.Web.UI.WebControls.Panel GeneralDetailsViewPanel;
        protected DotNetNuke.UI.UserControls.LabelControl StatusLabelControl;
        protected System.Web.UI.WebControls.DropDownList StatusDropDownList;
        protected DotNetNuke.UI.UserControls.LabelControl NextRecurringDateLabelControl;
        protected System.Web.UI.WebControls.Label NextRecurringDateLabel;
        protected DotNetNuke.UI.UserControls.LabelControl CreateDateLabelControl;
        protected System.Web.UI.WebControls.Label CreateDateLabel;
        protected DotNetNuke.UI.UserControls.LabelControl OriginalSalesOrderNumberLabelControl;
        protected System.Web.UI.WebControls.Label OriginalSalesOrderNumberLabel;
        protected DotNetNuke.UI.UserControls.LabelControl ProductVariantIDLabelControl;
        protected System.Web.UI.WebControls.HyperLink ProductVariantIDHyperLink;
        protected DotNetNuke.UI.UserControls.LabelControl QuantityLabelControl;
        protected System.Web.UI.WebControls.Label QuantityLabel;
        protected System.Web.UI.WebControls.Panel ShippingDetailsViewPanel;
        protected DotNetNuke.UI.UserControls.LabelControl ShippingMethodIDLabelControl;
        protected System.Web.UI.WebControls.Label ShippingMethodIDLabel;
        protected DotNetNuke.UI.UserControls.LabelControl UserAddressLabelControl;
        /// <summary>
        /// Its SelectedIndexChanged event is wired in Page_Load and copies a saved address into the
        /// shipping fields.
        /// </summary>
        protected UserAddressDropDownListControl UserAddressDropDownListControl;
        protected DotNetNuke.UI.UserControls.LabelControl ShippingFirstNameLabelControl;
        protected System.Web.UI.WebControls.RequiredFieldValidator ShippingFirstNameRequiredFieldValidator;
        protected System.Web.UI.WebControls.TextBox ShippingFirstNameTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl ShippingLastNameLabelControl;
        protected System.Web.UI.WebControls.RequiredFieldValidator ShippingLastNameRequiredFieldValidator;
        protected System.Web.UI.WebControls.TextBox ShippingLastNameTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl ShippingCompanyLabelControl;
        protected System.Web.UI.WebControls.TextBox ShippingCompanyTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl ShippingCountryLabelControl;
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
        protected System.Web.UI.WebControls.Panel PaymentDetailsViewPanel;
        protected DotNetNuke.UI.UserControls.LabelControl UserPaymentLabelControl;
        protected UserPaymentDropDownListControl UserPaymentDropDownListControl;
        /// <summary>
        /// After saving, its CommandArgument decides where to go: Done follows a present, local
        /// return URL, and anything else reloads the detail page.
        /// </summary>
        protected System.Web.UI.WebControls.LinkButton SaveLinkButton;
        protected Fenrotor.Web.UI.WebUserControls.Dnn.BackControl BackControl;

        /// <summary>
        /// Both controllers are created once per control instance and reused by every method during
        /// the request.
        /// </summary>
        public ViewSolmeTecManageRecurringOrder()
        {
            listController = new ListController();
            recurringSalesOrderController = new RecurringSalesOrderController();
        }

        /// <summary>
        /// Setup that must run on every request comes first: scripts, event wiring and
        /// localization. Only the first GET chooses the view and fills it; postbacks rely on view
        /// state and the event handlers.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // The script manager is registered only when DNN reports AJAX support, which the
            // partial-update script below depends on.
            if (DotNetNuke.Framework.AJAX.IsInstalled())
            {
                DotNetNuke.Framework.AJAX.RegisterScriptManager();
            }

            // Registered under a fixed key, so repeated registrations on one page emit the include
            // only once.
            ScriptManager.RegisterClientScriptInclude(Page, Page.GetType(), "CopyUserPaymentAndUserAddress", ResolveUrl("/Resources/Shared/scripts/CopyUserPaymentAndUserAddress.js"));

            // Binds a click handler to every element with the updatecreditcardnumberandcvv2-button
            // class. The handler calls UpdateCreditCardNumberAndCvv2, which must be defined on the
            // page, and returns false to cancel the element's default action. The final true
            // argument makes the framework add the surrounding script tags.
            ScriptManager.RegisterClientScriptBlock(Page, Page.GetType(), "Fenrotor.Dnn.SolmeTec.ViewSolmeTecManageRecurringOrder",
                @"jQuery(document).ready(function ($) {

                    $('.updatecreditcardnumberandcvv2-button').on('click', function () {
                        UpdateCreditCardNumberAndCvv2();
                        return false;
                    });

                });
                
                /* This function is needed if the javascript function needs to fire after the AJAX update panel is updated. */
                function pageLoad(sender, args) {
                    $(document).ready();
                }", true);

            // Subscriptions made in code are not kept between requests, so this runs on postbacks
            // too. It must be attached before the drop-down raises its change event.
            UserAddressDropDownListControl.SelectedIndexChanged += new EventHandler(UserAddressDropDownListControl_SelectedIndexChanged);

            // Replaces the grid's column header texts with entries from this module's resource
            // file.
            DotNetNuke.Services.Localization.Localization.LocalizeGridView(ref RecurringSalesOrderGridView, LocalResourceFile);

            // Each status item's Value doubles as the resource key for its display text. The same
            // keys are used by RowDataBound for the grid's status column.
            foreach (ListItem li in StatusDropDownList.Items)
            {
                li.Text = Localization.GetString(li.Value, Global.FilePaths.LocalRecurringSalesOrderStatusTypeResourceFile);
            }

            if (!IsPostBack)
            {
                // The save handler sets this cookie before redirecting. It is shown here once and
                // then expired.
                if (Request.Cookies[Global.CookieKeys.MessageSuccess] != null)
                {
                    MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, Request.Cookies[Global.CookieKeys.MessageSuccess].Value, DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.GreenSuccess));

                    // A cookie with the same name and an expiry in the past makes the browser
                    // delete it, so refreshing the page does not show the message again.
                    HttpCookie cookie = new HttpCookie(Global.CookieKeys.MessageSuccess);
                    cookie.Expires = DateTime.UtcNow.AddDays(-1d);
                    Response.SetCookie(cookie);
                }

                // Anonymous visitors get an invisible module. The code below still runs for them.
                Visible = Request.IsAuthenticated;

                // Any value in the query string, including 0, selects the detail view. Only an
                // absent or empty value selects the list.
                if (RecurringSalesOrderID != null)
                {
                    ContentMultiView.SetActiveView(DetailsView);

                    // Both drop-downs are filled with the user's saved entries before PopulateForm
                    // tries to select the order's values in them.
                    UserPaymentDropDownListControl.Populate(UserId, PortalId, false);
                    UserAddressDropDownListControl.Populate(UserId);

                    // An ID of 0 gives a blank form: no record is loaded and no ownership check is
                    // made.
                    if (RecurringSalesOrderID == 0)
                    {
                        PopulateInitialValueForStatus();
                    }
                    else
                    {
                        var recurringSalesOrder = recurringSalesOrderController.GetRecurringSalesOrder(RecurringSalesOrderID.Value);
                        // The order must exist, be in the current portal and belong to the current
                        // user. Otherwise the content is hidden, an invalid-request error is
                        // shown, and the return skips PopulateForm.
                        if (recurringSalesOrder == null || recurringSalesOrder.PortalID != PortalId || recurringSalesOrder.UserID != UserId)
                        {
                            ContentMultiView.Visible = false;
                            MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, Localization.GetString(Global.LocalizedStrings.Message_InvalidRequest, Global.FilePaths.LocalSharedResourceFile), DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
                            return;
                        }

                        PopulateForm(RecurringSalesOrderID.Value);
                    }
                }
                else
                {
                    ContentMultiView.SetActiveView(ListView);

                    // Set here rather than in markup, so the grid binds through the data source
                    // only in list mode. The data source's Selecting event supplies the userID.
                    RecurringSalesOrderGridView.DataSourceID = RecurringSalesOrderObjectDataSource.ID;

                    // Setting the sorting and paging of the GridView.
                    if (!string.IsNullOrEmpty(Request.QueryString[Global.QueryStringKeys.RecurringSalesOrderSortExpression]))
                    {
                        // Both values come from the return URL built in RowDataBound. The
                        // direction is an integer turned into SortDirection, where 0 is Ascending
                        // and 1 is Descending; for example, direction=1 sorts the given expression
                        // descending. A sort expression without a direction value makes int.Parse
                        // throw.
                        RecurringSalesOrderGridView.Sort(Request.QueryString[Global.QueryStringKeys.RecurringSalesOrderSortExpression], (SortDirection)Enum.ToObject(typeof(SortDirection), int.Parse(Request.QueryString[Global.QueryStringKeys.RecurringSalesOrderSortDirection])));
                    }
                    else
                    {
                        // With no sort in the query string, the list is ordered by the second
                        // column's sort expression, descending.
                        RecurringSalesOrderGridView.Sort(RecurringSalesOrderGridView.Columns[1].SortExpression, SortDirection.Descending);
                    }

                    if (!string.IsNullOrEmpty(Request.QueryString[Global.QueryStringKeys.RecurringSalesOrderPageViewIndex]))
                    {
                        // Restores the page the user was on when they opened an order, so
                        // returning from the detail view lands on the same grid page.
                        RecurringSalesOrderGridView.PageIndex = int.Parse(Request.QueryString[Global.QueryStringKeys.RecurringSalesOrderPageViewIndex]);
                    }
                }
            }
        }

        #region PROPERTIES
        /// <summary>
        /// Read again from the query string on every access. An empty or absent value gives null,
        /// and a non-numeric value makes int.Parse throw FormatException.
        /// </summary>
        public int? RecurringSalesOrderID
        {
            get
            {
                return string.IsNullOrEmpty(Request.QueryString[Global.QueryStringKeys.RecurringSalesOrderID]) ? null : (int?)int.Parse(Request.QueryString[Global.QueryStringKeys.RecurringSalesOrderID]);
            }
        }
        #endregion

        #region IActionable
        /// <summary>
        /// Returns an empty collection, so the module adds no entries to the DNN action menu.
        /// </summary>
        public ModuleActionCollection ModuleActions
        {
            get
            {
                ModuleActionCollection actions = new ModuleActionCollection();

                return actions;
            }
        }
        #endregion

        #region GUI Set-Up
        /// <summary>
        /// Clears every detail field and rebuilds the country and subdivision lists. Page_Load
        /// calls it alone for ID 0, and PopulateForm calls it first and then overwrites the fields
        /// with the order's values.
        /// </summary>
        private void PopulateInitialValueForStatus()
        {
            // Form initialization.
            StatusDropDownList.SelectedIndex = -1;
            // Fields without stored values, such as the original order number, stay blank when
            // PopulateForm later fills the form.
            NextRecurringDateLabel.Text = "";
            CreateDateLabel.Text = "";
            OriginalSalesOrderNumberLabel.Text = "";
            ProductVariantIDHyperLink.Text = "";
            ProductVariantIDHyperLink.NavigateUrl = "";
            // A new form starts with a quantity of 1.
            QuantityLabel.Text = "1";
            // An index of -1 clears the selection in both user drop-downs.
            UserPaymentDropDownListControl.SelectedIndex = -1;
            UserAddressDropDownListControl.SelectedIndex = -1;
            ShippingMethodIDLabel.Text = "";
            ShippingFirstNameTextBox.Text = "";
            ShippingLastNameTextBox.Text = "";
            ShippingCompanyTextBox.Text = "";
            ShippingStreetTextBox.Text = "";
            ShippingCityTextBox.Text = "";

            // Each country's built-in name is replaced by the text of its DNN Country list entry,
            // keyed by the alpha-2 code. Countries with no entry keep their built-in name.
            List<Country> countryList = Country.GetCountries();

            // Adds region descriptions to the countries.
            countryList.ForEach(delegate (Country c)
            {
                var country = listController.GetListEntryInfo(Global.ListNames.Country, c.IsoAlpha2Code);
                if (country != null)
                {
                    c.Name = country.Text;
                }
            });

            // Sorting comes after renaming, so the order follows the names actually shown.
            countryList = countryList.OrderBy(c => c.Name).ToList();

            ShippingCountryDropDownList.Items.Clear();

            countryList.ForEach(delegate (Country c)
            {
                ShippingCountryDropDownList.Items.Add(new ListItem(c.Name, c.IsoAlpha2Code));
            });

            // The selected country is the profile's country when one is set, otherwise the portal
            // default. If neither applies, the drop-down keeps its first item.
            if ((UserInfo == null) || (UserInfo.Profile == null) || (string.IsNullOrEmpty(UserInfo.Profile.GetCountryCode())))
            {
                var defaultCountry = Global.GetDefaultCountry(PortalId);
                if (defaultCountry != null)
                {
                    // Checked against the list because assigning a SelectedValue that is not among
                    // the items raises ArgumentOutOfRangeException.
                    if (countryList.Exists(c => c.IsoAlpha2Code == defaultCountry.IsoAlpha2Code))
                    {
                        ShippingCountryDropDownList.SelectedValue = defaultCountry.IsoAlpha2Code;
                        ShippingPostalCodeRequiredFieldValidator.Enabled = defaultCountry.HasPostalCodeSystem;
                    }
                }
            }
            else
            {
                // Here the profile code is assigned without that check, so it must be one of the
                // listed countries for the assignment to succeed.
                Country country = Country.GetCountryByIsoAlpha2Code(UserInfo.Profile.GetCountryCode());
                if (country != null)
                {
                    ShippingCountryDropDownList.SelectedValue = country.IsoAlpha2Code;
                    ShippingPostalCodeRequiredFieldValidator.Enabled = country.HasPostalCodeSystem;
                }
            }

            // Only active subdivisions are listed, for whichever country ended up selected above.
            List<Subdivision> subdivisions = Subdivision.GetActiveSubdivisionsByCountryCode(ShippingCountryDropDownList.SelectedValue);

            // Adds region descriptions to the subdivisions.
            var regionList = listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + ":" + ShippingCountryDropDownList.SelectedValue);
            // Region entries are children of the "Country:" + code list entry. Each one is matched
            // against the subdivision IsoCode from its fourth character on, so an ISO 3166-2 code
            // such as US-CA matches the entry valued CA. An IsoCode shorter than three characters
            // would make Substring throw.
            subdivisions.ForEach(delegate (Subdivision s)
            {
                var region = regionList.Where(c => c.Value == s.IsoCode.Substring(3)).FirstOrDefault();
                if (region != null)
                {
                    s.Name = region.Text;
                }
            });

            // Sorted after the localized names are applied, as with the countries.
            subdivisions = subdivisions.OrderBy(c => c.Name).ToList();

            ShippingSubdivisionDropDownList.Items.Clear();

            // When a subdivision is optional, a leading not-applicable item with an empty value is
            // added, and PopulateObject stores that empty value as null. When it is required, no
            // empty item exists, so one of the subdivisions is always selected.
            if (!Configuration.GeneralProfileSubdivisionRequired)
            {
                ShippingSubdivisionDropDownList.Items.Add(new System.Web.UI.WebControls.ListItem(Localization.GetString(Global.LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), ""));
            }

            subdivisions.ForEach(delegate (Subdivision s)
            {
                ShippingSubdivisionDropDownList.Items.Add(new System.Web.UI.WebControls.ListItem(s.Name, s.IsoCode));
            });

            // The last value set here is true, which replaces the country-based setting made
            // above. PopulateForm sets the validator again from the order's stored country.
            ShippingPostalCodeTextBox.Text = "";
            ShippingPostalCodeRequiredFieldValidator.Enabled = true;
            ShippingPhoneTextBox.Text = "";
            ShippingEmailTextBox.Text = "";
        }

        /// <summary>
        /// Checks the shipping address with the validation method set for the portal and selected
        /// country, and may rewrite the shipping fields in place. It is called only from
        /// PopulateObject, so the rewritten values are the ones saved.
        /// </summary>
        private void PopulateFormWithValidatedAddress()
        {
            AddressValidationMethodController addressValidationMethodController = new AddressValidationMethodController();

            // When no validation method exists for this portal and country, the method returns
            // without touching anything.
            AddressValidationMethod addressValidationMethod = addressValidationMethodController.GetSingleByCountry(PortalId, ShippingCountryDropDownList.SelectedValue);
            if (addressValidationMethod != null)
            {
                // The request is built from what is currently in the shipping fields, not from the
                // stored order.
                ValidationRequest validationRequest = new ValidationRequest();
                validationRequest.Address.City = ShippingCityTextBox.Text;
                validationRequest.Address.CountryCode = ShippingCountryDropDownList.SelectedValue;
                validationRequest.Address.PostalCode = ShippingPostalCodeTextBox.Text;
                validationRequest.Address.Street = ShippingStreetTextBox.Text;
                validationRequest.Address.SubdivisionCode = ShippingSubdivisionDropDownList.SelectedValue;

                ValidationResponse validationResponse = addressValidationMethodController.Validate(addressValidationMethod, validationRequest, PortalId);
                if (validationResponse.Approved)
                {
                    // An approved response with no addresses leaves the fields as typed. Assigning
                    // a returned subdivision code that is not in the list throws, and the save
                    // handler catches it.
                    if (validationResponse.Addresses.Count > 0)
                    {
                        // Just caters for single address validation, we take the first result.

                        ShippingCityTextBox.Text = validationResponse.Addresses[0].City;
                        ShippingPostalCodeTextBox.Text = validationResponse.Addresses[0].PostalCode;
                        ShippingStreetTextBox.Text = validationResponse.Addresses[0].Street;
                        ShippingSubdivisionDropDownList.SelectedValue = validationResponse.Addresses[0].SubdivisionCode;
                    }
                }
                else
                {
                    // Alternatives are joined with HTML line breaks. For example, two suggested
                    // addresses A and B give "A<br />B<br />".
                    string validationAlternatives = "";
                    foreach (var address in validationResponse.Addresses)
                    {
                        validationAlternatives = validationAlternatives + address.AddressSingleLine + "<br />";
                    }

                    // NotApproved severity throws, which aborts PopulateObject and the Update
                    // call, and the save handler shows the message. Warning severity adds a yellow
                    // message and lets the save go ahead. Any other severity does neither.
                    if (addressValidationMethod.ValidationSeverity == (int)AddressValidationSeverityType.NotApproved)
                    {
                        // The placeholders receive the entered address as one line, the service's
                        // message, and the alternatives.
                        throw new Exception(string.Format(Localization.GetString(Global.LocalizedStrings.Message_AddressValidationInvalid, Global.FilePaths.LocalSharedResourceFile), validationRequest.Address.AddressSingleLine, validationResponse.Message, validationAlternatives));
                    }
                    else if (addressValidationMethod.ValidationSeverity == (int)AddressValidationSeverityType.Warning)
                    {
                        MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, string.Format(Localization.GetString(Global.LocalizedStrings.Message_AddressValidationInvalid, Global.FilePaths.LocalSharedResourceFile), validationRequest.Address.AddressSingleLine, validationResponse.Message, validationAlternatives), DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.YellowWarning));
                    }
                }
            }
        }

        /// <summary>
        /// Validation runs first, so corrected address values are what gets copied. If it throws,
        /// the object is left unchanged. Quantity, product, shipping method and dates are not taken
        /// from the form and keep their loaded values.
        /// </summary>
        private void PopulateObject(RecurringSalesOrder recurringSalesOrder)
        {
            PopulateFormWithValidatedAddress();

            // An empty selected value in either drop-down makes int.Parse throw FormatException,
            // which the save handler reports.
            recurringSalesOrder.Status = int.Parse(StatusDropDownList.SelectedValue);
            recurringSalesOrder.UserPaymentID = int.Parse(UserPaymentDropDownListControl.SelectedValue);
            recurringSalesOrder.ShippingFirstName = ShippingFirstNameTextBox.Text;
            recurringSalesOrder.ShippingLastName = ShippingLastNameTextBox.Text;
            recurringSalesOrder.ShippingCompany = ShippingCompanyTextBox.Text;
            recurringSalesOrder.ShippingStreet = ShippingStreetTextBox.Text;
            recurringSalesOrder.ShippingCity = ShippingCityTextBox.Text;
            recurringSalesOrder.ShippingCountryCode = ShippingCountryDropDownList.SelectedValue;
            // The empty not-applicable item is stored as null rather than as an empty code.
            recurringSalesOrder.ShippingSubdivisionCode = (ShippingSubdivisionDropDownList.SelectedValue == "") ? null : ShippingSubdivisionDropDownList.SelectedValue;
            recurringSalesOrder.ShippingPostalCode = ShippingPostalCodeTextBox.Text;
            recurringSalesOrder.ShippingPhone = ShippingPhoneTextBox.Text;
            recurringSalesOrder.ShippingEmail = ShippingEmailTextBox.Text;
            // Stored in UTC, in line with CreateDate, which PopulateForm converts from UTC for
            // display.
            recurringSalesOrder.UpdateDate = DateTime.UtcNow;
        }

        /// <summary>
        /// The list shows the signed-in user's own records: the data source's userID is this
        /// module's user.
        /// </summary>
        protected void RecurringSalesOrderObjectDataSource_Selecting(object sender, ObjectDataSourceSelectingEventArgs e)
        {
            // The key must match the parameter name of the data source's select method, which is
            // how the grid stays limited to this user's orders.
            e.InputParameters["userID"] = this.UserId;
        }

        /// <summary>
        /// Only data rows are handled; header, footer and pager rows are skipped. Each row triggers
        /// separate lookups of its product variant, product and payment, and a missing record makes
        /// the property access throw.
        /// </summary>
        protected void RecurringSalesOrderGridView_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                RecurringSalesOrder recurringSalesOrder = (RecurringSalesOrder)e.Row.DataItem;

                HyperLink recurringSalesOrderNumberHyperLink = (HyperLink)e.Row.FindControl("RecurringSalesOrderNumberHyperLink");
                // Captures the grid's current page index, sort direction as an integer and sort
                // expression. For example, page 2 sorted descending gives a direction of "1".
                // Page_Load reads these back when the user returns.
                string returnUrl = Global.RouteUrl(new NameValueCollection { { Global.QueryStringKeys.RecurringSalesOrderPageViewIndex, RecurringSalesOrderGridView.PageIndex.ToString() }, { Global.QueryStringKeys.RecurringSalesOrderSortDirection, ((int)RecurringSalesOrderGridView.SortDirection).ToString() }, { Global.QueryStringKeys.RecurringSalesOrderSortExpression, RecurringSalesOrderGridView.SortExpression } });
                // The detail link carries the order ID plus the return URL, which the save handler
                // follows after a Done click.
                recurringSalesOrderNumberHyperLink.NavigateUrl = Global.RouteUrl(new NameValueCollection { { Global.QueryStringKeys.RecurringSalesOrderID, recurringSalesOrder.RecurringSalesOrderID.ToString() }, { Global.QueryStringKeys.ReturnUrl, returnUrl } });

                // The numeric status is used as the resource key, the same keys used for the
                // status drop-down items.
                e.Row.Cells[2].Text = Localization.GetString(recurringSalesOrder.Status.ToString(), Global.FilePaths.LocalRecurringSalesOrderStatusTypeResourceFile);

                // Set the color in the GridView.
                if (recurringSalesOrder.Status == (int)RecurringSalesOrderStatusType.ApprovedActive)
                {
                    // Each status matches at most one of these tests, so the separate if blocks
                    // never overwrite one another's color. Other statuses keep the grid's default
                    // background.
                    e.Row.Cells[2].BackColor = Color.SkyBlue;
                }
                else if (recurringSalesOrder.Status == (int)RecurringSalesOrderStatusType.ApprovedCancel)
                {
                    e.Row.Cells[2].BackColor = Color.Khaki;
                }

                if (recurringSalesOrder.Status == (int)RecurringSalesOrderStatusType.ApprovedHold)
                {
                    e.Row.Cells[2].BackColor = Color.HotPink;
                }

                if (recurringSalesOrder.Status == (int)RecurringSalesOrderStatusType.ApprovedEnd)
                {
                    e.Row.Cells[2].BackColor = Color.Red;
                }

                // The product is reached through the variant's ProductID, so the variant must be
                // loaded first.
                var productVariant = new ProductVariantController().GetProductVariant(recurringSalesOrder.ProductVariantID);
                var product = new ProductController().GetProduct(productVariant.ProductID);
                ((HyperLink)e.Row.Cells[3].Controls[0]).Text = product.Name.GetValue() + (string.IsNullOrEmpty(productVariant.Name.GetValue()) ? "" : " - " + productVariant.Name.GetValue());
                // Only a published variant gets a link; otherwise the cell shows the name alone.
                // ProductDetailUrl, when set, holds a tab ID that is parsed as an integer.
                // Otherwise the portal's default product-detail tab is used.
                if (productVariant.Published)
                {
                    ((HyperLink)e.Row.Cells[3].Controls[0]).NavigateUrl = Globals.NavigateURL(string.IsNullOrEmpty(product.ProductDetailUrl) ? Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.ProductDetail, true) : Util.GetLocalizedTabID(int.Parse(product.ProductDetailUrl), PortalId), "", new string[] { Global.QueryStringKeys.ProductID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(), string.IsNullOrEmpty(product.UrlName.GetValue()) ? product.Name.GetValue() : product.UrlName.GetValue())), Global.QueryStringKeys.ProductVariantID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(productVariant.ProductVariantID.ToString(), productVariant.GetLocalizedUrlNameOrDefault())) });
                }

                // Shows the localized payment method name. Cards append their card hint and
                // vouchers their voucher hint; other methods show the name alone.
                var userPayment = new UserPaymentController().GetUserPayment(recurringSalesOrder.UserPaymentID);
                e.Row.Cells[4].Text = Localization.GetString(userPayment.PaymentMethod.ToString(), Global.FilePaths.LocalPaymentMethodTypeResourceFile);

                if (userPayment.PaymentMethod == (int)PaymentMethodType.Card)
                {
                    e.Row.Cells[4].Text += " - " + userPayment.CreditCardHint;
                }
                else if (userPayment.PaymentMethod == (int)PaymentMethodType.Voucher)
                {
                    e.Row.Cells[4].Text += " - " + userPayment.VoucherHint;
                }
            }
        }

        /// <summary>
        /// Expects an order that Page_Load has already checked for existence and ownership. It
        /// first resets the form, then limits the status choices to the transitions the
        /// configuration allows, then copies the order's values into the fields.
        /// </summary>
        private void PopulateForm(int recurringSalesOrderID)
        {
            // Must come first, because it builds the country and subdivision lists that the
            // order's stored codes are selected in below.
            PopulateInitialValueForStatus();

            // Gets the relevant values from the database.
            var recurringSalesOrder = recurringSalesOrderController.GetRecurringSalesOrder(recurringSalesOrderID);
            // Both the variant and its product are needed, for the minimum-repeat rule and for the
            // product link.
            var productVariant = new ProductVariantController().GetProductVariant(recurringSalesOrder.ProductVariantID);
            var product = new ProductController().GetProduct(productVariant.ProductID);

            // Disable all statuses.
            foreach (ListItem li in StatusDropDownList.Items)
            {
                // Every status starts disabled and only permitted targets are re-enabled. Disabled
                // items are left out of the rendered drop-down, so the customer cannot pick any
                // other status.
                li.Enabled = false;
            }

            // Enable statuses a customer can change to.
            if (Configuration.RecurringSalesOrderCustomerSetStatusActiveActive)
            {
                // Going back to Active is allowed only from Cancel or Hold, and only when the
                // configuration permits it.
                if (recurringSalesOrder.Status == (int)RecurringSalesOrderStatusType.ApprovedCancel || recurringSalesOrder.Status == (int)RecurringSalesOrderStatusType.ApprovedHold)
                {
                    StatusDropDownList.Items.FindByValue(((int)RecurringSalesOrderStatusType.ApprovedActive).ToString()).Enabled = true;
                }
            }
            // Cancel and Hold become available only once the minimum repeat count is reached, or
            // when the variant has none. For example, with all flags on, RecurringMinRepeat 3 and
            // status Hold: at RepeatCount 2 the choices are Active and the current Hold; at
            // RepeatCount 3, Cancel is added.
            if ((productVariant.RecurringMinRepeat == null) || (recurringSalesOrder.RepeatCount >= productVariant.RecurringMinRepeat.Value))
            {
                if (Configuration.RecurringSalesOrderCustomerSetStatusCancelActive)
                {
                    if (recurringSalesOrder.Status == (int)RecurringSalesOrderStatusType.ApprovedActive || recurringSalesOrder.Status == (int)RecurringSalesOrderStatusType.ApprovedHold)
                    {
                        StatusDropDownList.Items.FindByValue(((int)RecurringSalesOrderStatusType.ApprovedCancel).ToString()).Enabled = true;
                    }
                }
                if (Configuration.RecurringSalesOrderCustomerSetStatusHoldActive)
                {
                    if (recurringSalesOrder.Status == (int)RecurringSalesOrderStatusType.ApprovedActive)
                    {
                        StatusDropDownList.Items.FindByValue(((int)RecurringSalesOrderStatusType.ApprovedHold).ToString()).Enabled = true;
                    }
                }
            }

            // Enable current status.
            StatusDropDownList.SelectedValue = recurringSalesOrder.Status.ToString();
            // The current status is always enabled, even when it is not a permitted target, so the
            // selection made above stays valid and renders.
            StatusDropDownList.Items.FindByValue(recurringSalesOrder.Status.ToString()).Enabled = true;

            // Formatted as a short date with no time zone conversion, unlike CreateDate below.
            NextRecurringDateLabel.Text = recurringSalesOrder.NextRecurringDate.ToString("d");
            // CreateDate is stored in UTC and shown in the portal's time zone, using the general
            // short date-time format.
            CreateDateLabel.Text = TimeZoneInfo.ConvertTimeFromUtc(recurringSalesOrder.CreateDate, PortalSettings.TimeZone).ToString("g");

            // Without an original order, the label keeps the blank value set by the reset.
            if (recurringSalesOrder.OriginalSalesOrderID != null)
            {
                var originalSalesOrder = new SalesOrderController().GetSalesOrder(recurringSalesOrder.OriginalSalesOrderID.Value);
                OriginalSalesOrderNumberLabel.Text = originalSalesOrder.SalesOrderNumber;
            }

            ProductVariantIDHyperLink.Text = product.Name.GetValue() + (string.IsNullOrEmpty(productVariant.Name.GetValue()) ? "" : " - " + productVariant.Name.GetValue());
            // GetProductUrl returns an empty string for an unpublished product, which leaves the
            // name with no link.
            ProductVariantIDHyperLink.NavigateUrl = GetProductUrl(product, productVariant);
            QuantityLabel.Text = recurringSalesOrder.Quantity.ToString();
            if (UserPaymentDropDownListControl.Items.FindByValue(recurringSalesOrder.UserPaymentID.ToString()) != null) //  Checks if the item has been deleted.
            {
                UserPaymentDropDownListControl.SelectedValue = recurringSalesOrder.UserPaymentID.ToString();
            }
            // A null shipping method leaves the label empty. Otherwise the method's name is
            // resolved in the current content locale.
            ShippingMethodIDLabel.Text = (recurringSalesOrder.ShippingMethodID == null) ? "" : ContentLocale.GetValue(new ShippingMethodController().GetShippingMethod(recurringSalesOrder.ShippingMethodID.Value).Name);
            ShippingFirstNameTextBox.Text = recurringSalesOrder.ShippingFirstName;
            ShippingLastNameTextBox.Text = recurringSalesOrder.ShippingLastName;
            ShippingCompanyTextBox.Text = recurringSalesOrder.ShippingCompany;
            ShippingStreetTextBox.Text = recurringSalesOrder.ShippingStreet;
            ShippingCityTextBox.Text = recurringSalesOrder.ShippingCity;

            // This uses all subdivisions, not only active ones, so an order's stored code is still
            // found in the list after its subdivision is deactivated. With no stored country, the
            // lists built by the reset stay in place.
            if (!string.IsNullOrEmpty(recurringSalesOrder.ShippingCountryCode))
            {
                ShippingCountryDropDownList.SelectedValue = recurringSalesOrder.ShippingCountryCode;
                List<Subdivision> subdivisions = Subdivision.GetSubdivisionsByCountryCode(recurringSalesOrder.ShippingCountryCode);

                // Adds region descriptions to the subdivisions.
                var regionList = listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + ":" + recurringSalesOrder.ShippingCountryCode);
                subdivisions.ForEach(delegate (Subdivision s)
                {
                    var region = regionList.Where(c => c.Value == s.IsoCode.Substring(3)).FirstOrDefault();
                    if (region != null)
                    {
                        s.Name = region.Text;
                    }
                });

                subdivisions = subdivisions.OrderBy(c => c.Name).ToList();

                ShippingSubdivisionDropDownList.Items.Clear();

                if (!Configuration.GeneralProfileSubdivisionRequired)
                {
                    ShippingSubdivisionDropDownList.Items.Add(new System.Web.UI.WebControls.ListItem(Localization.GetString(Global.LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), ""));
                }

                subdivisions.ForEach(delegate (Subdivision s)
                {
                    ShippingSubdivisionDropDownList.Items.Add(new System.Web.UI.WebControls.ListItem(s.Name, s.IsoCode));
                });
            }
            // An empty stored code assigns null. A non-empty code must be present in the rebuilt
            // list for the assignment to succeed.
            ShippingSubdivisionDropDownList.SelectedValue = string.IsNullOrEmpty(recurringSalesOrder.ShippingSubdivisionCode) ? null : recurringSalesOrder.ShippingSubdivisionCode;
            ShippingPostalCodeTextBox.Text = recurringSalesOrder.ShippingPostalCode;
            if (!string.IsNullOrEmpty(recurringSalesOrder.ShippingCountryCode))
            {
                // The postal-code requirement follows the order's stored country. Without one, it
                // stays as the reset left it.
                ShippingPostalCodeRequiredFieldValidator.Enabled = Country.GetCountryByIsoAlpha2Code(recurringSalesOrder.ShippingCountryCode).HasPostalCodeSystem;
            }
            ShippingPhoneTextBox.Text = recurringSalesOrder.ShippingPhone;
            ShippingEmailTextBox.Text = recurringSalesOrder.ShippingEmail;
        }

        /// <summary>
        /// Returns a product-detail link for a published product, or an empty string otherwise. The
        /// tab comes from ProductDetailUrl parsed as a tab ID, falling back to the default
        /// product-detail tab. The product and variant IDs are passed through
        /// Util.OptimizeQueryValue together with their URL names, then URL-encoded.
        /// </summary>
        private string GetProductUrl(Product product, ProductVariant productVariant)
        {
            if (product.Published)
            {
                string[] parms = new string[]{ Global.QueryStringKeys.ProductID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(), string.IsNullOrEmpty(product.UrlName.GetValue()) ? product.Name.GetValue() : product.UrlName.GetValue())),
                                                Global.QueryStringKeys.ProductVariantID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(productVariant.ProductVariantID.ToString(), productVariant.GetLocalizedUrlNameOrDefault())) };
                return Globals.NavigateURL(string.IsNullOrEmpty(product.ProductDetailUrl) ? Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.ProductDetail, true) : Util.GetLocalizedTabID(int.Parse(product.ProductDetailUrl), PortalId), "", parms);
            }
            return "";
        }
        #endregion

        /// <summary>
        /// Copies the chosen saved address into every shipping field and rebuilds the subdivision
        /// list for that address's country. Typed values are overwritten.
        /// </summary>
        protected void UserAddressDropDownListControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The empty item leaves the current fields untouched.
            if (UserAddressDropDownListControl.SelectedValue != "")
            {
                // Sets the relevant values from the database.
                var userAddress = new UserAddressController().GetUserAddress(int.Parse(UserAddressDropDownListControl.SelectedValue));

                ShippingFirstNameTextBox.Text = userAddress.FirstName;
                ShippingLastNameTextBox.Text = userAddress.LastName;
                ShippingCompanyTextBox.Text = userAddress.Company;
                ShippingStreetTextBox.Text = userAddress.Street;
                ShippingCityTextBox.Text = userAddress.City;
                ShippingCountryDropDownList.SelectedValue = userAddress.CountryCode;

                // Like PopulateForm, this lists all subdivisions, so a saved address with an
                // inactive subdivision can still be selected.
                List<Subdivision> subdivisions = Subdivision.GetSubdivisionsByCountryCode(userAddress.CountryCode);

                // Adds region descriptions to the subdivisions.
                var regionList = listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + ":" + userAddress.CountryCode);
                subdivisions.ForEach(delegate (Subdivision s)
                {
                    var region = regionList.Where(c => c.Value == s.IsoCode.Substring(3)).FirstOrDefault();
                    if (region != null)
                    {
                        s.Name = region.Text;
                    }
                });

                subdivisions = subdivisions.OrderBy(c => c.Name).ToList();

                ShippingSubdivisionDropDownList.Items.Clear();

                if (!Configuration.GeneralProfileSubdivisionRequired)
                {
                    ShippingSubdivisionDropDownList.Items.Add(new System.Web.UI.WebControls.ListItem(Localization.GetString(Global.LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), ""));
                }

                subdivisions.ForEach(delegate (Subdivision s)
                {
                    ShippingSubdivisionDropDownList.Items.Add(new System.Web.UI.WebControls.ListItem(s.Name, s.IsoCode));
                });

                // An empty saved code assigns null.
                ShippingSubdivisionDropDownList.SelectedValue = string.IsNullOrEmpty(userAddress.SubdivisionCode) ? null : userAddress.SubdivisionCode;

                ShippingPostalCodeTextBox.Text = userAddress.PostalCode;
                // Re-enables or disables the postal-code requirement for the address's country, as
                // the country drop-down handler does.
                ShippingPostalCodeRequiredFieldValidator.Enabled = Country.GetCountryByIsoAlpha2Code(userAddress.CountryCode).HasPostalCodeSystem;
                ShippingPhoneTextBox.Text = userAddress.Phone;
                ShippingEmailTextBox.Text = userAddress.Email;
            }
        }

        #region Events
        /// <summary>
        /// The only write path. Every failure inside the try, such as a missing ID, a failed
        /// address validation or a parse error, ends up as a red message on the same page instead
        /// of an error page.
        /// </summary>
        protected void SaveLinkButton_Click(object sender, EventArgs e)
        {
            try
            {
                // The order is loaded again and ownership is re-checked on every save, rather than
                // relying on the check made when the page was first shown. A missing ID makes
                // .Value throw InvalidOperationException, which the catch reports.
                RecurringSalesOrder recurringSalesOrder = recurringSalesOrderController.GetRecurringSalesOrder(RecurringSalesOrderID.Value);
                if (recurringSalesOrder == null || recurringSalesOrder.PortalID != PortalId || recurringSalesOrder.UserID != UserId)
                {
                    ContentMultiView.Visible = false;
                    MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, Localization.GetString(Global.LocalizedStrings.Message_InvalidRequest, Global.FilePaths.LocalSharedResourceFile), DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
                    return;
                }

                // Copy the form values into the object.
                PopulateObject(recurringSalesOrder);

                // Runs only after PopulateObject returns normally, so an address rejected by
                // validation is never saved.
                recurringSalesOrderController.Update(recurringSalesOrder);

                // The return URL is followed only for a Done click, when it is present, and when
                // IsLocalUrl accepts it. No success cookie is set on that path.
                if (((LinkButton)sender).CommandArgument == "Done" && !string.IsNullOrEmpty(Request.QueryString[Global.QueryStringKeys.ReturnUrl]) && IsLocalUrl(Request.QueryString[Global.QueryStringKeys.ReturnUrl]))
                {
                    // Passing false does not end the response, so no ThreadAbortException reaches
                    // the surrounding catch. The rest of the page lifecycle still runs.
                    Response.Redirect(Request.QueryString[Global.QueryStringKeys.ReturnUrl], false);
                }
                else
                {
                    // Read and expired by Page_Load on the GET that follows the redirect.
                    Response.SetCookie(new HttpCookie(Global.CookieKeys.MessageSuccess, Localization.GetString(Global.LocalizedStrings.Message_SavedSuccess, Global.FilePaths.LocalSharedResourceFile)));

                    // Reloads the same order's detail page, keeping the current query string
                    // values, including any return URL, along with the order ID.
                    Response.Redirect(Global.RouteUrl(new NameValueCollection { { Global.QueryStringKeys.RecurringSalesOrderID, recurringSalesOrder.RecurringSalesOrderID.ToString() } }, Request.QueryString), false);
                }
            }
            catch (Exception ex)
            {
                // Logs the exception through DNN and shows its message; for validation failures,
                // this is the localized address message.
                Exceptions.ProcessModuleLoadException(ex.Message, this, ex, false);
                MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, ex.Message, DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
            }
        }

        private bool IsLocalUrl(string url)
        {
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.RelativeOrAbsolute, out uri))
            {
                return false;
            }
            if (!uri.IsAbsoluteUri)
            {
                // A relative URL is still refused when it starts with "//", "/\" or "\", because
                // browsers can resolve such forms against another host.
                return !url.StartsWith("//") && !url.StartsWith("/\\") && !url.StartsWith("\\");
            }
            // An absolute URL must use http or https and have the same host as the current
            // request, compared without regard to case. The port is not compared.
            return (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps) && string.Equals(uri.Host, Request.Url.Host, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Sets the postal-code requirement for the newly chosen country and rebuilds the
        /// subdivision list with that country's active subdivisions. The subdivision selection
        /// falls back to the first item of the new list.
        /// </summary>
        protected void ShippingCountryDropDownList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A code with no matching country would leave country null and make the next line
            // throw.
            Country country = Country.GetCountryByIsoAlpha2Code(ShippingCountryDropDownList.SelectedValue);
            ShippingPostalCodeRequiredFieldValidator.Enabled = country.HasPostalCodeSystem;

            List<Subdivision> subdivisions = Subdivision.GetActiveSubdivisionsByCountryCode(ShippingCountryDropDownList.SelectedValue);

            // Adds region descriptions to the subdivisions.
            var regionList = listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + ":" + ShippingCountryDropDownList.SelectedValue);
            subdivisions.ForEach(delegate (Subdivision s)
            {
                var region = regionList.Where(c => c.Value == s.IsoCode.Substring(3)).FirstOrDefault();
                if (region != null)
                {
                    s.Name = region.Text;
                }
            });

            subdivisions = subdivisions.OrderBy(c => c.Name).ToList();

            ShippingSubdivisionDropDownList.Items.Clear();

            if (!Configuration.GeneralProfileSubdivisionRequired)
            {
                ShippingSubdivisionDropDownList.Items.Add(new System.Web.UI.WebControls.ListItem(Localization.GetString(Global.LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), ""));
            }

            subdivisions.ForEach(delegate (Subdivision s)
            {
                ShippingSubdivisionDropDownList.Items.Add(new System.Web.UI.WebControls.ListItem(s.Name, s.IsoCode));
            });
        }
        #endregion
    }
}
