<%@ Control Language="C#" AutoEventWireup="false" Inherits="Fenrotor.Host.PortableModule" %>
<asp:TextBox ID="ContentTextBox" runat="server" TextMode="MultiLine" Rows="12" Columns="80" />
<asp:LinkButton ID="ImportLinkButton" runat="server" Text="Import" Visible="false" />
