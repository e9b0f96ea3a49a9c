<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.Portals._default.Display.WishList.Standard4.Display" %>
<%@ Register TagPrefix="dnn" Namespace="DotNetNuke.UI.UserControls" Assembly="DotNetNuke" %>
<%@ Register TagPrefix="dnnweb" Namespace="DotNetNuke.Web.UI.WebControls" Assembly="DotNetNuke" %>
<script runat="server">
  // The search (SearchLinkButton_Click) starts on the first page through SetPageIndex, which needs a handler.
  protected void WishListGridView_PageIndexChanging(object sender, GridViewPageEventArgs e) { WishListGridView.PageIndex = e.NewPageIndex; }
</script>
<asp:Panel ID="SearchPanel" runat="server" DefaultButton="SearchLinkButton">
  <div>
    <dnn:LabelControl ID="TypeLabelControl" runat="server" ControlName="TypeRadioButtonList" Text="Type" />
    <asp:RadioButtonList ID="TypeRadioButtonList" runat="server" RepeatDirection="Horizontal">
      <asp:ListItem Value="1" Text="WishList" Selected="True" />
    </asp:RadioButtonList>
  </div>
  <div>
    <dnn:LabelControl ID="SearchLabelControl" runat="server" ControlName="SearchTextBox" Text="Name or registrant" />
    <asp:TextBox ID="SearchTextBox" runat="server" />
    <asp:RequiredFieldValidator ID="SearchRequiredFieldValidator" runat="server" ControlToValidate="SearchTextBox" Display="Dynamic" ErrorMessage="*" />
    <asp:LinkButton ID="SearchLinkButton" runat="server" Text="Search" OnClick="SearchLinkButton_Click" />
  </div>
  <asp:GridView ID="WishListGridView" runat="server" AutoGenerateColumns="false" AllowSorting="true" OnSorting="WishListGridView_Sorting" OnPageIndexChanging="WishListGridView_PageIndexChanging" EmptyDataText="No wish lists found.">
    <Columns>
      <asp:HyperLinkField HeaderText="Name" SortExpression="Name" DataTextField="Name" DataNavigateUrlFields="WishList" />
      <asp:BoundField HeaderText="Registrants" SortExpression="Registrants" DataField="Registrants" />
      <asp:BoundField HeaderText="EventDate" SortExpression="EventDate" DataField="EventDate" />
      <asp:BoundField HeaderText="EventLocation" SortExpression="EventLocation" DataField="EventLocation" />
    </Columns>
  </asp:GridView>
</asp:Panel>
<asp:Panel ID="WishListDetailPanel" runat="server">
  <h2><asp:Label ID="NameLabel" runat="server" /></h2>
  <div>
    <dnn:LabelControl ID="RegistrantLabelControl" runat="server" Text="Registrants" />
    <asp:Label ID="RegistrantLabel" runat="server" />
  </div>
  <div>
    <dnn:LabelControl ID="EventDateLabelControl" runat="server" Text="Event date" />
    <asp:Label ID="EventDateLabel" runat="server" />
  </div>
  <div>
    <dnn:LabelControl ID="EventLocationLabelControl" runat="server" Text="Event location" />
    <asp:Label ID="EventLocationLabel" runat="server" />
  </div>
  <div><asp:Label ID="PersonalMessageLabel" runat="server" /></div>
  <asp:GridView ID="WishListDetailGridView" runat="server" AutoGenerateColumns="false" AllowPaging="true" PageSize="20" DataKeyNames="WishListDetailID"
    OnPageIndexChanging="WishListDetailGridView_PageIndexChanging" OnRowCommand="WishListDetailGridView_RowCommand" EmptyDataText="This wish list is empty.">
    <Columns>
      <asp:TemplateField HeaderText="Product">
        <ItemTemplate>
          <asp:HyperLink runat="server" NavigateUrl='<%# Eval("ProductVariantDetailUrl") %>' Visible='<%# Eval("IsProductVariantGalleryExists").ToString() == "True" %>'><asp:Image runat="server" ImageUrl='<%# Eval("ProductVariantGalleryUrl") %>' AlternateText='<%# Eval("ProductVariantGalleryAlternateText") %>' Width='<%# (Unit)Eval("ProductVariantGalleryWidth") %>' /></asp:HyperLink>
          <asp:HyperLink runat="server" NavigateUrl='<%# Eval("ProductVariantDetailUrl") %>' Text='<%# Eval("ProductVariantName") %>' />
          <div class="Description"><%# Eval("ProductVariantDescription") %></div>
          <asp:PlaceHolder runat="server" Visible='<%# Eval("ShowRating").ToString() == "True" %>'><span class="Rating"><%# Eval("ProductVariantOverallRating") %> / 5</span></asp:PlaceHolder>
        </ItemTemplate>
      </asp:TemplateField>
      <asp:TemplateField HeaderText="Price">
        <ItemTemplate>
          <asp:PlaceHolder runat="server" Visible='<%# (bool)Eval("ProductVariantIsOnSale") %>'><span class="SalePrice"><%# Eval("ProductVariantPrice") %></span></asp:PlaceHolder>
          <asp:Label runat="server" CssClass="Price" Visible='<%# (bool)Eval("ProductVariantIsShowPrice") %>' Text='<%# Eval("ProductVariantFormattedPrice") %>' />
          <%# Eval("ProductVariantFormattedRecurringBillingPeriod") %>
          <asp:Label runat="server" CssClass="MSRP" Visible='<%# (bool)Eval("ProductVariantIsShowMSRP") %>' Text='<%# Eval("ProductVariantFormattedRetailPrice") %>' />
          <asp:Label runat="server" CssClass="Savings" Visible='<%# (bool)Eval("ProductVariantPercentSavings") %>' Text='<%# Eval("ProductVariantSavings") %>' />
        </ItemTemplate>
      </asp:TemplateField>
      <asp:BoundField HeaderText="Desired" DataField="ProductVariantDesiredQuantity" />
      <asp:BoundField HeaderText="Purchased" DataField="WishListDetailQuantityPurchased" />
      <asp:TemplateField HeaderText="Order">
        <ItemTemplate>
          <dnnweb:DnnNumericTextBox ID="ProductVariantQuantity" runat="server" MinValue="1" Text='<%# Eval("ProductVariantQuantityDefault") %>' Visible='<%# (bool)Eval("ProductVariantIsInStock") && Eval("ProductVariantIsQuantityBetweenMinMaxOrEqualsMin").ToString() == "True" %>' />
          <asp:LinkButton ID="AddToCartLinkButton" runat="server" CommandName="Add_To_Cart" CommandArgument='<%# Eval("ProductVariantID") %>' Text="Add to cart" CausesValidation="false" Visible='<%# (bool)Eval("ProductVariantIsShowAddToCart") || (bool)Eval("ProductVariantIsAddToCartVisible") %>' />
          <asp:LinkButton ID="BuyNowLinkButton" runat="server" CommandName="Buy_Now" CommandArgument='<%# Eval("ProductVariantID") %>' Text="Buy now" CausesValidation="false" Visible='<%# (bool)Eval("ProductVariantIsShowBuyNow") || (bool)Eval("ProductVariantIsBuyNowVisible") %>' />
        </ItemTemplate>
      </asp:TemplateField>
    </Columns>
  </asp:GridView>
</asp:Panel>
