/*
 * Edits a module's HTML block through a hidden field that the client editor reads and writes.
 * Page_Load registers the editor's scripts and styles, checks the license and sets Licensed, then
 * loads the record named by the query-string id into the hidden field and lists its stored
 * versions. Saving either inserts a new published record when the id is 0, or, when the Html
 * changed, first stores the old Html as a numbered unpublished copy and trims copies, then updates
 * the record. Picking a version only reloads the hidden field; the record changes on the next
 * save.
 */
using DotNetNuke.Common;

using DotNetNuke.Entities.Modules;

using DotNetNuke.Entities.Modules.Actions;

using DotNetNuke.Framework;

using DotNetNuke.Security;

using DotNetNuke.Web.Client.ClientResourceManagement;

using Fenrotor.Business.Fenrotor.DrameLor;
using Content = Fenrotor.Business.Fenrotor.DrameLor.Content;

using Fenrotor.ComponentModel;

using Fenrotor.ComponentModel.Dnn;

using System;


using System.ComponentModel;

using System.Linq;

using System.Reflection;

using System.Web;

using System.Web.UI.WebControls;



namespace Fenrotor.Dnn.DrameLor

{
    /// <summary>Provides a view for editing the block content.  This control adds stylesheets and scripts to the page and checks the license.</summary>

    public class EditorView : PortalModuleBase, IActionable

    {

        private ContentController contentController = new ContentController();

        /// <summary>
        /// Set by Page_Load on every request, which runs before the click handlers, so
        /// SaveLinkButton_Click can compare the stored Html with the posted one.
        /// </summary>
        private Content content;    //	The actual content property of the block



        /// <summary>
        /// Holds the HTML passed between browser and server; the Html property and all save paths
        /// read it.
        /// </summary>
        protected HiddenField HtmlHiddenField;

        /// <summary>
        /// Made visible by Page_Load only when at least one stored version exists.
        /// </summary>
        protected DropDownList VersionDropDownList;

        protected LinkButton CancelLinkButton;

        /// <summary>
        /// Disabled by Page_Load when licenses exist but none validates.
        /// </summary>
        protected LinkButton SaveLinkButton;



        #region Properties..



        /// <summary>
        /// Returns 0 when the query string has no id, and 0 means the module has no record yet. A
        /// non-numeric value makes int.Parse throw.
        /// </summary>
        public int ContentID

        {

            get
            {

                if (!string.IsNullOrEmpty(Request.QueryString[Common.Constants.ContentIdQSKey]))

                    return int.Parse(Request.QueryString[Common.Constants.ContentIdQSKey]);

                else

                    return 0;

            }

        }



        /// <summary>
        /// Read from the query string and defaults to 5000 when absent; a non-numeric value throws.
        /// </summary>
        public int Width

        {

            get
            {

                if (!string.IsNullOrEmpty(Request.QueryString[Common.Constants.WidthQSKey]))

                    return int.Parse(Request.QueryString[Common.Constants.WidthQSKey]);

                else

                    return 5000;



			}

        }

        #endregion



        #region IActionable interface Members



        /// <summary>
        /// The editor adds no menu actions of its own, so the collection is always empty.
        /// </summary>
        public ModuleActionCollection ModuleActions

        {

            get
            {

                var actions = new ModuleActionCollection();

                return actions;

            }

        }



        #endregion



        /// <summary>Saves the edited content.</summary>

        /// <param name="sender">The sender of the event, the Save LinkButton</param>

        /// <param name="e">The events arguments</param>

        protected void SaveLinkButton_Click(Object sender, System.EventArgs e)

