/*
 * Static helpers for a DotNetNuke module: they map a page to its localized version, create or
 * update portal users from address form fields, and localize list controls and country or region
 * names. They also build media and static URLs, encode values into keyword-prefixed URL segments
 * and write event log entries. The user methods turn an ISO country code and a subdivision code
 * into entry IDs of the site's Country and Region lists, storing null when no entry matches. The
 * URL helpers form a round trip: OptimizeQueryValue doubles each dash of the value and joins
 * sanitized keywords with one dash, and the two Parse methods split such a string back. The only
 * state kept between calls is the shared tab controller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DotNetNuke.Common;
using DotNetNuke.Common.Lists;
using DotNetNuke.Common.Utilities;
using DotNetNuke.ComponentModel;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Profile;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Entities.Users;
using DotNetNuke.Framework;
using DotNetNuke.Security.Membership;
using DotNetNuke.Security.Roles;
using DotNetNuke.Services.Localization;
using DotNetNuke.Services.Log.EventLog;
using Fenrotor.Globalization;

namespace Fenrotor.Dnn
{
    /// <summary>Summary description for Util.</summary>
    public class Util
    {
        /// <summary>
        /// Shared by every call to GetLocalizedTabID and created once, when the class is first
        /// used.
        /// </summary>
        static TabController tabController = new TabController();

        /// <summary>
        /// Private, so no instance can be created outside the class; every member is static.
        /// </summary>
        private Util()
        {
        }

        /// <summary>
        /// Looks up a control with ID "ScrollTop" through the page's FindControl and sets its value
        /// to "0"; pages without one are left as they are, and a control of another type makes the
        /// cast throw.
        /// </summary>
        public static void ResetScrollPosition(Page page)
        {
            HtmlInputHidden inputScrollTop = (HtmlInputHidden) page.FindControl("ScrollTop");
            if( inputScrollTop != null )
                inputScrollTop.Value = "0";
        }

        #region Skin Object Utilities

        #region Links and URLs

        #region GetLocalizedTabID

        /// <summary>
        /// Uses the current thread's culture name, for example "fr-FR", as the culture code.
        /// </summary>
        public static int GetLocalizedTabID(int tabID, int portalID)
        {
            return GetLocalizedTabID(tabID, portalID, System.Threading.Thread.CurrentThread.CurrentCulture.Name);
        }

        /// <summary>
        /// Asks the tab controller for the tab's version in the portal's locale for this culture;
        /// when there is none, the given tab ID comes back unchanged, so callers always get an ID
        /// to link to.
        /// </summary>
        public static int GetLocalizedTabID(int tabID, int portalID, string cultureCode)
        {
            TabInfo tab = tabController.GetTabByCulture(tabID, portalID,
                ComponentBase<ILocaleController, LocaleController>.Instance.GetLocale(portalID, cultureCode));
            if( tab != null )
                return tab.TabID;

            return tabID;
        }

        #endregion

        #endregion

        #endregion

        #region User Account Utilities

        /// <summary>
        /// Copies the form values onto the user and saves only when at least one value actually
        /// differs, so an unchanged form writes nothing. Country and region are compared as list
        /// entry IDs after the same lookups CreateUser uses, and a code with no matching entry
        /// clears the stored value.
        /// </summary>
        public static void UpdateUserProfile(UserInfo user,
            string firstName, string lastName, string street, string unit,
            string city, string countryCode, string subdivisionCode,
            string postalCode, string phone, string cultureCode, PortalSettings portalSettings)
        {
            // Set by any field that changes below; it decides whether the single save at the end
            // runs.
            bool userUpdated = false;

            if( user.FirstName != firstName )
            {
                user.FirstName = firstName;
                userUpdated = true;
            }

            if( user.LastName != lastName )
            {
                user.LastName = lastName;
                userUpdated = true;
            }

            if( user.Profile.Street != street )
            {
                user.Profile.Street = street;
                userUpdated = true;
            }

            if( user.Profile.Unit != unit )
            {
                user.Profile.Unit = unit;
                userUpdated = true;
            }

            if( user.Profile.City != city )
            {
                user.Profile.City = city;
                userUpdated = true;
            }

            // Stays null when no code is given or no Region entry matches, which also clears a
            // stored region.
            string userSubdivision = null;
            if( !string.IsNullOrEmpty(subdivisionCode) )
            {
                // The first two characters pick the country's Region list ("Country.XX") and the
                // text from the fourth character on is matched against entry values: for "CA-ON",
                // list "Country.CA" is searched for value "ON". A one-character code makes the
                // first Substring throw.
                ListEntryInfo subdivision = new ListController().GetListEntryInfoItems("Region", "Country." + subdivisionCode.Substring(0, 2)).Where(l => l.Value == subdivisionCode.Substring(3)).FirstOrDefault();
                if( subdivision != null )
                    userSubdivision = subdivision.EntryID.ToString();
            }

            // The region is stored as the entry ID in string form, so IDs are compared here, not
            // codes.
            if( user.Profile.Region != userSubdivision )
            {
                user.Profile.Region = userSubdivision;
                userUpdated = true;
            }

            // The country code is looked up as an entry value of the Country list; the result
            // stays null when the code is empty or unmatched.
            string userCountry = null;
            if( !string.IsNullOrEmpty(countryCode) )
            {
                ListEntryInfo country = new ListController().GetListEntryInfo("Country", countryCode);
                if( country != null )
                    userCountry = country.EntryID.ToString();
            }

            if( user.Profile.Country != userCountry )
            {
                user.Profile.Country = userCountry;
                userUpdated = true;
            }

            if( user.Profile.PostalCode != postalCode )
            {
                user.Profile.PostalCode = postalCode;
                userUpdated = true;
            }

            if( user.Profile.Telephone != phone )
            {
                user.Profile.Telephone = phone;
                userUpdated = true;
            }

            // The preferred locale follows the current thread culture.
            if( user.Profile.PreferredLocale != System.Threading.Thread.CurrentThread.CurrentCulture.Name )
            {
                user.Profile.PreferredLocale = System.Threading.Thread.CurrentThread.CurrentCulture.Name;
                userUpdated = true;
            }

            // One save through UserController covers every changed field, in the portal taken from
            // the settings.
            if( userUpdated )
                UserController.UpdateUser(portalSettings.PortalId, user);
        }

        /// <summary>
        /// Returns the existing user of that username in the portal, if any, without applying the
        /// arguments to it; otherwise builds a new user from them and registers it. The password is
        /// generated and marked for update, and the account is approved only when the portal uses
        /// public registration. Null comes back when registration reports anything but Success.
        /// </summary>
        public static UserInfo CreateUser(string username, string firstName, string lastName, string street, string unit, string district,
            string city, string countryCode, string subdivisionCode, string postalCode, string email, string phone, string cultureCode,
            int affiliateID, PortalSettings portalSettings)
        {
            UserInfo user = UserController.GetUserByName(portalSettings.PortalId, username);
            if( user != null )
                return user;

            user = new UserInfo();

            user.Profile.InitialiseProfile(portalSettings.PortalId);
            user.PortalID = portalSettings.PortalId;
            user.AffiliateID = affiliateID;
            user.FirstName = firstName;
            user.LastName = lastName;
            // First and last name joined by a space: "Ann" and "Lee" give "Ann Lee".
            user.DisplayName = firstName + " " + lastName;
            user.Email = email;
            user.IsSuperUser = false;
            user.Username = username;

            user.Profile.FirstName = firstName;
            user.Profile.LastName = lastName;
            user.Profile.Street = street;
            user.Profile.Unit = unit;
            user.Profile.City = city;

            if( string.IsNullOrEmpty(subdivisionCode) )
                user.Profile.Region = null;
            else
            {
                // Same lookup as in UpdateUserProfile: the Region entry ID as a string, or null
                // when nothing matches.
                ListEntryInfo subdivision = new ListController().GetListEntryInfoItems("Region", "Country." + subdivisionCode.Substring(0, 2)).Where(l => l.Value == subdivisionCode.Substring(3)).FirstOrDefault();
                if( subdivision == null )
                    user.Profile.Region = null;
                else
                    user.Profile.Region = subdivision.EntryID.ToString();
            }

            // Empty code or no Country entry leaves the country null.
            if( string.IsNullOrEmpty(countryCode) )
                user.Profile.Country = null;
            else
            {
                ListEntryInfo country = new ListController().GetListEntryInfo("Country", countryCode);
                if( country == null )
                    user.Profile.Country = null;
                else
                    user.Profile.Country = country.EntryID.ToString();
            }

            user.Profile.PostalCode = postalCode;
            user.Profile.Telephone = phone;
            user.Profile.PreferredLocale = cultureCode;
            // The new user takes the portal's time zone.
            user.Profile.PreferredTimeZone = portalSettings.TimeZone;

            user.Membership.CreatedDate = DateTime.Now;
            // A generated password; setting UpdatePassword marks it for replacement, which guest
            // accounts below do not do.
            user.Membership.Password = UserController.GeneratePassword();
            user.Membership.UpdatePassword = true;
            // Public registration approves the account at once; any other registration type leaves
            // it unapproved.
            if( portalSettings.UserRegistration == (int) Globals.PortalRegistrationType.PublicRegistration ) //public
                user.Membership.Approved = true;
            else
                user.Membership.Approved = false;

            // The user is passed by ref; on any status other than Success the caller gets null and
            // no status.
            UserCreateStatus status = UserController.CreateUser(ref user);
            if( status != UserCreateStatus.Success )
                return null;

            return user;
        }

        /// <summary>
        /// The guest account for screens whose address form has no unit field.
        /// </summary>
        public static UserInfo CreateGuestUser(string firstName, string lastName, string street, string city,
            string countryCode, string subdivisionCode, string postalCode, string email, string phone, string cultureCode,
            int affiliateID, PortalSettings portalSettings, bool reuse)
        {
            // Forwards with a null unit; everything else is done by the overload that takes a
            // unit.
            return CreateGuestUser(firstName, lastName, street, null, city, countryCode, subdivisionCode, postalCode, email, phone,
                cultureCode, affiliateID, portalSettings, reuse);
        }

        /// <summary>
        /// With reuse set, returns the account whose username is the email if it belongs to this
        /// portal, then any account with that email in this portal or with no portal; otherwise
        /// creates a new guest. The new guest's username is the first free one of several
        /// candidates, and its generated password is not marked for update.
        /// </summary>
        public static UserInfo CreateGuestUser(string firstName, string lastName, string street, string unit, string city,
            string countryCode, string subdivisionCode, string postalCode, string email, string phone, string cultureCode,
            int affiliateID, PortalSettings portalSettings, bool reuse)
        {
            UserInfo user;

            if( reuse )
            {
                // Guests created below take the email as username when it is free, so this finds
                // them again by name.
                user = UserController.GetUserByName(email);
                if( user != null && user.PortalID == portalSettings.PortalId )
                    return user;
            }

            // Searches every portal (Null.NullInteger) with no page limit, then keeps a user whose
            // email matches ignoring case and whose portal ID is this portal or Null.NullInteger.
            if( reuse )
            {
                int totalRecords = 0;
                foreach( UserInfo u in UserController.GetUsersByEmail(Null.NullInteger, email, 0, int.MaxValue, ref totalRecords) )
                    if( u.Email != null && u.Email.ToLower() == email.ToLower() )
                        if( u.PortalID == Null.NullInteger || u.PortalID == portalSettings.PortalId )
                            return u;
            }

            user = new UserInfo();

            user.Profile.InitialiseProfile(portalSettings.PortalId);
            user.PortalID = portalSettings.PortalId;
            user.AffiliateID = affiliateID;
            user.FirstName = firstName;
            user.LastName = lastName;
            user.DisplayName = firstName + " " + lastName;
            user.Email = email;
            user.IsSuperUser = false;
            // Ranges from 1 to 99999 and is used only by the third username candidate.
            int uniqueId = new Random().Next(1, 100000);

            // Candidates in order: the email, first and last name with no separator, that name
            // plus the random number (e.g. "AnnLee4217"), then the first 16 hex digits of a new
            // GUID with its dashes removed.
            if( UserController.GetUserByName(email) == null )
                user.Username = email;
            else if( UserController.GetUserByName(firstName + lastName) == null )
                user.Username = firstName + lastName;
            else if( UserController.GetUserByName(firstName + lastName + uniqueId) == null )
                user.Username = firstName + lastName + uniqueId;
            else
                user.Username = Guid.NewGuid().ToString().Replace("-", "").Substring(0, 16);

            user.Profile.FirstName = firstName;
            user.Profile.LastName = lastName;
            user.Profile.Street = street;
            user.Profile.Unit = unit;
            user.Profile.City = city;

            // Region and country are resolved exactly as in CreateUser.
            if( string.IsNullOrEmpty(subdivisionCode) )
                user.Profile.Region = null;
            else
            {
                ListEntryInfo subdivision = new ListController().GetListEntryInfoItems("Region", "Country." + subdivisionCode.Substring(0, 2)).Where(l => l.Value == subdivisionCode.Substring(3)).FirstOrDefault();
                if( subdivision == null )
                    user.Profile.Region = null;
                else
                    user.Profile.Region = subdivision.EntryID.ToString();
            }

            if( string.IsNullOrEmpty(countryCode) )
                user.Profile.Country = null;
            else
            {
                ListEntryInfo country = new ListController().GetListEntryInfo("Country", countryCode);
                if( country == null )
                    user.Profile.Country = null;
                else
                    user.Profile.Country = country.EntryID.ToString();
            }

            user.Profile.PostalCode = postalCode;
            user.Profile.Telephone = phone;
            user.Profile.PreferredLocale = cultureCode;
            user.Profile.PreferredTimeZone = portalSettings.TimeZone;

            user.Membership.CreatedDate = DateTime.Now;
            user.Membership.Password = UserController.GeneratePassword();
            // Unlike CreateUser, the guest's generated password is not marked for update.
            user.Membership.UpdatePassword = false;
            if( portalSettings.UserRegistration == (int) Globals.PortalRegistrationType.PublicRegistration ) //public
                user.Membership.Approved = true;
            else
                user.Membership.Approved = false;

            // Null on any failed status, as in CreateUser.
            UserCreateStatus status = UserController.CreateUser(ref user);
            if( status != UserCreateStatus.Success )
                return null;

            return user;
        }

        #endregion

        #region Text Formatting Utilites

        /// <summary>
        /// Gives each item the string stored under its "resourcekey" attribute in the resource
        /// file; items without that attribute keep their text.
        /// </summary>
        public static void LocalizeListControl(ListControl ctl, string resourceFile)
        {
            foreach( ListItem item in ctl.Items )
            {
                string resourceKey = item.Attributes["resourcekey"];
                if( ( resourceKey != null ) )
                {
                    string text = Localization.GetString(resourceKey, resourceFile);
                    // Assigns only when the localized text differs from the current text.
                    if( text != item.Text )
                        item.Text = text;
                }
            }
        }

        /// <summary>
        /// Prefers the member of the portal's Administrators role whose username is "admin";
        /// otherwise the member with the lowest user ID, or null when the role has no members.
        /// </summary>
        public static UserInfo GetAdministratorUser(int portalID)
        {
            IList<UserInfo> users = ServiceLocator<IRoleController, RoleController>.Instance.GetUsersByRole(portalID, "Administrators");

            foreach( UserInfo user in users )
                if( user.Username == "admin" )
                    return user;

            //get the user with the smallest user id, sometimes there are more then one default admin account
            return users.OrderBy(u => u.UserID).FirstOrDefault();
        }

        /// <summary>
        /// Gets default user's country based on user portal locale
        /// </summary>
        /// <returns>Default country of the user</returns>
        public static Country GetDefaultCountry(int portalID)
        {
            // First source is the default value of the portal's Country profile property: a
            // two-character value is read as an ISO alpha-2 code, any other length as a country
            // name.
            ProfilePropertyDefinition country = ProfileController.GetPropertyDefinitionByName(portalID, "Country");
            if( country != null && !string.IsNullOrEmpty(country.DefaultValue) )
            {
                Country c = null;
                if( country.DefaultValue.Length == 2 )
                    c = Country.GetCountryByIsoAlpha2Code(country.DefaultValue);
                else
                    c = Country.GetCountryByName(country.DefaultValue);

                if( c != null )
                    return c;
            }

            // Next, the text after the first dash of the thread culture name: "en-GB" gives "GB".
            // A neutral culture such as "en" has no dash and skips this step.
            if( Thread.CurrentThread.CurrentCulture.Name.IndexOf("-") >= 0 )
            {
                Country c = Country.GetCountryByIsoAlpha2Code(Thread.CurrentThread.CurrentCulture.Name.Substring(Thread.CurrentThread.CurrentCulture.Name.IndexOf("-") + 1));
                if( c != null )
                    return c;
            }

            // Falls back to the alpha-2 code "US" when neither source yields a country.
            return Country.GetCountryByIsoAlpha2Code("US");
        }

        /// <summary>
        /// Maps these exact markup strings, each of which renders as nothing visible, to an empty
        /// string; any other text, including these with added whitespace, comes back unchanged.
        /// </summary>
        public static string CleanDnnRichText(string richText)
        {
            if( richText == "<p>&#160;</p>" || richText == "<br />" || richText == "<br/>" || richText == "<div />" || richText == "<div/>" || richText == "<div>&#160;</div>" || richText == "&nbsp;" )
                return "";
            else
                return richText;
        }

        #endregion

        #region Localized Names

        /// <summary>
        /// The region list entry's text for the subdivision (entries keyed by the code within the
        /// country), or the subdivision's own name when the list has none.
        /// </summary>
        public static string GetLocalizedString(Subdivision subdivision, IEnumerable<ListEntryInfo> regionList)
        {
            // A null list counts as having no entry; the match is on an entry value equal to the
            // subdivision code.
            ListEntryInfo entry = regionList == null ? null : regionList.FirstOrDefault(e => e.Value == subdivision.Code);
            // An entry with empty text also falls back to the subdivision name.
            return entry != null && !string.IsNullOrEmpty(entry.Text) ? entry.Text : subdivision.Name;
        }

        /// <summary>
        /// The site's Country list entry text for the country, or its own name when the list has none.
        /// </summary>
        public static string GetLocalizedString(Country country)
        {
            // Looks up the Country list by alpha-2 code, the same key the user methods above use.
            ListEntryInfo entry = new ListController().GetListEntryInfo("Country", country.IsoAlpha2Code);
            return entry != null && !string.IsNullOrEmpty(entry.Text) ? entry.Text : country.Name;
        }

        /// <summary>
        /// The text for a language out of a locale element (&lt;locale en-US="..." fr-FR="..." /&gt;),
        /// else the default language's text, else null.
        /// </summary>
        public static string GetTranslatedText(string localization, string languageCode, string defaultLanguage)
        {
            // Null or empty input gives null without parsing; any other text must be one
            // well-formed XML element or Parse throws.
            if( string.IsNullOrEmpty(localization) )
                return null;

            System.Xml.Linq.XElement xLocale = System.Xml.Linq.XElement.Parse(localization);
            // Attributes are matched by local name, so languageCode "fr-FR" selects the fr-FR
            // attribute; if absent, the defaultLanguage attribute is tried.
            System.Xml.Linq.XAttribute text = xLocale.Attributes().FirstOrDefault(a => a.Name.LocalName == languageCode)
                ?? xLocale.Attributes().FirstOrDefault(a => a.Name.LocalName == defaultLanguage);
            return text != null ? text.Value : null;
        }

        #endregion

        #region Controls and Paths

        public static void FindControlsRecursiveByMatchingType<T>(List<T> matchingControls, Control control)
            where T : Control
        {
            // Passes the caller's list straight through to the web controls helper of the same
            // name.
            Fenrotor.Web.UI.WebControls.Util.FindControlsRecursiveByMatchingType<T>(matchingControls, control);
        }

        public static T FindControlRecursiveByMatchingType<T>(Control control, string id)
            where T : Control
        {
            // Delegates to the web controls helper of the same name.
            return Fenrotor.Web.UI.WebControls.Util.FindControlRecursiveByMatchingType<T>(control, id);
        }

        /// <summary>
        /// A gallery file of a product, kept under the portal's folder ("{app}/Portals/{portalID}/{mediaFile}").
        /// </summary>
        public static string GetImageProductPath(int portalID, string mediaFile)
        {
            // For portal 3, "gallery/a.jpg" and an application path "/shop" this gives
            // "/shop/Portals/3/gallery/a.jpg"; mediaFile is appended as given.
            return Globals.ApplicationPath + "/Portals/" + portalID + "/" + mediaFile;
        }

        /// <summary>
        /// A gallery file of a product variant; variant galleries sit beside the product ones.
        /// </summary>
        public static string GetImageProductVariantPath(int portalID, string mediaFile)
        {
            // Same folder as product files, so both methods return identical paths.
            return GetImageProductPath(portalID, mediaFile);
        }

        /// <summary>
        /// A path relative to the application root ("Images/Clear.gif") as a URL.
        /// </summary>
        public static string ResolveStaticUrl(string path)
        {
            // Any leading tildes and slashes are stripped before joining, so "~/Images/Clear.gif"
            // and "/Images/Clear.gif" both become the application path plus "/Images/Clear.gif".
            return Globals.ApplicationPath + "/" + path.TrimStart('~', '/');
        }

        #endregion

        #region URL Optimization Utilities

        #region optimize urls
        /// <summary>
        /// Returns the keyword part of an encoded segment: for "red-shoes-12--5" the value is
        /// "12-5" and the name is "red-shoes". A segment with no keyword part gives an empty name.
        /// </summary>
        public static string ParseOptimizedQueryName(string optimizedValue)
        {
            string val = ParseOptimizedQueryValue(optimizedValue);
            // Re-encoding the value ("12-5" becomes "12--5", 5 characters) gives its length in the
            // segment; the rest, "red-shoes-", is the prefix.
            string name = optimizedValue.Substring(0, optimizedValue.Length - val.Replace("-", "--").Length);

            if( name != "" )
                name = name.TrimEnd(new char[] { '-' });

            return name;
        }

        /// <summary>
        /// Finds the dash that joins keywords to value and returns the decoded text after it,
        /// turning each "--" back into "-". Null or empty input is returned unchanged.
        /// </summary>
        public static string ParseOptimizedQueryValue(string optimizedValue)
        {
            if( string.IsNullOrEmpty(optimizedValue) )
                return optimizedValue;

            int dashCount = 0;
            int idx = -1;
            // Scans from the end so the joining dash found is the last one, as keywords may hold
            // single dashes too.
            for( int i = optimizedValue.Length - 1; i >= 0; i-- )
            {
                if( optimizedValue[i] == '-' )
                {
                    // dashCount counts every dash seen from the end, not per run; because the
                    // encoded value holds dashes only in pairs, an odd count marks a possible
                    // joining dash and the next dash of the same run cancels it. The first
                    // non-dash after a candidate ends the scan. In "a---b" the first dash joins
                    // and the value is "-b".
                    if( ( ++dashCount % 2 ) != 0 )
                        idx = i;
                    else
                        if( idx >= 0 )
                            idx = -1;
                }
                else
                    if( idx >= 0 )
                        break;
            }

            // No joining dash means the whole string is the value: "12--5" gives "12-5".
            if( idx >= 0 )
            {
                if( optimizedValue.Length >= idx + 1 )
                    return optimizedValue.Substring(idx + 1).Replace("--", "-");
                else
                    return "";
            }
            else
                return optimizedValue.Replace("--", "-");
        }

        /// <summary>
        /// Lowercases the text, turns each character that is not a letter or digit into a dash,
        /// collapses dash runs to one and trims dashes at both ends: "Red Shoes &amp; Boots!"
        /// becomes "red-shoes-boots". Null or empty input is returned unchanged.
        /// </summary>
        public static string SanitizeKeywords(string keywords)
        {
            if( !string.IsNullOrEmpty(keywords) )
            {
                StringBuilder temp = new StringBuilder(keywords.ToLower());

                // Letters and digits of any script are kept, not just ASCII.
                for( int i = 0 ; i < temp.Length ; i++ )
                    if( !char.IsLetterOrDigit(temp[i]) )
                        temp[i] = '-';

                StringBuilder temp2 = new StringBuilder(temp.Length);
                // A dash is copied only when the character before it is not a dash, so each run
                // keeps one dash.
                for( int i = 0 ; i < temp.Length ; i++ )
                {
                    if( temp[i] != '-' )
                        temp2.Append(temp[i]);
                    else
                    {
                        if( i == 0 )
                            temp2.Append(temp[i]);
                        else
                            if( temp[i - 1] != '-' )
                                temp2.Append(temp[i]);
                    }
                }

                // Single dashes only, so the result never contains the "--" that encodes a dash in
                // the value.
                keywords = temp2.ToString();

                //make sure beginning and ending characters are not with -
                keywords = keywords.TrimStart(new char[] { '-' }).TrimEnd(new char[] { '-' });
            }

            return keywords;
        }

        /// <summary>
        /// Doubles each dash of the value so all its dash runs are even, then joins the sanitized
        /// keywords with a single dash: ("12-5", "Red Shoes") gives "red-shoes-12--5".
        /// </summary>
        public static string OptimizeQueryValue(string value, string keywords)
        {
            if( string.IsNullOrEmpty(keywords) )
                return value.Replace("-", "--");

            keywords = SanitizeKeywords(keywords);

            // Keywords made only of symbols, such as "!!", sanitize to nothing, so only the
            // encoded value is returned.
            if( keywords == "" )
                return value.Replace("-", "--");

            return keywords + "-" + value.Replace("-", "--");
        }
        #endregion

        #endregion

        #region Log

        /// <summary>
        /// Writes a "DEBUG" event log entry for the portal with request details when there is an
        /// HTTP context, the calling method and each supplied pair. Any exception is caught and
        /// ignored, so a logging failure does not reach the caller.
        /// </summary>
        public static void LogDebug(int portalID, Dictionary<string, string> logDetails)
        {
            try
            {
                LogInfo log = new LogInfo();
                log.LogPortalID = portalID;
                log.LogTypeKey = "DEBUG";

                // Outside a request there is no context, and the request properties are left out.
                if( HttpContext.Current != null )
                {
                    log.LogProperties.Add(new LogDetailInfo("Request Type", HttpContext.Current.Request.RequestType));
                    log.LogProperties.Add(new LogDetailInfo("URL", HttpContext.Current.Request.Url.AbsoluteUri));
                    log.LogProperties.Add(new LogDetailInfo("User Host Address", HttpContext.Current.Request.UserHostAddress));
                    log.LogProperties.Add(new LogDetailInfo("User Agent", HttpContext.Current.Request.UserAgent));
                }

                System.Diagnostics.StackTrace stackTrace = new System.Diagnostics.StackTrace();
                // Frame 0 is this method, so frame 1 is its direct caller, recorded as full type
                // name plus method name.
                MethodBase method = stackTrace.GetFrame(1).GetMethod();
                log.LogProperties.Add(new LogDetailInfo("Method", method.DeclaringType.FullName + "." + method.Name));

                // A null dictionary throws here and, being caught, drops the whole entry.
                foreach( KeyValuePair<string, string> detail in logDetails )
                    log.LogProperties.Add(new LogDetailInfo(detail.Key, detail.Value));

                new EventLogController().AddLog(log);
            }
            catch { }
        }

        /// <summary>
        /// Same steps as LogDebug; only the log type key differs, taken from the ADMIN_ALERT event
        /// log type.
        /// </summary>
        public static void LogAdminAlert(int portalID, Dictionary<string, string> logDetails)
        {
            try
            {
                LogInfo log = new LogInfo();
                log.LogPortalID = portalID;
                log.LogTypeKey = EventLogController.EventLogType.ADMIN_ALERT.ToString();

                if( HttpContext.Current != null )
                {
                    log.LogProperties.Add(new LogDetailInfo("Request Type", HttpContext.Current.Request.RequestType));
                    log.LogProperties.Add(new LogDetailInfo("URL", HttpContext.Current.Request.Url.AbsoluteUri));
                    log.LogProperties.Add(new LogDetailInfo("User Host Address", HttpContext.Current.Request.UserHostAddress));
                    log.LogProperties.Add(new LogDetailInfo("User Agent", HttpContext.Current.Request.UserAgent));
                }

                System.Diagnostics.StackTrace stackTrace = new System.Diagnostics.StackTrace();
                // Frame 1 is the direct caller of LogAdminAlert.
                MethodBase method = stackTrace.GetFrame(1).GetMethod();
                log.LogProperties.Add(new LogDetailInfo("Method", method.DeclaringType.FullName + "." + method.Name));

                foreach( KeyValuePair<string, string> detail in logDetails )
                    log.LogProperties.Add(new LogDetailInfo(detail.Key, detail.Value));

                // Reached only after every property has been added; any failure before or during
                // the write is discarded by the empty catch.
                new EventLogController().AddLog(log);
            }
            catch { }
        }

        #endregion
    }
}
