<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.ZenvaRel.ImpersonatorSettings" %>
<%@ Register TagPrefix="dnn" Namespace="DotNetNuke.UI.UserControls" Assembly="DotNetNuke" %>
<%@ Register TagPrefix="fenrotor" TagName="LicenseSetControl" Src="~/controls/LicenseSetControl.ascx" %>
<asp:PlaceHolder ID="MessagePlaceHolder" runat="server" />
<asp:Panel ID="SettingsPanel" runat="server">
  <dnn:LabelControl ID="RedirectUrlLabelControl" runat="server" ControlName="RedirectUrlUrlControl" Text="Redirect page" />
  <dnn:UrlControl ID="RedirectUrlUrlControl" runat="server" />
  <dnn:LabelControl ID="PersistLoginLabelControl" runat="server" ControlName="PersistLoginCheckBox" Text="Persist login" />
  <asp:CheckBox ID="PersistLoginCheckBox" runat="server" />
  <dnn:LabelControl ID="RestoreUrlLabelControl" runat="server" ControlName="RestoreUrlUrlControl" Text="Restore page" />
  <dnn:UrlControl ID="RestoreUrlUrlControl" runat="server" />
</asp:Panel>
<fenrotor:LicenseSetControl ID="LicenseSetControl" runat="server" />
