<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard9.Display" %>
<%@ Import Namespace="Fenrotor.Business.Fenrotor.SolmeTec" %>
<%@ Import Namespace="Fenrotor.Data.Dnn" %>
<%@ Register TagPrefix="dnn" Namespace="DotNetNuke.UI.UserControls" Assembly="DotNetNuke" %>
<%@ Register TagPrefix="dnnweb" Namespace="DotNetNuke.Web.UI.WebControls" Assembly="DotNetNuke" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<script type="text/javascript">
  // The numeric box is a plain input here: $find falls back to an object reading its value.
  (function () {
    var find = window.$find;
    window.$find = function (id) {
      var component = find && find(id);
      if (component) return component;
      var element = document.getElementById(id);
      return element && { get_value: function () { return element.value; } };
    };
  })();
  // The buttons build the URL of a page action (see Page_Load); it is simply opened.
  function RadAjaxManager_OnRequestStart(url) { location.href = url; }
  // The dynamic form's values as one query value: server control ID (last part of the client ID) = value.
  function DynamicFormQuery(key) {
    var fields = document.querySelectorAll('#<%= ClientID %>_DynamicForm input, #<%= ClientID %>_DynamicForm select, #<%= ClientID %>_DynamicForm textarea');
    var values = [];
    for (var i = 0; i < fields.length; i++) {
      var field = fields[i];
      if (!field.id || field.type === 'hidden' && field.id.indexOf('__') === 0) continue;
      if (field.type === 'radio' && !field.checked) continue;
      var value = field.type === 'checkbox' ? String(field.checked) : field.value;
      values.push(encodeURIComponent(field.id.substring(field.id.lastIndexOf('_') + 1)) + '=' + encodeURIComponent(value));
    }
    return values.length ? '&' + key + '=' + encodeURIComponent(values.join('&')) : '';
  }
  function swapImageByElementIDAndURL(elementID, url, alternateText) {
    var image = document.getElementById(elementID);
    image.src = url;
    if (alternateText !== undefined) { image.alt = alternateText; image.title = alternateText; }
  }
  // SetProductComparison is a control method of this template (see ClientAPI.RegisterControlMethods).
  function SetProductComparison(productVariantID, include) {
    var request = new XMLHttpRequest();
    request.open('POST', location.href, true);
    request.setRequestHeader('Content-Type', 'application/x-www-form-urlencoded');
    request.send('__DNNCAPISCI=' + encodeURIComponent('<%= ClientID %>') + '&__DNNCAPISCM=SetProductComparison&__DNNCAPISCP=' + encodeURIComponent(productVariantID + '|' + include));
  }
  function DisplayNotification(productVariantID) { SetProductComparison(productVariantID, true); }
  function HideNotification() { SetProductComparison('<%= variant != null ? variant.ProductVariantID : 0 %>', false); }
</script>
<asp:PlaceHolder ID="MessagePlaceHolder" runat="server" />
<div class="Gallery">
  <asp:Image ID="DisplayGalleryImage" runat="server" />
</div>
<asp:Panel ID="ProductComparisonPanel" runat="server" CssClass="Comparison">
  <asp:CheckBox ID="ProductComparisonCheckBox" runat="server" Text="Compare" />
  <asp:HyperLink ID="ProductComparisonHyperLink" runat="server" Text="View comparison" />
</asp:Panel>
<% if (product != null && variant != null) { %>
<h1><%: ContentLocale.GetValue(product.Name) %></h1>
<% } %>
<div class="Variant">
  <dnn:LabelControl ID="SelectOptionLabelControl" runat="server" ControlName="ProductVariantDropDownList" Text="Select option" />
  <asp:DropDownList ID="ProductVariantDropDownList" runat="server" Visible="false" />
  <asp:Label ID="ProductVariantNameLabel" runat="server" />
  <asp:HiddenField ID="ProductVariantIDHiddenField" runat="server" />
</div>
<asp:Panel ID="SKUPanel" runat="server">
  <%= DotNetNuke.Services.Localization.Localization.GetString("SKU.Text", LocalResourceFile) ?? "SKU" %>: <%: variant != null ? variant.SKU : "" %>
