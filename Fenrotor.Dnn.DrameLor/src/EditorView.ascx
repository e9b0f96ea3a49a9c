<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.DrameLor.EditorView" %>
<div id="licensed"></div>
<asp:DropDownList ID="VersionDropDownList" runat="server" Visible="false" AutoPostBack="true" OnSelectedIndexChanged="VersionDropDownList_SelectedIndexChanged" />
<asp:HiddenField ID="HtmlHiddenField" runat="server" />
<%-- The block's HTML, edited as text (the rich editor's scripts are not in the sources); what is typed goes into HtmlHiddenField, which Save posts. --%>
<textarea id="HtmlEditor" rows="15" cols="80"></textarea>
<script type="text/javascript">
  (function () {
    var hidden = document.getElementById('<%= HtmlHiddenField.ClientID %>'), editor = document.getElementById('HtmlEditor');
    editor.value = hidden.value;
    editor.oninput = function () { hidden.value = editor.value; };
  })();
</script>
<asp:LinkButton ID="SaveLinkButton" runat="server" Text="Save" OnClick="SaveLinkButton_Click" />
<asp:LinkButton ID="CancelLinkButton" runat="server" Text="Cancel" CausesValidation="false" OnClick="CancelLinkButton_Click" />
