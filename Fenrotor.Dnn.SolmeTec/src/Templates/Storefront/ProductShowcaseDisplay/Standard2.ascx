<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductShowcase.Standard2.Display" %>
<%@ Register TagPrefix="dnnweb" Namespace="DotNetNuke.Web.UI.WebControls" Assembly="DotNetNuke" %>
<script type="text/javascript">
  // The item's URL carries "{0}" for the quantity; the code puts the quantity box ("$find('id')") in place of __Quantity__.
  function Standard2ShowcaseGo(url, quantityBox) {
    var match = /\$find\('([^']+)'\)/.exec(quantityBox || ''), box = match ? document.getElementById(match[1]) : null;
    location.href = url.replace(/\{0\}|%7b0%7d/gi, encodeURIComponent(box ? box.value : '1'));
  }
</script>
<dnnweb:DnnRotator ID="ProductShowcaseDnnRotator" runat="server" OnItemDataBound="ProductShowcaseDnnRotator_ItemDataBound">
  <ItemTemplate>
    <div class="ProductShowcaseItem">
      <asp:HyperLink runat="server" NavigateUrl='<%# Eval("ImageNavigateUrl") %>' Visible='<%# "True".Equals(System.Convert.ToString(Eval("ShowProductImage"))) %>'>
        <asp:Image runat="server" ImageUrl='<%# Eval("ImageUrl") %>' AlternateText='<%# Eval("ImageAlternateText") %>' ToolTip='<%# Eval("ImageText") %>' Width='<%# Eval("ImageWidth") as Unit? ?? Unit.Empty %>' />
      </asp:HyperLink>
      <asp:Image runat="server" CssClass="SecondaryMedia" ImageUrl='<%# Eval("SecondaryMediaThumbnailUrl") %>' Visible='<%# "True".Equals(System.Convert.ToString(Eval("ShowSecondaryMedia"))) %>' />
      <asp:HyperLink runat="server" CssClass="ProductName" NavigateUrl='<%# Eval("ProductDetailUrl") %>' Text='<%# Eval("ProductName") %>' />
      <asp:Label runat="server" CssClass='<%# System.Convert.ToString(Eval("RatingStarsCssClass")) %>' Visible='<%# "True".Equals(System.Convert.ToString(Eval("ShowRatingStars"))) || "True".Equals(System.Convert.ToString(Eval("ShowRating"))) %>' Text='<%# Eval("AverageRating", "{0:0.#}") %>' />
      <asp:Label runat="server" CssClass="PromotionPrice" Visible='<%# "True".Equals(System.Convert.ToString(Eval("ShowPromotion"))) %>' Text='<%# Eval("PromotionText") %>' />
      <asp:Label runat="server" CssClass="Recurring" Visible='<%# "True".Equals(System.Convert.ToString(Eval("ShowRecurringPromotionPrice"))) %>' Text='<%# Eval("RecurringPromotionText") %>' />
      <asp:Label runat="server" CssClass="ListPrice" Visible='<%# "True".Equals(System.Convert.ToString(Eval("ShowList"))) %>' Text='<%# Eval("ListPriceText") %>' />
      <asp:Label runat="server" CssClass="Recurring" Visible='<%# "True".Equals(System.Convert.ToString(Eval("ShowRecurringListPrice"))) %>' Text='<%# Eval("RecurringListText") %>' />
      <asp:Label runat="server" CssClass="Price" Text='<%# Eval("PriceText") %>' />
      <asp:HyperLink runat="server" CssClass="Details" NavigateUrl='<%# Eval("ProductDetailUrl") %>' Text="Details" Visible='<%# "True".Equals(System.Convert.ToString(Eval("ShowDetails"))) %>' />
      <dnnweb:DnnNumericTextBox ID="ProductShowcaseDnnNumericTextBoxQuantity" runat="server" ShowSpinButtons="true" CssClass='<%# "True".Equals(System.Convert.ToString(Eval("QuantityClass"))) ? "Quantity" : "Quantity Fixed" %>' Text='<%# Eval("QuantityValue") %>' Visible='<%# "True".Equals(System.Convert.ToString(Eval("QuantityVisible"))) && "True".Equals(System.Convert.ToString(Eval("QuantityShow"))) %>' ToolTip='<%# Eval("QuantityMin") + " - " + Eval("QuantityMax") %>' />
      <dnnweb:DnnRadButton ID="ProductShowcaseDnnRadButtonAddToCart" runat="server" Text="Add to cart" CausesValidation="false" Visible='<%# "True".Equals(System.Convert.ToString(Eval("ShowAddToCart"))) %>'
        OnClientClicking='<%# "function(s,a){a.set_cancel(true);Standard2ShowcaseGo(\"" + Eval("AddToCartPostBackUrl") + "\",\"__Quantity__\");}" %>' />
      <dnnweb:DnnRadButton ID="ProductShowcaseDnnRadButtonViewOptions" runat="server" Text="View options" CausesValidation="false" Visible='<%# "True".Equals(System.Convert.ToString(Eval("ShowViewOptions"))) %>'
        OnClientClicking='<%# "function(s,a){a.set_cancel(true);Standard2ShowcaseGo(\"" + Eval("ViewOptionsUrl") + "\",\"__Quantity__\");}" %>' />
    </div>
  </ItemTemplate>
</dnnweb:DnnRotator>
