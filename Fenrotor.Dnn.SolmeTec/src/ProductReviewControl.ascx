<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.ProductReviewControl" %>
<%@ Register TagPrefix="dnn" Namespace="DotNetNuke.UI.UserControls" Assembly="DotNetNuke" %>
<%@ Register TagPrefix="dnnweb" Namespace="DotNetNuke.Web.UI.WebControls" Assembly="DotNetNuke" %>
<%@ Register TagPrefix="fenrotor" TagName="BackControl" Src="~/controls/BackControl.ascx" %>
<%@ Register TagPrefix="fenrotor" TagName="BreadcrumbControl" Src="~/controls/BreadcrumbControl.ascx" %>
<asp:PlaceHolder ID="PlaceHolder1" runat="server" />
<asp:UpdatePanel ID="UpdatePanel1" runat="server"><ContentTemplate>
  <asp:PlaceHolder ID="MessagePlaceHolder" runat="server" />
  <asp:MultiView ID="ContentMultiView" runat="server">
    <asp:View ID="ListView" runat="server">
      <asp:GridView ID="ProductReviewGridView" runat="server" OnRowDataBound="ProductReviewGridView_RowDataBound" OnRowDeleting="ProductReviewGridView_RowDeleting" AutoGenerateColumns="false" DataKeyNames="ProductReviewID">
  <Columns>
    <asp:TemplateField><ItemTemplate><asp:HyperLink ID="EditHyperLink" runat="server" Text="Edit" /> <asp:LinkButton ID="DeleteLinkButton" runat="server" CommandName="Delete" CausesValidation="false" Text="Delete" /></ItemTemplate></asp:TemplateField>
    <asp:BoundField DataField="CreateDate" HeaderText="Date" />
    <asp:BoundField DataField="OverallRating" HeaderText="Rating" />
    <asp:BoundField HeaderText="User" />
    <asp:TemplateField HeaderText="Review"><ItemTemplate><asp:Label ID="TitleLabel" runat="server" /> <asp:Label ID="CommentLabel" runat="server" /></ItemTemplate></asp:TemplateField>
  </Columns>
      </asp:GridView>
      <asp:ObjectDataSource ID="ProductReviewObjectDataSource" runat="server" TypeName="Fenrotor.Business.Fenrotor.SolmeTec.ProductReviewController" SelectMethod="GetProductReviewsByProduct">
  <SelectParameters><asp:QueryStringParameter Name="productID" QueryStringField="ProductID" Type="Int32" /></SelectParameters>
      </asp:ObjectDataSource>
      <asp:HyperLink ID="AddHyperLink" runat="server" Text="Add" />
      <asp:HyperLink ID="ImportHyperLink" runat="server" Text="Import" />
      <asp:HyperLink ID="ExportViewHyperLink" runat="server" Text="ExportView" />
      <asp:HyperLink ID="ExportAllHyperLink" runat="server" Text="ExportAll" />
    </asp:View>
    <asp:View ID="DetailsView" runat="server">
      <fenrotor:BackControl ID="QuickBackControl" runat="server" />
      <fenrotor:BreadcrumbControl ID="BreadcrumbControl" runat="server" />
      <asp:Label ID="GeneralDetailsViewTabLabel" runat="server" />
      <asp:Panel ID="GeneralDetailsViewPanel" runat="server">
        <dnn:LabelControl ID="ProductReviewIDLabelControl" runat="server" Text="ProductReviewID" ControlName="ProductReviewIDLabel" />
        <asp:Label ID="ProductReviewIDLabel" runat="server" />
        <dnn:LabelControl ID="UserHostAddressLabelControl" runat="server" Text="UserHostAddress" ControlName="UserHostAddressLabel" />
        <asp:Label ID="UserHostAddressLabel" runat="server" />
        <dnn:LabelControl ID="ApprovedLabelControl" runat="server" Text="Approved" ControlName="ApprovedCheckBox" />
        <asp:CheckBox ID="ApprovedCheckBox" runat="server" />
        <dnn:LabelControl ID="OverallRatingLabelControl" runat="server" Text="OverallRating" ControlName="OverallRatingDnnRating" />
        <dnnweb:DnnRating ID="OverallRatingDnnRating" runat="server" />
        <dnn:LabelControl ID="TitleLabelControl" runat="server" Text="Title" ControlName="TitleTextBox" />
        <asp:RequiredFieldValidator ID="TitleRequiredFieldValidator" runat="server" ControlToValidate="TitleTextBox" Display="Dynamic" ErrorMessage="*" />
        <asp:TextBox ID="TitleTextBox" runat="server" />
        <dnn:LabelControl ID="CommentLabelControl" runat="server" Text="Comment" ControlName="CommentTextBox" />
        <asp:TextBox ID="CommentTextBox" runat="server" />
        <dnn:LabelControl ID="UserTypeLabelControl" runat="server" Text="UserType" ControlName="UserTypeRadioButtonList" />
        <asp:RadioButtonList ID="UserTypeRadioButtonList" runat="server" OnSelectedIndexChanged="UserTypeRadioButtonList_SelectedIndexChanged" AutoPostBack="true">
  <asp:ListItem Value="RegisteredUserView" Text="Registered user" />
  <asp:ListItem Value="AnonymousUserView" Text="Anonymous user" />
        </asp:RadioButtonList>
        <asp:MultiView ID="UserMultiView" runat="server">
          <asp:View ID="RegisteredUserView" runat="server">
            <dnn:LabelControl ID="UsernameLabelControl" runat="server" Text="Username" ControlName="UsernameTextBox" />
            <asp:RequiredFieldValidator ID="UsernameRequiredFieldValidator" runat="server" ControlToValidate="UsernameTextBox" Display="Dynamic" ErrorMessage="*" />
            <asp:TextBox ID="UsernameTextBox" runat="server" />
          </asp:View>
          <asp:View ID="AnonymousUserView" runat="server">
            <dnn:LabelControl ID="EmailLabelControl" runat="server" Text="Email" ControlName="EmailTextBox" />
            <asp:RegularExpressionValidator ID="EmailRegularExpressionValidator" runat="server" ControlToValidate="EmailTextBox" Display="Dynamic" ErrorMessage="*" ValidationExpression="^[^@\s]+@[^@\s]+\.[^@\s]+$" />
            <asp:TextBox ID="EmailTextBox" runat="server" />
            <dnn:LabelControl ID="FirstNameLabelControl" runat="server" Text="FirstName" ControlName="FirstNameTextBox" />
            <asp:TextBox ID="FirstNameTextBox" runat="server" />
            <dnn:LabelControl ID="LastNameLabelControl" runat="server" Text="LastName" ControlName="LastNameTextBox" />
            <asp:TextBox ID="LastNameTextBox" runat="server" />
          </asp:View>
        </asp:MultiView>
      </asp:Panel>
      <asp:LinkButton ID="SaveLinkButton" runat="server" OnClick="SaveLinkButton_Click" Text="Save" />
      <asp:LinkButton ID="SaveAndBackLinkButton" runat="server" Text="SaveAndBack" OnClick="SaveLinkButton_Click" CommandArgument="SaveAndBack" />
      <fenrotor:BackControl ID="BackControl1" runat="server" />
    </asp:View>
  </asp:MultiView>
</ContentTemplate></asp:UpdatePanel>
