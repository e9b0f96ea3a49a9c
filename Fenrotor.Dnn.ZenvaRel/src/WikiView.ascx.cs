/*
 * Renders a wiki module's view: one topic (optionally followed by its descendant topics as a
 * single section), a welcome guide when no topic applies, or a search results page. Page_Init
 * resolves the current topic from the query string and registers the delete handler. Page_Load
 * loads the module configuration, picks the MultiView view and binds topic rows into a repeater.
 * That repeater's ItemDataBound handler attaches each topic's approved comment thread, built
 * depth-first by RecursivelyAppendComment. Search combines an optional embedding-based answer with
 * the platform module search. Page_PreRender derives the browser title from the breadcrumbs, and
 * ModuleActions builds the permission-gated menu whose delete command comes back to Topic_Delete.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Modules.Communications;
using DotNetNuke.Entities.Modules.Actions;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Common;
using DotNetNuke.Security;
using DotNetNuke.Security.Permissions;
using DotNetNuke;
using DotNetNuke.Entities.Modules.Definitions;
using DotNetNuke.Services.Localization;
using Fenrotor.Business.Fenrotor.ZenvaRel;
using System.Text.RegularExpressions;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.Sitemap;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Framework;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Services.Social.Messaging;
using DotNetNuke.Services.Search.Entities;
using DotNetNuke.Services.Search.Controllers;

namespace Fenrotor.Dnn.ZenvaRel
{
    /// -----------------------------------------------------------------------------
    /// <summary>
    /// The View class displays the content
    /// </summary>
    /// -----------------------------------------------------------------------------
    public class WikiView : WikiPortalModuleBase, IActionable, IModuleCommunicator
    {
        /// <summary>
        /// Shared by the constructor and every handler; holds no per-request state of its own.
        /// </summary>
        private CommentController commentController;
        private TopicController topicController;
        /// <summary>
        /// Topic resolved in Page_Init from the WikiTopic query value. It stays null for the
        /// welcome page and for editors with no topic in the URL. Page_Load, Page_PreRender and
        /// ModuleActions all branch on whether it is null.
        /// </summary>
        private Topic topic;
        /// <summary>
        /// Module configuration, assigned at the start of every Page_Load, including postbacks.
        /// Later postback handlers such as SearchResultListView_PagePropertiesChanging and
        /// TopicContentRepeater_ItemDataBound depend on it, so they run only after Page_Load has
        /// set it.
        /// </summary>
        private Configuration cfg;

        protected PlaceHolder MessagePlaceHolder;
        protected MultiView MainMultiView;
        protected View SearchResultView;
        protected Label SearchResultHeaderLabel;
        protected Panel MachineAnswerPanel;
        protected Label MachineAnswerLabel;
        protected HyperLink MachineSourceHyperLink;
        protected ListView SearchResultListView;
        protected DataPager SearchResultDataPager;
        protected View WelcomeView;
        protected Literal WelcomeGuideLiteral;
        protected View ViewTopicView;
        protected Panel ViewMenuPanel;
        protected LinkButton TopicViewLinkButton;
        protected LinkButton SectionViewLinkButton;
        protected HyperLink PrintTopicHyperLink;
        protected Panel SocialSharePanel;
        protected HyperLink EmailTopicHyperLink;
        protected Repeater TopicContentRepeater;
        protected Panel SubTopicPanel;
        protected Label SubTopicHeaderLabel;
        protected BulletedList SubTopicBulletedList;
        protected HyperLink PreviousTopicHyperLink;
        protected HyperLink NextTopicHyperLink;

        #region Events
        /// <summary>
        /// Raised to ask other modules on the page for the previous and next topic IDs. Listeners
        /// are expected to overwrite the event argument's Value with an Int32, where 0 means no
        /// neighbour.
        /// </summary>
        public event ModuleCommunicationEventHandler ModuleCommunication;
        #endregion

        /// <summary>
        /// Controllers are created once per control instance so that every handler in this request
        /// uses the same objects.
        /// </summary>
        public WikiView()
        {
            this.commentController = new CommentController();
            this.topicController = new TopicController();
        }

        /// <summary>
        /// Falls back to the topic view value when the view-mode key is absent or empty. Any
        /// supplied value is lower-cased, so comparisons against the constants work regardless of
        /// how the URL spells the case.
        /// </summary>
        public string PageViewMode
        {
            get
            {
                if (string.IsNullOrEmpty(this.Request.QueryString[Constants.ViewModeQuerystringKey]))
                {
                    return Constants.TopicViewModeQuerystringValue;
                }
                else
                {
                    return this.Request.QueryString[Constants.ViewModeQuerystringKey].ToLower();
                }
            }
        }

        #region Event Handlers
        protected void Page_Init(System.Object sender, System.EventArgs e)
        {
            // The WikiTopic value is in an optimized form and is decoded before parsing. int.Parse
            // throws if the decoded text is not an integer, which aborts initialisation.
            if (string.IsNullOrEmpty(Util.ParseOptimizedQueryValue(this.Request.QueryString["WikiTopic"])))
            {
                // With no topic requested, viewers are sent to the first active topic, but editors
                // keep a null topic so they see the welcome view and the module-level menu.
                if (!this.IsEditable)
                {
                    this.topic = this.topicController.GetFirstActiveTopicByModule(this.ModuleId);
                }
            }
            else
            {
                this.topic = this.topicController.GetTopicByModule(int.Parse(Util.ParseOptimizedQueryValue(this.Request.QueryString["WikiTopic"])), this.ModuleId);
            }

            // Connects Topic_Delete to the action pipeline, so the "Delete Topic" action built in
            // ModuleActions with UseActionEvent set arrives here.
            this.AddActionHandler(new DotNetNuke.Entities.Modules.Actions.ActionEventHandler(this.Topic_Delete));
        }

        protected void Topic_Delete(object sender, ActionEventArgs e)
        {
            // Only the DELETE command created in ModuleActions is handled; any other action
            // command is ignored.
            if (e.Action.CommandName == "DELETE")
            {
                try
                {
                    // The command argument holds the topic ID as text. A parse failure or a
                    // missing topic falls through to the outer catch, which shows the message in
                    // red.
                    Topic topic = this.topicController.GetTopic(int.Parse(e.Action.CommandArgument));
                    // The delete permission is checked again here, independently of the menu that
                    // offered the action.
                    if (Global.HasDeleteTopicAccess(this.ModuleId, topic.TopicID, this.UserInfo))
                    {
                        // A notification failure is only reported through
                        // ProcessModuleLoadException; the delete still goes ahead.
                        try
                        {
                            Global.NotifyTopicDeleted(this.ModuleConfiguration, topic);
                        }
                        catch (Exception exc)
                        {
                            Exceptions.ProcessModuleLoadException(this, exc, false);
                        }

                        // The topic is soft-deleted, the module is synchronised, and the browser
                        // is sent to the page without a topic. Passing false lets the current
                        // request finish instead of aborting the thread.
                        this.topicController.SoftDeleteTopic(topic.TopicID);
                        DotNetNuke.Entities.Modules.ModuleController.SynchronizeModule(this.ModuleId);
                        this.Response.Redirect(Globals.NavigateURL(), false);
                    }
                }
                catch (Exception exc)
                {
                    this.MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, exc.Message, DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
                    DotNetNuke.Services.Exceptions.Exceptions.ProcessModuleLoadException(exc.Message, this, exc);
                }
            }
        }
        #endregion

        protected void Page_Load(System.Object sender, System.EventArgs e)
        {
            // Cached per module; read again by search, comment binding and the comment-visibility
            // flags below.
            this.cfg = new Fenrotor.Business.Fenrotor.ZenvaRel.ConfigurationController().GetCachedConfigurationByModule(this.ModuleId);

            // Everything except the configuration load and the script includes runs only on the
            // first GET. Postback handlers rebuild only what they need themselves.
            if (!Page.IsPostBack)
            {
                // The allow-search key in the query string switches the whole control into
                // search-results mode.
                if (!string.IsNullOrEmpty(this.Request.QueryString[Constants.AllowSearchQuerystringKey]))
                {
                    // The pager reads its page number from the URL. The value is 1-based, so page
                    // 3 with PageSize 10 gives startRowIndex (3-1)*10 = 20. A non-numeric value
                    // throws from int.Parse.
                    this.SearchResultDataPager.QueryStringField = Constants.LatestPageListQuerystringKey;
                    int startRowIndex = 0;
                    if (!string.IsNullOrEmpty(this.Request.QueryString[this.SearchResultDataPager.QueryStringField]))
                    {
                        startRowIndex = (int.Parse(this.Request.QueryString[this.SearchResultDataPager.QueryStringField]) - 1) * this.SearchResultDataPager.PageSize;
                    }

                    // Passing false for databind defers binding to Search, which binds the list
                    // itself.
                    this.SearchResultDataPager.SetPageProperties(startRowIndex, this.SearchResultDataPager.PageSize, false);

                    this.MainMultiView.SetActiveView(this.SearchResultView);
                    this.Search();
                    return;
                }
                else
                {
                    // A null topic means either nothing was requested by an editor or no active
                    // topic exists, so the configured welcome guide is shown instead.
                    if (this.topic == null)
                    {
                        this.MainMultiView.SetActiveView(this.WelcomeView);

                        var welcomeTokenReplace = new WikiTokenReplace();
                        welcomeTokenReplace.AccessingUser = UserController.Instance.GetCurrentUserInfo();
                        // Token debug messages are enabled whenever the portal is not in plain
                        // view mode, that is, for editors.
                        welcomeTokenReplace.DebugMessages = this.PortalSettings.UserMode != DotNetNuke.Entities.Portals.PortalSettings.Mode.View;
                        welcomeTokenReplace.ModuleId = this.ModuleId;
                        // The welcome guide is localized first and then has environment tokens
                        // replaced for the current user and module.
                        this.WelcomeGuideLiteral.Text = welcomeTokenReplace.ReplaceEnvironmentTokens(Fenrotor.Data.Dnn.ContentLocale.GetValue(this.cfg.WelcomeGuide));
                    }
                    else
                    {
                        this.MainMultiView.SetActiveView(this.ViewTopicView);

                        // The view menu (view-mode toggles, print, share, email) is shown only to
                        // users who cannot edit.
                        this.ViewMenuPanel.Visible = !this.IsEditable;

                        // Non-editors get only a warning for unpublished topics. The early return
                        // also skips the breadcrumb change and the script includes at the end of
                        // the method.
                        if (!this.IsEditable && !this.topic.Published)
                        {
                            this.MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, "This topic is not published.", DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.YellowWarning));
                            return;
                        }
                        else
                        {
                            // Only the toggle for the other mode is shown. In topic mode the
                            // section button appears; in section mode the topic button appears.
                            this.TopicViewLinkButton.Visible = (this.PageViewMode == Constants.SectionViewModeQuerystringValue);
                            this.SectionViewLinkButton.Visible = (this.PageViewMode == Constants.TopicViewModeQuerystringValue);
                            // Builds a mailto link whose two parts are the localized
                            // EmailTopicLinkMessage and EmailTopicBodyMessage. Each is formatted
                            // with the localized topic name and the current request URL, then
                            // URL-encoded.
                            this.EmailTopicHyperLink.NavigateUrl = "mailto:" + System.Web.HttpUtility.UrlEncode(string.Format(Localization.GetString("EmailTopicLinkMessage", Constants.LocalResourceFile), Fenrotor.Data.Dnn.ContentLocale.GetValue(this.topic.Name), this.Request.Url.ToString())) +
                                "?body=" + System.Web.HttpUtility.UrlEncode(string.Format(Localization.GetString("EmailTopicBodyMessage", Constants.LocalResourceFile), Fenrotor.Data.Dnn.ContentLocale.GetValue(this.topic.Name), this.Request.Url.ToString()));

                            // Each row feeds one repeater item. Row one is the current topic; in
                            // section mode the following rows are its descendants. Column names
                            // must match the bindings in the markup.
                            DataTable topicsDatatable = new DataTable();
                            topicsDatatable.Columns.Add("Content");
                            topicsDatatable.Columns.Add("TopicID");
                            topicsDatatable.Columns.Add("Name");
                            topicsDatatable.Columns.Add("UpdateDate");
                            topicsDatatable.Columns.Add("EstimatedPageCount");
                            topicsDatatable.Columns.Add("EditLink");
                            topicsDatatable.Columns.Add("Visible", typeof(Boolean));
                            topicsDatatable.Columns.Add("CommentLink");
                            topicsDatatable.Columns.Add("CommentVisible", typeof(Boolean));

                            DataRow dr = topicsDatatable.NewRow();

                            dr["Content"] = "";
                            dr["TopicID"] = this.topic.TopicID;
                            dr["Name"] = Fenrotor.Data.Dnn.ContentLocale.GetValue(this.topic.Name);
                            // Dates are stored in UTC and converted to the portal's time zone
                            // before formatting with the module's date format.
                            dr["UpdateDate"] = System.TimeZoneInfo.ConvertTimeFromUtc(this.topic.UpdateDate, this.PortalSettings.TimeZone).ToString(Constants.TopicUpdateDateFormat);

                            var topicContent = Fenrotor.Data.Dnn.ContentLocale.GetValue(this.topic.TopicContent);
                            // Words are counted by splitting on single spaces only, so markup and
                            // repeated spaces affect the count.
                            var words = topicContent.Split(' ');
                            // Estimated page count is the word count divided by 250, rounded up.
                            // For example, 600 words gives 2.4, which becomes 3; empty content
                            // splits into one element and gives 1.
                            dr["EstimatedPageCount"] = Math.Ceiling((words.Length) / 250.0).ToString();

                            if (this.IsEditable)
                            {
                                dr["EditLink"] = dr["CommentLink"]?.ToString() + "#" + this.topic.TopicID.ToString();
                            }

                            WikiTokenReplace topicTokenReplace = new WikiTokenReplace();

                            // Without view access the row keeps its title and date but gets the
                            // localized restricted text and no comment controls.
                            if (Global.HasViewTopicAccess(this.ModuleId, this.topic.TopicID, this.UserInfo))
                            {
                                topicTokenReplace.AccessingUser = UserController.Instance.GetCurrentUserInfo();
                                topicTokenReplace.DebugMessages = this.PortalSettings.UserMode != DotNetNuke.Entities.Portals.PortalSettings.Mode.View;
                                topicTokenReplace.ModuleId = this.ModuleId;
                                // Custom tokens are replaced in the localized content with the
                                // topic as context, using the "Topic" token prefix.
                                dr["Content"] = topicTokenReplace.ReplaceCustomTokens(topicContent, this.topic, "Topic");

                                // Comments appear only when they are enabled for the whole module
                                // and allowed on this topic.
                                if (this.cfg.CommentActive && this.topic.AllowComment)
                                {
                                    dr["CommentVisible"] = true;
                                }
                                else
                                {
                                    dr["CommentVisible"] = false;
                                }

                                // Visible is the inverse of the topic's comment lock and drives
                                // the add-comment control in the item template.
                                dr["Visible"] = !this.topic.LockComment;

                                List<string> commentEditUrlParametersList = new List<string>();
                                // The comment link opens the add-comment edit control in a popup
                                // and carries the raw URL so the popup can return to this exact
                                // page.
                                commentEditUrlParametersList.Add(Constants.CommentTopicQuerystringKey + "=" + this.topic.TopicID.ToString());
                                commentEditUrlParametersList.Add("popUp=true");
                                commentEditUrlParametersList.Add(Constants.ReturnUrlQuerystringKey + "=" + HttpUtility.UrlEncode(this.Request.RawUrl));
                                string[] commentEditUrlParameters = commentEditUrlParametersList.ToArray();

                                dr["CommentLink"] = this.EditUrl(null, null, Constants.AddComment, commentEditUrlParameters);
                            }
                            else
                            {
                                dr["Content"] = Localization.GetString("Content.Restricted.Text", Constants.LocalResourceFile);
                                dr["CommentVisible"] = false;
                                dr["Visible"] = false;
                                dr["CommentLink"] = "";
                            }

                            topicsDatatable.Rows.Add(dr);

                            // Tracks the last topic rendered on the page. The "next" link below
                            // starts from it, so in section mode it skips past the descendants
                            // already shown.
                            var lastTopic = topic;
                            // Section mode, for viewers only, appends every active descendant
                            // returned by GetChildActiveTopics with the true flag. The per-row
                            // logic mirrors the main topic row.
                            if (!this.IsEditable && this.PageViewMode == Constants.SectionViewModeQuerystringValue)
                            {
                                foreach (var subTopic in this.topicController.GetChildActiveTopics(this.topic.TopicID, true))
                                {
                                    dr = topicsDatatable.NewRow();

                                    dr["Content"] = Constants.PageBreakQuerystringKey;
                                    dr["TopicID"] = subTopic.TopicID;
                                    dr["Name"] = Fenrotor.Data.Dnn.ContentLocale.GetValue(subTopic.Name);
                                    dr["UpdateDate"] = System.TimeZoneInfo.ConvertTimeFromUtc(subTopic.UpdateDate, this.PortalSettings.TimeZone).ToString(Constants.TopicUpdateDateFormat);
                                    topicContent = Fenrotor.Data.Dnn.ContentLocale.GetValue(subTopic.TopicContent);
                                    words = topicContent.Split(' ');
                                    dr["EstimatedPageCount"] = Math.Ceiling((words.Length) / 250.0).ToString();

                                    if (this.IsEditable)
                                    {
                                        dr["EditLink"] = dr["CommentLink"]?.ToString() + "#" + subTopic.TopicID.ToString();
                                    }

                                    // View access is checked per descendant, so a section can mix
                                    // readable and restricted rows.
                                    if (Global.HasViewTopicAccess(this.ModuleId, subTopic.TopicID, this.UserInfo))
                                    {
                                        topicTokenReplace.AccessingUser = UserController.Instance.GetCurrentUserInfo();
                                        topicTokenReplace.DebugMessages = this.PortalSettings.UserMode != DotNetNuke.Entities.Portals.PortalSettings.Mode.View;
                                        topicTokenReplace.ModuleId = this.ModuleId;
                                        dr["Content"] = topicTokenReplace.ReplaceCustomTokens(topicContent, subTopic, "Topic");

                                        if (this.cfg.CommentActive && subTopic.AllowComment)
                                        {
                                            dr["CommentVisible"] = true;
                                        }
                                        else
                                        {
                                            dr["CommentVisible"] = false;
                                        }

                                        dr["Visible"] = !subTopic.LockComment;

                                        List<string> commentEditUrlParametersList = new List<string>();
                                        commentEditUrlParametersList.Add(Constants.CommentTopicQuerystringKey + "=" + subTopic.TopicID.ToString());
                                        commentEditUrlParametersList.Add("popUp=true");
                                        commentEditUrlParametersList.Add(Constants.ReturnUrlQuerystringKey + "=" + HttpUtility.UrlEncode(this.Request.RawUrl));
                                        string[] commentEditUrlParameters = commentEditUrlParametersList.ToArray();

                                        dr["CommentLink"] = this.EditUrl(null, null, Constants.AddComment, commentEditUrlParameters);
                                    }
                                    else
                                    {
                                        dr["Content"] = Localization.GetString("Content.Restricted.Text", Constants.LocalResourceFile);
                                        dr["CommentVisible"] = false;
                                        dr["Visible"] = false;
                                        dr["CommentLink"] = "";
                                    }

                                    topicsDatatable.Rows.Add(dr);

                                    // After the loop this holds the last descendant, or the main
                                    // topic if there were none.
                                    lastTopic = subTopic;
                                }
                            }
                            // Binding fires TopicContentRepeater_ItemDataBound once per row, which
                            // attaches each topic's comments.
                            this.TopicContentRepeater.DataSource = topicsDatatable;
                            this.TopicContentRepeater.DataBind();

                            #region Child sub-topics display (only on single-page mode)
                            this.SubTopicPanel.Visible = false;
                            // The child list is shown only in topic mode, because section mode
                            // already renders the descendants inline.
                            if (this.PageViewMode == Constants.TopicViewModeQuerystringValue)
                            {
                                var shallowChildTopics = this.topicController.GetShallowChildActiveTopics(this.topic.TopicID, true).ToList();
                                if (shallowChildTopics.Count > 0)
                                {
                                    this.SubTopicPanel.Visible = true;
                                    foreach (Topic subTopic in shallowChildTopics)
                                    {
                                        List<string> urlParametersList = new List<string>();
                                        // The link's topic value is built from the ID and the
                                        // localized URL name, falling back to the localized name
                                        // when the URL name is empty. It is then server
                                        // URL-encoded.
                                        urlParametersList.Add(Constants.TopicQuerystringKey + "=" + this.Server.UrlEncode(Util.OptimizeQueryValue(subTopic.TopicID.ToString(), string.IsNullOrEmpty(Fenrotor.Data.Dnn.ContentLocale.GetValue(subTopic.UrlName)) ? Fenrotor.Data.Dnn.ContentLocale.GetValue(subTopic.Name) : Fenrotor.Data.Dnn.ContentLocale.GetValue(subTopic.UrlName))));
                                        // A current search text is carried along so the target
                                        // page keeps the search context.
                                        if (!string.IsNullOrEmpty(this.Request.QueryString["SearchText"]))
                                        {
                                            urlParametersList.Add(Constants.SearchTextQuerystringKey + "=" + System.Web.HttpUtility.UrlEncode(this.Request.QueryString["SearchText"]));
                                        }
                                        string[] urlParameters = urlParametersList.ToArray();

                                        string topicItemLinkUrl = Globals.NavigateURL("", urlParameters);
                                        this.SubTopicBulletedList.Items.Add(new ListItem(Fenrotor.Data.Dnn.ContentLocale.GetValue(subTopic.Name), topicItemLinkUrl));
                                    }
                                }
                            }
                            #endregion

                            #region Previous-Next Buttons
                            this.PreviousTopicHyperLink.Visible = false;
                            this.NextTopicHyperLink.Visible = false;

                            // Without any subscriber neither link is shown, since both were hidden
                            // just above.
                            if (ModuleCommunication != null)
                            {
                                var moduleCommunicationEventArguments = new ModuleCommunicationEventArgs();
                                moduleCommunicationEventArguments.Sender = "ZenvaRel.WikiView.ascx";
                                moduleCommunicationEventArguments.Target = "ZenvaRel.WikiView.ascx.FindTopicIDByCurrentTopicID";
                                // Asks listeners for the topic before the current one; the answer
                                // comes back in the same Value property.
                                moduleCommunicationEventArguments.Value = this.topic.TopicID;
                                ModuleCommunication(this, moduleCommunicationEventArguments);
                                // The cast requires listeners to leave an Int32 in Value. A value
                                // of 0 means there is no previous topic.
                                var previousTopicID = (Int32)moduleCommunicationEventArguments.Value;
                                if (previousTopicID != 0)
                                {
                                    // The previous link uses the same URL-building rule as the
                                    // child topic links: URL name or name, plus any search text.
                                    var previousTopic = this.topicController.GetTopic(previousTopicID);
                                    List<string> urlParametersList = new List<string>();
                                    urlParametersList.Add(Constants.TopicQuerystringKey + "=" + this.Server.UrlEncode(Util.OptimizeQueryValue(previousTopic.TopicID.ToString(), string.IsNullOrEmpty(Fenrotor.Data.Dnn.ContentLocale.GetValue(previousTopic.UrlName)) ? Fenrotor.Data.Dnn.ContentLocale.GetValue(previousTopic.Name) : Fenrotor.Data.Dnn.ContentLocale.GetValue(previousTopic.UrlName))));
                                    if (!string.IsNullOrEmpty(this.Request.QueryString[Constants.SearchTextQuerystringKey]))
                                    {
                                        urlParametersList.Add(Constants.SearchTextQuerystringKey + "=" + System.Web.HttpUtility.UrlEncode(this.Request.QueryString[Constants.SearchTextQuerystringKey]));
                                    }
                                    string[] urlParameters = urlParametersList.ToArray();

                                    string topicItemLinkUrl = Globals.NavigateURL("", urlParameters);
                                    this.PreviousTopicHyperLink.NavigateUrl = topicItemLinkUrl;
                                    this.PreviousTopicHyperLink.Visible = true;
                                }

                                // The same event argument object is reused with a new target. It
                                // starts from lastTopic, so in section mode "next" follows the
                                // last descendant shown.
                                moduleCommunicationEventArguments.Target = "ZenvaRel.WikiView.ascx.FindNextTopicIDByCurrentTopicID";
                                moduleCommunicationEventArguments.Value = lastTopic.TopicID;
                                ModuleCommunication(this, moduleCommunicationEventArguments);
                                var nextTopicID = (Int32)moduleCommunicationEventArguments.Value;
                                if (nextTopicID != 0)
                                {
                                    var nextTopic = this.topicController.GetTopic(nextTopicID);
                                    List<string> urlParametersList = new List<string>();
                                    urlParametersList.Add(Constants.TopicQuerystringKey + "=" + this.Server.UrlEncode(Util.OptimizeQueryValue(nextTopic.TopicID.ToString(), string.IsNullOrEmpty(Fenrotor.Data.Dnn.ContentLocale.GetValue(nextTopic.UrlName)) ? Fenrotor.Data.Dnn.ContentLocale.GetValue(nextTopic.Name) : Fenrotor.Data.Dnn.ContentLocale.GetValue(nextTopic.UrlName))));
                                    if (!string.IsNullOrEmpty(this.Request.QueryString[Constants.SearchTextQuerystringKey]))
                                    {
                                        urlParametersList.Add(Constants.SearchTextQuerystringKey + "=" + System.Web.HttpUtility.UrlEncode(this.Request.QueryString[Constants.SearchTextQuerystringKey]));
                                    }
                                    string[] urlParameters = urlParametersList.ToArray();

                                    string topicItemLinkUrl = Globals.NavigateURL("", urlParameters);
                                    this.NextTopicHyperLink.NavigateUrl = topicItemLinkUrl;
                                    this.NextTopicHyperLink.Visible = true;
                                }
                            }
                            #endregion
                        }

                        // Setting tab name for wiki topic breadcrumb.
                        this.PortalSettings.ActiveTab.BreadCrumbs.RemoveAt(this.PortalSettings.ActiveTab.BreadCrumbs.Count - 1);
                        // Replaces the page's last breadcrumb with a synthetic entry named after
                        // the topic. The preceding RemoveAt needs at least one existing crumb.
                        // Page_PreRender later folds these crumb names into the browser title.
                        TabInfo currentWikiTab = new TabInfo();
                        var pageTitle = Fenrotor.Data.Dnn.ContentLocale.GetValue(this.topic.PageTitle);
                        // The localized page title takes precedence; the localized topic name is
                        // used only when it is empty.
                        if (!string.IsNullOrEmpty(pageTitle))
                        {
                            currentWikiTab.TabName = pageTitle;
                        }
                        else
                        {
                            currentWikiTab.TabName = Fenrotor.Data.Dnn.ContentLocale.GetValue(this.topic.Name);
                        }
                        currentWikiTab.TabID = 9999999;
                        this.PortalSettings.ActiveTab.BreadCrumbs.Add(currentWikiTab);
                    }
                }
            }

            // Both includes register the same script under two different keys; the ScriptManager
            // skips a key already registered on the page.
            ScriptManager.RegisterClientScriptInclude(this.Page, this.Page.GetType(), "FBComments", this.ResolveUrl("view.js"));
            ScriptManager.RegisterClientScriptInclude(this.Page, this.Page.GetType(), "Twitter5263275", this.ResolveUrl("view.js"));
        }

        /// <summary>
        /// Computes cosine similarity: the dot product divided by the product of the two Euclidean
        /// norms. For example, [1,0] and [1,1] give 1/(1*1.414), about 0.707. Zip stops at the
        /// shorter array. A zero vector makes the result NaN, and NaN never passes the greater-than
        /// test in Search.
        /// </summary>
        private float AlgorithmicComparison(float[] a, float[] b)
        {
            var _ = a.Zip(b, (m, o) => m * o).Sum();
            float __ = (float)Math.Sqrt(a.Sum(x => x * x));
            float ___ = (float)Math.Sqrt(b.Sum(x => x * x));
            return _ / (__ * ___);
        }

        private void Search()
        {
            // The raw search text from the query string, used for both the machine answer and the
            // keyword search.
            var searchText = this.Request.QueryString[Constants.SearchTextQuerystringKey];

            // The machine answer is optional and separate. Any failure inside it is logged and the
            // keyword search below still runs.
            if (cfg.MachineActive)
            {
                try
                {
                    MachineController machineController = new MachineController();

                    float similarity = 0f;
                    var maxSimilarityProbabilisticTopicID = 0;
                    // The search text is embedded once and compared against every stored topic
                    // embedding for this module.
                    var embedSentence = machineController.Embed(this.ModuleId, searchText);
                    foreach (TopicEmbedding topic in machineController.GetEmbeddings(this.ModuleId))
                    {

                        var similarityScore = AlgorithmicComparison(topic.Vectors.ToArray(), embedSentence.ToArray());
                        // Strictly greater, so on equal scores the first topic found is kept.
                        // Starting at 0 means topics with zero or negative similarity are never
                        // chosen.
                        if (similarityScore > similarity)
                        {
                            similarity = similarityScore;
                            maxSimilarityProbabilisticTopicID = topic.TopicID;
                        }
                    }

                    if (maxSimilarityProbabilisticTopicID != 0)
                    {
                        // An answer is produced only when the best cosine similarity is at least
                        // 0.8; weaker matches show no answer panel.
                        if (similarity >= 0.8)
                        {
                            var maxSimilarityTopic = this.topicController.GetCachedTopic(this.ModuleId, maxSimilarityProbabilisticTopicID);
                            if (maxSimilarityTopic != null)
                            {
                                this.MachineAnswerPanel.Visible = true;
                                // The answer is generated from the search text and the matched
                                // topic's localized content converted to plain text, in the
                                // current thread culture.
                                this.MachineAnswerLabel.Text = machineController.GenerateAnswer(this.ModuleId, Thread.CurrentThread.CurrentCulture.Name, searchText, DotNetNuke.Common.Utilities.HtmlUtils.ConvertToText(Fenrotor.Data.Dnn.ContentLocale.GetValue(maxSimilarityTopic.TopicContent)));

                                var maxSimilarityTopicName = Fenrotor.Data.Dnn.ContentLocale.GetValue(maxSimilarityTopic.Name);
                                // The source link text is capped at 200 characters, and the link
                                // uses the untruncated localized name to build the topic value.
                                MachineSourceHyperLink.Text = maxSimilarityTopicName.Length > 200 ? maxSimilarityTopicName.Substring(0, 200) : maxSimilarityTopicName;
                                List<string> urlParametersList = new List<string>();
                                urlParametersList.Add(Constants.TopicQuerystringKey + "=" + this.Server.UrlEncode(Util.OptimizeQueryValue(maxSimilarityTopic.TopicID.ToString(), maxSimilarityTopicName)));
                                MachineSourceHyperLink.NavigateUrl = Globals.NavigateURL("", urlParametersList.ToArray());
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Exceptions.LogException(ex);
                }
            }

            // Resolves this module's definition ID so the platform search is limited to documents
            // indexed for this wiki view definition.
            var desktopModule = DotNetNuke.Entities.Modules.Definitions.ModuleDefinitionController.GetModuleDefinitionByDefinitionName("ZenvaRel.WikiView.ascx", DesktopModuleController.GetDesktopModuleByModuleName("ZenvaRel", PortalId).DesktopModuleID);
            var searchQuery = new SearchQuery();
            searchQuery.CultureCode = Thread.CurrentThread.CurrentCulture.Name;
            searchQuery.KeyWords = this.Request.QueryString[Constants.SearchTextQuerystringKey];
            searchQuery.ModuleDefIds = new List<int> { desktopModule.ModuleDefID };
            // All matching hits are requested in one page; paging happens locally through the
            // DataPager, not in the search service.
            searchQuery.PageSize = 10000;
            searchQuery.PortalIds = new List<int> { this.PortalId };
            searchQuery.SearchTypeIds = new List<int> { 1 };
            // Wildcard search lets partial words match the keywords.
            searchQuery.WildCardSearch = true;

            var searchResults = DotNetNuke.Services.Search.Controllers.SearchController.Instance.ModuleSearch(searchQuery);
            var results = searchResults.Results;

            // The header is chosen from TotalHits as reported by the search service. The search
            // text is HTML-encoded before it is placed in the label.
            if (searchResults.TotalHits == 0)
            {
                this.SearchResultHeaderLabel.Text = string.Format("No results found containing \"{0}\".", HttpUtility.HtmlEncode(searchText));
            }
            else
            {
                this.SearchResultHeaderLabel.Text = string.Format("Results containing \"{0}\"", HttpUtility.HtmlEncode(searchText));
            }

            var dt = new DataTable();
            dt.Columns.Add("Title");
            dt.Columns.Add("Score", typeof(int));
            dt.Columns.Add("Description");
            dt.Columns.Add("ModifiedTimeUtc");
            dt.Columns.Add("Link");
            foreach (SearchResult s in results)
            {
                try
                {
                    // Each result is cast to SearchDocumentToDelete to read its ModuleId, and only
                    // hits from this module instance are kept.
                    if (((SearchDocumentToDelete)s).ModuleId == this.ModuleId)
                    {
                        var dr = dt.NewRow();
                        // Titles are cut to 200 characters. Descriptions over 300 characters are
                        // cut and get "..." appended.
                        dr["Title"] = s.Title.Length > 200 ? s.Title.Substring(0, 200) : s.Title;
                        dr["Description"] = s.Description.Length > 300 ? s.Description.Substring(0, 300) + "..." : s.Description;
                        dr["ModifiedTimeUtc"] = s.ModifiedTimeUtc.ToString("MM/dd/yyyy HH:mm:ss");
                        dr["Score"] = s.Score;
                        var urlParametersList = new List<string>();
                        // The topic ID comes from the document's numeric keys under
                        // Constants.NumericKey and is combined with the title to form the topic
                        // link.
                        urlParametersList.Add(Constants.TopicQuerystringKey + "=" + this.Server.UrlEncode(Util.OptimizeQueryValue(((SearchDocumentToDelete)s).NumericKeys[Constants.NumericKey].ToString(), s.Title)));
                        dr["Link"] = Globals.NavigateURL("", urlParametersList.ToArray());
                        dt.Rows.Add(dr);
                    }
                }
                catch
                {

                }
            }

            // Sorting happens on the view, not the table, so rows are listed by descending search
            // score.
            dt.DefaultView.Sort = "Score DESC";
            this.SearchResultListView.DataSource = dt.DefaultView;
            this.SearchResultListView.DataBind();
        }

        void Page_PreRender(System.Object sender, System.EventArgs e)
        {
            // The title starts as the portal name and is extended once per breadcrumb through the
            // localized format. For example, format "{0} > {1}" with crumbs Docs and Intro gives
            // "Portal > Docs > Intro". The synthetic topic crumb added in Page_Load becomes the
            // last part.
            Page.Header.Title = this.PortalSettings.PortalName;

            var format = Localization.GetString("Page.TitleFormat", Constants.LocalResourceFile);

            foreach (TabInfo tab in this.PortalSettings.ActiveTab.BreadCrumbs)
            {
                Page.Header.Title = string.Format(format, Page.Header.Title, tab.TabName);
            }

            // The finished title is HTML-encoded once, after all parts have been combined.
            Page.Header.Title = HttpUtility.HtmlEncode(Page.Header.Title);

            if (this.topic != null)
            {
                if (!string.IsNullOrEmpty(Fenrotor.Data.Dnn.ContentLocale.GetValue(this.topic.MetaKeywords)))
                {
                    // The meta control is found by a fixed ID, so a keywords tag already on the
                    // page is reused and extended instead of duplicated.
                    var metaHtmlControl = (HtmlMeta)Page.FindControl("WikiTopicMetaKeywords");
                    if (metaHtmlControl == null)
                    {
                        metaHtmlControl = new HtmlMeta() { ID = "WikiTopicMetaKeywords", Name = "keywords", Content = "" };
                        Page.Header.Controls.Add(metaHtmlControl);
                    }
                    // Existing keyword content is separated from the topic's keywords with a comma
                    // and a space.
                    if (!string.IsNullOrEmpty(metaHtmlControl.Content))
                    {
                        metaHtmlControl.Content += ", ";
                    }
                    metaHtmlControl.Content += Fenrotor.Data.Dnn.ContentLocale.GetValue(this.topic.MetaKeywords);
                    metaHtmlControl.Visible = true;
                }

                if (!string.IsNullOrEmpty(Fenrotor.Data.Dnn.ContentLocale.GetValue(this.topic.MetaDescription)))
                {
                    var metaHtmlControl = (HtmlMeta)Page.FindControl("WikiTopicMetaDescription");
                    if (metaHtmlControl == null)
                    {
                        metaHtmlControl = new HtmlMeta() { ID = "WikiTopicMetaDescription", Name = "description", Content = "" };
                        Page.Header.Controls.Add(metaHtmlControl);
                    }
                    // Descriptions already present are joined to the topic's description with a
                    // single space.
                    if (!string.IsNullOrEmpty(metaHtmlControl.Content))
                    {
                        metaHtmlControl.Content += " ";
                    }
                    metaHtmlControl.Content += Fenrotor.Data.Dnn.ContentLocale.GetValue(this.topic.MetaDescription);
                    metaHtmlControl.Visible = true;
                }
            }
        }

        protected void SearchResultListView_PagePropertiesChanging(object sender, PagePropertiesChangingEventArgs e)
        {
            // The search results are not kept between requests, so the new page window is applied
            // and the full search is run again to rebind the list.
            this.SearchResultDataPager.SetPageProperties(e.StartRowIndex, e.MaximumRows, false);
            this.Search();
        }

        /// <summary>
        /// Returns null when the WikiTopic key is absent or empty; otherwise it decodes the
        /// optimized value and parses it, throwing on non-numeric text. ModuleActions passes it to
        /// the permission checks.
        /// </summary>
        public int? TopicID
        {
            get
            {
                if (string.IsNullOrEmpty(this.Request.QueryString["WikiTopic"]))
                {
                    return null;
                }
                else
                {
                    return int.Parse(Util.ParseOptimizedQueryValue(this.Request.QueryString["WikiTopic"]));
                }
            }
        }

        /// <summary>
        /// Builds the module menu on each read, adding only the actions the current user's topic or
        /// module permissions allow. Each entry takes the next ID from GetNextActionID.
        /// </summary>
        public ModuleActionCollection ModuleActions
        {
            get
            {
                ModuleActionCollection actions = new ModuleActionCollection();
                List<string> parameters = new List<string>();

                if (this.topic != null)
                {
                    // The home link appears only when a topic is shown and simply navigates to the
                    // page without topic parameters.
                    actions.Add(
                        this.GetNextActionID(),
                        "Wiki Home",
                        ModuleActionType.ContentOptions,
                        "",
                        "ZenvaRel/topic_raised.png",
                        Globals.NavigateURL(),
                        false,
                        SecurityAccessLevel.View,
                        true,
                        false
                    );
                }

                // Permission is checked against the TopicID from the query string, which may be
                // null on the welcome page. When a topic exists, the new topic becomes its child.
                if (Global.HasAddTopicAccess(this.ModuleId, this.TopicID, this.UserInfo))
                {
                    parameters = new List<string> { "popUp=true", Constants.ReturnUrlQuerystringKey + "=" + HttpUtility.UrlEncode(this.Request.RawUrl) };
                    if (this.topic != null)
                    {
                        parameters.Add(Constants.ParentTopicQuerystringKey + "=" + this.topic.TopicID.ToString());
                    }
                    actions.Add(
                        this.GetNextActionID(),
                        "Add Topic",
                        ModuleActionType.ContentOptions,
                        "",
                        "ZenvaRel/doc_new.png",
                        this.EditUrl(null, null, Constants.AddTopic, parameters.ToArray()),
                        false,
                        SecurityAccessLevel.Edit,
                        true,
                        false
                    );
                }

                if (this.topic != null)
                {
                    // Sub-topic creation uses the resolved topic's ID, and its edit URL opens
                    // without the popup flag.
                    if (Global.HasAddTopicAccess(this.ModuleId, this.topic.TopicID, this.UserInfo))
                    {
                        parameters = new List<string> {
                            Constants.ParentTopicQuerystringKey + "=" + this.topic.TopicID.ToString(),
                            Constants.ReturnUrlQuerystringKey + "=" + HttpUtility.UrlEncode(this.Request.RawUrl) };

                        actions.Add(
                            this.GetNextActionID(),
                            "Add Sub-Topic",
                            ModuleActionType.ContentOptions,
                            "",
                            "ZenvaRel/doc_AddSub.png",
                            this.EditUrl(null, null, Constants.AddTopic, parameters.ToArray()),
                            false,
                            SecurityAccessLevel.Edit,
                            true,
                            false
                        );
                    }

                    if (Global.HasEditTopicAccess(this.ModuleId, this.topic.TopicID, this.UserInfo))
                    {
                        parameters = new List<string> { Constants.TopicQuerystringKey + "=" + this.topic.TopicID.ToString(),
                            Constants.ReturnUrlQuerystringKey + "=" + HttpUtility.UrlEncode(this.Request.RawUrl)
                        };
                        actions.Add(
                            this.GetNextActionID(),
                            "Edit Topic",
                            ModuleActionType.ContentOptions,
                            "",
                            "",
                            this.EditUrl(null, null, Constants.EditTopic, parameters.ToArray()),
                            false,
                            SecurityAccessLevel.Edit,
                            true,
                            false
                        );
                    }

                    // Delete is built as an action event rather than a URL, so choosing it posts
                    // back to Topic_Delete, registered in Page_Init. The topic ID travels as the
                    // command argument.
                    if (Global.HasDeleteTopicAccess(this.ModuleId, this.topic.TopicID, this.UserInfo))
                    {
                        ModuleAction deleteAction = new ModuleAction(this.GetNextActionID());
                        deleteAction.Title = "Delete Topic";
                        deleteAction.CommandName = "DELETE";
                        deleteAction.CommandArgument = this.topic.TopicID.ToString();
                        deleteAction.Icon = "edit_delete.gif";
                        deleteAction.UseActionEvent = true;
                        deleteAction.Secure = SecurityAccessLevel.Edit;
                        actions.Add(deleteAction);
                    }
                }

                // On a topic page, the permission target comes from decoding the topic query key
                // again rather than from the resolved topic. Without a topic, only the return URL
                // is passed.
                if (Global.HasEditPermissionAccess(this.ModuleId, this.TopicID, this.UserInfo))
                {
                    if (this.topic == null)
                    {
                        parameters = new List<string> { Constants.ReturnUrlQuerystringKey + "=" + HttpUtility.UrlEncode(this.Request.RawUrl) };
                    }
                    else
                    {
                        parameters = new List<string> {
                            Constants.PermissionTopicQuerystringKey + "=" + Util.ParseOptimizedQueryValue(this.Request.QueryString[Constants.TopicQuerystringKey]),
                            Constants.ReturnUrlQuerystringKey + "=" + HttpUtility.UrlEncode(this.Request.RawUrl)
                        };
                    }

                    actions.Add(
                        this.GetNextActionID(),
                        "Edit Permissions",
                        ModuleActionType.ContentOptions,
                        "",
                        "view.gif",
                        this.EditUrl(null, null, Constants.PermissionTopic, parameters.ToArray()),
                        false,
                        SecurityAccessLevel.Edit,
                        true,
                        false
                    );
                }

                // Manage Topics is offered only to superusers and members of the portal
                // administrator role.
                if (this.UserInfo.IsSuperUser || this.UserInfo.IsInRole(this.PortalSettings.AdministratorRoleName))
                {
                    actions.Add(
                        this.GetNextActionID(),
                        "Manage Topics",
                        ModuleActionType.ContentOptions,
                        "",
                        "ZenvaRel/doc_org.png",
                        this.EditUrl(null, null, Constants.TrunkTopics),
                        false,
                        SecurityAccessLevel.Edit,
                        true,
                        false
                    );
                }

                if (this.topic != null)
                {
                    if (Global.HasEditTopicAccess(this.ModuleId, this.topic.TopicID, this.UserInfo))
                    {
                        parameters = new List<string> {
                            Constants.TopicQuerystringKey + "=" + this.topic.TopicID.ToString(),
                            Constants.ReturnUrlQuerystringKey + "=" + HttpUtility.UrlEncode(this.Request.RawUrl)
                        };
                        actions.Add(
                            this.GetNextActionID(),
                            "Add Comment",
                            ModuleActionType.ContentOptions,
                            "",
                            "ZenvaRel/comment.png",
                            this.EditUrl(null, null, Constants.AddComment, parameters.ToArray()),
                            false,
                            SecurityAccessLevel.Edit,
                            true,
                            false
                        );
                    }
                }

                return actions;
            }
        }

        /// <summary>
        /// Appends the comment tree depth-first: a null parent selects top-level comments, then
        /// each comment's row is followed by its replies at level + 1. For example, root A with
        /// reply B, then root C, gives rows A "Level1", B "Level2", C "Level1". Sibling order
        /// follows the input list.
        /// </summary>
        void RecursivelyAppendComment(Topic topic, List<Comment> comments, Comment parentComment, int level, DataTable commentsDataTable)
        {
            if (comments != null)
            {
                if (comments.Count() > 0)
                {
                    var topicComments = parentComment == null
                        ? comments.FindAll(cn => cn.ParentCommentID == null)
                        : comments.FindAll(cn => cn.ParentCommentID == parentComment.CommentID);

                    foreach (Comment comment in topicComments)
                    {
                        DataRow dr = commentsDataTable.NewRow();

                        if (comment.UserID != null)
                        {
                            // Registered commenters are looked up in the portal. A missing account
                            // shows "Deleted User" with no profile link, and anonymous comments
                            // use the names stored on the comment.
                            var commentedUser = UserController.GetUserById(PortalId, comment.UserID.Value);

                            if (commentedUser != null)
                            {
                                dr["UserLink"] = "/Profile/userid/" + commentedUser.UserID.ToString();
                                dr["CommentedBy"] = commentedUser.FirstName + ' ' + commentedUser.LastName;
                            }
                            else
                            {
                                dr["CommentedBy"] = "Deleted User";
                                dr["UserLink"] = "";
                            }
                        }
                        else
                        {
                            dr["CommentedBy"] = comment.FirstName + ' ' + comment.LastName;
                            dr["UserLink"] = "";
                        }

                        dr["CreateDate"] = comment.CreateDate;

                        // A comment can be edited by its author, by users with the module's
                        // EDIT_CONTENT permission, or by anyone who can edit the module.
                        if (comment.UserID == this.UserId || ModulePermissionController.HasModulePermission(this.ModuleConfiguration.ModulePermissions, "EDIT_CONTENT") || this.IsEditable)
                        {
                            List<string> urlParametersList = new List<string>();
                            urlParametersList.Add(Constants.CommentTopicQuerystringKey + "=" + comment.TopicID.ToString());
                            urlParametersList.Add(Constants.CommentQuerystringKey + "=" + comment.CommentID.ToString());
                            urlParametersList.Add(Constants.ReturnUrlQuerystringKey + "=" + HttpUtility.UrlEncode(this.Request.RawUrl));
                            string[] urlParameters = urlParametersList.ToArray();

                            dr["EditUrl"] = this.EditUrl(null, null, Constants.AddComment, urlParameters);
                            dr["Editable"] = true;
                        }
                        else
                        {
                            dr["Editable"] = false;
                        }
                        // The approve control is offered to administrators, superusers and module
                        // editors.
                        if (this.UserInfo.IsInRole(this.PortalSettings.AdministratorRoleName) || this.UserInfo.IsSuperUser || this.IsEditable)
                        {
                            dr["Approvable"] = true;
                        }
                        else
                        {
                            dr["Approvable"] = false;
                        }

                        // The reply link opens the add-comment control in a popup with this
                        // comment as the parent, so replies nest under it.
                        List<string> parametersList = new List<string>();
                        parametersList.Add(Constants.CommentTopicQuerystringKey + "=" + comment.TopicID.ToString());
                        parametersList.Add("popUp=true");
                        parametersList.Add(Constants.ParentCommentQuerystringKey + "=" + comment.CommentID.ToString());
                        parametersList.Add(Constants.ReturnUrlQuerystringKey + "=" + HttpUtility.UrlEncode(this.Request.RawUrl));
                        string[] parameters = parametersList.ToArray();
                        dr["AddCommentLink"] = this.EditUrl(null, null, Constants.AddComment, parameters);
                        // Replies are offered only when the topic's comments are not locked.
                        dr["AllowComment"] = !topic.LockComment;

                        dr["CommentID"] = comment.CommentID;
                        // A null message becomes empty. Otherwise the listed substrings are
                        // removed and every "<" is replaced with "&lt;". The regex then removes
                        // "javascript" followed by any whitespace and a colon, ignoring case.
                        var commentMessage = comment.Message == null
                            ? ""
                            : comment.Message
                            .Replace("<script>", "")
                            .Replace("<", "&lt;")
                            .Replace("javascript:", "")
                            .Replace("onabort", "")
                            .Replace("onactivate", "")
                            .Replace("onafterprint", "");

                        commentMessage = Regex.Replace(commentMessage, @"javascript\s*:", "", RegexOptions.IgnoreCase);

                        dr["Message"] = commentMessage;
                        // The level is stored as text such as "Level2" so the item template can
                        // bind it directly.
                        dr["Level"] = "Level" + level.ToString();
                        commentsDataTable.Rows.Add(dr);

                        RecursivelyAppendComment(topic, comments, comment, level + 1, commentsDataTable);
                    }
                }
            }
        }

        protected void TopicContentRepeater_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            // When comments are disabled for the module, no comment rows are built and the nested
            // repeaters stay empty.
            if (this.cfg.CommentActive)
            {
                RepeaterItem item = e.Item;
                // Header, footer and separator items carry no topic, so only data items are
                // processed.
                if (item.ItemType == ListItemType.Item || item.ItemType == ListItemType.AlternatingItem)
                {
                    // The topic ID is read back from the hidden field in the item template; it was
                    // written from the row's TopicID column.
                    var topicID = int.Parse(((HiddenField)item.FindControl("TopicIDHiddenField")).Value);

                    Topic topic = this.topicController.GetTopic(topicID);
                    Repeater commentRepeater = (Repeater)item.FindControl("DetailCommentsRepeater");

                    DataTable commentsDataTable = new DataTable();
                    commentsDataTable.Columns.Add("Message");
                    commentsDataTable.Columns.Add("CommentedBy");
                    commentsDataTable.Columns.Add("UserLink");
                    commentsDataTable.Columns.Add("CreateDate", typeof(System.DateTime));
                    commentsDataTable.Columns.Add("EditUrl");
                    commentsDataTable.Columns.Add("AddCommentLink");
                    commentsDataTable.Columns.Add("CommentID", typeof(Int32));
                    commentsDataTable.Columns.Add("Level");
                    commentsDataTable.Columns.Add("Editable", typeof(Boolean));
                    commentsDataTable.Columns.Add("Approvable", typeof(Boolean));
                    commentsDataTable.Columns.Add("AllowComment", typeof(Boolean));

                    // Only approved comments for this topic are taken from the module's cached,
                    // sorted list, and the thread is built from level 1.
                    var comments = this.commentController.GetCachedSortedComments(this.ModuleId).Where(c => c.TopicID == topicID && c.Approved).ToList();

                    RecursivelyAppendComment(topic, comments, null, 1, commentsDataTable);

                    commentRepeater.DataSource = commentsDataTable;
                    commentRepeater.DataBind();
                }
            }
        }

        protected void DeleteCommentLinkButton_Click(object sender, EventArgs e)
        {
            try
            {
                CommentController commentController = new CommentController();

                // The link's command argument carries the comment ID. A parse failure or a missing
                // comment ends in the catch, which shows the error in red.
                Comment comment = commentController.GetComment(int.Parse(((LinkButton)sender).CommandArgument));
                commentController.Delete(comment);

                // Redirects to the same raw URL so the page reloads without the deleted comment;
                // false lets the request finish normally.
                this.Response.Redirect(Request.RawUrl, false);
            }
            catch (Exception exc)
            {
                this.MessagePlaceHolder.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl(null, exc.Message, DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
                DotNetNuke.Services.Exceptions.Exceptions.ProcessModuleLoadException(exc.Message, this, exc);
            }
        }

        protected void TopicViewLinkButton_Click(object sender, EventArgs e)
        {
            List<string> urlParametersList = new List<string>();
            foreach (string queryStringKey in this.Request.QueryString.AllKeys)
            {
                // Copies every query parameter except the topic key and view-mode key, both
                // compared case-insensitively, and the tracking key, compared exactly. Null keys,
                // which appear for values without a name, are skipped.
                if (queryStringKey != null && queryStringKey.ToLower() != Constants.TopicQuerystringKey.ToLower() && queryStringKey.ToLower() != Constants.ViewModeQuerystringKey.ToLower() && queryStringKey != Constants.TrackingTopicQuerystringKey)
                {
                    urlParametersList.Add(System.Web.HttpUtility.UrlEncode(queryStringKey) + "=" + System.Web.HttpUtility.UrlEncode(this.Request.QueryString[queryStringKey]));
                }
            }
            urlParametersList.Add(Constants.ViewModeQuerystringKey + "=" + Constants.TopicViewModeQuerystringValue);
            // Switches to topic mode by redirecting with the new view-mode value. This Redirect
            // overload ends the current response.
            this.Response.Redirect(DotNetNuke.Common.Globals.NavigateURL("", urlParametersList.ToArray()));
        }

        protected void SectionViewLinkButton_Click(object sender, EventArgs e)
        {

            List<string> urlParametersList = new List<string>();
            foreach (string queryStringKey in this.Request.QueryString.AllKeys)
            {
                // Uses the same parameter filtering as TopicViewLinkButton_Click, so both toggles
                // keep the same surviving query parameters.
                if (queryStringKey != null && queryStringKey.ToLower() != Constants.TopicQuerystringKey.ToLower() && queryStringKey.ToLower() != Constants.ViewModeQuerystringKey.ToLower() && queryStringKey != Constants.TrackingTopicQuerystringKey)
                {
                    urlParametersList.Add(System.Web.HttpUtility.UrlEncode(queryStringKey) + "=" + System.Web.HttpUtility.UrlEncode(this.Request.QueryString[queryStringKey]));
                }
            }
            urlParametersList.Add(Constants.ViewModeQuerystringKey + "=" + Constants.SectionViewModeQuerystringValue);
            // Redirects with the section view-mode value, so Page_Load renders the topic together
            // with its active descendants.
            this.Response.Redirect(DotNetNuke.Common.Globals.NavigateURL("", urlParametersList.ToArray()));
        }
    }
}
