<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.SetSolmeTecProductDetail" %>
<%@ Register TagPrefix="dnn" Namespace="DotNetNuke.UI.UserControls" Assembly="DotNetNuke" %>
<%@ Register TagPrefix="store" TagName="DisplayTemplateDropDownList" Src="DisplayTemplateDropDownList.ascx" %>
<asp:PlaceHolder ID="MessagePlaceHolder" runat="server" />
<dnn:LabelControl ID="OverrideDisplayTemplateLabelControl" runat="server" ControlName="DisplayTemplateDropDownList" Text="Display template" />
<store:DisplayTemplateDropDownList ID="DisplayTemplateDropDownList" runat="server" />
<dnn:LabelControl ID="DefaultControlLabelControl" runat="server" ControlName="DefaultControlCheckBox" Text="Default control" />
<asp:CheckBox ID="DefaultControlCheckBox" runat="server" />
