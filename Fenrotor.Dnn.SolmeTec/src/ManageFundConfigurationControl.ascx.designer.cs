namespace Fenrotor.Dnn.SolmeTec
{
    public partial class ManageFundConfigurationControl
    {
        protected global::System.Web.UI.WebControls.PlaceHolder MessagePlaceHolder;
        protected global::DotNetNuke.UI.UserControls.LabelControl ManageFundDisplayTemplateLabelControl;
        protected DisplayTemplateDropDownListControl ManageFundDisplayTemplateDropDownListControl;
        protected global::System.Web.UI.WebControls.LinkButton ManageFundDisplayTemplateLinkButton;
        protected global::System.Web.UI.WebControls.LinkButton SaveLinkButton;
    }
}
