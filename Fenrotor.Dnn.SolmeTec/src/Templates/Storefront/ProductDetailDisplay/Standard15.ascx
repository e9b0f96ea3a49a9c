<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard15.Display" %>
<%@ Import Namespace="Fenrotor.Business.Fenrotor.SolmeTec" %>
<%@ Register TagPrefix="dnn" Namespace="DotNetNuke.UI.UserControls" Assembly="DotNetNuke" %>
<%@ Register TagPrefix="dnnweb" Namespace="DotNetNuke.Web.UI.WebControls" Assembly="DotNetNuke" %>
<%@ Register TagPrefix="dnnui" Namespace="DotNetNuke.UI.WebControls" Assembly="DotNetNuke" %>
<script type="text/javascript">
  // Cart and wish list actions run on the next request (Page_Load reads the page action and quantity from the query string).
  function Standard15PageAction(action) {
    var keys = ['<%= Global.QueryStringKeys.PageAction %>', '<%= Global.QueryStringKeys.ProductVariantQuantity %>'], box = document.getElementById('<%= QuantityDnnNumericTextBox.ClientID %>');
    var query = location.search.replace(/^\?/, '').split('&').filter(function (p) { return p && keys.indexOf(decodeURIComponent(p.split('=')[0])) < 0; });
    query.push(keys[0] + '=' + action, keys[1] + '=' + encodeURIComponent(box ? box.value : '1'));
    location.href = location.pathname + '?' + query.join('&');
    return false;
  }
  // SetProductComparison is a control method of this template (see ClientAPI.RegisterControlMethods).
  function Standard15SetProductComparison(include) {
    var id = document.getElementById('<%= ProductVariantIDHiddenField.ClientID %>').value, request = new XMLHttpRequest();
    if (!id) return;
    request.open('POST', location.href, true);
    request.setRequestHeader('Content-Type', 'application/x-www-form-urlencoded');
    request.send('__DNNCAPISCI=' + encodeURIComponent('<%= ClientID %>') + '&__DNNCAPISCM=SetProductComparison&__DNNCAPISCP=' + encodeURIComponent(id + '|' + include));
  }
