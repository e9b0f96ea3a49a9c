<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Web.UI.WebUserControls.Dnn.LicenseSetControl" %>
<%@ Register TagPrefix="dnn" Namespace="DotNetNuke.UI.UserControls" Assembly="DotNetNuke" %>
<asp:PlaceHolder ID="MessagePlaceHolder" runat="server" />
<asp:GridView ID="LicenseGridView" runat="server" AutoGenerateColumns="false" DataKeyNames="ProductLicenseGUID"
    OnSelectedIndexChanged="LicenseGridView_SelectedIndexChanged" OnRowDeleting="LicenseGridView_RowDeleting" OnRowDataBound="LicenseGridView_RowDataBound">
  <Columns>
    <asp:TemplateField HeaderText="Licence">
      <ItemTemplate><asp:LinkButton ID="SelectLinkButton" runat="server" CommandName="Select" CausesValidation="false" Text='<%# Eval("ProductLicenseGUID") %>' /></ItemTemplate>
    </asp:TemplateField>
    <asp:BoundField DataField="ProductName" HeaderText="Product" />
    <asp:BoundField DataField="Date" HeaderText="Date" DataFormatString="{0:d}" />
    <asp:TemplateField>
      <ItemTemplate><asp:LinkButton ID="DeleteLinkButton" runat="server" CommandName="Delete" CausesValidation="false" Text="Delete" /></ItemTemplate>
    </asp:TemplateField>
  </Columns>
</asp:GridView>
<asp:LinkButton ID="AddLinkButton" runat="server" Text="Add licence key" CausesValidation="false" OnClick="AddLinkButton_Click" />
<asp:Panel ID="DetailsViewPanel" runat="server">
  <div>
    <dnn:LabelControl ID="ProductLicenseGUIDLabelControl" runat="server" ControlName="ProductLicenseGUIDLabel" Text="Licence GUID" />
    <asp:Label ID="ProductLicenseGUIDLabel" runat="server" />
  </div>
  <div>
    <dnn:LabelControl ID="LicenseKeyLabelControl" runat="server" ControlName="LicenseKeyTextBox" Text="Licence key" />
    <asp:TextBox ID="LicenseKeyTextBox" runat="server" TextMode="MultiLine" Rows="6" />
    <asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="LicenseKeyTextBox" ValidationGroup="LicenseKey" Display="Dynamic" ErrorMessage="Required" />
    <asp:RegularExpressionValidator ID="RegularExpressionValidator1" runat="server" ControlToValidate="LicenseKeyTextBox" ValidationGroup="LicenseKey" ValidationExpression="[A-Za-z0-9+/=_\-\s]+" Display="Dynamic" ErrorMessage="A licence key is base64 text" />
  </div>
  <div>
    <dnn:LabelControl ID="ProductNameLabelControl" runat="server" ControlName="ProductNameLabel" Text="Product" />
    <asp:Label ID="ProductNameLabel" runat="server" />
  </div>
  <div>
    <dnn:LabelControl ID="EditionLabelControl" runat="server" ControlName="EditionLabel" Text="Edition" />
    <asp:Label ID="EditionLabel" runat="server" />
  </div>
  <div>
    <dnn:LabelControl ID="VersionLabelControl" runat="server" ControlName="VersionLabel" Text="Version" />
    <asp:Label ID="VersionLabel" runat="server" />
  </div>
  <asp:Panel ID="ActivatedPanel" runat="server">
    <dnn:LabelControl ID="ActivatedLabelControl" runat="server" ControlName="ActivatedCheckBox" Text="Activated" />
    <asp:CheckBox ID="ActivatedCheckBox" runat="server" Enabled="false" />
  </asp:Panel>
  <asp:LinkButton ID="SaveLinkButton" runat="server" Text="Save" ValidationGroup="LicenseKey" OnClick="SaveLinkButton_Click" />
  <asp:Panel ID="ActivationPanel" runat="server">
    <dnn:LabelControl ID="ActivationLabelControl" runat="server" ControlName="ActivationMultiView" Text="Activation" />
    <asp:MultiView ID="ActivationMultiView" runat="server" ActiveViewIndex="0">
      <asp:View ID="AutomaticActivationView" runat="server">
        <asp:LinkButton ID="AutomaticActivateLinkButton" runat="server" Text="Activate" ValidationGroup="AutomaticActivation" OnClick="AutomaticActivateLinkButton_Click" />
        <asp:LinkButton ID="ManualActivationLinkButton" runat="server" Text="Activate manually" CausesValidation="false" OnClick="ManualActivationLinkButton_Click" />
      </asp:View>
      <asp:View ID="ManualActivationView" runat="server">
        <div>
          <dnn:LabelControl ID="ActivationRequestLabelControl" runat="server" ControlName="ActivationRequestTextBox" Text="Activation request" />
          <asp:TextBox ID="ActivationRequestTextBox" runat="server" TextMode="MultiLine" Rows="6" ReadOnly="true" />
        </div>
        <div>
          <dnn:LabelControl ID="ActivationKeyLabelControl" runat="server" ControlName="ActivationKeyTextBox" Text="Activation key" />
          <asp:TextBox ID="ActivationKeyTextBox" runat="server" TextMode="MultiLine" Rows="6" />
          <asp:RequiredFieldValidator ID="RequiredFieldValidator2" runat="server" ControlToValidate="ActivationKeyTextBox" ValidationGroup="ManualActivation" Display="Dynamic" ErrorMessage="Required" />
        </div>
        <asp:LinkButton ID="ManualActivateLinkButton" runat="server" Text="Activate" ValidationGroup="ManualActivation" OnClick="ManualActivateLinkButton_Click" />
        <asp:LinkButton ID="AutomaticActivationLinkButton" runat="server" Text="Activate automatically" CausesValidation="false" OnClick="AutomaticActivationLinkButton_Click" />
      </asp:View>
    </asp:MultiView>
  </asp:Panel>
</asp:Panel>
