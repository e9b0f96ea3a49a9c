/*
 * Builds the administration screen for a topic's access rules, where roles or individual users are
 * granted or denied view, add, edit, move, delete and permission-editing rights. Page_Load first
 * rejects callers without edit-permission rights and topics outside this module, then fills the
 * role list and grid on the first request only. The add handlers insert a new rule with only
 * viewing granted and rebind the grid, while the row command handler either deletes a rule or
 * cycles one flag through unset, granted and denied before saving it. All reads and writes go
 * through the two controllers created in the constructor, always scoped by ModuleId and the
 * topicId query value.
 */
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Users;
using DotNetNuke.Framework;
using DotNetNuke.Security.Roles;
using DotNetNuke.UI.UserControls;
using DotNetNuke.Web.Client.ClientResourceManagement;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using DotNetNuke.Common.Utilities;
using Fenrotor.Business.Fenrotor.ZenvaRel;

namespace Fenrotor.Dnn.ZenvaRel {
    public class TopicPermissionControl : WikiPortalModuleBase {
        /// <summary>
        /// Created once per control instance in the constructor and shared by every handler during
        /// the request.
        /// </summary>
        TopicController topicController;
        TopicPermissionController topicPermissionController;

        /// <summary>
        /// Protected control fields are expected to be bound by the matching ascx markup through
        /// their IDs.
        /// </summary>
        protected PlaceHolder MessagePlaceHolder;
        protected UpdatePanel UpdatePanel1;
        protected GridView TopicPermissionGridView;
        protected Panel AddRolePanel;
        protected LabelControl AddRoleLabelControl;
        protected DropDownList RoleDropDownList;
        protected LinkButton AddRoleUserLinkButton;
        protected Panel AddUserPanel;
        protected LabelControl AddUserLabelControl;
        protected TextBox UserQueryTextBox;
        protected LinkButton AddUserLinkButton;
        protected LinkButton CancelLinkButton;

        public TopicPermissionControl()
            : base() {
            topicController = new TopicController();
            topicPermissionController = new TopicPermissionController();
        }

        /// <summary>
        /// Registers the form, validation and style resources on every request, with the validation
        /// message and method scripts picked by the portal culture code.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e) {
            ClientResourceManager.RegisterScript(Page, "Scripts/jquery.form.min.js");
            ClientResourceManager.RegisterStyleSheet(Page, "Styles/style.css");
            ClientResourceManager.RegisterStyleSheet(Page, "Styles/ui-lightness/jquery-ui-1.8.23.custom.css");
            ClientResourceManager.RegisterScript(Page, "Scripts/jquery.validate.min.js");
            ClientResourceManager.RegisterScript(Page, "Scripts/jquery.validate/localization/messages_" + PortalSettings.CultureCode + ".js");
            ClientResourceManager.RegisterScript(Page, "Scripts/jquery.validate/localization/methods_" + PortalSettings.CultureCode + ".js");
                // The permission check runs before any data is read, so an unauthorized caller
                // never reaches the topic lookup or the grid binding.
                if (!Global.HasEditPermissionAccess(ModuleId, TopicID, UserInfo)) {
                    throw new ArgumentException("You are not authorized to access this page.");
                }

                // A missing or zero topicId skips the lookup, so the ownership check only applies
                // to a real topic ID; a topic from another module is rejected the same way as a
                // missing one.
                if (TopicID.HasValue) {
                    if (TopicID.Value != 0) {
                        Topic topic = topicController.GetTopic(TopicID.Value);
                        if (topic == null || topic.ModuleID != ModuleId) {
                            throw new ArgumentException("Invalid topic.");
                        }
                    }
                }