</script>
<asp:HiddenField ID="OverrideProductIDHiddenField" runat="server" />
<asp:HiddenField ID="ProductVariantIDHiddenField" runat="server" />
<asp:PlaceHolder ID="MessagePlaceHolder" runat="server" />
<asp:Panel ID="ProductDetailPanel" runat="server" CssClass="ProductDetailPanel">
  <asp:HyperLink ID="DisplayGalleryHyperLink" runat="server" Target="_blank" />
  <asp:ListView ID="DisplayTileGalleryListView" runat="server">
    <LayoutTemplate><div class="DisplayTileGalleryListView"><asp:PlaceHolder ID="itemPlaceholder" runat="server" /></div></LayoutTemplate>
    <ItemTemplate><div></div></ItemTemplate>
  </asp:ListView>
  <dnnweb:DnnWindow ID="DetailedGalleryDnnWindow" runat="server" Visible="false">
    <asp:Panel ID="DetailedGalleryPanel" runat="server" CssClass="DetailedGalleryPanel">
      <asp:LinkButton ID="CloseDetailedGalleryPanelLinkButton" runat="server" Text="Close" CausesValidation="false" OnClientClick="this.parentNode.style.display='none';return false;" />
      <asp:Image ID="DetailedGalleryImage" runat="server" />
      <asp:ListView ID="DetailedTileGalleryListView" runat="server">
        <LayoutTemplate><div class="DetailedTileGalleryListView"><asp:PlaceHolder ID="itemPlaceholder" runat="server" /></div></LayoutTemplate>
        <ItemTemplate><div></div></ItemTemplate>
      </asp:ListView>
    </asp:Panel>
  </dnnweb:DnnWindow>
  <asp:Panel ID="ProductComparisonPanel" runat="server" CssClass="ProductComparisonPanel">
    <asp:CheckBox ID="ProductComparisonCheckBox" runat="server" Text="Compare" onclick="if (event.target.tagName == 'INPUT') Standard15SetProductComparison(event.target.checked);" />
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
      <ItemTemplate><div></div></ItemTemplate>
    </asp:ListView>
  </asp:Panel>
  <asp:Panel ID="SelectOptionPanel" runat="server" CssClass="SelectOptionPanel">
    <dnn:LabelControl ID="SelectOptionLabelControl" runat="server" ControlName="SelectOptionDropDownList" Text="Select Option" />
    <asp:DropDownList ID="SelectOptionDropDownList" runat="server" />
  </asp:Panel>
    <asp:ListView ID="ProductVariantSelectionListView" runat="server" DataKeyNames="ProductVariantGroupID,FieldType" OnItemDataBound="ProductVariantSelectionListView_ItemDataBound">
      <LayoutTemplate><div class="ProductVariantSelection"><asp:PlaceHolder ID="itemPlaceholder" runat="server" /></div></LayoutTemplate>
      <ItemTemplate>
        <div class="ProductVariantGroup">
          <span title="<%# Eval("HelpText") %>"><%# Eval("Name") %></span>
          <asp:DropDownList ID="ProductVariantGroupOptionIDSelector" runat="server" Visible="false" />
          <asp:RadioButtonList ID="ProductVariantGroupOptionIDRadioButtonList" runat="server" Visible="false" RepeatDirection="Horizontal" />
          <asp:BulletedList ID="ProductVariantGroupOptionIDCustomList" runat="server" Visible="false" DisplayMode="HyperLink" />
        </div>
      </ItemTemplate>
    </asp:ListView>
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
    <asp:RequiredFieldValidator ID="QuantityRequiredFieldValidator" runat="server" ControlToValidate="QuantityDnnNumericTextBox" ValidationGroup="Storefront" Display="Dynamic" Text="*" />
    <asp:RangeValidator ID="QuantityRangeValidator" runat="server" ControlToValidate="QuantityDnnNumericTextBox" ValidationGroup="Storefront" Type="Integer" MinimumValue="1" MaximumValue="2147483647" Display="Dynamic" Text="*" />
    <dnnweb:DnnNumericTextBox ID="QuantityDnnNumericTextBox" runat="server" Text="1" MinValue="1" ShowSpinButtons="true" />
  </asp:Panel>
  <asp:Label ID="SoldOutLabel" runat="server" Text="Out of stock" Visible="false" />
  <asp:LinkButton ID="AddToCartLinkButton" runat="server" Text="Add to cart" ValidationGroup="Storefront" OnClientClick="return Standard15PageAction(1);" />
  <asp:LinkButton ID="BuyNowLinkButton" runat="server" Text="Buy now" ValidationGroup="Storefront" OnClientClick="return Standard15PageAction(2);" />
  <asp:LinkButton ID="AddToWishListLinkButton" runat="server" Text="Add to wish list" CausesValidation="false" OnClientClick="return Standard15PageAction(3);" />
  <asp:LinkButton ID="UpdateLinkButton" runat="server" Text="Update" CausesValidation="false" />
  <dnnweb:DnnContextMenu ID="AddToWishListDnnContextMenu" runat="server" />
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
        <ItemTemplate><div></div></ItemTemplate>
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
          <ItemTemplate><div></div></ItemTemplate>
        </asp:ListView>
        <asp:DataPager ID="ProductReviewDataPager" runat="server" PagedControlID="ProductReviewListView"><Fields><asp:NumericPagerField /></Fields></asp:DataPager>
      </ContentTemplate></asp:UpdatePanel>
    </asp:Panel>
  </asp:Panel>
  <asp:Panel ID="RelatedProductPanel" runat="server" CssClass="RelatedProductPanel">
    <asp:Label ID="RelatedProductTitleLabel" runat="server" Text="Related products" />
    <asp:ListView ID="RelatedProductListView" runat="server">
      <LayoutTemplate><div class="RelatedProductListView"><asp:PlaceHolder ID="itemPlaceholder" runat="server" /></div></LayoutTemplate>
      <ItemTemplate><div></div></ItemTemplate>
    </asp:ListView>
    <asp:DataPager ID="RelatedProductDataPager" runat="server" PagedControlID="RelatedProductListView"><Fields><asp:NumericPagerField /></Fields></asp:DataPager>
  </asp:Panel>
</asp:Panel>
