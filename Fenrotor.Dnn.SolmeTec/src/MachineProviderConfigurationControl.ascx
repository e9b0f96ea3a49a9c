<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.MachineProviderConfigurationControl" %>
<%@ Register TagPrefix="dnn" Namespace="DotNetNuke.UI.UserControls" Assembly="DotNetNuke" %>
<%@ Register TagPrefix="fenrotor" TagName="BackControl" Src="~/controls/BackControl.ascx" %>
<asp:PlaceHolder ID="MessagePlaceHolder" runat="server" />
<fenrotor:BackControl ID="QuickBackControl" runat="server" />
<asp:Panel ID="DetailsViewPanel" runat="server">
  <asp:MultiView ID="DetailsMultiView" runat="server">
    <asp:View ID="OpenAIView" runat="server">
      <dnn:LabelControl ID="MachineProvidersOpenAIAPIKeyLabelControl" runat="server" ControlName="MachineProvidersOpenAIAPIKeyTextBox" Text="OpenAI API key" />
      <asp:TextBox ID="MachineProvidersOpenAIAPIKeyTextBox" runat="server" />
    </asp:View>
  </asp:MultiView>
</asp:Panel>
<fenrotor:BackControl ID="BackControl" runat="server" />
<asp:LinkButton ID="SaveLinkButton" runat="server" Text="Save" OnClick="SaveLinkButton_Click" />
<asp:LinkButton ID="SaveAndBackLinkButton" runat="server" Text="Save and back" CommandArgument="Redirect" OnClick="SaveLinkButton_Click" />
