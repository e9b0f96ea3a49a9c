namespace Fenrotor.Dnn.SolmeTec
{
    public partial class ProductInventoryControl
    {
        protected global::System.Web.UI.UpdatePanel UpdatePanel1;
        protected global::System.Web.UI.WebControls.PlaceHolder MessagePlaceHolder;
        protected global::Fenrotor.Web.UI.WebUserControls.Dnn.BackControl QuickBackControl;
        protected global::Fenrotor.Web.UI.WebUserControls.Dnn.BreadcrumbControl BreadcrumbControl;
        protected global::System.Web.UI.WebControls.Label ProductVariantIDLabel;
        protected global::System.Web.UI.WebControls.HyperLink ExportViewHyperLink;
        protected global::System.Web.UI.WebControls.HyperLink ExportAllHyperLink;
        protected global::System.Web.UI.WebControls.HyperLink ImportHyperLink;
        protected global::System.Web.UI.WebControls.GridView ProductInventoryGridView;
        protected global::Fenrotor.Web.UI.WebUserControls.Dnn.BackControl BackControl;
        protected global::System.Web.UI.WebControls.LinkButton SaveLinkButton;
        protected global::System.Web.UI.WebControls.LinkButton SaveAndBackLinkButton;
    }
}