        {

            // When unlicensed and the posted HTML carries the license-err marker, only the record
            // in memory takes the posted HTML; nothing is stored and no redirect happens.
            if (!Licensed && HtmlHiddenField.Value.Contains("license-err"))

            {

                if (content != null)

                    content.Html = HtmlHiddenField.Value;

                return;

            }



            // Id 0 means a new block. Page_Load has already thrown if the module has a record, so
            // this branch never creates a second one.
            if (ContentID == 0)

            {

                content = new Content();

                content.CreateDate = DateTime.UtcNow;

                content.CreatedByUserID = UserId;

                content.Html = HtmlHiddenField.Value;

                content.ModuleID = ModuleId;

                content.Published = true;

                content.UpdateDate = DateTime.UtcNow;

                content.UpdatedByUserID = UserId;

                // The live record has no version number; only the copies made below get one.
                content.Version = null;



				contentController.Insert(content);

            }

            else

            {

                // Versioning runs only when the Html actually changed; an unchanged save just
                // refreshes the update stamps.
                if (content.Html != HtmlHiddenField.Value)

                {

                    // The limit is 10 when the setting is missing; a non-numeric setting makes
                    // int.Parse throw.
                    int maxVersions = 10;

                    if (Settings[Common.Constants.MaxVersionsSetting] != null)

                        maxVersions = int.Parse((string)Settings[Common.Constants.MaxVersionsSetting]);



					// The next number is the highest stored version plus one. Example: stored
					// versions 1, 2 and 3 give 4.
					int nextVersion = contentController.GetVersionsByModule(ModuleId).Select(v => v.Version).DefaultIfEmpty().Max() + 1;



					// A limit of 0 or less skips the copy, but TrimVersions below is still called
					// with that limit.
					if (maxVersions > 0)    //	If version tracking is enabled

						{

                        var version = new Content();

                        version.CreateDate = DateTime.UtcNow;

                        version.CreatedByUserID = UserId;

                        // The copy takes the old Html before the record is overwritten below; it
                        // is stored unpublished, so BlockView would render it as empty.
                        version.Html = content.Html;

                        version.ModuleID = ModuleId;

                        version.Published = false;

                        version.UpdateDate = DateTime.UtcNow;

                        version.UpdatedByUserID = UserId;

                        version.Version = nextVersion;



						contentController.Insert(version);

                    }



					// Called after the insert, so trimming sees the new copy, with the same limit.
					contentController.TrimVersions(ModuleId, maxVersions);

                }



				// The record is republished with the posted Html and stamped with the current user
				// and UTC time.
				content.Html = HtmlHiddenField.Value;

                content.ModuleID = ModuleId;

                content.Published = true;

                content.UpdateDate = DateTime.UtcNow;

                content.UpdatedByUserID = UserId;



				contentController.Update(content);

            }



            // Passing false keeps the response from ending here, so SynchronizeModule still runs
            // after the redirect is set.
            Response.Redirect(Globals.NavigateURL(), false);

            // Lets DNN refresh the module so its view picks up the saved content.
            ModuleController.SynchronizeModule(ModuleId);

        }



        /// <summary>Cancels the editing, and returns to the view mode.</summary>

        /// <param name="sender">The sender of the event, the Cancel LinkButton</param>

        /// <param name="e">The events arguments</param>

        protected void CancelLinkButton_Click(Object sender, System.EventArgs e)

        {

            // Discards the edit: nothing is written, and the same redirect as a save is used.
            Response.Redirect(Globals.NavigateURL(), false);

        }



        /// <summary>Gets or sets whether the license check passed.</summary>

        public bool Licensed { get; set; }



        /// <summary>Page load.  Registers the needed scripts and styles, checks the license and loads the content.</summary>

        /// <param name="sender">The sender of the event, the page</param>

        /// <param name="e">The events arguments</param>

        protected void Page_Load(Object sender, System.EventArgs e)

