<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.ZenvaRel.TopicControl" %>
<%@ Register TagPrefix="dnn" Namespace="DotNetNuke.UI.UserControls" Assembly="DotNetNuke" %>
<%@ Register TagPrefix="wiki" TagName="TopicDropDownList" Src="TopicDropDownList.ascx" %>
<asp:PlaceHolder ID="MessagePlaceHolder" runat="server" />
<asp:Panel ID="TopicPanel" runat="server">
  <dnn:LabelControl ID="TopicIDLabelControl" runat="server" Text="Topic ID" />
  <asp:Label ID="TopicIDLabel" runat="server" />
  <dnn:LabelControl ID="ParentTopicIDLabelControl" runat="server" Text="Parent topic" />
  <wiki:TopicDropDownList ID="ParentTopicIDDropDownList" runat="server" ShowEmptyRoot="true" />
  <dnn:LabelControl ID="NameLabelControl" runat="server" ControlName="NameTextBox" Text="Name" />
  <asp:TextBox ID="NameTextBox" runat="server" />
  <asp:RequiredFieldValidator ID="NameRequiredFieldValidator" runat="server" ControlToValidate="NameTextBox" Display="Dynamic" ErrorMessage="Required" />
  <dnn:LabelControl ID="DisplayOrderLabelControl" runat="server" ControlName="DisplayOrderTextBox" Text="Display order" />
  <asp:TextBox ID="DisplayOrderTextBox" runat="server" />
  <asp:RequiredFieldValidator ID="DisplayOrderRequiredFieldValidator" runat="server" ControlToValidate="DisplayOrderTextBox" Display="Dynamic" ErrorMessage="Required" />
  <dnn:LabelControl ID="PublishedLabelControl" runat="server" ControlName="PublishedCheckBox" Text="Published" />
  <asp:CheckBox ID="PublishedCheckBox" runat="server" />
  <dnn:LabelControl ID="EnabledLabelControl" runat="server" ControlName="EnabledCheckBox" Text="Enabled" />
  <asp:CheckBox ID="EnabledCheckBox" runat="server" />
  <dnn:LabelControl ID="ExpandedLabelControl" runat="server" ControlName="ExpandedCheckBox" Text="Expanded" />
  <asp:CheckBox ID="ExpandedCheckBox" runat="server" />
  <dnn:LabelControl ID="TopicSelectorLabelControl" runat="server" Text="Link to topic" />
  <wiki:TopicDropDownList ID="TopicDropDownListControl" runat="server" />
  <dnn:LabelControl ID="TopicContentLabelControl" runat="server" Text="Content" />
  <dnn:TextEditor ID="TopicContentTextEditor" runat="server" />
  <dnn:LabelControl ID="AllowCommentLabelControl" runat="server" ControlName="AllowCommentCheckBox" Text="Allow comments" />
  <asp:CheckBox ID="AllowCommentCheckBox" runat="server" />
  <dnn:LabelControl ID="LockCommentLabelControl" runat="server" ControlName="LockCommentCheckBox" Text="Lock comments" />
  <asp:CheckBox ID="LockCommentCheckBox" runat="server" />
  <dnn:LabelControl ID="UrlNameLabelControl" runat="server" ControlName="UrlNameTextBox" Text="URL name" />
  <asp:TextBox ID="UrlNameTextBox" runat="server" />
  <dnn:LabelControl ID="PageTitleLabelControl" runat="server" ControlName="PageTitleTextBox" Text="Page title" />
  <asp:TextBox ID="PageTitleTextBox" runat="server" />
  <dnn:LabelControl ID="MetaKeywordsLabelControl" runat="server" ControlName="MetaKeywordsTextBox" Text="Meta keywords" />
  <asp:TextBox ID="MetaKeywordsTextBox" runat="server" />
  <dnn:LabelControl ID="MetaDescriptionLabelControl" runat="server" ControlName="MetaDescriptionTextBox" Text="Meta description" />
  <asp:TextBox ID="MetaDescriptionTextBox" runat="server" />
  <dnn:LabelControl ID="ChangeNotesLabelControl" runat="server" ControlName="ChangeNotesTextBox" Text="Change notes" />
  <asp:TextBox ID="ChangeNotesTextBox" runat="server" />
</asp:Panel>
<asp:LinkButton ID="SaveLinkButton" runat="server" Text="Save" OnClick="SaveLinkButton_Click" />
<asp:LinkButton ID="DeleteLinkButton" runat="server" Text="Delete" CausesValidation="false" OnClick="DeleteLinkButton_Click" />
<asp:LinkButton ID="CancelLinkButton" runat="server" Text="Cancel" CausesValidation="false" OnClick="CancelLinkButton_Click" />
