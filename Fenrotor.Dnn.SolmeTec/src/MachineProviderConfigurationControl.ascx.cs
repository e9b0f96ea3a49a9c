/*
 * Edits one portal-wide setting, the OpenAI API key, through ConfigurationController. On first
 * load it shows and then expires a one-time success-message cookie, activates the detail view
 * named by the MachineProvider query value, and fills the key box only for users with edit rights.
 * Saving reloads the portal configuration and writes the new key and timestamp. It then either
 * redirects to a checked return URL or shows a localized success message.
 */
namespace Fenrotor.Dnn.SolmeTec
{
	using System;
	using System.Web.Security;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using DotNetNuke.Framework;
	using DotNetNuke.Web.UI.WebControls;
	using DotNetNuke.UI.UserControls;
	using DotNetNuke.Services.Exceptions;
	using DotNetNuke.Services.Localization;
	using DotNetNuke.Entities.Users;
	using Fenrotor.Business.Fenrotor.SolmeTec;
	using Fenrotor.Web.UI.WebUserControls.Dnn;

	public partial class MachineProviderConfigurationControl : StorefrontPortalModuleBase
	{
		public string MachineProvider
		{
			// Null when the query value is absent, which BindDetailView treats as no selection.
			get { return Request.QueryString["MachineProvider"]; }
		}
		
		protected void Page_Load(object sender, System.EventArgs e)
		{
			if (AJAX.IsInstalled())
			{
				AJAX.RegisterScriptManager();
			}

			if (!IsPostBack)
			{
				if (Request.Cookies["Fenrotor_Message"] != null)
				{
					// The cookie text is HTML-encoded because it is placed inside raw markup.
					MessagePlaceHolder.Controls.Add(new Literal() {Text = "<div class='dnnFormMessage dnnFormSuccess'><strong>" + HttpUtility.HtmlEncode(Request.Cookies["Fenrotor_Message"].Value) + "</strong></div>"});

					// Expired
					Response.SetCookie(new HttpCookie("Fenrotor_Message"){Expires = System.DateTime.UtcNow.AddDays(-1d)});
				}

				// Binding runs only on the first load, so on postback the key typed by the user is
				// not overwritten before the click handler reads it.
				this.BindData();
			}
		}

		private void BindDetailView()
		{
			if (!string.IsNullOrEmpty(MachineProvider))
			{
				// The view ID is the query value plus "View", so "OpenAI" selects OpenAIView; an
				// unknown name leaves the default view active.
				var view = (View) this.DetailsMultiView.FindControl(MachineProvider + "View");

				if (view != null)
				{
					this.DetailsMultiView.SetActiveView(view);
				}
			}
		}

		private void BindData()
		{
			this.BindDetailView();

			var configuration = new ConfigurationController().GetConfigurationByPortal(PortalId);

			if (this.ModuleSecurity.CanEditControl)
			{
				this.MachineProvidersOpenAIAPIKeyTextBox.Text = configuration.MachineProvidersOpenAIAPIKey;
			}
		}

		protected void Page_PreRender(object sender, System.EventArgs e)
		{
			// Users without edit rights do not see the stored key and get no save button.
			if (!this.ModuleSecurity.CanEditControl)
			{
				this.SaveLinkButton.Visible = false;
			}
		}

		protected void SaveLinkButton_Click(object sender, System.EventArgs e)
		{
			if (Page.IsValid && this.ModuleSecurity.CanEditControl)
			{
				try
				{
					var configurationController = new ConfigurationController();

					var configuration = configurationController.GetConfigurationByPortal(this.PortalId);

					configuration.UpdateDate = DateTime.UtcNow;

					configuration.MachineProvidersOpenAIAPIKey = this.MachineProvidersOpenAIAPIKeyTextBox.Text;

					configurationController.Update(configuration);

					if (((LinkButton) sender).CommandArgument == "Redirect" && this.IsLocalReturnUrl(Request.QueryString["returnurl"]))
					{
						// Passing false lets the request finish without aborting the thread.
						Response.Redirect(Request.QueryString["returnurl"], false);
					}
					else
					{
						MessagePlaceHolder.Controls.Add(new Literal() {Text = "<div class='dnnFormMessage dnnFormSuccess'><strong>" + Localization.GetString("MessageSaveSuccess.Text", this.LocalResourceFile) + "</strong></div>"});
					}
				}
				catch (Exception exc)
				{
					Exceptions.ProcessModuleLoadException(exc.Message, this, exc);
				}
			}
		}

		private bool IsLocalReturnUrl(string url)
		{
			if (string.IsNullOrEmpty(url))
			{
				return false;
			}

			// Protocol-relative and backslash-led forms are rejected because browsers may resolve
			// them to another host.
			if (url.StartsWith("//") || url.StartsWith("/\\") || url.StartsWith("\\"))
			{
				return false;
			}

			Uri absoluteUri;
			// An absolute URL passes only if it uses http or https and names the same host as the
			// current request.
			if (Uri.TryCreate(url, UriKind.Absolute, out absoluteUri))
			{
				return (absoluteUri.Scheme == Uri.UriSchemeHttp || absoluteUri.Scheme == Uri.UriSchemeHttps)
					&& string.Equals(absoluteUri.Host, Request.Url.Host, StringComparison.OrdinalIgnoreCase);
			}

			// Anything else passes only as a relative path, including root-relative and "~/"
			// forms.
			return Uri.IsWellFormedUriString(url, UriKind.Relative) || url.StartsWith("/") || url.StartsWith("~/");
		}
	}
}