        {

            #region Needed Client Scripts



            // Sets up the DNN services framework and its anti-forgery token for the editor's AJAX
            // calls.
            ServicesFramework.Instance.RequestAjaxScriptSupport();

            ServicesFramework.Instance.RequestAjaxAntiForgerySupport();



            // Each script is paired with its stylesheet and resolved through the client resource
            // manager, which adds every file to the page once.
            ClientResourceManager.RegisterScript(Page, "rbb.core.js");

            ClientResourceManager.RegisterStyleSheet(Page, "rbb.core.css");



            ClientResourceManager.RegisterScript(Page, "tooltipster/jquery.tooltipster.min.js");

            ClientResourceManager.RegisterStyleSheet(Page, "tooltipster/tooltipster.css");



            ClientResourceManager.RegisterScript(Page, "cleditor/jquery.cleditor.min.js");

            ClientResourceManager.RegisterStyleSheet(Page, "cleditor/jquery.cleditor.css");



            ClientResourceManager.RegisterScript(Page, "gridfilters/jquery.datagrid.filter.js");

            ClientResourceManager.RegisterStyleSheet(Page, "gridfilters/jquery.datagrid.filter.css");



            ClientResourceManager.RegisterScript(Page, "dialog/jquery.fenrotor.dialog.js");

            ClientResourceManager.RegisterScript(Page, "dataTables/jquery.dataTables.min.js");

            ClientResourceManager.RegisterStyleSheet(Page, "dialog/dialog.css");



            ClientResourceManager.RegisterScript(Page, "moment/moment-with-langs.min.js");

            ClientResourceManager.RegisterStyleSheet(Page, "ui-lightness/jquery-ui-1.8.2.min.css");

            ClientResourceManager.RegisterStyleSheet(Page, "bootstrap-datetimepicker/bootstrap-datetimepicker.min.css");



            ClientResourceManager.RegisterScript(Page, "Fenrotor.Dnn.DrameLor/Scripts/jquery-ui-timepicker-addon.js");

            // The datepicker and timepicker locale files are picked by the portal culture code.
            // For example, en-US gives jquery.ui.datepicker-en-US.js.
            ClientResourceManager.RegisterScript(Page, "jquery-ui/datepicker/i18n/jquery.ui.datepicker-" + PortalSettings.CultureCode + ".js");



            ClientResourceManager.RegisterScript(Page, "jquery-ui/datepicker/i18n/jquery-ui-timepicker-" + PortalSettings.CultureCode + ".js");







            // Gives client scripts the application root with exactly one trailing slash: "/" stays
            // "/", and "/site" becomes "/site/". The string writes its own script tags, so the
            // last argument is false.
            Page.ClientScript.RegisterStartupScript(typeof(EditorView), "siteroot", @"<script type='text/javascript'>" + "\nvar applicationRoot = '" +

                                                  (Request.ApplicationPath.EndsWith("/") ? Request.ApplicationPath : Request.ApplicationPath + "/") + "';</script>", false);





            #endregion



            #region Licensing



            // Asks the DNN license provider for this control's licenses; the rest of the region
            // branches on the result and sets Licensed.
            var l = (LicenseSet)new DnnLicenseProvider().GetLicense(LicenseManager.CurrentContext, typeof(EditorView), new LicenseControl("Fenrotor.Dnn.DrameLor", Server.MapPath(@"Controls/EditorView.ascx")), true);



            if (l.ApplicationLicenses.Count == 0)   //	If no licensing data...

                {

                // The trial is measured from the creation time of this control's file. Example: a
                // file created 12 days ago gives 12, which lies within 0 to 30, so the trial
                // branch runs. At 31 days, or with a creation time in the future, the expired
                // branch runs.
                if (DateTime.UtcNow.Subtract(System.IO.File.GetCreationTimeUtc(Server.MapPath(AppRelativeVirtualPath))).TotalDays <= 30 && DateTime.UtcNow.Subtract(System.IO.File.GetCreationTimeUtc(Server.MapPath(AppRelativeVirtualPath))).TotalDays >= 0)  //	If the control file was created less than 30 days ago...

                    {

                    Licensed = true;



					// Each branch registers its markup under its own key and sets the same
					// unlicensed variable, which is written into the element with id licensed once
					// the DOM is ready.
					Page.ClientScript.RegisterStartupScript(typeof(EditorView),

                                                            "TrialLicense",

                                                            @"<script type=""text/javascript"">var unlicensed = ""<div class='license-msg'><div class='license-msg-hdr'>Activation</div><div class='license-msg-para'><div style='float:left;position:relative;'><input type='text' class='license-msg-valid' /><div class='license-msg-cross' onclick='Fenrotor.ValidateLicense(\""/licensing\""); $(this).children().show(); $(this).next().hide(); var el = $(this); $.getJSON(\""/licensing\"").done(function(d){ if(d){ el.removeClass(\""license-msg-cross\"").addClass(\""license-msg-check\""); el.parent().parent().children()[1].style.display = \""block\""; }}); '><span style='display:block'></span></div><div class='license-err-msg' style='display: none;margin-top:4px;color:DarkRed'>License failed.  Please contact support</div></div><div style='text-align:center'>" +

                                                    "<img style='border: 3px dotted #444;width:128px;height:128px;margin:10px 26px' src='Providers/ControlProviders/RazorEditorProvider/Images/license_key_128x128.png' /></div><div style='font-size: 14px;padding-top: 5px; color: #444; width: 320px; text-align: center;'>" +

                                                    "Click on the checkbox to connect with the activation server and activate this software.  Contact <a href='https://support.example/'>https://support.example</a> if there are any problems.</div></div></div>\";" +



													 "$(function () {$(\"#licensed\").html(unlicensed);});" +

                                                    @"</script>",

                                                            false);

                }

                else //	If the control file was created more than 30 days ago...

                    {

                    // Licensed becomes false here without disabling Save; SaveLinkButton_Click
                    // then looks for the license-err marker in the posted HTML.
                    Licensed = false;



					Page.ClientScript.RegisterStartupScript(typeof(EditorView),

                                                            "ExpiredLicense",

                                                            @"<script type=""text/javascript"">var unlicensed = ""<div class='license-msg'><div class='license-msg-hdr'>Activation</div><div class='license-msg-para'><div style='float:left;position:relative;'><input type='text' class='license-msg-valid' /><div class='license-msg-cross' onclick='Fenrotor.ValidateLicense(\""/licensing\"");  $(this).children().hide();  $(this).next().show(); return false; '><span style='display:block'>&nbsp;</span></div><div class='license-err-msg' style='float:left;margin-top:4px;'>License failed.  Please contact support</div></div><div style='text-align:center'>" +

                                                    "<img style='border: 3px dotted #444;width:128px;height:128px;margin:10px 26px' src='Providers/ControlProviders/RazorEditorProvider/Images/license_key_128x128.png' /></div><div style='font-size: 14px;padding-top: 5px; color: #444; width: 320px; text-align: center;'>" +

                                                    "Click on the checkbox to connect with the activation server and activate this software.  Contact <a href='https://support.example/'>https://support.example</a> if there are any problems.</div></div></div>\";" +



													 "$(function () {$(\"#licensed\").html(unlicensed);});" +

                                                    @"</script>",

                                                            false);

                }

            }

