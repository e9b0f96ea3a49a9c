namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard9
{
    public partial class Display
    {
        protected global::System.Web.UI.WebControls.HiddenField ProductVariantIDHiddenField;

        protected global::System.Web.UI.WebControls.Image DisplayGalleryImage;

        protected global::System.Web.UI.WebControls.ListView DisplayTileGalleryListView;

        protected global::System.Web.UI.WebControls.Image DetailedGalleryImage;

        protected global::System.Web.UI.WebControls.ListView DetailedTileGalleryListView;

        protected global::System.Web.UI.WebControls.Panel ProductComparisonPanel;

        protected global::System.Web.UI.WebControls.CheckBox ProductComparisonCheckBox;

        protected global::System.Web.UI.WebControls.HyperLink ProductComparisonHyperLink;

        protected global::System.Web.UI.WebControls.Panel SKUPanel;

        protected global::System.Web.UI.WebControls.Panel InventoryPanel;

        protected global::DotNetNuke.UI.UserControls.LabelControl MSRPLabelControl;

        protected global::System.Web.UI.WebControls.Label MSRPValueLabel;

        protected global::System.Web.UI.WebControls.Label MSRPRecurringLabel;

        protected global::DotNetNuke.UI.UserControls.LabelControl SavingsLabelControl;

        protected global::System.Web.UI.WebControls.Label SavingsValueLabel;

        protected global::DotNetNuke.UI.UserControls.LabelControl SelectOptionLabelControl;

        protected global::System.Web.UI.WebControls.DropDownList ProductVariantDropDownList;

        protected global::System.Web.UI.WebControls.Label ProductVariantNameLabel;

        protected global::System.Web.UI.WebControls.PlaceHolder DynamicFormPlaceHolder;

        protected global::System.Web.UI.WebControls.ListView DynamicFormListView;

        protected global::DotNetNuke.UI.UserControls.LabelControl OrderQuantityLabelControl;

        protected global::DotNetNuke.Web.UI.WebControls.DnnNumericTextBox QuantityDnnNumericTextBox;

        protected global::System.Web.UI.WebControls.RangeValidator QuantityRangeValidator;

        protected global::System.Web.UI.WebControls.Label SoldOutLabel;

        protected global::DotNetNuke.Web.UI.WebControls.DnnRadButton AddToCartDnnRadButton;

        protected global::DotNetNuke.Web.UI.WebControls.DnnRadButton BuyNowDnnRadButton;

        protected global::DotNetNuke.Web.UI.WebControls.DnnRadButton UpdateDnnRadButton;

        protected global::DotNetNuke.Web.UI.WebControls.DnnRadButton AddToWishListDnnRadButton;

        protected global::DotNetNuke.Web.UI.WebControls.DnnContextMenu AddToWishListDnnContextMenu;

        protected global::DotNetNuke.Web.UI.WebControls.DnnTabStrip DetailsViewDnnTabStrip;

        protected global::System.Web.UI.WebControls.Panel RequiredProductPanel;

        protected global::System.Web.UI.WebControls.GridView RequiredProductGridView;

        protected global::System.Web.UI.WebControls.Panel RelatedProductPanel;

        protected global::System.Web.UI.WebControls.ListView RelatedProductListView;
    }
}
