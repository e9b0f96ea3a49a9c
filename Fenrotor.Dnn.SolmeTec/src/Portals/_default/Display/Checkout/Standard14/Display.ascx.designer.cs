namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard14
{
    public partial class Display
    {
        protected global::System.Web.UI.WebControls.Label BillingAddressLabel;

        protected global::System.Web.UI.WebControls.Label ShippingAddressLabel;

        protected global::System.Web.UI.WebControls.ListView StoresWithPromotionMessagesListView;
    }
}
