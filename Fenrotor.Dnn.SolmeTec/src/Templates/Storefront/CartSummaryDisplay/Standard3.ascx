<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.SolmeTec.Portals._default.Display.CartSummary.Standard3.Display" %>
<%@ Register TagPrefix="dnn" Namespace="DotNetNuke.UI.UserControls" Assembly="DotNetNuke" %>
<asp:Label ID="CartModifiedMessageLabel" runat="server" />
<dnn:LabelControl ID="SalesOrderDetailCountLabelControl" runat="server" Text="Sales Order Detail Count" />
<asp:Label ID="SalesOrderDetailCountLabel" runat="server" />
<dnn:LabelControl ID="SubTotalLabelControl" runat="server" Text="Sub Total" />
<asp:Label ID="SubTotalLabel" runat="server" />
<asp:HyperLink ID="ViewCartHyperLink" runat="server" Text="View Cart" />
<asp:HyperLink ID="CheckoutHyperLink" runat="server" Text="Checkout" />
<asp:Label ID="PaymentAcceptanceMarkLabel" runat="server" />
