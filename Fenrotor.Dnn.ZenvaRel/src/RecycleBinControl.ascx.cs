/*
 * Shows an administrator the deleted topics of the current module as an indented tree in a list
 * box, then restores or permanently deletes the chosen ones. The list is built only on the first
 * request, and the click handlers read it back on postback. Each action then redirects to a
 * same-site URL from the query string, or to the default page. Restore, delete and empty all go
 * through one topic controller created in the constructor.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Web.UI.WebControls;

namespace Fenrotor.Dnn.ZenvaRel {

    public class RecycleBinControl : WikiPortalModuleBase {

        Fenrotor.Business.Fenrotor.ZenvaRel.TopicController topicController;

        #region MainControls

        protected PlaceHolder MessagePlaceHolder;
        protected DotNetNuke.UI.UserControls.LabelControl TopicLabelControl;
        protected ListBox TopicListBox;
        protected LinkButton CancelLinkButton;
        protected LinkButton EmptyLinkButton;
        protected LinkButton DeleteLinkButton;
        protected LinkButton RecoverLinkButton;

        #endregion

        #region Event Handlers

        protected void Page_Load(object sender, EventArgs e) {
            // The access check runs on every load, postbacks included, so the restore and delete
            // handlers never run for a user who is not allowed here.
            // Verify if it is authorized
            if (!UserInfo.IsSuperUser && !UserInfo.IsInRole(PortalSettings.AdministratorRoleName)) {
                throw new ArgumentException("AccessDenied");
            }

            if (!IsPostBack) {
                LoadControls();
            }
        }

        /// <summary>
        /// Builds the list box from the module's deleted topics, placing each child under its
        /// parent by sorting on a key made from its ancestors.
        /// </summary>
        private void LoadControls() {

            // Clearing first stops entries from being duplicated if this runs more than once.
            ClearDataSources();

            List<Fenrotor.Business.Fenrotor.ZenvaRel.Topic> TopicList = topicController.GetDeletedTopicsByModule(ModuleId).ToList();
            SortedDictionary<string, Fenrotor.Business.Fenrotor.ZenvaRel.Topic> SortedDictionaryLocal = new SortedDictionary<string, Fenrotor.Business.Fenrotor.ZenvaRel.Topic>();

            foreach (var topic in TopicList) {
                // The key ends with the topic's own name and ID, so topics with the same name
                // still get different keys.
                var key = Fenrotor.Data.Dnn.ContentLocale.GetValue(topic.Name) + "|" + topic.TopicID.ToString();
                var pointer = default(Fenrotor.Business.Fenrotor.ZenvaRel.Topic);
                // Only parents that are also in the deleted list are found, so the ancestor chain
                // stops at the first parent that is not deleted.
                if (topic.ParentTopicID != null) {
                    pointer = TopicList.Where(t => t.TopicID == Convert.ToInt32(topic.ParentTopicID)).FirstOrDefault();
                } 
                while (pointer != null) {
                    // Each ancestor goes in front of the key, so the key reads from the root down
                    // and a child sorts right after its parent.
                    key = Fenrotor.Data.Dnn.ContentLocale.GetValue(pointer.Name) + "|" +  pointer.TopicID.ToString() + "|" + key;
                    if (pointer.ParentTopicID != null) {
                        pointer = TopicList.Where(t => t.TopicID == Convert.ToInt32(pointer.ParentTopicID)).FirstOrDefault();
                    } else {
                        pointer = null;
                    }

                }

                // SortedDictionary orders the keys by string, so the shared ancestor prefix keeps
                // each subtree together.
                SortedDictionaryLocal.Add(key, topic);
            }

            foreach (KeyValuePair<string, Fenrotor.Business.Fenrotor.ZenvaRel.Topic> item in SortedDictionaryLocal) {
                // Depth is taken from the key's separators. A root key "Name|5" splits into 2
                // parts, giving level 1. A child "Parent|3|Name|5" splits into 4 parts, giving
                // level 3. Each level adds one non-breaking space of indent.
                var level = item.Key.Split('|').Count() - 1;
                // The item's value is the TopicID, which the click handlers parse back with
                // int.Parse.
                TopicListBox.Items.Add(new ListItem(new string('\u00A0', level) + Fenrotor.Data.Dnn.ContentLocale.GetValue(item.Value.Name) + " (" + item.Value.TopicID.ToString() + " - " + item.Value.UpdateDate.ToString("dd/MM/yyy HH:mm"), item.Value.TopicID.ToString()));
            }
        }

        protected void CancelLinkButton_Click(object sender, EventArgs e) {

            // Passing false to Redirect does not end the response, so the rest of the page
            // lifecycle still runs.
            Response.Redirect(GetRedirectUrl(), false);
        }

        /// <summary>
        /// Returns the "redirect" query value only if it is a relative URL that does not start with
        /// "//", "/\" or "\", or an absolute http/https URL on the same host as the request.
        /// Anything else falls back to NavigateURL.
        /// </summary>
        private string GetRedirectUrl() {
            string redirect = Request.QueryString["redirect"];
            if (!string.IsNullOrEmpty(redirect)) {
                Uri target;
                if (Uri.TryCreate(redirect, UriKind.Relative, out target)) {
                    if (!redirect.StartsWith("//") && !redirect.StartsWith("/\\") && !redirect.StartsWith("\\")) {
                        return redirect;
                    }
                } else if (Uri.TryCreate(redirect, UriKind.Absolute, out target)
                    && (target.Scheme == Uri.UriSchemeHttp || target.Scheme == Uri.UriSchemeHttps)
                    && string.Equals(target.Host, Request.Url.Host, StringComparison.OrdinalIgnoreCase)) {
                    return redirect;
                }
            }
            return DotNetNuke.Common.Globals.NavigateURL();
        }

        private void ClearDataSources() {
            TopicListBox.Items.Clear();
        }

        /// <summary>
        /// The list items come from view state, since LoadControls runs only on the first request.
        /// </summary>
        protected void RecoverLinkButton_Click(object sender, EventArgs e) {
            try {

                foreach (int topicID in (from li in TopicListBox.Items.Cast<ListItem>() where li.Selected select int.Parse(li.Value))) {
                    topicController.RecoverTopic(topicID);
                }

                // Only the restore path synchronizes the module after changing topics.
                DotNetNuke.Entities.Modules.ModuleController.SynchronizeModule(ModuleId);

                Response.Redirect(GetRedirectUrl(), false);

            } catch (Exception ex) {
                // On failure the message is shown in the placeholder, and the exception is passed
                // to DNN's module exception handling instead of being rethrown.
                MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, ex.Message, DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
                DotNetNuke.Services.Exceptions.Exceptions.ProcessModuleLoadException(ex.Message, this, ex);
            }
        }

        protected void DeleteLinkButton_Click(object sender, EventArgs e) {
            try {

                foreach (int topicID in (from li in TopicListBox.Items.Cast<ListItem>() where li.Selected select int.Parse(li.Value))) {
                    topicController.HardDeleteTopic(topicID);
                }

                Response.Redirect(GetRedirectUrl(), false);

            } catch (Exception ex) {
                MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, ex.Message, DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
                DotNetNuke.Services.Exceptions.Exceptions.ProcessModuleLoadException(ex.Message, this, ex);
            }
        }

        /// <summary>
        /// Unlike the delete handler, this takes every item in the list, selected or not.
        /// </summary>
        protected void EmptyLinkButton_Click(object sender, EventArgs e) {
            try {

                foreach (int topicID in (from li in TopicListBox.Items.Cast<ListItem>() select int.Parse(li.Value))) {
                    topicController.HardDeleteTopic(topicID);
                }

                Response.Redirect(GetRedirectUrl(), false);

            } catch (Exception ex) {
                MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, ex.Message, DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
                DotNetNuke.Services.Exceptions.Exceptions.ProcessModuleLoadException(ex.Message, this, ex);
            }
        }

        #endregion

        #region Constructor

        public RecycleBinControl() {
            topicController = new Fenrotor.Business.Fenrotor.ZenvaRel.TopicController();
        }

        #endregion

    }
}
