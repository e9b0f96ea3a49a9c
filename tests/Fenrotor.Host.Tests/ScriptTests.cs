using System.Text.RegularExpressions;
using System.Web;
using Xunit;

namespace Fenrotor.Host.Tests
{
    /// <summary>The jobs that the pages' scripts do in a browser: the scripts served, and what they post, posted as they post it.</summary>
    public partial class HostTests
    {
        [Fact]
        public void EveryPageLoadsJQueryAndJQueryUI()
        {
            string page = host.Get("Default.aspx?tabid=1");

            foreach (Match script in Regex.Matches(page, "<script [^>]*src=\"/(Resources/Shared/Scripts/jquery/jquery(-ui)?\\.min\\.js)\""))
                Assert.Contains(script.Groups[2].Success ? "jQuery UI" : "jQuery", host.Get(script.Groups[1].Value));
            Assert.Equal(2, Regex.Matches(page, "<script [^>]*src=\"/Resources/Shared/Scripts/jquery/").Count);
        }

        [Fact]
        public void AWikiTopicDraggedOntoAnotherBecomesItsSubTopic()
        {
            AddTopic("Index parent");
            string parent = host.Scalar("SELECT MAX(TopicID) FROM ZenvaRel_Topic");
            AddTopic("Index child");
            string child = host.Scalar("SELECT MAX(TopicID) FROM ZenvaRel_Topic");
            const string page = "Default.aspx?tabid=7";
            string wiki = host.Get(page);
            Assert.Contains("IndexDroppedLinkButton", host.Get(Regex.Match(wiki, "src=\"/(DesktopModules/ZenvaRel/js/WikiIndexView\\.js)\"").Groups[1].Value));

            // The index script's drop of the child onto the middle of the parent's link.
            Submit(page, wiki, f =>
            {
                f["WikiIndexView$IndexSourceIDHiddenField"] = child;
                f["WikiIndexView$IndexDestinationIDHiddenField"] = parent;
                f["WikiIndexView$IndexDropPositionHiddenField"] = "inside";
                f["__EVENTTARGET"] = "WikiIndexView$IndexDroppedLinkButton";
            });

            Assert.Equal(parent, host.Scalar("SELECT ParentTopicID FROM ZenvaRel_Topic WHERE TopicID = " + child));
        }

        [Fact]
        public void AnOldVersionOfTheBlockPickedInTheEditorIsSavedAgain()
        {
            SaveBlock("<p>Old version</p>");
            SaveBlock("<p>New version</p>");

            // The editor's field shows the hidden field's HTML; the version list reloads it with the one picked.
            string path = BlockEditor();
            string page = host.Get(path);
            Assert.Contains("<textarea id=\"HtmlEditor\"", page);
            string newest = Regex.Match(page, "<option value=\"(\\d+)\">").Groups[1].Value; // the newest version first
            page = Submit(path, page, f => { f["EditorView$VersionDropDownList"] = newest; f["__EVENTTARGET"] = "EditorView$VersionDropDownList"; });
            string html = HttpUtility.HtmlDecode(Regex.Match(page, "name=\"EditorView\\$HtmlHiddenField\" value=\"([^\"]*)\"").Groups[1].Value);
            Assert.Equal("<p>Old version</p>", html);

            Assert.Contains("<p>Old version</p>", SaveBlock(html));
        }
    }
}
