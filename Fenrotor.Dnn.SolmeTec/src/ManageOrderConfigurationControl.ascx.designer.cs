namespace Fenrotor.Dnn.SolmeTec
{
    public partial class ManageOrderConfigurationControl
    {
        protected global::System.Web.UI.WebControls.PlaceHolder MessagePlaceHolder;
        protected global::DotNetNuke.UI.UserControls.LabelControl ManageOrderDisplayTemplateLabelControl;
        protected DisplayTemplateDropDownListControl ManageOrderDisplayTemplateDropDownListControl;
        protected global::System.Web.UI.WebControls.LinkButton ManageOrderDisplayTemplateLinkButton;
        protected global::System.Web.UI.WebControls.LinkButton SaveLinkButton;
    }
}
