<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.Portals._default.Display.WishList.Standard1.Display" %>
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
      <asp:HyperLinkField HeaderText="Name" SortExpression="Name" DataTextField="Name" DataNavigateUrlFields="URL" />
      <asp:BoundField HeaderText="Registrant" SortExpression="Registrant" DataField="Registrant" />
      <asp:BoundField HeaderText="EventDate" SortExpression="EventDate" DataField="EventDate" />
      <asp:BoundField HeaderText="EventLocation" SortExpression="EventLocation" DataField="EventLocation" />
    </Columns>
  </asp:GridView>
</asp:Panel>
<asp:Panel ID="WishListDetailPanel" runat="server">
  <h2><asp:Label ID="NameLabel" runat="server" /></h2>
  <div><asp:Label ID="PersonalMessageLabel" runat="server" /></div>
  <div>
    <dnn:LabelControl ID="RegistrantLabelControl" runat="server" Text="Registrant" />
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
  <asp:GridView ID="WishListDetailGridView" runat="server" AutoGenerateColumns="false" AllowPaging="true" PageSize="20" DataKeyNames="WishListDetailID"
    OnPageIndexChanging="WishListDetailGridView_PageIndexChanging" OnRowCommand="WishListDetailGridView_RowCommand" EmptyDataText="This wish list is empty.">
    <Columns>
      <asp:TemplateField HeaderText="Product">
        <ItemTemplate>
          <asp:HyperLink runat="server" NavigateUrl='<%# Eval("ImageURL") %>' Visible='<%# Eval("ShowImage").ToString() == "True" %>'><asp:Image runat="server" ImageUrl='<%# Eval("ImageSrc") %>' AlternateText='<%# Eval("ImageAlternateText") %>' Width='<%# (Unit)Eval("ThumbnailWidth") %>' /></asp:HyperLink>
          <asp:HyperLink runat="server" NavigateUrl='<%# Eval("ItemURL") %>' Text='<%# Eval("Name") %>' ToolTip='<%# Eval("AlternateText") %>' />
          <div class="Summary"><%# Eval("ShortDescription") %></div>
          <asp:PlaceHolder runat="server" Visible='<%# Eval("ShowAverageOverallRating").ToString() == "True" %>'><span class="Rating"><%# Eval("AverageOverallRating") %> / 5</span></asp:PlaceHolder>
        </ItemTemplate>
      </asp:TemplateField>
      <asp:TemplateField HeaderText="Price">
        <ItemTemplate>
          <asp:Label runat="server" CssClass="SalesPrice" Visible='<%# Eval("ShowSalesPrice").ToString() == "True" %>' Text='<%# Eval("SalesPriceText") %>' />
          <asp:Label runat="server" CssClass='<%# Eval("ShowSalesPrice").ToString() == "True" ? "OldPrice" : "Price" %>' Text='<%# Eval("PriceText") %>' />
          <%# Eval("RecurringBillingInfoText") %>
          <asp:Label runat="server" CssClass="MSRP" Visible='<%# Eval("ShowMSRP").ToString() == "True" %>' Text='<%# Eval("MSRPText") %>' />
          <asp:Label runat="server" CssClass="Savings" Visible='<%# Eval("ShowSavingsText").ToString() == "True" %>' Text='<%# Eval("SavingsText") %>' />
        </ItemTemplate>
      </asp:TemplateField>
      <asp:BoundField HeaderText="Desired" DataField="DesiredQuantity" />
      <asp:BoundField HeaderText="Ordered" DataField="OrderedQuantity" />
      <asp:TemplateField HeaderText="Quantity">
        <ItemTemplate>
          <asp:PlaceHolder runat="server" Visible='<%# Eval("ShowMinMaxOrderQuantities").ToString() == "True" && Eval("ShowAllowOrder").ToString() == "True" %>'><span class="MinMax"><%# Eval("MinPurchaseQuantityText") %> - <%# Eval("MaxPurchaseQuantityText") %></span></asp:PlaceHolder>
          <dnnweb:DnnNumericTextBox ID="QuantityTextBox" runat="server" MinValue="1" Text='<%# Eval("MinPurchaseQuantity") %>' Visible='<%# Eval("AllowOrder").ToString() == "True" %>' />
          <asp:LinkButton ID="AddToCartLinkButton" runat="server" CommandName="AddToCart" CommandArgument='<%# Eval("ProductVariantID") %>' Text="Add to cart" CausesValidation="false" Visible='<%# Eval("AllowOrder").ToString() == "True" %>' />
          <asp:LinkButton ID="OrderNowLinkButton" runat="server" CommandName="OrderNow" CommandArgument='<%# Eval("ProductVariantID") %>' Text="Order now" CausesValidation="false" Visible='<%# Eval("AllowOrder").ToString() == "True" %>' />
          <asp:Label runat="server" CssClass="OutOfStock" Text="Out of stock" Visible='<%# Eval("ShowInventoryMessage").ToString() == "True" && Eval("AllowOrder").ToString() != "True" %>' />
        </ItemTemplate>
      </asp:TemplateField>
    </Columns>
  </asp:GridView>
</asp:Panel>
