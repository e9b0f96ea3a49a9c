namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.QuickOrder.Standard3
{
    public partial class Display
    {
        protected global::System.Web.UI.UpdateProgress UpdateProgress;
        protected global::System.Web.UI.UpdatePanel UpdatePanel1;
        protected global::System.Web.UI.WebControls.PlaceHolder MessagePlaceHolder;
        protected global::System.Web.UI.WebControls.Panel SearchPanel;
        protected global::DotNetNuke.UI.UserControls.LabelControl ProductSearchLabelControl;
        protected global::DotNetNuke.Web.UI.WebControls.DnnComboBox ProductSearchDnnComboBox;
        protected global::DotNetNuke.UI.UserControls.LabelControl ProductVariantSearchLabelControl;
        protected global::System.Web.UI.WebControls.DropDownList ProductVariantSearchDropDownList;
        protected global::DotNetNuke.UI.UserControls.LabelControl QuantitySearchLabelControl;
        protected global::DotNetNuke.Web.UI.WebControls.DnnNumericTextBox QuantitySearchDnnNumericTextBox;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator QuantitySearchRequiredFieldValidator;
        protected global::System.Web.UI.WebControls.RangeValidator QuantitySearchRangeValidator;
        protected global::System.Web.UI.WebControls.Panel SalePricePanel;
        protected global::DotNetNuke.UI.UserControls.LabelControl SalePriceLabelControl;
        protected global::System.Web.UI.WebControls.Label SalePriceValueLabel;
        protected global::System.Web.UI.WebControls.Label SaleRecurringLabel;
        protected global::System.Web.UI.WebControls.Panel PricePanel;
        protected global::DotNetNuke.UI.UserControls.LabelControl PriceLabelControl;
        protected global::System.Web.UI.WebControls.Label PriceValueLabel;
        protected global::System.Web.UI.WebControls.Label RecurringLabel;
        protected global::System.Web.UI.WebControls.Panel RewardsPointRewardPanel;
        protected global::DotNetNuke.UI.UserControls.LabelControl RewardsPointRewardLabelControl;
        protected global::System.Web.UI.WebControls.Label RewardsPointRewardLabel;
        protected global::System.Web.UI.WebControls.LinkButton AddToCartLinkButton;
        protected global::System.Web.UI.WebControls.HyperLink SeeDetailsHyperLink;
        protected global::System.Web.UI.WebControls.Panel CartPanel;
        protected global::System.Web.UI.WebControls.GridView SalesOrderDetailGridView;
        protected global::DotNetNuke.UI.UserControls.LabelControl SubTotalLabelControl;
        protected global::System.Web.UI.WebControls.Label SubTotalLabel;
        protected global::DotNetNuke.UI.UserControls.LabelControl TaxesLabelControl;
        protected global::System.Web.UI.WebControls.Label TaxesLabel;
        protected global::DotNetNuke.UI.UserControls.LabelControl TotalLabelControl;
        protected global::System.Web.UI.WebControls.Label TotalLabel;
        protected global::System.Web.UI.WebControls.Panel RewardsPointQualifiedPanel;
        protected global::DotNetNuke.UI.UserControls.LabelControl RewardsPointQualifiedLabelControl;
        protected global::System.Web.UI.WebControls.Label RewardsPointQualifiedLabel;
        protected global::System.Web.UI.WebControls.LinkButton CheckoutLinkButton;
    }
}
