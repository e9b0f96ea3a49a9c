<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductShowcase.Standard7.Display" %>
<%@ Register TagPrefix="dnnweb" Namespace="DotNetNuke.Web.UI.WebControls" Assembly="DotNetNuke" %>
<script type="text/javascript">
  // ItemDataBound writes "$('#id').val()" into each action URL where the quantity goes; it is read here when the link is clicked.
  function Standard7Go(url) {
    location.href = url.replace(/\$\('#([^']+)'\)\.val\(\)/g, function (m, id) { var box = document.getElementById(id); return encodeURIComponent(box ? box.value : ''); });
    return false;
  }
</script>
<div class="ProductShowcase" data-display-effect="<%= ProductShowcaseDisplayEffect %>" data-scroll-direction="<%= ProductShowcaseScrollDirection %>" data-frame-duration="<%= ProductShowcaseFrameDuration %>" data-scroll-duration="<%= ProductShowcaseScrollDuration %>" data-wrap-frames="<%= ProductShowcaseWrapFrames %>" data-visible-items="<%= ProductShowcaseVisibleMaxItems %>" style="width:<%= ProductShowcaseWidth %>;height:<%= ProductShowcaseHeight %>">
<asp:Panel ID="ProductShowcaseRotatorPanel" runat="server" CssClass="ProductShowcaseRotator">
  <%-- Only an item template: ItemDataBound looks for all four links and the quantity box in every item. --%>
  <asp:Repeater ID="ProductShowcaseRepeater" runat="server" OnItemDataBound="ProductShowcaseRepeater_ItemDataBound">
    <ItemTemplate>
      <div class="ProductShowcaseItem" data-product-variant="<%# Eval("ProductVariantID") %>">
        <asp:HyperLink runat="server" NavigateUrl='<%# Eval("ProductImageHyperLink") %>' Visible='<%# "True".Equals(System.Convert.ToString(Eval("ProductImageVisible"))) %>'>
          <asp:Image runat="server" ImageUrl='<%# Eval("ProductImageURL") %>' AlternateText='<%# Eval("ProductImageAlternateText") %>' Width='<%# Eval("ProductImageWidth") as Unit? ?? Unit.Empty %>' />
        </asp:HyperLink>
        <asp:HyperLink runat="server" CssClass="ProductName" NavigateUrl='<%# Eval("ProductURL") %>' Text='<%# Eval("Name") %>' ToolTip='<%# Eval("ShortDescription") %>' />
        <asp:Label runat="server" CssClass="Rating" Visible='<%# "True".Equals(System.Convert.ToString(Eval("ProductOverallHasRating"))) %>' Text='<%# Eval("ProductDefaultRating", "{0:0} / 5") %>' />
        <asp:Label runat="server" CssClass="PromotionPrice" Visible='<%# "True".Equals(System.Convert.ToString(Eval("IsPromotion"))) %>' Text='<%# Eval("PriceCurrency") + "" + Eval("PriceText") %>' />
        <asp:Label runat="server" CssClass='<%# "True".Equals(System.Convert.ToString(Eval("IsPromotion"))) ? "OldPrice" : "Price" %>' Visible='<%# "True".Equals(System.Convert.ToString(Eval("OriginalPriceVisible"))) %>' Text='<%# Eval("OriginalPriceText") %>' />
        <asp:Label runat="server" CssClass="Recurring" Text='<%# Eval("RecurringInterval") %>' />
        <asp:PlaceHolder runat="server" Visible='<%# "True".Equals(System.Convert.ToString(Eval("QuantityInputVisible"))) && "True".Equals(System.Convert.ToString(Eval("BuyNowQuantityInputVisible"))) %>'>
          <dnnweb:DnnNumericTextBox ID="BuyNowQuantityTextBox" runat="server" ShowSpinButtons="true" Text='<%# Eval("BuyNowQuantityInputMinValue") %>' ToolTip='<%# Eval("QuantityInputMinValue") + " - " + Eval("QuantityInputMaxValue") %>' />
        </asp:PlaceHolder>
        <asp:Label runat="server" CssClass="SoldOut" Text="Out of stock" Visible='<%# "True".Equals(System.Convert.ToString(Eval("BuyNowEmptyInventory"))) %>' />
        <asp:HyperLink runat="server" CssClass="Details" NavigateUrl='<%# Eval("SeeDetailsNavigateURL") %>' Text="See details" Visible='<%# "True".Equals(System.Convert.ToString(Eval("SeeDetailsVisible"))) %>' />
        <asp:LinkButton ID="AddToCartLinkButton" runat="server" CausesValidation="false" Visible='<%# "True".Equals(System.Convert.ToString(Eval("AddToCartVisible"))) %>'
          Text='<%# string.IsNullOrEmpty(System.Convert.ToString(Eval("AddToCartText"))) ? "Add to cart" : System.Convert.ToString(Eval("AddToCartText")) %>' ToolTip='<%# Eval("AddToCartToolTipText") %>'
          OnClientClick='<%# "return Standard7Go(\"" + Eval("AddToCartNavigateURL") + "\");" %>' />
        <asp:LinkButton ID="BuyNowLinkButton" runat="server" CausesValidation="false" Visible='<%# "True".Equals(System.Convert.ToString(Eval("BuyNowVisible"))) %>'
          Text='<%# string.IsNullOrEmpty(System.Convert.ToString(Eval("BuyNowText"))) ? "Buy now" : System.Convert.ToString(Eval("BuyNowText")) %>' ToolTip='<%# Eval("BuyNowToolTipText") %>'
          OnClientClick='<%# "return Standard7Go(\"" + Eval("BuyNowNavigateURL") + "\");" %>' />
        <asp:LinkButton ID="AddToWishListLinkButton" runat="server" Text="Add to wish list" CausesValidation="false" Visible='<%# "True".Equals(System.Convert.ToString(Eval("AddToWishListVisible"))) %>'
          OnClientClick='<%# "return Standard7Go(\"" + Eval("AddToWishListNavigateURL") + "\");" %>' />
        <asp:LinkButton ID="AddToQuoteLinkButton" runat="server" Text="Add to quote" CausesValidation="false" Visible='<%# "True".Equals(System.Convert.ToString(Eval("AddToQuoteVisible"))) %>'
          OnClientClick='<%# "return Standard7Go(\"" + Eval("AddToQuoteNavigateURL") + "\");" %>' />
      </div>
    </ItemTemplate>
  </asp:Repeater>
</asp:Panel>
</div>
