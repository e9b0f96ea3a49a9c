<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.ManageFundView" %>
<asp:PlaceHolder ID="DynamicControlPlaceHolder" runat="server" />
