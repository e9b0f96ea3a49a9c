<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.ViewSolmeTecManageProductDownload" %>
<asp:GridView ID="ProductDownloadGridView" runat="server" AutoGenerateColumns="false">
  <Columns>
    <asp:BoundField DataField="Name" HeaderText="Name" />
    <asp:HyperLinkField DataNavigateUrlFields="Download" Text="Download" HeaderText="Download" />
  </Columns>
</asp:GridView>