            else if (!l.ApplicationLicenses.Exists((license) => license.IsValid(Common.Constants.ControlProductKey,

                                                                    Request.Url.Host,

                                                                    Request.ServerVariables["ALL_HTTP"],

                                                                    Request.GetUserHostAddress(),

                                                                    Assembly.GetExecutingAssembly().GetName().Version.ToString(),

                                                                    null))) // else if no license validates for this machine...

            {

                // Licenses exist, but none is valid for this product key, host, request headers,
                // client address and assembly version.
                Licensed = false;



				Page.ClientScript.RegisterStartupScript(typeof(EditorView),

                                                        "InvalidLicense",

                                                        @"<script type=""text/javascript"">var unlicensed = ""<div class='license-msg'><div class='license-msg-hdr'>Activation</div><div class='license-msg-para'><div style='float:left;position:relative;'><input type='text' class='license-msg-valid' /><div class='license-msg-cross' onclick='Fenrotor.ValidateLicense(\""/licensing\""); $(this).children().show(); $(this).next().hide(); var el = $(this); $.getJSON(\""/licensing\"").done(function(d){ if(d){ el.removeClass(\""license-msg-cross\"").addClass(\""license-msg-check\""); el.parent().parent().children()[1].style.display = \""block\""; }}); '><span style='display:block'></span></div><div class='license-err-msg' style='display: none;margin-top:4px;color:DarkRed'>License failed.  Please contact support</div></div><div style='text-align:center'>" +

                                                    "<img style='border: 3px dotted #444;width:128px;height:128px;margin:10px 26px' src='Providers/ControlProviders/RazorEditorProvider/Images/license_key_128x128.png' /></div><div style='font-size: 14px;padding-top: 5px; color: #444; width: 320px; text-align: center;'>" +

                                                    "Click on the checkbox to connect with the activation server and activate this software.  Contact <a href='https://support.example/'>https://support.example</a> if there are any problems.</div></div></div>\";" +



													 "$(function () {$(\"#licensed\").html(unlicensed);});" +

                                                    @"</script>",

                                                        false);



