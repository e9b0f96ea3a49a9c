<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Web.UI.WebUserControls.Dnn.BackControl" %>
<asp:HyperLink ID="BackHyperLink" runat="server" Text="Back" />
