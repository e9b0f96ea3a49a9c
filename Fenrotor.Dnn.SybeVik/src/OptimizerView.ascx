<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SybeVik.OptimizerView" %>
<%@ Register TagPrefix="dnn" Namespace="DotNetNuke.UI.UserControls" Assembly="DotNetNuke" %>
<div>
  <dnn:LabelControl ID="ViewStateActiveLabelControl" runat="server" ControlName="ViewStateActiveCheckBox" Text="View state optimization active" />
  <asp:CheckBox ID="ViewStateActiveCheckBox" runat="server" />
</div>
<div>
  <dnn:LabelControl ID="ViewStateStorageTypeLabelControl" runat="server" ControlName="ViewStateStorageTypeDropDownList" Text="Storage" />
  <asp:DropDownList ID="ViewStateStorageTypeDropDownList" runat="server">
    <asp:ListItem Value="1" Text="Page" />
    <asp:ListItem Value="2" Text="Memory" />
    <asp:ListItem Value="3" Text="File" />
    <asp:ListItem Value="4" Text="Database" />
  </asp:DropDownList>
</div>
<div>
  <dnn:LabelControl ID="ViewStateStorageDurationLabelControl" runat="server" ControlName="ViewStateStorageDurationTextBox" Text="Storage duration (minutes)" />
  <asp:TextBox ID="ViewStateStorageDurationTextBox" runat="server" />
  <asp:RequiredFieldValidator ID="ViewStateStorageDurationRequiredFieldValidator" runat="server" ControlToValidate="ViewStateStorageDurationTextBox" Display="Dynamic" ErrorMessage="Required" />
  <asp:RangeValidator ID="ViewStateStorageDurationRangeValidator" runat="server" ControlToValidate="ViewStateStorageDurationTextBox" Type="Integer" MinimumValue="1" MaximumValue="2147483647" Display="Dynamic" ErrorMessage="A whole number of minutes" />
</div>
<div>
  <dnn:LabelControl ID="ViewStateCompressionActiveLabelControl" runat="server" ControlName="ViewStateCompressionActiveCheckBox" Text="Compression" />
  <asp:CheckBox ID="ViewStateCompressionActiveCheckBox" runat="server" />
</div>
<div>
  <dnn:LabelControl ID="PageTraceActiveLabelControl" runat="server" ControlName="PageTraceActiveCheckBox" Text="Page trace" />
  <asp:CheckBox ID="PageTraceActiveCheckBox" runat="server" />
</div>
<div>
  <dnn:LabelControl ID="ViewStateMinSizeLabelControl" runat="server" ControlName="ViewStateMinSizeTextBox" Text="Minimum size" />
  <asp:TextBox ID="ViewStateMinSizeTextBox" runat="server" />
  <asp:RangeValidator ID="ViewStateMinSizeRangeValidator" runat="server" ControlToValidate="ViewStateMinSizeTextBox" Type="Integer" MinimumValue="0" MaximumValue="2147483647" Display="Dynamic" ErrorMessage="A whole number" />
</div>
<div>
  <dnn:LabelControl ID="ViewStateMaxSizeLabelControl" runat="server" ControlName="ViewStateMaxSizeTextBox" Text="Maximum size" />
  <asp:TextBox ID="ViewStateMaxSizeTextBox" runat="server" />
  <asp:RangeValidator ID="ViewStateMaxSizeRangeValidator" runat="server" ControlToValidate="ViewStateMaxSizeTextBox" Type="Integer" MinimumValue="0" MaximumValue="2147483647" Display="Dynamic" ErrorMessage="A whole number" />
</div>
<div>
  <dnn:LabelControl ID="ViewStateStartTimeLabelControl" runat="server" ControlName="ViewStateStartTimeTextBox" Text="Start time (HH:mm)" />
  <asp:TextBox ID="ViewStateStartTimeTextBox" runat="server" />
</div>
<div>
  <dnn:LabelControl ID="ViewStateStopTimeLabelControl" runat="server" ControlName="ViewStateStopTimeTextBox" Text="Stop time (HH:mm)" />
  <asp:TextBox ID="ViewStateStopTimeTextBox" runat="server" />
</div>
<div>
  <dnn:LabelControl ID="ViewStateTabFilterLabelControl" runat="server" ControlName="ViewStateTabFilterRadioButtonList" Text="Pages" />
  <asp:RadioButtonList ID="ViewStateTabFilterRadioButtonList" runat="server">
    <asp:ListItem Value="-" Text="All pages but the checked ones" />
    <asp:ListItem Value="0" Text="Only the checked pages" />
  </asp:RadioButtonList>
  <asp:CheckBoxList ID="ViewStateTabFilterCheckBoxList" runat="server" />
</div>
<div>
  <dnn:LabelControl ID="ViewStateUrlFilterLabelControl" runat="server" ControlName="ViewStateUrlFilterTextBox" Text="URL filter (regular expression)" />
  <asp:TextBox ID="ViewStateUrlFilterTextBox" runat="server" />
</div>
<asp:LinkButton ID="SaveLinkButton" runat="server" Text="Save" OnClick="SaveLinkButton_Click" />
