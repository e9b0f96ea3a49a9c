<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.ViewSolmeTecWishList" %>
<asp:PlaceHolder ID="DynamicControlPlaceHolder" runat="server" />
