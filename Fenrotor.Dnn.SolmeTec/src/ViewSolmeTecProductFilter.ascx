<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.ViewSolmeTecProductFilter" %>
<asp:PlaceHolder ID="DynamicControlPlaceHolder" runat="server" />
