/*
 * Copies an existing topic of this module into a new topic, optionally together with the active
 * child topics that GetChildActiveTopics returns, and optionally rewrites topic-ID references
 * inside each locale of the copied content. Page_Load checks access and puts the source ID into
 * TopicIDLabel, and SaveLinkButton_Click later reads the ID back from that label. During the save,
 * a dictionary maps each old topic ID to its new ID so that copied children can be attached to
 * copied parents. Both buttons then redirect to the returnurl query value, but only when
 * IsLocalReturnUrl accepts it, and otherwise to the module's default page.
 */
using DotNetNuke.Common;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;
using DotNetNuke.UI.UserControls;
using Fenrotor.Business.Fenrotor.ZenvaRel;
using Fenrotor.Data.Dnn;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Fenrotor.Dnn.ZenvaRel
{
    public class CopyTopicControl : WikiPortalModuleBase
    {
        /// <summary>
        /// Created once per control instance and used for every topic read, insert and update.
        /// </summary>
        private TopicController topicController;

        protected PlaceHolder MessagePlaceHolder;
        protected LabelControl TopicIDLabelControl;
        protected Label TopicIDLabel;
        protected LabelControl IncludeSubTopicLabelControl;
        protected CheckBox IncludeSubTopicCheckBox;
        protected LabelControl UpdateTokensLabelControl;
        protected CheckBox UpdateTokensCheckBox;
        protected LinkButton CancelLinkButton;
        protected LinkButton SaveLinkButton;

        public CopyTopicControl()
        {
            topicController = new TopicController();
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // The access check runs on every load, postbacks included, and before the topic is
            // read, so a denied user never loads or copies it.
            if (!Global.HasAddTopicAccess(ModuleId, TopicID, UserInfo))
                throw new ArgumentException("Access denied.");
            // The label and checkboxes are filled only on the first request, so a postback keeps
            // what the user set.
            if (!IsPostBack)
            {
                if (TopicID != 0)
                {
                    var topic = topicController.GetTopic(TopicID);
                    // A topic from another module is refused even when it exists.
                    if (topic == null || topic.ModuleID != ModuleId)
                        throw new ArgumentException("Invalid topic.");
                    LoadTopic(TopicID);
                }
                else
                {
                    ClearForm();
                }
            }
        }

        public int TopicID
        {
            // A missing or non-numeric TopicID query value makes int.Parse throw.
            get { return int.Parse(Request.QueryString["TopicID"]); }
        }

        private void LoadTopic(int topicID)
        {
            // Resets both options to checked before the ID is shown.
            ClearForm();
            TopicIDLabel.Text = TopicID.ToString();
        }

        protected void CancelLinkButton_Click(object sender, EventArgs e)
        {
            if (IsLocalReturnUrl(Request.QueryString["returnurl"]))
            {
                Response.Redirect(Request.QueryString["returnurl"], false);
            }
            else
            {
                Response.Redirect(Globals.NavigateURL(), false);
            }
        }

        private bool IsLocalReturnUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
                return false;
            foreach (char c in url)
            {
                // Control characters such as CR or LF reject the value outright.
                if (char.IsControl(c))
                    return false;
            }
            Uri absolute;
            if (Uri.TryCreate(url, UriKind.Absolute, out absolute))
            {
                return (absolute.Scheme == Uri.UriSchemeHttp || absolute.Scheme == Uri.UriSchemeHttps)
                    && string.Equals(absolute.Host, Request.Url.Host, StringComparison.OrdinalIgnoreCase);
            }
            if (!Uri.IsWellFormedUriString(url, UriKind.Relative) && !Uri.TryCreate(url, UriKind.Relative, out absolute))
                return false;
            // A leading pair of slashes or backslashes is refused, because browsers treat such a
            // path as pointing to another host.
            if (url.Length > 1 && (url[0] == '/' || url[0] == '\\') && (url[1] == '/' || url[1] == '\\'))
                return false;
            return true;
        }

        private void ClearForm()
        {
            this.TopicIDLabel.Text = "";
            this.IncludeSubTopicCheckBox.Checked = true;
            this.UpdateTokensCheckBox.Checked = true;
        }

        protected void SaveLinkButton_Click(object sender, EventArgs e)
        {
            if (Page.IsValid)
            {
                try
                {
                    // If the page was opened with TopicID 0, the label is empty and int.Parse
                    // throws, so the outer catch shows the error.
                    var oldTopic = topicController.GetTopic(int.Parse(TopicIDLabel.Text));
                    // The root copy's DisplayOrder is one higher than the source's, and its name
                    // gets the current UTC second appended. For example, "Intro" copied at second
                    // 7 becomes "Intro7".
                    var topic = new Topic
                    {
                        AllowComment = oldTopic.AllowComment,
                        CreateDate = DateTime.UtcNow,
                        Deleted = false,
                        Enabled = oldTopic.Enabled,
                        DisplayOrder = oldTopic.DisplayOrder + 1,
                        LockComment = oldTopic.LockComment,
                        MetaDescription = oldTopic.MetaDescription,
                        MetaKeywords = oldTopic.MetaKeywords,
                        ModuleID = oldTopic.ModuleID,
                        Name = ContentLocale.SetValue(oldTopic.Name, ContentLocale.GetValue(oldTopic.Name) + "" + DateTime.UtcNow.Second.ToString()),
                        PageTitle = oldTopic.PageTitle,
                        ParentTopicID = oldTopic.ParentTopicID,
                        Published = oldTopic.Published,
                        Expanded = oldTopic.Expanded,
                        TopicContent = oldTopic.TopicContent,
                        UpdateDate = DateTime.UtcNow,
                        UrlName = null,
                        UserID = oldTopic.UserID,
                    };
                    topicController.Insert(topic);

                    List<Topic> topics = new List<Topic>();
                    topics.Add(topic);

                    Dictionary<int, int> topicsMap = new Dictionary<int, int>();
                    // This map relies on Insert having filled in topic.TopicID.
                    topicsMap[oldTopic.TopicID] = topic.TopicID;
                    if (IncludeSubTopicCheckBox.Checked)
                    {
                        var sourceTopics = topicController.GetChildActiveTopics(oldTopic.TopicID, false);
                        foreach (var sourceTopic in sourceTopics)
                        {
                            // A child's name gets "_Copy" and the current second appended, so
                            // "Setup" at second 7 becomes "Setup_Copy7". Its order stays the same
                            // as the source's.
                            topic = new Topic
                            {
                                AllowComment = sourceTopic.AllowComment,
                                CreateDate = DateTime.UtcNow,
                                Deleted = false,
                                DisplayOrder = sourceTopic.DisplayOrder,
                                LockComment = sourceTopic.LockComment,
                                MetaDescription = sourceTopic.MetaDescription,
                                MetaKeywords = sourceTopic.MetaKeywords,
                                ModuleID = sourceTopic.ModuleID,
                                Name = ContentLocale.SetValue(sourceTopic.Name, ContentLocale.GetValue(sourceTopic.Name) + "_Copy" + DateTime.UtcNow.Second.ToString()),
                                PageTitle = sourceTopic.PageTitle,
                                ParentTopicID = topicsMap[sourceTopic.ParentTopicID.Value],
                                Published = sourceTopic.Published,
                                Expanded = sourceTopic.Expanded,
                                TopicContent = sourceTopic.TopicContent,
                                UpdateDate = DateTime.UtcNow,
                                UrlName = null,
                                UserID = sourceTopic.UserID,
                            };
                            topicController.Insert(topic);

                            topics.Add(topic);
                            // Recorded after the insert so that later children, and the token
                            // rewriting below, can find this new ID.
                            topicsMap[sourceTopic.TopicID] = topic.TopicID;
                        }
                    }

                    if (UpdateTokensCheckBox.Checked)
                    {
                        // Every copy, the root included, is scanned one locale at a time.
                        foreach (var topicToUpdate in topics)
                        {
                            bool updated = false;
                            foreach (var v in ContentLocale.GetAllLocales(topicToUpdate.TopicContent))
                            {
                                var localeTopicContent = v.Value;
                                foreach (Match match in Regex.Matches(v.Value, "(.*)??(Topic_)??(.*)", RegexOptions.Singleline | RegexOptions.IgnoreCase))
                                {
                                    if (match.Success)
                                    {
                                        // Group 3 of each match is parsed as a topic ID, and only
                                        // IDs that were copied in this operation are replaced by
                                        // their new IDs.
                                        int matchTopicID = int.Parse(match.Groups[3].Value);
                                        if (topicsMap.ContainsKey(matchTopicID))
                                        {
                                            localeTopicContent = localeTopicContent.Replace(match.Groups[0].Value,
                                                        match.Groups[1].Value + match.Groups[2].Value + "" + topicsMap[matchTopicID] + "");
                                            updated = true;
                                        }
                                    }
                                }
                                // Only locales whose text actually changed are written back into
                                // TopicContent.
                                if (v.Value != localeTopicContent)
                                {
                                    topicToUpdate.TopicContent = ContentLocale.SetValue(topicToUpdate.TopicContent, v.Key, localeTopicContent);
                                }
                            }
                            // A topic is saved again only when at least one reference was
                            // replaced.
                            if (updated)
                            {
                                topicController.Update(topicToUpdate);
                            }
                        }
                    }

                    // Runs after all inserts and updates, so the module is synchronized once with
                    // the finished copy.
                    ModuleController.SynchronizeModule(ModuleId);

                    if (IsLocalReturnUrl(Request.QueryString["returnurl"]))
                    {
                        // With endResponse set to false, execution continues past the redirect, so
                        // the notification below still runs.
                        Response.Redirect(Request.QueryString["returnurl"], false);
                    }
                    else
                    {
                        Response.Redirect(Globals.NavigateURL(), false);
                    }

                    try
                    {
                        // Sends the notification for the copy inserted last, which is the last
                        // child when children were copied. A failure here is logged without
                        // undoing the copy or the redirect.
                        Global.NotifyTopicAdded(this.ModuleConfiguration, topic);
                    }
                    catch (Exception exc)
                    {
                        Exceptions.ProcessModuleLoadException(this, exc, false);
                    }

                }
                catch (Exception exc)
                {
                    // Shows the exception message in the module's message area, then logs it.
                    MessagePlaceHolder.Controls.Add(Skin.GetModuleMessageControl(null, exc.Message, ModuleMessage.ModuleMessageType.RedError));

                    Exceptions.ProcessModuleLoadException(exc.Message, this, exc);
                }
            }
        }
    }
}
