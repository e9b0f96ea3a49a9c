// Every text box renders with its writer's indent at nothing: Mono's writer indents the text after a
// text area's tag, and the browser posts those tabs back (on the page and in an update panel's partial
// rendering, which has its own writer). App_Browsers maps it for every browser.
using System.Web.UI;
using System.Web.UI.Adapters;

namespace Fenrotor.Host
{
    public class TextBoxAdapter : ControlAdapter
    {
        protected override void Render(HtmlTextWriter writer)
        {
            int indent = writer.Indent;
            writer.Indent = 0;
            base.Render(writer);
            writer.Indent = indent;
        }
    }
}
