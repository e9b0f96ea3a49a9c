<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.FundHistoryControl" %>
<asp:UpdatePanel ID="UpdatePanel1" runat="server"><ContentTemplate>
  <asp:GridView ID="FundHistoryGridView" runat="server" OnRowDataBound="FundHistoryGridView_RowDataBound" AutoGenerateColumns="false" AllowSorting="true">
  <Columns>
    <asp:BoundField DataField="HistoryDate" HeaderText="Date" SortExpression="HistoryDate" />
    <asp:BoundField DataField="Operation" HeaderText="Operation" SortExpression="Operation" />
    <asp:BoundField DataField="AmountAdjustment" HeaderText="Amount" SortExpression="AmountAdjustment" />
    <asp:BoundField HeaderText="Sales order" />
    <asp:BoundField HeaderText="Sales order detail" />
  </Columns>
  </asp:GridView>
  <asp:ObjectDataSource ID="FundHistoryObjectDataSource" runat="server" TypeName="Fenrotor.Business.Fenrotor.SolmeTec.FundHistoryController" SelectMethod="GetAll" SortParameterName="sortExpression">
  <SelectParameters><asp:Parameter Name="maximumRows" Type="Int32" DefaultValue="0" /><asp:Parameter Name="startRowIndex" Type="Int32" DefaultValue="0" /><asp:QueryStringParameter Name="fundID" QueryStringField="FundID" Type="Int32" /></SelectParameters>
  </asp:ObjectDataSource>
</ContentTemplate></asp:UpdatePanel>
