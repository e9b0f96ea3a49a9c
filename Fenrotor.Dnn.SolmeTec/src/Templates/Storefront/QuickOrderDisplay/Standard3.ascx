<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.Portals._default.Display.QuickOrder.Standard3.Display" %>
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
  <asp:Panel ID="SalePricePanel" runat="server" CssClass="SalePrice">
    <dnn:LabelControl ID="SalePriceLabelControl" runat="server" Text="Sale Price" />
    <asp:Label ID="SalePriceValueLabel" runat="server" />
    <asp:Label ID="SaleRecurringLabel" runat="server" />
  </asp:Panel>
  <asp:Panel ID="PricePanel" runat="server" CssClass="Price">
    <dnn:LabelControl ID="PriceLabelControl" runat="server" Text="Price" />
    <asp:Label ID="PriceValueLabel" runat="server" />
    <asp:Label ID="RecurringLabel" runat="server" />
  </asp:Panel>
  <asp:Panel ID="RewardsPointRewardPanel" runat="server">
    <dnn:LabelControl ID="RewardsPointRewardLabelControl" runat="server" Text="Reward points" />
    <asp:Label ID="RewardsPointRewardLabel" runat="server" />
  </asp:Panel>
  <asp:LinkButton ID="AddToCartLinkButton" runat="server" Text="Add to Cart" OnClick="AddToCartLinkButton_Click" />
  <asp:HyperLink ID="SeeDetailsHyperLink" runat="server" Text="See Details" />
</asp:Panel>
<asp:Panel ID="CartPanel" runat="server" CssClass="CartPanel">
  <asp:GridView ID="SalesOrderDetailGridView" runat="server" AutoGenerateColumns="false" DataKeyNames="SalesOrderDetailID"
    OnSelectedIndexChanged="SalesOrderDetailGridView_SelectedIndexChanged" OnRowDeleting="SalesOrderDetailGridView_RowDeleting">
    <Columns>
      <asp:TemplateField HeaderText="Product">
        <ItemTemplate>
          <asp:Image ID="ProductImage" runat="server" ImageUrl='<%# Eval("ImageURL") %>' AlternateText='<%# Eval("AlternateText") %>' Width='<%# Eval("ThumbnailWidth") %>' Visible='<%# Eval("ImageVisible").Equals(1) %>' />
          <asp:HyperLink ID="ProductHyperLink" runat="server" NavigateUrl='<%# Eval("ProductNavigateUrl") %>' Text='<%# Eval("ProductName") %>' />
          <asp:Literal ID="DynamicFormXmlLiteral" runat="server" Text='<%# Eval("DynamicFormXml") %>' />
          <asp:Literal ID="ComponentProductNamesLiteral" runat="server" Text='<%# Eval("ComponentProductNames") %>' />
        </ItemTemplate>
      </asp:TemplateField>
      <asp:BoundField HeaderText="SKU" DataField="SKU" />
      <asp:BoundField HeaderText="Price" DataField="CombinedPriceText" HtmlEncode="false" />
      <asp:TemplateField HeaderText="Quantity">
        <ItemTemplate>
          <dnnweb:DnnNumericTextBox ID="QuantityDnnNumericTextBox" runat="server" MinValue="1" Text='<%# Eval("Quantity") %>' Enabled='<%# !(bool)Eval("QuantityVisible") %>' />
          <asp:LinkButton ID="UpdateLinkButton" runat="server" CommandName="Select" Text="Update" />
          <asp:LinkButton ID="DeleteLinkButton" runat="server" CommandName="Delete" Text="Remove" CausesValidation="false" />
        </ItemTemplate>
      </asp:TemplateField>
      <asp:BoundField HeaderText="Amount" DataField="CombinedAmountText" HtmlEncode="false" />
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
  <asp:Panel ID="RewardsPointQualifiedPanel" runat="server">
    <dnn:LabelControl ID="RewardsPointQualifiedLabelControl" runat="server" Text="Reward points earned" />
    <asp:Label ID="RewardsPointQualifiedLabel" runat="server" />
  </asp:Panel>
  <asp:LinkButton ID="CheckoutLinkButton" runat="server" Text="Checkout" CausesValidation="false" OnClick="CheckoutLinkButton_Click" />
</asp:Panel>
</ContentTemplate>
</asp:UpdatePanel>
