<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.Portals._default.Display.Cart.Standard14.Display" %>
<%@ Register TagPrefix="dnn" Namespace="DotNetNuke.UI.UserControls" Assembly="DotNetNuke" %>
<%@ Register TagPrefix="dnnweb" Namespace="DotNetNuke.Web.UI.WebControls" Assembly="DotNetNuke" %>
<asp:PlaceHolder ID="PlaceHolder1" runat="server" />
<asp:Panel ID="CartPanel" runat="server">
<asp:UpdateProgress ID="UpdateProgress" runat="server" AssociatedUpdatePanelID="UpdatePanel1"><ProgressTemplate>...</ProgressTemplate></asp:UpdateProgress>
<asp:UpdatePanel ID="UpdatePanel1" runat="server">
<ContentTemplate>
<asp:Panel ID="CrosssellProductPanel" runat="server" Visible="false">
  <asp:ListView ID="CrosssellProductListView" runat="server" OnItemDataBound="CrosssellProductListView_ItemDataBound">
    <LayoutTemplate><asp:PlaceHolder ID="itemPlaceholder" runat="server" /></LayoutTemplate>
    <ItemTemplate>
      <div>
        <asp:Literal ID="TitleLiteral" runat="server" Text='<%# Eval("Title") %>' />
        <asp:Literal ID="DescriptionLiteral" runat="server" Text='<%# Eval("Description") %>' />
        <asp:Image ID="ProductImage" runat="server" ImageUrl='<%# Eval("ProductImageUrl") %>' AlternateText='<%# Eval("ProductImageAlternateText") %>' Visible='<%# System.Convert.ToBoolean(Eval("ProductImageVisible")) %>' />
        <asp:HyperLink ID="ProductDetailHyperLink" runat="server" NavigateUrl='<%# Eval("ProductDetailViewUrl") %>' Text='<%# Eval("ProductName") %>' />
        <asp:Literal ID="CombinedPriceTextLiteral" runat="server" Text='<%# Eval("CombinedPriceText") %>' />
        <asp:Literal ID="CombinedPriceRecurringIntervalTextLiteral" runat="server" Text='<%# Eval("CombinedPriceRecurringIntervalText") %>' />
        <dnnweb:DnnNumericTextBox ID="ProductQuantityDnnNumericTextBox" runat="server" Text='<%# Eval("ProductQuantityDefault") %>' Visible='<%# !(Eval("ProductQuantityVisible") is DBNull) && System.Convert.ToBoolean(Eval("ProductQuantityVisible")) %>' />
        <asp:LinkButton ID="AddToCartLinkButton" runat="server" Text="Add to Cart" OnClientClick='<%# Eval("ProductAddToCartViewUrl") %>' />
        <asp:LinkButton ID="AddToCartImageButton" runat="server" Text="+" OnClientClick='<%# Eval("ProductAddToCartViewUrl") %>' />
        <asp:LinkButton ID="BuyNowLinkButton" runat="server" Text="Buy Now" OnClientClick='<%# Eval("ProductBuyNowViewUrl") %>' />
        <asp:LinkButton ID="BuyNowImageButton" runat="server" Text="&raquo;" OnClientClick='<%# Eval("ProductBuyNowViewUrl") %>' />
      </div>
    </ItemTemplate>
  </asp:ListView>
  <asp:LinkButton ID="CloseCrosssellProductDialogLinkButton" runat="server" Text="Close" CausesValidation="false" />
</asp:Panel>
<asp:PlaceHolder ID="MessagePlaceHolder" runat="server" />
<div>
  <asp:LinkButton ID="ViewCartNavigationLinkButton" runat="server" Text="View Cart" CausesValidation="false" />
  <asp:LinkButton ID="BillingAndShippingNavigationLinkButton" runat="server" Text="Billing and Shipping" CausesValidation="false" />
  <asp:LinkButton ID="PlaceOrderNavigationLinkButton" runat="server" Text="Place Order" CausesValidation="false" />
  <asp:LinkButton ID="ConfirmationNavigationLinkButton" runat="server" Text="Confirmation" CausesValidation="false" />
