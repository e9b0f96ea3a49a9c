<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.ViewSolmeTecProductSearch" %>
<asp:PlaceHolder ID="DynamicControlPlaceHolder" runat="server" />
