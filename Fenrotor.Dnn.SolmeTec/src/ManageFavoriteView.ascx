<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.ManageFavoriteView" %>
<asp:PlaceHolder ID="DynamicControlPlaceHolder" runat="server" />
