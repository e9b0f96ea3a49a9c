<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Web.UI.WebUserControls.Dnn.BreadcrumbControl" %>
<asp:Repeater ID="BreadcrumbRepeater" runat="server">
  <ItemTemplate><asp:HyperLink runat="server" NavigateUrl='<%# Eval("Value") %>' Text='<%# Eval("Text") %>' Enabled='<%# !string.IsNullOrEmpty((string)Eval("Value")) %>' /></ItemTemplate>
  <SeparatorTemplate> &gt; </SeparatorTemplate>
</asp:Repeater>
