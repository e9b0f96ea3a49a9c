<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.ZenvaRel.WikiSearchView" %>
<asp:Panel ID="SearchFormPanel" runat="server" DefaultButton="SearchLinkButton">
  <asp:TextBox ID="QueryTextBox" runat="server" />
  <asp:LinkButton ID="SearchLinkButton" runat="server" Text="Search" OnClick="SearchLinkButton_Click" />
</asp:Panel>
