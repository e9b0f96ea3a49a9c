<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard8.Display" %>
<%@ Import Namespace="Fenrotor.Business.Fenrotor.SolmeTec" %>
<%@ Register TagPrefix="dnn" Namespace="DotNetNuke.UI.UserControls" Assembly="DotNetNuke" %>
<%@ Register TagPrefix="dnnweb" Namespace="DotNetNuke.Web.UI.WebControls" Assembly="DotNetNuke" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<script type="text/javascript">
  // The variant list holds each variant's page URL as its value.
  function ChangeProductVariantDetail(list) { location.href = list.value; return false; }
  // SetProductComparison is a control method of this template (see ClientAPI.RegisterControlMethods).
  function updateSessionValue(productVariantID, include) {
    if (typeof include !== 'boolean') include = document.getElementById('<%= ProductComparisonCheckBox.ClientID %>').checked;
    var request = new XMLHttpRequest();
    request.open('POST', location.href, true);
    request.setRequestHeader('Content-Type', 'application/x-www-form-urlencoded');
    request.send('__DNNCAPISCI=' + encodeURIComponent('<%= ClientID %>') + '&__DNNCAPISCM=SetProductComparison&__DNNCAPISCP=' + encodeURIComponent(productVariantID + '|' + include));
  }
  // Page actions run on the next request (Page_Load): 1 adds to the cart and opens it, 2 adds and returns to the list.
  function Standard8PageAction(action) {
    var keys = ['<%= Global.QueryStringKeys.PageAction %>', '<%= Global.QueryStringKeys.ProductVariantQuantity %>'];
    var query = location.search.replace(/^\?/, '').split('&').filter(function (p) { return p && keys.indexOf(decodeURIComponent(p.split('=')[0])) < 0; });
    query.push(keys[0] + '=' + action, keys[1] + '=' + encodeURIComponent(document.getElementById('<%= QuantityDnnNumericTextBox.ClientID %>').value));
    location.href = location.pathname + '?' + query.join('&');
    return false;
  }
</script>
<asp:HiddenField ID="OverrideProductIDHiddenField" runat="server" />
<div class="Gallery">
  <asp:UpdatePanel ID="DisplayGalleryUpdatePanel" runat="server">
    <ContentTemplate>
      <asp:Image ID="DisplayGalleryImage" runat="server" />
      <asp:ImageButton ID="BackDisplayGalleryImageButton" runat="server" AlternateText="&lt;" CausesValidation="false" />
      <asp:Image ID="SeeDetailedGalleryImage" runat="server" AlternateText="Zoom" />
      <asp:ImageButton ID="ForwardDisplayGalleryImageButton" runat="server" AlternateText="&gt;" CausesValidation="false" />
    </ContentTemplate>
  </asp:UpdatePanel>
  <dnnweb:DnnWindow ID="DetailedGalleryDnnWindow" runat="server">
    <asp:Panel ID="DetailedGalleryPanel" runat="server">
      <asp:Image ID="CloseDetailedGalleryPanelImage" runat="server" AlternateText="Close" />
      <asp:UpdatePanel ID="DetailedGalleryUpdatePanel" runat="server">
        <ContentTemplate>
          <asp:ImageButton ID="BackDetailedGalleryImageButton" runat="server" AlternateText="&lt;" CausesValidation="false" />
          <asp:Image ID="DetailedGalleryImage" runat="server" />
          <asp:ImageButton ID="ForwardDetailedGalleryImageButton" runat="server" AlternateText="&gt;" CausesValidation="false" />
        </ContentTemplate>
      </asp:UpdatePanel>
    </asp:Panel>
  </dnnweb:DnnWindow>
</div>
<asp:Panel ID="ProductComparisonPanel" runat="server" CssClass="Comparison">
  <asp:CheckBox ID="ProductComparisonCheckBox" runat="server" Text="Compare" />
  <asp:HyperLink ID="ProductComparisonHyperLink" runat="server" Text="View comparison" />
</asp:Panel>
<h1><asp:Label ID="ProductNameLabel" runat="server" /></h1>
<div class="Summary"><asp:Literal ID="ProductSummaryLiteral" runat="server" /></div>
<asp:Panel ID="SKUPanel" runat="server">
  <dnn:LabelControl ID="SKULabelControl" runat="server" Text="SKU" />
  <asp:Label ID="SKULabel" runat="server" />
