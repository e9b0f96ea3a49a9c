/*
 * Lets a user who is impersonating someone switch back to their own account. ImpersonatorView
 * stores the original user's id in the portal data cache under a random key, and writes that key
 * and a return address to cookies. This control reads those values back, signs out the current
 * identity, signs the cached user in and redirects. On first load it hides itself and expires both
 * cookies when no restore cookie exists or the visitor is anonymous, so a leftover cookie does not
 * keep offering a restore. Every path removes cookies by overwriting them with an expiry date in
 * the past.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Modules.Actions;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.UI.Skins;
using Fenrotor.Business.Fenrotor.AlviDex;
using Fenrotor.ComponentModel;
using Fenrotor.ComponentModel.Dnn;

namespace Fenrotor.Dnn.AlviDex
{
	/// <summary>
	/// The View class displays the content
	/// </summary>
    [LicenseProvider(
         typeof (DnnLicenseProvider))]
    public partial class ImpersonatorRestoreView : PortalModuleBase, IActionable
    {
		#region Event Handlers

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!Page.IsPostBack)
            {
                if
                    (
                    Request.Cookies[Fenrotor.Business.Fenrotor.AlviDex.Global.CookieKeys.RestoreUser] !=
                    null)
                {
                    var cachedValue =
                        DataCache.GetCache
                            (
                                Request.Cookies[
                                    Fenrotor.Business.Fenrotor.AlviDex.Global.CookieKeys.RestoreUser]
                                    .Value);
                }
                // The restore panel is hidden when there is nothing to restore or the visitor is
                // no longer signed in. An anonymous visitor who still has the cookie also gets
                // both cookies expired.
                if (Request.Cookies[Fenrotor.Business.Fenrotor.AlviDex.Global.CookieKeys.RestoreUser] ==
                    null ||
                    Request.IsAuthenticated == false)
                {
                    MainPanel.Visible = false;
                    if (Request.Cookies[Fenrotor.Business.Fenrotor.AlviDex.Global.CookieKeys.RestoreUser] !=
                        null)
                    {
                        // Sending a cookie with the same name and an expiry one day in the past
                        // makes the browser drop it.
                        Response.SetCookie
                            (
                                new HttpCookie
                                    (
                                        Fenrotor.Business.Fenrotor.AlviDex.Global.CookieKeys.
                                            RestoreUser)
                                {
                                    Expires = DateTime.UtcNow.AddDays(-1),
                                });
                        Response.SetCookie
                            (
                                new HttpCookie
                                    (
                                        Fenrotor.Business.Fenrotor.AlviDex.Global.CookieKeys.RestoreUrl)
                                {
                                    Expires = DateTime.UtcNow.AddDays(-1),
                                });
                    }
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
				var actions = new ModuleActionCollection
					{
					};
				return actions;
			}
		}
		#endregion

		#region Event Handlers

        /// <summary>
        /// Restores the original user in order: read the cache key, look up the stored id, clear
        /// the cookies and the cache entry, then swap the login and redirect. If the cache entry
        /// has already expired, userId stays -1. The cookies are still cleared and the panel
        /// hidden, but no sign-in or redirect happens.
        /// </summary>
        protected void RestoreLinkButton_Click(object sender, EventArgs e)
        {
            try
            {
                // The cookie value is the random GUID key under which ImpersonatorView cached the
                // original user's id.
                string cacheKey =
                    Request.Cookies[Fenrotor.Business.Fenrotor.AlviDex.Global.CookieKeys.RestoreUser].
                        Value;
                int userId = -1;
                if (DataCache.GetCache(cacheKey) != null)
                {
                    // The cache returns an object, so the id ImpersonatorView stored is converted
                    // back to an integer.
                    userId = Convert.ToInt32(DataCache.GetCache(cacheKey));
                }
                // Cookies and the cache entry are cleared before the login swap, so a restore key
                // works only once. A second click finds no entry and leaves userId at -1.
                MainPanel.Visible = false;
                Response.SetCookie
                    (
                        new HttpCookie(Fenrotor.Business.Fenrotor.AlviDex.Global.CookieKeys.RestoreUser)
                        {
                            Expires = DateTime.UtcNow.AddDays(-1),
                        }); Response.SetCookie
                    (
                        new HttpCookie(Fenrotor.Business.Fenrotor.AlviDex.Global.CookieKeys.RestoreUrl)
                        {
                            Expires = DateTime.UtcNow.AddDays(-1),
                        });
                DataCache.RemoveCache(cacheKey);
                if (userId != -1)
                {
                    string redirectUrl = "";
                    if
                    (Request.Cookies[Fenrotor.Business.Fenrotor.AlviDex.Global.CookieKeys.RestoreUrl] !=
                     null)
                    {
                        redirectUrl =
                            Request.Cookies[
                                Fenrotor.Business.Fenrotor.AlviDex.Global.CookieKeys.RestoreUrl].Value;
                        // A stored return address is kept only if IsLocalRedirectUrl accepts it.
                        // Anything else becomes an empty string.
                        if (!IsLocalRedirectUrl(redirectUrl))
                        {
                            redirectUrl = "";
                        }
                    }
                    // The original user is loaded first. The current account's cached user data is
                    // cleared before signing out.
                    var restoreUser = UserController.GetUserById(PortalSettings.PortalId, userId);
                    DataCache.ClearUserCache(PortalSettings.PortalId, Context.User.Identity.Name);
                    new PortalSecurity().SignOut();
                    bool persistLogin = false;
                    // The settings control stores PersistLogin as the text form of a bool. When
                    // the setting is absent, the restored login is not persisted.
                    if (Settings[Global.ModuleSettingKeys.PersistLogin] != null)
                    {
                        persistLogin = Boolean.Parse(Convert.ToString(Settings[Global.ModuleSettingKeys.PersistLogin]));
                    }
                    UserController.ValidateUser(restoreUser, PortalSettings.PortalId, true);
                    UserController.UserLogin(PortalSettings.PortalId, restoreUser, PortalSettings.PortalName,
                                             Request.GetUserHostAddress(), persistLogin);
                    // The storefront cart cookie for this portal is expired with a date a hundred
                    // years back, so a cart from one account is not carried into the other.
                    var storefrontCartCookie =
                        new HttpCookie(
                            Fenrotor.Business.Fenrotor.AlviDex.Global.CookieKeys.StorefrontCart + "_" +
                            base.PortalId);
                    if (storefrontCartCookie != null)
                    {
                        storefrontCartCookie.Expires = DateTime.UtcNow.AddYears(-100);
                        Response.SetCookie(storefrontCartCookie);
                    }
                    // Passing false lets the request finish instead of being ended with a thread
                    // abort inside this try block.
                    Response.Redirect(redirectUrl, false);
                }
            }
            catch (Exception exc)
            {
                Exceptions.ProcessModuleLoadException(exc.Message, this, exc);
            }
        }

        private bool IsLocalRedirectUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return false;
            }
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.RelativeOrAbsolute, out uri))
            {
                return false;
            }
            if (!uri.IsAbsoluteUri)
            {
                return !url.StartsWith("//") && !url.StartsWith("/\\") && !url.StartsWith("\\");
            }
            return (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps) &&
                   string.Equals(uri.Host, Request.Url.Host, StringComparison.OrdinalIgnoreCase);
        }

		#endregion

    }
}
