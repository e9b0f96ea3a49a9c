<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.ProductInventoryControl" %>
<%@ Register TagPrefix="fenrotor" TagName="BackControl" Src="~/controls/BackControl.ascx" %>
<%@ Register TagPrefix="fenrotor" TagName="BreadcrumbControl" Src="~/controls/BreadcrumbControl.ascx" %>
<asp:UpdatePanel ID="UpdatePanel1" runat="server"><ContentTemplate>
  <asp:PlaceHolder ID="MessagePlaceHolder" runat="server" />
  <fenrotor:BackControl ID="QuickBackControl" runat="server" />
  <fenrotor:BreadcrumbControl ID="BreadcrumbControl" runat="server" />
  <asp:Label ID="ProductVariantIDLabel" runat="server" />
  <asp:HyperLink ID="ExportViewHyperLink" runat="server" Text="ExportView" />
  <asp:HyperLink ID="ExportAllHyperLink" runat="server" Text="ExportAll" />
  <asp:HyperLink ID="ImportHyperLink" runat="server" Text="Import" />
  <asp:GridView ID="ProductInventoryGridView" runat="server" AutoGenerateColumns="false" DataKeyNames="WarehouseID">
  <Columns>
    <asp:BoundField DataField="WarehouseName" HeaderText="Warehouse" />
    <asp:BoundField DataField="WarehouseAddress" HeaderText="Address" />
    <asp:TemplateField HeaderText="Inventory"><ItemTemplate><asp:TextBox ID="InventoryTextBox" runat="server" Text='<%# Eval("Inventory") %>' /></ItemTemplate></asp:TemplateField>
    <asp:TemplateField HeaderText="Min inventory"><ItemTemplate><asp:TextBox ID="MinInventoryTextBox" runat="server" Text='<%# Eval("MinInventory") %>' /></ItemTemplate></asp:TemplateField>
    <asp:TemplateField HeaderText="Max inventory"><ItemTemplate><asp:TextBox ID="MaxInventoryTextBox" runat="server" Text='<%# Eval("MaxInventory") %>' /></ItemTemplate></asp:TemplateField>
  </Columns>
  </asp:GridView>
  <fenrotor:BackControl ID="BackControl" runat="server" />
  <asp:LinkButton ID="SaveLinkButton" runat="server" OnClick="SaveLinkButton_Click" Text="Save" />
  <asp:LinkButton ID="SaveAndBackLinkButton" runat="server" Text="SaveAndBack" OnClick="SaveLinkButton_Click" CommandArgument="saveandback" />
</ContentTemplate></asp:UpdatePanel>
