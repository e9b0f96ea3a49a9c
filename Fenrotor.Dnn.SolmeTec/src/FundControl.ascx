<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.FundControl" %>
<%@ Register TagPrefix="dnn" Namespace="DotNetNuke.UI.UserControls" Assembly="DotNetNuke" %>
<%@ Register TagPrefix="fenrotor" TagName="BackControl" Src="~/controls/BackControl.ascx" %>
<%@ Register TagPrefix="fenrotor" TagName="BreadcrumbControl" Src="~/controls/BreadcrumbControl.ascx" %>
<%@ Register TagPrefix="store" TagName="FundHistoryControl" Src="FundHistoryControl.ascx" %>
<asp:UpdatePanel ID="UpdatePanel1" runat="server"><ContentTemplate>
  <asp:PlaceHolder ID="MessagePlaceHolder" runat="server" />
  <asp:MultiView ID="ContentMultiView" runat="server">
    <asp:View ID="ListView" runat="server">
      <asp:HyperLink ID="AddHyperLink" runat="server" Text="Add" />
      <asp:GridView ID="FundGridView" runat="server" OnRowDataBound="FundGridView_RowDataBound" AutoGenerateColumns="false" AllowSorting="true" DataKeyNames="FundID">
  <Columns>
    <asp:TemplateField HeaderText="Amount" SortExpression="Amount"><ItemTemplate><asp:HyperLink ID="FundHyperLink" runat="server" /></ItemTemplate></asp:TemplateField>
    <asp:BoundField DataField="Status" HeaderText="Status" SortExpression="Status" />
  </Columns>
      </asp:GridView>
      <asp:ObjectDataSource ID="FundObjectDataSource" runat="server" OnSelecting="FundObjectDataSource_Selecting" TypeName="Fenrotor.Business.Fenrotor.SolmeTec.FundController" SelectMethod="GetActiveFundsByPortalUser">
  <SelectParameters><asp:Parameter Name="portalID" Type="Int32" /><asp:Parameter Name="userID" Type="Int32" /></SelectParameters>
      </asp:ObjectDataSource>
    </asp:View>
    <asp:View ID="DetailsView" runat="server">
      <fenrotor:BackControl ID="QuickBackControl" runat="server" />
      <fenrotor:BreadcrumbControl ID="BreadcrumbControl" runat="server" />
      <asp:Label ID="FundIDLabel" runat="server" />
      <asp:Label ID="GeneralDetailsViewTabLabel" runat="server" />
      <asp:Label ID="NotesDetailsViewTabLabel" runat="server" />
      <asp:Label ID="HistoryDetailsViewTabLabel" runat="server" />
      <asp:Panel ID="GeneralDetailsViewPanel" runat="server">
        <dnn:LabelControl ID="StatusLabelControl" runat="server" Text="Status" ControlName="StatusDropDownList" />
        <asp:DropDownList ID="StatusDropDownList" runat="server" />
        <dnn:LabelControl ID="AmountLabelControl" runat="server" Text="Amount" ControlName="AmountTextBox" />
        <asp:RequiredFieldValidator ID="AmountRequiredFieldValidator" runat="server" ControlToValidate="AmountTextBox" Display="Dynamic" ErrorMessage="*" />
        <asp:CompareValidator ID="AmountCompareValidator" runat="server" ControlToValidate="AmountTextBox" Display="Dynamic" ErrorMessage="*" Operator="DataTypeCheck" Type="Double" />
        <asp:TextBox ID="AmountTextBox" runat="server" />
      </asp:Panel>
      <asp:Panel ID="NotesDetailsViewPanel" runat="server">
        <dnn:LabelControl ID="AdminNotesLabelControl" runat="server" Text="AdminNotes" ControlName="AdminNotesTextBox" />
        <asp:TextBox ID="AdminNotesTextBox" runat="server" />
      </asp:Panel>
      <asp:Panel ID="HistoryDetailsViewPanel" runat="server">
        <store:FundHistoryControl ID="FundHistoryControl1" runat="server" />
      </asp:Panel>
      <fenrotor:BackControl ID="BackControl" runat="server" />
      <asp:LinkButton ID="SaveLinkButton" runat="server" OnClick="SaveLinkButton_Click" Text="Save" />
      <asp:LinkButton ID="SaveAndBackLinkButton" runat="server" Text="SaveAndBack" OnClick="SaveLinkButton_Click" CommandArgument="Exit" />
    </asp:View>
  </asp:MultiView>
</ContentTemplate></asp:UpdatePanel>
