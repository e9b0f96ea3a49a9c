namespace Fenrotor.Dnn.SolmeTec
{
	public partial class MachineProviderConfigurationControl
	{
		protected global::System.Web.UI.WebControls.PlaceHolder MessagePlaceHolder;

		protected global::Fenrotor.Web.UI.WebUserControls.Dnn.BackControl QuickBackControl;

		protected global::System.Web.UI.WebControls.Panel DetailsViewPanel;

		protected global::System.Web.UI.WebControls.MultiView DetailsMultiView;

		protected global::System.Web.UI.WebControls.View OpenAIView;

		protected global::DotNetNuke.UI.UserControls.LabelControl MachineProvidersOpenAIAPIKeyLabelControl;

		protected global::System.Web.UI.WebControls.TextBox MachineProvidersOpenAIAPIKeyTextBox;

		protected global::Fenrotor.Web.UI.WebUserControls.Dnn.BackControl BackControl;

		protected global::System.Web.UI.WebControls.LinkButton SaveLinkButton;

		protected global::System.Web.UI.WebControls.LinkButton SaveAndBackLinkButton;
	}
}
