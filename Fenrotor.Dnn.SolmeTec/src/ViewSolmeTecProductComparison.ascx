<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.ViewSolmeTecProductComparison" %>
<asp:PlaceHolder ID="DynamicControlPlaceHolder" runat="server" />