                // This is the only branch that disables the Save button.
                SaveLinkButton.Enabled = false;

            }

            else

            {

                // At least one license validated for this request.
                Licensed = true;



				Page.ClientScript.RegisterStartupScript(typeof(EditorView),

                                                        "ValidLicense",

                                                        @"<script type=""text/javascript"">var unlicensed = ""<div class='license-msg'><div class='license-msg-hdr'>Activation</div><div class='license-msg-para'><div style='float:left;position:relative;'><input type='text' class='license-msg-valid' /><div class='license-msg-check' onclick='Fenrotor.ValidateLicense(\""/licensing\""); $(this).children().show(); $(this).next().hide(); var el = $(this); $.getJSON(\""/licensing\"").done(function(d){ if(d){ el.removeClass(\""license-msg-cross\"").addClass(\""license-msg-check\""); el.parent().parent().children()[1].style.display = \""block\""; }}); '><span style='display:block'></span></div><div class='license-err-msg' style='display: none;margin-top:4px;color:DarkRed'>License failed.  Please contact support</div></div><div style='text-align:center'>" +

                                                    "<img style='border: 3px dotted #444;width:128px;height:128px;margin:10px 26px' src='Providers/ControlProviders/RazorEditorProvider/Images/license_key_128x128.png' /></div><div style='font-size: 14px;padding-top: 5px; color: #444; width: 320px; text-align: center;'>" +

                                                    "Click on the checkbox to connect with the activation server and activate this software.  Contact <a href='https://support.example/'>https://support.example</a> if there are any problems.</div></div></div>\";" +



													 "$(function () {$(\"#licensed\").html(unlicensed);});" +

                                                    @"</script>",

                                                        false);

            }



            #endregion



			//	Load this content and the content versions...

            if (ContentID != 0)

            {

                // A record requested by id must belong to this module; otherwise the request is
                // rejected with an exception.
                content = contentController.GetContent(ContentID);



				if (content.ModuleID != ModuleId)

                    throw new ArgumentException("Invalid parameters");

            }

            else

            {

                // Without an id, editing is allowed only while the module has no record, so a new
                // record is never created next to an existing one.
                var con = contentController.GetContentByModule(ModuleId);

                if (con != null)

                    throw new ArgumentException("Invalid parameters");

            }



            // Done only on first load, so a postback keeps the Html the browser posted in the
            // hidden field.
            if (!IsPostBack)

            {

                //	Load the content into the HTML view

                if (content != null)

                    HtmlHiddenField.Value = content.Html;

				else

                    HtmlHiddenField.Value = "";



				//	Load the versions into the ddl

				if (ContentID > 0)

                {

                    // The empty value stands for the live record, which
                    // VersionDropDownList_SelectedIndexChanged reloads through GetContentByModule.
                    VersionDropDownList.Items.Add(new ListItem("Most Recent", ""));



					foreach (ContentVersion version in contentController.GetVersionsByModule(ModuleId))

                    {

                        // Each version is labelled with its update time, converted from UTC to the
                        // portal's time zone, and carries its record id as the value.
                        VersionDropDownList.Items.Add(new ListItem(TimeZoneInfo.ConvertTimeFromUtc(version.UpdateDate, PortalSettings.TimeZone).ToString("M/d/y h:mm:ss tt"), version.ContentID.ToString()));

                    }



					// The count includes the Most Recent entry, so the list shows only when at
					// least one version exists.
					if (VersionDropDownList.Items.Count > 1)

                        VersionDropDownList.Visible = true;

                }

            }

        }



        /// <summary>Gets the HTML content as a string.</summary>

        public string Html { get { return HtmlHiddenField.Value; } }



        /// <summary>Loads the content of the version selected in the drop down list</summary>

        /// <param name="sender">The sender of the event, the ddl</param>

        /// <param name="e">The events arguments</param>

        protected void VersionDropDownList_SelectedIndexChanged(Object sender, System.EventArgs e)

        {

            //	Get and link the selected version of the code...

            if (VersionDropDownList.SelectedValue == "")

            {

                // This local hides the field. Only the hidden field changes, so saving after
                // picking a version stores that Html as a change to the live record.
                var content = contentController.GetContentByModule(ModuleId);



				if (content != null)

                    HtmlHiddenField.Value = content.Html;

            }

            else

            {

                // The value is a record id set when the list was filled; a non-numeric posted
                // value makes int.Parse throw.
                var version = contentController.GetContent(int.Parse(VersionDropDownList.SelectedValue));



				// A record from another module is not loaded, and an unknown id leaves the field
				// as it was.
				if (version != null && version.ModuleID == ModuleId)

                    HtmlHiddenField.Value = version.Html;

            }

        }

    }

}
