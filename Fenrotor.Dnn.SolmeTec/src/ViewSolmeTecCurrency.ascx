<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.ViewSolmeTecCurrency" %>
<asp:PlaceHolder ID="DynamicControlPlaceHolder" runat="server" />
