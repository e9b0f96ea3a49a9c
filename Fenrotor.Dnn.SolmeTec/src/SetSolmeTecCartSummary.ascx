<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.SetSolmeTecCartSummary" %>
<%@ Register TagPrefix="dnn" Namespace="DotNetNuke.UI.UserControls" Assembly="DotNetNuke" %>
<%@ Register TagPrefix="store" TagName="DisplayTemplateDropDownList" Src="DisplayTemplateDropDownList.ascx" %>
<asp:PlaceHolder ID="MessagePlaceHolder" runat="server" />
<dnn:LabelControl ID="OverrideDisplayTemplateLabelControl" runat="server" ControlName="DisplayTemplateDropDownList" Text="Display template" />
<store:DisplayTemplateDropDownList ID="DisplayTemplateDropDownList" runat="server" />
