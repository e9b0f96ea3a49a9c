<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductList.Standard9.Display" %>
<%@ Register TagPrefix="dnn" Namespace="DotNetNuke.UI.UserControls" Assembly="DotNetNuke" %>
<%@ Register TagPrefix="dnnweb" Namespace="DotNetNuke.Web.UI.WebControls" Assembly="DotNetNuke" %>
<script runat="server">
  // The view modes and sort orders are store settings, so those two lists get their items (value, text) here, before the code reads them.
  protected override void OnInit(EventArgs e)
  {
    AddListItems(PageViewModeDropDownList, Configuration.ProductListPageViewModeDefault, "Grid", Configuration.ProductListPageViewModeVertical, "Grid", Configuration.ProductListPageViewModeHorizontal, "List");
    AddListItems(PageViewDisplayOrderDropDownList, Configuration.ProductListPageViewDisplayOrderDisplayOrderASC, "Default", Configuration.ProductListPageViewDisplayOrderDINameASC, "Name (A-Z)", Configuration.ProductListPageViewDisplayOrderDINameDESC, "Name (Z-A)",
      Configuration.ProductListPageViewDisplayOrderDateASC, "Oldest first", Configuration.ProductListPageViewDisplayOrderDateDESC, "Newest first", Configuration.ProductListPageViewDisplayOrderPriceASC, "Price (low to high)", Configuration.ProductListPageViewDisplayOrderPriceDESC, "Price (high to low)");
    base.OnInit(e);
  }

  private static void AddListItems(ListControl list, params string[] valuesAndTexts)
  {
    for (int i = 0; i < valuesAndTexts.Length; i += 2)
      if (!string.IsNullOrEmpty(valuesAndTexts[i]) && list.Items.FindByValue(valuesAndTexts[i]) == null) list.Items.Add(new ListItem(valuesAndTexts[i + 1], valuesAndTexts[i]));
  }
