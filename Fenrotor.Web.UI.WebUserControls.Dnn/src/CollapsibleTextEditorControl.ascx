<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Web.UI.WebUserControls.Dnn.CollapsibleTextEditorControl" %>
<%@ Register TagPrefix="dnn" Namespace="DotNetNuke.UI.UserControls" Assembly="DotNetNuke" %>
<asp:Image ID="EditImage" runat="server" AlternateText="Edit" ImageUrl="~/images/edit.gif" />
<div id="CollapsiblePanel" runat="server">
  <dnn:TextEditor ID="MainTextEditor" runat="server" />
</div>