</asp:Panel>
<div class="Pricing">
<% if (product != null && variant != null) { %>
  <span class="Price"><%: Configuration.GeneralPriceDisplayMode == 2 ? CurrencyController.Instance.FormatCurrency(PortalId, variant.CombinedPriceWithTax) : CurrencyController.Instance.FormatCurrency(PortalId, variant.CombinedPrice) %></span>
<% } %>
  <dnn:LabelControl ID="MSRPLabelControl" runat="server" Text="MSRP" />
  <asp:Label ID="MSRPValueLabel" runat="server" />
  <asp:Label ID="MSRPRecurringLabel" runat="server" />
  <dnn:LabelControl ID="SavingsLabelControl" runat="server" Text="Savings" />
  <asp:Label ID="SavingsValueLabel" runat="server" />
</div>
<asp:Panel ID="InventoryPanel" runat="server">
  <%= DotNetNuke.Services.Localization.Localization.GetString("Inventory.Text", LocalResourceFile) ?? "In stock" %>: <%: variant != null && variant.Inventory.HasValue ? variant.Inventory.Value.ToString() : "" %>
</asp:Panel>
<div id="<%= ClientID %>_DynamicForm" class="DynamicForm">
  <asp:PlaceHolder ID="DynamicFormPlaceHolder" runat="server" />
  <asp:ListView ID="DynamicFormListView" runat="server" OnItemCreated="DynamicFormListView_ItemCreated">
    <LayoutTemplate><table><asp:PlaceHolder ID="itemPlaceholder" runat="server" /></table></LayoutTemplate>
    <ItemTemplate>
      <tr>
        <td><asp:PlaceHolder ID="DynamicFormLabel" runat="server" /></td>
        <td><asp:PlaceHolder ID="DynamicFormEntry" runat="server" /><asp:PlaceHolder ID="DynamicFormValidator" runat="server" /></td>
      </tr>
    </ItemTemplate>
  </asp:ListView>
</div>
<div class="Order">
  <dnn:LabelControl ID="OrderQuantityLabelControl" runat="server" ControlName="QuantityDnnNumericTextBox" Text="Quantity" />
  <dnnweb:DnnNumericTextBox ID="QuantityDnnNumericTextBox" runat="server" Text="1" MinValue="1" ShowSpinButtons="true" />
  <asp:RangeValidator ID="QuantityRangeValidator" runat="server" ControlToValidate="QuantityDnnNumericTextBox" ValidationGroup="AddToCart" Type="Integer" MinimumValue="1" MaximumValue="2147483647" Display="Dynamic" Text="*" />
  <asp:Label ID="SoldOutLabel" runat="server" Text="Sold out" Visible="false" />
  <dnnweb:DnnRadButton ID="AddToCartDnnRadButton" runat="server" ValidationGroup="AddToCart" Text="Add to cart" />
  <dnnweb:DnnRadButton ID="BuyNowDnnRadButton" runat="server" ValidationGroup="AddToCart" Text="Buy now" />
  <dnnweb:DnnRadButton ID="UpdateDnnRadButton" runat="server" ValidationGroup="AddToCart" Text="Update" />
  <dnnweb:DnnRadButton ID="AddToWishListDnnRadButton" runat="server" CausesValidation="false" OnClientClick="return false;" />
  <dnnweb:DnnContextMenu ID="AddToWishListDnnContextMenu" runat="server" />
</div>
<dnnweb:DnnTabStrip ID="DetailsViewDnnTabStrip" runat="server" MultiPageID="DetailsViewDnnMultiPage">
  <Tabs>
    <telerik:RadTab Value="ProductSummary" />
    <telerik:RadTab Value="ProductDescription" />
    <telerik:RadTab Value="ProductSpecifications" />
    <telerik:RadTab Value="ProductImages" />
    <telerik:RadTab Value="ProductRatings" />
    <telerik:RadTab Value="ProductImages2" />
  </Tabs>
