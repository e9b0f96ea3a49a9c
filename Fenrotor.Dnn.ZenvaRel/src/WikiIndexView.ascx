<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.ZenvaRel.WikiIndexView" %>
<asp:UpdatePanel ID="UpdatePanel1" runat="server">
  <ContentTemplate>
    <asp:Panel ID="IndexPanel" runat="server" CssClass="wiki-index" />
    <asp:Panel ID="Panel1" runat="server">
      <asp:HiddenField ID="IndexSourceIDHiddenField" runat="server" />
      <asp:HiddenField ID="IndexDestinationIDHiddenField" runat="server" />
      <asp:HiddenField ID="IndexDropPositionHiddenField" runat="server" />
      <asp:LinkButton ID="IndexDroppedLinkButton" runat="server" OnClick="IndexDroppedLinkButton_Click" />
    </asp:Panel>
  </ContentTemplate>
</asp:UpdatePanel>
