namespace Fenrotor.Dnn.ZenvaRel
{
    public partial class ImpersonatorSettings
    {
        protected global::System.Web.UI.WebControls.PlaceHolder MessagePlaceHolder;

        protected global::System.Web.UI.WebControls.Panel SettingsPanel;

        protected global::DotNetNuke.UI.UserControls.LabelControl RedirectUrlLabelControl;

        protected global::DotNetNuke.UI.UserControls.UrlControl RedirectUrlUrlControl;

        protected global::DotNetNuke.UI.UserControls.LabelControl PersistLoginLabelControl;

        protected global::System.Web.UI.WebControls.CheckBox PersistLoginCheckBox;

        protected global::DotNetNuke.UI.UserControls.LabelControl RestoreUrlLabelControl;

        protected global::DotNetNuke.UI.UserControls.UrlControl RestoreUrlUrlControl;

        protected global::Fenrotor.Web.UI.WebUserControls.Dnn.LicenseSetControl LicenseSetControl;
    }
}
