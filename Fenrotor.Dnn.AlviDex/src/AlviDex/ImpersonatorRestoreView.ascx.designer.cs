namespace Fenrotor.Dnn.AlviDex
{
    public partial class ImpersonatorRestoreView
    {
        protected global::System.Web.UI.WebControls.Panel MainPanel;

        protected global::System.Web.UI.WebControls.Image Image1;

        protected global::System.Web.UI.WebControls.LinkButton RestoreLinkButton;
    }
}
