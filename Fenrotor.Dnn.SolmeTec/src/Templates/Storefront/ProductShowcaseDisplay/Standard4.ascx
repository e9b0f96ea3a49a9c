<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductShowcase.Standard4.Display" %>
<%@ Register TagPrefix="dnnweb" Namespace="DotNetNuke.Web.UI.WebControls" Assembly="DotNetNuke" %>
<script type="text/javascript">
  // The item links call __doPostBackReturnValue(url, '') and read the quantity box through $find(id).get_textBoxValue().
  function __doPostBackReturnValue(url) { location.href = url; return false; }
  (function () {
    var find = window.$find;
    window.$find = function (id) {
      var component = find ? find.apply(this, arguments) : null, box = component ? null : document.getElementById(id);
      return component || (box ? { get_textBoxValue: function () { return box.value; }, get_value: function () { return box.value; } } : null);
    };
  })();
</script>
<dnnweb:DnnRotator ID="ProductShowcaseDnnRotator" runat="server" OnItemDataBound="ProductShowcaseDnnRotator_ItemDataBound">
  <ItemTemplate>
    <div class="ProductShowcaseItem" data-product-variant="<%# Eval("ProductVariantID") %>">
      <asp:HyperLink runat="server" NavigateUrl='<%# Eval("NavigateUrl") %>' Visible='<%# "True".Equals(System.Convert.ToString(Eval("HasImage"))) %>'>
        <asp:Image runat="server" ImageUrl='<%# Eval("ImageUrl") %>' AlternateText='<%# Eval("ImageAlternateText") %>' Width='<%# Eval("ImageWidth") as Unit? ?? Unit.Empty %>' />
      </asp:HyperLink>
      <asp:HyperLink runat="server" CssClass="ProductName" NavigateUrl='<%# Eval("NavigateUrl") %>' Text='<%# Eval("ProductName") %>' ToolTip='<%# Eval("ProductTitle") %>' />
      <asp:HyperLink runat="server" CssClass="Rating" NavigateUrl='<%# Eval("ProductReviewNavigateUrl") %>' Visible='<%# "True".Equals(System.Convert.ToString(Eval("HasProductReviews"))) %>' Text='<%# Eval("AverageOverallRating") + " / 5" %>' />
      <asp:Label runat="server" CssClass='<%# System.Convert.ToString(Eval("PromotionalPriceCssClass")) %>' Visible='<%# "True".Equals(System.Convert.ToString(Eval("HasPromotionalPrice"))) %>' Text='<%# Eval("PromotionalPrice") %>' />
      <asp:Label runat="server" CssClass='<%# "True".Equals(System.Convert.ToString(Eval("HasPromotionalPrice"))) ? "OldPrice" : "Price" %>' Text='<%# Eval("DisplayPrice") %>' />
      <asp:Label runat="server" CssClass="Recurring" Text='<%# Eval("RecurringInterval") %>' />
      <asp:PlaceHolder runat="server" Visible='<%# "True".Equals(System.Convert.ToString(Eval("HasQuantityText"))) %>'>
        <dnnweb:DnnNumericTextBox ID="ntxtQuantity" runat="server" ShowSpinButtons="true" Text='<%# Eval("QuantityInitialValue") %>' />
        <asp:Label runat="server" CssClass="QuantityRange" Visible='<%# "True".Equals(System.Convert.ToString(Eval("HasQuantityRangeText"))) %>' Text='<%# Eval("MinQuantityText") + " - " + Eval("MaxQuantityText") %>' />
      </asp:PlaceHolder>
      <asp:Label runat="server" CssClass="Stock" Visible='<%# "True".Equals(System.Convert.ToString(Eval("HasStockQuantityText"))) %>' Text='<%# Eval("StockQuantity") %>' />
      <asp:Label runat="server" CssClass="SoldOut" Text="Out of stock" Visible='<%# "True".Equals(System.Convert.ToString(Eval("HasOutOfStockText"))) %>' />
      <asp:LinkButton ID="lnkAddToCart" runat="server" Text="Add to cart" CausesValidation="false" Visible='<%# "True".Equals(System.Convert.ToString(Eval("HasAddToCartLink"))) && "True".Equals(System.Convert.ToString(Eval("HasAddToCartButton"))) %>'
        OnClientClick='<%# Eval("AddToCartOnClientClick") + ";return false;" %>' />
      <asp:LinkButton ID="lnkConfigure" runat="server" Text='<%# string.IsNullOrEmpty(System.Convert.ToString(Eval("ConfigureText"))) ? "Configure" : System.Convert.ToString(Eval("ConfigureText")) %>' CausesValidation="false" Visible='<%# "True".Equals(System.Convert.ToString(Eval("HasConfigureLink"))) %>'
        OnClientClick='<%# Eval("AddToCartNavigateUrl") + ";return false;" %>' />
    </div>
  </ItemTemplate>
</dnnweb:DnnRotator>
