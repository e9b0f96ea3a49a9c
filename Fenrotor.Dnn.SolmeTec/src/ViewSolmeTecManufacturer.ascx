<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.ViewSolmeTecManufacturer" %>
<asp:PlaceHolder ID="DynamicControlPlaceHolder" runat="server" />
