<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.AlviDex.ImpersonatorRestoreView" %>
<asp:Panel ID="MainPanel" runat="server">
  <asp:Image ID="Image1" runat="server" />
  <asp:LinkButton ID="RestoreLinkButton" runat="server" Text="Restore" OnClick="RestoreLinkButton_Click" />
</asp:Panel>
