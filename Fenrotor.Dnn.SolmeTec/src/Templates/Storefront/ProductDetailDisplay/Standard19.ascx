<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard19.Display" %>
<%@ Import Namespace="Fenrotor.Data.Dnn" %>
<%@ Import Namespace="Fenrotor.Dnn.SolmeTec.Models.WebForms" %>
<%@ Register TagPrefix="dnn" Namespace="DotNetNuke.UI.UserControls" Assembly="DotNetNuke" %>
<%@ Register TagPrefix="dnnweb" Namespace="DotNetNuke.Web.UI.WebControls" Assembly="DotNetNuke" %>
<%@ Register TagPrefix="dnnui" Namespace="DotNetNuke.UI.WebControls" Assembly="DotNetNuke" %>
<script type="text/javascript">
  // The code-behind calls these: a thumbnail swaps the image shown (the element or the image inside it),
  // the comparison box calls the control method SetProductComparison, the wish list buttons go to the page action URL.
  function changeProductImage(id, url, alt) {
    var e = document.getElementById(id); if (!e) return;
    var i = e.tagName == 'IMG' ? e : (e.getElementsByTagName('img')[0] || e);
    i.src = url; if (alt !== undefined) { i.alt = alt; i.title = alt; }
  }
  function productComparisonCheckboxClicked(productVariantID) {
    var box = document.getElementById('<%= ProductComparisonCheckBox.ClientID %>'), request = new XMLHttpRequest();
    request.open('POST', location.href, true);
    request.setRequestHeader('Content-Type', 'application/x-www-form-urlencoded');
    request.send('__DNNCAPISCI=' + encodeURIComponent('<%= ClientID %>') + '&__DNNCAPISCM=SetProductComparison&__DNNCAPISCP=' + encodeURIComponent(productVariantID + '|' + box.checked));
  }
  function addProductToWishList(quantityID, url) { window.location.href = url; }
