<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard.Display" %>
<asp:ListView ID="ProductVariantSelectionListView" runat="server" DataKeyNames="ProductVariantGroupID,ProductVariantGroupFieldType" OnItemDataBound="ProductVariantSelectionListView_ItemDataBound">
  <LayoutTemplate><div class="ProductVariantSelection"><asp:PlaceHolder ID="itemPlaceholder" runat="server" /></div></LayoutTemplate>
  <ItemTemplate>
    <div class="ProductVariantGroup">
      <span title="<%# Eval("HelpText") %>"><%# Eval("Name") %></span>
      <asp:DropDownList ID="ddlProductVariantGroupOptionList" runat="server" Visible="false" />
      <asp:RadioButtonList ID="rblProductVariantGroupOptionList" runat="server" Visible="false" />
      <asp:BulletedList ID="blProductVariantGroupOptionList" runat="server" Visible="false" DisplayMode="HyperLink" />
    </div>
  </ItemTemplate>
</asp:ListView>
