<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.Portals._default.Display.Cart.Standard7.Display" %>
<%@ Register TagPrefix="dnn" Namespace="DotNetNuke.UI.UserControls" Assembly="DotNetNuke" %>
<%@ Register TagPrefix="dnnweb" Namespace="DotNetNuke.Web.UI.WebControls" Assembly="DotNetNuke" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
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
          <asp:Literal ID="ProductNameLiteral" runat="server" Text='<%# Eval("ProductName") %>' />
          <asp:HyperLink ID="ProductDetailUrlHyperLink" runat="server" NavigateUrl='<%# Eval("ProductDetailUrl") %>' Text="Product Detail Url" />
          <asp:Literal ID="ProductVariantNameLiteral" runat="server" Text='<%# Eval("ProductVariantName") %>' />
          <asp:Literal ID="PriceLiteral" runat="server" Text='<%# Eval("Price") %>' />
          <asp:Literal ID="RecurringIntervalLiteral" runat="server" Text='<%# Eval("RecurringInterval") %>' />
          <asp:Literal ID="TotalAmountLiteral" runat="server" Text='<%# Eval("TotalAmount") %>' />
          <telerik:RadNumericTextBox ID="QuantityRadNumericTextBox" runat="server" Text='<%# Eval("Quantity") %>' />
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
<dnnweb:DnnRadButton ID="CheckoutDnnRadButton" runat="server" OnClick="CheckoutDnnRadButton_Click" Text="Checkout" />
<asp:Label ID="SummaryLabel" runat="server" />
