namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductSearch.Standard2
{
    public partial class Display
    {
        protected global::System.Web.UI.WebControls.Panel SearchFormPanel;

        protected global::System.Web.UI.WebControls.TextBox QueryTextBox;

        protected global::System.Web.UI.WebControls.LinkButton SearchLinkButton;
    }
}
