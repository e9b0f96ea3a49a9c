<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.SetSolmeTec" %>
<%@ Register TagPrefix="dnn" Namespace="DotNetNuke.UI.UserControls" Assembly="DotNetNuke" %>
<asp:PlaceHolder ID="MessagePlaceHolder" runat="server" />
<dnn:LabelControl ID="OperationModeLabelControl" runat="server" ControlName="OperationModeRadioButtonList" Text="Operation mode" />
<asp:RadioButtonList ID="OperationModeRadioButtonList" runat="server">
  <asp:ListItem Value="0" Text="Dynamic" />
  <asp:ListItem Value="1" Text="Online" />
</asp:RadioButtonList>
