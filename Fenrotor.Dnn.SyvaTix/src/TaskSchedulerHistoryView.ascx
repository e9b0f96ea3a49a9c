<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SyvaTix.TaskSchedulerHistoryView" %>
<%@ Register TagPrefix="fenrotor" TagName="BackControl" Src="~/controls/BackControl.ascx" %>
<asp:PlaceHolder ID="MessagePlaceHolder" runat="server" />
<asp:GridView ID="TaskHistoryGridView" runat="server" AutoGenerateColumns="false" DataSourceID="TaskHistoryObjectDataSource">
  <Columns>
    <asp:BoundField HeaderText="Start" DataField="StartDate" />
    <asp:BoundField HeaderText="End" DataField="EndDate" />
    <asp:BoundField HeaderText="Duration (s)" DataField="ElapsedTime" />
    <asp:CheckBoxField HeaderText="Succeeded" DataField="Succeeded" />
    <asp:BoundField HeaderText="Next start" DataField="NextStart" />
    <asp:BoundField HeaderText="Server" DataField="Server" />
    <asp:BoundField HeaderText="Notes" DataField="LogNotes" />
  </Columns>
</asp:GridView>
<asp:ObjectDataSource ID="TaskHistoryObjectDataSource" runat="server" TypeName="Fenrotor.Dnn.SyvaTix.TaskSchedulerHistoryView" SelectMethod="GetScheduleHistoryModels" />
<asp:LinkButton ID="DeleteAllLinkButton" runat="server" Text="Delete all" OnClick="DeleteAllLinkButton_Click" />
<fenrotor:BackControl ID="BackControl" runat="server" />
