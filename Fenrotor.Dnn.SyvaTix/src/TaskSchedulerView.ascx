<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SyvaTix.TaskSchedulerView" %>
<%@ Register TagPrefix="dnn" Namespace="DotNetNuke.UI.UserControls" Assembly="DotNetNuke" %>
<%@ Register TagPrefix="fenrotor" TagName="BackControl" Src="~/controls/BackControl.ascx" %>
<asp:PlaceHolder ID="PlaceHolder1" runat="server" />
<asp:PlaceHolder ID="MessagePlaceHolder" runat="server" />
<asp:MultiView ID="ContentMultiView" runat="server">
  <asp:View ID="ListView" runat="server">
    <asp:HyperLink ID="AddHyperLink" runat="server" Text="Add task" />
    <asp:GridView ID="TaskGridView" runat="server" AutoGenerateColumns="false" AllowSorting="true" AllowPaging="true" PageSize="20" DataKeyNames="TaskID" OnRowDataBound="TaskGridView_RowDataBound" OnRowDeleting="TaskGridView_RowDeleting">
      <Columns>
        <asp:TemplateField HeaderText="Name" SortExpression="Name">
          <ItemTemplate><asp:HyperLink ID="TaskHyperLink" runat="server" /></ItemTemplate>
        </asp:TemplateField>
        <asp:BoundField HeaderText="Enabled" DataField="Enabled" />
        <asp:BoundField HeaderText="Next start" DataField="NextStart" />
        <asp:BoundField HeaderText="Interval" DataField="TimeLapse" />
        <asp:TemplateField HeaderText="History">
          <ItemTemplate><asp:HyperLink ID="ScheduleHyperLink" runat="server" Text="History" /></ItemTemplate>
        </asp:TemplateField>
        <asp:TemplateField>
          <ItemTemplate>
            <asp:PlaceHolder ID="FormColumn" runat="server">
              <asp:LinkButton ID="DeleteRowLinkButton" runat="server" CommandName="Delete" Text="Delete" />
            </asp:PlaceHolder>
          </ItemTemplate>
        </asp:TemplateField>
      </Columns>
    </asp:GridView>
    <asp:ObjectDataSource ID="TaskObjectDataSource" runat="server" TypeName="Fenrotor.Dnn.SyvaTix.TaskSchedulerView" SelectMethod="GetTaskModels" SelectCountMethod="GetCount" EnablePaging="true" SortParameterName="sortExpression" MaximumRowsParameterName="maximumRows" StartRowIndexParameterName="startRowIndex" />
    <asp:Label ID="TaskIDHiddenLabel" runat="server" Visible="false" />
  </asp:View>
  <asp:View ID="DetailsView" runat="server">
    <asp:Panel ID="DetailsViewTabPanel" runat="server">
      <asp:Label ID="BreadcrumbLabel" runat="server" />
      <asp:Label ID="TaskIDLabel" runat="server" />
      <asp:LinkButton ID="RunNowLinkButton" runat="server" Text="Run now" CausesValidation="false" OnClick="RunNowLinkButton_Click" />
      <div>
        <dnn:LabelControl ID="NameLabelControl" runat="server" ControlName="NameTextBox" Text="Name" />
        <asp:TextBox ID="NameTextBox" runat="server" />
        <asp:RequiredFieldValidator ID="NameRequiredFieldValidator" runat="server" ControlToValidate="NameTextBox" Display="Dynamic" ErrorMessage="Required" />
      </div>
      <div>
        <dnn:LabelControl ID="DescriptionLabelControl" runat="server" ControlName="DescriptionTextBox" Text="Description" />
        <asp:TextBox ID="DescriptionTextBox" runat="server" TextMode="MultiLine" />
      </div>
      <div>
        <dnn:LabelControl ID="EnabledLabelControl" runat="server" ControlName="EnabledCheckBox" Text="Enabled" />
        <asp:CheckBox ID="EnabledCheckBox" runat="server" />
      </div>
      <div>
        <dnn:LabelControl ID="ScheduleStartDateLabelControl" runat="server" ControlName="ScheduleStartDateTextBox" Text="Start date" />
        <asp:TextBox ID="ScheduleStartDateTextBox" runat="server" />
      </div>
      <div>
        <dnn:LabelControl ID="TimeLapseLabelControl" runat="server" ControlName="TimeLapseTextBox" Text="Interval" />
        <asp:TextBox ID="TimeLapseTextBox" runat="server" />
        <asp:RequiredFieldValidator ID="TimeLapseRequiredFieldValidator" runat="server" ControlToValidate="TimeLapseTextBox" Display="Dynamic" ErrorMessage="Required" />
        <asp:RangeValidator ID="TimeLapsRangeValidator" runat="server" ControlToValidate="TimeLapseTextBox" Type="Integer" MinimumValue="0" MaximumValue="2147483647" Display="Dynamic" ErrorMessage="A whole number" />
        <asp:DropDownList ID="TimeLapseMeasurementDropDownList" runat="server">
          <asp:ListItem Value="s" Text="Seconds" />
          <asp:ListItem Value="m" Text="Minutes" />
          <asp:ListItem Value="h" Text="Hours" />
          <asp:ListItem Value="d" Text="Days" />
          <asp:ListItem Value="w" Text="Weeks" />
          <asp:ListItem Value="mo" Text="Months" />
        </asp:DropDownList>
      </div>
      <div>
        <dnn:LabelControl ID="CommandTypeLabelControl" runat="server" ControlName="CommandTypeDropDownList" Text="Command type" />
        <asp:DropDownList ID="CommandTypeDropDownList" runat="server" AutoPostBack="true">
          <asp:ListItem Value="1" Text="PowerShell" />
          <asp:ListItem Value="2" Text="SQL" />
          <asp:ListItem Value="3" Text="Program" />
          <asp:ListItem Value="4" Text="Razor" />
          <asp:ListItem Value="5" Text="Assembly" />
        </asp:DropDownList>
      </div>
      <asp:Panel ID="CommandPanel" runat="server">
        <dnn:LabelControl ID="CommandLabelControl" runat="server" ControlName="CommandTextBox" Text="Command" />
        <asp:TextBox ID="CommandTextBox" runat="server" />
        <asp:RequiredFieldValidator ID="CommandRequiredFieldValidator" runat="server" ControlToValidate="CommandTextBox" Display="Dynamic" ErrorMessage="Required" />
      </asp:Panel>
      <asp:Panel ID="CodePanel" runat="server">
        <dnn:LabelControl ID="CodeLabelControl" runat="server" ControlName="CodeTextBox" Text="Code" />
        <asp:TextBox ID="CodeTextBox" runat="server" TextMode="MultiLine" />
      </asp:Panel>
      <asp:Panel ID="AssemblyPanel" runat="server">
        <dnn:LabelControl ID="TypeFullNameLabelControl" runat="server" ControlName="TypeFullNameTextBox" Text="Type" />
        <asp:TextBox ID="TypeFullNameTextBox" runat="server" />
        <asp:RequiredFieldValidator ID="TypeFullNameRequiredFieldValidator" runat="server" ControlToValidate="TypeFullNameTextBox" Display="Dynamic" ErrorMessage="Required" />
        <dnn:LabelControl ID="MethodNameLabelControl" runat="server" ControlName="MethodNameTextBox" Text="Method" />
        <asp:TextBox ID="MethodNameTextBox" runat="server" />
        <asp:RequiredFieldValidator ID="MethodNameRequiredFieldValidator" runat="server" ControlToValidate="MethodNameTextBox" Display="Dynamic" ErrorMessage="Required" />
      </asp:Panel>
      <asp:LinkButton ID="DeleteLinkButton" runat="server" Text="Delete" CausesValidation="false" OnClick="DeleteLinkButton_Click" />
      <fenrotor:BackControl ID="BackControl" runat="server" />
      <asp:LinkButton ID="SaveLinkButton" runat="server" Text="Save" OnClick="SaveLinkButton_Click" />
    </asp:Panel>
  </asp:View>
</asp:MultiView>
