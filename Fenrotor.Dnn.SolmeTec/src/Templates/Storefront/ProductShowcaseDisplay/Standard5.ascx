<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductShowcase.Standard5.Display" %>
<%@ Register TagPrefix="dnnweb" Namespace="DotNetNuke.Web.UI.WebControls" Assembly="DotNetNuke" %>
<div class="ProductShowcase" data-display-effect="<%= ProductShowcaseDisplayEffect %>" data-scroll-direction="<%= ProductShowcaseScrollDirection %>" data-frame-duration="<%= ProductShowcaseFrameDuration %>" data-scroll-duration="<%= ProductShowcaseScrollDuration %>" data-wrap-frames="<%= ProductShowcaseWrapFrames %>" data-visible-items="<%= ProductShowcaseVisibleMaxItems %>" style="width:<%= ProductShowcaseWidth %>;height:<%= ProductShowcaseHeight %>">
<asp:Panel ID="ProductShowcaseRotatorPanel" runat="server" CssClass="ProductShowcaseRotator">
  <%-- Only an item template: ItemDataBound looks for the item's buttons in every item. --%>
  <asp:Repeater ID="ProductShowcaseRepeater" runat="server" OnItemDataBound="ProductShowcaseRepeater_ItemDataBound">
    <ItemTemplate>
      <div class="ProductShowcaseItem" data-product-variant="<%# Eval("ProductVariantID") %>">
        <asp:HyperLink runat="server" NavigateUrl='<%# Eval("ProductDetailImageUrl") %>' Visible='<%# "True".Equals(System.Convert.ToString(Eval("HasGalleryMedia"))) %>'>
          <asp:Image runat="server" ImageUrl='<%# Eval("GalleryImage") %>' AlternateText='<%# Eval("GalleryImageAlt") %>' Width='<%# Eval("ThumbnailSize") as Unit? ?? Unit.Empty %>' />
        </asp:HyperLink>
        <asp:Image runat="server" CssClass="PromotionImage" ImageUrl='<%# Eval("PromotionImage") %>' Visible='<%# "True".Equals(System.Convert.ToString(Eval("HasPromotionImage"))) %>' />
        <asp:HyperLink runat="server" CssClass="ProductName" NavigateUrl='<%# Eval("ProductDetailsPage") %>' Text='<%# Eval("ProductName") %>' />
        <asp:Label runat="server" CssClass="Rating" Visible='<%# "True".Equals(System.Convert.ToString(Eval("HasReview"))) %>' Text='<%# Eval("ReviewScore", "{0:0} / 5") %>' />
        <asp:Label runat="server" CssClass="PromotionPrice" Visible='<%# "True".Equals(System.Convert.ToString(Eval("HasPromotion"))) %>' Text='<%# Eval("PromotionPrice") %>' />
        <asp:Label runat="server" CssClass='<%# "True".Equals(System.Convert.ToString(Eval("HasPromotion"))) ? "OldPrice" : "Price" %>' Text='<%# Eval("FormattedPrice") %>' />
        <asp:Label runat="server" CssClass="Recurring" Text='<%# Eval("FormattedRecurringInterval") %>' />
        <asp:PlaceHolder runat="server" Visible='<%# "True".Equals(System.Convert.ToString(Eval("IsLimitedQuantity"))) %>'>
          <dnnweb:DnnNumericTextBox ID="tbQuantity" runat="server" ShowSpinButtons="true" Text='<%# Eval("Qty") %>' ToolTip='<%# Eval("MinOrderQuantity") + " - " + Eval("MaxOrderQuantity") %>' />
        </asp:PlaceHolder>
        <span class="StockList"><%# Eval("ProductStockList") %></span>
        <asp:HyperLink runat="server" CssClass="Details" NavigateUrl='<%# Eval("ProductDetailsPage") %>' Text="See details" Visible='<%# "True".Equals(System.Convert.ToString(Eval("HasSeeDetails"))) %>' />
        <asp:LinkButton ID="btnAddToCart" runat="server" Text="Add to cart" CausesValidation="false" Visible='<%# "True".Equals(System.Convert.ToString(Eval("CanBuyNow"))) %>'
          OnClientClick='<%# "location.href=\"" + Eval("AddToCartUrl") + "\";return false;" %>' />
        <asp:LinkButton ID="btnBuyNow" runat="server" Text="Buy now" CausesValidation="false" Visible='<%# "True".Equals(System.Convert.ToString(Eval("IsAvailableForPurchase"))) %>'
          OnClientClick='<%# "location.href=\"" + Eval("BuyNowUrl") + "\";return false;" %>' />
      </div>
    </ItemTemplate>
  </asp:Repeater>
</asp:Panel>
</div>
