<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.Portals._default.Display.Cart.Standard9.Display" %>
<%@ Register TagPrefix="dnn" Namespace="DotNetNuke.UI.UserControls" Assembly="DotNetNuke" %>
<%@ Register TagPrefix="dnnweb" Namespace="DotNetNuke.Web.UI.WebControls" Assembly="DotNetNuke" %>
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
          <asp:Image ID="GalleryUrlImage" runat="server" ImageUrl='<%# Eval("GalleryUrl") %>' />
          <asp:Literal ID="GalleryAlternateTextLiteral" runat="server" Text='<%# Eval("GalleryAlternateText") %>' />
          <asp:HyperLink ID="DetailNavigateUrlHyperLink" runat="server" NavigateUrl='<%# Eval("DetailNavigateUrl") %>' Text="Detail Navigate Url" />
          <asp:Literal ID="DescriptionLiteral" runat="server" Text='<%# Eval("Description") %>' />
          <asp:Literal ID="DynamicFormResultLiteral" runat="server" Text='<%# Eval("DynamicFormResult") %>' />
          <asp:Literal ID="PackLiteral" runat="server" Text='<%# Eval("Pack") %>' />
          <asp:Literal ID="PriceLiteral" runat="server" Text='<%# Eval("Price") %>' />
          <asp:Literal ID="TotalLiteral" runat="server" Text='<%# Eval("Total") %>' />
          <dnnweb:DnnNumericTextBox ID="QuantityTextBox" runat="server" Text='<%# Eval("Quantity") %>' />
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
<asp:Label ID="EmptyCartLabel" runat="server" Text="Empty Cart" />
<asp:HyperLink ID="ContinueShoppingHyperLink" runat="server" Text="Continue Shopping" />
<asp:LinkButton ID="CheckoutLinkButton" runat="server" OnClick="CheckoutLinkButton_Click" Text="Checkout" />
