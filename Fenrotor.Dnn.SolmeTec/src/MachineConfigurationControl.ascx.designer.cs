namespace Fenrotor.Dnn.SolmeTec
{
    public partial class MachineConfigurationControl
    {
        protected global::System.Web.UI.WebControls.PlaceHolder MessagePlaceHolder;
        protected global::DotNetNuke.UI.UserControls.LabelControl MachineProviderLabelControl;
        protected global::System.Web.UI.WebControls.DropDownList MachineProviderDropDownList;
        protected global::System.Web.UI.WebControls.HyperLink MachineProviderHyperLink;
        protected global::System.Web.UI.WebControls.LinkButton SaveLinkButton;
    }
}
