namespace Fenrotor.Dnn.SolmeTec
{
  public partial class ViewSolmeTec
  {
    protected global::System.Web.UI.UpdateProgress UpdateProgress;
    protected global::DotNetNuke.Web.UI.WebControls.DnnMenu MainDnnMenu;
    protected global::DotNetNuke.Web.UI.WebControls.DnnPanelBar MainDnnPanelBar;
    protected global::System.Web.UI.WebControls.Panel WelcomePanel;
    protected global::System.Web.UI.WebControls.HyperLink GeneralWelcomeHyperLink;
    protected global::System.Web.UI.WebControls.HyperLink TaxesWelcomeHyperLink;
    protected global::System.Web.UI.WebControls.HyperLink PaymentWelcomeHyperLink;
    protected global::System.Web.UI.WebControls.HyperLink ProductsWelcomeHyperLink;
    protected global::System.Web.UI.WebControls.LinkButton DoneWelcomeLinkButton;
    protected global::System.Web.UI.WebControls.PlaceHolder ContentPlaceHolder;
  }
}
