namespace Fenrotor.Dnn.ZenvaRel
{
    public partial class WikiSettings
    {
        protected global::System.Web.UI.WebControls.PlaceHolder MessagePlaceHolder;
        protected global::System.Web.UI.WebControls.Panel SettingsPanel;
        protected global::DotNetNuke.UI.UserControls.LabelControl TopicNotificationActiveLabelControl;
        protected global::System.Web.UI.WebControls.CheckBox TopicNotificationActiveCheckBox;
        protected global::DotNetNuke.UI.UserControls.LabelControl WelcomeGuideLabelControl;
        protected global::DotNetNuke.UI.UserControls.TextEditor WelcomeGuideTextEditor;
        protected global::DotNetNuke.UI.UserControls.LabelControl CommentActiveLabelControl1;
        protected global::System.Web.UI.WebControls.CheckBox CommentActiveCheckBox;
        protected global::DotNetNuke.UI.UserControls.LabelControl CommentAnonymousActiveLabelControl;
        protected global::System.Web.UI.WebControls.CheckBox CommentAnonymousActiveCheckBox;
        protected global::DotNetNuke.UI.UserControls.LabelControl CommentModerationActiveLabelControl;
        protected global::System.Web.UI.WebControls.CheckBox CommentModerationActiveCheckBox;
        protected global::DotNetNuke.UI.UserControls.LabelControl CommentNotificationActiveLabelControl;
        protected global::System.Web.UI.WebControls.CheckBox CommentNotificationActiveCheckBox;
        protected global::DotNetNuke.UI.UserControls.LabelControl TopicVersionActiveLabelControl;
        protected global::System.Web.UI.WebControls.CheckBox TopicVersionActiveCheckBox;
        protected global::DotNetNuke.UI.UserControls.LabelControl TopicVersionMaxItemsLabelControl;
        protected global::System.Web.UI.WebControls.RangeValidator TopicVersionMaxItemsRangeValidator;
        protected global::System.Web.UI.WebControls.TextBox TopicVersionMaxItemsTextBox;
        protected global::DotNetNuke.UI.UserControls.LabelControl MachineActiveLabelControl;
        protected global::System.Web.UI.WebControls.CheckBox MachineActiveCheckBox;
        protected global::DotNetNuke.UI.UserControls.LabelControl MachineProviderLabelControl;
        protected global::System.Web.UI.WebControls.DropDownList MachineProviderDropDownList;
        protected global::DotNetNuke.UI.UserControls.LabelControl MachineProvidersOpenAIAPIKeyLabelControl;
        protected global::System.Web.UI.WebControls.TextBox MachineProvidersOpenAIAPIKeyTextBox;
        protected global::DotNetNuke.UI.UserControls.LabelControl LabelControl1;
        protected global::System.Web.UI.WebControls.LinkButton ReindexLinkButton;
        protected global::Fenrotor.Web.UI.WebUserControls.Dnn.LicenseSetControl LicenseSetControl;
    }
}
