<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductComparison.Standard2.Display" %>
<%@ Register TagPrefix="dnnweb" Namespace="DotNetNuke.Web.UI.WebControls" Assembly="DotNetNuke" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<script type="text/javascript">
  var productComparisonDisplay = { instance: {} }; productComparisonDisplay.instance.RemoveProductComparison = function (productVariantID) {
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
        <ItemTemplate><span title='<%# Eval("AttributeHelpText") %>'><%# Eval("AttributeName") %></span></ItemTemplate>
      </telerik:GridTemplateColumn>
      <telerik:GridTemplateColumn UniqueName="Column1">
        <HeaderTemplate><dnnweb:DnnRadButton ID="RemoveProductButton" runat="server" Text="Remove" /></HeaderTemplate>
        <ItemTemplate><asp:Literal ID="Column1" runat="server" Text='<%# Eval("Column1") %>' /></ItemTemplate>
      </telerik:GridTemplateColumn>
      <telerik:GridTemplateColumn UniqueName="Column2">
        <HeaderTemplate><dnnweb:DnnRadButton ID="RemoveProductButton2" runat="server" Text="Remove" /></HeaderTemplate>
        <ItemTemplate><asp:Literal ID="Column2" runat="server" Text='<%# Eval("Column2") %>' /></ItemTemplate>
      </telerik:GridTemplateColumn>
      <telerik:GridTemplateColumn UniqueName="Column3">
        <HeaderTemplate><dnnweb:DnnRadButton ID="RemoveProductButton3" runat="server" Text="Remove" /></HeaderTemplate>
        <ItemTemplate><asp:Literal ID="Column3" runat="server" Text='<%# Eval("Column3") %>' /></ItemTemplate>
      </telerik:GridTemplateColumn>
      <telerik:GridTemplateColumn UniqueName="Column4">
        <HeaderTemplate><dnnweb:DnnRadButton ID="RemoveProductButton4" runat="server" Text="Remove" /></HeaderTemplate>
        <ItemTemplate><asp:Literal ID="Column4" runat="server" Text='<%# Eval("Column4") %>' /></ItemTemplate>
      </telerik:GridTemplateColumn>
      <telerik:GridTemplateColumn UniqueName="Column5">
        <HeaderTemplate><dnnweb:DnnRadButton ID="RemoveProductButton5" runat="server" Text="Remove" /></HeaderTemplate>
        <ItemTemplate><asp:Literal ID="Column5" runat="server" Text='<%# Eval("Column5") %>' /></ItemTemplate>
      </telerik:GridTemplateColumn>
      <telerik:GridTemplateColumn UniqueName="Column6">
        <HeaderTemplate><dnnweb:DnnRadButton ID="RemoveProductButton6" runat="server" Text="Remove" /></HeaderTemplate>
        <ItemTemplate><asp:Literal ID="Column6" runat="server" Text='<%# Eval("Column6") %>' /></ItemTemplate>
      </telerik:GridTemplateColumn>
      <telerik:GridTemplateColumn UniqueName="Column7">
        <HeaderTemplate><dnnweb:DnnRadButton ID="RemoveProductButton7" runat="server" Text="Remove" /></HeaderTemplate>
        <ItemTemplate><asp:Literal ID="Column7" runat="server" Text='<%# Eval("Column7") %>' /></ItemTemplate>
      </telerik:GridTemplateColumn>
      <telerik:GridTemplateColumn UniqueName="Column8">
        <HeaderTemplate><dnnweb:DnnRadButton ID="RemoveProductButton8" runat="server" Text="Remove" /></HeaderTemplate>
        <ItemTemplate><asp:Literal ID="Column8" runat="server" Text='<%# Eval("Column8") %>' /></ItemTemplate>
      </telerik:GridTemplateColumn>
    </Columns>
  </MasterTableView>
</dnnweb:DnnGrid>
