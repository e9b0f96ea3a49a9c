<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductList.Standard6.Display" %>
<%@ Register TagPrefix="dnn" Namespace="DotNetNuke.UI.UserControls" Assembly="DotNetNuke" %>
<%@ Register TagPrefix="dnnweb" Namespace="DotNetNuke.Web.UI.WebControls" Assembly="DotNetNuke" %>
<asp:HiddenField ID="OverrideCategoryIDHiddenField" runat="server" />
<div class="Description"><asp:Literal ID="DescriptionLiteral" runat="server" /></div>
<asp:ListView ID="SubCategoryListView" runat="server">
  <LayoutTemplate><div class="SubCategories"><asp:PlaceHolder ID="itemPlaceholder" runat="server" /></div></LayoutTemplate>
  <ItemTemplate>
    <div class="SubCategory">
      <asp:HyperLink runat="server" NavigateUrl='<%# Eval("PageUrl") %>' Visible='<%# System.Convert.ToBoolean(Eval("HasThumbnailImage")) %>'><asp:Image runat="server" ImageUrl='<%# Eval("ThumbnailImageUrl") %>' AlternateText='<%# Eval("ThumbnailAlt") %>' Width='<%# (Unit)Eval("ThumbnailWidth") %>' /></asp:HyperLink>
      <asp:HyperLink runat="server" NavigateUrl='<%# Eval("PageUrl") %>' Text='<%# Eval("Name") %>' />
    </div>
  </ItemTemplate>
</asp:ListView>
<div class="PageView">
  <dnn:LabelControl ID="PageViewModeLabelControl" runat="server" ControlName="PageViewModeDropDownList" Text="View" />
  <asp:DropDownList ID="PageViewModeDropDownList" runat="server" AutoPostBack="true" OnSelectedIndexChanged="PageViewModeDropDownList_SelectedIndexChanged">
    <asp:ListItem Value="Grid" Text="Grid" Selected="True" />
    <asp:ListItem Value="List" Text="List" />
  </asp:DropDownList>
  <dnn:LabelControl ID="PageViewDisplayOrderLabelControl" runat="server" ControlName="PageViewDisplayOrderDropDownList" Text="Sort by" />
  <asp:DropDownList ID="PageViewDisplayOrderDropDownList" runat="server" AutoPostBack="true" OnSelectedIndexChanged="PageViewDisplayOrderDropDownList_SelectedIndexChanged">
    <asp:ListItem Value="DefaultDisplayOrder" Text="Default" Selected="True" />
    <asp:ListItem Value="NameAsc" Text="Name (A-Z)" />
    <asp:ListItem Value="NameDesc" Text="Name (Z-A)" />
    <asp:ListItem Value="PriceAsc" Text="Price (low to high)" />
    <asp:ListItem Value="PriceDesc" Text="Price (high to low)" />
    <asp:ListItem Value="CreateDateAsc" Text="Oldest first" />
    <asp:ListItem Value="CreateDateDesc" Text="Newest first" />
    <asp:ListItem Value="ProductIDAsc" Text="Product ID (ascending)" />
    <asp:ListItem Value="ProductIDDesc" Text="Product ID (descending)" />
  </asp:DropDownList>
  <dnn:LabelControl ID="PageViewSizeLabelControl" runat="server" ControlName="PageViewSizeDropDownList" Text="Per page" />
  <asp:DropDownList ID="PageViewSizeDropDownList" runat="server" AutoPostBack="true" OnSelectedIndexChanged="PageViewSizeDropDownList_SelectedIndexChanged">
    <asp:ListItem Value="12" Selected="True" />
    <asp:ListItem Value="24" />
    <asp:ListItem Value="48" />
    <asp:ListItem Value="96" />
  </asp:DropDownList>
</div>
<asp:DataPager ID="ProductListDataPager" runat="server" PagedControlID="ProductListListView" OnPreRender="ProductListDataPager_PreRender">
  <Fields>
    <asp:NumericPagerField />
    <asp:NextPreviousPagerField ShowFirstPageButton="false" ShowPreviousPageButton="false" ShowNextPageButton="true" ShowLastPageButton="true" NextPageText=">" LastPageText=">>" />
  </Fields>
</asp:DataPager>
<script type="text/javascript">
  // SetProductComparison is a control method of this template (see ClientAPI.RegisterControlMethods).
  function Standard6SetProductComparison(productVariantID, include) {
    var request = new XMLHttpRequest();
    request.open('POST', location.href, true);
    request.setRequestHeader('Content-Type', 'application/x-www-form-urlencoded');
    request.send('__DNNCAPISCI=' + encodeURIComponent('<%= ClientID %>') + '&__DNNCAPISCM=SetProductComparison&__DNNCAPISCP=' + encodeURIComponent(productVariantID + '|' + include));
  }
