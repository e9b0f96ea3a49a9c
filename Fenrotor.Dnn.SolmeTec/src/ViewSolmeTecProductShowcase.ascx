<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.ViewSolmeTecProductShowcase" %>
<asp:PlaceHolder ID="DynamicControlPlaceHolder" runat="server" />
