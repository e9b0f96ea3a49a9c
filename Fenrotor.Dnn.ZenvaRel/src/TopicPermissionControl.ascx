<%@ Control Language="C#" AutoEventWireup="true" Inherits="Fenrotor.Dnn.ZenvaRel.TopicPermissionControl" %>
<%@ Register TagPrefix="dnn" Namespace="DotNetNuke.UI.UserControls" Assembly="DotNetNuke" %>
<asp:PlaceHolder ID="MessagePlaceHolder" runat="server" />
<asp:UpdatePanel ID="UpdatePanel1" runat="server">
  <ContentTemplate>
    <%-- Each button carries its row's TopicPermissionID, which the row command reads. --%>
    <asp:GridView ID="TopicPermissionGridView" runat="server" AutoGenerateColumns="false" OnRowCommand="TopicPermissionGridView_RowCommand">
      <Columns>
        <asp:BoundField DataField="Title" HeaderText="Role or user" />
        <asp:TemplateField HeaderText="View"><ItemTemplate><asp:Button ID="ViewTopicToggleButton" runat="server" Text='<%# Eval("ViewTopic") %>' CommandName="ViewTopicToggle" CommandArgument='<%# Eval("TopicPermissionID") %>' /></ItemTemplate></asp:TemplateField>
        <asp:TemplateField HeaderText="Add"><ItemTemplate><asp:Button ID="AddTopicToggleButton" runat="server" Text='<%# Eval("AddTopic") %>' CommandName="AddTopicToggle" CommandArgument='<%# Eval("TopicPermissionID") %>' /></ItemTemplate></asp:TemplateField>
        <asp:TemplateField HeaderText="Edit"><ItemTemplate><asp:Button ID="EditTopicToggleButton" runat="server" Text='<%# Eval("EditTopic") %>' CommandName="EditTopicToggle" CommandArgument='<%# Eval("TopicPermissionID") %>' /></ItemTemplate></asp:TemplateField>
        <asp:TemplateField HeaderText="Move"><ItemTemplate><asp:Button ID="MoveTopicToggleButton" runat="server" Text='<%# Eval("MoveTopic") %>' CommandName="MoveTopicToggle" CommandArgument='<%# Eval("TopicPermissionID") %>' /></ItemTemplate></asp:TemplateField>
        <asp:TemplateField HeaderText="Delete"><ItemTemplate><asp:Button ID="DeleteTopicToggleButton" runat="server" Text='<%# Eval("DeleteTopic") %>' CommandName="DeleteTopicToggle" CommandArgument='<%# Eval("TopicPermissionID") %>' /></ItemTemplate></asp:TemplateField>
        <asp:TemplateField HeaderText="Permissions"><ItemTemplate><asp:Button ID="EditPermissionToggleButton" runat="server" Text='<%# Eval("EditPermission") %>' CommandName="EditPermissionToggle" CommandArgument='<%# Eval("TopicPermissionID") %>' /></ItemTemplate></asp:TemplateField>
        <asp:TemplateField><ItemTemplate><asp:Button ID="DeleteButton" runat="server" Text="Remove" CommandName="Remove" CommandArgument='<%# Eval("TopicPermissionID") %>' /></ItemTemplate></asp:TemplateField>
      </Columns>
    </asp:GridView>
    <asp:Panel ID="AddRolePanel" runat="server">
      <dnn:LabelControl ID="AddRoleLabelControl" runat="server" ControlName="RoleDropDownList" Text="Role" />
      <asp:DropDownList ID="RoleDropDownList" runat="server" />
      <asp:LinkButton ID="AddRoleUserLinkButton" runat="server" Text="Add role" OnClick="AddRoleUserLinkButton_Click" />
    </asp:Panel>
    <asp:Panel ID="AddUserPanel" runat="server">
      <dnn:LabelControl ID="AddUserLabelControl" runat="server" ControlName="UserQueryTextBox" Text="User ID" />
      <asp:TextBox ID="UserQueryTextBox" runat="server" />
      <asp:LinkButton ID="AddUserLinkButton" runat="server" Text="Add user" OnClick="AddUserLinkButton_Click" />
    </asp:Panel>
  </ContentTemplate>
</asp:UpdatePanel>
<asp:LinkButton ID="CancelLinkButton" runat="server" Text="Cancel" OnClick="CancelLinkButton_Click" />
