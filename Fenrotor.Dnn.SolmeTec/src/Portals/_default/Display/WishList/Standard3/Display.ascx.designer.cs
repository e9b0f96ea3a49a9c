namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.WishList.Standard3
{
    public partial class Display
    {
        protected global::System.Web.UI.WebControls.Panel SearchPanel;

        protected global::DotNetNuke.UI.UserControls.LabelControl TypeLabelControl;

        protected global::System.Web.UI.WebControls.RadioButtonList TypeRadioButtonList;

        protected global::DotNetNuke.UI.UserControls.LabelControl SearchLabelControl;

        protected global::System.Web.UI.WebControls.RequiredFieldValidator SearchRequiredFieldValidator;

        protected global::System.Web.UI.WebControls.TextBox SearchTextBox;

        protected global::System.Web.UI.WebControls.LinkButton SearchLinkButton;

        protected global::System.Web.UI.WebControls.GridView WishListGridView;

        protected global::System.Web.UI.WebControls.Panel WishListDetailPanel;

        protected global::System.Web.UI.WebControls.Label NameLabel;

        protected global::System.Web.UI.WebControls.Label PersonalMessageLabel;

        protected global::DotNetNuke.UI.UserControls.LabelControl RegistrantLabelControl;

        protected global::System.Web.UI.WebControls.Label RegistrantLabel;

        protected global::DotNetNuke.UI.UserControls.LabelControl EventDateLabelControl;

        protected global::System.Web.UI.WebControls.Label EventDateLabel;

        protected global::DotNetNuke.UI.UserControls.LabelControl EventLocationLabelControl;

        protected global::System.Web.UI.WebControls.Label EventLocationLabel;

        protected global::System.Web.UI.WebControls.GridView WishListDetailGridView;
    }
}
