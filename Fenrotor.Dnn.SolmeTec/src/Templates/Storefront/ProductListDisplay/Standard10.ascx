<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductList.Standard10.Display" %>
<%@ Register TagPrefix="dnn" Namespace="DotNetNuke.UI.UserControls" Assembly="DotNetNuke" %>
<%@ Register TagPrefix="dnnweb" Namespace="DotNetNuke.Web.UI.WebControls" Assembly="DotNetNuke" %>
<script type="text/javascript">
  // SetProductComparison is a control method of this template (see ClientAPI.RegisterControlMethods).
  function Standard10SetProductComparison(productVariantID, include) {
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
    <div class="SubCategory">
      <asp:HyperLink runat="server" NavigateUrl='<%# Eval("Hyperlink") %>' Visible='<%# "True".Equals(System.Convert.ToString(Eval("HasPhoto"))) %>'><asp:Image runat="server" ImageUrl='<%# Eval("Photo") %>' AlternateText='<%# Eval("Name") %>' Width='<%# Eval("PhotoDisplayWidth") as Unit? ?? Unit.Empty %>' /></asp:HyperLink>
      <asp:HyperLink runat="server" NavigateUrl='<%# Eval("HasLink") %>' Text='<%# Eval("ShowName") %>' ToolTip='<%# Eval("Name") %>' />
    </div>
  </ItemTemplate>
</asp:ListView>
<asp:Panel ID="PageViewModePanel" runat="server" CssClass="PageView">
  <dnn:LabelControl ID="PageViewModeLabelControl" runat="server" ControlName="PageViewModeDropDownList" Text="View" />
  <asp:DropDownList ID="PageViewModeDropDownList" runat="server" AutoPostBack="true" OnSelectedIndexChanged="PageViewModeDropDownList_SelectedIndexChanged">
    <asp:ListItem Value="Straggered" Text="Staggered" Selected="True" />
    <asp:ListItem Value="List" Text="List" />
  </asp:DropDownList>
  <dnn:LabelControl ID="PageViewDisplayOrderLabelControl" runat="server" ControlName="PageViewDisplayOrderDropDownList" Text="Sort by" />
  <asp:DropDownList ID="PageViewDisplayOrderDropDownList" runat="server" AutoPostBack="true" OnSelectedIndexChanged="PageViewDisplayOrderDropDownList_SelectedIndexChanged">
    <asp:ListItem Value="1" Text="Popularity" Selected="True" />
    <asp:ListItem Value="2" Text="Name (A-Z)" />
    <asp:ListItem Value="3" Text="Name (Z-A)" />
    <asp:ListItem Value="4" Text="Price (low to high)" />
    <asp:ListItem Value="5" Text="Price (high to low)" />
    <asp:ListItem Value="6" Text="Rating (high to low)" />
    <asp:ListItem Value="7" Text="Rating (low to high)" />
    <asp:ListItem Value="8" Text="Newest" />
    <asp:ListItem Value="9" Text="Oldest" />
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
    <asp:NextPreviousPagerField ShowPreviousPageButton="true" ShowNextPageButton="false" PreviousPageText="&lt; Previous" />
    <asp:NumericPagerField />
    <asp:NextPreviousPagerField ShowPreviousPageButton="false" ShowNextPageButton="true" NextPageText="Next &gt;" />
  </Fields>
</asp:DataPager>
<asp:ListView ID="ProductListListView" runat="server" GroupItemCount="3" DataKeyNames="ProductVariantID" OnPagePropertiesChanging="ProductListListView_PagePropertiesChanging" OnItemDataBound="ProductListListView_ItemDataBound" OnItemCommand="ProductListListView_ItemCommand">
  <LayoutTemplate><table class="ProductList"><asp:PlaceHolder ID="groupPlaceholder" runat="server" /></table></LayoutTemplate>
  <GroupTemplate><tr><asp:PlaceHolder ID="itemPlaceholder" runat="server" /></tr></GroupTemplate>
  <ItemTemplate>
    <td class="Product">
      <asp:HyperLink runat="server" NavigateUrl='<%# Eval("Hyperlink") %>' Visible='<%# "True".Equals(System.Convert.ToString(Eval("HasPhoto"))) %>'><asp:Image runat="server" ImageUrl='<%# Eval("PhotoUrl") %>' AlternateText='<%# Eval("PhotoAlternateText") %>' Width='<%# Eval("PhotoDisplayWidth") as Unit? ?? Unit.Empty %>' /></asp:HyperLink>
      <dnn:LabelControl ID="ItemCodeLabel_Label" runat="server" Text="Item" />
      <h3><asp:HyperLink runat="server" NavigateUrl='<%# Eval("Hyperlink") %>' Text='<%# Eval("ItemName") %>' ToolTip='<%# Eval("ProductName") %>' /></h3>
      <dnn:LabelControl ID="ItemDescription_Label" runat="server" Text="Description" />
      <asp:Panel runat="server" CssClass="Summary" Visible='<%# "True".Equals(System.Convert.ToString(Eval("ShowSummary"))) %>'><%# Eval("Summary") %></asp:Panel>
      <asp:Panel runat="server" CssClass="Rating" Visible='<%# "True".Equals(System.Convert.ToString(Eval("AllowProductReview"))) %>'>
        <dnn:LabelControl ID="Rating_Label" runat="server" Text="Rating" />
        <%# Eval("Rating", "{0:0} / 5") %>
      </asp:Panel>
      <asp:Label runat="server" CssClass='<%# "PromotionPrice " + Eval("PromotionPriceDisplayMode") %>' Visible='<%# "True".Equals(System.Convert.ToString(Eval("HasPromotionPrice"))) %>' Text='<%# Eval("FormattedPromotionPrice") %>' />
      <asp:Label runat="server" CssClass='<%# "Price " + Eval("PriceDisplayMode") %>' Visible='<%# "True".Equals(System.Convert.ToString(Eval("ShowPrice"))) %>' Text='<%# Eval("FormattedPrice") %>' />
      <asp:Label runat="server" CssClass="Recurring" Text='<%# Eval("FormattedRecurring") %>' />
      <asp:Label runat="server" CssClass='<%# "MSRP " + Eval("MSRPDisplayMode") %>' Visible='<%# "True".Equals(System.Convert.ToString(Eval("ShowMSRP"))) %>' Text='<%# Eval("FormattedMSRP") %>' />
      <asp:Label runat="server" CssClass="Savings" Visible='<%# "True".Equals(System.Convert.ToString(Eval("ShowSavings"))) %>' Text='<%# Eval("FormattedSavings") %>' />
      <asp:Panel runat="server" CssClass="Compare" Visible='<%# "True".Equals(System.Convert.ToString(Eval("AllowCompare"))) %>'>
        <input type="checkbox" <%# "True".Equals(System.Convert.ToString(Eval("Compare"))) ? "checked=\"checked\"" : "" %> onclick="Standard10SetProductComparison(<%# Eval("CompareID") %>, this.checked)" />
        <asp:HyperLink runat="server" NavigateUrl='<%# Eval("CompareUrl") %>' Text="Compare" />
      </asp:Panel>
      <asp:PlaceHolder runat="server" Visible='<%# "True".Equals(System.Convert.ToString(Eval("ShowQuantity"))) %>'>
        <dnnweb:DnnNumericTextBox ID="ProductQuantity" runat="server" ShowSpinButtons="true" Text='<%# Eval("DefaultQuantity") %>' />
        <asp:Label runat="server" CssClass="Range" Visible='<%# "True".Equals(System.Convert.ToString(Eval("ShowRange"))) %>' Text='<%# Eval("RangeMin") + " - " + Eval("RangeMax") %>' />
      </asp:PlaceHolder>
      <asp:LinkButton runat="server" CommandName="ViewDetails" Text="See details" Visible='<%# "True".Equals(System.Convert.ToString(Eval("ShowSeeDetails"))) %>' />
      <asp:LinkButton runat="server" CommandName="AddToCart" Text="Add to cart" Visible='<%# "True".Equals(System.Convert.ToString(Eval("ShowAddToCart"))) %>' />
      <asp:HyperLink runat="server" NavigateUrl='<%# Eval("AddHyperlink") %>' Text="Add to cart" Visible='<%# "True".Equals(System.Convert.ToString(Eval("ShowAddToCartLink"))) %>' />
      <asp:HyperLink runat="server" NavigateUrl='<%# Eval("AddHyperlink") %>' Text="Buy now" Visible='<%# "True".Equals(System.Convert.ToString(Eval("ShowBuyNowLink"))) %>' />
      <asp:LinkButton runat="server" CommandName="AddToWishlist" Text="Add to wish list" Visible='<%# "True".Equals(System.Convert.ToString(Eval("ShowAddToCart"))) %>' />
      <asp:LinkButton runat="server" CommandName="AddToRegistry" Text="Add to registry" Visible='<%# "True".Equals(System.Convert.ToString(Eval("ShowAddToCart"))) %>' />
      <asp:LinkButton runat="server" CommandName="AddToGiftRegistry" Text="Add to gift registry" Visible='<%# "True".Equals(System.Convert.ToString(Eval("ShowAddToCart"))) %>' />
    </td>
  </ItemTemplate>
  <EmptyDataTemplate><div class="NoProducts">No products found.</div></EmptyDataTemplate>
</asp:ListView>
<asp:DataPager ID="FooterProductListDataPager" runat="server" PagedControlID="ProductListListView" OnPreRender="ProductListDataPager_PreRender">
  <Fields>
    <asp:NextPreviousPagerField ShowPreviousPageButton="true" ShowNextPageButton="false" PreviousPageText="&lt; Previous" />
    <asp:NumericPagerField />
    <asp:NextPreviousPagerField ShowPreviousPageButton="false" ShowNextPageButton="true" NextPageText="Next &gt;" />
  </Fields>
</asp:DataPager>
