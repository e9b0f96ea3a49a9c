/*
 * Runs the impersonator module's screens and its lookup service against an in-memory DNN site. The
 * static constructor builds that site once: a portal, its Administrators role, the module's
 * registration and six users, with jane.root a superuser and jane.gone deleted. SignedInRequest
 * sets the current HttpContext to an admin request. Screen then builds a module control, binds
 * named child controls into its private fields and places it on a Page tied to that context. Call
 * invokes a private event handler by name. Because HttpContext.Current is static, each test sets
 * it itself before running.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using System.Web;
using System.Web.Http;
using System.Web.UI;
using System.Web.UI.WebControls;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Modules.Definitions;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security.Roles;
using DotNetNuke.StandIn;
using DotNetNuke.Web.Api;
using Fenrotor.Business.Fenrotor.AlviDex;
using Fenrotor.Dnn.AlviDex;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Fenrotor.Impersonator.Tests
{
    /// <summary>The impersonator's screens and service on the DNN stand-in's site store, as the host places them
    /// (portal 0, the module on tab 3). No licence file exists, so every run is unlicensed.</summary>
    public class ImpersonatorTests
    {
        /// <summary>
        /// A single ID serves as desktop module, definition, module and tab-module ID, which keeps
        /// the registrations in the static constructor linked to each other.
        /// </summary>
        private const int ModuleId = 2;
        /// <summary>
        /// Filled once by the static constructor and keyed by username, so tests can reach each
        /// user's assigned UserID and roles.
        /// </summary>
        private static readonly Dictionary<string, UserInfo> Users = new Dictionary<string, UserInfo>();

        static ImpersonatorTests()
        {
            // Site's collections are guarded by Site.SyncRoot, so they are changed only under this
            // lock.
            lock (Site.SyncRoot)
            {
                Site.Portals.Add(new PortalInfo { PortalID = 0, PortalName = "Site", AdministratorRoleId = 0, AdministratorRoleName = "Administrators" });
                Site.Roles.Add(new RoleInfo { RoleID = 0, PortalID = 0, RoleName = "Administrators" });
                Site.DesktopModules.Add(new DesktopModuleInfo { DesktopModuleID = ModuleId, ModuleName = "Fenrotor.Dnn.AlviDex", FolderName = "AlviDex" });
                Site.ModuleDefinitions.Add(new ModuleDefinitionInfo { ModuleDefID = ModuleId, DesktopModuleID = ModuleId, DefinitionName = "Fenrotor.Dnn.AlviDex" });
                Site.Modules.Add(new ModuleInfo { ModuleID = ModuleId, TabModuleID = ModuleId, TabID = 3, PortalID = 0, ModuleDefID = ModuleId });
            }
            // The names are chosen so that a lookup for "jane" sees plain matches, a name
            // containing jane that does not start with it, a superuser and a deleted user.
            foreach (var name in new[] { "admin", "jane", "janet", "testjane", "jane.root", "jane.gone" })
            {
                var user = new UserInfo { PortalID = 0, Username = name, DisplayName = name, Email = name + "@example.com", IsSuperUser = name == "jane.root", IsDeleted = name == "jane.gone" };
                user.Membership.Password = "Secret-1234";
                // CreateUser takes the user by ref, and the stored object is the one CreateUser
                // leaves in the variable, with its UserID set.
                UserController.CreateUser(ref user);
                Users[name] = user;
            }
            // Only admin is placed in the Administrators role.
            lock (Site.SyncRoot)
                Site.UserRoles.Add(new UserRoleInfo { UserRoleID = 1, UserID = Users["admin"].UserID, RoleID = 0, PortalID = 0, RoleName = "Administrators" });
        }

        /// <summary>A request of the signed-in admin to the given URL.</summary>
        private static HttpContext SignedInRequest(string url)
        {
            var uri = new Uri(url);
            // The query string is passed without its leading ?, and the response writes into a
            // StringWriter that nothing reads.
            var context = new HttpContext(new HttpRequest("Default.aspx", url, uri.Query.TrimStart('?')), new HttpResponse(new StringWriter()));
            // The principal takes its roles from the admin user created in the static constructor.
            context.User = new GenericPrincipal(new GenericIdentity("admin", "Forms"), Users["admin"].Roles);
            HttpContext.Current = context;
            return context;
        }

        /// <summary>
        /// Each control's ID must equal the name of a private instance field of T. Otherwise
        /// GetField returns null and the SetValue call throws.
        /// </summary>
        private static T Screen<T>(params Control[] fields) where T : PortalModuleBase, new()
        {
            var screen = new T { ModuleConfiguration = Site.GetModule(ModuleId) };
            foreach (var field in fields)
            {
                typeof(T).GetField(field.ID, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(screen, field);
                screen.Controls.Add(field);
            }
            // Outside a hosted application Mono reads the web settings only without a current request; the page
            // is then given the request as ASP.NET's ProcessRequest does.
            var context = HttpContext.Current;
            HttpContext.Current = null;
            var page = new Page();
            HttpContext.Current = context;
            typeof(Page).GetMethod("SetContext", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(page, new object[] { context });
            page.Controls.Add(screen);
            // Page.IsValid throws unless Validate has run, so the page is validated here before
            // any handler is invoked.
            page.Validate();
            return screen;
        }

        private static ImpersonatorView ImpersonatorView(string query)
        {
            return Screen<ImpersonatorView>(new PlaceHolder { ID = "MessagePlaceHolder" }, new Panel { ID = "ImpersonatePanel" },
                new DropDownList { ID = "SearchTypeDropDownList" }, new TextBox { ID = "QueryTextBox", Text = query },
                new LinkButton { ID = "ImpersonateLinkButton" }, new RequiredFieldValidator { ID = "UserRequiredFieldValidator" });
        }

        private static void Call(Control screen, string handler)
        {
            // Handlers are private, so they are found by reflection and invoked with the screen as
            // sender and empty event arguments.
            screen.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(screen, new object[] { screen, EventArgs.Empty });
        }

        [Fact]
        public void ImpersonateRefusesAnEmptyOrUnknownIdWithTheUserNotFoundMessage()
        {
            // Covers an empty query, a non-numeric one, an ID with no user and the ID of the
            // deleted user. Each must be refused in the same way.
            foreach (var query in new[] { "", "abc", "999999", Users["jane.gone"].UserID.ToString() })
            {
                var context = SignedInRequest("http://127.0.0.1/Default.aspx?tabid=3");
                var view = ImpersonatorView(query);

                Call(view, "ImpersonateLinkButton_Click");

                // Single() requires the handler to have added exactly one control to the
                // placeholder, and that control must be a Literal.
                var message = Assert.IsType<Literal>(view.FindControl("MessagePlaceHolder").Controls.Cast<Control>().Single());
                // A Literal whose Text is null reads back as empty, so the ?? "" keeps the
                // comparison valid when the localized text is null.
                Assert.Equal(Global.LocalizedTexts.UserNotFound ?? "", message.Text);
                // No cookie is written and the identity stays admin, so a refused request does not
                // switch users.
                Assert.Equal(0, context.Response.Cookies.Count);
                Assert.Equal("admin", context.User.Identity.Name);
            }
        }

        [Fact]
        public void RestoreViewIsHiddenWithoutARestoreCookie()
        {
            SignedInRequest("http://127.0.0.1/Default.aspx?tabid=4");
            var view = Screen<ImpersonatorRestoreView>(new Panel { ID = "MainPanel" }, new Image { ID = "Image1" }, new LinkButton { ID = "RestoreLinkButton" });

            Call(view, "Page_Load");

            Assert.False(view.FindControl("MainPanel").Visible);
        }

        [Fact]
        public void LookupReturnsMatchingUsersButNoSuperOrDeletedUsers()
        {
            var configuration = new HttpConfiguration();
            configuration.Routes.MapHttpRoute("AlviDex", "DesktopModules/AlviDex/API/{controller}/{action}");
            // Controller selection goes through NamespaceControllerSelector in place of Web API's
            // default selector.
            configuration.Services.Replace(typeof(System.Web.Http.Dispatcher.IHttpControllerSelector), new NamespaceControllerSelector(configuration));
            // Clears any context left by an earlier test, so the service call runs with no current
            // HttpContext.
            HttpContext.Current = null;
            using (var client = new HttpClient(new HttpServer(configuration)))
            {
                var request = new HttpRequestMessage(HttpMethod.Post, "http://127.0.0.1/DesktopModules/AlviDex/API/User/Lookup")
                {
                    Content = new StringContent("{\"SearchType\":\"UserName\",\"Query\":\"jane\"}", Encoding.UTF8, "application/json")
                };
                // The ModuleId and TabId headers name the module and tab the call comes from, as
                // DNN's service framework reads them.
                request.Headers.Add("ModuleId", ModuleId.ToString());
                request.Headers.Add("TabId", "3");

                var response = client.SendAsync(request).Result;

                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                var names = JArray.Parse(response.Content.ReadAsStringAsync().Result).Select(u => (string)u["Username"]).OrderBy(n => n);
                // "jane" matches jane, janet, testjane, jane.root and jane.gone as text. Only jane
                // and janet may come back, which excludes the superuser, the deleted user and
                // testjane.
                Assert.Equal(new[] { "jane", "janet" }, names);
            }
        }

        [Fact]
        public void UpgradeModuleReportsTheVersion()
        {
            // UpgradeModule is called directly, with no site or request, and must echo the version
            // in its sentence.
            Assert.Equal("Initial installation version 01.00.00.", new AlviDexController().UpgradeModule("01.00.00"));
        }
    }
}
