namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard23
{
    public partial class Display
    {
        protected global::System.Web.UI.UpdatePanel UpdatePanel1;

        protected global::System.Web.UI.WebControls.PlaceHolder MessagePlaceHolder;

        protected global::System.Web.UI.WebControls.RadioButtonList SalesOrderMethodsRadioButtonList;

        protected global::System.Web.UI.WebControls.TextBox PurchaseOrderNumberTextBox;

        protected global::System.Web.UI.WebControls.RadioButtonList PaymentMethodRadioButtonList;

        protected global::System.Web.UI.WebControls.TextBox CreditCardNumberTextBox;

        protected global::System.Web.UI.WebControls.TextBox CreditCardVerificationNumberTextBox;

        protected global::System.Web.UI.WebControls.DropDownList ExpirationMonthDropDownList;

        protected global::System.Web.UI.WebControls.DropDownList ExpirationYearDropDownList;

        protected global::System.Web.UI.WebControls.RadioButtonList PaymentProfileRadioButtonList;

        protected global::System.Web.UI.WebControls.Button PlaceOrderButton;
    }
}
