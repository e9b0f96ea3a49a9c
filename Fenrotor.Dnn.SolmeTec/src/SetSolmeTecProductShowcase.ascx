<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.SetSolmeTecProductShowcase" %>
<%@ Register TagPrefix="dnn" Namespace="DotNetNuke.UI.UserControls" Assembly="DotNetNuke" %>
<%@ Register TagPrefix="store" TagName="DisplayTemplateDropDownList" Src="DisplayTemplateDropDownList.ascx" %>
<%-- Number values are ProductShowcaseModeType, ProductShowcaseDisplayEffectType and ProductShowcaseScrollDirectionType; the first item of each list (index 0) keeps the store default. --%>
<asp:PlaceHolder ID="MessagePlaceHolder" runat="server" />
<dnn:LabelControl ID="OverrideDisplayTemplateLabelControl" runat="server" ControlName="DisplayTemplateDropDownList" Text="Display template" />
<store:DisplayTemplateDropDownList ID="DisplayTemplateDropDownList" runat="server" />
<dnn:LabelControl ID="ShowcaseModeLabelControl" runat="server" ControlName="ShowcaseModeDropDownList" Text="Showcase mode" />
<asp:DropDownList ID="ShowcaseModeDropDownList" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ShowcaseModeDropDownList_SelectedIndexChanged">
  <asp:ListItem Value="" Text="(Store default)" />
  <asp:ListItem Value="1" Text="Featured products" />
  <asp:ListItem Value="2" Text="Newest products" />
  <asp:ListItem Value="3" Text="Oldest products" />
  <asp:ListItem Value="4" Text="Random products" />
  <asp:ListItem Value="5" Text="Custom product list" />
  <asp:ListItem Value="6" Text="Custom category list" />
</asp:DropDownList>
<asp:Panel ID="CustomProductPanel" runat="server" Visible="false">
  <dnn:LabelControl ID="CustomProductIDListLabelControl" runat="server" ControlName="CustomProductIDListTextBox" Text="Product IDs (separated by |)" />
  <asp:RegularExpressionValidator ID="CustomProductIDListRegularExpressionValidator4" runat="server" ControlToValidate="CustomProductIDListTextBox" ValidationExpression="\d+(\|\d+)*" Display="Dynamic" Text="*" />
  <asp:TextBox ID="CustomProductIDListTextBox" runat="server" />
</asp:Panel>
<asp:Panel ID="CustomCategoryPanel" runat="server" Visible="false">
  <dnn:LabelControl ID="CustomCategoryIDListLabelControl" runat="server" ControlName="CustomCategoryIDListTextBox" Text="Category IDs (separated by |)" />
  <asp:RegularExpressionValidator ID="CustomCategoryIDListRegularExpressionValidator4" runat="server" ControlToValidate="CustomCategoryIDListTextBox" ValidationExpression="\d+(\|\d+)*" Display="Dynamic" Text="*" />
  <asp:TextBox ID="CustomCategoryIDListTextBox" runat="server" />
</asp:Panel>
<dnn:LabelControl ID="MaxItemsLabelControl" runat="server" ControlName="MaxItemsTextBox" Text="Maximum items" />
<asp:RangeValidator ID="MaxItemsRangeValidator" runat="server" ControlToValidate="MaxItemsTextBox" Type="Integer" MinimumValue="1" MaximumValue="1000" Display="Dynamic" Text="*" />
<asp:TextBox ID="MaxItemsTextBox" runat="server" />
<dnn:LabelControl ID="VisibleMaxItemsLabelControl" runat="server" ControlName="VisibleMaxItemsTextBox" Text="Visible items" />
<asp:RangeValidator ID="VisibleMaxItemsRangeValidator" runat="server" ControlToValidate="VisibleMaxItemsTextBox" Type="Integer" MinimumValue="1" MaximumValue="1000" Display="Dynamic" Text="*" />
<asp:TextBox ID="VisibleMaxItemsTextBox" runat="server" />
<dnn:LabelControl ID="DisplayEffectLabelControl" runat="server" ControlName="DisplayEffectDropDownList" Text="Display effect" />
<asp:DropDownList ID="DisplayEffectDropDownList" runat="server">
  <asp:ListItem Value="" Text="(Store default)" />
  <asp:ListItem Value="0" Text="Item by item" />
  <asp:ListItem Value="1" Text="Buttons over" />
  <asp:ListItem Value="2" Text="Buttons" />
  <asp:ListItem Value="3" Text="Slide show" />
  <asp:ListItem Value="4" Text="From code" />
</asp:DropDownList>
<dnn:LabelControl ID="ScrollDirectionLabelControl" runat="server" ControlName="ScrollDirectionDropDownList" Text="Scroll direction" />
<asp:DropDownList ID="ScrollDirectionDropDownList" runat="server">
  <asp:ListItem Value="" Text="(Store default)" />
  <asp:ListItem Value="0" Text="No rotating" />
  <asp:ListItem Value="1" Text="Left" />
  <asp:ListItem Value="2" Text="Right" />
  <asp:ListItem Value="3" Text="Left and right" />
  <asp:ListItem Value="4" Text="Up" />
  <asp:ListItem Value="8" Text="Down" />
  <asp:ListItem Value="12" Text="Up and down" />
  <asp:ListItem Value="16" Text="Random" />
</asp:DropDownList>
<dnn:LabelControl ID="ScrollDurationLabelControl" runat="server" ControlName="ScrollDurationTextBox" Text="Scroll duration (ms)" />
<asp:RangeValidator ID="ScrollDurationRangeValidator" runat="server" ControlToValidate="ScrollDurationTextBox" Type="Integer" MinimumValue="0" MaximumValue="600000" Display="Dynamic" Text="*" />
<asp:TextBox ID="ScrollDurationTextBox" runat="server" />
<dnn:LabelControl ID="FrameDurationLabelControl" runat="server" ControlName="FrameDurationTextBox" Text="Frame duration (ms)" />
<asp:RangeValidator ID="FrameDurationRangeValidator" runat="server" ControlToValidate="FrameDurationTextBox" Type="Integer" MinimumValue="0" MaximumValue="600000" Display="Dynamic" Text="*" />
<asp:TextBox ID="FrameDurationTextBox" runat="server" />
<dnn:LabelControl ID="WrapFramesLabelControl" runat="server" ControlName="WrapFramesDropDownList" Text="Wrap frames" />
<asp:DropDownList ID="WrapFramesDropDownList" runat="server">
  <asp:ListItem Value="" Text="(Store default)" />
  <asp:ListItem Value="1" Text="Yes" />
  <asp:ListItem Value="0" Text="No" />
</asp:DropDownList>
<dnn:LabelControl ID="HeightLabelControl" runat="server" ControlName="HeightTextBox" Text="Height (e.g. 300px)" />
<asp:RegularExpressionValidator ID="HeightRegularExpressionValidator" runat="server" ControlToValidate="HeightTextBox" ValidationExpression="\d+(\.\d+)?(px|%|em|pt)?" Display="Dynamic" Text="*" />
<asp:TextBox ID="HeightTextBox" runat="server" />
<dnn:LabelControl ID="WidthLabelControl" runat="server" ControlName="WidthTextBox" Text="Width (e.g. 100%)" />
<asp:RegularExpressionValidator ID="WidthRegularExpressionValidator" runat="server" ControlToValidate="WidthTextBox" ValidationExpression="\d+(\.\d+)?(px|%|em|pt)?" Display="Dynamic" Text="*" />
<asp:TextBox ID="WidthTextBox" runat="server" />
