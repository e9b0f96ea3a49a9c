/*
 * Razor base page for the fund view whose initialization does nothing.
 */
using System.Web;

namespace Fenrotor.Dnn.SolmeTec.Views
{
    public abstract class ManageFundWebViewPage : DotNetNuke.Web.Razor.DotNetNukeWebPage{
        protected override void InitializePage()
        {
        }
    }
}
