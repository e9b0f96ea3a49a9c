<%@ Page Language="C#" AutoEventWireup="false" ContentType="text/html; charset=utf-8" Inherits="Fenrotor.Host.DefaultPage" %>
<!DOCTYPE html>
<html>
<head runat="server"><meta charset="utf-8" /><title>Site</title></head>
<body>
  <form id="Form" runat="server">
    <asp:ScriptManager ID="ScriptManager" runat="server" />
    <div id="menu"><asp:Literal ID="Menu" runat="server" /></div>
    <h1><asp:Literal ID="TabName" runat="server" /></h1>
    <asp:PlaceHolder ID="ContentPane" runat="server" />
  </form>
</body>
</html>
