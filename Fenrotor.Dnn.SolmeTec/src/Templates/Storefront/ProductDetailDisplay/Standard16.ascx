<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard16.Display" %>
<%@ Import Namespace="Fenrotor.Business.Fenrotor.SolmeTec" %>
<%@ Import Namespace="Fenrotor.Data.Dnn" %>
<%@ Import Namespace="Fenrotor.Dnn.SolmeTec.Models" %>
<%@ Register TagPrefix="dnn" Namespace="DotNetNuke.UI.UserControls" Assembly="DotNetNuke" %>
<%@ Register TagPrefix="dnnweb" Namespace="DotNetNuke.Web.UI.WebControls" Assembly="DotNetNuke" %>
<%@ Register TagPrefix="dnnui" Namespace="DotNetNuke.UI.WebControls" Assembly="DotNetNuke" %>
<script type="text/javascript">
  // Add to cart and buy now (their OnClientClick is set by the code) and the wish list run as page actions on the next request.
  // SetProductComparison is a control method of this template (see ClientAPI.RegisterControlMethods).
  function ProductComparisonCheckBox_Click(element, productVariantID) {
    var box = element.tagName == 'INPUT' ? element : element.getElementsByTagName('input')[0], request = new XMLHttpRequest();
    request.open('POST', location.href, true);
    request.setRequestHeader('Content-Type', 'application/x-www-form-urlencoded');
    request.send('__DNNCAPISCI=' + encodeURIComponent('<%= ClientID %>') + '&__DNNCAPISCM=SetProductComparison&__DNNCAPISCP=' + encodeURIComponent(productVariantID + '|' + box.checked));
  }
