using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using Xunit;

namespace Fenrotor.Host.Tests
{
    /// <summary>DNN's part on the host: the modules' upgrade on the first start, the site search, export and
    /// import, friendly URLs, the schedule's cleanup, the page's character set; and the faults found by use.</summary>
    public partial class HostTests
    {
        /// <summary>The block's editor, as the block's action ("Edit Block") opens it.</summary>
        private string BlockEditor()
        {
            return HttpUtility.HtmlDecode(Regex.Match(host.Get("Default.aspx?tabid=5"), "dnnModal.show\\(&#39;(http[^&]*(?:&amp;[^&]*)*?)&#39;").Groups[1].Value);
        }

        /// <summary>Saves the block's text through its editor.</summary>
        private string SaveBlock(string html)
        {
            string editor = BlockEditor();
            return Submit(editor, host.Get(editor), f => { f["EditorView$HtmlHiddenField"] = html; f["__EVENTTARGET"] = "EditorView$SaveLinkButton"; });
        }

        [Fact]
        public void FirstStartRunsEachModulesUpgrade()
        {
            // The optimizer's upgrade (01.00.00) writes the sitemap index and makes its folder; the wiki's (10.07.02) adds its schedule.
            string index = Path.Combine(host.HostDir, "sitemapindex.xml");
            Assert.True(Directory.Exists(Path.Combine(host.HostDir, "OptimizerSitemap")));
            Assert.True(File.GetLastWriteTimeUtc(index) >= Process.GetCurrentProcess().StartTime.ToUniversalTime());
            Assert.Equal("1", host.Scalar("SELECT COUNT(*) FROM Schedule WHERE FriendlyName = 'Fenrotor Engine'"));
        }

        [Fact]
        public void OptimizerScheduleRemovesExpiredViewState()
        {
            host.SaveDatabaseStorage(host.Get(HostFixture.OptimizerPage), 20);
            host.Get(HostFixture.OptimizerPage);
            host.Execute("UPDATE SybeVik_ViewState SET UpdateDate = datetime('now', '-3 hours')");
            Assert.NotEqual("0", host.Scalar("SELECT COUNT(*) FROM SybeVik_ViewState"));

            // The cleanup schedule made due; the host's scheduler runs it a minute after its start.
            host.Execute("UPDATE Schedule SET NextStart = NULL WHERE TypeFullName LIKE '%GeneralScheduler%'");
            host.Restart();
            for (int i = 0; i < 150 && host.Scalar("SELECT COUNT(*) FROM SybeVik_ViewState WHERE UpdateDate < datetime('now', '-1 hours')") != "0"; i++) System.Threading.Thread.Sleep(1000);

            Assert.Equal("0", host.Scalar("SELECT COUNT(*) FROM SybeVik_ViewState WHERE UpdateDate < datetime('now', '-1 hours')"));
        }

        [Fact]
        public void SiteSearchFindsTheBlock()
        {
            SaveBlock("<p>Tides of Zanzibar</p>");

            // The site crawler runs every minute.
            string results = "";
            for (int i = 0; i < 150 && !results.Contains("Zanzibar"); i += 5)
            {
                System.Threading.Thread.Sleep(5000);
                results = host.Get("SearchResults.aspx?Search=zanzibar");
            }

            Assert.Matches("<a href=\"http://[^\"]*/Block\">Block</a> Tides of Zanzibar", results);
        }

        [Fact]
        public void BlockIsExportedAndImportedBack()
        {
            SaveBlock("<p>Exported text</p>");
            string view = host.Get("Default.aspx?tabid=5");
            string export = HttpUtility.HtmlDecode(Regex.Match(view, "href=\"([^\"]*)\">Export Content<").Groups[1].Value);
            string import = HttpUtility.HtmlDecode(Regex.Match(view, "href=\"([^\"]*)\">Import Content<").Groups[1].Value);
            string content = HostFixture.Form(host.Get(export)).Single(f => f.Key.EndsWith("ContentTextBox")).Value;
            Assert.Contains("&lt;p&gt;Exported text&lt;/p&gt;", content);

            SaveBlock("<p>Changed text</p>");
            string form = host.Get(import);
            Assert.Contains("<p>Exported text</p>", Submit(import, form, f => { Set(f, "ContentTextBox", content); f["__EVENTTARGET"] = PostBackTarget(form, "ImportLinkButton"); }));
        }

        [Fact]
        public void WikiSearchBoxShowsTheResultsOnTheWikiPage()
        {
            string page = Submit("Default.aspx?tabid=7", host.Get("Default.aspx?tabid=7"), f => { f["WikiSearchView$QueryTextBox"] = "garden"; f["__EVENTTARGET"] = "WikiSearchView$SearchLinkButton"; });

            Assert.Contains("<h1>Wiki</h1>", page);
            Assert.Contains("containing \"garden\"", page);
        }

