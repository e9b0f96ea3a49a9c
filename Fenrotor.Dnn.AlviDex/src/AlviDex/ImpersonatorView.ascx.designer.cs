namespace Fenrotor.Dnn.AlviDex
{
    public partial class ImpersonatorView
    {
        protected global::System.Web.UI.WebControls.PlaceHolder MessagePlaceHolder;

        protected global::System.Web.UI.WebControls.Panel ImpersonatePanel;

        protected global::System.Web.UI.WebControls.DropDownList SearchTypeDropDownList;

        protected global::System.Web.UI.WebControls.TextBox QueryTextBox;

        protected global::System.Web.UI.WebControls.LinkButton ImpersonateLinkButton;

        protected global::System.Web.UI.WebControls.RequiredFieldValidator UserRequiredFieldValidator;
    }
}