</dnnweb:DnnTabStrip>
<dnnweb:DnnMultiPage ID="DetailsViewDnnMultiPage" runat="server">
  <telerik:RadPageView ID="ProductSummaryPageView" runat="server">
    <% if (product != null && variant != null) { %><%= String.IsNullOrEmpty(ContentLocale.GetValue(variant.Summary)) ? ContentLocale.GetValue(product.Summary) : ContentLocale.GetValue(variant.Summary) %><% } %>
  </telerik:RadPageView>
  <telerik:RadPageView ID="ProductDescriptionPageView" runat="server">
    <% if (product != null && variant != null) { %><%= String.IsNullOrEmpty(ContentLocale.GetValue(variant.Overview)) ? ContentLocale.GetValue(product.Overview) : ContentLocale.GetValue(variant.Overview) %><% } %>
  </telerik:RadPageView>
  <telerik:RadPageView ID="ProductSpecificationsPageView" runat="server">
    <% if (product != null && variant != null) { %><%= String.IsNullOrEmpty(ContentLocale.GetValue(variant.Specifications)) ? ContentLocale.GetValue(product.Specifications) : ContentLocale.GetValue(variant.Specifications) %><% } %>
  </telerik:RadPageView>
  <telerik:RadPageView ID="ProductImagesPageView" runat="server">
    <asp:ListView ID="DisplayTileGalleryListView" runat="server">
      <LayoutTemplate><div class="TileGallery"><asp:PlaceHolder ID="itemPlaceholder" runat="server" /></div></LayoutTemplate>
      <ItemTemplate><a href="#" onclick="<%# Eval("GalleryHyperlinkOnClick") %>"><asp:Image ID="TileImage" runat="server" ImageUrl='<%# Eval("GalleyImageUrl") %>' AlternateText='<%# Eval("GalleryHyperlinkAlternateText") %>' /></a></ItemTemplate>
    </asp:ListView>
  </telerik:RadPageView>
  <telerik:RadPageView ID="ProductRatingsPageView" runat="server" />
  <telerik:RadPageView ID="ProductImages2PageView" runat="server">
    <asp:Image ID="DetailedGalleryImage" runat="server" />
    <asp:ListView ID="DetailedTileGalleryListView" runat="server">
      <LayoutTemplate><div class="TileGallery"><asp:PlaceHolder ID="itemPlaceholder" runat="server" /></div></LayoutTemplate>
      <ItemTemplate><a href="#" onclick="<%# Eval("GalleryHyperlinkOnClick") %>"><asp:Image ID="TileImage" runat="server" ImageUrl='<%# Eval("GalleyImageUrl") %>' AlternateText='<%# Eval("GalleryHyperlinkAlternateText") %>' /></a></ItemTemplate>
    </asp:ListView>
  </telerik:RadPageView>
</dnnweb:DnnMultiPage>
<asp:Panel ID="RequiredProductPanel" runat="server" CssClass="RequiredProducts">
  <asp:GridView ID="RequiredProductGridView" runat="server" AutoGenerateColumns="false">
    <Columns>
      <asp:BoundField HeaderText="Required product" DataField="ProductVariantName" />
      <asp:BoundField HeaderText="Price" DataField="ProductVariantPrice" />
    </Columns>
  </asp:GridView>
</asp:Panel>
<asp:Panel ID="RelatedProductPanel" runat="server" CssClass="RelatedProducts" Visible="false">
  <asp:ListView ID="RelatedProductListView" runat="server">
    <LayoutTemplate><div class="RelatedProductListView"><asp:PlaceHolder ID="itemPlaceholder" runat="server" /></div></LayoutTemplate>
    <ItemTemplate>
      <div class="RelatedProduct">
        <asp:HyperLink ID="RelatedProductImageHyperLink" runat="server" NavigateUrl='<%# Eval("ProductDetailUrl") %>' Visible='<%# System.Convert.ToBoolean(Eval("HasGallery")) %>'>
          <asp:Image ID="RelatedProductImage" runat="server" ImageUrl='<%# Eval("GalleryImageUrl") %>' AlternateText='<%# Eval("AlternateText") %>' Width='<%# RelatedProductGalleryImageWidth %>' />
        </asp:HyperLink>
        <asp:HyperLink ID="RelatedProductHyperLink" runat="server" NavigateUrl='<%# Eval("ProductDetailUrl") %>' Text='<%# Eval("Name") %>' />
        <del runat="server" visible='<%# System.Convert.ToBoolean(Eval("PromotionPriceExists")) %>'><%# Eval("FormattedPrice") %></del>
        <%# Eval("TrueDisplayPrice") %> <%# Eval("PriceRecurringInterval") %>
      </div>
    </ItemTemplate>
  </asp:ListView>
</asp:Panel>