</script>
<asp:ListView ID="ProductListListView" runat="server" GroupItemCount="3" DataKeyNames="ProductVariantID" OnPagePropertiesChanging="ProductListListView_PagePropertiesChanging" OnItemDataBound="ProductListListView_ItemDataBound" OnItemCommand="ProductListListView_ItemCommand">
  <LayoutTemplate><table class="ProductList"><asp:PlaceHolder ID="groupPlaceholder" runat="server" /></table></LayoutTemplate>
  <GroupTemplate><tr><asp:PlaceHolder ID="itemPlaceholder" runat="server" /></tr></GroupTemplate>
  <ItemTemplate>
    <td class="Product">
      <asp:HyperLink runat="server" NavigateUrl='<%# Eval("ProductDetailUrl") %>' Visible='<%# System.Convert.ToBoolean(Eval("HasThumbnailImage")) %>'><asp:Image runat="server" ImageUrl='<%# Eval("ThumbnailImageUrl") %>' AlternateText='<%# Eval("ThumbnailAlt") %>' Width='<%# (Unit)Eval("ThumbnailWidth") %>' /></asp:HyperLink>
      <h3><asp:HyperLink runat="server" NavigateUrl='<%# Eval("ProductDetailUrl") %>' Text='<%# Eval("Name") %>' /></h3>
      <div class="Summary"><%# Eval("Summary") %></div>
      <asp:PlaceHolder runat="server" Visible='<%# System.Convert.ToBoolean(Eval("CanShowReviews")) %>'><span class="Rating"><%# Eval("ProductReviewRating") %> / 5</span></asp:PlaceHolder>
      <div class="Price">
        <dnn:LabelControl ID="PriceLabelControl" runat="server" Text="Price" />
        <asp:Label runat="server" CssClass="PromotionPrice" Visible='<%# System.Convert.ToBoolean(Eval("ShowPrice")) %>' Text='<%# Eval("ProductPriceText") %>' />
        <asp:Label runat="server" CssClass='<%# System.Convert.ToBoolean(Eval("ShowPrice")) ? "OldPrice" : "ListPrice" %>' Text='<%# Eval("PriceText") %>' />
        <%# Eval("RecurringText") %>
      </div>
      <asp:Panel runat="server" CssClass="MSRP" Visible='<%# (bool)Eval("ShowMSRP") %>'>
        <dnn:LabelControl ID="MSRPLabelControl" runat="server" Text="MSRP" />
        <%# Eval("MSRPText") %>
      </asp:Panel>
      <asp:Label runat="server" CssClass="Savings" Visible='<%# (bool)Eval("ShowSavings") %>' Text='<%# Eval("SavingsText") %>' />
      <asp:PlaceHolder runat="server" Visible='<%# System.Convert.ToBoolean(Eval("ShowProductComparison")) %>'>
        <label class="Compare"><input type="checkbox" <%# System.Convert.ToBoolean(Eval("ProductInComparisonList")) ? "checked=\"checked\"" : "" %> onclick="Standard6SetProductComparison(<%# Eval("ProductVariantID") %>, this.checked)" /> Compare</label>
        <a href="<%# Eval("ProductComparisonImageUrl") %>">View comparison</a>
      </asp:PlaceHolder>
      <asp:PlaceHolder runat="server" Visible='<%# (bool)Eval("ShowQuantityLabel") %>'><dnn:LabelControl ID="QuantityLabelControl" runat="server" ControlName="QuantitySpinner" Text="Quantity" /></asp:PlaceHolder>
      <dnnweb:DnnNumericTextBox ID="QuantitySpinner" runat="server" ShowSpinButtons="true" Visible='<%# (bool)Eval("ShowQuantity") %>' Enabled='<%# (bool)Eval("EnableQuantity") %>' Text='<%# Eval("Quantity") %>' MinValue='<%# double.Parse((string)Eval("MinOrderQuantity")) %>' MaxValue='<%# double.Parse((string)Eval("MaxOrderQuantity")) %>' />
      <asp:PlaceHolder runat="server" Visible='<%# System.Convert.ToBoolean(Eval("ShowActions")) %>'>
        <asp:LinkButton runat="server" CommandName="Details" Text="See details" Visible='<%# (bool)Eval("ShowSeeDetailsAction") %>' />
        <asp:LinkButton runat="server" CommandName="InternetOrder" Text="Add to cart" Visible='<%# (bool)Eval("ShowAddToCartAction") %>' />
        <asp:LinkButton runat="server" CommandName="AddToCart" Text="Quick view" Visible='<%# (bool)Eval("ShowAddToCartAction") %>' />
        <asp:HyperLink runat="server" NavigateUrl='<%# Eval("BuyNowPageActionUrl") %>' Text="Buy now" Visible='<%# (bool)Eval("ShowBuyNowAction") %>' />
      </asp:PlaceHolder>
    </td>
  </ItemTemplate>
  <EmptyDataTemplate><div class="NoProducts">No products found.</div></EmptyDataTemplate>
</asp:ListView>
<asp:DataPager ID="FooterProductListDataPager" runat="server" PagedControlID="ProductListListView" OnPreRender="ProductListDataPager_PreRender">
  <Fields>
    <asp:NumericPagerField />
    <asp:NextPreviousPagerField ShowFirstPageButton="false" ShowPreviousPageButton="false" ShowNextPageButton="true" ShowLastPageButton="true" NextPageText=">" LastPageText=">>" />
  </Fields>
</asp:DataPager>
