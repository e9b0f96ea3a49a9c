namespace Fenrotor.Dnn.ZenvaRel
{
    public partial class WikiSearchView
    {
        protected global::System.Web.UI.WebControls.Panel SearchFormPanel;
        protected global::System.Web.UI.WebControls.TextBox QueryTextBox;
        protected global::System.Web.UI.WebControls.LinkButton SearchLinkButton;
    }
}
