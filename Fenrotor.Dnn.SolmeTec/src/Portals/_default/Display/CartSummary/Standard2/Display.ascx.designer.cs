namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.CartSummary.Standard2
{
    public partial class Display
    {
        protected global::System.Web.UI.WebControls.Panel CartModifiedMessagePanel;

        protected global::System.Web.UI.WebControls.Label CartModifiedMessageLabel;

        protected global::DotNetNuke.UI.UserControls.LabelControl SalesOrderDetailCountLabelControl;

        protected global::System.Web.UI.WebControls.Label SalesOrderDetailCountLabel;

        protected global::DotNetNuke.UI.UserControls.LabelControl SubTotalLabelControl;

        protected global::System.Web.UI.WebControls.Label SubTotalLabel;

        protected global::System.Web.UI.WebControls.HyperLink ViewCartHyperLink;

        protected global::System.Web.UI.WebControls.HyperLink CheckoutHyperLink;

        protected global::System.Web.UI.WebControls.Label PaymentAcceptanceMarkLabel;
    }
}
