/*
 * Shows one user's funds for the current portal as a paged, sortable grid, or, when a FundID is in
 * the query string, an editor for a single fund, where 0 means a new record. Page_Load picks the
 * view on the first request only, and the fields then survive postbacks through view state.
 * FundIDLabel carries the record id between requests, and its being empty is how a save tells an
 * insert from an update. Each save writes the fund and then a FundHistory row with the amount
 * change. PreRender runs after the click handlers and hides the add and save actions when
 * licensing or permissions forbid them.
 */
#region Using Directives

using System;
using System.ComponentModel;
using System.Linq;
using System.Web;
using System.Web.Caching;
using System.Web.UI;
using System.Web.UI.WebControls;

using DotNetNuke.UI.Modules;
using DotNetNuke.Services.Localization;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Framework;
using DotNetNuke.Common.Utilities;

using Fenrotor.ComponentModel;
using Fenrotor.ComponentModel.Dnn;

using Fenrotor.Business.Fenrotor.SolmeTec;

#endregion

namespace Fenrotor.Dnn.SolmeTec
{
    /// <summary>
    /// The user control that provides basic module functionality.
    /// </summary>
    public class FundControl : StorefrontPortalModuleBase 
    {
        // The query-string keys of the fund pages, as this control reads them (ctl, Page, FundID,
        // UserID) and DNN names the module (mid).
        private static class Key
        {
            /// <summary>
            /// Each link this control builds sets ctl, to FundDetail for the editor or to the
            /// list's current value so the list reopens.
            /// </summary>
            public const string ControlKey = "ctl";
            public const string ModuleID = "mid";
            public const string UserID = "UserID";
            public const string FundID = "FundID";
            /// <summary>
            /// The list's grid page index, written into the return URL by RowDataBound and read
            /// back in Page_Load so going back restores the same page.
            /// </summary>
            public const string Page = "Page";
            /// <summary>
            /// SortDirection stored as its integer value, alongside OrderBy holding the
            /// SortExpression, so the list URL keeps the grid's sort.
            /// </summary>
            public const string Sort = "Sort";
            public const string OrderBy = "OrderBy";
        }

        #region Private Members
        
        /// <summary>
        /// Created once per control instance, and so once per request, and shared by Page_Load,
        /// BindData and the save handler.
        /// </summary>
        private FundController fundController;

        /// <summary>
        /// Controls declared in the markup, which ASP.NET assigns by matching ID.
        /// </summary>
        protected System.Web.UI.UpdatePanel UpdatePanel1;
        protected System.Web.UI.WebControls.PlaceHolder MessagePlaceHolder;
        protected System.Web.UI.WebControls.MultiView ContentMultiView;
        protected System.Web.UI.WebControls.View ListView;
        protected System.Web.UI.WebControls.HyperLink AddHyperLink;
        protected System.Web.UI.WebControls.GridView FundGridView;
        protected System.Web.UI.WebControls.ObjectDataSource FundObjectDataSource;
        protected System.Web.UI.WebControls.View DetailsView;
        protected Fenrotor.Web.UI.WebUserControls.Dnn.BackControl QuickBackControl;
        protected Fenrotor.Web.UI.WebUserControls.Dnn.BreadcrumbControl BreadcrumbControl;
        /// <summary>
        /// Holds the id of the fund being edited across postbacks; BindNewRecord empties it and
        /// BindData or an insert fills it.
        /// </summary>
        protected System.Web.UI.WebControls.Label FundIDLabel;
        protected System.Web.UI.WebControls.Label GeneralDetailsViewTabLabel;
        protected System.Web.UI.WebControls.Label NotesDetailsViewTabLabel;
        protected System.Web.UI.WebControls.Label HistoryDetailsViewTabLabel;
        protected System.Web.UI.WebControls.Panel GeneralDetailsViewPanel;
        protected DotNetNuke.UI.UserControls.LabelControl StatusLabelControl;
        protected System.Web.UI.WebControls.DropDownList StatusDropDownList;
        protected DotNetNuke.UI.UserControls.LabelControl AmountLabelControl;
        protected System.Web.UI.WebControls.RequiredFieldValidator AmountRequiredFieldValidator;
        protected System.Web.UI.WebControls.CompareValidator AmountCompareValidator;
        protected System.Web.UI.WebControls.TextBox AmountTextBox;
        protected System.Web.UI.WebControls.Panel NotesDetailsViewPanel;
        protected DotNetNuke.UI.UserControls.LabelControl AdminNotesLabelControl;
        protected System.Web.UI.WebControls.TextBox AdminNotesTextBox;
        protected System.Web.UI.WebControls.Panel HistoryDetailsViewPanel;
        /// <summary>
        /// Hidden for a new record, which has no history yet, and shown by BindData for an existing
        /// one.
        /// </summary>
        protected FundHistoryControl FundHistoryControl1;
        protected Fenrotor.Web.UI.WebUserControls.Dnn.BackControl BackControl;
        protected System.Web.UI.WebControls.LinkButton SaveLinkButton;
        protected System.Web.UI.WebControls.LinkButton SaveAndBackLinkButton;

