<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.ViewSolmeTecProductDetail" %>
<asp:PlaceHolder ID="DynamicControlPlaceHolder" runat="server" />
