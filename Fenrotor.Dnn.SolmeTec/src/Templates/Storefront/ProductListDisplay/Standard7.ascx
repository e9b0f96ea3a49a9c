<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductList.Standard7.Display" %>
<%@ Register TagPrefix="dnn" Namespace="DotNetNuke.UI.UserControls" Assembly="DotNetNuke" %>
<%@ Register TagPrefix="dnnweb" Namespace="DotNetNuke.Web.UI.WebControls" Assembly="DotNetNuke" %>
<asp:HiddenField ID="OverrideCategoryIDHiddenField" runat="server" />
<asp:HiddenField ID="OverrideManufacturerIDHiddenField" runat="server" />
<div class="Description"><asp:Literal ID="DescriptionLiteral" runat="server" /></div>
<asp:ListView ID="SubCategoryListView" runat="server">
  <LayoutTemplate><div class="SubCategories"><asp:PlaceHolder ID="itemPlaceholder" runat="server" /></div></LayoutTemplate>
  <ItemTemplate>
    <div class="SubCategory">
      <asp:HyperLink runat="server" NavigateUrl='<%# Eval("categoryUrl") %>' Visible='<%# "True".Equals(System.Convert.ToString(Eval("visible"))) %>'><asp:Image runat="server" ImageUrl='<%# Eval("categoryImageUrl") %>' AlternateText='<%# Eval("categoryAlternateText") %>' Width='<%# Eval("categoryWidth") as Unit? ?? Unit.Empty %>' /></asp:HyperLink>
      <asp:HyperLink runat="server" NavigateUrl='<%# Eval("categoryTextUrl") %>' Text='<%# Eval("categoryName") %>' />
    </div>
  </ItemTemplate>
</asp:ListView>
<div class="PageView">
  <dnn:LabelControl ID="PageViewModeLabelControl" runat="server" ControlName="PageViewModeDropDownList" Text="View" />
  <asp:DropDownList ID="PageViewModeDropDownList" runat="server" AutoPostBack="true" OnSelectedIndexChanged="PageViewModeDropDownList_SelectedIndexChanged">
    <asp:ListItem Value="Gallery" Text="Gallery" Selected="True" />
    <asp:ListItem Value="List" Text="List" />
  </asp:DropDownList>
  <dnn:LabelControl ID="PageViewDisplayOrderLabelControl" runat="server" ControlName="PageViewDisplayOrderDropDownList" Text="Sort by" />
  <asp:DropDownList ID="PageViewDisplayOrderDropDownList" runat="server" AutoPostBack="true" OnSelectedIndexChanged="PageViewDisplayOrderDropDownList_SelectedIndexChanged">
    <asp:ListItem Value="Featured" Text="Featured" Selected="True" />
    <asp:ListItem Value="Alphabetical" Text="Name (A-Z)" />
    <asp:ListItem Value="AlphabeticalReverse" Text="Name (Z-A)" />
    <asp:ListItem Value="Newest" Text="Newest" />
    <asp:ListItem Value="Oldest" Text="Oldest" />
    <asp:ListItem Value="PriceHighest" Text="Price (high to low)" />
    <asp:ListItem Value="PriceLowest" Text="Price (low to high)" />
    <asp:ListItem Value="RatingHighest" Text="Rating (high to low)" />
    <asp:ListItem Value="RatingLowest" Text="Rating (low to high)" />
  </asp:DropDownList>
  <dnn:LabelControl ID="PageViewSizeLabelControl" runat="server" ControlName="PageViewSizeDropDownList" Text="Per page" />
  <asp:DropDownList ID="PageViewSizeDropDownList" runat="server" AutoPostBack="true" OnSelectedIndexChanged="PageViewSizeDropDownList_SelectedIndexChanged">
    <asp:ListItem Value="12" Text="12" Selected="True" />
    <asp:ListItem Value="24" Text="24" />
    <asp:ListItem Value="48" Text="48" />
    <asp:ListItem Value="96" Text="96" />
  </asp:DropDownList>
</div>
<asp:DataPager ID="ProductListDataPager" runat="server" PagedControlID="ProductListListView" OnPreRender="ProductListDataPager_PreRender">
  <Fields>
    <asp:NextPreviousPagerField ShowFirstPageButton="false" ShowNextPageButton="false" ShowPreviousPageButton="true" />
    <asp:NumericPagerField />
    <asp:NextPreviousPagerField ShowLastPageButton="false" ShowNextPageButton="true" ShowPreviousPageButton="false" />
  </Fields>