</script>
<asp:HiddenField ID="OverrideProductIDHiddenField" runat="server" />
<asp:HiddenField ID="ProductVariantIDHiddenField" runat="server" />
<asp:PlaceHolder ID="MessagePlaceHolder" runat="server" />
<asp:Panel ID="ProductDetailPanel" runat="server" CssClass="ProductDetailPanel">
  <div id="displayBigImgList">
    <asp:HyperLink ID="DisplayGalleryHyperLink" runat="server" Target="_blank" />
    <asp:ListView ID="DisplayTileGalleryListView" runat="server">
      <LayoutTemplate><ul class="DisplayTileGalleryListView"><asp:PlaceHolder ID="itemPlaceholder" runat="server" /></ul></LayoutTemplate>
      <ItemTemplate><li><a href="#" onclick="<%# Eval("ImageFunction") %>return false;"><img src="<%# Eval("Url") %>" alt="<%# HttpUtility.HtmlAttributeEncode(System.Convert.ToString(Eval("AlternateText"))) %>" /></a></li></ItemTemplate>
    </asp:ListView>
  </div>
  <dnnweb:DnnWindow ID="DetailedGalleryDnnWindow" runat="server">
    <asp:Panel ID="DetailedGalleryPanel" runat="server" CssClass="DetailedGalleryPanel">
      <asp:LinkButton ID="CloseDetailedGalleryPanelLinkButton" runat="server" Text="Close" CausesValidation="false" OnClientClick="this.parentNode.style.display='none';return false;" />
      <asp:Image ID="DetailedGalleryImage" runat="server" />
      <asp:ListView ID="DetailedTileGalleryListView" runat="server">
        <LayoutTemplate><ul class="DetailedTileGalleryListView"><asp:PlaceHolder ID="itemPlaceholder" runat="server" /></ul></LayoutTemplate>
        <ItemTemplate><li><a href="#" onclick="<%# Eval("ImageFunction") %>return false;"><img src="<%# Eval("Url") %>" alt="<%# HttpUtility.HtmlAttributeEncode(System.Convert.ToString(Eval("AlternateText"))) %>" /></a></li></ItemTemplate>
      </asp:ListView>
    </asp:Panel>
  </dnnweb:DnnWindow>
  <asp:Panel ID="ProductComparisonPanel" runat="server" CssClass="ProductComparisonPanel">
    <asp:CheckBox ID="ProductComparisonCheckBox" runat="server" Text="Compare" />
    <asp:HyperLink ID="ProductComparisonHyperLink" runat="server" Text="View comparison" />
  </asp:Panel>
  <h1><asp:Label ID="ProductNameLabel" runat="server" /></h1>
  <dnnweb:DnnRating ID="ProductReviewAverageOverallRatingDnnRating" runat="server" ReadOnly="true" />
  <div class="ProductSummary"><asp:Literal ID="ProductSummaryLiteral" runat="server" /></div>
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
    <dnn:LabelControl ID="RewardsPointRewardLabelControl" runat="server" Text="Rewards Points" />
    <asp:Label ID="RewardsPointRewardLabel" runat="server" />
  </asp:Panel>
  <asp:Panel ID="SelectOptionPanel" runat="server" CssClass="SelectOptionPanel">
    <dnn:LabelControl ID="SelectOptionLabelControl" runat="server" ControlName="SelectOptionDropDownList" Text="Select Option" />
    <asp:DropDownList ID="SelectOptionDropDownList" runat="server" />
  </asp:Panel>
  <asp:ListView ID="ProductVariantSelectionListView" runat="server" DataKeyNames="ProductVariantGroupID,FieldType" OnItemDataBound="ProductVariantSelectionListView_ItemDataBound">
    <LayoutTemplate><div class="ProductVariantSelectionListView"><asp:PlaceHolder ID="itemPlaceholder" runat="server" /></div></LayoutTemplate>
    <ItemTemplate>
      <div class="ProductVariantGroup">
        <span title="<%# HttpUtility.HtmlAttributeEncode(System.Convert.ToString(Eval("ProductVariantGroupHelpText"))) %>"><%# HttpUtility.HtmlEncode(System.Convert.ToString(Eval("ProductVariantGroupName"))) %></span>
        <asp:DropDownList ID="ProductVariantOptionDropDownList" runat="server" Visible="false" />
        <asp:ListBox ID="ProductVariantOptionListBox" runat="server" Visible="false" />
        <asp:BulletedList ID="ProductVariantOptionColorBulletedList" runat="server" Visible="false" CssClass="ColorOptions" />
        <asp:BulletedList ID="ProductVariantOptionImageBulletedList" runat="server" Visible="false" CssClass="ImageOptions" />
      </div>
    </ItemTemplate>
  </asp:ListView>
  <asp:Panel ID="RequiredProductPanel" runat="server" CssClass="RequiredProductPanel">
    <dnn:LabelControl ID="RequiredProductLabelControl" runat="server" Text="Required Products" />
    <asp:ListView ID="RequiredProductListView" runat="server">
      <LayoutTemplate><ul class="RequiredProductListView"><asp:PlaceHolder ID="itemPlaceholder" runat="server" /></ul></LayoutTemplate>
      <ItemTemplate><li><%# HttpUtility.HtmlEncode(System.Convert.ToString(Eval("Title"))) %> <%# HttpUtility.HtmlEncode(System.Convert.ToString(Eval("Value"))) %></li></ItemTemplate>
    </asp:ListView>
  </asp:Panel>
  <asp:Panel ID="ProductBookingPanel" runat="server" CssClass="ProductBookingPanel">
    <dnn:LabelControl ID="BookingStartDateLabelControl" runat="server" ControlName="BookingStartDateDnnDateTimePicker" Text="Start" />
    <asp:RequiredFieldValidator ID="BookingStartDateRequiredFieldValidator" runat="server" ControlToValidate="BookingStartDateDnnDateTimePicker" ValidationGroup="ProductVariant" Display="Dynamic" Text="*" />
    <asp:CustomValidator ID="BookingStartDateCustomValidator" runat="server" ValidationGroup="ProductVariant" Display="Dynamic" Text="Not available" OnServerValidate="BookingStartDateCustomValidator_ServerValidate" />
    <dnnweb:DnnDateTimePicker ID="BookingStartDateDnnDateTimePicker" runat="server" AutoPostBack="true" OnSelectedDateChanged="BookingStartDateDnnDateTimePicker_SelectedDateChanged" />
    <dnn:LabelControl ID="BookingStopDateLabelControl" runat="server" ControlName="BookingStopDateDnnDateTimePicker" Text="Stop" />
    <asp:RequiredFieldValidator ID="BookingStopDateRequiredFieldValidator" runat="server" ControlToValidate="BookingStopDateDnnDateTimePicker" ValidationGroup="ProductVariant" Display="Dynamic" Text="*" />
    <dnnweb:DnnDateTimePicker ID="BookingStopDateDnnDateTimePicker" runat="server" AutoPostBack="true" OnSelectedDateChanged="BookingStopDateDnnDateTimePicker_SelectedDateChanged" />
  </asp:Panel>
  <asp:Panel ID="ProductComponentPanel" runat="server" CssClass="ProductComponentPanel">
    <asp:ListView ID="ProductComponentListView" runat="server">
      <LayoutTemplate><div class="ProductComponentListView"><asp:PlaceHolder ID="itemPlaceholder" runat="server" /></div></LayoutTemplate>
      <ItemTemplate>
        <div class="ProductComponent">
          <span><%# HttpUtility.HtmlEncode(ContentLocale.GetValue(((ProductComponentModel)Container.DataItem).ProductComponent.Name)) %></span>
          <asp:Repeater ID="ProductPartRepeater" runat="server" DataSource='<%# Eval("ProductPartModels") %>' OnItemCreated="ProductPartRepeater_ItemCreated">
            <ItemTemplate>
              <div class="ProductPart">
                <asp:CheckBox ID="ProductPartCheckBox" runat="server" Checked='<%# Eval("Selected") %>' />
                <span><%# HttpUtility.HtmlEncode(ContentLocale.GetValue(((ProductPartModel)Container.DataItem).ProductPart.ProductVariant.Name)) %></span>
                <span class="Price"><%# HttpUtility.HtmlEncode(System.Convert.ToString(Eval("SellingPriceLabel"))) %></span>
                <asp:Repeater ID="ProductPartQuantityRepeater" runat="server" DataSource='<%# new object[] { Container.DataItem } %>' OnItemCreated="ProductPartQuantityRepeater_ItemCreated">
                  <ItemTemplate><dnnweb:DnnNumericTextBox ID="ProductPartQuantityDnnNumericTextBox" runat="server" Text='<%# Eval("Quantity") %>' MinValue="0" /></ItemTemplate>
                </asp:Repeater>
              </div>
            </ItemTemplate>
          </asp:Repeater>
        </div>
      </ItemTemplate>
    </asp:ListView>
  </asp:Panel>
  <asp:Panel ID="InventoryPanel" runat="server" CssClass="InventoryPanel">
    <dnn:LabelControl ID="InventoryLabelControl" runat="server" Text="In Stock" />
    <asp:Label ID="InventoryLabel" runat="server" />
  </asp:Panel>
  <asp:ListView ID="DynamicFormListView" runat="server" OnItemCreated="DynamicFormListView_ItemCreated">
    <LayoutTemplate><table class="DynamicFormListView"><asp:PlaceHolder ID="itemPlaceholder" runat="server" /></table></LayoutTemplate>
    <ItemTemplate><tr><td><asp:PlaceHolder ID="LabelPlaceHolder" runat="server" /><asp:PlaceHolder ID="ValidatorPlaceHolder" runat="server" /></td><td><asp:PlaceHolder ID="ControlPlaceHolder" runat="server" /></td></tr></ItemTemplate>
  </asp:ListView>
  <asp:PlaceHolder ID="DynamicFormPlaceHolder" runat="server" />
  <asp:Panel ID="QuantityPanel" runat="server" CssClass="QuantityPanel">
    <dnn:LabelControl ID="OrderQuantityLabelControl" runat="server" ControlName="QuantityDnnNumericTextBox" Text="Quantity" />
    <asp:RequiredFieldValidator ID="QuantityRequiredFieldValidator" runat="server" ControlToValidate="QuantityDnnNumericTextBox" ValidationGroup="ProductVariant" Display="Dynamic" Text="*" />
    <asp:RangeValidator ID="QuantityRangeValidator" runat="server" ControlToValidate="QuantityDnnNumericTextBox" ValidationGroup="ProductVariant" Type="Integer" MinimumValue="1" MaximumValue="2147483647" Display="Dynamic" Text="*" />
    <dnnweb:DnnNumericTextBox ID="QuantityDnnNumericTextBox" runat="server" Text="1" MinValue="1" />
  </asp:Panel>
  <asp:Label ID="SoldOutLabel" runat="server" Text="Sold out" Visible="false" />
  <asp:LinkButton ID="AddToCartLinkButton" runat="server" Text="Add to cart" ValidationGroup="ProductVariant" OnClick="AddToCartLinkButton_Click" />
  <asp:LinkButton ID="BuyNowLinkButton" runat="server" Text="Buy now" ValidationGroup="ProductVariant" OnClick="BuyNowLinkButton_Click" />
  <asp:LinkButton ID="AddToQuoteLinkButton" runat="server" Text="Add to quote" ValidationGroup="ProductVariant" OnClick="AddToQuoteLinkButton_Click" />
  <asp:LinkButton ID="QuoteNowLinkButton" runat="server" Text="Quote now" ValidationGroup="ProductVariant" OnClick="QuoteNowLinkButton_Click" />
  <asp:LinkButton ID="AddToWishListLinkButton" runat="server" Text="Add to wish list" CausesValidation="false" />
  <dnnweb:DnnContextMenu ID="AddToWishListDnnContextMenu" runat="server" />
  <asp:LinkButton ID="UpdateLinkButton" runat="server" Text="Update" ValidationGroup="ProductVariant" />
  <asp:HyperLink ID="ViewCartHyperLink" runat="server" Text="View cart" />
  <asp:HyperLink ID="ContinueShoppingHyperLink" runat="server" Text="Continue shopping" />
  <asp:Panel ID="SocialSharePanel" runat="server" CssClass="SocialSharePanel" />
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
        <LayoutTemplate><table class="ProductAttributeListView"><asp:PlaceHolder ID="itemPlaceholder" runat="server" /></table></LayoutTemplate>
        <ItemTemplate>
          <asp:PlaceHolder runat="server" Visible='<%# "True".Equals(System.Convert.ToString(Eval("FirstInGroup"))) %>'><tr><th colspan="2"><%# HttpUtility.HtmlEncode(System.Convert.ToString(Eval("AttributeGroupName"))) %></th></tr></asp:PlaceHolder>
          <tr><td title="<%# HttpUtility.HtmlAttributeEncode(System.Convert.ToString(Eval("AttributeHelp"))) %>"><%# HttpUtility.HtmlEncode(System.Convert.ToString(Eval("AttributeName"))) %></td><td><%# Eval("AttributeValue") %></td></tr>
        </ItemTemplate>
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
        <asp:LinkButton ID="AddProductReviewLinkButton" runat="server" Text="Write a review" CausesValidation="false" OnClick="AddProductReviewLinkButton_Click" />
        <asp:Panel ID="AddProductReviewPanel" runat="server" CssClass="AddProductReviewPanel" Visible="false">
          <dnn:LabelControl ID="AddProductReviewOverallRatingLabelControl" runat="server" ControlName="AddProductReviewOverallRatingDnnRating" Text="Rating" />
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
            <dnn:LabelControl ID="AddProductReviewCaptchaLabelControl" runat="server" ControlName="AddProductReviewCaptchaControl" Text="Security code" />
            <dnnui:CaptchaControl ID="AddProductReviewCaptchaControl" runat="server" />
          </asp:Panel>
          <asp:LinkButton ID="SaveAddProductReviewLinkButton" runat="server" Text="Save" ValidationGroup="ProductReview" OnClick="SaveAddProductReviewLinkButton_Click" />
        </asp:Panel>
        <asp:ListView ID="ProductReviewListView" runat="server">
          <LayoutTemplate><div class="ProductReviewListView"><asp:PlaceHolder ID="itemPlaceholder" runat="server" /></div></LayoutTemplate>
          <ItemTemplate><div class="ProductReview"><dnnweb:DnnRating runat="server" ReadOnly="true" Value='<%# System.Convert.ToDecimal(DataBinder.Eval(Container, "DataItem.ProductReviewRating")) %>' /> <b><%# HttpUtility.HtmlEncode(System.Convert.ToString(DataBinder.Eval(Container, "DataItem.ProductReviewTitle"))) %></b> <%# HttpUtility.HtmlEncode(System.Convert.ToString(DataBinder.Eval(Container, "DataItem.ProductReviewByWhom"))) %> <%# HttpUtility.HtmlEncode(System.Convert.ToString(DataBinder.Eval(Container, "DataItem.ProductReviewDate"))) %><p><%# DataBinder.Eval(Container, "DataItem.ProductReviewComment") %></p></div></ItemTemplate>
        </asp:ListView>
        <asp:DataPager ID="ProductReviewDataPager" runat="server" PagedControlID="ProductReviewListView" PageSize="5" OnPreRender="ProductReviewDataPager_PreRender">
          <Fields><asp:NextPreviousPagerField ButtonType="Link" ShowNextPageButton="false" PreviousPageText="PreviousLinkButton" /><asp:NumericPagerField /><asp:NextPreviousPagerField ButtonType="Link" ShowPreviousPageButton="false" NextPageText="NextLinkButton" /></Fields>
        </asp:DataPager>
      </ContentTemplate></asp:UpdatePanel>
    </asp:Panel>
  </asp:Panel>
  <asp:Panel ID="RelatedProductPanel" runat="server" CssClass="RelatedProductPanel">
    <asp:Label ID="RelatedProductTitleLabel" runat="server" Text="Related products" />
    <asp:ListView ID="RelatedProductListView" runat="server">
      <LayoutTemplate><div class="RelatedProductListView"><asp:PlaceHolder ID="itemPlaceholder" runat="server" /></div></LayoutTemplate>
      <ItemTemplate>
        <div class="RelatedProduct">
          <a href="<%# Eval("ProductDetailUrl") %>">
            <asp:PlaceHolder runat="server" Visible='<%# "True".Equals(System.Convert.ToString(Eval("ProductThumbnailImageThere"))) %>'><img src="<%# Eval("ProductImage") %>" width="<%# RelatedProductGalleryImageWidth %>" alt="<%# HttpUtility.HtmlAttributeEncode(System.Convert.ToString(Eval("ProductAlternateTextImage"))) %>" /></asp:PlaceHolder>
            <%# HttpUtility.HtmlEncode(System.Convert.ToString(Eval("ProductName"))) %>
          </a>
          <dnnweb:DnnRating runat="server" ReadOnly="true" Visible='<%# "True".Equals(System.Convert.ToString(Eval("ProductReviewRatingGreaterThanZero"))) %>' Value='<%# System.Convert.ToDecimal(Eval("ProductReviewRating")) %>' />
          <span class="Price"><%# HttpUtility.HtmlEncode(System.Convert.ToString(Eval("PriceFormatted"))) %> <%# HttpUtility.HtmlEncode(System.Convert.ToString(Eval("RecurringInterval"))) %></span>
          <span class="StrikeoutPrice"><%# HttpUtility.HtmlEncode(System.Convert.ToString(Eval("StrikeoutPriceFormatted"))) %></span>
          <span class="PriceText"><%# HttpUtility.HtmlEncode(System.Convert.ToString(Eval("PriceText"))) %></span>
        </div>
      </ItemTemplate>
    </asp:ListView>
    <asp:DataPager ID="RelatedProductDataPager" runat="server" PagedControlID="RelatedProductListView" PageSize="4" OnPreRender="RelatedProductDataPager_PreRender">
      <Fields><asp:NextPreviousPagerField ButtonType="Link" ShowNextPageButton="false" PreviousPageText="PreviousLinkButton" /><asp:NextPreviousPagerField ButtonType="Link" ShowPreviousPageButton="false" NextPageText="NextLinkButton" /></Fields>
    </asp:DataPager>
  </asp:Panel>
</asp:Panel>