                // The role list and grid are built only on the first request; on postbacks the
                // handlers rebind the grid themselves after they change data.
                if (!IsPostBack) {

                    IList<RoleInfo> roles = RoleController.Instance.GetRoles(PortalId);
                    // Two entries that are not portal roles are appended: -1 is labelled
                    // unauthenticated users and -2 all users, and BindPermissions maps the same
                    // two IDs back to these titles.
                    roles.Add(new RoleInfo { RoleID = int.Parse("-1"), RoleName = " -- Unauthenticated Users -- " });
                    roles.Add(new RoleInfo { RoleID = int.Parse("-2"), RoleName = " -- All Users -- " });
                    foreach (var item in roles.OrderBy(r => r.RoleName)) {
                        RoleDropDownList.Items.Add(new ListItem(item.RoleName, item.RoleID.ToString()));
                    }

                    BindData();
                }
        }

        /// <summary>
        /// Re-read from the query string on each access; an absent or empty value gives null, and
        /// any other value goes through int.Parse.
        /// </summary>
        public int? TopicID {
            get {
                if (string.IsNullOrEmpty(Request.QueryString["topicId"])) {
                    return null;
                }
                return int.Parse(Request.QueryString["topicId"]);
            }
        }

        /// <summary>
        /// Rebuilds the whole grid from the stored rules, one row per rule, with every column kept
        /// as text.
        /// </summary>
        private void BindPermissions() {
            DataTable dtPermissions = new DataTable();
            dtPermissions.Columns.Add("TopicPermissionID");
            dtPermissions.Columns.Add("Title");
            dtPermissions.Columns.Add("ViewTopic");
            dtPermissions.Columns.Add("AddTopic");
            dtPermissions.Columns.Add("EditTopic");
            dtPermissions.Columns.Add("MoveTopic");
            dtPermissions.Columns.Add("DeleteTopic");
            dtPermissions.Columns.Add("EditPermission");
            foreach (var tp in topicPermissionController.GetTopicPermissionsByTopic(TopicID, ModuleId)) {
                DataRow dr = dtPermissions.NewRow();
                dr["TopicPermissionID"] = tp.TopicPermissionID;
                // The two special IDs are tested before the portal role lookup because they have
                // no RoleInfo behind them.
                if (tp.RoleID != null && tp.RoleID == int.Parse("-2")) {
                    dr["Title"] = "All Users";
                }
                else if (tp.RoleID != null && tp.RoleID == int.Parse("-1")) {
                    dr["Title"] = "Unauthenticated Users";
                }
                else if (tp.RoleID != null) {
                    RoleInfo role = RoleController.Instance.GetRoleById(PortalId, (int)tp.RoleID);
                    if (role != null) {
                        dr["Title"] = "Role: " + role.RoleName;
                    }
                }
                else if (tp.UserID != null) {
                    UserInfo user = UserController.Instance.GetUserById(PortalId, (int)tp.UserID);
                    if (user != null) {
                        dr["Title"] = "User: " + user.Username;
                    }
                }
                dr["ViewTopic"] = ConvertBoolToTextValue(tp.ViewTopic);
                dr["AddTopic"] = ConvertBoolToTextValue(tp.AddTopic);
                dr["EditTopic"] = ConvertBoolToTextValue(tp.EditTopic);
                dr["MoveTopic"] = ConvertBoolToTextValue(tp.MoveTopic);
                dr["DeleteTopic"] = ConvertBoolToTextValue(tp.DeleteTopic);
                dr["EditPermission"] = ConvertBoolToTextValue(tp.EditPermission);
                dtPermissions.Rows.Add(dr);
            }
            // Rows are sorted by title, so entries appear alphabetically by their "Role: ", "User:
            // " or special-group label rather than in stored order.
            dtPermissions.DefaultView.Sort = "Title ASC";
            TopicPermissionGridView.DataSource = dtPermissions.DefaultView;
            TopicPermissionGridView.DataBind();
        }

        private void BindData() {
            BindPermissions();
        }

