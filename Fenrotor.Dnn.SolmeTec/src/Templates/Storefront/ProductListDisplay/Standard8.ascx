<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductList.Standard8.Display" %>
<%@ Register TagPrefix="dnn" Namespace="DotNetNuke.UI.UserControls" Assembly="DotNetNuke" %>
<%@ Register TagPrefix="dnnweb" Namespace="DotNetNuke.Web.UI.WebControls" Assembly="DotNetNuke" %>
<script type="text/javascript">
  // SetProductComparison is a control method of this template (see ClientAPI.RegisterControlMethods).
  function Standard8SetProductComparison(productVariantID, include) {
    var request = new XMLHttpRequest();
    request.open('POST', location.href, true);
    request.setRequestHeader('Content-Type', 'application/x-www-form-urlencoded');
    request.send('__DNNCAPISCI=' + encodeURIComponent('<%= ClientID %>') + '&__DNNCAPISCM=SetProductComparison&__DNNCAPISCP=' + encodeURIComponent(productVariantID + '|' + include));
  }
</script>
<asp:HiddenField ID="OverrideCategoryIDHiddenField" runat="server" />
<asp:HiddenField ID="OverrideManufacturerIDHiddenField" runat="server" />
<div class="Description"><asp:Literal ID="DescriptionLiteral" runat="server" /></div>
<asp:ListView ID="SubCategoryListView" runat="server">
  <LayoutTemplate><div class="SubCategories"><asp:PlaceHolder ID="itemPlaceholder" runat="server" /></div></LayoutTemplate>
  <ItemTemplate>
    <div class="SubCategory" data-category="<%# Eval("CategoryID") %>">
      <asp:HyperLink runat="server" NavigateUrl='<%# Eval("NavigateUrl") %>' Visible='<%# "True".Equals(System.Convert.ToString(Eval("GalleryEnabled"))) %>'><asp:Image runat="server" ImageUrl='<%# Eval("ImageUrl") %>' AlternateText='<%# Eval("AlternateText") %>' Width='<%# Eval("ImageWidthUnit") as Unit? ?? Unit.Empty %>' /></asp:HyperLink>
      <asp:HyperLink runat="server" NavigateUrl='<%# Eval("NavigateUrl") %>' Text='<%# Eval("Name") %>' />
    </div>
  </ItemTemplate>
</asp:ListView>
<asp:Panel ID="PageViewModePanel" runat="server" CssClass="PageView">
  <dnn:LabelControl ID="PageViewModeLabelControl" runat="server" ControlName="PageViewModeDropDownList" Text="View" />
  <asp:DropDownList ID="PageViewModeDropDownList" runat="server" AutoPostBack="true" OnSelectedIndexChanged="PageViewModeDropDownList_SelectedIndexChanged">
    <asp:ListItem Value="List" Text="List" Selected="True" />
    <asp:ListItem Value="Grid" Text="Grid" />
  </asp:DropDownList>
  <dnn:LabelControl ID="PageViewDisplayOrderLabelControl" runat="server" ControlName="PageViewDisplayOrderDropDownList" Text="Sort by" />
  <asp:DropDownList ID="PageViewDisplayOrderDropDownList" runat="server" AutoPostBack="true" OnSelectedIndexChanged="PageViewDisplayOrderDropDownList_SelectedIndexChanged">
    <asp:ListItem Value="Default" Text="Default" Selected="True" />
    <asp:ListItem Value="Alphabetical" Text="Name" />
    <asp:ListItem Value="Latest" Text="Latest" />
    <asp:ListItem Value="Rating" Text="Rating" />
    <asp:ListItem Value="LowestToHighestCost" Text="Price (low to high)" />
    <asp:ListItem Value="HighestToLowestCost" Text="Price (high to low)" />
    <asp:ListItem Value="LowestToHighestDiscount" Text="Discount (low to high)" />
    <asp:ListItem Value="HighestToLowestDiscount" Text="Discount (high to low)" />
  </asp:DropDownList>
  <dnn:LabelControl ID="PageViewSizeLabelControl" runat="server" ControlName="PageViewSizeDropDownList" Text="Per page" />
  <asp:DropDownList ID="PageViewSizeDropDownList" runat="server" AutoPostBack="true" OnSelectedIndexChanged="PageViewSizeDropDownList_SelectedIndexChanged">
    <asp:ListItem Value="12" Text="12" Selected="True" />
    <asp:ListItem Value="24" Text="24" />
    <asp:ListItem Value="48" Text="48" />
    <asp:ListItem Value="96" Text="96" />
  </asp:DropDownList>
</asp:Panel>
<asp:DataPager ID="ProductListDataPager" runat="server" PagedControlID="ProductListListView" OnPreRender="ProductListDataPager_PreRender">
  <Fields>
    <asp:NextPreviousPagerField ShowPreviousPageButton="true" ShowNextPageButton="false" PreviousPageText="&lt;&lt;" />
    <asp:NumericPagerField />
    <asp:NextPreviousPagerField ShowPreviousPageButton="false" ShowNextPageButton="true" NextPageText="&gt;&gt;" />
  </Fields>
