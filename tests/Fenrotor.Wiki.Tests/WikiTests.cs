/*
 * Drives the wiki module's screens and controllers end to end, in process, against the site store
 * and a database file that is private to each test. The static constructor registers the site, its
 * roles, the module definition and a superuser once per process. Each test instance then runs the
 * module's SQL script into its own folder and adds a fresh page and module under a new id, so
 * topics never leak between tests. The helpers fake a request for that page, build a screen whose
 * control fields are filled by reflection, and invoke its non-public handlers directly, as a
 * postback would. Request must run before Screen, because Screen binds to HttpContext.Current.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DotNetNuke.Data;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Modules.Definitions;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Entities.Urls;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security.Roles;
using DotNetNuke.StandIn;
using Fenrotor.Business.Fenrotor.ZenvaRel;
using Fenrotor.Data.Dnn;
using Fenrotor.Dnn.ZenvaRel;
using Fenrotor.Dnn.ZenvaRel.Providers.UrlProviders.AdvancedUrlProvider;
using Xunit;

namespace Fenrotor.Wiki.Tests
{
    /// <summary>
    /// The wiki (Fenrotor.Business.Fenrotor.ZenvaRel, Fenrotor.Dnn.ZenvaRel) on the DNN stand-in's site store and the SQL Server stand-in, in a fresh SQLite
    /// file created by the module's script. Each test puts its own wiki module on its own page; the
    /// signed-in user is a superuser. No licence file exists, so every run is unlicensed.
    /// </summary>
    public class WikiTests : IDisposable
    {
        private static readonly UserInfo Root;
        /// <summary>
        /// The GUID in "N" format has no dashes, so each instance gets a distinct folder name. The
        /// folder becomes DataDirectory in the constructor and is deleted recursively in Dispose.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "fenrotor-wiki-" + Guid.NewGuid().ToString("N"));
        private readonly ModuleInfo module;
        /// <summary>
        /// Reads back what the screens saved, so assertions check stored data rather than control
        /// state.
        /// </summary>
        private readonly TopicController topics = new TopicController();

        /// <summary>
        /// Runs once per AppDomain, before the first test instance exists. What it adds to the
        /// shared Site lists stays for every later test, which is why per-test rows take fresh ids
        /// from Site.NextId instead.
        /// </summary>
        static WikiTests()
        {
            // The application ASP.NET would give: its folder (the test's output, holding web.config) at "/".
            AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            // Site's lists are shared with all other code in the process, so every change to them
            // is made while holding SyncRoot.
            lock (Site.SyncRoot)
            {
                Site.Portals.Add(new PortalInfo { PortalID = 0, PortalName = "Site", AdministratorRoleId = 0, AdministratorRoleName = "Administrators" });
                Site.PortalAliases.Add(new PortalAliasInfo { PortalAliasID = 1, PortalID = 0, HTTPAlias = "127.0.0.1", IsPrimary = true });
                Site.Roles.Add(new RoleInfo { RoleID = 0, PortalID = 0, RoleName = "Administrators" });
                // The topic permission test selects this role by its value "7".
                Site.Roles.Add(new RoleInfo { RoleID = 7, PortalID = 0, RoleName = "Editors" });
                // The same id, 26, identifies both the desktop module and its definition. Each
                // test's ModuleInfo points at definition 26.
                Site.DesktopModules.Add(new DesktopModuleInfo { DesktopModuleID = 26, ModuleName = "ZenvaRel", FolderName = "ZenvaRel" });
                Site.ModuleDefinitions.Add(new ModuleDefinitionInfo { ModuleDefID = 26, DesktopModuleID = 26, DefinitionName = "ZenvaRel", FriendlyName = "ZenvaRel.Topics" });
            }
            var user = new UserInfo { PortalID = 0, Username = "root", DisplayName = "root", Email = "root@example.com", IsSuperUser = true };
            user.Membership.Password = "Secret-1234";
            // The user is created with the lock already released. The call takes the user by
            // reference, so Root holds the instance that the call returned.
            UserController.CreateUser(ref user);
            Root = user;
        }

        public WikiTests()
        {
            Directory.CreateDirectory(folder);
            // A connection string that uses the |DataDirectory| token then resolves into this
            // test's folder.
            AppDomain.CurrentDomain.SetData("DataDirectory", folder);
            // The assertion expects an empty result, so any text returned by the script run fails
            // construction and shows that text.
            Assert.Equal("", DataProvider.Instance().ExecuteScript(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ZenvaRel.sql"))));
            // One id serves as the module, tab-module and tab id, so a page and its module never
            // clash with those of another test.
            int id = Site.NextId();
            module = new ModuleInfo { ModuleID = id, TabModuleID = id, TabID = id, PortalID = 0, ModuleDefID = 26 };
            lock (Site.SyncRoot)
            {
                Site.Tabs.Add(new TabInfo { TabID = id, PortalID = 0, TabName = "Wiki" + id });
                Site.Modules.Add(module);
            }
            // Gives every test a current request, even tests that only call controllers.
            Request("");
        }

        public void Dispose()
        {
            // Cleared so no later test or thread sees this test's request. Dispose runs after each
            // test.
            HttpContext.Current = null;
            Directory.Delete(folder, true);
        }

        private void Request(string query)
        {
            // The query is appended after the tab id, so "ptid=3" on tab 5 becomes
            // "tabid=5&ptid=3". An empty query leaves a trailing "&". The third argument is the
            // query string the request actually parses.
            var context = new HttpContext(new HttpRequest("Default.aspx", "http://127.0.0.1/Default.aspx?tabid=" + module.TabID + "&" + query, "tabid=" + module.TabID + "&" + query), new HttpResponse(new StringWriter()));
            // A GenericIdentity with a non-empty name counts as authenticated, so requests run as
            // the signed-in root user.
            context.User = new GenericPrincipal(new GenericIdentity("root", "Forms"), new string[0]);
            HttpContext.Current = context;
            // Fixes number and date formatting for anything the screens parse or print.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
        }

        /// <summary>The screen as the host loads it: every control field the code declares, on a page of the current request.</summary>
        private T Screen<T>() where T : PortalModuleBase, new()
        {
            // ModuleConfiguration is set first, so the module's ids are known before child
            // controls are added.
            var screen = new T { ModuleConfiguration = module };
            Fill(screen);
            var context = HttpContext.Current;
            HttpContext.Current = null;
            var page = new Page { AppRelativeVirtualPath = "~/Default.aspx" };
            screen.AppRelativeVirtualPath = "~/DesktopModules/ZenvaRel/" + typeof(T).Name + ".ascx";
            HttpContext.Current = context;
            // Page.SetContext is internal. Invoking it binds the page to the current request the
            // way the runtime would.
            typeof(Page).GetMethod("SetContext", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(page, new object[] { context });
            page.Controls.Add(screen);
            // Handlers that read Page.IsValid would throw if validation had not run, so it runs
            // once here with the page built.
            page.Validate();
            return screen;
        }

        private static void Fill(Control control)
        {
            // Walks from the concrete screen type up to, but excluding, PortalModuleBase.
            // DeclaredOnly makes each class contribute only its own fields, so none is visited
            // twice.
            for (var type = control.GetType(); type != typeof(PortalModuleBase); type = type.BaseType)
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (typeof(Control).IsAssignableFrom(field.FieldType) && field.GetValue(control) == null)
                    {
                        var child = (Control)Activator.CreateInstance(field.FieldType);
                        // The ID matches the field name, so lookups by control ID find the same
                        // instance that the field holds.
                        child.ID = field.Name;
                        // Nested module controls get their own fields filled too, recursively.
                        if (child is PortalModuleBase) Fill(child);
                        field.SetValue(control, child);
                        control.Controls.Add(child);
                    }
        }

        private static TControl Get<TControl>(Control screen, string field)
        {
            // GetField with NonPublic does not return private fields declared on a base class. The
            // field must therefore be declared on the screen's own type, and a wrong name ends in
            // an exception.
            return (TControl)screen.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(screen);
        }

        private static void Call(Control screen, string handler, EventArgs e = null)
        {
            // The handler gets the screen as sender and EventArgs.Empty by default. Anything it
            // throws reaches the caller wrapped in TargetInvocationException.
            screen.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(screen, new object[] { screen, e ?? EventArgs.Empty });
        }

        /// <summary>Saves the topic form of TopicControl as the user fills it in.</summary>
        private TopicControl SaveTopic(string query, string name, int? parentTopicID = null, string topicIDLabel = "")
        {
            // Request comes before Screen so the form sees this call's query, for example the
            // parent or topic id.
            Request(query);
            var screen = Screen<TopicControl>();
            var parent = Get<TopicDropDownListControl>(screen, "ParentTopicIDDropDownList");
            parent.ShowEmptyRoot = true;
            // Populate fills the list before a value is chosen, so the selection can match a
            // loaded item.
            parent.Populate(module.ModuleID);
            parent.SelectedValue = parentTopicID.HasValue ? parentTopicID.ToString() : "x";
            // An empty label saves a new topic. The versions test passes an existing id here to
            // edit that topic.
            Get<Label>(screen, "TopicIDLabel").Text = topicIDLabel;
            Get<TextBox>(screen, "NameTextBox").Text = name;
            // For example, "Getting Started" becomes "getting-started".
            Get<TextBox>(screen, "UrlNameTextBox").Text = name.ToLower().Replace(' ', '-');
            Get<TextBox>(screen, "DisplayOrderTextBox").Text = "0";
            Get<CheckBox>(screen, "PublishedCheckBox").Checked = true;
            Get<CheckBox>(screen, "EnabledCheckBox").Checked = true;
            Get<DotNetNuke.UI.UserControls.TextEditor>(screen, "TopicContentTextEditor").RichText.Text = "<p>About " + name + "</p>";
            Call(screen, "SaveLinkButton_Click");
            // Any module message shown after the click means the save was refused. Projecting the
            // messages to their text puts the reason into the failure output.
            Assert.Empty(Get<PlaceHolder>(screen, "MessagePlaceHolder").Controls.Cast<DotNetNuke.UI.Skins.Controls.ModuleMessage>().Select(m => m.Text));
            return screen;
        }

        private Topic Topic(string name)
        {
            // Single throws when zero or several active topics match, so topic names within a test
            // must be unique.
            return topics.GetActiveTopicsByModule(module.ModuleID).Single(t => ContentLocale.GetValue(t.Name) == name);
        }

        [Fact]
        public void TopicsAndSubTopicsAreAddedThroughTheTopicForm()
        {
            SaveTopic("", "Getting Started");
            var parent = Topic("Getting Started");
            SaveTopic("ptid=" + parent.TopicID, "Install", parent.TopicID);

            Assert.Equal(new[] { "Install" }, topics.GetChildActiveTopics(parent.TopicID, true).Select(t => ContentLocale.GetValue(t.Name)).ToArray());
            Assert.Equal("<p>About Install</p>", ContentLocale.GetValue(Topic("Install").TopicContent));
            // One index entry per active topic: the root topic and its child.
            Assert.Equal(2, topics.GetCachedSortedActiveTopicIndices(module.ModuleID).Count);
        }

        [Fact]
        public void ATopicUpdatedWhileTheCachedIndexIsReadLeavesTheReadUndisturbed()
        {
            SaveTopic("", "One");
            SaveTopic("", "Two");
            var one = Topic("One");

            // If the enumerated index were the same list that Update rebuilds, the foreach would
            // fail midway. Both entries must be read.
            var read = new List<int>();
            foreach (var index in topics.GetCachedTopicIndices(module.ModuleID))
            {
                read.Add(index.TopicID);
                topics.Update(one);
            }

            Assert.Equal(2, read.Count);
        }

        [Fact]
        public void EditingATopicKeepsTheFormerTextAsAVersion()
        {
            var configurations = new ConfigurationController();
            var configuration = configurations.GetConfigurationByModule(module.ModuleID);
            // Versioning is switched on before the first save, so the later edit has a former text
            // to keep.
            configuration.TopicVersionActive = true;
            configurations.Update(configuration);
            SaveTopic("", "Draft");
            var topic = Topic("Draft");

            // The topic id goes both in the query and in the label, the way an edit of an existing
            // topic arrives.
            SaveTopic(Constants.TopicQuerystringKey + "=" + topic.TopicID, "Final", null, topic.TopicID.ToString());

            Assert.Equal("Final", ContentLocale.GetValue(topics.GetTopic(topic.TopicID).Name));
            var version = new TopicVersionController().GetTopicVersions(topic.TopicID).Single();
            Assert.Equal("Draft", ContentLocale.GetValue(version.Name));
        }

        [Fact]
        public void DroppingATopicInsideAnotherMakesItASubTopicInTheIndex()
        {
            SaveTopic("", "Alpha");
            SaveTopic("", "Beta");
            var alpha = Topic("Alpha");
            var beta = Topic("Beta");

            Request("");
            var index = Screen<WikiIndexView>();
            // Page_Init builds the tree. Two root nodes confirm both topics start at the top
            // level.
            Call(index, "Page_Init");
            Assert.Equal(2, index.TreeRoot.Nodes.Count);
            // These hidden fields carry what a client-side drag and drop would post: source,
            // target and position.
            Get<HiddenField>(index, "IndexSourceIDHiddenField").Value = beta.TopicID.ToString();
            Get<HiddenField>(index, "IndexDestinationIDHiddenField").Value = alpha.TopicID.ToString();
            Get<HiddenField>(index, "IndexDropPositionHiddenField").Value = "inside";
            Call(index, "IndexDroppedLinkButton_Click");

            Assert.Equal(alpha.TopicID, topics.GetTopic(beta.TopicID).ParentTopicID);
            // The tree is rebuilt in the same handler, so the index shows Beta nested under Alpha
            // without a new request.
            Assert.Equal(new[] { beta.TopicID.ToString() }, index.TreeRoot.Nodes.Single().Nodes.Select(n => n.Value).ToArray());
        }

        [Fact]
        public void CopyingATopicCopiesItsSubTopicsUnderTheCopy()
        {
            SaveTopic("", "Guide");
            var guide = Topic("Guide");
            SaveTopic("ptid=" + guide.TopicID, "Chapter", guide.TopicID);

            // The copy screen takes the topic to copy from the "TopicID" query key.
            Request("TopicID=" + guide.TopicID);
            var screen = Screen<CopyTopicControl>();
            Call(screen, "Page_Load");
            Get<CheckBox>(screen, "UpdateTokensCheckBox").Checked = false;
            Call(screen, "SaveLinkButton_Click");

            // The copy is recognised as the only other root topic. Its name may carry an added
            // suffix, hence StartsWith.
            var copy = topics.GetActiveTopicsByModule(module.ModuleID).Single(t => t.TopicID != guide.TopicID && t.ParentTopicID == null);
            Assert.StartsWith("Guide", ContentLocale.GetValue(copy.Name));
            var copiedChapter = topics.GetChildActiveTopics(copy.TopicID, false).Single();
            Assert.StartsWith("Chapter_Copy", ContentLocale.GetValue(copiedChapter.Name));
            Assert.Equal("<p>About Chapter</p>", ContentLocale.GetValue(copiedChapter.TopicContent));
        }

        [Fact]
        public void ADeletedTopicAndItsSubTopicsAreRecoveredFromTheRecycleBin()
        {
            SaveTopic("", "Old");
            var old = Topic("Old");
            SaveTopic("ptid=" + old.TopicID, "Older", old.TopicID);
            var older = Topic("Older");

            Request(Constants.TopicQuerystringKey + "=" + old.TopicID);
            var form = Screen<TopicControl>();
            Get<Label>(form, "TopicIDLabel").Text = old.TopicID.ToString();
            // Deleting the parent also takes its child out of the active topics, as the next
            // assertion shows.
            Call(form, "DeleteLinkButton_Click");
            Assert.Empty(topics.GetActiveTopicsByModule(module.ModuleID));

            Request("");
            var bin = Screen<RecycleBinControl>();
            Call(bin, "Page_Load");
            var list = Get<ListBox>(bin, "TopicListBox");
            // The bin lists both deleted topics.
            Assert.Equal(2, list.Items.Count);
            // Only the parent is selected, yet both come back, so recovery brings the children
            // along.
            list.Items.FindByValue(old.TopicID.ToString()).Selected = true;
            Call(bin, "RecoverLinkButton_Click");

            Assert.Equal(new[] { old.TopicID, older.TopicID }, topics.GetActiveTopicsByModule(module.ModuleID).Select(t => t.TopicID).OrderBy(i => i).ToArray());
        }

        [Fact]
        public void ARecycleBinPostBackOfAVisitorWhoIsNoAdministratorIsRefused()
        {
            Request("");
            // An identity with an empty name is anonymous and has no roles.
            HttpContext.Current.User = new GenericPrincipal(new GenericIdentity(""), new string[0]);
            var bin = Screen<RecycleBinControl>();
            // Page's private isPostBack field is set so Page_Load takes its postback path without
            // a posted form.
            typeof(Page).GetField("isPostBack", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(bin.Page, true);
            // The refusal surfaces wrapped by reflection. Its inner exception carries the message.
            var refused = Assert.Throws<TargetInvocationException>(() => Call(bin, "Page_Load"));
            Assert.Equal("AccessDenied", refused.InnerException.Message);
        }

        [Fact]
        public void ARoleIsGivenViewRightsOnATopicAndTheFlagCyclesThroughDenyAndInherit()
        {
            SaveTopic("", "Secret");
            var secret = Topic("Secret");

            Request("topicId=" + secret.TopicID);
            var screen = Screen<TopicPermissionControl>();
            Call(screen, "Page_Load");
            // Role 7 is Editors, registered in the static constructor.
            Get<DropDownList>(screen, "RoleDropDownList").SelectedValue = "7";
            Call(screen, "AddRoleUserLinkButton_Click");

            var controller = new TopicPermissionController();
            // Adding the role creates exactly one permission row, with view rights granted.
            var row = controller.GetTopicPermissionsByTopic(secret.TopicID, module.ModuleID).Single();
            Assert.Equal(7, row.RoleID);
            Assert.True(row.ViewTopic);

            var button = new Button();
            // The button stands in as the grid's command source, so the handler's new label can be
            // read from it. The flag cycles from true to false (shown as "!") and then to null for
            // inherit.
            Call(screen, "TopicPermissionGridView_RowCommand", new GridViewCommandEventArgs(button, new CommandEventArgs("ViewTopicToggle", row.TopicPermissionID.ToString())));
            Assert.False(controller.GetTopicPermission(row.TopicPermissionID).ViewTopic);
            Assert.Equal("!", button.Text);
            Call(screen, "TopicPermissionGridView_RowCommand", new GridViewCommandEventArgs(button, new CommandEventArgs("ViewTopicToggle", row.TopicPermissionID.ToString())));
            Assert.Null(controller.GetTopicPermission(row.TopicPermissionID).ViewTopic);
        }

        [Fact]
        public void APublishedTopicIsIndexedForSearchWithItsIdAndLink()
        {
            SaveTopic("", "Search Me");
            var topic = Topic("Search Me");

            // A start one day back makes sure the topic just saved falls inside the modified
            // window.
            var documents = new ZenvaRelController().GetModifiedSearchDocuments(module, DateTime.UtcNow.AddDays(-1));

            var document = Assert.Single(documents);
            Assert.Equal("Search Me", document.Title);
            Assert.Equal(topic.TopicID, document.NumericKeys[Constants.NumericKey]);
            // The link carries the URL name followed by the topic id, e.g. "search-me-12".
            Assert.Contains("search-me-" + topic.TopicID, document.Url);
        }

        [Fact]
        public void TheUrlProviderShortensTopicLinksAndResolvesTheNameBack()
        {
            SaveTopic("", "Release Notes");
            var topic = Topic("Release Notes");
            var provider = new AdvancedUrlProvider();
            var tab = Site.GetTab(module.TabID);
            var messages = new List<string>();
            string endingPageName = "Default.aspx";
            bool useDnnPagePath;

            // The provider drops the trailing "-id" from the topic path.
            var friendly = provider.ChangeFriendlyUrl(tab, "WikiTopic/release-notes-" + topic.TopicID, new FriendlyUrlOptions(), "en-US", ref endingPageName, out useDnnPagePath, ref messages);
            Assert.Equal("WikiTopic/release-notes", friendly);

            int status;
            string location;
            // The reverse lookup maps the bare name back to the full topic path, with status 200.
            var query = provider.TransformFriendlyUrlToQueryString(new[] { "release-notes" }, module.TabID, 0, new FriendlyUrlOptions(), "en-US", Site.PortalAliases[0], ref messages, out status, out location);
            Assert.Equal("WikiTopic/release-notes-" + topic.TopicID, query);
            Assert.Equal(200, status);

            // A language the site does not offer resolves as the site's own and gets no lookup of its own.
            Request("language=de-DE");
            // Here the culture argument is empty and the request asks for de-DE.
            query = provider.TransformFriendlyUrlToQueryString(new[] { "release-notes" }, module.TabID, 0, new FriendlyUrlOptions(), "", Site.PortalAliases[0], ref messages, out status, out location);
            Assert.Equal("WikiTopic/release-notes-" + topic.TopicID, query);
            // No cache entry is keyed to de-DE, so that language got no lookup of its own.
            Assert.Null(DotNetNuke.Common.Utilities.DataCache.GetCache("RWWTOPICDATA-0-" + module.TabID + "-de-DE"));
        }
    }
}
