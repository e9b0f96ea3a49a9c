<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.UserPaymentDropDownListControl" %>
<asp:DropDownList ID="UserPaymentDropDownList" runat="server" />
