<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.ViewSolmeTecDistributor" %>
<asp:PlaceHolder ID="DynamicControlPlaceHolder" runat="server" />
