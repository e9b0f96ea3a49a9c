<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.ProductVariantCheckBoxListControl" %>
<asp:Panel ID="SearchPanel" runat="server">
  <asp:TextBox ID="QueryTextBox" runat="server" />
  <asp:LinkButton ID="SearchLinkButton" runat="server" OnClick="SearchLinkButton_Click" Text="Search" />
</asp:Panel>
<asp:Panel ID="ProductVariantPanel" runat="server">
  <asp:CheckBoxList ID="ProductVariantCheckBoxList" runat="server" OnSelectedIndexChanged="CategoryCheckBoxList_SelectedIndexChanged" />
</asp:Panel>