</asp:DataPager>
<asp:ListView ID="ProductListListView" runat="server" GroupItemCount="3" DataKeyNames="productVariantID" OnPagePropertiesChanging="ProductListListView_PagePropertiesChanging" OnItemDataBound="ProductListListView_ItemDataBound" OnItemCommand="ProductListListView_ItemCommand">
  <LayoutTemplate><table class="ProductList"><asp:PlaceHolder ID="groupPlaceholder" runat="server" /></table></LayoutTemplate>
  <GroupTemplate><tr><asp:PlaceHolder ID="itemPlaceholder" runat="server" /></tr></GroupTemplate>
  <ItemTemplate>
    <td class="Product">
      <asp:HyperLink runat="server" NavigateUrl='<%# Eval("ProductUrl") %>' Visible='<%# "True".Equals(System.Convert.ToString(Eval("ProductImageVisible"))) %>'><asp:Image runat="server" ImageUrl='<%# Eval("ProductImageUrl") %>' AlternateText='<%# Eval("productAlternateText") %>' Width='<%# Eval("productImageWidth") as Unit? ?? Unit.Empty %>' /></asp:HyperLink>
      <h3><asp:HyperLink runat="server" NavigateUrl='<%# Eval("ProductTextUrl") %>' Text='<%# Eval("productNameText") %>' /></h3>
      <div class="Summary"><%# Eval("productText") %></div>
      <asp:Label runat="server" CssClass="Rating" Visible='<%# "True".Equals(System.Convert.ToString(Eval("reviewRatingVisible"))) %>' Text='<%# Eval("reviewRating", "{0:0} / 5") %>' />
      <asp:Panel runat="server" CssClass="Compare" Visible='<%# "True".Equals(System.Convert.ToString(Eval("compareCheckBoxVisible"))) %>'>
        <dnn:LabelControl ID="ProductCompareLabel" runat="server" Text="Compare" />
        <asp:HyperLink runat="server" NavigateUrl='<%# Eval("compareUrl") %>' Text='<%# "True".Equals(System.Convert.ToString(Eval("compareCheckBoxChecked"))) ? "In comparison" : "Compare" %>' />
      </asp:Panel>
      <asp:Label runat="server" CssClass="PromotionPrice" Visible='<%# "True".Equals(System.Convert.ToString(Eval("priceListPromotionalVisible"))) %>' Text='<%# Eval("PriceListPromotional") + " " + Eval("priceListPromotionalUomText") %>' />
      <asp:Panel runat="server" CssClass="Price">
        <dnn:LabelControl ID="ProductListPriceLabel" runat="server" Text="Price" />
        <asp:Label runat="server" CssClass='<%# "True".Equals(System.Convert.ToString(Eval("priceListPromotionalVisible"))) ? "OldPrice" : "ListPrice" %>' Text='<%# Eval("PriceList") + " " + Eval("priceListUomText") %>' />
      </asp:Panel>
      <asp:Panel runat="server" CssClass="MSRP" Visible='<%# "True".Equals(System.Convert.ToString(Eval("priceMSRPVisible"))) %>'>
        <dnn:LabelControl ID="ProductMSRPLabel" runat="server" Text="MSRP" />
        <asp:Label runat="server" Text='<%# Eval("PriceMSRP") + " " + Eval("priceMSRPUomText") %>' />
      </asp:Panel>
      <asp:Label runat="server" CssClass="Savings" Visible='<%# "True".Equals(System.Convert.ToString(Eval("priceSavingsVisible"))) %>' Text='<%# Eval("PriceSavings") %>' />
      <asp:PlaceHolder runat="server" Visible='<%# "True".Equals(System.Convert.ToString(Eval("quantityTextBoxVisible"))) %>'>
        <dnnweb:DnnNumericTextBox ID="productQuantityRadNumericTextBox" runat="server" ShowSpinButtons="true" Text='<%# Eval("orderQuantityMinimumMaximumInferred") %>' MinValue='<%# double.Parse(System.Convert.ToString(Eval("minimumOrderQuantity"))) %>' MaxValue='<%# double.Parse(System.Convert.ToString(Eval("maximumOrderQuantity"))) %>' />
      </asp:PlaceHolder>
      <asp:Label runat="server" CssClass="SoldOut" Text="Out of stock" Visible='<%# "True".Equals(System.Convert.ToString(Eval("outOfStockQuantityTextBoxVisible"))) %>' />
      <asp:LinkButton runat="server" CommandName="AddToCart" Text="Add to cart" Visible='<%# "True".Equals(System.Convert.ToString(Eval("addToCartVisible"))) %>' />
      <asp:LinkButton runat="server" CommandName="BuyNow" Text="Buy now" Visible='<%# "True".Equals(System.Convert.ToString(Eval("buyNowVisible"))) %>' />
      <asp:LinkButton runat="server" CommandName="SeeDetails" Text="See details" Visible='<%# "True".Equals(System.Convert.ToString(Eval("detailsPlaceHolderVisible"))) %>' />
    </td>
  </ItemTemplate>
  <EmptyDataTemplate><div class="NoProducts">No products found.</div></EmptyDataTemplate>
</asp:ListView>
<asp:DataPager ID="FooterProductListDataPager" runat="server" PagedControlID="ProductListListView" OnPreRender="ProductListDataPager_PreRender">
  <Fields>
    <asp:NextPreviousPagerField ShowFirstPageButton="false" ShowNextPageButton="false" ShowPreviousPageButton="true" />
    <asp:NumericPagerField />
    <asp:NextPreviousPagerField ShowLastPageButton="false" ShowNextPageButton="true" ShowPreviousPageButton="false" />
  </Fields>
</asp:DataPager>
