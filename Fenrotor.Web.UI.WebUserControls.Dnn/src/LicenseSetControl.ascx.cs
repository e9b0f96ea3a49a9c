/*
 * Manages a license set stored as an XML file at LicenseFile and loaded with PublicKey. A grid
 * lists the set's licenses and a details panel shows one of them. Handlers add or delete a
 * license, or activate one either automatically by posting to ActivationUrl or manually from a
 * pasted key. Every handler reloads the file, changes the set, rewrites the whole file and rebinds
 * the grid. Between postbacks, the selected license is identified only by the GUID text in
 * ProductLicenseGUIDLabel.
 */
namespace Fenrotor.Web.UI.WebUserControls.Dnn
{
	using System;
	using System.Data;
	using System.IO;
	using System.Linq;
	using System.Net;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Xml.Linq;
	using DotNetNuke.Entities.Modules;
	using DotNetNuke.Framework;
	using DotNetNuke.Security;
	using DotNetNuke.Services.Exceptions;
	using DotNetNuke.Services.Localization;
	using DotNetNuke.UI.Skins;
	using DotNetNuke.UI.Skins.Controls;
	using DotNetNuke.UI.UserControls;
    using Fenrotor.ComponentModel;
	using Fenrotor.Net;

	public class LicenseSetControl : PortalModuleBase
	{
		protected GridView LicenseGridView;
		protected LinkButton AddLinkButton;
		protected PlaceHolder MessagePlaceHolder;
		protected Panel DetailsViewPanel;
		protected LabelControl ProductLicenseGUIDLabelControl;
		protected Label ProductLicenseGUIDLabel;
		protected LabelControl LicenseKeyLabelControl;
		protected RequiredFieldValidator RequiredFieldValidator1;
		protected RegularExpressionValidator RegularExpressionValidator1;
		protected TextBox LicenseKeyTextBox;
		protected LabelControl ProductNameLabelControl;
		protected Label ProductNameLabel;
		protected LabelControl EditionLabelControl;
		protected Label EditionLabel;
		protected LabelControl VersionLabelControl;
		protected Label VersionLabel;
		protected Panel ActivatedPanel;
		protected LabelControl ActivatedLabelControl;
		protected CheckBox ActivatedCheckBox;
		protected LinkButton SaveLinkButton;
		protected Panel ActivationPanel;
		protected LabelControl ActivationLabelControl;
		protected MultiView ActivationMultiView;
		protected View AutomaticActivationView;
		protected LinkButton ManualActivationLinkButton;
		protected LinkButton AutomaticActivateLinkButton;
		protected View ManualActivationView;
		protected LabelControl ActivationRequestLabelControl;
		protected TextBox ActivationRequestTextBox;
		protected LabelControl ActivationKeyLabelControl;
		protected RequiredFieldValidator RequiredFieldValidator2;
		protected TextBox ActivationKeyTextBox;
		protected LinkButton AutomaticActivationLinkButton;
		protected LinkButton ManualActivateLinkButton;

        /// <summary>
        /// This value, LicenseFile and ActivationUrl live in view state, so the host must set them
        /// on the first request before Page_Load binds the grid.
        /// </summary>
        public string PublicKey
        {
            get { return (string)ViewState["PublicKey"]; }
            set { ViewState["PublicKey"] = value; }
        }

        public string LicenseFile
        {
            get { return (string)ViewState["LicenseFile"]; }
            set { ViewState["LicenseFile"] = value; }
        }

        public string ActivationUrl
        {
            get { return (string)ViewState["ActivationUrl"]; }
            set { ViewState["ActivationUrl"] = value; }
        }

		/// <summary>
		/// Clears the fields and hides the activation sections, but leaves DetailsViewPanel's
		/// visibility to the caller.
		/// </summary>
		public void ResetDetailsView()
		{
			ProductLicenseGUIDLabel.Text = "";
			LicenseKeyTextBox.Text = "";
			ProductNameLabel.Text = "";
			EditionLabel.Text = "";
			VersionLabel.Text = "";
			ActivatedPanel.Visible = false;
			ActivatedCheckBox.Checked = false;
			ActivationPanel.Visible = false;
		}

	    private void ResetActivationView()
	    {
	        ActivationRequestTextBox.Text = "";
	        ActivationKeyTextBox.Text = "";
	    }

