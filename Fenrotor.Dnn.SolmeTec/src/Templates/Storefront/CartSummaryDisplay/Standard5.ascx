<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.Portals._default.Display.CartSummary.Standard5.Display" %>
<%@ Register TagPrefix="dnn" Namespace="DotNetNuke.UI.UserControls" Assembly="DotNetNuke" %>
<asp:HyperLink ID="ViewCartHyperLink" runat="server" Text="View Cart" />
<dnn:LabelControl ID="SalesOrderDetailCountLabelControl" runat="server" Text="Sales Order Detail Count" />
<asp:Label ID="SalesOrderDetailCountLabel" runat="server" />
<asp:Label ID="CartModifiedMessageLabel" runat="server" />
<asp:Panel ID="CartDetailViewPanel" runat="server">
  <asp:GridView ID="SalesOrderDetailGridView" runat="server" DataKeyNames="SalesOrderDetailID" AutoGenerateColumns="false">
    <Columns>
      <asp:TemplateField>
        <ItemTemplate>
          <asp:HyperLink ID="ProductDetailUrlHyperLink" runat="server" NavigateUrl='<%# Eval("ProductDetailUrl") %>' Text="Product Detail Url" />
          <asp:Image ID="ImageLinkUrlImage" runat="server" ImageUrl='<%# Eval("ImageLinkUrl") %>' />
          <asp:Image ID="ImageUrlImage" runat="server" ImageUrl='<%# Eval("ImageUrl") %>' />
          <asp:Literal ID="ImageAlternateTextLiteral" runat="server" Text='<%# Eval("ImageAlternateText") %>' />
          <asp:Literal ID="ProductVariantNameLiteral" runat="server" Text='<%# Eval("ProductVariantName") %>' />
          <asp:Literal ID="PriceLiteral" runat="server" Text='<%# Eval("Price") %>' />
          <asp:Literal ID="TotalAmountLiteral" runat="server" Text='<%# Eval("TotalAmount") %>' />
        </ItemTemplate>
      </asp:TemplateField>
    </Columns>
  </asp:GridView>
</asp:Panel>
<asp:Panel ID="TotalAmountPanel" runat="server">
  <dnn:LabelControl ID="SubTotalLabelControl" runat="server" Text="Sub Total" />
  <asp:Label ID="SubTotalLabel" runat="server" />
</asp:Panel>
<asp:Panel ID="RewardsPointQualifiedPanel" runat="server">
  <dnn:LabelControl ID="RewardsPointQualifiedLabelControl" runat="server" Text="Rewards Point Qualified" />
  <asp:Label ID="RewardsPointQualifiedLabel" runat="server" />
</asp:Panel>
<asp:HyperLink ID="EditCartHyperLink" runat="server" Text="Edit Cart" />
<asp:HyperLink ID="CheckoutHyperLink" runat="server" Text="Checkout" />
<asp:Label ID="PaymentAcceptanceMarkLabel" runat="server" />
