<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.ManageFundConfigurationControl" %>
<%@ Register TagPrefix="dnn" Namespace="DotNetNuke.UI.UserControls" Assembly="DotNetNuke" %>
<%@ Register TagPrefix="store" TagName="DisplayTemplateDropDownList" Src="DisplayTemplateDropDownList.ascx" %>
<asp:PlaceHolder ID="MessagePlaceHolder" runat="server" />
<dnn:LabelControl ID="ManageFundDisplayTemplateLabelControl" runat="server" ControlName="ManageFundDisplayTemplateDropDownListControl" Text="Display template" />
<store:DisplayTemplateDropDownList ID="ManageFundDisplayTemplateDropDownListControl" runat="server" />
<asp:LinkButton ID="ManageFundDisplayTemplateLinkButton" runat="server" Text="Edit template" OnClick="ManageFundDisplayTemplateLinkButton_Click" />
<asp:LinkButton ID="SaveLinkButton" runat="server" Text="Save" OnClick="SaveLinkButton_Click" />
