/*
 * Renders a DotNetNuke module page where a signed-in user manages their own wish lists. Without a
 * wish-list id in the query string it shows a sortable, paged grid of the user's lists. With an id
 * it shows an edit form, where 0 means a new list. Page_Load picks the view on the first request,
 * and LoadData or ClearForm fill the form. Changing a country rebuilds its subdivision list and
 * the postal-code rule. SaveLinkButton_Click checks the shipping address, copies the form into a
 * WishList through UpdateDataFromForm, saves it along with any changed item quantities, and
 * redirects. ReloadDetailGrid builds the item grid, with prices, stock-driven cart controls and
 * purchasers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Specialized;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DotNetNuke.Common.Lists;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Modules.Actions;
using DotNetNuke.Framework.JavaScriptLibraries;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.Skins;
using Fenrotor.Globalization;
using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Data.Dnn;
using DotNetNuke.Common;
using Fenrotor.Globalization.Validation;
using DotNetNuke.Entities.Users;
using Fenrotor.Web.UI.WebUserControls.Dnn;
using RadNumericTextBox = Telerik.Web.UI.RadNumericTextBox;

namespace Fenrotor.Dnn.SolmeTec
{
    /// <summary>
    /// Lets a signed-in user manage wish lists and their items.
    /// </summary>
    public class ViewSolmeTecManageWishList : StorefrontPortalModuleBase, IActionable
    {
        #region Private Members

        /// <summary>
        /// Looks up DNN list entries to replace country and region names with their localized text
        /// before the drop-downs are sorted and filled.
        /// </summary>
        private ListController listController;
        /// <summary>
        /// Shared by the first-load ownership check, LoadData, the list grid's delete handler and
        /// the save handler.
        /// </summary>
        private WishListController wishListController;

        /// <summary>
        /// Tab that product links fall back to when a product has no tab of its own. Page_Load sets
        /// it on every request, postbacks included, so the row-command handler and grid rebuilds
        /// can read it.
        /// </summary>
        private int productDetailTabID;

        #endregion

        #region Controls

        /// <summary>
        /// Holds the success, warning and error messages that the handlers add during a request.
        /// </summary>
        protected PlaceHolder MessagePlaceHolder;
        /// <summary>
        /// Switches between ListView (the user's lists) and DetailsView (the edit form). Page_Load
        /// chooses between them by whether a wish-list id is present.
        /// </summary>
        protected MultiView ContentMultiView;
        protected View ListView;
        protected GridView WishListGridView;
        protected ObjectDataSource WishListObjectDataSource;
        protected HyperLink AddHyperLink;
        protected View DetailsView;
        protected Label GeneralDetailsViewTabLabel;
        protected Label ProductDetailsViewTabLabel;
        protected Panel GeneralDetailsViewPanel;
        protected DotNetNuke.UI.UserControls.LabelControl WishListIDLabelControl;
        protected Label WishListIDLabel;
        protected DotNetNuke.UI.UserControls.LabelControl NameLabelControl;
        protected RequiredFieldValidator NameRequiredFieldValidator;
        protected TextBox NameTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl WishListTypeLabelControl;
        protected RadioButtonList WishListTypeRadioButtonList;
        protected DotNetNuke.UI.UserControls.LabelControl RegistrantFirstNameLabelControl;
        protected RequiredFieldValidator RegistrantFirstNameRequiredFieldValidator;
        protected TextBox RegistrantFirstNameTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl RegistrantLastNameLabelControl;
        protected RequiredFieldValidator RegistrantLastNameRequiredFieldValidator;
        protected TextBox RegistrantLastNameTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl Registrant2FirstNameLabelControl;
        protected TextBox Registrant2FirstNameTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl Registrant2LastNameLabelControl;
        protected TextBox Registrant2LastNameTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl PersonalMessageLabelControl;
        protected TextBox PersonalMessageTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl PublishedLabelControl;
        protected CheckBox PublishedCheckBox;
        protected DotNetNuke.UI.UserControls.LabelControl ShareLinkLabelControl;
        protected HyperLink ShareLinkHyperLink;
        protected DotNetNuke.UI.UserControls.LabelControl UserAddressLabelControl;
        /// <summary>
        /// Picking a saved address here copies it into the shipping fields. Page_Load attaches the
        /// handler in code on every request.
        /// </summary>
        protected UserAddressDropDownListControl UserAddressDropDownListControl;
        protected DotNetNuke.UI.UserControls.LabelControl ShippingFirstNameLabelControl;
        protected RequiredFieldValidator ShippingFirstNameRequiredFieldValidator;
        protected TextBox ShippingFirstNameTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl ShippingLastNameLabelControl;
        protected RequiredFieldValidator ShippingLastNameRequiredFieldValidator;
        protected TextBox ShippingLastNameTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl ShippingCompanyLabelControl;
        protected TextBox ShippingCompanyTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl ShippingCountryLabelControl;
        protected RequiredFieldValidator ShippingCountryRequiredFieldValidator;
        protected DropDownList ShippingCountryDropDownList;
        protected DotNetNuke.UI.UserControls.LabelControl ShippingStreetLabelControl;
        protected RequiredFieldValidator ShippingStreetRequiredFieldValidator;
        protected RegularExpressionValidator ShippingStreetRegularExpressionValidator;
        protected TextBox ShippingStreetTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl ShippingCityLabelControl;
        protected RequiredFieldValidator ShippingCityRequiredFieldValidator;
        protected TextBox ShippingCityTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl ShippingSubdivisionLabelControl;
        protected DropDownList ShippingSubdivisionDropDownList;
        protected DotNetNuke.UI.UserControls.LabelControl ShippingPostalCodeLabelControl;
        /// <summary>
        /// Turned on or off by whether the selected shipping country uses postal codes.
        /// </summary>
        protected RequiredFieldValidator ShippingPostalCodeRequiredFieldValidator;
        protected TextBox ShippingPostalCodeTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl ShippingPhoneLabelControl;
        protected RequiredFieldValidator ShippingPhoneRequiredFieldValidator;
        protected TextBox ShippingPhoneTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl ShippingEmailLabelControl;
        protected RegularExpressionValidator ShippingEmailRegularExpressionValidator;
        protected TextBox ShippingEmailTextBox;
        protected DotNetNuke.UI.UserControls.LabelControl EventDateLabelControl;
        protected DotNetNuke.Web.UI.WebControls.DnnDatePicker EventDateDnnDatePicker;
        protected DotNetNuke.UI.UserControls.LabelControl EventCountryCodeLabelControl;
        protected DropDownList EventCountryCodeDropDownList;
        protected DotNetNuke.UI.UserControls.LabelControl EventSubdivisionCodeLabelControl;
        protected DropDownList EventSubdivisionCodeDropDownList;
        protected DotNetNuke.UI.UserControls.LabelControl EventCityLabelControl;
        protected TextBox EventCityTextBox;
        protected Panel ProductDetailsViewPanel;
        /// <summary>
        /// Bound to the DataTable that ReloadDetailGrid builds. Its data keys are read as wish-list
        /// detail ids by the delete and save handlers.
        /// </summary>
        protected GridView WishListDetailGridView;
        protected LinkButton SaveLinkButton;
        protected BackControl BackControl;

        #endregion

        #region Constructors

        /// <summary>
        /// Both controllers are created once for each page instance, which means once per request,
        /// and the handlers below reuse them.
        /// </summary>
        public ViewSolmeTecManageWishList()
        {
            listController = new ListController();
            wishListController = new WishListController();
        }

        #endregion

        #region Event Handlers

            /// <summary>
            /// Runs on every request. Script registration, event wiring and the tab id lookup
            /// happen each time; filling the view happens only on the first, non-postback request.
            /// </summary>
            protected void Page_Load(object sender, EventArgs e)
            {
                // Registers a script manager when DNN's AJAX support is installed, before the
                // script include and script block are added through ScriptManager.
                if (DotNetNuke.Framework.AJAX.IsInstalled()) DotNetNuke.Framework.AJAX.RegisterScriptManager();
                ScriptManager.RegisterClientScriptInclude(Page, Page.GetType(), "Fenrotor.Utility.AppearCssClick", ResolveUrl("~/DesktopModules/Fenrotor.Dnn.SolmeTec/Js/Fenrotor.Utility.AppearCssClick.js"));
                // Once the document is ready, applies the appearCssClick plugin to every element
                // with the modal-open-link class. The key is fixed, so the block is emitted once
                // per page even if the module appears twice.
                ScriptManager.RegisterClientScriptBlock(Page, Page.GetType(), "Fenrotor.Dnn.SolmeTec.ViewSolmeTecManageWishList", @"$(document).ready(function() {
                $('.Fenrotor_ModalOpenLink').appearCssClick(); });", true);

                // Computed before the postback branch because handlers that run on postbacks use
                // it when they build product links.
                productDetailTabID = Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.ProductDetail, true);

                // Handlers attached in code are not kept across postbacks, so this subscription
                // has to run on every request for the address selection to reach its handler.
                this.UserAddressDropDownListControl.SelectedIndexChanged += new EventHandler(UserAddressDropDownListControl_SelectedIndexChanged);

                // Localizes the column headers of both grids from this module's resource file on
                // every request.
                DotNetNuke.Services.Localization.Localization.LocalizeGridView(ref WishListGridView, this.LocalResourceFile);
                DotNetNuke.Services.Localization.Localization.LocalizeGridView(ref WishListDetailGridView, this.LocalResourceFile);

                // Everything below runs only on the first request. On postbacks the controls keep
                // their contents through view state.
                if (!this.IsPostBack)
                {
                    // The save handler leaves a success message in a cookie before it redirects.
                    // It is shown once here, then expired by sending it back with an expiry date
                    // in the past.
                    if (this.Request.Cookies[Global.CookieKeys.MessageSuccess] != null)
                    {
                        MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, this.Request.Cookies[Global.CookieKeys.MessageSuccess].Value, DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.GreenSuccess));
                        Response.SetCookie(new HttpCookie(Global.CookieKeys.MessageSuccess) { Expires = DateTime.UtcNow.AddDays(-1) });
                    }

                    // Anonymous visitors get a hidden module. The code below still runs, but
                    // nothing is rendered.
                    this.Visible = this.Request.IsAuthenticated;

                    // A missing id shows the list. An id of 0 opens a blank form for a new list.
                    // Any other id edits that list after the ownership check below.
                    if (WishListID != null)
                    {
                        ContentMultiView.SetActiveView(DetailsView);

                        // Each radio item's value (the numeric wish-list type) is also its
                        // resource key, so the text is replaced with the localized name.
                        foreach (ListItem item in WishListTypeRadioButtonList.Items) item.Text = Localization.GetString(item.Value, Global.FilePaths.LocalWishListTypeResourceFile);
                        this.UserAddressDropDownListControl.Populate(UserId);
                        // A new list needs no lookup or ownership check, only the default form
                        // that ClearForm sets up.
                        if (WishListID == 0)
                        {
                            ClearForm();
                            return;
                        }
                        WishList wishList = wishListController.GetWishList((int)WishListID);
                        // A missing list, or one that belongs to another portal or user, hides the
                        // whole form and shows only an invalid-request error. This stops a changed
                        // id in the query string from exposing someone else's list.
                        if (wishList == null || wishList.PortalID != PortalId || wishList.UserID != UserId)
                        {
                            ContentMultiView.Visible = false;
                            MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, Localization.GetString(Global.LocalizedStrings.Message_InvalidRequest, Global.FilePaths.LocalSharedResourceFile), DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
                            return;
                        }
                        // LoadData loads the list again by id and fills every field. The lookup
                        // above served only the ownership check.
                        LoadData((int)WishListID);
                    }
                    else
                    {
                        ContentMultiView.SetActiveView(ListView);

                        // Binds the grid to the object data source, whose Selecting handler limits
                        // rows to the current user.
                        WishListGridView.DataSourceID = WishListObjectDataSource.ID;
                        if (!String.IsNullOrEmpty(this.Request.QueryString[Global.QueryStringKeys.WishListSortExpression]))
                        {
                            // Restores the sort that the edit links in
                            // WishListGridView_RowDataBound put in the query string, so returning
                            // from the form keeps the user's ordering. The direction is stored as
                            // the integer value of SortDirection and must come along with the
                            // expression.
                            WishListGridView.Sort(this.Request.QueryString[Global.QueryStringKeys.WishListSortExpression], (SortDirection)Enum.ToObject(typeof(SortDirection), int.Parse(this.Request.QueryString[Global.QueryStringKeys.WishListSortDirection])));
                        }
                        else
                        {
                            // With no saved sort, the list sorts by the third column's sort
                            // expression, ascending.
                            WishListGridView.Sort(WishListGridView.Columns[2].SortExpression, SortDirection.Ascending);
                        }
                        if (!String.IsNullOrEmpty(this.Request.QueryString[Global.QueryStringKeys.WishListPageViewIndex]))
                        {
                            // Restores the page index that the edit link carried, so the user
                            // returns to the page they left.
                            WishListGridView.PageIndex = int.Parse(this.Request.QueryString[Global.QueryStringKeys.WishListPageViewIndex]);
                        }

                        // The Add link opens this module with id 0 (a new list) and the current
                        // raw URL as the return address.
                        AddHyperLink.NavigateUrl = Global.RouteUrl(new NameValueCollection() { { Global.QueryStringKeys.WishListID, "0" }, { Global.QueryStringKeys.ReturnUrl, this.Request.RawUrl } });
                    }
                }
            }

            #region Details Handlers

                /// <summary>
                /// Fires when the user picks one of their saved addresses. The empty value means no
                /// address is chosen, and the shipping fields are then left as they are.
                /// </summary>
                protected void UserAddressDropDownListControl_SelectedIndexChanged(object sender, EventArgs e)
                {
                    if (this.UserAddressDropDownListControl.SelectedValue != "")
                    {
                        // Loads the address by the id held in the drop-down value. The drop-down
                        // is filled for the current user in Page_Load.
                        UserAddress userAddress = new UserAddressController().GetUserAddress(int.Parse(this.UserAddressDropDownListControl.SelectedValue));

                        ShippingFirstNameTextBox.Text = userAddress.FirstName;
                        ShippingLastNameTextBox.Text = userAddress.LastName;
                        ShippingCompanyTextBox.Text = userAddress.Company;
                        ShippingStreetTextBox.Text = userAddress.Street;
                        ShippingCityTextBox.Text = userAddress.City;
                        ShippingCountryDropDownList.SelectedValue = userAddress.CountryCode;

                        // Rebuilds the subdivision list for the address's country. Region list
                        // entries are keyed by the part of the ISO 3166-2 code after the country
                        // prefix and hyphen, so a code like US-CA matches the entry with value CA.
                        // Subdivisions with no entry keep their own names, and the list is sorted
                        // after renaming.
                        List<Subdivision> subdivisionList = Subdivision.GetSubdivisionsByCountryCode(userAddress.CountryCode);
                        var regionList = listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + ":" + userAddress.CountryCode);
                        subdivisionList.ForEach(s => { var listEntry = regionList.Where(c => c.Value == s.IsoCode.Substring(3)).FirstOrDefault(); if (listEntry != null) s.Name = listEntry.Text; });
                        subdivisionList = subdivisionList.OrderBy(c => c.Name).ToList();
                        ShippingSubdivisionDropDownList.Items.Clear();
                        // The blank "not applicable" item is added only when the configuration
                        // does not require a subdivision. When one is required, the list offers
                        // real subdivisions only.
                        if (!Configuration.GeneralProfileSubdivisionRequired) ShippingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(Global.LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), ""));
                        subdivisionList.ForEach(s => ShippingSubdivisionDropDownList.Items.Add(new ListItem(s.Name, s.IsoCode)));
                        // An empty saved subdivision code is passed as null instead of being
                        // matched against the items.
                        ShippingSubdivisionDropDownList.SelectedValue = String.IsNullOrEmpty(userAddress.SubdivisionCode) ? null : userAddress.SubdivisionCode;

                        ShippingPostalCodeTextBox.Text = userAddress.PostalCode;
                        // Requires a postal code only if the address's country has a postal code
                        // system.
                        ShippingPostalCodeRequiredFieldValidator.Enabled = Country.GetCountryByIsoAlpha2Code(userAddress.CountryCode).HasPostalCodeSystem;
                        ShippingPhoneTextBox.Text = userAddress.Phone;
                        ShippingEmailTextBox.Text = userAddress.Email;
                    }
                }

                /// <summary>
                /// Precondition: the caller has already checked that the list exists and belongs to
                /// this user. ClearForm runs first because it rebuilds the country drop-downs and
                /// resets every field; the saved values then overwrite those defaults.
                /// </summary>
                private void LoadData(int wishListID)
                {
                    ClearForm();

                    WishList wishList = wishListController.GetWishList(wishListID);

                    WishListIDLabel.Text = wishList.WishListID.ToString();
                    NameTextBox.Text = wishList.Name;
                    WishListTypeRadioButtonList.SelectedValue = wishList.WishListType.ToString();
                    PublishedCheckBox.Checked = wishList.Published;

                    // The share link points at the module page that shows a single wish list. It
                    // is built only when such a tab exists (id above 0), so the link stays empty
                    // otherwise.
                    int wishListTabID = Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.WishList, false);
                    if (wishListTabID > 0)
                    {
                        // The link carries the list's GUID in "N" format (32 hex digits, no
                        // hyphens) rather than the numeric id. Whoever holds the link does not
                        // need the row id.
                        string[] parms = new string[] { Global.QueryStringKeys.WishListGUID + "=" + Server.UrlEncode(wishList.WishListGUID.ToString("N")) };
                        ShareLinkHyperLink.NavigateUrl = DotNetNuke.Common.Globals.NavigateURL(wishListTabID, "", parms);
                        ShareLinkHyperLink.Text = ShareLinkHyperLink.NavigateUrl;
                    }

                    // Event dates are stored in UTC and shown in the portal's time zone.
                    // UpdateDataFromForm converts them back on save.
                    EventDateDnnDatePicker.SelectedDate = wishList.EventDate == null ? null : (DateTime?)TimeZoneInfo.ConvertTimeFromUtc((DateTime)wishList.EventDate, PortalSettings.TimeZone);

                    // Assumes the stored event country code (empty for "not applicable") matches
                    // an item that ClearForm has just added.
                    EventCountryCodeDropDownList.SelectedValue = wishList.EventCountryCode;
                    EventSubdivisionCodeDropDownList.Items.Clear();
                    // Unlike the shipping list, the event subdivision list always starts with the
                    // blank "not applicable" item.
                    EventSubdivisionCodeDropDownList.Items.Add(new ListItem(Localization.GetString(Global.LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), ""));
                    if (!String.IsNullOrEmpty(wishList.EventCountryCode))
                    {
                        // Uses GetSubdivisionsByCountryCode for the saved country, not the
                        // active-only lookup that ClearForm and the change handler use.
                        var subdivisionList = Subdivision.GetSubdivisionsByCountryCode(wishList.EventCountryCode);
                        var regionList = listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + ":" + wishList.EventCountryCode);
                        subdivisionList.ForEach(s => { var listEntry = regionList.Where(c => c.Value == s.IsoCode.Substring(3)).FirstOrDefault(); if (listEntry != null) s.Name = listEntry.Text; });
                        subdivisionList = subdivisionList.OrderBy(c => c.Name).ToList();
                        subdivisionList.ForEach(s => EventSubdivisionCodeDropDownList.Items.Add(new ListItem(s.Name, s.IsoCode)));
                        EventSubdivisionCodeDropDownList.SelectedValue = String.IsNullOrEmpty(wishList.EventSubdivisionCode) ? null : wishList.EventSubdivisionCode;
                    }
                    EventCityTextBox.Text = wishList.EventCity;

                    // The personal message is stored as localized content. GetValue reads the text
                    // for the current locale, and UpdateDataFromForm writes it back with SetValue.
                    PersonalMessageTextBox.Text = ContentLocale.GetValue(wishList.PersonalMessage);

                    RegistrantFirstNameTextBox.Text = wishList.RegistrantFirstName;
                    RegistrantLastNameTextBox.Text = wishList.RegistrantLastName;
                    Registrant2FirstNameTextBox.Text = wishList.Registrant2FirstName;
                    Registrant2LastNameTextBox.Text = wishList.Registrant2LastName;

                    ShippingFirstNameTextBox.Text = wishList.ShippingFirstName;
                    ShippingLastNameTextBox.Text = wishList.ShippingLastName;
                    ShippingCompanyTextBox.Text = wishList.ShippingCompany;
                    ShippingStreetTextBox.Text = wishList.ShippingStreet;
                    ShippingCityTextBox.Text = wishList.ShippingCity;

                    // With no saved shipping country, the country and subdivision lists keep what
                    // ClearForm set up.
                    if (!String.IsNullOrEmpty(wishList.ShippingCountryCode))
                    {
                        ShippingCountryDropDownList.SelectedValue = wishList.ShippingCountryCode;
                        var subdivisionList = Subdivision.GetSubdivisionsByCountryCode(wishList.ShippingCountryCode);
                        var regionList = listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + ":" + wishList.ShippingCountryCode);
                        subdivisionList.ForEach(s => { var listEntry = regionList.Where(c => c.Value == s.IsoCode.Substring(3)).FirstOrDefault(); if (listEntry != null) s.Name = listEntry.Text; });
                        subdivisionList = subdivisionList.OrderBy(c => c.Name).ToList();
                        ShippingSubdivisionDropDownList.Items.Clear();
                        if (!Configuration.GeneralProfileSubdivisionRequired) ShippingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(Global.LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), ""));
                        subdivisionList.ForEach(s => ShippingSubdivisionDropDownList.Items.Add(new ListItem(s.Name, s.IsoCode)));
                    }
                    // Runs whether or not a country was saved, so a saved subdivision is selected
                    // against whatever list is now in place.
                    ShippingSubdivisionDropDownList.SelectedValue = String.IsNullOrEmpty(wishList.ShippingSubdivisionCode) ? null : wishList.ShippingSubdivisionCode;
                    ShippingPostalCodeTextBox.Text = wishList.ShippingPostalCode;
                    // With no saved shipping country the postal code stays required. Otherwise it
                    // follows the country's postal code system.
                    ShippingPostalCodeRequiredFieldValidator.Enabled = !String.IsNullOrEmpty(wishList.ShippingCountryCode) ? Country.GetCountryByIsoAlpha2Code(wishList.ShippingCountryCode).HasPostalCodeSystem : true;
                    ShippingPhoneTextBox.Text = wishList.ShippingPhone;
                    ShippingEmailTextBox.Text = wishList.ShippingEmail;

                    // The item grid exists only for saved lists. ClearForm hides it, and it is
                    // shown again here once it has rows.
                    ReloadDetailGrid();
                    WishListDetailGridView.Visible = true;
                }

                /// <summary>
                /// Resets the form to the defaults for a new list. Registrant and shipping names,
                /// phone and email come from the signed-in user's profile. Both country drop-downs
                /// are rebuilt from scratch, and LoadData relies on that.
                /// </summary>
                private void ClearForm()
                {
                    WishListIDLabel.Text = "";
                    NameTextBox.Text = "";
                    // A new list defaults to wish-list type 1.
                    WishListTypeRadioButtonList.SelectedValue = 1.ToString();
                    PublishedCheckBox.Checked = false;
                    ShareLinkHyperLink.Text = "";
                    ShareLinkHyperLink.NavigateUrl = "";

                    EventDateDnnDatePicker.SelectedDate = null;
                    PersonalMessageTextBox.Text = "";

                    var countryList = Country.GetCountries();
                    // Country names are replaced with DNN's localized country entries where one
                    // exists, then sorted by the resulting name.
                    countryList.ForEach(c => { var listEntry = listController.GetListEntryInfo(Global.ListNames.Country, c.IsoAlpha2Code); if (listEntry != null) c.Name = listEntry.Text; });
                    countryList = countryList.OrderBy(c => c.Name).ToList();
                    EventCountryCodeDropDownList.Items.Clear();
                    // The event country can be left unset through its blank "not applicable" item.
                    EventCountryCodeDropDownList.Items.Add(new ListItem(Localization.GetString(Global.LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), ""));
                    countryList.ForEach(c => EventCountryCodeDropDownList.Items.Add(new ListItem(c.Name, c.IsoAlpha2Code)));
                    // The default event country is the user's profile country when it has one.
                    // Otherwise it is the portal's default country, and only if that country is in
                    // the list.
                    if (UserInfo == null || UserInfo.Profile == null || String.IsNullOrEmpty(UserInfo.Profile.GetCountryCode()))
                    {
                        var defaultCountry = Global.GetDefaultCountry(PortalId);
                        if (defaultCountry != null && countryList.Exists(c => c.IsoAlpha2Code == defaultCountry.IsoAlpha2Code)) EventCountryCodeDropDownList.SelectedValue = defaultCountry.IsoAlpha2Code;
                    }
                    else
                    {
                        Country country = Country.GetCountryByIsoAlpha2Code(UserInfo.Profile.GetCountryCode()); if (country != null) EventCountryCodeDropDownList.SelectedValue = country.IsoAlpha2Code;
                    }

                    EventSubdivisionCodeDropDownList.Items.Clear();
                    EventSubdivisionCodeDropDownList.Items.Add(new ListItem(Localization.GetString(Global.LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), ""));
                    // Subdivisions are listed only when a country is selected. With "not
                    // applicable" selected, the list holds only the blank item.
                    if (EventCountryCodeDropDownList.SelectedValue != "")
                    {
                        var subdivisionList = Subdivision.GetActiveSubdivisionsByCountryCode(EventCountryCodeDropDownList.SelectedValue);
                        var eventRegionList = listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + ":" + EventCountryCodeDropDownList.SelectedValue);
                        subdivisionList.ForEach(s => { var listEntry = eventRegionList.Where(c => c.Value == s.IsoCode.Substring(3)).FirstOrDefault(); if (listEntry != null) s.Name = listEntry.Text; });
                        subdivisionList = subdivisionList.OrderBy(c => c.Name).ToList();
                        subdivisionList.ForEach(s => EventSubdivisionCodeDropDownList.Items.Add(new ListItem(s.Name, s.IsoCode)));
                    }

                    EventCityTextBox.Text = "";

                    RegistrantFirstNameTextBox.Text = UserInfo.FirstName;
                    RegistrantLastNameTextBox.Text = UserInfo.LastName;
                    Registrant2FirstNameTextBox.Text = "";
                    Registrant2LastNameTextBox.Text = "";

                    // An index of -1 clears the saved-address choice, so no address is
                    // preselected.
                    this.UserAddressDropDownListControl.SelectedIndex = -1;
                    ShippingFirstNameTextBox.Text = UserInfo.FirstName;
                    ShippingLastNameTextBox.Text = UserInfo.LastName;
                    ShippingCompanyTextBox.Text = "";
                    ShippingStreetTextBox.Text = "";
                    ShippingCityTextBox.Text = "";

                    countryList.ForEach(c => { var listEntry = listController.GetListEntryInfo(Global.ListNames.Country, c.IsoAlpha2Code); if (listEntry != null) c.Name = listEntry.Text; });
                    countryList = countryList.OrderBy(c => c.Name).ToList();
                    // The shipping country list has no blank item, so a shipping country is always
                    // submitted.
                    ShippingCountryDropDownList.Items.Clear();
                    countryList.ForEach(c => ShippingCountryDropDownList.Items.Add(new ListItem(c.Name, c.IsoAlpha2Code)));
                    // The default shipping country follows the same rule as the event country:
                    // profile country first, then the portal default. It also sets the postal-code
                    // requirement for that country.
                    if (UserInfo == null || UserInfo.Profile == null || String.IsNullOrEmpty(UserInfo.Profile.GetCountryCode()))
                    {
                        var defaultCountry = Global.GetDefaultCountry(PortalId);
                        if (defaultCountry != null && countryList.Exists(c => c.IsoAlpha2Code == defaultCountry.IsoAlpha2Code))
                        {
                            ShippingCountryDropDownList.SelectedValue = defaultCountry.IsoAlpha2Code;
                            ShippingPostalCodeRequiredFieldValidator.Enabled = defaultCountry.HasPostalCodeSystem;
                        }
                    }
                    else
                    {
                        Country country = Country.GetCountryByIsoAlpha2Code(UserInfo.Profile.GetCountryCode());
                        if (country != null)
                        {
                            ShippingCountryDropDownList.SelectedValue = country.IsoAlpha2Code;
                            ShippingPostalCodeRequiredFieldValidator.Enabled = country.HasPostalCodeSystem;
                        }
                    }

                    // Fills subdivisions for whichever shipping country is selected after the
                    // defaults above. They come from the active-only lookup and are localized and
                    // sorted the same way as elsewhere.
                    var shippingSubdivisionList = Subdivision.GetActiveSubdivisionsByCountryCode(ShippingCountryDropDownList.SelectedValue);
                    var regionList = listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + ":" + ShippingCountryDropDownList.SelectedValue);
                    shippingSubdivisionList.ForEach(s => { var listEntry = regionList.Where(c => c.Value == s.IsoCode.Substring(3)).FirstOrDefault(); if (listEntry != null) s.Name = listEntry.Text; });
                    shippingSubdivisionList = shippingSubdivisionList.OrderBy(c => c.Name).ToList();
                    ShippingSubdivisionDropDownList.Items.Clear();
                    if (!Configuration.GeneralProfileSubdivisionRequired) ShippingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(Global.LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), ""));
                    shippingSubdivisionList.ForEach(s => ShippingSubdivisionDropDownList.Items.Add(new ListItem(s.Name, s.IsoCode)));
                    ShippingPostalCodeTextBox.Text = "";
                    ShippingPostalCodeRequiredFieldValidator.Enabled = true;
                    ShippingPhoneTextBox.Text = UserInfo.Profile.Telephone;
                    ShippingEmailTextBox.Text = UserInfo.Email;

                    // A new list has no items yet, so the item grid is hidden.
                    WishListDetailGridView.Visible = false;
                }

                /// <summary>
                /// Runs when the shipping country changes. It updates the postal-code requirement
                /// and rebuilds the subdivision list, so any earlier subdivision choice is dropped.
                /// </summary>
                protected void ShippingCountryDropDownList_SelectedIndexChanged(object sender, EventArgs e)
                {
                    Country country = Country.GetCountryByIsoAlpha2Code(ShippingCountryDropDownList.SelectedValue);
                    // Assumes every country in the drop-down resolves to a Country record.
                    ShippingPostalCodeRequiredFieldValidator.Enabled = country.HasPostalCodeSystem;

                    var subdivisionList = Subdivision.GetActiveSubdivisionsByCountryCode(ShippingCountryDropDownList.SelectedValue);
                    var regionList = listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + ":" + ShippingCountryDropDownList.SelectedValue);
                    subdivisionList.ForEach(s => { var listEntry = regionList.Where(c => c.Value == s.IsoCode.Substring(3)).FirstOrDefault(); if (listEntry != null) s.Name = listEntry.Text; });
                    subdivisionList = subdivisionList.OrderBy(c => c.Name).ToList();
                    ShippingSubdivisionDropDownList.Items.Clear();
                    if (!Configuration.GeneralProfileSubdivisionRequired) ShippingSubdivisionDropDownList.Items.Add(new ListItem(Localization.GetString(Global.LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), ""));
                    subdivisionList.ForEach(s => ShippingSubdivisionDropDownList.Items.Add(new ListItem(s.Name, s.IsoCode)));
                }

                /// <summary>
                /// Runs when the event country changes. Picking "not applicable" (empty value)
                /// leaves only the blank subdivision item.
                /// </summary>
                protected void EventCountryCodeDropDownList_SelectedIndexChanged(object sender, EventArgs e)
                {
                    EventSubdivisionCodeDropDownList.Items.Clear();
                    EventSubdivisionCodeDropDownList.Items.Add(new ListItem(Localization.GetString(Global.LocalizedStrings.Message_NotApplicable, Global.FilePaths.LocalSharedResourceFile), ""));
                    if (EventCountryCodeDropDownList.SelectedValue != "")
                    {
                        var subdivisionList = Subdivision.GetActiveSubdivisionsByCountryCode(EventCountryCodeDropDownList.SelectedValue);
                        var regionList = listController.GetListEntryInfoItems(Global.ListNames.Region, Global.ListNames.Country + ":" + EventCountryCodeDropDownList.SelectedValue);
                        subdivisionList.ForEach(s => { var listEntry = regionList.Where(c => c.Value == s.IsoCode.Substring(3)).FirstOrDefault(); if (listEntry != null) s.Name = listEntry.Text; });
                        subdivisionList = subdivisionList.OrderBy(c => c.Name).ToList();
                        subdivisionList.ForEach(s => EventSubdivisionCodeDropDownList.Items.Add(new ListItem(s.Name, s.IsoCode)));
                    }
                }

                /// <summary>
                /// Checks the shipping address against the validation method configured for this
                /// portal and the selected country. When none is configured, nothing is checked.
                /// UpdateDataFromForm calls it before copying fields, so any corrections it writes
                /// into the form are what get saved.
                /// </summary>
                private void ValidateAddress()
                {
                    AddressValidationMethodController addressValidationMethodController = new AddressValidationMethodController();
                    AddressValidationMethod addressValidationMethod = addressValidationMethodController.GetSingleByCountry(PortalId, ShippingCountryDropDownList.SelectedValue);

                    if (addressValidationMethod != null)
                    {
                        ValidationRequest validationRequest = new ValidationRequest();

                        validationRequest.Address.City = ShippingCityTextBox.Text;
                        validationRequest.Address.CountryCode = ShippingCountryDropDownList.SelectedValue;
                        validationRequest.Address.PostalCode = ShippingPostalCodeTextBox.Text;
                        validationRequest.Address.Street = ShippingStreetTextBox.Text;
                        validationRequest.Address.SubdivisionCode = ShippingSubdivisionDropDownList.SelectedValue;

                        // The request carries only city, country, postal code, street and
                        // subdivision. Names, phone and email are not part of the check.
                        ValidationResponse validationResponse = addressValidationMethodController.Validate(addressValidationMethod, validationRequest, PortalId);

                        // When the address is approved and the service returns addresses, the
                        // first one overwrites city, postal code, street and subdivision in the
                        // form.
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
                            // For a rejected address, the returned addresses are joined into one
                            // HTML string, each followed by a line break, to list them in the
                            // message.
                            string validAddress = "";
                            foreach (Address address in validationResponse.Addresses) validAddress += address.AddressSingleLine + "<br />";

                            // Severity 3 throws, which aborts the save; SaveLinkButton_Click
                            // catches the exception and shows its text. Severity 2 adds a warning
                            // and lets the save go on. Any other severity lets a rejected address
                            // through without a message. The message format receives the entered
                            // address, the service's message and the list of returned addresses.
                            if (addressValidationMethod.ValidationSeverity == 3) throw new Exception(string.Format(Localization.GetString(Global.LocalizedStrings.Message_AddressValidationInvalid, Global.FilePaths.LocalSharedResourceFile), validationRequest.Address.AddressSingleLine, validationResponse.Message, validAddress));
                            else if (addressValidationMethod.ValidationSeverity == 2) MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, String.Format(Localization.GetString(Global.LocalizedStrings.Message_AddressValidationInvalid, Global.FilePaths.LocalSharedResourceFile), validationRequest.Address.AddressSingleLine, validationResponse.Message, validAddress), DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.YellowWarning));
                        }
                    }
                }

                #endregion

            #region List Handlers

        /// <summary>
        /// The list shows the signed-in user's own records: the data source's userID is this
        /// module's user.
        /// </summary>
        protected void WishListObjectDataSource_Selecting(object sender, ObjectDataSourceSelectingEventArgs e)
        {
            // Runs before every select the data source makes, including the rebind after paging,
            // sorting or a delete.
            e.InputParameters["userID"] = this.UserId;
        }

            /// <summary>
            /// Cancels the grid's built-in delete so the data source's delete method is not called,
            /// and deletes through the controller instead.
            /// </summary>
            protected void WishListGridView_RowDeleting(object sender, GridViewDeleteEventArgs e)
            {
                e.Cancel = true;

                // The grid's data key for the row is the wish-list id.
                WishList wishList = wishListController.GetWishList((int)WishListGridView.DataKeys[e.RowIndex].Value);
                wishListController.DeleteWishList(wishList);

                // When the deleted row was the only one on its page, steps back one page, but not
                // below 0, so the rebind does not land on an empty page. For example, the last row
                // on page index 2 moves the grid to page index 1.
                if (WishListGridView.Rows.Count == 1) WishListGridView.PageIndex = System.Math.Max(0, WishListGridView.PageIndex - 1);
                WishListGridView.DataBind();
            }

            /// <summary>
            /// Builds each data row's edit link and shows the localized type name. The edit link
            /// carries the grid's current page, sort direction and sort expression inside its
            /// return URL, and Page_Load reads them back from there.
            /// </summary>
            protected void WishListGridView_RowDataBound(object sender, GridViewRowEventArgs e)
            {
                if (e.Row.RowType == DataControlRowType.DataRow)
                {
                    WishList wishList = (WishList)e.Row.DataItem;

                    HyperLink editHyperLink = (HyperLink)e.Row.FindControl("EditHyperLink");
                    // The sort direction goes into the URL as its integer enum value, which
                    // Page_Load turns back into a SortDirection.
                    string wishListsRoute = Global.RouteUrl(new NameValueCollection() { { Global.QueryStringKeys.WishListPageViewIndex, WishListGridView.PageIndex.ToString() }, { Global.QueryStringKeys.WishListSortDirection, ((int)WishListGridView.SortDirection).ToString() }, { Global.QueryStringKeys.WishListSortExpression, WishListGridView.SortExpression } });
                    editHyperLink.NavigateUrl = Global.RouteUrl(new NameValueCollection() { { Global.QueryStringKeys.WishListID, wishList.WishListID.ToString() }, { Global.QueryStringKeys.ReturnUrl, wishListsRoute } });
                    // Cell 4 shows the list type's localized name, with the numeric type used as
                    // the resource key.
                    e.Row.Cells[4].Text = Localization.GetString(wishList.WishListType.ToString(), Global.FilePaths.LocalWishListTypeResourceFile);

                    ((LinkButton)e.Row.Cells[1].FindControl("DeleteHyperLink")).OnClientClick = "return confirm('" + Localization.GetString(Global.LocalizedStrings.Message_ConfirmDelete, Global.FilePaths.LocalSharedResourceFile) + "');";
                }
            }

            #endregion

            #region Detail Handlers

                /// <summary>
                /// Returns an empty string for an unpublished product. Otherwise it builds a
                /// product detail URL carrying both the product id and the variant id, each
                /// combined with a URL name by Util.OptimizeQueryValue.
                /// </summary>
                private string GetProductDetailUrl(Product product, ProductVariant productVariant)
                {
                    if (product.Published)
                    {
                        // The product's URL name is used when it has one. Otherwise the product
                        // name is used.
                        string[] parameters = new string[] { Global.QueryStringKeys.ProductID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(), String.IsNullOrEmpty(ContentLocale.GetValue(product.UrlName)) ? ContentLocale.GetValue(product.Name) : ContentLocale.GetValue(product.UrlName))), Global.QueryStringKeys.ProductVariantID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(productVariant.ProductVariantID.ToString(), productVariant.GetLocalizedUrlNameOrDefault())) };
                        // A product's ProductDetailUrl, when set, holds a tab id as text, which is
                        // resolved to the tab for the current locale. Otherwise the portal's
                        // default product detail tab is used.
                        return DotNetNuke.Common.Globals.NavigateURL((String.IsNullOrEmpty(product.ProductDetailUrl) ? Global.GetLocalizedDefaultModuleTabID(PortalId, Global.ModuleDefinitionNames.ProductDetail, true) : Util.GetLocalizedTabID(Int32.Parse(product.ProductDetailUrl), PortalId)), "", parameters);
                    }
                    return "";
                }

                /// <summary>
                /// Builds a DataTable with one row per item that can be shown, binds it to the item
                /// grid, and requires WishListID to be set. Items whose product cannot be bought by
                /// this user, or whose variant is missing, get no row but stay in the list.
                /// </summary>
                private void ReloadDetailGrid()
                {
                    Dictionary<int, double> productAverageOverallRatings = null;

                    ProductController productController = new ProductController();
                    GalleryController galleryController = new GalleryController();
                    ProductVariantController productVariantController = new ProductVariantController();
                    TaxClassController taxClassController = new TaxClassController();
                    WishListDetailController wishListDetailController = new WishListDetailController();

                    // Column names must match the binding expressions in the grid's templates.
                    // Columns without a stated type hold strings.
                    DataTable dataTable = new DataTable();
                    dataTable.Columns.Add("WishListDetailID", typeof(int));
                    dataTable.Columns.Add("ProductVariantID", typeof(int));
                    dataTable.Columns.Add("ProductNameText");
                    dataTable.Columns.Add("ProductNameHtml");
                    dataTable.Columns.Add("ProductImageWidth", typeof(Unit));
                    dataTable.Columns.Add("ProductImageUrl");
                    dataTable.Columns.Add("ProductImageAlt");
                    dataTable.Columns.Add("ProductImageVisible", typeof(bool));
                    dataTable.Columns.Add("ProductDetailUrl");
                    dataTable.Columns.Add("ProductDetail");
                    dataTable.Columns.Add("SummaryHtml");
                    dataTable.Columns.Add("SummaryVisible", typeof(bool));
                    dataTable.Columns.Add("EstimatedOverallRatingVisible", typeof(bool));
                    dataTable.Columns.Add("EstimatedOverallRating", typeof(double));
                    dataTable.Columns.Add("PriceTextVisible", typeof(bool));
                    dataTable.Columns.Add("PriceText");
                    dataTable.Columns.Add("PriceHtml");
                    dataTable.Columns.Add("MSRPVisible", typeof(bool));
                    dataTable.Columns.Add("MSRPHtml");
                    dataTable.Columns.Add("RecurringPaymentText");
                    dataTable.Columns.Add("RegularPriceHtml");
                    dataTable.Columns.Add("SavingsVisible", typeof(bool));
                    dataTable.Columns.Add("SavingsText");
                    dataTable.Columns.Add("ProductPromotionVisible", typeof(bool));
                    dataTable.Columns.Add("ProductPromotionText");
                    dataTable.Columns.Add("DesiredQuantity", typeof(int));
                    dataTable.Columns.Add("PreferredQuantity", typeof(int));
                    dataTable.Columns.Add("QuantityVisible", typeof(bool));
                    dataTable.Columns.Add("QuantityText");
                    dataTable.Columns.Add("ProductOptionNameText");
                    dataTable.Columns.Add("ProductOptionNameHtml");
                    dataTable.Columns.Add("OrderQuantityLabelText");
                    dataTable.Columns.Add("OrderQuantityPlaceHolder");
                    dataTable.Columns.Add("OrderQuantityHelpText");
                    dataTable.Columns.Add("OrderQuantityMin", typeof(double));
                    dataTable.Columns.Add("OrderQuantityMax");
                    dataTable.Columns.Add("OrderQuantityDefaultValue");
                    dataTable.Columns.Add("OrderQuantityVisible", typeof(bool));
                    dataTable.Columns.Add("OrderQuantityRowVisible", typeof(bool));
                    dataTable.Columns.Add("OrderQuantityReadOnly", typeof(bool));
                    dataTable.Columns.Add("OrderQuantityEnabled", typeof(bool));
                    dataTable.Columns.Add("InventoryVisible", typeof(bool));
                    dataTable.Columns.Add("InventoryText");
                    dataTable.Columns.Add("InventoryHtml");
                    dataTable.Columns.Add("AddToCartRadioVisible", typeof(bool));
                    dataTable.Columns.Add("AddToCartVisible", typeof(bool));
                    dataTable.Columns.Add("AddToCartText");
                    dataTable.Columns.Add("AddToCartEnabled", typeof(bool));
                    dataTable.Columns.Add("BuyNowVisible", typeof(bool)).DefaultValue = false; // no row sets it before it is read below
                    dataTable.Columns.Add("BuyNowText");
                    dataTable.Columns.Add("BuyNowEnabled", typeof(bool));

                    // Loads the list's items, plus the ordered sales-order lines and orders that
                    // reference this wish list, all at once, so each row is filled from memory.
                    List<WishListDetailView> wishListDetailViews = wishListDetailController.GetWishListDetailViews((int)WishListID).ToList();
                    IEnumerable<SalesOrderDetail> wishListSalesOrderDetails = new SalesOrderDetailController().GetOrderedSalesOrderDetailsByWishList((int)WishListID).ToList();
                    IEnumerable<SalesOrder> wishListSalesOrders = new SalesOrderController().GetOrderedSalesOrdersByWishList((int)WishListID).ToList();
                    // Sums purchased quantity per variant across all order lines. For example, two
                    // lines for the same variant with quantities 2 and 3 give 5.
                    Dictionary<int, int> wishListPurchaseTimes = wishListSalesOrderDetails.GroupBy(sod => sod.ProductVariantID).Select(g => new { ProductVariantID = g.Key, WishListPurchasedQuantity = g.Sum(sod => sod.Quantity) }).ToDictionary(k => k.ProductVariantID, s => s.WishListPurchasedQuantity);
                    // Fetches average ratings for all listed products in one call, keyed by
                    // product id.
                    productAverageOverallRatings = new ProductReviewController().GetProductAverageOverallRatings(wishListDetailViews.Select(c => c.Product.ProductID).ToList());

                    // Tax estimates below use the portal's default country, which must exist.
                    string defaultCountryCode = Global.GetDefaultCountry(PortalId).IsoAlpha2Code;
                    foreach (WishListDetailView wishListDetailView in wishListDetailViews)
                    {
                        Product product = wishListDetailView.Product;
                        ProductVariant variant = wishListDetailView.ProductVariant;

                        // Availability is checked for the current user and request IP. Only rows
                        // that pass go into the grid.
                        if (productController.IsAvailableForPurchase(product, null, UserInfo, Request.UserHostAddress, PortalId) && variant != null)
                        {
                            DataRow dataRow = dataTable.NewRow();
                            dataRow["WishListDetailID"] = wishListDetailView.WishListDetail.WishListDetailID;
                            dataRow["ProductVariantID"] = variant.ProductVariantID;
                            dataRow["ProductNameHtml"] = dataRow["ProductNameText"] = ContentLocale.GetValue(product.Name);

                            // Prefers the variant's default image gallery and falls back to the
                            // product's. The thumbnail width comes from the configuration whether
                            // or not an image is found.
                            Gallery gallery = galleryController.GetDefaultGalleryByProductVariant(variant.ProductVariantID, GalleryFormatType.Image);
                            if (gallery == null) gallery = galleryController.GetDefaultGalleryByProduct(product.ProductID, GalleryFormatType.Image);
                            dataRow["ProductImageWidth"] = Unit.Pixel(Configuration.GalleryProductsThumbnailWidth);
                            if (gallery != null)
                            {
                                // The thumbnail path is assembled from the portal's folder, the
                                // gallery upload folder fragment and the localized media file
                                // name.
                                dataRow["ProductImageUrl"] = Global.FilePaths.PortalsRootFolder + PortalId + Global.FilePaths.UploadedGalleryFilesFolderView_ConcatFragment + "Thumbnails/" + ContentLocale.GetValue(gallery.MediaFile);
                                dataRow["ProductImageAlt"] = ContentLocale.GetValue(gallery.AlternateText);
                                dataRow["ProductImageVisible"] = true;
                            }
                            else dataRow["ProductImageVisible"] = false;

                            List<string> parameters = new List<string>();
                            // The product link here carries only the product id, not the variant,
                            // and uses the same URL-name fallback as GetProductDetailUrl.
                            parameters.Add(Global.QueryStringKeys.ProductID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(), String.IsNullOrEmpty(ContentLocale.GetValue(product.UrlName)) ? ContentLocale.GetValue(product.Name) : ContentLocale.GetValue(product.UrlName))));
                            dataRow["ProductDetailUrl"] = DotNetNuke.Common.Globals.NavigateURL((String.IsNullOrEmpty(product.ProductDetailUrl) ? productDetailTabID : Util.GetLocalizedTabID(Int32.Parse(product.ProductDetailUrl), PortalId)), "", parameters.ToArray());
                            // Copies the URL into ProductDetail, the column that the rows are
                            // finally sorted by.
                            dataRow["ProductDetail"] = dataRow["ProductDetailUrl"];

                            // The summary is stored HTML-encoded and decoded here for display.
                            dataRow["SummaryHtml"] = Server.HtmlDecode(ContentLocale.GetValue(product.Summary));
                            dataRow["SummaryVisible"] = true;

                            // Selected, non-deleted component parts with a positive default
                            // quantity are combined into the variant, so the Combined* prices
                            // include them. Each part is priced for its quantity times the
                            // variant's default quantity: a part quantity of 2 and a default of 3
                            // price 6 units.
                            var tempComponentParts = variant.ActiveProductComponents.SelectMany(c => c.ProductParts).Where(c => !c.Deleted && c.Selected && c.DefaultQuantity > 0);
                            List<ProductPart> productParts = tempComponentParts.ToList();
                            variant.Combine(productParts);
                            CartController.Instance.CalculateProduct(variant, null, variant.DefaultQuantity, null, null, null, UserInfo, Request.UserHostAddress, PortalId);
                            productParts.ForEach(productPart => CartController.Instance.CalculateProduct(productPart.ProductVariant, productPart, productPart.Quantity * variant.DefaultQuantity, null, null, null, UserInfo, Request.UserHostAddress, PortalId));

                            // Tax is estimated only in the with-tax display mode. It covers the
                            // variant and each distinct combined variant, priced as a
                            // profile-origin order for the default country.
                            if (Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax)
                            {
                                taxClassController.EstimateProductTax(product, variant, null, null, null, PortalId, defaultCountryCode, UserInfo, SalesOrderOriginType.Profile);
                                variant.CombinedProductVariants.Distinct().ToList().ForEach(combinedVariant => taxClassController.EstimateProductTax(combinedVariant.Product, combinedVariant, null, null, null, PortalId, defaultCountryCode, UserInfo, SalesOrderOriginType.Profile));
                            }

                            if (Configuration.ProductReviewsActive && product.AllowProductReview)
                            {
                                dataRow["EstimatedOverallRatingVisible"] = true;
                                // Shows the product's average rating rounded to a whole number
                                // (Math.Round rounds halves to even, so 4.5 gives 4). A product
                                // with no ratings shows 0.
                                dataRow["EstimatedOverallRating"] = productAverageOverallRatings.Where(pr => pr.Key == product.ProductID).Any() ? System.Math.Round(productAverageOverallRatings.Where(pr => pr.Key == product.ProductID).FirstOrDefault().Value) : 0D;
                            }
                            else
                            {
                                dataRow["EstimatedOverallRatingVisible"] = false;
                                dataRow["EstimatedOverallRating"] = 0;
                            }

                            // A promotion price fills PriceText. In the with-tax display mode, the
                            // formatter receives both the net and the with-tax amounts.
                            if (variant.CombinedPromotionPrice != null)
                            {
                                dataRow["PriceTextVisible"] = true;
                                dataRow["PriceText"] = Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax ? CurrencyController.Instance.FormatCurrency(PortalId, variant.CombinedPromotionPrice, variant.CombinedPromotionPriceWithTax) : CurrencyController.Instance.FormatCurrency(PortalId, variant.CombinedPromotionPrice);
                                dataRow["RegularPriceHtml"] = "<span ";
                            }
                            else
                            {
                                dataRow["PriceTextVisible"] = false;
                                dataRow["PriceText"] = "";
                                dataRow["RegularPriceHtml"] = "";
                            }

                            // MSRP is shown only when the variant has one, and is formatted the
                            // same way as the promotion price.
                            if (variant.CombinedMSRP != null)
                            {
                                dataRow["MSRPVisible"] = true;
                                dataRow["MSRPHtml"] = Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax ? CurrencyController.Instance.FormatCurrency(PortalId, variant.CombinedMSRP, variant.CombinedMSRPWithTax) : CurrencyController.Instance.FormatCurrency(PortalId, variant.CombinedMSRP);
                            }
                            else
                            {
                                dataRow["MSRPVisible"] = false;
                                dataRow["MSRPHtml"] = "";
                            }

                            // PriceHtml always holds the regular combined price, formatted for the
                            // current display mode.
                            dataRow["PriceHtml"] = Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax ? CurrencyController.Instance.FormatCurrency(PortalId, variant.CombinedPrice, variant.CombinedPriceWithTax) : CurrencyController.Instance.FormatCurrency(PortalId, variant.CombinedPrice);
                            // Interval 0 means the item is not recurring. Interval 1 leaves the
                            // number out of the format, so only the localized interval type shows.
                            // Larger intervals, such as 3, put the number in front of the type
                            // name.
                            if (variant.RecurringInterval == 0) dataRow["RecurringPaymentText"] = "";
                            else dataRow["RecurringPaymentText"] = String.Format(Localization.GetString(Global.LocalizedStrings.Format_RecurringInterval, Global.FilePaths.LocalSharedResourceFile), variant.RecurringInterval == 1 ? "" : variant.RecurringInterval.ToString(), Localization.GetString(variant.RecurringIntervalType.ToString(), Global.FilePaths.LocalRecurringIntervalTypeResourceFile));
                            dataRow["RegularPriceHtml"] += dataRow["RecurringPaymentText"] + ">";
                            dataRow["ProductOptionNameHtml"] = dataRow["ProductOptionNameText"] = dataRow["RecurringPaymentText"];

                            // Savings show the amount followed by the percentage rounded up. For
                            // example, a fraction of 0.123 gives 12.3, shown as 13%.
                            if (variant.CombinedSavings > 0)
                            {
                                dataRow["SavingsText"] = Configuration.GeneralPriceDisplayMode == (int)Configuration.PriceDisplayMode.AmountIncludesTax ? CurrencyController.Instance.FormatCurrency(PortalId, variant.CombinedSavingsWithTax) + " (" + System.Math.Ceiling(variant.CombinedPercentSavingsWithTax * 100) + "%)" : CurrencyController.Instance.FormatCurrency(PortalId, variant.CombinedSavings) + " (" + System.Math.Ceiling(variant.CombinedPercentSavings * 100) + "%)";
                                dataRow["SavingsVisible"] = true;
                            }
                            else
                            {
                                dataRow["ProductPromotionText"] = "";
                                dataRow["SavingsVisible"] = false;
                            }

                            // A variant with its own price text shows that text instead, hiding
                            // the promotion price and the savings.
                            if (!String.IsNullOrEmpty(ContentLocale.GetValue(variant.PriceText)))
                            {
                                dataRow["ProductPromotionText"] = ContentLocale.GetValue(variant.PriceText);
                                dataRow["ProductPromotionVisible"] = true;
                                dataRow["PriceTextVisible"] = false;
                                dataRow["PriceText"] = "";
                                dataRow["RegularPriceHtml"] = "";
                                dataRow["SavingsVisible"] = false;
                            }

                            // The preferred quantity is always 1, and the quantity column starts
                            // out visible, subject to the product's ShowQuantity flag below.
                            dataRow["PreferredQuantity"] = 1;
                            dataRow["QuantityVisible"] = true;

                            dataRow["QuantityText"] = "";
                            dataRow["ProductOptionNameHtml"] = dataRow["ProductOptionNameText"] = "";

                            // Order controls appear only when the product allows internet orders
                            // and both the product's and the variant's dynamic-form codes have the
                            // add-to-cart-page type. Otherwise every order and cart control is
                            // hidden.
                            if (product.AllowInternetOrder && ((ProductInternetOrderMode)new Code(product.DynamicFormCode).Type == ProductInternetOrderMode.AddToCartPage && (ProductInternetOrderMode)new Code(variant.DynamicFormCode).Type == ProductInternetOrderMode.AddToCartPage))
                            {
                                dataRow["OrderQuantityRowVisible"] = true;
                                dataRow["OrderQuantityVisible"] = true;
                                dataRow["OrderQuantityReadOnly"] = true;
                                // A minimum order quantity becomes both the default and the lower
                                // bound. The maximum is stored as text, and an absent minimum or
                                // maximum leaves that column empty.
                                if (variant.MinOrderQuantity != null)
                                {
                                    dataRow["OrderQuantityDefaultValue"] = variant.MinOrderQuantity.ToString();
                                    dataRow["OrderQuantityMin"] = (double)variant.MinOrderQuantity;
                                }
                                if (variant.MaxOrderQuantity != null) dataRow["OrderQuantityMax"] = variant.MaxOrderQuantity.ToString();
                                if (variant.MinOrderQuantity != null && variant.MinOrderQuantity == variant.MaxOrderQuantity) dataRow["OrderQuantityReadOnly"] = false; else dataRow["OrderQuantityReadOnly"] = true;

                                // A variant with no inventory of its own takes its stock from its
                                // parts. Each part with tracked inventory and an
                                // InventoryEmptyBehavior other than 3 gives floor(inventory ÷
                                // minimum order quantity, 1 when unset), and the smallest value
                                // wins. Parts with inventory 10 and minimum 3 (3 sets) and
                                // inventory 7 and minimum 1 (7 sets) give 3. If no part qualifies,
                                // the stock stays null.
                                int? variantInventory = variant.Inventory;
                                if (variantInventory == null)
                                {
                                    foreach (ProductPart productPart in productParts)
                                    {
                                        if (productPart.ProductVariant.Inventory != null && productPart.ProductVariant.InventoryEmptyBehavior != 3)
                                        {
                                            int partMinOrderQuantity = productPart.MinOrderQuantity == null ? 1 : productPart.MinOrderQuantity.GetValueOrDefault();
                                            int partQuantityAvailable = (int)System.Math.Floor((double)productPart.ProductVariant.Inventory / partMinOrderQuantity);
                                            if (variantInventory == null || partQuantityAvailable < variantInventory) variantInventory = partQuantityAvailable;
                                        }
                                    }
                                }

                                int variantDefaultQuantity = (int)variant.DefaultQuantity;
                                // Null stock means no limit applies. SalesType 1 shows an editable
                                // quantity box instead of the add-to-cart controls, and any other
                                // sales type shows the add-to-cart controls instead.
                                if (variantInventory == null)
                                {
                                    if (variant.SalesType == 1)
                                    {
                                        dataRow["OrderQuantityVisible"] = true;
                                        dataRow["OrderQuantityEnabled"] = true;
                                        dataRow["AddToCartRadioVisible"] = false;
                                        dataRow["AddToCartVisible"] = false;
                                    }
                                    else
                                    {
                                        dataRow["OrderQuantityVisible"] = false;
                                        dataRow["OrderQuantityEnabled"] = false;
                                        dataRow["AddToCartRadioVisible"] = true;
                                        dataRow["AddToCartVisible"] = true;
                                    }
                                }
                                else if (variantInventory != null && variantInventory >= variantDefaultQuantity)
                                {
                                    if (variant.SalesType == 1)
                                    {
                                        dataRow["OrderQuantityVisible"] = true;
                                        dataRow["OrderQuantityEnabled"] = true;
                                        dataRow["AddToCartRadioVisible"] = false;
                                        dataRow["AddToCartVisible"] = false;
                                    }
                                    else
                                    {
                                        dataRow["OrderQuantityVisible"] = false;
                                        dataRow["OrderQuantityEnabled"] = false;
                                        dataRow["AddToCartRadioVisible"] = true;
                                        dataRow["AddToCartVisible"] = true;
                                    }
                                    dataRow["OrderQuantityDefaultValue"] = variantDefaultQuantity.ToString();
                                }
                                else
                                {
                                    dataRow["OrderQuantityVisible"] = false;
                                    dataRow["OrderQuantityEnabled"] = false;
                                    dataRow["AddToCartRadioVisible"] = false;
                                    dataRow["AddToCartVisible"] = false;
                                }

                                // The variant's own availability check can still hide every order
                                // control, whatever the stock allows.
                                if (!productVariantController.IsAvailableForPurchase(variant, null, UserInfo, Request.UserHostAddress, PortalId))
                                {
                                    dataRow["OrderQuantityVisible"] = false;
                                    dataRow["OrderQuantityEnabled"] = false;
                                    dataRow["AddToCartRadioVisible"] = false;
                                    dataRow["AddToCartVisible"] = false;
                                }
                            }
                            else
                            {
                                dataRow["OrderQuantityVisible"] = false;
                                dataRow["OrderQuantityReadOnly"] = false;
                                dataRow["OrderQuantityEnabled"] = false;
                                dataRow["AddToCartRadioVisible"] = false;
                                dataRow["AddToCartVisible"] = false;
                            }

                            // Product-level display flags are applied last, so a product setting
                            // can only hide a control that the steps above made visible.
                            dataRow["AddToCartRadioVisible"] = (bool)dataRow["AddToCartRadioVisible"] && product.ShowPrice;
                            dataRow["AddToCartVisible"] = (bool)dataRow["AddToCartVisible"] && product.ShowPrice;
                            dataRow["SavingsVisible"] = (bool)dataRow["SavingsVisible"] && product.ShowSavings;
                            dataRow["MSRPVisible"] = (bool)dataRow["MSRPVisible"] && product.ShowMSRP;
                            dataRow["QuantityVisible"] = (bool)dataRow["QuantityVisible"] && product.ShowQuantity;
                            dataRow["AddToCartRadioVisible"] = (bool)dataRow["AddToCartRadioVisible"] && product.ShowAddToCart;
                            dataRow["BuyNowVisible"] = (bool)dataRow["BuyNowVisible"] && product.ShowBuyNow;
                            dataRow["AddToCartVisible"] = (bool)dataRow["AddToCartVisible"] && product.ShowAddToCart;
                            dataRow["BuyNowVisible"] = (bool)dataRow["BuyNowVisible"] && product.ShowBuyNow;

                            // DesiredQuantity is what the list owner asked for. InventoryText
                            // holds the total quantity already bought through this list for the
                            // variant, or 0 when nothing was bought.
                            dataRow["DesiredQuantity"] = wishListDetailView.WishListDetail.DesiredQuantity;
                            dataRow["InventoryText"] = wishListPurchaseTimes.ContainsKey(wishListDetailView.WishListDetail.ProductVariantID) ? wishListPurchaseTimes[wishListDetailView.WishListDetail.ProductVariantID] : 0;

                            // PriceText is reused to list the buyers. Each order that bought this
                            // variant adds its billing name, HTML-encoded and prefixed with a line
                            // break. Names are kept once even when several orders share one, then
                            // sorted.
                            List<string> purchasedBy = new List<string>();
                            foreach (int salesOrderID in wishListSalesOrderDetails.Where(sod => sod.ProductVariantID == variant.ProductVariantID).Select(sod => sod.SalesOrderID).Distinct())
                            {
                                string thisPurchasedBy = "";
                                var salesOrder = wishListSalesOrders.Where(so => so.SalesOrderID == salesOrderID).FirstOrDefault();
                                if (salesOrder != null)
                                {
                                    thisPurchasedBy = "<br />" + HttpUtility.HtmlEncode(salesOrder.BillingFirstName + " " + salesOrder.BillingLastName) + " ";
                                    if (!purchasedBy.Contains(thisPurchasedBy)) purchasedBy.Add(thisPurchasedBy);
                                }
                            }
                            purchasedBy.Sort();
                            dataRow["PriceText"] = String.Join("", purchasedBy.ToArray());

                            dataTable.Rows.Add(dataRow);
                        }
                    }

                    // A bound DataTable is read through its DefaultView, so the grid shows rows
                    // ordered by the product detail URL text.
                    dataTable.DefaultView.Sort = "ProductDetail";
                    WishListDetailGridView.DataSource = dataTable;
                    WishListDetailGridView.DataBind();
                }

                /// <summary>
                /// The item grid's data source is not kept across postbacks, so changing page
                /// rebuilds the whole table from the database.
                /// </summary>
                protected void WishListDetailGridView_PageIndexChanging(object sender, GridViewPageEventArgs e)
                {
                    WishListDetailGridView.PageIndex = e.NewPageIndex;
                    ReloadDetailGrid();
                }

                /// <summary>
                /// Cancels the grid's built-in delete, removes the item through the controller and
                /// rebuilds the grid. It steps back a page, but not below 0, when the last row on a
                /// page is removed.
                /// </summary>
                protected void WishListDetailGridView_RowDeleting(object sender, GridViewDeleteEventArgs e)
                {
                    e.Cancel = true;

                    WishListDetailController wishListDetailController = new WishListDetailController();
                    // The row's data key is the wish-list detail id.
                    WishListDetail wishListDetail = wishListDetailController.GetWishListDetail((int)WishListDetailGridView.DataKeys[e.RowIndex].Value);
                    wishListDetailController.Delete(wishListDetail);

                    if (WishListDetailGridView.Rows.Count == 1) WishListDetailGridView.PageIndex = System.Math.Max(0, WishListDetailGridView.PageIndex - 1);
                    ReloadDetailGrid();
                }

                /// <summary>
                /// Resolves the URL against the current request URL, so a relative path such as /x
                /// counts as local. It accepts only http or https with the same host as the
                /// request, compared without regard to case. An absolute URL to any other host
                /// returns false.
                /// </summary>
                private bool IsLocalUrl(string url)
                {
                    Uri uri;
                    return Uri.TryCreate(Request.Url, url, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps) && String.Equals(uri.Host, Request.Url.Host, StringComparison.OrdinalIgnoreCase);
                }

                /// <summary>
                /// Does nothing when a page validator fails. Any exception thrown while saving,
                /// including a severity-3 address rejection, is logged and shown, and the form
                /// keeps what the user entered.
                /// </summary>
                protected void SaveLinkButton_Click(object sender, EventArgs e)
                {
                    if (Page.IsValid)
                    {
                        try
                        {
                            WishList wishList = null;
                            // A new list gets its fields from the form, then a fresh GUID for its
                            // share link and a UTC creation date, before it is inserted.
                            if (WishListID == 0)
                            {
                                wishList = new WishList();
                                UpdateDataFromForm(wishList);
                                wishList.WishListGUID = Guid.NewGuid();
                                wishList.CreateDate = DateTime.UtcNow;
                                wishListController.Insert(wishList);
                            }
                            else
                            {
                                // The ownership check is repeated on save because the id comes
                                // from the query string on every postback.
                                wishList = wishListController.GetWishList((int)WishListID);
                                if (wishList == null || wishList.PortalID != PortalId || wishList.UserID != UserId)
                                {
                                    MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, Localization.GetString(Global.LocalizedStrings.Message_InvalidRequest, Global.FilePaths.LocalSharedResourceFile), DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
                                    return;
                                }
                                UpdateDataFromForm(wishList);
                                wishListController.Update(wishList);
                                
                                WishListDetailController wishListDetailController = new WishListDetailController();
                                // Saves only changed desired quantities. Each grid row's detail id
                                // is matched against this list's saved items. Rows with no match,
                                // an empty quantity box or an unchanged value are skipped.
                                List<WishListDetail> wishListDetails = wishListDetailController.GetWishListDetails(wishList.WishListID).ToList();
                                foreach (GridViewRow row in WishListDetailGridView.Rows)
                                {
                                    if (row.RowType == DataControlRowType.DataRow)
                                    {
                                        int wishListDetailID = (int)WishListDetailGridView.DataKeys[row.RowIndex].Value;
                                        // The quantity box is the Telerik numeric text box in the
                                        // row's second cell. Its value is converted to int when
                                        // stored.
                                        RadNumericTextBox desiredQuantityTextBox = (RadNumericTextBox)row.Cells[1].FindControl("DesiredQuantityTextBox");

                                        WishListDetail wishListDetail = wishListDetails.Where(w => w.WishListDetailID == wishListDetailID).FirstOrDefault();
                                        if (wishListDetail != null)
                                        {
                                            if (desiredQuantityTextBox.Value != null && wishListDetail.DesiredQuantity != desiredQuantityTextBox.Value)
                                            {
                                                wishListDetail.DesiredQuantity = (int)desiredQuantityTextBox.Value;
                                                wishListDetailController.Update(wishListDetail);
                                            }
                                        }
                                    }
                                }
                            }

                            // Redirects back to the return URL only when the button's argument is
                            // Edit and the URL passes IsLocalUrl. Otherwise it stores a success
                            // message in a cookie for Page_Load to show and redirects to this
                            // module with the list's id, keeping the other query values. Passing
                            // false to Redirect lets the request finish normally.
                            if (((LinkButton)sender).CommandArgument == Global.PageActions.Edit && !String.IsNullOrEmpty(this.Request.QueryString[Global.QueryStringKeys.ReturnUrl]) && IsLocalUrl(this.Request.QueryString[Global.QueryStringKeys.ReturnUrl])) Response.Redirect(this.Request.QueryString[Global.QueryStringKeys.ReturnUrl], false);
                            else
                            {
                                Response.SetCookie(new HttpCookie(Global.CookieKeys.MessageSuccess, Localization.GetString(Global.LocalizedStrings.Message_SavedSuccess, Global.FilePaths.LocalSharedResourceFile)));
                                Response.Redirect(Global.RouteUrl(new NameValueCollection() { { Global.QueryStringKeys.WishListID, wishList.WishListID.ToString() } }, this.Request.QueryString), false);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Logs the exception through DNN without replacing the module's
                            // output, then shows its message as an error on the form.
                            Exceptions.ProcessModuleLoadException(ex.Message, this, ex, false);
                            MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, ex.Message, DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
                        }
                    }
                }

                /// <summary>
                /// Handles the item grid's add-to-wishlist, buy-now, add-to-cart and edit commands.
                /// Any other command is ignored here. The command argument is the product variant
                /// id as text.
                /// </summary>
                protected void WishListDetailGridView_RowCommand(object sender, GridViewCommandEventArgs e)
                {
                    if (e.CommandName == Global.PageActions.AddToWishList || e.CommandName == Global.PageActions.BuyNow || e.CommandName == Global.PageActions.AddToCart || e.CommandName == Global.PageActions.Edit)
                    {
                        ProductVariant productVariant = new ProductVariantController().GetProductVariant(Int32.Parse((string)e.CommandArgument));
                        Product product = new ProductController().GetProduct(productVariant.ProductID);

                        List<string> parameters = new List<string>();
                        parameters.Add(Global.QueryStringKeys.ProductID + "=" + Server.UrlEncode(Util.OptimizeQueryValue(product.ProductID.ToString(), String.IsNullOrEmpty(ContentLocale.GetValue(product.UrlName)) ? ContentLocale.GetValue(product.Name) : ContentLocale.GetValue(product.UrlName))));
                        // Buy-now and add-to-cart both send the AddToCart page action. Only when
                        // the configuration enables adding to the cart in place does a return URL
                        // come back to this page. Add-to-wishlist and edit send the Edit action.
                        if (e.CommandName == Global.PageActions.AddToCart || e.CommandName == Global.PageActions.BuyNow)
                        {
                            parameters.Add(Global.QueryStringKeys.PageAction + "=" + Global.PageActions.AddToCart);
                            if (Configuration.WishListAddToCartInPlace) parameters.Add(Global.QueryStringKeys.ReturnUrl + "=" + Server.UrlEncode(Request.RawUrl));
                        }
                        else parameters.Add(Global.QueryStringKeys.PageAction + "=" + Global.PageActions.Edit);

                        // Looks for the quantity box next to the clicked control. When one exists,
                        // its raw text is passed on as the quantity.
                        RadNumericTextBox orderQuantityTextBox = (RadNumericTextBox)((Control)e.CommandSource).Parent.FindControl("OrderQuantityTextBox");
                        if (orderQuantityTextBox != null) parameters.Add(Global.QueryStringKeys.ProductVariantQuantity + "=" + orderQuantityTextBox.Text);

                        // Sends the user to the product's own tab when one is set, otherwise to
                        // the tab found in Page_Load.
                        Response.Redirect(DotNetNuke.Common.Globals.NavigateURL((String.IsNullOrEmpty(product.ProductDetailUrl) ? productDetailTabID : Util.GetLocalizedTabID(Int32.Parse(product.ProductDetailUrl), PortalId)), "", parameters.ToArray()), false);
                    }
                }

                #endregion

        #endregion

        #region Form Members

        /// <summary>
        /// Calls ValidateAddress first, which may throw and stop the save or rewrite shipping
        /// fields, so its corrections are what get copied. Empty subdivision choices are stored as
        /// null. An event country of "not applicable" is stored as an empty string. UserID and
        /// PortalID always become the current user's and portal's.
        /// </summary>
        private void UpdateDataFromForm(WishList wishList)
        {
            ValidateAddress();

            wishList.PortalID = PortalId;
            wishList.WishListType = Int32.Parse(WishListTypeRadioButtonList.SelectedValue);
            wishList.Published = PublishedCheckBox.Checked;

            // SetValue merges the entered text into the existing localized personal message and
            // keeps its other language values.
            wishList.PersonalMessage = ContentLocale.SetValue(wishList.PersonalMessage, PersonalMessageTextBox.Text);

            // The picked event date is read as portal time and stored as UTC, the reverse of the
            // conversion in LoadData.
            wishList.EventDate = EventDateDnnDatePicker.SelectedDate == null ? null : (DateTime?)TimeZoneInfo.ConvertTimeToUtc((DateTime)EventDateDnnDatePicker.SelectedDate, PortalSettings.TimeZone);

            wishList.EventCountryCode = EventCountryCodeDropDownList.SelectedValue;
            wishList.EventSubdivisionCode = EventSubdivisionCodeDropDownList.SelectedValue == "" ? null : EventSubdivisionCodeDropDownList.SelectedValue;
            wishList.EventCity = EventCityTextBox.Text;

            wishList.RegistrantFirstName = RegistrantFirstNameTextBox.Text;
            wishList.RegistrantLastName = RegistrantLastNameTextBox.Text;
            wishList.Registrant2FirstName = Registrant2FirstNameTextBox.Text;
            wishList.Registrant2LastName = Registrant2LastNameTextBox.Text;

            wishList.ShippingFirstName = ShippingFirstNameTextBox.Text;
            wishList.ShippingLastName = ShippingLastNameTextBox.Text;
            wishList.ShippingCompany = ShippingCompanyTextBox.Text;
            wishList.ShippingStreet = ShippingStreetTextBox.Text;
            wishList.ShippingCity = ShippingCityTextBox.Text;
            wishList.ShippingCountryCode = ShippingCountryDropDownList.SelectedValue;
            wishList.ShippingSubdivisionCode = ShippingSubdivisionDropDownList.SelectedValue == "" ? null : ShippingSubdivisionDropDownList.SelectedValue;
            wishList.ShippingPostalCode = ShippingPostalCodeTextBox.Text;
            wishList.ShippingPhone = ShippingPhoneTextBox.Text;
            wishList.ShippingEmail = ShippingEmailTextBox.Text;

            wishList.UserID = UserId;
            wishList.UpdateDate = DateTime.UtcNow;
            wishList.Name = NameTextBox.Text;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Null when the query string has no wish-list id. Otherwise the parsed value, where 0
        /// means a new list. Text that is not a number makes Int32.Parse throw.
        /// </summary>
        public int? WishListID
        {
            get { return String.IsNullOrEmpty(this.Request.QueryString[Global.QueryStringKeys.WishListID]) ? (int?)null : Int32.Parse(this.Request.QueryString[Global.QueryStringKeys.WishListID]); }
        }

        #endregion

        #region ModuleActions

        /// <summary>
        /// Returns an empty collection, so the module adds no entries to its action menu.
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
    }
}
