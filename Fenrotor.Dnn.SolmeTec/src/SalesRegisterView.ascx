<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.SalesRegisterView" %>
<asp:UpdatePanel ID="ContentUpdatePanel" runat="server"><ContentTemplate>
  <asp:PlaceHolder ID="ContentPlaceHolder" runat="server" />
</ContentTemplate></asp:UpdatePanel>