        /// <summary>
        /// The referer is resolved against the current URL, so a relative path works; it is used
        /// only when the result is HTTP or HTTPS on the same host, and otherwise the module's
        /// default page is used.
        /// </summary>
        protected void CancelLinkButton_Click(object sender, EventArgs e) {
            string referer = Request.QueryString["referer"];
            Uri refererUri;
            if (!string.IsNullOrEmpty(referer) && Uri.TryCreate(Request.Url, referer, out refererUri)
                && (refererUri.Scheme == Uri.UriSchemeHttp || refererUri.Scheme == Uri.UriSchemeHttps)
                && string.Equals(refererUri.Host, Request.Url.Host, StringComparison.OrdinalIgnoreCase)) {
                // Passing false leaves the current request running instead of ending it at the
                // redirect.
                Response.Redirect(refererUri.AbsoluteUri, false);
            }
            else {
                Response.Redirect(DotNetNuke.Common.Globals.NavigateURL(), false);
            }
        }

        /// <summary>
        /// An empty selection does nothing; a role that already has a rule on this topic is also
        /// skipped, so each role appears at most once per topic.
        /// </summary>
        protected void AddRoleUserLinkButton_Click(object sender, EventArgs e) {
            if (RoleDropDownList.SelectedValue != "") {
                var roleID = int.Parse(RoleDropDownList.SelectedValue);
                if (!(topicPermissionController.GetTopicPermissionsByTopic(TopicID, ModuleId).Any(tp => tp.RoleID == roleID))) {
                    TopicPermission topicPermission = new TopicPermission();
                    // A new rule grants viewing and leaves every other right unset (null), which
                    // is the third state the grid toggles cycle through.
                    topicPermission.ViewTopic = true;
                    topicPermission.AddTopic = null;
                    topicPermission.EditPermission = null;
                    topicPermission.EditTopic = null;
                    topicPermission.MoveTopic = null;
                    topicPermission.DeleteTopic = null;
                    topicPermission.CreateDate = DateTime.UtcNow;
                    topicPermission.RoleID = roleID;
                    // TopicID is stored as read from the query string, so it may be null when no
                    // topicId was given.
                    topicPermission.TopicID = TopicID;
                    topicPermission.ModuleID = ModuleId;
                    topicPermission.UpdateDate = DateTime.UtcNow;
                    topicPermission.UserID = null;
                    topicPermissionController.Insert(topicPermission);
                    BindPermissions();
                }
            }
        }

        /// <summary>
        /// Maps the three rule states to grid text: null gives an empty cell, true gives "*" and
        /// false gives "!".
        /// </summary>
        private string ConvertBoolToTextValue(bool? value) {
            if (value == null) {
                return "";
            }
            if (value == true) {
                return "*";
            }
            return "!";
        }

