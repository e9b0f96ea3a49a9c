namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard11
{
    public partial class Display
    {
        protected global::System.Web.UI.WebControls.Label SummaryLabel;

        protected global::System.Web.UI.WebControls.HiddenField OverrideProductIDHiddenField;

        protected global::System.Web.UI.WebControls.Panel ProductDetailPanel;

        protected global::System.Web.UI.WebControls.HyperLink DisplayGalleryHyperLink;

        protected global::System.Web.UI.WebControls.Image DetailedGalleryImage;

        protected global::System.Web.UI.WebControls.Label ProductVariantNameLabel;

        protected global::System.Web.UI.WebControls.HiddenField ProductVariantIDHiddenField;

        protected global::System.Web.UI.WebControls.Panel SelectOptionPanel;

        protected global::System.Web.UI.WebControls.DropDownList SelectOptionDropDownList;

        protected global::System.Web.UI.WebControls.ListView ProductVariantSelectionListView;

        protected global::System.Web.UI.WebControls.PlaceHolder DynamicFormPlaceHolder;

        protected global::System.Web.UI.WebControls.ListView DynamicFormListView;

        protected global::DotNetNuke.Web.UI.WebControls.DnnNumericTextBox QuantityDnnNumericTextBox;

        protected global::DotNetNuke.Web.UI.WebControls.DnnRadButton AddToCartDnnRadButton;

        protected global::DotNetNuke.Web.UI.WebControls.DnnTabStrip DetailsViewDnnTabStrip;
    }
}
