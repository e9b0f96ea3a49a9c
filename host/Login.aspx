<%@ Page Language="C#" AutoEventWireup="false" Inherits="Fenrotor.Host.LoginPage" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Sign in</title></head>
<body>
  <form id="Form" runat="server">
    <asp:Label ID="Message" runat="server" />
    <p><asp:Label AssociatedControlID="Username" Text="User name" runat="server" /> <asp:TextBox ID="Username" runat="server" /></p>
    <p><asp:Label AssociatedControlID="Password" Text="Password" runat="server" /> <asp:TextBox ID="Password" TextMode="Password" runat="server" /></p>
    <asp:Button ID="SignIn" Text="Sign in" runat="server" />
  </form>
</body>
</html>
