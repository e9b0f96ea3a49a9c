<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductSearch.Standard2.Display" %>
<asp:Panel ID="SearchFormPanel" runat="server" CssClass="ProductSearch" DefaultButton="SearchLinkButton">
  <asp:TextBox ID="QueryTextBox" runat="server" />
  <asp:LinkButton ID="SearchLinkButton" runat="server" Text="Search" CausesValidation="false" OnClick="SearchLinkButton_Click" />
</asp:Panel>