</script>
<asp:HiddenField ID="OverrideProductIDHiddenField" runat="server" />
<asp:HiddenField ID="ProductVariantIDHiddenField" runat="server" />
<asp:PlaceHolder ID="MessagePlaceHolder" runat="server" />
<asp:Panel ID="ProductDetailPanel" runat="server" CssClass="ProductDetailPanel">
  <asp:HyperLink ID="DisplayGalleryHyperLink" runat="server" Target="_blank" />
  <asp:ListView ID="DisplayTileGalleryListView" runat="server">
    <LayoutTemplate><div class="DisplayTileGalleryListView"><asp:PlaceHolder ID="itemPlaceholder" runat="server" /></div></LayoutTemplate>
    <ItemTemplate><a href="#" onclick="<%# Eval("OnClick") %>;return false;"><asp:Image runat="server" ImageUrl='<%# Eval("ImageUrl") %>' AlternateText='<%# Eval("AlternateText") %>' /></a></ItemTemplate>
  </asp:ListView>
  <dnnweb:DnnWindow ID="DetailedGalleryDnnWindow" runat="server" Visible="false">
    <asp:Panel ID="DetailedGalleryPanel" runat="server" CssClass="DetailedGalleryPanel">
      <asp:LinkButton ID="CloseDetailedGalleryPanelLinkButton" runat="server" Text="Close" CausesValidation="false" OnClientClick="this.parentNode.style.display='none';return false;" />
      <asp:Image ID="DetailedGalleryImage" runat="server" />
      <asp:ListView ID="DetailedTileGalleryListView" runat="server">
        <LayoutTemplate><div class="DetailedTileGalleryListView"><asp:PlaceHolder ID="itemPlaceholder" runat="server" /></div></LayoutTemplate>
        <ItemTemplate><a href="#" onclick="<%# Eval("OnClick") %>;return false;"><asp:Image runat="server" ImageUrl='<%# Eval("ImageUrl") %>' AlternateText='<%# Eval("AlternateText") %>' /></a></ItemTemplate>
      </asp:ListView>
    </asp:Panel>
  </dnnweb:DnnWindow>
  <asp:Panel ID="ProductComparisonPanel" runat="server" CssClass="ProductComparisonPanel">
    <asp:CheckBox ID="ProductComparisonCheckBox" runat="server" />
    <asp:HyperLink ID="ProductComparisonHyperLink" runat="server" Text="View comparison" />
  </asp:Panel>
  <h1><asp:Label ID="ProductNameLabel" runat="server" /></h1>
  <asp:Literal ID="ProductSummaryLiteral" runat="server" />
  <dnnweb:DnnRating ID="ProductReviewAverageOverallRatingDnnRating" runat="server" />
  <asp:Panel ID="SellerPanel" runat="server" CssClass="SellerPanel">
    <dnn:LabelControl ID="SellerLabelControl" runat="server" Text="Seller" />
    <asp:HyperLink ID="SellerHyperLink" runat="server" />
  </asp:Panel>
  <asp:Panel ID="SKUPanel" runat="server" CssClass="SKUPanel">
    <dnn:LabelControl ID="SKULabelControl" runat="server" Text="SKU" />
    <asp:Label ID="SKULabel" runat="server" />
  </asp:Panel>
  <asp:Panel ID="SalePricePanel" runat="server" CssClass="SalePricePanel">
    <dnn:LabelControl ID="SalePriceLabelControl" runat="server" Text="Sale Price" />
    <asp:Label ID="SalePriceValueLabel" runat="server" />
    <asp:Label ID="SaleRecurringLabel" runat="server" />
  </asp:Panel>
  <asp:Panel ID="PricePanel" runat="server" CssClass="PricePanel">
    <dnn:LabelControl ID="PriceLabelControl" runat="server" Text="Price" />
    <asp:Label ID="PriceValueLabel" runat="server" />
    <asp:Label ID="RecurringLabel" runat="server" />
  </asp:Panel>
  <asp:Panel ID="MSRPPricePanel" runat="server" CssClass="MSRPPricePanel">
    <dnn:LabelControl ID="MSRPLabelControl" runat="server" Text="MSRP" />
    <asp:Label ID="MSRPValueLabel" runat="server" />
    <asp:Label ID="MSRPRecurringLabel" runat="server" />
  </asp:Panel>
  <asp:Panel ID="SavingsPanel" runat="server" CssClass="SavingsPanel">
    <dnn:LabelControl ID="SavingsLabelControl" runat="server" Text="Savings" />
    <asp:Label ID="SavingsValueLabel" runat="server" />
  </asp:Panel>
  <asp:Panel ID="RewardsPointRewardPanel" runat="server" CssClass="RewardsPointRewardPanel">
    <dnn:LabelControl ID="RewardsPointRewardLabelControl" runat="server" Text="Rewards Point Reward" />
    <asp:Label ID="RewardsPointRewardLabel" runat="server" />
  </asp:Panel>
  <asp:Panel ID="RequiredProductPanel" runat="server" CssClass="RequiredProductPanel">
    <dnn:LabelControl ID="RequiredProductLabelControl" runat="server" Text="Required Product" />
    <asp:ListView ID="RequiredProductListView" runat="server">
      <LayoutTemplate><div class="RequiredProductListView"><asp:PlaceHolder ID="itemPlaceholder" runat="server" /></div></LayoutTemplate>
      <ItemTemplate><div><%# HttpUtility.HtmlEncode(System.Convert.ToString(Eval("ProductVariant"))) %> <%# HttpUtility.HtmlEncode(System.Convert.ToString(Eval("SellingPrice"))) %></div></ItemTemplate>
    </asp:ListView>
  </asp:Panel>
  <asp:Panel ID="SelectOptionPanel" runat="server" CssClass="SelectOptionPanel">
    <dnn:LabelControl ID="SelectOptionLabelControl" runat="server" ControlName="SelectOptionDropDownList" Text="Select Option" />
    <asp:DropDownList ID="SelectOptionDropDownList" runat="server" />
  </asp:Panel>
  <asp:ListView ID="ProductVariantSelectionListView" runat="server">
    <LayoutTemplate><div class="ProductVariantSelection"><asp:PlaceHolder ID="itemPlaceholder" runat="server" /></div></LayoutTemplate>
    <ItemTemplate><div class="ProductVariantGroup"><span title="<%# Eval("HelpText") %>"><%# Eval("Name") %></span></div></ItemTemplate>
  </asp:ListView>
  <asp:Panel ID="ProductComponentPanel" runat="server" CssClass="ProductComponentPanel">
    <asp:ListView ID="ProductComponentListView" runat="server">
      <LayoutTemplate><div class="ProductComponentListView"><asp:PlaceHolder ID="itemPlaceholder" runat="server" /></div></LayoutTemplate>
      <ItemTemplate>
        <div class="ProductComponent" runat="server" visible='<%# (int)Eval("ComponentType") != Global.ProductComponentTypes.Cumulative %>'>
          <span><%# Eval("Name") %></span>
          <asp:Repeater ID="ProductPartRepeater" runat="server" DataSource='<%# Eval("ProductPartModels") %>'>
            <ItemTemplate>
              <div class="ProductPart">
                <asp:CheckBox ID="ProductPartCheckBox" runat="server" ToolTip='<%# Eval("ProductPartID") %>' Checked='<%# Eval("Selected") %>' />
                <span><%# HttpUtility.HtmlEncode(System.Convert.ToString(ContentLocale.GetValue(((ProductPartModel)Container.DataItem).ProductPart.ProductVariant.Name))) %></span>
                <span class="Price"><%# HttpUtility.HtmlEncode(System.Convert.ToString(Eval("SellingPriceLabel"))) %></span>
                <dnnweb:DnnNumericTextBox ID="ProductPartQuantityDnnNumericTextBox" runat="server" ToolTip='<%# Eval("ProductPartID") %>' Text='<%# Eval("ProductPart.Quantity") %>' MinValue="0" />
              </div>
            </ItemTemplate>
          </asp:Repeater>
        </div>
      </ItemTemplate>
    </asp:ListView>
  </asp:Panel>
  <asp:Panel ID="InventoryPanel" runat="server" CssClass="InventoryPanel">
    <dnn:LabelControl ID="InventoryLabelControl" runat="server" Text="Inventory" />
    <asp:Label ID="InventoryLabel" runat="server" />
  </asp:Panel>
  <asp:ListView ID="DynamicFormListView" runat="server">
    <LayoutTemplate><table class="DynamicFormListView"><asp:PlaceHolder ID="itemPlaceholder" runat="server" /></table></LayoutTemplate>
    <ItemTemplate><tr><td></td></tr></ItemTemplate>
  </asp:ListView>
  <asp:PlaceHolder ID="DynamicFormPlaceHolder" runat="server" />
  <asp:Panel ID="QuantityPanel" runat="server" CssClass="QuantityPanel">
    <dnn:LabelControl ID="OrderQuantityLabelControl" runat="server" ControlName="QuantityDnnNumericTextBox" Text="Order Quantity" />
    <asp:RequiredFieldValidator ID="QuantityRequiredFieldValidator" runat="server" ControlToValidate="QuantityDnnNumericTextBox" ValidationGroup="ProductVariantAddToCart" Display="Dynamic" Text="*" />
    <asp:RangeValidator ID="QuantityRangeValidator" runat="server" ControlToValidate="QuantityDnnNumericTextBox" ValidationGroup="ProductVariantAddToCart" Type="Integer" MinimumValue="1" MaximumValue="2147483647" Display="Dynamic" Text="*" />
    <dnnweb:DnnNumericTextBox ID="QuantityDnnNumericTextBox" runat="server" Text="1" MinValue="1" ShowSpinButtons="true" />
  </asp:Panel>
  <asp:Label ID="SoldOutLabel" runat="server" Text="Out of stock" Visible="false" />
  <asp:LinkButton ID="AddToCartLinkButton" runat="server" Text="Add to cart" ValidationGroup="ProductVariantAddToCart" />
  <asp:LinkButton ID="BuyNowLinkButton" runat="server" Text="Buy now" ValidationGroup="ProductVariantAddToCart" />
  <asp:LinkButton ID="AddToWishListLinkButton" runat="server" Text="Add to wish list" CausesValidation="false" />
  <asp:LinkButton ID="UpdateLinkButton" runat="server" Text="Update" ValidationGroup="ProductVariantAddToCart" />
  <dnnweb:DnnContextMenu ID="AddToWishListDnnContextMenu" runat="server" />
  <asp:Panel ID="SocialSharePanel" runat="server" CssClass="SocialShare" />
  <asp:Panel ID="ProductDisplayDetailPanel" runat="server" CssClass="ProductDisplayDetailPanel">
    <ul class="DetailsViewTabs">
    <li id="OverviewTabListItem" runat="server"><asp:Label ID="OverviewDetailsViewTabLabel" runat="server" Text="Overview" /></li>
    <li id="SpecificationsTabListItem" runat="server"><asp:Label ID="SpecificationsDetailsViewTabLabel" runat="server" Text="Specifications" /></li>
    <li id="TermsTabListItem" runat="server"><asp:Label ID="TermsDetailsViewTabLabel" runat="server" Text="Terms" /></li>
    <li id="FAQTabListItem" runat="server"><asp:Label ID="FAQDetailsViewTabLabel" runat="server" Text="FAQ" /></li>
    <li id="BuyingGuideTabListItem" runat="server"><asp:Label ID="BuyingGuideDetailsViewTabLabel" runat="server" Text="Buying Guide" /></li>
    <li id="ReviewsTabListItem" runat="server"><asp:Label ID="ReviewsDetailsViewTabLabel" runat="server" Text="Reviews" /></li>
        </ul>
    <asp:Panel ID="OverviewDetailsViewPanel" runat="server" CssClass="OverviewDetailsViewPanel">
      <asp:Literal ID="OverviewLiteral" runat="server" />
    </asp:Panel>
    <asp:Panel ID="SpecificationsDetailsViewPanel" runat="server" CssClass="SpecificationsDetailsViewPanel">
      <asp:Literal ID="SpecificationsLiteral" runat="server" />
      <asp:ListView ID="ProductAttributeListView" runat="server">
        <LayoutTemplate><div class="ProductAttributeListView"><asp:PlaceHolder ID="itemPlaceholder" runat="server" /></div></LayoutTemplate>
        <ItemTemplate><div><%# HttpUtility.HtmlEncode(System.Convert.ToString(String.Join(" ", ((System.Data.DataRowView)Container.DataItem).Row.ItemArray))) %></div></ItemTemplate>
      </asp:ListView>
    </asp:Panel>
    <asp:Panel ID="TermsDetailsViewPanel" runat="server" CssClass="TermsDetailsViewPanel">
      <asp:Literal ID="TermsLiteral" runat="server" />
    </asp:Panel>
    <asp:Panel ID="FAQDetailsViewPanel" runat="server" CssClass="FAQDetailsViewPanel">
      <asp:Literal ID="FAQLiteral" runat="server" />
    </asp:Panel>
    <asp:Panel ID="BuyingGuideDetailsViewPanel" runat="server" CssClass="BuyingGuideDetailsViewPanel">
      <asp:Literal ID="BuyingGuideLiteral" runat="server" />
    </asp:Panel>
    <asp:Panel ID="ReviewsDetailsViewPanel" runat="server" CssClass="ReviewsDetailsViewPanel">
      <asp:UpdatePanel ID="ProductReviewUpdatePanel" runat="server"><ContentTemplate>
        <asp:PlaceHolder ID="AddProductReviewMessagePlaceHolder" runat="server" />
        <asp:LinkButton ID="AddProductReviewLinkButton" runat="server" Text="Write a review" CausesValidation="false" />
        <asp:Panel ID="AddProductReviewPanel" runat="server" CssClass="AddProductReviewPanel">
          <dnn:LabelControl ID="AddProductReviewOverallRatingLabelControl" runat="server" ControlName="AddProductReviewOverallRatingDnnRating" Text="Overall Rating" />
          <dnnweb:DnnRating ID="AddProductReviewOverallRatingDnnRating" runat="server" />
          <dnn:LabelControl ID="AddProductReviewTitleLabelControl" runat="server" ControlName="AddProductReviewTitleTextBox" Text="Title" />
          <asp:RequiredFieldValidator ID="AddProductReviewTitleRequiredFieldValidator" runat="server" ControlToValidate="AddProductReviewTitleTextBox" ValidationGroup="ProductReview" Display="Dynamic" Text="*" />
          <asp:TextBox ID="AddProductReviewTitleTextBox" runat="server" />
          <dnn:LabelControl ID="AddProductReviewCommentLabelControl" runat="server" ControlName="AddProductReviewCommentTextBox" Text="Comment" />
          <asp:TextBox ID="AddProductReviewCommentTextBox" runat="server" TextMode="MultiLine" />
          <asp:Panel ID="AddProductReviewAnonymousUserPanel" runat="server" CssClass="AddProductReviewAnonymousUserPanel">
            <dnn:LabelControl ID="AddProductReviewNameLabelControl" runat="server" ControlName="AddProductReviewNameTextBox" Text="Name" />
            <asp:RequiredFieldValidator ID="AddProductReviewNameRequiredFieldValidator" runat="server" ControlToValidate="AddProductReviewNameTextBox" ValidationGroup="ProductReview" Display="Dynamic" Text="*" />
            <asp:TextBox ID="AddProductReviewNameTextBox" runat="server" />
            <dnn:LabelControl ID="AddProductReviewEmailLabelControl" runat="server" ControlName="AddProductReviewEmailTextBox" Text="Email" />
            <asp:RequiredFieldValidator ID="AddProductReviewEmailRequiredFieldValidator" runat="server" ControlToValidate="AddProductReviewEmailTextBox" ValidationGroup="ProductReview" Display="Dynamic" Text="*" />
            <asp:RegularExpressionValidator ID="AddProductReviewEmailRegularExpressionValidator" runat="server" ControlToValidate="AddProductReviewEmailTextBox" ValidationGroup="ProductReview" ValidationExpression="\S+@\S+\.\S+" Display="Dynamic" Text="*" />
            <asp:TextBox ID="AddProductReviewEmailTextBox" runat="server" />
            <dnn:LabelControl ID="AddProductReviewCaptchaLabelControl" runat="server" ControlName="AddProductReviewCaptchaControl" Text="Captcha" />
            <dnnui:CaptchaControl ID="AddProductReviewCaptchaControl" runat="server" />
          </asp:Panel>
          <asp:LinkButton ID="SaveAddProductReviewLinkButton" runat="server" Text="Save" ValidationGroup="ProductReview" />
        </asp:Panel>
        <asp:ListView ID="ProductReviewListView" runat="server">
          <LayoutTemplate><div class="ProductReviewListView"><asp:PlaceHolder ID="itemPlaceholder" runat="server" /></div></LayoutTemplate>
          <ItemTemplate><div class="ProductReview"><dnnweb:DnnRating runat="server" Value='<%# Eval("OverallRating") %>' ReadOnly="true" /> <b><%# HttpUtility.HtmlEncode(System.Convert.ToString(Eval("Title"))) %></b> <%# HttpUtility.HtmlEncode(System.Convert.ToString(Eval("Name"))) %> <%# HttpUtility.HtmlEncode(System.Convert.ToString(Eval("CreateDate"))) %><p><%# Eval("Comment") %></p></div></ItemTemplate>
        </asp:ListView>
        <asp:DataPager ID="ProductReviewDataPager" runat="server" PagedControlID="ProductReviewListView"><Fields><asp:NumericPagerField /></Fields></asp:DataPager>
      </ContentTemplate></asp:UpdatePanel>
    </asp:Panel>
  </asp:Panel>
  <asp:Panel ID="RelatedProductPanel" runat="server" CssClass="RelatedProductPanel">
    <asp:Label ID="RelatedProductTitleLabel" runat="server" Text="Related products" />
    <asp:ListView ID="RelatedProductListView" runat="server">
      <LayoutTemplate><div class="RelatedProductListView"><asp:PlaceHolder ID="itemPlaceholder" runat="server" /></div></LayoutTemplate>
      <ItemTemplate><div class="RelatedProduct"><a href="<%# Eval("ProductLinkUrl") %>"><asp:Image runat="server" Visible='<%# System.Convert.ToBoolean(Eval("HasImage")) %>' ImageUrl='<%# Eval("ImageSrc") %>' AlternateText='<%# Eval("ImageAlternateText") %>' /> <%# HttpUtility.HtmlEncode(System.Convert.ToString(Eval("Name"))) %></a> <%# HttpUtility.HtmlEncode(System.Convert.ToString(Eval("FormattedPrice"))) %> <%# HttpUtility.HtmlEncode(System.Convert.ToString(Eval("PromotionPrice"))) %> <%# HttpUtility.HtmlEncode(System.Convert.ToString(Eval("FormattedPricingText"))) %></div></ItemTemplate>
    </asp:ListView>
    <asp:DataPager ID="RelatedProductDataPager" runat="server" PagedControlID="RelatedProductListView"><Fields><asp:NumericPagerField /></Fields></asp:DataPager>
  </asp:Panel>
</asp:Panel>
