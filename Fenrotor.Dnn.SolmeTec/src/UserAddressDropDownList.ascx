<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Web.UI.WebUserControls.Dnn.UserAddressDropDownListControl" %>
<asp:DropDownList ID="UserAddressDropDownList" runat="server" AutoPostBack="true" OnSelectedIndexChanged="UserAddressDropDownList_SelectedIndexChanged" />
