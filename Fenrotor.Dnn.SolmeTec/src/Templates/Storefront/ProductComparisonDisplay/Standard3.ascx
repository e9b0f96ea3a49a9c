<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductComparison.Standard3.Display" %>
<%@ Register TagPrefix="dnnweb" Namespace="DotNetNuke.Web.UI.WebControls" Assembly="DotNetNuke" %>
<%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<script type="text/javascript">
  var Display = Display || {}; Display.RemoveProductComparison = function (productVariantID) {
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
        <ItemTemplate><span title='<%# Eval("ProductAttributeDefinitionHelpText") %>'><%# Eval("ProductAttributeDefinitionName") %></span></ItemTemplate>
      </telerik:GridTemplateColumn>
      <telerik:GridTemplateColumn UniqueName="ColumnValue1">
        <HeaderTemplate><asp:LinkButton ID="MoveRightLinkButton1" runat="server" Text="Remove" /></HeaderTemplate>
        <ItemTemplate><asp:Literal ID="Value1" runat="server" Text='<%# Eval("ColumnValue1") %>' /></ItemTemplate>
      </telerik:GridTemplateColumn>
      <telerik:GridTemplateColumn UniqueName="ColumnValue2">
        <HeaderTemplate><asp:LinkButton ID="MoveRightLinkButton2" runat="server" Text="Remove" /></HeaderTemplate>
        <ItemTemplate><asp:Literal ID="Value2" runat="server" Text='<%# Eval("ColumnValue2") %>' /></ItemTemplate>
      </telerik:GridTemplateColumn>
      <telerik:GridTemplateColumn UniqueName="ColumnValue3">
        <HeaderTemplate><asp:LinkButton ID="MoveRightLinkButton3" runat="server" Text="Remove" /></HeaderTemplate>
        <ItemTemplate><asp:Literal ID="Value3" runat="server" Text='<%# Eval("ColumnValue3") %>' /></ItemTemplate>
      </telerik:GridTemplateColumn>
      <telerik:GridTemplateColumn UniqueName="ColumnValue4">
        <HeaderTemplate><asp:LinkButton ID="MoveRightLinkButton4" runat="server" Text="Remove" /></HeaderTemplate>
        <ItemTemplate><asp:Literal ID="Value4" runat="server" Text='<%# Eval("ColumnValue4") %>' /></ItemTemplate>
      </telerik:GridTemplateColumn>
      <telerik:GridTemplateColumn UniqueName="ColumnValue5">
        <HeaderTemplate><asp:LinkButton ID="MoveRightLinkButton5" runat="server" Text="Remove" /></HeaderTemplate>
        <ItemTemplate><asp:Literal ID="Value5" runat="server" Text='<%# Eval("ColumnValue5") %>' /></ItemTemplate>
      </telerik:GridTemplateColumn>
      <telerik:GridTemplateColumn UniqueName="ColumnValue6">
        <HeaderTemplate><asp:LinkButton ID="MoveRightLinkButton6" runat="server" Text="Remove" /></HeaderTemplate>
        <ItemTemplate><asp:Literal ID="Value6" runat="server" Text='<%# Eval("ColumnValue6") %>' /></ItemTemplate>
      </telerik:GridTemplateColumn>
      <telerik:GridTemplateColumn UniqueName="ColumnValue7">
        <HeaderTemplate><asp:LinkButton ID="MoveRightLinkButton7" runat="server" Text="Remove" /></HeaderTemplate>
        <ItemTemplate><asp:Literal ID="Value7" runat="server" Text='<%# Eval("ColumnValue7") %>' /></ItemTemplate>
      </telerik:GridTemplateColumn>
      <telerik:GridTemplateColumn UniqueName="ColumnValue8">
        <HeaderTemplate><asp:LinkButton ID="MoveRightLinkButton8" runat="server" Text="Remove" /></HeaderTemplate>
        <ItemTemplate><asp:Literal ID="Value8" runat="server" Text='<%# Eval("ColumnValue8") %>' /></ItemTemplate>
      </telerik:GridTemplateColumn>
    </Columns>
  </MasterTableView>
</dnnweb:DnnGrid>
