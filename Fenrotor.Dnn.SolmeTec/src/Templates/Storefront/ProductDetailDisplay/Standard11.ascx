<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard11.Display" %>
<%@ Import Namespace="Fenrotor.Business.Fenrotor.SolmeTec" %>
<%@ Import Namespace="Fenrotor.Data.Dnn" %>
<%@ Register TagPrefix="dnnweb" Namespace="DotNetNuke.Web.UI.WebControls" Assembly="DotNetNuke" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<asp:Label ID="SummaryLabel" runat="server" CssClass="NormalRed" />
<asp:HiddenField ID="OverrideProductIDHiddenField" runat="server" />
<asp:Panel ID="ProductDetailPanel" runat="server">
<% if (product != null && variant != null) { %>
    <h1><%: ContentLocale.GetValue(product.Name) %></h1>
    <div class="Summary"><%= (String.IsNullOrEmpty(ContentLocale.GetValue(variant.Summary)) ? ContentLocale.GetValue(product.Summary) : ContentLocale.GetValue(variant.Summary)) %></div>
    <div class="Price"><%: CurrencyController.Instance.FormatCurrency(PortalId, variant.SellingPrice) %></div>
<% } %>
    <asp:HyperLink ID="DisplayGalleryHyperLink" runat="server" CssClass="productImageStorefront" Target="_blank" OnPreRender="DisplayGalleryHyperLink_PreRender" />
    <asp:Image ID="DetailedGalleryImage" runat="server" />
    <asp:Label ID="ProductVariantNameLabel" runat="server" Visible="false" />
    <asp:HiddenField ID="ProductVariantIDHiddenField" runat="server" />
    <asp:Panel ID="SelectOptionPanel" runat="server" Visible="false">
        <asp:DropDownList ID="SelectOptionDropDownList" runat="server" />
    </asp:Panel>
    <asp:ListView ID="ProductVariantSelectionListView" runat="server" Visible="false" DataKeyNames="ProductVariantGroupID,FieldType" OnItemDataBound="ProductVariantSelectionListView_ItemDataBound">
        <LayoutTemplate><div class="VariantGroups"><asp:PlaceHolder ID="itemPlaceholder" runat="server" /></div></LayoutTemplate>
        <ItemTemplate>
            <div class="VariantGroup">
                <span title='<%# Eval("HelpText") %>'><%# Eval("Name") %></span>
                <asp:DropDownList ID="ddlSelectionControl" runat="server" Visible="false" />
                <asp:RadioButtonList ID="rblSelectionControl" runat="server" Visible="false" RepeatDirection="Horizontal" />
                <asp:Table runat="server"><asp:TableRow ID="tblSelectionControl" runat="server" Visible="false" /></asp:Table>
            </div>
        </ItemTemplate>
    </asp:ListView>
    <asp:PlaceHolder ID="DynamicFormPlaceHolder" runat="server" />
    <asp:ListView ID="DynamicFormListView" runat="server">
        <LayoutTemplate><table class="DynamicForm"><asp:PlaceHolder ID="itemPlaceholder" runat="server" /></table></LayoutTemplate>
        <ItemTemplate><tr><td></td></tr></ItemTemplate>
    </asp:ListView>
    <dnnweb:DnnNumericTextBox ID="QuantityDnnNumericTextBox" runat="server" Text="1" MinValue="1" />
    <script type="text/javascript">
        // add to cart, buy now and add to wish list run through the page's query string actions
        function Standard11PageAction(action) {
            var keys = ['<%= Global.QueryStringKeys.PageAction %>', '<%= Global.QueryStringKeys.ProductVariantQuantity %>'];
            var query = location.search.replace(/^\?/, '').split('&').filter(function (p) { return p && keys.indexOf(decodeURIComponent(p.split('=')[0])) < 0; });
            query.push(keys[0] + '=' + action, keys[1] + '=' + encodeURIComponent(document.getElementById('<%= QuantityDnnNumericTextBox.ClientID %>').value));
            location.href = location.pathname + '?' + query.join('&');
            return false;
        }
        // the comparison list is kept by the control method SetProductComparison
        function Standard11Compare(checkBox, productVariantID) {
            var request = new XMLHttpRequest();
            request.open('POST', location.href, true);
            request.setRequestHeader('Content-Type', 'application/x-www-form-urlencoded');
            request.send('__DNNCAPISCI=<%= ClientID %>&__DNNCAPISCM=SetProductComparison&__DNNCAPISCP=' + productVariantID + '|' + checkBox.checked);
        }
    </script>
    <dnnweb:DnnRadButton ID="AddToCartDnnRadButton" runat="server" ValidationGroup="AddToCart" Text="Add to cart" OnClientClick="return Standard11PageAction(1);" />
    <a href="#" class="BuyNow" onclick="return Standard11PageAction(2);"><%= DotNetNuke.Services.Localization.Localization.GetString("BuyNow.Text", LocalResourceFile) ?? "Buy now" %></a>
    <a href="#" class="AddToWishList" onclick="return Standard11PageAction(3);"><%= DotNetNuke.Services.Localization.Localization.GetString("AddToWishList.Text", LocalResourceFile) ?? "Add to wish list" %></a>
<% if (variant != null && productComparisonTabID > 0) { %>
    <label class="Compare"><input type="checkbox" onclick="Standard11Compare(this, <%= variant.ProductVariantID %>);" /> <%= DotNetNuke.Services.Localization.Localization.GetString("Compare.Text", LocalResourceFile) ?? "Compare" %></label>
<% } %>
    <dnnweb:DnnTabStrip ID="DetailsViewDnnTabStrip" runat="server">
        <Tabs>
            <telerik:RadTab Value="Details" />
            <telerik:RadTab Value="Specification" />
            <telerik:RadTab Value="Accessories" />
            <telerik:RadTab Value="ProductVariantsList" />
            <telerik:RadTab Value="GalleryImages" />
            <telerik:RadTab Value="ProductReview" />
        </Tabs>
    </dnnweb:DnnTabStrip>
<% if (product != null && variant != null) { %>
    <div class="Overview"><%= (String.IsNullOrEmpty(ContentLocale.GetValue(variant.Overview)) ? ContentLocale.GetValue(product.Overview) : ContentLocale.GetValue(variant.Overview)) %></div>
    <div class="Specifications"><%= (String.IsNullOrEmpty(ContentLocale.GetValue(variant.Specifications)) ? ContentLocale.GetValue(product.Specifications) : ContentLocale.GetValue(variant.Specifications)) %></div>
<% } %>
</asp:Panel>
