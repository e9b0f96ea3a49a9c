<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.Portals._default.Display.Cart.Standard11.Display" %>
<%@ Register TagPrefix="dnn" Namespace="DotNetNuke.UI.UserControls" Assembly="DotNetNuke" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<asp:Panel ID="CartPanel" runat="server" />
<asp:PlaceHolder ID="MessagePlaceHolder" runat="server" />
<asp:LinkButton ID="ViewCartNavigationLinkButton" runat="server" Text="View Cart" />
<asp:LinkButton ID="BillingAndShippingNavigationLinkButton" runat="server" Text="Billing And Shipping" />
<asp:LinkButton ID="PlaceOrderNavigationLinkButton" runat="server" Text="Place Order" />
<asp:LinkButton ID="ConfirmationNavigationLinkButton" runat="server" Text="Confirmation" />
<asp:Panel ID="CartDetailViewPanel" runat="server">
  <asp:Label ID="ViewCartSectionLabel" runat="server" Text="View Cart" />
  <asp:GridView ID="SalesOrderDetailGridView" runat="server" OnSelectedIndexChanged="SalesOrderDetailGridView_SelectedIndexChanged" OnRowDeleting="SalesOrderDetailGridView_RowDeleting" DataKeyNames="SalesOrderDetailID" AutoGenerateColumns="false">
    <Columns>
      <asp:TemplateField>
        <ItemTemplate>
          <asp:HyperLink ID="DetailUrlHyperLink" runat="server" NavigateUrl='<%# Eval("DetailUrl") %>' Text="Detail Url" />
          <asp:Image ID="ThumbnailImageUrlImage" runat="server" ImageUrl='<%# Eval("ThumbnailImageUrl") %>' />
          <asp:Literal ID="AlternateTextLiteral" runat="server" Text='<%# Eval("AlternateText") %>' />
          <asp:Literal ID="ProductVariantLiteral" runat="server" Text='<%# Eval("ProductVariant") %>' />
          <asp:Literal ID="DynamicFormLiteral" runat="server" Text='<%# Eval("DynamicForm") %>' />
          <asp:Literal ID="ChildProductVariantLiteral" runat="server" Text='<%# Eval("ChildProductVariant") %>' />
          <asp:Literal ID="UnitPriceLiteral" runat="server" Text='<%# Eval("UnitPrice") %>' />
          <asp:Literal ID="ProductVariantWeightLiteral" runat="server" Text='<%# Eval("ProductVariantWeight") %>' />
          <asp:Literal ID="PriceBreaksLiteral" runat="server" Text='<%# Eval("PriceBreaks") %>' />
          <telerik:RadNumericTextBox ID="ProductVariantQuantityNumericTextBox" runat="server" Text='<%# Eval("ProductVariantQuantity") %>' />
          <asp:LinkButton ID="DeleteLinkButton" runat="server" CommandName="Delete" Text="Remove" CausesValidation="false" />
          <asp:LinkButton ID="UpdateLinkButton" runat="server" CommandName="Select" Text="Update" />
        </ItemTemplate>
      </asp:TemplateField>
    </Columns>
  </asp:GridView>
  <asp:Literal ID="CheckoutDynamicFormResultLiteral" runat="server" />
  <dnn:LabelControl ID="SubTotalLabelControl" runat="server" Text="Sub Total" />
  <asp:Label ID="SubTotalLabel" runat="server" />
  <dnn:LabelControl ID="TaxesLabelControl" runat="server" Text="Taxes" />
  <asp:Label ID="TaxesLabel" runat="server" />
  <dnn:LabelControl ID="TotalLabelControl" runat="server" Text="Total" />
  <asp:Label ID="TotalLabel" runat="server" />
</asp:Panel>
<asp:Panel ID="RewardsPointQualifiedPanel" runat="server">
  <dnn:LabelControl ID="RewardsPointQualifiedLabelControl" runat="server" Text="Rewards Point Qualified" />
  <asp:Label ID="RewardsPointQualifiedLabel" runat="server" />
</asp:Panel>
<asp:Label ID="EmptyCartLabel" runat="server" Text="Empty Cart" />
<asp:HyperLink ID="ContinueShoppingHyperLink" runat="server" Text="Continue Shopping" />
<asp:LinkButton ID="ResetCartLinkButton" runat="server" OnClick="ResetCartLinkButton_Click" Text="Reset Cart" />
<asp:LinkButton ID="CheckoutLinkButton" runat="server" OnClick="CheckoutLinkButton_Click" Text="Checkout" />
