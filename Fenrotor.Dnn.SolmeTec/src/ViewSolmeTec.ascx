<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.ViewSolmeTec" %>
<%@ Register TagPrefix="dnn" Namespace="DotNetNuke.Web.UI.WebControls" Assembly="DotNetNuke" %>
<asp:UpdateProgress ID="UpdateProgress" runat="server"><ProgressTemplate>Loading...</ProgressTemplate></asp:UpdateProgress>
<dnn:DnnMenu ID="MainDnnMenu" runat="server" />
<dnn:DnnPanelBar ID="MainDnnPanelBar" runat="server" />
<asp:Panel ID="WelcomePanel" runat="server" Visible="false">
  <asp:HyperLink ID="GeneralWelcomeHyperLink" runat="server" Text="General" />
  <asp:HyperLink ID="TaxesWelcomeHyperLink" runat="server" Text="Taxes" />
  <asp:HyperLink ID="PaymentWelcomeHyperLink" runat="server" Text="Payment" />
  <asp:HyperLink ID="ProductsWelcomeHyperLink" runat="server" Text="Products" />
  <asp:LinkButton ID="DoneWelcomeLinkButton" runat="server" Text="Done" OnClick="DoneWelcomeLinkButton_Click" />
</asp:Panel>
<asp:PlaceHolder ID="ContentPlaceHolder" runat="server" />
