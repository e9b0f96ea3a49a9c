<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.DisplayTemplateDropDownListControl" %>
<asp:DropDownList ID="DisplayTemplateDropDownList" runat="server" />
