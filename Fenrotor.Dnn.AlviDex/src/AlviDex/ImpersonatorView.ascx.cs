/*
 * Lets a signed-in user sign in as another portal user. Page_Load registers scripts and styles,
 * fills the search-type list with user name, id, email and every text-typed profile property, and
 * disables the button for anonymous visitors or when no license matches this host. The click
 * handler looks up the target and applies the license, super user and administrator rules. It then
 * caches the caller's id under a new GUID, writes that key and a return address to cookies, swaps
 * the login and redirects. ImpersonatorRestoreView reads those cookies back to undo the switch.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Reflection;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Modules.Actions;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;
using DotNetNuke.Framework;
using DotNetNuke.Security;
using DotNetNuke.Entities.Profile;
using DotNetNuke.Common.Lists;
using Fenrotor.Business.Fenrotor.AlviDex;
using Fenrotor.ComponentModel;
using Fenrotor.ComponentModel.Dnn;
using UserController = DotNetNuke.Entities.Users.UserController;

namespace Fenrotor.Dnn.AlviDex
{
	/// <summary>
	/// The View class displays the content
	/// </summary>
    [LicenseProvider(
         typeof (DnnLicenseProvider))]
    public partial class ImpersonatorView : PortalModuleBase, IActionable
    {
		#region Event Handlers

        protected void Page_Load(object sender, EventArgs e)
        {
            //This needs to be called to ensure proper initialization of the service framework.
            ServicesFramework.Instance.RequestAjaxScriptSupport();
            ServicesFramework.Instance.RequestAjaxAntiForgerySupport();

            // Scripts and styles are registered on every request, postbacks included. The
            // datepicker and dialog files are chosen by culture code; for example, a de-DE portal
            // loads jquery.ui.datepicker-de-DE.js.
            DotNetNuke.Web.Client.ClientResourceManagement.ClientResourceManager.RegisterScript
                (this.Page, "~/Resources/Shared/scripts/jquery/jquery.min.js");
            DotNetNuke.Web.Client.ClientResourceManagement.ClientResourceManager.RegisterStyleSheet
                (this.Page, "~/Resources/Shared/stylesheets/fenrotor.impersonator.css");
            DotNetNuke.Web.Client.ClientResourceManagement.ClientResourceManager.RegisterStyleSheet
                (this.Page, "~/Resources/Shared/stylesheets/impromptu/impromptu.3.2.css");
            DotNetNuke.Web.Client.ClientResourceManagement.ClientResourceManager.RegisterScript
                (this.Page, "~/Resources/Shared/scripts/impromptu/impromptu.3.2.min.js");
            DotNetNuke.Web.Client.ClientResourceManagement.ClientResourceManager.RegisterScript
                (this.Page, "~/Resources/Shared/scripts/jquery/i18n/jquery.ui.datepicker-" + PortalSettings.CultureCode + ".js");
            DotNetNuke.Web.Client.ClientResourceManagement.ClientResourceManager.RegisterScript
                (this.Page, "~/Resources/Shared/scripts/jquery/i18n/jquery.ui.dialog-" + PortalSettings.CultureCode + ".js");
            // Enabled is reset on each load, and the checks below can turn it off again for this
            // request.
            ImpersonateLinkButton.Enabled = true;
            if (!Page.IsPostBack)
            {
                SearchTypeDropDownList.Items.Clear();
                SearchTypeDropDownList.Items.Add(
                    new ListItem(Business.Fenrotor.AlviDex.Global.LocalizedTexts.UserName, "UserName"){Selected = true});
                SearchTypeDropDownList.Items.Add(
                    new ListItem(Business.Fenrotor.AlviDex.Global.LocalizedTexts.UserId, "UserId"));
                SearchTypeDropDownList.Items.Add(
                    new ListItem(Business.Fenrotor.AlviDex.Global.LocalizedTexts.Email,
                                 "Email"));
                // Looks up the list entry for the Text data type, so only profile properties of
                // that type are offered. If the entry is missing, no profile properties are added.
                var textBoxesDataType = new ListController().GetListEntryInfo
                    (
                        "DataType", "Text");
                foreach (ProfilePropertyDefinition property in ProfileController.GetPropertyDefinitionsByPortal(PortalId, false, false))
                {
                    if (textBoxesDataType != null && property.DataType == textBoxesDataType.EntryID)
                    {
                        SearchTypeDropDownList.Items.Add(new ListItem(
                                                              property.PropertyName,
                                                              property.PropertyName));
                    }
                }
                if (!Request.IsAuthenticated)
                {
                    Skin.AddModuleMessage
                        (
                            this, Business.Fenrotor.AlviDex.Global.LocalizedTexts.AnonymousUsersNotSupported, ModuleMessage.ModuleMessageType.BlueInfo);
                    ImpersonateLinkButton.Enabled = false;
                }
            }
            // The license file is read and checked on every load. With no application licenses, an
            // expiry notice is shown and the method returns; the click handler applies its own
            // rule for that case. If licenses exist but none is valid for this product, host,
            // server name, client address and assembly version, an error is shown and the button
            // is disabled.
            var license = (LicenseSet)new DnnLicenseProvider().GetLicense
                (LicenseManager.CurrentContext, GetType(),
                 new LicenseControl
                     (Global.Tokens.PublicKey, Server.MapPath(Global.FilePaths.LicenseFile)), true);
            if (license.ApplicationLicenses.Count == 0)
            {
                Skin.AddModuleMessage(this, Business.Fenrotor.AlviDex.Global.LocalizedTexts.LicenseIsExpired, ModuleMessage.ModuleMessageType.BlueInfo);
                return;
            }
            else if (
                license.ApplicationLicenses.Exists
                    (
                        a =>
                        a.IsValid(
                            Business.Fenrotor.AlviDex.Global.ProductCodes.Impersonator,
                            Request.Url.Host,
                            Request.ServerVariables[
                                Business.Fenrotor.AlviDex.Global.RequestVariables.ServerName],
                            Request.GetUserHostAddress(),
                            Assembly.GetExecutingAssembly().GetName().Version.ToString(), null))
                == false)
            {
                Skin.AddModuleMessage(this, Business.Fenrotor.AlviDex.Global.LocalizedTexts.LicenseNotValidForDomain, ModuleMessage.ModuleMessageType.RedError);
                ImpersonateLinkButton.Enabled = false;
                return;
            }
        }
        protected void ImpersonateLinkButton_Click(object sender, EventArgs e)
        {
            // The click only proceeds when the page's validators pass.
            if (Page.IsValid)
            {
                try
                {
                    var searchValue = 0;
                    // The query must parse as an integer user id. Other text ends with the
                    // not-found message in the placeholder, as does an id with no user or a
                    // deleted one.
                    if (!Int32.TryParse(QueryTextBox.Text, out searchValue))
                    {
                        MessagePlaceHolder.Controls.Add(new Literal
                            {
                                Text = Business.Fenrotor.AlviDex.Global.LocalizedTexts.UserNotFound
                            });
                        return;
                    }
                    var impersonateUser = ServiceLocator
                        <IUserController, UserController>.Instance.GetUser(
                                                                           PortalId,
                                                                           searchValue);
                    if (impersonateUser == null || impersonateUser.IsDeleted)
                    {
                        MessagePlaceHolder.Controls.Add(new Literal
                            {
                                Text = Business.Fenrotor.AlviDex.Global.LocalizedTexts.UserNotFound
                            });
                        return;
                    }
                    // With no application licenses, impersonation still works on localhost or
                    // 127.0.0.1. On any other host it works only for targets whose user name
                    // starts with "test" in any case, such as TestBuyer; every other target stops
                    // after the warning.
                    var license =
                        (LicenseSet)new DnnLicenseProvider().GetLicense
                    (
                        LicenseManager.CurrentContext, GetType(),
                        new LicenseControl
                    (Global.Tokens.PublicKey, Server.MapPath(Global.FilePaths.LicenseFile)), true);
                    if (license.ApplicationLicenses.Count == 0 && Request.Url.Host != "localhost" &&
                        Request.Url.Host != "127.0.0.1")
                    {
                        Skin.AddModuleMessage
                            (this, Business.Fenrotor.AlviDex.Global.LocalizedTexts.LicenseIsExpired, ModuleMessage.ModuleMessageType.YellowWarning);
                        if (
                            impersonateUser.Username.ToLower().StartsWith("test")
                            == false)
                        {
                            return;
                        }
                    }
                    // Super users are never impersonated. Members of the administrators role can
                    // be impersonated only by a caller who is a super user.
                    if (impersonateUser.IsSuperUser == true)
                    {
                        Skin.AddModuleMessage
                            (
                                this, Business.Fenrotor.AlviDex.Global.LocalizedTexts.UsersAreSuperUsers, ModuleMessage.ModuleMessageType.YellowWarning);
                        return;
                    }
                    if (impersonateUser.IsInRole(Business.Fenrotor.AlviDex.Global.RoleNames.Administrators))
                    {
                        if (UserInfo == null || UserInfo.IsSuperUser == false)
                        {
                            Skin.AddModuleMessage
                                (
                                    this, Business.Fenrotor.AlviDex.Global.LocalizedTexts.AdminUsersNotSupported, ModuleMessage.ModuleMessageType.YellowWarning);
                            return;
                        }
                    }
                    // The caller's id is cached under a fresh GUID, so the restore cookie carries
                    // a random key rather than the id. The cache lifetime follows forms
                    // authentication. With sliding expiration the timeout span is passed directly.
                    // Otherwise the entry expires at now plus the timeout: with a 60-minute
                    // timeout set at 10:00, it ends at 11:00.
                    var cacheKey = Guid.NewGuid().ToString();
                    if (FormsAuthentication.SlidingExpiration)
                    {
                        DataCache.SetCache
                            (
                                cacheKey, UserId, FormsAuthentication.Timeout);
                    }
                    else
                    {
                        DataCache.SetCache
                            (
                                cacheKey, UserId,
                                DateTime.Now.Add(FormsAuthentication.Timeout));
                    }
                    // Both cookies are HttpOnly and have no expiry, so they last for the browser
                    // session and cannot be read from page script.
                    Response.SetCookie(
                        new
                            HttpCookie(
                            Global.CookieKeys.RestoreUser,
                            cacheKey)
                            {
                                HttpOnly = true,
                            });
                    string returnUrl;
                    // The RestoreUrl and RedirectUrl settings hold a tab id as text, which
                    // NavigateURL turns into that tab's address. Text that is not numeric makes
                    // Int32.Parse throw, and the catch below reports it.
                    if (!string.IsNullOrEmpty(Convert.ToString(Settings[Global.ModuleSettingKeys.RestoreUrl])))
                    {
                        returnUrl = Globals.NavigateURL(Int32.Parse(Convert.ToString(Settings[Global.ModuleSettingKeys.RestoreUrl])));
                    }
                    else
                    {
                        // Without a configured restore tab, the return address is the current
                        // page.
                        returnUrl = Request.Url.AbsoluteUri;
                    }
                    Response.SetCookie(
                        new HttpCookie(
                            Fenrotor.Business.Fenrotor.AlviDex.Global.CookieKeys.RestoreUrl, returnUrl)
                            {
                                HttpOnly = true,
                            });
                    // The cart cookie is expired with a date a hundred years back, so the caller's
                    // cart does not carry over to the impersonated account.
                    var storefrontCartCookie =
                        new HttpCookie(
                            Fenrotor.Business.Fenrotor.AlviDex.Global.CookieKeys.StorefrontCart + "_" +
                            PortalId);
                    if (storefrontCartCookie != null)
                    {
                        storefrontCartCookie.Expires = DateTime.UtcNow.AddYears(-100);
                        Response.SetCookie(storefrontCartCookie);
                    }
                    //Invalidate DNN user data cache.
                    DataCache.ClearUserCache(PortalSettings.PortalId, Context.User.Identity.Name);
                    //Sign out current user.
                    new PortalSecurity().SignOut();
                    // PersistLogin controls whether the impersonated login is persisted. An absent
                    // setting means false.
                    bool persistLogin = false;
                    if (Settings[Global.ModuleSettingKeys.PersistLogin] != null)
                    {
                        persistLogin = Boolean.Parse(Convert.ToString(Settings[Global.ModuleSettingKeys.PersistLogin]));
                    }
                    //Sign in impersonated user.
                    UserController.ValidateUser(impersonateUser, PortalId, true);
                    UserController.UserLogin(PortalId, impersonateUser, PortalSettings.PortalName,
                                             Request.GetUserHostAddress(), persistLogin);
                    string redirectUrl;
                    // After signing in, the user goes to the configured redirect tab, or to the
                    // current tab when none is set.
                    if (!string.IsNullOrEmpty(Convert.ToString(Settings[Global.ModuleSettingKeys.RedirectUrl])))
                    {
                        redirectUrl =
                            Globals.NavigateURL(
                                Int32.Parse(Convert.ToString(Settings[Global.ModuleSettingKeys.RedirectUrl])));
                    }
                    else
                    {
                        redirectUrl = Globals.NavigateURL();
                    }
                    // Passing false finishes the request without a thread abort, which the catch
                    // below would otherwise receive.
                    Response.Redirect(redirectUrl, false);
                }
                catch (Exception exc)
                {
                    // A failure shows the fixed failure text plus the exception message on the
                    // page. It also passes the exception to the portal's module exception
                    // handling.
                    Skin.AddModuleMessage
                        (
                            this,
                            Business.Fenrotor.AlviDex.Global.LocalizedTexts.ImpersonateFailed +
                            exc.Message,
                            ModuleMessage.ModuleMessageType.YellowWarning);
                    Exceptions.ProcessModuleLoadException(exc.Message, this, exc);
                }
            }
        }

		#endregion

		#region Optional Interfaces
		
		/// <summary>
		/// Registers the module actions required for interfacing with the portal framework
		/// </summary>
		public ModuleActionCollection ModuleActions
		{
			get
			{
				// No module menu actions are offered; the empty collection only satisfies
				// IActionable.
				var actions = new ModuleActionCollection
					{
					};
				return actions;
			}
		}
		#endregion

    }
}