</asp:Panel>
<dnnweb:DnnRating ID="ProductReviewAverageOverallRatingDnnRating" runat="server" />
<div class="Pricing">
  <dnn:LabelControl ID="SalePriceLabelControl" runat="server" Text="Sale price" />
  <asp:Label ID="SalePriceValueLabel" runat="server" />
  <asp:Label ID="SaleRecurringLabel" runat="server" />
  <dnn:LabelControl ID="PriceLabelControl" runat="server" Text="Price" />
  <asp:Label ID="PriceValueLabel" runat="server" />
  <asp:Label ID="RecurringLabel" runat="server" />
  <dnn:LabelControl ID="MSRPLabelControl" runat="server" Text="MSRP" />
  <asp:Label ID="MSRPValueLabel" runat="server" />
  <asp:Label ID="MSRPRecurringLabel" runat="server" />
  <dnn:LabelControl ID="SavingsLabelControl" runat="server" Text="You save" />
  <asp:Label ID="SavingsValueLabel" runat="server" />
</div>
<asp:Panel ID="RequiredProductPanel" runat="server" Visible="false">
  <dnn:LabelControl ID="RequiredProductLabelControl" runat="server" Text="Required products" />
  <asp:GridView ID="RequiredProductGridView" runat="server" AutoGenerateColumns="false">
    <Columns>
      <asp:BoundField DataField="Name" HeaderText="Product" />
      <asp:BoundField DataField="PriceFormatted" HeaderText="Price" />
    </Columns>
  </asp:GridView>
</asp:Panel>
<asp:HiddenField ID="ProductVariantIDHiddenField" runat="server" />
<asp:Label ID="ProductVariantNameLabel" runat="server" />
<dnn:LabelControl ID="SelectOptionLabelControl" runat="server" ControlName="ProductVariantDropDownList" Text="Select option" Visible="false" />
<asp:DropDownList ID="ProductVariantDropDownList" runat="server" Visible="false" />
<asp:Panel ID="InventoryPanel" runat="server">
  <dnn:LabelControl ID="InventoryLabelControl" runat="server" Text="Inventory" />
  <asp:Label ID="InventoryLabel" runat="server" />
</asp:Panel>
<dnn:LabelControl ID="OrderQuantityLabelControl" runat="server" ControlName="QuantityDnnNumericTextBox" Text="Quantity" />
<asp:RequiredFieldValidator ID="QuantityRequiredFieldValidator" runat="server" ControlToValidate="QuantityDnnNumericTextBox" ValidationGroup="FormGroup" Display="Dynamic" Text="*" />
<asp:RangeValidator ID="QuantityRangeValidator" runat="server" ControlToValidate="QuantityDnnNumericTextBox" ValidationGroup="FormGroup" Type="Integer" MinimumValue="1" MaximumValue="2147483647" Display="Dynamic" Text="*" />
<dnnweb:DnnNumericTextBox ID="QuantityDnnNumericTextBox" runat="server" Text="1" MinValue="1" ShowSpinButtons="true" />
<dnnweb:DnnRadButton ID="UpdateDnnRadButton" runat="server" Text="Update" CausesValidation="false" />
<asp:ListView ID="DynamicFormListView" runat="server">
  <LayoutTemplate><table class="DynamicForm"><asp:PlaceHolder ID="itemPlaceholder" runat="server" /></table></LayoutTemplate>
  <ItemTemplate><tr><td></td></tr></ItemTemplate>
</asp:ListView>
<asp:PlaceHolder ID="DynamicFormPlaceHolder" runat="server" />
<dnnweb:DnnRadButton ID="AddToCartDnnRadButton" runat="server" Text="Add to cart" ValidationGroup="FormGroup" OnClientClick="return Standard8PageAction(2);" />
<dnnweb:DnnRadButton ID="BuyNowDnnRadButton" runat="server" Text="Buy now" ValidationGroup="FormGroup" OnClientClick="return Standard8PageAction(1);" />
<asp:Label ID="SoldOutLabel" runat="server" Text="Sold out" Visible="false" />
<dnnweb:DnnRadButton ID="AddToWishListDnnRadButton" runat="server" Text="Add to wish list" CausesValidation="false" />
<asp:ValidationSummary runat="server" ValidationGroup="FormGroup" />
<asp:Label ID="SummaryLabel" runat="server" />
<dnnweb:DnnContextMenu ID="AddToWishListDnnContextMenu" runat="server" />
<dnnweb:DnnTabStrip ID="DetailsViewDnnTabStrip" runat="server" MultiPageID="DetailsViewDnnMultiPage">
  <Tabs>
    <telerik:RadTab Value="TitleText" Text="Overview" />
    <telerik:RadTab Value="QuantityText" Text="Specifications" />
    <telerik:RadTab Value="ReturnsText" Text="Terms" />
    <telerik:RadTab Value="RecurringBillingFrequencyText" Text="FAQ" />
    <telerik:RadTab Value="RecurringBillingPeriodText" Text="Buying guide" />
    <telerik:RadTab Value="AdditionalImagesText" Text="Reviews" />
  </Tabs>
