<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.ManageOrderConfigurationControl" %>
<%@ Register TagPrefix="dnn" Namespace="DotNetNuke.UI.UserControls" Assembly="DotNetNuke" %>
<%@ Register TagPrefix="store" TagName="DisplayTemplateDropDownList" Src="DisplayTemplateDropDownList.ascx" %>
<asp:PlaceHolder ID="MessagePlaceHolder" runat="server" />
<dnn:LabelControl ID="ManageOrderDisplayTemplateLabelControl" runat="server" ControlName="ManageOrderDisplayTemplateDropDownListControl" Text="Display template" />
<store:DisplayTemplateDropDownList ID="ManageOrderDisplayTemplateDropDownListControl" runat="server" />
<asp:LinkButton ID="ManageOrderDisplayTemplateLinkButton" runat="server" Text="Edit template" OnClick="ManageOrderDisplayTemplateLinkButton_Click" />
<asp:LinkButton ID="SaveLinkButton" runat="server" Text="Save" OnClick="SaveLinkButton_Click" />
