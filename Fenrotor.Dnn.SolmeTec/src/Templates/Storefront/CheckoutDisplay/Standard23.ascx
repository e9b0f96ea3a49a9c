<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard23.Display" %>
<asp:UpdatePanel ID="UpdatePanel1" runat="server">
  <ContentTemplate>
    <asp:PlaceHolder ID="MessagePlaceHolder" runat="server" />
    <asp:RadioButtonList ID="SalesOrderMethodsRadioButtonList" runat="server" />
    <asp:TextBox ID="PurchaseOrderNumberTextBox" runat="server" />
    <asp:RadioButtonList ID="PaymentMethodRadioButtonList" runat="server" />
    <asp:RadioButtonList ID="PaymentProfileRadioButtonList" runat="server" />
    <asp:TextBox ID="CreditCardNumberTextBox" runat="server" autocomplete="off" />
    <asp:TextBox ID="CreditCardVerificationNumberTextBox" runat="server" autocomplete="off" />
    <asp:DropDownList ID="ExpirationMonthDropDownList" runat="server" />
    <asp:DropDownList ID="ExpirationYearDropDownList" runat="server" />
    <asp:Button ID="PlaceOrderButton" runat="server" Text="Place Order" OnClick="PlaceOrderButton_Click" />
  </ContentTemplate>
</asp:UpdatePanel>
