/*
 * Loads a license set for this module type and writes a localized invalid-license heading when
 * licenses exist but none pass the checks. Otherwise it renders the matching Razor template into
 * the placeholder, and any load error goes to the DNN module exception handler.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Web.UI;
using System.Web.UI.WebControls;
using Fenrotor.ComponentModel;
using Fenrotor.ComponentModel.Dnn;
using DotNetNuke.Services.Localization;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Web.Razor;

namespace Fenrotor.Dnn.SolmeTec
{
	public class SalesRegisterView : StorefrontPortalModuleBase
	{
		protected UpdatePanel ContentUpdatePanel;
		protected PlaceHolder ContentPlaceHolder;

		protected void Page_Load(object sender, EventArgs e)
		{
			try
			{
				LicenseSet license = (LicenseSet)new DnnLicenseProvider().GetLicense(LicenseManager.CurrentContext, GetType(), new LicenseControl("PRODUCT_ID_PLACEHOLDER", Request.MapPath("~/license.xml")), true);

				// An empty license list skips this block and the view renders. A license matches
				// only with a blank edition or one of three edition names, compared in lower case.
				if (license.ApplicationLicenses.Count > 0 && !license.ApplicationLicenses.Exists(a => a.IsValid("Fenrotor Sales", Request.Url.Host, Request.ServerVariables["SERVER_ADDR"], Request.GetUserHostAddress(), System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(), null) && (string.IsNullOrEmpty(a.Edition) || a.Edition.ToLower() == "dotnetnuke" || a.Edition.ToLower() == "storefront" || a.Edition.ToLower() == "dnn/storefront")))
				{
					ContentPlaceHolder.Controls.Add(new Literal() { Text = "<h2 style=\"color:red\">" + Localization.GetString("InvalidLicense", LocalResourceFile) + "</h2>" });
					return;
				}

				// The template path is the control path with ".ascx" swapped for ".cshtml", so
				// "View.ascx" becomes "View.cshtml". The resource path gets ".cshtml." in place of
				// ".ascx." with ".resx" added.
				RazorEngine engine = new RazorEngine(AppRelativeVirtualPath.Replace(".ascx", ".cshtml"), ModuleContext, LocalResourceFile.Replace(".ascx.", ".cshtml.") + ".resx");

				using (StringWriter writer = new StringWriter())
				{
					engine.Render(writer);
					ContentPlaceHolder.Controls.Add(new LiteralControl(writer.ToString()));
				}
			}
			catch (Exception ex)
			{
				Exceptions.ProcessModuleLoadException(this, ex);
			}
		}
	}
}