</script>
<script type="text/javascript">
  // SetProductComparison is a control method of this template (see ClientAPI.RegisterControlMethods).
  function Standard9SetProductComparison(productVariantID, include) {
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
      <asp:HyperLink runat="server" NavigateUrl='<%# Eval("urlName") %>' Visible='<%# "True".Equals(System.Convert.ToString(Eval("displayDetails"))) %>'><asp:Image runat="server" ImageUrl='<%# Eval("imageUrl") %>' AlternateText='<%# Eval("imageAlternateText") %>' Width='<%# Eval("imageWidth") as Unit? ?? Unit.Empty %>' /></asp:HyperLink>
      <asp:HyperLink runat="server" NavigateUrl='<%# Eval("urlName") %>' Text='<%# Eval("name") %>' />
    </div>
  </ItemTemplate>
</asp:ListView>
<asp:Panel ID="PageViewModePanel" runat="server" CssClass="PageView">
  <dnn:LabelControl ID="PageViewModeLabelControl" runat="server" ControlName="PageViewModeDropDownList" Text="View" />
  <asp:DropDownList ID="PageViewModeDropDownList" runat="server" AutoPostBack="true" OnSelectedIndexChanged="PageViewModeDropDownList_SelectedIndexChanged">
  </asp:DropDownList>
  <dnn:LabelControl ID="PageViewDisplayOrderLabelControl" runat="server" ControlName="PageViewDisplayOrderDropDownList" Text="Sort by" />
  <asp:DropDownList ID="PageViewDisplayOrderDropDownList" runat="server" AutoPostBack="true" OnSelectedIndexChanged="PageViewDisplayOrderDropDownList_SelectedIndexChanged">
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
    <asp:NextPreviousPagerField ShowPreviousPageButton="true" ShowNextPageButton="false" />
    <asp:NumericPagerField />
    <asp:NextPreviousPagerField ShowPreviousPageButton="false" ShowNextPageButton="true" />
  </Fields>
</asp:DataPager>
<asp:ListView ID="ProductListListView" runat="server" GroupItemCount="3" DataKeyNames="productVariantID" OnPagePropertiesChanging="ProductListListView_PagePropertiesChanging" OnItemDataBound="ProductListListView_ItemDataBound" OnItemCommand="ProductListListView_ItemCommand">
  <LayoutTemplate><table class="ProductList"><asp:PlaceHolder ID="groupPlaceholder" runat="server" /></table></LayoutTemplate>
  <GroupTemplate><tr><asp:PlaceHolder ID="itemPlaceholder" runat="server" /></tr></GroupTemplate>
  <ItemTemplate>
    <td class="Product">
      <asp:HyperLink runat="server" NavigateUrl='<%# Eval("url") %>' Visible='<%# "True".Equals(System.Convert.ToString(Eval("thumbnailMediaAvailable"))) %>'><asp:Image runat="server" ImageUrl='<%# Eval("thumbnailImageUrl") %>' AlternateText='<%# Eval("thumbnailMediaAlternateText") %>' Width='<%# Eval("thumbnailMediaWidth") as Unit? ?? Unit.Empty %>' /></asp:HyperLink>
      <h3><asp:HyperLink runat="server" NavigateUrl='<%# Eval("url") %>' Text='<%# Eval("name") %>' /></h3>
      <asp:Label runat="server" CssClass="Rating" Visible='<%# "True".Equals(System.Convert.ToString(Eval("hasRating"))) %>' Text='<%# Eval("rating", "{0:0} / 5") %>' />
      <asp:Panel runat="server" CssClass="Description" Visible='<%# "True".Equals(System.Convert.ToString(Eval("showDescription"))) %>'><%# Eval("description") %></asp:Panel>
      <asp:Panel runat="server" CssClass="Pricing" Visible='<%# "True".Equals(System.Convert.ToString(Eval("showPrice"))) %>'>
        <asp:Label runat="server" CssClass="SalesPrice" Visible='<%# "True".Equals(System.Convert.ToString(Eval("hasSalesPrice"))) %>' Text='<%# Eval("salesPriceText") + " " + Eval("salesPrice") %>' />
        <asp:Label runat="server" CssClass="ListPrice" Visible='<%# "True".Equals(System.Convert.ToString(Eval("hasListPrice"))) %>' Text='<%# Eval("listPrice") %>' />
        <asp:Label runat="server" CssClass="Price" Text='<%# Eval("priceText") + " " + Eval("displayPrice") %>' />
        <asp:Label runat="server" CssClass="RegularPrice" Text='<%# Eval("regularPrice") %>' />
        <asp:Label runat="server" CssClass="Savings" Visible='<%# "True".Equals(System.Convert.ToString(Eval("showSavings"))) %>' Text='<%# Eval("savings") %>' />
        <asp:Label runat="server" CssClass="DisplayText" Text='<%# Eval("displayText") %>' />
      </asp:Panel>
      <asp:Panel runat="server" CssClass="Compare" Visible='<%# "True".Equals(System.Convert.ToString(Eval("compareEnabled"))) %>'>
        <dnn:LabelControl ID="CompareLabelControl" runat="server" Text="Compare" />
        <input type="checkbox" <%# "True".Equals(System.Convert.ToString(Eval("compareText"))) ? "checked=\"checked\"" : "" %> onclick="Standard9SetProductComparison(<%# Eval("compareVariantID") %>, this.checked)" />
        <asp:HyperLink runat="server" NavigateUrl='<%# Eval("compareUrl") %>' Text="View comparison" />
      </asp:Panel>
      <asp:Panel runat="server" CssClass="Quantity" Visible='<%# "True".Equals(System.Convert.ToString(Eval("showQuantity"))) %>'>
        <dnn:LabelControl ID="LabelLabelControl" runat="server" ControlName="TextBoxControl" Text="Quantity" />
        <dnnweb:DnnNumericTextBox ID="TextBoxControl" runat="server" ShowSpinButtons="true" Enabled='<%# "True".Equals(System.Convert.ToString(Eval("addToCartEnabled"))) %>' Text='<%# Eval("quantityMinimum") %>' ToolTip='<%# Eval("quantityMinimum") + " - " + Eval("quantityMaximum") + " (" + Eval("quantityIncrements") + ")" %>' />
        <asp:Label runat="server" CssClass="Inventory" Visible='<%# "True".Equals(System.Convert.ToString(Eval("quantityInventoryUnitEnabled"))) && !"True".Equals(System.Convert.ToString(Eval("quantityIndefinitelyAvailable"))) %>' Text='<%# Eval("quantityInventory") + " " + (System.Convert.ToString(Eval("quantityInventory")) == "1" ? Eval("quantityInventoryUnitSingular") : Eval("quantityInventoryUnitPlural")) %>' />
      </asp:Panel>
      <dnn:LabelControl ID="MoreInfoLabelControl" runat="server" Text="More information" />
      <asp:LinkButton runat="server" CommandName="ProductVariantDetail" Text="See details" Visible='<%# "True".Equals(System.Convert.ToString(Eval("showSeeDetails"))) %>' />
      <asp:LinkButton runat="server" CommandName="ProductVariantAddToCart" Text="Add to cart" Visible='<%# "True".Equals(System.Convert.ToString(Eval("showAddToCart"))) %>' />
      <asp:LinkButton runat="server" CommandName="ProductVariantBuyNow" Text="Buy now" Visible='<%# "True".Equals(System.Convert.ToString(Eval("showBuyNow"))) %>' />
    </td>
  </ItemTemplate>
  <EmptyDataTemplate><div class="NoProducts">No products found.</div></EmptyDataTemplate>
</asp:ListView>
<asp:DataPager ID="FooterProductListDataPager" runat="server" PagedControlID="ProductListListView" OnPreRender="ProductListDataPager_PreRender">
  <Fields>
    <asp:NextPreviousPagerField ShowPreviousPageButton="true" ShowNextPageButton="false" />
    <asp:NumericPagerField />
    <asp:NextPreviousPagerField ShowPreviousPageButton="false" ShowNextPageButton="true" />
  </Fields>
</asp:DataPager>