	    /// <summary>
	    /// The request holds the current UTC time and this machine's hardware serial, and it is
	    /// encoded with PublicKey.
	    /// </summary>
	    private string GenerateActivationRequest(ApplicationLicense appLicense)
	    {
	        var activationRequest = new ActivationRequest
	            {
	                Date = DateTime.UtcNow,
	                HardwareSerial = ApplicationLicense.GetHardwareSerial(),
	                LicenseGUID = appLicense.LicenseGUID,
	                Version = "1.0"
	            };

	        return activationRequest.GenerateActivationRequestKey(PublicKey);
	    }

	    /// <summary>
	    /// The file is deleted before being reopened with OpenOrCreate, so writing starts from an
	    /// empty file and no tail of a longer earlier file remains.
	    /// </summary>
	    private void SaveLicenseFile(LicenseSet licenseSet)
	    {
	        if (File.Exists(LicenseFile))
	        {
	            File.Delete(LicenseFile);
	        }

	        // Save license file
	        using (var licenseFileWriter = new StreamWriter(File.Open(LicenseFile, FileMode.OpenOrCreate)))
	        {
	            licenseFileWriter.Write(licenseSet.ToXmlString());
	            licenseFileWriter.Close();
	        }
	    }

		protected void Page_Load(object sender, EventArgs e)
		{
            // If ID is null, the control's file name is appended to the resource path. Otherwise
            // the ID inside the path is replaced by that name; for example, ID "Licenses" with
            // "~/x/LicenseSetControl.ascx" swaps "Licenses" for "LicenseSetControl".
            LocalResourceFile = this.ID == null ? string.Concat(LocalResourceFile, Path.GetFileNameWithoutExtension(this.AppRelativeVirtualPath)) : LocalResourceFile.Replace(this.ID, Path.GetFileNameWithoutExtension(this.AppRelativeVirtualPath));

		    // The grid is bound on every request, before postback events run, so the DataKeys read
		    // by the delete and select handlers match the file.
		    this.BindLicenseGridView();

			if (!IsPostBack)
			{
				ResetDetailsView();
				DetailsViewPanel.Visible = false;
			}
		}

		protected void AddLinkButton_Click(object sender, EventArgs e)
		{
			// Clears the grid selection so that no row looks selected while a new key is being
			// entered.
			LicenseGridView.SelectedIndex = -1;
			ResetDetailsView();
			DetailsViewPanel.Visible = true;

			// The key box is editable only for a new entry; ShowDetailsView turns this back off.
			LicenseKeyTextBox.Enabled = true;
			SaveLinkButton.Visible = true;
		}

		private void BindLicenseGridView()
		{
            var licenseSet = LicenseSet.LoadFromFile(LicenseFile, PublicKey);

			var sourceTable = new DataTable();
			// Typed as Guid because the handlers cast the grid's data key values to Guid.
			sourceTable.Columns.Add("ProductLicenseGUID", typeof(Guid));
			sourceTable.Columns.Add("ProductName");
			sourceTable.Columns.Add("Date", typeof(DateTime));

		    foreach (var appLicense in licenseSet.ApplicationLicenses)
		    {
		        DataRow row = sourceTable.NewRow();
                row["ProductLicenseGUID"] = appLicense.LicenseGUID;
                row["ProductName"] = appLicense.ProductName;
                row["Date"] = appLicense.Date;
                sourceTable.Rows.Add(row);
		    }

            LicenseGridView.DataSource = sourceTable;
            LicenseGridView.DataBind();
		}

		protected void SaveLinkButton_Click(object sender, EventArgs e)
		{
			if (!Page.IsValid)
			{
				return;
			}

			try
			{
                // Any exception in this block, including one from loading or saving the file, is
                // reported with the invalid-key message and also passed to DNN's Exceptions.
                var appLicense = new ApplicationLicense(PublicKey, LicenseKeyTextBox.Text);

                LicenseSet licenseSet = LicenseSet.LoadFromFile(LicenseFile, PublicKey);

                // A duplicate license GUID is refused, so changing a license means deleting it and
                // adding it again.
                if (licenseSet.ApplicationLicenses.Exists(l => l.LicenseGUID == appLicense.LicenseGUID))
				{
					MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, "License key is already in use. If you're trying to update the license information, please delete the old license key first and re-add afterwards.", ModuleMessage.ModuleMessageType.RedError));
					return;
				}

