namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard
{
    public partial class Display
    {
        protected global::System.Web.UI.WebControls.ListView ProductVariantSelectionListView;
    }
}
