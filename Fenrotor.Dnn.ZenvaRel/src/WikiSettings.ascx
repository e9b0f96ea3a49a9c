<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.ZenvaRel.WikiSettings" %>
<%@ Register TagPrefix="dnn" Namespace="DotNetNuke.UI.UserControls" Assembly="DotNetNuke" %>
<%@ Register TagPrefix="fenrotor" TagName="LicenseSetControl" Src="~/controls/LicenseSetControl.ascx" %>
<asp:PlaceHolder ID="MessagePlaceHolder" runat="server" />
<asp:Panel ID="SettingsPanel" runat="server">
  <dnn:LabelControl ID="TopicNotificationActiveLabelControl" runat="server" ControlName="TopicNotificationActiveCheckBox" Text="Topic notifications" />
  <asp:CheckBox ID="TopicNotificationActiveCheckBox" runat="server" />
  <dnn:LabelControl ID="WelcomeGuideLabelControl" runat="server" Text="Welcome guide" />
  <dnn:TextEditor ID="WelcomeGuideTextEditor" runat="server" />
  <dnn:LabelControl ID="CommentActiveLabelControl1" runat="server" ControlName="CommentActiveCheckBox" Text="Comments" />
  <asp:CheckBox ID="CommentActiveCheckBox" runat="server" />
  <dnn:LabelControl ID="CommentAnonymousActiveLabelControl" runat="server" ControlName="CommentAnonymousActiveCheckBox" Text="Anonymous comments" />
  <asp:CheckBox ID="CommentAnonymousActiveCheckBox" runat="server" />
  <dnn:LabelControl ID="CommentModerationActiveLabelControl" runat="server" ControlName="CommentModerationActiveCheckBox" Text="Comment moderation" />
  <asp:CheckBox ID="CommentModerationActiveCheckBox" runat="server" />
  <dnn:LabelControl ID="CommentNotificationActiveLabelControl" runat="server" ControlName="CommentNotificationActiveCheckBox" Text="Comment notifications" />
  <asp:CheckBox ID="CommentNotificationActiveCheckBox" runat="server" />
  <dnn:LabelControl ID="TopicVersionActiveLabelControl" runat="server" ControlName="TopicVersionActiveCheckBox" Text="Keep versions" />
  <asp:CheckBox ID="TopicVersionActiveCheckBox" runat="server" />
  <dnn:LabelControl ID="TopicVersionMaxItemsLabelControl" runat="server" ControlName="TopicVersionMaxItemsTextBox" Text="Versions kept" />
  <asp:TextBox ID="TopicVersionMaxItemsTextBox" runat="server" />
  <asp:RangeValidator ID="TopicVersionMaxItemsRangeValidator" runat="server" ControlToValidate="TopicVersionMaxItemsTextBox" Type="Integer" MinimumValue="0" MaximumValue="1000" Display="Dynamic" ErrorMessage="0 to 1000" />
  <dnn:LabelControl ID="MachineActiveLabelControl" runat="server" ControlName="MachineActiveCheckBox" Text="AI answers" />
  <asp:CheckBox ID="MachineActiveCheckBox" runat="server" />
  <dnn:LabelControl ID="MachineProviderLabelControl" runat="server" ControlName="MachineProviderDropDownList" Text="AI provider" />
  <asp:DropDownList ID="MachineProviderDropDownList" runat="server">
    <asp:ListItem Value="" Text="" />
    <asp:ListItem Value="OpenAI" Text="OpenAI" />
  </asp:DropDownList>
  <dnn:LabelControl ID="MachineProvidersOpenAIAPIKeyLabelControl" runat="server" ControlName="MachineProvidersOpenAIAPIKeyTextBox" Text="OpenAI API key" />
  <asp:TextBox ID="MachineProvidersOpenAIAPIKeyTextBox" runat="server" />
  <dnn:LabelControl ID="LabelControl1" runat="server" ControlName="ReindexLinkButton" Text="Search index" />
  <asp:LinkButton ID="ReindexLinkButton" runat="server" Text="Reindex" OnClick="ReindexLinkButton_Click" />
</asp:Panel>
<fenrotor:LicenseSetControl ID="LicenseSetControl" runat="server" />
