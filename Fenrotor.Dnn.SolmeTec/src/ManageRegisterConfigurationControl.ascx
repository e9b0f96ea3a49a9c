<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.ManageRegisterConfigurationControl" %>
<%@ Register TagPrefix="dnn" Namespace="DotNetNuke.UI.UserControls" Assembly="DotNetNuke" %>
<%@ Register TagPrefix="store" TagName="DisplayTemplateDropDownList" Src="DisplayTemplateDropDownList.ascx" %>
<asp:PlaceHolder ID="MessagePlaceHolder" runat="server" />
<dnn:LabelControl ID="ManageRegisterDisplayTemplateLabelControl" runat="server" ControlName="ManageRegisterDisplayTemplateDropDownListControl" Text="Display template" />
<store:DisplayTemplateDropDownList ID="ManageRegisterDisplayTemplateDropDownListControl" runat="server" />
<asp:LinkButton ID="ManageRegisterDisplayTemplateLinkButton" runat="server" Text="Edit template" OnClick="ManageRegisterDisplayTemplateLinkButton_Click" />
<asp:LinkButton ID="SaveLinkButton" runat="server" Text="Save" OnClick="SaveLinkButton_Click" />
