<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductShowcase.Standard3.Display" %>
<%@ Register TagPrefix="dnnweb" Namespace="DotNetNuke.Web.UI.WebControls" Assembly="DotNetNuke" %>
<%-- The buttons run the item's "javascript:window.location=..." script (a labelled statement in the function); ItemDataBound points its quantity lookup at the item's quantity box. --%>
<dnnweb:DnnRotator ID="ProductShowcaseDnnRotator" runat="server" OnItemDataBound="ProductShowcaseDnnRotator_ItemDataBound">
  <ItemTemplate>
    <div class="ProductShowcaseItem">
      <asp:HyperLink runat="server" NavigateUrl='<%# Eval("Image1_NavigateUrl") %>' Visible='<%# "True".Equals(System.Convert.ToString(Eval("Image1_Visible"))) %>'>
        <asp:Image runat="server" ImageUrl='<%# Eval("Image1_Url") %>' AlternateText='<%# Eval("Image1_AlternateText") %>' Width='<%# Eval("Image1_Width") as Unit? ?? Unit.Empty %>' />
      </asp:HyperLink>
      <asp:HyperLink runat="server" CssClass="ProductName" NavigateUrl='<%# Eval("Image1_NavigateUrl") %>' Text='<%# Eval("Title") %>' ToolTip='<%# Eval("Title_CssText") %>' />
      <asp:Label runat="server" CssClass="Rating" Visible='<%# "True".Equals(System.Convert.ToString(Eval("Stars_Visible"))) %>' Text='<%# Eval("Stars", "{0:0} / 5") %>' />
      <asp:Label runat="server" CssClass="PromotionPrice" Visible='<%# "True".Equals(System.Convert.ToString(Eval("Description_Visible"))) %>' Text='<%# Eval("Description") %>' />
      <asp:Label runat="server" CssClass='<%# "True".Equals(System.Convert.ToString(Eval("OldDescription_Visible"))) ? "OldPrice" : "Price" %>' Text='<%# Eval("OldDescription") %>' />
      <asp:Label runat="server" CssClass="Recurring" Text='<%# Eval("NewDescription") %>' />
      <asp:PlaceHolder runat="server" Visible='<%# "True".Equals(System.Convert.ToString(Eval("Quantity_Visible"))) %>'>
        <dnnweb:DnnNumericTextBox ID="ProductShowcaseItem_Quantity" runat="server" ShowSpinButtons="true" Text='<%# Eval("Quantity_Text") %>' Enabled='<%# "True".Equals(System.Convert.ToString(Eval("Quantity_Enabled"))) %>' ToolTip='<%# Eval("MinQuantity") + " - " + Eval("MaxQuantity") %>' />
      </asp:PlaceHolder>
      <asp:Label runat="server" CssClass="SoldOut" Text="Out of stock" Visible='<%# "True".Equals(System.Convert.ToString(Eval("AddToCart_Required_Visible"))) %>' />
      <dnnweb:DnnRadButton ID="ProductShowcaseItem_AddToCart" runat="server" Text="Add to cart" CausesValidation="false" Visible='<%# "True".Equals(System.Convert.ToString(Eval("AddToCart_Visible"))) %>' Enabled='<%# "True".Equals(System.Convert.ToString(Eval("AddToCart_Enabled"))) %>'
        OnClientClicking='<%# "function(s,a){a.set_cancel(true);" + Eval("AddToCart_LinkUrl") + ";}" %>' />
      <dnnweb:DnnRadButton ID="ProductShowcaseItem_Button1" runat="server" Text="View product" CausesValidation="false" Visible='<%# "True".Equals(System.Convert.ToString(Eval("Button1_Visible"))) %>'
        OnClientClicking='<%# "function(s,a){a.set_cancel(true);" + Eval("Button1_NavigateUrl") + ";}" %>' />
    </div>
  </ItemTemplate>
</dnnweb:DnnRotator>
