<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.Portals._default.Display.Cart.Standard6.Display" %>
<%@ Register TagPrefix="dnn" Namespace="DotNetNuke.UI.UserControls" Assembly="DotNetNuke" %>
<%@ Register TagPrefix="dnnweb" Namespace="DotNetNuke.Web.UI.WebControls" Assembly="DotNetNuke" %>
<div>
  <asp:LinkButton ID="ViewCartNavigationLinkButton" runat="server" Text="View Cart" CausesValidation="false" />
  <asp:LinkButton ID="BillingAndShippingNavigationLinkButton" runat="server" Text="Billing and Shipping" CausesValidation="false" />
  <asp:LinkButton ID="PlaceOrderNavigationLinkButton" runat="server" Text="Place Order" CausesValidation="false" />
  <asp:LinkButton ID="ConfirmationNavigationLinkButton" runat="server" Text="Confirmation" CausesValidation="false" />
</div>
<asp:Label ID="SummaryLabel" runat="server" />
<asp:Panel ID="CartDetailViewPanel" runat="server">
  <asp:Label ID="ViewCartSectionLabel" runat="server" Text="Shopping Cart" />
  <asp:GridView ID="SalesOrderDetailGridView" runat="server" AutoGenerateColumns="false" DataKeyNames="SalesOrderDetailID"
    OnSelectedIndexChanged="SalesOrderDetailGridView_SelectedIndexChanged" OnRowDeleting="SalesOrderDetailGridView_RowDeleting">
    <Columns>
      <asp:TemplateField HeaderText="Product">
        <ItemTemplate>
          <asp:HyperLink ID="ProductHyperLink" runat="server" NavigateUrl='<%# Eval("ProductUrl") %>' Text='<%# Eval("ProductName") %>' />
          <asp:Label ID="DynamicFormResultsLabel" runat="server" Text='<%# Server.HtmlEncode(System.Convert.ToString(Eval("DynamicFormResults"))) %>' />
        </ItemTemplate>
      </asp:TemplateField>
      <asp:BoundField HeaderText="Price" DataField="UnitPrice" HtmlEncode="false" />
      <asp:TemplateField HeaderText="Quantity">
        <ItemTemplate>
          <dnnweb:DnnNumericTextBox ID="QuantityDnnNumericTextBox" runat="server" MinValue="1" Text='<%# Eval("Quantity") %>' />
          <asp:LinkButton ID="UpdateLinkButton" runat="server" CommandName="Select" Text="Update" />
          <asp:LinkButton ID="DeleteLinkButton" runat="server" CommandName="Delete" Text="Remove" CausesValidation="false" />
        </ItemTemplate>
      </asp:TemplateField>
      <asp:BoundField HeaderText="Total" DataField="TotalPrice" HtmlEncode="false" />
    </Columns>
  </asp:GridView>
  <asp:Label ID="CheckoutDynamicFormResultLabel" runat="server" />
  <div>
    <dnn:LabelControl ID="SubTotalLabelControl" runat="server" Text="Subtotal" />
    <asp:Label ID="SubTotalLabel" runat="server" />
  </div>
  <div>
    <dnn:LabelControl ID="TaxesLabelControl" runat="server" Text="Taxes" />
    <asp:Label ID="TaxesLabel" runat="server" />
  </div>
  <div>
    <dnn:LabelControl ID="TotalLabelControl" runat="server" Text="Total" />
    <asp:Label ID="TotalLabel" runat="server" />
  </div>
</asp:Panel>
<asp:Label ID="EmptyCartLabel" runat="server" Text="Your cart is empty." Visible="false" />
<asp:HyperLink ID="ContinueShoppingHyperLink" runat="server" Text="Continue Shopping" />
<dnnweb:DnnRadButton ID="CheckoutDnnRadButton" runat="server" Text="Checkout" OnClick="CheckoutDnnRadButton_Click" />
