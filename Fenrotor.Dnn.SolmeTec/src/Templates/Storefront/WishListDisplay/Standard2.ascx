<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.Portals._default.Display.WishList.Standard2.Display" %>
<%@ Register TagPrefix="dnn" Namespace="DotNetNuke.UI.UserControls" Assembly="DotNetNuke" %>
<%@ Register TagPrefix="dnnweb" Namespace="DotNetNuke.Web.UI.WebControls" Assembly="DotNetNuke" %>
<script runat="server">
  // The search (SearchLinkButton_Click) starts on the first page through SetPageIndex, which needs a handler.
  protected void WishListGridView_PageIndexChanging(object sender, GridViewPageEventArgs e) { WishListGridView.PageIndex = e.NewPageIndex; }
</script>
<asp:Panel ID="SearchPanel" runat="server" DefaultButton="SearchLinkButton">
  <dnn:LabelControl ID="TypeLabelControl" runat="server" ControlName="TypeRadioButtonList" Text="Type" />
  <asp:RadioButtonList ID="TypeRadioButtonList" runat="server" RepeatDirection="Horizontal">
    <asp:ListItem Value="1" Text="WishList" Selected="True" />
  </asp:RadioButtonList>
  <dnn:LabelControl ID="SearchLabelControl" runat="server" ControlName="SearchTextBox" Text="Find a list" />
  <asp:TextBox ID="SearchTextBox" runat="server" />
  <asp:RequiredFieldValidator ID="SearchRequiredFieldValidator" runat="server" ControlToValidate="SearchTextBox" Display="Dynamic" ErrorMessage="*" />
  <asp:LinkButton ID="SearchLinkButton" runat="server" Text="Search" OnClick="SearchLinkButton_Click" />
  <asp:GridView ID="WishListGridView" runat="server" AutoGenerateColumns="false" AllowSorting="true" OnSorting="WishListGridView_Sorting" OnPageIndexChanging="WishListGridView_PageIndexChanging" EmptyDataText="No wish lists found.">
    <Columns>
      <asp:HyperLinkField HeaderText="Name" SortExpression="Name" DataTextField="Name" DataNavigateUrlFields="Url" />
      <asp:BoundField HeaderText="Registrant" SortExpression="Registrant" DataField="Registrant" HtmlEncode="false" />
      <asp:BoundField HeaderText="EventDate" SortExpression="EventDate" DataField="EventDate" />
      <asp:BoundField HeaderText="Location" SortExpression="Location" DataField="Location" HtmlEncode="false" />
    </Columns>
  </asp:GridView>
</asp:Panel>
<asp:Panel ID="WishListDetailPanel" runat="server">
  <h2><asp:Label ID="NameLabel" runat="server" /></h2>
  <p><asp:Label ID="PersonalMessageLabel" runat="server" /></p>
  <dl>
    <dt><dnn:LabelControl ID="RegistrantLabelControl" runat="server" Text="Registrants" /></dt>
    <dd><asp:Label ID="RegistrantLabel" runat="server" /></dd>
    <dt><dnn:LabelControl ID="EventDateLabelControl" runat="server" Text="Date" /></dt>
    <dd><asp:Label ID="EventDateLabel" runat="server" /></dd>
    <dt><dnn:LabelControl ID="EventLocationLabelControl" runat="server" Text="Location" /></dt>
    <dd><asp:Label ID="EventLocationLabel" runat="server" /></dd>
  </dl>
  <asp:GridView ID="WishListDetailGridView" runat="server" AutoGenerateColumns="false" AllowPaging="true" PageSize="20" DataKeyNames="WishListDetailID"
    OnPageIndexChanging="WishListDetailGridView_PageIndexChanging" OnRowCommand="WishListDetailGridView_RowCommand" EmptyDataText="This wish list is empty.">
    <Columns>
      <asp:TemplateField HeaderText="Item">
        <ItemTemplate>
          <asp:HyperLink runat="server" NavigateUrl='<%# Eval("ProductDetailUrl") %>' Visible='<%# Eval("HasDefaultImageFlag").ToString() == "True" %>'><asp:Image runat="server" ImageUrl='<%# Eval("DefaultImageSrc") %>' AlternateText='<%# Eval("DefaultImageAltText") %>' Width='<%# (Unit)Eval("DefaultImageWidth") %>' /></asp:HyperLink>
          <asp:HyperLink runat="server" NavigateUrl='<%# Eval("Url") %>' Text='<%# Eval("LocalizedName") %>' />
          <div class="Summary"><%# Eval("Summary") %></div>
          <asp:PlaceHolder runat="server" Visible='<%# Eval("ShowStarRating").ToString() == "True" %>'><span class="Rating"><%# Eval("StarRating") %> / 5</span></asp:PlaceHolder>
        </ItemTemplate>
      </asp:TemplateField>
      <asp:TemplateField HeaderText="Price">
        <ItemTemplate>
          <asp:PlaceHolder runat="server" Visible='<%# Eval("ShowCombinedPromotionPrice").ToString() == "True" %>'><%# Eval("PromotionPriceText") %> <span class="SalePrice"><%# Eval("CombinedPromotionPrice") %></span> <%# Eval("FromPriceText") %></asp:PlaceHolder>
          <span class='<%# Eval("IsPromotionPrice").ToString() == "True" ? "OldPrice" : "Price" %>'><%# Eval("CombinedPrice") %></span> <%# Eval("ScheduleText") %>
          <asp:PlaceHolder runat="server" Visible='<%# Eval("ShowCombinedMSRP").ToString() == "True" %>'><span class="MSRP"><%# Eval("CombinedMSRP") %></span> <%# Eval("FromCombinedPriceText") %></asp:PlaceHolder>
          <asp:Label runat="server" CssClass="Savings" Visible='<%# Eval("HasSavings").ToString() == "True" %>' Text='<%# Eval("SavingsText") %>' />
        </ItemTemplate>
      </asp:TemplateField>
      <asp:BoundField HeaderText="Wanted" DataField="Quantity" />
      <asp:BoundField HeaderText="Bought" DataField="IsRecurringPayment" />
      <asp:TemplateField HeaderText="Buy">
        <ItemTemplate>
          <asp:PlaceHolder runat="server" Visible='<%# Eval("IsMaxOrderQuantity").ToString() == "True" %>'><span class="MinMax"><%# Eval("MinOrderQuantity") %> - <%# Eval("MaxOrderQuantity") %></span></asp:PlaceHolder>
          <dnnweb:DnnNumericTextBox ID="QuantityTextBox" runat="server" MinValue="1" Text='<%# Eval("QuantityRange") %>' Visible='<%# Eval("HasQuantity").ToString() == "True" && Eval("IsVariantAvailable").ToString() == "True" %>' />
          <asp:LinkButton ID="BuyLinkButton" runat="server" CommandName="Buy" CommandArgument='<%# Eval("ProductVariantID") %>' Text="Add to cart" CausesValidation="false" Visible='<%# Eval("IsVariantAvailable").ToString() == "True" %>' />
          <asp:LinkButton ID="DetailsLinkButton" runat="server" CommandName="Details" CommandArgument='<%# Eval("ProductVariantID") %>' Text="Details" CausesValidation="false" />
          <asp:Label runat="server" CssClass="OutOfStock" Text="Out of stock" Visible='<%# Eval("HasOutOfStockText").ToString() == "True" && Eval("HasInventory").ToString() != "True" %>' />
        </ItemTemplate>
      </asp:TemplateField>
    </Columns>
  </asp:GridView>
</asp:Panel>
