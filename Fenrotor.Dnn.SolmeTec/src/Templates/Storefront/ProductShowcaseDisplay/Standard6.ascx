<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductShowcase.Standard6.Display" %>
<%@ Register TagPrefix="dnnweb" Namespace="DotNetNuke.Web.UI.WebControls" Assembly="DotNetNuke" %>
<script type="text/javascript">
  // ItemDataBound reads the quantity box with $('#id').val(); without jQuery on the page a minimal $ does that.
  if (typeof window.$ !== 'function') window.$ = function (selector) { var el = document.querySelector(selector); return { val: function () { return el ? el.value : ''; } }; };
</script>
<div class="ProductShowcase" data-display-effect="<%= ProductShowcaseDisplayEffect %>" data-scroll-direction="<%= ProductShowcaseScrollDirection %>" data-frame-duration="<%= ProductShowcaseFrameDuration %>" data-scroll-duration="<%= ProductShowcaseScrollDuration %>" data-wrap-frames="<%= ProductShowcaseWrapFrames %>" data-visible-items="<%= ProductShowcaseVisibleMaxItems %>" style="width:<%= ProductShowcaseWidth %>;height:<%= ProductShowcaseHeight %>">
<asp:Panel ID="ProductShowcaseRotatorPanel" runat="server" CssClass="ProductShowcaseRotator">
  <%-- Only an item template: ItemDataBound looks for the item's buttons in every item.
       The action scripts call __doPostBack(url, ''); inside the click handler that name is the page navigation to url. --%>
  <asp:Repeater ID="ProductShowcaseRepeater" runat="server" OnItemDataBound="ProductShowcaseRepeater_ItemDataBound">
    <ItemTemplate>
      <div class="ProductShowcaseItem" data-product-variant="<%# Eval("ProductVariantID") %>">
        <asp:HyperLink runat="server" NavigateUrl='<%# Eval("DetailsPageUrl") %>' Visible='<%# "True".Equals(System.Convert.ToString(Eval("ImageHasValue"))) %>'>
          <asp:Image runat="server" ImageUrl='<%# Eval("ImageUrl") %>' AlternateText='<%# Eval("ImageAlternateText") %>' Width='<%# Eval("ImageWidth") as Unit? ?? Unit.Empty %>' />
        </asp:HyperLink>
        <asp:HyperLink runat="server" CssClass="ProductName" NavigateUrl='<%# Eval("DetailsPageUrl") %>' Text='<%# Eval("ProductName") %>' />
        <asp:Label runat="server" CssClass="Rating" Visible='<%# "True".Equals(System.Convert.ToString(Eval("ProductReviewsActiveAndAllowProductReview"))) %>' Text='<%# Eval("AverageOverallRatingRounded", "{0:0} / 5") %>' />
        <asp:Label runat="server" CssClass="PromotionPrice" Visible='<%# "True".Equals(System.Convert.ToString(Eval("HasPromotionPrice"))) %>' Text='<%# Eval("FormattedPromotionPrice") + " " + Eval("PromotionPriceText") %>' />
        <asp:Label runat="server" CssClass='<%# "True".Equals(System.Convert.ToString(Eval("HasPromotionPrice"))) ? "OldPrice" : "Price" %>' Visible='<%# "True".Equals(System.Convert.ToString(Eval("HasPrice"))) %>' Text='<%# Eval("FormattedPrice") %>' />
        <asp:Label runat="server" CssClass="Recurring" Text='<%# Eval("ProductVariantPriceText") %>' />
        <asp:Label runat="server" CssClass="SoldOut" Visible='<%# "True".Equals(System.Convert.ToString(Eval("StockStatusOutOfStockHasValue"))) %>' Text='<%# string.IsNullOrEmpty(System.Convert.ToString(Eval("StockStatusOutOfStockText"))) ? "Out of stock" : System.Convert.ToString(Eval("StockStatusOutOfStockText")) %>' />
        <asp:Label runat="server" CssClass="InStock" Visible='<%# "True".Equals(System.Convert.ToString(Eval("StockAvailabilityInStockHasValue"))) %>' Text='<%# Eval("StockAvailabilityInStockText") %>' />
        <asp:PlaceHolder runat="server" Visible='<%# "True".Equals(System.Convert.ToString(Eval("ProductQuantityHasValue"))) %>'>
          <dnnweb:DnnNumericTextBox ID="ProductShowcaseQuantityTextBox" runat="server" ShowSpinButtons="true" Text='<%# Eval("ProductQuantityDefaultValue") %>' ToolTip='<%# Eval("ProductQuantityTextBoxMinValue") + " - " + Eval("ProductQuantityTextBoxMaxValue") %>' />
        </asp:PlaceHolder>
        <asp:HyperLink runat="server" CssClass="Details" NavigateUrl='<%# Eval("DetailsPageUrl") %>' Text="See details" Visible='<%# "True".Equals(System.Convert.ToString(Eval("ProductSeeDetailsHasValue"))) %>' />
        <asp:LinkButton ID="ProductShowcaseAddToCartPseudoButton" runat="server" Text="Add to cart" CausesValidation="false" Visible='<%# "True".Equals(System.Convert.ToString(Eval("ProductAddToCartButtonHasValue"))) %>'
          OnClientClick='<%# "var __doPostBack=function(url){location.href=url;};" + Eval("ProductAddToCartPostBackUrl") + ";return false;" %>' />
        <asp:LinkButton ID="ProductShowcaseBuyNowPseudoButton" runat="server" Text="Buy now" CausesValidation="false" Visible='<%# "True".Equals(System.Convert.ToString(Eval("ProductBuyNowButtonHasValue"))) %>'
          OnClientClick='<%# "var __doPostBack=function(url){location.href=url;};" + Eval("ProductBuyNowPostBackUrl") + ";return false;" %>' />
      </div>
    </ItemTemplate>
  </asp:Repeater>
</asp:Panel>
</div>
