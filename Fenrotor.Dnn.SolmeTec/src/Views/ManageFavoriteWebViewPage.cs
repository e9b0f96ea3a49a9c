/*
 * Razor base page for the favorites view whose page initialization does nothing.
 */
using System.Web;

namespace Fenrotor.Dnn.SolmeTec.Views
{
    public abstract class ManageFavoriteWebViewPage : DotNetNuke.Web.Razor.DotNetNukeWebPage
    {
        protected override void InitializePage()
        {
        }
    }
}
