/*
 * Lets a signed-in user list, add, edit and delete their own postal addresses in a DNN portal
 * module, switching between a sortable, pageable grid and an edit form inside one MultiView. On
 * first load the UserAddressID query value picks the mode: absent shows the grid, 0 opens an empty
 * form, and any other value loads that record once it is shown to belong to the current portal and
 * user. The form's country and subdivision lists come from shared globalization data, renamed from
 * DNN list entries and sorted by name. Saving runs in one transaction that moves the primary
 * billing and shipping flags, validates the address, then inserts or updates and redirects. A
 * cookie carries the success message across that redirect.
 */
namespace Fenrotor.Dnn.SolmeTec
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Transactions;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    public class ViewSolmeTecManageAddress : StorefrontPortalModuleBase, DotNetNuke.Entities.Modules.IActionable
    {
        #region Constructors

        /// <summary>
        /// Creates the two controllers once per control instance, so every handler in this request
        /// can use them.
        /// </summary>
        public ViewSolmeTecManageAddress()
        {
            this.listController = new DotNetNuke.Common.Lists.ListController();
            this.userAddressController = new Fenrotor.Business.Fenrotor.SolmeTec.UserAddressController();
        }

        #endregion

        #region Fields

        /// <summary>
        /// Used for DNN list lookups that replace country and region names with the portal's own
        /// list entries, and to name the country of each grid row.
        /// </summary>
        private DotNetNuke.Common.Lists.ListController listController;
        /// <summary>
        /// Used only by Page_Load to fetch the requested record for the ownership check. The save,
        /// delete and details-load paths each create their own controller.
        /// </summary>
        private Fenrotor.Business.Fenrotor.SolmeTec.UserAddressController userAddressController;

        #endregion

        #region Controls

        /// <summary>
        /// Receives every module message this control shows: the success text carried in the
        /// cookie, invalid-request errors, address validation warnings and exceptions caught while
        /// saving.
        /// </summary>
        protected System.Web.UI.WebControls.PlaceHolder MessagePlaceHolder;
        protected System.Web.UI.WebControls.MultiView ContentMultiView;
        /// <summary>
        /// The list view and the details view below are the two panes of ContentMultiView.
        /// Page_Load activates one of them based on UserAddressID.
        /// </summary>
        protected System.Web.UI.WebControls.View ListView;
        protected System.Web.UI.WebControls.GridView UserAddressGridView;
        protected System.Web.UI.WebControls.ObjectDataSource UserAddressObjectDataSource;
        protected System.Web.UI.WebControls.HyperLink AddHyperLink;
        protected System.Web.UI.WebControls.View DetailsView;
        protected System.Web.UI.WebControls.Label GeneralDetailsViewTabLabel;
        protected System.Web.UI.WebControls.Panel GeneralDetailsViewPanel;
        protected DotNetNuke.UI.UserControls.LabelControl PrimaryLabelControl;
        protected System.Web.UI.WebControls.CheckBox PrimaryBillingCheckBox;
        protected System.Web.UI.WebControls.CheckBox PrimaryShippingCheckBox;
        protected DotNetNuke.UI.UserControls.LabelControl FirstNameLabelControl;
        protected System.Web.UI.WebControls.RequiredFieldValidator FirstNameRequiredFieldValidator;
        protected System.Web.UI.WebControls.TextBox FirstNameTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl LastNameLabelControl;
        protected System.Web.UI.WebControls.RequiredFieldValidator LastNameRequiredFieldValidator;
        protected System.Web.UI.WebControls.TextBox LastNameTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl CompanyLabelControl;
        protected System.Web.UI.WebControls.TextBox CompanyTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl CountryLabelControl;
        protected System.Web.UI.WebControls.RequiredFieldValidator CountryRequiredFieldValidator;
        protected System.Web.UI.WebControls.DropDownList CountryDropDownList;
        protected DotNetNuke.UI.UserControls.LabelControl StreetLabelControl;
        protected System.Web.UI.WebControls.RequiredFieldValidator StreetRequiredFieldValidator;
        protected System.Web.UI.WebControls.RegularExpressionValidator StreetRegularExpressionValidator;
        protected System.Web.UI.WebControls.TextBox StreetTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl CityLabelControl;
        protected System.Web.UI.WebControls.RequiredFieldValidator CityRequiredFieldValidator;
        protected System.Web.UI.WebControls.TextBox CityTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl SubdivisionLabelControl;
        protected System.Web.UI.WebControls.DropDownList SubdivisionDropDownList;
        protected DotNetNuke.UI.UserControls.LabelControl PostalCodeLabelControl;
        protected System.Web.UI.WebControls.RequiredFieldValidator PostalCodeRequiredFieldValidator;
        protected System.Web.UI.WebControls.TextBox PostalCodeTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl PhoneLabelControl;
        protected System.Web.UI.WebControls.RequiredFieldValidator PhoneRequiredFieldValidator;
        protected System.Web.UI.WebControls.TextBox PhoneTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl EmailLabelControl;
        protected System.Web.UI.WebControls.RegularExpressionValidator EmailRegularExpressionValidator;
        protected System.Web.UI.WebControls.TextBox EmailTextBox;
        protected System.Web.UI.WebControls.LinkButton SaveLinkButton;
        protected Fenrotor.Web.UI.WebUserControls.Dnn.BackControl BackControl;

        #endregion

        #region Properties

        /// <summary>
        /// Parsed from the query string on every read. A missing or empty value gives null, meaning
        /// list mode. A value that is not an integer makes int.Parse throw a FormatException.
        /// </summary>
        public int? UserAddressID
        {
            get
            {
                if (string.IsNullOrEmpty(Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.UserAddressID]))
                {
                    return null;
                }
                else
                {
                    return int.Parse(Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.UserAddressID]);
                }
            }
        }

        /// <summary>
        /// Returns a new, empty collection, so the module adds no entries to the DNN action menu.
        /// </summary>
        public DotNetNuke.Entities.Modules.Actions.ModuleActionCollection ModuleActions
        {
            get
            {
                DotNetNuke.Entities.Modules.Actions.ModuleActionCollection actions = new DotNetNuke.Entities.Modules.Actions.ModuleActionCollection();
                return actions;
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Script registration and grid localization run on every request, postbacks included.
        /// Everything that decides mode and loads content runs only on the first load, and
        /// postbacks rely on view state for it.
        /// </summary>
        protected void Page_Load(object sender, System.EventArgs e)
        {
            // Script Manager
            ScriptManager.RegisterClientScriptInclude(
                this.Page,
                this.Page.GetType(),
                "Fenrotor.Dnn.SolmeTec.Framework",
                this.ResolveUrl("~/DesktopModules/Fenrotor_Dnn_Fenrotor/Library/Fenrotor/Fenrotor.Dnn.SolmeTec.Framework.min.js"));
            // The key passed with the page type lets ScriptManager emit the block only once per
            // page. The script only makes sure the nested namespace objects exist on window.
            ScriptManager.RegisterClientScriptBlock(
                this.Page,
                this.Page.GetType(),
                "Fenrotor.Dnn.SolmeTec.ViewSolmeTecManageAddress",
                @"if (!window.Fenrotor) {window.Fenrotor = {};}" +
                @"if (!window.Fenrotor.Dnn) {window.Fenrotor.Dnn = {};}" +
                @"if (!window.Fenrotor.Dnn.SolmeTec) {window.Fenrotor.Dnn.SolmeTec = {};}" +
                @"if (!window.Fenrotor.Dnn.SolmeTec.ViewSolmeTecManageCart) {window.Fenrotor.Dnn.SolmeTec.ViewSolmeTecManageAddress = {};}" +
                @"window.Fenrotor.Dnn.SolmeTec.ViewSolmeTecManageAddress.ClientID = function (viewSolmeTecManageAddress) {" +
                @"  var that = this;" +
                "}", true);

            // Localization
            DotNetNuke.Services.Localization.Localization.LocalizeGridView(ref this.UserAddressGridView, this.LocalResourceFile);

            // The code below sets up messages, visibility and the active view on the first GET
            // only. On postbacks the event handlers take over, and the controls keep their state
            // from view state.
            if (!this.IsPostBack)
            {
                #region  Display Messages

                // SaveLinkButton_Click stores the success text in this cookie just before it
                // redirects. Here the text is shown once, and the cookie is then overwritten with
                // an expiry in the past so the browser drops it and a refresh does not repeat the
                // message.
                if (this.Request.Cookies[Fenrotor.Business.Fenrotor.SolmeTec.Global.CookieKeys.MessageSuccess] != null)
                {
                    this.MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(
                        null, this.Request.Cookies[Fenrotor.Business.Fenrotor.SolmeTec.Global.CookieKeys.MessageSuccess].Value,
                        DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.GreenSuccess));

                    this.Response.SetCookie(new HttpCookie(
                        Fenrotor.Business.Fenrotor.SolmeTec.Global.CookieKeys.MessageSuccess)
                    {
                        Expires = DateTime.UtcNow.AddDays(-1)
                    });
                }

                #endregion

                #region Permission Checks

                // Anonymous visitors get the whole control hidden. Everything else in the method
                // works from UserId, which belongs to the signed-in user.
                this.Visible = this.Request.IsAuthenticated;

                #endregion

                #region Content Loading

                // List mode. The grid is bound declaratively through the ObjectDataSource, whose
                // Selecting handler limits rows to the current user.
                if (this.UserAddressID == null)
                {
                    this.ContentMultiView.SetActiveView(this.ListView);
                    // The data source is attached before Sort and PageIndex are set, so both apply
                    // to the bound data.
                    this.UserAddressGridView.DataSourceID = this.UserAddressObjectDataSource.ID;

                    // Sorting
                    if (!string.IsNullOrEmpty(this.Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.UserAddressSortExpression]))
                    {
                        // The sort expression and direction come back in the return URL that
                        // RowDataBound builds for each edit link. The direction is stored as the
                        // integer value of SortDirection, where 0 is Ascending and 1 is
                        // Descending.
                        this.UserAddressGridView.Sort(this.Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.UserAddressSortExpression],
                            (SortDirection)Enum.ToObject(typeof(SortDirection), int.Parse(this.Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.UserAddressSortDirection])));
                    }
                    else
                    {
                        // With no sort in the query string, the list sorts ascending by the
                        // expression of column 2, which is the name cell that RowDataBound fills.
                        this.UserAddressGridView.Sort(this.UserAddressGridView.Columns[2].SortExpression, SortDirection.Ascending);
                    }

                    // Paging
                    if (!string.IsNullOrEmpty(this.Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.UserAddressPageViewIndex]))
                    {
                        // Restores the page the user was on before opening a record. For example,
                        // a return URL carrying page index 2 reopens the third page.
                        this.UserAddressGridView.PageIndex = int.Parse(this.Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.UserAddressPageViewIndex]);
                    }

                    // A UserAddressID of "0" opens the empty form for a new address. The current
                    // raw URL is passed as ReturnUrl.
                    this.AddHyperLink.NavigateUrl = Business.Fenrotor.SolmeTec.Global.RouteUrl(new NameValueCollection()
                    {
                        { Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.UserAddressID, "0" },
                        { Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ReturnUrl, this.Request.RawUrl },
                    });
                }
                else
                {
                    // Both the new and edit cases use the details view. Only a nonzero ID needs a
                    // database lookup.
                    this.ContentMultiView.SetActiveView(this.DetailsView);
                    if (this.UserAddressID == 0)
                    {
                        this.GeneralDisplayPanel();
                        return;
                    }

                    Fenrotor.Business.Fenrotor.SolmeTec.UserAddress userAddress = this.userAddressController.GetUserAddress((int)this.UserAddressID);

                    // The record must exist and belong to both this portal and this user.
                    // Otherwise the whole MultiView is hidden and only a localized invalid-request
                    // error is shown, so another user's address never loads.
                    if (userAddress == null || (userAddress.PortalID != this.PortalId || userAddress.UserID != this.UserId))
                    {
                        this.ContentMultiView.Visible = false;
                        this.MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(
                            null, DotNetNuke.Services.Localization.Localization.GetString(Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Message_InvalidRequest, Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile),
                            DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
                        return;
                    }
                    else
                    {
                        // Passes the already checked ID. GeneralDetailsViewLoad fetches the record
                        // again itself.
                        this.GeneralDetailsViewLoad((int)this.UserAddressID);
                    }
                }

                #endregion
            }
        }

        /// <summary>
        /// Resets the form for a new address and rebuilds the country and subdivision lists.
        /// GeneralDetailsViewLoad also calls it first, so the country items exist before a saved
        /// country code is selected.
        /// </summary>
        private void GeneralDisplayPanel()
        {
            this.PrimaryBillingCheckBox.Checked = false;
            this.PrimaryShippingCheckBox.Checked = false;
            this.PrimaryBillingCheckBox.Enabled = true;
            this.PrimaryShippingCheckBox.Enabled = true;
            this.FirstNameTextBox.Text = "";
            this.LastNameTextBox.Text = "";
            this.CompanyTextBox.Text = "";
            this.StreetTextBox.Text = "";
            this.CityTextBox.Text = "";

            // Load the list of countries
            List<Fenrotor.Globalization.Country> countryCollection = Fenrotor.Globalization.Country.GetCountries();
            // Replaces each country's name with the portal's Country list entry keyed by its ISO
            // alpha-2 code, where one exists. Countries with no entry keep their default name.
            countryCollection.ForEach(delegate(Fenrotor.Globalization.Country c)
            {
                DotNetNuke.Common.Lists.ListEntryInfo li = this.listController.GetListEntryInfo(
                    Fenrotor.Business.Fenrotor.SolmeTec.Global.ListNames.Country,
                    c.IsoAlpha2Code);
                if (li != null)
                {
                    c.Name = li.Text;
                }
            });
            // Sorting happens after renaming, so the drop-down follows the displayed names rather
            // than the original ones.
            countryCollection = countryCollection.OrderBy(c => c.Name).ToList();
            this.CountryDropDownList.Items.Clear();
            countryCollection.ForEach(delegate(Fenrotor.Globalization.Country c)
            {
                this.CountryDropDownList.Items.Add(new ListItem(c.Name, c.IsoAlpha2Code));
            });

            // Load default country from profile
            if (this.UserInfo == null || this.UserInfo.Profile == null || string.IsNullOrEmpty(this.UserInfo.Profile.GetCountryCode()))
            {
                // Profile is empty, try to check if there is a default country specified
                Fenrotor.Globalization.Country defaultCountry = Fenrotor.Business.Fenrotor.SolmeTec.Global.GetDefaultCountry(this.PortalId);
                // The portal default is only selected when it appears in the loaded list. Setting
                // SelectedValue to a value not among the items would throw.
                if (defaultCountry != null && countryCollection.Exists(delegate(Fenrotor.Globalization.Country c) { return c.IsoAlpha2Code == defaultCountry.IsoAlpha2Code; }))
                {
                    this.CountryDropDownList.SelectedValue = defaultCountry.IsoAlpha2Code;
                    this.PostalCodeRequiredFieldValidator.Enabled = defaultCountry.HasPostalCodeSystem;
                }
            }
            else
            {
                // A profile country code takes priority over the portal default.
                Fenrotor.Globalization.Country preferredCountry = Fenrotor.Globalization.Country.GetCountryByIsoAlpha2Code(this.UserInfo.Profile.GetCountryCode());
                if (preferredCountry != null)
                {
                    this.CountryDropDownList.SelectedValue = preferredCountry.IsoAlpha2Code;
                    this.PostalCodeRequiredFieldValidator.Enabled = preferredCountry.HasPostalCodeSystem;
                }
            }

            // Load a filtered list of subdivisions from the selected country
            List<Fenrotor.Globalization.Subdivision> subdivisionCollection = Fenrotor.Globalization.Subdivision.GetActiveSubdivisionsByCountryCode(this.CountryDropDownList.SelectedValue);

            // Region entries are stored under a parent key of the form "<Country list
            // name>:<alpha-2 code>", so only regions of the selected country are returned.
            IEnumerable<DotNetNuke.Common.Lists.ListEntryInfo> regionList = this.listController.GetListEntryInfoItems(
                Fenrotor.Business.Fenrotor.SolmeTec.Global.ListNames.Region,
                Fenrotor.Business.Fenrotor.SolmeTec.Global.ListNames.Country + ":" + this.CountryDropDownList.SelectedValue);

            // Subdivision IsoCodes begin with the two-letter country code and a separator, so
            // Substring(3) drops those three characters and matches the list entry's value. For
            // example, an IsoCode "XX-YY" matches a region value "YY".
            subdivisionCollection.ForEach(delegate(Fenrotor.Globalization.Subdivision s)
            {
                DotNetNuke.Common.Lists.ListEntryInfo li = regionList.Where(c => c.Value == s.IsoCode.Substring(3)).FirstOrDefault();
                if (li != null)
                {
                    s.Name = li.Text;
                }
            });
            subdivisionCollection = subdivisionCollection.OrderBy(c => c.Name).ToList();

            this.SubdivisionDropDownList.Items.Clear();

            // When a subdivision is not required, an extra first item with an empty value lets the
            // user choose none. SettingUserAddress stores that empty value as null.
            if (!Configuration.GeneralProfileSubdivisionRequired)
            {
                this.SubdivisionDropDownList.Items.Add(new ListItem(DotNetNuke.Services.Localization.Localization.GetString(Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Message_NotApplicable, Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile), ""));
            }

            subdivisionCollection.ForEach(delegate(Fenrotor.Globalization.Subdivision c)
            {
                this.SubdivisionDropDownList.Items.Add(new ListItem(c.Name, c.IsoCode));
            });

            this.PostalCodeTextBox.Text = "";
            // When neither the profile nor the default chose a country, a drop-down with items
            // reports its first item as selected, so the alphabetically first country decides
            // whether a postal code is required.
            this.PostalCodeRequiredFieldValidator.Enabled = Fenrotor.Globalization.Country.GetCountryByIsoAlpha2Code(this.CountryDropDownList.SelectedValue).HasPostalCodeSystem;
            this.PhoneTextBox.Text = "";
            this.EmailTextBox.Text = "";
        }

        /// <summary>
        /// Runs the portal's address validation method for the selected country, if one is
        /// configured. With no method, the address passes unchanged.
        /// </summary>
        private void ValidatePostalCode()
        {

            Fenrotor.Business.Fenrotor.SolmeTec.AddressValidationMethodController avmc = new Fenrotor.Business.Fenrotor.SolmeTec.AddressValidationMethodController();
            Fenrotor.Business.Fenrotor.SolmeTec.AddressValidationMethod avm = avmc.GetSingleByCountry(this.PortalId, this.CountryDropDownList.SelectedValue);

            if (avm != null)
            {
                Fenrotor.Globalization.Validation.ValidationRequest vr = new Fenrotor.Globalization.Validation.ValidationRequest();
                vr.Address.City = this.CityTextBox.Text;
                vr.Address.CountryCode = this.CountryDropDownList.SelectedValue;
                vr.Address.PostalCode = this.PostalCodeTextBox.Text;
                vr.Address.Street = this.StreetTextBox.Text;
                vr.Address.SubdivisionCode = this.SubdivisionDropDownList.SelectedValue;

                // The request carries the address exactly as typed in the form fields.
                Fenrotor.Globalization.Validation.ValidationResponse vrs = avmc.Validate(avm, vr, this.PortalId);

                if (vrs.Approved)
                {
                    // An approved address that comes back with suggestions is overwritten with the
                    // first one, so the fields read afterwards by SettingUserAddress hold the
                    // normalized values.
                    if (vrs.Addresses.Count > 0)
                    {
                        this.CityTextBox.Text = vrs.Addresses[0].City;
                        this.PostalCodeTextBox.Text = vrs.Addresses[0].PostalCode;
                        this.StreetTextBox.Text = vrs.Addresses[0].Street;
                        this.SubdivisionDropDownList.SelectedValue = vrs.Addresses[0].SubdivisionCode;
                    }
                }
                else
                {
                    // Collects every suggested address, each followed by <br />, into the third
                    // argument of the localized message.
                    string addresses = "";
                    foreach (Fenrotor.Globalization.Validation.Address address in vrs.Addresses)
                    {
                        addresses += address.AddressSingleLine + "<br />";
                    }

                    // With Block severity the exception stops the save. SaveLinkButton_Click
                    // catches it and shows its message as a red error, and because Complete is
                    // never reached, work enlisted in the transaction scope is rolled back.
                    if (avm.ValidationSeverity == Fenrotor.Business.Fenrotor.SolmeTec.ValidationSeverityCode.Block)
                    {
                        throw new Exception(string.Format(DotNetNuke.Services.Localization.Localization.GetString(Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Message_AddressValidationInvalid, Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile),
                            vr.Address.AddressSingleLine,
                            vrs.Message,
                            addresses));
                    }
                    else if (avm.ValidationSeverity == Fenrotor.Business.Fenrotor.SolmeTec.ValidationSeverityCode.Info)
                    {
                        // With Info severity the same text is shown as a yellow warning and the
                        // save continues. Any other severity lets an unapproved address through
                        // without a message.
                        this.MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(
                            null, string.Format(DotNetNuke.Services.Localization.Localization.GetString(Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Message_AddressValidationInvalid, Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile),
                            vr.Address.AddressSingleLine,
                            vrs.Message,
                            addresses),
                            DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.YellowWarning));
                    }
                }
            }
        }

        /// <summary>
        /// Copies the form into the given entity after validation has had the chance to correct the
        /// fields or throw. Ownership always comes from the current user and portal, never from the
        /// form. CreateDate is left for the insert path to set.
        /// </summary>
        private void SettingUserAddress(Fenrotor.Business.Fenrotor.SolmeTec.UserAddress userAddress)
        {
            this.ValidatePostalCode();

            userAddress.UserID = this.UserId;
            userAddress.PortalID = this.PortalId;
            userAddress.PrimaryBilling = this.PrimaryBillingCheckBox.Checked;
            userAddress.PrimaryShipping = this.PrimaryShippingCheckBox.Checked;
            userAddress.FirstName = this.FirstNameTextBox.Text;
            userAddress.LastName = this.LastNameTextBox.Text;
            userAddress.Company = this.CompanyTextBox.Text;
            userAddress.Street = this.StreetTextBox.Text;
            userAddress.City = this.CityTextBox.Text;
            userAddress.CountryCode = this.CountryDropDownList.SelectedValue;
            // The empty "not applicable" item becomes null rather than an empty string.
            userAddress.SubdivisionCode = (this.SubdivisionDropDownList.SelectedValue == "" ? null : this.SubdivisionDropDownList.SelectedValue);
            // Postal codes are stored trimmed and in upper case. For example, " ab1 2cd " is saved
            // as "AB1 2CD".
            userAddress.PostalCode = this.PostalCodeTextBox.Text.Trim().ToUpper();
            userAddress.Phone = this.PhoneTextBox.Text;
            userAddress.Email = this.EmailTextBox.Text;
            userAddress.UpdateDate = DateTime.UtcNow;
        }

        /// <summary>
        /// Builds the edit link and the name and address cells of each data row, and attaches a
        /// confirmation prompt to the delete button.
        /// </summary>
        /// <summary>
        /// The list shows the signed-in user's own records: the data source's userID is this
        /// module's user.
        /// </summary>
        protected void UserAddressObjectDataSource_Selecting(object sender, ObjectDataSourceSelectingEventArgs e)
        {
            e.InputParameters["userID"] = this.UserId;
        }

        /// <summary>
        /// Only data rows are changed. Header, footer and pager rows pass through.
        /// </summary>
        protected void UserAddressGridView_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                Fenrotor.Business.Fenrotor.SolmeTec.UserAddress userAddress = (Fenrotor.Business.Fenrotor.SolmeTec.UserAddress)e.Row.DataItem;

                HyperLink hyperLink = (HyperLink)e.Row.FindControl("HyperLink");

                // Set up return url
                string returnUrl = Business.Fenrotor.SolmeTec.Global.RouteUrl(new NameValueCollection()
                {
                    { Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.UserAddressPageViewIndex, this.UserAddressGridView.PageIndex.ToString() },
                    { Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.UserAddressSortDirection, ((int)this.UserAddressGridView.SortDirection).ToString() },
                    { Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.UserAddressSortExpression, this.UserAddressGridView.SortExpression },
                });

                // Each row's link opens that address in the details view and carries the return
                // URL above.
                hyperLink.NavigateUrl = Business.Fenrotor.SolmeTec.Global.RouteUrl(new NameValueCollection()
                {
                    { Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.UserAddressID, userAddress.UserAddressID.ToString() },
                    { Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ReturnUrl, returnUrl },
                });

                // Cell text is rendered as raw HTML, so every stored value is HTML-encoded before
                // it is combined with markup.
                if (!string.IsNullOrEmpty(userAddress.Company))
                {
                    e.Row.Cells[2].Text = HttpUtility.HtmlEncode(userAddress.Company) + " (";
                }

                // The first and last names are appended after the optional company prefix.
                e.Row.Cells[2].Text += HttpUtility.HtmlEncode(userAddress.FirstName) + " " + HttpUtility.HtmlEncode(userAddress.LastName);

                // Line breaks in the street become <br /> after encoding, so multi-line streets
                // keep their lines.
                e.Row.Cells[3].Text = HttpUtility.HtmlEncode(userAddress.Street).Replace("\n", "<br />") + "<br />";

                e.Row.Cells[3].Text += HttpUtility.HtmlEncode(userAddress.City) + ", ";
                if (!string.IsNullOrEmpty(userAddress.SubdivisionCode))
                {
                    DotNetNuke.Common.Lists.ListEntryInfo li = new DotNetNuke.Common.Lists.ListController().GetListEntryInfoItems(
                        Fenrotor.Business.Fenrotor.SolmeTec.Global.ListNames.Region,
                        Fenrotor.Business.Fenrotor.SolmeTec.Global.ListNames.Country + ":" + userAddress.CountryCode)
                        .Where(r => r.Value == userAddress.SubdivisionCode).FirstOrDefault();

                    // The region name comes from the DNN list when an entry matches the stored
                    // code. Otherwise the subdivision's own name is looked up by code.
                    e.Row.Cells[3].Text += (li == null ? Fenrotor.Globalization.Subdivision.GetSubdivisionByIsoCode(userAddress.SubdivisionCode).Name : li.Text);
                }
                // Four non-breaking spaces separate the region from the postal code on the same
                // line.
                e.Row.Cells[3].Text += "&nbsp;&nbsp;&nbsp;&nbsp;" + HttpUtility.HtmlEncode(userAddress.PostalCode) + "<br />";

                DotNetNuke.Common.Lists.ListEntryInfo li2 = this.listController.GetListEntryInfo(
                    Fenrotor.Business.Fenrotor.SolmeTec.Global.ListNames.Country,
                    userAddress.CountryCode);
                // The country name likewise prefers the portal's list entry and falls back to the
                // globalization data.
                e.Row.Cells[3].Text += (li2 == null ? Fenrotor.Globalization.Country.GetCountryByIsoAlpha2Code(userAddress.CountryCode).Name : li2.Text);

                LinkButton confirmDeleteLinkButton = (LinkButton)e.Row.Cells[1].FindControl("LinkButton");
                // Clicking delete asks the browser for confirmation. Returning false from confirm
                // cancels the postback, so RowDeleting never runs.
                confirmDeleteLinkButton.OnClientClick = "return confirm('" + DotNetNuke.Services.Localization.Localization.GetString(Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Message_ConfirmDelete, Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile) + "');";
            }
        }

        /// <summary>
        /// Fills the form from a stored address. It calls GeneralDisplayPanel first so the country
        /// list is populated, then overrides the default selections with the record's values.
        /// </summary>
        private void GeneralDetailsViewLoad(int userAddressID)
        {
            GeneralDisplayPanel();

            Fenrotor.Business.Fenrotor.SolmeTec.UserAddress userAddress = new Fenrotor.Business.Fenrotor.SolmeTec.UserAddressController().GetUserAddress(userAddressID);
            this.PrimaryBillingCheckBox.Checked = userAddress.PrimaryBilling;
            this.PrimaryShippingCheckBox.Checked = userAddress.PrimaryShipping;
            // A checkbox that is already primary is disabled, so the flag cannot be removed from
            // this form. It only moves when another address is saved as primary.
            if (this.PrimaryBillingCheckBox.Checked)
            {
                this.PrimaryBillingCheckBox.Enabled = false;
            }
            if (this.PrimaryShippingCheckBox.Checked)
            {
                this.PrimaryShippingCheckBox.Enabled = false;
            }
            this.FirstNameTextBox.Text = userAddress.FirstName;
            this.LastNameTextBox.Text = userAddress.LastName;
            this.CompanyTextBox.Text = userAddress.Company;
            this.StreetTextBox.Text = userAddress.Street;
            this.CityTextBox.Text = userAddress.City;
            this.CountryDropDownList.SelectedValue = userAddress.CountryCode;

            // Uses GetSubdivisionsByCountryCode rather than the active-only lookup used for new
            // addresses, so the stored subdivision is among the items.
            List<Fenrotor.Globalization.Subdivision> subdivisionCollection = Fenrotor.Globalization.Subdivision.GetSubdivisionsByCountryCode(userAddress.CountryCode);

            IEnumerable<DotNetNuke.Common.Lists.ListEntryInfo> regionList = this.listController.GetListEntryInfoItems(
                Fenrotor.Business.Fenrotor.SolmeTec.Global.ListNames.Region,
                Fenrotor.Business.Fenrotor.SolmeTec.Global.ListNames.Country + ":" + userAddress.CountryCode);
            subdivisionCollection.ForEach(delegate(Fenrotor.Globalization.Subdivision s)
            {
                DotNetNuke.Common.Lists.ListEntryInfo li = regionList.Where(c => c.Value == s.IsoCode.Substring(3)).FirstOrDefault();
                if (li != null)
                {
                    s.Name = li.Text;
                }
            });
            subdivisionCollection = subdivisionCollection.OrderBy(c => c.Name).ToList();

            this.SubdivisionDropDownList.Items.Clear();
            if (!Configuration.GeneralProfileSubdivisionRequired)
            {
                this.SubdivisionDropDownList.Items.Add(new ListItem(DotNetNuke.Services.Localization.Localization.GetString(Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Message_NotApplicable, Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile), ""));
            }
            subdivisionCollection.ForEach(delegate(Fenrotor.Globalization.Subdivision c)
            {
                this.SubdivisionDropDownList.Items.Add(new ListItem(c.Name, c.IsoCode));
            });

            // Setting SelectedValue to null clears the selection, so an address without a
            // subdivision shows the first item. That item is the empty "not applicable" entry when
            // subdivisions are optional.
            this.SubdivisionDropDownList.SelectedValue = (string.IsNullOrEmpty(userAddress.SubdivisionCode) ? null : userAddress.SubdivisionCode);
            this.PostalCodeTextBox.Text = userAddress.PostalCode;
            // Postal code validation follows the stored country rather than the default chosen by
            // GeneralDisplayPanel.
            this.PostalCodeRequiredFieldValidator.Enabled = Fenrotor.Globalization.Country.GetCountryByIsoAlpha2Code(userAddress.CountryCode).HasPostalCodeSystem;
            this.PhoneTextBox.Text = userAddress.Phone;
            this.EmailTextBox.Text = userAddress.Email;
        }

        protected void SaveLinkButton_Click(object sender, EventArgs e)
        {
            try
            {
                // The flag changes on other addresses and the insert or update share one
                // ReadCommitted scope, so a failure before Complete leaves none of them committed.
                using (TransactionScope transactionScope = new TransactionScope(TransactionScopeOption.Required, new TransactionOptions() { IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted }))
                {
                    Fenrotor.Business.Fenrotor.SolmeTec.UserAddressController userAddressController = new Fenrotor.Business.Fenrotor.SolmeTec.UserAddressController();

                    #region Only 1 primary billing and 1 primary shipping address allowed
                    // Loads all of this user's addresses and leaves out the one being edited, so
                    // only the others have their primary flags checked below.
                    List<Fenrotor.Business.Fenrotor.SolmeTec.UserAddress> userAddressCollection = userAddressController.GetAllByUser("", 0, 0, this.UserId).ToList();
                    if (this.UserAddressID != null)
                    {
                        userAddressCollection = userAddressCollection.Where(c => c.UserAddressID != (int)(this.UserAddressID)).ToList();
                    }
                    foreach (Fenrotor.Business.Fenrotor.SolmeTec.UserAddress userAddress in userAddressCollection)
                    {
                        bool dirty = false;

                        // Checking a primary box takes that flag away from every other address,
                        // and only addresses that actually changed are written back.
                        if (this.PrimaryBillingCheckBox.Checked && userAddress.PrimaryBilling == true)
                        {
                            userAddress.PrimaryBilling = false;
                            dirty = true;
                        }
                        if (this.PrimaryShippingCheckBox.Checked && userAddress.PrimaryShipping == true)
                        {
                            userAddress.PrimaryShipping = false;
                            dirty = true;
                        }

                        if (dirty)
                        {
                            userAddressController.Update(userAddress);
                        }
                    }
                    // An unchecked box is forced on when no other address holds that flag. For
                    // example, a user's first address is always saved as both primary billing and
                    // primary shipping, because the collection is empty.
                    if (!this.PrimaryBillingCheckBox.Checked)
                    {
                        if (userAddressCollection.Where(c => c.PrimaryBilling).Count() == 0)
                        {
                            this.PrimaryBillingCheckBox.Checked = true;
                        }
                    }
                    if (!this.PrimaryShippingCheckBox.Checked)
                    {
                        if (userAddressCollection.Where(c => c.PrimaryShipping).Count() == 0)
                        {
                            this.PrimaryShippingCheckBox.Checked = true;
                        }
                    }
                    #endregion

                    #region Insert new or Update
                    int userAddressID = 0;
                    // ID 0 means a new record. The ID assigned by Insert is read back from the
                    // entity for the redirect.
                    if ((int)(this.UserAddressID) == 0)
                    {
                        Fenrotor.Business.Fenrotor.SolmeTec.UserAddress userAddress = new Fenrotor.Business.Fenrotor.SolmeTec.UserAddress();
                        this.SettingUserAddress(userAddress);
                        userAddress.CreateDate = DateTime.UtcNow;
                        userAddressController.Insert(userAddress);
                        userAddressID = userAddress.UserAddressID;
                    }
                    else
                    {
                        userAddressID = (int)(this.UserAddressID);
                        Fenrotor.Business.Fenrotor.SolmeTec.UserAddress userAddress = userAddressController.GetUserAddress(userAddressID);
                        // The ownership check is repeated on save, so posting to another user's ID
                        // fails with the invalid-request message instead of overwriting that
                        // record.
                        if (userAddress == null || userAddress.PortalID != this.PortalId || userAddress.UserID != this.UserId)
                        {
                            throw new Exception(DotNetNuke.Services.Localization.Localization.GetString(Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Message_InvalidRequest, Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile));
                        }
                        this.SettingUserAddress(userAddress);
                        userAddressController.Update(userAddress);
                    }
                    #endregion

                    // Complete is called before the redirects. Redirect with false does not end
                    // the request, so the scope is disposed and committed normally afterwards.
                    transactionScope.Complete();

                    // Redirect user back to return url
                    if (((LinkButton)sender).CommandArgument == "checkout" && !string.IsNullOrEmpty(Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ReturnUrl])
                        && this.IsLocalUrl(Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ReturnUrl]))
                    {
                        Response.Redirect(Request.QueryString[Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.ReturnUrl], false);
                    }
                    else
                    {
                        // The success text rides in a cookie because the redirect discards this
                        // response's controls. Page_Load shows it after the redirect and then
                        // expires it.
                        Response.SetCookie(new HttpCookie(
                            Fenrotor.Business.Fenrotor.SolmeTec.Global.CookieKeys.MessageSuccess,
                            DotNetNuke.Services.Localization.Localization.GetString(Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Message_SavedSuccess, Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile))
                        );
                        // Redirects to the saved record's own ID, passing the current query string
                        // as well. After adding an address the URL then carries the new ID instead
                        // of 0, so a refresh edits that record rather than inserting it again.
                        Response.Redirect(Business.Fenrotor.SolmeTec.Global.RouteUrl(new NameValueCollection()
                            {
                                { Fenrotor.Business.Fenrotor.SolmeTec.Global.QueryStringKeys.UserAddressID, userAddressID.ToString() },
                            }, this.Request.QueryString), false);
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged through DNN and the page keeps rendering, with the
                // message also shown as a red error above the form.
                DotNetNuke.Services.Exceptions.Exceptions.ProcessModuleLoadException(ex.Message, this, ex, false);
                this.MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(
                    null, ex.Message,
                    DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
            }
        }

        /// <summary>
        /// Decides whether ReturnUrl may be followed. Relative URLs are accepted unless they start
        /// with "//", "/\" or "\", which browsers can read as a link to another host. Absolute URLs
        /// must use http or https and have the same host as this request, compared without case.
        /// For example, "/cart" passes, while "//host/cart" fails.
        /// </summary>
        private bool IsLocalUrl(string url)
        {
            Uri uri;
            if (!Uri.TryCreate(url.Trim(), UriKind.RelativeOrAbsolute, out uri))
            {
                return false;
            }
            if (!uri.IsAbsoluteUri)
            {
                string trimmed = url.Trim();
                return !trimmed.StartsWith("//") && !trimmed.StartsWith("/\\") && !trimmed.StartsWith("\\");
            }
            return (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                && string.Equals(uri.Host, this.Request.Url.Host, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Runs when the country changes on the form. It updates whether a postal code is required
        /// and rebuilds the subdivision list for the new country, the same way the details load
        /// does. It makes no selection, so the first item shows.
        /// </summary>
        protected void CountryDropDownList_SelectedIndexChanged(object sender, EventArgs e)
        {
            Fenrotor.Globalization.Country preferredCountry = Fenrotor.Globalization.Country.GetCountryByIsoAlpha2Code(this.CountryDropDownList.SelectedValue);
            this.PostalCodeRequiredFieldValidator.Enabled = preferredCountry.HasPostalCodeSystem;

            List<Fenrotor.Globalization.Subdivision> subdivisionCollection = Fenrotor.Globalization.Subdivision.GetSubdivisionsByCountryCode(this.CountryDropDownList.SelectedValue);

            IEnumerable<DotNetNuke.Common.Lists.ListEntryInfo> regionList = this.listController.GetListEntryInfoItems(
                Fenrotor.Business.Fenrotor.SolmeTec.Global.ListNames.Region,
                Fenrotor.Business.Fenrotor.SolmeTec.Global.ListNames.Country + ":" + this.CountryDropDownList.SelectedValue);
            subdivisionCollection.ForEach(delegate(Fenrotor.Globalization.Subdivision s)
            {
                DotNetNuke.Common.Lists.ListEntryInfo li = regionList.Where(c => c.Value == s.IsoCode.Substring(3)).FirstOrDefault();
                if (li != null)
                {
                    s.Name = li.Text;
                }
            });
            subdivisionCollection = subdivisionCollection.OrderBy(c => c.Name).ToList();

            this.SubdivisionDropDownList.Items.Clear();
            if (!Configuration.GeneralProfileSubdivisionRequired)
            {
                this.SubdivisionDropDownList.Items.Add(new ListItem(DotNetNuke.Services.Localization.Localization.GetString(Fenrotor.Business.Fenrotor.SolmeTec.Global.LocalizedStrings.Message_NotApplicable, Fenrotor.Business.Fenrotor.SolmeTec.Global.FilePaths.LocalSharedResourceFile), ""));
            }
            subdivisionCollection.ForEach(delegate(Fenrotor.Globalization.Subdivision c)
            {
                this.SubdivisionDropDownList.Items.Add(new ListItem(c.Name, c.IsoCode));
            });
        }

        /// <summary>
        /// Setting Cancel stops the data source's own delete. The record is removed through the
        /// controller by the row's data key, and the grid is then rebound by hand.
        /// </summary>
        protected void UserAddressGridView_RowDeleting(object sender, GridViewDeleteEventArgs e)
        {
            e.Cancel = true;
            Fenrotor.Business.Fenrotor.SolmeTec.UserAddressController userAddressController = new Fenrotor.Business.Fenrotor.SolmeTec.UserAddressController();
            Fenrotor.Business.Fenrotor.SolmeTec.UserAddress userAddress = userAddressController.GetUserAddress((int)this.UserAddressGridView.DataKeys[e.RowIndex].Value);
            userAddressController.Delete(userAddress);

            // If deleting last row on the last page, then page back 1
            if (this.UserAddressGridView.Rows.Count == 1)
            {
                this.UserAddressGridView.PageIndex = Math.Max(0, this.UserAddressGridView.PageIndex - 1);
            }

            this.UserAddressGridView.DataBind();
        }

        #endregion
    }
}
