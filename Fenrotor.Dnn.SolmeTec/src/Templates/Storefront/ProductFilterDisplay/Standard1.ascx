<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductFilter.Standard1.Display" %>
<%@ Register TagPrefix="dnnweb" Namespace="DotNetNuke.Web.UI.WebControls" Assembly="DotNetNuke" %>
<dnnweb:DnnRadButton ID="ResetProductFilterDnnRadButton" runat="server" Text="Reset" />
<asp:ListView ID="FilterListView" runat="server">
  <LayoutTemplate><div class="rvx-pf-s1"><asp:PlaceHolder ID="itemPlaceholder" runat="server" /></div></LayoutTemplate>
  <ItemTemplate>
    <div class="rvx-pf-s1-item" data-definition="<%# Eval("ProductAttributeDefinitionID") %>">
      <span title="<%# Eval("HelpText") %>"><%# Eval("Label") %></span>
      <%# Eval("AttributesCount") %>
    </div>
  </ItemTemplate>
</asp:ListView>
<dnnweb:DnnSlider ID="HiddenDnnSlider" runat="server" Visible="false" />
