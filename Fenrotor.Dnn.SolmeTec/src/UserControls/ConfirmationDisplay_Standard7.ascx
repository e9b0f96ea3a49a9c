<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.Portals._default.Display.Confirmation.Standard7.Display" %>
<%@ Register TagPrefix="dnn" Namespace="DotNetNuke.UI.UserControls" Assembly="DotNetNuke" %>
<div>
  <asp:LinkButton ID="ViewCartNavigationLinkButton" runat="server" Text="View Cart" CausesValidation="false" />
  <asp:LinkButton ID="BillingAndShippingNavigationLinkButton" runat="server" Text="Billing and Shipping" CausesValidation="false" />
  <asp:LinkButton ID="PlaceOrderNavigationLinkButton" runat="server" Text="Place Order" CausesValidation="false" />
  <asp:LinkButton ID="ConfirmationNavigationLinkButton" runat="server" Text="Confirmation" CausesValidation="false" />
</div>
<asp:Label ID="SummaryLabel" runat="server" />
<asp:Panel ID="ConfirmationPanel" runat="server">
  <asp:Label ID="OrderConfirmationSectionLabel" runat="server" Text="Order Confirmation" />
  <asp:Label ID="ConfirmationMessageLabel" runat="server" />
  <div>
    <dnn:LabelControl ID="OrderNumberLabelControl" runat="server" Text="Order Number" />
    <asp:Label ID="OrderNumberReceiptLabel" runat="server" />
  </div>
  <asp:Panel ID="PurchaseOrderPanel" runat="server">
    <dnn:LabelControl ID="PurchaseOrderNumberLabelControl" runat="server" Text="Purchase Order Number" />
    <asp:Label ID="PurchaseOrderNumberReceiptLabel" runat="server" />
  </asp:Panel>
  <div>
    <dnn:LabelControl ID="OrderDateLabelControl" runat="server" Text="Order Date" />
    <asp:Label ID="OrderDateReceiptLabel" runat="server" />
  </div>
  <div>
    <dnn:LabelControl ID="BillToLabelControl" runat="server" Text="Bill To" />
    <asp:Label ID="BillToReceiptLabel" runat="server" />
  </div>
  <div>
    <dnn:LabelControl ID="ShipToLabelControl" runat="server" Text="Ship To" />
    <asp:Label ID="ShipToReceiptLabel" runat="server" />
  </div>
  <asp:GridView ID="SalesOrderDetailReceiptGridView" runat="server" AutoGenerateColumns="false" DataKeyNames="ID">
    <Columns>
      <asp:TemplateField HeaderText="Product">
        <ItemTemplate>
          <asp:HyperLink ID="ProductHyperLink" runat="server" NavigateUrl='<%# Eval("URL") %>' Text='<%# Eval("Name") %>' />
          <asp:Literal ID="OptionsLiteral" runat="server" Text='<%# Eval("Options") %>' />
        </ItemTemplate>
      </asp:TemplateField>
      <asp:BoundField HeaderText="Price" DataField="Price" HtmlEncode="false" />
      <asp:BoundField HeaderText="Quantity" DataField="Quantity" />
      <asp:BoundField HeaderText="Total" DataField="TotalPrice" HtmlEncode="false" />
    </Columns>
  </asp:GridView>
  <asp:Label ID="CheckoutDynamicFormResultLabel" runat="server" />
  <div>
    <dnn:LabelControl ID="TotalSalesOrderDetailDiscountLabelControl" runat="server" Text="Item Discounts" />
    <asp:Label ID="TotalSalesOrderDetailDiscountReceiptLabel" runat="server" />
  </div>
  <div>
    <dnn:LabelControl ID="SubTotalLabelControl" runat="server" Text="Subtotal" />
    <asp:Label ID="SubTotalReceiptLabel" runat="server" />
  </div>
  <div>
    <dnn:LabelControl ID="ShippingLabelControl" runat="server" Text="Shipping" />
    <asp:Label ID="ShippingReceiptLabel" runat="server" />
  </div>
  <div>
    <dnn:LabelControl ID="HandlingLabelControl" runat="server" Text="Handling" />
    <asp:Label ID="HandlingReceiptLabel" runat="server" />
  </div>
  <div>
    <dnn:LabelControl ID="TaxesLabelControl" runat="server" Text="Taxes" />
    <asp:Label ID="TaxesReceiptLabel" runat="server" />
  </div>
  <div>
    <dnn:LabelControl ID="TotalDiscountLabelControl" runat="server" Text="Total Savings" />
    <asp:Label ID="TotalDiscountReceiptLabel" runat="server" />
  </div>
  <div>
    <dnn:LabelControl ID="TotalLabelControl" runat="server" Text="Total" />
    <asp:Label ID="TotalReceiptLabel" runat="server" />
  </div>
</asp:Panel>
