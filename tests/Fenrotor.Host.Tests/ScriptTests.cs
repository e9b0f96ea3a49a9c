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
            var fields = HostFixture.Form(wiki);
            fields["WikiIndexView$IndexSourceIDHiddenField"] = child;
            fields["WikiIndexView$IndexDestinationIDHiddenField"] = parent;
            fields["WikiIndexView$IndexDropPositionHiddenField"] = "inside";
            fields["__EVENTTARGET"] = "WikiIndexView$IndexDroppedLinkButton";
            fields["__EVENTARGUMENT"] = "";
            host.Post(page, fields);

            Assert.Equal(parent, host.Scalar("SELECT ParentTopicID FROM ZenvaRel_Topic WHERE TopicID = " + child));
        }

        [Fact]
        public void AnOldVersionOfTheBlockPickedInTheEditorIsSavedAgain()
        {
            System.Func<string> editor = () => HttpUtility.HtmlDecode(Regex.Match(host.Get("Default.aspx?tabid=5"), "dnnModal.show\\(&#39;/?([^&]*(?:&amp;[^&]*)*?)&#39;").Groups[1].Value);
            System.Func<string, string, string> save = (path, html) =>
            {
                var form = HostFixture.Form(host.Get(path));
                form["EditorView$HtmlHiddenField"] = html; // as the editor's field fills it on input
                form["__EVENTTARGET"] = "EditorView$SaveLinkButton";
                form["__EVENTARGUMENT"] = "";
                return host.Post(path, form);
            };
            save(editor(), "<p>Old version</p>");
            save(editor(), "<p>New version</p>");

            // The editor's field shows the hidden field's HTML; the version list reloads it with the one picked.
            string path = editor();
            string page = host.Get(path);
            Assert.Contains("<textarea id=\"HtmlEditor\"", page);
            var fields = HostFixture.Form(page);
            fields["EditorView$VersionDropDownList"] = Regex.Match(page, "<option value=\"(\\d+)\">").Groups[1].Value; // the newest version first
            fields["__EVENTTARGET"] = "EditorView$VersionDropDownList";
            fields["__EVENTARGUMENT"] = "";
            string html = HttpUtility.HtmlDecode(Regex.Match(host.Post(path, fields), "name=\"EditorView\\$HtmlHiddenField\" value=\"([^\"]*)\"").Groups[1].Value);
            Assert.Equal("<p>Old version</p>", html);

            Assert.Contains("<p>Old version</p>", save(path, html));
        }
    }
}
