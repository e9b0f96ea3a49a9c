<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.ViewSolmeTecManageRight" %>
<asp:GridView ID="RightGridView" runat="server" />
