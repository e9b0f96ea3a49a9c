<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.DrameLor.EditorView" %>
<div id="licensed"></div>
<asp:DropDownList ID="VersionDropDownList" runat="server" Visible="false" AutoPostBack="true" OnSelectedIndexChanged="VersionDropDownList_SelectedIndexChanged" />
<asp:HiddenField ID="HtmlHiddenField" runat="server" />
<asp:LinkButton ID="SaveLinkButton" runat="server" Text="Save" OnClick="SaveLinkButton_Click" />
<asp:LinkButton ID="CancelLinkButton" runat="server" Text="Cancel" CausesValidation="false" OnClick="CancelLinkButton_Click" />
