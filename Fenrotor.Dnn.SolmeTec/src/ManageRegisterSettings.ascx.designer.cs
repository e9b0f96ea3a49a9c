namespace Fenrotor.Dnn.SolmeTec
{
    public partial class ManageRegisterSettings
    {
        protected global::System.Web.UI.WebControls.PlaceHolder MessagePlaceHolder;
        protected global::DotNetNuke.UI.UserControls.LabelControl OverrideDisplayTemplateLabelControl;
        protected DisplayTemplateDropDownListControl DisplayTemplateDropDownList;
        protected global::DotNetNuke.UI.UserControls.LabelControl ManageRegisterKeyLabelControl;
        protected global::System.Web.UI.WebControls.TextBox ManageRegisterKeyTextBox;
    }
}
