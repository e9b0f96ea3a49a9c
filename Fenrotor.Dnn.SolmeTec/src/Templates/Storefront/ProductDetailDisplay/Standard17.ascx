<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard17.Display" %>
<%@ Import Namespace="Fenrotor.Business.Fenrotor.SolmeTec" %>
<%@ Import Namespace="Fenrotor.Data.Dnn" %>
<%@ Import Namespace="Fenrotor.Dnn.SolmeTec.Models" %>
<%@ Register TagPrefix="dnn" Namespace="DotNetNuke.UI.UserControls" Assembly="DotNetNuke" %>
<%@ Register TagPrefix="dnnweb" Namespace="DotNetNuke.Web.UI.WebControls" Assembly="DotNetNuke" %>
<%@ Register TagPrefix="dnnui" Namespace="DotNetNuke.UI.WebControls" Assembly="DotNetNuke" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<asp:HiddenField ID="OverrideProductIDHiddenField" runat="server" />
<asp:PlaceHolder ID="MessagePlaceHolder" runat="server" />
<asp:Panel ID="ProductDetailPanel" runat="server" CssClass="ProductDetail">
    <asp:HiddenField ID="ProductVariantIDHiddenField" runat="server" />
    <div class="Gallery">
        <asp:HyperLink ID="DisplayGalleryHyperLink" runat="server" Target="_blank" />
        <asp:ListView ID="DisplayTileGalleryListView" runat="server">
            <LayoutTemplate><ul class="GalleryTiles"><asp:PlaceHolder ID="itemPlaceholder" runat="server" /></ul></LayoutTemplate>
            <ItemTemplate><li><asp:HyperLink runat="server" NavigateUrl='<%# Eval("DisplayGalleryHyperLinkNavigateUrl") %>' Text='<%# Eval("DisplayGalleryImageAlternateText") %>' /></li></ItemTemplate>
        </asp:ListView>
        <dnnweb:DnnWindow ID="DetailedGalleryDnnWindow" runat="server" />
        <asp:Panel ID="DetailedGalleryPanel" runat="server">
            <asp:LinkButton ID="CloseDetailedGalleryPanelLinkButton" runat="server" CausesValidation="false" Text="Close" OnClientClick="return false;" />
            <asp:Image ID="DetailedGalleryImage" runat="server" />
            <asp:ListView ID="DetailedTileGalleryListView" runat="server">
                <LayoutTemplate><ul class="GalleryTiles"><asp:PlaceHolder ID="itemPlaceholder" runat="server" /></ul></LayoutTemplate>
                <ItemTemplate><li><asp:HyperLink runat="server" NavigateUrl='<%# Eval("DisplayGalleryHyperLinkNavigateUrl") %>' Text='<%# Eval("DisplayGalleryImageAlternateText") %>' /></li></ItemTemplate>
            </asp:ListView>
        </asp:Panel>
    </div>
    <asp:Panel ID="ProductComparisonPanel" runat="server" CssClass="Comparison">
        <asp:CheckBox ID="ProductComparisonCheckBox" runat="server" />
        <asp:HyperLink ID="ProductComparisonHyperLink" runat="server" Text="Compare" />
    </asp:Panel>
    <h1><asp:Label ID="ProductNameLabel" runat="server" /></h1>
    <dnnweb:DnnRating ID="ProductReviewAverageOverallRatingDnnRating" runat="server" ReadOnly="true" />
    <div class="Summary"><asp:Literal ID="ProductSummaryLiteral" runat="server" /></div>
    <asp:Panel ID="SellerPanel" runat="server"><dnn:LabelControl ID="SellerLabelControl" runat="server" /><asp:HyperLink ID="SellerHyperLink" runat="server" /></asp:Panel>
    <asp:Panel ID="SKUPanel" runat="server"><dnn:LabelControl ID="SKULabelControl" runat="server" /><asp:Label ID="SKULabel" runat="server" /></asp:Panel>
    <asp:Panel ID="SalePricePanel" runat="server"><dnn:LabelControl ID="SalePriceLabelControl" runat="server" /><asp:Label ID="SalePriceValueLabel" runat="server" /> <asp:Label ID="SaleRecurringLabel" runat="server" /></asp:Panel>
    <asp:Panel ID="PricePanel" runat="server"><dnn:LabelControl ID="PriceLabelControl" runat="server" /><asp:Label ID="PriceValueLabel" runat="server" /> <asp:Label ID="RecurringLabel" runat="server" /></asp:Panel>
    <asp:Panel ID="MSRPPricePanel" runat="server"><dnn:LabelControl ID="MSRPLabelControl" runat="server" /><asp:Label ID="MSRPValueLabel" runat="server" /> <asp:Label ID="MSRPRecurringLabel" runat="server" /></asp:Panel>
    <asp:Panel ID="SavingsPanel" runat="server"><dnn:LabelControl ID="SavingsLabelControl" runat="server" /><asp:Label ID="SavingsValueLabel" runat="server" /></asp:Panel>
    <asp:Panel ID="RewardsPointRewardPanel" runat="server"><dnn:LabelControl ID="RewardsPointRewardLabelControl" runat="server" /><asp:Label ID="RewardsPointRewardLabel" runat="server" /></asp:Panel>
    <asp:Panel ID="SelectOptionPanel" runat="server" Visible="false">
        <dnn:LabelControl ID="SelectOptionLabelControl" runat="server" />
        <asp:DropDownList ID="SelectOptionDropDownList" runat="server" />
    </asp:Panel>
    <asp:ListView ID="ProductVariantSelectionListView" runat="server" Visible="false" DataKeyNames="ProductVariantGroupID,FieldType" OnItemDataBound="ProductVariantSelectionListView_ItemDataBound">
        <LayoutTemplate><div class="VariantGroups"><asp:PlaceHolder ID="itemPlaceholder" runat="server" /></div></LayoutTemplate>
        <ItemTemplate>
            <div class="VariantGroup">
                <span title='<%# Eval("HelpText") %>'><%# Eval("Name") %></span>
                <asp:RadioButtonList ID="ProductVariantOptionGroupListView_RadioButtonList" runat="server" Visible="false" RepeatDirection="Horizontal" />
                <asp:CheckBoxList ID="ProductVariantOptionGroupListView_CheckboxList" runat="server" Visible="false" RepeatDirection="Horizontal" />
                <asp:BulletedList ID="ProductVariantOptionGroupListView_BulletedList" runat="server" Visible="false" />
            </div>
        </ItemTemplate>
    </asp:ListView>
    <asp:Panel ID="RequiredProductPanel" runat="server">
        <dnn:LabelControl ID="RequiredProductLabelControl" runat="server" />
        <asp:ListView ID="RequiredProductListView" runat="server">
            <LayoutTemplate><ul class="RequiredProducts"><asp:PlaceHolder ID="itemPlaceholder" runat="server" /></ul></LayoutTemplate>
            <ItemTemplate><li><%# Eval("RequiredProductNameLabelText") %> <%# Eval("RequiredProductPriceLabelText") %></li></ItemTemplate>
        </asp:ListView>
    </asp:Panel>
    <asp:Panel ID="ProductBookingPanel" runat="server">
        <dnn:LabelControl ID="BookingStartDateLabelControl" runat="server" />
        <dnnweb:DnnDateTimePicker ID="BookingStartDateDnnDateTimePicker" runat="server" />
        <asp:RequiredFieldValidator ID="BookingStartDateRequiredFieldValidator" runat="server" ControlToValidate="BookingStartDateDnnDateTimePicker" ValidationGroup="ValidationSummaryActiveValidationGroup" Display="Dynamic" ErrorMessage="*" />
        <asp:CustomValidator ID="BookingStartDateCustomValidator" runat="server" ValidationGroup="ValidationSummaryActiveValidationGroup" Display="Dynamic" />
        <dnn:LabelControl ID="BookingStopDateLabelControl" runat="server" />
        <dnnweb:DnnDateTimePicker ID="BookingStopDateDnnDateTimePicker" runat="server" />
        <asp:RequiredFieldValidator ID="BookingStopDateRequiredFieldValidator" runat="server" ControlToValidate="BookingStopDateDnnDateTimePicker" ValidationGroup="ValidationSummaryActiveValidationGroup" Display="Dynamic" ErrorMessage="*" />
    </asp:Panel>
    <asp:Panel ID="ProductComponentPanel" runat="server">
        <asp:ListView ID="ProductComponentListView" runat="server">
            <LayoutTemplate><div class="Components"><asp:PlaceHolder ID="itemPlaceholder" runat="server" /></div></LayoutTemplate>
            <ItemTemplate>
                <div class="Component">
                    <span><%# Eval("Name") %></span>
                    <asp:ListView ID="ProductPartListView" runat="server" DataSource='<%# Eval("ProductPartModels") %>'>
                        <LayoutTemplate><ul><asp:PlaceHolder ID="itemPlaceholder" runat="server" /></ul></LayoutTemplate>
                        <ItemTemplate>
                            <li>
                                <asp:CheckBox ID="ProductPartCheckBox" runat="server" ProductPartID='<%# Eval("ProductPartID") %>' Checked='<%# Eval("Selected") %>' Text='<%# ContentLocale.GetValue(((ProductPartModel)Container.DataItem).ProductPart.ProductVariant.Name) %>' />
                                <dnnweb:DnnNumericTextBox ID="ProductPartQuantityDnnNumericTextBox" runat="server" ProductPartID='<%# Eval("ProductPartID") %>' MinValue="0" Text='<%# Eval("ProductPart.Quantity") %>' />
                                <span class="Price"><%# Eval("SellingPriceLabel") %></span>
                            </li>
                        </ItemTemplate>
                    </asp:ListView>
                </div>
            </ItemTemplate>
        </asp:ListView>
    </asp:Panel>
    <asp:Panel ID="InventoryPanel" runat="server"><dnn:LabelControl ID="InventoryLabelControl" runat="server" /><asp:Label ID="InventoryLabel" runat="server" /></asp:Panel>
    <asp:PlaceHolder ID="DynamicFormPlaceHolder" runat="server" />
    <asp:ListView ID="DynamicFormListView" runat="server">
        <LayoutTemplate><table class="DynamicForm"><asp:PlaceHolder ID="itemPlaceholder" runat="server" /></table></LayoutTemplate>
        <ItemTemplate><tr><td></td></tr></ItemTemplate>
    </asp:ListView>
    <asp:Panel ID="QuantityPanel" runat="server">
        <dnn:LabelControl ID="OrderQuantityLabelControl" runat="server" />
        <dnnweb:DnnNumericTextBox ID="QuantityDnnNumericTextBox" runat="server" MinValue="1" />
        <asp:RequiredFieldValidator ID="QuantityRequiredFieldValidator" runat="server" ControlToValidate="QuantityDnnNumericTextBox" ValidationGroup="ValidationSummaryActiveValidationGroup" Display="Dynamic" ErrorMessage="*" />
        <asp:RangeValidator ID="QuantityRangeValidator" runat="server" ControlToValidate="QuantityDnnNumericTextBox" Type="Integer" MinimumValue="1" MaximumValue="2147483647" ValidationGroup="ValidationSummaryActiveValidationGroup" Display="Dynamic" ErrorMessage="*" />
    </asp:Panel>
    <div class="Actions">
        <asp:Label ID="SoldOutLabel" runat="server" Text="Sold out" Visible="false" />
        <asp:LinkButton ID="AddToCartLinkButton" runat="server" Text="Add to cart" ValidationGroup="ValidationSummaryActiveValidationGroup" OnClick="AddToCartLinkButton_Click" />
        <asp:LinkButton ID="BuyNowLinkButton" runat="server" Text="Buy now" ValidationGroup="ValidationSummaryActiveValidationGroup" OnClick="BuyNowLinkButton_Click" />
        <asp:LinkButton ID="AddToQuoteLinkButton" runat="server" Text="Add to quote" ValidationGroup="ValidationSummaryActiveValidationGroup" OnClick="AddToQuoteLinkButton_Click" />
        <asp:LinkButton ID="QuoteNowLinkButton" runat="server" Text="Quote now" ValidationGroup="ValidationSummaryActiveValidationGroup" OnClick="QuoteNowLinkButton_Click" />
        <asp:LinkButton ID="AddToWishListLinkButton" runat="server" CausesValidation="false" />
        <dnnweb:DnnContextMenu ID="AddToWishListDnnContextMenu" runat="server" />
        <asp:LinkButton ID="UpdateLinkButton" runat="server" Text="Update" ValidationGroup="ValidationSummaryActiveValidationGroup" />
    </div>
    <asp:Panel ID="SocialSharePanel" runat="server" CssClass="SocialShare" />
    <asp:Panel ID="ProductDisplayDetailPanel" runat="server" CssClass="Details">
        <ul class="DetailTabs">
            <li id="OverviewTabListItem" runat="server"><asp:Label ID="OverviewDetailsViewTabLabel" runat="server" /></li>
            <li id="SpecificationsTabListItem" runat="server"><asp:Label ID="SpecificationsDetailsViewTabLabel" runat="server" /></li>
            <li id="TermsTabListItem" runat="server"><asp:Label ID="TermsDetailsViewTabLabel" runat="server" /></li>
            <li id="FAQTabListItem" runat="server"><asp:Label ID="FAQDetailsViewTabLabel" runat="server" /></li>
            <li id="BuyingGuideTabListItem" runat="server"><asp:Label ID="BuyingGuideDetailsViewTabLabel" runat="server" /></li>
            <li id="ReviewsTabListItem" runat="server"><asp:Label ID="ReviewsDetailsViewTabLabel" runat="server" /></li>
        </ul>
        <asp:Panel ID="OverviewDetailsViewPanel" runat="server"><asp:Literal ID="OverviewLiteral" runat="server" /></asp:Panel>
        <asp:Panel ID="SpecificationsDetailsViewPanel" runat="server">
            <asp:Literal ID="SpecificationsLiteral" runat="server" />
            <asp:ListView ID="ProductAttributeListView" runat="server">
                <LayoutTemplate><table class="Attributes"><asp:PlaceHolder ID="itemPlaceholder" runat="server" /></table></LayoutTemplate>
                <ItemTemplate><tr><th><%# Eval("AttributeDefinitionName") %></th><td><%# Eval("AttributeDefinitionValue") %></td></tr></ItemTemplate>
            </asp:ListView>
        </asp:Panel>
        <asp:Panel ID="TermsDetailsViewPanel" runat="server"><asp:Literal ID="TermsLiteral" runat="server" /></asp:Panel>
        <asp:Panel ID="FAQDetailsViewPanel" runat="server"><asp:Literal ID="FAQLiteral" runat="server" /></asp:Panel>
        <asp:Panel ID="BuyingGuideDetailsViewPanel" runat="server"><asp:Literal ID="BuyingGuideLiteral" runat="server" /></asp:Panel>
        <asp:Panel ID="ReviewsDetailsViewPanel" runat="server">
            <asp:UpdatePanel ID="ProductReviewUpdatePanel" runat="server">
                <ContentTemplate>
                    <asp:PlaceHolder ID="AddProductReviewMessagePlaceHolder" runat="server" />
                    <asp:LinkButton ID="AddProductReviewLinkButton" runat="server" CausesValidation="false" Visible="false" />
                    <asp:Panel ID="AddProductReviewPanel" runat="server" Visible="false">
                        <dnn:LabelControl ID="AddProductReviewOverallRatingLabelControl" runat="server" />
                        <dnnweb:DnnRating ID="AddProductReviewOverallRatingDnnRating" runat="server" />
                        <dnn:LabelControl ID="AddProductReviewTitleLabelControl" runat="server" />
                        <asp:TextBox ID="AddProductReviewTitleTextBox" runat="server" />
                        <asp:RequiredFieldValidator ID="AddProductReviewTitleRequiredFieldValidator" runat="server" ControlToValidate="AddProductReviewTitleTextBox" ValidationGroup="AddProductReview" Display="Dynamic" ErrorMessage="*" />
                        <dnn:LabelControl ID="AddProductReviewCommentLabelControl" runat="server" />
                        <asp:TextBox ID="AddProductReviewCommentTextBox" runat="server" TextMode="MultiLine" />
                        <asp:Panel ID="AddProductReviewAnonymousUserPanel" runat="server">
                            <dnn:LabelControl ID="AddProductReviewNameLabelControl" runat="server" />
                            <asp:TextBox ID="AddProductReviewNameTextBox" runat="server" />
                            <asp:RequiredFieldValidator ID="AddProductReviewNameRequiredFieldValidator" runat="server" ControlToValidate="AddProductReviewNameTextBox" ValidationGroup="AddProductReview" Display="Dynamic" ErrorMessage="*" />
                            <dnn:LabelControl ID="AddProductReviewEmailLabelControl" runat="server" />
                            <asp:TextBox ID="AddProductReviewEmailTextBox" runat="server" />
                            <asp:RequiredFieldValidator ID="AddProductReviewEmailRequiredFieldValidator" runat="server" ControlToValidate="AddProductReviewEmailTextBox" ValidationGroup="AddProductReview" Display="Dynamic" ErrorMessage="*" />
                            <asp:RegularExpressionValidator ID="AddProductReviewEmailRegularExpressionValidator" runat="server" ControlToValidate="AddProductReviewEmailTextBox" ValidationGroup="AddProductReview" ValidationExpression="^[^@\s]+@[^@\s]+\.[^@\s]+$" Display="Dynamic" ErrorMessage="*" />
                            <dnn:LabelControl ID="AddProductReviewCaptchaLabelControl" runat="server" />
                            <dnnui:CaptchaControl ID="AddProductReviewCaptchaControl" runat="server" />
                        </asp:Panel>
                        <asp:LinkButton ID="SaveAddProductReviewLinkButton" runat="server" ValidationGroup="AddProductReview" />
                    </asp:Panel>
                    <asp:ListView ID="ProductReviewListView" runat="server">
                        <LayoutTemplate><div class="Reviews"><asp:PlaceHolder ID="itemPlaceholder" runat="server" /></div></LayoutTemplate>
                        <ItemTemplate><div class="Review"><%# Container.DataItem is System.Data.DataRowView ? string.Join(" | ", ((System.Data.DataRowView)Container.DataItem).Row.ItemArray) : "" %></div></ItemTemplate>
                    </asp:ListView>
                    <asp:DataPager ID="ProductReviewDataPager" runat="server" PagedControlID="ProductReviewListView" PageSize="10">
                        <Fields><asp:NumericPagerField /></Fields>
                    </asp:DataPager>
                </ContentTemplate>
            </asp:UpdatePanel>
        </asp:Panel>
    </asp:Panel>
    <asp:Panel ID="RelatedProductPanel" runat="server" Visible="false">
        <asp:Label ID="RelatedProductTitleLabel" runat="server" />
        <asp:ListView ID="RelatedProductListView" runat="server">
            <LayoutTemplate><ul><asp:PlaceHolder ID="itemPlaceholder" runat="server" /></ul></LayoutTemplate>
            <ItemTemplate><li></li></ItemTemplate>
        </asp:ListView>
        <asp:DataPager ID="RelatedProductDataPager" runat="server" PagedControlID="RelatedProductListView" PageSize="4">
            <Fields><asp:NumericPagerField /></Fields>
        </asp:DataPager>
    </asp:Panel>
</asp:Panel>
