<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.Portals._default.Display.QuickOrder.Standard2.Display" %>
<%@ Register TagPrefix="dnn" Namespace="DotNetNuke.UI.UserControls" Assembly="DotNetNuke" %>
<%@ Register TagPrefix="dnnweb" Namespace="DotNetNuke.Web.UI.WebControls" Assembly="DotNetNuke" %>
<asp:UpdateProgress ID="UpdateProgress" runat="server" AssociatedUpdatePanelID="UpdatePanel1"><ProgressTemplate>...</ProgressTemplate></asp:UpdateProgress>
<asp:UpdatePanel ID="UpdatePanel1" runat="server">
<ContentTemplate>
<asp:PlaceHolder ID="MessagePlaceHolder" runat="server" />
<asp:Panel ID="SearchPanel" runat="server" CssClass="SearchPanel">
  <div>
    <dnn:LabelControl ID="ProductSearchLabelControl" runat="server" ControlName="ProductSearchDnnComboBox" Text="Product (SKU or name)" />
    <dnnweb:DnnComboBox ID="ProductSearchDnnComboBox" runat="server" EnableLoadOnDemand="true" AutoPostBack="true" EmptyMessage="Type a SKU or name"
      OnItemsRequested="ProductSearchDnnComboBox_ItemsRequested" OnSelectedIndexChanged="ProductSearchDnnComboBox_SelectedIndexChanged" />
  </div>
  <div>
    <dnn:LabelControl ID="ProductVariantSearchLabelControl" runat="server" ControlName="ProductVariantSearchDropDownList" Text="Variant" />
    <asp:DropDownList ID="ProductVariantSearchDropDownList" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ProductVariantSearchDropDownList_SelectedIndexChanged" />
  </div>
  <div>
    <dnn:LabelControl ID="QuantitySearchLabelControl" runat="server" ControlName="QuantitySearchDnnNumericTextBox" Text="Quantity" />
    <dnnweb:DnnNumericTextBox ID="QuantitySearchDnnNumericTextBox" runat="server" />
    <asp:RequiredFieldValidator ID="QuantitySearchRequiredFieldValidator" runat="server" ControlToValidate="QuantitySearchDnnNumericTextBox" Display="Dynamic" Text="Enter a quantity." />
    <asp:RangeValidator ID="QuantitySearchRangeValidator" runat="server" ControlToValidate="QuantitySearchDnnNumericTextBox" Type="Integer" MinimumValue="1" MaximumValue="1000" Display="Dynamic" Text="The quantity is out of range." />
  </div>
  <div>
    <dnn:LabelControl ID="SalePriceLabelControl" runat="server" Text="Sale Price" />
    <asp:Label ID="SalePriceValueLabel" runat="server" CssClass="SalePriceLabel" />
    <asp:Label ID="SaleRecurringLabel" runat="server" CssClass="SalePriceRecurringLabel" />
  </div>
  <div>
    <dnn:LabelControl ID="PriceLabelControl" runat="server" Text="Price" />
    <asp:Label ID="PriceValueLabel" runat="server" />
    <asp:Label ID="RecurringLabel" runat="server" />
  </div>
  <asp:LinkButton ID="AddToCartLinkButton" runat="server" Text="Add to Cart" OnClick="AddToCartLinkButton_Click" />
  <asp:HyperLink ID="SeeDetailsHyperLink" runat="server" Text="See Details" />
</asp:Panel>
<asp:Panel ID="CartPanel" runat="server" CssClass="CartPanel">
  <asp:GridView ID="SalesOrderDetailGridView" runat="server" AutoGenerateColumns="false" DataKeyNames="SalesOrderDetailID"
    OnSelectedIndexChanged="SalesOrderDetailGridView_SelectedIndexChanged" OnRowDeleting="SalesOrderDetailGridView_RowDeleting">
    <Columns>
      <asp:TemplateField HeaderText="Product">
        <ItemTemplate>
          <asp:Image ID="ProductImage" runat="server" ImageUrl='<%# Eval("ImageSource") %>' AlternateText='<%# Eval("AlternateText") %>' Width='<%# Eval("ImageWidth") %>' Visible='<%# System.Convert.ToBoolean(Eval("ImageVisible")) %>' />
          <asp:HyperLink ID="ProductHyperLink" runat="server" NavigateUrl='<%# Eval("NavigateUrl") %>' Text='<%# Eval("ProductVariantName") %>' />
          <asp:Literal ID="DynamicFormResultLiteral" runat="server" Text='<%# Eval("DynamicFormResult") %>' />
          <asp:Literal ID="SalesOrderDetailResultLiteral" runat="server" Text='<%# Eval("SalesOrderDetailResult") %>' />
        </ItemTemplate>
      </asp:TemplateField>
      <asp:BoundField HeaderText="SKU" DataField="Sku" />
      <asp:BoundField HeaderText="Price" DataField="Price" HtmlEncode="false" />
      <asp:TemplateField HeaderText="Quantity">
        <ItemTemplate>
          <dnnweb:DnnNumericTextBox ID="RadNumericTextBox1" runat="server" MinValue="1" Text='<%# Eval("Quantity") %>' />
          <asp:LinkButton ID="UpdateLinkButton" runat="server" CommandName="Select" Text="Update" />
          <asp:LinkButton ID="DeleteLinkButton" runat="server" CommandName="Delete" Text="Remove" CausesValidation="false" />
        </ItemTemplate>
      </asp:TemplateField>
      <asp:BoundField HeaderText="Amount" DataField="Amount" HtmlEncode="false" />
    </Columns>
  </asp:GridView>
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
  <asp:LinkButton ID="CheckoutLinkButton" runat="server" Text="Checkout" CausesValidation="false" OnClick="CheckoutLinkButton_Click" />
</asp:Panel>
</ContentTemplate>
</asp:UpdatePanel>
