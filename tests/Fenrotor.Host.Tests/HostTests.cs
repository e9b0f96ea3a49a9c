/*
 * Runs end-to-end tests against a live web host. A shared fixture finds the repository root,
 * starts the remote services server if needed, deletes the SQLite database and data folder, starts
 * the host with start.sh and signs in as admin, keeping the session in one cookie container. Tests
 * fetch a page, rebuild the post a browser would send with Form, override a few fields and post
 * back. They check the answer in the returned HTML or read the database directly through Scalar.
 * xUnit shares one fixture instance across the class, so rows and the login carry over between
 * tests, and tests count or take the newest row rather than assume an empty table.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Mono.Data.Sqlite;
using Xunit;

namespace Fenrotor.Host.Tests
{
    /// <summary>Starts the remote services stand-in (unless one is listening) and the host the README's way
    /// (host/start.sh) on a new database and signs in as the admin; stops both at the end.</summary>
    public class HostFixture : IDisposable
    {
        public readonly string HostDir;
        private readonly RemoteServices.Server remote;
        public readonly CookieContainer Cookies = new CookieContainer();
        /// <summary>
        /// Read once when the type is initialised: HOST_PORT if set, else 8080. The trailing slash
        /// lets a relative path such as OptimizerPage be appended directly.
        /// </summary>
        public static readonly string BaseUrl = "http://127.0.0.1:" + (Environment.GetEnvironmentVariable("HOST_PORT") ?? "8080") + "/";
        public const string OptimizerPage = "Default.aspx?tabid=2";

        public HostFixture()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "host", "start.sh"))) dir = Path.GetDirectoryName(dir);
            HostDir = Path.Combine(dir, "host");
            // Dispose checks this for null, so the fixture copes with having no server object of
            // its own.
            remote = RemoteServices.Server.StartUnlessRunning(Path.Combine(dir, "stubs", "RemoteServices", "make-ca.sh"));
            // Removing the database file and the Data folder makes every fixture start from a new
            // site. File.Delete does not throw when the file is already gone, and the embeddings
            // files the search test waits for live under Data.
            File.Delete(Path.Combine(HostDir, "App_Data", "site.db"));
            if (Directory.Exists(Path.Combine(HostDir, "Data"))) Directory.Delete(Path.Combine(HostDir, "Data"), true);
            // A nonzero exit from start.sh fails the fixture's constructor and with it every test
            // in the class.
            Assert.Equal(0, Run("start.sh"));
            SignIn();
        }

        public void SignIn()
        {
            var login = Get("Login.aspx");
            // Copying the login page's form keeps its hidden fields, so the post is a real
            // postback. Form skips submit inputs, so the clicked button is added by hand.
            var fields = Form(login);
            fields["Username"] = "admin";
            fields["Password"] = "Admin-1234";
            fields["SignIn"] = "Sign in";
            string home = Post("Login.aspx", fields);
            Assert.Contains("Sign out", home);
        }

        private int Run(string arguments)
        {
            // The script path and its arguments go to bash as one string, so Run("start.sh stop")
            // runs bash <HostDir>/start.sh stop. The wait has no timeout.
            var start = new ProcessStartInfo("bash", Path.Combine(HostDir, arguments)) { UseShellExecute = false };
            using (var process = Process.Start(start))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        /// <summary>Stops the host and starts it again on the same database.</summary>
        public void Restart()
        {
            // The exit code of stop is ignored; only the following start must succeed.
            Run("start.sh stop");
            Assert.Equal(0, Run("start.sh"));
        }

        public string Get(string path) { return Send(path, null); }

        public string Post(string path, Dictionary<string, string> fields)
        {
            // Encodes the fields as a form body; UrlEncode turns spaces into '+'. An empty
            // dictionary gives an empty body, which still makes a POST, since only null means GET.
            return Send(path, string.Join("&", fields.Select(f => HttpUtility.UrlEncode(f.Key) + "=" + HttpUtility.UrlEncode(f.Value))));
        }

        private string Send(string path, string body)
        {
            // A path of the site, or an absolute URL (the site's links are, as DNN's).
            var request = (HttpWebRequest)WebRequest.Create(path.StartsWith("http") ? path : BaseUrl + path);
            // One container for every request, so the admin's authentication cookie set by SignIn
            // is sent by all tests, including across restarts.
            request.CookieContainer = Cookies;
            request.UserAgent = "Mozilla/5.0";
            // Five minutes per request, in milliseconds.
            request.Timeout = 300000;
            if (body != null)
            {
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                using (var stream = request.GetRequestStream()) { var bytes = Encoding.UTF8.GetBytes(body); stream.Write(bytes, 0, bytes.Length); }
            }
            try
            {
                // HttpWebRequest follows redirects by default, so a post that redirects returns
                // the final page's HTML.
                using (var response = (HttpWebResponse)request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                    return reader.ReadToEnd();
            }
            catch (WebException ex) when (ex.Response != null)
            {
                // The site's error page (customErrors Off) names the exception and its stack.
                using (var reader = new StreamReader(ex.Response.GetResponseStream()))
                    throw new WebException(ex.Message + " " + path + "\n" + Regex.Replace(reader.ReadToEnd(), "<[^>]*>", ""), ex, ex.Status, null);
            }
        }

        /// <summary>The values a browser would post from the page's form: inputs, checked boxes, text areas, selected options.</summary>
        public static Dictionary<string, string> Form(string html)
        {
            var fields = new Dictionary<string, string>();
            // Only tags written as "<input " with a space match. Attribute values are found only
            // in double quotes.
            foreach (Match input in Regex.Matches(html, "<input [^>]*>"))
            {
                string name = Attribute(input.Value, "name"), type = Attribute(input.Value, "type");
                // Unnamed inputs and submit buttons are skipped (a test sets the button it clicks
                // itself), and so are unchecked boxes and radios. The checked test looks at the
                // whole tag text, so any attribute containing "checked" counts.
                if (name == null || type == "submit" || ((type == "checkbox" || type == "radio") && !input.Value.Contains("checked"))) continue;
                // A checked box without a value posts "on", as a browser does. A later input with
                // the same name overwrites an earlier one.
                fields[name] = Attribute(input.Value, "value") ?? (type == "checkbox" ? "on" : "");
            }
            // A browser drops the line break that follows the tag.
            foreach (Match area in Regex.Matches(html, "<textarea [^>]*>(?:\r?\n)?(.*?)</textarea>", RegexOptions.Singleline))
                if (Attribute(area.Value, "name") != null) fields[Attribute(area.Value, "name")] = HttpUtility.HtmlDecode(area.Groups[1].Value);
            // The lazy match ends at the first </select>, so nested markup is not expected.
            foreach (Match select in Regex.Matches(html, "<select [^>]*>(.*?)</select>", RegexOptions.Singleline))
            {
                // As a browser: the selected option, else the first; a list without options is not sent.
                var selected = Regex.Match(select.Groups[1].Value, "<option selected=\"selected\" value=\"([^\"]*)\"");
                var first = Regex.Match(select.Groups[1].Value, "<option[^>]* value=\"([^\"]*)\"");
                if (selected.Success || first.Success) fields[Attribute(select.Value, "name")] = HttpUtility.HtmlDecode((selected.Success ? selected : first).Groups[1].Value);
            }
            return fields;
        }

        private static string Attribute(string tag, string name)
        {
            // The attribute name goes into the pattern unescaped. Requiring whitespace before it
            // keeps "name" from matching inside "data-name". Example: for <input type="text"
            // name="a$b">, Attribute(tag, "name") gives "a$b".
            var match = Regex.Match(tag, "\\s" + name + "=\"([^\"]*)\"");
            return match.Success ? HttpUtility.HtmlDecode(match.Groups[1].Value) : null;
        }

        /// <summary>Saves the optimizer's settings form with view state kept in the database and the given duration.</summary>
        public string SaveDatabaseStorage(string page, int duration)
        {
            var fields = Form(page);
            // An unchecked box is absent from Form's result, so its full control name is taken
            // from the page's markup instead.
            fields[Regex.Match(page, "name=\"([^\"]*ViewStateActiveCheckBox)\"").Groups[1].Value] = "on";
            // These controls are already in the fields, so their names are found by suffix. First
            // throws if the page lacks them.
            fields[fields.Keys.First(k => k.EndsWith("ViewStateStorageTypeDropDownList"))] = "4";
            fields[fields.Keys.First(k => k.EndsWith("ViewStateStorageDurationTextBox"))] = duration.ToString();
            // The save link posts back through __doPostBack in its href, where the quotes are
            // HTML-encoded as &#39; or &quot;. Posting its control name as __EVENTTARGET makes
            // ASP.NET raise that link's click.
            fields["__EVENTTARGET"] = Regex.Match(page, "(?:&#39;|&quot;)([^&]*SaveLinkButton)(?:&#39;|&quot;)").Groups[1].Value;
            fields["__EVENTARGUMENT"] = "";
            return Post(OptimizerPage, fields);
        }

        public void Execute(string sql)
        {
            // Each call opens its own connection to the host's database file, reading and writing
            // beside the running site rather than through it.
            using (var connection = new SqliteConnection("Data Source=" + Path.Combine(HostDir, "App_Data", "site.db")))
            {
                connection.Open();
                using (var command = connection.CreateCommand()) { command.CommandText = sql; command.ExecuteNonQuery(); }
            }
        }

        public string Scalar(string sql)
        {
            using (var connection = new SqliteConnection("Data Source=" + Path.Combine(HostDir, "App_Data", "site.db")))
            {
                connection.Open();
                // Convert.ToString turns a NULL result (DBNull) or no row into an empty string. It
                // also serves to run an UPDATE, as the search test does.
                using (var command = connection.CreateCommand()) { command.CommandText = sql; return Convert.ToString(command.ExecuteScalar()); }
            }
        }

        public void Dispose()
        {
            Run("start.sh stop");
            if (remote != null) remote.Dispose();
        }
    }

    public partial class HostTests : IClassFixture<HostFixture>
    {
        private readonly HostFixture host;

        /// <summary>
        /// xUnit builds the fixture once per class and passes the same instance to every test's
        /// constructor.
        /// </summary>
        public HostTests(HostFixture host) { this.host = host; }

        [Fact]
        public void AdminSavesDatabaseStorageOnTheOptimizerPage()
        {
            // The fresh page supplies the current form values and view state that the save posts
            // back.
            host.SaveDatabaseStorage(host.Get(HostFixture.OptimizerPage), 25);

            // The three configuration values of portal 0 are joined into one string so a single
            // comparison checks them all; active is stored as 1.
            Assert.Equal("1|4|25", host.Scalar("SELECT ViewStateActive || '|' || ViewStateStorageType || '|' || ViewStateStorageDuration FROM SybeVik_Configuration WHERE PortalID = 0"));
        }

        [Fact]
        public void PostBackKeepsViewStateStoredInTheDatabase()
        {
            // The first save switches the page to database storage, so the page fetched next
            // carries a database key in its view state.
            host.SaveDatabaseStorage(host.Get(HostFixture.OptimizerPage), 20);
            string page = host.Get(HostFixture.OptimizerPage);
            string key = StateKey(page);

            // Posting back the page fetched after the first save sends that key back to the
            // server.
            string after = host.SaveDatabaseStorage(page, 30);

            // The page carries only the key of its state, kept in the database; the post back loads it
            // (the tab list, built on the first load only, is still there) and stores it again under the same key.
            Assert.Equal("1", host.Scalar("SELECT COUNT(*) FROM SybeVik_ViewState WHERE replace(lower(ViewStateGUID), '-', '') = '" + key + "'"));
            Assert.Equal(key, StateKey(after));
            Assert.Contains("Optimizer</label>", after);
            Assert.Equal("30", host.Scalar("SELECT ViewStateStorageDuration FROM SybeVik_Configuration WHERE PortalID = 0"));
        }

        [Fact]
        public void AdminEditsTheBlockAndTheViewShowsIt()
        {
            // The editor is opened from the block's action ("Edit Block"), as in DNN.
            Assert.Contains("<p>Block <b>text</b></p>", SaveBlock("<p>Block <b>text</b></p>"));
        }

        [Fact]
        public void BlockSettingsAreSavedByTheSettingsPagesUpdate()
        {
            const string page = "Default.aspx?tabid=5&ctl=Settings";
            // cmdUpdate is the settings page's update action. The fields are named directly by
            // their posted names.
            Submit(page, host.Get(page), f => { f["BlockSettings$TokenReplaceCheckBox"] = "on"; f["BlockSettings$VersionMaxTextBox"] = "5"; f["__EVENTTARGET"] = "cmdUpdate"; });

            string after = host.Get(page);
            // The box must now render as checked and the text box must carry 5, read back from a
            // fresh GET.
            Assert.Matches("<input id=\"BlockSettings_TokenReplaceCheckBox\" type=\"checkbox\" name=\"[^\"]*\" checked=\"checked\"", after);
            Assert.Contains("value=\"5\" name=\"BlockSettings$VersionMaxTextBox\"", after);
        }

        [Fact]
        public void ModuleSettingSurvivesAHostRestart()
        {
            const string page = "Default.aspx?tabid=5&ctl=Settings";
            Submit(page, host.Get(page), f => { f["BlockSettings$VersionMaxTextBox"] = "9"; f["__EVENTTARGET"] = "cmdUpdate"; });

            // Restart keeps the database, so the value shown afterwards must come from storage,
            // not from the running process.
            host.Restart();

            Assert.Contains("value=\"9\" name=\"BlockSettings$VersionMaxTextBox\"", host.Get(page));
        }

        [Fact]
        public void TaskSchedulerSettingsShowTheLicenceSet()
        {
            string page = host.Get("Default.aspx?tabid=6&ctl=Settings");

            Assert.Contains("TaskSchedulerSettings_LicenseSetControl_AddLinkButton", page);
        }

        [Fact]
        public void TaskHistoryLeadsBackToItsReturnAddress()
        {
            // The return address is URL-encoded in the query, and the Back link must carry it
            // decoded.
            string page = host.Get("Default.aspx?tabid=6&ctl=ScheduleView&returnurl=" + HttpUtility.UrlEncode("/Default.aspx?tabid=6"));

            Assert.Matches("href=\"/Default.aspx\\?tabid=6\"[^>]*>Back<", page);
        }

        [Fact]
        public void ImpersonatorRefusesAnUnknownUserId()
        {
            // Relies on no user having id 999 in the new database.
            string page = Submit("Default.aspx?tabid=3", host.Get("Default.aspx?tabid=3"), f =>
            {
                f["ImpersonatorView$SearchTypeDropDownList"] = "UserId";
                f["ImpersonatorView$QueryTextBox"] = "999";
                f["__EVENTTARGET"] = "ImpersonatorView$ImpersonateLinkButton";
            });

            Assert.Contains("User not found.", page);
        }

        private const string AddTopicPage = "Default.aspx?tabid=7&ctl=AddTopic&mid=6";

        /// <summary>Saves the wiki's topic form (under the parent topic when given; its URL name left empty when not urlName).</summary>
        private string AddTopic(string name, int? parent = null, bool urlName = true)
        {
            // A parent adds ptid to the address and is also chosen in the parent list below.
            string page = AddTopicPage + (parent.HasValue ? "&ptid=" + parent : "");
            return Submit(page, host.Get(page), f =>
            {
                f["TopicControl$NameTextBox"] = name;
                // The URL name is the lowercased name with spaces turned into hyphens, e.g.
                // "Release Notes" becomes "release-notes", which the friendly URL test requests.
                f["TopicControl$UrlNameTextBox"] = urlName ? name.ToLowerInvariant().Replace(' ', '-') : "";
                f["TopicControl$TopicContentTextEditor$Editor"] = "<p>About " + name + "</p>";
                if (parent.HasValue) f["TopicControl$ParentTopicIDDropDownList$TopicDropDownList"] = parent.ToString();
                f["__EVENTTARGET"] = "TopicControl$SaveLinkButton";
            });
        }

        private int ActiveTopics()
        {
            // Deleted topics keep their rows with a flag set, so only rows not flagged deleted
            // count toward the limit.
            return int.Parse(host.Scalar("SELECT COUNT(*) FROM ZenvaRel_Topic WHERE ModuleID = 6 AND Deleted = 0"));
        }

        [Fact]
        public void WikiTopicAddedIsShownByItsFriendlyUrl()
        {
            AddTopic("Release Notes");
            string id = host.Scalar("SELECT MAX(TopicID) FROM ZenvaRel_Topic");

            // The wiki's URL provider turns the topic's name after the page's path back into its id.
            string page = host.Get("Wiki/release-notes");

            Assert.Contains("<p>About Release Notes</p>", page);
            // Sign out, followed from the friendly page as a browser resolves its link, signs the user out.
            string signOut = new Uri(new Uri(HostFixture.BaseUrl + "Wiki/release-notes"), HttpUtility.HtmlDecode(Regex.Match(page, "href=\"([^\"]*)\">Sign out<").Groups[1].Value)).ToString();
            Assert.Contains(">Sign in</a>", host.Get(signOut));
            // The fixture's session is shared, so later tests need the admin signed in again.
            host.SignIn();
        }

        [Fact]
        public void WikiTopicSavedTwiceUnchangedKeepsItsContent()
        {
            AddTopic("Tide Tables");
            // MAX(TopicID) is the topic just added.
            string id = host.Scalar("SELECT MAX(TopicID) FROM ZenvaRel_Topic"), content = "SELECT TopicContent FROM ZenvaRel_Topic WHERE TopicID = " + id;
            string before = host.Scalar(content), edit = "Default.aspx?tabid=7&ctl=EditTopic&mid=6&WikiTopic=" + id;
            // Each save posts the edit form exactly as loaded, twice, and the stored content must
            // not change.
            for (int i = 0; i < 2; i++) Submit(edit, host.Get(edit), f => f["__EVENTTARGET"] = "TopicControl$SaveLinkButton");

            Assert.Equal(before, host.Scalar(content));
        }

        [Fact]
        public void DeleteTopicFromTheActionMenuDeletesTheTopic()
        {
            AddTopic("Old News");
            string id = host.Scalar("SELECT MAX(TopicID) FROM ZenvaRel_Topic"), view = "Default.aspx?tabid=7&WikiTopic=" + id;
            string page = host.Get(view);
            // Takes the Delete Topic menu item's postback target and numeric argument from its
            // HTML-encoded __doPostBack call.
            var action = Regex.Match(page, "__doPostBack\\(&#39;([^&]*)&#39;,&#39;(\\d+)&#39;\\)\">Delete Topic<");
            Assert.True(action.Success, "no Delete Topic action");

            Submit(view, page, f => { f["__EVENTTARGET"] = action.Groups[1].Value; f["__EVENTARGUMENT"] = action.Groups[2].Value; });

            // Deletion only flags the row, which stays in the table.
            Assert.Equal("1", host.Scalar("SELECT CAST(Deleted AS INTEGER) FROM ZenvaRel_Topic WHERE TopicID = " + id));
        }

        [Fact]
        public void WikiUserLookupAnswersThroughTheModulesRoute()
        {
            // Built by hand because the body is JSON, not a form. The ModuleId and TabId headers
            // name the module, and the shared cookies carry the admin login.
            var request = (HttpWebRequest)WebRequest.Create(HostFixture.BaseUrl + "DesktopModules/APIModules/API/User/Lookup");
            request.CookieContainer = host.Cookies;
            request.Method = "POST";
            request.ContentType = "application/json";
            request.Headers["ModuleId"] = "6";
            request.Headers["TabId"] = "7";
            using (var stream = request.GetRequestStream()) { var bytes = Encoding.UTF8.GetBytes("{\"Query\":\"Admin\"}"); stream.Write(bytes, 0, bytes.Length); }
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
                Assert.Contains("\"Username\":\"admin\"", reader.ReadToEnd());
        }

        [Fact]
        public void UnlicensedWikiRefusesTheEleventhTopic()
        {
            // Ten topics under one parent, removed together at the end.
            int parent = -1;
            // A parent is made only when fewer than ten topics are active. Otherwise the loop
            // below does not run and -1 is never passed.
            if (ActiveTopics() < 10)
            {
                AddTopic("Limit");
                parent = int.Parse(host.Scalar("SELECT MAX(TopicID) FROM ZenvaRel_Topic"));
            }
            // Counts from the database on each pass. With three active topics, "Limit" makes four
            // and "Limit 0" to "Limit 5" bring it to ten.
            for (int i = 0; ActiveTopics() < 10; i++) AddTopic("Limit " + i, parent);

            string form = host.Get(AddTopicPage);
            Assert.Contains("Maximum topics reached", form);
            // A disabled link renders without an href, so it cannot post back from a browser.
            Assert.Contains("<a id=\"TopicControl_SaveLinkButton\" class=\"aspNetDisabled\">", form);
            // Posting the disabled button anyway saves nothing (the page refuses the event).
            try { AddTopic("Eleventh"); } catch (WebException) { }
            Assert.Equal(10, ActiveTopics());

            // Cleanup runs only when this test made the parent; deleting it removes the ten topics
            // together.
            if (parent < 0) return;
            string edit = "Default.aspx?tabid=7&ctl=EditTopic&mid=6&WikiTopic=" + parent;
            Submit(edit, host.Get(edit), f => f["__EVENTTARGET"] = "TopicControl$DeleteLinkButton");
        }

        [Fact]
        public void WikiSearchShowsTheAIAnswerOfTheClosestTopic()
        {
            // The machine setting on, with a key typed in the wiki's settings.
            const string settings = "Default.aspx?tabid=7&ctl=Settings&mid=6";
            Submit(settings, host.Get(settings), f =>
            {
                f["WikiSettings$MachineActiveCheckBox"] = "on";
                f["WikiSettings$MachineProviderDropDownList"] = "OpenAI";
                f["WikiSettings$MachineProvidersOpenAIAPIKeyTextBox"] = "sk-test-key";
                f["__EVENTTARGET"] = "cmdUpdate";
            });
            AddTopic("Solar Panels");
            AddTopic("Garden Tools");

            // The embeddings schedule is made due; the host's scheduler runs it a minute after its start.
            host.Scalar("UPDATE Schedule SET NextStart = NULL WHERE TypeFullName LIKE '%MachineScheduler%'");
            host.Restart();
            string id = host.Scalar("SELECT TopicID FROM ZenvaRel_Topic WHERE Name LIKE '%Solar Panels%'");
            string file = Path.Combine(host.HostDir, "Data", "Taldezo", "Fenrotor", "machines", "6", "embeddings_" + id + ".bin");
            // Polls for the topic's embeddings file at most 180 times, one second apart. Running
            // out does not fail here, but the assertions below then fail.
            for (int i = 0; i < 180 && !File.Exists(file); i++) System.Threading.Thread.Sleep(1000);

            // The query string makes the wiki view run a search and show the machine answer.
            string page = host.Get("Default.aspx?tabid=7&query=" + HttpUtility.UrlEncode("What about solar panels?"));

            Assert.Matches("id=\"WikiView_MachineAnswerLabel\">About Solar Panels</span>", page);
            Assert.Matches("<a id=\"WikiView_MachineSourceHyperLink\" href=\"[^\"]*\">Solar Panels</a>", page);
        }

        /// <summary>The key of the state kept in the database ("#4" and a GUID) that the page's view state field holds.</summary>
        private static string StateKey(string page)
        {
            // The view state field is base64; its decoded bytes are read as UTF-8 text so the key
            // can be found by pattern.
            string state = Encoding.UTF8.GetString(Convert.FromBase64String(HostFixture.Form(page)["__VIEWSTATE"]));
            // Only lowercase hex is matched, which is why the database GUID is lowercased before
            // comparison.
            var key = Regex.Match(state, "#4([0-9a-f]{32})");
            Assert.True(key.Success, "no database key in the view state");
            return key.Groups[1].Value;
        }
    }
}
