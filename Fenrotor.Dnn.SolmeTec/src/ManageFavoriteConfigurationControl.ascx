<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.ManageFavoriteConfigurationControl" %>
<%@ Register TagPrefix="dnn" Namespace="DotNetNuke.UI.UserControls" Assembly="DotNetNuke" %>
<%@ Register TagPrefix="store" TagName="DisplayTemplateDropDownList" Src="DisplayTemplateDropDownList.ascx" %>
<asp:PlaceHolder ID="MessagePlaceHolder" runat="server" />
<dnn:LabelControl ID="ManageFavoriteDisplayTemplateLabelControl" runat="server" ControlName="ManageFavoriteDisplayTemplateDropDownListControl" Text="Display template" />
<store:DisplayTemplateDropDownList ID="ManageFavoriteDisplayTemplateDropDownListControl" runat="server" />
<asp:LinkButton ID="ManageFavoriteDisplayTemplateLinkButton" runat="server" Text="Edit template" OnClick="ManageFavoriteDisplayTemplateLinkButton_Click" />
<asp:LinkButton ID="SaveLinkButton" runat="server" Text="Save" OnClick="SaveLinkButton_Click" />
