<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.Portals._default.Display.ProductSearch.Standard1.Display" %>
<%@ Register TagPrefix="dnnweb" Namespace="DotNetNuke.Web.UI.WebControls" Assembly="DotNetNuke" %>
<asp:Panel ID="SearchFormPanel" runat="server" CssClass="ProductSearch" DefaultButton="SearchDnnRadButton">
  <asp:TextBox ID="QueryTextBox" runat="server" />
  <dnnweb:DnnRadButton ID="SearchDnnRadButton" runat="server" Text="Search" CausesValidation="false" OnClick="SearchDnnRadButton_Click" />
</asp:Panel>
