<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.ZenvaRel.CopyTopicControl" %>
<%@ Register TagPrefix="dnn" Namespace="DotNetNuke.UI.UserControls" Assembly="DotNetNuke" %>
<asp:PlaceHolder ID="MessagePlaceHolder" runat="server" />
<dnn:LabelControl ID="TopicIDLabelControl" runat="server" Text="Topic ID" />
<asp:Label ID="TopicIDLabel" runat="server" />
<dnn:LabelControl ID="IncludeSubTopicLabelControl" runat="server" ControlName="IncludeSubTopicCheckBox" Text="Include sub-topics" />
<asp:CheckBox ID="IncludeSubTopicCheckBox" runat="server" />
<dnn:LabelControl ID="UpdateTokensLabelControl" runat="server" ControlName="UpdateTokensCheckBox" Text="Update topic references" />
<asp:CheckBox ID="UpdateTokensCheckBox" runat="server" />
<asp:LinkButton ID="SaveLinkButton" runat="server" Text="Copy" OnClick="SaveLinkButton_Click" />
<asp:LinkButton ID="CancelLinkButton" runat="server" Text="Cancel" CausesValidation="false" OnClick="CancelLinkButton_Click" />
