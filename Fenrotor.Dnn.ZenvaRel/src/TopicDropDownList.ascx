<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.ZenvaRel.TopicDropDownListControl" %>
<asp:DropDownList ID="TopicDropDownList" runat="server" OnSelectedIndexChanged="TopicDropDownList_SelectedIndexChanged" />
