<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.DrameLor.BlockSettings" %>
<%@ Register TagPrefix="dnn" Namespace="DotNetNuke.UI.UserControls" Assembly="DotNetNuke" %>
<%@ Register TagPrefix="fenrotor" TagName="LicenseSetControl" Src="~/controls/LicenseSetControl.ascx" %>
<asp:PlaceHolder ID="MessagePlaceHolder" runat="server" />
<asp:Panel ID="SettingsPanel" runat="server">
  <dnn:LabelControl ID="TokenReplaceLabelControl" runat="server" ControlName="TokenReplaceCheckBox" Text="Replace tokens" />
  <asp:CheckBox ID="TokenReplaceCheckBox" runat="server" />
  <dnn:LabelControl ID="VersionMaxLabelControl" runat="server" ControlName="VersionMaxTextBox" Text="Versions kept" />
  <asp:TextBox ID="VersionMaxTextBox" runat="server" Text="10" />
  <asp:RequiredFieldValidator ID="VersionMaxRequiredFieldValidator" runat="server" ControlToValidate="VersionMaxTextBox" Display="Dynamic" ErrorMessage="Required" />
  <asp:RangeValidator ID="VersionMaxRangeValidator" runat="server" ControlToValidate="VersionMaxTextBox" Type="Integer" MinimumValue="0" MaximumValue="1000" Display="Dynamic" ErrorMessage="0 to 1000" />
</asp:Panel>
<fenrotor:LicenseSetControl ID="LicenseSetControl" runat="server" />