        /// <summary>
        /// The command argument is parsed as the ID of a rule, and the rule must belong to this
        /// module and to the current topic before anything is changed.
        /// </summary>
        protected void TopicPermissionGridView_RowCommand(object sender, GridViewCommandEventArgs e) {
            int topicID = int.Parse((string)e.CommandArgument);
            TopicPermission topicPermission = topicPermissionController.GetTopicPermission(topicID);
            if (topicPermission == null || topicPermission.ModuleID != ModuleId || topicPermission.TopicID != TopicID) {
                throw new ArgumentException("Invalid topic permission.");
            }
            // Remove deletes and rebinds, then returns so the Update at the end never runs for a
            // deleted rule.
            if (e.CommandName == "Remove") {
                topicPermissionController.Delete(topicPermission);
                BindPermissions();
                return;
            }
            // Each toggle cycles unset, granted, denied and back to unset; for example a ViewTopic
            // of true becomes false and its button shows "!". Only the clicked button's text is
            // updated, and the grid is not rebound.
            if (e.CommandName == "ViewTopicToggle") {
                if (topicPermission.ViewTopic == null) {
                    topicPermission.ViewTopic = true;
                }
                else if (topicPermission.ViewTopic == true) {
                    topicPermission.ViewTopic = false;
                }
                else if (topicPermission.ViewTopic == false) {
                    topicPermission.ViewTopic = null;
                }
                ((Button)e.CommandSource).Text = ConvertBoolToTextValue(topicPermission.ViewTopic);
            }
            else if (e.CommandName == "AddTopicToggle") {
                if (topicPermission.AddTopic == null) {
                    topicPermission.AddTopic = true;
                }
                else if (topicPermission.AddTopic == true) {
                    topicPermission.AddTopic = false;
                }
                else if (topicPermission.AddTopic == false) {
                    topicPermission.AddTopic = null;
                }
                ((Button)e.CommandSource).Text = ConvertBoolToTextValue(topicPermission.AddTopic);
            }
            else if (e.CommandName == "EditPermissionToggle") {
                if (topicPermission.EditPermission == null) {
                    topicPermission.EditPermission = true;
                }
                else if (topicPermission.EditPermission == true) {
                    topicPermission.EditPermission = false;
                }
                else if (topicPermission.EditPermission == false) {
                    topicPermission.EditPermission = null;
                }
                ((Button)e.CommandSource).Text = ConvertBoolToTextValue(topicPermission.EditPermission);
            }
            else if (e.CommandName == "EditTopicToggle") {
                if (topicPermission.EditTopic == null) {
                    topicPermission.EditTopic = true;
                }
                else if (topicPermission.EditTopic == true) {
                    topicPermission.EditTopic = false;
                }
                else if (topicPermission.EditTopic == false) {
                    topicPermission.EditTopic = null;
                }
                ((Button)e.CommandSource).Text = ConvertBoolToTextValue(topicPermission.EditTopic);
            }
            else if (e.CommandName == "DeleteTopicToggle") {
                if (topicPermission.DeleteTopic == null) {
                    topicPermission.DeleteTopic = true;
                }
                else if (topicPermission.DeleteTopic == true) {
                    topicPermission.DeleteTopic = false;
                }
                else if (topicPermission.DeleteTopic == false) {
                    topicPermission.DeleteTopic = null;
                }
                ((Button)e.CommandSource).Text = ConvertBoolToTextValue(topicPermission.DeleteTopic);
            }
            else if (e.CommandName == "MoveTopicToggle") {
                if (topicPermission.MoveTopic == null) {
                    topicPermission.MoveTopic = true;
                }
                else if (topicPermission.MoveTopic == true) {
                    topicPermission.MoveTopic = false;
                }
                else if (topicPermission.MoveTopic == false) {
                    topicPermission.MoveTopic = null;
                }
                ((Button)e.CommandSource).Text = ConvertBoolToTextValue(topicPermission.MoveTopic);
            }
            // Saves the rule for every command except Remove, including a command name that
            // matches no branch, in which case the rule is written back unchanged.
            topicPermissionController.Update(topicPermission);
        }

        /// <summary>
        /// The text box value is parsed directly as a numeric user ID; a user who already has a
        /// rule on this topic is skipped, just as for roles.
        /// </summary>
        protected void AddUserLinkButton_Click(object sender, EventArgs e) {
            if (!string.IsNullOrEmpty(UserQueryTextBox.Text)) {
                var userID = int.Parse(UserQueryTextBox.Text);
                if (!(topicPermissionController.GetTopicPermissionsByTopic(TopicID, ModuleId).Any(tp => tp.UserID == userID))) {
                    TopicPermission topicPermission = new TopicPermission();
                    topicPermission.ViewTopic = true;
                    topicPermission.AddTopic = null;
                    topicPermission.EditPermission = null;
                    topicPermission.EditTopic = null;
                    topicPermission.MoveTopic = null;
                    topicPermission.DeleteTopic = null;
                    topicPermission.CreateDate = DateTime.UtcNow;
                    topicPermission.RoleID = null;
                    topicPermission.TopicID = TopicID;
                    topicPermission.ModuleID = ModuleId;
                    topicPermission.UpdateDate = DateTime.UtcNow;
                    topicPermission.UserID = userID;
                    topicPermissionController.Insert(topicPermission);
                    BindPermissions();
                }
            }
            // The box is cleared whether or not a rule was added, including when the user already
            // had one.
            UserQueryTextBox.Text = "";
        }
    }
}
