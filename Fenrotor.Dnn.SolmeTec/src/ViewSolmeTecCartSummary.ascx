<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.ViewSolmeTecCartSummary" %>
<asp:PlaceHolder ID="DynamicControlPlaceHolder" runat="server" />
