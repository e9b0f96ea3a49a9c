<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.ViewSolmeTecCheckout" %>
<asp:PlaceHolder ID="DynamicControlPlaceHolder" runat="server" />
