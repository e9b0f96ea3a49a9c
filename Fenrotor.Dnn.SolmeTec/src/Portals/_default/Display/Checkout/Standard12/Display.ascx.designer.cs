namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard12
{
    public partial class Display
    {
        protected global::System.Web.UI.WebControls.Label BillingInformationLabel;

        protected global::System.Web.UI.WebControls.Label ShippingInformationLabel;

        protected global::System.Web.UI.WebControls.Label TermsAndConditionsLabel;
    }
}