			    licenseSet.ApplicationLicenses.Add(appLicense);

			    // Save, rebind and then show, so that the details are read back from the rewritten
			    // file.
			    this.SaveLicenseFile(licenseSet);
			    this.BindLicenseGridView();
				this.ShowDetailsView(appLicense.LicenseGUID);

				MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, "License key saved. You may need to restart your application in order to clear the license cache.", ModuleMessage.ModuleMessageType.GreenSuccess));
			}
			catch (Exception ex)
			{
				MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, "Invalid license key. Error: " + ex.Message, ModuleMessage.ModuleMessageType.RedError));
				Exceptions.ProcessModuleLoadException(ex.Message, this, ex, false);
			}
		}

		protected void LicenseGridView_SelectedIndexChanged(object sender, EventArgs e)
		{
            this.ShowDetailsView((Guid) LicenseGridView.SelectedDataKey.Value);
		}

	    private void ShowDetailsView(Guid licenseGuid)
        {
			this.ResetDetailsView();

            LicenseSet licenseSet = LicenseSet.LoadFromFile(LicenseFile, PublicKey);
            // Reloads from the file rather than using grid data, so the details reflect what is
            // stored on disk.
            var appLicense = licenseSet.ApplicationLicenses.Where(l => l.LicenseGUID == licenseGuid).FirstOrDefault();

            ProductLicenseGUIDLabel.Text = appLicense.LicenseGUID.ToString();
            LicenseKeyTextBox.Text = appLicense.LicenseKey;
            ProductNameLabel.Text = appLicense.ProductName;
            EditionLabel.Text = appLicense.Edition;
            VersionLabel.Text = appLicense.Version;
            // The activated checkbox is shown only for licenses that require activation.
            ActivatedPanel.Visible = appLicense.RequireActivation;
            ActivatedCheckBox.Checked = appLicense.IsActivated();

            // The activation panel appears only while activation is required and not yet done, and
            // it opens in the automatic view with a freshly generated request.
            if (appLicense.RequireActivation && !appLicense.IsActivated())
            {
                this.ResetActivationView();
                ActivationPanel.Visible = true;
                ActivationRequestTextBox.Text = this.GenerateActivationRequest(appLicense);
                ActivationMultiView.SetActiveView(AutomaticActivationView);
            }
            else
            {
                ActivationPanel.Visible = false;
            }

            DetailsViewPanel.Visible = true;

            // Existing keys are read-only and Save is hidden, matching the delete-then-add rule in
            // SaveLinkButton_Click.
            LicenseKeyTextBox.Enabled = false;
            SaveLinkButton.Visible = false;
	    }

		protected void AutomaticActivateLinkButton_Click(object sender, EventArgs e)
		{
			if (!Page.IsValid)
                return;

            var licenseSet = LicenseSet.LoadFromFile(LicenseFile, PublicKey);
            // The target license is located by parsing the GUID that ShowDetailsView wrote into
            // the label.
            var appLicense = licenseSet.ApplicationLicenses.Where(l => l.LicenseGUID == new Guid(ProductLicenseGUIDLabel.Text)).FirstOrDefault();

			try
			{
                // Builds a request element holding version 1.0, service "ActivateLicense" and a
                // parameters element with the activation request text.
                var xdata = new XElement("request",
                    new XElement("version", "1.0"),
                    new XElement("service", "ActivateLicense"),
                    new XElement("parameters",
                        new XElement("activationRequest", ActivationRequestTextBox.Text)
                        )
                    );

				// ServicePointManager settings are process-wide, so this changes the protocols for
				// every outgoing connection in the application.
				ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                // The response body is parsed as XML; a body that is not XML throws and ends in
                // the catch below.
                var response = XElement.Parse(NetUtil.HttpWebPost(ActivationUrl, xdata.ToString(), 60000));

				// Code "2000" is treated as success and the key is read from return/activationKey;
				// any other code shows the response's message element. A missing element throws
				// and is caught as a general activation error.
				if (response.Element("code").Value == "2000")
				{
                    appLicense.Activation = new Activation(PublicKey, response.Element("return").Element("activationKey").Value);

                    // The activation is verified before anything is saved, so a rejected key never
                    // reaches the file.
                    if (!appLicense.IsActivated())
                    {
						MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, "Invalid activation.", ModuleMessage.ModuleMessageType.RedError));
                        return;
                    }

                    // Saves the same set the license was taken from, then rebinds and redisplays
                    // it.
                    this.SaveLicenseFile(licenseSet);
                    BindLicenseGridView();
                    ShowDetailsView(appLicense.LicenseGUID);

                    MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, "Activation request succeeded. You may need to restart your application in order to clear the license cache.", ModuleMessage.ModuleMessageType.GreenSuccess));
    			}
				else
				{
					MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, response.Element("message").Value, ModuleMessage.ModuleMessageType.RedError));
				}
			}
			catch (Exception ex)
			{
				MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, "Activation error occured. " + ex.Message, ModuleMessage.ModuleMessageType.RedError));
			}
		}

        protected void ManualActivateLinkButton_Click(object sender, EventArgs e)
        {
            if (!Page.IsValid)
                return;

            var licenseSet = LicenseSet.LoadFromFile(LicenseFile, PublicKey);
            var appLicense = licenseSet.ApplicationLicenses.Where(l => l.LicenseGUID == new Guid(ProductLicenseGUIDLabel.Text)).FirstOrDefault();

            try
            {
                // Uses the pasted key, with the same verification and save sequence as automatic
                // activation.
                appLicense.Activation = new Activation(PublicKey, ActivationKeyTextBox.Text);

                if (!appLicense.IsActivated())
                {
                    MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, "Invalid activation.", ModuleMessage.ModuleMessageType.RedError));
                    return;
                }

			    this.SaveLicenseFile(licenseSet);
			    this.BindLicenseGridView();
				this.ShowDetailsView(appLicense.LicenseGUID);

                MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, "Activation request succeeded. You may need to restart your application in order to clear the license cache.", ModuleMessage.ModuleMessageType.GreenSuccess));
            }
            catch (Exception ex)
            {
                MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, "Activation error occured. " + ex.Message, ModuleMessage.ModuleMessageType.RedError));
            }
        }

	    /// <summary>
	    /// Only switches the visible view; no license data changes.
	    /// </summary>
	    protected void AutomaticActivationLinkButton_Click(object sender, EventArgs e)
	    {
            ActivationMultiView.SetActiveView(AutomaticActivationView);
	    }

        protected void ManualActivationLinkButton_Click(object sender, EventArgs e)
        {
            ActivationMultiView.SetActiveView(ManualActivationView);
        }

		protected void LicenseGridView_RowDeleting(object sender, GridViewDeleteEventArgs e)
		{
			// The grid's own delete is cancelled; removal is done on the file instead.
			e.Cancel = true; // we don't let gridview to handle deleting

            var licenseSet = LicenseSet.LoadFromFile(LicenseFile, PublicKey);
            // The row index maps to the GUID through DataKeys, which Page_Load bound from the file
            // on this request.
            var licenseGUID = (Guid)LicenseGridView.DataKeys[e.RowIndex].Value;

            var appLicense = licenseSet.ApplicationLicenses.Where(l => l.LicenseGUID == (licenseGUID)).FirstOrDefault();
            licenseSet.ApplicationLicenses.Remove(appLicense);
            this.SaveLicenseFile(licenseSet);

            this.BindLicenseGridView();

            // Selection is cleared and the details are hidden because the license shown there may
            // be the one just removed.
            LicenseGridView.SelectedIndex = -1;  // deselect any previously selected row
            DetailsViewPanel.Visible = false;
		}

		protected void LicenseGridView_RowDataBound(object sender, GridViewRowEventArgs e)
		{
			if (e.Row.RowType == DataControlRowType.DataRow)
			{
				// we make the entire row clickable
				var selectLinkButton = (LinkButton)e.Row.FindControl("SelectLinkButton");
				// A click anywhere on a row posts back as that row's SelectLinkButton, which
				// triggers selection. Every data row template must contain a LinkButton with that
				// ID.
				e.Row.Attributes["onclick"] = string.Concat("javascript:__doPostBack('", selectLinkButton.UniqueID, "', '')");
			}
		}
	}
}