</asp:DataPager>
<asp:ListView ID="ProductListListView" runat="server" GroupItemCount="3" DataKeyNames="ProductVariantID" OnPagePropertiesChanging="ProductListListView_PagePropertiesChanging" OnItemDataBound="ProductListListView_ItemDataBound" OnItemCommand="ProductListListView_ItemCommand">
  <LayoutTemplate><table class="ProductList"><asp:PlaceHolder ID="groupPlaceholder" runat="server" /></table></LayoutTemplate>
  <GroupTemplate><tr><asp:PlaceHolder ID="itemPlaceholder" runat="server" /></tr></GroupTemplate>
  <ItemTemplate>
    <td class="Product">
      <asp:HyperLink runat="server" NavigateUrl='<%# Eval("NavigateUrl") %>' Visible='<%# "True".Equals(System.Convert.ToString(Eval("GalleryEnabled"))) %>'><asp:Image runat="server" ImageUrl='<%# Eval("ImageUrl") %>' AlternateText='<%# Eval("AlternateText") %>' Width='<%# Eval("ThumbnailImageWidthUnit") as Unit? ?? Unit.Empty %>' /></asp:HyperLink>
      <h3><asp:HyperLink runat="server" NavigateUrl='<%# Eval("NavigateUrl") %>' Text='<%# Eval("Title") %>' /></h3>
      <div class="Summary"><%# Eval("Summary") %></div>
      <asp:HyperLink runat="server" CssClass="MoreInformation" NavigateUrl='<%# Eval("MoreInformationNavigateUrl") %>' Text="More information" />
      <asp:Label runat="server" CssClass="Rating" Visible='<%# "True".Equals(System.Convert.ToString(Eval("ProductReviewRow"))) %>' Text='<%# Eval("Rating", "{0:0} / 5") %>' />
      <asp:Panel runat="server" CssClass="Compare" Visible='<%# "True".Equals(System.Convert.ToString(Eval("ProductComparisonEnabled"))) %>'>
        <dnn:LabelControl ID="ProductListItem_ProductComparisonLabel" runat="server" Text="Compare" />
        <input type="checkbox" <%# "True".Equals(System.Convert.ToString(Eval("ProductComparisonProductVariantChecked"))) ? "checked=\"checked\"" : "" %> onclick="Standard8SetProductComparison(<%# Eval("ProductComparisonProductVariantID") %>, this.checked)" />
        <asp:HyperLink runat="server" NavigateUrl='<%# Eval("ProductComparisonNavigateUrl") %>' Text="View comparison" />
      </asp:Panel>
      <asp:Panel runat="server" CssClass="Pricing">
        <dnn:LabelControl ID="ProductListItem_ProductPricingLabel" runat="server" Text="Price" />
        <asp:Label runat="server" CssClass="PromotionPrice" Visible='<%# "True".Equals(System.Convert.ToString(Eval("ShowProductPromotionPriceRow"))) %>' Text='<%# Eval("ProductPromotionPrice") + " " + Eval("ProductPromotionPriceOrRecurring") %>' />
        <asp:Label runat="server" CssClass='<%# "True".Equals(System.Convert.ToString(Eval("ShowProductPromotionPriceRow"))) ? "OldPrice" : "Price" %>' Visible='<%# "True".Equals(System.Convert.ToString(Eval("ProductPricingRow"))) %>' Text='<%# Eval("ProductPricing") + " " + Eval("ProductPriceOrRecurring") %>' />
        <asp:Label runat="server" CssClass="Recurring" Text='<%# Eval("ProductRecurring") %>' />
        <asp:Label runat="server" CssClass="Discount" Visible='<%# "True".Equals(System.Convert.ToString(Eval("ProductDiscountRow"))) %>' Text='<%# Eval("ProductDiscount") %>' />
        <asp:Label runat="server" CssClass="MSRP" Visible='<%# "True".Equals(System.Convert.ToString(Eval("ProductPricingMSRPRow"))) %>' Text='<%# Eval("ProductPricingMSRP") %>' />
      </asp:Panel>
      <asp:Panel runat="server" CssClass="Quantity" Visible='<%# "True".Equals(System.Convert.ToString(Eval("QuantityRow"))) %>'>
        <dnn:LabelControl ID="ProductListItem_ProductQuantityLabel" runat="server" ControlName="ProductListItem_ProductQuantityDetailsRadNumericTextBox" Text="Quantity" />
        <dnnweb:DnnNumericTextBox ID="ProductListItem_ProductQuantityDetailsRadNumericTextBox" runat="server" ShowSpinButtons="true" Text='<%# Eval("QuantityMinOrderQuantity2") %>' ToolTip='<%# Eval("QuantityMinOrderQuantity") + " - " + Eval("QuantityMaxOrderQuantity") %>' />
        <asp:Label runat="server" CssClass="QuantityVaries" Text='<%# Eval("QuantityVariesText") %>' />
      </asp:Panel>
      <asp:LinkButton runat="server" CommandName="SeeDetails" Text="See details" Visible='<%# "True".Equals(System.Convert.ToString(Eval("SeeDetailsRow"))) %>' />
      <asp:LinkButton runat="server" CommandName="AddToCart" Text="Add to cart" Visible='<%# "True".Equals(System.Convert.ToString(Eval("AddToCartRow"))) %>' />
      <asp:LinkButton runat="server" CommandName="BuyNow" Text="Buy now" Visible='<%# "True".Equals(System.Convert.ToString(Eval("BuyNowRow"))) %>' />
    </td>
  </ItemTemplate>
  <EmptyDataTemplate><div class="NoProducts">No products found.</div></EmptyDataTemplate>
</asp:ListView>
<asp:DataPager ID="FooterProductListDataPager" runat="server" PagedControlID="ProductListListView" OnPreRender="ProductListDataPager_PreRender">
  <Fields>
    <asp:NextPreviousPagerField ShowPreviousPageButton="true" ShowNextPageButton="false" PreviousPageText="&lt;&lt;" />
    <asp:NumericPagerField />
    <asp:NextPreviousPagerField ShowPreviousPageButton="false" ShowNextPageButton="true" NextPageText="&gt;&gt;" />
  </Fields>
</asp:DataPager>
