<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductDetail.Standard10.Display" %>
<%@ Import Namespace="Fenrotor.Business.Fenrotor.SolmeTec" %>
<%@ Import Namespace="Fenrotor.Data.Dnn" %>
<%@ Register TagPrefix="dnnweb" Namespace="DotNetNuke.Web.UI.WebControls" Assembly="DotNetNuke" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<asp:Panel ID="ProductDetailPanel" runat="server">
<% if (product != null && variant != null) { %>
    <h1><%: ContentLocale.GetValue(product.Name) %></h1>
    <div class="Summary"><%= (String.IsNullOrEmpty(ContentLocale.GetValue(variant.Summary)) ? ContentLocale.GetValue(product.Summary) : ContentLocale.GetValue(variant.Summary)) %></div>
    <div class="Price"><%: CurrencyController.Instance.FormatCurrency(PortalId, variant.SellingPrice) %></div>
<% } %>
    <asp:HyperLink ID="DisplayGalleryHyperLink" runat="server" Target="_blank" />
    <asp:Image ID="DetailedGalleryImage" runat="server" />
    <asp:Label ID="ProductVariantNameLabel" runat="server" Visible="false" />
    <asp:HiddenField ID="ProductVariantIDHiddenField" runat="server" />
    <asp:Panel ID="SelectOptionPanel" runat="server" Visible="false">
        <asp:DropDownList ID="SelectOptionDropDownList" runat="server" />
    </asp:Panel>
    <asp:ListView ID="ProductVariantSelectionListView" runat="server" Visible="false" DataKeyNames="ProductVariantGroupID,ProductVariantGroupFieldType" OnItemDataBound="ProductVariantSelectionListView_ItemDataBound">
        <LayoutTemplate><div class="VariantGroups"><asp:PlaceHolder ID="itemPlaceholder" runat="server" /></div></LayoutTemplate>
        <ItemTemplate>
            <div class="VariantGroup">
                <span title='<%# Eval("ProductVariantGroupHelpText") %>'><%# Eval("ProductVariantGroupName") %></span>
                <asp:DropDownList ID="ProductVariantSelectionListViewProductVariantGroupIDDropDownList" runat="server" Visible="false" />
                <asp:RadioButtonList ID="ProductVariantSelectionListViewProductVariantGroupIDRadioButtonList" runat="server" Visible="false" RepeatDirection="Horizontal" />
                <asp:Table runat="server"><asp:TableRow ID="ProductVariantSelectionListViewProductVariantGroupIDTableRow" runat="server" Visible="false" /></asp:Table>
            </div>
        </ItemTemplate>
    </asp:ListView>
    <asp:PlaceHolder ID="DynamicFormPlaceHolder" runat="server" />
    <asp:ListView ID="DynamicFormListView" runat="server" OnItemCreated="DynamicFormListView_ItemCreated">
        <LayoutTemplate><table class="DynamicForm"><asp:PlaceHolder ID="itemPlaceholder" runat="server" /></table></LayoutTemplate>
        <ItemTemplate>
            <tr>
                <td><asp:PlaceHolder ID="DynamicFormListViewItemLabelPlaceHolder" runat="server" /><asp:PlaceHolder ID="DynamicFormListViewItemCheckBoxPlaceHolder" runat="server" /></td>
                <td><asp:PlaceHolder ID="DynamicFormListViewItemFieldPlaceHolder" runat="server" /></td>
            </tr>
        </ItemTemplate>
    </asp:ListView>
    <dnnweb:DnnNumericTextBox ID="QuantityDnnNumericTextBox" runat="server" Text="1" MinValue="1" />
    <script type="text/javascript">
        // add to cart, buy now and add to wish list run through the page's query string actions
        function Standard10PageAction(action) {
            var keys = ['<%= Global.QueryStringKeys.PageAction %>', '<%= Global.QueryStringKeys.ProductVariantQuantity %>'];
            var query = location.search.replace(/^\?/, '').split('&').filter(function (p) { return p && keys.indexOf(decodeURIComponent(p.split('=')[0])) < 0; });
            query.push(keys[0] + '=' + action, keys[1] + '=' + encodeURIComponent(document.getElementById('<%= QuantityDnnNumericTextBox.ClientID %>').value));
            location.href = location.pathname + '?' + query.join('&');
            return false;
        }
    </script>
    <a href="#" class="AddToCart" onclick="return Standard10PageAction(<%= (int)PageAction.AddToCart %>);"><%= DotNetNuke.Services.Localization.Localization.GetString("AddToCart.Text", LocalResourceFile) ?? "Add to cart" %></a>
    <a href="#" class="BuyNow" onclick="return Standard10PageAction(<%= (int)PageAction.BuyNow %>);"><%= DotNetNuke.Services.Localization.Localization.GetString("BuyNow.Text", LocalResourceFile) ?? "Buy now" %></a>
    <a href="#" class="AddToWishList" onclick="return Standard10PageAction(<%= (int)PageAction.AddToWishList %>);"><%= DotNetNuke.Services.Localization.Localization.GetString("AddToWishList.Text", LocalResourceFile) ?? "Add to wish list" %></a>
    <dnnweb:DnnTabStrip ID="DetailsViewDnnTabStrip" runat="server">
        <Tabs>
            <telerik:RadTab Value="Description" />
            <telerik:RadTab Value="Specification" />
            <telerik:RadTab Value="KeyFeatures" />
            <telerik:RadTab Value="HowToUse" />
            <telerik:RadTab Value="Warranty" />
            <telerik:RadTab Value="Other" />
        </Tabs>
    </dnnweb:DnnTabStrip>
<% if (product != null && variant != null) { %>
    <div class="Overview"><%= (String.IsNullOrEmpty(ContentLocale.GetValue(variant.Overview)) ? ContentLocale.GetValue(product.Overview) : ContentLocale.GetValue(variant.Overview)) %></div>
    <div class="Specifications"><%= (String.IsNullOrEmpty(ContentLocale.GetValue(variant.Specifications)) ? ContentLocale.GetValue(product.Specifications) : ContentLocale.GetValue(variant.Specifications)) %></div>
<% } %>
</asp:Panel>
