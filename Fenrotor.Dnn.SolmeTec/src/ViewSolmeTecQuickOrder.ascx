<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.ViewSolmeTecQuickOrder" %>
<asp:PlaceHolder ID="DynamicControlPlaceHolder" runat="server" />