</div>
<asp:Panel ID="CartDetailViewPanel" runat="server">
  <asp:Label ID="ViewCartSectionLabel" runat="server" Text="Shopping Cart" />
  <asp:GridView ID="SalesOrderDetailGridView" runat="server" AutoGenerateColumns="false" DataKeyNames="SalesOrderDetailID"
    OnSelectedIndexChanged="SalesOrderDetailGridView_SelectedIndexChanged" OnRowDeleting="SalesOrderDetailGridView_RowDeleting">
    <Columns>
      <asp:TemplateField HeaderText="Product">
        <ItemTemplate>
          <asp:Image ID="ProductImage" runat="server" ImageUrl='<%# Eval("ProductImageUrl") %>' AlternateText='<%# Eval("ProductImageAlternateText") %>' />
          <asp:HyperLink ID="ProductHyperLink" runat="server" NavigateUrl='<%# Eval("ProductDetailViewUrl") %>' Text='<%# Eval("ProductFullName") %>' />
          <asp:Literal ID="ProductBookingStartDateLiteral" runat="server" Text='<%# Eval("ProductBookingStartDate") %>' />
          <asp:Literal ID="ProductDynamicFormResultLiteral" runat="server" Text='<%# Eval("ProductDynamicFormResult") %>' />
          <asp:Literal ID="SubComponentsLiteral" runat="server" Text='<%# Eval("SubComponents") %>' />
        </ItemTemplate>
      </asp:TemplateField>
      <asp:BoundField HeaderText="Price" DataField="CombinedPriceText" HtmlEncode="false" />
      <asp:TemplateField HeaderText="Quantity">
        <ItemTemplate>
          <dnnweb:DnnNumericTextBox ID="ProductQuantityDnnNumericTextBox" runat="server" MinValue="1" Text='<%# Eval("ProductQuantity") %>' Enabled='<%# !System.Convert.ToBoolean(Eval("LockedOut")) %>' />
          <asp:LinkButton ID="UpdateLinkButton" runat="server" CommandName="Select" Text="Update" />
          <asp:LinkButton ID="DeleteLinkButton" runat="server" CommandName="Delete" Text="Remove" CausesValidation="false" />
        </ItemTemplate>
      </asp:TemplateField>
      <asp:BoundField HeaderText="Total" DataField="CombinedTotalAmountText" HtmlEncode="false" />
    </Columns>
  </asp:GridView>
  <asp:Literal ID="CheckoutDynamicFormResultLiteral" runat="server" />
  <asp:Panel ID="CouponPanel" runat="server">
    <asp:Label ID="CouponSectionLabel" runat="server" Text="Coupon" />
    <dnn:LabelControl ID="CouponLabelControl" runat="server" ControlName="CouponCodeTextBox" Text="Coupon Code" />
    <asp:TextBox ID="CouponCodeTextBox" runat="server" />
    <asp:CustomValidator ID="CouponCodeCustomValidator" runat="server" ValidationGroup="Coupon" OnServerValidate="CouponCodeCustomValidator_ServerValidate" ErrorMessage="*" />
    <asp:LinkButton ID="AddCouponLinkButton" runat="server" ValidationGroup="Coupon" OnClick="AddCouponLinkButton_Click" Text="Add Coupon" />
    <asp:DataList ID="CouponDataList" runat="server">
      <ItemTemplate>
        <asp:Literal ID="CouponCodeLiteral" runat="server" Text='<%# Eval("CouponCode") %>' />
        <asp:LinkButton ID="DeleteCouponLinkButton" runat="server" CommandArgument='<%# Eval("CouponCode") %>' OnClick="DeleteCouponLinkButton_Click" Text="Remove" CausesValidation="false" />
      </ItemTemplate>
    </asp:DataList>
  </asp:Panel>
  <asp:Panel ID="EstimateShippingTaxPanel" runat="server">
    <asp:Label ID="EstimateShippingTaxSectionLabel" runat="server" Text="Estimate Shipping and Tax" />
    <dnn:LabelControl ID="ShippingCountryLabelControl" runat="server" ControlName="ShippingCountryDropDownList" Text="Country" />
    <asp:DropDownList ID="ShippingCountryDropDownList" runat="server" AutoPostBack="true" CausesValidation="false" OnSelectedIndexChanged="ShippingCountryDropDownList_SelectedIndexChanged" />
    <dnn:LabelControl ID="ShippingSubdivisionLabelControl" runat="server" ControlName="ShippingSubdivisionDropDownList" Text="State / Province" />
    <asp:DropDownList ID="ShippingSubdivisionDropDownList" runat="server" />
    <dnn:LabelControl ID="ShippingCityLabelControl" runat="server" ControlName="ShippingCityTextBox" Text="City" />
    <asp:TextBox ID="ShippingCityTextBox" runat="server" />
    <asp:RequiredFieldValidator ID="ShippingCityRequiredFieldValidator" runat="server" ControlToValidate="ShippingCityTextBox" ValidationGroup="EstimateShippingTax" ErrorMessage="*" />
    <dnn:LabelControl ID="ShippingPostalCodeLabelControl" runat="server" ControlName="ShippingPostalCodeTextBox" Text="Postal Code" />
    <asp:TextBox ID="ShippingPostalCodeTextBox" runat="server" />
    <asp:RequiredFieldValidator ID="ShippingPostalCodeRequiredFieldValidator" runat="server" ControlToValidate="ShippingPostalCodeTextBox" ValidationGroup="EstimateShippingTax" ErrorMessage="*" />
    <asp:LinkButton ID="EstimateShippingTaxLinkButton" runat="server" ValidationGroup="EstimateShippingTax" OnClick="EstimateShippingTaxLinkButton_Click" Text="Estimate" />
    <asp:PlaceHolder ID="EstimateShippingTaxMessagePlaceHolder" runat="server" />
    <asp:Panel ID="ShippingMethodSelectionPanel" runat="server" Visible="false">
      <dnn:LabelControl ID="ShippingMethodLabelControl" runat="server" Text="Shipping Method" />
      <asp:Repeater ID="ShippingMethodRepeater" runat="server">
        <ItemTemplate>
          <asp:Literal ID="SellerNameLiteral" runat="server" Text='<%# Eval("SellerName") %>' />
          <asp:RadioButtonList ID="ShippingMethodRadioButtonList" runat="server" AutoPostBack="true" CausesValidation="false"
            DataSource='<%# Eval("ShippingMethodsAvailable") %>' DataTextField="ShippingMethodName" DataValueField="ShippingMethodValue"
            OnSelectedIndexChanged="ShippingMethodRadioButtonList_SelectedIndexChanged" OnDataBound="ShippingMethodRadioButtonList_DataBound" />
        </ItemTemplate>
      </asp:Repeater>
    </asp:Panel>
  </asp:Panel>
  <asp:Panel ID="TotalAmountPanel" runat="server">
    <div><dnn:LabelControl ID="TotalSalesOrderDetailDiscountLabelControl" runat="server" Text="Item Discounts" /> <asp:Label ID="TotalSalesOrderDetailDiscountLabel" runat="server" /></div>
    <div><dnn:LabelControl ID="SubTotalLabelControl" runat="server" Text="Subtotal" /> <asp:Label ID="SubTotalLabel" runat="server" /></div>
    <div><dnn:LabelControl ID="ShippingLabelControl" runat="server" Text="Shipping" /> <asp:Label ID="ShippingLabel" runat="server" /></div>
    <div><dnn:LabelControl ID="HandlingLabelControl" runat="server" Text="Handling" /> <asp:Label ID="HandlingLabel" runat="server" /></div>
    <div><dnn:LabelControl ID="TaxesLabelControl" runat="server" Text="Taxes" /> <asp:Label ID="TaxesLabel" runat="server" /></div>
    <div><dnn:LabelControl ID="TotalLabelControl" runat="server" Text="Total" /> <asp:Label ID="TotalLabel" runat="server" /></div>
    <asp:Panel ID="TotalDiscountPanel" runat="server"><dnn:LabelControl ID="TotalDiscountLabelControl" runat="server" Text="Total Savings" /> <asp:Label ID="TotalDiscountLabel" runat="server" /></asp:Panel>
    <asp:Panel ID="RewardsPointQualifiedPanel" runat="server"><dnn:LabelControl ID="RewardsPointQualifiedLabelControl" runat="server" Text="Reward Points Earned" /> <asp:Label ID="RewardsPointQualifiedLabel" runat="server" /></asp:Panel>
  </asp:Panel>
</asp:Panel>
<asp:Label ID="EmptyCartLabel" runat="server" Text="Your cart is empty." Visible="false" />
<asp:HyperLink ID="ContinueShoppingHyperLink" runat="server" Text="Continue Shopping" />
<asp:LinkButton ID="ResetCartLinkButton" runat="server" OnClick="ResetCartLinkButton_Click" Text="Reset Cart" CausesValidation="false" />
<asp:LinkButton ID="CheckoutLinkButton" runat="server" OnClick="CheckoutLinkButton_Click" Text="Checkout" CausesValidation="false" />
</ContentTemplate>
</asp:UpdatePanel>
</asp:Panel>
