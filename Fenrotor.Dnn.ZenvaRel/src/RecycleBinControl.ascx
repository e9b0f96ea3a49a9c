<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.ZenvaRel.RecycleBinControl" %>
<%@ Register TagPrefix="dnn" Namespace="DotNetNuke.UI.UserControls" Assembly="DotNetNuke" %>
<asp:PlaceHolder ID="MessagePlaceHolder" runat="server" />
<dnn:LabelControl ID="TopicLabelControl" runat="server" ControlName="TopicListBox" Text="Deleted topics" />
<asp:ListBox ID="TopicListBox" runat="server" SelectionMode="Multiple" />
<asp:LinkButton ID="RecoverLinkButton" runat="server" Text="Recover" OnClick="RecoverLinkButton_Click" />
<asp:LinkButton ID="DeleteLinkButton" runat="server" Text="Delete" OnClick="DeleteLinkButton_Click" />
<asp:LinkButton ID="EmptyLinkButton" runat="server" Text="Empty" OnClick="EmptyLinkButton_Click" />
<asp:LinkButton ID="CancelLinkButton" runat="server" Text="Cancel" OnClick="CancelLinkButton_Click" />
