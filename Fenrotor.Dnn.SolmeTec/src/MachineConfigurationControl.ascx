<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.MachineConfigurationControl" %>
<%@ Register TagPrefix="dnn" Namespace="DotNetNuke.UI.UserControls" Assembly="DotNetNuke" %>
<asp:PlaceHolder ID="MessagePlaceHolder" runat="server" />
<dnn:LabelControl ID="MachineProviderLabelControl" runat="server" ControlName="MachineProviderDropDownList" Text="Machine provider" />
<asp:DropDownList ID="MachineProviderDropDownList" runat="server" AutoPostBack="true" OnSelectedIndexChanged="MachineProviderDropDownList_SelectedIndexChanged">
  <asp:ListItem Value="" Text="None" />
  <asp:ListItem Value="OpenAI" Text="OpenAI" />
</asp:DropDownList>
<asp:HyperLink ID="MachineProviderHyperLink" runat="server" Text="Provider settings" />
<asp:LinkButton ID="SaveLinkButton" runat="server" Text="Save" OnClick="SaveLinkButton_Click" />
