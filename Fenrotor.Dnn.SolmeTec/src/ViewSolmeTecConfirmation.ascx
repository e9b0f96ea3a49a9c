<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.ViewSolmeTecConfirmation" %>
<asp:PlaceHolder ID="DynamicControlPlaceHolder" runat="server" />
