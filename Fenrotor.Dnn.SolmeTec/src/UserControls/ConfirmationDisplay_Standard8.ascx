<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.Portals._default.Display.Confirmation.Standard8.Display" %>
<%@ Register TagPrefix="dnn" Namespace="DotNetNuke.UI.UserControls" Assembly="DotNetNuke" %>
<asp:LinkButton ID="ViewCartNavigationLinkButton" runat="server" Text="View Cart" />
<asp:LinkButton ID="BillingAndShippingNavigationLinkButton" runat="server" Text="Billing And Shipping" />
<asp:LinkButton ID="PlaceOrderNavigationLinkButton" runat="server" Text="Place Order" />
<asp:LinkButton ID="ConfirmationNavigationLinkButton" runat="server" Text="Confirmation" />
<asp:Panel ID="ConfirmationPanel" runat="server">
  <asp:Label ID="OrderConfirmationSectionLabel" runat="server" Text="Order Confirmation" />
  <asp:Label ID="ConfirmationMessageLabel" runat="server" />
  <dnn:LabelControl ID="OrderNumberLabelControl" runat="server" Text="Order Number" />
  <asp:Label ID="OrderNumberReceiptLabel" runat="server" />
  <asp:Panel ID="PurchaseOrderPanel" runat="server">
    <dnn:LabelControl ID="PurchaseOrderNumberLabelControl" runat="server" Text="Purchase Order Number" />
    <asp:Label ID="PurchaseOrderNumberReceiptLabel" runat="server" />
  </asp:Panel>
  <dnn:LabelControl ID="OrderDateLabelControl" runat="server" Text="Order Date" />
  <asp:Label ID="OrderDateReceiptLabel" runat="server" />
  <dnn:LabelControl ID="BillToLabelControl" runat="server" Text="Bill To" />
  <dnn:LabelControl ID="ShipToLabelControl" runat="server" Text="Ship To" />
  <asp:Label ID="BillToReceiptLabel" runat="server" />
  <asp:Label ID="ShipToReceiptLabel" runat="server" />
  <asp:GridView ID="SalesOrderDetailReceiptGridView" runat="server" AutoGenerateColumns="false">
    <Columns>
      <asp:TemplateField>
        <ItemTemplate>
          <asp:HyperLink ID="ProductVariantURLHyperLink" runat="server" NavigateUrl='<%# Eval("ProductVariantURL") %>'><asp:Literal ID="ProductVariantNameLiteral" runat="server" Text='<%# Eval("ProductVariantName") %>' /></asp:HyperLink>
          <asp:Literal ID="DynamicFormResultLiteral" runat="server" Text='<%# Eval("DynamicFormResult") %>' />
          <asp:Literal ID="DynamicFormKitComponentsResultLiteral" runat="server" Text='<%# Eval("DynamicFormKitComponentsResult") %>' />
          <asp:Literal ID="QuantityLiteral" runat="server" Text='<%# Eval("Quantity") %>' />
          <asp:Literal ID="PriceLiteral" runat="server" Text='<%# Eval("Price") %>' />
          <asp:Literal ID="LineTotalLiteral" runat="server" Text='<%# Eval("LineTotal") %>' />
        </ItemTemplate>
      </asp:TemplateField>
    </Columns>
  </asp:GridView>
  <asp:Literal ID="CheckoutDynamicFormResultLiteral" runat="server" />
  <dnn:LabelControl ID="TotalSalesOrderDetailDiscountLabelControl" runat="server" Text="Total Sales Order Detail Discount" />
  <asp:Label ID="TotalSalesOrderDetailDiscountReceiptLabel" runat="server" />
  <dnn:LabelControl ID="SubTotalLabelControl" runat="server" Text="Sub Total" />
  <asp:Label ID="SubTotalReceiptLabel" runat="server" />
  <dnn:LabelControl ID="ShippingLabelControl" runat="server" Text="Shipping" />
  <asp:Label ID="ShippingReceiptLabel" runat="server" />
  <dnn:LabelControl ID="HandlingLabelControl" runat="server" Text="Handling" />
  <asp:Label ID="HandlingReceiptLabel" runat="server" />
  <dnn:LabelControl ID="TaxesLabelControl" runat="server" Text="Taxes" />
  <asp:Label ID="TaxesReceiptLabel" runat="server" />
  <dnn:LabelControl ID="TotalLabelControl" runat="server" Text="Total" />
  <asp:Label ID="TotalReceiptLabel" runat="server" />
  <dnn:LabelControl ID="TotalDiscountLabelControl" runat="server" Text="Total Discount" />
  <asp:Label ID="TotalDiscountReceiptLabel" runat="server" />
</asp:Panel>
<asp:Label ID="SummaryLabel" runat="server" />
