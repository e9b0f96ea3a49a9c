// The host's sign-in page (forms authentication): a user of the site store signs in with name and
// password and is sent back to the local URL given as "returnurl"; "logout" signs out.
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security.Membership;

namespace Fenrotor.Host
{
    public class LoginPage : Page
    {
        protected Label Message;
        protected TextBox Username;
        protected TextBox Password;
        protected Button SignIn;

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            SignIn.Click += SignIn_Click;
            // This check runs on every request, postbacks included. A "logout" parameter with any
            // value, even an empty one as in "?logout=", signs the user out. Passing true to
            // Redirect ends the response, so the page does nothing more.
            if (Request.QueryString["logout"] != null)
            {
                FormsAuthentication.SignOut();
                Response.Redirect("~/Default.aspx", true);
            }
        }

        private void SignIn_Click(object sender, EventArgs e)
        {
            var settings = PortalSettings.Current;
            // ValidateUser sets status through ref, starting from failure. Only whether a user
            // comes back is checked here, so every failing status gets the same message.
            var status = UserLoginStatus.LOGIN_FAILURE;
            var user = UserController.ValidateUser(settings.PortalId, Username.Text, Password.Text, "", settings.PortalName, Request.UserHostAddress, ref status);
            if (user == null)
            {
                Message.Text = "The user name or password is not right.";
                return;
            }
            // The last argument, false, asks for a sign-in cookie that does not persist beyond the
            // browser session.
            UserController.UserLogin(settings.PortalId, user, settings.PortalName, Request.UserHostAddress, false);
            string returnUrl = Request.QueryString["returnurl"];
            bool local = !string.IsNullOrEmpty(returnUrl) && returnUrl.StartsWith("/") && !returnUrl.StartsWith("//") && !returnUrl.StartsWith("/\\");
            // Passing false lets the click handler return normally instead of ending the response
            // at once.
            Response.Redirect(local ? returnUrl : "~/Default.aspx", false);
        }
    }
}
