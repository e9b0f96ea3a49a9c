<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.ViewSolmeTecCategory" %>
<asp:PlaceHolder ID="DynamicControlPlaceHolder" runat="server" />
