<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.Portals._default.Display.WishList.Standard3.Display" %>
<%@ Register TagPrefix="dnn" Namespace="DotNetNuke.UI.UserControls" Assembly="DotNetNuke" %>
<%@ Register TagPrefix="dnnweb" Namespace="DotNetNuke.Web.UI.WebControls" Assembly="DotNetNuke" %>
<script runat="server">
  // The search (SearchLinkButton_Click) starts on the first page through SetPageIndex, which needs a handler.
  protected void WishListGridView_PageIndexChanging(object sender, GridViewPageEventArgs e) { WishListGridView.PageIndex = e.NewPageIndex; }
</script>
<asp:Panel ID="SearchPanel" runat="server" DefaultButton="SearchLinkButton">
  <table>
    <tr>
      <td><dnn:LabelControl ID="TypeLabelControl" runat="server" ControlName="TypeRadioButtonList" Text="Type" /></td>
      <td><asp:RadioButtonList ID="TypeRadioButtonList" runat="server" RepeatDirection="Horizontal"><asp:ListItem Value="1" Text="WishList" Selected="True" /></asp:RadioButtonList></td>
    </tr>
    <tr>
      <td><dnn:LabelControl ID="SearchLabelControl" runat="server" ControlName="SearchTextBox" Text="Search" /></td>
      <td>
        <asp:TextBox ID="SearchTextBox" runat="server" />
        <asp:RequiredFieldValidator ID="SearchRequiredFieldValidator" runat="server" ControlToValidate="SearchTextBox" Display="Dynamic" ErrorMessage="*" />
        <asp:LinkButton ID="SearchLinkButton" runat="server" Text="Search" OnClick="SearchLinkButton_Click" />
      </td>
    </tr>
  </table>
  <asp:GridView ID="WishListGridView" runat="server" AutoGenerateColumns="false" AllowSorting="true" OnSorting="WishListGridView_Sorting" OnPageIndexChanging="WishListGridView_PageIndexChanging" EmptyDataText="No wish lists found.">
    <Columns>
      <asp:HyperLinkField HeaderText="Name" SortExpression="WishListName" DataTextField="WishListName" DataNavigateUrlFields="WishListUrl" />
      <asp:BoundField HeaderText="Registrant" SortExpression="RegistrantName" DataField="RegistrantName" />
      <asp:BoundField HeaderText="EventDate" SortExpression="EventDate" DataField="EventDate" />
      <asp:BoundField HeaderText="EventLocation" SortExpression="EventLocation" DataField="EventLocation" />
    </Columns>
  </asp:GridView>
</asp:Panel>
<asp:Panel ID="WishListDetailPanel" runat="server">
  <h2><asp:Label ID="NameLabel" runat="server" /></h2>
  <table>
    <tr><td><dnn:LabelControl ID="RegistrantLabelControl" runat="server" Text="Registrant" /></td><td><asp:Label ID="RegistrantLabel" runat="server" /></td></tr>
    <tr><td><dnn:LabelControl ID="EventDateLabelControl" runat="server" Text="Event date" /></td><td><asp:Label ID="EventDateLabel" runat="server" /></td></tr>
    <tr><td><dnn:LabelControl ID="EventLocationLabelControl" runat="server" Text="Event location" /></td><td><asp:Label ID="EventLocationLabel" runat="server" /></td></tr>
  </table>
  <p><asp:Label ID="PersonalMessageLabel" runat="server" /></p>
  <asp:GridView ID="WishListDetailGridView" runat="server" AutoGenerateColumns="false" AllowPaging="true" PageSize="20" DataKeyNames="WishListDetailID"
    OnPageIndexChanging="WishListDetailGridView_PageIndexChanging" OnRowCommand="WishListDetailGridView_RowCommand" EmptyDataText="This wish list is empty.">
    <Columns>
      <asp:TemplateField HeaderText="Product">
        <ItemTemplate>
          <asp:HyperLink runat="server" NavigateUrl='<%# Eval("ProductUrl") %>' Visible='<%# Eval("ShowProductImageThumbnail").ToString() == "True" %>'><asp:Image runat="server" ImageUrl='<%# Eval("ProductImageThumbnailUrl") %>' AlternateText='<%# Eval("ProductImageThumbnailAlternateText") %>' Width='<%# (Unit)Eval("ProductImageThumbnailWidth") %>' /></asp:HyperLink>
          <asp:HyperLink runat="server" NavigateUrl='<%# Eval("ProductUrl") %>' Text='<%# Eval("ProductName") %>' />
          <asp:PlaceHolder runat="server" Visible='<%# Eval("ShowProductSummary").ToString() == "True" %>'><div class="Summary"><%# Eval("ProductSummary") %></div></asp:PlaceHolder>
          <asp:PlaceHolder runat="server" Visible='<%# (bool)Eval("ShowProductOverallRating") %>'><span class="Rating"><%# Eval("ProductOverallRating") %> / 5</span></asp:PlaceHolder>
        </ItemTemplate>
      </asp:TemplateField>
      <asp:TemplateField HeaderText="Price">
        <ItemTemplate>
          <asp:PlaceHolder runat="server" Visible='<%# (bool)Eval("ShowPriceWithheldText") %>'><span class="SalePrice"><%# Eval("WithheldPriceText") %></span></asp:PlaceHolder>
          <asp:Label runat="server" CssClass="Price" Visible='<%# (bool)Eval("ShowPriceText") %>' Text='<%# Eval("PriceText") %>' />
          <asp:Label runat="server" Visible='<%# (bool)Eval("ShowPriceRecurring") %>' Text='<%# Eval("RecurringInterval") %>' />
          <asp:Label runat="server" CssClass="MSRP" Visible='<%# (bool)Eval("ShowPriceMSRP") %>' Text='<%# Eval("MSRPText") %>' />
          <asp:Label runat="server" CssClass="Savings" Visible='<%# Eval("ShowPriceSavingsText").ToString() == "True" && (bool)Eval("ShowPercentSavings") %>' Text='<%# Eval("SavingsText") %>' />
        </ItemTemplate>
      </asp:TemplateField>
      <asp:BoundField HeaderText="Wishes" DataField="NumberOfWishes" />
      <asp:BoundField HeaderText="Ordered" DataField="NumberOfOrderedWishes" />
      <asp:TemplateField HeaderText="Order">
        <ItemTemplate>
          <dnnweb:DnnNumericTextBox ID="Quantity" runat="server" MinValue="1" Text='<%# Eval("DefaultQuantity") %>' Visible='<%# (bool)Eval("ShowQuantity") && Eval("AllowQuantitySelection").ToString() == "True" %>' />
          <asp:LinkButton ID="AddToCartLinkButton" runat="server" CommandName="AddToCart" CommandArgument='<%# Eval("ProductVariantID") %>' Text="Add to cart" CausesValidation="false" Visible='<%# (bool)Eval("ShowAddToCart") && Eval("AllowAddToCart").ToString() == "True" %>' />
          <asp:LinkButton ID="BuyNowLinkButton" runat="server" CommandName="BuyNow" CommandArgument='<%# Eval("ProductVariantID") %>' Text="Buy now" CausesValidation="false" Visible='<%# (bool)Eval("ShowBuyNow") && Eval("AllowBuyNow").ToString() == "True" %>' />
        </ItemTemplate>
      </asp:TemplateField>
    </Columns>
  </asp:GridView>
</asp:Panel>
