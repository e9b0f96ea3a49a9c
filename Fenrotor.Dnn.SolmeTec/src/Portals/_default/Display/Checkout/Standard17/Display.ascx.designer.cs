namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard17
{
    public partial class Display
    {
        protected global::System.Web.UI.WebControls.Literal BillingAddressLiteral;

        protected global::System.Web.UI.WebControls.Literal ShippingAddressLiteral;

        protected global::System.Web.UI.WebControls.Literal WebsiteTermsAndConditionsLiteral;
    }
}
