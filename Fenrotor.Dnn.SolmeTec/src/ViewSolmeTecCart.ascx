<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.ViewSolmeTecCart" %>
<asp:PlaceHolder ID="DynamicControlPlaceHolder" runat="server" />