        [Fact]
        public void WikiTopicLinksAreFriendly()
        {
            // No URL names typed: the links carry the names' slugs.
            AddTopic("Harbour Office", urlName: false);
            AddTopic("Harbour", urlName: false);

            string link = Regex.Match(host.Get("SiteMap.aspx"), "<loc>([^<]*harbour-office[^<]*)</loc>").Groups[1].Value;

            Assert.Equal(HostFixture.BaseUrl + "Wiki/WikiTopic/harbour-office", link);
            // After a restart each link opens its own topic, the one whose name is a prefix of the other's too.
            host.Restart();
            Assert.Contains("<p>About Harbour Office</p>", host.Get(link));
            Assert.Contains("<p>About Harbour</p>", host.Get("Wiki/WikiTopic/harbour"));
        }

        [Fact]
        public void ProductListSortStaysOnTheListPage()
        {
            StockStorefront();
            UseTemplate(12, "ProductList", "Standard6");
            string page = host.Get("Default.aspx?tabid=9");
            string sort = HostFixture.Form(page).Keys.Single(k => k.EndsWith("PageViewDisplayOrderDropDownList"));
            string last = Regex.Matches(Regex.Match(page, "<select name=\"" + Regex.Escape(sort) + "\".*?</select>", RegexOptions.Singleline).Value, "value=\"([^\"]*)\"").Cast<Match>().Last().Groups[1].Value;

            page = Submit("Default.aspx?tabid=9", page, f => { f[sort] = last; f["__EVENTTARGET"] = sort; });

            Assert.Contains("<h1>Products</h1>", page);
            Assert.Contains(">Green tea<", page);
        }

        [Fact]
        public void WikiPermissionRowTogglesView()
        {
            // The Unauthenticated Users role (-1) on the wiki's own permissions (topic 0) comes with View granted.
            const string page = "Default.aspx?tabid=7&ctl=PermissionTopic&mid=6&topicId=0";
            string form = Submit(page, host.Get(page), f => { f["TopicPermissionControl$RoleDropDownList"] = "-1"; f["__EVENTTARGET"] = "TopicPermissionControl$AddRoleUserLinkButton"; });
            string id = host.Scalar("SELECT MAX(TopicPermissionID) FROM ZenvaRel_TopicPermission WHERE RoleID = -1");

            // Each toggle is a submit button of the row: granted, denied, inherited.
            for (int press = 0; press < 2; press++)
            {
                var toggle = Regex.Match(form, "<input type=\"submit\" name=\"([^\"]*ViewTopicToggleButton)\" value=\"([^\"]*)\"");
                var fields = HostFixture.Form(form);
                fields[toggle.Groups[1].Value] = HttpUtility.HtmlDecode(toggle.Groups[2].Value);
                form = host.Post(page, fields);
                Assert.Equal(press == 0 ? "False" : "", host.Scalar("SELECT ViewTopic FROM ZenvaRel_TopicPermission WHERE TopicPermissionID = " + id));
            }

            // The row's Remove button removes it.
            var remove = HostFixture.Form(form);
            remove[Regex.Match(form, "name=\"([^\"]*\\$DeleteButton)\"").Groups[1].Value] = "Remove";
            host.Post(page, remove);
            Assert.Equal("0", host.Scalar("SELECT COUNT(*) FROM ZenvaRel_TopicPermission WHERE TopicPermissionID = " + id));
        }

        [Fact]
        public void TopicAddedAfterADeleteTakesANewId()
        {
            AddTopic("Removed Topic");
            string removed = host.Scalar("SELECT MAX(TopicID) FROM ZenvaRel_Topic");
            string edit = "Default.aspx?tabid=7&ctl=EditTopic&mid=6&WikiTopic=" + removed;
            Submit(edit, host.Get(edit), f => f["__EVENTTARGET"] = "TopicControl$DeleteLinkButton");
            // The recycle bin emptied: the topic's row is gone.
            const string bin = "Default.aspx?tabid=7&ctl=TrunkTopics&mid=6";
            Submit(bin, host.Get(bin), f => f["__EVENTTARGET"] = "RecycleBinControl$EmptyLinkButton");
            Assert.Equal("0", host.Scalar("SELECT COUNT(*) FROM ZenvaRel_Topic WHERE TopicID = " + removed));

            AddTopic("Added Topic");

            // SQL Server never hands an identity value out twice.
            Assert.True(int.Parse(host.Scalar("SELECT MAX(TopicID) FROM ZenvaRel_Topic")) > int.Parse(removed));
        }

        [Fact]
        public void PagesDeclareUtf8()
        {
            SaveBlock("<p>café</p>");
            var request = (HttpWebRequest)WebRequest.Create(HostFixture.BaseUrl + "Default.aspx?tabid=5");
            using (var response = (HttpWebResponse)request.GetResponse())
                Assert.Contains("charset=utf-8", response.ContentType, StringComparison.OrdinalIgnoreCase);
            Assert.Contains("<p>café</p>", host.Get("Default.aspx?tabid=5"));
        }
    }
}
