namespace Fenrotor.Dnn.SolmeTec
{
    public partial class ProductReviewControl
    {
        protected global::System.Web.UI.WebControls.PlaceHolder PlaceHolder1;
        protected global::System.Web.UI.UpdatePanel UpdatePanel1;
        protected global::System.Web.UI.WebControls.PlaceHolder MessagePlaceHolder;
        protected global::System.Web.UI.WebControls.MultiView ContentMultiView;
        protected global::System.Web.UI.WebControls.View ListView;
        protected global::System.Web.UI.WebControls.GridView ProductReviewGridView;
        protected global::System.Web.UI.WebControls.ObjectDataSource ProductReviewObjectDataSource;
        protected global::System.Web.UI.WebControls.HyperLink AddHyperLink;
        protected global::System.Web.UI.WebControls.HyperLink ImportHyperLink;
        protected global::System.Web.UI.WebControls.HyperLink ExportViewHyperLink;
        protected global::System.Web.UI.WebControls.HyperLink ExportAllHyperLink;
        protected global::System.Web.UI.WebControls.View DetailsView;
        protected global::Fenrotor.Web.UI.WebUserControls.Dnn.BackControl QuickBackControl;
        protected global::Fenrotor.Web.UI.WebUserControls.Dnn.BreadcrumbControl BreadcrumbControl;
        protected global::System.Web.UI.WebControls.Label GeneralDetailsViewTabLabel;
        protected global::System.Web.UI.WebControls.Panel GeneralDetailsViewPanel;
        protected global::DotNetNuke.UI.UserControls.LabelControl ProductReviewIDLabelControl;
        protected global::System.Web.UI.WebControls.Label ProductReviewIDLabel;
        protected global::DotNetNuke.UI.UserControls.LabelControl UserHostAddressLabelControl;
        protected global::System.Web.UI.WebControls.Label UserHostAddressLabel;
        protected global::DotNetNuke.UI.UserControls.LabelControl ApprovedLabelControl;
        protected global::System.Web.UI.WebControls.CheckBox ApprovedCheckBox;
        protected global::DotNetNuke.UI.UserControls.LabelControl OverallRatingLabelControl;
        protected global::DotNetNuke.Web.UI.WebControls.DnnRating OverallRatingDnnRating;
        protected global::DotNetNuke.UI.UserControls.LabelControl TitleLabelControl;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator TitleRequiredFieldValidator;
        protected global::System.Web.UI.WebControls.TextBox TitleTextBox;
        protected global::DotNetNuke.UI.UserControls.LabelControl CommentLabelControl;
        protected global::System.Web.UI.WebControls.TextBox CommentTextBox;
        protected global::DotNetNuke.UI.UserControls.LabelControl UserTypeLabelControl;
        protected global::System.Web.UI.WebControls.RadioButtonList UserTypeRadioButtonList;
        protected global::System.Web.UI.WebControls.MultiView UserMultiView;
        protected global::System.Web.UI.WebControls.View RegisteredUserView;
        protected global::DotNetNuke.UI.UserControls.LabelControl UsernameLabelControl;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator UsernameRequiredFieldValidator;
        protected global::System.Web.UI.WebControls.TextBox UsernameTextBox;
        protected global::System.Web.UI.WebControls.View AnonymousUserView;
        protected global::DotNetNuke.UI.UserControls.LabelControl EmailLabelControl;
        protected global::System.Web.UI.WebControls.RegularExpressionValidator EmailRegularExpressionValidator;
        protected global::System.Web.UI.WebControls.TextBox EmailTextBox;
        protected global::DotNetNuke.UI.UserControls.LabelControl FirstNameLabelControl;
        protected global::System.Web.UI.WebControls.TextBox FirstNameTextBox;
        protected global::DotNetNuke.UI.UserControls.LabelControl LastNameLabelControl;
        protected global::System.Web.UI.WebControls.TextBox LastNameTextBox;
        protected global::System.Web.UI.WebControls.LinkButton SaveLinkButton;
        protected global::System.Web.UI.WebControls.LinkButton SaveAndBackLinkButton;
        protected global::Fenrotor.Web.UI.WebUserControls.Dnn.BackControl BackControl1;
    }
}
