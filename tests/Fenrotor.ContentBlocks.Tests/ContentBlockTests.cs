/*
 * Exercises the block module's screens and controller outside a web host. A static constructor
 * registers the portal, module and admin user once, and each test gets its own database file. The
 * helpers build a screen control, inject through reflection the fields its markup would create,
 * attach it to a page that holds the request, and invoke its private event handlers. Save,
 * SaveSettings and View chain these steps the way an editor would use the pages. Tests cover token
 * replacement, version history and restore, search indexing, export and import, file deletion by
 * permission, and the upgrade text.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Web;
using System.Web.Hosting;
using System.Web.UI;
using System.Web.UI.WebControls;
using DotNetNuke.Data;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Modules.Definitions;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.StandIn;
using Fenrotor.Business.Fenrotor.DrameLor;
using Fenrotor.Dnn.DrameLor;
using Xunit;

namespace Fenrotor.ContentBlocks.Tests
{
    /// <summary>
    /// The block module (Fenrotor.Dnn.DrameLor) on the DNN stand-in as the host places it (portal 0, the module 4 on
    /// tab 5), its table made by its own script in a fresh SQLite file. No licence file exists.
    /// </summary>
    public class ContentBlockTests : IDisposable
    {
        /// <summary>
        /// One number serves as the desktop module, definition, module and tab module ID.
        /// </summary>
        private const int ModuleId = 4;
        private static readonly UserInfo Admin;
        private readonly string folder = Path.Combine(Path.GetTempPath(), "fenrotor-blocks-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Runs once per test class. The lock guards the shared Site lists, and the admin user is
        /// created once and kept in Admin.
        /// </summary>
        static ContentBlockTests()
        {
            lock (Site.SyncRoot)
            {
                Site.Portals.Add(new PortalInfo { PortalID = 0, PortalName = "Site" });
                Site.DesktopModules.Add(new DesktopModuleInfo { DesktopModuleID = ModuleId, ModuleName = "Fenrotor.Dnn.DrameLor", FolderName = "DrameLor" });
                Site.ModuleDefinitions.Add(new ModuleDefinitionInfo { ModuleDefID = ModuleId, DesktopModuleID = ModuleId, DefinitionName = "DrameLor" });
                Site.Modules.Add(new ModuleInfo { ModuleID = ModuleId, TabModuleID = ModuleId, TabID = 5, PortalID = 0, ModuleDefID = ModuleId, ModuleTitle = "Block" });
            }
            var user = new UserInfo { PortalID = 0, Username = "admin", DisplayName = "Administrator", Email = "admin@example.com" };
            user.Membership.Password = "Admin-1234";
            UserController.CreateUser(ref user);
            Admin = user;
        }

        public ContentBlockTests()
        {
            Directory.CreateDirectory(folder);
            AppDomain.CurrentDomain.SetData("DataDirectory", folder);
            // The test stops if the module's script returns any text.
            Assert.Equal("", DataProvider.Instance().ExecuteScript(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DrameLor.sql"))));
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// A request of the signed-in admin to the block's page, given to the page only: outside a hosted
        /// application Mono reads the connection string only without a current request.
        /// </summary>
        private static HttpContext SignedInRequest(string query = "")
        {
            // When query is given it starts with "&", so "&ctl=Settings" makes
            // "tabid=5&ctl=Settings".
            var context = new HttpContext(new SimpleWorkerRequest("/", AppDomain.CurrentDomain.BaseDirectory, "Default.aspx", "tabid=5" + query, new StringWriter()));
            // A forms-authenticated admin with no roles.
            context.User = new GenericPrincipal(new GenericIdentity("admin", "Forms"), new string[0]);
            return context;
        }

        private static T Screen<T>(HttpContext context, params Control[] fields) where T : PortalModuleBase, new()
        {
            var screen = new T { ModuleConfiguration = Site.GetModule(ModuleId) };
            foreach (var field in fields)
            {
                // Each control's ID must equal the name of a private field of T. Otherwise
                // GetField returns null and SetValue throws.
                typeof(T).GetField(field.ID, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(screen, field);
                screen.Controls.Add(field);
            }
            HttpContext.Current = null;
            var page = new Page();
            // Page's private SetContext hands the page the request without making that request
            // current.
            typeof(Page).GetMethod("SetContext", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(page, new object[] { context });
            page.Controls.Add(screen);
            return screen;
        }

        private static void Call(Control screen, string handler)
        {
            // Handlers are called as an event would call them: the screen as sender and
            // EventArgs.Empty.
            screen.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(screen, new object[] { screen, EventArgs.Empty });
        }

        /// <summary>
        /// The editor opened on the block's content and saved with the given HTML, or with the HTML of
        /// the version picked in the drop-down. Its page load (scripts, licence panel) needs the host; the
        /// test loads the content as it does.
        /// </summary>
        private static void Save(string html, int? pickVersion = null)
        {
            var content = new ContentController().GetContentByModule(ModuleId);
            // On the first save there is no content yet, so no ContentID goes into the query.
            var editor = Screen<EditorView>(SignedInRequest(content == null ? "" : "&ContentID=" + content.ContentID),
                new HiddenField { ID = "HtmlHiddenField", Value = html }, new DropDownList { ID = "VersionDropDownList" },
                new LinkButton { ID = "SaveLinkButton" }, new LinkButton { ID = "CancelLinkButton" });
            // The private content field is set the way the skipped page load would have set it.
            typeof(EditorView).GetField("content", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(editor, content);
            if (pickVersion != null)
            {
                var list = (DropDownList)editor.FindControl("VersionDropDownList");
                // The single item carries the version's ID. The selection handler then loads that
                // version's HTML, which the save stores in place of html.
                list.Items.Add(new ListItem("", pickVersion.ToString()));
                list.SelectedValue = pickVersion.ToString();
                Call(editor, "VersionDropDownList_SelectedIndexChanged");
            }
            Call(editor, "SaveLinkButton_Click");
        }

        private static void SaveSettings(bool tokenReplace, int versionMax)
        {
            var settings = Screen<BlockSettings>(SignedInRequest("&ctl=Settings"), new CheckBox { ID = "TokenReplaceCheckBox", Checked = tokenReplace }, new TextBox { ID = "VersionMaxTextBox", Text = versionMax.ToString() });
            // UpdateSettings reads the check box and text box injected above.
            settings.UpdateSettings();
        }

        private static string View()
        {
            var context = SignedInRequest();
            var view = Screen<BlockView>(context);
            // Page_Init loads the block before Content is read.
            Call(view, "Page_Init");
            // The view's user is the request's.
            HttpContext.Current = context;
            // The finally clears the current request so later screens start without one.
            try { return view.Content; }
            finally { HttpContext.Current = null; }
        }

        [Fact]
        public void SavedHtmlIsShownWithTokensReplacedWhenTheSettingIsOn()
        {
            SaveSettings(false, 10);
            Save("<p>Hello [user:DisplayName]</p>");
            // With replacement off, the token is shown exactly as saved.
            Assert.Equal("<p>Hello [user:DisplayName]</p>", View());

            SaveSettings(true, 10);
            // With replacement on, the token takes the admin's DisplayName.
            Assert.Equal("<p>Hello Administrator</p>", View());
        }

        [Fact]
        public void EarlierHtmlIsKeptAsVersionsUpToVersionMaxAndCanBeRestored()
        {
            // With VersionMax 2 and four saves, "four" stays current and "three" and "two" are
            // kept as versions, newest first; "one" is dropped.
            SaveSettings(false, 2);
            Save("<p>one</p>");
            Save("<p>two</p>");
            Save("<p>three</p>");
            Save("<p>four</p>");

            var controller = new ContentController();
            var versions = controller.GetVersionsByModule(ModuleId).ToList();
            Assert.Equal(new[] { "<p>three</p>", "<p>two</p>" }, versions.Select(v => controller.GetContent(v.ContentID).Html));

            // Restoring the oldest kept version makes "two" current, and the replaced "four"
            // becomes the newest version.
            Save(null, versions.Last().ContentID);
            Assert.Equal("<p>two</p>", View());
            Assert.Equal("<p>four</p>", controller.GetContent(controller.GetVersionsByModule(ModuleId).First().ContentID).Html);
        }

        [Fact]
        public void SearchIndexingReturnsTheBlocksText()
        {
            Save("<h1>Opening hours</h1><p>Monday &amp; Friday</p>");

            // Only blocks changed within the last day are returned, and Single requires exactly
            // one.
            var document = new DrameLorController().GetModifiedSearchDocuments(Site.GetModule(ModuleId), DateTime.UtcNow.AddDays(-1)).Single();

            // Markup is stripped, the entity is decoded, and the heading and paragraph are joined
            // with a space.
            Assert.Equal("Opening hours Monday & Friday", document.Body);
            Assert.Equal(ModuleId.ToString(), document.UniqueKey);
            Assert.Equal("Block", document.Title);
        }

        [Fact]
        public void ExportThenImportRoundTripsTheContent()
        {
            Save("<p>exported &lt;text&gt;</p>");
            var controller = new DrameLorController();
            string xml = controller.ExportModule(ModuleId);

            // Importing into the next module number creates new, published content there.
            // Importing back into module 4 then replaces "changed" with the exported HTML.
            controller.ImportModule(ModuleId + 1, xml, "01.00.00", Admin.UserID);
            Save("<p>changed</p>");
            controller.ImportModule(ModuleId, xml, "01.00.00", Admin.UserID);

            var contents = new ContentController();
            Assert.Equal("<p>exported &lt;text&gt;</p>", contents.GetContentByModule(ModuleId + 1).Html);
            Assert.True(contents.GetContentByModule(ModuleId + 1).Published);
            Assert.Equal("<p>exported &lt;text&gt;</p>", contents.GetContentByModule(ModuleId).Html);
        }

        [Fact]
        public void AFileIsDeletedByAHostButNotByAnEditorWithoutWriteOnItsFolder()
        {
            foreach (var name in new[] { "editor", "host" })
            {
                // Users outlive a test instance, so existing ones are not created again.
                if (UserController.GetUserByName(0, name) != null) continue;
                var user = new UserInfo { PortalID = 0, Username = name, DisplayName = name, Email = name + "@example.com", IsSuperUser = name == "host" };
                user.Membership.Password = "Secret-1234";
                UserController.CreateUser(ref user);
            }
            // A unique folder per run. The file is empty because only its deletion matters.
            string folderName = "blocks-" + Guid.NewGuid().ToString("N");
            var folderInfo = DotNetNuke.Services.FileSystem.FolderManager.Instance.AddFolder(0, folderName);
            string file = Path.Combine(folderInfo.PhysicalPath, "a.png");
            File.WriteAllText(file, "");
            try
            {
                foreach (var name in new[] { "editor", "host" })
                {
                    var context = SignedInRequest();
                    // The request's user is replaced with the user being tested.
                    context.User = new GenericPrincipal(new GenericIdentity(name, "Forms"), new string[0]);
                    HttpContext.Current = context;
                    new Fenrotor.Dnn.DrameLor.Services.FileController().DeleteFile(new Fenrotor.Dnn.DrameLor.Data.MediaFileData { Folder = folderName + "/", Name = "a.png" });
                    HttpContext.Current = null;
                    // The editor goes first: the file must still exist after the editor's attempt
                    // and be gone after the host's. Reversing the order would leave nothing for
                    // the editor to refuse to delete.
                    Assert.Equal(name == "editor", File.Exists(file));
                }
            }
            finally
            {
                HttpContext.Current = null;
                // Removes the folder even when an assertion fails.
                Directory.Delete(folderInfo.PhysicalPath, true);
            }
        }

        [Fact]
        public void UpgradeModuleReportsTheVersion()
        {
            Assert.Equal("Upgraded to version 01.00.00.<br/>", new DrameLorController().UpgradeModule("01.00.00"));
        }
    }
}
