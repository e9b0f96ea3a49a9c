<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductComparison.Standard1.Display" %>
<%@ Register TagPrefix="dnnweb" Namespace="DotNetNuke.Web.UI.WebControls" Assembly="DotNetNuke" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<script type="text/javascript">
  var RemoveProductComparison = function (productVariantID) {
    var request = new XMLHttpRequest();
    request.open('POST', window.location.href, false);
    request.setRequestHeader('Content-Type', 'application/x-www-form-urlencoded');
    request.send('__DNNCAPISCI=<%= ClientID %>&__DNNCAPISCM=RemoveProductComparison&__DNNCAPISCP=' + productVariantID);
    window.location.reload();
  };
</script>
<asp:Label ID="MissingProductComparisonLabel" runat="server" Text="There are no products to compare." Visible="false" />
<dnnweb:DnnGrid ID="ProductComparisonDnnGrid" runat="server" AutoGenerateColumns="false" OnItemDataBound="ProductComparisonDnnGrid_ItemDataBound">
  <MasterTableView>
    <Columns>
      <telerik:GridTemplateColumn UniqueName="Attribute">
        <ItemTemplate><span title='<%# Eval("_Help") %>'><%# Eval("_Label") %></span></ItemTemplate>
      </telerik:GridTemplateColumn>
      <telerik:GridTemplateColumn UniqueName="Product1">
        <HeaderTemplate><asp:ImageButton ID="ProductComparison_RemoveProductComparison1" runat="server" AlternateText="Remove" ImageUrl="~/images/delete.gif" /> <asp:HyperLink ID="ProductComparison_ViewProduct1" runat="server" Text="View" /></HeaderTemplate>
        <ItemTemplate><asp:Literal ID="_Product1" runat="server" Text='<%# Eval("_Product1_URL") %>' /></ItemTemplate>
      </telerik:GridTemplateColumn>
      <telerik:GridTemplateColumn UniqueName="Product2">
        <HeaderTemplate><asp:ImageButton ID="ProductComparison_RemoveProductComparison2" runat="server" AlternateText="Remove" ImageUrl="~/images/delete.gif" /> <asp:HyperLink ID="ProductComparison_ViewProduct2" runat="server" Text="View" /></HeaderTemplate>
        <ItemTemplate><asp:Literal ID="_Product2" runat="server" Text='<%# Eval("_Product2_URL") %>' /></ItemTemplate>
      </telerik:GridTemplateColumn>
      <telerik:GridTemplateColumn UniqueName="Product3">
        <HeaderTemplate><asp:ImageButton ID="ProductComparison_RemoveProductComparison3" runat="server" AlternateText="Remove" ImageUrl="~/images/delete.gif" /> <asp:HyperLink ID="ProductComparison_ViewProduct3" runat="server" Text="View" /></HeaderTemplate>
        <ItemTemplate><asp:Literal ID="_Product3" runat="server" Text='<%# Eval("_Product3_URL") %>' /></ItemTemplate>
      </telerik:GridTemplateColumn>
      <telerik:GridTemplateColumn UniqueName="Product4">
        <HeaderTemplate><asp:ImageButton ID="ProductComparison_RemoveProductComparison4" runat="server" AlternateText="Remove" ImageUrl="~/images/delete.gif" /> <asp:HyperLink ID="ProductComparison_ViewProduct4" runat="server" Text="View" /></HeaderTemplate>
        <ItemTemplate><asp:Literal ID="_Product4" runat="server" Text='<%# Eval("_Product4_URL") %>' /></ItemTemplate>
      </telerik:GridTemplateColumn>
      <telerik:GridTemplateColumn UniqueName="Product5">
        <HeaderTemplate><asp:ImageButton ID="ProductComparison_RemoveProductComparison5" runat="server" AlternateText="Remove" ImageUrl="~/images/delete.gif" /> <asp:HyperLink ID="ProductComparison_ViewProduct5" runat="server" Text="View" /></HeaderTemplate>
        <ItemTemplate><asp:Literal ID="_Product5" runat="server" Text='<%# Eval("_Product5_URL") %>' /></ItemTemplate>
      </telerik:GridTemplateColumn>
      <telerik:GridTemplateColumn UniqueName="Product6">
        <HeaderTemplate><asp:ImageButton ID="ProductComparison_RemoveProductComparison6" runat="server" AlternateText="Remove" ImageUrl="~/images/delete.gif" /> <asp:HyperLink ID="ProductComparison_ViewProduct6" runat="server" Text="View" /></HeaderTemplate>
        <ItemTemplate><asp:Literal ID="_Product6" runat="server" Text='<%# Eval("_Product6_URL") %>' /></ItemTemplate>
      </telerik:GridTemplateColumn>
      <telerik:GridTemplateColumn UniqueName="Product7">
        <HeaderTemplate><asp:ImageButton ID="ProductComparison_RemoveProductComparison7" runat="server" AlternateText="Remove" ImageUrl="~/images/delete.gif" /> <asp:HyperLink ID="ProductComparison_ViewProduct7" runat="server" Text="View" /></HeaderTemplate>
        <ItemTemplate><asp:Literal ID="_Product7" runat="server" Text='<%# Eval("_Product7_URL") %>' /></ItemTemplate>
      </telerik:GridTemplateColumn>
      <telerik:GridTemplateColumn UniqueName="Product8">
        <HeaderTemplate><asp:ImageButton ID="ProductComparison_RemoveProductComparison8" runat="server" AlternateText="Remove" ImageUrl="~/images/delete.gif" /> <asp:HyperLink ID="ProductComparison_ViewProduct8" runat="server" Text="View" /></HeaderTemplate>
        <ItemTemplate><asp:Literal ID="_Product8" runat="server" Text='<%# Eval("_Product8_URL") %>' /></ItemTemplate>
      </telerik:GridTemplateColumn>
    </Columns>
  </MasterTableView>
</dnnweb:DnnGrid>
