<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.ViewSolmeTecProductList" %>
<asp:PlaceHolder ID="DynamicControlPlaceHolder" runat="server" />