        /// <summary>
        /// Initializes a new instance of the <see cref="FundControl"/> class.
        /// </summary>
        public FundControl()
        {
            // Each request gets a new instance of the control, so this controller holds no state
            // from one request to the next.
            fundController = new FundController();
        }

        /// <summary>
        /// Gets the fund ID query string value.
        /// </summary>
        /// <value>The Nullable&lt;System.Int32&gt; fund ID.</value>
        private int? FundID
        {
            // Read from the query string on every access and never cached; a non-numeric value
            // makes int.Parse throw FormatException.
            get
            {
                // get the fund id specified in the querystring
                if (string.IsNullOrEmpty(Request.QueryString["FundID"]))
                {
                    // A null id selects the list view in Page_Load; a value of 0 selects a blank
                    // editor.
                    return null;
                }
                else
                {
                    return int.Parse(Request.QueryString["FundID"]);
                }
            }
        }

        /// <summary>
        /// Gets the user ID for this fund.
        /// </summary>
        /// <value>The Nullable&lt;System.Int32&gt; user ID.</value>
        public int? UserID
        {
            // Filters the grid through the data source and is written onto every saved fund, so
            // the editor needs it in the query string.
            get
            {
                // get the user id specified in the querystring
                if (string.IsNullOrEmpty(Request.QueryString["UserID"]))
                {
                    return null;
                }
                else
                {
                    // A non-numeric UserID throws FormatException here, and with no UserID at all
                    // AssignData's .Value throws, which the save handler's catch reports as a
                    // message.
                    return int.Parse(Request.QueryString["UserID"]);
                }
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Handles the Load event of the Page control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected void Page_Load(object sender, EventArgs e)
        {
            // localize the grid view
            Localization.LocalizeGridView(ref this.FundGridView, LocalResourceFile);

            // Registers the ScriptManager only when AJAX support is installed, which UpdatePanel1
            // needs for partial postbacks.
            if (DotNetNuke.Framework.AJAX.IsInstalled())
            {
                // register the scriptmanager - DNN layer to AJAX code
                DotNetNuke.Framework.AJAX.RegisterScriptManager();
            }

            // The view choice and binding below run only on the first GET. A delete-failure
            // message passed in a cookie is shown HTML-encoded and then expired, so it appears
            // once.
            if (!IsPostBack)
            {
                // check if the delete failed cookie was set
                if (Request.Cookies["Fund_DeleteFailed"] != null)
                {
                    // add a label control to the place holder
                    MessagePlaceHolder.Controls.Add(new Literal() { Text = "<div class=\"dnnForm dnnClear\"><div id=\"dnnSkinMessage\" class=\"dnnFormMessage dnnFormWarning\"><span class=\"dnnContained\">" + HttpUtility.HtmlEncode(Request.Cookies["Fund_DeleteFailed"].Value) + "</span></div></div>" });

                    // expire the cookie
                    Response.SetCookie(new HttpCookie("Fund_DeleteFailed") { Expires = DateTime.UtcNow.AddDays(-1d) });
                }

                // A FundID of 0 opens a blank editor, and any other value loads that fund, but
                // only if it is in the current portal and not deleted.
                if(FundID != null)
                {
                    // display the details view
                    ContentMultiView.SetActiveView(DetailsView);

                    // check if this is a new record
                    if (FundID.Value == 0)
                    {
                        // Leaves FundIDLabel empty, which makes the next save insert a new fund.
                        BindNewRecord();
                    }
                    else
                    {
                        // get the fund
                        Fund fund = fundController.GetFund(FundID.Value);

                        // Stops a fund from another portal, or one marked deleted, from being
                        // shown or edited by changing the FundID in the URL.
                        if (fund.PortalID != this.PortalId || fund.Deleted)
                        {
                            // the fund portal does not match the current portal or it has been deleted
                            throw new ArgumentException("FundID");
                        }

                        // bind the fund to the controls
                        BindData(FundID.Value);
                    }
                }
                else
                {
                    // show the list view
                    ContentMultiView.SetActiveView(ListView);

                    // bind the grid view
                    FundGridView.DataSourceID = FundObjectDataSource.ID;

                    // Restores the page index that RowDataBound wrote into the detail links'
                    // return URL.
                    if (!string.IsNullOrEmpty(Request.QueryString["Page"]))
                    {
                        // get the currently tracked page index from the querystring
                        FundGridView.PageIndex = int.Parse(Request.QueryString["Page"]);
                    }

                    // this view is displayed on a tab belonging to another module (Store Settings - Funds)
                    AddHyperLink.NavigateUrl = Global.RouteUrl(new System.Collections.Specialized.NameValueCollection
                    {
                        { Key.ControlKey, "FundDetail" },
                        {  Key.UserID, UserID.ToString() },
                        {  Key.FundID, "0" },
                        {  Key.ModuleID, ModuleId.ToString() },
                        { "state", Request.RawUrl }
                    });

                    // The add link is shown only while the grid has no rows.
                    if (FundGridView.Rows.Count > 0)
                    {
                        // no need to show this when items are available
                        AddHyperLink.Visible = false;
                    }
                }
            }
        }

        /// <summary>
        /// Handles the PreRender event of the Page control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected void Page_PreRender(object sender, EventArgs e)
        {
            // Loads the license set for this control type from MaxLicense.xml at the site root and
            // runs on every request, postbacks included.
            LicenseSet licenseSet = (LicenseSet)(new DnnLicenseProvider().GetLicense(LicenseManager.CurrentContext, this.GetType(), new LicenseControl("LICENSE_KEY_PLACEHOLDER", Server.MapPath("~/MaxLicense.xml")), true));
            
            // The warning appears only when at least one application license exists and none is
            // valid for this application, host, local and client address and assembly version with
            // an empty, professional, read-only or trial edition; with no licenses at all the
            // condition is false and nothing is hidden.
            if (licenseSet.ApplicationLicenses.Count > 0 && !licenseSet.ApplicationLicenses.Exists(delegate(ApplicationLicense license)
            {
                // check if the current application license is valid - exact match on domain name and a wild card match on the server name
                return license.IsValid(Global.ApplicationName, Request.Url.Host, Request.ServerVariables["LOCAL_ADDR"], Request.GetUserHostAddress(), System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(), null)
                    && (string.IsNullOrEmpty(license.Edition) || license.Edition.ToLower() == "professional" || license.Edition.ToLower() == "read-only" || license.Edition.ToLower() == "trial");
            }))
            {
                // add a literal control to the place holder
                MessagePlaceHolder.Controls.Add(new Literal() { Text = "<div class=\"dnnForm dnnClear\"><div id=\"dnnSkinMessage\" class=\"dnnFormMessage dnnFormWarning\"><span class=\"dnnContained\">" + Localization.GetString("InvalidApplicationLicense.Message", LocalResourceFile) + "</span></div></div>" });

                // no license is set - global functionality is disbled, no addition and no deletions allowed, no modifications will be saved
                AddHyperLink.Visible = false;
                // PreRender runs after the click handlers, so the save buttons stay hidden on
                // postbacks too.
                SaveLinkButton.Visible = false;
                SaveAndBackLinkButton.Visible = false;
            }

            // Hides the editing actions for users without edit rights on the module, and also
            // whenever Seller is not null.
            if (!this.ModuleSecurity.CanEditControl || this.Seller != null)
            {
                // don't allow adding, editing or deleting on this management view if the user doesn't have the rights
                AddHyperLink.Visible = false;
                SaveLinkButton.Visible = false;
                SaveAndBackLinkButton.Visible = false;
            }
        }

        /// <summary>
        /// The fund list is the user's funds in this module's portal.
        /// </summary>
        protected void FundObjectDataSource_Selecting(object sender, ObjectDataSourceSelectingEventArgs e)
        {
            // Supplies the select method's parameters on each data source call, so the grid lists
            // only this portal's funds for the UserID in the query string.
            e.InputParameters["portalID"] = PortalId;
            // Passed as a nullable value, so a request without UserID sends null.
            e.InputParameters["userID"] = UserID;
        }

        /// <summary>
        /// Handles the RowDataBound event of the FundGridView control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Web.UI.WebControls.GridViewRowEventArgs"/> instance containing the event data.</param>
        protected void FundGridView_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            // Header, footer and pager rows have no Fund data item, so only data rows are handled.
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                // The data source yields Fund objects, which this cast requires.
                Fund fund = (Fund)e.Row.DataItem;
              
                // get a reference to the hyperlink field
                HyperLink fundHyperLink = (HyperLink)e.Row.FindControl("FundHyperLink");

                // this view is displayed on a tab belonging to another module (Store Settings - Funds)
                string url = Global.RouteUrl(new System.Collections.Specialized.NameValueCollection
                {
                    { Key.ControlKey, Request.QueryString["ctl"] },
                    { Key.Page, FundGridView.PageIndex.ToString() },
                    { Key.Sort, ((int)FundGridView.SortDirection).ToString() },
                    { Key.OrderBy, FundGridView.SortExpression }
                }, Request.QueryString);

                // format a friendly url utilizing the UserID, FundID and URI of the editing module
                fundHyperLink.NavigateUrl = Global.RouteUrl(new System.Collections.Specialized.NameValueCollection
                {
                    {  Key.ControlKey, "FundDetail" },
                    {  Key.UserID, UserID.ToString() },
                    {  Key.FundID, fund.FundID.ToString() },
                    { "state", new Uri(url).PathAndQuery }
                });

                // format the fund amount using the currency controller to display a currency qualified amount
                fundHyperLink.Text = CurrencyController.Instance.FormatPrimaryCurrency(StorefrontContext.Current.PortalSettings.CultureCode, PortalId, fund.Amount);

                // display information about the row using the native tool tip
                e.Row.Attributes["title"] = "HoverState Area " + fundHyperLink.NavigateUrl + " MouseOut";
                // Shows the status enum name in the second cell instead of its number; a number
                // with no defined member comes out as the number itself.
                e.Row.Cells[1].Text = ((FundStatusType)Enum.ToObject(typeof(FundStatusType), fund.Status)).ToString();
                
                
            }
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Binds a new record.
        /// </summary>
        private void BindNewRecord()
        {
            // clear existing items
            this.BreadcrumbControl.Items.Clear();

            // clear the content
            FundIDLabel.Text = "";
            
            // populate the status drop down list
            PopulateStatusDropDownList();

            // A new record starts at zero in the current culture's number format, which
            // Decimal.Parse in AssignData reads back in that same culture.
            AmountTextBox.Text = 0.00M.ToString();
            FundHistoryControl1.Visible = false;
            AdminNotesTextBox.Text = "";

        }

        /// <summary>
        /// Assign the values to the fund object.
        /// </summary>
        /// <param name="fund">The fund.</param>
        private void AssignData(Fenrotor.Business.Fenrotor.SolmeTec.Fund fund)
        {
            // assign values to the fund object
            fund.UserID = this.UserID.Value;
            // Throws FormatException for text that is not a number in the current culture; the
            // save handler's catch shows that as a warning.
            fund.Amount = Decimal.Parse(AmountTextBox.Text);
            // The list values are FundStatusType integers set by PopulateStatusDropDownList, so
            // this parse succeeds for any listed item.
            fund.Status = int.Parse(StatusDropDownList.SelectedValue);
            // Saving always clears the deleted flag.
            fund.Deleted = false;
            fund.AdminNotes = AdminNotesTextBox.Text; 
            // Ties the fund to the current portal, which Page_Load checks before showing it for
            // editing.
            fund.PortalID = PortalId;
            fund.UpdateDate = DateTime.UtcNow;
        }

        /// <summary>
        /// Saves the fund record and records the amount adjustment in the fund history.
        /// </summary>
        protected void SaveLinkButton_Click(Object sender, EventArgs e)
        {
            // Shared by both save buttons; after saving, the button's CommandArgument and the
            // query string decide whether to go back, reload with the new id, or stay and confirm.
            try
            {
                // Every save writes the fund first and a history row second.
                FundHistoryController fundhistoryController = new FundHistoryController();
                Fund fund;
                FundHistory fundhistory;

                // check if this is a new record
                if (FundIDLabel.Text == "")
                {
                    fund = new Fund();

                    // assign the object with other form values
                    AssignData(fund);
                    fund.CreateDate = DateTime.UtcNow;

                    // insert a new record
                    fundController.Insert(fund);

                    // assign the fund id to the label
                    FundIDLabel.Text = fund.FundID.ToString();


                    // The id from the insert is now in FundIDLabel, so a later save on this page
                    // updates this fund instead of inserting it again.
                    fundhistory = new FundHistory();

                    // A new fund's opening amount is recorded in full as its first adjustment, for
                    // example 25.00 for a fund created with 25.00.
                    fundhistory.AmountAdjustment = fund.Amount;
                    fundhistory.CreateDate = DateTime.UtcNow;
                    fundhistory.HistoryDate = DateTime.UtcNow;
                    // Operation code 3 is used for a creation and 2 for an amount change below.
                    fundhistory.Operation = 3;
                    fundhistory.UpdateDate = DateTime.UtcNow;
                    fundhistory.FundID = fund.FundID;

                    fundhistoryController.Insert(fundhistory);
                
                    
                }
                else
                {
                    // get the existing fund
                    fund = fundController.GetFund(int.Parse(FundIDLabel.Text));
                    // Taken before AssignData overwrites the amount, so the difference from the
                    // form can be worked out after the update.
                    decimal fundhistoryAmountStart = fund.Amount;
                    // assign the object with new form values
                    AssignData(fund);

                    // update the fund
                    fundController.Update(fund);


                     // Only a changed amount adds history: 100.00 changed to 150.00 records
                     // +50.00, 150.00 to 120.00 records -30.00, and a change to only status or
                     // notes records nothing.
                     if(fund.Amount - fundhistoryAmountStart != 0.00M)
                     {
                        fundhistory = new FundHistory();

                        // Recorded as a signed difference, so adding up a fund's adjustments gives
                        // its current amount.
                        fundhistory.AmountAdjustment = fund.Amount - fundhistoryAmountStart;
                        fundhistory.CreateDate = DateTime.UtcNow;
                        fundhistory.HistoryDate = DateTime.UtcNow;
                        fundhistory.Operation = 2;
                        fundhistory.UpdateDate = DateTime.UtcNow;
                        fundhistory.FundID = fund.FundID;

                        fundhistoryController.Insert(fundhistory);
                    }

                    
                }
                 
                // Goes back only to a state value that IsLocalUrl accepts, so the redirect stays
                // on this site; false lets the page finish its lifecycle instead of aborting the
                // thread.
                if (((LinkButton)sender).CommandArgument == "Exit" && !string.IsNullOrEmpty(Request.QueryString["state"]) && IsLocalUrl(Request.QueryString["state"]))
                {
                    // redirect the browser back 
                    Response.Redirect(Request.QueryString["state"], false);
                }
                else if(FundID == 0)
                {
                    //if Save is clicked on new fund then it will get redirect to same page. Now we can set cookies...
                    // set a cookie indicating that the record was added
                    Response.SetCookie(new HttpCookie("Fund_InsertCompleted", Localization.GetString("Insert.Confirmation", LocalResourceFile)));

                    // redirect to the fund detail editor
                    Response.Redirect(Global.RouteUrl(new System.Collections.Specialized.NameValueCollection
                        {
                            { "FundID", FundIDLabel.Text }
                        }, Request.QueryString), false);
                }else
                {
                    // add a confirmation message to the place holder
                    MessagePlaceHolder.Controls.Add(new Literal() { Text = "<div class=\"dnnForm dnnClear\"><div id=\"dnnSkinMessage\" class=\"dnnFormMessage dnnFormSuccess\"><span class=\"dnnContained\">" + Localization.GetString("Update.Confirmation", LocalResourceFile) + "</span></div></div>" });
                }
            }
            catch (Exception ex)
            {
                // add a label control to the place holder
                MessagePlaceHolder.Controls.Add(new Literal() { Text = "<div class=\"dnnForm dnnClear\"><div id=\"dnnSkinMessage\" class=\"dnnFormMessage dnnFormWarning\"><span class=\"dnnContained\">" + HttpUtility.HtmlEncode(ex.Message) + "</span></div></div>" });

                // log the exception
                Exceptions.ProcessModuleLoadException(ex.Message, this, ex, false);
            }
        }

        /// <summary>
        /// Binds the fund ID specified.
        /// </summary>
        /// <param name="fundId">The fund id.</param>
        private void BindData(int fundId)
        {
            // clear the bound content
            BindNewRecord();

            // get the fund
            Fund fund = fundController.GetFund(fundId);

            // assign the details to the label controls
            FundIDLabel.Text = fund.FundID.ToString();

            // add the fund amount to the breadcrumb
            BreadcrumbControl.Items.Add(new ListItem(CurrencyController.Instance.FormatPrimaryCurrency(StorefrontContext.Current.PortalSettings.CultureCode, PortalId, fund.Amount), ""));

            // status type
            StatusDropDownList.SelectedValue = fund.Status.ToString();

            //Amount
            AmountTextBox.Text = fund.Amount.ToString();

            //Admin Notes
            AdminNotesTextBox.Text = fund.AdminNotes;

            //Fund History
            FundHistoryControl1.Visible = true;
        
        }

        /// <summary>
        /// Populates the status drop down list.
        /// </summary>
        private void PopulateStatusDropDownList()
        {
            // populate the fund status drop down list
            this.StatusDropDownList.Items.Clear();

            // Each item's text is looked up in the resource file under the status's numeric value,
            // and its value is that number.
            this.StatusDropDownList.Items.Add(new ListItem(Localization.GetString(((int)FundStatusType.Approved).ToString(), this.LocalResourceFile), ((int)FundStatusType.Approved).ToString()));
            this.StatusDropDownList.Items.Add(new ListItem(Localization.GetString(((int)FundStatusType.Pending).ToString(), this.LocalResourceFile), ((int)FundStatusType.Pending).ToString()));
            this.StatusDropDownList.Items.Add(new ListItem(Localization.GetString(((int)FundStatusType.Cancelled).ToString(), this.LocalResourceFile), ((int)FundStatusType.Cancelled).ToString()));
            this.StatusDropDownList.Items.Add(new ListItem(Localization.GetString(((int)FundStatusType.Failed).ToString(), this.LocalResourceFile), ((int)FundStatusType.Failed).ToString()));
            // Approved is the default for a new fund; BindData then selects the stored status, and
            // a value not in this list makes SelectedValue throw ArgumentOutOfRangeException.
            this.StatusDropDownList.SelectedValue = ((int)FundStatusType.Approved).ToString();
        }

        /// <summary>
        /// Determines whether the url is a path on the current site.
        /// </summary>
        /// <param name="url">The url.</param>
        private static bool IsLocalUrl(string url)
        {
            return url.StartsWith("/", StringComparison.Ordinal)
                && !url.StartsWith("//", StringComparison.Ordinal)
                && !url.StartsWith("/\\", StringComparison.Ordinal)
                && !url.Any(char.IsControl);
        }

        #endregion
    }
}
