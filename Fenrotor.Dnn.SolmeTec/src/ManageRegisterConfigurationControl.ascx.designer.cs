namespace Fenrotor.Dnn.SolmeTec
{
    public partial class ManageRegisterConfigurationControl
    {
        protected global::System.Web.UI.WebControls.PlaceHolder MessagePlaceHolder;
        protected global::DotNetNuke.UI.UserControls.LabelControl ManageRegisterDisplayTemplateLabelControl;
        protected DisplayTemplateDropDownListControl ManageRegisterDisplayTemplateDropDownListControl;
        protected global::System.Web.UI.WebControls.LinkButton ManageRegisterDisplayTemplateLinkButton;
        protected global::System.Web.UI.WebControls.LinkButton SaveLinkButton;
    }
}