</dnnweb:DnnTabStrip>
<dnnweb:DnnMultiPage ID="DetailsViewDnnMultiPage" runat="server">
  <dnnweb:DnnPageView ID="OverviewDetailsViewDnnPageView" runat="server"><asp:Literal ID="OverviewLiteral" runat="server" /></dnnweb:DnnPageView>
  <dnnweb:DnnPageView ID="SpecificationsDetailsViewDnnPageView" runat="server">
    <asp:Literal ID="SpecificationsLiteral" runat="server" />
    <asp:ListView ID="ProductAttributeListView" runat="server">
      <LayoutTemplate><table class="Attributes"><asp:PlaceHolder ID="itemPlaceholder" runat="server" /></table></LayoutTemplate>
      <ItemTemplate><tr><td></td></tr></ItemTemplate>
    </asp:ListView>
  </dnnweb:DnnPageView>
  <dnnweb:DnnPageView ID="TermsDetailsViewDnnPageView" runat="server"><asp:Literal ID="TermsLiteral" runat="server" /></dnnweb:DnnPageView>
  <dnnweb:DnnPageView ID="FAQDetailsViewDnnPageView" runat="server"><asp:Literal ID="FAQLiteral" runat="server" /></dnnweb:DnnPageView>
  <dnnweb:DnnPageView ID="BuyingGuideDetailsViewDnnPageView" runat="server"><asp:Literal ID="BuyingGuideLiteral" runat="server" /></dnnweb:DnnPageView>
  <dnnweb:DnnPageView ID="ReviewsDetailsViewDnnPageView" runat="server">
    <asp:UpdatePanel ID="ProductReviewUpdatePanel" runat="server">
      <ContentTemplate>
        <asp:LinkButton ID="AddProductReviewLinkButton" runat="server" Text="Write a review" CausesValidation="false" />
        <asp:Panel ID="AddProductReviewPanel" runat="server" Visible="false">
          <dnn:LabelControl ID="AddProductReviewOverallRatingLabelControl" runat="server" ControlName="AddProductReviewOverallRatingDnnRating" Text="Rating" />
          <dnnweb:DnnRating ID="AddProductReviewOverallRatingDnnRating" runat="server" />
          <dnn:LabelControl ID="AddProductReviewTitleLabelControl" runat="server" ControlName="AddProductReviewTitleTextBox" Text="Title" />
          <asp:RequiredFieldValidator ID="AddProductReviewTitleRequiredFieldValidator" runat="server" ControlToValidate="AddProductReviewTitleTextBox" ValidationGroup="ProductReview" Display="Dynamic" Text="*" />
          <asp:TextBox ID="AddProductReviewTitleTextBox" runat="server" />
          <dnn:LabelControl ID="AddProductReviewCommentLabelControl" runat="server" ControlName="AddProductReviewCommentTextBox" Text="Comment" />
          <asp:TextBox ID="AddProductReviewCommentTextBox" runat="server" TextMode="MultiLine" />
          <asp:Button ID="SaveAddProductReviewButton" runat="server" Text="Save" ValidationGroup="ProductReview" />
        </asp:Panel>
        <asp:Label ID="AddProductReviewSummaryLabel" runat="server" />
        <asp:ListView ID="ProductReviewListView" runat="server">
          <LayoutTemplate><div class="Reviews"><asp:PlaceHolder ID="itemPlaceholder" runat="server" /></div></LayoutTemplate>
          <ItemTemplate><div></div></ItemTemplate>
        </asp:ListView>
        <asp:DataPager ID="ProductReviewDataPager" runat="server" PagedControlID="ProductReviewListView"><Fields><asp:NumericPagerField /></Fields></asp:DataPager>
      </ContentTemplate>
    </asp:UpdatePanel>
  </dnnweb:DnnPageView>
</dnnweb:DnnMultiPage>
<asp:Panel ID="RelatedProductPanel" runat="server" Visible="false">
  <asp:Label ID="RelatedProductTitleLabel" runat="server" Text="Related products" />
  <asp:ListView ID="RelatedProductListView" runat="server">
    <LayoutTemplate><div class="RelatedProducts"><asp:PlaceHolder ID="itemPlaceholder" runat="server" /></div></LayoutTemplate>
    <ItemTemplate><div></div></ItemTemplate>
  </asp:ListView>
  <asp:DataPager ID="RelatedProductDataPager" runat="server" PagedControlID="RelatedProductListView"><Fields><asp:NumericPagerField /></Fields></asp:DataPager>
</asp:Panel>
