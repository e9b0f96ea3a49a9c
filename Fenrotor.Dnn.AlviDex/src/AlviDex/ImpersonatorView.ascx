<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.AlviDex.ImpersonatorView" %>
<asp:PlaceHolder ID="MessagePlaceHolder" runat="server" />
<asp:Panel ID="ImpersonatePanel" runat="server">
  <asp:DropDownList ID="SearchTypeDropDownList" runat="server" />
  <asp:TextBox ID="QueryTextBox" runat="server" />
  <asp:RequiredFieldValidator ID="UserRequiredFieldValidator" runat="server" ControlToValidate="QueryTextBox" Display="Dynamic" ErrorMessage="*" />
  <asp:LinkButton ID="ImpersonateLinkButton" runat="server" Text="Impersonate" OnClick="ImpersonateLinkButton_Click" />
</asp:Panel>
